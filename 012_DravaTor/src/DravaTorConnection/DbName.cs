using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace DravaTor
{
	/// <summary>
	/// Database and file names made from the names users give.
	/// </summary>
	public class DbName
	{
		/// <summary>
		/// A name without diacritics (č -> c).
		/// </summary>
		public static string RemoveDiacritics(string text)
		{
			if (text == null)
				return null;
			string d = text.Normalize(NormalizationForm.FormD);
			StringBuilder sb = new StringBuilder(d.Length);
			foreach (char c in d)
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					sb.Append(c);
			return sb.ToString().Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// A table or column name from a user's name: without diacritics, lower case, letters,
		/// digits and _ only ("Datum otevření" -> "datumotevreni"), with ng_ before it when asked.
		/// </summary>
		public static string Create(string name, bool ng_)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in RemoveDiacritics(name ?? "").ToLower())
				if (c >= 'a' && c <= 'z' || c >= '0' && c <= '9' || c == '_')
					sb.Append(c);
			return (ng_ ? "ng_" : "") + sb.ToString();
		}

		/// <summary>
		/// A form's table name cut to what the server allows, leaving room for "_history".
		/// </summary>
		public static string Truncate_Form(string name, DbDriver driver)
		{
			return Truncate(name, MaxLength(driver) - 8);
		}

		/// <summary>
		/// A column name cut to what the server allows.
		/// </summary>
		public static string Truncate_Column(string name, DbDriver driver)
		{
			return Truncate(name, MaxLength(driver));
		}

		private static int MaxLength(DbDriver driver)
		{
			switch (driver)
			{
				case DbDriver.SqlServer: return 128;
				case DbDriver.MySQL: return 64;
				case DbDriver.Firebird: return 31;
			}
			return 64;
		}

		private static string Truncate(string name, int length)
		{
			return name.Length > length ? name.Substring(0, length) : name;
		}

		/// <summary>
		/// Whether a column is one of the record's own: id, system, userid (the owner), id2, pid,
		/// pid2, pform.
		/// </summary>
		public static bool System(string column)
		{
			switch (column.ToLower())
			{
				case "id":
				case "system":
				case "userid":
				case "id2":
				case "pid":
				case "pid2":
				case "pform":
					return true;
			}
			return false;
		}

		public static string FileName(string name)
		{
			return FileName(name, true);
		}

		/// <summary>
		/// A name usable as a file name: characters a file name cannot hold become _, and
		/// diacritics go when asked.
		/// </summary>
		public static string FileName(string name, bool removeDiacritics)
		{
			if (name == null)
				return "";
			if (removeDiacritics)
				name = RemoveDiacritics(name);
			char[] invalid = Path.GetInvalidFileNameChars();
			StringBuilder sb = new StringBuilder(name.Length);
			foreach (char c in name)
				sb.Append(Array.IndexOf(invalid, c) != -1 || c == '\\' || c == '/' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' ? '_' : c);
			return sb.ToString();
		}
	}
}
