/*
 * Drives the administration pages of a running web host over HTTP and checks both the returned
 * HTML and the rows left in the database. Each test instance picks a port, starts the host on it,
 * loads the start page once and then puts the anonymous user into the administrators' group;
 * Dispose stops that host again. The nested Browser keeps one cookie session and builds every
 * postback from the page's own hidden inputs, so each Post or Upload is a GET of the page followed
 * by a POST to it. Sql opens a fresh connection per statement and lets tests read a single value
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Tests
{
    // Administration pages on the host (host/start.sh on a free port, the database of Config/ConnectionString.txt),
    // with the anonymous user (2) in the administrators' group (1) through a susers_rights row.
    [Collection("Database")]
    public class AdministrationTests : IDisposable
    {
        /// <summary>
        /// Shared with WebHostTests, so the connection string read below is taken from the same web
        /// root the host runs from.
        /// </summary>
        static readonly string Root = WebHostTests.Root;
        readonly string url;
        readonly int port;

        /// <summary>
        /// Reads and trims the connection string on every call, so a trailing newline in the file
        /// does not end up in it. ExecuteScalar gives the first column of the first row, or null
        /// when there is no row; for DELETE and INSERT the result is ignored.
        /// </summary>
        static object Sql(string sql)
        {
            using (var conn = new MySqlConnector.MySqlConnection(File.ReadAllText(Path.Combine(Root, "Config/ConnectionString.txt")).Trim()))
            {
                conn.Open();
                return new MySqlConnector.MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        /// <summary>
        /// Deleting first means repeated calls leave at most one rights row for user 2 in group 1,
        /// and a call with false only removes it.
        /// </summary>
        static void Administrator(bool on)
        {
            Sql("DELETE FROM susers_rights WHERE userid = 2 AND groupid = 1");
            if (on) Sql("INSERT INTO susers_rights (groupid, userid) VALUES (1, 2)");
        }

        public AdministrationTests()
        {
            // Starts at a random port from 20000 to 39999 and moves up until both that port and
            // the one 1000 above it are free, so for example 23456 is used only if 24456 is free
            // too.
            port = 20000 + new Random().Next(20000);
            while (!WebHostTests.Free(port) || !WebHostTests.Free(port + 1000)) port++;
            // The host is later stopped with "stop " and this same port number, so the two strings
            // must match.
            WebHostTests.Host(port.ToString());
            url = "http://127.0.0.1:" + port + "/";
            // Requests the start page once before the rights row is written; an error status here
            // throws and fails construction of the test class.
            new Browser(url).Get("Default.aspx");
            Administrator(true);
        }

        public void Dispose()
        {
            // Stops only the host this instance started, so each test's host lives exactly as long
            // as the test.
            WebHostTests.Host("stop " + port);
        }

        // A browser session: cookies, and postbacks that send the form's fields back with the given ones.
        class Browser
        {
            /// <summary>
            /// One container per Browser: the cookies from the GET inside Form are sent again with
            /// the following POST. A new Browser starts without cookies, which the tests use to get
            /// a fresh session.
            /// </summary>
            readonly CookieContainer cookies = new CookieContainer();
            readonly string root;
            public Browser(string root) { this.root = root; }

            /// <summary>
            /// With data null this is a GET; otherwise it POSTs the bytes with the given content
            /// type. GetResponse throws on error statuses, so a failing page fails the test instead
            /// of returning its HTML.
            /// </summary>
            string Send(string page, string type, byte[] data)
            {
                var req = (HttpWebRequest)WebRequest.Create(root + page);
                req.CookieContainer = cookies;
                if (data != null)
                {
                    req.Method = "POST";
                    req.ContentType = type;
                    using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                }
                using (var res = req.GetResponse())
                using (var r = new StreamReader(res.GetResponseStream()))
                    return r.ReadToEnd();
            }

            public string Get(string page) { return Send(page, null, null); }

            /// <summary>
            /// Collects every hidden input whose type attribute is written in double quotes and
            /// that has a name, HTML-decoding its value; an input without a value attribute gets an
            /// empty string. The given fields come as name, value pairs and overwrite hidden ones
            /// of the same name, so their count must be even or fields[i + 1] throws.
            /// </summary>
            Dictionary<string, string> Form(string page, string[] fields)
            {
                var form = new Dictionary<string, string>();
                foreach (Match m in Regex.Matches(Get(page), "<input[^>]*type=\"hidden\"[^>]*>"))
                {
                    var name = Regex.Match(m.Value, "name=\"([^\"]*)\"");
                    if (name.Success) form[name.Groups[1].Value] = HttpUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
                }
                for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
                return form;
            }

            public string Post(string page, params string[] fields)
            {
                var sb = new StringBuilder();
                // Both names and values are URL-encoded, so separators and spaces in a value
                // cannot split the body; the trailing ampersand is left in place.
                foreach (var f in Form(page, fields)) sb.Append(HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value) + "&");
                return Send(page, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(sb.ToString()));
            }

            // A multipart post of the form's fields, the given ones and one file.
            public string Upload(string page, string fileField, string path, params string[] fields)
            {
                // Every part is opened by "--b" on its own line, so the form fields come first,
                // then the file part, then the closing "--b--".
                var body = new MemoryStream();
                // Text parts go through UTF-8, while the file's bytes are written directly below
                // and so reach the server unchanged.
                Action<string> write = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
                foreach (var f in Form(page, fields))
                    write("--b\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                // Only the file's name, not its directory, is sent as the filename.
                write("--b\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + Path.GetFileName(path) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                byte[] data = File.ReadAllBytes(path);
                body.Write(data, 0, data.Length);
                write("\r\n--b--\r\n");
                return Send(page, "multipart/form-data; boundary=b", body.ToArray());
            }
        }

        [Fact]
        public void ToolsListsTablesAndDictionaryExportsAndImports()
        {
            // Tools.aspx must list susergroups_rights among its tables; posting ddl4=5 with the
            // bt4.x and bt4.y coordinates, the way an image button posts, has to lead to the
            // dictionary export page.
            var b = new Browser(url);
            Assert.Contains("<option value=\"susergroups_rights\">", b.Get("Tools.aspx"));
            Assert.Contains("Dictionary (Export)", b.Post("Tools.aspx", "ddl4", "5", "bt4.x", "1", "bt4.y", "1"));
            // The export answers with a script that opens DownloadFile.aspx with a query string,
            // not with the file itself.
            Assert.Matches("jsOpen\\('DownloadFile\\.aspx\\?[^']+'\\)", b.Post("ExportDictionary.aspx", "ddl", "en", "lb", "en", "bt.x", "1", "bt.y", "1"));

            // A workbook of the export's form: twelve sheets, the first (application groups) with one translated row.
            Sql("DELETE FROM sappgroups WHERE id = 900");
            // Row 900 is removed first, so a run that stopped half way does not break the insert.
            Sql("INSERT INTO sappgroups (id, company, name, sortid, system) VALUES (900, 1, 'Before', 900, 'False')");
            // The workbook starts with one sheet, so eleven more are added for twelve in total.
            var excel = new Aspose.Excel.Excel();
            for (int i = 1; i < 12; i++) excel.Worksheets.Add();
            for (int i = 0; i < 12; i++)
            {
                excel.Worksheets[i].Cells[0, 0].PutValue("id");
                // Every sheet gets an id header, and sheets 0, 1, 3, 4, 5 and 6 also get an "en"
                // column; sheet 2 is left without one on purpose, and sheets 7 to 11 have only the
                // id column.
                if (i <= 6 && i != 2) excel.Worksheets[i].Cells[0, 1].PutValue("en");
            }
            // Sheet 0's single data row maps id 900 to the new name, the one value the import can
            // change.
            excel.Worksheets[0].Cells[1, 0].PutValue("900");
            excel.Worksheets[0].Cells[1, 1].PutValue("After");
            // The temporary file is deleted in the finally block, together with row 900, even when
            // an assertion fails.
            string file = Path.GetTempFileName();
            excel.Save(file);
            try
            {
                // Version.txt is not a workbook, so the page reports an invalid file and the name
                // keeps its seeded value.
                Assert.Contains("Invalid file!", b.Upload("ImportDictionary.aspx", "file", Path.Combine(Root, "Config/Version.txt"), "ddl", "en", "btUpload", "x"));
                Assert.Equal("Before", Sql("SELECT name FROM sappgroups WHERE id = 900"));
                // The third sheet (categories) has no column of the default language: no sheet is imported.
                Assert.Contains("scategories", b.Upload("ImportDictionary.aspx", "file", file, "ddl", "en", "btUpload", "x"));
                Assert.Equal("Before", Sql("SELECT name FROM sappgroups WHERE id = 900"));
                // With the missing "en" header added, the same workbook is uploaded again, and the
                // third upload has to rename row 900.
                excel.Worksheets[2].Cells[0, 1].PutValue("en");
                excel.Save(file);
                b.Upload("ImportDictionary.aspx", "file", file, "ddl", "en", "btUpload", "x");
                Assert.Equal("After", Sql("SELECT name FROM sappgroups WHERE id = 900"));
            }
            finally
            {
                File.Delete(file);
                Sql("DELETE FROM sappgroups WHERE id = 900");
            }
        }

        [Fact]
        public void RightGrantedInAccessRightsIsSavedAndShownAgain()
        {
            var b = new Browser(url);
            // mlb$tb holds the selection joined by the value separator, here group 2 and user 2; a
            // successful save answers with a script that closes the window.
            Assert.Contains("window.close()", b.Post("AccessRights.aspx", "mlb$tb", "G2[*VS*]U2", "btSave", "Save"));
            // Each selected entry becomes its own row: a group gets a row whose userid is null,
            // and a user gets a row whose groupid is null.
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM susergroups_rights WHERE groupid = 2 AND userid IS NULL")));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM susergroups_rights WHERE userid = 2 AND groupid IS NULL")));
            // Loading the page again must put the saved selection back into the value box.
            Assert.Contains("value=\"G2[*VS*]U2\"", b.Get("AccessRights.aspx"));
            // The summary lists each group with its members from susers_rights.
            Assert.Matches("Administrators</td></tr></table></td><td class=td3>[^<]*Anonymous", b.Get("AccessRights_Summary.aspx"));

            // Without the rights row the anonymous user is no longer an administrator; a fresh
            // Browser gets a page without the save button.
            Administrator(false);
            Assert.DoesNotContain("btSave", new Browser(url).Get("AccessRights.aspx"));
            // Posting the save button anyway still gets the closing script, but the table keeps
            // only the two rows of the first save, so group 1 is never written.
            Assert.Contains("window.close()", new Browser(url).Post("AccessRights.aspx", "mlb$tb", "G1", "btSave", "Save"));
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM susergroups_rights")));
            // Not in a finally block; after a failed assertion above, the next test's constructor
            // writes the rights row again.
            Administrator(true);
        }

        [Fact]
        public void PortletAddedInPortletsConfigShowsOnlyForItsUser()
        {
            var b = new Browser(url);
            // The option the script put in the selected list stays selected after a rename or a move (the list is empty on the server).
            Sql("DELETE FROM sportlets_settings WHERE userid IN (1, 2)");
            // Saves as the current user (2): portlet 11 both in the value box and in ListBox2,
            // with a refresh interval of 60.
            b.Post("Portlets_Config.aspx", "mlb1$tbValues", "11", "mlb1$tbTexts", "Bank holidays", "mlb1$ListBox2", "11", "ddlInterval", "60", "btSave", "Save");
            // The user query parameter saves for user 1 instead, with portlet 8 and an interval of
            // 600, so the two users' rows can be told apart.
            b.Post("Portlets_Config.aspx?user=1", "mlb1$tbValues", "8", "mlb1$tbTexts", "Layout", "ddlInterval", "600", "btSave", "Save");
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM sportlets WHERE userid = 2 AND viewfield = 11 AND columnid = 1")));
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM sportlets WHERE userid = 1 AND viewfield = 8")));
            // Each user keeps the refresh interval saved for them.
            Assert.Equal("60", Sql("SELECT GROUP_CONCAT(refreshinterval) FROM sportlets_settings WHERE userid = 2"));
            Assert.Equal("600", Sql("SELECT GROUP_CONCAT(refreshinterval) FROM sportlets_settings WHERE userid = 1"));

            // Sql returns an object, which is concatenated into the query string as the lowest
            // application group id.
            string home = b.Get("Portlets.aspx?appgroup=" + Sql("SELECT MIN(id) FROM sappgroups"));
            Assert.Contains("Bank holidays", home);
            Assert.DoesNotContain("Layout", home);

            // Saving again replaces the user's portlets.
            b.Post("Portlets_Config.aspx", "mlb1$tbValues", "", "mlb1$tbTexts", "", "btSave", "Save");
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM sportlets WHERE userid = 2")));
        }

        [Fact]
        public void RestartTogglesRestartFileForAdministratorsAndForTheRestartPassword()
        {
            // The file lies in the host's bin folder; the state before is recorded because an
            // earlier run may have left it there or not.
            string file = Path.Combine(Root, "bin/Restart.txt");
            bool before = File.Exists(file);
            var b = new Browser(url);
            // For an administrator a plain GET toggles the file at once and the page links back to
            // the start page.
            Assert.Contains("../Default.aspx", b.Get("Restart/Default.aspx"));
            Assert.NotEqual(before, File.Exists(file));

            // The restart password is set through Portal_Modify while the user is still an
            // administrator.
            b.Post("Portal_Modify.aspx", "tbRestartPassword", "secret", "btSave", "Save");
            Administrator(false);
            try
            {
                var user = new Browser(url);
                // A wrong password must leave the file alone, show the message and answer with a
                // timed script on the button, written here with HTML-encoded quotes.
                string page = user.Post("Restart/Default.aspx", "tb", "wrong", "bt", "OK");
                Assert.Contains("id=\"lblMessage\">Invalid password.", page);
                Assert.Contains("setTimeout(&#39;el(\\&#39;bt\\&#39;).disabled", page);
                Assert.NotEqual(before, File.Exists(file));
                // The right password toggles the file a second time, which puts it back to its
                // state before the test.
                Assert.Contains("../Default.aspx", user.Post("Restart/Default.aspx", "tb", "secret", "bt", "OK"));
                Assert.Equal(before, File.Exists(file));
            }
            finally { Administrator(true); }
        }

        [Fact]
        public void RegisterRefusesEmptyRequiredFieldAndShowsTheUnlicensedState()
        {
            var b = new Browser(url);
            Assert.Contains("Licence request", b.Get("Register.aspx"));
            // An empty company field must be refused with an alert that names the field; the
            // expected text holds a literal backslash-r-backslash-n as it appears in the page's
            // script.
            Assert.Contains("alert2('Please correct the following:\\r\\nCompany')", b.Post("Register.aspx", "tbCompany", "", "tbEmail", "a@b.example", "btCreateRequest", "x"));
        }
    }
}
