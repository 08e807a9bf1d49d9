<%@ Page Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" Src="soarecord.aspx.cs" Inherits="ASP.dns_soarecord" Title="SOA记录" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <script type="text/javascript">
        function valuechange() {
            var h = document.getElementById('<%= ctlHostTextBox.ClientID %>').value;
            var d = document.getElementById('<%= ctlDomainHideField.ClientID %>').value;
            document.getElementById('<%= ctlFQDNLabel.ClientID %>').innerHTML = (h == '' || h == '@') ? d : h + '.' + d;
            return true;
        }
    </script>
    <h2>SOA记录：<asp:Label ID="ctlFQDNLabel" runat="server" /></h2>
    <asp:HiddenField ID="ctlDomainHideField" runat="server" />
    <asp:HiddenField ID="HiddenField1" runat="server" />
    <table>
        <tr><td>主机</td><td><asp:TextBox ID="ctlHostTextBox" runat="server" Text="@" /></td></tr>
        <tr><td>类型</td><td><asp:DropDownList ID="ctlTypeDropDownList" runat="server" /></td></tr>
        <tr><td>值</td><td><asp:TextBox ID="ctlValueTextBox" runat="server" /></td></tr>
        <tr><td>线路</td><td><asp:DropDownList ID="ctlNetMarkDropDownList" runat="server" /></td></tr>
        <tr><td>TTL</td><td><asp:TextBox ID="ctlTTLTextBox" runat="server" Text="3600" /></td></tr>
        <tr><td>主域名服务器</td><td><asp:TextBox ID="ctlPrimaryTextBox" runat="server" /></td></tr>
        <tr><td>管理员邮箱</td><td><asp:TextBox ID="ctlAuthorityTextBox" runat="server" /></td></tr>
        <tr><td>序列号</td><td><asp:TextBox ID="ctlSNTextBox" runat="server" Text="1" /></td></tr>
        <tr><td>刷新</td><td><asp:TextBox ID="ctlRefreshTextBox" runat="server" Text="3600" /></td></tr>
        <tr><td>重试</td><td><asp:TextBox ID="ctlRetryTextBox" runat="server" Text="600" /></td></tr>
        <tr><td>过期</td><td><asp:TextBox ID="ctlExpireTextBox" runat="server" Text="86400" /></td></tr>
        <tr><td>最小TTL</td><td><asp:TextBox ID="ctlMinttlTextBox" runat="server" Text="3600" /></td></tr>
        <tr><td></td><td><asp:CheckBox ID="ctlStateCheckBox" runat="server" Text="启用" Checked="true" /></td></tr>
        <tr><td></td><td><asp:Button ID="ctlSubmitButton" runat="server" Text="保存" OnClick="ctlSubmitButton_Click" /></td></tr>
    </table>
</asp:Content>
