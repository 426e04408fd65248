<%@ Page Language="C#" Inherits="DravaTor.Columns.TimeTable_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="~/MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="~/QueryBuilder.ascx" %>
<%@ Register TagPrefix="uc" TagName="_Rights" Src="~/Columns/_Rights.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" /></td></tr>
<tr><td><label id="lblQuery" runat="server"></label></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /></td></tr>
<tr><td><label id="lblType" runat="server"></label></td><td><asp:DropDownList id="ddlType" runat="server" onchange="lo();" /></td></tr>
<tr><td><label id="lblDefault" runat="server"></label></td><td><asp:DropDownList id="ddlDefault" runat="server" /></td></tr>
<tr><td><label id="lblFromTo" runat="server"></label></td><td><asp:DropDownList id="ddlFromTo" runat="server" /></td></tr>
<tr><td><label id="lblFrom" runat="server"></label></td><td><asp:DropDownList id="ddlFrom" runat="server" /></td></tr>
<tr><td><label id="lblTo" runat="server"></label></td><td><asp:DropDownList id="ddlTo" runat="server" /></td></tr>
<tr><td><label id="lblTitle" runat="server"></label></td><td><asp:DropDownList id="ddlTitle" runat="server" /></td></tr>
<tr><td><label id="lblColor" runat="server"></label></td><td><asp:TextBox id="tbColor" runat="server" /></td></tr>
<tr><td><label id="lblOptions" runat="server"></label></td><td></td></tr>
<tr><td><label id="lblResources" runat="server"></label></td><td><uc:QueryBuilder id="qb2" runat="server" /></td></tr>
<tr><td><label id="lblColumns1" runat="server"></label></td><td></td></tr>
<tr><td><label id="lblColumns2" runat="server"></label></td><td></td></tr>
<tr><td></td><td><uc:MultiListBox id="mlb1" runat="server" /></td></tr>
<tr><td></td><td><uc:MultiListBox id="mlb2" runat="server" /></td></tr>
<tr><td></td><td><asp:Literal id="l" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbDenyOpen" runat="server" /></td></tr>
<tr><td></td><td><img id="imcp" runat="server" alt="" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbNew" runat="server" /></td></tr>
<tr><td></td><td><a id="cp" runat="server" href="javascript:"></a></td></tr>
</table>
<table id="Table8" runat="server">
</table>
<table id="Table4" runat="server">
</table>
<table id="Table5" runat="server">
</table>
<uc:_Rights id="Rights1" runat="server" />
<table id="Table3" runat="server"><tr><td></td></tr></table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btDelete" runat="server" /><asp:Button id="btSave" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
<asp:RequiredFieldValidator id="rfvQuery" runat="server" ControlToValidate="" Display="None" />
<asp:RangeValidator id="rvQuery" runat="server" ControlToValidate="" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
<asp:RequiredFieldValidator id="rfvTo" runat="server" ControlToValidate="ddlTo" Display="None" />
<asp:RequiredFieldValidator id="rfvFrom" runat="server" ControlToValidate="ddlFrom" Display="None" />
<asp:Literal id="vsjs" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
</form>
</body>
</html>
