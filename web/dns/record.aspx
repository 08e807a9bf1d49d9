<%@ Page Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="record.aspx.cs" Inherits="dns_record" Title="记录" %>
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
    <h2>记录：<asp:Label ID="ctlFQDNLabel" runat="server" /></h2>
    <asp:HiddenField ID="ctlDomainHideField" runat="server" />
    <table>
        <tr><td>主机</td><td><asp:TextBox ID="ctlHostTextBox" runat="server" /></td></tr>
        <tr><td>类型</td><td><asp:DropDownList ID="ctlTypeDropDownList" runat="server" /></td></tr>
        <tr><td>值</td><td><asp:TextBox ID="ctlValueTextBox" runat="server" /></td></tr>
        <tr><td>线路</td><td><asp:DropDownList ID="ctlNetMarkDropDownList" runat="server" /></td></tr>
        <tr><td>TTL</td><td><asp:TextBox ID="ctlTTLTextBox" runat="server" Text="3600" /></td></tr>
        <tr><td></td><td><asp:CheckBox ID="ctlStateCheckBox" runat="server" Text="启用" Checked="true" /></td></tr>
        <tr><td></td><td><asp:Button ID="ctlSubmitButton" runat="server" Text="保存" OnClick="ctlSubmitButton_Click" /></td></tr>
    </table>
</asp:Content>
