<%@ Page Title="登录" Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="signin.aspx.cs" Inherits="user_signin" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    用户名：<asp:TextBox ID="ctlUsernameTextBox" runat="server"></asp:TextBox><br />
    密码：<asp:TextBox ID="ctlPasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
    <asp:Button ID="ctlLoginButton" runat="server" Text="登录" OnClick="ctlLoginButton_Click" />
    <a href="../User/PasswordRecovery.aspx">找回密码</a><br />
    <asp:Label ID="ctlMsgLabel" runat="server" ForeColor="Red"></asp:Label>
</asp:Content>
