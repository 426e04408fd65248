/*
 * Updates one or more installation directories from a zip package and records the progress in a
 * log. FileName builds the package and version file names that UpToDate and the caller share.
 * UpToDate compares the installed version number with the package's version number, reading either
 * through ReadFile from a local path or over HTTP. Extract then removes the old page files and the
 * main .dll, unzips the package, reads a URL from the installation's database and starts
 * FinishUpdate.exe with that URL. Log appends timestamped lines to Update.log and ignores any
 * failure.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using DravaTor;
using Files = DravaTor.C.Files;
using Parser = DravaTor.C.Parser;

namespace Update
{
    class Common
    {
        /// <summary>
        /// Fallback base address for version files and package downloads when the package directory
        /// lacks them; file names are appended directly, so it must keep its trailing slash.
        /// </summary>
        public const string UrlDir = "http://updates.example/download/";

        /// <summary>
        /// The "bin" name is concatenated without a separator, so ngdir must already end with a
        /// backslash, which the caller guarantees.
        /// </summary>
        public static void CreateNETGeniumDirectory(string ngdir)
        {
            if (!Directory.Exists(ngdir))
            {
                Directory.CreateDirectory(ngdir);
            }

            if (!Directory.Exists(ngdir + "bin"))
            {
                Directory.CreateDirectory(ngdir + "bin");
            }
        }


        public static string ReadFile(string path)
        {
            StreamReader sr;
            // Any path starting with "http" is fetched with a web request; local files are decoded
            // with Encoding.Default, the system's ANSI code page.
            if (path.StartsWith("http"))
            {
                WebRequest objrequest = WebRequest.Create(path);
                sr = new StreamReader(objrequest.GetResponse().GetResponseStream());
            }
            else
            {
                sr = new StreamReader(path, Encoding.Default);
            }
            string result = sr.ReadToEnd();
            sr.Close();
            return result;
        }


        /// <summary>
        /// Swallowing every failure means logging can never abort an update in progress.
        /// </summary>
        public static void Log(string value)
        {
            try
            {
                Files.WriteLine(
                    Config.RootPath + "Update.log",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + value);
            }
            catch
            {
                // No file access.
            }
        }


        /// <summary>
        /// The "2" always comes before the "x": ("netgenium", true, true, ".zip") gives
        /// "netgenium2x.zip", and ("version", false, false, ".txt") gives "version.txt".
        /// </summary>
        public static string FileName(string filename, bool tester, bool x, string extension)
        {
            var sb = new StringBuilder();
            sb.Append(filename);
            if (tester)
            {
                sb.Append("2");
            }
            if (x)
            {
                sb.Append("x");
            }
            sb.Append(extension);
            return sb.ToString();
        }


        /// <summary>
        /// A true result means no update is needed. A package already sitting in the installation's
        /// Update folder forces false. Otherwise the two numbers are compared: installed 5.2
        /// against package 5.3 gives 5.2 &gt;= 5.3, which is false, so an update runs, while equal
        /// numbers give true. Any exception, such as a missing Version.txt, a network error or a
        /// parse failure, also gives false, so the caller attempts an update.
        /// </summary>
        public static bool UpToDate(string ngdir, string dir, bool tester, bool x)
        {
            if (File.Exists(ngdir + "Update\\" + FileName("netgenium", tester, x, ".zip")))
            {
                return false;
            }
            try
            {
                string versionpath = FileName("version", tester, x, ".txt");

                string versionfilepath = dir + versionpath;
                // A local package directory without the version file falls back to UrlDir, while a
                // dir that is already an http address is used as it is.
                if (!versionfilepath.StartsWith("http") && !File.Exists(versionfilepath))
                {
                    versionfilepath = UrlDir + versionpath;
                }

                return Parser.ToDouble(ReadFile(ngdir + "Config\\Version.txt"))
                    >= Parser.ToDouble(ReadFile(versionfilepath));
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// The steps must run in this order: free the page files, remove the .dll, wait, unzip,
        /// then finish. The config flag goes to the unzip step, job adds "-j" to FinishUpdate, and
        /// sleepafter adds a 60-second pause at the end.
        /// </summary>
        public static void Extract(string temp, string ngdir, bool config, string filename, bool job, bool sleepafter)
        {
            // Delete web pages in directories that contain important .dll files
            DeleteDirectory(ngdir);
            // DeleteDirectory does not recurse into subfolders, so each subfolder, including
            // Mailbox\Mobile, has to be listed on its own.
            DeleteDirectory(ngdir + "Columns");
            DeleteDirectory(ngdir + "Elearning");
            DeleteDirectory(ngdir + "FileUpload");
            DeleteDirectory(ngdir + "Gallery");
            DeleteDirectory(ngdir + "Mailbox");
            DeleteDirectory(ngdir + "Mailbox\\Mobile");
            DeleteDirectory(ngdir + "Mobile");
            DeleteDirectory(ngdir + "Restart");
            DeleteDirectory(ngdir + "Script");
            DeleteDirectory(ngdir + "Templates");
            DeleteDirectory(ngdir + "ViewFields");

            // Delete NETGenium.dll
            Files.Delete(ngdir + "bin\\NETGenium.dll");

            // We are waiting because sometimes the caching creates locks.
            System.Threading.Thread.Sleep(1000);

            // Extract .zip file
            Zip.UnzipUpdate(temp, ngdir, config);

            // Read URL from database
            try
            {
                // Temp is no longer needed after the unzip, so it is reused to hold the URL; the
                // connection string comes from the installation's Config folder.
                temp = Data.ExecuteScalar(
                    "SELECT url FROM scompanies WHERE id = 1",
                    ReadFile(ngdir + "Config\\ConnectionString.txt"));
            }
            catch
            {
                // In case of test mode.
                temp = "";
            }

            // Finish update and optimize database
            try
            {
                // With job true and the URL abc, the arguments are: -j -url "abc". When the URL is
                // empty, they end in "-url " with no value.
                System.Diagnostics.Process.Start(
                    ngdir + "bin\\FinishUpdate.exe",
                    (job ? "-j " : "") + "-url " + QuoteArgument(temp));
            }
            catch
            {
                // There shouldn't be other exceptions than access exceptions.
            }

            // Sleep for 60 seconds so that we have time to update the database.
            if (sleepafter)
            {
                System.Threading.Thread.Sleep(60000);
            }
        }


        /// <summary>
        /// Null and empty both become "", and embedded quotes are escaped, so a"b becomes "a\"b"
        /// with its surrounding quotes.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? "";
            }
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }


        /// <summary>
        /// Only files directly inside dir are checked, and the extension is lowercased, so ".ASPX"
        /// matches too. The inner catch lets the remaining files still be tried; the outer catch
        /// covers a failing GetFiles.
        /// </summary>
        private static void DeleteDirectory(string dir)
        {
            if (Directory.Exists(dir))
            {
                // Delete webpages so that crap doesn't appear when the .exe tries to finalize update.
                try
                {
                    foreach (string file in Directory.GetFiles(dir))
                    {
                        try
                        {
                            string extension = Path.GetExtension(file).ToLower();
                            if (extension == ".aspx"
                                || extension == ".ascx"
                                || extension == ".asmx"
                                || extension == ".asax")
                            {
                                File.Delete(file);
                            }
                        }
                        catch
                        {
                            // System is in use at first.
                        }
                    }
                }
                catch
                {
                    // System is or is going to be in use.
                }
            }
        }
    }
}
