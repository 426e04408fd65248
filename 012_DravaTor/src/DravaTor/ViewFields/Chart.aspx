<%@ Page Language="C#" Inherits="DravaTor.ViewFields.Chart_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="../MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="../QueryBuilder.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<asp:Literal id="lTitle" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblTitle" runat="server" /></td><td><asp:TextBox id="tbName" runat="server" Width="300" /></td></tr>
<tr><td><label id="lblWidth" runat="server" /></td><td><asp:TextBox id="tbWidth" runat="server" Width="50" /> <asp:RangeValidator id="rvWidth" runat="server" ControlToValidate="tbWidth" Type="Integer" MinimumValue="0" MaximumValue="10000" Display="None" /></td></tr>
<tr><td><label id="lblHeight" runat="server" /></td><td><asp:TextBox id="tbHeight" runat="server" Width="50" /> <asp:RangeValidator id="rvHeight" runat="server" ControlToValidate="tbHeight" Type="Integer" MinimumValue="0" MaximumValue="10000" Display="None" /></td></tr>
<tr><td><label id="lblOptions" runat="server" /></td><td><asp:CheckBox id="chbShowLegend" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:DropDownList id="ddlAlignment" runat="server" /></td></tr>
<tr><td><label id="lblPalette" runat="server" /></td><td><asp:DropDownList id="ddlPalette" runat="server" /></td></tr>
<tr><td><label id="lblFontName" runat="server" /></td><td><asp:DropDownList id="ddlFont" runat="server" /></td></tr>
<tr><td><label id="lblFontSize" runat="server" /></td><td><asp:Literal id="lFontSize" runat="server" /> <asp:DropDownList id="ddlFontSize" runat="server"><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem><asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem><asp:ListItem>14</asp:ListItem><asp:ListItem>16</asp:ListItem><asp:ListItem>18</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>24</asp:ListItem></asp:DropDownList> <asp:Literal id="lFontSize2" runat="server" /> <asp:DropDownList id="ddlSize1" runat="server"><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem><asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem><asp:ListItem>14</asp:ListItem><asp:ListItem>16</asp:ListItem><asp:ListItem>18</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>24</asp:ListItem></asp:DropDownList></td></tr>
<tr><td></td><td><asp:CheckBox id="chb3D" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbRightAngleAxes" runat="server" /> <asp:Literal id="lPerspective" runat="server" /> <asp:DropDownList id="ddlPerspective" runat="server"><asp:ListItem>0</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>30</asp:ListItem><asp:ListItem>40</asp:ListItem><asp:ListItem>50</asp:ListItem><asp:ListItem>60</asp:ListItem><asp:ListItem>70</asp:ListItem><asp:ListItem>80</asp:ListItem><asp:ListItem>90</asp:ListItem><asp:ListItem>100</asp:ListItem></asp:DropDownList></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName1" runat="server" /></td><td><asp:TextBox id="tbLegend1" runat="server" /> <asp:Literal id="lLegend1" runat="server" /></td></tr>
<tr><td><label id="lblQuery1" runat="server" /></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /></td></tr>
<tr><td><label id="lblX1" runat="server" /></td><td><asp:DropDownList id="ddlX1" runat="server" /></td></tr>
<tr><td><label id="lblY1" runat="server" /></td><td><asp:DropDownList id="ddlY1" runat="server" /> <asp:DropDownList id="ddlY1_2" runat="server" /></td></tr>
<tr><td><label id="lblType1" runat="server" /></td><td><asp:DropDownList id="ddlType1" runat="server" onchange="lo();" /> <div> <asp:CheckBox id="chbCylinder1" runat="server" /> </div></td></tr>
<tr><td><label id="lblStyle1" runat="server" /></td><td><asp:DropDownList id="ddlBubbleType1" runat="server" /></td></tr>
<tr><td><label id="lblLabelPosition1" runat="server" /></td><td><asp:DropDownList id="ddlLabelPosition1" runat="server" /></td></tr>
<tr><td><label id="lblOptions1" runat="server" /></td><td><asp:CheckBox id="chbSwap1" runat="server" /></td></tr>
<tr><td><label id="lblOptions1_" runat="server" /></td><td><asp:CheckBox id="chbFillTimeGaps1" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName2" runat="server" /></td><td><asp:TextBox id="tbLegend2" runat="server" /> <asp:Literal id="lLegend2" runat="server" /></td></tr>
<tr><td><label id="lblQuery2" runat="server" /></td><td><uc:QueryBuilder id="QueryBuilder2" runat="server" /></td></tr>
<tr><td><label id="lblX2" runat="server" /></td><td><asp:DropDownList id="ddlX2" runat="server" /></td></tr>
<tr><td><label id="lblY2" runat="server" /></td><td><asp:DropDownList id="ddlY2" runat="server" /> <asp:DropDownList id="ddlY2_2" runat="server" /></td></tr>
<tr><td><label id="lblType2" runat="server" /></td><td><asp:DropDownList id="ddlType2" runat="server" onchange="lo();" /> <div> <asp:CheckBox id="chbCylinder2" runat="server" /> </div></td></tr>
<tr><td><label id="lblStyle2" runat="server" /></td><td><asp:DropDownList id="ddlBubbleType2" runat="server" /></td></tr>
<tr><td><label id="lblLabelPosition2" runat="server" /></td><td><asp:DropDownList id="ddlLabelPosition2" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server" /></td><td><asp:CheckBox id="chbSwap2" runat="server" /></td></tr>
<tr><td><label id="lblOptions2_" runat="server" /></td><td><asp:CheckBox id="chbFillTimeGaps2" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName3" runat="server" /></td><td><asp:TextBox id="tbLegend3" runat="server" /> <asp:Literal id="lLegend3" runat="server" /></td></tr>
<tr><td><label id="lblQuery3" runat="server" /></td><td><uc:QueryBuilder id="QueryBuilder3" runat="server" /></td></tr>
<tr><td><label id="lblX3" runat="server" /></td><td><asp:DropDownList id="ddlX3" runat="server" /></td></tr>
<tr><td><label id="lblY3" runat="server" /></td><td><asp:DropDownList id="ddlY3" runat="server" /> <asp:DropDownList id="ddlY3_2" runat="server" /></td></tr>
<tr><td><label id="lblType3" runat="server" /></td><td><asp:DropDownList id="ddlType3" runat="server" onchange="lo();" /> <div> <asp:CheckBox id="chbCylinder3" runat="server" /> </div></td></tr>
<tr><td><label id="lblStyle3" runat="server" /></td><td><asp:DropDownList id="ddlBubbleType3" runat="server" /></td></tr>
<tr><td><label id="lblLabelPosition3" runat="server" /></td><td><asp:DropDownList id="ddlLabelPosition3" runat="server" /></td></tr>
<tr><td><label id="lblOptions3" runat="server" /></td><td><asp:CheckBox id="chbSwap3" runat="server" /></td></tr>
<tr><td><label id="lblOptions3_" runat="server" /></td><td><asp:CheckBox id="chbFillTimeGaps3" runat="server" /></td></tr>
</table>
<table id="Table6" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName4" runat="server" /></td><td><asp:TextBox id="tbLegend4" runat="server" /> <asp:Literal id="lLegend4" runat="server" /></td></tr>
<tr><td><label id="lblQuery4" runat="server" /></td><td><uc:QueryBuilder id="QueryBuilder4" runat="server" /></td></tr>
<tr><td><label id="lblX4" runat="server" /></td><td><asp:DropDownList id="ddlX4" runat="server" /></td></tr>
<tr><td><label id="lblY4" runat="server" /></td><td><asp:DropDownList id="ddlY4" runat="server" /> <asp:DropDownList id="ddlY4_2" runat="server" /></td></tr>
<tr><td><label id="lblType4" runat="server" /></td><td><asp:DropDownList id="ddlType4" runat="server" onchange="lo();" /> <div> <asp:CheckBox id="chbCylinder4" runat="server" /> </div></td></tr>
<tr><td><label id="lblStyle4" runat="server" /></td><td><asp:DropDownList id="ddlBubbleType4" runat="server" /></td></tr>
<tr><td><label id="lblLabelPosition4" runat="server" /></td><td><asp:DropDownList id="ddlLabelPosition4" runat="server" /></td></tr>
<tr><td><label id="lblOptions4" runat="server" /></td><td><asp:CheckBox id="chbSwap4" runat="server" /></td></tr>
<tr><td><label id="lblOptions4_" runat="server" /></td><td><asp:CheckBox id="chbFillTimeGaps4" runat="server" /></td></tr>
</table>
<table id="Table10" runat="server" cellspacing="0" cellpadding="2">
<tr><td></td><td><asp:CheckBox id="chbShowLabels" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowAxes" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbXAuto" runat="server" /></td></tr>
</table>
<table id="Table7" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRights" runat="server" /></td><td><uc:MultiListBox id="Rights1" runat="server" /></td></tr>
</table>
<table id="Table8" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblLocation" runat="server" /></td><td><asp:DropDownList id="ddlLocation" runat="server" /></td></tr>
<tr><td><label id="lblNewType" runat="server" /></td><td><asp:DropDownList id="ddlNewType" runat="server" /> <asp:Button id="btGoType" runat="server" CausesValidation="False" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Button id="btSave" runat="server" /> <asp:Button id="btDelete" runat="server" CausesValidation="False" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblMessage" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
