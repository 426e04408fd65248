/*
 * An administrator-only page that edits the "new record" settings of the script line identified by
 * Script2.QS. These settings are the form a record is created in and, for each of that form's
 * columns, an expression made of variables, columns, an operator and values. On the first request
 * it loads the stored settings through C.NewRecord, fills the query builder and the form picker,
 * and lets UpdateData bind one grid row per column. Picking another table or clicking the query
 * builder button rebuilds the grid from the form ID kept in FormInfo_ID. Saving stores the query
 * in sngscript and replaces every snewrecord row of the line in one transaction, then clears the
 * script cache.
 */
namespace DravaTor.Script
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using DravaTor.C;
    using System.Data.SqlClient;

    public class NewRecord : System.Web.UI.Page
    {
        protected DropDownList ddlApps;
        protected DropDownList ddlTables;
        protected Button btGoTable;
        protected DropDownList ddlAppGroups;
        protected HtmlTable Table1;

        protected Label lblForm;
        protected Label lblColumns;
        protected Label lblWait;

        protected HtmlTable Table2;
        protected Button btSave;

        protected Table HeaderTable;
        protected Literal lTitle;
        protected Label lblHeaderJavaScript;
        protected HtmlInputHidden hfHeader;

        protected Literal s1;
        protected Literal s2;
        protected Literal s3;

        protected Label lblDataSource;
        protected HtmlTable ToolbarTable;
        protected Literal FormInfo_ID;
        protected Literal l;
        protected DataGrid dg;
        protected DropDownList vc;
        protected DropDownList o;
        protected Literal l2;
        protected DravaTor.QueryBuilder QueryBuilder1;

		/// <summary>
		/// View state is kept in the session under a fixed key, so the state restored is whatever
		/// the last rendering of this page in the same session stored.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["ViewState_NewRecord"];
		}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["ViewState_NewRecord"] = viewState;
			// Emits an empty __VIEWSTATE field; the real state lives only in the session.
			this.RegisterHiddenField("__VIEWSTATE", "");
		}

        /// <summary>
        /// The assignment before this block shows Table1 only to administrators and ends the load
        /// for anyone else, so non-administrators get no data and no labels.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
            if (!(Table1.Visible = C.User.Current.Administrator)) return;
            if (!Page.IsPostBack)
            {
                // One connection serves every first-load step and is handed to UpdateData so it
                // does not open a second one.
                DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
                btSave.Text = Dictionary.Save;
                Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, C.User.Current);
                // The stored settings of the line are loaded once and passed on to UpdateData,
                // which would otherwise load them again.
                C.NewRecord nr = new C.NewRecord(Script2.QS, null, null, C.User.Current, conn);
                QueryBuilder1.Query = nr.QueryBuilder.ID;
                QueryBuilder1.FillControl_Script("NewRecord", FormInfo.QS, conn);
                // FormInfo_ID holds the chosen form ID across postbacks; UpdateData and
                // btSave_Click read it back from here rather than from C.NewRecord.
                FormInfo_ID.Text = nr.FormInfo.ID.ToString();
                FormPicker.FillControl(ddlAppGroups, ddlApps, ddlTables, nr.FormInfo.ID, btGoTable, l, Table1, false, conn);
                UpdateData(nr, conn);
                conn.Close(); conn.Dispose();
            }

            // These labels are set on every request, postbacks included.
            lTitle.Text = C.ViewFields.Title.Html(Dictionary.NewRecord, C.User.Current);
            lblForm.Text = Dictionary.Form;
            lblDataSource.Text = "<nobr>" + Dictionary.Get("Externí zdroj dat",
                "External data source",
                "Externe Datenquelle",
                "Source des données extérieure");
            C.Columns.Space.RegisterHTML(s1, s2, s3);
            lblColumns.Text = Dictionary.Columns;
        }

        /// <summary>
        /// Rebuilds the column grid. A null connection makes it open and later close its own, and a
        /// null nr makes it reload the stored settings. The table comes from FormInfo_ID, so after
        /// btGoTable the newly picked table is listed while stored values are matched to it by
        /// column ID.
        /// </summary>
        private void UpdateData(C.NewRecord nr, DbConnection conn)
        {
            bool connWasNull = conn == null;
            if (connWasNull) { conn = new DbConnection(Conn.ConnectionString); conn.Open(); }
            if (nr == null) nr = new C.NewRecord(Script2.QS, null, null, C.User.Current, conn);
            int nTableID = Parser.ToInt32(FormInfo_ID.Text);
            C.QueryBuilder query = new C.QueryBuilder(QueryBuilder1.Query, C.User.Current, conn);
            DataTable dtC = ColumnInfo.Get(nTableID, true, true, false, C.User.Current, conn);
            // Drops File and Image columns. The i-- undoes the shift after RemoveAt: for rows A,
            // File, Image, B, File is removed at i=1, i returns to 0, and the next pass checks
            // Image at i=1.
            for (int i = 0; i < dtC.Rows.Count; i++)
            {
                if ((dtC.Rows[i]["type"].ToString() == "File") || (dtC.Rows[i]["type"].ToString() == "Image"))
                {
                    dtC.Rows.RemoveAt(i);
                    i--;
                }
            }
            // Two pseudo-columns are added only when real columns remain. Inserting at index 0 in
            // this order leaves (PID) with id -1 first and (PForm) with id -2 second.
            if (dtC.Rows.Count != 0)
            {
                DataRow dr = dtC.NewRow();
                dr["id"] = -2;
                dr["name"] = "(PForm)";
                dtC.Rows.InsertAt(dr, 0);
                dr = dtC.NewRow();
                dr["id"] = -1;
                dr["name"] = "(PID)";
                dtC.Rows.InsertAt(dr, 0);
            }
			VariableXColumnXValue.FillTemplate2(vc, true, FormInfo.QS, query.FormInfo.ID, nr.VariableCount, C.User.Current, conn);
            // o gets operators 0 to 4; vc and o are the option lists handed to every row's
            // controls below.
            o.Items.Clear(); for (int i = 0; i < 5; i++) o.Items.Add(Operator.li_Operator(i));

            dg.DataSource = dtC;
            dg.DataBind();
            // Grid items follow dtC rows index by index because the grid was just bound to dtC.
            for (int i = 0; i < dg.Items.Count; i++)
            {
                TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
                tb.Attributes["ColumnID"] = dtC.Rows[i]["id"].ToString();
                tb.Text = dtC.Rows[i]["name"].ToString();
                VariableXColumnXValue vcv1 = (VariableXColumnXValue)dg.Items[i].FindControl("vcv1");
                DropDownList ddl = (DropDownList)dg.Items[i].FindControl("ddl");
                VariableXColumnXValue vcv2 = (VariableXColumnXValue)dg.Items[i].FindControl("vcv2");
                // On the client, the second value editor is shown only when an operator other than
                // the first is picked; ServerVisibility below sets the same state on the server.
                ddl.Attributes["onchange"] = vcv2.ClientVisibility + " = jsVisibility(this.selectedIndex != 0);";
                bool f = false;
                // A linear search through the stored entries; the first entry with this column ID
                // fills the row, and a column with none gets zeroed defaults.
                for (int j = 0; j < nr.Count; j++) if (nr.Column(j) == (int)dtC.Rows[i]["id"])
                    {
                        f = true;
                        vcv1.FillControl2(nr.Var1(j), nr.Col1(j), nr.Col2(j), nr.Value1(j), vc, l2);
                        C.Controls.ddl_SelectValue(ddl, nr.Operator(j), o, l2);
                        vcv2.FillControl2(nr.Var2(j), nr.Col3(j), nr.Col4(j), nr.Value2(j), vc, l2);
                        break;
                    }
                if (!f)
                {
                    vcv1.FillControl2(0, 0, 0, "", vc, l2);
                    C.Controls.ddl_SelectValue(ddl, 0, o, l2);
                    vcv2.FillControl2(0, 0, 0, "", vc, l2);
                }
                vcv2.ServerVisibility = C.Controls.ddl_SelectedValue(ddl) != "0";
            }
            // The two column rows of Table2 are shown only when there are columns to list.
            Table2.Rows[2].Visible = Table2.Rows[3].Visible = dtC.Rows.Count != 0;
            btSave.Enabled = nTableID != 0;
            // l2 was passed to every row fill above, and its gathered text is wrapped here.
            l2.Text = Client.JavaScript(l2.Text);
            if (connWasNull) { conn.Close(); conn.Dispose(); }
        }
        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //

            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                new string[] { Dictionary.General },
                new HtmlTable[] { Table2 }, null);
			// The query builder's button reloads the grid through lbt_Click.
			QueryBuilder1.Button.Click += new EventHandler(lbt_Click);

            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btGoTable.Click += new System.EventHandler(this.btGoTable_Click);
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void btGoTable_Click(object sender, System.EventArgs e)
        {
            // Only the form ID changes; UpdateData reloads the stored settings and rebinds for the
            // new table.
            FormInfo_ID.Text = ddlTables.SelectedValue;
            UpdateData(null, null);
        }

		/// <summary>
		/// Unless in web demo, saves the query and then deletes and re-inserts one snewrecord row
		/// per grid row, pseudo-columns and rows left at defaults included, all on one command in
		/// one transaction. Any failure rolls everything back and is rethrown; success clears the
		/// script cache and closes the page.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
            if (Sys.WebDemo) { Client.Close(Response); return; }
			DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
			System.Data.Common.DbTransaction trans = conn.BeginTransaction();
			DbCommand comm = new DbCommand(conn); comm.Transaction = trans;
			try
			{
			    DataSaver ds = new DataSaver("sngscript", Script2.QS, comm);
			    ds.Add("query", QueryBuilder1.Query); ds.Execute();
                // Delete-then-insert replaces the whole set, so columns no longer in the grid lose
                // their rows.
                comm.CommandText = "DELETE FROM [snewrecord] WHERE [line] = " + Script2.QS; comm.ExecuteNonQuery();
				for (int i = 0; i < dg.Items.Count; i++)
				{
					TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
					VariableXColumnXValue vcv1 = (VariableXColumnXValue)dg.Items[i].FindControl("vcv1");
					DropDownList ddl = (DropDownList)dg.Items[i].FindControl("ddl");
					VariableXColumnXValue vcv2 = (VariableXColumnXValue)dg.Items[i].FindControl("vcv2");
					comm.CommandText = "INSERT INTO [snewrecord] ([line], [form], [columnid], [var1], [var2]"
						+ ", [col1], [col2], [operator], [col3], [col4], [value1], [value2]) VALUES (" 
						+ Script2.QS + ", " + Parser.ToInt32(FormInfo_ID.Text) + ", " + Parser.ToInt32(tb.Attributes["ColumnID"]) + ", "
                        + vcv1.Variable + ", " + vcv2.Variable + ", " + vcv1.Column + ", " + vcv1.Column2 + ", "
						+ Parser.ToInt32(C.Controls.ddl_SelectedValue(ddl)) + ", " + vcv2.Column + ", " + vcv2.Column2 + ", "
						+ ParserSql.ToString(vcv1.Value, true) + ", " + ParserSql.ToString(vcv2.Value, true) + ")";
					comm.ExecuteNonQuery();
				}
				trans.Commit();
				// The cache is cleared only after the commit, so it is rebuilt from the new rows.
				C.Script.ClearCache(true, conn);
			}catch(Exception ex)
			{
				trans.Rollback(); comm.Dispose(); conn.Close(); conn.Dispose();
				throw ex;
			}
			comm.Dispose(); conn.Close(); conn.Dispose();
			Client.Close(Response);
		}

		/// <summary>
		/// Rebuilds the grid for the current form without saving anything.
		/// </summary>
		private void lbt_Click(object sender, EventArgs e)
		{
			UpdateData(null, null);
		}
    }
}
