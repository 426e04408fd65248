<%@ Page Language="C#" Inherits="DravaTor.TreePicker" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main2">
<form runat="server">
<div id="div" runat="server"><img id="im" runat="server" src="Images/Wait.gif" style="display:none" alt="" /></div>
<input type="hidden" id="hf" runat="server" /><input type="hidden" id="hf2" runat="server" />
<table id="PickerTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr>
<td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td></tr>
<tr><td class="MenuToolbarTD"><asp:ImageButton id="ibRefresh" runat="server" ImageUrl="~/Images/Refresh.gif" CausesValidation="false" /> <asp:HyperLink id="hlSearch" runat="server" NavigateUrl="javascript:"><img src="Images/Glass.gif" alt="" /></asp:HyperLink> <asp:ImageButton id="impp" runat="server" ImageUrl="~/Images/Minus.gif" CausesValidation="false" /> <asp:ImageButton id="imnp" runat="server" ImageUrl="~/Images/Plus.gif" CausesValidation="false" /> <asp:ImageButton id="impr" runat="server" ImageUrl="~/Images/PreviousPage.gif" CausesValidation="false" /> <asp:ImageButton id="imnr" runat="server" ImageUrl="~/Images/NextPage.gif" CausesValidation="false" /></td></tr>
</table>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:DataList id="dl" runat="server" RepeatDirection="Horizontal"><ItemTemplate><span id="lbl" runat="server"></span> <asp:DropDownList id="ddl" runat="server" CssClass="ddl" AutoPostBack="true" /></ItemTemplate></asp:DataList></td></tr>
<tr>
<td>
<table id="SearchTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Literal id="lSearch" runat="server" /></td><td><asp:TextBox id="tbSearch" runat="server" CssClass="tb" /></td><td><asp:Button id="btSearch" runat="server" CssClass="btm4" /> <asp:Button id="btCancelSearch" runat="server" CssClass="btm4" /></td></tr>
<tr><td></td><td colspan="2"><asp:CheckBoxList id="chbs" runat="server" RepeatDirection="Horizontal" CssClass="chbl" /></td></tr>
</table>
</td>
</tr>
</table>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Label id="l" runat="server" /></td></tr>
<tr>
<td>
<table id="TableDetails" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Label id="lblDetails" runat="server" /></td></tr>
<tr><td><asp:Literal id="Detail" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Literal id="lCount" runat="server" /></td></tr>
</table>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Button id="bt" runat="server" CssClass="bt" /></td></tr>
<tr style="display:none"><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Button id="btRefresh" runat="server" CssClass="h" CausesValidation="false" />
<asp:Literal id="js" runat="server" />
</form>
</body>
</html>
