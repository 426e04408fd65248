using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DravaTor
{
	/// <summary>
	/// The user-interface texts in one language, by index.
	///
	/// The texts are data the web application ships: one UTF-8 file per language in the web root's
	/// Config folder, Config/Dictionary.&lt;language&gt;.txt (Dictionary.en.txt, Dictionary.de.txt, ...),
	/// one text per line as "&lt;index&gt;&lt;TAB&gt;&lt;text&gt;"; other lines are ignored. A text
	/// is one line ("\r\n" inside it is written literally where the code replaces it); "{0}" and "@"
	/// are the placeholders of string.Format and User.Format where the code formats the text. An
	/// index missing in a language (or a language without a file) falls back to English; an index
	/// missing in English too gives "[index]". Files are read once per language and kept.
	/// </summary>
	public class DravaTorDictionary2
	{
		private static Hashtable cache = Hashtable.Synchronized(new Hashtable());

		private string language;
		private Hashtable texts, english;

		public DravaTorDictionary2(string language)
		{
			this.language = language == null || language.Length == 0 ? "en" : language;
			texts = Texts(this.language);
			english = Texts("en");
		}

		public string Language
		{
			get { return language; }
		}

		public string this[int index]
		{
			get
			{
				object text = texts[index];
				if (text == null) text = english[index];
				return text == null ? "[" + index + "]" : (string)text;
			}
		}

		public string this[Dictionaries index]
		{
			get { return this[(int)index]; }
		}

		private static Hashtable Texts(string language)
		{
			Hashtable texts = (Hashtable)cache[language];
			if (texts != null) return texts;

			texts = new Hashtable();
			string path = Path.Combine(Path.Combine(System.Config.RootPath, "Config"), "Dictionary." + language + ".txt");
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					int tab = line.IndexOf('\t');
					int index;
					if (tab > 0 && int.TryParse(line.Substring(0, tab), out index))
						texts[index] = line.Substring(tab + 1);
				}
			}
			cache[language] = texts;
			return texts;
		}
	}

	/// <summary>
	/// Names of some dictionary indices. The numbers are those the newer pages use for the same
	/// texts (ScriptDesigner/MailBuilder.cs, ScriptDesigner/MailBuilder_Page, ConfirmNewFile).
	/// </summary>
	public enum Dictionaries
	{
		Email = 492,
		FileA = 1201,
		Footer = 569,
		Form = 1202,
		Header = 570,
		ImageC = 108,
		Invalid = 1204,
		Message = 566,
		Subject = 936,
		UnableToRead = 1206
	}

	/// <summary>
	/// Multilingual texts as the application stores names: the text of the default language, then
	/// "#&lt;language&gt;:&lt;text&gt;" for each other language ("Monday#cs:Pondělí#de:Montag").
	/// </summary>
	public static class DravaTorDictionary
	{
		/// <summary>
		/// LEFT-TO-RIGHT EMBEDDING, kept before spaces of left-to-right text in right-to-left pages.
		/// </summary>
		public const string Unicode_LRE = "\u202A";

		private static Regex marker = new Regex("#([A-Za-z]{2,3}):");

		/// <summary>
		/// The text of this language, else the default text.
		/// </summary>
		public static string Translate(string text, string language)
		{
			if (text == null) return "";
			MatchCollection m = marker.Matches(text);
			if (m.Count == 0) return text;
			for (int i = 0; i < m.Count; i++)
			{
				if (m[i].Groups[1].Value == language)
				{
					int start = m[i].Index + m[i].Length;
					int end = i + 1 < m.Count ? m[i + 1].Index : text.Length;
					return text.Substring(start, end - start);
				}
			}
			return text.Substring(0, m[0].Index);
		}

		private static ArrayList Languages(string text)
		{
			ArrayList languages = new ArrayList();
			if (text != null)
				foreach (Match m in marker.Matches(text))
					if (!languages.Contains(m.Groups[1].Value)) languages.Add(m.Groups[1].Value);
			return languages;
		}

		private static string Default(string text)
		{
			if (text == null) return "";
			Match m = marker.Match(text);
			return m.Success ? text.Substring(0, m.Index) : text;
		}

		/// <summary>
		/// Every translation of the text (the default first), each once, joined by the separator.
		/// </summary>
		public static string TranslateToAllLanguages(string separator, string text)
		{
			ArrayList values = new ArrayList();
			values.Add(Default(text));
			foreach (string language in Languages(text))
			{
				string s = Translate(text, language);
				if (!values.Contains(s)) values.Add(s);
			}
			return string.Join(separator, (string[])values.ToArray(typeof(string)));
		}

		/// <summary>
		/// The non-empty terms joined by the separator, language by language when a term is
		/// multilingual (the result is multilingual then too).
		/// </summary>
		public static string JoinTerms(string separator, params object[] terms)
		{
			ArrayList languages = new ArrayList();
			foreach (object o in terms)
				foreach (string language in Languages(o == null ? null : o.ToString()))
					if (!languages.Contains(language)) languages.Add(language);

			StringBuilder sb = new StringBuilder(Join(separator, null, terms));
			foreach (string language in languages)
			{
				sb.Append('#');
				sb.Append(language);
				sb.Append(':');
				sb.Append(Join(separator, language, terms));
			}
			return sb.ToString();
		}

		private static string Join(string separator, string language, object[] terms)
		{
			StringBuilder sb = new StringBuilder();
			foreach (object o in terms)
			{
				string s = o == null ? "" : o.ToString();
				s = language == null ? Default(s) : Translate(s, language);
				if (s.Length == 0) continue;
				if (sb.Length != 0) sb.Append(separator);
				sb.Append(s);
			}
			return sb.ToString();
		}
	}
}
