/*
 * Builds a throwaway folder holding an update zip and an old web root, runs Update.Common.Extract
 * on them by reflection, and checks which web files are replaced, removed, kept or set beside the
 * running updater. xUnit makes a new instance for each test, so every test gets its own GUID-named
 * folder from the constructor and loses it in Dispose.
 */
using System;
using System.IO;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    // 006_Update's Common.Extract on a web root made here, with an update package made here.
    // Needs ProjectReference ../006_Update/Update.csproj (builds once DravaTor.dll does).
    public class UpdateTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        readonly string root, package;

        public UpdateTests()
        {
            root = Path.Combine(folder, "web") + Path.DirectorySeparatorChar;
            package = Path.Combine(folder, "update.zip");
            Write("pkg/Default.aspx", "new page");
            Write("pkg/Config/Version.txt", "2.1");
            Write("pkg/bin/Update.exe", "new updater");
            // The zip is recursive with a null filter, so every file under pkg goes in with a path
            // relative to pkg, such as Config/Version.txt.
            new FastZip().CreateZip(package, Path.Combine(folder, "pkg"), true, null);

            // The old root mixes a page the package replaces, pages it no longer has, a user
            // upload, config files and the updater in use.
            Write("web/Default.aspx", "old page");
            Write("web/Old.aspx", "page no longer shipped");
            Write("web/Columns/Gone.aspx", "page no longer shipped");
            Write("web/Files/upload.txt", "user file");
            Write("web/Config/Version.txt", "2.0");
            Write("web/Config/SessionTimeout.txt", "30");
            Write("web/bin/Update.exe", "running updater");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        void Write(string path, string text)
        {
            path = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        string Read(string path)
        {
            path = Path.Combine(root, path);
            // A missing file reads as null, so the tests can assert that Extract removed it.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        void Extract(bool config)
        {
            Type common = Assembly.Load("Update").GetType("Update.Common");
            // Extract is static, so the target is null. The object array must match its parameter
            // order, with the config flag third.
            common.GetMethod("Extract").Invoke(null, new object[] { package, root, config, "update.zip", true, false });
        }

        [Fact]
        public void ExtractUnpacksPackageOverWebRoot()
        {
            Extract(true);

            Assert.Equal("new page", Read("Default.aspx"));
            Assert.Equal("2.1", Read("Config/Version.txt"));
            // Pages the package lacks are gone, including one in a subfolder.
            Assert.Null(Read("Old.aspx"));
            Assert.Null(Read("Columns/Gone.aspx"));
            Assert.Equal("user file", Read("Files/upload.txt"));
            Assert.Equal("30", Read("Config/SessionTimeout.txt"));
            // The updater in use is left as it was, and the packaged one lands next to it as
            // Update.new.
            Assert.Equal("running updater", Read("bin/Update.exe"));
            Assert.Equal("new updater", Read("bin/Update.new"));
        }

        [Fact]
        public void ExtractWithoutConfigKeepsConfig()
        {
            Extract(false);

            Assert.Equal("new page", Read("Default.aspx"));
            // Without the config flag the page is still replaced, but Config/Version.txt keeps its
            // old value.
            Assert.Equal("2.0", Read("Config/Version.txt"));
        }
    }
}
