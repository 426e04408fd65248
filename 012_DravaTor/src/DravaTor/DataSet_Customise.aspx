<%@ Page Language="C#" Inherits="DravaTor.DataSet_Customise" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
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
<tr><td><label id="lblRpp" runat="server"></label></td><td><asp:DropDownList id="ddlRpp" runat="server" CssClass="ddl" /><asp:RequiredFieldValidator id="rfvRpp" runat="server" ControlToValidate="ddlRpp" Display="None" /></td></tr>
<tr><td><label id="lblOptions1" runat="server"></label></td><td><asp:CheckBox id="chbShowFilters" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbRefreshFilter" runat="server" CssClass="chb" /><asp:Literal id="lRefreshFilter" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowUpperToolbar" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowFooter" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowDataSource" runat="server" CssClass="chb" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:BoundColumn DataField="name" />
<asp:TemplateColumn><ItemTemplate><input type="button" id="bt" runat="server" class="btm4" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid></td></tr>
</table>
<table id="Table4" runat="server">
<tr><td><label id="lblOptions2" runat="server"></label></td><td><asp:CheckBox id="chbShowDetails" runat="server" CssClass="chb" /></td></tr>
<tr><td><label id="lblOptions3" runat="server"></label></td><td><asp:CheckBox id="chbShowToolTip" runat="server" CssClass="chb" /></td></tr>
</table>
<table id="Table5" runat="server">
<tr><td><label id="lblUsers" runat="server"></label></td><td><uc:MultiListBox id="mlbu" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><table id="TableButtons" runat="server"><tr><td><asp:Button id="btSave" runat="server" CssClass="btm0" /></td><td><asp:Button id="btSave2" runat="server" CssClass="btm4" /></td></tr></table></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
