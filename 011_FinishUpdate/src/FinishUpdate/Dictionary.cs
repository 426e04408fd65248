/*
 * Picks one of four translations of a text by a language code, and turns a small set of HTML
 * entities in the French text into the accented characters they name.
 */
using System;

namespace FinishUpdate
{
	class Dictionary
	{
		public Dictionary()
		{
		}

        /// <summary>
        /// HTML to French
        /// </summary>
        public static string tofr(string s)
		{
            // A string with no ampersand cannot hold any of the entities, so it is returned
            // unchanged without the replacement passes; a null string throws here.
            if (s.IndexOf("&") == -1)
            {
                return s;
            }

            //à &agrave;
			//À &Agrave;
			//ç &ccedil;
			//Ç &Ccedil;
			//è &egrave;
			//È &Egrave;
			//ê &ecirc;
			//Ê &Ecirc;
			//û &ucirc;
			//Û &Ucirc;

			s = s.Replace ("&agrave;",System.Convert.ToChar(224).ToString ());
			// Each pass replaces every exact, case-sensitive match, so "&AGRAVE;" stays as it is.
			s = s.Replace ("&Agrave;",System.Convert.ToChar(192).ToString ());
			s = s.Replace ("&ccedil;",System.Convert.ToChar(231).ToString ());
			s = s.Replace ("&Ccedil;",System.Convert.ToChar(199).ToString ());
			s = s.Replace ("&egrave;",System.Convert.ToChar(232).ToString ());
			s = s.Replace ("&Egrave;",System.Convert.ToChar(200).ToString ());
			s = s.Replace ("&ecirc;",System.Convert.ToChar(234).ToString ());
			s = s.Replace ("&Ecirc;",System.Convert.ToChar(202).ToString ());
			s = s.Replace ("&ucirc;",System.Convert.ToChar(251).ToString ());
			s = s.Replace ("&Ucirc;",System.Convert.ToChar(219).ToString ());
			return s;
		}

		public static string Get(string cz, string en, string de, string fr,string language)
		{
			// Codes match exactly and case-sensitively, and only the French text goes through
			// tofr.
			switch (language)
			{
				case "cz":
					return cz;
				case "de":
					return de;
				case "fr":
					return (tofr(fr));
				// Any other code, including "CZ" or null, falls back to the English text.
				default:
					return en;
			} 
		}

	}

}
