using System;
using System.IO;
using System.Xml;

namespace DravaTor.Web
{
	/// <summary>
	/// The site map of the web root (Web.sitemap, the ASP.NET site map format) that scripts write
	/// with writeSiteMap(title, url).
	/// </summary>
	public class Pages
	{
		/// <summary>
		/// Adds the page to the site map, or gives the page that is there already the title.
		/// </summary>
		public static void WriteSiteMap(string title, string url, DbConnection conn)
		{
			string path = System.Config.RootPath + "Web.sitemap";
			const string ns = "http://schemas.microsoft.com/AspNet/SiteMap-File-1.0";
			XmlDocument doc = new XmlDocument();
			if (File.Exists(path))
				doc.Load(path);
			else
			{
				doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
				XmlElement map = doc.CreateElement("siteMap", ns);
				doc.AppendChild(map);
				XmlElement root = doc.CreateElement("siteMapNode", ns);
				root.SetAttribute("url", "");
				root.SetAttribute("title", "");
				map.AppendChild(root);
			}

			XmlElement parent = (XmlElement)doc.DocumentElement.FirstChild;
			XmlElement node = null;
			foreach (XmlNode n in parent.ChildNodes)
				if (n is XmlElement && ((XmlElement)n).GetAttribute("url") == url)
					node = (XmlElement)n;
			if (node == null)
			{
				node = doc.CreateElement("siteMapNode", ns);
				node.SetAttribute("url", url);
				parent.AppendChild(node);
			}
			node.SetAttribute("title", title);
			doc.Save(path);
		}
	}
}
