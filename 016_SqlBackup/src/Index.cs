/*
 * Removes the database index from each qualifying column of every form table and marks the column
 * as not indexed in scolumns. Tables are read from stables in id order. The scolumns rows are
 * loaded once and narrowed to each table with a row filter on form. The work for each column goes
 * into one shared saver and runs through one shared command. If it fails, the operator decides at
 * the console whether the column should still be marked.
 */
using System;
using System.IO;
using System.Data;
using DravaTor;

namespace SqlBackup
{
    class Index
    {
        public static void Go(string[] args)
        {
            Console.WriteLine("NET Genium Remove Indexes Utility");
            Console.WriteLine("Copyright (C) Example Software 2003-2009. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Usage: SqlBackup.exe /index");

            // Root path
            string rootPath = Directory.GetCurrentDirectory() + "\\";
            // When run from a folder ending in backup, step up one level: cutting 7 characters
            // from C:\App\Backup\ leaves C:\App\, keeping the trailing backslash that the config
            // path below relies on.
            if (rootPath.ToLower().EndsWith("\\backup\\")) rootPath = rootPath.Substring(0, rootPath.Length - 7);

            // Connection string
            string connectionStringFile = rootPath + "Config\\ConnectionString.txt";
            // Without the connection string nothing can be done, so the utility reports it and
            // stops before opening anything.
            if (!File.Exists(connectionStringFile))
            {
                Program.Error("The system cannot find the file '" + connectionStringFile + "'.");
                return;
            }

            // User
            Console.WriteLine();
            DravaTor.C.User user = new DravaTor.C.User();
            user.Language = "en";

            // Connection
            DbConnection conn = new DbConnection(Files.Read(connectionStringFile));
            conn.Open();

            // Columns
            DbCommand comm = new DbCommand(conn);
            DataTable dtScolumns = Data.Get("SELECT id, form, name, dbname, type, indexcolumn FROM scolumns ORDER BY sortid", conn);
            MultipleDataSaver msd = new MultipleDataSaver();
            foreach (DataRow drStables in Data.Get("SELECT id, name, dbname FROM stables ORDER BY id", conn).Rows)
            {
                // Reusing the shared view's filter exposes only this table's columns, still in the
                // sortid order of the query.
                dtScolumns.DefaultView.RowFilter = "form = " + drStables["id"];
                foreach (DataRowView drvScolumns in dtScolumns.DefaultView)
                {
                    // Columns without a database name and blob columns are passed over.
                    if (drvScolumns["dbname"].ToString() != "" && NgType.IsBlob(drvScolumns["type"].ToString()) == false)
                    {
                        // An empty value or "True" means the column still counts as indexed; once
                        // it is saved as "False" below, later runs skip it.
                        if (drvScolumns["indexcolumn"].ToString() == "" || drvScolumns["indexcolumn"].ToString() == true.ToString())
                        {
                            // Cleared first so the saver holds only this column's work when it is
                            // executed.
                            msd.Clear();
                            DbColumn.DeleteIndex((int)drvScolumns["id"], drvScolumns["dbname"].ToString(), (int)drStables["id"], drStables["dbname"].ToString(), conn.Driver, msd);

                            bool update = false;
                            try { msd.Execute(comm); Console.WriteLine("DROP INDEX " + user.Translate(drStables["name"]) + "." + user.Translate(drvScolumns["name"]) + " OK"); update = true; }
                            catch (Exception ex)
                            {
                                Console.WriteLine("DROP INDEX " + user.Translate(drStables["name"]) + "." + user.Translate(drvScolumns["name"]) + " ERROR");
                                Console.WriteLine(ex.Message);
                                Console.WriteLine();
                                Console.Write("Update scolumns and save 'False' to the column 'indexcolumn' (Y/N)? ");
                                // Any answer not starting with n, including an empty line, counts
                                // as yes.
                                update = !Console.ReadLine().ToLower().StartsWith("n");
                                Console.WriteLine();
                            }

                            if (update == true)
                            {
                                DataSaver save = new DataSaver("scolumns", (int)drvScolumns["id"], comm);
                                save.Add("indexcolumn", false.ToString());
                                save.Execute();
                            }
                        }
                    }
                }
            }

            // Close
            comm.Dispose();
            conn.Close();
            conn.Dispose();

            // Finish
            Console.WriteLine();
            Console.WriteLine("OK");
            // Waits for Enter so the console output stays visible.
            Console.ReadLine();
        }
    }
}
