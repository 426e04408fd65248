/*
 * Runs each non-empty line of the file given after /run as a separate SQL statement on the
 * configured database, logging the statement and its outcome to Run.log. A failing statement is
 * logged and the remaining lines still run. LogField writes one field of a record to
 * SysReplace.log.
 */
using System;
using DravaTor;
using System.Text;
using System.IO;
using System.Data;

namespace SqlBackup {
    class Run {
        public static void Go(String[] args) {
            // args[0] is the switch itself, so the file is the second argument; with fewer than
            // two args runfile stays null.
            string runfile = args.Length < 2 ? null : args[1];

            Console.WriteLine("NET Genium Run Utility");
            Console.WriteLine("Copyright (C) Example Tools s.r.o. 2003-2009. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Usage: SqlBackup.exe /run file");

            if (runfile == null) {
                Program.Error("Please select the 'file' argument.");
                return;
            }

            string server = Directory.GetCurrentDirectory() + "\\";

            if (server.ToLower().EndsWith("\\backup\\"))
                server = server.Substring(0, server.Length - 7);

            string connectionsrv = server + "Config\\ConnectionString.txt";

            if (!File.Exists(connectionsrv)) {
                Program.Error("The system cannot find the file '" + connectionsrv + "'.");
                return;
            }

            DbConnection cons = new DbConnection(Files.Read(connectionsrv));
            cons.Open();

            Console.WriteLine("Please wait...");

            DbCommand cmd = new DbCommand(cons);

            // Each line is executed on its own, so one statement must fit on one line.
            foreach (String s in Files.ReadLines(runfile)) {
                if (s.Length == 0)
                    continue;

                Files.WriteLine("Run.log", s);

                try {
                    cmd.CommandText = s;
                    Int32 rows = cmd.ExecuteNonQuery();

                    // The three line breaks separate entries in the log.
                    Files.WriteLine("Run.log", "OK - " + rows + " rows affected\r\n\r\n\r\n");
                }
                catch (Exception e) {
                    Files.WriteLine("Run.log", "ERROR - " + e.Message + "\r\n\r\n\r\n");
                }
            }

            cmd.Dispose();
            cons.Close();
            cons.Dispose();

            Console.WriteLine();
            Console.WriteLine("OK");

            Files.WriteLine("Run.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " OK");
        }

        /// <summary>
        /// separator is passed by ref so the caller's flag carries over between calls: the first
        /// entry has no leading blank lines and every later one is preceded by three line breaks.
        /// </summary>
        static void LogField(String dbname, String column, DataRow row, ref Boolean separator) {
            StringBuilder sb = new StringBuilder();

            if (separator) {
                for (Int32 i = 0; i < 3; i++)
                    sb.Append("\r\n");
            }

            separator = true;

            sb.Append("TABLE " + dbname + " RECORD ID " + row["id"] + "\r\n");
            sb.Append("* " + column + ": " + row[column]);

            Files.WriteLine("SysReplace.log", sb.ToString());
        }
    }
}
