<%@ Page Language="C#" MasterPageFile="~/Templates/v1masterpage.master" AutoEventWireup="true" Src="records.aspx.cs" Inherits="ASP.dns_records" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h2>域名：<asp:Label ID="ctlDomainLabel" runat="server" /></h2>
    <p>所有者：<asp:Label ID="ctlOwnerLabel" runat="server" />
        等级：<asp:Label ID="ctlDomainGradeLabel" runat="server" />
        状态：<asp:Label ID="ctlStatusLabel" runat="server" />
        <a href="domains.aspx">返回域名列表</a></p>
    <asp:Menu ID="ctlRecordMenu" runat="server" Orientation="Horizontal">
        <Items>
            <asp:MenuItem Text="添加记录" Target="dnspopup">
                <asp:MenuItem Text="A/CNAME/TXT/AAAA/NS记录" Target="dnspopup" />
                <asp:MenuItem Text="MX记录" Target="dnspopup" />
                <asp:MenuItem Text="SOA记录" Target="dnspopup" />
                <asp:MenuItem Text="URL转发记录" Target="dnspopup" />
                <asp:MenuItem Text="-" Selectable="false" />
                <asp:MenuItem Text="域劫持记录" Target="dnspopup" />
            </asp:MenuItem>
        </Items>
    </asp:Menu>
    <p>排序：<a href='records.aspx?domain=<%= domain %>&amp;sort=host'>主机</a>
        <a href='records.aspx?domain=<%= domain %>&amp;sort=type'>类型</a>
        <a href='records.aspx?domain=<%= domain %>&amp;sort=value'>值</a></p>
    <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1">
        <ProgressTemplate>处理中...</ProgressTemplate>
    </asp:UpdateProgress>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:Repeater ID="Repeater1" runat="server" OnItemCommand="Repeater1_ItemCommand" OnItemDataBound="Repeater1_ItemDataBound">
                <HeaderTemplate>
                    <table border="1" cellspacing="0" cellpadding="3">
                        <tr><th>状态</th><th>主机</th><th>类型</th><th>线路</th><th>值</th><th>TTL</th>
                            <th style='width:<%# stateTDLen %>'><asp:Label ID="ctlHeaderMonitorLabel" runat="server" Text="监控" Visible="false" /></th><th>操作</th></tr>
                </HeaderTemplate>
                <ItemTemplate>
                        <tr style='background-color:<%# Eval("fullbackcolor") %>'>
                            <td><asp:Label ID="ctlStateLabel" runat="server" /></td>
                            <td><asp:Label ID="ctlFQDNLabel" runat="server" /></td>
                            <td><asp:Label ID="ctlTypeLabel" runat="server" /></td>
                            <td><asp:Label ID="ctlNetmarkNameLabel" runat="server" Text='<%# Eval("netmark") %>' /></td>
                            <td><asp:Label ID="ctlValueLabel" runat="server" Text='<%# Eval("value") %>' /></td>
                            <td><%# Eval("ttl") %></td>
                            <td><asp:Label ID="ctlMonitorLabel" runat="server" />
                                <asp:HyperLink ID="ctlMonitorHyperLink" runat="server" Text="监控" Target="dnspopup" /></td>
                            <td>
                                <a href='record.aspx?_id=<%# Eval("_id") %>' target="dnspopup">修改</a>
                                <asp:LinkButton ID="ctlStateButton" runat="server" CommandArgument='<%# Eval("_id") %>' />
                                <asp:LinkButton ID="ctlDeleteButton" runat="server" Text="删除" CommandName="deleteRecord" CommandArgument='<%# Eval("_id") %>' OnClientClick="return confirm('要删除这条记录吗？');" />
                            </td>
                        </tr>
                </ItemTemplate>
                <FooterTemplate>
                    </table>
                </FooterTemplate>
            </asp:Repeater>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
