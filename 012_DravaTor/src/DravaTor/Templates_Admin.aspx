<%@ Page Language="C#" Inherits="DravaTor.Templates_Admin" AutoEventWireup="false" %>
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
<tr><td><asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:Literal id="l" runat="server" Text='<%# Container.DataItem %>' /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:ImageButton id="d" runat="server" CommandName="Delete" CommandArgument='<%# Container.DataItem %>' ImageUrl="Images/Delete.gif" AlternateText="x" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
<tr><td><asp:Label id="lblEmpty" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server"><tr><td>
<table id="ToolbarTable" runat="server">
<tr><td><label id="lbl2" runat="server"></label><input type="file" id="file" runat="server" /><asp:Literal id="lUpload" runat="server" /><asp:Button id="btUpload" runat="server" CssClass="btm4" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
<table id="TableButtons" runat="server"><tr><td><asp:Button id="btOK" runat="server" Text="OK" CssClass="btm0" /></td></tr></table>
</td></tr></table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
