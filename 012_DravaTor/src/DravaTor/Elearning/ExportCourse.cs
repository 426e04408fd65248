/*
 * Packages one e-learning course as a zip of static HTML pages and sends it to the browser as a
 * download. Page_Load checks that the course belongs to the current user, copies shared images,
 * scripts and styles into a new temp directory, and renders an index page and then one page per
 * lesson page. It renders them by filling fresh controls through Default.Eval and Course.Eval and
 * writing their markup into StringBuilders. Folders named in the files list are copied in as well.
 * The directory is then zipped and registered with Temp, the copied files are deleted, and the zip
 * is written to the response. DravaTor.C.Sys.Elearning picks one of two layouts throughout: 0 uses
 * A.css, the scripts and the image sets, and any other value uses B.css and Separator.gif.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.Elearning
{
	public class ExportCourse : Page
	{
		/// <summary>
		/// Set in OnInit from User.Current, so it is ready before Page_Load runs.
		/// </summary>
		User user;

		private void Page_Load(object sender, EventArgs e)
		{
			DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			conn.Open();
			conn.Register(null, null, Page, null, user);
			int course = DravaTor.C.Moduls.Elearning.QS_Course;
			// When the course id is 0 or the course is not the user's, nothing is written to the
			// response and only the connection is closed.
			if(course != 0 && DravaTor.C.Moduls.Elearning.IsMyCourse(course, user, conn))
			{
				DataTable course_dt = Data.Get("SELECT * FROM ng_elkurz WHERE id = " + course, conn);
				if(course_dt.Rows.Count != 0)
				{
					// files starts empty and is handed to both Eval calls; afterwards each entry
					// is used as a folder name under Elearning\Files to copy into the export.
					ArrayList files = new ArrayList();
					// Collects the copied and written files so they can be deleted once the zip
					// exists.
					ArrayList delete_files = new ArrayList();
					string root = Config.RootPath;
					string tempdir = DravaTor.C.Temp.CreateTempDirectory(true);
					string language = Language.Convert(user.Language);
					// Arabic falls back to the English image folders.
					if(language == "ar") language = "en";
					Directory.CreateDirectory(tempdir + "Images");
					string file;
					File.Copy(root + "Images\\1x1.gif", file = tempdir + "Images\\1x1.gif", true);
					delete_files.Add(file);
					int lesson, eval;
					string fname, xml;
					if(DravaTor.C.Sys.Elearning == 0)
					{
						xml = Files.Read(root + "Elearning\\A.css");
						// index.html sits at the temp root, so "../" prefixes are stripped from
						// this copy of A.css; the lesson folders get an unmodified copy (see the
						// copy into each lesson folder below).
						Files.Write(tempdir + "A.css", xml.Replace("../", ""));
						File.Copy(root + "domLib.js", file = tempdir + "Images\\domLib.js", true);
						delete_files.Add(file);
						File.Copy(root + "domTT.js", file = tempdir + "Images\\domTT.js", true);
						delete_files.Add(file);
						File.Copy(root + "DravaTor.js", file = tempdir + "Images\\DravaTor.js", true);
						delete_files.Add(file);
						Directory.CreateDirectory(tempdir + "Images\\Elearning");
						Directory.CreateDirectory(tempdir + "Images\\Elearning\\" + language);
						Directory.CreateDirectory(tempdir + "Images\\Elearning\\" + language + "\\Footer");
						foreach(string image in new string[] {"Footer.png", "FooterLeft.png", "FooterRight.png", "Header.png", "Header2.png", "HeaderRight.png", "Previous.png", "Title.png", "TitleLeft.png", "TitleRight.png"})
						{
							File.Copy(root + "Images\\Elearning\\" + image, file = tempdir + "Images\\Elearning\\" + image, true);
							delete_files.Add(file);
						}
						foreach(string image in new string[] {"Content_off.png", "Content_on.png", "End_off.png", "End_on.png", "Introduction_off.png", "Introduction_on.png"})
						{
							File.Copy(root + "Images\\Elearning\\" + language + "\\" + image, file = tempdir + "Images\\Elearning\\" + language + "\\" + image, true);
							delete_files.Add(file);
						}
						foreach(string image in new string[] {"Content_off.gif", "Content_on.gif", "ExitCourse_off.gif", "ExitCourse_on.gif", "NextLesson_off.gif", "NextLesson_on.gif", "NextPage_off.gif", "NextPage_on.gif", "PreviousPage_off.gif", "PreviousPage_on.gif", "RunCourse_off.gif", "RunCourse_on.gif"})
						{
							File.Copy(root + "Images\\Elearning\\" + language + "\\Footer\\" + image, file = tempdir + "Images\\Elearning\\" + language + "\\Footer\\" + image, true);
							delete_files.Add(file);
						}
					}
					else
					{
						File.Copy(root + "Elearning\\B.css", file = tempdir + "B.css", true);
						delete_files.Add(file);
						File.Copy(root + "Images\\Elearning\\Separator.gif", file = tempdir + "Images\\Separator.gif", true);
						delete_files.Add(file);
					}

					DataTable les_dt = Data.Get("SELECT * FROM ng_ellekce WHERE pid = " + course + " ORDER BY ng_lekce", conn);
					DataView pag_dv = DravaTor.C.Moduls.Elearning.Pages(course, conn);
					if(DravaTor.C.Sys.Elearning == 0)
					{
						// Finds the largest "n" value over all pages, so numbered images 1..max
						// are copied; for example, max 3 copies 1_off, 1_on, 2_off, 2_on, 3_off
						// and 3_on.
						int max = 0;
						for(int pg = 0; pg < pag_dv.Count; pg++)
						{
							eval = Parser.ToInt32(pag_dv[pg]["n"]);
							if(eval > max) max = eval;
						}
						for(int pg = 1; pg <= max; pg++)
						{
							File.Copy(root + "Images\\Elearning\\" + Parser.FormatInt32(pg) + "_off.png", file = tempdir + "Images\\Elearning\\" + Parser.FormatInt32(pg) + "_off.png", true);
							delete_files.Add(file);
							File.Copy(root + "Images\\Elearning\\" + Parser.FormatInt32(pg) + "_on.png", file = tempdir + "Images\\Elearning\\" + Parser.FormatInt32(pg) + "_on.png", true);
							delete_files.Add(file);
						}
					}
					for(int i = 0; i < les_dt.Rows.Count; i++)
					{
						pag_dv.RowFilter = "lesson = " + les_dt.Rows[i]["ng_lekce"];
						if(pag_dv.Count == 0)
						{
							// Lessons without pages are dropped from les_dt so neither Eval nor
							// the export loop sees them. i-- keeps the loop on the same index,
							// because removing row 2 shifts row 3 into slot 2, which would
							// otherwise be skipped.
							les_dt.Rows.RemoveAt(i);
							i--;
						}
						else if(DravaTor.C.Sys.Elearning == 0)
						{
							fname = "l" + Parser.FormatInt32(les_dt.Rows[i]["ng_lekce"]);
							File.Copy(root + "Images\\Elearning\\" + language + "\\" + fname + "_off.png", file = tempdir + "Images\\Elearning\\" + language + "\\" + fname + "_off.png", true);
							delete_files.Add(file);
							File.Copy(root + "Images\\Elearning\\" + language + "\\" + fname + "_on.png", file = tempdir + "Images\\Elearning\\" + language + "\\" + fname + "_on.png", true);
							delete_files.Add(file);
						}
					}

					// These controls are passed to Default.Eval and then rendered below to build
					// index.html.
					Literal LB = new Literal();
					Literal LT = new Literal();
					Literal RT = new Literal();
					HtmlAnchor HPrevious = new HtmlAnchor();
						HPrevious.ID = "hl1";
						HtmlImage IPrevious = new HtmlImage();
							IPrevious.ID = "imBack";
						HPrevious.Controls.Add(IPrevious);
					Button BPrevious = new Button();
						BPrevious.ID = "btBack";
						BPrevious.CausesValidation = false;
						BPrevious.Style["margin-right"] = "4px";
					HtmlAnchor HNext = new HtmlAnchor();
						HNext.ID = "hl2";
						HtmlImage INext = new HtmlImage();
							INext.ID = "imCourse";
						HNext.Controls.Add(INext);
					Button BNext = new Button();
						BNext.ID = "btCourse";
						BNext.CausesValidation = false;
						BNext.Visible = false;
					HtmlGenericControl HF = new HtmlGenericControl();
					HF.Visible = true;
					DbRow settings = DravaTor.C.Moduls.Elearning.Settings(conn);
					// The XML config is loaded only when no settings row exists, and is disposed
					// after zipping.
					XmlConfig config = settings == null ? DravaTor.C.Moduls.Elearning.GetConfig() : null;
					DravaTor.Elearning.Default.Eval(
						true, 
						0,
						0,
						course,
						DravaTor.C.Sys.Elearning,
						settings,
						config,
						course_dt,
						les_dt,
						pag_dv,
						null,
						null,
						LB,
						LT,
						RT,
						HPrevious, IPrevious, BPrevious,
						HNext, INext, BNext,
						HF,
						files,
						user,
						conn
					);
					StringBuilder html = new StringBuilder();
					html.Append("<html><head><title>");
					html.Append(Html.Encode(course_dt.Rows[0]["ng_kurz"].ToString()));
					html.Append("</title>");
					html.Append(DravaTor.C.Moduls.Elearning.Style(DravaTor.C.Sys.Elearning, ""));
					if(DravaTor.C.Sys.Elearning == 0) html.Append("<script type=\"text/javascript\" src=\"Images/domLib.js\"></script><script type=\"text/javascript\" src=\"Images/domTT.js\"></script><script type=\"text/javascript\" src=\"Images/DravaTor.js\"></script>");
					html.Append("</head><body scroll=\"yes\"><div id=\"page\">");
					html.Append(DravaTor.C.Moduls.Elearning.OnLoad(DravaTor.C.Sys.Elearning));
					RenderControl(RT, html);
					RenderControl(LB, html);
					RenderControl(LT, html);
					// Footer markup is emitted only when HF is still visible after Eval, with the
					// next link written before the previous link.
					if(HF.Visible) {html.Append("<div id=\"footer\"><span id=\"left\"></span>");RenderControl(HNext, html);RenderControl(HPrevious, html);html.Append("<span id=\"right\"></span></div>");}
					RenderControl(BPrevious, html);
					RenderControl(BNext, html);
					html.Append("</div></body></html>");
					Files.Write(file = tempdir + "index.html", html.ToString()); delete_files.Add(file);
					foreach(DataRow row in les_dt.Rows)
					{
						pag_dv.RowFilter = "lesson = " + (lesson = (int)row["ng_lekce"]);
						if(pag_dv.Count != 0)
						{
							// xml is reused here as the path of the lesson's subfolder, named by
							// the lesson number.
							xml = tempdir + Parser.FormatInt32(lesson) + "\\";
							Directory.CreateDirectory(xml);
							if(DravaTor.C.Sys.Elearning == 0)
							{
								// Pages inside the lesson folder load their own copy of A.css, so
								// the style prefix stays "" for layout 0.
								File.Copy(root + "Elearning\\A.css", file = xml + "A.css", true);
								delete_files.Add(file);
							}
							DataTable pag_dt = DravaTor.C.Moduls.Elearning.Pages(course, lesson, conn);
							// p starts at -1, so each lesson gets pag_dt.Rows.Count + 1 pages, one
							// per p value passed to Course.Eval and used in the file name.
							for(int p = -1; p < pag_dt.Rows.Count; p++)
							{
								// Every page gets new controls, so state set by Eval for one page
								// does not carry into the next.
								Literal CT = new Literal();
								LB = new Literal();
								LT = new Literal();
								RT = new Literal();
								HPrevious = new HtmlAnchor();
									HPrevious.ID = "hl1";
									IPrevious = new HtmlImage();
										IPrevious.ID = "imPrevious";
									HPrevious.Controls.Add(IPrevious);
								BPrevious = new Button();
									BPrevious.ID = "btPrevious";
									BPrevious.CausesValidation = false;
									BPrevious.Style["margin-right"] = "4px";
								HNext = new HtmlAnchor();
									HNext.ID = "hl2";
									INext = new HtmlImage();
										INext.ID = "imNext";
									HNext.Controls.Add(INext);
								BNext = new Button();
									BNext.ID = "btNext";
									BNext.CausesValidation = false;
								HF = new HtmlGenericControl();
								HF.Visible = true;
								DravaTor.Elearning.Course.Eval(
									true, 0, 0,
									course,
									lesson,
									p,
									DravaTor.C.Sys.Elearning,
									null,
									null,
									pag_dt,
									CT,
									LB,
									LT,
									RT,
									HPrevious, IPrevious, BPrevious,
									HNext, INext, BNext,
									HF,
									files,
									user,
									conn
								);
								html = new StringBuilder();
								html.Append("<html><head><title>");
								html.Append(Html.Encode(course_dt.Rows[0]["ng_kurz"].ToString()));
								html.Append("</title>");
								// Outside layout 0 the stylesheet stays at the temp root, so
								// lesson pages, which are one folder down, need the "../" prefix.
								html.Append(DravaTor.C.Moduls.Elearning.Style(DravaTor.C.Sys.Elearning, DravaTor.C.Sys.Elearning == 0 ? "" : "../"));
								if(DravaTor.C.Sys.Elearning == 0) html.Append("<script type=\"text/javascript\" src=\"../Images/domLib.js\"></script><script type=\"text/javascript\" src=\"../Images/domTT.js\"></script><script type=\"text/javascript\" src=\"../Images/DravaTor.js\"></script>");
								html.Append("</head><body scroll=\"yes\"><div id=\"page\">");
								RenderControl(CT, html);
								html.Append(DravaTor.C.Moduls.Elearning.OnLoad(DravaTor.C.Sys.Elearning));
								RenderControl(RT, html);
								RenderControl(LB, html);
								RenderControl(LT, html);
								if(HF.Visible){html.Append("<div id=\"footer\"><span id=\"left\"></span>");RenderControl(HNext, html);RenderControl(HPrevious, html);html.Append("<span id=\"right\"></span></div>");}
								RenderControl(BPrevious, html);
								RenderControl(BNext, html);
								html.Append("</div></body></html>");
								Files.Write(file = xml + Parser.FormatInt32(p) + ".html", html.ToString()); delete_files.Add(file);
							}

							pag_dt.Dispose();
							pag_dt = null;
						}
					}

					les_dt.Dispose();
					les_dt = null;
					// Disposes the table behind the view as well as the view itself.
					pag_dv.Table.Dispose();
					pag_dv.Dispose();
					pag_dv = null;

					if(files.Count != 0)
					{
						Directory.CreateDirectory(tempdir + "Files");
						foreach(string dir in files)
						{
							Directory.CreateDirectory(tempdir + "Files\\" + dir);
							foreach(string src in Directory.GetFiles(root + "Elearning\\Files\\" + dir))
							{
								// Copied file names have diacritics removed.
								File.Copy(src, file = tempdir + "Files\\" + dir + "\\" + DbName.RemoveDiacritics(System.IO.Path.GetFileName(src)), true);
								delete_files.Add(file);
							}
						}
					}

					string name = DbName.FileName(course_dt.Rows[0]["ng_kurz"].ToString());
					string zip;
					// Zips the whole temp directory and registers the zip with Temp over the same
					// connection, before the connection is closed.
					DravaTor.C.Temp.Add(zip = Zip.ZipDirectory(tempdir, true), conn);
					name = System.IO.Path.ChangeExtension(name, ".zip");
					// Only files recorded in delete_files are removed here.
					foreach(string f in delete_files)
						File.Delete(f);
					if(config != null)
					{
						config.Dispose();
						config = null;
					}
					course_dt.Dispose();
					course_dt = null;

					// The connection is closed here because Response.End ends the request, so the
					// closing lines at the end of the method are not reached after a successful
					// export.
					conn.Close();
					conn.Dispose();
					Response.Clear();
					// The download name comes from the course title, converted by DbName.FileName
					// and given a .zip extension.
					Response.AppendHeader("Content-Disposition", "filename=" + Attachment.DownloadFileName(name));
					Response.ContentType = Attachment.ContentType(name);
					Response.WriteFile(zip);
					Response.End();
				}
				course_dt.Dispose();
				course_dt = null;
			}
			conn.Close();
			conn.Dispose();
		}

		private static void RenderControl(Control value, StringBuilder html)
		{
			// Wrapping the caller's StringBuilder in a StringWriter makes the rendered markup
			// append to the page being built.
			HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(html));
			value.RenderControl(writer);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
