<%@ Page Title="用户中心" Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="user.aspx.cs" Inherits="user_user" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <a href="../dns/domains.aspx">我的域名</a> |
    <a href="userinfo.aspx">用户信息</a>
</asp:Content>
