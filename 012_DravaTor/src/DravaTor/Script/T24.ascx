<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T24" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><asp:Label id="lblText" runat="server" /></td><td><asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /><span style="display:none"><asp:Literal id="lID" runat="server" /></span></td></tr>
</table>
