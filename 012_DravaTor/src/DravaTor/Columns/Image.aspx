<%@ Page Language="C#" Inherits="DravaTor.Columns.Image_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Filter" Src="~/Columns/Filter.ascx" %>
<%@ Register TagPrefix="uc" TagName="Help" Src="~/Columns/Help.ascx" %>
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
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" /><asp:TextBox id="tbName2" runat="server" /> <asp:Literal id="lName" runat="server" /></td></tr>
<tr><td><label id="lblOptions1" runat="server"></label></td><td><asp:CheckBox id="chbHideNew" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHideEdit" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHideDelete" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server"></label></td><td></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblInForm" runat="server"></label></td><td><asp:RadioButtonList id="rblDefault1" runat="server" onclick="lo();" RepeatDirection="Horizontal" /></td></tr>
<tr><td><label id="lblMaxWidth1" runat="server"></label></td><td><asp:TextBox id="tbMaxWidth1" runat="server" /></td></tr>
<tr><td><label id="lblMaxHeight1" runat="server"></label></td><td><asp:TextBox id="tbMaxHeight1" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
</table>
<table id="Table4" runat="server">
<tr><td><label id="lblInDataGrid" runat="server"></label></td><td><asp:RadioButtonList id="rblDefault2" runat="server" onclick="lo();" RepeatDirection="Horizontal" /></td></tr>
<tr><td><label id="lblMaxWidth2" runat="server"></label></td><td><asp:TextBox id="tbMaxWidth2" runat="server" /></td></tr>
<tr><td><label id="lblMaxHeight2" runat="server"></label></td><td><asp:TextBox id="tbMaxHeight2" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
</table>
<table id="Table5" runat="server">
<tr><td><label id="lblInDetails" runat="server"></label></td><td><asp:RadioButtonList id="rblDefault3" runat="server" onclick="lo();" RepeatDirection="Horizontal" /></td></tr>
<tr><td><label id="lblMaxWidth3" runat="server"></label></td><td><asp:TextBox id="tbMaxWidth3" runat="server" /></td></tr>
<tr><td><label id="lblMaxHeight3" runat="server"></label></td><td><asp:TextBox id="tbMaxHeight3" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
</table>
<uc:Help id="Help1" runat="server" />
<uc:Filter id="Filter1" runat="server" />
<uc:_Rights id="Rights1" runat="server" />
<table id="Table6" runat="server">
<tr><td colspan="2"><asp:Label id="lblIdentifier" runat="server" /></td></tr>
<tr><td><label id="lblIdentifier2" runat="server"></label></td><td><asp:TextBox id="tbIdentifier" runat="server" /><asp:Button id="btIdentifier" runat="server" Text="..." /> <asp:CheckBox id="chbSystemControl" runat="server" /></td></tr>
<tr><td><label id="lblFullIdentifier" runat="server"></label></td><td><asp:TextBox id="tbIdentifier2" runat="server" ReadOnly="true" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblIndex" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbIndex" runat="server" /> <asp:Literal id="lIndex" runat="server" /><br><asp:TextBox id="tbIndex" runat="server" /></td></tr>
<tr><td></td><td><a id="ap" runat="server" href="javascript:"><img id="imp" runat="server" src="../Images/Picker.gif" alt="" border="0" /></a></td></tr>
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
<asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
<input type="hidden" id="hf" runat="server" />
<asp:Literal id="vsjs" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:RangeValidator id="rvMaxWidth1" runat="server" ControlToValidate="tbMaxWidth1" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
<asp:RangeValidator id="rvMaxHeight1" runat="server" ControlToValidate="tbMaxHeight1" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
<asp:RangeValidator id="rvMaxWidth2" runat="server" ControlToValidate="tbMaxWidth2" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
<asp:RangeValidator id="rvMaxHeight2" runat="server" ControlToValidate="tbMaxHeight2" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
<asp:RangeValidator id="rvMaxWidth3" runat="server" ControlToValidate="tbMaxWidth3" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
<asp:RangeValidator id="rvMaxHeight3" runat="server" ControlToValidate="tbMaxHeight3" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
</form>
</body>
</html>
