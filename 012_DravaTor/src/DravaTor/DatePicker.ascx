<%@ Control Language="C#" Inherits="DravaTor.DatePicker" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="ComboBox.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><asp:DropDownList id="d" runat="server" CssClass="ddl" /></td>
<td><asp:DropDownList id="m" runat="server" CssClass="ddl" /></td>
<td><uc:ComboBox id="cb" runat="server" /></td>
<td><asp:TextBox id="tb" runat="server" style="display:none" /><a id="dp" runat="server" href="javascript:"><img id="imdp" runat="server" src="~/Images/DatePicker.gif" alt="" /></a></td>
<td><asp:CheckBox id="chb" runat="server" CssClass="chb" /></td>
<td><asp:TextBox id="tbTime" runat="server" CssClass="tb" Width="40" MaxLength="5" /><asp:RegularExpressionValidator id="rev" runat="server" ControlToValidate="tbTime" ValidationExpression="\d{1,2}:\d{2}" Display="None" Enabled="false" /></td>
<td><input type="button" id="bt" runat="server" class="btm4" /></td>
</tr>
</table>
<div style="display:none"><asp:CheckBox id="t" runat="server" /><asp:CheckBox id="b" runat="server" /></div>
<asp:Literal id="onchange" runat="server" Visible="false" /><asp:Literal id="l" runat="server" />
