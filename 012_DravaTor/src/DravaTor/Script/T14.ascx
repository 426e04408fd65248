<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T14" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><asp:HyperLink id="hl" runat="server" NavigateUrl="javascript:" /></td><td><asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /><span style="display:none"><asp:Literal id="lID" runat="server" /></span></td></tr>
</table>
