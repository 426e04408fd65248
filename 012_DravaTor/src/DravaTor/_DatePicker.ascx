<%@ Control Language="C#" Inherits="DravaTor._DatePicker" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<asp:Literal id="snap" runat="server" /><table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td><asp:Literal id="f2" runat="server" Text='<div class="f2"></div>' /></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td class="flt"><span id="lbl" runat="server"></span></td>
<td class="fmt">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><uc:DatePicker id="d" runat="server" /></td>
<td><a id="p" runat="server" visible="false" href="javascript:"><img id="imp" runat="server" visible="false" src="~/Images/Picker.gif" alt="" /></a></td>
</tr>
</table>
</td>
<td><asp:Literal id="lHelp" runat="server" /></td>
</tr>
</table><asp:Literal id="snap2" runat="server" /><asp:Literal id="lJavaScript" runat="server" />
