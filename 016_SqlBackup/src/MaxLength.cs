/*
 * Reconciles the maximum length recorded for each string column in scolumns with the real database
 * column and its longest stored value. For each table in stables, one preloaded scolumns table is
 * filtered on form. Each named, non-blob string column is resized when its recorded length differs
 * from the database length or is shorter than its data. When the automatic resize throws, the
 * column is shown on the console and the user types a length, a type conversion or an empty line
 * to skip. The program waits for Enter at the end.
 */
using System;
using DravaTor;
using System.Text;
using System.IO;
using System.Data;

namespace SqlBackup {
    class MaxLength {
        public static void Go(String[] args) {
            // trans is filled by MaxDataLength through ref and printed next to the data length; it
            // is later reused for each line typed at the DbLength prompt.
            String trans = null;

            Console.WriteLine("NET Genium Repair MaxLength Utility");
            Console.WriteLine("Copyright (C) Example Tools s.r.o. 2003-2009. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Usage: SqlBackup.exe /maxlength");

            String server = Directory.GetCurrentDirectory() + "\\";

            if (server.ToLower().EndsWith("\\backup\\"))
                server = server.Substring(0, server.Length - 7);

            string connectionsrv = server + "Config\\ConnectionString.txt";

            if (!File.Exists(connectionsrv)) {
                Program.Error("The system cannot find the file '" + connectionsrv + "'.");
                return;
            }

            // Translate on this user, whose Language is en, produces the table and column names
            // printed below.
            DravaTor.C.User user = new DravaTor.C.User();
            user.Language = "en";

            DbConnection cons = new DbConnection(Files.Read(connectionsrv));
            cons.Open();

            DbCommand cmd = new DbCommand(cons);
            // All column definitions are read once and narrowed per table through the DefaultView
            // row filter instead of a query per table.
            DataTable dtS = Data.Get("SELECT id, form, name, dbname, type, validation, indexcolumn, indexcolumns, maxlength, val, def FROM scolumns", cons);

            foreach (DataRow dr in Data.Get("SELECT id, name, dbname FROM stables ORDER BY id", cons).Rows) {
                dtS.DefaultView.RowFilter = "form = " + dr["id"];

                foreach (DataRowView drS in dtS.DefaultView) {
                    // Columns without a dbname, non-String columns and blobs are skipped.
                    if (drS["dbname"].ToString() != "" && DravaTor.DbType.GetType(drS["type"].ToString(), drS["validation"].ToString()) == "String" && !NgType.IsBlob(drS["type"].ToString())) {
                        Int32 maxlength = Parser.ToInt32(drS["maxlength"]);
                        // original is the length the database column has now; length keeps a copy
                        // because Resize changes original through ref.
                        Int32 original = DbColumn.Length(drS["dbname"].ToString(), dr["dbname"].ToString(), DravaTor.DbType.Get(drS["type"].ToString(), drS["validation"].ToString(), maxlength, cons.Driver), cons);
                        Int32 length = original;
                        Int32 datalength = DbColumn.MaxDataLength(drS["dbname"].ToString(), dr["dbname"].ToString(), ref trans, cons);

                        // A column needs work when its recorded length differs from the database
                        // or is shorter than the longest value, e.g. recorded 50, database 50,
                        // data 80.
                        if (maxlength != original || maxlength < datalength) {
                            // With no recorded length, the smallest step that fits the data is
                            // chosen: 10 (CheckBox only), 50, 100, 150, 200 or 250; datalength 120
                            // gives 150, and 300 gives 250.
                            if (maxlength == 0) {
                                if (drS["type"].ToString() == "CheckBox" && datalength <= 10)
                                    maxlength = 10;
                                else if (datalength <= 50)
                                    maxlength = 50;
                                else if (datalength <= 100)
                                    maxlength = 100;
                                else if (datalength <= 150)
                                    maxlength = 150;
                                else if (datalength <= 200)
                                    maxlength = 200;
                                else
                                    maxlength = 250;
                            }

                            // failed stays true when the automatic resize throws. That sends the
                            // column to the interactive prompt.
                            Boolean failed = true;

                            try {
                                // Resize queues its statements in the saver, and Execute runs them
                                // on the shared command; a throw from either leaves failed set.
                                MultipleDataSaver dsg = new MultipleDataSaver();
                                DbColumn.Resize(Parser.ToInt32(drS["id"]), drS["dbname"].ToString(), Parser.ToInt32(dr["id"]), dr["dbname"].ToString(), drS["type"].ToString(), drS["validation"].ToString(), Parser.ToBool(drS["indexcolumn"]), drS["indexcolumns"].ToString(), ref original, maxlength, "MaxDataLength error!", cons, dsg);
                                dsg.Execute(cmd);

                                Console.WriteLine(user.Translate(dr["name"]) + "." + user.Translate(drS["name"]) + " OK (" + maxlength + ")");

                                // success
                                failed = false;
                            }
                            catch {
                                // failed
                                failed = true;
                            }

                            // last chance, show message and ask user
                            if (failed) {
                                Console.WriteLine();
                                Console.WriteLine(user.Translate(dr["name"]) + "." + user.Translate(drS["name"]) + " (" + dr["dbname"] + "." + drS["dbname"] + ")");

                                // The extra detail differs by type: validation for TextBox, value
                                // list for choice fields, default for CheckBox.
                                switch (drS["type"].ToString()) {
                                    case "TextBox":
                                        Console.WriteLine(drS["type"] + " (" + drS["validation"] + ")");
                                        break;
                                    case "ComboBox":
                                    case "ListBox":
                                    case "Radio":
                                        Console.WriteLine(drS["type"] + " (" + drS["val"] + ")");
                                        break;
                                    case "CheckBox":
                                        Console.WriteLine(drS["type"] + " (" + drS["def"] + ")");
                                        break;
                                }

                                // Printed as target length, current database length in
                                // parentheses, then the longest data and the trans text.
                                Console.WriteLine("MaxLength: " + maxlength + " (" + length + ") " + datalength + " chars" + (datalength == 0 ? "" : " (" + trans + ")"));

                                while (true) {
                                    Console.Write("DbLength: ");
                                    trans = Console.ReadLine();
                                    // An empty line leaves the column as it is and moves on.
                                    if (trans == "")
                                        break;

                                    if (drS["type"].ToString() == "TextBox") {
                                        // Typing Integer for a String TextBox, or String for an
                                        // Integer one, converts the column type instead of
                                        // resizing; on error the prompt repeats.
                                        if ((drS["validation"].ToString() == "String" && trans == "Integer") || (drS["validation"].ToString() == "Integer" && trans == "String")) {
                                            try {
                                                DbColumn.Convert(Parser.ToInt32(drS["id"]), drS["dbname"].ToString(), Parser.ToInt32(dr["id"]), dr["dbname"].ToString(), drS["type"].ToString(), drS["validation"].ToString(), Parser.ToBool(drS["indexcolumn"]), drS["indexcolumns"].ToString(), maxlength, trans, "MaxDataLength error!", cons);
                                                break;
                                            }
                                            catch (Exception e) {
                                                Program.Error(e.Message);
                                                continue;
                                            }
                                        }
                                    }

                                    // original is reset before each attempt because an earlier
                                    // Resize may have changed it through ref.
                                    original = length;
                                    Int32 length2 = Parser.ToInt32(trans);

                                    // A length below the longest value is ignored and the prompt
                                    // repeats, as it does after a failed resize.
                                    if (length2 >= datalength) {
                                        try {
                                            MultipleDataSaver dsg = new MultipleDataSaver();
                                            DbColumn.Resize(Parser.ToInt32(drS["id"]), drS["dbname"].ToString(), Parser.ToInt32(dr["id"]), dr["dbname"].ToString(), drS["type"].ToString(), drS["validation"].ToString(), Parser.ToBool(drS["indexcolumn"]), drS["indexcolumns"].ToString(), ref original, length2, "MaxDataLength error!", cons, dsg);
                                            dsg.Execute(cmd);
                                            break;
                                        }
                                        catch (Exception e) {
                                            Program.Error(e.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            cmd.Dispose();
            cons.Close();
            cons.Dispose();

            Console.WriteLine();
            Console.WriteLine("OK");
            // Waits for Enter so the result stays visible.
            Console.ReadLine();
        }
    }
}
