/*
 * Deletes UnderConstruction.txt from the current working directory if it is there.
 */
using System.IO;

namespace Activate
{
    class Program
    {
        static void Main(string[] args)
        {
            string fileName = "UnderConstruction.txt";
            // The relative name resolves against the working directory, not the executable's
            // folder.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
    }
}
