<%@ Control Language="C#" Inherits="DravaTor._TextBox" AutoEventWireup="false" %>
<asp:Literal id="snap" runat="server" /><table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td><asp:Literal id="f2" runat="server" Text='<div class="f2"></div>' /></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td class="flt"><span id="lbl" runat="server"></span></td>
<td class="fmt">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><asp:TextBox id="tb" runat="server" CssClass="tb" /><div id="div" runat="server" style="display:inline"><asp:TextBox id="tb2" runat="server" CssClass="tb" Width="40" /></div></td>
<td><asp:Label id="v" runat="server" /><asp:Label id="s" runat="server" /></td>
<td><a id="dp" runat="server" href="javascript:"><img id="imdp" runat="server" src="~/Images/DatePicker.gif" alt="" /></a></td>
<td><a id="cp" runat="server" href="javascript:"><img id="imcp" runat="server" src="~/Images/1x1.gif" class="cp2" alt="" /></a></td>
<td><a id="p" runat="server" href="javascript:"><img id="imp" runat="server" src="~/Images/Picker.gif" alt="" /></a></td>
<td><asp:Button id="bt" runat="server" CssClass="btm4" Visible="false" /></td>
</tr>
</table>
</td>
<td><asp:Literal id="lHelp" runat="server" /></td>
</tr>
</table><asp:Literal id="snap2" runat="server" /><asp:Literal id="lJavaScript" runat="server" /><asp:Literal id="js" runat="server" />
