<%@ Page Language="C#" Inherits="DravaTor.ExportDictionary" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="_Title.ascx" %>
<html>
<head>
<title>Export</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<uc:Title id="title" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lbl" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /></td><td><asp:ImageButton id="bt" runat="server" ImageUrl="Images/Go.gif" AlternateText="&gt;" /></td></tr>
<tr><td></td><td><asp:ListBox id="lb" runat="server" SelectionMode="Multiple" CssClass="ddl" /></td><td></td></tr>
</table>
</form>
</body>
</html>
