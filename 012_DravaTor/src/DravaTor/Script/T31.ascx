<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T31" AutoEventWireup="false" %>
<%@ Register TagPrefix="sd" TagName="Comment" Src="../ScriptDesigner/Comment.ascx" %>
<%@ Register TagPrefix="sd" TagName="ExpressionBuilder" Src="../ScriptDesigner/ExpressionBuilder.ascx" %>
<%@ Register TagPrefix="sd" TagName="QueryBuilder" Src="../QueryBuilder.ascx" %>
<%@ Register TagPrefix="sd" TagName="VariableXColumnXValue" Src="../ScriptDesigner/VariableXColumnXValue.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><sd:ExpressionBuilder id="eb" runat="server" /></td><td>&rarr;</td><td><sd:QueryBuilder id="qb" runat="server" /></td><td>=</td><td><sd:VariableXColumnXValue id="vcv" runat="server" /></td><td><sd:Comment id="c" runat="server" /></td><td><asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /><span style="display:none"><asp:Literal id="lID" runat="server" /></span><asp:Literal id="l" runat="server" /></td></tr>
</table>
