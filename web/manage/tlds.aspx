<%@ Page Title="顶级域" Language="C#" MasterPageFile="~/Manage/MasterPage.master" AutoEventWireup="true" CodeFile="tlds.aspx.cs" Inherits="manage_tlds" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h2>顶级域</h2>
    <p>顶级域（每行一个）：<br />
        <asp:TextBox ID="ctlTLDTextBox" runat="server" TextMode="MultiLine" Rows="5" Columns="30"></asp:TextBox>
        <asp:Button ID="ctlSubmitButton" runat="server" Text="添加" OnClick="ctlSubmitButton_Click" /></p>
    <table>
        <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
            <ItemTemplate>
                <tr>
                    <td><%# Server.HtmlEncode(Eval("tld").ToString()) %></td>
                    <td><asp:HyperLink ID="ctlModifyHuperLink" runat="server">修改</asp:HyperLink>
                        <asp:LinkButton ID="ctlDeleteLinkButton" runat="server" CommandName="deletetld">删除</asp:LinkButton></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
