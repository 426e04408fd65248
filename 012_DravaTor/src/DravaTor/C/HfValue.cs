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
	}
}
