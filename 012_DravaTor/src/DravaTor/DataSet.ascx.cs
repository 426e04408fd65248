/*
 * Shows a paged, filterable and searchable grid of records merged from several queries, one
 * C.QueryBuilder per relation the user selected, with an optional detail panel below it.
 * InitControl must run first: it sets the connection, user, query builders and grid column
 * metadata that every later call reads. FillControl lays out the control and calls Update, which
 * runs each query, tags rows with their form, merges and cross-fills them into one view, then
 * filters, sorts, binds and pages it. Update can also save the per-user state to susers_vf. Click
 * handlers change the page index, search text or reset flag and then call Update(true), and
 * PreRender calls Update(false) on postbacks that contain editable columns when no handler has
 * already updated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// The control's settings live in ViewState through C.DataGrid_Control, and the per-user state
	/// lives in the susers_vf row. The fields below hold per-request state rebuilt by InitControl.
	/// </summary>
	public class _DataSet :  UserControl
	{
		protected Literal Detail;
		protected HtmlTable Table4;
		protected HtmlTable TableDetails;
		protected Label lblDetails;
		protected TextBox tbSearch;
		protected HyperLink hlSearch;
		protected HyperLink hlCustomise;
		protected Button btSearch;
		protected Literal lSearch;
		protected Literal lNoEntry;
		protected Literal lPage;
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
		protected MultiListBox mlb;
		protected HtmlImage imSearchPlus;
		protected HtmlTable ts;
		protected ImageButton ibResetFilters;
		protected ImageButton ibRefresh;
		protected ImageButton ibDataSource;
		protected HtmlTable SearchTable;
		protected HyperLink hlESearch;
		protected HtmlGenericControl from;
		protected HtmlGenericControl to;
		protected Literal l;
		protected DropDownList rpp;
		protected DatePicker d1;
		protected HtmlTable DateTable;
		protected HtmlGenericControl h4;
		protected HtmlTable Table1;
		protected HtmlAnchor a;
		protected Button btDetail;
		protected Button bt;
		protected Button btRefresh;
		protected Button btResetFilters;
		protected Literal lCount;
		protected DropDownList period;
		protected DatePicker d2;
		/// <summary>
		/// One builder per selected relation row. Index j matches GridColumns.Tables[j] and
		/// DetailColumns.Tables[j], so every loop over queries relies on that order.
		/// </summary>
		private C.QueryBuilder[] qbs;
		private int id;
		private string name;
		/// <summary>
		/// Holds the message from a failed column load in InitControl. When it is non-null, Update
		/// shows the message and stops before touching GridColumns.
		/// </summary>
		private string error;
		private bool activatesearch;
		/// <summary>
		/// Set at the start of every Update so the PreRender handler can tell whether this request
		/// already rebuilt the grid.
		/// </summary>
		private bool uptodate;
		private DbConnection conn;
		private User user;
		/// <summary>
		/// Holds one table per query plus a table named "all" with the merged column list. Filter,
		/// cell and footer indexes follow the row order of the "all" table.
		/// </summary>
		private DataSet GridColumns;
		/// <summary>
		/// Holds the rows of the "all" table as a list. Its count sets how many grid columns are
		/// kept and is capped at 50 in Update.
		/// </summary>
		private ArrayList GridColumns_All;
		/// <summary>
		/// View state is off for the labels, so their text is set again on every request from the
		/// user's dictionary. This depends on user having been set by InitControl.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			from.EnableViewState = to.EnableViewState = false;
			from.InnerText = user.Dictionary[373] + ":";
			to.InnerText = user.Dictionary[985] + ":";
		}
		/// <summary>
		/// Stored as a string in ViewState so the flag survives postbacks; the PreRender handler
		/// reads it to decide on a late Update.
		/// </summary>
		private bool ContainsAjaxControls
		{
			get
			{
				return Parser.ToBool(ViewState["ContainsAjaxControls"]);
			}
			set
			{
				ViewState["ContainsAjaxControls"] = value.ToString();
			}
		}
		/// <summary>
		/// Each call builds a new wrapper over this control's ViewState, grid and user. Callers use
		/// the result to read and change sort, paging, detail and toolbar settings.
		/// </summary>
		private C.DataGrid_Control Settings()
		{
			return new C.DataGrid_Control(ViewState, dg, user);
		}
		/// <summary>
		/// Loads the available and user-selected relations, configures the relation picker and
		/// builds one query builder per selected relation. It also loads the grid column metadata,
		/// or records the error that Update will show.
		/// </summary>
		internal void InitControl(ExtendedViewFieldInfo evi, int i)
		{
			this.evi = evi;

			id = evi.ID(i);
			name = evi.Name(i);
			activatesearch = evi.ActivateSearch(i);
			conn = evi.conn;
			user = evi.user;

			DataTable dt1 = ViewFieldInfo.Relations(evi.ID(i), user, conn);
			DataTable dt2 = ViewFieldInfo.UserRelations(evi.ID(i), user, conn);

			// dt1 supplies every choice and dt2 preselects the user's current relations by their
			// "id" column. Only existing items are allowed, and the validator requires a
			// selection.
			mlb.SetAvailable(dt1);
			mlb.AllowNonExistingItems = false;
			mlb.SelectValue(dt2, "id");
			mlb.EnableValidator(user.Dictionary[857]);
			mlb.Rows = 6;
			mlb.Width = 600;
			mlb.Table.Style["margin-bottom"] = "15px";
			// Changing the picker clicks the hidden bt button, whose handler saves the selection
			// and redirects.
			mlb.OnChange = DravaTor.C.Client.ClickButton(bt);

			// Each row of dt2 supplies a query id through its "query" column. With no rows, qbs is
			// empty and every per-query loop is skipped.
			qbs = new C.QueryBuilder[dt2.Rows.Count];
			for (int j = 0; j < qbs.Length; j++)
			{
				qbs[j] = new C.QueryBuilder((int) dt2.Rows[j]["query"], false, evi, user, conn, false);
			}
			try
			{
				GridColumns = ColumnInfo.Columns(qbs, 1, user, conn);
				// The loop below trims the grid to one leading column plus one column per merged
				// column; for example, with 4 merged columns and 7 grid columns, it removes the
				// extra columns until 5 remain.
				GridColumns_All = Data.ArrayList(GridColumns.Tables["all"]);
				while (dg.Columns.Count > GridColumns_All.Count + 1) dg.Columns.RemoveAt(GridColumns_All.Count + 1);
				error = null;
			}
			catch (Exception ex)
			{
				// GridColumns is left null, but Update checks error first and returns, so the null
				// is never read on that path.
				GridColumns = null;
				error = ex.Message;
			}
			dt1.Dispose(); dt1 = null;
			dt2.Dispose(); dt2 = null;
		}
		/// <summary>
		/// Applies the layout from evi, then runs the first Update without saving. A width of 0
		/// keeps the table's own width.
		/// </summary>
		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			evi.SetupFirst(Table1, null, a, i);
			if (evi.Width(i) != 0) Table2.Width = evi.Width(i).ToString();
			// This padding is added to the left offset that Update passes to the client scroll and
			// load scripts.
			if (evi.OpenTab) Settings().LeftPadding = 10;
			Update(evi);
		}
		/// <summary>
		/// Ignores its argument and refreshes without saving state.
		/// </summary>
		internal void Update(ExtendedViewFieldInfo evi)
		{
			Update(false);
		}
		/// <summary>
		/// Rebuilds the grid from the database on each call. When save is true, it also writes
		/// paging, search, dates, sort and data-source flags back to the user's susers_vf row.
		/// </summary>
		private void Update(bool save)
		{
			uptodate = true;

			// Runs the one-time menu and customise-link setup only on the first call of a
			// non-postback request.
			if (firstCall && !Page.IsPostBack)
			{
				DravaTor.C.Client.InitMenuTable(MenuTable, null, true, conn);
				if (DomLib.IsIE56)
					hlCustomise.ImageUrl = "Images/DataGrid/Customise.gif";
				hlCustomise.ToolTip = user.Dictionary[221];
				hlCustomise.Attributes["onclick"] = DravaTor.C.Client.Open("DataSet_Customise.aspx?dataset=" + id) + " return false;";
			}

			// A column-load error from InitControl ends the update here, after only the menu
			// setup.
			if (error != null)
			{
				ShowError(error);
				return;
			}
			// More than 50 merged columns is refused with a dictionary message instead of a grid.
			if (GridColumns_All.Count > 50)
			{
				ShowError(Html.InNobr(user.Dictionary[554]));
				return;
			}

			C.DataGrid_Control s = Settings();
			DataSet DetailColumns = null;
			ArrayList DetailColumns_All = null;

			// This command is shared by the reads and saves below and is disposed on every return
			// path that follows.
			DbCommand cmd = new DbCommand(conn);

			// On a first visit, defaults are set, then overwritten from the saved susers_vf row if
			// one exists; otherwise a row is created with these defaults.
			if (firstCall && !Page.IsPostBack)
			{
				s.SortColumn = 0;
				s.SortDirection = "DESC";
				s.ShowDataSource = s.ShowFilters = s.UseFilterAtOnce = true;
				s.ShowGrid = s.ShowUpperToolbar = s.ShowDetails = s.ShowToolTip = s.ShowFooter = false;
				DateTable.Visible = false;
				// The date range table appears only if at least one query has a date column. d1
				// starts on day 1 and both pickers hide the time.
				for (int i = 0; i < qbs.Length; i++)
				{
					if (qbs[i].DateColumnInfo.ID != 0)
					{
						DateTable.Visible = true;
						d1.Time = d2.Time = false;
						d1.SetDay(1);
						FilterAnalyzer.Fill(period, user);
						break;
					}
				}
				s.vf = 0;
				// Looks up the saved view state for this user and dataset. Both values are
				// integers taken from the user and InitControl.
				cmd.CommandText = "SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND dataset = " + id;
				DbDataReader reader = cmd.ExecuteReader();
				if (reader.Read())
				{
					s.vf = (int) reader["id"];
					dg.CurrentPageIndex = C.DataGrid_Control.ParsePageIndex(reader["currentpageindex"]);
					dg.PageSize = C.DataGrid_Control.ParsePageSize(reader["recordsperpage"]);
					// The saved search text is restored only when the hosting page is not a Form.
					if (!(dg.Page is Form))
					{
						tbSearch.Text = reader["search"].ToString();
					}

					s.LastDetail_ID = Parser.ToInt32(reader["lastdetail"]);
					s.LastDetail_ID2 = Parser.ToInt32(reader["lastdetail_"]);
					s.LastDetail_Form = Parser.ToInt32(reader["lastdetailform"]);
					s.LastDetail_Form2 = Parser.ToInt32(reader["lastdetailform_"]);
					// Saved dates are restored only outside a form (QS.Form 0) and only when both
					// are stored. The end date is restored only if the first query has SaveTo set.
					if ((QS.Form == 0) &&
						(reader["fromdate"] != System.DBNull.Value) &&
						(reader["todate"] != System.DBNull.Value))
					{
						d1.Value = (DateTime) reader["fromdate"];
						if (qbs[0].SaveTo)
							d2.Value = (DateTime) reader["todate"];
					}

					s.SortColumn = Parser.ToInt32(reader["sortcolumn"]);
					s.SortDirection = reader["sortdirection"].ToString();
					s.ShowFilters = Parser.ToBool(reader["showfilters"]);
					s.UseFilterAtOnce = Parser.ToBool(reader["usefilteratonce"]);
					s.ShowGrid = Parser.ToBool(reader["showgrid"]);
					s.ShowDetails = Parser.ToBool(reader["showdetails"]);
					s.ShowToolTip = Parser.ToBool(reader["showtooltip"]);
					s.TitleColumn = Parser.ToInt32(reader["titlecolumn"]);
					s.ShowUpperToolbar = Parser.ToBool(reader["showuppertoolbar"]);
					s.ShowFooter = Parser.ToBool(reader["showfooter"]);
					s.ShowDataSource = Parser.ToBool(reader["showdatasource"]);
					s.NoData = Parser.ToBool(reader["nodata"]);
					reader.Close();
				}
				else
				{
					// No saved row exists, so one is inserted with the current defaults. The value
					// returned by Execute becomes s.vf, the key later saves and client links use.
					reader.Close();
					DataSaver ds = new DataSaver("susers_vf", 0, cmd);
					ds.Add("userid", user.ID); ds.Add("dataset", id);
					ds.Add("query", 0); ds.Add("history", 0);
					ds.Add("currentpageindex", dg.CurrentPageIndex);
					ds.Add("recordsperpage", dg.PageSize);
					ds.Add("sortcolumn", s.SortColumn);
					ds.Add("sortdirection", s.SortDirection);
					ds.Add("showfilters", s.ShowFilters.ToString());
					ds.Add("usefilteratonce", s.UseFilterAtOnce.ToString());
					ds.Add("showgrid", s.ShowGrid.ToString());
					ds.Add("showuppertoolbar", s.ShowUpperToolbar.ToString());
					ds.Add("showdetails", s.ShowDetails.ToString());
					ds.Add("showtooltip", s.ShowToolTip.ToString());
					ds.Add("showfooter", s.ShowFooter.ToString());
					ds.Add("showdatasource", s.ShowDataSource.ToString());
					ds.Add("nodata", s.NoData.ToString());
					s.vf = ds.Execute();
				}
				// Detail columns use argument 2 rather than 1 and are loaded only when the detail
				// panel or tooltips are on. A failure shows the error and ends the update.
				if (s.ShowDetails || s.ShowToolTip)
				{
					try
					{
						DetailColumns = ColumnInfo.Columns(qbs, 2, user, conn);
						DetailColumns_All = Data.ArrayList(DetailColumns.Tables["all"]);
					}
					catch (Exception ex)
					{
						ShowError(ex.Message);
						cmd.Dispose();
						return;
					}
				}
				ibResetFilters.ToolTip = user.Dictionary[791];
				ibRefresh.ToolTip = user.Dictionary[773];
				s.SetupSearch(GridColumns_All, DetailColumns_All, tbSearch, lSearch, btSearch, btCancelSearch, btCancelAll, imSearchPlus, ts, chbs, hlESearch);
				C.QueryBuilder.FillRpp(rpp, dg.PageSize);
				// With UseFilterAtOnce, changing the page size, dates or period posts back at once
				// by clicking btRefresh. The period list skips this when value '0' is selected.
				if (s.UseFilterAtOnce)
				{
					rpp.Attributes["onchange"] = DravaTor.C.Client.ddl_ClickButton(btRefresh);
					if (DateTable.Visible)
					{
						d1.OnChange = d2.OnChange = DravaTor.C.Client.ClickButton(btRefresh);
						period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + DravaTor.C.Client.ddl_ClickButton(btRefresh) + " } return false;";
					}
				}
				// Builds a client function named after the grid's client id, "_Go(form, id,
				// prevForm, prevId, e)", which navigates to the record's form URL with the
				// previous item and s.vf. Each row's anchor calls it.
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);
				sb.Append("function ");
				sb.Append(dg.ClientID);
				sb.Append("_Go(form, id, prevForm, prevId, e) { cancelBubble2(e); return jsWait('");
				sb.Append(FormPath.Url("' + form + '", "' + id + '"));
				sb.Append("&form_=' + prevForm + '&id_=' + prevId + '&vf=");
				sb.Append(s.vf);
				sb.Append("' + scrollUrl2(), '");
				sb.Append(Client.Text(user.Dictionary[734]));
				sb.Append("'); }");
				imfp.ToolTip = user.Dictionary[357];
				impp.ToolTip = user.Dictionary[747];
				if (s.ShowDetails)
				{
					impr.ToolTip = user.Dictionary[749];
					imnr.ToolTip = user.Dictionary[648];
				}
				imnp.ToolTip = user.Dictionary[645];
				imlp.ToolTip = user.Dictionary[507];
				if (s.ShowUpperToolbar)
				{
					imfp2.ToolTip = user.Dictionary[357];
					impp2.ToolTip = user.Dictionary[747];
					if (s.ShowDetails)
					{
						impr2.ToolTip = user.Dictionary[749];
						imnr2.ToolTip = user.Dictionary[648];
					}
					imnp2.ToolTip = user.Dictionary[645];
					imlp2.ToolTip = user.Dictionary[507];
				}

				// The grid-lines script call is wrapped by Try1 and Try2 so a client error there
				// does not stop the other scripts.
				if (s.ShowGrid)
				{
					Client.Try1(sb);
					sb.Append("dg_ShowGrid(");
					sb.Append(DravaTor.C.Client.ID(dg));
					sb.Append(", '");
					sb.Append("#e6e6e6");
					sb.Append("');");
					Client.Try2(sb);
				}
				// Focuses the search box once on load, and only when the hidden tab field equals
				// this control's ActiveTab; the searchActivated flag keeps other controls from
				// taking focus too.
				if ((activatesearch) && (evi != null))
				{
					conn.ClientEvents.OnLoad.Append("if (!searchActivated && ");
					conn.ClientEvents.OnLoad.Append("jsN(");
					conn.ClientEvents.OnLoad.Append(DravaTor.C.Client.ID(evi.hfTab));
					conn.ClientEvents.OnLoad.Append(".value) == ");
					conn.ClientEvents.OnLoad.Append(evi.ActiveTab);
					conn.ClientEvents.OnLoad.Append(") { searchActivated = true; ");
					conn.ClientEvents.OnLoad.Append(Client.Focus(tbSearch));
					conn.ClientEvents.OnLoad.Append(" }");
				}
				Client.JavaScript2(sb);
				l.Text = sb.ToString();

				// Row 2 of Table2 is the upper toolbar.
				Table2.Rows[2].Visible = s.ShowUpperToolbar;
				// For example, an administrator outside preview mode with OpenTab gets 33 + 10 =
				// 43 pixels; any other user without OpenTab gets 10 + 0 = 10.
				int LeftPadding = (user.AdministratorRights && !user.Preview ? 33 : 10) + s.LeftPadding;

				conn.ClientEvents.OnScroll.Append("dg_Scroll('");
				conn.ClientEvents.OnScroll.Append(ClientID);
				conn.ClientEvents.OnScroll.Append("', ");
				conn.ClientEvents.OnScroll.Append(LeftPadding);
				conn.ClientEvents.OnScroll.Append(");");

				conn.ClientEvents.OnLoad.Append("dg_Load('");
				conn.ClientEvents.OnLoad.Append(ClientID);
				conn.ClientEvents.OnLoad.Append("', ");
				conn.ClientEvents.OnLoad.Append(LeftPadding);
				conn.ClientEvents.OnLoad.Append(");");
			}

			// On postbacks, or on the first call after the block above, detail columns are still
			// null here and are loaded now if details or tooltips are on.
			if (DetailColumns == null)
			{
				if (s.ShowDetails || s.ShowToolTip)
				{
					try
					{
						DetailColumns = ColumnInfo.Columns(qbs, 2, user, conn);
						DetailColumns_All = Data.ArrayList(DetailColumns.Tables["all"]);
					}
					catch (Exception ex)
					{
						ShowError(ex.Message);
						cmd.Dispose();
						return;
					}
				}
			}

			// Adds the color column, the id columns and each grid column to every query. On the
			// first non-postback call, it also flags the control for a late PreRender update when
			// an editable column is present.
			for (int i = 0; i < qbs.Length; i++)
			{
				if (qbs[i].ColorColumnInfo.ID != 0)
				{
					qbs[i].Include(qbs[i].ColorColumnInfo);
				}
				qbs[i].IncludeIds();
				foreach (DataRow dataRow in GridColumns.Tables[i].Rows)
				{
					qbs[i].Include(dataRow);
					// Editable types that set the flag: TextBox, ComboBox only when its editmode
					// is false, ListBox, Radio, CheckBox and ForeignKey.
					if ((firstCall) && (!Page.IsPostBack) && Parser.ToBool(dataRow["allowchanges"]))
					{
						if ((dataRow["type"].ToString() == "TextBox") ||
							((dataRow["type"].ToString() == "ComboBox") && (!Parser.ToBool(dataRow["editmode"]))) ||
							((dataRow["type"].ToString() == "ListBox") ||
							(dataRow["type"].ToString() == "Radio") ||
							(dataRow["type"].ToString() == "CheckBox") ||
							(dataRow["type"].ToString() == "ForeignKey")))
						{
							ContainsAjaxControls = true;
						}
					}
				}
				// Owner columns and detail columns are added only when detail columns were loaded.
				if (DetailColumns != null)
				{
					qbs[i].IncludeOwners();
					foreach (DataRow dataRow in DetailColumns.Tables[i].Rows)
					{
						qbs[i].Include(dataRow);
					}
				}
			}

			// The relation picker's visibility and the toggle's tooltip both follow
			// ShowDataSource.
			mlb.Visible = s.ShowDataSource;
			if (s.ShowDataSource)
				ibDataSource.ToolTip = user.Dictionary[413];
			else
				ibDataSource.ToolTip = user.Dictionary[881];

			// ShowFilters_ records whether any column actually shows a filter. If none does,
			// filtering is treated as off further down.
			bool ShowFilters = s.ShowFilters;

			bool ShowFilters_ = false;
			bool HasFilteredItems = false;
			// Filter index i matches row i of the "all" table and grid cell i + 1, because cell 0
			// is the link column.
			FilterAnalyzer fa = new FilterAnalyzer(null, GridColumns_All, user, conn);
			FilterAnalyzer.Eval(period, d1, d2);
			fa.AllowAjax = !DomLib.IsOperaMini;
			fa.DataSet = id;
			for (int i = 0; i < fa.Count; i++)
			{
				DataRow drAll = GridColumns.Tables["all"].Rows[i];

				// On postback, reads the filter checkbox and dropdown from header cell i + 1.
				// resetFilters tells the dropdown update to clear its value.
				if (Page.IsPostBack)
				{
					HtmlInputCheckBox cb = C.DataGrid_Control.FindCheckBox(i + 1, dg);
					fa.Update(drAll, cb);
				}

				if (ShowFilters && fa.ShowFilter(drAll))
				{
					ShowFilters_ = true;

					if (Page.IsPostBack)
					{
						DropDownList ddl = C.DataGrid_Control.FindDropDownList(i + 1, dg);
						fa.Update(drAll, ddl, resetFilters);
					}
					// Finds the same-named column in each query. A non-empty condition marks the
					// grid as filtered and adds it to that query, and a filter on the query's date
					// column updates the date pickers.
					for (int j = 0; j < qbs.Length; j++)
					{
						DataRow dataRow = FilterAnalyzer.Column(drAll["name"].ToString(), j, GridColumns);
						if (dataRow != null)
						{
							if (fa.Eval(drAll, dataRow) != "")
							{
								HasFilteredItems = true;
								qbs[j].IncludeFilterCondition(dataRow);
								if ((qbs[j].DateColumnInfo.ID != 0) && ((int) dataRow["columnid"] == qbs[j].DateColumnInfo.ID))
								{
									fa.Setup(d1, d2);
								}
							}
						}
					}
				}
			}

			// If no column ended up showing a filter, the view conditions are skipped when
			// building the final filter.
			if (!ShowFilters_)
			{
				ShowFilters = false;
			}

			// Every query with a date column is limited to the range in d1 and d2.
			for (int j = 0; j < qbs.Length; j++)
			{
				if (qbs[j].DateColumnInfo.ID != 0)
				{
					qbs[j].IncludeDateCondition(d1.Value, d2.Value);
				}
			}

			// sa searches the merged columns for the view filter; saa[j] searches each query's own
			// columns for its database condition.
			SearchAnalyzer sa = new SearchAnalyzer();
			SearchAnalyzer[] saa = new SearchAnalyzer[qbs.Length];
			for (int j = 0; j < saa.Length; j++)
			{
				saa[j] = new SearchAnalyzer();
			}

			bool HasDetails = false;
			// Trims the search text. btCancelSearch.Visible becomes the "search is active" flag
			// that later code tests.
			bool Go = btCancelSearch.Visible = (tbSearch.Text = tbSearch.Text.Trim()) != "";

			if (Go)
			{
				for (int i = 0; i < fa.Count; i++)
				{
					DataRow drAll = GridColumns.Tables["all"].Rows[i];

					if (fa.Search(drAll))
					{
						sa.Include(drAll);
						for (int j = 0; j < qbs.Length; j++)
						{
							DataRow dataRow = FilterAnalyzer.Column(drAll["name"].ToString(), j, GridColumns);
							if (dataRow != null)
							{
								saa[j].Include(dataRow);
							}
						}
					}
				}

				// Each item value is an index into the detail "all" table. Each item's checked
				// state is saved through Save_Search whether or not it is checked.
				for (int i = 0; i < chbs.Items.Count; i++)
				{
					int i2 = Parser.ToInt32(chbs.Items[i].Value);
					if (chbs.Items[i].Selected)
					{
						sa.Include(DetailColumns.Tables["all"].Rows[i2]);
						HasDetails = true;
						for (int j = 0; j < qbs.Length; j++)
						{
							DataRow dataRow = FilterAnalyzer.Column(DetailColumns.Tables["all"].Rows[i2]["name"].ToString(), j, DetailColumns);
							if (dataRow != null)
							{
								saa[j].Include(dataRow);
							}
						}
					}
					DravaTor.C.GridColumns.Save_Search(DetailColumns.Tables["all"].Rows[i2], chbs.Items[i].Selected, cmd);
				}
				for (int j = 0; j < qbs.Length; j++)
				{
					saa[j].Eval(tbSearch.Text, qbs[j], user);
				}
			}

			// "Cancel all" appears only while a search is active and filters are applied.
			btCancelAll.Visible = btCancelSearch.Visible ? HasFilteredItems : false;
			DravaTor.C.Controls.SetDisplay(Table2.Rows[1].Style, btCancelSearch.Visible || activatesearch);
			imSearchPlus.Style["cursor"] = DomLib.Hand;
			// The plus/minus icon and the checkbox list show whether detail columns take part in
			// the search.
			imSearchPlus.Src = HasDetails ? "Images/Minus.gif" : "Images/Plus.gif";
			DravaTor.C.Controls.SetDisplay(chbs.Style, HasDetails);

			// Order describes the saved sort column and is mapped to each query's own column
			// inside the loop.
			ColumnInfo Order = new ColumnInfo(s.SortColumn, true, conn);

			// cond joins each query's condition, search condition and user condition, with
			// "[*VS*]" between queries; with two queries it reads c0 s0 u0[*VS*]c1 s1 u1. It is
			// stored as FinalDbCondition.
			StringBuilder cond = new StringBuilder();
			DataSet ds2 = new DataSet();
			for (int j = 0; j < qbs.Length; j++)
			{
				ColumnInfo dataRow = FilterAnalyzer.Column(Order, j, GridColumns, user, conn);
				DataTable dt;
				try
				{
					// Fetches every matching row unpaged, because paging is done later on the
					// merged view.
					dt = Data.Get_Infinite(qbs[j].GetQuery(0, false, qbs[j].DbCondition.ToString(), dataRow, s.SortDirection), conn);
					// Naming each table "all" makes DataSet.Merge add later queries' rows into the
					// first table, which has the same name.
					dt.TableName = "all";
				}
				catch (Exception ex)
				{
					ShowError(ex.Message);
					cmd.Dispose();
					return;
				}
				if (qbs[j].Distinct)
				{
					DataSaverSynchro.DistinctEntries(dt);
				}
				if (j != 0)
					cond.Append("[*VS*]");
				cond.Append(qbs[j].DbCondition.ToString());
				if (btCancelSearch.Visible)
				{
					saa[j].Eval2(tbSearch.Text, dt, qbs[j], qbs[j].DbCondition.ToString(), dataRow, s.SortDirection, user, conn);
					cond.Append(saa[j].DbCondition);
				}
				cond.Append(qbs[j].DbUserCondition);
				// The "form" column remembers which query each merged row came from; row
				// filtering, row links and the per-row query lookup depend on it.
				dt.Columns.Add("form", typeof(int));
				foreach (DataRow dataRow2 in dt.Rows)
				{
					dataRow2["form"] = qbs[j].FormInfo.ID;
				}
				if (j == 0) ds2.Tables.Add(dt);
				else ds2.Merge(dt);
			}
			s.FinalDbCondition = cond.ToString();

			// For each per-query search column, appends its "files" value to the merged search
			// column with the same translated name, stopping at the first match. For example, "3"
			// and "5" become "3,5", and an empty per-query value changes nothing.
			if (btCancelSearch.Visible)
			{
				for (int j = 0; j < qbs.Length; j++)
				{
					if (saa[j].Columns != null)
					{
						foreach (DataRow dataRow in saa[j].Columns.Rows)
						{
							foreach (DataRow dataRow2 in sa.Columns.Rows)
							{
								if (user.Translate(dataRow["name"]) == user.Translate(dataRow2["name"]))
								{
									if (dataRow["files"].ToString().Length == 0) break;
									else
									{
										string s2 = dataRow2["files"].ToString();
										if (s2.Length != 0) s2 += ",";
										s2 += dataRow["files"].ToString();
										dataRow2["files"] = s2;
										break;
									}
								}
							}
						}
					}
				}
				// Evaluates the merged search with no query or table, which produces the view
				// condition used below.
				sa.Eval2(tbSearch.Text, null, null, null, null, null, user, conn);
			}

			// The loop restricts the view to one form at a time so that values are copied only
			// within that form's rows.
			DataView dv = ds2.Tables[0].DefaultView;
			for (int i = 0; i < qbs.Length; i++)
			{
				dv.RowFilter = "form = " + qbs[i].FormInfo.ID;

				// When two queries' date columns share a translated name, this form's date is
				// copied into the other query's date alias so a single column shows dates for
				// every row.
				if (qbs[i].DateColumnInfo.ID != 0)
				{
					for (int j = 0; j < qbs.Length; j++)
					{
						if (j != i)
						{
							if (user.Translate(qbs[j].DateColumnInfo.Name) == user.Translate(qbs[i].DateColumnInfo.Name))
							{
								foreach (DataRowView drw in dv)
								{
									drw[qbs[j].DateColumnInfo.Alias] = drw[qbs[i].DateColumnInfo.Alias];
								}
							}
						}
					}
				}

				// The same copying applies to grid and detail columns whose counterpart in the
				// other query has columnid above 2; the value moves from this query's alias into
				// the other query's alias.
				foreach (DataRow drAll in GridColumns.Tables[i].Rows)
				{
					for (int j = 0; j < qbs.Length; j++)
					{
						if (j != i)
						{
							DataRow dataRow = FilterAnalyzer.Column(drAll["name"].ToString(), j, GridColumns);
							if ((dataRow != null) && ((int) dataRow["columnid"] > 2))
							{
								foreach (DataRowView drw in dv)
								{
									drw[dataRow["alias"].ToString()] = drw[drAll["alias"].ToString()];
								}
							}
						}
					}
				}

				if (DetailColumns != null)
				{
					foreach (DataRow dataRow2 in DetailColumns.Tables[i].Rows)
					{
						for (int j = 0; j < qbs.Length; j++)
						{
							if (j != i)
							{
								DataRow dataRow = FilterAnalyzer.Column(dataRow2["name"].ToString(), j, DetailColumns);
								if ((dataRow != null) && ((int) dataRow["columnid"] > 2))
								{
									foreach (DataRowView drw in dv)
									{
										drw[dataRow["alias"].ToString()] = drw[dataRow2["alias"].ToString()];
									}
								}
							}
						}
					}
				}
			}

			// The filter conditions are used only when filters are shown, and the search condition
			// is always appended. An empty result is passed to QueryBuilder.WHERE.
			string finalFilter = "";
			if (ShowFilters)
			{
				foreach (DataRow drAll in GridColumns_All)
				{
					finalFilter += fa.ViewCondition(drAll);
				}
			}
			finalFilter += sa.ViewCondition;
			dv.RowFilter = C.QueryBuilder.WHERE(finalFilter, true);
			// Sorts by the Order alias only when Order.ID exceeds 1 and the merged table has that
			// column; otherwise by id, for example "id DESC".
			dv.Sort = ((Order.ID > 1) && dv.Table.Columns.Contains(Order.Alias) ? Order.Alias : "id") + " " + s.SortDirection;

			// A page past the end falls back to page 0; for example, page 3 with 20 rows per page
			// over 45 rows gives start 60 ≥ 45, so start becomes 0.
			int start = dg.CurrentPageIndex * dg.PageSize;
			if (start >= dv.Count)
			{
				start = dg.CurrentPageIndex = 0;
			}

			dg.DataSource = dv;
			dg.DataBind();

			// Records the items just outside the page; for example, page 1 with 20 rows per page
			// over 45 rows gives start 20, the previous item at 19 and the next item at 40.
			s.PrevItem_ID =
				s.PrevItem_Form =
				s.NextItem_ID =
				s.NextItem_Form = 0;
			if (start - 1 >= 0)
			{
				s.PrevItem_ID = Parser.ToInt32(dv[start - 1]["id"]);
				s.PrevItem_Form = Parser.ToInt32(dv[start - 1]["form"]);
			}
			if (start + dg.PageSize < dv.Count)
			{
				s.NextItem_ID = Parser.ToInt32(dv[start + dg.PageSize]["id"]);
				s.NextItem_Form = Parser.ToInt32(dv[start + dg.PageSize]["form"]);
			}

			// NewHeaders is true while Table2 has no width and is passed to cell formatting and
			// header setup.
			bool NewHeaders = Table2.Width.Length == 0;

			// Tracks the row before each row, so the first row's link points back to the item just
			// before the page.
			int newPrevItem_ID = s.PrevItem_ID;
			int newPrevItem_Form = s.PrevItem_Form;

			for (int i = 0; i < dg.Items.Count; i++)
			{
				int id2 = Parser.ToInt32(dv[start + i]["id"]);
				int form_ = Parser.ToInt32(dv[start + i]["form"]);

				C.QueryBuilder qb = null;
				// Finds the query that produced this row by its form id.
				for (int j = 0; j < qbs.Length; j++)
				{
					if (qbs[j].FormInfo.ID == form_)
					{
						qb = qbs[j];
						break;
					}
				}

				// Color values: "B" makes the row bold and "N" leaves it plain. Any other value
				// may start with "B" for bold, and the rest is parsed by Parser.ToColor into a
				// swatch cell, and into the text color when ColorText is set.
				if (qb.ColorColumnInfo.ID != 0)
				{
					string color = dv[start + i][qb.ColorColumnInfo.Alias].ToString();
					if (color == "B")
					{
						for (int j = 0; j < fa.Count; j++)
						{
							dg.Items[i].Cells[j + 1].Style["font-weight"] = "bold";
						}
					}
					else if (color == "N")
					{
					}
					else
					{
						if (color.StartsWith("B"))
						{
							color = color.Substring(1);
							for (int j = 0; j < fa.Count; j++)
							{
								dg.Items[i].Cells[j + 1].Style["font-weight"] = "bold";
							}
						}
						Literal div = (Literal) dg.Items[i].FindControl("div");
						// color is replaced by its normalized form, and that form is then used for
						// the text color.
						div.Text = "<td class=gfc2><div class=gd style=\"background-color:" + (color = Parser.ToString(Parser.ToColor(color))) + "\">&nbsp;</div></td>";

						if (qb.ColorText)
						{
							for (int j = 0; j < fa.Count; j++)
							{
								dg.Items[i].Cells[j + 1].Style["color"] = color;
							}
						}
					}
				}

				// The row anchor calls the _Go script with this row's form and id and the previous
				// row's form and id.
				HtmlAnchor a = (HtmlAnchor) dg.Items[i].FindControl("a");
				a.Title = String.Format(user.Dictionary[1074], id2);
				a.Attributes["onclick"] = "return " + dg.ClientID + "_Go(" + form_ + ", " + id2 + ", " + newPrevItem_Form + ", " + newPrevItem_ID + ", event);";

				for (int j = 0; j < fa.Count; j++)
				{
					dg.Items[i].Cells[j + 1].Text = Parser2.FormatValue(dv[start + i], GridColumns.Tables["all"].Rows[j], NewHeaders, false, false, false, user, conn);
				}

				// Clicking a row stores its page index in hfDetail and clicks btDetail, whose
				// handler fills the detail panel.
				if (s.ShowDetails)
				{
					dg.Items[i].Attributes["onclick"] = DravaTor.C.Client.ID(hfDetail) + ".value = '" + i + "'; " + DravaTor.C.Client.ClickButton(btDetail);
					dg.Items[i].Style["cursor"] = DomLib.Hand;
				}

				newPrevItem_ID = id2;
				newPrevItem_Form = form_;

				if (s.ShowToolTip)
				{
					dg.Items[i].Cells[0].Attributes["onmouseover"] = "gfc_ov(this, event);";
					Details d = new Details(qb, dv[start + i].Row, null, DetailColumns_All, false, false, true, null, user, conn);
					if (d.Text.Length != 0)
					{
						dg.Items[i].Attributes["onmouseover"] = ToolTip.OnMouseOver_Detail(d.Title, d.Text);
					}
				}
			}
			// When any view condition applies, the title shows the matching row count.
			h4.InnerHtml = Html.InNobr(finalFilter == "" ? name : SearchAnalyzer.Title(name, dv.Count, user));
			// Shows matching rows against all merged rows; for example, "12 / 80".
			lCount.Text = user.Join(" / ", dv.Count, dv.Table.Rows.Count);
			// An empty grid reports "1 / 1" rather than "1 / 0".
			lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", dg.CurrentPageIndex + 1, dg.PageCount == 0 ? 1 : dg.PageCount));

			dg.Columns[0].ItemStyle.Width = Unit.Pixel(0);
			// The footer appears only when enabled and there are rows to total.
			dg.ShowFooter = s.ShowFooter && dv.Count != 0;
			if (dg.ShowFooter)
			{
				C.DataGrid_Control.FindImage(dg).Attributes["title"] = user.Dictionary[939];
				for (int i = 0; i < fa.Count; i++)
				{
					C.DataGrid_Control.FindLiteral(i + 1, false, dg).Text = C.DataGrid_Control.CalculateFooter(dv, GridColumns.Tables["all"].Rows[i], user);
				}
			}

			imnr2.Visible =
				imnr.Visible =
				impr2.Visible =
				impr.Visible =
				TableDetails.Visible = s.ShowDetails;

			// First and previous are disabled on page 0; next and last are disabled on the last
			// page or when there are no pages.
			imfp2.Enabled =
				imfp.Enabled =
				impp2.Enabled =
				impp.Enabled = !(dg.CurrentPageIndex == 0);

			imlp2.Enabled =
				imlp.Enabled =
				imnp2.Enabled =
				imnp.Enabled = dg.PageCount != 0 && !(dg.CurrentPageIndex == dg.PageCount - 1);

			// The detail panel shows the remembered row, or row 0 when Items_Index_DataSet returns
			// -1; with no rows, the record navigation is disabled and the panel is hidden.
			if (s.ShowDetails)
			{
				if (dv.Count != 0)
				{
					int n = s.Items_Index_DataSet();
					FillDetail(n == -1 ? 0 : n, DetailColumns);
				}
				else
				{
					impr2.Enabled = impr.Enabled =
						imnr2.Enabled = imnr.Enabled =
						TableDetails.Visible = false;
				}
			}

			// Row 4 holds the no-entry message and, when filters are applied, a link that clicks
			// btResetFilters.
			Table2.Rows[4].Visible = dv.Count == 0 ? true : HasFilteredItems;
			lNoEntry.Text = (dv.Count == 0 ? Html.InNobr(user.Dictionary[661]) : "") +
				(HasFilteredItems ? (dv.Count == 0 ? "<br>" : "") +
				"<a href=\"javascript:\" class=\"lf\" onclick=\""
				+ DravaTor.C.Client.ClickButton(btResetFilters)
				+ " return false;\"><img src=\"" + "Images/DataGrid/ResetFilters.gif" + "\" width=\"22\" height=\"19\" border=\"0\" align=\"absmiddle\" style=\"margin-right:2px\">"
				+ user.Join("", user.Dictionary[791], "...")
				+ "</a>" : "");

			// Only paging, search, dates, sort and the data-source and nodata flags are written
			// here; the other display flags are written only when the row is first created.
			if (save)
			{
				DataSaver ds = new DataSaver("susers_vf", s.vf, cmd);
				ds.Add("currentpageindex", dg.CurrentPageIndex);
				ds.Add("recordsperpage", dg.PageSize);
				ds.Add("search", tbSearch.Text);
				ds.Add("fromdate", d1.Value);
				ds.Add("todate", d2.Value);
				ds.Add("sortcolumn", s.SortColumn);
				ds.Add("sortdirection", s.SortDirection);
				ds.Add("showdatasource", s.ShowDataSource.ToString());
				ds.Add("nodata", s.NoData.ToString());
				ds.Execute();
			}

			// Header setup still uses cmd, so cmd is disposed after it.
			s.SetupHeader(Table2, dv, "", finalFilter, Order, s.SortDirection, hlSearch, null, tbSearch, btSearch, activatesearch, ShowFilters, NewHeaders, false, fa, cmd);
			cmd.Dispose();

			DravaTor.C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);
			// For each visible, non-empty filter dropdown of a column with a non-zero id, this
			// adds the AJAX double-click setup (except for CheckBox and attachment types) and the
			// change handler. Refresh is appended to onchange when UseFilterAtOnce is on.
			if (ShowFilters)
			{
				for (int i = 0; i < GridColumns_All.Count; i++)
				{
					DropDownList ddl3 = C.DataGrid_Control.FindDropDownList(i + 1, dg);
					if ((ddl3.Visible) && (ddl3.Items.Count != 0))
					{
						DataRow dataRow = (DataRow) GridColumns_All[i];
						if ((int) dataRow["id"] != 0)
						{
							if ((dataRow["type"].ToString() != "CheckBox") && (!NgType.IsAttachment(dataRow["type"].ToString())))
							{
								ddl3.Attributes["ondblclick"] = "ddl_InitAjax(this, " + id + ", 0, " +
									dataRow["columnid"] + ", -1, " + dataRow["id"] + ", 'DataSet', '" + dg.ClientID + "');";
							}
							ddl3.Attributes["onchange"] = "if (ddl_Change(this, " + id + ", 0, " + dataRow["columnid"] + ", -1, " + dataRow["id"] + ", 'DataSet', '" + dg.ClientID + "')) return false;";
						}
						DravaTor.C.Controls.ddl_InitResizing(ddl3, conn.ClientEvents, firstCall);
						if (s.UseFilterAtOnce)
						{
							ddl3.Attributes["onchange"] += DravaTor.C.Client.ddl_ClickButton(btRefresh);
						}
					}
				}
			}

			// The temporaries built in this call are released here; GridColumns and qbs are kept
			// for later events and are released in Dispose.
			sa.Dispose();
			sa = null;
			for (int j = 0; j < saa.Length; j++)
			{
				saa[j].Dispose();
				saa[j] = null;
			}
			dv.Dispose();
			dv = null;
			foreach (DataTable dataTable in ds2.Tables)
			{
				dataTable.Dispose();
			}
			ds2.Dispose();
			ds2 = null;
			if (DetailColumns != null)
			{
				foreach (DataTable dataTable in DetailColumns.Tables)
				{
					dataTable.Dispose();
				}
				DetailColumns.Dispose();
				DetailColumns = null;
			}

			// Later Update calls in the same request skip the one-time setup gated on firstCall.
			firstCall = false;
		}
		/// <summary>
		/// Shows the record at page row n, saves it with the row before it as the last detail, and
		/// highlights its row. It then runs its query filtered to that id and renders the result
		/// into the panel.
		/// </summary>
		private void FillDetail(int n, DataSet DetailColumns)
		{
			C.DataGrid_Control s = Settings();

			int id = s.Items_ID(n);
			int form_ = s.Items_Form(n);

			C.DataGrid_Control.SaveLastDetail(s.LastDetail_ID = id, s.LastDetail_Form = form_,
				s.LastDetail_ID2 = s.Items_ID(n - 1), s.LastDetail_Form2 = s.Items_Form(n - 1), s.vf, conn);

			// At the page edges, the previous and next buttons stay enabled only if an item exists
			// before or after the page.
			impr.Enabled = (n != 0) || (s.PrevItem_ID != 0);
			imnr.Enabled = (n != dg.Items.Count - 1) || (s.NextItem_ID != 0);
			// The selected row is grey; the other rows alternate between the settings' two item
			// colors.
			for (int i = 0; i < dg.Items.Count; i++)
			{
				if (i == n)
				{
					dg.Items[i].BackColor = Parser.ToColor("192,192,192");
				}
				else
				{
					dg.Items[i].BackColor = (i % 2 == 0 ? s.ItemColor : s.AlternatingItemColor);
				}
			}
			for (int i = 0; i < qbs.Length; i++)
			{
				if (qbs[i].FormInfo.ID == form_)
				{
					qbs[i].IncludeIds();
					qbs[i].IncludeOwners();
					foreach (DataRow dataRow in DetailColumns.Tables[i].Rows)
					{
						qbs[i].Include(dataRow);
					}
					try
					{
						C.QueryBuilder qb = qbs[i];
						int page = 0;
						bool getCount = false;
						// Limits the query to the one record, as " AND <table>.id = <id>".
						string Filter = " AND " + qbs[i].FormInfo.DbName + ".id = " + id;
						ColumnInfo NullColumn = null;
						string order = null;
						DataTable DetailData = Data.Get(qb.GetQuery(page, getCount, Filter, NullColumn, order), conn);
						bool hasRows = DetailData.Rows.Count != 0;
						TableDetails.Visible = hasRows;
						if (hasRows)
						{
							Details detail = new Details(qbs[i], DetailData.Rows[0], null, Data.ArrayList(DetailColumns.Tables[i]), false, false, true, null, user, conn);
							// The assignment inside the condition hides the panel when the detail
							// text is empty.
							if (TableDetails.Visible = (detail.Text != ""))
							{
								lblDetails.Text = detail.Title;
								Detail.Text = "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + detail.Text + "</table>";
							}
						}
					}
					catch
					{
						// Any failure while loading the detail hides the panel rather than
						// reporting an error.
						TableDetails.Visible = false;
					}
					// Only the first query whose form matches is used.
					break;
				}
			}
		}
		/// <summary>
		/// Hides the grid's tools and rows 1, 2, 3 and 5 of Table2, then shows the message in row 4
		/// with a count of 0 / 0.
		/// </summary>
		private void ShowError(string message)
		{
			mlb.Visible =
				DateTable.Visible =
				TableDetails.Visible =
				ibResetFilters.Visible =
				ibRefresh.Visible =
				hlSearch.Visible =
				ibDataSource.Visible = false;
			DravaTor.C.Controls.SetDisplay(Table2.Rows[1].Style, false);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[2].Style, false);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[3].Style, false);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[5].Style, false);

			h4.InnerHtml = Html.InNobr(name);
			lCount.Text = user.Join(" / ", 0, 0);

			lNoEntry.Text = message;
			Table2.Rows[4].Visible = true;
		}
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// The PreRender handler runs a late Update on postbacks that no handler refreshed.
			PreRender += new EventHandler(_DataSet_PreRender);
		}

		private void InitializeComponent()
		{
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.ibResetFilters.Click += new System.Web.UI.ImageClickEventHandler(this.ibResetFilters_Click);
			this.ibDataSource.Click += new System.Web.UI.ImageClickEventHandler(this.ibDataSource_Click);
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
			this.btCancelAll.Click += new System.EventHandler(this.btCancelAll_Click);
			this.imfp2.Click += new System.Web.UI.ImageClickEventHandler(this.imfp2_Click);
			this.impp2.Click += new System.Web.UI.ImageClickEventHandler(this.impp2_Click);
			this.impr2.Click += new System.Web.UI.ImageClickEventHandler(this.impr2_Click);
			this.imnr2.Click += new System.Web.UI.ImageClickEventHandler(this.imnr2_Click);
			this.imnp2.Click += new System.Web.UI.ImageClickEventHandler(this.imnp2_Click);
			this.imlp2.Click += new System.Web.UI.ImageClickEventHandler(this.imlp2_Click);
			this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.rpp.SelectedIndexChanged += new System.EventHandler(this.rpp_SelectedIndexChanged);
			this.imfp.Click += new System.Web.UI.ImageClickEventHandler(this.imfp_Click);
			this.impp.Click += new System.Web.UI.ImageClickEventHandler(this.impp_Click);
			this.impr.Click += new System.Web.UI.ImageClickEventHandler(this.impr_Click);
			this.imnr.Click += new System.Web.UI.ImageClickEventHandler(this.imnr_Click);
			this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
			this.imlp.Click += new System.Web.UI.ImageClickEventHandler(this.imlp_Click);
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			this.btResetFilters.Click += new System.EventHandler(this.btResetFilters_Click);
			this.btDetail.Click += new System.EventHandler(this.btDetail_Click);
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Releases the query builders and column tables that stay alive between InitControl and
		/// the end of the request.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (qbs != null)
			{
				for (int i = 0; i < qbs.Length; i++)
				{
					qbs[i].Dispose();
				}
				qbs = null;
			}
			if (GridColumns != null)
			{
				foreach (DataTable dataTable in GridColumns.Tables)
				{
					dataTable.Dispose();
				}
				GridColumns.Dispose();
				GridColumns = null;
			}
		}
		/// <summary>
		/// After the relations are saved, the page is reloaded so InitControl rebuilds the query
		/// builders for the new selection.
		/// </summary>
		private void bt_Click(object sender, EventArgs e)
		{
			if (ViewFieldInfo.SaveUserRelations(id, mlb.Selected, user))
			{
				new PageInfo(Page).Redirect("ViewPage.aspx?viewpage=" + QS.ViewPage);
			}
		}
		private void btRefresh_Click(object sender, EventArgs e)
		{
			Update(true);
		}
		private void ibRefresh_Click(object sender, ImageClickEventArgs e)
		{
			Update(true);
		}
		/// <summary>
		/// resetFilters is read by the filter dropdown update inside Update, which clears the
		/// filter values.
		/// </summary>
		private void btResetFilters_Click(object sender, EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			resetFilters = true;
			Update(true);
		}
		private void ibResetFilters_Click(object sender, ImageClickEventArgs e)
		{
			// Passes null event args, which btResetFilters_Click does not read.
			btResetFilters_Click(sender, null);
		}
		/// <summary>
		/// Flips the data-source picker setting and saves it through Update(true).
		/// </summary>
		private void ibDataSource_Click(object sender, ImageClickEventArgs e)
		{
			C.DataGrid_Control s = Settings();
			s.ShowDataSource = !s.ShowDataSource;
			Update(true);
		}
		private void btSearch_Click(object sender, EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			Update(true);
		}
		private void btCancelSearch_Click(object sender, EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			tbSearch.Text = "";
			Update(true);
		}
		private void btCancelAll_Click(object sender, EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			tbSearch.Text = "";
			resetFilters = true;
			Update(true);
		}
		/// <summary>
		/// Only the "sort" command is handled; SwapSort changes the saved sort before the refresh.
		/// </summary>
		private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			if (e.CommandName == "sort")
			{
				Settings().SwapSort(e);
				Update(true);
			}
		}
		/// <summary>
		/// Only sets the page size. With UseFilterAtOnce, the same postback also raises
		/// btRefresh_Click after this change event, so that Update uses the new size.
		/// </summary>
		private void rpp_SelectedIndexChanged(object sender, EventArgs e)
		{
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
		}
		private void imfp2_Click(object sender, ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;
			Update(true);
		}
		/// <summary>
		/// Clamped so the page index never goes below 0.
		/// </summary>
		private void impp2_Click(object sender, ImageClickEventArgs e)
		{
			if (dg.CurrentPageIndex > 0)
			{
				dg.CurrentPageIndex--;
			}
			Update(true);
		}
		/// <summary>
		/// At the first row of the page, the item before the page becomes the last detail and the
		/// grid steps back a page. Otherwise, detail columns are reloaded and the previous row on
		/// this page is shown.
		/// </summary>
		private void impr2_Click(object sender, ImageClickEventArgs e)
		{
			C.DataGrid_Control s = Settings();

			int frame_index = s.Items_Index_DataSet();
			if (frame_index == 0)
			{
				s.LastDetail_ID = s.PrevItem_ID;
				s.LastDetail_Form = s.PrevItem_Form;
				if (dg.CurrentPageIndex > 0)
				{
					dg.CurrentPageIndex--;
				}
				Update(true);
				return;
			}
			try
			{
				DataSet DetailColumns = ColumnInfo.Columns(qbs, 2, user, conn);
				FillDetail(frame_index - 1, DetailColumns);
				foreach (DataTable dataTable in DetailColumns.Tables)
				{
					dataTable.Dispose();
				}
				DetailColumns.Dispose();
				DetailColumns = null;
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}
		/// <summary>
		/// At the last row of the page, the item after the page becomes the last detail and the
		/// grid moves forward a page. Otherwise, the next row on this page is shown.
		/// </summary>
		private void imnr2_Click(object sender, ImageClickEventArgs e)
		{
			C.DataGrid_Control s = Settings();

			int frame_index = s.Items_Index_DataSet();
			if (frame_index == dg.Items.Count - 1)
			{
				s.LastDetail_ID = s.NextItem_ID;
				s.LastDetail_Form = s.NextItem_Form;
				dg.CurrentPageIndex++;
				Update(true);
				return;
			}
			try
			{
				DataSet DetailColumns = ColumnInfo.Columns(qbs, 2, user, conn);
				FillDetail(frame_index + 1, DetailColumns);
				foreach (DataTable dataTable in DetailColumns.Tables)
				{
					dataTable.Dispose();
				}
				DetailColumns.Dispose();
				DetailColumns = null;
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}
		/// <summary>
		/// There is no upper bound here; if the page passes the end, Update falls back to page 0
		/// (for example, 40 rows at 20 per page with index 2).
		/// </summary>
		private void imnp2_Click(object sender, ImageClickEventArgs e)
		{
			dg.CurrentPageIndex++;
			Update(true);
		}
		/// <summary>
		/// Uses PageCount from the previous binding.
		/// </summary>
		private void imlp2_Click(object sender, ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = dg.PageCount - 1;
			Update(true);
		}
		/// <summary>
		/// The lower toolbar buttons delegate to the matching upper-toolbar handlers.
		/// </summary>
		private void imfp_Click(object sender, ImageClickEventArgs e)
		{
			imfp2_Click(sender, e);
		}
		private void impp_Click(object sender, ImageClickEventArgs e)
		{
			impp2_Click(sender, e);
		}
		private void impr_Click(object sender, ImageClickEventArgs e)
		{
			impr2_Click(sender, e);
		}
		private void imnr_Click(object sender, ImageClickEventArgs e)
		{
			imnr2_Click(sender, e);
		}
		private void imnp_Click(object sender, ImageClickEventArgs e)
		{
			imnp2_Click(sender, e);
		}
		private void imlp_Click(object sender, ImageClickEventArgs e)
		{
			imlp2_Click(sender, e);
		}
		/// <summary>
		/// hfDetail holds the page row index written by the row's client onclick.
		/// </summary>
		private void btDetail_Click(object sender, EventArgs e)
		{
			try
			{
				DataSet DetailColumns = ColumnInfo.Columns(qbs, 2, user, conn);
				FillDetail(Parser.ToInt32(hfDetail.Value), DetailColumns);
				foreach (DataTable dataTable in DetailColumns.Tables)
				{
					dataTable.Dispose();
				}
				DetailColumns.Dispose();
				DetailColumns = null;
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}
		/// <summary>
		/// Rebuilds without saving only for signed-in users on postbacks with editable columns, and
		/// only when no handler has already updated.
		/// </summary>
		private void _DataSet_PreRender(object sender, EventArgs e)
		{
			if (Page.IsPostBack && ContainsAjaxControls && (!uptodate) && user.ID > 0)
			{
				Update(false);
			}
		}
		/// <summary>
		/// Set by InitControl; Update checks it for null before adding the search-focus script.
		/// </summary>
		private ExtendedViewFieldInfo evi = null;
		/// <summary>
		/// Set by the reset handlers just before they call Update.
		/// </summary>
		private bool resetFilters = false;
		/// <summary>
		/// Stays true until the first Update of the request ends; together with !IsPostBack, it
		/// gates the one-time setup.
		/// </summary>
		private bool firstCall = true;
	}
}
