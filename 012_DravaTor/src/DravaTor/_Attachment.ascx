<%@ Control Language="C#" Inherits="DravaTor._Attachment" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1" runat="server" Text='<div class="f1"></div>' /></td><td><asp:Literal id="f2" runat="server" Text='<div class="f2"></div>' /></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td class="flt"><span id="lbl" runat="server"></span></td>
<td class="fmt">
<asp:Label id="dir" runat="server" style="display:none" />
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="false" ShowHeader="false" BorderWidth="0" CellPadding="1" CellSpacing="0">
<Columns><asp:TemplateColumn><ItemTemplate><asp:Label id="l" runat="server" /></ItemTemplate></asp:TemplateColumn><asp:TemplateColumn><ItemTemplate><asp:Button id="bt" runat="server" CssClass="btm4" CommandName="Delete" /></ItemTemplate></asp:TemplateColumn></Columns>
</asp:DataGrid>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:Label id="lEmpty" runat="server" /></td></tr></table>
<input type="file" id="file" runat="server" /><asp:Literal id="lUpload" runat="server" /><asp:Button id="btUpload" runat="server" CssClass="btm4" Text="&gt;" CausesValidation="false" />
</td>
<td></td>
</tr>
</table>
