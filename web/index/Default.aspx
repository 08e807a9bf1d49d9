<%@ Page Title="首页" Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="Default.aspx.cs" Inherits="index_Default" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <a href="../dns/domains.aspx">域名解析管理</a>
</asp:Content>
