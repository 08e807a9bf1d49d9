<%@ Page Title="用户资料" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="user.aspx.cs" Inherits="manage_user" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>用户资料</h2>
    <table>
        <tr><td>真实姓名：</td><td><asp:TextBox ID="ctlRealNameTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>电子邮件：</td><td><asp:TextBox ID="ctlEmailTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>主页：</td><td><asp:TextBox ID="ctlHomePageTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>证件信息：</td><td><asp:TextBox ID="ctlIdInfoTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="ctlSubmitButton" runat="server" Text="保存资料" OnClick="ctlSubmitButton_Click" /></td></tr>
    </table>
    <h2>设置新密码</h2>
    <table>
        <tr><td>新密码：</td><td><asp:TextBox ID="ctlNewPasswordTextBox" runat="server" TextMode="Password"></asp:TextBox></td></tr>
        <tr><td>确认密码：</td><td><asp:TextBox ID="ctlRepasswordTextBox" runat="server" TextMode="Password"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="ctlSubmitChangePasswordButton" runat="server" Text="修改密码" OnClick="ctlSubmitChangePasswordButton_Click" /></td></tr>
    </table>
</asp:Content>
