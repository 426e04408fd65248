<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.ExpressionBuilder" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><img id="im" runat="server" alt="" /></td><td><div id="div" runat="server"><asp:HyperLink id="hl" runat="server" NavigateUrl="javascript:" /></div></td></tr>
</table>
