/*
 * Edits one list-box column of the form QS.Form, chosen by QS.ID, where 0 means new. The first
 * request loads C.Columns.ListBox and FormInfo and spreads their values over the page's own fields
 * and the Values, Events, Help, Button, Filter and Rights user controls. Every request rebuilds
 * the labels and a startup script. Save copies everything back and saves in a transaction, then
 * clears the caches. A new column is then registered through DragDrop.SaveNewColumn; an existing
 * one with a changed rights set triggers RebuildRights. btGoType saves and then converts the
 * column to another type, and delete can run with errors ignored, depending on the hidden field
 * hf.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor.Columns {
  public class ListBox_Control : Page {
    protected RequiredFieldValidator rfvName;
    protected RequiredFieldValidator rfvWidth;
    protected HtmlGenericControl lblRows;
    protected TextBox tbRows;
    protected RangeValidator rvRows;
    protected RequiredFieldValidator rfvRows;
    protected RangeValidator rvWidth;
    protected Label lblHeaderJavaScript;
    protected TextBox tbWidth;
    protected HtmlGenericControl lblWidth;
    protected TextBox tbName;
    protected HtmlGenericControl lblName;
    protected Table HeaderTable;
    protected HtmlTable Table2;
    protected HtmlInputHidden hfHeader;
    protected CheckBox chbRequiredField;
    protected Literal lJavaScript;
    protected _Values Values1;
    protected Events Events1;
    protected Help Help1;
    protected _Button_Control Button1;
    protected Filter Filter1;
    protected Button btGoType;
    protected DropDownList ddlNewType;
    protected HtmlGenericControl lblNewType;
    protected HtmlTable Table3;
    protected HtmlTable Table1;
    protected Literal lTitle;
    protected Label lblWait;
    protected Button btDelete;
    protected Button btSave;
    protected HtmlTable ToolbarTable;
    protected Label lblMessage;
    protected CheckBox chbSystemControl;
    protected Label lblIdentifier;
    protected HtmlGenericControl lblIdentifier2;
    protected TextBox tbIdentifier;
    protected Button btIdentifier;
    protected HtmlGenericControl lblFullIdentifier;
    protected TextBox tbIdentifier2;
    protected Label lblOther;
    protected HtmlGenericControl lblMaxLength;
    protected TextBox tbMaxLength;
    protected Label lblLetters;
    protected RequiredFieldValidator rfvMaxLength;
    protected RangeValidator rvMaxLength;
    protected Literal lMaxLength;
    protected HtmlInputHidden hf;
    protected CheckBox chbIndex;
    protected HtmlGenericControl lblOptions1;
    protected HtmlGenericControl lblOptions2;
    protected Label lblIndex;
    protected TextBox tbIndex;
    protected Literal lIndex;
    protected Literal vsjs;
    protected ValidationSummary vs;
    protected HtmlImage imp;
    protected TextBox tbName2;
    protected Literal lName;
    protected TextBox tbWidth2;
    protected CheckBox chbSnapToPrevious;
    protected HtmlAnchor ap;
    protected CheckBox chbAllowChanges;
    protected _Rights Rights1;

    /// <summary>
    /// View state goes through Web.ViewState.Decompress and Compress, so the pair must stay
    /// together for postbacks to restore state.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium() { return Web.ViewState.Decompress(Page); }
    protected override void SavePageStateToPersistenceMedium(object viewState) { Web.ViewState.Compress(Page, viewState); }
    /// <summary>
    /// Set in OnInit, before Load and the click handlers use it.
    /// </summary>
    private User user = null;

    private void InitializeComponent() {
      btSave.Click += new EventHandler(btSave_Click);
      btDelete.Click += new EventHandler(btDelete_Click);
      btIdentifier.Click += new EventHandler(btIdentifier_Click);
      btGoType.Click += new EventHandler(btGoType_Click);
      Load += new EventHandler(Page_Load);
    }

    private void Page_Load(object sender, EventArgs e) {
      // Non-administrators get Client.Close; the rest of the method is not guarded by this check.
      if (!user.AdministratorRights) Client.Close(Response);
      if (!Page.IsPostBack) {
        var conn = new DbConnection(Conn.ConnectionString);
        conn.Open();
        // fi supplies the form's DbName for the full identifier and its ID for the query-builder
        // lists.
        var fi = new FormInfo(QS.Form, conn);

        tbWidth2.ToolTip = user.Dictionary[716];
        chbRequiredField.Text = user.Dictionary[790];
        chbAllowChanges.Text = user.Dictionary[598];

        // FillSnap prepares the snap checkbox and both width boxes for the "ListBox" type.
        ColumnInfo.FillSnap("ListBox", chbSnapToPrevious, tbWidth, tbWidth2, user);
        
        btSave.Text = user.Dictionary[819];
        Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250];
        Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

        var ci = new C.Columns.ListBox(QS.ID, user.Dictionary, conn);
        // Only existing non-system columns get an active delete button; that call also receives
        // hf, whose value btDelete_Click reads to choose between normal and error-ignoring
        // execution.
        if (ci.ID != 0 && !ci.System) Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);
        
        tbName.Text = ci.Name;
        tbName2.Text = ci.Name2;
        tbWidth.Text = ci.Width;
        tbWidth2.Text = ci.Width2;
        tbMaxLength.Text = ci.MaxLength.ToString();

        // Runs after tbMaxLength is filled, with the form, the column's DbName and current
        // MaxLength, so it can adjust the box, its literal and its range validator.
        ColumnInfo.FillMaxLength(tbMaxLength, lMaxLength, rvMaxLength, fi, ci.DbName, "ListBox", null, ci.MaxLength, user, conn);
        
        tbRows.Text = ci.Rows.ToString();
        chbRequiredField.Checked = ci.RequiredField;
        chbAllowChanges.Checked = ci.AllowChanges;
        chbSnapToPrevious.Checked = ci.SnapToPrevious;

        // Values1 holds two query builders: QueryBuilder1 carries ValuesQuery and QueryBuilder
        // carries Query; Save reads them back in the same pairing.
        Values1.ValuesType = ci.ValuesType;
        Values1.Values = ci.Values;
        Values1.QueryBuilder1.Query = ci.ValuesQuery;
        Values1.DefaultType = ci.DefaultType;
        Values1.Default = ci.Default;
        Values1.QueryBuilder.Query = ci.Query;
        Values1.UseEver = ci.UseEver;

        Events1.OnBlur = ci.OnBlur;
        Events1.OnChange = ci.OnChange;
        Events1.OnClick = ci.OnClick;
        Events1.OnFocus = ci.OnFocus;

        Help1.Type = ci.HelpType;
        Help1.Text = ci.HelpText;
        Help1.QueryBuilder.Query = ci.HelpQuery;

        // FillControl runs before Title, OnClick and Width are set, so the stored values are
        // applied after the control is filled.
        Button1.FillControl(QS.Form, ci.ID, conn);
        Button1.Title = ci.ButtonTitle;
        Button1.OnClick = ci.ButtonOnClick;
        Button1.Width = ci.ButtonWidth;

        Filter1.Show = ci.ShowFilter;
        Filter1.QueryBuilder.Query = ci.FilterQuery;
        Filter1.MultipleAssignment = ci.MultipleAssignment;
        Filter1.RecordsPerPage = ci.FilterRpp;

        // A new column starts with the form's rights, while an existing one keeps its own.
        Rights1.Selected = ci.ID == 0 ? FormInfo.LoadRights(QS.Form, conn) : ci.Rights;
        Rights1.VisibleValue = ci.Visible;

        // Identifiers are shown wrapped in '#', and the full one is prefixed with the form's name;
        // a column "Price" in form "Orders" gives "#Price#" and "#Orders#.#Price#". Save strips
        // every '#' to get NewDbName.
        tbIdentifier.Text = "#" + ci.DbName + "#";
        tbIdentifier2.Text = "#" + fi.DbName + "#." + tbIdentifier.Text;
        chbIndex.Checked = ci.Index;
        tbIndex.Text = ci.IndexColumns;
                
        // Each query builder is filled with a type key ("ListBox", "HelpQuery", "FilterQuery") and
        // the form id.
        Values1.QueryBuilder1.FillControl_Form("ListBox", fi.ID, conn);
        Values1.QueryBuilder.FillControl_Form("ListBox", fi.ID, conn);
        Events1.Fill("ListBox", conn);
        Help1.QueryBuilder.FillControl_Form("HelpQuery", fi.ID, conn);
        Filter1.QueryBuilder.FillControl_Form("FilterQuery", fi.ID, conn);

        Rights1.FillControl("ListBox", conn);

        ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, conn); 
        // The second overload uses the column's id and System flag to set up the type-change
        // label, drop-down and button in the toolbar.
        ColumnInfo.FillAdministration(ci.ID, ci.System, "ListBox", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
        
        conn.Close();
        conn.Dispose();

        // The assignment inside the condition shows the picker link only for an existing column;
        // its onclick opens Picker_Config with the id and returns false, so the anchor itself does
        // not navigate. For a new column chbSystemControl gets the "chb" class instead.
        if (ap.Visible = ci.ID != 0) ap.Attributes["onclick"] = Client.Open("../Picker_Config.aspx?id=" + ci.ID, Client.OpenParameter_Scrollbars) + " return false;";
        else chbSystemControl.CssClass = "chb";

      }
      lTitle.Text = C.ViewFields.Title.Html("ListBox", user);
      C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
      C.Controls.Fill(rfvName, user.Dictionary[602]);
      // FillName links tbName, tbName2 and lName, and also receives the two width boxes.
      ColumnInfo.FillName(user, tbName, tbName2, lName, new Control[] { tbWidth2, tbWidth });

      C.Controls.Fill(lblWidth, Html.RequiredField(user.Dictionary[1056]), tbWidth);
      C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
      C.Controls.Fill(rvWidth, user.Dictionary[1056]);

      C.Controls.Fill(lblMaxLength, Html.RequiredField(user.Dictionary[559]), tbMaxLength);
      C.Controls.Fill(rfvMaxLength, user.Dictionary[559]);
      C.Controls.Fill(rvMaxLength, user.Dictionary[559]);
      lblLetters.Text = user.Dictionary[525];

      C.Controls.Fill(lblRows, Html.RequiredField(user.Dictionary[811]), tbRows);
      C.Controls.Fill(rfvRows, user.Dictionary[811]);
      C.Controls.Fill(rvRows, user.Dictionary[811]);

      C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
      C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
      
      // The assignment sets lblIdentifier.Text and passes that same dictionary text as the label
      // for tbIdentifier.
      C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
      C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
      
      lblIndex.Text = user.Dictionary[449];
      // The index checkbox caption is a dictionary format string filled with the translated column
      // name.
      chbIndex.Text = string.Format(user.Dictionary[451], user.Translate(tbName.Text)); 
      lIndex.Text = user.Dictionary[452];
      lblOther.Text = user.Dictionary[711];

      Validation.Setup(vs, user);

      var sb = new StringBuilder();
      Client.JavaScript1(sb);
      Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbName));
      
      // lo() shows tbWidth2 only while the snap checkbox is checked, then appends the lo scripts
      // of Values1, Help1 and Filter1 and resizes Table1.
      sb.Append("function lo() { docready = true; ");
      sb.Append(Client.ID(tbWidth2)); 
      sb.Append(".style.display = jsDisplay(");
      sb.Append(Client.ID(chbSnapToPrevious));
      sb.Append(".checked); ");
      sb.Append(Values1.lo());
      sb.Append(Help1.lo());
      sb.Append(Filter1.lo("false"));
      sb.Append(Client.Resize(Table1, false));
      sb.Append(" } ");

      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();

      // Sets the same display on the server, so the first render matches what lo() will apply.
      C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);

      DomLib.Setup(Page);
    }

    protected override void OnInit(EventArgs e) {
      InitializeComponent();
      base.OnInit(e);
      user = C.User.Current;

      // For a new column (QS.ID 0) the last tab, Table3, is hidden.
      if (QS.ID == 0) Table3.Visible = false;
      
      // Eight dictionary titles pair by position with eight tables, so adding a tab means adding
      // to both arrays at the same index.
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[1029], user.Dictionary[322], 
        user.Dictionary[116], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Values1.Table, Events1.Table, Button1.Table, Help1.Table, Filter1.Table, Rights1.Table, Table3 }, (HtmlTable)null);
    }

    /// <summary>
    /// Save errors are shown in lblMessage and the method returns, so the window stays open;
    /// otherwise it closes, including when saving is not allowed.
    /// </summary>
    private void btSave_Click(object sender, EventArgs e) {
      if (!Validation.Validate(Page, vs, vsjs)) return;
      if (user.AdministratorRights && !Sys.Demo) {
        try {
          Save();          
          Client.RefreshOpener(Response, "main");
        }
        catch (Exception ex) { Client.Error(Page, ex.Message, lblMessage); return; }
      }
      Client.Close(Response);
    }

    /// <summary>
    /// Edits are saved first, then ColumnInfo.Convert changes the column with QS.ID to the type
    /// picked in ddlNewType; any error keeps the window open with the message.
    /// </summary>
    private void btGoType_Click(object sender, EventArgs e) {
      if (!Validation.Validate(Page, vs, vsjs)) return;
      if (user.AdministratorRights && !Sys.Demo) {
        try {
          Save();
          ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);
          Client.RefreshOpener(Response, "main");
        }
        catch (Exception ex) { Client.Error(Page, ex.Message, lblMessage); return; }
      }
      Client.Close(Response);
    }

    /// <summary>
    /// Returns the stored id, or QS.ID unchanged for non-administrators or in demo mode.
    /// </summary>
    private int Save() {
      var id = QS.ID;
      if (!user.AdministratorRights || Sys.Demo) return id;
      var conn = new DbConnection(Conn.ConnectionString);
      conn.Open();
      
      var ci = new C.Columns.ListBox(id, user.Dictionary, conn);
      if (id == 0) ci.Form = QS.Form;
      ci.Name = tbName.Text;
      ci.Name2 = tbName2.Text;
      ci.Width = tbWidth.Text;
      ci.Width2 = tbWidth2.Text;
      ci.MaxLength = Parser.ToInt32(tbMaxLength.Text);
      ci.Rows = Parser.ToInt32(tbRows.Text);
      ci.RequiredField = chbRequiredField.Checked;
      ci.AllowChanges = chbAllowChanges.Checked;
      ci.SnapToPrevious = chbSnapToPrevious.Checked;
      ci.ValuesType = Values1.ValuesType;
      ci.Values = Values1.Values;
      ci.ValuesQuery = Values1.QueryBuilder1.Query;
      ci.DefaultType = Values1.DefaultType;
      ci.Default = Values1.Default;
      ci.Query = Values1.QueryBuilder.Query;
      ci.UseEver = Values1.UseEver;
      ci.OnBlur = Events1.OnBlur;
      ci.OnChange = Events1.OnChange;
      ci.OnClick = Events1.OnClick;
      ci.OnFocus = Events1.OnFocus;
      ci.HelpType = Help1.Type;
      ci.HelpText = Help1.Text;
      ci.HelpQuery = Help1.QueryBuilder.Query;
      ci.ButtonTitle = Button1.Title;
      ci.ButtonOnClick = Button1.OnClick;
      ci.ButtonWidth = Button1.Width;
      ci.ShowFilter = Filter1.Show;
      ci.FilterQuery = Filter1.QueryBuilder.Query;
      ci.MultipleAssignment = Filter1.MultipleAssignment;
      ci.FilterRpp = Filter1.RecordsPerPage;
      ci.SystemName = chbSystemControl.Checked;
      // Removes every '#', so "#Price#" becomes "Price".
      ci.NewDbName = tbIdentifier.Text.Replace("#", "");
      ci.Index = chbIndex.Checked;
      ci.IndexColumns = tbIndex.Text;

      // The old rights are kept so that, after the save, a changed rights set can be detected.
      var originalRights = ci.Rights;
      ci.Rights = Rights1.Selected;
      ci.Visible = Rights1.VisibleValue;

      var cmd = new DbCommand(conn);
      cmd.Transaction = conn.BeginTransaction();
      try { 
        id = ci.Save(user.Language, cmd);
        cmd.Transaction.Commit();

        // Caches are cleared only after commit; on failure the transaction is rolled back and
        // ThrowException reports the error.
        ColumnInfo.ClearCache(true, conn);
        C.QueryBuilder.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);
      }
      catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, conn); }
      cmd.Dispose();

      // QS.ID, not id, tells whether the column was new, because id now holds the returned id.
      // Existing columns rebuild rights only when Rights.Ids differs between the old and new
      // rights.
      if (QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, conn);
      else if (Rights.Ids(originalRights) != Rights.Ids(ci.Rights)) new ColumnInfo2().RebuildRights();
      
      conn.Close();
      conn.Dispose();
      return id;
    }

    private void btDelete_Click(object sender, EventArgs e) {
      if (user.AdministratorRights && !Sys.Demo) {
        try {
          var conn = new DbConnection(Conn.ConnectionString);
          conn.Open();

          var save = new MultipleDataSaver();
          // Delete only queues the statements; one of the two Execute branches below runs them.
          ColumnInfo.Delete(QS.ID, null, save, false, true, user, conn);

          // When hf parses as true, the queued statements run with errors ignored, and any
          // ErrorLog is written to the "System" log.
          if (Parser.ToBool(hf.Value)) {
            save.Execute_IgnoreErrors(conn);
            if (save.ErrorLog != null) Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + save.ErrorLog);
          }
          else {
            // Otherwise a failing statement writes ErrorLog to the log and rethrows, so the outer
            // catch shows the message and leaves the window open.
            try { save.Execute(conn); }
            catch (Exception ex) { 
              Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + save.ErrorLog);
              throw ex;
            }
          }

          // Assignments is cleared here in addition to the caches that Save clears.
          ColumnInfo.ClearCache(true, conn);
          Assignments.ClearCache(true, conn);
          C.QueryBuilder.ClearCache(true, conn);
          C.Script.ClearCache(true, conn);
          
          conn.Close();
          conn.Dispose();
          
          Client.RefreshOpener(Response, "main");
        }
        catch (Exception ex) { Client.Error(Page, ex.Message, lblMessage); return; }
      }
      Client.Close(Response);
    }

    /// <summary>
    /// Hands the system-control checkbox and both identifier boxes to ColumnInfo.CorrectName.
    /// </summary>
    private void btIdentifier_Click(object sender, EventArgs e) {
      ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
    }
  }
}
