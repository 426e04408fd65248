/*
 * Runs a lesson quiz page. On first load it checks the licence and course access, records that the
 * course was opened and the test started, then binds one DataGrid row per question with either a
 * radio list or a checkbox list of options. For each question, the expected option indexes plus a
 * random suffix are encrypted into the label's "v" attribute and the question id into "v2", so the
 * postback can grade without reading the questions again. btNext_Click decrypts these, compares
 * them with the selections, calls FinishTest and an external hook, and points the next button at
 * the next lesson, a test or the course exit. One DbConnection opened in OnInit serves every
 * handler, including view state storage, and is closed in Unload or before a redirect.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Moduls;

namespace DravaTor.Elearning
{
	/// <summary>
	/// Page code-behind; the fields below are the markup controls it fills, and conn and user are
	/// set in OnInit before any other handler runs.
	/// </summary>
	public class Test : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.Literal header;
		protected System.Web.UI.WebControls.Button btPrevious;
		protected System.Web.UI.WebControls.Button btNext;
		protected System.Web.UI.WebControls.Literal style;
		protected System.Web.UI.HtmlControls.HtmlForm Default;
		protected System.Web.UI.HtmlControls.HtmlGenericControl footer;
		protected System.Web.UI.HtmlControls.HtmlAnchor hl2;
		protected System.Web.UI.HtmlControls.HtmlImage imNext;
		protected System.Web.UI.HtmlControls.HtmlAnchor hl1;
		protected System.Web.UI.HtmlControls.HtmlImage imPrevious;
		protected System.Web.UI.WebControls.Literal content1;
		protected System.Web.UI.WebControls.Literal content2;
		protected System.Web.UI.WebControls.Literal images2;
		protected System.Web.UI.WebControls.Literal onload;
		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.WebControls.Literal images;

		/// <summary>
		/// View state is kept through DravaTor.C.ViewState under the "VSP" key using conn, which
		/// OnInit has already opened by the time a postback restores state.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.C.ViewState.Load("VSP", conn);
		}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.C.ViewState.Save("VSP", viewState, conn);
		}

		/// <summary>
		/// Closes the shared connection first because Response.Redirect(url) ends the request;
		/// Test_Unload then sees IsDisposed and skips a second close.
		/// </summary>
		private void Redirect(string url)
		{
			conn.Close();
			conn.Dispose();
			Response.Redirect(url);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Without an Elearning licence the user is sent to Licences.aspx.
			if (!DravaTor.C.Moduls.Elearning.Licence)
			{
				Redirect("Licences.aspx");
			}

			int sys = DravaTor.C.Sys.Elearning;
			// Computed on every request, postbacks included, so the style literal is always
			// filled.
			style.Text = DravaTor.C.Moduls.Elearning.Style(sys, "");

			// The grid, its lists and the label attributes are built only here and survive
			// postback through view state, which btNext_Click relies on.
			if (!Page.IsPostBack)
			{
				int appGroup = DravaTor.C.QS.AppGroup, viewPage = DravaTor.C.QS.ViewPage;
				int course = DravaTor.C.Moduls.Elearning.QS_Course, lesson = DravaTor.C.Moduls.Elearning.QS_Lesson;

				string vpath = "../";
				if (!user.AdministratorRights)
				{
					// For non-administrators, registers a script that reloads the parent frame's
					// menu when its URL lacks this course and lesson; e.g. course 5, lesson 2
					// looks for "course=5&lesson=2" and keeps appgroup and viewpage from the
					// current menu URL.
					Page.RegisterClientScriptBlock("Navigator", DravaTor.C.Client.JavaScript(DravaTor.C.Client.Try("var s = 'course=" + course + "&lesson=" + lesson + "', url = parent.menu.location.toString(); if (url.indexOf(s) == -1) parent.menu.location = '../Apps.aspx?appgroup=' + queryString('appgroup', url) + '&viewpage=' + queryString('viewpage', url) + '&' + s + '&refresh=';")));
				}

				// is it correct?
				if (!DravaTor.C.Moduls.Elearning.IsMyCourse(course, user, conn)) Redirect("Default.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course);

				// information
				DravaTor.C.Moduls.Elearning.OpenCourse(course, lesson, user, conn);
				// External hook notified with the course and lesson as strings, after OpenCourse
				// has recorded the visit.
				ExternalFunctions.ngef("DravaTor.Elearning.OpenCourse", new string[] { course.ToString(), lesson.ToString() }, false, null, conn);

				// test
				int test = DravaTor.C.Moduls.Elearning.Test(course, lesson, conn);
				// The test id found for this course and lesson is what StartTest records for the
				// user.
				DravaTor.C.Moduls.Elearning.StartTest(course, test, user, conn);
				ExternalFunctions.ngef("DravaTor.Elearning.StartTest", new string[] { course.ToString(), test.ToString() }, false, null, conn);

				// pages
				DataTable p = DravaTor.C.Moduls.Elearning.Pages(course, lesson, conn);

				// tests
				DataView t = DravaTor.C.Moduls.Elearning.Tests(course, conn);

				// questions
				DataTable q = DravaTor.C.Moduls.Elearning.Questions(course, lesson, true, conn);
				// A lesson with no questions has nothing to show: the tables are released and the
				// user goes back to the course start page.
				if (q.Rows.Count == 0)
				{
					p.Dispose();
					p = null;

					t.Table.Dispose();
					t.Dispose();
					t = null;

					q.Dispose();
					q = null;

					Redirect("Default.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course);
				}

				// header
				StringBuilder js1 = new StringBuilder();
				// js1 collects script from Header and the Image calls; JavaScript1 here and
				// JavaScript2 later bracket it before it is written to images.
				Client.JavaScript1(js1);

				header.Text = DravaTor.C.Moduls.Elearning.Header(false, true, sys, vpath, appGroup, viewPage, course, lesson, 0, p, t, q, js1, user);

				// content
				string id = lesson + "." + (p.Rows.Count + 1);
				// With no lesson pages and more than one test, the title uses Dictionary[107];
				// otherwise Dictionary[970].
				string title = p.Rows.Count == 0 && t.Count > 1 ? user.Dictionary[107] : user.Dictionary[970];

				// Binding an int array of the question count creates exactly one grid item per
				// question, so dg.Items[i] matches q.Rows[i] in the loop below.
				dg.DataSource = new int[q.Rows.Count];
				dg.DataBind();
				for (int i = 0; i < q.Rows.Count; i++)
				{
					// Expected answer letters; several correct letters are separated by tabs.
					string a = q.Rows[i]["ng_spravnaodpoved"].ToString();

					Label lbl = (Label)dg.Items[i].FindControl("lbl");
					lbl.Text = (i + 1) + ") " + q.Rows[i]["ng_otazka"];
					if (q.Columns.Contains("ng_priloha"))
					{
						// An attachment id of 0 means the question has none.
						int att = Parser.ToInt32(q.Rows[i]["ng_priloha"]);
						if (att != 0)
						{
							// Info's element [0] is the file name, used for the extension and link
							// text, and [2] is the URL used as src or href.
							string[] att_info = DravaTor.C.Moduls.Elearning.Info(att, vpath, null, conn);
							if (att_info != null)
							{
								// show attachment
								StringBuilder att_sb = new StringBuilder();

								att_sb.Append("<div style=\"padding:6px\">");

								// is it image?
								string ext = System.IO.Path.GetExtension(att_info[0]).ToLower();
								// Lower-casing the extension makes the image check
								// case-insensitive; other files get a link that opens in a new
								// window.
								if (ext == ".bmp" || ext == ".gif" || ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".tif")
								{
									att_sb.Append("<img src=\"");
									att_sb.Append(att_info[2]);
									att_sb.Append("\" border=\"0\">");
								}
								else
								{
									att_sb.Append(user.Dictionary[81]);
									att_sb.Append(": <a href=\"");
									att_sb.Append(att_info[2]);
									att_sb.Append("\" class=\"lf\" target=\"_blank\">");
									att_sb.Append(DravaTor.C.Html.Encode(att_info[0]));
									att_sb.Append("</a>");
								}

								// end
								att_sb.Append("</div>");

								// add to question
								lbl.Text += att_sb.ToString();
							}
						}
					}

					RequiredFieldValidator rfv = (RequiredFieldValidator)dg.Items[i].FindControl("rfv");
					RadioButtonList rbl = (RadioButtonList)dg.Items[i].FindControl("rbl");
					rbl.Items.Clear();

					CheckBoxList chb = (CheckBoxList)dg.Items[i].FindControl("chb");
					chb.Items.Clear();

					// Checkbox mode is used when there is no expected answer, when there are
					// several (tab found), or when option b is empty; radio mode needs one answer
					// and at least two options. The required validator is off in checkbox mode, so
					// selecting nothing is allowed.
					if (a.Length == 0 || a.IndexOf('\t') != -1 || q.Rows[i]["ng_odpovedb"].ToString().Length == 0)
					{
						rfv.Enabled = rbl.Visible = false;
						chb.Visible = true;

						chb.Items.Add(new ListItem(q.Rows[i]["ng_odpoveda"].ToString(), "A"));
						// Walks letters b to z ('{' follows 'z') and stops at the first missing
						// column or empty value, so options must be contiguous; e.g. filled a to d
						// gives values A, B, C, D.
						for (int j = 'b'; j < '{'; j++)
						{
							string l = ((char)j).ToString();	// litera
							string f = "ng_odpoved" + l;		// polia

							if (!q.Columns.Contains(f) || q.Rows[i][f].ToString().Length == 0)
							{
								break;
							}

							chb.Items.Add(new ListItem(q.Rows[i][f].ToString(), l.ToUpper()));
						}
					}
					else
					{
						// In radio mode the validator is on, so the page does not validate until
						// an option is chosen.
						rfv.Enabled = rbl.Visible = true;
						chb.Visible = false;

						rbl.Items.Add(new ListItem(q.Rows[i]["ng_odpoveda"].ToString(), "A"));
						rbl.Items.Add(new ListItem(q.Rows[i]["ng_odpovedb"].ToString(), "B"));
						// A and B are added unconditionally because radio mode already guarantees
						// option b exists; the scan continues from c.
						for (int j = 'c'; j < '{'; j++)
						{
							string l = ((char)j).ToString();	// litera
							string f = "ng_odpoved" + l;		// polia

							if (!q.Columns.Contains(f) || q.Rows[i][f].ToString().Length == 0)
							{
								break;
							}

							rbl.Items.Add(new ListItem(q.Rows[i][f].ToString(), l.ToUpper()));
						}
					}

					// we will save answer
					StringBuilder sb = new StringBuilder();
					// Turns each letter into a zero-based option index, which matches list
					// positions because options are added in letter order; e.g. "a\tc" becomes
					// "0;2". An empty answer leaves only the suffix.
					if (a.Length != 0)
					{
						string[] b = a.Split('\t');
						foreach (string l in b)
						{
							if (sb.Length != 0)
							{
								sb.Append(";");
							}
							sb.Append(l.ToUpper()[0] - 65);
						}
					}
					sb.Append("_");
					// The random 0 to 999 suffix after "_" varies the plaintext, e.g. "0;2_417",
					// so the same answer need not encrypt to the same value.
					sb.Append(user.Random.Next(1000));

					// encrypt
					lbl.Attributes["v"] = Security.Encrypt(sb.ToString(), DravaTor.C.Security.key_Zip, DravaTor.C.Security.IV);
					lbl.Attributes["v2"] = q.Rows[i]["id"].ToString();
				}

				// content2
				content1.Text = DravaTor.C.Moduls.Elearning.Content1(sys, id, title, 0);
				content2.Text = DravaTor.C.Moduls.Elearning.Content2(sys, vpath);

				// previous
				if (btPrevious.Visible = p.Rows.Count != 0)
				{
					btPrevious.Text = user.Dictionary[747];
					btPrevious.Attributes["onclick"] = "return jsWait('Course.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course + "&lesson=" + lesson + "&page=" + (p.Rows.Count - 1) + "');";
				}

				// next
				btNext.Text = user.Dictionary[865];
				// Next keeps its server click so the answers post back to btNext_Click; jsWait()
				// runs first on the client.
				DravaTor.C.Controls.bt_OnClick(btNext, "jsWait();");

				// [0] = PreviousPage
				// [1] = SendTest
				string[] imgInfo = new string[] { "PreviousPage", "SendTest" };

				// With sys 0 the footer image links stand in for the buttons, which are hidden;
				// otherwise the footer is hidden and the buttons are used.
				if (sys == 0)
				{
					// previous
					if (btPrevious.Visible)
					{
						// hl1 reuses Previous's onclick and text, so both controls lead to the
						// same page.
						hl1.HRef = "javascript:";
						hl1.Attributes["onclick"] = btPrevious.Attributes["onclick"];
						hl1.Title = btPrevious.Text;

						DravaTor.C.Moduls.Elearning.Image(imPrevious, imgInfo[0], vpath, true, false, js1, user);
					}
					else
					{
						// With no previous page only a fixed image is shown; hl1 gets no handler.
						imPrevious.Src = "../Images/Elearning/Previous.png";
					}

					// next
					hl2.HRef = "javascript:";
					// The link clicks the hidden Next button so grading still runs server-side;
					// "return false" stops the javascript: href from being followed.
					hl2.Attributes["onclick"] = DravaTor.C.Client.ClickButton(btNext) + " return false;";
					hl2.Title = btNext.Text;

					DravaTor.C.Moduls.Elearning.Image(imNext, imgInfo[1], vpath, true, false, js1, user);

					// display
					btPrevious.Style["display"] = btNext.Style["display"] = "none";
				}
				else
				{
					footer.Visible = false;
				}

				// Closes the script buffer opened at JavaScript1 before it is written to the page.
				Client.JavaScript2(js1);
				images.Text = js1.ToString();

				// Tables are released explicitly once every value needed from them has been copied
				// into controls.
				p.Dispose();
				p = null;

				t.Table.Dispose();
				t.Dispose();
				t = null;

				q.Dispose();
				q = null;
			}

			// These settings run on every request, so the validation summary and onload script are
			// present after postback too.
			vs.HeaderText = user.Dictionary[62];
			vs.EnableClientScript = DomLib.ClientValidation;

			onload.Text = DravaTor.C.Moduls.Elearning.OnLoad(sys);

			DomLib.Setup(Page);
		}

		/// <summary>
		/// Redirect may have disposed the connection already, hence the check.
		/// </summary>
		private void Test_Unload(object sender, System.EventArgs e)
		{
			if (!conn.IsDisposed)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Order matters: the connection and user are set up here, before postback state loading
		/// and Page_Load, which both use them.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// conn
			conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			conn.Open();

			// user
			user = (DravaTor.C.User)DravaTor.C.User.Current;

			// register application
			conn.Register(null, null, Page, null, user);

			// Nastavime, ze sa po ukonceni spracovania stranky ukonci spojenie s databazou, uvolni resources atd.
			Unload += new EventHandler(Test_Unload);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btNext.Click += new System.EventHandler(this.btNext_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Shared by every handler of one request; created in OnInit and closed in Test_Unload or
		/// Redirect.
		/// </summary>
		internal DbConnection conn;
		internal DravaTor.C.User user;

		/// <summary>
		/// Runs on postback after Page_Load; the grid items and label attributes come back from
		/// view state, not from the database.
		/// </summary>
		private void btNext_Click(object sender, System.EventArgs e)
		{
			// Stops without grading if validation fails, e.g. a radio question left unanswered.
			if (!DravaTor.C.Validation.Validate(Page, vs, vsjs)) return;

			int sys = DravaTor.C.Sys.Elearning;
			int appGroup = DravaTor.C.QS.AppGroup, viewPage = DravaTor.C.QS.ViewPage;
			int course = DravaTor.C.Moduls.Elearning.QS_Course, lesson = DravaTor.C.Moduls.Elearning.QS_Lesson;

			string next;
			string vpath = "../";

			// test
			DbRow test = new DbRow("SELECT * FROM ng_eltest WHERE pid = " + course + " AND ng_lekce = " + lesson, conn);
			if (!test.Read()) return;

			// show correct?
			bool showCorrect = true;
			if (test.Contains("ng_zobrazovatspravneodpovedi"))
			{
				// Correct answers are shown unless the column exists and is empty.
				showCorrect = test["ng_zobrazovatspravneodpovedi"].ToString().Length != 0;
			}

			// Semicolon-separated ids of correct and wrong questions, plus an HTML summary with
			// one coloured block per question; resultCorrect counts the correct ones.
			StringBuilder boolCorrect = new StringBuilder();
			StringBuilder boolWrong = new StringBuilder();
			StringBuilder boolResult = new StringBuilder();
			int resultCorrect = 0;

			// correcting
			foreach (DataGridItem item in dg.Items)
			{
				Label lbl = (Label)item.FindControl("lbl");
				Label lbl2 = (Label)item.FindControl("lbl2");
				// Drops the random suffix, e.g. "0;2_417" becomes "0;2" and "_417" becomes "".
				string boolItem = Security.Decrypt(lbl.Attributes["v"], DravaTor.C.Security.key_Zip, DravaTor.C.Security.IV);
				boolItem = boolItem.Substring(0, boolItem.IndexOf('_'));

				// answers
				CheckBoxList chb = (CheckBoxList)item.FindControl("chb");
				if (chb.Visible)
				{
					// An empty expected list means no option is right, so the answer counts only
					// if nothing is ticked.
					string[] an = boolItem.Length == 0 ? null : boolItem.Split(';');
					bool result = true;
					if (an == null)
					{
						foreach (ListItem li in chb.Items)
						{
							if (li.Selected)
							{
								result = false;
								break;
							}
						}
					}
					else
					{
						// Every option's tick must match its presence in the expected list; e.g.
						// expected {0,2} is correct only when exactly options 0 and 2 are ticked.
						for (int i = 0; i < chb.Items.Count; i++)
						{
							bool eq = false;
							foreach (string an_item in an)
							{
								if (an_item == i.ToString())
								{
									eq = true;
									break;
								}
							}

							if ((chb.Items[i].Selected && !eq) || (!chb.Items[i].Selected && eq))
							{
								result = false;
								break;
							}
						}
					}

					// building strings
					if (result)
					{
						// good answer
						boolResult.Append("<div style=\"color:green\">");
						// Rewrites image paths inside the question HTML: "Files/" gets the
						// "Elearning/" prefix and a leading "../" is removed.
						boolResult.Append(lbl.Text.Replace("<img src=\"Files/", "<img src=\"Elearning/Files/").Replace("<img src=\"../", "<img src=\""));
						boolResult.Append("</div>");

						if (boolCorrect.Length != 0) boolCorrect.Append(";");
						// Question id taken from the "v2" attribute set in Page_Load.
						boolCorrect.Append(lbl.Attributes["v2"]);

						// plus one
						resultCorrect++;
					}
					else
					{
						// walking to good answer
						int index = lbl.Text.IndexOf("<div");

						// bad answer
						boolResult.Append("<div style=\"color:red\">");
						// Text before the first "<div" is the question itself; any attachment
						// block that Page_Load appended starts there and is added after the red
						// block.
						boolResult.Append(index != -1 ? lbl.Text.Substring(0, index) : lbl.Text);
						boolResult.Append(" - ");
						bool hasItem = false;
						for (int i = 0; i < chb.Items.Count; i++)
						{
							if (chb.Items[i].Selected)
							{
								if (hasItem) boolResult.Append(", ");

								boolResult.Append(chb.Items[i].Text);
								hasItem = true;
							}
						}
						if (!hasItem)
						{
							// When nothing was ticked, Dictionary[1164] stands in for the chosen
							// options.
							boolResult.Append(user.Dictionary[1164]);
						}
						boolResult.Append("</div>");

						if (index != -1)
						{
							boolResult.Append(lbl.Text.Substring(index).Replace("<img src=\"Files/", "<img src=\"Elearning/Files/").Replace("<img src=\"../", "<img src=\""));
						}

						if (boolWrong.Length != 0) boolWrong.Append(";");
						boolWrong.Append(lbl.Attributes["v2"]);

						// good answer
						StringBuilder an_temp = new StringBuilder();
						if (an == null)
						{
							an_temp.Append(user.Dictionary[657]);
						}
						else
						{
							foreach (string i in an)
							{
								// Indexes past the option count are skipped, so the correct answer
								// shows only options that exist, joined with " + ".
								int index2 = Parser.ToInt32(i);
								if (index2 < chb.Items.Count)
								{
									if (an_temp.Length != 0) an_temp.Append(" + ");
									an_temp.Append(chb.Items[index2].Text);
								}
							}
						}
						// lbl2 shows the correct answer through format string Dictionary[1059], or
						// Dictionary[657] when no option is correct.
						lbl2.Text = user.Format(user.Dictionary[1059], an_temp.ToString());
						lbl2.Visible = true;

						if (!showCorrect)
						{
							// show only title
							index = lbl2.Text.IndexOf('.');
							// When correct answers are hidden, only the text before the first
							// period is kept.
							if (index != -1) lbl2.Text = lbl2.Text.Substring(0, index);
						}
					}

					// accept
					chb.Enabled = false;
				}
				else
				{
					// answer
					RadioButtonList rbl = (RadioButtonList)item.FindControl("rbl");
					int an = rbl.SelectedIndex;

					// Compares the selected index with the decrypted one as strings, e.g.
					// selecting the second option gives "1".
					if (an.ToString() == boolItem)
					{
						// good answer
						boolResult.Append("<div style=\"color:green\">");
						boolResult.Append(lbl.Text.Replace("<img src=\"Files/", "<img src=\"Elearning/Files/").Replace("<img src=\"../", "<img src=\""));
						boolResult.Append("</div>");

						if (boolCorrect.Length != 0) boolCorrect.Append(";");
						boolCorrect.Append(lbl.Attributes["v2"]);

						// plus one
						resultCorrect++;
					}
					else
					{
						// walking to good answer
						int index = lbl.Text.IndexOf("<div");

						// bad answer
						boolResult.Append("<div style=\"color:red\">");
						boolResult.Append(index != -1 ? lbl.Text.Substring(0, index) : lbl.Text);
						boolResult.Append(" - ");
						boolResult.Append(rbl.SelectedItem.Text);
						boolResult.Append("</div>");

						if (index != -1)
						{
							boolResult.Append(lbl.Text.Substring(index).Replace("<img src=\"Files/", "<img src=\"Elearning/Files/").Replace("<img src=\"../", "<img src=\""));
						}

						if (boolWrong.Length != 0) boolWrong.Append(";");
						boolWrong.Append(lbl.Attributes["v2"]);

						// good answer
						lbl2.Text = user.Format(user.Dictionary[1059], rbl.Items[Parser.ToInt32(boolItem)].Text);
						lbl2.Visible = true;

						if (!showCorrect)
						{
							// show only title
							int index2 = lbl2.Text.IndexOf('.');
							if (index2 != -1) lbl2.Text = lbl2.Text.Substring(0, index2);
						}
					}

					// accept
					rbl.Enabled = false;
				}
			}

			// The test counts as passed only when every question is correct; any wrong answer
			// takes the error branch.
			if (resultCorrect == dg.Items.Count)
			{
				#region OK
				#region SIK v3 - insert (ok)
				if (true)
				{
					#region init

					// pages
					DataTable p = DravaTor.C.Moduls.Elearning.Pages(course, lesson, conn);

					// tests
					DataView t = DravaTor.C.Moduls.Elearning.Tests(course, conn);

					// [OK]
					string log = DravaTor.C.Moduls.Elearning.FinishTest(test, boolCorrect.ToString(), boolWrong.ToString(), boolResult.ToString(), user, conn);

					// vpto
					string vpto = ExternalFunctions.ngef("DravaTor.Elearning.Test.OK", new string[] { test["id"].ToString(), boolCorrect.ToString(), boolWrong.ToString(), boolResult.ToString() }, false, null, conn);
					// A hook result starting with "OK\r\n" wins and the text after those 4
					// characters is shown; next is FinishTest's log; otherwise a default message
					// is shown with an alert.
					if (vpto.StartsWith("OK\r\n"))
					{
						vsjs.Text = vpto.Substring(4);
					}
					// log
					else if (log.StartsWith("OK\r\n"))
					{
						vsjs.Text = log.Substring(4);
					}
					else
					{
						// Same rule as the page title: Dictionary[1065] for a course-level test,
						// otherwise Dictionary[1066].
						string msg = (p.Rows.Count == 0 && t.Count > 1 ? user.Dictionary[1065] : user.Dictionary[1066]);
						vsjs.Text = "<span style=\"color:#FF8080\">" + msg + "</span>" + DravaTor.C.Client.JavaScript("attachEvent2(window, 'load', function() { alert2('" + DravaTor.C.Client.Text(msg) + "', 'info'); });");
					}

					#endregion

					// After a pass, Next leads to the next lesson if it has pages, otherwise to
					// its test if it has questions, otherwise out of the course.
					DataTable p2 = DravaTor.C.Moduls.Elearning.Pages(course, lesson + 1, conn);
					DataTable q2 = null;
					if (p2.Rows.Count != 0)
					{
						// next lesson
						btNext.Text = user.Dictionary[642];
						next = "NextLesson";
						btNext.Attributes["onclick"] = "return jsWait('Course.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course + "&lesson=" + (lesson + 1) + "');";
					}
					else if ((q2 = DravaTor.C.Moduls.Elearning.Questions(course, lesson + 1, false, conn)).Rows.Count != 0)
					{
						// Show the test
						btNext.Text = user.Dictionary[107];
						next = "BigTest";
						btNext.Attributes["onclick"] = "return jsWait('Test.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course + "&lesson=" + (lesson + 1) + "');";
					}
					else
					{
						// exit course
						btNext.Text = user.Dictionary[326];
						next = "ExitCourse";
						btNext.Attributes["onclick"] = "return jsWait('Default.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course + "');";
					}

					// next
					btNext.CausesValidation = false;

					// images
					if (sys == 0)
					{
						// image
						StringBuilder js2 = new StringBuilder();
						// A fresh script buffer for the Next image, written to images2 instead of
						// images.
						Client.JavaScript1(js2);

						hl2.Title = btNext.Text;
						DravaTor.C.Moduls.Elearning.Image(imNext, next, vpath, true, false, js2, user);

						Client.JavaScript2(js2);
						images2.Text = js2.ToString();
					}

					p.Dispose();
					p = null;

					t.Table.Dispose();
					t.Dispose();
					t = null;

					p2.Dispose();
					p2 = null;

					if (q2 != null)
					{
						q2.Dispose();
						q2 = null;
					}
				}
				#endregion

				// onload
				if (sys == 0)
				{
					// Scrolls to whichever next control is shown so the result and the way on are
					// visible.
					js.Text = Client.JavaScript(DravaTor.C.Client.ID(hl2) + ".scrollIntoView(true);");
				}
				else
				{
					js.Text = Client.JavaScript(DravaTor.C.Client.ID(btNext) + ".scrollIntoView(true);");
				}
				#endregion
			}
			else
			{
				#region ERROR
				#region SIK v3 - insert (error)
				if (true)
				{
					#region init

					// [ERROR]
					string log = DravaTor.C.Moduls.Elearning.FinishTest(test, boolCorrect.ToString(), boolWrong.ToString(), boolResult.ToString(), user, conn);

					// vpto
					string vpto = ExternalFunctions.ngef("DravaTor.Elearning.Test.ERROR", new string[] { test["id"].ToString(), boolCorrect.ToString(), boolWrong.ToString(), boolResult.ToString() }, false, null, conn);
					if (vpto.StartsWith("OK\r\n"))
					{
						vsjs.Text = vpto.Substring(4);
					}
					// log
					else if (log.StartsWith("OK\r\n"))
					{
						vsjs.Text = log.Substring(4);
					}

					#endregion

					// pages
					DataTable p = DravaTor.C.Moduls.Elearning.Pages(course, lesson, conn);

					// questions
					DataTable q = null;

					// After a failure, a lesson with pages offers a retake labelled
					// Dictionary[970], otherwise the test label; both lead back to this lesson's
					// Test.aspx.
					if (p.Rows.Count != 0)
					{
						// repeat lesson
						btNext.Text = user.Dictionary[970];
						next = "Test";
						btNext.Width = Unit.Pixel(85);
						btNext.Attributes["onclick"] = "return jsWait('Test.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course + "&lesson=" + lesson + "');";
					}
					else if ((q = DravaTor.C.Moduls.Elearning.Questions(course, lesson, false, conn)).Rows.Count != 0)
					{
						// Show the test
						btNext.Text = user.Dictionary[107];
						next = "BigTest";
						btNext.Attributes["onclick"] = "return jsWait('Test.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course + "&lesson=" + lesson + "');";
					}
					else
					{
						// exit course
						btNext.Text = user.Dictionary[326];
						next = "ExitCourse";
						btNext.Attributes["onclick"] = "return jsWait('Default.aspx?appgroup=" + appGroup + "&viewpage=" + viewPage + "&course=" + course + "');";
					}

					// next
					btNext.CausesValidation = false;

					// images
					if (sys == 0)
					{
						// image
						StringBuilder js2 = new StringBuilder();
						Client.JavaScript1(js2);

						hl2.Title = btNext.Text;
						DravaTor.C.Moduls.Elearning.Image(imNext, next, vpath, true, false, js2, user);

						Client.JavaScript2(js2);
						images2.Text = js2.ToString();
					}

					p.Dispose();
					p = null;

					if (q != null)
					{
						q.Dispose();
						q = null;
					}
				}
				#endregion

				// onload
				if (sys == 0)
				{
					// Same scrolling as in the pass branch, to the control that is visible for
					// this sys.
					js.Text = Client.JavaScript(DravaTor.C.Client.ID(hl2) + ".scrollIntoView(true);");
				}
				else
				{
					js.Text = Client.JavaScript(DravaTor.C.Client.ID(btNext) + ".scrollIntoView(true);");
				}
				#endregion
			}
		}
	}
}
