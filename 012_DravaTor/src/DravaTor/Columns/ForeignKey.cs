/*
 * Administration page for editing one foreign-key column of a form. On first load it reads the
 * column record named by QS.ID and fills the text boxes, check boxes and embedded controls (two
 * query builders, events, help, button, rights) from it. On every load it sets the captions and
 * builds the client script that shows or hides dependent rows. Save copies every control back onto
 * the record and, in one transaction, saves it and rewrites the sdefaultcolumns rows for the
 * values query from the GridColumns selection, then clears caches. The save, change-type and
 * delete handlers act only for administrators outside demo mode, and pressing the values query
 * builder's button reloads the selectable grid columns.
 */
#region

using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Collections;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Columns;
using Button = System.Web.UI.WebControls.Button;
using CheckBox = System.Web.UI.WebControls.CheckBox;
using TextBox = System.Web.UI.WebControls.TextBox;

#endregion

namespace DravaTor.Columns
{
  /// <summary>
  /// Summary description for ForeignKey.
  /// </summary>
  public class ForeignKey : Page
  {
    protected TextBox tbName;
    protected HtmlGenericControl lblName;
    protected RequiredFieldValidator rfvName;
    protected HtmlGenericControl lblWidth;
    protected TextBox tbWidth;
    protected RequiredFieldValidator rfvWidth;
    protected RangeValidator rvWidth;
    protected HtmlTable Table1;
    protected HtmlTable Table2;

    protected Label lblHeaderJavaScript;
    protected Table HeaderTable;
    protected HtmlInputHidden hfHeader;
    protected Literal lJavaScript;

    protected Help Help1;
    protected _Button_Control Button1;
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
    protected HtmlInputHidden hf;

    protected HtmlTable Table4;
    protected Literal lSearch;
    protected HtmlGenericControl lblValues;
    protected HtmlGenericControl lblColumns1;
    protected HtmlTable Table3;
    protected _Rights Rights1;
    protected QueryBuilder QueryBuilder1;
    protected QueryBuilder QueryBuilder2;
    protected Label lblOther;
    protected HtmlGenericControl lblNewType;
    protected DropDownList ddlNewType;
    protected Button btGoType;

    protected CheckBox chbIndex;
    protected Label lblIndex;
    protected TextBox tbIndex;
    protected Literal lIndex;

    protected HtmlGenericControl lblOptions1;
    protected CheckBox chbRequiredField;
    protected HtmlGenericControl lblDefault;
    protected RadioButtonList rblDefault;
    protected TextBox tbDefault;
    protected CheckBox chbDefault_UseEver;
    protected HtmlGenericControl lblOptions2;
    protected HtmlGenericControl lblOptions3;

    protected Literal vsjs;
    protected ValidationSummary vs;

    protected HtmlImage imp;
    protected Literal lName;
    protected TextBox tbName2;
    protected TextBox tbWidth2;
    protected CheckBox chbSnapToPrevious;
    protected Literal lDefault;

    protected CheckBox chbHidden;
    protected CheckBox chbUpdatePID;
    protected HtmlAnchor ap;
    protected Events Events1;

    protected CheckBox chbAllowChanges;

    protected MultiListBox GridColumns;

    /// <summary>
    /// Set in OnInit before Load fires, and read by Page_Load and every handler for the rights
    /// checks and for the dictionary captions.
    /// </summary>
    User user;

    /// <summary>
    /// The Decompress and Compress pair must stay matched so that a postback can read the view
    /// state the previous render stored.
    /// </summary>
    override protected object LoadPageStateFromPersistenceMedium()
    {
      return DravaTor.Web.ViewState.Decompress(Page);
    }

    override protected void SavePageStateToPersistenceMedium(object viewState)
    {
      DravaTor.Web.ViewState.Compress(Page, viewState);
    }

    private void Page_Load(object sender, System.EventArgs e)
    {
      // A user without administrator rights is handed to Client.Close.
      if (!user.AdministratorRights)
        Client.Close(Response);

      // Controls are filled from the stored record only on the first request. On postbacks they
      // keep the posted values, which Save reads.
      if (!Page.IsPostBack)
      {
        // One connection serves every fill call below and is closed after the administration
        // controls are filled.
        DbConnection conn = new DbConnection(Conn.ConnectionString);
        conn.Open();

        FormInfo fi = new FormInfo(QS.Form, conn);

        tbWidth2.ToolTip = user.Dictionary[716];
        chbRequiredField.Text = user.Dictionary[790];
        chbHidden.Text = user.Dictionary[411];
        chbUpdatePID.Text = user.Dictionary[1011];
        chbAllowChanges.Text = user.Dictionary[598];

        ColumnInfo.FillSnap("ForeignKey", chbSnapToPrevious, tbWidth, tbWidth2, user);

        btSave.Text = user.Dictionary[819]; // Save
        Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

        btDelete.Text = user.Dictionary[250]; // Delete
        Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

        // Item order matters: index 0 is Blank and index 1 is Query, and both the script and the
        // SetDisplay calls use these indexes to choose rows 4 and 5 of Table3. Blank is
        // preselected, and rbl_SelectValue below then selects the stored type. The item values are
        // DefaultType numbers, which Save parses back.
        rblDefault.Items.Add(new ListItem(user.Dictionary[1019], ((int)DefaultType.Blank).ToString()));
        rblDefault.Items[0].Selected = true;
        rblDefault.Items.Add(new ListItem(user.Dictionary[374], ((int)DefaultType.Query).ToString()));

        chbDefault_UseEver.Text = user.Dictionary[1014];

        DravaTor.C.Columns.ForeignKey instance = new DravaTor.C.Columns.ForeignKey(QS.ID, conn);

        // Delete is armed only for a saved (ID not 0), non-system column. hf goes along with it,
        // and btDelete_Click later reads hf.Value as a flag.
        if (instance.ID != 0 && !instance.System)
          Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);

        tbName.Text = instance.Name;
        tbName2.Text = instance.Name2;
        tbWidth.Text = instance.Width;
        tbWidth2.Text = instance.Width2;

        chbRequiredField.Checked = instance.RequiredField;
        chbHidden.Checked = instance.Hidden;
        chbUpdatePID.Checked = instance.UpdatePID;
        chbAllowChanges.Checked = instance.AllowChanges;

        chbSnapToPrevious.Checked = instance.SnapToPrevious;

        QueryBuilder1.Query = instance.ValuesQuery;

        GridColumns.Width = 448;
        GridColumns.Rows = 6;

        DravaTor.C.Controls.rbl_SelectValue(rblDefault, ((int)instance.DefaultType).ToString());
        tbDefault.Text = instance.Default;

        QueryBuilder2.Query = instance.Query;

        chbDefault_UseEver.Checked = instance.UseEver;

        Events1.OnChange = instance.OnChange;

        Help1.Type = instance.HelpType;
        Help1.Text = instance.HelpText;
        Help1.QueryBuilder.Query = instance.HelpQuery;

        Button1.FillControl(QS.Form, instance.ID, conn);
        Button1.Title = instance.ButtonTitle;
        Button1.OnClick = instance.ButtonOnClick;
        Button1.Width = instance.ButtonWidth;

        // A new column (ID 0) starts from the form's rights. An existing one shows its own.
        Rights1.Selected = instance.ID == 0 ? FormInfo.LoadRights(QS.Form, conn) : instance.Rights;
        Rights1.VisibleValue = instance.Visible;

        // Identifiers are wrapped in # marks, and the full form prefixes the form's DbName. For
        // example, column "cust" on form "orders" gives "#cust#" and "#orders#.#cust#". Save
        // strips every # again.
        tbIdentifier.Text = "#" + instance.DbName + "#";
        tbIdentifier2.Text = "#" + fi.DbName + "#." + tbIdentifier.Text;

        chbIndex.Checked = instance.Index;
        tbIndex.Text = instance.IndexColumns;

        // LoadColumns builds from QueryBuilder1.Query, which was assigned from the record above.
        QueryBuilder1.FillControl_Form("ForeignKey", fi.ID, conn);
        LoadColumns(conn);

        QueryBuilder2.FillControl_Form("ComboBox", fi.ID, conn);
        Events1.Fill("ForeignKey", conn);
        Help1.QueryBuilder.FillControl_Form("HelpQuery", fi.ID, conn);
        Rights1.FillControl("ForeignKey", conn);
        ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, conn);
        ColumnInfo.FillAdministration(instance.ID, instance.System, "ForeignKey", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

        conn.Close();
        conn.Dispose();

        // The assignment inside the condition makes the picker link visible only for saved
        // columns. Its click opens Picker_Config for this id and returns false so the anchor does
        // not navigate.
        if (ap.Visible = instance.ID != 0)
          ap.Attributes["onclick"] = Client.Open("../Picker_Config.aspx?id=" + instance.ID, Client.OpenParameter_Scrollbars) + " return false;";
        else
          chbSystemControl.CssClass = "chb";
      }

      // The captions below run on every request, postbacks included.
      lTitle.Text = C.ViewFields.Title.Html("ForeignKey", user);

      DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
      DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
      ColumnInfo.FillName(user, tbName, tbName2, lName, tbWidth2, tbWidth);
      DravaTor.C.Controls.Fill(lblWidth, Html.RequiredField(user.Dictionary[1056]), tbWidth);
      DravaTor.C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
      DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);

      DravaTor.C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
      DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
      DravaTor.C.Controls.Fill(lblOptions3, user.Dictionary[705], null);

      DravaTor.C.Controls.Fill(lblValues, user.Dictionary[1029], QueryBuilder1);
      DravaTor.C.Controls.Fill(lblColumns1, user.Dictionary[283], null);
      lSearch.Text = string.Format(user.Dictionary[242], user.Dictionary[176]); // "Search in {0}:"

      DravaTor.C.Controls.Fill(lblDefault, user.Dictionary[247], rblDefault);
      lDefault.Text = user.Join("", string.Format(user.Dictionary[307], "#lastvalue#"), "...");

      // index column
      lblIndex.Text = user.Dictionary[449]; // Index
      // The index caption embeds the current name, so on a postback it shows the posted tbName
      // text.
      chbIndex.Text = string.Format(user.Dictionary[451], user.Translate(tbName.Text));
      lIndex.Text = user.Dictionary[452]; // The following columns are indexed:

      lblOther.Text = user.Dictionary[711]; // Other
      DravaTor.C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
      DravaTor.C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);

      Validation.Setup(vs, user);

      // scripts
      StringBuilder sb = new StringBuilder();

      // lo() marks the document ready and applies the same show/hide rules as the server-side
      // SetDisplay calls further down. tbWidth2 shows when snapping is checked, Table3 row 1 shows
      // when the width is 0, row 4 shows for the Blank default and row 5 for the Query default.
      Client.JavaScript1(sb);
      Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbName)); // Focus
      sb.Append("function lo() { docready = true; ");

      // do autocalculations
      sb.Append(Client.ID(tbWidth2));
      sb.Append(".style.display = jsDisplay(");
      sb.Append(Client.ID(chbSnapToPrevious));
      sb.Append(".checked); var t = ");
      sb.Append(Client.ID(Table3));
      sb.Append("; t.rows[1].style.display = jsDisplay(jsN(");
      sb.Append(Client.ID(tbWidth));
      sb.Append(".value) == 0); t.rows[4].style.display = jsDisplay(");
      sb.Append(DravaTor.C.Controls.rbl_Checked(rblDefault, 0));
      sb.Append("); t.rows[5].style.display = jsDisplay(");
      sb.Append(DravaTor.C.Controls.rbl_Checked(rblDefault, 1));
      sb.Append("); ");

      sb.Append(Help1.lo());

      sb.Append(Client.Resize(Table1, false));
      sb.Append(" } ");

      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();

      // These mirror lo()'s rules for the first render. For example, a width of "0" shows row 1
      // and "120" hides it.
      DravaTor.C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);
      DravaTor.C.Controls.SetDisplay(Table3.Rows[1].Style, Parser.ToInt32(tbWidth.Text) == 0);
      DravaTor.C.Controls.SetDisplay(Table3.Rows[4].Style, rblDefault.SelectedIndex == 0);
      DravaTor.C.Controls.SetDisplay(Table3.Rows[5].Style, rblDefault.SelectedIndex == 1);

      DomLib.Setup(Page);
    }

    /// <summary>
    /// Accepts a null connection, in which case it opens and closes its own; a passed connection is
    /// left open for the caller. It lists the columns of QueryBuilder1's query as available in
    /// GridColumns and selects the saved default columns of type 1, the same type Save writes.
    /// </summary>
    internal void LoadColumns(DbConnection conn)
    {
      bool connNULL = (conn == null);
      if (connNULL)
      {
        conn = new DbConnection(Conn.ConnectionString);
        conn.Open();
      }

      DravaTor.C.QueryBuilder qb = new DravaTor.C.QueryBuilder(QueryBuilder1.Query, user, conn);
      DataTable dt = ColumnInfo.Get(qb, false, true, user, conn);

      GridColumns.SetAvailable(dt);
      GridColumns.SelectValue(DefaultColumns.Get(qb, 1, true, user, conn));

      qb.Dispose();
      qb = null;

      dt.Dispose();
      dt = null;

      if (connNULL)
      {
        conn.Close();
        conn.Dispose();
      }
    }

    /// <summary>
    /// Handlers are wired before base.OnInit, and user is set here before Load runs.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);

      user = DravaTor.C.User.Current;

      QueryBuilder1.Button.Click += new EventHandler(Button_Click);

      // A new column (QS.ID 0) hides Table4.
      if (QS.ID == 0)
      {
        Table4.Visible = false;
      }

      // Each caption is paired with the table at the same position, seven of each, so the two
      // arrays must stay aligned.
      DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[1029], user.Dictionary[322], user.Dictionary[116], user.Dictionary[409], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Events1.Table, Button1.Table, Help1.Table, Rights1.Table, Table4 }, null);
    }

    private void InitializeComponent()
    {
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
      this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
      this.Load += new System.EventHandler(this.Page_Load);

    }

    /// <summary>
    /// For a non-administrator or in demo mode it returns QS.ID without touching the database.
    /// Otherwise it loads the record (ID 0 gives a new record attached to QS.Form), copies every
    /// control into it and returns the id from instance.Save, which is the new id for a new column.
    /// </summary>
    private int Save()
    {
      int id = QS.ID;

      if (!user.AdministratorRights || Sys.Demo)
        return id;

      DbConnection conn = new DbConnection(Conn.ConnectionString);
      conn.Open();

      DravaTor.C.Columns.ForeignKey instance = new DravaTor.C.Columns.ForeignKey(id, conn);

      if (id == 0)
        instance.Form = QS.Form;

      instance.Name = tbName.Text;
      instance.Name2 = tbName2.Text;
      instance.Width = tbWidth.Text;
      instance.Width2 = tbWidth2.Text;
      instance.RequiredField = chbRequiredField.Checked;
      instance.Hidden = chbHidden.Checked;
      instance.UpdatePID = chbUpdatePID.Checked;
      instance.AllowChanges = chbAllowChanges.Checked;
      instance.SnapToPrevious = chbSnapToPrevious.Checked;
      instance.ValuesQuery = QueryBuilder1.Query;
      instance.DefaultType = Parser.ToInt32(rblDefault.SelectedValue);
      instance.Default = tbDefault.Text;
      instance.Query = QueryBuilder2.Query;
      instance.UseEver = chbDefault_UseEver.Checked;
      instance.OnChange = Events1.OnChange;
      instance.HelpType = Help1.Type;
      instance.HelpText = Help1.Text;
      instance.HelpQuery = Help1.QueryBuilder.Query;
      instance.ButtonTitle = Button1.Title;
      instance.ButtonOnClick = Button1.OnClick;
      instance.ButtonWidth = Button1.Width;
      instance.SystemName = chbSystemControl.Checked;
      instance.NewDbName = tbIdentifier.Text.Replace("#", "");
      instance.Index = chbIndex.Checked;
      instance.IndexColumns = tbIndex.Text;

      // The old rights are kept so they can be compared after saving; rights are rebuilt only when
      // their ids differ.
      ArrayList rights = instance.Rights; // copy old
      instance.Rights = Rights1.Selected;
      instance.Visible = Rights1.VisibleValue;

      DbCommand cmd = new DbCommand(conn);
      cmd.Transaction = conn.BeginTransaction();
      try
      {
        // save main screen column
        id = instance.Save(user.Language, cmd);

        // save default columns
        cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + Parser.ToInt32(QueryBuilder1.Query);
        cmd.ExecuteNonQuery();

        ArrayList al = GridColumns.Selected;
        for (int i = 0; i < al.Count; i++)
        {
          cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + Parser.ToInt32(QueryBuilder1.Query) + ", " + (i + 1) + ", 1, " + Parser.ToInt32(al[i]) + ")";
          cmd.ExecuteNonQuery();
        }

        // Caches are cleared only after the commit. On failure the transaction is rolled back and
        // cmd.ThrowException handles the exception.
        cmd.Transaction.Commit();

        ColumnInfo.ClearCache(true, conn);
        DravaTor.C.QueryBuilder.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);
      }
      catch (Exception ex)
      {
        cmd.Transaction.Rollback();
        cmd.ThrowException(ex, conn);
      }

      cmd.Dispose();

      // A new column is registered through DragDrop.SaveNewColumn with the returned id. An
      // existing one triggers RebuildRights only if its rights changed.
      if (QS.ID == 0)
      {
        C.DragDrop.SaveNewColumn(id, user, conn);
      }
      else if (Rights.Ids(rights) != Rights.Ids(instance.Rights))
      {
        new ColumnInfo2().RebuildRights();
      }

      conn.Close();
      conn.Dispose();

      return id;
    }

    /// <summary>
    /// Validates, saves and then converts the column identified by QS.ID to the type chosen in
    /// ddlNewType. An error is shown in lblMessage and the window stays open; otherwise the window
    /// closes.
    /// </summary>
    private void btGoType_Click(object sender, System.EventArgs e)
    {
      if (!Validation.Validate(Page, vs, vsjs)) return;

      if (user.AdministratorRights && !Sys.Demo)
      {
        try
        {
          Save();

          ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);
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

    /// <summary>
    /// The window stays open with the message when saving fails. It closes after a successful save,
    /// and also when the save is skipped for non-administrators or demo mode.
    /// </summary>
    private void btSave_Click(object sender, System.EventArgs e)
    {
      if (!Validation.Validate(Page, vs, vsjs)) return;

      if (user.AdministratorRights && !Sys.Demo)
      {
        try
        {
          Save();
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

    /// <summary>
    /// ColumnInfo.Delete only queues work into mds. A true hf.Value runs Execute_IgnoreErrors and
    /// logs any ErrorLog afterwards; otherwise Execute runs, and a failure is logged and rethrown
    /// to the outer catch, which shows it in lblMessage.
    /// </summary>
    private void btDelete_Click(object sender, System.EventArgs e)
    {
      if (user.AdministratorRights && !Sys.Demo)
      {
        try
        {
          DbConnection conn = new DbConnection(Conn.ConnectionString);
          conn.Open();

          MultipleDataSaver mds = new MultipleDataSaver();
          ColumnInfo.Delete(QS.ID, null, mds, false, true, user, conn);

          if (Parser.ToBool(hf.Value))
          {
            mds.Execute_IgnoreErrors(conn);
            if (mds.ErrorLog != null)
            {
              Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog);
            }
          }
          else
          {
            try
            {
              mds.Execute(conn);
            }
            catch (Exception ex)
            {
              Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog);
              throw ex;
            }
          }

          ColumnInfo.ClearCache(true, conn);
          Assignments.ClearCache(true, conn);
          DravaTor.C.QueryBuilder.ClearCache(true, conn);
          C.Script.ClearCache(true, conn);

          conn.Close();
          conn.Dispose();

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

    private void btIdentifier_Click(object sender, System.EventArgs e)
    {
      ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
    }

    /// <summary>
    /// Wired in OnInit to QueryBuilder1's button. Passing null makes LoadColumns open its own
    /// connection, refilling GridColumns for the newly chosen query.
    /// </summary>
    private void Button_Click(object sender, System.EventArgs e)
    {
      LoadColumns(null);
    }
  }
}
