<%@ Page Language="C#" Inherits="DravaTor.ViewPage" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="DragDrop.ascx" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
<asp:Literal id="style" runat="server" />
</head>
<body class="Main">
<form runat="server">
<div id="div" runat="server"><img id="im" runat="server" src="Images/Wait.gif" style="display:none" alt="" /></div>
<input type="hidden" id="hfScrollX" runat="server" /><input type="hidden" id="hfScrollY" runat="server" /><input type="hidden" id="hfPageCounter" runat="server" /><input type="hidden" id="hfListOfControls" runat="server" /><input type="hidden" id="hfTab" runat="server" />
<uc:DragDrop id="DragDrop1" runat="server" />
<asp:Label id="lblErrorMessage" runat="server" />
<div id="divWizards" runat="server">
<div id="divWizard1" runat="server"></div>
<div><asp:HyperLink id="hlWizard2" runat="server" NavigateUrl="javascript:" /></div>
<asp:DropDownList id="ddlTable" runat="server" AutoPostBack="true" CssClass="ddl" />
</div>
<asp:Literal id="jstab" runat="server" />
<asp:PlaceHolder id="ph" runat="server" />
<asp:Literal id="tab" runat="server" />
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td><td></td><td></td></tr>
<tr><td style="padding-right: 10px"></td><td></td><td></td><td></td></tr>
</table>
<asp:LinkButton id="bt" runat="server" />
<asp:Literal id="js" runat="server" /><asp:Literal id="js2" runat="server" />
</form>
</body>
</html>
