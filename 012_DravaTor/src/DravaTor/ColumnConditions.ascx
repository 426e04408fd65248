<%@ Control Language="C#" Inherits="DravaTor.ColumnConditions" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><img id="im" runat="server" src="Images/Conditions.gif" alt="" /></td><td><div id="div" runat="server"><asp:HyperLink id="hl" runat="server" NavigateUrl="javascript:" /></div></td></tr>
</table>
