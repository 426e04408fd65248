using System;
using System.Data;

namespace DravaTor.C
{
    public class Dictionary
    {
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
