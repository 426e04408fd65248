<%@ Page Language="C#" Inherits="DravaTor.Picker_Config" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="~/MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="~/QueryBuilder.ascx" %>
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
<tr><td><label id="lblQuery" runat="server"></label></td><td><uc:QueryBuilder id="qb1" runat="server" /></td></tr>
<tr><td><label id="lblToolTip" runat="server"></label></td><td><asp:TextBox id="tbToolTip" runat="server" /></td></tr>
<tr><td><label id="lblRpp" runat="server"></label></td><td><asp:DropDownList id="ddlRpp" runat="server" /></td></tr>
<tr><td><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbDeactivateSearch" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbAddValue" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server"></label></td><td><asp:CheckBox id="chbNew" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbEdit" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblAssignmentTable" runat="server" /></td></tr>
<tr><td><label id="lblColumns" runat="server"></label></td><td><asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><HeaderTemplate><asp:Literal runat="server" /></HeaderTemplate><ItemTemplate><asp:TextBox id="tb" runat="server" ReadOnly="true" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:Literal runat="server" /></HeaderTemplate><ItemTemplate><asp:DropDownList id="ddl" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:Literal runat="server" /></HeaderTemplate><ItemTemplate><asp:DropDownList id="ddl2" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblHelpColumns" runat="server"></label></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" /><asp:Button id="btCancel" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lTitleText" runat="server" Visible="false" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
