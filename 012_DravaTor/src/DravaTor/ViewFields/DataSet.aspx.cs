/*
 * An ASP.NET administration page for editing a DataSet view field, with its view state kept
 * compressed through DravaTor.Web.ViewState. OnInit reads the current user and builds the header
 * tabs. On the first request, Page_Load loads the field for QS.ID and fills the name, width,
 * related DataGrid fields, search option, rights and location controls from the database. The
 * labels and startup script are set on every request. btSave_Click validates the form, then Save
 * writes the field in a transaction and refreshes the opener window. btDelete_Click removes the
 * field. Both handlers close the window afterwards, and users without administrator rights only
 * get a close response.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;

using DravaTor;
using DravaTor.C;
using DravaTor.Web;

using DbTable = System.Data.DataTable;

namespace DravaTor.ViewFields
{
  public class DataSet_Control : System.Web.UI.Page
  {
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
    protected System.Web.UI.WebControls.RangeValidator rvWidth;
    protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected System.Web.UI.WebControls.TextBox tbWidth;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
    protected System.Web.UI.WebControls.TextBox tbName;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
    protected System.Web.UI.HtmlControls.HtmlTable Table2;
    protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
    protected System.Web.UI.WebControls.Table HeaderTable;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
    protected System.Web.UI.WebControls.Literal lJavaScript;
    protected MultiListBox Rights1;
    protected System.Web.UI.WebControls.Literal lTitle;
    protected System.Web.UI.HtmlControls.HtmlTable Table3;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
    protected System.Web.UI.WebControls.Label lblWait;
    protected System.Web.UI.WebControls.Button btDelete;
    protected System.Web.UI.WebControls.Button btSave;
    protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
    protected System.Web.UI.HtmlControls.HtmlTable Table4;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblTables;
    protected System.Web.UI.WebControls.CheckBox chbActivateSearch;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
    protected System.Web.UI.HtmlControls.HtmlTable Table5;
    protected System.Web.UI.WebControls.Literal vsjs;
    protected System.Web.UI.WebControls.ValidationSummary vs;
    protected System.Web.UI.HtmlControls.HtmlTable Table6;
    protected System.Web.UI.WebControls.DropDownList ddlLocation;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblLocation;
    protected MultiListBox mlb;

    // overriding the viewstate persistence (compressed)
    protected override object LoadPageStateFromPersistenceMedium() {
      // Must read back the same format that SavePageStateToPersistenceMedium writes, so the two
      // overrides have to change together.
      return DravaTor.Web.ViewState.Decompress(Page);
    }
    protected override void SavePageStateToPersistenceMedium(object viewState) {
      DravaTor.Web.ViewState.Compress(Page, viewState);
    }

    // user
    DravaTor.C.User user;

    /// <summary>
    /// Assigns user here so that Page_Load and both click handlers can use it. HeaderTable.Init
    /// pairs its five dictionary captions with the five tables by position. Table6, the location
    /// table, is shown only when QS.ID is non-zero, that is, only for an existing field.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      // Runs before base.OnInit, so btSave_Click, btDelete_Click and Page_Load are attached before
      // the page raises its later events.
      InitializeComponent();
      base.OnInit(e);

      // user
      user = DravaTor.C.User.Current;

      // show/hide elements
      Table6.Visible = C.QS.ID != 0;

      // HeaderTable
      DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, 
        new string[5] {
          user.Dictionary[385], user.Dictionary[1043], user.Dictionary[711], user.Dictionary[807], user.Dictionary[45] 
        }, new HtmlTable[5] { Table2, Table3, Table4, Table5, Table6 }, null);
    }

    private void Page_Load(object sender, System.EventArgs e)
    {
      // Non-administrators get a close response and the rest of Page_Load is skipped.
      if (!user.AdministratorRights) {
        // Ends the request for non-administrators before any data is loaded or any label is
        // filled.
        DravaTor.C.Client.Close(Response);
        return;
      }

      // new entry
      if (!Page.IsPostBack) {
        // Opened only on the first request, because postbacks take their control values from view
        // state. It is closed and disposed at the end of this block.
        DbConnection conn = new DbConnection(C.Conn.ConnectionString);
        conn.Open();

        // setup
        mlb.EnableValidator(user.Dictionary[1043]);
        chbActivateSearch.Text = user.Dictionary[23];
        btSave.Text = user.Dictionary[819];
        // Both buttons share lblWait and toolbar cell 0 as their wait indicator.
        DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250];
        DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

        // load
        DravaTor.C.ViewFields.DataSet vf=new DravaTor.C.ViewFields.DataSet(C.QS.ID, conn);
        // Delete is activated only for a stored field (ID not 0) that is not a system field. For a
        // new or system field, ActivateDelete is never called on btDelete.
        if (vf.ID != 0 && !vf.System) {
          DravaTor.C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);
        }
        
        tbName.Text = vf.Name;
        tbWidth.Text = vf.Width;

        // data grids of the application
        DravaTor.C.ViewPageInfo viewPage = new DravaTor.C.ViewPageInfo(DravaTor.C.QS.ViewPage, conn);
        // Lists every DataGrid field on the pages of the same application as QS.ViewPage. The rows
        // are ordered by page sort id, then page name, then field sort id. The application id is
        // appended to the SQL text as a number.
        DbTable data=Data.Get("SELECT sviewfields.id AS id, sviewpages.name AS name1, sviewfields.name AS name2 FROM sviewfields INNER JOIN sviewpages ON sviewfields.viewpage = sviewpages.id WHERE sviewfields.type = \'DataGrid\' AND sviewfields.viewpage IN (SELECT id FROM sviewpages WHERE app = " + viewPage.AppInfo.ID + ") ORDER BY sviewpages.sortid, sviewpages.name, sviewfields.sortid", conn);
        // Adds a display column built from the page name and the field name, joined with " / ",
        // for the list of available entries.
        data.Columns.Add("name");
        foreach (DataRow dr in data.Rows) {
          dr["name"] = DravaTorDictionary.JoinTerms(" / ", dr["name1"], dr["name2"]);
        }
        mlb.SetAvailable(data);
        
        // Set after SetAvailable, so the stored relations are matched against the list that was
        // just loaded.
        mlb.Selected = vf.Relations;
        chbActivateSearch.Checked = vf.ActivateSearch;

        // rights
        Rights1.Selected = vf.ID == 0 ? DravaTor.C.ViewPageInfo.LoadRights(DravaTor.C.QS.ViewPage, conn) : vf.Rights;
        // For a new field, the rights are taken from the view page. For an existing field, they
        // come from the field itself.
        DravaTor.C.ViewFieldInfo.FillRightsControl(Rights1, conn);

        // views
        DravaTor.C.ViewFieldInfo.FillAdministration(vf.ID, ddlLocation, user, conn);

        ((IDisposable)data).Dispose();
        data = null;
        conn.Close();
        conn.Dispose();
      }

      // texts
      lTitle.Text = DravaTor.C.ViewFields.Title.Html("DataSet", user);
      // Runs on postbacks too, so the captions and the required-field marker are rebuilt on every
      // request.
      DravaTor.C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
      DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
      DravaTor.C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
      DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);
      DravaTor.C.Controls.Fill(lblTables, user.Dictionary[1043], mlb);
      DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null); 
      DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], null); 
      DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

      // Validation
      DravaTor.C.Validation.Setup(vs, user);

      // docready
      StringBuilder sb = new StringBuilder();
      // JavaScript1 and JavaScript2 enclose the generated script. lo() marks the document as ready
      // and resizes Table1.
      Client.JavaScript1(sb);
      DravaTor.C.Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbName));
      // resize
      sb.Append("function lo() { docready = true; ");
      sb.Append(DravaTor.C.Client.Resize(Table1, false));
      sb.Append(" }");
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();

      // DomLib
      DomLib.Setup(Page);
    }

    #region Web Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }

    /// <summary>
    /// Returns the saved field id. For non-administrators or in demo mode, it returns QS.ID without
    /// writing anything.
    /// </summary>
    private int Save()
    {
      // operation
      int id = DravaTor.C.QS.ID;
      if (!user.AdministratorRights || Sys.Demo) {
        return id;
      }

      // connection
      DbConnection conn = new DbConnection(C.Conn.ConnectionString);
      conn.Open();
      
      // load
      DravaTor.C.ViewFields.DataSet vf=new DravaTor.C.ViewFields.DataSet(id, conn);
      // The dropdown value is parsed to an int to become the field's view page, which lets the
      // field be moved to another page.
      vf.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
      vf.Name = tbName.Text;
      vf.Width = tbWidth.Text;
      vf.Relations = mlb.Selected;
      vf.ActivateSearch = chbActivateSearch.Checked;
      vf.Rights = Rights1.Selected;
      
      DbCommand comm=new DbCommand(conn);
      // Only vf.Save runs inside the transaction. The cache is cleared only after the commit
      // succeeds.
      comm.Transaction = conn.BeginTransaction();
      try {

        // save
        id = vf.Save(comm);
        comm.Transaction.Commit();
        
        // clear
        DravaTor.C.ViewFieldInfo.ClearCache(true, conn);
      } catch (Exception ex) {
        // Rolls back first, then passes the exception and the connection to ThrowException.
        comm.Transaction.Rollback();
        comm.ThrowException(ex, conn);
      }
      comm.Dispose();
      
      // write field in page
      if (DravaTor.C.QS.ID == 0) {
        // Applies only to a new field (QS.ID is 0). The id used here is the one returned by
        // vf.Save, not the zero from the query string.
        C.DragDrop.SaveNewViewField(id, user, conn);
      }
      
      // close
      conn.Close();
      conn.Dispose();
      
      // return
      return id;
    }

    private void btSave_Click(object sender, System.EventArgs e)
    {
      // If validation fails, the handler returns and the page is rendered again with the
      // validation summary. The window is not closed.
      if (!DravaTor.C.Validation.Validate(Page, vs, vsjs)) {
        return;
      }

      // code
      if (user.AdministratorRights && !Sys.Demo) {
        // The returned id is not used here, because the window is closed right after the opener is
        // refreshed.
        Save();

        // reload opener
        DravaTor.C.Client.RefreshOpener(Response, "main");
      }

      // close
      DravaTor.C.Client.Close(Response);
    }

    /// <summary>
    /// Applies the same administrator and demo checks as Save. The deletion collects its changes in
    /// a MultipleDataSaver, which then runs them on the connection.
    /// </summary>
    private void btDelete_Click(object sender, EventArgs ev)
    {
      // code
      if (user.AdministratorRights && !Sys.Demo) {
        // connection
        DbConnection conn = new DbConnection();
        conn.ConnectionString = C.Conn.ConnectionString;
        conn.Open();

        // data
        MultipleDataSaver data = new MultipleDataSaver();
        
        // delete
        DravaTor.C.ViewFieldInfo.Delete(C.QS.ID, null, false, data, conn);

        // update other databases
        data.Execute(conn);

        // clear
        DravaTor.C.ViewFieldInfo.ClearCache(true, conn);
        // Clears the script cache as well as the view field cache, which Save does not do.
        DravaTor.C.Script.ClearCache(true, conn);

        // close
        conn.Close();
        conn.Dispose();

        // reload opener
        DravaTor.C.Client.RefreshOpener(Response, "main");
      }

      // close
      DravaTor.C.Client.Close(Response);
    }
    #endregion
  }
}
