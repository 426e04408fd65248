<%@ Page Language="C#" Inherits="DravaTor.Columns.Button_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="~/ComboBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="FormPicker" Src="~/FormPicker.ascx" %>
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
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" /></td></tr>
<tr><td><label id="lblWidth" runat="server"></label></td><td><asp:TextBox id="tbWidth" runat="server" /> <asp:CheckBox id="chbSnapToPrevious" runat="server" /> <asp:Literal id="lSnapToPrevious" runat="server" /></td></tr>
<tr><td><label id="lblOptions1" runat="server"></label></td><td><asp:CheckBox id="chbHidden" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblOnClick" runat="server"></label></td><td><asp:RadioButtonList id="rblOnClickType" runat="server" onclick="lo();" /></td></tr>
<tr><td><label id="lblJavaScript" runat="server"></label></td><td><uc:ComboBox id="cbOnClick" runat="server" /> <asp:Literal id="lJavaScript" runat="server" /><asp:Literal id="lJs" runat="server" /></td></tr>
<tr><td></td><td><asp:RadioButtonList id="rblAction" runat="server" onclick="lo();" /></td></tr>
<tr><td><label id="lblForm" runat="server"></label></td><td><asp:DropDownList id="ddlAppGroup" runat="server" /><asp:DropDownList id="ddlApp" runat="server" /><uc:FormPicker id="f" runat="server" /></td></tr>
<tr><td><label id="lblViewPage" runat="server"></label></td><td><asp:DropDownList id="ddlViewPage" runat="server" /> <asp:Literal id="lViewPage" runat="server" /></td></tr>
<tr><td><label id="lblTemplate" runat="server"></label></td><td><asp:DropDownList id="ddlTemplate" runat="server" onchange="lo();" /></td></tr>
<tr><td><label id="lblSheet" runat="server"></label></td><td><asp:DropDownList id="ddlSheet" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbSheets" runat="server" onclick="lo();" /> <asp:Literal id="lSheets" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbSave" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbSave2" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server"></label></td><td><asp:CheckBox id="chbRunScript" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:HyperLink id="hlScript" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lScript" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
<tr><td></td><td><asp:CheckBox id="chbPdf" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbAlternateColor" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td></td></tr>
<tr><td></td><td><asp:CheckBox id="chbByValues" runat="server" /></td></tr>
<tr><td><label id="lblRows" runat="server"></label></td><td><asp:RadioButtonList id="rblCopyRows" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
</table>
<uc:Help id="Help1" runat="server" />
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
<asp:RangeValidator id="rvWidth" runat="server" ControlToValidate="tbWidth" Display="None" Type="Integer" MinimumValue="0" MaximumValue="100000" />
<asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="vsjs" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
</form>
</body>
</html>
