<%@ Page Title="维护" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="maintain.aspx.cs" Inherits="manage_maintain" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>维护DNS服务器</h2>
    <p>命令：<asp:TextBox ID="ctlCmdTextBox" runat="server"></asp:TextBox>
        <asp:Button ID="ctlCmdButton" runat="server" Text="发送到所有服务器" OnClick="ctlCmdButton_Click" /></p>
    <p><asp:Button ID="ctlReloadAllButton" runat="server" Text="重新加载所有数据(reloadall)" OnClick="ctlReloadAllButton_Click" /></p>
</asp:Content>
