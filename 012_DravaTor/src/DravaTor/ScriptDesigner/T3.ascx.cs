/*
 * Edits a script line made of a query, a variable/column/value triple and a comment. FillControl
 * loads the stored query into the QueryBuilder and fills the triple and the comment from line i.
 * Along the way it passes the literal l to the child controls, and l's text is wrapped as
 * JavaScript at the end. Save first calls the QueryBuilder's Update, then writes query, var1,
 * col1, value1 and comment to the sngscript row named by lID. Delete uses the same administrator
 * and demo check as the other line controls, then clears caches and redirects.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T3 : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected Comment c;
        protected VariableXColumnXValue vcv;
        protected System.Web.UI.WebControls.Literal l;
        protected QueryBuilder qb;
        DravaTor.C.User user;

        // ----- Events -----------------------------------------------------
        /// <summary>
        /// Gets executed when the page loads. 
        /// </summary>
        /// <param name="sender">
        /// Source of the event.
        /// </param>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that contains the event data.
        /// </param>
        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        internal void FillControl(DravaTor.C.Script script, int i, int form, Literal ddlVCV)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);

            // The query is assigned before FillControl_Script, so the builder is filled from this
            // line's stored query.
            qb.Query = script.Query(i);
            qb.FillControl_Script("ScriptQuery", form, script.conn);
            // vcv reads the Var1, Col1 and Value1 slots and receives the shared option literal
            // ddlVCV along with l; Save writes it back to the same three columns.
            vcv.FillControl(script.Var1(i), script.Col1(i), 0, script.Value1(i), null, ddlVCV, l);
            c.Value = script.Comment(i);
            c.Width = 508;
            // Runs after every fill call that was given l, so whatever text they left in it is
            // wrapped once.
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
            int id = Parser.ToInt32(lID.Text);
            // qb.Update runs on the caller's connection before qb.Query is read for the row, so
            // the saved query is the builder's state after its update.
            qb.Update(cmd.Connection);
            DataSaver data = new DataSaver("sngscript", id, cmd);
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

                // Returns to the designer page at its current scroll offsets; the cast requires
                // the host page to be DravaTor.Script.Script.
                Response.Redirect(DravaTor.C.DragDrop.Url(((DravaTor.Script.Script)Page).ScrollX, ((DravaTor.Script.Script)Page).ScrollY));
            }
        }
    }
}
