/*
 * Loads an assembly from a file path by reading the whole file into memory and handing the bytes
 * to Assembly.Load, rather than loading it by path.
 */
using System;
using System.IO;
using System.Reflection;

namespace BRIRENEX.WebPlanner {
	internal class AssemblyUtil
	{
		private AssemblyUtil() {}

		public static Assembly LoadAssembly(string assemblyFileName)
		{
			string fileName = assemblyFileName;
			// The check ignores letter case, so "Plugin" opens "Plugin.dll" while "Plugin.DLL" is
			// used as given.
			if (!fileName.ToLower().EndsWith(".dll")) {
				fileName+= ".dll";
			}

			FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			try {
				BinaryReader binReader = new BinaryReader(fileStream);
				try {
					AssemblyName assemblyName = AssemblyName.GetAssemblyName(fileName);
					// Convert.ToInt32 throws OverflowException for a file longer than int.MaxValue
					// bytes.
					return Assembly.Load(binReader.ReadBytes(Convert.ToInt32(fileStream.Length)));
				} finally {
					binReader.Close();
				}
			} finally {
				fileStream.Close();
			}
		}
	}
}
