/*
 * Lets the user renumber a form's sort-order column by ordering the form's records in a list. On
 * the first load, ddl is filled with the form's columns for the preview text, and ddl2 with the
 * editable integer text-box columns that can hold the order. bt_Click runs the query kept in
 * HfValue1, optionally narrowed to the parent of the record in the query string, and fills mlb
 * with ids and shortened text. btSave_Click writes each selected record's list position into the
 * ddl2 column, saves through DataSaverSynchro, starts a SynchroThread, refreshes the opener and
 * closes the window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using DravaTor.Web;
using Page = System.Web.UI.Page;
using HtmlControls = System.Web.UI.HtmlControls;
using WebControls = System.Web.UI.WebControls;
using DravaTorUser = DravaTor.C.User;


namespace DravaTor {
public class Tree_SortOrder : Page {
	#region ' Web Form Designer Generated Code '
    protected HtmlControls.HtmlTable Table1;
    protected HtmlControls.HtmlGenericControl lblText;
    protected HtmlControls.HtmlTable Table2;
    protected WebControls.RequiredFieldValidator rfv;
    protected WebControls.RequiredFieldValidator rfv2;
    protected WebControls.Literal lTitle;
    protected WebControls.Table HeaderTable;
    protected WebControls.Label lblWait;
    protected WebControls.Button btSave;
    protected HtmlControls.HtmlTable ToolbarTable;
    protected WebControls.Label lblHeaderJavaScript;
    protected HtmlControls.HtmlInputHidden hfHeader;
    protected MultiListBox mlb;
    protected WebControls.ImageButton bt;
    protected WebControls.DropDownList ddl;
    protected WebControls.DropDownList ddl2;
    protected HtmlControls.HtmlGenericControl lblSortOrder;
    protected WebControls.Literal vsjs;
    protected WebControls.ValidationSummary vs;
    protected WebControls.Literal lJavaScript;
    protected HfValue HfValue1;

    /// <summary>
    /// Page state is decompressed here and compressed in SavePageStateToPersistenceMedium, so the
    /// two overrides must stay paired.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium() 
        { return DravaTor.Web.ViewState.Decompress(Page); }
    
    protected override void SavePageStateToPersistenceMedium(
        object viewState) 
        { DravaTor.Web.ViewState.Compress(Page, viewState); }


	#endregion

    private DravaTorUser user;

    private void Page_Load(object sender, System.EventArgs e){
        if (!Page.IsPostBack){
            bt.ToolTip = user.Dictionary[697];
            btSave.Text = user.Dictionary[819];
            C.Client.SetWaitButton(ToolbarTable, 0, btSave, 
                lblWait, user);

            DataTable dt = ColumnInfo.Get(QS.Form, true, false, true, user, 
                null);

            ddl.DataSource = ddl2.DataSource = dt;
            ddl.DataBind();
            ddl2.DataBind();

            // ddl
            bool assigned = false;
            foreach (DataRow row in dt.Rows){
                // ddl2 keeps only TextBox columns with Integer validation whose editmode is true;
                // any other column is removed, because the save writes whole numbers into the
                // chosen column.
                if (row["type"].ToString() != "TextBox" || 
                row["validation"].ToString() != "Integer" || 
                !Parser.ToBool(row["editmode"])) {
                    ddl2.Items.Remove(
                        ddl2.Items.FindByValue(row["dbname"].ToString()));
                }
                // ddl drops attachment columns and preselects, once, the first other column that
                // holds text: a TextBox that is not an editable integer, a TextArea or a
                // RichTextBox.
                if (NgType.IsAttachment(row["type"].ToString()))
                    ddl.Items.Remove(
                        ddl.Items.FindByValue(row["dbname"].ToString()));
                else if (!assigned)
                    if ((row["type"].ToString() == "TextBox" && 
                    (row["validation"].ToString() != "Integer" || 
                    !Parser.ToBool(row["editmode"]))) ||
                    row["type"].ToString() == "TextArea" ||
                    row["type"].ToString() == "RichTextBox"){
                        C.Controls.ddl_SelectValue(
                            ddl, row["dbname"].ToString());
                        assigned = true;
                    }
            }
            // Hide ddl2, if only ID is available
            Table2.Rows[1].Visible = ddl2.Items.Count > 1;
            // Hide everything, default
            Table2.Rows[2].Visible = 
            Table2.Rows[3].Visible = false;

            mlb.DenyMove = true;
            mlb.Rows = 30;

            dt.Dispose(); dt = null;
        }
        lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[917], 
            user);
        C.Controls.Fill(lblText, 
            C.Html.RequiredField(user.Dictionary[971]), ddl);
        C.Controls.Fill(rfv, user.Dictionary[971]);
        C.Controls.Fill(lblSortOrder, 
            C.Html.RequiredField(user.Dictionary[917]), ddl2);
        C.Controls.Fill(rfv2, user.Dictionary[917]);
        mlb.SetMaxWidth();
        Validation.Setup(vs, user);

        // JavaScript
        StringBuilder sb = new StringBuilder();
        Client.JavaScript1(sb);
        C.Client.Images(sb, true, false, null, false, user);
        sb.Append("function lo() { docready = true; ");
        sb.Append(C.Client.Resize(Table1, false));
        sb.Append(" }");
        Client.JavaScript2(sb);
        lJavaScript.Text = sb.ToString();

        DomLib.Setup(Page);
    }

    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    override protected void OnInit(EventArgs e){
        InitializeComponent();
        base.OnInit(e);

        // user is set here, before Load fires, because HeaderTable.Init below and Page_Load both
        // dereference it.
        user = DravaTorUser.Current;

        // Header
        C.HeaderTable.Init(Table1, HeaderTable, hfHeader, 
            lblHeaderJavaScript, new string[]{ user.Dictionary[385] }, 
            new HtmlControls.HtmlTable[]{ Table2 }, null);
    }
    private void InitializeComponent(){
        this.bt.Click += new System.Web.UI.ImageClickEventHandler(this.bt_Click);
        this.btSave.Click += new System.EventHandler(this.btSave_Click);
        this.Load += new System.EventHandler(this.Page_Load);

    }

    private void bt_Click(object sender, System.Web.UI.ImageClickEventArgs e){
        DbConnection conn = new DbConnection(Conn.ConnectionString);
        conn.Open();

        DataTable prev = new DataTable();
        prev.Columns.Add("id");
        prev.Columns.Add("name");

        // Original SQL is unmodified
        string sql = HfValue1.Value;

        // Without an id in the query string, the kept SQL runs unchanged.
        if (Request.QueryString["id"] != null){
            
            FormInfo fi = new FormInfo(QS.Form, conn);

            if (fi.ID != 0){
                DataTable dt = 
                    Data.Get(
                        "SELECT pid FROM " + fi.DbName + 
                        " WHERE id = " + 
                        Parser.ToInt32(Request.QueryString["id"]), conn);
                        
                if (dt.Rows.Count != 0){
                    int pid = Parser.ToInt32(dt.Rows[0][0]);

                    if (pid != 0){
                        // For a record whose parent is 42, "t.pid IS NULL OR t.pid = 0)" becomes
                        // "t.pid = -1 OR t.pid = 42)"; a pid of 0 leaves the query as it is.
                        sql = sql.Replace(".pid IS NULL OR ", ".pid = -1 OR ")
                            .Replace(".pid = 0)", ".pid = " + pid + ")");
                    }

                }
            }
        }

        // Data
        DataTable ddt = C.HfValue.Kept(HfValue1.Value) ? Data.Get(sql, conn) : new DataTable();
        // A 150-character value keeps its first 97 characters, with "..." joined on, giving
        // exactly max = 100.
        int max = 100;
        foreach (DataRow dr in ddt.Rows){
            string text = dr[ddl.SelectedValue].ToString();
            if (text.Length > max) // Cut preview value
                text = user.Join("", 
                    text.Substring(0, max - 3), "...");

            prev.Rows.Add(
                dr["id"], 
                Html.RemoveTags(
                text.Replace("\r\n", " ")) // "\n" in text breaks the list
            );
        }
        mlb.SetAvailable(prev);
        // Every loaded record starts selected, so saving without changes numbers all listed
        // records from 1 to n in list order.
        mlb.SelectAll();

        // Rows 2 and 3 of Table2 were hidden on the first load and appear only once records have
        // been loaded.
        mlb.Visible = btSave.Enabled = Table2.Rows[2].Visible = 
            Table2.Rows[3].Visible = true;

        ddt.Dispose();  ddt = null;
        prev.Dispose(); prev = null;

        conn.Close();
        conn.Dispose();
    }

    private void btSave_Click(object sender, System.EventArgs e){
        if (!Validation.Validate(Page, vs, vsjs))   return;

        if (Sys.Demo)   C.Client.Close(Response);
        

        // With nothing selected, no database work is done, but the opener is still refreshed and
        // the window closed.
        ArrayList ptr = mlb.Selected;
        if (ptr.Count != 0){
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            // The saver is limited to the selected ids, and its newdata rows are matched to list
            // positions below.
            DataSaverSynchro ds = new DataSaverSynchro(QS.Form, 
                "id IN (" + Rights.Ids(ptr) + ")", user, conn);
            for (int i = 0; i < ptr.Count; i++){
                int index = Parser.ToInt32(ptr[i]);
                foreach (DataRow dr in ds.newdata.Rows)
                    if ((int)dr["id"] == index){
                        // Positions are one-based: for selected ids 7 and then 3, record 7 gets 1
                        // and record 3 gets 2. The break stops at the first row with that id.
                        dr[ddl2.SelectedValue] = i + 1;
                        break;
                    }
            }
            ds.Save(false, null, null, conn);

            // Thread
            SynchroThread t = new SynchroThread("Tree/SortOrder", user, conn);
            // The thread gets the same connection and is started after the save, before that
            // connection is closed.
            t.Start();

            conn.Close();
            conn.Dispose();
            ds.Dispose();   ds = null;
        }

        C.Client.RefreshOpener(Response, null);
        C.Client.Close(Response);
    }
}

}
