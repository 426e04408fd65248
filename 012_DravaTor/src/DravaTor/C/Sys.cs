/*
 * Keeps application-wide settings in the ASP.NET Application state and exposes them as typed
 * static properties, along with a few helpers that read the request, session, configuration folder
 * and database. Most boolean and numeric setters store the value as a string, and their getters
 * convert it back through Parser. Other helpers do four jobs: turn away non-administrators while
 * the under-construction file exists, mail the configured administrator address, record the active
 * portal both in the scompanies table and in Application state, and run SQL queries into
 * DataTables.
 */
namespace DravaTor.C
{
	using System;
	using System.Collections;
	using System.Web;
	using System.IO;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Web.UI;
	using Independentsoft.Email.Mime;
	
	class Sys
	{
		/// <summary>
		/// The build part of the assembly version is read as a day count added to the fixed base
		/// date in the code; a build number of 100, for example, yields the base date plus 100
		/// days.
		/// </summary>
		public static DateTime Version_Date { get { return new DateTime(2000, 1, 1).AddDays(Assembly.GetExecutingAssembly().GetName().Version.Build); } }

		/// <summary>
		/// These first string getters call ToString on the stored object directly, unlike the
		/// Parser-based getters further down, so the key must be set before they are read.
		/// </summary>
		public static string Language { get { return HttpContext.Current.Application["Language"].ToString(); } set { HttpContext.Current.Application["Language"] = value; } }
		public static string Version { get { return HttpContext.Current.Application["Version"].ToString(); } set { HttpContext.Current.Application["Version"] = value; } }
		/// <summary>
		/// Booleans are stored as the text of bool.ToString and parsed back by Parser.ToBool on
		/// every read.
		/// </summary>
		public static bool BlindFriendly { get { return Parser.ToBool(HttpContext.Current.Application["BlindFriendly"]); } set { HttpContext.Current.Application["BlindFriendly"] = value.ToString(); } }
		public static string Copyright { get { return HttpContext.Current.Application["Copyright"].ToString(); } set { HttpContext.Current.Application["Copyright"] = value; } }
		/// <summary>
		/// Stored as the array itself; the getter casts it back, so any other type stored under
		/// this key would fail the cast.
		/// </summary>
		public static string[] DateFormat { get { return (string[])HttpContext.Current.Application["DateFormat"]; } set { HttpContext.Current.Application["DateFormat"] = value; } }
		public static bool DenyExport { get { return Parser.ToBool(HttpContext.Current.Application["DenyExport"]); } set { HttpContext.Current.Application["DenyExport"] = value.ToString(); } }
		public static bool DenySynchro { get { return Parser.ToBool(HttpContext.Current.Application["DenySynchro"]); } set { HttpContext.Current.Application["DenySynchro"] = value.ToString(); } }
		public static bool Developer { get { return Parser.ToBool(HttpContext.Current.Application["Developer"]); } set { HttpContext.Current.Application["Developer"] = value.ToString(); } }
		public static bool FlatDesign { get { return Parser.ToBool(HttpContext.Current.Application["FlatDesign"]); } set { HttpContext.Current.Application["FlatDesign"] = value.ToString(); } }
		public static bool SingleLogin { get { return Parser.ToBool(HttpContext.Current.Application["SingleLogin"]); } set { HttpContext.Current.Application["SingleLogin"] = value.ToString(); } }
		public static bool Demo { get { return Parser.ToBool(HttpContext.Current.Application["Demo"]); } set { HttpContext.Current.Application["Demo"] = value.ToString(); } }
		public static double SessionTimeout { get { return Parser.ToDouble(HttpContext.Current.Application["SessionTimeout"]); } set { HttpContext.Current.Application["SessionTimeout"] = value.ToString(); } }
		/// <summary>
		/// MACs and Licence are kept as untyped objects; callers decide what they hold.
		/// </summary>
		public static object MACs { get { return HttpContext.Current.Application["MACs"]; } set { HttpContext.Current.Application["MACs"] = value; } }
		public static object Licence { get { return HttpContext.Current.Application["Licence"]; } set { HttpContext.Current.Application["Licence"] = value; } }
		public static bool NoLicence { get { return Parser.ToBool(HttpContext.Current.Application["NoLicence"]); } set { HttpContext.Current.Application["NoLicence"] = value.ToString(); } }
		/// <summary>
		/// Clears the active column on every scompanies row first, then sets it to the text of true
		/// on the row with the given id, so at most one row stays marked; the id is then cached in
		/// Application state for ActivePortal.
		/// </summary>
		public static void SetActivePortal(int value, DbConnection conn)
		{
			DbCommand cmd = new DbCommand("UPDATE scompanies SET active = NULL", conn);
			cmd.ExecuteNonQuery();
			
			cmd.CommandText = "UPDATE scompanies SET active = '" + true.ToString() + "' WHERE id = " + value;
			cmd.ExecuteNonQuery();
			cmd.Dispose();

			HttpContext.Current.Application["ActivePortal"] = value;
		}
		/// <summary>
		/// Has no setter; SetActivePortal writes this key together with the database.
		/// </summary>
		public static int ActivePortal { get { return Parser.ToInt32(HttpContext.Current.Application["ActivePortal"]); } }
		public static string Catalog { get { return Parser.ToString(HttpContext.Current.Application["Catalog"]);} set { HttpContext.Current.Application["Catalog"] = value; } }
		public static string Name { get { return Parser.ToString(HttpContext.Current.Application["Name"]); } set { HttpContext.Current.Application["Name"] = value; } }
		/// <summary>
		/// Passes the name and, when NoLicence is set, the "(Demo)" marker (otherwise an empty
		/// string) to user.Join with a space separator.
		/// </summary>
		public static string Name2(User user) { return user.Join(" ", Name, NoLicence ? "(Demo)" : ""); }
		public static bool Statistics { get { return Parser.ToBool(HttpContext.Current.Application["Statistics"]); } set { HttpContext.Current.Application["Statistics"] = value.ToString(); } }
		public static bool AutoReporting { get { return Parser.ToBool(HttpContext.Current.Application["AutoReporting"]); } set { HttpContext.Current.Application["AutoReporting"] = value.ToString(); } }
		public static bool Synchro { get { return Parser.ToBool(HttpContext.Current.Application["Synchro"]); } set { HttpContext.Current.Application["Synchro"] = value.ToString(); } }
		public static string SynchroPassword { get { return Parser.ToString(HttpContext.Current.Application["SynchroPassword"]); } set { HttpContext.Current.Application["SynchroPassword"] = value; } }
		/// <summary>
		/// Returns the contents of Config\UnderConstruction.txt under the root path, or null when
		/// the file does not exist; an empty file still returns a non-null string.
		/// </summary>
		public static string UnderConstruction()
		{
			string underConstruction = Config.RootPath + "Config\\UnderConstruction.txt";
			if (File.Exists(underConstruction))
				return Files.Read(underConstruction);
			return null;
		}
		public static void CheckUnderConstruction(User user, params DbConnection[] closeConnections)
		{
			// Administrators pass through; anyone else is redirected while the file exists, even
			// if it is empty.
			if (!user.AdministratorRights && Sys.UnderConstruction() != null)
			{
				// The given connections are closed and disposed before redirecting because
				// Response.End stops the request, so the caller never reaches its own cleanup.
				foreach (DbConnection conn in closeConnections)
				{
					conn.Close();
					conn.Dispose();
				}
				Client.RedirectTop(HttpContext.Current.Response, Config.Dots2Root + "UnderConstruction.aspx", true);
				HttpContext.Current.Response.End();
			}
		}
		/// <summary>
		/// Falls back to a local default address when no Url is stored or it is empty.
		/// </summary>
		public static string Url { get { string r = Parser.ToString(HttpContext.Current.Application["Url"]); return r.Length > 0 ? r : "http://localhost/DravaTor"; } set { HttpContext.Current.Application["Url"] = value; } }
		public static string Email { get { return Parser.ToString(HttpContext.Current.Application["Email"]); } set { HttpContext.Current.Application["Email"] = value; } }
		/// <summary>
		/// An empty or missing server name becomes localhost.
		/// </summary>
		public static string SmtpServer { get { string r = Parser.ToString(HttpContext.Current.Application["SmtpServer"]); return r == "" ? "localhost" : r; } set { HttpContext.Current.Application["SmtpServer"] = value; } }
		public static bool SmtpAuthentication { get { return Parser.ToBool(HttpContext.Current.Application["SmtpAuthentication"]); } set { HttpContext.Current.Application["SmtpAuthentication"] = value.ToString(); } }
		public static int SmtpAuthenticationType { get { return Parser.ToInt32(HttpContext.Current.Application["SmtpAuthenticationType"]); } set { HttpContext.Current.Application["SmtpAuthenticationType"] = value.ToString(); } }
		public static string SmtpAccount { get { return Parser.ToString(HttpContext.Current.Application["SmtpAccount"]); } set { HttpContext.Current.Application["SmtpAccount"] = value; } }
		public static string SmtpPassword { get { return Parser.ToString(HttpContext.Current.Application["SmtpPassword"]); } set { HttpContext.Current.Application["SmtpPassword"] = value; } }
		public static void InformAdministrator(string text, Settings settings)
		{
			// With no administrator Email configured nothing is sent; otherwise the subject is
			// Name, or a fixed product name when Name is empty.
			if (Email.Length == 0)
				return;

			Message msg = new Message();
			msg.From.EmailAddress = "license@mailer.example";
			msg.To.Add(Email);
			msg.Subject = Name != "" ? Name : "NET Genium";
			// Wraps the text in a span that fixes font family and size; the plain text is also
			// passed to Smtp.Send as its third argument.
			msg.HtmlBody = "<span style=\"font-family:Tahoma,Helvetica,Arial;font-size:12px;\">" + text + "</span>";
			Smtp.Send(msg, null, text, settings, null);
		}
		public static void InformAdministrator_AutoLogout(Page page, string session, string ip, User user)
		{
			// An explicit session id takes precedence over the page's own session id.
			string sessionID = session != null ? session : page.Session.SessionID;
			string application = Config.Root;
			// A root of "/" is replaced by a fixed product name in the log line.
			if (application == "/")
				application = "NET Genium";
			Log.WriteToLogsDirectory("System", "User " + user.Name + " (SessionID " + sessionID + ") was automatically logged out from " + application + (ip != null ? " (" + user.IPAddress + " -> " + ip + ")" : ""));

			// The mail text is entry 86 of the user's dictionary, formatted with the user name and
			// session id.
			InformAdministrator(string.Format(user.Dictionary[86], user.Name, sessionID) + (ip != null ? " " + user.IPAddress + " -> " + ip : ""), user.Settings);
		}
		public static int Navigator { get { return Parser.ToInt32(HttpContext.Current.Application["Navigator"]); } set { HttpContext.Current.Application["Navigator"] = value.ToString(); } }
		public static int Elearning { get { return Parser.ToInt32(HttpContext.Current.Application["Elearning"]); } set { HttpContext.Current.Application["Elearning"] = value.ToString(); } }
		
		/// <summary>
		/// Returns the client address with a trailing "%10" removed; with no HttpContext, or if
		/// reading the request throws, it returns the loopback address.
		/// </summary>
		public static string IPAddress { get { if (HttpContext.Current == null) return "127.0.0.1"; try { string ret = HttpContext.Current.Request.UserHostAddress; if (ret.EndsWith("%10")) ret = ret.Substring(0, ret.Length - 3); return ret; } catch { return "127.0.0.1"; } } }
		/// <summary>
		/// True for addresses starting with 10., 192.168. or 127., or inside 172.16 to 172.31 as
		/// decided by IsPrivate172.
		/// </summary>
		public static bool LocalIPAddress { get { string a = IPAddress; return a.StartsWith("10.") || a.StartsWith("192.168.") || IsPrivate172(a) || a.StartsWith("127."); } }
		private static bool IsPrivate172(string a)
		{
			string[] p = a.Split('.');
			int b;
			return p.Length == 4 && p[0] == "172" && int.TryParse(p[1], out b) && b >= 16 && b <= 31;
		}

		/// <summary>
		/// Collects distinct non-empty values in a per-session ArrayList under the ngef.aspx key,
		/// creating the list on first use; adding the same value twice keeps one copy.
		/// </summary>
		public static void AddExternalFunctionParameters(string value)
		{
			if (value.Length == 0)
				return;
			
			ArrayList param;
			if (HttpContext.Current.Session["ngef.aspx"] == null)
			{
				param = new ArrayList();
				HttpContext.Current.Session["ngef.aspx"] = param;
			}
			else
				param = (ArrayList)HttpContext.Current.Session["ngef.aspx"];
			if (!param.Contains(value))
				param.Add(value);
		}

		/// <summary>
		/// The web demo: the designer's save buttons only close their windows.
		/// </summary>
		public static bool WebDemo { get { return Parser.ToBool(HttpContext.Current.Application["WebDemo"]); } set { HttpContext.Current.Application["WebDemo"] = value.ToString(); } }

		/// <summary>
		/// The function table of the expression parser (LexicalAnalyzer), built on its first use.
		/// </summary>
		public static Hashtable ah;

		/// <summary>
		/// Values of Navigator: the menu of Apps.aspx, or the grid of App.aspx.
		/// </summary>
		public static class NavigatorType
		{
			public const int MakeUp = 0;
			public const int Grid = 1;
		}

		/// <summary>
		/// The rows of a query, read through the connection (the old pages' SqlConnection), or
		/// through a connection of its own.
		/// </summary>
		public static System.Data.DataTable DT(string query, System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.DataTable table = new System.Data.DataTable();
			System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(query, conn);
			// A timeout of 0 lets the query run without a time limit.
			adapter.SelectCommand.CommandTimeout = 0;
			// Fill uses the caller's connection and leaves it in the open or closed state it found
			// it in.
			adapter.Fill(table);
			adapter.Dispose();
			return table;
		}

		public static System.Data.DataTable DT(string query)
		{
			// Opens its own connection from Conn.ConnectionString and closes it after the other
			// overload fills the table.
			System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Conn.ConnectionString);
			conn.Open();
			System.Data.DataTable table = DT(query, conn);
			conn.Close();
			conn.Dispose();
			return table;
		}
	}
}
