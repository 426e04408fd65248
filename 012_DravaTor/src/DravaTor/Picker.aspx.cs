/*
 * Shows a pop-up picker grid of records and, when a row is chosen, writes script that copies that
 * row's values into fields of the window that opened it. OnInit opens the connection in conn,
 * loads the picker column definitions into GridColumns and trims the grid to match, so both must
 * exist before view state loads and before Page_Load runs. FillControl builds the query from the
 * picker's conditions, the opener's field values, the column filters and the search text, then
 * binds and decorates the grid. It runs on the first request and again from every postback
 * handler. Grid state lives in ViewState, which is saved through the connection rather than the
 * page. btDetail_Click turns the chosen row into opener updates, and Unload releases the
 * connection.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using global::DravaTor.C;

namespace DravaTor
{
	public class Picker : Page
	{
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.HtmlControls.HtmlTable PickerTable;
		protected System.Web.UI.WebControls.Literal lCount;
		protected System.Web.UI.WebControls.HyperLink hlNew;
		protected System.Web.UI.WebControls.ImageButton ibResetFilters;
		protected System.Web.UI.WebControls.ImageButton ibRefresh;
		protected System.Web.UI.WebControls.HyperLink hlSearch;
		protected System.Web.UI.WebControls.Literal lSearch;
		protected System.Web.UI.WebControls.TextBox tbSearch;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Button btCancelSearch;
		protected System.Web.UI.WebControls.Button btCancelAll;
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
		/// <summary>
		/// Holds the opener's field map as semicolon-separated "columnId:clientElementId" pairs.
		/// The script put in l2 copies it from the opener's lblIDs element, and both FillControl
		/// and btDetail_Click split it.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfIDs;
		/// <summary>
		/// Index of the clicked grid item, written by each row's client onclick before btDetail is
		/// clicked. btSelect writes "0", which picks the first row of the current page.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfDetail;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.Literal title;
		protected HfValue HfValue1;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.WebControls.Button btDetail, btRefresh, btResetFilters;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.WebControls.Button btSelect;
		protected System.Web.UI.WebControls.Literal l2;

		/// <summary>
		/// Opened in OnInit and used for the whole request, including view state load and save.
		/// Unload closes it, or btDetail_Click closes it before a redirect; Unload checks
		/// IsDisposed so it is not closed twice.
		/// </summary>
		private DbConnection conn;
		
		/// <summary>
		/// View state is read under the key "VSD" through conn. This works because OnInit, which
		/// opens conn, runs before view state is loaded.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.C.ViewState.Load("VSD", conn);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.C.ViewState.Save("VSD", viewState, conn);
		}

		DravaTor.C.User user;
		DataTable GridColumns;
		/// <summary>
		/// resetFilters is set by the reset handlers just before FillControl and tells the filter
		/// dropdowns to clear. firstCall is passed to ddl_InitResizing and becomes false after the
		/// first FillControl in a request.
		/// </summary>
		private bool activatesearch = true, resetFilters = false, firstCall = true;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// && binds tighter than ||, so the page closes when there are no picker columns, or
			// when there is exactly one and its columnid is 1.
			if (GridColumns.Rows.Count == 0 || GridColumns.Rows.Count == 1 && (int) GridColumns.Rows[0]["columnid"] == 1)
			{
				DravaTor.C.Client.Close(Response, Request.Url.ToString());
				return;
			}

			// Only the first request fills the grid here. On postbacks the event handlers call
			// FillControl, so it is not run twice.
			if (!this.Page.IsPostBack)
			{
				DravaTor.C.Client.Busy_OnLoad(conn.ClientEvents, div);
				
				FillControl();
				conn.ClientEvents.Register(l);

				// With a detail id in the query string, UpdateOpener is called with "btUpdate",
				// and a script re-focuses this window every 1000 ms.
				if (Request.QueryString["detail"] != null)
				{
					DravaTor.C.Picker.UpdateOpener(this.Page, "btUpdate");
					this.Page.RegisterClientScriptBlock("Focus", Client.JavaScript("setInterval('window.focus();', 1000);"));
				}
			}

			// Sets title.Text to "Picker" inside the argument, and uses the same string for the
			// heading literal.
			lTitle.Text = C.ViewFields.Title.Html(title.Text = "Picker", "white", user);

			DravaTor.C.Client.SetupBusy(this.Page);

			DomLib.Setup(this.Page);
		}

		/// <summary>
		/// Returns a new DataGrid_Control over the page ViewState, the grid and the user each time
		/// it is called. Any state it keeps therefore lives in ViewState, not in the wrapper.
		/// </summary>
		private C.DataGrid_Control Settings()
		{
			return new C.DataGrid_Control(this.ViewState, dg, user);
		}

		/// <summary> Gets or sets the system condition. </summary>
		private string SystemCondition
		{
			// Base WHERE text from the query builder. It is stored in ViewState so that postbacks
			// reuse the condition computed from the opener's values without recomputing it.
			get { return Parser.ToString(ViewState["sc"]); }
			set { ViewState["sc"] = value; }
		}

		/// <summary> Gets or sets a db query text. </summary>
		public string Query
		{
			// Kept encoded in an attribute of the h4 element, not in ViewState, so the final query
			// text is rendered with the page.
			get { return HfValue.Decode(h4.Attributes["query"]); }
			set { h4.Attributes["query"] = HfValue.Encode(value); }
		}

		public int vf
		{
			get { return Parser.ToInt32(ViewState["vf"]); }
			set { this.ViewState["vf"] = value.ToString(); }
		}

		/// <summary> Gets or sets the sort column. </summary>
		public int SortColumn
		{
			// Like the properties around it, the value is written as a string and read back
			// through Parser, so ViewState holds only strings.
			get { return Parser.ToInt32(ViewState["sci"]); }
			set { ViewState["sci"] = value.ToString(); }
		}

		/// <summary> Gets or sets the sort direction. </summary>
		public string SortDirection
		{
			get { return Parser.ToString(ViewState["sdir"]); }
			set { ViewState["sdir"] = value; }
		}

		/// <summary> Gets or sets the title column. </summary>
		public int TitleColumn
		{
			get { return Parser.ToInt32(ViewState["tci"]); }
			set { ViewState["tci"] = value.ToString(); }
		}

		/// <summary> Gets or sets the show filters flag. </summary>
		public bool ShowFilters
		{
			get { return Parser.ToBool(ViewState["sf"]); }
			set { ViewState["sf"] = value.ToString(); }
		}

		/// <summary> Gets or sets the use filter at once flag. </summary>
		public bool UseFilterAtOnce
		{
			get { return Parser.ToBool(ViewState["ufao"]); }
			set { ViewState["ufao"] = value.ToString(); }
		}

		/// <summary> Gets or sets the show grid flag. </summary>
		public bool ShowGrid
		{
			get { return Parser.ToBool(ViewState["sg"]); }
			set { ViewState["sg"] = value.ToString(); }
		}

		/// <summary> Gets or sets the show details flag. </summary>
		public bool ShowDetails
		{
			get { return Parser.ToBool(ViewState["sd"]); }
			set { ViewState["sd"] = value.ToString(); }
		}

		/// <summary> Gets or sets the show tool tip flag. </summary>
		public bool ShowToolTip
		{
			get { return Parser.ToBool(ViewState["st"]); }
			set { ViewState["st"] = value.ToString(); }
		}

		/// <summary> Gets or sets the show upper toolbar flag. </summary>
		public bool ShowUpperToolbar
		{
			get { return Parser.ToBool(ViewState["sut"]); }
			set { ViewState["sut"] = value.ToString(); }
		}

		/// <summary> Gets or sets the show footer flag. </summary>
		public bool ShowFooter
		{
			get { return Parser.ToBool(ViewState["sfo"]); }
			set { ViewState["sfo"] = value.ToString(); }
		}

		/// <summary> Gets or sets the show data source flag. </summary>
		public bool ShowDataSource
		{
			get { return Parser.ToBool(ViewState["sds"]); }
			set { ViewState["sds"] = value.ToString(); }
		}

		/// <summary> Gets or sets the flag indicating whether the grid contains no data. </summary>
		public bool NoData
		{
			get { return Parser.ToBool(ViewState["nd"]); }
			set { ViewState["nd"] = value.ToString(); }
		}

		/// <summary> Gets or sets the last detail ID. </summary>
		public int LastDetail_ID
		{
			get { return Parser.ToInt32(ViewState["ld"]); }
			set { ViewState["ld"] = value.ToString(); }
		}

		/// <summary> Gets or sets the last detail ID2. </summary>
		public int LastDetail_ID2
		{
			get { return Parser.ToInt32(ViewState["ld2"]); }
			set { ViewState["ld2"] = value.ToString(); }
		}

		/// <summary> Gets or sets the last detail form ID. </summary>
		public int LastDetail_Form
		{
			get { return Parser.ToInt32(ViewState["ldf"]); }
			set { ViewState["ldf"] = value.ToString(); }
		}

		/// <summary> Gets or sets the last detail form ID2. </summary>
		public int LastDetail_Form2
		{
			get { return Parser.ToInt32(ViewState["ldf2"]); }
			set { ViewState["ldf2"] = value.ToString(); }
		}

		/// <summary> Gets or sets the left padding. </summary>
		public int LeftPadding
		{
			get { return Parser.ToInt32(ViewState["lp"]); }
			set { ViewState["lp"] = value.ToString(); }
		}

		/// <summary> Fills the control with grid and details. </summary>
		public void FillControl()
		{
			// Settings
			C.DataGrid_Control dg_Control = Settings();

			// Architecture
			ColumnInfo form_ci = new ColumnInfo(DravaTor.C.Picker.ID, true, conn);
			// The saver is loaded for the picker's form using id3 from the query string. When
			// nID(0) is 0, pid3 is set as its "pid" value so that conditions can refer to the
			// parent.
			DataSaverSynchro dataSaver = new DataSaverSynchro(form_ci.Form, Parser.ToInt32(Request.QueryString["id3"]), user, conn);
			if (dataSaver.nID(0) == 0)
			{
				dataSaver.Set("pid", Parser.ToInt32(Request.QueryString["pid3"]));
			}
			// Its QueryBuilder supplies the conditions, sort order, colour column and queries used
			// for the rest of this method.
			Assignments asg = new Assignments(form_ci.ID, dataSaver, user, conn);

			// Apriori showing
			bool dependsOnForm = false;

			// A condition makes the picker depend on the context form in two cases. One is when
			// its compare column belongs to the same form as the picker. The other is when its
			// value text contains "#column#" for any column of dataSaver.newdata, compared
			// case-insensitively. For example, the value "x > #Price#" with a column named price
			// matches.
			if (asg.QueryBuilder.Conditions != null)
				foreach (DataRow info in asg.QueryBuilder.Conditions)
				{
					ColumnInfo ci2 = new ColumnInfo(Parser.ToInt32(info["comparecolumn"]), false, conn);
					if (ci2.ID != 0 && ci2.FormInfo.ID == form_ci.FormInfo.ID) 
					{
						dependsOnForm = true;
						break;
					}
					foreach (DataColumn c in dataSaver.newdata.Columns)
					{
						if (info["value"].ToString().ToLower().IndexOf("#" + c.ColumnName.ToLower() + "#") != -1) 
						{
							dependsOnForm = true;
							break;
						}
					}
					// The break inside the column loop only leaves that loop, so the outer loop
					// has to be left here as well.
					if (dependsOnForm) break;
				}
			
			bool waitForPostBack = false;

			// Conditions depending on the context form
			if (dependsOnForm)
			{
				// On the first request the opener's values are not known yet. A HfValue1 postback
				// is requested instead, no query runs (see waitForPostBack at the query), and the
				// grid is hidden. That postback reaches Button_Click and then the else branch.
				if (!this.Page.IsPostBack)
				{
					HfValue1.PickerPostBack();
					waitForPostBack = true;
				}
				else
				{
					// Shows again the parts that were hidden while waiting for this postback.
					PickerTable.Visible = l.Visible = true;

					// Necessary checks
					string[] IDs = hfIDs.Value.Split(';');
					// Values are separated by the character with code 8 and are paired by position
					// with the entries of hfIDs. Differing counts stop the method with an error
					// before any query runs.
					string[] values = HfValue1.Value.Split(Convert.ToChar(8));

					if (IDs.Length != values.Length) 
					{
						ShowError(user.Dictionary[721]);
						return;
					}

					// Updates
					for (int i = 0; i < IDs.Length; i++)
					{
						// Each entry looks like "columnId:elementId", and only the part before the
						// colon is used here. Columns that do not resolve (ID 0) are skipped.
						ColumnInfo ci = new ColumnInfo(Parser.ToInt32(IDs[i].Split(':')[0]), false, conn);
						if (ci.ID != 0)
						{
							try
							{
								// Each value is converted by the column's DbType. An empty string
								// becomes DBNull for Integer, Double and Date, and any conversion
								// exception also stores DBNull. DbTypes not listed are left unset.
								switch(ci.DbType)
								{
									case "String":
										dataSaver.Set(ci.DbName, values[i]);
										break;
									case "Integer":
										if (values[i] == "") dataSaver.Set(ci.DbName, DBNull.Value);
										else dataSaver.Set(ci.DbName, Parser.ToInt32(values[i]));
										break;
									case "Double":
										if (values[i] == "") dataSaver.Set(ci.DbName, DBNull.Value);
										else dataSaver.Set(ci.DbName, Parser.ToDouble(values[i]));
										break;
									case "Date":
										if (values[i] == "") dataSaver.Set(ci.DbName, DBNull.Value);
										else dataSaver.Set(ci.DbName, Parser.ToDateTime2(values[i]));
										break;
								}
							}
							catch
							{
								dataSaver.Set(ci.DbName, DBNull.Value);
							}
						}
					}

					// The condition is rebuilt from the values just set, then kept in
					// SystemCondition for later postbacks.
					asg.QueryBuilder.UpdateCondition();
					SystemCondition = asg.QueryBuilder.DbCondition.ToString();
				}
			}

			int val;

			// Postback
			if (!this.Page.IsPostBack)
			{
				dg.PageSize = C.DataGrid_Control.ParsePageSize(form_ci.PickerRpp);

				// Init grid
				SortColumn = asg.QueryBuilder.SortColumnInfo.ID;
				SortDirection = asg.QueryBuilder.SortDirection;
				// When the picker depends on the form, the condition stays empty here and is
				// filled in by the postback branch above.
				SystemCondition = (dependsOnForm ? "" : asg.QueryBuilder.DbCondition.ToString());
				ShowFilters = true;
				
				DravaTor.C.Client.InitMenuTable(MenuTable, PickerTable, true, conn);
				hlNew.Visible = form_ci.PickerNewRecord;
				if (hlNew.Visible)
				{
					hlNew.ToolTip = user.Dictionary[623];
					// Builds a link to a new record in the picker's form, passing picker, id3 and
					// pid3, plus the current search box text URL-encoded in the browser.
					hlNew.Attributes["onclick"] = "return jsWait('Form.aspx?form=" + asg.QueryBuilder.FormInfo.ID + "&picker=" + UrlParam("picker") 
						+ "&id3=" + UrlParam("id3") + "&pid3=" + UrlParam("pid3")
						+ "&search=' + urlEncode(" + DravaTor.C.Client.ID(tbSearch) + ".value), '" + Client.Text(user.Dictionary[734]) + "');";
				}
				ibResetFilters.ToolTip = user.Dictionary[791];
				ibRefresh.ToolTip = user.Dictionary[773];
				C.DataGrid_Control.SetupSearch(tbSearch, lSearch, btSearch, btCancelSearch, btCancelAll, user);
				if (Request.QueryString["search"] != null) tbSearch.Text = Request.QueryString["search"];

				// Picker
				C.QueryBuilder.FillRpp(rpp, dg.PageSize);

				// Javascripts
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				Client.JavaScript1(sb);

                // Defines a client function named after the grid's client ID, "<id>_Go(id, e)". It
                // opens Form.aspx for record id with the same query parameters and the current
                // search text. The row anchors call it.
                sb.Append("function "); sb.Append(dg.ClientID); sb.Append("_Go(id, e) { cancelBubble2(e); var url = 'Form.aspx?form=");
				sb.Append(asg.QueryBuilder.FormInfo.ID);
				sb.Append("&id=' + id + '&picker="); sb.Append(UrlParam("picker"));
				sb.Append("&id3="); sb.Append(UrlParam("id3"));
                sb.Append("&pid3="); sb.Append(UrlParam("pid3"));
				sb.Append("&search=' + urlEncode("); sb.Append(DravaTor.C.Client.ID(tbSearch));
				sb.Append(".value); return jsWait(url, '"); sb.Append(Client.Text(user.Dictionary[734])); sb.Append("'); }");

				DravaTor.C.Client.Busy(sb, div, im);					
				DravaTor.C.Client.Images(sb, true, false, null, false, user);
				Client.Try1(sb);sb.Append("dg_ShowGrid("); sb.Append(DravaTor.C.Client.ID(dg)); sb.Append(", '"); sb.Append("#e6e6e6"); sb.Append("');"); Client.Try2(sb);
				Client.JavaScript2(sb);
				l.Text = sb.ToString();
				// Copies the opener's lblIDs content into hfIDs in the browser, so the field map
				// is posted back with every later request.
				l2.Text = Client.JavaScript("var ids = opener.document.getElementById('lblIDs').innerHTML; " + DravaTor.C.Client.ID(hfIDs) + ".value = ids;");

				imfp.ToolTip = user.Dictionary[357];
				impp.ToolTip = user.Dictionary[747];
				imnp.ToolTip = user.Dictionary[645];
				imlp.ToolTip = user.Dictionary[507];
				
				// val is subtracted from the body width in the scroll and load scripts below.
				// After binding, val is reused for the row offset that DataBind returns.
				val = 10;

				// Table3
				sb = new System.Text.StringBuilder();
				// On scroll, if Table3 is not already moving and DIF is negative, a timeout is
				// scheduled: 0 ms the first time, 1000 ms after a move has happened. It shifts
				// imfp by scrollLeft2 and sets the widths of MenuTable and Table3 to
				// min(scrollLeft2 + clientWidth - 10, Table1.offsetWidth - 2). For example, with
				// scroll 200, client width 800 and Table1 at 1500, the width is 990.
				sb.Append("var t = "); sb.Append(DravaTor.C.Client.ID(Table3)); sb.Append("; if (t.Moving == null && t.DIF < 0) { t.Moving = true; var n = 0; if (t.Moved) n = 1000; setTimeout('");
				Client.Try1(sb);
				sb.Append(DravaTor.C.Client.ID(imfp, true)); 
				sb.Append(".style.marginLeft = scrollLeft2() + \"px\"; var t = ");
				sb.Append(DravaTor.C.Client.ID(Table3, true)); 
				sb.Append("; "); sb.Append(DravaTor.C.Client.ID(MenuTable, true)); sb.Append(".width = t.width = Math.min(scrollLeft2() + document.body.clientWidth - ");
				sb.Append(val);
				sb.Append(", "); sb.Append(DravaTor.C.Client.ID(Table1, true));
				sb.Append(".offsetWidth - 2); t.Moving = null; t.Moved = true;");
				Client.Try2(sb);
				sb.Append("', n); }");
				conn.ClientEvents.OnScroll.Append(sb);

				Client.Try1(conn.ClientEvents.OnLoad);
				conn.ClientEvents.OnLoad.Append(Client.Focus(tbSearch));
				conn.ClientEvents.OnLoad.Append(DravaTor.C.Client.Resize(PickerTable, false));
				// On load, DIF is set to clientWidth - 10 - Table3.offsetWidth, so it is negative
				// only when the table is wider than the window. The scroll script then runs once.
				conn.ClientEvents.OnLoad.Append("var t = "); conn.ClientEvents.OnLoad.Append(DravaTor.C.Client.ID(Table3)); conn.ClientEvents.OnLoad.Append("; t.DIF = document.body.clientWidth - "); conn.ClientEvents.OnLoad.Append(val);
				conn.ClientEvents.OnLoad.Append(" - t.offsetWidth; "); conn.ClientEvents.OnLoad.Append(sb);
				Client.Try2(conn.ClientEvents.OnLoad);
			}

			// Grid processing
			if (asg.QueryBuilder.ID != 0) asg.QueryBuilder.Include(asg.QueryBuilder.ColorColumnInfo);
			asg.QueryBuilder.IncludeIds();
			foreach (DataRow info in GridColumns.Rows) asg.QueryBuilder.Include(info);
			string sc = SystemCondition;
			
			// filters
			bool useFilters = ShowFilters, active = false, searchactive = false;

			// Details condition
			if (Request.QueryString["detail"] != null) sc = sc + " AND " + asg.QueryBuilder.FormInfo.DbName + ".id = " + Parser.ToInt32(Request.QueryString["detail"]);

			// Grid column j+1 matches GridColumns row j, because grid column 0 is not a data
			// column. OnInit leaves exactly GridColumns.Rows.Count + 1 columns.
			FilterAnalyzer fa = new FilterAnalyzer(asg.QueryBuilder, Data.ArrayList(GridColumns), user, conn);
			fa.AllowAjax = !(DomLib.IsOperaMini);
			
			// Columns
			for (int j = 0; j < fa.Count; j ++)
			{
				DataRow info = GridColumns.Rows[j];
				// On postback, the state of each column's checkbox and filter dropdown is read
				// back into the analyzer. resetFilters makes the dropdowns clear.
				if(this.Page.IsPostBack)
				{
					// ShowColumn
					HtmlInputCheckBox d = C.DataGrid_Control.FindCheckBox(j + 1, dg);
					fa.Update(info, d);
					// Filters
					if (fa.ShowFilter(info))
					{
						DropDownList ddl = C.DataGrid_Control.FindDropDownList(j + 1, dg);
						fa.Update(info, ddl, resetFilters);
					}
				}
				// active records that at least one filter is shown. searchactive records that at
				// least one filter has a value, and only those filters add conditions.
				if (useFilters && fa.ShowFilter(info))
				{
					active = true;
					if (fa.Eval(info) != "")
					{
						searchactive = true;
						asg.QueryBuilder.IncludeFilterCondition(info);
					}
				}
			}
			if (!active) useFilters = false;
			ibResetFilters.Visible = useFilters;

			// Search
			SearchAnalyzer se = new SearchAnalyzer();
			// Trims the search box in place. The cancel button shows only when text remains, and
			// that same flag decides whether search conditions are built.
			btCancelSearch.Visible = (tbSearch.Text = tbSearch.Text.Trim()) != "";
			if (btCancelSearch.Visible)
			{
				foreach (DataRow info in GridColumns.Rows)
				{
					if (fa.Search(info)) se.Include(info);
				}
				se.Eval(tbSearch.Text, asg.QueryBuilder, user);
			}
			// Offered only when both a search text and an active filter exist.
			btCancelAll.Visible = btCancelSearch.Visible && searchactive;
			
			// Tables
			DravaTor.C.Controls.SetDisplay(this.Table1.Rows[1].Style, btCancelSearch.Visible || activatesearch);

			// Order by
			ColumnInfo sortColumnInfo = new ColumnInfo(SortColumn, true, conn);

			DataTable table;
			try
			{
				// While waiting for the opener's values, an empty table stands in for the query
				// result and the query time shows as zero. A failing query shows its message and
				// ends FillControl early.
				table = waitForPostBack ? new DataTable() : Data.Get_Infinite(asg.QueryBuilder.GetQuery(0, false, sc, sortColumnInfo, SortDirection), conn);
				h4.Attributes["queryTime"] = user.FormatTimeSpan(waitForPostBack ? TimeSpan.Zero : conn.LastQueryDuration);
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
				return;
			}

			if (asg.QueryBuilder.Distinct) DataSaverSynchro.DistinctEntries(table);
			// The search is evaluated a second time against the loaded table. This produces both a
			// database condition and a view condition.
			if (btCancelSearch.Visible) se.Eval2(tbSearch.Text, table, asg.QueryBuilder, sc, sortColumnInfo, SortDirection, user, conn);
			// The user condition and the search condition are appended to the system condition.
			// The result is saved as the final condition and used to build Query.
			sc += asg.QueryBuilder.DbUserCondition.ToString() + se.DbCondition;
			this.Query = asg.QueryBuilder.GetQuery(0, true, dg_Control.FinalDbCondition = sc, sortColumnInfo, SortDirection);
			string vc = asg.QueryBuilder.ViewUserCondition.ToString() + se.ViewCondition;
			// vc filters the loaded rows in memory through the DataView, not in SQL.
			DataView dv = asg.QueryBuilder.DataView(table, vc, sortColumnInfo, null, SortDirection);

			// Main DataGrid
			val = dg_Control.DataBind(dv);


			// Hiding is skipped when there is only one picker column, so the grid always keeps at
			// least one visible data column.
			if (GridColumns.Rows.Count > 1)
				for (int i = 0; i < GridColumns.Rows.Count; i ++)
					if (Parser.ToBool(GridColumns.Rows[i]["hide"]))
						dg.Columns[i + 1].Visible = false;

			for (int i = 0; i < dg.Items.Count; i ++)
			{
				int ID = Parser.ToInt32(dv[val + i]["id"]);

				// The colour value drives the row style. "B" only bolds the row, and "N" changes
				// nothing. Any other value is drawn as a colour swatch, and a leading "B" is
				// removed first and bolds the row. For example, "Bred" bolds the row and paints it
				// "red". With ColorText, the cell text takes the colour too.
				if (asg.QueryBuilder.ColorColumnInfo.ID != 0)
				{
					string color = dv[val + i][asg.QueryBuilder.ColorColumnInfo.Alias].ToString();
					if (color == "B")
					{
						for (int j = 0; j < fa.Count; j++) dg.Items[i].Cells[j + 1].Style["font-weight"] = "bold";
					}
					else if (color != "N")
					{
						if (color.StartsWith("B")) 
						{
							color = color.Substring(1);
							for (int j = 0; j < fa.Count; j++) dg.Items[i].Cells[j + 1].Style["font-weight"] = "bold";
						}
						Literal div = (Literal)(dg.Items[i].FindControl("div"));
						div.Text = "<td class=gfc2><div class=gd style=\"background-color:" + (color = Parser.ToString(Parser.ToColor(color))) + "\">&nbsp;</div></td>";
						if (asg.QueryBuilder.ColorText)
						{
							for (int j = 0; j < fa.Count; j++) dg.Items[i].Cells[j + 1].Style["color"] = color;
						}
					}
				}

				HtmlAnchor a = (HtmlAnchor)(dg.Items[i].FindControl("a"));
				// The edit link appears only when the form allows editing records from the picker,
				// and it calls the _Go function defined earlier.
				a.Visible = form_ci.PickerEditRecords;
				if (a.Visible)
				{
					a.Title = string.Format(user.Dictionary[1074], ID);
					a.Attributes["onclick"] = "return " + dg.ClientID + "_Go(" + ID + ", event);";
				}
				for (int j = 0; j < fa.Count; j ++)
				{
					dg.Items[i].Cells[j + 1].Text = Parser2.FormatValue(dv[val + i], GridColumns.Rows[j], true, true, false, false, user, conn);
					if (GridColumns.Rows[j]["dbname_"].ToString() != "")
					{
						// Only for columns mapped to an opener field: non-empty File and Image
						// cells are prefixed with their dictionary label. "<span id=0></span>"
						// marks an empty value.
						if (GridColumns.Rows[j]["type"].ToString() == "File" && dg.Items[i].Cells[j + 1].Text != "<span id=0></span>") dg.Items[i].Cells[j + 1].Text = user.Join(": ", user.Dictionary[345], dg.Items[i].Cells[j + 1].Text); 
						else if (GridColumns.Rows[j]["type"].ToString() == "Image" && dg.Items[i].Cells[j + 1].Text != "<span id=0></span>") dg.Items[i].Cells[j + 1].Text = user.Join(": ", user.Dictionary[438], dg.Items[i].Cells[j + 1].Text); 
					}
				}

				// Mouse Events
				dg.Items[i].Attributes["onclick"] = DravaTor.C.Client.ID(hfDetail) + ".value = '" + i + "'; " + DravaTor.C.Client.ClickButton(btDetail);
				dg.Items[i].Attributes["onmouseover"] = "prov(this, " + (form_ci.PickerEditRecords ? 1 : 0) + ");";
				dg.Items[i].Attributes["onmouseout"] = "prou(this, " + (form_ci.PickerEditRecords ? 1 : 0) + ");";
				dg.Items[i].Style["cursor"] = DomLib.Hand;
			}

			// Labels
			h4.InnerHtml = Html.InNobr(vc == "" ? string.Format(user.Dictionary[964], user.Translate(form_ci.Name)) : SearchAnalyzer.Title(string.Format(user.Dictionary[964], user.Translate(form_ci.Name)), dv.Count, user));
			// Shows the filtered and total row counts, for example "15 / 120".
			lCount.Text = user.Join(" / ", dv.Count, dv.Table.Rows.Count);
			// A grid with no pages is shown as page 1 of 1.
			lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", dg.CurrentPageIndex + 1, (dg.PageCount == 0) ? 1 : dg.PageCount));

			dg.Columns[0].ItemStyle.Width = Unit.Pixel(0);

			// Paging buttons
			imfp.Enabled = impp.Enabled = !(dg.CurrentPageIndex == 0);
			// imnp has no bound check of its own and relies on being disabled on the last page.
			imlp.Enabled = imnp.Enabled = !((dg.PageCount == 0) || (dg.CurrentPageIndex == dg.PageCount - 1));

			// Tables
			bool activate = Request.QueryString["detail"] != null;
			// The message row shows when the grid is empty, in detail mode, or when filters are
			// active.
			Table1.Rows[3].Visible = dg.Items.Count == 0 || activate || searchactive;
			
			if (activate)
			{
				// Detail mode offers a link that reopens the picker without the detail parameter.
				// Otherwise, a reset-filters link appears only when filters are active.
				lNoEntry.Text = (dg.Items.Count == 0 ? Html.InNobr(user.Dictionary[661]) + "<br>" : "") + "<a href=\"Picker.aspx?picker=" 
					+ UrlParam("picker") + "&id3=" + UrlParam("id3") + "&pid3=" + UrlParam("pid3") + "\" class=lf>" + user.Join("", user.Dictionary[791], "...") + "</a>";
			}
			else
				lNoEntry.Text = (dg.Items.Count == 0 ? Html.InNobr(user.Dictionary[661]) : "") + (!searchactive ? "" :
					(dg.Items.Count == 0 ? "<br>" : "") + "<a href=\"javascript:\" class=\"lf\" onclick=\"" + DravaTor.C.Client.ClickButton(btResetFilters) + " return false;\"><img src=\"Images/DataGrid/ResetFilters.gif\" width=\"22\" height=\"19\" border=\"0\" align=\"absmiddle\" style=\"margin-right:2px\">"
					+ user.Join("", user.Dictionary[791], "...") + "</a>");

			// Table2
			dg_Control.SetupHeader(Table1, dv, sc, vc, sortColumnInfo, SortDirection, hlSearch, PickerTable, tbSearch, btSearch, activatesearch, useFilters, true, true, fa, null);

			//  Buttons
			btSelect.Visible = tbSearch.Text.Length != 0 && dg.Items.Count != 0;
			if (!this.Page.IsPostBack)
			{
				btSelect.Text = user.Dictionary[1171];
				btSelect.Attributes["onclick"] = DravaTor.C.Client.ID(hfDetail) + ".value = '0'; " + DravaTor.C.Client.ClickButton(btDetail) + " return false;";
			}

			// Resize policy
			DravaTor.C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);
			for (int i = 0; i < GridColumns.Rows.Count; i++)
			{
				DropDownList ddl = C.DataGrid_Control.FindDropDownList(i + 1, dg);
				// Each visible, non-empty filter dropdown gets client handlers. The ajax
				// double-click is omitted for CheckBox columns. Its current value is kept in
				// Session under "Picker<formId>_f_<index>", and a change also clicks btRefresh.
				if (ddl.Visible && ddl.Items.Count != 0)
				{
					if (GridColumns.Rows[i]["type"].ToString() != "CheckBox")
					{
						ddl.Attributes["ondblclick"] = "ddl_InitAjax(this, 0, " + asg.QueryBuilder.ID + ", " + form_ci.ID + ", -1, " + i + ", 'Picker', '" + dg.ClientID + "', '" + Client.Text(user.Dictionary[734])  + "');";
					}
					ddl.Attributes["onchange"] = "if (ddl_Change(this, 0, " + asg.QueryBuilder.ID + ", " + form_ci.ID + ", -1, " + i + ", 'Picker', '" + dg.ClientID + "', '" + Client.Text(user.Dictionary[734])  + "')) return false;";
					Session["Picker" + form_ci.ID + "_f_" + i] = fa.Value(GridColumns.Rows[i]);
					DravaTor.C.Controls.ddl_InitResizing(ddl, conn.ClientEvents, firstCall);
					ddl.Attributes["onchange"] = ddl.Attributes["onchange"] + DravaTor.C.Client.ddl_ClickButton(btRefresh);
				}
			}

			if (!this.Page.IsPostBack)
			{
				// Setup quick filter update
				System.Text.StringBuilder names = new System.Text.StringBuilder();
				System.Text.StringBuilder ids = new System.Text.StringBuilder();
				for (int i = 0; i < GridColumns.Rows.Count; i ++)
				{
					if (GridColumns.Rows[i]["dbname_"].ToString() != "")
					{
						DropDownList ddl = C.DataGrid_Control.FindDropDownList(i + 1, dg);
						if (ddl.Items.Count != 0)
						{
							if (names.Length != 0) { names.Append(", "); ids.Append(", "); }
							names.Append("'" + GridColumns.Rows[i]["dbname_"].ToString() + "'");
							ids.Append("'" + ddl.ClientID + "'");
						}
					}
				}
			}

			// Postback
			if (waitForPostBack)
			{
				// Keeps the grid and scripts hidden until the postback that carries the opener's
				// values arrives.
				PickerTable.Visible = l.Visible = false;
			}

			dataSaver.Dispose();
			dataSaver = null;
			asg.Dispose();
			asg = null;
			se.Dispose();
			se = null;
			dv.Dispose();
			dv = null;
			table.Dispose();
			table = null;

			// Later calls in the same request pass false to ddl_InitResizing.
			firstCall = false;
		}

		private string UrlParam(string name)
		{
			// A missing parameter becomes "". Apostrophes are encoded as %27 because the result is
			// placed inside single-quoted script strings. For example, "O'Neil" becomes
			// "O%27Neil".
			return HttpUtility.UrlEncode(Request.QueryString[name] ?? "").Replace("'", "%27");
		}

		void ShowError(string message)
		{
			// Hides the new-record link, menu row 1 and table rows 1, 2 and 4, resets the heading
			// and counts to zero, and shows the message in row 3.
			hlNew.Visible = MenuTable.Rows[1].Visible = false;
			DravaTor.C.Client.DeactivateMenuTable(MenuTable);

			DravaTor.C.Controls.SetDisplay(this.Table1.Rows[1].Style, false);
			DravaTor.C.Controls.SetDisplay(this.Table1.Rows[2].Style, false);
			DravaTor.C.Controls.SetDisplay(this.Table1.Rows[4].Style, false);

			h4.InnerHtml = Html.InNobr("Picker");
			lCount.Text = user.Join(" / ", 0, 0);

			lNoEntry.Text = DravaTor.C.Client.ErrorLabel(message, "");
			Table1.Rows[3].Visible = true;
		}

		private void Picker_PreRender(object sender, System.EventArgs e)
		{
			// Writes the time elapsed since t0 into the page as an HTML comment.
			this.Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(System.DateTime.Now - t0) + " -->");
		}

		private void Picker_Unload(object sender, System.EventArgs e)
		{
			// Releases the column table loaded in OnInit.
			if (GridColumns != null) 
			{
				GridColumns.Dispose();
				GridColumns = null;
			}
			
			// btDetail_Click may already have disposed the connection before redirecting, so it is
			// closed only if it is still open.
			if (!conn.IsDisposed)
			{
				conn.Log("OK\r\n\r\n\r\n", System.DateTime.Now - t0, -1);
				conn.Close();
				conn.Dispose();
			}
		}

		private System.DateTime t0;

		/// <summary>
		/// The order matters. Handlers are wired first, then the connection is opened, because view
		/// state loading and Page_Load both use conn, user and GridColumns.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			t0 = System.DateTime.Now;
			
			conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			user = DravaTor.C.User.Current;
			conn.Register(null, null, this.Page, null, user);
			conn.EnableLogging = true;

			GridColumns = DravaTor.C.ColumnInfo.PickerColumns(DravaTor.C.Picker.ID, user, conn);
			while (dg.Columns.Count > GridColumns.Rows.Count + 1) dg.Columns.RemoveAt(GridColumns.Rows.Count + 1);
			this.PreRender += new System.EventHandler(this.Picker_PreRender);
            this.Unload += new System.EventHandler(this.Picker_Unload);
			
			// Receives the postback requested by HfValue1.PickerPostBack when conditions depend on
			// the opener's values.
			this.HfValue1.Button.Click += new System.EventHandler(this.Button_Click);
		}

		private void InitializeComponent()
		{    
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			this.btResetFilters.Click += new System.EventHandler(this.btResetFilters_Click);
			this.btDetail.Click += new System.EventHandler(this.btDetail_Click);
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.ibResetFilters.Click += new System.Web.UI.ImageClickEventHandler(this.ibResetFilters_Click);
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
			this.btCancelAll.Click += new System.EventHandler(this.btCancelAll_Click);
			this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.rpp.SelectedIndexChanged += new System.EventHandler(this.rpp_SelectedIndexChanged);
			this.imfp.Click += new System.Web.UI.ImageClickEventHandler(this.imfp_Click);
			this.impp.Click += new System.Web.UI.ImageClickEventHandler(this.impp_Click);
			this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
			this.imlp.Click += new System.Web.UI.ImageClickEventHandler(this.imlp_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#region Handlers
		private void Button_Click(object sender, System.EventArgs e)
		{
			FillControl();
		}

		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			FillControl();
		}

		private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			FillControl();
		}

		private void btResetFilters_Click(object sender, System.EventArgs e)
		{
			// Returns to the first page and sets resetFilters, which FillControl passes to each
			// filter dropdown.
			dg.CurrentPageIndex = 0;
			resetFilters = true;
			FillControl();
		}

		private void ibResetFilters_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// The EventArgs are not used, so null is passed.
			btResetFilters_Click(sender, null);
		}

		private void btSearch_Click(object sender, System.EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			FillControl();
		}

		private void btCancelSearch_Click(object sender, System.EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			tbSearch.Text = "";
			FillControl();
		}

		private void btCancelAll_Click(object sender, System.EventArgs e)
		{
			dg.CurrentPageIndex = 0;
			tbSearch.Text = "";
			resetFilters = true;
			FillControl();
		}

		private void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// Only the sort command is handled. SwapSort works on a fresh DataGrid_Control over
			// the page ViewState, and then the grid is rebuilt.
			if (e.CommandName == "sort")
			{
				Settings().SwapSort(e);
				FillControl();
			}
		}

		private void rpp_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The new page size takes effect when FillControl binds the grid again.
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			FillControl();
		}

		private void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;
			FillControl();
		}

		private void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if(dg.CurrentPageIndex > 0) dg.CurrentPageIndex--;
			FillControl();
		}

		private void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex++;
			FillControl();
		}

		private void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Uses the PageCount from the previous bind.
			dg.CurrentPageIndex = dg.PageCount - 1;
			FillControl();
		}
		#endregion

		/// <summary>
		///		Handles the btDetail Click event.
		///		Updates context form according to choices made in the picker.
		/// </summary>
		private void btDetail_Click(object sender, System.EventArgs e)
		{
			int index = Parser.ToInt32(hfDetail.Value);
			// An index outside the current items means no valid row was chosen. The connection is
			// closed and the page redirects to itself with the full query string.
			if (index < 0 || index > dg.Items.Count - 1)
			{
				conn.Log("OK\r\n\r\n\r\n", System.DateTime.Now - t0, -1);
				conn.Close();
				conn.Dispose();

				Response.Redirect(System.Config.Page_FullQueryString);
			}
			string[] pairs = hfIDs.Value.Split(';');

			bool attachmentupdate = false;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			System.Text.StringBuilder fireevents = new System.Text.StringBuilder();

			// For each picker column mapped to an opener field (non-empty dbname_), the target
			// element id is found by matching a column's DbName in hfIDs. If nothing matches, it
			// stays "".
			for (int i = 0; i < GridColumns.Rows.Count; i ++)
			{
				DataRow info = GridColumns.Rows[i];
				if(info["dbname_"].ToString() != "")
				{
					string val = "";
					foreach (string pair in pairs)
					{
						string[] pi = pair.Split(':');
						ColumnInfo ci = new ColumnInfo(Parser.ToInt32(pi[0]), false, conn);
						if (ci.ID != 0 && ci.DbName == info["dbname_"].ToString())
						{
							val = Client.Text(pi[1]);
							break;
						}
					}	
					string r = DravaTor.C.Picker.DecodeValue(dg.Items[index].Cells[i + 1].Text, info["type"].ToString(), info["validation"].ToString(), info["symbol"].ToString(), Parser.ToBool(info["dayprefix"]), Parser.ToBool(info["pdf"]), user);
					switch(info["type"].ToString())
					{
						// File and Image cells look like "<span id=42>…", so splitting on '=' and
						// '>' and taking index 1 yields "42". An editable CheckBox takes its first
						// quoted value.
						case "File": case "Image": r = r.Split(new char[] { '=', '>' } ) [1]; break;
						case "CheckBox": if (Parser.ToBool(info["editmode"])) r = r.Split(new char[] { '"' } ) [1]; break;
					}

					// The branch follows the opener's control type. Assignments go into sb, and
					// change or click events go into fireevents. Events are written after all
					// assignments, so each handler sees every new value.
					switch (info["type_"].ToString())
					{
						case "TextBox":
							// A date with time fills two opener fields: the element id for the
							// date and the id with "2" appended for the time.
							if (info["validation_"].ToString() == "Date" && Parser.ToBool(info["time_"]))
							{
								Client.Try1(sb);
								sb.Append("opener.document.getElementById('"); sb.Append(val); sb.Append("').value = '"); sb.Append(Parser2.FormatDate_Picker(r, user)); 
								sb.Append("'; opener.document.getElementById('"); sb.Append(val); sb.Append("2').value = '"); sb.Append(Parser2.FormatTime_Picker(r)); 
								sb.Append("';");
								Client.Try2(sb);
							}
							else
								DravaTor.C.Picker.UpdateValue(val, r, Parser.ToBool(info["pickeraddvalue"]), sb);
							DravaTor.C.Picker.FireEvent(val, "change", fireevents);
							break;
						case "TextArea":
						case "RichTextBox":
							DravaTor.C.Picker.UpdateValue(val, r, false, sb);
							DravaTor.C.Picker.FireEvent(val, "change", fireevents);
							break;
                        case "DatePicker":
							DravaTor.C.Picker.UpdateValue(val, r, false, sb);
							DravaTor.C.Picker.FireEvent(val, "change", fireevents);
							break;
						case "ComboBox":
							if (Parser.ToBool(info["editmode_"]))
							{
								DravaTor.C.Picker.UpdateValue(val, r, false, sb);
								DravaTor.C.Picker.FireEvent(val, "change", fireevents);
							}
							else
							{		
								Client.Try1(sb);sb.Append("ddl_SelectText(opener.document.getElementById('"); sb.Append(val); sb.Append("'), '"); sb.Append(Client.Text(r));
								sb.Append("');"); Client.Try2(sb);
							}
							break;
						case "ListBox":
							Client.Try1(sb);sb.Append("ddl_SelectText(opener.document.getElementById('"); sb.Append(val); sb.Append("'), '"); sb.Append(Client.Text(r));
							sb.Append("');"); Client.Try2(sb);									
							break;
						case "Radio":
							Client.Try1(sb);sb.Append("rbl_SelectValue(opener.document.getElementById('"); sb.Append(val); sb.Append("'), '"); sb.Append(Client.Text(r));
							sb.Append("');"); Client.Try2(sb);
							DravaTor.C.Picker.FireEvent(val, "click", fireevents);
							break;
						case "CheckBox":
							Client.Try1(sb);sb.Append("opener.document.getElementById('"); sb.Append(val); sb.Append("').checked = opener.document.getElementById('"); sb.Append(val);
							sb.Append("').parentNode.getAttribute('chv') == '"); sb.Append(Client.Text(r)); sb.Append("';"); Client.Try2(sb);
							DravaTor.C.Picker.FireEvent(val, "click", fireevents);
							break;
						case "ForeignKey":
							// A ForeignKey with width 0 builds display HTML for the referenced
							// record from the query valuesquery_. Its WHERE uses the id unless the
							// colour column ID is above 1. Any exception is swallowed and leaves
							// the HTML empty.
							if (Parser.ToInt32(info["width_"]) == 0)
							{
								string s = "";
								int pf = Parser.ToInt32(info["valuesquery_"]);
								if (pf != 0)
								{
									C.QueryBuilder qb = new C.QueryBuilder(pf, user, conn);
									if (qb.ID != 0)
									{
										try
										{
											qb.IncludeIds();
											qb.IncludeOwners();
											qb.Include(qb.ColumnInfo);
											DataTable table1 = DefaultColumns.Get(qb, user, conn);
											foreach (DataRow info2 in table1.Rows) qb.Include(info2["dbname2"].ToString(), info2["alias"].ToString());
											DataTable table = Data.Get("SELECT " + qb.GetColumns() + " FROM " + qb.FormInfo.DbName + qb.Join + " WHERE " + (qb.ColorColumnInfo.ID <= 1 ? qb.FormInfo.DbName + ".id" : qb.ColorColumnInfo.DbName2(qb, false)) + " = " + Parser.ToInt32(r), conn);
											if (table.Rows.Count != 0)
											{
												ColumnInfo form_ci = new ColumnInfo(DravaTor.C.Picker.ID, false, conn);
												System.Text.StringBuilder val1 = new System.Text.StringBuilder();
												if (form_ci.PickerEditRecords)
												{
													val1.Append("<a href=\"javascript:\" class=\"lf\" onclick=\"cancelBubble2(event); var appgroup = queryString('appgroup'), viewpage = queryString('viewpage'); return jsSaveForm('Form.aspx?form="); val1.Append(qb.FormInfo.ID); val1.Append("&id="); 
													val1.Append(table.Rows[0]["id"]); val1.Append("' + (appgroup != '' ? '&appgroup=' + appgroup : '') + (viewpage != '' ? '&viewpage=' + viewpage : '') + scrollUrl2(), event);\" title=\""); val1.Append(string.Format(user.Dictionary[1074], table.Rows[0]["id"]));
													val1.Append("\">");
												}
												Parser2.Info i0 = Parser2.GetInfo(qb, table.Rows[0], qb.ColumnInfo);
												
												val1.Append(Parser2.FormatValue(Parser2.ValueStyle.Detail, table.Rows[0][qb.ColumnInfo.Alias].ToString(), i0.Form, i0.ID, i0.Owner, qb.ColumnInfo.ID, user.Translate(qb.ColumnInfo.Name), qb.ColumnInfo.DbName, qb.ColumnInfo.Type, qb.ColumnInfo.Validation, qb.ColumnInfo.Symbol, qb.ColumnInfo.ReadOnly, qb.ColumnInfo.Hidden, qb.ColumnInfo.DayPrefix, qb.ColumnInfo.Time, qb.ColumnInfo.WeekNumber, qb.ColumnInfo.EditMode, qb.ColumnInfo.Default, qb.ColumnInfo.Visible, i0.AllowModify, true, false, false, false, false, (TreePickerInfo) null, qb.ColumnInfo.AllowChanges, user, conn));
												if (table1.Rows.Count != 0)
												{
													// Separators between fields: after an Integer, " -
													// "; after a Double or AutoSum followed by CZK, EUR
													// or USD, a space; otherwise "<br>". For example,
													// code 17 then a name gives "17 - Name".
													bool previousInteger = qb.ColumnInfo.DbType == "Integer", previousDouble = qb.ColumnInfo.DbType == "Double" || qb.ColumnInfo.Type == "AutoSum";
													foreach (DataRow info2 in table1.Rows)
													{
														string val2 = Parser2.FormatValue(Parser2.ValueStyle.Detail, qb, table.Rows[0], info2, user, conn);
														if (val2.Length != 0 && val2 != "<span id=0></span>") 
														{
															val1.Append(previousInteger ? " - " : (previousDouble && val2.Length == 3 && (val2 == "CZK" || val2 == "EUR" || val2 == "USD") ? " " : "<br>"));
															val1.Append(val2);
															previousInteger = false;
															previousDouble = DbType.GetType(info2["type"].ToString(), info2["validation"].ToString()) == "Double" || info2["type"].ToString() == "AutoSum"; 
														}
													}
												}
												if (form_ci.PickerEditRecords) val1.Append("</a>");
												s = val1.ToString();
											}
										
											table.Dispose();
											table = null;
											table1.Dispose();
											table1 = null;
										}
										catch{}
									}
									qb.Dispose();
									qb = null;
								}
								DravaTor.C.Picker.UpdateValue(val, Parser.ToInt32(r).ToString(), false, sb);
								// The numeric key goes into the field itself. The display HTML
								// goes to the element whose id has "_tb" replaced by "_v", for
								// example "ctl5_tb" becomes "ctl5_v".
								Client.Try1(sb);sb.Append("opener.document.getElementById('"); sb.Append(val.Replace("_tb", "_v")); sb.Append("').innerHTML = '"); sb.Append(Client.Text(s));
								sb.Append("';"); Client.Try2(sb);
								DravaTor.C.Picker.FireEvent(val, "change", fireevents);
							}
							else
							{
								// A value of "0" or a non-zero integer selects a dropdown item by
								// value. Any other text selects by item text.
								if (r == "0" || Parser.ToInt32(r) != 0) 
								{
									Client.Try1(sb);sb.Append("ddl_SelectValue(opener.document.getElementById('"); sb.Append(val); sb.Append("'), '"); sb.Append(r); 
									sb.Append("');"); Client.Try2(sb);
								}
								else
								{
									Client.Try1(sb);sb.Append("ddl_SelectText(opener.document.getElementById('"); sb.Append(val); sb.Append("'), '"); sb.Append(Client.Text(r));
									sb.Append("');"); Client.Try2(sb);									
								}
							}
							break;
						case "File":
						case "Image":
							// The opener field receives the result of Attachment.Copy and its "2"
							// companion field is cleared. attachmentupdate then makes UpdateOpener
							// run with "btUpdate2".
							Client.Try1(sb);sb.Append("opener.document.getElementById('"); sb.Append(val); sb.Append("').value = '"); sb.Append(Attachment.Copy(Parser.ToInt32(r), conn)); sb.Append("'; opener.document.getElementById('"); sb.Append(val); sb.Append("2').value = '';"); Client.Try2(sb);
							attachmentupdate = true;
							break;
					}
				}
			}
			// The shared scripts go first, then the assignments, then the events. The whole script
			// is written straight to the response before the page is handed to Client.Close.
			System.Text.StringBuilder sbs = new System.Text.StringBuilder();
			
			DravaTor.C.Client.Scripts(sbs);
			Client.JavaScript1(sbs);
			sbs.Append(sb);
			sbs.Append(fireevents);
			Client.JavaScript2(sbs);
			Response.Write(sbs.ToString());

			if (attachmentupdate) DravaTor.C.Picker.UpdateOpener(Response, "btUpdate2");
			DravaTor.C.Client.Close(Response, Request.Url.ToString());
		}
	}
}
