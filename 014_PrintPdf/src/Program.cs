/*
 * Takes a button id and a record id from the command line, looks up that button's form table and
 * print template, and, when the template is a PDF found under the templates folder and the record
 * exists, copies the template to a local output file and runs the print function on it. Steps run
 * strictly in order: check the config file, open the connection, load settings and user, set the
 * culture, look up, print, close the connection, then open a viewer. Any exception during lookup
 * or printing is written out line by line and clears the output name, so no viewer opens.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using DravaTor;
using DravaTor.C;

namespace PrintPdf
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("NET Genium PDF Utility");
            Console.WriteLine("Copyright (C) Example Software s.r.o. 2003-2009. All rights reserved.");
            Console.WriteLine();

            // Anything other than exactly two arguments prints usage and exits before any file or
            // database access.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: PrintPdf.exe <ButtonID> <RecordID>");
                return;
            }

            string SqlCommand;
            // Stays null unless a matching record was found and printed; the viewer step at the
            // end depends on this.
            string OutputFileName = null;
            DravaTor.DbRow Row;

            // Open connection
            string connectionStringFileName = Config.RootPath + "Config\\ConnectionString.txt";
            if (!File.Exists(connectionStringFileName))
            {
                Console.WriteLine("The system cannot find the file '" + connectionStringFileName + "'!");
                return;
            }

            DravaTor.DbConnection Connection = new DravaTor.DbConnection(Files.Read(connectionStringFileName));
            
            try
            {
                // Any open failure gets the same generic message, and the exception detail is
                // dropped.
                Connection.Open();
            }
            catch (Exception)
            {
                Console.WriteLine("The system cannot open the NET Genium database!");
                return;
            }

            Console.WriteLine("Please wait...");

            // Init settings
            Settings Settings = Settings.Get(Connection);

            // Init user
            User User = new User(0, Settings, true, Connection);

            // Set culture
            System.Threading.Thread.CurrentThread.CurrentCulture = Parser.DateCulture;

            try
            {
                // Get button
                SqlCommand = "SELECT scolumns.form, stables.dbname, scolumns.printtemplate FROM scolumns INNER JOIN stables ON stables.id = scolumns.form WHERE scolumns.id = " + Parser.ToInt32(args[0]);
                Row = new DravaTor.DbRow(SqlCommand, Connection);

                // Only the first row is read; an unknown button id ends quietly with no output.
                if (Row.Read())
                {
                    // Check pdf file
                    string TemplateFile;
                    string FullTemplateFile;

                    // The extension is lowercased, so ".PDF" also matches; templates of any other
                    // type are skipped without a message.
                    if (Path.GetExtension(TemplateFile = Row["printtemplate"].ToString()).ToLower() == ".pdf")
                    {
                        if (File.Exists(FullTemplateFile = Settings.RootPath + "Templates\\" + TemplateFile))
                        {
                            // Get record
                            System.Data.DataTable Table = DravaTor.Data.Get("SELECT * FROM " + Row["dbname"] + " WHERE id = " + Parser.ToInt32(args[1]), Connection);

                            if (Table.Rows.Count > 0)
                            {
                                OutputFileName = "PrintPdf.pdf";
                                // Overwrites any existing PrintPdf.pdf in the current working
                                // directory.
                                File.Copy(FullTemplateFile, OutputFileName, true);

                                // Print document
                                Connection.PrintingProcess = new DravaTor.PrintingProcess(OutputFileName, OutputFileName, TemplateFile, null, (int)Row["form"], 0);
                                // The print call below receives only the connection, so the
                                // printing process, user and record are attached to it first.
                                Connection.Register(null, null, null, null, User);
                                Connection.Register(Table.Rows[0]);
                                DravaTor.ExternalFunctions.ngef("NETGenium.Print", new string[] { }, false, null, Connection);
                            }
                            Table.Dispose();
                            Table = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A message may hold several "<br>"-separated parts; each separator is replaced by
                // one character and split on, so every part prints on its own line.
                string[] Messages = ex.Message.Replace("<br>", Convert.ToChar(8).ToString()).Split(Convert.ToChar(8));

                foreach (string Message in Messages)
                {
                    Console.WriteLine(Message);
                }

                // Prevents a partially written PDF from being opened in the viewer.
                OutputFileName = null;
            }

            // The connection is released before the viewer wait, so it is not held open while the
            // document is viewed.
            Connection.Close();
            Connection.Dispose();

            if (OutputFileName != null)
            {
                // When a new viewer process is started for the PDF, the program blocks until it exits.
                Process Viewer = Process.Start(new ProcessStartInfo(OutputFileName));
                // Process.Start can return null when no new process is started, in which case
                // there is nothing to wait for.
                if (Viewer != null)
                {
                    Viewer.WaitForExit();
                }
            }
        }
    }
}
