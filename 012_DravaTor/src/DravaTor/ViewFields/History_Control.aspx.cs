/*
 * An administrator-only ASP.NET editor page for one History view field. It edits the field's name,
 * width, query, display options, grid and detail column lists, rights and location. On the first
 * request it fills every control from the stored field and then calls LoadColumns for the stored
 * query. Clicking the QueryBuilder's button calls LoadColumns again, so the column lists follow
 * the chosen query. Save writes the field and, in the same transaction, replaces the query's
 * default columns and the current user's columns and options for that query. Client script and
 * server code together keep the filter-refresh row matched to the Show filters check box.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using System.Data;

using DravaTor;
using DravaTor.C;

using DravaTor.C.ViewFields;
using History = DravaTor.C.ViewFields.History;

namespace DravaTor.ViewFields
{
	public class History_Control : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.WebControls.RangeValidator rvWidth;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tbWidth;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblQuery;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvQuery;
		protected System.Web.UI.WebControls.RangeValidator rvQuery;
		protected DravaTor.QueryBuilder QueryBuilder1;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected DravaTor.MultiListBox Rights1;
		protected DravaTor.MultiListBox DetailColumns;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
		protected System.Web.UI.WebControls.CheckBox chbShowFilters;
		protected System.Web.UI.WebControls.CheckBox chbRefreshFilter;
		protected System.Web.UI.WebControls.CheckBox chbShowGrid;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected System.Web.UI.WebControls.CheckBox chbShowToolTip;
		protected System.Web.UI.HtmlControls.HtmlTable Table6;
		protected System.Web.UI.WebControls.CheckBox chbShowFooter;
		protected System.Web.UI.WebControls.CheckBox chbShowUpperToolbar;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions3;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.WebControls.CheckBox chbShowDetails;
		protected System.Web.UI.WebControls.CheckBox chbDenyCustomization;
		protected System.Web.UI.WebControls.Literal lRefreshFilter;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlTable Table7;
		protected System.Web.UI.WebControls.DropDownList ddlLocation;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblLocation;
		protected DravaTor.MultiListBox GridColumns;

		private DravaTor.C.User user;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators are handed to Client.Close before any control is filled.
			if (!user.AdministratorRights) Client.Close(Response);

			// Controls are filled only on the first request; on postback the submitted values come
			// back through view state.
			if (!this.Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			//	Fill labels
				chbShowFilters.Text = user.Dictionary[886];
				chbRefreshFilter.Text = user.Dictionary[774];
				chbShowGrid.Text = user.Dictionary[887];
				chbShowDetails.Text = user.Dictionary[883];
				chbShowToolTip.Text = user.Dictionary[903];
				chbShowUpperToolbar.Text = user.Dictionary[904];
				chbShowFooter.Text = user.Dictionary[900];
				chbDenyCustomization.Text = user.Dictionary[274];

				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
			//	Load viewfield
				History viewfield = new History(QS.ID, conn);
				// Delete is activated only for a stored (nonzero ID), non-system field.
				if (viewfield.ID != 0 && !viewfield.System)
					Client.ActivateDelete(btDelete, user.Dictionary[177], user);

				tbName.Text = viewfield.Name;
				tbWidth.Text = viewfield.Width;
				QueryBuilder1.Query = viewfield.Query;
				chbShowFilters.Checked = viewfield.ShowFilters;
				chbRefreshFilter.Checked = viewfield.UseFilterAtOnce;
				chbShowGrid.Checked = viewfield.ShowGrid;
				chbShowDetails.Checked = viewfield.ShowDetails;
				chbShowToolTip.Checked = viewfield.ShowToolTip;
				chbShowUpperToolbar.Checked = viewfield.ShowUpperToolbar;
				chbShowFooter.Checked = viewfield.ShowFooter;
				chbDenyCustomization.Checked = viewfield.DenyCustomization;
				// A new field (ID 0) starts with its view page's rights; an existing field keeps
				// its own.
				Rights1.Selected = (viewfield.ID == 0 ? ViewPageInfo.LoadRights(QS.ViewPage, conn) : viewfield.Rights);

				// The QueryBuilder is given the current view page before its list is filled for
				// the "History" type.
				QueryBuilder1.DefaultViewPage = QS.ViewPage;
				QueryBuilder1.FillControl_ViewPage("History", conn);

				// LoadColumns runs after QueryBuilder1.Query is set, so the column lists belong to
				// the stored query.
				LoadColumns(conn);
				ViewFieldInfo.FillRightsControl(Rights1, conn);

				ViewFieldInfo.FillAdministration(viewfield.ID, this.ddlLocation, user, conn);

				conn.Close();
				conn.Dispose();
			}

		//	Fill texts
			lTitle.Text = DravaTor.C.ViewFields.Title.Html("History", user);

			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
			DravaTor.C.Controls.Fill(lblQuery, Html.RequiredField(user.Dictionary[232]), QueryBuilder1);
			DravaTor.C.Controls.Fill(rfvQuery, user.Dictionary[232]);
			DravaTor.C.Controls.Fill(rvQuery, user.Dictionary[232]);
			// Both validators point at the QueryBuilder's inner text box by UniqueID; this is
			// reassigned on every request.
			rfvQuery.ControlToValidate = rvQuery.ControlToValidate = QueryBuilder1.Query_TextBox.UniqueID;
			DravaTor.C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
			DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);
			DravaTor.C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions3, user.Dictionary[705], null);

			lRefreshFilter.Text = user.Dictionary[775];

			DravaTor.C.Controls.Fill(lblColumns1, user.Dictionary[155], null);
			DravaTor.C.Controls.Fill(lblColumns2, user.Dictionary[155], null);
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], null);
			DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);
			Validation.Setup(vs, user);
		//	Setup JS
			StringBuilder sb = new StringBuilder();

			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));
			
			// The lo function shows row 1 of Table3 only when Show filters is checked, then
			// resizes Table1.
			sb.Append("function lo() { docready = true; ");
			sb.Append(Client.ID(Table3));
			sb.Append(".rows[1].style.display = jsDisplay(");
			sb.Append(Client.ID(chbShowFilters));
			sb.Append(".checked); ");
			
			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");

			Client.JavaScript2(sb);

			lJavaScript.Text = sb.ToString();

			// The server sets the same row display for the first render, so the page matches the
			// check box before any script runs.
			DravaTor.C.Controls.SetDisplay(Table3.Rows[1].Style, chbShowFilters.Checked);
			DomLib.Setup(this.Page);
		}

		/// <summary>
		/// Fills the grid and detail column lists from the form behind QueryBuilder1.Query. A null
		/// conn makes the method open and close its own connection; a conn that is passed in is
		/// left open for the caller. The two ColumnInfo tables differ only in the third flag.
		/// Default selections use type 1 for the grid and type 2 for the details, the same type
		/// values that Save writes into sdefaultcolumns.
		/// </summary>
		internal void LoadColumns(DbConnection conn)
		{
			bool connWasNull = conn == null;
			if (connWasNull)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			DravaTor.C.QueryBuilder q = new DravaTor.C.QueryBuilder(QueryBuilder1.Query, user, conn);

			DataTable dt = ColumnInfo.Get(q.FormInfo.ID, true, false, true, user, conn);
			DataTable dt2 = ColumnInfo.Get(q.FormInfo.ID, true, true, true, user, conn);

			GridColumns.SetAvailable(dt);
			GridColumns.InsertInternalIDToAvailable();
			GridColumns.SelectValue(DefaultColumns.Get(q, 1, true, user, conn));

			DetailColumns.SetAvailable(dt2);
			DetailColumns.InsertInternalIDToAvailable();
			// Only the detail list is given a space entry, in addition to the internal ID that
			// both lists get.
			DetailColumns.InsertSpaceToAvailable();
			DetailColumns.SelectValue(DefaultColumns.Get(q, 2, true, user, conn));

			q.Dispose();
			q = null;
			dt.Dispose();
			dt = null;
			dt2.Dispose();
			dt2 = null;

			// Only a connection this method opened is closed here.
			if (connWasNull)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		override protected void OnInit(EventArgs e)
		{
		//	CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;

			// The last header section (Table7) is shown only when an existing field is being
			// edited.
			Table7.Visible = (QS.ID != 0);

			// Six captions and six tables are matched by position; both arrays must keep the same
			// order and length.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
				new string[] { user.Dictionary[385], user.Dictionary[1042], user.Dictionary[283], user.Dictionary[711], user.Dictionary[807], user.Dictionary[45] },
				new HtmlTable[] { Table2, Table3, Table4, Table5, Table6, Table7 },
				null
				);

			// Hooked here rather than in InitializeComponent; picking a query through the
			// QueryBuilder's button reloads the column lists.
			QueryBuilder1.Button.Click += new EventHandler(Button_Click);
		}
		
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);

			this.Load += new System.EventHandler(this.Page_Load);
		}

		private int Save()
		{
			int id = QS.ID;
			// Without admin rights, or in demo mode, nothing is written and the incoming ID is
			// returned.
			if (!user.AdministratorRights || Sys.Demo) return id;

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			History viewfield = new History(id, conn);

			viewfield.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
			viewfield.Name = tbName.Text;
			viewfield.Width = tbWidth.Text;
			viewfield.Query = QueryBuilder1.Query;

			DravaTor.C.QueryBuilder q = new DravaTor.C.QueryBuilder(viewfield.Query, user, conn);

			viewfield.ShowFilters = chbShowFilters.Checked;
			viewfield.UseFilterAtOnce = chbRefreshFilter.Checked;
			viewfield.ShowGrid = chbShowGrid.Checked;
			viewfield.ShowDetails = chbShowDetails.Checked;
			viewfield.ShowToolTip = chbShowToolTip.Checked;
			viewfield.ShowUpperToolbar = chbShowUpperToolbar.Checked;
			viewfield.ShowFooter = chbShowFooter.Checked;
			viewfield.DenyCustomization = chbDenyCustomization.Checked;
			viewfield.Rights = Rights1.Selected;

			// The query's ID is taken from the QueryBuilder value; all the column and user-option
			// SQL below is keyed on it.
			int queryId = Parser.ToInt32(Convert.ToString(QueryBuilder1.Query));

			// The current user's options row for this query is looked up before the transaction
			// begins; a zero result skips the options update below.
			DbCommand cmd = new DbCommand("SELECT id FROM susers_vf WHERE userid = " + user.ID + " AND query = " + queryId, conn);
			int uvfId = cmd.ExecuteScalar2();

			cmd.Transaction = conn.BeginTransaction();
			try
			{
				id = viewfield.Save(cmd);

			//	Columns
				cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + queryId;
				cmd.ExecuteNonQuery();
				
				// An existing options row is updated with the new check box values; no row is
				// created when the user has none.
				if (uvfId != 0)
				{
					DataSaver ds = new DataSaver("susers_vf", uvfId, cmd);
					ds.Add("showfilters", chbShowFilters.Checked.ToString());
					ds.Add("usefilteratonce", chbRefreshFilter.Checked.ToString());
					ds.Add("showgrid", chbShowGrid.Checked.ToString());
					ds.Add("showuppertoolbar", chbShowUpperToolbar.Checked.ToString());
					ds.Add("showdetails", chbShowDetails.Checked.ToString());
					ds.Add("showtooltip", chbShowToolTip.Checked.ToString());
					ds.Add("showfooter", chbShowFooter.Checked.ToString());
					ds.Execute();
				}

				// The user's own column rows for the query are cleared and rebuilt to mirror the
				// defaults, so the user sees the new column set.
				cmd.CommandText = "DELETE FROM susers_vfc WHERE userid = " + user.ID + " AND query = " + queryId;
				cmd.ExecuteNonQuery();

				ArrayList columns = GridColumns.Selected;
				for (int i = 0; i < columns.Count; i++)
				{
					cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
						queryId + ", " + (i + 1) + ", 1, " + columns[i] + ")";
					cmd.ExecuteNonQuery();

					// User grid rows carry history 0 and search 'True'; the detail rows below omit
					// the search column.
					cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" +
						user.ID + ", " + queryId + ", 0, " + (i + 1) + ", 1, " + columns[i] + ", 'True')";
					cmd.ExecuteNonQuery();
				}

				columns = DetailColumns.Selected;
				for (int i = 0; i < columns.Count; i++)
				{
					cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" +
						queryId + ", " + (i + 1) + ", 2, " + columns[i] + ")";
					cmd.ExecuteNonQuery();

					cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid) VALUES (" +
						user.ID + ", " + queryId + ", 0, " + (i + 1) + ", 2, " + columns[i] + ")";
					cmd.ExecuteNonQuery();
				}

				// The caches are cleared only after the commit, so they reload committed data.
				cmd.Transaction.Commit();

				ViewFieldInfo.ClearCache(true, conn);
				DravaTor.C.DefaultColumns.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				// A failure rolls back the field and all column writes together before
				// ThrowException runs.
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}
			cmd.Dispose();

			// Placement of a new field (QS.ID 0) uses the returned ID and runs after the commit,
			// outside the transaction.
			if (QS.ID == 0)
				C.DragDrop.SaveNewViewField(id, user, conn);

			q.Dispose();
			q = null;

			conn.Close();
			conn.Dispose();

			return id;
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// On failed validation the window stays open with the summary shown.
			if (!Validation.Validate(this.Page, vs, vsjs)) return;

			if (user.AdministratorRights && !Sys.Demo)
			{
				this.Save();
				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				MultipleDataSaver mds = new MultipleDataSaver();
				// The delete is collected into the MultipleDataSaver and executed, then the
				// view-field and script caches are cleared.
				ViewFieldInfo.Delete(QS.ID, null, false, mds, conn);
				mds.Execute(conn);

				ViewFieldInfo.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);

				conn.Close();
				conn.Dispose();

				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}

		/// <summary>
		/// Passes null so that LoadColumns opens its own connection for the newly chosen query.
		/// </summary>
		private void Button_Click(object sender, System.EventArgs e)
		{
			LoadColumns(null);
		}
	}
}
