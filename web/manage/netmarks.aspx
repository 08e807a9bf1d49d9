<%@ Page Title="网络线路" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="netmarks.aspx.cs" Inherits="manage_netmarks" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>网络线路</h2>
    <p>线路标记：<asp:TextBox ID="ctlNetmarkTextbox" runat="server"></asp:TextBox>
        名称：<asp:TextBox ID="ctlNotenameTextBox" runat="server"></asp:TextBox>
        <asp:Button ID="ctlSubmitButton" runat="server" Text="添加" OnClick="ctlSubmitButton_Click" /></p>
    <table>
        <tr><th>ID</th><th>线路标记</th><th>名称</th><th>等级</th><th>状态</th><th>操作</th></tr>
        <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("id") %></td>
                    <td><a href="ipaddressmarks.aspx?mark=<%# Server.UrlEncode(Eval("netmark").ToString()) %>"><%# Server.HtmlEncode(Eval("netmark").ToString()) %></a></td>
                    <td><%# Server.HtmlEncode(Eval("notename").ToString()) %></td>
                    <td><%# Eval("grade") %></td>
                    <td><%# Eval("state") %></td>
                    <td><asp:HyperLink ID="ctlModifyHyperLink" runat="server">修改</asp:HyperLink>
                        <asp:LinkButton ID="ctlDeleteLinkButton" runat="server">删除</asp:LinkButton></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
