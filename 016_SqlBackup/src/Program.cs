/*
 * Backs up and restores SQL Server and Firebird databases from the console, and dispatches other
 * maintenance switches to their tools. Command-line options are scanned first: a tool switch hands
 * over the arguments and returns, -S picks the server, and a bare argument names a database to
 * back up. Otherwise the user picks B (one database), BALL (all user databases), R (one .bak or
 * .fbk file) or RALL (every .bak file), with ba and ra as short forms. All of this runs through
 * one connection to master on the given or probed server. Backups land in the current directory as
 * yyyy-MM-dd-<name> files, a prefix that RALL strips to recover the database names.
 */
global using DravaTor.C;
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using Microsoft.Win32;

namespace SqlBackup
{
    class Program
    {
        static void Main(string[] args)
        {
            string sqlServer = null;
            string mode = null;
            string database = null;
            // close controls the final pause for Enter. It starts true and is cleared when the
            // database was given on the command line, so such backups, and their errors, end
            // without waiting.
            bool help = false, close = true;

            foreach (string arg in args)
            {
                if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    string option = arg.Substring(1);
                    // Any option starting with s sets sqlServer to the rest of the option, so
                    // -S.\SQLEXPRESS yields .\SQLEXPRESS. Switches such as /synchro also match
                    // here, but their case returns before sqlServer is used.
                    if (option.ToLower().StartsWith("s"))
                        sqlServer = option.Substring(1);
                    // Only the whole lowercased option is matched. A tool switch hands the full
                    // argument array to that tool's Go and ends Main at once, so nothing after it
                    // is parsed and the banner below is not printed. Unknown options fall through
                    // and are ignored.
                    switch (option.ToLower())
                    {
                        case "?":
                            help = true;
                            break;
                        case "e":
                        case "export":
                            Export.Go(args);
                            return;
                        case "exporttable":
                            ExportTable.Go(args);
                            return;
                        case "history":
                            History.Go(args);
                            return;
                        case "i":
                        case "import":
                            Import.Go(args);
                            return;
                        case "importtable":
                            ImportTable.Go(args);
                            return;
                        case "index":
                            Index.Go(args);
                            return;
                        case "maxlength":
                            MaxLength.Go(args);
                            return;
                        case "primarykey":
                            PrimaryKey.Go(args);
                            return;
                        case "remove":
                            Remove.Go(args);
                            return;
                        case "removeunsafetags":
                            RemoveUnsafeTags.Go(args);
                            return;
                        case "replace":
                            Replace.Go(args);
                            return;
                        case "run":
                            Run.Go(args);
                            return;
                        case "statistics":
                            Statistics.Go(args);
                            return;
                        case "synchro":
                            Synchro.Go(args);
                            return;
                        case "sysreplace":
                            SysReplace.Go(args);
                            return;
			case "unusedfiles":
			    UnusedFiles.Go();
			    return;
                    }
                }
                else
                {
                    // An argument without a leading / or - is taken as the database to back up and
                    // selects backup mode; if several are given, the last one wins.
                    database = arg;
                    mode = "b";
                }
            }

            Console.WriteLine("SQL Server Backup/Restore Utility");
            Console.WriteLine("Copyright (C) Example Software Ltd. 2003-2009. All rights reserved.");

            if (help)
            {
                Console.WriteLine();
                Console.WriteLine("Usage: SqlBackup.exe [-Sserver] [database]");
                return;
            }

            // Without a database argument the mode is asked for. Answers other than b, ba, ball,
            // r, ra or rall match no branch below, so the program just closes the connection and
            // exits.
            if (database == null)
            {
                Console.WriteLine();
                Console.Write("Backup or restore (B/R/BALL/RALL)? ");
                mode = Console.ReadLine().ToLower();
            }

            ArrayList values = new ArrayList();

            // An -S option skips the probe. Otherwise SqlServer returns the first local instance
            // that accepts a connection.
            if (sqlServer == null)
                sqlServer = Program.SqlServer();

            // All work runs on one connection to master using Windows authentication. master stays
            // the current database while other databases are backed up or restored.
            SqlConnection conn = new SqlConnection("server=" + sqlServer + ";Trusted_Connection=true;database=master");
            try
            {
                conn.Open();
            }
            catch
            {
                Error("Could not open a connection to SQL Server '" + sqlServer + "'.");
                return;
            }

            // One command object is reused: it first runs sp_databases, then its CommandText is
            // replaced for each BACKUP, RESTORE and KILL. The timeout of 3600 seconds allows each
            // statement up to an hour.
            SqlCommand cmd = new SqlCommand("sp_databases", conn);
            cmd.CommandTimeout = 3600;
            try
            {
                if (mode == "b")
                {
                    if (database == null)
                    {
                        Console.WriteLine("Please wait...");
                        Console.WriteLine();

                        SqlDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                            values.Add(reader[0]);
                        reader.Close();
                        values.Sort();

                        Console.WriteLine(sqlServer + ":");
                        Console.WriteLine();
                        for (int i = 0; i < values.Count; i++)
                            Console.WriteLine("  " + (i < 9 ? " " : "") + (i + 1) + ") " + values[i]);

                        // Firebird .fdb files in C:\Firebird and D:\Firebird are offered too.
                        // GetFiles throws when a folder is missing, and the empty catch then
                        // leaves that array null, which the checks below skip.
                        string[] firebirdC = null;
                        string[] firebirdD = null;

                        try
                        {
                            firebirdC = Directory.GetFiles(@"C:\Firebird", "*.fdb");
                        }
                        catch
                        {
                        }
                        try
                        {
                            firebirdD = Directory.GetFiles(@"D:\Firebird", "*.fdb");
                        }
                        catch
                        {
                        }

                        if ((firebirdC != null && firebirdC.Length > 0) || (firebirdD != null && firebirdD.Length > 0))
                        {
                            Console.WriteLine();
                            Console.WriteLine("Firebird:");
                            Console.WriteLine();
                            if (firebirdC != null)
                                foreach (string v in firebirdC)
                                {
                                    // Firebird entries continue the numbering after the sorted SQL
                                    // Server names and are appended to values. With three
                                    // databases listed, the first file is numbered 4 and maps to
                                    // values[3].
                                    Console.WriteLine("  " + (values.Count < 9 ? " " : "") + (values.Count + 1) + ") " + v);
                                    values.Add(v);
                                }
                            if (firebirdD != null)
                                foreach (string v in firebirdD)
                                {
                                    Console.WriteLine("  " + (values.Count < 9 ? " " : "") + (values.Count + 1) + ") " + v);
                                    values.Add(v);
                                }
                        }


                        Console.WriteLine();
                        Console.Write("Select database to backup: ");
                        // ToInt32 turns invalid input into 0, which the range check rejects; the
                        // exception is reported by the catch at the end of Main.
                        int n = Program.ToInt32(Console.ReadLine());
                        if (n <= 0 || n > values.Count)
                            throw new Exception("No database selected.");
                        database = values[n - 1].ToString();
                    }
                    else
                        close = false;

                    Console.WriteLine("Please wait...");

                    // A selection ending in .FDB, in any case, is treated as a Firebird file path
                    // and is backed up with gbak to yyyy-MM-dd-<name>.FBK in the current
                    // directory. Anything else is treated as a SQL Server database name.
                    if (database.ToUpper().EndsWith(".FDB"))
                    {
                        string f = Directory.GetCurrentDirectory() + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-" + Path.GetFileNameWithoutExtension(database) + ".FBK";
                        // An existing file with today's name is deleted first, so a second backup
                        // on the same day replaces the first.
                        if (File.Exists(f))
                            File.Delete(f);

                        string gbak = getgbak();
                        if (gbak == null)
                            throw new Exception(@"Firebird_x_y\bin\gbak.exe NOT FOUND");

                        // Double quotes are stripped from both paths before each is wrapped in
                        // quotes, which keeps each path a single gbak argument. The window is
                        // hidden, and WaitForExit holds back the success message until gbak ends.
                        ProcessStartInfo sai = new ProcessStartInfo(gbak, "-user SYSDBA -password masterkey \"" + database.Replace("\"", "") + "\" \"" + f.Replace("\"", "") + "\"");
                        sai.WindowStyle = ProcessWindowStyle.Hidden;
                        Process.Start(sai).WaitForExit();
                    }
                    else
                    {
                        string f = Directory.GetCurrentDirectory() + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-" + database + ".bak";
                        if (File.Exists(f))
                            File.Delete(f);
                        // BACKUP DATABASE is carried out by the server, so the path to
                        // yyyy-MM-dd-<database>.bak is opened on the server's machine. QuoteName
                        // and QuoteLiteral keep brackets and apostrophes in the name and path from
                        // breaking the statement.
                        cmd.CommandText = "BACKUP DATABASE " + QuoteName(database) + " TO DISK = '" + QuoteLiteral(f) + "'";
                        cmd.ExecuteNonQuery();
                    }

                    Console.WriteLine();
                    Console.WriteLine("Backuping database '" + database + "' finished successfully.");

                    if (close)
                        Console.ReadLine();
                }
                else if (mode == "ba" || mode == "ball")
                {
                    // Here the list is taken unsorted, in the order sp_databases returns, and
                    // nothing is asked. Every listed database except master, model, msdb and
                    // tempdb is backed up.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                        values.Add(reader[0]);
                    reader.Close();

                    Console.WriteLine("Please wait...");
                    bool firstfile = true;
                    for (int n = 0; n < values.Count; n++)
                    {
                        database = values[n].ToString();

                        if (database == "master" || database == "model" || database == "msdb" || database == "tempdb")
                            continue;

                        string f = Directory.GetCurrentDirectory() + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "-" + database + ".bak";
                        if (File.Exists(f))
                            File.Delete(f);
                        cmd.CommandText = "BACKUP DATABASE " + QuoteName(database) + " TO DISK = '" + QuoteLiteral(f) + "'";
                        cmd.ExecuteNonQuery();

                        // firstfile only puts one blank line before the first success message.
                        if (firstfile)
                        {
                            Console.WriteLine();
                            firstfile = false;
                        }

                        Console.WriteLine("Backuping database '" + database + "' finished successfully.");
                    }

                    Console.WriteLine("OK");
                    Console.ReadLine();
                }
                else if (mode == "r")
                {
                    // SQL Server .bak and Firebird .fbk backups are offered together in one sorted
                    // menu; the chosen file's extension picks the restore method below.
                    string[] paths = Directory.GetFiles(Directory.GetCurrentDirectory(), "*.bak");
                    for (int i = 0; i < paths.Length; i++)
                        values.Add(paths[i]);

                    string[] firebirdpaths = Directory.GetFiles(Directory.GetCurrentDirectory(), "*.fbk");
                    for (int i = 0; i < firebirdpaths.Length; i++)
                        values.Add(firebirdpaths[i]);

                    if (values.Count == 0)
                        throw new Exception("No backup files in the current directory.");

                    Console.WriteLine();
                    values.Sort();
                    for (int i = 0; i < values.Count; i++)
                        Console.WriteLine(" " + (i + 1) + ") " + Path.GetFileName(values[i].ToString()));

                    Console.WriteLine();
                    Console.Write("Select file to restore: ");
                    int n = Program.ToInt32(Console.ReadLine());
                    if (n <= 0 || n > values.Count)
                        throw new Exception("No file selected.");

                    string path = values[n - 1].ToString();
                    if (!File.Exists(path))
                        throw new Exception("The system cannot find the file '" + Path.GetFileName(path) + "'!");

                    Console.Write("Type the name of the database to be restored: ");
                    // The typed name becomes the restored database's name, whatever database the
                    // backup came from. An empty line is rejected.
                    if ((database = Console.ReadLine()) == "")
                        throw new Exception("Invalid name.");

                    Console.WriteLine("Please wait...");

                    // RESTORE FIREBIRD DATABASE USING gbak.exe
                    if (path.ToUpper().EndsWith(".FBK"))
                    {

                        // The Firebird restore target is C:\Firebird when that folder exists,
                        // otherwise D:\Firebird.
                        string folder = null;

                        if (Directory.Exists(@"C:\Firebird"))
                            folder = @"C:\Firebird" + "\\";
                        else if (Directory.Exists(@"D:\Firebird"))
                            folder = @"D:\Firebird" + "\\";
                        else
                            throw new Exception(@"C:\Firebird OR D:\Firebird NOT FOUND");

                        string gbak = getgbak();
                        if (gbak == null)
                            throw new Exception(@"Firebird_x_y\bin\gbak.exe NOT FOUND");

                        // gbak's -c -rep switches create the database from the backup at
                        // <folder><name>.FDB, replacing an existing file. For the name shop under
                        // C:\Firebird, that is C:\Firebird\shop.FDB.
                        ProcessStartInfo sai = new ProcessStartInfo(gbak, "-c -rep -user SYSDBA -password masterkey \"" + path.Replace("\"", "") + "\" \"" + folder + database.Replace("\"", "") + ".FDB\"");
                        sai.WindowStyle = ProcessWindowStyle.Hidden;
                        Process.Start(sai).WaitForExit();
                    }

                    else
                    {
                        // SOURCE DATABASE PATH
                        DataTable source = Get("sp_helpfile", conn);
                        // sp_helpfile on master lists master's own files. Column 2 of the first
                        // row is a file path, and everything up to and including its last
                        // backslash is kept, so C:\Data\master.mdf gives C:\Data\ and the restored
                        // files are placed beside it.
                        string folder = source.Rows[0][2].ToString().Substring(0, source.Rows[0][2].ToString().LastIndexOf("\\") + 1);

                        // INFORMATION ABOUT THE FILE
                        source = Get("RESTORE FILELISTONLY FROM DISK = '" + QuoteLiteral(path) + "'", conn);
                        // RESTORE FILELISTONLY returns one row per file in the backup. Row 0 is
                        // taken as the data file and row 1 as the log, and their first column
                        // holds the logical name that MOVE needs. A backup listing fewer than two
                        // rows throws here.
                        string data = source.Rows[0][0].ToString();
                        string log = source.Rows[1][0].ToString();

                        // CLOSE CONNECTIONS TO THE DATABASE
                        source = Get("sp_who", conn);
                        // Every session from sp_who whose dbname matches the target is killed by
                        // its spid in column 0, so the restore can replace a database that is in
                        // use.
                        foreach (DataRow row in source.Rows)
                            if (row["dbname"].ToString() == database)
                            {
                                cmd.CommandText = "KILL " + row[0];
                                cmd.ExecuteNonQuery();
                            }

                        // WITH REPLACE overwrites an existing database of that name, and the MOVE
                        // clauses name the files after it. Restoring as shop into C:\Data\
                        // produces C:\Data\shop.mdf and C:\Data\shop_log.ldf.
                        cmd.CommandText = "RESTORE DATABASE " + QuoteName(database)
                            + " FROM DISK = '" + QuoteLiteral(path) + "' WITH REPLACE, MOVE '" + QuoteLiteral(data) + "' TO '" + QuoteLiteral(folder + database) + ".mdf'"
                            + ", MOVE '" + QuoteLiteral(log) + "' TO '" + QuoteLiteral(folder + database) + "_log.ldf'";
                        cmd.ExecuteNonQuery();
                    }

                    Console.WriteLine();
                    Console.WriteLine("Restoring database '" + database + "' finished successfully.");
                    Console.ReadLine();
                }
                else if (mode == "ra" || mode == "rall")
                {
                    // Restore-all takes only .bak files and asks nothing; each database name comes
                    // from its file name.
                    string[] paths = Directory.GetFiles(Directory.GetCurrentDirectory(), "*.bak");
                    for (int i = 0; i < paths.Length; i++)
                        values.Add(paths[i]);
                    if (values.Count == 0)
                        throw new Exception("No backup files in the current directory.");

                    Console.WriteLine("Please wait...");

                    bool firstfile = true;
                    for (int n = 0; n < values.Count; n++)
                    {
                        string path = values[n].ToString();
                        database = Path.GetFileNameWithoutExtension(path);
                        // The yyyy-MM-dd- prefix that backups get is stripped when character 10 is
                        // '-' and more follows. yyyy-MM-dd-shop becomes shop, while shop.bak keeps
                        // the name shop.
                        if (database.Length > 11 && database[10] == '-')
                            database = database.Substring(11);

                        // System database names are checked after the prefix is removed, so
                        // backups of master, model, msdb or tempdb are skipped.
                        if (database == "master" || database == "model" || database == "msdb" || database == "tempdb")
                            continue;

                        // SOURCE DATABASE PATH
                        DataTable source = Get("sp_helpfile", conn);
                        string folder = source.Rows[0][2].ToString().Substring(0, source.Rows[0][2].ToString().LastIndexOf("\\") + 1);

                        // INFORMATION ABOUT THE FILE
                        source = Get("RESTORE FILELISTONLY FROM DISK = '" + QuoteLiteral(path) + "'", conn);
                        string data = source.Rows[0][0].ToString();
                        string log = source.Rows[1][0].ToString();

                        // CLOSE CONNECTIONS TO THE DATABASE
                        source = Get("sp_who", conn);
                        foreach (DataRow row in source.Rows)
                            if (row["dbname"].ToString() == database)
                            {
                                cmd.CommandText = "KILL " + row[0];
                                cmd.ExecuteNonQuery();
                            }

                        cmd.CommandText = "RESTORE DATABASE " + QuoteName(database)
                            + " FROM DISK = '" + QuoteLiteral(path) + "' WITH REPLACE, MOVE '" + QuoteLiteral(data) + "' TO '" + QuoteLiteral(folder + database) + ".mdf'"
                            + ", MOVE '" + QuoteLiteral(log) + "' TO '" + QuoteLiteral(folder + database) + "_log.ldf'";
                        cmd.ExecuteNonQuery();

                        if (firstfile)
                        {
                            Console.WriteLine();
                            firstfile = false;
                        }

                        Console.WriteLine("Restoring database '" + database + "' finished successfully.");
                    }

                    Console.WriteLine("OK");
                    Console.ReadLine();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine();
                Console.WriteLine("ERROR: " + ex.Message);
                if (close)
                    Console.ReadLine();
            }
            // Cleanup runs after success or after a caught error. It is not reached when the
            // connection failed to open, because that path returns early.
            cmd.Dispose();
            conn.Close();
            conn.Dispose();
        }

        /// <summary>
        /// Prints the message after a blank line and waits for Enter; History and ImportTable call
        /// it just before returning.
        /// </summary>
        public static void Error(string error)
        {
            Console.WriteLine();
            Console.WriteLine("ERROR: " + error);
            Console.ReadLine();
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable input. Menus start at 1, so callers read 0 as no
        /// choice.
        /// </summary>
        public static int ToInt32(object value)
        {
            if (value == null || value.ToString().Length == 0)
                return 0;
            try
            {
                return int.Parse(value.ToString());
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs query on conn and returns the filled table. The connection is already open, and
        /// Fill leaves an open connection open, so the caller keeps using it.
        /// </summary>
        public static DataTable Get(string query, SqlConnection conn)
        {
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter(query, conn);
            da.Fill(dt);
            da.Dispose();
            return dt;
        }

        /// <summary>
        /// Candidates are tried in order: each named instance from the registry's SQL instance list
        /// except MICROSOFT##SSEE, prefixed with (local)\, then (local), then (local)\SQLEXPRESS.
        /// The first one that opens a connection to master is returned; if none does, the result is
        /// null.
        /// </summary>
        public static string SqlServer()
        {
            ArrayList values = new ArrayList();

            RegistryKey instanceNames = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
            if (instanceNames != null)
            {
                foreach (string name in instanceNames.GetValueNames())
                    if (name != "MICROSOFT##SSEE")
                        values.Add(@"(local)\" + name);
                instanceNames.Close();
            }

            values.Add(@"(local)");
            values.Add(@"(local)\SQLEXPRESS");

            foreach (string value in values)
                try
                {
                    SqlConnection conn = new SqlConnection("server=" + value + ";Trusted_Connection=true;database=master");
                    conn.Open();
                    conn.Close();
                    return value;
                }
                catch
                {
                    continue;
                }

            return null;
        }

        /// <summary>
        /// Looks in each subfolder of Program Files\Firebird, then of Program Files (x86)\Firebird,
        /// for bin\gbak.exe. It returns the first match in GetDirectories order, or null, which
        /// both callers turn into an error.
        /// </summary>
        private static string getgbak()
        {
            string root = @"C:\Program Files\Firebird";
            string path = @"\bin\gbak.exe";
            if (Directory.Exists(root))
                foreach (string folder in Directory.GetDirectories(root))
                    if (File.Exists(folder + path))
                        return folder + path;

            root = @"C:\Program Files (x86)\Firebird";
            if (Directory.Exists(root))
                foreach (string folder in Directory.GetDirectories(root))
                    if (File.Exists(folder + path))
                        return folder + path;

            return null;
        }

        /// <summary>
        /// Brackets a name and doubles any closing bracket, so a]b becomes [a]]b].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles apostrophes for use inside a single-quoted literal, so it's becomes it''s; the
        /// caller supplies the surrounding quotes.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value.Replace("'", "''");
        }

    }
}
