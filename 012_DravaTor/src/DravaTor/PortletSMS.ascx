<%@ Control Language="C#" Inherits="DravaTor.PortletSMS" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="ComboBox.ascx" %>
<table id="t0" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="t1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td></tr>
</table>
<table cellspacing="0" cellpadding="2">
<tr><td><label id="s" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" /></td></tr>
<tr><td><label id="r" runat="server"></label></td><td><uc:ComboBox id="cb" runat="server" /></td></tr>
<tr><td><label id="m" runat="server"></label></td><td><asp:TextBox id="tb" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td></td><td><asp:Button id="bt" runat="server" /> <asp:Label id="message" runat="server" /></td></tr>
</table>
</td>
<td class="ShadowRight"></td>
</tr>
<tr><td class="ShadowBottom"></td><td></td></tr>
</table>
