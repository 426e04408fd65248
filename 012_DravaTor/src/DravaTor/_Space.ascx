<%@ Control Language="C#" Inherits="DravaTor._Space" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td><asp:Literal id="f2" runat="server" Text='<div class="f2"></div>' /></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td><asp:Literal id="l1" runat="server" /></td>
<td><table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%"><tr><td><asp:Literal id="l2" runat="server" /></td></tr></table></td>
<td><asp:Literal id="l3" runat="server" /></td>
</tr>
</table>
