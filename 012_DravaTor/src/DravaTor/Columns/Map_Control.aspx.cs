/*
 * Drives an administrator page that edits one map column: name, size, zoom, query, access rights
 * and the query columns used for longitude, latitude, marker, line and the extra list. OnInit sets
 * the current user and the tab layout before Page_Load reads it. On the first request, Page_Load
 * loads the stored column and calls LoadColumns to fill the pickers from the query's columns. Save
 * writes the column and rewrites its default-column rows in one transaction. The same type codes
 * are used in both places (0 longitude, 1 latitude, 2 list, 3 line, 4 marker).
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor;
using C = DravaTor.C;
using DravaTor.C;

namespace DravaTor.Columns {
  public class Map_Control : System.Web.UI.Page {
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
    protected System.Web.UI.WebControls.Literal lTitle;
    protected System.Web.UI.HtmlControls.HtmlTable Table3;
    protected System.Web.UI.WebControls.Label lblWait;
    protected System.Web.UI.WebControls.Button btDelete;
    protected System.Web.UI.WebControls.Button btSave;
    protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
    protected System.Web.UI.WebControls.CheckBox chbDenyOpen;
    protected System.Web.UI.WebControls.Label lblMessage;
    protected System.Web.UI.WebControls.Literal vsjs;
    protected System.Web.UI.WebControls.TextBox tbHeight;
    protected System.Web.UI.WebControls.RangeValidator rvHeight;
    protected System.Web.UI.WebControls.DropDownList ddlZoom;
    protected System.Web.UI.WebControls.DropDownList ddlLatitude;
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvLatitude;
    protected System.Web.UI.WebControls.DropDownList ddlLongitude;
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvLongitude;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblHeight;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns1;
    protected System.Web.UI.WebControls.ValidationSummary vs;
    protected QueryBuilder qb1;
    protected System.Web.UI.WebControls.DropDownList ddlLine;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblLine;
    protected System.Web.UI.WebControls.DropDownList ddlMarker;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblMarker;
    protected MultiListBox mlb1;

    private DravaTor.C.User user;

    /// <summary>
    /// Page state is read back through Web.ViewState.Decompress instead of the default hidden-field
    /// persistence, so it must stay paired with the override below.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium() {
      return Web.ViewState.Decompress(this.Page);
    }

    protected override void SavePageStateToPersistenceMedium(object viewState) {
      Web.ViewState.Compress(this.Page, viewState);
    }

    /// <summary>
    /// Users without administrator rights get the close response before any data is loaded.
    /// </summary>
    private void Page_Load(object sender, System.EventArgs e) {
      if(!user.AdministratorRights) C.Client.Close(Response);
      if(!this.Page.IsPostBack) {
        DbConnection conn = new DbConnection(C.Conn.ConnectionString);
        conn.Open();
        C.FormInfo fi = new C.FormInfo(C.QS.Form, conn);
        
        chbDenyOpen.Text = user.Dictionary[278];
        btSave.Text = user.Dictionary[819]; C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250]; C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
        
        // An ID of 0 yields a new, unsaved column, and the delete button is only activated for
        // stored columns that are not system columns.
        C.Columns.Map c = new C.Columns.Map(C.QS.ID, conn);
        if(c.ID != 0 && !c.System)
          C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

        tbName.Text = c.Name;
        tbWidth.Text = c.Width;
        tbHeight.Text = c.Height;
        C.Controls.ddl_SelectValue(ddlZoom, c.Zoom.ToString());
        
        qb1.Query = c.Query;
        chbDenyOpen.Checked = c.DenyOpen;
        // A new column starts with its form's rights; an existing one shows its own stored rights.
        Rights1.Selected = c.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, conn) : c.Rights;

        qb1.DefaultForm = C.QS.Form;
        qb1.FillControl_Form("Map", fi.ID, conn);
        // The columns are loaded only after qb1.Query has been set above, because LoadColumns
        // builds its query from that value.
        this.LoadColumns(conn);

        Rights1.FillControl("Map", conn);
        // Everything below runs on every request, postbacks included, so labels, validators and
        // script are rebuilt each time.
        conn.Close(); conn.Dispose();
      }

      lTitle.Text = C.ViewFields.Title.Html("Map", user);
      C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
      C.Controls.Fill(rfvName, user.Dictionary[602]);
      C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
      C.Controls.Fill(rvWidth, user.Dictionary[1056]);
      C.Controls.Fill(lblHeight, user.Dictionary[408], tbHeight);
      C.Controls.Fill(rvHeight, user.Dictionary[408]);
      C.Controls.Fill(lblQuery, C.Html.RequiredField(user.Dictionary[232]), qb1);
      C.Controls.Fill(rfvQuery, user.Dictionary[232]);
      C.Controls.Fill(rvQuery, user.Dictionary[232]);
      // Both query validators target the query builder's inner text box, since qb1 itself is a
      // composite control.
      rfvQuery.ControlToValidate = rvQuery.ControlToValidate = qb1.Query_TextBox.UniqueID;

      C.Controls.Fill(rfvLongitude, "Longitude");
      C.Controls.Fill(rfvLatitude, "Latitude");
      
      C.Controls.Fill(lblMarker, user.Dictionary[1142], null);
      C.Controls.Fill(lblLine, user.Dictionary[1140], null);
      C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
      C.Controls.Fill(lblColumns1, user.Dictionary[155], null);

      C.Validation.Setup(vs, user);

      StringBuilder sb = new StringBuilder();
      Client.JavaScript1(sb);
      C.Client.Images(sb, true, false, null, false, user);
      sb.Append(Client.Focus(tbName));
      // The lo function, emitted into the page script, sets docready and runs the resize script
      // for Table1.
      sb.Append("function lo() { docready = true; ");
      sb.Append(C.Client.Resize(Table1, false));
      sb.Append(" }");
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();

      DomLib.Setup(this.Page);
    }

    /// <summary>
    /// Fills the coordinate, marker, line and list pickers from the columns of qb1's current query,
    /// then selects the saved defaults. With a null connection it opens its own and closes it at
    /// the end; a caller's connection is left open.
    /// </summary>
    internal void LoadColumns(DbConnection conn) {
      bool dispose = conn == null;
      if(dispose) { 
        conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
        conn.Open();
      }
      
      DravaTor.C.QueryBuilder qr = new DravaTor.C.QueryBuilder(qb1.Query, user, conn);

      DataTable dt = C.ColumnInfo.Get(qr, true, false, user, conn);
      DataTable dt1 = C.DefaultColumns.Get(qr, user, conn);

      C.Controls.ddl_Fill(ddlLongitude, "", dt);
      C.Controls.ddl_Fill(ddlLatitude, "", dt);
      C.Controls.ddl_Fill(ddlMarker, "", dt);
      // Marker and line are optional, so each gets a blank entry with value "0"; Save skips that
      // value.
      ddlMarker.Items.Insert(0, new ListItem("", "0"));
      C.Controls.ddl_Fill(ddlLine, "", dt);
      ddlLine.Items.Insert(0, new ListItem("", "0"));
      mlb1.SetAvailable(dt);

      // Filtering by type: only Double columns stay in longitude and latitude, and only Image
      // columns stay in marker. Line keeps columns that are neither Double nor Date. For example,
      // a Date column is removed from longitude, latitude and line.
      foreach(DataRow dr in dt.Rows) {
        string st = DbType.GetType(dr["type"].ToString(), dr["validation"].ToString());
        if(st != "Double") {
          ddlLongitude.Items.Remove( ddlLongitude.Items.FindByValue(dr["id"].ToString()) );
          ddlLatitude.Items.Remove( ddlLatitude.Items.FindByValue(dr["id"].ToString()) );
        }
        else
          ddlLine.Items.Remove( ddlLine.Items.FindByValue(dr["id"].ToString()) );
        if(st == "Date")
          ddlLine.Items.Remove( ddlLine.Items.FindByValue(dr["id"].ToString()) );
        if(dr["type"].ToString() != "Image")
          ddlMarker.Items.Remove( ddlMarker.Items.FindByValue(dr["id"].ToString()) );
      }

      // Each stored default column is matched to its picker by its ctype code, and ctype 2 rows
      // are gathered as the list selection.
      ArrayList al = new ArrayList();
      foreach(DataRow dr in dt1.Rows) {
        switch(Parser.ToInt32(dr["ctype"])) {
          case 0: C.Controls.ddl_SelectValue(ddlLongitude, dr["columnid"].ToString()); break;
          case 1: C.Controls.ddl_SelectValue(ddlLatitude, dr["columnid"].ToString()); break;
          case 4: C.Controls.ddl_SelectValue(ddlMarker, dr["columnid"].ToString()); break;
          case 3: C.Controls.ddl_SelectValue(ddlLine, dr["columnid"].ToString()); break;
          case 2: al.Add(dr["columnid"].ToString()); break;
        }
      }

      mlb1.Selected = al;

      qr.Dispose(); qr = null;
      dt.Dispose(); dt = null;
      dt1.Dispose(); dt1 = null;
      if(dispose) { conn.Close(); conn.Dispose(); }
    }

    /// <summary>
    /// The user is assigned here, before the Load event, because Page_Load and the handlers all
    /// read it.
    /// </summary>
    protected override void OnInit(EventArgs e) {
      InitializeComponent();
      base.OnInit(e);

      this.user = C.User.Current;
      // The three localized tab captions pair in order with Table2, Table3 and the rights table.
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
        new string[]{ user.Dictionary[385], user.Dictionary[993], user.Dictionary[807] },
        new HtmlTable[]{ Table2, Table3, Rights1.Table }, (HtmlTable)null);

      // Pressing the query builder's button reloads the column pickers for the newly chosen query.
      qb1.Button.Click += new EventHandler(Button_Click);
    }

    private void InitializeComponent() {
      btSave.Click += new System.EventHandler(this.btSave_Click);
      btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }

    /// <summary>
    /// Returns the stored column's ID. Without administrator rights, or in demo mode, nothing is
    /// written and the ID from the query string is returned.
    /// </summary>
    private int Save() {
      int id = C.QS.ID;
      if(!user.AdministratorRights || C.Sys.Demo) return id;

      DbConnection conn = new DbConnection(C.Conn.ConnectionString);
      conn.Open();

      C.Columns.Map c = new C.Columns.Map(id, conn);
      // Only a new column gets its form from the query string; an existing one keeps its own.
      if(id == 0) c.Form = C.QS.Form;

      c.Name = tbName.Text;
      c.Width = tbWidth.Text;
      c.Height = tbHeight.Text;
      c.Zoom = DravaTor.C.Parser.ToInt32(ddlZoom.SelectedValue);
      
      c.Query = qb1.Query;
      c.DenyOpen = chbDenyOpen.Checked;
      c.Rights = Rights1.Selected;

      DravaTor.DbCommand cm = new DravaTor.DbCommand(conn);
      cm.Transaction = conn.BeginTransaction();

      // The column save and the rewrite of all default-column rows for the query commit or roll
      // back together.
      try {
        id = c.Save(cm);
        cm.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + qb1.Query;
        cm.ExecuteNonQuery();
        // Longitude and latitude are always written, with sortid 2 and 3 and type 0 and 1. Marker
        // and line follow only when a value other than "0" was chosen.
        cm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 2, " + 0 + ", " + Parser.ToInt32(ddlLongitude.SelectedValue) + ")";
        cm.ExecuteNonQuery();
        cm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 3, " + 1 + ", " + Parser.ToInt32(ddlLatitude.SelectedValue) + ")";
        cm.ExecuteNonQuery();
        if(Parser.ToInt32(ddlMarker.SelectedValue) != 0) {
          cm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 4, " + 4 + ", " + Parser.ToInt32(ddlMarker.SelectedValue) + ")";
          cm.ExecuteNonQuery();
        }
        if(Parser.ToInt32(ddlLine.SelectedValue) != 0) {
          cm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 5, " + 3 + ", " + Parser.ToInt32(ddlLine.SelectedValue) + ")";
          cm.ExecuteNonQuery();
        }

        ArrayList al = mlb1.Selected;
        for(int i = 0; i < al.Count; i++) {
          // List columns get type 2 and sortid 1, 2, 3 and so on, in the order returned by
          // mlb1.Selected.
          cm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", " + (i+1) + ", " + 2 + ", " + Parser.ToInt32(al[i]) + ")";
          cm.ExecuteNonQuery();
        }

        cm.Transaction.Commit();
        // The caches are cleared only after commit, so a rolled-back save leaves them intact.
        DravaTor.C.ColumnInfo.ClearCache(true, conn);
        DravaTor.C.QueryBuilder.ClearCache(true, conn);
        DravaTor.C.Script.ClearCache(true, conn);
      }
      catch(Exception ex) {
        cm.Transaction.Rollback();
        cm.ThrowException(ex, conn);
      }
      cm.Dispose();

      // This check uses the original query-string ID, so it runs only for a newly created column,
      // using the new ID from c.Save.
      if(C.QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, conn);

      conn.Close(); conn.Dispose();
      return id;
    }

    /// <summary>
    /// The window is closed even when saving is skipped for non-administrators or demo mode; failed
    /// validation returns first and keeps it open.
    /// </summary>
    private void btSave_Click(object sender, System.EventArgs e) {
      if(!DravaTor.C.Validation.Validate(this.Page, vs, vsjs)) return;
      
      if(user.AdministratorRights && !C.Sys.Demo) {
        this.Save();
        C.Client.RefreshOpener(this.Response, "main");
      }

      C.Client.Close(Response);
    }

    private void btDelete_Click(object sender, System.EventArgs e) {
      if(user.AdministratorRights && !C.Sys.Demo) {
        DbConnection conn = new DbConnection(C.Conn.ConnectionString);
        conn.Open();
        MultipleDataSaver mds = new MultipleDataSaver();
        // The deletion is queued into mds and carried out by Execute, after which the caches are
        // cleared.
        C.ColumnInfo.Delete(C.QS.ID, null, mds, false, true, user, conn);
        mds.Execute(conn);
        C.ColumnInfo.ClearCache(true, conn);
        C.Assignments.ClearCache(true, conn);
        C.QueryBuilder.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);
        conn.Close(); conn.Dispose();

        C.Client.RefreshOpener(Response, "main");
      }

      C.Client.Close(Response);
    }

    private void Button_Click(object sender, System.EventArgs e) {
      LoadColumns(null);
    }
  }
}
