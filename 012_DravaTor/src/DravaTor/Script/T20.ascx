<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T20" AutoEventWireup="false" %>
<%@ Register TagPrefix="sd" TagName="ExpressionBuilder" Src="../ScriptDesigner/ExpressionBuilder.ascx" %>
<%@ Register TagPrefix="sd" TagName="QueryBuilder" Src="../QueryBuilder.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><sd:ExpressionBuilder id="eb" runat="server" /></td><td>&rarr;</td><td><sd:QueryBuilder id="qb" runat="server" /></td><td><asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /><span style="display:none"><asp:Literal id="lID" runat="server" /></span></td></tr>
</table>
