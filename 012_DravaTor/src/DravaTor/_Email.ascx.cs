/*
 * Shows a paged, sortable grid of mail messages with text search, an optional date-range filter,
 * deletion and links that open or compose messages. InitControl must run before the Load event,
 * because Page_Load builds its localized texts from the stored `user`. FillControl sets up the
 * grid, filter, toolbar and client scripts, then fills the grid once. Every toolbar, pager and
 * search handler ends in Update, which applies the period selection to `d1`/`d2` and passes
 * everything to `dg.FillEmail`, together with the message IDs to delete when there are any.
 */
using System;
using System.ComponentModel;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Drawing.Printing;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	///		Description de Email.
	/// </summary>
	public class _Email : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.ImageButton ibRefresh;
		protected System.Web.UI.WebControls.HyperLink hlNew;
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.WebControls.Literal query;
		protected System.Web.UI.WebControls.DropDownList rpp;
		protected System.Web.UI.WebControls.ImageButton imfp;
		protected System.Web.UI.WebControls.ImageButton impp;
		protected System.Web.UI.WebControls.ImageButton imnp;
		protected System.Web.UI.WebControls.ImageButton imlp;
		protected System.Web.UI.WebControls.Literal lPage;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lCount;
		protected DravaTor.HtmlGrid dg;
		protected DravaTor.DatePicker d1;
		protected System.Web.UI.HtmlControls.HtmlTable DateTable;
		protected System.Web.UI.WebControls.Literal lSearch;
		protected System.Web.UI.WebControls.TextBox tbSearch;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Button btCancelSearch;
		protected System.Web.UI.HtmlControls.HtmlTable SearchTable;
		protected System.Web.UI.WebControls.HyperLink hlSearch;
		protected System.Web.UI.WebControls.HyperLink hlCustomise;
		protected System.Web.UI.HtmlControls.HtmlGenericControl from;
		protected System.Web.UI.HtmlControls.HtmlGenericControl to;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.WebControls.Button btRefresh;
		protected System.Web.UI.WebControls.DropDownList period;
		protected DravaTor.DatePicker d2;
		private DbConnection conn;
		private DravaTor.C.User user;

		private void lbt_Click(object sender, EventArgs e)
		{
			// Wired in OnInit to the grid's `lbt` button; it reads the page size from the
			// rows-per-page list again before filling the grid.
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			Update(null);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			h4.EnableViewState = false;
			// These texts are assigned again on every load, so view state is switched off for
			// them.
			h4.InnerHtml = Html.InNobr(user.Dictionary[445]);
			from.EnableViewState = to.EnableViewState = false;
			from.InnerText = user.Dictionary[373] + ":";
			to.InnerText = user.Dictionary[985] + ":";
			/// Nouveau message
			hlNew.NavigateUrl = "Mailbox/NewMessage.aspx?viewpage=" + C.QS.ViewPage;

			hlNew.ToolTip = user.Join("", user.Dictionary[199], "...");
			hlNew.Attributes["onclick"] = "jsWait(null, '" + Client.Text(user.Dictionary[734]) + "');";

			ibRefresh.ToolTip = user.Dictionary[773];
			ibRefresh.Attributes["onclick"] = btRefresh.Attributes["onclick"] = "jsWait(null, '" + Client.Text(user.Dictionary[734]) + "');";

			/// Recherche
			hlSearch.Text = user.Join("", user.Dictionary[843], "...");
			// Client click shows or hides the second row of Table2. When it shows the row it also
			// focuses the search box, and `return false` stops the link from navigating.
			hlSearch.Attributes["onclick"] = "var t = " + C.Client.ID(Table2) + "; if (t.rows[1].style.display == '') t.rows[1].style.display = 'none'; else { t.rows[1].style.display = ''; " + C.Client.ID(tbSearch) + ".focus(); } return false;";
			// Builds the search label with a help icon; its vertical alignment differs for Opera.
			lSearch.Text = "<label for=\"" + tbSearch.ClientID + "\">" + user.Dictionary[843] + ": </label><img src=\"Images/Help2.gif\" width=\"15\" height=\"12\" border=\"0\" align=\"" + (DomLib.IsOpera ? "absmiddle" : "texttop") + "\" style=\"cursor:help\" onmouseover=\"" + C.ToolTip.OnMouseOver(user.Dictionary[1165]) + "\">";
			btSearch.Text = user.Dictionary[843];
			btCancelSearch.Text = user.Dictionary[121];
		}

		internal void InitControl(C.ExtendedViewFieldInfo evi, int i)
		{
			conn = evi.conn;
			user = evi.user;
		}

		internal void FillControl(C.ExtendedViewFieldInfo evi, int i)
		{
			int qlimit = evi.Query(i);
			// The query value is kept in the `query` literal and later built into the URL of the
			// message-opening script.
			query.Text = qlimit.ToString();
			evi.SetupFirst(Table1, null, a, i);
			// Grid defaults (first page, 10 rows, column 7 descending) are set before
			// LoadEmailSettings runs with the same grid.
			dg.CurrentPageIndex = 0;
			dg.PageSize = 10;
			dg.SortColumn = 7;
			dg.SortDirection = "DESC";
			dg.ShowFooter = evi.ShowFooter(i);
			dg.ShowToolTip = evi.ShowToolTip(i);
			dg.LoadEmailSettings(evi.ID(i), d1, tbSearch, evi.user, evi.conn);
			bool showFooter = dg.ShowFooter;
			// The date-range table appears only when the grid shows its footer. Its pickers then
			// have no time part, and changing either one clicks btRefresh.
			DateTable.Visible = showFooter;
			if (showFooter)
			{
				d1.Time = d2.Time = false;
				d1.SetDay(1);
				DravaTor.C.FilterAnalyzer.Fill(period, user);
				d1.OnChange = d2.OnChange = DravaTor.C.Client.ClickButton(btRefresh);
				// Picking a period refreshes only when the selected value is not '0'; `return
				// false` ends the handler.
				period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + DravaTor.C.Client.ddl_ClickButton(btRefresh) + " } return false;";
			}

			if (DomLib.IsIE56)
				hlCustomise.ImageUrl = "Images/DataGrid/Customise.gif";
			hlCustomise.ToolTip = user.Join("", user.Dictionary[218], "...");
			hlCustomise.Attributes["onclick"] = C.Client.Open("Email_Customise.aspx?id=" + evi.ID(i)) + " return false;";
			C.Client.InitMenuTable(MenuTable, null, true, conn);

			C.Client.ActivateClick(C.Client.Event.Set, tbSearch, null, btSearch);
			DravaTor.C.QueryBuilder.FillRpp(rpp, dg.PageSize);
			rpp.Attributes["onchange"] = C.Client.ddl_ClickButton(btRefresh);
			// `firstCall` is true only during the first FillControl, because it is cleared right
			// after the first Update.
			C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			// Emits a function named after `h4`'s client ID, `_Go(a, m, e)`. It stops event
			// bubbling and navigates through jsWait to the message page, passing the view page,
			// query, `a`, `m` and the scroll position.
			sb.Append("function "); sb.Append(h4.ClientID); sb.Append("_Go(a, m, e) { cancelBubble2(e); return jsWait('Mailbox/Message.aspx?viewpage="); sb.Append(C.QS.ViewPage); sb.Append("&query="); sb.Append(query.Text); sb.Append("&a=' + a + '&m=' + m + scrollUrl2(), '"); sb.Append(Client.Text(user.Dictionary[734])); sb.Append("'); }");
			Client.JavaScript2(sb);

			lJavaScript.Text = sb.ToString();

			imfp.ToolTip = user.Dictionary[357];
			impp.ToolTip = user.Dictionary[747];
			imnp.ToolTip = user.Dictionary[645];
			imlp.ToolTip = user.Dictionary[507];

			// Width allowance: 33 for an administrator who is not in preview, else 10, plus 10
			// more when the field opens in a tab. An administrator with OpenTab gets 43.
			int dif = (user.AdministratorRights && !user.Preview ? 33 : 10) + (evi != null && evi.OpenTab ? 10 : 0);

			sb = new StringBuilder();
			// Scroll handler: when Table3 is not already moving and its DIF is negative, it waits
			// 0 ms the first time and 1000 ms once it has moved. It then shifts the first-page
			// button by the horizontal scroll and sets MenuTable and Table3 to min(scrollLeft +
			// clientWidth − dif, Table1 width − 2).
			sb.Append("var t = "); sb.Append(C.Client.ID(Table3)); sb.Append("; if (t.Moving == null && t.DIF < 0) { t.Moving = true; var n = 0; if (t.Moved) n = 1000; setTimeout('"); Client.Try1(sb);
			sb.Append(C.Client.ID(imfp, true)); sb.Append(".style.marginLeft = scrollLeft2() + \"px\"; var t = "); sb.Append(C.Client.ID(Table3, true)); sb.Append("; "); sb.Append(C.Client.ID(MenuTable, true)); sb.Append(".width = t.width = Math.min(scrollLeft2() + document.body.clientWidth - "); sb.Append(dif); sb.Append(", "); sb.Append(C.Client.ID(Table1, true)); sb.Append(".offsetWidth - 2); t.Moving = null; t.Moved = true;"); Client.Try2(sb); sb.Append("', n); }"); 
			conn.ClientEvents.OnScroll.Append(sb);

			Client.Try1(conn.ClientEvents.OnLoad);
			// On load, DIF = clientWidth − dif − Table3 width, and the same resize script runs
			// once, so it acts only when the table is wider than the room left.
			conn.ClientEvents.OnLoad.Append("var t = "); conn.ClientEvents.OnLoad.Append(C.Client.ID(Table3)); conn.ClientEvents.OnLoad.Append("; t.DIF = document.body.clientWidth - "); conn.ClientEvents.OnLoad.Append(dif); conn.ClientEvents.OnLoad.Append(" - t.offsetWidth; "); conn.ClientEvents.OnLoad.Append(sb); Client.Try2(conn.ClientEvents.OnLoad);

			Update(null);
			firstCall = false;
		}

		bool firstCall = true;

		/// <summary>
		/// `delete` holds the message IDs to remove, or null for a plain refresh.
		/// </summary>
		internal void Update(string[] delete)
		{
			C.FilterAnalyzer.Eval(period, d1, d2);
			dg.FillEmail(DateTable, d1, d2, Table2, h4, hlSearch, ibDelete, lCount, null, lPage, tbSearch, btCancelSearch, l, hf, imfp, impp, imnp, imlp, delete, user, conn);
		}

		#region Code généré par le Concepteur Web Form
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN : cet appel est requis par le Concepteur Web Form ASP.NET.
			//
			InitializeComponent();
			base.OnInit(e);
			// Attaches the grid's own `lbt` button to lbt_Click.
			dg.lbt.Click += new EventHandler(lbt_Click);
		}

		/// <summary>
		///		Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		///		le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibRefresh.Click += new ImageClickEventHandler(this.ibRefresh_Click);
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.btSearch.Click += new EventHandler(this.btSearch_Click);
			this.btCancelSearch.Click += new EventHandler(this.btCancelSearch_Click);
			this.imfp.Click += new System.Web.UI.ImageClickEventHandler(this.imfp_Click);
			this.impp.Click += new System.Web.UI.ImageClickEventHandler(this.impp_Click);
			this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
			this.imlp.Click += new System.Web.UI.ImageClickEventHandler(this.imlp_Click);
			this.btRefresh.Click += new EventHandler(btRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btRefresh_Click(object sender, EventArgs e)
		{
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			Update(null);
		}

		private void ibRefresh_Click(object sender, ImageClickEventArgs e)
		{
			// Image click arguments are not needed, so null is passed on.
			btRefresh_Click(sender, null);
		}

		private void btSearch_Click(object sender, EventArgs e)
		{
			btRefresh_Click(sender, e);
		}

		private void btCancelSearch_Click(object sender, EventArgs e)
		{
			// The search text is cleared before the refresh, so the grid fills without a search
			// filter.
			tbSearch.Text = "";
			btRefresh_Click(sender, e);
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;
			// `hf` holds IDs separated by tab characters; an empty value means nothing to delete.
			// The grid returns to the first page.
			Update(hf.Value == "" ? null : hf.Value.Split(Convert.ToChar(9)));
		}

		private void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;
			Update(null);
		}

		private void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Stays on page 0 rather than going below it.
			if (dg.CurrentPageIndex > 0) dg.CurrentPageIndex--;
			Update(null);
		}

		private void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex++;
			Update(null);
		}

		private void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Last page index is PageCount − 1; for 5 pages this is index 4.
			dg.CurrentPageIndex = dg.PageCount - 1;
			Update(null);
		}
	}
}
