<%@ Control Language="C#" Inherits="DravaTor._RichText" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td><td></td><td></td></tr>
<tr><td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td><td colspan="2"><asp:Literal id="l" runat="server" /></td><td></td></tr>
</table>
