<%@ Page Language="C#" Inherits="DravaTor.Script.Script" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="../DragDrop.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="../ComboBox.ascx" %>
<html>
<head>
<title><asp:Literal id="lTitleText" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body>
<form runat="server">
<input type="hidden" id="hfScrollX" runat="server" /><input type="hidden" id="hfScrollY" runat="server" />
<uc:DragDrop id="DragDrop1" runat="server" />
<asp:Literal id="ec" runat="server" /><asp:Literal id="ope1" runat="server" /><asp:Literal id="ope2" runat="server" /><asp:Literal id="ln" runat="server" /><asp:Literal id="v" runat="server" /><asp:Literal id="val" runat="server" /><asp:Literal id="vxc" runat="server" /><asp:Literal id="vcv" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /><input type="hidden" id="hfHeader" runat="server" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lHelp" runat="server" /></td></tr>
<tr>
<td>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:DropDownList id="ddl" runat="server" /></td></tr>
<tr><td><asp:LinkButton id="lbtInsert" runat="server" CausesValidation="false" style="display:none" /></td></tr>
<tr><td><asp:Label id="lblWait1" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0" width="100%"><tr><td></td></tr></table>
<asp:PlaceHolder id="PlaceHolder1" runat="server" />
</td>
</tr>
<tr><td><asp:Label id="lblVariables" runat="server" /> <uc:ComboBox id="cbVariables" runat="server" /><asp:Literal id="br" runat="server" /><asp:Label id="lblValues" runat="server" /> <uc:ComboBox id="cbValues" runat="server" /></td></tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="Table4" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Button id="btRun" runat="server" /> <asp:Button id="btSave" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
