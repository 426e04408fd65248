/*
 * String helpers: picking a preferred string with a fallback, testing for a non-empty value, and
 * wrapping text in single quotes with embedded quotes doubled.
 */
using System;
using System.Web.UI;

namespace BRIRENEX.WebPlanner {
	public class StringUtil
	{
		private StringUtil() {}

		public static string ChooseNonEmpty(string backupString, string preferredString) {
			// The preferred string wins whenever it is non-empty. ArgumentException is thrown only
			// when both strings are null or empty.
			if (preferredString == null || preferredString.Length == 0) {
				if (backupString == null || backupString.Length == 0) {
					throw new ArgumentException("Argument 'backupString' must contain at least one character.");
				}
				return backupString;
			}
			else {
				return preferredString;
			}
		}

		public static bool HasValue(string value) {
			return value != null && value.Length > 0;
		}

		public static string Quote(string stringToBeQuoted) {
			// Doubling each quote makes it's become 'it''s'. A null argument throws.
			string quotedString = stringToBeQuoted.Replace("'","''");
			return "'" + quotedString + "'";
		}
	}
}
