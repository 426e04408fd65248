<%@ Control Language="C#" Inherits="DravaTor.App_Companies" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td><img id="imPlus" runat="server" src="Images/Plus.gif" alt="" /></td>
<td><table id="TableMenu" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:Label id="lblCompany" runat="server" /></td></tr></table></td>
</tr>
</table>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:LinkButton id="lbtActivate" runat="server" /></td></tr>
</table>
