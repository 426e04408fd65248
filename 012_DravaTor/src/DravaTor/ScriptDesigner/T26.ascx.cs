/*
 * Edits a script line whose content lives entirely in an expression builder. FillControl loads the
 * builder for line i and the form, and Save hands the update to the builder instead of writing
 * sngscript columns itself. Page_Load sets the label to entry 770 of the user's dictionary.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	public class T26 : System.Web.UI.UserControl
	{
        protected Literal lID;
        protected HtmlTable Table1;
        protected ImageButton ibDelete;
        protected HtmlGenericControl lbl;
        protected ExpressionBuilder eb;
        protected Label lblText;

	    protected override void OnInit(EventArgs e)
	    {
	        //
	        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
	        //
	        InitializeComponent();
            base.OnInit(e);
            user = User.Current;
	    }

	    private void InitializeComponent()
		{   
            ibDelete.Click += new ImageClickEventHandler(ibDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private User user;
        private void Page_Load(object sender, System.EventArgs e)
		{
            lblText.Text = user.Dictionary[770];
		}

        internal void FillControl(C.Script script, int i, int form)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);
            // Receives the form number, the line id and the script's connection.
            eb.FillControl(form, script.ID(i), script.conn);
            eb.Width = 452;
            lID.Text = script.ID(i).ToString();
        }

        /// <summary>
        /// No DataSaver is used: eb.Update is the only write, keyed by the id in lID and run on the
        /// command's connection.
        /// </summary>
        public void Save(DbCommand cmd)
        {
            int id = Parser.ToInt32(lID.Text);
            eb.Update(id, cmd.Connection);
        }

        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            // Administrator-only and blocked while Sys.Demo is true. Caches are cleared after the
            // row is deleted, on the same connection.
            if (user.AdministratorRights && !Sys.Demo)
            {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                Script2.Delete(Parser.ToInt32(lID.Text), null, conn);
                C.QueryBuilder.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);
                conn.Close();
                conn.Dispose();
                Response.Redirect(C.DragDrop.Url(((Script.Script)Page).ScrollX, ((Script.Script)Page).ScrollY));
            }
        }
	}
}
