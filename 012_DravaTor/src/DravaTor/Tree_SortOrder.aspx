<%@ Page Language="C#" Inherits="DravaTor.Tree_SortOrder" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="HfValue" Src="HfValue.ascx" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<uc:HfValue id="HfValue1" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblText" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" CssClass="ddl" DataTextField="name" DataValueField="dbname" /><asp:RequiredFieldValidator id="rfv" runat="server" ControlToValidate="ddl" Display="None" /><asp:ImageButton id="bt" runat="server" ImageUrl="Images/Refresh.gif" AlternateText="&gt;" CausesValidation="false" /></td></tr>
<tr><td><label id="lblSortOrder" runat="server"></label></td><td><asp:DropDownList id="ddl2" runat="server" CssClass="ddl" DataTextField="name" DataValueField="dbname" /><asp:RequiredFieldValidator id="rfv2" runat="server" ControlToValidate="ddl2" Display="None" /></td></tr>
<tr><td></td><td></td></tr>
<tr><td></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" CssClass="btm0" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowMessageBox="true" ShowSummary="false" /><asp:Literal id="vsjs" runat="server" /><asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
