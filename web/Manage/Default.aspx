<%@ Page Title="管理" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="Default.aspx.cs" Inherits="Manage_Default" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>管理</h2>
    <ul>
        <li><a href="../manage/users.aspx">用户</a></li>
        <li><a href="../manage/permission.aspx">权限</a></li>
        <li><a href="../manage/domains.aspx">所有域名</a></li>
        <li><a href="../manage/tlds.aspx">顶级域</a></li>
        <li><a href="../manage/netmarks.aspx">网络线路</a></li>
        <li><a href="../manage/ipaddressmarks.aspx">线路IP段</a></li>
        <li><a href="../manage/synconfig.aspx">DNS服务器共享设置</a></li>
        <li><a href="../manage/maintain.aspx">维护</a></li>
        <li><a href="../manage/diagnostic.aspx">诊断</a></li>
        <li><a href="../manage/messages.aspx">消息</a></li>
        <li><a href="../manage/config.aspx">系统设置</a></li>
        <li><a href="../manage/database.aspx">数据库</a></li>
        <li><a href="../manage/license.aspx">软件授权</a></li>
    </ul>
</asp:Content>
