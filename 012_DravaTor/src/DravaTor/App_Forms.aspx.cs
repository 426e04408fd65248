/*
 * Renders the list of one app's forms for administrators. Non-administrators get hidden tables and
 * a null result. Fill binds the rows from FormInfo.Get and marks forms that use a view in italics.
 * It links each row to Form_ToolBar.aspx with the current form highlighted, and expands the
 * section when the query string targets this app with type=forms. It returns the client ID of the
 * section row when expanded, or null otherwise.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using DravaTor.C;

namespace DravaTor {
	public class App_Forms : System.Web.UI.UserControl {

		// control declaration

		protected DataGrid dg;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected HtmlTable Table3;
		protected HtmlTable tt;

		protected HyperLink hlNew;
		protected HyperLink hlSortOrder;
		protected HtmlImage im2;
		protected HtmlImage im;
		protected HyperLink hl;

		protected HyperLink hlTools;
		protected HtmlGenericControl div;

		protected HtmlGenericControl div0;

		protected HtmlTable t;
		
		// declaration

		public HtmlGenericControl Tools {
			get { return this.div0; }
		}
		
		// page load

		private void Page_Load(object sender, System.EventArgs e) {

		}

		internal string Fill(int app, HtmlImage imAppPlus, HtmlTable AppTable, C.User user, DbConnection conn) {

			// Standalone use hides the outer tables and removes the margin; inside an app row the
			// body starts collapsed.
			if (AppTable==null) {
				this.Table1.Visible=this.Table3.Visible=false;
				this.Table2.Style["MARGIN-LEFT"] = "0px";
				this.Table2.Rows[0].Cells[0].Attributes["class"] = "MenuBodyTD";
			} else C.Controls.SetDisplay(this.Table2.Style, false);

			string id = null;

			// fill forms TABLE
			
			if (user.AdministratorRights) {
				hl.Text = user.Dictionary[305];
				// += keeps any onclick handler already in the markup and appends the micl2 call
				// for this section.
				this.t.Attributes["onclick"] +=
					"micl2('" + this.Table2.ClientID + "', " + C.Client.ID(this.im) + ");";

				this.im.Attributes["onclick"] =
					C.Client.ClickHtml(this.t);

				hlTools.Text = user.Dictionary[992];
				tt.Attributes["onclick"] += C.ToolTip.OnClick(div, 0);

				hlNew.ToolTip = user.Join("", user.Dictionary[627], "...");
				hlNew.Attributes["onclick"] = C.Client.Open("Form_Modify.aspx?form=0&app="+app) + " return false;";
				if (DomLib.IsIE) hlNew.Attributes["ondblclick"] = hlNew.Attributes["onclick"];

				hlSortOrder.ToolTip = user.Join("", user.Dictionary[1124], "...");
				hlSortOrder.Attributes["onclick"] = C.Client.Open("SortOrder.aspx?app="+app+"&type=forms") + " return false;";
				
				DataTable dt = C.FormInfo.Get(app, user.Language, conn);

				foreach (DataRow dr in dt.Rows) {
					dr["name"] = user.FormatPlainText(dr["name"]);
					// A form flagged useview shows its name joined by a space to a parenthesized
					// dictionary label, wrapped in <i>.
					if (Parser.ToBool(dr["useview"])) {
						dr["name"] = "<i>"+user.Join(" ", dr["name"],
							"("+user.Dictionary[1037]+")")+"</i>";
					}
				}

				dg.DataSource = dt;
				dg.DataBind();
				// Both formatting calls work on the grid items, so they must follow DataBind.
				C.AppInfo.Format(dg);
				C.AppInfo.FormatMenu(this.dg, C.QS.Form, "Form_ToolBar.aspx?form=", false, true, null);

				// Because AppTable must be non-null, a standalone list never auto-expands or
				// returns an ID.
				if (app==C.QS.App && Parser.ToString(this.Request.QueryString["type"])=="forms" && AppTable!=null) {
					if (AppTable!=null) C.Controls.SetDisplay(AppTable.Style);
					C.Controls.SetDisplay(this.Table2.Style);
					if (imAppPlus!=null) imAppPlus.Src = "Images/Minus.gif";
					this.im.Src = "Images/Minus.gif";
					this.t.Attributes["class"] = "smi";
					id = t.ClientID;
				}

				dt.Dispose(); dt = null;

				// A standalone list with no forms hides its body.
				if (AppTable==null && dg.Items.Count==0)
					this.Table2.Visible = false;
			} else {
				// For non-administrators nothing is bound, and the returned ID stays null.
				this.Table1.Visible = this.Table2.Visible = false;
			}

			return id;
		}

		#region Web Form Designer generated code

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
