/*
 * Finishes an update of an application folder by installing staged files and adjusting
 * configuration. Main parses switches, finds the folder, refreshes the chart DLL, swaps .new files
 * into place, removes two DLLs and edits Web.config through IIS.UpdateWebConfig. Unless run as a
 * job it then shows a localized success message, and finally requests each URL passed with /url,
 * discarding the responses.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using DravaTor;

namespace FinishUpdate {
	static class Program {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			// /j suppresses the message box, /nb expects files directly in the base folder rather
			// than bin, and /url takes the next argument as semicolon-separated URLs.
			bool job = false, v2 = true;
			string url = "";
			for (int i = 0; i < args.Length; i++) {
				string c = args[i].ToLower();
				if (c == "/j" || c == "-j") 
					job = true;
				else if (c == "/nb" || c == "-nb") 
					v2 = false;
				else if (c == "/url" || c == "-url") {
					if (i + 1 < args.Length)
						url = args[i + 1];
				}
			}

			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// When running from bin, dir is trimmed to its parent, so "C:\App\bin\" becomes
			// "C:\App\".
			if (v2 && dir.ToLower().EndsWith("\\bin\\")) dir = dir.Substring(0, dir.Length - 4);

			OfficeChart.Update(dir);
			UpdateFile(dir + (v2 ? "bin\\" : "") + "DravaTorConnection.dll");
			UpdateFile(dir + (v2 ? "bin\\" : "") + "ngef.dll");
			UpdateFile(dir + (v2 ? "bin\\" : "") + "Update.exe");

			// The backup copy is refreshed only if one already exists.
			if (v2 && File.Exists(dir + "bin\\DravaTorConnection.dll") && File.Exists(dir + "Backup\\DravaTorConnection.dll")) {
				try {
					File.Copy(dir + "bin\\DravaTorConnection.dll", dir + "Backup\\DravaTorConnection.dll", true);
				}
				catch {
				}
			}

			if (v2 && File.Exists(dir + "bin\\smtp.dll")) {
				try {
					File.Delete(dir + "bin\\smtp.dll");
				}
				catch {
				}
			}
			
			if (v2 && File.Exists(dir + "bin\\WebPlanner.dll")) {
				try {
					File.Delete(dir + "bin\\WebPlanner.dll");
				}
				catch {
				}
			}
			
			IIS.UpdateWebConfig(dir);

			if (!job) {
				string language;
				if ((language = ReadFile(dir + "Config\\DefaultLanguage.txt")) != null) {
					switch (language) {
						case "ar" : language = "لقد تم التحظير بنجاح"; break;
						case "cz" : case "cs" : language = "Aktualizace byla úspěšně dokončena."; break;
						case "de" : language = "Die Aktualisierung wurde erfolgreich abgeschlossen."; break;
						case "fr" : language = "Actualisation accomplie avec succès"; break;
						default : language = "Update finished successfully."; break;
					}
				}
				else
					language = "Update finished successfully.";

				System.Windows.Forms.MessageBox.Show(language, "NET Pelnerix Update", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
			}

			if (url != "") {
				foreach (string u in url.Split(';')) {
					try {
						WebRequest r = WebRequest.Create(u);
						// A timeout of -1 means each request waits indefinitely for the server.
						r.Timeout = -1;
						StreamReader sr = new StreamReader(r.GetResponse().GetResponseStream());
						sr.ReadToEnd();
						sr.Close();
					}
					catch {
					}
				}
			}
		}

		/// <summary>
		/// Returns the whole text, or an empty string when reading fails.
		/// </summary>
		internal static string ReadFile(string path) {
			try {
				StreamReader sr = new StreamReader(path, Encoding.Default);
				string s = sr.ReadToEnd();
				sr.Close();
				return s;
			}
			catch {
				return "";
			}
		}

		internal static void UpdateFile(string path) {
			// The staged file has the same name with extension "new", so Update.exe is fed from
			// Update.new.
			string tmp = System.IO.Path.ChangeExtension(path, "new");
			if (!System.IO.File.Exists(tmp)) return;
			// Up to ten attempts one second apart allow for a locked target; after the tenth
			// failure the staged file stays for a later run.
			for (int i = 0; i < 10; i++) {
				try {
					System.IO.File.Copy(tmp, path, true);
				}
				catch {
					if (i == 9) return;
					Thread.Sleep(1000);
					continue;
				}
				break;
			}
			// The staged file is deleted only after a successful copy.
			File.Delete(tmp);
		}
	}
}
