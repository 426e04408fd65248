/*
 * Lists files in the Files folder that match no sfiles record, writing their names to
 * UnusedFiles.log and ending with OK. The sfiles ids are loaded once into a DataView. The
 * connection is closed before the disk scan starts.
 */
using System;
using System.Data;
using System.IO;
using DravaTor;

namespace SqlBackup {
	class UnusedFiles {
		public static void Go() {
			Console.WriteLine("NET Genium Unused Files Utility");
			Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
			Console.WriteLine();
			Console.WriteLine("Usage: SqlBackup.exe /unusedfiles");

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
			DataView sfilesDataView = Data.Get("SELECT id FROM sfiles ORDER BY id", "", "id", cn);

			cn.Close(); cn.Dispose();

			Logger l = new Logger("UnusedFiles.log");
			string[] files = Directory.GetFiles(path + @"Files", "*.*");
			foreach(string file in files) {
				// The file name without its extension is read as the record id. For example,
				// "123.pdf" gives 123 and is logged only when sfiles has no id 123. A name that
				// parses to 0 is logged at once.
				int id = Parser.ToInt32(Path.GetFileNameWithoutExtension(file));
				if (id == 0) {
					l.WriteLine(Path.GetFileName(file), false);
				}
				else {
					sfilesDataView.RowFilter = "id = " + id;
					if (sfilesDataView.Count == 0) l.WriteLine(Path.GetFileName(file), false);
				}
			}

			l.WriteLine("OK", false);
		}
	}
}
