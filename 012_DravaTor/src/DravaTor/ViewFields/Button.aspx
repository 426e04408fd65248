<%@ Page Language="C#" Inherits="DravaTor.ViewFields.Button_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="../MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="../ComboBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="FormPicker" Src="../FormPicker.ascx" %>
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
<tr><td><label id="lblName" runat="server" /></td><td><asp:TextBox id="tbName" runat="server" Width="300" /> <asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" /></td></tr>
<tr><td><label id="lblWidth" runat="server" /></td><td><asp:TextBox id="tbWidth" runat="server" Width="50" /> <asp:RangeValidator id="rvWidth" runat="server" ControlToValidate="tbWidth" Type="Integer" MinimumValue="0" MaximumValue="10000" Display="None" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblOnClick" runat="server" /></td><td><asp:RadioButtonList id="rblOnClickType" runat="server" onclick="lo();" /></td></tr>
<tr><td><label id="lblJavaScript" runat="server" /></td><td><uc:ComboBox id="cbOnClick" runat="server" /></td></tr>
<tr><td><label id="lblForm" runat="server" /></td><td><uc:FormPicker id="fp" runat="server" /></td></tr>
<tr><td><label id="lblViewPage" runat="server" /></td><td><asp:DropDownList id="ddlAppGroup" runat="server" /> <asp:DropDownList id="ddlApp" runat="server" /> <asp:DropDownList id="ddlViewPage" runat="server" /> <asp:Literal id="lViewPage" runat="server" /></td></tr>
<tr><td></td><td><asp:Literal id="lJs" runat="server" /></td></tr>
<tr><td><label id="lblTemplate" runat="server" /></td><td><asp:DropDownList id="ddlTemplate" runat="server" onchange="lo();" /></td></tr>
<tr><td><label id="lblSheet" runat="server" /></td><td><asp:DropDownList id="ddlSheet" runat="server" /></td></tr>
<tr><td><label id="lblRows" runat="server" /></td><td><asp:RadioButtonList id="rblCopyRows" runat="server" /></td></tr>
<tr><td><label id="lblOptions1" runat="server" /></td><td><asp:CheckBox id="chbRunScript" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHidden" runat="server" /></td></tr>
<tr><td></td><td><asp:HyperLink id="hlScript" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lScript" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server" /></td><td><asp:CheckBox id="chbAlternateColor" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbByValues" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbSheets" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbPdf" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbEmail" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRights" runat="server" /></td><td><uc:MultiListBox id="Rights1" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="2">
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
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
