/*
 * Edits one JavaScript column of a form, chosen by QS.ID, where QS.ID 0 means a new column for
 * QS.Form. On the first request the page reads the column through C.Columns.JavaScript and fills
 * the name, script text, rights and help-value controls. Every request sets the labels and builds
 * the startup script. Save writes the edited column inside a transaction and then clears the
 * column, query-builder and script caches. Delete queues the removal in a MultipleDataSaver and
 * then clears the same caches plus assignments. Both buttons act only for administrators outside
 * demo mode, and both end by closing the window.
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
  public class JavaScript_Control : Page {
    protected HtmlGenericControl lblName;
    protected TextBox tbName;
    protected RequiredFieldValidator rfvName;
    protected HtmlTable Table1;
    protected Label lblHeaderJavaScript;
    protected Table HeaderTable;
    protected HtmlInputHidden hfHeader;
    protected HtmlTable Table2;
    protected Literal lJavaScript;
    protected Literal lTitle;
    protected TextBox tbJavaScript;
    protected Label lblWait;
    protected Button btDelete;
    protected Button btSave;
    protected HtmlTable ToolbarTable;
    protected _Rights Rights1;
    protected Label lblValues;
    protected Literal vsjs;
    protected ValidationSummary vs;
    protected ComboBox cbValues;

    /// <summary>
    /// View state goes through Web.ViewState.Decompress and Compress, so these two overrides must
    /// stay paired or postbacks cannot restore state.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium() { return Web.ViewState.Decompress(Page); }
    protected override void SavePageStateToPersistenceMedium(object viewState) { Web.ViewState.Compress(Page, viewState); }
    /// <summary>
    /// Assigned in OnInit, which ASP.NET runs before Load and before the click handlers, so every
    /// later method can read it.
    /// </summary>
    private User user = null;

    private void InitializeComponent() {
      btSave.Click += new EventHandler(btSave_Click);
      btDelete.Click += new EventHandler(btDelete_Click);
      Load += new EventHandler(Page_Load);
    }

    private void Page_Load(object sender, EventArgs e) {
      if (!user.AdministratorRights) Client.Close(Response);
      if (!Page.IsPostBack) {
        var conn = new DbConnection(Conn.ConnectionString);
        conn.Open();

        btSave.Text = user.Dictionary[819];
        Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250];
        Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
        
        // With QS.ID of 0 the object has ID 0, so the delete button is activated only for an
        // existing column that is not a system column.
        var ci = new C.Columns.JavaScript(QS.ID, conn);
        if (ci.ID != 0 && !ci.System) Client.ActivateDelete(btDelete, user.Dictionary[177], user);
        
        tbName.Text = ci.Name;
        tbJavaScript.Text = ci.Text;

        // Tab (key code 9) inserts four spaces through ta_Insert and returns false, so the key
        // indents the script instead of moving focus out of the text box.
        tbJavaScript.Attributes["onkeydown"] = "if (event.keyCode == 9) { ta_Insert(this, '    '); return false; }";

        // A new column starts with the form's rights, while an existing one keeps its own stored
        // rights.
        Rights1.Selected = ci.ID == 0 ? FormInfo.LoadRights(QS.Form, conn) : ci.Rights;
        Rights1.FillControl("JavaScript", conn);

        Script2.FillHelpValues(cbValues, QS.Form, true, user, conn);

        cbValues.Width = 186;

        conn.Close();
        conn.Dispose();
      }

      // This part runs on postbacks too, so labels, validation setup and the script are rebuilt on
      // every request.
      lTitle.Text = C.ViewFields.Title.Html("JavaScript", user);

      C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
      C.Controls.Fill(rfvName, user.Dictionary[602]);

      lblValues.Text = user.Dictionary[436];

      Validation.Setup(vs, user);

      // The script is framed by JavaScript1 and JavaScript2; lo() sets docready and resizes
      // Table1.
      var sb = new StringBuilder();
      Client.JavaScript1(sb);
      Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbName));
      sb.Append("function lo() { docready = true; ");
      sb.Append(Client.Resize(Table1, false));
      sb.Append(" }");
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();

      DomLib.Setup(Page);
    }

    /// <summary>
    /// Handlers are wired before base.OnInit, and user is read before HeaderTable.Init because the
    /// two tab titles come from user.Dictionary; the titles pair by position with Table2 and
    /// Rights1.Table.
    /// </summary>
    protected override void OnInit(EventArgs e) {
      InitializeComponent();
      base.OnInit(e);
      user = C.User.Current;
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807] }, new HtmlTable[] { Table2, Rights1.Table }, (HtmlTable)null);
    }

    private void btSave_Click(object sender, EventArgs e) {
      // If validation fails, the method returns and the window stays open.
      if (!Validation.Validate(Page, vs, vsjs)) return;
      // Without administrator rights or in demo mode, nothing is saved, but the window still
      // closes.
      if (user.AdministratorRights && !Sys.Demo) {
        Save();
        Client.RefreshOpener(Response, "main");
      }
      Client.Close(Response);
    }

    /// <summary>
    /// Returns the stored column id, or QS.ID unchanged when saving is not allowed.
    /// </summary>
    private int Save() {
      var id = QS.ID;
      if (!user.AdministratorRights || Sys.Demo) return id;
      var conn = new DbConnection(Conn.ConnectionString);
      conn.Open();
      
      var ci = new C.Columns.JavaScript(id, conn);
      if (id == 0) ci.Form = QS.Form;
      ci.Name = tbName.Text;
      ci.Text = tbJavaScript.Text;
      ci.Rights = Rights1.Selected;

      var cmd = new DbCommand(conn);
      cmd.Transaction = conn.BeginTransaction();
      try { 
        id = ci.Save(cmd);
        cmd.Transaction.Commit();

        // Caches are cleared only after a successful commit; on failure the transaction is rolled
        // back and cmd.ThrowException handles the error.
        ColumnInfo.ClearCache(true, conn);
        C.QueryBuilder.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);
      }
      catch (Exception ex) { cmd.Transaction.Rollback(); cmd.ThrowException(ex, conn); }
      cmd.Dispose();

      // QS.ID is tested here, not id, because id now holds the new id returned by ci.Save.
      if (QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, conn);
      conn.Close();
      conn.Dispose();

      return id;
    }

    private void btDelete_Click(object sender, EventArgs e) {
      if (user.AdministratorRights && !Sys.Demo) {
        var conn = new DbConnection(Conn.ConnectionString);
        conn.Open();

        var save = new MultipleDataSaver();
        // Delete only queues the statements into save; save.Execute then runs them.
        ColumnInfo.Delete(QS.ID, null, save, false, true, user, conn);
        save.Execute(conn);
        
        ColumnInfo.ClearCache(true, conn);
        Assignments.ClearCache(true, conn);
        C.QueryBuilder.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);

        conn.Close();
        conn.Dispose();
        Client.RefreshOpener(Response, "main");
      }
      Client.Close(Response);
    }
  }
}
