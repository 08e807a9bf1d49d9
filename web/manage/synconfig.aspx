<%@ Page Title="DNS服务器共享设置" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="synconfig.aspx.cs" Inherits="manage_synconfig" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>DNS服务器共享设置</h2>
    <table>
        <tr><td>API地址：</td><td><asp:TextBox ID="ctlAPIUrlTextBox" runat="server" Columns="50"></asp:TextBox></td></tr>
        <tr><td>可信的IP：</td><td>
            <asp:ListBox ID="ctlTurstIPListBox" runat="server" Rows="5"></asp:ListBox><br />
            <asp:TextBox ID="ctlAddTrustIPTextBox" runat="server"></asp:TextBox>
            <asp:Button ID="ctlAddTrustIPButton" runat="server" Text="添加" OnClick="ctlAddTrustIPButton_Click" />
            <asp:Button ID="ctlRemoveTrustIPButton" runat="server" Text="删除选中" OnClick="ctlRemoveTrustIPButton_Click" />
        </td></tr>
        <tr><td>所有域名服务器的IP：</td><td>
            <asp:ListBox ID="ctlNSIPListBox" runat="server" Rows="5"></asp:ListBox><br />
            <asp:TextBox ID="ctlAddTrustIPTextBox0" runat="server"></asp:TextBox>
            <asp:Button ID="ctlAddTrustIPButton0" runat="server" Text="添加" OnClick="ctlAddTrustIPButton0_Click" />
            <asp:Button ID="ctlRemoveTrustIPButton0" runat="server" Text="删除选中" OnClick="ctlRemoveTrustIPButton0_Click" />
        </td></tr>
        <tr><td></td><td><asp:CheckBox ID="ctlMonitorNotifyCheckBox" runat="server" Enabled="false" Text="监控同步" /></td></tr>
        <tr><td></td><td><asp:CheckBox ID="ctlForceTcpCheckBox" runat="server" Text="强制TCP" /></td></tr>
        <tr><td></td><td><asp:CheckBox ID="ctlNoNXDOMAINCheckBox" runat="server" Text="不返回NXDOMAIN" /></td></tr>
        <tr><td></td><td>
            <asp:Button ID="ctlButtonSubmit" runat="server" Text="保存" OnClick="ctlButtonSubmit_Click" />
            <asp:Button ID="ctlReloadConfigButton" runat="server" Text="重新加载" OnClick="ctlReloadConfigButton_Click" />
            <asp:Label ID="ctlMsgLabel" runat="server"></asp:Label>
        </td></tr>
    </table>
</asp:Content>
