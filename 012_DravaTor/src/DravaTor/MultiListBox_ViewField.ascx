<%@ Control Language="C#" Inherits="DravaTor.MultiListBox_ViewField" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td valign="top">
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Label id="lblAppGroup" runat="server" /><br><asp:ListBox id="lbAppGroups" runat="server" Rows="4" /></td></tr>
<tr><td><asp:Label id="lblApp" runat="server" /><br><asp:ListBox id="lbApps" runat="server" Rows="4" /></td></tr>
<tr><td><asp:Label id="lblViewPage" runat="server" /><br><asp:ListBox id="lbViewPages" runat="server" Rows="4" /></td></tr>
<tr><td><asp:Label id="lblViewField" runat="server" /><br><asp:ListBox id="ListBox1" runat="server" Rows="8" /></td></tr>
</table>
</td>
<td valign="middle">
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><a id="right" runat="server" href="javascript:"><img id="imnr" runat="server" src="~/Images/NextRecord.gif" alt="&gt;" /></a></td></tr>
<tr><td><a id="left" runat="server" href="javascript:"><img id="impr" runat="server" src="~/Images/PreviousRecord.gif" alt="&lt;" /></a></td></tr>

</table>
</td>
<td valign="top"><asp:Label id="lblSelected" runat="server" /><br><asp:ListBox id="ListBox2" runat="server" Rows="16" /></td>
<td valign="middle">
<a id="up" runat="server" href="javascript:"><img id="imur" runat="server" src="~/Images/Up.gif" alt="^" /></a><br>
<a id="down" runat="server" href="javascript:"><img id="imdr" runat="server" src="~/Images/Down.gif" alt="v" /></a><br>
<input type="button" id="btRename" runat="server" />
</td>
</tr>
</table>
<div style="display:none"><asp:ListBox id="lbAvailable" runat="server" /><asp:TextBox id="tbValues" runat="server" /><asp:TextBox id="tbTexts" runat="server" /><input type="button" id="bt" runat="server" /></div>
<asp:Literal id="l" runat="server" /><asp:Literal id="l2" runat="server" />
