/*
 * Base user control for a paged, sortable data grid over one or more user-selected tables, with a
 * detail panel for the current row, text and date search, and column filters. InitControl must run
 * first: it loads the user's table relations into the multi-list box, stores their queries and
 * dataset id in the Settings wrapper, and trims the grid columns. Paging and record-step buttons
 * change the grid page or the highlighted row, then call FillControl or FillDetail. The reload,
 * search and filter buttons all reset to page 0 before refilling. State lives in the grid and the
 * controls, reached through a fresh Settings wrapper on each access.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public abstract partial class DataSet_Control : System.Web.UI.UserControl
    {
        /// <summary>
        /// Name of the table holding the merged columns of all queries, in the column DataSets
        /// indexed here by query position.
        /// </summary>
        public const string cAll = "all";

		protected System.Web.UI.WebControls.DropDownList ddlRpp;
		protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.Literal Detail;
        protected HtmlTable Table1;
        protected HtmlTable TableDetails;
        protected System.Web.UI.WebControls.Label lblDetails;
        protected System.Web.UI.WebControls.TextBox tbSearch;
        protected System.Web.UI.WebControls.HyperLink hlSearch;
		protected System.Web.UI.WebControls.HyperLink hlCustomize;
        protected System.Web.UI.WebControls.Label lblTo;
        protected System.Web.UI.WebControls.Label lblFrom;
        protected System.Web.UI.HtmlControls.HtmlTable TableDateCondition;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.WebControls.Button btSearch;
        protected System.Web.UI.WebControls.Literal lSearch;
        protected System.Web.UI.WebControls.Literal lNoEntry;
        protected System.Web.UI.WebControls.Literal lPage;
        protected System.Web.UI.WebControls.Literal lFound;
        protected System.Web.UI.WebControls.Button btCancelSearch;
        /// <summary>
        /// Set to true just before each page jump that the pager buttons make themselves.
        /// </summary>
        private bool ignoreChange = false;
        protected _Date _Date1;
        protected _Date _Date2;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable_Upper;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfDetail;
        protected System.Web.UI.WebControls.LinkButton lbtDetail;
        protected System.Web.UI.WebControls.CheckBoxList chbSearchDetails;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.ImageButton imFirstPage_Upper;
        protected System.Web.UI.WebControls.ImageButton imPrevPage_Upper;
        protected System.Web.UI.WebControls.ImageButton imPrev_Upper;
        protected System.Web.UI.WebControls.ImageButton imNext_Upper;
        protected System.Web.UI.WebControls.ImageButton imNextPage_Upper;
        protected System.Web.UI.WebControls.ImageButton imLastPage_Upper;
        protected System.Web.UI.WebControls.ImageButton imFirstPage;
        protected System.Web.UI.WebControls.ImageButton imPrevPage;
        protected System.Web.UI.WebControls.ImageButton imPrev;
        protected System.Web.UI.WebControls.ImageButton imNext;
        protected System.Web.UI.WebControls.ImageButton imNextPage;
        protected System.Web.UI.WebControls.ImageButton imLastPage;
        protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
        protected System.Web.UI.WebControls.DataGrid dg;
        protected MultiListBox mlb;
        protected System.Web.UI.WebControls.Label ExtendedSearch;
        protected System.Web.UI.HtmlControls.HtmlImage imSearchPlus;
        protected System.Web.UI.HtmlControls.HtmlTable TableMenu_Search;
        protected System.Web.UI.WebControls.Label lblExtendedSearch;
        protected System.Web.UI.HtmlControls.HtmlTable Table4;
        protected System.Web.UI.WebControls.ImageButton ibResetFilters;
        protected System.Web.UI.WebControls.ImageButton ibReload;
        protected System.Web.UI.WebControls.ImageButton ibDataSource;
        protected System.Web.UI.HtmlControls.HtmlTable SearchTable;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Write-only; a value of 0 is ignored, so Table1 keeps whatever width it already had.
        /// </summary>
        public int Width
        {
            set
            {
                if (value != 0) Table1.Width = value.ToString();
            }
        }

        public DataGrid DataGrid { get { return dg; } }
        public _Date Date1 { get { return _Date1; } }
        public _Date Date2 { get { return _Date2; } }
        /// <summary>
        /// Each read builds a new wrapper over the grid and both date controls, so methods that
        /// read several settings copy it into a local first.
        /// </summary>
        public C.DataGrid_Control Settings { get { return new C.DataGrid_Control(dg, _Date1, _Date2); } }

        /// <summary>
        /// Needs an open connection; it is used for the relation lookups, the query builders and
        /// the column query.
        /// </summary>
        public void InitControl(int viewfield, SqlConnection conn)
        {
            C.DataGrid_Control Settings = this.Settings;
            // All relations the current user may choose from for this view field, with the user's
            // saved choice preselected next.
            mlb.Available = ViewFieldInfo.Relations(viewfield, C.User.Current, conn);
            mlb.AllowNonExistingItems = false;
            DataTable relations = ViewFieldInfo.UserRelations(viewfield, C.User.Current, conn);
            mlb.Selected = Parser.ToArray(relations, "id", "Integer");
            mlb.RequiredFieldValidator.Enabled = true;
            mlb.RequiredFieldValidator.ErrorMessage = Dictionary.Get("Minimálně jedna tabulka musí být zvolena", "At least one table must be selected", "Mindestens eine Tabelle muss eingewählt werden", "Au moins un tableau doit &ecirc;tre sélectionné");
            mlb.Rows = 6;
            mlb.Width = 600;
            mlb.Table.Style["margin-bottom"] = "15px";
            // Any change in the list box clicks the reload button on the client, so a new table
            // selection goes through ibReload_Click.
            mlb.OnChange = "document.all." + ibReload.ClientID + ".click();";
            // One query per selected relation row, in row order; that order later indexes the
            // per-query tables of the column DataSets.
            string[] queries = new string[relations.Rows.Count];
            for (int i = 0; i < queries.Length; i++)
                queries[i] = relations.Rows[i]["query"].ToString();
            Settings.Queries = queries;
            Settings.DataSet = viewfield;
            // Chained assignment: all five settings get the same new array of queries.Length
            // entries.
            Settings.FormInfos_ID = Settings.FormInfos_DbName = Settings.FormInfos_AllowModify = Settings.SystemConditions = Settings.FinalConditions = new string[queries.Length];
            C.QueryBuilder[] Builders = new C.QueryBuilder[queries.Length];
            // One builder per query, built from the query text converted to an integer.
            for (int i = 0; i < queries.Length; i++) Builders[i] = new C.QueryBuilder(Parser.ToInt32(queries[i]), false, conn);
            try
            {
                DataTable GridColumns = ColumnInfo2.GridColumns(Builders, User.Current, conn).Tables[DataSet_Control.cAll];
                // Keeps at most one more grid column than there are merged grid-column rows. For
                // example, 4 rows and 7 grid columns removes index 5 twice, leaving 5 columns. Any
                // exception leaves the columns as they were.
                while (dg.Columns.Count > GridColumns.Rows.Count + 1)
                    dg.Columns.RemoveAt(GridColumns.Rows.Count + 1);
            }
            catch { }
        }

        /// <summary>
        /// When nullconn is true the caller's connection is closed and disposed here, so the caller
        /// must not use it afterwards.
        /// </summary>
        void ShowError(string message, SqlConnection conn, bool nullconn)
        {
            if (nullconn) { conn.Close(); conn.Dispose(); }
            mlb.Visible = TableDateCondition.Visible = TableDetails.Visible = false;
            ibResetFilters.Visible = ibReload.Visible = hlSearch.Visible = ibDataSource.Visible = false;
            // Hides rows 1, 2, 3 and 5 of the outer table and shows row 4, which carries the
            // message in lNoEntry.
            Table1.Rows[1].Style["display"] = Table1.Rows[2].Style["display"] =
                Table1.Rows[3].Style["display"] = Table1.Rows[5].Style["display"] = C.Controls.Display(false);
            lblTitle.Text = Settings.Title;
            lNoEntry.Text = message;
            Table1.Rows[4].Visible = true;
        }

        /// <summary>
        /// n is the row index within the current grid page. If conn is null, a connection is opened
        /// here and closed at the end; a connection passed in stays open for the caller.
        /// </summary>
        void FillDetail(int n, DataSet DetailColumns, SqlConnection conn)
        {
            C.DataGrid_Control Settings = this.Settings;
            bool r = conn == null;
            if (r)
            {
                conn = new SqlConnection(Conn.ConnectionString);
                conn.Open();
            }
            int ID = Parser.ToInt32(Settings.Items_ID(n));
            string Form = Settings.Items_Form(n);
            // Stores the chosen row and the row before it (n - 1) as the last detail in Settings
            // and persists them for this user's view field.
            C.DataGrid_Control.SaveLastDetail(Settings.LastDetail_ID = ID, Settings.LastDetail_Form = Parser.ToInt32(Form),
                Settings.LastDetail_ID2 = Parser.ToInt32(Settings.Items_ID(n - 1)),
                Settings.LastDetail_Form2 = Parser.ToInt32(Settings.Items_Form(n - 1)), Settings.Users_vf_ID, conn);
            // Step-back stays enabled on the first row only if a previous item beyond this page
            // exists. For example, n = 0 with PrevItem_ID "0" disables it. Step-forward works the
            // same way at the last row.
            imPrev_Upper.Enabled = imPrev.Enabled = n != 0 || Parser.ToInt32(Settings.PrevItem_ID) != 0;
            imNext_Upper.Enabled = imNext.Enabled = n != dg.Items.Count - 1 || Parser.ToInt32(Settings.NextItem_ID) != 0;
            string title = "", details = "";
            for (int i = 0; i < dg.Items.Count; i++)
            {
                // The selected row gets a grey background. The others get the normal or
                // alternating colour by even or odd index, which undoes the highlight of the row
                // shown before.
                if (i == n) dg.Items[i].BackColor = C.Parser.ToColor("192,192,192");
                else dg.Items[i].BackColor = i % 2 == 0 ? Settings.ItemColor : Settings.AlternatingItemColor;
            }
            // Finds the form of the selected row among the queries. Its position picks the db
            // name, the modify flag and the detail-column table, and only the first match is used.
            foreach (string id in Settings.FormInfos_ID)
                if (id == Form)
                {
                    Settings.GetDetails(ID, Settings.FormInfos_DbName[Array.IndexOf(Settings.FormInfos_ID, id)],
                        Parser.ToBool(Settings.FormInfos_AllowModify[Array.IndexOf(Settings.FormInfos_ID, id)]),
                        new ColumnInfo(Settings.TitleColumn_ID, true, conn),
                        DetailColumns.Tables[Array.IndexOf(Settings.FormInfos_ID, id)], ref title, ref details, User.Current, conn);
                    lblDetails.Text = title;
                    Detail.Text = "<TABLE cellSpacing=0 cellPadding=0 border=0>" + details + "</TABLE>";
                    // The details panel is hidden when no detail rows were produced.
                    TableDetails.Visible = details != "";
                    break;
                }
            if (r) { conn.Close(); conn.Dispose(); }
        }

        override protected void OnInit(EventArgs e)
        {
            // Handlers must be wired before base.OnInit so they are in place for the postback
            // events.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.lbtDetail.Click += new System.EventHandler(this.lbtDetail_Click);
            this.ibResetFilters.Click += new System.Web.UI.ImageClickEventHandler(this.ibResetFilters_Click);
            this.ibReload.Click += new System.Web.UI.ImageClickEventHandler(this.ibReload_Click);
            this.ibDataSource.Click += new System.Web.UI.ImageClickEventHandler(this.ibDataSource_Click);
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            this.btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
            this.imFirstPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btFirstPage_Upper_Click);
            this.imPrevPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btPrevPage_Upper_Click);
            this.imPrev_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btPrev_Upper_Click);
            this.imNext_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btNext_Upper_Click);
            this.imNextPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btNextPage_Upper_Click);
            this.imLastPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btLastPage_Upper_Click);
            this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
            this.imFirstPage.Click += new System.Web.UI.ImageClickEventHandler(this.btFirstPage_Click);
            this.imPrevPage.Click += new System.Web.UI.ImageClickEventHandler(this.btPrevPage_Click);
            this.imPrev.Click += new System.Web.UI.ImageClickEventHandler(this.btPrev_Click);
            this.imNext.Click += new System.Web.UI.ImageClickEventHandler(this.btNext_Click);
            this.imNextPage.Click += new System.Web.UI.ImageClickEventHandler(this.btNextPage_Click);
            this.imLastPage.Click += new System.Web.UI.ImageClickEventHandler(this.btLastPage_Click);

        }

        private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
        {
            // Only the sort command is handled; other grid commands are ignored.
            if (e.CommandName == "sort")
            {
                Settings.SwapSort(e);
                FillControl(null);
            }
        }

        private void lbtDetail_Click(object sender, System.EventArgs e)
        {
            SqlConnection conn = new SqlConnection(Conn.ConnectionString);
            conn.Open();
            // The row index comes from the hidden field set on the client. Detail columns are
            // reloaded for all current queries on each click.
            FillDetail(Parser.ToInt32(hfDetail.Value), ColumnInfo2.DetailColumns(Settings.Queries, User.Current, conn), conn);
            conn.Close(); conn.Dispose();
        }

        private void btFirstPage_Upper_Click(object sender, ImageClickEventArgs e)
        {
            ignoreChange = true;
            dg.CurrentPageIndex = 0;
            FillControl(null);
        }

        private void btPrevPage_Upper_Click(object sender, ImageClickEventArgs e)
        {
            ignoreChange = true;
            // No lower bound is checked here; the page index just drops by one.
            dg.CurrentPageIndex -= 1;
            FillControl(null);
        }

        private void btPrev_Upper_Click(object sender, ImageClickEventArgs e)
        {
            C.DataGrid_Control Settings = this.Settings;
            // Index of the row whose detail is shown. At the first row the previous item on the
            // page before becomes the last detail and the page steps back; otherwise the row above
            // is shown without refilling the grid.
            int i = Settings.Items_Index_DataSet();
            if (i == 0)
            {
                Settings.LastDetail_ID = Parser.ToInt32(Settings.PrevItem_ID);
                Settings.LastDetail_Form = Parser.ToInt32(Settings.PrevItem_Form);
                ignoreChange = true;
                dg.CurrentPageIndex -= 1;
                FillControl(null);
            }
            else
            {
                SqlConnection conn = new SqlConnection(Conn.ConnectionString);
                conn.Open();
                FillDetail(i - 1, ColumnInfo2.DetailColumns(Settings.Queries, User.Current, conn), conn);
                conn.Close(); conn.Dispose();

            }
        }

        private void btNext_Upper_Click(object sender, ImageClickEventArgs e)
        {
            C.DataGrid_Control Settings = this.Settings;
            int i = Settings.Items_Index_DataSet();
            // Mirror of the step-back logic: at the last row the next item moves to the following
            // page; otherwise the row below is shown.
            if (i == dg.Items.Count - 1)
            {
                Settings.LastDetail_ID = Parser.ToInt32(Settings.NextItem_ID);
                Settings.LastDetail_Form = Parser.ToInt32(Settings.NextItem_Form);
                ignoreChange = true;
                dg.CurrentPageIndex += 1;
                FillControl(null);
            }
            else
            {
                SqlConnection conn = new SqlConnection(Conn.ConnectionString);
                conn.Open();
                FillDetail(i + 1, ColumnInfo2.DetailColumns(Settings.Queries, User.Current, conn), conn);
                conn.Close(); conn.Dispose();

            }
        }

        private void btNextPage_Upper_Click(object sender, ImageClickEventArgs e)
        {
            ignoreChange = true;
            dg.CurrentPageIndex += 1;
            FillControl(null);
        }

        private void btLastPage_Upper_Click(object sender, ImageClickEventArgs e)
        {
            ignoreChange = true;
            dg.CurrentPageIndex = dg.PageCount - 1;
            FillControl(null);
        }

        /// <summary>
        /// The lower toolbar buttons run the same handlers as the upper ones.
        /// </summary>
        private void btFirstPage_Click(object sender, ImageClickEventArgs e)
        {
            btFirstPage_Upper_Click(sender, e);
        }

        private void btPrevPage_Click(object sender, ImageClickEventArgs e)
        {
            btPrevPage_Upper_Click(sender, e);
        }

        private void btPrev_Click(object sender, ImageClickEventArgs e)
        {
            btPrev_Upper_Click(sender, e);
        }

        private void btNext_Click(object sender, ImageClickEventArgs e)
        {
            btNext_Upper_Click(sender, e);
        }

        private void btNextPage_Click(object sender, ImageClickEventArgs e)
        {
            btNextPage_Upper_Click(sender, e);
        }

        private void btLastPage_Click(object sender, ImageClickEventArgs e)
        {
            btLastPage_Upper_Click(sender, e);
        }

        /// <summary>
        /// Builds the search condition for one query. The candidate columns are grid columns marked
        /// searchable by the filter analyzer that exist by name in this query's table, plus checked
        /// detail fields present in its schema.
        /// </summary>
        string SearchCondition(int queryIndex, DataSet schemas, string[] FormInfos_DbName,
            DataSet GridColumns, DataSet DetailColumns, FilterAnalyzer fa, SqlCommand cmd, SqlConnection conn)
        {
            // Clone copies only the structure of the merged table, so rows are added one by one
            // and only three fields are filled.
            DataTable columns = GridColumns.Tables[cAll].Clone();
            DataRow r;
            for (int i = 0; i < GridColumns.Tables[cAll].Rows.Count; i++)
                if (fa.Search(i) && Parser.Contains(GridColumns.Tables[queryIndex], "name", GridColumns.Tables[cAll].Rows[i]["name"].ToString()))
                {
                    r = columns.NewRow();
                    r["dbname2"] = GridColumns.Tables[cAll].Rows[i]["dbname2"];
                    r["type"] = GridColumns.Tables[cAll].Rows[i]["type"];
                    r["validation"] = GridColumns.Tables[cAll].Rows[i]["validation"];
                    columns.Rows.Add(r);
                }
            bool empty = true;
            for (int i = 0; i < chbSearchDetails.Items.Count; i++)
            {
                int n = Parser.ToInt32(chbSearchDetails.Items[i].Value);
                if (chbSearchDetails.Items[i].Selected &&
                    schemas.Tables[queryIndex].Columns.Contains(DetailColumns.Tables[cAll].Rows[n]["dbname"].ToString()))
                {
                    empty = false;
                    r = columns.NewRow();
                    // Detail db names get square brackets added here; grid columns already carry
                    // dbname2.
                    r["dbname2"] = "[" + DetailColumns.Tables[cAll].Rows[n]["dbname"] + "]";
                    r["type"] = DetailColumns.Tables[cAll].Rows[n]["type"];
                    r["validation"] = DetailColumns.Tables[cAll].Rows[n]["validation"];
                    columns.Rows.Add(r);
                }
                // Each checkbox state is saved for its detail column whether or not it is checked
                // or matched the schema, through the command passed in.
                DataSaver ds = new DataSaver("susers_vfc", (int)DetailColumns.Tables[cAll].Rows[n]["id"], cmd);
                ds.Add("search", chbSearchDetails.Items[i].Selected.ToString());
                ds.Execute();
            }
            // The detail list stays open with a minus icon only if at least one checked field
            // matched this query's schema.
            imSearchPlus.Src = empty ? "Images/Plus.gif" : "Images/Minus.gif";
            chbSearchDetails.Style["display"] = C.Controls.Display(!empty);
            return Search.GetCondition(tbSearch.Text, columns, FormInfos_DbName[queryIndex], conn);
        }

        private void btSearch_Click(object sender, System.EventArgs e)
        {
            // A search is a reload: the relations are saved, the page resets to 0 and the grid is
            // refilled.
            ibReload_Click(null, null);
        }

        private void btCancelSearch_Click(object sender, System.EventArgs e)
        {
            tbSearch.Text = "";
            ibReload_Click(null, null);
        }

        private void ibResetFilters_Click(object sender, ImageClickEventArgs e)
        {
            // Each filter drop-down is found by name in the grid as DropDownList1_H,
            // DropDownList2_H and so on, one per column except the last index. Empty drop-downs
            // are skipped, and the rest select their first item.
            for (int i = 0; i < dg.Columns.Count - 1; i++)
            {
                DropDownList ddl = C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg);
                if (ddl.Items.Count > 0)
                {
                    ddl.ClearSelection();
                    ddl.Items[0].Selected = true;
                };
            }
            dg.CurrentPageIndex = 0;
            FillControl(null);
        }

        private void ibReload_Click(object sender, ImageClickEventArgs e)
        {
            // A true result means the saved relations changed. Response.Redirect then ends the
            // request, so the lines below run only when nothing was saved.
            if (ViewFieldInfo.SaveUserRelations(Settings.DataSet, mlb.Selected, C.User.Current))
                // presmerovani je nutne nez se generuji formulare a obsah gridu !
                Response.Redirect("ViewPage.aspx?viewpage=" + ViewPageInfo.QS);
            dg.CurrentPageIndex = 0;
            FillControl(null);
        }

        private void ibDataSource_Click(object sender, ImageClickEventArgs e)
        {
            C.DataGrid_Control Settings = this.Settings;
            // Toggles whether the data source is shown, then refills the grid so the change takes
            // effect.
            Settings.ShowDataSource = !Settings.ShowDataSource;
            FillControl(null);
        }
    }
}
