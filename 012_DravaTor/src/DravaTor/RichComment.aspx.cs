/*
 * Provides a popup rich-text editor with three modes chosen by query string. With "tb", the text
 * is inserted client-side into a text box on the opener page, and the server save returns without
 * writing. With "id" and "reply", recent chat history with that user is shown above the editor.
 * Otherwise the text is sent as a chat message to a user ("id"), a group ("id2") or, for
 * administrators, every local online session. btSave_Click writes each message through Save into
 * schat. Type 0 rows are tied to an online session, and type 2 rows are kept for recipients with
 * no online session.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;
using DravaTor.Web;

namespace DravaTor
{
	public class RichComment : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlTable Table1___;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Button btHistory;
		protected System.Web.UI.WebControls.Literal l;
		protected RichTextBox rtb;
		User user;

		protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(Page, viewState); }

		private void Page_Load(object sender, System.EventArgs e)
		{
			Client.RegisterDateSeparator(Page, user);

			int id = QS.ID;
			int id2 = Parser.ToInt32(Request.QueryString["id2"]);

			string tb = Request.QueryString["tb"];
			// The author label is the login name when "author" parses to 0, otherwise the user's
			// display name.
			string author = Parser.ToInt32(Request.QueryString["author"])
				== 0 ? user.LoginName : user.Name;

			string loginName = Request.QueryString["loginname"];
			string fullName = Request.QueryString["fullname"];
			string reply = Request.QueryString["reply"];

			if (!Page.IsPostBack)
			{
				rtb.EnableValidator(user.Dictionary[tb != null ? 462 : 571]);
				rtb.Width = 650;

				// The assignment shows the history button only for a user recipient; its click
				// opens Chat.aspx and returns false, so it never posts back.
				if (btHistory.Visible = id != 0)
				{
					btHistory.Text = user.Join("", user.Dictionary[1117], "...");
					btHistory.Attributes["onclick"] = "var o = window.open('Chat.aspx?u1=" + user.ID + "&u2=" + id + "'); if (o != null) o.focus(); return false;";
				}

				btSave.Text = user.Dictionary[tb != null ? 461 : 859];

				if (tb == null)
				{
					// In reply mode the editor shrinks to 100 pixels to make room for the history
					// pane.
					if (id != 0 && reply != null) { rtb.Height = 100; }
					btSave.Width = 85;
				}

				// An empty but present "loginname" triggers a lookup in susers. A fullname column
				// wins. Otherwise title, name and surname are joined and trimmed, e.g. "", "Ana",
				// "Kos" gives " Ana Kos" and then "Ana Kos". An empty result falls back to the
				// login name.
				if (id != 0 && loginName != null && loginName.Length == 0)
				{
					using (DbConnection conn = new DbConnection(Conn.ConnectionString))
					{
						conn.Open();

						DbRow row = new DbRow("SELECT * FROM susers WHERE id = " + id, conn);
						if (row.Read())
						{
							loginName = fullName = row["loginname"].ToString();

							if (row.Contains("fullname"))
								fullName = row["fullname"].ToString();
							else if (row.Contains("title") && row.Contains("name") && row.Contains("surname"))
								fullName = (row["title"] + " " + row["name"] + " " + row["surname"]).Trim();

							if (fullName.Length == 0)
								fullName = loginName;
						}
					}
				}
				else if (id2 != 0)
				{
					using (DbConnection conn = new DbConnection(Conn.ConnectionString))
					{
						conn.Open();
						// For a group, the group name serves as both login and full name in the
						// title.
						loginName = fullName = Data.ExecuteScalar("SELECT name FROM susergroups WHERE id = " + id2, conn);
					}
				}

				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				// The save click keeps the existing wait-button onclick, then adds rtb.Update() on
				// browsers other than IE and insertComment() in "tb" mode.
				DravaTor.C.Controls.bt_OnClick(btSave,
					btSave.Attributes["onclick"] + (
						DomLib.IsIE ? "" : rtb.Update()
					) +
					(
						tb != null ? " insertComment();" : ""
					)
				);
			}

			// "tb" mode uses entry 621. Otherwise the title is entry 566 plus either entry 1114
			// with "login (full)" when the two differ, just the name when equal, or entry 906 when
			// no login name is known.
			lTitle.Text = C.ViewFields.Title.Html(tb == null ?

				user.Join(" ", user.Dictionary[566],
					loginName != null ? user.Join(" ", user.Dictionary[1114],
						loginName != fullName ? user.Join(" ", loginName, "(" + fullName + ")") : fullName)
					: user.Dictionary[906])

				: user.Dictionary[621],
			user);

			if (tb != null)
			{
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);
				sb.Append(rtb.ClientFocus(true));
				Client.Images_RichTextBox(sb);

				// insertComment does nothing when the editor is empty. targetBlank inserts
				// target="_blank" after the first two characters of an anchor tag without target=,
				// e.g. "<a href=x>" becomes "<a target=\"_blank\" href=x>".
				sb.Append("function targetBlank(m) { if (m.indexOf('target=') == -1) return m.substr(0, 2) + ' target=\"_blank\"' + m.substr(2); return m; } function insertComment() { if ("); sb.Append(Client.ID(rtb.TextBox)); sb.Append(".value == '') return; ");

				Client.Try1(sb);
				// The opener's element id is escaped with JavaScriptString before going into the
				// script's string literal.
				sb.Append("var tb = opener.document.getElementById('"); sb.Append(JavaScriptString(tb)); sb.Append("'); ");
				// With sortorder=ASC the new entry is appended after existing text; otherwise it
				// is prepended. In both cases a blank paragraph separates it from earlier entries,
				// and it starts with a bold author and client-side Now() header.
				if (Request.QueryString["sortorder"] == "ASC")
				{
					sb.Append("tb.value = (tb.value == '' ? '' : tb.value + '<P>&nbsp;</P>') + '<P><B>");
					sb.Append(Client.Text(author));
					sb.Append(", ' + Now() + '</B></P>' + ");
					sb.Append(Client.ID(rtb.TextBox));
					sb.Append(".value.replace(/<a .+?>/gi, function(m) { return targetBlank(m); }); ");
				}
				else
				{
					sb.Append("tb.value = '<P><B>");
					sb.Append(Client.Text(author));
					sb.Append(", ' + Now() + '</B></P>' + ");
					sb.Append(Client.ID(rtb.TextBox));
					sb.Append(".value.replace(/<a .+?>/gi, function(m) { return targetBlank(m); }) + (tb.value == '' ? '' : '<P>&nbsp;</P>' + tb.value); ");
				}
				// Raising change lets the opener react to the new value before the popup closes.
				sb.Append("fireEvent2(tb, 'change'); window.close();");
				Client.Try2(sb);

				sb.Append(" } ");

				sb.Append("function lo() { docready = true; ");
				sb.Append(Client.Resize(Table1___, false));
				sb.Append(" }");
				Client.JavaScript2(sb);
				lJavaScript.Text = sb.ToString();
			}
			else if (id != 0 && reply != null)
			{
				using (DbConnection conn = new DbConnection(Conn.ConnectionString))
				{
					conn.Open();

					StringBuilder sb = new StringBuilder();

					sb.Append("<pre class=\"rtb\" style=\"OVERFLOW-X:hidden; WIDTH:650px; MARGIN-TOP:4px; MARGIN-BOTTOM:10px; HEIGHT:100px; OVERFLOW:scroll\">");

					DateTime lastDate = DateTime.MinValue;
					DateTime dt120 = DateTime.Now.AddHours(-2);
					DateTime dtToday = DateTime.Today;

					// Reads messages in both directions between the two users, newest first.
					using (DbCommand cmd2 = new DbCommand
					(
						"SELECT type, user1, date, loginname, fullname, value " +
						"FROM schat " +
						"WHERE (user1 = " + user.ID + " AND user2 = " + id + ") OR " +
						"(user1 = " + id + " AND user2 = " + user.ID + ") " +
						"ORDER BY id DESC",
						conn
					))
					{
						DbDataReader reader = cmd2.ExecuteReader();
						while (reader.Read())
						{
							DateTime date = (DateTime)reader["date"];
							// Rows with the same date as the previous row are skipped, since one
							// send can store a row per recipient session with the same timestamp.
							if (date == lastDate)
								continue;

							// The listing stops at the first message older than two hours and adds
							// an ellipsis marker.
							if (date < dt120)
							{
								sb.Append("<p>&nbsp;</p>");
								sb.Append("<p>...</p>");
								break;
							}

							if (lastDate != DateTime.MinValue)
								sb.Append("<p>&nbsp;</p>");
							sb.Append("<p");
							// Type 0 and 2 rows are drawn red; other rows from the other user are
							// drawn blue.
							if ((int)reader["type"] == 0 || (int)reader["type"] == 2)
								sb.Append(" style=\"color:#ff0000\"");
							else if ((int)reader["user1"] != user.ID)
								sb.Append(" style=\"color:#5f94c7\"");
							sb.Append("><b><nobr>");
							// The date is prefixed only for messages not sent today.
							sb.Append(user.Join(" ",
								reader["fullname"].ToString() != reader["loginname"].ToString() ?
									user.Join(" ", reader["loginname"], "(" + reader["fullname"] + ")")
								: reader["fullname"],
								date.Date != dtToday ?
									user.Join(" ", user.FormatDate(date), user.FormatDateTime(date, false, false, true, false))
								: user.FormatDateTime(date, false, false, true, false))
							);
							sb.Append("</nobr></b></p>");
							sb.Append(reader["value"]);

							lastDate = date;
						}
						reader.Close();
					}

					sb.Append("</pre>");

					// The history pane is shown only if at least one message was written.
					if (lastDate != DateTime.MinValue)
						l.Text = sb.ToString();

					sb = new StringBuilder();
					Client.JavaScript1(sb);
					sb.Append(rtb.ClientFocus(true));
					Client.Images_RichTextBox(sb);

					Client.Try1(sb);
					// Tells the opener's chat label that messages from this user are read; the
					// call is wrapped by Try1/Try2.
					sb.Append("chat_MarkAsRead(opener.document.getElementById('lblChat'), ");
					sb.Append(id);
					sb.Append(");");
					Client.Try2(sb);

					sb.Append("function lo() { docready = true; ");
					sb.Append(Client.Resize(Table1___, false));
					sb.Append(" }");
					Client.JavaScript2(sb);
					lJavaScript.Text = sb.ToString();
				}
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);
				sb.Append(rtb.ClientFocus(true));
				Client.Images_RichTextBox(sb);

				sb.Append("function lo() { docready = true; ");
				sb.Append(Client.Resize(Table1___, false));
				sb.Append(" }");
				Client.JavaScript2(sb);
				lJavaScript.Text = sb.ToString();
			}

			Validation.Setup(vs, user);
			// Clears the header text that Validation.Setup may have set.
			vs.HeaderText = "";
			DomLib.Setup(Page);
		}

		protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
			// A single tab wraps the editor table, titled 159 in "tb" mode and 566 otherwise.
			DravaTor.C.HeaderTable.Init(Table1___, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[Request.QueryString["tb"] != null ? 159 : 566] }, new HtmlTable[] { rtb.Table }, null);
		}

		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (!Validation.Validate(Page, vs, vsjs))
				return;

			int id = QS.ID;
			int id2 = Parser.ToInt32(Request.QueryString["id2"]);
			// In "tb" mode the text was already inserted client-side, so nothing is stored.
			if (Request.QueryString["tb"] != null)
				return;

			// Without a user id only administrators may send, to a group or to everyone; others
			// just close.
			if (id != 0 || user.AdministratorRights)
			{
				DateTime now = DateTime.Now;
				string value = rtb.Value;

				using (DbConnection conn = new DbConnection(Conn.ConnectionString))
				{
					conn.Open();
					using (DbCommand cmd = new DbCommand(conn))
					{
						if (id != 0)
						{
							bool online = false;
							// Each local online session of the recipient other than the sender's
							// own session gets a type 0 row; with none, one type 2 row without
							// session is stored.
							using (DataTable rows = Data.Get("SELECT id2, session FROM sonlineusers WHERE local = 'True' AND NOT session = " + ParserSql.ToString(Session.SessionID) + " AND id2 = " + id, conn))
								foreach (DataRow row in rows.Rows)
								{
									Save(0, user, (int)row["id2"], row["session"], now, value, cmd);
									online = true;
								}

							if (!online)
								Save(2, user, id, DBNull.Value, now, value, cmd);
						}
						else if (id2 != 0)
						{
							// rowdone records group members reached online, so only the remaining
							// members get a type 2 row.
							ArrayList UsersInGroup = Data.UsersInGroup(id2, conn);
							ArrayList rowdone = new ArrayList();

							using (DataTable rows = Data.Get("SELECT id2, session FROM sonlineusers WHERE local = 'True' AND NOT session = " + ParserSql.ToString(Session.SessionID), conn))
							{
								foreach (DataRow row in rows.Rows)
									if (UsersInGroup.Contains((int)row["id2"]))
									{
										Save(0, user, (int)row["id2"], row["session"], now, value, cmd);
										rowdone.Add((int)row["id2"]);
									}
							}

							foreach (int i in UsersInGroup)
							{
								if (!rowdone.Contains(i))
								{
									Save(2, user, i, DBNull.Value, now, value, cmd);
								}
							}
						}
						else
						{
							// The broadcast reaches only local online sessions other than the
							// sender's, and no offline rows are stored.
							using (DataTable rows = Data.Get("SELECT id2, session FROM sonlineusers WHERE local = 'True' AND NOT session = " + ParserSql.ToString(Session.SessionID), conn))
								foreach (DataRow row in rows.Rows)
									Save(0, user, (int)row["id2"], row["session"], now, value, cmd);
						}
					}
				}
			}

			// Every path through the handler ends by closing the popup.
			Client.Close(Response);
		}

		private static string JavaScriptString(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
					sb.Append(c);
				else
					sb.Append("\\u").Append(((int)c).ToString("x4"));
			}
			return sb.ToString();
		}

		private static void Save(int type, User user, int userId, object session, DateTime now, string value, DbCommand cmd)
		{
			// A recipient id of 2 gets no row.
			if (userId == 2)
				return;

			// Builds one schat row with the sender's id and names, the recipient, the session
			// (DBNull when offline), the shared timestamp and the text, using the caller's
			// command.
			DataSaver ds = new DataSaver("schat", 0, cmd);
			ds.Add("type", type);
			ds.Add("user1", user.ID);
			ds.Add("user2", userId);
			ds.Add("session", session);
			ds.Add("date", now);
			ds.Add("loginname", user.LoginName);
			ds.Add("fullname", user.Name);
			ds.Add("value", value);
			ds.Execute();
		}
	}
}
