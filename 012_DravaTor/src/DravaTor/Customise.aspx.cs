/*
 * Lets a user choose which columns a query shows and, with administrator rights, apply that choice
 * to selected users and groups. On the first load, and only when QS.QID is not zero, it fills the
 * column list with every column and preselects the ones now visible; the user list is filled only
 * for administrators. View state is kept in the session under vsname. Both save buttons call Save,
 * which rewrites each user's rows in susers_vfc inside its own transaction, then refresh the
 * opener and close the window.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web.UI;
using DravaTor.C;
using HtmlControls = System.Web.UI.HtmlControls;
using WebControls = System.Web.UI.WebControls;
using DravaTorUser = DravaTor.C.User;

namespace DravaTor {
public class Tree_Customise : Page {
    /// <summary>
    /// Session key for the page's view state; both click handlers also pass it to Client.Close.
    /// </summary>
    private const string vsname = "VSTC";
    #region ' Web Form Designer Generated Code '
    protected HtmlControls.HtmlTable Table1;
    protected WebControls.Table HeaderTable;
    protected HtmlControls.HtmlInputHidden hfHeader;
    protected WebControls.Label lblHeaderJavaScript;
    protected WebControls.Literal lTitle;
    protected WebControls.Label lblWait;
    protected HtmlControls.HtmlTable ToolbarTable;
    protected HtmlControls.HtmlGenericControl lblColumns;
    protected WebControls.Literal lTitleText;
    protected HtmlControls.HtmlTable Table2;
    protected HtmlControls.HtmlGenericControl lblUsers;
    protected WebControls.Button btSave;
    protected WebControls.Button btSave2;
    protected HtmlControls.HtmlTable TableButtons;
    protected MultiListBox mlb;
    protected HtmlControls.HtmlTable Table3;
    protected WebControls.Literal lJavaScript;
    protected MultiListBox mlbu;

    /// <summary>
    /// These two overrides must use the same key, or a postback would restore no view state.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium() 
        { return Session[vsname]; }
    
    protected override void SavePageStateToPersistenceMedium(
        object viewState) 
        { Session[vsname] = viewState; }


    #endregion

    /// <summary>
    /// Set in OnInit, which runs before Page_Load and the click handlers, so all of them can use
    /// it.
    /// </summary>
    private DravaTorUser user;

    private void Page_Load(object sender, System.EventArgs e){
        if (!Page.IsPostBack){
            // When QID is 0 the table is hidden and no database work is done.
            Table1.Visible = QS.QID != 0;
            if (Table1.Visible){
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                C.QueryBuilder qb = new C.QueryBuilder(QS.QID, user, conn);

                // Texts
                btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, 
                    lblWait, user);
                // The assignment inside the condition sets the button's visibility, and that same
                // value decides whether its text, wait handling and user list are set up.
                if ((btSave2.Visible = user.AdministratorRights || 
                        user.LikeAdministrator)){
                    btSave2.Text = user.Dictionary[828];
                    C.Client.SetWaitButton(
                        ToolbarTable, 0, btSave2, lblWait, user);
                    Rights.FillGroupsUsers(mlbu, conn);
                }

                // Data
                DataTable all = ColumnInfo.Get(qb, true, true, user, conn);
                // The full table supplies the choices, and this table supplies the preselection
                // through its columnid field.
                DataTable visible = ColumnInfo.Columns(qb, 2, 
                    true, false, false, user, conn);

                // mlb
                mlb.SetAvailable(all);
                // These entries are added after SetAvailable, so they join the full column list.
                mlb.InsertInternalIDToAvailable();
                mlb.InsertSpaceToAvailable();
                mlb.SelectValue(visible, "columnid");

                qb.Dispose();   qb = null;
                all.Dispose();  all = null;
                visible.Dispose(); visible = null;

                conn.Close();
                conn.Dispose();
            }
        }

        // This runs on every request, postbacks included, unlike the data loading above.
        lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[222], 
            user); 
        C.Controls.Fill(lblColumns, user.Dictionary[155], mlb);
        C.Controls.Fill(lblUsers, user.Dictionary[828], mlbu);

        // JavaScript
        StringBuilder sb = new StringBuilder();
        Client.JavaScript1(sb);
        C.Client.Images(sb, true, false, null, false, user);
        // Builds the client function lo, which sets docready and then runs the resize script for
        // Table1.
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

        // Must be set before the header is built, because the header titles come from this user's
        // dictionary.
        user = DravaTorUser.Current;

        // User
        Table3.Visible = user.AdministratorRights || user.LikeAdministrator;

        // Header
        C.HeaderTable.Init(Table1, HeaderTable, hfHeader, 
            lblHeaderJavaScript, new string[]{ user.Dictionary[283],
            user.Dictionary[828] }, 
            new HtmlControls.HtmlTable[]{ Table2, Table3 },
            TableButtons);
    }
    private void InitializeComponent(){
        this.btSave2.Click += new System.EventHandler(this.btSave2_Click);
        this.btSave.Click += new System.EventHandler(this.btSave_Click);
        this.Load += new System.EventHandler(this.Page_Load);

    }

    /// <summary>
    /// Writes the selected columns for every user id in items over one shared connection and
    /// command, with one transaction per user; when rebuildRights is set, items is first passed
    /// through SeparateUsers and RebuildRights runs after all users are written.
    /// </summary>
    private void Save(ArrayList items, bool rebuildRights){
        // Colums
        DbConnection conn = new DbConnection(Conn.ConnectionString);
        conn.Open();

        // Users
        if (rebuildRights){
            items = Rights.SeparateUsers(items, conn);
        }


        DbCommand comm = new DbCommand(conn);

        C.QueryBuilder qb = new C.QueryBuilder(QS.QID, user, conn);
        // Read once, so every user receives the same column list in the same order.
        ArrayList columns = mlb.Selected;

        for (int i = 0; i < items.Count; i++){
            int userid = (int)items[i];
            // Ids of zero are skipped and produce no rows.
            if (userid == 0) continue;

            // We do not save a user if 'use default settings' is selected
            // and the default columns are same as user's. Because if we'd
            // save it, then changes of default columns would not be 
            // propagated to the user.
            if (userid == user.ID){
                // This check covers only the current user's own id; every other id in items is
                // always written.
                if (Rights.Ids(
                        ColumnInfo.Columns(
                            Data.Hashtable(
                                ColumnInfo.Columns(qb.ID.ToString(), 
                                    user, conn), 
                                "query", "ctype"), 
                            qb, 2, true, false, false, user, conn), 
                        "columnid") ==
                        Rights.Ids(columns)) continue;
            }

            #region '   Transaction   '

            // The delete and the inserts for one user succeed or fail together; on an error they
            // are rolled back, so that user keeps the earlier rows, and ThrowException is called.
            comm.Transaction = conn.BeginTransaction();
            try{
                // Delete previous columns for the user.
                comm.CommandText = @"DELETE FROM susers_vfc WHERE userid = " 
                    + userid + " AND query = " + qb.ID;
                comm.ExecuteNonQuery();
                // Insert new columns for the user.
                for (int j = 0; j < columns.Count; j++){
                    // Insert
                    comm.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" 
                        + userid + ", " + qb.ID + ", 0, " + (j + 1) + 
                        ", 2, " + Parser.ToInt32(columns[j]) + ", 'True')";
                    comm.ExecuteNonQuery();
                }

                comm.Transaction.Commit();
            }
            catch(Exception ex){
                comm.Transaction.Rollback();
                comm.ThrowException(ex, conn);
            }

            #endregion
        }

        // The command is disposed only after the loop because it is reused for every user.
        comm.Dispose();

        // Rebuild
        if (rebuildRights) 
            new ColumnInfo2().RebuildRights();

        qb.Dispose();   qb = null;

        conn.Close();
        conn.Dispose();
    }
    

    /// <summary>
    /// Saves only for the current user, with no rights rebuild; in demo mode it neither saves nor
    /// refreshes but still closes the window.
    /// </summary>
    private void btSave_Click(object sender, System.EventArgs e){
        #region ' Demo '

        if (!Sys.Demo){
            ArrayList items = new ArrayList();
            items.Add(user.ID);
            Save(items, false);

            C.Client.RefreshOpener(Response, null);
        }

        C.Client.Close(Response, vsname);

        #endregion
    }
    /// <summary>
    /// Saves for each user selected in mlbu and rebuilds rights afterwards.
    /// </summary>
    private void btSave2_Click(object sender, System.EventArgs e){
        if (!Sys.Demo){
            Save(mlbu.Selected, true);

            C.Client.RefreshOpener(Response, null);
        }
        C.Client.Close(Response, vsname);
    }
}

}
