<%@ Page Language="C#" Inherits="DravaTor.ColumnConditions2" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox2" Src="~/ComboBox2.ascx" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="~/DragDrop.ascx" %>
<%@ Register TagPrefix="uc" TagName="HfTable" Src="~/HfTable.ascx" %>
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
<tr><td><asp:Label id="lblEmpty" runat="server" /></td></tr>
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="1">
<Columns>
<asp:TemplateColumn><ItemTemplate><select id="braA" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="c" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ope" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:ComboBox2 id="cb" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="braB" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ao" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" ImageUrl="~/Images/Delete.gif" AlternateText="x" CommandName="Delete" CausesValidation="false" /><asp:Literal id="l" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr>
<td>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Button id="btCondition" runat="server" /></td><td><asp:Button id="btSave" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<uc:DragDrop id="DragDrop1" runat="server" />
<uc:HfTable id="conditions" runat="server" />
<uc:HfTable id="joins" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="braA" runat="server" /><asp:Literal id="c" runat="server" /><asp:Literal id="ope" runat="server" /><asp:Literal id="c2" runat="server" /><asp:Literal id="braB" runat="server" /><asp:Literal id="ao" runat="server" />
<asp:Literal id="ddjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
