using System;
using System.Text;

namespace DravaTor.Web
{
	/// <summary>
	/// The text of a [[...]] link tag: the address, then optionally a space and the caption
	/// ("www.example.com Example"). Markup in the text is not part of the address.
	/// </summary>
	public class Link
	{
		private string url, text;

		public Link(string value)
		{
			value = DravaTor.C.Html.RemoveTags(value).Trim();
			int i = value.IndexOf(' ');
			url = i == -1 ? value : value.Substring(0, i);
			text = i == -1 ? value : value.Substring(i + 1).Trim();
		}

		/// <summary>
		/// The address; one without a scheme that starts with www. gets http://, an e-mail address
		/// gets mailto:.
		/// </summary>
		public string Href()
		{
			if (url.IndexOf(':') != -1 || url.StartsWith("/") || url.StartsWith("."))
				return url;
			if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
				return "http://" + url;
			if (url.IndexOf('@') > 0)
				return "mailto:" + url;
			return url;
		}

		/// <summary>
		/// The anchor, with the arguments as its attributes (target=_blank unless given).
		/// </summary>
		public string Html(Arguments args)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<a href=\"");
			sb.Append(Href().Replace("\"", "&quot;"));
			sb.Append("\"");
			if (args == null || args.Value("target") == null)
				sb.Append(" target=\"_blank\"");
			if (args != null)
				foreach (Argument arg in args)
				{
					sb.Append(" ");
					sb.Append(arg.Name);
					sb.Append("=\"");
					sb.Append(arg.Value.Replace("\"", "&quot;"));
					sb.Append("\"");
				}
			sb.Append(">");
			sb.Append(text);
			sb.Append("</a>");
			return sb.ToString();
		}
	}
}
