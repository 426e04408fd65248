/*
 * Saves a console-entered message to UnderConstruction.txt and prints which deactivation the
 * message implies: an empty one means forms are limited to administrators.
 */
using System;
using System.IO;
using System.Text;

namespace Deactivate
{
  class Program
  {
    static void Main(string[] args)
    {
      Console.Write("Please enter the error message: ");
      string strError = Console.ReadLine();

      byte[] buffer = Encoding.Default.GetBytes(strError);
      // File.Create overwrites any existing file, so an empty message still leaves an empty file.
      FileStream fs = File.Create("UnderConstruction.txt");
      fs.Write(buffer, 0, buffer.Length);
      fs.Close();

      Console.WriteLine();
      // Only the message length picks the wording.
      if (strError.Length == 0)
        Console.WriteLine("Edit forms and view pages were deactivated for users\r\nwithout administrator rights!");
      else
        Console.WriteLine(@"NET Pelnerix was deactivated!");

      Console.WriteLine();
      Console.WriteLine(@"Press any key co continue...");

      Console.ReadLine();
    }
  }
}
