<%@ Page Title="注册" Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="signup.aspx.cs" Inherits="user_signup" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    用户名：<asp:TextBox ID="ctlUsernameTextBox" runat="server"></asp:TextBox><br />
    密码：<asp:TextBox ID="ctlPasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
    确认密码：<asp:TextBox ID="ctlRepasswordTextBox" runat="server" TextMode="Password"></asp:TextBox><br />
    真实姓名：<asp:TextBox ID="ctlRealnameTextBox" runat="server"></asp:TextBox><br />
    邮箱：<asp:TextBox ID="ctlEmailTextBox" runat="server"></asp:TextBox><br />
    主页：<asp:TextBox ID="ctlHomePageTextBox" runat="server"></asp:TextBox><br />
    证件信息：<asp:TextBox ID="ctlIDInfoTextBox" runat="server"></asp:TextBox><br />
    验证码：<asp:TextBox ID="ctlValidateCodeTextBox" runat="server"></asp:TextBox> <img src="../ValidateCode.ashx" alt="验证码" /><br />
    同意服务条款：<asp:RadioButtonList ID="ctlConfirm1RadioButtonList" runat="server" RepeatDirection="Horizontal">
        <asp:ListItem Value="1">同意</asp:ListItem><asp:ListItem Value="0" Selected="True">不同意</asp:ListItem>
    </asp:RadioButtonList>
    同意隐私条款：<asp:RadioButtonList ID="ctlConfirm2RadioButtonList" runat="server" RepeatDirection="Horizontal">
        <asp:ListItem Value="1">同意</asp:ListItem><asp:ListItem Value="0" Selected="True">不同意</asp:ListItem>
    </asp:RadioButtonList>
    <asp:Button ID="ctlSubmitButton" runat="server" Text="注册" OnClick="ctlSubmitButton_Click" />
</asp:Content>
