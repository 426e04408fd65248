using System.Text.RegularExpressions;

namespace DravaTor.C
{
	/// <summary>
	/// Helpers for the rows of HTML print templates.
	/// </summary>
	class HtmlTemplate
	{
		/// <summary>
		/// A template row repeated for every record without the heights fixed in the template
		/// (height attributes and height in style attributes), so each copy takes the height of
		/// its values.
		/// </summary>
		public static string MaskHeight(string tr)
		{
			tr = Regex.Replace(tr, @"(<[^>]*?)\s+height\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", "$1", RegexOptions.IgnoreCase);
			return Regex.Replace(tr, @"style\s*=\s*(""[^""]*""|'[^']*')", delegate(Match m)
			{
				return Regex.Replace(m.Value, @"(?<![-\w])height\s*:[^;""']*;?", "", RegexOptions.IgnoreCase);
			}, RegexOptions.IgnoreCase);
		}
	}
}
