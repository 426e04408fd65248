/*
 * Serves a download described by an encrypted query string that decrypts to semicolon-separated
 * fields. If the first field names an existing file, that file is sent directly, with the second
 * field supplying the name and content type. Otherwise the first field is read as an attachment
 * ID, and its stored file name is looked up in the database. Images can come back as thumbnails,
 * other files are streamed, and over-limit files are served through a temp-directory redirect;
 * anything unmatched gets a placeholder image.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Drawing;
using System.Drawing.Imaging;
using DravaTor.C;
namespace DravaTor
{
public class Download_Page : System.Web.UI.Page
{
	#region events
	private void Page_Load (object sender, System.EventArgs e)
	{
		string[] queryS = null;

		// Any decryption or split failure is swallowed and leaves queryS null.
		try { queryS = C.Security.DecryptQueryString (C.Security.key_File).Split (new char[] { ';' }); }
		catch {}

		if (queryS == null) { Response.Clear (); Response.End (); return; }

		// Response.End aborts the request, so no later step runs after a successful write.
		if (System.IO.File.Exists (queryS[0])) {
			Response.Clear ();
			Response.AppendHeader ("Content-Disposition", "attachment; filename=" + Attachment.DownloadFileName (DbName.FileName (queryS[1])));
			Response.ContentType = Attachment.ContentType (queryS[1]);
			Response.WriteFile (queryS[0]);
			Response.End ();
		}

		int ID = Parser.ToInt32 (queryS[0]);

		DbConnection conn = new DbConnection (C.Conn.ConnectionString);
		conn.Open ();

		string fileName = Attachment.FileName (ID, conn);
		bool isImage = Attachment.IsImage (System.IO.Path.GetExtension (fileName));

		conn.Close ();
		conn.Dispose ();

		// For example, "12;report.pdf" passes only if attachment 12 is stored as report.pdf, while
		// a bare "12" passes only for images.
		if (fileName.Length > 0 && ((queryS.Length > 1 && fileName == queryS[1]) || (queryS.Length == 1 && isImage == true))) {
			string filePath = Attachment.FilePath (ID, System.Config.RootPath, fileName);

			if (isImage) {
				// The third and fourth fields give the thumbnail size, and a size of zero for both
				// skips the thumbnail.
				int width = Parser.ToInt32 (Parser.ToString (queryS, 2));
				int height = Parser.ToInt32 (Parser.ToString (queryS, 3));

				if (width != 0 || height != 0) {
					// If the thumbnail fails or is null, control falls through and the full file
					// is sent.
					try {
						System.Drawing.Image image = C.Moduls.Gallery.Thumbnail (filePath, width, height);
						if (image != null) {
							EncoderParameters myEncoderParameters = new EncoderParameters (1);
							myEncoderParameters.Param[0] = new EncoderParameter (System.Drawing.Imaging.Encoder.Quality, 100L);

							Response.Clear ();
							Response.AppendHeader ("Content-Disposition", "attachment; filename=" + Attachment.DownloadFileName (DbName.FileName (fileName)));
							Response.ContentType = Attachment.ContentType ("x.jpg");
							image.Save (Response.OutputStream, ImageCodecInfo.GetImageEncoders ()[1], myEncoderParameters);
							image.Dispose ();
							Response.End ();
						}
					}
					catch {}
				}
			}

			if (C.Files.Size (filePath) < 52428800) {
				Response.Clear ();
				// Images omit "attachment" so the browser can show them inline.
				Response.AppendHeader ("Content-Disposition", (isImage ? "" : "attachment; ") +  "filename=" + Attachment.DownloadFileName (DbName.FileName (fileName)));
				Response.ContentType = Attachment.ContentType (fileName);
				if (System.IO.File.Exists (filePath)) Response.WriteFile (filePath);
				Response.End ();
			}
			else {
				fileName = DbName.FileName (fileName);
				// At or above the size limit, the file is copied into a new temp folder, and the
				// client is redirected to Temp/ followed by that folder's last path segment.
				string tempDir = C.Temp.CreateTempDirectory (false);
				System.IO.File.Copy (filePath, tempDir + @"\" + fileName, true);
				Response.Redirect ("Temp/" + tempDir.Substring (tempDir.LastIndexOf ('\\') + 1) + "/" + fileName);
			}
		}

		// This placeholder is sent when the ID or name check fails.
		Response.Clear ();
		Response.ContentType = "image/pjpeg";
		Response.WriteFile (MapPath ("Images/10x10.jpg"));
		Response.End ();
	}
	#endregion
	#region Web Designer generated code

	protected override void OnInit (EventArgs e)
	{
		InitializeComponent ();
		base.OnInit (e);
	}

	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent ()
	{    
		this.Load += new System.EventHandler (this.Page_Load);
	}
	#endregion
}
}
