<%@ Page Language="C#" Inherits="DravaTor.Columns.ActionButtons" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="~/ComboBox.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblOnBeforeOpen" runat="server"></label></td><td><asp:HyperLink id="hlOnBeforeOpen" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lOnBeforeOpen" runat="server" /> <asp:CheckBox id="chbDenyOnBeforeOpen" runat="server" /></td></tr>
<tr><td><label id="lblOnAfterOpen" runat="server"></label></td><td><asp:HyperLink id="hlOnAfterOpen" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lOnAfterOpen" runat="server" /> <asp:CheckBox id="chbDenyOnAfterOpen" runat="server" /></td></tr>
<tr><td><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbSaveAndContinueEditing" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbSaveAndNew" runat="server" onclick="lo();" /> <asp:Literal id="lSaveAndNew" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
<tr><td><label id="lblButton" runat="server"></label></td><td><asp:RadioButtonList id="rblButton" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:TextBox id="tbButton" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblOnBeforeSave" runat="server"></label></td><td><asp:HyperLink id="hlOnBeforeSave" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lOnBeforeSave" runat="server" /> <asp:CheckBox id="chbDenyOnBeforeSave" runat="server" /></td></tr>
<tr><td><label id="lblOnAfterSave" runat="server"></label></td><td><asp:HyperLink id="hlOnAfterSave" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lOnAfterSave" runat="server" /> <asp:CheckBox id="chbDenyOnAfterSave" runat="server" /></td></tr>
<tr><td><label id="lblJavaScript" runat="server"></label></td><td><asp:TextBox id="tb" runat="server" TextMode="MultiLine" /> <asp:Literal id="ljs" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server"></label></td><td><asp:CheckBox id="chbHideSave" runat="server" /></td></tr>
<tr><td></td><td></td></tr>
<tr><td></td><td></td></tr>
<tr><td></td><td></td></tr>
</table>
<table id="Table4" runat="server">
<tr><td><label id="lblOnBeforeDelete" runat="server"></label></td><td><asp:HyperLink id="hlOnBeforeDelete" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lOnBeforeDelete" runat="server" /> <asp:CheckBox id="chbDenyOnBeforeDelete" runat="server" /></td></tr>
<tr><td><label id="lblOnAfterDelete" runat="server"></label></td><td><asp:HyperLink id="hlOnAfterDelete" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lOnAfterDelete" runat="server" /> <asp:CheckBox id="chbDenyOnAfterDelete" runat="server" /></td></tr>
<tr><td><label id="lblJavaScript3" runat="server"></label></td><td><uc:ComboBox id="tb3" runat="server" /> <asp:Literal id="ljs3" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHideDelete" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbAllowDelete" runat="server" /> <asp:Literal id="lAllowDelete" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server">
<tr><td><label id="lblJavaScript2" runat="server"></label></td><td><asp:TextBox id="tb2" runat="server" TextMode="MultiLine" /> <asp:Literal id="ljs2" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHideBack" runat="server" /></td></tr>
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
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
