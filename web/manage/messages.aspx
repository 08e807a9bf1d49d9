<%@ Page Title="消息" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="messages.aspx.cs" Inherits="manage_messages" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>消息（共<asp:Label ID="ctlMessageTotalLabel" runat="server"></asp:Label>条）</h2>
    <table>
        <tr><th>标题</th><th>来自</th><th>类型</th><th>级别</th><th>时间</th></tr>
        <asp:Repeater ID="Repeater1" runat="server">
            <ItemTemplate>
                <tr>
                    <td><a href="message.aspx?id=<%# Eval("id") %>"><%# Server.HtmlEncode(Eval("title").ToString()) %></a></td>
                    <td><%# Server.HtmlEncode(Eval("from").ToString()) %></td>
                    <td><%# Server.HtmlEncode(Eval("subtype").ToString()) %></td>
                    <td><%# Eval("level") %></td>
                    <td><%# Eval("date") %></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
    <asp:Button ID="ctlClearMessageButton" runat="server" Text="清除所有消息" OnClick="ctlClearMessageButton_Click" />
</asp:Content>
