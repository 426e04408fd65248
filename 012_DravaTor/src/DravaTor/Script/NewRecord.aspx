<%@ Page Language="C#" Inherits="DravaTor.Script.NewRecord" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="../QueryBuilder.ascx" %>
<%@ Register TagPrefix="uc" TagName="VariableXColumnXValue" Src="VariableXColumnXValue.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body>
<form runat="server">
<span style="display:none"><asp:Literal id="FormInfo_ID" runat="server" /><asp:DropDownList id="vc" runat="server" EnableViewState="false" /><asp:DropDownList id="o" runat="server" EnableViewState="false" /></span>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /><input type="hidden" id="hfHeader" runat="server" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><asp:Label id="lblForm" runat="server" /></td><td><asp:DropDownList id="ddlAppGroups" runat="server" /> <asp:DropDownList id="ddlApps" runat="server" /> <asp:DropDownList id="ddlTables" runat="server" /> <asp:Button id="btGoTable" runat="server" Text="&gt;" /><asp:Literal id="l" runat="server" /></td></tr>
<tr><td><asp:Label id="lblDataSource" runat="server" /></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Literal id="s1" runat="server" /><asp:Label id="lblColumns" runat="server" /><asp:Literal id="s2" runat="server" /></td></tr>
<tr>
<td colspan="2">
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="false" ShowHeader="false" GridLines="None">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" ReadOnly="true" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:VariableXColumnXValue id="vcv1" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:DropDownList id="ddl" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:VariableXColumnXValue id="vcv2" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Literal id="s3" runat="server" /><asp:Literal id="l2" runat="server" EnableViewState="false" />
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
</form>
</body>
</html>
