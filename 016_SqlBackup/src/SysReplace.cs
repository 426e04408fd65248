/*
 * Replaces one text with another across the database in two passes and logs each changed field to
 * SysReplace.log. The first pass reads every column of each DbForm in the DbStructure. The second
 * pass takes the tables in stables and reads their String-typed scolumns. It also scans each
 * matching _history table together with its userid column. A field changes only when it contains
 * the old text, and Execute is skipped while the saver is Empty.
 */
using System;
using System.Data;
using DravaTor;
using System.IO;
using System.Text;

namespace SqlBackup {
	class SysReplace {
		public static void Go(string[] args) {
			string oldValue = null;
			string newValue = null;

			// Only args[1] and args[2] are read, as the old and new value. args[0] is the switch,
			// and any extra arguments are ignored.
			for (int a = 1; a < args.Length; a++) {
				switch(a) {
					case 1: oldValue = args[a]; continue;
					case 2: newValue = args[a]; continue;
				}
			}

			Console.WriteLine("NET Genium Replace Utility");
			Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
			Console.WriteLine();
			Console.WriteLine("Usage: SqlBackup.exe /sysreplace oldvalue newvalue");

			if (oldValue == null || newValue == null) {
				Program.Error("Please select the 'oldvalue' and 'newvalue' argument.");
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
			DbStructure structure = new DbStructure(DbStructure.A(), cn);
			DbCommand cmd = new DbCommand(cn);
			bool logEmptyLine = false;

			foreach (DbForm form in structure.Forms) {
				DataTable data = Data.Get_Infinite("SELECT * FROM " + form.Name, cn);
				foreach (DataRow row in data.Rows) {
					DataSaver saver = new DataSaver(form.Name, (int)row["id"], cmd);
					// Index 0 is skipped. Each changed field is logged with its value as read,
					// because the row itself is not modified here.
					for (int a = 1; a < data.Columns.Count; a++) {
						string value = row[a].ToString();
						if (value.IndexOf(oldValue) != -1) {
							saver.Add(data.Columns[a].ColumnName, value.Replace(oldValue, newValue));
							LogField(form.Name, data.Columns[a].ColumnName, row, ref logEmptyLine);
						}
					}
					if (!saver.Empty) saver.Execute();

				}
			}

			DataTable tables = Data.Get("SELECT id, dbname FROM stables", cn);
			DataTable columns = Data.Get("SELECT id, form, dbname, type, validation FROM scolumns", cn);
			foreach (DataRow table in tables.Rows) {
				StringBuilder sb = new StringBuilder();
				DataTable d;
				// The filter limits the scolumns view to this table's form id. The resulting
				// string columns feed both the main query and the history query.
				columns.DefaultView.RowFilter = "form = " + table["id"];
				for (int a = 0; a < columns.DefaultView.Count; a++) {
					DataRowView column = columns.DefaultView[a];
					if (
						(column["dbname"].ToString() != "") &&
						(DravaTor.DbType.GetType(column["type"].ToString(), column["validation"].ToString()) == "String")
					) {
						if (sb.Length != 0) sb.Append(", ");
						sb.Append(column["dbname"]);
					}
				}
				if (sb.Length != 0) {
					d = Data.Get_Infinite("SELECT id, " + sb + " FROM " + table["dbname"], cn);
					foreach (DataRow row in d.Rows) {
						DataSaver saver = new DataSaver(table["dbname"].ToString(), (int)row["id"], cmd);
						for (int a = 1; a < d.Columns.Count; a++) {
							string value = row[a].ToString();
							if (value.IndexOf(oldValue) != -1) {
								saver.Add(d.Columns[a].ColumnName, value.Replace(oldValue, newValue));
								LogField(table["dbname"].ToString(), d.Columns[a].ColumnName, row, ref logEmptyLine);
							}
						}
						if (!saver.Empty) saver.Execute();
					}
				}

				// The history table is scanned even when the form has no string columns, and then
				// only userid is checked. Otherwise userid is checked alongside those columns.
				d = Data.Get_Infinite("SELECT id, userid" + (sb.Length == 0 ? "" : ", " + sb.ToString()) + " FROM " + table["dbname"] + "_history", cn);
				foreach (DataRow row in d.Rows) {
					DataSaver saver = new DataSaver(table["dbname"] + "_history", (int)row["id"], cmd);
					for (int a = 1; a < d.Columns.Count; a++) {
						string value = row[a].ToString();
						if (value.IndexOf(oldValue) != -1) {
							saver.Add(d.Columns[a].ColumnName, value.Replace(oldValue, newValue));
							LogField(table["dbname"].ToString() + "_history", d.Columns[a].ColumnName, row, ref logEmptyLine);
						}
					}
					if (!saver.Empty) saver.Execute();
				}

			}
			
			cmd.Dispose();
			cn.Close();
			cn.Dispose();

			Console.WriteLine();
			Console.WriteLine("OK");

			// A timestamped OK line marks the end of the run in the same log.
			Files.WriteLine("SysReplace.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " OK");
		}

		/// <summary>
		/// Writes one block with the table, record id and one column's value before replacement.
		/// The shared ref flag adds three line breaks before each block after the first.
		/// </summary>
		private static void LogField(string dbname, string column, DataRow row, ref bool separator) {
			StringBuilder sb = new StringBuilder();
			if (separator) {
				for (int a = 0; a < 3; a++) sb.Append("\r\n");
			}
			separator = true;

			sb.Append("TABLE " + dbname + " RECORD ID " + row["id"] + "\r\n");
			sb.Append("* " + column + ": " + row[column]);

			Files.WriteLine("SysReplace.log", sb.ToString());
		}

	}
}
