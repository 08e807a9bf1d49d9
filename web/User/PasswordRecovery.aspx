<%@ Page Title="找回密码" Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="PasswordRecovery.aspx.cs" Inherits="User_PasswordRecovery" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:Panel ID="Panel1" runat="server">
        用户名：<asp:TextBox ID="ctlUsernameTextBox" runat="server"></asp:TextBox><br />
        邮箱：<asp:TextBox ID="ctlEmailTextBox" runat="server"></asp:TextBox><br />
        <asp:Button ID="ctlSubmitButton" runat="server" Text="发送找回密码邮件" OnClick="ctlSubmitButton_Click" />
        <asp:Label ID="ctlMsgLabel" runat="server"></asp:Label>
    </asp:Panel>
    <asp:Panel ID="Panel2" runat="server" Visible="false">
        用户名：<asp:TextBox ID="ctlUsernameTextBox2" runat="server"></asp:TextBox><br />
        新密码：<asp:TextBox ID="ctlPasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
        确认密码：<asp:TextBox ID="ctlRepasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
        <asp:Button ID="ctlUpdatePasswordButton" runat="server" Text="修改密码" OnClick="ctlUpdatePasswordButton_Click" />
        <asp:Label ID="ctlUpdateMsgLabel" runat="server"></asp:Label>
    </asp:Panel>
</asp:Content>
