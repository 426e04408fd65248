using System;

namespace Setup
{
	/// <summary>
	/// Jednoducha databaze slovniku prekladu.
	/// </summary>
	public partial class Dictionary
	{
		public 				Dictionary() 
		{
		}

		/// <summary>
		/// Decodes only the ten HTML entities listed here; any other entity stays as written. Text
		/// without "&amp;" is returned unchanged.
		/// </summary>
		public static string tofr( string s )
		{
			if( s.IndexOf("&") == -1 ) return s;

			s = s.Replace("&agrave;", "à");
			s = s.Replace("&Agrave;", "À");
			s = s.Replace("&ccedil;", "ç");
			s = s.Replace("&Ccedil;", "Ç");
			s = s.Replace("&egrave;", "è");
			s = s.Replace("&Egrave;", "È");
			s = s.Replace("&ecirc;",  "ê");
			s = s.Replace("&Ecirc;",  "Ê");
			s = s.Replace("&ucirc;",  "û");
			s = s.Replace("&Ucirc;",  "Û");

			return s;
		}

		/// <summary>
		/// Vrati prislusny retezec pro preklad dle aktualniho nastaveni.
		/// </summary>
		/// <param name="cz">Cesky retezec.</param>
		/// <param name="en">Anglicky retezec.</param>
		/// <param name="de">Nemecky retezec.</param>
		/// <param name="fr">Francouzsky retezec.</param>
		/// <param name="language">Aktualni jazyk.</param>
		/// <returns>Retezec s prekladem.</returns>
		public static string Get(string cz, string en, string de, string fr, string language)
		{
			// Any code other than "cz", "de" or "fr" falls back to English. Only the French text
			// goes through tofr.
			switch (language)
			{
				case "cz": return cz;
				case "de": return de;
				case "fr": return tofr(fr);
				default: return en;
			}
		}
	}
}
