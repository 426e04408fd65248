<%@ Control Language="C#" Inherits="DravaTor.App_Tools" AutoEventWireup="false" %>
<div id="div0" runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><table id="t" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" NavigateUrl="javascript:" /></td></tr></table></td></tr>
</table>
<div id="div" runat="server" style="display:none">
<asp:HyperLink id="hlEdit" runat="server" NavigateUrl="javascript:" Text="..." />
<asp:ImageButton id="btCopy" runat="server" AlternateText="=" />
<asp:Button id="btCopy2" runat="server" style="display:none" />
<asp:HyperLink id="hlExport" runat="server" NavigateUrl="javascript:" Text="&gt;" />
</div>
</div>
