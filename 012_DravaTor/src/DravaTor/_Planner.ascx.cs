/*
 * Hosts a resource planner grid as an ASP.NET user control. One of the InitControl overloads loads
 * the settings and builds the in-memory resource table. FillControl then styles the planner, fills
 * the option controls, restores or creates the user's saved view row and calls Update, which
 * queries the records for the current date range and turns them into planner events. Postback
 * handlers for navigation, mode switches, resource selection and create, move or resize actions
 * change the controllers or flags and call Update again, while Save writes a planner action to the
 * underlying form. The enabled state of lbtType0 and lbtType1 records the current mode, ViewState
 * holds the anchor date and the saved-view id, and the save flag decides whether Update writes the
 * view settings back.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	
	using BRIRENEX.WebPlanner;
	using DravaTor.C;


	/// <summary>
	///		Summary description for _Planner.
	/// </summary>
	public class _Planner : System.Web.UI.UserControl
	{			
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.LinkButton lbtPrev;
		protected System.Web.UI.WebControls.LinkButton lbtNext;
		protected System.Web.UI.HtmlControls.HtmlTable Table1, MenuTable;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.WebControls.HyperLink hl;
		protected System.Web.UI.WebControls.ImageButton ibRefresh, ibDataSource;
		protected System.Web.UI.WebControls.LinkButton lbtToday, lbtType0, lbtType1;
		protected System.Web.UI.WebControls.Literal lFilters, lJavaScript;
		protected System.Web.UI.WebControls.Label lblMessage, lblResource;
		protected System.Web.UI.WebControls.CheckBoxList chbResources;
		protected BRIRENEX.WebPlanner.WebPlanner p;
		protected BRIRENEX.WebPlanner.DayController dc;
		protected BRIRENEX.WebPlanner.DayPeriodController dpc;
		protected System.Web.UI.WebControls.DropDownList rpp, prev, next;
		protected System.Web.UI.WebControls.Button btRefresh;
		protected System.Web.UI.WebControls.DataList dl;
		
		/// <summary>
		/// Source of the settings; stays null when the control is set up through the overload that
		/// takes explicit values.
		/// </summary>
		private DravaTor.C.ExtendedViewFieldInfo evi = null;
		/// <summary>
		/// Set by handlers that change the view; when true, Update writes the mode, resource
		/// selection, day spans, zoom and checkbox visibility to the saved-view row.
		/// </summary>
		private bool save = false;
		/// <summary>
		/// False after the explicit-value overload; refresh, print, header clicks, filters and
		/// option controls are then hidden or disabled.
		/// </summary>
		private bool active = true;
		private bool newrecord, runScript, denydragdrop, denyopen, resid, pdf, multipleAssignment;
		private int id, sid, query, restype, query1, width;
		private string name, color, res;
		private bool titleTime;
        /// <summary>
        /// True until the end of the first Update in this request; passed to the filter analyzer
        /// and to the dropdown resizing setup.
        /// </summary>
        private bool firstCall = true;
		private DbConnection conn;
		private DravaTor.C.User user;
        /// <summary>
        /// Saved-view rows; FillControl searches them by query.
        /// </summary>
        private Hashtable users_vf;
        /// <summary>
        /// Columns id, text and value. Row order matches the order of the chbResources items, and
        /// Update relies on this when it indexes the checkbox list by row position.
        /// </summary>
        private DataTable resources;


		/// <summary>
		/// Kept HfValue-encoded in an attribute of the title element, so the value is rendered with
		/// the page rather than held in a server field.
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
		/// Id of this user's saved-view row in susers_vf, kept in ViewState across postbacks.
		/// </summary>
		private int vf
		{
			get
			{
				return Parser.ToInt32(ViewState["vf"]);
			}
			set
			{
				ViewState["vf"] = value.ToString();
			}
		}
		/// <summary>
		/// On postback, refreshes once if a dropdown named ddl inside the DataList raised the
		/// postback; the break keeps several matches from triggering several updates.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            if (Page.IsPostBack) foreach (DataListItem i in dl.Items)
                {
                    DropDownList ddl = (DropDownList)i.FindControl("ddl");
                    if (Client.IsPostBack(ddl))
                    {
                        Update(false);
                        break;
                    }
                }
		}
        /// <summary>
        /// Anchor date of the view: the day shown in day mode, or the day DaysBack days after the
        /// period start. It is written with DateTime.ToString and read with DateTime.Parse, both
        /// under the current thread culture, so the round trip depends on the same culture on both
        /// sides.
        /// </summary>
        private DateTime Date
        {
            get
            {
                return DateTime.Parse(Parser.ToString(ViewState["sdate"]));
            }
            set
            {
                ViewState["sdate"] = value.ToString();
            }
        }
        /// <summary>
        /// Number of days shown before the anchor date; the value lives only in the prev dropdown's
        /// selection, as DaysNext lives in next.
        /// </summary>
        private int DaysBack
        {
            get
            {
                return Parser.ToInt32(prev.SelectedValue);
            }
            set
            {
                DravaTor.C.Controls.ddl_SelectValue(prev, value.ToString());
            }
        }
        private int DaysNext
        {
            get
            {
                return Parser.ToInt32(next.SelectedValue);
            }
            set
            {
                DravaTor.C.Controls.ddl_SelectValue(next, value.ToString());
            }
        }
		
        /// <summary>
        /// Copies the column settings at index i of evi, some from members whose names differ from
        /// their use here (for instance denydragdrop from AlternateColor and restype from
        /// TextType), then builds the resource table. Multiple assignment is switched off whenever
        /// the evi user's ID is 2.
        /// </summary>
        internal void InitControl(DravaTor.C.ExtendedViewFieldInfo evi, int i)
        {
            this.evi = evi;

            id = evi.ID(i);
            // sid is the script number passed to RunScript when a new event is created.
            sid = C.Script.Vf2N(evi.ID(i));
            query = evi.Query(i);
            name = evi.Name(i);
            width = evi.Width(i);
            color = evi.Symbol(i);
            titleTime = evi.Enable3D(i);
            newrecord = evi.NewRecord(i);
            runScript = evi.RunScript(i);
            denydragdrop = evi.AlternateColor(i);
            denyopen = evi.DenyOpen(i);

            restype = evi.TextType(i);
            query1 = evi.Query1(i);
            res = evi.ReplaceVariables(evi.Default(i), false);
            resid = evi.CopyRows(i);
            pdf = evi.Pdf(i);
            multipleAssignment = evi.MultipleAssignment(i) && !(evi.user.ID == 2);


            users_vf = evi.users_vf;
            conn = evi.conn;
            user = evi.user;
			
			// The planner component receives the connection and the view-field id directly.
			p.conn = conn;
            p.viewfield = id;

            InitControl();
        }
		/// <summary>
		/// Read-only variant: marks the control inactive, forbids new records, drag and drop and
		/// opening, and leaves evi null and runScript, multipleAssignment and sid at their
		/// defaults.
		/// </summary>
		internal void InitControl(int id, int query, string name, int width, string color, bool titleTime, int restype, int query1, string res, bool resid, bool pdf, Hashtable users_vf, DravaTor.C.User user, DbConnection conn)
        {
			active = false;

            this.id = id;
            this.query = query;
            this.name = name;
            this.width = width;
            this.color = color;
            this.titleTime = titleTime;
            newrecord = false;
            denydragdrop = denyopen = true;

            this.restype = restype;
            this.query1 = query1;
            this.res = res;
            this.resid = resid;
            this.pdf = pdf;
            
            this.users_vf = users_vf;
            this.conn = conn;
            this.user = user;

			InitControl();
		}
        /// <summary>
        /// Builds the resources table for the current restype; FillControl copies its rows into
        /// chbResources, so this must run first. Type 0 splits the configured string on semicolons:
        /// "A;B" gives rows (0, translated A, A) and (1, translated B, B), duplicates included.
        /// Type 1 runs query1 and takes each distinct value. If nothing results, a placeholder row
        /// is added.
        /// </summary>
        internal void InitControl()
        {
            resources = new DataTable();
            resources.Columns.Add("id", typeof(int));
            resources.Columns.Add("text");
            resources.Columns.Add("value");

            int j = 0;
            string s1, s2;
            DravaTor.C.QueryBuilder qb;

            switch (restype)
            {
                case 0: // config
                    if (res.Length != 0)
                    {
                        foreach (string s in res.Split(';'))
                        {
                            resources.Rows.Add(j++, user.Translate(s), s);
                        }
                    }
                    break;

                case 1: // sql
                    if (query1 != 0)
                    {
                        qb = new DravaTor.C.QueryBuilder(query1, user, conn);
                        if (qb.ID != 0)
                        {
                            try
                            {
                                // Limits the query to the configured column and the form's id
                                // aliased as id; the loop reads the value from the first result
                                // column.
                                qb.ExcludeAllColumns();
                                qb.Include(qb.ColumnInfo);
                                qb.Include(qb.FormInfo.DbName + ".id", "id");

                                foreach (DataRow dr in Data.Get(qb.GetQuery(0), conn).Rows)
                                {
                                    // Values already present are skipped. The id is the database
                                    // id when resid is set, otherwise a running counter, so with
                                    // resid a repeated value keeps only its first id.
                                    if (!DravaTor.C.Parser2.Contains(resources.DefaultView, "value", s2 = dr[0].ToString()))
                                    {
                                        resources.Rows.Add(resid ? (int)dr["id"] : j++, user.Translate(s2), s2);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }

                        // Disposed whether or not the query could be built or run; errors while
                        // running it are swallowed and leave the table as filled so far.
                        qb.Dispose();
                        qb = null;
                    }
                    break;
            }

            // Guarantees at least one row; the placeholder uses id 0 and the same dictionary text
            // as both text and value.
            if (resources.Rows.Count == 0)
            {
                resources.Rows.Add(0, user.Dictionary[246], user.Dictionary[246]);
            }
        }
		/// <summary>
		/// Maps a stored resource value to {id, row index}. With SQL resources keyed by database
		/// id, the value is first matched as an integer id; otherwise, or if no id matches, it is
		/// compared as a string with the value column. Example: rows (0, A) and (1, B) with value
		/// "B" give {1, 1}. No match returns {0, 0}, which places the event in the first row.
		/// </summary>
		private int[] GetResource(object value)
        {
            if (restype == 1 && resid)
            {
                int i = Parser.ToInt32(value);
                for (int q = 0; q < resources.Rows.Count; q++)
                    if ((int)resources.Rows[q]["id"] == i)
                    {
                        return new int[2] { i, q };
                    }
            }
            for (int j = 0; j < resources.Rows.Count; j++)
                if (resources.Rows[j]["value"].ToString() == value.ToString())
                {
                    return new int[2] { (int)resources.Rows[j]["id"], j };
                }

            return new int[2];
        }
        /// <summary>
        /// Inverse of GetResource for saving: turns a planner resource id back into the stored
        /// value, or returns the id itself when SQL resources are keyed by database id. An unknown
        /// id yields 0.
        /// </summary>
        private object SetResource (int value)
        {
            if (restype == 1 && resid)
            {
                return value;
            }
            foreach (DataRow i in resources.Rows)
                if ((int)i["id"] == value) return i["value"];

            return 0;
        }
        
		/// <summary>
		/// Lets evi lay out the surrounding table and anchor for column i before the planner is
		/// filled.
		/// </summary>
		internal void FillControl(DravaTor.C.ExtendedViewFieldInfo evi, int i)
        {
            evi.SetupFirst(Table1, null, a, i);

            FillControl();
        }
        /// <summary>
        /// Setup for a request: styles the planner, installs the menu scrolling script, fills the
        /// resource checkboxes and range dropdowns, restores or creates the saved view, picks the
        /// controller and calls Update(true). It reads resources, so an InitControl overload has to
        /// run before it.
        /// </summary>
        internal void FillControl()
        {
            DravaTor.C.PageInfo pageInfo = new DravaTor.C.PageInfo(this.Page);

            DravaTor.C.Client.InitMenuTable(MenuTable, null, active, conn);
            h4.InnerHtml = Html.InNobr(name);

            // Header and side bar share the grid header colour and the configured font; the
            // default size passed to CSS.FontSize is 10px on Gecko and Safari and xx-small
            // elsewhere.
            p.Header.BackColor = p.Header.BackColorTo = p.SideBar.BackColor = p.SideBar.BackColorTo = p.SideBar.OccupiedColor = p.SideBar.OccupiedColorTo = Parser.ToColor(pageInfo.CSS.Grid_Header_BackColor);
            p.Header.LineColor = Parser.ToColor(pageInfo.CSS.Grid_HorizontalLine_Color);
            p.SideBar.Font.Name = p.SideBar.OccupiedFont.Name = p.Header.Font.Name = CSS.FontFamily(conn);
            p.SideBar.Font.Size = p.SideBar.OccupiedFont.Size = p.Header.Font.Size = FontUnit.Parse(CSS.FontSize(DomLib.IsGecko || DomLib.IsSafari ? "10px" : "xx-small", conn));


            // PDF mode widens the side bar by the user's day prefix width to fit the weekday;
            // otherwise the short format is reset only when the width is not already 45.
            if (pdf)
            {
                p.SideBar.DateTimeFormat = "ddd dd.MM.";
                p.SideBar.Width = user.DayPrefixWidth + 45;
            }
            else if (p.SideBar.Width != 45)
            {
                p.SideBar.DateTimeFormat = "dd.MM.";
                p.SideBar.Width = 45;
            }


            // Without new-record permission the confirm text is a fixed "N/A".
            p.Alerts.ConfirmNewMessage = newrecord ? user.Dictionary[200] : "N/A";
            p.Alerts.ConfirmMoveMessage = p.Alerts.ConfirmResizeMessage = user.Dictionary[584];

            // Inactive planners cancel header clicks in the browser.
            if (!active)
            {
                p.ClientEvents.HeaderClick = "return false;";
            }



            // Horizontal allowance in pixels for the menu scrolling script: 33 for an
            // administrator outside preview, else 10, plus 10 when evi opens in a tab. Example:
            // administrator, no preview, tab gives 43.
            int j = (user.AdministratorRights && !user.Preview ? 33 : 10) + (evi != null && evi.OpenTab ? 10 : 0);
            StringBuilder sb = new StringBuilder();

            // Scroll script: only when the menu was measured wider than the window (DIF below
            // zero) and no move is pending, it shifts the menu table by the horizontal scroll
            // minus j, capped at Table2's overflow, and narrows it to the window. The first move
            // runs at once and later ones wait 1000 ms; Moving blocks overlapping moves.
            sb.Append("var t = ");
            sb.Append(DravaTor.C.Client.ID(MenuTable));
            sb.Append("; if (t.Moving == null && t.DIF < 0) { t.Moving = true; var n = 0; if (t.Moved) n = 1000; setTimeout('");
            Client.Try1(sb);

            sb.Append("var t = "); sb.Append(DravaTor.C.Client.ID(MenuTable, true)); sb.Append(", maxw = ");
            sb.Append(DravaTor.C.Client.ID(Table2, true));
            sb.Append(".offsetWidth; t.style.marginLeft = Math.min(Math.max(maxw - document.body.clientWidth, 0), Math.max(scrollLeft2() - ");
            sb.Append(j); sb.Append(", 0)); t.width = Math.min(document.body.clientWidth - ");
            sb.Append(j); sb.Append(", maxw - 2); t.Moving = null; t.Moved = true;");

            Client.Try2(sb);
            sb.Append("', n); }");
            conn.ClientEvents.OnScroll.Append(sb);

            // On load, DIF is set to the window width minus j minus the menu width, and the same
            // positioning script follows, so the menu is placed before any scroll.
            Client.Try1(conn.ClientEvents.OnLoad);
            conn.ClientEvents.OnLoad.Append("var t = ");
            conn.ClientEvents.OnLoad.Append(DravaTor.C.Client.ID(MenuTable));
            conn.ClientEvents.OnLoad.Append("; t.DIF = document.body.clientWidth - ");
            conn.ClientEvents.OnLoad.Append(j); conn.ClientEvents.OnLoad.Append(" - t.offsetWidth; ");
            conn.ClientEvents.OnLoad.Append(sb);
            Client.Try2(conn.ClientEvents.OnLoad);
            


            // Each checkbox item carries the resource text and id in the same order as resources,
            // so item index equals row index.
            for (int i = 0; i < resources.Rows.Count; i++)
            {
                chbResources.Items.Add(new ListItem(resources.Rows[i][1].ToString(), resources.Rows[i][0].ToString()));
            }

            DravaTor.C.Controls.ddl_Init(rpp);
            DravaTor.C.Controls.ddl_Init(prev);
            DravaTor.C.Controls.ddl_Init(next);
            // Changing a range or zoom dropdown scrolls to the top and clicks btRefresh; its Click
            // handler performs the redraw.
            prev.Attributes["onchange"] = next.Attributes["onchange"] = rpp.Attributes["onchange"] = "window.scrollTo(0, 0); " + DravaTor.C.Client.ddl_ClickButton(btRefresh);
            
            
            string s;
            // Spans of one to thirteen weeks plus 182 and 364 days, stored as day counts. Labels
            // show whole weeks, so 182 is labelled 26 with the third unit word.
            foreach (int i in new int[] { 7, 14, 21, 28, 35, 42, 49, 56, 63, 70, 77, 84, 91, 182, 364 })
            {
                s = i == 7 ? user.Dictionary[1050] : i < 35 ? user.Dictionary[1052] : user.Dictionary[1053];

                prev.Items.Add(new ListItem("- " + i / 7 + " " + s, i.ToString()));
                next.Items.Add(new ListItem("+ " + i / 7 + " " + s, i.ToString()));
            }
            
            
            // Two weeks each way until a saved view overrides it.
            DaysBack = DaysNext = 14;

            




            {
                // Zoom factors 1 to 10, shown as 100% to 1000%; Update multiplies the planner
                // width by the selected value when no single resource is chosen.
                for (int i = 1; i <= 10; i++)
                {
                    rpp.Items.Add(new ListItem(i * 100 + "%", i.ToString()));
                }
                DravaTor.C.Controls.ddl_SelectValue(rpp, "100");

                this.vf = 0;
                int page_i = 0;
                DateTime page_d = DateTime.Today;

                // Looks up the user's saved view for this query. If a row exists its settings are
                // restored; otherwise a row with defaults is inserted.
                DataRow dr = Data.DataRow(users_vf, query);
                if (dr != null)
                {
                    this.vf = (int)dr["id"];
                    page_i = Parser.ToInt32(dr["currentpageindex"]);
                    // The saved start date is used only in demo mode or when Session LoadDate
                    // equals this control's id; otherwise the view opens on today, and an
                    // unparsable date also falls back to today.
                    if (DravaTor.C.Sys.Demo || Session["LoadDate"] != null && (int)Session["LoadDate"] == id)
                    {
                        try
                        {
                            page_d = DateTime.Parse(dr["fromdate"].ToString());
                        }
                        catch { }
                    }

                    // The search field holds the single-resource index (empty for all), followed
                    // by one tab-separated 1 or 0 per checkbox in order, as Update writes it. For
                    // example "2" followed by 0, 1, 1 selects resource 2 and ticks boxes two and
                    // three; flags beyond the checkbox count are ignored.
                    string[] search = dr["search"].ToString().Split(System.Convert.ToChar(9));   // 3.0 - TAB
                    lblResource.Text = search[0];
                    for (int i = 1; i < search.Length; i++)
                    {
                        if (i - 1 < chbResources.Items.Count)
                        {
                            chbResources.Items[i - 1].Selected = (search[i] == "1");
                        }
                    }

                    DaysBack = Parser.ToInt32(dr["lastdetail"]);
                    DaysNext = Parser.ToInt32(dr["lastdetail_"]);
                    DravaTor.C.Controls.ddl_SelectValue(rpp, dr["recordsperpage"].ToString());

                    chbResources.Visible = Parser.ToBool(dr["showdatasource"]);
                }
                else
                {
                    DbCommand cmd = new DbCommand(conn);
                    DataSaver ds = new DataSaver("susers_vf", 0, cmd);
                    ds.Add("userid", user.ID);
                    ds.Add("query", query);
                    ds.Add("currentpageindex", page_i);
                    ds.Add("fromdate", page_d);
                    ds.Add("lastdetail", 14);
                    ds.Add("lastdetail_", 14);
                    ds.Add("recordsperpage", 100);

                    // The new row's key, as returned by Execute, is kept as vf for later updates.
                    vf = ds.Execute();
                    cmd.Dispose();
                }

				// If the restored flags tick nothing, every resource is ticked.
				ShowHideResources();

                // Page index 0 means the multi-day period view with one column per resource; any
                // other value means the single-day view. Later code reads lbtType1.Enabled as
                // "period mode".
                if (page_i == 0)
                {
                    lbtType0.Enabled = false;
                    lbtType1.Enabled = true;

                    // The period starts DaysBack days before the anchor: with 14 and 14, anchor
                    // day D gives a range from D-14 spanning 28 days.
                    dpc.StartDate = page_d.AddDays(-DaysBack);
                    dpc.NumberOfDays = DaysBack + DaysNext;

                    p.Controller = dpc;
                    p.Mode.DayMapping = DayMapType.MultiResource;
                }
                else
                {
                    lbtType0.Enabled = true;
                    lbtType1.Enabled = false;

                    dc.Date = page_d;
                    p.Controller = dc;
                }

                // The assignments inside the conditions also set each control's visibility from
                // active.
                if (ibRefresh.Visible = active)
                {
                    ibRefresh.ToolTip = user.Dictionary[773];
                }

                if (hl.Visible = active)
                {
                    // The print link carries the control id, encrypted with the print key and IV.
                    hl.NavigateUrl = "PrintControl.aspx?" + Security.Encrypt("id=" + id, DravaTor.C.Security.key_Print, DravaTor.C.Security.IV);
                    hl.ToolTip = user.Join("", user.Dictionary[752], "...");
                }

                lbtToday.Text = user.Dictionary[988];
                lbtType0.Text = user.Dictionary[1159];
                lbtType1.Text = user.Dictionary[1160];

                // Without either icon, the menu cell gets a small left padding instead.
                if (!ibRefresh.Visible && !hl.Visible)
                {
                    MenuTable.Rows[1].Cells[0].Style["padding-left"] = "3px";
                }

                // The first data load also rebuilds the resource columns; inactive controls then
                // hide their filters and disable the option controls.
                Update(true);

                if (!active)
                {
                    DravaTor.C.FilterAnalyzer.HideFilters(dl);
                    chbResources.Visible = rpp.Enabled = prev.Enabled = next.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Reloads the records for the current mode and range and rebuilds the planner's events.
        /// With onload true it first rebuilds the resource columns from the checkbox and
        /// single-resource selection. Afterwards it stores the anchor date, registers the client
        /// formatting script and clears firstCall.
        /// </summary>
        internal void Update(bool onload)
        {
            // A zero width falls back to 500 pixels before zooming.
            if (width == 0)
            {
                width = 500;
            }

			int w = width;
			// In the all-resources view the width is multiplied by the zoom value before 46 pixels
			// are added: width 500 at zoom 3 gives 1546 pixels.
			if (lblResource.Text.Length == 0)
			{
				w *= Parser.ToInt32(rpp.SelectedValue);
			}
			p.Width = Unit.Pixel(w + 46);



            StringBuilder sb;
            

            if (onload)
            {
                // A column is added for each resource that matches the single-resource index (or
                // every resource when none is set) and whose checkbox is ticked; Positions and
                // Resources grow together.
                p.Positions.Clear();
                p.Resources.Clear();

                for (int i = 0; i < resources.Rows.Count; i++)
                {
                    if (lblResource.Text.Length == 0 || lblResource.Text == i.ToString())
                    {
                        bool b = false;
                        for (int q = 0; q < chbResources.Items.Count; q++)
                            if (chbResources.Items[q].Value == resources.Rows[i][0].ToString() && chbResources.Items[q].Selected)
                            {
                                b = true;
                                break;
                            }
                        if (b)
                        {
                            p.Positions.Add(new BRIRENEX.WebPlanner.Position());
                            // The header of a singled-out resource gets an extra dictionary marker
                            // in parentheses.
                            p.Resources.Add(new Resource((int)resources.Rows[i][0],
								"<div style=\"margin: 3px 5px 3px 5px\">" + user.Join(" ", resources.Rows[i][1], lblResource.Text == i.ToString() ? "(" + user.Dictionary[25] + ")" : "") + "</div>"));
                        }
                    }
                }
            }



			string s1 = "";
			// Period mode shows the anchor date (start plus DaysBack) and the range dropdowns; day
			// mode shows its day and hides them.
			if (lbtType1.Enabled)
			{
				s1 = user.FormatDateTime(dpc.StartDate.AddDays(DaysBack), false);
				lbtPrev.Text = "<<< <b>" + user.Dictionary[748] + "</b>";
				lbtNext.Text = "<b>" + user.Dictionary[646] + "</b> >>>";
                prev.Visible = next.Visible = true;
			}
			else
			{
				s1 = user.FormatDateTime(dc.Date, false);
				lbtPrev.Text = "<<< <b>" + user.Dictionary[744] + "</b>";
				lbtNext.Text = "<b>" + user.Dictionary[640] + "</b> >>>";
                prev.Visible = next.Visible = false;
            }
			h4.InnerHtml = Html.InNobr(user.Join(" ", name, "<span style=\"font-weight:normal\">(" + s1 + ")</span>"));


            string[] s2 = new string[4], s3 = new string[4];
            DataTable dt = DravaTor.C.ViewFields.Schedule.Template("Planner");
            // Query range: period mode covers DaysBack plus DaysNext days from the start, and day
            // mode covers one day up to the next midnight.
            DateTime d1 = DateTime.Today, d2 = d1.AddDays(1);
			if (lbtType1.Enabled)
			{
				d1 = dpc.StartDate;
				d2 = d1.AddDays(DaysBack + DaysNext);
			}
			else
			{
				d1 = dc.Date;
				d2 = d1.AddDays(1);
			}


			// The record query also includes the colour column, ids and owners so each row can
			// become an event.
			DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(query, false, evi, user, conn, true);
            if (qb.ID != 0)
            {
                if (qb.ColorColumnInfo.ID != 0)
                {
					qb.Include(qb.ColorColumnInfo);
                }
                qb.IncludeIds();
                qb.IncludeOwners();


                ArrayList al1 = new ArrayList(), al2 = new ArrayList();
                string[] s4 = new string[2];
                string s5;
                string text = null;
                DataTable dt1 = DravaTor.C.DefaultColumns.Get(qb, user, conn);
                // Column roles by ctype: 0 and 1 are the start and end columns (as Save also
                // treats them), 5 is checked for a text column and 6 is the resource. They fill
                // slots 0 to 3 of s2 (database names) and s3 (aliases); types 2 and 3 are
                // collected into al1 and al2 for the row builder.
                foreach (DataRow dr in dt1.Rows)
                {
                    switch (Parser.ToInt32(dr["ctype"]))
                    {
                        case 0:
                            qb.Include(s2[0] = (s5 = dr["dbname2"].ToString()), s3[0] = (s5 = dr["alias"].ToString()));
                            break;

                        case 1:
                            qb.Include(s2[1] = (s5 = dr["dbname2"].ToString()), s3[1] = (s5 = dr["alias"].ToString()));
                            break;


                        case 5:
                            qb.Include(s2[2] = (s5 = dr["dbname2"].ToString()), s3[2] = (s5 = dr["alias"].ToString()));

                            // A read-only hidden text box or text area supplies the id alias
                            // passed to the row builder as text.
                            if ((dr["type"].ToString() == "TextBox" || dr["type"].ToString() == "TextArea")
                                && (Parser.ToBool(dr["readonly"]) && Parser.ToBool(dr["hidden"])))
                            {
                                text = DravaTor.C.Parser2.IdAlias(qb.FormInfo, qb, dr);
                            }

                            break;

                        case 6:
                            qb.Include(s2[3] = (s5 = dr["dbname2"].ToString()), s3[3] = (s5 = dr["alias"].ToString()));
                            // With a single resource chosen, builds two equality conditions on the
                            // resource column: s4[0] uses the connection's SQL dialect on the
                            // database name, and s4[1] uses DataView syntax on the alias. An index
                            // outside resources adds neither.
                            if (lblResource.Text.Length != 0)
                            {
                                int index = Parser.ToInt32(lblResource.Text);
                                if (index < 0 || index >= resources.Rows.Count)
                                {
                                    break;
                                }
                                s4[0] = " AND " + s2[3] + " = ";
                                s4[1] = " AND " + s3[3] + " = ";
                                switch (DbType.GetType(dr["type"].ToString(), dr["validation"].ToString()))
                                {
                                    case "String":
                                        s4[0] += ParserSql.ToString(resources.Rows[index]["value"], conn.Driver);
                                        s4[1] += ParserSql.ToString(resources.Rows[index]["value"]);
                                        break;

                                    case "Integer":
                                        // Integer resource columns compare against the resource
                                        // id, other types against the stored value; dates use the
                                        // Access literal form for the DataView filter.
                                        s4[0] += s5 = Parser.ToInt32(resources.Rows[index]["id"]).ToString();
                                        s4[1] += s5;
                                        break;

                                    case "Double":
                                        s4[0] += s5 = ParserSql.ToDouble(resources.Rows[index]["value"]);
                                        s4[1] += s5;
                                        break;

                                    case "Date":
                                        s4[0] += ParserSql.ToDateTime(System.Convert.ToDateTime(resources.Rows[index]["value"]), user.Settings.DateFormat, conn.Driver);
                                        s4[1] += ParserSql.ToDateTime(System.Convert.ToDateTime(resources.Rows[index]["value"]), null, DbDriver.Access);
                                        break;
                                }
                            }
                            break;


                        case 2:
                            al1.Add(dr);
                            qb.Include(dr);
                            break;

                        case 3:
                            al2.Add(dr);
                            qb.Include(dr);
                            break;
                    }
                }


                // Records load only when columns of ctype 0, 1 and 5 all exist; otherwise no
                // records are queried and the planner gets no events.
                if (s2[0] != null && s2[1] != null && s2[2] != null)
                {
					ibDataSource.ToolTip = chbResources.Visible ? user.Dictionary[1088] : user.Dictionary[1087];
					// The top-left data-source icon appears only when the checkbox list is hidden,
					// some resources are unticked and no single resource is chosen.
					p.TopLeftCell = chbResources.Visible || resources.Rows.Count == p.Resources.Count || lblResource.Text.Length != 0 ? "" :
						"<a href=\"javascript:\" onclick=\"" + DravaTor.C.Client.ClickButton(ibDataSource) + " return false;\"><img title=\"" + user.Dictionary[1087] + "\" src=\"Images/DataGrid/DataSource2.gif\" width=\"16\" height=\"15\" border=\"0\" style=\"margin-top:2px\"></a>";
					

					DravaTor.C.FilterAnalyzer fa = new DravaTor.C.FilterAnalyzer(qb, this.dl, null, null, firstCall, user, conn);
                    fa.AllowAjax = !DomLib.IsOperaMini;
                    qb.IncludeDateCondition(s2, d1, d2);
                    // Query keeps the full condition, the user condition and the resource filter
                    // for the client. The database fetch below uses only DbCondition; the user and
                    // resource conditions are applied afterwards in the DataView.
                    Query = qb.GetQuery(0, true, qb.DbCondition.ToString() + qb.DbUserCondition.ToString() + (s4[0] != null ? s4[0] : ""), qb.SortColumnInfo, qb.SortDirection);

                    DataTable dt2 = null;
                    try
                    {
                        dt2 = Data.Get_Infinite(qb.GetQuery(0, false, qb.DbCondition.ToString(), qb.SortColumnInfo, qb.SortDirection), conn);
                        h4.Attributes["queryTime"] = user.FormatTimeSpan(conn.LastQueryDuration);
                    }
                    catch (Exception ex)
                    {
                        lblMessage.Text = ex.Message;
                        // A failed fetch shows the message and skips filters, row building and the
                        // saved-view update.
                        goto done;
                    }

                    if (qb.Distinct)
                    {
                        DravaTor.C.DataSaverSynchro.DistinctEntries(dt2);
                    }

                    if (s4[1] != null)
                    {
                        qb.ViewUserCondition.Append(s4[1]);
                    }
                    DataView dv = qb.DataView(dt2, qb.ViewUserCondition.ToString(), qb.SortColumnInfo, null, qb.SortDirection);

                    for (int i = 0; i < dv.Count; i++)
                    {
                        // Each view row becomes a Planner template row; lbtType0.Enabled tells the
                        // builder whether day mode is active.
                        dt.Rows.Add(DravaTor.C.ViewFields.Schedule.Row(this.Page, id, "Planner", lbtType0.Enabled, dv, i, dt,
							s3, text, active, denyopen, color, titleTime, true, qb, al1, al2, user, conn));
                    }

                    DbCommand cmd = new DbCommand(conn);
                    fa.Save(this.dl, dv, conn.ClientEvents, firstCall, cmd);
                    this.Filters = fa.Filters;



                    // Saved-view update: the view settings are written only when save is set, in
                    // the tab-separated format FillControl reads, while fromdate is written after
                    // every successful fetch.
                    DataSaver ds = new DataSaver("susers_vf", this.vf, cmd);

                    if (save)
                    {
                        sb = new StringBuilder();
                        sb.Append(lblResource.Text);
                        for (int i = 0; i < chbResources.Items.Count; i++)
                        {
                            sb.Append(System.Convert.ToChar(9)); // 3.0 - TAB
                            sb.Append(chbResources.Items[i].Selected ? "1" : "0");
                        }

                        ds.Add("currentpageindex", lbtType1.Enabled ? 0 : 1);
                        ds.Add("search", sb.ToString());
                        ds.Add("lastdetail", DaysBack);
                        ds.Add("lastdetail_", DaysNext);
                        ds.Add("recordsperpage", Parser.ToInt32(rpp.SelectedValue));
                        ds.Add("showdatasource", chbResources.Visible.ToString());
                    }
                    ds.Add("fromdate", lbtType1.Enabled ? dpc.StartDate.AddDays(DaysBack) : dc.Date);
                    ds.Execute();
                    cmd.Dispose();


                    dv.Dispose();
                    dv = null;
                    if (dt2 != null)
                    {
                        dt2.Dispose();
                        dt2 = null;
                    }
                }

                dt1.Dispose();
                dt1 = null;
            }

            done:

            p.Items.Clear();
            // Builds events. GetResource gives {id, index}, and rows outside the single resource
            // or with an unticked checkbox are skipped. The position is the index minus the
            // unticked boxes before it: with box 0 unticked and boxes 1 and 2 ticked, index 2
            // gives position 1. Positions are set only in period mode, and with a single resource
            // the position is 0.
            foreach (DataRow dr in dt.Rows)
            {
                int[] ia = GetResource(dr["resource"]);
                int resource = ia[1];
				
				if (lblResource.Text.Length == 0
					|| lblResource.Text == resource.ToString())  {

                if (chbResources.Items[resource].Selected)
                {
                    for (int j = 0; j < resource; j++)
                        if (!chbResources.Items[j].Selected)
                    {
                        ia[1]--;
                    }

					PlannerEvent e = new PlannerEvent();
					e.Key = dr["id"].ToString();
					e.ResourceID = e.ResourceID2 = ia[0];
					e.StartTime = (DateTime)dr["from"];
					e.EndTime = (DateTime)dr["to"];
					e.Text = dr["text"].ToString();
					e.MouseOver = dr["mouseover"].ToString();
					e.Caption.Text = dr["caption"].ToString();
					e.Caption.BackColor = Parser.ToColor(dr["color"]);
					if (p.Controller == dpc)
					{
						e.Position = lblResource.Text.Length != 0 ? 0 : ia[1];
					}
                    // Locked events cannot be moved, resized or repositioned.
                    if (denydragdrop)
                    {
                        e.FixedTime = e.FixedSize = e.FixedPosition = true;
                    }
					p.Items.Add(e);
                }

				} //if
			}// foreach


            // Emits a call to p_Format with the client ids of Table2 and the planner.
            sb = new StringBuilder();
            Client.JavaScript1(sb);
            sb.Append("p_Format(");
            sb.Append(DravaTor.C.Client.ID(Table2));
            sb.Append(", ");
            sb.Append(DravaTor.C.Client.ID(p));
            sb.Append(");");
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();




			// Anchor date for later mode switches and range changes: start plus DaysBack in period
			// mode, the day itself in day mode.
			Date = lbtType1.Enabled ? dpc.StartDate.AddDays(DaysBack) : dc.Date;

            // Init Resizing
            DravaTor.C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);
            DravaTor.C.Controls.ddl_InitResizing(prev, conn.ClientEvents, firstCall);
            DravaTor.C.Controls.ddl_InitResizing(next, conn.ClientEvents, firstCall);


            qb.Dispose();
			qb = null;

            dt.Dispose();
            dt = null;

            // Later Updates in the same request pass false to the filter and resizing setup.
            firstCall = false;
        }
		/// <summary>
		/// Refreshes without rebuilding columns; the evi argument is not used.
		/// </summary>
		internal void Update(DravaTor.C.ExtendedViewFieldInfo evi)
        {
            Update(false);
		}
		
		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e)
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
			this.chbResources.SelectedIndexChanged += new System.EventHandler(this.chbResources_SelectedIndexChanged);
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.ibDataSource.Click += new System.Web.UI.ImageClickEventHandler(this.ibDataSource_Click);
			this.lbtPrev.Click += new System.EventHandler(this.lbtPrev_Click);
            this.lbtToday.Click += new System.EventHandler(this.lbtToday_Click);
			this.lbtType0.Click += new System.EventHandler(this.lbtType0_Click);
            this.lbtType1.Click += new System.EventHandler(this.lbtType1_Click);
            this.lbtNext.Click += new System.EventHandler(this.lbtNext_Click);
			this.p.EventMoved += new BRIRENEX.WebPlanner.PlannerEventMoveHandler(this.p_EventMoved);
			this.p.PreRender += new System.EventHandler(this.p_PreRender);
			this.p.EventResized += new BRIRENEX.WebPlanner.PlannerEventResizeHandler(this.p_EventResized);
			this.p.EventCreated += new BRIRENEX.WebPlanner.PlannerEventEventHandler(this.p_EventCreated);
			this.p.HeaderClick += new BRIRENEX.WebPlanner.PlannerHeaderClickEventHandler(this.p_HeaderClick);
            this.p.SideBarClick += new BRIRENEX.WebPlanner.PlannerSideBarClickEventHandler(this.p_SideBarClick);
            this.rpp.SelectedIndexChanged += new System.EventHandler(this.rpp_SelectedIndexChanged);
            this.prev.SelectedIndexChanged += new System.EventHandler(this.prev_SelectedIndexChanged);
            this.next.SelectedIndexChanged += new System.EventHandler(this.next_SelectedIndexChanged);
			((System.ComponentModel.ISupportInitialize)(this.dpc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dpc)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dc)).EndInit();
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        /// <summary>
        /// Releases the resource table after the base control is disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (resources != null)
            {
                resources.Dispose();
                resources = null;
            } 
        }


		/// <summary>
		/// Switches the current thread to the user's culture just before the planner renders, so
		/// its dates and numbers are formatted under that culture.
		/// </summary>
		private void p_PreRender(object sender, System.EventArgs e)
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = user.Culture;
		}
		/// <summary>
		/// Redraws with the current settings.
		/// </summary>
		private void ibRefresh_Click(object sender, ImageClickEventArgs e)
		{	
			Update(false);
		}
		/// <summary>
		/// Period mode moves the start back by DaysNext days, the same step lbtNext moves forward,
		/// so Prev followed by Next returns to the same start; day mode delegates to dc.Prev.
		/// </summary>
		private void lbtPrev_Click(object sender, System.EventArgs e)
		{
			if (lbtType1.Enabled)
			{
				dpc.StartDate = dpc.StartDate.AddDays(-DaysNext);
			}
			else
			{
				dc.Prev();
			}
			Update(false);
		}
		/// <summary>
		/// Today becomes the anchor; in period mode the period starts DaysBack days before it.
		/// </summary>
		private void lbtToday_Click(object sender, System.EventArgs e)
		{
			if (lbtType1.Enabled)
			{
				dpc.StartDate = System.DateTime.Today.AddDays(-DaysBack);
			}
			else
			{
				dc.Date = System.DateTime.Today;
			}
			Update(false);
		}
		/// <summary>
		/// Mirror of lbtPrev_Click in the forward direction.
		/// </summary>
		private void lbtNext_Click(object sender, System.EventArgs e)
		{
			if (lbtType1.Enabled)
			{
				dpc.StartDate = dpc.StartDate.AddDays(DaysNext);
			}
			else
			{
				dc.Next();
			}
			Update(false);
		}
		/// <summary>
		/// Switches to period mode around the stored anchor date and marks the view for saving.
		/// </summary>
		private void lbtType0_Click(object sender, System.EventArgs e)
		{
			this.lbtType0.Enabled = false;
			this.lbtType1.Enabled = true;
			dpc.StartDate = this.Date.AddDays(-DaysBack);
			dpc.NumberOfDays = DaysBack + DaysNext;
			p.Controller = dpc;
			p.Mode.DayMapping = DayMapType.MultiResource;
			save = true;
			Update(false);
		}
        /// <summary>
        /// Switches to day mode on the stored anchor date and marks the view for saving.
        /// </summary>
        private void lbtType1_Click(object sender, System.EventArgs e)
        {
            this.lbtType0.Enabled = true;
            this.lbtType1.Enabled = false;
            dc.Date = this.Date;
            p.Controller = dc;
			save = true;
            Update(false);
		}
        /// <summary>
        /// A header click on an active planner with several resources singles out that column when
        /// all resources are shown, and otherwise returns to all resources; the columns are
        /// rebuilt.
        /// </summary>
        private void p_HeaderClick(object sender, PlannerHeaderClickEventArgs e) 
		{
			if (!active)
			{
				return;
			}
			if (resources.Rows.Count > 1)
			{

                lblResource.Text = resources.Rows.Count == p.Resources.Count ? e.Position.ToString() : "";
                save = true;
                Update(true);
            }
		}
		/// <summary>
		/// In period mode a side-bar click opens day mode on the clicked row, counted in days from
		/// the period start.
		/// </summary>
		private void p_SideBarClick(object sender, PlannerSideBarClickEventArgs e)
		{
			if (lbtType1.Enabled)
			{
				lbtType0.Enabled = true;
                lbtType1.Enabled = false;
                dc.Date = dpc.StartDate.AddDays(e.Row);
                p.Controller = dc;
				save = true;
				Update(false);
			}
		}
		/// <summary>
		/// For a new event, if a configured script runs and returns null, the creation is dropped
		/// and the view refreshed. Otherwise Save supplies a form id, and a non-zero result
		/// redirects to that form with vfdate set to this control's id.
		/// </summary>
		private void p_EventCreated(object sender, PlannerEventEventArgs e)
		{
			if (runScript && new DravaTor.C.PageInfo(this.Page).RunScript(sid, false, false, false, null, false) == null) 
			{
                Update(false);
				return;
			}
						

			int formid = 0;
			int itemid = this.Save(0, e.Event);

			if (itemid != 0)
			{
				DravaTor.C.PageInfo pageInfo = new DravaTor.C.PageInfo(this.Page);
				pageInfo.Redirect(DravaTor.C.FormPath.Url(itemid, formid) + "&vfdate=" + id);
                return;
			}
			
			Update(false);
		}
		/// <summary>
		/// Moves are written through Save with the event key as item id; a non-zero form id
		/// redirects to the form for that item, and zero only refreshes.
		/// </summary>
		private void p_EventMoved(object sender, PlannerEventMoveEventArgs e)
		{
			int itemid = Parser.ToInt32(e.Event.Key);
			int formid = this.Save(itemid, e.Event);

			if (formid != 0)
			{
				DravaTor.C.PageInfo pageInfo = new DravaTor.C.PageInfo(this.Page);
				pageInfo.Redirect(DravaTor.C.FormPath.Url(formid, itemid) + "&vfdate=" + id);
                return;
			}
			
			Update(false);
		}
		/// <summary>
		/// Same save-and-redirect path as a move.
		/// </summary>
		private void p_EventResized(object sender, PlannerEventResizeEventArgs e)
		{
            int itemid = Parser.ToInt32(e.Event.Key);
			int formid = this.Save(itemid, e.Event);

			if (formid != 0)
			{
				DravaTor.C.PageInfo pageInfo = new DravaTor.C.PageInfo(this.Page);
				pageInfo.Redirect(DravaTor.C.FormPath.Url(formid, itemid) + "&vfdate=" + id);
                return;
			}
			
			Update(false);
		}



		
		/// <summary>
		/// Writes a planner action to the underlying form and returns the start column's form when
		/// the caller should redirect, else 0. New events (id 0) require newrecord; changes to
		/// existing events are refused when drag and drop is denied.
		/// </summary>
		private int Save(int id, PlannerEvent e)
		{
			if (id == 0 && !this.newrecord || id != 0 && this.denydragdrop)
			{
				return 0;
			}

			DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(this.query, user, conn);
            if (qb.ID == 0)
            {
                qb.Dispose();
                qb = null;
                return 0;
            }
			DravaTor.C.ColumnInfo ciFrom = null, ciTo = null, ciTo2 = null, ciResource = null;
            DataTable dt = DravaTor.C.DefaultColumns.Get(qb, user, conn);
			// Column roles: 7 supplies its column default, 0 the start, 1 the end and 6 the
			// resource. A missing start column ends the save with 0.
			foreach (DataRow dr in dt.Rows)
            {
                int ctype = Parser.ToInt32(dr["ctype"]);
                if (ctype == 7)
                {
                    ciFrom = new DravaTor.C.ColumnInfo((int)dr["columnid"], false, conn);
                }
                else if (ctype == 0)
                {
                    ciTo = new DravaTor.C.ColumnInfo((int)dr["columnid"], false, conn);
                }
                else if (ctype == 1)
                {
                    ciTo2 = new DravaTor.C.ColumnInfo((int)dr["columnid"], false, conn);
                }
                else if (ctype == 6)
                {
                    ciResource = new DravaTor.C.ColumnInfo((int)dr["columnid"], false, conn);
                }
            }
			if (ciTo == null)
            {
                qb.Dispose();
                qb = null;
                dt.Dispose();
                dt = null;
                return 0;
            }


            // The target resource's stored value goes into the session; a move between resources
            // also records the source and target values.
            Session["PlannerResource"] = SetResource(e.ResourceID);
			if (e.Key.Length != 0 && e.ResourceID != e.ResourceID2)
            {
				Session["PlannerResourceFrom"] = SetResource(e.ResourceID2);
                Session["PlannerResourceTo"] = Session["PlannerResource"];
            }

			// The default-value table has a single row; each value is added only if its column is
			// not already present, so existing columns are left unchanged.
			DravaTor.C.DefaultValues defaultValues = new DravaTor.C.DefaultValues();
			if (defaultValues.Table == null)
				defaultValues.CreateTable();

            if (ciFrom != null && ciFrom.Form == ciTo.Form && !defaultValues.Table.Columns.Contains(ciFrom.DbName))
            {
				defaultValues.Table.Columns.Add(ciFrom.DbName);
				defaultValues.Table.Rows[0][ciFrom.DbName] = ciFrom.Default;
            }

            if (!defaultValues.Table.Columns.Contains(ciTo.DbName))
            {
				defaultValues.Table.Columns.Add(ciTo.DbName, typeof(DateTime));
				defaultValues.Table.Rows[0][ciTo.DbName] = e.StartTime;
            }
            if (ciTo2 != null && ciTo2.Form == ciTo.Form && !defaultValues.Table.Columns.Contains(ciTo2.DbName))
            {
				defaultValues.Table.Columns.Add(ciTo2.DbName, typeof(DateTime));
				// In period mode the end written is one day before the planner's end time.
				defaultValues.Table.Rows[0][ciTo2.DbName] = (this.p.Controller == this.dpc ? e.EndTime.AddDays(-1) : e.EndTime);
            }


            // The resource value goes to the resource column when it belongs to the start column's
            // form. Otherwise, for SQL resources, the query's joins are searched for one that
            // links the resource form to that form, and its column on the start form receives the
            // value. Failed conversions are ignored.
            if (ciResource != null)
            {
                if (ciResource.Form == ciTo.Form)
                {
                    if (!defaultValues.Table.Columns.Contains(ciResource.DbName))
                    {
						defaultValues.Table.Columns.Add(ciResource.DbName, DbType.GetSystemType(DbType.GetType(ciResource.Type, ciResource.Validation)));
						try { defaultValues.Table.Rows[0][ciResource.DbName] = SetResource(e.ResourceID); }
                        catch { }
                    }
                }
                else if (this.restype == 1 && this.query1 != 0 && qb.Joins != null && qb.Joins.Count != 0)
                {
					DravaTor.C.QueryBuilder qb2 = new DravaTor.C.QueryBuilder(this.query1, user, conn);
                    if (qb2.ID != 0 && ciResource.Form == qb2.FormInfo.ID)
                    {
                        DravaTor.C.ColumnInfo c1, c2;
                        foreach (DataRow dr in qb.Joins)
                        {
                            if (ciResource.Form == Parser.ToInt32(dr["form"]))
                            {
                                c1 = new DravaTor.C.ColumnInfo(Parser.ToInt32(dr["c1"]), false, conn);
                                c2 = new DravaTor.C.ColumnInfo(Parser.ToInt32(dr["c2"]), false, conn);
                                if (c1.Form == ciTo.Form)
                                {
                                    if (!defaultValues.Table.Columns.Contains(c1.DbName))
                                    {
										defaultValues.Table.Columns.Add(c1.DbName, DbType.GetSystemType(DbType.GetType(c1.Type, c1.Validation)));
										try { defaultValues.Table.Rows[0][c1.DbName] = SetResource(e.ResourceID); }
                                        catch { }
                                    }
                                    break;
                                }
                                else if (c2.Form == ciTo.Form)
                                {
                                    if (!defaultValues.Table.Columns.Contains(c2.DbName))
                                    {
										defaultValues.Table.Columns.Add(c2.DbName, DbType.GetSystemType(DbType.GetType(c2.Type, c2.Validation)));
										try { defaultValues.Table.Rows[0][c2.DbName] = SetResource(e.ResourceID); }
                                        catch { }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    qb2.Dispose();
                    qb2 = null;
                }
            }


			// Multiple assignment writes the values straight to record id through
			// DataSaverSynchro, starts the synchronisation thread and returns 0, so no redirect
			// happens; otherwise the defaults are stored for the form the caller opens.
			if (this.multipleAssignment)
			{
				DravaTor.C.DataSaverSynchro dss = new DravaTor.C.DataSaverSynchro(ciTo.Form, id, user, conn);
				foreach (DataColumn dc in defaultValues.Table.Columns)
					if (dss.Contains(dc.ColumnName)) dss.Set(dc.ColumnName, defaultValues.Table.Rows[0][dc]);
				
				dss.Save(false, null, null, conn);
			
				DravaTor.C.SynchroThread thread = new DravaTor.C.SynchroThread("Planner/SaveValue", user, conn);
				thread.Start();
			}
			else
			{
				defaultValues.Save();
			}

            qb.Dispose();
            qb = null;
			dt.Dispose();
			dt = null;

			return this.multipleAssignment ? 0 : ciTo.Form;
		}
		/// <summary>
		/// Recomputes the period around the anchor when a span changes; the redraw comes from
		/// btRefresh, which the dropdown's onchange script clicks.
		/// </summary>
		private void prev_SelectedIndexChanged(object sender, EventArgs e)
        {
			dpc.StartDate = this.Date.AddDays(-DaysBack);
			dpc.NumberOfDays = DaysBack + DaysNext;
			save = true;
		}
		private void next_SelectedIndexChanged(object sender, EventArgs e)
        {
			dpc.StartDate = this.Date.AddDays(-DaysBack);
			dpc.NumberOfDays = DaysBack + DaysNext;
            save = true;
		}
        /// <summary>
        /// Zoom only needs to be saved; btRefresh's handler redraws.
        /// </summary>
        private void rpp_SelectedIndexChanged(object sender, EventArgs e)
		{
			save = true;
		}
		/// <summary>
		/// Target of the dropdowns' onchange script; runs after their change handlers in the same
		/// postback.
		/// </summary>
		private void btRefresh_Click(object sender, EventArgs e)
        {
            Update(false);
        }

		/// <summary>
		/// Toggles the resource checkbox list and saves its visibility.
		/// </summary>
		private void ibDataSource_Click(object sender, ImageClickEventArgs e)
        {
			save = true;
			chbResources.Visible = !chbResources.Visible;
            Update(false);
		}
		/// <summary>
		/// Keeps at least one resource ticked, saves the selection and rebuilds the columns.
		/// </summary>
		private void chbResources_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowHideResources();
			save = true;
			Update(true);
		}
		/// <summary>
		/// Ticks every resource when none is ticked, so the checkbox selection is never empty.
		/// </summary>
		private void ShowHideResources()
        {
			bool b = false;
            for (int i = 0; i < chbResources.Items.Count; i++)
            {
				if (chbResources.Items[i].Selected)
				{
					b = true;
					break;
				}
            }
			if (!b)
			{
                for (int i = 0; i < chbResources.Items.Count; i++)
				{
                    chbResources.Items[i].Selected = true;
				}
			}
		}

	}
}
