<%@ Control Language="C#" AutoEventWireup="true" CodeFile="v1menu.ascx.cs" Inherits="controls_v1menu" %>
<div>
<% if (us.State == Alnedex.Web.Controls.LoginState.Logined) { %>
    <a href="../dns/domains.aspx">我的域名</a> |
    <a href="../user/user.aspx">用户中心</a> |
    <a href="../user/userinfo.aspx">用户信息</a>
    <% if (us.UserLevel > 9) { %> | <a href="../Manage/Default.aspx">系统管理</a><% } %>
<% } else { %>
    <a href="../user/signin.aspx">登录</a> |
    <a href="../user/signup.aspx">注册</a> |
    <a href="../User/PasswordRecovery.aspx">找回密码</a>
<% } %>
</div>
