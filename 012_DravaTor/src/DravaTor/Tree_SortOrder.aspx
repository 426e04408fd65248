<%@ Page Language="C#" Inherits="DravaTor.Tree_SortOrder" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="HfValue" Src="~/HfValue.ascx" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="~/MultiListBox.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblText" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" DataTextField="name" DataValueField="dbname" /> <asp:ImageButton id="bt" runat="server" ImageUrl="~/Images/Go.gif" AlternateText="&gt;" /></td></tr>
<tr><td><label id="lblSortOrder" runat="server"></label></td><td><asp:DropDownList id="ddl2" runat="server" DataTextField="name" DataValueField="dbname" /></td></tr>
<tr><td colspan="2"><img src="Images/1x1.gif" width="1" height="5" alt=""></td></tr>
<tr><td colspan="2"><uc:MultiListBox id="mlb" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" Enabled="false" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<uc:HfValue id="HfValue1" runat="server" />
<asp:RequiredFieldValidator id="rfv" runat="server" ControlToValidate="ddl" Display="None" />
<asp:RequiredFieldValidator id="rfv2" runat="server" ControlToValidate="ddl2" Display="None" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
