/*
 * Shows a script line with no editable values. FillControl only sets up the row and stores its id,
 * and Save writes nothing. The label is entry 638 of the user's dictionary followed by "...".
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
	public class T22 : System.Web.UI.UserControl
	{
        protected HtmlTable Table1;
        protected Literal lID;
        protected Label lblText;
        protected HtmlGenericControl lbl;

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
            this.Load += new System.EventHandler(this.Page_Load);
		}

        private User user;
        private void Page_Load(object sender, System.EventArgs e)
		{
            lblText.Text = user.Join("", user.Dictionary[638], "...");
		}

        internal void FillControl(C.Script script, int i)
        {
            // null is passed in place of a delete button, because this control has none.
            script.SetupFirst(Table1, i, lbl, null);
            lID.Text = script.ID(i).ToString();
        }

        /// <summary>
        /// Left empty: this line has no fields to write.
        /// </summary>
        public void Save(DbCommand cmd)
        {
        }
	}
}
