/*
 * Provides the e-learning module's server-side helpers. It reads the course, lesson and page
 * numbers from the query string, checks whether a user may open a course, and builds the HTML and
 * JavaScript for the lesson header, the content frame and the test result. It records course
 * openings and test runs in the database. It also keeps the platform's app groups, apps and view
 * pages in step with e-learning categories and courses, and expands the [[...]] markup in lesson
 * text into fonts, maps, anchors, images, attachments, frames, videos and links. Settings come
 * from the ng_elnastaveni row when that form exists, otherwise from Config\Elearning.xml, which
 * the methods here dispose after use.
 */
namespace DravaTor.C.Moduls
{
   using System;
   using System.Collections;
   using System.Data;
   using System.Text;
   using System.Web.UI.HtmlControls;
   
   
   // Specializirani rutiny elearningu.
   internal class Elearning
   {
      public static bool Licence
      {
         get
         {
            // Asks the licence check for the OfficeElearning key on every read; nothing is cached
            // in this class.
            return C.Licence.Get("OfficeElearning");
         }
      }

      public static int QS_Course
      {
         get
         {
            // Parsed again on every read from the course query-string parameter, so the value
            // always follows the current request's URL.
            return Parser.ToInt32(Config.QueryString("course"));
         }
      }

      public static int QS_Lesson
      {
         get
         {
            // Read from the lesson parameter; Header and Test pass this number to the SQL as
            // ng_lekce, the lesson number within the course, not a row id.
            return Parser.ToInt32(Config.QueryString("lesson"));
         }
      }

      public static int QS_Page
      {
         get
         {
            // Header treats page -1 as the lesson's content item and values 0, 1, 2… as the
            // lesson's pages in ng_poradi order.
            return Parser.ToInt32(Config.QueryString("page"));
         }
      }

      public static DbRow Settings(DbConnection conn)
      {
         // Returns null when Data.FormId reports no ng_elnastaveni form (0), and callers then fall
         // back to GetConfig. The query orders by id, so if several settings rows exist the lowest
         // id comes first.
         return Data.FormId("ng_elnastaveni", conn) == 0 ? null : new DbRow("SELECT * FROM ng_elnastaveni ORDER BY id", conn);
      }

      public static System.XmlConfig GetConfig()
      {
         // Opens the XML file under the application root on every call; the callers in this class
         // dispose it once they have read their values.
         return new System.XmlConfig(Config.RootPath + "Config\\Elearning.xml");
      }

      public static bool IsMyCourse(int id, User user, DbConnection conn)
      {
         // Administrators may open every course without any settings or database lookup.
         if (user.AdministratorRights)
         {
            return true;
         }

         DbRow settings = Settings(conn);
         // The config is loaded only when there is no settings row, so exactly one of settings and
         // config is non-null in the next line.
         System.XmlConfig config = settings == null ? GetConfig() : null;

         int usergroup = Parser.ToInt32(settings != null ? settings["ng_pravanavsechnykurzy"] : config["usergroup"]);

         // Both the group list and the configured group are wrapped in semicolons so that only
         // whole ids match. For example, with group 5 and a GroupId string of "3;15", ";3;15;"
         // does not contain ";5;". When the group is 0 or not among the user's groups, access
         // depends on an ng_elkurzuser row linking this user to course id.
         bool result = usergroup == 0 || (";" + user.GroupId + ";").IndexOf(";" + usergroup + ";") == -1
            ? new DbRow("SELECT id FROM ng_elkurzuser WHERE ng_uzivatel = " + user.ID + " AND ng_kurz = " + id, conn).Read()
            : true;

         if (config != null)
         {
            // Only the XML config opened above is disposed here; the settings row is left as is.
            config.Dispose();
            config = null;
         }

         return result;
      }

      public static string Style(int style, string root)
      {
         // Style 0 selects root + "A.css" and any other value selects root + "B.css".
         return "<link href=\"" + root + (style == 0 ? "A" : "B") + ".css\" type=\"text/css\" rel=\"stylesheet\">";
      }

      public static string OnLoad(int style)
      {
         StringBuilder sb = new StringBuilder();

         // The script text is framed by Client.JavaScript1 and Client.JavaScript2, so the returned
         // string is a complete script block ready to be written into the page.
         Client.JavaScript1(sb);

         // jsWait navigates only when given a URL and returns false, so an onclick handler that
         // returns its value, as in OpenCourse(ArrayList…), cancels the link's own navigation.
         sb.Append("function jsWait(url) { if (url != null) location = url; return false; }");

         if (style == 0)
         {
            // Only style 0 renders the content2 div from Content1. On load, if that div is wider
            // than innerWidth2() reports, it is narrowed to that width, or to that width minus 43
            // px when domLib_isIE is false. Client.Try1 and Try2 wrap the handler body.
            sb.Append(" attachEvent2(window, 'load', function() { ");

            Client.Try1(sb);

            sb.Append("var div = ");
            sb.Append(Client.ID("content2"));
            sb.Append(", n = innerWidth2(); if (div.offsetWidth > n) div.style.width = (n - (domLib_isIE ? 0 : 43)) + 'px';");

            Client.Try2(sb);

            sb.Append(" });");
         }

         Client.JavaScript2(sb);

         return sb.ToString();
      }

      public static DataView Pages(int course, DbConnection conn)
      {
         // Returns one row per lesson number of the course, with n being the count of pages in it.
         // For example, two lessons with 3 and 5 pages give rows (1, 3) and (2, 5).
         return Data.Get("SELECT l.ng_lekce AS lesson, COUNT(*) AS n FROM ng_elstranka p INNER JOIN ng_ellekce l ON p.pid = l.id INNER JOIN ng_elkurz c ON l.pid = c.id WHERE c.id = " + course + " GROUP BY l.ng_lekce", "", "", conn);
      }

      public static DataTable Pages(int course, int lesson, DbConnection conn)
      {
         // The rows are ordered by ng_poradi; Header uses each row's index as the 0-based page
         // number, so this order defines the page numbering and the page= values in links.
         return Data.Get("SELECT p.*, l.ng_lekce, c.ng_kurz FROM ng_elstranka p INNER JOIN ng_ellekce l ON p.pid = l.id INNER JOIN ng_elkurz c ON l.pid = c.id WHERE l.ng_lekce = " + lesson + " AND c.id = " + course + " ORDER BY p.ng_poradi", conn);
      }

      public static DataView Tests(int course, DbConnection conn)
      {
         // Only the ids are selected; Header uses the row count to choose the label of the test
         // item.
         return Data.Get("SELECT t.id FROM ng_eltest t INNER JOIN ng_elkurz c ON t.pid = c.id WHERE c.id = " + course, "", "", conn);
      }

      public static DataView Questions(int course, DbConnection conn)
      {
         // Tests are linked to the course directly through t.pid, so the question count per lesson
         // goes through ng_eltest without touching ng_ellekce.
         return Data.Get("SELECT t.ng_lekce AS lesson, COUNT(*) AS n FROM ng_elotazka q INNER JOIN ng_eltest t ON q.pid = t.id WHERE t.pid = " + course + " GROUP BY t.ng_lekce", "", "", conn);
      }

      public static DataTable Questions(int course, int lesson, bool allcolumns, DbConnection conn)
      {
         // With allcolumns false only question ids are read; with true every column is read. Both
         // are in ng_poradi order.
         return Data.Get("SELECT q." + (allcolumns ? "*" : "id") + " FROM ng_elotazka q INNER JOIN ng_eltest t ON q.pid = t.id WHERE t.pid = " + course + " AND t.ng_lekce = " + lesson + " ORDER BY q.ng_poradi", conn);
      }

      /// <summary>
      /// Vraci test pro zadanou lekci.
      /// </summary>
      public static int Test(int course, int lesson, DbConnection conn)
      {
         // A course may have one test per lesson number. Whatever Data.ExecuteScalar2 yields for a
         // missing row is returned unchanged.
         return Data.ExecuteScalar2("SELECT id FROM ng_eltest WHERE pid = " + course + " AND ng_lekce = " + lesson, conn);
      }

      public static string Image(HtmlImage im, string name, string root, bool footer, bool active, StringBuilder js, User user)
      {
         // Arabic has no image set of its own and uses the English images.
         string language = Language.Convert(user.Language);

         if (language == "ar")
         {
            language = "en";
         }

         // Names starting with a digit, which are the page numbers from Header, share one folder
         // with no language or Footer level. With language "en", the name "Content" gives root +
         // "Images/Elearning/en/" and the name "3" gives root + "Images/Elearning/".
         string path = root + "Images/Elearning/" + (char.IsNumber(name[0]) ? "" : language + "/" + (footer ? "Footer/" : ""));

         if (js != null)
         {
            // Declares two preloaded images, im<name> and im<name>_Over, or imf… for footers,
            // which ImageOver and ImageOut swap between. The normal image is the _on file when
            // active, so hovering off an active item keeps it highlighted. Footers use .gif files
            // and header items use .png files.
            js.Append("var im" + (footer ? "f" : "") + name + " = newImage(\"" + path + name + (active ? "_on" : "_off") + "." + (footer ? "gif" : "png") + "\"); var im" + (footer ? "f" : "") + name + "_Over = newImage(\"" + path + name + "_on." + (footer ? "gif" : "png") + "\");");
         }

         if (im != null)
         {
            // A server-side image starts on the _off.gif file and gets the same mouse handlers as
            // the script-built items. Those handlers only work if js was also supplied so the
            // variables exist in the page.
            im.Src = path + name + "_off.gif";
            im.Attributes["onmouseover"] = ImageOver(name, footer);
            im.Attributes["onmouseout"] = ImageOut(name, footer);
         }

         // Only the folder is returned; callers append the file name and suffix themselves, as
         // HeaderItem does.
         return path;
      }

      private static string ImageOver(string name, bool footer)
      {
         // Refers to the _Over variable that Image wrote into js for the same name and footer
         // flag.
         return "this.src = im" + (footer ? "f" : "") + name + "_Over.src;";
      }

      private static string ImageOut(string name, bool footer)
      {
         return "this.src = im" + (footer ? "f" : "") + name + ".src;";
      }

      public static string HeaderStart(int style)
      {
         // HeaderStart, HeaderItem, HeaderSeparator and HeaderEnd must be called with the same
         // style. Style 0 builds a ul inside two header divs, and any other style builds one table
         // row.
         return style == 0
            ? "<div id=\"header\"><div id=\"header2\"><ul>"
            : "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-bottom: 8px\"><tr>";
      }

      public static string HeaderItem(int style, string root, string href, string name, object value, bool active, StringBuilder js, User user)
      {
         // For style 0 the item is an image. The link wraps it only when the item is not active
         // and href is given, and the hover handlers are added only when href is non-null. For
         // other styles the active item is a title cell with plain text, and the rest are bold
         // white cells, linked when href is given.
         return style == 0
            ? "<li>" + (!active && href != null ? "<a href=\"" + href + "\" onclick=\"jsWait();\" title=\"" + value + "\">" : "") + "<img src=\"" + Image(null, name, root, false, active, js, user) + name + (active ? "_on" : "_off") + ".png\"" + (href == null ? "" : " onmouseover=\"" + ImageOver(name, false) + "\" onmouseout=\"" + ImageOut(name, false) + "\"") + ">" + (active || href == null ? "" : "</a>") +  "</li>"
            : active
               ? "<td class=\"title\" style=\"padding: 8px 10px 8px 10px\">" + value + "</td>"
               : "<td style=\"background-color: white; padding: 8px 10px 8px 10px\"><b>" + (href == null ? "" : "<a href=\"" + href + "\" onclick=\"jsWait();\">") + value + (href == null ? "" : "</a>") + "</b></td>";
      }

      public static string HeaderSeparator(int style, string root, bool export)
      {
         // Style 0 draws no separators; export mode takes Separator.gif from Images/ instead of
         // Images/Elearning/.
         return style == 0 ? "" : "<td vAlign=\"center\" style=\"padding: 0px 5px 0px 5px\"><img src=\"" + root + (export ? "Images/" : "Images/Elearning/") + "Separator.gif\"></td>";
      }

      public static string HeaderEnd(int style, string root)
      {
         // Closes what HeaderStart opened; style 0 also adds the HeaderRight image and closes the
         // outer header div.
         return style == 0 ? "</ul></div><img src=\"" + root + "Images/Elearning/HeaderRight.png\" vspace=\"0\" hspace=\"0\" style=\"float: left;\"></div>" : "</tr></table>";
      }

      public static string Header(bool export, bool isTest, int style, string root, int appgroup, int viewpage, int course, int lesson, int page, DataTable pages, DataView tests, DataTable questions, StringBuilder js, User user)
      {
         // Builds the lesson navigation in this order: the content item, one numbered item per
         // page, the test item when the lesson has questions, and always the End item. Export mode
         // links to static files such as ../LL/PP.html; otherwise it links to the .aspx pages
         // carrying appgroup, viewpage, course and lesson.
         StringBuilder result = new StringBuilder();

         result.Append(HeaderStart(style));

         bool has = false;

         // The assignment inside the condition records whether any pages exist, which later
         // decides whether the test item needs a separator before it.
         if (has = pages.Rows.Count != 0)
         {
            // The content item uses page=-1 and is active only outside a test when the current
            // page is -1.
            result.Append(HeaderItem(style, root, !export ? "Course.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson + "&page=-1" : "../" + Parser.FormatInt32(lesson) + "/" + Parser.FormatInt32(-1) + ".html", "Content", user.Dictionary[175], !isTest && page == -1, js, user));

            for (int i = 0; i < pages.Rows.Count; i++ )
            {
               result.Append(HeaderSeparator(style, root, export));
               // Page i (0-based) is labelled i+1 and is active when page == i. For example, three
               // page rows give items "1", "2" and "3" linking to page=0, page=1 and page=2, each
               // preceded by a separator.
               result.Append(HeaderItem(style, root, !export ? "Course.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson + "&page=" + i : "../" + Parser.FormatInt32(lesson) + "/" + Parser.FormatInt32(i) + ".html", Parser.FormatInt32(i + 1), i + 1, !isTest && page == i, js, user));
            }
         }

         if (questions != null && questions.Rows.Count != 0)
         {
            if (has)
            {
               result.Append(HeaderSeparator(style, root, export));
            }

            // The test item always links to Test.aspx, in export mode too. Its label is
            // Dictionary[107] when the lesson has no pages and the course has more than one test,
            // and Dictionary[970] otherwise. Because of short-circuiting, tests is read only when
            // pages is empty.
            result.Append(HeaderItem(style, root, "Test.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + lesson, "Test", pages.Rows.Count == 0 && tests.Count > 1 ? user.Dictionary[107] : user.Dictionary[970], isTest, js, user));
         }

         result.Append(HeaderSeparator(style, root, export));
         // The End item is never marked active; it returns to the course's Default.aspx, or to
         // ../index.html in export mode.
         result.Append(HeaderItem(style, root, !export ? "Default.aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course : "../index.html", "End", user.Dictionary[314], false, js, user));

         result.Append(HeaderEnd(style, root));

         return result.ToString();
      }

      /// <summary>
      /// Opens the content frame that Content2 must close with the same style. textSize 1, 2 or 3
      /// sets 18, 32 or 48 px, and any other value leaves the font size unset.
      /// </summary>
      public static string Content1(int style, string t1, string t2, int textSize)
      {
         StringBuilder sb = new StringBuilder();

         if (style == 0)
         {
            sb.Append("<div id=\"content\"><div id=\"title\"><span id=\"left\"></span><span id=\"right\"></span>");
            // A t1 of exactly "E-Learning" is left out, so only t2 is shown; otherwise t1 and t2
            // are joined by two non-breaking spaces.
            if (t1 == "E-Learning")
            {
               sb.Append(t2);
            }
            else
            {
               sb.Append(t1);
               sb.Append("&nbsp;&nbsp;");
               sb.Append(t2);
            }
            sb.Append("</div><div id=\"content2\"");

            switch (textSize)
            {
               case 1: sb.Append(" style=\"font-size: 18px\""); break;
               case 2: sb.Append(" style=\"font-size: 32px\""); break;
               case 3: sb.Append(" style=\"font-size: 48px\""); break;
            }

            sb.Append(">");
         }
         else
         {
            // For the table style, t1 goes in a white cell that does not wrap, t2 goes in the
            // title cell, and the outer table is fixed at 800 px wide.
            sb.Append("<table style=\"margin-top: 8px; margin-bottom: 8px\" cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" width=\"800\"><tr><td class=\"title\" style=\"padding: 6px\"><table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" border=\"0\"><tr><td style=\"padding: 4px 8px 4px 8px; font-weight: bold; background-color: white\"><nobr>");
            sb.Append(t1);
            sb.Append("</nobr></td><td class=\"title\" style=\"padding: 4px 12px 4px 12px; font-weight: bold;\" width=\"100%\">");
            sb.Append(t2);
            sb.Append("</td></tr></table></td></tr><tr><td style=\"border-right: #848a94 1px solid; border-bottom: #848a94 1px solid; border-left: #848a94 1px solid; padding: 16px; background-color: white;");

            switch (textSize)
            {
               case 1: sb.Append(" font-size: 18px;"); break;
               case 2: sb.Append(" font-size: 32px;"); break;
               case 3: sb.Append(" font-size: 48px;"); break;
            }

            sb.Append("\">");
         }

         return sb.ToString();
      }

      public static string Content2(int style, string root)
      {
         // Style 0 closes content2, adds a cleaner div holding a 1x1 image, and closes the content
         // div; other styles close the table.
         return style == 0 ? "</div><div class=\"cleaner\"><img src=\"" + root + "Images/1x1.gif\" width=\"1\" height=\"1\"></div></div>" : "</td></tr></table>";
      }

      public static void OpenCourse(int course, int lesson, User user, DbConnection conn)
      {
         // Writes only when the ng_elkurzopen form exists and both course and lesson are non-zero.
         if (Data.FormId("ng_elkurzopen", conn) != 0 && course != 0 && lesson != 0)
         {
            // Skips writing when this user already has an opening of this course dated within the
            // last 24 hours. For example, an opening at 10:00 yesterday blocks a new one at 09:00
            // today, but not one at 11:00 today. The lesson is not part of the check.
            if (new DbRow("SELECT id FROM ng_elkurzopen WHERE ng_datumotevreni >= " + ParserSql.ToDateTime(DateTime.Now.AddDays(-1), conn.DateFormat(), conn.Driver) + " AND ng_uzivatel = " + user.ID + " AND pid = " + course, conn).Read())
            {
               return;
            }

            DbCommand cmd = new DbCommand(conn);
            // A DataSaver id of 0 asks for a new row; SaveCategory relies on the same convention
            // when it takes the new id from Execute.
            DataSaver ds = new DataSaver("ng_elkurzopen", 0, cmd);

            ds.Add("pform", 0);
            ds.Add("pid", course);
            ds.Add("ng_datumotevreni", DateTime.Now);
            ds.Add("ng_uzivatel", user.ID);
            ds.Add("ng_lekce", lesson);
            // The ASP.NET session id is stored with the record; it is read through conn.Page, so
            // this needs a connection bound to a page with session state.
            ds.Add("ng_session", conn.Page.Session.SessionID);
            
            ds.Execute();
            cmd.Dispose();
         }
      }

      public static void StartTest(int course, int test, User user, DbConnection conn)
      {
         // Starts a test run by inserting its start time. FinishTest later finds this row by user,
         // test and session id, so StartTest must run earlier in the same session or FinishTest
         // returns an empty string.
         if (Data.FormId("ng_eltestvysl", conn) != 0 && course != 0 && test != 0)
         {
            DbCommand cmd = new DbCommand(conn);
            DataSaver ds = new DataSaver("ng_eltestvysl", 0, cmd);

            ds.Add("pform", 0);
            ds.Add("pid", 0);
            ds.Add("ng_datumspusteni", DateTime.Now);
            ds.Add("ng_uzivatel", user.ID);
            ds.Add("ng_test", test);
            ds.Add("ng_kurz", course);
            ds.Add("ng_session", conn.Page.Session.SessionID);

            ds.Execute();
            cmd.Dispose();
         }
      }

      /// <summary>
      /// Ukonceni testu.
      /// </summary>
      public static string FinishTest(DbRow test, string s1, string s2, string s3, User user, DbConnection conn)
      {
         // s1 holds semicolon-separated ids of the questions counted as correct, whose points are
         // summed. An empty s1 means a score of zero, and an empty s2 with a non-empty s1 means
         // full marks. s3 is stored unchanged in ng_test0.
         if (Data.FormId("ng_eltestvysl", conn) != 0)
         {
            // The run is taken newest first, so if this session started the same test several
            // times, the latest run is the one evaluated.
            DbRow testResult = new DbRow("SELECT id, ng_datumspusteni FROM ng_eltestvysl WHERE ng_uzivatel = " + user.ID + " AND ng_test = " + test["id"] + " AND ng_session = " + ParserSql.ToString(conn.Page.Session.SessionID) + " ORDER BY id DESC", conn);

            if (testResult.Read())
            {
               int maxPoints = Parser.ToInt32(test["ng_celkovypocetbodu"]);

               int successPoints = Parser.ToInt32(test["ng_minpocetbodu"]);

               string resultMessage = null;
               string successMessage = test["ng_zpravaprouspesne"].ToString().Trim();
               string failMessage = test["ng_zpravaproneuspesne"].ToString().Trim();

               // Index 0 of both arrays holds the success variant and index 1 the failure variant;
               // the success flag selects between them at the end.
               string[] scripts = new string[] { test["ng_javascript"].ToString(), test["ng_javascript0"].ToString() };
               int[] relatedCourses = new int[] { Parser.ToInt32(test["ng_navazujicikurz"]), Parser.ToInt32(test["ng_navazujicikurz0"]) };

               bool success = false;

               // After StringAnalyzer.Eval expands the message, CRLF becomes <br> and each double
               // space becomes two non-breaking spaces, so the message keeps its line layout in
               // HTML.
               StringAnalyzer.Eval(ref successMessage, null, null, null, null, null, false, false, user, conn);
               if (successMessage.Length != 0)
               {
                  successMessage = successMessage.Replace("\r\n", "<br>").Replace("  ", "&nbsp;&nbsp;");
               }

               StringAnalyzer.Eval(ref failMessage, null, null, null, null, null, false, false, user, conn);
               if (failMessage.Length != 0)
               {
                  failMessage = failMessage.Replace("\r\n", "<br>").Replace("  ", "&nbsp;&nbsp;");
               }

               StringAnalyzer.Eval(ref scripts[0], null, null, null, null, null, false, true, user, conn);
               StringAnalyzer.Eval(ref scripts[1], null, null, null, null, null, false, true, user, conn);

               // The cast assumes ng_datumspusteni holds a DateTime, which StartTest writes from
               // DateTime.Now.
               DateTime dStart = (DateTime)testResult["ng_datumspusteni"];
               DateTime dEnd = DateTime.Now;

               TimeSpan ts = dEnd - dStart;

               DbCommand testCmd = new DbCommand(conn);
               DataSaver testDS = new DataSaver("ng_eltestvysl", (int)testResult[0], testCmd);

               testDS.Add("ng_datumvyhodnoceni", dEnd);
               // The duration is cut to whole minutes before Parser.Int2Time formats it. For
               // example, 12 minutes 59 seconds is stored as 12 minutes.
               testDS.Add("ng_dobakonanitestu", Parser.Int2Time((int)ts.TotalMinutes));
               testDS.Add("ng_pocetotazek", test["ng_pocetotazek"]);
               testDS.Add("ng_maxpocetbodu", maxPoints);
               testDS.Add("ng_test0", s3);

               // With no correct answers the run scores 0 points and 0 percent and fails, whatever
               // minimum ng_minpocetbodu sets.
               if (s1.Length == 0)
               {
                  resultMessage = "V tomto testu jste neprospěl(a). Ani na jednu otázku jste neodpověděl(a) správně.";

                  if (failMessage.Length != 0)
                  {
                     resultMessage += "<br><br>" + failMessage;
                  }

                  testDS.Add("ng_dosazenypocetbodu", 0);
                  testDS.Add("ng_vysledek", 0);
                  testDS.Add("ng_hodnoceni", "Neprospěl");
               }
               else if (s2.Length == 0)
               {
                  // An empty s2 gives full marks: maxPoints and 100 percent, and the run passes.
                  resultMessage = "Blahopřejeme, tento test jste složil(a) úspěšně! Dosáhl(a) jste maximálního počtu " + maxPoints + " bodů.";

                  if (successMessage.Length != 0)
                  {
                     resultMessage += "<br><br>" + successMessage;
                  }

                  testDS.Add("ng_dosazenypocetbodu", maxPoints);
                  testDS.Add("ng_vysledek", 100);
                  testDS.Add("ng_hodnoceni", "Prospěl");

                  success = true;
               }
               else
               {
                  StringBuilder questionIds = new StringBuilder();

                  // Turns s1 into an SQL IN list, with each piece run through Parser.ToInt32. For
                  // example, "12;15;20" becomes "12,15,20". A trailing semicolon adds one more
                  // piece, which is parsed the same way.
                  foreach (string questionId in s1.Split(';'))
                  {
                     if (questionIds.Length != 0)
                     {
                        questionIds.Append(",");
                     }

                     questionIds.Append(Parser.ToInt32(questionId));
                  }

                  // Points are summed from the questions' own ng_pocetbodu, not from anything sent
                  // with the answers.
                  int achievedPoints = Data.ExecuteScalar2("SELECT SUM(ng_pocetbodu) FROM ng_elotazka WHERE id IN (" + questionIds.ToString() + ")", conn);

                  testDS.Add("ng_dosazenypocetbodu", achievedPoints);

                  // The percentage is written only when maxPoints is positive, which avoids
                  // dividing by zero. For example, 7 of 10 points gives 70; 2 of 3 gives 66.67
                  // before System.MathExt.Round.
                  if (maxPoints > 0)
                  {
                     testDS.Add("ng_vysledek", System.MathExt.Round((achievedPoints * 100.0) / maxPoints));
                  }

                  // A minimum of 0 means a partial score never passes in this branch; only the
                  // empty-s2 case above can pass such a test.
                  if (successPoints == 0)
                  {
                     resultMessage = "V tomto testu jste neprospěl(a). Z celkového počtu " + maxPoints + " bodů jste dosáhl(a) " + (achievedPoints == 1 ? "1 bodu." : achievedPoints + " bodů.");

                     if (failMessage.Length != 0)
                     {
                        resultMessage += "<br><br>" + failMessage;
                     }

                     testDS.Add("ng_hodnoceni", "Neprospěl");
                  }
                  else if (achievedPoints >= successPoints)
                  {
                     // Reaching the minimum exactly passes: with a minimum of 6, 6 points passes
                     // and 5 points falls to the failure branch below.
                     resultMessage = "Blahopřejeme, tento test jste složil(a) úspěšně! Z celkového počtu " + maxPoints + " bodů jste dosáhl(a) " + (achievedPoints == 1 ? "1 bodu." : achievedPoints + " bodů.");

                     if (successMessage.Length != 0)
                     {
                        resultMessage += "<br><br>" + successMessage;
                     }

                     testDS.Add("ng_hodnoceni", "Prospěl");

                     success = true;
                  }
                  else
                  {
                     // The minimum is worded by Czech number agreement: 1 uses the singular form,
                     // 2 to 4 use "body", and anything else uses "bodů". For example, 3 gives
                     // "jsou 3 body" and 5 gives "je 5 bodů".
                     resultMessage = "V tomto testu jste neprospěl(a). Z celkového počtu " + maxPoints + " bodů jste dosáhl(a) " + (achievedPoints == 1 ? "1 bodu." : achievedPoints + " bodů.") + " Minimální hranice pro úspěšné složení testu " + (successPoints == 1 ? "je 1 bod." : (successPoints == 2 || successPoints == 3 || successPoints == 4 ? "jsou " + successPoints + " body." : "je " + successPoints + " bodů."));

                     if (failMessage.Length != 0)
                     {
                        resultMessage += "<br><br>" + failMessage;
                     }

                     testDS.Add("ng_hodnoceni", "Neprospěl");
                  }
               }

               // The result row is updated before the response is built, so the evaluation is
               // stored even if building the page output fails afterwards.
               testDS.Execute();
               testCmd.Dispose();

               // Every branch above sets resultMessage, so whenever a run row was found, the
               // caller gets the non-empty response.
               if (resultMessage != null)
               {
                  StringBuilder sb = new StringBuilder();

                  // The response starts with "OK" and a CRLF, then the message in a red span. The
                  // script that follows shows the same message through alert2, using Client.Text
                  // for the JavaScript string, and adds 'info' on success.
                  sb.Append("OK\r\n<span style=\"color:#FF8080\">");
                  sb.Append(resultMessage);
                  sb.Append("</span>");

                  Client.JavaScript1(sb);

                  sb.Append("attachEvent2(window, 'load', function() { alert2('");
                  sb.Append(Client.Text(resultMessage));
                  sb.Append("'");
                  if (success) sb.Append(", 'info'");
                  sb.Append(");");
                  // After the alert call, the outcome's evaluated script runs, and a non-zero
                  // related course for that outcome then redirects to its Default.aspx with the
                  // current QS.AppGroup and QS.ViewPage.
                  if (scripts[success ? 0 : 1].Length != 0)
                  {
                     sb.Append(" ");
                     sb.Append(scripts[success ? 0 : 1]);
                  }
                  if (relatedCourses[success ? 0 : 1] != 0)
                  {
                     sb.Append(" location = 'Default.aspx?appgroup=");
                     sb.Append(QS.AppGroup);
                     sb.Append("&viewpage=");
                     sb.Append(QS.ViewPage);
                     sb.Append("&course=");
                     sb.Append(relatedCourses[success ? 0 : 1]);
                     sb.Append("';");

                  }
                  sb.Append(" });");

                  Client.JavaScript2(sb);

                  return sb.ToString();
               }
            }
         }

         // Returned when the ng_eltestvysl form is missing or no run row matches this user, test
         // and session.
         return "";
      }

      public static string OpenCourse(ArrayList args, User user, DbConnection conn)
      {
         // args[1] is the course id; when no such course exists, the method returns an empty
         // string.
         DbRow row = new DbRow("SELECT ng_kurz FROM ng_elkurz WHERE id = " + Parser.ToInt32(args[1]), conn);

         if (row.Read())
         {
            StringBuilder sb = new StringBuilder();

            sb.Append("<a class=\"lf\" href=\"javascript:\" onclick=\"cancelBubble2(event); return jsWait('Elearning/Default.aspx?course=" + args[1] + "&appgroup=" + QS.AppGroup + "&viewpage=" + QS.ViewPage + "');\" title=\"");
            sb.Append(user.Join("", user.Dictionary[698], "..."));
            sb.Append("\">");

            // s holds only the opening <a> tag, because each of the two table cells needs its own
            // anchor around its content.
            String s = sb.ToString();

            sb = new StringBuilder();

            sb.Append("<table cellPadding=\"0\" cellSpacing=\"0\" border=\"0\"><tr><td vAlign=\"top\" style=\"padding-right:4px\">");
            sb.Append(s);
            sb.Append("<img src=\"Images/Glass.gif\" width=\"13\" height=\"12\" onmouseover=\"glov(this);\" onmouseout=\"glou(this);\" border=\"0\">");
            sb.Append("</a></td><td vAlign=\"top\">");
            sb.Append(s);
            // The link text joins Dictionary[698] with the course name in double quotes, and the
            // title joins the same entry with an ellipsis.
            sb.Append(user.Join(" ", user.Dictionary[698], user.InDoubleQuotes(row["ng_kurz"], true)));
            sb.Append("</a></td></tr></table>");

            return sb.ToString();
         }

         return "";
      }

      public static string Certificate(ArrayList args, User user)
      {
         // args is ignored; the text depends only on the user's dictionary.
         return user.Dictionary[136];
      }

      public static void DeleteReferences(DbCommand cmd, DbConnection conn)
      {
         // Removes the platform objects for every course and category: courses first, then
         // categories. The caller's cmd is used and left undisposed.
         DbRow settings = Settings(conn);
         System.XmlConfig config = settings == null ? GetConfig() : null;

         /* Kurzy.
          */
         {
            // DeleteCourse registers each row in conn, so it reads that course's
            // ng_nahlizecistranka from conn.
            DataTable table = Data.Get("SELECT * FROM ng_elkurz", conn);
            foreach (DataRow row in table.Rows)
            {
               DeleteCourse(cmd, conn, row);
            }

            // Vazba v prazdne tabulce!
            cmd.CommandText = "UPDATE ng_elkurz SET ng_nahlizecistranka = 0";
            // Once every view page is deleted, the link column is zeroed in one statement so no
            // course points at a removed view page.
            cmd.ExecuteNonQuery();

            table.Dispose();
         }

         /* Kategorie.
          */
         {
            DataTable table = Data.Get("SELECT * FROM ng_elkategorie", conn);
            foreach (DataRow row in table.Rows)
            {
               // settings and config decide whether a category's app group is removed together
               // with its last app.
               DeleteCategory(settings, config, cmd, conn, row);
            }

            // Vazba v prazdne tabulce!
            cmd.CommandText = "UPDATE ng_elkategorie SET ng_aplikacniskupina = 0, ng_aplikace = 0";
            // Zeroing both columns afterwards leaves every category unlinked, ready for
            // CreateReferences to create fresh apps and groups.
            cmd.ExecuteNonQuery();

            table.Dispose();
         }

         if (config != null)
         {
            config.Dispose();
            config = null;
         }
      }

      public static void CreateReferences(DbConnection conn)
      {
         // Rebuilds the links in the reverse order of DeleteReferences. Categories come first
         // because SaveCourse reads the category's ng_aplikace, which SaveCategory writes.
         DbRow settings = Settings(conn);
         System.XmlConfig config = settings == null ? GetConfig() : null;

         DbCommand cmd = new DbCommand(conn);

         /* Kategorie.
          */
         {
            DataTable table = Data.Get("SELECT * FROM ng_elkategorie", conn);
            foreach (DataRow row in table.Rows)
            {
               SaveCategory(settings, config, cmd, conn, row);
            }
            // Sort orders are synchronised once after all categories are saved, not per row.
            CategorySortOrder(settings, config, conn);

            table.Dispose();
         }

         /* Kurzy.
          */
         {
            DataTable table = Data.Get("SELECT * FROM ng_elkurz", conn);
            foreach (DataRow row in table.Rows)
            {
               SaveCourse(settings, config, cmd, conn, row);
            }
            // Runs after every course has its view page, so the join in CourseSortOrder finds them
            // all.
            CourseSortOrder(conn);

            // cmd and the XML config are disposed here, after both loops have used them.
            cmd.Dispose();

            if (config != null)
            {
               config.Dispose();
               config = null;
            }

            table.Dispose();
         }
      }

      public static void CategorySortOrder(DbRow settings, System.XmlConfig config, DbConnection conn)
      {
         // A configured app group (non-zero) means all categories share one group, and then each
         // category's app is sorted instead of its group.
         int appgroup = Parser.ToInt32(settings != null ? settings["ng_aplikacniskupina"] : config["appgroup"]);

         ArrayList appgroups = new ArrayList();
         
         bool resetAppImageCache = false;
         bool resetAppGroupImageCache = false;
         bool fail = false;

         // When appgroup is 0, each row pairs a category with its app group and that group's
         // sortid; otherwise, each row pairs it with its app and that app's sortid.
         DataTable table = Data.Get(
            appgroup == 0
               ? "SELECT ng_elkategorie.ng_poradi, ng_elkategorie.ng_aplikacniskupina, sappgroups.sortid FROM ng_elkategorie INNER JOIN sappgroups ON sappgroups.id = ng_elkategorie.ng_aplikacniskupina"
               : "SELECT ng_elkategorie.ng_poradi, ng_elkategorie.ng_aplikace, sapps.sortid FROM ng_elkategorie INNER JOIN sapps ON sapps.id = ng_elkategorie.ng_aplikace",
            conn);

         foreach (DataRow row in table.Rows)
         {
            if (appgroup == 0)
            {
               // When several categories share one app group, only the first one sets the group's
               // sortid. Each later one is skipped and sets resetAppImageCache, which triggers the
               // second pass over apps below.
               if (appgroups.Contains((int)row[1]))
               {
                  resetAppImageCache = true;
                  continue;
               }

               appgroups.Add((int)row[1]);
            }

            // The target sortid is ng_poradi + 2000, and it is written only when different, so a
            // repeated run changes nothing. For example, ng_poradi 3 gives sortid 2003.
            if (Parser.ToInt32(row[0]) != Parser.ToInt32(row[2]) + 2000)
            {
               DbCommand cmd = new DbCommand(conn);
               DataSaver ds = new DataSaver(appgroup == 0 ? "sappgroups" : "sapps", (int)row[1], cmd);

               ds.Add("sortid", Parser.ToInt32(row[0]) + 2000);

               ds.Execute();
               cmd.Dispose();

               if (appgroup == 0)
               {
                  resetAppGroupImageCache = true;
               }
               else
               {
                  // fail is set whenever an sapps row changed and only triggers AppInfo.ClearCache
                  // at the end.
                  fail = true;
               }
            }
         }

         if (resetAppImageCache)
         {
            // In the second pass, apps get sortid equal to ng_poradi without the 2000 offset. It
            // covers every category, not only those whose group was shared.
            table = Data.Get("SELECT ng_elkategorie.ng_poradi, ng_elkategorie.ng_aplikace, sapps.sortid FROM ng_elkategorie INNER JOIN sapps ON sapps.id = ng_elkategorie.ng_aplikace", conn);
            foreach (DataRow row in table.Rows)
            {
               if (Parser.ToInt32(row[0]) != Parser.ToInt32(row[2]))
               {
                  DbCommand cmd = new DbCommand(conn);
                  DataSaver ds = new DataSaver("sapps", (int)row[1], cmd);

                  ds.Add("sortid", Parser.ToInt32(row[0]));

                  ds.Execute();
                  cmd.Dispose();

                  fail = true;
               }
            }
         }

         table.Dispose();

         // Each cache is cleared once at the end, and only when one of its rows changed.
         if (resetAppGroupImageCache)
         {
            AppGroupInfo.ClearCache(false, conn);
         }

         if (fail)
         {
            AppInfo.ClearCache(false, conn);
         }
      }

      public static void SaveCategory(DbRow settings, System.XmlConfig config, DbCommand cmd, DbConnection conn, DataRow row)
      {
         // With a row, its values are registered into conn and read from there. With null, conn's
         // current record is used, for example during a form save, and the resolved ids are
         // written back into it.
         if (row != null)
         {
            conn.Register(row);
         }

         string category = conn["ng_kategorie"].ToString();
         string category2 = category;

         // The name is split at the first hyphen and both parts are trimmed. For example, "Math -
         // Algebra" gives the group name "Math" and the app name "Algebra"; without a hyphen both
         // keep the full name.
         int index = category.IndexOf('-');

         if (index != -1)
         {
            category2 = category.Substring(index + 1).Trim();
            category = category.Substring(0, index).Trim();
         }

         // An existing app group with the same name takes precedence over the id stored in
         // ng_aplikacniskupina.
         int appgroupid2 = Data.ExecuteScalar2("SELECT id FROM sappgroups WHERE name = " + ParserSql.ToString(category, conn.Driver), conn);

         int appgroupid = Parser.ToInt32(conn["ng_aplikacniskupina"]);
         int appid = Parser.ToInt32(conn["ng_aplikace"]);
         int usergroup = Parser.ToInt32(settings != null ? settings["ng_pravanavsechnykurzy"] : config["usergroup"]);

         int appgroup; // Urcena aplikacni skupina.

         if (appgroupid2 != 0)
         {
            appgroupid = appgroupid2;
         }

         /* Mozny uzivatelsky zasah (app. skupina).
          */
         if ((appgroup = Parser.ToInt32(settings != null ? settings["ng_aplikacniskupina"] : config["appgroup"])) != 0)
         {
            // A configured app group takes over, and no app group is written or renamed here.
            appgroupid = appgroup;
         }
         else
         {
            // Updates the group, or inserts it when appgroupid is 0, with company 1 and the name
            // before the hyphen.
            DataSaver ds = new DataSaver("sappgroups", appgroupid, cmd);
            
            ds.Add("company", 1);
            ds.Add("name", category);

            int id = ds.Execute();

            // Only a newly inserted group gets a rights row for the usergroup that has rights to
            // all courses; existing groups keep their rights.
            if (appgroupid == 0)
            {
               appgroupid = id;

               if (usergroup != 0)
               {
                  cmd.CommandText = "INSERT INTO sappgroups_rights (appgroupid, groupid, userid) VALUES (" + appgroupid + ", " + usergroup + ", NULL)";
                  cmd.ExecuteNonQuery();
               }
            }

            AppGroupInfo.ClearCache(false, conn);
         }

         // Zapsani kategorie do tabulky sapps.
         {
            // The app is created or renamed under the resolved group with type 0, and a new app
            // gets the same rights row for the usergroup.
            DataSaver ds = new DataSaver("sapps", appid, cmd);

            ds.Add("appgroup", appgroupid);
            ds.Add("type", 0);
            ds.Add("name", category2);

            int id = ds.Execute();

            if (appid == 0)
            {
               appid = id;

               if (usergroup != 0)
               {
                  cmd.CommandText = "INSERT INTO sapps_rights (appid, groupid, userid) VALUES (" + appid + ", " + usergroup + ", NULL)";
                  cmd.ExecuteNonQuery();
               }
            }
         }

         // The app cache is cleared on every call because the app row is always written.
         AppInfo.ClearCache(false, conn);

         if (row == null)
         {
            conn["ng_aplikacniskupina"] = appgroupid;
            conn["ng_aplikace"] = appid;
         }
         else
         {
            // The cast assumes the row's id column is an int; the new links are written back to
            // ng_elkategorie.
            DataSaver ds = new DataSaver("ng_elkategorie", (int)row["id"], cmd);

            ds.Add("ng_aplikacniskupina", appgroupid);
            ds.Add("ng_aplikace", appid);

            ds.Execute();
         }
      }

      public static void DeleteCategory(DbRow settings, System.XmlConfig config, DbCommand cmd, DbConnection conn, DataRow row)
      {
         if (row != null)
         {
            conn.Register(row);
         }

         int appgroupid = Parser.ToInt32(conn["ng_aplikacniskupina"]);
         // The group's app count is read before its app is deleted. A count of 1 means this
         // category's app was the group's last one.
         int count = Data.ExecuteScalar2("SELECT COUNT(*) FROM sapps WHERE appgroup = " + appgroupid, conn);
         int appid = Parser.ToInt32(conn["ng_aplikace"]);

         int appgroup = Parser.ToInt32(settings != null ? settings["ng_aplikacniskupina"] : config["appgroup"]);

         // Rights rows are deleted before the app row they refer to.
         cmd.CommandText = "DELETE FROM sapps_rights WHERE appid = " + appid;
         cmd.ExecuteNonQuery();

         cmd.CommandText = "DELETE FROM sapps WHERE id = " + appid;
         cmd.ExecuteNonQuery();

         AppInfo.ClearCache(false, conn);
         
         // The app group is removed only when no group is configured, since a configured group is
         // shared by all categories.
         if (appgroup == 0 && count == 1)
         {
            cmd.CommandText = "DELETE FROM sappgroups_rights WHERE appgroupid = " + appgroupid;
            cmd.ExecuteNonQuery();

            cmd.CommandText = "DELETE FROM sappgroups WHERE id = " + appgroupid;
            cmd.ExecuteNonQuery();

            AppGroupInfo.ClearCache(false, conn);
         }
      }

      public static void CourseSortOrder(DbConnection conn)
      {   
         bool resetWebPageImageCache = false;

         // The inner join leaves out courses without a view page. Each view page's sortid is set
         // to the course's ng_poradi with no offset, and only when different.
         DataTable table = Data.Get("SELECT ng_elkurz.ng_poradi, ng_elkurz.ng_nahlizecistranka, sviewpages.sortid FROM ng_elkurz INNER JOIN sviewpages ON sviewpages.id = ng_elkurz.ng_nahlizecistranka", conn);
         foreach (DataRow row in table.Rows)
         {
            if (Parser.ToInt32(row[0]) != Parser.ToInt32(row[2]))
            {
               DbCommand cmd = new DbCommand(conn);
               DataSaver ds = new DataSaver("sviewpages", (int)row[1], cmd);

               ds.Add("sortid", Parser.ToInt32(row[0]));

               ds.Execute();
               cmd.Dispose();

               resetWebPageImageCache = true;
            }
         }

         table.Dispose();

         if (resetWebPageImageCache)
         {
            ViewPageInfo.ClearCache(false, conn);
         }
      }

      public static string SaveCourse(DbRow settings, System.XmlConfig config, DbCommand cmd, DbConnection conn, DataRow row)
      {
         if (row != null)
         {
            conn.Register(row);
         }

         // datumOd is null when the record has no ng_aktivni field. An empty ng_verejny forces
         // datumOd to "", which hides the course.
         string datumOd = conn.Contains("ng_aktivni") ? conn["ng_aktivni"].ToString() : null;

         if (conn.Contains("ng_verejny") && conn["ng_verejny"].ToString().Length == 0)
         {
            datumOd = "";
         }

         int result; // Slouzi k ulozeni ID ziskaneho napr. pri operaci INSERT a naslednemu vytvoreni vazby.

         int viewpageid = Parser.ToInt32(conn["ng_nahlizecistranka"]); // ID nahlizeci stranky kurzu.
         // The direct cast requires ng_kategorie to hold an int.
         int category = (int)conn["ng_kategorie"]; // Kategorie, do ktere kurz patri.
         int usergroup = Parser.ToInt32(settings != null ? settings["ng_pravanavsechnykurzy"] : config["usergroup"]);

         // A missing ng_aktivni field (null) or a non-empty value keeps a view page; an empty
         // value removes it. For example, an empty ng_aktivni deletes the page, and a record
         // without that field keeps it.
         if (datumOd == null || datumOd.Length != 0)
         {
            DataSaver ds = new DataSaver("sviewpages", viewpageid, cmd);

            // The view page is placed under the category's app, which SaveCategory wrote to
            // ng_elkategorie.ng_aplikace.
            ds.Add("app", Data.ExecuteScalar2("SELECT ng_aplikace FROM ng_elkategorie WHERE id = " + category, conn));
            ds.Add("category", 0);
            ds.Add("name", conn["ng_kurz"]);
            ds.Add("type", 1);

            result = ds.Execute();

            if (viewpageid == 0)
            {
               viewpageid = result;

               if (usergroup != 0)
               {
                  // Only a newly inserted view page gets a rights row for the usergroup.
                  cmd.CommandText = "INSERT INTO sviewpages_rights (viewpageid, groupid, userid) VALUES (" + viewpageid + ", " + usergroup + ", NULL)";
                  cmd.ExecuteNonQuery();
               }
            }

            // With no row, the id goes back into conn for the caller's save, and gotourl is left
            // for SaveCourse2, which reads the course id from conn["id"].
            if (row == null)
            {
               conn["ng_nahlizecistranka"] = viewpageid;
            }
            else
            {
               // Ulozeni nahlizeci stranky k danemu kurzu.
               ds = new DataSaver("ng_elkurz", (int)row["id"], cmd);

               ds.Add("ng_nahlizecistranka", viewpageid);
               ds.Execute();

               // Vazba existuje, hodnotu uchuji v tabulce sviewpages.
               ds = new DataSaver("sviewpages", viewpageid, cmd);

               // gotourl carries the course id, so the view page opens Elearning/Default.aspx for
               // this course.
               ds.Add("gotourl", "Elearning/Default.aspx?course=" + row["id"]);
               ds.Execute();
            }

            ViewPageInfo.ClearCache(false, conn);
         }
         else
         {
            // Smazat vazbu, protoze v danem obdobi se tento kurz nebude zobrazovat.
            DeleteCourse(cmd, conn, null);

            // DeleteCourse was passed null, so it used the record already registered in conn.
            // Zeroing the field keeps the record from pointing at the deleted view page.
            conn["ng_nahlizecistranka"] = 0;
         }

         return ""; // Ok.
      }

      public static string SaveCourse2(DbCommand cmd, DbConnection conn)
      {
         // Ulozeni nahlizeci stranky k danemu kurzu.
         int viewpageid = Parser.ToInt32(conn["ng_nahlizecistranka"]);

         // Does nothing when the course has no view page; otherwise only gotourl is updated from
         // conn["id"].
         if (viewpageid != 0)
         {
            DataSaver ds = new DataSaver("sviewpages", viewpageid, cmd);

            ds.Add("gotourl", "Elearning/Default.aspx?course=" + conn["id"]);
            ds.Execute();

            ViewPageInfo.ClearCache(false, conn);
         }

         return ""; // Ok.
      }

      /// <summary>
      /// Odstranuje nahlizeci stranku kurzu vcetne jejich prav.
      /// </summary>
      public static string DeleteCourse(DbCommand cmd, DbConnection conn, DataRow row)
      {
         if (row != null)
         {
            conn.Register(row);
         }

         // With a null row this reads whatever record is currently registered in conn, as
         // SaveCourse relies on.
         int viewpageid = Parser.ToInt32(conn["ng_nahlizecistranka"]);

         if (viewpageid != 0)
         {
            // Rights rows go first, then the view page; the cache is cleared only when something
            // was deleted.
            cmd.CommandText = "DELETE FROM sviewpages_rights WHERE viewpageid = " + viewpageid;
            cmd.ExecuteNonQuery();

            cmd.CommandText = "DELETE FROM sviewpages WHERE id = " + viewpageid;
            cmd.ExecuteNonQuery();

            ViewPageInfo.ClearCache(false, conn);
         }

         return ""; // Ok.
      }

      public static string Eval(string value, int pageid, DataTable attachments, string root, ArrayList exportDirs, DbConnection conn)
      {
         // Expands every [[...]] token that is outside double-quoted text. Nested tokens are
         // matched and evaluated recursively from the inside out. Text after the first '|' becomes
         // arguments, and the prefix before ':' picks the output, with a link as the fallback.
         // Each token is replaced in value, and scanning continues after the inserted text.
         DravaTor.Web.Arguments args = new DravaTor.Web.Arguments();

         int index0 = 0;
         int index1;
         int level;
         // wide marks the end of the last inserted text; quotes at or before it are not counted in
         // the quote test. It starts at -1, so the first token counts every quote before it.
         int wide = -1;

         while (index0 < value.Length && (index0 = value.IndexOf("[[", index0)) != -1)
         {
            level = 0;

            // The empty-bodied loop counts double quotes back from "[[" to wide. An odd count
            // means the token sits inside a quoted attribute value and is left as is. For example,
            // in title="[[x]]" one quote comes before it.
            for (index1 = index0; index1 > 0 && (index1 = value.LastIndexOf('"', index1 - 1)) > wide; level++) ;

            // The scan moves past "[[" whether or not the token is processed, so a skipped or
            // unclosed token cannot stop the loop.
            index0 += 2;

            if (level % 2 == 1)
            {
               continue;
            }

            level = 1;

            bool insideText = false;

            // Finds the matching "]]". Each "[[" raises the level, each "]]" lowers it, and
            // brackets inside double quotes are ignored. The loop stops with index1 on the first
            // ']' of the closing pair.
            for (index1 = index0; index1 < value.Length; index1++)
            {
               if (value[index1] == '"')
               {
                  insideText = !insideText;
               }
               else if (!insideText)
               {
                  if (value[index1] == '[' && index1 < value.Length - 1 && value[index1 + 1] == '[')
                  {
                     level++;
                     index1++;
                  }
                  else if (value[index1] == ']' && index1 < value.Length - 1 && value[index1 + 1] == ']')
                  {
                     level--;

                     if (level == 0)
                     {
                        break;
                     }

                     index1++;
                  }
               }
            }

            // An unclosed token leaves level above 0 and stays in the text unchanged.
            if (level == 0)
            {
               args.Clear();

               int index2 = index1;
               // The inner text is evaluated first. For example, "[[1:[[Image:a.png]]]]" turns
               // into an <img> tag before the font prefix is applied.
               string text = Eval(value.Substring(index0, index2 - index0), pageid, attachments, root, exportDirs, conn);

               // The first '|' of the expanded text, including any '|' produced by inner tokens,
               // separates the arguments from the command.
               index1 = text.IndexOf('|');

               if (index1 != -1)
               {
                  args = new DravaTor.Web.Arguments(text.Substring(index1 + 1));
                  text = text.Substring(0, index1);
               }

               // Font prefixes take an optional colour letter, where č/r, z/g and m/b are aliases
               // for red, green and blue, followed by an optional size digit 1 to 3. For example,
               // "r2:Hi" becomes a red font of size 6.
               if (text.StartsWith("1:"))
               {
                  text = Font(text.Substring(2), 1, null);
               }
               else if (text.StartsWith("2:"))
               {
                  text = Font(text.Substring(2), 2, null);
               }
               else if (text.StartsWith("3:"))
               {
                  text = Font(text.Substring(2), 3, null);
               }
               else if (text.StartsWith("č:") || text.StartsWith("r:"))
               {
                  text = Font(text.Substring(2), 0, "r");
               }
               else if (text.StartsWith("z:") || text.StartsWith("g:"))
               {
                  text = Font(text.Substring(2), 0, "g");
               }
               else if (text.StartsWith("m:") || text.StartsWith("b:"))
               {
                  text = Font(text.Substring(2), 0, "b");
               }
               else if (text.StartsWith("č1:") || text.StartsWith("r1:"))
               {
                  text = Font(text.Substring(3), 1, "r");
               }
               else if (text.StartsWith("z1:") || text.StartsWith("g1:"))
               {
                  text = Font(text.Substring(3), 1, "g");
               }
               else if (text.StartsWith("m1:") || text.StartsWith("b1:"))
               {
                  text = Font(text.Substring(3), 1, "b");
               }
               else if (text.StartsWith("č2:") || text.StartsWith("r2:"))
               {
                  text = Font(text.Substring(3), 2, "r");
               }
               else if (text.StartsWith("z2:") || text.StartsWith("g2:"))
               {
                  text = Font(text.Substring(3), 2, "g");
               }
               else if (text.StartsWith("m2:") || text.StartsWith("b2:"))
               {
                  text = Font(text.Substring(3), 2, "b");
               }
               else if (text.StartsWith("č3:") || text.StartsWith("r3:"))
               {
                  text = Font(text.Substring(3), 3, "r");
               }
               else if (text.StartsWith("z3:") || text.StartsWith("g3:"))
               {
                  text = Font(text.Substring(3), 3, "g");
               }
               else if (text.StartsWith("m3:") || text.StartsWith("b3:"))
               {
                  text = Font(text.Substring(3), 3, "b");
               }
               else if (text.StartsWith("Mapa:") || text.StartsWith("Map:"))
               {
                  try
                  {
                     // Everything after the first colon is parsed as the ng_mapa id.
                     text = text.Substring(text.IndexOf(':') + 1).Trim();

                     int id = Parser.ToInt32(text);

                     System.Text.StringBuilder sb = new System.Text.StringBuilder();

                     // Columns 1 to 4 of the base map are its north, south, west and east edges,
                     // used below to place the markers.
                     DbRow row = new DbRow("SELECT mp.ng_mapa, mp.ng_nejsevernejsibod0, mp.ng_nejjiznejsibod0, mp.ng_nejzapadnejsibod0, mp.ng_nejvychodnejsibod0 FROM ng_mapa m INNER JOIN ng_mapovypodklad mp ON m.ng_mapovypodklad = mp.id WHERE m.id = " + id, conn);

                     if (row.Read())
                     {
                        int imgid = Parser.ToInt32(row[0]);

                        if (imgid != 0)
                        {
                           string[] imageInfo = Info(imgid, root, exportDirs, conn);

                           if (imageInfo != null)
                           {
                              string size = "mapaSize_" + imgid;

                              System.Drawing.Size imageSize;

                              // The base map's pixel size is cached in Application state under
                              // mapaSize_ plus the image id and reused on later calls without
                              // reading the file.
                              if (System.Web.HttpContext.Current.Application[size] == null)
                              {
                                 imageSize = DravaTor.C.Attachment.ImageSize(imgid, Config.RootPath, conn);

                                 System.Web.HttpContext.Current.Application[size] = imageSize;
                              }
                              else
                              {
                                 imageSize = (System.Drawing.Size)System.Web.HttpContext.Current.Application[size];
                              }

                              sb.Append("<div style=\"position:relative;width:");
                              sb.Append(imageSize.Width);
                              sb.Append("px;height:");
                              sb.Append(imageSize.Height);
                              sb.Append("px;");

                              // Each argument becomes a CSS declaration on the container div. For
                              // example, name float with value left adds "float:left;".
                              foreach (DravaTor.Web.Argument arg in args)
                              {
                                 sb.Append(arg.Name);
                                 sb.Append(":");
                                 sb.Append(arg.Value);
                                 sb.Append(";");
                              }

                              sb.Append("\"><img src=\"");
                              sb.Append(imageInfo[2]);
                              sb.Append("\" border=\"0\" width=\"");
                              sb.Append(imageSize.Width);
                              sb.Append("\" height=\"");
                              sb.Append(imageSize.Height);
                              sb.Append("\" style=\"position:absolute;top:0px;left:0px\">");

                              double n = Parser.ToDouble(row[1]);
                              double s = Parser.ToDouble(row[2]);
                              double w = Parser.ToDouble(row[3]);
                              double e = Parser.ToDouble(row[4]);

                              ArrayList places = new ArrayList();

                              DbCommand cmd = new DbCommand(conn);
                              // Places are read from ng_mistonamape_view when stables marks that
                              // table with useview, and otherwise from the table itself.
                              cmd.CommandText = "SELECT m.ng_mistonamape, m.ng_url, o.ng_obrazek, m.ng_zemepisnasirka0, m.ng_zemepisnadelka0, o.ng_stred, o.ng_posunstredunaosex, o.ng_posunstredunaosey FROM ng_mistonamape" + (Parser.ToBool(Data.ExecuteScalar("SELECT useview FROM stables WHERE dbname = 'ng_mistonamape'", conn)) ? "_view" : "") + " m INNER JOIN ng_obmistanamape o ON m.ng_obrazek = o.id WHERE m.ng_mapa = " + id + " ORDER BY m.id";

                              DbDataReader dr = cmd.ExecuteReader();

                              while (dr.Read())
                              {
                                 double pX = Parser.ToDouble(dr[3]);
                                 double pY = Parser.ToDouble(dr[4]);

                                 // dr[3] is checked against south and north, and dr[4] against
                                 // west and east; places outside the map or without a marker image
                                 // are dropped.
                                 if (pX >= s && pX <= n && pY >= w && pY <= e)
                                 {
                                    int post = Parser.ToInt32(dr[2]);

                                    if (post != 0)
                                    {
                                       // top = (n - lat) * height / (n - s) and left = (lon - w) *
                                       // width / (e - w). For example, with n=50, s=48, height 400
                                       // and lat 49.5, top is 100; with w=12, e=19, width 700 and
                                       // lon 14, left is 200.
                                       places.Add(new object[] { dr[0].ToString(), dr[1].ToString(), post, (int)((n - pX) * imageSize.Height / (n - s)), (int)((pY - w) * imageSize.Width / (e - w)), dr[5], Parser.ToInt32(dr[6]), Parser.ToInt32(dr[7]) });
                                    }
                                 }
                              }

                              // The reader is closed before the loop below calls Info and runs
                              // further queries on the same connection.
                              dr.Close();
                              cmd.Dispose();

                              foreach (object[] row2 in places)
                              {
                                 int post = (int)row2[2];

                                 string[] imageInfo2;

                                 string size2 = "mistoInfo_" + post;

                                 // Marker info is cached under mistoInfo_ only outside export
                                 // mode, because Info must run on every export call to add the
                                 // file's folder to exportDirs.
                                 if (exportDirs != null || System.Web.HttpContext.Current.Application[size2] == null)
                                 {
                                    imageInfo2 = Info(post, root, exportDirs, conn);

                                    if (imageInfo2 == null)
                                    {
                                       continue;
                                    }

                                    if (exportDirs == null)
                                    {
                                       System.Web.HttpContext.Current.Application[size2] = imageInfo2;
                                    }
                                 }
                                 else
                                 {
                                    imageInfo2 = (string[])System.Web.HttpContext.Current.Application[size2];
                                 }

                                 string size3 = "mistoSize_" + post;

                                 System.Drawing.Size imageSize2;

                                 if (System.Web.HttpContext.Current.Application[size3] == null)
                                 {
                                    imageSize2 = DravaTor.C.Attachment.ImageSize(post, Config.RootPath, conn);

                                    System.Web.HttpContext.Current.Application[size3] = imageSize2;
                                 }
                                 else
                                 {
                                    imageSize2 = (System.Drawing.Size)System.Web.HttpContext.Current.Application[size3];
                                 }

                                 int price, prich;

                                 // ng_stred picks which point of the marker sits on the place, and
                                 // the shifts are added afterwards. For example, "Uprostřed" with
                                 // a 20x20 icon at left 200, top 100 and no shifts gives left 190,
                                 // top 90. Unlisted values centre square icons and put the
                                 // bottom-left corner of other icons on the point.
                                 switch (row2[5].ToString())
                                 {
                                    case "Uprostřed": price = (int)row2[4] - imageSize2.Width / 2 + (int)row2[6]; prich = (int)row2[3] - imageSize2.Height / 2 + (int)row2[7]; break;
                                    case "Vpravo nahoře": price = (int)row2[4] - imageSize2.Width + (int)row2[6]; prich = (int)row2[3] + (int)row2[7]; break;
                                    case "Vpravo dole": price = (int)row2[4] - imageSize2.Width + (int)row2[6]; prich = (int)row2[3] - imageSize2.Height + (int)row2[7]; break;
                                    case "Vlevo nahoře": price = (int)row2[4] + (int)row2[6]; prich = (int)row2[3] + (int)row2[7]; break;
                                    case "Vlevo dole": price = (int)row2[4] + (int)row2[6]; prich = (int)row2[3] - imageSize2.Height + (int)row2[7]; break;
                                    default: price = imageSize2.Width == imageSize2.Height ? (int)row2[4] - imageSize2.Width / 2 + (int)row2[6] : (int)row2[4] + (int)row2[6]; prich = imageSize2.Width == imageSize2.Height ? (int)row2[3] - imageSize2.Height / 2 + (int)row2[7] : (int)row2[3] - imageSize2.Height + (int)row2[7]; break;
                                 }

                                 // A marker with a URL is wrapped in a link that opens in a new
                                 // window.
                                 if (((string)row2[1]).Length != 0)
                                 {
                                    sb.Append("<a href=\"");
                                    sb.Append(new DravaTor.Web.Link((string)row2[1]).Href());
                                    sb.Append("\" target=\"_blank\">");
                                 }

                                 sb.Append("<img src=\"");
                                 sb.Append(imageInfo2[2]);
                                 sb.Append("\" border=\"0\" width=\"");
                                 sb.Append(imageSize2.Width);
                                 sb.Append("\" height=\"");
                                 sb.Append(imageSize2.Height);
                                 sb.Append("\" title=\"");
                                 sb.Append(System.Web.HttpUtility.HtmlEncode((string)row2[0]));
                                 sb.Append("\" style=\"position:absolute;top:");
                                 sb.Append(prich);
                                 sb.Append("px;left:");
                                 sb.Append(price);
                                 sb.Append("px\">");

                                 if (((string)row2[1]).Length != 0)
                                 {
                                    sb.Append("</a>");
                                 }
                              }

                              sb.Append("</div>");
                           }
                        }
                     }

                     text = sb.ToString();
                  }
                  catch
                  {
                     // Any exception while building the map drops the whole map, replacing the
                     // token with an empty string.
                     text = "";
                  }
               }
               else if (text.StartsWith("Kotva:") || text.StartsWith("Anchor:"))
               {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();

                  sb.Append("<a name=\"");
                  // The anchor name is the text after the first colon, inserted without encoding.
                  sb.Append(text.Substring(text.IndexOf(':') + 1));
                  sb.Append("\"></a>");

                  text = sb.ToString();
               }
               else if (text.StartsWith("Obrázek:") || text.StartsWith("Obrazek:") || text.StartsWith("Image:"))
               {
                  // The image source is the text after the colon. Arguments become attributes, and
                  // alt="", border="0" and align="left" are added only when those arguments are
                  // missing.
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();

                  sb.Append("<img src=\"");
                  sb.Append(text.Substring(text.IndexOf(':') + 1));
                  sb.Append("\"");

                  foreach (DravaTor.Web.Argument arg in args)
                  {
                     sb.Append(" ");
                     sb.Append(arg.Name);
                     sb.Append("=\"");
                     sb.Append(arg.Value);
                     sb.Append("\"");
                  }

                  if (args.Value("alt") == null)
                  {
                     sb.Append(" alt=\"\"");
                  }

                  if (args.Value("border") == null)
                  {
                     sb.Append(" border=\"0\"");
                  }

                  if (args.Value("align") == null)
                  {
                     sb.Append(" align=\"left\"");
                  }

                  sb.Append(">");

                  text = sb.ToString();
               }
               else if (text.StartsWith("Příloha:") || text.StartsWith("Priloha:"))
               {
                  // Both "Příloha:" and "Priloha:" are 8 characters long. The number comes first
                  // and the title follows the first space. For example, "Příloha: 2 Handout" gives
                  // attachment 2 with the title "Handout".
                  text = text.Substring(8).Trim();

                  int i = text.IndexOf(' ');

                  string title;

                  if (i != -1)
                  {
                     title = text.Substring(i + 1);
                     text = text.Substring(0, i);
                  }
                  else
                  {
                     title = "";
                  }

                  int attachment = Parser.ToInt32(text);

                  // The text is cleared first, so an attachment that cannot be resolved leaves
                  // nothing in the output.
                  text = "";

                  if (attachment != 0)
                  {
                     // The attachment list is loaded for pageid only once per Eval call, and later
                     // tokens in the same call reuse it.
                     if (attachments == null)
                     {
                        attachments = Data.Get("SELECT * FROM ng_elpriloha WHERE pid = " + pageid + " ORDER BY ng_poradi", conn);
                     }

                     foreach (DataRow row in attachments.Rows)
                     {
                        // The number in the token is matched against ng_poradi, the attachment's
                        // position on the page. It is then replaced by ng_priloha, the attachment
                        // id passed to Info.
                        if (row["ng_poradi"].ToString() == attachment.ToString())
                        {
                           attachment = Parser.ToInt32(row["ng_priloha"]);

                           if (attachment == 0)
                           {
                              // A matched row without an attachment or without a reachable file
                              // ends the search, leaving the text empty.
                              break;
                           }

                           string[] attachmentInfo = Info(attachment, root, exportDirs, conn);

                           if (attachmentInfo == null)
                           {
                              break;
                           }

                           string type = row["ng_typ"].ToString();

                           // ng_typ "Obrázek" renders an image and "Video" renders a player; any
                           // other type becomes a download link.
                           if (type == "Obrázek")
                           {
                              System.Text.StringBuilder sb = new System.Text.StringBuilder();

                              sb.Append("<img src=\"");
                              sb.Append(attachmentInfo[2]);
                              sb.Append("\"");

                              foreach (DravaTor.Web.Argument arg in args)
                              {
                                 sb.Append(" ");
                                 sb.Append(arg.Name);
                                 sb.Append("=\"");
                                 sb.Append(arg.Value);
                                 sb.Append("\"");
                              }

                              if (args.Value("alt") == null)
                              {
                                 sb.Append(" alt=\"");
                                 // When no alt argument is given, alt falls back to the
                                 // attachment's file name from Info.
                                 sb.Append(attachmentInfo[0]);
                                 sb.Append("\"");
                              }

                              if (args.Value("border") == null)
                              {
                                 sb.Append(" border=\"0\"");
                              }
            
                              if (row["ng_titulek"].ToString().Length != 0 && args.Value("title") == null)
                              {
                                 sb.Append(" title=\"");
                                 sb.Append(row["ng_titulek"].ToString().Replace("\"", "&quot;"));
                                 sb.Append("\"");
                              }
            
                              if (args.Value("align") == null)
                              {
                                 // ng_zarovnani values map to HTML align keywords; an unknown
                                 // value adds no align.
                                 switch (row["ng_zarovnani"].ToString())
                                 {
                                    case "Vlevo": sb.Append(" align=\"left\""); break;
                                    case "Vpravo": sb.Append(" align=\"right\""); break;
                                    case "Nahoru": sb.Append(" align=\"top\""); break;
                                    case "Na střed": sb.Append(" align=\"middle\""); break;
                                    case "Dolů": sb.Append(" align=\"bottom\""); break;
                                 }
                              }
            
                              if (row["ng_sirka"].ToString().Length != 0 && args.Value("width") == null)
                              {
                                 sb.Append(" width=\"");
                                 sb.Append(row["ng_sirka"]);
                                 sb.Append("\"");
                              }
            
                              if (row["ng_vyska"].ToString().Length != 0 && args.Value("height") == null)
                              {
                                 sb.Append(" height=\"");
                                 sb.Append(row["ng_vyska"]);
                                 sb.Append("\"");
                              }
            
                              // Margins are written from the row's ng_nahore, ng_dole, ng_vlevo
                              // and ng_vpravo values. A value that Parser.ToInt32 reads as
                              // non-zero gets "px", and any other value is written without a unit.
                              // For example, "10" gives margin-top:10px; and "0" gives
                              // margin-top:0;.
                              if (row["ng_nahore"].ToString().Length != 0 || row["ng_dole"].ToString().Length != 0 || row["ng_vlevo"].ToString().Length != 0 || row["ng_vpravo"].ToString().Length != 0)
                              {
                                 sb.Append(" style=\"");
            
                                 if (row["ng_nahore"].ToString().Length != 0)
                                 {
                                    sb.Append("margin-top:");
                                    sb.Append(row["ng_nahore"]);
            
                                    if (Parser.ToInt32(row["ng_nahore"]) != 0)
                                    {
                                       sb.Append("px");
                                    }
            
                                    sb.Append(";");
                                 }
            
                                 if (row["ng_dole"].ToString().Length != 0)
                                 {
                                    sb.Append("margin-bottom:");
                                    sb.Append(row["ng_dole"]);
            
                                    if (Parser.ToInt32(row["ng_dole"]) != 0)
                                    {
                                       sb.Append("px");
                                    }
            
                                    sb.Append(";");
                                 }
            
                                 if (row["ng_vlevo"].ToString().Length != 0)
                                 {
                                    sb.Append("margin-left:");
                                    sb.Append(row["ng_vlevo"]);
            
                                    if (Parser.ToInt32(row["ng_vlevo"]) != 0)
                                    {
                                       sb.Append("px");
                                    }
            
                                    sb.Append(";");
                                 }
            
                                 if (row["ng_vpravo"].ToString().Length != 0)
                                 {
                                    sb.Append("margin-right:");
                                    sb.Append(row["ng_vpravo"]);
            
                                    if (Parser.ToInt32(row["ng_vpravo"]) != 0)
                                    {
                                       sb.Append("px");
                                    }
            
                                    sb.Append(";");
                                 }
            
                                 sb.Append("\"");
                              }
            
                              sb.Append(">");

                              text = sb.ToString();
                           }
                           else if (type == "Video")
                           {
                              bool align = false;
                              System.Text.StringBuilder sb = new System.Text.StringBuilder();

                              // Only right and centre alignment wrap the player in a div; any
                              // other value leaves it unwrapped.
                              switch (row["ng_zarovnani"].ToString())
                              {
                                 case "Vpravo": sb.Append("<div align=\"right\">"); align = true; break;
                                 case "Na střed": sb.Append("<div align=\"center\">"); align = true; break;
                              }

                              sb.Append(DravaTor.C.Attachment.Video(attachmentInfo[0], attachmentInfo[2], row["ng_sirka"], row["ng_vyska"]));

                              if (align)
                              {
                                 sb.Append("</div>");
                              }

                              text = sb.ToString();
                           }
                           else
                           {
                              System.Text.StringBuilder sb = new System.Text.StringBuilder();

                              sb.Append("<a href=\"");
                              sb.Append(attachmentInfo[2]);
                              sb.Append("\" class=\"lf\"");

                              foreach (DravaTor.Web.Argument arg in args)
                              {
                                 sb.Append(" ");
                                 sb.Append(arg.Name);
                                 sb.Append("=\"");
                                 sb.Append(arg.Value);
                                 sb.Append("\"");
                              }

                              if (row["ng_titulek"].ToString().Length != 0 && args.Value("title") == null)
                              {
                                 sb.Append(" title=\"");
                                 sb.Append(row["ng_titulek"].ToString().Replace("\"", "&quot;"));
                                 sb.Append("\"");
                              }

                              if (args.Value("target") == null)
                              {
                                 sb.Append(" target=\"_blank\"");
                              }

                              sb.Append(">");
                              // The link text is the token's title, or else the file name,
                              // HTML-encoded; the target defaults to _blank.
                              sb.Append(Html.Encode(title.Length != 0 ? title : attachmentInfo[0]));
                              sb.Append("</a>");

                              text = sb.ToString();
                           }

                           // Only the first row whose ng_poradi matches is used.
                           break;
                        }
                     }
                  }
               }
               else if (text.StartsWith("Rám:") || text.StartsWith("Ram:") || text.StartsWith("Frame:"))
               {
                  // A width or height that is missing or 0 becomes 100, so a bare "Frame:url"
                  // token gives a 100x100 frame.
                  int width = Parser.ToInt32(args.Value("width"));
                  int height = Parser.ToInt32(args.Value("height"));

                  System.Text.StringBuilder sb = new System.Text.StringBuilder();

                  sb.Append("<iframe src=\"");
                  sb.Append(text.Substring(text.IndexOf(':') + 1));
                  sb.Append("\" width=\"");
                  sb.Append(width == 0 ? 100 : width);
                  sb.Append("\" height=\"");
                  sb.Append(height == 0 ? 100 : height);
                  sb.Append("\" scrolling=\"no\" frameborder=\"0\"></iframe>");

                  text = sb.ToString();
               }
               else if (text.StartsWith("Video:"))
               {
                  int width = Parser.ToInt32(args.Value("width"));
                  int height = Parser.ToInt32(args.Value("height"));

                  // The video name is the text with its tags removed, and the address comes from
                  // Link.Href; the size defaults to 100 as with frames.
                  text = text.Substring(text.IndexOf(':') + 1);
                  text = DravaTor.C.Attachment.Video(DravaTor.C.Html.RemoveTags(text), new DravaTor.Web.Link(text).Href(), (object)(width == 0 ? 100 : width), (object)(height == 0 ? 100 : height));
               }
               else
               {
                  // Any text without a known prefix is rendered as a link, with the arguments
                  // passed through.
                  text = new DravaTor.Web.Link(text).Html(args);
               }

               // The replacement spans from the "[[" to the end of the "]]", and scanning resumes
               // right after the inserted text, so the output is not expanded again.
               value = value.Substring(0, index0 - 2) + text + value.Substring(index2 + 2);
               index0 = index0 - 2 + text.Length;
               wide = index0;
            }
         }

         return value;
      }

      private static string Font(string value, int size, string color)
      {
         StringBuilder sb = new StringBuilder();

         sb.Append("<font");

         // Sizes 1, 2 and 3 map to font size 4, 6 and 8. Size 0 adds no size attribute, and a null
         // colour adds no colour attribute.
         if (size != 0)
         {
            sb.Append(" size=\"");

            switch (size)
            {
               case 1: sb.Append("4"); break;
               case 2: sb.Append("6"); break;
               case 3: sb.Append("8"); break;
            }

            sb.Append("\"");
         }

         if (color != null)
         {
            sb.Append(" color=\"");

            switch (color)
            {
               case "r": sb.Append("red"); break;
               case "g": sb.Append("green"); break;
               case "b": sb.Append("blue"); break;
            }

            sb.Append("\"");
         }

         sb.Append(">");
         sb.Append(value);
         sb.Append("</font>");

         return sb.ToString();
      }

      public static string[] Info(int id, string root, ArrayList exportDirs, DbConnection conn)
      {
         // Returns null when the id is 0, when the attachment has no info, or when its source file
         // is missing.
         if (id == 0) return null;

         string[] info = DravaTor.C.Attachment.Info(id, conn);

         if (info == null) return null;

         // The encrypted id names the folder. '+', '\' and '/' are replaced by _1_, _2_ and _3_ so
         // the text fits in both a path and a URL. For example, "ab+c/d" becomes "ab_1_c_3_d".
         string encrid = Security.Encrypt(id.ToString(), Security.key_File, Security.IV).Replace("+", "_1_").Replace("\\", "_2_").Replace("/", "_3_");

         string path0 = Config.RootPath; // Adresar DravaTor.
         string path = path0 + "Elearning\\Files\\" + encrid + "\\"; // Cesta k danemu souboru. Adresar je rozdilny pro kazdy soubor, aby se zabranilo protahovani jmena se souboru do navazujicich casti.

         // The file is copied only when the copy is not there yet, so later calls reuse it.
         if (!System.IO.File.Exists(path + info[0]))
         {
            string attachPath = DravaTor.C.Attachment.FilePath(id, path0, info[0]);

            if (!System.IO.File.Exists(attachPath))
            {
               return null;
            }

            try
            {
               if (!System.IO.Directory.Exists(path))
               {
                  System.IO.Directory.CreateDirectory(path);
               }

               System.IO.File.Copy(attachPath, path + info[0]);
            }
            catch
            {
               // If the copy fails, the URL points at the original attachment through
               // Config.Dots2Root instead, and exportDirs is not updated.
               return new string[] { info[0], info[1], Config.Dots2Root + DravaTor.C.Attachment.FileUrl(id, info[0]) };
            }
         }

         // In export mode each folder is recorded once, however many tokens refer to the file.
         if (exportDirs != null && !exportDirs.Contains(encrid))
         {
             exportDirs.Add(encrid);
         }

         // In export mode the URL is root + "Files/", with spaces as %20 and diacritics removed.
         // Otherwise it is a relative "Files/" URL with the name URL-encoded and '+' turned into
         // %20. For example, "My file.pdf" becomes "My%20file.pdf" in both.
         string[] info2 = new string[] { info[0], info[1], exportDirs != null ? (root + "Files/" + encrid + "/" + DbName.RemoveDiacritics(info[0].Replace(" ", "%20"))) : ("Files/" + encrid + "/" + System.Web.HttpUtility.UrlEncode(info[0]).Replace("+", "%20")) };
         
         return info2;
      }
   }
}
