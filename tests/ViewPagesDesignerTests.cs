/*
 * Drives the application's view designer pages over HTTP as a browser would, then checks the
 * rendered view pages and the rows saved in the database. The Site fixture starts the host once
 * for the class, creates an application, a form and a table holding three dated rows, and then
 * restarts the host so the new form is read. Each test's constructor then looks up that form's
 * column ids. Request keeps one cookie container per test instance, so successive posts share a
 * session, and Post replays each page's hidden fields so every postback carries its view state.
 * NewViewPage, NewQuery and NewViewField are meant to run in that order: a view page, then a query
 * on the form, then a view field that takes the query's id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // View pages, the query builder and the grid, calendar, planner and chart view fields, designed through their pages on
    // the host (host/start.sh on a free port, database of Config/ConnectionString.txt) as an administrator (user 2 in
    // group 1 through a susers_rights row), on a form of task, date and resource columns whose rows the test inserts.
    [Collection("Database")]
    public class ViewPagesDesignerTests : IClassFixture<ViewPagesDesignerTests.Site>
    {
        /// <summary>
        /// Shares WebHostTests' repository root, so both classes read the same
        /// Config/ConnectionString.txt under Root.
        /// </summary>
        static readonly string Repo = WebHostTests.Repo;
        static readonly string Root = Path.Combine(Repo, "012_DravaTor/src/DravaTor");
        /// <summary>
        /// One container per test instance: cookies set by one request are sent with every later
        /// Get and Post of the same test, which keeps its session.
        /// </summary>
        readonly CookieContainer cookies = new CookieContainer();
        readonly string name, url;
        /// <summary>
        /// Ids of the fixture's application and form, and of the form's three scolumns rows, looked
        /// up once per test.
        /// </summary>
        readonly int app, form, task, date, resource;

        // The host with the form, started once for the class.
        public class Site : IDisposable
        {
            /// <summary>
            /// An eight-character hex suffix that serves as the application's name, the form's name
            /// and dbname, the data table that Dispose drops, and the name given to view pages and
            /// fields.
            /// </summary>
            public readonly string Name = "v" + Guid.NewGuid().ToString("N").Substring(0, 8);
            public readonly int Port;
            public int App, Form;

            public Site()
            {
                // Random().Next(20000) puts the start in 20000..39999, which makes collisions with
                // another run less likely. The loop then moves up until both Port and Port + 1000
                // accept a listener.
                Port = 20000 + new Random().Next(20000);
                while (!WebHostTests.Free(Port) || !WebHostTests.Free(Port + 1000)) Port++;
                // Host waits for start.sh, asserts exit code 0 and records the port in
                // WebHostTests.Started, so the collection fixture can stop it if this constructor
                // fails later.
                WebHostTests.Host(Port.ToString());
                // A page is fetched from the first host before the SQL below touches the
                // application's tables.
                new WebClient().DownloadString("http://127.0.0.1:" + Port + "/Portlets.aspx");
                // The row is inserted only when none exists, so repeated runs don't add duplicates
                // for user 2 in group 1.
                if (Convert.ToInt32(Sql("SELECT COUNT(*) FROM susers_rights WHERE userid = 2 AND groupid = 1")) == 0)
                    Sql("INSERT INTO susers_rights (groupid, userid) VALUES (1, 2)");
                NewForm();
                // the application keeps the forms it has read: a new start reads the form made above
                WebHostTests.Host("stop " + Port);
                Port++; // a stopped host's port stays in TIME_WAIT: the next free one
                while (!WebHostTests.Free(Port) || !WebHostTests.Free(Port + 1000)) Port++;
                // This second host, on the new port, is the one the tests use and the one Dispose
                // stops.
                WebHostTests.Host(Port.ToString());
            }

            public void Dispose()
            {
                // Stopping removes the port from Started. The first host was already stopped and
                // removed in the constructor.
                WebHostTests.Host("stop " + Port);
                Sql("DROP TABLE IF EXISTS " + Name);
            }

            // An application with the form (the bank holiday form's text and date columns copied, and a second
            // text column), and its table with the rows the tests read.
            void NewForm()
            {
                // Copies appgroup from the sapps row with id 1 into a new non-system application.
                // INSERT yields no result set, so ExecuteScalar returns the LAST_INSERT_ID() of
                // the trailing SELECT.
                App = Convert.ToInt32(Sql("INSERT INTO sapps (appgroup, name, sortid, system, type) SELECT appgroup, @p0, 1, 'False', 0 FROM sapps WHERE id = 1; SELECT LAST_INSERT_ID()", Name));
                // Clones the settings of the form whose dbname is 'sholiday' into a form of the
                // new application. @p1 (Name) serves as both its dbname and its name.
                Form = Convert.ToInt32(Sql("INSERT INTO stables (app, dbname, name, sortid, system, allowdelete, newrecord, hidedelete, hidesave, hideback, indexpid, saveonly, useview) SELECT @p0, @p1, @p1, 1, 'False', allowdelete, newrecord, hidedelete, hidesave, hideback, indexpid, saveonly, useview FROM stables WHERE dbname = 'sholiday'; SELECT LAST_INSERT_ID()", App, Name));
                // Copies that form's 'name' and 'date_' column rows through a temporary table. The
                // id is made nullable and cleared so the copies take new ids; they point at the
                // new form and are neither system nor required, and the text column is renamed
                // Task. The same renamed row is then changed once more and inserted alone as the
                // 'resource' column. The temporary table belongs to this single connection.
                Sql("CREATE TEMPORARY TABLE c AS SELECT * FROM scolumns WHERE form = (SELECT id FROM stables WHERE dbname = 'sholiday') AND dbname IN ('name', 'date_'); ALTER TABLE c MODIFY id INT NULL;"
                    + " UPDATE c SET id = NULL, form = @p0, system = 'False', requiredfield = 'False'; UPDATE c SET name = 'Task' WHERE dbname = 'name'; INSERT INTO scolumns SELECT * FROM c;"
                    + " UPDATE c SET name = 'Resource', dbname = 'resource' WHERE dbname = 'name'; INSERT INTO scolumns SELECT * FROM c WHERE dbname = 'resource'", Form);
                // The name, date_ and resource columns match the three scolumns rows above, so
                // queries built on the form can select them.
                Sql("CREATE TABLE " + Name + " (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, system VARCHAR(5), pform INT, pid INT, userid INT, id2 INT, pid2 INT, name LONGTEXT, date_ DATETIME, resource LONGTEXT)");
                // Alpha is a week back, Beta tomorrow and Gamma the day after. Alpha and Gamma
                // share Room A, which the grid's condition selects, and the planner tests look for
                // Beta under Room B.
                Row("Alpha", DateTime.Today.AddDays(-7), "Room A");
                Row("Beta", DateTime.Today.AddDays(1), "Room B");
                Row("Gamma", DateTime.Today.AddDays(2), "Room A");
            }

            void Row(string task, DateTime date, string resource) =>
                Sql("INSERT INTO " + Name + " (name, date_, resource) VALUES (@p0, @p1, @p2)", task, date, resource);
        }

        /// <summary>
        /// xUnit passes the one Site built for the class. The column ids are queried anew for each
        /// test instance, each query on its own connection.
        /// </summary>
        public ViewPagesDesignerTests(Site site)
        {
            name = site.Name;
            url = "http://127.0.0.1:" + site.Port + "/";
            app = site.App;
            form = site.Form;
            task = Column("name");
            date = Column("date_");
            resource = Column("resource");
        }

        static object Sql(string sql, params object[] values)
        {
            using (var conn = new MySqlConnector.MySqlConnection(File.ReadAllText(Path.Combine(Root, "Config/ConnectionString.txt")).Trim()))
            {
                conn.Open();
                var cmd = new MySqlConnector.MySqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// With no matching row, ExecuteScalar gives null, and Convert.ToInt32 turns that into 0.
        /// </summary>
        int Column(string dbname) => Convert.ToInt32(Sql("SELECT id FROM scolumns WHERE form = @p0 AND dbname = @p1", form, dbname));

        /// <summary>
        /// A null body makes a GET; otherwise the body is sent as a url-encoded UTF-8 POST.
        /// GetResponse throws on an error status, which fails the calling test.
        /// </summary>
        string Request(string page, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url + page);
            request.CookieContainer = cookies;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (var s = request.GetRequestStream())
                    s.Write(bytes, 0, bytes.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        string Get(string page) => Request(page, null);

        // Posts the page's hidden fields back with the given ones (name, value, ...).
        string Post(string page, string html, params object[] fields)
        {
            // Later assignments win: a hidden field repeated in the page keeps its last value, and
            // a given field replaces a hidden one of the same name.
            var form = new Dictionary<string, string>();
            // Only inputs whose markup reads type="hidden", in double quotes, are collected. Other
            // inputs, such as text boxes and lists, are posted only when they are passed in
            // fields.
            foreach (Match input in Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                // An input without a value attribute posts an empty string. Values are
                // HTML-decoded back to raw text, so &amp; is posted as &.
                Match n = Regex.Match(input.Value, " name=\"([^\"]+)\""), v = Regex.Match(input.Value, " value=\"([^\"]*)\"");
                if (n.Success) form[n.Groups[1].Value] = v.Success ? WebUtility.HtmlDecode(v.Groups[1].Value) : "";
            }
            // fields alternates name and value. Each is sent through ToString, so a column id such
            // as an int goes as its digits.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i].ToString()] = fields[i + 1].ToString();
            var body = new StringBuilder();
            foreach (var f in form)
                body.Append(body.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
            return Request(page, body.ToString());
        }

        int NewViewPage()
        {
            // viewpage=0 opens the page for a new view page, which is saved under the fixture's
            // name with rbl 0.
            string page = "ViewPage_Modify.aspx?app=" + app + "&category=0&viewpage=0";
            // The reply to a successful save contains a script that closes the window, and that
            // text is what the assertion checks.
            Assert.Contains("window.close()", Post(page, Get(page), "tbName", name, "rbl", 0, "btSave", "x"));
            // The id is read back as the highest one carrying the fixture's name in the
            // application, because earlier tests of the class save view pages under the same name.
            return Convert.ToInt32(Sql("SELECT MAX(id) FROM sviewpages WHERE app = @p0 AND name = @p1", app, name));
        }

        // The query builder as its view field page opens it: the form picked, then each condition (column, operator,
        // value) added and the other fields set before the save, which hands the query's id to the opener.
        int NewQuery(string type, object[] conditions, params object[] fields)
        {
            // hl, tb and update name the opener's elements; the reply to the save writes the
            // query's id into the element named qb_tb.
            string page = "QueryBuilder2.aspx?query=0&type=" + type + "&hl=qb_hl&tb=qb_tb&update=qb_bt";
            // Posting the forms list together with the image button's click coordinates (fp$bt.x
            // and fp$bt.y) picks the fixture's form.
            string html = Post(page, Get(page), "fp$ddlForms", form, "fp$bt.x", 1, "fp$bt.y", 1);
            // btSave goes in with the fields, and each condition's entries are appended after it.
            // All of them are posted in the one save body, so their order doesn't matter.
            var all = new List<object>(fields) { "btSave", "x" };
            for (int i = 0; i < conditions.Length; i += 3)
            {
                // Each btCondition postback adds a row to the condition grid. html carries the
                // latest page, so its view state knows about the row.
                html = Post(page, html, "btCondition", "x");
                // Grid rows are named dg1$ctl01$, dg1$ctl02$ and so on. The second triple starts
                // at i = 3, which gives 3 / 3 + 1 = 2, so its row is dg1$ctl02$.
                string row = "dg1$ctl" + (i / 3 + 1).ToString("00") + "$";
                // Both bracket lists, the and/or list and cb$ddl are posted as 0. The triple's
                // column id, operator and value go into c, ope and cb$tb.
                all.AddRange(new object[] { row + "braA", 0, row + "c", conditions[i], row + "ope", conditions[i + 1], row + "cb$ddl", 0, row + "cb$tb", conditions[i + 2], row + "braB", 0, row + "ao", 0 });
            }
            // Takes the id that the reply writes into the opener's qb_tb. When nothing matches,
            // the assertion below fails.
            Match q = Regex.Match(Post(page, html, all.ToArray()), "getElementById\\('qb_tb'\\).value = '(\\d+)'");
            Assert.True(q.Success);
            return int.Parse(q.Groups[1].Value);
        }

        // A view field page for a new field on the view page: the query taken into its query builder, then saved.
        string NewViewField(string type, int viewPage, string queryBuilder, int query, params object[] fields)
        {
            // id=0 opens the page for a new field on the given view page.
            string page = "ViewFields/" + type + ".aspx?id=0&viewpage=" + viewPage;
            // queryBuilder is the prefix of the page's query builder control: the query id is
            // written into its $tb and its $bt is posted, which takes the query in before the
            // save.
            string html = Post(page, Get(page), queryBuilder + "$tb", query, queryBuilder + "$bt", "x");
            // tbName and btSave are added after the given fields, so they override any given field
            // of the same name.
            var all = new List<object>(fields) { "tbName", name, "btSave", "x" };
            return Post(page, html, all.ToArray());
        }

        [Fact]
        public void GridFieldBuiltThroughThePagesListsTheMatchingRowsInTheQuerysOrder()
        {
            int viewPage = NewViewPage();
            // The condition on resource uses operator 1, which the query builder test shows
            // rendering as =, with Room A, and keeps Alpha and Gamma. Sorting by date descending
            // puts Gamma (the day after tomorrow) before Alpha (a week back).
            int query = NewQuery("DataGrid", new object[] { resource, 1, "Room A" }, "ddlSortColumn", date, "ddlSortDirection", "DESC");
            // The grid shows two columns, task then date, with their ids joined in GridColumns$tb.
            Assert.Contains("window.close()", NewViewField("DataGrid", viewPage, "QueryBuilder1", query, "GridColumns$tb", task + "[*VS*]" + date));

            string html = Get("ViewPage.aspx?viewpage=" + viewPage);
            // Beta is in Room B, so the condition leaves it out.
            Assert.DoesNotContain("Beta", html);
            // IndexOf > 0 requires Gamma to be present, and Gamma appearing before Alpha confirms
            // the descending date order.
            Assert.True(html.IndexOf("Gamma") > 0 && html.IndexOf("Gamma") < html.IndexOf("Alpha"));
        }

        [Fact]
        public void ViewFieldSavedWithoutAQueryIsRefusedWithThePagesMessage()
        {
            int viewPage = NewViewPage();
            string page = "ViewFields/DataGrid.aspx?id=0&viewpage=" + viewPage;
            // Saved with only a name and no query, which the page must refuse.
            string html = Post(page, Get(page), "tbName", name, "btSave", "x");
            // The \\r\\n in the expected text are literal backslash sequences in the page's
            // script, not line breaks.
            Assert.Contains("alert2('Please correct the following:\\r\\nQuery')", html);
            // No sviewfields row reached the database for this view page.
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM sviewfields WHERE viewpage = @p0", viewPage)));
        }

        [Fact]
        public void QueryBuildersConditionReachesItsSql()
        {
            string page = "QueryBuilder2.aspx?query=0&type=DataGrid&hl=qb_hl&tb=qb_tb&update=qb_bt";
            string html = Post(page, Get(page), "fp$ddlForms", form, "fp$bt.x", 1, "fp$bt.y", 1);
            // The inner Post adds a condition row. The outer one fills that row and posts btQuery
            // instead of btSave, and its reply contains the generated SQL.
            html = Post(page, Post(page, html, "btCondition", "x"), "dg1$ctl01$c", resource, "dg1$ctl01$ope", 1, "dg1$ctl01$cb$ddl", 0, "dg1$ctl01$cb$tb", "Room A", "btQuery", "x");
            // The SQL is HTML-decoded before matching, and N? accepts the value as a plain or an
            // N-prefixed string literal.
            Assert.Matches("SELECT \\* FROM " + name + " WHERE .*" + name + "\\.resource = N?'Room A'", WebUtility.HtmlDecode(html));
        }

        [Fact]
        public void PlannerShowsARecordsItemInItsResourceColumn()
        {
            int viewPage = NewViewPage();
            // With no conditions, the query returns all three rows.
            int query = NewQuery("Planner", new object[0]);
            // From and To both use the date column, and the resource column's values Room A and
            // Room B are listed in tbResources.
            Assert.Contains("window.close()", NewViewField("Planner", viewPage, "qb1", query, "ddlFrom", date, "ddlTo", date, "ddlTitle", task,
                "ddlResource", resource, "rblResources", 0, "tbResources", "Room A;Room B"));

            string page = "ViewPage.aspx?viewpage=" + viewPage, html = Get(page);
            List<List<string>> rows = PlannerRows(html);
            // Room B's index in the header row is the column Beta's item must sit in.
            int column = rows[0].IndexOf("Room B");
            List<string> beta = rows.Find(r => r.Contains("Beta"));
            // A day row's first cell is its date in dd.MM. form, and Beta's row is tomorrow's.
            Assert.Equal(DateTime.Today.AddDays(1).ToString("dd.MM."), beta[0]);
            Assert.Equal(column, beta.IndexOf("Beta"));

            // After a postback of its "+ 3 Weeks" list (through its refresh button): two weeks back and three ahead.
            rows = PlannerRows(html = Post(page, html, "C0$next", 21, "C0$btRefresh", "x"));
            // One header row plus 14 days back and 21 ahead: 1 + 35 = 36 rows.
            Assert.Equal(1 + 35, rows.Count);
            Assert.Contains(rows, r => r.IndexOf("Beta") == column);

            // The day view of today, then its Next: tomorrow's record in its resource's column.
            rows = PlannerRows(Post(page, Post(page, html, "__EVENTTARGET", "C0$lbtType1"), "__EVENTTARGET", "C0$lbtNext"));
            // The header of the day view still places Room B in the same column.
            Assert.Equal(column, rows[0].IndexOf("Room B"));
            Assert.Contains(rows, r => r.IndexOf("Beta") == column);
        }

        [Fact]
        public void PlannerKeepsItsZoomOverARefreshAndPinsADateResource()
        {
            int viewPage = NewViewPage();
            int query = NewQuery("Planner", new object[0]);
            // The date column also serves as the resource column here, with two date strings
            // listed as its resources.
            Assert.Contains("window.close()", NewViewField("Planner", viewPage, "qb1", query, "ddlFrom", date, "ddlTo", date, "ddlTitle", task,
                "ddlResource", date, "rblResources", 0, "tbResources", "2030-01-01;2030-01-02"));

            // 200% of the 500 px field and the 46 px side bar, after a refresh that updates the planner twice.
            string page = "ViewPage.aspx?viewpage=" + viewPage;
            string html = Post(page, Get(page), "C0$rpp", 2, "C0$btRefresh", "x");
            // 2 × 500 + 46 = 1046 px is the width expected on the planner table C0_p.
            Assert.Contains("id=\"C0_p\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:1046px;", html);

            // A click on the first date resource's header pins it: the planner shows that column alone.
            List<List<string>> rows = PlannerRows(Post(page, html, "__EVENTTARGET", "C0$p", "__EVENTARGUMENT", "h;0"));
            // The header row then holds an empty corner cell and the one pinned resource, marked
            // active.
            Assert.Equal(new[] { "", "2030-01-01 (active)" }, rows[0]);
        }

        [Fact]
        public void DateRangePlannerRebuildsAnEventsEndOnItsOwnDay()
        {
            // Works on the planner control directly, with no host or database.
            var planner = new BRIRENEX.WebPlanner.WebPlanner();
            planner.Mode.PlannerType = BRIRENEX.WebPlanner.PlannerType.DayPeriod;
            planner.Mode.PeriodStartDate = new DateTime(2030, 1, 1);
            planner.Mode.PeriodEndDate = new DateTime(2030, 1, 7);
            var type = new BRIRENEX.WebPlanner.PlannerTypeDayPeriod();
            var item = new BRIRENEX.WebPlanner.PlannerEvent(planner);
            // within the period, and three days past its end
            foreach (DateTime end in new[] { new DateTime(2030, 1, 3, 10, 0, 0), new DateTime(2030, 1, 10, 10, 0, 0) })
            {
                // Sets the end and then recomputes the item's times from the mode and display. The
                // end must come through unchanged, whether it falls inside the seven-day period or
                // three days past its end.
                type.SetEventTime(planner, item, BRIRENEX.WebPlanner.TimeBoundaries.End, end);
                type.UpdateItemTimes(planner.Mode, planner.Display, item);
                Assert.Equal(end, item.PlannerEndTime);
            }
        }

        [Fact]
        public void ChartFieldKeepsTheSecondYColumnOfItsSeries()
        {
            int viewPage = NewViewPage();
            int query = NewQuery("Chart", new object[0]);
            // ddlY1_2 sets a second Y column for the first series, here the date column.
            Assert.Contains("window.close()", NewViewField("Chart", viewPage, "QueryBuilder1", query, "ddlX1", task, "ddlY1", date, "ddlY1_2", date));
            // Exactly one sdefaultcolumns row of type 2 for this query and the date column.
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM sdefaultcolumns WHERE query = @p0 AND type = 2 AND columnid = @p1", query, date)));
        }

        // The planner's rows (the header, then one a day, or in the day view one a time cell), each as its cells' text.
        static List<List<string>> PlannerRows(string html)
        {
            // The planner table is located by its id ending in _p followed by cellspacing, and
            // only the text up to the first </table> after it is read.
            string planner = html.Substring(html.IndexOf("_p\" cellspacing"));
            var rows = new List<List<string>>();
            // Singleline lets . cross line breaks, and the lazy .*? ends each match at its own
            // row's </tr>.
            foreach (Match tr in Regex.Matches(planner.Substring(0, planner.IndexOf("</table>")), "<tr.*?</tr>", RegexOptions.Singleline))
            {
                var cells = new List<string>();
                foreach (Match td in Regex.Matches(tr.Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline))
                    cells.Add(Regex.Replace(td.Groups[1].Value, "<[^>]+>", "").Trim());
                rows.Add(cells);
            }
            return rows;
        }
    }
}
