/*
 * Shows a page, for administrators only, that picks which columns of the query's form a script
 * line keeps in sselect, each picked column getting a variable-or-column and a value. Like Select,
 * it keeps view state in Session under the URL, fills the grid through UpdateData on the first
 * request and after a query change, and saves inside one transaction that rewrites the line's
 * sselect rows. Columns are looked up by the query's form ID rather than by the query, and only
 * checked rows are stored.
 */
namespace DravaTor.ScriptDesigner
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Text;
	using DravaTor.C;
	using System.Collections;

	///		<summary>
	///		Zusammenfassung für Select2.
	///		</summary>
	public class Select2 : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblQuery;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Literal v;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns;
		protected System.Web.UI.WebControls.Literal lJavaScript;

		protected DravaTor.QueryBuilder QueryBuilder1;

		private DravaTor.C.User user;

		/// <summary>
		/// View state lives in Session under the full request URL, so only requests with the same
		/// URL and query string get it back.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { return this.Session[this.Request.Url.ToString()]; }
		protected override void SavePageStateToPersistenceMedium(object viewState) { this.Session[this.Request.Url.ToString()] = viewState; }
		private void Page_Load(object sender, System.EventArgs e)
		{
			DateTime startTime = DateTime.Now;

			if (!this.user.AdministratorRights) Client.Close(this.Response);

			// Data is loaded only on the first request; postbacks rely on view state, and a query
			// change goes through Button_Click.
			if (!this.Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
				this.btSave.Text = this.user.Dictionary[819];
				Client.SetWaitButton(this.ToolbarTable, 0, this.btSave, this.lblWait, this.user);

				DravaTor.C.Select select = new DravaTor.C.Select(QS.Line, null, null, this.user, conn);
				// QueryBuilder1.Query must be set before UpdateData, which builds its QueryBuilder
				// from it.
				this.QueryBuilder1.Query = select.QueryBuilder.ID;
				this.QueryBuilder1.FillControl_Script("Select", QS.Form, conn);
				this.UpdateData(select, conn);
				select.Dispose(); select = null;
				conn.Close(); conn.Dispose();
			}

			this.lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[758] + " = A, B, C...", user);
			DravaTor.C.Controls.Fill(this.lblQuery, this.user.Dictionary[232], this.QueryBuilder1);
			DravaTor.C.Controls.Fill(this.lblColumns, this.user.Dictionary[155], null);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			sb.Append("function lo() { docready = true; ");
			sb.Append(Client.Resize(this.Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			this.lJavaScript.Text = sb.ToString();

			DomLib.Setup(this.Page);
			this.Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + this.user.FormatTimeSpan(DateTime.Now - startTime) + " -->");
		}

		/// <summary>
		/// Builds one checkbox row per column and checks the rows that have a stored entry with
		/// matching Col1. A null conn means a connection is opened and closed here; a null select
		/// is loaded from QS.Line.
		/// </summary>
		private void UpdateData(DravaTor.C.Select select, DbConnection conn)
		{
			bool close = conn == null;
			if (close) { conn = new DbConnection(Conn.ConnectionString); conn.Open(); }
			if (select == null) select = new DravaTor.C.Select(QS.Line, null, null, this.user, conn);

			DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(this.QueryBuilder1.Query, this.user, conn);
			DataTable dt = ColumnInfo.Get(qb.FormInfo.ID, true, true, false, this.user, conn);
			// Three pseudo-columns go in front, only when real columns exist; each InsertAt(0)
			// pushes the earlier ones down, giving (ID2) -4, (PID) -1, (PForm) -2, then the real
			// columns.
			if (dt.Rows.Count != 0)
			{
				DataRow dr;
				dr = dt.NewRow(); dr["id"] = -2; dr["name"] = "(PForm)"; dt.Rows.InsertAt(dr, 0);
				dr = dt.NewRow(); dr["id"] = -1; dr["name"] = "(PID)"; dt.Rows.InsertAt(dr, 0);
				dr = dt.NewRow(); dr["id"] = -4; dr["name"] = "(ID2)"; dt.Rows.InsertAt(dr, 0);
			}
			// v is filled before the loop because every row's vcv.FillControl receives it.
			C.ExpressionBuilder.FillVariableXColumn(this.v, QS.Form, true, select.VariableCount, this.user, conn);

			this.dg.DataSource = dt; this.dg.DataBind();

			// Index of stored entries by Col1, skipping Col1 0; Hashtable.Add throws if two
			// entries share one Col1.
			Hashtable ht = new Hashtable(); for (int i = 0; i < select.Count; i++) if (select.Col1(i) != 0) ht.Add(select.Col1(i), i);
			for (int i = 0; i < this.dg.Items.Count; i++)
			{
				CheckBox chb = (CheckBox)this.dg.Items[i].FindControl("chb");
				chb.Attributes["cid"] = dt.Rows[i]["id"].ToString();
				chb.Text = dt.Rows[i]["name"].ToString();
				VariableXColumnXValue vcv = (VariableXColumnXValue)this.dg.Items[i].FindControl("vcv");
				// Script passed to vcv.FillControl as onsave: it checks chb when chb is unchecked
				// but the drop-down has a selection past the first or the text box is not empty,
				// so a row with an entered value is not dropped by btSave_Click.
				string onsave = "if (!" + Client.ID(chb) + ".checked && (" + Client.ID(vcv.ClientID_DropDownList) + ".selectedIndex > 0 || " + Client.ID(vcv.ClientID_TextBox) + ".value != '')) " + Client.ID(chb) + ".checked = true;";
				if (ht.Contains((int)dt.Rows[i]["id"]))
				{
					int j = (int)ht[(int)dt.Rows[i]["id"]];
					vcv.FillControl(select.Var(j), select.Col(j), 0, select.Value(j), onsave, this.v, this.l);
					// Only rows with a stored entry start checked; the rest get zeros and an empty
					// value.
					chb.Checked = true;
				}
				else vcv.FillControl(0, 0, 0, "", onsave, this.v, this.l);
			}

			this.Table2.Rows[1].Visible = this.Table2.Rows[2].Visible = dt.Rows.Count != 0;
			// Saving stays disabled while qb.FormInfo.ID is 0.
			this.btSave.Enabled = qb.FormInfo.ID != 0;
			// Wrapped once, after every row has been passed l.
			this.l.Text = Client.JavaScript(this.l.Text);

			qb.Dispose(); qb = null;
			dt.Dispose(); dt = null;

			// Closes only a connection opened by this method.
			if (close) { conn.Close(); conn.Dispose(); }
		}

		#region Web-Form-Designer generierter Code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
			//
			InitializeComponent();
			base.OnInit(e);
			this.user = DravaTor.C.User.Current;
			DravaTor.C.HeaderTable.Init(this.Table1, this.HeaderTable, this.hfHeader, this.lblHeaderJavaScript, new string[] { this.user.Dictionary[385] }, new System.Web.UI.HtmlControls.HtmlTable[] { this.Table2 }, null);

			// Attached on each request so the query button's postback reaches Button_Click.
			this.QueryBuilder1.Button.Click += new EventHandler(Button_Click);
		}
		
		/// <summary>
		///		Erforderliche Methode für die Designerunterstützung. 
		///		Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (!this.user.AdministratorRights || Sys.Demo) Client.Close(this.Response, this.Request.Url.ToString());
			DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
			DbCommand cmd = new DbCommand(conn);
			cmd.Transaction = conn.BeginTransaction();
			try
			{
				DataSaver ds = new DataSaver("sngscript", QS.Line, cmd);
				ds.Add("query", this.QueryBuilder1.Query);
				ds.Execute();

				// Every sselect row of the line is removed first, so unchecking a row deletes its
				// entry.
				cmd.CommandText = "DELETE FROM sselect WHERE line = " + QS.Line;
				cmd.ExecuteNonQuery();
				foreach (DataGridItem dgi in this.dg.Items)
				{
					CheckBox chb = (CheckBox)dgi.FindControl("chb");
					// Unchecked rows are not inserted, whatever their vcv holds.
					if (chb.Checked)
					{
						VariableXColumnXValue vcv = (VariableXColumnXValue)dgi.FindControl("vcv");
						cmd.CommandText = "INSERT INTO sselect (line, form, var, col, value, col1)" +
							" VALUES (" + QS.Line + ", " + QS.Form + ", " + vcv.Variable + ", " + vcv.Column + ", " + ParserSql.ToString(vcv.Value, conn.Driver) + ", " + chb.Attributes["cid"] + ")";
						cmd.ExecuteNonQuery();
					}
				}
				cmd.Transaction.Commit();
				DravaTor.C.Script.ClearCache(true, conn);
			}
			catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, conn); }
			cmd.Dispose();

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Try1(sb);
			// conn stays open until here because Select.Title2 reads through it.
			sb.Append(DravaTor.C.ToolTip.UpdateOpener(this.Request.QueryString["hl"], DravaTor.C.Select.Title2(QS.Line, this.QueryBuilder1.Query, this.user, conn)));
			Client.Try2(sb);
			Client.JavaScript2(sb);
			this.Response.Write(sb.ToString());

			conn.Close(); conn.Dispose();
			Client.Close(this.Response, this.Request.Url.ToString());
		}

		/// <summary>
		/// Nulls make UpdateData open its own connection and reload the stored Select for the query
		/// now in QueryBuilder1.
		/// </summary>
		private void Button_Click(object sender, EventArgs e)
		{
			this.UpdateData(null, null);
		}
	}
}
