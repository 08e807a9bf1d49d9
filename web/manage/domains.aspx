<%@ Page Title="所有域名" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="domains.aspx.cs" Inherits="manage_domains" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>所有域名</h2>
    <table>
        <tr><th>域名</th><th>用户</th><th>等级</th><th>状态</th><th>操作</th></tr>
        <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
            <ItemTemplate>
                <tr>
                    <td><asp:Label ID="ctlDomainLabel" runat="server"></asp:Label></td>
                    <td><%# Server.HtmlEncode(Eval("username").ToString()) %></td>
                    <td><%# Eval("grade") %></td>
                    <td><asp:Label ID="ctlStateLabel" runat="server"></asp:Label></td>
                    <td>
                        <asp:LinkButton ID="ctlChangStateLinkButton" runat="server"></asp:LinkButton>
                        <asp:LinkButton ID="ctlDeleteLinkButton" runat="server" CommandName="deletedomain" CommandArgument='<%# Eval("domain") %>'>删除</asp:LinkButton>
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
