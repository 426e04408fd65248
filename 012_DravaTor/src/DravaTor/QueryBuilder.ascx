<%@ Control Language="C#" Inherits="DravaTor.QueryBuilder" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><img id="im" runat="server" src="~/Images/QueryBuilder.gif" alt="" /></td>
<td><div id="div" runat="server"><asp:HyperLink id="hl" runat="server" NavigateUrl="javascript:" /></div></td>
<td><asp:TextBox id="tb" runat="server" style="display:none" /><asp:Button id="bt" runat="server" CausesValidation="false" style="display:none" /></td>
</tr>
</table>
