/*
 * Builds one app's menu of categories and view pages, binding category rows to the grid and
 * filling each row's nested App_ViewPages control, then a separate list for view pages outside any
 * category. It also wires the client-side click handlers. Administrators get an expandable section
 * with tools, new and sort-order dialog links. Other users get a trimmed menu in which the app
 * name row or a category row opens its first view page. Fill returns the client ID of the element
 * to mark as selected, or null.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DravaTor.C;

namespace DravaTor {
	public class App_Categories : System.Web.UI.UserControl {

		// control declaration

		protected HtmlTable Table2;
		protected HtmlTable Table1;

		protected DataGrid dg;
		protected HtmlTable tvp;
		protected App_ViewPages vp;
		protected HtmlTable Table3;
		protected HtmlTable tt;

		protected HtmlImage im;
		protected HyperLink hlNew2;
		protected HyperLink hlSortOrder2;
		protected HyperLink hlNew;
		protected HyperLink hlSortOrder;
		protected HyperLink hl;
		protected HyperLink hlTools;
		protected HtmlGenericControl div;
		protected HtmlGenericControl div0;
		
		// declaration

		public HtmlGenericControl Tools {
			get { return this.div0; }
		}
		
		/// <summary>
		/// Only meaningful after Fill has bound the grid and filled vp; true when there are no
		/// category rows and no uncategorized view pages.
		/// </summary>
		public bool Empty { get {
			return (this.dg.Items.Count==0 && vp.Count==0);
		}}
		
		public int ViewPageCount { get {
			return vp.Count;
		}}
		
		/// <summary>
		/// Delegates to vp, so index i addresses the uncategorized view pages, not those nested
		/// under a category.
		/// </summary>
		public HtmlTable HtmlTable(int i) {
			return vp.HtmlTable(i);
		}
		
		public DataGrid Categories { get {
			return this.dg;
		}}

		// page load

		private void Page_Load(object sender, System.EventArgs e) {

		}

		/// <summary>
		/// AppTable, AppNameTable and imAppPlus belong to an enclosing app row and may be null.
		/// Several steps can set the returned ID, and later ones overwrite earlier ones: a nested
		/// category match, then an uncategorized view page, then the administrator query-string
		/// match for category 0.
		/// </summary>
		internal string Fill(int app, HtmlImage imAppPlus, HtmlTable AppTable, HtmlTable AppNameTable, C.User user, DbConnection conn) {
			string id = null;

			// Without an enclosing app table the control stands alone, so the outer tables are
			// hidden and the body loses its indent; administrators inside an app row start with
			// the body collapsed.
			if (AppTable==null) {
				this.Table1.Visible = this.Table3.Visible=false;
				this.Table2.Style["PADDING-LEFT"] = "0px";
				this.Table2.Rows[0].Cells[0].Attributes["class"] = "MenuBodyTD";
			} else if (user.AdministratorRights)
				C.Controls.SetDisplay(this.Table2.Style, false);

			// set tools
			hlTools.Text = user.Dictionary[992];
			// += appends to any onclick handler already present in the markup instead of replacing
			// it.
			tt.Attributes["onclick"] += C.ToolTip.OnClick(div, 0);
			
			// dialog - common

			hlNew.ToolTip = user.Join("", user.Dictionary[620], "...");
			// The trailing "return false;" cancels the hyperlink's own navigation after the dialog
			// is opened.
			hlNew.Attributes["onclick"] = C.Client.Open("Category_Modify.aspx?category=0&app="+app) + " return false;";

			hlSortOrder.ToolTip = user.Join("", user.Dictionary[1125], "...");
			hlSortOrder.Attributes["onclick"] = C.Client.Open("SortOrder.aspx?app="+app+"&type=categories") + " return false;";

			hlNew2.ToolTip = user.Join("", user.Dictionary[637], "...");
			hlNew2.Attributes["onclick"] = C.Client.Open("ViewPage_Modify.aspx?viewpage=0&app="+app) + " return false;";
			// In Internet Explorer a double-click runs the same handler as a single click.
			if (DomLib.IsIE) hlNew2.Attributes["ondblclick"] = hlNew2.Attributes["onclick"];

			hlSortOrder2.ToolTip = user.Join("", user.Dictionary[1126], "...");
			hlSortOrder2.Attributes["onclick"] = C.Client.Open("SortOrder.aspx?app="+app+"&type=viewpages") + " return false;";

			// fill categories TABLE

			DataTable dt = C.CategoryInfo.Get(app, true, user, conn);

			// Names are formatted before binding, so the grid shows the formatted text rather than
			// the raw column value.
			foreach (DataRow dr in dt.Rows) dr["name"] =
				user.FormatPlainText(dr["name"]);

			this.dg.DataSource = dt;
			this.dg.DataBind();
			// The table can be disposed here because DataBind has already created the grid items.
			dt.Dispose(); dt = null;

			// set on click text

			for (int j=0; j<this.dg.Items.Count; j++) {
				HtmlImage imCategoryPlus = (HtmlImage)this.dg.Items[j].FindControl("im3");
				HtmlTable tCategory = (HtmlTable)this.dg.Items[j].FindControl("t");
				// The category ID is read back from the CategoryID attribute of each item's "t"
				// table, so the item template must emit it there.
				int category = Parser.ToInt32(tCategory.Attributes["CategoryID"]);
				App_ViewPages cx = (App_ViewPages)this.dg.Items[j].FindControl("c");

				// Each nested list starts collapsed and is shown again only when its Fill returns
				// a non-null ID, meaning one of its view pages is selected.
				C.Controls.SetDisplay(cx.Table.Style, false);

				string x = cx.Fill(app, category, imAppPlus, imCategoryPlus, AppTable, user, conn);
				
				if (x!=null) {
					id = x;
					C.Controls.SetDisplay(cx.Table.Style);
				}
				// An active nested list marks vp active, and this later keeps the app visible for
				// a non-administrator even when it is not the current app.
				if (cx.Active) this.vp.Active = true;
				else if (!user.AdministratorRights) cx.Visible = false;

				if (user.AdministratorRights) {
					tCategory.Attributes["onclick"] +=
						"micl2('" + cx.Table.ClientID + "', " + C.Client.ID(imCategoryPlus) + ");";
					
					imCategoryPlus.Attributes["onclick"] =
						C.Client.ClickHtml(tCategory);
					
					// When the query string names this app and this category with type=viewpages,
					// the whole path is expanded and this category row becomes the returned ID.
					if (app==C.QS.App &&
						category==C.QS.Category &&
						Parser.ToString(this.Request.QueryString["type"])=="viewpages")
					{
						if (AppTable!=null) C.Controls.SetDisplay(AppTable.Style);
						C.Controls.SetDisplay(this.Table2.Style);
						C.Controls.SetDisplay(cx.Table.Style);
						if (imAppPlus!=null) imAppPlus.Src = "Images/Minus.gif";
						this.im.Src = imCategoryPlus.Src = "Images/Minus.gif";
						tCategory.Attributes["class"] = "smi";
						id = tCategory.ClientID;
					}
				} else if (cx.Count==0) {
					imCategoryPlus.Src = "Images/Single.gif";
					cx.Visible = false;
				} else {
					// For a non-administrator, the click first runs the exitForm guard and then
					// passes the URL of the category's first view page as micl2's third argument.
					tCategory.Attributes["onclick"] =
						(user.AdministratorRights ? "" : "if (!exitForm()) return false;") +
						tCategory.Attributes["onclick"] + 
						"micl2('" + cx.Table.ClientID + "', " + C.Client.ID(imCategoryPlus) + ", '" +
						cx.HtmlTable(0).Attributes["url"] + "');"
					;

					imCategoryPlus.Attributes["onclick"] =
						C.Client.ClickHtml(tCategory);
				}
			}

			// view pages

			string viewpageID = vp.Fill(app, 0, imAppPlus, null, AppTable, user, conn);
			if (viewpageID!=null) id = viewpageID;

			// set on click text

			if (user.AdministratorRights) {
				hl.Text = user.Dictionary[1041];

				this.tvp.Attributes["onclick"] +=
					"micl2('" + this.Table2.ClientID + "', " + C.Client.ID(this.im) + ");";

				this.im.Attributes["onclick"] =
					C.Client.ClickHtml(this.tvp);

				// This is the same expansion rule as for a category, but for category 0, which
				// selects the uncategorized view-page section.
				if (app==C.QS.App &&
					C.QS.Category==0 &&
					Parser.ToString(this.Request.QueryString["type"])=="viewpages")
				{
					if (AppTable!=null) C.Controls.SetDisplay(AppTable.Style);
					C.Controls.SetDisplay(this.Table2.Style);
					if (imAppPlus!=null) imAppPlus.Src = "Images/Minus.gif";
					this.im.Src = "Images/Minus.gif";
					this.tvp.Attributes["class"] = "smi";
					id = tvp.ClientID;
				}

				// A standalone administrator menu with no categories and no view pages hides its
				// body entirely.
				if (AppTable==null && this.Empty)
					this.Table2.Visible = false;
			} else {
				// For non-administrators, an inactive app other than the current one is hidden
				// entirely; AppTable may be null here.
				if (!vp.Active && C.QS.App!=app) {
					vp.Visible = dg.Visible = false;
					if (AppTable!=null) AppTable.Visible = false;
				}
				// Non-administrators never see the section header, the tools or the indent.
				this.Table1.Visible = this.Table3.Visible = this.div.Visible=false;
				this.Table2.Style["padding-left"] = "0px";

				if (AppTable!=null && AppNameTable!=null) {
					string onClick = null;
					// The app name opens the first uncategorized view page, or, if only categories
					// exist, the app page; for example, app group 3 and app 7 give
					// "Apps.aspx?appgroup=3&app=7". If neither exists, no handler is set.
					if (this.vp.Count!=0) onClick = this.vp.HtmlTable(0).Attributes["url"];
					else if (this.dg.Items.Count!=0) onClick =
						"Apps.aspx?appgroup="+C.QS.AppGroup+"&app="+app;
					if (onClick!=null)
						AppNameTable.Attributes["onclick"] =
							(user.AdministratorRights ? "" : "if (!exitForm()) return false;") +
							AppNameTable.Attributes["onclick"] + 
							"micl2('" + AppTable.ClientID + "', " + C.Client.ID(imAppPlus) + ", '" + onClick + "');";
					// The menu of the app named in the query string is shown expanded.
					if (C.QS.App==app) C.Controls.SetDisplay(AppTable.Style);
				}
			}

			return id;
		}

		#region Web Form Designer generated code

		/// <summary>
		/// Calling InitializeComponent before base.OnInit attaches Page_Load before the load phase
		/// runs.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
