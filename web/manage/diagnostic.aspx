<%@ Page Title="诊断" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="diagnostic.aspx.cs" Inherits="manage_diagnostic" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>收集查询IP</h2>
    <table>
        <tr><td>域名：</td><td><asp:TextBox ID="ctlDomainTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>秒数（1-600）：</td><td><asp:TextBox ID="ctlSecoundTextBox" runat="server" Text="60"></asp:TextBox></td></tr>
        <tr><td>数量（1-100）：</td><td><asp:TextBox ID="ctlTotalTextBox" runat="server" Text="10"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="ctlSendCollectIPButton" runat="server" Text="发送" OnClick="ctlSendCollectIPButton_Click" /></td></tr>
    </table>
</asp:Content>
