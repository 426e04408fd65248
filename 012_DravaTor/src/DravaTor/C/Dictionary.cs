using System;
using System.Data;

namespace DravaTor.C
{
    public class Dictionary
    {
        /// <summary>
        /// The text in the current user's language: Czech (also for Slovak), English, German or
        /// French; English for the other languages.
        /// </summary>
        public static string Get(string cs, string en, string de, string fr)
        {
            switch (User.Current.Language)
            {
                case "cs": case "sk": return cs;
                case "de": return de;
                case "fr": return fr;
            }
            return en;
        }

        public static string General { get { return Get("Obecné", "General", "Allgemein", "Général"); } }
        public static string LeftParenthesisExpected { get { return Get("Očekávána levá závorka", "Left parenthesis expected", "Linke Klammer erwartet", "Parenthèse gauche attendue"); } }
        public static string RightParenthesisExpected { get { return Get("Očekávána pravá závorka", "Right parenthesis expected", "Rechte Klammer erwartet", "Parenthèse droite attendue"); } }
        public static string SyntaxError { get { return Get("Chyba syntaxe", "Syntax error", "Syntaxfehler", "Erreur de syntaxe"); } }

        /// <summary>
        /// German keeps its capital letters, since its nouns are capitalized. Other languages lower
        /// only the first character. An empty value throws.
        /// </summary>
        internal static string ToLower(string value, string language)
        {
            if (language == "de") {
                return value;
            } else {
                return value.Substring(0, 1).ToLower() + value.Substring(1);
            }
        }

        public static void TranslateNames(DataTable value, string language)
        {
            foreach (DataRow row in value.Rows) {
                row["name"] = DravaTorDictionary.Translate(row["name"].ToString(), language);
            }
        }

        public static void TranslateNames2(DataTable value, string language)
        {
            foreach (DataRow row in value.Rows) {
                row["name"] = DravaTorDictionary.Translate(row["name"].ToString(), language);
                if (row["name2"].ToString().Length != 0) {
                    row["name2"] = DravaTorDictionary.Translate(row["name2"].ToString(), language);
                }
            }
        }

        /// <summary>
        /// Translates the captions of a column table in place. A non-empty name2 is also evaluated
        /// as an expression after translation.
        /// </summary>
        public static void TranslateNames2(DataTable value, User user, DbConnection conn)
        {
            string val;
            foreach (DataRow row in value.Rows) {
                row["name"] = user.Translate(row["name"]);
                if (row["name2"].ToString().Length != 0) {
                    val = user.Translate(row["name2"]);
                    StringAnalyzer.Eval(ref val, null, null, null, null, null, false, false, user, conn);
                    row["name2"] = val;
                }
            }
        }
    }
}
