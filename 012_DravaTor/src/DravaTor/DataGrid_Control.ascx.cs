/*
 * Shows rows of a configured query as a paged, filterable and searchable grid, with an optional
 * detail panel for the selected row. InitControl stores the query id and history level and trims
 * the grid columns; FillControl reads them back through Settings and does the main work. On the
 * first request FillControl sets defaults, toolbar links and client script. On every request it
 * builds a WHERE condition from the header drop-downs, the date range and the search text, counts
 * and binds the page, then formats cells, tooltips, footers and paging buttons. The click handlers
 * change settings through Settings and call FillControl again. Methods given a null connection
 * open their own and close it before returning.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Base for the grid user control; the fields below are the markup controls it fills.
	/// </summary>
	public abstract class DataGrid_Control : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddlRpp;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Literal Detail;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable TableDetails;
		protected System.Web.UI.WebControls.Label lblDetails;
		protected System.Web.UI.WebControls.TextBox tbSearch;
		protected System.Web.UI.WebControls.HyperLink hlSearch;
		protected System.Web.UI.WebControls.HyperLink hlCustomize;
		protected System.Web.UI.WebControls.HyperLink hlImport;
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
		/// Date range pickers. They feed the date condition when the query has a date column, and
		/// they are also handed to every settings wrapper.
		/// </summary>
		protected _Date _Date1, _Date2;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable_Upper;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		/// <summary>
		/// Row index on the current page; lbtDetail_Click parses it and passes it to FillDetail.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfDetail;
		protected System.Web.UI.WebControls.LinkButton lbtDetail;
		protected System.Web.UI.WebControls.CheckBoxList chbSearchDetails;
		protected System.Web.UI.HtmlControls.HtmlTable Table3, Table2;
		protected System.Web.UI.WebControls.ImageButton imFirstPage_Upper, imPrevPage_Upper, imPrev_Upper, imNext_Upper, imNextPage_Upper, imLastPage_Upper;
		protected System.Web.UI.WebControls.ImageButton imFirstPage, imPrevPage, imPrev, imNext, imNextPage, imLastPage;
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.Label ExtendedSearch;
		protected System.Web.UI.HtmlControls.HtmlImage imSearchPlus;
		protected System.Web.UI.HtmlControls.HtmlTable TableMenu_Search;
		protected System.Web.UI.WebControls.Label lblExtendedSearch;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.ImageButton ibResetFilters, ibReload, ibDelete;
		protected System.Web.UI.WebControls.HyperLink hlNewRecord, hlSortOrder;
		protected System.Web.UI.HtmlControls.HtmlTable SearchTable;
		/// <summary>
		/// Target URL for the edit image on form pages; lbtSaveForm_Click redirects to it after a
		/// successful save.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfSaveForm;
		protected System.Web.UI.WebControls.LinkButton lbtSaveForm;
		protected System.Web.UI.WebControls.HyperLink hlExcel, hlExport, hlWord, hlOutlook;
		protected System.Web.UI.WebControls.HyperLink hlFilter;
		/// <summary>
		/// Multiselect filter marker. When it is non-empty, the saved multiselect condition
		/// replaces the header drop-down conditions in FinalCondition, and the title shows a filter
		/// icon.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfFilter;
		/// <summary>
		/// Posts a bulk "assign value" request; the two hidden fields below carry the value and the
		/// column id to btCCh_Click.
		/// </summary>
		protected System.Web.UI.WebControls.Button btCCh;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfCCh_Value;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfCCh_ID;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The generated SQL kept in a label, so it survives postbacks in view state. Delete and
		/// bulk assign use it to pick their rows, and the export links pass the label's client id.
		/// </summary>
		public string Query { get { return lblQuery.Text; } set { lblQuery.Text = value; } }
		/// <summary>
		/// Zero leaves the table width unchanged.
		/// </summary>
		public int Width { set { if (value != 0) Table1.Width = value.ToString(); } }
		public DataGrid DataGrid { get { return dg; } }
		public _Date Date1 { get { return this._Date1; } }
		public _Date Date2 { get { return this._Date2; } }
		/// <summary>
		/// Every access builds a new wrapper over the grid and both date controls, so no field of
		/// the wrapper object itself outlives one call.
		/// </summary>
		public C.DataGrid_Control Settings { get { return new C.DataGrid_Control(dg, this._Date1, this._Date2); } }

		/// <summary>
		/// Records the query and history level, then trims the grid to one leading column plus one
		/// per grid column. With 12 declared columns and 5 grid columns, index 6 is removed until 6
		/// remain; cell j+1 then shows grid column j.
		/// </summary>
		public void InitControl(QueryBuilder qb, int history, SqlConnection conn)
		{
			C.DataGrid_Control a = Settings;
			a.Query = qb.ID;
			a.History = history;

			DataTable GridColumns = history == 0 ? ColumnInfo2.GridColumns(qb, true, User.Current, conn) : ColumnInfo2.GridColumns_History(history, true, User.Current, conn);

			while (dg.Columns.Count > GridColumns.Rows.Count + 1)
				dg.Columns.RemoveAt(GridColumns.Rows.Count + 1);
		}

		/// <summary>
		/// Zobrazení chybové hlášky. Pro simulaci prázdné tabulky.
		/// </summary>
		private void ShowError(string message, SqlConnection conn, bool nullconn)
		{
			// The connection is closed only when FillControl opened it itself.
			if (nullconn) { conn.Close(); conn.Dispose(); }
			TableDateCondition.Visible = TableDetails.Visible = false;
			hlNewRecord.Visible = hlFilter.Visible = ibResetFilters.Visible = ibReload.Visible = hlSearch.Visible = hlImport.Visible = hlExport.Visible = hlExcel.Visible = hlWord.Visible = hlOutlook.Visible = ibDelete.Visible = hlSortOrder.Visible = false;
			// Hides the search, upper toolbar and related rows and shows row 4, the no-entries
			// row, so the message in lNoEntry looks like an empty table.
			Table1.Rows[1].Style["display"] = Table1.Rows[2].Style["display"] = Table1.Rows[3].Style["display"] = Table1.Rows[5].Style["display"] = C.Controls.Display(false);
			lblTitle.Text = Settings.Title;
			lNoEntry.Text = message;
			Table1.Rows[4].Visible = true;
		}

		/// <summary>
		/// Main fill for the grid; every event handler ends here. When conn is null, a connection
		/// is opened here and closed on each exit path.
		/// </summary>
		public void FillControl(SqlConnection conn)
		{
			C.DataGrid_Control a = Settings;
			bool nullConn = conn == null; if (nullConn) { conn = new SqlConnection(Conn.ConnectionString); conn.Open(); }
			User User = User.Current;

			C.QueryBuilder qb = new C.QueryBuilder(a.Query, a.HistoryMode, conn);
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			// Zero means the command waits without a time limit.
			cmd.CommandTimeout = 0;
			DataSaver ds;
			// Client menu and the customize link are set up only on the first request; later
			// postbacks keep them through view state.
			if (!Page.IsPostBack) // poprvé v životě
			{
				Client.InitMenuTable(MenuTable, null);
				hlCustomize.ToolTip = Dictionary.CustomizeTable;
				hlCustomize.Attributes["onclick"] = Client.NewWindow("DataGrid_Customize.aspx?HistoryMode=" + a.HistoryMode + "&qid=" + a.Query + "&hid=" + a.History + "&title=" + Client.FormatJS(a.Title));
			}
			DataTable GridColumns = a.History == 0 ? ColumnInfo2.GridColumns(qb, true, User, conn) : ColumnInfo2.GridColumns_History(a.History, true, User, conn);
			DataTable DetailColumns = a.History == 0 ? ColumnInfo2.DetailColumns(qb.ID, User, conn) : ColumnInfo2.DetailColumns_History(a.History, User, conn);

			// More than 50 columns shows an error instead of the grid and stops here.
			if (GridColumns.Rows.Count > 50)
			{ ShowError("<nobr>" + Dictionary.Max50Columns, conn, nullConn); return; }

			// First-request defaults: date pickers, page 0, 10 rows per page and descending sort.
			// The history-0 branch replaces the sort with the query's own.
			if (!Page.IsPostBack)
			{
				a.SetupFilters(GridColumns);

				lblFrom.Text = Dictionary.From + ":"; lblTo.Text = Dictionary.To + ":";
				_Date1.Time = _Date2.Time = false;
				_Date1.SetDay(1);

				a.CurrentPageIndex = 0;
				a.LastDetail_ID = a.LastDetail_ID2 = 0;
				a.RecordsPerPage = 10;

				a.SortColumn_ID = 0;
				a.SortDirection = "DESC";

				#region if {history = 0}
				if (a.History == 0)
				{
					a.FormInfo_ID = qb.FormInfo.ID;
					a.FormInfo_DbName = qb.FormInfo.DbName;
					a.FormInfo_AllowModify = qb.FormInfo.AllowModify;
					a.Join = qb.GetJoin();

					// Systémový filtr
					if (!Parser.ToBool(dg.Attributes["OverrideCondition"]))
						a.SystemCondition = qb.Condition;

					// Implicitní řazení
					a.SortColumn_ID = qb.SortColumnInfo.ID;
					a.SortDirection = qb.SortDirection;

					// Barvy a datum
					if (qb.ColorColumnInfo.ID != 0)
					{
						a.ColorColumn_ID = qb.ColorColumnInfo.ID;
						a.ColorColumn_DbName = qb.ColorColumnInfo.DbName;
					}
					// The date range row appears only when the query names a date column. A
					// default date that fails to parse leaves _Date1 at day 1.
					TableDateCondition.Visible = (qb.DateColumnInfo.ID != 0);
					if (qb.DateColumnInfo.ID != 0)
					{
						a.DateColumn_ID = qb.DateColumnInfo.ID;
						a.DateColumn_DbName = qb.DateColumnInfo.DbName;
						try
						{ _Date1.Date = Parser.ToDateTime(qb.DefaultDate); }
						catch { }
					}
				}
				#endregion
				#region if {history > 0}
				else
				{
					// History views read from the form's table name plus "_history" and hide
					// import, export, delete and sort order.
					FormInfo FormInfo = new FormInfo(a.History, conn);
					a.FormInfo_ID = FormInfo.ID;
					a.FormInfo_DbName = FormInfo.DbName + "_history";
					a.FormInfo_AllowModify = FormInfo.AllowModify;
					TableDateCondition.Visible
						= hlImport.Visible
						= hlExport.Visible
						= hlExcel.Visible
						= hlWord.Visible
						= hlOutlook.Visible
						= ibDelete.Visible = hlSortOrder.Visible = false;
				}
				#endregion

				// Runs after the defaults above, so any setting it restores replaces them.
				a.LoadUserSettings(cmd, a.Query, tbSearch, hfFilter);

				hlNewRecord.Visible = a.NewRecord && !a.history;
				if (a.NewRecord && !a.history)
				{
					hlNewRecord.NavigateUrl = "Form.aspx?form=" + a.FormInfo_ID + "&viewpage=" + ViewPageInfo.QS;
					hlNewRecord.ToolTip = Dictionary.NewRecord + "...";
				}

				hlFilter.ToolTip = Dictionary.Multiselect + "...";
				hlFilter.Attributes["onclick"] = Client.NewWindow("Multiselect.aspx?query=" + a.Query + "&hf=" + hfFilter.ClientID + "&ib=" + ibReload.ClientID);

				hlImport.Visible = User.Administrator && !a.history;
				if (User.Administrator && !a.history)
				{
					hlImport.ToolTip = Dictionary.ImportData + "...";
					hlImport.Attributes["onclick"] = Client.NewWindow("DataGrid_Import.aspx?qid=" + a.Query + "&pform=" + FormInfo.QS + "&pid=" + Sys.QS_ID);
				}

				hlExcel.Visible = hlExport.Visible = hlWord.Visible = hlOutlook.Visible = !a.history;
				if (!a.history)
				{
					hlExport.ToolTip = Dictionary.ExportData + "...";
					if (!a.ExcelImport)
						hlExcel.ToolTip = "Microsoft Excel Export...";
				}

				// The sort-order link appears only when the form has an editable integer text-box
				// column.
				bool sortOrder = !a.history && Sys.DT("SELECT [id] FROM [scolumns] WHERE [table] = " + a.FormInfo_ID + " AND [type] = 'TextBox' AND [validation] = 'Integer' AND [editmode] = 'True'", conn).Rows.Count != 0;
				hlSortOrder.Visible = sortOrder;
				if(sortOrder)
					hlSortOrder.ToolTip = Dictionary.SortOrder + "...";

				// Delete is offered to administrators outside history views; the tooltip and
				// confirmation text come in four languages from Dictionary.Get.
				ibDelete.Visible = User.Administrator && a.History == 0;
				if (User.Administrator && a.History == 0)
				{
					ibDelete.ToolTip = a.history ? Dictionary.Get("Smazat historii", "Delete history", "Historie löschen", "Effacer la histoire") : Dictionary.Get("Smazat data v tabulce", "Delete data in table", "Daten in Tabelle löschen", "Effacer les données dans le tableau");
					Client.ActivateDelete(ibDelete, a.history ? Dictionary.Get("historii", "history", "Historie", "histoire") : Dictionary.Get("data", "data", "Data", "données"));
				}
				ibResetFilters.ToolTip = Dictionary.ResetFilters;
				ibReload.ToolTip = Dictionary.ReloadTable;

				a.SetupSearch(GridColumns, DetailColumns, ibReload, tbSearch, lSearch, btCancelSearch, imSearchPlus, TableMenu_Search, chbSearchDetails, lblExtendedSearch);

				lNoEntry.Text = "<nobr>" + Dictionary.NoEntries;

				// Page sizes are 1, 5 and 10 to 100 in steps of 10, twelve items in all.
				ddlRpp.Items.Add("1");
				ddlRpp.Items.Add("5");
				for (int i = 1; i <= 10; i++)
					ddlRpp.Items.Add((i * 10).ToString());
				C.Controls.ddl_SelectValue(ddlRpp, a.RecordsPerPage.ToString());
				// With immediate filtering, changing the page size or either date clicks the
				// reload button.
				if (a.UseFilterAtOnce)
					ddlRpp.Attributes["onchange"] = _Date1.OnChange = _Date2.OnChange = "document.all." + ibReload.ClientID + ".click();";

				// Adds pressed-state script to all twelve paging buttons, upper and lower.
				lJavaScript.Text += Client.JavaScript(
					Client.imDown(imFirstPage) + Client.imDown(imFirstPage_Upper)
					+ Client.imDown(imPrevPage) + Client.imDown(imPrevPage_Upper)
					+ Client.imDown(imPrev) + Client.imDown(imPrev_Upper)
					+ Client.imDown(imNext) + Client.imDown(imNext_Upper)
					+ Client.imDown(imNextPage) + Client.imDown(imNextPage_Upper)
					+ Client.imDown(imLastPage) + Client.imDown(imLastPage_Upper));

				if (a.ShowGrid)
					lJavaScript.Text += Client.JavaScript("dg_ShowGrid(" + dg.ClientID + ", '#e6e6e6');");
				Table1.Rows[2].Style["display"] = C.Controls.Display(a.ShowUpperToolbar);

				// assistant pro floating upper toolbar
				int CorrectiveWidth = (User.Administrator ? 33 : 10) + a.LeftPadding;
				// When the toolbar table is wider than the window (DIF below zero), the first-page
				// buttons shift by the horizontal scroll. The menu and toolbar tables are resized
				// to the smaller of visible width minus the margin and grid width minus 2. The
				// first run waits 0 ms and later runs wait 1000 ms; the Moving flag stops runs
				// from overlapping.
				string OnScroll = "var t = " + Table3.ClientID + "; if (t.Moving == null && t.DIF < 0) { t.Moving = true; var n = 0; if (t.Moved) n = 1000;"
					+ " setTimeout('document.all." + imFirstPage_Upper.ClientID + ".style.marginLeft = document.all." + imFirstPage.ClientID + ".style.marginLeft = document.body.scrollLeft + \"px\"; var t = " + Table3.ClientID + "; " + MenuTable.ClientID + ".width = " + Table2.ClientID + ".width = t.width = Math.min(document.body.scrollLeft + document.body.clientWidth - " + CorrectiveWidth + ", " + Table1.ClientID + ".offsetWidth - 2); t.Moving = null; t.Moved = true;', n); }";
				Client.OnScroll += OnScroll;
				// On load, DIF is measured and the scroll script runs once. The try opened here is
				// closed by the next line.
				Client.OnLoad += "try { " + Table3.ClientID + ".DIF = document.body.clientWidth - " + CorrectiveWidth + " - " + Table3.ClientID + ".offsetWidth; " + OnScroll;
				Client.OnLoad += TableDetails.ClientID + ".width = Math.min(" + TableDetails.ClientID + ".offsetWidth, document.body.clientWidth - 10); } catch (e) {}";
			}
			#region WHERE condition cycle, set inter-condition for users
			// Runs on every request. Each grid column i has header controls named with i+1, which
			// are found inside the grid and read by the analyzer.
			FilterAnalyzer FilterAnalyzer = new FilterAnalyzer(a.FormInfo_DbName, GridColumns, a.Query, User, conn);

			string cond = "";
			bool dateCond = false;
			for (int i = 0; i < GridColumns.Rows.Count; i++)
			{
				DropDownList ddl_H = C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg);
				HtmlInputCheckBox chb_search = C.Controls.chb_html("CheckBox" + (i + 1), dg);
				FilterAnalyzer.Analyze(i, ddl_H, chb_search);

				// Rows with id 0 have no saved per-user column record, so nothing is written for
				// them.
				if ((int)GridColumns.Rows[i]["id"] != 0)
				{
					ds = new DataSaver("susers_vfc", (int)GridColumns.Rows[i]["id"], cmd);
					ds.Add("search", chb_search.Checked.ToString());
					ds.Execute();
				}
				// A selected header filter adds its condition. A filter on the date column itself
				// also turns off the separate date range condition below.
				if (ddl_H.SelectedIndex != -1)
				{
					cond += FilterAnalyzer.Condition(i);
					if (FilterAnalyzer.Condition(i) != "" && a.DateColumn_ID != 0 && (int)GridColumns.Rows[i]["columnid"] == a.DateColumn_ID)
						dateCond = true;

					if ((int)GridColumns.Rows[i]["id"] != 0)
					{
						ds = new DataSaver("susers_vfc", (int)GridColumns.Rows[i]["id"], cmd);
						ds.Add("selectedtext", ddl_H.SelectedItem.Text);
						ds.Add("selectedvalue", ddl_H.SelectedValue);
						ds.Execute();
					}
				}
			}

			if (a.DateColumn_ID != 0 && !dateCond)
				cond += a.DateCondition(a.FormInfo_DbName);

			// Search text adds its condition and shows both the cancel button and the search row.
			btCancelSearch.Visible = tbSearch.Text != "";
			if (tbSearch.Text != "")
				cond += SearchCondition(a, GridColumns, FilterAnalyzer, DetailColumns, cmd, conn);
			#endregion
			Table1.Rows[1].Style["display"] = C.Controls.Display(btCancelSearch.Visible);

			// The paging handlers set ignoreChange, so a page move keeps the stored condition and
			// page size instead of rereading the header controls.
			if (!ignoreChange)
			{
				a.FinalCondition = a.SystemCondition + (hfFilter.Value == "" ? cond : new C.QueryBuilder(a.FormInfo_DbName, C.Multiselect.Get(User.ID, a.Query, conn), conn).Condition);
				a.RecordsPerPage = Parser.ToInt32(ddlRpp.SelectedValue);
			}
			a.SaveUserSettings(cmd, tbSearch.Text, hfFilter.Value);

			// The sort column is reloaded, and its resolved id replaces the stored one.
			ColumnInfo SortColumnInfo = new ColumnInfo(a.SortColumn_ID, true, conn); a.SortColumn_ID = SortColumnInfo.ID;
			// Query, the property in lblQuery, is the plain query used by export, delete and
			// assign. Query2 lists the grid columns and is the one bound to the grid.
			Query = a.GetQuery(SortColumnInfo); string Query2 = a.GetQuery(GridColumns, SortColumnInfo);
			int GridItems_Count = 0, GridItems2_Count = 0;
			DataTable dt;
			try
			{
				// Conditions are appended straight after "WHERE 0=0", so each fragment must carry
				// its own leading connector. The second count ignores user filters and is reused
				// when no user filter applies.
				GridItems_Count = Parser.ToInt32(Sys.ExecuteScalar_Infinite("SELECT COUNT(*) FROM [" + a.FormInfo_DbName + "]" + a.Join + " WHERE 0=0" + a.FinalCondition, conn));
				if (a.FinalCondition == a.SystemCondition)
					GridItems2_Count = GridItems_Count;
				else
					GridItems2_Count = Parser.ToInt32(Sys.ExecuteScalar_Infinite("SELECT COUNT(*) FROM [" + a.FormInfo_DbName + "]" + a.Join + " WHERE 0=0" + a.SystemCondition, conn));
				dt = a.DataBind(GridItems_Count, Query2, conn);
			}
			catch (Exception ex)
			{ ShowError(ex.Message + "<span class=Hidden>" + GridItems_Count + "; " + GridItems2_Count + "; " + Query2 + "</span>", conn, nullConn); return; }
			// Each row's edit link passes the id of the row before it; the first row takes its
			// predecessor from the settings.
			string PrevItem_ID = a.PrevItem_ID;
			for (int i = 0; i < dg.Items.Count; i++)
			{
				if (a.ColorColumn_ID != 0)
				{
					// The color panel shows only when the query has a color column; its value
					// comes from the row's "color" field.
					Panel p = (Panel)dg.Items[i].FindControl("p");
					p.BackColor = C.Parser.ToColor(dt.Rows[i]["color"]);
					p.Visible = true;
				}
				HtmlImage im = (HtmlImage)dg.Items[i].FindControl("im");
				im.Visible = !a.history;
				if (!a.history)
				{
					im.Alt = Dictionary.EditRecord;
					string attr = "'Form.aspx?form=" + a.FormInfo_ID + "&id=" + dt.Rows[i]["id"] + "&form_=" + a.FormInfo_ID + "&id_=" + PrevItem_ID + "&viewpage=" + ViewPageInfo.QS + "&users_vf_id=" + a.Users_vf_ID + "&users_scrollx=' + document.body.scrollLeft + '&users_scrolly=' + document.body.scrollTop";
					// Outside a form, the link just navigates. Inside a form, the URL goes to
					// hfSaveForm and lbtSaveForm is clicked, so the form is saved before leaving.
					if (!Form.IsForm)
						im.Attributes["onmousedown"] = "jsWait2(" + attr + "); " + Client.CancelBubble();
					else
						im.Attributes["onmousedown"] = hfSaveForm.ClientID + ".value = " + attr + " + '&path=" + FormPath.Next() + "'; " + lbtSaveForm.ClientID + ".click(); " + Client.CancelBubble();
				}
				// The first two result columns are skipped, so grid column j is read from result
				// column 2+j and written to cell j+1.
				for (int j = 0; j < GridColumns.Rows.Count; j++)
					dg.Items[i].Cells[j + 1].Text = Parser.FormatValue_DataGrid(dt.Rows[i][2 + j].ToString(), GridColumns.Rows[j], false, User, conn);
				a.SetupDetails(i, hfDetail, lbtDetail);

				PrevItem_ID = dt.Rows[i]["id"].ToString();
			}

			// Tooltips cost one detail query per row. Hovering the first cell turns the tooltip
			// off.
			if (a.ShowToolTip)
			{
				string Title = "", Details = "";
				ColumnInfo tac = new ColumnInfo(a.TitleColumn_ID, true, conn);
				for (int i = 0; i < dg.Items.Count; i++)
				{
					dg.Items[i].Cells[0].Attributes["onmouseover"] = "domTT_deactivate(this.parentElement.id); " + Client.CancelBubble();

					a.GetDetails(Parser.ToInt32(a.Items_ID(i)), a.FormInfo_DbName, a.FormInfo_AllowModify, tac, DetailColumns, ref Title, ref Details, User, conn);
					if (Details != "")
						dg.Items[i].Attributes["onmouseover"] = ToolTip.OnMouseOver_Detail(Title, "<TABLE width=100% cellSpacing=0 cellPadding=0 border=0 style=\"background-color: #f1f1f1\">" + Details + "</TABLE>");
				}
			}

			// With any condition, the title includes the match count; an active multiselect filter
			// adds a filter icon.
			lblTitle.Text = "<nobr>" + (cond == "" ? a.Title : Search.Title(a.Title, GridItems_Count))
						+ (hfFilter.Value != "" ? "<img src=\"Images/DataGrid/Filter2.gif\" width=22 height=11 border=0 style=\"position:relative;top:1px\" />" : "");
			// Matches under all filters, then rows under the system condition only, for example
			// "12 / 340".
			lFound.Text = "<nobr>" + GridItems_Count + " / " + GridItems2_Count;
			// A page count of 0 is shown as 1, so an empty result reads "1 / 1".
			lPage.Text = "<nobr>" + Dictionary.Page + " " + (a.CurrentPageIndex + 1) + " / " + (a.PageCount == 0 ? 1 : a.PageCount);

			hlExport.Attributes["onclick"] = Client.NewWindow(C.HfValue.URL("DataGrid_Export.aspx?qid=" + a.Query + "&title=" + Client.FormatJS(a.Title), lblQuery.ClientID));
			hlExcel.Attributes["onclick"] = Client.NewWindow(C.HfValue.URL("DataGrid_Excel.aspx?qid=" + a.Query + "&title=" + Client.FormatJS(a.Title) + "&import=" + a.ExcelImport, lblQuery.ClientID));
			hlWord.Attributes["onclick"] = Client.NewWindow(C.HfValue.URL("DataGrid_Word.aspx?qid=" + a.Query + "&title=" + Client.FormatJS(a.Title), lblQuery.ClientID));
			hlOutlook.Attributes["onclick"] = Client.NewWindow(C.HfValue.URL("DataGrid_Outlook.aspx?qid=" + a.Query + "&title=" + Client.FormatJS(a.Title), lblQuery.ClientID));
			hlSortOrder.Attributes["onclick"] = Client.NewWindow(C.HfValue.URL("DataGrid_SortOrder.aspx?qid=" + a.Query + "&form=" + a.FormInfo_ID, lblQuery.ClientID));

			// Header setup runs before the loop below, which adds the filter items to each header
			// drop-down.
			a.SetupHeader(Table1, GridColumns, null, lblTitle, ibReload, hlSearch, tbSearch, btCancelSearch, a.Join, new string[] { cond }, FilterAnalyzer, cmd);

			for (int i = 0; i < GridColumns.Rows.Count; i++)
			{
				DropDownList ddl_H = C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg);
				if (a.History == 0 && ddl_H.Visible && (int)GridColumns.Rows[i]["id"] != 0)
				{
					// Value -1 ("...") opens the filter dialog through jsFilter, which returns
					// false to stop further onchange code. Value -2 appears only for columns that
					// allow bulk assignment; the drop-down carries the client ids of the hidden
					// fields and button it fills and clicks.
					ddl_H.Items.Add(new ListItem("...", "-1"));
					ddl_H.Attributes["onchange"]
					  = "if (jsFilter(this, " + a.Query + ", " + GridColumns.Rows[i]["columnid"]
					  + ", " + GridColumns.Rows[i]["id"] + ")) return false;";
					ddl_H.Attributes["onactivate"]
							+= "jsInitFilter(this);";
					if (!a.HistoryMode && ColumnInfo2.AllowMultipleAssignment(Parser.ToBool(GridColumns.Rows[i]["multipleassignment"]), Parser.ToBool(GridColumns.Rows[i]["readonly"]), Parser.ToBool(GridColumns.Rows[i]["hidden"])))
					{
						ddl_H.Attributes["hfCCh_ID"] = hfCCh_ID.ClientID;
						ddl_H.Attributes["hfCCh_Value"] = hfCCh_Value.ClientID;
						ddl_H.Attributes["btCCh"] = btCCh.ClientID;
						ddl_H.Items.Add(new ListItem(Dictionary.Get("Přiřadit hodnotu...", "Assign value...", "Wert zuordnen...", "Coordonner valeur..."), "-2"));
					}
				}
				// Appended after the jsFilter call, so the reload runs only when jsFilter lets the
				// handler go on.
				if (a.UseFilterAtOnce)
					ddl_H.Attributes["onchange"] += "document.all." + ibReload.ClientID + ".click();";
			}

			// Footer sums use the full filter and run one query per summed column. Time columns
			// are converted to integers in SQL and back to time text.
			dg.ShowFooter = a.ShowFooter && GridItems_Count != 0;
			if (dg.ShowFooter)
			{
				for (int i = 0; i < GridColumns.Rows.Count; i++)
					if (!Parser.ToBool(GridColumns.Rows[i]["hidefooter"]))
					{
						Literal l_F = C.Controls.l("Literal" + (i + 1) + "_F", dg);
						switch (GridColumns.Rows[i]["validation"].ToString())
						{
							case "Integer": l_F.Text = Parser.ToInt32(Sys.ExecuteScalar("SELECT SUM(" + GridColumns.Rows[i]["dbname2"] + ") FROM [" + a.FormInfo_DbName + "]" + a.Join + " WHERE 0=0" + a.FinalCondition, conn)).ToString(); break;
							case "Double": l_F.Text = Parser.FormatDouble(Sys.ExecuteScalar("SELECT SUM(" + GridColumns.Rows[i]["dbname2"] + ") FROM [" + a.FormInfo_DbName + "]" + a.Join + " WHERE 0=0" + a.FinalCondition, conn), GridColumns.Rows[i]["symbol"].ToString(), true); break;
							case "Currency": l_F.Text = Parser.FormatCurrency(Sys.ExecuteScalar("SELECT SUM(" + GridColumns.Rows[i]["dbname2"] + ") FROM [" + a.FormInfo_DbName + "]" + a.Join + " WHERE 0=0" + a.FinalCondition, conn), GridColumns.Rows[i]["symbol"].ToString(), true, User); break;
							case "Time": l_F.Text = Parser.Int2Time(Parser.ToInt32(Sys.ExecuteScalar("SELECT SUM(dbo.Varchar2Int(" + GridColumns.Rows[i]["dbname2"] + ")) FROM [" + a.FormInfo_DbName + "]" + a.Join + " WHERE 0=0" + a.FinalCondition, conn))); break;
						}
						// Integer AutoSum footers also show the column's unit symbol.
						if (GridColumns.Rows[i]["type"].ToString() == "AutoSum" && GridColumns.Rows[i]["validation"].ToString() == "Integer")
							l_F.Text = "<nobr>" + (l_F.Text + " " + GridColumns.Rows[i]["symbol"]).Trim();
					}
			}
			// The leading column widens from 28 to 46 pixels when a color panel is shown.
			dg.Columns[0].ItemStyle.Width = Unit.Pixel(a.ColorColumn_ID == 0 ? 28 : 46);

			imPrev_Upper.Visible = imPrev.Visible = imNext_Upper.Visible = imNext.Visible = TableDetails.Visible = a.Browse;
			// First and previous page are enabled off page 0; next and last page are enabled off
			// the last page.
			imFirstPage_Upper.Enabled = imFirstPage.Enabled = imPrevPage_Upper.Enabled = imPrevPage.Enabled = a.CurrentPageIndex != 0;
			imLastPage_Upper.Enabled = imLastPage.Enabled = imNextPage_Upper.Enabled = imNextPage.Enabled = a.CurrentPageIndex != (a.PageCount - 1);
			
			// In browse mode, the stored detail row is selected again, or the first row when it is
			// not on this page. An empty result disables row stepping and hides the detail panel.
			if (a.Browse)
				if (GridItems_Count != 0)
				{
					int n = a.Items_Index_DataGrid();
					if (n == -1)
						FillDetail(0, DetailColumns, conn);
					else
						FillDetail(n, DetailColumns, conn);
				}
				else
					imPrev_Upper.Enabled = imPrev.Enabled = imNext_Upper.Enabled = imNext.Enabled = TableDetails.Visible = false;

			// The no-entries row shows only when the filtered count is 0.
			Table1.Rows[4].Visible = GridItems_Count == 0;
			if (nullConn) { conn.Close(); conn.Dispose(); }
		}

		/// <summary>
		/// Selects row n of the current page and fills the detail panel. It stores that row's id
		/// and the id of row n-1 as the last detail, enables row stepping, and highlights the row.
		/// </summary>
		private void FillDetail(int n, DataTable DetailColumns, SqlConnection conn)
		{
			C.DataGrid_Control a = Settings;
			bool nullConn = conn == null; if (nullConn) { conn = new SqlConnection(Conn.ConnectionString); conn.Open(); }

			int ID = Parser.ToInt32(a.Items_ID(n));
			string Title = "", Details = "";

			C.DataGrid_Control.SaveLastDetail(a.LastDetail_ID = ID, a.FormInfo_ID, a.LastDetail_ID2 = Parser.ToInt32(a.Items_ID(n - 1)), a.FormInfo_ID , a.Users_vf_ID, conn);

			// Stepping back is allowed unless this is the first row and nothing comes before the
			// page. Stepping forward follows the same rule at the last row.
			imPrev_Upper.Enabled = imPrev.Enabled = n != 0 || Parser.ToInt32(a.PrevItem_ID) != 0;
			imNext_Upper.Enabled = imNext.Enabled = n != dg.Items.Count - 1 || Parser.ToInt32(a.NextItem_ID) != 0;

			// The selected row is grey; the others keep alternating item colors.
			for (int i = 0; i < dg.Items.Count; i++)
				if (i == n)
					dg.Items[i].BackColor = C.Parser.ToColor("192,192,192");
				else
					dg.Items[i].BackColor = i % 2 == 0 ? a.ItemColor : a.AlternatingItemColor;

			a.GetDetails(ID, a.FormInfo_DbName, a.FormInfo_AllowModify, new ColumnInfo(a.TitleColumn_ID, true, conn), DetailColumns, ref Title, ref Details, User.Current, conn);
			lblDetails.Text = Title; Detail.Text = "<TABLE cellSpacing=0 cellPadding=0 border=0>" + Details + "</TABLE>";
			TableDetails.Visible = Details != "";

			if (nullConn) { conn.Close(); conn.Dispose(); }
		}

		/// <summary>
		/// Handlers are wired before the base init, so they are in place for this request's events.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    
            ibResetFilters.Click += new System.Web.UI.ImageClickEventHandler(this.ibResetFilters_Click);
			ibReload.Click += new System.Web.UI.ImageClickEventHandler(this.ibReload_Click);
			ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			btSearch.Click += new System.EventHandler(this.btSearch_Click);
			btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
			imFirstPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btFirstPage_Upper_Click);
			imPrevPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btPrevPage_Upper_Click);
			imPrev_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btPrev_Upper_Click);
			imNext_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btNext_Upper_Click);
			imNextPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btNextPage_Upper_Click);
			imLastPage_Upper.Click += new System.Web.UI.ImageClickEventHandler(this.btLastPage_Upper_Click);
			dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			imFirstPage.Click += new System.Web.UI.ImageClickEventHandler(this.btFirstPage_Click);
			imPrevPage.Click += new System.Web.UI.ImageClickEventHandler(this.btPrevPage_Click);
			imPrev.Click += new System.Web.UI.ImageClickEventHandler(this.btPrev_Click);
			imNext.Click += new System.Web.UI.ImageClickEventHandler(this.btNext_Click);
			imNextPage.Click += new System.Web.UI.ImageClickEventHandler(this.btNextPage_Click);
			imLastPage.Click += new System.Web.UI.ImageClickEventHandler(this.btLastPage_Click);
			lbtDetail.Click += new System.EventHandler(this.lbtDetail_Click);
			lbtSaveForm.Click += new System.EventHandler(this.lbtSaveForm_Click);
			btCCh.Click += new System.EventHandler(this.btCCh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Starts false for each request; paging handlers set it before calling FillControl.
		/// </summary>
		bool ignoreChange = false;

		/// <summary>
		/// Only the "sort" command is handled: the sort is swapped and the grid refilled.
		/// </summary>
		private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			if (e.CommandName == "sort") { Settings.SwapSort(e); FillControl(null); }
		}
		private void lbtDetail_Click(object sender, System.EventArgs e)
		{
			C.DataGrid_Control a = Settings;
			SqlConnection conn = new SqlConnection(Conn.ConnectionString); conn.Open();
			FillDetail(Parser.ToInt32(hfDetail.Value), a.History == 0 ? ColumnInfo2.DetailColumns(a.Query, User.Current, conn) : ColumnInfo2.DetailColumns_History(a.History, User.Current, conn), conn);
			conn.Close(); conn.Dispose();
		}
		/// <summary>
		/// Needs the hosting page to be a Form. The redirect happens only when the save succeeds,
		/// so a failed save keeps the user on the form.
		/// </summary>
		private void lbtSaveForm_Click(object sender, System.EventArgs e)
		{
			if (((Form)Page).Save(false)) Response.Redirect(hfSaveForm.Value);
		}
		private void btFirstPage_Upper_Click(object sender, ImageClickEventArgs e)
		{
			ignoreChange = true;
			Settings.CurrentPageIndex = 0;
			FillControl(null);
		}
		private void btPrevPage_Upper_Click(object sender, ImageClickEventArgs e)
		{
			ignoreChange = true;
			Settings.CurrentPageIndex--;
			FillControl(null);
		}
		/// <summary>
		/// On the first row of a page, the previous item of the earlier page is stored as the
		/// detail and the page index moves back by one. Otherwise, only the detail moves one row
		/// up, without rebinding.
		/// </summary>
		private void btPrev_Upper_Click(object sender, ImageClickEventArgs e)
		{
			C.DataGrid_Control a = Settings;
			int n = a.Items_Index_DataGrid();
			if (n == 0)
			{
				a.LastDetail_ID = Parser.ToInt32(a.PrevItem_ID);
				ignoreChange = true;
				a.CurrentPageIndex--;
				FillControl(null);
			}
			else
			{
				SqlConnection conn = new SqlConnection(Conn.ConnectionString); conn.Open();
				FillDetail(n - 1, a.History == 0 ? ColumnInfo2.DetailColumns(a.Query, User.Current, conn) : ColumnInfo2.DetailColumns_History(a.History, User.Current, conn), conn);
				conn.Close(); conn.Dispose();
			}
		}
		/// <summary>
		/// Mirror of the previous-row handler: from the last row it moves to the next page,
		/// otherwise one row down.
		/// </summary>
		private void btNext_Upper_Click(object sender, ImageClickEventArgs e)
		{
			C.DataGrid_Control a = Settings;
			int n = a.Items_Index_DataGrid();
			if (n == dg.Items.Count - 1)
			{
				a.LastDetail_ID = Parser.ToInt32(a.NextItem_ID);
				ignoreChange = true;
				a.CurrentPageIndex++;
				FillControl(null);
			}
			else
			{
				SqlConnection conn = new SqlConnection(Conn.ConnectionString); conn.Open();
				FillDetail(n + 1, a.History == 0 ? ColumnInfo2.DetailColumns(a.Query, User.Current, conn) : ColumnInfo2.DetailColumns_History(a.History, User.Current, conn), conn);
				conn.Close(); conn.Dispose();
			}
		}
		private void btNextPage_Upper_Click(object sender, ImageClickEventArgs e)
		{
			ignoreChange = true;
			Settings.CurrentPageIndex++;
			FillControl(null);
		}
		private void btLastPage_Upper_Click(object sender, ImageClickEventArgs e)
		{
			C.DataGrid_Control a = Settings;
			ignoreChange = true;
			// The last page index is the page count minus one.
			a.CurrentPageIndex = a.PageCount - 1;
			FillControl(null);
		}
		/// <summary>
		/// Lower toolbar buttons reuse the upper handlers.
		/// </summary>
		private void btFirstPage_Click(object sender, ImageClickEventArgs e) { btFirstPage_Upper_Click(sender, e); }
		private void btPrevPage_Click(object sender, ImageClickEventArgs e) { btPrevPage_Upper_Click(sender, e); }
		private void btPrev_Click(object sender, ImageClickEventArgs e) { btPrev_Upper_Click(sender, e); }
		private void btNext_Click(object sender, ImageClickEventArgs e) { btNext_Upper_Click(sender, e); }
		private void btNextPage_Click(object sender, ImageClickEventArgs e) { btNextPage_Upper_Click(sender, e); }
		private void btLastPage_Click(object sender, ImageClickEventArgs e) { btLastPage_Upper_Click(sender, e); }

		/// <summary>
		/// Builds a table with the grid-column schema that lists only the searched grid columns
		/// plus every checked detail column, qualified by table name. Search.GetCondition turns the
		/// search text into a condition over those columns.
		/// </summary>
		private string SearchCondition(C.DataGrid_Control dgc, DataTable GridColumns, FilterAnalyzer fa, DataTable DetailColumns, SqlCommand cmd, SqlConnection conn)
		{
			DataTable t = GridColumns.Clone();
			DataRow dr;
			for (int i = 0; i < GridColumns.Rows.Count; i++)
				if (fa.Search(i))
				{
					dr = t.NewRow();
					dr["dbname2"] = GridColumns.Rows[i]["dbname2"];
					dr["type"] = GridColumns.Rows[i]["type"];
					dr["validation"] = GridColumns.Rows[i]["validation"];
					t.Rows.Add(dr);
				}

			bool exp = true;
			for (int i = 0; i < chbSearchDetails.Items.Count; i++)
			{
				// Each item value is a row index into DetailColumns; for example "3" selects
				// DetailColumns.Rows[3].
				int n = Parser.ToInt32(chbSearchDetails.Items[i].Value);
				if (chbSearchDetails.Items[i].Selected)
				{
					exp = false;
					dr = t.NewRow();
					dr["dbname2"] = "[" + dgc.FormInfo_DbName + "].[" + DetailColumns.Rows[n]["dbname"] + "]";
					dr["type"] = DetailColumns.Rows[n]["type"];
					dr["validation"] = DetailColumns.Rows[n]["validation"];
					t.Rows.Add(dr);
				}
				// Each detail column's checked state is saved, including unchecked ones.
				DataSaver ds = new DataSaver("susers_vfc", (int)DetailColumns.Rows[n]["id"], cmd);
				ds.Add("search", chbSearchDetails.Items[i].Selected.ToString());
				ds.Execute();
			}
			// The detail checkbox list stays expanded while any item is checked.
			imSearchPlus.Src = exp ? "Images/Plus.gif" : "Images/Minus.gif";
			chbSearchDetails.Style["display"] = C.Controls.Display(!exp);

			return Search.GetCondition(tbSearch.Text, t, dgc.FormInfo_DbName, conn);
		}
		private void btSearch_Click(object sender, System.EventArgs e) { ibReload_Click(null, null); }
		private void btCancelSearch_Click(object sender, System.EventArgs e) { tbSearch.Text = ""; ibReload_Click(null, null); }
		/// <summary>
		/// Works in two stages: an active multiselect filter is cleared first; otherwise each
		/// header drop-down goes back to its first item. The loop bound matches the grid-column
		/// count after InitControl's trim.
		/// </summary>
		private void ibResetFilters_Click(object sender, ImageClickEventArgs e)
		{
			if (hfFilter.Value != "")
				hfFilter.Value = "";
			else
				for (int i = 0; i < dg.Columns.Count - 1; i++)
				{
					DropDownList ddl = C.Controls.ddl("DropDownList" + (i + 1) + "_H", dg);
					if (ddl.Items.Count > 0)
					{
						ddl.ClearSelection();
						ddl.Items[0].Selected = true;
					}
				}
			Settings.CurrentPageIndex = 0;
			FillControl(null);
		}
		private void ibReload_Click(object sender, ImageClickEventArgs e) { Settings.CurrentPageIndex = 0; FillControl(null); }
		/// <summary>
		/// In a history view, attachment ids present only in the history table are collected, their
		/// file rows and files are deleted, and the table is cleared. Errors from that batch are
		/// swallowed and the grid is refilled anyway. Otherwise, the rows selected by Query are
		/// deleted and a synchro thread is started.
		/// </summary>
		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			C.DataGrid_Control a = Settings;
			if (a.HistoryMode)
			{ // smazat historii
				MultipleCommand mc = new MultipleCommand();
				FormInfo FormInfo = new FormInfo(a.FormInfo_ID, conn);
				DataTable dt = ColumnInfo2.Get(a.FormInfo_ID, true, true, false, conn);
				for (int i = 0; i < dt.Rows.Count; i++)
					if (dt.Rows[i]["type"].ToString() == "File" || dt.Rows[i]["type"].ToString() == "Image")
					{
						DataTable dt2 = Sys.DT_Infinite("SELECT [" + FormInfo.DbName + "_history].[" + dt.Rows[i]["dbname"] + "], [" + FormInfo.DbName + "].[id] FROM [" + FormInfo.DbName + "_history] LEFT JOIN [" + FormInfo.DbName + "] ON [" + FormInfo.DbName + "_history].[" + dt.Rows[i]["dbname"] + "] = [" + FormInfo.DbName + "].[" + dt.Rows[i]["dbname"] + "] WHERE [" + FormInfo.DbName + "].[id] IS NULL", conn);
						for (int j = 0; j < dt2.Rows.Count; j++)
						{
							int n = Parser.ToInt32(dt2.Rows[j][0]);
							mc.Add("DELETE FROM [sfiles] WHERE [id] = " + n);
							mc.DeleteFile(Attachment.FilePath(n, global::System.Config.RootPath, conn));
						}
					}
				mc.Add("DELETE FROM [" + a.FormInfo_DbName + "]");
				try
				{
					mc.Execute();
				}
				catch { }
			}
			else
			{
				DataSaverSynchro ds = new DataSaverSynchro(a.FormInfo_ID, Query, User.Current, conn);
				ds.Delete(null, null, conn);

				SynchroThread st = new SynchroThread(Conn.ConnectionString, User.Current);
				st.Start();
			}

			a.CurrentPageIndex = 0;
			// The same open connection is reused for the refill and closed here.
			FillControl(conn);
			conn.Close(); conn.Dispose();
		}
		/// <summary>
		/// Writes one value into one column of every row selected by Query. The column comes from
		/// hfCCh_ID and must pass AllowAssign. The synchro thread starts even when the assignment
		/// was refused.
		/// </summary>
		private void btCCh_Click(object sender, EventArgs e)
		{
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			C.DataGrid_Control a = Settings;
			ColumnInfo ColumnInfo = new ColumnInfo(Parser.ToInt32(this.hfCCh_ID.Value), true, conn);
			if (ColumnInfo.ID != 0 && AllowAssign(a, ColumnInfo.ID, conn))
			{
				object col_Value = hfCCh_Value.Value;
				// An empty value becomes NULL for Integer, Double and Date columns; other types
				// keep the empty string.
				if (col_Value.ToString() == "")
					if (ColumnInfo.DbType == "Integer"
					 || ColumnInfo.DbType == "Double" ||ColumnInfo.DbType == "Date")
						col_Value = DBNull.Value;

				DataSaverSynchro ds = new DataSaverSynchro(a.FormInfo_ID, Query, User.Current, conn);
				for (int i = 0; i < ds.Count; i++)
					ds.Set(i, ColumnInfo.DbName, col_Value);
				ds.Save(false, null, null, conn);

				FillControl(conn);
			}
			conn.Close(); conn.Dispose();

			SynchroThread st = new SynchroThread(Conn.ConnectionString, User.Current);
			st.Start();
		}

		/// <summary>
		/// Repeats on the server the check behind the client's "-2" item. The view must not be
		/// history, and the column must be a grid column with a saved row that allows multiple
		/// assignment.
		/// </summary>
		private bool AllowAssign(C.DataGrid_Control a, int columnID, SqlConnection conn)
		{
			if (a.History != 0 || a.HistoryMode)
				return false;
			DataTable GridColumns = ColumnInfo2.GridColumns(new C.QueryBuilder(a.Query, a.HistoryMode, conn), true, User.Current, conn);
			foreach (DataRow r in GridColumns.Rows)
				if ((int)r["columnid"] == columnID && (int)r["id"] != 0
				 && ColumnInfo2.AllowMultipleAssignment(Parser.ToBool(r["multipleassignment"]), Parser.ToBool(r["readonly"]), Parser.ToBool(r["hidden"])))
					return true;
			return false;
		}

		/// <summary>
		/// Holds the text behind the Query property.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblQuery;
	}
}
