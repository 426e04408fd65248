/*
 * Builds small HTML and inline CSS fragments: background-color and text-align style snippets, a
 * six-digit hex color, and minimal escaping of markup characters in text.
 */
using System;
using System.Drawing;
using System.Web.UI;

namespace BRIRENEX.WebPlanner {
	/// <summary>
	/// Utility for working with HTML strings.
	/// </summary>
	internal class HtmlUtil
	{
		private HtmlUtil() {}

		public static string ColorToStyle(Color color) {
			return " background-color:" + RGBtoHex(color) + "; ";
		}

		public static string HtmlAdapt(string value) {
			// The ampersand must be replaced first; otherwise the "&" inside "&lt;" and "&gt;"
			// would be escaped again. Quote characters are left as they are.
			string newValue = value.Replace("&","&amp;");
				newValue = newValue.Replace("<","&lt;");
				newValue = newValue.Replace(">","&gt;");

			return newValue;
		}

		public static string HtmlAlign(WebPlannerAlignment alignment) {
			switch (alignment) {
				case WebPlannerAlignment.Right:
					return " text-align:right";
				case WebPlannerAlignment.Center:
					return " text-align:center";
				default:
					// Left, and any other value, adds no alignment style.
					return String.Empty;
			}
		}

		public static string RGBtoHex(Color myColor) {
			int intRGBColor=myColor.ToArgb();
			// Masking with 0xFFFFFF drops the alpha byte, and X6 gives six uppercase hex digits.
			// For example, Color.Red becomes "#FF0000".
			return String.Format("#{0:X6}",intRGBColor&0xFFFFFF);
		}
	}
}
