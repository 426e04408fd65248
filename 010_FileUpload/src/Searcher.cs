/*
 * Collects every file under a root directory into a DataTable as full path, path relative to the
 * root, and last write time. Times are formatted with DateFormat and parsed back with the cs-CZ
 * culture, which drops fractions of a second. Program uses the same two members to parse server
 * dates and format upload dates.
 */
using System;
using System.Data;
using System.Globalization;

namespace FileUpload
{
    public class Searcher
    {
        public CultureInfo CultureInfo = new CultureInfo("cs-CZ");
        public string DateFormat = "dd.MM.yyyy HH:mm:ss";

        private string root = "";

        public Searcher(string dir)
        {
            root = dir.ToLower();
        }

        public void Analyze(DataTable data)
        {
            AnalyzeDirectory(root, data);
        }

        private void AnalyzeDirectory(string path, DataTable data)
        {
            try
            {
                foreach (string directory in System.IO.Directory.GetDirectories(path))
                {
                    AnalyzeDirectory(directory, data);
                }
            }
            catch
            {
            }

            try
            {
                foreach (string file in System.IO.Directory.GetFiles(path))
                {
                    try
					{
	                    // root.Length + 1 skips the separator after the root; any file whose row
	                    // cannot be built is skipped silently.
	                    data.Rows.Add(file, file.Substring(root.Length + 1), DateTime.Parse(System.IO.File.GetLastWriteTime(file).ToString(DateFormat), CultureInfo));
					}
					catch
					{
					}
                }
            }
            catch
            {
            }
        }
    }
}
