/*
 * Serves rows of a database table as a DataTable, Hashtable, DataRow, DataView or ArrayList,
 * keeping results between requests in ASP.NET Application state under keys made of the table name,
 * a kind suffix and an index. Each accessor first asks UseCache; when it answers false the
 * accessor queries the database directly, opening and closing its own connection if none was
 * passed. Clear drops the cached objects and can record the change date in the sclearcache table.
 * UseCache reads that date and clears the cache when it differs from the last one seen. Hashtable,
 * DataRow and both ArrayList overloads build on the cached DataTable.
 */
namespace DravaTor.C {
	using System;
	using System.Web;
	using System.Text;
	using System.Data;
	using System.Collections;

	public class Cache {
		/* System.Web.HttpContext.Current.Cache and System.Web.HttpContext.Current.Application persist data between requests in ASP .NET.
		 * That's the key for a huge performance boost.
		 */

		public static bool UseCache(string dbname, int index, DbConnection conn) {

			// Attention:
			// System.Web.HttpContext.Current returns null when called from a non-ASP .NET application.

			if (System.Web.HttpContext.Current == null || System.Web.HttpContext.Current.Cache[dbname + "_Cache"] != null) {
				// While the "<dbname>_Cache" marker that Clear inserts is alive, every accessor
				// skips Application state and queries the database.
				return false;
			}

			// logins by id are different from logins by user name
			if (Sys.Url.IndexOf(';') == -1) {
				// With no ';' in Sys.Url, caching is allowed at once and sclearcache is never
				// read.
				return true;
			}

			// logins by user name ?
			// check if the database's structure has changed recently and clear the cache accordingly
			bool bClose = conn == null;
			// bClose records that this method owns the connection and must close and dispose it
			// before returning.
			if (bClose) { // (only used in `sqleditor`)
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			if (bClose) {
				// An owned connection is short-lived, so only this table's row is fetched.
				DbRow row = new DbRow("SELECT date FROM sclearcache WHERE name = " + ParserSql.ToString(dbname), conn);
				if (row.Read()) {
					Clear(dbname, index, (DateTime) row[0]);
				}
			}
			else { // use a table containing all *recent* changes
				// A passed connection keeps the whole sclearcache table in its ClearCache, loaded
				// once and reused by later calls on that connection.
				if (conn.ClearCache == null) {
					conn.ClearCache = new Hashtable();
					DbCommand cmd = new DbCommand("SELECT name, date FROM sclearcache", conn);
					DbDataReader reader = cmd.ExecuteReader();
					while (reader.Read()) {
						conn.ClearCache.Add(reader[0].ToString(), (DateTime) reader[1]);
					}
					reader.Close();
					cmd.Dispose();
				}

				if (conn.ClearCache.Contains(dbname)) {
					Clear(dbname, index, (DateTime) conn.ClearCache[dbname]);
					// Removing the entry means each recorded change is compared at most once per
					// connection.
					conn.ClearCache.Remove(dbname);
				}
			}

			if (bClose) {
				conn.Close();
				conn.Dispose();
			}

			return true;
		}

		/// <summary>
		/// Clears only when the recorded date differs from "&lt;dbname&gt;_Cache_LastChange". For
		/// example, stored 10:00 and table 10:05 clears and stores 10:05, and a later session
		/// seeing 10:05 leaves the cache alone. Passing a null connection means nothing is written
		/// back to sclearcache.
		/// </summary>
		static void Clear(string dbname, int index, DateTime date) {
			string key = dbname + "_Cache_LastChange";
			if (System.Web.HttpContext.Current.Application[key] == null || (DateTime) System.Web.HttpContext.Current.Application[key] != date) {
				Clear(dbname, index, false, null);
			}
			System.Web.HttpContext.Current.Application[key] = date;
		}

		public static void Clear(string dbname, int index, bool disableCacheForAWhile, DbConnection conn) {
			if (System.Web.HttpContext.Current == null) {
				return;
			}

			// Only this index's entries are dropped; other indexes of the same table keep theirs.
			System.Web.HttpContext.Current.Application[dbname + "_DataTable" + index] = null;
			System.Web.HttpContext.Current.Application[dbname + "_Hashtable" + index] = null;
			System.Web.HttpContext.Current.Application[dbname + "_ArrayList" + index] = null;

			if (disableCacheForAWhile) {
				// Attention: On exception, if Application variables are affected things WON'T work as expected: 
				// You still won't be able to use the cache after the exception is resolved.
				string cache = dbname + "_Cache";
				if (System.Web.HttpContext.Current.Cache[cache] != null) {
					System.Web.HttpContext.Current.Cache.Remove(cache);
				}
				// Absolute expiry one hour ahead with no sliding expiration keeps UseCache
				// returning false for this table for that hour.
				System.Web.HttpContext.Current.Cache.Insert(cache, true, null, DateTime.Now.AddHours(1), TimeSpan.Zero);	// (only used by structure.aspx)
			}

			// Writing the date lets other connections notice the change in UseCache.
			if (conn != null && Sys.Url.IndexOf(';') != -1) { // only logins by user name
				// Add changes to clear cache table;
				int id = Data.ExecuteScalar2("SELECT id FROM sclearcache WHERE name = " + ParserSql.ToString(dbname), conn); // record id
				DbCommand cmd = new DbCommand(conn);
				DataSaver saver = new DataSaver("sclearcache", id, cmd);
				if (id == 0) {
					saver.Add("name", dbname);
				}
				saver.Add("date", DateTime.Now);
				saver.Execute();
				cmd.Dispose();

				// Attention: This only invalidates the cache of the current connection session.
				// Changes to the database structure by a session started before the structure change will not be noticed.
			}
		}

		public static DataTable DataTable(string dbname, int index, string whereFilter, string sort, DbConnection conn) {
			return Cache.DataTable(dbname, index, whereFilter, sort, "*", conn);
		}

		/// <summary>
		/// The key depends only on dbname and index, so a cached table is returned whatever
		/// whereFilter, sort or columns a later call passes; one index must always be used with the
		/// same arguments.
		/// </summary>
		static DataTable DataTable(string dbname, int index, string whereFilter, string sort, string columns, DbConnection conn) {
			string key = dbname + "_DataTable" + index;
			bool cache = Cache.UseCache(dbname, index, conn);

			DataTable dt;
			if (!cache || System.Web.HttpContext.Current.Application[key] == null) {

				// custom query
				bool bClose = conn == null;
				if (bClose) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}

				// A whereFilter beginning with "SELECT " is run as the whole query, and columns
				// and sort are ignored.
				if (whereFilter.StartsWith("SELECT ")) {
					dt = Data.Get(whereFilter, conn);
				}
				else {
					StringBuilder sb = new StringBuilder();

					sb.Append("SELECT ");
					sb.Append(columns);
					sb.Append(" FROM ");
					sb.Append(dbname);

					if (whereFilter.Length != 0) {
						sb.Append(" WHERE ");
						sb.Append(whereFilter);
					}

					// ORDER BY is always appended, so sort must not be empty. Example: "items",
					// "active = 1", "name" gives "SELECT * FROM items WHERE active = 1 ORDER BY
					// name".
					sb.Append(" ORDER BY ");
					sb.Append(sort);

					dt = Data.Get(sb.ToString(), conn);
				}

				if (bClose) {
					conn.Close();
					conn.Dispose();
				}

				if (cache) System.Web.HttpContext.Current.Application[key] = dt;
			}
			else {
				dt = (DataTable) System.Web.HttpContext.Current.Application[key];
			}

			return dt;
		}

		public static Hashtable Hashtable(string dbname, int index, string whereFilter, string sort, DbConnection conn) {
			string key = dbname + "_Hashtable" + index;
			bool cache = Cache.UseCache(dbname, index, conn);

			Hashtable ht;
			if (!cache || System.Web.HttpContext.Current.Application[key] == null) {
				// This goes through the cached DataTable path, so a miss here can also fill the
				// "_DataTable" entry for the same index.
				ht = Data.Hashtable(Cache.DataTable(dbname, index, whereFilter, sort, "*", conn));
				if (cache) System.Web.HttpContext.Current.Application[key] = ht;
			}
			else {
				ht = (Hashtable) System.Web.HttpContext.Current.Application[key];
			}

			return ht;
		}

		public static DataRow DataRow(string dbname, int index, string whereFilter, string sort, int id, DbConnection conn) {
			// Id 0 stands for no row and returns null without any query.
			if (id == 0) return null;
			if (!UseCache(dbname, index, conn)) { // custom query, browser popups, relationship.aspx closing dialog
				bool bClose = conn == null;
				if (bClose) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}
				DataTable dt = Data.Get("SELECT * FROM " + dbname + " WHERE id = " + id, conn);
				if (bClose) {
					conn.Close();
					conn.Dispose();
				}
				return dt.Rows.Count != 0? dt.Rows[0]: null;
			}

			// With caching on, the row is looked up by id in the cached Hashtable for this index.
			return Data.DataRow(Cache.Hashtable(dbname, index, whereFilter, sort, conn), id);
		}

		public static DataView DataView(string dbname, int index, string whereFilter, string sort, string columns, string rowFilter, DbConnection conn) {
 			DataView dv;

			if (!UseCache(dbname, index, conn)) { // only custom sqlviewer queries opening [Edit] in pop-up windows
				bool bClose = conn == null;
				if (bClose) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}

				StringBuilder sb = new StringBuilder();
				sb.Append("SELECT ");
				sb.Append(columns);
				sb.Append(" FROM ");
				sb.Append(dbname);

				// Filters are joined with AND. For example, "a = 1" and "b = 2" give "WHERE a = 1
				// AND b = 2", and only "b = 2" gives "WHERE b = 2".
				if (whereFilter.Length != 0 || rowFilter.Length != 0) {
					sb.Append(" WHERE ");
					if (whereFilter.Length != 0) {
						sb.Append(whereFilter);
						if (rowFilter.Length != 0) {
							sb.Append(" AND ");
							sb.Append(rowFilter);
						}
					}
					else {
						sb.Append(rowFilter);
					}
				}

				sb.Append(" ORDER BY ");
				sb.Append(sort);

				dv = Data.Get(sb.ToString(), "", sort, conn);

				if (bClose) {
					conn.Close();
					conn.Dispose();
				}
			}
			else {
				DataTable dt = Cache.DataTable(dbname, index, whereFilter, sort, columns, conn);
				// The cached DataTable is shared by all requests; building the view under its lock
				// keeps it in step with other code locking the same table. Here rowFilter is a
				// DataView expression, so it must also be valid in that syntax.
				lock (dt) {
					dv = new DataView(dt, rowFilter, sort, DataViewRowState.CurrentRows | DataViewRowState.ModifiedCurrent);
				}
			}

			return dv;
		}

		public static ArrayList ArrayList(string dbname, int index, string whereFilter, string sort, string column, int id, DbConnection conn) {
			ArrayList al = null;

			if (!UseCache(dbname, index, conn)) { // custom query, openkeys.aspx
				bool bClose = conn == null;
				if (bClose) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}

				DataTable dt;
				if (whereFilter.StartsWith("SELECT ")) {
					dt = Data.Get(whereFilter, conn);
				}
				else {
					StringBuilder sb = new StringBuilder();

					sb.Append("SELECT * FROM ");
					sb.Append(dbname);

					// WHERE is always written, since the column = id test always follows.
					sb.Append(" WHERE ");
					if (whereFilter.Length != 0) {
						sb.Append(whereFilter);
						sb.Append(" AND ");
					}

					sb.Append(column);
					sb.Append(" = ");
					sb.Append(id);
					sb.Append(" ORDER BY ");
					sb.Append(sort);

					dt = Data.Get(sb.ToString(), conn);
				}

				// al stays null when no row matches, while the cached path returns whatever
				// Data.ArrayList gives for a missing id.
				if (dt.Rows.Count != 0) {
					al = Data.ArrayList(dt);
				}

				if (bClose) {
					conn.Close();
					conn.Dispose();
				}
			}
			else {
				string key = dbname + "_ArrayList" + index;

				Hashtable ht;
				if (System.Web.HttpContext.Current.Application[key] == null) {
					// Rows of the cached DataTable are grouped by column, and the group for id is
					// picked from them. The key is shared with the two-column overload, so one
					// index must be used with only one overload.
					System.Web.HttpContext.Current.Application[key] = ht = Data.Hashtable(Cache.DataTable(dbname, index, whereFilter, sort, "*", conn), column, false);
				}
				else {
					ht = (Hashtable) System.Web.HttpContext.Current.Application[key];
				}

				return Data.ArrayList(ht, id);
			}
			return al;
		}

		public static ArrayList ArrayList(string dbname, int index, string whereFilter, string sort, string column, int id, string column2, int id2, DbConnection conn) {
			ArrayList al = null;

			if (!UseCache(dbname, index, conn)) { // custom query, openkeys.aspx
				bool bClose = conn == null;
				if (bClose) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}

				DataTable dt;
				if (whereFilter.StartsWith("SELECT ")) {
					dt = Data.Get(whereFilter, conn);
				}
				else {
					StringBuilder sb = new StringBuilder();

					sb.Append("SELECT * FROM ");
					sb.Append(dbname);

					sb.Append(" WHERE ");
					if (whereFilter.Length != 0) {
						sb.Append(whereFilter);
						sb.Append(" AND ");
					}

					// Both column tests are always joined with AND after any whereFilter.
					sb.Append(column);
					sb.Append(" = ");
					sb.Append(id);
					sb.Append(" AND ");
					sb.Append(column2);
					sb.Append(" = ");
					sb.Append(id2);
					sb.Append(" ORDER BY ");
					sb.Append(sort);

					dt = Data.Get(sb.ToString(), conn);
				}

				if (dt.Rows.Count != 0) {
					al = Data.ArrayList(dt);
				}

				if (bClose) {
					conn.Close();
					conn.Dispose();
				}
			}
			else {
				string key = dbname + "_ArrayList" + index;

				Hashtable ht;
				if (System.Web.HttpContext.Current.Application[key] == null) {
					// Rows are grouped by the pair column and column2, and the group for id and
					// id2 is picked from them.
					System.Web.HttpContext.Current.Application[key] = ht = Data.Hashtable(Cache.DataTable(dbname, index, whereFilter, sort, "*", conn), column, column2);
				}
				else {
					ht = (Hashtable) System.Web.HttpContext.Current.Application[key];
				}
				return Data.ArrayList(ht, id, id2);
			}
			return al;
		}
	}
}
