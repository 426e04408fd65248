/*
 * Writes log lines to both the console and a file. It time-stamps non-empty lines, collapses runs
 * of blank lines and latches an error flag once any line ends in ERROR.
 */
using System;
using System.IO;
using DravaTor;

namespace SqlBackup
{
    public class Logger
    {
        private string path;
        private bool lastisspace;
        private bool firstline = true;
        private bool error;

        public Logger(string path)
        {
            // Any existing file is deleted, so each Logger starts a fresh log.
            this.path = path;
            if (File.Exists(path))
                File.Delete(path);
        }

        public bool Error
        {
            get
            {
                return error;
            }
        }

        public void WriteLine()
        {
            WriteLine("");
        }

        public void WriteLine(string value, bool timestamp)
        {
            if (value == null)
                value = "";
            if (lastisspace && (value.Length == 0))
                return;
            if (value.Length != 0)
                if (timestamp)
                    value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + value;
            Console.WriteLine(value);
            // A blank line written first is shown on the console but kept out of the file, so the
            // file does not begin with a blank line; every later echoed line is appended.
            if (!firstline || value.Length != 0)
                Files.WriteLine(path, value);
            firstline = false;
            lastisspace = (value.Length == 0);
            if (value.EndsWith("ERROR"))
                error = true;
        }

        public void WriteLine(string value)
        {
            WriteLine(value, true);
        }
    }
}
