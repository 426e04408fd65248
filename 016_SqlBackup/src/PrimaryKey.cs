/*
 * Adds a nonclustered primary key on id to tables of a SQL Server database. It covers tables
 * contained in the DbStructure or starting with ng_, and skips names ending in _view. The
 * connection string comes from Config\ConnectionString.txt, and other drivers get no changes. The
 * private Go overload prints OK or the error for each statement, so a failing table does not stop
 * the rest.
 */
using System;
using DravaTor;
using System.IO;

namespace SqlBackup {
	class PrimaryKey {
		public static void Go(string[] args) {
			Console.WriteLine("NET Genium Create Primary Keys Utility");
			Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
			Console.WriteLine();
			Console.WriteLine("Usage: SqlBackup.exe /primarykey");

			string path = Directory.GetCurrentDirectory() + @"\";
			// When run from a Backup folder, the path moves up one level: "C:\app\Backup\" loses
			// its last seven characters and becomes "C:\app\".
			if (path.ToLower().EndsWith(@"\backup\")) path = path.Substring(0, path.Length - 7);
			string connectionStringFile = path + @"Config\ConnectionString.txt";
			if (!File.Exists(connectionStringFile)) {
				Program.Error("The system cannot find the file '" + connectionStringFile + "'.");
		        return;
			}
			
			Console.WriteLine();
			DbConnection cn = new DbConnection(Files.Read(connectionStringFile));
			cn.Open();

			if (cn.Driver == DbDriver.SqlServer) {
				DbStructure structure = new DbStructure(DbStructure.A(), cn);
				DbCommand cmd = new DbCommand(cn);
				System.Data.DataTable tables = cn.Tables(false);
				foreach(System.Data.DataRow t in tables.Rows) {
					string table = t[0].ToString();
					if (structure.Contains(table) || table.StartsWith("ng_")) {
						if (!table.EndsWith("_view")) Go("ALTER TABLE " + table + " ADD PRIMARY KEY NONCLUSTERED (id)", cmd);
					}
				}
				cmd.Dispose();
			}
			cn.Close(); cn.Dispose();

			Console.WriteLine();
			Console.WriteLine("OK");
			Console.ReadLine();
		}

		private static void Go(string commandText, DbCommand cmd) {
			cmd.CommandText = commandText;
			try {
				cmd.ExecuteNonQuery();
				Console.WriteLine(cmd.CommandText + " OK");
			}
			catch(Exception ex) {
				Console.WriteLine(cmd.CommandText + " ERROR " + ex.Message);
			}
		}
	}
}
