using System.Text;
using System.Text.RegularExpressions;

namespace DravaTor
{
	/// <summary>
	/// Turns the SQL Server SQL the code writes into SQL MariaDB runs. Outside string literals:
	/// [name] becomes `name`; dbo. goes; the identifiers lock, fulltext, rows and system (reserved words
	/// there) are quoted; Data.TOP's marker becomes a trailing LIMIT; EXTRACT(WEEKDAY FROM x)
	/// becomes (DAYOFWEEK(x)-1) (0 = Sunday). ALTER TABLE t ALTER COLUMN c T becomes MODIFY c T,
	/// DROP INDEX t.i becomes DROP INDEX i ON t, and SET IDENTITY_INSERT is dropped (null).
	/// </summary>
	internal static class MySqlDialect
	{
		private static readonly Regex Top = new Regex(@"/\*TOP (\d+)\*/ ?");
		private static readonly Regex Dbo = new Regex(@"\bdbo\.", RegexOptions.IgnoreCase);
		private static readonly Regex Reserved = new Regex(@"(?<![\w`@])(lock|fulltext|rows|system)(?![\w`])");
		private static readonly Regex Weekday = new Regex(@"\bEXTRACT\s*\(\s*WEEKDAY\s+FROM\s+", RegexOptions.IgnoreCase);
		private static readonly Regex IdentityInsert = new Regex(@"^\s*SET\s+IDENTITY_INSERT\b", RegexOptions.IgnoreCase);
		private static readonly Regex AlterColumn = new Regex(@"^(\s*ALTER\s+TABLE\s+\S+\s+)ALTER\s+COLUMN\s+", RegexOptions.IgnoreCase);
		private static readonly Regex DropIndex = new Regex(@"^\s*DROP\s+INDEX\s+([\w`]+)\.([\w`]+)\s*;?\s*$", RegexOptions.IgnoreCase);

		public static string Translate(string sql)
		{
			if (sql == null || IdentityInsert.IsMatch(sql))
				return null;

			StringBuilder sb = new StringBuilder(sql.Length + 16);
			StringBuilder outside = new StringBuilder();
			int top = -1;
			int i = 0;
			while (i < sql.Length)
			{
				char c = sql[i];
				if (c == '\'')
				{
					top = Outside(outside, sb, top);
					int j = i + 1;
					while (j < sql.Length)
					{
						if (sql[j] == '\'')
						{
							if (j + 1 < sql.Length && sql[j + 1] == '\'')
								j += 2;
							else
								break;
						}
						else
							j++;
					}
					j = System.Math.Min(j, sql.Length - 1);
					sb.Append(sql, i, j - i + 1);
					i = j + 1;
				}
				else if (c == '[' && sql.IndexOf(']', i) != -1)
				{
					int j = sql.IndexOf(']', i);
					outside.Append('`').Append(sql, i + 1, j - i - 1).Append('`');
					i = j + 1;
				}
				else
				{
					outside.Append(c);
					i++;
				}
			}
			top = Outside(outside, sb, top);

			Match m;
			string text = AlterColumn.Replace(sb.ToString(), "$1MODIFY ");
			for (m = Weekday.Match(text); m.Success; m = Weekday.Match(text))
			{
				// EXTRACT(WEEKDAY FROM x) counts from Sunday = 0: (DAYOFWEEK(x)-1).
				int depth = 1, j = m.Index + m.Length;
				for (; j < text.Length && depth != 0; j++)
					if (text[j] == '(') depth++;
					else if (text[j] == ')') depth--;
				text = text.Substring(0, m.Index) + "(DAYOFWEEK(" + text.Substring(m.Index + m.Length, j - m.Index - m.Length) + "-1)" + text.Substring(j);
			}
			m = DropIndex.Match(text);
			if (m.Success)
				text = "DROP INDEX " + m.Groups[2].Value + " ON " + m.Groups[1].Value;
			if (top != -1)
				text = text.TrimEnd(' ', '\t', '\r', '\n', ';') + " LIMIT " + top;
			return text;
		}

		private static int Outside(StringBuilder outside, StringBuilder sb, int top)
		{
			if (outside.Length == 0)
				return top;
			string s = outside.ToString();
			Match m = Top.Match(s);
			if (m.Success)
			{
				top = int.Parse(m.Groups[1].Value);
				s = Top.Replace(s, "");
			}
			s = Dbo.Replace(s, "");
			s = Reserved.Replace(s, "`$1`");
			sb.Append(s);
			outside.Length = 0;
			return top;
		}
	}
}
