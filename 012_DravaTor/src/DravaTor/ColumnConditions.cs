/*
 * User control for a link that opens ColumnConditions2.aspx to edit conditions. FillControl builds
 * the URL from the two form IDs, random parameters and the link's client ID, lets the conditions
 * HfTable and any joins HfTable add their values, and shows the QueryBuilder title of the
 * conditions as an updatable tooltip. It reads user, so it must be called after OnInit.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;
	using DravaTor;

	public class ColumnConditions : System.Web.UI.UserControl
	{
		// Web Controls
		protected System.Web.UI.WebControls.HyperLink hl;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;

		// User
		private User user;

		// Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		// HyperLink
		public HyperLink HyperLink
		{
			get {return hl;}
		}

		// Client ID
		public override string ClientID
		{
			// ClientID returns Table1's ID, so client script addressing this control reaches its
			// table.
			get {return Table1.ClientID;}
		}

		// Server Visibility
		public bool ServerVisibility
		{
			set
			{
				// Visibility
				Table1.Style["visibility"] = DravaTor.C.Controls.Visibility(value);
			}
		}

		// Fill Control
		public void FillControl(int form, int form2, HfTable conditions, HfTable joins, DbConnection conn)
		{
			// URL
			string url = System.Config.Dots2Root + "ColumnConditions2.aspx?form=" + form + "&form2=" + form2 + user.RandomParameters() + "&hl=" + hl.ClientID;
			url = conditions.URL(url);
			// Joins go under the parameter name hftable2 and are left out when null.
			if (joins != null) url = joins.URL(url, "hftable2");

			// Link
			hl.Text = user.Dictionary[167];
			hl.Attributes["onclick"] = Client.Open(url) + " return false;";
			hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(C.QueryBuilder.Title(conditions.Value, user, conn));
		}

		// Init
		protected override void OnInit(EventArgs e)
		{
			// Initialize
			InitializeComponent();

			// Base
			base.OnInit(e);

			// User
			user = DravaTor.C.User.Current;
		}

		//
		// Initialize Events
		//
		private void InitializeComponent()
		{
			// LoadEvent
			this.Load += new System.EventHandler(this.Page_Load);
		}

	}
}
