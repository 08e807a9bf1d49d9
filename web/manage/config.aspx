<%@ Page Title="系统设置" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="config.aspx.cs" Inherits="manage_config" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>系统设置</h2>
    <table>
        <tr><td>SMTP服务器：</td><td><asp:TextBox ID="ctlSmtpHostTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>SMTP用户：</td><td><asp:TextBox ID="ctlSmtpUserTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>SMTP密码：</td><td><asp:TextBox ID="ctlSmtpPasswordTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>使用TLS：</td><td><asp:CheckBox ID="ctlSmtpEnableTlsCheckBox" runat="server" /></td></tr>
        <tr><td>发件人地址：</td><td><asp:TextBox ID="ctlSmtpFromTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>发件人名称：</td><td><asp:TextBox ID="ctlSmtpNameTextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>URL转发服务器：</td><td><asp:TextBox ID="ctlUrlServer1TextBox" runat="server"></asp:TextBox></td></tr>
        <tr><td>新用户等级：</td><td><asp:DropDownList ID="ctlNewUserGradeDropDownList" runat="server"></asp:DropDownList></td></tr>
        <tr><td></td><td>
            <asp:Button ID="ctlSubmitButton" runat="server" Text="保存" OnClick="ctlSubmitButton_Click" />
            <asp:LinkButton ID="ctlTextMailLinkButton" runat="server" OnClick="ctlTextMailLinkButton_Click">发送测试邮件</asp:LinkButton>
            <asp:Label ID="ctlMsgLabel" runat="server"></asp:Label>
        </td></tr>
    </table>
</asp:Content>
