/*
 * Shows a news portlet. InitControl stores the settings, user and connection and sets the heading
 * from the portlet row's name. FillControl builds the menu table on the first request only. It
 * then has Div1.FillNews render the news from the view field's Default text, passing the
 * connection's client events.
 */
namespace DravaTor
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Controls = DravaTor.C.Controls;
    using DravaTor.C;

    public class PortletNews : UserControl
    {
        protected HtmlTable t0;
        protected HtmlGenericControl h4;
        protected HtmlTable t1;
        protected Div Div1;

        private C.ViewFieldInfo vfi;
        private DbConnection conn;
        private C.User user;

        private void Page_Load(object sender, System.EventArgs e)
        {
			// On the first request in flat design, hides the second cell of the first frame row
			// and the whole second row.
			if (!this.Page.IsPostBack && C.Sys.FlatDesign) t0.Rows[0].Cells[1].Visible = t0.Rows[1].Visible = false;
        }
        #region Web Form Designer generated code

		internal void InitControl(DataRow portlet, C.ViewFieldInfo vfi, C.User user, DbConnection conn)
		{
            h4.EnableViewState = false;
            // A DBNull name becomes an empty heading, because DBNull.ToString() returns an empty
            // string; unlike the chart portlet, no fallback text is used.
            h4.InnerHtml = Html.InNobr(portlet["name"].ToString());
            this.vfi = vfi;
            this.conn = conn;
			this.user = user;
		}

		internal void FillControl()
        {
            if (!this.Page.IsPostBack)
            {
                C.Client.InitMenuTable(t1, conn);
            }
			// FillNews runs on every call, including postbacks, while the menu table is built only
			// once.
			Div1.FillNews(vfi.Default, conn.ClientEvents);
		}

		protected override void OnInit(EventArgs e)
        {
			InitializeComponent();
			base.OnInit(e);
        }

		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion
	}
}
