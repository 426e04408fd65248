/*
 * Edits a script line that holds only a comment and a link that opens a select popup. The page
 * calls FillControl with the loaded script and line index i. That call shapes the row through
 * SetupFirst, then fills the link text, its click and hover handlers, the comment box and the
 * hidden lID literal. Save reads the id back from lID, rebuilds the hover tooltip from the query
 * stored in sngscript, and writes the comment through DataSaver. The delete button removes the
 * line for administrators outside demo mode, clears caches and redirects back to the designer.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T29 : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected Comment c;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected System.Web.UI.WebControls.HyperLink hl;
        /// <summary>
        /// Current user, assigned in OnInit. FillControl, Save and ibDelete_Click read it for
        /// dictionary text, tooltips and the rights check, so they depend on OnInit having run.
        /// </summary>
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

        internal void FillControl(DravaTor.C.Script script, int i, int form)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);
            hl.Text = user.Dictionary[758] + " = A, B, C...";
            // The popup URL passes the line id, the form number and this link's client id as query
            // parameters; the trailing return false keeps the browser from following the link's
            // own target.
            hl.Attributes["onclick"] = DravaTor.C.Client.Open("Select2.aspx?line=" + script.ID(i) + "&form=" + form + "&hl=" + hl.ClientID, DravaTor.C.Client.OpenParameter_Scrollbars) + " return false;";
            hl.Attributes["onmouseover"] = DravaTor.C.ToolTip.OnMouseOver_Updatable(DravaTor.C.Select.Title2(script.ID(i), script.Query(i), user, script.conn));
            c.Value = script.Comment(i);
            c.Width = 508;
            // lID carries the line's database id across the postback; Save and ibDelete_Click
            // parse it back to find the sngscript row.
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
            // This control has no query editor, so the query is read from the sngscript row by id
            // on the caller's connection, and the hover tooltip is rebuilt from it.
            hl.Attributes["onmouseover"] = DravaTor.C.ToolTip.OnMouseOver_Updatable(DravaTor.C.Select.Title2(id, Data.ExecuteScalar2("SELECT query FROM sngscript WHERE id = " + id, cmd.Connection), user, cmd.Connection));
            DataSaver data = new DataSaver("sngscript", id, cmd);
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

                // The host page is cast to DravaTor.Script.Script to read its scroll offsets, so
                // this control can only sit on that page type; the redirect reloads the designer
                // at the same scroll position.
                Response.Redirect(DravaTor.C.DragDrop.Url(((DravaTor.Script.Script)Page).ScrollX, ((DravaTor.Script.Script)Page).ScrollY));
            }
        }
    }
}
