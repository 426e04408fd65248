/*
 * Reads RSS-style XML from a local file or from a URL and collects each item's title, description
 * and link. The constructor walks the document and hands every non-empty item element to ReadItem.
 * ReadItem reads the item's children through ReadUntil until the closing item tag.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;

namespace DravaTor
{
namespace C
{
internal class NewsItem {
	public string Title;
	public string Description;
	public string Link;
}

internal class News {
	public ArrayList Items = new ArrayList();

	public News(string url) {
		DravaTor.Email.Message email = new DravaTor.Email.Message();

		StreamReader sr = null;
		XmlTextReader reader;
		// A path that exists on disk is read with its detected encoding; anything else is
		// requested as a URL with a one-second timeout.
		if (File.Exists(url)) {
			sr = new StreamReader(url, Files.GetEncoding(url));
			reader = new XmlTextReader(sr);
		}
		else {
			WebRequest request = WebRequest.Create(url);
			request.Timeout = 1000;
			reader = new XmlTextReader(request.GetResponse().GetResponseStream(), XmlNodeType.Document, null);
		}
		// A null resolver stops the reader from fetching external resources such as DTDs.
		reader.XmlResolver = null;

		while (reader.Read()) {
			if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.LocalName == "item") {
				Items.Add(ReadItem(reader));
			}
		}
		reader.Close();

		if (sr != null) sr.Close();
	}

	NewsItem ReadItem(XmlTextReader reader) {
		NewsItem item = new NewsItem();
		while (reader.Read()) {
			switch (reader.NodeType) {
				case XmlNodeType.Element:
					if (!reader.IsEmptyElement) {
						switch (reader.LocalName) {
							case "title":
								item.Title = ReadUntil(reader, "title");
								break;
							case "description":
								item.Description = ReadUntil(reader, "description");
								break;
							case "link":
								item.Link = ReadUntil(reader, "link");
								break;
							case "guid":
								// guid fills Link only when no link was read before it; a link
								// element appearing after guid overwrites it.
								string link = ReadUntil(reader, "guid");
								if (item.Link == null) item.Link = link;
								break;
						}
					}
					break;
				case XmlNodeType.EndElement:
					if (reader.LocalName == "item")
						return item;
					break;
			}
		}
		// Reached when the document ends before the closing item tag.
		throw new Exception();
	}

	string ReadUntil(XmlTextReader reader, string tag) {
		StringBuilder s = new StringBuilder();
		// Text is collected only at depth 0, directly inside tag, while CDATA is appended at any
		// depth. A nested end tag with the same name does not end the read, because depth is above
		// 0 at that point.
		int elementdepth = 0;
		while (reader.Read()) {
			switch (reader.NodeType) {
				case XmlNodeType.Element:
					if (!reader.IsEmptyElement) elementdepth++;
					break;
				case XmlNodeType.EndElement:
					if (reader.LocalName == tag && elementdepth == 0) return s.ToString();
					elementdepth--;
					break;
				case XmlNodeType.Text:
					if (elementdepth == 0) {
						s.Append(reader.Value);
					}
					break;
				case XmlNodeType.CDATA:
					s.Append(reader.Value);
					break;
			}
		}
		throw new Exception();
	}
}
}
}
