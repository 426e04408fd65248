<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.T22" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="lbl" runat="server"></span></td><td><asp:Label id="lblText" runat="server" /></td><td><span style="display:none"><asp:Literal id="lID" runat="server" /></span></td></tr>
</table>
