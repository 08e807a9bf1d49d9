<%@ Control Language="C#" AutoEventWireup="true" CodeFile="usermenu.ascx.cs" Inherits="controls_usermenu" %>
<asp:Panel ID="Panel1" runat="server">
    <a href="../dns/domains.aspx">我的域名</a> |
    <a href="../user/user.aspx">用户中心</a> |
    <a href="../user/userinfo.aspx">用户信息</a>
    <asp:HyperLink ID="ctlManageHyperLink" runat="server" Visible="false" NavigateUrl="~/Manage/Default.aspx">| 系统管理</asp:HyperLink>
</asp:Panel>
