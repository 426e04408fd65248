<%@ Control Language="C#" Inherits="DravaTor.MultiListBox" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Label id="lblAvailable" runat="server" /></td><td></td><td><asp:Label id="lblSelected" runat="server" /></td><td></td></tr>
<tr>
<td><select id="lb1" runat="server" multiple="true"></select></td>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr><td><a id="rightall" runat="server" href="javascript:"><img id="imnp" runat="server" src="Images/np.gif" alt="" border="0" /></a></td></tr>
<tr><td><a id="right" runat="server" href="javascript:"><img id="imnr" runat="server" src="Images/nr.gif" alt="" border="0" /></a></td></tr>
<tr><td><a id="left" runat="server" href="javascript:"><img id="impr" runat="server" src="Images/pr.gif" alt="" border="0" /></a></td></tr>
<tr><td><a id="leftall" runat="server" href="javascript:"><img id="impp" runat="server" src="Images/pp.gif" alt="" border="0" /></a></td></tr>
</table>
</td>
<td><select id="lb2" runat="server" multiple="true"></select></td>
<td>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0">
<tr><td><a id="up" runat="server" href="javascript:"><img id="imur" runat="server" src="Images/ur.gif" alt="" border="0" /></a></td></tr>
<tr><td><a id="down" runat="server" href="javascript:"><img id="imdr" runat="server" src="Images/dr.gif" alt="" border="0" /></a></td></tr>
<tr><td><asp:ImageButton id="ims" runat="server" ImageUrl="~/Images/Separator.gif" Visible="false" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:TextBox id="tb" runat="server" style="display:none" />
<asp:ListBox id="lb" runat="server" style="display:none" />
<asp:RequiredFieldValidator id="rfv" runat="server" ControlToValidate="tb" Display="None" Enabled="false" Visible="false" />
<asp:Literal id="l2" runat="server" />
<asp:Literal id="l" runat="server" />
