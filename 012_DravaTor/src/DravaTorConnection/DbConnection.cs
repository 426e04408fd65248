using System;
using System.Collections;
using System.Data;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// A database connection whose server the connection string selects (see GetDriver). Besides
	/// the connection it carries the context of the page or script that uses it: the page, its
	/// message label, the user, the registered record, client events, holidays and caches.
	/// </summary>
	public class DbConnection : IDisposable
	{
		private string connectionString;
		private DbDriver driver;
		internal System.Data.Common.DbConnection connection;
		internal System.Data.Common.DbTransaction transaction;
		private bool disposed;

		private System.Web.UI.WebControls.Label label;
		private C.User user;
		private DataRow row;
		private System.Web.UI.Page page;
		private IList container;
		private ClientEvents clientEvents;
		private C.Moduls.Holidays holidays;
		private string holidaysFilter;

		public TimeSpan LastQueryDuration;
		public bool EnableLogging;
		public bool EnableLogging2;
		public string EnableLogging2_Url;
		public string Holidays_RowFilter;
		public Hashtable ClearCache;
		public PrintingProcess PrintingProcess;

		public DbConnection()
		{
		}

		public DbConnection(string connectionString)
		{
			this.ConnectionString = connectionString;
		}

		#region Connection
		/// <summary>
		/// The connection string as given (Config\ConnectionString.txt), trimmed. An optional
		/// "Driver=SqlServer|MySQL|Firebird" entry names the server; it is not passed on.
		/// </summary>
		public string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value == null ? "" : value.Trim();
				driver = GetDriver(connectionString);
			}
		}

		public DbDriver Driver
		{
			get { return driver; }
		}

		/// <summary>
		/// The database name; for Firebird the database file's path.
		/// </summary>
		public string Database
		{
			get { return Value(Parse(connectionString), "Database", "Initial Catalog"); }
		}

		public string Server
		{
			get { return Value(Parse(connectionString), "Server", "Data Source", "Host"); }
		}

		/// <summary>
		/// The server a connection string is for: a "Driver" entry if there is one; Firebird for a
		/// string with Dialect or ServerType, or a .fdb/.gdb database; MySQL (MariaDB) for one with
		/// Uid, Pwd, Port, SslMode or CharSet; otherwise SQL Server.
		/// </summary>
		public static DbDriver GetDriver(string connectionString)
		{
			System.Data.Common.DbConnectionStringBuilder b = Parse(connectionString);
			string d = Value(b, "Driver").ToLower();
			if (d == "mysql" || d == "mariadb") return DbDriver.MySQL;
			if (d == "firebird") return DbDriver.Firebird;
			if (d == "sqlserver") return DbDriver.SqlServer;
			string database = Value(b, "Database", "Initial Catalog").ToLower();
			if (b.ContainsKey("Dialect") || b.ContainsKey("ServerType") || database.EndsWith(".fdb") || database.EndsWith(".gdb"))
				return DbDriver.Firebird;
			if (b.ContainsKey("Uid") || b.ContainsKey("Pwd") || b.ContainsKey("Port") || b.ContainsKey("SslMode") || b.ContainsKey("CharSet"))
				return DbDriver.MySQL;
			return DbDriver.SqlServer;
		}

		private static System.Data.Common.DbConnectionStringBuilder Parse(string connectionString)
		{
			System.Data.Common.DbConnectionStringBuilder b = new System.Data.Common.DbConnectionStringBuilder();
			b.ConnectionString = connectionString == null ? "" : connectionString.Trim();
			return b;
		}

		private static string Value(System.Data.Common.DbConnectionStringBuilder b, params string[] keys)
		{
			object o;
			foreach (string key in keys)
				if (b.TryGetValue(key, out o) && o != null)
					return o.ToString();
			return "";
		}

		public void Open()
		{
			if (connection == null)
			{
				System.Data.Common.DbConnectionStringBuilder b = Parse(connectionString);
				b.Remove("Driver");
				switch (driver)
				{
					case DbDriver.MySQL:
						MySqlConnector.MySqlConnectionStringBuilder mb = new MySqlConnector.MySqlConnectionStringBuilder(b.ConnectionString);
						// The code's SQL may hold @name texts that are no parameters; zero dates
						// (written by the non-strict mode) read as DateTime.MinValue; parameter
						// values are escaped for the NO_BACKSLASH_ESCAPES mode set below.
						mb.AllowUserVariables = true;
						mb.ConvertZeroDateTime = true;
						mb.NoBackslashEscapes = true;
						connection = new MySqlConnector.MySqlConnection(mb.ConnectionString);
						break;
					case DbDriver.SqlServer:
						connection = new System.Data.SqlClient.SqlConnection(b.ConnectionString);
						break;
					default:
						throw new NotSupportedException("No " + driver + " driver is available.");
				}
			}
			connection.Open();
			if (driver == DbDriver.MySQL)
			{
				// ParserSql only doubles quotes, so backslashes must stay plain characters; values
				// too long or of the wrong form are adjusted as SQL Server's callers expect.
				System.Data.Common.DbCommand c = connection.CreateCommand();
				c.CommandText = "SET SESSION sql_mode = 'NO_BACKSLASH_ESCAPES,NO_ENGINE_SUBSTITUTION'";
				c.ExecuteNonQuery();
				c.Dispose();
			}
		}

		public void Close()
		{
			transaction = null;
			if (connection != null)
				connection.Close();
		}

		public void Dispose()
		{
			Close();
			if (connection != null)
				connection.Dispose();
			connection = null;
			disposed = true;
		}

		public bool IsDisposed
		{
			get { return disposed; }
		}

		public ConnectionState State
		{
			get { return connection == null ? ConnectionState.Closed : connection.State; }
		}

		/// <summary>
		/// Begins a transaction; the commands and Data calls on this connection take part in it
		/// until it is committed or rolled back.
		/// </summary>
		public System.Data.Common.DbTransaction BeginTransaction()
		{
			return transaction = connection.BeginTransaction();
		}

		/// <summary>
		/// The connection's transaction while it is still open, else null.
		/// </summary>
		internal System.Data.Common.DbTransaction ActiveTransaction
		{
			get
			{
				if (transaction != null && transaction.Connection == null)
					transaction = null;
				return transaction;
			}
		}

		/// <summary>
		/// The formats ParserSql writes date literals in: [0] a date, [1] a date with time.
		/// </summary>
		public string[] DateFormat()
		{
			if (driver == DbDriver.SqlServer)
				return new string[] { "yyyyMMdd", "yyyyMMdd HH:mm:ss" };
			return new string[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" };
		}

		/// <summary>
		/// The database's tables in a column "name", by name; with tablesOnly false the views too.
		/// </summary>
		public DataTable Tables(bool tablesOnly)
		{
			string sql = "SELECT TABLE_NAME AS name FROM INFORMATION_SCHEMA.TABLES WHERE " +
				(driver == DbDriver.MySQL ? "TABLE_SCHEMA = DATABASE()" : "1 = 1") +
				(tablesOnly ? " AND TABLE_TYPE = 'BASE TABLE'" : "") + " ORDER BY TABLE_NAME";
			return Data.Get(sql, this);
		}
		#endregion

		#region Logging
		/// <summary>
		/// Writes a line to Logs\DbConnection.log when logging is enabled on this connection.
		/// </summary>
		/// <summary>As Log with no count.</summary>
		public void Log(string text, TimeSpan elapsed)
		{
			Log(text, elapsed, -1);
		}

		public void Log(string text, TimeSpan elapsed, int n)
		{
			if (EnableLogging || EnableLogging2)
				C.Log.WriteToLogsDirectory("DbConnection", (EnableLogging2_Url == null ? "" : EnableLogging2_Url + " ") +
					elapsed.TotalMilliseconds.ToString("0") + " ms" + (n < 0 ? "" : " (" + n + ")") + " " + text);
		}

		internal void Executed(string sql, TimeSpan elapsed)
		{
			LastQueryDuration = elapsed;
			if (EnableLogging2)
				Log(sql, elapsed, -1);
		}
		#endregion

		#region Page and script context
		/// <summary>
		/// Registers the record being worked on (its first row), the page, the label that shows
		/// messages and the user.
		/// </summary>
		public void Register(DataTable newdata, DataTable history, System.Web.UI.Page page, System.Web.UI.WebControls.Label label, C.User user)
		{
			if (newdata != null && newdata.Rows.Count != 0)
				this.row = newdata.Rows[0];
			this.page = page;
			this.label = label;
			this.user = user;
		}

		public void Register(DataRow row)
		{
			this.row = row;
		}

		/// <summary>
		/// A value of the registered record.
		/// </summary>
		public object this[string name]
		{
			get { return row[name]; }
			set { row[name] = value; }
		}

		public bool Contains(string name)
		{
			return row != null && row.Table.Columns.Contains(name);
		}

		public System.Web.UI.Page Page
		{
			get { return page; }
		}

		/// <summary>
		/// Objects kept for the lifetime of the connection.
		/// </summary>
		public IList Container
		{
			get
			{
				if (container == null)
					container = new ArrayList();
				return container;
			}
		}

		public ClientEvents ClientEvents
		{
			get
			{
				if (clientEvents == null)
					clientEvents = new ClientEvents();
				return clientEvents;
			}
		}

		/// <summary>
		/// The holidays of sholiday, limited by Holidays_RowFilter; loaded again when the filter
		/// changes.
		/// </summary>
		internal C.Moduls.Holidays Holidays
		{
			get
			{
				if (holidays == null || holidaysFilter != Holidays_RowFilter)
				{
					holidays = C.Moduls.Holidays.Load(this);
					holidaysFilter = Holidays_RowFilter;
				}
				return holidays;
			}
		}

		/// <summary>
		/// Shows a script's message in the registered label, or throws it as an error.
		/// </summary>
		public void WriteMessage(string text, bool throwException)
		{
			if (throwException)
				throw new Exception(text);
			if (label != null)
				label.Text += text;
		}

		/// <summary>
		/// Called by ExternalFunctions.ngef for a function it does not know: logs it and gives "".
		/// </summary>
		public string ExternalFunctionNotFound(string id, DbCommand cmd)
		{
			C.Log.WriteToLogsDirectory("System", "External function not found: " + id);
			return "";
		}
		#endregion
	}
}
