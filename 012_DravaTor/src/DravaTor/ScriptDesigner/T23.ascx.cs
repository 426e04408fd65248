/*
 * Edits a script line that stores a comment and links to a Select.aspx popup. FillControl wires
 * the link to open that page with the line id, form number and the link's client id. It also sets
 * a tooltip built by C.Select.Title from the line's query. Save refreshes that tooltip, then
 * writes only the comment column.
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
	public class T23 : System.Web.UI.UserControl
	{
        protected HtmlTable Table1;
        protected Literal lID;
        protected ImageButton ibDelete;
        protected HtmlGenericControl lbl;
        protected Comment c;
        protected HyperLink hl;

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
            hl.Text = "A, B, C... = " + user.Dictionary[758];
            hl.Attributes["onclick"] = Client.Open("Select.aspx?line=" + script.ID(i) + "&form=" + form + "&hl=" + hl.ClientID, Client.OpenParameter_Scrollbars) + " return false;";
            hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(C.Select.Title(script.ID(i), script.Query(i), user, script.conn));
            c.Value = script.Comment(i);
            c.Width = 508;
            lID.Text = script.ID(i).ToString();
        }

        public void Save(DbCommand cmd)
        {
            int line = Parser.ToInt32(lID.Text);
            // The query is read from the sngscript row itself, so the tooltip reflects what is
            // stored at save time rather than what FillControl saw. The query column is not
            // written here.
            hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(C.Select.Title(line, Data.ExecuteScalar2("SELECT query FROM sngscript WHERE id = " + line, cmd.Connection), user, cmd.Connection));
            DataSaver ds = new DataSaver("sngscript", line, cmd);
            ds.Add("comment", c.Value);
            ds.Execute();
        }

        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            // Blocked unless the user has administrator rights and Sys.Demo is false. The redirect
            // keeps the page's scroll offsets.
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
