/*
 * Empties sstatistics, sstatistics2 and sstatistics3 and their _history tables, using the
 * connection string from Config\ConnectionString.txt. One command object is reused for every
 * DELETE. For each name, the main table is emptied before its history table.
 */
using System;
using System.IO;
using DravaTor;

namespace SqlBackup {
	class Statistics {
		public static void Go(string[] args) {
			Console.WriteLine("NET Genium Remove Statistics Utility");
			Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
			Console.WriteLine();
			Console.WriteLine("Usage: SqlBackup.exe /statistics");

			string path = Directory.GetCurrentDirectory() + @"\";
			// From a Backup working folder the path is cut to its parent, keeping the trailing
			// backslash.
			if (path.ToLower().EndsWith(@"\backup\")) path = path.Substring(0, path.Length - 7);
			string connectionStringFile = path + @"Config\ConnectionString.txt";
			if (!File.Exists(connectionStringFile)) {
				Program.Error("The system cannot find the file '" + connectionStringFile + "'.");
		        return;
			}
			
			Console.WriteLine();
			DbConnection cn = new DbConnection(Files.Read(connectionStringFile));
			cn.Open();

			string[] tables = { "sstatistics", "sstatistics2", "sstatistics3" };
			DbCommand cmd = new DbCommand(cn);
			foreach(string table in tables) {
				cmd.CommandText = "DELETE FROM " + table;
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM " + table + "_history";
				cmd.ExecuteNonQuery();
			}
			cmd.Dispose();

			cn.Close(); cn.Dispose();

			Console.WriteLine();
			Console.WriteLine("OK");
			Console.ReadLine();
		}
	}
}
