using System;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// The style values shared by the pages and by the style sheets that C.Moduls.CSS writes: the
	/// browser variants of the style sheet, and the fonts, sizes and colours that an external
	/// function "DravaTor.&lt;name&gt;" may override by answering "OK\r\n" + value (as
	/// C.Rights2 reads DravaTor.GridColor1/2). Without such a function the defaults below apply.
	/// The layout colours themselves are C.Moduls.CSS's.
	/// </summary>
	public class CSS
	{
		/// <summary>
		/// The browser a style sheet variant is written for; Default is the one for MSIE and
		/// every browser not named.
		/// </summary>
		public enum Browser
		{
			Default,
			Gecko,
			Opera,
			Safari,
			MSIE
		}

		/// <summary>
		/// The value of the external function "DravaTor." + name, or defaultValue when none answers.
		/// </summary>
		public static string ngef(string name, string defaultValue, DbConnection conn)
		{
			string s = ExternalFunctions.ngef("DravaTor." + name, new string[0], false, null, conn);
			return s != null && s.StartsWith("OK\r\n") ? s.Substring(4) : defaultValue;
		}

		/// <summary>
		/// The style sheet of the browser, relative to the application root: DravaTor.css for
		/// Default (and MSIE), DravaTor_Gecko.css and so on for the others.
		/// </summary>
		public static string FileName2(Browser browser)
		{
			return browser == Browser.Default || browser == Browser.MSIE ? "DravaTor.css" : "DravaTor_" + browser.ToString() + ".css";
		}

		/// <summary>
		/// The style sheet of the current request's browser.
		/// </summary>
		public static string FileName
		{
			get { return FileName2(DomLib.IsGecko ? Browser.Gecko : (DomLib.IsSafari ? Browser.Safari : (DomLib.IsOpera ? Browser.Opera : Browser.Default))); }
		}

		public static string FontFamily()
		{
			return FontFamily(null);
		}

		public static string FontFamily(DbConnection conn)
		{
			return ngef("FontFamily", "Verdana,Arial,Helvetica", conn);
		}

		/// <summary>
		/// The font size for the current request's browser: 10px for Gecko and Safari, xx-small
		/// for the others (the same size there).
		/// </summary>
		public static string FontSize(DbConnection conn)
		{
			return FontSize(DomLib.IsGecko || DomLib.IsSafari ? "10px" : "xx-small", conn);
		}

		/// <summary>
		/// The font size, browserSize when no external function sets one.
		/// </summary>
		public static string FontSize(string browserSize, DbConnection conn = null)
		{
			return ngef("FontSize", browserSize, conn);
		}

		/// <summary>
		/// A font size in pixels: "12px" gives 12; xx-small, or anything unreadable, gives 10.
		/// </summary>
		public static int FontSize2(string fontSize)
		{
			string s = fontSize == null ? "" : fontSize.Trim().ToLower();
			if (s.EndsWith("px")) s = s.Substring(0, s.Length - 2);
			int n = Parser.ToInt32(s);
			return n > 0 ? n : 10;
		}

		/// <summary>
		/// "r,g,b" of the forms' footer and window body.
		/// </summary>
		public static string FooterColor(DbConnection conn)
		{
			return ngef("FooterColor", "241,241,241", conn);
		}

		/// <summary>
		/// The menu body's background as #rrggbb.
		/// </summary>
		public static string MenuBodyBackColor_Hex(DbConnection conn)
		{
			return Parser.ToString(Parser.ToColor(ngef("MenuBodyBackColor", "255,255,255", conn)));
		}

		/// <summary>
		/// Header heights in pixels: top padding, top row height, margin and height of the
		/// application group and logout cells.
		/// </summary>
		public static string[] HeaderHeight(DbConnection conn)
		{
			string[] s = ngef("HeaderHeight", "", conn).Split(',');
			return s.Length == 4 ? s : new string[] { "10", "21", "4", "22" };
		}

		/// <summary>
		/// The menu frame's width in pixels.
		/// </summary>
		public static int MenuWidth(DbConnection conn)
		{
			int n = Parser.ToInt32(ngef("MenuWidth", "180", conn));
			return n > 0 ? n : 180;
		}
	}
}
