<%@ Page Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" CodeFile="domains.aspx.cs" Inherits="dns_domains" Title="我的域名" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>域名列表</h2>
    <p><a href="domain.aspx" target="dnspopup">添加域名</a></p>
    <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
        <HeaderTemplate>
            <table border="1" cellspacing="0" cellpadding="3">
                <tr><th>域名</th><th>状态</th><th>记录数</th><th>等级</th><th>创建时间</th><th>操作</th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr>
                    <td><a href='records.aspx?domain=<%# Eval("domain") %>'><asp:Label ID="ctlDomainLabel" runat="server" /></a></td>
                    <td><asp:Label ID="ctlStateLabel" runat="server" /></td>
                    <td><%# Eval("records") %></td>
                    <td><%# Eval("grade") %></td>
                    <td><%# Eval("created_on") %></td>
                    <td>
                        <a href='records.aspx?domain=<%# Eval("domain") %>'>记录</a>
                        <a href='domain.aspx?domain=<%# Eval("domain") %>' target="dnspopup">设置</a>
                        <asp:LinkButton ID="ctlChangStateLinkButton" runat="server" />
                        <asp:LinkButton ID="ctlDeleteLinkButton" runat="server" Text="删除" CommandName="deletedomain" CommandArgument='<%# Eval("domain") %>' OnClientClick="return confirm('要删除这个域名及其全部记录吗？');" />
                    </td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
</asp:Content>
