using System;
using System.Collections;
using System.Data;

namespace DravaTor
{
	/// <summary>
	/// Queries into memory (tables, views, single values) and the lookups the code builds over
	/// them: rows by id, rows grouped by a column, lists of rows.
	/// </summary>
	public class Data
	{
		#region Queries
		public static DataTable Get(string sql, DbConnection conn)
		{
			return Get(sql, 30, conn);
		}

		public static DataView Get(string sql, string rowFilter, string sort, DbConnection conn)
		{
			return View(Get(sql, conn), rowFilter, sort);
		}

		public static DataTable Get(string sql, string connectionString)
		{
			DbConnection conn = new DbConnection(connectionString);
			conn.Open();
			try
			{
				return Get(sql, conn);
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// Get without a time limit.
		/// </summary>
		public static DataTable Get_Infinite(string sql, DbConnection conn)
		{
			return Get(sql, 0, conn);
		}

		public static DataView Get_Infinite(string sql, string rowFilter, string sort, DbConnection conn)
		{
			return View(Get_Infinite(sql, conn), rowFilter, sort);
		}

		private static DataView View(DataTable table, string rowFilter, string sort)
		{
			DataView view = new DataView(table);
			view.RowFilter = rowFilter;
			view.Sort = sort;
			return view;
		}

		/// <summary>
		/// Reads all rows of the query's first result. Column names repeated or missing get a
		/// number, as a data adapter names them.
		/// </summary>
		private static DataTable Get(string sql, int timeout, DbConnection conn)
		{
			DbCommand cmd = new DbCommand(sql, conn);
			cmd.CommandTimeout = timeout;
			DbDataReader reader = cmd.ExecuteReader();
			DataTable table = new DataTable();
			try
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					string name = reader.GetName(i);
					if (name == null || name.Length == 0)
						name = "Column";
					string unique = name;
					for (int n = 1; table.Columns.Contains(unique) || unique == "Column"; n++)
						unique = name + n;
					table.Columns.Add(unique, reader.GetFieldType(i));
				}
				object[] values = new object[reader.FieldCount];
				table.BeginLoadData();
				while (reader.Read())
				{
					for (int i = 0; i < values.Length; i++)
						values[i] = reader[i];
					table.Rows.Add(values);
				}
				table.EndLoadData();
			}
			finally
			{
				reader.Close();
				cmd.Dispose();
			}
			return table;
		}

		/// <summary>
		/// The first value of the query as text; "" when there is no row or it is NULL.
		/// </summary>
		public static string ExecuteScalar(string sql, DbConnection conn)
		{
			DbCommand cmd = new DbCommand(sql, conn);
			object o = cmd.ExecuteScalar();
			cmd.Dispose();
			return o == null || o == DBNull.Value ? "" : o.ToString();
		}

		public static string ExecuteScalar(string sql, string connectionString)
		{
			DbConnection conn = new DbConnection(connectionString);
			conn.Open();
			try
			{
				return ExecuteScalar(sql, conn);
			}
			finally
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// The first value of the query as an integer; 0 when there is no row or it is NULL.
		/// </summary>
		public static int ExecuteScalar2(string sql, DbConnection conn)
		{
			DbCommand cmd = new DbCommand(sql, conn);
			int n = cmd.ExecuteScalar2();
			cmd.Dispose();
			return n;
		}

		public static int ExecuteScalar2_Infinite(string sql, DbConnection conn)
		{
			DbCommand cmd = new DbCommand(sql, conn);
			cmd.CommandTimeout = 0;
			int n = cmd.ExecuteScalar2();
			cmd.Dispose();
			return n;
		}

		/// <summary>
		/// What follows SELECT to take the first n rows ("" for n = 0). On MySQL it is a marker
		/// that the command turns into a trailing LIMIT n.
		/// </summary>
		public static string TOP(int n, DbDriver driver)
		{
			if (n == 0)
				return "";
			switch (driver)
			{
				case DbDriver.SqlServer:
				case DbDriver.Access:
					return "TOP " + n + " ";
				case DbDriver.Firebird:
					return "FIRST " + n + " ";
				case DbDriver.MySQL:
					return "/*TOP " + n + "*/ ";
			}
			return "";
		}
		#endregion

		#region System tables
		/// <summary>
		/// The id of the form stored in the table dbname; 0 when there is none.
		/// </summary>
		public static int FormId(string dbname, DbConnection conn)
		{
			DbCommand cmd = new DbCommand("SELECT id FROM stables WHERE dbname = @dbname", conn);
			cmd.AddParameter("@dbname", dbname);
			int id = cmd.ExecuteScalar2();
			cmd.Dispose();
			return id;
		}

		/// <summary>
		/// The ids (int) of the users in a user group.
		/// </summary>
		public static ArrayList UsersInGroup(int group, DbConnection conn)
		{
			return Users("SELECT userid FROM susers_rights WHERE groupid = @group", group, conn);
		}

		public static ArrayList UsersInGroup(string group, DbConnection conn)
		{
			return Users("SELECT susers_rights.userid FROM susers_rights INNER JOIN susergroups ON susergroups.id = susers_rights.groupid WHERE susergroups.name = @group", group, conn);
		}

		/// <summary>
		/// The login names of the users in a user group.
		/// </summary>
		public static ArrayList UsersInGroup2(int group, DbConnection conn)
		{
			return Users("SELECT susers.loginname FROM susers_rights INNER JOIN susers ON susers.id = susers_rights.userid WHERE susers_rights.groupid = @group", group, conn);
		}

		public static ArrayList UsersInGroup2(string group, DbConnection conn)
		{
			return Users("SELECT susers.loginname FROM susers_rights INNER JOIN susers ON susers.id = susers_rights.userid INNER JOIN susergroups ON susergroups.id = susers_rights.groupid WHERE susergroups.name = @group", group, conn);
		}

		private static ArrayList Users(string sql, object group, DbConnection conn)
		{
			ArrayList users = new ArrayList();
			DbCommand cmd = new DbCommand(sql, conn);
			cmd.AddParameter("@group", group);
			DbDataReader reader = cmd.ExecuteReader();
			while (reader.Read())
				if (reader[0] != DBNull.Value && !users.Contains(reader[0]))
					users.Add(reader[0]);
			reader.Close();
			cmd.Dispose();
			return users;
		}

		/// <summary>
		/// The id a record of the form has now: synchronization may have moved it to another id
		/// (ssynchronization_ids fromid -> toid).
		/// </summary>
		public static int IdAfterSynchro(int id, int form, DbConnection conn)
		{
			if (id == 0)
				return id;
			DbCommand cmd = new DbCommand("SELECT toid FROM ssynchronization_ids WHERE form = @form AND fromid = @id", conn);
			cmd.AddParameter("@form", form);
			cmd.AddParameter("@id", id);
			int toid = cmd.ExecuteScalar2();
			cmd.Dispose();
			return toid == 0 ? id : toid;
		}

		/// <summary>
		/// The id2 the parent record (pform, pid) got from synchronization
		/// (ssynchronization_ids2), or id2 when it got none.
		/// </summary>
		public static int Id2AfterSynchro(int id2, int pid, int pform, DbConnection conn)
		{
			if (pid == 0)
				return id2;
			DbCommand cmd = new DbCommand("SELECT id2 FROM ssynchronization_ids2 WHERE form = @form AND finalid = @id", conn);
			cmd.AddParameter("@form", pform);
			cmd.AddParameter("@id", pid);
			int n = cmd.ExecuteScalar2();
			cmd.Dispose();
			return n == 0 ? id2 : n;
		}

		/// <summary>
		/// Computes the AutoSum columns of a record again, as the form shows them (_AutoSum), and
		/// saves them on cmd (in its transaction) or, without one, on conn.
		/// </summary>
		public static void UpdateAutoSum(int id, int form, C.User user, string rootPath, DbCommand cmd, DbConnection conn)
		{
			if (id == 0 || form == 0)
				return;
			C.DataSaverSynchro ds = new C.DataSaverSynchro(form, id, user, conn);
			C.DataSaver saver = new C.DataSaver(ds.FormInfo.DbName, id, cmd == null ? new DbCommand(conn) : cmd);
			foreach (DataRow column in Get("SELECT id, dbname, def, texttype, rnd, readonly FROM scolumns WHERE form = " + form + " AND type = 'AutoSum'", conn).Rows)
			{
				C.ColumnInfo ci = new C.ColumnInfo(C.Parser.ToInt32(column["def"]), false, conn);
				if (ci.ID == 0)
					continue;
				string dbname = ci.DbName;
				if (ci.Type == "TextBox" && ci.Validation == "Time")
					dbname = (conn.Driver == DbDriver.SqlServer ? "dbo." : "") + "Varchar2Int(" + dbname + ")";
				string table = ci.FormInfo.DbName + (ci.FormInfo.View ? "_view" : "");
				string function;
				switch (C.Parser.ToInt32(column["texttype"]))
				{
					case 2: function = "COUNT(" + dbname + ")"; break;
					case 4: function = "SUM(" + dbname + "), COUNT(*)"; break;
					case 5: function = "MAX(" + dbname + ")"; break;
					case 6: function = "MIN(" + dbname + ")"; break;
					default: function = "SUM(" + dbname + ")"; break;
				}
				C.QueryBuilder qb = new C.QueryBuilder(table, C.Columns.AutoSum.GetConditions(C.Parser.ToInt32(column["id"]), conn), (ArrayList)null, (C.Script)null, ds, user, conn);
				DbRow row = new DbRow("SELECT " + function + " FROM " + table + C.QueryBuilder.WHERE(qb.DbCondition.ToString() + (C.Parser.ToBool(column["readonly"]) ? " AND pform = " + form + " AND pid = " + id : ""), false), conn);
				double value = 0;
				if (row.Read())
				{
					value = Math.Round(C.Parser.ToDouble(row[0]), 10);
					if (C.Parser.ToInt32(column["texttype"]) == 4 && C.Parser.ToDouble(row[1]) != 0)
						value /= C.Parser.ToDouble(row[1]);
				}
				int rnd = C.Parser.ToInt32(column["rnd"]);
				switch (rnd)
				{
					case -2: value = value > 0 ? Math.Ceiling(value) : Math.Floor(value); break;
					case -1: value = value > 0 ? Math.Floor(value) : Math.Ceiling(value); break;
					case -3: value = Math.Round(value, MidpointRounding.AwayFromZero); break;
					case 0: break;
					default: value = Math.Round(value, rnd, MidpointRounding.AwayFromZero); break;
				}
				qb.Dispose();
				saver.Add(column["dbname"].ToString(), value);
			}
			saver.Execute();
		}
		#endregion

		#region Lookups
		/// <summary>
		/// The rows of a table, in order.
		/// </summary>
		public static ArrayList ArrayList(DataTable table)
		{
			ArrayList rows = new ArrayList();
			foreach (DataRow row in table.Rows)
				rows.Add(row);
			return rows;
		}

		/// <summary>
		/// The rows grouped under key by Hashtable(table, column, ...); null when there are none.
		/// </summary>
		public static ArrayList ArrayList(Hashtable hash, object key)
		{
			if (hash == null || key == null)
				return null;
			return hash[key] as ArrayList;
		}

		/// <summary>
		/// The rows grouped under key and key2 by Hashtable(table, column, column2); null when
		/// there are none.
		/// </summary>
		public static ArrayList ArrayList(Hashtable hash, object key, object key2)
		{
			Hashtable hash2 = hash == null || key == null ? null : hash[key] as Hashtable;
			if (hash2 == null || key2 == null)
				return null;
			return hash2[key2] as ArrayList;
		}

		/// <summary>
		/// The rows by their "id".
		/// </summary>
		public static Hashtable Hashtable(DataTable table)
		{
			return table == null ? null : Hashtable(table, "id");
		}

		public static Hashtable Hashtable(DataView view)
		{
			if (view == null)
				return null;
			Hashtable hash = new Hashtable();
			foreach (DataRowView row in view)
				if (row["id"] != DBNull.Value && !hash.Contains(row["id"]))
					hash.Add(row["id"], row.Row);
			return hash;
		}

		/// <summary>
		/// The rows by the value of column; the first row of a value wins.
		/// </summary>
		public static Hashtable Hashtable(DataTable table, string column)
		{
			Hashtable hash = new Hashtable();
			foreach (DataRow row in table.Rows)
				if (row[column] != DBNull.Value && !hash.Contains(row[column]))
					hash.Add(row[column], row);
			return hash;
		}

		/// <summary>
		/// Lists (ArrayList) of the rows by the value of column, in table order. With toInt32 the
		/// values are taken as integers, NULL as 0 (top-level rows of a pid tree).
		/// </summary>
		public static Hashtable Hashtable(DataTable table, string column, bool toInt32)
		{
			Hashtable hash = new Hashtable();
			foreach (DataRow row in table.Rows)
				Group(hash, row, row[column], toInt32);
			return hash;
		}

		public static Hashtable Hashtable(DataView view, string column, bool toInt32)
		{
			Hashtable hash = new Hashtable();
			foreach (DataRowView row in view)
				Group(hash, row.Row, row[column], toInt32);
			return hash;
		}

		/// <summary>
		/// Lists of the rows by the value of column, then by the value of column2.
		/// </summary>
		public static Hashtable Hashtable(DataTable table, string column, string column2)
		{
			Hashtable hash = new Hashtable();
			foreach (DataRow row in table.Rows)
			{
				if (row[column] == DBNull.Value)
					continue;
				Hashtable hash2 = (Hashtable)hash[row[column]];
				if (hash2 == null)
					hash.Add(row[column], hash2 = new Hashtable());
				Group(hash2, row, row[column2], false);
			}
			return hash;
		}

		private static void Group(Hashtable hash, DataRow row, object key, bool toInt32)
		{
			if (toInt32)
				key = C.Parser.ToInt32(key);
			else if (key == DBNull.Value)
				return;
			ArrayList rows = (ArrayList)hash[key];
			if (rows == null)
				hash.Add(key, rows = new ArrayList());
			rows.Add(row);
		}

		/// <summary>
		/// The row under key; null when there is none.
		/// </summary>
		public static DataRow DataRow(Hashtable hash, object key)
		{
			if (hash == null || key == null)
				return null;
			return hash[key] as DataRow;
		}

		/// <summary>
		/// A table of the listed rows (the columns of the first row's table); null for no rows.
		/// </summary>
		public static DataTable DataTable(ArrayList rows)
		{
			if (rows == null || rows.Count == 0)
				return null;
			DataTable table = ((DataRow)rows[0]).Table.Clone();
			foreach (DataRow row in rows)
				table.ImportRow(row);
			return table;
		}

		/// <summary>
		/// Sets a view's filter and sort order.
		/// </summary>
		public static void SetFilter(DataView view, string rowFilter, string sort)
		{
			view.RowFilter = rowFilter != null && rowFilter.StartsWith(" AND ") ? rowFilter.Substring(5) : rowFilter; // conditions come as " AND " fragments (QueryBuilder.WHERE)
			view.Sort = sort;
		}
		#endregion
	}
}
