/*
 * Serves an administrator-only dialog that edits or deletes one space column. The column comes
 * from the query-string ID, and the form from the query-string Form for a new column. On the first
 * request, Page_Load fills the line checkbox and the rights selector from the stored column. The
 * Save button writes them back in a transaction and clears the dependent caches. The Delete button
 * removes the column through a batched saver. After either button, the opener's "main" frame is
 * refreshed and the dialog is closed.
 */
using System;
using DravaTor.C;

namespace DravaTor.Columns
{
  public class Space_Control : System.Web.UI.Page
  {
    protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected System.Web.UI.WebControls.CheckBox chbLine;
    protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
    protected System.Web.UI.WebControls.Table HeaderTable;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
    protected System.Web.UI.HtmlControls.HtmlTable Table2;
    protected System.Web.UI.WebControls.Literal lTitle;
    protected System.Web.UI.WebControls.Label lblWait;
    protected System.Web.UI.WebControls.Button btDelete;
    protected System.Web.UI.WebControls.Button btSave;
    protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
    protected System.Web.UI.WebControls.Literal lJavaScript;

    protected _Rights Rights1;

    private C.User user;


    // View State >>

    protected override object LoadPageStateFromPersistenceMedium()
    {
      return Web.ViewState.Decompress(this.Page);
    }

    protected override void SavePageStateToPersistenceMedium(object viewState)
    {
      Web.ViewState.Compress(this.Page, viewState);
    }


    // Init

    private void Page_Load(object sender, System.EventArgs e)
    {
      if (!user.AdministratorRights) C.Client.Close(Response);

      // Controls are filled from the database only on the first request; on postback their posted
      // values are kept for Save to read.
      if (!this.Page.IsPostBack)
      {
        DbConnection cn = new DbConnection(C.Conn.ConnectionString);
        cn.Open();

        chbLine.Text = user.Dictionary[888];

        btSave.Text = user.Dictionary[819];
        C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

        btDelete.Text = user.Dictionary[250];
        C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

        C.Columns.Space o = new C.Columns.Space(C.QS.ID, cn);
        // The Delete button is armed only for a stored column (ID not 0) that is not a system
        // column, with a confirmation text from the dictionary.
        if (o.ID != 0 && !o.System) C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

        chbLine.Checked = o.Line;

        // A new column (ID 0) starts with the rights of its form; an existing column shows its own
        // saved rights.
        Rights1.Selected = o.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, cn) : o.Rights;
        Rights1.FillControl("Space", cn);

        cn.Close();
        cn.Dispose();
      }

      lTitle.Text = C.ViewFields.Title.Html("Space", user);

      C.Controls.Fill(lblOptions, user.Dictionary[705]);

      // Java Script

      System.Text.StringBuilder js = new System.Text.StringBuilder();

      Client.JavaScript1(js);
      C.Client.Images(js, true, false, null, false, user);

      // Emits the client-side lo() handler, which marks the document ready and runs the resize
      // script for Table1.
      js.Append("function lo() { docready = true; ");
      js.Append(C.Client.Resize(Table1, false));
      js.Append(" }");

      Client.JavaScript2(js);

      lJavaScript.Text = js.ToString();

      DomLib.Setup(this.Page);
    }

    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);

      // The user is captured here, before Load fires, because Page_Load and the button handlers
      // all read it.
      user = C.User.Current;

      // Builds a two-tab header whose captions come from the dictionary, switching between the
      // options table and the rights table.
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807] }, new System.Web.UI.HtmlControls.HtmlTable[] { Table2, Rights1.Table });
    }

    private void InitializeComponent()
    {
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }


    // Save

    private int Save()
    {
      int ID = C.QS.ID;

      // Without administrator rights, or in demo mode, nothing is written and the incoming ID is
      // returned unchanged.
      if (!user.AdministratorRights || C.Sys.Demo) return ID;

      DbConnection cn = new DbConnection(C.Conn.ConnectionString);
      cn.Open();

      C.Columns.Space o = new C.Columns.Space(ID, cn);

      // Only a new column needs its owning form assigned; an existing one keeps the form it was
      // loaded with.
      if (ID == 0) o.Form = C.QS.Form;

      o.Line = chbLine.Checked;

      o.Rights = Rights1.Selected;

      DbCommand cm = new DbCommand(cn);

      cm.Transaction = cn.BeginTransaction();

      try
      {
        ID = o.Save(cm);

        cm.Transaction.Commit();

        // Caches are cleared only after a successful commit, so a failed save leaves them intact.
        C.ColumnInfo.ClearCache(true, cn);
        C.QueryBuilder.ClearCache(true, cn);
        C.Script.ClearCache(true, cn);
      }
      catch (Exception Ex)
      {
        // On failure the transaction is rolled back before the error is rethrown through the
        // command.
        cm.Transaction.Rollback();
        cm.ThrowException(Ex, cn);
      }
      cm.Dispose();

      // Compares the original query-string ID, not the returned one, to detect a new column. For
      // example, a query ID of 0 saved as 42 calls SaveNewColumn(42, ...).
      if (C.QS.ID == 0) C.DragDrop.SaveNewColumn(ID, user, cn);

      cn.Close();
      cn.Dispose();

      return ID;
    }

    // Buttons

    private void btSave_Click(object sender, System.EventArgs e)
    {
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        this.Save();

        C.Client.RefreshOpener(Response, "main");
      }

      C.Client.Close(Response);
    }

    private void btDelete_Click(object sender, System.EventArgs e)
    {
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        DbConnection cn = new DbConnection(C.Conn.ConnectionString);
        cn.Open();

        MultipleDataSaver mds = new MultipleDataSaver();

        // Delete queues its changes into mds; nothing reaches the database until Execute runs on
        // the next line.
        C.ColumnInfo.Delete(C.QS.ID, null, mds, false, true, user, cn);

        mds.Execute(cn);

        // Clear Cache
        C.ColumnInfo.ClearCache(true, cn);
        // Unlike Save, deletion also clears the Assignments cache.
        C.Assignments.ClearCache(true, cn);
        C.QueryBuilder.ClearCache(true, cn);
        C.Script.ClearCache(true, cn);

        cn.Close();
        cn.Dispose();

        // Refresh Ancestor
        C.Client.RefreshOpener(Response, "main");
      }

      C.Client.Close(Response);
    }
  }
}
