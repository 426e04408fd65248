/*
 * Two pages live here. TreePicker draws a tree from a view field of type "Tree" and lets the user
 * search it, roll it, unroll it and pick a node. The hidden fields hf and hf2 carry the selected
 * id and text between the browser and the server. OnInit opens the connection and user that every
 * handler shares. On first load, Page_Load emits the client script, and each postback handler
 * rebuilds the tree through FillControl. bt_Click hands the choice back to the opener window, and
 * Unload closes the connection. UnderConstruction shows a maintenance message or redirects home.
 */
namespace DravaTor {

using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Collections;
using System.Data;
using DravaTor.C;

public class TreePicker : Page {

protected Literal js;
protected Literal lTitle;
protected HtmlTable PickerTable;

protected Label l;
/// <summary>
/// Only imnp_Click sets this, just before calling FillControl, which passes it to tree.Get. Fields
/// reset on every request, so it never carries over to the next postback.
/// </summary>
bool unroll = false;

protected Literal title;

protected CheckBoxList chbs;
protected Button btCancelSearch, btSearch;
protected TextBox tbSearch;

/// <summary>
/// Nothing shown here changes it, so the SetDisplay call in FillControl always receives true and
/// the search row is always shown after a rebuild.
/// </summary>
bool activatesearch = true;

protected Literal lSearch;
protected HyperLink hlSearch;
protected ImageButton ibRefresh;
protected HtmlTable MenuTable, SearchTable;
protected ImageButton impr;

protected ImageButton imnr;
protected HtmlTable Table2;

/// <summary>
/// FillControl passes this to FilterAnalyzer and fa.Save, then clears it. A second FillControl call
/// in the same request therefore sees false. It stays true if FillControl returns early because the
/// query failed.
/// </summary>
bool firstCall = true;

protected HtmlInputHidden hf;
protected HtmlGenericControl h4;
protected Literal lCount;
protected Label lblDetails;
protected Literal Detail;
protected HtmlTable TableDetails;
protected Label lblWait;
protected HtmlTable ToolbarTable;
protected Button bt;
protected HtmlInputHidden hf2;
protected DataList dl;
protected HtmlTable Table1;
protected Button btRefresh;
protected ImageButton impp, imnp;
protected HtmlGenericControl div;
protected HtmlImage im;

/// <summary>
/// Page state goes through C.ViewState under the key "VSD" on the page's connection, so conn must
/// already be open; OnInit opens it before state is loaded.
/// </summary>
protected override object LoadPageStateFromPersistenceMedium() {
	return C.ViewState.Load("VSD", conn);
}

protected override void SavePageStateToPersistenceMedium(Object viewState) {
	C.ViewState.Save("VSD", viewState, conn);
}

void Page_Load(object sender, EventArgs e) {

	int al;

	if (!this.Page.IsPostBack) {

		C.Client.Busy_OnLoad(conn.ClientEvents, div);

		C.Client.InitMenuTable(MenuTable, PickerTable, true, conn);

		ibRefresh.ToolTip = user.Dictionary[773];
		hlSearch.ToolTip = user.Join("", user.Dictionary[843], "...");

		// Shows or hides row 1 of Table2 (the search row) and focuses the box when showing it. It
		// ends with utp(), which schedules a resize and returns false, so the link never
		// navigates.
		hlSearch.Attributes["onclick"]
		= "var t = " + C.Client.ID(Table2) + "; "
		+ "if (t.rows[1].style.display == '') t.rows[1].style.display = 'none'; "
		+ "else { t.rows[1].style.display = ''; "
		+ C.Client.ID(tbSearch) + ".focus(); } return utp();";

		C.DataGrid_Control.SetupSearch(tbSearch, lSearch,
		btSearch, btCancelSearch, null, user);

		impp.Attributes["onclick"] = "tr_Roll(" + C.Client.ID(l) + ", event); return utp();";
		impp.ToolTip = user.Dictionary[142];
		imnp.ToolTip = user.Dictionary[330];

		impr.Attributes["onclick"] = "tr_Back(" + C.Client.ID(l) + "); return utp();";
		impr.ToolTip = user.Dictionary[1012];
		imnr.Attributes["onclick"] = "tr_Next(" + C.Client.ID(l) + ", event); return utp();";
		imnr.ToolTip = user.Dictionary[294];

		lblDetails.Text = user.Dictionary[283];

		// FillControl hides Table1 when no Tree field is found, and that is why the script below
		// is built only while Table1 stays visible.
		al = FillControl(true);

		if (Table1.Visible) {

			StringBuilder s = new StringBuilder();

			Client.JavaScript1(s);

			C.Client.Busy(s, div, im);

			C.Client.Images(s, true, true, null, false, user);

			// Attaches the hidden fields, the refresh button and the details table to the client
			// object for l, so the tree script can find them.
			s.Append("var l = "); s.Append(C.Client.ID(l)); s.Append("; ");
			s.Append("l.hf = "); s.Append(C.Client.ID(hf)); s.Append("; ");
			s.Append("l.hf2 = "); s.Append(C.Client.ID(hf2)); s.Append("; ");
			s.Append("l.bt = "); s.Append(C.Client.ID(btRefresh)); s.Append("; ");
			s.Append("l.details = "); s.Append(C.Client.ID(TableDetails)); s.Append("; ");
			s.Append("l.al = "); s.Append(al); s.Append("; ");

			// Defines <l.ClientID>_Go2(id, e), which writes id into hf and clicks btRefresh.
			// Picking a node therefore posts back, and FillControl rebuilds the tree with that id.
			s.Append("function "); s.Append(l.ClientID);
			s.Append("_Go2(id, e) { cancelBubble2(e); ");
			s.Append(C.Client.ID(hf)); s.Append(".value = id; ");
			s.Append(C.Client.ClickButton(btRefresh));
			s.Append(" return false; }");

			s.Append(Client.Focus(tbSearch));

			s.Append(C.Client.Resize(PickerTable, false));

			// utp runs the PickerTable resize 100 ms later, wrapped in the Try pair, and always
			// returns false so it can end onclick handlers.
			s.Append("function utp() { setTimeout('");
			Client.Try1(s);
			s.Append(C.Client.Resize(PickerTable, true));
			Client.Try2(s);
			s.Append("', 100); return false; }");

			Client.JavaScript2(s);
			js.Text = s.ToString();
		}
		// Registered even when Table1 is hidden; in that case js holds the resize script set by
		// FillControl's else branch.
		conn.ClientEvents.Register(js);
	} else {

		// On postback, the tree is rebuilt here only if a filter drop-down in dl posted back, and
		// only once. Button handlers may rebuild it again later in the request.
		foreach (DataListItem di in dl.Items) {
			
			DropDownList ddl = (DropDownList) di.FindControl("ddl");

			if (Client.IsPostBack(ddl)) {
				FillControl(false);
				break;
			}
		}
	}

	// Without "id" the page is a link picker. The button does nothing until a node is selected.
	// With "lbl", for hf=17 and hf2 "Home" it inserts <a href="treepicker:17" class="lf">Home</a>
	// into the opener's element and closes the window without posting back.
	if (Request.QueryString["id"] == null) {

		lTitle.Text = C.ViewFields.Title.Html(title.Text
		= user.Dictionary[467], "white", user);

		bt.Text = user.Dictionary[467];

		if (Table1.Visible) {
			bt.Attributes["onclick"]
			= "var n = jsN(" + C.Client.ID(hf) + ".value); if (n == 0) return false;"
			+ (Request.QueryString["lbl"] == null ? ""
				: " " + Client.Try("rtb_Insert(opener.document.getElementById('"
				+ Client.Text(Request.QueryString["lbl"]) + "'), '<a href=\"treepicker:' + n + "
				+ "'\" class=\"lf\">' + " + C.Client.ID(hf2) + ".value + '</a>'); window.close();") + " return false;");
		}

	} else {

		// With "id", the button posts back only when a node is selected, and bt_Click then calls
		// the external function.
		lTitle.Text = C.ViewFields.Title.Html(title.Text
		= user.Dictionary[819], "white", user);

		bt.Text = user.Dictionary[819];
		bt.Width = 85;

		if (Table1.Visible) {
			bt.Attributes["onclick"]
			= "var n = jsN(" + C.Client.ID(hf) + ".value); if (n == 0) return false;";
		}
	}

	C.Client.SetupBusy(this.Page);
	DomLib.Setup(this.Page);
}

/// <summary>
/// Returns the alignment of the chosen Tree field, stored as its text type. It stays 0 when no
/// field is found or the query fails before that. Page_Load emits the value to the client as
/// l.al.
/// </summary>
int FillControl(bool onload) {

	// Index of the chosen field inside evfi, or -1 while none is found.
	int ret = -1;
	int alignment = 0;

	// In "tb" mode a Tree field qualifies only if its query's form DbName is "ng_webovastranka".
	bool tb = (Request.QueryString["tb"] != null);

	C.ExtendedViewFieldInfo evfi = new C.ExtendedViewFieldInfo(C.QS.ViewPage, null, user, conn);

	int i;

	for (i = 0; i < evfi.Count; i++) {
		if (evfi.Type(i) == "Tree") {

			if (tb) {

				C.QueryBuilder qb0 = new C.QueryBuilder(evfi.Query(i), user, conn, new bool[] {true});

				if (qb0.FormInfo.DbName != "ng_webovastranka") {

					qb0.Dispose(); qb0 = null;

					continue;

				} else {

					qb0.Dispose(); qb0 = null;
				}
			}

			ret = i;

			break;
		}
	}

	// Falls back to the other view pages returned for the same App. evfi is reassigned in the
	// loop, so after a match it describes the page where ret was found, and later evfi calls
	// depend on that.
	if (tb && ret == -1) {

		foreach (string vpid in C.Rights.ToArray(C.ViewPageInfo.Get_ID(new C.ViewPageInfo(C.QS.ViewPage, conn).App, false, user, conn))) {

			evfi = new C.ExtendedViewFieldInfo(Parser.ToInt32(vpid), null, user, conn);

			for (i = 0; i < evfi.Count; i++) {
				if (evfi.Type(i) == "Tree") {

					C.QueryBuilder qb1 = new C.QueryBuilder(evfi.Query(i), user, conn, new bool[] {true});

					if (qb1.FormInfo.DbName != "ng_webovastranka") {

						qb1.Dispose(); qb1 = null;

						continue;

					} else {

						qb1.Dispose(); qb1 = null;

						ret = i;

						break;
					}
				}
			}

			if (ret != -1) break;
		}
	}

	if (ret != -1) {

		alignment = evfi.TextType(ret);

		C.QueryBuilder qb = new C.QueryBuilder (evfi.Query(ret), user, conn, new bool[] {true});

		DataTable dt = C.ColumnInfo.Columns (qb, 2, true, false, false, user, conn);

		// The search checkboxes are built only on first load and then kept by view state. Each
		// value is a row index into dt, which the code at 303 relies on, so dt's row order must be
		// the same between requests.
		if (onload) {
			for (i = 0; i < dt.Rows.Count; i++) {
				if (dt.Rows[i]["dbname"].ToString() != ""
				&& Parser.ToBool(dt.Rows[i]["visible"])
				&& Parser.ToInt32(dt.Rows[i]["columnid"]) != qb.ColumnInfo.ID) {
					ListItem li = new ListItem(Html.InNobr(dt.Rows[i]["name"].ToString()), "" + i);
					li.Selected = Parser.ToBool(dt.Rows[i]["search"]);
					chbs.Items.Add(li);
				}
			}
		}

		if (qb.ColorColumnInfo.ID != 0) qb.Include(qb.ColorColumnInfo);

		string column = qb.FormInfo.DbName + ".pid";
		qb.Include(column, "pid");

		qb.IncludeIds();
		qb.IncludeOwners();
		qb.Include(qb.ColumnInfo);

		// Every column is added to the query only when grid or tooltip is shown. In that case
		// details come from dt2 rows directly; otherwise FillDetail runs its own query.
		if (evfi.ShowGrid(ret) || evfi.ShowToolTip(ret)) {
			foreach (DataRow dr in dt.Rows) qb.Include(dr);
		}

		C.FilterAnalyzer fa = new C.FilterAnalyzer(qb, dl, null, null, firstCall, user, conn);

		C.SearchAnalyzer sa = new C.SearchAnalyzer();

		// Trims the search text in place, and the cancel button is shown only when text remains.
		btCancelSearch.Visible = ((tbSearch.Text = tbSearch.Text.Trim()) != "");

		if (btCancelSearch.Visible) {

			sa.Include(qb.ColumnInfo, qb);

			for (int j = 0; j < chbs.Items.Count; j++) {
				if (chbs.Items[j].Selected) {
					sa.Include(dt.Rows[Parser.ToInt32(chbs.Items[j].Value)]);
				}
			}

			sa.Eval(tbSearch.Text, qb, user);
		}

		C.Controls.SetDisplay(Table2.Rows[1].Style, btCancelSearch.Visible || activatesearch);

		DataTable dt2;
		
		// If the query fails, the message is shown in l, the selection is cleared and the method
		// returns before the cleanup and the firstCall reset below.
		try {

			dt2 = Data.Get_Infinite(qb.GetQuery(0, false,
			qb.DbCondition.ToString(),
			qb.SortColumnInfo, qb.SortDirection), conn);

			h4.Attributes["queryTime"] = user.FormatTimeSpan(conn.LastQueryDuration);

		} catch (Exception e) {

			h4.InnerHtml = Html.InNobr(evfi.Name(ret));

			l.Text = e.Message;
			hf.Value = hf2.Value = "";

			return alignment;
		}

		if (qb.Distinct) C.DataSaverSynchro.DistinctEntries(dt2);

		if (btCancelSearch.Visible) {
			sa.Eval2(tbSearch.Text, dt2, qb, qb.DbCondition.ToString(),
				qb.SortColumnInfo, qb.SortDirection, user, conn);
		}

		// When the sort column has an id above 1 and an Integer type, qb.ColumnInfo is passed as
		// the extra argument; otherwise null is passed.
		DataView dw = qb.DataView(dt2, qb.ViewUserCondition.ToString(),
		qb.SortColumnInfo, qb.SortColumnInfo.ID > 1
		&& qb.SortColumnInfo.DbType == "Integer" ? qb.ColumnInfo : null,
		qb.SortDirection);

		DataView dw2 = null;

		// dw2 exists only when the search produced a condition, and it joins the user view
		// condition with the search's view condition.
		if (sa.DbCondition != "") dw2 = new DataView(dt2,
		C.QueryBuilder.WHERE(qb.ViewUserCondition.ToString() + sa.ViewCondition, true),
		"", DataViewRowState.CurrentRows);

		C.Moduls.CSS css = new C.Moduls.CSS(false, conn);

		ArrayList detailcolumns = Data.ArrayList(dt);

		C.Tree tree = new C.Tree(qb, dw, l.ClientID, false,
		true, false, evfi.TextType(ret), true,
		evfi.ShowGrid(ret), evfi.ShowToolTip(ret), false, css,
		detailcolumns, user, conn);

		// The tree starts from the id posted in hf. Afterwards hf and hf2 are overwritten with the
		// tree's own selection, which the client script and bt_Click read.
		l.Text = tree.Get(Parser.ToInt32(hf.Value), unroll,
		evfi.DefaultType(ret), dw2, "utp();", new StringBuilder());

		hf.Value = "" + tree.SelectedID;
		hf2.Value = tree.SelectedText;

		h4.InnerHtml = Html.InNobr((dw2 == null)
		? evfi.Name(ret) : C.SearchAnalyzer.Title(evfi.Name(ret), dw2.Count, user));

		// Shows rows after view filtering over rows fetched, for example "12 / 40".
		lCount.Text = user.Join(" / ", dw.Count, dt2.Rows.Count);

		// The assignment sets visibility and chooses the branch at once.
		if (TableDetails.Visible = (evfi.ShowDetails(ret) && tree.ShowDetailsForSelectedItem)) {

			if (evfi.ShowGrid(ret) || evfi.ShowToolTip(ret)) {

				foreach (DataRowView drv in dt2.DefaultView) {
					if ((int) drv["id"] == tree.SelectedID) {
						C.Details d2 = new C.Details(qb, drv.Row, null, detailcolumns, false, false, true, null, user, conn);
						Detail.Text = (d2.Text == "") ? "" : "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + d2.Text + "</table>";
						break;
					}
				}

			} else  {

				FillDetail(tree.SelectedID, qb, detailcolumns);
			}
		}

		fa.Save(dl, dw, conn.ClientEvents, firstCall, null);

		qb.Dispose(); qb = null;

		dt.Dispose(); dt = null;

		sa.Dispose(); sa = null;

		dw.Dispose(); dw = null;

		if (dw2 != null) { dw2.Dispose(); dw2 = null; }

		dt2.Dispose(); dt2 = null;

	} else {

		// With no usable field, the body is hidden, the button only closes the window, and js
		// holds just the resize script.
		Table1.Visible = false;
		bt.Attributes["onclick"] = "window.close(); return false;";
		js.Text = Client.JavaScript(C.Client.Resize(PickerTable, false));
	}

	firstCall = false;

	return alignment;
}

/// <summary>
/// The detail columns are added to the caller's qb, and the query is narrowed to the single row
/// with this id. An empty result clears the detail, and an error message is shown inside the table.
/// </summary>
void FillDetail(int id, C.QueryBuilder qb, ArrayList DetailColumns) {

	foreach (DataRow a in DetailColumns) qb.Include(a);

	try {

		DataTable dt = Data.Get(qb.GetQuery(0, false,
		" AND " + qb.FormInfo.DbName + ".id = " + id, null, null), conn);

		if (dt.Rows.Count != 0) {
			C.Details d2 = new C.Details(qb, dt.Rows[0], null, DetailColumns, false, false, true, null, user, conn);
			Detail.Text = (d2.Text == "") ? "" : "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + d2.Text + "</table>";
		} else {
			Detail.Text = "";
		}

		dt.Dispose(); dt = null;

	} catch(Exception e) {

		Detail.Text = "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + e.Message + "</table>";
	}
}

/// <summary>
/// Writes the time elapsed since t0 (set in OnInit) into the page as an HTML comment.
/// </summary>
void TreePicker_PreRender(object sender, EventArgs e) { Page.RegisterClientScriptBlock("Page Processing Time",
"<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - t0) + " -->"); }

/// <summary>
/// The IsDisposed check keeps a connection that is already disposed from being logged and closed a
/// second time.
/// </summary>
void TreePicker_Unload(object sender, EventArgs e) {
	if (!conn.IsDisposed) {

		conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);

		conn.Close(); conn.Dispose();
	}
}

DbConnection conn;

C.User user;

DateTime t0;

/// <summary>
/// InitializeComponent wires Load before base.OnInit. The connection is opened here so it exists
/// before page state is loaded and before every handler runs.
/// </summary>
protected override void OnInit(EventArgs e) {
	
	InitializeComponent();
	base.OnInit(e);

	t0 = DateTime.Now;

	conn = new DbConnection(C.Conn.ConnectionString);

	conn.Open();

	user = C.User.Current;

	conn.Register(null, null, this.Page, null, user);

	conn.EnableLogging = true;

	PreRender += new EventHandler(TreePicker_PreRender);
	Unload += new EventHandler(TreePicker_Unload);
}
		
void InitializeComponent()
{
	this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
	this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
	this.btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
	this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
	this.bt.Click += new System.EventHandler(this.bt_Click);
	this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
	this.Load += new System.EventHandler(this.Page_Load);
}


void btRefresh_Click(object sender, EventArgs e) {
	FillControl(false);
}

void ibRefresh_Click(object sender, ImageClickEventArgs e) {
	FillControl(false);
}

void imnp_Click(object sender, ImageClickEventArgs e) {
	unroll = true;
	FillControl(false);
}

void btSearch_Click(object sender, EventArgs e) {
	FillControl(false);
}

/// <summary>
/// Clears the text first, so FillControl hides the cancel button and runs with no search.
/// </summary>
void btCancelSearch_Click(object sender, EventArgs e) {

	tbSearch.Text = "";
	FillControl(false);
}

/// <summary>
/// In "id" mode the selected id goes to the external function, and only a result starting with
/// "OK\r\n" is written, minus those four characters, as script. In "tb" mode the selected row's two
/// fields are inserted as "[[a b]]" into the opener's element. C.Client.Close runs in every case.
/// </summary>
void bt_Click(object sender, EventArgs e) {

	string result;

	StringBuilder sb;

	if (Request.QueryString["id"] != null) {

		result = ExternalFunctions.ngef("DravaTor.TreePicker", new string[] {

			C.QS.ID.ToString(), Parser.ToInt32(hf.Value).ToString()

		}, false, null, conn);

		if (result.StartsWith("OK\r\n")) {

			sb = new StringBuilder();

			C.Client.Scripts(sb);

			Client.JavaScript1(sb);
			sb.Append(result.Substring(4));
			Client.JavaScript2(sb);

			Response.Write(sb.ToString());
		}

	} else if (Request.QueryString["tb"] != null) {

		DbRow dr =

		new DbRow ("SELECT ng_identifikator, ng_webovastranka FROM ng_webovastranka WHERE id = " + Parser.ToInt32(hf.Value), conn);

		if (dr.Read()) {

			sb = new StringBuilder();

			C.Client.Scripts(sb);

			Client.JavaScript1(sb);
			Client.Try1(sb);
			sb.Append("ta_Insert(opener.document.getElementById('");
			sb.Append(Client.Text(Request.QueryString["tb"]));
			sb.Append("'), '");
			sb.Append(Client.Text("[[" + dr["ng_identifikator"] + " " + dr["ng_webovastranka"] + "]]"));
			sb.Append("');");
			Client.Try2(sb);
			Client.JavaScript2(sb);

			Response.Write(sb.ToString());
		}
	}

	C.Client.Close(Response);
}

}

/// <summary>
/// Redirects home when C.Sys.UnderConstruction returns null. An empty string shows a default
/// message with a home link, and any other text is shown with its line breaks turned into
/// &lt;br&gt;.
/// </summary>
public class UnderConstruction : Page {

protected System.Web.UI.WebControls.Literal l;

void Page_Load(object sender, System.EventArgs e) {

	string s = C.Sys.UnderConstruction();

	if (s == null) Response.Redirect("Default.aspx");

	C.User user = C.User.Current;

	l.Text = DravaTor.Email.Message.Container((s.Length == 0) ?

	user.Dictionary[1003]

	+ "<br><br><a href=\"Default.aspx\">"

	+ user.Join(" ", user.Dictionary[95], user.Dictionary[741]) + "</a>"

	: s.Replace("\r\n", "<br>"));

	DomLib.Setup(this.Page);
}

protected override void OnInit(System.EventArgs e) {
	
	InitializeComponent();
	
	base.OnInit(e);
}

void InitializeComponent() {
	this.Load += new System.EventHandler(this.Page_Load);
}

}

}
