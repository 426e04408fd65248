/*
 * Drives the designer's ASP.NET pages over HTTP on a host started for each test, and reads and
 * writes the site's database directly with MySqlConnector to set up rights and check results.
 * Request keeps one cookie container, so a page's session carries from its GET into its POST. Send
 * reads a page's hidden fields, overlays the given ones and posts them URL-encoded, or as
 * multipart form data when a file is given; Save adds the save button to that post. NewForm chains
 * three Save calls to make a group, an application and a form under a random name, so each test
 * finds its own rows by that name.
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
    // The designer pages on the host (host/start.sh on a free port, database of Config/ConnectionString.txt), as an
    // administrator: the anonymous user (2) in the administrators' group (1) through a susers_rights row.
    [Collection("Database")]
    public class DesignerPagesTests : IDisposable
    {
        static readonly string Repo = WebHostTests.Repo;
        static readonly string Root = Path.Combine(Repo, "012_DravaTor/src/DravaTor");
        readonly string url;
        readonly int port;
        readonly CookieContainer cookies = new CookieContainer();
        string agent;
        /// <summary>
        /// A T followed by eight hex digits, unique enough that the MAX(id) lookups by name find
        /// only this test's rows.
        /// </summary>
        readonly string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public DesignerPagesTests()
        {
            // Starts at a random port from 20000 to 39999 and steps up until WebHostTests.Free
            // reports both this port and the one 1000 above it free.
            port = 20000 + new Random().Next(20000);
            while (!WebHostTests.Free(port) || !WebHostTests.Free(port + 1000)) port++;
            WebHostTests.Host(port.ToString());
            url = "http://127.0.0.1:" + port + "/";
            new WebClient().DownloadString(url + "Portlets.aspx"); // the first request makes the system tables, in a session of its own
            // Inserted only when missing, so repeated runs leave a single rights row.
            if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM susers_rights WHERE userid = 2 AND groupid = 1")) == 0)
                Scalar("INSERT INTO susers_rights (groupid, userid) VALUES (1, 2)");
        }

        public void Dispose()
        {
            WebHostTests.Host("stop " + port);
        }

        static object Scalar(string sql, params object[] values)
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

        byte[] Request(string page, string contentType, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url + page);
            // One container serves every request, so the session cookie from the GET that Send
            // makes goes back with its POST.
            request.CookieContainer = cookies;
            // Null until a test sets a browser agent.
            request.UserAgent = agent;
            // A null body sends a GET; otherwise the body is posted with the given content type.
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (var s = request.GetRequestStream())
                    s.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                return ms.ToArray();
            }
        }

        // Opens the page, then posts its hidden fields with the given ones (name, value, ...), the file as "file".
        byte[] Send(string page, byte[] file, params string[] fields)
        {
            string html = Encoding.UTF8.GetString(Request(page, null, null));
            if (fields.Length == 0) return Encoding.UTF8.GetBytes(html);
            var form = new Dictionary<string, string>();
            // The pattern needs the attributes in the order type, name, id, value; the values are
            // HTML-decoded because they are posted back as plain text.
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            // Names and values alternate, so the array's length must be even; a given name
            // replaces the hidden field of the same name.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            var body = new MemoryStream();
            string boundary = "----" + Guid.NewGuid().ToString("N");
            foreach (var f in form)
            {
                // Without a file the fields are joined as a=1&b=x%20y, with & added only once the
                // body has content; with a file each field becomes its own multipart part.
                string part = file == null ? (body.Length == 0 ? "" : "&") + Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)
                    : "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n";
                body.Write(Encoding.UTF8.GetBytes(part), 0, Encoding.UTF8.GetByteCount(part));
            }
            if (file != null)
            {
                // The file always goes last, as the part named file with file name App.nga,
                // followed by the closing boundary with its trailing two dashes.
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"App.nga\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                body.Write(head, 0, head.Length); body.Write(file, 0, file.Length); body.Write(tail, 0, tail.Length);
            }
            return Request(page, file == null ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        string Save(string page, params string[] fields)
        {
            // The btSave pair makes the post count as a press of the page's save button.
            var all = new List<string>(fields) { "btSave", "x" };
            return Encoding.UTF8.GetString(Send(page, null, all.ToArray()));
        }

        // An application group, an application and a form of the test's name, made through their pages.
        int NewForm()
        {
            // Each page answers a successful save with window.close(); the new row's id is then
            // found by the test's name.
            Assert.Contains("window.close()", Save("AppGroup_Modify.aspx", "tbName", name));
            object group = Scalar("SELECT MAX(id) FROM sappgroups WHERE name = @p0", name);
            Assert.Contains("window.close()", Save("App_Modify.aspx?appgroup=" + group, "tbName", name));
            object app = Scalar("SELECT MAX(id) FROM sapps WHERE name = @p0", name);
            Assert.Contains("window.close()", Save("Form_Modify.aspx?app=" + app, "tbName", name));
            // Returns the stables id of the form, which the Columns and Form pages take as their
            // form argument.
            return Convert.ToInt32(Scalar("SELECT MAX(id) FROM stables WHERE app = @p0", app));
        }

        [Fact]
        public void ApplicationAndFormWithTwoColumnsMadeThroughTheirPagesHaveRowsAndTable()
        {
            int form = NewForm();
            // Id 0 makes each column page add a new column to the form.
            Assert.Contains("window.close()", Save("Columns/TextBox.aspx?id=0&form=" + form, "tbName", "Code", "tbWidth", "100", "tbMaxLength", "20"));
            Assert.Contains("window.close()", Save("Columns/CheckBox.aspx?id=0&form=" + form, "tbName", "Done", "tbWidth", "50", "tbValue", "Yes", "tbMaxLength", "5"));

            string table = (string)Scalar("SELECT dbname FROM stables WHERE id = @p0", form);
            foreach (string type in new[] { "TextBox", "CheckBox" })
            {
                string column = (string)Scalar("SELECT dbname FROM scolumns WHERE form = @p0 AND type = @p1", form, type);
                // For each column type, the dbname recorded in scolumns must exist as a column of
                // the form's own table; 1L because COUNT comes back as a long.
                Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = @p0 AND column_name = @p1", table, column)));
            }
        }

        [Fact]
        public void ApplicationWithoutNameIsRefusedWithItsMessage()
        {
            object count = Scalar("SELECT COUNT(*) FROM sapps");
            // An empty name must bring the listed message, no window.close() and no new row in
            // sapps.
            string page = Save("App_Modify.aspx?appgroup=1", "tbName", "");
            Assert.Contains("alert2('Please correct the following:\\r\\nName')", page);
            Assert.DoesNotContain("window.close()", page);
            Assert.Equal(count, Scalar("SELECT COUNT(*) FROM sapps"));
        }

        // In a browser that validates on the client the refusal shows as a message box, and a form without
        // columns still gets the validation script (without it the form sends the user back to the header).
        [Fact]
        public void BrowserGetsTheRefusalMessageAndTheValidationScriptOfAFormWithoutColumns()
        {
            int form = NewForm();
            // Set after NewForm, so only the two requests below present themselves as a desktop
            // browser.
            agent = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";
            // With no fields, Send only loads the page.
            Assert.Contains("vs.showmessagebox = \"True\"", Encoding.UTF8.GetString(Send("App_Modify.aspx?appgroup=1", null)));
            Assert.Contains("var Page_Validators", Encoding.UTF8.GetString(Send("Form.aspx?form=" + form, null)));
        }

        [Fact]
        public void ExportedApplicationImportsAsCopyWithItsForms()
        {
            int form = NewForm();
            object app = Scalar("SELECT app FROM stables WHERE id = @p0", form), group = Scalar("SELECT appgroup FROM sapps WHERE id = @p0", app);
            // The export's response bytes are the file; only its first byte is checked.
            byte[] file = Send("App_Export.aspx?app=" + app, null, "btExport", "x");
            Assert.Equal((byte)'P', file[0]);

            // Posting the same bytes back as the upload must add a copy with a new id, found as
            // the newest application of the test's name.
            Assert.Contains("window.close()", Encoding.UTF8.GetString(Send("App_Import.aspx?appgroup=" + group, file, "btUpload", "x")));
            object copy = Scalar("SELECT MAX(id) FROM sapps WHERE name = @p0", name);
            Assert.NotEqual(app, copy);
            string table = (string)Scalar("SELECT dbname FROM stables WHERE app = @p0 AND name = @p1", copy, name);
            // The copy's form must get its own table, and that table must exist in the database.
            Assert.NotEqual(Scalar("SELECT dbname FROM stables WHERE id = @p0", form), table);
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = @p0", table)));
        }
    }
}
