<%@ Page Language="C#" Inherits="DravaTor.ScriptDesigner.ExpressionBuilder_Page" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="../DragDrop.ascx" %>
<%@ Register TagPrefix="uc" TagName="HfTable" Src="../HfTable.ascx" %>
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
<uc:DragDrop id="DragDrop1" runat="server" />
<uc:HfTable id="links" runat="server" />
<asp:Literal id="braA" runat="server" /><asp:Literal id="cl" runat="server" /><asp:Literal id="ope" runat="server" /><asp:Literal id="cr" runat="server" /><asp:Literal id="braB" runat="server" /><asp:Literal id="ao" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /><input type="hidden" id="hfHeader" runat="server" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="false" ShowHeader="false" GridLines="None">
<Columns>
<asp:TemplateColumn><ItemTemplate><select id="braA" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><sd:VariableXColumn id="vxc" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ope" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><sd:VariableXColumnXValue id="vcv" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="braB" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ao" runat="server"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" AlternateText="x" /><asp:Literal id="l" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Label id="lblEmpty" runat="server" /><asp:Literal id="ddjs" runat="server" />
</td>
</tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btCondition" runat="server" /> <asp:Button id="btSave" runat="server" /></td></tr>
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
