/*
 * A login form user control whose frame is shown on the first request only when the current user's
 * ID is 2. The button posts the name from the combo box and the password to User.Login. An empty
 * reply after stripping its "OK\r\n" prefix counts as success, and the control then hides itself
 * and redirects frames. Host pages read the frame table through Table and button postbacks through
 * IsPostBack2.
 */
#region Using directives

using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;

#endregion

namespace DravaTor
{
    /// <summary>
    ///		Summary description for Login.
    /// </summary>
    public class Login : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable TableFrame;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.WebControls.Literal br;
        protected System.Web.UI.WebControls.Label lbl;
        protected System.Web.UI.WebControls.Label message;
        protected System.Web.UI.WebControls.TextBox tb;
        protected System.Web.UI.WebControls.Literal js;
        protected System.Web.UI.HtmlControls.HtmlGenericControl l;
        protected System.Web.UI.HtmlControls.HtmlGenericControl p;
        protected System.Web.UI.WebControls.Button bt;
        protected ComboBox cb;

        private DravaTor.C.User user;

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack && DravaTor.C.Sys.FlatDesign)
            {
                // In flat design, the second cell of the first row and the whole second row of the
                // frame are hidden.
                TableFrame.Rows[0].Cells[1].Visible = TableFrame.Rows[1].Visible = false;
            }
            if (!Page.IsPostBack)
            {
                // The assignment sets the frame's visibility and also decides whether the login
                // inputs get wired.
                if (TableFrame.Visible = user.ID == 2)
                {
                    cb.Width = 160; cb.MaxLength = 50;
                    // The combo is filled from a cookie. Enter in either box clicks bt, and Tab
                    // moves from the name box to the password box.
                    DravaTor.C.User.FillCookie(cb, Context);
                    DravaTor.C.Client.ActivateClick(DravaTor.C.Client.Event.Set, cb.TextBox, null, bt);
                    DravaTor.C.Client.NextTab(DravaTor.C.Client.Event.Set, cb.TextBox, tb);
                    DravaTor.C.Client.ActivateClick(DravaTor.C.Client.Event.Set, tb, null, bt);
                }
            }
            DravaTor.C.Controls.Fill(l, user.Dictionary[1015], cb);
            DravaTor.C.Controls.Fill(p, DravaTor.C.Html.InNobr(user.Dictionary[725]), tb);

            lbl.Text = user.Dictionary[542];
            br.Text = DravaTor.C.Columns.Space.Middle();
            bt.Text = user.Dictionary[545];
           
            // Focus goes to the name box when no name is filled in, otherwise to the password box.
            js.Text = DravaTor.C.Client.JavaScript(DravaTor.C.Client.Focus(cb.Value == "" ? cb.TextBox : tb));
        }

        public System.Web.UI.HtmlControls.HtmlTable Table { get { return TableFrame; } }

        /// <summary>
        /// IsPostBack2 is true when the postback was raised by bt, as decided by Client.IsPostBack.
        /// </summary>
        public bool IsPostBack2 { get { return DravaTor.C.Client.IsPostBack(bt); } }

        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.bt.Click += new System.EventHandler(this.bt_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void bt_Click(object sender, System.EventArgs e)
        {
            DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();
            // The reply is either a message to show or "OK\r\n" followed by script.
            string m = DravaTor.C.User.Login(cb.Value, tb.Text, true, true, user, conn);         
            if(m.StartsWith("OK\r\n"))
            {
                // The 4-character "OK\r\n" prefix is stripped, and the rest is registered as a
                // script block. For example, "OK\r\nx();" becomes "x();". Clearing m marks
                // success.
                Page.RegisterClientScriptBlock("Login", DravaTor.C.Client.JavaScript(m.Substring(4)));
                m = "";
            }
            conn.Close();
            conn.Dispose();

            message.Text = m;
            if (message.Text.Length == 0)
            {
                TableFrame.Visible = false;
                // user is read again because a successful login changes the current user.
                user = DravaTor.C.User.Current;
                // With a record id in the query string, the header, menu and main frames are
                // redirected. Administrators get the form toolbar in the menu frame. Otherwise
                // only the header goes to Header.aspx, and jsWait2() runs.
                if (DravaTor.C.QS.ID != 0)
                {
                    DravaTor.C.Client.Redirect(Page, "header", null);
                    if (user.AdministratorRights) { DravaTor.C.Client.Redirect(Page, "menu", "Form_ToolBar.aspx?form=" + DravaTor.C.QS.Form + "&refresh="); }
                    else { DravaTor.C.Client.Redirect(Page, "menu", null); }
                    DravaTor.C.Client.Redirect(Page, "main", null);
                }
                else
                {
                    DravaTor.C.Client.Redirect(Page, "header", "Header.aspx");
                    Page.RegisterClientScriptBlock("Login_jsWait", DravaTor.C.Client.JavaScript("jsWait2();"));
                }
            }
            else if(message.Text == user.Dictionary[677])
            {
                // The Dictionary[677] message sends the whole window to Licences.aspx and ends the
                // response.
                DravaTor.C.Client.RedirectTop(Response, "Licences.aspx", true);
                Response.End();
            }
        }
    }
}
