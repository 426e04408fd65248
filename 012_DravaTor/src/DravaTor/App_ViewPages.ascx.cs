/*
 * Lists the view pages of one application category in a DataGrid and, for administrators in a
 * nonzero category, adds edit, new and sort-order links. Fill loads the rows, sets Active when a
 * row matches QS.ViewPage, formats names, binds the grid and strips the marker prefixes from the
 * links. It then has AppInfo.FormatMenu build the menu links; a non-null result expands the
 * enclosing tables and switches their icons to minus. Table, Count and HtmlTable give the parent
 * access to the grid after Fill.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
public class App_ViewPages : System.Web.UI.UserControl
{
 /// <summary>
 /// Becomes true during Fill when any row id equals QS.ViewPage; none of the code shown sets it
 /// back to false.
 /// </summary>
 public bool Active = false;

 private void Page_Load(object sender, EventArgs e)
 { }
 public HtmlTable Table
 {
  get
  {
   return Table1;
  }
 }
 public int Count
 {
  get
  {
   return dg.Items.Count;
  }
 }
 /// <summary>
 /// The index must lie between 0 and Count - 1; the result is the control named "t" in that grid
 /// item.
 /// </summary>
 public HtmlTable HtmlTable(int i)
 {
  return (HtmlTable)dg.Items[i].FindControl("t");
 }
 internal string Fill(int app, int category, HtmlImage imAppPlus, HtmlImage imCategoryPlus, HtmlTable AppTable, User user, DbConnection conn)
 {
  string s = null;
  // The third argument is true for non-administrators.
  DataTable dt = ViewPageInfo.Get(app, category, !user.AdministratorRights, true, user, conn);
  foreach (DataRow dr in dt.Rows)
  {
   if ((int)dr["id"] == QS.ViewPage)
	Active = true;

   dr["name"] = user.FormatPlainText(dr["name"]);
   // A portlet-only page is shown in italics with a bracketed suffix, for example "Orders" becomes
   // "<i>Orders (…)</i>" with the dictionary text inside the brackets.
   if (Parser.ToBool(dr["onlyforportlet"]))
    dr["name"] = "<i>" + user.Join(" ", dr["name"], "(" + user.Dictionary[741] + ")") + "</i>";
  }
  dg.DataSource = dt;
  dg.DataBind();
  dt.Dispose();
  dt = null;
  // A "+ " prefix (2 characters) or "-> " prefix (3 characters) is cut from the link text and the
  // item gets an 11 by 11 green plus icon; "+ Orders" becomes "Orders".
  for (int i = 0; i < dg.Items.Count; i++)
  {
   HyperLink hl = (HyperLink)dg.Items[i].FindControl("hl");
   if (hl.Text.StartsWith("+ "))
   {
    hl.Text = hl.Text.Substring(2);
    HtmlImage im = (HtmlImage)dg.Items[i].FindControl("im");
    im.Src = "Images/PlusGreen.gif";
    im.Width = 11; im.Height = 11;
   }
   else if (hl.Text.StartsWith("-> "))
   {
    hl.Text = hl.Text.Substring(3);
    HtmlImage im = (HtmlImage)dg.Items[i].FindControl("im");
    im.Src = "Images/PlusGreen.gif";
    im.Width = 11; im.Height = 11;
   }
  }
  AppInfo.Format(dg);
  // Administrators link to ViewPage_ToolBar.aspx. Other users link to Apps.aspx for the current
  // group, and their click first calls exitForm and stops if it returns false.
  s = AppInfo.FormatMenu(dg, QS.ViewPage, user.AdministratorRights ? "ViewPage_ToolBar.aspx?viewpage=" : "Apps.aspx?appgroup=" + QS.AppGroup + "&viewpage=", false, true, user.AdministratorRights ? "" : "if (!exitForm()) return false;");
  if (s != null)
  {
   if (AppTable != null)
    C.Controls.SetDisplay(AppTable.Style, true);
   C.Controls.SetDisplay(Table1.Style, true);
   if (imAppPlus != null)
    imAppPlus.Src = "Images/Minus.gif";
   if (imCategoryPlus != null)
    imCategoryPlus.Src = "Images/Minus.gif";
  }

  // Category 0 gets no tools: the tools table and the tooltip menu are hidden.
  if (user.AdministratorRights && category != 0)
  {
   hl.Text = user.Dictionary[992];
   tt.Attributes["onclick"] = tt.Attributes["onclick"] + ToolTip.OnClick(div, 0);
   if (DomLib.IsIE56)
    hlEdit.ImageUrl = "Images/DataGrid/Customise.gif";
   hlEdit.ToolTip = user.Join("", user.Dictionary[302], "...");
   hlEdit.Attributes["onclick"] = Client.Open("Category_Modify.aspx?category=" + category) + " return false;";
   if (DomLib.IsIE)
    hlEdit.Attributes["ondblclick"] = hlEdit.Attributes["onclick"];

   CategoryInfo categoryinfo = new CategoryInfo(category, conn);
   hlNew.ToolTip = user.Join("", user.Dictionary[637], "...");
   hlNew.Attributes["onclick"] = Client.Open("ViewPage_Modify.aspx?viewpage=0&app=" + app + "&category=" + category) + " return false;";
   hlSortOrder.ToolTip = user.Join("", user.Dictionary[1126], "...");
   hlSortOrder.Attributes["onclick"] = Client.Open("SortOrder.aspx?app=" + app + "&category=" + category + "&type=viewpages") + " return false;";
  }
  else
   Table2.Visible = div.Visible = false;
  return s;
 }

 protected override void OnInit(EventArgs e)
 {
  InitializeComponent();
  base.OnInit(e);
 }

 private void InitializeComponent()
 {
  this.Load += new EventHandler(Page_Load);
 }

  protected HyperLink hlSortOrder;
  protected HyperLink hlNew;
  protected DataGrid dg;
  protected HtmlTable Table2;
  protected HtmlTable tt;
  protected HyperLink hlEdit;
  protected HyperLink hl;
  protected HtmlGenericControl div;
  protected HtmlTable Table1;
}
}
