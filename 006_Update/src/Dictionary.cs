/*
 * Returns button captions in Czech, English, German or French, chosen by a language code; French
 * text first has a few HTML entities turned into accented letters.
 */
using System;

namespace Update
{
	public class Dictionary
	{
		public static string tofr(string s)
		{
			// Strings with no ampersand cannot hold an entity, so they are returned unchanged.
			if (s.IndexOf("&")==-1) return s;

			// Each entity becomes the Unicode character with the given code point, matching the
			// entity name.
			s=s.Replace("&agrave;",Convert.ToChar(224).ToString());
			s=s.Replace("&Agrave;",Convert.ToChar(192).ToString());
			s=s.Replace("&ccedil;",Convert.ToChar(231).ToString());
			s=s.Replace("&Ccedil;",Convert.ToChar(199).ToString());
			s=s.Replace("&egrave;",Convert.ToChar(232).ToString());
			s=s.Replace("&Egrave;",Convert.ToChar(200).ToString());
			s=s.Replace("&ecirc;",Convert.ToChar(234).ToString());
			s=s.Replace("&Ecirc;",Convert.ToChar(202).ToString());
			s=s.Replace("&ucirc;",Convert.ToChar(251).ToString());
			s=s.Replace("&Ucirc;",Convert.ToChar(219).ToString());

			return s;
		}

		public static string Get(string cz, string en, string de, string fr, string language)
		{
		  switch (language)
		  {
			case "cz" : return cz;
			case "de" : return de;
			// Only the French text is entity-decoded.
			case "fr" : return tofr(fr);
		  }

		  // Any other code, including null or "en", falls back to English.
		  return en;
		}

		public static string Update(string language)
		{
			return Get("Aktualizovat","Update","Aktualisieren","Actualiser", language);
		}

		public static string Cancel(string language)
		{
			return Get("Zrušit","Cancel","Abbrechen","Annuler", language);
		}
	}
}
