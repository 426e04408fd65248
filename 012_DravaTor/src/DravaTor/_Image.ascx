<%@ Control Language="C#" Inherits="DravaTor._Image" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td><asp:Literal id="f2" runat="server" Text='<div class="f2"></div>' /></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td class="flt"><span id="lbl" runat="server"></span></td>
<td class="fmt">
<asp:Label id="l" runat="server" /> <asp:Button id="btEdit" runat="server" CssClass="btm4" CausesValidation="false" /> <asp:Button id="btDelete" runat="server" CssClass="btm4" CausesValidation="false" /><asp:Literal id="lBR" runat="server" Text="&lt;br&gt;" /><asp:Literal id="lHelp0" runat="server" />
<table id="Table2" runat="server" cellspacing="0" cellpadding="0"><tr><td><input type="file" id="file" runat="server" /><asp:Literal id="lUpload" runat="server" /><asp:Button id="btUpload" runat="server" CssClass="btm4" Text="&gt;" CausesValidation="false" /> <asp:Button id="btNew" runat="server" CssClass="btm4" CausesValidation="false" /> <a id="p" runat="server" href="javascript:"><img id="imp" runat="server" src="Images/1x1.gif" alt="" /></a><asp:Literal id="lHelp1" runat="server" /></td></tr></table>
<asp:TextBox id="tb" runat="server" style="display:none" /><asp:TextBox id="tb2" runat="server" style="display:none" />
</td>
<td><asp:Literal id="lJavaScript" runat="server" /></td>
</tr>
</table>
