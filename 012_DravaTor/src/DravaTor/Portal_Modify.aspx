<%@ Page Language="C#" Inherits="DravaTor.Portal_Modify" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="DragDrop.ascx" %>
<html>
<head>
<title>Settings</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Dialog" onload="lo();">
<form runat="server">
<input type="hidden" id="hfHeader" runat="server" />
<uc:DragDrop id="DragDrop1" runat="server" />
<asp:Label id="lblMessage" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" CssClass="tb" /></td><td><asp:Literal id="lName" runat="server" /></td></tr>
<tr><td><label id="lblUrl" runat="server"></label></td><td><asp:TextBox id="tbUrl" runat="server" CssClass="tb" /></td><td><asp:Literal id="lUrl" runat="server" /></td></tr>
<tr><td><label id="lblCatalog" runat="server"></label></td><td><asp:TextBox id="tbCatalog" runat="server" CssClass="tb" /></td><td><asp:Literal id="lCatalog" runat="server" /></td></tr>
<tr><td valign="top"><label id="lblOptions" runat="server"></label></td><td colspan="2"><asp:CheckBox id="chbSynchro" runat="server" /><br><asp:CheckBox id="chbStatistics" runat="server" /><br><asp:CheckBox id="chbAutoReporting" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr>
<td>
<asp:Label id="lblNoColor" runat="server" />
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" CssClass="tb" /> <a id="cp" runat="server" href="javascript:"><img id="im" runat="server" src="Images/ColorPicker.gif" alt="" border="0" /></a></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" ImageUrl="Images/Delete.gif" AlternateText="x" CausesValidation="false" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Literal id="lColors" runat="server" /><asp:Literal id="ddjs" runat="server" />
</td>
</tr>
</table>
<table id="Table7" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblTemplatesPassword" runat="server"></label></td><td><asp:TextBox id="tbTemplatesPassword" runat="server" CssClass="tb" /></td><td><asp:Literal id="lTemplatesPassword" runat="server" /></td></tr>
<tr><td><label id="lblRestartPassword" runat="server"></label></td><td><asp:TextBox id="tbRestartPassword" runat="server" CssClass="tb" /></td><td><asp:Literal id="lRestartPassword" runat="server" /></td></tr>
<tr><td><label id="lblSynchroPassword" runat="server"></label></td><td><asp:TextBox id="tbSynchroPassword" runat="server" CssClass="tb" /></td><td><asp:Literal id="lSynchroPassword" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRights" runat="server"></label></td></tr>
<tr><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblEmail" runat="server"></label></td><td><asp:TextBox id="tbEmail" runat="server" CssClass="tb" /></td><td><asp:Literal id="lEmail" runat="server" /></td></tr>
<tr><td><label id="lblSmtp" runat="server"></label></td><td><asp:TextBox id="tbSmtp" runat="server" CssClass="tb" /></td><td><asp:Literal id="lSmtp" runat="server" /></td></tr>
<tr><td></td><td colspan="2"><asp:CheckBox id="chbAuthentication" runat="server" onclick="lo();" /></td></tr>
<tr><td colspan="3"></td></tr>
<tr><td><label id="lblAccount" runat="server"></label></td><td colspan="2"><asp:TextBox id="tbAccount" runat="server" CssClass="tb" /></td></tr>
<tr><td><label id="lblPassword" runat="server"></label></td><td colspan="2"><asp:TextBox id="tbPassword" runat="server" CssClass="tb" /></td></tr>
<tr><td valign="top"><label id="lblType" runat="server"></label></td><td><asp:RadioButtonList id="rblType" runat="server"><asp:ListItem Value="0">AUTO</asp:ListItem><asp:ListItem Value="1">LOGIN</asp:ListItem><asp:ListItem Value="2">PLAIN</asp:ListItem><asp:ListItem Value="3">CRAM-MD5</asp:ListItem></asp:RadioButtonList></td><td><asp:Literal id="lType" runat="server" /></td></tr>
<tr><td colspan="3"><asp:Literal id="lTest" runat="server" /></td></tr>
</table>
<table id="Table8" runat="server" cellspacing="0" cellpadding="2">
<tr>
<td>
<asp:Label id="lblEmpty" runat="server" />
<asp:DataGrid id="dg2" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:Literal id="l" runat="server" Text='<%# Container.DataItem %>' /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" CommandArgument='<%# Container.DataItem %>' ImageUrl="Images/Delete.gif" AlternateText="x" CausesValidation="false" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
<tr><td><table id="Table9" runat="server" cellspacing="0" cellpadding="0"><tr><td><label id="lbl2" runat="server"></label><input type="file" id="file" runat="server" /> <asp:Literal id="lUpload" runat="server" /></td></tr></table></td></tr>
</table>
<table id="Table6" runat="server" cellspacing="0" cellpadding="2">
<tr><td valign="top"><label id="lblNavigator" runat="server"></label></td><td><asp:RadioButtonList id="rblNavigator" runat="server" /></td><td><asp:Literal id="lNavigator" runat="server" /></td></tr>
<tr><td valign="top"><label id="lblElearning" runat="server"></label></td><td><asp:RadioButtonList id="rblElearning" runat="server" /></td><td><asp:Literal id="lElearning" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="TableButtons" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Button id="btColor" runat="server" CssClass="bt" CausesValidation="false" /></td><td></td><td></td><td><asp:Button id="btSmtp" runat="server" CssClass="bt" Text="Test" CausesValidation="false" /></td><td><asp:Button id="btUpload" runat="server" CssClass="bt" CausesValidation="false" /></td><td></td><td><asp:Button id="btSave" runat="server" CssClass="bt" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
