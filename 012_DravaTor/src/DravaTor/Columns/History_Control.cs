/*
 * Administration page for a history column of a form, editing only its width and its rights. The
 * first load reads the column named by QS.ID into the width box and the rights control, and each
 * load sets the captions and a script that resizes Table1. Save writes both values back in a
 * transaction, clears caches and registers a new column through DragDrop.SaveNewColumn. Delete
 * queues the column's removal in a MultipleDataSaver and executes it. Both handlers act only for
 * administrators outside demo mode and then close the window.
 */
#region

using System;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Columns;
using Button = System.Web.UI.WebControls.Button;
using TextBox = System.Web.UI.WebControls.TextBox;

#endregion

namespace DravaTor.Columns
{
  /// <summary>
  /// Summary description for History_Control.
  /// </summary>
  public class History_Control : Page
  {
    protected HtmlGenericControl lblWidth;
    protected TextBox tbWidth;
    protected RangeValidator rvWidth;
    
    protected HtmlTable Table1;

    protected Label lblHeaderJavaScript;
    protected Table HeaderTable;
    protected HtmlInputHidden hfHeader;
    protected HtmlTable Table2;
    protected Literal lJavaScript;

    protected Literal lTitle;
    protected Label lblWait;
    protected Button btDelete;
    protected Button btSave;
    protected HtmlTable ToolbarTable;

    protected Literal vsjs;
    protected ValidationSummary vs;

    protected _Rights Rights1;

    /// <summary>
    /// Set in OnInit before Load fires. It is used for the rights checks and the captions.
    /// </summary>
    User user;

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
      if (!user.AdministratorRights)
        Client.Close(Response);

      // Controls are filled from the record only on the first request. Postbacks keep the posted
      // values that Save reads.
      if (!Page.IsPostBack)
      {
        DbConnection conn = new DbConnection(Conn.ConnectionString);
        conn.Open();

        btSave.Text = user.Dictionary[819]; // Save
        Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

        btDelete.Text = user.Dictionary[250]; // Delete
        Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

        DravaTor.C.Columns.History instance = new DravaTor.C.Columns.History(QS.ID, conn);

        // Delete is armed only for a saved, non-system column. No hidden flag is passed, and
        // btDelete_Click always calls mds.Execute.
        if (instance.ID != 0 && !instance.System)
          Client.ActivateDelete(btDelete, user.Dictionary[177], user);

        tbWidth.Text = instance.Width;

        // A new column (ID 0) starts from the form's rights.
        Rights1.Selected = instance.ID == 0 ? FormInfo.LoadRights(QS.Form, conn) : instance.Rights;
        Rights1.FillControl("History", conn);

        conn.Close();
        conn.Dispose();
      }

      lTitle.Text = C.ViewFields.Title.Html("History", user);

      DravaTor.C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
      DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);

      Validation.Setup(vs, user);

			// scripts
			StringBuilder sb = new StringBuilder();
      Client.JavaScript1(sb);
      Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbWidth)); // Focus
      sb.Append("function lo() { docready = true; ");
      sb.Append(Client.Resize(Table1, false));
      sb.Append(" }");
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();

      DomLib.Setup(Page);
    }

    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);

      user = DravaTor.C.User.Current;
      // The two captions pair by position with Table2 and Rights1.Table.
      DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807] }, new HtmlTable[] { Table2, Rights1.Table }, null);
    }

    private void InitializeComponent()
    {
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }

    /// <summary>
    /// Returns QS.ID unchanged for a non-administrator or in demo mode. Otherwise it returns the id
    /// from instance.Save, which is new when QS.ID is 0.
    /// </summary>
    private int Save()
    {
      int id = QS.ID;

      if (!user.AdministratorRights || Sys.Demo)
        return id;

      DbConnection conn = new DbConnection(Conn.ConnectionString);
      conn.Open();

      DravaTor.C.Columns.History instance = new DravaTor.C.Columns.History(id, conn);

      if (id == 0)
        instance.Form = QS.Form;

      instance.Width = tbWidth.Text;
      instance.Rights = Rights1.Selected;

      DbCommand cmd = new DbCommand(conn);
      cmd.Transaction = conn.BeginTransaction();
      try
      {
        id = instance.Save(cmd);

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

      // Only a newly created column is registered with the returned id.
      if (QS.ID == 0)
      {
        C.DragDrop.SaveNewColumn(id, user, conn);
      }

      conn.Close();
      conn.Dispose();

      return id;
    }

    /// <summary>
    /// An exception from Save is not caught here, so it leaves the handler before Client.Close is
    /// reached.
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
    /// Deletion is queued by ColumnInfo.Delete and performed by mds.Execute. Caches, including
    /// Assignments, are cleared afterwards.
    /// </summary>
    private void btDelete_Click(object sender, System.EventArgs e)
    {
      if (user.AdministratorRights && !Sys.Demo)
      {
        DbConnection conn = new DbConnection(Conn.ConnectionString);
        conn.Open();

        MultipleDataSaver mds = new MultipleDataSaver();
        ColumnInfo.Delete(QS.ID, null, mds, false, true, user, conn);

        mds.Execute(conn);

        ColumnInfo.ClearCache(true, conn);
        Assignments.ClearCache(true, conn);
        DravaTor.C.QueryBuilder.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);

        conn.Close();
        conn.Dispose();

        Client.RefreshOpener(Response, "main");
      }

      Client.Close(Response);
    }
  }
}
