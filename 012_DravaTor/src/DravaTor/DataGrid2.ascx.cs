/*
 * A user control that shows a query's results as a paged, sortable grid, with a date range, filter
 * rows, a rows-per-page list, Excel export and a switch that loads no data. A caller first runs
 * one of the InitControl overloads, which copy settings from a view-field or column info object,
 * and then FillControl. Page_Load reads qb and user, so InitControl must come before the Load
 * event. Every path ends in the private Update(save, beforePrint): it rebuilds the query
 * condition, fills the grid and its client script, and, when saving, writes paging, sort, dates
 * and NoData to the user's susers_vf row.
 */
namespace DravaTor {
	using System;
	using System.Data;
	using System.Text;
	using System.IO;
    using System.Collections;
	using System.Web.UI.WebControls;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using DravaTor.C;

	/// <summary>
	/// Its fields are the page's server controls plus settings that InitControl copies from the
	/// info object; they are not kept across postbacks unless they are held in ViewState.
	/// </summary>
	public class _DataGrid2 : System.Web.UI.UserControl {
        protected HtmlTable MenuTable;
        protected ImageButton ibRefresh;
        protected Literal l;
        protected HtmlGenericControl from;
        protected HtmlGenericControl to;
        protected HtmlGrid dg;
        protected DatePicker d1;
        protected DataList dl;
        protected HtmlTable DateTable;
        protected HtmlGenericControl h4;
        protected Literal lXml;
        protected Label lblMessage;
        protected HtmlTable Table2;
        protected HtmlTable Table1;
        protected Literal f0;
        protected HtmlAnchor a;
        protected Literal lFilters;
        protected Button btRefresh;
        protected Literal snap;
        protected Literal snap2;
        protected HtmlGenericControl lbl;
        protected Literal lCount;
        protected DropDownList rpp;
        protected ImageButton imfp;
        protected ImageButton impp;
        protected ImageButton imnp;
        protected ImageButton imlp;
        protected Literal lPage;
        protected HtmlTable Table3;
        protected HtmlTable ToolbarTable;
        protected DatePicker d2;
        protected ImageButton ibExcel;
        protected DropDownList period;
        protected ImageButton ibDataSource;
        /// <summary>
        /// Set from the info object's ID; Page_Load uses it to name the client variable DG{id}.
        /// </summary>
        private int id;
        /// <summary>
        /// Only the column-info overload sets this; Page_Load passes it to eci.SetupSnap.
        /// </summary>
        private int index;
        private DravaTor.C.QueryBuilder qb;
        private String name;
        private String name2;
        private bool showgrid;
        private bool filltimegaps;
        private bool showfooter;
        private bool denyexport;
        /// <summary>
        /// A table of saved per-user grid settings; Update looks up the row for qb.ID in it.
        /// </summary>
        private Hashtable users_vf;
        private DravaTor.C.User user;
        private DbConnection conn;

		/// <summary>
		/// Builds a script that declares Q{qb.ID} and DG{id}, both holding the grid's client id,
		/// and puts it in front of snap2's text. For example, ClientID "x", qb.ID 7 and id 3 give
		/// "var Q7 = 'x_dg'; var DG3 = 'x_dg';".
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
            if (eci != null) {
                eci.SetupSnap(index, snap, snap2, Table1, f0, null, null);
            }
            StringBuilder sb = new StringBuilder();
            Client.JavaScript1(sb);
            sb.Append("var Q");
            sb.Append(qb.ID);
            sb.Append(" = '");
            sb.Append(ClientID);
            sb.Append("_dg'; ");
            sb.Append("var DG");
            sb.Append(id);
            sb.Append(" = '");
            sb.Append(ClientID);
            sb.Append("_dg';");
            Client.JavaScript2(sb);
            // name2 is added only when Update has hidden Table1 because the result was empty.
            if (name2 != null && !Table1.Visible) {
                sb.Append(name2);
            }
            snap2.Text = sb.ToString() + snap2.Text;
            // A postback raised by any filter row's ddl or ddl2 refreshes and saves the grid once;
            // the break stops a second Update for later rows.
            if (Page.IsPostBack) {
                foreach (DataListItem i in dl.Items) {
                    DropDownList d = (DropDownList)i.FindControl("ddl");
                    DropDownList d2 = (DropDownList)i.FindControl("ddl2");
                    if (Client.IsPostBack(d) || Client.IsPostBack(d2)) {
                        Update(true,false);
                        break;
                    }
                }
            }
            // View state is turned off for these labels, so they are rebuilt on each request from
            // the date column name and the dictionary.
            if (qb.DateColumnInfo.ID != 0) {
                from.EnableViewState = to.EnableViewState = false;
                from.InnerText = Parser.ToUpper(user.Translate(qb.DateColumnInfo.Name), true) + ":";
                to.InnerText = user.Dictionary[985]  + ":";
            }
		}
        public HtmlTable _Table2 { get { return Table2; } }
		public DateTime Date1 { get { return d1.Value; } }
		public DateTime Date2 { get { return d2.Value; } }
		public String Filters { 
			get { return lFilters.Text; }
			set { lFilters.Text = value; }
		}
        public String XmlPath {
            get { return lXml.Text; }
            set { lXml.Text = value; }
        }
		/// <summary>
		/// Holds the base condition string, taken before filters are applied, in ViewState. The
		/// private Update starts qb.DbCondition afresh from this value on every call.
		/// </summary>
		private String SystemCondition {
			get { return Parser.ToString(ViewState["sc"]); }
			set { ViewState["sc"] = value; }
		}
		/// <summary>
		/// The id of this user's susers_vf row. It is stored as a string and read back through
		/// Parser.ToInt32.
		/// </summary>
		private int vf {
			get { return Parser.ToInt32(ViewState["vf"]); }
			set { ViewState["vf"] = value.ToString(); }
		}
        /// <summary>
        /// When true, the grid is filled from an empty DataTable. ibDataSource toggles it, and
        /// Update resets it on pages that are not a Form.
        /// </summary>
        private bool NoData {
            get { return Parser.ToBool(ViewState["nd"]); }
            set { ViewState["nd"] = value.ToString(); }
        }
        /// <summary>
        /// The view-field overload leaves eci null and index 0. As a result, Page_Load skips
        /// SetupSnap and ibRefresh takes the plain Update path.
        /// </summary>
        internal void InitControl(DravaTor.C.QueryBuilder qb, DravaTor.C.ExtendedViewFieldInfo evi, int i) {
            id = evi.ID(i);
            this.qb = qb;
            name = evi.Name(i);
            showgrid = evi.ShowGrid(i);
            filltimegaps = evi.FillTimeGaps(i);
            showfooter = evi.ShowFooter(i);
            // Export is denied only when the info object asks for it and the user has no
            // administrator rights.
            denyexport = evi.DenyExport(i) && !evi.user.AdministratorRights;
            users_vf = evi.users_vf;
            user = evi.user;
            conn = evi.conn;
            AnalyzeName();
            h4.EnableViewState = false;
            h4.InnerHtml = Html.InNobr(name);
        }
        /// <summary>
        /// Registers Table1's client id with eci under index i, and keeps eci for SetupSnap and
        /// ibRefresh.
        /// </summary>
        internal void InitControl(DravaTor.C.QueryBuilder qb, DravaTor.C.ExtendedColumnInfo eci, int i) {
            eci.SaveControl(i, Table1.ClientID);
            this.eci = eci;
            id = eci.ID(i);
            index = i;
            this.qb = qb;
            name = eci.Name(i);
            showgrid = eci.ShowGrid(i);
            filltimegaps = eci.FillTimeGaps(i);
            showfooter = eci.ShowFooter(i);
            denyexport = eci.DenyExport(i) && !eci.user.AdministratorRights;
            users_vf = eci.users_vf;
            user = eci.user;
            conn = eci.conn;
            AnalyzeName();
            h4.EnableViewState = false;
            h4.InnerHtml = Html.InNobr(name);
        }
        /// <summary>
        /// For users without administrator rights, a name of the form "|a|b" is split: for example,
        /// "|Orders|note" gives name "Orders" and name2 "note". If there is no second '|', the name
        /// is unchanged. "|A|" gives name2 "", which is not null, so an empty result still hides
        /// Table1.
        /// </summary>
        internal void AnalyzeName() {
            if (!user.AdministratorRights && name.Length > 2 && name.StartsWith("|")) {
                int i = name.IndexOf('|', 1);
                if (i != -1) {
                    name2 = name.Substring(i + 1);
                    name = name.Substring(1, i - 1);
                }
            }
        }
        /// <summary>
        /// Hides the second cell of each Table1 row and sets the width only when it is non-zero. It
        /// then runs the first Update without saving.
        /// </summary>
        internal void FillControl(DravaTor.C.ExtendedViewFieldInfo evi, int i) {
            foreach (HtmlTableRow r in Table1.Rows) {
                r.Cells[1].Visible = false;
            }
            evi.SetupFirst(Table1, null, a, i);
            if (evi.Width(i) != 0) {
                Table2.Width = evi.Width(i).ToString();
            }
            Update(evi, false);
        }

        /// <summary>
        /// Unlike the view-field path, this one goes through Update(eci, ...), which calls
        /// qb.UpdateCondition before the condition is captured.
        /// </summary>
        internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i) {
            Table1.Rows[1].Cells[2].Style["padding-left"] = "4px";
            eci.SetupFirst(Table1, a, lbl, i);
            if (eci.Width(i) != 0) {
                Table2.Width = eci.Width(i).ToString();
            }
            Update(eci, false, false);
        }
        internal void Update(DravaTor.C.ExtendedViewFieldInfo evi, bool beforePrint) {
            SystemCondition = qb.DbCondition.ToString();
            Update(false, beforePrint);
        }
        /// <summary>
        /// UpdateCondition runs first so that SystemCondition reflects the current form values,
        /// which ibRefresh has just read.
        /// </summary>
        internal void Update(DravaTor.C.ExtendedColumnInfo eci, bool save, bool beforePrint) {
            qb.UpdateCondition();
            SystemCondition = qb.DbCondition.ToString();
            Update(save, beforePrint);
        }
        /// <summary>
        /// Sets up the toolbar, dates and stored settings only once, runs the query and renders the
        /// grid. Any error is shown in place of the grid, and the settings are saved only when save
        /// is true.
        /// </summary>
        private void Update(bool save, bool beforePrint) {
            System.Data.DataTable dataTable = null;
            // The same command serves the DataSaver calls and fa.Save, and it is disposed when
            // Update ends.
            using (DbCommand c = new DbCommand(conn)) {
                // This setup runs only on the first Update of a non-postback request; firstCall is
                // cleared at the end of Update.
                if (firstCall && !Page.IsPostBack) {
                    DravaTor.C.Client.InitMenuTable(MenuTable, null, true, conn);
                    ibRefresh.ToolTip = user.Dictionary[773];
                    ibExcel.Visible = !denyexport;
                    if (ibExcel.Visible) {
                        ibExcel.ToolTip = user.Join("", user.Dictionary[335], "...");
                    }
                    DateTable.Visible = (qb.DateColumnInfo.ID != 0);
                    if (DateTable.Visible) {
                        d1.Time = d2.Time = false;
                        d1.SetDay(1);
                        DravaTor.C.FilterAnalyzer.Fill(period, user);
                        // qb.From is evaluated and then parsed. If this throws, d1 keeps the value
                        // it had after SetDay(1).
                        try {
                            String s = qb.From;
                            DravaTor.C.StringAnalyzer.Eval(ref s, null, null, null, null, null, false, false, user, conn);
                            d1.Value = Parser.ToDateTime2(s);
                        }
                        catch {}
                        try {
                            String s = qb.To;
                            DravaTor.C.StringAnalyzer.Eval(ref s, null, null, null, null, null, false, false, user, conn);
                            d2.Value = Parser.ToDateTime2(s);
                        }
                        catch { }
                        // A date change, or picking a period whose value is not '0', clicks the
                        // hidden btRefresh, which posts back to btRefresh_Click and so calls
                        // Update(true, false).
                        d1.OnChange = d2.OnChange = DravaTor.C.Client.ClickButton(btRefresh);
                        period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + DravaTor.C.Client.ddl_ClickButton(btRefresh) + " } return false;";
                    }
                    // The defaults are page 0 and 10 rows per page, unless a saved row overrides
                    // them below.
                    dg.CurrentPageIndex = 0;
                    dg.PageSize = 10;
                    DataRow r = Data.DataRow(users_vf, qb.ID);
                    if (r != null) {
                        vf = (int)r["id"];
                        // Saved page index and size are restored only outside Form pages; on a
                        // Form the defaults stay.
                        if (!(Page is Form)) {
                            dg.CurrentPageIndex = DravaTor.C.DataGrid_Control.ParsePageIndex(r["currentpageindex"]);
                            dg.PageSize = DravaTor.C.DataGrid_Control.ParsePageSize(r["recordsperpage"]);
                        }
                        dg.SortColumn = Parser.ToInt32(r["sortcolumn"]);
                        dg.SortDirection = r["sortdirection"].ToString();
                        // Dates are restored only when both are stored. The end date is applied
                        // only if qb.SaveTo is set.
                        if (r["fromdate"] != DBNull.Value && r["todate"] != DBNull.Value) {
                            d1.Value = (DateTime)r["fromdate"];
                            if (qb.SaveTo) {
                                d2.Value = (DateTime)r["todate"];
                            }
                        }
                        NoData = Parser.ToBool(r["nodata"]);
                    } else {
                        // With no saved row, a new one is written with the current defaults, and
                        // the id that Execute returns becomes vf.
                        DataSaver s = new DataSaver("susers_vf", 0, c);
                        s.Add("userid", user.ID);
                        s.Add("query", qb.ID);
                        s.Add("currentpageindex", dg.CurrentPageIndex);
                        s.Add("recordsperpage", dg.PageSize);
                        s.Add("nodata", NoData.ToString());
                        vf = s.Execute();
                    }
                    // The rows-per-page list is filled around the current page size; its onchange
                    // also clicks btRefresh.
                    DravaTor.C.QueryBuilder.FillRpp(rpp, dg.PageSize);
                    rpp.Attributes["onchange"] = DravaTor.C.Client.ddl_ClickButton(btRefresh);
                    DravaTor.C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);
                    imfp.ToolTip = user.Dictionary[357];
                    impp.ToolTip = user.Dictionary[747];
                    imnp.ToolTip = user.Dictionary[645];
                    imlp.ToolTip = user.Dictionary[507];
                }
                // The data-source toggle exists only on Form pages; on other pages NoData is
                // forced back to false on each Update.
                ibDataSource.Visible = Page is Form;
                if (ibDataSource.Visible) {
                    ibDataSource.ToolTip = user.Dictionary[NoData ? 877 : 1098];
                } else {
                    NoData = false;
                }
                // The condition is rebuilt from SystemCondition before the filters and the date
                // range are applied.
                qb.DbCondition = new StringBuilder();
                qb.DbCondition.Append(SystemCondition);
                DravaTor.C.FilterAnalyzer fa = new DravaTor.C.FilterAnalyzer(qb, dl, d1, d2, firstCall, user, conn);
                DravaTor.C.FilterAnalyzer.Eval(period, d1, d2);
                fa.AllowAjax = false;
                if (qb.DateColumnInfo.ID != 0) {
				    qb.IncludeDateCondition(d1.Value, d2.Value);
			    }
                // The grid fills its width only when FillControl set no width on Table2.
                bool fillWidth = Table2.Width.Length == 0;
                try {
                    // The class is removed so that "gempty", set by a previous failed Update, does
                    // not stay.
                    Table2.Rows[1].Cells[0].Attributes.Remove("class");
                    // The temp XML file is created only once: XmlPath is kept in lXml and reused
                    // on later calls.
                    if (beforePrint && XmlPath.Length == 0) {
                        DravaTor.C.Temp.Add(XmlPath = Path.GetTempFileName(),conn);
                    }
                    // When NoData is set, an empty table is used and the footer is turned off. The
                    // XML path is passed only before printing, and the pager row Table2.Rows[2]
                    // only on Form pages.
                    StringBuilder sb = new StringBuilder(dg.FillDataGrid2(qb, dataTable = (NoData ? new System.Data.DataTable() : qb.DataTable(false, filltimegaps,lblMessage)), h4, true, showgrid, !NoData && showfooter, beforePrint ? XmlPath : null, fillWidth, lCount, Page is Form ? Table2.Rows[2] : null, lPage, imfp, impp, imnp, imlp, lblMessage, user, conn));
                    // In NoData mode, the dictionary text 661 in the output is replaced by a link
                    // that clicks ibDataSource.
                    if (NoData) {
                        l.Text = sb.ToString().Replace(user.Dictionary[661], "<a href=\"javascript:\" class=\"lf\" onclick=\"" + DravaTor.C.Client.ClickButton(ibDataSource.ClientID) + " return false;\"><img src=\"Images/DataGrid/DataSource.gif\" width=\"24\" height=\"19\" border=\"0\" align=\"absmiddle\" style=\"margin-right:4px\">" + user.Join("", user.Dictionary[877], "...")+"</a>");
                    } else {
                        // Emits {h4.ClientID}_Go(id, e). FormPath.Url receives the literal "' + id
                        // + '", so the generated script joins in the id at run time. On Form pages
                        // the function calls jsSaveForm; on other pages it calls jsWait with a
                        // message.
                        Client.JavaScript1(sb);
                        sb.Append("function ");
                        sb.Append(h4.ClientID);
                        sb.Append("_Go(id, e) { cancelBubble2(e); var url = '");
                        sb.Append(DravaTor.C.FormPath.Url(qb.FormInfo.ID,"' + id + '"));
                        sb.Append("' + scrollUrl2(); return ");
                        if (Page is Form) {
                            sb.Append("jsSaveForm(url, e);");
                        } else {
                            sb.Append("jsWait(url, '");
                            sb.Append(Client.Text(user.Dictionary[734]));
                            sb.Append("');");
                        }
                        sb.Append(" }");
                        Client.JavaScript2(sb);
                        l.Text = sb.ToString();
                    }
                    // Runs only after a successful fill; it saves the filter rows and exposes
                    // their text through Filters.
                    fa.Save(dl, null, conn.ClientEvents, firstCall, c);
                    Filters = fa.Filters;
                    ibExcel.Visible = !denyexport;
                } catch (Exception e) {
                    ibExcel.Visible = false;
                    Table2.Rows[1].Cells[0].Attributes["class"] = "gempty";
                    l.Text = e.Message;
                }
                // Writes paging, sort, dates and NoData to the row that vf points to.
                if (save) {
                    DataSaver s = new DataSaver("susers_vf", vf, c);
                    s.Add("currentpageindex", dg.CurrentPageIndex);
                    s.Add("recordsperpage", dg.PageSize);
                    s.Add("sortcolumn", dg.SortColumn);
                    s.Add("sortdirection", dg.SortDirection);
                    s.Add("fromdate", d1.Value);
                    s.Add("todate", d2.Value);
                    s.Add("nodata", NoData.ToString());
                    s.Execute();
                }
            }
            // dataTable stays null if the query threw before it was assigned, and then Table1
            // stays visible.
            if (name2 != null && dataTable != null && dataTable.Rows.Count == 0) {
                Table1.Visible = false;
            } else {
                Table1.Visible = true;
            }
            if (dataTable != null) {
                dataTable.Dispose();
                dataTable = null;
            }
            // Later Update calls in the same request skip the first-time setup and pass false for
            // firstCall.
            firstCall = false;
        }
		/// <summary>
		/// The grid's lbt click is wired here, next to the other handlers, so that it is in place
		/// before postback events are raised.
		/// </summary>
		protected override void OnInit(System.EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
			dg.lbt.Click += new EventHandler(lbt_Click);
		}

		private void InitializeComponent() {
	        this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
            this.ibExcel.Click += new System.Web.UI.ImageClickEventHandler(this.ibExcel_Click);
            this.ibDataSource.Click += new System.Web.UI.ImageClickEventHandler(this.ibDataSource_Click);
            this.rpp.SelectedIndexChanged += new System.EventHandler(this.rpp_SelectedIndexChanged);
            this.imfp.Click += new System.Web.UI.ImageClickEventHandler(this.imfp_Click);
            this.impp.Click += new System.Web.UI.ImageClickEventHandler(this.impp_Click);
            this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
            this.imlp.Click += new System.Web.UI.ImageClickEventHandler(this.imlp_Click);
            this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            this.Load += new System.EventHandler(this.Page_Load);
		}
        /// <summary>
        /// Disposes the QueryBuilder that was passed to InitControl, so the control owns it from
        /// then on.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            if (qb != null) {
                qb.Dispose();
                qb = null;
            }
        }
		#region KEY
        /// <summary>
        /// Stays null on the view-field path; ibRefresh and Page_Load test it to choose their path.
        /// </summary>
        private DravaTor.C.ExtendedColumnInfo eci = null;
        private bool firstCall = true;
		#endregion
		#region EVENTS
		private void btRefresh_Click(object sender, System.EventArgs e) {
			Update(true, false);
        }
        /// <summary>
        /// On the column path, Page must be a Form. Its values are read first, so that Update(eci,
        /// ...) rebuilds the condition from them. The other path reuses the stored SystemCondition.
        /// </summary>
        private void ibRefresh_Click(object sender, ImageClickEventArgs e) {
            if (eci != null) {
                Form form = (Form)Page;
                form.GetValuesFromForm(false);
                Update(eci,true, false);
            } else {
                Update(true,false);
            }
        }
        /// <summary>
        /// Refreshes and saves, then describes each exported column as a row whose dbname is c0,
        /// c1, and so on, in the order keys, date key, virtual columns. This order matches the
        /// columns of dg.data.
        /// </summary>
        private void ibExcel_Click(object sender, ImageClickEventArgs e) {
            Update(true,false);
            System.Data.DataTable t = new System.Data.DataTable();
            t.Columns.Add("type");
            t.Columns.Add("validation");
            t.Columns.Add("dbname");
            t.Columns.Add("name");
            t.Columns.Add("alignment",typeof(int));
            t.Columns.Add("istime",typeof(bool));
            t.Columns.Add("colorpicker", typeof(bool)); 
            int i = 0;
            if (qb.Keys != null) { 
                foreach(DravaTor.C.VirtualColumn vc in qb.Keys) {
                    t.Rows.Add(vc.ColumnInfo.Type, vc.ColumnInfo.Validation, "c" + i, vc.Name, vc.Alignment, false, vc.ColorPicker);
                    i++;
                }
            }
            if (qb.DateKey.ColumnInfo.ID != 0) {
                t.Rows.Add("TextBox", "String", "c" + i, qb.DateKey.Name, qb.DateKey.Alignment, false, false);
                i++;
            }
            foreach (DataRow r in qb.VirtualColumns.Rows) {
                string[] s = r["name"].ToString().Split('@');
                // Virtual columns whose '@'-split name has 3 parts, or 4 parts with a non-blank
                // third part, get no row.
                if (s.Length == 3 || (s.Length == 4 && s[2].Trim().Length > 0)) {
                } else {
                    // Type 12 takes its type from DbType.GetType; other types export as "Double".
                    // istime and colorpicker apply only to TextBox columns.
                    t.Rows.Add("TextBox", (int)r["type"] == 12 ? DbType.GetType(r["type1"].ToString(), r["validation"].ToString()) : "Double", "c" + i, r["name"], Parser.ToInt32(r["alignment"]), r["type1"].ToString() == "TextBox" && r["validation"].ToString() == "Time", r["type1"].ToString() == "TextBox" && Parser.ToBool(r["colorpicker"])); ;
                }
                // i still advances for skipped columns, so later dbnames keep their position. For
                // example, with two keys, a date key and a skipped first virtual column, the next
                // virtual column is c4.
                i++;
            }
            foreach (DataRow r in t.Rows) {
                r["name"] = qb.Name(r);
            }
            using (DravaTor.C.Moduls.OfficeExcel x = new DravaTor.C.Moduls.OfficeExcel(user, conn)) {
                try {
                    x.Open();
                    // Exports the data that the Update call above loaded into the grid.
                    x.DataGrid_To_Excel(t,dg.data.DefaultView, false);
                    x.Save(false);
                    Page.RegisterClientScriptBlock("OpenFile", DravaTor.C.Client.JavaScript_OnLoad(DravaTor.C.Client.Open(DravaTor.C.Attachment.FileUrl(x.path, Html.RemoveTags(h4.InnerHtml) + ".xls", ""))));
                } catch {

                }
            }
            t.Dispose();
            t = null;
        }
        /// <summary>
        /// Going back to page 0 keeps the index in range when the row count changes after the
        /// switch.
        /// </summary>
        private void ibDataSource_Click(object sender, ImageClickEventArgs e) {
            dg.CurrentPageIndex = 0;
            NoData = !NoData;
            Update(true, false);
        }
        /// <summary>
        /// Applies the page size chosen in rpp before refreshing, so that this refresh does not use
        /// a stale size.
        /// </summary>
        private void lbt_Click(object sender, EventArgs e) {
            dg.PageSize = DravaTor.C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
            Update(true, false);
        }
        /// <summary>
        /// Only sets the size; the refresh comes from rpp's onchange, which clicks btRefresh.
        /// </summary>
        private void rpp_SelectedIndexChanged(object sender, EventArgs e) {
            dg.PageSize = DravaTor.C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
        }
        private void imfp_Click(object sender, ImageClickEventArgs e) {
            dg.CurrentPageIndex = 0;
            Update(true, false);
        }
        private void impp_Click(object sender, ImageClickEventArgs e) {
            // The page index is kept from going below 0.
            if (dg.CurrentPageIndex > 0) {
                dg.CurrentPageIndex--;
            }
            Update(true, false);
        }
        private void imnp_Click(object sender, ImageClickEventArgs e) {
            dg.CurrentPageIndex++;
            Update(true, false);
        }
        /// <summary>
        /// PageCount comes from the grid's previous fill; for example, 5 pages give index 4.
        /// </summary>
        private void imlp_Click(object sender, ImageClickEventArgs e) {
            dg.CurrentPageIndex = dg.PageCount - 1;
            Update(true, false);
        }
        #endregion
    }
}
