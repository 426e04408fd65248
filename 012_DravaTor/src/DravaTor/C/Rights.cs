/*
 * Reads, checks and stores access rights, each written as 'U' or 'G' plus a numeric user or group
 * id. UserCondition builds the SQL filter that HasRights, Query, Get and Get_ID add to their
 * selects, and a null user or one with AdministratorRights bypasses it. Load returns a record's
 * entries from its rights table or, when Cache.UseCache is true, from a map kept in the web
 * application state. The Save methods delete a record's rows before inserting new ones. The
 * _Children methods push rights down to forms, categories, view pages, columns and view fields,
 * merging through Combine when add or remove lists are given.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace DravaTor.C
{
	/// <summary>
	/// Summary description for Rights.
	/// </summary>
	internal class Rights
	{
		public enum Type
		{
			Nothing = 0,
			Single = 1,
			Minus = 2,
			// The summaries of access rights (AccessRights_Summary, Tools) mark their rows with
			// these; Rights2.tr writes no icon for them.
			Function = 3,
			Group = 4,
			Read = 5,
			ReadOnly = 6
		};
		
		/// <summary>
		/// Default Read group
		/// </summary>
		public static System.Collections.ArrayList Default
		{
			get
			{
				// A new list is built on each get, so callers may change it without touching later
				// results; it holds the single entry G2.
				ArrayList temp = new ArrayList();
				temp.Add("G2");
				return temp;
			}
		}

		/// <summary>
		/// Default Read for anonymous users
		/// </summary>
		public static System.Collections.ArrayList Anonymous
		{
			get
			{
				// A new list on each get, holding U2 then G2.
				ArrayList temp = new ArrayList();
				temp.Add("U2");
				temp.Add("G2");
				return temp;
			}
		}

		public static string IncludeUser_ExcludeAdmins(int user, DbConnection conn)
		{
			// Returns a SQL fragment starting with ' AND ' for a query whose user table is aliased
			// t. It keeps only the given user when user is nonzero, and always excludes user 1 and
			// every member of group 1 in susers_rights. Example: user 5 with group-1 members 1, 4
			// and 9 gives ' AND t.userid = 5 AND NOT t.userid IN (1,4,9)'.
			StringBuilder condition = new StringBuilder();
			if (user != 0) condition.Append(" AND t.userid = " + user);
			bool first = true;
			
			DbCommand cmd = new DbCommand("SELECT userid FROM susers_rights WHERE groupid = 1 ORDER BY id", conn);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				if (first == true)
				{
					condition.Append(" AND NOT t.userid IN (1");
					first = false;
				}
				// The IN list is opened with 1 already in it, so a member row for user 1 is
				// skipped to avoid listing it twice.
				if ((int) reader[0] != 1)
				{
					condition.Append(",");
					condition.Append(reader[0]);
				}
			}
			reader.Close();
			cmd.Dispose();
			
			// No group-1 members were read, so the IN list was never opened; exclude user 1 on its
			// own.
			if (first == true)
			{
				condition.Append(" AND NOT t.userid = 1");
				return condition.ToString();
			}
			condition.Append(")");

			return condition.ToString();
		}

		public static void CreateView(string dbname, DbCommand cmd)
		{
			// Creates a view of (id, userid) pairs: one row per direct user right, plus rows from
			// group rights joined to susers_rights by groupid so group members appear by userid.
			// The Exists check lets this run more than once. For dbname 'form' the view is
			// sforms_rights_view over sforms_rights and its formid column.
			string name = "s" + dbname + "s_rights_view";

			// if not already exist create view
			if (DbForm.Exists(name, cmd) == false)
			{
				cmd.CommandText = "CREATE VIEW " + name + " (id, userid) AS SELECT " +
																			"r." + dbname + "id AS id " +
																			", r.userid " +
																			"FROM s" + dbname + "s_rights r " +
																			"WHERE r.groupid IS NULL " +

																			"UNION ALL " + 

																			"SELECT " +
																			"r." + dbname + "id AS id " +
																			", g.userid " +
																			"FROM s" + dbname + "s_rights r " +
																			"RIGHT JOIN susers_rights g " +
																			"ON r.groupid = g.groupid";
				cmd.ExecuteNonQuery();
			}
		}

		// you have to include rightstable if you want to sort by something and not just want to see total count
		// otherwise it won't be distinct !!!
		public static string UserCondition(string rightstable, DravaTor.C.User user)
		{
			// The dot is added only when a table prefix is given, so '' yields bare column names.
			// The result always starts with ' AND ' (five characters), which callers cut with
			// Substring(5) when it opens a WHERE clause. Example: ID 7, GroupId '3;4', rightstable
			// 'r' gives ' AND (r.userid = 7 OR r.groupid IN (3, 4))'.
			if (rightstable != "") rightstable += ".";
			// GroupId is a ';'-separated list: empty means the user's own rows only, one id uses
			// '=', and several become an IN list.
			if (user.GroupId.Length == 0)
			{
				return " AND " + rightstable + "userid = " + user.ID;
			}
			if (user.GroupId.IndexOf(';') == -1)
			{
				return " AND (" + rightstable + "userid = " + user.ID + " OR " + rightstable + "groupid = " + user.GroupId + ")";
			}
			return " AND (" + rightstable + "userid = " + user.ID + " OR " + rightstable + "groupid IN (" + user.GroupId.Replace(";", ", ") + "))";
		}

		public static bool HasRights(string rightstable, string column, int id, DravaTor.C.User user, DbConnection conn)
		{
			// A null user, or one with AdministratorRights, passes every check.
			if (user == null || user.AdministratorRights == true) return true;

			// With the rights table cached, the record's entries come from Load's in-memory map.
			// Access is granted if the list holds the user's U entry or a G entry for any of the
			// user's groups; user 7 in groups '3;4' matches U7, G3 or G4.
			if (Cache.UseCache(rightstable, 0, conn) == true)
			{
				ArrayList ids = Load(rightstable, column, id, conn);
				if (ids == null) return false;
				if (ids.Contains("U" + user.ID) == true) return true;
				string [] temp = user.GroupId.Split(';');
				string Id;
				for (int i = 0; i < temp.Length; i++)
				{	
					Id = temp[i];
					if (ids.Contains("G" + Id) == true) return true;
				}
				return false;
			}
			// Otherwise one row found with UserCondition is enough; a nonzero result from
			// ExecuteScalar2 counts as access.
			return Data.ExecuteScalar2("SELECT " + Data.TOP(1, conn.Driver) + "id FROM " + rightstable + " WHERE " + column + " = " + id + UserCondition("", user), conn) != 0;
		}

		public static bool HasRights(string rightstable, string condition, User user, DbConnection conn)
		{
			if (user == null || user.AdministratorRights == true) return true;
			// With no condition, UserCondition's leading ' AND ' is cut off so it can start the
			// WHERE clause.
			return Data.ExecuteScalar2("SELECT " + Data.TOP(1, conn.Driver) + "id FROM " + rightstable + " WHERE " + (condition == null || condition.Length == 0 ? UserCondition("",user).Substring(5) : condition + UserCondition("",user)), conn) != 0;
		}

		public static string Query(bool databaseDistinct, string name, string column, string condition, string secondSortColumn, User user)
		{
			// The table name is formed from name: a trailing y becomes ies, otherwise s is
			// appended, both after an s prefix. So 'category' gives 'scategories' and 'form' gives
			// 'sforms'. The rights table is that name plus _rights and links back through the
			// <name>id column.
			string dbname = name.EndsWith("y") ? "s" + name.Substring(0, name.Length - 1) + "ies" : "s" + name + "s";
			// Administrators and a null user get a plain select with no rights join, still ordered
			// by sortid and then secondSortColumn.
			if (user == null || user.AdministratorRights == true) return "SELECT " + (column == null ? "*" : column) + " FROM " + dbname + (condition == null || condition.Length == 0 ? "" : " WHERE " + condition) + " ORDER BY sortid, " + secondSortColumn;
			// Other users are filtered through an inner join with the rights table. A row can
			// match several rights rows, for example the user directly and through a group, so
			// duplicates appear unless databaseDistinct adds DISTINCT.
			if (condition == null || condition.Length == 0) condition = UserCondition(dbname + "_rights", user).Substring(5);
			else condition += UserCondition(dbname + "_rights", user);
			return "SELECT " + (databaseDistinct == true ? "DISTINCT " : "") + dbname + "." + (column == null ? ("*") : column) + 
						" FROM " + dbname + 
						" INNER JOIN " + dbname + "_rights ON " + dbname + ".id = " + dbname + "_rights." + name + "id" +
						" WHERE " + condition + 
						" ORDER BY " + dbname + ".sortid, " + dbname + "." + secondSortColumn;
		}

		public static System.Data.DataTable Get(bool databaseDistinct, string name, string column, string condition, string secondSortColumn, User user, DbConnection conn)
		{
			DataTable value = Data.Get(Rights.Query(databaseDistinct, name, column, condition, secondSortColumn, user), conn);
			// When DISTINCT was not used in SQL and the rights join was applied, the table is
			// passed to DataSaverSynchro.DistinctEntries for the duplicate join rows.
			if (databaseDistinct == false && user != null && user.AdministratorRights == false) DataSaverSynchro.DistinctEntries(value);
			return value;
		}

		/// <summary>
		/// Get ID's based on query condition and rights then return comma separated result
		/// </summary>
		/// <param name="name"></param>
		/// <param name="rowFilter"></param>
		/// <param name="firstOnly"></param>
		/// <param name="user"></param>
		/// <param name="conn"></param>
		/// <returns></returns>
		public static string Get_ID(string name, string rowFilter, bool firstOnly, User user, DbConnection conn)
		{
			// Returns the ids the user may see, each preceded by a comma (',4,9'), the form
			// ToArray expects. With firstOnly, only the first id is returned, without a comma. An
			// empty string means none qualify.
			string dbname = name.EndsWith("y") ? "s" + name.Substring(0, name.Length - 1) + "ies" : "s" + name + "s";

			// get id's
			StringBuilder id = new StringBuilder();
			
			// if using cache
			if (Cache.UseCache(dbname, 0, conn) == true)
			{
				// The cached DataView filters a single table with unqualified column names, so
				// everything up to the first '.' is dropped: 'sforms.app = 3' becomes 'app = 3'.
				if (rowFilter != null && rowFilter.Length > 0)
				{
					int pos = rowFilter.IndexOf('.');
					if (pos != -1) rowFilter = rowFilter.Substring(pos + 1);
				}
				System.Data.DataView cache = Cache.DataView(dbname, 0, "", "sortid, id", "*", rowFilter, conn);

				foreach (System.Data.DataRowView item in cache)
				{
					// Cached rows are checked one at a time against the user's rights, in sortid,
					// id order.
					if (HasRights(dbname + "_rights", name + "id", (int) item["id"], user, conn) == true)
					{
						if (firstOnly == false) id.Append(",");
						id.Append(item["id"]);
						if (firstOnly == true) break;
					}
				}
				cache.Dispose();
				cache = null;
			}
			else
			{
				// Without the cache, rights are applied in SQL with DISTINCT. sortid is selected
				// too, so that the ORDER BY columns are part of the DISTINCT select list.
				DbCommand cmd = new DbCommand(Rights.Query(true, name, "id, " + dbname + ".sortid", rowFilter, "id", user), conn);
				DbDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					if (firstOnly == false) id.Append(",");
					id.Append(reader[0]);
					if (firstOnly == true) break;
				}
				reader.Close();
				cmd.Dispose();
			}

			// return comma separated result
			return id.ToString();
		}

		/// <summary>
		/// Read rights from string
		/// </summary>		
		public static string[] ToArray(string value)
		{
			// Expects the leading comma that Get_ID writes: ',4,9' loses its first character and
			// splits into '4' and '9'. An empty string gives an empty array.
			if (value.Length == 0) return new string[0];
			return value.Substring(1).Split(',');
		}

		public static System.Collections.ArrayList Ids(string query, DbConnection conn)
		{
			System.Collections.ArrayList ids = new System.Collections.ArrayList();
			// Collects the first column of each row; the (int) unboxing requires the query's first
			// column to be an integer.
			DbCommand cmd = new DbCommand(query, conn);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read()) ids.Add((int) reader[0]);
			reader.Close();
			cmd.Dispose();
			return ids;
		}

		public static string Ids(System.Collections.ArrayList value)
		{
			// A null list gives an empty string rather than an exception.
			if (value == null) return "";
			return Parser.Join(",", value);
		}

		/// <summary>
		/// Read id from DataTable
		/// </summary>		
		public static string Ids(System.Data.DataTable value, string dbname)
		{
			// null or empty
			StringBuilder ids = new StringBuilder();
			// The dbname argument names the column read from each row. Ids that Parser.ToInt32
			// turns into 0 are skipped, and commas go only between entries, with no leading comma,
			// unlike Get_ID.
			if (value != null)
			{
				int Id;
				foreach (DataRow dr in value.Rows)
				{	
					Id = Parser.ToInt32(dr[dbname]);
					if (Id != 0)
					{
						if (ids.Length > 0) ids.Append(",");
						ids.Append(Id.ToString());
					}
				}
			}

			// return
			return ids.ToString();
		}

		/// <summary>
		/// Read ids from ArrayList
		/// </summary>		
		public static string Ids(System.Collections.ArrayList value, string dbname)
		{
			// null or empty
			StringBuilder ids = new StringBuilder();
			if (value != null)
			{
				int Id;
				// Every element of the list must be a DataRow, or the foreach cast throws.
				foreach (DataRow dr in value)
				{	
					Id = Parser.ToInt32(dr[dbname]);
					if (Id != 0)
					{
						if (ids.Length > 0) ids.Append(",");
						ids.Append(Id.ToString());
					}
				}
			}

			// return
			return ids.ToString();
		}

		/// <summary>
		/// Read id from DataView
		/// </summary>		
		public static string Ids(System.Data.DataView value, string dbname)
		{
			// null or empty
			StringBuilder ids = new StringBuilder();
			if (value != null)
			{
				int Id;
				// Same as the DataTable form, but the rows follow the view's filter and sort
				// order.
				foreach (DataRowView dr in value)
				{	
					Id = Parser.ToInt32(dr[dbname]);
					if (Id != 0)
					{
						if (ids.Length > 0) ids.Append(",");
						ids.Append(Id.ToString());
					}
				}
			}

			// return
			return ids.ToString();
		}

		public static System.Collections.ArrayList Combine(System.Collections.ArrayList rights, System.Collections.ArrayList addrights, System.Collections.ArrayList removerights)
		{
			// Copies rights, which must not be null, then adds any addrights entries not yet
			// present and removes removerights entries. Removal comes last, so an entry in both
			// lists ends up removed. Example: [U1, G2] with add [G3, G2] and remove [U1] gives
			// [G2, G3].
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			foreach (string item in rights) result.Add(item);
			if (addrights != null)
			{
				foreach (string item in addrights) if (result.Contains(item) == false) result.Add(item);
			}
			if (removerights != null)
			{
				foreach (string item in removerights) if (result.Contains(item) == true) result.Remove(item);
			}
			return result;
		}

		// create data table with groups
		public static System.Data.DataTable Groups(User user, DbConnection conn)
		{
			return Data.Get("SELECT id, name FROM susergroups ORDER BY name", conn);
		}

		// create data table with users
		public static System.Data.DataTable Users(DbConnection conn)
		{
			return Data.Get("SELECT id, loginname AS name FROM susers ORDER BY loginname", conn);
		}

		// create data table with groups and users
		public static System.Data.DataTable GroupsUsers(bool administrators, bool listbox, DbConnection conn)
		{
			// When no connection is passed, one is opened from Conn.ConnectionString and closed
			// before returning; a connection from the caller is left open.
			bool createDefaultConnection =  conn == null;
			if (createDefaultConnection == true)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			DataTable dt = new DataTable();
			dt.Columns.Add("name");
			dt.Columns.Add("id");
				
			// Groups are read first, then users, on the same command, so groups precede users in
			// the table. Each row's id column holds 'G' or 'U' plus the database id, the same form
			// that Save and Load use.
			DbCommand cmd = new DbCommand("SELECT id, name FROM susergroups ORDER BY name", conn);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				// Id 1 is left out of both lists unless administrators is true. Group names carry
				// HTML markup: bold for a list box, otherwise a colored font.
				if (administrators == true || (int) reader["id"] != 1) dt.Rows.Add(new object[] { (listbox == true ? "<b>" + reader["name"] + "</b>" : "<font color=\"#5f94c7\">" + reader["name"] + "</font>"), "G" + reader["id"] });
			}
			reader.Close();
			cmd.CommandText = "SELECT id, loginname FROM susers ORDER BY loginname";
			reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				if (administrators == true || (int) reader["id"] != 1) dt.Rows.Add(new object[] { reader["loginname"], "U" + reader["id"] });
			}
			reader.Close();
			cmd.Dispose();

			if (createDefaultConnection == true)
			{
				conn.Close();
				conn.Dispose();
			}

			// return
			return dt;
		}

		public static void FillGroupsUsers(MultiListBox mlb, DbConnection conn)
		{
			// Fills the box with all groups and users, including id 1, with group names in bold.
			DataTable dt = Rights.GroupsUsers(true, true, conn);
			mlb.DenySort = true;
			mlb.SetAvailable(dt);
			mlb.AllowNonExistingItems = false;
			dt.Dispose();
			dt = null;
		}

		public static System.Collections.ArrayList SeparateUsers(System.Collections.ArrayList items, DbConnection conn)
		{
			// Turns G/U entries into distinct user ids, expanding each group through
			// Data.UsersInGroup. Entries whose number Parser.ToInt32 reads as 0 are skipped.
			// Example: ['G3', 'U5'], with group 3 holding users 5 and 8, gives [5, 8].
			System.Collections.ArrayList users = new System.Collections.ArrayList();

			// get all users include users that are within groups
			int id;
			foreach (string item in items)
			{
				id = Parser.ToInt32(item.Substring(1));
				if (id != 0)
				{
					if (item[0] == 'G')
					{
						foreach (int userid in Data.UsersInGroup(id, conn)) if (users.Contains(userid) == false) users.Add(userid);
					}
					else if (item[0] == 'U')
					{
						if (users.Contains(id) == false) users.Add(id);
					}
				}
			}
			return users;
		}

		// load rights
		public static System.Collections.ArrayList Load(string dbname, string column, int id, DbConnection conn)
		{
			ArrayList rights;

			// Uncached: reads the record's rows in id order. A row whose groupid reads as empty (a
			// database null) becomes a U entry; any other row becomes a G entry.
			if (Cache.UseCache(dbname, 0, conn) == false)
			{
				// load from database
				rights = new ArrayList();
				DbCommand cmd = new DbCommand("SELECT userid, groupid FROM " + dbname + " WHERE " + column + " = " + id + " ORDER BY id", conn);
				DbDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					rights.Add(reader[1].ToString().Length == 0 ? "U" + reader[0] : "G" + reader[1]);
				}
				reader.Close();
				cmd.Dispose();
			}
			else
			{
				// Cached: a map from record id to its entry list is built once from the cached
				// table and stored in HttpContext.Current.Application under <dbname>_ArrayList0,
				// so this path needs a current HTTP context.
				string key = dbname + "_ArrayList0";
				Hashtable hashtable;
				if (System.Web.HttpContext.Current.Application[key] == null)
				{
					hashtable = new Hashtable();
					DataTable dt = Cache.DataTable(dbname, 0, "", "id", conn);
				
					foreach (DataRow dr in dt.Rows)
					{
						object temp = hashtable[(int) dr[column]];
						if (temp == null)
						{
							ArrayList list = new ArrayList();
							list.Add(dr["groupid"].ToString().Length == 0 ? "U" + dr["userid"] : "G" + dr["groupid"]);
							hashtable.Add((int) dr[column], list);
						}
						else
						{
							((ArrayList) temp).Add(dr["groupid"].ToString().Length == 0 ? "U" + dr["userid"] : "G" + dr["groupid"]);
						}
					}
					System.Web.HttpContext.Current.Application[key] = hashtable;
				}
				else
				{
					hashtable = (Hashtable) System.Web.HttpContext.Current.Application[key];
				}

				// return result				
				object value = hashtable[id];
				// The list returned here is the one held in the application map, so changing it
				// changes what later calls see. An id with no rows gets a new empty list.
				if (value != null) rights = (ArrayList) value; else rights = new ArrayList();
			}

			return rights;
		}

		// load rights
		public static System.Collections.ArrayList Load(int id, string column, DataTable rights)
		{
			// Same entry format as Load, but filtered in memory from a table that already holds
			// the rights rows.
			ArrayList rightsTable = new ArrayList();								
			foreach (DataRow dr in rights.Rows)
			{
				if ((int) dr[column] == id) rightsTable.Add(dr["groupid"].ToString().Length == 0 ? "U" + dr["userid"] : "G" + dr["groupid"]);
			}
			return rightsTable;
		}

		// load user rights
		public static System.Collections.ArrayList Load_Users(int id, DbConnection conn)
		{
			ArrayList rights;
			rights = new ArrayList();
			// Returns the raw groupid values of the user's memberships, without a G prefix, in id
			// order.
			DbCommand cmd = new DbCommand("SELECT groupid FROM susers_rights WHERE userid = " + id + " ORDER BY id", conn);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				rights.Add(reader[0]);
			}
			reader.Close();
			cmd.Dispose();
			return rights;
		}

		// load user group rights
		public static System.Collections.ArrayList Load_UserGroups(int id, DbConnection conn)
		{
			ArrayList rights;
			rights = new ArrayList();
			// Returns the raw userid values of the group's members, without a U prefix.
			DbCommand cmd = new DbCommand("SELECT userid FROM susers_rights WHERE groupid = " + id + " ORDER BY id", conn);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				rights.Add(reader[0]);
			}
			reader.Close();
			cmd.Dispose();	
			return rights;
		}

		// load groups users rights
		public static System.Collections.ArrayList Load_GroupsUsers(DbConnection conn)
		{
			ArrayList rights;
			rights = new ArrayList();
			// Reads the whole table into G/U entries, with no filter on any record.
			DbCommand cmd = new DbCommand("SELECT userid, groupid FROM susergroups_rights ORDER BY id", conn);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				rights.Add(reader[1].ToString().Length == 0 ? "U" + reader[0] : "G" + reader[1]);
			}
			reader.Close();
			cmd.Dispose();
			return rights;
		}

		// load users administrators rights
		public static System.Collections.ArrayList Load_UserAdministrators(DbConnection conn)
		{
			ArrayList rights;
			rights = new ArrayList();
			// Same as Load_GroupsUsers, for suseradministrators_rights.
			DbCommand cmd = new DbCommand("SELECT userid, groupid FROM suseradministrators_rights ORDER BY id", conn);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
			{
				rights.Add(reader[1].ToString().Length == 0 ? "U" + reader[0] : "G" + reader[1]);
			}
			reader.Close();
			cmd.Dispose();
			return rights;
		}

		// save
		public static void Save(string table, string column, int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			// save to database
			cmd.CommandText = "DELETE FROM " + table + " WHERE " + column + " = " + id;
			// All existing rows for the record are deleted first, so a null rights list just
			// clears them.
			cmd.ExecuteNonQuery();
			if (rights != null)
			{
				foreach (string right in rights)
				{
					// Each entry inserts one row with either groupid or userid set and the other
					// left NULL. int.Parse throws on a non-numeric id, so only digits reach the
					// SQL, and an entry with any other first letter inserts both as NULL. Example:
					// 'G3' for id 12 gives VALUES (12, 3, NULL).
					string groupid = "NULL";
					string userid = "NULL";
					if (right[0] == 'G') groupid = int.Parse(right.Substring(1)).ToString();
					if (right[0] == 'U') userid = int.Parse(right.Substring(1)).ToString();
					cmd.CommandText = "INSERT INTO " + table + " (" + column + ", groupid, userid) VALUES (" + id + ", " + groupid + ", " + userid + ")";
					cmd.ExecuteNonQuery();
				}
			}
		}

		// save
		public static void Save_Users(int id, System.Collections.ArrayList rights, DbCommand cmd, User user)
		{
			// Entries here are plain group ids with no prefix; each becomes a susers_rights row
			// for this user, replacing the user's previous memberships.
			cmd.CommandText = "DELETE FROM susers_rights WHERE userid = " + id;
			cmd.ExecuteNonQuery();
			if (rights != null)
			{
				foreach (string right in rights)
				{
					cmd.CommandText = "INSERT INTO susers_rights (userid, groupid) VALUES (" + id + ", " + int.Parse(right) + ")";
					cmd.ExecuteNonQuery();
				}
			}
		}

		// save
		public static void Save_UserGroups(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			// Entries are plain user ids; they replace the group's existing members.
			cmd.CommandText = "DELETE FROM susers_rights WHERE groupid = " + id;
			cmd.ExecuteNonQuery();
			if (rights != null)
			{
				foreach (string right in rights)
				{
					cmd.CommandText = "INSERT INTO susers_rights (userid, groupid) VALUES (" + int.Parse(right) + ", " + id + ")";
					cmd.ExecuteNonQuery();
				}
			}
		}

		// save
		public static void Save_GroupsUsers(System.Collections.ArrayList rights, DbCommand cmd)
		{
			// save to database
			cmd.CommandText = "DELETE FROM susergroups_rights";
			// This table holds one global list, so all of it is cleared and rewritten.
			cmd.ExecuteNonQuery();
			if (rights != null)
			{
				foreach (string right in rights)
				{
					string groupid = "NULL";
					if (right[0] == 'G') groupid = int.Parse(right.Substring(1)).ToString();
					string userid = "NULL";
					if (right[0] == 'U') userid = int.Parse(right.Substring(1)).ToString();
					cmd.CommandText = "INSERT INTO susergroups_rights (groupid, userid) VALUES (" + groupid + ", " + userid + ")";
					cmd.ExecuteNonQuery();
				}
			}
		}

		// save
		public static void Save_UserAdministrators(System.Collections.ArrayList rights, DbCommand cmd)
		{
			// save to database
			cmd.CommandText = "DELETE FROM suseradministrators_rights";
			// Cleared and rewritten in full, the same way as Save_GroupsUsers.
			cmd.ExecuteNonQuery();
			if (rights != null)
			{
				foreach (string right in rights)
				{
					string groupid = "NULL";
					if (right[0] == 'G') groupid = int.Parse(right.Substring(1)).ToString();
					string userid = "NULL";
					if (right[0] == 'U') userid = int.Parse(right.Substring(1)).ToString();
					cmd.CommandText = "INSERT INTO suseradministrators_rights (groupid, userid) VALUES (" + groupid + ", " + userid + ")";
					cmd.ExecuteNonQuery();
				}
			}
		}

		// save
		public static void Save_AppGroup(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			// These wrappers pass each object's rights table and its id column to Save.
			Save("sappgroups_rights", "appgroupid", id, rights, cmd);
		}

		// save
		public static void Save_App(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			Save("sapps_rights", "appid", id, rights, cmd);
		}
		public static void Save_App_Children(int id, System.Collections.ArrayList rights, System.Collections.ArrayList addrights, System.Collections.ArrayList removerights, DbCommand cmd, DbConnection conn2)
		{
			// save forms, categories and viewpages
			foreach (int temp in Ids("SELECT id FROM stables WHERE app = " + id + " ORDER BY id", conn2))
			{
				// With no add or remove list, every form, category and view page of the app gets
				// exactly rights. Otherwise each keeps its own current rights, loaded through
				// conn2, merged with Combine. Reads go through conn2 and writes through cmd.
				Save_Form(temp, addrights == null && removerights == null ? rights : Combine(FormInfo.LoadRights(temp, conn2), addrights, removerights), cmd);

				// save form children
				Save_Form_Children(temp, rights, addrights, removerights, cmd, conn2);
			}

			// Categories get only their own rights here; view pages are handled by the next loop,
			// which selects them by app.
			foreach (int temp in Ids("SELECT id FROM scategories WHERE app = " + id + " ORDER BY id", conn2))
			{
				Save_Category(temp, addrights == null && removerights == null ? rights : Combine(CategoryInfo.LoadRights(temp, conn2), addrights, removerights), cmd);
			}

			foreach (int temp in Ids("SELECT id FROM sviewpages WHERE app = " + id + " ORDER BY id", conn2))
			{
				Save_ViewPage(temp, addrights == null && removerights == null ? rights : Combine(ViewPageInfo.LoadRights(temp, conn2), addrights, removerights), cmd);

				// save viewpage children
				Save_ViewPage_Children(temp, rights, addrights, removerights, cmd, conn2);
			}
		}

		// save
		public static void Save_Form(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			// Form rights are stored in stables_rights_modify under the form column.
			Save("stables_rights_modify", "form", id, rights, cmd);
		}
		
		public static void Save_Form_Children(int id, System.Collections.ArrayList rights, System.Collections.ArrayList addrights, System.Collections.ArrayList removerights, DbCommand cmd, DbConnection conn2)
		{
			ArrayList columnRights = new ArrayList();
			ArrayList columns = Ids("SELECT id FROM scolumns WHERE form = " + id + " ORDER BY id", conn2);
			// Every column's new rights are worked out before the first save, and columnRights
			// stays index-aligned with columns for the second loop.
			foreach (int temp in columns)
			{
				columnRights.Add(addrights == null && removerights == null ? rights : Combine(ColumnInfo.LoadRights(temp, conn2), addrights, removerights));
			}
			for (int i = 0; i < columns.Count; i++)
			{
				Save_Column((int) columns[i], (ArrayList) columnRights[i], cmd);
			}
		}
		
		// save
		public static void Save_Column(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			Save("scolumns_rights", "columnid", id, rights, cmd);
		}

		// save
		public static void Save_Category(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			Save("scategories_rights", "categoryid", id, rights, cmd);
		}
		public static void Save_Category_Children(int id, System.Collections.ArrayList rights, System.Collections.ArrayList addrights, System.Collections.ArrayList removerights, DbCommand cmd, DbConnection conn2)
		{
			// Applies the same merge rule as Save_App_Children to the category's view pages and
			// their fields.
			foreach (int temp in Ids("SELECT id FROM sviewpages WHERE category = " + id + " ORDER BY id", conn2))
			{
				Save_ViewPage(temp, addrights == null && removerights == null ? rights : Combine(ViewPageInfo.LoadRights(temp, conn2), addrights, removerights), cmd);

				// save viewpage children
				Save_ViewPage_Children(temp, rights, addrights, removerights, cmd, conn2);
			}
		}
		
		// save
		public static void Save_ViewPage(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			Save("sviewpages_rights", "viewpageid", id, rights, cmd);
		}

		public static void Save_ViewPage_Children(int id, System.Collections.ArrayList rights, System.Collections.ArrayList addrights, System.Collections.ArrayList removerights, DbCommand cmd, DbConnection conn2)
		{
			ArrayList columnRights = new ArrayList();
			ArrayList columns = Ids("SELECT id FROM sviewfields WHERE viewpage = " + id + " ORDER BY id", conn2);
			// As in Save_Form_Children, all view field rights are computed first and then saved by
			// index.
			foreach (int temp in columns)
			{
				columnRights.Add(addrights == null && removerights == null ? rights : Combine(ViewFieldInfo.LoadRights(temp, conn2), addrights, removerights));
			}
			for (int i = 0; i < columns.Count; i++)
			{
				Save_ViewField((int) columns[i], (ArrayList) columnRights[i], cmd);
			}
		}
		
		// save
		public static void Save_ViewField(int id, System.Collections.ArrayList rights, DbCommand cmd)
		{
			Save("sviewfields_rights", "viewfieldid", id, rights, cmd);
		}
	}
}
