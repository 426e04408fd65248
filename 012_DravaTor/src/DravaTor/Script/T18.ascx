<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T18" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><asp:Literal id="lLine" runat="server" /> <select id="ddl" runat="server"></select></td><td><asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /><span style="display:none"><asp:Literal id="lID" runat="server" /></span><asp:Literal id="l" runat="server" /></td></tr>
</table>
