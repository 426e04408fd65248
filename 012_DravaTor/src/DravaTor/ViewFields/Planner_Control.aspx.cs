/*
 * Runs an administrator dialog for editing one planner view field. OnInit keeps the current user
 * in a field for later handlers, builds the six-tab header and hooks the first query builder's
 * button so a changed query reloads the column lists. Page_Load fills the controls from the stored
 * Planner only on the first request. On every request it sets captions and validators and emits
 * the script that shows or hides option rows. Save writes the Planner and its default-column rows
 * in one transaction. LoadColumns fills the column pickers from the chosen query and preselects
 * stored choices, using the same type codes that Save writes.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;
using DravaTor.C.ViewFields;
using Button = System.Web.UI.WebControls.Button;
using TextBox = System.Web.UI.WebControls.TextBox;
using DravaTor.Web;
namespace DravaTor.ViewFields {
/// <summary>
/// Code-behind for the planner edit dialog; the user field is set in OnInit, so the click and load
/// handlers depend on OnInit running first.
/// </summary>
public class Planner_Control : System.Web.UI.Page {
	protected RequiredFieldValidator rfvName;
	protected HtmlTable Table1;
	protected TextBox tbName;
	protected HtmlGenericControl lblName;
	protected HtmlTable Table2;
	protected Label lblHeaderJavaScript;
	protected Table HeaderTable;
	protected HtmlInputHidden hfHeader;
	protected Literal lJavaScript;
	protected HtmlGenericControl lblQuery;
	protected RequiredFieldValidator rfvQuery;
	protected RangeValidator rvQuery;
	protected HtmlGenericControl lblFrom;
	protected DropDownList ddlFrom;
	protected HtmlGenericControl lblTo;
	protected DropDownList ddlTo;
	protected RequiredFieldValidator rfvTo;
	protected RequiredFieldValidator rfvFrom;
	protected MultiListBox mlb1;
	protected MultiListBox mlb2;
	protected HtmlGenericControl lblColor;
	protected TextBox tbColor;
	protected Literal lTitle;
	protected HtmlTable Table3;
	protected HtmlGenericControl lblRights;
	protected Label lblWait;
	protected Button btDelete;
	protected Button btSave;
	protected HtmlTable ToolbarTable;
	protected HtmlTable Table6;
	protected HtmlGenericControl lblColumns1;
	protected HtmlTable Table4;
	protected HtmlGenericControl lblColumns2;
	protected HtmlTable Table5;
	protected Literal l;
	protected HtmlImage imcp;
	protected MultiListBox Rights1;
	protected Literal vsjs;
	protected ValidationSummary vs;
	protected HtmlGenericControl lblOptions1;
	protected HtmlGenericControl lblOptions2;
	protected TextBox tbResources;
	protected RadioButtonList rblResources;
	protected HtmlGenericControl lblResources;
	protected HtmlTable Table7;
	protected HtmlAnchor cp;
	protected QueryBuilder qb1;
	protected CheckBox chbResourceID;
	protected HtmlGenericControl lblWidth;
	protected TextBox tbWidth;
	protected RangeValidator rvWidth;
	protected HtmlGenericControl lblTitle;
	protected DropDownList ddlTitle;
	protected RequiredFieldValidator rfvTitle;
	protected HtmlGenericControl lblResource;
	protected DropDownList ddlResource;
	protected HtmlGenericControl lblFromTo;
	protected DropDownList ddlFromTo;
	protected CheckBox chbDenyOpen;
	protected CheckBox chbDenyDragDrop;
	protected CheckBox chbNew;
	protected CheckBox chbRunScript;
	protected HyperLink hlScript;
	protected Literal lScript;
	protected CheckBox chbDayPrefix;
	protected DropDownList ddlLocation;
	protected HtmlGenericControl lblLocation;
	protected CheckBox chbMultipleAssignment;
	protected CheckBox chbTime;
	protected QueryBuilder qb2;
	DravaTor.C.User user;
	/// <summary>
	/// View state is passed through the project's compress and decompress helpers rather than
	/// stored as is.
	/// </summary>
	protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(Page); }
	protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(Page, viewState); }
	#region Web Form Designer generated code
	protected override void OnInit(EventArgs e) {
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		InitializeComponent();
		base.OnInit(e);
		user = DravaTor.C.User.Current;
		// The last tab is hidden for a new planner (ID 0), so it only shows when an existing
		// record is edited.
		Table7.Visible = C.QS.ID != 0;
		// The caption array and the table array are paired by position, six of each, one per
		// header tab.
		DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {user.Dictionary[385], user.Dictionary[794], user.Dictionary[971], user.Dictionary[993], user.Dictionary[807], user.Dictionary[45]}, new HtmlTable[] {Table2, Table3, Table4, Table5, Table6, Table7});
		// Clicking the query builder's button reloads the column lists for the newly chosen query.
		qb1.Button.Click += new EventHandler(Button_Click);
	}
	private void InitializeComponent() {
		this.btSave.Click += new System.EventHandler(this.btSave_Click);
		this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion
	/// <summary>
	/// Returns the incoming ID unchanged, writing nothing, for non-administrators or in demo mode.
	/// </summary>
	private int Save() { int ID = C.QS.ID; if (!user.AdministratorRights || C.Sys.Demo) return ID;
		DbConnection conn = new DbConnection(C.Conn.ConnectionString);
		conn.Open();
		Planner o = new Planner(ID, conn);
		o.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
		o.Name = tbName.Text;
		o.Width = tbWidth.Text;
		o.Query = qb1.Query;
		o.Color = tbColor.Text;
		o.TitleTime = chbTime.Checked;
		o.NewRecord = chbNew.Checked;
		o.RunScript = chbRunScript.Checked;
		o.DenyOpen = chbDenyOpen.Checked;
		o.DenyDragDrop = chbDenyDragDrop.Checked;
		o.DayPrefix = chbDayPrefix.Checked;
		o.ResourceType = Parser.ToInt32(rblResources.SelectedValue);
		o.Resources = tbResources.Text;
		o.Query1 = qb2.Query;
		o.ResourceID = chbResourceID.Checked;
		o.MultipleAssignment = chbMultipleAssignment.Checked;
		o.Rights = Rights1.Selected;
		DbCommand cmd = new DbCommand(conn);
		// The Planner save and all default-column rows share one transaction, so a failure part
		// way rolls back every insert.
		cmd.Transaction = conn.BeginTransaction();
		try {
			// The returned ID is the stored record's ID; for a new planner it replaces the 0 taken
			// from the query string.
			ID = o.Save(cmd);
			// The selected query's number is the key for the default-column rows written below.
			int query = Parser.ToInt32(qb1.Query);
			// Existing rows for this query are deleted first, so the inserts replace earlier
			// choices instead of adding duplicates.
			cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + query; cmd.ExecuteNonQuery();
			// Value "0" is the blank entry LoadColumns inserts, so an empty choice writes no row;
			// the from, to and title choices are always written.
			if (ddlFromTo.SelectedValue != "0") { cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 1, " + 7 + ", " + Parser.ToInt32(ddlFromTo.SelectedValue) + ")"; cmd.ExecuteNonQuery(); }
			cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 2, " + 0 + ", " + Parser.ToInt32(ddlFrom.SelectedValue) + ")"; cmd.ExecuteNonQuery();
			cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 3, " + 1 + ", " + Parser.ToInt32(ddlTo.SelectedValue) + ")"; cmd.ExecuteNonQuery();
			cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 4, " + 5 + ", " + Parser.ToInt32(ddlTitle.SelectedValue) + ")"; cmd.ExecuteNonQuery();
			if (ddlResource.SelectedValue != "0") { cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", 5, " + 6 + ", " + Parser.ToInt32(ddlResource.SelectedValue) + ")"; cmd.ExecuteNonQuery(); }
			ArrayList al = mlb1.Selected;
			// Sort ids restart at 1 for each list, so three selections in the first list are
			// stored as 1, 2 and 3 with type 2.
			for (int i = 0; i < al.Count; i++) { cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", " + 2 + ", " + Parser.ToInt32(al[i]) + ")"; cmd.ExecuteNonQuery(); }
			al = mlb2.Selected;
			for (int i = 0; i < al.Count; i++) { cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", " + 3 + ", " + Parser.ToInt32(al[i]) + ")"; cmd.ExecuteNonQuery(); }
			cmd.Transaction.Commit();
			// Caches are cleared only after the commit, so they reload the new rows.
			ViewFieldInfo.ClearCache(true, conn);
			DefaultColumns.ClearCache(true, conn);
		} catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, conn); }
		cmd.Dispose();
		// A new planner (query-string ID 0) is registered with the new ID once the transaction's
		// command is disposed.
		if (C.QS.ID == 0) C.DragDrop.SaveNewViewField(ID, user, conn);
		conn.Close();
		conn.Dispose();
		return ID;
	}
	private void btSave_Click(object sender, System.EventArgs e) {
		// Nothing is saved or closed when validation fails, so the dialog stays open.
		if (!DravaTor.C.Validation.Validate(Page, vs, vsjs)) return;
		if (user.AdministratorRights && !DravaTor.C.Sys.Demo) {
			Save();
			// The opener is refreshed only when something was saved; the dialog is closed in both
			// cases.
			C.Client.RefreshOpener(Response, "main");
		}
		C.Client.Close(Response);
	}
	/// <summary>
	/// Delete work is queued in the MultipleDataSaver and only runs on Execute, after which the
	/// view field and script caches are cleared.
	/// </summary>
	private void btDelete_Click(object sender, System.EventArgs e) {
		if (user.AdministratorRights && !DravaTor.C.Sys.Demo) {
			DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();
			MultipleDataSaver mds = new MultipleDataSaver();
			ViewFieldInfo.Delete(C.QS.ID, null, false, mds, conn);
			mds.Execute(conn);
			ViewFieldInfo.ClearCache(true, conn);
			C.Script.ClearCache(true, conn);
			conn.Close();
			conn.Dispose();
			C.Client.RefreshOpener(Response, "main");
		}
		C.Client.Close(Response);
	}
	private void Page_Load(object sender, System.EventArgs e) {
		// Non-administrators get a close response but the rest of the method still runs.
		if (!user.AdministratorRights) C.Client.Close(Response);
		// Controls are filled from the database only on the first request; on postbacks they keep
		// their posted values.
		if (!Page.IsPostBack) {
			DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();
			chbTime.Text = user.Dictionary[981];
			chbNew.Text = user.Dictionary[57];
			chbRunScript.Text = user.Dictionary[815];
			chbDenyOpen.Text = user.Dictionary[278];
			chbDenyDragDrop.Text = user.Dictionary[275];
			chbDayPrefix.Text = user.Dictionary[882];
			chbResourceID.Text = user.Dictionary[792];
			chbMultipleAssignment.Text = user.Dictionary[598];
			btSave.Text = user.Dictionary[819];
			C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
			btDelete.Text = user.Dictionary[250];
			C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
			// The two resource options have values 0 and 1, with the first selected until the
			// stored resource type is applied.
			rblResources.Items.Add(new ListItem(user.Dictionary[866], 0.ToString()));
			rblResources.Items[0].Selected = true;
			rblResources.Items.Add(new ListItem(user.Dictionary[374], 1.ToString()));
			Planner o = new Planner(C.QS.ID, conn);
			// Delete is enabled only for a stored planner that is not a system one.
			if (o.ID != 0 && !o.System) C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);
			tbName.Text = o.Name;
			tbWidth.Text = o.Width;
			qb1.Query = o.Query;
			tbColor.Text = o.Color;
			chbTime.Checked = o.TitleTime;
			chbNew.Checked = o.NewRecord;
			chbRunScript.Checked = o.RunScript;
			chbDenyOpen.Checked = o.DenyOpen;
			chbDenyDragDrop.Checked = o.DenyDragDrop;
			chbDayPrefix.Checked = o.DayPrefix;
			C.Controls.rbl_SelectValue(rblResources, o.ResourceType.ToString());
			tbResources.Text = o.Resources;
			qb2.Query = o.Query1;
			chbResourceID.Checked = o.ResourceID;
			chbMultipleAssignment.Checked = o.MultipleAssignment;
			// A new planner starts with the rights of its view page; an existing one keeps its
			// own.
			Rights1.Selected = (o.ID == 0) ? ViewPageInfo.LoadRights(QS.ViewPage, conn) : o.Rights;
			qb1.DefaultViewPage = QS.ViewPage;
			qb1.FillControl_ViewPage("Planner", conn);
			qb2.FillControl_Form("ComboBox", 0, conn);
			// Has to run after qb1.Query is set, because LoadColumns builds its column list from
			// that query.
			LoadColumns(conn);
			C.ColorPicker.SetupTextBox(tbColor, cp, imcp, l, Page.IsPostBack, user);
			C.ViewFieldInfo.FillRightsControl(Rights1, conn);
			C.ViewFieldInfo.FillAdministration(o.ID, ddlLocation, user, conn);
			C.Script2.FillScript(hlScript, false, 0, o.ID, user, conn);
			hlScript.Style["margin-left"] = "16px";
			conn.Close();
			conn.Dispose();
		}
		// Captions and validator texts are set on every request, not only the first.
		lTitle.Text = C.ViewFields.Title.Html("Planner", user);
		C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName); C.Controls.Fill(rfvName, user.Dictionary[602]);
		C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth); C.Controls.Fill(rvWidth, user.Dictionary[1056]);
		C.Controls.Fill(lblQuery, Html.RequiredField(user.Dictionary[232]), qb1); C.Controls.Fill(rfvQuery, user.Dictionary[232]); C.Controls.Fill(rvQuery, user.Dictionary[232]);
		// Both query validators check the query builder's inner text box, not the builder itself.
		rfvQuery.ControlToValidate = rvQuery.ControlToValidate = qb1.Query_TextBox.UniqueID;
		C.Controls.Fill(lblFromTo, user.Dictionary[373] + "-" + user.Dictionary[985], ddlFromTo);
		C.Controls.Fill(lblFrom, Html.RequiredField(user.Dictionary[373]), ddlFrom); C.Controls.Fill(rfvFrom, user.Dictionary[373]);
		C.Controls.Fill(lblTo, Html.RequiredField(user.Dictionary[985]), ddlTo); C.Controls.Fill(rfvTo, user.Dictionary[985]);
		C.Controls.Fill(lblTitle, Html.RequiredField(user.Dictionary[983]), ddlTitle); C.Controls.Fill(rfvTitle, user.Dictionary[983]);
		C.Controls.Fill(lblResource, user.Dictionary[793], ddlResource);
		C.Controls.Fill(lblColor, user.Dictionary[143], tbColor);
		C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
		// The script hint gets an extra sentence when the script link is disabled.
		lScript.Text = user.Dictionary[836] + (hlScript.Enabled ? "" : ". " + user.Dictionary[841] + ".");
		C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
		C.Controls.Fill(lblResources, user.Dictionary[794], rblResources);
		C.Controls.Fill(lblColumns1, user.Dictionary[155], null);
		C.Controls.Fill(lblColumns2, user.Dictionary[155], null);
		C.Controls.Fill(lblRights, user.Dictionary[807], null);
		C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);
		C.Validation.Setup(vs, user);
		StringBuilder sb = new StringBuilder();
		Client.JavaScript1(sb);
		C.Client.Images(sb, true, false, null, false, user);
		sb.Append(Client.Focus(tbName));
		// The emitted lo function shows Table2 rows 12 and 13 only for new-record and run-script,
		// and Table3 row 1 or rows 2 to 4 by resource option.
		sb.Append("function lo() { docready = true;");
		sb.Append(" var t2 = "); sb.Append(C.Client.ID(Table2));
		sb.Append("; t2.rows[12].style.display = jsDisplay("); sb.Append(C.Client.ID(chbNew)); sb.Append(".checked);");
		sb.Append(" t2.rows[13].style.display = jsDisplay("); sb.Append(C.Client.ID(chbNew)); sb.Append(".checked && "); sb.Append(C.Client.ID(chbRunScript)); sb.Append(".checked);");
		sb.Append(" var t3 = "); sb.Append(C.Client.ID(Table3));
		sb.Append("; t3.rows[1].style.display = jsDisplay("); sb.Append(C.Controls.rbl_Checked(rblResources, 0)); sb.Append(");");
		sb.Append(" t3.rows[2].style.display = t3.rows[3].style.display = t3.rows[4].style.display = jsDisplay("); sb.Append(C.Controls.rbl_Checked(rblResources, 1)); sb.Append(");");
		sb.Append(" "); sb.Append(C.Client.Resize(Table1, false)); sb.Append(" }");
		Client.JavaScript2(sb);
		lJavaScript.Text = sb.ToString();
		// The same visibility is set on the server so the first render matches what lo would
		// produce.
		C.Controls.SetDisplay(Table2.Rows[12].Style, chbNew.Checked);
		C.Controls.SetDisplay(Table2.Rows[13].Style, chbNew.Checked && chbRunScript.Checked);
		C.Controls.SetDisplay(Table3.Rows[1].Style, rblResources.SelectedIndex == 0);
		C.Controls.SetDisplay(Table3.Rows[2].Style, rblResources.SelectedIndex == 1);
		C.Controls.SetDisplay(Table3.Rows[3].Style, rblResources.SelectedIndex == 1);
		C.Controls.SetDisplay(Table3.Rows[4].Style, rblResources.SelectedIndex == 1);
		DomLib.Setup(Page);
	}
	/// <summary>
	/// When conn is null, as from Button_Click, the method opens a connection itself and closes it
	/// at the end; a passed connection is left open.
	/// </summary>
	internal void LoadColumns(DbConnection conn) { bool close = conn == null; if (close) { conn = new DbConnection(C.Conn.ConnectionString); conn.Open(); }
		C.QueryBuilder qb = new C.QueryBuilder(qb1.Query, user, conn);
		DataTable dt1 = C.ColumnInfo.Get(qb, true, false, user, conn);
		DataTable dt2 = C.DefaultColumns.Get(qb, user, conn);
		// The optional pickers get a blank "0" entry at the top, which Save treats as no choice.
		C.Controls.ddl_Fill(ddlFromTo, "", dt1); ddlFromTo.Items.Insert(0, new ListItem("", "0"));
		C.Controls.ddl_Fill(ddlFrom, "", dt1);
		C.Controls.ddl_Fill(ddlTo, "", dt1);
		C.Controls.ddl_Fill(ddlTitle, "", dt1);
		C.Controls.ddl_Fill(ddlResource, "", dt1); ddlResource.Items.Insert(0, new ListItem("", "0"));
		mlb1.SetAvailable(dt1); mlb2.SetAvailable(dt1);
		// From and to keep only columns whose type resolves to "Date"; each other column is
		// removed from both lists.
		foreach (DataRow dr in dt1.Rows) if (DbType.GetType(dr["type"].ToString(), dr["validation"].ToString()) != "Date") {
			ddlFrom.Items.Remove(ddlFrom.Items.FindByValue(dr["id"].ToString()));
			ddlTo.Items.Remove(ddlTo.Items.FindByValue(dr["id"].ToString()));
		}
		ArrayList al1 = new ArrayList(), al2 = new ArrayList();
		// Stored rows are routed by type code: 7, 0, 1, 5 and 6 select a dropdown value, 2 and 3
		// collect ids for the two multi-list boxes.
		foreach (DataRow dr in dt2.Rows) switch (Parser.ToInt32(dr["ctype"])) {
		case 7: C.Controls.ddl_SelectValue(ddlFromTo, dr["columnid"].ToString()); break;
		case 0: C.Controls.ddl_SelectValue(ddlFrom, dr["columnid"].ToString()); break;
		case 1: C.Controls.ddl_SelectValue(ddlTo, dr["columnid"].ToString()); break;
		case 5: C.Controls.ddl_SelectValue(ddlTitle, dr["columnid"].ToString()); break;
		case 6: C.Controls.ddl_SelectValue(ddlResource, dr["columnid"].ToString()); break;
		case 2: al1.Add(dr["columnid"].ToString()); break;
		case 3: al2.Add(dr["columnid"].ToString()); break;
		}
		mlb1.Selected = al1; mlb2.Selected = al2;
		qb.Dispose(); qb = null;
		dt1.Dispose(); dt1 = null;
		dt2.Dispose(); dt2 = null;
		if (close) { conn.Close(); conn.Dispose(); }
	}
	/// <summary>
	/// Reloads the column pickers after the query builder's button is clicked, opening its own
	/// connection.
	/// </summary>
	private void Button_Click(object sender, EventArgs e) {
		LoadColumns(null);
	}
}
}
