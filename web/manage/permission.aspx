<%@ Page Title="权限" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="permission.aspx.cs" Inherits="manage_permission" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>用户权限</h2>
    <table>
        <tr><td>用户名：</td><td><asp:TextBox ID="ctlUsernameTextbox" runat="server"></asp:TextBox>
            <asp:Button ID="ctlp1EnterButton" runat="server" Text="查找" OnClick="ctlp1EnterButton_Click" /></td></tr>
        <tr><td>权限：</td><td><asp:TextBox ID="ctlUserlevelTextBox" runat="server" Enabled="false"></asp:TextBox>
            <asp:Button ID="ctlSubmitUserlevelButton" runat="server" Text="修改权限" Enabled="false" OnClick="ctlSubmitButton_Click" />
            <asp:Button ID="ctlConfirmUserlevelButton" runat="server" Text="确认" Visible="false" OnClick="ctlConfirmButton_Click" /></td></tr>
        <tr><td>等级：</td><td><asp:TextBox ID="ctlUserGradeTextBox" runat="server" Enabled="false"></asp:TextBox>
            <asp:Button ID="ctlSubmitUserGradeButton" runat="server" Text="修改等级" Enabled="false" OnClick="ctlSubmitUserGradeButton_Click" /></td></tr>
    </table>
    <h2>域名权限</h2>
    <table>
        <tr><td>域名：</td><td><asp:TextBox ID="ctlDomainTextBox" runat="server"></asp:TextBox>
            <asp:Button ID="ctlEnterDomainButton" runat="server" Text="查找" OnClick="ctlEnterDomainButton_Click" /></td></tr>
        <tr><td>等级：</td><td><asp:TextBox ID="ctlDomainGradeTextBox" runat="server" Enabled="false"></asp:TextBox>
            <asp:Button ID="ctlSubmitDomainGradeButton" runat="server" Text="修改等级" Enabled="false" OnClick="ctlSubmitDomainGradeButton_Click" /></td></tr>
        <tr><td>状态：</td><td><asp:DropDownList ID="ctlDomainStateDropDownList" runat="server" Enabled="false">
                <asp:ListItem Value="1">启用</asp:ListItem>
                <asp:ListItem Value="0">禁用</asp:ListItem>
                <asp:ListItem Value="-1">管理员禁用</asp:ListItem>
            </asp:DropDownList>
            <asp:Button ID="ctlSubmitDomainStateButton" runat="server" Text="修改状态" Enabled="false" OnClick="ctlSubmitDomainStateButton_Click" /></td></tr>
    </table>
</asp:Content>
