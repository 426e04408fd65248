/*
 * Builds and manages file attachments, each stored as a row in the sfiles table plus a file under
 * the root's Files folder named by the row id and its extension. Ids reach the download pages
 * inside encrypted query strings of the form id;filename or path;filename, with max width and
 * height added for thumbnails. The HTML builders wrap those URLs in links, images and client
 * script that open viewer windows. Upload, copy, create and save each insert the sfiles row first
 * and then write the file under the returned id, so the row must exist before FilePath can name
 * its file. The edit flow keeps the id in one text box and a temp file name in a second, and
 * GetValue copies that temp file over the stored one.
 */
namespace DravaTor.C {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	internal class Attachment
	{

		/// <summary>
		/// Same markup that Value(0) would give, returned for an empty attachment.
		/// </summary>
		public const string NullValue = "<span id=0></span>";

		/// <summary>
		/// Deletes every lock row for the login name; the name is formatted for the command's
		/// driver by ParserSql.ToString before being joined into the statement.
		/// </summary>
		public static void Unlock(string loginname, DbCommand cmd) {
			cmd.CommandText = "DELETE FROM sfiles_lock WHERE loginname = " + ParserSql.ToString(loginname, cmd.Driver);
			cmd.ExecuteNonQuery();
		}

		public static string Value(int value) {
			return "<span id=" + value.ToString() + "></span>";
		}

		/// <summary>
		/// Id 0 means no attachment and yields "". Otherwise id and filename are joined with ';'
		/// and encrypted with the file key and IV, e.g. 42 and a.pdf become the encrypted form of
		/// 42;a.pdf.
		/// </summary>
		public static string Url(int value, string filename) {
			if (value == 0) return "";
			return "Download.aspx?" + DravaTor.Security.Encrypt(value.ToString() + ";" + filename, Security.key_File, Security.IV);
		}

		/// <summary>
		/// Thumbnail payload with max width and height as third and fourth fields, e.g.
		/// 42;a.png;120;80. The image builders pass 0 and 0 for full size.
		/// </summary>
		static string Url(int value, string filename, int maxwidth, int maxheight) {
			if (value == 0) return "";
			return "Download.aspx?" + DravaTor.Security.Encrypt(value.ToString() + ";" + filename + ";" + maxwidth.ToString() + ";" + maxheight.ToString(), Security.key_File, Security.IV);
		}

		/// <summary>
		/// No zero check here; prefix stays outside the encryption, e.g. "../" gives
		/// ../Download.aspx?&lt;payload&gt;.
		/// </summary>
		public static string Url(string path, string filename, string prefix) {
			return prefix + "Download.aspx?" + DravaTor.Security.Encrypt(path + ";" + filename, Security.key_File, Security.IV);
		}

		/// <summary>
		/// Same id;filename payload as Url but for DownloadFile.aspx, used by FileLink for files
		/// that are neither shown images nor HTML.
		/// </summary>
		public static string FileUrl(int value, string filename) {
			if (value == 0) return "";
			return "DownloadFile.aspx?" + DravaTor.Security.Encrypt(value.ToString() + ";" + filename, Security.key_File, Security.IV);
		}

		public static string FileUrl(string path, string filename, string prefix) {
			return prefix + "DownloadFile.aspx?" + DravaTor.Security.Encrypt(path + ";" + filename, Security.key_File, Security.IV);
		}

		/// <summary>
		/// Same payload for DownloadImage.aspx, which the link builders open in a resizable 300 by
		/// 100 window.
		/// </summary>
		public static string ImageUrl(int value, string filename) {
			if (value == 0) return "";
			return "DownloadImage.aspx?" + DravaTor.Security.Encrypt(value.ToString() + ";" + filename, Security.key_File, Security.IV);
		}

		public static string ImageUrl(string path, string filename, string prefix) {
			return prefix + "DownloadImage.aspx?" + DravaTor.Security.Encrypt(path + ";" + filename, Security.key_File, Security.IV);
		}

		/// <summary>
		/// conn may be null; Temp.Add receives it either way. The connection is closed before
		/// Response.Redirect(url) because that call ends the request by throwing, so nothing after
		/// it runs.
		/// </summary>
		public static void Flush(Page page, string path, string filename, DbConnection conn) {
			Temp.Add(path, conn);

			if (conn != null) {
				conn.Close();
				conn.Dispose();
			}

			page.Response.Redirect(Attachment.FileUrl(path, filename, ""));
		}

		/// <summary>
		/// The href always holds the Download.aspx URL; the onclick picks the viewer by extension,
		/// and each onclick ends with return false so the href is not followed.
		/// </summary>
		public static string FileLink(int value, string filename, bool size, User user, DbConnection conn) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<a class=lf href=\"");
			sb.Append(Url(value, filename));
			sb.Append("\"");
			// GetExtension gives "" for a name without a dot, which falls to the last branch.
			string ext = System.IO.Path.GetExtension(filename).ToLower();

			// IsImage counts TIFF as an image, but here TIFF goes down the file branch.
			if (DravaTor.C.Attachment.IsImage(ext) && ext != ".tif" && ext != ".tiff") {
				sb.Append(" onclick=\"cancelBubble2(event); ");
				sb.Append(Client.OpenResizable(ImageUrl(value, filename), 300, 100));
				sb.Append(" return false;\"");
			}
			else if (ext == ".htm" || ext == ".html") {
				sb.Append(" target=\"_blank\"");
			}
			else {
				sb.Append(" onclick=\"cancelBubble2(event); ");
				sb.Append(Client.Open(FileUrl(value, filename)));
				sb.Append(" return false;\"");
			}
			sb.Append(" title=\"");
			// The tooltip is dictionary entry 697 followed by an ellipsis.
			sb.Append(user.Join("", user.Dictionary[697], "..."));
			sb.Append("\">");
			// With size set, the size is read from disk through FilePath, which queries sfiles
			// again for the name, and shown in parentheses after the filename.
			sb.Append(user.Join(" ", filename, size? "(" + Files.Size2(DravaTor.C.Attachment.FilePath(value, user.Settings.RootPath, conn)) + ")": ""));
			sb.Append("</a>");
			return sb.ToString();
		}

		/// <summary>
		/// Differs from the id form in two ways: TIFF goes to the image viewer as IsImage says, and
		/// the size is always shown, read straight from path.
		/// </summary>
		public static string FileLink(string path, string filename, string prefix, User user) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<a class=lf href=\"");
			sb.Append(Url(path, filename, prefix));
			sb.Append("\"");
			string ext = System.IO.Path.GetExtension(filename).ToLower();

			if (DravaTor.C.Attachment.IsImage(ext)) {
				sb.Append(" onclick=\"cancelBubble2(event); ");
				sb.Append(Client.OpenResizable(ImageUrl(path, filename, prefix), 300, 100));
				sb.Append(" return false;\"");
			}
			else if (ext == ".htm" || ext == ".html") {
				sb.Append(" target=\"_blank\"");
			}
			else {
				sb.Append(" onclick=\"cancelBubble2(event); ");
				sb.Append(Client.Open(FileUrl(path, filename, prefix)));
				sb.Append(" return false;\"");
			}
			sb.Append(" title=\"");
			sb.Append(user.Join("", user.Dictionary[697], "..."));
			sb.Append("\">");
			sb.Append(user.Join(" ", filename, "(" + Files.Size2(path)  + ")"));
			sb.Append("</a>");
			return sb.ToString();
		}

		/// <summary>
		/// Id 0 gives NullValue; otherwise the name is read from sfiles, and the id marker is
		/// prepended only for pickers.
		/// </summary>
		public static string FILE(int value, bool size, bool picker, User user, DbConnection conn) {
			if (value == 0) return NullValue;
			return (picker? Value(value): "") + FileLink(value, DravaTor.C.Attachment.FileName(value, conn), size, user, conn);
		}

		/// <summary>
		/// A non-null filename skips the sfiles lookup.
		/// </summary>
		public static string IMG(int value, bool size, bool picker, string filename, int maxwidth, int maxheight, HtmlTable table, User user, DbConnection conn) {
			if (value == 0) return NullValue;
			if (filename == null) filename = DravaTor.C.Attachment.FileName(value, conn);
			string ext = System.IO.Path.GetExtension(filename).ToLower();

			// TIFF is rendered as a plain file link instead of an img element.
			if (ext == ".tif" || ext == ".tiff") {
				return FILE(value, size, picker, user, conn);
			}

			// With no size limits a full-size image is returned. Given a table, it takes
			// dictionary entry 140 as title, runs Client.Resize(table, false) on load and closes
			// the window on click; otherwise the title is the filename.
			if (maxwidth == 0 && maxheight == 0) {
				return Value(value) + "<img src=\"" + Url(value, filename, maxwidth, maxheight) + "\"" + (table != null? " title=\"" + user.Dictionary[140] + "\" onload=\"" + Client.Resize(table, false) + "\" onclick=\"window.close();\" style=\"cursor:" + DomLib.Hand + "\"": " title=\"" + filename + "\"") + " border=\"0\">";
			}
			// With a limit, the thumbnail is wrapped in a link whose click opens the full image in
			// a resizable window. The id marker is prepended in both branches whatever picker
			// says.
			return Value(value) + "<a href=\"" + Url(value, filename) + "\" onclick=\"cancelBubble2(event); " + Client.OpenResizable(ImageUrl(value, filename), 300, 100) + " return false;\" title=\"" + user.Join("", user.Join(" ", user.Dictionary[697], filename), "...") + "\"><img src=\"" + Url(value, filename, maxwidth, maxheight) + "\" border=\"0\"></a>";
		}

		/// <summary>
		/// Opens the ConfirmNewFile dialog with id and type, adding Math.random() so each open uses
		/// a distinct URL. A null result or a false first element makes the handler return false;
		/// otherwise the second element goes into tb2.
		/// </summary>
		public static string New(int value, string type, TextBox tb2) {
			return "var o = jsOpenDialog('" + System.Config.Dots2Root + "ConfirmNewFile.aspx?id=" + value.ToString() + "&type=" + type + "&random=' + Math.random()); if (o == null || !o[0]) return false; " + Client.ID(tb2) + ".value = o[1];";
		}

		/// <summary>
		/// Edit later compares this ov attribute with the current text.
		/// </summary>
		public static void SaveOriginalValue(TextBox tb) {
			tb.Attributes["ov"] = tb.Text;
		}

		/// <summary>
		/// Calls loadUrl with FileLock.aspx for the id and the file URL carrying the target box id
		/// and tb2's value, URI-encoded with '+' further escaped as %2B. copy=id is added only
		/// while tb still holds the text saved by SaveOriginalValue, so that call must come first.
		/// </summary>
		static string Edit(int value, string filename, TextBox tb, TextBox tb2, User user) {
			return "loadUrl('" + System.Config.Dots2Root + "FileLock.aspx?id=" + Convert.ToString(value) + "', 'file_Edit', '" + System.Config.Dots2Root + Attachment.FileUrl(value, filename) + (tb.Attributes["ov"] == tb.Text? "&copy=" + Convert.ToString(value): "") + "&tb=" + tb.ClientID + "&temp=' + replaceAll(encodeURI(" + Client.ID(tb2) + ".value), '+', '%2B')); return false;";
		}

		/// <summary>
		/// The edit button shows only for a nonzero id while DomLib.IsIE holds. With no temp name
		/// in tb2 the label gets the full link with size, otherwise just the name; tb2's onchange
		/// rewrites the label to the name escaped by Client.Text.
		/// </summary>
		public static void FILE(int value, Label l, Button btEdit, TextBox tb, TextBox tb2, User user, DbConnection conn) {
			btEdit.Visible = value != 0 && DomLib.IsIE;
			if (value == 0) {
				l.Text = "";
				return;
			}
			string filename = DravaTor.C.Attachment.FileName(value, conn);
			l.Text = tb2.Text.Length == 0? Attachment.FileLink(value, filename, true, user, conn): filename;
			btEdit.Attributes["onclick"] = Edit(value, filename, tb, tb2, user);
			tb2.Attributes["onchange"] = Client.ID(l) + ".innerHTML = '" + DravaTor.C.Client.Text(filename) + "'";
		}

		/// <summary>
		/// While tb2 holds a temp name, the preview points at Temp/ plus that name instead of the
		/// stored thumbnail.
		/// </summary>
		public static void IMG(int value, int maxwidth, int maxheight, Label l, Button btEdit, TextBox tb, TextBox tb2, User user, DbConnection conn) {
			btEdit.Visible = value != 0 && DomLib.IsIE;
			if (value == 0) {
				l.Text = "";
				return;
			}
			string filename = DravaTor.C.Attachment.FileName(value, conn);
			l.Text = "<img src=\"" + (tb2.Text.Length == 0? Attachment.Url(value, filename, maxwidth, maxheight) : "Temp/" + tb2.Text) + "\" title=\"" + filename + "\" border=\"0\">";
			btEdit.Attributes["onclick"] = Edit(value, filename, tb, tb2, user);
			tb2.Attributes["onchange"] = Client.ID(l) + ".innerHTML = '" + DravaTor.C.Client.Text("<div style=\"height:16px;padding-top:4px\">" + filename + "</div>") + "'";
		}

		/// <summary>
		/// Clearing tb2 means a following GetValue copies nothing.
		/// </summary>
		public static void SetValue(int value, TextBox tb, TextBox tb2) {
			tb.Text = value.ToString();
			tb2.Text = "";
		}

		/// <summary>
		/// Example: id 42 and tb2 "x/a.doc" give Temp\x\a.doc, which is copied to Files\42.doc when
		/// it exists, lies inside Temp and differs in last write time.
		/// </summary>
		public static int GetValue(TextBox tb, TextBox tb2, bool onsave, User user) {
			int value = Parser.ToInt32(user.RemoveUnsafeTags(tb.Text));
			string filename = user.RemoveUnsafeTags(tb2.Text);

			if (value != 0 && filename.Length != 0) {
					string rootpath = System.Config.RootPath;
					// Slashes coming from the page become backslashes before the path is joined.
					string temppath = rootpath + @"Temp\" + filename.Replace("/", @"\");
					if (System.IO.File.Exists(temppath) && Inside(temppath, rootpath + @"Temp\")) {
						string filepath;
						// Matching write times skip the copy. The target takes its extension from
						// the temp file, not from the stored name.
						if (System.IO.File.GetLastWriteTime(temppath) != System.IO.File.GetLastWriteTime(filepath = DravaTor.C.Attachment.FilePath(value, rootpath, temppath))) {
							System.IO.File.Copy(temppath, filepath, true);
						}
					}
			}

			// Outside a save the temp name stays in tb2.
			if (onsave) {
				tb2.Text = "";
			}

			return value;
		}

		/// <summary>
		/// Returns 0 when nothing was posted or the upload is empty; otherwise the new sfiles id.
		/// </summary>
		public static int Add(HtmlInputFile file, string rootpath, DbConnection conn) {
			int value = 0;

			if (file.PostedFile != null) {
				int length = file.PostedFile.ContentLength;
				int maxSize = 250;  // sfiles.filename nvarchar(250)

				if (length > 0) {
					string filename = System.IO.Path.GetFileNameWithoutExtension(file.PostedFile.FileName);
					string ext = System.IO.Path.GetExtension(file.PostedFile.FileName);
					// Name and extension are cut to fit 250 characters, extension first. Example:
					// a 248-character name with .docx is cut to 250 - 5 = 245 characters, giving
					// 250 in all.
					if (ext.Length > maxSize) ext = ext.Substring(0, maxSize - 1);
					if (filename.Length + ext.Length > maxSize) filename = filename.Substring(0, maxSize - ext.Length);
					filename += ext;

					DbCommand cmd = new DbCommand(conn);
					DataSaver saver = new DataSaver("sfiles", 0, cmd);
					saver.Add("filename", filename);
					saver.Add("type", file.PostedFile.ContentType);

					// When the insert with the browser's content type fails, it is retried once
					// with application/octet-stream; a second failure propagates.
					try {
						value = saver.Execute();
					}
					catch { // fix for invalid content-type
						saver = new DataSaver("sfiles", 0, cmd);
						saver.Add("filename", filename);
						saver.Add("type", "application/octet-stream");
						value = saver.Execute();
					}

					cmd.Dispose();

					// The file is written after the insert because its name needs the new id; the
					// extension is the one kept in the row.
					file.PostedFile.SaveAs(rootpath + @"Files\" + value.ToString() + ext);
				}
			}

			return value;
		}

		/// <summary>
		/// Returns the new id, or 0 when the id has no sfiles row.
		/// </summary>
		public static int Copy(int value, DbConnection conn) {
			if (value != 0) {
				DbCommand cmd = new DbCommand("SELECT * FROM sfiles WHERE id = " + value.ToString(), conn);
				DbDataReader reader = cmd.ExecuteReader();

				if (reader.Read()) {
					string filename = reader["filename"].ToString();
					string type = reader["type"].ToString();
					string rootpath = System.Config.RootPath;
					string path = DravaTor.C.Attachment.FilePath(value, rootpath, filename);
					// The reader is closed before the insert because the insert runs on the same
					// command and connection.
					reader.Close();

					DataSaver saver = new DataSaver("sfiles", 0, cmd);
					saver.Add("filename", filename);
					saver.Add("type", type);
					value = saver.Execute();

					System.IO.File.Copy(path, DravaTor.C.Attachment.FilePath(value, rootpath, filename), true);
				}
				else { // just in case of error let's prevent unsaved records
					reader.Close();					
					value = 0;
				}

				cmd.Dispose();
			}
			return value;
		}

		/// <summary>
		/// A leading tab marks a template name. Without a usable template an empty file is written.
		/// Returns the new id.
		/// </summary>
		public static int Create(string filename, ref bool printPdf, Page page, System.Data.DataSet ds, DataSaverSynchro dss, User user, DbConnection conn) {
			string rootpath = System.Config.RootPath;
			bool hastemplate = false;

			// are we dealing with a template ?
			if (filename.StartsWith("\x09")) {
				filename = filename.Substring(1);
				if (ds != null) {
					// ds must hold a first table with a first row that has name and template
					// columns.
					ds.Tables[0].Rows[0]["name"] = System.IO.Path.GetFileNameWithoutExtension(filename);
					ds.Tables[0].Rows[0]["template"] = filename;
				}
				// Inside keeps the template source under Templates\ even when the name contains
				// "..".
				if (System.IO.File.Exists(rootpath + @"Templates\" + filename) && Inside(rootpath + @"Templates\" + filename, rootpath + @"Templates\")) {
					hastemplate = true;
				}
			}

			DbCommand cmd = new DbCommand(conn);

			// create record in sfiles
			DataSaver saver = new DataSaver("sfiles", 0, cmd);
			saver.Add("filename", filename);
			saver.Add("type", DravaTor.C.Attachment.ContentType(filename));
			// The row is inserted first; its id names the file on disk.
			int value = saver.Execute();

			cmd.Dispose();

			// path on the file system
			string path = DravaTor.C.Attachment.FilePath(value, rootpath, filename);

			// usual creation
			string lastWriteTimeBeforePrint = null;
			if (hastemplate) {
				System.IO.File.Copy(rootpath + @"Templates\" + filename, path, true);

				// if we have the data, the saver and the template is opened as template, let's call DravaTor.Template.Print and eventually print it
				if (ds != null && dss != null) {
					// Template.Print fills the copied file and returns a file name; when that
					// differs, the row is updated with the new name and its content type.
					string filename2 = Template.Print(page, ds, dss, path, ref lastWriteTimeBeforePrint, 0, dss.FormInfo.ID, dss.nID(0), user, conn);

					if (filename != filename2) {
						cmd = new DbCommand(conn);
						saver = new DataSaver("sfiles", value, cmd);
						saver.Add("filename", filename = filename2);
						saver.Add("type", DravaTor.C.Attachment.ContentType(filename));
						saver.Execute();
						cmd.Dispose();
					}

					// is the template actually a pdf file ?
					if (System.IO.Path.GetExtension(filename).ToLower() == ".pdf") {
						// Only ever set to true here, never reset, so callers must initialise it.
						printPdf = true;
					}
				}
			}
			else {
				Files.Write(path, "");
			}
			return value;
		}

		/// <summary>
		/// Where a stored file lies: Files\ in the root, named by its id and its extension.
		/// </summary>
		public static string FilePath(int value, string rootpath, string filename) {
			// Example: 42 and report.PDF give Files\42.PDF; the extension keeps its case, and a
			// name without one gives Files\42.
			return rootpath + @"Files\" + value.ToString() + System.IO.Path.GetExtension(filename);
		}

		public static string FilePath(int value, string rootpath, DbConnection conn) {
			// Costs one sfiles query; an unknown id yields the name "" and so Files\<id> with no
			// extension.
			return FilePath(value, rootpath, FileName(value, conn));
		}

		/// <summary>
		/// Whether path, with any ".." resolved, lies inside folder (given with its trailing separator).
		/// </summary>
		public static bool Inside(string path, string folder) {
			// Case is ignored. A sibling such as Temp2 fails to match Temp\ only because the
			// folder carries its trailing separator.
			return System.IO.Path.GetFullPath(path).StartsWith(System.IO.Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The file name and the content type of a stored file; null when there is none.
		/// </summary>
		public static string[] Info(int value, DbConnection conn) {
			string[] info = null;
			DbCommand cmd = new DbCommand("SELECT filename, type FROM sfiles WHERE id = @id", conn);
			cmd.AddParameter("@id", value);
			DbDataReader reader = cmd.ExecuteReader();
			if (reader.Read())
				info = new string[] { reader["filename"].ToString(), reader["type"].ToString() };
			reader.Close();
			cmd.Dispose();
			return info;
		}

		/// <summary>
		/// The name of a stored file, "" when there is none.
		/// </summary>
		public static string FileName(int value, DbConnection conn) {
			string[] info = Info(value, conn);
			return info == null ? "" : info[0];
		}

		public static string ContentType(string filename) {
			// Uses System.Web's extension table; unknown extensions map to
			// application/octet-stream.
			return MimeMapping.GetMimeMapping(filename);
		}

		public static bool IsImage(string extension) {
			// Lower-cased here, so any case may be passed in; callers that cannot show TIFF test
			// for it themselves.
			switch (extension.ToLower()) {
				case ".jpg": case ".jpeg": case ".gif": case ".png": case ".bmp": case ".tif": case ".tiff":
					return true;
			}
			return false;
		}

		/// <summary>
		/// The pixel size of a stored image, empty when it cannot be read.
		/// </summary>
		public static System.Drawing.Size ImageSize(int value, string rootpath, DbConnection conn) {
			// A missing file or unreadable image returns Size.Empty; the stream and image are
			// disposed either way.
			try {
				using (System.IO.FileStream fs = System.IO.File.OpenRead(FilePath(value, rootpath, conn)))
				using (System.Drawing.Image image = System.Drawing.Image.FromStream(fs))
					return image.Size;
			}
			catch {
				return System.Drawing.Size.Empty;
			}
		}

		/// <summary>
		/// A file name for the Content-Disposition header: IE reads it URL-encoded, the others
		/// quoted.
		/// </summary>
		public static string DownloadFileName(string filename) {
			// Double quotes are removed so the name cannot end the quoted string early.
			if (DomLib.IsIE) return HttpUtility.UrlPathEncode(filename);
			return "\"" + filename.Replace("\"", "") + "\"";
		}

		/// <summary>
		/// Adds the ids of the stored files that the rich text links (Download.aspx?...) to ids,
		/// a comma-separated list. Links that do not decrypt are passed over.
		/// </summary>
		public static void rtbExport(string html, ref string ids) {
			string link = "Download.aspx?";
			int n = 0, m;
			// Each payload runs from after the '?' to the next double quote, so only double-quoted
			// href values are read.
			while (n < html.Length && (n = html.IndexOf(link, n)) != -1) {
				n += link.Length;
				if ((m = html.IndexOf('"', n)) == -1) break;
				try {
					int id = Parser.ToInt32(DravaTor.Security.Decrypt(html.Substring(n, m - n), Security.key_File, Security.IV).Split(';')[0]);
					// The commas around both sides make the match whole: with ids "3,7", id 7 is
					// found in ",3,7," and skipped, while id 9 gives "3,7,9".
					if (id != 0 && ("," + ids + ",").IndexOf("," + id + ",") == -1)
						ids += (ids.Length == 0 ? "" : ",") + id;
				}
				catch {
				}
			}
		}

		public static int Add(string filename, string path, string rootpath, DbCommand cmd) {
			// The content type comes from the name through MimeMapping.
			return Save(filename, ContentType(filename), path, rootpath, cmd);
		}

		public static int Add(string path, string rootpath, DbCommand cmd) {
			// The stored name is the last part of path.
			return Add(System.IO.Path.GetFileName(path), path, rootpath, cmd);
		}

		/// <summary>
		/// Stores a copy of the file at path as a new attachment and returns its id.
		/// </summary>
		public static int Save(string filename, string type, string path, string rootpath, DbCommand cmd) {
			DataSaver saver = new DataSaver("sfiles", 0, cmd);
			saver.Add("filename", filename);
			saver.Add("type", type);
			int value = saver.Execute();
			// The copy overwrites any file already at the new id's path.
			System.IO.File.Copy(path, FilePath(value, rootpath, filename), true);
			return value;
		}

		/// <summary>
		/// A player for a video: Flash files in the Flash player, the others in the browser's
		/// plug-in for their type.
		/// </summary>
		public static string Video(string filename, string url, object width, object height) {
			// url and filename are attribute-encoded; width and height are joined as given.
			string src = HttpUtility.HtmlAttributeEncode(url);
			string size = " width=\"" + width + "\" height=\"" + height + "\"";
			string title = " title=\"" + HttpUtility.HtmlAttributeEncode(filename) + "\"";
			// .swf uses an object element; other types use embed with ContentType's type and
			// autostart off.
			if (System.IO.Path.GetExtension(filename).ToLower() == ".swf")
				return "<object type=\"application/x-shockwave-flash\" data=\"" + src + "\"" + size + title + "><param name=\"movie\" value=\"" + src + "\"></object>";
			return "<embed src=\"" + src + "\" type=\"" + ContentType(filename) + "\" autostart=\"false\"" + size + title + ">";
		}
	}
}
