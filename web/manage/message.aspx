<%@ Page Title="消息" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" Src="message.aspx.cs" Inherits="manage_message" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2><asp:Label ID="ctlTitleLabel" runat="server"></asp:Label></h2>
    <table>
        <tr><td>来自：</td><td><asp:Label ID="ctlFromLabel" runat="server"></asp:Label></td></tr>
        <tr><td>类型：</td><td><asp:Label ID="ctlTypeLabel" runat="server"></asp:Label> / <asp:Label ID="ctlSubTypeLabel" runat="server"></asp:Label></td></tr>
        <tr><td>级别：</td><td><asp:Label ID="ctlLevelLabel" runat="server"></asp:Label></td></tr>
        <tr><td>时间：</td><td><asp:Label ID="ctlDateLabel" runat="server"></asp:Label></td></tr>
    </table>
    <asp:TextBox ID="ctlContentLabel" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="15" Columns="80"></asp:TextBox>
    <p><a href="messages.aspx">返回消息列表</a></p>
</asp:Content>
