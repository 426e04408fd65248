/*
 * Renders administrator-only diagnostic reports into the literal l: raw table contents, a single
 * form or view page definition, rights trees, group summaries, table row counts, full-text catalog
 * views and a dependency map of forms and columns. Page_Load either fills the four drop-down lists
 * for interactive use or, when the query string names a table, form, view page or type, calls the
 * matching click handler directly and hides div so the output prints on its own. Each report
 * handler opens its own DbConnection, writes HTML into l and points btReport at a Tools.aspx URL
 * that reproduces the same output. Postback links built by the row-count and history reports lead
 * to lb1_Click, lb2_Click and btRestore_Click, which delete or restore rows and then re-run the
 * report they came from.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public class Tools : System.Web.UI.Page
    {
		/// <summary>
		/// Holds the HTML of whichever report ran last; every report handler replaces its Text
		/// rather than appending to it.
		/// </summary>
		protected Literal l;
		protected HtmlTable Table1;
		/// <summary>
		/// Table list: a leading entry with value "0", which bt_Click treats as every listed table,
		/// followed by table names. bt_Click and the type 4 branch of bt4_Click read its value.
		/// </summary>
		protected DropDownList ddl;
		protected ImageButton bt;
		protected ImageButton bt2;
		/// <summary>
		/// Form ids from stables, shown as "id / dbname" with the bare id as the value.
		/// </summary>
		protected DropDownList ddl2;
		protected ImageButton bt3;
		/// <summary>
		/// View page ids, used as both text and value.
		/// </summary>
		protected DropDownList ddl3;
		protected HtmlGenericControl lbl2, lbl3;
		/// <summary>
		/// Report type codes read by bt4_Click; the numeric item values, not the list order, select
		/// the branch.
		/// </summary>
		protected DropDownList ddl4;
		protected ImageButton bt4;
		protected HtmlGenericControl lbl;
		protected HtmlGenericControl lbl4;
		/// <summary>
		/// Client-side print button; its onclick is built once on the first request.
		/// </summary>
		protected Button btPrint;
		/// <summary>
		/// Made visible by each report handler, which also sets its onclick to open the same report
		/// in a new Tools.aspx window.
		/// </summary>
		protected Button btReport;
		/// <summary>
		/// Hidden on the server in report mode, and hidden briefly on the client while printing.
		/// </summary>
		protected HtmlGenericControl div;
		/// <summary>
		/// Postback target for the delete-all links in the row-count report; the table name arrives
		/// as the event argument.
		/// </summary>
		protected LinkButton lb1;
		/// <summary>
		/// Postback target for the links that delete rows older than six months; the table name
		/// arrives as the event argument.
		/// </summary>
		protected LinkButton lb2;
		/// <summary>
		/// Both fields are handed to C.Scroll.InitScript on the first request.
		/// </summary>
		protected HtmlInputHidden hfScrollX, hfScrollY;
		/// <summary>
		/// Receives the script registered from conn.ClientEvents on the first request.
		/// </summary>
		protected Literal js;
		/// <summary>
		/// Written on the client as "table;id" by the restore links UpdateTable adds to history
		/// tables, then parsed by btRestore_Click.
		/// </summary>
		protected HtmlInputHidden hfRestore;
		/// <summary>
		/// Clicked from the client through C.Client.ClickButton inside those restore links.
		/// </summary>
		protected Button btRestore;
		protected _Title title;
		/// <summary>
		/// Set in OnInit from C.User.Current, so it is ready for Page_Load and every event handler;
		/// it supplies the rights check, dictionary text and all table formatting.
		/// </summary>
		private C.User user;

		/// <summary>
		/// Page state is read through Web.ViewState.Decompress instead of the default mechanism;
		/// this override must stay paired with the save override, which writes through Compress.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Web.ViewState.Decompress(Page);
		}

		/// <summary>
		/// Counterpart of the load override: whatever Compress writes here is what Decompress must
		/// read back on the next postback.
		/// </summary>
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Web.ViewState.Compress(Page, viewState);
		}

		/// <summary>
		/// Chooses between report mode, driven by the query string and run on every request, and
		/// interactive mode, which builds the drop-downs only on the first request and relies on
		/// view state to keep them on postbacks.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The assignment chain shows or hides the title and main table by the administrator
			// flag and then tests that same value, so other users get an empty page. Click events
			// are still raised after Load returns, which is why every handler repeats the check.
			if (!(title.Visible = Table1.Visible = user.AdministratorRights))
				return;

			// Report mode: any of these parameters means the page was opened from a btReport link.
			if (Request.QueryString["dbname"] != null || C.QS.Form != 0 || C.QS.ViewPage != 0 || Request.QueryString["type"] != null)
			{
				// Precedence is form, then view page, then type, then dbname. For example
				// ?type=4&dbname=x goes to bt4_Click, which reads dbname itself, so the table list
				// is not built for it.
				if (C.QS.Form != 0)
					bt2_Click(sender, null);
				else if (C.QS.ViewPage != 0)
					bt3_Click(sender, null);
				else if (Request.QueryString["type"] != null)
					bt4_Click(sender, null);
				else if (Request.QueryString["dbname"] != null)
				{
					// Only the plain-table report needs ddl filled in report mode, because
					// bt_Click with dbname "0" walks ddl.Items. The filter below repeats the
					// interactive one and the two must stay in step.
					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();

					DbStructure db = new DbStructure(DbStructure.DB(), conn);
					DataView view = new DataView(conn.Tables(true));
					view.Sort = "name";

					// The all-tables entry with value "0" is added before the loop so it stays
					// first.
					ddl.Items.Add(new ListItem("(" + user.Dictionary[49] + ")", "0"));
					foreach (DataRowView o in view)
					{
						string name = o[0].ToString();

						// A table is listed if its name contains '$', starts with ng_ or one of
						// the s-prefixes, or is known to DbStructure; any other name from
						// conn.Tables is left out. Since StartsWith is used, the susers prefix
						// also admits names such as susers_vf.
						if (name.IndexOf('$') != -1 ||
							name.StartsWith("ng_") || db.Contains(name) ||
							name.StartsWith("sholiday") ||
							name.StartsWith("sinvalidlogins") ||
							name.StartsWith("slayout") ||
							name.StartsWith("sstatistics") ||
							name.StartsWith("ssynchro") ||
							name.StartsWith("susergroups") ||
							name.StartsWith("susers"))
							ddl.Items.Add(name);
					}

					// Closed before bt_Click, which opens a connection of its own.
					conn.Close();
					conn.Dispose();

					// e is null here; bt_Click takes its table name from the query string in this
					// mode.
					bt_Click(sender, null);
				}

				// Hiding div leaves only the report output on the page for printing.
				div.Visible = false;
			}
			else
			{
				// Registered on every interactive request, postbacks included, because a script
				// block registration does not carry over between requests.
				Page.RegisterClientScriptBlock("Scripts", C.Client.Scripts());

				// Lists, tooltips and client handlers are built once; on postbacks they come back
				// from view state, so the database is queried for them only on the first request.
				if (!Page.IsPostBack)
				{
					C.Controls.ddl_Init(ddl);
					C.Controls.ddl_Init(ddl2);
					C.Controls.ddl_Init(ddl3);
					C.Controls.ddl_Init(ddl4);

					// All four run buttons share one tooltip and the same jsWait() onclick.
					bt.ToolTip = bt2.ToolTip = bt3.ToolTip = bt4.ToolTip = user.Dictionary[697];

					bt.Attributes["onclick"] = bt2.Attributes["onclick"] = bt3.Attributes["onclick"] = bt4.Attributes["onclick"] = "jsWait();";

					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();

					DbStructure db = new DbStructure(DbStructure.DB(), conn);
					DataView view = new DataView(conn.Tables(true));
					view.Sort = "name";

					ddl.Items.Add(new ListItem("(" + user.Dictionary[49] + ")", "0"));
					foreach (DataRowView o in view)
					{
						string name = o[0].ToString();

						if (name.IndexOf('$') != -1 ||
							name.StartsWith("ng_") || db.Contains(name) ||
							name.StartsWith("sholiday") ||
							name.StartsWith("sinvalidlogins") ||
							name.StartsWith("slayout") ||
							name.StartsWith("sstatistics") ||
							name.StartsWith("ssynchro") ||
							name.StartsWith("susergroups") ||
							name.StartsWith("susers"))
							ddl.Items.Add(name);
					}

					// Forms come from stables in id order; the text is "id / dbname" and the value
					// is the id that bt2_Click parses.
					DataTable dt = Data.Get("SELECT id, dbname FROM stables ORDER BY id", conn);
					foreach (DataRow dr in dt.Rows)
						ddl2.Items.Add(new ListItem(dr[0].ToString() + " / " + dr[1], dr[0].ToString()));
					dt.Dispose();
					dt = null;

					// Ids arrive in the order of the id-ordered query handed to C.Rights.Ids.
					foreach (int id in C.Rights.Ids("SELECT id FROM sviewpages ORDER BY id", conn))
						ddl3.Items.Add(id.ToString());

					// Each value is the type code bt4_Click branches on: 8 row counts; 0, 7 and 1
					// the three rights trees; 9 the group summary; 5 and 6 the dictionary
					// redirects; 10 the dependency map.
					ddl4.Items.Add(new ListItem(user.Dictionary[1111], "8"));
					ddl4.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[807], "(" + user.Dictionary[69] + ")" }), "0"));
					ddl4.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[807], "(" + user.Dictionary[1041] + ")" }), "7"));
					ddl4.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[807], "(" + user.Dictionary[178] + ")" }), "1"));
					ddl4.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[807], "(" + user.Dictionary[1021] + ")" }), "9"));
					ddl4.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[285], "(Export)" }), "5"));
					ddl4.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[285], "(Import)" }), "6"));
					ddl4.Items.Add(new ListItem(user.Dictionary[450], "10"));
					// Codes 2, 3 and 4 query sys.fulltext_languages, sys.fulltext_indexes and
					// sp_help_fulltext_columns, which are SQL Server catalog objects, so they are
					// offered only for that driver.
					if (conn.Driver == DbDriver.SqlServer)
					{
						ddl4.Items.Add(new ListItem(user.Dictionary[381], "2"));
						ddl4.Items.Add(new ListItem(user.Dictionary[380], "3"));
						ddl4.Items.Add(new ListItem(user.Dictionary[379], "4"));
					}

					// InitScript is given conn.ClientEvents before that collection is registered
					// into js on the next line.
					C.Scroll.InitScript(hfScrollX, hfScrollY, null, conn.ClientEvents, 0, user, conn);

					conn.ClientEvents.Register(js);

					conn.Close();
					conn.Dispose();

					btPrint.Text = user.Dictionary[752];
					// Printing hides div, calls window.print and after 1000 ms shows div again
					// through jsDisplay; returning false keeps the button from posting back.
					btPrint.Attributes["onclick"] = C.Client.ID(div) + ".style.display = 'none'; window.print(); setTimeout('" + C.Client.ID("div", true) + ".style.display = jsDisplay(true);', 1000); return false;";
				}

				// Title and labels are set on every interactive request, postbacks included.
				title.FillControl(user.Dictionary[1135], 0, 0);
				title.SetUserMode();

				// Each label is paired with the drop-down it describes.
				C.Controls.Fill(lbl, user.Dictionary[233], ddl);
				C.Controls.Fill(lbl2, user.Dictionary[303], ddl2);
				C.Controls.Fill(lbl3, user.Dictionary[1038], ddl3);
				C.Controls.Fill(lbl4, user.Dictionary[711], ddl4);

				DomLib.Setup(Page);
			}
		}

		/// <summary>
		/// Handlers are wired before base.OnInit, and user is read after it; since Load and the
		/// click events come later in the page cycle, user is set before any of them runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = C.User.Current;
		}

		/// <summary>
		/// Wires each button to its handler. lb1 and lb2 are only clicked through __doPostBack
		/// calls built in bt4_Click, and btRestore through the history links built in UpdateTable.
		/// </summary>
		private void InitializeComponent()
		{
            this.bt.Click += new System.Web.UI.ImageClickEventHandler(this.bt_Click);
            this.bt2.Click += new System.Web.UI.ImageClickEventHandler(this.bt2_Click);
            this.bt3.Click += new System.Web.UI.ImageClickEventHandler(this.bt3_Click);
            this.bt4.Click += new System.Web.UI.ImageClickEventHandler(this.bt4_Click);
			this.lb1.Click += new System.EventHandler(this.lb1_Click);
			this.lb2.Click += new System.EventHandler(this.lb2_Click);
			this.btRestore.Click += new System.EventHandler(this.btRestore_Click);
            this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Accepts one or more word characters, $, # or @ and nothing else; null and empty fail.
		/// For example "sstatistics", "x$y" and "0" pass, while "dbo.x" and "a b" fail. It is
		/// checked before a name is put into SQL text in bt_Click, the type 4 branch and
		/// btRestore_Click, and before it is put into a report URL.
		/// </summary>
		private static bool IsTableName(string name)
		{
			return name != null && Regex.IsMatch(name, @"^[\w$#@]+$");
		}

		/// <summary>
		/// Shows the raw contents of one table, or of every listed table when the value is "0",
		/// then sets btReport to reopen the same view. In report mode the query-string dbname
		/// overrides ddl.
		/// </summary>
		private void bt_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (!user.AdministratorRights)
				return;

			string dbname = ddl.SelectedValue;
			if (Request.QueryString["dbname"] != null)
				dbname = Request.QueryString["dbname"].ToString();
			
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			C.Moduls.CSS css = new C.Moduls.CSS(false, conn);

			try
			{
				// "0" walks ddl.Items, so the list must already be filled; in report mode
				// Page_Load fills it just for this.
				if (dbname == "0")
				{
					StringBuilder sb = new StringBuilder();

					foreach (ListItem li in ddl.Items)
						if (li.Value != "0" && IsTableName(li.Value))
						{
							// Tables whose name contains '$' are read unordered; all others are
							// ordered by id.
							DataTable table = Data.Get("SELECT * FROM " + li.Value + (li.Value.IndexOf('$') != -1 ? "" : " ORDER BY id"), conn);

							UpdateTable(table, li.Value, conn);

							// The boolean argument is false for sngscript, semailbuilder and
							// history tables, the three kinds UpdateTable adds markup to. Each
							// table's output is followed by a line break.
							sb.Append(user.FormatDataTable2(table, user.Join(" ", new object[] { user.Dictionary[233], user.InDoubleQuotes(li.Value, false) }), null, li.Value != "sngscript" && li.Value != "semailbuilder" && !li.Value.EndsWith("_history"), true, css));
							sb.Append("<br>");

							table.Dispose();
							table = null;
						}

					// Reached only if every table loaded; an exception from any one of them
					// replaces the whole output with that message.
					l.Text = sb.ToString();
				}
				else if (IsTableName(dbname))
				{
					// A name that is neither "0" nor passes IsTableName skips both branches and
					// leaves l unchanged.
					DataTable table = Data.Get("SELECT * FROM " + dbname + (dbname.IndexOf('$') != -1 ? "" : " ORDER BY id"), conn);

					UpdateTable(table, dbname, conn);

					l.Text = user.FormatDataTable2(table, user.Join(" ", new object[] { user.Dictionary[233], user.InDoubleQuotes(dbname, false) }), null, dbname != "sngscript" && dbname != "semailbuilder" && !dbname.EndsWith("_history"), true, css);

					table.Dispose();
					table = null;
				}
			}
			catch (Exception ex)
			{
				// Any failure inside the try shows only the exception message, wrapped by
				// Email.Message.Container.
				l.Text = Email.Message.Container(ex.Message);
			}
			
			// Closed after the catch, so the connection is released whether or not a table failed.
			conn.Close();
			conn.Dispose();

			btReport.Visible = true;
			// The link carries the URL-encoded table name, or an empty dbname when the name fails
			// IsTableName. An empty value is still present, so the new window enters report mode
			// and reaches bt_Click, where neither branch matches and nothing is shown. "0" passes
			// IsTableName, so the all-tables choice opens Tools.aspx?dbname=0 and renders every
			// table again.
			btReport.Attributes["onclick"] = "var o = window.open('Tools.aspx?dbname=" + (IsTableName(dbname) ? HttpUtility.UrlEncode(dbname) : "") + "'); if (o != null) o.focus(); return false;";
		}

		/// <summary>
		/// Adds interactive markup to cells of three kinds of table before display, changing only
		/// the in-memory DataTable. In report mode it returns at once so the printable output
		/// carries no links.
		/// </summary>
		private void UpdateTable(DataTable data, string dbname, DbConnection conn)
		{
			if (Request.QueryString["dbname"] != null)
				return;

			if (dbname == "sngscript")
			{
				foreach (DataRow row in data.Rows)
					row["exception"] = row["exception"] + C.ToolTip.HelpIcon(user.Join("", new object[] { user.Dictionary[697], "..." }), DomLib.Hand, C.Client.Open("Script/Script.aspx?form=" + row["form"] + "&action=" + row["action"], C.Client.OpenParameter_Scrollbars) + " return false;");
			}
			else if (dbname == "semailbuilder")
			{
				// One extra query per row looks up the sngscript line whose email equals this
				// row's id; rows with no such line get no icon, and when several match only the
				// first row read is used.
				foreach (DataRow row in data.Rows)
				{
					DbRow r = new DbRow("SELECT id, form FROM sngscript WHERE email = " + row["id"], conn);
					if (r.Read())
						row["header"] = row["header"] + C.ToolTip.HelpIcon(user.Join("", new object[] { user.Dictionary[697], "..." }), DomLib.Hand, C.Client.Open("Script/MailBuilder.aspx?id=" + row["id"] + "&line=" + r["id"] + "&form=" + r["form"]) + " return false;");
				}
			}
			else if (dbname.EndsWith("_history"))
			{
				// Only rows with a non-empty deleted value get a restore link. The link confirms,
				// writes "table;id" into hfRestore and clicks btRestore; btRestore_Click splits on
				// that ';' and expects exactly two parts, so both sides must keep the format. Row
				// 42 of x_history writes x_history;42.
				foreach (DataRow row in data.Rows)
					if (row["deleted"].ToString().Length != 0)
						row["deleted"] = "<a class=\"lf\" href=\"javascript:\" title=\"" + user.Dictionary[1149] + "\" onclick=\"cancelBubble2(event); if (confirm2('" + Client.Text(user.Dictionary[1150]) + "')) { " + C.Client.ID(hfRestore) + ".value = '" + dbname + ";" + row["id"] + "'; " + C.Client.ClickButton(btRestore) + " } return false;\">" + row["deleted"] + "</a>";
			}
		}

		/// <summary>
		/// Shows the stables row of one form under a title naming its app group, app and form. The
		/// id comes from ddl2, or from C.QS.Form when that is non-zero.
		/// </summary>
		private void bt2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (!user.AdministratorRights)
				return;

			int form_id = Parser.ToInt32(ddl2.SelectedValue);
			if (C.QS.Form != 0)
				form_id = C.QS.Form;

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			try
			{
				// Form, app and app group are resolved in a chain, each from the one before, only
				// to build the title path.
				C.FormInfo fi = new C.FormInfo(form_id, conn);
				C.AppInfo ai = new C.AppInfo(fi.App, conn);
				C.AppGroupInfo agi = new C.AppGroupInfo(ai.AppGroup, conn);

				DataTable dt = Data.Get("SELECT * FROM stables WHERE id = " + form_id, conn);
				StringBuilder title = new StringBuilder();
				title.Append(user.Join(" ", new object[] { user.Dictionary[303], user.InDoubleQuotes(user.Join(" / ", new object[] { user.Translate(agi.Name), user.Translate(ai.Name), user.Translate(fi.Name) }), false) }));
				// The link that opens the form is added only when the page was not opened with a
				// form parameter and the row exists.
				if (Request.QueryString["form"] == null && dt.Rows.Count != 0)
					title.Append(C.ToolTip.HelpIcon(user.Dictionary[697], DomLib.Hand, "jsWait('Form.aspx?form=" + form_id + "');"));
				l.Text = user.FormatDataTable2(dt, title.ToString(), null, false, true, new C.Moduls.CSS(false, conn));

				dt.Dispose();
				dt = null;
			}
			catch (Exception ex)
			{
				l.Text = Email.Message.Container(ex.Message);
			}

			conn.Close();
			conn.Dispose();

			btReport.Visible = true;
			// btReport opens Tools.aspx with the same form id in the query string.
			btReport.Attributes["onclick"] = "var o = window.open('Tools.aspx?form=" + form_id + "'); if (o != null) o.focus(); return false;";
		}

		/// <summary>
		/// Same flow as bt2_Click for a view page: the id comes from ddl3 or C.QS.Viewpage, the
		/// title path is group / app / view page, and the data is the sviewpages row.
		/// </summary>
		private void bt3_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (!user.AdministratorRights)
				return;

			int viewpage_id = Parser.ToInt32(ddl3.SelectedValue);
			if (C.QS.ViewPage != 0)
				viewpage_id = C.QS.ViewPage;

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			try
			{
				C.ViewPageInfo vpi = new C.ViewPageInfo(viewpage_id, conn);
				C.AppInfo ai = new C.AppInfo(vpi.App, conn);
				C.AppGroupInfo agi = new C.AppGroupInfo(ai.AppGroup, conn);

				DataTable dt = Data.Get("SELECT * FROM sviewpages WHERE id = " + viewpage_id, conn);
				StringBuilder title = new StringBuilder();
				title.Append(user.Join(" ", new object[] { user.Dictionary[1038], user.InDoubleQuotes(user.Join(" / ", new object[] { user.Translate(agi.Name), user.Translate(ai.Name), user.Translate(vpi.Name) }), false) }));
				// The link that opens the view page is added only outside a viewpage query and
				// only when the row exists.
				if (Request.QueryString["viewpage"] == null && dt.Rows.Count != 0)
					title.Append(C.ToolTip.HelpIcon(user.Dictionary[697], DomLib.Hand, "jsWait('ViewPage.aspx?viewpage=" + viewpage_id + "');"));
				l.Text = user.FormatDataTable2(dt, title.ToString(), null, false, true, new C.Moduls.CSS(false, conn));
				dt.Dispose();
				dt = null;
			}
			catch (Exception ex)
			{
				l.Text = Email.Message.Container(ex.Message);
			}

			conn.Close();
			conn.Dispose();

			btReport.Visible = true;
			btReport.Attributes["onclick"] = "var o = window.open('Tools.aspx?viewpage=" + viewpage_id + "'); if (o != null) o.focus(); return false;";
		}

		/// <summary>
		/// Runs the tool report chosen by a type code, from ddl4 or, in report mode, from the query
		/// string; dbname is taken the same way for type 4. Groups, their hashtable and the Rights2
		/// renderer are loaded before branching, for every type.
		/// </summary>
		private void bt4_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (!user.AdministratorRights)
				return;

			int type = Parser.ToInt32(ddl4.SelectedValue);
			if (Request.QueryString["type"] != null)
				type = Parser.ToInt32(Request.QueryString["type"]);

			string dbname = ddl.SelectedValue;
			if (Request.QueryString["dbname"] != null)
				dbname = Request.QueryString["dbname"].ToString();

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			DataTable dt_groups = C.Rights.GroupsUsers(true, false, conn);
			Hashtable ht_groups = Data.Hashtable(dt_groups);

			C.Rights2 rights = new C.Rights2(conn);

			// Rights trees. Types 0, 1 and 7 share one walk: app groups, their apps, then forms
			// (not for 7) and view pages grouped by category. Type 1 adds each form's and view
			// page's fields. row is the depth value passed to rights.tr; each increment is matched
			// by a decrement, so it is back at 0 after every app group.
			if (type == 0 || type == 1 || type == 7)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\">");

				int row = 0;
				DataTable dt1 = C.AppGroupInfo.Get(user, conn);
				foreach (DataRow dr1 in dt1.Rows)
				{
					DataTable dt2 = C.AppInfo.Get((int)dr1["id"], false, user, conn);

					// A group with no apps is drawn ReadOnly, otherwise Read. Every entry is
					// written as tr, then its rights, then tr2.
					rights.tr(sb, dt2.Rows.Count == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, user.Join(" ", new object[] { user.Dictionary[66], user.InDoubleQuotes(dr1["name"], true) }));
					rights.rights(sb, C.AppGroupInfo.LoadRights((int)dr1["id"], conn), ht_groups, user);
					rights.tr2(sb);
					row++;

					// Only apps whose appgroup equals this group's id are drawn.
					foreach (DataRow dr2 in dt2.Rows)
						if ((int)dr2["appgroup"] == (int)dr1["id"])
						{
							// Apps of type -1 get a single row under a fixed label and none of the
							// form, category or view page rows.
							if (Parser.ToInt32(dr2["type"]) == -1)
							{
								rights.tr(sb, C.Rights.Type.Single, row, user.Dictionary[867]);
								rights.rights(sb, C.AppInfo.LoadRights((int)dr2["id"], conn), ht_groups, user);
								rights.tr2(sb);
							}
							else
							{
								rights.tr(sb, C.Rights.Type.Read, row, user.Join(" ", new object[] { user.Dictionary[63], user.InDoubleQuotes(dr2["name"], true) }));
								rights.rights(sb, C.AppInfo.LoadRights((int)dr2["id"], conn), ht_groups, user);
								rights.tr2(sb);

                                // Depth trace for types 0 and 1 with an app at depth L: the forms
                                // header sits at L+1, forms at L+2, fields at L+3 and back to L+2,
                                // and the decrement after the loop leaves L+1, where the view page
                                // header and categories continue. Type 7 skips this block and
                                // stays at L.
                                if (type != 7)
                                {
                                    row++;
                                    DataTable dt3 = C.FormInfo.Get((int)dr2["id"], user.Language, conn);
                                    rights.tr(sb, dt3.Rows.Count == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, "<b>" + user.Dictionary[305] + "</b>");
                                    rights.tr2(sb);
                                    row++;

                                    foreach (DataRow dr3 in dt3.Rows)
                                    {
                                        DataTable dt4 = C.ColumnInfo.Get((int)dr3["id"], false, true, false, user, conn);

                                        // A form row is ReadOnly when the form has no columns or
                                        // the type is 0; outside type 0 its label carries "ID n"
                                        // and the quoted name.
                                        rights.tr(sb, (dt4.Rows.Count == 0 || type == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read), row, type != 0 ? user.Join(" ", new object[] { user.Join(" ", new object[] { user.Dictionary[303], "ID " + dr3["id"] }), user.InDoubleQuotes(user.Translate(dr3["name"]), true) }) : user.Translate(dr3["name"]));
                                        rights.rights(sb, C.FormInfo.LoadRights((int)dr3["id"], conn), ht_groups, user, true, false);
                                        rights.tr2(sb);

                                        if (type == 1)
                                        {
                                            row++;
                                            foreach (DataRow dr4 in dt4.Rows)
                                            {
                                                // Title and Tab entries are labeled from def, all
                                                // others from name; Tab rows also pass true for both
                                                // extra flags of tr and rights.
                                                string field = dr4["type"].ToString() != "Title" && dr4["type"].ToString() != "Tab" ? "name" : "def";
                                                bool tab = dr4["type"].ToString() == "Tab";
                                                rights.tr(sb, C.Rights.Type.ReadOnly, row, user.Join(" ", new object[] { dr4["type"], dr4[field].ToString().Length == 0 ? "" : "(" + user.Translate(dr4[field]) + ")" }), tab, tab);
                                                rights.rights(sb, C.ColumnInfo.LoadRights((int)dr4["id"], conn), ht_groups, user, tab, tab);
                                                rights.tr2(sb);
                                            }
                                            // Undoes the row++ above so the next form starts at
                                            // the form depth.
                                            row--;
                                        }

                                        dt4.Dispose();
                                        dt4 = null;
                                    }
                                    row--;

                                    dt3.Dispose();
                                    dt3 = null;
                                }
								
								// When no categories come back and the table has no columns, id
								// and name are added so the uncategorized entry below can still be
								// created.
								DataTable dt5 = C.CategoryInfo.Get((int)dr2["id"], true, user, conn);
								if (dt5.Rows.Count == 0 && dt5.Columns.Count == 0)
								{
									dt5.Columns.Add("id", typeof(int));
									dt5.Columns.Add("name");
								}

                                if (type != 7)
                                {
                                    string id_vpid = C.ViewPageInfo.Get_ID((int)dr2["id"], true, user, conn);
                                    // The view page header is ReadOnly when the app has neither
                                    // view page ids nor categories.
                                    rights.tr(sb, id_vpid.Length == 0 && dt5.Rows.Count == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, "<b>" + user.Dictionary[1041] + "</b>");
                                    rights.tr2(sb);
                                }

                                // A synthetic category with id 0 is appended so view pages without
                                // a category are listed too; it gets no row of its own.
                                DataRow dr = dt5.NewRow();
								dr["id"] = 0;
								dr["name"] = "";
								dt5.Rows.Add(dr);

								foreach (DataRow drc in dt5.Rows)
								{
									// View pages of this app in this category; for id 0, the ones
									// without a category.
									DataTable dt3 = C.ViewPageInfo.Get((int)dr2["id"], (int)drc["id"], false, true, user, conn);

									// A real category gets its own row one level deeper. For type
									// 1 with the header at L+1: category at L+2, its view pages at
									// L+3, their fields at L+4; the id 0 entry puts its view pages
									// directly at L+2.
									if ((int)drc["id"] != 0)
									{
										row++;
										rights.tr(sb, dt3.Rows.Count == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, user.Join(" ", new object[] { user.Dictionary[127], user.InDoubleQuotes(user.Translate(drc["name"]), true) }));
										rights.rights(sb, C.CategoryInfo.LoadRights((int)drc["id"], conn), ht_groups, user);
										rights.tr2(sb);
									}

									row++;

									foreach (DataRow dr3 in dt3.Rows)
									{
										DataTable dt4 = C.ViewFieldInfo.Get((int)dr3["id"], true, user, conn);

										// View page rows follow the same rule as form rows:
										// ReadOnly without fields or in type 0, and "ID n" labels
										// outside type 0.
										rights.tr(sb, dt4.Rows.Count == 0 || type == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, type != 0 ? user.Join(" ", new object[] { user.Join(" ", new object[] { user.Dictionary[1038], "ID " + dr3["id"] }), user.InDoubleQuotes(user.Translate(dr3["name"]), true) }) : user.Translate(dr3["name"]));
										rights.rights(sb, C.ViewPageInfo.LoadRights((int)dr3["id"], conn), ht_groups, user);
										rights.tr2(sb);

										if (type == 1)
										{
											row++;
											foreach (DataRow dr4 in dt4.Rows)
											{
												string field = dr4["type"].ToString() != "Title" && dr4["type"].ToString() != "Tab" ? "name" : "def";
												bool tab = dr4["type"].ToString() == "Tab";
												rights.tr(sb, C.Rights.Type.ReadOnly, row, user.Join(" ", new object[] { dr4["type"], dr4[field].ToString().Length == 0 ? "" : "(" + user.Translate(dr4[field]) + ")" }), tab, tab);
												rights.rights(sb, C.ViewFieldInfo.LoadRights((int)dr4["id"], conn), ht_groups, user, tab, tab);
												rights.tr2(sb);
											}
											row--;
										}

										dt4.Dispose();
										dt4 = null;
									}
									// Unwinds the view page level, and the category level when one
									// was opened, returning to the header depth.
									row--;

									if ((int)drc["id"] != 0)
										row--;

									dt3.Dispose();
									dt3 = null;
								}

								// Undoes the depth added for the forms header, which type 7 never
								// added.
								if (type != 7)
									row--;

								dt5.Dispose();
								dt5 = null;
							}
						}

					// Returns from the app depth to the group depth.
					row--;

					dt2.Dispose();
					dt2 = null;
				}

				dt1.Dispose();
				dt1 = null;

                // Group summary rows are appended inside the same table, after the tree.
                rights.Summary_Groups(sb, true, user, conn);

				sb.Append("</table>");
				// The heading names the variant: one dictionary entry for type 1, another for type
				// 0, and a third for type 7.
				l.Text =
					"<table class=\"g\" cellSpacing=\"0\" cellPadding=\"0\"><tr><td class=\"gr gt\"><h4>" + Html.InNobr(user.Join(" ", new object[] { user.Dictionary[807], "(" + (type == 1 ? user.Dictionary[178] : type == 0 ? user.Dictionary[69] : user.Dictionary[1041]) + ")" })) + "</h4></td></tr><tr><td>" +
					sb.ToString() +
					"</td></tr></table>";
			}
			else if (type == 2)
			{
				// Only offered for SQL Server; the catalog view is shown as-is.
				DataTable dt = Data.Get("SELECT * FROM sys.fulltext_languages", conn);
				l.Text = user.FormatDataTable2(dt, user.Dictionary[381], null, true, true, new C.Moduls.CSS(false, conn));
				dt.Dispose();
				dt = null;
			}
			else if (type == 3)
			{
				// Only offered for SQL Server; the catalog view is shown as-is.
				DataTable dt = Data.Get("SELECT * FROM sys.fulltext_indexes", conn);
				l.Text = user.FormatDataTable2(dt, user.Dictionary[380], null, true, true, new C.Moduls.CSS(false, conn));
				dt.Dispose();
				dt = null;
			}
			else if (type == 4)
			{
				// Type 4 needs a specific table: "0" shows a message instead, and a name failing
				// IsTableName leaves the output unchanged.
				try
				{
					if (dbname == "0")
					{
						l.Text = Email.Message.Container(user.Dictionary[852]);
					}
					else if (IsTableName(dbname))
					{
						// The table name is placed after EXEC as the procedure's argument, once
						// IsTableName has limited it to identifier characters.
						DataTable dt = Data.Get("EXEC sp_help_fulltext_columns " + dbname, conn);
						l.Text = user.FormatDataTable2(dt, user.Dictionary[379], null, true, true, new C.Moduls.CSS(false, conn));
                        dt.Dispose();
                        dt = null;
                    }
				}
				catch (Exception ex)
				{
					l.Text = Email.Message.Container(ex.Message);
				}
			}
			else if (type == 8)
			{
				// interactive is false in the report window, which gets no delete column.
				bool interactive = Request.QueryString["type"] == null;

				// Column 0 holds the table name; n receives the row count, and delete the action
				// links, the latter only when interactive.
				DataTable dt = conn.Tables(false);
				dt.Columns.Add("n", typeof(int));
				if (interactive)
					dt.Columns.Add("delete");
				foreach (DataRow dr in dt.Rows)
				{
					// hasRows stays true if counting fails; such a row keeps a null n and is
					// dropped by the view filter below, so it never shows.
					bool hasRows = true;
					try
					{
						// Any exception while counting is swallowed so one unreadable table does
						// not stop the report.
						int n = Data.ExecuteScalar2_Infinite("SELECT COUNT(*) FROM " + dr[0], conn);
						if (n == 0)
							hasRows = false;
						dr["n"] = n;
					}
					catch
					{
					}

					// Delete links are offered only in the interactive window and only for tables
					// that have rows.
					if (interactive)
					{
						if (hasRows)
						{
							// These four tables get two links: one posts back to lb1 to delete
							// everything, the other to lb2 for rows older than six months. Each
							// posts the table name as the event argument after a confirm2 prompt
							// and then shows jsWait.
							if (dr[0].ToString() == "sinvalidlogins" ||
								dr[0].ToString() == "sstatistics" ||
								dr[0].ToString() == "ssynchro" ||
                                dr[0].ToString() == "schat")
							{
								StringBuilder sb = new StringBuilder();
								sb.Append("<a href=\"javascript:\" onclick=\"if (confirm2('");
								sb.Append(Client.Text(string.Format(user.Dictionary[266], user.Dictionary[227])));
								sb.Append("', 'delete')) { __doPostBack('");
								sb.Append(lb1.UniqueID);
								sb.Append("', '");
								sb.Append(dr[0]);
								sb.Append("'); jsWait(); } return false;\"><img src=\"Images/Delete.gif\" width=\"14\" height=\"18\" border=\"0\" title=\"");
								sb.Append(string.Format(user.Dictionary[265], user.Dictionary[227]));
								sb.Append("\" style=\"margin-top:1px\"></a>");

								sb.Append("<a href=\"javascript:\" onclick=\"if (confirm2('");
								sb.Append(Client.Text(string.Format(user.Dictionary[266], user.Join(" ", new object[] { user.Dictionary[227], "(" + user.Join(" ", new object[] { user.Dictionary[1112], user.FormatMonths(6) }) + ")" }))));
								sb.Append("', 'delete')) { __doPostBack('");
								sb.Append(lb2.UniqueID);
								sb.Append("', '");
								sb.Append(dr[0]);
								sb.Append("'); jsWait(); } return false;\"><img src=\"Images/Delete2.gif\" width=\"14\" height=\"18\" border=\"0\" title=\"");
								sb.Append(user.Join(" ", new object[] { string.Format(user.Dictionary[265], user.Dictionary[227]), "(" + user.Join(" ", new object[] { user.Dictionary[1112], user.FormatMonths(6) }) + ")" }));
								sb.Append("\" style=\"margin-top:1px;margin-left:4px;\"></a>");

								dr["delete"] = sb.ToString();
							}
							else if (dr[0].ToString() == "sstatistics2" ||
									 dr[0].ToString() == "sstatistics3"  ||
									 dr[0].ToString() == "semails"  ||
									 dr[0].ToString() == "susers_vf"  ||
									 dr[0].ToString() == "susers_vfc" ||
									 dr[0].ToString() == "sfavorites"  ||
									 dr[0].ToString() == "sportlets"  ||
									 dr[0].ToString() == "susers_portlet" ||
									 dr[0].ToString() == "susers_portletcolumns")
							{
								// These tables get only the delete-all link; lb2_Click has no
								// branch for them.
								StringBuilder sb = new StringBuilder();
								sb.Append("<a href=\"javascript:\" onclick=\"if (confirm2('");
								sb.Append(Client.Text(string.Format(user.Dictionary[266], user.Dictionary[227])));
								sb.Append("', 'delete')) { __doPostBack('");
								sb.Append(lb1.UniqueID);
								sb.Append("', '");
								sb.Append(dr[0]);
								sb.Append("'); jsWait(); } return false;\"><img src=\"Images/Delete.gif\" width=\"14\" height=\"18\" border=\"0\" title=\"");
								sb.Append(string.Format(user.Dictionary[265], user.Dictionary[227]));
								sb.Append("\" style=\"margin-top:1px\"></a>");

								dr["delete"] = sb.ToString();
							}
							else if (dr[0].ToString().EndsWith("_history"))
							{
								// History tables get both links, with their own dictionary
								// wording: lb1 clears all history and lb2 history older than six
								// months.
								StringBuilder sb = new StringBuilder();
								sb.Append("<a href=\"javascript:\" onclick=\"if (confirm2('");
								sb.Append(Client.Text(string.Format(user.Dictionary[266], user.Dictionary[420])));
								sb.Append("', 'delete')) { __doPostBack('");
								sb.Append(lb1.UniqueID);
								sb.Append("', '");
								sb.Append(dr[0]);
								sb.Append("'); jsWait(); } return false;\"><img src=\"Images/Delete.gif\" width=\"14\" height=\"18\" border=\"0\" title=\"");
								sb.Append(user.Dictionary[264]);
								sb.Append("\" style=\"margin-top:1px\"></a>");

								sb.Append("<a href=\"javascript:\" onclick=\"if (confirm2('");
								sb.Append(Client.Text(string.Format(user.Dictionary[266], user.Join(" ", new object[] { user.Dictionary[420], "(" + user.Join(" ", new object[] { user.Dictionary[1112], user.FormatMonths(6) }) + ")" }))));
								sb.Append("', 'delete')) { __doPostBack('");
								sb.Append(lb2.UniqueID);
								sb.Append("', '");
								sb.Append(dr[0]);
								sb.Append("'); jsWait(); } return false;\"><img src=\"Images/Delete2.gif\" width=\"14\" height=\"18\" border=\"0\" title=\"");
								sb.Append(user.Join(" ", new object[] { user.Dictionary[264], "(" + user.Join(" ", new object[] { user.Dictionary[1112], user.FormatMonths(6) }) + ")" }));
								sb.Append("\" style=\"margin-top:1px;margin-left:4px;\"></a>");

								dr["delete"] = sb.ToString();
							}
						}
					}
				}

				// Only rows whose count succeeded are shown, largest count first. The row-state
				// filter takes added and modified current rows, so rows changed by the n
				// assignment are included.
				DataView view = new DataView(dt, "n IS NOT NULL", "n DESC", DataViewRowState.Added | DataViewRowState.CurrentRows | DataViewRowState.ModifiedCurrent);
				// The delete column is passed only in interactive mode, matching the column added
				// above.
				if (interactive)
					l.Text = user.FormatDataView2(view, user.Dictionary[1111], null, false, true, new C.Moduls.CSS(false, conn), "name!TABLE", "n!COUNT(*)", "delete!&nbsp;");
				else
					l.Text = user.FormatDataView2(view, user.Dictionary[1111], null, false, true, new C.Moduls.CSS(false, conn), "name!TABLE", "n!COUNT(*)");
                view.Dispose();
                view = null;
				dt.Dispose();
				dt = null;
            }
            else if (type == 9)
            {
                // Same group summary as the rights trees, called with false and without any tree.
                StringBuilder sb = new StringBuilder();
                sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\">");
                rights.Summary_Groups(sb, false, user, conn);
                sb.Append("</table>");
                l.Text =
                    "<table class=\"g\" cellSpacing=\"0\" cellPadding=\"0\"><tr><td class=\"gr gt\"><h4>" + Html.InNobr(user.Join(" ", new object[] { user.Dictionary[807], "(" + user.Dictionary[1021] + ")" })) + "</h4></td></tr><tr><td>" +
                    sb.ToString() +
                    "</td></tr></table>";
            }
            else if (type == 10)
            {
                // Dependency map. Sixteen grouped counts are loaded once and indexed, then each
                // form and column of each app is drawn with tags counting where it is referenced;
                // the legend at the end spells out the tag letters. This first one counts
                // read-only DataGrid and LiteDataGrid columns per form whose query has stat False.
                DataTable dt1 = Data.Get("SELECT squerybuilder.form AS id, COUNT(*) FROM scolumns INNER JOIN squerybuilder ON scolumns.query = squerybuilder.id WHERE scolumns.query > 0 AND (scolumns.type = 'DataGrid' OR scolumns.type = 'LiteDataGrid') AND scolumns.readonly = 'True' AND squerybuilder.stat = 'False' GROUP BY squerybuilder.form", conn);
                // This and the next two are grouped by scolumns def, a column id, not by form.
                DataTable dt_as = Data.Get("SELECT def, COUNT(*) FROM scolumns WHERE type = 'AutoSum' AND readonly = 'True' GROUP BY def", conn);
                // Rows with columnid -1 feed the PID line and rows with -2 the PFORM line, here
                // and in the squerybuilder counts below.
                DataTable dt_sc_df = Data.Get("SELECT scolumns.def, COUNT(*) FROM scolumns_conditions INNER JOIN scolumns ON scolumns.id = scolumns_conditions.conditioncolumn WHERE scolumns_conditions.columnid = -1 GROUP BY scolumns.def", conn);
                DataTable dt_sc_vpf = Data.Get("SELECT scolumns.def, COUNT(*) FROM scolumns_conditions INNER JOIN scolumns ON scolumns.id = scolumns_conditions.conditioncolumn WHERE scolumns_conditions.columnid = -2 GROUP BY scolumns.def", conn);
                DataTable dt_sbcc_df = Data.Get("SELECT squerybuilder.form AS id, COUNT(*) FROM squerybuilder_conditions INNER JOIN squerybuilder ON squerybuilder_conditions.query = squerybuilder.id WHERE squerybuilder_conditions.columnid = -1 GROUP BY squerybuilder.form", conn);
                DataTable dt_sbjc_df = Data.Get("SELECT form AS id, COUNT(*) FROM squerybuilder_joins WHERE c2 = -1 OR c2_2 = -1 GROUP BY form", conn);
                DataTable dt_sbcc_vpf = Data.Get("SELECT squerybuilder.form AS id, COUNT(*) FROM squerybuilder_conditions INNER JOIN squerybuilder ON squerybuilder_conditions.query = squerybuilder.id WHERE squerybuilder_conditions.columnid = -2 GROUP BY squerybuilder.form", conn);
                DataTable dt_sbjc_vpf = Data.Get("SELECT form AS id, COUNT(*) FROM squerybuilder_joins WHERE c2 = -2 OR c2_2 = -2 GROUP BY form", conn);
                // These four count joins per column for each of the four join slots; their sum
                // becomes a column's JC.
                DataTable dt_sbjc_c1 = Data.Get("SELECT c1 AS id, COUNT(*) FROM squerybuilder_joins GROUP BY c1", conn);
                DataTable dt_sbjc_c1_2 = Data.Get("SELECT c1_2 AS id, COUNT(*) FROM squerybuilder_joins GROUP BY c1_2", conn);
                DataTable dt_sbjc_c2 = Data.Get("SELECT c2 AS id, COUNT(*) FROM squerybuilder_joins GROUP BY c2", conn);
                DataTable dt_sbjc_c2_2 = Data.Get("SELECT c2_2 AS id, COUNT(*) FROM squerybuilder_joins GROUP BY c2_2", conn);
                // Per-column condition counts from both condition tables add up to C; date column
                // and type 11 counts become DC and F.
                DataTable dt_sbcc = Data.Get("SELECT columnid AS id, COUNT(*) FROM squerybuilder_conditions GROUP BY columnid", conn);
                DataTable dt_sccc = Data.Get("SELECT columnid AS id, COUNT(*) FROM scolumns_conditions GROUP BY columnid", conn);
                DataTable dt_sbdate = Data.Get("SELECT squerybuilder.datecolumn AS id, COUNT(*) FROM sviewfields INNER JOIN squerybuilder ON squerybuilder.id = sviewfields.query GROUP BY squerybuilder.datecolumn", conn);
                DataTable dt_filters = Data.Get("SELECT columnid AS id, COUNT(*) FROM squerybuilder_columns WHERE type = 11 GROUP BY columnid", conn);

                // def is resolved to its owning form through ColumnInfo, one lookup per row, so
                // these three can be indexed by form; several def values can share a form, hence
                // the list lookups later.
                dt_as.Columns.Add("form", typeof(int));
                foreach (DataRow dr in dt_as.Rows)
                    dr["form"] = new C.ColumnInfo(Parser.ToInt32(dr["def"]), false, conn).Form;

                dt_sc_df.Columns.Add("form", typeof(int));
                foreach (DataRow dr in dt_sc_df.Rows)
                    dr["form"] = new C.ColumnInfo(Parser.ToInt32(dr["def"]), false, conn).Form;

                dt_sc_vpf.Columns.Add("form", typeof(int));
                foreach (DataRow dr in dt_sc_vpf.Rows)
                    dr["form"] = new C.ColumnInfo(Parser.ToInt32(dr["def"]), false, conn).Form;

                // All tables except the three form-keyed ones are read one row at a time with
                // Data.DataRow, taking the count from column 1; the three built with "form", true
                // are read with Data.ArrayList and summed.
                Hashtable ht_dg = Data.Hashtable(dt1);
                Hashtable ht_as = Data.Hashtable(dt_as, "form", true);
                Hashtable ht_sc_df = Data.Hashtable(dt_sc_df, "form", true);
                Hashtable ht_sc_vpf = Data.Hashtable(dt_sc_vpf, "form", true);
                Hashtable ht_sbcc_df = Data.Hashtable(dt_sbcc_df);
                Hashtable ht_sbjc_df = Data.Hashtable(dt_sbjc_df);
                Hashtable ht_sbcc_vpf = Data.Hashtable(dt_sbcc_vpf);
                Hashtable ht_sbjc_vpf = Data.Hashtable(dt_sbjc_vpf);
                Hashtable ht_sbjc_c1 = Data.Hashtable(dt_sbjc_c1);
                Hashtable ht_sbjc_c1_2 = Data.Hashtable(dt_sbjc_c1_2);
                Hashtable ht_sbjc_c2 = Data.Hashtable(dt_sbjc_c2);
                Hashtable ht_sbjc_c2_2 = Data.Hashtable(dt_sbjc_c2_2);
                Hashtable ht_sbcc = Data.Hashtable(dt_sbcc);
                Hashtable ht_sccc = Data.Hashtable(dt_sccc);
                Hashtable ht_sbdate = Data.Hashtable(dt_sbdate);
                Hashtable ht_filters = Data.Hashtable(dt_filters);

                StringBuilder sb = new StringBuilder();
                sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\">");

                int row = 0;
                DataTable dt2 = C.AppGroupInfo.Get(user, conn);
                foreach (DataRow dr2 in dt2.Rows)
                {
                    DataTable dt3 = C.AppInfo.Get((int)dr2["id"], true, user, conn);

                    // Groups, apps and forms are drawn as plain rows with no rights; the depth
                    // handling follows the rights tree.
                    rights.tr(sb, dt3.Rows.Count == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, user.Join(" ", new object[] { user.Dictionary[66], user.InDoubleQuotes(dr2["name"], true) }));
                    rights.tr2(sb);
                    row++;

                    foreach (DataRow dr3 in dt3.Rows)
                        if ((int)dr3["appgroup"] == (int)dr2["id"])
                        {
                            DataTable dt4 = C.FormInfo.Get((int)dr3["id"], user.Language, conn);
                            rights.tr(sb, dt4.Rows.Count == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, user.Join(" ", new object[] { user.Dictionary[63], user.InDoubleQuotes(dr3["name"], true) }));
                            rights.tr2(sb);
                            row++;

                            foreach (DataRow dr4 in dt4.Rows)
                            {
                                DataTable dt5 = C.ColumnInfo.Get((int)dr4["id"], true, true, false, user, conn);

                                rights.tr(sb, dt5.Rows.Count == 0 || type == 0 ? C.Rights.Type.ReadOnly : C.Rights.Type.Read, row, type != 0 ? user.Join(" ", new object[] { user.Join(" ", new object[] { user.Dictionary[303], "ID " + dr4["id"] }), user.InDoubleQuotes(user.Translate(dr4["name"]), true) }) : user.Translate(dr4["name"]));

                                // print records whether the PID line was written, so PFORM starts
                                // on a new line only when needed.
                                bool print = false;
                                int indexpid = Parser.ToInt32(dr4["indexpid"]);
                                int jc = 0, cond = 0, ac = 0;
                                DataRow dr;
                                ArrayList al;

                                // Base counts shared by both lines: read-only data grids add to C
                                // and AutoSum columns to AC; cond_ and ac_ keep them so PFORM can
                                // start again from them.
                                dr = Data.DataRow(ht_dg, dr4["id"]);
                                if (dr != null)
                                    cond = (int)dr[1];

                                al = Data.ArrayList(ht_as, dr4["id"]);
                                if (al != null)
                                    foreach (DataRow dr_ in al)
                                        ac += (int)dr_[1];

                                int cond_ = cond;
                                int ac_ = ac;

                                // PID adds the -1 join and condition counts and the -1 column
                                // conditions grouped by form.
                                dr = Data.DataRow(ht_sbjc_df, dr4["id"]);
                                if (dr != null)
                                    jc += (int)dr[1];
                                dr = Data.DataRow(ht_sbcc_df, dr4["id"]);
                                if (dr != null)
                                    cond += (int)dr[1];
                                al = Data.ArrayList(ht_sc_df, dr4["id"]);
                                if (al != null)
                                    foreach (DataRow dr_ in al)
                                        ac += (int)dr_[1];

                                // Worked example: indexpid 1, one data grid, two -1 joins and
                                // three -1 conditions give PID: INDEX [JC2] [C4]. A tag is
                                // preceded by a space only if an earlier part was printed.
                                if (indexpid != 0 || jc != 0 || cond != 0 || ac != 0)
                                {
                                    sb.Append("<b>PID: ");

                                    if (indexpid != 0)
                                        sb.Append("INDEX");

                                    if (jc != 0)
                                    {
                                        if (indexpid != 0)
                                            sb.Append(" ");
                                        sb.Append("[JC" + jc + "]");
                                    }

                                    if (cond != 0)
                                    {
                                        if (indexpid != 0 || jc != 0)
                                            sb.Append(" ");
                                        sb.Append("[C" + cond + "]");
                                    }

                                    if (ac != 0)
                                    {
                                        if (indexpid != 0 || jc != 0 || cond != 0)
                                            sb.Append(" ");
                                        sb.Append("[AC" + ac + "]");
                                    }

                                    sb.Append("</b>");

                                    print = true;
                                }

                                // PFORM restarts with jc 0 and the saved base counts, then adds
                                // the -2 counts; in the example above with no -2 references it
                                // prints PFORM: [C1]. INDEX appears here only when indexpid is 2.
                                jc = 0;
                                cond = cond_;
                                ac = ac_;
                                dr = Data.DataRow(ht_sbjc_vpf, dr4["id"]);
                                if (dr != null)
                                    jc += (int)dr[1];
                                dr = Data.DataRow(ht_sbcc_vpf, dr4["id"]);
                                if (dr != null)
                                    cond += (int)dr[1];
                                al = Data.ArrayList(ht_sc_vpf, dr4["id"]);
                                if (al != null)
                                    foreach (DataRow dr_ in al)
                                        ac += (int)dr_[1];

                                if (indexpid == 2 || jc != 0 || cond != 0 || ac != 0)
                                {
                                    if (print)
                                        sb.Append("<br>");
                                    sb.Append("<b>PFORM: ");

                                    if (indexpid == 2)
                                        sb.Append("INDEX");

                                    if (jc != 0)
                                    {
                                        if (indexpid == 2)
                                            sb.Append(" ");
                                        sb.Append("[JC" + jc + "]");
                                    }

                                    if (cond != 0)
                                    {
                                        if (indexpid == 2 || jc != 0)
                                            sb.Append(" ");
                                        sb.Append("[C" + cond + "]");
                                    }

                                    if (ac != 0)
                                    {
                                        if (indexpid == 2 || jc != 0 || cond != 0)
                                            sb.Append(" ");
                                        sb.Append("[AC" + ac + "]");
                                    }

                                    sb.Append("</b>");
                                }

                                rights.tr2(sb);
                                row++;

                                // Column rows are always ReadOnly and labeled with type and
                                // translated name.
                                foreach (DataRow dr5 in dt5.Rows)
                                {
                                    rights.tr(sb, C.Rights.Type.ReadOnly, row, user.Join(" ", new object[] { dr5["type"], dr5["name"].ToString().Length == 0 ? "" : "(" + user.Translate(dr5["name"]) + ")" }), false, false);

                                    print = false;
                                    // INDEX comes first, followed by the indexcolumns text after a
                                    // comma when it is non-empty.
                                    if (Parser.ToBool(dr5["indexcolumn"]))
                                    {
                                        sb.Append("INDEX");
                                        print = true;
                                        if (dr5["indexcolumns"].ToString().Length != 0)
                                        {
                                            sb.Append(", ");
                                            sb.Append(dr5["indexcolumns"]);
                                        }
                                    }

                                    // Counts restart for each column; print now governs spacing
                                    // between INDEX and the tags.
                                    jc = 0;
                                    cond = 0;
                                    int dc_ = 0;
                                    int f_ = 0;

                                    // JC totals the four join slots; C adds the query builder and
                                    // column condition counts.
                                    dr = Data.DataRow(ht_sbjc_c1, dr5["id"]);
                                    if (dr != null)
                                        jc += (int)dr[1];
                                    dr = Data.DataRow(ht_sbjc_c1_2, dr5["id"]);
                                    if (dr != null)
                                        jc += (int)dr[1];
                                    dr = Data.DataRow(ht_sbjc_c2, dr5["id"]);
                                    if (dr != null)
                                        jc += (int)dr[1];
                                    dr = Data.DataRow(ht_sbjc_c2_2, dr5["id"]);
                                    if (dr != null)
                                        jc += (int)dr[1];
                                    dr = Data.DataRow(ht_sbcc, dr5["id"]);
                                    if (dr != null)
                                        cond += (int)dr[1];
                                    dr = Data.DataRow(ht_sccc, dr5["id"]);
                                    if (dr != null)
                                        cond += (int)dr[1];
                                    dr = Data.DataRow(ht_sbdate, dr5["id"]);
                                    if (dr != null)
                                        dc_ += (int)dr[1];
                                    dr = Data.DataRow(ht_filters, dr5["id"]);
                                    if (dr != null)
                                        f_ += (int)dr[1];

                                    // Example: a column with two joins in one slot, used once as a
                                    // date column and with no index prints [JC2] [DC1].
                                    if (jc != 0)
                                    {
                                        if (print)
                                            sb.Append(" ");
                                        sb.Append("[JC" + jc + "]");
                                        print = true;
                                    }

                                    if (cond != 0)
                                    {
                                        if (print)
                                            sb.Append(" ");
                                        sb.Append("[C" + cond + "]");
                                        print = true;
                                    }

                                    if (dc_ != 0)
                                    {
                                        if (print)
                                            sb.Append(" ");
                                        sb.Append("[DC" + dc_ + "]");
                                        print = true;
                                    }

                                    if (f_ != 0)
                                    {
                                        if (print)
                                            sb.Append(" ");
                                        sb.Append("[F" + f_ + "]");
                                        print = true;
                                    }

                                    rights.tr2(sb);
                                }
                                // Undoes the column depth before the next form.
                                row--;

                                dt5.Dispose();
                                dt5 = null;
                            }
                            row--;

                            dt4.Dispose();
                            dt4 = null;
                        }

                    row--;

                    dt3.Dispose();
                    dt3 = null;
                }

                // The walk tables and all sixteen count tables are disposed once the map is
                // rendered.
                dt2.Dispose();
                dt2 = null;

                dt1.Dispose();
                dt1 = null;

                dt_as.Dispose();
                dt_as = null;

                dt_sc_df.Dispose();
                dt_sc_df = null;

                dt_sc_vpf.Dispose();
                dt_sc_vpf = null;

                dt_sbcc_df.Dispose();
                dt_sbcc_df = null;

                dt_sbjc_df.Dispose();
                dt_sbjc_df = null;

                dt_sbcc_vpf.Dispose();
                dt_sbcc_vpf = null;

                dt_sbjc_vpf.Dispose();
                dt_sbjc_vpf = null;

                dt_sbjc_c1.Dispose();
                dt_sbjc_c1 = null;

                dt_sbjc_c1_2.Dispose();
                dt_sbjc_c1_2 = null;

                dt_sbjc_c2.Dispose();
                dt_sbjc_c2 = null;

                dt_sbjc_c2_2.Dispose();
                dt_sbjc_c2_2 = null;

                dt_sbcc.Dispose();
                dt_sbcc = null;

                dt_sccc.Dispose();
                dt_sccc = null;

                dt_sbdate.Dispose();
                dt_sbdate = null;

                dt_filters.Dispose();
                dt_filters = null;

                sb.Append("</table>");
                // Output is the tree table followed by a separate legend table for the tag
                // letters.
                l.Text =
                    "<table class=\"g\" cellSpacing=\"0\" cellPadding=\"0\"><tr><td class=\"gr gt\"><h4>" + Html.InNobr(user.Dictionary[450]) + "</h4></td></tr><tr><td>" +
                    sb.ToString() +
                    "</td></tr></table><table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\"><tr><td colspan=\"2\"><br><b>" + user.Dictionary[521].ToUpper() + "</b></td></tr>" +
                    "<tr><td style=\"padding-top:4px\">JC</td><td style=\"padding-top:4px;padding-left:4px\">- Join Condition</td></tr>" +
                    "<tr><td style=\"padding-top:2px\">C</td><td style=\"padding-top:2px;padding-left:4px\">- Contition (QueryBuilder)</td></tr>" +
                    "<tr><td style=\"padding-top:2px\">DC</td><td style=\"padding-top:2px;padding-left:4px\">- Date Contition (QueryBuilder)</td></tr>" +
                    "<tr><td style=\"padding-top:2px\">AC</td><td style=\"padding-top:2px;padding-left:4px\">- AutoSum Contition</td></tr>" +
                    "<tr><td style=\"padding-top:2px\">F</td><td style=\"padding-top:2px;padding-left:4px\">- Filter</td></tr>" +
                    "</table>";
			}
			
			// Reached by every type, since the groups table was loaded for all of them.
			dt_groups.Dispose();
			dt_groups = null;

			conn.Close();
			conn.Dispose();

			// Types 5 and 6 only redirect. Response.Redirect with one argument ends the response,
			// so the report button lines below are not reached for them.
			if (type == 5)
			{
				Response.Redirect("ExportDictionary.aspx");
			}

			if (type == 6)
			{
				Response.Redirect("ImportDictionary.aspx");
			}

			btReport.Visible = true;
			// The report URL carries the type, plus the table name for type 4. In the new window
			// Page_Load sends ?type= here, where the query-string values override the drop-downs;
			// for type 4 with the all-tables entry, "0" passes IsTableName and the new window
			// shows the same message.
			btReport.Attributes["onclick"] = "var o = window.open('Tools.aspx?type=" + type + (type == 4 ? "&dbname=" + (IsTableName(dbname) ? HttpUtility.UrlEncode(dbname) : "") : "") + "'); if (o != null) o.focus(); return false;";
		}

		/// <summary>
		/// Deletes all rows of the table named by the postback argument that the row-count delete
		/// links supply. Only names in the fixed list or ending in _history are acted on; any other
		/// name just redraws the report.
		/// </summary>
		private void lb1_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
				return;

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			string name = Client.EventArgument;

			if (name == "sinvalidlogins" ||
				name == "sstatistics" ||
				name == "sstatistics2" ||
				name == "sstatistics3" ||
				name == "ssynchro" ||
                name == "schat" ||
				name == "semails" ||
				name == "susers_vf" ||
				name == "susers_vfc" ||
				name == "sfavorites" ||
				name == "sportlets" ||
				name == "susers_portlet" ||
				name == "susers_portletcolumns")
			{
				C.DataSaverSynchro.DeleteData(name, null, user, conn);
				// Clearing susers_vf also clears susers_vfc, and clearing sportlets also clears
				// susers_portlet and susers_portletcolumns, in the same click.
				if (name == "susers_vf")
					C.DataSaverSynchro.DeleteData("susers_vfc", null, user, conn);
				else
					if (name == "sportlets")
				{
					C.DataSaverSynchro.DeleteData("susers_portlet", null, user, conn);
					C.DataSaverSynchro.DeleteData("susers_portletcolumns", null, user, conn);
				}
			}
			else if (name.EndsWith("_history"))
			{
				// Passes DateTime.MaxValue where lb2_Click passes a date six months back, so the
				// cutoff is as late as it can be.
				C.DataSaverSynchro.DeleteHistory(name, DateTime.MaxValue, user, conn);
			}

			conn.Close();
			conn.Dispose();

			// Redraws the report with whatever type ddl4 now holds, normally the row-count type
			// that produced the links.
			bt4_Click(sender, null);
		}

		/// <summary>
		/// Deletes rows older than six months from the table named by the postback argument. The
		/// cutoff is DateTime.Now.AddMonths(-6), written into the filter by ParserSql.ToDateTime
		/// with the user's date format and the connection's driver.
		/// </summary>
		private void lb2_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
				return;

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			string name = Client.EventArgument;

			// These three tables are filtered on date_, schat on date, so the filter text differs.
			if (name == "sinvalidlogins" || name == "sstatistics" || name == "ssynchro")
			{
				C.DataSaverSynchro.DeleteData(name, "date_ < " + ParserSql.ToDateTime(DateTime.Now.AddMonths(-6), user.Settings.DateFormat, conn.Driver), user, conn);
			}
            else if (name == "schat")
            {
                C.DataSaverSynchro.DeleteData(name, "date < " + ParserSql.ToDateTime(DateTime.Now.AddMonths(-6), user.Settings.DateFormat, conn.Driver), user, conn);
            }
            else if (name.EndsWith("_history"))
			{
				// History rows use the same six-month cutoff, passed as a DateTime rather than
				// filter text.
				C.DataSaverSynchro.DeleteHistory(name, DateTime.Now.AddMonths(-6), user, conn);
			}

			conn.Close();
			conn.Dispose();

			bt4_Click(sender, null);
		}

		/// <summary>
		/// Restores one history row into its base table, deletes it from history and redraws the
		/// table view. hfRestore must hold "table;id" from a restore link; any other shape, a name
		/// not ending in _history or one failing IsTableName leaves the data untouched.
		/// </summary>
		private void btRestore_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
				return;

			string[] aux = hfRestore.Value.Split(';');
			if (aux.Length == 2 && aux[0].EndsWith("_history") && IsTableName(aux[0]))
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				DbRow r = new DbRow("SELECT * FROM " + aux[0] + " WHERE id = " + Parser.ToInt32(aux[1]), conn);
				if (r.Read())
				{
					DbCommand comm = new DbCommand(conn);
					// The base table name drops the eight characters of _history, so x_history
					// becomes x. changedid from the history row is passed as the DataSaver's id,
					// and the saver runs on comm so the delete below uses the same command.
					DataSaver ds = new DataSaver(aux[0].Substring(0, aux[0].Length - 8), Parser.ToInt32(r["changedid"]), true, comm);
					// id2 and pid2 are written as 0, and userid takes the history row's userid2.
					ds.Add("id2", 0);
					ds.Add("pid2", 0);
					ds.Add("userid", r["userid2"]);
					for (int i = 0; i < r.FieldCount; i++)
					{
						string name = r.GetName(i).ToLower();
						// Bookkeeping columns are compared in lower case and skipped; every other
						// column of the history row is copied under its own name.
						if (name != "id" && name != "date" && name != "userid" && name != "changedid" && name != "userid2" && name != "created" && name != "deleted")
							ds.Add(name, r[i]);
					}
					// The history row is deleted only after Execute returns; if Execute throws,
					// the delete is not reached.
					ds.Execute();
					comm.CommandText = "DELETE FROM " + aux[0] + " WHERE id = " + Parser.ToInt32(aux[1]);
					comm.ExecuteNonQuery();
					comm.Dispose();
				}
				conn.Close();
				conn.Dispose();
			}

			// Redraws the table view from ddl's current selection, whether or not anything was
			// restored.
			bt_Click(sender, null);
		}
	}
}
