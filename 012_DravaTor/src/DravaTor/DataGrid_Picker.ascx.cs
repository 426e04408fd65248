/*
 * Shows a paged, filterable and searchable grid of records in a popup window; clicking a row
 * writes that row's values into controls of the opener window and closes the popup. InitControl
 * must run first, because it stores the form ID and a resize script in attributes of the grid dg
 * that FillControl and the click handler read back. FillControl does most of the work. On the
 * first request it sets up the title, sort, query source and client scripts. On every request it
 * builds the filter and search conditions, counts and binds the records, and formats the cells.
 * The paging, sort, search, reset and reload handlers change the page index or the search text,
 * then call FillControl again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
    {
    public abstract class DataGrid_Picker: System.Web.UI.UserControl
        {
        protected DropDownList ddlRpp;
        protected Label
            lblTitle;
        protected HtmlTable
            Table1;
        protected TextBox
            tbSearch;
        protected Literal
            lJavaScript;
        protected Button
            btSearch;
        protected Literal
            lSearch,
            lNoEntry,
            lPage,
            lFound;
        protected Button
            btCancelSearch;
        protected HtmlTable
            ToolbarTable;
        /// <summary>
        /// Receives the zero-based grid row index of the clicked cell, set by each cell's onclick
        /// script before it clicks lbtDetail.
        /// </summary>
        protected HtmlInputHidden
            hfDetail;
        /// <summary>
        /// Clicked from cell onclick scripts to post back into lbtDetail_Click for the row whose
        /// index is in hfDetail.
        /// </summary>
        protected LinkButton
            lbtDetail;
        protected HtmlTable
            Table3;
        protected ImageButton
            imFirstPage,
            imPrevPage,
            imNextPage,
            imLastPage;
        protected HtmlTable
            MenuTable;
        /// <summary>
        /// Column 0 is not a data column: data column j of GridColumns is rendered in cell j + 1
        /// and filtered through header controls DropDownList(j+1)_H and CheckBox(j+1).
        /// </summary>
        protected DataGrid
            dg;
        protected HtmlTable
            Table4;
        protected ImageButton
            ibResetFilters;
        protected ImageButton
            ibReload;
        protected HyperLink
            hlSearch;
        protected HtmlTable
            SearchTable;
        protected HyperLink
            hlNewRecord;
        /// <summary>
        /// On the first load a script fills this from the innerText of the opener element named by
        /// the "ids" query value. lbtDetail_Click then reads it as alternating database names and
        /// opener control IDs.
        /// </summary>
        protected HtmlInputHidden
            hfIDs;
        protected HyperLink
            hlFilter;

        private void Page_Load(object sender, EventArgs e)
            {
            }
        /// <summary>
        /// Kept as an attribute of dg and parsed back on each read, so InitControl must have set it
        /// before FillControl or lbtDetail_Click use it.
        /// </summary>
        int nID
            {
            get
                { return Parser.ToInt32(dg.Attributes["nID"]); }
            set
                { dg.Attributes["nID"] = value.ToString(); }
            }

        /// <summary>
        /// Script that resizes the window to fit the table. It is stored on dg so FillControl can
        /// embed it in the menu and search toggle scripts.
        /// </summary>
        string ResizeWindowScript
            {
            get
                { return dg.Attributes["ResizeWindowScript"]; }
            set
                { dg.Attributes["ResizeWindowScript"] = value; }
            }
        /// <summary>
        /// Each read builds a new DataGrid_Control over dg. A value written through one instance,
        /// such as CurrentPageIndex in the paging handlers, reaches FillControl's instance only
        /// through dg.
        /// </summary>
        public C.DataGrid_Control Settings
            {
            get
                { return new C.DataGrid_Control(dg, null, null); }
            }

        /// <summary>
        /// Must be called before FillControl. It records the form ID and resize script and trims
        /// surplus grid columns to match the picker column list.
        /// </summary>
        public void InitControl(int nID, HtmlTable table)
            {
            this.nID = nID;
            // The resize call is wrapped in try/catch so a client error while resizing does not
            // stop the scripts that embed it.
            ResizeWindowScript = "try {" + Client.ResizeTo_Script(table) + "} catch (e) {}";

            DataTable GridColumns = ColumnInfo2.GridColumns_Picker(nID, null);
            // Keeps the leading non-data column plus one column per GridColumns row. Example: with
            // 4 picker columns and 7 grid columns, index 5 is removed twice, leaving 5 columns.
            while (dg.Columns.Count > GridColumns.Rows.Count + 1)
                dg.Columns.RemoveAt(GridColumns.Rows.Count + 1);
            }
        /// <summary>
        /// Replaces the grid view with an error message: it hides the new-record link and menu,
        /// hides table rows 1, 2 and 4, and shows the message in the "no entries" row 3.
        /// </summary>
        void ShowError(string message)
            {
            // Skrýt tlačítka.
            hlNewRecord.Visible = MenuTable.Rows[1].Visible = false;
            Client.DeactivateMenuTable(MenuTable);

            Table1.Rows[1].Style["display"] =
                Table1.Rows[2].Style["display"] =
                Table1.Rows[4].Style["display"] = C.Controls.Display(false);

            // Zobrazit nadpis.
            lblTitle.Text = Settings.Title;
            lNoEntry.Text = message;
            Table1.Rows[3].Visible = true;
            }
        /// <summary>
        /// Rebuilds the grid for the current request. Setup that runs only on the first load is
        /// stored through Settings, and later postbacks reuse it. Filters, search, counts, binding
        /// and cell formatting run on every call.
        /// </summary>
        public void FillControl()
            {
            C.DataGrid_Control dgc = Settings;

            // The connection is shared by every query below. It is closed and disposed in the
            // catch block before ShowError and again at the end of the method.
            SqlConnection conn = new SqlConnection(Conn.ConnectionString);
            conn.Open();

            SqlCommand cm = new SqlCommand();
            cm.Connection = conn;
            // A CommandTimeout of 0 means SqlCommand waits without limit.
            cm.CommandTimeout = 0;

            // Načíst informace o uživateli.
            User user = User.Current;

            // Získat informace o zobrazovaných sloupcích.
            DataTable GridColumns = ColumnInfo2.GridColumns_Picker(nID, conn);

            // První načtení stránky? Pak:
            // - nastavit filtry
            if (!Page.IsPostBack)
                {
                // Header filters are created only on the first request; postbacks read the
                // selections users made in them.
                dgc.SetupFilters(GridColumns);

                    {
                    // Vložit záhlaví stránky.
                    ColumnInfo ci = new ColumnInfo(nID, true, conn);
                    dgc.Title = Dictionary.Get(
                        "Převzít " + ci.Name,
                        "Take over " + ci.Name,
                        ci.Name + " übernehmen",
                        "Reprendre " + ci.Name);

                    // Nastavit stránkování.
                    dgc.CurrentPageIndex = 0;

                    // Nastavit řazení.
                    dgc.SortColumn_ID = 0;
                    // These defaults are replaced a few lines below by the sort column and
                    // direction from Assignments.
                    dgc.SortDirection = "DESC";

                    // Vezmi pole, na které se z formuláře lze dívat a zjisti, zda je zadáno.
                    lJavaScript.Text = Client.JavaScript("document.forms[0]." + hfIDs.ClientID + ".value = opener.document.all['" + JsLiteral(Request.QueryString["ids"]) + "'].innerText; " + Client.imDown(imFirstPage) + Client.imDown(imPrevPage) + Client.imDown(imNextPage) + Client.imDown(imLastPage));
                    Assignments a = new Assignments(nID, conn);
                    dgc.FormInfo_ID = a.QueryBuilder.FormInfo.ID;
                    // When a nested form has its own table, records come from that table joined to
                    // the parent table by pid = id. Otherwise they come from the parent table with
                    // no join.
                    if (a.NestedFormInfo.DbName != null)
                        {
                        dgc.FormInfo_DbName = a.NestedFormInfo.DbName;
                        dgc.Join = " INNER JOIN [" + a.QueryBuilder.FormInfo.DbName + "] ON [" + a.NestedFormInfo.DbName + "].[pid] = [" + a.QueryBuilder.FormInfo.DbName + "].[id]";
                        }
                    else
                        {
                        dgc.FormInfo_DbName = a.QueryBuilder.FormInfo.DbName;
                        dgc.Join = "";
                        }
                    dgc.SortColumn_ID = a.QueryBuilder.SortColumnInfo.ID;
                    dgc.SortDirection = a.QueryBuilder.SortDirection;
                    // SystemCondition is the base WHERE fragment. Filter and search fragments are
                    // appended to it, and the result follows " WHERE 0=0", so each fragment must
                    // begin with its own connective.
                    dgc.SystemCondition = a.QueryBuilder.Condition;

                    // Inicializovat přesuny v tabulce pomocí kláves.
                    Client.InitMenuTable(MenuTable, ResizeWindowScript);

                    // Při kliknutí na Přidat nový formulář.
                    hlNewRecord.Visible = ci.PickerNewRecord;
                    if (ci.PickerNewRecord)
                        {
                        hlNewRecord.Text = Dictionary.NewRecord;
                        // The new-record form gets the same ids, updateitems and updatefiles
                        // values, so it can report back to the same opener fields.
                        hlNewRecord.NavigateUrl = "Form.aspx?form=" + dgc.FormInfo_ID + "&picker=" + ci.ID + "&ids=" + Request.QueryString["ids"] + "&updateitems=" + Request.QueryString["updateitems"] + "&updatefiles=" + Request.QueryString["updatefiles"];
                        }
                    }
                    
                string
                    ColumnsDbNames = "",
                    ColumnsDataTypes = "",
                    ColumnsDDLsID = "";
                // Builds three parallel JavaScript array bodies, only for columns whose dbname_ is
                // not empty. Example: columns with dbname_ "x", "" and "z" give "'x', 'z'", their
                // types, and the client IDs of DropDownList1_H and DropDownList3_H.
                for (int i = 0; i < GridColumns.Rows.Count; i++)
                    if (GridColumns.Rows[i]["dbname_"].ToString() != "")
                        {
                        if (ColumnsDbNames != "")
                            {
                            ColumnsDbNames += ", ";
                            ColumnsDataTypes += ", ";
                            ColumnsDDLsID += ", ";
                            }
                        ColumnsDbNames += "'" + GridColumns.Rows[i]["dbname_"] + "'";
                        ColumnsDataTypes += "'" + GridColumns.Rows[i]["type_"] + "'";
                        ColumnsDDLsID += "'" + C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg).ClientID + "'";
                        }

                hlFilter.ToolTip =
                    Dictionary.Get(
                        "Vybrat hodnoty z formuláře",
                        "Select values from the form",
                        "Werte aus dem Formular auswählen",
                        "Choisir valeurs du formulaire");
                // The onclick handler lets jsPicker_Filter set the header dropdowns from values in
                // hfIDs. It then clicks ibReload to post back, and returns false to cancel
                // navigation by the link.
                hlFilter.Attributes["onclick"] = "jsPicker_Filter(document.forms[0]." + hfIDs.ClientID + ", new Array(" + ColumnsDbNames + "), new Array(" + ColumnsDataTypes + "), new Array(" + ColumnsDDLsID + ")); document.all." + ibReload.ClientID + ".click(); return false;";
                ibResetFilters.ToolTip = Dictionary.ResetFilters;
                ibReload.ToolTip = Dictionary.ReloadTable;
                hlSearch.Text = Dictionary.Search + "...";
                // Toggles the search row (table row 1) and focuses the search box when the row
                // opens. It resizes the window after 100 ms so the new height is measured.
                hlSearch.Attributes["onclick"] = "if (" + Table1.ClientID + ".rows(1).style.display == '') " + Table1.ClientID + ".rows(1).style.display = 'none'; else { " + Table1.ClientID + ".rows(1).style.display = ''; document.forms[0]." + tbSearch.ClientID + ".focus(); } setTimeout('" + ResizeWindowScript + "', 100);";
                lSearch.Text = Dictionary.Search + ": ";
                Client.ActivateClick(tbSearch, ibReload);
                btCancelSearch.Text = " " + Dictionary.Back + " ";
                // A "search" query value pre-fills the search text, so the first FillControl
                // already applies that search.
                if (Request.QueryString["search"] != null)
                    tbSearch.Text = Request.QueryString["search"];
                lNoEntry.Text = "<nobr>" + Dictionary.NoEntries;

                //  Vložení hodnot do seznamu pojmenovaného ddlRpp (počet položek
                //  na stránce).
                ddlRpp.Items.Add("1");
                ddlRpp.Items.Add("5");
                for (int i = 1; i <= 10; i++)
                    ddlRpp.Items.Add((i * 10).ToString());

                // Naplnění obsahu seznamu (počet položek na stránce) podle
                // toho, co obsahuje proměnná RecordsPerPage a nastavit na
                // jeho hodnotu.
                C.Controls.ddl_SelectValue(ddlRpp, "10");
                // "10" is selected first as the default, then the value stored in RecordsPerPage
                // is selected.
                C.Controls.ddl_SelectValue(ddlRpp, dgc.RecordsPerPage.ToString());

                // Při změně počtu položek na stránce obnovit tabulku.
                ddlRpp.Attributes["onchange"] = "document.all." + ibReload.ClientID + ".click();";

                // Ošetřit posouvání horního menu.
                int MarginRight = 10;
                // Keeps the toolbar visible during horizontal scrolling. It runs only when DIF < 0
                // (toolbar wider than the window) and no move is already pending. The first move
                // happens at once and later ones after 1000 ms. Each move shifts imFirstPage by
                // scrollLeft and sets both table widths to min(scrollLeft + clientWidth - 10,
                // Table1 width - 2).
                string ScrollFuc =
                   "var t = " + Table3.ClientID + "; " +
                   "if (t.Moving == null && t.DIF < 0) { " +
                   "t.Moving = true; " +
                   "var n = 0; " +
                   "if (t.Moved) n = 1000; " +
                   "setTimeout('document.all." + imFirstPage.ClientID + ".style.marginLeft = document.body.scrollLeft + \"px\"; " +
                   "var t = " + Table3.ClientID + "; " +
                        MenuTable.ClientID + ".width = t.width = Math.min(document.body.scrollLeft + document.body.clientWidth - " + MarginRight + ", " + Table1.ClientID + ".offsetWidth - 2); " +
                   "t.Moving = null; " +
                   "t.Moved = true;', n); " +
                   "}";
                Client.OnScroll += ScrollFuc;
                // On load, DIF = clientWidth - 10 - toolbar width. Example: a window 800 wide and
                // a toolbar 900 wide give -110, which enables the scroll handler.
                Client.OnLoad += Table3.ClientID + ".DIF = document.body.clientWidth - " + MarginRight + " - " + Table3.ClientID + ".offsetWidth; " + ScrollFuc;
                }

            // Provést filtraci (pokud existuje).
            FilterAnalyzer fa = new FilterAnalyzer(dgc.FormInfo_DbName, GridColumns, 0, user, conn);
            string filterCondition = "";
            for (int i = 0; i < GridColumns.Rows.Count; i++)
                {
                DropDownList ddl = C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg);
                HtmlInputCheckBox chb = C.Controls.chb_html("CheckBox" + (i + 1), dg);
                fa.Analyze(i, ddl, chb);
                if (ddl.SelectedIndex != -1)
                    filterCondition += fa.Condition(i);
                }

            // Prohledat záznam (pokud jsou zadány nějaké znaky).
            btCancelSearch.Visible = tbSearch.Text != "";
            if (btCancelSearch.Visible)
                filterCondition += SearchCondition(dgc, GridColumns, fa, conn);

            // Zobrazit řádek hledání jen když je zadána podmínka hledání.
            Table1.Rows[1].Style["display"] = C.Controls.Display(btCancelSearch.Visible);

            // Aktualizovat podmínku a počet záznamů na stránce, pokud se nejedná o stránkování.
            if (!ignoreChange)
                {
                dgc.FinalCondition = dgc.SystemCondition + filterCondition;
                dgc.RecordsPerPage = Parser.ToInt32(ddlRpp.SelectedValue);
                }

            // Vezmi informaci o sloupci, podle kterého se t řadí.
            ColumnInfo sortField = new ColumnInfo(dgc.SortColumn_ID, true, conn);
            // Stores back the ID that ColumnInfo resolved for the sort column.
            dgc.SortColumn_ID = sortField.ID;

            // Získat textový řetězec pro SQL dotaz.
            string
                query = dgc.GetQuery(GridColumns, sortField),
                message = "";
            int
                nRecords = 0,
                nTotalRecords = 0;
            DataTable Data;
            try
                {
                // nRecords counts rows that match all conditions. nTotalRecords counts rows that
                // match only SystemCondition, and it reuses the first count when no filter or
                // search is active. Example: 250 of 1000 matching shows "250 / 1000".
                nRecords = Parser.ToInt32(Sys.ExecuteScalar_Infinite(
                    "SELECT COUNT(*) FROM [" + dgc.FormInfo_DbName + "]" + dgc.Join +
                    " WHERE 0=0" + dgc.FinalCondition, conn));

                if (dgc.FinalCondition == dgc.SystemCondition)
                    nTotalRecords = nRecords;
                else
                    nTotalRecords = Parser.ToInt32(Sys.ExecuteScalar_Infinite(
                    "SELECT COUNT(*) FROM [" + dgc.FormInfo_DbName + "]" + dgc.Join +
                    " WHERE 0=0" + dgc.SystemCondition, conn));

                // Tabulku vrací do Data proměnné.
                Data = dgc.DataBind(nRecords, query, conn);
                }
            catch (Exception ex)
                {
                conn.Close();
                conn.Dispose();

                // The raw message is shown, and the counts and query are kept in a hidden span in
                // the page markup.
                ShowError(ex.Message + "<span class=Hidden>" + nRecords + "; " + nTotalRecords + "; " + query + "</span>");
                return;
                }

            // Naformátovat hodnoty jednotlivých buněk a přiřadit jim převzetí řádku.
            for (int i = 0; i < dg.Items.Count; i++)
                for (int j = 0; j < GridColumns.Rows.Count; j++)
                    {
                    dg.Items[i].Cells[j + 1].Text = Parser.FormatValue_DataGrid(Data.Rows[i][2 + j].ToString(), GridColumns.Rows[j], true, user, conn);
                    if (GridColumns.Rows[j]["dbname_"].ToString() != "")
                        {
                        // File and Image cells get a label prefix unless their formatted text is
                        // exactly the compared markup.
                        if (GridColumns.Rows[j]["type"].ToString() == "File" && dg.Items[i].Cells[j + 1].Text != "<span id=0></span>")
                            dg.Items[i].Cells[j + 1].Text = Dictionary.File + ": " + dg.Items[i].Cells[j + 1].Text;
                        if (GridColumns.Rows[j]["type"].ToString() == "Image" && dg.Items[i].Cells[j + 1].Text != "<span id=0></span>")
                            dg.Items[i].Cells[j + 1].Text = Dictionary.Image + ": " + dg.Items[i].Cells[j + 1].Text;
                        // Only columns with a database name are clickable. The click records row i
                        // in hfDetail and posts back through lbtDetail.
                        dg.Items[i].Cells[j + 1].Attributes["onclick"] = hfDetail.ClientID + ".value = '" + i + "'; " + lbtDetail.ClientID + ".click();";
                        dg.Items[i].Cells[j + 1].Attributes["onmouseover"] = "this.style.textDecorationUnderline = true;";
                        dg.Items[i].Cells[j + 1].Attributes["onmouseout"] = "this.style.textDecorationUnderline = false;";
                        dg.Items[i].Cells[j + 1].Style["cursor"] = "hand";
                        }
                    }

            // Zobrazit nadpis
            lblTitle.Text =
                "<nobr>" +
                (filterCondition == "" ? dgc.Title : Search.Title(dgc.Title, nRecords));
            lFound.Text =
                "<nobr>" + nRecords + " / " + nTotalRecords;
            // The page number is one-based, and a PageCount of 0 is shown as 1 page.
            lPage.Text =
                "<nobr>" + Dictionary.Page + " " + (dgc.CurrentPageIndex + 1) + " / " +
                (dgc.PageCount == 0 ? 1 : dgc.PageCount);

            dgc.ShowFilters = true;
            dgc.SetupHeader(Table1, GridColumns, null, lblTitle, ibReload, hlSearch, tbSearch, btCancelSearch, dgc.Join, new string[] { filterCondition }, fa, cm);

            // Při změně filtru obnovit tabulku.
            for (int i = 0; i < GridColumns.Rows.Count; i++)
                {
                DropDownList ddl = C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg);
                // The reload click is appended with += so any onchange script already on the
                // dropdown runs first.
                ddl.Attributes["onchange"] += "document.all." + ibReload.ClientID + ".click();";
                }

            // Zakázat tlačítka pro předcházející stránky na první stránce a pro další stránky na poslední stránce.
            imFirstPage.Enabled = imPrevPage.Enabled = !(dgc.CurrentPageIndex == 0);
            // Example: with 5 pages, index 0 disables first/previous, index 4 disables next/last,
            // and index 2 enables all four.
            imLastPage.Enabled = imNextPage.Enabled = !(dgc.CurrentPageIndex == dgc.PageCount - 1);

            // Zobrazit/skrýt text "Není nalezen žádný záznam ...".
            Table1.Rows[3].Visible = dg.Items.Count == 0;

            conn.Close();
            conn.Dispose();
            }
        #region Web Form Designer generated code
        /// <summary>
        /// Handlers must be wired before the base OnInit runs so that postback events reach them.
        /// </summary>
        override protected void OnInit(EventArgs e)
            {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
            }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
            {
            this.ibResetFilters.Click += new System.Web.UI.ImageClickEventHandler(this.ibResetFilters_Click);
            this.ibReload.Click += new System.Web.UI.ImageClickEventHandler(this.ibReload_Click);
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            this.btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
            this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
            this.imFirstPage.Click += new System.Web.UI.ImageClickEventHandler(this.btFirstPage_Click);
            this.imPrevPage.Click += new System.Web.UI.ImageClickEventHandler(this.btPrevPage_Click);
            this.imNextPage.Click += new System.Web.UI.ImageClickEventHandler(this.btNextPage_Click);
            this.imLastPage.Click += new System.Web.UI.ImageClickEventHandler(this.btLastPage_Click);
            this.lbtDetail.Click += new System.EventHandler(this.lbtDetail_Click);
            this.Load += new System.EventHandler(this.Page_Load);

            }
        #endregion

        private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
            {
            // Only the "sort" command is handled. SwapSort changes the sort through Settings, then
            // the grid is rebuilt.
            if (e.CommandName == "sort")
                {
                Settings.SwapSort(e);
                FillControl();
                }
            }
        private static string JsLiteral(string s)
            {
            if (s == null)
                return "";
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
                    sb.Append(c);
                else
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
            return sb.ToString();
            }
        /// <summary>
        /// Builds a script that sets an opener form field, with &amp;nbsp; removed and the text
        /// passed through Client.FormatJS, and then fires its onchange. Any client error is
        /// swallowed.
        /// </summary>
        string js(string ClientID, string text)
            {
            return "try { opener.document.forms[0]." + ClientID + ".value = '" + Client.FormatJS(text.Replace("&nbsp;", "")) + "'; opener.document.forms[0]." + ClientID + ".fireEvent('onchange'); } catch (e) {}";
            }
        /// <summary>
        /// Copies every database-backed column of the clicked row into its mapped opener control,
        /// then closes the popup. It refreshes the opener's file list if a file or image was
        /// copied.
        /// </summary>
        private void lbtDetail_Click(object sender, EventArgs e)
            {
            // Načíst informace o parametrech okna zadaných v jsAssignmentPicker.
            string[] idd = hfIDs.Value.Split(new char[] { ':', ';' });

            // Změnit databázové hodnoty na formátované hodnoty podle Data-typu a zapsat je do
            // souvisejících textbox (nebo jiného) JAVA scrip klientských controlů v otevřeném oknu.
            bool refreshFile = false;
            DataTable GridColumns = ColumnInfo2.GridColumns_Picker(nID, null);
            for (int col = 0; col < GridColumns.Rows.Count; col++)
                if (GridColumns.Rows[col]["dbname_"].ToString() != "")
                    {
                    string ControlSetID = "";
                    for (int i = 0; i < idd.Length; i++)
                        if (idd[i] == GridColumns.Rows[col]["dbname_"].ToString())
                            { ControlSetID = idd[i + 1]; break; }
                    // The value is the rendered cell text, so the switch below strips the markup
                    // that FormatValue_DataGrid added before the value goes back into an input.
                    string Value =
                        dg.Items[Parser.ToInt32(this.hfDetail.Value)].Cells[col + 1].Text;

                    #region Odstranit prvky <DIV> a <SPAN> poskládané podle DataType-u <DIMENSION> tak,
                    //    aby se dal zapsat do textbox-u, nebo do ListControlu

                    switch (GridColumns.Rows[col]["type"].ToString())
                        {
                        case "TextBox":
                            switch (GridColumns.Rows[col]["validation"].ToString())
                                {
                                    case "Double":
                                        // Example with symbol "kg": "<nobr>1 234.5 kg</nobr>"
                                        // becomes "1234.5". Currency also removes dots.
                                        Value = Value.Replace("<nobr>", "").Replace(" " + GridColumns.Rows[col]["symbol"].ToString().Trim(), "").Replace(" ", "").Replace("</nobr>", "");
                                        break;
                                    case "Currency":
                                        Value = Value.Replace("<nobr>", "").Replace(" " + GridColumns.Rows[col]["symbol"].ToString().Trim(), "").Replace(" ", "").Replace("</nobr>", "").Replace(".", "");
                                        break;
                                    case "Date":
                                        Value = Value.Replace("<nobr>", "").Replace("</nobr>", "");
                                        if (Parser.ToBool(GridColumns.Rows[col]["dayprefix"]) && Value != "")
                                            Value = Value.Substring(Value.IndexOf("</span>") + 7);
                                        break;
                                    case "Time":
                                        Value = Value.Replace("<nobr><span style=\"visibility: hidden\">-</span>", "");
                                        break;
                                    case "eMail":
                                        // Takes the fourth quote-delimited piece and keeps the
                                        // text between its first and second colon. A value with
                                        // fewer pieces or no colon is left unchanged.
                                        if (Value.Split('"').Length > 3 && Value.Split('"')[3].IndexOf(':') >= 0)
                                            Value = Value.Split('"')[3].Split(':')[1];
                                        break;
                                    case "URL":
                                        if (Value.Split('"').Length > 3)
                                            Value = Value.Split('"')[3];
                                        break;
                                }
                            break;
                        case "TextArea":
                            Value = Value.Replace("<br>", "\r\n");
                            break;
                        case "DatePicker":
                            Value = Value.Replace("<nobr>", "").Replace("</nobr>", "");
                            if (Parser.ToBool(GridColumns.Rows[col]["dayprefix"]) && Value != "")
                                Value = Value.Substring(Value.IndexOf("</span>") + 7);
                            break;
                        }

                    #endregion

                    #region Provedení změny

                    // Vezmi informace o typu základního sloupce.

                    string
                        Type = GridColumns.Rows[col]["type_"].ToString(),
                        Validation = GridColumns.Rows[col]["validation_"].ToString();
                    // The second switch uses the base column's type_, validation_, time_ and
                    // editmode_. These may differ from the picker column's type used above to
                    // strip markup.
                    bool
                        Time = Parser.ToBool(GridColumns.Rows[col]["time_"]),
                        _edit_mode = Parser.ToBool(GridColumns.Rows[col]["editmode_"]);

                    // Provede zapsání hodnoty do documentu u definovaného JAVA Script controlu.
                    switch (Type)
                        {
                        case "TextBox":
                            if (Validation == "Date")
                                {
                                // Date values with time are split across two opener fields: the
                                // control ID itself gets the date, and the same ID plus "Time"
                                // gets the time.
                                if (Time)
                                    Client.JavaScript_Void(
                                         "try { opener.document.forms[0]." + ControlSetID + ".value = '" +
                                        Parser.FormatDate_Picker(Value) + "'; opener.document.forms[0]." +
                                        ControlSetID + "Time.value = '" + Parser.FormatTime_Picker(Value) + "'; " +
                                        "opener.document.forms[0]." + ControlSetID + ".fireEvent('onchange'); } catch (e) {}");
                                else
                                    Client.JavaScript_Void(js(ControlSetID, Value));
                                }
                            else
                                Client.JavaScript_Void(js(ControlSetID, Value));
                            break;
                        case "TextArea":
                        case "DatePicker":
                            Client.JavaScript_Void(js(ControlSetID, Value));
                            break;
                        case "RichTextBox":
                            Client.JavaScript_Void(
                                "try { opener.document.forms[0]." + ControlSetID + ".value = '" + Client.FormatJS(Value) + "'; opener.document.forms[0]." + ControlSetID + ".fireEvent('onchange'); } catch (e) {}");
                            break;
                        case "ComboBox":
                            // An editable ComboBox takes the text as a value. Otherwise the item
                            // whose text matches is selected.
                            if (_edit_mode)
                                Client.JavaScript_Void(js(ControlSetID, Value));
                            else
                                Client.JavaScript_Void(
                                "try { ddl_SelectText(opener.document.forms[0]." + ControlSetID + ", '" + Client.FormatJS(Value.Replace("&nbsp;", "")) + "'); opener.document.forms[0]." + ControlSetID + ".fireEvent('onchange'); } catch (e) {}");
                                break;
                        case "ListBox":
                            Client.JavaScript_Void(
                                "try { ddl_SelectText(opener.document.forms[0]." + ControlSetID + ", '" + Client.FormatJS(Value.Replace("&nbsp;", "")) + "'); opener.document.forms[0]." + ControlSetID + ".fireEvent('onchange'); } catch (e) {}");
                            break;
                        case "Radio":
                            Client.JavaScript_Void(
                               "try { rbl_SelectValue(opener.document.all." + ControlSetID + ", '" +
                               Client.FormatJS(Value.Replace("&nbsp;", "")) +
                               "'); opener.document.forms[0]." + ControlSetID +
                               ".fireEvent('onclick'); } catch (e) {}");
                            break;
                        case "CheckBox":
                            // In edit mode the compared value is the text between the first two
                            // quotes of the cell. In either mode the box is checked only if it
                            // equals the parent's CheckedValue.
                            if (_edit_mode)
                                Client.JavaScript_Void(
                                    "try { var chb = opener.document.forms[0]." + ControlSetID + "; var checked = chb.checked; chb.checked = chb.parentElement.CheckedValue == '" + Client.FormatJS(Value.Replace("&nbsp;", "").Split('"')[1]) + "'; chb.fireEvent('onclick'); } catch (e) {}");
                            else
                                Client.JavaScript_Void(
                                    "try { var chb = opener.document.forms[0]." + ControlSetID + "; var checked = chb.checked; chb.checked = chb.parentElement.CheckedValue == '" + Client.FormatJS(Value.Replace("&nbsp;", "")) + "'; chb.fireEvent('onclick'); } catch (e) {}");
                            break;
                        case "File":
                        case "Image":
                            refreshFile = true;
                            // The attachment ID is the number after the first '=' or '>' in the
                            // cell. The copy's result goes into the field, and the field whose ID
                            // ends in "2" is cleared.
                            Client.JavaScript_Void(
                                "try { opener.document.forms[0]." + ControlSetID +
                                ".value = '" + Attachment.Copy(Parser.ToInt32(Value.Split(new char[] { '=', '>' })[1]), null) +
                                "'; opener.document.forms[0]." + ControlSetID + "2.value = ''; } catch (e) {}");
                            break;
                        }

                    #endregion
                    }

            if (refreshFile)
                Form.UpdateOpener(Request.QueryString["updatefiles"]);

            Client.CloseWindow();
            }
        /// <summary>
        /// Each paging handler sets ignoreChange before FillControl, so only the page changes and
        /// the condition and page size stay as they were.
        /// </summary>
        private void btFirstPage_Click(object sender, ImageClickEventArgs e)
            {
            ignoreChange = true;
            Settings.CurrentPageIndex = 0;
            FillControl();
            }
        private void btPrevPage_Click(object sender, ImageClickEventArgs e)
            {
            ignoreChange = true;
            // Stepping below 0 or past the last page is prevented only by FillControl disabling
            // these buttons at the ends.
            Settings.CurrentPageIndex--;
            FillControl();
            }
        private void btNextPage_Click(object sender, ImageClickEventArgs e)
            {
            ignoreChange = true;
            Settings.CurrentPageIndex++;
            FillControl();
            }
        private void btLastPage_Click(object sender, ImageClickEventArgs e)
            {
            C.DataGrid_Control dgc = Settings;
            ignoreChange = true;
            dgc.CurrentPageIndex = dgc.PageCount - 1;
            FillControl();
            }

        /// <summary>
        /// Set only by the paging handlers. Since ASP.NET creates a new control for every request,
        /// it is false on all other requests.
        /// </summary>
        bool ignoreChange = false;
        /// <summary>
        /// Builds a table with the grid column schema that holds only the columns FilterAnalyzer
        /// marks searchable, with dbname2, type and validation copied. It then lets
        /// Search.GetCondition turn the search text into a fragment against that table.
        /// </summary>
        private string SearchCondition(C.DataGrid_Control dgc, DataTable GridColumns, FilterAnalyzer fa, SqlConnection conn)
            {
            DataTable dt = GridColumns.Clone();
            DataRow dr;
            for (int i = 0; i < GridColumns.Rows.Count; i++)
                if (fa.Search(i))
                    {
                    dr = dt.NewRow();
                    dr["dbname2"] = GridColumns.Rows[i]["dbname2"];
                    dr["type"] = GridColumns.Rows[i]["type"];
                    dr["validation"] = GridColumns.Rows[i]["validation"];
                    dt.Rows.Add(dr);
                    }

            return Search.GetCondition(tbSearch.Text, dt, dgc.FormInfo_DbName, conn);
            }
        private void btSearch_Click(object sender, EventArgs e)
            {
            ibReload_Click(sender, null);
            }
        /// <summary>
        /// Clearing the text makes the next FillControl hide the cancel button and the search row
        /// and drop the search condition.
        /// </summary>
        private void btCancelSearch_Click(object sender, EventArgs e)
            {
            tbSearch.Text = "";
            ibReload_Click(sender, null);
            }
        private void ibResetFilters_Click(object sender, ImageClickEventArgs e)
            {
            // Nastavit filtrační pole na první položku.
            for (int i = 0; i < dg.Columns.Count - 1; i++)
                {
                DropDownList ddl = C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg);
                if (ddl.Items.Count > 0)
                    {
                    ddl.ClearSelection();
                    ddl.Items[0].Selected = true;
                    }
                }

            // Obnovit tabulky na první stránku.
            Settings.CurrentPageIndex = 0;

            // Obnovit tabulku.
            FillControl();
            }
        /// <summary>
        /// Goes back to the first page. Since ignoreChange is false here, FillControl recomputes
        /// the condition and page size from the current filters, search and list.
        /// </summary>
        private void ibReload_Click(object sender, ImageClickEventArgs e)
            {
            // Obnovit tabulky na první stránku.
            Settings.CurrentPageIndex = 0;

            // Obnovit tabulku.
            FillControl();
            }
        }
    }
