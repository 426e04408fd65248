/*
 * An administrator popup that edits one data grid column definition. The record is chosen by QS.ID
 * and its parent form by QS.Form. Page_Load fills the controls from the stored record on the first
 * request only. On every request it sets labels, shows or hides option rows by whether the chosen
 * query is a statistics query, and writes the startup JavaScript. Save writes the record and its
 * grid and detail default column lists in one transaction, and also updates the current user's own
 * view settings for that query. The save, convert-type and delete buttons close the window
 * afterwards, and the query builder's button reloads the column pickers through LoadColumns.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Columns;
using DravaTor.Web;
namespace DravaTor.Columns
{
/// <summary>
/// Each checkbox here maps one-to-one to a boolean property of C.Columns.DataGrid, read in
/// Page_Load and written back in Save.
/// </summary>
public class DataGrid_Control : System.Web.UI.Page
{
protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
protected System.Web.UI.WebControls.TextBox tbName;
protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
protected System.Web.UI.WebControls.TextBox tbWidth;
protected System.Web.UI.WebControls.RangeValidator rvWidth;
protected System.Web.UI.HtmlControls.HtmlTable Table1;
protected System.Web.UI.HtmlControls.HtmlTable Table2;
protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
protected System.Web.UI.WebControls.Table HeaderTable;
protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
protected System.Web.UI.WebControls.Literal lJavaScript;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblQuery;
protected _Rights Rights1;
protected System.Web.UI.WebControls.RequiredFieldValidator rfvQuery;
protected System.Web.UI.WebControls.RangeValidator rvQuery;
protected QueryBuilder QueryBuilder1;
protected MultiListBox GridColumns;
protected System.Web.UI.WebControls.Literal lTitle;
protected System.Web.UI.HtmlControls.HtmlTable Table3;
protected System.Web.UI.HtmlControls.HtmlTable Table4;
protected System.Web.UI.WebControls.Label lblWait;
protected System.Web.UI.WebControls.Button btDelete;
protected System.Web.UI.WebControls.Button btSave;
protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
protected System.Web.UI.WebControls.CheckBox chbExcelImport;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
protected System.Web.UI.WebControls.CheckBox chbShowFilters;
protected System.Web.UI.WebControls.CheckBox chbRefreshFilter;
protected System.Web.UI.WebControls.CheckBox chbShowDetails;
protected System.Web.UI.WebControls.CheckBox chbShowToolTip;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns1;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns2;
protected System.Web.UI.WebControls.CheckBox chbShowFooter;
protected System.Web.UI.WebControls.CheckBox chbShowUpperToolbar;
protected System.Web.UI.HtmlControls.HtmlTable Table5;
protected System.Web.UI.WebControls.CheckBox chbShowGrid;
protected System.Web.UI.WebControls.CheckBox chbShowGrid_;
protected System.Web.UI.WebControls.CheckBox chbReadOnly;
protected System.Web.UI.WebControls.CheckBox chbImport;
protected System.Web.UI.WebControls.CheckBox chbDenyCustomization;
protected System.Web.UI.WebControls.CheckBox chbDenyOpen;
protected System.Web.UI.WebControls.CheckBox chbActivateSearch;
protected System.Web.UI.WebControls.CheckBox chbNew;
protected System.Web.UI.WebControls.CheckBox chbDenyExport;
protected System.Web.UI.WebControls.CheckBox chbFillTimeGaps;
protected System.Web.UI.WebControls.Literal lRefreshFilter;
protected System.Web.UI.WebControls.CheckBox chbMultipleAssignment;
protected System.Web.UI.WebControls.Literal lMultipleAssignment;
protected System.Web.UI.WebControls.Button btGoType;
protected System.Web.UI.WebControls.DropDownList ddlNewType;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
protected System.Web.UI.HtmlControls.HtmlTable Table6;
protected System.Web.UI.WebControls.Label lblMessage;
protected System.Web.UI.WebControls.Literal vsjs;
protected System.Web.UI.WebControls.ValidationSummary vs;
protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions3;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions4;
protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions5;
protected MultiListBox DetailColumns;

/// <summary>
/// Set in OnInit from C.User.Current and used by every handler for rights checks and dictionary
/// texts.
/// </summary>
C.User user;
/// <summary>
/// View state goes through Web.ViewState compression, so these two overrides must stay paired;
/// state written by one is read only by the other.
/// </summary>
protected override object LoadPageStateFromPersistenceMedium() { return Web.ViewState.Decompress(Page); }
protected override void SavePageStateToPersistenceMedium(object viewState) { Web.ViewState.Compress(Page, viewState); }

#region Web Form Designer generated code

protected override void OnInit(System.EventArgs e)
{
 // CODEGEN: This call is required by the ASP.NET Web Form Designer.
 InitializeComponent();
 base.OnInit(e);
 // Assigned in OnInit so the user is ready before Page_Load and any click handler run.
 user = C.User.Current;
 // Wired in OnInit so the query builder's button postback reaches Button_Click, which rebuilds
 // both column pickers for the newly chosen query.
 QueryBuilder1.Button.Click += new EventHandler(Button_Click);
}

/// <summary>
///		Required method for Designer support - do not modify
///		the contents of this method with the code editor.
/// </summary>
private void InitializeComponent()
{
 btGoType.Click += new System.EventHandler(this.btGoType_Click);
 btSave.Click += new System.EventHandler(this.btSave_Click);
 btDelete.Click += new System.EventHandler(this.btDelete_Click);

 Load += new System.EventHandler(this.Page_Load);
}

#endregion

private void Page_Load(object sender, System.EventArgs e)
{
 // Only administrators may edit; others get the close response.
 if (!user.AdministratorRights) Client.Close(Response);

 // One connection serves both branches below and is closed only after the QueryBuilder built at
 // 215 has been disposed.
 DbConnection conn = new DbConnection(Conn.ConnectionString);
 conn.Open();
 
 // Stored values are loaded only on the first request; on postbacks the controls keep the posted
 // values, and reloading would overwrite the administrator's edits.
 if (!Page.IsPostBack)
 {
  FormInfo f = new FormInfo(QS.Form, conn);
  
  chbNew.Text = user.Dictionary[890];
  chbImport.Text = user.Dictionary[54];
  chbExcelImport.Text = user.Dictionary[55];
  chbReadOnly.Text = user.Dictionary[897];
  chbShowFilters.Text = user.Dictionary[886];
  chbRefreshFilter.Text = user.Dictionary[774];
  // The two ShowGrid checkboxes share one text and one stored value; Save reads chbShowGrid_ for
  // statistics queries and chbShowGrid otherwise.
  chbShowGrid.Text = chbShowGrid_.Text = user.Dictionary[887];
  chbFillTimeGaps.Text = user.Dictionary[350];
  chbShowDetails.Text = user.Dictionary[883];
  chbShowToolTip.Text = user.Dictionary[903];
  chbShowUpperToolbar.Text = user.Dictionary[904];
  chbShowFooter.Text = user.Dictionary[900];
  chbDenyCustomization.Text = user.Dictionary[274];
  chbDenyExport.Text = user.Dictionary[276];
  chbDenyOpen.Text = user.Dictionary[278];
  chbActivateSearch.Text = user.Dictionary[23];
  chbMultipleAssignment.Text = user.Dictionary[598];
  
  ColumnInfo.FillSnap("DataGrid", chbSnapToPrevious, tbWidth, null, user);

  btSave.Text = user.Dictionary[819];
  Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
  btDelete.Text = user.Dictionary[250];
  Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

  C.Columns.DataGrid dg = new DravaTor.C.Columns.DataGrid(QS.ID, conn);
  // A record with ID 0 is new, so delete is enabled only for an existing record that is not a
  // system record.
  if (dg.ID != 0 && !dg.System) Client.ActivateDelete(btDelete, user.Dictionary[177], user);

  tbName.Text = dg.Name;
  tbWidth.Text = dg.Width;
  
  QueryBuilder1.Query = dg.Query;
  
  chbNew.Checked = dg.NewRecord;
  chbImport.Checked = dg.Import;
  chbExcelImport.Checked = dg.ExcelImport;
  chbReadOnly.Checked = dg.ReadOnly;
  chbShowFilters.Checked = dg.ShowFilters;
  chbRefreshFilter.Checked = dg.UseFilterAtOnce;
  chbShowGrid.Checked = chbShowGrid_.Checked = dg.ShowGrid;
  chbFillTimeGaps.Checked = dg.FillTimeGaps;
  chbShowDetails.Checked = dg.ShowDetails;
  chbShowToolTip.Checked = dg.ShowToolTip;
  chbShowUpperToolbar.Checked = dg.ShowUpperToolbar;
  chbShowFooter.Checked = dg.ShowFooter;
  chbDenyCustomization.Checked = dg.DenyCustomization;
  chbDenyExport.Checked = dg.DenyExport;
  chbDenyOpen.Checked = dg.DenyOpen;
  chbActivateSearch.Checked = dg.ActivateSearch;
  chbMultipleAssignment.Checked = dg.MultipleAssignment;
  chbSnapToPrevious.Checked = dg.SnapToPrevious;

  // A new grid starts with the rights loaded for its form; an existing one keeps its own.
  Rights1.Selected = dg.ID == 0 ? FormInfo.LoadRights(QS.Form, conn) : dg.Rights;
  
  QueryBuilder1.DefaultForm = QS.Form;
  QueryBuilder1.FillControl_Form("DataGrid", f.ID, conn);

  // Must run after QueryBuilder1.Query is set at 156, because LoadColumns builds its QueryBuilder
  // from that query.
  LoadColumns(conn);

  Rights1.FillControl("DataGrid", conn);

  ColumnInfo.FillAdministration(dg.ID, dg.System, "DataGrid", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
 }
 
 // From here on, texts and layout are reapplied on every request, postbacks included.
 lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[231], user);
 
 C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
 C.Controls.Fill(rfvName, user.Dictionary[602]);
 C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
 C.Controls.Fill(rvWidth, user.Dictionary[1056]);
 C.Controls.Fill(lblQuery, Html.RequiredField(user.Dictionary[232]), QueryBuilder1);
 C.Controls.Fill(rfvQuery, user.Dictionary[232]);
 C.Controls.Fill(rvQuery, user.Dictionary[232]);
 // The validators target the query builder's inner text box by UniqueID, because QueryBuilder1
 // itself is not an input control.
 rfvQuery.ControlToValidate = rvQuery.ControlToValidate = QueryBuilder1.Query_TextBox.UniqueID;

 C.Controls.Fill(lblOptions, user.Dictionary[705], null);
 C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
 C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
 C.Controls.Fill(lblOptions3, user.Dictionary[705], null);
 C.Controls.Fill(lblOptions4, user.Dictionary[705], null);
 C.Controls.Fill(lblOptions5, user.Dictionary[705], null);
 lRefreshFilter.Text = user.Dictionary[775];
 
 C.Controls.Fill(lblColumns1, user.Dictionary[155], null);
 C.Controls.Fill(lblColumns2, user.Dictionary[155], null);

 // Dictionary entry 599 is a format string whose {0} receives entry 74.
 lMultipleAssignment.Text = string.Format(user.Dictionary[599], user.Dictionary[74]);
 
 Validation.Setup(vs, user);

 C.QueryBuilder qb = new C.QueryBuilder(QueryBuilder1.Query, user, conn);
 // A statistics query hides Table2 rows 3 to 6, Table3, Table4 and Table5 rows 0, 1, 3, 5 and 6;
 // any other query shows them. For example, a plain query shows these rows and hides Table2 row 7
 // and lblOptions5.
 Table2.Rows[3].Visible = Table2.Rows[4].Visible = Table2.Rows[5].Visible = Table2.Rows[6].Visible = Table3.Visible = Table4.Visible = Table5.Rows[0].Visible = Table5.Rows[1].Visible = Table5.Rows[3].Visible = Table5.Rows[5].Visible = Table5.Rows[6].Visible = !qb.Statistics;
 Table2.Rows[7].Visible = lblOptions5.Visible = qb.Statistics;
 // Row 8 appears only for a statistics query whose date key refers to a real column, meaning a
 // nonzero ColumnInfo.ID.
 Table2.Rows[8].Visible = qb.Statistics && qb.DateKey.ColumnInfo.ID != 0;
 Table6.Visible = QS.ID != 0;
 // The six captions pair by position with the six tables, so both arrays must keep the same order
 // and length.
 C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[1042], user.Dictionary[283], user.Dictionary[711], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4, Table5, Rights1.Table, Table6 }, null);
 // qb is disposed before the shared connection is closed.
 qb.Dispose(); qb = null;
 conn.Close(); conn.Dispose();
 
 StringBuilder s = new StringBuilder();
 Client.JavaScript1(s);
 Client.Images(s, true, false, (string)null, false, user);
 s.Append("function lo() { docready = true; ");
 // In the client function lo(), the filter row of Table3 follows the show-filters checkbox, but
 // only when Table3 is rendered at all.
 if (Table3.Visible) { s.Append(Client.ID(Table3)); s.Append(".rows[1].style.display = jsDisplay("); s.Append(Client.ID(chbShowFilters)); s.Append(".checked); "); }
 s.Append(Client.Resize(Table1, false));
 s.Append(" }");
 s.Append(Client.Focus(tbName));
 Client.JavaScript2(s);
 lJavaScript.Text = s.ToString();

 // The server applies the same rule, so the first render already matches what lo() will set.
 C.Controls.SetDisplay(Table3.Rows[1].Style, chbShowFilters.Checked);
 
 DomLib.Setup(Page);
}


/// <summary>
/// When conn is null, as from Button_Click, the method opens and closes its own connection;
/// otherwise it uses the caller's and leaves it open. The grid picker gets the non-detail columns
/// and default set type 1, and the detail picker gets the detail columns, an extra space entry and
/// default set type 2. These types match the ones Save writes to sdefaultcolumns.
/// </summary>
internal void LoadColumns(DbConnection conn)
{
 bool close_conn = conn == null;
 if(close_conn) { conn = new DbConnection(Conn.ConnectionString); conn.Open(); }
 C.QueryBuilder qb = new C.QueryBuilder(QueryBuilder1.Query, user, conn);

 DataTable columns = ColumnInfo.Get(qb, false, true, user, conn), details = ColumnInfo.Get(qb, true, true, user, conn);
 
 GridColumns.SetAvailable(columns);
 GridColumns.InsertInternalIDToAvailable();
 GridColumns.SelectValue(DefaultColumns.Get(qb, 1, true, user, conn));

 DetailColumns.SetAvailable(details);
 DetailColumns.InsertInternalIDToAvailable();
 DetailColumns.InsertSpaceToAvailable();
 DetailColumns.SelectValue(DefaultColumns.Get(qb, 2, true, user, conn));

 qb.Dispose(); qb = null;
 columns.Dispose(); columns = null;
 details.Dispose(); details = null;
 if(close_conn) { conn.Close(); conn.Dispose(); }
}

/// <summary>
/// Returns the saved record's id. For non-administrators or in demo mode nothing is written and
/// QS.ID comes back unchanged.
/// </summary>
private int Save()
{
 int id = QS.ID;
 if (!user.AdministratorRights || Sys.Demo) return id;
 DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
 C.Columns.DataGrid dg = new DravaTor.C.Columns.DataGrid(id, conn);
 // Only a new record is tied to the form named by QS.Form.
 if (id == 0) dg.Form = QS.Form;
 dg.Name = tbName.Text;
 dg.Width = tbWidth.Text;
 dg.Query = QueryBuilder1.Query;

 C.QueryBuilder qb = new C.QueryBuilder(dg.Query, user, conn);
 
 dg.NewRecord = chbNew.Checked;
 dg.Import = chbImport.Checked;
 dg.ExcelImport = chbExcelImport.Checked;
 dg.ReadOnly = chbReadOnly.Checked;
 dg.ShowFilters = chbShowFilters.Checked;
 dg.UseFilterAtOnce = chbRefreshFilter.Checked;
 dg.ShowGrid = qb.Statistics ? chbShowGrid_.Checked : chbShowGrid.Checked;
 dg.FillTimeGaps = chbFillTimeGaps.Checked;
 dg.ShowDetails = chbShowDetails.Checked;
 dg.ShowToolTip = chbShowToolTip.Checked;
 dg.ShowUpperToolbar = chbShowUpperToolbar.Checked;
 dg.ShowFooter = chbShowFooter.Checked;
 dg.DenyCustomization = chbDenyCustomization.Checked;
 dg.DenyExport = chbDenyExport.Checked;
 dg.DenyOpen = chbDenyOpen.Checked;
 dg.ActivateSearch = chbActivateSearch.Checked;
 dg.MultipleAssignment = chbMultipleAssignment.Checked;
 dg.SnapToPrevious = chbSnapToPrevious.Checked;
 dg.Rights = Rights1.Selected;
 
 // The query value is used as a number that keys sdefaultcolumns and the user's susers_vf and
 // susers_vfc rows.
 int query = Convert.ToInt32(QueryBuilder1.Query);
 DbCommand cmd = new DbCommand("SELECT id FROM susers_vf WHERE userid = " + user.ID + " AND query = " + query, conn);
 // The current user's personal view row for this query is looked up before the transaction; pid 0
 // means there is none to update.
 int pid = cmd.ExecuteScalar2();
 // Every write below shares this transaction through cmd, so a failure leaves neither the record
 // nor its column lists half-written.
 cmd.Transaction = conn.BeginTransaction();
 try
 {
  id = dg.Save(cmd);
  
  // Default columns are replaced wholesale: all rows for the query are deleted, then the picker
  // selections are reinserted.
  cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + query; cmd.ExecuteNonQuery();
  
  if(pid != 0)
  {
   DataSaver s = new DataSaver("susers_vf", pid, cmd);
   s.Add("showfilters", chbShowFilters.Checked.ToString());
   s.Add("usefilteratonce", chbRefreshFilter.Checked.ToString());
   s.Add("showgrid", (qb.Statistics ? chbShowGrid_.Checked : chbShowGrid.Checked).ToString());
   s.Add("showuppertoolbar", chbShowUpperToolbar.Checked.ToString());
   s.Add("showdetails", chbShowDetails.Checked.ToString());
   s.Add("showtooltip", chbShowToolTip.Checked.ToString());
   s.Add("showfooter", chbShowFooter.Checked.ToString());
   s.Execute();
  }

  // Only the current user's personal column rows for this query are replaced; other users' rows
  // are left as they are.
  cmd.CommandText = "DELETE FROM susers_vfc WHERE userid = " + user.ID + " AND query = " + query; cmd.ExecuteNonQuery();
  ArrayList l = GridColumns.Selected;
  for(int i = 0; i < l.Count; i++)
  {
   // sortid is the one-based position in the picker. For example, grid selections [12, 7] give
   // rows (query, 1, 1, 12) and (query, 2, 1, 7). Only grid rows in susers_vfc set search to
   // 'True'.
   cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", 1, " + Convert.ToInt32(l[i]) + ")"; cmd.ExecuteNonQuery();
   cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" + user.ID + ", " + query + ", 0, " + (i + 1) + ", 1, " + Convert.ToInt32(l[i]) + ", 'True')"; cmd.ExecuteNonQuery();
  }
  l = DetailColumns.Selected;
  for(int i = 0; i < l.Count; i++)
  {
   // Type 2 marks detail columns, the same type LoadColumns reads back for DetailColumns.
   cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + (i + 1) + ", 2, " + Convert.ToInt32(l[i]) + ")"; cmd.ExecuteNonQuery();
   cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid) VALUES (" + user.ID + ", " + query + ", 0, " + (i + 1) + ", 2, " + Convert.ToInt32(l[i]) + ")"; cmd.ExecuteNonQuery();
  }
  
  cmd.Transaction.Commit();
  // The caches are cleared only after a successful commit, so they never reflect rolled-back data.
  ColumnInfo.ClearCache(true, conn);
  C.QueryBuilder.ClearCache(true, conn);
  C.Script.ClearCache(true, conn);
 }
 catch(Exception e)
 {
  // Rollback comes first; ThrowException then receives the original exception together with the
  // connection.
  cmd.Transaction.Rollback(); cmd.ThrowException(e, conn);
 }
 cmd.Dispose();
 // Runs outside the transaction and only for a record created by this save, using the new id
 // returned by dg.Save.
 if(QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, conn);
 qb.Dispose(); qb = null;
 conn.Close(); conn.Dispose();
 return id;
}

private void btGoType_Click(object sender, System.EventArgs e)
{
 // Runs the server validators first; a failure keeps the window open.
 if (!Validation.Validate(Page, vs, vsjs)) return;
 if (user.AdministratorRights && !Sys.Demo)
 {
  try
  {
   Save();
   
   // Converts the record named by QS.ID to the type chosen in ddlNewType after saving it. Any
   // error is shown in lblMessage and the window stays open.
   ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);
   
   Client.RefreshOpener(Response, "main");
  }
  catch (Exception x) { Client.Error(Page, x.Message, lblMessage); return; }
 }
 Client.Close(Response);
}

private void btSave_Click(object sender, System.EventArgs e)
{
 if (!Validation.Validate(Page, vs, vsjs)) return;
 if (user.AdministratorRights && !Sys.Demo)
 {
  // No try here, so a save exception propagates instead of being shown in lblMessage as
  // btGoType_Click does.
  Save();
  Client.RefreshOpener(Response, "main");
 }
 Client.Close(Response);
}

private void btDelete_Click(object sender, System.EventArgs e)
{
 if (user.AdministratorRights && !Sys.Demo)
 {
  DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
  // The deletes are collected in the MultipleDataSaver and run together by Execute. Unlike Save,
  // this also clears the Assignments cache.
  MultipleDataSaver s = new MultipleDataSaver();
  ColumnInfo.Delete(QS.ID, null, s, false, true, user, conn);
  s.Execute(conn);
  ColumnInfo.ClearCache(true, conn); Assignments.ClearCache(true, conn); C.QueryBuilder.ClearCache(true, conn); C.Script.ClearCache(true, conn);
  conn.Close(); conn.Dispose();
  Client.RefreshOpener(Response, "main");
 }
 Client.Close(Response);
}

private void Button_Click(object sender, EventArgs e)
{
 // Passes null so LoadColumns opens its own connection for the query just chosen in the query
 // builder.
 LoadColumns(null);
}
}}
