<%@ Control Language="C#" Inherits="DravaTor._JavaScript" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td class="flt"><span id="lbl" runat="server"><asp:Literal id="lName" runat="server" /></span></td>
<td class="fmt"><table id="Table2" runat="server" cellspacing="0" cellpadding="0"><tr><td></td></tr></table></td>
<td></td>
</tr>
</table><asp:Literal id="l" runat="server" />
