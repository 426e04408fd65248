/*
 * Lets a user edit how a grid is shown for a saved query (QS.QID) or a history (QS.HID): sort
 * column and direction, records per page, display flags, the title column and the ordered view and
 * detail column lists. The first request fills the controls through C.QueryBuilder and
 * C.ColumnInfo and preselects the user's stored row from susers_vf; later requests only refresh
 * captions and script. Both save buttons go through Save, which writes a susers_vf row per user
 * and rewrites that user's susers_vfc column rows, then the opener is refreshed and the window
 * closed. Administrators can apply the same settings to the users and groups picked in mlbu.
 */
namespace DravaTor
{
	using System;
	using System.Collections;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;
	using DravaTor.C;
	
	public partial class DataGrid_Customise : System.Web.UI.Page
	{
		#region private, protected

		protected System.Web.UI.WebControls.CheckBox chbShowFooter;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lRefreshFilter;
		protected System.Web.UI.WebControls.DropDownList ddlSortDirection;
		protected System.Web.UI.WebControls.DropDownList ddlSortColumn;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblSortColumn;
		protected System.Web.UI.WebControls.CheckBox chbShowUpperToolbar;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.CheckBox chbRefreshFilter;
		protected System.Web.UI.WebControls.CheckBox chbShowFilters;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.CheckBox chbShowDetails;
		protected System.Web.UI.WebControls.DropDownList ddlTitle;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblTitle;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRpp;
		protected System.Web.UI.WebControls.DropDownList ddlRpp;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btSave2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns2;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
		protected System.Web.UI.WebControls.CheckBox chbShowToolTip;
		protected System.Web.UI.WebControls.CheckBox chbShowGrid;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected MultiListBox mlb1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblUsers;
		protected System.Web.UI.HtmlControls.HtmlTable Table6;
		protected MultiListBox mlb2;
		protected System.Web.UI.HtmlControls.HtmlTable TableButtons;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvSortDirection;
		protected MultiListBox mlbu;

		DravaTor.C.User user;

		#endregion

		#region vs

		/// <summary>
		/// View state is kept in the session under this key rather than in the page; both save
		/// handlers pass the same key to C.Client.Close.
		/// </summary>
		private const string vsname = "VSDGC";
		protected override object LoadPageStateFromPersistenceMedium() { return Session[vsname]; }
		protected override void SavePageStateToPersistenceMedium(object viewState) { Session[vsname] = viewState; }

		#endregion

		/// <summary>
		/// Read from the query string on every access, not cached.
		/// </summary>
		bool HistoryMode
		{
			get { return Parser.ToBool(Request.QueryString["HistoryMode"]); }
		}
	
		/// <summary>
		/// Columns of list 1, the view list: the query's columns when qb.ID is set, otherwise the
		/// history's columns. Page_Load uses the result to preselect mlb1, and Save compares it
		/// with the new selection.
		/// </summary>
		private System.Data.DataTable C1(C.QueryBuilder qb, DbConnection conn)
		{
			if (qb.ID != 0)
				return C.ColumnInfo.Columns(qb, 1, false, false, false, user, conn);
			else
				return C.ColumnInfo.HistoryColumns(C.QS.HID, false, user, conn);
		}

		/// <summary>
		/// Same as C1 for list 2, the detail list, feeding mlb2 and the comparison in Save.
		/// </summary>
		private System.Data.DataTable C2(C.QueryBuilder qb, DbConnection conn)
		{
			if (qb.ID != 0)
				return C.ColumnInfo.Columns(qb, 2, false, false, true, user, conn);
			else
				return C.ColumnInfo.HistoryColumns_Detail(C.QS.HID, false, user, conn);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			#region !Page.IsPostBack

			if (!Page.IsPostBack)
			{
				#region Table1 visibility

				// With neither a query id nor a history id the main table is hidden and nothing is
				// loaded.
				Table1.Visible = C.QS.QID != 0 || C.QS.HID != 0;
				bool CanUse = Table1.Visible;

				#endregion

				if (CanUse)
				{
					#region Connect

					// One connection serves all the loading below and is closed at the end of this
					// block.
					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();
				
					C.QueryBuilder qb = new C.QueryBuilder(C.QS.QID, HistoryMode, null, user, conn, false);
				
					#endregion

					#region Captions

					chbShowFilters.Text = user.Dictionary[886];
					chbRefreshFilter.Text = user.Dictionary[774];
					chbShowGrid.Text = user.Dictionary[887];
					chbShowDetails.Text = user.Dictionary[883];
					chbShowToolTip.Text = user.Dictionary[903];
					chbShowUpperToolbar.Text = user.Dictionary[904];
					chbShowFooter.Text = user.Dictionary[900];
				
					btSave.Text = user.Dictionary[819];
					C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
					
					// Assigns and tests in one step; the non-short-circuit | still evaluates both
					// rights flags. Only administrators get the second save button and the filled
					// user list.
					if (btSave2.Visible = user.AdministratorRights | user.LikeAdministrator)
					{
						btSave2.Text = user.Dictionary[828];
						C.Client.SetWaitButton(ToolbarTable, 0, btSave2, lblWait, user);

						C.Rights.FillGroupsUsers(mlbu, conn);
					}

					#endregion

					C.FormInfo formInfo = null;
				
					#region Customised view
					
					if (qb.ID != 0)
					{
						formInfo = qb.FormInfo;
						lTitleText.Text = string.Format(user.Dictionary[223], Server.HtmlEncode(Request.QueryString["title"]));
					}

					#endregion
					#region History
					
					// Runs after the query branch, so when both ids are set the history's form and
					// title win.
					if (C.QS.HID != 0)
					{
						formInfo = new C.FormInfo(C.QS.HID, conn);
						lTitleText.Text = string.Format(user.Dictionary[217], user.Translate(formInfo.Name));
					}

					#endregion
				
					#region Lists

					// History columns are offered when HistoryMode is on or a history id is given.
					C.QueryBuilder.FillColumn(ddlSortColumn, null, formInfo.ID, 0, qb.Joins, false, true, HistoryMode | C.QS.HID != 0, false, C.QueryBuilder.ColumnType.Sort, false, user, conn);
					C.QueryBuilder.FillDirection(ddlSortDirection, user);
					C.QueryBuilder.FillRpp(ddlRpp, 10);
					C.QueryBuilder.FillColumn(ddlTitle, null, formInfo.ID, 0, qb.Joins, false, true, HistoryMode | C.QS.HID != 0, false, C.QueryBuilder.ColumnType.Title, false, user, conn);

					#endregion

					#region Get from database

					// Reads the current user's stored row for this query or history; with no row
					// the controls keep the defaults set by the Fill calls above.
					DbCommand comm = new DbCommand(
						"SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND " + (C.QS.HID != 0 ? "history = " + C.QS.HID : "query = " + qb.ID),
						conn);
					DbDataReader reader = comm.ExecuteReader();
					if (reader.Read())
					{
						C.Controls.ddl_SelectValue(ddlSortColumn, reader["sortcolumn"].ToString());
						C.Controls.ddl_SelectValue(ddlSortDirection, reader["sortdirection"].ToString());
						C.Controls.ddl_SelectValue(ddlRpp, reader["recordsperpage"].ToString());
						chbShowFilters.Checked = Parser.ToBool(reader["showfilters"]);
						chbRefreshFilter.Checked = Parser.ToBool(reader["usefilteratonce"]);
						chbShowGrid.Checked = Parser.ToBool(reader["showgrid"]);
						chbShowDetails.Checked = Parser.ToBool(reader["showdetails"]);
						chbShowToolTip.Checked = Parser.ToBool(reader["showtooltip"]);
						C.Controls.ddl_SelectValue(ddlTitle, reader["titlecolumn"].ToString());
						chbShowUpperToolbar.Checked = Parser.ToBool(reader["showuppertoolbar"]);
						chbShowFooter.Checked = Parser.ToBool(reader["showfooter"]);
					}
					reader.Close();
					comm.Dispose();

					#endregion
				
					#region Data tables

						// Left tables hold the available columns and right tables the columns
						// already chosen; lists 1 and 2 differ only in the boolean flags passed.
						System.Data.DataTable dt_left1 = qb.ID != 0 ?
							C.ColumnInfo.Get(qb, false, true, user, conn) :
							C.ColumnInfo.Get(formInfo.ID, true, false, true, user, conn);
						System.Data.DataTable dt_right1 = C1(qb, conn);
						System.Data.DataTable dt_left2 = qb.ID != 0 ?
							C.ColumnInfo.Get(qb, true, true, user, conn) :
							C.ColumnInfo.Get(formInfo.ID, true, true, true, user, conn);
						System.Data.DataTable dt_right2 = C2(qb, conn);
							
						mlb1.SetAvailable(dt_left1);

						// The internal ID column is offered only outside history views; mlb2 also
						// gets a space entry that mlb1 does not.
						if (!HistoryMode && C.QS.HID == 0)
							mlb1.InsertInternalIDToAvailable();
						
						mlb1.SelectValue(dt_right1, "columnid");
						mlb2.SetAvailable(dt_left2);

						if (!HistoryMode && C.QS.HID == 0)
							mlb2.InsertInternalIDToAvailable();
						
						mlb2.InsertSpaceToAvailable();
						mlb2.SelectValue(dt_right2, "columnid");

					#endregion

					qb.Dispose();
					qb = null;

					dt_left1.Dispose(); dt_left1 = null; dt_right1.Dispose(); dt_right1 = null;
					dt_left2.Dispose(); dt_left2 = null; dt_right2.Dispose(); dt_right2 = null;
				
					#region Disconnect

					conn.Close();
					conn.Dispose();

					#endregion
				}
			}

			#endregion

			// Runs on every request; lTitleText keeps the title set on the first request through
			// view state.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);
		
			C.Controls.Fill(lblSortColumn, user.Dictionary[708], ddlSortColumn);
			C.Controls.Fill(lblRpp, user.Dictionary[767], ddlRpp);
			C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
			C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
			C.Controls.Fill(lblOptions3, user.Dictionary[705], null);
			lRefreshFilter.Text = user.Dictionary[775];
			C.Controls.Fill(lblColumns1, user.Dictionary[155], mlb1);
			C.Controls.Fill(lblColumns2, user.Dictionary[155], mlb2);
			C.Controls.Fill(lblTitle, user.Dictionary[983], ddlTitle);
			C.Controls.Fill(lblUsers, user.Dictionary[828], mlbu);

			#region JavaScript

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			C.Client.Images(sb, true, false, null, false, user);
			// lo marks the document ready, shows row 3 of Table2 only while the filters box is
			// checked, then resizes Table1.
			sb.Append("function lo() { docready = true; ");
			sb.Append(C.Client.ID(Table2));
			sb.Append(".rows[3].style.display = jsDisplay(");
			sb.Append(C.Client.ID(chbShowFilters));
			sb.Append(".checked); ");
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			
			lJavaScript.Text = sb.ToString();
			
			#endregion

			// Sets the same row display on the server so the page first renders in the state the
			// script would produce.
			C.Controls.SetDisplay(Table2.Rows[3].Style, chbShowFilters.Checked);

			DomLib.Setup(Page);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;

			// With customization denied, tables 3 to 5 are hidden, matching Save, which then
			// writes only the basic settings.
			Table3.Visible = Table4.Visible = Table5.Visible = !C.QS.DenyCustomization;
			Table6.Visible = user.AdministratorRights | user.LikeAdministrator;

			// The five captions pair in order with Table2 through Table6.
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {
				user.Dictionary[385], user.Dictionary[1042], user.Dictionary[283], user.Dictionary[711], user.Dictionary[828]
				}, new HtmlTable[] {Table2, Table3, Table4, Table5, Table6}, TableButtons);
		}
		
		private void InitializeComponent()
			{ this.btSave2.Click += new System.EventHandler(this.btSave2_Click); this.btSave.Click += new System.EventHandler(this.btSave_Click); this.Load += new System.EventHandler(this.Page_Load); }

		/// <summary>
		/// Writes the page's settings for each user id in items, sharing one connection, command
		/// and C.QueryBuilder. For each id it looks up the existing susers_vf row, saves it through
		/// DataSaver and, unless skipped, replaces that user's susers_vfc rows with the current
		/// mlb1 and mlb2 selections. With rebuildRights, items is first passed through
		/// C.Rights.SeparateUsers and C.ColumnInfo2.RebuildRights runs after the loop.
		/// </summary>
		private void Save(ArrayList items, bool rebuildRights)
		{
			bool denyCustomization = C.QS.DenyCustomization;

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			if (rebuildRights)
			{
				items = C.Rights.SeparateUsers(items, conn);
			}

			DbCommand comm = new DbCommand(conn);
			C.QueryBuilder qb = new C.QueryBuilder(C.QS.QID, HistoryMode, null, user, conn, false);
			
			for (int i = 0; i < items.Count; i++)
			{
				int SUID_Actual = (int) items[i];
				
				// A zero id is skipped and writes nothing.
				if (SUID_Actual == 0)
					continue;

				#region Get concrete "SUID"

				comm.CommandText = "SELECT id FROM susers_vf WHERE userid = " + SUID_Actual + " AND " + (C.QS.HID != 0 ? "history = " + C.QS.HID : "query = " + qb.ID);
				// An SUID of 0 is treated as no stored row, and only then is currentpageindex set
				// to 0.
				int SUID = comm.ExecuteScalar2();

				#endregion
				
				DataSaver ds = new DataSaver("susers_vf", SUID, comm);
				ds.Add("userid", SUID_Actual);
				ds.Add("query", qb.ID);
				ds.Add("history", C.QS.HID);
				if (SUID == 0) ds.Add("currentpageindex", 0);
				ds.Add("sortcolumn", ddlSortColumn.SelectedValue);
				ds.Add("sortdirection", ddlSortDirection.SelectedValue);
				ds.Add("recordsperpage", Parser.ToInt32(ddlRpp.SelectedValue));
				ds.Add("showfilters", chbShowFilters.Checked.ToString());
				ds.Add("usefilteratonce", chbRefreshFilter.Checked.ToString());
				ds.Add("showgrid", chbShowGrid.Checked.ToString());

				// With customization denied only the fields above are saved, leaving the detail
				// flags, title column and column lists as stored.
				if (denyCustomization)
				{
					ds.Execute();
					continue;
				}

				ds.Add("showdetails", chbShowDetails.Checked.ToString());
				ds.Add("showtooltip", chbShowToolTip.Checked.ToString());
				ds.Add("titlecolumn", ddlTitle.SelectedValue);
				ds.Add("showuppertoolbar", chbShowUpperToolbar.Checked.ToString());
				ds.Add("showfooter", chbShowFooter.Checked.ToString());

				ArrayList view = mlb1.Selected;
				ArrayList detail = mlb2.Selected;

				#region Get possible rights
		
				// True only when saving for the current user and both new selections give the same
				// Ids as the stored columns, compared with ==; then the susers_vf row is still
				// saved but the column rows are left alone. For any other user the column rows are
				// rewritten.
				bool different = SUID_Actual == user.ID && 
					C.Rights.Ids(C1(qb, conn), "columnid") == C.Rights.Ids(view) &&
					C.Rights.Ids(C2(qb, conn), "columnid") == C.Rights.Ids(detail);
				#endregion
				
				try
				{
					ds.Execute();

					if (different)
						continue;
				
					// Column rows are deleted and reinserted in selection order with sortid
					// starting at 1; type 1 rows come from mlb1 and set search to 'True', type 2
					// rows come from mlb2 and leave search unset.
					comm.CommandText = "DELETE FROM susers_vfc WHERE userid = " + SUID_Actual + " AND " + (C.QS.HID != 0 ? "history = " + C.QS.HID : "query = " + qb.ID);
					comm.ExecuteNonQuery();

					for (int j = 0; j < view.Count; j ++)
					{
						comm.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" +
							SUID_Actual + ", " + qb.ID + ", " + C.QS.HID + ", " + (j + 1) + ", 1, " + Parser.ToInt32(view[j]) + ", 'True')";
						comm.ExecuteNonQuery();
					}

					for (int j = 0; j < detail.Count; j ++)
					{
						comm.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid) VALUES (" +
							SUID_Actual + ", " + qb.ID + ", " + C.QS.HID + ", " + (j + 1) + ", 2, " + Parser.ToInt32(detail[j]) + ")";
						comm.ExecuteNonQuery();
					}
				}
				catch (Exception e)
				{
					// Any exception from these writes is handed to comm.ThrowException together
					// with the connection.
					comm.ThrowException(e, conn);
				}
			} // for i

			comm.Dispose();

			// Runs once after all users are written, only on the administrator path.
			if (rebuildRights) new C.ColumnInfo2().RebuildRights();

			qb.Dispose();
			qb = null;

			conn.Close();
			conn.Dispose();
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// In demo mode nothing is saved, but the window still closes.
			if (!C.Sys.Demo)
			{
				ArrayList selected = new ArrayList();
				// Saves only for the current user and without rebuilding rights.
				selected.Add(user.ID);
				Save(selected, false);
				C.Client.RefreshOpener(Response, null);
			}
			C.Client.Close(Response, vsname);
		}

		private void btSave2_Click(object sender, System.EventArgs e)
		{
			if (!C.Sys.Demo)
			{
				// Applies the settings to each id selected in mlbu, then rebuilds rights.
				Save(mlbu.Selected, true);
				C.Client.RefreshOpener(Response, null);
			}
			C.Client.Close(Response, vsname);
		}
	}
}
