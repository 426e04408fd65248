/*
 * Adds three integer columns, pform, pid and userid2, to the history table of each entry listed in
 * the stables table of the configured database. It finds Config\ConnectionString.txt relative to
 * the current directory and opens one connection. It reuses one command for every ALTER TABLE
 * statement, then waits for Enter.
 */
using System;
using System.Data;
using System.IO;
using DravaTor;

namespace SqlBackup
{
    class History
    {
        public static void Go(string[] args)
        {
            Console.WriteLine("NET Genium Repair History Utility");
            Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Usage: SqlBackup.exe /history");

            string rootpath = Directory.GetCurrentDirectory() + "\\";
            // When run from a folder named backup, the root moves up one level. "C:\App\Backup\"
            // is 14 characters, and dropping the last 7 leaves "C:\App\" with its trailing
            // backslash, so the Config path below resolves beside the backup folder.
            if (rootpath.ToLower().EndsWith("\\backup\\"))
                rootpath = rootpath.Substring(0, rootpath.Length - 7);
            string connectionStringFile = rootpath + "Config\\ConnectionString.txt";
            if (!File.Exists(connectionStringFile))
            {
                Program.Error("The system cannot find the file '" + connectionStringFile + "'.");
                return;
            }

            Console.WriteLine();

            DravaTor.C.User user = new DravaTor.C.User();
            user.Language = "en";

            DbConnection dnconn = new DbConnection(Files.Read(connectionStringFile));
            dnconn.Open();
            DbCommand cmd = new DbCommand(dnconn);

            System.Data.DataTable stables = Data.Get("SELECT dbname FROM stables", dnconn);
            foreach (DataRow row in stables.Rows)
            {
                try
                {
                    // Each history table is named after the dbname value plus _history, and
                    // DbColumn.Definition supplies the column clause for the connection. An
                    // exception from any ALTER is swallowed and ends work on that table, so the
                    // columns after it in this sequence are not attempted for that table.
                    cmd.CommandText = "ALTER TABLE " + row[0] + "_history ADD " + DbColumn.Definition("pform", "int", null, dnconn);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE " + row[0] + "_history ADD " + DbColumn.Definition("pid", "int", null, dnconn);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE " + row[0] + "_history ADD " + DbColumn.Definition("userid2", "int", null, dnconn);
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                }
            }
            stables.Dispose();
            stables = null;

            cmd.Dispose();
            dnconn.Close();
            dnconn.Dispose();

            Console.WriteLine();
            Console.WriteLine("OK");
            Console.ReadLine();
        }
    }
}
