/*
 * Runs three web tests against a host started for each test. xUnit builds a new instance per test,
 * so the constructor and Dispose wrap every test. The constructor picks free ports, starts the
 * host and makes one request so the system tables exist before the database is touched. It then
 * deletes users with ids of 1000 or more together with their chat, online and rights rows, leaving
 * the ids the tests insert free. The nested Session class keeps a cookie container and the last
 * page's HTML, so each post back replays that page's hidden fields.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using DravaTor;
using Xunit;

namespace Tests
{
    // The modules on the web app's host (host/start.sh on a free port, the database of Config/ConnectionString.txt):
    // chat between two sessions, the mobile login page, the FileUpload web service through 010's client proxy.
    [Collection("Database")]
    public class ModulesTests : IDisposable
    {
        /// <summary>
        /// Shared repository root, used to find the connection string file.
        /// </summary>
        static readonly string Repo = WebHostTests.Repo;
        readonly string url;
        readonly int port;
        readonly DbConnection conn;

        public ModulesTests()
        {
            port = 20000 + new Random().Next(20000);
            while (!WebHostTests.Free(port) || !WebHostTests.Free(port + 1000)) port++;
            WebHostTests.Host(port.ToString());
            url = "http://127.0.0.1:" + port + "/";
            new Session(url).Get("Portlets.aspx"); // the first request makes the system tables
            conn = new DbConnection(File.ReadAllText(Path.Combine(Repo, "012_DravaTor/src/DravaTor/Config/ConnectionString.txt")).Trim());
            conn.Open();
            // The chat, online and rights rows go before the susers rows they refer to.
            Sql("DELETE FROM schat WHERE user1 >= 1000 OR user2 >= 1000");
            Sql("DELETE FROM sonlineusers WHERE id2 >= 1000");
            Sql("DELETE FROM susers_rights WHERE userid >= 1000");
            Sql("DELETE FROM susers WHERE id >= 1000");
        }

        public void Dispose()
        {
            // Repeats the constructor's cleanup so the users a test inserted do not outlive it.
            Sql("DELETE FROM schat WHERE user1 >= 1000 OR user2 >= 1000");
            Sql("DELETE FROM sonlineusers WHERE id2 >= 1000");
            Sql("DELETE FROM susers WHERE id >= 1000");
            conn.Close();
            WebHostTests.Host("stop " + port);
        }

        void Sql(string sql)
        {
            new DbCommand(sql, conn).ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts a non-system user whose full name equals its login name, with the password
        /// encrypted under the key_Password key so the login form can check it.
        /// </summary>
        void AddUser(int id, string loginname, string password)
        {
            byte[] key = UserTests.Key("key_Password");
            DbCommand cmd = new DbCommand("INSERT INTO susers (id, system, loginname, fullname, password, lng) VALUES (@id, 'False', @loginname, @loginname, @password, 'en')", conn);
            cmd.AddParameter("@id", id);
            cmd.AddParameter("@loginname", loginname);
            cmd.AddParameter("@password", DravaTor.Security.Encrypt(password, key));
            cmd.ExecuteNonQuery();
        }

        // A browser session: its cookie, and WebForms post backs that send the page's fields back.
        class Session
        {
            readonly CookieContainer cookies = new CookieContainer();
            readonly string url;
            /// <summary>
            /// Holds the path and HTML of the last GET or POST; Post sends back to that page and
            /// reads its hidden fields from that HTML.
            /// </summary>
            string page, html;

            public Session(string url) { this.url = url; }

            /// <summary>
            /// A null body makes a GET; otherwise the body is sent as a form-encoded POST. The same
            /// cookie container keeps the session across calls.
            /// </summary>
            string Send(string path, byte[] body)
            {
                var request = (HttpWebRequest)WebRequest.Create(url + path);
                request.CookieContainer = cookies;
                if (body != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }

            public string Get(string path)
            {
                page = path;
                return html = Send(path, null);
            }

            /// <summary>
            /// Fields come in name/value pairs, so an odd count would index past the end. Given
            /// fields override hidden fields of the same name.
            /// </summary>
            public string Post(params string[] fields)
            {
                var form = new NameValueCollection();
                // Only hidden inputs whose type attribute comes right after the tag name and
                // before name are matched, so the attribute order in the HTML matters.
                foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\""))
                    form[m.Groups[1].Value] = m.Groups[2].Value;
                for (int i = 0; i < fields.Length; i += 2)
                    form[fields[i]] = fields[i + 1];
                var body = new System.Text.StringBuilder();
                foreach (string name in form)
                    body.Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(System.Net.WebUtility.HtmlDecode(form[name]))).Append('&');
                return html = Send(page, System.Text.Encoding.UTF8.GetBytes(body.ToString()));
            }

            /// <summary>
            /// Loads the portal page first, so the post carries that page's hidden fields, then
            /// submits the login control's fields and button.
            /// </summary>
            public void Login(string loginname, string password)
            {
                Get("Portlets.aspx");
                Post("Login1$cb$tb", loginname, "Login1$tb", password, "Login1$bt", "Log in");
            }
        }

        [Fact]
        public void ChatMessageSentFromOneSessionIsReadOnceByTheOther()
        {
            // The users get ids 1001 and 1002, inside the range the constructor and Dispose clear.
            AddUser(1001, "ut_alice", "pw1");
            AddUser(1002, "ut_bob", "pw2");
            var bob = new Session(url);
            // Bob logs in before Alice sends, so a session for him exists when the message is
            // sent.
            bob.Login("ut_bob", "pw2");
            var alice = new Session(url);
            alice.Login("ut_alice", "pw1");

            // Opens the comment page addressed to user 1002, Bob; the following Post sends back to
            // this page.
            alice.Get("RichComment.aspx?id=1002&loginname=");
            alice.Post("rtb$tb", "<p>Hello Bob</p>", "btSave", "Send");

            string poll = bob.Get("Chat.aspx");
            // The first poll starts with the sender's id and names separated by the [*9*] marker,
            // followed by the message.
            Assert.StartsWith("<html><body>1001[*9*]ut_alice[*9*]ut_alice", poll);
            Assert.Contains("<p>Hello Bob</p>", poll);
            // A second poll by Bob and a poll by Alice both come back empty, so each message is
            // handed out only once, and only to its receiver.
            Assert.Equal("<html><body></body></html>", bob.Get("Chat.aspx"));
            Assert.Equal("<html><body></body></html>", alice.Get("Chat.aspx"));
            // Naming both users in the query returns the conversation again even though it was
            // already polled.
            Assert.Contains("<p>Hello Bob</p>", bob.Get("Chat.aspx?u1=1002&u2=1001"));
            // A new session that is not logged in gets no text from the same conversation.
            Assert.DoesNotContain("Hello Bob", new Session(url).Get("Chat.aspx?u1=1002&u2=1001"));
        }

        [Fact]
        public void MobileLoginPageRendersItsFormAndRefusesAWrongPassword()
        {
            // Carol is added so that the wrong password is checked against an existing login name.
            AddUser(1003, "ut_carol", "pw3");
            var phone = new Session(url);
            string form = phone.Get("Mobile/Login.aspx");
            Assert.Contains("<input type=\"text\" name=\"tbName\"", form);
            Assert.Contains("<input type=\"password\" name=\"tbPassword\"", form);
            Assert.Contains("name=\"btLogin\" value=\"Log in\"", form);
            // The post replays the login page's hidden fields from the preceding GET.
            Assert.Contains("Invalid password.", phone.Post("tbName", "ut_carol", "tbPassword", "wrong", "btLogin", "Log in"));
        }

        [Fact]
        public void FileUploadServiceRefusesTheClientProxy()
        {
            // The client proxy is pointed at the test host's root URL.
            var service = new FileUpload.WebService(url);
            service.WebServiceAuthenticationValue = new FileUpload.WebServiceAuthentication();
            // With an empty authentication header the service fails with a SOAP fault before
            // anything else is checked.
            var fault = Assert.Throws<SoapException>(() => service.Get());
            Assert.Contains("Authentication is required...", fault.Message);
            // With a password set, the fault moves on to the licence check, so a wrong password is
            // not what stops the call.
            service.WebServiceAuthenticationValue = new FileUpload.WebServiceAuthentication { Password = "wrong" };
            fault = Assert.Throws<SoapException>(() => service.Get());
            Assert.Contains("The module FileUpload is not licensed.", fault.Message);
        }
    }
}
