using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    // The web app on its host: host/start.sh (fastcgi-mono-server4 behind nginx on 127.0.0.1) on a free port,
    // database `dravator` of Config/ConnectionString.txt (made here when missing; the first start makes its tables).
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

        internal static void Host(string arg)
        {
            var p = Process.Start(new ProcessStartInfo("bash", "host/start.sh " + arg) { WorkingDirectory = Repo, UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        public WebHostTests()
        {
            using (var raw = new MySqlConnector.MySqlConnection("Server=127.0.0.1;Uid=dravator;Pwd=dravator;"))
            {
                raw.Open();
                new MySqlConnector.MySqlCommand("CREATE DATABASE IF NOT EXISTS dravator CHARACTER SET utf8mb4", raw).ExecuteNonQuery();
            }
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
        public void UnderConstructionFileSendsPagesThereAndItsRemovalBringsThemBack()
        {
            Assert.Contains("id=\"Login1_bt\"", Get("Portlets.aspx"));
            File.WriteAllText(Path.Combine(Root, "Config/UnderConstruction.txt"), "Back soon");
            Assert.Contains("top.location = 'UnderConstruction.aspx'", Get("Portlets.aspx"));
            Assert.Contains("Back soon", Get("UnderConstruction.aspx"));
            File.Delete(Path.Combine(Root, "Config/UnderConstruction.txt"));
            Assert.Contains("id=\"Login1_bt\"", Get("Portlets.aspx"));
        }
    }
}
