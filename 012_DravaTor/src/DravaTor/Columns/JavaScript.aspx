<%@ Page Language="C#" Inherits="DravaTor.Columns.JavaScript_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="~/ComboBox.ascx" %>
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
<tr><td></td><td><asp:TextBox id="tbJavaScript" runat="server" /></td></tr>
<tr><td><asp:Label id="lblValues" runat="server" /></td><td></td></tr>
<tr><td></td><td><uc:ComboBox id="cbValues" runat="server" /></td></tr>
</table>
<uc:_Rights id="Rights1" runat="server" />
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
<asp:Literal id="vsjs" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
</form>
</body>
</html>
