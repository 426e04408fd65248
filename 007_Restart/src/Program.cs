/*
 * Toggles a marker file in the working directory, deleting it if present and otherwise creating it
 * empty, then prints a message and waits.
 */
using System;
using System.IO;

namespace Restart {
    class Program {
        static void Main(string[] args) {
            string File="Restart.txt";
            if (System.IO.File.Exists(File)) {
                System.IO.File.Delete(File);
            } else {
                FileStream fs = System.IO.File.Create(File);
                // Closing at once frees the handle and leaves the new file empty.
                fs.Close();
            }
            Console.WriteLine("NET Pelnerix was successfully restarted. Press any key co continue...");
            Console.ReadLine();
        }
    }
}
