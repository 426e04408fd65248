/*
 * Lists the image files in the folder mapped from Dir('/') and returns img tags for them that
 * point at cached resized copies. It also reads per-file captions from description.txt in the same
 * folder. Img reuses an existing .Thumbnail or .Thumbnail2 copy that sits beside the image.
 * Otherwise it shrinks a wider image with Thumbnail_MaxWidth and saves the result, and on failure
 * it points the tag at Thumbnail.aspx. GetFiles skips the cached copies by their marker, and
 * OnKeyDown builds a script that navigates between pages by key.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace DravaTor.C.Moduls {

	internal class Gallery {

		private DataTable data = new DataTable();

		/// <summary>
		/// Each non-empty line of the form name|description adds a row. Lines with no pipe are
		/// skipped, and text after a second pipe is dropped. A missing or unreadable file leaves
		/// the table empty.
		/// </summary>
		public Gallery() {
			data.Columns.Add("name");
			data.Columns.Add("description");
			try {
				string description = System.Web.HttpContext.Current.Server.MapPath(Dir('/') + "description.txt");
				StreamReader sr = new StreamReader(description, Files.GetEncoding(description));
				while (sr.Peek() >= 0) {
					string line = sr.ReadLine();
					if (line.Length != 0) {
						string[] a = line.Split('|');
						if (a.Length >= 2) data.Rows.Add(new object[] { a[0].Trim().ToLower(), a[1].Trim() });
					}
				}
				sr.Close();
			}
			catch {
			}
		}

		public void Dispose() {
			data.Dispose();
			data = null;
		}

		/// <summary>
		/// Only the lower-cased file name part of name is compared, so a full path or a different
		/// case still matches, and the first matching row wins. With no match, HTML output gets a
		/// non-breaking space.
		/// </summary>
		public string Description(object name, bool html) {
			string filename = Path.GetFileName(name.ToString()).ToLower();
			foreach (DataRow row in data.Rows) {
				if (row[0].ToString() == filename) return row[1].ToString();
			}
			return html ? "&nbsp;" : "";
		}

		public static bool Licence {
			get {
				return DravaTor.C.Licence.Get("Gallery");
			}
		}

		/// <summary>
		/// Appends lastchar to System.Config.UrlIdentifier, for example '/' for a folder path or
		/// '&amp;' before further query values. A null identifier gives an empty string.
		/// </summary>
		public static string Dir(char lastchar) {
			string dir = System.Config.UrlIdentifier;
			return dir == null ? "" : dir + lastchar;
		}

		public static ArrayList GetFiles() {
			ArrayList al = new ArrayList();
			try {
				foreach (string file in Directory.GetFiles(System.Web.HttpContext.Current.Server.MapPath(Dir('/')))) {
					// The .Thumbnail test also matches .Thumbnail2 copies, so neither cached size
					// is listed. Only the listed extensions are kept, compared in lower case, and
					// any error yields the list gathered so far.
					if (file.IndexOf(".Thumbnail") == -1) {
						string extension = Path.GetExtension(file).ToLower();
						if (extension == ".bmp" || extension == ".gif" || extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".tif") al.Add(file);
					}
				}
			}
			catch {
			}
			return al;
		}

		public static string Img(string path, bool small) {
			string append = small ? ".Thumbnail" : ".Thumbnail2";

			string name = Path.GetFileName(path);

			// The marker goes before the extension, so photo.png becomes photo.Thumbnail.png.
			string temppath = Path.ChangeExtension(path, append + Path.GetExtension(name));
			string tempname = Path.GetFileName(temppath);

			if (File.Exists(temppath)) return "<img src=\"" + Dir('/') + tempname + "\">";

			int width = small ? 120 : 750;
			try {
				System.Drawing.Image im = System.Drawing.Image.FromFile(path);
				// An image no wider than the target width is shown as the original, and no copy is
				// made.
				if (im.Width <= width) {
					im.Dispose();
					return "<img src=\"" + Dir('/') + name + "\">";
				}

				temppath = Path.ChangeExtension(temppath, ".jpg");
				tempname = Path.GetFileName(temppath);

				EncoderParameters ep = new EncoderParameters(1);
				ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);

				System.Drawing.Image im2 = Thumbnail_MaxWidth(im, width);
				im2.Save(temppath, ImageCodecInfo.GetImageEncoders()[1], ep);

				im2.Dispose();
				im.Dispose();

				return "<img src=\"" + Dir('/') + tempname + "\">";
			}
			catch {
				// A load, resize or save failure makes the tag request Thumbnail.aspx instead,
				// passing the file name and the width in the query.
				return "<img src=\"Thumbnail.aspx?" + Dir('&') + "name=" + name + "&width=" + width + "\">";
			}
		}

		/// <summary>
		/// The height keeps the aspect ratio by integer division. For example, 1600x1200 at width
		/// 750 gives 750*1200/1600 = 750, and a result of 0 is raised to 1. Width 120 uses
		/// GetThumbnailImage. Any other width is drawn with high-quality bicubic settings onto a
		/// white 24-bit bitmap, so transparent areas turn white.
		/// </summary>
		public static System.Drawing.Image Thumbnail_MaxWidth(System.Drawing.Image im, int width) {
			int height = width * im.Height / im.Width;
			if (height == 0) height = 1;

			if (width == 120) return im.GetThumbnailImage(width, height, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);

			Bitmap im2 = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			im2.SetResolution(im.HorizontalResolution, im.VerticalResolution);
			Graphics g2 = Graphics.FromImage(im2);
			g2.Clear(System.Drawing.Color.White);
			g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			g2.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			g2.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			g2.DrawImage(im, new System.Drawing.Rectangle(0, 0, im2.Width, im2.Height), new System.Drawing.Rectangle(0, 0, im.Width, im.Height), GraphicsUnit.Pixel);
			g2.Dispose();

			return im2;
		}

		/// <summary>
		/// Mirrors Thumbnail_MaxWidth with the height fixed. For example, 800x600 at height 120
		/// gives width 160 through GetThumbnailImage.
		/// </summary>
		public static System.Drawing.Image Thumbnail_MaxHeight(System.Drawing.Image im, int height) {
			int width = height * im.Width / im.Height;
			if (width == 0) width = 1;

			if (height == 120) return im.GetThumbnailImage(width, height, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);

			Bitmap im2 = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			im2.SetResolution(im.HorizontalResolution, im.VerticalResolution);
			Graphics g2 = Graphics.FromImage(im2);
			g2.Clear(System.Drawing.Color.White);
			g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			g2.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			g2.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			g2.DrawImage(im, new System.Drawing.Rectangle(0, 0, im2.Width, im2.Height), new System.Drawing.Rectangle(0, 0, im.Width, im.Height), GraphicsUnit.Pixel);
			g2.Dispose();

			return im2;
		}

		/// <summary>
		/// Returns null when no resize is needed, and a limit of 0 leaves that side unbounded. When
		/// both limits are exceeded, the side with the larger overshoot ratio is fitted. For
		/// example, 2000x1000 within 500x400 gives ratios 4 &gt; 2.5, so the width is fitted and
		/// the result is 500x250. The caller owns the returned image.
		/// </summary>
		public static System.Drawing.Image Thumbnail(string path, int maxwidth, int maxheight) {
			System.Drawing.Image im = System.Drawing.Image.FromFile(path);
			System.Drawing.Image im2 = null;

			if (maxwidth != 0 && maxheight == 0) {
				if (im.Width > maxwidth) im2 = Thumbnail_MaxWidth(im, maxwidth);
			}
			else if (maxwidth == 0 && maxheight != 0) {
				if (im.Height > maxheight) im2 = Thumbnail_MaxHeight(im, maxheight);
			}
			else if (im.Width > maxwidth && im.Height <= maxheight) {
				im2 = Thumbnail_MaxWidth(im, maxwidth);
			}
			else if (im.Width <= maxwidth && im.Height > maxheight) {
				im2 = Thumbnail_MaxHeight(im, maxheight);
			}
			else if (im.Width > maxwidth && im.Height > maxheight) {
				if ((double)im.Width / (double)maxwidth > (double)im.Height / (double)maxheight) {
					im2 = Thumbnail_MaxWidth(im, maxwidth);
				}
				else {
					im2 = Thumbnail_MaxHeight(im, maxheight);
				}
			}
			im.Dispose();

			return im2;
		}

		public static bool ThumbnailCallback() {
			return false;
		}

		/// <summary>
		/// Emits a script function key(e) that sets location to up, down, home or end for the
		/// matching key codes and returns false for those keys. An empty URL still returns false
		/// but stays on the page. Each URL passes through Client.Text before being quoted. When
		/// homepage is false, one extra key code is accepted for up and one for down.
		/// </summary>
		public static string OnKeyDown(bool homepage, string up, string down, string home, string end) {
			StringBuilder sb = new StringBuilder();
			DravaTor.C.Client.JavaScript1(sb);
			sb.Append("function key(e) { var up = '");
			sb.Append(DravaTor.C.Client.Text(up));
			sb.Append("', down = '");
			sb.Append(DravaTor.C.Client.Text(down));
			sb.Append("', home = '");
			sb.Append(DravaTor.C.Client.Text(home));
			sb.Append("', end = '");
			sb.Append(DravaTor.C.Client.Text(end));
			sb.Append("', r = true; if (e.keyCode == 33");
			if (!homepage) sb.Append(" || e.keyCode == 37");
			sb.Append(") { if (up != '') location = up; r = false; } else if (e.keyCode == 34");
			if (!homepage) sb.Append(" || e.keyCode == 39");
			sb.Append(") { if (down != '') location = down; r = false; } else if (e.keyCode == 36) { if (home != '') location = home; r = false; } else if (e.keyCode == 35) { if (end != '') location = end; r = false; } return r; }");
			DravaTor.C.Client.JavaScript2(sb);
			return sb.ToString();
		}
	}
}
