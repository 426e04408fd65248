/*
 * Exports the database next to the application into a zip file. With /demo or -demo it makes a
 * native SQL Server backup; otherwise it writes an XML DataSet whose content depends on a numbered
 * profile. It reads the connection string and default language from the Config folder and refuses
 * to run while any synchronization row holds a user. It then writes a temporary db.bak or db.xml,
 * zips it and deletes it. The connection is closed after the check and reopened, or replaced by
 * one to master, for the export itself.
 */
using System;
using DravaTor;
using System.IO;
using System.Data;

namespace SqlBackup {
    class Export {
        public static void Go(String[] args) {
            Boolean complete = false;

            // The switch is matched case-insensitively anywhere in args; with it the profile
            // prompt is skipped and both attachments and templates are included.
            foreach (String s in args) {
                if (s.ToLower() == "/demo" || s.ToLower() == "-demo")
                    complete = true;
            }

            Console.WriteLine("NET Genium Database Export Utility");
            Console.WriteLine("Copyright (C) Example Tools s.r.o. 2003-2009. All rights reserved.");
            Console.WriteLine();
            Console.WriteLine("Usage: SqlBackup.exe /e[xport] [/demo]");

            String server = Directory.GetCurrentDirectory() + "\\";
            // When run from a Backup subfolder, the root is one level up: dropping the last seven
            // characters of C:\App\Backup\ leaves C:\App\ with its trailing separator, which every
            // later path depends on.
            if (server.ToLower().EndsWith("\\backup\\"))
                server = server.Substring(0, server.Length - 7);

            string connectionsrv = server + "Config\\ConnectionString.txt";

            if (!File.Exists(connectionsrv)) {
                Program.Error("The system cannot find the file '" + connectionsrv + "'.");
                return;
            }

            DbConnection cons = new DbConnection(Files.Read(connectionsrv));

            try {
                cons.Open();
            }
            catch {
                Program.Error("The system cannot open the database '" + cons.Database + "'.");
                return;
            }

            // Any non-null userid in ssynchronization means synchronization is running, and the
            // export is refused.
            DataTable dt = Data.Get("SELECT userid FROM ssynchronization WHERE userid IS NOT NULL GROUP BY userid", cons);

            cons.Close();

            if (dt.Rows.Count != 0) {
                Program.Error("The database cannot be exported. Synchronization is in progress.");
                return;
            }

            string languagefile = server + "Config\\DefaultLanguage.txt";

            if (!File.Exists(languagefile)) {
                Program.Error("The system cannot find the file '" + languagefile + "'.");
                return;
            }

            string backup = Files.Read(languagefile);

            Boolean attachments = false;
            Boolean template = false;

            if (complete) {
                attachments = template = true;
            }
            else {
                Console.WriteLine();
                Console.WriteLine("  1) Database");
                Console.WriteLine("  2) Database, attachments and templates");
                Console.WriteLine("  3) Database structure /merge");
                Console.WriteLine();
                Console.Write("Select profile: ");

                Int32 selection = 0;

                try { selection = Int32.Parse(Console.ReadLine()); }
                catch { }

                // Non-numeric input makes Parse throw, which leaves selection at 0, so it ends
                // here.
                if (selection < 1 || selection > 3) {
                    Program.Error("No action selected.");
                    return;
                }

                // Profile 3 leaves both flags false, so only standard tables keep their rows;
                // profile 1 also keeps rows of the other listed tables; profile 2 adds the Files
                // and Templates folders to the zip.
                switch (selection) {
                    case 2:
                        attachments = template = true;
                        break;
                    case 1:
                        attachments = true;
                        break;
                }
            }

            Console.WriteLine("Please wait...");

            string backfile = server + "db." + (complete ? "bak" : "xml");

            if (File.Exists(backfile))
                File.Delete(backfile);

            string dbname = cons.Database;
            string q = null;

            // For Firebird the database is a file path, so only the file name is kept;
            // C:\Data\ng.fdb becomes ng.
            if (cons.Driver == DbDriver.Firebird)
                dbname = Path.GetFileNameWithoutExtension(dbname);

            // A /demo zip is named after the default language text; otherwise the name is the
            // current date as yyyy-MM-dd, a space and the database name, in the current directory
            // rather than the root.
            string backfileZip = Directory.GetCurrentDirectory() + "\\" + (complete ? backup : DateTime.Now.ToString("yyyy-MM-dd") + " " + dbname) + ".zip";

            if (File.Exists(backfileZip))
                File.Delete(backfileZip);

            DataSet ds = new DataSet();

            if (complete) {
                if (cons.Driver != DbDriver.SqlServer) {
                    Program.Error("Installation template cannot be created from a non SQL Server database.");
                    return;
                }

                // The backup runs from master over Windows authentication; doubling ] and ' keeps
                // the name and path inside their quoting.
                cons = new DbConnection("server=" + cons.Server + ";Trusted_Connection=true;database=master");
                cons.Open();

                DbCommand cmd = new DbCommand("BACKUP DATABASE [" + dbname.Replace("]", "]]") + "] TO DISK = '" + backfile.Replace("'", "''") + "'", cons);

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            else {
                cons.Open();

                DbStructure db = new DbStructure(DbStructure.A(), cons);
                DataTable dt2 = cons.Tables(false);

                foreach (DataRow dr in dt2.Rows) {
                    dbname = dr[0].ToString();

                    Boolean standard = db.Contains(dbname);

                    // && binds tighter than ||, so a table qualifies if it is standard, is an ng_
                    // table not ending in _view, or starts with one of the listed system prefixes.
                    if (standard || dbname.StartsWith("ng_") && !dbname.EndsWith("_view") || dbname.StartsWith("sholiday") || dbname.StartsWith("sinvalidlogins") || dbname.StartsWith("slayout") || dbname.StartsWith("sstatistics") || dbname.StartsWith("ssynchro") || dbname.StartsWith("susergroups") || dbname.StartsWith("susers")) {
                        try {
                            // q is assigned inline so the catch can report the failing query;
                            // without attachments, non-standard tables get WHERE id = 0 and export
                            // their columns with only an id 0 row, if any.
                            DataTable dt4 = Data.Get_Infinite(q = "SELECT * FROM " + dbname + (standard || attachments ? "" : " WHERE id = 0") + " ORDER BY id", cons);
                            dt4.TableName = dbname;
                            ds.Tables.Add(dt4);
                        }
                        catch (Exception e) {
                            throw new Exception(q + ": " + e.Message);
                        }
                    }
                }

                // WriteSchema stores column types with the rows so the XML carries its structure.
                ds.WriteXml(backfile, XmlWriteMode.WriteSchema);
            }

            cons.Close();
            cons.Dispose();

            ZipArchive zip = new ZipArchive(backfileZip, server);
            zip.IncludeFile(backfile);

            if (template) {
                zip.IncludeDirectory(server + "Files");
                zip.ExcludeFile(server + "Files\\Thumbs.db");
                zip.IncludeDirectory(server + "Templates");
            }

            zip.Save();
            // Once the zip is saved, only it remains; the intermediate db.bak or db.xml is
            // deleted.
            File.Delete(backfile);

            Console.WriteLine();
            Console.WriteLine("Writing file '" + backfileZip + "'.");
        }
    }
}
