using System;
using System.Collections;
using System.IO;

namespace DravaTor.C
{
	/// <summary>
	/// Print templates: the files in the web root's Templates folder.
	/// </summary>
	class Template
	{
		/// <summary>
		/// The names of the template files, sorted.
		/// </summary>
		public static ArrayList Get()
		{
			ArrayList list = new ArrayList();
			string dir = System.Config.RootPath + "Templates\\";
			if (Directory.Exists(dir))
				foreach (string file in Directory.GetFiles(dir))
					list.Add(Path.GetFileName(file));
			list.Sort(StringComparer.OrdinalIgnoreCase);
			return list;
		}
	}
}
