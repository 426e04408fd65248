/*
 * Shows a paged, sortable and searchable grid of mailbox contacts, and writes the clicked contact
 * as a name and address pair back into a field of the calling page. OnInit opens a database
 * connection and fetches the current user; the Unload handler closes that connection again.
 * Page_Load calls FillControl only on the first request. On postbacks, each navigation, sort,
 * search or refresh handler changes the grid's paging or search state and then calls FillControl.
 * FillControl rebuilds the column template, runs the query, applies filters and search, and fills
 * the grid cells. Paging, sort and display options are kept in ViewState. btDetail_Click reads the
 * row index that client script puts into hfDetail, writes a script response that updates the
 * target field, and ends the response.
 */
using System;
using System.Web.UI; 
using System.Text;
using System.Data;
using DravaTor.C;

namespace DravaTor.Mailbox
{
    public class AddressBook : Page
    {
        /// <summary>
        /// Page state is stored through DravaTor.C.ViewState under the key "VSD" using conn. This
        /// relies on OnInit having opened conn, which the page lifecycle runs before state is
        /// loaded or saved.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        { return DravaTor.C.ViewState.Load("VSD", conn); }

        protected override void SavePageStateToPersistenceMedium(object viewState)
        { DravaTor.C.ViewState.Save("VSD", viewState, conn); }

        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.HtmlControls.HtmlTable PickerTable;
        protected System.Web.UI.WebControls.Literal lCount;
        protected System.Web.UI.WebControls.ImageButton ibRefresh;
        protected System.Web.UI.WebControls.HyperLink hlSearch;
        protected System.Web.UI.WebControls.Literal lSearch;
        protected System.Web.UI.WebControls.TextBox tbSearch;
        protected System.Web.UI.WebControls.Button btSearch;
        protected System.Web.UI.WebControls.Button btCancelSearch;
        protected System.Web.UI.WebControls.Literal lNoEntry;
        protected System.Web.UI.WebControls.DropDownList rpp;
        protected System.Web.UI.WebControls.ImageButton imfp;
        protected System.Web.UI.WebControls.ImageButton impp;
        protected System.Web.UI.WebControls.ImageButton imnp;
        protected System.Web.UI.WebControls.ImageButton imlp;
        protected System.Web.UI.WebControls.Literal lPage;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
        protected System.Web.UI.HtmlControls.HtmlTable SearchTable;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfDetail;
        protected System.Web.UI.WebControls.DataGrid dg;
        protected System.Web.UI.WebControls.Literal title;
        protected System.Web.UI.WebControls.Literal l;
        protected System.Web.UI.WebControls.Button btDetail;
        protected System.Web.UI.WebControls.Button btRefresh;
        protected System.Web.UI.HtmlControls.HtmlGenericControl div;
        protected System.Web.UI.HtmlControls.HtmlImage im;
        protected System.Web.UI.WebControls.Button btSelect;
        protected System.Web.UI.HtmlControls.HtmlGenericControl h4;

        /// <summary>
        /// Both fields are assigned in OnInit. conn stays open for the whole request and is closed
        /// in AddressBook_Unload.
        /// </summary>
        private User user;
        private DbConnection conn;

        #region Page Events

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Busy indicator setup, the first fill and the registration of the script literal l
            // happen only on the first request. On postbacks the grid is restored from ViewState
            // unless an event handler calls FillControl.
            if (!Page.IsPostBack)
            {
                DravaTor.C.Client.Busy_OnLoad(conn.ClientEvents, div);
                FillControl();
                conn.ClientEvents.Register(l); 
            }

            // Runs on every request: the dictionary text is stored in title and also rendered as
            // the white HTML heading in lTitle.
            lTitle.Text = C.ViewFields.Title.Html(title.Text = user.Dictionary[40], "white", user);
            DravaTor.C.Client.SetupBusy(Page);
            DomLib.Setup(Page);
        }
        
        #endregion
        #region Properties

        /// <summary>
        /// Returns a new wrapper on each call, so any state it keeps must live in the ViewState it
        /// is given.
        /// </summary>
        C.DataGrid_Control Settings() 
        { return new C.DataGrid_Control(ViewState, dg, user); }

        /// <summary>
        /// Each of these properties stores its value as a string in ViewState under a short key and
        /// parses it back on read. A missing key is read back through Parser.ToInt32, Parser.ToBool
        /// or Parser.ToString.
        /// </summary>
        public int vf
        {
            get { return Parser.ToInt32(ViewState["vf"]); }

            set { ViewState["vf"] = value.ToString(); }
        }

        /// <summary>
        /// Set to the name column's ID on the first fill, then read on every fill to build the
        /// ColumnInfo used for sorting the query and the DataView.
        /// </summary>
        public int SortColumn
        {
            get { return Parser.ToInt32(ViewState["sci"]); }

            set { ViewState["sci"] = value.ToString(); }
        }

        public string SortDirection
        {
            get { return Parser.ToString(ViewState["sdir"]); }

            set { ViewState["sdir"] = value; }
        }

        public int TitleColumn
        {
            get { return Parser.ToInt32(ViewState["tci"]); }

            set { ViewState["tci"] = value.ToString(); }
        }

        public bool ShowFilters
        {
            get { return Parser.ToBool(ViewState["sf"]); }

            set { ViewState["sf"] = value.ToString(); }
        }

        public bool UseFilterAtOnce
        {
            get { return Parser.ToBool(ViewState["ufao"]); }

            set { ViewState["ufao"] = value.ToString(); }
        }

        public bool ShowGrid
        {
            get { return Parser.ToBool(ViewState["sg"]); }

            set { ViewState["sg"] = value.ToString(); }
        }

        public bool ShowDetails
        {
            get { return Parser.ToBool(ViewState["sd"]); }

            set { ViewState["sd"] = value.ToString(); }
        }

        public bool ShowToolTip
        {
            get { return Parser.ToBool(ViewState["st"]); }

            set { ViewState["st"] = value.ToString(); }
        }

        public bool ShowUpperToolbar
        {
            get { return Parser.ToBool(ViewState["sut"]); }

            set { ViewState["sut"] = value.ToString(); }
        }

        public bool ShowFooter
        {
            get { return Parser.ToBool(ViewState["sfo"]); }

            set { ViewState["sfo"] = value.ToString(); }
        }

        public bool ShowDataSource
        {
            get { return Parser.ToBool(ViewState["sds"]); }

            set { ViewState["sds"] = value.ToString(); }
        }

        public bool NoData
        {
            get { return Parser.ToBool(ViewState["nd"]); }

            set { ViewState["nd"] = value.ToString(); }
        }

        public int LastDetail_ID
        {
            get { return Parser.ToInt32(ViewState["ld"]); }

            set { ViewState["ld"] = value.ToString(); }
        }

        public int LastDetail_ID2
        {
            get { return Parser.ToInt32(ViewState["ld2"]); }

            set { ViewState["ld2"] = value.ToString(); }
        }

        public int LastDetail_Form
        {
            get { return Parser.ToInt32(ViewState["ldf"]); }

            set { ViewState["ldf"] = value.ToString(); }
        }

        public int LastDetail_Form2
        {
            get { return Parser.ToInt32(ViewState["ldf2"]); }

            set { ViewState["ldf2"] = value.ToString(); }
        }

        public int LeftPadding
        {
            get { return Parser.ToInt32(ViewState["lp"]); }

            set { ViewState["lp"] = value.ToString(); }
        }

        #endregion
        #region Public Methods

        public void FillControl()
        {
            // Every call rebuilds the column template, query, filters and cell texts, and then
            // disposes of them. Only grid, control and ViewState state survives between calls.
            C.DataGrid_Control gc = Settings();

            // herstellung der spalten unabhaenging von den anderen spalten
            DravaTor.C.Moduls.Mail f = new DravaTor.C.Moduls.Mail(user, conn);
            f.LoadContacts(QS.ViewPage, user, conn);
            // t holds one row per data column, in a fixed order: name, then email, then each help
            // column. Grid cell j+1 and filter control i+1 map to row j or i, and btDetail_Click
            // relies on cell 1 being the name and cell 2 the email.
            DataTable t = GridColumns.Template();
            t.Rows.Add(f.ColumnInfo_Name.Row(t, f.AddressBook, user));
            t.Rows.Add(f.ColumnInfo_Email.Row(t, f.AddressBook, user));
            foreach (ColumnInfo i in f.HelpColumns_Email)
                t.Rows.Add(i.Row(t, f.AddressBook, user));
            // Grid column 0 is a leading column, so only t.Rows.Count + 1 columns are kept. For
            // example, a template of 4 rows with a grid of 7 columns removes the columns at
            // indexes 5 and 6.
            while (dg.Columns.Count > t.Rows.Count + 1)
                dg.Columns.RemoveAt(t.Rows.Count + 1);

            if (!Page.IsPostBack)
            {
                // Defaults applied only on the first request: sort by name ascending, menu, search
                // controls, an optional search term from the query string, and tooltips.
                SortColumn = f.ColumnInfo_Name.ID;
                SortDirection = "ASC";
                DravaTor.C.Client.InitMenuTable(MenuTable, PickerTable, true, conn);
                ibRefresh.ToolTip = user.Dictionary[773];
                hlSearch.Text = user.Join("", user.Dictionary[843], "...");
                C.DataGrid_Control.SetupSearch(tbSearch, lSearch, btSearch, btCancelSearch, null, user);
                if (Request.QueryString["search"] != null)
                    tbSearch.Text = Request.QueryString["search"];
                lNoEntry.Text = Html.InNobr(user.Dictionary[661]);
                // The assignment inside the call sets the grid's page size to 20 and also passes
                // 20 to fill the rows-per-page list.
                C.QueryBuilder.FillRpp(rpp, dg.PageSize = 20);

                StringBuilder sb = new StringBuilder();
                Client.JavaScript1(sb);
                DravaTor.C.Client.Busy(sb, div, im);
                DravaTor.C.Client.Images(sb, true, false, null, false, user);
                Client.Try1(sb);
                sb.Append("dg_ShowGrid(");
                sb.Append(DravaTor.C.Client.ID(dg));
                sb.Append(", '");
                sb.Append("#e6e6e6");
                sb.Append("');");
                Client.Try2(sb);
                Client.JavaScript2(sb);
                l.Text = sb.ToString();

                imfp.ToolTip = user.Dictionary[357];
                impp.ToolTip = user.Dictionary[747];
                imnp.ToolTip = user.Dictionary[645];
                imlp.ToolTip = user.Dictionary[507];

                // mitfuehren der werkzeugleiste beim horizontalen scrollen
                int padding = 10;
                sb = new StringBuilder();
                sb.Append("var t = ");
                sb.Append(DravaTor.C.Client.ID(Table3));
                // The scroll handler acts only when t.DIF is negative, meaning the toolbar table
                // is wider than the window. The Moving flag stops a second timer from being queued
                // while one is pending. The first move runs after 0 ms, and every later one after
                // 1000 ms.
                sb.Append("; if (t.Moving == null && t.DIF < 0) { t.Moving = true; var n = 0; if (t.Moved) n = 1000; setTimeout('");
                Client.Try1(sb);
                sb.Append(DravaTor.C.Client.ID(imfp, true));
                sb.Append(".style.marginLeft = scrollLeft2() + \"px\"; var t = ");
                sb.Append(DravaTor.C.Client.ID(Table3, true));
                sb.Append("; ");
                sb.Append(DravaTor.C.Client.ID(MenuTable, true));
                // The width follows the visible right edge but never exceeds the grid table. For
                // example, with scrollLeft 300, clientWidth 800 and padding 10, the result is
                // min(1090, Table1.offsetWidth - 2).
                sb.Append(".width = t.width = Math.min(scrollLeft2() + document.body.clientWidth - ");
                sb.Append(padding);
                sb.Append(", ");
                sb.Append(DravaTor.C.Client.ID(Table1, true));
                sb.Append(".offsetWidth - 2); t.Moving = null; t.Moved = true;");
                Client.Try2(sb);
                sb.Append("', n); }");
                conn.ClientEvents.OnScroll.Append(sb);

                // On load the page focuses the search box and resizes the picker. It computes DIF,
                // the free width left beside Table3, which the scroll script tests. It then runs
                // the same scroll script once.
                Client.Try1(conn.ClientEvents.OnLoad);
                conn.ClientEvents.OnLoad.Append(Client.Focus(tbSearch));
                conn.ClientEvents.OnLoad.Append(DravaTor.C.Client.Resize(PickerTable, false));
                conn.ClientEvents.OnLoad.Append("var t = ");
                conn.ClientEvents.OnLoad.Append(DravaTor.C.Client.ID(Table3));
                conn.ClientEvents.OnLoad.Append("; t.DIF = document.body.clientWidth - ");
                conn.ClientEvents.OnLoad.Append(padding);
                conn.ClientEvents.OnLoad.Append(" - t.offsetWidth; ");
                conn.ClientEvents.OnLoad.Append(sb);
                Client.Try2(conn.ClientEvents.OnLoad);
            }

            // The template columns are registered with the address book before the filter analyzer
            // and the query use it.
            f.AddressBook.IncludeIds();
            foreach (DataRow dr in t.Rows)
                f.AddressBook.Include(dr);

            string condition = f.DbCondition;
            FilterAnalyzer fa = new FilterAnalyzer(f.AddressBook, Data.ArrayList(t), user, conn);
            // On postback each filter checkbox i+1 updates the filter for template row i, so the
            // checkboxes must stay in template order.
            if (Page.IsPostBack)
                for (int i = 0; i < fa.Count; ++i)
                {
                    System.Web.UI.HtmlControls.HtmlInputCheckBox cb = C.DataGrid_Control.FindCheckBox(i + 1, dg);
                    fa.Update(t.Rows[i], cb);
                }

            // suche bzw. aufloesen der behandlung fuer alle filterspalten
            SearchAnalyzer sa = new SearchAnalyzer();
            // Trims the search text and writes it back. The cancel button's visibility then also
            // serves as the "search active" flag tested here and before Eval2.
            btCancelSearch.Visible = (tbSearch.Text = tbSearch.Text.Trim()) != "";
            if (btCancelSearch.Visible)
            {
                foreach (DataRow dr in t.Rows)
                    if (fa.Search(dr))
                        sa.Include(dr);

                // suche und zusammenstellung
                sa.Eval(tbSearch.Text, f.AddressBook, user);
            }

            // aufruf des hauptabfrage
            DravaTor.C.Controls.SetDisplay(Table1.Rows[1].Style, true);
            ColumnInfo ci = new ColumnInfo(SortColumn, true, conn);
            DataTable dt;
            try
            {
                // A failing query shows the error and returns at once. The cell filling, paging
                // and disposal below are then skipped for this call.
                dt = Data.Get_Infinite(f.AddressBook.GetQuery(0, false, condition, ci, SortDirection), conn);
                h4.Attributes["queryTime"] = user.FormatTimeSpan(conn.LastQueryDuration);
            }
            catch (Exception x)
            {
                ShowError(x.Message);
                return;
            }
            if (f.AddressBook.Distinct)
                DataSaverSynchro.DistinctEntries(dt); // doppelte eintragungen in der datentabelle rausfiltern
            
            if (btCancelSearch.Visible)
                sa.Eval2(tbSearch.Text, dt, f.AddressBook, condition, ci, SortDirection, user, conn);

            // benutzerbezogener abfragefilter
            condition += f.AddressBook.DbUserCondition.ToString() + sa.DbCondition;
            string view = f.AddressBook.ViewUserCondition.ToString() + sa.ViewCondition;

            // zusammenstellung der datentabelle fuer die anzeige
            DataView dv = f.AddressBook.DataView(dt, view, ci, null, SortDirection);
            // Cells are filled from dv[FirstIndex + i], so FirstIndex must be the DataView
            // position of the current page's first grid item.
            int FirstIndex = gc.DataBind(dv);
            for (int i = 0; i < dg.Items.Count; i++)
            {
                for (int j = 0; j < t.Rows.Count; j++)
                {
                    dg.Items[i].Cells[j + 1].Text = Parser2.FormatValue(dv[FirstIndex + i], t.Rows[j], true, true, false, false, user, conn);
                    // Formatted file and image values contain links to download pages. Because
                    // this page sits one folder deeper, "../" is prefixed so those links still
                    // resolve.
                    if (t.Rows[j]["type"].ToString() == "File" || t.Rows[j]["type"].ToString() == "Image")
                        dg.Items[i].Cells[j + 1].Text = dg.Items[i].Cells[j + 1].Text.Replace("Download.aspx", "../Download.aspx").Replace("DownloadFile.aspx", "../DownloadFile.aspx").Replace("DownloadImage.aspx", "../DownloadImage.aspx");
                }

                // Clicking a row stores its index on the current page, not in the data, in
                // hfDetail and then clicks btDetail. btDetail_Click uses that index to read
                // dg.Items.
                dg.Items[i].Attributes["onclick"] = DravaTor.C.Client.ID(hfDetail) + ".value = '" + i + "'; " + DravaTor.C.Client.ClickButton(btDetail);
                dg.Items[i].Attributes["onmouseover"] = "prov(this, 0);";
                dg.Items[i].Attributes["onmouseout"] = "prou(this, 0);";
                dg.Items[i].Style["cursor"] = DomLib.Hand;
            }
            // The heading shows a count from SearchAnalyzer.Title only when a view condition is
            // active.
            h4.InnerHtml = Html.InNobr(view == "" ? string.Format(user.Dictionary[964], user.Dictionary[172]) : SearchAnalyzer.Title(string.Format(user.Dictionary[964], user.Dictionary[172]), dv.Count, user));

            // Shows shown rows against fetched rows, e.g. "12 / 150" when the view condition
            // leaves 12 of 150 rows.
            lCount.Text = user.Join(" / ", dv.Count, dv.Table.Rows.Count);
            // An empty result has PageCount 0, which is shown as page "1 / 1".
            lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", dg.CurrentPageIndex + 1, dg.PageCount == 0 ? 1 : dg.PageCount));

            bool b;
            // For example, on page 1 of 3 the first and previous buttons are disabled and the next
            // and last buttons are enabled. On page 3 of 3 it is the other way round.
            imfp.Enabled = impp.Enabled = (b = dg.CurrentPageIndex != 0);
            imlp.Enabled = imnp.Enabled = (b = (dg.PageCount != 0 && dg.CurrentPageIndex != dg.PageCount - 1));
            // Row 3 holds lNoEntry and is shown only when the current page has no items. ShowError
            // reuses this row for error text.
            Table1.Rows[3].Visible = dg.Items.Count == 0;

            gc.SetupHeader(Table1, dv, condition, view, ci, SortDirection, hlSearch, PickerTable, tbSearch, btSearch, true, false, true, true, fa, null);
            // Select is offered only while a search is active and at least one row is on the page.
            btSelect.Visible = tbSearch.Text.Length != 0 && dg.Items.Count != 0;

            if (!Page.IsPostBack)
            {
                btSelect.Text = user.Dictionary[1171];
                // Select picks the first item of the current page through the same btDetail path.
                // The "return false" stops the Select button from posting back itself.
                btSelect.Attributes["onclick"] = DravaTor.C.Client.ID(hfDetail) + ".value = '0'; " + DravaTor.C.Client.ClickButton(btDetail) + " return false;";
            }

            // firstCall is true only on the first FillControl call of a page instance. Later calls
            // in the same request pass false.
            DravaTor.C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);
            for (int i = 0; i < t.Rows.Count; ++i)
            {
                System.Web.UI.WebControls.DropDownList ddl = C.DataGrid_Control.FindDropDownList(i + 1, dg);
                if (ddl.Visible && ddl.Items.Count != 0)
                {
                    DravaTor.C.Controls.ddl_InitResizing(ddl, conn.ClientEvents, firstCall);
                    // Appended so that changing a filter dropdown posts back through btRefresh,
                    // which runs FillControl again.
                    ddl.Attributes["onchange"] += DravaTor.C.Client.ddl_ClickButton(btRefresh);
                }
            }

            // free resources
            f.Dispose(); f = null;
            t.Dispose(); t = null;
            sa.Dispose(); sa = null;
            dv.Dispose(); dv = null;
            dt.Dispose(); dt = null;
            // Reached only when the query succeeded. The early return after ShowError leaves
            // firstCall true.
            firstCall = false;
        }

        /// <summary>
        /// Used when the main query throws. It hides the menu row and grid rows 1, 2 and 4, shows a
        /// count of 0 / 0 and puts the message into the no-entry row 3.
        /// </summary>
        private void ShowError(string message)
        {
            MenuTable.Rows[1].Visible = false;
            DravaTor.C.Client.DeactivateMenuTable(MenuTable);
            DravaTor.C.Controls.SetDisplay(Table1.Rows[1].Style, false);
            DravaTor.C.Controls.SetDisplay(Table1.Rows[2].Style, false);
            DravaTor.C.Controls.SetDisplay(Table1.Rows[4].Style, false);
            h4.InnerHtml = Html.InNobr(string.Format(user.Dictionary[964], user.Dictionary[172]));
            lCount.Text = user.Join(" / ", 0, 0);
            lNoEntry.Text = DravaTor.C.Client.ErrorLabel(message, "");
            Table1.Rows[3].Visible = true;
        }
        #endregion

        /// <summary>
        /// Registered in OnInit. The IsDisposed check skips closing a connection that is already
        /// disposed.
        /// </summary>
        private void AddressBook_Unload(object sender, System.EventArgs e)
        {
            if (!conn.IsDisposed)
            {
                conn.Close();
                conn.Dispose();
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Handlers are wired first, then the base runs, then the connection is opened and the user
        /// fetched. Both are needed by ViewState loading and by Page_Load.
        /// </summary>
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
            //
            InitializeComponent();
            base.OnInit(e);

            conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();
            user = DravaTor.C.User.Current;
            Unload +=new EventHandler(AddressBook_Unload);
        }
		
        /// <summary>
        /// Erforderliche Methode für die Designeruntertsützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {    
            this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            this.btDetail.Click += new System.EventHandler(this.btDetail_Click);
            this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            this.btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
            this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
            this.rpp.SelectedIndexChanged += new System.EventHandler(this.rpp_SelectedIndexChanged);
            this.imfp.Click += new System.Web.UI.ImageClickEventHandler(this.imfp_Click);
            this.impp.Click += new System.Web.UI.ImageClickEventHandler(this.impp_Click);
            this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
            this.imlp.Click += new System.Web.UI.ImageClickEventHandler(this.imlp_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        #region Eventhandler

        /// <summary>
        /// A new page instance is created per request, so this flag starts true for each request.
        /// </summary>
        private bool firstCall = true;

        private void btRefresh_Click(object sender, System.EventArgs e)
        { FillControl(); }

        private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        { FillControl(); }

        /// <summary>
        /// A new search starts at the first page, since the old page index may be beyond the new
        /// result.
        /// </summary>
        private void btSearch_Click(object sender, System.EventArgs e)
        { dg.CurrentPageIndex = 0; FillControl(); }

        private void btCancelSearch_Click(object sender, System.EventArgs e)
        { dg.CurrentPageIndex = 0; tbSearch.Text = ""; FillControl(); }

        /// <summary>
        /// Only the "sort" command is handled. SwapSort gets the event data and FillControl then
        /// rebuilds the grid with the resulting sort.
        /// </summary>
        private void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
        {
            if (e.CommandName == "sort")
            { Settings().SwapSort(e); FillControl(); }
        }

        private void rpp_SelectedIndexChanged(object sender, System.EventArgs e)
        { dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue); FillControl(); }

        private void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        { dg.CurrentPageIndex = 0; FillControl(); }

        /// <summary>
        /// The previous-page button never moves below page 0. The next-page button relies on
        /// FillControl disabling it on the last page.
        /// </summary>
        private void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        { if (dg.CurrentPageIndex > 0) dg.CurrentPageIndex -= 1; FillControl(); }

        private void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        { dg.CurrentPageIndex += 1; FillControl(); }

        private void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        { dg.CurrentPageIndex = dg.PageCount - 1; FillControl(); }

        /// <summary>
        /// FillControl does not run before this handler on a postback, so dg.Items and their cell
        /// texts come from ViewState. hfDetail indexes rows of the current page only.
        /// </summary>
        private void btDetail_Click(object sender, System.EventArgs e)
        {
            // speichert den wert des ausgewaehlten datensatzes
            int index = Parser.ToInt32(hfDetail.Value);
            StringBuilder s = new StringBuilder();
            DravaTor.C.Client.Scripts(s);
            Client.JavaScript1(s);
            // Cell 2 (email) and cell 1 (name) are decoded and combined into an Email.Mailbox. Its
            // string is written by script into the field named by the "tb" query parameter.
            DravaTor.C.Picker.UpdateValue(Request.QueryString["tb"], new Email.Mailbox(C.Picker.DecodeValue(dg.Items[index].Cells[2].Text, null, null, null, false, false, user), C.Picker.DecodeValue(dg.Items[index].Cells[1].Text, null, null, null, false, false, user)).ToString(), true, s);
            DravaTor.C.Picker.FireEvent(Request.QueryString["tb"], "change", s);
            Client.JavaScript2(s);
            
            // antwortet
            Response.Write(s.ToString());
            // The response is ended here with only the script, so the page itself is not rendered
            // after a pick.
            DravaTor.C.Client.Close(Response);
        }
        #endregion
    }
}
