/*
 * Shows records from one or more saved queries in a calendar control, with year, month, two week,
 * day and timescale views, and lets the user start a new record on a clicked date. One of the
 * InitControl overloads must run first, because it sets the id, query, user and connection that
 * every later method reads. FillControl then builds the menu scripts and the month-range list,
 * loads or creates the user's saved view row (vf), and calls Update. Update collects rows from
 * this control's own source and from each source picked in mlb, adds holidays, binds the rows to
 * c, and writes the chosen date back to susers_vf. The navigation and view handlers change the
 * date with SetDate, refresh the labels with UpdateHeader and call Update again; bt_Click instead
 * hands a chosen date to NewRecord.
 */
#pragma warning disable 1591

namespace DravaTor
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Text;
	using System.Threading;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using DravaTor.C;
	using Moduls = DravaTor.C.Moduls;
	
	/// <summary>
	///		Summary description for Calendar.
	/// </summary>
	public class _Calendar : System.Web.UI.UserControl
	{
		protected Mediachase.Web.UI.WebControls.Calendar c;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.LinkButton lbtPrev;
		protected System.Web.UI.WebControls.LinkButton lbtNext;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
		protected MultiListBox mlb;
		protected System.Web.UI.WebControls.DropDownList next;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.WebControls.HyperLink hl;
		protected System.Web.UI.WebControls.ImageButton ibRefresh;
		protected System.Web.UI.WebControls.Literal lFilters;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.WebControls.LinkButton lbtToday;
		protected System.Web.UI.WebControls.LinkButton lbtPrev2;
		protected System.Web.UI.WebControls.LinkButton lbtToday2;
		protected System.Web.UI.WebControls.LinkButton lbtNext2;
		protected System.Web.UI.WebControls.LinkButton lbtYear;
		protected System.Web.UI.WebControls.LinkButton lbtMonth;
		protected System.Web.UI.WebControls.LinkButton lbtWeek;
		protected System.Web.UI.WebControls.LinkButton lbtWeek2;
		protected System.Web.UI.WebControls.LinkButton lbtDay;
		protected System.Web.UI.WebControls.LinkButton lbtGantt;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.WebControls.DataList dl;

		/// <summary>
		/// A negative value means the source is a column rather than a view field: Update and
		/// NewRecord look up sviewfields for a positive q and scolumns with -q otherwise.
		/// </summary>
		private int id;
		private int query;
		private string name;
		private bool newrecord;
		private bool multicalendar;
		private bool denyopen;
		private bool hideholidays;
		/// <summary>
		/// FillControl looks up the row for query here to restore the saved view type, date and
		/// month range.
		/// </summary>
		private System.Collections.Hashtable users_vf;
		private DbConnection conn;
		private User user;

		/// <summary>
		/// The query text lives in an attribute of h4, encoded with HfValue, so the rendered header
		/// carries it; Update sets it for each source it loads.
		/// </summary>
		public string Query
		{
			get
			{
				return HfValue.Decode(h4.Attributes["query"]);
			}
			set
			{
				h4.Attributes["query"] = HfValue.Encode(value);
			}
		}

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

		/// <summary>
		/// This is the id of this user's susers_vf row, kept in ViewState so postbacks can update
		/// the same row through Update's DataSaver.
		/// </summary>
		private int vf
		{
			get
			{
				return Parser.ToInt32(this.ViewState["vf"]);
			}
			set
			{
				this.ViewState["vf"] = value.ToString();
			}
		}
		/// <summary>
		/// The month range is the selected value of the next drop-down, so it survives postbacks
		/// with that control's state; the setter only works once FillControl has filled the list.
		/// </summary>
		private int MonthsNext
		{
			get
			{
				return Parser.ToInt32(next.SelectedValue);
			}
			set
			{
				C.Controls.ddl_SelectValue(next, value.ToString());
			}
		}
		
		/// <summary>
		/// On a postback raised by one of the filter drop-downs in dl, the data is reloaded once,
		/// and the loop stops at the first match. The header is rebuilt on every load because the
		/// view type may have changed.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{	
			if (this.Page.IsPostBack)
				foreach (DataListItem dli in dl.Items)
				{
					System.Web.UI.WebControls.DropDownList ddl = (System.Web.UI.WebControls.DropDownList) dli.FindControl("ddl");
					if (Client.IsPostBack(ddl))
					{
						Update(new PageInfo(this.Page).ExtendedColumnInfo);
						break;
					}
				}

			UpdateHeader();
		}

		public HtmlTable _Table2
		{
			get
			{
				return Table2;
			}
		}
		
		//-- VIEW ---------------------------------------------------------------						
		
		private ExtendedViewFieldInfo evi = null;
		/// <summary>
		/// The view-field setup keeps evi, which later makes Update and NewRecord build their
		/// QueryBuilder from the view-field info rather than from column info.
		/// </summary>
		internal void InitControl(ExtendedViewFieldInfo evi, int i)
		{
			foreach (HtmlTableRow r in Table1.Rows)
				r.Cells[1].Visible = false;

			this.evi = evi;

			id = evi.ID(i);
			query = evi.Query(i);	
			name = evi.Name(i);
			newrecord = evi.NewRecord(i);
			multicalendar = evi.MultiCalendar(i);
			denyopen = evi.DenyOpen(i);
			hideholidays = evi.HideHolidays(i);
			users_vf = evi.users_vf;
			conn = evi.conn;
			user = evi.user;
		}

		/// <summary>
		/// The column setup stores the id negated, for example column 5 becomes -5, and always
		/// denies opening entries. It leaves evi, newrecord and active as they were.
		/// </summary>
		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			id = -eci.ID(i);
			query = eci.Query(i);	
			name = eci.Name(i);
			multicalendar = eci.MultiCalendar(i);
			denyopen = true;
			hideholidays = eci.HideHolidays(i);
			users_vf = eci.users_vf;
			conn = eci.conn;
			user = eci.user;
		}

		/// <summary>
		/// This setup marks the control inactive: FillControl then hides mlb, the refresh button,
		/// the print link and the filters, and takes the date from the stored row instead of today.
		/// </summary>
		internal void InitControl(int id, int query, string name, bool multicalendar, bool hideholidays, System.Collections.Hashtable users_vf, User user, DbConnection conn)
		{
			foreach (HtmlTableRow r in Table1.Rows)
				r.Cells[1].Visible = false;

			active = false;
			this.id = id;
			this.query = query;
			this.name = name;
			this.multicalendar = multicalendar;
			newrecord = false;	
			denyopen = true;
			this.hideholidays = hideholidays;
			this.users_vf = users_vf;
			this.conn = conn;
			this.user = user;
		}

		/// <summary>
		/// The two FillControl overloads pass a in different argument positions to SetupFirst
		/// before the shared FillControl runs.
		/// </summary>
		internal void FillControl(ExtendedViewFieldInfo evi, int i, int app) 
		{
			evi.SetupFirst(Table1, null, a, i);

			FillControl(app, null);
		}	

		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			Table1.Rows[1].Cells[2].Style["padding-left"] = "4px";

			eci.SetupFirst(Table1, a, null, i);

			FillControl(eci.ds.FormInfo.App, eci);
		}
		
		/// <summary>
		/// This must run after an InitControl overload. It builds the controls and client scripts,
		/// creates the vf row if none exists, and ends with a full Update.
		/// </summary>
		public void FillControl(int app, ExtendedColumnInfo eci)
		{
			//multicalendar
			if (mlb.Visible = multicalendar)
			{
				// The list of extra calendars comes from Relations_Calendar and is filled only
				// when multicalendar is set, because mlb's visibility is assigned and tested on
				// the line above.
				DataTable dt = ViewFieldInfo.Relations_Calendar(id, app, user, conn);

				if (!hideholidays)
				{
					// Unless holidays are hidden, a pseudo entry with id -1 is added. Update and
					// NewRecord treat -1 as a switch for holidays, not as a data source.
					DataRow dr0 = dt.NewRow();
					dr0["id"] = -1;
					dr0["name"] = user.Dictionary[102];	// Holidays
					dt.Rows.Add(dr0);
				}

				mlb.SetAvailable(dt);
				mlb.AllowNonExistingItems = false;

				// The user's earlier selection is restored; Update later saves the current
				// selection back with SaveUserRelations_Calendar.
				mlb.SelectValue(ViewFieldInfo.UserRelations_Calendar(id, user, conn));
				
				mlb.Rows = 6;
				mlb.Width = 600;
				mlb.Table.Style["margin-bottom"] = "15px";
				// Changing the selection clicks bt on the client, so bt_Click reloads the data
				// with the new set of calendars.
				mlb.OnChange = C.Client.ClickButton(bt);

				dt.Dispose();
				dt = null;
			}
			
			// An inactive control hides mlb even when multicalendar is set.
			if (!active)
				mlb.Visible = false;

			//MenuTable
			C.Client.InitMenuTable(MenuTable, null, active, conn);
			h4.InnerHtml = Html.InNobr(name);
			// The horizontal space is 33 for an administrator not in preview, otherwise 10, plus
			// 10 when evi has OpenTab; an administrator in an open tab gives 43.
			int spc = (user.AdministratorRights && !user.Preview ? 33 : 10) + (evi != null && evi.OpenTab ? 10 : 0);
			StringBuilder sb1 = new StringBuilder();		
			sb1.Append("var t = ");
			sb1.Append(C.Client.ID(MenuTable));
			// The scroll script shifts MenuTable only when DIF, set on load, is negative, meaning
			// the menu is wider than the space left. Moving blocks overlapping runs. The first
			// move runs at once, and later moves run after 1000 ms.
			sb1.Append("; if (t.Moving == null && t.DIF < 0) { t.Moving = true; var n = 0; if (t.Moved) n = 1000; setTimeout('");
			Client.Try1(sb1);
			sb1.Append("var t = ");
			sb1.Append(C.Client.ID(MenuTable, true));
			sb1.Append(", maxw = ");
			sb1.Append(C.Client.ID(Table2, true));
			// The left margin follows the page scroll minus spc but is capped at how far Table2 is
			// wider than the window; the width is limited to the window minus spc and to Table2's
			// width minus 2.
			sb1.Append(".offsetWidth; t.style.marginLeft = Math.min(Math.max(maxw - document.body.clientWidth, 0), Math.max(scrollLeft2() - ");
			sb1.Append(spc);
			sb1.Append(", 0)); t.width = Math.min(document.body.clientWidth - ");
			sb1.Append(spc);
			sb1.Append(", maxw - 2); t.Moving = null; t.Moved = true;");
			Client.Try2(sb1);
			sb1.Append("', n); }");

			// This text goes inside a single-quoted setTimeout string, so anything appended
			// between the quotes must not contain an unescaped single quote.
			conn.ClientEvents.OnScroll.Append(sb1);

			// On load the script first measures DIF as window width minus spc minus the menu
			// width, then runs the same repositioning once.
			Client.Try1(conn.ClientEvents.OnLoad);
			conn.ClientEvents.OnLoad.Append("var t = ");
			conn.ClientEvents.OnLoad.Append(C.Client.ID(MenuTable));
			conn.ClientEvents.OnLoad.Append("; t.DIF = document.body.clientWidth - ");
			conn.ClientEvents.OnLoad.Append(spc);
			conn.ClientEvents.OnLoad.Append(" - t.offsetWidth; ");
			conn.ClientEvents.OnLoad.Append(sb1);
			Client.Try2(conn.ClientEvents.OnLoad);
			//--

			// next
			C.Controls.ddl_Init(next);
			// These are the month ranges offered for the timescale view; each item shows the
			// user's formatted month count and keeps the number as its value.
			int[] vs = {1, 3, 6, 9, 12, 24, 36};
			foreach (int i in vs)
				next.Items.Add(new ListItem("+ " + user.FormatMonths(i), i.ToString()));
			// The default range is one month; a stored lastdetail_ value replaces it below.
			MonthsNext = 1;
			//--

			vf = 0;
			int currentpageindex = 1; 
			DateTime date = DateTime.Today;		
			DataRow dr = Data.DataRow(users_vf, query);
			if (dr != null)
			{
				vf = (int) dr["id"];				
				currentpageindex = Parser.ToInt32(dr["currentpageindex"]);
				// The stored date is restored only for an inactive control, in demo mode, or when
				// Session["LoadDate"] names this id. Otherwise the calendar opens on today. An
				// unparsable date also leaves today.
				if (!active || Sys.Demo || (Session["LoadDate"] != null && (int) Session["LoadDate"] == id))
					try
					{
						date = DateTime.Parse(dr["fromdate"].ToString());
					}
					catch
					{
					}
				MonthsNext = Parser.ToInt32(dr["lastdetail_"]);
			}
			else
			{
				// With no saved row yet, one is created with page index 1 and today's date. Its
				// Execute result becomes vf, so later saves update that row.
				DbCommand cmd = new DbCommand(conn);
				DataSaver qvf = new DataSaver("susers_vf", 0, cmd);
				qvf.Add("userid", user.ID);
				qvf.Add("query", query);
				qvf.Add("currentpageindex", currentpageindex);
				qvf.Add("fromdate", date);
				vf = qvf.Execute();
				cmd.Dispose();
			}
			
			//c
			c.ViewType = (Mediachase.Web.UI.WebControls.CalendarViewType) currentpageindex;
			c.HighlightedDate = DateTime.Today;
			// SetDate must follow the ViewType assignment, because it checks for the timescale
			// view to set the range and show next.
			SetDate(date);

			//ibRefresh
			if (ibRefresh.Visible = active)
				ibRefresh.ToolTip = user.Dictionary[773];	// Refresh the data

			//hl
			if (hl.Visible = (active && eci == null))
			{
				hl.NavigateUrl = "PrintControl.aspx?" + Security.Encrypt("id=" + id, C.Security.key_Print, C.Security.IV);
				hl.ToolTip = user.Join("", user.Dictionary[752], "...");	// Print		
			}
			
			//--
			lbtToday.Text = lbtToday2.Text = user.Dictionary[988];	// Today
			lbtYear.Text = user.Dictionary[1157];	// Year 
			lbtMonth.Text = user.Dictionary[1162];	// Month 
			lbtWeek.Text = user.Dictionary[1163];	// Week 
			lbtWeek2.Text = user.Dictionary[1163] + " 2";	// Week 
			lbtDay.Text = user.Dictionary[1160];	// Day 
			lbtGantt.Text = user.Dictionary[1109];	// Gantt 

			// When neither the refresh button nor the print link is shown, the first menu cell
			// gets a small left padding instead.
			if (!ibRefresh.Visible && !hl.Visible)
				MenuTable.Rows[1].Cells[0].Style["padding-left"] = "3px";

			//Update
			Update(eci);

			//--
			if (!active)
			{
				// An inactive control hides the filters and the row holding the range selector,
				// and disables next.
				FilterAnalyzer.HideFilters(dl);
				Table2.Rows[2].Visible = next.Enabled = false;
			}
		}			
		
		/// <summary>
		/// Both arguments are ignored: the refresh path for view fields reloads with no column
		/// info.
		/// </summary>
		internal void Update(ExtendedViewFieldInfo evi, int i)
		{
			Update(null);
		}

		/// <summary>
		/// Only the timescale view shows next. In that view the date is moved to the first of its
		/// month and the timescale runs for MonthsNext months; a mid-month date with a range of 3
		/// gives the first of that month up to the first of the month three months on.
		/// </summary>
		private void SetDate(DateTime date)
		{
			if (next.Visible = c.ViewType == Mediachase.Web.UI.WebControls.CalendarViewType.Day2)
			{
				date = new DateTime(date.Year, date.Month, 1);
				c.TimescaleStartDate = date;
				c.TimescaleEndDate = date.AddMonths(MonthsNext);
			}
			c.SelectedDate = date;
		}

		/// <summary>
		/// Every data reload goes through here. It saves the mlb selection, works out the visible
		/// period, loads the rows of each source into the schedule template, adds holidays, binds
		/// c, writes the view row and stores sdate for the view buttons.
		/// </summary>
		internal void Update(ExtendedColumnInfo eci)
		{
			ArrayList al = mlb.Selected;

			string[] dbnames = new string[2], aliases = new string[2];
			DataTable dt = C.ViewFields.Schedule.Template("Calendar");

			//query
			DbCommand cmd = new DbCommand(conn);
			bool fullday = false;
			
			ViewFieldInfo.SaveUserRelations_Calendar(id, al, user, conn);

			// The period is half-open, [from_date, to_date). The holiday filter below uses it as
			// is, while the data query widens it.
			DateTime from_date = DateTime.Today, to_date = from_date.AddDays(1);
			switch (c.ViewType)
			{
				case Mediachase.Web.UI.WebControls.CalendarViewType.Year: //yearly
					from_date = new DateTime(c.SelectedDate.Year, 1, 1);
					to_date = from_date.AddYears(1);
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Month: //monthly
					from_date = new DateTime(c.SelectedDate.Year, c.SelectedDate.Month, 1);
					to_date = from_date.AddMonths(1);
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week: //weekly
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week2: //weekly
					// Week views start on the Monday that Parser.Monday returns for the selected
					// date and last seven days.
					from_date = Parser.Monday(c.SelectedDate);
					to_date = from_date.AddDays(7);
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day: //daily
					from_date = c.SelectedDate;
					to_date = from_date.AddDays(1);
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day2: //daily
					from_date = c.SelectedDate;
					// The timescale period starts at SelectedDate, which SetDate has already moved
					// to the first of the month, and spans MonthsNext months.
					to_date = from_date.AddMonths(MonthsNext);
					break;
			}

			// Pass 0 uses this control's own source; pass k uses the k-th value selected in mlb.
			// So one own source with two picked calendars makes three passes.
			for (int i = 0; i < 1 + al.Count; i++)
			{
				int q = 0;
				if (i == 0)
					q = id;
				else
				{
					q = Parser.ToInt32(al[i - 1]);
					// The holiday pseudo entry loads no data; it only turns on holiday rows for a
					// multi-calendar.
					if (q == -1)
					{
						fullday = true;
						continue;
					}
				}

				DataTable dt2 = Data.Get("SELECT * FROM " + (q > 0 ? "sviewfields" : "scolumns") + " WHERE id = " + (q > 0 ? q : -q), conn);
				if (dt2.Rows.Count > 0)
				{
					// The source row's def value is turned into the colour handed to every entry
					// from this source.
					string colorH = Parser.ToString(Parser.ToColor(dt2.Rows[0]["def"]));
					C.QueryBuilder qb = evi != null ? new C.QueryBuilder(Parser.ToInt32(dt2.Rows[0]["query"]), false, evi, user, conn, true) : new C.QueryBuilder(Parser.ToInt32(dt2.Rows[0]["query"]), eci, user, conn, true);
					// A QueryBuilder with ID 0 means the source query could not be built, and the
					// source is skipped.
					if (qb.ID == 0)
					{
						dt2.Dispose();
						dt2 = null;
						qb.Dispose();
						qb = null;
						continue;
					}
					if (qb.ColorColumnInfo.ID != 0) qb.Include(qb.ColorColumnInfo);

					qb.IncludeIds();
					qb.IncludeOwners();

					DataView dvCols = DefaultColumns.Get(qb, user, conn).DefaultView;
					//title
					dvCols.RowFilter = "" + "ctype = " + 0;
					if (dvCols.Count == 0)
					{
						dt2.Dispose();
						dt2 = null;
						qb.Dispose();
						qb = null;
						dvCols.Table.Dispose();
						dvCols.Dispose();
						dvCols = null;
						continue;
					}
					qb.Include(dbnames[0] = dvCols[0]["dbname2"].ToString(), aliases[0] = dvCols[0]["alias"].ToString());
					//from date
					dvCols.RowFilter = "" + "ctype = " + 1;
					if (dvCols.Count == 0)
					{
						dt2.Dispose();
						dt2 = null;
						qb.Dispose();
						qb = null;
						dvCols.Table.Dispose();
						dvCols.Dispose();
						dvCols = null;
						continue;
					}
					qb.Include(dbnames[1] = dvCols[0]["dbname2"].ToString(), aliases[1] = dvCols[0]["alias"].ToString());
					//text
					dvCols.RowFilter = "" + "ctype = " + 2;
					foreach (DataRowView drv in dvCols)
						qb.Include(drv.Row);
					//color
					DataView dvColor = new DataView(dvCols.Table);
					dvColor.RowFilter = "" + "ctype = " + 3;
					foreach (DataRowView drv in dvColor)
						qb.Include(drv.Row);

					// Only the first pass builds filters, so the filter list in dl always reflects
					// this control's own source.
					FilterAnalyzer fa = i == 0 ? new FilterAnalyzer(qb, dl, null, null, firstCall, user, conn) : null;
					if (fa != null) fa.AllowAjax = !DomLib.IsOperaMini;

					// The query window starts seven days before and ends fourteen days after the
					// visible period, so entries near its edges still load.
					qb.IncludeDateCondition(dbnames, from_date.AddDays(-7), to_date.AddDays(14));

					// The stored Query adds DbUserCondition. The query actually run uses only
					// DbCondition, and the user condition is applied afterwards through
					// qb.DataView.
					Query = qb.GetQuery(0, true, qb.DbCondition.ToString() + qb.DbUserCondition.ToString(), qb.SortColumnInfo, qb.SortDirection);

					DataTable dtData;
					try
					{
						dtData = Data.Get_Infinite(qb.GetQuery(0, false, qb.DbCondition.ToString(), qb.SortColumnInfo, qb.SortDirection), conn);

						h4.Attributes["queryTime"] = user.FormatTimeSpan(conn.LastQueryDuration);
					}
					catch (Exception e)
					{
						// A failing source adds its message to lblMessage, separated by <br>, and
						// the loop goes on with the next source.
						if (lblMessage.Text.Length != 0) lblMessage.Text += "<br>";
						lblMessage.Text += e.Message;
						continue;
					}

					// Distinct queries have duplicate entries removed from the loaded data.
					if (qb.Distinct) DataSaverSynchro.DistinctEntries(dtData);
				
					// --
					ArrayList pdrs1 = new ArrayList(), pdrs2 = new ArrayList();
					foreach (DataRowView drv in dvCols)
						pdrs1.Add(drv.Row);
					foreach (DataRowView drv in dvColor)
						pdrs2.Add(drv.Row);
					// --

					DataView dv = qb.DataView(dtData, qb.ViewUserCondition.ToString(), qb.SortColumnInfo, null, qb.SortDirection);

					// Each row of the filtered, sorted view becomes one schedule row, using the
					// aliases from this pass.
					for (int j = 0; j < dv.Count; j++)
						dt.Rows.Add(C.ViewFields.Schedule.Row(this.Page, id, "Calendar", false, dv, j, dt, aliases, null, active, denyopen, colorH, false, true, qb, pdrs1, pdrs2, user, conn));

					// Filters are saved with the filtered view so the filter controls match the
					// rows shown.
					if (fa != null)
					{
						fa.Save(dl, dv, conn.ClientEvents, firstCall, cmd);
						Filters = fa.Filters;
					}

					qb.Dispose();
					qb = null;
					dvCols.Table.Dispose();
					dvCols.Dispose();
					dvCols = null;
					dvColor.Table.Dispose();
					dvColor.Dispose();
					dvColor = null;
					dv.Dispose();
					dv = null;
					dtData.Dispose();
					dtData = null;
				}

				dt2.Dispose();
				dt2 = null;
			}

			//datacontainer
			DataSaver rf = new DataSaver("susers_vf", vf, cmd);
			// The view type and month range are written only after a view or range change sets
			// save; the shown date is written on every update.
			if (save)
			{
				rf.Add("currentpageindex", ((int) c.ViewType).GetHashCode());
				rf.Add("lastdetail_", MonthsNext);
			}
			rf.Add("fromdate", c.SelectedDate);
			rf.Execute();
			cmd.Dispose();
			
			//holidays
			if (!(multicalendar && !fullday))
			{
				// Holidays are added when the control is not a multi-calendar, or when the holiday
				// entry is selected, and only if hideholidays is off.
				if (!hideholidays)
				{
					Moduls.Holidays.LoadRowFilter(eci != null && eci.ds != null ? eci.ds.newdata : null, eci != null && eci.ds != null ? eci.ds.history : null, user, conn);

					foreach (DateTime date in conn.Holidays.Fullday.Keys)
					{	
						// Only holidays inside the visible period are added, not the widened query
						// window.
						if (date < from_date || date >= to_date)
							continue;

						DataRow dr = dt.NewRow();
						dr["from"] = date;
						// A full-day holiday runs from midnight to 23:59. A part-day holiday below
						// starts at 12:00 instead.
						dr["to"] = new DateTime(date.Year, date.Month, date.Day, 23, 59, 0);
						dr["text"] = user.Join(" ", user.Dictionary[100], "(" + conn.Holidays.Fullday[date] + ")");		//Holiday
						dr["color"] = "#fcddd5";
						dt.Rows.Add(dr);
					}

					foreach (DateTime date in conn.Holidays.Partday.Keys)
					{	
						if (date < from_date || date >= to_date)
							continue;

						DataRow dr = dt.NewRow();
						dr["from"] = new DateTime(date.Year, date.Month, date.Day, 12, 0, 0);
						dr["to"] = new DateTime(date.Year, date.Month, date.Day, 23, 59, 0);
						dr["text"] = user.Join(" ", user.Dictionary[100], "(" + conn.Holidays.Partday[date] + ")");		//Holiday
						dr["color"] = "#fcddd5";
						dt.Rows.Add(dr);
					}
				}
			}
			
			//
			c.DataSource = dt;
			// Binding happens only after all sources and holidays have been added to dt.
			c.DataBind();

			//title
			StringBuilder sb1 = new StringBuilder();
			// The script built here is placed in l, so it is replaced on every update.
			Client.JavaScript1(sb1);
			if (c.ViewType == Mediachase.Web.UI.WebControls.CalendarViewType.Month)
			{
				sb1.Append("c_Format(");
				sb1.Append(C.Client.ID(c));
				// The month view passes the month abbreviation in the user's culture, plus today's
				// day number when the shown month is the current one and 0 otherwise.
				sb1.Append(", '" + c.SelectedDate.ToString("MMM", user.Culture) + "', '" + (c.SelectedDate.Year == DateTime.Today.Year && c.SelectedDate.Month == DateTime.Today.Month ? DateTime.Today.Day : 0) + "'");
				// With newrecord set, the script also gets the label, a ".month.year" suffix and
				// the client ids of hf and bt. Those are the fields bt_Click reads to start
				// NewRecord.
				if (newrecord)
				{
					sb1.Append(", '");
					sb1.Append(Client.Text(user.Dictionary[200]));	// New record
					sb1.Append("', '." + c.SelectedDate.Month + "." + c.SelectedDate.Year + "', '");
					sb1.Append(hf.ClientID);
					sb1.Append("', '");
					sb1.Append(bt.ClientID);
					sb1.Append("'");
				}
				sb1.Append(");");
			}
			else if (c.ViewType == Mediachase.Web.UI.WebControls.CalendarViewType.Day && newrecord)
			{
				// The day view sends the same new-record values, with the full formatted date
				// instead of a suffix.
				sb1.Append("c_Format2(");
				sb1.Append(C.Client.ID(c));
				sb1.Append(", '");
				sb1.Append(Client.Text(user.Dictionary[200]));	// New record
				sb1.Append("', '" + user.FormatDate(c.SelectedDate) + "', '");
				sb1.Append(hf.ClientID);
				sb1.Append("', '");
				sb1.Append(bt.ClientID);
				sb1.Append("');");
			}
			Client.JavaScript2(sb1);
			l.Text = sb1.ToString();
			//

			//sdate
			dt.DefaultView.Sort = "from";
			// ms is the first column of the earliest row when dt is sorted by from, and today when
			// there are no rows.
			DateTime sdate = c.SelectedDate, td = DateTime.Today, ms = dt.DefaultView.Count > 0 ? Parser.ToDateTime2(dt.DefaultView[0][0].ToString()) : DateTime.Today;
			// For year, month and week views, sdate becomes today if the shown period contains it,
			// otherwise the earliest entry if there is one, otherwise it stays the selected date.
			// Day and timescale views keep the selected date.
			switch (c.ViewType)
			{
				case Mediachase.Web.UI.WebControls.CalendarViewType.Year: //yearly
					if (sdate.Year == td.Year) sdate = td; else if (dt.DefaultView.Count > 0) sdate = ms;
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Month: //monthly
					if (sdate.Year == td.Year && sdate.Month == td.Month) sdate = td; else if (dt.DefaultView.Count > 0) sdate = ms;
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week: //weekly
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week2: //weekly
					// Weeks are compared by DayOfYear / 7. Days 15 and 20 both give 2 and count as
					// the same week; days 13 and 14 give 1 and 2 and do not.
					if (sdate.Year == td.Year && sdate.DayOfYear / 7 == td.DayOfYear / 7) sdate = td; else if (dt.DefaultView.Count > 0) sdate = ms;
					break;
			}
			// The view buttons read this value, so each of them depends on an earlier Update on
			// that postback or the one before.
			this.ViewState["sdate"] = sdate.ToString();
			//--

			dt.Dispose();
			dt = null;

			// Only the first Update of a request passes firstCall as true to the filter code.
			firstCall = false;
		}

		/// <summary>
		/// This disables the button for the current view, builds the header from the selected date
		/// in the user's culture, and sets the labels of both pairs of previous and next links. The
		/// two week views share their texts.
		/// </summary>
		private void UpdateHeader()
		{
			string header = "";
			switch (c.ViewType)
			{
				case Mediachase.Web.UI.WebControls.CalendarViewType.Year: //yearly
					lbtYear.Enabled = false;
					lbtMonth.Enabled = true;
					lbtWeek.Enabled = true;
					lbtWeek2.Enabled = true;
					lbtDay.Enabled = true;
					lbtGantt.Enabled = true;
					
					header = user.Join(" ", user.Dictionary[1062], c.SelectedDate.ToString("yyyy", user.Culture));
					lbtPrev.Text = lbtPrev2.Text = "<<< <b>" + user.Dictionary[751] + "</b>";
					lbtNext.Text = lbtNext2.Text = "<b>" + user.Dictionary[651] + "</b> >>>";
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Month: //monthly
					lbtYear.Enabled = true;
					lbtMonth.Enabled = false;
					lbtWeek.Enabled = true;
					lbtWeek2.Enabled = true;
					lbtDay.Enabled = true;
					lbtGantt.Enabled = true;

					header = Parser.ToUpper(c.SelectedDate.ToString("y", user.Culture), true);
					lbtPrev.Text = lbtPrev2.Text = "<<< <b>" + user.Dictionary[746] + "</b>";
					lbtNext.Text = lbtNext2.Text = "<b>" + user.Dictionary[643] + "</b> >>>";
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week: //weekly
					lbtYear.Enabled = true;
					lbtMonth.Enabled = true;
					lbtWeek.Enabled = false;
					lbtWeek2.Enabled = true;
					lbtDay.Enabled = true;
					lbtGantt.Enabled = true;
					
					header = user.Join(", ", string.Format(user.Dictionary[1108], Parser.ToWeek(c.SelectedDate)), c.SelectedDate.ToString("y", user.Culture));
					lbtPrev.Text = lbtPrev2.Text = "<<< <b>" + user.Dictionary[750] + "</b>";
					lbtNext.Text = lbtNext2.Text = "<b>" + user.Dictionary[649] + "</b> >>>";
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week2: //weekly
					lbtYear.Enabled = true;
					lbtMonth.Enabled = true;
					lbtWeek.Enabled = true;
					lbtWeek2.Enabled = false;
					lbtDay.Enabled = true;
					lbtGantt.Enabled = true;
					
					header = user.Join(", ", string.Format(user.Dictionary[1108], Parser.ToWeek(c.SelectedDate)), c.SelectedDate.ToString("y", user.Culture));
					lbtPrev.Text = lbtPrev2.Text = "<<< <b>" + user.Dictionary[750] + "</b>";
					lbtNext.Text = lbtNext2.Text = "<b>" + user.Dictionary[649] + "</b> >>>";
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day: //daily
					lbtYear.Enabled = true;
					lbtMonth.Enabled = true;
					lbtWeek.Enabled = true;
					lbtWeek2.Enabled = true;
					lbtDay.Enabled = false;
					lbtGantt.Enabled = true;
					
					header = user.FormatDateTime(c.SelectedDate, false, Parser.Format.Default, false);
					lbtPrev.Text = lbtPrev2.Text = "<<< <b>" + user.Dictionary[744] + "</b>";
					lbtNext.Text = lbtNext2.Text = "<b>" + user.Dictionary[640] + "</b> >>>";
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day2: //daily
					lbtYear.Enabled = true;
					lbtMonth.Enabled = true;
					lbtWeek.Enabled = true;
					lbtWeek2.Enabled = true;
					lbtDay.Enabled = true;
					lbtGantt.Enabled = false;
					
					// The timescale header shows the range that SetDate set, not the selected date
					// alone.
					header = user.FormatDate(c.TimescaleStartDate) + " - " + user.FormatDate(c.TimescaleEndDate);
					lbtPrev.Text = lbtPrev2.Text = "<<< <b>" + user.Dictionary[746] + "</b>";
					lbtNext.Text = lbtNext2.Text = "<b>" + user.Dictionary[643] + "</b> >>>";
					break;
			}

			// This replaces the plain name that FillControl put into h4.
			h4.InnerHtml = Html.InNobr(user.Join(" ", name, "<span style=\"font-weight:normal\">(" + header + ")</span>"));
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP+ Web Form Designer.
			//
			InitializeComponent();
			
			base.OnInit(e);

			// The PreRender hook switches the thread culture to the user's just before c renders,
			// so its dates come out in that culture.
			c.PreRender += new System.EventHandler(this.c_PreRender);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.lbtPrev.Click += new System.EventHandler(this.lbtPrev_Click);
			this.lbtToday.Click += new System.EventHandler(this.lbtToday_Click);
			this.lbtYear.Click += new System.EventHandler(this.lbtYear_Click);
			this.lbtMonth.Click += new System.EventHandler(this.lbtMonth_Click);
			this.lbtWeek.Click += new System.EventHandler(this.lbtWeek_Click);
			this.lbtWeek2.Click += new System.EventHandler(this.lbtWeek2_Click);
			this.lbtDay.Click += new System.EventHandler(this.lbtDay_Click);
			this.lbtGantt.Click += new System.EventHandler(this.lbtGantt_Click);
			this.lbtNext.Click += new System.EventHandler(this.lbtNext_Click);
			this.c.SelectedViewChange += new Mediachase.Web.UI.WebControls.SelectEventHandler(this.c_SelectedViewChange);
			this.next.SelectedIndexChanged += new System.EventHandler(this.next_SelectedIndexChanged);
			this.lbtPrev2.Click += new System.EventHandler(this.lbtPrev2_Click);
			this.lbtToday2.Click += new System.EventHandler(this.lbtToday2_Click);
			this.lbtNext2.Click += new System.EventHandler(this.lbtNext2_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void c_PreRender(object sender, System.EventArgs e)
		{
			Thread.CurrentThread.CurrentCulture = user.Culture;
		}

		/// <summary>
		/// Each view steps back by its own period: a year, a month, seven days or one day. The
		/// timescale view steps a month, and SetDate then moves the date to the first of that
		/// month.
		/// </summary>
		private void lbtPrev_Click(object sender, System.EventArgs e)
		{
			switch (c.ViewType)
			{
				case Mediachase.Web.UI.WebControls.CalendarViewType.Year: //yearly
					this.SetDate(c.SelectedDate.AddYears(-1));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Month: //monthly
					this.SetDate(c.SelectedDate.AddMonths(-1));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week: //weekly
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week2: //weekly
					this.SetDate(c.SelectedDate.AddDays(-7));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day: //daily
					this.SetDate(c.SelectedDate.AddDays(-1));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day2: //daily
					this.SetDate(c.SelectedDate.AddMonths(-1));
					break;
			}
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		/// <summary>
		/// The three navigation handlers always run in the same order: SetDate, UpdateHeader, then
		/// Update with the page's column info.
		/// </summary>
		private void lbtToday_Click(object sender, System.EventArgs e)
		{
			SetDate(DateTime.Today);
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtNext_Click(object sender, System.EventArgs e)
		{
			switch (c.ViewType)
			{
				case Mediachase.Web.UI.WebControls.CalendarViewType.Year: //yearly
					SetDate(c.SelectedDate.AddYears(1));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Month: //monthly
					SetDate(c.SelectedDate.AddMonths(1));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week: //weekly
				case Mediachase.Web.UI.WebControls.CalendarViewType.Week2: //weekly
					SetDate(c.SelectedDate.AddDays(7));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day: //daily
					SetDate(c.SelectedDate.AddDays(1));
					break;
				case Mediachase.Web.UI.WebControls.CalendarViewType.Day2: //daily
					SetDate(c.SelectedDate.AddMonths(1));
					break;
			}
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		/// <summary>
		/// Without a page connection the view change is ignored. Otherwise save makes Update store
		/// the new view type.
		/// </summary>
		private void c_SelectedViewChange(object sender, Mediachase.Web.UI.WebControls.CalendarViewSelectEventArgs e)
		{
			PageInfo pageInfo = new PageInfo(this.Page);
			if (pageInfo.Connection == null)
				return;
			
			save = true;

			UpdateHeader();
			Update(pageInfo.ExtendedColumnInfo);
		}

		/// <summary>
		/// A click with an empty hf only reloads. With a value, NewRecord may redirect before
		/// Update runs.
		/// </summary>
		private void bt_Click(object sender, System.EventArgs e)
		{
			ExtendedColumnInfo eci = new PageInfo(this.Page).ExtendedColumnInfo;
			
			if (hf.Value.Length != 0)
				NewRecord(eci);
			
			Update(eci);
		}

		/// <summary>
		/// This parses the date from hf and, for the first source that has a ctype 0 column, fills
		/// default values and redirects to that column's form. An unparsable value returns
		/// silently.
		/// </summary>
		private void NewRecord(ExtendedColumnInfo eci)
		{
			DateTime d;
			try
			{
				d = Parser.ToDateTime2(hf.Value);
			}
			catch
			{
				return;
			}
			
			ArrayList al = mlb.Selected;
			
			for (int i = 0; i < 1 + al.Count; i++)
			{
				int q = 0;
				if (i == 0)
					q = id;
				else
				{
					q = Parser.ToInt32(al[i - 1]);
					// The holiday entry has no form, so it can never get a new record.
					if (q == -1)
						continue;	//Holidays
				}

				DataTable dt2 = Data.Get("SELECT * FROM " + (q > 0 ? "sviewfields" : "scolumns") + " WHERE id = " + (q > 0 ? q : -q), conn);
				if (dt2.Rows.Count == 0)
				{
					dt2.Dispose();
					dt2 = null;
					continue;
				}

				C.QueryBuilder qb = evi != null ? new C.QueryBuilder(Parser.ToInt32(dt2.Rows[0]["query"]), false, evi, user, conn, true) : new C.QueryBuilder(Parser.ToInt32(dt2.Rows[0]["query"]), eci, user, conn, true);
				if (qb.ID == 0)
				{
					dt2.Dispose();
					dt2 = null;
					qb.Dispose();
					qb = null;
					continue;
				}

				DataView dvCols = DefaultColumns.Get(qb, user, conn).DefaultView;
				ColumnInfo ci1 = null, ci2 = null, ci3 = null;
				
				//from status
				if (d.Hour != 0)
				{
					// Only a date with a nonzero hour also fills the ctype 7 and ctype 1 columns.
					// A date at midnight sets just the ctype 0 date.
					dvCols.RowFilter = "" + "ctype = " + 7;
					if (dvCols.Count != 0)
						ci1 = new ColumnInfo((int) dvCols[0]["columnid"], false, conn);
				}
				//from date
				dvCols.RowFilter = "" + "ctype = " + 0;
				if (dvCols.Count != 0)
					ci2 = new ColumnInfo((int) dvCols[0]["columnid"], false, conn);
				else
				{
					qb.Dispose();
					qb = null;
					dvCols.Table.Dispose();
					dvCols.Dispose();
					dvCols = null;
					dt2.Dispose();
					dt2 = null;
					continue;
				}

				//to status
				if (d.Hour != 0)
				{
					dvCols.RowFilter = "" + "ctype = " + 1;
					if (dvCols.Count != 0)
						ci3 = new ColumnInfo((int) dvCols[0]["columnid"], false, conn);
				}

				//--
				DefaultValues dv = new DefaultValues();
				if (dv.Table == null)
					dv.CreateTable();
				
				// The ctype 7 column gets its own default value, and only when it belongs to the
				// same form as the ctype 0 column.
				if (ci1 != null && ci1.Form == ci2.Form && !dv.Table.Columns.Contains(ci1.DbName))
				{
					dv.Table.Columns.Add(ci1.DbName);
					dv.Table.Rows[0][ci1.DbName] = ci1.Default;
				}
				if (!dv.Table.Columns.Contains(ci2.DbName))
				{
					dv.Table.Columns.Add(ci2.DbName, typeof(DateTime));
					dv.Table.Rows[0][ci2.DbName] = d;
				}
				// The ctype 1 column gets the picked time plus 30 minutes; 14:00 gives 14:30.
				if (ci3 != null && ci3.Form == ci2.Form && !dv.Table.Columns.Contains(ci3.DbName))
				{
					dv.Table.Columns.Add(ci3.DbName, typeof(DateTime));
					dv.Table.Rows[0][ci3.DbName] = d.AddMinutes(30);
				}

				dv.Save();
				
				//--
				qb.Dispose();
				qb = null;
				dvCols.Table.Dispose();
				dvCols.Dispose();
				dvCols = null;
				dt2.Dispose();
				dt2 = null;
				
				//--
				new PageInfo(this.Page).Redirect(FormPath.Url(ci2.Form, 0));
				// The loop stops after the redirect, so later sources in mlb are never used.
				break;
			}
		}

		/// <summary>
		/// Refresh reloads with the column info if the page has it, otherwise through the
		/// view-field overload.
		/// </summary>
		private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			PageInfo pageInfo = new PageInfo(this.Page);

			if (pageInfo.ExtendedColumnInfo != null)
				Update(pageInfo.ExtendedColumnInfo);
			else
				Update(pageInfo.ExtendedViewFieldInfo, 0);
		}
		
		/// <summary>
		/// The second set of navigation links reuses the handlers of the first.
		/// </summary>
		private void lbtPrev2_Click(object sender, System.EventArgs e)
		{
			lbtPrev_Click(sender, e);
		}

		private void lbtToday2_Click(object sender, System.EventArgs e)
		{
			lbtToday_Click(sender, e);
		}

		private void lbtNext2_Click(object sender, System.EventArgs e)
		{
			lbtNext_Click(sender, e);
		}

		private void next_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SetDate runs again with the current date so the timescale end reflects the newly
			// chosen MonthsNext.
			SetDate(c.SelectedDate);
			save = true;
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		/// <summary>
		/// These flags start fresh on each request: save is set only by the view and range
		/// handlers, active only by the explicit InitControl overload, and firstCall only by
		/// Update.
		/// </summary>
		private bool save = false, active = true, firstCall = true;
		
		private void lbtYear_Click(object sender, System.EventArgs e)
		{
			c.ViewType = Mediachase.Web.UI.WebControls.CalendarViewType.Year;
			// Switching views starts from the sdate stored by the last Update, not from the
			// current SelectedDate.
			SetDate(DateTime.Parse(Parser.ToString(this.ViewState["sdate"])));
			save = true;
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtMonth_Click(object sender, System.EventArgs e)
		{
			c.ViewType = Mediachase.Web.UI.WebControls.CalendarViewType.Month;
			SetDate(DateTime.Parse(Parser.ToString(this.ViewState["sdate"])));
			save = true;
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtWeek_Click(object sender, System.EventArgs e)
		{
			c.ViewType = Mediachase.Web.UI.WebControls.CalendarViewType.Week;
			SetDate(DateTime.Parse(Parser.ToString(this.ViewState["sdate"])));
			save = true;
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtWeek2_Click(object sender, System.EventArgs e)
		{
			c.ViewType = Mediachase.Web.UI.WebControls.CalendarViewType.Week2;
			SetDate(DateTime.Parse(Parser.ToString(this.ViewState["sdate"])));
			save = true;
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtDay_Click(object sender, System.EventArgs e)
		{
			c.ViewType = Mediachase.Web.UI.WebControls.CalendarViewType.Day;
			SetDate(DateTime.Parse(Parser.ToString(this.ViewState["sdate"])));
			save = true;
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtGantt_Click(object sender, System.EventArgs e)
		{
			c.ViewType = Mediachase.Web.UI.WebControls.CalendarViewType.Day2;
			SetDate(DateTime.Parse(Parser.ToString(this.ViewState["sdate"])));
			save = true;
			UpdateHeader();
			Update(new PageInfo(this.Page).ExtendedColumnInfo);
		}
	}
}

#pragma warning restore 1591
