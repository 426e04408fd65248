/*
 * Lets a mobile user choose which columns of the current mobile query are searchable. The first
 * load binds the column list and ticks the columns whose "search" flag is set. The command button
 * writes each item's selection back and returns to the search page with the current parameters.
 */
using System;
using System.Data;
using DravaTor.C;

namespace DravaTor.Mobile
{
	public class CustomiseSearch : System.Web.UI.MobileControls.MobilePage
	{
		protected System.Web.UI.MobileControls.SelectionList list;
		protected System.Web.UI.MobileControls.Command bt;
		protected System.Web.UI.MobileControls.Form form;
		
		private User user;

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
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

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				form.Title = user.Dictionary[843];

				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				C.QueryBuilder Query = new C.QueryBuilder(DravaTor.C.Mobile.Query, user, conn);
				DataTable tb = ColumnInfo.Columns(Query, 1, true, false, false, user, conn);

				list.DataSource = tb;
				list.DataBind();

				// Items are bound from tb, so item i corresponds to row i.
				for (int i = 0; i < tb.Rows.Count; i++)
					list.Items[i].Selected = Parser.ToBool(tb.Rows[i]["search"]);

				Query.Dispose();
				Query = null;
				tb.Dispose();
				tb = null;
				conn.Close();
				conn.Dispose();
				bt.Text = user.Dictionary[819];
			}
		}

		private void bt_Click(object sender, System.EventArgs e)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			DbCommand cmd = new DbCommand(conn);

			for (int i = 0; i < list.Items.Count; i++)
			{
				// Each item's value is the record id in susers_vfc. Its "search" field receives
				// the selection as the text of Selected.ToString(), one DataSaver per item.
				DataSaver ds = new DataSaver("susers_vfc", Parser.ToInt32(list.Items[i].Value), cmd);
				ds.Add("search", list.Items[i].Selected.ToString());
				ds.Execute();
			}

			cmd.Dispose();
			conn.Close();
			conn.Dispose();

			RedirectToMobilePage("Search.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "&se=" + DravaTor.C.Mobile.Search + "&q=" + DravaTor.C.Mobile.Query);
		}
	}
}
