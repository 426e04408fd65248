/*
 * Exercises the FinishUpdate program in two ways on a temp root that holds a Config folder for
 * each test. The first runs it as a separate mono process that must rewrite the session timeout in
 * Web.config from Config/SessionTimeout.txt. The second calls its private static UpdateFile
 * directly while the file that UpdateFile replaces is held open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
    // 011_FinishUpdate run as the updater starts it, on a web root made here. IIS.UpdateWebConfig reads
    // the Windows product name from HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion; Mono keeps that
    // key in files under MONO_REGISTRY_PATH, which the test gives the program's process.
    public class UpdaterTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "finishupdate-" + Guid.NewGuid().ToString("N"));

        public UpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Config"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void FinishUpdateSetsSessionTimeoutFromConfig()
        {
            // The timeout starts at 120 and the file asks for 30, so the final assertion passes
            // only if the program wrote the value.
            File.WriteAllText(Path.Combine(root, "Web.config"),
                "<configuration>\r\n  <system.web>\r\n    <sessionState timeout=\"120\"/>\r\n  </system.web>\r\n</configuration>");
            File.WriteAllText(Path.Combine(root, "Config", "SessionTimeout.txt"), "30");
            string registry = Path.Combine(root, "registry");
            // The key path becomes folders under the registry root, with a values.xml holding the
            // value. MONO_IOMAP=all below lets Mono resolve paths regardless of letter case.
            string key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "windows nt", "currentversion");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values>\n<value name=\"ProductName\" type=\"string\">Windows 7 Professional</value>\n</values>");
            string exe = Path.Combine(root, "FinishUpdate.exe");
            // The program's assembly is referenced by the test, so its location gives the built
            // exe, which is copied into root beside Web.config and Config.
            File.Copy(typeof(FinishUpdate.OfficeChart).Assembly.Location, exe);

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" /j /nb");
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            Process process = Process.Start(start);
            // WaitForExit returns false after 60 seconds, which fails the test while the process
            // keeps running.
            Assert.True(process.WaitForExit(60000));

            Assert.Contains("timeout=\"30\"", File.ReadAllText(Path.Combine(root, "Web.config")));
        }

        [Fact]
        public void FinishUpdateKeepsTheNewFileWhileTheOldOneStaysLocked()
        {
            string path = Path.Combine(root, "Update.exe");
            File.WriteAllText(path, "running updater");
            File.WriteAllText(Path.Combine(root, "Update.new"), "new updater");
            // The old updater still runs and holds its file for all of the program's tries.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                typeof(FinishUpdate.OfficeChart).Assembly.GetType("FinishUpdate.Program")
                    .GetMethod("UpdateFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { path });

            // Because the old file could not be replaced, Update.new must still hold the new text.
            Assert.Equal("new updater", File.ReadAllText(Path.Combine(root, "Update.new")));
        }
    }
}
