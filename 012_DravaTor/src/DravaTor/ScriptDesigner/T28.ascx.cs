/*
 * Edits a script line made of an expression builder plus a NewRecord.aspx popup link. FillControl
 * loads the builder for line i and the form, sets the link text from entry 623 of the user's
 * dictionary, and attaches its click and tooltip. Save lets the builder write its update, then
 * rebuilds the tooltip. No sngscript columns are written here.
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
	public class T28 : System.Web.UI.UserControl
	{
        protected Literal lID;
        protected HtmlTable Table1;
        protected ImageButton ibDelete;
        protected HtmlGenericControl lbl;
        protected HyperLink hl;
        protected ExpressionBuilder eb;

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
            eb.Width =  452;
            hl.Text = user.Dictionary[623];
            hl.Attributes["onclick"] = Client.Open("NewRecord.aspx?line=" + script.ID(i) + "&form=" + form + "&hl=" + hl.ClientID, Client.OpenParameter_Scrollbars) + " return false;";
            hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(NewRecord.Title_Line(script.ID(i), user, script.conn));
            lID.Text = script.ID(i).ToString();
        }

        public void Save(DbCommand cmd)
        {
            int id = Parser.ToInt32(lID.Text);
            eb.Update(id, cmd.Connection);
            // Rebuilt after eb.Update on the same connection, so the tooltip is read after the
            // builder has written.
            hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(NewRecord.Title_Line(id, user, cmd.Connection));
        }

        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            // Requires administrator rights and Sys.Demo false. The redirect returns to the page's
            // saved scroll position.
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
