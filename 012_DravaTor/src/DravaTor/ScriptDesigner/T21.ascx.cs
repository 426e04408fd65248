/*
 * Edits a script line that holds a single variable chosen from a select. The select's values are
 * the variable number with a "V" in front. FillControl selects "V" plus Var1, and Save strips that
 * first character before storing the number in var1. Page_Load re-applies the posted choice and
 * sets the label text.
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
	public class T21 : System.Web.UI.UserControl
	{
        protected HtmlTable Table1;
        protected Literal lID;
        protected HtmlGenericControl lbl;
        protected HtmlSelect ddl;
        protected Literal l;
        protected Label lblText;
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
            if (Page.IsPostBack)
            {
                DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Controls.ddl_SelectedValue(ddl));
            }
            // Set on every request, postback or not, from entry 361 of the user's dictionary.
            lblText.Text = user.Dictionary[361];
		}

        internal void FillControl(C.Script script, int i, Literal ddlVariable)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);
            DravaTor.C.Controls.ddl_Init(ddl);
            // For example, Var1 = 7 selects the entry "V7".
            DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + script.Var1(i), ddlVariable, l);
            l.Text = Client.JavaScript(l.Text);
            lID.Text = script.ID(i).ToString();
        }

        public void Save(DbCommand cmd)
        {
            string selected = DravaTor.C.Controls.ddl_SelectedValue(ddl);
            // "V7" becomes "7", which is stored as 7. An empty selection stays empty and is handed
            // to Parser.ToInt32 unchanged.
            if (selected.Length > 0) { selected = selected.Substring(1); }
            DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
            ds.Add("var1", Parser.ToInt32(selected));
            ds.Execute();
        }

        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            // Runs only for users with administrator rights and only when Sys.Demo is false.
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
