<%@ Page Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" Src="recorddetail.aspx.cs" Inherits="ASP.monitor_recorddetail" Title="监控状态" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2><asp:Label ID="ctlFullDomainlabel" runat="server" /></h2>
    <p><asp:Label ID="ctlDomainInfoLabel" runat="server" /></p>
    <p>监控状态：<asp:Label ID="ctlMonitorStatusLabel" runat="server" /></p>
    <p><a href='recordmonitor.aspx?_id=<%= Request.QueryString["_id"] %>'>修改监控</a>
        <asp:Button ID="ctlDeleteMonitorButton" runat="server" Text="删除监控" OnClick="ctlDeleteMonitorButton_Click" OnClientClick="return confirm('要删除这个监控吗？');" /></p>
</asp:Content>
