using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DravaTor
{
	/// <summary>
	/// A zip archive put together file by file and folder by folder (SharpZipLib), the entries
	/// named relative to a root folder; written by Save.
	/// </summary>
	public class ZipArchive
	{
		private string path, root;
		private ArrayList include = new ArrayList(), exclude = new ArrayList();

		public ZipArchive(string path, string root)
		{
			this.path = path;
			this.root = Full(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		public void IncludeFile(string file)
		{
			include.Add(Full(file));
		}

		/// <summary>
		/// The folder's files with its subfolders' files, as they are when Save runs.
		/// </summary>
		public void IncludeDirectory(string dir)
		{
			include.Add(Full(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
		}

		public void ExcludeFile(string file)
		{
			exclude.Add(Full(file));
		}

		public void Save()
		{
			ArrayList files = new ArrayList();
			foreach (string item in include)
			{
				if (!item.EndsWith(Path.DirectorySeparatorChar.ToString()))
					files.Add(item);
				else if (Directory.Exists(item))
					files.AddRange(Directory.GetFiles(item, "*", SearchOption.AllDirectories));
			}

			ZipOutputStream zip = new ZipOutputStream(File.Create(Full(path)));
			zip.SetLevel(6);
			foreach (string file in files)
			{
				if (exclude.Contains(file)) continue;
				ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.StartsWith(root) ? file.Substring(root.Length) : Path.GetFileName(file)));
				entry.DateTime = File.GetLastWriteTime(file);
				zip.PutNextEntry(entry);
				FileStream fs = File.OpenRead(file);
				fs.CopyTo(zip);
				fs.Close();
				zip.CloseEntry();
			}
			zip.Finish();
			zip.Close();
		}

		private static string Full(string p)
		{
			return Path.GetFullPath(p.Replace('\\', Path.DirectorySeparatorChar));
		}
	}
}
