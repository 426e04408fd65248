using System.Collections;
using System.Web;
using System.Web.UI.HtmlControls;
namespace DravaTor.C {
	public class HfValue{
		/// <summary>
		/// Adds hfvalue with '?' or '&amp;' depending on whether the URL already has a query
		/// string.
		/// </summary>
		public static string Url (string url, HtmlGenericControl h4) {
			return url + (url.IndexOf ("?") == -1 ? "?" : "&") + "hfvalue=" + h4.ClientID;
		}

		/// <summary>
		/// As Url, with the client id of the element that holds the value.
		/// </summary>
		public static string URL (string url, string clientID) {
			return url + (url.IndexOf ("?") == -1 ? "?" : "&") + "hfvalue=" + clientID;
		}

		/// <summary>
		/// Keeps in the session a query that a page writes into an element's 'query' attribute for
		/// its popups, and returns it.
		/// </summary>
		public static string Keep (string query) {
			Hashtable kept = (Hashtable) HttpContext.Current.Session ["HfValue.Keep"];
			if (kept == null)
				HttpContext.Current.Session ["HfValue.Keep"] = kept = new Hashtable ();
			kept [query] = true;
			return query;
		}

		/// <summary>
		/// Whether a value a popup posts back is a query the session's pages wrote (Keep): a popup
		/// runs no other.
		/// </summary>
		public static bool Kept (string query) {
			Hashtable kept = (Hashtable) HttpContext.Current.Session ["HfValue.Keep"];
			return query != null && kept != null && kept.ContainsKey (query);
		}
	}
}
