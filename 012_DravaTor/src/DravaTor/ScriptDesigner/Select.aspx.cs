/*
 * Shows an editor, for administrators only, for the sselect rows of one script line. Each row
 * pairs a column of the query chosen in QueryBuilder1 with a variable-or-column, an operator and a
 * second column and value. On the first request Page_Load loads the stored Select for QS.Line,
 * points QueryBuilder1 at its query and calls UpdateData to build one grid row per column.
 * Choosing a query through QueryBuilder1's button runs UpdateData again. btSave_Click writes the
 * query to sngscript and replaces all sselect rows for the line inside one transaction.
 */
namespace DravaTor.ScriptDesigner
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;
	using DravaTor.C;
	using System.Collections;

	///		<summary>
	///		Code behind zu Web Form Select.
	///		</summary>
	public class Select : System.Web.UI.Page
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
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblVariables;
		protected System.Web.UI.WebControls.Literal c;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Literal v;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal o;

		protected DravaTor.QueryBuilder QueryBuilder1;

		private DravaTor.C.User user;

		/// <summary>
		/// View state is kept in Session under the full request URL, query string included, instead
		/// of in the page, so LoadPageStateFromPersistenceMedium returns whatever the previous
		/// request with the same URL saved there.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { return this.Session[this.Request.Url.ToString()]; }
		protected override void SavePageStateToPersistenceMedium(object viewState) { this.Session[this.Request.Url.ToString()] = viewState; }
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Measured only so the processing time can be written as an HTML comment at the end of
			// Page_Load.
			DateTime startTime = DateTime.Now;

			if (!this.user.AdministratorRights) Client.Close(this.Response);

			// The grid and QueryBuilder1 are filled from the database only on the first request;
			// on postbacks they come back from view state, and a query change goes through
			// Button_Click instead.
			if (!this.Page.IsPostBack)
			{
				// This connection is handed to UpdateData, so UpdateData's close flag stays false
				// and this block alone closes it.
				DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
				this.btSave.Text = this.user.Dictionary[819];
				Client.SetWaitButton(this.ToolbarTable, 0, this.btSave, this.lblWait, this.user);

				DravaTor.C.Select select = new DravaTor.C.Select(QS.Line, null, null, this.user, conn);
				// QueryBuilder1 must hold the stored query ID before UpdateData runs, because
				// UpdateData builds its QueryBuilder from QueryBuilder1.Query.
				this.QueryBuilder1.Query = select.QueryBuilder.ID;
				this.QueryBuilder1.FillControl_Script("Select", QS.Form, conn);
				this.UpdateData(select, conn);
				select.Dispose(); select = null;
				conn.Close(); conn.Dispose();
			}

			// Title and labels are set on every request, postbacks included, since they are not
			// filled inside the IsPostBack branch.
			this.lTitle.Text = C.ViewFields.Title.Html("A, B, C... = " + user.Dictionary[758], user);
			DravaTor.C.Controls.Fill(this.lblQuery, this.user.Dictionary[232], this.QueryBuilder1);
			DravaTor.C.Controls.Fill(this.lblVariables, this.user.Dictionary[1033], null);

			StringBuilder sb = new StringBuilder();
			// Builds a client function lo that sets docready and runs the Client.Resize script for
			// Table1.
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
		/// Rebuilds the grid from the columns of the query now in QueryBuilder1 and matches each
		/// row to the stored entry whose Col1 equals the row's id. Either argument may be null: a
		/// null conn makes it open and later close its own connection, and a null select is loaded
		/// from QS.Line on that connection, as Button_Click does.
		/// </summary>
		private void UpdateData(DravaTor.C.Select select, DbConnection conn)
		{
			bool close = conn == null;
			if (close) { conn = new DbConnection(Conn.ConnectionString); conn.Open(); }
			if (select == null) select = new DravaTor.C.Select(QS.Line, null, null, this.user, conn);

			DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(this.QueryBuilder1.Query, this.user, conn);
			DataTable dt = ColumnInfo.Get(qb, true, false, this.user, conn);
			// Pseudo-columns are added only when the query returns columns. Each InsertAt(0)
			// pushes the earlier ones down, so the final order is (ID) 1, (ID2) -4, (PID) -1,
			// (PForm) -2, then the real columns.
			if (dt.Rows.Count != 0)
			{
				DataRow dr;
				dr = dt.NewRow(); dr["id"] = -2; dr["name"] = "(PForm)"; dt.Rows.InsertAt(dr, 0);
				dr = dt.NewRow(); dr["id"] = -1; dr["name"] = "(PID)"; dt.Rows.InsertAt(dr, 0);
				dr = dt.NewRow(); dr["id"] = -4; dr["name"] = "(ID2)"; dt.Rows.InsertAt(dr, 0);
				dr = dt.NewRow(); dr["id"] = 1; dr["name"] = "(ID)"; dt.Rows.InsertAt(dr, 0);
			}
			// v, o and c are filled here and then passed to every row's FillControl or
			// ddl_SelectValue call in the loop below, so this must happen first.
			C.ExpressionBuilder.FillVariableXColumn(this.v, QS.Form, true, select.VariableCount, this.user, conn);
			DravaTor.C.Script2.FillOperator2(this.o);
			C.ExpressionBuilder.FillTemplate2(this.c, false, QS.Form, qb, select.VariableCount, this.user, conn);

			this.dg.DataSource = dt; this.dg.DataBind();

			// Maps each stored entry's Col1 to its index so a row can find its entry by column id;
			// entries with Col1 0 are skipped, and Hashtable.Add throws if two entries share one
			// Col1.
			Hashtable ht = new Hashtable(); for (int i = 0; i < select.Count; i++) if (select.Col1(i) != 0) ht.Add(select.Col1(i), i);
			// dg.Items and dt.Rows share indexes here because the grid was just bound to dt.
			for (int i = 0; i < this.dg.Items.Count; i++)
			{
				VariableXColumn vxc = (VariableXColumn)this.dg.Items[i].FindControl("vxc");
				TextBox tb = (TextBox)this.dg.Items[i].FindControl("tb");
				// The column id rides along in the cid attribute; btSave_Click reads it back as
				// col1.
				tb.Attributes["cid"] = dt.Rows[i]["id"].ToString();
				tb.Text = dt.Rows[i]["name"].ToString();
				HtmlSelect ddl = (HtmlSelect)this.dg.Items[i].FindControl("ddl");
				VariableXColumnXValue vcv = (VariableXColumnXValue)this.dg.Items[i].FindControl("vcv");
				// On the client, changing ddl shows vcv whenever an option other than the first is
				// picked; on the server, the ServerVisibility line below decides the first render
				// from whether the selected value is "0".
				ddl.Attributes["onchange"] = vcv.ClientVisibility + " = jsVisibility(this.selectedIndex != 0);";
				// A row with a stored entry gets that entry's variable, column, operator, Col2,
				// Col3 and value; any other row gets zeros and an empty value, which btSave_Click
				// then saves as such.
				if (ht.Contains((int)dt.Rows[i]["id"]))
				{
					int j = (int)ht[(int)dt.Rows[i]["id"]];
					vxc.FillControl(select.Var(j), select.Col(j), 0, this.v, this.l);
					DravaTor.C.Controls.ddl_SelectValue(ddl, select.Operator(j), this.o, this.l);
					vcv.FillControl(0, select.Col2(j), select.Col3(j), select.Value(j), null, this.c, this.l);
				}
				else
				{
					vxc.FillControl(0, 0, 0, this.v, this.l);
					DravaTor.C.Controls.ddl_SelectValue(ddl, 0, this.o, this.l);
					vcv.FillControl(0, 0, 0, "", null, this.c, this.l);
				}
				vcv.ServerVisibility = DravaTor.C.Controls.ddl_SelectedValue(ddl) != "0";
			}

			// The second and third rows of Table2 appear only when the grid has rows.
			this.Table2.Rows[1].Visible = this.Table2.Rows[2].Visible = dt.Rows.Count != 0;
			// Saving stays disabled while qb.FormInfo.ID is 0.
			this.btSave.Enabled = qb.FormInfo.ID != 0;
			// l has been passed to every fill call above, so its Text is wrapped by
			// Client.JavaScript only once, after the loop.
			this.l.Text = Client.JavaScript(this.l.Text);

			qb.Dispose(); qb = null;
			dt.Dispose(); dt = null;

			// Closes only a connection that this method opened itself.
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

			// Attached on every request, not just the first, so that a postback from
			// QueryBuilder1.Button reaches Button_Click.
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

		/// <summary>
		/// Saves the whole grid: the query into the sngscript row for QS.Line, then every sselect
		/// row of the line is deleted and one row is inserted per grid item, zeros included. Any
		/// exception rolls the transaction back and is passed to cmd.ThrowException.
		/// </summary>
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

				// Deleting first makes the save a full replacement, so rows for columns of a
				// previously chosen query do not remain.
				cmd.CommandText = "DELETE FROM sselect WHERE line = " + QS.Line;
				cmd.ExecuteNonQuery();
				foreach (DataGridItem dgi in this.dg.Items)
				{
					VariableXColumn vxc = (VariableXColumn)dgi.FindControl("vxc");
					TextBox tb = (TextBox)dgi.FindControl("tb");
					HtmlSelect ddl = (HtmlSelect)dgi.FindControl("ddl");
					VariableXColumnXValue vcv = (VariableXColumnXValue)dgi.FindControl("vcv");

					cmd.CommandText = "INSERT INTO sselect (line, form, var, col, col1, operator, col2, col3, value)" +
						" VALUES (" + QS.Line + ", " + QS.Form + ", " + vxc.Variable + ", " + vxc.Column + ", " + tb.Attributes["cid"] + ", " + Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ddl)) + ", " + vcv.Column + ", " + vcv.Column2 + ", " + ParserSql.ToString(vcv.Value, conn.Driver) + ")";
					cmd.ExecuteNonQuery();
				}
				cmd.Transaction.Commit();
				// The cache is cleared only after Commit, so it is reloaded from committed data.
				DravaTor.C.Script.ClearCache(true, conn);
			}
			catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, conn); }
			cmd.Dispose();

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Try1(sb);
			// conn is still open here because Select.Title reads through it; it is closed only
			// after the script is written.
			sb.Append(DravaTor.C.ToolTip.UpdateOpener(this.Request.QueryString["hl"], DravaTor.C.Select.Title(QS.Line, this.QueryBuilder1.Query, this.user, conn)));
			Client.Try2(sb);
			Client.JavaScript2(sb);
			this.Response.Write(sb.ToString());

			conn.Close(); conn.Dispose();
			Client.Close(this.Response, this.Request.Url.ToString());
		}

		/// <summary>
		/// Nulls make UpdateData open its own connection and reload the stored Select, while the
		/// columns come from the query now in QueryBuilder1.
		/// </summary>
		private void Button_Click(object sender, EventArgs e)
		{
			this.UpdateData(null, null);
		}
	}
}
