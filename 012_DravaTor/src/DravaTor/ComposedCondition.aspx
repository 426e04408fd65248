<%@ Page Language="C#" Inherits="DravaTor.ComposedCondition" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="DragDrop.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<uc:DragDrop id="DragDrop1" runat="server" />
<div style="display:none"><asp:Literal id="braA" runat="server" /><asp:Literal id="c" runat="server" /><asp:Literal id="ope" runat="server" /><asp:Literal id="braB" runat="server" /><asp:Literal id="ao" runat="server" /></div>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><select id="braA" runat="server" class="ddl"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" CssClass="tb" ReadOnly="true" /><select id="c" runat="server" class="ddl"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ope" runat="server" class="ddl"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="v" runat="server" CssClass="tb" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="braB" runat="server" class="ddl"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><select id="ao" runat="server" class="ddl"></select></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" ImageUrl="Images/Delete.gif" AlternateText="x" /><asp:Literal id="l" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
<tr><td><asp:Label id="lblEmpty" runat="server" /></td></tr>
<tr><td><asp:CheckBox id="chb" runat="server" CssClass="chb" AutoPostBack="True" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btCondition" runat="server" CssClass="btm0" /><asp:Button id="btSave" runat="server" CssClass="btm4" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="ddjs" runat="server" /><asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
