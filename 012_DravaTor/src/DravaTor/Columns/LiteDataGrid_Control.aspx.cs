/*
 * Admin editing page for a LiteDataGrid column. On the first request it loads the grid record
 * named by the query string into the name, width, query, option checkboxes, rows-per-page list,
 * rights and column picker. On every request it rebuilds the labels, validators, section
 * visibility and startup script. The save, type-change and delete handlers each open their own
 * connection. Save writes the grid and its ordered default-column list in one transaction.
 * Pressing the query builder's button reloads the column picker for the newly chosen query.
 */
using System;
using System.Text;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;
//-----------------------------------------------------------------------------
namespace DravaTor.Columns
{
  public class LiteDataGrid_Control : Page
  {
    protected HtmlGenericControl lblName;
    protected TextBox tbName;
    protected RequiredFieldValidator rfvName;
    protected HtmlGenericControl lblWidth;
    protected TextBox tbWidth;
    protected RangeValidator rvWidth;
    protected HtmlTable Table1;
    protected HtmlTable Table2;
    protected Label lblHeaderJavaScript;
    protected Table HeaderTable;
    protected HtmlInputHidden hfHeader;
    protected Literal lJavaScript;
    protected HtmlGenericControl lblQuery;
    protected _Rights Rights1;
    protected RequiredFieldValidator rfvQuery;
    protected RangeValidator rvQuery;
    protected QueryBuilder QueryBuilder1;
    protected MultiListBox GridColumns;
    protected Literal lTitle;
    protected HtmlTable Table3;
    protected Label lblWait;
    protected Button btDelete;
    protected Button btSave;
    protected HtmlTable ToolbarTable;
    protected CheckBox chbDenyOpen;
    protected HtmlGenericControl lblOptions;
    protected CheckBox chbShowGrid;
    protected CheckBox chbShowFooter;
    protected HtmlGenericControl lblColumns;
    protected CheckBox chbReadOnly;
    protected Button btGoType;
    protected DropDownList ddlNewType;
    protected HtmlGenericControl lblNewType;
    protected HtmlTable Table4;
    protected Label lblMessage;
    protected Literal vsjs;
    protected ValidationSummary vs;
    protected CheckBox chbSnapToPrevious;
    protected CheckBox chbPlainText;
    protected DropDownList ddlRpp;
    protected RequiredFieldValidator rfvRpp;
    protected HtmlGenericControl lblRpp;
    protected CheckBox chbFillTimeGaps;
    //-------------------------------------------------------------------------
    private C.User user;
    //-------------------------------------------------------------------------
    protected override object LoadPageStateFromPersistenceMedium() { return Web.ViewState.Decompress(Page); }
    /// <summary>
    /// View state is compressed on save and decompressed on load through the same Web.ViewState
    /// helper, so the two overrides must stay paired.
    /// </summary>
    protected override void SavePageStateToPersistenceMedium(object viewState) { Web.ViewState.Compress(Page, viewState); }
    //-------------------------------------------------------------------------
    private void Page_Load(object sender, EventArgs e)
    {
      // The rights check comes before any database work; non-administrators are handed the close
      // response.
      if (!user.AdministratorRights) C.Client.Close(Response);
      //-----------------------------------------------------------------------
      DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
      // This one connection serves the whole of Page_Load, including LoadColumns, which then does
      // not open its own, and is closed only after the section visibility is decided.
      Conn.Open();
      //-----------------------------------------------------------------------
      if (!Page.IsPostBack)
      {
        //---------------------------------------------------------------------
        C.FormInfo FormInfo = new C.FormInfo(C.QS.Form, Conn);
        //---------------------------------------------------------------------
        chbShowGrid.Text = user.Dictionary[887];
        chbShowFooter.Text = user.Dictionary[900];
        chbFillTimeGaps.Text = user.Dictionary[350];
        chbDenyOpen.Text = user.Dictionary[278];
        chbReadOnly.Text = user.Dictionary[897];
        chbPlainText.Text = user.Dictionary[731];
        // Called only on the first request, before the grid values are copied in below, so the
        // stored SnapToPrevious and Width override what this call sets.
        C.ColumnInfo.FillSnap("LiteDataGrid", chbSnapToPrevious, tbWidth, null, user);
        //---------------------------------------------------------------------
        btSave.Text = user.Dictionary[819];
        C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250];
        // Both toolbar buttons share lblWait as their wait indicator.
        C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
        //---------------------------------------------------------------------
        C.Columns.LiteDataGrid Grid = new C.Columns.LiteDataGrid(C.QS.ID, Conn);
        //---------------------------------------------------------------------
        if (Grid.ID != 0 && !Grid.System) C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);
        //---------------------------------------------------------------------
        tbName.Text = Grid.Name;
        tbWidth.Text = Grid.Width;
        QueryBuilder1.Query = Grid.Query;
        chbShowGrid.Checked = Grid.ShowGrid;
        chbShowFooter.Checked = Grid.ShowFooter;
        chbFillTimeGaps.Checked = Grid.FillTimeGaps;
        chbDenyOpen.Checked = Grid.DenyOpen;
        chbReadOnly.Checked = Grid.ReadOnly;
        chbPlainText.Checked = Grid.PlainText;
        chbSnapToPrevious.Checked = Grid.SnapToPrevious;
        // Fills the rows-per-page choices with the stored Rpp preselected; Save later parses the
        // selected value back to an integer.
        C.QueryBuilder.FillRpp(ddlRpp, Grid.Rpp);
        //---------------------------------------------------------------------
        Rights1.Selected = (Grid.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, Conn) : Grid.Rights);
        //---------------------------------------------------------------------
        QueryBuilder1.DefaultForm = C.QS.Form;
        // The builder's default form is set just before the form list is filled.
        QueryBuilder1.FillControl_Form("LiteDataGrid", FormInfo.ID, Conn);
        //---------------------------------------------------------------------
        LoadColumns(Conn);
        //---------------------------------------------------------------------
        Rights1.FillControl("LiteDataGrid", Conn);
        // Receives the grid's ID and System flag, since the administration controls depend on
        // whether the column already exists and is a system one.
        C.ColumnInfo.FillAdministration(Grid.ID, Grid.System, "LiteDataGrid", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
      }
      //-----------------------------------------------------------------------
      lTitle.Text = C.ViewFields.Title.Html("LiteDataGrid", user);
      //-----------------------------------------------------------------------
      C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
      C.Controls.Fill(rfvName, user.Dictionary[602]);
      C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
      C.Controls.Fill(rvWidth, user.Dictionary[1056]);
      C.Controls.Fill(lblQuery, C.Html.RequiredField(user.Dictionary[232]), QueryBuilder1);
      C.Controls.Fill(rfvQuery, user.Dictionary[232]);
      C.Controls.Fill(rvQuery, user.Dictionary[232]);
      // QueryBuilder1 is a composite control, so both query validators are pointed at its inner
      // text box by UniqueID rather than at the builder itself.
      rfvQuery.ControlToValidate = rvQuery.ControlToValidate = QueryBuilder1.Query_TextBox.UniqueID;
      //-----------------------------------------------------------------------
      C.Controls.Fill(lblOptions, user.Dictionary[705]);
      C.Controls.Fill(lblRpp, user.Dictionary[767], ddlRpp);
      C.Controls.Fill(lblColumns, user.Dictionary[155], GridColumns);
      C.Validation.Setup(vs, user);
      //-----------------------------------------------------------------------
      C.QueryBuilder qb = new C.QueryBuilder(QueryBuilder1.Query, user, Conn);
      // Rows are addressed by position. Row 5 shows only for a statistics query whose date key has
      // a real column, for example a statistics query with DateKey.ColumnInfo.ID 0 hides it.
      // Adding or removing rows in Table2 shifts these indexes.
      Table2.Rows[5].Visible = qb.Statistics && qb.DateKey.ColumnInfo.ID != 0;
      // Rows 6 to 8 and the column picker table are shown only when the query is not a statistics
      // query.
      Table2.Rows[6].Visible = Table2.Rows[7].Visible = Table2.Rows[8].Visible = Table3.Visible = !qb.Statistics;
      // The administration section is shown only for an existing column, that is, a query-string
      // ID other than 0. btGoType therefore is only reachable when C.QS.ID names a saved record.
      Table4.Visible = (C.QS.ID != 0);
      //-----------------------------------------------------------------------
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
        new string[] { user.Dictionary[385], user.Dictionary[1042], user.Dictionary[807], user.Dictionary[45] },
        new HtmlTable[] { Table2, Table3, Rights1.Table, Table4 }, null);
      //-----------------------------------------------------------------------
      qb.Dispose();
      // The builder and the connection are released here, so nothing below may touch the database.
      qb = null;
      Conn.Close();
      Conn.Dispose();
      // The startup script is built in order: common script, images, focus on the name box, then
      // an lo function that sets docready and resizes Table1.
      StringBuilder sb = new StringBuilder();
      Client.JavaScript1(sb);
      C.Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbName));
      sb.Append("function lo() { docready = true; ");
      sb.Append(C.Client.Resize(Table1, false));
      sb.Append(" }");
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();
      DomLib.Setup(Page);
    }
    //-------------------------------------------------------------------------
    internal void LoadColumns(DbConnection conn)
    {
      // A null connection means the call came from the query builder button; the method then opens
      // a connection of its own and closes it at the end, and otherwise leaves the caller's
      // connection open.
      bool local = (conn == null);
      if (local)
      {
        conn = new DbConnection(C.Conn.ConnectionString);
        conn.Open();
      }
      C.QueryBuilder qb = new C.QueryBuilder(QueryBuilder1.Query, user, conn);
      // Available columns come from the query currently in QueryBuilder1, so the picker follows
      // whatever query the user has chosen.
      DataTable dt = C.ColumnInfo.Get(qb, true, true, user, conn);
      GridColumns.SetAvailable(dt);
      GridColumns.InsertInternalIDToAvailable();
      // The preselection uses type 1, the same type Save writes into sdefaultcolumns. The fourth
      // argument is true when called from Page_Load and false from the builder button.
      GridColumns.SelectValue(C.DefaultColumns.Get(qb, 1, !local, user, conn));
      qb.Dispose();
      qb = null;
      dt.Dispose();
      dt = null;
      if (local) { conn.Close(); conn.Dispose(); }
    }
    //-------------------------------------------------------------------------
    protected override void OnInit(EventArgs e)
    {
      // Handlers, including Load, are wired before base.OnInit, and user is set here so Page_Load
      // and the click handlers can read it.
      InitializeComponent();
      base.OnInit(e);
      user = C.User.Current;
      // Choosing a query in the builder repopulates the column picker without saving.
      QueryBuilder1.Button.Click += new EventHandler(Button_Click);
    }
    //-------------------------------------------------------------------------
    private void InitializeComponent()
    {
      btSave.Click += new EventHandler(btSave_Click);
      btDelete.Click += new EventHandler(btDelete_Click);
      btGoType.Click += new EventHandler(btGoType_Click);
      Load += new EventHandler(Page_Load);
    }
    //-------------------------------------------------------------------------
    private int Save()
    {
      int id = C.QS.ID;
      // Non-administrators and demo mode get the query-string ID back unchanged and nothing is
      // written.
      if (!user.AdministratorRights || C.Sys.Demo) return id;
      DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
      Conn.Open();
      //-----------------------------------------------------------------------
      C.Columns.LiteDataGrid Grid = new C.Columns.LiteDataGrid(id, Conn);
      // Form is assigned only for a new record (ID 0); an existing grid keeps its form.
      if (id == 0) Grid.Form = C.QS.Form;
      Grid.Name = tbName.Text;
      Grid.Width = tbWidth.Text;
      Grid.Query = QueryBuilder1.Query;
      C.QueryBuilder qb = new C.QueryBuilder(Grid.Query, user, Conn);
      Grid.ShowGrid = chbShowGrid.Checked;
      Grid.ShowFooter = chbShowFooter.Checked;
      Grid.FillTimeGaps = chbFillTimeGaps.Checked;
      Grid.DenyOpen = chbDenyOpen.Checked;
      Grid.ReadOnly = chbReadOnly.Checked;
      Grid.PlainText = chbPlainText.Checked;
      Grid.SnapToPrevious = chbSnapToPrevious.Checked;
      Grid.Rpp = Parser.ToInt32(ddlRpp.SelectedValue);
      Grid.Rights = Rights1.Selected;
      //-------------------------------------------------------------------------
      DbCommand command = new DbCommand(Conn);
      // One transaction covers the grid row and the default-column rows, so a failure in either
      // rolls back both.
      command.Transaction = Conn.BeginTransaction();
      //-------------------------------------------------------------------------
      try
      {
        id = Grid.Save(command);
        //---------------------------------------------------------------------
        int queryId = Parser.ToInt32(QueryBuilder1.Query);
        // The list is replaced whole: all rows for the query are deleted and the current selection
        // is reinserted. For example, a selection of "12" and "7" becomes rows (query, 1, 1, 12)
        // and (query, 2, 1, 7), with sortid following selection order from 1.
        command.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + queryId;
        command.ExecuteNonQuery();
        System.Collections.ArrayList columns = GridColumns.Selected;
        for (int i = 0; i < columns.Count; i++)
        {
          command.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + queryId + ", " + (i + 1) + ", 1, " + Parser.ToInt32(columns[i]) + ")";
          command.ExecuteNonQuery();
        }
        //---------------------------------------------------------------------
        command.Transaction.Commit();
        //---------------------------------------------------------------------
        C.ColumnInfo.ClearCache(true, Conn);
        C.QueryBuilder.ClearCache(true, Conn);
        C.Script.ClearCache(true, Conn);
      }
      catch (Exception ex)
      {
        // The rollback happens before the failure is passed to ThrowException along with the
        // connection.
        command.Transaction.Rollback();
        command.ThrowException(ex, Conn);
      }
      //-------------------------------------------------------------------------
      command.Dispose();
      // A new column is registered through SaveNewColumn with the ID that Grid.Save returned, not
      // the query-string ID, which was 0.
      if (C.QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, Conn);
      //-----------------------------------------------------------------------
      qb.Dispose();
      qb = null;
      Conn.Close();
      Conn.Dispose();
      return id;
    }
    //-------------------------------------------------------------------------
    private void btGoType_Click(object sender, EventArgs e)
    {
      // Validation failures leave the page open and skip both saving and conversion.
      if (!C.Validation.Validate(Page, vs, vsjs)) return;
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        try
        {
          // The column is saved first so that the conversion to the type chosen in ddlNewType
          // starts from the edited values.
          Save();
          C.ColumnInfo.Convert(C.QS.ID, ddlNewType.SelectedValue, user);
          C.Client.RefreshOpener(Response, "main");
        }
        catch (Exception ex)
        {
          // On an error, the message is shown in lblMessage and the early return keeps the window
          // open instead of closing it.
          C.Client.Error(Page, ex.Message, lblMessage);
          return;
        }
      }
      C.Client.Close(Response);
    }
    //-------------------------------------------------------------------------
    private void btSave_Click(object sender, EventArgs e)
    {
      if (!C.Validation.Validate(Page, vs, vsjs)) return;
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        // Unlike btGoType_Click, exceptions from Save are not caught here, so the window is not
        // closed after a failure.
        Save();
        C.Client.RefreshOpener(Response, "main");
      }
      //-----------------------------------------------------------------------
      C.Client.Close(Response);
    }
    //-------------------------------------------------------------------------
    private void btDelete_Click(object sender, EventArgs e)
    {
      // Deletion skips page validation; only the rights and demo checks guard it.
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
        Conn.Open();
        //---------------------------------------------------------------------
        MultipleDataSaver mds = new MultipleDataSaver();
        // The delete is queued into the MultipleDataSaver and written only when Execute runs on
        // the next line.
        C.ColumnInfo.Delete(C.QS.ID, null, mds, false, true, user, Conn);
        mds.Execute(Conn);
        //---------------------------------------------------------------------
        C.ColumnInfo.ClearCache(true, Conn);
        // Besides the caches Save clears, delete also clears the assignments cache.
        C.Assignments.ClearCache(true, Conn);
        C.QueryBuilder.ClearCache(true, Conn);
        C.Script.ClearCache(true, Conn);
        //---------------------------------------------------------------------
        Conn.Close();
        Conn.Dispose();
        C.Client.RefreshOpener(Response, "main");
      }
      C.Client.Close(Response);
    }
    //-------------------------------------------------------------------------
    private void Button_Click(object sender, EventArgs e) { LoadColumns(null); }
  }
}
