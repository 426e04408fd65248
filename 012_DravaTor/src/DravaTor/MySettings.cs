/*
 * Renders a settings panel as a user control, with links that open the favorites and portlets
 * configuration pages, a button that adds or removes the current view page from the user's
 * favorites, and a grid listing those favorites. OnInit captures the current user before Load
 * fires. Page_Load then fills labels and link scripts and calls Update. The favorites button's
 * click handler writes the change to the database and calls Update again, so the grid and the
 * button mode match the saved state. Administrators also see links that configure the account with
 * id 2, and they skip the client-side exitForm guard.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.Web;
using DravaTor.C;

namespace DravaTor
{
	public class MySettings : System.Web.UI.UserControl
	{
		/// <summary>
		/// These command-argument values are stored on lbtFavorites by Update, and
		/// lbtFavorites_Click compares against them to choose between removing and adding the
		/// favorite.
		/// </summary>
		private const string Add = "add";
		private const string Delete = "del";
		protected System.Web.UI.WebControls.HyperLink hlPortlets;
		protected System.Web.UI.WebControls.LinkButton lbtFavorites;
		protected System.Web.UI.WebControls.HyperLink hlFavorites;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.HyperLink hlFavorites1;
		protected System.Web.UI.WebControls.HyperLink hlPortlets1;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.Label lbl;
		protected System.Web.UI.WebControls.Label lbl2;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.HyperLink Hyperlink1;
		protected System.Web.UI.WebControls.HyperLink Hyperlink2;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.LinkButton LinkButton1;

		/// <summary>
		/// Set in OnInit from C.User.Current and read by Page_Load, Update and the click handler,
		/// so all three depend on OnInit having run first.
		/// </summary>
		private C.User user = null;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// When both the course and lesson query values are non-zero, all setup is skipped,
			// including Update, and the controls keep their markup defaults.
			if (C.Moduls.Elearning.QS_Course != 0 && C.Moduls.Elearning.QS_Lesson != 0) return;

			string dots = System.Config.Dots2Root;
			// View state is turned off for these tables because Page_Load rebuilds them on every
			// request.
			Table2.EnableViewState = Table3.EnableViewState = Table4.EnableViewState = false;
			// The first row of Table2 is shown only when a view page is selected, that is, when
			// QS.ViewPage is non-zero.
			Table2.Rows[0].Visible = (C.QS.ViewPage != 0);

			lbl.Text = user.Dictionary[601];
			lbl2.Text = user.Dictionary[344];

			hlFavorites.Text = user.Join("", user.Dictionary[344], "...");
			// Non-administrators get an exitForm() guard in front, so the window opens only if
			// that script returns true; the trailing return false stops the link from navigating.
			hlFavorites.Attributes["onclick"] = (user.AdministratorRights ? "" : "if (!exitForm()) return false; ") + C.Client.Open(dots + "Favorites_Config.aspx") + " return false;";
			hlFavorites.ToolTip = user.Join("", user.Dictionary[709], "...");

			hlPortlets.Text = user.Join("", user.Dictionary[741], "...");
			hlPortlets.Attributes["onclick"] = (user.AdministratorRights ? "" : "if (!exitForm()) return false; ") + C.Client.Open(dots + "Portlets_Config.aspx") + " return false;";
			hlPortlets.ToolTip = user.Join("", user.Dictionary[710], "...");

			// The assignment inside the condition ties both Table4's visibility and this branch to
			// administrator rights.
			if (Table4.Visible = user.AdministratorRights)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				string anonymous = Data.ExecuteScalar("SELECT loginname FROM susers WHERE id = 2", conn);
				// If the account with id 2 has an empty login name, the literal Anonymous is used
				// instead.
				if (anonymous.Length == 0) anonymous = "Anonymous";

				// The HTML-encoded name goes into the link texts, while the tooltips below take
				// the raw string.
				string anonymousHtml = HttpUtility.HtmlEncode(anonymous);

				hlFavorites1.Text = user.Join("", user.Join(" ", user.Dictionary[344], "(" + anonymousHtml + ")"), "...");
				// The user=2 parameter makes the configuration page act on account 2 rather than
				// on the signed-in administrator.
				hlFavorites1.Attributes["onclick"] = C.Client.Open(dots + "Favorites_Config.aspx?user=2") + " return false;";
				hlFavorites1.ToolTip = user.Join("", user.Join(" ", user.Dictionary[709], "(" + anonymous + ")"), "...");

				hlPortlets1.Text = user.Join("", user.Join(" ", user.Dictionary[741], "(" + anonymousHtml + ")"), "...");
				hlPortlets1.Attributes["onclick"] = C.Client.Open(dots + "Portlets_Config.aspx?user=2") + " return false;";
				hlPortlets1.ToolTip = user.Join("", user.Join(" ", user.Dictionary[710], "(" + anonymous + ")"), "...");

				conn.Close();
				conn.Dispose();
			}

			// This also runs on postbacks; when the favorites button was clicked, its handler
			// later calls Update again after saving the change.
			Update();
		}

		public void Update()
		{
			DataTable dat = C.Favorites.Get(user.ID);
			C.Dictionary.TranslateNames(dat, user.Language);
			bool selected = false;
			foreach (DataRow row in dat.Rows)
			{
				// selected becomes true on the first row whose viewpage equals the current one;
				// later rows are not compared, but their names are still formatted.
				if (!selected && (int) row["viewpage"] == C.QS.ViewPage) selected = true;
				// Names are first translated into the user's language and then formatted as plain
				// text before binding.
				row["name"] = user.FormatPlainText(row["name"]);
			}

			if (selected)
			{
				lbtFavorites.CommandArgument = Delete;
				lbtFavorites.Text = user.Dictionary[262];
				// The client script does nothing if the link is disabled, asks for delete
				// confirmation, applies the exitForm guard for non-administrators, and then
				// replaces the link text with a span holding a waiting message while the postback
				// runs.
				lbtFavorites.Attributes["onclick"] = "var d = this.getAttribute('disabled'); if (d || d == 'disabled') return false; if (!confirm2('" + Client.Text(String.Format(user.Dictionary[266], user.Dictionary[1040])) + "', 'delete')) return false; " + (user.AdministratorRights ? "" : "if (!exitForm()) return false; ") + "var lbl = document.createElement('span'); lbl.innerHTML = '" + user.Dictionary[734] + "'; this.parentNode.insertBefore(lbl, this); this.innerHTML = '';";
			}
			else
			{
				lbtFavorites.CommandArgument = Add;
				lbtFavorites.Text = user.Dictionary[43];
				lbtFavorites.Attributes["onclick"] = (user.AdministratorRights ? "" : "if (!exitForm()) return false;");
			}

			dg.DataSource = dat;
			dg.DataBind();
			// Grid items are matched to dat.Rows by the same index i, so the grid has to render
			// one item per row, in source order.
			for (int i=0;i<dg.Items.Count;i++)
			{
				
				// A viewpage of -1 marks a spacer row: both cells are set to 16 pixels high and
				// filled with a 1x1 image.
				if ( (int) dat.Rows[i]["viewpage"]  == -1)
				{
					dg.Items[i].Cells[0].Height = dg.Items[i].Cells[1].Height = Unit.Pixel(16);
					dg.Items[i].Cells[0].Text = dg.Items[i].Cells[1].Text = "<img src=Images/1x1.gif width=1 height=1>";
				}
				else
				{
					HyperLink hl = (HyperLink) dg.Items[i].FindControl("hl");
					hl.Attributes["onclick"] =  (user.AdministratorRights ? "" : "if (!exitForm()) return false;") + "jsWait2();";
				
					HtmlTable t = (HtmlTable) dg.Items[i].FindControl("t");
					// The values are compared as strings, and the row of the current view page
					// gets CSS class smi.
					if (dat.Rows[i]["viewpage"].ToString() == C.QS.ViewPage.ToString()) t.Attributes["class"] = "smi";
					// A leading "+ " or "-> " (2 or 3 characters) is stripped from the link text
					// and the item image is switched to an 11x11 PlusGreen icon; for example, "+
					// Reports" is shown as "Reports".
					if (hl.Text.StartsWith("+ "))
					{
						hl.Text = hl.Text.Substring(2);
						HtmlImage im = (HtmlImage) dg.Items[i].FindControl("im");
						im.Src = "Images/PlusGreen.gif";
						im.Width = 11;
						im.Height = 11;
					}			
					else if (hl.Text.StartsWith("-> "))
					{
						hl.Text = hl.Text.Substring(3);
						HtmlImage im = (HtmlImage) dg.Items[i].FindControl("im");
						im.Src = "Images/PlusGreen.gif";
						im.Width = 11;
						im.Height = 11;
					}
				}
			}
			// Table1 is hidden for account 2 and for users who require an external license.
			Table1.Visible = (user.ID != 2 && !user.RequiresExternalLicense);

			// Table3 is shown only when the grid has items; the gap between the tables is then
			// removed from Table1's bottom margin if both are visible, or otherwise from Table3's
			// top margin.
			if (Table3.Visible = (dg.Items.Count != 0))
			{
				if (Table1.Visible) Table1.Style["MARGIN-BOTTOM"] = "0px";
				else Table3.Style["MARGIN-TOP"] = "0px";
			}
			// When both tables are hidden, the literal holds a small 10x2 div instead.
			l.Text = !Table1.Visible && !Table3.Visible ? "<div class=\"fx\" style=\"width:10px;height:2px\"></div>" : "";

			dat.Dispose();
			dat = null;
		}			

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// The user is fetched after base.OnInit and before Load fires, so Page_Load sees it
			// already set.
			user = C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.lbtFavorites.Click += new System.EventHandler(this.lbtFavorites_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Deletes or adds the favorite depending on the CommandArgument set by the previous
		/// Update, passing 1000 as a fixed argument to Favorites.Add. It then calls Update, because
		/// without that call the button would keep its old mode.
		/// </summary>
		private void lbtFavorites_Click(object sender, System.EventArgs e)
		{
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			// ViewPageInfo supplies the ID and the category-qualified name that are stored in the
			// favorites entry.
			C.ViewPageInfo vpi = new C.ViewPageInfo(C.QS.ViewPage, conn);

			DbCommand cmd = new DbCommand(conn);
			if (lbtFavorites.CommandArgument == Delete)
			{
				C.Favorites.Delete(user.ID, C.Sys.ActivePortal, vpi.ID, cmd);
			}
			else
			{
				C.Favorites.Add(user.ID, C.Sys.ActivePortal, 1000, vpi.ID, vpi.NameWithCategory, cmd);
			}
			cmd.Dispose();
			conn.Close();
			conn.Dispose();
			Update();
		}
	}
}
