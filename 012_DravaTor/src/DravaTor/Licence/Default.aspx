<%@ Page Language="C#" Inherits="DravaTor.Licence.Default" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="../_Title.ascx" %>
<html>
<head>
<title>Licence Manager</title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<uc:Title id="title" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td>Code</td><td><asp:TextBox id="tbCode" runat="server" CssClass="tb" TextMode="Password" /> <asp:Button id="bt" runat="server" CssClass="bt" Text="OK" CausesValidation="false" /><asp:Label id="lblCode" runat="server" /></td></tr>
</table>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td valign="top">Request / Licence</td><td><asp:TextBox id="tb" runat="server" CssClass="tb" TextMode="MultiLine" Rows="5" /><br><asp:Button id="btRequest" runat="server" CssClass="bt" Text="Request" CausesValidation="false" /> <asp:Button id="btLicence" runat="server" CssClass="bt" Text="Licence" CausesValidation="false" /></td></tr>
<tr><td>MAC</td><td><asp:TextBox id="tbMAC" runat="server" CssClass="tb" /></td></tr>
<tr><td>Company</td><td><asp:TextBox id="tbCompany" runat="server" CssClass="tb" /></td></tr>
<tr><td>E-mail</td><td><asp:TextBox id="tbEmail" runat="server" CssClass="tb" /></td></tr>
<tr><td>Product Key</td><td><asp:TextBox id="tbProductKey" runat="server" CssClass="tb" /></td></tr>
<tr><td>Users</td><td><asp:TextBox id="tbCount" runat="server" CssClass="tb" /><asp:RequiredFieldValidator id="rfvCount" runat="server" ControlToValidate="tbCount" ErrorMessage="Users" Display="None" /><asp:RangeValidator id="rvCount" runat="server" ControlToValidate="tbCount" Type="Integer" MinimumValue="1" MaximumValue="2147483647" ErrorMessage="Users" Display="None" /></td></tr>
<tr><td>External users</td><td><asp:TextBox id="tbCount2" runat="server" CssClass="tb" /><asp:RangeValidator id="rvCount2" runat="server" ControlToValidate="tbCount2" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="External users" Display="None" /></td></tr>
<tr><td>Valid until</td><td><asp:TextBox id="tbValidUntil" runat="server" CssClass="tb" /><asp:RangeValidator id="rvValidUntil" runat="server" ControlToValidate="tbValidUntil" Type="Date" MinimumValue="1900-01-01" MaximumValue="9999-12-31" ErrorMessage="Valid until" Display="None" /></td></tr>
<tr><td valign="top">Modules</td><td><asp:CheckBox id="chbOfficeMail" runat="server" Text="OfficeMail" /><br><asp:CheckBox id="chbOfficeExcel" runat="server" Text="OfficeExcel" /><br><asp:CheckBox id="chbOfficeWord" runat="server" Text="OfficeWord" /><br><asp:CheckBox id="chbOfficePdf" runat="server" Text="OfficePdf" /><br><asp:CheckBox id="chbOfficeChart" runat="server" Text="OfficeChart" /><br><asp:CheckBox id="chbOfficeElearning" runat="server" Text="OfficeElearning" /><br><asp:CheckBox id="chbFileUpload" runat="server" Text="FileUpload" /><br><asp:CheckBox id="chbGallery" runat="server" Text="Gallery" /></td></tr>
<tr><td></td><td><asp:Button id="bt2" runat="server" CssClass="bt" Text="Licence" /></td></tr>
</table>
<asp:ValidationSummary id="vs" runat="server" ShowMessageBox="true" ShowSummary="false" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="l" runat="server" />
<asp:Literal id="lFocus" runat="server" />
</form>
</body>
</html>
