using System.Security.Principal;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
namespace DravaTor.C
{
	/// <summary>
	/// Despite its name this stores values in the user's session, not in page view state.
	/// </summary>
	public class ViewState
	{
		/// <summary>
		/// Speichert einen Sitzungswert
		/// </summary>
		/// <param name="key">Name des Schlüssels</param>
		/// <param name="viewState">Wert</param>
		public static void Save(string key, object viewState, DbConnection conn)
		{
			// Requires a current HTTP context with session state enabled; conn is not used.
			HttpContext.Current.Session[key] = viewState;
		}
		/// <summary>
		/// Gibt den Wert des Sitzungswertes wieder
		/// </summary>
		/// <param name="key">Name des Schlüssels</param>
		/// <returns>Wert des Schlüssels</returns>
		public static object Load(string key, DbConnection conn)
		{
			// Returns null when the key was never saved in this session.
			return HttpContext.Current.Session[key];
		}
	}
}
