/*
 * Renders a grid of aggregated query results, one row per key value, with an optional date range
 * filter. InitControl must run first: it stores the query id, sets up the toolbar and date
 * pickers, and loads or creates the current user's settings row in susers_vf. FillControl then
 * writes the sort and date settings back to that row on postback. It builds the grid's columns and
 * rows from the query builder and puts the grid's HTML into a literal. The reload button and the
 * grid's link button both call FillControl with no connection, so it opens and closes its own.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using DravaTor.C;

	public abstract class DataGrid2 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblTo;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.HtmlControls.HtmlTable TableDateCondition;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
		protected System.Web.UI.WebControls.Label ExtendedSearch;
		protected System.Web.UI.WebControls.ImageButton ibReload;
		protected System.Web.UI.WebControls.HyperLink hlExcel;
		protected System.Web.UI.WebControls.HyperLink hlExport;
		protected System.Web.UI.WebControls.HyperLink hlOutlook;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Values are kept in Table1's attributes, which HtmlControl holds in view state, so they
		/// survive postbacks without InitControl running again.
		/// </summary>
		public int Query { get { return Parser.ToInt32(Table1.Attributes["Query"]); } set { Table1.Attributes["Query"]= value.ToString(); } }
		public string Title { get { return lblTitle.Text; } set { lblTitle.Text= value; } }
		/// <summary>
		/// A width of 0 is ignored and leaves the table's width unchanged.
		/// </summary>
		public int Width { set { if(value != 0) Table1.Width= value.ToString(); } }
		/// <summary>
		/// Id of this user's settings row in susers_vf for the current query, set by InitControl.
		/// </summary>
		private int Users_vf_ID { get { return Parser.ToInt32(Table1.Attributes["Users_vf_ID"]); } set { Table1.Attributes["Users_vf_ID"]= value.ToString(); } }

		public bool ShowGrid { get { return Parser.ToBool(Table1.Attributes["ShowGrid"]); } set { Table1.Attributes["ShowGrid"]= value.ToString(); } }
		public bool ShowFooter { get { return Parser.ToBool(Table1.Attributes["ShowFooter"]); } set { Table1.Attributes["ShowFooter"]= value.ToString(); } }

		public void InitControl(C.QueryBuilder2 qb, SqlConnection conn)
		{
			Query= qb.ID;
			
			Client.InitMenuTable(MenuTable, null);
			ibReload.ToolTip= Dictionary.ReloadTable;
			hlExport.ToolTip= Dictionary.ExportData + "...";
			hlExport.Visible= hlExcel.Visible= hlOutlook.Visible= false;

			// The date range inputs are shown only when the query has a date column, meaning its
			// ID is nonzero.
			TableDateCondition.Visible= qb.DateColumnInfo.ID != 0;
			if(TableDateCondition.Visible)
			{
				lblFrom.Text= Dictionary.From + ":";
				lblTo.Text= Dictionary.To + ":";
				
				Date1.Time= Date2.Time= false;
				Date1.SetDay(1);
				// Changing either date clicks the reload button on the client, so the grid
				// refreshes right away.
				Date1.OnChange= Date2.OnChange= "document.all." + ibReload.ClientID + ".click();";
				// If the default date fails to parse, the exception is swallowed and Date1 keeps
				// its value.
				try { Date1.Date= Parser.ToDateTime(qb.DefaultDate); } catch {};
			}
			SqlCommand Cmd= new SqlCommand("SELECT * FROM [susers_vf] WHERE [user] = " + User.Current.ID + " AND [query] = " + qb.ID, conn);
			SqlDataReader dr= Cmd.ExecuteReader();
			if(dr.Read())
			{
				Users_vf_ID= (int)dr["id"];
				// Saved sort and dates are restored only when both dates are non-null.
				if(dr["fromdate"] != DBNull.Value && dr["todate"] != DBNull.Value)
				{
					HtmlGrid1.SortColumn= Parser.ToInt32(dr["sortcolumn"]);
					HtmlGrid1.SortDirection= dr["sortdirection"].ToString();
					Date1.Date= (DateTime)dr["fromdate"];
					Date2.Date= (DateTime)dr["todate"];
				}
				dr.Close();
			}
			else
			{
				// The reader is closed before Cmd is reused by DataSaver to insert the new
				// settings row.
				dr.Close();

				DataSaver ds= new DataSaver("susers_vf", 0, Cmd);
				ds.Add("user", User.Current.ID);
				ds.Add("query", qb.ID);
				// Execute's return value becomes the id of the newly inserted row.
				Users_vf_ID= ds.Execute();
			}
		}
		public void FillControl(SqlConnection conn)
		{
			// When no connection is passed, one is opened here and closed at the end.
			bool bInnerConnection= conn == null;
			if(bInnerConnection)
			{
				conn= new SqlConnection(Conn.ConnectionString);
				conn.Open();
			}
			SqlCommand cmd= new SqlCommand();
			cmd.Connection= conn;

			if(Page.IsPostBack)
			{
				// On postback, the current sort and dates are saved before the grid is rebuilt.
				DataSaver ds= new DataSaver("susers_vf", Users_vf_ID, cmd);
				ds.Add("sortcolumn", HtmlGrid1.SortColumn);
				ds.Add("sortdirection", HtmlGrid1.SortDirection);
				ds.Add("fromdate", Date1.Date);
				ds.Add("todate", Date2.Date);
				ds.Execute();
			}

			C.QueryBuilder2 qb= new C.QueryBuilder2(Query, conn);
			DataTable dtQueryColumns= qb.KeyColumns();
			DataTable dtKeyData= qb.KeyData(Date1.Date, Date2.Date, conn);
			DataTable dtData;
			// If the query fails, an empty table is used, so every aggregate below falls into the
			// catch and becomes 0.
			try { dtData= Sys.DT(qb.GetQuery(Date1.Date, Date2.Date), conn); } catch { dtData= new DataTable(); }
			dtData.TableName= qb.FormInfo.DbName;
			System.Data.DataView dvData= new DataView(dtData);

			HtmlGrid1.AddColumn(qb.KeyColumnName1, qb.KeyColumnInfo1.DbType, qb.KeyColumnAlignment1, 
				qb.KeyColumnInfo1.Type == "TextBox" && qb.KeyColumnInfo1.Validation== "Time",
				qb.KeyColumnInfo1.DayPrefix);
			for(int i= 0; i < qb.Headers.Rows.Count; i ++)
			{
				HtmlGrid1.AddHeader(qb.Headers.Rows[i]["header"].ToString());
			}
			for(int j= 0; j < dtQueryColumns.Rows.Count; j ++)
			{
				// Every query column is added as Double. The time flag is set when the column is a
				// TextBox with Time validation.
				HtmlGrid1.AddColumn(dtQueryColumns.Rows[j]["name"].ToString(), "Double", Parser.ToInt32(dtQueryColumns.Rows[j]["alignment"]),
					dtQueryColumns.Rows[j]["type_"].ToString() == "TextBox" && dtQueryColumns.Rows[j]["validation_"].ToString() == "Time",
					false);
			}
			for(int k= 0; k < dtKeyData.Rows.Count; k ++)
			{
				// For 3 key rows and 2 query columns, the grid gets 3 rows of 3 cells: the key
				// plus two aggregates. Each aggregate is filtered by the key and by that column's
				// own conditions.
				string sKeyFilter= qb.KeyFilter(dtKeyData.Rows[k][0], true);

				DataRow dr1= HtmlGrid1.NewRow();
				dr1[0]= dtKeyData.Rows[k][0];
				for(int i= 0; i < dtQueryColumns.Rows.Count; i ++)
				{
					try
					{
						dvData.RowFilter= sKeyFilter + new C.QueryBuilder(qb.FormInfo.DbName, new SerializableDataTable(dtQueryColumns.Rows[i]["conditions"].ToString()).DataTable, conn).GetCondition(true, conn);
						dr1[1 + i]= C.QueryBuilder2.AggregateData(dvData, dtQueryColumns.Rows[i], true);
					}
					catch
					{
						dr1[1 + i]= 0;
					}
				}
				HtmlGrid1.AddRow(dr1);
			}

			//>FOOTER
			if(ShowFooter)
			{
				DataRow drFooter= HtmlGrid1.NewRow();
                for(int j= 0; j < dtQueryColumns.Rows.Count; j ++)
				{
					// Footer cells are offset by 1 to skip the key column, which stays empty.
					drFooter[1 + j]= C.QueryBuilder2.AggregateDataForFooter(HtmlGrid1.View, 1 + j, dtQueryColumns.Rows[j]);
				}
				HtmlGrid1.Footer= drFooter;
			}
			//<FOOTER

			if(qb.KeyColumnInfo1.ID == 0) HtmlGrid1.RemoveColumn(0);

			l.Text = HtmlGrid1.ToString(ShowGrid, ShowFooter);
			// An empty render shows the no-entries text instead.
			if(l.Text == "")
			{
				l.Text= "<nobr>" + Dictionary.NoEntries;
				Table1.Rows[1].Cells[0].Attributes["class"]= "Grid_AlternatingLineTD";
			}
			else Table1.Rows[1].Cells[0].Attributes["class"]= "";

			// Shows the key row count on both sides, e.g. "5 / 5".
			this.lblCount.Text = dtKeyData.Rows.Count.ToString() + " / " +  dtKeyData.Rows.Count;

			cmd.Dispose();
			// A caller's connection is left open. Only one opened here is closed.
			if(bInnerConnection) { conn.Close(); conn.Dispose(); }
		}
		//<NotEditable>
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// A click on the grid's link button rebuilds the grid, just like the reload button.
			HtmlGrid1.lbt.Click += new EventHandler(lbt_Click);
		}
		private void InitializeComponent()
		{    
			this.ibReload.Click += new System.Web.UI.ImageClickEventHandler(this.ibReload_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		//</NotEditable>
		private void ibReload_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			FillControl(null);
		}
		protected System.Web.UI.WebControls.Label lblCount;
		protected HtmlGrid HtmlGrid1;
		private void lbt_Click(object sender, System.EventArgs e)
		{
			FillControl(null);
		}
		protected _Date Date1;
		protected System.Web.UI.WebControls.Literal l;
		protected _Date Date2;
	}
}
