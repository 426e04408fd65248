/*
 * Shows a fixed-text script line that can only be deleted. FillControl sets up the row and stores
 * its id, and Page_Load sets the label to entry 770 of the user's dictionary. Save writes nothing.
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
	public class T24 : System.Web.UI.UserControl
	{
        protected HtmlTable Table1;
        protected Literal lID;
        protected Label lblText;
        protected HtmlGenericControl lbl;
        protected ImageButton ibDelete;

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

        internal void FillControl(C.Script script, int i)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);
            lID.Text = script.ID(i).ToString();
        }

        public void Save(DbCommand cmd)
        {
        }

        /// <summary>
        /// Opens its own connection and deletes the row by the id in lID. It clears both caches,
        /// then closes and disposes the connection before redirecting back with the page's scroll
        /// offsets. It does nothing for non-administrators or while Sys.Demo is true.
        /// </summary>
        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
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
