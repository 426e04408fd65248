/*
 * An administrator page that edits one data-grid view field, identified by QS.ID. On the first
 * request it fills the form from the stored field. On every request it rebuilds the captions,
 * shows or hides table rows by whether the current query is a statistics query, and writes the
 * startup script. Save copies the form back into the field and, in one transaction, rewrites the
 * default grid and detail columns and the current user's settings and columns for that query. The
 * click handlers cover saving, deleting, converting the field to another type and reloading the
 * column lists when the QueryBuilder button is pressed.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using DravaTor.C;


namespace DravaTor.ViewFields
{
	public class DataGrid_Control : System.Web.UI.Page
	{
    protected RequiredFieldValidator rfvName;
    protected RangeValidator rvWidth;
    protected HtmlTable Table1;
    protected Literal lRefreshFilter;
    protected TextBox tbWidth;
    protected HtmlGenericControl lblWidth;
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
    protected QueryBuilder QueryBuilder1;
    protected HtmlGenericControl lblOptions;
    protected CheckBox chbNew;
    protected Literal lTitle;
    protected HtmlTable Table3;
    protected HtmlTable Table4;
    protected MultiListBox Rights1;
    protected MultiListBox DetailColumns;
    protected HtmlTable Table5;
    protected HtmlGenericControl lblRights;
    protected Label lblWait;
    protected Button btDelete;
    protected Button btSave;
    protected HtmlTable ToolbarTable;
    protected CheckBox chbExcelImport;
    protected HtmlGenericControl lblOptions1;
    protected CheckBox chbShowFilters;
    protected CheckBox chbRefreshFilter;
    protected CheckBox chbShowToolTip;
    protected HtmlGenericControl lblOptions2;
    protected HtmlGenericControl lblColumns1;
    protected HtmlGenericControl lblColumns2;
    protected CheckBox chbShowFooter;
    protected CheckBox chbShowUpperToolbar;
    protected HtmlGenericControl lblOptions3;
    protected HtmlTable Table6;
    protected CheckBox chbShowGrid;
    protected CheckBox chbShowGrid_;
    protected CheckBox chbHideNested;
    protected CheckBox chbShowDetails;
    protected CheckBox chbImport;
    protected CheckBox chbDenyCustomization;
    protected CheckBox chbDenyOpen;
    protected CheckBox chbActivateSearch;
    protected CheckBox chbDenyExport;
    protected CheckBox chbFillTimeGaps;
    protected CheckBox chbMultipleAssignment;
    protected Literal lMultipleAssignment;
    protected Literal vsjs;
    protected ValidationSummary vs;
    protected HtmlGenericControl lblOptions4;
    protected HtmlGenericControl lblOptions5;
    protected DropDownList ddlNewType;
    protected Button btGoType;
    protected HtmlTable Table7;
    protected HtmlGenericControl lblNewType;
    protected Label lblMessage;
    protected DropDownList ddlLocation;
    protected HtmlGenericControl lblLocation;
    protected MultiListBox GridColumns;
    /// <summary>
    /// Set in OnInit from C.User.Current before the Load event, so Page_Load and every click
    /// handler can read it.
    /// </summary>
    private C.User user;

    /// <summary>
    /// View state is kept through DravaTor.Web.ViewState, so loading and saving must stay paired
    /// with the Compress call below.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium()
    {
        return DravaTor.Web.ViewState.Decompress(Page);
    }

    /// <summary>
    /// Writes through Compress, so the Decompress call above can read the state back on the next
    /// postback.
    /// </summary>
    protected override void SavePageStateToPersistenceMedium(object viewState)
    {
        DravaTor.Web.ViewState.Compress(Page, viewState);
    }

		/// <summary>
		/// Opens one connection for the first-load filling and the statistics check, and closes it
		/// before the client script is built.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
      if (!user.AdministratorRights) Client.Close(Response);
      DbConnection conn = new DbConnection(Conn.ConnectionString);
      conn.Open();
      // Runs on the first request only; on postbacks the controls keep what the user entered
      // through view state, so these values do not overwrite the edits.
      if (!Page.IsPostBack)
      {
        chbNew.Text = user.Dictionary[890];
        chbImport.Text = user.Dictionary[54];
        chbExcelImport.Text = user.Dictionary[55];
        chbHideNested.Text = user.Dictionary[416];
        chbShowFilters.Text = user.Dictionary[886];
        chbRefreshFilter.Text = user.Dictionary[774];
        // Both show-grid checkboxes get the same caption and value; Save reads chbShowGrid_ when
        // the new query is a statistics query and chbShowGrid otherwise.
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
        btSave.Text = user.Dictionary[819];
        Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250];
        Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
        // load fieldID
        C.ViewFields.DataGrid viewField = new C.ViewFields.DataGrid(QS.ID, conn);
        // Delete is only activated for a field that already exists (ID not 0) and is not marked
        // System.
        if ((viewField.ID != 0) && !viewField.System)
          Client.ActivateDelete(btDelete, user.Dictionary[177], user);
        // nastaveni hodnot
        tbName.Text = viewField.Name;
        tbWidth.Text = viewField.Width;
        QueryBuilder1.Query = viewField.Query;
        chbNew.Checked = viewField.NewRecord;
        chbImport.Checked = viewField.Import;
        chbExcelImport.Checked = viewField.ExcelImport;
        chbHideNested.Checked = viewField.HideNested;
        chbShowFilters.Checked = viewField.ShowFilters;
        chbRefreshFilter.Checked = viewField.UseFilterAtOnce;
        chbShowGrid.Checked = chbShowGrid_.Checked = viewField.ShowGrid;
        chbFillTimeGaps.Checked = viewField.FillTimeGaps;
        chbShowDetails.Checked = viewField.ShowDetails;
        chbShowToolTip.Checked = viewField.ShowToolTip;
        chbShowUpperToolbar.Checked = viewField.ShowUpperToolbar;
        chbShowFooter.Checked = viewField.ShowFooter;
        chbDenyCustomization.Checked = viewField.DenyCustomization;
        chbDenyExport.Checked = viewField.DenyExport;
        chbDenyOpen.Checked = viewField.DenyOpen;
        chbActivateSearch.Checked = viewField.ActivateSearch;
        chbMultipleAssignment.Checked = viewField.MultipleAssignment;
        // A new field starts with the rights of the view page given by QS.ViewPage; an existing
        // field keeps its own rights.
        if (viewField.ID == 0) Rights1.Selected = ViewPageInfo.LoadRights(QS.ViewPage, conn);                          
        else Rights1.Selected = viewField.Rights;
        // nastaveni QueryBuilderu
        QueryBuilder1.DefaultViewPage = QS.ViewPage;
        // DefaultViewPage is set on the line above, before this call fills the control.
        QueryBuilder1.FillControl_ViewPage("DataGrid", conn);
        // nastaveni sloupcu
        LoadColumns(conn);
        // nastaveni prav
        ViewFieldInfo.FillRightsControl(Rights1, conn);
        // Two FillAdministration overloads are used: this one fills the location drop-down, and
        // the next one sets up the convert-to-type controls and their wait button.
        ViewFieldInfo.FillAdministration(viewField.ID, ddlLocation, user, conn);        
        ViewFieldInfo.FillAdministration(viewField.ID, viewField.System, "DataGrid", lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
      }
      // texty
      lTitle.Text = C.ViewFields.Title.Html("DataGrid", user);
      // Captions and validator texts are set on every request, postbacks included.
      C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
      C.Controls.Fill(rfvName, user.Dictionary[602]);
      C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
      C.Controls.Fill(rvWidth, user.Dictionary[1056]);
      C.Controls.Fill(lblQuery, Html.RequiredField(user.Dictionary[232]), QueryBuilder1);
      C.Controls.Fill(rfvQuery, user.Dictionary[232]);
      C.Controls.Fill(rvQuery, user.Dictionary[232]);
      // The validators are pointed at the QueryBuilder's inner text box by its UniqueID, because
      // the query is edited there and not in a control of this page.
      this.rfvQuery.ControlToValidate = this.rvQuery.ControlToValidate = this.QueryBuilder1.Query_TextBox.UniqueID;
      C.Controls.Fill(lblOptions, user.Dictionary[705], null); // 705 = Options
      C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
      C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
      C.Controls.Fill(lblOptions3, user.Dictionary[705], null);
      C.Controls.Fill(lblOptions4, user.Dictionary[705], null);
      C.Controls.Fill(lblOptions5, user.Dictionary[705], null);
      lRefreshFilter.Text = user.Dictionary[775];
      C.Controls.Fill(lblColumns1, user.Dictionary[155], null); // 155 = Columns
      C.Controls.Fill(lblColumns2, user.Dictionary[155], null);
      // Dictionary entry 599 is used as a format string, with entry 74 inserted into it.
      lMultipleAssignment.Text = string.Format(user.Dictionary[599], user.Dictionary[74]);
      C.Controls.Fill(lblRights, user.Dictionary[807], null);
      C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);
      Validation.Setup(vs, user);
      // skryti prvku Statistics
      C.QueryBuilder c = new C.QueryBuilder(QueryBuilder1.Query, user, conn);
      // These rows and tables are hidden for statistics queries. Rows 7 and 8 of Table2 are the
      // opposite case, and row 8 also needs a date key column with a nonzero ID. Example: a
      // statistics query without a date key shows row 7 and hides row 8.
      Table2.Rows[3].Visible = Table2.Rows[4].Visible = Table2.Rows[5].Visible = Table2.Rows[6].Visible = Table3.Visible = Table4.Visible = Table5.Rows[0].Visible = Table5.Rows[1].Visible = Table5.Rows[3].Visible = Table5.Rows[5].Visible = Table5.Rows[6].Visible = !c.Statistics;
      Table2.Rows[7].Visible = lblOptions5.Visible = c.Statistics;
      Table2.Rows[8].Visible = c.Statistics && (c.DateKey.ColumnInfo.ID != 0);
      // The type-conversion table is shown only when an existing field is edited.
      Table7.Visible = QS.ID != 0;
      // The six captions pair up by position with the six tables, so the two arrays must stay in
      // the same order.
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[1042], user.Dictionary[283], user.Dictionary[711], user.Dictionary[807], user.Dictionary[45] }, 
        new HtmlTable[] { Table2, Table3, Table4, Table5, Table6, Table7 });
      c.Dispose(); c = null;
      conn.Close(); conn.Dispose();
      // Builds the script around the function lo. It sets docready, shows or hides row 1 of Table3
      // to match chbShowFilters when Table3 is visible, and resizes Table1.
      StringBuilder script = new StringBuilder();
      Client.JavaScript1(script);
      Client.Images(script, true, false, null, false, user);
      script.Append(Client.Focus(tbName));
      script.Append("function lo() { docready = true; ");
      if (Table3.Visible) 
      {
        script.Append(Client.ID(Table3));
        script.Append(".rows[1].style.display = jsDisplay(");
        script.Append(Client.ID(chbShowFilters));
        script.Append(".checked); ");
      }
      script.Append(Client.Resize(Table1));
      script.Append(" }");
      Client.JavaScript2(script);
      this.lJavaScript.Text = script.ToString();      
      // Sets the same row's display on the server, so the first render matches the checkbox before
      // the script runs.
      C.Controls.SetDisplay(Table3.Rows[1].Style, chbShowFilters.Checked);
      DomLib.Setup(Page);
		}

    /// <summary>
    /// With a null connection it opens its own and closes it at the end; a connection passed in is
    /// left open. Grid columns come from ColumnInfo.Get with false and detail columns from the call
    /// with true. Default selections use type 1 for the grid and type 2 for the details, the same
    /// type numbers that Save writes to sdefaultcolumns.
    /// </summary>
    internal void LoadColumns(DbConnection conn)
    {
      bool closeConnection = conn == null;
      if (closeConnection)
      {
        conn = new DbConnection(Conn.ConnectionString);
        conn.Open();
      }
      C.QueryBuilder c = new C.QueryBuilder(QueryBuilder1.Query, user, conn);
      DataTable sourceColumns = ColumnInfo.Get(c, false, true, user, conn);
      DataTable sourceColumns2 = ColumnInfo.Get(c, true, true, user, conn);
      GridColumns.SetAvailable(sourceColumns);
      GridColumns.InsertInternalIDToAvailable();
      GridColumns.SelectValue(DefaultColumns.Get(c, 1, true, user, conn));
      DetailColumns.SetAvailable(sourceColumns2);
      DetailColumns.InsertInternalIDToAvailable();
      DetailColumns.InsertSpaceToAvailable();
      DetailColumns.SelectValue(DefaultColumns.Get(c, 2, true, user, conn));
      c.Dispose(); c = null;
      sourceColumns.Dispose(); sourceColumns = null;
      sourceColumns2.Dispose(); sourceColumns2 = null;
      if (closeConnection)
      {
        conn.Close(); conn.Dispose();
      }
    }

		#region Web Form Designer generated code
    /// <summary>
    /// InitializeComponent wires the button and Load handlers. The user is read after base.OnInit.
    /// The QueryBuilder's button is hooked here, so Button_Click fires on its postback.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
      user = C.User.Current;
      QueryBuilder1.Button.Click += new System.EventHandler(this.Button_Click);
    }
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

    /// <summary>
    /// Returns QS.ID unchanged for non-administrators or in demo mode. Otherwise it returns the ID
    /// that viewField.Save gives back, which is the new ID when the field is created.
    /// </summary>
    private int Save()
    {
      int result = QS.ID;
      if (!user.AdministratorRights || Sys.Demo) return result;
      // transakce
      DbConnection conn = new DbConnection(Conn.ConnectionString);
      conn.Open();
      // nacist fieldID
      C.ViewFields.DataGrid viewField = new C.ViewFields.DataGrid(result, conn);
      viewField.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
      // The old name is kept so that a rename can be detected after the save.
      string name = viewField.Name;
      C.ViewFields.Space addLine = null;
      C.ViewFields.Button gotoAdd = null;      
      // ulozit pole
      viewField.Name = tbName.Text;
      viewField.Width = tbWidth.Text;
      viewField.Query = QueryBuilder1.Query;
      // Parsed from the new query; its Statistics flag decides which show-grid checkbox is read
      // and whether the add-record line and button are created.
      C.QueryBuilder qbNew = new C.QueryBuilder(viewField.Query, user, conn);
      viewField.NewRecord = chbNew.Checked;
      viewField.Import = chbImport.Checked;
      viewField.ExcelImport = chbExcelImport.Checked;
      viewField.HideNested = chbHideNested.Checked;
      viewField.ShowFilters = chbShowFilters.Checked;
      viewField.UseFilterAtOnce = chbRefreshFilter.Checked;
      viewField.ShowGrid = qbNew.Statistics ? chbShowGrid_.Checked : chbShowGrid.Checked;
      viewField.FillTimeGaps = chbFillTimeGaps.Checked;
      viewField.ShowDetails = chbShowDetails.Checked;
      viewField.ShowToolTip = chbShowToolTip.Checked;
      viewField.ShowUpperToolbar = chbShowUpperToolbar.Checked;
      viewField.ShowFooter = chbShowFooter.Checked;
      viewField.DenyCustomization = chbDenyCustomization.Checked;
      viewField.DenyExport = chbDenyExport.Checked;
      viewField.DenyOpen = chbDenyOpen.Checked;
      viewField.ActivateSearch = chbActivateSearch.Checked;
      viewField.MultipleAssignment = chbMultipleAssignment.Checked;
      // The old rights are kept so they can be compared with the new ones after the save.
      System.Collections.ArrayList oldRights = viewField.Rights; viewField.Rights = Rights1.Selected;
      int queryId = ToId(QueryBuilder1.Query);
      DbCommand dc = new DbCommand("SELECT id FROM susers_vf WHERE userid = " + user.ID + " AND query = " + queryId, conn);
      // Reads the current user's settings row for this query before the transaction starts; the
      // code treats 0 as no such row.
      int id = dc.ExecuteScalar2();
      dc.Transaction = conn.BeginTransaction();
      try
      {
        result = viewField.Save(dc);
        // The query's default columns and, below, this user's column rows are deleted first, so
        // the inserts that follow replace the whole list.
        dc.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + queryId;
        dc.ExecuteNonQuery();
        // Only an existing settings row is updated; none is created here.
        if (id != 0) 
        {
          DataSaver ds = new DataSaver("susers_vf", id, dc);
          ds.Add("showfilters", chbShowFilters.Checked.ToString());
          ds.Add("usefilteratonce", chbRefreshFilter.Checked.ToString());
          ds.Add("showgrid", (qbNew.Statistics ? chbShowGrid_.Checked : chbShowGrid.Checked).ToString());
          ds.Add("showuppertoolbar", chbShowUpperToolbar.Checked.ToString());
          ds.Add("showdetails", chbShowDetails.Checked.ToString());
          ds.Add("showtooltip", chbShowToolTip.Checked.ToString());
          ds.Add("showfooter", chbShowFooter.Checked.ToString());
          ds.Execute();
        }
        dc.CommandText = "DELETE FROM susers_vfc WHERE userid = " + user.ID + " AND query = " + queryId;
        dc.ExecuteNonQuery();
        System.Collections.ArrayList list = GridColumns.Selected;
        // The sortid is the 1-based position in the selection; for example, three selected grid
        // columns get sortid 1, 2 and 3. Grid columns are type 1 and the user's copies also get
        // search 'True'. Detail columns below are type 2 without search.
        for (int i = 0; i < list.Count; i++)
        {
          dc.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + queryId + ", " + (i + 1) + ", 1, " + ToId(list[i]) + ")";
          dc.ExecuteNonQuery();
          dc.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" + user.ID + ", " + queryId + ", 0, " + (i + 1) + ", 1, " + ToId(list[i]) + ", 'True')";
          dc.ExecuteNonQuery();
        }
        list = DetailColumns.Selected;
        for (int i = 0; i < list.Count; i++)
        {
          dc.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + queryId + ", " + (i + 1) + ", 2, " + ToId(list[i]) + ")";
          dc.ExecuteNonQuery();
          dc.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid) VALUES (" + user.ID + ", " + queryId + ", 0, " + (i + 1) + ", 2, " + ToId(list[i]) + ")";
          dc.ExecuteNonQuery();
        }
        // Only for a new, non-statistics field with the new-record option checked: adds a line and
        // a button at the same location with the same rights. The button's Form is the query's
        // form.
        if ((QS.ID == 0) && !qbNew.Statistics && (chbNew.Checked))
        {
          addLine = new C.ViewFields.Space(0, null);
          addLine.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
          addLine.Line = true;
          addLine.Rights = Rights1.Selected;
          addLine.Save(dc);
          gotoAdd = new C.ViewFields.Button(0, null);
          gotoAdd.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
          gotoAdd.Name = user.Dictionary[623];
          gotoAdd.OnClickType = 1;
          gotoAdd.Form = qbNew.FormInfo.ID;
          gotoAdd.Rights = Rights1.Selected;
          gotoAdd.Save(dc);
        }
        // The caches are cleared only after the commit, so a rollback leaves them as they were.
        dc.Transaction.Commit();
        ViewFieldInfo.ClearCache(true, conn);
        DefaultColumns.ClearCache(true, conn);
      }
      catch (Exception ex)
      {
        // Rolls back everything written in the transaction, then passes the exception to
        // ThrowException.
        dc.Transaction.Rollback();
        dc.ThrowException(ex, conn);   
      }
      // The condition below matches the one inside the transaction, so addLine and gotoAdd have
      // been created whenever they are used here.
      if (QS.ID == 0)
      {
        C.DragDrop.SaveNewViewField(result, user, conn);
        if (!qbNew.Statistics && (chbNew.Checked))
        {
          C.DragDrop.SaveNewViewField(addLine.ID, user, conn);
          C.DragDrop.SaveNewViewField(gotoAdd.ID, user, conn);
        }
      }
      else
      {
        // Runs after the commit, using the same command; the portlets are renamed only when the
        // name changed.
        if (viewField.Name != name) C.Portlets.Rename(result, viewField.Name, "DataGrid", user, dc);
        // Rights are rebuilt only when the ID lists of the old and new rights differ.
        if (Rights.Ids(oldRights) != Rights.Ids(viewField.Rights)) new ViewFieldInfo2().RebuildRights();
      }
      dc.Dispose();
      qbNew.Dispose(); qbNew = null;
      conn.Close(); conn.Dispose();
      return result;
    }

    /// <summary>
    /// Converts with the invariant culture and then parses, so query values and list items of any
    /// type become the integer IDs used in the SQL text.
    /// </summary>
    private static int ToId(object value)
    {
      return Parser.ToInt32(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Nothing happens while validation fails. Otherwise the window is closed, and administrators
    /// outside demo mode first save and refresh the opener.
    /// </summary>
    private void btSave_Click(object sender, System.EventArgs e)
    {
      if (!Validation.Validate(Page, vs, vsjs)) return;
      if (user.AdministratorRights && !Sys.Demo)
      {
        Save();
        Client.RefreshOpener(Response, "main");
      }
      Client.Close(Response);
    }

    /// <summary>
    /// Deletes the field through a MultipleDataSaver and clears the view-field and script caches;
    /// the window is closed in every case.
    /// </summary>
    private void btDelete_Click(object sender, System.EventArgs e)
    {
      if (user.AdministratorRights && !Sys.Demo)
      {
        DbConnection conn = new DbConnection(Conn.ConnectionString);
        conn.Open();
        MultipleDataSaver multipleDS = new MultipleDataSaver();
        ViewFieldInfo.Delete(QS.ID, null, false, multipleDS, conn);
        multipleDS.Execute(conn);
        ViewFieldInfo.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);
        conn.Close(); conn.Dispose();
        Client.RefreshOpener(Response, "main");
      }
      Client.Close(Response);
    }

    /// <summary>
    /// Passes null, so LoadColumns opens and closes its own connection.
    /// </summary>
    private void Button_Click(object sender, System.EventArgs e)
    {
      // load columns
      LoadColumns(null);
    }

    /// <summary>
    /// Saves first and then converts the field to the type chosen in ddlNewType. On an exception
    /// the message is shown and the method returns, so the window stays open.
    /// </summary>
    private void btGoType_Click(object sender, System.EventArgs e)
    {
      if (user.AdministratorRights && !Sys.Demo)
      {
        try
        {
          this.Save();
          ViewFieldInfo.Convert(QS.ID, ddlNewType.SelectedValue);
          Client.RefreshOpener(Response, "main");
        }
        catch (Exception ex)
        {
          Client.Error(Page, ex.Message, lblMessage);
          return;
        }
      }
      Client.Close(Response);
    }

	}
}
