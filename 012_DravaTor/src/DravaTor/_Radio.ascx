<%@ Control Language="C#" Inherits="DravaTor._Radio" AutoEventWireup="false" %>
<asp:Literal id="snap" runat="server" /><table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td><asp:Literal id="f2" runat="server" Text='<div class="f2"></div>' /></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td class="flt"><span id="lbl" runat="server"></span></td>
<td class="fmt">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><asp:RadioButtonList id="rbl" runat="server" CssClass="rbl" RepeatLayout="Flow" /></td>
<td><a id="p" runat="server" href="javascript:"><img id="imp" runat="server" src="~/Images/Picker.gif" alt="" /></a></td>
<td><asp:Button id="bt" runat="server" CssClass="btm4" Visible="false" /></td>
</tr>
</table>
</td>
<td><asp:Literal id="lHelp" runat="server" /></td>
</tr>
</table><asp:Literal id="snap2" runat="server" /><asp:Literal id="js" runat="server" />
