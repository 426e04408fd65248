/*
 * Renders a picture gallery through three pages. Default shows every file from
 * C.Moduls.Gallery.GetFiles as thumbnails in tables five wide. Detail shows one picture, chosen by
 * the name query value, with links to its neighbours. Thumbnail streams a picture scaled down to a
 * requested width. Default and Detail check the module licence first and carry the scroll offset
 * between them in an sy query value. They also append the output of Gallery.OnKeyDown, built from
 * their first, previous, next and last links.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Drawing;
using DravaTor.C;

namespace DravaTor.Gallery
{
	public class Default : Page
	{
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Literal h2;
		protected System.Web.UI.WebControls.Literal title;
		private C.User user;

		private void Page_Load(object sender, EventArgs e)
		{
			string previous = "", next = "", first = "", last = "";
			// Set first, with empty links, so that the early licence return still renders the
			// OnKeyDown output.
			l.Text = C.Moduls.Gallery.OnKeyDown(true, previous, next, first, last);

			if (!C.Moduls.Gallery.Licence)
			{
				title.Text = user.Dictionary[384];
				h2.Text = "<h2>" + String.Format(user.Dictionary[65], "Gallery") + "</h2>";
				return;
			}
			C.Moduls.Gallery gallery = new C.Moduls.Gallery();

			string description = gallery.Description("..", false);
			// The gallery's own description serves as the title; when it is empty, dictionary text
			// is used instead.
			title.Text = (description.Length == 0) ? user.Dictionary[384] : description;
			h2.Text = "<h2>" + description + "</h2>";
			System.Collections.ArrayList files = C.Moduls.Gallery.GetFiles();
			System.Text.StringBuilder text = new System.Text.StringBuilder();

			// void_size is the number of columns per table, and j is the index of the first file
			// in the current table.
			int j = 0, void_size = 5;

			if (files.Count == 0)
				text.Append("<h2>Galerie neobsahuje žádné obrázky.</h2>");
			else
			{
				Client.JavaScript1(text);
				// go() appends the current scroll offset as sy before navigating, so coming back
				// can restore the view.
				text.Append("function attachEvent2(o, type, listener) { if (o.addEventListener) { o.addEventListener(type, listener, false); return true; } if (o.attachEvent) return o.attachEvent('on' + type, listener); } function scrollTop2(o) { if (o == null) o = window; return o.pageYOffset ? o.pageYOffset : o.document.documentElement && o.document.documentElement.scrollTop ? o.document.documentElement.scrollTop : o.document.body && o.document.body.scrollTop ? o.document.body.scrollTop : 0; } function go(url) { location = url + '&sy=' + scrollTop2(); return false; }");
				int sy = Parser.ToInt32(Config.QueryString("sy"));
				// When an sy value is present, the window scrolls back to it after load.
				if (sy != 0) text.Append(" attachEvent2(window, 'load', function() { window.scrollTo(0, " + sy + "); });");
				Client.JavaScript2(text);

				// Each pass builds one table with three rows: names, linked thumbnails and
				// descriptions. Positions past the end get *_empty cells. For example, with 7
				// files, j=0 covers files 0–4, j=5 covers files 5 and 6 plus three empty cells,
				// and the loop stops at j=10.
				do
				{
					text.Append("<table cellspacing=1 cellpadding=4 align=center>");
					
					text.Append("<tr class=tr0>");
					for (int i = j; i < j + void_size; i++)
					{
						text.Append((i < files.Count) ?
							"<td class=td0>" + System.IO.Path.GetFileName(files[i].ToString()) + "</td>" :
							"<td class=td0_empty></td>");
					}
					text.Append("</tr>");

					text.Append("<tr class=tr1>");
					for (int i = j; i < j + void_size; i++)
					{
						if (i < files.Count)
						{
							string href = "Detail.aspx?" + C.Moduls.Gallery.Dir('&') + "name=" + System.IO.Path.GetFileName(files[i].ToString());
							// next and first both become the first file's link and last becomes
							// the final file's link; previous stays empty on this page.
							if (next.Length == 0) next = href;
							if (i == 0) first = href;
							if (i == files.Count - 1) last = href;

							// The onclick returns go()'s false, so navigation goes through go and
							// carries sy.
							text.Append("<td class=td1><a onclick=\"return go(this.href);\" href=\"" + href + "\">");
							text.Append(C.Moduls.Gallery.Img(files[i].ToString(), true));
							text.Append("</a></td>");
						}
						else text.Append("<td class=td1_empty></td>");
					}
					text.Append("</tr>");

					text.Append("<tr class=tr2>");
					for (int i = j; i < j + void_size; i++)
					{
						text.Append((i < files.Count) ? "<td class=td2>" + gallery.Description(files[i], true) + "</td>" : "<td class=td2_empty></td>");
					}
					text.Append("</tr>");
					text.Append("</table>");

					j += void_size;
				}
				while (j < files.Count);
			}

			// Replaces the early text with the full grid and OnKeyDown output built from the
			// collected links.
			l.Text = text.ToString() + C.Moduls.Gallery.OnKeyDown(true, previous, next, first, last);
			DomLib.Setup(Page);

			gallery.Dispose();
			gallery = null;
		}
		
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
		}
		
		private void InitializeComponent()
		{    
			Load += new System.EventHandler(Page_Load);
		}		
	}

	public class Detail : Page
	{
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Literal h2;
		protected System.Web.UI.WebControls.Literal title;
		private C.User user;

		private void Page_Load(object sender, EventArgs e)
		{
			string previous = "", next = "", first = "", last = "";
			l.Text = C.Moduls.Gallery.OnKeyDown(false, previous, next, first, last);

			if (!C.Moduls.Gallery.Licence)
			{
				title.Text = user.Dictionary[384];
				h2.Text = "<h2>" + String.Format(user.Dictionary[65], "Gallery") + "</h2>";
				return;
			}
			C.Moduls.Gallery gallery = new C.Moduls.Gallery();

			string description = gallery.Description("..", false);
			title.Text = (description.Length == 0) ? user.Dictionary[384] : description;
			
			// Without a name, only the title is set and the page ends.
			string name = Request.QueryString["name"];
			if (name == null)
			{
				gallery.Dispose();
				gallery = null;
				return;
			}

			try
			{
				// Called only for its exception: a name that GetExtension rejects ends the page.
				System.IO.Path.GetExtension(name);
			}
			catch
			{
				gallery.Dispose();
				gallery = null;
				return;
			}

			System.Collections.ArrayList files = C.Moduls.Gallery.GetFiles();
			if (files.Count == 0)
			{
				gallery.Dispose();
				gallery = null;
				return;
			}

			int j = 0;
			// The match is exact and case-sensitive. If no file matches, j stays 0, so the first
			// picture is shown without a name in the title.
			for (int i = 0; i < files.Count; i++)
				if (System.IO.Path.GetFileName(files[i].ToString()) == name)
				{
					title.Text += " - " + name;
					j = i;
					break;
				}

			System.Text.StringBuilder text = new System.Text.StringBuilder();
			string path = C.Moduls.Gallery.Dir('&'), href;
			string identifier = Config.UrlIdentifier;
			// sy is re-emitted as a number, so any value that parses to 0 travels on as "0".
			string sy = Parser.ToInt32(Config.QueryString("sy")).ToString();

			// navigation file[0]..file[j-1] file[j] file[j+1]..file[n-1]
			text.Append("<table cellspacing=1 cellpadding=4 align=center><tr>");

			first = "Detail.aspx?" + path + "name=" + System.IO.Path.GetFileName(files[0].ToString()) + "&sy=" + sy;
			// First and last links are always built, but they are wrapped in anchors only when the
			// picture is not already at that end.
			text.Append("<td class=nav>"); if (j > 0) text.Append("<a href=\"" + first + "\">"); text.Append("|&lt;"); if (j > 0) text.Append("</a>"); text.Append("</td>");

			text.Append("<td class=nav>");
			if (j > 0)
			{
				href = "Detail.aspx?" + path + "name=" + System.IO.Path.GetFileName(files[j-1].ToString()) + "&sy=" + sy;
				if (previous.Length == 0) previous = href;
				text.Append("<a href=\"" + href + "\">");
			}
			text.Append("&lt;&lt;"); if (j > 0) text.Append("</a>"); text.Append("</td>");

			// If previous is still empty (the picture is the first), it falls back to this link
			// back to the gallery. next stays empty at the last picture.
			href = "Default.aspx?" + ((identifier == null) ? "sy=" + sy : identifier + "&sy=" + sy);
			if (previous.Length == 0) previous = href;
			text.Append("<td class=navtext><a href=\"" + href + "\">Zpět na galerii</a></td>");
			
			text.Append("<td class=nav>");
			if (j < files.Count-1)
			{
				href = "Detail.aspx?" + path + "name=" + System.IO.Path.GetFileName(files[j+1].ToString()) + "&sy=" + sy;
				if (next.Length == 0) next = href;
				text.Append("<a href=\"" + href + "\">");
			}
			text.Append("&gt;&gt;"); if (j < files.Count-1) text.Append("</a>"); text.Append("</td>");
	
			last = "Detail.aspx?" + path + "name=" + System.IO.Path.GetFileName(files[files.Count-1].ToString()) + "&sy=" + sy;
			text.Append("<td class=nav>"); if (j < files.Count-1) text.Append("<a href=\"" + last + "\">"); text.Append("&gt;|"); if (j < files.Count-1) text.Append("</a>"); text.Append("</td>");

			text.Append("</tr></table>");

			// image detail
			text.Append("<table cellspacing=1 cellpadding=4 align=center style=\"margin-top:5px\">");
			
			text.Append("<tr class=tr0>");
			// The caption is the encoded name plus the position. For example, j=2 in a gallery of
			// 12 files shows 3 and 12.
			text.Append("<td class=td0 style=\"width: 100%\">" + user.Join(" ", HttpUtility.HtmlEncode(name), "(" + user.Join(" ", user.Dictionary[438], j + 1, user.Dictionary[1073], files.Count) + ")") + "</td>");
			text.Append("</tr>");
			
			text.Append("<tr class=tr1>");
			// The picture links to its file under Dir('/') in a new window. Img is called with
			// false here, versus true in the grid.
			text.Append("<td class=td1 style=\"width: 666px; padding: 4px\"><a href=\"" + C.Moduls.Gallery.Dir('/') + System.IO.Path.GetFileName(files[j].ToString()) + "\" target=_blank>");
			text.Append(C.Moduls.Gallery.Img(files[j].ToString(), false));
			text.Append("</a></td>");
			text.Append("</tr>");
			
			text.Append("<tr class=tr2>");
			text.Append("<td class=td2 style=\"width: 100%\">" + gallery.Description(name, true) + "</td>");
			text.Append("</tr>");

			text.Append("</table>");

			l.Text = text.ToString() + C.Moduls.Gallery.OnKeyDown(false, previous, next, first, last);
			DomLib.Setup(Page);

			gallery.Dispose();
			gallery = null;
		}
		
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
		}
		
		private void InitializeComponent()
		{    
			Load += new System.EventHandler(Page_Load);
		}
	}

	public class Thumbnail : System.Web.UI.Page
	{
		private void Page_Load(object sender, EventArgs e)
		{
			string name = Request.QueryString["name"];
			if (name == null) return;

			// Both paths are mapped so that IsInDirectory can reject names, such as ones
			// containing "..", that resolve outside the gallery folder.
			string dir = Server.MapPath(C.Moduls.Gallery.Dir('/'));
			string path = Server.MapPath(C.Moduls.Gallery.Dir('/') + name);
			if (!IsInDirectory(dir, path)) return;
			if (!System.IO.File.Exists(path)) return;

			int width = Parser.ToInt32(Request.QueryString["width"]);
			// A width that Parser.ToInt32 turns into 0 ends the request with nothing written.
			if (width == 0) return;

			Response.Clear();
			Response.AppendHeader("Content-Disposition", "filename=" + Attachment.DownloadFileName(name));

			Image image = Image.FromFile(path);
			// A picture no wider than the request is sent unchanged. Otherwise it is scaled by
			// Thumbnail_MaxWidth and encoded at quality 100.
			if (image.Width <= width)
				Response.WriteFile(path);
			else
			{
				Response.ContentType = "image/pjpeg";

				System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
				parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);

				Image temp = C.Moduls.Gallery.Thumbnail_MaxWidth(image, width);
				temp.Save(Response.OutputStream, System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders()[1], parameters);
				temp.Dispose();
			}
			image.Dispose();
			// Ends the response so that no page markup follows the image bytes.
			Response.End();
		}

		/// <summary>
		/// The trailing separator keeps a sibling such as C:\site\gal2 from matching root
		/// C:\site\gal\. Likewise, C:\site\gal\..\x.jpg resolves to C:\site\x.jpg and fails.
		/// </summary>
		private static bool IsInDirectory(string dir, string path)
		{
			string root = System.IO.Path.GetFullPath(dir);
			if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				root += System.IO.Path.DirectorySeparatorChar;
			return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			Load += new System.EventHandler(Page_Load);
		}
	}
}
