<%@ Control Language="C#" AutoEventWireup="true" CodeFile="userstatusmenu.ascx.cs" Inherits="controls_userstatusmenu" %>
<asp:Label ID="ctlStatusLabel" runat="server"></asp:Label>
<asp:Button ID="ctlLogoutButton" runat="server" Text="退出" OnClick="ctlLogoutButton_Click" />
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="~/user/signin.aspx">登录</asp:HyperLink>
<asp:HyperLink ID="HyperLink2" runat="server" NavigateUrl="~/user/signup.aspx">注册</asp:HyperLink>
