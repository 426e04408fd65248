<%@ Control Language="C#" Inherits="DravaTor._HTML" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td><td></td><td></td></tr>
<tr><td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td><td class="flt"><asp:Literal id="lName" runat="server" /></td><td></td><td></td></tr>
</table><asp:Literal id="l" runat="server" />
