/*
 * Program entry point, which picks one of three modes. A /config or -config argument only writes
 * the configuration file. When configuration entries exist, it updates each configured
 * installation directory without a user. Otherwise it opens the interactive form. In the
 * unattended mode, each directory is checked with Common.UpToDate; a missing package is downloaded
 * into the package directory and then applied with Common.Extract, and the result is logged.
 * Packages downloaded this way are deleted after the loop, and then FinishUpdate.exe is started
 * from Config.RootPath.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using DravaTor;
using Files = DravaTor.C.Files;

namespace Update
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Config
            foreach (string item in args)
            {
                // The comparison ignores case, and this argument returns before any update runs,
                // whatever the other arguments are.
                if (item.ToLower() == "/config"
                    || item.ToLower() == "-config")
                {
                    Config.CreateConfigurationFile();
                    return;
                }
            }

            // If .xml exists, auto update
            if (Config.Count > 0)
            {
                // Temp files
                ArrayList temp = new ArrayList();

                // The "dir" setting names where packages and version files are looked up. Without
                // it, the executable's own directory is used; a configured directory that does not
                // exist ends the run without updating or logging anything.
                string packageDir = Config.AppSettings("dir");
                if (packageDir == null)
                {
                    packageDir = AppDomain.CurrentDomain.BaseDirectory;
                }
                else
                {
                    if (!packageDir.EndsWith("\\")) packageDir += "\\";
                    if (!Directory.Exists(packageDir))
                    {
                        return;
                    }
                }

                // Parse all directories
                string[] dirs = Config.AppSettings2("ngdir");
                // With no ngdir entries nothing happens at all, and FinishUpdate.exe is not
                // started either.
                if (dirs.Length > 0)
                {
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        // A failure in one directory is logged by its message, and the loop moves
                        // on to the next directory.
                        try
                        {
                            string dir = dirs[i];
                            // Every subpath below is built by plain concatenation, so the trailing
                            // backslash is required.
                            if (!dir.EndsWith("\\")) dir += "\\";
                            Common.Log(dir);
                            // Create directories
                            Common.CreateNETGeniumDirectory(dir);

                            // Update log
                            bool log = true;

                            // --------------
                            // Tester mode?
                            // --------------
                            bool tester = File.Exists(dir + "Config\\Tester.txt");

                            // --------------
                            // 32 bits?
                            // --------------
                            bool x = File.Exists(dir + "Config\\x.txt");

                            // --------------
                            // Up to date?
                            // --------------
                            if (!Common.UpToDate(dir, packageDir, tester, x))
                            {
                                // -------------
                                // netgenium.zip
                                // -------------
                                string filename = Common.FileName("netgenium", tester, x, ".zip");
                                // The package is downloaded only when the package directory lacks
                                // it. A package that was already present is used but never added
                                // to temp, so it survives the cleanup.
                                if (!File.Exists(packageDir + filename))
                                {
                                    // Download file
                                    FileStream outstream = null;
                                    try
                                    {
                                        // The response is copied in 4096-byte chunks until Read
                                        // returns 0.
                                        WebRequest req =
                                            WebRequest.Create(Common.UrlDir + filename);
                                        WebResponse response = req.GetResponse();
                                        long filetotalsize = response.ContentLength;
                                        byte[] buffer = new byte[4096];
                                        outstream =
                                            new FileStream(packageDir + filename, FileMode.OpenOrCreate, FileAccess.Write);
                                        Stream instream = response.GetResponseStream();
                                        int bytesRead;
                                        do
                                        {
                                            // read from the file
                                            bytesRead = instream.Read(buffer, 0, buffer.Length);
                                            // save to the file
                                            outstream.Write(buffer, 0, bytesRead);
                                        } while (bytesRead > 0);
                                        instream.Close();
                                        outstream.Close();
                                        response.Close();
                                        // Only packages downloaded here are recorded for deletion,
                                        // and Contains stops a duplicate entry when several
                                        // directories use the same package name.
                                        if (!temp.Contains(packageDir + filename))
                                        {
                                            temp.Add(packageDir + filename);
                                        }
                                    }
                                    catch
                                    {
                                        // No internet
                                        if (outstream != null)
                                        {
                                            // A partly written file is removed, so the File.Exists
                                            // check below does not try to extract an incomplete
                                            // package.
                                            outstream.Close();
                                            Files.Delete(packageDir + filename);
                                        }
                                    }
                                }
                                // Extract pauses for 60 seconds after each directory except the
                                // last: with three directories, it pauses after the first and
                                // second only.
                                if (File.Exists(packageDir + filename))
                                {
                                    // Extract
                                    Common.Extract(
                                        packageDir + filename,
                                        dir,
                                        true,
                                        filename,
                                        true,
                                        i != (dirs.Length - 1));

                                    // Do not update log
                                    log = false;
                                }
                                else
                                {
                                    // The log flag stays true on this path, so an "Up-to-date"
                                    // line follows this message.
                                    Common.Log("The system cannot find the file '" + filename + "'.");
                                }
                            }

                            // The flag is false only after an extraction, so each directory logs
                            // its path and then either "OK" or "Up-to-date".
                            if (log)
                            {
                                Common.Log("Up-to-date");
                            }
                            else
                            {
                                Common.Log("OK");
                            }
                        }
                        catch (Exception e)
                        {
                            Common.Log(e.Message);
                        }
                    }

                    // Delete all .zip
                    foreach (string file in temp) Files.Delete(file);

                    // Move the program itself prior to NETGenium installation.
                    try
                    {
                        // Started once, after all directories are handled and the downloaded
                        // packages are deleted, from the updater's own root rather than an
                        // installation's bin folder.
                        Process.Start(Config.RootPath + "FinishUpdate.exe", "-j -nb");
                    }
                    catch
                    {
                        // There shouldn't be other exceptions than access exceptions.
                    }
                }
            }
            // Manual update
            else
            {
                // Manual mode passes the command-line arguments unchanged to the form.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1(args));
            }
        }
    }
}
