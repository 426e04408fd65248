/*
 * Restores rows from an XML backup chosen by the user into the configured database. It finds the
 * connection string the same way History does and lists the *.xml files in the current directory
 * as a numbered menu. It reads the chosen file with its embedded schema into a DataSet and passes
 * each table to Restore, which inserts the rows one by one through DataSaver. Progress and
 * failures go through a Logger writing SqlBackup.log, and the logger's Error flag decides whether
 * the run ends with a warning and a pause.
 */
using System;
using System.IO;
using System.Data;
using DravaTor;

namespace SqlBackup
{
    class ImportTable
    {
        public static void Go(string[] args)
        {
            DataSet ds = new DataSet();

            string rootpath;
            string connectionStringFile;
            DbConnection dnconn;
            string dbname = null;

            string fileName = null;
            Logger logger;
            DbCommand cmd;

            Console.WriteLine("NET Genium Table Import Utility");
            Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Usage: SqlBackup.exe /importtable");

            rootpath = Directory.GetCurrentDirectory() + "\\";
            if (rootpath.ToLower().EndsWith("\\backup\\"))
                rootpath = rootpath.Substring(0, rootpath.Length - 7);
            connectionStringFile = rootpath + "Config\\ConnectionString.txt";
            if (!File.Exists(connectionStringFile))
            {
                Program.Error("The system cannot find the file '" + connectionStringFile + "'.");
                return;
            }
            dnconn = new DbConnection(Files.Read(connectionStringFile));
            if (dnconn.Driver == DbDriver.Firebird)
                dbname = Path.GetFileNameWithoutExtension(dnconn.Database);
            else
                dbname = dnconn.Database;

            string[] paths = Directory.GetFiles(Directory.GetCurrentDirectory(), "*.xml");
            if (paths.Length == 0)
            {
                Program.Error("No backup files in the current directory.");
                return;
            }

            System.Collections.ArrayList files = new System.Collections.ArrayList();

            for (int i = 0; i < paths.Length; i++)
                files.Add(paths[i]);
            // The default comparer orders the full paths, which all share the same directory, so
            // the menu is in file-name order and its numbers index this sorted list.
            files.Sort();

            Console.WriteLine();
            for (int i = 0; i < files.Count; i++)
                Console.WriteLine("  " + (i + 1) + ") " + Path.GetFileName(files[i].ToString()));

            Console.WriteLine();
            Console.Write("Select table to restore: ");
            // n stays 0 when the input is not a number, and the range check below rejects it the
            // same way as an out-of-range choice.
            int n = 0;
            try
            {
                n = int.Parse(Console.ReadLine());
            }
            catch
            {
            }
            if (n < 1 || n > files.Count)
            {
                Program.Error("No file selected.");
                return;
            }

            fileName = files[n - 1].ToString();
            if (!File.Exists(fileName))
            {
                Program.Error("The system cannot find the file '" + Path.GetFileName(fileName) + "'.");
                return;
            }

            logger = new Logger("SqlBackup.log");

            Console.WriteLine("Please wait...");

            dnconn.Open();
            cmd = new DbCommand(dnconn);

            try
            {
                logger.WriteLine();
                logger.WriteLine("READ XML");
                // ReadSchema builds each table and its columns from the schema stored in the file
                // before loading the rows, so table names and column types come from the backup.
                ds.ReadXml(fileName, XmlReadMode.ReadSchema);
                logger.WriteLine("READ XML OK");

                // Each table is restored into the database table of the same name. The catch below
                // only sees errors outside the per-row inserts, such as an unreadable file or a
                // failing SetIdentity call.
                foreach (DataTable dt in ds.Tables)
                    Restore(dt, dt.TableName, "RESTORE TABLE " + dt.TableName, cmd, logger);
                logger.WriteLine("OK");
            }
            catch (Exception ex)
            {
                logger.WriteLine(ex.Message + " (" + cmd.CommandText + ").");
                logger.WriteLine("ERROR");
            }
            cmd.Dispose();
            dnconn.Close();
            dnconn.Dispose();

            // Error is set by any logged line ending in ERROR, including per-row failures. Without
            // one, the tool returns at once with no pause.
            if (logger.Error)
            {
                Console.WriteLine();
                Console.WriteLine("Process finished successfully with errors.");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Inserts every row of data into table dbname, with the inserts bracketed by
        /// SetIdentity(dbname, true) and SetIdentity(dbname, false). info is also stored in
        /// CommandText, which the caller's catch prints next to the exception message.
        /// </summary>
        private static void Restore(System.Data.DataTable data, string dbname, string info, DbCommand cmd, Logger logger)
        {
            if (info != null)
                logger.WriteLine(cmd.CommandText = info);
            cmd.SetIdentity(dbname, true);
            foreach (System.Data.DataRow row in data.Rows)
            {
                try
                {
                    // Each row must carry an id column holding an Int32. The unboxing cast throws
                    // for any other type, and that row is logged as failed. The id and the row's
                    // values go to DataSaver, and Execute writes them.
                    DataSaver ds = new DataSaver(dbname, (int)row["id"], true, cmd);
                    ds.Add(row);
                    ds.Execute();
                }
                catch (Exception ex)
                {
                    // A failed row logs a line ending in ERROR, which sets the logger's Error
                    // flag, then every column value. The loop then continues with the next row.
                    logger.WriteLine();
                    logger.WriteLine(info + " RECORD ID " + row["id"] + " ERROR");
                    logger.WriteLine(ex.Message);
                    foreach (System.Data.DataColumn col in data.Columns)
                        logger.WriteLine("  " + col.ColumnName + ": " + row[col]);
                    logger.WriteLine();
                }
            }
            cmd.SetIdentity(dbname, false);
            logger.WriteLine("  OK");
        }
    }
}
