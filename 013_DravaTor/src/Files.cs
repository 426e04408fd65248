using System;
using System.Collections;
using System.Text;
using System.IO;
namespace DravaTor
{
	/// <summary>
	/// Zakladni obsahuje metody pro praci se soubory
	/// </summary>
	public class Files
	{
		/// <summary>
		/// Precte obsah souboru
		/// </summary>
		/// <param name="path">cesta k souboru</param>
		/// <returns>obsah souboru</returns>
		public static string Read(string path)
		{
			try
			{
				// Any error, such as a missing file, returns an empty string, so callers cannot
				// tell a failure from an empty file.
				StreamReader s = new StreamReader(path, System.Text.Encoding.Default);
				string body = s.ReadToEnd();
				s.Close();
				return body;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Precte radky souboru
		/// </summary>
		/// <param name="path">cesta k Souboru</param>
		/// <returns>Arralist radku ze souboru</returns>
		public static ArrayList ReadLines(string path)
		{
			ArrayList list = new ArrayList();
			try
			{
				StreamReader s = new StreamReader(path,System.Text.Encoding.Default);
				// Peek returns -1 at end of stream, so reading stops after the last line; on error
				// the lines read so far are returned.
				while (s.Peek() >= 0)
				{
					list.Add(s.ReadLine());
				}
				s.Close();
			}
			catch	{}
			return list;
		}

		/// <summary>
		/// precte binarni soubor
		/// </summary>
		/// <param name="path">cesta k souboru</param>
		/// <returns>stream souboru</returns>
		public static byte[] ReadStream(string path)
		{
			FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read);
			byte[] s = new byte[f.Length];
			// Reads the whole file in one call, so the file must fit in an int-sized buffer.
			f.Read(s, 0, Convert.ToInt32(f.Length));
			f.Close();
			return s;
		}

		/// <summary>
		/// zapise do souboru
		/// </summary>
		/// <param name="path">cesta k souboru</param>
		/// <param name="body">vlozeny obsah</param>
		public static void Write(string path, string body)
		{
			// CreateText overwrites any existing file.
			StreamWriter sw = File.CreateText(path);
			sw.Write(body);
			sw.Close();

		}

		/// <summary>
		/// prida novy radek do souboru
		/// </summary>
		/// <param name="path">cesta k souboru</param>
		/// <param name="text">vkladany text</param>
		public static void WriteLine(string path, string text)
		{
			// AppendText creates the file if it is missing and adds the text at its end.
			StreamWriter sw = File.AppendText(path);
			sw.WriteLine(text);
			sw.Close();
		}

		/// <summary>
		/// zapise do binarni souboru
		/// </summary>
		/// <param name="path">cesta k souboru</param>
		/// <param name="source">stream souboru</param>
		public static void WriteStream(string path, byte[] source)
		{
			FileStream f = new FileStream(path, FileMode.Create, FileAccess.Write);
			f.Write(source, 0, source.Length);
			f.Close();
			
		}
	
		/// <summary>
		/// metoda pro detekci velikosti souboru
		/// </summary>
		/// <param name="path">cesta k souboru</param>
		/// <returns>velikost</returns>
		public static double Size(string path)
		{
			try
			{
				// Opens the file only to read its length; any error, such as a missing file, gives
				// 0.
				FileStream file = new FileStream(path, FileMode.Open);
				double size = file.Length;				
				file.Close();
				return size;
				
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// prepocita velikost souboru
		/// </summary>
		/// <param name="n">velikost souboru</param>
		/// <returns>string formatovany</returns>
		public static string Size (double n)
		{
			// Thresholds are powers of 1024: 1536 gives "1.5 kB" and 3145728 gives "3 MB".
			if(n < 1024)
			{
				return n + " b";
			}
			else if(n >= 1024 && n < 1048576)
			{
				return Math.Round((n/1024),2) + " kB";
			}
			else if(n >= 1048576)
			{
				return Math.Round((n/1048576),2) + " MB";
			}
			else return "";
		}
	}
}
