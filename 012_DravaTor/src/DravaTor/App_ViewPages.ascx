<%@ Control Language="C#" Inherits="DravaTor.App_ViewPages" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><table cellspacing="0" cellpadding="0"><tr><td><img id="im" runat="server" src="Images/1x1.gif" width="1" height="1" alt="" /></td><td><table id="t" runat="server" url='<%# DataBinder.Eval(Container.DataItem, "id") %>' cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /></td></tr></table></td></tr></table></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="tt" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" NavigateUrl="javascript:" /></td></tr></table>
<div id="div" runat="server" style="display:none">
<asp:HyperLink id="hlEdit" runat="server" NavigateUrl="javascript:" Text="..." />
<asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" />
<asp:HyperLink id="hlSortOrder" runat="server" NavigateUrl="javascript:" Text="^v" />
</div>
</td>
</tr>
</table>
</td>
</tr>
</table>
