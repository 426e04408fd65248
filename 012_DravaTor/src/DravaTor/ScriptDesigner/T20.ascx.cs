/*
 * Edits a script line built from an expression builder and a query builder. FillControl loads both
 * from line i and the form number. Save first lets each builder write its own update over the
 * command's connection, then stores qb.Query in the line's sngscript row. The delete button
 * removes the row and returns to the same scroll position.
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
	public class T20 : System.Web.UI.UserControl
	{
        protected Literal lID;
        protected HtmlTable Table1;
        protected ImageButton ibDelete;
        protected HtmlGenericControl lbl;
        protected ExpressionBuilder eb;
        protected QueryBuilder qb;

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
        }

        internal void FillControl(C.Script script, int i, int form)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);
            eb.FillControl(form, script.ID(i), script.conn);
            eb.Width = 452;
            // The display text, taken from entry 258 of the user's dictionary, and the line's
            // stored query are set before FillControl_Script is called with "DeleteQuery".
            qb.OverrideText = user.Dictionary[258];
            qb.Query = script.Query(i);
            qb.FillControl_Script("DeleteQuery", form, null);
            qb.Width =  167;
            lID.Text = script.ID(i).ToString();
        }

        public void Save(DbCommand cmd)
        {
            // qb.Query is read after qb.Update, so the saved column holds whatever value the
            // update leaves in it.
            int id = Parser.ToInt32(lID.Text);
            eb.Update(id, cmd.Connection);
            qb.Update(cmd.Connection);

            DataSaver ds = new DataSaver("sngscript", id, cmd);
            ds.Add("query", qb.Query);
            ds.Execute();
        }

        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            // Admin-only and blocked while Sys.Demo is true. The redirect ends the request after
            // the connection is closed.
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
