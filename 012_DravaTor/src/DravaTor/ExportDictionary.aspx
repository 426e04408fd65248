<%@ Page Language="C#" Inherits="DravaTor.ExportDictionary" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="_Title.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body>
<form runat="server">
<uc:Title id="title" runat="server" />
<table id="Table1" runat="server">
<tr><td><label id="lbl" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /><asp:ImageButton id="bt" runat="server" ImageUrl="Images/Export.gif" AlternateText="&gt;" /></td></tr>
<tr><td></td><td><asp:ListBox id="lb" runat="server" CssClass="lb" SelectionMode="Multiple" /></td></tr>
</table>
</form>
</body>
</html>
