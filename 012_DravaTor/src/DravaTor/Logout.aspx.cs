/*
 * Logs the current session out while showing a small window that closes itself. Page_Load records
 * the logout for the session id, clears the session and starts a new one, after the labels have
 * been filled from the user captured in OnInit.
 */
#region Using directives

using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;

#endregion

namespace DravaTor
{
    /// <summary>
    /// Summary description for Logout.
    /// </summary>
    public class Logout : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.WebControls.Button bt;
        protected System.Web.UI.WebControls.Label lbl;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
       
        private DravaTor.C.User user;

        private void Page_Load(object sender, System.EventArgs e)
        {
            lbl.Text = user.Dictionary[547];
            bt.Text = user.Dictionary[140];
            bt.Attributes["onclick"] = "window.close(); return false;";

            DravaTor.C.Controls.SetGradient(Table1.Rows[1].Cells[0].Style);

            // The window is resized and then closed by script after 200 ms; the button closes it
            // at once.
            lJavaScript.Text = DravaTor.C.Client.JavaScript(DravaTor.C.Client.Resize(Table1, 0, 0, 0, 0, false, false) + " setTimeout('window.close();', 200);");
           
            DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();
            // The logout is recorded before the session contents are cleared.
            DravaTor.C.User.Logout(Session.SessionID, conn);
            conn.Close();
            conn.Dispose();
            DomLib.Setup(Page);

            Session.Clear();
            // A new session is started right after clearing, so later requests find fresh session
            // state.
            DravaTor.C.User.StartSession();
        }

        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
            // user is captured before Page_Load clears the session, so the labels use that user's
            // dictionary.
            user = DravaTor.C.User.Current;
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
