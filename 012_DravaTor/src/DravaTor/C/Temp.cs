/*
 * Tracks temporary files and directories in the stemp table so they can be deleted once they are
 * more than eight hours old. Add and CreateTempDirectory insert a row with the current time and
 * path, and CreateTempDirectory also flags its row as a directory. Clear later scans the table and
 * hands the expired rows, files and directories to a MultipleDataSaver in one batch.
 */
namespace DravaTor.C
{
	using System;
	using System.IO;
	using System.Web;
	using System.Web.UI;

	class Temp
	{
		public static void Add(string path, DbConnection conn)
		{
			// Uses the caller's connection when one is given; otherwise it opens its own and
			// closes only that one at the end.
			bool closeConnection = conn == null;
			if (closeConnection)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			DbCommand cmd = new DbCommand(conn);
			DataSaver temp = new DataSaver("stemp", 0, cmd);
			temp.Add("date", DateTime.Now);
			temp.Add("path", path);
			temp.Execute();
			cmd.Dispose();
			
			if (closeConnection)
			{
				conn.Close();
				conn.Dispose();
			}
		}
		public static string CreateTempDirectory(bool backslash)
		{
			string temp;
			string dir = Config.RootPath + "Temp\\";
			int i = 0;
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			// Locking on the Temp type makes the probe-and-create loop atomic within this process,
			// so two requests cannot take the same name.
			lock (typeof(Temp))
			{
				while (true)
				{
					// Candidate names come from encrypting the counter 0, 1, 2 and so on with the
					// download key, removing backslashes and converting through DbName.FileName.
					temp = dir + DbName.FileName(DravaTor.Security.Encrypt(i.ToString(), Security.key_Download, Security.IV).Replace("\\", ""));
					if (!Directory.Exists(temp))
					{
						Directory.CreateDirectory(temp);
						break;
					}
					else if (Directory.GetCreationTime(temp) < DateTime.Now.AddHours(-8))
					{
						// A name older than eight hours is reused: its creation time is reset and
						// it is passed to Files.DeleteTempDirectory; if either step throws, the
						// loop moves on to the next counter.
						try
						{
							Directory.SetCreationTime(temp, DateTime.Now);
							Files.DeleteTempDirectory(temp);
							break;
						}
						catch {}
					}
					i++;
				}
			}

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			DbCommand cmd = new DbCommand(conn);
			DataSaver temp2 = new DataSaver("stemp", 0, cmd);
			temp2.Add("date", DateTime.Now);
			temp2.Add("path", temp);
			// The dir flag makes Clear delete this path as a directory rather than a file.
			temp2.Add("dir", true.ToString());
			temp2.Execute();
			cmd.Dispose();
			conn.Close();
			conn.Dispose();

			return backslash ? temp + "\\" : temp;
		}
		public static void Clear(DbConnection conn)
		{
			MultipleDataSaver multi = new MultipleDataSaver();
			DbCommand cmd = new DbCommand("SELECT * FROM stemp", conn);
			DbDataReader tx = cmd.ExecuteReader();
			while (tx.Read())
			{
				// Rows older than eight hours expire; a row written at 09:00 is removed by the
				// first Clear after 17:00.
				if (DateTime.Now > ((DateTime)tx["date"]).AddHours(8))
				{
					multi.Add("DELETE FROM stemp WHERE id = " + tx["id"]);
					if (Parser.ToBool(tx["dir"]))
						multi.AddDirectoryToDelete(tx["path"].ToString());
					else
						multi.AddFileToDelete(tx["path"].ToString());
				}
			}
			// The reader is closed before multi.Execute runs on the same connection.
			tx.Close();
			cmd.Dispose();
			multi.Execute(conn);
		}
	}
}
