/*
 * Wraps a string as a T-SQL literal and doubles its apostrophes, so O'Neil becomes 'O''Neil'.
 */
using System;

namespace Installer
{
	class ParserSql
	{
		public static string ToString(string s)
		{
			return "'" + s.Replace("'", "''") + "'";
		}
	}
}
