<%@ Page Language="C#" Inherits="DravaTor.ViewFields.Email_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="../MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="../QueryBuilder.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<asp:Literal id="lTitle" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblQuery" runat="server" /></td><td><uc:QueryBuilder id="qb" runat="server" /></td></tr>
<tr><td></td><td><asp:Literal id="lSave" runat="server" /></td></tr>
<tr><td><label id="lblFrom" runat="server" /></td><td><asp:DropDownList id="ddlFrom" runat="server" /></td></tr>
<tr><td><label id="lblTo" runat="server" /></td><td><asp:DropDownList id="ddlTo" runat="server" /></td></tr>
<tr><td><label id="lblDate" runat="server" /></td><td><asp:DropDownList id="ddlDate" runat="server" /></td></tr>
<tr><td><label id="lblSubject" runat="server" /></td><td><asp:DropDownList id="ddlSubject" runat="server" /></td></tr>
<tr><td><label id="lblText" runat="server" /></td><td><asp:DropDownList id="ddlText" runat="server" /></td></tr>
<tr><td><label id="lblDetails" runat="server" /></td><td><asp:DropDownList id="ddlDetails" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblType" runat="server" /></td><td><asp:RadioButtonList id="rbl" runat="server" onclick="lo();" /></td></tr>
<tr><td><label id="lblQuery2" runat="server" /></td><td><uc:QueryBuilder id="qb2" runat="server" /></td></tr>
<tr><td><label id="lblName" runat="server" /></td><td><asp:DropDownList id="ddlName" runat="server" /></td></tr>
<tr><td><label id="lblEmail" runat="server" /></td><td><asp:DropDownList id="ddlEmail" runat="server" /></td></tr>
<tr><td><label id="lblMobile" runat="server" /></td><td><asp:DropDownList id="ddlMobile" runat="server" /></td></tr>
<tr><td><label id="lblHelp" runat="server" /></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
<tr><td></td><td></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblOptions" runat="server" /></td><td><asp:CheckBox id="chbTimeSpan" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowToolTip" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRights" runat="server" /></td><td><uc:MultiListBox id="Rights1" runat="server" /></td></tr>
</table>
<table id="Table6" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblLocation" runat="server" /></td><td><asp:DropDownList id="ddlLocation" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Button id="btSave" runat="server" /> <asp:Button id="btDelete" runat="server" CausesValidation="False" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblMessage" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
