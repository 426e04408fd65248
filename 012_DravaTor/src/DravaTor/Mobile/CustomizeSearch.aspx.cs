/*
 * A mobile page that lets the current user choose which grid columns take part in search. On first
 * load it binds a selection list to the column table from ColumnInfo2.GridColumns for the current
 * mobile query, ticking each item from its row's search flag. The command button writes each
 * item's selected state back to susers_vfc and then redirects to Search.aspx.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.MobileControls;
using DravaTor.C;

namespace DravaTor.Mobile
{
	public class CustomizeSearch : MobilePage
	{
		protected SelectionList list;
		protected Command bt;
		protected Form form;
	
		private void Page_Load(object sender, EventArgs e)
		{		
			// Loading only on the first request keeps the user's ticks on postback instead of
			// resetting them from the database.
			if (!Page.IsPostBack)
			{
				SqlConnection conn = new SqlConnection(Conn.ConnectionString);
				conn.Open();

				C.QueryBuilder qb = new C.QueryBuilder(DravaTor.C.Mobile.Query, false, conn);
				DataTable dt = ColumnInfo2.GridColumns(qb, true, DravaTor.C.User.Current, conn);
			
				list.DataSource = dt;
				list.DataBind();

				// This relies on DataBind creating one item per row in row order, so item i
				// matches row i.
				for (int i = 0; i < dt.Rows.Count; i++)
					list.Items[i].Selected = Parser.ToBool(dt.Rows[i]["search"]);

				conn.Close(); conn.Dispose();
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void bt_Click(object sender, System.EventArgs e)
		{
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			for (int i = 0; i < list.Items.Count; i++)
			{
				// Each item's value is used as the row key for susers_vfc; all savers share one
				// command and one connection.
				DataSaver ds = new DataSaver("susers_vfc", Parser.ToInt32(list.Items[i].Value), cmd);
				ds.Add("search", list.Items[i].Selected.ToString());
				ds.Execute();
			}
			cmd.Dispose();

			// After saving, the redirect passes the mobile base, view page, search and query
			// values back to the search page.
			conn.Close(); conn.Dispose();

			((MobilePage)this.Page).RedirectToMobilePage("Search.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "&se=" 
				+ DravaTor.C.Mobile.Search + "&q=" + DravaTor.C.Mobile.Query);
		}
	}
}
