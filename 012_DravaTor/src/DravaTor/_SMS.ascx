<%@ Control Language="C#" Inherits="DravaTor._SMS" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="ComboBox.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td></tr>
<tr>
<td style="padding-right: 0px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td width="100%">
<table cellspacing="0" cellpadding="2">
<tr><td><label id="s" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" /></td></tr>
<tr><td><label id="r" runat="server"></label></td><td><uc:ComboBox id="cb" runat="server" /></td></tr>
<tr><td><label id="m" runat="server"></label></td><td><asp:TextBox id="tb" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td></td><td><asp:Button id="bt" runat="server" /> <asp:Label id="message" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
