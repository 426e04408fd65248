/*
 * An administrator page for editing one calendar column definition: its name, query, color,
 * options, rights and the default columns stored for its query. On first load the record chosen by
 * QS.ID fills the controls. LoadColumns then fills the date drop-downs and the two multi-list
 * boxes from the query's columns and preselects the stored defaults; the query builder's button
 * runs it again. Saving writes the record and rewrites all sdefaultcolumns rows for the query in
 * one transaction, then clears caches. Both buttons close the window, refreshing the opener only
 * for administrators outside demo mode.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Columns;
using Button = System.Web.UI.WebControls.Button;
using CheckBox = System.Web.UI.WebControls.CheckBox;
using TextBox = System.Web.UI.WebControls.TextBox;
using System.Data.SqlClient;

namespace DravaTor.Columns
{
	public class Calendar_Control : Page
	{
		// DravaTor Controls
		protected HtmlTable Table1;

		protected RequiredFieldValidator rfvName;
		protected TextBox tbName;
		protected HtmlGenericControl lblName;

		protected HtmlTable Table2;

		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected HtmlGenericControl lblQuery;
        protected RequiredFieldValidator rfvQuery;
        protected RangeValidator rvQuery;
		protected QueryBuilder QueryBuilder1;

		protected HtmlGenericControl lblFrom;
		protected DropDownList ddlFrom;
		protected HtmlGenericControl lblTo;
		protected DropDownList ddlTo;
		protected RequiredFieldValidator rfvTo;
		protected RequiredFieldValidator rfvFrom;

		protected MultiListBox mlb1;
		protected MultiListBox mlb2;

		protected HtmlGenericControl lblColor;
		protected TextBox tbColor;

		protected HtmlGenericControl lblOptions;
		protected CheckBox chbMultiCalendar;

		protected System.Web.UI.WebControls.Literal lTitle;
		protected HtmlTable Table3;
		protected Label  lblWait;		
		protected Button btDelete;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
	
		protected HtmlGenericControl lblColumns1;
		protected HtmlTable Table4;
		protected HtmlGenericControl  lblColumns2;
		protected HtmlTable Table5;

		protected System.Web.UI.WebControls.Literal l;

		// DravaTor Controls

		protected HtmlImage imcp;
		protected HtmlAnchor cp;
		protected CheckBox chbHideHolidays;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected ValidationSummary vs;
		protected _Rights Rights1;

		// DravaTor
		private DravaTor.C.User user;

		// DravaTor Functions

		protected override object LoadPageStateFromPersistenceMedium()
		{
			// State restored here must come from the matching Compress call in
			// SavePageStateToPersistenceMedium, so the two calls form a pair.
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{	
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			// Permissions 
			if (!user.AdministratorRights)
				Client.Close(Response);
			// Permissions 

			if (!Page.IsPostBack)
			{
                chbHideHolidays.Text = user.Dictionary[414];
				// Texts
				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
				// Texts

				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				// frm is only used for its ID, which tells the query builder which form's queries
				// to offer.
				FormInfo frm = new FormInfo(QS.Form, conn);

				mlb1.EnableValidator(user.Dictionary[971]);

				DravaTor.C.Columns.Calendar m = new DravaTor.C.Columns.Calendar(QS.ID, conn);

				// Delete is enabled only for a stored record (ID not 0) that is not flagged as a
				// system record.
				if (m.ID != 0 && !m.System) // System
					Client.ActivateDelete(btDelete, user.Dictionary[177], user);

				tbName.Text = m.Name;
				QueryBuilder1.Query = m.Query;
				tbColor.Text = m.Color;
				chbMultiCalendar.Checked = m.MultiCalendar;
				chbHideHolidays.Checked = m.HideHolidays;
				// A new record (ID 0) starts with the form's rights; an existing one keeps its
				// stored rights.
				Rights1.Selected = (m.ID == 0 ? FormInfo.LoadRights(QS.Form, conn) : m.Rights);

				QueryBuilder1.DefaultForm = QS.Form;
				QueryBuilder1.FillControl_Form("Calendar", frm.ID, conn);

				// This runs after QueryBuilder1.Query is set, because LoadColumns builds its
				// column lists from that query.
				LoadColumns(conn);

				C.ColorPicker.SetupTextBox(tbColor, cp, imcp, l, IsPostBack, user);

				Rights1.FillControl("Calendar", conn);
			
				conn.Close();
				conn.Dispose();
			}
			// End !Postback

			// DravaTor Fill
			lTitle.Text = C.ViewFields.Title.Html("Calendar", user);

			// Labels and validator texts are set outside the IsPostBack branch, so they are set
			// again on every request.
			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);

			DravaTor.C.Controls.Fill(lblQuery, Html.RequiredField(user.Dictionary[232]), QueryBuilder1);
			DravaTor.C.Controls.Fill(rfvQuery, user.Dictionary[232]);
			DravaTor.C.Controls.Fill(rvQuery, user.Dictionary[232]);
			// Both query validators check the text box inside the query builder, addressed by its
			// UniqueID.
			rfvQuery.ControlToValidate = rvQuery.ControlToValidate = QueryBuilder1.Query_TextBox.UniqueID;

			DravaTor.C.Controls.Fill(lblFrom, Html.RequiredField(user.Dictionary[373]), ddlFrom);
			DravaTor.C.Controls.Fill(rfvFrom, user.Dictionary[373]);

			DravaTor.C.Controls.Fill(lblTo, Html.RequiredField(user.Dictionary[985]), ddlTo);
			DravaTor.C.Controls.Fill(rfvTo, user.Dictionary[985]);

			DravaTor.C.Controls.Fill(lblColor, user.Dictionary[143], tbColor);

			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);

			DravaTor.C.Controls.Fill(lblColumns1, user.Dictionary[155], null);
			DravaTor.C.Controls.Fill(lblColumns2, user.Dictionary[155], null);

			// ValidationSummary
			Validation.Setup(vs, user);

			// Js
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);

			sb.Append(Client.Focus(tbName));

			// Emits a client function lo that sets docready and resizes Table1.
			sb.Append("function lo() { docready = true; ");
			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");

			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();
			// End Js

			DomLib.Setup(Page);
		}

		/// <summary>
		/// With a null conn this opens its own connection and closes it at the end; a connection
		/// passed in is left open for the caller.
		/// </summary>
		internal void LoadColumns(DbConnection conn)
		{
			bool close = (conn == null);
			if (close)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			// Columns and default columns both come from the query currently in QueryBuilder1, so
			// the lists follow whatever query is selected.
			DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(QueryBuilder1.Query, user, conn);
			DataTable columns = ColumnInfo.Get(qb, true, false, user, conn);
			DataTable defaultcolumns = DefaultColumns.Get(qb, user, conn);

			DravaTor.C.Controls.ddl_Fill(ddlFrom, "", columns);
			DravaTor.C.Controls.ddl_Fill(ddlTo, "", columns);

			mlb1.SetAvailable(columns);
			mlb2.SetAvailable(columns);

			// remove non date columns
			foreach (DataRow dr in columns.Rows)
				if (DbType.GetType(dr["type"].ToString(), dr["validation"].ToString()) != "Date")
				{
					// Only the from/to drop-downs are limited to columns whose type resolves to
					// "Date"; the multi-list boxes keep all columns.
					ddlFrom.Items.Remove(ddlFrom.Items.FindByValue(dr["id"].ToString()));
					ddlTo.Items.Remove(ddlTo.Items.FindByValue(dr["id"].ToString()));
				}

			// fill defaults
			ArrayList sb = new ArrayList();
			ArrayList hb = new ArrayList();

			// The ctype codes match the type values that Save writes: 0 selects the from column, 1
			// the to column, 2 adds to the mlb1 list and 3 to the mlb2 list; other codes are
			// ignored.
			foreach (DataRow dr in defaultcolumns.Rows)
				switch(Parser.ToInt32(dr["ctype"]))
				{
					case 0:
						DravaTor.C.Controls.ddl_SelectValue(ddlFrom, dr["columnid"].ToString());
						break;
					case 1:
						DravaTor.C.Controls.ddl_SelectValue(ddlTo, dr["columnid"].ToString());
						break;
					case 2:
						sb.Add(dr["columnid"].ToString());
						break;
					case 3:
						hb.Add(dr["columnid"].ToString());
						break;
				}

			mlb1.Selected = sb;
			mlb2.Selected = hb;

			qb.Dispose();
			qb = null;

			columns.Dispose();
			columns = null;

			defaultcolumns.Dispose();
			defaultcolumns = null;
			
			if (close)
			{
				conn.Close();
				conn.Dispose();	}
			}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;

			// HeaderTable
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {user.Dictionary[385], user.Dictionary[971], user.Dictionary[993], user.Dictionary[807]}, new HtmlTable[] {Table2, Table4, Table5, Rights1.Table}, null);
			// End HeaderTable

			// Query Builder
			QueryBuilder1.Button.Click += new EventHandler(Button_Click);
		}
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion
		// End Web Form Designer generated code

		private int Save()
		{
			// For a non-administrator or in demo mode, nothing is written and QS.ID is returned
			// unchanged.
			int id = QS.ID;

			if (!user.AdministratorRights || Sys.Demo)
				return id;

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			DravaTor.C.Columns.Calendar m = new DravaTor.C.Columns.Calendar(id, conn);
			// The form link is set only on a new record; existing records keep theirs.
			if (id == 0)
				m.Form = QS.Form;

			m.Name = tbName.Text;
			m.Query = QueryBuilder1.Query;
			m.Color = tbColor.Text;
			m.MultiCalendar = chbMultiCalendar.Checked;
			m.HideHolidays = chbHideHolidays.Checked;
			m.Rights = Rights1.Selected;

			DbCommand cmd = new DbCommand(conn);
			cmd.Transaction = conn.BeginTransaction();

			try
			{
				// m.Save returns the record's id, so for a new record id becomes the newly stored
				// id and is later used for the drag-drop entry.
				id = m.Save(cmd);

				// Columns
				cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + Parser.ToInt32(QueryBuilder1.Query);
				cmd.ExecuteNonQuery();

				//from
				cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + Parser.ToInt32(QueryBuilder1.Query) + ", 1, " + 0 + ", " + Parser.ToInt32(ddlFrom.SelectedValue) + ")";
				cmd.ExecuteNonQuery();

				//to
				cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + Parser.ToInt32(QueryBuilder1.Query) +", 2, " + 1 + ", "+ Parser.ToInt32(ddlTo.SelectedValue) + ")";
				cmd.ExecuteNonQuery();

				// sorting columns
				ArrayList nb = mlb1.Selected;
				for (int i = 0; i < nb.Count; i++)
				{
					// sortid follows the list order, starting at 1 for each type.
					cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + Parser.ToInt32(QueryBuilder1.Query) + ", " + (i + 1) + ", " + 2 + ", " + Parser.ToInt32(nb[i]) + ")";
					cmd.ExecuteNonQuery();
				}
				// holiday columns
				ArrayList hb = mlb2.Selected;
				for (int i = 0; i < hb.Count; i++)
				{
					cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + Parser.ToInt32(QueryBuilder1.Query) + ", " + (i + 1) + ", " + 3 + ", " + Parser.ToInt32(hb[i]) + ")";
					cmd.ExecuteNonQuery();
				}

				// The caches are cleared only after a successful commit; an exception skips them
				// and goes to the rollback.
				cmd.Transaction.Commit();

				// Caches
				ColumnInfo.ClearCache(true, conn);
				DravaTor.C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
			}
			catch(Exception ex)
			{
				// The transaction is rolled back before ThrowException, so no partly written
				// default rows remain.
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}
			cmd.Dispose();

			// New DragDrop
			if (QS.ID == 0)
				C.DragDrop.SaveNewColumn(id, user, conn);

			conn.Close();
			conn.Dispose();

			return id;
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			// If validation fails, the handler returns without closing the window, so the page is
			// shown again with its validation summary.
			if (!Validation.Validate(Page, vs, vsjs))
				return;

			if (user.AdministratorRights && !Sys.Demo)
			{
				// The id returned by Save is not used here; the opener is refreshed so it shows
				// the change.
				Save();
				Client.RefreshOpener(Response, "main");
			}
			
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				MultipleDataSaver saver = new MultipleDataSaver();

				// The deletion is gathered in the saver and runs only when saver.Execute is
				// called.
				ColumnInfo.Delete(QS.ID, null, saver, false, true, user, conn);

				saver.Execute(conn);

				// Caches
				ColumnInfo.ClearCache(true, conn);
				// Unlike Save, deleting also clears the Assignments cache.
				Assignments.ClearCache(true, conn);
				DravaTor.C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);

				conn.Close();
				conn.Dispose();

				Client.RefreshOpener(Response, "main");
			}

			Client.Close(Response);
		}

		void Button_Click( object sender, EventArgs e )
		{
			// Passing null makes LoadColumns open its own connection, and the lists are rebuilt
			// for the query just chosen in the builder.
			LoadColumns(null);
		}
	}
}
