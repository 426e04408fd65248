using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace DravaTor
{
	/// <summary>
	/// A physical column of a form table and of its _history table, and the DDL that creates,
	/// changes, indexes and drops such columns. Statements handed a MultipleDataSaver are queued
	/// there for the caller to execute.
	/// </summary>
	public class DbColumn
	{
		private int id;
		private string name;
		private string sqlType;
		private bool index;
		private string indexcolumns;
		private object def;
		private DbConnection conn;

		public DbColumn(int id, string dbname, string sqlType, bool index, string indexcolumns, object def, DbConnection conn)
		{
			this.id = id;
			this.name = dbname;
			this.sqlType = sqlType;
			this.index = index;
			this.indexcolumns = indexcolumns;
			this.def = def;
			this.conn = conn;
		}

		public string Name
		{
			get { return name; }
		}

		internal string SqlType
		{
			get { return sqlType; }
		}

		internal bool Index
		{
			get { return index; }
		}

		internal string IndexColumns
		{
			get { return indexcolumns; }
		}

		internal int ID
		{
			get { return id; }
		}

		/// <summary>
		/// Adds the column to the form table and its history table now (callers write rows with
		/// it before they execute indexes) and queues its index, which may name later columns.
		/// </summary>
		public void Create(int form, string formdbname, object def, DbCommand cmd, MultipleDataSaver indexes)
		{
			if (def == null) def = this.def;
			foreach (string table in new string[] { formdbname, formdbname + "_history" })
			{
				cmd.CommandText = "ALTER TABLE " + table + " ADD " + Definition(name, sqlType, def, cmd.Connection);
				cmd.ExecuteNonQuery();
			}
			if (index)
				CreateIndex(id, name, form, formdbname, indexcolumns, cmd.Driver, indexes);
		}

		/// <summary>
		/// "name type [DEFAULT value]", as used after ADD and in CREATE TABLE.
		/// </summary>
		public static string Definition(string name, string sqlType, object def, DbConnection conn)
		{
			string s = name + " " + sqlType;
			if (def != null && def != DBNull.Value)
				s += " DEFAULT " + (def is string ? "'" + ((string)def).Replace("'", "''") + "'" : global::System.Convert.ToString(def, global::System.Globalization.CultureInfo.InvariantCulture));
			return s;
		}

		/// <summary>
		/// Queues an index on the column and on the columns written as #dbname# in indexcolumns.
		/// </summary>
		public static void CreateIndex(int id, string dbname, int formId, string formDbname, string indexcolumns, DbDriver driver, MultipleDataSaver ds)
		{
			StringBuilder columns = new StringBuilder(dbname);
			if (indexcolumns != null)
				foreach (Match m in Regex.Matches(indexcolumns, "#([^#]+)#"))
					columns.Append(", " + m.Groups[1].Value.Trim());
			ds.Add("CREATE INDEX " + dbname + " ON " + formDbname + " (" + columns + ")");
		}

		public static void DeleteIndex(int id, string dbname, int formId, string formDbname, DbDriver driver, MultipleDataSaver ds)
		{
			ds.Add(DropIndex(dbname, formDbname));
		}

		internal static string DropIndex(string name, string table)
		{
			return "DROP INDEX " + table + "." + name;
		}

		/// <summary>
		/// A column name made from the name (DbName rules, "ng_" prefix when ng_) that neither the
		/// table, nor a field of its form, nor the system columns use; a number is appended when
		/// needed ("ng_name", "ng_name2", "ng_name3", ...).
		/// </summary>
		public static string UniqueName(string name, string formDbname, bool ng_, DbCommand cmd)
		{
			string s = DbName.Truncate_Column(DbName.Create(name, ng_), cmd.Driver);
			ArrayList taken = DbForm.ColumnNames(formDbname, cmd);
			cmd.CommandText = "SELECT dbname FROM scolumns WHERE form IN (SELECT id FROM stables WHERE dbname = @form) AND dbname IS NOT NULL";
			cmd.AddParameter("@form", formDbname);
			DbDataReader rdr = cmd.ExecuteReader();
			while (rdr.Read())
				taken.Add(rdr[0].ToString().ToLower());
			rdr.Close();
			cmd.ClearParameters();

			string unique = s;
			for (int i = 2; unique.Length == 0 || DbName.System(unique) || taken.Contains(unique.ToLower()); i++)
				unique = s + i;
			return unique;
		}

		private static string Modify(string table, string dbname, string sqlType)
		{
			return "ALTER TABLE " + table + " ALTER COLUMN " + dbname + " " + sqlType;
		}

		/// <summary>
		/// Changes the column to the SQL type of newType at once (in the form's history table too
		/// unless formId is 0, a system table).
		/// </summary>
		public static void Convert(int id, string dbname, int formId, string formDbname, string oldType, string newType, DbConnection conn)
		{
			string sqlType = DbType.Get(newType, null, 0, conn.Driver);
			DbCommand cmd = new DbCommand(conn);
			cmd.CommandText = Modify(formDbname, dbname, sqlType);
			cmd.ExecuteNonQuery();
			if (formId != 0)
			{
				cmd.CommandText = Modify(formDbname + "_history", dbname, sqlType);
				cmd.ExecuteNonQuery();
			}
			cmd.Dispose();
		}

		/// <summary>
		/// Changes a field to another validation at once: the column in the form table and its
		/// history table (index dropped and made again) and the field's validation. A failure
		/// throws message.
		/// </summary>
		public static void Convert(int id, string dbname, int formId, string formDbname, string type, string validation, bool index, string indexcolumns, int maxlength, string newValidation, string message, DbConnection conn)
		{
			string sqlType = DbType.Get(type, newValidation, maxlength, conn.Driver);
			MultipleDataSaver ds = new MultipleDataSaver();
			if (index)
				DeleteIndex(id, dbname, formId, formDbname, conn.Driver, ds);
			ds.Add(Modify(formDbname, dbname, sqlType));
			ds.Add(Modify(formDbname + "_history", dbname, sqlType));
			if (index)
				CreateIndex(id, dbname, formId, formDbname, indexcolumns, conn.Driver, ds);
			try
			{
				ds.Execute(conn);
			}
			catch (Exception ex)
			{
				throw new Exception(message, ex);
			}

			DbCommand cmd = new DbCommand("UPDATE scolumns SET validation = @validation WHERE id = " + id, conn);
			cmd.AddParameter("@validation", newValidation);
			cmd.ExecuteNonQuery();
			cmd.Dispose();
		}

		/// <summary>
		/// Queues the change of a text column from maxlength to maxlength2 characters (index
		/// dropped and made again) and the field's new maxlength; maxlength becomes maxlength2.
		/// Throws message when stored data are longer than maxlength2. Nothing changes for a field
		/// not saved yet (id 0, no column) or an unchanged length.
		/// </summary>
		public static void Resize(int id, string dbname, int formId, string formDbname, string type, string validation, bool index, string indexcolumns, ref int maxlength, int maxlength2, string message, DbConnection conn, MultipleDataSaver ds)
		{
			if (id == 0 || maxlength2 == maxlength)
			{
				maxlength = maxlength2;
				return;
			}
			if (maxlength2 < (maxlength == 0 ? 250 : maxlength))
			{
				string longest = null;
				if (MaxDataLength(dbname, formDbname, ref longest, conn) > maxlength2)
					throw new Exception(message);
			}
			maxlength = maxlength2;

			string sqlType = DbType.Get(type, validation, maxlength2, conn.Driver);
			if (index)
				DeleteIndex(id, dbname, formId, formDbname, conn.Driver, ds);
			ds.Add(Modify(formDbname, dbname, sqlType));
			ds.Add(Modify(formDbname + "_history", dbname, sqlType));
			if (index)
				CreateIndex(id, dbname, formId, formDbname, indexcolumns, conn.Driver, ds);
			ds.Add("UPDATE scolumns SET maxlength = " + maxlength2 + " WHERE id = " + id);
		}

		/// <summary>
		/// Queues the renaming of the column (and of its index) in the form table and its history.
		/// </summary>
		public static void Rename(string dbname, string dbname2, int formId, string formDbname, bool index, DbDriver driver, MultipleDataSaver ds)
		{
			foreach (string table in new string[] { formDbname, formDbname + "_history" })
				if (driver == DbDriver.MySQL)
					ds.Add("ALTER TABLE " + table + " RENAME COLUMN " + dbname + " TO " + dbname2);
				else
					ds.Add("EXEC sp_rename '" + table + "." + dbname + "', '" + dbname2 + "', 'COLUMN'");
			if (index)
			{
				if (driver == DbDriver.MySQL)
					ds.Add("ALTER TABLE " + formDbname + " RENAME INDEX " + dbname + " TO " + dbname2);
				else
					ds.Add("EXEC sp_rename '" + formDbname + "." + dbname + "', '" + dbname2 + "', 'INDEX'");
			}
		}

		/// <summary>
		/// Queues dropping the column (and its index) from the form table and its history.
		/// </summary>
		public static void Delete(int id, string dbname, int formId, string formDbname, bool index, DbDriver driver, MultipleDataSaver ds)
		{
			if (index)
				DeleteIndex(id, dbname, formId, formDbname, driver, ds);
			ds.Add("ALTER TABLE " + formDbname + " DROP COLUMN " + dbname);
			ds.Add("ALTER TABLE " + formDbname + "_history DROP COLUMN " + dbname);
		}

		/// <summary>
		/// The length in characters the column has in the database (0 for non-text columns).
		/// </summary>
		public static int Length(string dbname, string formDbname, string sqlType, DbConnection conn)
		{
			DbCommand cmd = new DbCommand(conn);
			cmd.CommandText = "SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table AND COLUMN_NAME = @column" + (conn.Driver == DbDriver.MySQL ? " AND TABLE_SCHEMA = DATABASE()" : "");
			cmd.AddParameter("@table", formDbname);
			cmd.AddParameter("@column", dbname);
			int length = cmd.ExecuteScalar2();
			cmd.Dispose();
			return length;
		}

		/// <summary>
		/// The largest text length a column may be given.
		/// </summary>
		public static int MaxLength(DbDriver driver)
		{
			return 4000;
		}

		/// <summary>
		/// The length of the longest value stored in the column, in the form table or its history;
		/// longest gets that value.
		/// </summary>
		public static int MaxDataLength(string dbname, string formDbname, ref string longest, DbConnection conn)
		{
			int max = 0;
			DbCommand cmd = new DbCommand(conn);
			foreach (string table in new string[] { formDbname, formDbname + "_history" })
			{
				cmd.CommandText = "SELECT " + dbname + " FROM " + table;
				DbDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					string value = rdr[0].ToString();
					if (value.Length > max)
					{
						max = value.Length;
						longest = value;
					}
				}
				rdr.Close();
			}
			cmd.Dispose();
			return max;
		}
	}
}
