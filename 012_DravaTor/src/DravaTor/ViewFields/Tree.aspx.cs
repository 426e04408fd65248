/*
 * Runs an administrator-only popup page that edits one Tree view field, loaded and saved through
 * DravaTor.C.ViewFields.Tree by the ID in the query string. Page_Load fills the option checkboxes,
 * type, alignment, rights and location on the first request, and it rebuilds labels, validators
 * and script on every request. LoadColumns fills the DetailColumns list from the columns of the
 * chosen query. It runs on first load and again whenever the QueryBuilder button is clicked. Save
 * writes the field and then replaces the stored detail columns for the query, all in one
 * transaction. Save is called only after validation passes.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ViewFields
{
	///<summary>
	///Tree
	///</summary>
	public class Tree : Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblQuery;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvQuery;
		protected System.Web.UI.WebControls.RangeValidator rvQuery;
		protected QueryBuilder QueryBuilder1;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected MultiListBox Rights1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbNew;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblType;
		protected System.Web.UI.WebControls.RadioButtonList rblType;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.CheckBox chbDenyOpen;
		protected System.Web.UI.WebControls.CheckBox chbActivateSearch;
		protected System.Web.UI.WebControls.CheckBox chbDenyDragDrop;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.WebControls.CheckBox chbShowDetails;
		protected System.Web.UI.WebControls.CheckBox chbShowToolTip;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected System.Web.UI.WebControls.CheckBox chbShowGrid;
		protected System.Web.UI.WebControls.DropDownList ddlAlignment;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblAlignment;
		protected System.Web.UI.WebControls.CheckBox chbExpandAll;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.WebControls.DropDownList ddlLocation;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblLocation;
		protected MultiListBox DetailColumns;

		/// <summary>
		/// Page state passes through ViewState.Compress and ViewState.Decompress, so these two
		/// overrides must stay symmetric.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		#region User
		private DravaTor.C.User user;
		#endregion
		
		#region Page_Load
		/// <summary>
		/// Database reads happen only when the page is not a postback. Afterwards the controls keep
		/// their state from view state.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
				DravaTor.C.Client.Close(Response);

			if (!IsPostBack)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
				chbNew.Text = user.Dictionary[890];
				chbDenyOpen.Text = user.Dictionary[278];
				chbDenyDragDrop.Text = user.Dictionary[275];
				chbActivateSearch.Text = user.Dictionary[23];
				chbExpandAll.Text = user.Dictionary[330];
				chbShowDetails.Text = user.Dictionary[883];
				chbShowGrid.Text = user.Dictionary[884];
				chbShowToolTip.Text = user.Dictionary[903];
				btSave.Text = user.Dictionary[819];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// Delete is offered only for a stored field (ID not 0) that is not a system field.
				DravaTor.C.ViewFields.Tree vf = new DravaTor.C.ViewFields.Tree(DravaTor.C.QS.ID, conn);
				if (vf.ID != 0 && !vf.System)
					DravaTor.C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

				tbName.Text = vf.Name;
				QueryBuilder1.Query = vf.Query;
				chbNew.Checked = vf.NewRecord;
				chbDenyOpen.Checked = vf.DenyOpen;
				chbDenyDragDrop.Checked = vf.DenyDragDrop;
				chbActivateSearch.Checked = vf.ActivateSearch;
				chbExpandAll.Checked = vf.ExpandAll;
				chbShowDetails.Checked = vf.ShowDetails;
				chbShowGrid.Checked = vf.ShowGrid;
				chbShowToolTip.Checked = vf.ShowToolTip;

				// The list order (A, A+, B, B+) differs from the stored values (0, 2, 1, 3).
				// Selection and Save both go by value, so, for example, Type 1 selects "B".
				rblType.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "A"), 0.ToString()));
				rblType.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "A+"), 2.ToString()));
				rblType.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "B"), 1.ToString()));
				rblType.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "B+"), 3.ToString()));
				DravaTor.C.Controls.rbl_SelectValue(rblType, vf.Type.ToString());

				// The first entry stores 1 and the second stores 0. Save reads the number back
				// through SelectedValue.
				ddlAlignment.Items.Add(new ListItem(user.Dictionary[421], 1.ToString()));
				ddlAlignment.Items.Add(new ListItem(user.Dictionary[1036], 0.ToString()));
				DravaTor.C.Controls.ddl_SelectValue(ddlAlignment, vf.Alignment.ToString());

				// A new field takes the rights of the query-string view page. An existing field
				// shows its own rights.
				Rights1.Selected = vf.ID == 0 ? DravaTor.C.ViewPageInfo.LoadRights(DravaTor.C.QS.ViewPage, conn) : vf.Rights;

				// DefaultViewPage is set before FillControl_ViewPage, which receives the "Tree"
				// kind.
				QueryBuilder1.DefaultViewPage = DravaTor.C.QS.ViewPage;
				QueryBuilder1.FillControl_ViewPage("Tree", conn);
				// LoadColumns gets the open connection, so it neither opens nor closes one of its
				// own here.
				LoadColumns(conn);
				DravaTor.C.ViewFieldInfo.FillRightsControl(Rights1, conn);
				DravaTor.C.ViewFieldInfo.FillAdministration(vf.ID, ddlLocation, user, conn);

				conn.Close();
				conn.Dispose();
			}

		    // The captions and validator texts are set on every request, so they are present on
		    // postbacks too.
		    lTitle.Text = DravaTor.C.ViewFields.Title.Html("Tree", user);
			DravaTor.C.Controls.Fill(lblName, DravaTor.C.Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
			DravaTor.C.Controls.Fill(lblQuery, DravaTor.C.Html.RequiredField(user.Dictionary[232]), QueryBuilder1);
			DravaTor.C.Controls.Fill(rfvQuery, user.Dictionary[232]);
			DravaTor.C.Controls.Fill(rvQuery, user.Dictionary[232]);
			// Both query validators check the QueryBuilder's inner text box by UniqueID rather
			// than the QueryBuilder control itself.
			rfvQuery.ControlToValidate = rvQuery.ControlToValidate = QueryBuilder1.Query_TextBox.UniqueID;
			DravaTor.C.Controls.Fill(lblType, user.Dictionary[1000], rblType);
			DravaTor.C.Controls.Fill(lblAlignment, user.Dictionary[513], ddlAlignment);
			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705]);
			DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705]);
			DravaTor.C.Controls.Fill(lblColumns, user.Dictionary[155], DetailColumns);
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807]);
			DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

			DravaTor.C.Validation.Setup(vs, user);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			DravaTor.C.Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));
			// The lo script function only marks the document ready and resizes Table1. This page
			// has no rows to toggle.
			sb.Append("function lo() { docready = true; ");
			sb.Append(DravaTor.C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();
            DomLib.Setup(Page);

		}
		#endregion
		
		#region LoadColumns
		/// <summary>
		/// Fills DetailColumns with every column available for the current query, plus the
		/// internal-ID and space entries. It then selects the default columns of type 2, the same
		/// type that Save writes. If conn is null, the method opens its own connection and closes
		/// it at the end. Otherwise it leaves the caller's connection open.
		/// </summary>
		internal void LoadColumns(DbConnection conn)
		{
		    bool close = conn == null;

		    if (close)
		    {
		        conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
		        conn.Open();
		    }

		    DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(QueryBuilder1.Query, user, conn);
		    DataTable dt = DravaTor.C.ColumnInfo.Get(qb, true, true, user, conn);

		    DetailColumns.SetAvailable(dt);
		    DetailColumns.InsertInternalIDToAvailable();
		    DetailColumns.InsertSpaceToAvailable();
		    // Type 2 matches the type value written into sdefaultcolumns and susers_vfc in Save.
		    DetailColumns.SelectValue(DravaTor.C.DefaultColumns.Get(qb, 2, true, user, conn));

		    qb.Dispose();
		    qb = null;
		    dt.Dispose();
		    dt = null;

		    if (close)
		    {
		        conn.Close();
		        conn.Dispose();
		    }
		}
		#endregion

		#region OnInit
		/// <summary>
		/// Handlers are wired before base.OnInit, and the user is resolved here for later events.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;

		    // Table5 appears only when an existing field is edited (query-string ID not 0).
		    Table5.Visible = DravaTor.C.QS.ID != 0;
            
            // The four captions correspond by position to Table2 through Table5.
            DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,  new string[] { user.Dictionary[385], user.Dictionary[283], user.Dictionary[807], user.Dictionary[45] }, new System.Web.UI.HtmlControls.HtmlTable[] { Table2, Table3, Table4, Table5 });

			// Clicking the QueryBuilder's button reloads the column list for the new query through
			// LoadColumns(null).
			QueryBuilder1.Button.Click += new EventHandler(this.Button_Click);
		}
		#endregion

		#region InitializeComponent
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Save
		/// <summary>
		/// In demo mode or without administrator rights, this returns the query-string ID and
		/// writes nothing. Otherwise it returns the ID from vf.Save.
		/// </summary>
		private int Save()
		{
			int id = DravaTor.C.QS.ID;

			if (!user.AdministratorRights || DravaTor.C.Sys.Demo)
				return id;

			DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			conn.Open();

			DravaTor.C.ViewFields.Tree vf = new DravaTor.C.ViewFields.Tree(id, conn);
			vf.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
			vf.Name = tbName.Text;
			vf.Query = QueryBuilder1.Query;
			vf.NewRecord = chbNew.Checked;
			vf.DenyOpen = chbDenyOpen.Checked;
			vf.DenyDragDrop = chbDenyDragDrop.Checked;
			vf.ActivateSearch = chbActivateSearch.Checked;
			vf.ExpandAll = chbExpandAll.Checked;
			vf.ShowDetails = chbShowDetails.Checked;
			vf.ShowGrid = chbShowGrid.Checked;
			vf.ShowToolTip = chbShowToolTip.Checked;
			vf.Type = Parser.ToInt32(rblType.SelectedValue);
			vf.Alignment = Parser.ToInt32(ddlAlignment.SelectedValue);
			vf.Rights = Rights1.Selected;

			DbCommand cmd = new DbCommand(conn);
			cmd.Transaction = conn.BeginTransaction();

			try
			{
				id = vf.Save(cmd);

				// The query text is parsed as an integer ID and used as the key for both column
				// tables.
				int query = Parser.ToInt32(QueryBuilder1.Query);

				// The shared default columns are removed for this query. Only the current user's
				// own column rows are removed from susers_vfc.
				cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + query;
				cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM susers_vfc WHERE userid = " + user.ID + " AND query = " + query;
				cmd.ExecuteNonQuery();

				ArrayList sl = DetailColumns.Selected;

				// Each selected column is inserted with sortid equal to its position plus one. For
				// example, a selection of [7, 3] gives rows (query, 1, 2, 7) and (query, 2, 2, 3).
				for (int i = 0; i < sl.Count; i++)
				{
					int columnId = Parser.ToInt32(sl[i]);

					cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", 2, " + columnId + ")";
					cmd.ExecuteNonQuery();

					// The per-user row is written only for the current user, with history 0 and
					// search set to 'True'.
					cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" + user.ID + ", " + query + ", 0, " + (i + 1) + ", 2, " + columnId + ", 'True')";
					cmd.ExecuteNonQuery();
				}

				cmd.Transaction.Commit();

				// The caches are cleared only after a commit. On any exception the transaction is
				// rolled back and ThrowException is called.
				DravaTor.C.ViewFieldInfo.ClearCache(true, conn);
			    DravaTor.C.DefaultColumns.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}
			cmd.Dispose();

			// A new field (query-string ID 0) passes its new ID to DragDrop.SaveNewViewField on
			// the connection that is still open.
			if (DravaTor.C.QS.ID == 0)
				DravaTor.C.DragDrop.SaveNewViewField(id, user, conn);

			conn.Close();
			conn.Dispose();

			return id;
		}
		#endregion

		#region btSave_Click
		private void btSave_Click(object sender, System.EventArgs e)
		{
			// If validation fails, the method returns before Close, so the window stays open to
			// show the errors.
			if (!DravaTor.C.Validation.Validate(Page, vs, vsjs))
				return;

			if (user.AdministratorRights && !DravaTor.C.Sys.Demo)
			{
				Save();
				DravaTor.C.Client.RefreshOpener(Response, "main");
			}

			DravaTor.C.Client.Close(Response);
		}
		#endregion

		#region btDelete_Click
		/// <summary>
		/// The delete work is gathered in a MultipleDataSaver and run by Execute. The view-field
		/// and script caches are cleared afterwards.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !DravaTor.C.Sys.Demo)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();

				MultipleDataSaver mds = new MultipleDataSaver();

				DravaTor.C.ViewFieldInfo.Delete(DravaTor.C.QS.ID, null, false, mds, conn);

				mds.Execute(conn);

				DravaTor.C.ViewFieldInfo.ClearCache(true, conn);
				DravaTor.C.Script.ClearCache(true, conn);

				conn.Close();
				conn.Dispose();

				DravaTor.C.Client.RefreshOpener(Response, "main");
			}

			DravaTor.C.Client.Close(Response);
		}
		#endregion

		#region Button_Click
		/// <summary>
		/// Passes null, so LoadColumns opens and closes its own connection.
		/// </summary>
		private void Button_Click(object sender, EventArgs e)
		{
			LoadColumns(null);
		}
		#endregion
	}
}
