/*
 * Replaces accented Latin letters with their unaccented base letters and, for file names, also
 * removes the characters / \ : * ? " < > |.
 */
using System;
using System.Collections;

namespace DravaTor.C
{
	/// <summary>
	/// Summary description for ASCII.
	/// </summary>
	public class ASCII
	{
        public static string ToString(string text)
        {
            // Znaky s diakritikou a jejich nahrady
            string accented = "áäàâåčçďéěèêíîňóöôřšťůúüûýžÁÄÀÂÅČÇĎÉĚÈÊÍÎŇÓÖÔŘŠŤŮÚÜÛÝŽ";
            string plain    = "aaaaaccdeeeeiinooorstuuuuyzAAAAACCDEEEEIINOOORSTUUUUYZ";

            // Builds a map by position, so accented[i] maps to plain[i]; the two strings must keep
            // the same length and order, and a repeated accented character would make
            // Hashtable.Add throw.
            Hashtable table = new Hashtable();
            for (int i = 0; i < accented.Length; i++)
                table.Add(accented[i], plain[i]);

            string result = "";
            for (int i = 0; i < text.Length; i++)
            {
                if (table.Contains(text[i]))
                    result += table[text[i]];
                else
                    result += text[i];
            }

            return result;
        }

        /// <summary>
        /// Example: "Žluťoučký: a/b" becomes "Zlutoucky: a/b" after ToString, then "Zlutoucky ab"
        /// once the colon and slash are removed.
        /// </summary>
        public static string ToString_FileName(string text)
        {
            return ToString(text).Replace("/", "").Replace("\\", "").Replace(":", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "");
        }
	}
}
