/*
 * Pop-up page that lists logged-in users in an HTML table built by hand, optionally filtered by
 * login or full name from the search query parameter. Page_Load opens one connection, emits inline
 * CSS from the configured font settings, and calls Update to build the table into literal l. It
 * then wires the search, refresh, message and close buttons and registers load-time scripts. Each
 * row links to a message dialog and a chat history window. Administrators also get license and
 * remove columns, and the remove link posts back through lbt with a session ID that lbt_Click uses
 * to drop that login before rebuilding.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;
using DravaTor.Web;

namespace DravaTor
{
	public class OnlineUsers : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal title;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.WebControls.Button btMessage;
		protected System.Web.UI.WebControls.Button btRefresh;
		protected System.Web.UI.WebControls.Literal lSearch;
		protected System.Web.UI.WebControls.TextBox tbSearch;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.Button btCancelSearch;
		protected System.Web.UI.HtmlControls.HtmlTable SearchTable;
		protected System.Web.UI.WebControls.Literal style;
		protected System.Web.UI.WebControls.LinkButton lbt;
	
		/// <summary>
		/// Set in OnInit from C.User.Current and read by Page_Load, Update and both click handlers.
		/// </summary>
		private C.User user = null;

		/// <summary>
		/// Page state is read and written through the Decompress and Compress helpers of
		/// DravaTor.Web.ViewState rather than the default persistence.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() 
		{
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}
		
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
            conn.Open();

            // The font family and size are read from the database and reused in three generated
            // classes: ouh for the header row, and ouc and ouc2 for alternating data rows.
            string font = CSS.FontFamily(conn);
            string size = CSS.FontSize(conn);

			title.Text = user.Join(" ", user.Dictionary[1023], "online");
			style.Text = "<style type=\"text/css\">" +
            ".ouh { padding: 4px 7px 4px; 7px; font-family: " + font + "; font-size: " + size + "; font-weight: bold; color: #ffffff; background-color: #b0b0b0 }" +
            " .ouc { padding-right: 7px; padding-left: 7px; font-family: " + font + "; font-size: " + size + "; color: #333333; background-color: #f7f7f7 }" +
            " .ouc2 { padding-right: 7px; padding-left: 7px; font-family: " + font + "; font-size: " + size + "; color: #333333; background-color: #f1f1f1 }" +
			"</style>";
			// Update shares this connection, so it has to run before conn is closed.
			Update(conn);
			conn.Close();
			conn.Dispose();
			C.Controls.SetGradient(Table1.Rows[2].Cells[0].Style, 850);

			lSearch.Text = "<label for=\"" + tbSearch.ClientID + "\">" + user.Dictionary[843] + ": </label>";
			// The search box is refilled from the search query string, so the filter stays visible
			// after the full-page navigation done by the search button.
			if (Request.QueryString["search"] != null)
			{
				tbSearch.Text = Request.QueryString["search"];
			}
			btSearch.Text = user.Dictionary[843];
			// The search button does not post back; its script navigates to this page with the box
			// value URL-encoded as the search parameter, and Update filters on that parameter.
			btSearch.Attributes["onclick"] = "location = 'OnlineUsers.aspx?search=' + urlEncode(" + Client.ID(tbSearch) + ".value); return false;"; 
            Client.ActivateClick(Client.Event.Set, tbSearch, null, btSearch);
			// Trims the box text in place and shows the cancel button only if text remains; cancel
			// navigates to the page without a query string, which clears the filter.
			if (btCancelSearch.Visible = ((tbSearch.Text = tbSearch.Text.Trim()) != ""))
			{
				btCancelSearch.Text = user.Dictionary[121];
				btCancelSearch.Attributes["onclick"] = "location = 'OnlineUsers.aspx'; return false;"; 
			}

			btRefresh.Text = user.Dictionary[773];

			// Only administrators get this button, which opens RichComment.aspx without an id.
			if (btMessage.Visible = user.AdministratorRights)
			{
				btMessage.Text = user.Join(" ", user.Dictionary[566], user.Dictionary[906]);
				btMessage.Attributes["onclick"] = "return jsWait('RichComment.aspx', '" + Client.Text(user.Dictionary[734]) + "');";
			}

			bt.Attributes["onclick"] =  "window.close(); return false;";

			ClientEvents ce = new ClientEvents();
			ce.OnLoad.Append(Client.Focus(tbSearch));
			// Centering is requested only on the first request that carries a center query
			// parameter, and never on postbacks.
			ce.OnLoad.Append(Client.Resize(Table1, 0, 0, 0, 0, Request.QueryString["center"] != null && !Page.IsPostBack, false));
			// After 500 ms the page script sets startResize to true.
			ce.OnLoad.Append(" setTimeout('startResize = true;', 500);");
			ce.Register(lJavaScript);

			DomLib.Setup(this.Page);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			user = C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.lbt.Click += new System.EventHandler(this.lbt_Click);
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Builds the whole user table as one HTML string and puts it into literal l. Table1 and
		/// the script literal are shown only for users other than account 2 who do not require an
		/// external license; otherwise nothing is built.
		/// </summary>
		private void Update(DbConnection conn)
		{
            if (Table1.Visible = lJavaScript.Visible = (user.ID != 2 && !user.RequiresExternalLicense))
            {
                // Each use of the search term is passed through ParserSql.ToString for SqlServer
                // before it goes into the LIKE row filter on login name and full name; without a
                // search parameter the filter is empty and every row is kept.
                DataView dv = new DataView(LoginManagement.OnlineUsers2(false, user, conn), Request.QueryString["search"] == null ? "" :
                    "loginname LIKE " + ParserSql.ToString(Request.QueryString["search"], true, true, DbDriver.SqlServer) + " OR fullname LIKE " + ParserSql.ToString(Request.QueryString["search"], true, true, DbDriver.SqlServer),
                    "", DataViewRowState.CurrentRows);

                bool alternate = false;
                // c counts the header columns so the no-results row can span them all: 6 for
                // regular users and 8 for administrators.
                int c = 0;

                StringBuilder sb = new StringBuilder();
                sb.Append("<table cellSpacing=\"2\" cellPadding=\"0\" border=\"0\" width=\"100%\">");
                sb.Append("<tr>");
                sb.Append("<td align=center class=ouh>"); sb.Append(user.Dictionary[1015]); sb.Append("</td>"); c++;
                sb.Append("<td align=center class=ouh>"); sb.Append(user.Dictionary[377]); sb.Append("</td>"); c++;
                sb.Append("<td align=center class=ouh><nobr>"); sb.Append(user.Dictionary[489]); sb.Append("</nobr></td>"); c++;
                sb.Append("<td align=center class=ouh>"); sb.Append(user.Dictionary[542]); sb.Append("</td>"); c++;
                sb.Append("<td align=center class=ouh>"); sb.Append(user.Dictionary[27]); sb.Append("</td>"); c++;
                if (user.AdministratorRights)
                {
                    sb.Append("<td align=center class=ouh>"); sb.Append(user.Dictionary[1082]); sb.Append("</td>"); c++;
                }
                sb.Append("<td align=center class=ouh><nobr>"); sb.Append(user.Dictionary[1115]); sb.Append("</nobr></td>"); c++;
                if (user.AdministratorRights)
                {
                    sb.Append("<td align=center class=ouh>"); sb.Append(user.Dictionary[546]); sb.Append("</td>"); c++;
                }
                sb.Append("</tr>");

                // When the filter leaves no rows, a single cell spanning c columns holds a
                // message.
                if (dv.Count == 0)
                {
                    sb.Append("<tr><td class=\"ouc\" colspan=\"");
                    sb.Append(c);
                    sb.Append("\" style=\"padding-top: 3px; padding-bottom: 4px;\"><nobr>");
                    sb.Append(user.Dictionary[661]);
                    sb.Append("</nobr></td></tr>");
                }
                else
                {
                    foreach (DataRowView row in dv)
                    {
                        // me marks the row of the current session; its message and remove icons
                        // are drawn faded and are not wrapped in links, so users cannot message or
                        // remove themselves.
                        bool me = (row["session"].ToString() == Session.SessionID);
                        sb.Append("<tr>");

                        // alternate flips after each row and adds the 2 suffix, switching between
                        // classes ouc and ouc2.
                        sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append("><nobr>");
                        sb.Append(HtmlCell(row["loginname"]));
                        // Administrators also get a help icon that shows the row's session ID.
                        if (user.AdministratorRights) ToolTip.HelpIcon(sb, "SessionID " + row["session"], "help", null);
                        sb.Append("</nobr></td>");

                        sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append("><nobr>");
                        sb.Append(HtmlCell(row["fullname"]));
                        sb.Append("</nobr></td>");

                        sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append("><nobr>");
                        sb.Append(HtmlCell(row["ip"]));
                        sb.Append("</nobr></td>");

                        sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append("><nobr>");
                        sb.Append(HtmlCell(row["login"]));
                        sb.Append("</nobr></td>");

                        sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append("><nobr>");
                        sb.Append(HtmlCell(row["activity"]));
                        sb.Append("</nobr></td>");

                        if (user.AdministratorRights)
                        {
                            sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append("><nobr>"); 
                            sb.Append(HtmlCell(row["license"]));
                            sb.Append("</nobr></td>");
                        }

                        sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append("><nobr>");
                        if (!me)
                        {
                            string fn = row["fullname"].ToString();
                            // If the full name is empty or "&nbsp;", the login name is used for
                            // the message dialog.
                            if (fn.Length == 0 || fn == "&nbsp;")
                            {
                                fn = row["loginname"].ToString();
                            }
                            // The message link passes the id, the login name and the display name,
                            // each URL-encoded and then escaped by Client.Text for the JavaScript
                            // string; &amp; is used because the URL sits inside an HTML attribute.
                            sb.Append("<a href=\"javascript:\" onclick=\"return jsWait('RichComment.aspx?id=");
                            sb.Append(row["id"]);
                            sb.Append("&amp;loginname=");
                            sb.Append(Client.Text(HttpUtility.UrlEncode(row["loginname"].ToString())));
                            sb.Append("&amp;fullname=");
                            sb.Append(Client.Text(HttpUtility.UrlEncode(fn)));
                            sb.Append("', '");
                            sb.Append(Client.Text(user.Dictionary[734]));
                            sb.Append("');\">");
                        }
                        sb.Append("<img src=\"Images/Message.gif\" width=\"16\" height=\"16\" border=\"0\" title=\"");
                        sb.Append(user.Dictionary[1116]);
                        sb.Append("\"");
                        // The opacity is set through the IE filter or through the standard opacity
                        // property, depending on DomLib.IsIE.
                        if (me) { sb.Append(DomLib.IsIE ? " style=\"filter:alpha(opacity=20)\"" : " style=\"opacity:0.2\""); }
                        sb.Append(">");
                        if (!me)
                        {
                            sb.Append("</a>");
                        }
                        // The chat history link is rendered for every row, including the user's
                        // own, and opens Chat.aspx with the current user as u1 and the row's user
                        // as u2.
                        sb.Append("&nbsp;<a href=\"javascript:\" onclick=\"var o = window.open('Chat.aspx?u1=");
                        sb.Append(user.ID);
                        sb.Append("&amp;u2=");
                        sb.Append(row["id"]);
                        sb.Append("'); if (o != null) o.focus(); return false;\"><img src=\"Images/History.gif\" width=\"16\" height=\"16\" border=\"0\" title=\"");
                        sb.Append(user.Join("", user.Dictionary[1117], "..."));
                        sb.Append("\"></a>");
                        sb.Append("</nobr></td>");

                        if (user.AdministratorRights)
                        {
                            sb.Append("<td align=center class=ouc"); sb.Append(alternate ? "2" : ""); sb.Append(">");
                            if (!me)
                            {
                                // After confirmation, the remove link calls __doPostBack with
                                // lbt's UniqueID and the row's session ID as the event argument,
                                // which lbt_Click passes on from Client.EventArgument.
                                sb.Append("<a href=\"javascript:\" onclick=\"if (confirm2('");
                                sb.Append(Client.Text(user.Dictionary[549]));
                                sb.Append("', 'delete')) __doPostBack('");
                                sb.Append(lbt.UniqueID);
                                sb.Append("', '");
                                sb.Append(row["session"]);
                                sb.Append("'); return false;\">");
                            }
                            sb.Append("<img src=\"Images/Delete.gif\" width=\"14\" height=\"18\" border=\"0\" title=\"");
                            sb.Append(user.Dictionary[550]);
                            sb.Append("\"");
                            if (me) { sb.Append(DomLib.IsIE ? " style=\"filter:alpha(opacity=20)\"" : " style=\"opacity:0.2\""); }
                            sb.Append(">");
                            if (!me)
                            {
                                sb.Append("</a>");
                            }
                            sb.Append("</td>");
                        }

                        sb.Append("</tr>");

                        alternate = !alternate;
                    }
                }
                sb.Append("</table>");

                l.Text = sb.ToString();
                // The table returned by OnlineUsers2 is disposed together with the view.
                dv.Table.Dispose();
                dv.Dispose();
                dv = null;
            }
		}

		/// <summary>
		/// Returns an empty string for null, passes the exact value &amp;nbsp; through unchanged so
		/// it still renders as a space, and HTML-encodes everything else; for example, a&lt;b
		/// becomes a&amp;lt;b.
		/// </summary>
		private static string HtmlCell(object value)
		{
			string s = value == null ? "" : value.ToString();
			return s == "&nbsp;" ? s : HttpUtility.HtmlEncode(s);
		}

		/// <summary>
		/// Removes the login whose session ID arrived as the postback argument, but only for
		/// administrators outside demo mode. The table is rebuilt and the opener refreshed in every
		/// case, even though Page_Load already ran Update on this postback.
		/// </summary>
		private void lbt_Click(object sender, System.EventArgs e)
		{
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			if (user.AdministratorRights && !C.Sys.Demo)
			{
				DbCommand cmd = new DbCommand(conn);
				C.LoginManagement.Remove(Client.EventArgument, true, cmd);
				cmd.Dispose();
			}
			Update(conn);
			conn.Close();
			conn.Dispose();
			C.Client.RefreshOpener(this.Page, null, true);
		}

		/// <summary>
		/// Only the opener is refreshed here, because Page_Load has already rebuilt the list on
		/// this postback.
		/// </summary>
		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			C.Client.RefreshOpener(this.Page, null, true);
		}
	}
}
