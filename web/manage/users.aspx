<%@ Page Title="用户" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" Src="users.aspx.cs" Inherits="manage_users" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>用户</h2>
    <table>
        <tr><th>用户名</th><th>真实姓名</th><th>电子邮件</th><th>权限</th><th>等级</th><th>状态</th><th>注册时间</th><th>操作</th></tr>
        <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
            <ItemTemplate>
                <tr>
                    <td><%# Server.HtmlEncode(Eval("username").ToString()) %></td>
                    <td><%# Server.HtmlEncode(Eval("realname").ToString()) %></td>
                    <td><%# Server.HtmlEncode(Eval("email").ToString()) %></td>
                    <td><%# Eval("userlevel") %></td>
                    <td><%# Eval("grade") %></td>
                    <td><%# Server.HtmlEncode(Eval("status").ToString()) %></td>
                    <td><%# Eval("created_on") %></td>
                    <td><asp:HyperLink ID="ctlNavDomainHyperLink" runat="server">域名</asp:HyperLink>
                        <asp:HyperLink ID="ctlUpdateUserHyperLink" runat="server">资料</asp:HyperLink>
                        <asp:LinkButton ID="ctlDeleteUserLinkButton" runat="server" CommandName="deleteuser">删除</asp:LinkButton></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
