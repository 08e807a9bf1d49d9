<%@ Page Language="C#" AutoEventWireup="true" Src="fqdntoip.aspx.cs" Inherits="utilities_fqdntoip" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>域名解析为IP</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label1" runat="server" />
        <asp:Repeater ID="Repeater1" runat="server">
            <HeaderTemplate><ul></HeaderTemplate>
            <ItemTemplate><li><%# Eval("ip") %></li></ItemTemplate>
            <FooterTemplate></ul></FooterTemplate>
        </asp:Repeater>
    </form>
</body>
</html>
