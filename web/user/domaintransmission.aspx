<%@ Page Title="域名转移" Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="domaintransmission.aspx.cs" Inherits="user_domaintransmission" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    域名：<asp:Label ID="ctlDomainLabel" runat="server"></asp:Label><br />
    转移给用户：<asp:TextBox ID="ctlToUsernameTextBox" runat="server"></asp:TextBox><br />
    <asp:Label ID="Label1" runat="server" Text="您的密码：" Visible="false"></asp:Label>
    <asp:TextBox ID="ctlPasswordTextBox" runat="server" TextMode="Password" Visible="false"></asp:TextBox><br />
    <asp:Button ID="ctlSubmitButton" runat="server" Text="转移" OnClick="ctlSubmitButton_Click" />
    <asp:Label ID="ctlMsgLabel" runat="server"></asp:Label>
</asp:Content>
