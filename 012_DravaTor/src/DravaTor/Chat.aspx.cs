/*
 * Serves two request types. A request with neither u1 nor u2 is a poll: it returns at most one
 * pending chat message for the current session as a bare HTML document and marks that message as
 * sent. A request with u1 or u2 renders the conversation view between those two user ids, and
 * Update builds the message table. The two delete handlers remove either all messages between the
 * pair or only those older than six months, then call Update again. The user field is set in
 * OnInit, before Page_Load and the click handlers read it.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Literal = System.Web.UI.WebControls.Literal;
using DravaTor.C;

namespace DravaTor
{
	public class Chat : Page
	{
		protected Literal title;
		protected HtmlTable Table1;
		protected HtmlGenericControl h4;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.WebControls.ImageButton ibDelete2;
		protected HtmlTable MenuTable;
		protected Literal l;
		/// <summary>
		/// Captured in OnInit, so it is set before Page_Load and the delete handlers use its ID,
		/// dictionary and date formatting.
		/// </summary>
		private C.User user;
		private void Page_Load(object sender, EventArgs e)
		{
			if (Request.QueryString["u1"] == null && Request.QueryString["u2"] == null)
			{
				StringBuilder sbuilder = new StringBuilder();
				sbuilder.Append("<html>");
				sbuilder.Append("<body>");
				try
				{
					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();
					// Only the lowest-id row with type 0 for this session is read. Setting its
					// type to 1 afterwards makes the next poll return the following message.
					DbRow row = new DbRow("SELECT id, date, user1, loginname, fullname, value FROM schat WHERE type = 0 AND session = " + ParserSql.ToString(Session.SessionID) + " ORDER BY id", conn);
					if (row.Read())
					{
						DateTime dt = (DateTime)row["date"];
						// The sender id, login and full name come first, split by the literal
						// marker string, ahead of the heading and the message body.
						sbuilder.Append(row["user1"]);
						sbuilder.Append("[*9*]");
						sbuilder.Append(row["loginname"]);
						sbuilder.Append("[*9*]");
						sbuilder.Append(row["fullname"]);
						sbuilder.Append("<p><b><nobr>");
						string loginname = HttpUtility.HtmlEncode(row["loginname"].ToString());
						string fullname = HttpUtility.HtmlEncode(row["fullname"].ToString());
						// The heading shows the full name alone when it equals the login,
						// otherwise "login (full name)". A message from today shows only its time;
						// an older one shows the date plus the time.
						sbuilder.Append(user.Join(" ", new object[] {user.Dictionary[566], user.Dictionary[373].ToLower(), fullname == loginname ? fullname : user.Join(" ", new object[] {loginname, "(" + fullname + ")"}), (dt.Date == DateTime.Today) ? user.FormatDateTime(dt, false, false, true, false) : user.Join(" ", new object[] {user.FormatDate(dt), user.FormatDateTime(dt, false, false, true, false)})}));
						sbuilder.Append("</nobr></b></p>");
						sbuilder.Append(row["value"]);
						DbCommand cmd = new DbCommand("UPDATE schat SET type = 1 WHERE id = " + row["id"], conn);
						cmd.ExecuteNonQuery();
						cmd.Dispose();
					}
					conn.Close();
					conn.Dispose();
				}
				catch
				{
					// Any failure discards the partial output and returns an empty html/body
					// document, so the client receives no message instead of an error.
					sbuilder = new StringBuilder();
					sbuilder.Append("<html>");
					sbuilder.Append("<body>");
				}
				sbuilder.Append("</body>");
				sbuilder.Append("</html>");
				Html.FlushAjaxContent(sbuilder.ToString());
			}
			else
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				// With u1 or u2 present, the page builds the full view: title, menu, delete
				// buttons with confirm prompts, and the table from Update.
				title.Text = user.Join(" ", new object[] {user.Dictionary[1115], "(" + user.Dictionary[1117] + ")"});
				C.Client.InitMenuTable(MenuTable, null, true, conn);
				h4.InnerHtml = Html.InNobr(user.Join(" ", new object[] {user.Dictionary[1115], @"<span style=""font-weight:normal"">(" + user.Dictionary[1117] + ")</span>"}));
				ibDelete.ToolTip = user.Dictionary[1119];
				ibDelete.Attributes["onclick"] = "if (!confirm2('" + Client.Text(string.Format(user.Dictionary[266], user.Dictionary[1118])) + "', 'delete')) return false;";
				// The second button's tooltip and prompt add a six-month qualifier, which matches
				// the cutoff that ibDelete2_Click applies.
				ibDelete2.ToolTip = user.Join(" ", new object[] {user.Dictionary[1119], "(" + user.Join(" ", new object[] {user.Dictionary[1112], user.FormatMonths(6)}) + ")"});
				ibDelete2.Attributes["onclick"] = "if (!confirm2('" + Client.Text(string.Format(user.Dictionary[266], user.Join(" ", new object[] {user.Dictionary[1118], "(" + user.Join(" ", new object[] {user.Dictionary[1112], user.FormatMonths(6)}) + ")"}))) + "', 'delete')) return false;";
				Update(conn);
				conn.Close();
				conn.Dispose();
			}
		}
		/// <summary>
		/// Rebuilds the conversation table into literal l. The delete click handlers run after Load
		/// and call this again, so the final text reflects the deletion.
		/// </summary>
		private void Update(DbConnection conn)
		{
			DateTime dtToday = DateTime.Today;
			StringBuilder sb = new StringBuilder();
			sb.Append(@"<table cellPadding=""5"" cellSpacing=""0"" border=""0"" width=""500"">");
			C.Rights2 rights = new C.Rights2(conn);
			DateTime dt0 = DateTime.MinValue;
			int from1 = Parser.ToInt32(Request.QueryString["u1"]);
			int from2 = Parser.ToInt32(Request.QueryString["u2"]);
			// Messages are listed only when the current user is one of the two participants;
			// otherwise the output falls through to the empty-state row.
			if (user.ID == from1 || user.ID == from2)
			{
				// Selects both directions of the conversation, newest first.
				DbCommand cmd = new DbCommand("SELECT type, user1, date, loginname, fullname, value FROM schat WHERE (user1 = " + from1 + " AND user2 = " + from2 + ") OR (user1 = " + from2 + " AND user2 = " + from1 + ") ORDER BY id DESC", conn);
				DbDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					DateTime dt = (DateTime)dr["date"];
					// A row whose date equals the date of the previous rendered row is skipped.
					// For dates t3, t3, t1 only two entries appear.
					if (dt != dt0)
					{
						rights.tr(sb);
						sb.Append("<p");
						// Rows of type 0 or 2 are red. Other rows not sent by u1 are blue, and
						// rows sent by u1 keep the default colour.
						if ((int)dr["type"] == 0 || (int)dr["type"] == 2)
						{
							sb.Append(" style=\"color:#ff0000\"");
						}
						else if ((int)dr["user1"] != from1)
						{
							sb.Append(" style=\"color:#5f94c7\"");
						}
						sb.Append("><b><nobr>");
						string loginname = HttpUtility.HtmlEncode(dr["loginname"].ToString());
						string fullname = HttpUtility.HtmlEncode(dr["fullname"].ToString());
						sb.Append(user.Join(" ", new object[] {(fullname == loginname) ? fullname : user.Join(" ", new object[] {loginname, @"(" + fullname + ")"}), (dt.Date == dtToday) ? user.FormatDateTime(dt, false, false, true, false) : user.Join(" ", new object[] {user.FormatDate(dt), user.FormatDateTime(dt, false, false, true, false)})}));
						sb.Append(@"</nobr></b></p>");
						sb.Append(dr["value"]);
						rights.tr2(sb);
						dt0 = dt;
					}
				}
				dr.Close();
				cmd.Dispose();
			}
			// If dt0 is still MinValue, nothing was rendered, because there were no rows or the
			// user is not a participant. A single placeholder row is shown instead.
			if (dt0 == DateTime.MinValue)
			{
				sb.Append("<tr style=\"background-color: #f1f1f1\"><td>");
				sb.Append(user.Dictionary[661]);
				sb.Append("</td></tr>");
			}
			sb.Append("</table>");
			this.l.Text = sb.ToString();
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			this.user = C.User.Current;
		}
		private void InitializeComponent()
		{
			this.ibDelete.Click += ibDelete_Click;
			this.ibDelete2.Click += ibDelete2_Click;
			Page.Load += Page_Load;
		}
		/// <summary>
		/// Deletes every message between u1 and u2 in either direction, then re-renders. Both
		/// parameters must be present, and the current user must be one of them.
		/// </summary>
		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (Request.QueryString["u1"] != null && Request.QueryString["u2"] != null)
			{
				int from1 = Parser.ToInt32(Request.QueryString["u1"]);
				int from2 = Parser.ToInt32(Request.QueryString["u2"]);
				if (user.ID == from1 || user.ID == from2)
				{
					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();
					C.DataSaverSynchro.DeleteData("schat", "(user1 = " + from1 + " AND user2 = " + from2 + ") OR (user1 = " + from2 + " AND user2 = " + from1 + ")", user, conn);
					Update(conn);
					conn.Close();
					conn.Dispose();
				}
			}
		}
		private void ibDelete2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (Request.QueryString["u1"] != null && Request.QueryString["u2"] != null)
			{
				int from1 = Parser.ToInt32(Request.QueryString["u1"]);
				int from2 = Parser.ToInt32(Request.QueryString["u2"]);
				if (user.ID == from1 || user.ID == from2)
				{
					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();
					// Uses the same participant check, but removes only rows dated before six
					// months ago. The cutoff is formatted with the user's date format and the
					// connection's driver.
					C.DataSaverSynchro.DeleteData("schat", "date < " + ParserSql.ToDateTime(DateTime.Now.AddMonths(-6), user.Settings.DateFormat, conn.Driver) + " AND ((user1 = " + from1 + " AND user2 = " + from2 + ") OR (user1 = " + from2 + " AND user2 = " + from1 + "))", user, conn);
					Update(conn);
					conn.Close();
					conn.Dispose();
				}
			}
		}
	}
}
