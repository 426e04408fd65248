/*
 * Runs end-to-end tests of a web host's view-page grid over HTTP. DataGridHost, an xUnit class
 * fixture, first starts the host once so that it creates its system tables. It then writes a form,
 * its columns, queries, view pages, rights and three records into those tables, writes a print
 * template, and starts the host again on a new port. Dispose stops the host and removes the same
 * rows. Browser keeps the session cookie and rebuilds WebForms posts from a page's inputs and
 * selects, so tests read a page, change a few fields and post it back. They then check the
 * returned HTML, a downloaded workbook, or the database through DataGridHost.Sql.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using NPOI.HSSF.UserModel;
using Xunit;
using static Tests.WebHostTests;

namespace Tests
{
    // A view page's grid on the host, as the administrator uses it: a form "Items" (text, number, date and
    // combo-box columns, table ng_items) with three records and view page 100 with a grid of them, made by
    // rows in the system tables of the database of Config/ConnectionString.txt before the host starts.
    public class DataGridHost : IDisposable
    {
        /// <summary>
        /// Base address of the second host start; the constructor sets it twice, and the value
        /// after the restart is the one tests use.
        /// </summary>
        public readonly string Url;
        /// <summary>
        /// Port of the running host; Dispose needs it to stop that host.
        /// </summary>
        readonly int port;
        /// <summary>
        /// True only when the constructor itself added user 2 to group 1, so Dispose removes that
        /// membership only if it was absent before.
        /// </summary>
        readonly bool admin;

        /// <summary>
        /// Read once, at type initialisation, from the repository's config file; Trim drops a
        /// trailing newline that would otherwise end up in the connection string.
        /// </summary>
        static readonly string Connection = File.ReadAllText(Path.Combine(Repo, "012_DravaTor/src/DravaTor/Config/ConnectionString.txt")).Trim();

        /// <summary>
        /// Each call opens its own connection, so a value that is per connection, such as
        /// LAST_INSERT_ID, must be read within the same statement string. The result is the first
        /// column of the first row of the first result set.
        /// </summary>
        public static object Sql(string sql)
        {
            using (var conn = new MySqlConnector.MySqlConnection(Connection))
            {
                conn.Open();
                return new MySqlConnector.MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        public DataGridHost()
        {
            // Picks a start port from 20000 to 39999, then steps up until both that port and the
            // one 1000 above it are free.
            port = 20000 + new Random().Next(20000);
            while (!Free(port) || !Free(port + 1000)) port++;
            Url = "http://127.0.0.1:" + port + "/";
            // the first request makes the system tables; the host caches them, so it starts again after the rows
            Host(port.ToString());
            // One page request is enough to make the host create its system tables, which the
            // inserts below need.
            new WebClient().DownloadString(Url + "Portlets.aspx");
            // The host caches the system tables, so it is stopped here and started again once the
            // rows exist.
            Host("stop " + port);
            // a stopped host's port stays in TIME_WAIT: the second start takes the next free one
            port++;
            while (!Free(port) || !Free(port + 1000)) port++;
            // The restarted host is reached only through this address; the first one is no longer
            // used.
            Url = "http://127.0.0.1:" + port + "/";
            // Clears rows and tables left by an earlier run that did not reach Dispose; without
            // this, CREATE TABLE would fail because ng_items already exists.
            Drop();
            // COUNT(*) comes back as a number, so the comparison is made on its text: "0" means
            // user 2 is not yet in group 1.
            admin = Sql("SELECT COUNT(*) FROM susers_rights WHERE userid = 2 AND groupid = 1").ToString() == "0";
            if (admin) Sql("INSERT INTO susers_rights (groupid, userid) VALUES (1, 2)");
            // Creates the form table and its history table, then form 100 with five columns. Kind
            // is a combo box whose values are separated by semicolons. Query 100 names column 1001
            // as its sort column and lists four default columns, leaving File out. Query 101 sorts
            // on 1002 and feeds the tree on view page 102. View page 100 holds the grid and the
            // Print button, and view page 101 holds a grid and a History part on query 100. Rights
            // for group 2 are granted on every page, part and column. Three records are added.
            Sql(@"CREATE TABLE ng_items (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, `system` varchar(5), pform int, pid int, userid int, id2 int, pid2 int,
                  name varchar(250), amount int, date_ datetime, kind varchar(250), file1 int);
                CREATE TABLE ng_items_history (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, `date` datetime, userid varchar(250), changedid int, created varchar(10),
                  deleted varchar(10), pform int, pid int, userid2 int, name varchar(250), amount int, date_ datetime, kind varchar(250), file1 int);
                INSERT INTO stables (id, app, dbname, name, sortid, `system`, allowdelete, denyhistory, newrecord, saveonly, useview, indexpid, nrtype, hideback, hidedelete, hidesave)
                  VALUES (100, 1, 'ng_items', 'Items', 1000, 'False', 'True', 'False', 'False', 'False', 'False', 0, 0, 'False', 'False', 'False');
                INSERT INTO scolumns (id, form, name, dbname, type, validation, sortid, requiredfield, showfilter, hidden, readonly, editmode, width, values_type, val, excelimport, visible) VALUES
                  (1001, 100, 'Name', 'name', 'TextBox', 'String', 1, 'True', 'True', 'False', 'False', 'False', '200', NULL, NULL, 'True', 'True'),
                  (1002, 100, 'Amount', 'amount', 'TextBox', 'Integer', 2, 'False', 'True', 'False', 'False', 'False', '80', NULL, NULL, 'True', 'True'),
                  (1003, 100, 'Date', 'date_', 'DatePicker', NULL, 3, 'False', 'True', 'False', 'False', 'False', NULL, NULL, NULL, 'True', 'True'),
                  (1004, 100, 'Kind', 'kind', 'ComboBox', NULL, 4, 'False', 'True', 'False', 'False', 'False', '120', 0, 'Fruit;Vegetable;Grain', 'True', 'True'),
                  (1005, 100, 'File', 'file1', 'File', NULL, 5, 'False', 'False', 'False', 'False', 'False', NULL, NULL, NULL, 'True', 'True');
                INSERT INTO squerybuilder (id, form, colorcolumn, colortext, columnid, datecolumn, distinct2, form2, joincolumn, joincolumn2, jointype, jointype2, saveto, sortcolumn, sortdirection, stat)
                  VALUES (100, 100, 0, 'False', 0, 0, 'False', 0, 0, 0, 'LEFT', 0, 'False', 1001, 'ASC', 'False');
                INSERT INTO sdefaultcolumns (columnid, query, sortid, type) VALUES (1001, 100, 1, 1), (1002, 100, 2, 1), (1003, 100, 3, 1), (1004, 100, 4, 1);
                INSERT INTO sviewpages (id, app, name, form, type, sortid, `system`, backviewpage, category) VALUES (100, 1, 'Items', 0, 0, 1000, 'False', 0, 0);
                INSERT INTO sviewfields (id, viewpage, name, type, query, sortid, `system`, newrecord, showfilters, usefilteratonce, showgrid, showdetails, showtooltip, showfooter, showuppertoolbar, excelimport, multipleassignment, runscript, sheets)
                  VALUES (100, 100, 'Items', 'DataGrid', 100, 1000, 'False', 'True', 'True', 'False', 'True', 'False', 'False', 'False', 'False', 'True', 'False', 'False', 'False');
                INSERT INTO sviewfields (id, viewpage, name, type, texttype, printtemplate, sortid, `system`, runscript, sheets, pdf, copyrows, alternatecolor, byvalues)
                  VALUES (101, 100, 'Print', 'Button', 2, 'DataGridTests.html', 1001, 'False', 'False', 'False', 'False', 'False', 'False', 'False');
                INSERT INTO sviewpages (id, app, name, form, type, sortid, `system`, backviewpage, category) VALUES (101, 1, 'Items and history', 0, 0, 1001, 'False', 0, 0);
                INSERT INTO sviewfields (id, viewpage, name, type, query, sortid, `system`, newrecord, showfilters, usefilteratonce, showgrid, showdetails, showtooltip, showfooter, showuppertoolbar, excelimport, multipleassignment, runscript, sheets)
                  VALUES (102, 101, 'Items', 'DataGrid', 100, 1000, 'False', 'False', 'True', 'False', 'True', 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'False'),
                  (103, 101, 'History', 'History', 100, 1001, 'False', 'False', 'True', 'False', 'True', 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'False');
                INSERT INTO squerybuilder (id, form, colorcolumn, colortext, columnid, datecolumn, distinct2, form2, joincolumn, joincolumn2, jointype, jointype2, saveto, sortcolumn, sortdirection, stat)
                  VALUES (101, 100, 0, 'False', 1001, 0, 'False', 0, 0, 0, 'LEFT', 0, 'False', 1002, 'ASC', 'False');
                INSERT INTO sviewpages (id, app, name, form, type, sortid, `system`, backviewpage, category) VALUES (102, 1, 'Items tree', 0, 0, 1002, 'False', 0, 0);
                INSERT INTO sviewfields (id, viewpage, name, type, query, sortid, `system`, newrecord, showfilters, usefilteratonce, showgrid, showdetails, showtooltip, showfooter, showuppertoolbar, excelimport, multipleassignment, runscript, sheets, alternatecolor, texttype)
                  VALUES (104, 102, 'Tree', 'Tree', 101, 1000, 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'False', 'True', 'False', 0);
                INSERT INTO sviewpages_rights (groupid, viewpageid) VALUES (2, 100), (2, 101), (2, 102); INSERT INTO sviewfields_rights (groupid, viewfieldid) VALUES (2, 100), (2, 101), (2, 102), (2, 103), (2, 104);
                INSERT INTO scolumns_rights (groupid, columnid) VALUES (2, 1001), (2, 1002), (2, 1003), (2, 1004), (2, 1005); INSERT INTO stables_rights_modify (groupid, form) VALUES (2, 100);
                INSERT INTO ng_items (`system`, pform, pid, userid, id2, pid2, name, amount, date_, kind) VALUES
                  ('False', 0, 0, 1, 0, 0, 'Apple', 5, '2026-01-10', 'Fruit'), ('False', 0, 0, 1, 0, 0, 'Carrot', 12, '2026-02-11', 'Vegetable'),
                  ('False', 0, 0, 1, 0, 0, 'Pear', 7, '2026-03-12', 'Fruit');");
            // The Print button's field 101 names this file; each placeholder pairs the grid with a
            // column, and the file must exist before the host serves the page.
            File.WriteAllText(Template, "<html><body><table><tr><td>#datagrid1#.#name#</td><td>#datagrid1#.#amount#</td></tr></table></body></html>");
            // Second start, on the new port, now that the rows and the template are in place.
            Host(port.ToString());
        }

        /// <summary>
        /// Declared below the constructor, but static initialisers run before any instance
        /// constructor, so the constructor sees it set.
        /// </summary>
        static readonly string Template = Path.Combine(Repo, "012_DravaTor/src/DravaTor/Templates/DataGridTests.html");

        /// <summary>
        /// Removes every row the constructor inserts, by the same ids, together with the per-user
        /// settings (susers_vf, susers_vfc, smultiselect) that the pages may have saved for queries
        /// 100 and 101. It runs both before setup and at disposal.
        /// </summary>
        void Drop()
        {
            Sql(@"DROP TABLE IF EXISTS ng_items; DROP TABLE IF EXISTS ng_items_history;
                DELETE FROM stables WHERE id = 100; DELETE FROM scolumns WHERE form = 100 OR id BETWEEN 1001 AND 1005; DELETE FROM squerybuilder WHERE id IN (100, 101);
                DELETE FROM sdefaultcolumns WHERE query = 100; DELETE FROM sviewpages WHERE id IN (100, 101, 102); DELETE FROM sviewfields WHERE viewpage IN (100, 101, 102) OR id BETWEEN 100 AND 104;
                DELETE FROM susers_vf WHERE query IN (100, 101); DELETE FROM susers_vfc WHERE query IN (100, 101); DELETE FROM smultiselect WHERE query = 100; DELETE FROM sviewpages_rights WHERE viewpageid IN (100, 101, 102);
                DELETE FROM sviewfields_rights WHERE viewfieldid BETWEEN 100 AND 104; DELETE FROM scolumns_rights WHERE columnid BETWEEN 1001 AND 1005;
                DELETE FROM stables_rights_modify WHERE form = 100;");
        }

        /// <summary>
        /// Stops the host before its rows and template are removed, then undoes the group
        /// membership only if the constructor added it.
        /// </summary>
        public void Dispose()
        {
            Host("stop " + port);
            Drop();
            File.Delete(Template);
            if (admin) Sql("DELETE FROM susers_rights WHERE userid = 2 AND groupid = 1");
        }
    }

    // A browser's side of WebForms pages: the session cookie, the posted fields of a page, its buttons and links.
    class Browser
    {
        /// <summary>
        /// Shared by every request of this Browser, so the session cookie the host sets is sent
        /// back on each later request.
        /// </summary>
        readonly CookieContainer cookies = new CookieContainer();
        readonly string root;
        /// <summary>
        /// ContentType holds the content type of the last response; callers read it right after
        /// PostData to tell a workbook from an HTML page. UserAgent, when set, goes on every later
        /// request.
        /// </summary>
        public string ContentType, UserAgent;

        public Browser(string root) { this.root = root; }

        /// <summary>
        /// A null body makes a GET; any body makes a POST with the given content type. GetResponse
        /// throws a WebException for an error status, so a failing page stops the test at that
        /// point.
        /// </summary>
        public byte[] Send(string page, byte[] body, string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(root + page);
            request.CookieContainer = cookies;
            request.UserAgent = UserAgent;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var ms = new MemoryStream())
            {
                ContentType = response.ContentType;
                response.GetResponseStream().CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes the response as UTF-8 whatever charset the host declares.
        /// </summary>
        public string Get(string page) { return Encoding.UTF8.GetString(Send(page, null, null)); }

        /// <summary>
        /// Collects the values a browser would submit for the page. Submit, image, button and file
        /// inputs are left out, as are radio buttons and checkboxes without "checked"; a checked
        /// one without a value gets "on". Each select contributes its selected option, or else its
        /// first option, and a select with no options contributes nothing. A later field with the
        /// same name overwrites an earlier one.
        /// </summary>
        public static Dictionary<string, string> Fields(string html)
        {
            var f = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "<input([^>]*)>"))
            {
                string a = m.Groups[1].Value, type = Attr(a, "type") ?? "text", name = Attr(a, "name");
                if (name == null || type == "submit" || type == "image" || type == "button" || type == "file") continue;
                if ((type == "checkbox" || type == "radio") && !a.Contains("checked")) continue;
                f[name] = Attr(a, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "");
            }
            // Matches only select tags that begin with their name attribute; the lazy body stops
            // at the first closing tag.
            foreach (Match m in Regex.Matches(html, "<select name=\"([^\"]*)\"(.*?)</select>", RegexOptions.Singleline))
            {
                Match o = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!o.Success) o = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"");
                if (o.Success) f[HttpUtility.HtmlDecode(m.Groups[1].Value)] = HttpUtility.HtmlDecode(o.Groups[1].Value);
            }
            return f;
        }

        /// <summary>
        /// The word boundary keeps the name from matching at the end of a longer name. Attribute
        /// text is HTML-decoded, so &amp;amp; comes back as &amp;.
        /// </summary>
        static string Attr(string a, string name)
        {
            Match m = Regex.Match(a, "\\b" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// Starts from the page's own fields (including hidden state such as view state), overrides
        /// or adds the given entries, and URL-encodes each pair. For example {"a": "x y"} becomes
        /// "a=x+y".
        /// </summary>
        public byte[] PostData(string page, string html, IDictionary<string, string> set)
        {
            var f = Fields(html);
            foreach (var kv in set) f[kv.Key] = kv.Value;
            var sb = new StringBuilder();
            foreach (var kv in f) sb.Append(sb.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(kv.Key)).Append('=').Append(HttpUtility.UrlEncode(kv.Value));
            return Send(page, Encoding.UTF8.GetBytes(sb.ToString()), "application/x-www-form-urlencoded");
        }

        public string Post(string page, string html, IDictionary<string, string> set)
        {
            return Encoding.UTF8.GetString(PostData(page, html, set));
        }

        /// <summary>
        /// Builds a multipart body by hand. The named button gets the value "x", which is how a
        /// WebForms page learns which button was pressed. The boundary is a GUID's 32 hex digits,
        /// so it will not occur in the fields. Field values are written unencoded, the file part is
        /// always labelled as a spreadsheet whatever fileName says, and the closing boundary ends
        /// in "--".
        /// </summary>
        public byte[] Upload(string page, string html, string button, string fileField, byte[] file, string fileName = "Items.xls")
        {
            var f = Fields(html);
            f[button] = "x";
            string b = Guid.NewGuid().ToString("N");
            var ms = new MemoryStream();
            Action<string> w = s => { byte[] x = Encoding.UTF8.GetBytes(s); ms.Write(x, 0, x.Length); };
            foreach (var kv in f) w("--" + b + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
            w("--" + b + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/vnd.ms-excel\r\n\r\n");
            ms.Write(file, 0, file.Length);
            w("\r\n--" + b + "--\r\n");
            return Send(page, ms.ToArray(), "multipart/form-data; boundary=" + b);
        }
    }

    /// <summary>
    /// xUnit runs test classes of one collection one after another, so these database-writing tests
    /// do not interleave with others in "Database".
    /// </summary>
    [Collection("Database")]
    public class DataGridTests : IClassFixture<DataGridHost>
    {
        const string Page = "ViewPage.aspx?viewpage=100";
        readonly Browser browser;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh Browser with no
        /// cookies and no user agent; the fixture itself is built once for the class.
        /// </summary>
        public DataGridTests(DataGridHost host)
        {
            // the user's grid settings (sorting, filters) are kept between requests: each test starts without them
            DataGridHost.Sql("DELETE FROM susers_vf WHERE query IN (100, 101); DELETE FROM susers_vfc WHERE query IN (100, 101);");
            browser = new Browser(host.Url);
        }

        /// <summary>
        /// Strips select and script blocks first, because filter lists and scripts contain item
        /// names that would make a name look present in the grid. It then turns the remaining tags
        /// into spaces, leaving only cell text.
        /// </summary>
        static string Grid(string html)
        {
            return Regex.Replace(Regex.Replace(html, "<select.*?</select>|<script.*?</script>", "", RegexOptions.Singleline), "<[^>]+>", " ");
        }

        [Fact]
        public void FilterOfAColumnListsOnlyTheMatchingRecords()
        {
            // The unfiltered grid must show Carrot; otherwise its absence after filtering would
            // prove nothing.
            string html = browser.Get(Page);
            Assert.Contains("Carrot", Grid(html));
            // Finds the filter list of the Kind column as the select whose own options reach
            // "Vegetable"; the tempered token keeps the match from running past the end of the
            // select.
            string kind = Regex.Match(html, "<select name=\"([^\"]*)\"[^>]*>(?:(?!</select>).)*Vegetable", RegexOptions.Singleline).Groups[1].Value;

            // In a C# string \b is a backspace character, so the posted item is "4", a backspace,
            // then "Fruit", in the same form as the list's option values. An empty btRefresh entry
            // marks that button as pressed.
            html = browser.Post(Page, html, new Dictionary<string, string> { { kind, "4\bFruit" }, { "C0$btRefresh", "" } });
            string grid = Grid(html);
            Assert.Contains("Apple", grid);
            Assert.Contains("Pear", grid);
            Assert.DoesNotContain("Carrot", grid);
        }

        [Fact]
        public void FilterOfANumberColumnInSequencesListsAllItsValuesWhenTheyOutnumberItsLimit()
        {
            // three amounts (5, 12 or 13 after the Excel test, 7) over a limit of two, in a browser without AJAX lists: the values
            // come from the database, each its own item since none follows another
            DataGridHost.Sql("UPDATE scolumns SET filtergroup = 2, filterrpp = 2 WHERE id = 1002");
            try
            {
                browser.UserAgent = "Opera/9.80 (J2ME/MIDP; Opera Mini/9.80)";
                // Cuts the page from the amount column's list initialiser (query 100, column 1002)
                // to the end of its select, so only that list's options are read.
                string amount = Regex.Match(browser.Get(Page), "ddl_InitAjax\\(this, 0, 100, 1002,.*?</select>", RegexOptions.Singleline).Value;
                // Ordering by amount makes a numeric order, for example "5,7,12". The page's
                // values must appear in that same order, each on its own.
                Assert.Equal(DataGridHost.Sql("SELECT GROUP_CONCAT(DISTINCT amount ORDER BY amount) FROM ng_items").ToString(),
                    string.Join(",", Regex.Matches(amount, "value=\"4\b(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value)));
            }
            finally { DataGridHost.Sql("UPDATE scolumns SET filtergroup = NULL, filterrpp = NULL WHERE id = 1002"); }
        }

        [Fact]
        public void FilterValuesFollowTheGridsQueryAndNotAConditionInTheRequest()
        {
            string html = browser.Get(Page);
            // The sixth argument of the name column's list initialiser is passed back to
            // Filters.aspx as gcid.
            string gcid = Regex.Match(html, "ddl_InitAjax\\(this, 0, 100, 1001, -1, (\\d+),").Groups[1].Value;
            // The condition sent restricts the query to Vegetable; Apple and Pear being listed
            // shows that the page ignores it.
            string values = browser.Get("Filters.aspx?qid=100&cid=1001&gcid=" + gcid + "&type=DataGrid&condition=" + HttpUtility.UrlEncode(" AND ng_items.kind = 'Vegetable'"));
            Assert.Contains(">Apple</OPTION>", values);
            Assert.Contains(">Pear</OPTION>", values);
        }

        [Theory]
        [InlineData(Page, "DataGrid_SortOrder.aspx?qid=100&form=100&hfvalue=C0_h4")]
        [InlineData("ViewPage.aspx?viewpage=102", "Tree_SortOrder.aspx?qid=101&form=100&hfvalue=C0_h4")]
        public void SortOrderLoadsOnlyTheQueryThatItsGridOrTreeWrote(string page, string sortOrder)
        {
            // the popup's hidden field takes the opener's query attribute; an edited one loads nothing
            string query = HttpUtility.HtmlDecode(Regex.Match(browser.Get(page), "<h4 id=\"C0_h4\" query=\"([^\"]*)\"").Groups[1].Value);
            string html = browser.Get(sortOrder);
            // HfValue1$hf carries the query to load, and ddl picks the name column. The button is
            // an image, so the press is sent as its click coordinates, bt.x and bt.y, which Fields
            // leaves out.
            Func<string, string> load = q => browser.Post(sortOrder, html, new Dictionary<string, string> { { "HfValue1$hf", q }, { "ddl", "name" }, { "bt.x", "1" }, { "bt.y", "1" } });
            Assert.Contains(">Carrot</option>", load(query));
            // Changing one ASC to DESC makes a query that the grid did not write.
            Assert.DoesNotContain(">Carrot</option>", load(query.Replace(" ASC,", " DESC,")));
        }

        [Fact]
        public void ColumnHeaderSortsAndASecondClickTurnsTheOrder()
        {
            string html = browser.Get(Page);
            // The header link's postback target sits in HTML-encoded quotes (&#39;), and the
            // capture stops at the first ampersand.
            string amount = Regex.Match(html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\"><nobr>Amount").Groups[1].Value;
            html = browser.Post(Page, html, new Dictionary<string, string> { { "__EVENTTARGET", amount } });
            // Amounts 5, 7 and 12 put the records in the order Apple, Pear, Carrot. A value of 13
            // for Carrot keeps the same order.
            Assert.Matches(new Regex("Apple.*Pear.*Carrot", RegexOptions.Singleline), Grid(html));
            // Posts the page just returned, so the second click carries the state left by the
            // first.
            html = browser.Post(Page, html, new Dictionary<string, string> { { "__EVENTTARGET", amount } });
            Assert.Matches(new Regex("Carrot.*Pear.*Apple", RegexOptions.Singleline), Grid(html));
        }

        [Fact]
        public void HistoryPartOnTheGridsQueryLeavesTheGridsColumnsAlone()
        {
            // the second request reads the user's saved columns, which the grid and the history part share
            browser.Get("ViewPage.aspx?viewpage=101");
            // Only the second visit reads back the column settings saved by the first, which is
            // where a history part sharing the query could break the grid.
            string grid = Grid(browser.Get("ViewPage.aspx?viewpage=101"));
            Assert.DoesNotContain("Unknown column", grid);
            Assert.Contains("Carrot", grid);
        }

        [Fact]
        public void RestoreOfADeletedRecordFromItsHistoryBringsItBackUnderItsId()
        {
            // a deleted record: no row, its history row marked deleted
            DataGridHost.Sql("INSERT INTO ng_items_history (`date`, userid, changedid, created, deleted, pform, pid, userid2, name, amount) VALUES (NOW(), 'Administrator', 90, 'x', 'x', 0, 0, 1, 'Quince', 9)");
            try
            {
                string html = browser.Get("ViewPage.aspx?viewpage=101");
                // The restore script names the part's client id (joined with _) and the history
                // row's id; the post then uses the same prefix joined with $, the form WebForms
                // uses for names.
                Match restore = Regex.Match(html, "el\\('(\\w+)_hfRestore'\\)\\.value = (\\d+)");
                string part = restore.Groups[1].Value;
                browser.Post("ViewPage.aspx?viewpage=101", html, new Dictionary<string, string> { { part + "$hfRestore", restore.Groups[2].Value }, { part + "$btRestore", "" } });
                // CONCAT_WS joins name and amount with |, so a single scalar checks both. It is
                // null if no row with id 90 exists.
                Assert.Equal("Quince|9", DataGridHost.Sql("SELECT CONCAT_WS('|', name, amount) FROM ng_items WHERE id = 90"));
            }
            finally { DataGridHost.Sql("DELETE FROM ng_items WHERE id = 90; DELETE FROM ng_items_history WHERE changedid = 90"); }
        }

        [Fact]
        public void ImportOfAnExcelFileAddsItsRowsWithTheirHistory()
        {
            // A one-sheet workbook: row 0 is the header row, Name and Amount, and row 1 is Plum
            // with 3.
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("Name");
            sheet.GetRow(0).CreateCell(1).SetCellValue("Amount");
            sheet.CreateRow(1).CreateCell(0).SetCellValue("Plum");
            sheet.GetRow(1).CreateCell(1).SetCellValue(3);
            var file = new MemoryStream();
            book.Write(file);
            const string import = "DataGrid_Import.aspx?qid=100&pform=0&pid=0";
            try
            {
                // The import runs in three posts: upload the file, go to the column mapping with
                // Next, then Import.
                string html = Encoding.UTF8.GetString(browser.Upload(import, browser.Get(import), "btUpload", "file", file.ToArray()));
                html = browser.Post(import, html, new Dictionary<string, string> { { "btNext", "Next" } });
                browser.Post(import, html, new Dictionary<string, string> { { "btNext", "Import" } });
                Assert.Equal("3", DataGridHost.Sql("SELECT amount FROM ng_items WHERE name = 'Plum'").ToString());
                // The history row found by the new record's id shows that the import also writes
                // history.
                Assert.Equal("3", DataGridHost.Sql("SELECT amount FROM ng_items_history WHERE changedid = (SELECT id FROM ng_items WHERE name = 'Plum')").ToString());
            }
            finally { DataGridHost.Sql("DELETE FROM ng_items WHERE name = 'Plum'"); }
        }

        [Fact]
        public void ImportOfAnXmlFileThatADataSetCannotReadAddsItsRows()
        {
            // no XML declaration, and an element with text beside the attribute of the same name: the page reads it node by node
            byte[] file = Encoding.UTF8.GetBytes("<items><item name=\"Fig\" amount=\"4\"><name>Fig</name></item></items>");
            const string import = "DataGrid_Import.aspx?qid=100&pform=0&pid=0";
            try
            {
                string html = Encoding.UTF8.GetString(browser.Upload(import, browser.Get(import), "btUpload", "file", file, "Items.xml"));
                // ddlTable picks the item element as the table to import.
                html = browser.Post(import, html, new Dictionary<string, string> { { "ddlTable", "item" }, { "btNext", "Next" } });
                // the lists beside the form's columns, after (ID), (ID2), (PID), (PID2) and (PForm): Name, then Amount
                var lists = Regex.Matches(html, "<select name=\"([^\"]*\\$ddl)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                browser.Post(import, html, new Dictionary<string, string> { { lists[5], "item.name" }, { lists[6], "item.amount" }, { "btNext", "Import" } });
                // Convert.ToString turns a missing row (null) into an empty string, so the
                // assertion fails with a message instead of throwing.
                Assert.Equal("4", Convert.ToString(DataGridHost.Sql("SELECT amount FROM ng_items WHERE name = 'Fig'")));
            }
            finally { DataGridHost.Sql("DELETE FROM ng_items WHERE name = 'Fig'"); }
        }

        // An attachment cell holds a stored file's path and name, as the XML export writes them: the file is stored
        // again for the imported row. A path outside the Files folder is passed over.
        [Theory]
        [InlineData("Items.xml")]
        [InlineData("Items.xls")]
        public void ImportTakesAnAttachmentFromTheFilesFolderAndFromNoOtherFolder(string name)
        {
            // The insert and LAST_INSERT_ID share one call because Sql opens a new connection each
            // time.
            string id = DataGridHost.Sql("INSERT INTO sfiles (filename, type) VALUES ('note.txt', 'text/plain'); SELECT LAST_INSERT_ID()").ToString();
            // The stored file lies in the Files folder under its sfiles id; the other lies in
            // Templates, outside that folder.
            string stored = Root + "/Files/" + id + ".txt", beside = Root + "/Templates/DataGridTests.txt";
            File.WriteAllText(stored, "stored");
            File.WriteAllText(beside, "beside");
            // Each attachment cell holds a path, a tab, then the file name; the XML file and the
            // workbook are built from this same array.
            string[,] rows = { { "Name", "File" }, { "Quince", stored + "\tnote.txt" }, { "Medlar", beside + "\tnote.txt" } };
            byte[] file = Encoding.UTF8.GetBytes("<items><item><Name>Quince</Name><File>" + rows[1, 1] + "</File></item><item><Name>Medlar</Name><File>" + rows[2, 1] + "</File></item></items>");
            if (name.EndsWith(".xls"))
            {
                var book = new HSSFWorkbook();
                var sheet = book.CreateSheet("Sheet1");
                // GetRow returns null for a row not yet made, so each row is created once, at its
                // first column.
                for (int r = 0; r < 3; r++) for (int c = 0; c < 2; c++) (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r, c]);
                var ms = new MemoryStream();
                book.Write(ms);
                file = ms.ToArray();
            }
            const string import = "DataGrid_Import.aspx?qid=100&pform=0&pid=0";
            try
            {
                string html = Encoding.UTF8.GetString(browser.Upload(import, browser.Get(import), "btUpload", "file", file, name));
                html = browser.Post(import, html, new Dictionary<string, string> { { "btNext", "Next" } });
                browser.Post(import, html, new Dictionary<string, string> { { "btNext", "Import" } });
                object copy = DataGridHost.Sql("SELECT file1 FROM ng_items WHERE name = 'Quince'");
                // file1 of the imported row names a new stored file, and its content shows it was
                // copied from the Files folder file.
                Assert.Equal("stored", File.ReadAllText(Root + "/Files/" + copy + ".txt"));
                // A null file1 shows that the attachment outside the Files folder was passed over.
                Assert.Equal(DBNull.Value, DataGridHost.Sql("SELECT file1 FROM ng_items WHERE name = 'Medlar'"));
            }
            finally
            {
                // Deletes every stored file from the test's own id up to the highest id, which
                // also covers the copies the import stored.
                for (int i = int.Parse(id), n = Convert.ToInt32(DataGridHost.Sql("SELECT MAX(id) FROM sfiles")); i <= n; i++) File.Delete(Root + "/Files/" + i + ".txt");
                File.Delete(beside);
                // Removes the sfiles rows from the test's own id upwards and both imported
                // records.
                DataGridHost.Sql("DELETE FROM sfiles WHERE id >= " + id + "; DELETE FROM ng_items WHERE name IN ('Quince', 'Medlar')");
            }
        }

        [Fact]
        public void PrintButtonFillsTheTemplateWithTheGridsRows()
        {
            string html = browser.Get(Page);
            // The Print button is found by its value, and its name is then posted as pressed.
            string print = Regex.Match(html, "<input type=\"submit\" name=\"([^\"]*)\" value=\"Print\"").Groups[1].Value;
            html = browser.Post(Page, html, new Dictionary<string, string> { { print, "Print" } });
            // The link's query string is HTML-encoded in the href, so &amp; must become & before
            // the GET.
            string url = HttpUtility.HtmlDecode(Regex.Match(html, "href=\"(Print\\.aspx\\?[^\"]*)\"").Groups[1].Value);
            // The rows follow query 100's sort on the name column, Apple, Carrot then Pear, each
            // filled into the template's table row.
            Assert.Contains("<tr><td>Apple</td><td>5</td></tr><tr><td>Carrot</td><td>12</td></tr><tr><td>Pear</td><td>7</td></tr>", browser.Get(url));
        }

        [Fact]
        public void ExcelExportReadsBackWithTheGridsCellsAndImportsAChangedCell()
        {
            string html = browser.Get(Page);
            string query = HttpUtility.HtmlDecode(Regex.Match(html, "<h4 id=\"C0_h4\" query=\"([^\"]*)\"").Groups[1].Value);
            // The export address sits inside a script call and ends where the encoded quote
            // begins.
            string excel = HttpUtility.HtmlDecode(Regex.Match(html, "DataGrid_Excel\\.aspx\\?.*?(?=&#39;)").Value);
            // Posting the grid's own query with OK returns the workbook bytes rather than a page.
            byte[] xls = browser.PostData(excel, browser.Get(excel), new Dictionary<string, string> { { "HfValue1$hf", query }, { "btOK", "OK" } });
            Assert.Equal("application/vnd.ms-excel", browser.ContentType);
            var book = new HSSFWorkbook(new MemoryStream(xls));
            var sheet = book.GetSheetAt(0);
            // The export puts the header on row 1 at columns 1 to 4 and the first record on row 2,
            // so records start at row 2 and column 1.
            Assert.Equal(new[] { "Name", "Amount", "Date", "Kind" }, new[] { 1, 2, 3, 4 }.Select(c => sheet.GetRow(1).GetCell(c).StringCellValue));
            Assert.Equal("Apple", sheet.GetRow(2).GetCell(1).StringCellValue);
            Assert.Equal(5, sheet.GetRow(2).GetCell(2).NumericCellValue);
            Assert.Equal(new DateTime(2026, 1, 10), sheet.GetRow(2).GetCell(3).DateCellValue);
            Assert.Equal("Fruit", sheet.GetRow(2).GetCell(4).StringCellValue);
            Assert.Equal(new[] { "Carrot", "Pear" }, new[] { 3, 4 }.Select(r => sheet.GetRow(r).GetCell(1).StringCellValue));
            // a query that its grid did not write exports nothing
            browser.PostData(excel, browser.Get(excel), new Dictionary<string, string> { { "HfValue1$hf", query.Replace(" ASC,", " DESC,") }, { "btOK", "OK" } });
            // Any other content type shows that no workbook was sent for the edited query.
            Assert.NotEqual("application/vnd.ms-excel", browser.ContentType);

            // Row 3, column 2 is Carrot's amount; the edited workbook then goes back through the
            // export page's own upload button.
            sheet.GetRow(3).GetCell(2).SetCellValue(13);
            var changed = new MemoryStream();
            book.Write(changed);
            browser.Upload(excel, browser.Get(excel), "btUpload", "file", changed.ToArray());
            Assert.Equal("13", DataGridHost.Sql("SELECT amount FROM ng_items WHERE name = 'Carrot'").ToString());
            // The newest history row for Carrot must carry the new amount, showing that an update
            // from a workbook also writes history.
            Assert.Equal("13", DataGridHost.Sql("SELECT amount FROM ng_items_history WHERE changedid = (SELECT id FROM ng_items WHERE name = 'Carrot') ORDER BY id DESC LIMIT 1").ToString());
        }
    }
}
