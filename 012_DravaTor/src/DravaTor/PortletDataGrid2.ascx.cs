/*
 * Shows one portlet's query results in a paged, sortable grid and keeps each user's paging and
 * sort state in the susers_portlet table. The host calls InitControl with the portlet row, view
 * info, query builder, user and connection, then FillControl, which restores or creates the user's
 * row, sets up the toolbar and calls Update. Update writes the grid state back on postbacks, runs
 * the query, renders the grid plus a navigation script into a literal, and may hide the control
 * when the result is empty. The paging and refresh handlers change the page index or size and then
 * call Update again.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using DravaTor.C;

namespace DravaTor
{
	public class PortletDataGrid2 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable t0;
		protected System.Web.UI.HtmlControls.HtmlTable t1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.DropDownList rpp;
		protected System.Web.UI.WebControls.ImageButton imfp;
		protected System.Web.UI.WebControls.ImageButton impp;
		protected System.Web.UI.WebControls.ImageButton imnp;
		protected System.Web.UI.WebControls.ImageButton imlp;
		protected System.Web.UI.WebControls.Literal lPage;
		protected System.Web.UI.WebControls.Button btRefresh;
		protected System.Web.UI.WebControls.ImageButton ibRefresh;
		protected System.Web.UI.HtmlControls.HtmlTable t2;
		protected System.Web.UI.WebControls.HyperLink hlCustomise;
		protected System.Web.UI.WebControls.Literal lCount;
		protected HtmlGrid dg;

		/// <summary>
		/// Portlet id from InitControl; it only goes into the customise window's query string.
		/// </summary>
		private int id;
		private ViewFieldInfo vfi;
		private C.QueryBuilder qb;
		private User user;
		/// <summary>
		/// Used but not owned: Dispose releases qb and leaves this connection to the caller.
		/// </summary>
		private DbConnection conn;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only on the first render in flat design: hides the second cell of t0's first row and
			// all of its second row.
			if(!this.Page.IsPostBack && Sys.FlatDesign)
			{
				t0.Rows[0].Cells[1].Visible = t0.Rows[1].Visible = false;
			}

			// user is a plain field, so InitControl must have run earlier in this request;
			// otherwise this line dereferences null.
			ibRefresh.ToolTip = user.Dictionary[773];
			ibRefresh.Attributes["onclick"] = btRefresh.Attributes["onclick"] = "jsWait();";
		}
		/// <summary>
		/// Id of this user's susers_portlet row, kept in ViewState as a string so it survives
		/// postbacks, unlike the fields InitControl sets on each request.
		/// </summary>
		private int vf
		{
			get { return Parser.ToInt32(ViewState["vf"]); }
			set { ViewState["vf"] = value.ToString(); }
		}

		internal void InitControl(DataRow portlet, ViewFieldInfo vfi, C.QueryBuilder qb, User user, DbConnection conn)
		{
			h4.EnableViewState = false;
			h4.InnerHtml = Html.InNobr(portlet["name"].ToString());

			// The cast needs a boxed int; any other column type throws InvalidCastException.
			this.id   = (int)portlet["id"];

			this.vfi  = vfi;
			this.qb   = qb;
			this.conn = conn;
			this.user = user;
		}
		internal void FillControl(Hashtable usersettings)
		{
			Client.InitMenuTable(t2, null, true, conn);
			dg.CurrentPageIndex = 0;
			dg.PageSize = 10;
			// With a stored row for this query, its paging and sort values replace the defaults
			// (page 0, 10 rows). Without one, a row is written with those defaults and id 0, and
			// the id that Execute returns goes into vf for Update's later writes.
			DataRow drus = Data.DataRow(usersettings, qb.ID);
			if(drus != null)
			{
				vf = (int)drus["id"];
				dg.CurrentPageIndex = C.DataGrid_Control.ParsePageIndex(drus["currentpageindex"]);
				dg.PageSize = C.DataGrid_Control.ParsePageSize(drus["recordsperpage"]);
				dg.SortColumn = Parser.ToInt32(drus["sortcolumn"]);
				dg.SortDirection = drus["sortdirection"].ToString();
			}
			else
			{
				DbCommand cmd = new DbCommand(conn);
				DataSaver ds0 = new DataSaver("susers_portlet", 0, cmd);
				ds0.Add("userid", user.ID);
				ds0.Add("query", qb.ID);
				ds0.Add("currentpageindex", dg.CurrentPageIndex);
				ds0.Add("recordsperpage", dg.PageSize);
				vf = ds0.Execute();
				cmd.Dispose();
			}

			if(DomLib.IsIE56)
			{
				hlCustomise.ImageUrl = "Images/DataGrid/Customise.gif";
			}
			hlCustomise.ToolTip = user.Dictionary[219];
			// The appended "return false;" stops the link from following its own href once the
			// popup has opened.
			hlCustomise.Attributes["onclick"] = Client.Open("PortletDataGrid2_Customise.aspx?id=" + id+"&qid="+qb.ID) + " return false;";

			C.QueryBuilder.FillRpp(rpp, dg.PageSize);
			// Changing rows-per-page clicks btRefresh on the client, and btRefresh_Click copies
			// rpp's value into PageSize.
			rpp.Attributes["onchange"] = Client.ddl_ClickButton(btRefresh);
			DravaTor.C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, true);

			imfp.ToolTip = user.Dictionary[357];
			impp.ToolTip = user.Dictionary[747];
			imnp.ToolTip = user.Dictionary[645];
			imlp.ToolTip = user.Dictionary[507];

			Update();
		}
		internal void Update()
		{
			// Only postbacks write the state back. On the first load it was just read from the
			// table or written there by FillControl.
			if(Page.IsPostBack)
			{
				DbCommand cmd = new DbCommand(conn);
				DataSaver ds0 = new DataSaver("susers_portlet", vf, cmd);
				ds0.Add("currentpageindex", dg.CurrentPageIndex);
				ds0.Add("recordsperpage", dg.PageSize);
				ds0.Add("sortcolumn", dg.SortColumn);
				ds0.Add("sortdirection", dg.SortDirection);
				ds0.Execute();
				cmd.Dispose();
			}

			DataTable dt;
			try
			{
				dt = qb.DataTable(false, vfi.FillTimeGaps, null);
			}
			catch(Exception ex)
			{
				// A failed query shows only its message and returns early, so the grid stays empty
				// and the control stays visible.
				l.Text = ex.Message;
				return;
			}
	
			StringBuilder sb = new StringBuilder();

			sb.Append(dg.FillDataGrid2(qb, dt, h4, true, false, vfi.ShowFooter, null, false, lCount, t1.Rows[2], lPage, imfp, impp, imnp, imlp, null, user, conn));
			Client.JavaScript1(sb);
			sb.Append("function ");
			// The function is named after h4's client id, so several portlets on one page each get
			// their own. For client id "p1_h4" the function is p1_h4_Go(id, e).
			sb.Append(h4.ClientID);
			sb.Append("_Go(id, e) { cancelBubble2(e); return jsWait('Form.aspx?form=");
			sb.Append(qb.FormInfo.ID);
			sb.Append("&id=' + id + '&appgroup=");
			sb.Append(QS.AppGroup);
			sb.Append("' + scrollUrl2()); }");
			Client.JavaScript2(sb);
			l.Text = sb.ToString();

			// The control is hidden only when all three hold: no rows, the user has no
			// administrator rights, and the view page is set to hide empty portlets.
			if(dt.Rows.Count == 0 && !user.AdministratorRights && ViewPageInfo.GetHidePortletIfEmpty(vfi.ViewPage, conn))
			{
				this.Visible = false;
			}
			dt.Dispose();
			dt = null;
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			// Wired after base.OnInit, which has to create the grid's lbt button before this line
			// can reach it.
			dg.lbt.Click += new System.EventHandler(this.lbt_Click);
		}
		private void InitializeComponent()
		{    
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.imfp.Click += new System.Web.UI.ImageClickEventHandler(this.imfp_Click);
			this.impp.Click += new System.Web.UI.ImageClickEventHandler(this.impp_Click);
			this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
			this.imlp.Click += new System.Web.UI.ImageClickEventHandler(this.imlp_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		public override void Dispose()
		{
			base.Dispose();

			if(qb != null) { qb.Dispose(); qb = null; }
		}
		private void lbt_Click(object sender, System.EventArgs e)
		{
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			Update();
		}
		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			Update();
		}
		private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Passes null as the event args; btRefresh_Click never reads them.
			btRefresh_Click(sender, null);
		}
		private void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;
			Update();
		}
		private void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Stops at page 0, so going back from the first page leaves it unchanged.
			if(dg.CurrentPageIndex > 0) dg.CurrentPageIndex--;
			Update();
		}
		private void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex++;
			Update();
		}
		private void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Uses the page count from the grid's last fill; with 5 pages the index becomes 4.
			dg.CurrentPageIndex = dg.PageCount - 1;
			Update();
		}
	}
}
