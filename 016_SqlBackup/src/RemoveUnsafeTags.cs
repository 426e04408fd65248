/*
 * Strips unsafe HTML tags from string columns of the tables listed in stables and their _history
 * tables. For each table, it selects the String-typed scolumns rows that have a dbname. A row is
 * fetched when any of those columns contains "<script" or "<iframe". Each fetched row is logged to
 * RemoveUnsafeTags.log, then all its selected columns are passed through Html.RemoveUnsafeTags and
 * saved by a DataSaver.
 */
using System;
using System.Data;
using DravaTor;
using System.IO;
using System.Text;

namespace SqlBackup {
	class RemoveUnsafeTags {
		public static void Go(string[] args) {
			Console.WriteLine("NET Genium Remove Unsafe Tags Utility");
			Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
			Console.WriteLine();
			Console.WriteLine("Usage: SqlBackup.exe /removeunsafetags");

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
				// The scolumns view is filtered again for each table, so only columns whose form
				// equals this stables id are considered.
				columns.DefaultView.RowFilter = "form = " + table["id"];
				for (int a = 0; a < columns.DefaultView.Count; a++) {
					DataRowView column = columns.DefaultView[a];
					if (
						(column["dbname"].ToString() != "") &&
						(DravaTor.DbType.GetType(column["type"].ToString(), column["validation"].ToString()) == "String")
					) {
						if (fields.Length != 0) fields.Append(", ");
						fields.Append(column["dbname"]);
						// Each column adds a pair of LIKE tests in parentheses, joined by OR, so
						// one matching column is enough to fetch the row.
						if (where.Length != 0) where.Append(" OR ");
						where.Append("(" + column["dbname"] + " LIKE '%<script%' OR " + column["dbname"] + " LIKE '%<iframe%')");
					}
				}

				// Slot 0 counts fetched main-table rows and slot 1 history rows. Both stay 0 when
				// the form has no string columns.
				int[] countAffectedRecords = new int[2];
				if (fields.Length != 0) {
					t = Data.Get_Infinite("SELECT id, " + fields + " FROM " + table["dbname"] + " WHERE " + where, cn);
					countAffectedRecords[0] = t.Rows.Count;
					foreach (DataRow row in t.Rows) {
						LogRecord(table["dbname"].ToString(), row, ref logEmptyLine);
						DataSaver saver = new DataSaver(table["dbname"].ToString(), (int)row["id"], cmd);
						// Column 0 is id. Every other selected column is cleaned and handed to the
						// saver, whether or not it held a tag.
						for (int a = 1; a < t.Columns.Count; a++) saver.Add(t.Columns[a].ColumnName, Html.RemoveUnsafeTags(row[a].ToString()));
						if (!saver.Empty) saver.Execute();
					}

					t = Data.Get_Infinite("SELECT id, " + fields + " FROM " + table["dbname"] + "_history WHERE " + where, cn);
					countAffectedRecords[1] = t.Rows.Count;
					foreach (DataRow row in t.Rows) {
						LogRecord(table["dbname"].ToString() + "_history", row, ref logEmptyLine);
						DataSaver saver = new DataSaver(table["dbname"].ToString() + "_history", (int)row["id"], cmd);
						for (int a = 1; a < t.Columns.Count; a++) saver.Add(t.Columns[a].ColumnName, Html.RemoveUnsafeTags(row[a].ToString()));
						if (!saver.Empty) saver.Execute();
					}
				}

				if (firstForm) { Console.WriteLine(); firstForm = false; }
				// Prints, for example, "orders OK (2/5)" when rows were fetched, and just "orders
				// OK" otherwise.
				Console.WriteLine(table["dbname"] + " OK" + (countAffectedRecords[0] <= 0 && countAffectedRecords[1] <= 0 ? "" : " (" + countAffectedRecords[0] + "/" + countAffectedRecords[1] + ")"));
				noData = false;
			}
			cmd.Dispose();
			cn.Close();
			cn.Dispose();

			if (noData) Console.WriteLine();
			Console.WriteLine("OK");
			Console.ReadLine();
		}

		/// <summary>
		/// Builds one block per record holding the values as they were read, before cleaning. The
		/// ref flag puts three line breaks before each block after the first.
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

			Files.WriteLine("RemoveUnsafeTags.log", sb.ToString());
		}
	}
}
