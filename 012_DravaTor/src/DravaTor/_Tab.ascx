<%@ Control Language="C#" Inherits="DravaTor._Tab" AutoEventWireup="false" %>
<asp:Literal id="tab2" runat="server" /><table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td><td></td><td></td></tr>
<tr><td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td><td colspan="2"><table id="Table2" runat="server" cellspacing="0" cellpadding="2" width="100%"><tr><td class="TitleControlTD"><asp:Literal id="l" runat="server" /></td></tr></table></td><td></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a2" runat="server" visible="false" href="javascript:">...</a></td>
<td><asp:Literal id="l1" runat="server" /></td>
<td><table id="Table4" runat="server" cellspacing="0" cellpadding="0" width="100%"><tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /><asp:Literal id="l2" runat="server" /></td></tr></table></td>
<td><asp:Literal id="l3" runat="server" /></td>
</tr>
</table><asp:Literal id="tab" runat="server" />
