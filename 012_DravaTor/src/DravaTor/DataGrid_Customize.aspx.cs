/*
 * Lets a user set how the grid for a query (qid) or a history (hid) is shown: sort column and
 * direction, records per page, several option checkboxes, a title column, and two ordered column
 * lists. On the first request one connection fills every control with its choices and then
 * preselects the user's saved susers_vf row and saved column lists. View state is kept in the
 * session instead of the page. Save writes the settings row for the current user or, for
 * administrators, for every user, and rewrites the susers_vfc column rows in a transaction unless
 * they are unchanged. Each button then closes the window, refreshing the opener only outside demo
 * mode.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor
{
	public class DataGrid_Customize : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.CheckBox chbShowFooter;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.DropDownList ddlSortDirection;
		protected System.Web.UI.WebControls.DropDownList ddlSortColumn;
		protected System.Web.UI.WebControls.Label lblSortColumn;
		protected System.Web.UI.WebControls.CheckBox chbShowUpperToolbar;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.CheckBox chbUseFilterAtOnce;
		protected System.Web.UI.WebControls.CheckBox chbShowFilters;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.CheckBox chbBrowse;
		protected System.Web.UI.WebControls.DropDownList ddlTitle;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label lblRpp;
		protected System.Web.UI.WebControls.DropDownList ddlRpp;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btSaveToAllUsers;
		protected System.Web.UI.WebControls.Label lblColumns2;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.WebControls.Label lblColumns1;
		protected System.Web.UI.WebControls.Label lblOptions2;
		protected System.Web.UI.WebControls.Label lblOptions3;
		protected System.Web.UI.WebControls.Label lblOptions1;
		protected System.Web.UI.WebControls.Literal s1;
		protected System.Web.UI.WebControls.Literal s2;
		protected System.Web.UI.WebControls.Literal s3;
		protected System.Web.UI.WebControls.CheckBox chbShowToolTip;
		protected System.Web.UI.WebControls.Literal s1_;
		protected System.Web.UI.WebControls.Literal s2_;
		protected System.Web.UI.WebControls.Literal s3_;
		protected System.Web.UI.WebControls.CheckBox chbShowGrid;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected MultiListBox mlb1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected MultiListBox mlb2;

		#region Page Load

		/// <summary>
		/// Postbacks read view state back from the session slot that
		/// SavePageStateToPersistenceMedium fills, so they depend on the same session still holding
		/// it.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["ViewState_DataGrid_Customize"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["ViewState_DataGrid_Customize"] = viewState;
			// The form still carries a __VIEWSTATE field, but it is empty because the content
			// lives in the session.
			RegisterHiddenField("__VIEWSTATE", "");
		}

		private bool HistoryMode
		{
			get
			{
				return Parser.ToBool(Request.QueryString["HistoryMode"]);
			}
		}

		private int nQID
		{
			get
			{
				return Parser.ToInt32(Request.QueryString["qid"]);
			}
		}

		private int nHID
		{
			get
			{
				return Parser.ToInt32(Request.QueryString["hid"]);
			}
		}

		/// <summary>
		/// Returns the column ids of the saved grid column list, read from the query when qid is
		/// nonzero and otherwise from the history given by hid; Page_Load preselects mlb1 with it
		/// and Save compares it with the posted list.
		/// </summary>
		private string[] C1(DravaTor.C.User user, SqlConnection conn)
		{
			if (nQID != 0)
			{
				return Parser.ToArray(ColumnInfo2.GridColumns(new C.QueryBuilder(nQID, HistoryMode, conn), true, user, conn), "columnid");
			}
			else
			{
				return Parser.ToArray(ColumnInfo2.GridColumns_History(nHID, false, user, conn), "columnid");
			}
		}

		/// <summary>
		/// Same as C1 but for the detail column list, which Page_Load shows in mlb2 and Save
		/// compares with mlb2's posted selection.
		/// </summary>
		private string[] C2(DravaTor.C.User user, SqlConnection conn)
		{
			if (nQID != 0)
			{
				return Parser.ToArray(ColumnInfo2.DetailColumns(nQID, user, conn), "columnid");
			}
			else
			{
				return Parser.ToArray(ColumnInfo2.DetailColumns_History(nHID, user, conn), "columnid");
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// The form is shown and loaded only when qid or hid is given; with neither, no
				// database work is done and only the labels and script below run.
				Table1.Visible = nQID != 0 || nHID != 0;
				if (Table1.Visible)
				{
					SqlConnection conn = new SqlConnection(Conn.ConnectionString);
					conn.Open();

					DravaTor.C.User user = DravaTor.C.User.Current;

					chbShowFilters.Text = Dictionary.ShowFilters;
					chbUseFilterAtOnce.Text = Dictionary.UseFilterAtOnce;
					chbShowGrid.Text = Dictionary.ShowGrid;
					chbBrowse.Text = Dictionary.ShowDetails;
					chbShowToolTip.Text = Dictionary.ShowToolTip;
					chbShowUpperToolbar.Text = Dictionary.ShowUpperToolbar;
					chbShowFooter.Text = Dictionary.ShowFooter;
					btSave.Text = Dictionary.Save;
					Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

					// The assignment sits inside the condition, so the button is visible only to
					// administrators, and only they get its text and wait behaviour.
					if (btSaveToAllUsers.Visible = user.Administrator)
					{
						btSaveToAllUsers.Text = Dictionary.SaveToAll;
						Client.SetWaitButton(ToolbarTable, 0, btSaveToAllUsers, lblWait);
					}

					// Form Info
					FormInfo info = null;
					// infoo starts as the FormInfo for id 0 and is replaced by FormInfo2 only for
					// a query; its ID feeds mlb1's available list.
					FormInfo infoo = new FormInfo(0, conn);
					if (nQID != 0)
					{
						C.QueryBuilder q = new C.QueryBuilder(nQID, false, conn);
						info = q.FormInfo;
						infoo = q.FormInfo2;
						string sTitle = HttpUtility.HtmlEncode(Request.QueryString["title"]);
						lTitleText.Text = Dictionary.Get("Nastavení tabulky \"" + sTitle + "\"", "Customize table \"" + sTitle + "\"", "Tabelle \"" + sTitle + "\" anpassen", "Réglage de tableau \"" + sTitle + "\"");
					}
					// When both qid and hid are nonzero, the history's FormInfo and title
					// overwrite the query's.
					if (nHID != 0)
					{
						info = new FormInfo(nHID, conn);
						lTitleText.Text = Dictionary.Get("Nastavení historie \"" + info.Name + "\"", "Customize history \"" + info.Name + "\"", "Historie \"" + info.Name + "\" anpassen", "Réglage de l'histoire \"" + info.Name + "\"");
					}

					// ddls
					ColumnInfo2.ddl_Fill_Sorting(ddlSortColumn, info.ID, 0, HistoryMode || nHID != 0, conn);

					// ddlSortDirection
					ddlSortDirection.Items.Add(new ListItem(Dictionary.Ascending, "ASC"));
					ddlSortDirection.Items.Add(new ListItem(Dictionary.Descending, "DESC"));

					// ddlRpp
					ddlRpp.Items.Add("1");
					ddlRpp.Items.Add("5");
					// Together with the two items above this gives 1, 5, 10, 20 … 100, twelve
					// choices, with 10 preselected until a saved row overrides it.
					for (int i = 1; i <= 10; i++)
					{
						ddlRpp.Items.Add((i * 10).ToString());
					}
					DravaTor.C.Controls.ddl_SelectValue(ddlRpp, "10");

					//Title
					DravaTor.C.Controls.ddl_Fill(ddlTitle, "", ColumnInfo2.Get(info.ID, true, false, true, conn));
					// The "(ID)" entry with value 1 is offered only for a plain query; the blank
					// entry with value 0 is inserted afterwards at index 0, so it always comes
					// first.
					if (!HistoryMode && nHID == 0)
					{
						ddlTitle.Items.Insert(0, new ListItem("(ID)", "1"));
					}
					ddlTitle.Items.Insert(0, new ListItem("", "0"));

					// If the user has no saved row for this query or history, the defaults set
					// above stay selected.
					SqlDataReader r = new SqlCommand("SELECT * FROM [susers_vf] WHERE [user] = " + user.ID + " AND " + ColumnInfo2.VF_Condition(0, nQID, nHID), conn).ExecuteReader();
					if (r.Read())
					{
						DravaTor.C.Controls.ddl_SelectValue(ddlSortColumn, r["sortcolumn"].ToString());
						DravaTor.C.Controls.ddl_SelectValue(ddlSortDirection, r["sortdirection"].ToString());
						DravaTor.C.Controls.ddl_SelectValue(ddlRpp, r["recordsperpage"].ToString());
						chbShowFilters.Checked = Parser.ToBool(r["showfilters"]);
						chbUseFilterAtOnce.Checked = Parser.ToBool(r["usefilteratonce"]);
						chbShowGrid.Checked = Parser.ToBool(r["showgrid"]);
						chbBrowse.Checked = Parser.ToBool(r["browse"]);
						chbShowToolTip.Checked = Parser.ToBool(r["showtooltip"]);
						DravaTor.C.Controls.ddl_SelectValue(ddlTitle, r["titlecolumn"].ToString());
						chbShowUpperToolbar.Checked = Parser.ToBool(r["showuppertoolbar"]);
						chbShowFooter.Checked = Parser.ToBool(r["showfooter"]);
					}
					// The reader must be closed before the next commands run, because a
					// SqlConnection allows only one open reader unless multiple active result sets
					// are enabled.
					r.Close();

					//Multi-List-Boxes
					mlb1.Available = ColumnInfo2.Get(info.ID, infoo.ID, true, false, true, conn);
					if (!HistoryMode && nHID == 0)
					{
						mlb1.InsertInternalIDToAvailable();
					}
					mlb1.Width = 400;
					mlb1.Selected = C1(user, conn);

					mlb2.Available = ColumnInfo2.Get(info.ID, true, true, true, conn);
					if (!HistoryMode && nHID == 0)
					{
						mlb2.InsertInternalIDToAvailable();
					}
					// Only the detail list gets the space entry offered among its available
					// columns.
					mlb2.InsertSpaceToAvailable();
					mlb2.Width = 400;
					mlb2.Selected = C2(user, conn);
					
					conn.Close();
					conn.Dispose();
				}
			}

			// The lines from here run on every request; lTitleText keeps the title set on the
			// first request through view state, so the heading can be rebuilt on postbacks.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);

			lblSortColumn.Text = Dictionary.SortColumn;
			lblRpp.Text = "<nobr>" + Dictionary.RecordsPerPage;

			lblOptions1.Text = lblOptions2.Text = lblOptions3.Text = Dictionary.Options;
			lblColumns1.Text = lblColumns2.Text = Dictionary.Columns;

			C.Columns.Space.RegisterHTML(s1_, s2_, s3_);
			
			lblTitle.Text = Dictionary.Title;

			C.Columns.Space.RegisterHTML(s1, s2, s3);

			/*********************** JavaScript ******************************/
			lJavaScript.Text = Client.JavaScript("function jsOnLoad() { " + Table2.ClientID + ".rows(3).style.display = jsDisplay(document.forms[0]." + chbShowFilters.ClientID + ".checked); " + Client.ResizeTo_Script(Table1) + " } ");
			// The client script and this line apply the same rule: row 3 of Table2 is displayed
			// only while the ShowFilters box is checked, so the first render already matches the
			// checkbox.
			Table2.Rows[3].Style["display"] = DravaTor.C.Controls.Display(chbShowFilters.Checked);
			/*****************************************************************/
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// The four captions are paired by position with Table2 to Table5.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { Dictionary.General, Dictionary.Table, Dictionary.Details, Dictionary.Other }, new HtmlTable[] { Table2, Table3, Table4, Table5 }, null);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btSaveToAllUsers.Click += new System.EventHandler(this.btSaveToAllUsers_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		/// <summary>
		/// For each target user, finds that user's susers_vf row for this query or history, writes
		/// the form values through DataSaver, and rewrites the user's susers_vfc column rows. Each
		/// user is committed in a separate transaction. If a later user fails, users already
		/// committed keep the new settings, and the exception is rethrown after cleanup.
		/// </summary>
		private void Save(bool allUsers)
		{
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			DravaTor.C.User user = DravaTor.C.User.Current;

			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;

			// With allUsers every row of susers is a target; otherwise only the current user's id
			// is.
			DataTable dataTable = Sys.DT("SELECT [id] FROM [susers]" + (allUsers ? "" : " WHERE [id] = " + user.ID), conn);

			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				int nUserID = (int)dataTable.Rows[i]["id"];

				cmd.CommandText = "SELECT [id] FROM [susers_vf] WHERE [user] = " + nUserID + " AND " + ColumnInfo2.VF_Condition(0, nQID, nHID);
				// A result of 0 means no saved row exists yet; only in that case is
				// currentpageindex set to 0, and an existing row keeps its stored page index.
				int nVFID = Parser.ToInt32(cmd.ExecuteScalar());

				DataSaver ds = new DataSaver("susers_vf", nVFID, cmd);
				ds.Add("user", nUserID);
				ds.Add("query", nQID);
				ds.Add("history", nHID);
				if (nVFID == 0)
				{
					ds.Add("currentpageindex", 0);
				}
				ds.Add("sortcolumn", ddlSortColumn.SelectedValue);
				ds.Add("sortdirection", ddlSortDirection.SelectedValue);
				ds.Add("recordsperpage", Parser.ToInt32(ddlRpp.SelectedValue));
				// The flags are stored as the strings "True" or "False" that bool.ToString
				// produces, and Page_Load reads them back through Parser.ToBool.
				ds.Add("showfilters", chbShowFilters.Checked.ToString());
				ds.Add("usefilteratonce", chbUseFilterAtOnce.Checked.ToString());
				ds.Add("showgrid", chbShowGrid.Checked.ToString());
				ds.Add("browse", chbBrowse.Checked.ToString());
				ds.Add("showtooltip", chbShowToolTip.Checked.ToString());
				ds.Add("titlecolumn", ddlTitle.SelectedValue);
				ds.Add("showuppertoolbar", chbShowUpperToolbar.Checked.ToString());
				ds.Add("showfooter", chbShowFooter.Checked.ToString());

				string[] s1 = mlb1.Selected;
				string[] s2 = mlb2.Selected;
				// The saved lists come from C1 and C2 for the current user, so the comparison is
				// made only for that user. Every other target always gets the lists rewritten. For
				// example, a saved "a;b" and a posted "a;b" give identical = true, and the column
				// rows stay as they are.
				bool identical = nUserID == user.ID && string.Join(";", C1(user, conn)) == string.Join(";", s1) && string.Join(";", C2(user, conn)) == string.Join(";", s2);

				SqlTransaction tr = conn.BeginTransaction();
				cmd.Transaction = tr;

				try
				{
					ds.Execute();

					if (!identical)
					{
						cmd.CommandText = "DELETE FROM [susers_vfc] WHERE [user] = " + nUserID + " AND " + ColumnInfo2.VFC_Condition(nQID, nHID);
						cmd.ExecuteNonQuery();
						for (int j = 0; j < s1.Length; j++)
						{
							// sortid numbers the entries from 1 in the order they were selected;
							// type 1 marks grid columns and type 2 detail columns; the column id
							// travels as the @column parameter.
							cmd.CommandText = "INSERT INTO [susers_vfc] ([user], [query], [history], [sortid], [type], [column]) VALUES (" + nUserID + ", " + nQID + ", " + nHID + ", " + (j + 1) + ", 1, @column)";
							cmd.Parameters.Clear();
							cmd.Parameters.Add(new SqlParameter("@column", s1[j]));
							cmd.ExecuteNonQuery();
						}
						for (int j = 0; j < s2.Length; j++)
						{
							cmd.CommandText = "INSERT INTO [susers_vfc] ([user], [query], [history], [sortid], [type], [column]) VALUES (" + nUserID + ", " + nQID + ", " + nHID + ", " + (j + 1) + ", 2, @column)";
							cmd.Parameters.Clear();
							cmd.Parameters.Add(new SqlParameter("@column", s2[j]));
							cmd.ExecuteNonQuery();
						}
						// Clearing the parameters leaves no @column on the shared command for the
						// statements that follow for later users.
						cmd.Parameters.Clear();
					}

					tr.Commit();
				}
				catch (Exception error)
				{
					// Rolls back only the current user's changes and closes the connection before
					// rethrowing, so the code after the loop never runs.
					tr.Rollback();

					cmd.Dispose();
					conn.Close();
					conn.Dispose();

					throw error;
				}
			}

			cmd.Dispose();
			conn.Close();
			conn.Dispose();

			if (allUsers)
			{
				// Runs only after every user has been committed and the connection has been
				// closed.
				new ColumnInfo2().RebuildRights();
			}
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// In demo mode nothing is saved and the opener is not refreshed, but the window still
			// closes.
			if (!Sys.WebDemo)
			{
				Save(false);
				Client.RefreshOpener(null);
			}

			Client.CloseWindow();
		}

		private void btSaveToAllUsers_Click(object sender, System.EventArgs e)
		{
			if (!Sys.WebDemo)
			{
				Save(true);
				Client.RefreshOpener(null);
			}

			Client.CloseWindow();
		}
	}
}
