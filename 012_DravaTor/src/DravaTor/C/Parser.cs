/*
 * Turns loosely typed values such as objects, DataTable cells and typed-in text into numbers,
 * dates and display strings (Parser), and into SQL literal and expression fragments (ParserSql).
 * Text dates are read with a fixed cs-CZ culture. Numbers are read with whichever decimal
 * separator the current thread culture uses. FormatValue is the central display path: the
 * FormatValue_* wrappers read a column's settings from a metadata row, and FormatValue then
 * dispatches on the control type and validation to the number, currency, date, time and link
 * formatters above it. ParserSql reuses Parser's parsing and escapes quotes by doubling them.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using SqlClient = System.Data.SqlClient;

namespace DravaTor.C
{
	public class Parser
	{
		#region HTML

		// Html
		public const string TimeSeparator = "<nobr><span style=\"visibility: hidden\">-</span>"; // Equal with the width of MINUS sign

		#endregion

		#region Fields

		// DateTimeFormat
		public const string DateFormat = "dd.MM.yyyy";
		/// <summary>
		/// "ddd" is the abbreviated day name in the culture passed to ToString; FormatDateTime
		/// splits the result at spaces to separate that day name from the date.
		/// </summary>
		public const string DateFormat_Prefix = "ddd dd.MM.yyyy";
		public const string TimeFormat = "HH:mm";
		public const string DateTimeFormat = "dd.MM.yyyy HH:mm";
		public const string DateTimeFormat_Prefix = "ddd dd.MM.yyyy HH:mm";

		// Format
		public const int FormatDataGrid = 0;
		/// <summary>
		/// Passed as FormatValue's format argument; besides grid-only rules, it picks which
		/// character of the column default the Image case reads (index 1 for the grid, 2 for
		/// detail).
		/// </summary>
		public const int FormatDetail = 1;

		#endregion

		#region ArrayList

		/// <summary>
		/// Calls ToString on every item, so a null item throws NullReferenceException.
		/// </summary>
		public static string[] ToArray(ArrayList array)
		{
			string[] NewArray = new string[array.Count];
			for (int i = 0; i < array.Count; i++)
			{
				NewArray[i] = array[i].ToString();
			}
			return NewArray;
		}
		/// <summary>
		/// Collects distinct values in first-seen order. For MultiListBox each cell is split on tab
		/// into several values, so rows "a\tb" and "b\tc" give a, b, c.
		/// </summary>
		public static string[] ToArray(DataTable data, string dbname, string type)
		{
			ArrayList NewArray = new ArrayList();
			for (int i = 0; i < data.Rows.Count; i++)
			{
				if (type == "MultiListBox")
				{
					// Convert.ToChar(9) is the tab character, the item separator that FormatValue
					// and ParserSql also use for multi-list values.
					string[] Array = data.Rows[i][dbname].ToString().Split(Convert.ToChar(9));
					for (int j = 0; j < Array.Length; j++)
					{
						if (!NewArray.Contains(Array[j])) NewArray.Add(Array[j]);
					}
				}
				else
				{
					if (!NewArray.Contains(data.Rows[i][dbname].ToString())) NewArray.Add(data.Rows[i][dbname].ToString());
				}
			}
			return ToArray(NewArray);
		}
		/// <summary>
		/// One entry per row, duplicates kept; a DBNull cell becomes "" through DBNull's ToString.
		/// </summary>
		public static string[] ToArray(DataTable data, string dbname)
		{
			string[] NewArray = new string[data.Rows.Count];
			for (int i = 0; i < NewArray.Length; i++)
			{
				NewArray[i] = data.Rows[i][dbname].ToString();
			}
			return NewArray;
		}
		/// <summary>
		/// Compares each cell's string form ordinally with text and stops at the first match.
		/// </summary>
		public static bool Contains(DataTable data, string dbname, string text)
		{
			for (int i = 0; i < data.Rows.Count; i++)
			{
				if (data.Rows[i][dbname].ToString() == text) return true;
			}
			return false;
		}

		#endregion

		#region String

		/// <summary>
		/// null gives ""; DBNull.Value also gives "" through its own ToString.
		/// </summary>
		public static string ToString(object o)
		{
			if (o == null) return "";
			return o.ToString();
		}
		/// <summary>
		/// An index at or past the end gives ""; a negative index throws.
		/// </summary>
		public static string ToString(string[] s, int i)
		{
			if (i < s.Length) return s[i];
			return "";
		}
		/// <summary>
		/// The separator is added only once Text is non-empty, so leading empty values vanish: ["",
		/// "a", ""] gives "a" followed by the separator.
		/// </summary>
		public static string ToString(DataTable data, string dbname, string type, string separator)
		{
			string[] Array = ToArray(data, dbname, type);
			string Text = "";
			for (int i = 0; i < Array.Length; i++)
			{
				if (Text != "") Text += separator;
				Text += Array[i]; 
			}   
			return Text;
		}
		/// <summary>
		/// Lowercases the result of ASCII.ToString and keeps only 0–9 and a–z; for example "ab-1 x"
		/// becomes "ab1x".
		/// </summary>
		public static string ToString_ASCII(object o)
		{
			string ResultText = "";
			string Text = ASCII.ToString(ToString(o)).ToLower();
			for (int i = 0; i < Text.Length; i++)
			{
				byte asciibyte = Convert.ToByte(Text[i]);
				try
				{
					if ((asciibyte>=48 && asciibyte<=57) || (asciibyte >= 97 && asciibyte <= 122)) ResultText += Text[i];
				}
				catch{}
			}
			return ResultText;
		}
		/// <summary>
		/// Comma-joins the column's values in view order; a value that does not parse as an int
		/// contributes 0.
		/// </summary>
		public static string ToString_Int32(DataView data, string dbname)
		{
			string Text = "";
			for (int i = 0; i < data.Count; i++)
			{
				if (Text != "") Text += ",";
				Text += ToInt32(data[i][dbname]).ToString();
			}   
			return Text;
		}
		public static string ToString_Int32(ArrayList array)
		{
			string Text = "";
			for (int i = 0; i < array.Count; i++)
			{
				if (Text != "") Text += ",";
				Text += ToInt32(array[i]).ToString();
			}   
			return Text;
		}
		/// <summary>
		/// Writes key=value pairs joined by "&amp;", in collection order; Get(i) returns all values
		/// under a key comma-joined.
		/// </summary>
		public static string ToString(NameValueCollection keys)
		{
			string Text = "";
			for (int i = 0; i < keys.Count; i++)
			{
				if (Text != "") Text += "&";
				Text += keys.GetKey(i) + "=" + keys.Get(i);
			}   
			return Text;
		}

		#endregion

		#region Int32

		/// <summary>
		/// Only the string "true", in any case, gives true; "1" or "yes" give false. A boxed bool
		/// true works because its ToString is "True".
		/// </summary>
		public static bool ToBool(object o)
		{
			if (o == null) return false;
			if (o.ToString().ToUpper() == "TRUE") return true;
			return false;
		}
		/// <summary>
		/// int.Parse uses the current culture; text such as "12.5", out-of-range values and any
		/// other parse failure all give 0.
		/// </summary>
		public static int ToInt32(object o)
		{
			if (o == null || o.ToString() == "") return 0;
			try
			{
				return int.Parse(o.ToString());
			}
			catch
			{
				return 0;
			}
		}
		/// <summary>
		/// Pads 0–9 to two digits ("7" becomes "07"); 10 and above are returned unchanged.
		/// </summary>
		public static string FormatInt32(object o)
		{
			int i = ToInt32(o);
			if (i < 10) return "0" + i;
			return i.ToString();
		}

		#endregion

		#region Double

		/// <summary>
		/// First character of the current thread culture's decimal separator; the number readers
		/// and formatters split and swap on it.
		/// </summary>
		private static char nds { get { return Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]; } }
		public static double ToDouble(object o)
		{
			if (o == null || o.ToString() == "") return 0;
			try
			{
				// Rewrites the other separator into the culture's own before parsing. Under a ','
				// culture "1.5" becomes "1,5" and parses as 1.5; under a '.' culture "1,5" becomes
				// "1.5". Any failure gives 0.
				return double.Parse(o.ToString().Replace(nds == '.' ? "," : ".", nds == '.' ? "." : ","));
			}
			catch
			{
				return 0;
			}
		}
		/// <summary>
		/// Groups the integer part in threes with spaces and always writes the fraction after a
		/// comma. With ',' as separator, ("-1234567,5", "EUR") traces to "1 234 567" + ",5" + "
		/// EUR", then gets the minus: "- 1 234 567,5 EUR".
		/// </summary>
		public static string FormatDouble(string text, string symbol, bool html)
		{
			if (text == "") return "";
			bool MinusSign = text.StartsWith("-");
			if (MinusSign) text = text.Substring(1);
			// The text must use the culture's own separator; with more than one separator p has
			// over two parts and the fraction is dropped.
			string[] p = text.Split(nds);
			text = "";
			for (int i = 0; i < p[0].Length; i++)
			{
				if (i != 0 && (p[0].Length - i) % 3 == 0) text += " ";
				text += p[0].Substring(i, 1);
			}
			if (p.Length == 2) text += "," + p[1];
			text = (text + " " + symbol).Trim();
			if (MinusSign) text = "- " + text;
			// nobr keeps the space-grouped number and its symbol on one line.
			if (html) return "<nobr>" + text + "</nobr>";
			return text;
		}

		#endregion

		#region Currency

		/// <summary>
		/// Like FormatDouble, but always writes exactly two decimals ("1234" becomes "1 234,00").
		/// German users get '.' as the group separator and everyone else a space.
		/// </summary>
		public static string FormatCurrency(string text, string symbol, bool html, User user)
		{
			if (text == "") return "";
			char DigitGroupSeparator;
			if (user.Language == "de") DigitGroupSeparator = '.';
			else DigitGroupSeparator = ' ';
			bool MinusSign = text.StartsWith("-");
			if (MinusSign) text = text.Substring(1);
			string[] p = text.Split(nds);
			// A fraction that rounds up to a whole unit carries into the integer part: with ',' as
			// separator "999,996" reads 0.996, which rounds to 1.00, so p[0] becomes "1000", p[1]
			// becomes "00", and the result is "1 000,00".
			if (p.Length == 2 && p[1].Length > 2 && Math.Round(ToDouble("0," + p[1]), 2) >= 1)
			{
				p[0] = IncrementDigits(p[0]);
				p[1] = "00";
			}
			text = "";
			for (int i = 0; i < p[0].Length; i++)
			{
				if (i != 0 && (p[0].Length - i) % 3 == 0) text += DigitGroupSeparator;
				text += p[0].Substring(i, 1);
			}
			if (p.Length == 2)
			{
				// Rounds a long fraction and strips the leading "0" and separator. For example
				// "0,104" rounds to 0.1, prints as "0,1", keeps "1" and is padded to "10"; "0,054"
				// gives "05".
				if (p[1].Length > 2) p[1] = Math.Round(ToDouble("0," + p[1]), 2).ToString().Replace("0" + nds.ToString(), "");
				text += "," + p[1].PadRight(2, '0');
			}
			else
			{
				text += ",00";
			}
			text = (text + " " + symbol).Trim();
			if (MinusSign) text = "- " + text;
			if (html) return "<nobr>" + text + "</nobr>";
			return text;
		}

		/// <summary>
		/// Adds one to a string of decimal digits with carry: "199" becomes "200", "999" becomes
		/// "1000" and "" becomes "1".
		/// </summary>
		private static string IncrementDigits(string digits)
		{
			char[] c = digits.ToCharArray();
			for (int i = c.Length - 1; i >= 0; i--)
			{
				if (c[i] < '9') { c[i]++; return new string(c); }
				c[i] = '0';
			}
			return "1" + new string(c);
		}
	
		#endregion

		#region DateTime

		// Time
		public static int Time2Int(object o)
		{
			// Reads "H:mm" as minutes. The sign comes from any '-' in the text rather than from
			// the hours, so "-0:30" gives -30 and "-1:30" gives -90. Text without exactly one ':'
			// gives 0.
			if (o.ToString() == "") return 0;
			string[] s = o.ToString().Split(':');
			if (s.Length != 2) return 0;
			int p = Math.Abs(ToInt32(s[0])) * 60 + ToInt32(s[1]);
			if (o.ToString().IndexOf("-") != -1) return -p;
			return p;
		}
		/// <summary>
		/// Inverse of Time2Int: -90 becomes "-01:30" and 90 becomes TimeSeparator + "01:30". The
		/// hidden minus lines positive times up with negative ones. Hours of 100 or more are not
		/// padded.
		/// </summary>
		public static string Int2Time(int n)
		{
			string t = FormatInt32(Math.Abs(n) / 60) + ":" + FormatInt32(Math.Abs(n) % 60);
			if (n < 0) return "-" + t;
			return TimeSeparator + t;
		}

		// DateTime
		public static CultureInfo DateCulture { get { return new CultureInfo("cs-CZ"); } }
		/// <summary>
		/// Monday of the current week, counting Monday as the first day. Sunday has DayOfWeek value
		/// 0, so the general formula would give the following day; Sunday therefore steps back six
		/// days instead.
		/// </summary>
		public static DateTime Monday()
		{
			DateTime date = DateTime.Now;
			if (date.DayOfWeek == DayOfWeek.Sunday) 
			{
				date = DateTime.Now;
				date = date.AddDays(-6);
				return date.Date;
			}
			date = DateTime.Now;
			date = date.AddDays(-(int)DateTime.Now.DayOfWeek + 1);
			return date.Date;
		}
		/// <summary>
		/// Same rule for a given date, with the time dropped: a Wednesday (value 3) moves back two
		/// days and a Sunday moves back six.
		/// </summary>
		public static DateTime Monday(DateTime date)
		{
			if (date.DayOfWeek == DayOfWeek.Sunday) return date.Date.AddDays(-6);
			return date.Date.AddDays(-(int)date.DayOfWeek + 1);
		}
		/// <summary>
		/// Reads a cs-CZ date with optional day arithmetic: "1.2.2024 + 3" gives 4.2.2024 and
		/// "10.1.2024 - 1,5" gives 8.1.2024 12:00. The left part is read recursively. Empty text
		/// throws, and so does a date part that cannot be parsed.
		/// </summary>
		public static DateTime ToDateTime(string text)
		{
			if (text == "") throw new Exception();
			if (text.IndexOf("+") == -1 && text.IndexOf("-") == -1) return DateTime.Parse(text, DateCulture);
			string[] p;
			if (text.IndexOf("+") != -1)
			{
				p = text.Split('+');
				return ToDateTime(p[0].Trim()).AddDays(ToDouble(p[1].Trim()));
			}
			p = text.Split('-');
			return ToDateTime(p[0].Trim()).AddDays(-ToDouble(p[1].Trim()));
		}

		/// <summary>
		/// A failed parse is not reported; d keeps default(DateTime), which is 1.1.0001 00:00.
		/// </summary>
		public static DateTime ToDateTime(string text, CultureInfo culture)
		{
			DateTime d;
			DateTime.TryParse(text, culture, DateTimeStyles.None, out d);
			return d;
		}
		/// <summary>
		/// A date as typed or stored: parsed whole first (so 2024-01-31 is a date), then as
		/// ToDateTime reads it (a date plus or minus days).
		/// </summary>
		public static DateTime ToDateTime2(string text)
		{
			DateTime d;
			if (DateTime.TryParse(text, DateCulture, DateTimeStyles.None, out d)) return d;
			// Reached only when the whole text is not a date; ToDateTime then throws on empty text
			// or an unreadable date part.
			return ToDateTime(text);
		}

		/// <summary>
		/// A colour given as "r,g,b", as #rrggbb or by name; Color.Empty for none or an invalid one.
		/// </summary>
		public static System.Drawing.Color ToColor(object o)
		{
			// null and blank both give Color.Empty.
			string s = o == null ? "" : o.ToString().Trim();
			if (s.Length == 0) return System.Drawing.Color.Empty;
			try
			{
				// For "r,g,b" input such as "255, 0,128", unreadable parts become 0. Fewer than
				// three parts, or a component outside 0–255, throws inside the try and gives
				// Color.Empty.
				if (s.IndexOf(',') != -1)
				{
					string[] rgb = s.Split(',');
					return System.Drawing.Color.FromArgb(ToInt32(rgb[0].Trim()), ToInt32(rgb[1].Trim()), ToInt32(rgb[2].Trim()));
				}
				// FromHtml accepts #rrggbb and known colour names; anything it rejects falls to
				// the catch.
				return System.Drawing.ColorTranslator.FromHtml(s);
			}
			catch
			{
				return System.Drawing.Color.Empty;
			}
		}

		/// <summary>
		/// A colour as HTML writes it ("" for none).
		/// </summary>
		public static string ToString(System.Drawing.Color c)
		{
			// ToHtml writes a known colour by its name and any other colour as #RRGGBB, so the
			// result reads back through ToColor.
			return c.IsEmpty ? "" : System.Drawing.ColorTranslator.ToHtml(c);
		}

		/// <summary>
		/// The items joined by the separator.
		/// </summary>
		public static string Join(string separator, IEnumerable values)
		{
			// The separator is added only after something has been appended, so leading null or
			// empty items leave no separator: ",", [null, "a", "b"] gives "a,b".
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (object o in values)
			{
				if (sb.Length != 0) sb.Append(separator);
				sb.Append(o);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The text with its first letter, or with firstLetter false all of it, in capitals.
		/// </summary>
		public static string ToUpper(string value, bool firstLetter)
		{
			// Uses the current culture's casing rules; null and "" both give "".
			if (value == null || value.Length == 0) return "";
			return firstLetter ? value.Substring(0, 1).ToUpper() + value.Substring(1) : value.ToUpper();
		}

		/// <summary>
		/// The text cut to at most length characters.
		/// </summary>
		public static string Substring(string value, int length)
		{
			// "abcdef" cut to 3 gives "abc"; shorter text is returned as is; a null value throws.
			return value.Length > length ? value.Substring(0, length) : value;
		}

		/// <summary>
		/// The week of the year (ISO 8601: weeks from Monday, week 1 holds 4 January).
		/// </summary>
		public static int ToWeek(DateTime date)
		{
			DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(date);
			// Monday to Wednesday are moved to Thursday to Saturday of the same week.
			// Calendar.GetWeekOfYear with FirstFourDayWeek can differ from ISO numbering around
			// New Year, but agrees with it from Thursday on. For example, Tuesday 31.12.2024 is
			// read as 3.1.2025, which is week 1.
			if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday) date = date.AddDays(3);
			return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
		}

		/// <summary>
		/// The week with its year, as 05/2024 (the year the week belongs to).
		/// </summary>
		public static string FormatWeek(DateTime date)
		{
			int week = ToWeek(date);
			// Week 1 falling in December belongs to the next year, and week 52 or 53 in January to
			// the previous one. So 31.12.2024 gives "01/2025" and Friday 1.1.2021 gives "53/2020".
			int year = week == 1 && date.Month == 12 ? date.Year + 1 : week >= 52 && date.Month == 1 ? date.Year - 1 : date.Year;
			return FormatInt32(week) + "/" + year;
		}

		/// <summary>
		/// The date plus ('+') or minus ('-') the number of days.
		/// </summary>
		public static DateTime Add(DateTime date, char operation, string days)
		{
			// Any operation other than '-' adds; text that does not parse counts as 0 days.
			double n = ToDouble(days);
			return date.AddDays(operation == '-' ? -n : n);
		}

		/// <summary>
		/// A date as an object: the DateTime given or read from the text, DBNull for none.
		/// </summary>
		public static object ToDate(object o)
		{
			// A DateTime comes back unchanged. null or blank gives DBNull.Value. Unreadable text
			// throws from ToDateTime2.
			if (o is DateTime) return o;
			string s = o == null ? "" : o.ToString().Trim();
			if (s.Length == 0) return DBNull.Value;
			return ToDateTime2(s);
		}

		// Format DateTime
		public enum Format { Date_Prefix, Time_Separator, DateTime_Prefix, Auto, DayAndDate, Default, Line, Mail, None, Time, WithDayPrefix, ShortDate = 64, ShortTime = 128 }
		/// <summary>
		/// Parses with the current culture and drops the time. A null o throws, because the check
		/// is outside the try; a failed parse gives "".
		/// </summary>
		public static string FormatDate(object o)
		{
			// formatovat datum dd.MM.yyyy
			if (o.ToString() == "") return ""; 
			string NewText;
			try
			{
				NewText = DateTime.Parse(o.ToString()).ToString(DateFormat);
			}
			catch
			{
				NewText = "";
			}
			return NewText;
		}
		/// <summary>
		/// Goes through ToDateTime, so picker text may carry "+ n" or "- n" days and is read as
		/// cs-CZ.
		/// </summary>
		public static string FormatDate_Picker(string text)
		{
			if (text == "") return "";
			string NewText;
			try
			{
				NewText = ToDateTime(text).ToString(DateFormat);
			}
			catch
			{
				NewText = "";
			}
			return NewText;
		}
		/// <summary>
		/// Parses with the current culture and keeps only HH:mm; a failed parse gives "".
		/// </summary>
		public static string FormatTime(object o)
		{
			// formatovat cas HH:mm
			if (o.ToString() == "") return ""; 
			string NewText;
			try
			{
				NewText = DateTime.Parse(o.ToString()).ToString(TimeFormat);
			}
			catch
			{
				NewText = "";
			}
			return NewText;
		}
		/// <summary>
		/// Like FormatDate_Picker, but keeps the time of day.
		/// </summary>
		public static string FormatTime_Picker(string text)
		{
			if (text == "") return text;
			string NewText;
			try
			{
				NewText = ToDateTime(text).ToString(TimeFormat);
			}
			catch
			{
				NewText = "";
			}
			return NewText;
		}
		/// <summary>
		/// A midnight time is left out: "1.2.2024 0:00" gives "01.02.2024", while any other time
		/// stays in.
		/// </summary>
		public static string FormatDateTime(object o)
		{
			// formatovat datum a cas dd.MM.yyyy HH:mm
			if (o.ToString() == "") return ""; 
			string NewText;
			try
			{
				NewText = DateTime.Parse(o.ToString()).ToString(DateTimeFormat).Replace(" 00:00", "");
			}
			catch
			{
				NewText = "";
			}
			return NewText;
		}
		public static string FormatDateTime(object o, User user)
		{
			return FormatDateTime(o, false, user);
		}
		/// <summary>
		/// All formatting here is done by User.FormatDateTime, always with Format.Default and
		/// without HTML.
		/// </summary>
		public static string FormatDateTime(object o, bool weekNumber, User user)
		{
			return user.FormatDateTime(o, weekNumber, Format.Default, false);
		}
		/// <summary>
		/// Only Date_Prefix, Time_Separator and DateTime_Prefix produce output; any other format,
		/// and any parse or index error, gives "".
		/// </summary>
		public static string FormatDateTime(object o, Format format, bool html, User user)
		{
			if (o.ToString() == "") return ""; 
			try
			{
				switch (format)
				{
					case Format.Date_Prefix: // ddd dd.MM.yyyy
						// Splits the date into the day abbreviation and the date. In HTML the day
						// name sits in a span whose width is user.DayPrefixWidth, so dates line up
						// in a column.
						string[] Text = DateTime.Parse(o.ToString()).ToString(DateFormat_Prefix, user.Culture).Split(' ');
						if (html) return "<span style=\"width:" + user.DayPrefixWidth + "px\">" + Text[0] + "</span>" + Text[1];
						else return Text[0] + " " + Text[1];
					case Format.Time_Separator:
						// The value is treated as "H:mm" text, not parsed as a date: "-1:5" gives
						// "-01:05". A missing ':' throws and ends in "".
						string[] Time = o.ToString().Split(':');
                        string time = FormatInt32(Math.Abs(ToInt32(Time[0]))) + ":" + FormatInt32(Time[1]);
						if (o.ToString().IndexOf("-") == 0) return "-" + time;
						if (html) return TimeSeparator + time;
						else return time;
					case Format.DateTime_Prefix:
						// Joins the prefixed date with FormatTime's HH:mm, then removes a midnight
						// " 00:00".
						return (FormatDateTime(o, Format.Date_Prefix, html, user) + " " + FormatTime(o)).Trim().Replace(" 00:00", "");
				}
			}
			catch
			{}
			return "";
		}

		#endregion

		#region Value

		/// <summary>
		/// Formats one stored value for display, first by control type and then, for TextBox and
		/// AutoSum, by validation. A type it does not list passes s through unchanged apart from
		/// the final space step. A dbname of "password" is always masked.
		/// </summary>
		public static string FormatValue(int format, string s, string dbname, string type, string validation, string symbol, bool dayPrefix, bool time, bool editmode, string def, bool html, bool picker, User user, DbConnection conn)
		{
			switch (type)
			{
				case "TextBox":
					if (dbname == "password") return "*****";
					switch (validation)
					{
						case "Double":
							s = FormatDouble(s, symbol, html);
							break;
						case "Currency":
							s = FormatCurrency(s, symbol, html, user);
							break;
						case "Date":
							if (dayPrefix)
							{
								if (time) s = FormatDateTime(s, Format.DateTime_Prefix, html, user);
								else s = FormatDateTime(s, Format.Date_Prefix, html, user);
							}
							else
							{
								if (time) s = FormatDateTime(s);
								else s = FormatDate(s);
							}
							if (s != "" && html) s = "<nobr>" + s + "</nobr>";
							break;
						case "Time":
							// Time values are reformatted only in the grid; detail views show the
							// stored text.
							if (format == FormatDataGrid) s = FormatDateTime(s, Format.Time_Separator, html, user); // separatorem je MINUS (pouze prazdne misto)
							break;
						case "eMail":
							// The address is HTML-encoded both in href and in the visible text.
							if (html) s = "<a class=Link onmousedown=\"" + Client.CancelBubble() + "\" href=\"mailto:" + HttpUtility.HtmlEncode(s) + "\">" + HttpUtility.HtmlEncode(s) + "</a>";
							break;
						case "URL":
							if (html)
							{
								// Only addresses IsLinkUrl accepts become links opening in a new
								// window; anything else is shown as encoded text.
								if (IsLinkUrl(s)) s = "<a class=Link onmousedown=\"" + Client.CancelBubble() + "\" href=\"" + HttpUtility.HtmlEncode(s) + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(s) + "</a>";
								else s = HttpUtility.HtmlEncode(s);
							}
							break;
					}
					break;
				case "TextArea":
					if (html) s = HttpUtility.HtmlEncode(s).Replace("\r\n", "<br>");
					else s = s.Replace("\r\n", "\n");
					break;
				case "ListBox":
				case "ComboBox":
					s = user.Translate(s);
					break;
				case "MultiListBox":
					// A tab-separated multi-list shows one item per line in HTML detail and as a
					// comma list everywhere else.
					if (format == FormatDetail && html) s = s.Replace(Convert.ToChar(9).ToString(), "<br>");
					else s = s.Replace(Convert.ToChar(9).ToString(), ", ");
					break;
				case "Radio":
					s = user.Translate(s);
					break;
				case "CheckBox":
                    // In an editable grid the value shows as a disabled checkbox. It is checked
                    // when the value equals the column default.
                    if (editmode && format == FormatDataGrid && html)
                    {
                        if (s == def) s = "<input value=\"" + s + "\" class=HtmlCheckBox type=checkbox checked=checked disabled/>";
                        else s = "<input value=\"" + s + "\" class=HtmlCheckBox type=checkbox disabled/>";
					}
					else
					{
						s = user.Translate(s);
					}
					break;
				case "File":
					s = Attachment.FILE(ToInt32(s), false, picker, user, conn);
					break;
				case "Image":
                    int FirstValue = 0;
					switch (format)
					{
						case FormatDataGrid:
							try
							{
								// The digit at index 1 of the default (index 2 in the detail case)
								// chooses the renderer: non-zero gives Attachment.IMG and zero
								// gives Attachment.FILE. A default too short or not a digit leaves
								// 0 and so gives FILE.
								FirstValue = ToInt32(def.Substring(1, 1));
							}
							catch{}
							if (FirstValue == 0) s = Attachment.FILE(ToInt32(s), false, picker, user, conn);
							else s = Attachment.IMG(ToInt32(s), false, picker, null, 0, 0, null, user, conn);
							break;
						case FormatDetail:
							try
							{
								FirstValue = ToInt32(def.Substring(2, 1));
							}
							catch{}
							if (FirstValue == 0) s = Attachment.FILE(ToInt32(s), true, picker, user, conn);
							else s = Attachment.IMG(ToInt32(s), false, picker, null, 0, 0, null, user, conn);
							break;
					}
					break;
				case "DatePicker":
					if (dayPrefix)
					{
						if (time) s = FormatDateTime(s, Format.DateTime_Prefix, html, user);
						else s = FormatDateTime(s, Format.Date_Prefix, html, user);
					}
					else
					{
						if (time) s = FormatDateTime(s);
						else s = FormatDate(s);
					}
					if (s != "" && html) s = "<nobr>" + s + "</nobr>";
					break;
				case "AutoSum":
					switch (validation)
					{
						case "Double":
							s = FormatDouble(s, symbol, html);
							break;
						case "Currency":
							s = FormatCurrency(s, symbol, html, user);
							break;
					}
					break;
			}
			// Each pair of spaces becomes two &nbsp; so HTML does not collapse runs of spaces;
			// single spaces stay.
			if (html) s = s.Replace("  ", "&nbsp;&nbsp;");
			return s;
		}

		/// <summary>
		/// Text with no ':' counts as a relative link. A '/', '?' or '#' before the first ':' means
		/// that colon is not a scheme separator ("page?t=10:30" is accepted). Otherwise only http,
		/// https, ftp and mailto are accepted, so "javascript:x" is not.
		/// </summary>
		private static bool IsLinkUrl(string url)
		{
			int colon = url.IndexOf(':');
			if (colon == -1) return true;
			int other = url.IndexOfAny(new char[] { '/', '?', '#' });
			if (other != -1 && other < colon) return true;
			string scheme = url.Substring(0, colon).Trim().ToLower();
			return scheme == "http" || scheme == "https" || scheme == "ftp" || scheme == "mailto";
		}

		public static string FormatValue(int format, DataRow drv, string dbname, string type, string validation, string symbol, bool dayPrefix, bool time, bool editmode, string def, bool visible, bool allowModify, bool html, bool picker, User user, DbConnection conn)
		{
			int UserID = ToInt32(drv["user"]);
			// The value shows if the column is visible, the user is an administrator, the row has
			// no owner (a "user" value of 0, empty or unreadable), the row is the user's own, or
			// modifying is allowed; otherwise "". drv must have a "user" column.
			if (visible || user.Administrator || UserID == 0 || UserID == user.ID || allowModify) return FormatValue(format, drv[dbname].ToString(), dbname, type, validation, symbol, dayPrefix, time, editmode, def, html, picker, user, conn);
			return "";
		}
		public static string FormatValue_DataGrid(string s, DataRow GridColumn, bool picker, User user, DbConnection conn)
		{
			// Reads every setting from the column's metadata row and always renders HTML.
			return FormatValue(FormatDataGrid, s, GridColumn["dbname"].ToString(), GridColumn["type"].ToString(), GridColumn["validation"].ToString(), GridColumn["symbol"].ToString(), ToBool(GridColumn["dayprefix"]), ToBool(GridColumn["time"]), ToBool(GridColumn["editmode"]), GridColumn["default"].ToString(), true, picker, user, conn);
		}
		public static string FormatValue_Detail(DataRow drv, DataRowView DetailColumn, bool allowModify, bool html, User user, DbConnection conn)
		{
			return FormatValue(FormatDetail, drv, DetailColumn["dbname"].ToString(), DetailColumn["type"].ToString(), DetailColumn["validation"].ToString(), DetailColumn["symbol"].ToString(), ToBool(DetailColumn["dayprefix"]), ToBool(DetailColumn["time"]), ToBool(DetailColumn["editmode"]), DetailColumn["default"].ToString(), ToBool(DetailColumn["visible"]), allowModify, html, false, user, conn);
		}
		public static string FormatValue_Calendar(string s, DataRowView GridColumn, User user, DbConnection conn)
		{
			// Same as the grid form but reads the control type from "type1", with no picker.
			return FormatValue(FormatDataGrid, s, GridColumn["dbname"].ToString(), GridColumn["type1"].ToString(), GridColumn["validation"].ToString(), GridColumn["symbol"].ToString(), ToBool(GridColumn["dayprefix"]), ToBool(GridColumn["time"]), ToBool(GridColumn["editmode"]), GridColumn["default"].ToString(), true, false, user, conn);
		}
		public static string FormatValue_CalendarDetail(string s, DataRowView GridColumn, User user, DbConnection conn)
		{
			return FormatValue(FormatDetail, s, GridColumn["dbname"].ToString(), GridColumn["type1"].ToString(), GridColumn["validation"].ToString(), GridColumn["symbol"].ToString(), ToBool(GridColumn["dayprefix"]), ToBool(GridColumn["time"]), ToBool(GridColumn["editmode"]), GridColumn["default"].ToString(), true, false, user, conn);
		}

		#endregion
	}

	/// <summary>
	/// Builds SQL text by embedding values as literals, with single quotes doubled. The N prefix
	/// marks a Unicode string literal for SQL Server.
	/// </summary>
	public class ParserSql
	{
		#region Driver-aware forms
		public static string ToString(object o)
		{
			return ToString(o, false);
		}
		public static string ToString(object o, DbDriver driver)
		{
			return ToString(o, driver == DbDriver.SqlServer);
		}
		/// <summary>
		/// A LIKE pattern of the text, with % before it (anyStart) and after it (anyEnd).
		/// </summary>
		public static string ToString(string text, bool anyStart, bool anyEnd, DbDriver driver)
		{
			// ("ab'c", true, true, SqlServer) gives N'%ab''c%'.
			return (driver == DbDriver.SqlServer ? "N" : "") + "'" + (anyStart ? "%" : "") + Parser.ToString(text).Replace("'", "''") + (anyEnd ? "%" : "") + "'";
		}
		public static string ToString(object o, int ope, string type, string dbname, DbDriver driver)
		{
			// ope 3 or 4 makes the literal a LIKE pattern.
			return ToString(o, ope, type, dbname, driver == DbDriver.SqlServer);
		}
		/// <summary>
		/// The column's values in newdata (a list column holds several) as a list for IN (...);
		/// "NULL" when there are none.
		/// </summary>
		public static string ToString(DataTable newdata, string type, string validation, string dbname, string[] dateFormat, DbDriver driver)
		{
			// Values are distinct (through Parser.ToArray) and converted by the category
			// DbType.GetType returns. A date value that fails to parse, empty ones included, is
			// skipped. With nothing left the result is "NULL", so "IN (NULL)" stays valid and
			// matches no row.
			string[] Array = Parser.ToArray(newdata, dbname, type);
			string Text = "";
			for (int i = 0; i < Array.Length; i++)
			{
				string value;
				switch (DbType.GetType(type, validation))
				{
					case "Integer": value = Parser.ToInt32(Array[i]).ToString(); break;
					case "Double": value = ToDouble(Array[i]); break;
					case "Date":
						try
						{
							value = ToDateTime(Parser.ToDateTime(Array[i]), dateFormat, driver);
						}
						catch
						{
							continue;
						}
						break;
					default: value = ToString(Array[i], driver); break;
				}
				if (Text != "") Text += ", ";
				Text += value;
			}
			if (Text == "") return "NULL";
			return Text;
		}
		/// <summary>
		/// A date literal: in the connection's DateFormat() (dateFormat[0] for a date, [1] with
		/// time) for a server, #MM/dd/yyyy HH:mm:ss# for Access and the row-filter formats.
		/// </summary>
		public static string ToDateTime(DateTime d, string[] dateFormat, DbDriver driver)
		{
			// The time is written only when it is not exactly midnight.
			bool time = d.TimeOfDay != TimeSpan.Zero;
			switch (driver)
			{
				case DbDriver.Access:
				case DbDriver.Text:
				case DbDriver.DataView:
					// Invariant culture keeps '/' literal: 5.3.2024 14:00 gives #03/05/2024
					// 14:00:00#.
					return "#" + d.ToString(time ? "MM/dd/yyyy HH:mm:ss" : "MM/dd/yyyy", CultureInfo.InvariantCulture) + "#";
			}
			if (dateFormat == null)
				dateFormat = new DbConnection("Driver=" + driver).DateFormat();
			return "'" + d.ToString(dateFormat[time ? 1 : 0], CultureInfo.InvariantCulture) + "'";
		}
		/// <summary>
		/// The condition from &lt;= expression &lt; to.
		/// </summary>
		public static string Date(string expression, DateTime from, DateTime to, string[] dateFormat, DbDriver driver)
		{
			// A half-open range: from 1.3.2024 to 1.4.2024 selects all of March, including times
			// on 31 March.
			return "(" + expression + " >= " + ToDateTime(from, dateFormat, driver) + " AND " + expression + " < " + ToDateTime(to, dateFormat, driver) + ")";
		}
		/// <summary>
		/// The expression's date without the time.
		/// </summary>
		public static string Date(string expression, string[] dateFormat, DbDriver driver)
		{
			switch (driver)
			{
				case DbDriver.MySQL: return "DATE(" + expression + ")";
				case DbDriver.Firebird: return "CAST(" + expression + " AS DATE)";
			}
			// Style 112 writes yyyymmdd into varchar(8), which drops the time; casting back gives
			// the date at midnight.
			return "CAST(CONVERT(varchar(8), " + expression + ", 112) AS datetime)";
		}
		public static string Year(string expression, DbDriver driver)
		{
			// Firebird has no YEAR() function, so it uses EXTRACT.
			if (driver == DbDriver.Firebird) return "EXTRACT(YEAR FROM " + expression + ")";
			return "YEAR(" + expression + ")";
		}
		/// <summary>
		/// Year and week as one number: yyyyww.
		/// </summary>
		public static string Week(string expression, DbDriver driver)
		{
			switch (driver)
			{
				// MySQL's YEARWEEK mode 3 counts weeks from Monday, ISO style; the other two build
				// the number as year * 100 + week, so week 5 of 2024 gives 202405.
				case DbDriver.MySQL: return "YEARWEEK(" + expression + ", 3)";
				case DbDriver.Firebird: return "(EXTRACT(YEAR FROM " + expression + ") * 100 + EXTRACT(WEEK FROM " + expression + "))";
			}
			return "(YEAR(" + expression + ") * 100 + DATEPART(wk, " + expression + "))";
		}
		/// <summary>
		/// Year and month as one number: yyyymm.
		/// </summary>
		public static string YearMonth(string expression, DbDriver driver)
		{
			// March 2024 gives 202403.
			if (driver == DbDriver.Firebird) return "(EXTRACT(YEAR FROM " + expression + ") * 100 + EXTRACT(MONTH FROM " + expression + "))";
			return "(YEAR(" + expression + ") * 100 + MONTH(" + expression + "))";
		}
		#endregion

		/// <summary>
		/// O'Neil gives 'O''Neil'; null gives ''.
		/// </summary>
		public static string ToString(object o, bool N)
		{
			return (N ? "N" : "") + "'" + Parser.ToString(o).Replace("'", "''") + "'";
		}
		public static string ToString_ExpressionBuilder(object o, int ope)
		{
			bool Like = ope == 3 || ope == 4;
			// ope 3 or 4 wraps the text in %; no N prefix is written.
			return "'" + (Like ? "%" : "") + o.ToString().Replace("'", "''") + (Like ? "%" : "") + "'";
		}
		public static string ToString(object o, int ope, string type, string dbname, bool N)
		{
			bool Like = ope == 3 || ope == 4;
			string Text = (o.ToString().Replace("'", "''"));
			if (type == "MultiListBox")
			{
				// Multi-list cells are tab-separated, so a LIKE search matches a whole item: the
				// cell equal to the text, or the text as the first, last or a middle item. The
				// first literal carries no column or operator of its own; the three after it are
				// complete OR'ed LIKE conditions on dbname.
				if (Like) return (N ? "N" : "") + "'" + Text + "' OR " + dbname + " LIKE " + (N ? "N" : "") + "'" + Text + "\t%' OR " + dbname + " LIKE " + (N ? "N" : "") + "'%\t" + Text + "' OR " + dbname + " LIKE " + (N ? "N" : "") + "'%\t" + Text + "\t%'";
			}
			return (N ? "N" : "") + "'" + (Like ? "%" : "") + Text + (Like ? "%" : "") + "'";
		}
		public static string InQueryToString(DataTable data, ColumnInfo ci)
		{
			// Distinct values of the column, formatted by ci.DbType; "NULL" when there are none.
			string[] Array = Parser.ToArray(data, ci.DbName, ci.Type);
			string Text = "";
			for (int i = 0; i < Array.Length; i++)
			{
				if (Text != "") Text += ", ";
				switch (ci.DbType)
				{
					case "String": Text += ToString(Array[i], true); break;
					case "Integer": Text += Parser.ToInt32(Array[i]); break;
					case "Double": Text += ToDouble(Array[i]); break;
					case "Date": Text += ToDateTime(Array[i]); break;
				}
			}
			if (Text == "") return "NULL";
			return Text;
		}

		public static string ToDouble(object o)
		{
			return Parser.ToDouble(o).ToString().Replace(",", ".");
		}
		public static string ToDateDbName(string dbname)
		{
			// The CONVERT style code comes from Application["DateFormatCode"]; varchar(10) keeps
			// the date and drops the time.
			return "CAST(CONVERT(varchar(10), " + dbname + ", " + HttpContext.Current.Application["DateFormatCode"] + ") AS datetime)";
		}
		public static string ToDateTime(object o)
		{
			// "" gives NULL, and so do text that does not parse and any year before 1900, such as
			// DateTime.MinValue.
			if (o.ToString() == "") return "NULL";
			DateTime d;
			if (o is DateTime) d = (DateTime)o;
			else
			{
				try
				{
					d = DateTime.Parse(o.ToString());
				}
				catch
				{
					return "NULL";
				}
			}
			if (d.Year < 1900) return "NULL";
			// Application["DateTimeFormat"] is used as a composite format string with d as {0}; a
			// midnight " 00:00" is then removed.
			return "'" + string.Format((string)(HttpContext.Current.Application["DateTimeFormat"]), d).Replace(" 00:00", "") + "'";
		}
		public static string ToDateTime_QueryBuilder(string text)
		{
			DateTime dt;
			try
			{
				// Parser.ToDateTime allows "+ n" and "- n" days; on failure the result is "", not
				// NULL.
				dt = Parser.ToDateTime(text);
			}
			catch
			{
				return "";
			}
			return "'" + string.Format((string)(HttpContext.Current.Application["DateTimeFormat"]), dt).Replace(" 00:00", "") + "'";
		}
		public static string ToDateTime_ExpressionBuilder(string text)
		{
			DateTime dt;
			try
			{
				dt = Parser.ToDateTime(text);
			}
			catch
			{
				return "";
			}
			// No culture is given, so '/' in the pattern becomes the current culture's date
			// separator; a midnight time is left out.
			return "#" + dt.ToString("MM/dd/yyyy HH:mm").Replace(" 00:00", "") + "#";
		}
	}
}
