/*
 * Runs the Activate, Deactivate and Restart console programs in this process, each test in a fresh
 * temporary working directory, and checks the files they leave there. The constructor makes the
 * folder and changes into it, and Dispose changes back and deletes it. Run feeds the given text as
 * standard input, discards output and calls the program's non-public static Main by reflection,
 * restoring the console afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // 002_Activate, 003_Deactivate and 007_Restart act on a file in the working directory.
    public class ConsoleProgramsTests : IDisposable
    {
        readonly string previous = Environment.CurrentDirectory;
        readonly string folder = Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"));

        public ConsoleProgramsTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
        }

        static void Run(string assembly, string input)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            Console.SetIn(new StringReader(input));
            Console.SetOut(TextWriter.Null);
            try
            {
                // Main is looked up as non-public and static on the class Program in the namespace
                // named like the assembly.
                Assembly.Load(assembly).GetType(assembly + ".Program")
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
        }

        [Fact]
        public void ActivateRemovesUnderConstructionAndIgnoresItsAbsence()
        {
            File.WriteAllText("UnderConstruction.txt", "down");
            Run("Activate", "");
            Assert.False(File.Exists("UnderConstruction.txt"));
            // A second run with no file left must not throw.
            Run("Activate", "");
            Assert.False(File.Exists("UnderConstruction.txt"));
        }

        [Fact]
        public void DeactivateWritesTheTypedMessage()
        {
            // The typed message, ended by a blank line, becomes the file's whole content; with
            // only blank lines the file is still written but empty.
            Run("Deactivate", "Back at noon\n\n");
            Assert.Equal("Back at noon", File.ReadAllText("UnderConstruction.txt"));
            Run("Deactivate", "\n\n");
            Assert.Equal(0, new FileInfo("UnderConstruction.txt").Length);
        }

        [Fact]
        public void RestartTogglesRestartFile()
        {
            // Each run switches the file: created by the first, removed by the second.
            Run("Restart", "\n");
            Assert.True(File.Exists("Restart.txt"));
            Run("Restart", "\n");
            Assert.False(File.Exists("Restart.txt"));
        }
    }
}
