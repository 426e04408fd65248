using System;

namespace DravaTor.Web
{
	/// <summary>
	/// Identifiers of a web address, for the script functions pageIdentifier/pageIdentifier2
	/// and the sender address noreply@identifier.
	/// </summary>
	public class Page
	{
		private static string Host(string url)
		{
			url = url.Trim();
			if (url.IndexOf("://") == -1) url = "http://" + url;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return "";
			string host = uri.Host.ToLower();
			return host.StartsWith("www.") ? host.Substring(4) : host;
		}

		/// <summary>
		/// The name of the domain without www. and without the top-level domain:
		/// http://www.example.com/a gives example.
		/// </summary>
		public static string GetIdentifier(string url)
		{
			string host = Host(url);
			int i = host.LastIndexOf('.');
			if (i == -1) return host;
			host = host.Substring(0, i);
			return host.Substring(host.LastIndexOf('.') + 1);
		}

		/// <summary>
		/// The host without www.: http://www.example.com/a gives example.com.
		/// </summary>
		public static string GetIdentifier2(string url)
		{
			return Host(url);
		}
	}
}
