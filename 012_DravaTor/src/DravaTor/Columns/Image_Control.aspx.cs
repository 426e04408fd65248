/*
 * An ASP.NET administration page for editing, saving and deleting an image column that belongs to
 * a form. OnInit fetches the current user and sets up the tabbed header sections before Page_Load
 * runs. On the first request, Page_Load loads the form and the column by the ids in C.QS and fills
 * the controls. On every request it sets localized captions and builds a client script that shows
 * each view's max width and height rows only when that view's second radio option is chosen. Save
 * packs the three radio values and six size fields into the column's Default string, which
 * Page_Load unpacks, and writes the column inside a transaction. The button handlers validate,
 * then save or delete, refresh the opener and close the window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using DravaTor.C.Columns;
using Button = System.Web.UI.WebControls.Button;
using CheckBox = System.Web.UI.WebControls.CheckBox;
using TextBox = System.Web.UI.WebControls.TextBox;
using DravaTor.C;

namespace DravaTor.Columns
{
	public class Image_Control : Page
	{
		protected RequiredFieldValidator rfvName;
		protected HtmlTable Table1;
		protected TextBox tbName;
		protected HtmlGenericControl lblName;
		protected Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected HtmlTable Table2;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected Literal lJavaScript;
		protected Help Help1;
		protected HtmlGenericControl lblInForm;
		protected HtmlGenericControl lblInDataGrid;
		protected HtmlGenericControl lblInDetails;
		protected RadioButtonList rblDefault1;
		protected RadioButtonList rblDefault2;
		protected Literal lTitle;
		protected Label lblWait;
		protected Button btDelete;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected CheckBox chbSystemControl;
		protected TextBox tbIdentifier2;
		protected HtmlGenericControl lblFullIdentifier;
		protected Button btIdentifier;
		protected TextBox tbIdentifier;
		protected HtmlGenericControl lblIdentifier2;
		protected Label lblIdentifier;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected CheckBox chbIndex;
		protected Label lblIndex;
		protected TextBox tbIndex;
		protected Literal lIndex;
		protected _Rights Rights1;
		protected HtmlGenericControl lblOptions2;
		protected HtmlGenericControl lblOptions1;
		protected CheckBox chbHideEdit;
		protected CheckBox chbHideDelete;
		protected HtmlTable Table4;
		protected HtmlTable Table3;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected HtmlImage imp;
		protected Literal lName;
		protected TextBox tbName2;
		protected HtmlGenericControl lblMaxWidth1;
		protected TextBox tbMaxWidth1;
		protected RangeValidator rvMaxWidth1;
		protected HtmlGenericControl lblMaxHeight1;
		protected TextBox tbMaxHeight1;
		protected RangeValidator rvMaxHeight1;
		protected HtmlGenericControl lblMaxWidth2;
		protected TextBox tbMaxWidth2;
		protected RangeValidator rvMaxWidth2;
		protected HtmlGenericControl lblMaxHeight2;
		protected TextBox tbMaxHeight2;
		protected RangeValidator rvMaxHeight2;
		protected HtmlGenericControl lblMaxWidth3;
		protected TextBox tbMaxWidth3;
		protected RangeValidator rvMaxWidth3;
		protected HtmlGenericControl lblMaxHeight3;
		protected TextBox tbMaxHeight3;
		protected RangeValidator rvMaxHeight3;
		protected HtmlTable Table5;
		protected HtmlTable Table6;
		protected RadioButtonList rblDefault3;
		protected HtmlAnchor ap;
		protected Label lblMessage;
		protected CheckBox chbHideNew;
    protected Filter Filter1;

    /// <summary>
    /// The load and save overrides route page view state through Web.ViewState; load must read
    /// exactly the format save writes, so change them together.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium()
    { return Web.ViewState.Decompress(this.Page); }
    protected override void SavePageStateToPersistenceMedium(object viewState)
    { Web.ViewState.Compress(this.Page, viewState); }

    /// <summary>
    /// Set in OnInit from C.User.Current; Page_Load and all button handlers read it, so OnInit must
    /// run before any of them.
    /// </summary>
    private C.User user;
    private void Page_Load(object sender, System.EventArgs e)
    {
      // Users without administrator rights get the window closed.
      if (!user.AdministratorRights) C.Client.Close(this.Response);
      
      // Controls are filled only on the first request; on postback they keep the posted and
      // view-state values, and refilling here would overwrite the user's edits.
      if (!this.Page.IsPostBack)
      {
        DbConnection con = new DbConnection(C.Conn.ConnectionString);
        con.Open();

        
        C.FormInfo form = new DravaTor.C.FormInfo(C.QS.Form, con);
        // radio button items
        rblDefault1.Items.Add(new ListItem(user.Dictionary[896], "0"));
        rblDefault1.Items.Add(new ListItem(user.Dictionary[892], "1"));
        rblDefault1.Items[0].Selected = true;
        rblDefault2.Items.Add(new ListItem(user.Dictionary[896], "0"));
        rblDefault2.Items.Add(new ListItem(user.Dictionary[892], "1"));
        rblDefault2.Items[0].Selected = true;
        rblDefault3.Items.Add(new ListItem(user.Dictionary[896], "0"));
        rblDefault3.Items.Add(new ListItem(user.Dictionary[892], "1"));
        rblDefault3.Items[0].Selected = true;
        // hide new, delete, edit
        chbHideNew.Text = string.Format(user.Dictionary[412], user.Join("", user.Dictionary[617], "..."));
        chbHideDelete.Text = string.Format(user.Dictionary[412], user.Join("", user.Dictionary[778], "..."));
        chbHideEdit.Text = string.Format(user.Dictionary[412], user.Join("", user.Dictionary[576], "..."));
        // buttons
        btSave.Text = user.Dictionary[819];
        C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250];
        C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
        
        // varijable
        C.Columns.Image column = new DravaTor.C.Columns.Image(C.QS.ID, con);
        // Delete is enabled only for a saved column (ID not 0) that is not a system column; hf is
        // passed along, and btDelete_Click later reads its value as a bool.
        if (column.ID != 0 && !column.System) C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);
        tbName.Text = column.Name;
        tbName2.Text = column.Name2;
        chbHideNew.Checked = column.HideNew;
        chbHideDelete.Checked = column.HideDelete;
        chbHideEdit.Checked = column.HideEdit;
        // The first three characters of Default are the radio values for form, data grid and
        // details, e.g. "101;200;150;;;80;60". Substring throws on a shorter Default, such as an
        // empty one for a new column; the empty catch then leaves the remaining lists at the
        // preselected "0".
        try
        {
          C.Controls.rbl_SelectValue(rblDefault1, column.Default.Substring(0, 1));
          C.Controls.rbl_SelectValue(rblDefault2, column.Default.Substring(1, 1));
          C.Controls.rbl_SelectValue(rblDefault3, column.Default.Substring(2, 1));
        }
        catch { }

        // Splitting on ';' leaves the three flags at index 0 and the width/height pairs at 1–6. In
        // the example above, st[1]="200" and st[2]="150" fill the first pair, st[3] and st[4] are
        // empty, and st[5]="80" and st[6]="60" fill the third pair.
        string[] st = column.Default.Split(';');
		tbMaxWidth1.Text = Parser.ToString(st, 1);
		tbMaxHeight1.Text = Parser.ToString(st, 2);
		tbMaxWidth2.Text = Parser.ToString(st, 3);
		tbMaxHeight2.Text = Parser.ToString(st, 4);
		tbMaxWidth3.Text = Parser.ToString(st, 5);
		tbMaxHeight3.Text = Parser.ToString(st, 6);

        Help1.Type = column.HelpType;
        Help1.Text = column.HelpText;
        Help1.QueryBuilder.Query = column.HelpQuery;
        Filter1.Show = column.ShowFilter;
        // A new column starts with the form's rights as its selection; an existing column shows
        // its own.
        Rights1.Selected = column.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, con) : column.Rights;
        Rights1.VisibleValue = column.Visible;
        // Identifiers are displayed wrapped in '#', and the full one reads "#formDb#.#columnDb#";
        // Save strips every '#' from tbIdentifier before storing it as NewDbName.
        tbIdentifier.Text = "#" + column.DbName + "#";
        tbIdentifier2.Text = "#" + form.DbName + "#." + tbIdentifier.Text;


        chbIndex.Checked = column.Index;
        tbIndex.Text = column.IndexColumns;

        Help1.QueryBuilder.FillControl_Form("HelpQuery", form.ID, con);
        Rights1.FillControl("Image", con);
        C.ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, con);
        con.Close(); con.Dispose();

        // html i javascript
        if (ap.Visible = column.ID != 0)
        {
          ap.Attributes["onclick"] = C.Client.Open("../Picker_Config.aspx?id=" + column.ID, C.Client.OpenParameter_Scrollbars) + " return false;";
        }
        else
        {
          chbSystemControl.CssClass = "chb";
        }
      }

      
      // From here on, the code runs on first loads and postbacks alike, so captions, validator
      // texts and the script are rebuilt each time.
      lTitle.Text = C.ViewFields.Title.Html("Image", user);
      C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
      C.Controls.Fill(rfvName, user.Dictionary[602]);
	  C.ColumnInfo.FillName(user, tbName, tbName2, lName, chbHideNew);
      
	  C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
	  C.Controls.Fill(lblOptions2, user.Dictionary[705], null);

	  C.Controls.Fill(lblInForm, user.Dictionary[455], rblDefault1);
	  C.Controls.Fill(lblInDataGrid, user.Dictionary[488], rblDefault2);
	  C.Controls.Fill(lblInDetails, user.Dictionary[453], rblDefault3);

	  C.Controls.Fill(lblMaxWidth1, user.Dictionary[560], tbMaxWidth1);
	  C.Controls.Fill(lblMaxWidth2, user.Dictionary[560], tbMaxWidth2);
	  C.Controls.Fill(lblMaxWidth3, user.Dictionary[560], tbMaxWidth3);

	  // Each range validator message joins a section caption with the width or height caption,
	  // giving "section - width" for the three sections.
	  C.Controls.Fill(rvMaxWidth1, user.Join(" - ", user.Dictionary[303], user.Dictionary[560]));
	  C.Controls.Fill(rvMaxWidth2, user.Join(" - ", user.Dictionary[1038], user.Dictionary[560]));
	  C.Controls.Fill(rvMaxWidth3, user.Join(" - ", user.Dictionary[283], user.Dictionary[560]));
	  C.Controls.Fill(rvMaxHeight1, user.Join(" - ", user.Dictionary[303], user.Dictionary[558]));
	  C.Controls.Fill(rvMaxHeight2, user.Join(" - ", user.Dictionary[1038], user.Dictionary[558]));
	  C.Controls.Fill(rvMaxHeight3, user.Join(" - ", user.Dictionary[283], user.Dictionary[558]));

	  C.Controls.Fill(lblMaxHeight1, user.Dictionary[558], tbMaxHeight1);
	  C.Controls.Fill(lblMaxHeight2, user.Dictionary[558], tbMaxHeight2);
	  C.Controls.Fill(lblMaxHeight3, user.Dictionary[558], tbMaxHeight3);

	  // The inner assignment sets lblIdentifier and passes the same caption on to lblIdentifier2.
	  C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
      C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);

      lblIndex.Text = user.Dictionary[449];
      chbIndex.Text = string.Format(user.Dictionary[451], user.Translate(tbName.Text));
      lIndex.Text = user.Dictionary[452];
	  C.Validation.Setup(vs, user);

      // js
      StringBuilder sb = new StringBuilder();
      Client.JavaScript1(sb);
      C.Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbName));

	  // Builds the client function lo(), which sets docready and sets the display of rows 1–3 of
	  // Table3, Table4 and Table5 from whether the second item of the matching radio list is
	  // checked. The rbl_Checked result is inserted as the jsDisplay argument; Help1.lo() and the
	  // resize script are appended inside lo() before its closing brace.
	  sb.Append("function lo() { docready = true; var t3 = " + C.Client.ID(Table3) + "; t3.rows[1].style.display = t3.rows[2].style.display = t3.rows[3].style.display = jsDisplay(");
	  sb.Append(C.Controls.rbl_Checked(rblDefault1, 1) + "); var t4 = " + C.Client.ID(Table4) + "; t4.rows[1].style.display = t4.rows[2].style.display = t4.rows[3].style.display = jsDisplay(");
	  sb.Append(C.Controls.rbl_Checked(rblDefault2, 1) + "); var t5 = " + C.Client.ID(Table5) + "; t5.rows[1].style.display = t5.rows[2].style.display = t5.rows[3].style.display = jsDisplay(" + C.Controls.rbl_Checked(rblDefault3, 1) + "); ");
      sb.Append(Help1.lo());
      sb.Append(C.Client.Resize(Table1, false));
      sb.Append(" } ");
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();
      // Server-side mirror of lo(): SelectedIndex 1 (value "1") shows rows 1–3 of each section
      // table, so the first rendering already matches what the script will set.
      C.Controls.SetDisplay(Table3.Rows[1].Style, rblDefault1.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table3.Rows[2].Style, rblDefault1.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table3.Rows[3].Style, rblDefault1.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table4.Rows[1].Style, rblDefault2.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table4.Rows[2].Style, rblDefault2.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table4.Rows[3].Style, rblDefault2.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table5.Rows[1].Style, rblDefault3.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table5.Rows[2].Style, rblDefault3.SelectedIndex == 1);
	  C.Controls.SetDisplay(Table5.Rows[3].Style, rblDefault3.SelectedIndex == 1);
      DomLib.Setup(this.Page);
    }

    #region Web Form Designer generated code
    /// <summary>
    /// InitializeComponent wires the events before base.OnInit runs. The user is read here so that
    /// Page_Load can use it. The last tab (Table6) is hidden while a new column (ID 0) is being
    /// created.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
      user = C.User.Current;
      if (C.QS.ID == 0) Table6.Visible = false;
      

      // The eight captions and eight tables are paired by position, so both arrays must keep the
      // same length and order.
      DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[303], user.Dictionary[1042], user.Dictionary[283], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4, Table5, Help1.Table, Filter1.Table, Rights1.Table, Table6 }, null);


    }
    
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {    
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
      this.Load += new System.EventHandler(this.Page_Load);

    }
    #endregion

    /// <summary>
    /// Returns the saved column's id. Without administrator rights, or in demo mode, it writes
    /// nothing and returns the query-string id unchanged. A new column (id 0) is attached to the
    /// form from C.QS.
    /// </summary>
    private int Save()
    {
      int id = C.QS.ID;
      if (!user.AdministratorRights || C.Sys.Demo) return id;
      DbConnection con = new DbConnection(C.Conn.ConnectionString);
      con.Open();
      C.Columns.Image column = new DravaTor.C.Columns.Image(id, con);
      if (id == 0) column.Form = C.QS.Form;

      column.Name = tbName.Text;
      column.Name2 = tbName2.Text;
      column.HideNew = chbHideNew.Checked;
      column.HideDelete = chbHideDelete.Checked;
      column.HideEdit = chbHideEdit.Checked;
      column.Index = chbIndex.Checked;
      column.IndexColumns = tbIndex.Text;
      // Rebuilds the layout that Page_Load parses: radios 1, 0, 1 with sizes 200, 150, empty,
      // empty, 80, 60 give "101;200;150;;;80;60".
      column.Default = rblDefault1.SelectedValue + rblDefault2.SelectedValue + rblDefault3.SelectedValue + ';' + tbMaxWidth1.Text + ';' + tbMaxHeight1.Text + 
		  ';' + tbMaxWidth2.Text + ';' + tbMaxHeight2.Text + ';' + tbMaxWidth3.Text + ';' + tbMaxHeight3.Text;
      column.SystemName = chbSystemControl.Checked;
      column.NewDbName = tbIdentifier.Text.Replace("#", "");
      column.HelpType = Help1.Type;
      column.HelpText = Help1.Text;
      column.HelpQuery = Help1.QueryBuilder.Query;
      column.ShowFilter = Filter1.Show;
      // The previous rights are kept before being overwritten, so the check after saving can tell
      // whether they changed.
      ArrayList oldRights = column.Rights;
      column.Rights = Rights1.Selected;
      column.Visible = Rights1.VisibleValue;

      DbCommand cmd = new DbCommand(con);
      // The column save runs in a transaction, and the caches are cleared only after a successful
      // commit; on failure the transaction is rolled back before cmd.ThrowException is called.
      cmd.Transaction = con.BeginTransaction();
      try
      {
        id = column.Save(user.Language, cmd);
        cmd.Transaction.Commit();
        C.ColumnInfo.ClearCache(true, con);
        C.QueryBuilder.ClearCache(true, con);
        C.Script.ClearCache(true, con);
      }
      catch (Exception exc) { cmd.Transaction.Rollback(); cmd.ThrowException(exc, con); }
      cmd.Dispose();

      // A new column is passed, with its new id, to C.DragDrop.SaveNewColumn; an existing column
      // triggers a rights rebuild only when the id list of its rights differs from the previous
      // one.
      if (C.QS.ID == 0)
      {
        C.DragDrop.SaveNewColumn(id, user, con);
      }
      else if (C.Rights.Ids(oldRights) != C.Rights.Ids(column.Rights))
      {
        C.ColumnInfo2 form = new DravaTor.C.ColumnInfo2();
        form.RebuildRights();
      }

      con.Close(); con.Dispose();
      return id;
    }

    /// <summary>
    /// Validation failure leaves the window open with the summary. On success, only administrators
    /// outside demo mode save and refresh the opener, but the window closes either way.
    /// </summary>
    private void btSave_Click(object sender, System.EventArgs e)
    {
      if (C.Validation.Validate(this.Page, vs, vsjs))
      {
        if (user.AdministratorRights && !C.Sys.Demo)
        {
          this.Save();
          C.Client.RefreshOpener(this.Response, "main");
        }
        C.Client.Close(this.Response);
      }
    }
    /// <summary>
    /// C.ColumnInfo.Delete queues its work into the MultipleDataSaver. A true hf value runs it
    /// ignoring errors and logs any error text; otherwise any error is logged and rethrown. A
    /// thrown error is shown in lblMessage, and the early return keeps the window open; success
    /// clears the caches, including Assignments, which Save does not clear.
    /// </summary>
    private void btDelete_Click(object sender, System.EventArgs e)
    {
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        try
        {
          DbConnection con = new DbConnection(C.Conn.ConnectionString);
          con.Open();
          MultipleDataSaver data = new MultipleDataSaver();
          C.ColumnInfo.Delete(C.QS.ID, null, data, false, true, user, con);
          if (Parser.ToBool(hf.Value)) { data.Execute_IgnoreErrors(con); if (data.ErrorLog != null) C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + data.ErrorLog); }
          else { try { data.Execute(con); } catch (Exception exc) { C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + data.ErrorLog); throw exc; } }
          // clear caches
          C.ColumnInfo.ClearCache(true, con);
          C.Assignments.ClearCache(true, con);
          C.QueryBuilder.ClearCache(true, con);
          C.Script.ClearCache(true, con);
          con.Close(); con.Dispose();
          C.Client.RefreshOpener(this.Response, "main");
        }
        catch (Exception exc)
        {
          C.Client.Error(this.Page, exc.Message, lblMessage);
          return;
        }
      }
      C.Client.Close(this.Response);
    }
    /// <summary>
    /// Passes the system-control checkbox and both identifier boxes to C.ColumnInfo.CorrectName.
    /// </summary>
    private void btIdentifier_Click(object sender, System.EventArgs e)
    {
      C.ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
    }
  }
}
