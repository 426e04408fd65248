<%@ Control Language="C#" Inherits="DravaTor.Login" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="ComboBox.ascx" %>
<table id="TableFrame" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Label id="lbl" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="l" runat="server"></label></td><td><uc:ComboBox id="cb" runat="server" /></td></tr>
<tr><td><label id="p" runat="server"></label></td><td><asp:TextBox id="tb" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Button id="bt" runat="server" /><asp:Literal id="br" runat="server" /><asp:Label id="message" runat="server" /></td></tr>
</table>
<asp:Literal id="js" runat="server" />
</td>
<td class="ShadowRight"></td>
</tr>
<tr><td class="ShadowBottom"></td><td></td></tr>
</table>
