using System.Web;
using DravaTor;
using DravaTor.C;


namespace DravaTor.C
{
	/// <summary>
	/// QueryString Helper
	/// </summary>
	internal class QS
	{		
		/// <summary>
		/// Return value of querystring param "appgroup"
		/// </summary>
		public static int AppGroup
		{
			get { return Parser.ToInt32(System.Config.QueryString("appgroup")); }
		}

		/// <summary>
		/// Return value of querystring param "app"
		/// </summary>
		public static int App
		{
			get { return Parser.ToInt32(System.Config.QueryString("app")); }
		}

		/// <summary>
		/// Return value of querystring param "category"
		/// </summary>
		public static int Category
		{
			get { return Parser.ToInt32(System.Config.QueryString("category")); }
		}

		/// <summary>
		/// Return value of querystring param "viewpage"
		/// </summary>
		public static int ViewPage
		{
			get { return Parser.ToInt32(System.Config.QueryString("viewpage")); }
		}

		/// <summary>
		/// Return value of querystring param "form"
		/// </summary>
		public static int Form
		{
			get { return Parser.ToInt32(System.Config.QueryString("form")); }
		}


		/// <summary>
		/// Return value of querystring param "pform"
		/// </summary>
		public static int PForm
		{
			get { return Parser.ToInt32(System.Config.QueryString("pform")); }
		}

		/// <summary>
		/// Return value of querystring param "link"
		/// </summary>
		public static int Link
		{
			get { return Parser.ToInt32(System.Config.QueryString("link")); }
		}

		/// <summary>
		/// Return value of querystring param "lserver"
		/// </summary>
		public static int LServer
		{
			get { return Parser.ToInt32(System.Config.QueryString("lserver")); }
		}
		
		/// <summary>
		/// Return value of querystring param "line"
		/// </summary>
		public static int Line
		{
			get { return Parser.ToInt32(System.Config.QueryString("line")); }
		}

		/// <summary>
		/// Return value of querystring param "export"
		/// </summary>
		public static int Export
		{
			get { return Parser.ToInt32(System.Config.QueryString("export")); }
		}

		/// <summary>
		/// Return value of querystring param "query"
		/// </summary>
		public static int Query
		{
			get { return Parser.ToInt32(System.Config.QueryString("query")); }
		}
		
		/// <summary>
		/// Return value of querystring param "id"
		/// </summary>
		public static int ID
		{
			get { return Parser.ToInt32(System.Config.QueryString("id")); }
		}

		/// <summary>
		/// Return value of querystring param "qid"
		/// </summary>
		public static int QID
		{
			get { return Parser.ToInt32(System.Config.QueryString("qid")); }
		}

		/// <summary>
		/// Return value of querystring param "hid"
		/// </summary>
		public static int HID
		{
			get { return Parser.ToInt32(System.Config.QueryString("hid")); }
		}

		/// <summary>
		/// Return True is querystring param "dc" is True and user is not Administrator
		/// </summary>
		public static bool DenyCustomization
		{
			// Customization is denied only when "dc" is true and the current user lacks
			// administrator rights, so administrators can always customize.
			get { return Parser.ToBool(System.Config.QueryString("dc")) && !User.Current.AdministratorRights; }
		}

		/// <summary>
		/// Return value of querystring param "pid", adjusted after synchro
		/// </summary>
		/// <param name="conn">Database Connection</param>
		/// <returns>ID value</returns>
		public static int PID(DbConnection conn)
		{
			// The raw "pid" is mapped through Data.IdAfterSynchro together with the "pform" value,
			// so the result can differ from the number in the address.
			return Data.IdAfterSynchro(Parser.ToInt32(System.Config.QueryString("pid")), PForm, conn);
		}

		/// <summary>
		/// Return value of querystring param "pid2", adjusted after synchro
		/// </summary>
		/// <param name="pid">PID from QueryString</param>
		/// <param name="pform">Parent Form ID</param>
		/// <param name="conn">Database Connection</param>
		/// <returns>ID value</returns>
		public static int PID2(int pid, int pform, DbConnection conn)
		{
			// Unlike PID, this method takes pid and pform as arguments instead of reading them
			// from the query string.
			return Data.Id2AfterSynchro(Parser.ToInt32(System.Config.QueryString("pid2")), pid, pform, conn);
		}
	}
}
