using System;
using System.Text;
using System.Web;
using System.Web.UI;

namespace DravaTor
{
	/// <summary>
	/// Browser detection for the server side, named after the client library domLib.js whose
	/// domLib_isIE, domLib_isGecko... flags it mirrors. Every flag reads the current request's
	/// user agent.
	/// </summary>
	public class DomLib
	{
		private static string UserAgent
		{
			get
			{
				HttpContext context = HttpContext.Current;
				string s = context == null ? null : context.Request.UserAgent;
				return s == null ? "" : s;
			}
		}

		public static bool IsOpera { get { string s = UserAgent; return s.IndexOf("Opera") != -1 || s.IndexOf("OPR/") != -1; } }
		public static bool IsOperaMini { get { return UserAgent.IndexOf("Opera Mini") != -1; } }
		public static bool IsIE { get { string s = UserAgent; return !IsOpera && (s.IndexOf("MSIE") != -1 || s.IndexOf("Trident/") != -1); } }
		public static bool IsIE56 { get { string s = UserAgent; return IsIE && (s.IndexOf("MSIE 5") != -1 || s.IndexOf("MSIE 6") != -1); } }
		public static bool IsIE9 { get { return IsIE && UserAgent.IndexOf("MSIE 9") != -1; } }
		public static bool IsSafari { get { return !IsOpera && UserAgent.IndexOf("AppleWebKit") != -1; } }
		public static bool IsGecko { get { return !IsOpera && !IsIE && !IsSafari && UserAgent.IndexOf("Gecko") != -1; } }

		/// <summary>
		/// Validators run their client script only in the browsers the client library knows;
		/// Opera Mini renders on its proxy and gets server-side validation only.
		/// </summary>
		public static bool ClientValidation { get { return (IsIE || IsGecko || IsSafari || IsOpera) && !IsOperaMini; } }

		/// <summary>
		/// CSS cursor of clickable elements: IE 5/6 know only "hand".
		/// </summary>
		public static string Hand { get { return IsIE56 ? "hand" : "pointer"; } }

		/// <summary>
		/// Appended to a client element expression to click it: IE clicks any element, the others
		/// call its onclick handler.
		/// </summary>
		public static string Click { get { return IsIE ? ".click();" : ".onclick();"; } }

		/// <summary>
		/// Browser detection for a page. The runtime itself renders the validators uplevel, with
		/// their client script, for the browsers with client validation (it reads the user agent);
		/// a client target such as "uplevel" would stand in for the user agent there and turn the
		/// script off, so the page keeps its own.
		/// </summary>
		public static void Setup(System.Web.UI.Page page)
		{
		}

		/// <summary>
		/// Writes a mobile page rendered into sb as it is (the text the pages encoded stays encoded).
		/// </summary>
		public static void RenderMobilePage(HtmlTextWriter output, StringBuilder sb)
		{
			output.Write(sb.ToString());
		}
	}
}
