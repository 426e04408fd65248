<%@ Page Language="C#" Inherits="DravaTor.Columns.Title_Control" AutoEventWireup="false" %>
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
<tr><td><label id="lblText" runat="server"></label></td><td><asp:RadioButtonList id="rbl" runat="server" onclick="lo();" RepeatDirection="Horizontal" /></td></tr>
<tr><td></td><td><asp:TextBox id="tb" runat="server" /></td></tr>
<tr><td></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /></td></tr>
<tr><td><label id="lblStyle" runat="server"></label></td><td><asp:RadioButtonList id="rblStyle" runat="server" /></td></tr>
</table>
<uc:_Rights id="Rights1" runat="server" />
<table id="Table3" runat="server">
<tr><td><label id="lblNewType" runat="server"></label></td><td><asp:DropDownList id="ddlNewType" runat="server" /><asp:Button id="btGoType" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btDelete" runat="server" /><asp:Button id="btSave" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
