/*
 * Runs the FileUpload program's Main in this process with command-line switches and checks the
 * files it leaves behind. Each test gets its own temporary parent with a Holiday folder made the
 * current directory, because the program works on the current folder and takes its name from it.
 * Dispose restores the previous directory and deletes the parent with everything in it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    // 010_FileUpload's /Z (zip the working folder) and /G (the gallery's description.txt), run from Main
    // in a folder named "Holiday"; the upload after /Z goes to a closed port on 127.0.0.1 and fails.
    public class FileUploadTests : IDisposable
    {
        readonly string previous = Environment.CurrentDirectory;
        readonly string parent = Path.Combine(Path.GetTempPath(), "fileupload-" + Guid.NewGuid().ToString("N"));
        readonly string folder;

        public FileUploadTests()
        {
            folder = Path.Combine(parent, "Holiday");
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(parent, true);
        }

        /// <summary>
        /// Main is private and static, so it is found by reflection; console output is muted and
        /// then restored in finally, even when Main throws.
        /// </summary>
        static void Run(params string[] args)
        {
            TextWriter stdout = Console.Out;
            Console.SetOut(TextWriter.Null);
            try
            {
                Assembly.Load("FileUpload").GetType("FileUpload.Program")
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(stdout);
            }
        }

        [Fact]
        public void ZipPacksTheFolderFilesAndNotItself()
        {
            foreach (string name in new string[] { "a.txt", "b.txt", "c.txt" })
                File.WriteAllText(name, name);
            // The zip must be left in the folder even though the upload to port 1 fails.
            Run("/Z", "/Q", "http://127.0.0.1:1/FileUpload/WebService.asmx", "pwd");
            using (ZipFile zip = new ZipFile(Path.Combine(folder, "Holiday.zip")))
                Assert.Equal(new string[] { "a.txt", "b.txt", "c.txt" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void GalleryDescribesTheParentRowWithTheFolderName()
        {
            Run("/G");
            // The first line of description.txt, split at | and trimmed, must be .. and the
            // folder's name.
            Assert.Equal(new string[] { "..", "Holiday" }, File.ReadAllLines("description.txt")[0].Split('|').Select(f => f.Trim()).ToArray());
        }

        [Fact]
        public void GalleryReduceKeepsTheTransparentAreasOfAWidePng()
        {
            // Left half transparent, right half blue.
            using (Bitmap image = new Bitmap(1000, 100, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(image))
                    graphics.FillRectangle(Brushes.Blue, 500, 0, 500, 100);
                image.Save(Path.Combine(folder, "wide.png"), ImageFormat.Png);
            }
            Run("/G", "/R");
            using (Bitmap image = new Bitmap(Path.Combine(folder, "wide.png")))
            {
                // Reduced from 1000 to 750 wide, a factor of 0.75, the edge moves to 375: x 100
                // maps back to about 133 in the transparent half, and x 650 to about 867 in the
                // blue half.
                Assert.Equal(750, image.Width);
                Assert.Equal(0, image.GetPixel(100, 50).A);
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(650, 50).ToArgb());
            }
        }
    }
}
