<%@ Page Language="C#" Inherits="DravaTor.QueryBuilder2" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="FormPicker" Src="FormPicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="QueryBuilder.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComboBox2" Src="ComboBox2.ascx" %>
<%@ Register TagPrefix="uc" TagName="ColumnConditions" Src="ColumnConditions.ascx" %>
<%@ Register TagPrefix="uc" TagName="HfTable" Src="HfTable.ascx" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="DragDrop.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<asp:Literal id="braA" runat="server" /><asp:Literal id="c" runat="server" /><asp:Literal id="ope" runat="server" /><asp:Literal id="c2" runat="server" /><asp:Literal id="braB" runat="server" /><asp:Literal id="ao" runat="server" /><asp:Literal id="t" runat="server" /><asp:Literal id="a" runat="server" />
<asp:Literal id="lTitle" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblTable" runat="server" /></td><td><uc:FormPicker id="fp" runat="server" /></td></tr>
<tr><td><label id="lblOptions" runat="server" /></td><td><asp:CheckBox id="chbAggregateQuery" runat="server" AutoPostBack="True" /></td></tr>
<tr><td><label id="lblValueColumn" runat="server" /></td><td><select id="ddlValueColumn" runat="server"></select></td></tr>
<tr><td><label id="lblSortColumn" runat="server" /></td><td><asp:DropDownList id="ddlSortColumn" runat="server" /> <asp:DropDownList id="ddlSortDirection" runat="server" /></td></tr>
<tr><td><label id="lblColorColumn" runat="server" /></td><td><select id="ddlColorColumn" runat="server"></select> <input type="checkbox" id="chbColorText" runat="server" /><label id="lblColorText" runat="server" /><br><asp:Literal id="lColorColumn" runat="server" /></td></tr>
<tr><td><label id="lblDateColumn" runat="server" /></td><td><asp:DropDownList id="ddlDateColumn" runat="server" /><br><asp:Literal id="lDateColumn" runat="server" /></td></tr>
<tr><td><label id="lblFrom" runat="server" /></td><td><asp:TextBox id="tbFrom" runat="server" Width="100" /> <a id="dp" runat="server" href="javascript:"><img id="imdp" runat="server" src="~/Images/DatePicker.gif" alt="..." /></a></td></tr>
<tr><td><label id="lblTo" runat="server" /></td><td><asp:TextBox id="tbTo" runat="server" Width="100" /> <a id="dp2" runat="server" href="javascript:"><img id="imdp2" runat="server" src="~/Images/DatePicker.gif" alt="..." /></a> <input type="checkbox" id="chbSaveTo" runat="server" /><label id="lblSaveTo" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td colspan="2"><asp:DataGrid id="dg1" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><select id="braA" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="c" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ope" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:ComboBox2 id="cb" runat="server" /><uc:QueryBuilder id="qb" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="braB" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ao" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" ImageUrl="~/Images/Delete.gif" AlternateText="x" CausesValidation="False" /><asp:Literal id="l" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
<tr><td colspan="2"><asp:Label id="lblEmpty1" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td colspan="2"><asp:DataGrid id="dg2" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><select id="type" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:FormPicker id="fp" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="al" runat="server" Width="30" ReadOnly="True" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:ComboBox2 id="cb1" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate>=</ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="c2" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ao" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:ComboBox2 id="cb1_2" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate>=</ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="c2_2" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" ImageUrl="~/Images/Delete.gif" AlternateText="x" CausesValidation="False" /><asp:Literal id="l" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
<tr><td colspan="2"><asp:Label id="lblEmpty2" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="2">
<tr><td colspan="2"><asp:DataGrid id="dg3" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" Width="150" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="t" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="c" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="a" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:ColumnConditions id="cc" runat="server" /><uc:HfTable id="hf" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" ImageUrl="~/Images/Delete.gif" AlternateText="x" CausesValidation="False" /><asp:Literal id="l" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
<tr><td colspan="2"><asp:Label id="lblEmpty3" runat="server" /></td></tr>
</table>
<table id="Table6" runat="server" cellspacing="0" cellpadding="2">
<tr><td colspan="2"><asp:DataGrid id="dg4" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" Width="300" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" ImageUrl="~/Images/Delete.gif" AlternateText="x" CausesValidation="False" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
<tr><td colspan="2"><asp:Label id="lblEmpty4" runat="server" /></td></tr>
</table>
<table id="Table7" runat="server" cellspacing="0" cellpadding="2">
<tr><td colspan="2"><asp:DataGrid id="dg5" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" Width="80" /> <a id="cp" runat="server" href="javascript:"><img id="im" runat="server" src="~/Images/ColorPicker.gif" alt="..." /></a></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" ImageUrl="~/Images/Delete.gif" AlternateText="x" CausesValidation="False" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
<tr><td colspan="2"><asp:Label id="lblEmpty5" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Literal id="lColors" runat="server" /></td></tr>
</table>
<table id="Table8" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblOptions1" runat="server" /></td><td><asp:CheckBox id="chbDistinct" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><table id="TableButtons" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:Button id="btQuery" runat="server" CausesValidation="False" /></td><td><asp:Button id="btCondition" runat="server" CausesValidation="False" /></td><td><asp:Button id="btJoin" runat="server" CausesValidation="False" /> <asp:Button id="btRefresh" runat="server" CausesValidation="False" /></td><td><asp:Button id="btColumn" runat="server" CausesValidation="False" /></td><td><asp:Button id="btHeader" runat="server" CausesValidation="False" /></td><td><asp:Button id="btColor" runat="server" CausesValidation="False" /></td><td></td><td><asp:Button id="btSave" runat="server" /> <asp:Button id="btDeleteQuery" runat="server" CausesValidation="False" /> <input type="button" id="btHelp" runat="server" value="?" /></td></tr></table></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblMessage" runat="server" />
<uc:DragDrop id="DragDrop1" runat="server" />
<uc:HfTable id="hfJoins" runat="server" />
<asp:DropDownList id="cddl" runat="server" style="display:none" />
<asp:Literal id="lColumns" runat="server" /><asp:Literal id="ddjs" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
