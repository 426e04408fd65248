/*
 * Renders a paged, sortable, filterable grid of records for one query, with optional search, date
 * range, composed filter, footer totals, a detail panel and row tooltips. One of the two
 * InitControl overloads must run first: it sets the query builder, permission flags, user,
 * connection and column list. A FillControl overload then writes display settings into a
 * DataGrid_Control wrapper kept over ViewState and calls Update. On the first call of a
 * non-postback request, Update loads or creates the user's saved state row and builds the toolbar
 * and client scripts; on every call it builds conditions, runs the query, binds and formats the
 * rows, and can save state back. The paging, search, filter, delete, data-source and
 * bulk-assignment handlers adjust page index or settings and then call Update again; PreRender
 * reruns Update on postbacks that nothing has refreshed.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Collections;
	using System.ComponentModel;
	using System.Text;
	using System.Web;
	using System.Web.Caching;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using DravaTor.C;

	public class _DataGrid : System.Web.UI.UserControl
	{    
		/// <summary>
		/// id is the grid identifier taken from the info object and is written into client script;
		/// index is the position i passed to the column-info overload, reused by Page_Load and
		/// ibRefresh_Click.
		/// </summary>
		private int id,
			index;
		/// <summary>
		/// Query builder handed in by InitControl; Update includes columns and conditions in it,
		/// and Dispose releases it.
		/// </summary>
		private C.QueryBuilder qb;
		protected System.Web.UI.WebControls.Literal Detail;
		protected System.Web.UI.HtmlControls.HtmlTable TableDetails;
		/// <summary>
		/// name is the displayed title; AnalyzeName can split a second part into name2, which
		/// Page_Load appends to the client script.
		/// </summary>
		private string
			name,
			name2;
		/// <summary>
		/// Flags copied from the info object in InitControl; uptodate becomes true once Update runs
		/// in this request and stops PreRender from refreshing a second time.
		/// </summary>
		private bool
			newrecord,
			import,
			excelimport,
			denycustomization,
			denyexport,
			denyopen,
			activatesearch,
			multipleassignment,
			uptodate = false;
		protected System.Web.UI.WebControls.Label lblDetails;
		protected System.Web.UI.WebControls.TextBox tbSearch;
		protected System.Web.UI.WebControls.HyperLink hlSearch;
		protected System.Web.UI.WebControls.HyperLink hlCustomise;
		protected System.Web.UI.WebControls.HyperLink hlImport;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Literal lSearch;
		protected System.Web.UI.WebControls.Literal lNoEntry;
		protected System.Web.UI.WebControls.Literal lPage;
		protected System.Web.UI.WebControls.Button btCancelSearch;
		protected System.Web.UI.WebControls.Button btCancelAll;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfDetail;
		protected CheckBoxList chbs;
		protected HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.ImageButton imfp2;
		protected System.Web.UI.WebControls.ImageButton impp2;
		protected System.Web.UI.WebControls.ImageButton impr2;
		protected System.Web.UI.WebControls.ImageButton imnr2;
		protected System.Web.UI.WebControls.ImageButton imnp2;
		protected System.Web.UI.WebControls.ImageButton imlp2;
		protected System.Web.UI.WebControls.ImageButton imfp;
		protected System.Web.UI.WebControls.ImageButton impp;
		protected System.Web.UI.WebControls.ImageButton impr;
		protected System.Web.UI.WebControls.ImageButton imnr;
		protected System.Web.UI.WebControls.ImageButton imnp;
		protected System.Web.UI.WebControls.ImageButton imlp;
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.HtmlControls.HtmlImage imSearchPlus;
		protected System.Web.UI.HtmlControls.HtmlTable ts;
		protected System.Web.UI.WebControls.ImageButton ibResetFilters;
		protected System.Web.UI.WebControls.ImageButton ibRefresh;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.HyperLink hlNew;
		protected System.Web.UI.WebControls.HyperLink hlSortOrder;
		protected System.Web.UI.HtmlControls.HtmlTable SearchTable;
		protected System.Web.UI.WebControls.HyperLink hlExcel;
		protected System.Web.UI.WebControls.HyperLink hlExport;
		protected System.Web.UI.WebControls.HyperLink hlFilter;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfFilter;
		protected System.Web.UI.WebControls.Button btCCh;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfCCh_Value; 
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfCCh_ID;
		protected System.Web.UI.WebControls.HyperLink hlESearch;
		protected System.Web.UI.HtmlControls.HtmlTable DateTable;
		protected System.Web.UI.HtmlControls.HtmlGenericControl from,
			to;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.DropDownList rpp;
		protected DatePicker d1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.WebControls.Literal lFilters;
		protected System.Web.UI.WebControls.Button btDetail;
		protected System.Web.UI.WebControls.Button btRefresh;
		protected System.Web.UI.WebControls.Button btResetFilters;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.HtmlControls.HtmlAnchor A1;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal lCount;
		protected DatePicker d2;
		protected System.Web.UI.WebControls.DropDownList period;
		protected System.Web.UI.WebControls.ImageButton ibDataSource;

		/// <summary>
		/// Connection, user, grid column rows and the users_vf/users_vfc tables are all copied from
		/// the info object in InitControl. Grid column ii is drawn in DataGrid cell ii+1, because
		/// cell 0 is reserved.
		/// </summary>
		DbConnection conn;
		User user;
		ArrayList GridColumns;
		Hashtable users_vf,
			users_vfc;

		/// <summary>
		/// Runs on every load and dereferences qb, so InitControl must already have run. For qb.ID
		/// 12, id 5 and grid client id "x_dg", the script declares var Q12 = 'x_dg'; var DG5 =
		/// 'x_dg'; and is placed in front of the existing snap2 text, so it comes before whatever
		/// SetupSnap put there.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (this.eci != null)
			{
				eci.SetupSnap(index, snap, snap2, Table1, f0, null, null);
			}

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			sb.Append("var Q");
			sb.Append(qb.ID);
			sb.Append(" = '");
			sb.Append(dg.ClientID);
			sb.Append("'; ");
			sb.Append("var DG");
			sb.Append(id);
			sb.Append(" = '");
			sb.Append(dg.ClientID);
			sb.Append("';");
			Client.JavaScript2(sb);

			// Table1 is hidden by Update when name2 is set and the query returned no rows; only in
			// that case is the name2 text appended to the script.
			if (name2 != null && !Table1.Visible)
			{
				sb.Append(name2);
			}			

			snap2.Text = sb.ToString() + snap2.Text;

			// The date-range labels are filled only when the query has a date column; view state
			// is switched off for them so they are rebuilt from the translation on each load.
			if (qb.DateColumnInfo.ID != 0)
			{
				from.EnableViewState =
					to.EnableViewState = false;

				from.InnerText = Parser.ToUpper(user.Translate(qb.DateColumnInfo.Name), true) + ":";
				to.InnerText = user.Dictionary[985] + ":";
			}
		}

		public HtmlTable _Table2
		{
			get
			{
				return Table2;
			}
		}

		public HtmlTable _TableDetails
		{
			get
			{
				return TableDetails;
			}
		}

		/// <summary>
		/// The query text is kept encoded in an attribute of h4, so it survives postbacks. Update
		/// sets it twice per run, btCCh_Click reuses everything from its first " FROM", and the
		/// export links pass h4 to HfValue.Url.
		/// </summary>
		public string Query
		{
			set
			{
				h4.Attributes["query"] = HfValue.Encode(C.HfValue.Keep(value));
			}
			get
			{
				return HfValue.Decode(h4.Attributes["query"]);
			}
		}

		/// <summary>
		/// Filter description taken from FilterAnalyzer.Filters at the end of Update.
		/// </summary>
		public string Filters
		{
			get
			{
				return lFilters.Text;
			}
			set
			{
				lFilters.Text = value;
			}
		}

		public DateTime Date1
		{
			get
			{
				return d1.Value;
			}		
		}

		public DateTime Date2
		{
			get
			{
				return d2.Value;
			}		
		}

		/// <summary>
		/// Each call builds a new wrapper over this control's ViewState, the DataGrid and the user.
		/// FillControl writes settings through one wrapper and Update reads them through another,
		/// so the settings are meant to live in the shared ViewState.
		/// </summary>
		private C.DataGrid_Control Settings()
		{
			return new C.DataGrid_Control(ViewState, dg, user);
		}

		/// <summary>
		/// Stored as a string in ViewState so it survives postbacks. The first Update sets it when
		/// an editable column of an inline-editable type is found, and PreRender reads it.
		/// </summary>
		private bool ContainsAjaxControls
		{
			set
			{
				ViewState["ContainsAjaxControls"] = value.ToString(); 
			}
			get
			{
				return Parser.ToBool(ViewState["ContainsAjaxControls"]);
			}
		}

		/// <summary>
		/// Sets up the grid from a view-field definition. The Excel import flag is kept only when
		/// the query has no joins, and the deny-customization and deny-export flags do not apply to
		/// administrators. user and name must be set before AnalyzeName runs.
		/// </summary>
		internal void InitControl(C.QueryBuilder qb, ExtendedViewFieldInfo evi, int i)
		{			
			this.evi = evi;

			id = evi.ID(i);
			this.qb = qb;
			name = evi.Name(i);
			newrecord = evi.NewRecord(i);
			import = evi.RunScript(i);
			excelimport = evi.ExcelImport(i) && (qb.Joins == null || qb.Joins.Count == 0);
			denycustomization = evi.DenyCustomization(i) && !evi.user.AdministratorRights;
			denyexport = evi.DenyExport(i) && !evi.user.AdministratorRights;
			denyopen = evi.DenyOpen(i);
			activatesearch = evi.ActivateSearch(i);
			multipleassignment = evi.MultipleAssignment(i);
			users_vf = evi.users_vf;
			users_vfc = evi.users_vfc;
			conn = evi.conn;
			user = evi.user;
			AnalyzeName();
			GridColumns = ColumnInfo.Columns(users_vfc, qb, 1, true, denycustomization, false, user, conn);

			// Trims DataGrid columns so that exactly one more column than the grid column list
			// remains. For example, 10 declared columns and 6 grid columns means columns at index
			// 7 are removed three times, leaving 7.
			while (dg.Columns.Count > GridColumns.Count+1)
			{
				dg.Columns.RemoveAt(GridColumns.Count+1);
			}					
		}

		/// <summary>
		/// Column-info variant of the setup above. It also registers Table1's client id with eci
		/// and records the position i for later refreshes.
		/// </summary>
		internal void InitControl(C.QueryBuilder qb, ExtendedColumnInfo eci, int i)
		{	
			eci.SaveControl(i, Table1.ClientID);
			this.eci = eci;

			id = eci.ID(i);
			index = i;
			this.qb = qb;
			name = eci.Name(i);
			newrecord = eci.Hidden(i);
			import = eci.RunScript(i);
			excelimport = eci.ExcelImport(i) && (qb.Joins == null || qb.Joins.Count == 0);
			denycustomization = eci.DenyCustomization(i) && !eci.user.AdministratorRights;
			denyexport = eci.DenyExport(i) && !eci.user.AdministratorRights;
			denyopen = eci.DenyOpen(i);
			activatesearch = eci.ActivateSearch(i);
			multipleassignment = eci.MultipleAssignment(i);
			users_vf = eci.users_vf;
			users_vfc = eci.users_vfc;
			conn = eci.conn;
			user = eci.user;
			AnalyzeName();
			GridColumns = ColumnInfo.Columns(users_vfc, qb, 1, true, denycustomization, false, user, conn);

			while (dg.Columns.Count > GridColumns.Count+1)
			{
				dg.Columns.RemoveAt(GridColumns.Count+1);
			}
		}
		
		/// <summary>
		/// Only for non-administrators, a name shaped like "|Orders|abc" is split: the second '|'
		/// is at index 7, so name2 becomes "abc" and name becomes Substring(1, 6) = "Orders". A
		/// name with no second '|', or of length 2 or less, is left unchanged. Administrators see
		/// the raw name.
		/// </summary>
		internal void AnalyzeName()
		{
			if (!user.AdministratorRights)
			{
				if (name.Length > 2 && name.StartsWith("|"))
				{
					int i = name.IndexOf('|', 1);
					if (i != -1)
					{
						name2 = name.Substring(i+1);
						name = name.Substring(1, i-1);
					}
				}
			}
		}

		/// <summary>
		/// Hides the second cell of every Table1 row, lays out the header, and sets the width only
		/// when it is non-zero. It then seeds the display settings from the view definition. On the
		/// first call these defaults are replaced by the user's saved row, if one exists.
		/// </summary>
		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			foreach (HtmlTableRow tr in Table1.Rows)
			{
				tr.Cells[1].Visible = false;
			}

			evi.SetupFirst(Table1, null, a, i);			

			if (evi.Width(i) != 0)
			{
				Table2.Width = evi.Width(i).ToString();
			}

			C.DataGrid_Control dgc = Settings();
			if (evi.OpenTab)
			{
				dgc.LeftPadding = 10;
			}			
			dgc.ShowFilters = evi.ShowFilters(i);
			dgc.UseFilterAtOnce = evi.UseFilterAtOnce(i);
			dgc.ShowGrid = evi.ShowGrid(i);
			dgc.ShowDetails = evi.ShowDetails(i);
			dgc.ShowToolTip = evi.ShowToolTip(i);
			dgc.ShowUpperToolbar = evi.ShowUpperToolbar(i);
			dgc.ShowFooter = evi.ShowFooter(i);

			Update(evi, i);
		}

		/// <summary>
		/// Indexes Table1.Rows[1].Cells[2], so the header table needs at least two rows with three
		/// cells. The left padding follows eci.max[0] plus 4 pixels. Update gets the current record
		/// id from QS.ID and is told not to save.
		/// </summary>
		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, a, lbl, i);
			if (eci.Width(i) != 0)
			{
				Table2.Width = eci.Width(i).ToString();
			}
			Table1.Rows[1].Cells[2].Style["padding-left"] = "4px";
			
			C.DataGrid_Control dgc = Settings();
			dgc.LeftPadding = eci.max[0] + 4;			
			dgc.ShowFilters = eci.ShowFilters(i);
			dgc.UseFilterAtOnce = eci.UseFilterAtOnce(i);
			dgc.ShowGrid = eci.ShowGrid(i);
			dgc.ShowDetails = eci.ShowDetails(i);
			dgc.ShowToolTip = eci.ShowToolTip(i);
			dgc.ShowUpperToolbar = eci.ShowUpperToolbar(i);
			dgc.ShowFooter = eci.ShowFooter(i);
			
			Update(eci, i, QS.ID, false);
		}		
	
		/// <summary>
		/// Sheets(i) limits the grid to top-level records: with DbName "orders", " AND orders.pid =
		/// 0" is appended to the system condition.
		/// </summary>
		internal void Update(ExtendedViewFieldInfo evi, int i)
		{
			Settings().SystemCondition = qb.DbCondition.ToString() +
				(evi.Sheets(i) ? " AND " + qb.FormInfo.DbName + ".pid = 0" : "");

			Update(false);
		}

		/// <summary>
		/// UpdateCondition runs first so DbCondition is current. For read-only columns, the
		/// nested-only condition for QS.Form and this record id is appended.
		/// </summary>
		internal void Update(ExtendedColumnInfo eci, int i, int id, bool save)
		{
			qb.UpdateCondition();
			Settings().SystemCondition = qb.DbCondition.ToString() +
				(eci.ReadOnly(i) ? qb.GetCondition_ShowNestedOnly(QS.Form, id) : "");

			Update(save);
		}	
	
		/// <summary>
		/// Central refresh. Every return path except the column-limit check disposes the DbCommand
		/// d, which the DataSaver calls share. The early returns skip the final firstCall = false,
		/// so a later call in the same request still runs the first-call block.
		/// </summary>
		private void Update(bool save)
		{
			uptodate = true;	

			// Runs only on the first Update of a non-postback request, because firstCall is
			// cleared at the end of this method.
			if (firstCall && !Page.IsPostBack)
			{
				Client.InitMenuTable(MenuTable, null, true, conn);

				if (DomLib.IsIE56)
				{
					hlCustomise.ImageUrl = "Images/DataGrid/Customise.gif";
				}
				hlCustomise.ToolTip = user.Dictionary[221];
				hlCustomise.Attributes["onclick"] =
					Client.Open("DataGrid_Customise.aspx?qid=" + qb.ID + "&dc=" + denycustomization + "&title=" + Client.Text(HttpUtility.UrlEncode(name)))
					+ " return false;";
			}

			// More than 50 grid columns produces an error panel and stops the method before any
			// query runs.
			if (GridColumns.Count > 50)
			{
				ShowError(Html.InNobr(user.Dictionary[554]));
				return;
			}

			C.DataGrid_Control dgc = Settings();
			ArrayList DetailColumns = null;
			DbCommand d = new DbCommand(conn);

			if (firstCall && !Page.IsPostBack)
			{
				// Sort defaults come from the query builder; a saved row below overrides them.
				dgc.SortColumn = qb.SortColumnInfo.ID;
				dgc.SortDirection = qb.SortDirection;

				// When the query has a date column, qb.From and qb.To are evaluated as expressions
				// and parsed into the pickers. If evaluation or parsing throws, the exception is
				// swallowed and the picker keeps its earlier value.
				DateTable.Visible = qb.DateColumnInfo.ID != 0;
				if (DateTable.Visible)
				{
					d1.Time = 
						d2.Time = false;
					d1.SetDay(1);					

					FilterAnalyzer.Fill(period, user);

					try
					{
						string from = qb.From;
						StringAnalyzer.Eval(ref from, null, null, null, null, null, false, false, user, conn);
						d1.Value = Parser.ToDateTime2(from);
					}
					catch {}
					try
					{
						string to = qb.To;
						StringAnalyzer.Eval(ref to, null, null, null, null, null, false, false, user, conn);
						d2.Value = Parser.ToDateTime2(to);
					}
					catch {}
				}

				// Looks up this user's saved state for the query in users_vf by qb.ID. If found,
				// it restores paging, search text (except on Form pages), last detail ids, sort,
				// display flags and the composed filter. Dates are restored only when QS.Form is 0
				// and both stored dates are non-null, and the end date only when qb.SaveTo is set.
				dgc.vf = 0;
				DataRow row = Data.DataRow(users_vf, qb.ID);
				if (row != null)
				{
					dgc.vf = (int) row["id"];
			
					dg.CurrentPageIndex = C.DataGrid_Control.ParsePageIndex(row["currentpageindex"]);
					dg.PageSize = C.DataGrid_Control.ParsePageSize(row["recordsperpage"]);
					if (!(Page is Form)) 
					{
						tbSearch.Text = row["search"].ToString();
					}
					dgc.LastDetail_ID = Parser.ToInt32(row["lastdetail"]);
					dgc.LastDetail_ID2 = Parser.ToInt32(row["lastdetail_"]);
					dgc.LastDetail_Form = Parser.ToInt32(row["lastdetailform"]);
					dgc.LastDetail_Form2 = Parser.ToInt32(row["lastdetailform_"]);
					if (QS.Form == 0 && row["fromdate"] != DBNull.Value && row["todate"] != DBNull.Value)
					{
						d1.Value = (DateTime) row["fromdate"];
						if (qb.SaveTo)
						{
							d2.Value = (DateTime) row["todate"];
						}
					}

					dgc.SortColumn = Parser.ToInt32(row["sortcolumn"]);
					dgc.SortDirection = row["sortdirection"].ToString();

					dgc.ShowFilters = Parser.ToBool(row["showfilters"]);
					dgc.UseFilterAtOnce = Parser.ToBool(row["usefilteratonce"]);
					dgc.ShowGrid = Parser.ToBool(row["showgrid"]);
					dgc.ShowDetails = Parser.ToBool(row["showdetails"]);
					dgc.ShowToolTip = Parser.ToBool(row["showtooltip"]);
					dgc.TitleColumn = Parser.ToInt32(row["titlecolumn"]);
					dgc.ShowUpperToolbar = Parser.ToBool(row["showuppertoolbar"]);
					
					dgc.ShowFooter = Parser.ToBool(row["showfooter"]);
					dgc.ShowDataSource = Parser.ToBool(row["showdatasource"]);
					dgc.NoData = Parser.ToBool(row["nodata"]);

					// Uloženı filtru
					hfFilter.Value = row["filter"].ToString();
				}
				else
				{
					// No saved row exists, so one is inserted into susers_vf with the current
					// defaults, and its returned id is kept as dgc.vf for later saves.
					DataSaver ds = new DataSaver("susers_vf", 0, d);					
					ds.Add("userid", user.ID);
					ds.Add("dataset", 0);
					ds.Add("query", qb.ID);					
					ds.Add("history", 0);
					ds.Add("currentpageindex", dg.CurrentPageIndex);
					ds.Add("recordsperpage", dg.PageSize);
					ds.Add("sortcolumn", dgc.SortColumn);
					ds.Add("sortdirection", dgc.SortDirection);
					ds.Add("showfilters", dgc.ShowFilters.ToString());
					ds.Add("usefilteratonce", dgc.UseFilterAtOnce.ToString());
					ds.Add("showgrid", dgc.ShowGrid.ToString());
					ds.Add("showuppertoolbar", dgc.ShowUpperToolbar.ToString());
					ds.Add("showdetails", dgc.ShowDetails.ToString());
					ds.Add("showtooltip", dgc.ShowToolTip.ToString());
					ds.Add("showfooter", dgc.ShowFooter.ToString());
					ds.Add("showdatasource", dgc.ShowDataSource.ToString());
					ds.Add("nodata", dgc.NoData.ToString());
					ds.Add("filter", hfFilter.Value);
					dgc.vf = ds.Execute();
				}

				// Detail columns (column set 2, against set 1 for the grid) are loaded only when
				// the detail panel or tooltips need them.
				if (dgc.ShowDetails || dgc.ShowToolTip)
				{
					DetailColumns = ColumnInfo.Columns(users_vfc, qb, 2, true, denycustomization, false, user, conn);
				}

				hlNew.Visible = newrecord;
				if (hlNew.Visible)
				{
					if (Page is Form)
					{
						hlNew.Attributes["onclick"] = "return jsSaveForm(" + qb.FormInfo.ID + ", event);";
					}
					else
					{
						hlNew.NavigateUrl = FormPath.Url(qb.FormInfo.ID, 0);
					}
					hlNew.ToolTip = user.Join("", user.Dictionary[623], "...");
				}
				hlFilter.ToolTip = user.Join("", user.Dictionary[163], "...");
				// The composed-condition dialog receives the query id and the client ids of
				// hfFilter and btRefresh, plus whether details are enabled.
				hlFilter.Attributes["onclick"] =
					Client.Open("ComposedCondition.aspx?qid=" + qb.ID + "&hf=" + hfFilter.ClientID + "&bt=" + btRefresh.ClientID + "&de=" + (dgc.ShowDetails || dgc.ShowToolTip))
					+ " return false;";

				hlExport.Visible = !denyexport;
				if (hlExport.Visible)
				{
					hlExport.ToolTip = user.Join("", user.Dictionary[335], "...");
				}
				hlExcel.Visible = !qb.FormInfo.View && excelimport;
				hlSortOrder.Visible = !qb.FormInfo.View && C.DataGrid_Control.SortOrder(qb, conn);
				if (hlSortOrder.Visible)
				{
					hlSortOrder.ToolTip = user.Join("", user.Dictionary[917], "...");
				}
				ibDelete.Visible = !qb.FormInfo.View && user.AdministratorRights;
				if (ibDelete.Visible)
				{					
					ibDelete.ToolTip = user.Dictionary[257];
					Client.ActivateDelete2(ibDelete, user.Dictionary[227], user);
				}

				ibResetFilters.ToolTip = user.Dictionary[791];
				ibRefresh.ToolTip = user.Dictionary[773];

				dgc.SetupSearch(GridColumns, DetailColumns, tbSearch, lSearch, btSearch, btCancelSearch, btCancelAll, imSearchPlus, ts, chbs, hlESearch);

				// With UseFilterAtOnce, changing page size, dates or period clicks btRefresh at
				// once. The period script does so only when the selected value is not '0'.
				C.QueryBuilder.FillRpp(rpp, dg.PageSize);
				if (dgc.UseFilterAtOnce)
				{
					rpp.Attributes["onchange"] = Client.ddl_ClickButton(btRefresh);
					if (DateTable.Visible)
					{
						d1.OnChange = d2.OnChange = Client.ClickButton(btRefresh);
						period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + Client.ddl_ClickButton(btRefresh) + " } return false;";
					}
				}

				// init JS <<
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);		
				sb.Append("function ");
				sb.Append(dg.ClientID);
				sb.Append("_Go(id, prevId, e) { cancelBubble2(e); var url = '");
				// Passing "' + id + '" as the id splices a JavaScript concatenation into the URL,
				// so the record id is inserted on the client.
				sb.Append(FormPath.Url(qb.FormInfo.ID, "' + id + '"));
				sb.Append("&form_=");
				sb.Append(qb.FormInfo.ID);
				sb.Append("&id_=' + prevId + '&vf=");
				sb.Append(dgc.vf);
				sb.Append("' + scrollUrl2(); return ");
				if (Page is Form)
				{
					sb.Append("jsSaveForm(url, e);");
				}
				else
				{
					sb.Append("jsWait(url, '");
					sb.Append(Client.Text(user.Dictionary[734]));
					sb.Append("');");
				}
				sb.Append(" }");

				// Pager tooltips for the lower toolbar. The previous-record and next-record
				// tooltips are set only when the detail panel is shown; the upper toolbar repeats
				// the same pattern when it is enabled.
				imfp.ToolTip = user.Dictionary[357];
				impp.ToolTip = user.Dictionary[747];
				if (dgc.ShowDetails)
				{
					impr.ToolTip = user.Dictionary[749];
					imnr.ToolTip = user.Dictionary[648];
				}
				imnp.ToolTip = user.Dictionary[645];
				imlp.ToolTip = user.Dictionary[507];

				if (dgc.ShowUpperToolbar)
				{
					imfp2.ToolTip = user.Dictionary[357];
					impp2.ToolTip = user.Dictionary[747];
					if (dgc.ShowDetails)
					{
						impr2.ToolTip = user.Dictionary[749];
						imnr2.ToolTip = user.Dictionary[648];
					}
					imnp2.ToolTip = user.Dictionary[645];
					imlp2.ToolTip = user.Dictionary[507];
				}

				// The grid-lines script is wrapped in Client.Try1/Try2 and passes a fixed
				// light-grey colour.
				if (dgc.ShowGrid)
				{
					Client.Try1(sb);
					sb.Append("dg_ShowGrid(");
					sb.Append(Client.ID(dg));
					sb.Append(", '");
					sb.Append("#e6e6e6");
					sb.Append("');");
					Client.Try2(sb);
				}

				// Only for view-field grids with activatesearch: on load, focuses the search box
				// when the hidden tab field equals this view's active tab. The searchActivated
				// guard lets only the first matching grid take focus.
				if (activatesearch && evi != null)
				{
					conn.ClientEvents.OnLoad.Append("if (!searchActivated && ");
					conn.ClientEvents.OnLoad.Append("jsN(");
					conn.ClientEvents.OnLoad.Append(Client.ID(evi.hfTab));
					conn.ClientEvents.OnLoad.Append(".value) == ");
					conn.ClientEvents.OnLoad.Append(evi.ActiveTab);
					conn.ClientEvents.OnLoad.Append(") { searchActivated = true; ");
					conn.ClientEvents.OnLoad.Append(Client.Focus(tbSearch));
					conn.ClientEvents.OnLoad.Append(" }");
				}

				Client.JavaScript2(sb);		
				l.Text = sb.ToString();
	
				// The scroll and load scripts get a pixel offset of 33 for administrators outside
				// preview and 10 otherwise, plus LeftPadding. For example, an administrator with
				// LeftPadding 10 gets 43.
				Table2.Rows[2].Visible = dgc.ShowUpperToolbar;
				int x = (user.AdministratorRights && !user.Preview ? 33 : 10) + dgc.LeftPadding;				
				conn.ClientEvents.OnScroll.Append("dg_Scroll('");
				conn.ClientEvents.OnScroll.Append(ClientID);
				conn.ClientEvents.OnScroll.Append("', ");
				conn.ClientEvents.OnScroll.Append(x);
				conn.ClientEvents.OnScroll.Append(");");
				conn.ClientEvents.OnLoad.Append("dg_Load('");
				conn.ClientEvents.OnLoad.Append(ClientID);
				conn.ClientEvents.OnLoad.Append("', ");
				conn.ClientEvents.OnLoad.Append(x);
				conn.ClientEvents.OnLoad.Append(");");
			}

			// Import is evaluated on every call: it needs a non-view form, administrator rights or
			// the import flag, and on Form pages a non-zero page id.
			int PageID = new PageInfo(Page).ID;
			hlImport.Visible = !qb.FormInfo.View &&						
				(user.AdministratorRights || import) &&
				(!(Page is Form) || PageID != 0);
			if (hlImport.Visible)
			{
				hlImport.ToolTip = user.Join("", user.Dictionary[443], "...");
				hlImport.Attributes["onclick"] =
					Client.Open("DataGrid_Import.aspx?qid=" + qb.ID + "&pform=" + QS.Form + "&pid=" + PageID, Client.OpenParameter_Scrollbars) + " return false;";
			}

			// On postbacks the first-call block is skipped, so the detail columns are loaded here
			// when needed.
			if (DetailColumns == null)
			{
				if (dgc.ShowDetails || dgc.ShowToolTip)
				{
					DetailColumns = ColumnInfo.Columns(users_vfc, qb, 2, true, denycustomization, false, user, conn);
				}
			}
			ColumnInfo titleColumn = new ColumnInfo(dgc.TitleColumn, true, conn);

			// The colour column, record ids and every grid column are included in the query before
			// it runs.
			if (qb.ColorColumnInfo.ID != 0)
			{
				qb.Include(qb.ColorColumnInfo);
			}
			qb.IncludeIds();
			foreach (DataRow row in GridColumns)
			{
                qb.Include(row);

                // Because && binds tighter than ||, the editmode check applies only to ComboBox.
                // TextBox, ListBox, Radio, CheckBox and ForeignKey mark the control as containing
                // ajax controls whenever allowchanges is set.
                if (firstCall && !Page.IsPostBack && Parser.ToBool(row["allowchanges"]))
                {
                    if (row["type"].ToString() == "TextBox" || row["type"].ToString() == "ComboBox" && !Parser.ToBool(row["editmode"]) ||
                        row["type"].ToString() == "ListBox" || row["type"].ToString() == "Radio" || row["type"].ToString() == "CheckBox" || row["type"].ToString() == "ForeignKey")
                    {
                        ContainsAjaxControls = true;
                    }
                }
			}

			// Tooltips are built from the same fetched rows, so the title column, owners and
			// detail columns are included too.
			if (dgc.ShowToolTip)
			{				
				if (titleColumn.ID != 0)
				{
					qb.Include(titleColumn);
				}
				qb.IncludeOwners();

				foreach (DataRow row in DetailColumns)
				{
					qb.Include(row);
				}
			}

			// The data-source button exists only on Form pages; elsewhere NoData is forced off so
			// the query runs.
			ibDataSource.Visible = Page is Form;
			if (ibDataSource.Visible)
			{
				ibDataSource.ToolTip = user.Dictionary[dgc.NoData ? 877 : 1098];
			}
			else
			{
				dgc.NoData = false;
			}

			string systemCondition = dgc.SystemCondition;

			bool showFilters = dgc.ShowFilters;
			bool bFilter = false;
			// useWindow records whether any filter is active: a composed filter or a column filter
			// with a non-empty expression. It later drives the cancel-all button, the no-entry row
			// and the reset-filters link.
			bool useWindow = (hfFilter.Value.Length != 0);
			FilterAnalyzer fa = new FilterAnalyzer(qb, GridColumns, user, conn);
			FilterAnalyzer.Eval(period, d1, d2);
			fa.DataGrid = true;
			fa.AllowAjax = !DomLib.IsOperaMini;
			// Indexes GridColumns with the analyzer's column positions, which assumes fa.Count
			// does not exceed the grid column count. On postbacks the header checkbox and dropdown
			// in cell i+1 feed the analyzer.
			for (int i = 0; i < fa.Count; i++)
			{
				DataRow row = (DataRow) GridColumns[i];

				if (Page.IsPostBack)
				{
					fa.Update(row, C.DataGrid_Control.FindCheckBox(i+1, dg));
				}


				if (showFilters && fa.ShowFilter(row))
				{
					bFilter = true;

					// Skipped after btCCh_Click, which has just rewritten this column's
					// selectedvalue itself. resetFilters lets the reset handlers clear the
					// selections.
					if (Page.IsPostBack && !assignValue)
					{
						fa.Update(row, C.DataGrid_Control.FindDropDownList(i+1, dg), resetFilters);
					}

					if (fa.Eval(row) != "")
					{
						useWindow = true;
						
						qb.IncludeFilterCondition(row);

						if (qb.DateColumnInfo.ID != 0 && fa.Column(row) == qb.DateColumnInfo.ID)
						{
							fa.Setup(d1, d2);
						}
					}															
				}
			}

			// If no column offered a filter, the filter row is not shown even when filters are
			// enabled.
			if (!bFilter)
			{
				showFilters = false;
			}

			string ad = "";
			if (hfFilter.Value.Length != 0)
			{
				// Loads the user's composed conditions for this query into a second builder; an
				// empty table passes null. The builder's condition is merged into qb.
				DataTable confcon = C.ComposedCondition.Get(user.ID, qb.ID, conn);
				C.QueryBuilder qb3 = new C.QueryBuilder(qb.FormInfo.DbName, confcon.Rows.Count == 0 ? null : Data.ArrayList(confcon), qb.Joins, null, null, user, conn);
				qb.IncludeComposedCondition(qb3);

				// The comparison operators are masked as [X1]..[X4] before RemoveTags and restored
				// afterwards, so " > " and " < " survive tag stripping. Text longer than 50
				// characters is cut to 47 plus "...", 50 in all, then HTML-encoded into the
				// heading.
				string coninfo = Html.RemoveTags(qb3.ConditionInWords.Replace("<br>", " ").Replace(" > ", " [X1] ").Replace(" >= ", " [X2] ").Replace(" < ", " [X3] ").Replace(" <= ", " [X4] ")).Replace(" [X1] ", " > ").Replace(" [X2] ", " >= ").Replace(" [X3] ", " < ").Replace(" [X4] ", " <= ");
				if (coninfo.Length > 50)
				{
					coninfo = user.Join("", coninfo.Substring(0, 47), "...");
				}
				if (coninfo.Length != 0)
				{
					ad = "<span>" + HttpUtility.HtmlEncode(coninfo) + "</span>";
				}

				qb3.Dispose();
				qb3 = null;
				confcon.Dispose();
				confcon = null;
			}
			if (qb.DateColumnInfo.ID != 0)
			{
				systemCondition += qb.IncludeDateCondition(d1.Value, d2.Value);
			}
			
			SearchAnalyzer sa = new SearchAnalyzer();
			bool showDetailSearch = false;
		
			// The search text is trimmed and written back into the box; a non-empty result turns
			// searching on and shows the cancel button.
			btCancelSearch.Visible = (tbSearch.Text = tbSearch.Text.Trim()) != "";
			if (btCancelSearch.Visible)
			{
				foreach (DataRow row in GridColumns)
				{
					if (fa.Search(row))
					{
						sa.Include(row);					
					}
				}

				// Each checkbox value is an index into DetailColumns, so DetailColumns must be
				// loaded whenever chbs has items. Checked boxes add that detail column to the
				// search, and every checkbox state is saved.
				for (int i = 0; i < chbs.Items.Count; i++)
				{
					int index = Parser.ToInt32(chbs.Items[i].Value);
					if (chbs.Items[i].Selected)
					{
						sa.Include((DataRow) DetailColumns[index]);
						showDetailSearch = true;
					}

					// ulož
					C.GridColumns.Save_Search((DataRow) DetailColumns[index], chbs.Items[i].Selected, d);
				}				
				sa.Eval(tbSearch.Text, qb, user);
			}

			// Cancel-all is offered only while a search runs together with an active filter.
			btCancelAll.Visible = btCancelSearch.Visible ? useWindow : false;

			C.Controls.SetDisplay(Table2.Rows[1].Style, btCancelSearch.Visible || activatesearch);

			imSearchPlus.Style["cursor"] = DomLib.Hand;			
			imSearchPlus.Src = showDetailSearch ? "Images/Minus.gif" : "Images/Plus.gif";
			C.Controls.SetDisplay(chbs.Style, showDetailSearch);
				
			// A sort column the builder rejects falls back to column 0.
			ColumnInfo sortColumn = new ColumnInfo(dgc.SortColumn, true, conn);
			if (!qb.ValidateSortColumn(sortColumn))
				sortColumn = new ColumnInfo(0, false, conn);

			// The stored query and FinalDbCondition first omit the search condition. If the fetch
			// below fails, these are the values left behind.
			Query = qb.GetQuery(0, true, dgc.FinalDbCondition = systemCondition + qb.DbUserCondition.ToString(), sortColumn, dgc.SortDirection);
            DataTable dt;
			try
			{
                // Fetches all rows matching only the system condition. User filters and search are
                // applied in memory through the DataView. NoData gives an empty table and a zero
                // query time. Any exception shows the error panel and ends the method.
                dt = dgc.NoData ? new DataTable() : Data.Get_Infinite(qb.GetQuery(0, false, systemCondition, sortColumn, dgc.SortDirection), conn);

                h4.Attributes["queryTime"] = user.FormatTimeSpan(dgc.NoData ? TimeSpan.Zero : conn.LastQueryDuration);
                dg.Attributes["rowsCount"] = dt.Rows.Count.ToString();
			}
			catch (Exception catchedEx)
			{
				ShowError(catchedEx.Message);
				d.Dispose();
				return;
			}
			if (qb.Distinct)
			{
				DataSaverSynchro.DistinctEntries(dt);
			}
			// Captures the main query's duration before Eval2, which also receives the connection;
			// the fulltext title shows this time.
			TimeSpan preTime = conn.LastQueryDuration;

			if (btCancelSearch.Visible)
			{
				sa.Eval2(tbSearch.Text, dt, qb, systemCondition, sortColumn, dgc.SortDirection, user, conn);
			}
			// The final database condition adds the user condition and the search condition. It
			// replaces the stored query used by exports, bulk assignment and delete.
			systemCondition += qb.DbUserCondition.ToString() + sa.DbCondition;

			Query = qb.GetQuery(0, true, dgc.FinalDbCondition = systemCondition, sortColumn, dgc.SortDirection);

			string userCondition = qb.ViewUserCondition.ToString() + sa.ViewCondition;
			DataView dv;
			try
			{
				dv = qb.DataView(dt, userCondition, sortColumn, null, dgc.SortDirection);
			}
			catch (Exception catchedEx)
			{
				ShowError(catchedEx.Message);
				d.Dispose();
				return;
            }
			// DataBind returns the offset in dv of the row shown in dg.Items[0], so dv[i2+i] is
			// the row behind item i.
			int i2 = dgc.DataBind(dv);
           
            // Restores the toolbar in case an earlier call in this request showed the error panel.
            HideError(qb, dgc);

			bool noWidth = Table2.Width.Length == 0;

			// prevID starts at the record before this page and then follows each row, so every
			// row's _Go call knows its predecessor.
			int prevID = dgc.PrevItem_ID;
			for (int i = 0; i < dg.Items.Count; i++)
			{
				int id = Parser.ToInt32(dv[i2+i]["id"]);

				// Colour value "B" only bolds the row's cells; "N" does nothing. Any other value
				// draws a colour swatch, and a leading "B" also bolds, so "B255,0,0" bolds and
				// colours with "255,0,0". With ColorText set, the cell text takes the same colour.
				if (qb.ColorColumnInfo.ID != 0)
				{
					string color = dv[i2+i][qb.ColorColumnInfo.Alias].ToString();
					if (color == "B")
					{
						for (int ii = 0; ii < fa.Count; ii++)
						{
							dg.Items[i].Cells[ii+1].Style["font-weight"] = "bold";
						}
					}
					else if (color != "N")
					{
						if (color.StartsWith("B"))
						{
							color = color.Substring(1);
							for (int ii = 0; ii < fa.Count; ii++)
							{
								dg.Items[i].Cells[ii+1].Style["font-weight"] = "bold";
							}
						}
						
						Literal div = (Literal) dg.Items[i].FindControl("div");
						div.Text = "<td class=gfc2><div class=gd style=\"background-color:" + (color = Parser.ToString(Parser.ToColor(color))) + "\">&nbsp;</div></td>";

						if (qb.ColorText)
						{
							for (int ii = 0; ii < fa.Count; ii++)
							{
								dg.Items[i].Cells[ii+1].Style["color"] = color;
							}	
						}
					}
				}

				if (user.ID != 2)
				{
					if (qb.FormInfo.ID == 1 || qb.FormInfo.ID == 2)
					{
						((Literal) dg.Items[i].FindControl("div2")).Text = C.Chat.Controls(qb.FormInfo.ID, id, denyopen, user);
					}
				}

				// The open-record anchor is hidden when opening is denied. Otherwise its title is
				// formatted with the id and its click calls the grid's _Go function.
				HtmlAnchor a = (HtmlAnchor) dg.Items[i].FindControl("a");
				a.Visible = !denyopen;
				if (a.Visible)
				{
					a.Title = String.Format(user.Dictionary[1074], id);
					a.Attributes["onclick"] = "return " + dg.ClientID + "_Go(" + id + ", " + prevID + ", event);";	
				}

				// Each cell is formatted from its column definition; when fulltext words exist,
				// their matches are marked in the formatted text.
				for (int ii = 0; ii < fa.Count; ii++)
				{
					dg.Items[i].Cells[ii+1].Text  = Parser2.FormatValue(dv[i2+i], (DataRow) GridColumns[ii], noWidth, false, false, false, user, conn);
					if (qb.FulltextWords != null)
					{
						dg.Items[i].Cells[ii+1].Text = SearchAnalyzer.FulltextResult(dg.Items[i].Cells[ii+1].Text, qb.FulltextWords);
                    }
				}

				// Clicking a row stores its index in hfDetail and clicks btDetail, whose handler
				// fills the detail panel for that row.
				if (dgc.ShowDetails)
				{
					dg.Items[i].Attributes["onclick"] = Client.ID(hfDetail) + ".value = '" + i + "'; " + Client.ClickButton(btDetail);
					dg.Items[i].Style["cursor"] = DomLib.Hand;
				}			
				prevID = id;

				// A Details object is built for every row on the page, and the tooltip is attached
				// only when its text is non-empty.
				if (dgc.ShowToolTip)
				{
					dg.Items[i].Cells[0].Attributes["onmouseover"] = "gfc_ov(this, event);";
					Details details = new Details(qb, dv[i2+i].Row, titleColumn, DetailColumns, false, false, true, null, user, conn);
					if (details.Text.Length != 0)
					{
						dg.Items[i].Attributes["onmouseover"] = ToolTip.OnMouseOver_Detail(details.Title, details.Text);
					}
				}
			}
			string title = name;
			if (qb.FulltextWords != null)
			{
				title = user.Join(" / ", title, user.FormatTimeSpan(preTime));
			}
			// The heading shows the filtered count when a user condition applies, plus the filter
			// icon and condition text when a composed filter is set.
			h4.InnerHtml = Html.InNobr(user.Join(" ", userCondition == "" ? title : SearchAnalyzer.Title(title, dv.Count, user), hfFilter.Value.Length == 0 ? "" : "<img src=\"Images/DataGrid/Filter2.gif\" width=\"22\" height=\"11\" border=\"0\" style=\"position:relative;top:1px\">", hfFilter.Value.Length == 0 ? "" : ad));
			
			// Shows filtered over fetched rows, e.g. "12 / 40". The page label treats zero pages
			// as one, so an empty grid reads 1 / 1.
			lCount.Text = user.Join(" / ", dv.Count, dv.Table.Rows.Count);
			lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", dg.CurrentPageIndex+1, dg.PageCount == 0 ? 1 : dg.PageCount));

			if (Page is Form)
			{
				// On Form pages the pager row is displayed only when rows exceed one page, or when
				// rows exist and details are shown.
				C.Controls.SetDisplay(Table2.Rows[5].Style, dv.Count > dg.PageSize || dv.Count > 0 && dgc.ShowDetails);
			}
						
			// The export, Excel and sort-order links are built after the final Query is stored in
			// h4, which they receive.
			if (hlExport.Visible)
			{
				hlExport.Attributes["onclick"] = Client.Open(C.HfValue.Url("DataGrid_Export.aspx?qid=" + qb.ID + "&dc=" + denycustomization + "&title=" + Client.Text(HttpUtility.UrlEncode(name)), h4)) + " return false;";			
			}
			if (hlExcel.Visible)
			{
				hlExcel.Attributes["onclick"] =
					Client.Open(C.HfValue.Url("DataGrid_Excel.aspx?qid=" + qb.ID + "&dc=" + denycustomization + "&title=" + Client.Text(HttpUtility.UrlEncode(name))
						 + "&export=" + !denyexport + "&import=" + excelimport, h4)) + " return false;";
			}
			if (hlSortOrder.Visible)
			{
				hlSortOrder.Attributes["onclick"] = Client.Open(C.HfValue.Url("DataGrid_SortOrder.aspx?qid=" + qb.ID + "&form=" + qb.FormInfo.ID, h4)) + " return false;";
			}

			dg.Columns[0].ItemStyle.Width = System.Web.UI.WebControls.Unit.Pixel(0);
			// The footer appears only with rows. Under 1000 rows each total is computed from the
			// DataView; otherwise the wrapper computes them from the system condition.
			dg.ShowFooter = dgc.ShowFooter && dv.Count != 0;
			if (dg.ShowFooter)
			{
				C.DataGrid_Control.FindImage(dg).Attributes["title"] = user.Dictionary[939];
				if (dv.Count < 1000)
				{
					for (int i = 0; i < fa.Count; i++)
					{					
						C.DataGrid_Control.FindLiteral(i+1, false, dg).Text = C.DataGrid_Control.CalculateFooter(dv, (DataRow) GridColumns[i], user); 
					}
				}
				else
				{
					dgc.CalculateFooter(GridColumns, systemCondition, qb, user, conn);
				}
			}

			// Maps the pager buttons to roles: names ending in 2 belong to the upper toolbar, the
			// rest to the lower one.
			ImageButton ibTR = imfp2,
				ibTP = imfp,
				ibUR = impp2,
				ibDR = imnp2,
				ibBR = imlp2,
				ibPR = impp,
				ibNR = imnp,
				ibBP = imlp,
				ibPD = impr2,
				ibND = imnr2,
				ibPP = impr,
				ibNP = imnr;

			TableDetails.Visible =
				ibPP.Visible = ibND.Visible = ibPD.Visible = ibNP.Visible =
				dgc.ShowDetails;
			// The first-page and previous-page buttons are disabled on page 0. Next and last are
			// disabled on the final page or when there are no pages; e.g. PageCount 3 at index 2
			// disables them.
			ibPR.Enabled = ibUR.Enabled = ibTP.Enabled = ibTR.Enabled = !(dg.CurrentPageIndex == 0);
			ibNR.Enabled = ibDR.Enabled = ibBP.Enabled = ibBR.Enabled = dg.PageCount != 0 && dg.CurrentPageIndex != dg.PageCount-1;			

			if (dgc.ShowDetails)
			{
				if (dv.Count != 0)
				{
					// Highlights the remembered record, falling back to row 0 when the wrapper
					// returns -1. With no rows, the panel and record-step buttons are disabled.
					int n = dgc.Items_Index_DataGrid();
					FillDetail(n == -1 ? 0 : n, DetailColumns);
				}
				else
				{
					TableDetails.Visible = ibNP.Enabled = ibND.Enabled = ibPP.Enabled = ibPD.Enabled = false;
				}
			}

			// The no-entry row shows when the view is empty or a filter is active, which keeps the
			// reset-filters link reachable.
			Table2.Rows[4].Visible = dv.Count == 0 ? true : useWindow;	

			// With NoData the row offers a link that clicks the data-source button. Otherwise it
			// shows the empty message and, when filtering, a reset link, separated by <br> when
			// both appear.
			lNoEntry.Text = dgc.NoData
				? user.Join("", "<a href=\"javascript:\" class=\"lf\" onclick=\"", Client.ClickButton(ibDataSource.ClientID), " return false;\"><img src=\"Images/DataGrid/DataSource.gif\" width=\"24\" height=\"19\" border=\"0\" align=\"absmiddle\" style=\"margin-right:4px\">", user.Dictionary[877], "...</a>")
				: user.Join("", dv.Count == 0 ? Html.InNobr(user.Dictionary[661]) : "",
					!useWindow ? "" : user.Join("", dv.Count == 0 ? "<br>" : "", "<a href=\"javascript:\" class=\"lf\" onclick=\"", Client.ClickButton(btResetFilters), " return false;\"><img src=\"Images/DataGrid/ResetFilters.gif\" width=\"22\" height=\"19\" border=\"0\" align=\"absmiddle\" style=\"margin-right:2px\">", user.Dictionary[791], "...</a>"));
		
			// Saves only paging, search, dates, sort, NoData and the composed filter to the row
			// dgc.vf; display flags are saved only on insert.
			if (save)
			{
				DataSaver ds = new DataSaver("susers_vf", dgc.vf, d);
				ds.Add("currentpageindex", dg.CurrentPageIndex);
				ds.Add("recordsperpage", dg.PageSize);
				ds.Add("search", tbSearch.Text);
				ds.Add("fromdate", d1.Value);
				ds.Add("todate", d2.Value);
				ds.Add("sortcolumn", dgc.SortColumn);
				ds.Add("sortdirection", dgc.SortDirection);
				ds.Add("nodata", dgc.NoData.ToString());
				ds.Add("filter", hfFilter.Value);
				ds.Execute();
			}

			// Runs before d is disposed because it receives the command.
			dgc.SetupHeader(Table2, dv, systemCondition, userCondition, sortColumn, dgc.SortDirection, hlSearch, null, tbSearch, btSearch, activatesearch, showFilters, noWidth, false, fa, d);
			Filters = fa.Filters;

			d.Dispose();

			// setup sizing
			C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);

			// filter
			if (showFilters)
			{
				for (int i = 0; i < GridColumns.Count; i++)
				{
					DropDownList ddl = C.DataGrid_Control.FindDropDownList(i+1, dg);
					if (ddl.Visible && ddl.Items.Count != 0)
					{
						DataRow row = (DataRow) GridColumns[i];
						if ((int) row["id"] != 0)
						{
							int value = multipleassignment ? ColumnInfo.AllowMultipleAssignment(Parser.ToBool(row["multipleassignment"]), row["type"].ToString(), Parser.ToBool(row["readonly"]), Parser.ToBool(row["hidden"])) ? Parser.ToInt32(row["columnid"]) : -1 : -1;
							
							if (row["type"].ToString() != "CheckBox" && !NgType.IsAttachment(row["type"].ToString()))
							{
								ddl.Items.Add(new ListItem(user.Dictionary[215], "-1"));
							}
							if (row["type"].ToString() != "CheckBox" && !NgType.IsAttachment(row["type"].ToString()))
							{
								ddl.Attributes["ondblclick"] = "ddl_InitAjax(this, 0, " + qb.ID + ", " + row["columnid"] + ", " + value + ", " + row["id"] + ", 'DataGrid', '" + dg.ClientID + "');";
							}
							ddl.Attributes["onchange"] = "if (ddl_Change(this, 0, " + qb.ID + ", " + row["columnid"]  + ", " + value + ", " + row["id"] + ", 'DataGrid', '" + dg.ClientID + "')) return false;";
							// Assignable columns carry the client ids of hfCCh_ID, hfCCh_Value and
							// btCCh and get an extra -2 item; these feed btCCh_Click.
							if (value != -1)
							{
								ddl.Attributes["hfCCh_ID"] = hfCCh_ID.ClientID;
								ddl.Attributes["hfCCh_Value"] = hfCCh_Value.ClientID;
								ddl.Attributes["btCCh"] = btCCh.ClientID;
								ddl.Items.Add(new ListItem(user.Join("", user.Dictionary[74], "..."), "-2"));
							}
						}						
						C.Controls.ddl_InitResizing(ddl, conn.ClientEvents, firstCall);

						// AutoPostBack
						if (dgc.UseFilterAtOnce)
						{
							// Appended after the "if (...) return false;" script, so btRefresh is
							// clicked only when ddl_Change returns false.
							ddl.Attributes["onchange"] += Client.ddl_ClickButton(btRefresh);
						}
					}
				}
			}

			sa.Dispose();
			sa = null;
			dv.Dispose();
			dv = null;

			// Hides the whole control when a split name exists and nothing was fetched; Page_Load
			// checks this to decide whether to append name2.
			if (name2 != null && dt != null && dt.Rows.Count == 0)
			{
				Table1.Visible = false;
			}
			else
			{
				Table1.Visible = true;
			}

			if (dt != null)
			{
				dt.Dispose();
				dt = null;
			}

			// Cleared last so a second Update in the same request skips the first-call setup.
			firstCall = false;
		}

		/// <summary>
		/// n is an index into dg.Items. It saves the shown record and the item before it as the
		/// user's last detail, and enables the lower previous/next record buttons unless n is at a
		/// page edge with no neighbour id beyond it.
		/// </summary>
		private void FillDetail(int n, ArrayList DetailColumns)
		{
			C.DataGrid_Control dgc = Settings();

			int id = dgc.Items_ID(n);
			C.DataGrid_Control.SaveLastDetail(dgc.LastDetail_ID = id, qb.FormInfo.ID, dgc.LastDetail_ID2 = dgc.Items_ID(n-1), qb.FormInfo.ID, dgc.vf, conn);

			impr.Enabled = n != 0 || dgc.PrevItem_ID != 0;
			imnr.Enabled = n != dg.Items.Count-1 || dgc.NextItem_ID != 0;

			for (int i = 0; i < dg.Items.Count; i++)
			{
				if (i == n)
				{
					// The selected row is grey; the others alternate item colours by even and odd
					// index.
					dg.Items[i].BackColor = Parser.ToColor("192,192,192");
				}
				else
				{
					dg.Items[i].BackColor = i % 2 == 0 ? dgc.ItemColor : dgc.AlternatingItemColor;
				}
			}

			ColumnInfo titleColumn = new ColumnInfo(dgc.TitleColumn, true, conn);

			qb.IncludeIds();
			qb.IncludeOwners();
			if (titleColumn.ID != 0)
			{
				qb.Include(titleColumn);
			}
			foreach (DataRow row in DetailColumns)
			{
				qb.Include(row);
			}

			try
			{
				// Fetches the single record by id with title, owner and detail columns. The panel
				// stays visible only if the record exists and its detail text is non-empty, and
				// any exception hides it.
				DataTable dt = Data.Get(qb.GetQuery(0, false, " AND " + qb.FormInfo.DbName + ".id = " + id, null, null), conn);

				TableDetails.Visible = dt.Rows.Count != 0;
				if (TableDetails.Visible)
				{
					Details details = new Details(qb, dt.Rows[0], titleColumn, DetailColumns, false, false, true, null, user, conn);	
					if (TableDetails.Visible = details.Text != "")
					{
						lblDetails.Text = details.Title;
						this.Detail.Text = "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + details.Text + "</table>";
					}
				}

				dt.Dispose();
				dt = null;
			}
			catch {
				TableDetails.Visible = false;
				return;
			}
		}

		/// <summary>
		/// Hides every toolbar action and the search, upper toolbar, filter and pager rows. It
		/// shows the message in the no-entry row with a zero count.
		/// </summary>
		private void ShowError(string message)
		{
			DateTable.Visible =
				TableDetails.Visible =
				hlNew.Visible =
				ibResetFilters.Visible =
				ibRefresh.Visible =
				hlSearch.Visible =							
				hlImport.Visible =
				hlExport.Visible =
				hlExcel.Visible =				
				ibDelete.Visible =
				hlSortOrder.Visible =
				ibDataSource.Visible =
				false;

			C.Controls.SetDisplay(Table2.Rows[1].Style, false);
			C.Controls.SetDisplay(Table2.Rows[2].Style, false);
			C.Controls.SetDisplay(Table2.Rows[3].Style, false);
			C.Controls.SetDisplay(Table2.Rows[5].Style, false);

			h4.InnerHtml = Html.InNobr(name);
			lCount.Text = user.Join(" / ", 0, 0);
			lNoEntry.Text = Client.ErrorLabel(message, "");
			Table2.Rows[4].Visible = true; 
		}
		/// <summary>
		/// Restores the visibility that ShowError removed, using the same rules as the first-call
		/// block. The sort-order link reappears only if its tooltip was set there.
		/// </summary>
		private void HideError(C.QueryBuilder qb, C.DataGrid_Control dgc)
		{
			DateTable.Visible = 
				qb.DateColumnInfo.ID != 0;
			hlNew.Visible =
				newrecord;
			ibResetFilters.Visible =
				ibRefresh.Visible =
				hlSearch.Visible =
				true;	
			hlExport.Visible =
				!denyexport;
			hlExcel.Visible =
				!qb.FormInfo.View && excelimport;
			ibDelete.Visible =
				!qb.FormInfo.View && user.AdministratorRights;
			hlSortOrder.Visible = hlSortOrder.ToolTip.Length != 0;
			Table2.Rows[2].Visible = dgc.ShowUpperToolbar;

			C.Controls.SetDisplay(Table2.Rows[3].Style , true);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// PreRender is hooked after the designer wiring so _DataGrid_PreRender can refresh a grid
		/// nothing else has updated.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			PreRender += new EventHandler(_DataGrid_PreRender);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.ibResetFilters.Click += new System.Web.UI.ImageClickEventHandler(this.ibResetFilters_Click);
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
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
			this.btCCh.Click += new System.EventHandler(this.btCCh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}	
		#endregion

		public override void Dispose()
		{
			base.Dispose();
			if (qb != null)
			{
				qb.Dispose();
				qb = null;
			}
		}

		private void btRefresh_Click(object sender, System.EventArgs e)
		{	
			Update(true);
		}
		/// <summary>
		/// On column-info grids it first reads the form's current values and refreshes with the
		/// form's record id; otherwise it performs a plain saving refresh.
		/// </summary>
		private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (eci != null)
			{
				Form form = (Form) Page;
				form.GetValuesFromForm(false);
				Update(eci, index, form.nID, true);
			}
			else
			{
				Update(true);
			}			
		}
		/// <summary>
		/// Goes back to page 0 and clears the composed filter; resetFilters makes the filter update
		/// clear column selections in this request.
		/// </summary>
		private void btResetFilters_Click(object sender, System.EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			hfFilter.Value = ""; 
			resetFilters = true; 
			Update(true);
		}
		private void ibResetFilters_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			btResetFilters_Click(sender, null);
		}

		/// <summary>
		/// eci or evi records which InitControl overload ran. resetFilters and assignValue are
		/// single-request flags, and firstCall guards the one-time setup.
		/// </summary>
		ExtendedColumnInfo eci = null;
		ExtendedViewFieldInfo evi = null;
		bool resetFilters = false;
		bool assignValue = false;
		bool firstCall = true;

		/// <summary>
		/// Toggles loading no data, resets paging and filters, and saves.
		/// </summary>
		private void ibDataSource_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;
			hfFilter.Value = "";
			resetFilters = true;

			C.DataGrid_Control dgc = Settings();
			dgc.NoData = !dgc.NoData;

			Update(true);
		}

		private void btSearch_Click(object sender, System.EventArgs e)
		{
			dg.CurrentPageIndex = 0;

			Update(true);
		}
		private void btCancelSearch_Click(object sender, System.EventArgs e)
		{
			dg.CurrentPageIndex = 0;

			tbSearch.Text = "";
			Update(true);
		}
		private void btCancelAll_Click(object sender, System.EventArgs e)
		{
			dg.CurrentPageIndex = 0;

			tbSearch.Text = "";
			hfFilter.Value = "";
			resetFilters = true;
			Update(true);
		}

		/// <summary>
		/// Deletes the rows matching the last stored FinalDbCondition. A direct DELETE is used only
		/// for tables other than susers and susergroups with history denied, no joins, no links and
		/// no exports; otherwise rows go through DataSaverSynchro and a synchronization thread
		/// starts.
		/// </summary>
		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			C.DataGrid_Control dgc = Settings();
			if (qb.FormInfo.DbName != "susers" && qb.FormInfo.DbName != "susergroups" && qb.FormInfo.DenyHistory && qb.Join.Length == 0 && C.Links.Count(qb.FormInfo.ID, conn) == 0 && Export.Count(qb.FormInfo.ID, conn) == 0)
			{
				DbCommand dbc = new DbCommand("DELETE FROM " + qb.FormInfo.DbName + C.QueryBuilder.WHERE(dgc.FinalDbCondition, false), conn);
				dbc.CommandTimeout = 0;
				dbc.ExecuteNonQuery();
				dbc.Dispose();
			}
			else
			{
				int formID = qb.FormInfo.ID;
				DataSaverSynchro ds = new DataSaverSynchro(formID, "SELECT " + qb.FormInfo.DbName + ".* FROM " + qb.FormInfo.DbName + qb.Join + C.QueryBuilder.WHERE(dgc.FinalDbCondition, false), user, conn);
				ds.Delete(null, null, conn);
				
				SynchroThread st = new SynchroThread("DataGrid/Delete", user, conn);
				st.Start();

				ds.Dispose();
				ds = null;
			}
		    dg.CurrentPageIndex = 0;
			// View pages refresh the grid; other pages refresh the whole page instead.
			if (Page is ViewPage)
			{
			    Update(true);
            }
            else
			{
				new PageInfo(Page).Update(false);
			}
		}
	
		#region DataGrid
		private void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (e.CommandName == "sort")
			{
				// Only the "sort" command is handled; the wrapper swaps column or direction before
				// refreshing.
				Settings().SwapSort(e);
				Update(true);
			}			
		}

		/// <summary>
		/// Only changes PageSize and does not redraw; redrawing comes from the refresh the dropdown
		/// script triggers, or from another handler in the same postback.
		/// </summary>
		private void rpp_SelectedIndexChanged(object sender, EventArgs e)
		{			
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
		}

		private void imfp2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;			
			Update(true);
		}

		private void impp2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (dg.CurrentPageIndex > 0)
			{
				dg.CurrentPageIndex--;
			}			
			Update(true);
		}

		/// <summary>
		/// At the first row it stores the previous record's id as the last detail and moves back a
		/// page, so the refresh lands on that record. Otherwise it moves the detail panel up one
		/// row without querying the grid again.
		/// </summary>
		private void impr2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			C.DataGrid_Control dgc = Settings();

			int n = dgc.Items_Index_DataGrid();
			if (n == 0)
			{
				dgc.LastDetail_ID = dgc.PrevItem_ID;
				if (dg.CurrentPageIndex > 0)
				{
					dg.CurrentPageIndex--;
				}			
				Update(true);
			}
			else
			{
				FillDetail(n-1, ColumnInfo.Columns(users_vfc, qb, 2, true, denycustomization, false, user, conn));
			}		
		}

		/// <summary>
		/// Mirror of the previous-record step: at the last row it stores the next record's id and
		/// advances the page, otherwise it moves the detail down one row.
		/// </summary>
		private void imnr2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			C.DataGrid_Control dgc = Settings();

			int n = dgc.Items_Index_DataGrid();
			if (n == dg.Items.Count-1)
			{
				dgc.LastDetail_ID = dgc.NextItem_ID;
				dg.CurrentPageIndex++;			
				Update(true);
			}
			else
			{
				FillDetail(n+1, ColumnInfo.Columns(users_vfc, qb, 2, true, denycustomization, false, user, conn));
			}	
		}

		private void imnp2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex++;
			Update(true);
		}

		private void imlp2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// With zero pages this sets index -1.
			dg.CurrentPageIndex = dg.PageCount - 1;
			Update(true);
		}

		/// <summary>
		/// The lower-toolbar buttons delegate to their upper-toolbar twins.
		/// </summary>
		private void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			imfp2_Click(sender, e);
		}

		private void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			impp2_Click(sender, e);
		}

		private void impr_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{			
			impr2_Click(sender, e);
		}

		private void imnr_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{			
			imnr2_Click(sender, e);
		}

		private void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			imnp2_Click(sender, e);
		}

		private void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			imlp2_Click(sender, e);
		}		

		private void btDetail_Click(object sender, System.EventArgs e)
		{
			ArrayList al = ColumnInfo.Columns(users_vfc, qb, 2, true, denycustomization, false, user, conn);
			// hfDetail holds the row index written by the row's onclick script.
			FillDetail(Parser.ToInt32(hfDetail.Value), al);
		}

		/// <summary>
		/// Bulk assignment: writes hfCCh_Value into one column of every record matched by the
		/// current query. The column must be in the grid, allow multiple assignment (ForeignKey
		/// counts as allowed) and belong to a non-view form. An empty value becomes DBNull for
		/// Integer, Double and Date columns.
		/// </summary>
		private void btCCh_Click(object sender, System.EventArgs e)
		{
			ColumnInfo col = new ColumnInfo(
				Parser.ToInt32(hfCCh_ID.Value), true, conn);

			if (col.ID != 0 && IsAssignableColumn(col.ID))
			{
				if (!col.FormInfo.View)
				{	
					// AllowMultipleAssignment
					if (ColumnInfo.AllowMultipleAssignment(col.Type == "ForeignKey" || col.MultipleAssignment, col.Type, col.ReadOnly, col.Hidden))
					{
						object value = hfCCh_Value.Value;
						if (value.ToString() == "")
						{
							if (col.DbType == "Integer" || col.DbType == "Double" || col.DbType == "Date")
							{
								value = DBNull.Value;
							}
						}

						// Takes the table alias before the dot, e.g. "t2.col" gives "t2".
						string dbName = col.DbName2(qb, false).Split('.')[0];

						int formID = col.FormInfo.ID;
						// Selects the system columns and the target column, reusing everything
						// from " FROM" in the stored query, so the same filters and search apply.
						DataSaverSynchro ds = new DataSaverSynchro(formID, "SELECT "
							+ dbName + ".id, " + dbName + ".system, " + dbName + ".pid, " + dbName + ".pform, " + dbName + ".userid, "
							+ dbName + ".id2, " + dbName + ".pid2, " + dbName + "." + col.DbName + Query.Substring(Query.IndexOf(" FROM")), user, conn);
						for (int j = 0; j < ds.Count; j++)
						{
							ds.Set(j, col.DbName, value);
						}
						ds.Save(false, null, null, conn);

						// Druhá èást
						if (col.Type == "ForeignKey")
						{
							foreach (DataRow row in GridColumns)
							{
								if (Parser.ToInt32(row["form"]) != col.Form)
									row["selectedvalue"] = "0";
							}
						}
						else
						{
							foreach (DataRow row in GridColumns)
							{
								if ((int) row["columnid"] == col.ID)
								{
									if (!row["selectedvalue"].ToString().StartsWith("4" + FilterAnalyzer.ch8))
										break;
									row["selectedvalue"] = value.ToString() == "" ? "0" : "4" + FilterAnalyzer.ch8 + value;
									break;
								}
							}
						}

						// assignValue stops the refresh from reading the posted dropdowns, which
						// would undo the selection just written.
						assignValue = true;
						Update(false);

						// AssignValue Thread
						SynchroThread st = new SynchroThread("DataGrid/AssignValue", user, conn);
						st.Start();
						ds.Dispose();
						ds = null;
					}
				}						
			}
		}
		/// <summary>
		/// True only when multiple assignment is on and a real grid column with this column id
		/// allows it.
		/// </summary>
		private bool IsAssignableColumn(int columnID)
		{
			if (!multipleassignment || GridColumns == null)
			{
				return false;
			}
			foreach (DataRow row in GridColumns)
			{
				if ((int) row["id"] != 0 && (int) row["columnid"] == columnID &&
					ColumnInfo.AllowMultipleAssignment(Parser.ToBool(row["multipleassignment"]), row["type"].ToString(), Parser.ToBool(row["readonly"]), Parser.ToBool(row["hidden"])))
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		
		private void _DataGrid_PreRender(object sender, EventArgs e)
		{
			// On postbacks of grids with inline-editable columns, redraws once if no handler has
			// already run Update, and only for a user id above 0.
			if (Page.IsPostBack && ContainsAjaxControls && !uptodate && user.ID > 0)
			{
				Update(false);
			}
		}
	}
}
