/*
 * Checks end to end that the attachment link shown for a mail message returns the attachment's
 * content with an attachment Content-Disposition header. The test starts a host and adds an
 * account row for the anonymous user, with its password encrypted under the key_Password key. It
 * then empties the maildir and drops in one multipart message. Next it walks Message.aspx,
 * Header.aspx and the captured link with one cookie container. Once the try block is entered, the
 * finally block removes the row, closes the connection and stops the host, whatever the assertions
 * do.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using DravaTor;
using Xunit;

namespace Tests
{
    // The mailbox on the web app's host (host/start.sh on a free port, the database of Config/ConnectionString.txt)
    // reading the POP3 server of .ci/dovecot.sh: the anonymous user's mail account is a row of ng_mailaccount (the
    // table of the account form, made here when missing), its password stored through key_Password.
    [Collection("Database")]
    public class MailboxTests
    {
        /// <summary>
        /// The trailing slash is needed because the folder names and file names below are joined to
        /// it by plain concatenation.
        /// </summary>
        const string Maildir = "/var/lib/dravator-mail/mailtest/";

        /// <summary>
        /// Every call passes the same container, so the session cookie from one page reaches the
        /// next. GetResponse throws on an HTTP error status, which fails the test. The disposition
        /// is null when the response has no such header.
        /// </summary>
        static string Get(string url, CookieContainer cookies, out string disposition)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                disposition = response.Headers["Content-Disposition"];
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void AttachmentLinkOfAMessageOpensItsFile()
        {
            string repo = WebHostTests.Repo, disposition;
            // Picks a random base port from 20000 to 39999 and moves up one at a time until both
            // it and the port 1000 above are free; for example, if 25000 is taken it tries 25001.
            int port = 20000 + new Random().Next(20000);
            while (!WebHostTests.Free(port) || !WebHostTests.Free(port + 1000)) port++;
            WebHostTests.Host(port.ToString());
            string url = "http://127.0.0.1:" + port + "/";
            var cookies = new CookieContainer();
            var conn = new DbConnection(File.ReadAllText(Path.Combine(repo, "012_DravaTor/src/DravaTor/Config/ConnectionString.txt")).Trim());
            conn.Open();
            // Runs before the try block, so a failure here leaves nothing for the finally block to
            // clean up.
            new DbCommand("CREATE TABLE IF NOT EXISTS ng_mailaccount (id INT AUTO_INCREMENT PRIMARY KEY, ng_user VARCHAR(50), name VARCHAR(100), email VARCHAR(100), mailserver VARCHAR(100), account VARCHAR(100), password VARCHAR(100), mobile VARCHAR(50))", conn).ExecuteNonQuery();
            try
            {
                Get(url + "Portlets.aspx", cookies, out disposition); // the first request makes the system tables
                // The name 'ut_mail' is the marker that the SELECT below and the DELETE in the
                // finally block both match on.
                var cmd = new DbCommand("INSERT INTO ng_mailaccount (ng_user, name, email, mailserver, account, password) VALUES ('Anonymous', 'ut_mail', 'mailtest@localhost', '127.0.0.1', 'mailtest', @password)", conn);
                byte[] key = UserTests.Key("key_Password");
                cmd.AddParameter("@password", DravaTor.Security.Encrypt("mailtest", key));
                cmd.ExecuteNonQuery();
                // MAX(id) picks the row just inserted even if rows with the same name are left
                // over from an earlier run.
                int account = new DbCommand("SELECT MAX(id) FROM ng_mailaccount WHERE name = 'ut_mail'", conn).ExecuteScalar2();
                // Emptying both folders leaves the message written below as the only one, and the
                // m=0 request then addresses it.
                foreach (string dir in new[] { "new", "cur" })
                    foreach (string f in Directory.GetFiles(Maildir + dir))
                        File.Delete(f);
                // A Guid file name keeps each run's file distinct. The body is multipart/mixed
                // with boundary b1: a plain-text part, then a base64 part declared as the
                // attachment data.txt.
                File.WriteAllText(Maildir + "new/" + Guid.NewGuid().ToString("N") + ".eml",
                    "From: Ana <ana@example.org>\r\nTo: bob@example.org\r\nSubject: Report\r\nMIME-Version: 1.0\r\n" +
                    "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\nSee the file.\r\n" +
                    "--b1\r\nContent-Type: text/plain; name=\"data.txt\"\r\nContent-Disposition: attachment; filename=\"data.txt\"\r\n" +
                    "Content-Transfer-Encoding: base64\r\n\r\nSGVsbG8gYXR0YWNobWVudA==\r\n--b1--\r\n");

                // The response is discarded. Header.aspx is then requested without a query string,
                // so it depends on what this call leaves in the session tied to the shared
                // cookies.
                Get(url + "Mailbox/Message.aspx?a=" + account + "&m=0", cookies, out disposition);
                // Captures the relative href that starts with Attachment.aspx? and whose link text
                // is exactly data.txt.
                Match link = Regex.Match(Get(url + "Mailbox/Header.aspx", cookies, out disposition), "href=\"(Attachment\\.aspx\\?[^\"]+)\">data\\.txt</a>");
                Assert.True(link.Success);

                // The captured href is relative to the Mailbox folder, so it is prefixed with that
                // folder.
                Assert.Equal("Hello attachment", Get(url + "Mailbox/" + link.Groups[1].Value, cookies, out disposition));
                // The header must match the attachment part's own Content-Disposition line
                // exactly.
                Assert.Equal("attachment; filename=\"data.txt\"", disposition);
            }
            finally
            {
                new DbCommand("DELETE FROM ng_mailaccount WHERE name = 'ut_mail'", conn).ExecuteNonQuery();
                conn.Close();
                WebHostTests.Host("stop " + port);
            }
        }
    }
}
