<%@ Control Language="C#" Inherits="DravaTor.App_Portals" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><img id="im" runat="server" src="Images/Plus.gif" alt="" /></td>
<td><table id="t" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" /></td></tr></table></td>
</tr>
<tr>
<td></td>
<td><table id="Table2" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:LinkButton id="lbt" runat="server" /></td></tr></table></td>
</tr>
</table>
