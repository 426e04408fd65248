/*
 * Removes a given text from the string columns of every table listed in stables and of its
 * _history table. For each table, scolumns rows of that form that have a dbname and resolve to
 * type String supply both the column list and an OR of LIKE tests. Each matching row is logged to
 * Remove.log. It is then written back through a DataSaver with every occurrence of the text
 * removed.
 */
using System;
using System.Data;
using DravaTor;
using System.IO;
using System.Text;

namespace SqlBackup {
	class Remove {
		public static void Go(string[] args) {
			string value = null;
			// args[0] is the /remove switch, and the rest are joined with single spaces, so
			// "/remove foo bar" gives the value "foo bar".
			for (int a = 1; a < args.Length; a++) {
				if (value != null) value += " ";
				value += args[a];
			}

			Console.WriteLine("NET Genium Remove Utility");
			Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
			Console.WriteLine();
			Console.WriteLine("Usage: SqlBackup.exe /remove value");

			if (value == null) {
				Program.Error("Please select the 'value' argument.");
				return;
			}

			string path = Directory.GetCurrentDirectory() + @"\";
			if (path.ToLower().EndsWith(@"\backup\")) path = path.Substring(0, path.Length - 7);
			string connectionStringFile = path + @"Config\ConnectionString.txt";
			if (!File.Exists(connectionStringFile)) {
				Program.Error("The system cannot find the file '" + connectionStringFile + "'.");
				return;
			}
			
			DbConnection cn = new DbConnection(Files.Read(connectionStringFile));
			cn.Open();

			Console.WriteLine("Please wait...");
			bool firstForm = true;
			bool noData = true;
			bool logEmptyLine = false;
			
			DataTable t;
			DataTable tables = Data.Get("SELECT id, dbname FROM stables", cn);
			DataTable columns = Data.Get("SELECT id, form, dbname, type, validation FROM scolumns", cn);
			DbCommand cmd = new DbCommand(cn);
			foreach (DataRow table in tables.Rows) {
				StringBuilder fields = new StringBuilder();
				StringBuilder where = new StringBuilder();
				columns.DefaultView.RowFilter = "form = " + table["id"];
				for (int a = 0; a < columns.DefaultView.Count; a++) {
					DataRowView column = columns.DefaultView[a];
					if (
						(column["dbname"].ToString() != "") &&
						(DravaTor.DbType.GetType(column["type"].ToString(), column["validation"].ToString()) == "String")
					) {
						if (fields.Length != 0) fields.Append(", ");
						fields.Append(column["dbname"]);
						// Quotes in the value are doubled so that it stays inside the SQL string
						// literal.
						if (where.Length != 0) where.Append(" OR ");
						where.Append(column["dbname"] + " LIKE '%" + value.Replace("'", "''") + "%'");
					}
				}
				// Slot 0 counts matching main-table rows and slot 1 history rows. Both stay 0 for
				// a form without string columns, because its tables are not queried.
				int[] countAffectedRecords = new int[2];
				if (fields.Length != 0) {
					t = Data.Get_Infinite("SELECT id, " + fields + " FROM " + table["dbname"] + " WHERE " + where, cn);
					countAffectedRecords[0] = t.Rows.Count;
					foreach (DataRow row in t.Rows) {
						LogRecord(table["dbname"].ToString(), row, ref logEmptyLine);
						DataSaver saver = new DataSaver(table["dbname"].ToString(), (int)row["id"], cmd);
						// Column 0 is id and is skipped. Every selected string column goes to the
						// saver, not only the columns that matched.
						for (int a = 1; a < t.Columns.Count; a++) saver.Add(t.Columns[a].ColumnName, row[a].ToString().Replace(value, ""));
						if (!saver.Empty) saver.Execute();
					}

					t = Data.Get_Infinite("SELECT id, " + fields + " FROM " + table["dbname"] + "_history WHERE " + where, cn);
					countAffectedRecords[1] = t.Rows.Count;
					foreach (DataRow row in t.Rows) {
						LogRecord(table["dbname"].ToString() + "_history", row, ref logEmptyLine);
						DataSaver saver = new DataSaver(table["dbname"].ToString() + "_history", (int)row["id"], cmd);
						for (int a = 1; a < t.Columns.Count; a++) saver.Add(t.Columns[a].ColumnName, row[a].ToString().Replace(value, ""));
						if (!saver.Empty) saver.Execute();
					}
				}

				if (firstForm) { Console.WriteLine(); firstForm = false; }
				// Counts appear only when a row matched, as in "orders OK (3/0)" for three main
				// rows and no history rows.
				Console.WriteLine(table["dbname"] + " OK" + (countAffectedRecords[0] <= 0 && countAffectedRecords[1] <= 0 ? "" : " (" + countAffectedRecords[0] + "/" + countAffectedRecords[1] + ")"));
				noData = false;
			}
			cmd.Dispose();
			cn.Close();
			cn.Dispose();

			// noData stays true only when stables has no rows. In that case the blank line that
			// normally comes before the first table is printed here.
			if (noData) Console.WriteLine();
			Console.WriteLine("OK");
			Console.ReadLine();
		}

		/// <summary>
		/// Writes one block per record. The shared flag puts three line breaks before every block
		/// except the first, and each column, id included, becomes a "* name: value" line.
		/// </summary>
		private static void LogRecord(string dbname, DataRow row, ref bool separator) {
			StringBuilder sb = new StringBuilder();
			if (separator) {
				for(int a = 0; a < 3; a++) sb.Append("\r\n");
			}
			separator = true;

			sb.Append("TABLE " + dbname + " RECORD ID " + row["id"] + "\r\n");
			bool logEmptyLine = false;
			foreach(DataColumn column in row.Table.Columns) {
				if (logEmptyLine) sb.Append("\r\n");
				sb.Append("* " + column.ColumnName + ": " + row[column]);
				logEmptyLine = true;
			}

			Files.WriteLine("Remove.log", sb.ToString());
		}
	}
}
