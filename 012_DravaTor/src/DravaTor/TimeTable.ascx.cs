/*
 * Renders a schedule grid for the rows of a configured query and saves each user's chosen date
 * range and period granularity between visits. Rows become bars in one of two layouts: an hourly
 * week grid of 15-minute slots from 7 to 21, or a date scale whose columns are days, weeks, months
 * or years, with one row per group value. An InitControl overload must run first to load settings,
 * then FillControl or Update builds the HTML as strings through Header, Column_0, Column_1 and
 * Flush. Those three share a pending list and a running colspan, so calls must keep their order.
 * Postbacks from the refresh controls, period links and filter drop-downs re-render, and a clicked
 * empty slot creates a record through NewRecord before re-rendering.
 */
namespace DravaTor
{
	using System;
	using System.Text;	
	using System.Data;
	using System.Collections;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;

	public class _TimeTable : UserControl
	{
		protected HtmlTable Table1;
		protected HtmlAnchor a;
		protected DataList dl;
		protected DropDownList period;
		protected HtmlTable DateTable;
		protected HtmlGenericControl from;
		protected HtmlGenericControl to;
		protected Literal f0;
		protected DatePicker d1;
		protected Literal l2;
		protected Literal l1;
		protected ImageButton ibRefresh;
		protected HyperLink hl;
		protected HtmlTable MenuTable;
		protected HtmlGenericControl h4;
		protected Button btRefresh;
		protected Literal lCount;
		protected Literal l;
		/// <summary>
		/// hf receives the clicked slot's date string from the generated client _Go function, and
		/// hf2 receives the row's group value; a non-empty hf is what makes btRefresh_Click create
		/// a record.
		/// </summary>
		protected HtmlInputHidden hf;
		protected HtmlInputHidden hf2;
		protected Literal lFilters;
		/// <summary>
		/// The four period links also hold state: exactly one is disabled to mark the current
		/// granularity, and on postbacks Update reads the type back from which link is disabled.
		/// </summary>
		protected LinkButton lbtDay;
		protected LinkButton lbtWeek;
		protected LinkButton lbtMonth;
		protected LinkButton lbtYear;
		protected DatePicker d2;

		private int id;
		private int query;
		/// <summary>
		/// Zero selects the hourly week grid with 15-pixel cells; any other value selects the
		/// date-scale grid with 26-pixel cells and the period links.
		/// </summary>
		private int texttype;
		/// <summary>
		/// Granularity of one date-scale column, as the date-stepping switches use it: 0 day, 1
		/// week, 2 month, 3 year.
		/// </summary>
		private int type;
		private int query1;
		private int cellWidth;
		/// <summary>
		/// Reset at the start of Update and raised by Flush for each record entry it writes; shown
		/// beside the total row count.
		/// </summary>
		private int count;
		private string color;
		/// <summary>
		/// When true, empty slots get click handlers that call the generated _Go function so a user
		/// can start a record at that time.
		/// </summary>
		private bool newrecord;
		private bool denyopen;
		/// <summary>
		/// Looked up by query ID in Update to restore the saved dates and granularity; a missing
		/// entry causes a new saved-settings row to be inserted.
		/// </summary>
		private Hashtable users_vf;
		private C.User user;
		private DbConnection conn;

		/// <summary>
		/// Stays null when the control is set up from column info; Update then builds its
		/// QueryBuilder from the column info instead.
		/// </summary>
		private C.ExtendedViewFieldInfo evi = null;
		/// <summary>
		/// Set to false only by the parameter-list InitControl overload; Update(string, string)
		/// then hides the date pickers and filters, and the refresh button and print link stay
		/// hidden.
		/// </summary>
		private bool active = true;
		/// <summary>
		/// True until the first Update of this request finishes, so the menu script, pickers and
		/// saved settings are set up at most once per request and only on the initial GET.
		/// </summary>
		private bool firstCall = true;

		/// <summary>
		/// On a postback caused by one of the filter drop-downs in dl, re-renders and saves once;
		/// the break stops further items from starting a second render in the same request.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (this.Page.IsPostBack)
			{
				DropDownList ddl;
				foreach (DataListItem dli in this.dl.Items)
				{
					ddl = (DropDownList)dli.FindControl("ddl");
					if (Client.IsPostBack(ddl))
					{
						this.Update(true, new C.PageInfo(this.Page).ExtendedColumnInfo);
						break;
					}
				}
			}
			// The two labels are rebuilt on every load with view state off, so they always reflect
			// the current user's dictionary.
			this.from.EnableViewState = this.to.EnableViewState = false;
			this.from.InnerText = this.user.Dictionary[373] + ":";
			this.to.InnerText = this.user.Dictionary[985] + ":";
		}

		/// <summary>
		/// Stored HfValue-encoded in an attribute of the h4 heading, so it is rendered to the
		/// client with the control rather than held in a field.
		/// </summary>
		public string Query
		{
			get
			{
				return HfValue.Decode(this.h4.Attributes["query"]);
			}
			set
			{
				this.h4.Attributes["query"] = HfValue.Encode(value);
			}
		}

		public string Filters
		{
			get
			{
				return this.lFilters.Text;
			}
			set
			{
				this.lFilters.Text = value;
			}
		}

		/// <summary>
		/// Kept in view state so the ID of the user's saved-settings row survives postbacks; Update
		/// writes the dates and granularity back to that row when asked to save.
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
		/// Loads settings from view-field info at index i, hides the second cell of every Table1
		/// row and keeps evi, which later decides which QueryBuilder constructor is used.
		/// </summary>
		internal void InitControl(C.ExtendedViewFieldInfo evi, int i)
		{
			foreach (HtmlTableRow htr in this.Table1.Rows)
				htr.Cells[1].Visible = false;

			this.evi = evi;
			this.id = evi.ID(i);
			this.query = evi.Query(i);
			this.color = Parser.ToString(Parser.ToColor(evi.Default(i)));
			this.newrecord = evi.NewRecord(i);
			this.denyopen = evi.DenyOpen(i);
			this.texttype = evi.TextType(i);
			this.type = evi.DefaultType(i);
			this.query1 = evi.Query1(i);
			this.users_vf = evi.users_vf;
			this.user = evi.user;
			this.conn = evi.conn;

			this.h4.EnableViewState = false;
			this.h4.InnerHtml = Html.InNobr(evi.Name(i));

			// Cell width follows the layout: 15 pixels per quarter-hour slot in the hourly grid,
			// 26 pixels per period column otherwise.
			this.cellWidth = this.texttype == 0 ? 15 : 26;
		}

		/// <summary>
		/// Loads settings from column info; evi is left as it was, and the Hidden flag of the
		/// column is what enables new-record clicks here.
		/// </summary>
		internal void InitControl(C.ExtendedColumnInfo eci, int i)
		{
			// The column ID is stored negated, so it never equals a positive view-field ID held in
			// the same field.
			this.id = -eci.ID(i);
			this.query = eci.Query(i);
			this.color = Parser.ToString(Parser.ToColor(eci.Default(i)));
			this.newrecord = eci.Hidden(i);
			this.denyopen = eci.DenyOpen(i);
			this.texttype = eci.TextType(i);
			this.type = eci.DefaultType(i);
			this.query1 = eci.HelpQuery(i);
			this.users_vf = eci.users_vf;
			this.user = eci.user;
			this.conn = eci.conn;

			this.h4.EnableViewState = false;
			this.h4.InnerHtml = Html.InNobr(eci.Name(i));

			this.cellWidth = this.texttype == 0 ? 15 : 26;
		}

		/// <summary>
		/// Sets up a read-only instance from explicit values: active is cleared, new-record clicks
		/// are off and denyopen is forced on.
		/// </summary>
		internal void InitControl(int id, int query, string name, string color, int texttype, int defaulttype,
			int query1, Hashtable users_vf, C.User user, DbConnection conn)
		{
			foreach (HtmlTableRow htr in this.Table1.Rows)
				htr.Cells[1].Visible = false;

			this.active = false;
			this.id = id;
			this.query = query;
			this.color = color;
			this.newrecord = false;
			this.denyopen = true;
			this.texttype = texttype;
			this.type = defaulttype;
			this.query1 = query1;
			this.users_vf = users_vf;
			this.user = user;
			this.conn = conn;

			this.h4.EnableViewState = false;
			this.h4.InnerHtml = Html.InNobr(name);

			this.cellWidth = this.texttype == 0 ? 15 : 26;
		}

		/// <summary>
		/// Lets the view-field info prepare Table1 and the anchor, then renders with no column info
		/// so the QueryBuilder is built from evi.
		/// </summary>
		internal void FillControl(C.ExtendedViewFieldInfo evi, int i)
		{
			evi.SetupFirst(this.Table1, null, this.a, i);
			this.FillControl((C.ExtendedColumnInfo)null);
		}

		/// <summary>
		/// Pads the header cell, lets the column info prepare Table1 with the anchor in the other
		/// argument position, then renders without saving.
		/// </summary>
		internal void FillControl(C.ExtendedColumnInfo eci, int i)
		{
			this.Table1.Rows[1].Cells[2].Style["padding-left"] = "4px";
			eci.SetupFirst(this.Table1, this.a, null, i);
			this.FillControl(eci);
		}

		internal void FillControl(C.ExtendedColumnInfo eci)
		{
			this.Update(false, eci);
		}

		/// <summary>
		/// Builds the whole grid: resolves the query, restores or creates saved settings, works out
		/// granularity, includes the needed columns, clamps the date range, loads rows, renders one
		/// layout, then optionally saves the range and granularity. When save is true the pickers'
		/// dates and the current type are written to the saved-settings row whose ID is in vf.
		/// </summary>
		internal void Update(bool save, C.ExtendedColumnInfo eci)
		{
			// columns1 holds the start and end column database names used for the date condition;
			// columns2 holds the start, end and grouping aliases used to read the loaded rows.
			string[] columns1 = new string[2];
			string[] columns2 = new string[3];

			DataTable all = C.ViewFields.Schedule.Template("TimeTable");
			ArrayList items = new ArrayList();
			ArrayList flush = new ArrayList();

			C.QueryBuilder qb = (evi != null ? new C.QueryBuilder(this.query, false, this.evi, this.user, this.conn, true) : new C.QueryBuilder(this.query, eci, this.user, this.conn, true));
			// A query ID of 0 means no usable query: the message replaces the grid, the date table
			// is hidden and nothing is loaded.
			if (qb.ID == 0)
			{
				this.Update(user.Dictionary[312], null);
				this.DateTable.Visible = false;
				((IDisposable)all).Dispose();
				all = null;
				qb.Dispose();
				qb = null;
				return;
			}

			DbCommand cmd = new DbCommand(this.conn);

			DataRow user_vf;
			int i;
			StringBuilder header;
			StringBuilder columns;
			DataTable defaultColumns;

			if (firstCall && !this.Page.IsPostBack)
			{
				C.Client.InitMenuTable(MenuTable, null, active, conn);

				// Pixel offset used by the menu-positioning script: 33 for an administrator
				// outside preview, otherwise 10, plus 10 more when evi opens in a tab, so at most
				// 43.
				i = (this.user.AdministratorRights && !this.user.Preview ? 33 : 10) + (evi != null && evi.OpenTab ? 10 : 0);
				header = new StringBuilder();
				header.Append("var t = ");
				header.Append(C.Client.ID(this.MenuTable));
				// The scroll handler acts only when the menu is wider than the window, shown by a
				// negative DIF, and not already moving; after the first move it waits 1000 ms
				// before repositioning.
				header.Append("; if (t.Moving == null && t.DIF < 0) { t.Moving = true; var n = 0; if (t.Moved) n = 1000; setTimeout('");
				Client.Try1(header);
				header.Append("var t = ");
				header.Append(C.Client.ID(this.MenuTable, true));
				header.Append(", maxw = ");
				header.Append(C.Client.ID(this.Table1.ClientID + "_Table2", true));
				// The script inside setTimeout shifts the menu by the horizontal scroll minus the
				// offset, kept between 0 and the overflow of the _Table2 grid, and sets its width
				// to the window width minus the offset but no more than the grid width less 2.
				header.Append(".offsetWidth; t.style.marginLeft = Math.min(Math.max(maxw - document.body.clientWidth, 0), Math.max(scrollLeft2() - ");
				header.Append(i);
				header.Append(", 0)); t.width = Math.min(document.body.clientWidth - ");
				header.Append(i);
				header.Append(", maxw - 2); t.Moving = null; t.Moved = true;");
				Client.Try2(header);
				header.Append("', n); }");

				conn.ClientEvents.OnScroll.Append(header);

				// On load DIF is computed as window width minus offset minus menu width, then the
				// same repositioning code runs once.
				Client.Try1(conn.ClientEvents.OnLoad);
				conn.ClientEvents.OnLoad.Append("var t = ");
				conn.ClientEvents.OnLoad.Append(C.Client.ID(this.MenuTable));
				conn.ClientEvents.OnLoad.Append("; t.DIF = document.body.clientWidth - ");
				conn.ClientEvents.OnLoad.Append(i);
				conn.ClientEvents.OnLoad.Append(" - t.offsetWidth; ");
				conn.ClientEvents.OnLoad.Append(header);
				Client.Try2(conn.ClientEvents.OnLoad);

				this.ibRefresh.Visible = this.active;
				if (this.ibRefresh.Visible)
					this.ibRefresh.ToolTip = this.user.Dictionary[773];

				this.hl.Visible = this.active && eci == null;
				if (this.hl.Visible)
				{
					this.hl.NavigateUrl = "PrintControl.aspx?" + Security.Encrypt("id=" + id, C.Security.key_Print, C.Security.IV);
					this.hl.ToolTip = this.user.Join("", user.Dictionary[752], "...");
				}

				// The date pickers appear only when the query has a date column and the date-scale
				// layout is used.
				this.DateTable.Visible = (qb.DateColumnInfo.ID != 0 && texttype != 0);
				if (this.DateTable.Visible)
				{
					this.d2.Time = this.d1.Time = false;
					this.d1.SetDay(1);

					C.FilterAnalyzer.Fill(this.period, this.user);
                    // The query's From and To expressions are evaluated into dates; if either
                    // fails to evaluate or parse, that picker keeps its current value.
                    try
                    {
                        string s1 = qb.From;
                        C.StringAnalyzer.Eval(ref s1, null, null, null, null, null, false, false, user, conn);
                        this.d1.Value = Parser.ToDateTime2(s1);
                    }
                    catch
                    { }
                    try
                    {
                        string s2 = qb.To;
                        C.StringAnalyzer.Eval(ref s2, null, null, null, null, null, false, false, user, conn);
                        this.d2.Value = Parser.ToDateTime2(s2);
                    }
                    catch
                    { }

					this.d1.OnChange = this.d2.OnChange = C.Client.ClickButton(this.btRefresh);
					// Choosing a period whose value is '0' does nothing; any other value clicks
					// the hidden refresh button so the page renders again.
					this.period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + C.Client.ddl_ClickButton(this.btRefresh) + " } return false;";
				}

                // Saved settings override the granularity and the start date; the end date is
                // restored only when the query allows it to be saved, and both dates must be
                // non-null before either is restored.
                user_vf = Data.DataRow(this.users_vf, qb.ID);
				if (user_vf != null)
				{
					this.vf = (int)user_vf["id"];
					this.type = Parser.ToInt32(user_vf["currentpageindex"]);
					if (user_vf["fromdate"] != DBNull.Value && user_vf["todate"] != DBNull.Value)
					{
						this.d1.Value = (DateTime)user_vf["fromdate"];
                        if (qb.SaveTo)
						    this.d2.Value = (DateTime)user_vf["todate"];
					}
				}
				else
				{
					// With no saved row yet, a new one is inserted for this user and query with
					// the current granularity, and its new ID is kept in vf for later saves.
					DataSaver ds = new DataSaver("susers_vf", 0, cmd);
					ds.Add("userid", this.user.ID);
					ds.Add("query", qb.ID);
					ds.Add("currentpageindex", this.type);
					this.vf = ds.Execute();
				}

                // The assignment both shows or hides the menu cells that hold the period links and
                // tests the result, so the links are only labelled in the date-scale layout.
                if (this.MenuTable.Rows[1].Cells[1].Visible = this.MenuTable.Rows[0].Cells[1].Visible = (this.texttype != 0))
				{
					this.lbtDay.Text = user.Dictionary[1159];
					this.lbtWeek.Text = user.Dictionary[1158];
					this.lbtMonth.Text = user.Dictionary[1157];
					this.lbtYear.Text = user.Dictionary[1156];

					// The link for the current granularity is disabled to mark it; values outside
					// 0 to 3 leave the links' enabled states unchanged.
					switch (this.type)
					{
						case 0:
							this.lbtDay.Enabled = false;
							this.lbtWeek.Enabled = true;
							this.lbtMonth.Enabled = true;
							this.lbtYear.Enabled = true;
							break;
						case 1:
							this.lbtDay.Enabled = true;
							this.lbtWeek.Enabled = false;
							this.lbtMonth.Enabled = true;
							this.lbtYear.Enabled = true;
							break;
						case 2:
							this.lbtDay.Enabled = true;
							this.lbtWeek.Enabled = true;
							this.lbtMonth.Enabled = false;
							this.lbtYear.Enabled = true;
							break;
						case 3:
							this.lbtDay.Enabled = true;
							this.lbtWeek.Enabled = true;
							this.lbtMonth.Enabled = true;
							this.lbtYear.Enabled = false;
							break;
					}
				}
			}
			else
			{
				// On postbacks and later calls the granularity comes from the disabled period
				// link; if none is disabled, type keeps the value set by InitControl.
				if (texttype != 0)
				{
					if (!this.lbtDay.Enabled)
						type = 0;
					else if (!this.lbtWeek.Enabled)
						type = 1;
					else if (!this.lbtMonth.Enabled)
						type = 2;
					else if (!this.lbtYear.Enabled)
						type = 3;
				}
			}

			header = new StringBuilder();
			columns = new StringBuilder();

			int colspan = 0;
            this.count = 0;

            // The color, ID and owner columns are added so each loaded row carries what the
            // rendered bars need.
            if (qb.ColorColumnInfo.ID != 0)
                qb.Include(qb.ColorColumnInfo);

            qb.IncludeIds();
            qb.IncludeOwners();

            ArrayList days = new ArrayList();
            ArrayList members = new ArrayList();

			C.ColumnInfo current = null;
			int form = 0;

            // Each default-column row adds a column by role: 0 start, 1 end, 5 grouping value, 2
            // day data, 3 member data.
            foreach (DataRow dr in (defaultColumns = C.DefaultColumns.Get(qb, this.user, this.conn)).Rows)
            {
                switch (Parser.ToInt32(dr["ctype"]))
                {
                    case 0:
                        qb.Include(columns1[0] = dr["dbname2"].ToString(), columns2[0] = dr["alias"].ToString());
                        // form is read only from the start-column row, so a grouping row met
                        // earlier sees form 0.
                        form = Parser.ToInt32(dr["form"]);
						break;
                    case 1:
                        qb.Include(columns1[1] = dr["dbname2"].ToString(), columns2[1] = dr["alias"].ToString());
						break;
                    case 5:
                        qb.Include(dr["dbname2"].ToString(), columns2[2] = dr["alias"].ToString());
                        // When the grouping column sits on a different form than the start column,
                        // the first join with a column on the start column's form supplies
                        // current, whose alias later pairs with the grouping alias in GroupValues.
                        if (Parser.ToInt32(dr["form"]) != form && qb.Joins != null && qb.Joins.Count != 0)
                        {
                            C.ColumnInfo c1, c2;
                            foreach (DataRow dr2 in qb.Joins)
                            {
                                c1 = new C.ColumnInfo(Parser.ToInt32(dr2["c1"]), false, conn);
                                c2 = new C.ColumnInfo(Parser.ToInt32(dr2["c2"]), false, conn);
								if (c1.Form == form)
								{
                                    qb.Include(current = c1);
									break;
								}
								else if (c2.Form == form)
								{
                                    qb.Include(current = c2);
									break;
								}
							}
						}
						break;
                    case 2:
                        days.Add(dr);
                        qb.Include(dr);
						break;
                    case 3:
                        members.Add(dr);
                        qb.Include(dr);
						break;
				}
            }

            C.FilterAnalyzer fa = new C.FilterAnalyzer(qb, this.dl, this.d1, this.d2, firstCall, this.user, this.conn);
            C.FilterAnalyzer.Eval(this.period, this.d1, this.d2);

            fa.AllowAjax = !DomLib.IsOperaMini;

            // The end date is clamped per granularity: at most one year minus a day after the
            // start for days, seven years for weeks and twenty for months, with no upper cap for
            // years. It is also raised to at least one month after the start; with a start on the
            // 10th and an end on the 20th, the end becomes the 10th of the next month.
            if (qb.DateColumnInfo.ID != 0 && texttype != 0)
            {
                if (type == 0)
                {
                    DateTime max = this.d1.Value.AddYears(1).AddDays(-1);
                    if (this.d2.Value > max)
                        this.d2.Value = max;
                }
                else if (type == 1)
                {
                    DateTime max = this.d1.Value.AddYears(7).AddDays(-1);
                    if (this.d2.Value > max)
                        this.d2.Value = max;
                }
                else if (type == 2)
                {
                    DateTime max = this.d1.Value.AddYears(20).AddDays(-1);
                    if (this.d2.Value > max)
                        this.d2.Value = max;
                }
                DateTime max2 = this.d1.Value.AddMonths(1);
                if (this.d2.Value < max2)
                    this.d2.Value = max2;

                // One day is added to the end so records on the last chosen day still fall inside
                // the condition.
                qb.IncludeDateCondition(columns1, this.d1.Value, this.d2.Value.AddDays(1));
            }

			// The query stored on the heading includes the user condition, while the query
			// actually loaded below uses only DbCondition; the user condition is applied
			// afterwards as a view filter.
			Query = qb.GetQuery(0, true, qb.DbCondition.ToString() + qb.DbUserCondition.ToString(), qb.SortColumnInfo, qb.SortDirection);

			DataTable evidence;
			try
			{
                evidence = Data.Get_Infinite(qb.GetQuery(0, false, qb.DbCondition.ToString(), qb.SortColumnInfo, qb.SortDirection), conn);
				this.h4.Attributes["queryTime"] = this.user.FormatTimeSpan(this.conn.LastQueryDuration);
				evidence.Columns.Add("text");
				evidence.Columns.Add("color");
			}
			catch (Exception error)
			{
				// A load failure shows the exception message in place of the grid and stops
				// rendering.
				this.Update(error.Message, null);
				return;
			}

			if (qb.Distinct)
				C.DataSaverSynchro.DistinctEntries(evidence);

			// Rows with no start value are filtered out, since both layouts place rows by their
			// start.
			qb.ViewUserCondition.Append(" AND " + columns2[0] + " IS NOT NULL");
			DataView dv = qb.DataView(evidence, qb.ViewUserCondition.ToString(), qb.SortColumnInfo, null, qb.SortDirection);

			// Each visible row becomes one row of the template table; the layouts below read its
			// from, to, title, text and color values.
			for (i = 0; i < dv.Count; i++)
				all.Rows.Add(C.ViewFields.Schedule.Row(this.Page, this.id, "TimeTable", false, dv, i, all, columns2,
					null, this.active, this.denyopen, this.color, false, !(this.texttype == 0), qb, days, members, this.user, this.conn));

			DateTime minday = System.DateTime.Today;
			DateTime maxday = System.DateTime.Today;
			int cells = 0;
			DateTime time1, time2;

			// Hourly layout: 14 hours from 7 to 21 split into 4 quarter-hour slots gives 56 slot
			// columns, with each header cell spanning 4 slots.
			if (texttype == 0)
			{
				int hour1 = 7;
				int hour2 = 21;
				int hours = hour2 - hour1;
				int koef = 4;
				int hours2 = hours * koef;

				this.Header(columns, header, DateTime.MinValue, hours2);

				for (i = 0; i < hours; i++)
				{
					header.Append("<td class=\"gr gt2 tt\" colSpan=\"");
					header.Append(koef);
					header.Append("\" width=\"");
					header.Append(koef * this.cellWidth);
					header.Append("\"");
					if (i == hours - 1)
						header.Append(" style=\"border-right: #848a94 1px solid;\"");
					header.Append("><div style=\"");
					if (DateTime.Now.Hour >= hour1 + i && DateTime.Now.Hour < hour1 + i + 1)
						header.Append("font-weight: bold;");
					header.Append("width:");
					// Div width for an hour spanning 4 slots: 4 × (15 + 1) − 1 − 10 = 53 pixels at
					// the hourly cell width.
					header.Append(koef * (this.cellWidth + 1) - 1 - 10);
					header.Append("px\">");
					header.Append(hour1 + i);
					header.Append(" - ");
					header.Append(hour1 + i + 1);
					header.Append("</div></td>");
				}
				header.Append("</tr>");

				// Week (hourly) mode anchors on the Monday of the first visible record's date;
				// with no records it uses the Monday of the current week.
				DateTime monday = dv.Count == 0 ? Parser.Monday(DateTime.Today) : Parser.Monday((DateTime)dv[0][columns2[0]]);
				// Five weekday rows by default; time1 and time2 briefly hold the Saturday and
				// Sunday of the anchor week, and any record starting on either day adds two rows.
				int rows = 5;
				time1 = monday.AddDays(5);
				time2 = monday.AddDays(6);

				foreach (DataRow dr in all.Rows)
				{
					DateTime d1 = (DateTime)dr["from"];
					DateTime d2 = d1.Date;
					if (d2 == time1 || d2 == time2)
					{
						rows += 2;
						break;
					}
				}

				for (i = 0; i < rows; i++)
				{
					string day = "";

					switch (i)
					{
						case 0:
							day = user.Dictionary[589];
							break;
						case 1:
							day = user.Dictionary[999];
							break;
						case 2:
							day = user.Dictionary[1049];
							break;
						case 3:
							day = user.Dictionary[980];
							break;
						case 4:
							day = user.Dictionary[372];
							break;
						case 5:
							day = user.Dictionary[818];
							break;
						case 6:
							day = user.Dictionary[941];
							break;
					}

					// Each day row starts at 7:00 on its own date and walks the 56 slots in
					// 15-minute steps; the final Flush writes the last pending cell with a right
					// border.
					DateTime monday2 = monday.AddDays(i);
					time1 = new DateTime(monday2.Year, monday2.Month, monday2.Day, hour1, 0, 0);
					time2 = time1.AddMinutes(15);

					this.Column_0(header, flush, ref colspan, i, day, rows);

					DateTime previous = time1;
					for (int j = 0; j < hours2; j++)
					{
						this.Column_1(header, time1, time2, all, items, flush, ref colspan, i, "", "", j, rows, koef, previous);
						previous = time1;
						time1 = time1.AddMinutes(15);
						time2 = time2.AddMinutes(15);
					}
					this.Flush(header, flush, ref colspan, i, "", "", hours2 - 1, rows, true, koef, previous);
					header.Append("</tr>");
				}

				header.Append("</table>");
			}
			else
			{
				int step = 1;

				// Date-scale layout with a date column: the range comes from the pickers, an end
				// before the start is pulled up to the start, and records are clipped to one day
				// before the start and 23:59 of the day after the end.
				if (qb.DateColumnInfo.ID != 0)
				{
					minday = this.d1.Value;
					maxday = this.d2.Value;
					if (maxday < minday)
						this.d2.Value = maxday = minday;

					DateTime max = minday.AddDays(-1);
					DateTime max2 = maxday.AddDays(1);
					max2 = new DateTime(max2.Year, max2.Month, max2.Day, 23, 59, 0);
					foreach (DataRow dr in all.Rows)
					{
						if ((DateTime)dr["from"] < max)
							dr["from"] = max;
						if ((DateTime)dr["to"] > max2)
							dr["to"] = max2;
					}
				}
				else
				{
					// Without a date column the range spans the earliest start date and latest end
					// date of the records, and stays at today when there are none, then is capped
					// per granularity as above.
					if (all.Rows.Count != 0)
					{
						minday = System.DateTime.MaxValue;
						maxday = System.DateTime.MinValue;
						foreach (DataRow dr in all.Rows)
						{
							DateTime d1 = (DateTime)dr["from"];
							DateTime d2 = d1.Date;
							if (d2 < minday)
								minday = d2;
							d1 = (DateTime)dr["to"];
							d2 = d1.Date;
							if (d2 > maxday)
								maxday = d2;
						}
					}

					if (type == 0)
					{
						DateTime max = minday.AddYears(1).AddDays(-1);
						if (maxday > max)
						maxday = max;
					}
					else if (type == 1)
					{
					    DateTime max = minday.AddYears(7).AddDays(-1);
					    if (maxday > max)
							maxday = max;
					}
					else if (type == 2)
					{
					    DateTime max = minday.AddYears(20).AddDays(-1);
					    if (maxday > max)
							maxday = max;
					}
				}

				// The range is snapped to whole periods and padded by one period on each side. For
				// weeks a Wednesday start becomes the Monday one week earlier and the end becomes
				// the Sunday of its week plus seven days; years run from the first of January a
				// year early to the last of December a year late.
				switch (type) {
					case 1:
						minday = Parser.Monday(minday);
						minday = minday.AddDays(-7);
						maxday = Parser.Monday(maxday);
						maxday = maxday.AddDays(6);
						maxday = maxday.AddDays(7);
						break;
					case 2:
						minday = new DateTime(minday.Year, minday.Month, 1);
						minday = minday.AddMonths(-1);
                    	maxday = new DateTime(maxday.Year, maxday.Month, 1);
						maxday = maxday.AddMonths(1);
						maxday = maxday.AddDays(-1);
						maxday = maxday.AddMonths(1);
						break;
					case 3:
						minday = new DateTime(minday.Year, 1, 1);
						minday = minday.AddYears(-1);
						maxday = new DateTime(maxday.Year, 12, 31);
						maxday = maxday.AddYears(1);
						break;
					default:
						// Only the day granularity loads the holiday row filter, because only day
						// headers look up holiday names.
						C.Moduls.Holidays.LoadRowFilter(null, null, this.user, this.conn);
						minday = minday.AddDays(-1);
						maxday = maxday.AddDays(1);
						break;
				}

				// Counts columns by stepping one period at a time through the inclusive range; in
				// day mode with equal start and end, padding gives three cells.
				for (DateTime date = minday; date <= maxday; )
				{
					cells++;
					switch (type)
					{
						case 1:
							date = date.AddDays(7);
							break;
						case 2:
							date = date.AddMonths(1);
							break;
						case 3:
							date = date.AddYears(1);
							break;
						default:
							date = date.AddDays(1);
							break;
					}
				}

				this.Header(columns, header, minday, cells);
				DateTime day;

				for (day = minday, i = 0; i < cells; i++)
				{
					header.Append("<td class=\"gr gt2 tt\"");
					if (type == 0)
					{
						// Holiday days get the holiday name as a tooltip with quotes escaped, a
						// help cursor and a red-tinted color.
						string holiday = this.conn.Holidays.Name(day);
						if (holiday != null)
						{
							header.Append(" title=\"");
							header.Append(holiday.Replace("\"", "&quot;"));
							header.Append("\" style=\"cursor: help; color: #ff8080;");
							if (i == cells - 1)
								header.Append("border-right: #848a94 1px solid;");
							header.Append("\"");
						}
						else if (i == cells - 1)
							header.Append(" style=\"border-right: #848a94 1px solid;\"");
					}
					else if (type == 1)
					{
						header.Append(" style=\"cursor:help;");
						if (i == cells - 1)
							header.Append("border-right: #848a94 1px solid;");
						header.Append("\" title=\"");
						header.Append(user.FormatDate(day));
						header.Append(" - ");
						header.Append(user.FormatDate(day.AddDays(6)));
						header.Append("\"");
					}
					else if (type == 2)
					{
						header.Append(" style=\"cursor:help;");
						if (i == cells - 1)
							header.Append("border-right: #848a94 1px solid;");
						header.Append("\" title=\"");
						header.Append(user.FormatDate(day));
						header.Append(" - ");
						header.Append(user.FormatDate(day.AddMonths(1).AddDays(-1)));
						header.Append("\"");
					}
					else if (i == cells - 1)
						header.Append(" style=\"border-right: #848a94 1px solid;\"");
					header.Append("><div style=\"");
					if (this.IsToday(day))
						header.Append("font-weight: bold;");
					header.Append("width:");
					header.Append(cellWidth - 10);
					header.Append("px\">");
					switch (type)
					{
						default:
							header.Append(day.ToString("dd"));
							day = day.AddDays(1);
							break;
						case 1:
							// Week columns show the week number of the column's first day; month
							// columns show the two-digit month and year columns the two-digit
							// year.
							header.Append(Parser.FormatInt32(Parser.ToWeek(day)));
							day = day.AddDays(7);
							break;
						case 2:
							header.Append(day.ToString("MM"));
							day = day.AddMonths(1);
							break;
						case 3:
							header.Append(day.ToString("yy"));
							day = day.AddYears(1);
							break;
					}
					header.Append("</div></td>");
				}
				header.Append("</tr>");


				// With no rows and no new-record clicks, a single message row spans all period
				// columns plus the label column.
				if (dv.Count == 0 && !this.newrecord)
				{
					header.Append("<tr><td class=\"gempty\" colSpan=\"");
					header.Append(cells + 1);
					header.Append("\" style=\"border-top: #848a94 1px solid; border-right: #848a94 1px solid; border-left: #848a94 1px solid;\"><nobr>");
					header.Append(this.user.Dictionary[661]);
					header.Append("</nobr></td></tr>");
				}
				else
				{
					// With a grouping column, GroupValues yields two parallel lists, the shown
					// value and the value passed to new records; without one, a single unlabeled
					// row takes every record because Column_1 skips the title test for an empty
					// value.
					ArrayList[] uniqueColumns = columns2[2] == null ? null : qb.GroupValues(dv, columns2[2], current == null ? columns2[2] : current.Alias, query1);
					for (int l = (uniqueColumns == null ? 1 : uniqueColumns[0].Count), k = 0; k < l; k++)
					{
						string value = uniqueColumns == null ? "" : uniqueColumns[0][k].ToString();
						string value2 = uniqueColumns == null ? "" : uniqueColumns[1][k].ToString();
						// The first slot of each row covers one period from the padded start,
						// half-open at its end.
						time1 = minday;
						switch (type)
						{
							case 1:
								time2 = time1.AddDays(7);
								break;
							case 2:
								time2 = time1.AddMonths(1);
								break;
							case 3:
								time2 = time1.AddYears(1);
								break;
							default:
								time2 = time1.AddDays(1);
								break;
						}

						// Column_0 opens the row and resets the pending list and colspan, so each
						// row's merging starts fresh.
						this.Column_0(header, flush, ref colspan, k, value, l);

						DateTime previous = time1;
						for (int j = 0; j < cells; j++)
						{
							this.Column_1(header, time1, time2, all, items, flush, ref colspan, k, value, value2, j, l, step, previous);
							previous = time1;
							switch (type)
							{
								case 1:
									time1 = time1.AddDays(7);
									time2 = time2.AddDays(7);
									break;
								case 2:
									time1 = time1.AddMonths(1);
									time2 = time2.AddMonths(1);
									break;
								case 3:
									time1 = time1.AddYears(1);
									time2 = time2.AddYears(1);
									break;
								default:
									time1 = time1.AddDays(1);
									time2 = time2.AddDays(1);
									break;
							}
						}
						this.Flush(header, flush, ref colspan, k, value, value2, cells - 1, l, true, step, previous);
						header.Append("</tr>");
					}
				}
				header.Append("</table>");
			}

			// Shows how many record entries were written against how many rows were loaded.
			this.lCount.Text = user.Join(" / ", this.count, all.Rows.Count);

			fa.Save(this.dl, dv, this.conn.ClientEvents, this.firstCall, cmd);
			this.Filters = fa.Filters;

			if (save)
			{
				DataSaver ds2 = new DataSaver("susers_vf", vf, cmd);
				ds2.Add("fromdate", this.d1.Value);
				ds2.Add("todate", this.d2.Value);
				ds2.Add("currentpageindex", this.type);
				ds2.Execute();
			}

			// The table start and header opening go to l1, and the remaining header and body rows
			// go to l2.
			this.Update(columns.ToString(), header.ToString());

			// Unless new-record clicks are on, the period links' cells are shown again only for
			// the date-scale layout after every render.
			if (!this.newrecord)
				this.MenuTable.Rows[1].Cells[1].Visible = this.MenuTable.Rows[0].Cells[1].Visible = (this.texttype != 0);

			// The generated _Go function asks for confirmation, puts the clicked date into hf and
			// the group value into hf2 when given, then clicks the refresh button so
			// btRefresh_Click can create the record.
			if (this.newrecord || this.texttype != 0)
			{
				header = new StringBuilder();
				Client.JavaScript1(header);
				if (this.newrecord)
				{
					header.Append("function ");
					header.Append(this.hf.ClientID);
					header.Append("_Go(v1, v2) { if (confirm2('");
					header.Append(Client.Text(this.user.Dictionary[200]));
					header.Append("')) { ");
					header.Append(C.Client.ID(this.hf));
					header.Append(".value = v1; if (v2 != null) ");
					header.Append(C.Client.ID(this.hf2));
					header.Append(".value = v2; ");
					header.Append(C.Client.ClickButton(this.btRefresh));
					header.Append(" } }");
				}
				Client.JavaScript2(header);
				this.l.Text = header.ToString();
			}

			((IDisposable)all).Dispose();
			all = null;
			qb.Dispose();
			qb = null;
			((IDisposable)defaultColumns).Dispose();
			defaultColumns = null;
			((IDisposable)dv).Dispose();
			dv = null;
			((IDisposable)evidence).Dispose();
			evidence = null;
			cmd.Dispose();
			// Clearing firstCall makes any further Update in this request skip the one-time setup
			// and read the granularity from the period links.
			this.firstCall = false;
		}

		/// <summary>
		/// The argument is not used; rendering passes null column info, so the QueryBuilder choice
		/// rests on the evi field alone.
		/// </summary>
		internal void Update(C.ExtendedViewFieldInfo evi)
		{
			this.Update(false, null);
		}

		internal void Update(C.ExtendedColumnInfo eci)
		{
			this.Update(false, eci);
		}

		/// <summary>
		/// With no second value the first is shown as a message and the menu table is hidden;
		/// otherwise the two strings are the grid's opening and body.
		/// </summary>
		private void Update(string value1, string value2)
		{
			if (value2 == null)
			{
				this.l1.Text = value1;
				this.MenuTable.Visible = false;
				this.l2.Text = "";
			}
			else
			{
				this.l1.Text = value1;
				this.MenuTable.Visible = true;
				this.l2.Text = value2;
			}

			// An inactive control always hides the date pickers and the filter list, whichever
			// branch ran.
			if (!active)
			{
				this.DateTable.Visible = false;
				C.FilterAnalyzer.HideFilters(this.dl);
			}
		}

		/// <summary>
		/// Writes into two builders: sb1 opens the grid table with one sizing cell per column and
		/// starts a full-width top cell; sb2 closes that cell and writes the header label plus, for
		/// day, week and month, an upper header row grouping the columns.
		/// </summary>
		private void Header(StringBuilder sb1, StringBuilder sb2, DateTime mindate, int cells)
		{
			sb1.Append("<table id=\"");
			sb1.Append(this.Table1.ClientID);
			sb1.Append("_Table2\" cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"border-bottom: #848a94 1px solid\">");
			// The first row holds only empty cells whose width attributes fix each column at
			// cellWidth, plus an empty cell for the label column.
			sb1.Append("<tr><td></td>");
			for (int i = 0; i < cells; i++)
			{
				sb1.Append("<td width=\"");
				sb1.Append(this.cellWidth);
				sb1.Append("\"></td>");
			}

			sb1.Append("</tr><tr><td class=\"gt\" colSpan=\"");
			sb1.Append(cells + 1);
			sb1.Append("\" style=\"border-top: #848a94 1px solid; border-right: #848a94 1px solid; border-left: #848a94 1px solid;\">");

			sb2.Append("</td></tr><tr><td");
			// The label cell spans two rows only when an upper grouping row follows, which happens
			// for day, week and month in the date-scale layout.
			if (this.texttype != 0)
				if (this.type == 0 || this.type == 1 || this.type == 2)
					sb2.Append(" rowSpan=\"2\"");
			sb2.Append(" class=\"gr gt2 tt\">");

			if (texttype == 0)
				sb2.Append("&nbsp;");
			else
			{
				switch (this.type)
				{
					default:
						sb2.Append(this.user.Dictionary[240]);
						break;
					case 1:
						sb2.Append(this.user.Dictionary[1051]);
						break;
					case 2:
						sb2.Append(this.user.Dictionary[590]);
						break;
					case 3:
						sb2.Append(this.user.Dictionary[1062]);
						break;
				}
			}

			sb2.Append("</td>");

			if (this.texttype != 0)
			{
				if (type == 0 || type == 1 || type == 2)
				{
					string text1;
					string text2;
					// l counts how many consecutive columns share the same upper label; a cell
					// with that colspan is written when the label changes after stepping or at the
					// last column.
					int l = 1;
					for (int m = 0; m < cells; m++)
					{
						switch (type)
						{
							default:
								text1 = mindate.ToString("yyyy") + " / " + mindate.ToString("MM");
								break;
							case 1:
								// A December date whose week number is 1 is counted under the next
								// year, so that week joins the next year's group.
								text1 = (mindate.Month == 12 && Parser.ToWeek(mindate) == 1 ? mindate.Year + 1 : mindate.Year).ToString();
								break;
							case 2:
								text1 = mindate.Year.ToString();
								break;
						}
						switch (type)
						{
							default:
								mindate = mindate.AddDays(1);
								break;
							case 1:
								mindate = mindate.AddDays(7);
								break;
							case 2:
								mindate = mindate.AddMonths(1);
								break;
						}
						switch (type)
						{
							default:
								text2 = mindate.ToString("yyyy") + " / " + mindate.ToString("MM");
								break;
							case 1:
								text2 = (mindate.Month == 12 && Parser.ToWeek(mindate) == 1 ? mindate.Year + 1 : mindate.Year).ToString();
								break;
							case 2:
								text2 = mindate.Year.ToString();
								break;
						}

						if (text1 != text2 || m == cells - 1)
						{
							sb2.Append("<td class=\"gr gt2 tt\" colSpan=\"");
							sb2.Append(l);
							sb2.Append("\"");
							if (m == cells - 1)
								sb2.Append(" style=\"border-right: #848a94 1px solid;\"");
							sb2.Append("><nobr>");

							// Runs of one or two columns at either edge are too narrow for the
							// full label: Substring(7) cuts the "yyyy / MM" label down to its two
							// month digits, and Substring(2) keeps the last two digits of a year.
							if (l == 1 || l == 2)
							{
								if (m == 0 || m == cells - 1)
								{
									switch (type)
									{
										default:
											sb2.Append(text1.Substring(7));
											break;
										case 1:
										case 2:
											sb2.Append(text1.Substring(2));
											break;
									}
								}
								else
								{
									sb2.Append(text1);
								}
							}
							else
							{
								sb2.Append(text1);
							}
							sb2.Append("</nobr></td>");

							l = 1;
						}
						else
							l++;
					}
					// Ends the upper row and opens the lower row into which the caller writes one
					// cell per column.
					sb2.Append("</tr><tr>");
				}
			}
		}

		/// <summary>
		/// Starts a grid row with its label cell, translating a non-empty value or writing a
		/// non-breaking space, then clears the pending list and sets colspan to 1 for the row's
		/// first slot.
		/// </summary>
		private void Column_0(StringBuilder sb, ArrayList flush, ref int colspan, int i, string value, int rows)
		{
			sb.Append("<tr><td align=\"center\" class=\"gfc tt\"");
			if (texttype == 0)
				sb.Append(" height=\"45\"");
			sb.Append(" style=\"padding: 0px 5px 1px 5px\"><nobr>");
			sb.Append(value.Length == 0 ? "&nbsp;" : user.Translate(value));
			sb.Append("</nobr></td>");
		
			flush.Clear();
			colspan = 1;
		}

		/// <summary>
		/// Decides for one slot whether the pending cell grows by one column or is written out,
		/// then adds the slot's items to the pending list. Pending items are either template rows
		/// or DateTime pairs that mark empty slots.
		/// </summary>
		private void Column_1(StringBuilder sb, DateTime date1, DateTime date2, DataTable all, ArrayList items,
			ArrayList flush, ref int colspan, int i, string value, string value2, int j, int rows, int koef, DateTime actualDate)
		{
			items.Clear();
			foreach (DataRow dr in all.Rows)
			{
				// A row matches when its title equals the row's group value, or always when that
				// value is empty, and when its span overlaps the half-open slot: it ends after the
				// slot start and starts before the slot end.
				if (value.Length == 0 || dr["title"].ToString() == value)
					if (!((DateTime)dr["to"] <= date1) && !((DateTime)dr["from"] >= date2))
						items.Add(dr);
			}
			// An empty slot is represented by a new pair of its bounds; since each pair is a new
			// array, Contains never matches it, so the type tests below treat any two pairs as the
			// same empty run.
			if (items.Count == 0)
				items.Add(new DateTime[] { date1, date2 });

			if (flush.Count > 0)
			{
				bool contain = false;
				foreach (object item in flush)
				{
					if (items.Contains(item))
						contain = true;
					else if (item is DateTime[])
						foreach (object item2 in items)
							if (item2 is DateTime[])
							{
								contain = true;
								break;
							}

					if (contain)
						break;
				}

				// The pending cell is written when no pending item continues into this slot. It is
				// also written when it is empty or its first record has no text and j is a
				// multiple of koef, so in the hourly grid empty runs break on each hour; with a
				// step of 1 they break at every column.
				if (!contain || (flush[0] is DateTime[] || ((DataRow)flush[0])["text"].ToString().Length == 0) && j % koef == 0)
					this.Flush(sb, flush, ref colspan, i, value, value2, j, rows, false, koef, actualDate);
				else
					colspan++;
			}

			// Only items not already pending are added, and at most one empty-slot pair is kept,
			// so a record spanning slots 3 to 5 stays one entry while colspan grows to 3.
			foreach (object item in items)
			{
				bool contain = false;
				if (flush.Contains(item))
					contain = true;
				else if (item is DateTime[])
					foreach (object item2 in flush)
						if (item2 is DateTime[])
						{
							contain = true;
							break;
						}

				if (!contain)
					flush.Add(item);
			}
		}

		/// <summary>
		/// Writes the pending items as one table cell of colspan columns, then clears the list and
		/// resets colspan to 1.
		/// </summary>
		private void Flush(StringBuilder sb, ArrayList flush, ref int colspan, int i, string value, string value2, int j, int rows, bool rightBorder, int koef, DateTime actualDate)
		{
			sb.Append("<td class=\"tt\"");
			if (colspan > 1)
			{
				sb.Append(" colSpan=\"");
				sb.Append(colspan);
				sb.Append("\"");
			}
			sb.Append(" style=\"");

			if (rightBorder)
			{
				sb.Append("border-right: #848a94 1px solid;");
			}

            if (this.texttype != 0)
            {
                string color = null;

				// A single-column cell is tinted for today or a weekend day; the tint also colors
				// empty bars below.
				if (colspan == 1)
				{
					if (this.IsToday(actualDate))
						color = "#ffffea";
					else if (this.IsWeekend(actualDate))
						color = "#f1f1f1";
					if (color != null)
					{
						sb.Append("background-color: ");
						sb.Append(color);
						sb.Append(";");
					}
				}
                sb.Append("\" valign=\"top\">");

                DateTime date1, date2, date3, date4;
                DateTime minDate = System.DateTime.MaxValue;
                DateTime maxDate = System.DateTime.MinValue;
                
                // With several pending items, the overall span is widened to whole periods so each
                // bar can be offset within it; with one item, minDate stays MaxValue and maxDate
                // MinValue, so neither padding loop runs and the bar fills the cell.
                if (flush.Count > 1)
				{
					foreach (object item in flush)
					{
						date1 = (item is DateTime[] ? ((DateTime[])item)[0] : ((DateTime)((DataRow)item)["from"]).Date);
						if (date1 < minDate)
							minDate = date1;
						date1 = (item is DateTime[] ? ((DateTime[])item)[1] : ((DateTime)((DataRow)item)["to"]).Date);
						if (date1 > maxDate)
							maxDate = date1;
					}
					switch (type)
					{
						case 1:
							minDate = Parser.Monday(minDate);
							maxDate = Parser.Monday(maxDate);
							maxDate = maxDate.AddDays(6);
							break;
						case 2:
							minDate = new DateTime(minDate.Year, minDate.Month, 1);
							maxDate = new DateTime(maxDate.Year, maxDate.Month, 1);
							maxDate = maxDate.AddMonths(1);
							maxDate = maxDate.AddDays(-1);
							break;
						case 3:
							minDate = new DateTime(minDate.Year, 1, 1);
							maxDate = new DateTime(maxDate.Year, 12, 31);
							break;
					}
				}

                int nrow = 0;
				foreach (object value3 in flush)
				{
					bool isRow = value3 is DataRow;
					if (isRow)
						count++;

					date1 = minDate;
					date4 = maxDate;
					date2 = minDate;
					date3 = maxDate;
					int free = 0;
					int free2 = 0;

					if (flush.Count > 1)
					{
						date2 = (DateTime)((DataRow)value3)["from"];
						date2 = date2.Date;
						date3 = (DateTime)((DataRow)value3)["to"];
						date3 = date3.Date;
						switch (type)
						{
							case 1:
								date2 = Parser.Monday(date2);
								date3 = Parser.Monday(date3);
								date3 = date3.AddDays(6);
								break;
							case 2:
								date2 = new DateTime(date2.Year, date2.Month, 1);
								date3 = new DateTime(date3.Year, date3.Month, 1);
								date3 = date3.AddMonths(1);
								date3 = date3.AddDays(-1);
								break;
							case 3:
								date2 = new DateTime(date2.Year, 1, 1);
								date3 = new DateTime(date3.Year, 12, 31);
								break;
						}
					}

					// Writes one blank period-wide block, tinted and clickable like a slot, for
					// each period before the item's own start; free counts them.
					while (date1 < date2)
					{
						if (free == 0 && nrow != 0)
						{
							sb.Append("<br>");
						}

						sb.Append("<div style=\"float: left;");
						if (free == 0)
						{
							sb.Append("clear: left;");
						}
						if (this.IsToday(date1))
							sb.Append("background-color: #ffffea;");
						else if (this.IsWeekend(date1))
							sb.Append("background-color: #f1f1f1;");
						sb.Append("width:");
						sb.Append(DomLib.IsIE ? this.cellWidth + 1 : this.cellWidth);
						sb.Append("px;height:18px;border-right:#848a94 1px solid;");
						if (this.newrecord)
						{
							sb.Append("cursor:");
							sb.Append(DomLib.Hand);
						}
						sb.Append("\"");
						if (this.newrecord)
						{
							sb.Append(" onclick=\"");
							sb.Append(this.hf.ClientID);
							sb.Append("_Go('");
							sb.Append(user.FormatDate(date1));
							sb.Append("', '");
							sb.Append(Client.Text(value2));
							sb.Append("');\"");
						}
						sb.Append("></div>");

						free++;

						switch (type)
						{
							default:
								date1 = date1.AddDays(1);
								break;
							case 1:
								date1 = date1.AddDays(7);
								break;
							case 2:
								date1 = date1.AddMonths(1);
								break;
							case 3:
								date1 = date1.AddYears(1);
								break;
						}
					}
					// Counts the periods after the item's end, as free2; those blanks are drawn
					// after the bar.
					while (date4 > date3)
					{
						free2++;

						switch (type)
						{
							default:
								date4 = date4.AddDays(-1);
								break;
							case 1:
								date4 = date4.AddDays(-7);
								break;
							case 2:
								date4 = date4.AddMonths(-1);
								break;
							case 3:
								date4 = date4.AddYears(-1);
								break;
						}
					}

					// Items after the first start on a new line when they need no leading blanks,
					// and a bar with no blanks before it also clears the float.
					if (free == 0 && nrow != 0)
					{
						sb.Append("<br>");
					}

					sb.Append("<div class=\"tti1\" style=\"float: left;");
					if (free == 0)
					{
						sb.Append("clear: left;");
					}
					
					if (isRow && ((DataRow)value3)["color"].ToString() != "#ffffff")
					{
						sb.Append("background-color: ");
						sb.Append(((DataRow)value3)["color"]);
						sb.Append(";");
					}
					else if (color != null)
					{
						sb.Append("background-color: ");
						sb.Append(color);
						sb.Append(";");
					}

					// Bar width takes out the blank periods: with a 26-pixel cell, colspan 5, free
					// 1 and free2 2, it is 2 × 27 − 1 = 53 pixels, or 43 outside Internet
					// Explorer.
					int width = (colspan - free - free2) * (this.cellWidth + 1) - 1;
					if (!DomLib.IsIE)
						width -= 10;
					sb.Append("width: ");
					sb.Append(width);
					sb.Append("px; border-top: ");
					// The first bar's top border matches its fill so it looks borderless; later
					// stacked bars get a grey line to separate them.
					sb.Append(nrow != 0 ? "#848a94" : (isRow && ((DataRow)value3)["color"].ToString() != "#ffffff" ? ((DataRow)value3)["color"] : (color == null ? "#ffffff" : color)));
					sb.Append(" 1px solid;");

					// Only a cell holding nothing but an empty-slot marker gets the click handler,
					// which passes the marker's start date and the row's group value.
					bool newrecord = (this.newrecord && flush.Count == 1 && !isRow);
					if (newrecord)
					{
						sb.Append("cursor:");
						sb.Append(DomLib.Hand);
						sb.Append(";height:");
						sb.Append(DomLib.IsIE ? 18 : 14);
						sb.Append("px;");
					}
					else if (DomLib.IsOpera)
					{
						sb.Append("height:14px;");
					}

					sb.Append("\"");
					if (newrecord)
					{
						sb.Append(" onclick=\"");
						sb.Append(this.hf.ClientID);
						sb.Append("_Go('");
						sb.Append(user.FormatDate(((DateTime[])flush[0])[0]));
						sb.Append("', '");
						sb.Append(Client.Text(value2));
						sb.Append("');\"");
					}

					sb.Append(">");

					if (isRow)
						sb.Append(((DataRow)value3)["text"]);

					sb.Append("</div>");

					// The trailing blanks start one period after the item's end, so each blank
					// gets its own date for tinting and for the click handler.
					if (free2 != 0)
					{
						date1 = date3;
						for (int k = 0; k < free2; k++)
						{
							switch (type)
							{
								default:
									date1 = date1.AddDays(1);
									break;
								case 1:
									date1 = date1.AddDays(7);
									break;
								case 2:
									date1 = date1.AddMonths(1);
									break;
								case 3:
									date1 = date1.AddYears(1);
									break;
							}

							sb.Append("<div style=\"float: left;");

							if (this.IsToday(date1))
								sb.Append("background-color: #ffffea;");
							else if (this.IsWeekend(date1))
								sb.Append("background-color: #f1f1f1;");

							sb.Append("width:");
							sb.Append(DomLib.IsIE ? cellWidth + 1 : this.cellWidth);
							sb.Append("px;height:18px;border-left:#848a94 1px solid;");
							if (this.newrecord)
							{
								sb.Append("cursor:");
								sb.Append(DomLib.Hand);
							}
							sb.Append("\"");
							if (this.newrecord)
							{
								sb.Append(" onclick=\"");
								sb.Append(this.hf.ClientID);
								sb.Append("_Go('");
								sb.Append(user.FormatDate(date1));
								sb.Append("', '");
								sb.Append(Client.Text(value2));
								sb.Append("');\"");
							}
							sb.Append("></div>");
						}
					}

					nrow++;
				}
            }
            else
            {
				// Hourly layout: a lone record uses its own color, a lone empty slot stays white,
				// and a cell holding several items is shown in red.
				string color = flush.Count == 1 ? (flush[0] is DataRow ? ((DataRow)flush[0])["color"].ToString() : "#ffffff") : "#ff8080";
				if (color != "#ffffff")
				{
					sb.Append("background-color: ");
					sb.Append(color);
					sb.Append(";");
				}

				// With a 15-pixel slot and colspan 4 the inner div is 4 × 16 − 1 = 63 pixels, or
				// 53 outside Internet Explorer.
				int width = colspan * (this.cellWidth + 1) - 1;
                if (!DomLib.IsIE)
                    width -= 10;
                sb.Append("\" align=\"center\"><div class=\"tti0\" style=\"width: ");
                sb.Append(width);
                sb.Append("px;");
				bool newrecord = (this.newrecord && flush.Count == 1 && flush[0] is DateTime[]);
				if (newrecord)
				{
					sb.Append("cursor:");
					sb.Append(DomLib.Hand);
				}
                sb.Append("\"");
				if (newrecord)
				{
					sb.Append(" onclick=\"");
					sb.Append(this.hf.ClientID);
					sb.Append("_Go('");
					// Only the date and time are passed; the second _Go argument is then
					// undefined, which equals null in script, so hf2 is left unchanged.
					sb.Append(user.FormatDateTime(((DateTime[])flush[0])[0]));
					sb.Append("');\"");
				}
                sb.Append(">");
                int nrow = 0;
                // Records in the cell are listed one per line, each counted once; empty-slot
                // markers add no text.
                foreach (object value3 in flush)
                    if (value3 is DataRow)
                    {
                        if (nrow != 0)
						    sb.Append("<br>");
                        sb.Append(((DataRow)value3)["text"]);
                        nrow++;
                        count++;
                    }
                sb.Append("</div>");
            }

			sb.Append("</td>");

			flush.Clear();
			colspan = 1;
		}

		/// <summary>
		/// Whether the date falls in the current period of the active granularity: the same day,
		/// the same year and formatted week, the same year and month, or the same year.
		/// </summary>
		bool IsToday(DateTime date)
		{
			if (this.type == 0 && date == System.DateTime.Today)
				return true;
			else if (this.type == 1 && date.Year == System.DateTime.Today.Year && Parser.FormatWeek(date) == Parser.FormatWeek(System.DateTime.Today))
				return true;
			else if (this.type == 2 && date.Year == System.DateTime.Today.Year && date.Month == System.DateTime.Today.Month)
				return true;
			else if (this.type == 3 && date.Year == System.DateTime.Today.Year)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Weekend tinting applies only to the day granularity and uses the connection's holiday
		/// data.
		/// </summary>
		bool IsWeekend(DateTime date)
		{
			return this.type == 0 && this.conn.Holidays.Weekend(date);
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			this.ibRefresh.Click += new ImageClickEventHandler(ibRefresh_Click);
			this.lbtDay.Click += new System.EventHandler(this.lbtDay_Click);
			this.lbtWeek.Click += new System.EventHandler(this.lbtWeek_Click);
			this.lbtMonth.Click += new System.EventHandler(this.lbtMonth_Click);
			this.lbtYear.Click += new System.EventHandler(this.lbtYear_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Re-renders with the page's column info and saves the current range and granularity.
		/// </summary>
		private void ibRefresh_Click(object sender, ImageClickEventArgs e)
		{
			this.Update(true, new DravaTor.C.PageInfo(this.Page).ExtendedColumnInfo);
		}

		/// <summary>
		/// A value in hf means the _Go script was used, so a record is started before the grid
		/// renders again and saves.
		/// </summary>
		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			if (this.hf.Value.Length != 0)
				this.NewRecord();
			this.Update(true, new DravaTor.C.PageInfo(this.Page).ExtendedColumnInfo);
		}

		/// <summary>
		/// Creates a default-values record for the clicked slot, then redirects to the start
		/// column's form. Existing values in the default table win: each column is added only if
		/// missing.
		/// </summary>
		private void NewRecord()
		{
			DateTime time;
			// A date that does not parse ends the method quietly, so only the re-render in the
			// click handler happens.
			try
			{
				time = Parser.ToDateTime2(this.hf.Value);				
			}
			catch
			{ 
				return; 
			}

			// The QueryBuilder is always built from evi here, even when the control was set up
			// from column info.
			C.QueryBuilder qb = new C.QueryBuilder(this.query, false, evi, this.user, this.conn, true);
			if (qb.ID == 0)
			{
				qb.Dispose();
				qb = null;
				return;
			}

			C.ColumnInfo timecolumn1 = null;
			C.ColumnInfo timecolumn2 = null;
			C.ColumnInfo flag = null;
			C.ColumnInfo tmpcolumn = null;
			DataTable all = C.DefaultColumns.Get(qb, this.user, this.conn);
			int type;
			// Columns are picked by role: 7 an extra column given its own default, 0 the start
			// that receives the clicked time, 1 the end, 5 the grouping column.
			foreach (DataRow dr in all.Rows)
			{
				type = Parser.ToInt32(dr["ctype"]);
				if (type == 7) 
					timecolumn1 = new C.ColumnInfo((int)dr["columnid"], false, this.conn);
				else if (type == 0) 
					timecolumn2 = new C.ColumnInfo((int)dr["columnid"], false, this.conn);
				else if (type == 1) 
					flag = new C.ColumnInfo((int)dr["columnid"], false, this.conn);
				else if (type == 5) 
					tmpcolumn = new C.ColumnInfo((int)dr["columnid"], false, this.conn);
			}

			// Without a start column nothing is saved and no redirect happens.
			if (timecolumn2 == null)
			{
				qb.Dispose();
				qb = null;
				((IDisposable)all).Dispose();
				all = null;
				return;
			}

			C.DefaultValues dc = new C.DefaultValues();
			if (dc.Table == null)
				dc.CreateTable();

			if (timecolumn1 != null && timecolumn1.Form == timecolumn2.Form)
				if (!dc.Table.Columns.Contains(timecolumn1.DbName))
				{
					dc.Table.Columns.Add(timecolumn1.DbName);
					dc.Table.Rows[0][timecolumn1.DbName] = timecolumn1.Default;
				}

			if (!dc.Table.Columns.Contains(timecolumn2.DbName))
			{
				dc.Table.Columns.Add(timecolumn2.DbName, typeof(DateTime));
				dc.Table.Rows[0][timecolumn2.DbName] = time;
			}

			if (flag != null && flag.Form == timecolumn2.Form)
			{
				if (!dc.Table.Columns.Contains(flag.DbName))
				{
					dc.Table.Columns.Add(flag.DbName, typeof(DateTime));
					// The end is derived from the clicked time and the granularity shown by the
					// period links: one hour later in the hourly grid, the same day for days, six
					// days later for weeks, and one month or one year less a day otherwise.
					dc.Table.Rows[0][flag.DbName] = (this.texttype == 0 ? time.AddHours(1) : !this.lbtDay.Enabled ? time : !this.lbtWeek.Enabled ? time.AddDays(6) : !this.lbtMonth.Enabled ? time.AddMonths(1).AddDays(-1) : time.AddYears(1).AddDays(-1));
				}
			}

			// The grouping value from hf2 is stored in the grouping column when it shares the
			// start column's form, otherwise in the first join column on that form; it is
			// converted by the column's type name, and other type names are left unset.
			if (tmpcolumn != null && this.texttype != 0)
			{
				if (tmpcolumn.Form == timecolumn2.Form)
				{
					if (!dc.Table.Columns.Contains(tmpcolumn.DbName))
					{
						string s1 = DbType.GetType(tmpcolumn.Type, tmpcolumn.Validation);
						dc.Table.Columns.Add(tmpcolumn.DbName, DbType.GetSystemType(s1));
						switch (s1)
						{
							case "String":
								dc.Table.Rows[0][tmpcolumn.DbName] = this.hf2.Value;
								break;
							case "Integer":
								dc.Table.Rows[0][tmpcolumn.DbName] = Parser.ToInt32(this.hf2.Value);
								break;
							case "Double":
								dc.Table.Rows[0][tmpcolumn.DbName] = Parser.ToDouble(this.hf2.Value);
								break;
						}
					}
				}
				else if (qb.Joins != null && qb.Joins.Count != 0)
				{
					C.ColumnInfo c1, c2;
					foreach (DataRow dr in qb.Joins)
					{
						c1 = new C.ColumnInfo(Parser.ToInt32(dr["c1"]), false, this.conn);
						c2 = new C.ColumnInfo(Parser.ToInt32(dr["c2"]), false, this.conn);

						if (c1.Form == timecolumn2.Form)
						{
							if (!dc.Table.Columns.Contains(c1.DbName))
							{
								string s1 = DbType.GetType(c1.Type, c1.Validation);
								dc.Table.Columns.Add(c1.DbName, DbType.GetSystemType(s1));
								switch (s1)
								{
									case "String":
										dc.Table.Rows[0][c1.DbName] = this.hf2.Value;
										break;
									case "Integer":
										dc.Table.Rows[0][c1.DbName] = Parser.ToInt32(this.hf2.Value);
										break;
									case "Double":
										dc.Table.Rows[0][c1.DbName] = Parser.ToDouble(this.hf2.Value);
										break;
								}
							}
							break;
						}
						else if (c2.Form == timecolumn2.Form)
						{
							if (!dc.Table.Columns.Contains(c2.DbName))
							{
								string s1 = DbType.GetType(c2.Type, c2.Validation);
								dc.Table.Columns.Add(c2.DbName, DbType.GetSystemType(s1));
								switch (s1)
								{
									case "String":
										dc.Table.Rows[0][c2.DbName] = this.hf2.Value;
										break;
									case "Integer":
										dc.Table.Rows[0][c2.DbName] = Parser.ToInt32(this.hf2.Value);
										break;
									case "Double":
										dc.Table.Rows[0][c2.DbName] = Parser.ToDouble(this.hf2.Value);
										break;
								}
							}
							break;
						}
					}
				}
			}

			dc.Save();

			qb.Dispose();
			qb = null;
			((IDisposable)all).Dispose();
			all = null;

			// The redirect opens the start column's form with ID 0, where the saved defaults are
			// expected to prefill the new record.
			new DravaTor.C.PageInfo(this.Page).Redirect(DravaTor.C.FormPath.Url(timecolumn2.Form, 0));
		}

		/// <summary>
		/// Each period link disables itself and enables the other three, so Update reads the new
		/// granularity from the links, re-renders and saves it.
		/// </summary>
		private void lbtDay_Click(object sender, System.EventArgs e)
		{
			this.lbtDay.Enabled = false;
			this.lbtWeek.Enabled = true;
			this.lbtMonth.Enabled = true;
			this.lbtYear.Enabled = true;
			this.Update(true, new DravaTor.C.PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtWeek_Click(object sender, System.EventArgs e)
		{
			this.lbtDay.Enabled = true;
			this.lbtWeek.Enabled = false;
			this.lbtMonth.Enabled = true;
			this.lbtYear.Enabled = true;
			this.Update(true, new DravaTor.C.PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtMonth_Click(object sender, System.EventArgs e)
		{
			this.lbtDay.Enabled = true;
			this.lbtWeek.Enabled = true;
			this.lbtMonth.Enabled = false;
			this.lbtYear.Enabled = true;
			this.Update(true, new DravaTor.C.PageInfo(this.Page).ExtendedColumnInfo);
		}

		private void lbtYear_Click(object sender, System.EventArgs e)
		{
			this.lbtDay.Enabled = true;
			this.lbtWeek.Enabled = true;
			this.lbtMonth.Enabled = true;
			this.lbtYear.Enabled = false;
			this.Update(true, new DravaTor.C.PageInfo(this.Page).ExtendedColumnInfo);
		}
	}
}
