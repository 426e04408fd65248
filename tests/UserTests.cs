/*
 * Tests User login, logout and rights, the key round trip, the dictionary and the Config helpers
 * against real tables. Each test starts with a built HttpContext whose session id is "session-1",
 * opens a DbConnection, creates any absent tables and clears rows left by earlier runs. Test users
 * get ids from 1001 and ut_ names so that the cleanup matches them. The assertions count rows in
 * sonlineusers and sinvalidlogins.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using DravaTor;
using DravaTor.C;
using Xunit;

namespace Tests
{
    // C.User's login, logout and rights on the scratch MariaDB of DRAVATOR_TEST_DB (tables made here
    // when missing), the dictionary and System.Config under a request made here. Passwords are stored
    // through the code's own encryption (key_Password of C.Security).
    [Collection("Database")]
    public class UserTests : IDisposable
    {
        /// <summary>
        /// Falls back to a local scratch database when DRAVATOR_TEST_DB is unset.
        /// </summary>
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("DRAVATOR_TEST_DB")
            ?? "Server=127.0.0.1;Database=dravator_test;Uid=dravator;Pwd=dravator;";

        /// <summary>
        /// Type.GetField with only a name finds public fields, and Key reads them with
        /// GetValue(null), so each named key must be a public static byte array.
        /// </summary>
        static readonly System.Type Keys = typeof(User).Assembly.GetType("DravaTor.C.Security");
        readonly DbConnection conn;

        public UserTests()
        {
            // The request comes first and sets HttpContext.Current with session id "session-1",
            // which the online-row assertions look for.
            Request("http://localhost/Default.aspx", "session-1");
            conn = new DbConnection(ConnectionString);
            conn.Open();
            // Tables are created before the deletes, so a fresh database takes them too. In SQL,
            // 'ut\_%' escapes the underscore, so only names starting with a literal ut_ match.
            // Users and rights are cleared only from id 1000.
            foreach (string sql in new string[] {
                "CREATE TABLE IF NOT EXISTS susers (id INT AUTO_INCREMENT PRIMARY KEY, loginname VARCHAR(50), password VARCHAR(255), fullname VARCHAR(100), email VARCHAR(100), lng VARCHAR(10), account VARCHAR(100))",
                "CREATE TABLE IF NOT EXISTS susergroups (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(100))",
                "CREATE TABLE IF NOT EXISTS susers_rights (id INT AUTO_INCREMENT PRIMARY KEY, userid INT, groupid INT)",
                "CREATE TABLE IF NOT EXISTS suseradministrators_rights (id INT AUTO_INCREMENT PRIMARY KEY, userid INT, groupid INT)",
                "CREATE TABLE IF NOT EXISTS sonlineusers (id INT AUTO_INCREMENT PRIMARY KEY, session VARCHAR(255), id2 INT, loginname VARCHAR(50), ip VARCHAR(50), login DATETIME, activity DATETIME, local VARCHAR(5), internal_license VARCHAR(5), external_license VARCHAR(5))",
                "CREATE TABLE IF NOT EXISTS sinvalidlogins (id INT AUTO_INCREMENT PRIMARY KEY, date_ DATETIME, ipaddress VARCHAR(50), loginname VARCHAR(50), publicpassword VARCHAR(50))",
                "CREATE TABLE IF NOT EXISTS sfiles_lock (id INT AUTO_INCREMENT PRIMARY KEY, fid INT, date DATETIME, loginname VARCHAR(50))",
                "DELETE FROM sonlineusers", "DELETE FROM sinvalidlogins WHERE loginname LIKE 'ut\\_%'",
                "DELETE FROM susers_rights WHERE userid >= 1000", "DELETE FROM susers WHERE id >= 1000" })
                new DbCommand(sql, conn).ExecuteNonQuery();
        }

        public void Dispose()
        {
            // Login writes online rows, so they are cleared before the connection closes. The
            // context is reset last so no later test sees it.
            new DbCommand("DELETE FROM sonlineusers", conn).ExecuteNonQuery();
            conn.Close();
            HttpContext.Current = null;
        }

        static void Request(string url, string session)
        {
            Uri uri = new Uri(url);
            HttpContext context = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(session, new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Application["Language"] = "en";
            context.Application["ConnectionString"] = ConnectionString;
            HttpContext.Current = context;
        }

        void AddUser(int id, string loginname, string password, int group)
        {
            DbCommand cmd = new DbCommand("INSERT INTO susers (id, loginname, password, fullname, lng) VALUES (@id, @loginname, @password, @loginname, 'en')", conn);
            cmd.AddParameter("@id", id);
            cmd.AddParameter("@loginname", loginname);
            cmd.AddParameter("@password", DravaTor.Security.Encrypt(password, Key("key_Password"), Key("IV")));
            cmd.ExecuteNonQuery();
            // Group 0 adds no rights row. Any other group adds one row, with the numbers joined
            // into the SQL text.
            if (group != 0) new DbCommand("INSERT INTO susers_rights (userid, groupid) VALUES (" + id + ", " + group + ")", conn).ExecuteNonQuery();
        }

        internal static byte[] Key(string name)
        {
            return (byte[])Keys.GetField(name).GetValue(null);
        }

        User Anonymous()
        {
            Settings settings = new Settings();
            settings.Language = "en";
            // A User for id 2 in English, handed to Login as the caller. Its Dictionary supplies
            // the messages that the failure tests expect.
            return new User(2, settings, true, conn);
        }

        int Count(string sql)
        {
            return new DbCommand(sql, conn).ExecuteScalar2();
        }

        [Fact]
        public void Login_RightPassword_SucceedsWithOnlineRow()
        {
            AddUser(1001, "ut_anna", "secret", 0);

            string result = User.Login("ut_anna", "secret", false, true, Anonymous(), conn);

            // An empty result or one starting with "OK" and CRLF counts as success, and the
            // message is shown on failure.
            Assert.True(result.Length == 0 || result.StartsWith("OK\r\n"), result);
            Assert.Equal(1001, User.Current.ID);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM sonlineusers WHERE id2 = 1001 AND session = 'session-1'"));
        }

        [Fact]
        public void Login_WrongPassword_FailsWithInvalidLoginRow()
        {
            AddUser(1002, "ut_bob", "secret", 0);
            User anonymous = Anonymous();

            string result = User.Login("ut_bob", "wrong", false, true, anonymous, conn);

            Assert.Equal(anonymous.Dictionary[486], result);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM sonlineusers WHERE id2 = 1002"));
            // A refused login leaves one sinvalidlogins row for the name and no online row.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM sinvalidlogins WHERE loginname = 'ut_bob'"));
        }

        [Fact]
        public void Login_SeatsTaken_Refused()
        {
            AddUser(1003, "ut_carl", "secret", 0);
            for (int i = 0; i < 5; i++) // no licence: 5 seats
                new DbCommand("INSERT INTO sonlineusers (session, id2, loginname, ip, login, activity, local, internal_license, external_license) VALUES ('s" + i + "', " + (2000 + i) + ", 'x', '10.0.0." + i + "', NOW(), NOW(), 'True', 'True', 'False')", conn).ExecuteNonQuery();
            User anonymous = Anonymous();

            string result = User.Login("ut_carl", "secret", false, true, anonymous, conn);

            Assert.Equal(anonymous.Dictionary[677], result);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM sonlineusers WHERE id2 = 1003"));
        }

        [Fact]
        public void AdministratorRights_Group1MemberOnly()
        {
            AddUser(1004, "ut_admin", "a", 1);
            AddUser(1005, "ut_user", "u", 7);
            Settings settings = new Settings();
            settings.Language = "en";

            // Only the member of group 1 has AdministratorRights; the member of group 7 does not.
            Assert.True(new User(1004, settings, true, conn).AdministratorRights);
            Assert.False(new User(1005, settings, true, conn).AdministratorRights);
        }

        [Fact]
        public void Logout_RemovesSessionRow()
        {
            AddUser(1006, "ut_dora", "secret", 0);
            User.Login("ut_dora", "secret", false, true, Anonymous(), conn);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM sonlineusers WHERE session = 'session-1'"));

            User.Logout("session-1", conn);

            Assert.Equal(0, Count("SELECT COUNT(*) FROM sonlineusers WHERE session = 'session-1'"));
        }

        [Fact]
        public void Security_FileKeyRoundTrip()
        {
            string encrypted = DravaTor.Security.Encrypt("0000000042", Key("key_File"), Key("IV"));

            // Encryption must change the text, and decryption with the same key and IV must give
            // it back.
            Assert.NotEqual("0000000042", encrypted);
            Assert.Equal("0000000042", DravaTor.Security.Decrypt(encrypted, Key("key_File"), Key("IV")));
        }

        [Fact]
        public void Dictionary_TextAndFallbackToEnglish()
        {
            DravaTorDictionary2 en = new DravaTorDictionary2("en"), de = new DravaTorDictionary2("de");

            Assert.Equal("Password", en[725]);
            // A German entry equals the English one, and the German dictionary still reports "de"
            // as its language.
            Assert.Equal(en[677], de[677]);
            Assert.Equal("de", de.Language);
            // The text has the form default#lang:text. "de" picks Montag, while "cz", which has no
            // part, gets the leading Monday.
            Assert.Equal("Montag", DravaTorDictionary.Translate("Monday#de:Montag#fr:Lundi", "de"));
            Assert.Equal("Monday", DravaTorDictionary.Translate("Monday#de:Montag#fr:Lundi", "cz"));
        }

        [Fact]
        public void Config_PageIsActive_OnRequestPath()
        {
            Request("http://localhost/Restart/Default.aspx?id=5", "session-2");

            // With the current page at Restart/Default.aspx, a list naming Default.aspx and the
            // prefix Restart/ both count as active, but a list of other pages does not.
            Assert.True(Config.Page_IsActive("Login.aspx", "Default.aspx"));
            Assert.True(Config.Page_IsActive("Restart/"));
            Assert.False(Config.Page_IsActive("Chat.aspx", "Logout.aspx"));
            // A page one folder below the root gives one "../".
            Assert.Equal("../", Config.Dots2Root);
            Assert.Equal("5", Config.QueryString("id"));
        }
    }
}
