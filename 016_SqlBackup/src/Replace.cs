/*
 * Replaces the value of every text cell whose whole value equals a given old value, across each
 * form table and its _history table. Form tables come from stables and their columns from
 * scolumns, narrowed per table with a row filter. Only columns whose mapped type is String are
 * read. Each row is written back through one shared command, and only when at least one of its
 * cells matched.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using DravaTor;

namespace SqlBackup
{
    class Replace
    {
        /// <summary>
        /// Go
        /// </summary>
        public static void Go(string[] args)
        {
            // Variables
            string oldValue = null;
            string newValue = null;
            // args[0] is skipped; args[1] becomes the old value and args[2] the new one, and any
            // further arguments are ignored.
            for (int i = 1; i < args.Length; i++)
            {
                switch (i)
                {
                    case 1: oldValue = args[i]; break;
                    case 2: newValue = args[i]; break;
                }
            }

            // Information
            Console.WriteLine("NET Genium Replace Utility");
            Console.WriteLine("Copyright (C) Example Software 2003-2009. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Usage: SqlBackup.exe /replace oldvalue newvalue");
            // With fewer than two values after the switch, nothing is touched.
            if (oldValue == null || newValue == null) { Program.Error("Please select the 'oldvalue' and 'newvalue' argument."); return; }

            // Root path
            string rootPath = Directory.GetCurrentDirectory() + "\\";
            // A working folder ending in backup is replaced by its parent, so D:\Site\Backup\
            // becomes D:\Site\.
            if (rootPath.ToLower().EndsWith("\\backup\\")) rootPath = rootPath.Substring(0, rootPath.Length - 7);

            // Connection string
            string connectionStringFile = rootPath + "Config\\ConnectionString.txt";
            if (!File.Exists(connectionStringFile))
            {
                Program.Error("The system cannot find the file '" + connectionStringFile + "'.");
                return;
            }

            // Connection
            DbConnection conn = new DbConnection(Files.Read(connectionStringFile));
            conn.Open();
            Console.WriteLine("Please wait...");

            // Tables
            DataTable dtStables = Data.Get("SELECT id, dbname FROM stables", conn);

            // Columns
            DataTable dtScolumns = Data.Get("SELECT id, form, dbname, type, validation FROM scolumns", conn);

            // Replace
            DbCommand comm = new DbCommand(conn);
            foreach (DataRow drStables in dtStables.Rows)
            {
                StringBuilder sb = new StringBuilder();
                dtScolumns.DefaultView.RowFilter = "form = " + drStables["id"];
                for (int i = 0; i < dtScolumns.DefaultView.Count; i++)
                {
                    DataRowView drv = dtScolumns.DefaultView[i];
                    // Only columns with a database name whose mapped type is String join the
                    // comma-separated list, for example "title, note".
                    if (drv["dbname"].ToString() != "" && DravaTor.DbType.GetType(drv["type"].ToString(), drv["validation"].ToString()) == "String")
                    {
                        if (sb.Length != 0) sb.Append(", ");
                        sb.Append(drv["dbname"]);
                    }
                }

                DataTable dt;
                // The main table is read only when it has text columns, since an empty list would
                // leave "SELECT id,  FROM" with no column.
                if (sb.Length != 0)
                {
                    dt = Data.Get_Infinite("SELECT id, " + sb.ToString() + " FROM " + drStables["dbname"], conn);
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataSaver save = new DataSaver(drStables["dbname"].ToString(), (int)dr["id"], comm);
                        // Index 0 is id, so comparison starts at 1; the whole cell text must
                        // match, so with old value "A" a cell "A" is replaced but "AB" is not.
                        for (int i = 1; i < dt.Columns.Count; i++) if (dr[i].ToString() == oldValue) save.Add(dt.Columns[i].ColumnName, newValue);
                        // Rows with no matching cell cause no update.
                        if (!save.Empty) save.Execute();
                    }
                }

                // The history table is always read, with userid added in front of the text
                // columns, so a userid equal to the old value is replaced there too; with no text
                // columns only userid is checked.
                dt = Data.Get_Infinite("SELECT id, userid" + (sb.Length == 0 ? "" : ", " + sb.ToString()) + " FROM " + drStables["dbname"] + "_history", conn);
                foreach (DataRow dr in dt.Rows)
                {
                    DataSaver save = new DataSaver(drStables["dbname"] + "_history", (int)dr["id"], comm);
                    for (int i = 1; i < dt.Columns.Count; i++) if (dr[i].ToString() == oldValue) save.Add(dt.Columns[i].ColumnName, newValue);
                    if (!save.Empty) save.Execute();
                }
            }

            // Close
            comm.Dispose();
            conn.Close();
            conn.Dispose();

            // Finish
            Console.WriteLine();
            Console.WriteLine("OK");
            Console.ReadLine();
        }
    }
}
