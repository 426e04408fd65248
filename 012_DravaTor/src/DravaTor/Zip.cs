using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DravaTor
{
	/// <summary>
	/// Zip archives of files and folders (SharpZipLib). New archives are temporary files.
	/// </summary>
	public class Zip
	{
		/// <summary>
		/// Packs the files, each under its file name; compress false only stores them.
		/// </summary>
		public static string ZipFiles(ArrayList files, bool compress)
		{
			return ZipFiles(files, compress, true);
		}

		/// <summary>
		/// Packs the files, under their file names, or with fileNamesOnly false under their full
		/// paths without the root.
		/// </summary>
		public static string ZipFiles(ArrayList files, bool compress, bool fileNamesOnly)
		{
			string path = Path.GetTempFileName();
			ZipOutputStream zip = new ZipOutputStream(File.Create(path));
			zip.SetLevel(compress ? 6 : 0);
			foreach (string file in files)
			{
				string name = fileNamesOnly ? Path.GetFileName(file) : file.Substring(Path.GetPathRoot(file).Length);
				Add(zip, file, name);
			}
			zip.Finish();
			zip.Close();
			return path;
		}

		/// <summary>
		/// Packs a folder with its subfolders, the entries named relative to it.
		/// </summary>
		public static string ZipDirectory(string dir)
		{
			return ZipDirectory(dir, true);
		}

		public static string ZipDirectory(string dir, bool compress)
		{
			string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string path = Path.GetTempFileName();
			ZipOutputStream zip = new ZipOutputStream(File.Create(path));
			zip.SetLevel(compress ? 6 : 0);
			foreach (string d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
			{
				zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(d.Substring(root.Length)) + "/"));
				zip.CloseEntry();
			}
			foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
				Add(zip, file, file.Substring(root.Length));
			zip.Finish();
			zip.Close();
			return path;
		}

		private static void Add(ZipOutputStream zip, string file, string name)
		{
			ZipEntry entry = new ZipEntry(ZipEntry.CleanName(name));
			entry.DateTime = File.GetLastWriteTime(file);
			zip.PutNextEntry(entry);
			FileStream fs = File.OpenRead(file);
			fs.CopyTo(zip);
			fs.Close();
			zip.CloseEntry();
		}

		/// <summary>
		/// Unpacks an archive into a folder with its subfolders, replacing files of the same name.
		/// Returns the paths of the files written.
		/// </summary>
		public static ArrayList UnzipDirectory(string zipfile, string dir)
		{
			return UnzipDirectory(zipfile, dir, null);
		}

		/// <summary>
		/// As UnzipDirectory, only the entry of that name when entryName is not null.
		/// </summary>
		public static ArrayList UnzipDirectory(string zipfile, string dir, string entryName)
		{
			string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			ArrayList files = new ArrayList();
			ZipInputStream zip = new ZipInputStream(File.OpenRead(zipfile));
			ZipEntry entry;
			while ((entry = zip.GetNextEntry()) != null)
			{
				string path = Path.GetFullPath(root + entry.Name.Replace('/', Path.DirectorySeparatorChar));
				if (!path.StartsWith(root) || entryName != null && entry.Name != entryName)
					continue;
				if (entry.IsDirectory)
				{
					Directory.CreateDirectory(path);
					continue;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				Write(zip, path);
				files.Add(path);
			}
			zip.Close();
			return files;
		}

		/// <summary>
		/// Unpacks an update package over a web root (Update's Common.Extract): each file replaces
		/// the one of the same path; the web root's other files stay. The files the updater holds
		/// while it runs (bin\DravaTorConnection.dll, bin\ngef.dll, bin\Update.exe) are written
		/// beside as .new, which FinishUpdate puts in place. With config false the package's Config
		/// folder is left out and the web root's Config stays as it is.
		/// </summary>
		public static void UnzipUpdate(string zipfile, string dir, bool config)
		{
			string root = Path.GetFullPath(dir.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			ZipInputStream zip = new ZipInputStream(File.OpenRead(zipfile));
			ZipEntry entry;
			while ((entry = zip.GetNextEntry()) != null)
			{
				string name = entry.Name.Replace('\\', '/').TrimStart('/');
				if (!config && name.StartsWith("Config/", StringComparison.OrdinalIgnoreCase))
					continue;
				string path = Path.GetFullPath(root + name.Replace('/', Path.DirectorySeparatorChar));
				if (!path.StartsWith(root))
					continue;
				if (entry.IsDirectory)
				{
					Directory.CreateDirectory(path);
					continue;
				}
				switch (name.ToLower())
				{
					case "bin/dravatorconnection.dll":
					case "bin/ngef.dll":
					case "bin/update.exe":
						path = Path.ChangeExtension(path, "new");
						break;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				Write(zip, path);
			}
			zip.Close();
		}

		/// <summary>
		/// Unpacks an archive beside it.
		/// </summary>
		public static ArrayList UnzipFile(string path)
		{
			return UnzipFile(path, false);
		}

		/// <summary>
		/// Unpacks the files of an archive, beside it or with temp true into the temp folder, and
		/// returns their paths in the archive's order. All of them get one prefix of underscores
		/// that no existing file has, so nothing is overwritten and files named alike (a.xml,
		/// a.57) stay alike.
		/// </summary>
		public static ArrayList UnzipFile(string path, bool temp)
		{
			string dir = temp ? Path.GetTempPath() : Path.GetDirectoryName(Path.GetFullPath(path));
			dir = dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

			ArrayList names = new ArrayList();
			ZipFile zf = new ZipFile(path);
			foreach (ZipEntry entry in zf)
				if (entry.IsFile)
					names.Add(Path.GetFileName(entry.Name));
			zf.Close();

			string prefix = "";
			for (int i = 0; i < names.Count; i++)
				if (File.Exists(dir + prefix + names[i]))
				{
					prefix += "_";
					i = -1;
				}

			ArrayList files = new ArrayList();
			ZipInputStream zip = new ZipInputStream(File.OpenRead(path));
			ZipEntry e;
			while ((e = zip.GetNextEntry()) != null)
			{
				if (!e.IsFile) continue;
				string file = dir + prefix + Path.GetFileName(e.Name);
				Write(zip, file);
				files.Add(file);
			}
			zip.Close();
			return files;
		}

		private static void Write(ZipInputStream zip, string path)
		{
			FileStream fs = File.Create(path);
			zip.CopyTo(fs);
			fs.Close();
		}
	}
}
