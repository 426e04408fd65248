<%@ Page Language="C#" Inherits="DravaTor.Form" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="Login" Src="Login.ascx" %>
<%@ Register TagPrefix="uc" TagName="DragDrop" Src="DragDrop.ascx" %>
<%@ Register TagPrefix="uc" TagName="Space" Src="_Space.ascx" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
<asp:Literal id="style" runat="server" /><asp:Literal id="jsholidays" runat="server" />
</head>
<body class="Main">
<form runat="server">
<div id="div" runat="server"><img id="im" runat="server" src="Images/Wait.gif" style="display:none" alt="" /></div>
<input type="hidden" id="hfID" runat="server" /><input type="hidden" id="hfOwner" runat="server" /><input type="hidden" id="hfUser" runat="server" /><input type="hidden" id="hfPageCounter" runat="server" /><input type="hidden" id="hfScrollX" runat="server" /><input type="hidden" id="hfScrollY" runat="server" /><input type="hidden" id="hfTab" runat="server" /><input type="hidden" id="hfListOfControls" runat="server" /><input type="hidden" id="hfSaveForm" runat="server" />
<uc:DragDrop id="DragDrop1" runat="server" />
<asp:Label id="lblIDs" runat="server" style="display:none" />
<asp:Label id="lblMessage" runat="server" CssClass="s" /><asp:Literal id="lErrorMessage" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowMessageBox="true" ShowSummary="false" /><asp:Literal id="vsjs" runat="server" />
<uc:Login id="Login1" runat="server" Visible="false" />
<asp:Literal id="jstab" runat="server" />
<asp:PlaceHolder id="ph" runat="server" />
<asp:Literal id="tab" runat="server" />
<table id="ToolbarTable1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0_1" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1_1" runat="server" Text='<div class="f1"></div>' /></td><td></td></tr>
<tr><td style="padding-right: 10px"><a id="gu" runat="server" visible="false" href="javascript:">...</a></td><td class="flt"><asp:Label id="lblGroupsUsers" runat="server" /></td><td class="fmt"><uc:MultiListBox id="GroupsUsers" runat="server" Visible="false" /></td><td></td></tr>
</table>
<uc:Space id="space" runat="server" Visible="false" />
<div id="spacer" runat="server"></div>
<table id="ToolbarTable2" runat="server" cellspacing="0" cellpadding="0" style="visibility:hidden">
<tr><td></td><td><asp:Literal id="f0_2" runat="server" Text='<div class="f0"></div>' /></td><td><asp:Literal id="f1_2" runat="server" Text='<div class="f1"></div>' /></td><td></td></tr>
<tr><td style="padding-right: 10px"><a id="ab" runat="server" visible="false" href="javascript:">...</a></td><td></td>
<td class="fmt"><asp:Button id="btSave" runat="server" CssClass="bt" /><asp:Literal id="lSave" runat="server" Text=" " /><asp:Button id="btDelete" runat="server" CssClass="bt" CausesValidation="false" /><asp:Literal id="lDelete" runat="server" Text=" " /><asp:Button id="btBack" runat="server" CssClass="bt" CausesValidation="false" /> <asp:Button id="btSynchronize" runat="server" CssClass="bt" /><asp:Literal id="lBack" runat="server" Text=" " /><asp:Button id="btSave2" runat="server" CssClass="bt" style="margin-left:4px" /><asp:Button id="btSave3" runat="server" CssClass="bt" /><asp:Button id="btPreview" runat="server" CssClass="bt" CausesValidation="false" style="margin-left:4px" /></td>
<td></td></tr>
</table>
<div id="div_ph2" runat="server"><asp:Literal id="lThemes" runat="server" /><asp:PlaceHolder id="ph2" runat="server" /></div>
<asp:TextBox id="tb" runat="server" style="display:none" /><asp:RequiredFieldValidator id="rfv" runat="server" ControlToValidate="tb" Enabled="false" />
<asp:Button id="btSaveForm" runat="server" CssClass="h" /><asp:Button id="btUpdate" runat="server" CssClass="h" CausesValidation="false" /><asp:Button id="btUpdate2" runat="server" CssClass="h" CausesValidation="false" />
<asp:Literal id="jssubmit" runat="server" /><asp:Literal id="onerror" runat="server" /><asp:Literal id="js" runat="server" /><asp:Literal id="js2" runat="server" />
</form>
</body>
</html>
