<%@ Control Language="C#" Inherits="DravaTor._Title" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td></tr>
<tr>
<td style="padding-right: 0px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td width="100%">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td width="100%"><h1 id="h1" runat="server"><asp:Literal id="lA" runat="server" /></h1></td><td><img id="imtb" runat="server" src="~/Images/1x1.gif" alt="" /></td><td><asp:Literal id="lA2" runat="server" /></td></tr>
<tr><td><img id="imsbl" runat="server" src="~/Images/1x1.gif" alt="" /></td><td><img id="imstr" runat="server" src="~/Images/1x1.gif" alt="" /></td><td><img id="imsbr" runat="server" src="~/Images/1x1.gif" alt="" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Literal id="lB" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
