<%@ Page Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" Src="recordmonitor.aspx.cs" Inherits="ASP.monitor_recordmonitor" Title="记录监控" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>监控：<asp:Label ID="ctlFQDNLabel" runat="server" /></h2>
    <p><asp:Label ID="ctlInfoLabel" runat="server" /></p>
    <asp:HiddenField ID="ctlHostHideField" runat="server" />
    <table>
        <tr><td>监控方式</td><td><asp:DropDownList ID="ctlTypeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ctlTypeDropDownList_SelectedIndexChanged" /></td></tr>
        <tr><td>地址</td><td><asp:TextBox ID="ctlValueTextBox" runat="server" /></td></tr>
        <tr><td>端口</td><td><asp:TextBox ID="ctlPortTextBox" runat="server" Text="80" /></td></tr>
        <tr><td>路径</td><td><asp:TextBox ID="ctlUrlPathTextBox" runat="server" Text="/" /></td></tr>
        <tr><td>期望返回</td><td><asp:TextBox ID="ctlBackValueTextBox" runat="server" Text="200" /></td></tr>
        <tr><td>发送数据</td><td><asp:TextBox ID="ctlSendDataTextBox" runat="server" TextMode="MultiLine" Rows="4" Columns="40" /></td></tr>
        <tr><td></td><td><asp:CheckBox ID="CheckBox1" runat="server" Text="通知" /> <asp:CheckBox ID="ctlStateCheckBox" runat="server" Text="启用" Checked="true" /></td></tr>
        <tr><td></td><td><asp:Button ID="ctlSubmitButton" runat="server" Text="添加" OnClick="ctlSubmitButton_Click" /></td></tr>
    </table>
</asp:Content>
