/*
 * Edits a script line that holds an expression, a link to the select popup and a comment.
 * FillControl fills the ExpressionBuilder by form and line id, gives the link its dictionary text,
 * popup handler and query tooltip, then sets the comment and the hidden id. Save updates the
 * expression on the caller's connection, refreshes the tooltip from the query stored in sngscript,
 * and writes only the comment through DataSaver. Deletion requires administrator rights outside
 * demo mode, clears the query and script caches, and redirects back to the designer.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T33 : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected Comment c;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected System.Web.UI.WebControls.HyperLink hl;
        /// <summary>
        /// Set in OnInit and read for the dictionary text, the tooltip title and the delete rights
        /// check.
        /// </summary>
        DravaTor.C.User user;
        protected ExpressionBuilder eb;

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

            // The builder is keyed by form and line id and uses script.conn; its width is set
            // right after filling.
            eb.FillControl(form, script.ID(i), script.conn);
            eb.Width = 452;
            hl.Text = user.Dictionary[758] + " = A, B, C...";
            // The popup URL passes the line id and form number; return false stops the browser
            // from following the link's own target.
            hl.Attributes["onclick"] = DravaTor.C.Client.Open("Select2.aspx?line=" + script.ID(i) + "&form=" + form, DravaTor.C.Client.OpenParameter_Scrollbars) + " return false;";
            hl.Attributes["onmouseover"] = DravaTor.C.ToolTip.OnMouseOver_Updatable(DravaTor.C.Select.Title2(script.ID(i), script.Query(i), user, script.conn));
            c.Value = script.Comment(i);
            c.Width = 337;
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
            // The expression is saved first, then the tooltip is rebuilt and the comment written,
            // all through cmd.Connection.
            eb.Update(id, cmd.Connection);
            // The query is read back from the sngscript row by id, since no control here holds it,
            // so the tooltip shows the stored query after the postback.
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

                // Reloads the designer at the host page's scroll offsets; the cast requires a
                // DravaTor.Script.Script host page.
                Response.Redirect(DravaTor.C.DragDrop.Url(((DravaTor.Script.Script)Page).ScrollX, ((DravaTor.Script.Script)Page).ScrollY));
            }
        }
    }
}
