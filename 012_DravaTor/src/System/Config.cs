using System.IO;
using System.Reflection;
using System.Web;
using System.Xml;

namespace System
{
	/// <summary>
	/// Paths and request facts of the web application, and for the helper programs (no web request)
	/// their web root and their XML settings file.
	/// </summary>
	public static class Config
	{
		private static HttpRequest Request
		{
			get
			{
				HttpContext context = HttpContext.Current;
				if (context == null) return null;
				try { return context.Request; }
				catch (HttpException) { return null; } // no request during Application_Start
			}
		}

		/// <summary>
		/// The physical web root, ending with a separator. Without a hosted web application it is the
		/// program's folder, or its parent when the program runs from the web root's bin folder (the
		/// parent holds Config and the folder does not).
		/// </summary>
		public static string RootPath
		{
			get
			{
				if (HttpRuntime.AppDomainAppId != null)
					return HttpRuntime.AppDomainAppPath;

				string dir = AppDomain.CurrentDomain.BaseDirectory;
				if (!dir.EndsWith("/") && !dir.EndsWith("\\")) dir += Path.DirectorySeparatorChar;
				DirectoryInfo parent = Directory.GetParent(dir.TrimEnd('/', '\\'));
				if (!Directory.Exists(Path.Combine(dir, "Config")) && parent != null && Directory.Exists(Path.Combine(parent.FullName, "Config")))
					return parent.FullName + Path.DirectorySeparatorChar;
				return dir;
			}
		}

		/// <summary>
		/// The virtual root of the application, ending with '/' ("/" when it runs at the site root).
		/// </summary>
		public static string Root
		{
			get
			{
				string root = HttpRuntime.AppDomainAppVirtualPath;
				if (root == null) return "/";
				return root.EndsWith("/") ? root : root + "/";
			}
		}

		/// <summary>
		/// The path of the requested page under the application root, without "~/".
		/// </summary>
		private static string AppRelativePath
		{
			get
			{
				HttpRequest request = Request;
				if (request == null) return "";
				string path = request.Path, root = Root;
				return path.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? path.Substring(root.Length) : path.TrimStart('/');
			}
		}

		/// <summary>
		/// "../" for each folder between the requested page and the application root.
		/// </summary>
		public static string Dots2Root
		{
			get
			{
				string path = AppRelativePath, dots = "";
				foreach (char c in path)
					if (c == '/') dots += "../";
				return dots;
			}
		}

		/// <summary>
		/// The file name of the requested page ("Form.aspx").
		/// </summary>
		public static string Page
		{
			get { return Request == null ? "" : Path.GetFileName(Request.Path); }
		}

		/// <summary>
		/// The requested page with its query string, relative to its folder ("Form.aspx?id=1").
		/// </summary>
		public static string Page_FullQueryString
		{
			get
			{
				if (Request == null) return "";
				string url = Request.RawUrl;
				int i = url.IndexOf('?');
				return i == -1 ? Page : Page + url.Substring(i);
			}
		}

		/// <summary>
		/// The requested path and query string ("/app/Form.aspx?id=1").
		/// </summary>
		public static string Page_FullQueryStringAndPath
		{
			get { return Request == null ? "" : Request.RawUrl; }
		}

		/// <summary>
		/// The query-string item without a name ("Default.aspx?Holidays&amp;sy=1" gives "Holidays"), or null.
		/// </summary>
		public static string UrlIdentifier
		{
			get { return Request == null ? null : Request.QueryString[null]; }
		}

		/// <summary>
		/// True when the request is for a web service (.asmx).
		/// </summary>
		public static bool WebService
		{
			get { return Request != null && Request.Path.IndexOf(".asmx", StringComparison.OrdinalIgnoreCase) != -1; }
		}

		/// <summary>
		/// A query-string value of the request, null when absent.
		/// </summary>
		public static string QueryString(string name)
		{
			return Request == null ? null : Request.QueryString[name];
		}

		/// <summary>
		/// True when the requested page is one of the pages named (file names, any folder), or lies in
		/// one of the folders named with a trailing '/' ("Restart/").
		/// </summary>
		public static bool Page_IsActive(params string[] pages)
		{
			string path = AppRelativePath;
			if (path.Length == 0) return false;
			string page = Path.GetFileName(path);
			foreach (string p in pages)
			{
				if (p.EndsWith("/") ? path.StartsWith(p, StringComparison.OrdinalIgnoreCase) : string.Equals(page, p, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		// ------------------------------------------------------------------
		// Settings file of a helper program: <program>.xml beside the program, one element per
		// setting (an element may repeat), read through XmlConfig.

		private static string ConfigurationFile
		{
			get
			{
				Assembly entry = Assembly.GetEntryAssembly();
				return entry == null ? RootPath + "Config.xml" : Path.ChangeExtension(entry.Location, ".xml");
			}
		}

		/// <summary>
		/// The value of the first element of this name in the settings file, null when absent.
		/// </summary>
		public static string AppSettings(string key)
		{
			XmlConfig config = new XmlConfig(ConfigurationFile);
			string value = config[key];
			config.Dispose();
			return value;
		}

		/// <summary>
		/// The values of all elements of this name in the settings file.
		/// </summary>
		public static string[] AppSettings2(string key)
		{
			XmlConfig config = new XmlConfig(ConfigurationFile);
			string[] values = config[key] == null ? new string[0] : config[key, 0];
			config.Dispose();
			return values;
		}

		/// <summary>
		/// The number of values in the settings file (0 when there is none).
		/// </summary>
		public static int Count
		{
			get
			{
				int n = 0;
				if (!File.Exists(ConfigurationFile)) return 0;
				try
				{
					XmlTextReader reader = new XmlTextReader(ConfigurationFile);
					reader.XmlResolver = null;
					while (reader.Read())
						if (reader.NodeType == XmlNodeType.Text) n++;
					reader.Close();
				}
				catch { }
				return n;
			}
		}

		/// <summary>
		/// Writes an empty settings file to fill in: dir (where the update packages are), ngdir (one
		/// element per web root to update).
		/// </summary>
		public static void CreateConfigurationFile()
		{
			StreamWriter writer = new StreamWriter(ConfigurationFile, false, Text.Encoding.UTF8);
			writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			writer.WriteLine("<configuration>");
			writer.WriteLine("  <!-- <dir>folder of the update packages</dir> -->");
			writer.WriteLine("  <!-- <ngdir>web root to update (one element per web root)</ngdir> -->");
			writer.WriteLine("</configuration>");
			writer.Close();
		}
	}
}
