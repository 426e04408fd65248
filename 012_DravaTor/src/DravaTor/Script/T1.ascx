<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T1" AutoEventWireup="false" %>
<%@ Register TagPrefix="sd" TagName="VariableXColumn" Src="../ScriptDesigner/VariableXColumn.ascx" %>
<%@ Register TagPrefix="sd" TagName="VariableXColumnXValue" Src="../ScriptDesigner/VariableXColumnXValue.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><sd:VariableXColumn id="vxc" runat="server" /></td><td>=</td><td><sd:VariableXColumnXValue id="vcv1" runat="server" /></td><td><select id="ope2" runat="server"></select></td><td><sd:VariableXColumnXValue id="vcv2" runat="server" /></td><td><asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /><span style="display:none"><asp:Literal id="lID" runat="server" /></span><asp:Literal id="l" runat="server" /></td></tr>
</table>
