/*
 * Keeps a per-session page counter to reject posts from stale pages. Add increments the counter in
 * the session, copies it into a hidden field and unlocks the user's attachments. IsValid accepts a
 * post only when the posted field equals the current session value, so a form rendered before a
 * later Add call fails.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DravaTor;

namespace DravaTor
{
namespace C
{
public class PageCounter {
	public static void Add(HtmlInputHidden hf, User user, DbConnection conn) {
		int counter = Parser.ToInt32(HttpContext.Current.Session["PageCounter"]) + 1;
		HttpContext.Current.Session["PageCounter"] = counter;
		hf.Value = counter.ToString();
		DbCommand cmd = new DbCommand(conn);
		Attachment.Unlock(user.LoginName, cmd);
		cmd.Dispose();
	}

	public static bool IsValid(HtmlInputHidden hf, User user) {
		// POST Counter
		string post = HttpContext.Current.Request.Form[hf.UniqueID];

		// Session Counter
		string session = Parser.ToString(HttpContext.Current.Session["PageCounter"]);

		if (post == session) {
			return true;
		}

		return false;
	}

	public static string ConnectionErrorUrl(int type) {
		return "ConnectionError.aspx?appgroup=" + QS.AppGroup + "&viewpage=" + QS.ViewPage + "&type=" + type;
	}

	public static string Url(Page page) {
		// URL
		string url = System.Config.Page + page.Request.Url.Query;
		// Drops everything from "&sx=" on, so "?a=1&sx=5&b=2" becomes "?a=1".
		int i = url.IndexOf("&sx=");
		if (i != -1) {
			url = url.Substring(0, i);
		}
		return url;
	}

}
}
}
