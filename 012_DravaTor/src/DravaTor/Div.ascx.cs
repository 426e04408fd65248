using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace DravaTor
{
	/// <summary>
	/// A box (outer div divo) whose content (inner div divi) is moved inside it: by a VScrollBar,
	/// or as a news ticker filled from an RSS feed.
	/// </summary>
	public class Div : System.Web.UI.UserControl
	{
		protected HtmlGenericControl divo, divi;

		/// <summary>
		/// Height of the box in pixels.
		/// </summary>
		public int Height { set { divo.Style["height"] = value + "px"; } }

		/// <summary>
		/// Client expressions of the inner and the outer div.
		/// </summary>
		public string DiviClientID { get { return C.Client.ID(divi); } }
		public string DivoClientID { get { return C.Client.ID(divo); } }

		/// <summary>
		/// The outer div clips, the inner div is moved by its top.
		/// </summary>
		public void FillControl()
		{
			divo.Style["overflow"] = "hidden";
			divo.Style["position"] = "relative";
			divi.Style["position"] = "relative";
			divi.Style["top"] = "0px";
		}

		/// <summary>
		/// Lists the items of the RSS feed at url (title linked, description below) and lets them
		/// scroll up when they are higher than the box. A feed that cannot be read shows its error.
		/// </summary>
		public void FillNews(string url, ClientEvents events)
		{
			FillControl();
			StringBuilder sb = new StringBuilder();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				WebResponse response = WebRequest.Create(url).GetResponse();
				Stream stream = response.GetResponseStream();
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Ignore;
				settings.XmlResolver = null;
				doc.Load(XmlReader.Create(stream, settings));
				stream.Close();
				response.Close();

				foreach (XmlNode item in doc.SelectNodes("//item"))
				{
					XmlNode title = item.SelectSingleNode("title"), link = item.SelectSingleNode("link"), description = item.SelectSingleNode("description");
					sb.Append("<p><a href=\"");
					sb.Append(link == null ? "" : HttpUtility.HtmlAttributeEncode(link.InnerText.Trim()));
					sb.Append("\" target=\"_blank\"><b>");
					sb.Append(HttpUtility.HtmlEncode(title == null ? "" : title.InnerText.Trim()));
					sb.Append("</b></a>");
					if (description != null)
					{
						sb.Append("<br>");
						sb.Append(DravaTor.C.Html.RemoveUnsafeTags(description.InnerText));
					}
					sb.Append("</p>");
				}
			}
			catch (Exception ex)
			{
				sb.Append(HttpUtility.HtmlEncode(ex.Message));
			}
			divi.InnerHtml = sb.ToString();

			events.OnLoad.Append("(function(o, i) { var t = 0; setInterval(function() { if (i.offsetHeight <= o.offsetHeight) return; t--; if (-t > i.offsetHeight) t = o.offsetHeight; i.style.top = t + 'px'; }, 50); })(");
			events.OnLoad.Append(DivoClientID);
			events.OnLoad.Append(", ");
			events.OnLoad.Append(DiviClientID);
			events.OnLoad.Append(");");
		}
	}
}
