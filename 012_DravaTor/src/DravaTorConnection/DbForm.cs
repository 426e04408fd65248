using System;
using System.Collections;
using System.Data;

namespace DravaTor
{
	/// <summary>
	/// A table: a system table of a DbStructure (the identity column id and its columns), or a
	/// form's table with the standard columns of a form and its _history table.
	/// </summary>
	public class DbForm
	{
		/// <summary>
		/// Columns every form table has besides id (DbStructure type codes).
		/// </summary>
		public const string FormColumns = "system b, pform i, pid i, userid i, id2 i, pid2 i";

		/// <summary>
		/// Columns every _history table has besides id and the copies of the form's columns;
		/// userid holds the login name, userid2 the record's owner.
		/// </summary>
		public const string HistoryColumns = "date d, userid s, changedid i, created s10, deleted s10, pform i, pid i, userid2 i";

		private int id;
		private string name;
		private DbColumn[] columns;
		private int indexpid;
		private DbConnection conn;

		public DbForm(int id, string dbname, ArrayList columns, int indexpid, DbConnection conn)
		{
			this.id = id;
			this.name = dbname;
			this.columns = columns == null ? new DbColumn[0] : (DbColumn[])columns.ToArray(typeof(DbColumn));
			this.indexpid = indexpid;
			this.conn = conn;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The columns besides id (for a form, those of its fields).
		/// </summary>
		public DbColumn[] Columns
		{
			get { return columns; }
		}

		public bool Exists(DbCommand cmd)
		{
			return Exists(name, cmd);
		}

		/// <summary>
		/// Whether a table or view of this name exists.
		/// </summary>
		public static bool Exists(string name, DbCommand cmd)
		{
			cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name" + (cmd.Driver == DbDriver.MySQL ? " AND TABLE_SCHEMA = DATABASE()" : "");
			cmd.AddParameter("@name", name);
			int n = cmd.ExecuteScalar2();
			cmd.ClearParameters();
			return n != 0;
		}

		/// <summary>
		/// The lower-case names of the table's columns.
		/// </summary>
		internal static ArrayList ColumnNames(string table, DbCommand cmd)
		{
			cmd.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table" + (cmd.Driver == DbDriver.MySQL ? " AND TABLE_SCHEMA = DATABASE()" : "");
			cmd.AddParameter("@table", table);
			ArrayList names = new ArrayList();
			DbDataReader rdr = cmd.ExecuteReader();
			while (rdr.Read())
				names.Add(rdr[0].ToString().Trim().ToLower());
			rdr.Close();
			cmd.ClearParameters();
			return names;
		}

		/// <summary>
		/// Creates the table now; ids continue after maxgen.
		/// </summary>
		public void Create(int maxgen, DbCommand cmd)
		{
			foreach (string sql in CreateTable(name, columns, maxgen, cmd.Driver))
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The statements creating the form's table and its _history table (ids continuing after
		/// maxgen and maxgen2), the indexes of its fields and the PID index.
		/// </summary>
		public MultipleDataSaver Create(int maxgen, int maxgen2)
		{
			ArrayList form = DbStructure.Columns(FormColumns, conn);
			ArrayList history = DbStructure.Columns(HistoryColumns, conn);
			form.AddRange(columns);
			history.AddRange(columns);

			MultipleDataSaver ds = new MultipleDataSaver();
			foreach (string sql in CreateTable(name, (DbColumn[])form.ToArray(typeof(DbColumn)), maxgen, conn.Driver))
				ds.Add(sql);
			foreach (string sql in CreateTable(name + "_history", (DbColumn[])history.ToArray(typeof(DbColumn)), maxgen2, conn.Driver))
				ds.Add(sql);
			foreach (DbColumn column in columns)
				if (column.Index)
					DbColumn.CreateIndex(column.ID, column.Name, id, name, column.IndexColumns, conn.Driver, ds);
			if (indexpid != 0)
				CreateIndex_PID(id, name, indexpid, conn.Driver, ds);
			return ds;
		}

		private ArrayList CreateTable(string table, DbColumn[] columns, int maxgen, DbDriver driver)
		{
			ArrayList sql = new ArrayList();
			System.Text.StringBuilder sb = new System.Text.StringBuilder("CREATE TABLE " + table + " (");
			switch (driver)
			{
				case DbDriver.MySQL:
					sb.Append("id INT NOT NULL AUTO_INCREMENT PRIMARY KEY");
					break;
				default:
					sb.Append("id int IDENTITY(" + (maxgen + 1) + ", 1) NOT NULL");
					break;
			}
			foreach (DbColumn column in columns)
				sb.Append(", " + DbColumn.Definition(column.Name, column.SqlType, null, conn));
			sb.Append(")");
			if (driver == DbDriver.MySQL)
				sb.Append(" DEFAULT CHARSET=utf8mb4" + (maxgen > 0 ? " AUTO_INCREMENT=" + (maxgen + 1) : ""));
			sql.Add(sb.ToString());
			return sql;
		}

		/// <summary>
		/// Adds the columns the table lacks. structure names the DbStructure the form comes from
		/// ("A" or "B").
		/// </summary>
		public void CreateColumns(string structure, DbCommand cmd)
		{
			ArrayList existing = ColumnNames(name, cmd);
			foreach (DbColumn column in columns)
				if (!existing.Contains(column.Name.ToLower()))
				{
					cmd.CommandText = "ALTER TABLE " + name + " ADD " + DbColumn.Definition(column.Name, column.SqlType, null, cmd.Connection);
					cmd.ExecuteNonQuery();
				}
		}

		/// <summary>
		/// A table name made from the name (or the name itself when it is already a table name)
		/// that no form and no table uses; a number is appended when needed ("ng_orders",
		/// "ng_orders2", ...). Runs on cmd, so it sees forms saved in cmd's transaction.
		/// </summary>
		public static string UniqueName(string name, bool dbname, DbCommand cmd)
		{
			string s = dbname ? name : DbName.Truncate_Form(DbName.Create(name, true), cmd.Driver);
			string unique = s;
			for (int i = 2; Taken(unique, cmd); i++)
				unique = s + i;
			return unique;
		}

		private static bool Taken(string name, DbCommand cmd)
		{
			if (name.Length == 0)
				return true;
			cmd.CommandText = "SELECT COUNT(*) FROM stables WHERE dbname = @name";
			cmd.AddParameter("@name", name);
			int n = cmd.ExecuteScalar2();
			cmd.ClearParameters();
			return n != 0 || Exists(name, cmd) || Exists(name + "_history", cmd);
		}

		/// <summary>
		/// The highest id in the table's rows (0 for none).
		/// </summary>
		public static int MaxGen(DataTable table)
		{
			int max = 0;
			if (table != null && table.Columns.Contains("id"))
				foreach (DataRow row in table.Rows)
					max = Math.Max(max, C.Parser.ToInt32(row["id"]));
			return max;
		}

		/// <summary>
		/// Queues the renaming of the form's table and _history table to newName (nothing for a new form or
		/// the same name); dbname becomes
		/// newName.
		/// </summary>
		public static void Rename(int id, ref string dbname, string newName, int indexpid, DbConnection conn, MultipleDataSaver ds)
		{
			if (id == 0 || dbname == newName)
				return;
			foreach (string suffix in new string[] { "", "_history" })
				if (conn.Driver == DbDriver.MySQL)
					ds.Add("RENAME TABLE " + dbname + suffix + " TO " + newName + suffix);
				else
					ds.Add("EXEC sp_rename '" + dbname + suffix + "', '" + newName + suffix + "'");
			dbname = newName;
		}

		/// <summary>
		/// Queues dropping the form's table and, unless keepHistory, its _history table.
		/// </summary>
		public static void Delete(int id, string dbname, int indexpid, bool keepHistory, DbDriver driver, MultipleDataSaver ds)
		{
			ds.Add("DROP TABLE " + dbname);
			if (!keepHistory)
				ds.Add("DROP TABLE " + dbname + "_history");
		}

		/// <summary>
		/// Queues the index of indexpid: 1 on pid, 2 on pform and pid.
		/// </summary>
		public static void CreateIndex_PID(int id, string dbname, int indexpid, DbDriver driver, MultipleDataSaver ds)
		{
			ds.Add("CREATE INDEX " + "pid" + " ON " + dbname + (indexpid == 2 ? " (pform, pid)" : " (pid)"));
		}

		public static void DeleteIndex_PID(int id, string dbname, DbDriver driver, MultipleDataSaver ds)
		{
			ds.Add(DbColumn.DropIndex("pid", dbname));
		}
	}
}
