<%@ Page Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="domain.aspx.cs" Inherits="dns_domain" Title="域名" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>域名</h2>
    <p>域名：<asp:TextBox ID="ctlDomainTextBox" runat="server" /></p>
    <p><asp:CheckBox ID="ctlEnableAxfrCheckBox" runat="server" Text="允许区域传送(AXFR)" /></p>
    <p><asp:Button ID="ctlAddDomainButton" runat="server" Text="创建" OnClick="ctlAddDomainButton_Click" />
        <asp:HyperLink ID="ctlDomainTransHyperLink" runat="server" Text="转移域名" /></p>
</asp:Content>
