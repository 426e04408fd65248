/*
 * Shows a paged, sortable, filterable grid in one of two modes. In query mode, InitControl takes
 * its query and columns from an ExtendedViewFieldInfo and `history` stays 0. In history mode, it
 * reads a form's "_history" table through an ExtendedColumnInfo. InitControl must run before the
 * Load event and before FillControl, because Page_Load and Update read the qb, user, conn and
 * GridColumns it sets. Update(bool) then restores or creates the user's saved view row in
 * susers_vf, builds the query with filters, search and date range, binds the rows, decorates each
 * cell and optionally writes the view state back. Every button handler changes paging, search or
 * filters and then calls Update(true), or redraws only the detail panel.
 */
namespace DravaTor
{
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

   /// <summary>
   /// User control whose layout comes from markup; the protected fields are bound to controls
   /// declared there, so renaming one requires the same change in the markup.
   /// </summary>
   public class _History : System.Web.UI.UserControl {

      protected System.Web.UI.WebControls.Literal Detail;
      protected HtmlTable TableDetails;
      protected Label lblDetails;
      protected TextBox tbSearch;
      protected HyperLink hlSearch;
      protected HyperLink hlCustomise;
      protected Button btSearch;
      protected System.Web.UI.WebControls.Literal lSearch;
      protected System.Web.UI.WebControls.Literal lNoEntry;
      protected System.Web.UI.WebControls.Literal lPage;
      protected System.Web.UI.WebControls.Literal lCount;
      protected Button btCancelSearch;
      protected Button btCancelAll;
      protected HtmlInputHidden hfDetail;
      protected CheckBoxList chbs;
      protected HtmlTable Table3;
      protected HtmlTable Table2;
      protected ImageButton imfp2;
      protected ImageButton impp2;
      protected ImageButton impr2;
      protected ImageButton imnr2;
      protected ImageButton imnp2;
      protected ImageButton imlp2;
      protected ImageButton imfp;
      protected ImageButton impp;
      protected ImageButton impr;
      protected ImageButton imnr;
      protected ImageButton imnp;
      protected ImageButton imlp;
      protected HtmlTable MenuTable;
      protected DataGrid dg;
      protected HtmlImage imSearchPlus;
      protected HtmlTable ts;
      protected ImageButton ibResetFilters;
      protected ImageButton ibRefresh;
      protected ImageButton ibDelete;
      protected HtmlTable SearchTable;
      protected HyperLink hlFilter;
      protected HtmlInputHidden hfFilter;
      protected HyperLink hlESearch;
      protected HtmlTable DateTable;
      protected HtmlGenericControl from;
      protected HtmlGenericControl to;
      protected System.Web.UI.WebControls.Literal l;
      protected DropDownList rpp;
      protected DatePicker d1;
      protected HtmlGenericControl h4;
      protected HtmlTable Table4;
      protected HtmlTable Table1;
      protected HtmlAnchor a;
      protected Button btDetail;
      protected Button btRefresh;
      protected Button btResetFilters;
      protected DatePicker d2;
      protected DropDownList period;
      protected HyperLink hlExport;
      protected Button btRestore;
      protected HtmlInputHidden hfRestore;
      protected ImageButton ibDataSource;

      /// <summary>
      /// Query builder for the shown data; every include, filter and condition call in Update and
      /// FillDetail adds to this one instance, and Dispose releases it.
      /// </summary>
      C.QueryBuilder qb;
      /// <summary>
      /// 0 in query mode; in history mode it holds the form id from eci.Form(i) and selects history
      /// columns, the "history" key in susers_vf and the fixed sort.
      /// </summary>
      int history = 0;
      string name;
      /// <summary>
      /// True only when the source forbids customization and the user lacks administrator rights;
      /// it is passed on to the customise and export pages.
      /// </summary>
      bool denycustomization = false;
      /// <summary>
      /// Set by the reset handlers just before Update(true) so the filter loop passes it to
      /// filter.Update and the drop-down filters are cleared.
      /// </summary>
      bool resetFilters = false;
      /// <summary>
      /// Lets the one-time setup in Update run only on the first call per request; Update sets it
      /// to false at its end.
      /// </summary>
      bool firstCall = true;

      DbConnection conn;
      User user;
      ArrayList GridColumns;
      Hashtable users_vf;
      Hashtable users_vfc;

      /// <summary>
      /// The date labels are rewritten on every load, so their view state is switched off; a date
      /// column ID of 0 means the query has no date range and the labels are left alone.
      /// </summary>
      void Page_Load(object sender, EventArgs e) {
         if (qb.DateColumnInfo.ID != 0) {
            from.EnableViewState = to.EnableViewState = false;
            from.InnerText = Parser.ToUpper(user.Translate(qb.DateColumnInfo.Name), true) + ":";
            to.InnerText = user.Dictionary[985] + ":";
         }
      }

      /// <summary>
      /// Stores the current SQL text encoded in the "query" attribute of the h4 heading; Update
      /// assigns it twice, before and after search conditions are added.
      /// </summary>
      public string Query {
         get { return HfValue.Decode(h4.Attributes["query"]); }
         set { h4.Attributes["query"] = HfValue.Encode(C.HfValue.Keep(value)); }
      }

      /// <summary>
      /// Builds a new wrapper over this control's ViewState, grid and user on each call;
      /// FillControl sets values through one wrapper and Update reads them through another, so the
      /// settings must live in ViewState rather than in the wrapper.
      /// </summary>
      C.DataGrid_Control Settings() {
         return new C.DataGrid_Control(ViewState, dg, user);
      }

      /// <summary>
      /// Query-mode setup: creates the query builder for the i-th view field and loads the grid
      /// columns, honouring denycustomization.
      /// </summary>
      internal void InitControl(ExtendedViewFieldInfo evi, int i) {
         qb = new C.QueryBuilder(evi.Query(i), true, evi, evi.user, evi.conn, false);
         name = evi.Name(i);
         denycustomization = evi.DenyCustomization(i) && !evi.user.AdministratorRights;
         users_vf = evi.users_vf;
         users_vfc = evi.users_vfc;
         conn = evi.conn;
         user = evi.user;

         // ColumnInfo.Columns is called with 1 here, while LoadDetailColumns passes 2 for the
         // detail columns.
         GridColumns = ColumnInfo.Columns(users_vfc, qb, 1, true, denycustomization, false, user, conn);

         // Grid column 0 is a leading column and column j+1 shows GridColumns[j], so surplus
         // template columns are dropped from the end. Example: 10 grid columns and a 30-column
         // template leave 11 columns.
         while (dg.Columns.Count > GridColumns.Count + 1) {
            dg.Columns.RemoveAt(GridColumns.Count + 1);
         }
      }

      /// <summary>
      /// History-mode setup: points the query builder at the form's table with "_history" appended
      /// and uses the form's history columns as grid columns.
      /// </summary>
      internal void InitControl(ExtendedColumnInfo eci, int i) {
         qb = new C.QueryBuilder(0, true, null, eci.user, eci.conn, false);
         // The assignment also stores the form id in `history`, which switches every later branch
         // to history mode.
         qb.FormInfo = new FormInfo(history = eci.Form(i), eci.conn);
         // btRestore_Click later strips these 8 characters again to find the live table.
         qb.FormInfo.DbName = qb.FormInfo.DbName + "_history";

         name = eci.user.Dictionary[419];
         denycustomization = false;
         conn = eci.conn;
         user = eci.user;

         GridColumns = Data.ArrayList(ColumnInfo.HistoryColumns(eci.Form(i), true, user, conn));

         while (dg.Columns.Count > GridColumns.Count + 1) {
            dg.Columns.RemoveAt(GridColumns.Count + 1);
         }
      }

      /// <summary>
      /// Query mode: lays out the header and width, copies the display options of view field i into
      /// the settings, then runs the first Update.
      /// </summary>
      internal void FillControl(ExtendedViewFieldInfo evi, int i) {
         evi.SetupFirst(Table1, null, a, i);

         if (evi.Width(i) != 0) {
            Table2.Width = evi.Width(i).ToString();
         }

         C.DataGrid_Control settings = Settings();

         // Adds 10 pixels to the left offset that Update passes to the client scroll and load
         // scripts.
         if (evi.OpenTab) {
            settings.LeftPadding = 10;
         }
         settings.ShowFilters = evi.ShowFilters(i);
         settings.UseFilterAtOnce = evi.UseFilterAtOnce(i);
         settings.ShowGrid = evi.ShowGrid(i);
         settings.ShowDetails = evi.ShowDetails(i);
         settings.ShowToolTip = evi.ShowToolTip(i);
         settings.ShowUpperToolbar = evi.ShowUpperToolbar(i);
         settings.ShowFooter = evi.ShowFooter(i);

         Update(evi);
      }

      /// <summary>
      /// History mode: filters are always shown and applied immediately, and rows are restricted to
      /// the record id taken from QS.ID.
      /// </summary>
      internal void FillControl(ExtendedColumnInfo eci, int i) {
         eci.SetupFirst(Table1, a, null, i);

         if (eci.Width(i) != 0) {
            Table2.Width = eci.Width(i).ToString();
         }

         C.DataGrid_Control settings = Settings();
         settings.ShowFilters = true;
         settings.UseFilterAtOnce = true;

         Update(eci, QS.ID);
      }

      /// <summary>
      /// Uses the query's own database condition as the fixed system condition, then refreshes
      /// without saving the view.
      /// </summary>
      internal void Update(ExtendedViewFieldInfo evi) {
         C.DataGrid_Control settings = Settings();
         settings.SystemCondition = qb.DbCondition.ToString();

         Update(false);
      }

      /// <summary>
      /// Limits history rows to one changed record. Example: id 42 gives " AND changedid = 42".
      /// </summary>
      internal void Update(ExtendedColumnInfo eci, int id) {
         C.DataGrid_Control settings = Settings();
         settings.SystemCondition = " AND changedid = " + id;

         Update(false);
      }

      /// <summary>
      /// Central refresh. When save is true, the paging, search, dates, sort, data-source flag and
      /// composed filter are written back to the user's susers_vf row after binding.
      /// </summary>
      void Update(bool save) {
         // Menu and customise-link setup is done only on the first non-postback call, since these
         // controls keep their state in view state afterwards.
         if (firstCall && !Page.IsPostBack) {
            C.Client.InitMenuTable(MenuTable, null, true, conn);

            if (DomLib.IsIE56) {
               hlCustomise.ImageUrl = "Images/DataGrid/Customise.gif";
            }
            hlCustomise.ToolTip = user.Dictionary[221];
            hlCustomise.Attributes["onclick"] =
               C.Client.Open(
                  "DataGrid_Customise.aspx" +
                  "?HistoryMode=" + (history == 0) +
                  "&qid=" + qb.ID +
                  "&hid=" + history +
                  "&dc=" + denycustomization +
                  "&title=" + Client.Text(HttpUtility.UrlEncode(name))
               ) + " return false;";
         }

         // More than 50 grid columns is refused: an error replaces the grid and nothing is
         // queried.
         if (GridColumns.Count > 50) {
            ShowError(Html.InNobr(user.Dictionary[554]));
            return;
         }

         C.DataGrid_Control settings = Settings();

         ArrayList DetailColumns = null;
         DbCommand cmd = new DbCommand(conn);

         // First view of the page: defaults come from the query (or a fixed descending sort in
         // history mode) and are then overridden by the saved susers_vf row if one exists.
         if (firstCall && !Page.IsPostBack) {
            if (history == 0) {
               settings.SortColumn = qb.SortColumnInfo.ID;
               settings.SortDirection = qb.SortDirection;

               // The date-range table is shown only when the query has a date column.
               DateTable.Visible = (qb.DateColumnInfo.ID != 0);
               if (DateTable.Visible) {
                  d2.Time = d1.Time = false;
                  d1.SetDay(1);

                  FilterAnalyzer.Fill(period, user);

                  // qb.From is expanded by StringAnalyzer and parsed as a date; if either step
                  // throws, d1 keeps the value it already had. The same applies to qb.To and d2
                  // below.
                  try {
                     string from = qb.From;
                     StringAnalyzer.Eval(ref from, null, null, null, null, null, false, false, user, conn);
                     d1.Value = Parser.ToDateTime2(from);
                  } catch {}

                  try {
                     string to = qb.To;
                     StringAnalyzer.Eval(ref to, null, null, null, null, null, false, false, user, conn);
                     d2.Value = Parser.ToDateTime2(to);
                  } catch {}
               }
            }
            else {
               settings.SortColumn = 0;
               settings.SortDirection = "DESC";

               DateTable.Visible = false;
            }

            settings.vf = 0;
            // Finds the saved view row for this user, keyed by the history form in history mode or
            // by the query id otherwise.
            cmd.CommandText =
               "SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND " +
               (history != 0 ? "history = " + history : "query = " + qb.ID);
            DbDataReader reader = cmd.ExecuteReader();
            // A saved row restores page index, page size, search text, last viewed details, dates,
            // sort, display options and the composed filter.
            if (reader.Read()) {
               settings.vf = (int) reader["id"];
               dg.CurrentPageIndex = C.DataGrid_Control.ParsePageIndex(reader["currentpageindex"]);
               dg.PageSize = C.DataGrid_Control.ParsePageSize(reader["recordsperpage"]);

               // The saved search text is restored only when the control is not hosted on a Form
               // page.
               if (!(Page is Form)) {
                  tbSearch.Text = reader["search"].ToString();
               }

               settings.LastDetail_ID = Parser.ToInt32(reader["lastdetail"]);
               settings.LastDetail_ID2 = Parser.ToInt32(reader["lastdetail_"]);
               settings.LastDetail_Form = Parser.ToInt32(reader["lastdetailform"]);
               settings.LastDetail_Form2 = Parser.ToInt32(reader["lastdetailform_"]);

               // Saved dates are applied only when QS.Form is 0 and both dates are non-null; the
               // end date also requires qb.SaveTo.
               if (QS.Form == 0) {
                  if (reader["fromdate"] != DBNull.Value && reader["todate"] != DBNull.Value) {
                     d1.Value = (DateTime) reader["fromdate"];
                     if (qb.SaveTo) {
                        d2.Value = (DateTime) reader["todate"];
                     }
                  }
               }

               settings.SortColumn = Parser.ToInt32(reader["sortcolumn"]);
               settings.SortDirection = reader["sortdirection"].ToString();
               settings.ShowFilters = Parser.ToBool(reader["showfilters"]);
               settings.UseFilterAtOnce = Parser.ToBool(reader["usefilteratonce"]);
               settings.ShowGrid = Parser.ToBool(reader["showgrid"]);
               settings.ShowDetails = Parser.ToBool(reader["showdetails"]);
               settings.ShowToolTip = Parser.ToBool(reader["showtooltip"]);
               settings.TitleColumn = Parser.ToInt32(reader["titlecolumn"]);
               settings.ShowUpperToolbar = Parser.ToBool(reader["showuppertoolbar"]);
               settings.ShowFooter = Parser.ToBool(reader["showfooter"]);
               settings.ShowDataSource = Parser.ToBool(reader["showdatasource"]);
               settings.NoData = Parser.ToBool(reader["nodata"]);

               hfFilter.Value = reader["filter"].ToString();

               reader.Close();
            }
            else {
               reader.Close();

               DataSaver saver = new DataSaver("susers_vf", 0, cmd);
               saver.Add("userid", user.ID);
               saver.Add("dataset", 0);
               saver.Add("query", qb.ID);
               saver.Add("history", history);
               saver.Add("currentpageindex", dg.CurrentPageIndex);
               saver.Add("recordsperpage", dg.PageSize);
               saver.Add("sortcolumn", settings.SortColumn);
               saver.Add("sortdirection", settings.SortDirection);

               saver.Add("showfilters", settings.ShowFilters.ToString());
               saver.Add("usefilteratonce", settings.UseFilterAtOnce.ToString());
               saver.Add("showgrid", settings.ShowGrid.ToString());
               saver.Add("showuppertoolbar", settings.ShowUpperToolbar.ToString());
               saver.Add("showdetails", settings.ShowDetails.ToString());
               saver.Add("showtooltip", settings.ShowToolTip.ToString());
               saver.Add("showfooter", settings.ShowFooter.ToString());
               saver.Add("showdatasource", settings.ShowDataSource.ToString());
               saver.Add("nodata", settings.NoData.ToString());

               saver.Add("filter", hfFilter.Value);

               settings.vf = saver.Execute();
            }

            // Detail columns are needed both by the detail panel and by row tooltips; otherwise
            // they are not loaded.
            if (settings.ShowDetails || settings.ShowToolTip) {
               DetailColumns = LoadDetailColumns();
            }

            // The composed-filter, export and delete links exist only in query mode; delete also
            // needs administrator rights.
            hlFilter.Visible = (history == 0);
            if (hlFilter.Visible) {
               hlFilter.ToolTip = user.Join("", user.Dictionary[163], "...");
               // The filter dialog is given the hidden field to fill and the refresh button to
               // click, so closing it triggers a postback through btRefresh.
               hlFilter.Attributes["onclick"] =
                  C.Client.Open(
                     "ComposedCondition.aspx" +
                     "?qid=" + qb.ID +
                     "&hid=" + history +
                     "&hf=" + hfFilter.ClientID +
                     "&bt=" + btRefresh.ClientID +
                     "&de=" + (settings.ShowDetails || settings.ShowToolTip)
                  ) + " return false;";
            }

            hlExport.Visible = history == 0;
            if (hlExport.Visible) {
               hlExport.ToolTip = user.Join("", user.Dictionary[335], "...");
            }

            ibDelete.Visible = user.AdministratorRights && history == 0;
            if (ibDelete.Visible) {
               ibDelete.ToolTip = user.Dictionary[264];
               C.Client.ActivateDelete2(ibDelete, user.Dictionary[420], user);
            }

            ibResetFilters.ToolTip = user.Dictionary[791];
            ibRefresh.ToolTip = user.Dictionary[773];

            // Search setup needs the detail columns, since they are offered as extra search
            // targets in the chbs list.
            settings.SetupSearch(GridColumns, DetailColumns, tbSearch, lSearch, btSearch, btCancelSearch, btCancelAll, imSearchPlus, ts, chbs, hlESearch);

            C.QueryBuilder.FillRpp(rpp, dg.PageSize);

            // With immediate filtering, changing page size, dates or a period choice clicks
            // btRefresh at once; a period value of '0' does not.
            if (settings.UseFilterAtOnce) {
               rpp.Attributes["onchange"] = C.Client.ddl_ClickButton(btRefresh);

               if (DateTable.Visible) {
                  d1.OnChange = d2.OnChange = C.Client.ClickButton(btRefresh);
                  period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + C.Client.ddl_ClickButton(btRefresh) + " } return false;";
               }
            }

            // Collects the startup script into the literal l; JavaScript1 and JavaScript2 bracket
            // the content, and the optional dg_ShowGrid call is wrapped by Try1 and Try2.
            System.Text.StringBuilder manage = new System.Text.StringBuilder();

            Client.JavaScript1(manage);

            imfp.ToolTip = user.Dictionary[357];
            impp.ToolTip = user.Dictionary[747];
            if (settings.ShowDetails) {
               impr.ToolTip = user.Dictionary[749];
               imnr.ToolTip = user.Dictionary[648];
            }
            imnp.ToolTip = user.Dictionary[645];
            imlp.ToolTip = user.Dictionary[507];

            if (settings.ShowUpperToolbar) {
               imfp2.ToolTip = user.Dictionary[357];
               impp2.ToolTip = user.Dictionary[747];
               if (settings.ShowDetails) {
                  impr2.ToolTip = user.Dictionary[749];
                  imnr2.ToolTip = user.Dictionary[648];
               }
               imnp2.ToolTip = user.Dictionary[645];
               imlp2.ToolTip = user.Dictionary[507];
            }

            if (settings.ShowGrid) {
               Client.Try1(manage);
               manage.Append("dg_ShowGrid(");
               manage.Append(C.Client.ID(dg));
               manage.Append(", '");
               manage.Append("#e6e6e6");
               manage.Append("');");
               Client.Try2(manage);
            }

            Client.JavaScript2(manage);

            l.Text = manage.ToString();

            // Row 2 of Table2 holds the upper toolbar.
            Table2.Rows[2].Visible = settings.ShowUpperToolbar;

            // Left offset for the client scripts: 33 for an administrator outside preview,
            // otherwise 10, plus LeftPadding. Example: administrator with an open tab gives 33 +
            // 10 = 43.
            int pLeft = (user.AdministratorRights && !user.Preview ? 33 : 10) + settings.LeftPadding;

            conn.ClientEvents.OnScroll.Append("dg_Scroll('");
            conn.ClientEvents.OnScroll.Append(ClientID);
            conn.ClientEvents.OnScroll.Append("', ");
            conn.ClientEvents.OnScroll.Append(pLeft);
            conn.ClientEvents.OnScroll.Append(");");

            conn.ClientEvents.OnLoad.Append("dg_Load('");
            conn.ClientEvents.OnLoad.Append(ClientID);
            conn.ClientEvents.OnLoad.Append("', ");
            conn.ClientEvents.OnLoad.Append(pLeft);
            conn.ClientEvents.OnLoad.Append(");");
         }

         // On postbacks the first-call block is skipped, so detail columns are loaded here when
         // details or tooltips are on.
         if (DetailColumns == null) {
            if (settings.ShowDetails || settings.ShowToolTip) {
               DetailColumns = LoadDetailColumns();
            }
         }

         // Every column the grid, colour marks and tooltips read must be included in qb before the
         // query text is built.
         ColumnInfo titleClm = new ColumnInfo(settings.TitleColumn, true, conn);
         if (qb.ColorColumnInfo.ID != 0) {
            qb.Include(qb.ColorColumnInfo);
         }
         qb.IncludeIds();
         foreach (DataRow GridColumn in GridColumns) {
            qb.Include(GridColumn);
         }
         if (settings.ShowToolTip) {
            if (titleClm.ID != 0) {
               qb.Include(titleClm);
            }
            qb.IncludeOwners();

            foreach (DataRow DetailColumn in DetailColumns) {
               qb.Include(DetailColumn);
            }
         }

         // The data-source toggle exists only on Form pages; elsewhere NoData is forced off so
         // data is always loaded.
         ibDataSource.Visible = (Page is Form);
         if (ibDataSource.Visible) {
            ibDataSource.ToolTip = user.Dictionary[settings.NoData ? 877 : 1098];
         }
         else {
            settings.NoData = false;
         }

         string QueryCondition = settings.SystemCondition;
         bool ShowFilters = settings.ShowFilters;
         bool usingFilter = false;
         bool addFilter = hfFilter.Value.Length != 0;

         DataRow GridColumn2;

         // FilterAnalyzer.Eval is run on the period list and both date pickers before the
         // per-column filters are evaluated.
         FilterAnalyzer filter = new FilterAnalyzer(qb, GridColumns, user, conn);
         FilterAnalyzer.Eval(period, d1, d2);

         // Filter slot i belongs to GridColumns[i] and to grid column i+1; on postback the header
         // checkbox and drop-down of that column feed the filter state.
         for (int i = 0; i < filter.Count; i++) {
            GridColumn2 = (DataRow) GridColumns[i];

            if (Page.IsPostBack) {
               HtmlInputCheckBox cb = C.DataGrid_Control.FindCheckBox(i + 1, dg);
               filter.Update(GridColumn2, cb);
            }

            if (ShowFilters && filter.ShowFilter(GridColumn2)) {
               usingFilter = true;

               if (Page.IsPostBack) {
                  DropDownList ddl = C.DataGrid_Control.FindDropDownList(i + 1, dg);
                  filter.Update(GridColumn2, ddl, resetFilters);
               }

               // A non-empty filter value adds its SQL condition; if it filters the date column,
               // the date pickers are synced to it.
               if (filter.Eval(GridColumn2) != "") {
                  addFilter = true;
                  qb.IncludeFilterCondition(GridColumn2);

                  if (qb.DateColumnInfo.ID != 0 && filter.Column(GridColumn2) == qb.DateColumnInfo.ID) {
                     filter.Setup(d1, d2);
                  }
               }
            }
         }
         // If no column actually shows a filter, ShowFilters is passed as false to the header
         // setup.
         if (usingFilter == false) {
            ShowFilters = false;
         }

         string whereCondition = "";
         // A non-empty hfFilter means a composed condition is active; it is loaded for this user
         // and query and merged into qb through a second builder.
         if (hfFilter.Value.Length != 0) {
            DataTable ConnectedFilter = C.ComposedCondition.Get(user.ID, qb.ID, conn);
            C.QueryBuilder qb2 = new C.QueryBuilder(qb.FormInfo.DbName, ConnectedFilter.Rows.Count == 0 ? null : Data.ArrayList(ConnectedFilter), qb.Joins, null, null, user, conn);
            qb.IncludeComposedCondition(qb2);

            // Builds a one-line summary for the heading. The spaced comparison operators are
            // swapped for placeholders before RemoveTags and restored afterwards.
            String fi =
               Html.RemoveTags(
                  qb2.ConditionInWords.Replace("<br>", " ").Replace(" > ", " [X1] ").Replace(" >= ", " [X2] ").Replace(" < ", " [X3] ").Replace(" <= ", " [X4] ")
               )
               .Replace(" [X1] ", " > ")
               .Replace(" [X2] ", " >= ")
               .Replace(" [X3] ", " < ")
               .Replace(" [X4] ", " <= ");

            // Summaries over 50 characters are cut to 47 plus "...". Example: a 60-character text
            // becomes 47 characters and "...".
            if (fi.Length > 50) {
               fi = user.Join("", fi.Substring(0, 47), "...");
            }
            if (fi.Length != 0) {
               whereCondition = "<span>" + HttpUtility.HtmlEncode(fi) + "</span>";
            }
            qb2.Dispose();
            qb2 = null;
            ConnectedFilter.Dispose();
            ConnectedFilter = null;
         }

         // The date range becomes part of the SQL condition used for loading, paging and the
         // footer.
         if (qb.DateColumnInfo.ID != 0) {
            QueryCondition += qb.IncludeDateCondition(d1.Value, d2.Value);
         }

         SearchAnalyzer search = new SearchAnalyzer();
         bool highlight = false;

         // Trims the search text in place; the cancel-search button is visible exactly when some
         // text remains, and that flag later gates Eval2.
         if (btCancelSearch.Visible = (tbSearch.Text = tbSearch.Text.Trim()) != "") {
            foreach (DataRow GridColumn in GridColumns) {
               if (filter.Search(GridColumn)) {
                  search.Include(GridColumn);
               }
            }
            // Each chbs item value is an index into DetailColumns; selected columns join the
            // search and mark highlight, and every item's selection is saved through Save_Search.
            for (int i = 0; i < chbs.Items.Count; i++) {
               int n = Parser.ToInt32(chbs.Items[i].Value);

               if (chbs.Items[i].Selected) {
                  search.Include((DataRow) DetailColumns[n]);
                  highlight = true;
               }

               C.GridColumns.Save_Search((DataRow) DetailColumns[n], chbs.Items[i].Selected, cmd);
            }

            search.Eval(tbSearch.Text, qb, user);
         }

         // Cancel-all appears only while a search is active and some filter is applied.
         btCancelAll.Visible = !btCancelSearch.Visible ? false : addFilter;

         C.Controls.SetDisplay(Table2.Rows[1].Style, btCancelSearch.Visible);

         imSearchPlus.Style["cursor"] = DomLib.Hand;
         imSearchPlus.Src = highlight ? "Images/Minus.gif" : "Images/Plus.gif";
         C.Controls.SetDisplay(chbs.Style, highlight);

         ColumnInfo SortColumn = new ColumnInfo(settings.SortColumn, true, conn);

         // Query is set before loading so it holds a value even if loading fails; it is replaced
         // after search conditions are added.
         Query = qb.GetQuery(0, true, QueryCondition + qb.DbUserCondition.ToString(), SortColumn, settings.SortDirection);

         DataTable Infinite;
         try {
            // Rows are fetched with QueryCondition alone; the user condition is added to the
            // stored query text, and ViewUserCondition narrows the rows in memory. In NoData mode
            // an empty table is used and the reported time is zero.
            Infinite = settings.NoData ? new DataTable() : Data.Get_Infinite(qb.GetQuery(0, false, QueryCondition, SortColumn, settings.SortDirection), conn);
            h4.Attributes["queryTime"] = user.FormatTimeSpan(settings.NoData ? TimeSpan.Zero : conn.LastQueryDuration);
         }
         catch (Exception er) {
            ShowError(er.Message);

            cmd.Dispose();
            return;
         }

         // qb.Distinct asks for duplicate rows to be collapsed in the loaded table before
         // searching and binding.
         if (qb.Distinct) {
            DataSaverSynchro.DistinctEntries(Infinite);
         }

         if (btCancelSearch.Visible) {
            search.Eval2(tbSearch.Text, Infinite, qb, QueryCondition, SortColumn, settings.SortDirection, user, conn);
         }

         // From here on QueryCondition also carries the user and search conditions, which the
         // footer and header calculations receive.
         QueryCondition += qb.DbUserCondition.ToString() + search.DbCondition;
         Query = qb.GetQuery(0, true, QueryCondition, SortColumn, settings.SortDirection);

         String ViewCondition = qb.ViewUserCondition.ToString() + search.ViewCondition;
         DataView view;
         try {
            // Filters and sorts the loaded rows with the view-level user and search conditions; an
            // error is handled like a failed load.
            view = qb.DataView(Infinite, ViewCondition, SortColumn, null, settings.SortDirection);
         }
         catch (Exception er) {
            ShowError(er.Message);

            cmd.Dispose();
            return;
         }
         // DataBind returns the view index of the first row on the current page, so grid item i
         // shows view[InnerIndex + i].
         int InnerIndex = settings.DataBind(view);

         // An empty Table2 width means FillControl set no fixed width; FormatValue receives this
         // flag.
         bool unitWidth = Table2.Width.Length == 0;
         for (int i = 0; i < dg.Items.Count; i++) {
            int id = Parser.ToInt32(view[InnerIndex + i]["id"]);

            // Rows are marked "x" in the created column; deleted marks count only in query mode.
            bool Bcreated = view[InnerIndex + i]["created"].ToString() == "x";
            bool Bdeleted = history == 0 && view[InnerIndex + i]["deleted"].ToString() == "x";

            // Colour codes: "B" makes the row bold only, "N" does nothing, "B" followed by a
            // colour makes it bold and coloured, and any other value is a colour. The value is
            // normalised through ToColor before it is written into the swatch.
            if (qb.ColorColumnInfo.ID != 0) {
               string color = view[InnerIndex + i][qb.ColorColumnInfo.Alias].ToString();

               if (color == "B") {
                  for (int j = 0; j < filter.Count; j++) {
                     dg.Items[i].Cells[j + 1].Style["font-weight"] = "bold";
                  }
               }
               else if (color != "N") {
                  if (color.StartsWith("B")) {
                     color = color.Substring(1);

                     for (int j = 0; j < filter.Count; j++) {
                        dg.Items[i].Cells[j + 1].Style["font-weight"] = "bold";
                     }
                  }

                  System.Web.UI.WebControls.Literal div = (System.Web.UI.WebControls.Literal) dg.Items[i].FindControl("div");

                  div.Text = "<td class=gfc2><div class=gd style=\"background-color:" + (color = Parser.ToString(Parser.ToColor(color))) + "\">&nbsp;</div></td>";

                  if (qb.ColorText) {
                     for (int j = 0; j < filter.Count; j++) {
                        dg.Items[i].Cells[j + 1].Style["color"] = color;
                     }
                  }
               }
            }

            for (int j = 0; j < filter.Count; j++) {
               dg.Items[i].Cells[j + 1].Text = Parser2.FormatValue(view[InnerIndex + i], (DataRow) GridColumns[j], unitWidth, false, true, Bcreated, user, conn);

               if (user.AdministratorRights) {
                  // For administrators, column index 5 (grid cell 6) of a deleted row becomes a
                  // link that asks for confirmation, puts the row id into hfRestore and clicks
                  // btRestore.
                  if (Bdeleted && j == 5) {
                     dg.Items[i].Cells[j + 1].Text =
                        "<a class=\"lf\" href=\"javascript:\" title=\"" + user.Dictionary[1149] + "\"" +
                        " onclick=\"cancelBubble2(event); if (confirm2('" + Client.Text(user.Dictionary[1150]) + "')) { " + C.Client.ID(hfRestore) + ".value = " + id + "; " + C.Client.ClickButton(btRestore) + " } return false;\">" +
                        dg.Items[i].Cells[j + 1].Text +
                        "</a>";
                  }
               }
            }

            // A row click stores its grid index in hfDetail and clicks btDetail, whose handler
            // calls FillDetail with that index.
            if (settings.ShowDetails) {
               dg.Items[i].Attributes["onclick"] = C.Client.ID(hfDetail) + ".value = '" + i + "'; " + C.Client.ClickButton(btDetail);
               dg.Items[i].Style["cursor"] = DomLib.Hand;
            }

            if (settings.ShowToolTip) {
               dg.Items[i].Cells[0].Attributes["onmouseover"] = "gfc_ov(this, event);";
               Details DetailsTip = new Details(qb, view[InnerIndex + i].Row, titleClm, DetailColumns, true, Bcreated, true, null, user, conn);
               if (DetailsTip.Text.Length != 0) {
                  dg.Items[i].Attributes["onmouseover"] = ToolTip.OnMouseOver_Detail(DetailsTip.Title, DetailsTip.Text);
               }
            }
         }

         // The heading shows the name, or a search title with the match count when a view
         // condition applies, followed by a filter icon and summary when a composed filter is
         // active.
         h4.InnerHtml = Html.InNobr(user.Join(" ", ViewCondition == "" ? name : SearchAnalyzer.Title(name, view.Count, user), hfFilter.Value.Length == 0 ? "" : "<img src=\"Images/DataGrid/Filter2.gif\" width=\"22\" height=\"11\" border=\"0\" style=\"position:relative;top:1px\">", hfFilter.Value.Length == 0 ? "" : whereCondition));

         // Shows rows after view filtering against all loaded rows.
         lCount.Text = user.Join(" / ", view.Count, view.Table.Rows.Count);
         // An empty grid has PageCount 0 but is shown as page "1 / 1".
         lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", dg.CurrentPageIndex + 1, dg.PageCount == 0 ? 1 : dg.PageCount));

         // On Form pages, row 5 of Table2 is displayed when the rows span more than one page or
         // when details can be browsed.
         if (Page is Form) {
            C.Controls.SetDisplay(Table2.Rows[5].Style, (view.Count > dg.PageSize) || (view.Count > 0 && settings.ShowDetails));
         }

         if (hlExport.Visible) {
            hlExport.Attributes["onclick"] =
               C.Client.Open(
                  C.HfValue.Url(
                     "DataGrid_Export.aspx" +
                     "?qid=" + qb.ID +
                     "&dc=" + denycustomization +
                     "&history=true" +
                     "&title=" + Client.Text(HttpUtility.UrlEncode(name)), h4
                  )
               ) + " return false;";
         }

         // Column 0 is kept at zero width; it carries the tooltip hover handler.
         dg.Columns[0].ItemStyle.Width = Unit.Pixel(0);
         dg.ShowFooter = (settings.ShowFooter && view.Count != 0);
         if (dg.ShowFooter) {
            C.DataGrid_Control.FindImage(dg).Attributes["title"] = user.Dictionary[939];
            // Footer totals are calculated in memory for fewer than 1000 rows; larger views go
            // through settings.CalculateFooter with the query condition.
            if (view.Count < 1000) {
               for (int i = 0; i < filter.Count; i++) {
                  C.DataGrid_Control.FindLiteral(i + 1, false, dg).Text = C.DataGrid_Control.CalculateFooter(view, (DataRow) GridColumns[i], user);
               }
            }
            else {
               settings.CalculateFooter(GridColumns, QueryCondition, qb, user, conn);
            }
         }

         TableDetails.Visible = imnr.Visible = imnr2.Visible = impr.Visible = impr2.Visible = settings.ShowDetails;

         // First and previous page are disabled on page 0; next and last are disabled on the final
         // page or when there are no pages. Example: index 2 of 3 pages disables next and last.
         impp.Enabled = impp2.Enabled = imfp.Enabled = imfp2.Enabled = !(dg.CurrentPageIndex == 0);

         imnp.Enabled = imnp2.Enabled = imlp.Enabled = imlp2.Enabled = !(dg.PageCount == 0 || dg.CurrentPageIndex == dg.PageCount - 1);

         if (settings.ShowDetails) {
            if (view.Count != 0) {
               // Reopens the details of the row located by Items_Index_DataGrid; -1 (not on this
               // page) falls back to the first row.
               int n = settings.Items_Index_DataGrid();

               FillDetail(n == -1 ? 0 : n, DetailColumns);
            }
            else {
               TableDetails.Visible = imnr.Enabled = imnr2.Enabled = impr.Enabled = impr2.Enabled = false;
            }
         }

         // Row 4 holds the no-entry text and the reset-filters link; it is shown for an empty view
         // or while filters apply.
         Table2.Rows[4].Visible = (view.Count == 0) ? true : addFilter;
         lNoEntry.Text = settings.NoData ?
            "<a href=\"javascript:\" class=\"lf\" onclick=\"" + C.Client.ClickButton(ibDataSource.ClientID) + " return false;\"><img src=\"Images/DataGrid/DataSource.gif\" width=\"24\" height=\"19\" border=\"0\" align=\"absmiddle\" style=\"margin-right:4px\">" + user.Join("", user.Dictionary[877], "...") + "</a>" :
            (view.Count == 0 ? Html.InNobr(user.Dictionary[661]) : "") + (!addFilter ? "" : (view.Count == 0 ? "<br>" : "") + "<a href=\"javascript:\" class=\"lf\" onclick=\"" + C.Client.ClickButton(btResetFilters) + " return false;\"><img src=\"Images/DataGrid/ResetFilters.gif\" width=\"22\" height=\"19\" border=\"0\" align=\"absmiddle\" style=\"margin-right:2px\">" + user.Join("", user.Dictionary[791], "...") + "</a>");

         // Persists the current view into the row whose id settings.vf holds.
         if (save) {
            DataSaver saver = new DataSaver("susers_vf", settings.vf, cmd);
            saver.Add("currentpageindex", dg.CurrentPageIndex);
            saver.Add("recordsperpage", dg.PageSize);
            saver.Add("search", tbSearch.Text);
            saver.Add("fromdate", d1.Value);
            saver.Add("todate", d2.Value);
            saver.Add("sortcolumn", settings.SortColumn);
            saver.Add("sortdirection", settings.SortDirection);

            saver.Add("nodata", settings.NoData.ToString());

            saver.Add("filter", hfFilter.Value);
            saver.Execute();
         }

         settings.SetupHeader(Table2, view, QueryCondition, ViewCondition, SortColumn, settings.SortDirection, hlSearch, null, tbSearch, btSearch, false, ShowFilters, unitWidth, false, filter, cmd);
         cmd.Dispose();

         C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);

         // Each visible, non-empty filter drop-down gets resizing, and with immediate filtering a
         // change clicks btRefresh.
         if (ShowFilters) {
            for (int i = 0; i < GridColumns.Count; i++) {
               DropDownList ddl = C.DataGrid_Control.FindDropDownList(i + 1, dg);
               if (ddl.Visible && ddl.Items.Count != 0) {
                  C.Controls.ddl_InitResizing(ddl, conn.ClientEvents, firstCall);
                  if (settings.UseFilterAtOnce) {
                     ddl.Attributes["onchange"] += C.Client.ddl_ClickButton(btRefresh);
                  }
               }
            }
         }

         search.Dispose();
         search = null;

         view.Dispose();
         view = null;
         Infinite.Dispose();
         Infinite = null;
         firstCall = false;
      }

      /// <summary>
      /// Shows the detail panel for grid item n and highlights that row; prev/next stay enabled at
      /// page edges only when the neighbouring item id outside the page is not 0.
      /// </summary>
      void FillDetail(int n, ArrayList DetailColumns) {
         C.DataGrid_Control settings = Settings();

         int ContentId = settings.Items_ID(n);
         // Saves the selected item and the one before it as the last viewed details, so they are
         // restored on the next visit.
         C.DataGrid_Control.SaveLastDetail(
            settings.LastDetail_ID = ContentId,
            qb.FormInfo.ID,
            settings.LastDetail_ID2 = settings.Items_ID(n - 1),
            qb.FormInfo.ID, settings.vf, conn
         );

         impr.Enabled = n != 0 || settings.PrevItem_ID != 0;
         imnr.Enabled = n != dg.Items.Count - 1 || settings.NextItem_ID != 0;
         for (int i = 0; i < dg.Items.Count; i++) {
            if (i == n) {
               // The selected row is painted grey and all other rows get the alternating item
               // colours by index parity.
               dg.Items[i].BackColor = Color.FromArgb(192, 192, 192);
            }
            else {
               dg.Items[i].BackColor = i % 2 == 0 ? settings.ItemColor : settings.AlternatingItemColor;
            }
         }

         ColumnInfo titleClm = new ColumnInfo(settings.TitleColumn, true, conn);
         qb.IncludeIds();
         qb.IncludeOwners();
         if (titleClm.ID != 0) {
            qb.Include(titleClm);
         }
         foreach (DataRow DetailColumn in DetailColumns) {
            qb.Include(DetailColumn);
         }

         try {
            // Loads the single record by id with all detail columns; the panel is shown only if
            // the row exists and the details text is non-empty.
            DataTable view = Data.Get(qb.GetQuery(0, false, " AND id = " + ContentId, null, null), conn);

            if (TableDetails.Visible = view.Rows.Count != 0) {
               Details details = new Details(qb, view.Rows[0], titleClm, DetailColumns, true, view.Rows[0]["created"].ToString() == "x", true, null, user, conn);

               if (TableDetails.Visible = details.Text != "") {
                  lblDetails.Text = details.Title;
                  Detail.Text = "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + details.Text + "</table>";
               }
            }
            view.Dispose();
            view = null;
         }
         catch {
            TableDetails.Visible = false;
         }
      }

      /// <summary>
      /// Replaces the grid with an error message: toolbars and links are hidden, rows 1, 2, 3 and 5
      /// of Table2 are collapsed, row 4 shows the message, and the count reads "0 / 0".
      /// </summary>
      void ShowError(string message) {
         DateTable.Visible = TableDetails.Visible =
         hlFilter.Visible = ibResetFilters.Visible = ibRefresh.Visible = hlSearch.Visible = hlExport.Visible = ibDelete.Visible = ibDataSource.Visible = false;

         C.Controls.SetDisplay(Table2.Rows[1].Style, false);
         C.Controls.SetDisplay(Table2.Rows[2].Style, false);
         C.Controls.SetDisplay(Table2.Rows[3].Style, false);
         C.Controls.SetDisplay(Table2.Rows[5].Style, false);

         h4.InnerHtml = Html.InNobr(name);
         lCount.Text = user.Join(" / ", 0, 0);
         lNoEntry.Text = C.Client.ErrorLabel(message, "");

         Table2.Rows[4].Visible = true;
      }

      /// <summary>
      /// History mode uses the history detail columns of the form; query mode asks
      /// ColumnInfo.Columns for kind 2.
      /// </summary>
      ArrayList LoadDetailColumns() {
         if (history != 0) {
            return Data.ArrayList(ColumnInfo.HistoryColumns_Detail(history, true, user, conn));
         }

         return ColumnInfo.Columns(users_vfc, qb, 2, true, false, false, user, conn);
      }

      #region Web Form Designer generated code
      override protected void OnInit(EventArgs e) {
         //
         // CODEGEN: This call is required by the ASP.NET Web Form Designer.
         //
         InitializeComponent();
         base.OnInit(e);
      }

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() {
         ibRefresh.Click += new ImageClickEventHandler(ibRefresh_Click);
         ibResetFilters.Click += new ImageClickEventHandler(ibResetFilters_Click);
         ibDelete.Click += new ImageClickEventHandler(ibDelete_Click);
         ibDataSource.Click += new ImageClickEventHandler(ibDataSource_Click);
         btSearch.Click += new  EventHandler(btSearch_Click);
         btCancelSearch.Click += new  EventHandler(btCancelSearch_Click);
         btCancelAll.Click += new  EventHandler(btCancelAll_Click);

         imfp2.Click += new ImageClickEventHandler(imfp2_Click);
         impp2.Click += new ImageClickEventHandler(impp2_Click);
         impr2.Click += new ImageClickEventHandler(impr2_Click);
         imnr2.Click += new ImageClickEventHandler(imnr2_Click);
         imnp2.Click += new ImageClickEventHandler(imnp2_Click);
         imlp2.Click += new ImageClickEventHandler(imlp2_Click);

         dg.ItemCommand += new DataGridCommandEventHandler(dg_ItemCommand);
         rpp.SelectedIndexChanged += new  EventHandler(rpp_SelectedIndexChanged);

         imfp.Click += new ImageClickEventHandler(imfp_Click);
         impp.Click += new ImageClickEventHandler(impp_Click);
         impr.Click += new ImageClickEventHandler(impr_Click);
         imnr.Click += new ImageClickEventHandler(imnr_Click);
         imnp.Click += new ImageClickEventHandler(imnp_Click);
         imlp.Click += new ImageClickEventHandler(imlp_Click);

         btRefresh.Click += new  EventHandler(btRefresh_Click);
         btResetFilters.Click += new  EventHandler(btResetFilters_Click);
         
         btDetail.Click += new  EventHandler(btDetail_Click);

         btRestore.Click += new  EventHandler(btRestore_Click);

         this.Load += new EventHandler(Page_Load);
      }

      /// <summary>
      /// The query builder is created by InitControl, so it is released here once the control is
      /// disposed.
      /// </summary>
      public override void Dispose() {
         base.Dispose();
         if (qb != null) {
            qb.Dispose();
            qb = null;
         }
      }

      #endregion

      void btRefresh_Click(object sender, System.EventArgs e) {
         Update(true);
      }
      
      void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         Update(true);
      }

      /// <summary>
      /// Clears the composed filter, returns to the first page and sets resetFilters so the filter
      /// loop clears the drop-downs.
      /// </summary>
      void btResetFilters_Click(object sender, System.EventArgs e) {
         dg.CurrentPageIndex = 0;
         hfFilter.Value = "";
         resetFilters = true;
         Update(true);
      }

      void ibResetFilters_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         btResetFilters_Click(sender, null);
      }

      /// <summary>
      /// Switches NoData and clears all filters, so the next load starts from page 0 unfiltered.
      /// </summary>
      void ibDataSource_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         dg.CurrentPageIndex = 0;
         hfFilter.Value = "";
         resetFilters = true;

         C.DataGrid_Control settings = Settings();
         settings.NoData = !settings.NoData;

         Update(true);
      }

      void btSearch_Click(object sender, System.EventArgs e) {
         dg.CurrentPageIndex = 0;

         Update(true);
      }

      void btCancelSearch_Click(object sender, System.EventArgs e) {
         dg.CurrentPageIndex = 0;
         tbSearch.Text = "";

         Update(true);
      }

      void btCancelAll_Click(object sender, System.EventArgs e) {
         dg.CurrentPageIndex = 0;
         tbSearch.Text = "";
         hfFilter.Value = "";
         resetFilters = true;

         Update(true);
      }

      /// <summary>
      /// Passes DateTime.MaxValue as the date to DeleteHistory for this query's table, then shows
      /// the first page again.
      /// </summary>
      void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         DataSaverSynchro.DeleteHistory(qb.FormInfo.DbName, DateTime.MaxValue, user, conn);

         dg.CurrentPageIndex = 0;
         Update(true);
      }
      
      void dg_ItemCommand(object source, DataGridCommandEventArgs e) {
         if (e.CommandName == "sort") {
            Settings().SwapSort(e);
            Update(true);
         }
      }

      /// <summary>
      /// Only sets the page size; ASP.NET raises change events before the postback button's click,
      /// so the btRefresh click from the onchange script runs Update with the new size.
      /// </summary>
      void rpp_SelectedIndexChanged(object sender, System.EventArgs e) {
         dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
      }

      void imfp2_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         dg.CurrentPageIndex = 0;
         Update(true);
      }

      void impp2_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         if (dg.CurrentPageIndex > 0) {
            dg.CurrentPageIndex -= 1;
         }
         Update(true);
      }

      /// <summary>
      /// On the first row of a page, the previous item becomes the remembered detail and the view
      /// moves back one page, so Update reopens it there; otherwise the row above is shown.
      /// </summary>
      void impr2_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         C.DataGrid_Control settings = Settings();

         int View_Index_DataGrid = settings.Items_Index_DataGrid();

         if (View_Index_DataGrid == 0) {
            settings.LastDetail_ID = settings.PrevItem_ID;
            if (dg.CurrentPageIndex > 0) {
               dg.CurrentPageIndex -= 1;
            }
            Update(true);
            return;
         }

         FillDetail(View_Index_DataGrid - 1, LoadDetailColumns());
      }

      /// <summary>
      /// On the last row of a page, the next item becomes the remembered detail and the view moves
      /// forward one page; otherwise the row below is shown.
      /// </summary>
      void imnr2_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         C.DataGrid_Control settings = Settings();

         int View_Index_DataGrid = settings.Items_Index_DataGrid();

         if (View_Index_DataGrid == dg.Items.Count - 1) {
            settings.LastDetail_ID = settings.NextItem_ID;
            dg.CurrentPageIndex += 1;
            Update(true);
            return;
         }

         FillDetail(View_Index_DataGrid + 1, LoadDetailColumns());
      }

      void imnp2_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         dg.CurrentPageIndex += 1;
         Update(true);
      }

      void imlp2_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         dg.CurrentPageIndex = dg.PageCount - 1;
         Update(true);
      }

      void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         imfp2_Click(sender, e);
      }

      void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         impp2_Click(sender, e);
      }

      void impr_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         impr2_Click(sender, e);
      }

      void imnr_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         imnr2_Click(sender, e);
      }

      void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         imnp2_Click(sender, e);
      }

      void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
         imlp2_Click(sender, e);
      }

      void btDetail_Click(object sender, System.EventArgs e) {
         FillDetail(Parser.ToInt32(hfDetail.Value), LoadDetailColumns());
      }

      /// <summary>
      /// Restores a deleted record from its history row; only administrators can do this.
      /// </summary>
      void btRestore_Click(object sender, System.EventArgs e) {
         if (user.AdministratorRights) {
            DbRow row = new DbRow("SELECT * FROM " + qb.FormInfo.DbName + " WHERE id = " + Parser.ToInt32(hfRestore.Value), conn);
            if (row.Read()) {
               DbCommand cmd = new DbCommand(conn);
               // The live table name is the history table name without its last 8 characters.
               // Example: "orders_history" becomes "orders". The history row's changedid picks the
               // record to write.
               DataSaver saver = new DataSaver(qb.FormInfo.DbName.Substring(0, qb.FormInfo.DbName.Length - 8), Parser.ToInt32(row["changedid"]), true, cmd);
               saver.Add("id2", 0);
               saver.Add("pid2", 0);
               saver.Add("userid", row["userid2"]);

               // Copies every field except the history bookkeeping columns; the original author
               // comes from userid2, and id2 and pid2 are reset to 0.
               for (int i = 0; i < row.FieldCount; i++) {
                  string field = row.GetName(i).ToLower();
                  if (field != "id" && field != "date" && field != "userid" && field != "changedid" && field != "userid2" && field != "created" && field != "deleted") {
                     saver.Add(field, row[i]);
                  }
               }
               saver.Execute();

               // The restored history row is deleted, then the grid is refreshed and saved.
               cmd.CommandText = "DELETE FROM " + qb.FormInfo.DbName + " WHERE id = " + Parser.ToInt32(hfRestore.Value);
               cmd.ExecuteNonQuery();
               cmd.Dispose();

               Update(true);
            }
         }
      }
   }
}
