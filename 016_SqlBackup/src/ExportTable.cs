/*
 * Exports one chosen table of a SQL Server database to an XML file that carries its schema. It
 * works through two console menus. It first connects to master with Windows authentication, lists
 * databases from sp_databases and asks for a number. It then reconnects to the chosen database and
 * lists only tables that pass a name and structure filter. The chosen table is read whole, wrapped
 * in a DataSet and written to the current directory, and any error after the first connection is
 * printed.
 */
using System;
using System.Data;
using DravaTor;
using System.IO;

namespace SqlBackup {
	class ExportTable {
		public static void Go(string[] args) {
			string sqlServer = null;
			string sqlDatabase = null;
			DbConnection cn;

			// Only switches that start with / or - count, and only when the next letter is s or S.
			// For example, "-Smyhost" gives the server "myhost", while "/exporttable" is ignored.
			foreach(string a in args) {
				if (a.StartsWith("/") || a.StartsWith("-")) {
					string arg = a.Substring(1);
					if (arg.ToLower().StartsWith("s")) { sqlServer = arg.Substring(1); continue; }
				}
			}

			Console.WriteLine("NET Genium Table Export Utility");
			Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
			Console.WriteLine();
			Console.WriteLine("Usage: SqlBackup.exe [-Sserver] /exporttable");

			if (sqlServer == null) sqlServer = Program.SqlServer();
			cn = new DbConnection(string.Concat(
				"server=", sqlServer, ";",
				"Trusted_Connection=true;",
				"database=master"
			));
			try {
				cn.Open();
			}
			catch {
				Program.Error("Could not open a connection to SQL Server '" + sqlServer + "'.");
				return;
			}

			try {
				System.Collections.ArrayList dbs = new System.Collections.ArrayList();
				Console.WriteLine("Please wait...");
				Console.WriteLine();

				DbCommand spDatabases = new DbCommand("sp_databases", cn);
				spDatabases.CommandTimeout = 3600;
				DbDataReader r = spDatabases.ExecuteReader();
				while (r.Read()) { dbs.Add(r[0]); }
				r.Close();
				spDatabases.Dispose();

				dbs.Sort();
				Console.WriteLine(sqlServer + ":");
				Console.WriteLine();
				// The extra space for the first nine entries right-aligns the numbers, so index 0
				// prints as "   1) name" and index 9 as "  10) name".
				for (int a = 0; a < dbs.Count; a++) {
					Console.WriteLine("  " + (a < 9 ? " " : "") + (a + 1) + ") " + dbs[a]);
				}
				Console.WriteLine();
				Console.Write("Select database: ");
				int dbCode = Parser.ToInt32(Console.ReadLine());
				// The menu is 1-based. Any number outside 1 to the count throws, and the catch
				// below prints the message.
				if (dbCode <= 0 || dbCode > dbs.Count) throw new Exception("No database selected.");
				sqlDatabase = dbs[dbCode - 1].ToString();
				Console.WriteLine("Please wait...");

				// sp_databases needs master, so that connection is replaced by one bound to the
				// chosen database. The cleanup at the end closes whichever connection cn holds at
				// that point.
				cn.Close(); cn.Dispose();
				cn = new DbConnection(string.Concat(
					"server=", sqlServer, ";",
					"Trusted_Connection=true;",
					"database=", sqlDatabase
				));
				cn.Open();

				DbStructure s = new DbStructure(DbStructure.A(), cn);

				DataView view = new DataView(cn.Tables(true));
				view.Sort = "name";
				dbs = new System.Collections.ArrayList();
				foreach (DataRowView rv in view) {
					string tableName = rv[0].ToString();

					// A table is offered if its name has a $, starts with ng_ or one of the listed
					// s-prefixes, or is contained in s. All other tables are hidden.
					if (
						tableName.IndexOf('$') != -1 ||
						tableName.StartsWith("ng_") ||
						s.Contains(tableName) ||
						tableName.StartsWith("sholiday") ||
						tableName.StartsWith("sinvalidlogins") ||
						tableName.StartsWith("slayout") ||
						tableName.StartsWith("sstatistics") ||
						tableName.StartsWith("ssynchro") ||
						tableName.StartsWith("susergroups") ||
						tableName.StartsWith("susers")
					) {
						dbs.Add(tableName);
					}
				}

				Console.WriteLine();
				for (int a = 0; a < dbs.Count; a++) {
					Console.WriteLine("  " + (a < 9 ? " " : "") + (a + 1) + ") " + dbs[a]);
					// Pauses after every 100 entries: a = 99 is the 100th line and a = 199 the
					// 200th.
					if (a > 0 && a % 100 == 99) {
						Console.WriteLine();
						Console.WriteLine("Press enter to continue...");
						Console.ReadLine();
					}
				}

				Console.WriteLine();
				Console.Write("Select table to backup: ");
				dbCode = Parser.ToInt32(Console.ReadLine());
				if (dbCode <= 0 || dbCode > dbs.Count) throw new Exception("No table selected.");
				Console.WriteLine("Please wait...");

				DataTable t = Data.Get("SELECT * FROM " + dbs[dbCode - 1] + " ORDER BY id", cn);
				t.TableName = dbs[dbCode - 1].ToString();

				DataSet ds = new DataSet();
				ds.Tables.Add(t);

				// The name is today's date in yyyy-MM-dd form, a hyphen and the table name. An
				// export of the same table made earlier that day is deleted first.
				string fileName = Directory.GetCurrentDirectory() + @"\" + DateTime.Now.ToString("yyyy-MM-dd") + "-" + t.TableName + ".xml";
				if (File.Exists(fileName)) File.Delete(fileName);
				ds.WriteXml(fileName, XmlWriteMode.WriteSchema);

				System.Console.WriteLine();
				Console.WriteLine("Exporting table '" + t.TableName + "' from database '" + sqlDatabase + "' finished successfully.");
				Console.ReadLine();
			}
			catch (Exception ex) {
				System.Console.WriteLine();
				System.Console.WriteLine("ERROR: " + ex.Message);
				Console.ReadLine();
			}

			try {
				cn.Close(); cn.Dispose();
			}
			catch { }
		}
	}
}
