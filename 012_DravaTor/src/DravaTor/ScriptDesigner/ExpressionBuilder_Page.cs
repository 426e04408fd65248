/*
 * A popup page that edits an expression as a grid. Each row holds opening brackets, a left
 * operand, an operator, a right operand, closing brackets and an and/or connector. The page works
 * for a form and, when the query string gives one, a saved line. On the first request the grid is
 * filled from the database, or from the opener through the links HfTable when the line is 0. Each
 * grid edit (delete, insert, drag) reads the grid into a DataTable with SaveGrid, changes the
 * table, and rebuilds the grid with LoadGrid. Saving either stores the rows or sends them to the
 * opener. It then writes script that updates the opener's link text and tooltip, and closes the
 * window.
 */
using System;
using System.Web;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner {
public class ExpressionBuilder_Page : System.Web.UI.Page {
    protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
    protected System.Web.UI.WebControls.Table HeaderTable;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
    protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected System.Web.UI.HtmlControls.HtmlTable Table2;
    protected System.Web.UI.WebControls.Literal lTitle;
    protected System.Web.UI.WebControls.Label lblWait;
    protected System.Web.UI.WebControls.Button btSave;
    protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
    protected System.Web.UI.WebControls.Label lblEmpty;
    protected System.Web.UI.WebControls.Button btCondition;
    protected DravaTor.DragDrop DragDrop1;
    protected System.Web.UI.WebControls.Literal braA;
    protected System.Web.UI.WebControls.Literal ope;
    protected System.Web.UI.WebControls.Literal braB;
    protected System.Web.UI.WebControls.Literal ao;
    protected System.Web.UI.WebControls.DataGrid dg;
    protected System.Web.UI.WebControls.Literal cl;
    protected System.Web.UI.WebControls.Literal cr;
    protected System.Web.UI.WebControls.Literal ddjs;
    protected System.Web.UI.WebControls.Literal lJavaScript;
    protected DravaTor.HfTable links;
    private C.User user;

    /// <summary>
    /// View state is kept in Session under the full request URL, including the query string,
    /// instead of in the page. Two windows with the same URL would share one state.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium() {
        return Session[Request.Url.ToString()];
    }

    protected override void SavePageStateToPersistenceMedium(object viewState) {
        Session[Request.Url.ToString()] = viewState;
    }

    private void Page_Load(object sender, System.EventArgs e) {
        // Users without administrator rights have the window closed before anything is built.
        if (!user.AdministratorRights) C.Client.Close(Response);

        DbConnection conn = new DbConnection(C.Conn.ConnectionString);
        conn.Open();

        int form = C.QS.Form;
        // The variable count comes from the form when no line is given, otherwise from the line.
        int variableCount = C.QS.Line == 0 ? C.Script2.VariableCount(form, 0, conn): C.Script2.VariableCount(C.QS.Line, conn);
        // These template literals are filled on every request, postbacks included, before LoadGrid
        // uses them.
        C.QueryBuilder.FillBracketsA(braA);
        C.ExpressionBuilder.FillVariableXColumn(cl, form, false, variableCount, user, conn);
        C.QueryBuilder.FillOperator(ope, false, user);
        C.ExpressionBuilder.FillVariableXColumn(cr, form, true, variableCount, user, conn);
        C.QueryBuilder.FillBracketsB(braB);
        C.QueryBuilder.FillAndOr(ao, user);

        if (!this.Page.IsPostBack) {
            lblEmpty.Text = user.Dictionary[660];

            btCondition.Text = user.Dictionary[32];
            C.Client.SetWaitButton(ToolbarTable, 0, btCondition, lblWait, user);
            btSave.Text = user.Dictionary[819];
            C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

            // The condition button doubles as DragDrop1's insert-new-line button.
            DragDrop1.InsertNewLineButton = btCondition;

            if (C.QS.Line == 0) {
                Table1.Visible = false;

                links.GetFromOpener(true);
            }
            else {
                DataTable dt = Data.DataTable(C.ExpressionBuilder.Get(
                    C.QS.Line,
                    conn
                ));
                C.ExpressionBuilder.LoadGrid(dg, dt, lblEmpty, braA, cl, ope, cr, braB, ao, ddjs, user);
                // The null check guards the case where the DataTable is null.
                if (null != dt) {
                    dt.Dispose();
                    dt = null;
                }
            }

            // The templates are reduced only after the grid has been loaded with them.
            C.Controls.ddl_ReduceTemplates(dg, braA, cl, ope, cr, braB, ao);
        }
        else {
            if (C.QS.Line == 0) {
                Table1.Visible = true;
            }
        }

        // Build page

        lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[339], user);

        // The connection is closed before the script is built, because nothing after this point
        // reads the database.
        conn.Close();
        conn.Dispose();

        StringBuilder s = new StringBuilder();
        Client.JavaScript1(s);
        // The client function lo marks the document ready and resizes Table1.
        s.Append("function lo() { docready = true; " + C.Client.Resize(Table1, false) + " }");
        Client.JavaScript2(s);
        lJavaScript.Text = s.ToString();

        DravaTor.DomLib.Setup(Page);
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e) {
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        InitializeComponent();
        base.OnInit(e);
        // The user is read after base.OnInit. Page_Load and the click handlers all use this field.
        user = DravaTor.C.User.Current;

        DravaTor.C.HeaderTable.Init(
            Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[167] }, new HtmlTable[] { Table2 }, null
        );

        // These child-control button events are wired here, after InitializeComponent, rather than
        // inside the designer method.
        this.DragDrop1.Button.Click += new System.EventHandler(this.Button_Click);
        links.Button.Click += new EventHandler(this.Button1_Click);
    }
        
    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {    
        this.dg.ItemCommand += new DataGridCommandEventHandler(dg_ItemCommand);
        this.btCondition.Click += new System.EventHandler(this.btCondition_Click);
        this.btSave.Click += new System.EventHandler(this.btSave_Click);
        this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion

    private void dg_ItemCommand(object source, DataGridCommandEventArgs e) {
        if (e.CommandName == "Delete") {
            DataTable dt = C.ExpressionBuilder.SaveGrid(dg);
            // The row is removed by the grid item's index. This relies on SaveGrid returning rows
            // in the same order as the grid items.
            dt.Rows.RemoveAt(e.Item.ItemIndex);
            C.ExpressionBuilder.LoadGrid(dg, dt, lblEmpty, braA, cl, ope, cr, braB, ao, ddjs, user);
            C.Controls.ddl_ReduceTemplates(dg, braA, cl, ope, cr, braB, ao);
            dt.Dispose();
            dt = null;
        }
    }

    private void btCondition_Click(object sender, System.EventArgs e) {
        DataTable dt = C.ExpressionBuilder.SaveGrid(dg);
        // Unlike the delete and opener-load paths, this path does not call ddl_ReduceTemplates
        // after LoadGrid.
        DragDrop1.InsertNewLine(dt, dg);
        C.ExpressionBuilder.LoadGrid(dg, dt, lblEmpty, braA, cl, ope, cr, braB, ao, ddjs, user);
        dt.Dispose();
        dt = null;
    }

    private void btSave_Click(object sender, System.EventArgs e) {
        // The window is also closed in demo mode, so nothing is saved.
        if (!user.AdministratorRights || C.Sys.Demo) C.Client.Close(Response, Request.Url.ToString());

        DbConnection conn = new DbConnection(C.Conn.ConnectionString);
        conn.Open();

        DataTable dt = C.ExpressionBuilder.SaveGrid(dg);
        // With no line, the rows go back to the opener instead of the database.
        if (C.QS.Line == 0) {
            links.SendToOpener(Response, dt, false, user, conn);
        }
        else {
            C.ExpressionBuilder.Save(C.QS.Line, dt, conn);
        }

        StringBuilder s = new StringBuilder();
        C.Client.Scripts(s);
        Client.JavaScript1(s);
        Client.Try1(s);
        // The link's client ID comes from the query string and is JavaScript-encoded before it
        // goes inside quotes.
        string hlId = HttpUtility.JavaScriptStringEncode(Request.QueryString["hl"]);
        // The text choice mirrors the ExpressionBuilder control: 626 for zero rows, 578 otherwise.
        s.Append("innerText2(opener.document.getElementById('" + hlId + "'), '" + Client.Text(user.Dictionary[dt.Rows.Count == 0 ? 626: 578]) + "');");
        s.Append(C.ToolTip.UpdateOpener(hlId, C.ExpressionBuilder.Title(Data.ArrayList(dt), user, conn)));
        Client.Try2(s);
        Client.JavaScript2(s);
        Response.Write(s.ToString());

        dt.Dispose();
        dt = null;

        conn.Close();
        conn.Dispose();

        // The window closes after the script above has been written.
        C.Client.Close(Response, Request.Url.ToString());
    }

    private void Button_Click(object sender, System.EventArgs e) {
        DataTable dt = C.ExpressionBuilder.SaveGrid(dg);
        // DragDrop1 reorders the rows in the table before the grid is rebuilt.
        DragDrop1.Drag(dt);
        C.ExpressionBuilder.LoadGrid(dg, dt, lblEmpty, braA, cl, ope, cr, braB, ao, ddjs, user);
        dt.Dispose();
        dt = null;
    }

    private void Button1_Click(object sender, System.EventArgs e) {
        // links.Value supplies the rows passed from the opener.
        DataTable dt = links.Value;
        C.ExpressionBuilder.LoadGrid(dg, dt, lblEmpty, braA, cl, ope, cr, braB, ao, ddjs, user);
        C.Controls.ddl_ReduceTemplates(dg, braA, cl, ope, cr, braB, ao);
        dt.Dispose();
        dt = null;
    }

}
}
