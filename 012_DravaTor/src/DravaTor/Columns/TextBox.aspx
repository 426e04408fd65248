<%@ Page Language="C#" Inherits="DravaTor.Columns.TextBox_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Events" Src="~/Columns/Events.ascx" %>
<%@ Register TagPrefix="uc" TagName="Filter" Src="~/Columns/Filter.ascx" %>
<%@ Register TagPrefix="uc" TagName="Help" Src="~/Columns/Help.ascx" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="~/QueryBuilder.ascx" %>
<%@ Register TagPrefix="uc" TagName="_Button_Control" Src="~/Columns/Control.ascx" %>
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
<tr><td><label id="lblValidation" runat="server"></label></td><td><asp:DropDownList id="ddlValidation" runat="server" onchange="lo();" /> <asp:Literal id="lValidation" runat="server" /></td></tr>
<tr><td><label id="lblSymbol" runat="server"></label></td><td><asp:TextBox id="tbSymbol" runat="server" /></td></tr>
<tr><td><label id="lblWidth" runat="server"></label></td><td><asp:TextBox id="tbWidth" runat="server" /><asp:TextBox id="tbWidth2" runat="server" /><asp:TextBox id="tbWidth3" runat="server" /> <asp:CheckBox id="chbSnapToPrevious" runat="server" /></td></tr>
<tr><td><label id="lblMaxLength" runat="server"></label></td><td><asp:TextBox id="tbMaxLength" runat="server" /> <asp:Label id="lblLetters" runat="server" /> <asp:Literal id="lMaxLength" runat="server" /></td></tr>
<tr><td><label id="lblAlignment" runat="server"></label></td><td><asp:DropDownList id="ddlAlignment" runat="server" /> <asp:Literal id="lAlignment" runat="server" /></td></tr>
<tr><td><label id="lblOptions1" runat="server"></label></td><td><asp:CheckBox id="chbRequiredField" runat="server" /><br><asp:CheckBox id="chbReadOnly" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHidden" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHideFooter" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbSortOrder" runat="server" /> <asp:Literal id="lSortOrder" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbColorPicker" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbTime" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbDayPrefix" runat="server" /> <asp:Literal id="lDayPrefix" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbWeek" runat="server" /> <asp:Literal id="lWeek" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbAllowChanges" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblDefault" runat="server"></label></td><td><asp:DropDownList id="ddlDefault_Type" runat="server" onchange="lo();" /> <asp:Literal id="lDefault" runat="server" /></td></tr>
<tr><td></td><td><asp:TextBox id="tbDefault" runat="server" /> <asp:Literal id="lDefault2" runat="server" /></td></tr>
<tr><td></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /> <asp:Literal id="l" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbExtendedMAX1" runat="server" onclick="lo();" /><br><asp:DropDownList id="ddlExtendedMAX1" runat="server" /></td></tr>
<tr><td><label id="lblMinIndex" runat="server"></label></td><td><asp:TextBox id="tbMinIndex" runat="server" /> <asp:Literal id="lMinIndex" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server"></label></td><td><asp:CheckBox id="chbDefault_UseEver" runat="server" /></td></tr>
</table>
<uc:Events id="Events1" runat="server" />
<uc:_Button_Control id="Button1" runat="server" />
<uc:Help id="Help1" runat="server" />
<uc:Filter id="Filter1" runat="server" />
<uc:_Rights id="Rights1" runat="server" />
<table id="Table4" runat="server">
<tr><td colspan="2"><asp:Label id="lblIdentifier" runat="server" /></td></tr>
<tr><td><label id="lblIdentifier2" runat="server"></label></td><td><asp:TextBox id="tbIdentifier" runat="server" /><asp:Button id="btIdentifier" runat="server" Text="..." /> <asp:CheckBox id="chbSystemControl" runat="server" /></td></tr>
<tr><td><label id="lblFullIdentifier" runat="server"></label></td><td><asp:TextBox id="tbIdentifier2" runat="server" ReadOnly="true" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblIndex" runat="server" /></td></tr>
<tr><td><label id="lblOptions3" runat="server"></label></td><td><asp:CheckBox id="chbIndex" runat="server" /> <asp:Literal id="lIndex" runat="server" /><br><asp:TextBox id="tbIndex" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblOther" runat="server" /></td></tr>
<tr><td><label id="lblNewType" runat="server"></label></td><td><asp:DropDownList id="ddlNewType" runat="server" /><asp:Button id="btGoType" runat="server" /></td></tr>
<tr><td><label id="lblNewValidation" runat="server"></label></td><td><asp:DropDownList id="ddlNewValidation" runat="server" /><asp:Button id="btGoValidation" runat="server" /></td></tr>
<tr><td></td><td><a id="ap" runat="server" href="javascript:"><img id="imp" runat="server" src="../Images/Picker.gif" alt="" border="0" /></a></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" /><asp:Button id="btDelete" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" />
<asp:RequiredFieldValidator id="rfvWidth" runat="server" ControlToValidate="tbWidth" Display="None" />
<asp:RangeValidator id="rvWidth" runat="server" ControlToValidate="tbWidth" Display="None" Type="Integer" MinimumValue="1" MaximumValue="10000" />
<asp:RequiredFieldValidator id="rfvMaxLength" runat="server" ControlToValidate="tbMaxLength" Display="None" />
<asp:RangeValidator id="rvMaxLength" runat="server" ControlToValidate="tbMaxLength" Display="None" Type="Integer" MinimumValue="1" MaximumValue="8000" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<input type="hidden" id="hfHeader" runat="server" />
<input type="hidden" id="hf" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
