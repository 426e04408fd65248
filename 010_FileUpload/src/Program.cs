/*
 * Uploads changed files from the current directory tree to a web service, or builds an image list
 * through Gallery. Main reads switches and positional arguments. It takes the URL and password
 * from the arguments, from a FileUpload.ini on drives C to Z, or from console prompts. It can zip
 * files first, lists local files and their write times through Searcher, and matches them against
 * the list from the service's Get. After confirmation it sends each chosen file with Save. The
 * helpers read files, shorten paths for display, clean error messages and build zip archives with
 * SharpZipLib.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

using ICSharpCode.SharpZipLib.Zip;

namespace FileUpload
{
    class Program
    {
        static void Main(string[] args)
        {
            string zipfile = null;
            string url = null;
            string pwd = null;
            ArrayList excludefiles = new ArrayList();
            bool help = false;
            bool gallery = false;
            bool reduce = false;
            bool quiet = false;

            foreach (string arg in args)
            {
                // Switches start with "/" or "-" and are matched case-insensitively; unknown
                // switches are ignored.
                if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    // A /Z or /E followed by text carries a file name, e.g. "/Zapp" sets zipfile
                    // to "app" and "-Ebin/x.dll" adds "bin\x.dll"; a bare "/Z" has length 2 and
                    // reaches the switch below, where "" means zip the current directory.
                    if ((arg.Length > 2) && arg.Substring(1).ToLower().StartsWith("z"))
                    {
                        zipfile = arg.Substring(2);
                    }
                    else if ((arg.Length > 2) && arg.Substring(1).ToLower().StartsWith("e"))
                    {
                        excludefiles.Add(arg.Substring(2).Replace("/", "\\"));
                    }
                    else
                    {
                        switch (arg.Substring(1).ToLower())
                        {
                            case "?":
                                help = true;
                                break;
                            case "g":
                                gallery = true;
                                break;
                            case "q":
                                quiet = true;
                                break;
                            case "r":
                                reduce = true;
                                break;
                            case "z":
                                zipfile = "";
                                break;
                        }
                    }
                }
                else
                {
                    // The first plain argument is the URL; every later one is appended to the
                    // password with single spaces, so "a b" given as two arguments becomes the
                    // password "a b".
                    if (url == null)
                    {
                        url = arg;
                    }
                    else
                    {
                        if ((pwd != null) && (pwd != ""))
                        {
                            pwd += " ";
                        }
                        pwd += arg;
                    }
                }
            }

            Console.WriteLine("NET Genium FileUpload Utility");
            Console.WriteLine("Copyright (C) DravaTor s.r.o. 2003-2009. All rights reserved.");

            // Help takes precedence over every other switch, and gallery mode returns before any
            // network call.
            if (help)
            {
                Console.WriteLine();
                Console.WriteLine("Usage:");
                Console.WriteLine();
                Console.WriteLine("FileUpload.exe [/Q] [Url Password]");
                Console.WriteLine("  /Q        Quiet");
                Console.WriteLine();
                Console.WriteLine("FileUpload.exe [/Q] [/Z<file>] [/E<file>] [Url Password]");
                Console.WriteLine("  /Z        Zip all files in the current directory and start FileUpload");
                Console.WriteLine("  /Z<file>  Zip all application files to the <file> archive and start FileUpload");
                Console.WriteLine("  /E<file>  Exclude <file> from the archive");
                Console.WriteLine();
                Console.WriteLine("FileUpload.exe [/G] [/R]");
                Console.WriteLine("  /G        Create list of all images in the current directory");
                Console.WriteLine("  /R        Reduce images");
                return;
            }

            if (gallery)
            {
                Console.WriteLine("Please wait...");
                Gallery.Go(reduce);
                return;
            }

            // Only when neither value was given: the first drive from C to Z whose FileUpload.ini
            // has at least two lines supplies the URL (line one) and password (line two); files
            // with fewer lines are passed over.
            if ((url == null) && (pwd == null))
            {
                for (int i = (int)'C'; i <= (int)'Z'; i++)
                {
                    string path = Convert.ToChar(i) + ":\\FileUpload.ini";
                    if (File.Exists(path))
                    {
                        ArrayList lines = ReadLines(path);
                        if (lines.Count > 1)
                        {
                            url = lines[0].ToString();
                            pwd = lines[1].ToString();
                            break;
                        }
                    }
                }
            }

            // Any value still null is prompted for, and the console is cleared after the password
            // is typed so it does not stay on screen.
            if ((url == null) || (pwd == null))
            {
                Console.WriteLine();
                if (url == null)
                {
                    Console.Write("Url: ");
                    url = Console.ReadLine();
                }
                if (pwd == null)
                {
                    Console.Write("Pwd: ");
                    pwd = Console.ReadLine();
                    Console.Clear();
                }
            }

            Console.WriteLine("Please wait...");

            // Zipping happens before the scan, so a new archive is itself found as a local file
            // with a fresh write time.
            if (zipfile != null)
            {
                if (zipfile.Length == 0)
                {
                    Zip();
                }
                else
                {
                    Zip(ref zipfile, excludefiles);
                }
            }

            // Filled by Searcher with absolute path, path relative to the current directory, and
            // last write time truncated to whole seconds.
            DataTable localdata = new DataTable();
            localdata.Columns.Add("path");
            localdata.Columns.Add("relativepath");
            localdata.Columns.Add("date", typeof(System.DateTime));

            Searcher s = new Searcher(Directory.GetCurrentDirectory());
            s.Analyze(localdata);

            // Holds the field-4 paths from the server list with the local date of the file matched
            // to that line.
            DataTable serverdata = new DataTable();
            serverdata.Columns.Add("serverpath");
            serverdata.Columns.Add("clientdate", typeof(System.DateTime));

            // One row per file to send: server id, local path and date, unzip flag and server
            // path.
            DataTable updatedata = new DataTable();
            updatedata.Columns.Add("id", typeof(int));
            updatedata.Columns.Add("clientpath");
            updatedata.Columns.Add("clientdate", typeof(System.DateTime));
            updatedata.Columns.Add("unzip", typeof(bool));
            updatedata.Columns.Add("serverpath");

            WebServiceAuthentication header = new WebServiceAuthentication();
            header.Password = pwd;

            try
            {
                WebService ws = new WebService(url);
                ws.WebServiceAuthenticationValue = header;
                ws.Timeout = -1;

                // Each reply line is read by position: 0 id, 1 server path, 2 server date parsed
                // with the searcher's culture, 3 "True" for unzip, 4 a related server path or
                // empty.
                string[] lines = ws.Get().Split('\n');
                foreach (string line in lines)
                {
                    string[] candidate = line.Split('|');
                    foreach (DataRow r in localdata.Rows)
                    {
                        // A local file matches when the server path ends with a backslash plus its
                        // relative path (case-insensitive) and it is newer than a threshold: the
                        // server date plus one minute, or for a .zip flagged unzip, 30 minutes
                        // before now. Server 10:00:00 with local 10:00:40 is skipped; local
                        // 10:01:01 is sent.
                        if (candidate[1].ToLower().EndsWith("\\" + r["relativepath"].ToString().ToLower()) && ((DateTime)r["date"] > ((candidate[3] == "True") && r["path"].ToString().ToLower().EndsWith(".zip") ? DateTime.Now.AddMinutes(-30) : DateTime.Parse(candidate[2], s.CultureInfo).AddMinutes(1))))
                        {
                            updatedata.Rows.Add(candidate[0], r["path"], r["date"], candidate[3] == "True", candidate[1]);
                            if (candidate[4] != "")
                            {
                                serverdata.Rows.Add(candidate[4], r["date"]);
                            }
                            // Only the first matching local file is taken for each server line.
                            break;
                        }
                    }
                }

                // Drops any entry whose server path and client date equal a pair recorded from
                // field 4, so that file is not sent as a separate entry; i-- after RemoveAt keeps
                // the index on the row that moved into the gap.
                for (int i = 0; i < updatedata.Rows.Count; i++)
                {
                    foreach (DataRow r in serverdata.Rows)
                    {
                        if ((updatedata.Rows[i]["serverpath"].ToString().ToLower() == r["serverpath"].ToString().ToLower()) && ((DateTime)updatedata.Rows[i]["clientdate"] == (DateTime)r["clientdate"]))
                        {
                            updatedata.Rows.RemoveAt(i); i--;
                            break;
                        }
                    }
                }

                if (updatedata.Rows.Count == 0)
                {
                    Console.WriteLine();
                    Console.WriteLine("All files are up-to-date.");
                    if (!quiet) { Console.ReadLine(); }
                    return;
                }

                Console.WriteLine();
                Console.WriteLine("-> " + url);
                Console.WriteLine();
                for (int i = 0; i < updatedata.Rows.Count; i++)
                {
                    // Adds a space before numbers 1 to 9 so they line up with two-digit numbers.
                    Console.WriteLine("  " + (i < 9 ? " " : "") + (i + 1) + ") " + ReducePath(updatedata.Rows[i]["clientpath"].ToString()) + ((bool)updatedata.Rows[i]["unzip"] ? " (Unzip)" : ""));
                }
                if (!quiet)
                {
                    Console.WriteLine();
                    Console.Write("Upload files (Y/N)? ");
                }
                // In quiet mode nothing is read; otherwise any answer not starting with n,
                // including a bare Enter, means yes.
                if (quiet || !Console.ReadLine().ToLower().StartsWith("n"))
                {
                    Console.WriteLine("Please wait...");
                    Console.WriteLine();

                    bool showerror = false;
                    for (int i = 0; i < updatedata.Rows.Count; i++)
                    {
                        try
                        {
                            // Dates are sent in the searcher's DateFormat; a failed file is
                            // reported and the loop goes on to the next.
                            ws.Save((int)updatedata.Rows[i]["id"], ReadStream(updatedata.Rows[i]["clientpath"].ToString()), ((DateTime)updatedata.Rows[i]["clientdate"]).ToString(s.DateFormat));
                            Console.WriteLine("  " + (i < 9 ? " " : "") + (i + 1) + ") " + ReducePath(updatedata.Rows[i]["clientpath"].ToString()) + " OK");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("  " + (i < 9 ? " " : "") + (i + 1) + ") " + ReducePath(updatedata.Rows[i]["clientpath"].ToString()) + " ERROR " + Error(ex));
                            showerror = true;
                        }
                    }
                    // Waits for Enter only when some upload failed; a run with no failures ends
                    // without a pause.
                    if (showerror)
                    {
                        Console.WriteLine();
                        Console.WriteLine("FileUpload finished successfully with errors.");
                        if (!quiet) { Console.ReadLine(); }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + Error(ex));
                if (!quiet) { Console.ReadLine(); }
            }
        }

        /// <summary>
        /// Decodes numeric entities and keeps only the text after the first "--&gt; ", e.g. "Server
        /// was unable to process request. --&gt; Access denied" becomes "Access denied".
        /// </summary>
        private static string Error(Exception ex)
        {
            string error = ReplaceHtmlEntities(ex.Message);
            int n = error.IndexOf("--> ");
            if (n != -1)
            {
                error = error.Substring(n + 4);
            }
            return error;
        }

        /// <summary>
        /// Sizes the buffer to the file length and fills it with a single Read call.
        /// </summary>
        public static byte[] ReadStream(string path)
        {
            FileStream s = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] buffer = new Byte[s.Length];
            s.Read(buffer, 0, (int)s.Length);
            s.Close();
            return buffer;
        }

        /// <summary>
        /// Errors are swallowed, so the caller gets the lines read so far, or an empty list if the
        /// file cannot be opened.
        /// </summary>
        public static ArrayList ReadLines(string path)
        {
            ArrayList lines = new ArrayList();
            try
            {
                StreamReader r = new StreamReader(path, System.Text.Encoding.Default);
                while (r.Peek() >= 0)
                {
                    lines.Add(r.ReadLine());
                }
                r.Close();
            }
            catch
            {
            }
            return lines;
        }

        /// <summary>
        /// Paths with more than three backslashes keep the part before the first one, then "\..",
        /// then the last three backslash segments; e.g. C:\a\b\c\d\e.txt (five) becomes
        /// C:\..\c\d\e.txt.
        /// </summary>
        private static string ReducePath(string path)
        {
            int n = 0;
            for (int i = 0; i < path.Length; i++)
            {
                if (path[i] == '\\')
                {
                    n++;
                }
            }
            if (n <= 3)
            {
                return path;
            }
            else
            {
                StringBuilder buffer = new StringBuilder();
                int j = 0;
                for (int i = 0; i < path.Length; i++)
                {
                    if (path[i] == '\\')
                    {
                        j++;
                        if (j == 1)
                        {
                            buffer.Append("\\..");
                        }
                    }
                    if ((j < 1) || (j > n - 3))
                    {
                        buffer.Append(path[i]);
                    }
                }
                return buffer.ToString();
            }
        }

        /// <summary>
        /// Replaces decimal entities such as "&amp;#233;" with their character; an entry that fails
        /// to parse, such as a hex "&amp;#x41;", is left as it is, and n++ steps past the character
        /// just placed.
        /// </summary>
        public static string ReplaceHtmlEntities(string value)
        {
            int n = 0;

            while ((n < value.Length) && ((n = value.IndexOf("&#", n)) != -1))
            {
                int i = value.IndexOf(';', n + 2);
                if (i != -1)
                {
                    try
                    {
                        value = value.Substring(0, n) + Convert.ToChar(int.Parse(value.Substring(n + 2, i - n - 2))) + value.Substring(i + 1);
                    }
                    catch
                    { }
                }
                n++;
            }
            return value;
        }

        /// <summary>
        /// Recursive and depth-first: files in subdirectories are added before the directory's own
        /// files.
        /// </summary>
        internal static void GetFiles(string dir, ArrayList filenames)
        {
            foreach (String d in Directory.GetDirectories(dir))
            {
                GetFiles(d, filenames);
            }
            foreach (String f in Directory.GetFiles(dir))
            {
                filenames.Add(f);
            }
        }

        /// <summary>
        /// Archives the current directory tree into a file named after that directory and placed
        /// inside it, e.g. C:\site gives C:\site\site.zip. Entry names are relative to the
        /// directory. The archive itself and four tool and settings files are left out by name,
        /// case-insensitively.
        /// </summary>
        public static void Zip()
        {
            string path = Directory.GetCurrentDirectory();
            // Without the trailing backslash, GetFileNameWithoutExtension returns the directory
            // name instead of an empty string.
            if (path.EndsWith("\\")) path = path.Substring(0, path.Length - 1);
            string new_path = path + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(path) + ".zip";
            path += Path.DirectorySeparatorChar;

            byte[] buffer = new byte[4096];
            ZipOutputStream stream = new ZipOutputStream(File.Create(new_path));
            stream.SetLevel(6);
            ArrayList files = new ArrayList();
            GetFiles(path, files);
            foreach (string file in files)
            {
                string filename = Path.GetFileName(file).ToLower();
                if ((file.ToLower() != new_path.ToLower()) && (filename != "fileupload.exe") && (filename != "fileupload.bat") && (filename != "variablesymbols.ini") && (filename != "aggregatestatistics.ini"))
                {
                    FileStream fs = File.OpenRead(file);
                    stream.PutNextEntry(new ZipEntry(file.Substring(path.Length)));
                    int length = 0;
                    // Copies in 4 KB chunks until the bytes written reach the file length.
                    while (length < fs.Length)
                    {
                        int read = fs.Read(buffer, 0, buffer.Length);
                        stream.Write(buffer, 0, read);
                        length += read;
                    }
                    fs.Close();
                }
            }
            stream.Finish();
            stream.Close();
        }

        /// <summary>
        /// Appends ".zip" when missing and makes path absolute under the current directory; the
        /// caller's string is updated through ref.
        /// </summary>
        public static void Zip(ref string path, ArrayList excludefiles)
        {
            if (!path.ToLower().EndsWith(".zip")) path += ".zip";
            string dir = Directory.GetCurrentDirectory();
            if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString())) dir += Path.DirectorySeparatorChar;
            path = dir + path;
            // When run from a bin folder, files are collected from its parent, so entry names
            // start from the parent and include "bin\".
            if (dir.EndsWith("bin" + Path.DirectorySeparatorChar)) dir = dir.Substring(0, dir.Length - 4);

            byte[] buffer = new byte[4096];
            ZipOutputStream stream = new ZipOutputStream(File.Create(path));
            stream.SetLevel(6);
            ArrayList files = new ArrayList();
            GetFiles(dir, files);
            foreach (string file in files)
            {
                string filename = Path.GetFileName(file).ToLower();
                string extension = Path.GetExtension(filename);
                // Besides the four named files, build, project, log and config extensions are left
                // out of the archive.
                if ((file.ToLower() != path.ToLower()) && (filename != "fileupload.exe") && (filename != "fileupload.bat") && (filename != "variablesymbols.ini") && (filename != "aggregatestatistics.ini") && (extension != ".bat") && (extension != ".cs") && (extension != ".db") && (extension != ".resx") && (extension != ".csproj") && (extension != ".sln") && (extension != ".suo") && (extension != ".webinfo") && (extension != ".config") && (extension != ".log"))
                {
                    bool exclude = false;
                    foreach (string excludefile in excludefiles)
                    {
                        // Exclude names are relative to the collection root: an exact match drops
                        // one file, and a name ending in "\*.*" drops every file directly in that
                        // folder but not in its subfolders.
                        if ((file.ToLower() == Path.GetFullPath(dir + excludefile).ToLower()) || (excludefile.EndsWith("\\*.*") && (Path.GetDirectoryName(file).ToLower() == Path.GetDirectoryName(dir + excludefile).ToLower())))
                        {
                            exclude = true;
                            break;
                        }
                    }
                    if (!exclude)
                    {
                        FileStream fs = File.OpenRead(file);
                        stream.PutNextEntry(new ZipEntry(file.Substring(dir.Length)));
                        int length = 0;
                        while (length < fs.Length)
                        {
                            int read = fs.Read(buffer, 0, buffer.Length);
                            stream.Write(buffer, 0, read);
                            length += read;
                        }
                        fs.Close();
                    }
                }
            }
            stream.Finish();
            stream.Close();
        }
    }
}
