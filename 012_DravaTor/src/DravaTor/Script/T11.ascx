<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T11" AutoEventWireup="false" %>
<%@ Register TagPrefix="sd" TagName="ExpressionBuilder" Src="../ScriptDesigner/ExpressionBuilder.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><sd:ExpressionBuilder id="eb" runat="server" /></td><td>&rarr;</td><td><asp:Literal id="lLine" runat="server" /> <select id="ddl" runat="server"></select></td><td><asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /><span style="display:none"><asp:Literal id="lID" runat="server" /></span><asp:Literal id="l" runat="server" /></td></tr>
</table>
