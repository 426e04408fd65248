/*
 * Builds a navigation frame that lists either an e-learning course's lessons and contacts or an
 * application group's apps, with extra portal tools for administrators. On load it checks the
 * session's IP address, may hand administrators on to a toolbar page, and opens one logged
 * database connection that every later step shares. If QS reports both a course and a lesson, it
 * fills the e-learning tables, closes the connection and returns early. Otherwise it binds the
 * group's apps to dg2 and fills each app's forms, categories and tools controls. It then tells the
 * browser which table is selected, may jump straight to a lone view page, strips server-only
 * attributes and frees its tables.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DravaTor.C;
using Moduls = DravaTor.C.Moduls;

namespace DravaTor
{
    public class Apps : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Literal lImages;
        protected System.Web.UI.WebControls.Image imLogo;
        protected System.Web.UI.HtmlControls.HtmlTable MainTable;
        protected System.Web.UI.HtmlControls.HtmlTable t;
        protected System.Web.UI.WebControls.Label lblCopyright;
        protected System.Web.UI.HtmlControls.HtmlTable Table5;
        protected System.Web.UI.WebControls.DataGrid dg;
        protected System.Web.UI.WebControls.DataGrid dg2;
        protected System.Web.UI.WebControls.Literal l;
        protected System.Web.UI.WebControls.Literal lApps;
        protected System.Web.UI.WebControls.Literal lPortals;
        protected System.Web.UI.HtmlControls.HtmlTable Table9;
        protected System.Web.UI.WebControls.HyperLink hlRegister;
        protected System.Web.UI.WebControls.HyperLink hlTools;
        protected System.Web.UI.WebControls.HyperLink hlRestart;
        protected System.Web.UI.WebControls.HyperLink hlModify;
        protected System.Web.UI.WebControls.HyperLink hlNotepad;
        protected System.Web.UI.WebControls.HyperLink hlSkype;
        protected System.Web.UI.WebControls.HyperLink hlMSN;
        protected System.Web.UI.WebControls.HyperLink hlICQ;
        protected System.Web.UI.WebControls.HyperLink hlEmail;
        protected System.Web.UI.WebControls.Literal lElearning;
        protected System.Web.UI.WebControls.Label lblElearning;
        protected System.Web.UI.HtmlControls.HtmlTable TableElearning;
        protected System.Web.UI.HtmlControls.HtmlTable TableElearning2;
        protected System.Web.UI.HtmlControls.HtmlImage imEmail;
        protected System.Web.UI.HtmlControls.HtmlImage imICQ;
        protected System.Web.UI.HtmlControls.HtmlImage imMSN;
        protected System.Web.UI.HtmlControls.HtmlImage imSkype;
        protected System.Web.UI.HtmlControls.HtmlImage imNotepad;
        protected System.Web.UI.WebControls.Literal title;
        protected System.Web.UI.WebControls.DataGrid dgel;
        protected System.Web.UI.WebControls.HyperLink hlExport;
        protected System.Web.UI.WebControls.HyperLink hlNew;
        protected System.Web.UI.WebControls.HyperLink hlImport;
        protected System.Web.UI.WebControls.HyperLink hlSortOrder;
        protected System.Web.UI.WebControls.HyperLink hlEdit;
        protected System.Web.UI.WebControls.Literal lBack;
        protected System.Web.UI.WebControls.HyperLink hlQuestion;
        protected System.Web.UI.HtmlControls.HtmlImage imQuestion;
        protected System.Web.UI.WebControls.HyperLink hlExportCourse;
        protected System.Web.UI.HtmlControls.HtmlImage imExportCourse;
        protected System.Web.UI.WebControls.Literal elback;
        protected System.Web.UI.WebControls.Literal lMenu;
        protected MySettings ms;

        /// <summary>
        /// Designer support - do not modify
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #region Web Form Designer generated code

        /// <summary>
        /// Current user for the request; it is set in OnInit so it is ready before Page_Load runs.
        /// </summary>
        DravaTor.C.User user;
        
        protected override void OnInit(EventArgs e)
        {
            // InitializeComponent has to run here, before the Load event fires, because it is what
            // attaches Page_Load to that event.
            InitializeComponent();
            base.OnInit(e);

            user = DravaTor.C.User.Current;
        }
        #endregion

        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            // Start time of the request; it feeds both the connection log entry and the
            // processing-time comment written at the end.
            DateTime start = DateTime.Now;

            // Auto logout when the IP address has changed
            if (user.ID != 2)
            {
                // The check runs for any user whose ID is not 2. It compares the IP address stored
                // on the user with the address seen now; on a mismatch it informs the
                // administrator, abandons the session and ends the response, so nothing below
                // runs.
                string realIPAddress = Sys.IPAddress;
                if (user.IPAddress != realIPAddress)
                {
                    Sys.InformAdministrator_AutoLogout(Page, null, realIPAddress, user);

                    // Redirect to Header.aspx
                    Session.Abandon();
                    // Clearing first drops any output already buffered, so only the redirect to
                    // Header.aspx in the "header" frame reaches the browser before Response.End
                    // stops the page.
                    Response.Clear();
                    Client.Redirect(Response, "header", "Header.aspx");
                    
                    // Reload
                    Response.End();
                }
            }

            // Page Title
            title.Text = user.Dictionary[607];
            
            // Redirect to toolbars (only for administrators)
            string clearPortlets = Request.QueryString["refresh"] != null ? ("&refresh=") : null;
            // Only on the first request and only for administrators. Response.Redirect ends the
            // response, so when QS.Form is nonzero the ViewPage check is never reached.
            // clearPortlets carries "&refresh=" onward only when the incoming request already had
            // a refresh parameter.
            if (Page.IsPostBack == false && user.AdministratorRights == true)
            {
                if (QS.Form != 0)
				{
					Response.Redirect("Form_ToolBar.aspx?form=" + QS.Form + clearPortlets);
				}
		
				if (QS.ViewPage != 0)
				{
					Response.Redirect("ViewPage_ToolBar.aspx?viewpage=" + QS.ViewPage + clearPortlets);
				}
            }

            // Disable ViewState
            MainTable.EnableViewState = Table2.EnableViewState = Table5.EnableViewState = TableElearning.EnableViewState = TableElearning2.EnableViewState = false;

            // ADO.Connection
            DbConnection adoConnection = new DbConnection(Conn.ConnectionString);
            // A single open connection serves every query below. It is closed in both exit paths:
            // before the early return of the e-learning branch and near the end of the main path.
            adoConnection.Open();
            adoConnection.Register(null, null, Page, null, user);
            // With logging on, the Log call near the end records "OK" together with the time
            // elapsed since start.
            adoConnection.EnableLogging = true;

            string Text = "";

            // Logo
            string imageUrl = DravaTor.C.Moduls.CSS.ImageUrl("logoB", adoConnection);
            // Both lookups may return null. A null image hides the logo, and a null menu leaves
            // lMenu as it is.
            string menu = CSS.ngef("Menu", null, adoConnection);
            if (imageUrl != null)
            {
                imLogo.ImageUrl = imageUrl;
            }
            else
            {
                imLogo.Visible = false;
            }
            if (menu != null)
            {
                lMenu.Text = menu;
            }

            // MainTable
            MainTable.Rows[0].Visible = imageUrl != null || menu != null;

            // Images
            StringBuilder sb = new StringBuilder();

            // Four script fragments are appended to one builder in this sequence and written out
            // together through lImages.
            Client.JavaScript1(sb);
            Client.Images(sb, false, false, CSS.MenuBodyBackColor_Hex(adoConnection), true, user);
            Client.OnMouseWheel(sb);
            Client.JavaScript2(sb);
			
			lImages.Text = sb.ToString();
			
			// Moduls.Elearning
			int course = Moduls.Elearning.QS_Course;
			int lesson = Moduls.Elearning.QS_Lesson;
			// The e-learning panel is used only when both course and lesson are nonzero; that
			// branch ends with a return, so the app-group body never runs for a course view.
			TableElearning.Visible = (course != 0 && lesson != 0) ? true : false;
			if (TableElearning.Visible == true)
			{
	            string email, icq, msn, skype;
	            email = icq = msn = skype = ""; StringBuilder sbtitle = new StringBuilder();
	            // empty is reused for every contact row below. empty2 stays true unless a course
	            // row is found that has at least one page, and it later controls the Export Course
	            // row.
	            bool empty = true, empty2 = true;
				// id2 holds a lesson number inside the loop and is later reused for form IDs.
				int id2 = 0;

				DbRow r = new DbRow("SELECT * FROM ng_elkurz WHERE id = " + course, adoConnection);
	            if (r.Read())
	            {
	                int lektor = Parser.ToInt32(r["ng_lektor"]);
		            // The course name is kept in Text for the back link, the lesson label and the
		            // mail subject.
		            lblElearning.Text = "E-Learning" + " - " + (Text = r["ng_kurz"].ToString());
		            // The back target contains quoted queryString calls, so appgroup and viewpage
		            // are filled in from the main frame's URL in the browser, while the course ID
		            // is fixed here.
		            elback.Text = Html.Back("main", "Elearning/Default.aspx?appgroup=' + queryString('appgroup', url) + '&viewpage=' + queryString('viewpage', url) + '&course=" + course,
                        user.Join("<br>", user.Dictionary[95], "<b>" + Text + "</b>") + "...",
                        user.Join(" ", user.Dictionary[95], Text) + "...", user);
		            dgel.Style["margin-top"] = "4px";
                    
                    DataView pages = Moduls.Elearning.Pages(course, adoConnection);
                    // Counted before any RowFilter is set, so this covers the pages of the whole
                    // course and not of a single lesson.
                    empty2 = pages.Count == 0;
		            DataView tests = Moduls.Elearning.Tests(course, adoConnection);
                    DataView questions = Moduls.Elearning.Questions(course, adoConnection);
    		        DataTable courses = Data.Get("SELECT ng_lekce FROM ng_ellekce WHERE pid = " + course + " ORDER BY ng_lekce", adoConnection);
			        dgel.DataSource = courses;
                    dgel.DataBind();
	                // dgel is bound to courses, so item i matches courses.Rows[i]. The pages and
	                // questions views are filtered again for each lesson before counting.
	                for (int i = 0; i < dgel.Items.Count; i++)
	                {
                        pages.RowFilter = "lesson = " + (id2 = (int) courses.Rows[i]["ng_lekce"]);
                        questions.RowFilter = "lesson = " + ParserSql.ToString(id2.ToString());

                        HyperLink hl = (HyperLink) dgel.Items[i].FindControl("hl");
                        // A lesson that has pages, or has no questions, is labelled with
                        // Dictionary[523] plus its number. A lesson with questions but no pages is
                        // treated as a test and takes entry 970 when the course has exactly one
                        // test, otherwise entry 107.
                        hl.Text = (pages.Count != 0 || questions.Count == 0) ? user.Join(" ", user.Dictionary[523], id2) : user.Dictionary[tests.Count == 1 ? 970 : 107];

                        HtmlTable t = (HtmlTable) dgel.Items[i].FindControl("t");
                        // The lesson being viewed is marked with class "smi" and gets no click
                        // handler. Every other lesson gets a javascript link.
                        if (id2 == lesson)
                        {
                            t.Attributes["class"] = "smi";
                        }
                        else
                        {
                            hl.NavigateUrl = "javascript:";
                            // The click opens Course.aspx when the lesson has pages and Test.aspx
                            // when it has only questions. A lesson with neither gets only "return
                            // false;", so clicking it does nothing.
                            hl.Attributes["onclick"] = ((pages.Count != 0 || questions.Count != 0) ? Client.Try("var url = parent.main.location.toString(); parent.main.location = 'Elearning/" + (pages.Count != 0 ? "Course" : "Test") + ".aspx?appgroup=' + queryString('appgroup', url) + '&viewpage=' + queryString('viewpage', url) + '&course=" + course + "&lesson=" + id2 + "';") : "") + " return false;";
                        }
	                }
	
	                // The lecturer ID comes from the course row. If no user row matches, the title
	                // block and contact fields stay empty.
	                r = new DbRow("SELECT * FROM susers WHERE id = " + lektor, adoConnection);
	                if (r.Read())
	                {
                        sbtitle.Append("\r\n");
                        sbtitle.Append("'''" + user.Dictionary[516] + "'''");
                        sbtitle.Append("\r\n");
                        sbtitle.Append("* " + r["fullname"].ToString().Trim());

                        // email is assigned inside the condition. A help icon is added only when
                        // an address exists, and that address also drives the Email row below.
                        if ((email = r["email"].ToString()).Length != 0) ToolTip.HelpIcon(sbtitle, email, "help", null);
                        sbtitle.Append("\r\n");
                        
                        // Contains is checked before reading, so tables without these optional
                        // columns still work.
                        if (r.Contains("ng_telefon") && r["ng_telefon"].ToString().Length != 0)
                        {
                            sbtitle.Append("* Tel.: ");
                            sbtitle.Append(r["ng_telefon"]);
                            sbtitle.Append("\r\n");
                        }

                        // Dashes and spaces are removed from the ICQ number, so "123-456 789"
                        // becomes "123456789".
                        if (r.Contains("ng_icq")) icq = r["ng_icq"].ToString().Replace("-", "").Replace(" ", "");
                        if (r.Contains("ng_msn")) msn = r["ng_msn"].ToString();
                        if (r.Contains("ng_skype")) skype = r["ng_skype"].ToString();
	                }

                    // Dispose
                    pages.Table.Dispose(); pages.Dispose(); pages = null;
                    tests.Table.Dispose(); tests.Dispose(); tests = null;
                    questions.Table.Dispose(); questions.Dispose(); questions = null;
			        courses.Dispose(); courses = null;
	            }
                
                // Question
                TableElearning2.Rows[0].Visible =
                    user.ID != 2 && (id2 = Data.FormId("ng_elvzkaz", adoConnection)) != 0 ? true : false;
                if (TableElearning2.Rows[0].Visible == true)
                {
                    hlQuestion.Text = user.Join(" ", user.Dictionary[516], "(" + user.Dictionary[1116] + ")");
                    // The script navigates only when the main frame is not already on form.aspx.
                    // It adds the page number only when the frame is on course.aspx, and takes
                    // pid, course and lesson from the frame's URL.
                    hlQuestion.Attributes["onclick"] = Client.Try("var url = parent.main.location.toString(); if (url.toLowerCase().indexOf('form.aspx') == -1) parent.main.location = 'Form.aspx?form=" + id2 + "&pid=' + queryString('course', url) + '&appgroup=' + queryString('appgroup', url) + '&viewpage=' + queryString('viewpage', url) + '&course=' + queryString('course', url) + '&lesson=' + queryString('lesson', url) + (url.toLowerCase().indexOf('course.aspx') != -1 ? '&page=' + jsN(queryString('page', url)) : '');") + " return false;";
                }

                // Email ...@...
				TableElearning2.Rows[1].Visible = (empty = email.Length == 0) ? false : true;
                if (empty == false)
                {
                    if (DomLib.IsIE56)
                    {
                        imEmail.EnableViewState = false;
                        imEmail.Src = "Images/Elearning/Email.gif";
                    }
                    hlEmail.Text = user.Join(" ", user.Dictionary[516], "(" + user.Dictionary[309] + ")");
                    // The mail subject carries the course ID and the course name, with diacritics
                    // removed and double quotes stripped.
                    hlEmail.NavigateUrl = "mailto:" + email + "?subject=Dotaz ke kurzu " + course + " - " + DbName.RemoveDiacritics(Text).Replace("\"", "");
                }

                // ICQ
				TableElearning2.Rows[2].Visible = (empty = icq.Length == 0) ? false : true;
                if (empty == false)
                {
                    imICQ.EnableViewState = false;
                    imICQ.Src = "http://status.icq.com/online.gif?icq=" + icq + "&img=5";
                    hlICQ.Text = user.Join(" ", user.Dictionary[516], "(ICQ)");
				    hlICQ.NavigateUrl = "http://wwp.icq.com/scripts/search.dll?to=" + icq;
                }

                // MSN
				TableElearning2.Rows[3].Visible = (empty = msn.Length == 0) ? false : true;
                if (empty == false)
                {
                    if (DomLib.IsIE56)
                    {
                        imMSN.EnableViewState = false;
                        imMSN.Src = "Images/Elearning/MSN.gif";
                    }
                    hlMSN.Text = user.Join(" ", user.Dictionary[516], "(" + "MSN" + ")");
                    // Nothing is navigated here. The MSN address is handed to copyToClipboard
                    // together with a dictionary message, and both values pass through Client.Text
                    // before being placed inside the single-quoted script strings.
                    hlMSN.Attributes["onclick"] = "copyToClipboard('" + Client.Text(msn) + "', '" + Client.Text(user.Dictionary[180]) + "'); return false;";
                }

                // Skype
				TableElearning2.Rows[4].Visible = (empty = skype.Length == 0) ? false : true;
                if (empty == false)
                {
                    if (DomLib.IsIE56)
                    {
                        imSkype.EnableViewState = false;
                        imSkype.Src = "Images/Elearning/Skype.gif";
                    }
                    hlSkype.Text = user.Join(" ", user.Dictionary[516], "(" + "Skype" + ")");
                    hlSkype.NavigateUrl = "skype:" + skype + "?call";
                }

                // Notepad
				TableElearning2.Rows[5].Visible = (empty = user.ID == 2 || (id2 = Data.FormId("ng_elpoznamky", adoConnection)) == 0) ? false : true;
                if (empty == false)
                {
                    if (DomLib.IsIE56)
                    {
                        imNotepad.EnableViewState = false;
                        imNotepad.Src = "Images/Elearning/Notepad.gif";
                    }
                    hlNotepad.Text = user.Join("", user.Dictionary[673], "...");
                    hlNotepad.Attributes["onclick"] = Client.Open("Elearning/Notepad.aspx?course=" + course) + " return false;";
                }

                // Export Course
                TableElearning2.Rows[6].Visible = (empty = empty2) ? false : true;
                if (empty == false)
                {
                    hlExportCourse.Text = user.Dictionary[332];
                    hlExportCourse.Attributes["onclick"] = "window.open('Elearning/ExportCourse.aspx?course=" + course + "'); return false;";
                }

                // Title: Contacts, ...
				bool found = false;
				// The contacts heading is added once, after the lecturer block, as soon as any row
				// is visible. If no row is visible the whole table is hidden.
				for (int i = 0; i < TableElearning2.Rows.Count; i++)
				{
					if (TableElearning2.Rows[i].Visible == true)
					{
                        sbtitle.Append("\r\n");
                        sbtitle.Append("'''" + user.Dictionary[992] + "'''");
						found = true;
						break;
					}
				}
                // lElearning is filled only when there is a lecturer block or a contacts heading,
                // so it stays empty when neither exists.
                if (sbtitle.Length != 0) lElearning.Text = user.FormatPlainText(sbtitle.ToString());
				if (found == false) TableElearning2.Visible = false;

				// Copyright
				Text = Sys.Copyright;
				if (Text.StartsWith("© ") == false)
	            {
	                StringAnalyzer.Eval(ref Text, null, null, null, null, null, true, false, user, adoConnection);
	            }
				lblCopyright.Text = Text;
				
	            // ADO.Connection Close
	            adoConnection.Close();
	            adoConnection.Dispose();

	            // Browser Detection + Javascript
	            DomLib.Setup(Page);

				// Table Portlets
				Table2.Visible = Table5.Visible = ms.Visible = false;
				// Ends the e-learning path after the connection is closed and the portal-related
				// tables are hidden, so none of the app-group code below runs.
				return;
			}

			// Body
			int appGroupID = QS.AppGroup;
			// The group comes from QS.AppGroup. pid is compared with the group ID further down to
			// decide whether portlets are loaded.
			AppGroupInfo appgroup = new AppGroupInfo(appGroupID, adoConnection);
            string pid = AppGroupInfo.Get_ID(true, user, adoConnection);
			// Text keeps the translated group name; the administrator branch reuses it as the
			// title of the apps table.
			lApps.Text = Text = user.Translate(appgroup.Name);


			DataTable appTable = AppInfo.Get(appgroup.ID, false, user, adoConnection);
			// For non-administrators, separators that would not divide two apps are removed. For
			// example, types [-1, 5, -1, -1, 7, -1] become [5, -1, 7] after this loop and the
			// trailing trim below.
			if (user.AdministratorRights == false)
            {   // Hide separators when there are no apps
                bool beforeIsSep = true;
                for (int i = 0; i < appTable.Rows.Count; i++)
                {
                    if (Parser.ToInt32(appTable.Rows[i]["type"]) == -1)
                    {
                        if (beforeIsSep == true)
                        {
                            // After removing a row the rows above it shift down, so i is stepped
                            // back to avoid skipping the next row.
                            appTable.Rows.RemoveAt(i);
                            i--;
                        }
                        beforeIsSep = true;
                    }
                    else
                    {
                        beforeIsSep = false;
                    }
                }
                // Removes any separators left at the end of the list, one at a time, until the
                // last row is an app or the table is empty.
                while (appTable.Rows.Count != 0 && Parser.ToInt32(appTable.Rows[appTable.Rows.Count - 1]["type"]) == -1)
                {
                    appTable.Rows.RemoveAt(appTable.Rows.Count - 1);
                }
            }
            foreach (DataRow row in appTable.Rows)
            {
                // Names are formatted before binding, and every row edit happens before DataBind,
                // so later code can index appTable.Rows[i] by dg2 item number.
                row["name"] = user.FormatPlainText(row["name"]);
            }

			dg2.DataSource = appTable;
			dg2.DataBind();
			AppInfo.Format(dg2);
			
			// Portlets are loaded only when pid equals this group's ID. Otherwise portlets stays
			// null, and later checks treat that as having no portlets.
			DataTable portlets = pid == appgroup.ID.ToString() ? C.Portlets.Get(user.ID, null, false, adoConnection) : null;


            HtmlTable portalsTable = Table5;
			HyperLink edit = hlEdit, export = hlExport, @new = hlNew, import = hlImport;
			// The chained assignment gives all six controls the same value: they are visible only
			// for administrators.
			hlSortOrder.Visible = import.Visible = @new.Visible = export.Visible = edit.Visible = portalsTable.Visible = user.AdministratorRights;

			if (portalsTable.Visible == true)
			{
				// Modify
				if (Table5.Visible == true)
				{
					DataTable portals = PortalInfo.Get(user, adoConnection);
					dg.DataSource = portals;
					dg.DataBind();
					// With exactly one portal the grid is hidden and a singular title is used.
					// Otherwise each row's App_Portals control is filled by its index from the
					// same table.
					if (dg.Items.Count == 1)
					{
						lPortals.Text = ToolTip.Title(user.Dictionary[738], "2", Client.ID(Table5), true);
						dg.Visible = false;
					}
					else
					{
						lPortals.Text = ToolTip.Title(user.Dictionary[739], "2", Client.ID(Table5), true);
						for (int i = 0; i < dg.Items.Count; i++)
						{
							App_Portals item = (App_Portals) dg.Items[i].FindControl("c");
							item.Fill(i, portals);
						}
					}

					hlModify.Text = user.Dictionary[581];
					hlModify.Attributes["onclick"] = Client.Open("Portal_Modify.aspx") + " return false;";

                    // Register
                    if (Sys.NoLicence == true)
                    {
                        hlRegister.Text = user.Dictionary[527];
                        hlRegister.Attributes["onclick"] = Client.Open("Register.aspx") + " return false;";
                    }
                    else
                    {
                        hlRegister.Text = user.Dictionary[630];
                        hlRegister.Attributes["onclick"] = Client.Open("Register.aspx") + " return false;";
                    }

                    // Tools
                    hlTools.Text = user.Dictionary[1135];

                    // Restart
                    Table9.Rows[3].Visible = Sys.Demo == false;
					if (Table9.Rows[3].Visible == true)
					{
						hlRestart.Text = user.Dictionary[795];
                        hlRestart.Attributes["onclick"] = "if (!confirm2('" + Client.Text(user.Dictionary[798]) + "')) return false; " + Client.ResetTopUnload();
					}

					portals.Dispose(); portals = null;
				}
				
				// Hides the apps row when the group has no apps left to show.
				if (dg2.Items.Count == 0) Table2.Rows[2].Visible = false;

				lApps.Text = ToolTip.Title(Text, null, Client.ID(Table2), true);
				Table2.Rows[0].Cells[0].Attributes.Remove("class");

				// A nonzero QS.App adds a link back to the group page and a small top margin for
				// the grid below it.
				if (QS.App != 0)
				{
					lBack.Text = Html.Back("Apps.aspx?appgroup=" + appgroup.ID,
                        user.Join("<br>", user.Dictionary[95], "<b>" + user.Translate(appgroup.Name) + "</b>") + "...",
                        user.Join(" ", user.Dictionary[96], user.Translate(appgroup.Name)) + "...", user);
					dg2.Style["margin-top"] = "4px";
				}


                hlNew.ToolTip = user.Join("", user.Dictionary[618], "...");
                hlNew.Attributes["onclick"] = Client.Open("App_Modify.aspx?app=0&appgroup=" + appgroup.ID) + " return false;";
                hlImport.ToolTip = user.Dictionary[1127];
                hlImport.Attributes["onclick"] = Client.Open("App_Import.aspx?appgroup=" + appgroup.ID) + " return false;";
                hlSortOrder.ToolTip = user.Join("", user.Dictionary[1123], "...");
                hlSortOrder.Attributes["onclick"] = Client.Open("SortOrder.aspx?appgroup=" + appgroup.ID) + " return false;";
                if (DomLib.IsIE56) hlEdit.ImageUrl = "Images/DataGrid/Customise.gif";
                hlEdit.ToolTip = user.Join("", user.Dictionary[300], "...");
                hlEdit.Attributes["onclick"] = Client.Open("AppGroup_Modify.aspx?appgroup=" + appgroup.ID) + " return false;";
                hlExport.ToolTip = user.Dictionary[1128];
				// The assignment inside the condition sets Enabled and tests it at once. Export is
				// allowed for non-system groups, or when Portal is 2, and only while export is not
				// denied. A disabled link is dimmed with a filter on IE and with CSS opacity 0.2
				// elsewhere.
				if (hlExport.Enabled = ((appgroup.System == false || appgroup.Portal == 2) && Sys.DenyExport == false))
                {
                    hlExport.Attributes["onclick"] = Client.Open("AppGroup_Export.aspx?appgroup=" + appgroup.ID) + " return false;";
                }
                else if (DomLib.IsIE)
                {
                    hlExport.Style["filter"] = "alpha(opacity=20)";
                }
                else
                {
                    hlExport.Style["opacity"] = "0.2";
                }

                // Unless a refresh parameter is present or an app is selected, the main frame is
                // pointed at this group's Portlets page.
                if (Request.QueryString["refresh"] == null && QS.App == 0)
                {
                    Client.Redirect(Page, "main", "Portlets.aspx?appgroup=" + appgroup.ID);
                }
			}
			else
			{
				// For non-administrators the apps table is shown only when at least one app
				// remains after separator removal.
				Table2.Visible = dg2.Items.Count == 0 ? false : true;
				
				if (Table2.Visible == true && QS.ViewPage != 0 && portlets != null && portlets.Rows.Count != 0)
				{
					lBack.Text = Html.Back("Apps.aspx?appgroup=" + appgroup.ID,
                        user.Join("<br>", user.Dictionary[95], "<b>" + user.Translate(appgroup.Name) + "</b>") + "...",
                        user.Join(" ", user.Dictionary[95], user.Translate(appgroup.Name)) + "...", user);
					dg2.Style["margin-top"] = "4px";
				}


                if (Request.QueryString["refresh"] == null)
                {
                    // Without a refresh parameter the main frame goes to the selected view page
                    // when QS.ViewPage is nonzero, and to the group's Portlets page otherwise.
                    Client.Redirect(Page, "main", QS.ViewPage == 0 ? "Portlets.aspx?appgroup=" + appgroup.ID : "ViewPage.aspx?viewpage=" + QS.ViewPage);
                }
			}


            // selectedTable keeps the last non-null result returned by any Fill call. Each such
            // result also replaces the page title with that app's name.
            string selectedTable = null;
            string selectedTable2;
			// A navigator value of 0 means forms and tools are filled inline; any other value
			// means administrators click through to App.aspx instead.
			int navigator = Sys.Navigator;
            if (dg2.Items.Count != 0)
            {
                for (int i = 0; i < dg2.Items.Count; i++)
                {
                    // Row i of appTable matches dg2 item i because the grid was bound to this same
                    // table after all removals.
                    int id = Parser.ToInt32(appTable.Rows[i]["id"]);
                    int type = Parser.ToInt32(appTable.Rows[i]["type"]);

                    HtmlTable t = (HtmlTable) dg2.Items[i].FindControl("t");
                    HtmlTable AppTable = (HtmlTable) dg2.Items[i].FindControl("AppTable");
                    // Each app's inner table is passed to SetDisplay with false, and the clicks
                    // wired below then toggle it in the browser.
                    DravaTor.C.Controls.SetDisplay(AppTable.Style, false);

                    HtmlImage im = (HtmlImage) dg2.Items[i].FindControl("im");
                    im.Attributes["onclick"] = Client.ClickHtml(t);

                    App_Forms AppForms = (App_Forms) dg2.Items[i].FindControl("c");
                    App_Categories AppCategories = (App_Categories) dg2.Items[i].FindControl("c2");
                    App_Tools AppTools = (App_Tools) dg2.Items[i].FindControl("c3");

                    if (type == -1)
                    {
                        AppCategories.Visible = false;
                        AppForms.Visible = false;
                        
                        if (navigator == 1) AppTools.Visible = false;
                    }
                    else
                    {
                        AppForms.Visible = navigator == 0;
                        if (AppForms.Visible == true)
                        {
                            selectedTable2 = AppForms.Fill(id, im, AppTable, user, adoConnection);
                            if (selectedTable2 != null)
                            {
                                selectedTable = selectedTable2;
                                title.Text = Html.FormatTitle(appTable.Rows[i]["name"], user);
                            }
                        }

                        selectedTable2 = AppCategories.Fill(id, im, AppTable, t, user, adoConnection);
                        if (selectedTable2 != null)
                        {
                            selectedTable = selectedTable2;
                            title.Text = Html.FormatTitle(appTable.Rows[i]["name"], user);
                        }
                    }
                    // Tools are shown only when navigator is 0, whatever the row type.
                    AppTools.Visible = navigator == 0;
                    if (AppTools.Visible == true)
                    {
                        selectedTable2 = AppTools.Fill(id, type, appTable.Rows[i]["name"].ToString(), im, AppTable, t, user, adoConnection);
                        if (selectedTable2 != null)
                        {
                            selectedTable = selectedTable2;
                            title.Text = Html.FormatTitle(appTable.Rows[i]["name"], user);
                        }
                    }


                    if (user.AdministratorRights == true)
                    {
                        if (navigator == 0)
                        {
                            // For administrators in inline mode, clicking an app first hides every
                            // other app's table and resets its image to imPlus.src, then toggles
                            // its own table. The handler is appended with += to whatever the Fill
                            // calls set.
                            for (int j = 0; j < dg2.Items.Count; j++)
                            {
                                if (j != i) t.Attributes["onclick"] += Client.ID((HtmlTable) dg2.Items[j].FindControl("AppTable")) + ".style.display = 'none'; " + Client.ID((HtmlImage) dg2.Items[j].FindControl("im")) + ".src = imPlus.src;";
                            }
                            t.Attributes["onclick"] += "micl2('" + AppTable.ClientID + "', " + Client.ID(im) + ");";
                        }
                        else
                        {
                            // In the other navigator mode the handler is replaced, so it toggles
                            // and then loads App.aspx for this app. The inner table is not
                            // rendered at all.
                            t.Attributes["onclick"] = "micl2('" + AppTable.ClientID + "', " + Client.ID(im) + "); location = 'App.aspx?app=" + id + "';";
                            AppTable.Visible = false;
                        }
                    }
                    else if (AppCategories.Empty == true)
                    {
                        // For non-administrators an app with no categories shows Images/Single.gif
                        // and gets no toggle handler.
                        im.Src = "Images/Single.gif";
                    }
                    else if (t.Attributes["onclick"].IndexOf("micl2(") == -1)
                    {
                        t.Attributes["onclick"] += "micl2('" + AppTable.ClientID + "', " + Client.ID(im) + ");";
                    }


                    if (type == -1)
                    {
                        // Separator rows are drawn by style: 0 is blank, 1 uses SeparatorA and 2
                        // uses SeparatorB. Administrators get a 16px row with the separator in the
                        // first cell of t.
                        int style = Parser.ToInt32(appTable.Rows[i]["style"]);
                        if (user.AdministratorRights == true)
                        {
                            t.Height = "16px";
                            switch (style)
                            {
                                case 0: t.Rows[0].Cells[0].Style["visibility"] = DravaTor.C.Controls.Visibility(false); break;
                                case 1: t.Rows[0].Cells[0].InnerHtml = "<img src=\"Images/SeparatorA.gif\" width=\"128\" height=\"1\">"; break;
                                case 2: t.Rows[0].Cells[0].InnerHtml = DomLib.IsIE56 ? C.Columns.Space.HtmlTable("SeparatorB") : "<img src=\"Images/SeparatorB.png\" width=\"128\" height=\"1\">"; break;
                            }
                        }
                        else
                        {
                            // For non-administrators both grid cells take the row's stored height
                            // in pixels and hold the separator images directly. For style 2 on
                            // other browsers the two widths are 13 and 143 pixels.
                            dg2.Items[i].Cells[0].Height = dg2.Items[i].Cells[1].Height = Unit.Pixel(Parser.ToInt32(appTable.Rows[i]["height"]));
                            dg2.Items[i].VerticalAlign = VerticalAlign.Middle;
                            switch (style)
                            {
                                case 0: dg2.Items[i].Cells[0].Text = dg2.Items[i].Cells[1].Text = "<img src=\"Images/1x1.gif\" width=\"1\" height=\"1\">"; break;
                                case 1:
                                    dg2.Items[i].Cells[0].Text = "<img src=\"Images/SeparatorA.gif\" width=\"1\" height=\"1\" style=\"width: 100%\">";
                                    dg2.Items[i].Cells[1].Text = "<img src=\"Images/SeparatorA.gif\" width=\"138\" height=\"1\">";
                                    break;
                                case 2:
                                    if (DomLib.IsIE56)
                                    {
                                        dg2.Items[i].Cells[0].Text = C.Columns.Space.HtmlTable("SeparatorB_Left");
                                        dg2.Items[i].Cells[1].Text = C.Columns.Space.HtmlTable("SeparatorB_Right");
                                    }
                                    else
                                    {
                                        dg2.Items[i].Cells[0].Text = "<img src=\"Images/SeparatorB_.png\" width=\"13\" height=\"1\">";
                                        dg2.Items[i].Cells[1].Text = "<img src=\"Images/SeparatorB.png\" width=\"143\" height=\"1\">";
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            
            // Copyright
			Text = Sys.Copyright;
			if (Text.StartsWith("© ") == false)
            {
                StringAnalyzer.Eval(ref Text, null, null, null, null, null, true, false, user, adoConnection);
            }
			lblCopyright.Text = Text;
            
            // SelectedTable
			l.Text = Client.JavaScript("var selectedTable = " + (selectedTable == null ? "null" : Client.ID(selectedTable)) + ";");
			
            // ADO.Connection Close
            adoConnection.Log("OK\r\n\r\n\r\n", DateTime.Now - start, -1);
            // The connection closes here, so the redirect and the cleanup below do no database
            // work.
            adoConnection.Close();
            adoConnection.Dispose();

            // Single Portlet?
            if (Request.QueryString["refresh"] == null && selectedTable == null && user.AdministratorRights == false && dg2.Items.Count != 0 && appgroup.Image == 0 && QS.App == 0)
            {
                // Applies when there are no portlets at all, or an empty portlet table for a user
                // whose ID is not 2.
                if (portlets == null || (portlets.Rows.Count == 0 && user.ID != 2))
                {
                    for (int i = 0; i < dg2.Items.Count; i++)
                    {
                        App_Categories AppCategories = (App_Categories) dg2.Items[i].FindControl("c2");
                        // Only the first item that has a categories control is considered. Because
                        // of the break, later items are never checked even when this one has no
                        // view pages.
                        if (AppCategories != null)
                        {
                            if (Page.IsPostBack == false && AppCategories.ViewPageCount != 0)
                            {
                                // Reads the url attribute of the first view page, so this must run
                                // before the loop below removes those attributes.
                                // Response.Redirect ends the response here.
                                Response.Redirect(AppCategories.HtmlTable(0).Attributes["url"]);
                            }
                            break;
                        }
                    }
                }
            }


            // Removing URLs
            for (int i = 0; i < dg2.Items.Count; i++)
            {
                if (Parser.ToInt32(appTable.Rows[i]["type"]) != -1)
                {
                    App_Categories AppCategories = (App_Categories) dg2.Items[i].FindControl("c2");
                    for (int j = 0; j < AppCategories.Categories.Items.Count; j++)
                    {
                        ((HtmlTable) AppCategories.Categories.Items[j].FindControl("t")).Attributes.Remove("CategoryID");

                        App_ViewPages AppViewPages = (App_ViewPages) AppCategories.Categories.Items[j].FindControl("c");
                        for (int k = 0; k < AppViewPages.Count; k++) AppViewPages.HtmlTable(k).Attributes.Remove("url");
                    }
                    for (int j = 0; j < AppCategories.ViewPageCount; j++) AppCategories.HtmlTable(j).Attributes.Remove("url");
                }
            }

            // Dispose
            appTable.Dispose(); appTable = null;
            if (portlets != null) {
                portlets.Dispose();
                portlets = null;
            }

            // Called in both exit paths, after all controls are set up.
            DomLib.Setup(Page);
            // The total processing time is written into the page as an HTML comment, measured from
            // the same start time used for the connection log.
            Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - start) + " -->");
        }
    }
}
