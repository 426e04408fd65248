<%@ Page Language="C#" Inherits="DravaTor.ScriptDesigner.Select" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="../QueryBuilder.ascx" %>
<%@ Register TagPrefix="sd" TagName="VariableXColumn" Src="../ScriptDesigner/VariableXColumn.ascx" %>
<%@ Register TagPrefix="sd" TagName="VariableXColumnXValue" Src="../ScriptDesigner/VariableXColumnXValue.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<asp:Literal id="v" runat="server" /><asp:Literal id="o" runat="server" /><asp:Literal id="c" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /><input type="hidden" id="hfHeader" runat="server" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblQuery" runat="server"></label></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /></td></tr>
<tr><td colspan="2"><label id="lblVariables" runat="server"></label></td></tr>
<tr>
<td colspan="2">
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="false" ShowHeader="false" GridLines="None">
<Columns>
<asp:TemplateColumn><ItemTemplate><sd:VariableXColumn id="vxc" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate>=</ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" ReadOnly="true" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ddl" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><sd:VariableXColumnXValue id="vcv" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Literal id="l" runat="server" />
</td>
</tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
