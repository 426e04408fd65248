<%@ Control Language="C#" Inherits="DravaTor._News" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Div" Src="Div.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td></td>
<td>
<uc:Div id="Div1" runat="server" />
</td>
</tr>
</table>
