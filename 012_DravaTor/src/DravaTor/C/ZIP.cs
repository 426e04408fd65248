/*
 * Packs files into a temporary zip archive and extracts an archive into the folder that holds it.
 * Pack keeps only each input's file name and streams it in 4096-byte chunks at compression level
 * 6. Extract writes each entry under the archive's folder and skips any entry whose resolved path
 * leaves that folder, as checked by IsInFolder. It avoids overwriting existing files by prefixing
 * underscores, then renames files so that all extracted files share one prefix.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DravaTor.C
{
	public class ZIP
	{
		public static String Pack(string[] path)
		{
			// The archive is written to a fresh temp file, and that path is returned to the
			// caller.
			string strArchiveName = Path.GetTempFileName();
  
			ZipOutputStream zf = new ZipOutputStream(File.Create(strArchiveName));
			zf.SetLevel(6);// 0 - store only to 9 - means best compression 
			int fc = path.Length;
  
			for (int i =0;i < fc; i++) 
			{
				FileStream s = File.OpenRead(path[i]);
				// Only the file name is stored, so the inputs' folder structure is not kept in the
				// archive.
				zf.PutNextEntry(new ZipEntry(Path.GetFileName(path[i])));
      
				byte[] b = new byte[4096];
				int n = s.Read(b,0,b.Length);
				zf.Write(b,0,n);
				// Reading continues until the byte count reaches the stream length; an empty file
				// gives n = 0 against a length of 0, so only a zero-length write happens.
				while (n < s.Length)
				{
					int k = s.Read( b,0,b.Length );
					zf.Write( b,0,k );
					n += k;
				}
				s.Close();
			}
			zf.Finish();
			zf.Close();

			return strArchiveName;
		}

		public static String[] Extract(string path)
		{
			ArrayList arFile = new ArrayList();
			ArrayList arCopy = new ArrayList();
			string strCopy = "";

			// This is the archive's folder including its trailing backslash; with no backslash
			// LastIndexOf returns -1, so this is empty and paths resolve against the current
			// directory.
			String zipUri = path.Substring(0, path.LastIndexOf("\\")+1);
   
			ZipInputStream s = new ZipInputStream(File.OpenRead(path));
			ZipEntry theEntry;
			while ((theEntry = s.GetNextEntry()) != null)
			{
				if (theEntry.Name != "" && theEntry.Name != null && IsInFolder(zipUri, zipUri + theEntry.Name))
				{
					if (theEntry.IsDirectory)
					{
						Directory.CreateDirectory(Path.GetFullPath(zipUri + theEntry.Name));
						continue;
					}
					string strSubject = "";
					// Underscores are added until the name is free: if a.txt exists the entry
					// becomes _a.txt, or __a.txt if that exists too.
					while (File.Exists(zipUri + strSubject + theEntry.Name))
						strSubject += "_";

					// strCopy ends up as the longest prefix used by any entry.
					if (strSubject.Length > strCopy.Length)
						strCopy = strSubject;

					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipUri + strSubject + theEntry.Name)));
					FileStream streamWriter = File.Create(zipUri + strSubject + theEntry.Name);
				
					byte[] data = new byte[4096];
					while (true)
					{
						int size = s.Read(data, 0, data.Length);
						if (size > 0)
						{
							streamWriter.Write(data, 0, size);
						}
						else
						{
							break;
						}
					}				
					streamWriter.Close();

					arFile.Add(theEntry.Name);
					arCopy.Add(strSubject);
				}
			}
			s.Close();

			string[] ar = DravaTor.C.Parser.ToArray(arFile);
			// Files are moved to the longest prefix so that all results share it. With a.txt
			// already present and b.txt not, the entries land as _a.txt and b.txt, strCopy is "_",
			// and b.txt is moved to _b.txt.
			for (int i = 0; i < ar.Length; i++)
			{
				//preluhavat nazvy
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipUri + strCopy + ar[i])));
				if (arCopy[i].ToString() != strCopy)
					File.Move(zipUri + arCopy[i] + ar[i], zipUri + strCopy + ar[i]);
    			ar[i] = zipUri + strCopy + ar[i];
			} 

			return ar;
		}

		private static bool IsInFolder(string folder, string file)
		{
			// An empty folder stands for the current directory; the root gets a trailing separator
			// so that C:\dl does not match C:\dl2\x.
			string root = Path.GetFullPath(folder.Length == 0 ? "." : folder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(file);
			// The result is true only for paths strictly below the root, compared
			// case-insensitively; an entry such as ..\x resolves outside the root and is skipped.
			return full.Length > root.Length
				&& String.Compare(full, 0, root, 0, root.Length, true) == 0;
		}
	}
}
