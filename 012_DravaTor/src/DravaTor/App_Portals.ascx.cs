/*
 * Shows one portal from a table of portals as a collapsible block, with a link button that makes
 * that portal active. The host calls Fill with a row index. lbt_Click later reads the portal id
 * that Fill stored in the button's CommandArgument. The switch only happens for an administrator
 * outside demo mode, and the header frame is redirected either way.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	public class App_Portals : System.Web.UI.UserControl
	{
		protected HtmlTable Table1;
		protected HtmlTable t;
		protected HtmlTable Table2;
		protected LinkButton lbt;
		protected HtmlImage im;
		protected HyperLink hl;

		User user;

		private void Page_Load(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// portals needs an int "id" column and a "name" column, and index must be a valid row.
		/// </summary>
		public void Fill(int index, DataTable portals)
		{
			int portal = (int)portals.Rows[index]["id"];
			// Table2 starts hidden. Clicking t or im calls micl2 with Table2's id and the image.
			C.Controls.SetDisplay(Table2.Style, false);
			hl.Text = portals.Rows[index]["name"].ToString();
			t.Attributes["onclick"] = t.Attributes["onclick"] + "micl2('" + Table2.ClientID + "', " + Client.ID(im) + ");";
			im.Attributes["onclick"] = Client.ClickHtml(t);
			// The button is disabled and given the "la2" class when this is already the active
			// portal.
			if (!(lbt.Enabled = portal != Sys.ActivePortal)) lbt.CssClass = "la2";
			//---
			lbt.Text = user.Dictionary[21];
			lbt.CommandArgument = portal.ToString();
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = C.User.Current;
		}

		private void InitializeComponent()
		{
			lbt.Click += new System.EventHandler(lbt_Click);
			Load += new System.EventHandler(Page_Load);
		}

		private void lbt_Click(object sender, EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				Sys.SetActivePortal(Parser.ToInt32(lbt.CommandArgument), conn);
				conn.Close();
				conn.Dispose();
			}
			// The redirect happens even when the portal was not changed.
			Client.Redirect(Page, "header", "Header.aspx");
		}
	}
}
