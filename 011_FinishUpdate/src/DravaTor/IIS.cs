/*
 * Reads IIS site settings through the ADSI metabase provider and uses them to edit an
 * application's Web.config in place. IIsWebServers lists the W3SVC sites as rows of id, host name,
 * description and root folder. UpdateWebConfig walks those rows with IIsWebVirtualDirVersion to
 * find the .NET framework version mapped to the given folder when Windows is older than major
 * version 6, and otherwise assumes v2. That version and marker files under the folder's Config
 * subfolder decide which text substitutions are made. Web.config and Config\Framework.txt are only
 * rewritten when their content would change.
 */
using System;
using Microsoft.Win32;
using System.Data;
using System.IO;
using System.Text;
using System.DirectoryServices;

namespace DravaTor {
	public class IIS {
		public static bool Server2008() {
			// True only for Windows major version 6 or later whose registry product name contains
			// "Server".
			return Environment.OSVersion.Version.Major >= 6 && Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion").GetValue("ProductName").ToString().IndexOf("Server") != -1;
		}

		public static DirectoryEntry IIsWebServer(int id) {
			return new DirectoryEntry("IIS://localhost/W3SVC/" + id + "/Root");
		}

		public static DataTable IIsWebServers() {
			DataTable dt = new DataTable();
			dt.Columns.Add("id", typeof(int));
			dt.Columns.Add("name");
			dt.Columns.Add("comment");
			dt.Columns.Add("path");

			try {
				foreach (DirectoryEntry site in new DirectoryEntry("IIS://localhost/W3SVC").Children) {
					if (site.SchemaClassName == "IIsWebServer") {
						// Only IIsWebServer children are sites, and their Name is the numeric site
						// id.
						int id = Convert.ToInt32(site.Name);
						string name = "localhost";
						string comment = site.Properties["ServerComment"].Value.ToString();
						string path = IIsWebServer(id).Properties["Path"].Value.ToString();
						// The trailing backslash lets the folder comparisons in
						// IIsWebVirtualDirVersion match the dir that UpdateWebConfig normalises
						// the same way.
						if (!path.EndsWith("\\")) path += "\\";

						object o = site.Properties["ServerBindings"].Value;
						// ServerBindings holds a single string for one binding and an array for
						// several, so the single case is wrapped to let the loops treat both
						// alike.
						object[] bindings = o is object[] ? ((object[])o) : new object[] { o };
						
						foreach (string binding in bindings)
							if (binding.Split(':')[2] != "") {name = binding.Split(':')[2]; break;}
						foreach (string binding in bindings)
							if (binding.Split(':')[2].StartsWith("www")) { name = binding.Split(':')[2]; break; }
						foreach (string binding in bindings)
							if (binding.Split(':')[2].StartsWith("www") && binding.Split(':')[2].EndsWith(".com")) { name = binding.Split(':')[2]; break; }

						dt.Rows.Add(new object[] { id, name, comment, path });
					}
				}
			}
			catch {
			}
			// Metabase errors are swallowed, so a partial table can be returned; the default row
			// is added only when no site was read.
			if (dt.Rows.Count == 0) dt.Rows.Add(new object[] { 1, "localhost", "Default Web Server", @"C:\Inetpub\wwwroot\" });
			return dt;
		}

		/// <summary>
		/// Searches the directory tree under site, recursing into children, for the node whose
		/// folder equals dir ignoring case, and returns the framework segment of its ScriptMaps or
		/// null.
		/// </summary>
		private static string IIsWebVirtualDirVersion(DirectoryEntry site, string sitepath, string dir) {
			if (sitepath.ToLower() == dir.ToLower()) {
				foreach (string scriptmap in site.Properties["ScriptMaps"]) {
					int i = scriptmap.ToLower().IndexOf(@"\framework\");
					if (i != -1) {
						// For a map containing "\Framework\v2.0.50727\aspnet_isapi.dll", i marks
						// the 11-character "\framework\" and the text up to the next backslash
						// gives "v2.0.50727".
						int l = scriptmap.IndexOf(@"\", i + 11);
						if (l != -1)
							return scriptmap.Substring(i + 11, l - i - 11);
					}
				}
				return null;
			}
			
			foreach (DirectoryEntry vdir in site.Children) {
				if (vdir.SchemaClassName == "IIsWebVirtualDir" || vdir.SchemaClassName == "IIsWebDirectory") {
					// Virtual directories carry their own Path, while plain web directories
					// inherit the parent folder plus their own name.
					string path = sitepath;
					if (vdir.SchemaClassName == "IIsWebVirtualDir") {
						path = vdir.Properties["Path"].Value.ToString();
						if (!path.EndsWith("\\")) path += "\\";
					}
					else {
						path = path + vdir.Name + "\\";
					}

					string s = IIsWebVirtualDirVersion(vdir, path, dir);
					if (s != null) return s;
				}
			}
			return null;
		}

		public static void UpdateWebConfig(string dir) {
			string path, s1;
			string framework = null;
			string replace1 = "<pages validateRequest=\"false\"/>";
			string replace2 = "<pages validateRequest=\"false\" enableEventValidation=\"false\"/>";

			if (!dir.EndsWith("\\")) dir += "\\";
			try {
				if (!File.Exists(path = dir + "Web.config"))
					return;
				StreamReader sr = new StreamReader(path, Encoding.Default);
				string webconfig = sr.ReadToEnd();
				// The original text is kept so the file is written only if a substitution changed
				// something.
				string original = webconfig;
				sr.Close();

				// The mere presence of Developer.txt turns debugging on; its content is not read.
				if (File.Exists(dir + "Config\\Developer.txt")) webconfig = webconfig.Replace("debug=\"false\"", "debug=\"true\"");

				if (File.Exists(path = dir + "Config\\SessionTimeout.txt")) {
					try {
						sr = new StreamReader(path, Encoding.Default);
						// Every quoted "120" is replaced by the raw file text, including any
						// trailing newline.
						webconfig = webconfig.Replace("\"120\"", "\"" + sr.ReadToEnd() + "\"");
						sr.Close();
					}
					catch {
					}
				}

				if (Environment.OSVersion.Version.Major >= 6) {
					framework = "v2";
				}
				else {
					foreach (DataRow row in IIsWebServers().Rows) {
						try {
							// The first site whose tree contains dir decides the version; an error
							// on one site moves on to the next.
							if ((s1 = IIsWebVirtualDirVersion(IIsWebServer((int)row["id"]), (string)row["path"], dir)) != null) {
								framework = s1;
								break;
							}
						}
						catch {
						}
					}
				}

				s1 = null;
				if (File.Exists(path = dir + "Config\\Framework.txt")) {
					try {
						sr = new StreamReader(path, Encoding.Default);
						s1 = sr.ReadToEnd();
						sr.Close();
					}
					catch {
					}
				}
				// Framework.txt is used only when IIS gave no version.
				if (framework == null && s1 != null)
					framework = s1;

				if (framework != null) {
					// Only the first digit after "v" counts: "v1.1.4322" gives 1, "v4.0" gives 4,
					// anything else gives 0 and changes nothing.
					int v = framework.StartsWith("v") && framework.Length >= 2 && char.IsDigit(framework[1]) ? int.Parse(framework.Substring(1, 1)) : 0;
					// Version 1 removes the enableEventValidation attribute and version 2 or later
					// adds it, each only when the other form is present and the target form
					// absent.
					if (v == 1 && webconfig.IndexOf(replace1) == -1 && webconfig.IndexOf(replace2) != -1) 
						webconfig = webconfig.Replace(replace2, replace1);
					else if (v >= 2 && webconfig.IndexOf(replace2) == -1 && webconfig.IndexOf(replace1) != -1) 
						webconfig = webconfig.Replace(replace1, replace2);
				}

				// On a Server edition a system.webServer request limit is added after the closing
				// system.web tag unless maxAllowedContentLength already appears.
				if (Server2008() && webconfig.IndexOf("maxAllowedContentLength") == -1)
					webconfig = webconfig.Replace("</system.web>", "</system.web>\r\n\r\n  <system.webServer>\r\n    <security>\r\n      <requestFiltering>\r\n        <requestLimits maxAllowedContentLength=\"524288000\" />\r\n      </requestFiltering>\r\n    </security>\r\n  </system.webServer>");

				if (webconfig != original) {
					byte[] b = Encoding.Default.GetBytes(webconfig);
					FileStream fs = File.Create(dir + "Web.config");
					fs.Write(b, 0, b.Length);
					fs.Close();
				}

				// Records the detected version for later runs; s1 still holds Framework.txt's
				// text, so an unchanged value is not rewritten.
				if (framework != null && framework != s1) {
					byte[] b = Encoding.Default.GetBytes(framework);
					FileStream fs = File.Create(dir + "Config\\Framework.txt");
					fs.Write(b, 0, b.Length);
					fs.Close();
				}
			}
			catch {
			}
		}
	}
}
