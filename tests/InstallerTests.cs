/*
 * Calls Setup.Install directly on a temporary install folder with empty Config and Logs
 * subfolders, changing only whether a database is created and the virtual directory name. The
 * tests check which files the call writes: the language file, the install log and, when the
 * database step fails, no connection string file.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    // 008_Installer: the 20-argument Setup.Install of Setup.exe's dialog (run with MONO_IOMAP=all).
    public class InstallerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));

        public InstallerTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            Directory.CreateDirectory(Path.Combine(dir, "Logs"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Every other argument is fixed; "de" is the language that must end up in
        /// DefaultLanguage.txt.
        /// </summary>
        void Install(bool createdb, string vdir = "Intranet")
        {
            Installer.Setup.Install(false, 1, "localhost", "Default Web Site", vdir, dir, "de",
                false, false, false, createdb, false, false, false, "", "", false, false, false, false);
        }

        string Read(string name)
        {
            return File.ReadAllText(Path.Combine(dir, name));
        }

        [Fact]
        public void InstallWithoutHostStepsWritesTheDefaultLanguage()
        {
            Install(false);
            Assert.Equal("de", Read("Config/DefaultLanguage.txt"));
            // Config must hold only the language file, and the log must stay empty when no step
            // fails.
            Assert.Equal(new[] { "DefaultLanguage.txt" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(dir, "Config")), Path.GetFileName));
            Assert.Equal("", Read("Logs/Install.log"));
        }

        [Fact]
        public void InstallTakesAVirtualDirectoryWithLettersOutsideTheAccentMap()
        {
            // The catalog name is made of the alias's Latin letters; Polish and Cyrillic ones are left out.
            Install(false, "Łódź-Интранет");
            Assert.Equal("de", Read("Config/DefaultLanguage.txt"));
        }

        [Fact]
        public void InstallLogsTheDatabaseStepWhenSqlServerIsAbsent()
        {
            // Install throws a plain Exception whose message starts like the log's line, and the
            // connection string file is never written.
            Exception e = Assert.Throws<Exception>(() => Install(true));
            Assert.StartsWith("Database: Der SQL Server ist nicht gestartet.", Read("Logs/Install.log"));
            Assert.StartsWith("Database: ", e.Message);
            Assert.False(File.Exists(Path.Combine(dir, "Config/ConnectionString.txt")));
        }
    }
}
