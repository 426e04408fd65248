<%@ Control Language="C#" Inherits="DravaTor.MultiListBox_ViewPage" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Label id="lblAppGroup" runat="server" /></td><td><asp:Label id="lblApp" runat="server" /></td><td><asp:Label id="lblViewPage" runat="server" /></td><td></td><td><asp:Label id="lblSelected" runat="server" /></td><td></td></tr>
<tr>
<td valign="top"><asp:ListBox id="lbAppGroups" runat="server" CssClass="lb" Rows="10" /></td>
<td valign="top"><asp:ListBox id="lbApps" runat="server" CssClass="lb" Rows="10" /></td>
<td valign="top"><asp:ListBox id="ListBox1" runat="server" CssClass="lb" Rows="10" SelectionMode="Multiple" /></td>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><a id="right" runat="server" href="javascript:"><img id="imnr" runat="server" src="Images/NextPage.gif" alt="&gt;" /></a></td></tr>
<tr><td><a id="left" runat="server" href="javascript:"><img id="impr" runat="server" src="Images/PreviousPage.gif" alt="&lt;" /></a></td></tr>
</table>
</td>
<td valign="top"><asp:ListBox id="ListBox2" runat="server" CssClass="lb" Rows="10" SelectionMode="Multiple" /><br><input type="button" id="btRename" runat="server" class="bt" /></td>
<td>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><a id="up" runat="server" href="javascript:"><img id="imur" runat="server" src="Images/1x1.gif" alt="^" /></a></td></tr>
<tr><td><a id="down" runat="server" href="javascript:"><img id="imdr" runat="server" src="Images/1x1.gif" alt="v" /></a></td></tr>
<tr><td><a id="separator" runat="server" href="javascript:"><img id="ims" runat="server" src="Images/SeparatorA.gif" alt="-" /></a></td></tr>
</table>
</td>
</tr>
</table>
<asp:ListBox id="lbAvailable" runat="server" style="display:none" /><asp:TextBox id="tbValues" runat="server" style="display:none" /><asp:TextBox id="tbTexts" runat="server" style="display:none" /><input type="button" id="bt" runat="server" style="display:none" />
<asp:Literal id="l" runat="server" />
