/*
 * Shows a mailbox list in a portlet grid with paging, a page-size choice, refresh and delete.
 * InitControl stores the settings, user and connection. FillControl sets up the paging defaults,
 * the new-message link, the tooltips and a client script, then loads the grid through Update. Each
 * button handler changes the page index, the page size or the delete list and then calls Update,
 * which passes all the related controls to one dg.FillEmail call. Page_Load reads the stored user,
 * so InitControl must run before the Load event.
 */
namespace DravaTor
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Text;
    using Controls = DravaTor.C.Controls;
    using DravaTor.C;

	public class PortletEmail : UserControl
    {
        protected HtmlTable t0;
        protected HtmlTable t1;
        protected Literal lJavaScript;
        protected Literal lPage;
        protected ImageButton imlp;
        protected ImageButton imnp;
        protected ImageButton impp;
        protected ImageButton imfp;
        protected DropDownList rpp;
        protected Literal l;
        protected ImageButton ibDelete;
        protected ImageButton ibRefresh;
        protected HyperLink hlNew;
        protected HtmlTable t2;
        protected HtmlInputHidden hf;
        protected HtmlGenericControl h4;
        protected Button btRefresh;
        protected Literal lCount;
        protected HtmlGrid dg;

        private C.ViewFieldInfo vfi;
        private DbConnection conn;
        private C.User user;

        private void Page_Load(object sender, System.EventArgs e)
        {
			if (!this.Page.IsPostBack && C.Sys.FlatDesign) t0.Rows[0].Cells[1].Visible = t0.Rows[1].Visible = false;
			ibRefresh.ToolTip = user.Dictionary[773];
			// Both refresh buttons run jsWait() on the client before posting back.
			ibRefresh.Attributes["onclick"] = btRefresh.Attributes["onclick"] = "jsWait();";
        }
        #region Web Form Designer generated code

		internal void InitControl(C.ViewFieldInfo vfi, C.User user, DbConnection conn)
        {
            h4.EnableViewState = false;
            // The heading is always dictionary entry 445, whatever the portlet row is named.
            h4.InnerHtml = Html.InNobr(user.Dictionary[445]);
			this.vfi = vfi;
            this.conn = conn;
			this.user = user;
        }

		internal void FillControl()
        {
            C.Client.InitMenuTable(t2, null, true, conn);
            // The link carries the current app group and the view page in its query string.
            hlNew.NavigateUrl = "Mailbox/NewMessage.aspx?appgroup=" + C.QS.AppGroup + "&viewpage=" + vfi.ViewPage;
			hlNew.ToolTip = user.Join("", user.Dictionary[199], "...");
            hlNew.Attributes["onclick"] = "jsWait();";

		    // The grid starts on the first page with ten rows, sorted on column 7 in descending
		    // order.
		    dg.CurrentPageIndex = 0;
		    dg.PageSize = 10;
            dg.SortColumn = 7;
            dg.SortDirection = "DESC";
            dg.ShowFooter = vfi.ShowFooter;
            dg.ShowToolTip = vfi.ShowToolTip;

			C.QueryBuilder.FillRpp(rpp, dg.PageSize);
			// Changing the page-size list clicks btRefresh, whose handler reads the new size.
			rpp.Attributes["onchange"] = C.Client.ddl_ClickButton(btRefresh);
            C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, true);

            StringBuilder js = new StringBuilder();
            Client.JavaScript1(js);
            // Emits a client function named after the heading's ClientID plus _Go, so each portlet
            // gets its own function name. The function cancels bubbling of the event and calls
            // jsWait with the message page URL, adding the a and m values it receives.
            js.Append("function "); js.Append(h4.ClientID); js.Append("_Go(a, m, e) { cancelBubble2(e); return jsWait('Mailbox/Message.aspx?appgroup="); js.Append(C.QS.AppGroup); js.Append("&viewpage="); js.Append(vfi.ViewPage); js.Append("&query="); js.Append(vfi.Query); js.Append("&a=' + a + '&m=' + m); }");
            Client.JavaScript2(js);
            this.lJavaScript.Text = js.ToString();
			imfp.ToolTip = user.Dictionary[357];
			impp.ToolTip = user.Dictionary[747];
			imnp.ToolTip = user.Dictionary[645];
			imlp.ToolTip = user.Dictionary[507];
			// The initial load passes no delete list.
			this.Update(null);
		}

		internal void Update(string[] delete)
		{
            // The heading, paging buttons, counter literals, hidden field and row 2 of t1 all go
            // to FillEmail along with any ids to delete.
            dg.FillEmail(null, null, null, t1, h4, null, ibDelete, lCount, t1.Rows[2], lPage, null, null, l, hf, imfp, impp, imnp, imlp, delete, user, conn);
		}

		protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
			base.OnInit(e);
			// lbt belongs to the grid, so its Click handler is hooked up here after base.OnInit
			// rather than in InitializeComponent.
			dg.lbt.Click += new EventHandler(this.lbt_Click);
		}

        private void InitializeComponent()
        {
            this.btRefresh.Click += new EventHandler(this.btRefresh_Click);
            this.ibRefresh.Click += new ImageClickEventHandler(this.ibRefresh_Click);
            this.ibDelete.Click += new ImageClickEventHandler(this.ibDelete_Click);
            this.imfp.Click += new ImageClickEventHandler(this.imfp_Click);
            this.impp.Click += new ImageClickEventHandler(this.impp_Click);
            this.imnp.Click += new ImageClickEventHandler(this.imnp_Click);
            this.imlp.Click += new ImageClickEventHandler(this.imlp_Click);
            this.Load += new EventHandler(this.Page_Load);
        }

        #endregion

		private void lbt_Click(object sender, EventArgs e)
		{
			// The page size is read again from the drop-down before the refill.
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			this.Update(null);
        }
		
		private void btRefresh_Click(object sender, EventArgs e)
        {
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			this.Update(null);
		}

		private void ibRefresh_Click(object sender, ImageClickEventArgs e)
		{
			// Passes null EventArgs, which btRefresh_Click does not read.
			this.btRefresh_Click(sender, null);
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            dg.CurrentPageIndex = 0; 
            // hf holds tab-separated values, so "12\t15" becomes {"12","15"}. An empty field gives
            // null, which Update treats the same as the calls that delete nothing.
            string[] delete = hf.Value == "" ? null : hf.Value.Split(System.Convert.ToChar(9));
			this.Update(delete);
		}

		private void imfp_Click(object sender, ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0; 
			this.Update(null); 
		}

		private void impp_Click(object sender, ImageClickEventArgs e)
		{
			// The page index is kept at 0 on the first page, so it never goes negative here.
			if (dg.CurrentPageIndex > 0)
			{
				dg.CurrentPageIndex--;
			}
			this.Update(null);
		}

		private void imnp_Click(object sender, ImageClickEventArgs e)
		{
			dg.CurrentPageIndex++;
			this.Update(null);
		}

        private void imlp_Click(object sender, ImageClickEventArgs e)
        {
            // With a PageCount of 5 this moves to index 4.
            dg.CurrentPageIndex = dg.PageCount - 1;
            this.Update(null);
        }
    }
}
