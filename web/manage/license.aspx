<%@ Page Title="软件授权" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="license.aspx.cs" Inherits="manage_license" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>软件授权</h2>
    <table>
        <tr><td>产品：</td><td><asp:Label ID="Label1" runat="server" Text="未注册"></asp:Label></td></tr>
        <tr><td>版本：</td><td><asp:Label ID="ctlVersionNameLabel" runat="server"></asp:Label></td></tr>
        <tr><td>使用期限：</td><td><asp:Label ID="ctlUseEndDateLabel" runat="server"></asp:Label></td></tr>
        <tr><td>支持期限：</td><td><asp:Label ID="ctlSupportEndDateLabel" runat="server"></asp:Label></td></tr>
    </table>
    <asp:Button ID="ctlEnterSNButton" runat="server" Text="输入序列号" OnClick="ctlEnterSNButton_Click" />
    <asp:Button ID="ctlOnlineCheckButton" runat="server" Text="在线验证" OnClick="ctlOnlineCheckButton_Click" />
    <asp:Button ID="ctlRemoveSNButton" runat="server" Text="删除授权" OnClick="ctlRemoveSNButton_Click" />
    <asp:Panel ID="Panel1" runat="server" Visible="false">
        <asp:TextBox ID="TextBox1" runat="server" TextMode="MultiLine" Rows="6" Columns="60"></asp:TextBox><br />
        <asp:Button ID="ctlSubmitButton" runat="server" Text="注册" OnClick="ctlSubmitButton_Click" />
    </asp:Panel>
</asp:Content>
