/*
 * Drives the web app's record form end to end over HTTP. Each test gets its own form rows and
 * empty tables from the constructor, fetches a page with Get, posts it back through Post as a
 * browser would, and then checks the database, the files or the returned HTML. Send keeps one
 * cookie container and remembers the charset of the last response, so a page must be read before
 * it is posted: Post encodes its values in that charset. Scalar and Execute open a fresh
 * connection on each call. Dispose stops the host and removes the rights row only if the
 * constructor added it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MySqlConnector;
using Xunit;

namespace Tests
{
    // The record form (Form.aspx) on the host, as a browser posts it: a form of system-table rows
    // (a required text, a number, a date, a combo box, a multi-line text, a decimal number and a file) over a
    // table of its own, and a second form with its text and number for a linked server to synchronise
    // into, in the database of Config/ConnectionString.txt, with an administrator session (a
    // susers_rights row putting the anonymous user 2 into group 1, taken out again after). The host
    // starts on a free port; it runs once first when the system tables are still missing, so the form's
    // rows are there before the app reads them.
    [Collection("Database")]
    public class RecordFormTests : IDisposable
    {
        /// <summary>
        /// The record form's id; FormId + 1 is the linked form, and rows for both ids are deleted
        /// and inserted again on every construction.
        /// </summary>
        const int FormId = 9100;
        static readonly string Repo = WebHostTests.Repo;
        /// <summary>
        /// Read from the app's own config file, so the tests and the host work on the same
        /// database.
        /// </summary>
        static readonly string ConnectionString = File.ReadAllText(Path.Combine(Repo, "012_DravaTor/src/DravaTor/Config/ConnectionString.txt")).Trim();
        readonly CookieContainer cookies = new CookieContainer();
        readonly int port;
        /// <summary>
        /// True only when this instance inserted the susers_rights row, so Dispose deletes it only
        /// then and a row that was already there stays.
        /// </summary>
        readonly bool administrator;
        // as a browser: the form is posted in the charset of the page it came from (ISO-8859-1 without one)
        Encoding charset = Encoding.UTF8;

        /// <summary>
        /// Runs one query on its own connection and returns the first column of the first row;
        /// MySQL gives COUNT(*) as a 64-bit integer, which is why assertions compare counts with 1L
        /// and 0L.
        /// </summary>
        static object Scalar(string sql)
        {
            using (var conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                return new MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs the statements in order on one connection, so each statement sees the rows of the
        /// ones before it.
        /// </summary>
        static void Execute(params string[] sqls)
        {
            using (var conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                foreach (string sql in sqls)
                    new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public RecordFormTests()
        {
            // The start port falls in 20000–39999, and the loop moves up until both the port and
            // port + 1000 report free.
            port = 20000 + new Random().Next(20000);
            while (!WebHostTests.Free(port) || !WebHostTests.Free(port + 1000)) port++;
            // When scolumns is missing, a first host run serving Default.aspx creates the system
            // tables; that host is stopped so the later start reads the form rows inserted below.
            if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'scolumns'")) == 0)
            {
                WebHostTests.Host(port.ToString());
                Get("Default.aspx");
                WebHostTests.Host("stop " + port);
            }
            // A count of zero means user 2 is not yet in group 1, so the row is added here and the
            // flag tells Dispose to take it out.
            administrator = Convert.ToInt32(Scalar("SELECT COUNT(*) FROM susers_rights WHERE userid = 2 AND groupid = 1")) == 0;
            if (administrator) Execute("INSERT INTO susers_rights (userid, groupid) VALUES (2, 1)");
            // Data columns shared by the form's table and its history table; their names match the
            // dbname of each scolumns row below.
            const string data = "name varchar(50), amount int, date1 datetime, kind varchar(50), note longtext, price double, file1 int";
            // Completes a stables VALUES tuple from app onward: app 1, system 'False', sortid
            // 1000, then 21 settings set to 'False', '' or 0, and the closing parenthesis.
            const string form = ", 1, 'False', 1000, 'False', 'False', 'False', 'False', 'False', '', '', '', 'False', '', 0, 'False', 'False', 0, 'False', 'False', 'False', 'False', 'False', 'False', 'False')";
            // The list starts with "form", so Substring(4) leaves ", name, dbname, ..." for the
            // copy at the end of the inserts.
            const string columns = "form, name, dbname, type, sortid, validation, requiredfield, maxlength, width, `rows`, visible, hidden, readonly, system, values_type, val, def, default_type, alignment, snaptoprevious, editmode";
            // Old rows of both forms go first, because stables ids are given explicitly. The last
            // statement copies the rows with sortid below 3 (Name and Amount) to the linked form,
            // e.g. SELECT 9101, name, dbname, ... FROM scolumns WHERE form = 9100 AND sortid < 3.
            Execute("DELETE FROM stables WHERE id IN (" + FormId + ", " + (FormId + 1) + ")", "DELETE FROM scolumns WHERE form IN (" + FormId + ", " + (FormId + 1) + ")",
                "INSERT INTO stables (id, name, dbname, app, system, sortid, allowdelete, denyhistory, hideback, hidedelete, hidesave, javascript, javascript_back, javascript_delete, newrecord, nrtext, nrtype, saveonly, useview, indexpid, disablejavascript, denyonafterdelete, denyonafterload, denyonaftersave, denyonbeforedelete, denyonbeforeopen, denyonbeforesave)"
                + " VALUES (" + FormId + ", 'Contacts', 'recordformtest'" + form + ", (" + (FormId + 1) + ", 'Remote contacts', 'recordformtest2'" + form,
                "INSERT INTO scolumns (" + columns + ") VALUES"
                + " (" + FormId + ", 'Name', 'name', 'TextBox', 1, 'String', 'True', 50, 200, 1, 'True', 'False', 'False', 'False', NULL, NULL, '', 0, 0, 'False', 'False'),"
                + " (" + FormId + ", 'Amount', 'amount', 'TextBox', 2, 'Integer', 'False', 10, 80, 1, 'True', 'False', 'False', 'False', NULL, NULL, '', 0, 0, 'False', 'False'),"
                + " (" + FormId + ", 'Date', 'date1', 'TextBox', 3, 'Date', 'False', 10, 80, 1, 'True', 'False', 'False', 'False', NULL, NULL, '', 0, 0, 'False', 'False'),"
                + " (" + FormId + ", 'Kind', 'kind', 'ComboBox', 4, NULL, 'False', 50, 120, 1, 'True', 'False', 'False', 'False', 0, 'Customer;Supplier', '', 0, 0, 'False', 'False'),"
                + " (" + FormId + ", 'Note', 'note', 'TextArea', 5, NULL, 'False', NULL, 300, 5, 'True', 'False', 'False', 'False', NULL, NULL, '', 0, 0, 'False', 'False'),"
                + " (" + FormId + ", 'Price', 'price', 'TextBox', 6, 'Double', 'False', 20, 80, 1, 'True', 'False', 'False', 'False', NULL, NULL, '', 0, 0, 'False', 'False'),"
                + " (" + FormId + ", 'File', 'file1', 'File', 7, NULL, 'False', NULL, NULL, 1, 'True', 'False', 'False', 'False', NULL, NULL, '', 0, 0, 'False', 'False')",
                "INSERT INTO scolumns (" + columns + ") SELECT " + (FormId + 1) + columns.Substring(4) + " FROM scolumns WHERE form = " + FormId + " AND sortid < 3");
            // xUnit builds a new instance for each test, so both tables are recreated empty every
            // time; the tests depend on this when they read "SELECT id FROM recordformtest" as a
            // single row.
            foreach (string table in new[] { "recordformtest", "recordformtest2" })
                Execute("DROP TABLE IF EXISTS " + table, "DROP TABLE IF EXISTS " + table + "_history",
                    "CREATE TABLE " + table + " (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, `system` varchar(5), pform int, pid int, userid int, id2 int, pid2 int, " + data + ")",
                    "CREATE TABLE " + table + "_history (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, `date` datetime, userid varchar(250), changedid int, created varchar(10), deleted varchar(10), pform int, pid int, userid2 int, " + data + ")");
            // Started only after the rows and tables exist, so the app reads the finished form.
            WebHostTests.Host(port.ToString());
        }

        public void Dispose()
        {
            WebHostTests.Host("stop " + port);
            if (administrator) Execute("DELETE FROM susers_rights WHERE userid = 2 AND groupid = 1");
        }

        /// <summary>
        /// Sends a POST when form is not null and a GET otherwise; the body is already URL-encoded,
        /// so its UTF-8 bytes are plain ASCII.
        /// </summary>
        string Send(string page, string form)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/" + page);
            request.CookieContainer = cookies;
            request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64; rv:109.0) Gecko/20100101 Firefox/115.0";
            if (form != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            // The reader decodes with the response's declared charset and stores it in charset, so
            // the next Post encodes its values as this page would be posted.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), charset = Encoding.GetEncoding(response.CharacterSet)))
                return reader.ReadToEnd();
        }

        string Get(string page) { return Send(page, null); }

        // Posts the page back as a browser does: its hidden and text fields, its text areas (without the
        // leading newline), the selected option of each list, the given values, and the clicked button.
        string Post(string page, string html, string button, IDictionary<string, string> values)
        {
            // Later sources overwrite earlier ones of the same name: inputs, text areas, lists,
            // then the given values, then the button.
            var fields = new Dictionary<string, string>();
            // Submit, image, checkbox and radio inputs are left out, so only the clicked button is
            // posted. An input without a value attribute posts "" because the failed match's group
            // is empty.
            foreach (Match m in Regex.Matches(html, "<input [^>]*?name=\"([^\"]+)\"[^>]*>"))
                if (!Regex.IsMatch(m.Value, "type=\"(submit|image|checkbox|radio)\""))
                    fields[HttpUtility.HtmlDecode(m.Groups[1].Value)] = HttpUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            // Singleline lets the text span lines, and \r?\n drops the newline right after the
            // opening tag, e.g. "<textarea ...>\r\none\r\ntwo</textarea>" posts "one\r\ntwo".
            foreach (Match m in Regex.Matches(html, "<textarea [^>]*?name=\"([^\"]+)\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
                fields[HttpUtility.HtmlDecode(m.Groups[1].Value)] = HttpUtility.HtmlDecode(m.Groups[2].Value);
            // Only an option written as selected="selected" followed by its value counts; a list
            // with none posts an empty value.
            foreach (Match m in Regex.Matches(html, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
                fields[HttpUtility.HtmlDecode(m.Groups[1].Value)] = HttpUtility.HtmlDecode(Regex.Match(m.Value, "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value);
            foreach (var v in values) fields[v.Key] = v.Value;
            // The clicked button is posted by name with a dummy value, which is how the page tells
            // btSave from C6$btNew or Login1$bt.
            fields[button] = "x";
            var form = new StringBuilder();
            // Names are URL-encoded in UTF-8 and values in the page's charset, e.g. "C0$tb"
            // becomes C0%24tb, and "ü" becomes %c3%bc in UTF-8 but %fc in ISO-8859-1.
            foreach (var f in fields) form.Append(form.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(f.Key)).Append('=').Append(HttpUtility.UrlEncode(f.Value, charset));
            return Send(page, form.ToString());
        }

        /// <summary>
        /// Values for the first four controls of form FormId: Name, Amount, a date as
        /// day.month.year (so "14.12.2026" is stored as 2026-12-14), and the Kind combo's list set
        /// to Supplier.
        /// </summary>
        static Dictionary<string, string> Values(string name, string amount)
        {
            return new Dictionary<string, string> { { "C0$tb", name }, { "C1$tb", amount }, { "C2$tb", "14.12.2026" }, { "C3$cb$ddl", "Supplier" } };
        }

        /// <summary>
        /// The first save inserts a row plus one history row marked created = 'x'. The edit on the
        /// &amp;id= page posts back the loaded fields with only the amount changed, and adds a
        /// history row holding amount 43 and a NULL name.
        /// </summary>
        [Fact]
        public void SavingARecordWritesItsRowAndItsHistoryRowAndAnEditAddsOne()
        {
            string page = "Form.aspx?form=" + FormId;
            Post(page, Get(page), "btSave", Values("Alice", "42"));
            // CONCAT_WS joins name, amount, date and kind with the count of matching history rows;
            // the trailing 1 is that count.
            Assert.Equal("Alice|42|2026-12-14|Supplier|1", Scalar("SELECT CONCAT_WS('|', name, amount, DATE(date1), kind, (SELECT COUNT(*) FROM recordformtest_history WHERE changedid = recordformtest.id AND created = 'x' AND amount = 42)) FROM recordformtest"));

            page += "&id=" + Scalar("SELECT id FROM recordformtest");
            Post(page, Get(page), "btSave", new Dictionary<string, string> { { "C1$tb", "43" } });
            // 43|2: the row now has amount 43, and the history table has both rows.
            Assert.Equal("43|2", Scalar("SELECT CONCAT_WS('|', amount, (SELECT COUNT(*) FROM recordformtest_history)) FROM recordformtest"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM recordformtest_history WHERE amount = 43 AND name IS NULL"));
        }

        /// <summary>
        /// The record saved is the one the URL's id names: Alice's edit page posts Bob's id in hfID
        /// with amount 3, and only Alice changes, giving "Alice:3 Bob:2".
        /// </summary>
        [Fact]
        public void AnEditSavesTheRecordOfThePageWhateverRecordIdIsPostedBack()
        {
            string page = "Form.aspx?form=" + FormId;
            Post(page, Get(page), "btSave", Values("Alice", "1"));
            Post(page, Get(page), "btSave", Values("Bob", "2"));
            object alice = Scalar("SELECT id FROM recordformtest WHERE name = 'Alice'"), bob = Scalar("SELECT id FROM recordformtest WHERE name = 'Bob'");
            page += "&id=" + alice;
            Post(page, Get(page), "btSave", new Dictionary<string, string> { { "hfID", bob.ToString() }, { "C1$tb", "3" } });
            Assert.Equal("Alice:3 Bob:2", Scalar("SELECT GROUP_CONCAT(name, ':', amount ORDER BY name SEPARATOR ' ') FROM recordformtest"));
        }

        [Fact]
        public void ARecordSavedOnALinkedFormReachesTheRemoteFormAndItsEditFollows()
        {
            // the host is its own linked server; the synchronisation password is stored as Portal_Modify stores it
            byte[] key = UserTests.Key("key_Password");
            // The same encrypted string goes into scompanies and into the linked server row, and
            // url is this host, so the host synchronises into itself.
            string password = DravaTor.Security.Encrypt("synchro", key), url = "http://127.0.0.1:" + port + "/";
            // Kept so the finally can restore them; a value that is not a string (DBNull) is
            // written back as NULL.
            object oldSynchro = Scalar("SELECT synchro FROM scompanies WHERE id = 1"), old = Scalar("SELECT synchropassword FROM scompanies WHERE id = 1");
            // synchronisation on (a Portal_Modify save of another test may have turned it off), an empty queue,
            // and its lock free (a host stopped while its queue waited after an error keeps it)
            Execute("UPDATE scompanies SET synchro = 'True', synchropassword = '" + password + "' WHERE id = 1", "DELETE FROM ssynchronization", "UPDATE stables_lock SET `lock` = 'False' WHERE id = -1",
                "DELETE FROM slinkedservers WHERE id = " + FormId, "DELETE FROM slinks WHERE id = " + FormId, "DELETE FROM slinkedcolumns WHERE link = " + FormId,
                "INSERT INTO slinkedservers (id, name, url, intraneturl, password, language) VALUES (" + FormId + ", 'Self', '" + url + "', '" + url + "', '" + password + "', 'en')",
                "INSERT INTO slinks (id, form, lform, lformdbname, lserver, sortid) VALUES (" + FormId + ", " + FormId + ", " + (FormId + 1) + ", 'recordformtest2', " + FormId + ", 1000)",
                "INSERT INTO slinkedcolumns (columnid, link, linkedcolumn, linkedcolumn_dbname) SELECT a.id, " + FormId + ", b.id, b.dbname FROM scolumns a JOIN scolumns b ON b.form = " + (FormId + 1) + " AND b.dbname = a.dbname WHERE a.form = " + FormId);
            // The link maps form FormId to form FormId + 1 (table recordformtest2) on server
            // FormId. slinkedcolumns pairs columns with equal dbname, so only name and amount are
            // linked, the second form having just those two.
            try
            {
                string page = "Form.aspx?form=" + FormId;
                // The first pass saves a new record with 42; the second edits it to 43 on the &id=
                // page set at the end of the first pass.
                foreach (string amount in new[] { "42", "43" })
                {
                    Post(page, Get(page), "btSave", Values("Alice", amount));
                    // Polls once a second, for at most 60 seconds, until ssynchronization is
                    // empty; on timeout the assertion below still runs.
                    for (int i = 0; i < 60 && Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ssynchronization")) != 0; i++) System.Threading.Thread.Sleep(1000);
                    // The remote row is found by the local id, so synchronisation carries the id
                    // along with name and amount.
                    Assert.Equal("Alice|" + amount, Scalar("SELECT CONCAT_WS('|', name, amount) FROM recordformtest2 WHERE id = (SELECT id FROM recordformtest)"));
                    page = "Form.aspx?form=" + FormId + "&id=" + Scalar("SELECT id FROM recordformtest");
                }
                Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM ssynchronization"));
            }
            finally
            {
                // Restores both settings and removes the queue and link rows even after a failed
                // assertion; the stables_lock row stays free.
                Execute("UPDATE scompanies SET synchro = " + (oldSynchro is string ? "'" + oldSynchro + "'" : "NULL") + ", synchropassword = " + (old is string ? "'" + old + "'" : "NULL") + " WHERE id = 1", "DELETE FROM ssynchronization", "DELETE FROM slinkedservers WHERE id = " + FormId,
                    "DELETE FROM slinks WHERE id = " + FormId, "DELETE FROM slinkedcolumns WHERE link = " + FormId);
            }
        }

        /// <summary>
        /// The page holds a client validator for the Name box (C0_), yet the empty name posted
        /// directly still reaches the server, which answers with an alert naming the column, and
        /// neither table gets a row.
        /// </summary>
        [Fact]
        public void AnEmptyRequiredFieldIsRefusedWithItsMessageInTheBrowserAndOnTheServerAndNothingIsSaved()
        {
            string page = "Form.aspx?form=" + FormId, form = Get(page);
            Assert.Contains("Page_Validators =  new Array(document.getElementById ('C0_", form);
            string answer = Post(page, form, "btSave", Values("", "7"));
            // \\\\r\\\\n matches the two-character escapes \r\n written inside the JavaScript
            // string, not real line breaks.
            Assert.Matches("alert2\\('[^']*\\\\r\\\\nName'\\)", answer);
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM recordformtest"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM recordformtest_history"));
        }

        [Fact]
        public void AUserMadeInTheUsersFormLogsInThroughTheLoginBoxAndTheHeaderShowsTheirName()
        {
            // Removes a user left with this login name by an earlier run, so the new row can take
            // it.
            Execute("DELETE FROM susers WHERE loginname = 'ut_header'");
            // Saves a new row through form 1 with login name ut_header and password secret, and
            // "Ann Header" as the text the header is expected to show.
            Post("Form.aspx?form=1", Get("Form.aspx?form=1"), "btSave", new Dictionary<string, string> { { "C1$tb", "Ann Header" }, { "C2$tb", "Header" }, { "C3$tb", "Ann" }, { "C6$tb", "ut_header" }, { "C7$tb", "secret" } });
            // Logs in through the Portlets login box; the session cookie in cookies carries the
            // login to the requests that follow.
            Post("Portlets.aspx", Get("Portlets.aspx"), "Login1$bt", new Dictionary<string, string> { { "Login1$cb$tb", "ut_header" }, { "Login1$tb", "secret" } });
            // Both pages are read before the cleanup, and the rows are deleted before any
            // assertion, so a failing assertion leaves no user behind.
            string header = Get("Header.aspx"), account = Get("Logout_.aspx");
            Execute("DELETE FROM sonlineusers WHERE loginname = 'ut_header'", "DELETE FROM susers WHERE loginname = 'ut_header'");
            Assert.Contains("Ann Header", header);
            Assert.Contains(">Log out</a>", header);
            // the header's Log out opens the account tabs General, Change password, Options: each panel and button in its tab's place
            Assert.Matches("id=\"Table2\"[\\s\\S]*id=\"cb_tb\"[\\s\\S]*id=\"Table3\"[\\s\\S]*id=\"tbActual\"[\\s\\S]*id=\"Table4\"[\\s\\S]*id=\"chbClearList\"[\\s\\S]*name=\"btLogin\"[\\s\\S]*name=\"btSave\"[\\s\\S]*name=\"btLogout\"", account);
        }

        [Fact]
        public void AMultiLineValuePostedBackUnchangedIsStoredUnchanged()
        {
            string page = "Form.aspx?form=" + FormId;
            var values = Values("Alice", "42");
            // The second post sends no values, so the note travels only as read back from the
            // page; Post's dropping of the leading newline keeps it from changing.
            values["C4$tb"] = "one\r\ntwo";
            Post(page, Get(page), "btSave", values);
            page += "&id=" + Scalar("SELECT id FROM recordformtest");
            Post(page, Get(page), "btSave", new Dictionary<string, string>());
            Assert.Equal("one\r\ntwo", Scalar("SELECT note FROM recordformtest"));
        }

        [Fact]
        public void NonAsciiTextIsStoredAndShownBackUnchanged()
        {
            string page = "Form.aspx?form=" + FormId;
            // Values are encoded in the page's charset, so ü, é and ▲ must come back from both the
            // database and the reloaded page's value attribute as sent.
            Post(page, Get(page), "btSave", Values("Müller café ▲", "42"));
            Assert.Equal("Müller café ▲", Scalar("SELECT name FROM recordformtest"));
            Assert.Contains("value=\"Müller café ▲\"", Get(page + "&id=" + Scalar("SELECT id FROM recordformtest")));
        }

        // An attachment's file edited in the Temp folder (its name posted in the control's second box) replaces
        // the stored file; a name that leads out of the Temp folder is passed over.
        [Fact]
        public void AnEditedFileIsTakenFromTheTempFolderAndFromNoFolderBesideIt()
        {
            string root = Path.Combine(Repo, "012_DravaTor/src/DravaTor/"), page = "Form.aspx?form=" + FormId;
            // The id of the new sfiles row comes from the SELECT, and its file lives at
            // Files/<id>.txt under the app root.
            string id = Scalar("INSERT INTO sfiles (filename, type) VALUES ('note.txt', 'text/plain'); SELECT LAST_INSERT_ID()").ToString();
            string stored = root + "Files/" + id + ".txt", beside = root + "Templates/RecordFormTests.txt";
            // The Temp subfolder holds the edited copy; beside sits in Templates, one level out of
            // Temp, as the target of the "../" name.
            Directory.CreateDirectory(root + "Temp/recordformtests");
            File.WriteAllText(stored, "stored");
            File.WriteAllText(beside, "beside");
            File.WriteAllText(root + "Temp/recordformtests/note.txt", "edited");
            try
            {
                // The second box names a path leading out of Temp, so the stored file keeps
                // "stored".
                Post(page, Get(page), "btSave", new Dictionary<string, string> { { "C0$tb", "Alice" }, { "C6$tb", id }, { "C6$tb2", "../Templates/RecordFormTests.txt" } });
                Assert.Equal("stored", File.ReadAllText(stored));
                // A name inside Temp replaces the stored file's content with "edited".
                Post(page, Get(page), "btSave", new Dictionary<string, string> { { "C0$tb", "Bob" }, { "C6$tb", id }, { "C6$tb2", "recordformtests/note.txt" } });
                Assert.Equal("edited", File.ReadAllText(stored));
            }
            finally
            {
                // Removes the row, both files and the Temp subfolder whether or not the assertions
                // passed.
                Execute("DELETE FROM sfiles WHERE id = " + id);
                File.Delete(stored);
                File.Delete(beside);
                Directory.Delete(root + "Temp/recordformtests", true);
            }
        }

        // A new file made from a template (its name posted after a tab in the control's second box) starts as a
        // copy of the template; a name that leads out of the Templates folder gives an empty file.
        [Fact]
        public void ANewFileIsCopiedFromTheTemplatesFolderAndFromNoFolderBesideIt()
        {
            string root = Path.Combine(Repo, "012_DravaTor/src/DravaTor/"), page = "Form.aspx?form=" + FormId;
            // The same name in Templates and in Temp, each with different text, shows which folder
            // a copy came from.
            File.WriteAllText(root + "Templates/RecordFormTests.txt", "template");
            File.WriteAllText(root + "Temp/RecordFormTests.txt", "beside");
            // COALESCE gives 0 when sfiles is empty, so the finally deletes every row made here
            // and no older one.
            object last = Scalar("SELECT COALESCE(MAX(id), 0) FROM sfiles");
            var files = new List<string>();
            try
            {
                foreach (string name in new[] { "RecordFormTests.txt", "../Temp/RecordFormTests.txt" })
                {
                    // Clicks the File control's New button; the tab before the name marks it as a
                    // template name in C6$tb2.
                    Post(page, Get(page), "C6$btNew", new Dictionary<string, string> { { "C6$tb2", "\t" + name } });
                    // The newest sfiles row is the file just made, stored as Files/<id>.txt.
                    files.Add(root + "Files/" + Scalar("SELECT MAX(id) FROM sfiles") + ".txt");
                }
                // The plain name copies the template; "../Temp/RecordFormTests.txt" leads out of
                // Templates and gives an empty file.
                Assert.Equal(new[] { "template", "" }, files.ConvertAll(File.ReadAllText));
            }
            finally
            {
                files.AddRange(new[] { root + "Templates/RecordFormTests.txt", root + "Temp/RecordFormTests.txt" });
                files.ForEach(File.Delete);
                Execute("DELETE FROM sfiles WHERE id > " + last);
            }
        }

        // The page's validation script (Mono's, with what the page adds to it) run by node on 12,5 and abc.
        [Fact]
        public void TheDecimalColumnTakesACommaInTheBrowsersValidationAndOnTheServer()
        {
            string page = "Form.aspx?form=" + FormId, form = Get(page);
            string script = "var window = globalThis;\n" + Get(Regex.Match(form, "src=\"/(WebResource.axd[^\"]+)\"").Groups[1].Value.Replace("&amp;", "&"))
                + "\nWebFormValidation_Initialize(window);\n" + Regex.Match(form, "^.*ToDouble.*$", RegexOptions.Multiline).Value
                + "\nconsole.log(Convert('12,5', 'Double', {}) + ' ' + Convert('abc', 'Double', {}));";
            // node is looked up on the PATH; closing standard input after the script lets it run
            // and exit.
            var node = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("node") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
            node.StandardInput.Write(script);
            node.StandardInput.Close();
            // "12,5" converts to 12.5, and "abc" gives null, i.e. it is refused.
            Assert.Equal("12.5 null", node.StandardOutput.ReadToEnd().Trim());

            var values = Values("Alice", "42");
            values["C5$tb"] = "12,5";
            // Posted from the form fetched above, so its fields and charset match that page.
            Post(page, form, "btSave", values);
            // The double column holds 12.5, and the reloaded page writes it back with a comma.
            Assert.Equal(12.5, Scalar("SELECT price FROM recordformtest"));
            Assert.Contains("value=\"12,5\"", Get(page + "&id=" + Scalar("SELECT id FROM recordformtest")));
        }
    }
}
