<%@ Page Title="线路IP段" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="ipaddressmarks.aspx.cs" Inherits="manage_ipaddressmarks" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>线路IP段</h2>
    <p>线路：<asp:Label ID="ctlMarkLinkLabel" runat="server"></asp:Label></p>
    <p>当前线路：<asp:Label ID="ctlMarkNameLabel" runat="server"></asp:Label></p>
    <p>IP段（每行一个，如 192.168.0.0/16）：<br />
        <asp:TextBox ID="ctlIPListTextBox" runat="server" TextMode="MultiLine" Rows="20" Columns="40"></asp:TextBox></p>
    <p>级别：<asp:TextBox ID="ctlLevelTextBox" runat="server" Text="0"></asp:TextBox></p>
    <p><asp:Button ID="ctlSubmitButton" runat="server" Text="保存" OnClick="ctlSubmitButton_Click" /></p>
    <p><asp:Label ID="ctlMessageLabel" runat="server"></asp:Label></p>
</asp:Content>
