using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using System.Web;

namespace DravaTor.C
{
	/// <summary>
	/// The user of the current session (susers): the anonymous user (id 2) until a login. Holds the
	/// user's rights (id 1 and the members of group 1 are administrators), language, dictionary and
	/// culture, and formats values the way the user reads them.
	/// </summary>
	public class User
	{
		private const string SessionKey = "DravaTor.C.User";
		private const string CookieName = "LoginNames";
		private static User current; // no web request (helper programs)

		private int id = 2;
		private string loginName = "Anonymous", name = "Anonymous", email = "", password = "", ipAddress;
		private string language, groupId = "", groupName = "";
		private bool administratorRights, likeAdministrator, local = true, requiresExternalLicense;
		private Settings settings;
		private Hashtable attributes = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private DravaTorDictionary2 dictionary;
		private CultureInfo culture;
		private Random random = new Random();

		public bool Preview;
		public bool DravaTorConnection;

		/// <summary>
		/// The anonymous user, without the database; language of the application when there is a web
		/// request, else English.
		/// </summary>
		public User()
		{
			ipAddress = Sys.IPAddress;
			Language = HttpContext.Current != null && HttpContext.Current.Application["Language"] != null ? Sys.Language : "en";
		}

		public User(int id, DbConnection conn) : this(id, Settings.Get(conn), true, conn)
		{
		}

		/// <summary>
		/// The user with this id from susers, or the anonymous user (id 2) when there is none.
		/// </summary>
		public User(int id, Settings settings, bool local, DbConnection conn)
		{
			this.settings = settings;
			this.local = local;
			this.ipAddress = Sys.IPAddress;
			string lng = null;

			if (!Load(id, conn)) Load(2, conn);
			if (attributes.Contains("lng")) lng = attributes["lng"].ToString();
			if (lng == null || lng.Length == 0) lng = settings != null && settings.Language != null ? settings.Language : "en";
			Language = lng;

			// Groups
			DbCommand cmd = new DbCommand("SELECT susers_rights.groupid, susergroups.name FROM susers_rights LEFT JOIN susergroups ON susergroups.id = susers_rights.groupid WHERE susers_rights.userid = @id ORDER BY susers_rights.groupid", conn);
			cmd.AddParameter("@id", this.id);
			DbDataReader dr = cmd.ExecuteReader();
			ArrayList groups = new ArrayList();
			StringBuilder ids = new StringBuilder(), names = new StringBuilder();
			while (dr.Read())
			{
				if (dr[0] == DBNull.Value) continue;
				string group = Convert.ToInt32(dr[0]).ToString();
				groups.Add(group);
				if (ids.Length != 0) { ids.Append(';'); names.Append(';'); }
				ids.Append(group);
				names.Append(dr[1].ToString());
			}
			dr.Close();
			groupId = ids.ToString();
			groupName = names.ToString();
			administratorRights = this.id == 1 || groups.Contains("1");

			// User administrators (rows "U<userid>" or "G<groupid>")
			cmd.CommandText = "SELECT userid, groupid FROM suseradministrators_rights";
			dr = cmd.ExecuteReader();
			while (dr.Read())
			{
				if (dr[0] != DBNull.Value && Convert.ToInt32(dr[0]) == this.id || dr[1] != DBNull.Value && groups.Contains(Convert.ToInt32(dr[1]).ToString()))
					likeAdministrator = true;
			}
			dr.Close();
			cmd.Dispose();
		}

		private bool Load(int id, DbConnection conn)
		{
			DbCommand cmd = new DbCommand("SELECT * FROM susers WHERE id = @id", conn);
			cmd.AddParameter("@id", id);
			DbDataReader dr = cmd.ExecuteReader();
			bool found = dr.Read();
			if (found)
			{
				attributes = new Hashtable(StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < dr.FieldCount; i++)
					attributes[dr.GetName(i)] = dr[i];
				this.id = Convert.ToInt32(dr["id"]);
				loginName = dr["loginname"].ToString();
				// Name as WebService2's login builds it: full name, else title name surname, else login name.
				name = attributes.Contains("fullname") ? attributes["fullname"].ToString()
					: (Parser.ToString(attributes["title"]) + " " + Parser.ToString(attributes["name"]) + " " + Parser.ToString(attributes["surname"])).Trim();
				if (name.Length == 0) name = loginName;
				email = Parser.ToString(attributes["email"]);
				password = Parser.ToString(attributes["password"]);
			}
			dr.Close();
			cmd.Dispose();
			return found;
		}

		#region Session

		/// <summary>
		/// The user of the current session (of the request when there is no session, of the program
		/// when there is no web request).
		/// </summary>
		public static User Current
		{
			get
			{
				HttpContext context = HttpContext.Current;
				if (context == null) return current == null ? current = new User() : current;
				if (context.Session != null)
				{
					if (context.Session[SessionKey] == null) StartSession();
					return (User)context.Session[SessionKey];
				}
				if (context.Items[SessionKey] == null) context.Items[SessionKey] = new User();
				return (User)context.Items[SessionKey];
			}
			set
			{
				HttpContext context = HttpContext.Current;
				if (context == null) current = value;
				else if (context.Session != null) context.Session[SessionKey] = value;
				else context.Items[SessionKey] = value;
			}
		}

		/// <summary>
		/// A new session starts as the anonymous user (id 2) of the database.
		/// </summary>
		public static void StartSession()
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			try
			{
				Current = new User(2, Settings.Get(), true, conn);
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}
		}

		private static string SessionID
		{
			get
			{
				HttpContext context = HttpContext.Current;
				return context == null || context.Session == null ? "" : context.Session.SessionID;
			}
		}

		/// <summary>
		/// Logs in with login name and password, as WebService2's Login checks them: the password is
		/// stored encrypted with key_Password; a user other than the anonymous one takes a seat
		/// (LoginManagement) and gets a sonlineusers row; a failed login leaves a sinvalidlogins row.
		/// Returns "" (or "OK\r\n" + script of the DravaTor.Login external function) on success, else
		/// the message to show (Dictionary[677] when the seats are taken).
		/// </summary>
		public static string Login(string loginname, string password, bool cookie, bool local, User user, DbConnection conn)
		{
			DbCommand cmd = new DbCommand("SELECT id FROM susers WHERE loginname = @loginname AND password = @password", conn);
			cmd.AddParameter("@loginname", loginname);
			cmd.AddParameter("@password", Security.Encrypt(password, Security.key_Password, Security.IV));
			DbDataReader dr = cmd.ExecuteReader();
			if (!dr.Read())
			{
				dr.Close();
				DataSaver ds = new DataSaver("sinvalidlogins", 0, cmd);
				ds.Add("date_", DateTime.Now);
				ds.Add("ipaddress", Sys.IPAddress);
				ds.Add("loginname", loginname);
				ds.Add("publicpassword", "*****");
				ds.Execute();
				cmd.Dispose();
				return user.Dictionary[486];
			}
			int id = Convert.ToInt32(dr["id"]);
			dr.Close();
			string result = Login(id, loginname, cookie, local, user, cmd);
			cmd.Dispose();
			return result;
		}

		/// <summary>
		/// Logs in the user whose susers.account is this (Windows) account name.
		/// </summary>
		public static string LoginByAccount(string account, User user, DbConnection conn)
		{
			DbCommand cmd = new DbCommand("SELECT id, loginname FROM susers WHERE account = @account", conn);
			cmd.AddParameter("@account", account);
			DbDataReader dr = cmd.ExecuteReader();
			if (!dr.Read())
			{
				dr.Close();
				cmd.Dispose();
				return user.Dictionary[486];
			}
			int id = Convert.ToInt32(dr["id"]);
			string loginname = dr["loginname"].ToString();
			dr.Close();
			string result = Login(id, loginname, false, true, user, cmd);
			cmd.Dispose();
			return result;
		}

		private static string Login(int id, string loginname, bool cookie, bool local, User user, DbCommand cmd)
		{
			if (id != 2)
			{
				int[] max = LoginManagement.Max();
				int[] count = LoginManagement.Count(cmd.Connection);
				if (count[0] >= max[0]) return user.Dictionary[677];
				LoginManagement.Add(SessionID, id, loginname, Sys.IPAddress, local, true, false, Sys.SingleLogin, cmd);
			}

			Current = new User(id, user.Settings, local, cmd.Connection);
			if (cookie) AddCookie(loginname);

			string script = ExternalFunctions.ngef("DravaTor.Login", new string[0], false, cmd, cmd.Connection);
			return script != null && script.StartsWith("OK\r\n") ? script : "";
		}

		/// <summary>
		/// Ends the login of this session: removes its sonlineusers row.
		/// </summary>
		public static void Logout(string session, DbConnection conn)
		{
			DbCommand cmd = new DbCommand(conn);
			LoginManagement.Remove(session, false, cmd);
			cmd.Dispose();
		}

		/// <summary>
		/// Changes the password of the current user. Returns "" or the message to show.
		/// </summary>
		public static string ChangePassword(string actual, string newPassword, string newPassword2)
		{
			User user = Current;
			if (user.ID == 2) return user.Dictionary[670];
			if (newPassword != newPassword2) return user.Dictionary[425];

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			try
			{
				DbCommand cmd = new DbCommand("SELECT COUNT(*) FROM susers WHERE id = @id AND password = @password", conn);
				cmd.AddParameter("@id", user.ID);
				cmd.AddParameter("@password", Security.Encrypt(actual, Security.key_Password, Security.IV));
				if (cmd.ExecuteScalar2() == 0)
				{
					cmd.Dispose();
					return user.Dictionary[486];
				}
				string encrypted = Security.Encrypt(newPassword, Security.key_Password, Security.IV);
				cmd.CommandText = "UPDATE susers SET password = @password WHERE id = @id";
				cmd.ClearParameters();
				cmd.AddParameter("@password", encrypted);
				cmd.AddParameter("@id", user.ID);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				user.password = encrypted;
				return "";
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}
		}

		#endregion

		#region Cookie

		/// <summary>
		/// The login names used on this browser, latest first.
		/// </summary>
		public static ArrayList Cookie(HttpContext context)
		{
			ArrayList names = new ArrayList();
			HttpCookie cookie = context.Request.Cookies[CookieName];
			if (cookie != null && cookie.Value != null)
				foreach (string s in cookie.Value.Split('|'))
					if (s.Length != 0) names.Add(HttpUtility.UrlDecode(s));
			return names;
		}

		/// <summary>
		/// Offers the login names of the cookie in the combo box, the latest one selected.
		/// </summary>
		public static void FillCookie(DravaTor.ComboBox cb, HttpContext context)
		{
			ArrayList names = Cookie(context);
			cb.Items.Clear();
			foreach (string s in names) cb.Items.Add(s);
			if (names.Count != 0) cb.Value = names[0].ToString();
		}

		public static void ClearCookie()
		{
			HttpCookie cookie = new HttpCookie(CookieName, "");
			cookie.Expires = DateTime.Now.AddDays(-1);
			HttpContext.Current.Response.Cookies.Set(cookie);
		}

		private static void AddCookie(string loginname)
		{
			HttpContext context = HttpContext.Current;
			if (context == null) return;
			ArrayList names = Cookie(context);
			names.Remove(loginname);
			names.Insert(0, loginname);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < names.Count && i < 10; i++)
			{
				if (i != 0) sb.Append('|');
				sb.Append(HttpUtility.UrlEncode(names[i].ToString()));
			}
			HttpCookie cookie = new HttpCookie(CookieName, sb.ToString());
			cookie.Expires = DateTime.Now.AddYears(1);
			context.Response.Cookies.Set(cookie);
		}

		#endregion

		#region Properties

		public int ID { get { return id; } }
		public string LoginName { get { return loginName; } }
		public string Name { get { return name; } }
		public string Email { get { return email; } }

		/// <summary>
		/// The user's password in plain text (stored encrypted with key_Password).
		/// </summary>
		public string Password { get { return password.Length == 0 ? "" : Security.Decrypt(password, Security.key_Password, Security.IV); } }

		public string IPAddress { get { return ipAddress; } }
		public bool Local { get { return local; } }
		public bool RequiresExternalLicense { get { return requiresExternalLicense; } }

		/// <summary>
		/// The ids of the user's groups (susers_rights), separated by ';'; the names in GroupName.
		/// </summary>
		public string GroupId { get { return groupId; } }
		public string GroupName { get { return groupName; } }

		/// <summary>
		/// Id 1 and the members of group 1.
		/// </summary>
		public bool AdministratorRights { get { return administratorRights; } }
		public bool Administrator { get { return administratorRights; } }

		/// <summary>
		/// Named in suseradministrators_rights (by user or group): administers users without being an
		/// administrator.
		/// </summary>
		public bool LikeAdministrator { get { return likeAdministrator; } }
		public bool UserAdministrator { get { return administratorRights || likeAdministrator; } }

		/// <summary>
		/// The columns of the user's susers row by name (any case).
		/// </summary>
		public Hashtable Attributes { get { return attributes; } }

		public Random Random { get { return random; } }

		public Settings Settings
		{
			get
			{
				if (settings == null)
				{
					if (HttpContext.Current != null) settings = Settings.Get();
					else
					{
						settings = new Settings();
						settings.RootPath = System.Config.RootPath;
						settings.Language = language;
					}
				}
				return settings;
			}
			set { settings = value; }
		}

		public string Language
		{
			get { return language; }
			set
			{
				language = value == null || value.Length == 0 ? "en" : value;
				dictionary = new DravaTorDictionary2(language);
				try { culture = CultureInfo.CreateSpecificCulture(language == "cz" ? "cs" : language); }
				catch (ArgumentException) { culture = CultureInfo.InvariantCulture; }
			}
		}

		public DravaTorDictionary2 Dictionary { get { return dictionary; } }
		public DravaTorDictionary2 Dictionary2 { get { return dictionary; } }
		public CultureInfo Culture { get { return culture; } }

		public string DateFormat { get { return Parser.DateFormat; } }
		public string DateTimeFormat { get { return Parser.DateTimeFormat; } }
		public string DateSeparator { get { return "."; } }

		/// <summary>
		/// Width in pixels of the day-name prefix of a date: wider for cultures with day names longer
		/// than two letters.
		/// </summary>
		public int DayPrefixWidth
		{
			get
			{
				foreach (string s in culture.DateTimeFormat.AbbreviatedDayNames)
					if (s.Length > 2) return 26;
				return 18;
			}
		}

		#endregion

		#region Texts

		/// <summary>
		/// The non-empty terms joined by the separator.
		/// </summary>
		public string Join(string separator, params object[] terms)
		{
			StringBuilder sb = new StringBuilder();
			foreach (object o in terms)
			{
				string s = o == null ? "" : o.ToString();
				if (s.Length == 0) continue;
				if (sb.Length != 0) sb.Append(separator);
				sb.Append(s);
			}
			return sb.ToString();
		}

		/// <summary>
		/// A multilingual text ("text#de:Text#fr:Texte") in the user's language.
		/// </summary>
		public string Translate(object value)
		{
			return DravaTorDictionary.Translate(value == null ? "" : value.ToString(), language);
		}

		/// <summary>
		/// The text with each '@' replaced by the next value.
		/// </summary>
		public string Format(string text, params object[] values)
		{
			StringBuilder sb = new StringBuilder();
			int n = 0;
			foreach (char c in text)
			{
				if (c == '@' && n < values.Length) sb.Append(values[n++]);
				else sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The value between the quotation marks of the user's language, HTML-encoded when html.
		/// </summary>
		public string InDoubleQuotes(object value, bool html)
		{
			string s = value == null ? "" : value.ToString();
			if (html) s = HttpUtility.HtmlEncode(s);
			switch (language)
			{
				case "cz": case "cs": case "sk": case "de": return "\u201E" + s + "\u201C";
				case "fr": return "\u00AB " + s + " \u00BB";
				default: return "\u201C" + s + "\u201D";
			}
		}

		public string RemoveUnsafeTags(string value)
		{
			return Html.RemoveUnsafeTags(value);
		}

		public void RemoveUnsafeTags(ref string value)
		{
			value = Html.RemoveUnsafeTags(value);
		}

		/// <summary>
		/// Plain text as HTML: encoded, line breaks as &lt;br&gt;.
		/// </summary>
		public string FormatPlainText(string value)
		{
			return value == null ? "" : HttpUtility.HtmlEncode(value).Replace("\r\n", "<br>").Replace("\n", "<br>");
		}

		public string FormatPlainText(object value)
		{
			return FormatPlainText(value == null ? "" : value.ToString());
		}

		public void FormatPlainText(ref string value)
		{
			value = FormatPlainText(value);
		}

		/// <summary>
		/// Plain text as HTML; with paragraphs, each block between empty lines is a &lt;p&gt;.
		/// </summary>
		public string FormatPlainText(object value, bool paragraphs)
		{
			string s = value == null ? "" : value.ToString().Replace("\r\n", "\n");
			if (!paragraphs) return FormatPlainText(s);
			StringBuilder sb = new StringBuilder();
			foreach (string p in s.Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (p.Trim().Length == 0) continue;
				sb.Append("<p>");
				sb.Append(FormatPlainText(p.Trim('\n')));
				sb.Append("</p>");
			}
			return sb.ToString();
		}

		#endregion

		#region Numbers and dates

		public string FormatDouble(object value)
		{
			return Parser.FormatDouble(value == null ? "" : value.ToString(), "", false);
		}

		public string FormatDouble(string value, string symbol, bool html)
		{
			return Parser.FormatDouble(value, symbol, html);
		}

		public string FormatCurrency(object value)
		{
			return Parser.FormatCurrency(value == null ? "" : value.ToString(), "", false, this);
		}

		public string FormatCurrency(object value, object symbol)
		{
			return Parser.FormatCurrency(value == null ? "" : value.ToString(), symbol == null ? "" : symbol.ToString(), false, this);
		}

		public string FormatCurrency(string value, string symbol, bool html)
		{
			return Parser.FormatCurrency(value, symbol, html, this);
		}

		public string FormatDate(DateTime value)
		{
			return value.ToString(Parser.DateFormat, culture);
		}

		/// <summary>
		/// The date, with the week of the year in brackets when weekNumber.
		/// </summary>
		public string FormatDate(DateTime value, bool weekNumber)
		{
			return weekNumber ? FormatDate(value) + " (" + Week(value) + ")" : FormatDate(value);
		}

		public string FormatDateTime(DateTime value)
		{
			return value.ToString(Parser.DateTimeFormat, culture);
		}

		/// <summary>
		/// Date and time (the date alone at midnight), with the week of the year when weekNumber.
		/// </summary>
		public string FormatDateTime(DateTime value, bool weekNumber)
		{
			return FormatDateTime(value, weekNumber, Parser.Format.Default, false);
		}

		/// <summary>
		/// Date and time as the format says: Time the time of a time value ("HH:mm", may be
		/// negative); Auto, DayAndDate, WithDayPrefix, Line and Mail with the day name before the
		/// date; None the long date; ShortDate without the year, ShortTime the time. Midnight times
		/// are left out.
		/// </summary>
		public string FormatDateTime(object value, bool weekNumber, Parser.Format format, bool html)
		{
			if (value == null || value.ToString().Length == 0) return "";
			if (format == Parser.Format.Time || format == Parser.Format.Time_Separator)
				return Parser.FormatDateTime(value, Parser.Format.Time_Separator, html, this);

			DateTime date;
			if (value is DateTime) date = (DateTime)value;
			else if (!DateTime.TryParse(value.ToString(), new CultureInfo("cs-CZ"), DateTimeStyles.None, out date)) return value.ToString();

			string s;
			bool time = date.TimeOfDay != TimeSpan.Zero;
			switch (format)
			{
				case Parser.Format.None:
					s = date.ToString("D", culture);
					break;
				case Parser.Format.DayAndDate:
				case Parser.Format.Date_Prefix:
					s = DayPrefix(date, html) + FormatDate(date);
					break;
				case Parser.Format.Default:
					s = time ? FormatDateTime(date) : FormatDate(date);
					break;
				default:
					if ((format & (Parser.Format.ShortDate | Parser.Format.ShortTime)) != 0)
					{
						s = ((format & Parser.Format.ShortDate) != 0 ? DayPrefix(date, html) + date.ToString("dd.MM.", culture) : "")
							+ ((format & Parser.Format.ShortTime) != 0 && time ? " " + date.ToString(Parser.TimeFormat, culture) : "");
						s = s.Trim();
					}
					else s = DayPrefix(date, html) + (time ? FormatDateTime(date) : FormatDate(date));
					break;
			}
			return weekNumber ? s + " (" + Week(date) + ")" : s;
		}

		/// <summary>
		/// Date and/or time: date with the day name when dayPrefix, time with seconds when seconds.
		/// </summary>
		public string FormatDateTime(DateTime value, bool date, bool dayPrefix, bool time, bool seconds)
		{
			string s = "";
			if (date) s = (dayPrefix ? DayPrefix(value, false) : "") + FormatDate(value);
			if (time) s = (s + " " + value.ToString(seconds ? "HH:mm:ss" : Parser.TimeFormat, culture)).Trim();
			return s;
		}

		private string DayPrefix(DateTime date, bool html)
		{
			string day = date.ToString("ddd", culture);
			return html ? "<span style=\"width:" + DayPrefixWidth + "px\">" + day + "</span>" : day + " ";
		}

		private int Week(DateTime date)
		{
			return culture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
		}

		/// <summary>
		/// A duration in seconds ("0.125 s").
		/// </summary>
		public string FormatTimeSpan(TimeSpan value)
		{
			return value.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " s";
		}

		/// <summary>
		/// A number of months ("6 months").
		/// </summary>
		public string FormatMonths(int months)
		{
			return months + " " + (months == 1 ? Dictionary[1207] : Dictionary[1208]);
		}

		/// <summary>
		/// A query-string parameter that keeps the browser from using a cached page.
		/// </summary>
		public string RandomParameters()
		{
			return "&r=" + random.Next();
		}

		#endregion

		#region Tables

		/// <summary>
		/// A table as HTML: a title row, a header row when header, the cells HTML-encoded when
		/// encode. The columns are all of the table's, or those named "dbname!caption" (a name
		/// between '|' is centred); rows are grouped under the values of groupColumn when given.
		/// </summary>
		internal string FormatDataTable2(DataTable table, string title, string groupColumn, bool encode, bool header, C.Moduls.CSS css, params string[] columns)
		{
			return FormatDataView2(table.DefaultView, title, groupColumn, encode, header, css, columns);
		}

		internal string FormatDataView2(DataView view, string title, string groupColumn, bool encode, bool header, C.Moduls.CSS css, params string[] columns)
		{
			ArrayList names = new ArrayList(), captions = new ArrayList(), centred = new ArrayList();
			if (columns == null || columns.Length == 0)
			{
				foreach (DataColumn c in view.Table.Columns)
					if (c.ColumnName != groupColumn) { names.Add(c.ColumnName); captions.Add(c.ColumnName); centred.Add(false); }
			}
			else
			{
				foreach (string c in columns)
				{
					bool centre = c.StartsWith("|") && c.EndsWith("|");
					string spec = centre ? c.Trim('|') : c;
					int i = spec.IndexOf('!');
					names.Add(i == -1 ? spec : spec.Substring(0, i));
					captions.Add(i == -1 ? spec : spec.Substring(i + 1));
					centred.Add(centre);
				}
			}

			StringBuilder sb = new StringBuilder();
			sb.Append("<table class=\"DataTable\" cellspacing=\"0\" cellpadding=\"3\" border=\"1\" style=\"border-collapse:collapse\">");
			if (title != null && title.Length != 0)
			{
				sb.Append("<tr><th colspan=\"" + names.Count + "\" align=\"left\">");
				sb.Append(HttpUtility.HtmlEncode(title));
				sb.Append("</th></tr>");
			}
			if (header)
			{
				sb.Append("<tr>");
				foreach (string c in captions) { sb.Append("<th>"); sb.Append(c); sb.Append("</th>"); }
				sb.Append("</tr>");
			}
			object group = null;
			foreach (DataRowView row in view)
			{
				if (groupColumn != null && view.Table.Columns.Contains(groupColumn) && !Equals(row[groupColumn], group))
				{
					group = row[groupColumn];
					sb.Append("<tr><td colspan=\"" + names.Count + "\"><b>");
					sb.Append(HttpUtility.HtmlEncode(FormatValue(group)));
					sb.Append("</b></td></tr>");
				}
				sb.Append("<tr>");
				for (int i = 0; i < names.Count; i++)
				{
					sb.Append((bool)centred[i] ? "<td align=\"center\">" : "<td>");
					string s = view.Table.Columns.Contains(names[i].ToString()) ? FormatValue(row[names[i].ToString()]) : "";
					sb.Append(encode ? HttpUtility.HtmlEncode(s) : s);
					sb.Append("</td>");
				}
				sb.Append("</tr>");
			}
			sb.Append("</table>");
			return sb.ToString();
		}

		/// <summary>
		/// A table as text: columns separated by tabs, a header line of the column names when
		/// header, values trimmed to one line when oneLine.
		/// </summary>
		public string FormatDataTableText(DataTable table, bool header, bool oneLine)
		{
			StringBuilder sb = new StringBuilder();
			if (header)
			{
				for (int i = 0; i < table.Columns.Count; i++)
				{
					if (i != 0) sb.Append('\t');
					sb.Append(table.Columns[i].ColumnName);
				}
				sb.Append(Environment.NewLine);
			}
			foreach (DataRow row in table.Rows)
			{
				for (int i = 0; i < table.Columns.Count; i++)
				{
					if (i != 0) sb.Append('\t');
					string s = FormatValue(row[i]);
					sb.Append(oneLine ? s.Replace("\r\n", " ").Replace("\n", " ") : s);
				}
				sb.Append(Environment.NewLine);
			}
			return sb.ToString();
		}

		private string FormatValue(object value)
		{
			if (value is DateTime) return ((DateTime)value).TimeOfDay == TimeSpan.Zero ? FormatDate((DateTime)value) : FormatDateTime((DateTime)value);
			return value == null || value == DBNull.Value ? "" : value.ToString();
		}

		#endregion
	}
}
