<%@ Page Title="数据库" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="database.aspx.cs" Inherits="manage_database" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>初始化数据</h2>
    <p>从 App_Data/Init 重新导入网络线路（netmarks）和顶级域（tlds）。</p>
    <asp:Button ID="ctlStartInitDataButton" runat="server" Text="开始初始化" OnClick="ctlStartInitDataButton_Click" />
</asp:Content>
