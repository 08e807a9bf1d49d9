<%@ Page Title="用户信息" Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="userinfo.aspx.cs" Inherits="user_userinfo" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    真实姓名：<asp:TextBox ID="ctlRealNameTextBox" runat="server"></asp:TextBox><br />
    邮箱：<asp:TextBox ID="ctlEmailTextBox" runat="server"></asp:TextBox><br />
    主页：<asp:TextBox ID="ctlHomePageTextBox" runat="server"></asp:TextBox><br />
    证件信息：<asp:TextBox ID="ctlIdInfoTextBox" runat="server"></asp:TextBox><br />
    <asp:Button ID="ctlSubmitButton" runat="server" Text="修改信息" OnClick="ctlSubmitButton_Click" />
    <asp:Label ID="ctlUserMsgLabel" runat="server"></asp:Label>
    <hr />
    原密码：<asp:TextBox ID="ctlOldPasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
    新密码：<asp:TextBox ID="ctlNewPasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
    确认密码：<asp:TextBox ID="ctlRepasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
    <asp:Button ID="ctlSubmitChangePasswordButton" runat="server" Text="修改密码" OnClick="ctlSubmitChangePasswordButton_Click" />
    <asp:Label ID="ctlPasswordMsgLabel" runat="server"></asp:Label>
</asp:Content>
