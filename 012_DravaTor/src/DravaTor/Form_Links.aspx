<%@ Page Language="C#" Inherits="DravaTor.Form_Links" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ExpressionBuilder" Src="~/ScriptDesigner/ExpressionBuilder.ascx" %>
<%@ Register TagPrefix="uc" TagName="FormPicker" Src="~/FormPicker.ascx" %>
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
<tr><td><label id="lblServer" runat="server"></label></td><td><asp:DropDownList id="ddlServer" runat="server" /> <asp:ImageButton id="bt" runat="server" ImageUrl="~/Images/Go.gif" AlternateText="&gt;" CausesValidation="false" /></td></tr>
<tr><td><label id="lblForm" runat="server"></label></td><td><asp:Literal id="l" runat="server" /><uc:FormPicker id="fp" runat="server" /></td></tr>
<tr><td><label id="lblCondition" runat="server"></label></td><td><uc:ExpressionBuilder id="eb" runat="server" /><uc:HfTable id="hftable" runat="server" /></td></tr>
<tr>
<td><label id="lblColumns" runat="server"></label></td>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" ReadOnly="true" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:DropDownList id="ddl" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:ExpressionBuilder id="eb" runat="server" /><uc:HfTable id="HfTable2" runat="server" /></ItemTemplate></asp:TemplateColumn>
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
<tr><td><asp:Button id="btSave" runat="server" /><asp:Button id="btSynchronizeForm" runat="server" /><asp:Button id="btDelete" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lTitleText" runat="server" Visible="false" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
