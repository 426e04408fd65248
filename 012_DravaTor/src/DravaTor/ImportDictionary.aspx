<%@ Page Language="C#" Inherits="DravaTor.ImportDictionary" AutoEventWireup="false" %>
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
<tr><td><label id="lbl" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /></td></tr>
<tr><td><label id="lblSelect" runat="server"></label></td><td><input type="file" id="file" runat="server" /><asp:Literal id="lUpload" runat="server" /><asp:Button id="btUpload" runat="server" CssClass="btm4" /></td></tr>
<tr><td></td><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server"><tr><td><asp:Label id="lblMessage" runat="server" /></td></tr></table>
</form>
</body>
</html>
