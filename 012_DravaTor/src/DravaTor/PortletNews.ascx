<%@ Control Language="C#" Inherits="DravaTor.PortletNews" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Div" Src="Div.ascx" %>
<table id="t0" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="t1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td></tr>
<tr><td><uc:Div id="Div1" runat="server" /></td></tr>
</table>
</td>
<td class="ShadowRight"></td>
</tr>
<tr><td class="ShadowBottom"></td><td></td></tr>
</table>
