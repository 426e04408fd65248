/*
 * Renders one page of an e-learning lesson, or the lesson's table of contents when page is -1.
 * Page_Load checks the licence and the user's enrolment in the course, then records that the
 * course was opened. It loads the course's tests, questions and pages, and sends out-of-range page
 * requests to the test or the course start. The shared static Eval fills the page controls and
 * navigation. Its export flag swaps the Course.aspx links for static .html file names, so the same
 * logic can render exported pages.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;

using System.Collections;
using System.Data;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DravaTor.C;
using Moduls = DravaTor.C.Moduls;

namespace DravaTor.Elearning
{
	public class Course : Page
	{
		protected System.Web.UI.WebControls.Literal sound;
		protected System.Web.UI.WebControls.Literal header;
		protected System.Web.UI.WebControls.Literal style;
		protected System.Web.UI.WebControls.Literal images;
		protected System.Web.UI.WebControls.Literal content;
		protected System.Web.UI.HtmlControls.HtmlGenericControl footer;
		protected System.Web.UI.HtmlControls.HtmlAnchor hl1;
		protected System.Web.UI.HtmlControls.HtmlAnchor hl2;
		protected System.Web.UI.HtmlControls.HtmlImage imNext;
		protected System.Web.UI.HtmlControls.HtmlImage imPrevious;
		protected System.Web.UI.WebControls.Button btPrevious;
		protected System.Web.UI.WebControls.Button btNext;
		protected System.Web.UI.WebControls.Literal onload;
		protected System.Web.UI.HtmlControls.HtmlForm Default;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Response.Redirect(string) ends the request, so nothing below it runs when there is
			// no licence.
			if (!Moduls.Elearning.Licence) Response.Redirect("Licences.aspx");

			int styleType = Sys.Elearning;
			style.Text = Moduls.Elearning.Style(styleType, "");

			int appgroup = QS.AppGroup;
			int viewpage = QS.ViewPage;

			int course = Moduls.Elearning.QS_Course;
			int lesson = Moduls.Elearning.QS_Lesson;
			int page = Moduls.Elearning.QS_Page;


			// For non-admins, the script reloads the parent menu frame when its URL lacks this
			// course and lesson, reusing the appgroup and viewpage already in the menu's URL.
			if (!user.AdministratorRights)
			{
				RegisterClientScriptBlock("Navigator", 
					Client.JavaScript(
					Client.Try("var s = 'course=" + course + "&lesson=" + lesson + "', url = parent.menu.location.toString(); if (url.indexOf(s) == -1) parent.menu.location = '../Apps.aspx?appgroup=' + queryString('appgroup', url) + '&viewpage=' + queryString('viewpage', url) + '&' + s + '&refresh=';")));
			}


			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			conn.Register(null, null, Page, null, user);


			if (!Moduls.Elearning.IsMyCourse(course, user, conn))
			{
				// Redirect closes the connection first, because ending the request skips the Close
				// calls further down.
				Redirect("Default.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course, conn);
			}

			Moduls.Elearning.OpenCourse(course, lesson, user, conn);
			ExternalFunctions.ngef("DravaTor.Elearning.OpenCourse", new string[] { course.ToString(), lesson.ToString() }, false, null, conn);

			DataView tests = Moduls.Elearning.Tests(course, conn);
			DataTable questions = Moduls.Elearning.Questions(course, lesson, false, conn);

			DataTable pages = Moduls.Elearning.Pages(course, lesson, conn);
			// Page -1 (contents) passes this check. For example, with 3 pages and page=3, the
			// request goes to Test.aspx if the lesson has questions, otherwise to Default.aspx.
			if (pages.Rows.Count == 0 || page >= pages.Rows.Count)
			{
				bool questionsAreNotEmpty = (questions.Rows.Count > 0);

				// The tables are disposed here because the redirect ends the request before the
				// disposal after Eval.
				tests.Table.Dispose(); tests.Dispose(); tests = null;
				questions.Dispose(); questions = null;
				pages.Dispose(); pages = null;

				if (questionsAreNotEmpty) Redirect("Test.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson, conn);
				else Redirect("Default.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course, conn);
			}

			Eval(false, appgroup, viewpage, course, lesson, page, styleType, tests, questions, pages, sound, header, content, images, hl1, imPrevious, btPrevious, hl2, imNext, btNext, footer, null, user, conn);


			tests.Table.Dispose(); tests.Dispose(); tests = null;
			questions.Dispose(); questions = null;
			pages.Dispose(); pages = null;

			conn.Close();
			conn.Dispose();


			onload.Text = Moduls.Elearning.OnLoad(styleType);

			DomLib.Setup(this.Page);
		}

		private void Redirect(string url, DbConnection conn)
		{
			conn.Close();
			conn.Dispose();
			Response.Redirect(url);
		}

		/// <summary>
		/// Lazy and Singleline, so each match is the shortest &lt;p&gt;…&lt;/p&gt; span, even
		/// across line breaks.
		/// </summary>
		private static Regex r = new Regex("<p>.+?</p>", RegexOptions.Singleline);

		internal static void Eval(bool export, int appgroup, int viewpage, int course, int lesson, int page, int style, DataView tests, DataTable questions, DataTable pages, System.Web.UI.WebControls.Literal sound, System.Web.UI.WebControls.Literal header, System.Web.UI.WebControls.Literal content, System.Web.UI.WebControls.Literal images, HtmlAnchor hl1, HtmlImage imPrevious, Button btPrevious, HtmlAnchor hl2, HtmlImage imNext, Button btNext, HtmlGenericControl footer, ArrayList exportDirs, User user, DbConnection conn)
		{
			// Prefix for links and resources one folder up from this page.
			string dir = "../";

			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);

			// Names of the previous [0] and next [1] navigation images, chosen while the buttons
			// are labelled and used only for style 0.
			string[] cl = new string[2] { "", "" };
			int fontSize = 0;

			header.Text = Moduls.Elearning.Header(export, false, style, dir, appgroup, viewpage, course, lesson, page, pages, tests, questions, s, user);

			string pageTitle, pageName, pageContent;
			if (page == -1)
			{
				// Contents page: title "lesson.0", then one plain-text line per page; for example,
				// lesson 2 with two pages gives "* 2.1 name" and "* 2.2 name" separated by CRLF.
				pageTitle = lesson + ".0";
				pageName = user.Join(" ", user.Dictionary[523], lesson);

				StringBuilder add = new StringBuilder();
				for (int i = 0; i < pages.Rows.Count; i++)
				{
					if (i != 0) add.Append("\r\n");
					add.Append("* " + user.Join(" ", lesson + "." + (i + 1), pages.Rows[i]["ng_stranka"]));
				}
				pageContent = add.ToString();
				user.FormatPlainText(ref pageContent);

				btPrevious.Visible = false;
				// From the contents, Next goes to page 0, or to "00.html" in an export.
				btNext.Attributes["onclick"] = "return jsWait('" + ((!export) ? "Course.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson + "&page=0" : "00.html") + "');";
			}
			else
			{
				// Font size comes from ng_velikosttextu only when that column exists; otherwise it
				// stays 0.
				if (pages.Columns.Contains("ng_velikosttextu")) fontSize = Parser.ToInt32(pages.Rows[page]["ng_velikosttextu"]);
				pageTitle = lesson + "." + (page + 1);
				pageName = pages.Rows[page]["ng_stranka"].ToString();

				int sID = Parser.ToInt32(pages.Rows[page]["ng_zvuk"]);
				if (sID != 0)
				{
					string[] soundInfo = Moduls.Elearning.Info(sID, dir, exportDirs, conn);
					if (soundInfo != null)
					{
						sound.Text = "<bgsound src=\"" + soundInfo[2] + "\" balance=\"0\" volume=\"0\">";
					}
				}

				if (pages.Rows[page]["ng_typ"].ToString() == "Formátovaný text")
				{
					// Download.aspx links get "../" because this page sits one folder below them.
					pageContent = pages.Rows[page]["ng_formatovanytext"].ToString().Replace("\"Download.aspx?", "\"../Download.aspx?");
				}
				else
				{
					pageContent = user.FormatPlainText(pages.Rows[page]["ng_prostytext"], true);
					string paragraph;
					// Rewrites each plain <p>…</p> as <p class=el>…</p>. The inner text is
					// Substring(Index + 3, Length - 7), which drops the 3-character "<p>" and the
					// 4-character "</p>". For example, "<p>ab</p>" has length 9, giving "ab".
					// Scanning resumes after the new paragraph so it is not matched again.
					for (int i = 0; i < pageContent.Length; )
					{
						Match m = r.Match(pageContent, i);
						if (!m.Success) break;

						pageContent = pageContent.Substring(0, m.Index) + (paragraph = "<p class=el>" + pageContent.Substring(m.Index + 3, m.Length - 3 - 4) + "</p>") + pageContent.Substring(m.Index + m.Length);
						i = m.Index + paragraph.Length;
					}
				}

				pageContent = Moduls.Elearning.Eval(pageContent, (int)pages.Rows[page]["id"], null, dir, exportDirs, conn);

				// On the first page, Previous leads back to the contents (page -1, or "-1.html" in
				// an export).
				if (page == 0)
				{
					btPrevious.Text = user.Dictionary[175];
					cl[0] = "Content";
					btPrevious.Width = Unit.Pixel(85);
					btPrevious.Attributes["onclick"] = "return jsWait('" + ((!export) ? "Course.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson + "&page=-1" : "-1.html") + "');";
				}
				else btPrevious.Attributes["onclick"] = "return jsWait('" + ((!export) ? "Course.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson + "&page=" + (page - 1) : Parser.FormatInt32(page - 1) + ".html") + "');";

				// On the last page, Next leads to the lesson test if this lesson has questions.
				// Otherwise it leads to the next lesson if that lesson has pages. Failing that, it
				// exits the course in an export or when the next lesson has no questions, and
				// otherwise leads to the next lesson's test.
				if (page == pages.Rows.Count - 1)
				{
					if ((questions != null) && (questions.Rows.Count != 0))
					{
						// The label is set here only if the page-0 branch did not already set it.
						if (btPrevious.Text.Length == 0)
						{
							btPrevious.Text = user.Dictionary[747];
							cl[0] = "PreviousPage";
						}

						btNext.Text = user.Dictionary[970];
						cl[1] = "Test";
						btNext.Width = Unit.Pixel(85);
						btNext.Attributes["onclick"] = "return jsWait('Test.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson + "');";
					}
					else
					{
						if (btPrevious.Text.Length == 0)
						{
							btPrevious.Text = user.Dictionary[747];
							cl[0] = "PreviousPage";
						}

						DataTable npages = Moduls.Elearning.Pages(course, lesson + 1, conn);
						DataTable nquestions1 = null;

						if (npages.Rows.Count != 0)
						{
							btNext.Text = user.Dictionary[642];
							cl[1] = "NextLesson";
							btNext.Attributes["onclick"] = "return jsWait('" + ((!export) ? "Course.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + (lesson + 1) : "../" + Parser.FormatInt32(lesson + 1) + "/00.html") + "');";
						}
						else
						{
							// In an export, short-circuit evaluation skips the question lookup, so
							// nquestions1 stays null and is not disposed.
							if (export || ((nquestions1 = Moduls.Elearning.Questions(course, lesson + 1, false, conn)).Rows.Count == 0))
							{
								btNext.Text = user.Dictionary[326];
								cl[1] = "ExitCourse";
								btNext.Attributes["onclick"] = "return jsWait('" + ((!export) ? "Default.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course : "../index.html") + "');";
							}
							else
							{
								btNext.Text = user.Dictionary[107];
								cl[1] = "BigTest";
								btNext.Attributes["onclick"] = "return jsWait('Test.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + (lesson + 1) + "');";
							}
						}

						npages.Dispose(); npages = null;
						if (nquestions1 != null) { nquestions1.Dispose(); nquestions1 = null; }
					}
				}
				else btNext.Attributes["onclick"] = "return jsWait('" + ((!export) ? "Course.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson + "&page=" + (page + 1) : Parser.FormatInt32(page + 1) + ".html") + "');";
			}

			content.Text = Moduls.Elearning.Content1(style, pageTitle, pageName, fontSize) + pageContent + 
				Moduls.Elearning.Content2(style, dir);

			// Fallback labels for buttons still unlabelled; a middle page gets both fallbacks,
			// "PreviousPage" and "NextPage".
			if (btPrevious.Text.Length == 0)
			{
				btPrevious.Text = user.Dictionary[745];
				cl[0] = "PreviousPage";
				btPrevious.Width = Unit.Pixel(85);
			}

			if (btNext.Text.Length == 0)
			{
				btNext.Text = user.Dictionary[645];
				cl[1] = "NextPage";
			}

			// Style 0 uses image links that copy each button's onclick and text, then hides the
			// real buttons. Other styles keep the buttons and hide the footer.
			if (style == 0)
			{
				if (btPrevious.Visible)
				{
					hl1.HRef = "javascript:";
					hl1.Attributes["onclick"] = btPrevious.Attributes["onclick"];
					hl1.Title = btPrevious.Text;
					Moduls.Elearning.Image(imPrevious, cl[0], dir, true, false, s, user);
				}
				else
				{
					// On the contents page Previous is hidden, so only a fixed image is shown,
					// with no link.
					imPrevious.Src = "../Images/Elearning/Previous.png";
				}

				hl2.HRef = "javascript:";
				hl2.Attributes["onclick"] = btNext.Attributes["onclick"];
				hl2.Title = btNext.Text;
				Moduls.Elearning.Image(imNext, cl[1], dir, true, false, s, user);

				btPrevious.Style["display"] = btNext.Style["display"] = "none";
			}
			else footer.Visible = false;


			// s holds the script added by JavaScript1, Header and the Image calls; it is written
			// out through the images literal.
			Client.JavaScript2(s);
			images.Text = s.ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
		}

		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
