/*
 * Shows a portlet with a dropdown, a combo box, a text box and a button that sends their values
 * through MobileNumber.Send, with any result shown in the message label. The host calls
 * InitControl with the portlet row, user and connection, then FillControl. Load reads the stored
 * user for its labels, so InitControl must run before this control's Load fires.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public class PortletSMS : System.Web.UI.UserControl
    {
        protected HtmlTable t0;
        protected TextBox tb;
        protected DropDownList ddl;
        protected Button bt;
        protected Label message;
        protected HtmlGenericControl s;
        protected HtmlGenericControl r;
        protected HtmlGenericControl m;
        protected HtmlGenericControl h4;
        protected HtmlTable t1;

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack && Sys.FlatDesign)
            {
                // In flat design, and only on the first request, hides the second cell of t0's
                // first row and the whole second row.
                t0.Rows[0].Cells[1].Visible = t0.Rows[1].Visible = false;
            }

            cb.Width = 122;
            
            // Each call pairs a caption element with the input it labels, taking the caption text
            // from the user's dictionary.
            DravaTor.C.Controls.Fill(s, user.Dictionary[863], ddl);
            DravaTor.C.Controls.Fill(r, user.Dictionary[763], cb);
            DravaTor.C.Controls.Fill(m, user.Dictionary[566], tb);

            bt.Text = user.Dictionary[859];
        }

        internal void InitControl(DataRow portlet, User user, DbConnection conn)
        {
            // portlet name
            h4.EnableViewState = false;
            h4.InnerHtml = Html.InNobr(portlet["name"].ToString());

            this.conn = conn;
            this.user = user;
        }
        
        // after init controls
        internal void FillControl()
        {
            if (!Page.IsPostBack)
            {
                // The menu table is built only on the first request, but MobileNumber.FillControl
                // below runs on every request.
                Client.InitMenuTable(t1, conn);
            }

            MobileNumber.FillControl(ddl, cb, tb, user, conn);
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
            this.bt.Click += new System.EventHandler(this.bt_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        DbConnection conn;
        User user;

        private void bt_Click(object sender, System.EventArgs e)
        {
            MobileNumber.Send(ddl, cb, tb, message, user);
        }

        protected ComboBox cb;
    }
}
