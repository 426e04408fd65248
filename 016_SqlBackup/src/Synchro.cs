/*
 * Reports records whose history holds conflicting values in certain read-only text columns, then
 * merges chosen history rows of one form back through DataSaverSynchro. The conflict scan writes a
 * log only when it finds something. The restore step asks for a form database name and history ids
 * and checks them. It then saves the merged ng_ columns and deletes the used history rows.
 * Problems become numbered error codes that are thrown after the connection is closed and printed
 * by the one catch at the end.
 */
using System;
using System.Data;
using DravaTor;

namespace SqlBackup
{
    /// <summary>
    /// Synchro
    /// </summary>
    public class Synchro
    {
        /// <summary>
        /// Go
        /// </summary>
        public static void Go(string[] args)
        {
            // Variables
            string id = "0";
            // -1 means no error; 0, 1 and 2 are turned into exceptions once the connection is
            // closed.
            int error = -1;

            // Information
            Console.WriteLine("NET Genium Synchronization Analyzing Utility");
            Console.WriteLine("Copyright (C) Example Software 2003-2009. All rights reserved.");
            Console.WriteLine();

            // Url
            Console.Write("Url: ");
            string url = Console.ReadLine();
            if (url == "") url = "http://localhost/NETGenium";

            // User
            DravaTor.C.User user = new DravaTor.C.User();

            // Database
            string rootPath = Config.RootPath;
            try
            {
                DbConnection conn = new DbConnection(Files.Read(rootPath + "Config\\ConnectionString.txt"));
                conn.Open();

                // Conflicts
                string txt = "";
                // Picks read-only TextBox columns with default_useever False and either
                // default_type 1 or a def matching #loginname#; each row gives the column dbname
                // and the table dbname.
                DataTable dt = Data.Get("SELECT scolumns.dbname, stables.dbname FROM scolumns INNER JOIN stables ON scolumns.form = stables.id WHERE scolumns.type = 'TextBox' AND scolumns.readonly = 'True' AND scolumns.default_useever = 'False' AND (scolumns.default_type = 1 OR scolumns.def LIKE '#loginname#')", conn);
                foreach (DataRow dr in dt.Rows)
                {
                    // The inner query keeps the distinct non-null values per changedid and the
                    // outer one counts them, so c > 1 means one record held two or more different
                    // values across its history rows.
                    DataTable conflict = Data.Get_Infinite("SELECT * FROM (SELECT changedid, COUNT(*) AS c FROM (SELECT changedid, " + dr[0] + " FROM " + dr[1] + "_history WHERE NOT " + dr[0] + " IS NULL GROUP BY changedid, " + dr[0] + ") DERIVEDTBL GROUP BY changedid) DERIVEDTBL WHERE (c > 1)", conn);
                    if (conflict.Rows.Count > 0)
                    {
                        txt += "Form dbname: " + dr[1] + "\r\n";
                        txt += "Record IDs: ";
                        for (int i = 0; i < conflict.Rows.Count; i++)
                        {
                            if (i != 0) txt += ", ";
                            txt += conflict.Rows[i][0].ToString();
                        }
                        txt += "\r\n";
                    }
                }
                // The log is written only when at least one conflict was found.
                if (txt != "") Files.Write("Possible inconsistency.log", txt);

                // Restore
                Console.Write("Type the name of the form: ");
                string name = Console.ReadLine();
                Console.Write("History IDs: ");
                string ids = Console.ReadLine();
                string[] idss = ids.Split(',');
                // id starts as 0, so the IN list is never empty; if the input parses to 12 and 15,
                // id becomes 0,12,15.
                for (int i = 0; i < idss.Length; i++) id += "," + Parser.ToInt32(idss[i]);
                // The name must match a dbname in stables before it is used to build the history
                // table name below.
                dt = Data.Get("SELECT * FROM stables WHERE dbname = '" + name.Replace("'", "''") + "'", conn);
                if (dt.Rows.Count > 0)
                {
                    dt = Data.Get("SELECT * FROM " + name + "_history WHERE id IN (" + id + ") ORDER BY id", conn);
                    if (dt.Rows.Count > 0)
                    {
                        // Check
                        foreach (DataRow dr in dt.Rows)
                        {
                            foreach (DataColumn dc in dt.Columns)
                            {
                                // Every selected row must belong to the same record as the first;
                                // on a mismatch error 2 is set and that row is not copied.
                                if ((int)dr["changedid"] != (int)dt.Rows[0]["changedid"]) { error = 2; break; }
                                // Rows are copied over the first one in id order, so later history
                                // rows overwrite earlier values.
                                dt.Rows[0][dc.ColumnName] = dr[dc.ColumnName];
                            }
                        }
                        // Update
                        if (error == -1)
                        {
                            DataSaverSynchro save = new DataSaverSynchro(name, 0, conn);
                            save.PForm = 0;
                            save.PID = 0;
                            // Only columns prefixed ng_ are passed, so id, changedid and userid of
                            // the history row are left out.
                            foreach (DataColumn dc in dt.Columns) if (dc.ColumnName.StartsWith("ng_")) save.Add(dc.ColumnName, dt.Rows[0][dc.ColumnName]);
                            save.Save(user, rootPath);
                            // The merged history rows are deleted only after the save has
                            // returned.
                            DbCommand comm = new DbCommand("DELETE FROM " + name + "_history WHERE id IN (" + id + ")", conn);
                            comm.ExecuteNonQuery();
                            comm.Dispose();
                            Console.WriteLine();
                            Console.WriteLine("Restore finished successfully.");
                        }
                    }
                    else
                    {
                        error = 1;
                    }
                }
                else
                {
                    error = 0;
                }

                // Close
                conn.Close();
                conn.Dispose();

                // Error
                switch (error)
                {
                    case 0: throw new Exception("Form '" + name + "' does not exist in the database or is not a valid NET Genium form.");
                    case 1: throw new Exception("The record(s) was not found in the history.");
                    case 2: throw new Exception("The records in the history do not share the same parent record in the form '" + name + "'.");
                }
            }
            catch (Exception ex)
            {
                // Error
                Console.WriteLine();
                // Any failure, whether one of the error codes above or a database error, ends here
                // with its message.
                Console.WriteLine("ERROR: " + ex.Message);
            }

            // Wait
            Console.ReadLine();
        }
    }
}
