<%@ Page Language="C#" Inherits="DravaTor.Form_Export" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="ComboBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComboBox2" Src="ComboBox2.ascx" %>
<html>
<head>
<title><asp:Literal id="lTitleText" runat="server" /></title>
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
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" CssClass="tb" /><asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" /></td></tr>
<tr><td><label id="lblDriver" runat="server"></label></td><td><asp:DropDownList id="ddlDriver" runat="server" CssClass="ddl" /></td></tr>
<tr><td><label id="lblConnectionString" runat="server"></label></td><td><uc:ComboBox id="cb" runat="server" /><asp:ImageButton id="bt" runat="server" ImageUrl="Images/Refresh.gif" AlternateText="&gt;" CausesValidation="false" /></td></tr>
<tr><td></td><td><asp:Literal id="lConnectionString" runat="server" /></td></tr>
<tr><td><label id="lblTable" runat="server"></label></td><td><asp:DropDownList id="ddlTable" runat="server" CssClass="ddl" /><asp:ImageButton id="bt2" runat="server" ImageUrl="Images/Refresh.gif" AlternateText="&gt;" CausesValidation="false" /></td></tr>
<tr><td><label id="lblColumns" runat="server"></label></td><td><asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="1">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:TextBox id="tb" runat="server" CssClass="tb" ReadOnly="true" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><uc:ComboBox2 id="cb2" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" CssClass="btm0" /><asp:Button id="btDelete" runat="server" CssClass="btm4" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lDbName" runat="server" Visible="false" /><asp:Literal id="lForm" runat="server" Visible="false" /><asp:ValidationSummary id="vs" runat="server" ShowMessageBox="true" ShowSummary="false" /><asp:Literal id="vsjs" runat="server" /><asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
