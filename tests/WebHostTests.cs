using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The tests of the web database, one at a time, after the database is made (whichever test runs first).
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<WebDatabase> { }

    public class WebDatabase : IDisposable
    {
        public WebDatabase() { WebHostTests.CreateDatabase(); }

        // a test whose constructor failed never reached its Dispose: the host it started is stopped here
        public void Dispose()
        {
            foreach (string port in WebHostTests.Started.ToArray())
                WebHostTests.Host("stop " + port);
        }
    }

    // The web app on its host: host/start.sh (fastcgi-mono-server4 behind nginx on 127.0.0.1) on a free port,
    // database of Config/ConnectionString.txt (made by WebDatabase; the first start makes its tables).
    [Collection("Database")]
    public class WebHostTests : IDisposable
    {
        internal static readonly string Repo = FindRepo();
        internal static readonly string Root = Path.Combine(Repo, "012_DravaTor/src/DravaTor");
        readonly string url;
        readonly int port;

        static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "host/start.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        internal static bool Free(int port)
        {
            try { var l = new TcpListener(IPAddress.Loopback, port); l.Start(); l.Stop(); return true; }
            catch (SocketException) { return false; }
        }

        internal static readonly List<string> Started = new List<string>();

        internal static void Host(string arg)
        {
            var p = Process.Start(new ProcessStartInfo("bash", "host/start.sh " + arg) { WorkingDirectory = Repo, UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            if (arg.StartsWith("stop ")) Started.Remove(arg.Substring(5)); else Started.Add(arg);
        }

        // The database of Config/ConnectionString.txt, made when missing: the host waits a minute for a missing
        // database at its start, longer than nginx waits for the first answer.
        internal static void CreateDatabase()
        {
            var cs = new MySqlConnector.MySqlConnectionStringBuilder(File.ReadAllText(Path.Combine(Root, "Config/ConnectionString.txt")).Trim());
            string database = cs.Database;
            cs.Database = "";
            using (var raw = new MySqlConnector.MySqlConnection(cs.ConnectionString))
            {
                raw.Open();
                new MySqlConnector.MySqlCommand("CREATE DATABASE IF NOT EXISTS `" + database + "` CHARACTER SET utf8mb4", raw).ExecuteNonQuery();
            }
        }

        public WebHostTests()
        {
            port = 20000 + new Random().Next(20000);
            while (!Free(port) || !Free(port + 1000)) port++;
            Host(port.ToString());
            url = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            File.Delete(Path.Combine(Root, "Config/UnderConstruction.txt"));
            Host("stop " + port);
        }

        string Get(string page)
        {
            using (var web = new WebClient())
                return web.DownloadString(url + page);
        }

        [Fact]
        public void AnonymousGetsFramesetAndPortalWithLoginBox()
        {
            Assert.Contains("<frame name=\"header\" src=\"Header.aspx\"", Get(""));
            string portal = Get("Portlets.aspx");
            Assert.Contains("id=\"Login1_tb\"", portal);
            Assert.Contains("id=\"Login1_bt\"", portal);
        }

        [Fact]
        public void ClientScriptsServedFromWebRoot()
        {
            Assert.Contains("function jsOpen(", Get("DravaTor.js"));
            Assert.Contains("function domTT_activate(", Get("domTT.js"));
            Assert.Contains("var domLib_isIE", Get("domLib.js"));
        }

        [Fact]
        public void UnderConstructionFileSendsPagesThereAndItsRemovalBringsThemBack()
        {
            Assert.Contains("id=\"Login1_bt\"", Get("Portlets.aspx"));
            File.WriteAllText(Path.Combine(Root, "Config/UnderConstruction.txt"), "Back soon");
            Assert.Contains("top.location = 'UnderConstruction.aspx'", Get("Portlets.aspx"));
            Assert.Contains("Back soon", Get("UnderConstruction.aspx"));
            File.Delete(Path.Combine(Root, "Config/UnderConstruction.txt"));
            Assert.Contains("id=\"Login1_bt\"", Get("Portlets.aspx"));
        }

        // The thread test's SQL threads open a SQL Server connection, which fails here (no SQL Server): each thread
        // logs the error and the host goes on answering.
        [Fact]
        public void ThreadTestWithoutSqlServerLogsTheErrorAndTheHostGoesOn()
        {
            string log = Path.Combine(Root, "Logs/SQLTest.csv");
            File.Delete(log);
            using (var web = new WebClient())
            {
                string form = web.DownloadString(url + "PageThreadTest.aspx");
                string viewState = Regex.Match(form, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
                var fields = new NameValueCollection { { "__VIEWSTATE", viewState }, { "tb", "1" }, { "chb", "on" }, { "bt", "Run" } };
                Assert.Contains("<span id=\"lbl\">OK</span>", Encoding.UTF8.GetString(web.UploadValues(url + "PageThreadTest.aspx", fields)));
            }
            for (int i = 0; i < 60 && !File.Exists(log); i++) System.Threading.Thread.Sleep(1000);
            System.Threading.Thread.Sleep(1000);
            Assert.StartsWith("0;", File.ReadAllText(log));
            Assert.Contains("id=\"Login1_bt\"", Get("Portlets.aspx"));
        }

        // A view page's statistics are written on a thread of their own connection: when it does not open, the
        // thread ends without them and closes the connection, as the host's other threads do.
        [Fact]
        public void StatisticsThreadWhoseConnectionFailsEndsQuietly()
        {
            Type type = typeof(DravaTor.DbConnection).Assembly.GetType("DravaTor.C.ViewPageInfo3");
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            object statistics = Activator.CreateInstance(type, true);
            var conn = new DravaTor.DbConnection("Server=127.0.0.1;Port=1;Database=dravator;Uid=dravator;Pwd=dravator;");
            type.GetField("conn", flags).SetValue(statistics, conn);
            type.GetMethod("WriteStatistics_Execute", flags).Invoke(statistics, null);
            Assert.True(conn.IsDisposed);
        }
    }
}
