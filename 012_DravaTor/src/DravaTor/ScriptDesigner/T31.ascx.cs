/*
 * Edits a script line that holds an expression, a query, a variable/column/value triple and a
 * comment. FillControl fills the ExpressionBuilder by form and line id, the QueryBuilder from the
 * stored query, and the triple from Var1/Col1/Value1, then wraps the text collected in l. Save
 * updates the expression by line id and updates the query builder, both on the caller's
 * connection, before writing query, var1, col1, value1 and comment to sngscript. Deletion needs
 * administrator rights outside demo mode.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T31 : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected Comment c;
        protected VariableXColumnXValue vcv;
        protected System.Web.UI.WebControls.Literal l;
        protected QueryBuilder qb;
        protected ExpressionBuilder eb;
        DravaTor.C.User user;

        // ----- Events -----------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        internal void FillControl(DravaTor.C.Script script, int i, int form, Literal ddlVCV)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);

            // The expression builder is keyed by form and line id, not by a Script accessor, and
            // is given script.conn for its own loading.
            eb.FillControl(form, script.ID(i), script.conn);
            eb.Width = 452;
            qb.Query = script.Query(i);
            qb.FillControl_Script("ScriptQuery", form, script.conn);
            vcv.FillControl(script.Var1(i), script.Col1(i), 0, script.Value1(i), null, ddlVCV, l);
            c.Value = script.Comment(i);
            c.Width = 150;
            l.Text = Client.JavaScript(l.Text);
            lID.Text = script.ID(i).ToString();
        }

        // ----- Methods -------------------------------------------
        #region Web Form Designer generated code
        override protected void OnInit(System.EventArgs e)
        {
            //
            //CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        public void Save(DbCommand cmd)
        {
            // The line id is parsed once and used by both the expression update and the DataSaver
            // row.
            int scriptLine = Parser.ToInt32(lID.Text);
            // The expression is handed to eb.Update with the line id and is not added to
            // DataSaver, so its storage is left to the builder.
            eb.Update(scriptLine, cmd.Connection);
            // qb.Update must run before qb.Query is read below, so the saved query reflects the
            // builder's update.
            qb.Update(cmd.Connection);
            DataSaver data = new DataSaver("sngscript", scriptLine, cmd);

            data.Add("query", qb.Query);
            data.Add("var1", vcv.Variable);
            data.Add("col1", vcv.Column);
            data.Add("value1", vcv.Value);
            data.Add("comment", c.Value);
            data.Execute();
        }

        private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            // ----- Autorisation ?
            if (user.AdministratorRights && DravaTor.C.Sys.Demo == false)
            {
                // ----- Supprimer --------
                DbConnection cnx = new DbConnection(DravaTor.C.Conn.ConnectionString);
                cnx.Open();

                DravaTor.C.Script2.Delete(Parser.ToInt32(lID.Text), null, cnx);
                DravaTor.C.QueryBuilder.ClearCache(true, cnx);
                DravaTor.C.Script.ClearCache(true, cnx);

                cnx.Close();
                cnx.Dispose();

                // Reloads the designer at the host page's scroll offsets; the cast requires that
                // page to be DravaTor.Script.Script.
                Response.Redirect(DravaTor.C.DragDrop.Url(((DravaTor.Script.Script)Page).ScrollX, ((DravaTor.Script.Script)Page).ScrollY));
            }
        }
    }
}
