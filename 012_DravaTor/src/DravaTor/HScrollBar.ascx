<%@ Control Language="C#" Inherits="DravaTor.HScrollBar" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><a id="l" runat="server" href="javascript:"><img id="iml" runat="server" src="Images/1x1.gif" width="16" height="16" alt="" /></a></td>
<td class="hs"><img id="im" runat="server" src="Images/1x1.gif" width="10" height="16" alt="" /></td>
<td><a id="r" runat="server" href="javascript:"><img id="imr" runat="server" src="Images/1x1.gif" width="16" height="16" alt="" /></a></td>
<td style="padding-left: 6px"><asp:Label id="lbl" runat="server" /></td>
</tr>
</table><input type="hidden" id="hf" runat="server" /><asp:Literal id="lJavaScript" runat="server" />
