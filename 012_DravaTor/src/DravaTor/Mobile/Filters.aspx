<%@ Page Language="C#" Inherits="DravaTor.Mobile.Filters" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:ObjectList id="list" runat="server"><ItemTemplate><mobile:Label id="lblID" runat="server" Visible="False" Text='<%# DataBinder.Eval(Container.DataItem, "id") %>' /><mobile:Label id="lblName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /><mobile:SelectionList id="ddl" runat="server" /></ItemTemplate></mobile:ObjectList>
<mobile:Label id="space" runat="server" Text=" " />
<mobile:Command id="bt" runat="server" />
</mobile:Form>
