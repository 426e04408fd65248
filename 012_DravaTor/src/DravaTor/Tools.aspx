<%@ Page Language="C#" Inherits="DravaTor.Tools" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="_Title.ascx" %>
<html>
<head>
<title>Tools</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<input type="hidden" id="hfScrollX" runat="server" /><input type="hidden" id="hfScrollY" runat="server" /><input type="hidden" id="hfRestore" runat="server" />
<uc:Title id="title" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<div id="div" runat="server">
<table cellspacing="0" cellpadding="2">
<tr><td><label id="lbl" runat="server"></label></td><td><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /></td><td><asp:ImageButton id="bt" runat="server" ImageUrl="Images/Go.gif" AlternateText="&gt;" /></td></tr>
<tr><td><label id="lbl2" runat="server"></label></td><td><asp:DropDownList id="ddl2" runat="server" CssClass="ddl" /></td><td><asp:ImageButton id="bt2" runat="server" ImageUrl="Images/Go.gif" AlternateText="&gt;" /></td></tr>
<tr><td><label id="lbl3" runat="server"></label></td><td><asp:DropDownList id="ddl3" runat="server" CssClass="ddl" /></td><td><asp:ImageButton id="bt3" runat="server" ImageUrl="Images/Go.gif" AlternateText="&gt;" /></td></tr>
<tr><td><label id="lbl4" runat="server"></label></td><td><asp:DropDownList id="ddl4" runat="server" CssClass="ddl" /></td><td><asp:ImageButton id="bt4" runat="server" ImageUrl="Images/Go.gif" AlternateText="&gt;" /></td></tr>
<tr><td colspan="3"><asp:Button id="btPrint" runat="server" CssClass="bt" /> <asp:Button id="btReport" runat="server" CssClass="bt" Text="Report" Visible="false" /></td></tr>
</table>
</div>
<asp:Literal id="l" runat="server" />
</td>
</tr>
</table>
<asp:LinkButton id="lb1" runat="server" /><asp:LinkButton id="lb2" runat="server" />
<asp:Button id="btRestore" runat="server" style="display:none" />
<asp:Literal id="js" runat="server" />
</form>
</body>
</html>
