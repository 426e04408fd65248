/*
 * Install runs a fixed sequence of calls: it resolves the folder, SQL connection, IIS root and
 * indexing service, then sets up the virtual directory, catalog and language, and the database if
 * needed. It then writes a permissions log, registers ASP.NET, applies security settings, compiles
 * pages and makes shortcuts. Uninstall finds the catalog name in a config file or the database,
 * removes that catalog and deletes the shortcuts, ignoring each failure. DT and DS fill a table or
 * a set from a query.
 */
using CIODMLib;

using ICSharpCode.SharpZipLib.Zip;

using bralavo;

using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Net;

namespace Installer
{
	public partial class Setup
	{
		public static void Install(string dir, string vdir, string language, bool importUsers, bool createvdir, bool repair)
		{
			// dir is reassigned here, so every later step uses the value InstallDirectory returns
			// rather than the caller's.
			dir = InstallDirectory(dir, language);
			SqlConnection sqlConn = SqlServer(language);
			DirectoryEntry rootDir = CheckIIS(1, language);
			AdminIndexServer idx = CheckIndexingService(language);
			
			string name = "NET Pelnerix Intranet"; 
			// The catalog name is the virtual directory reduced to lowercase letters, so "Intranet
			// 2" gives "intranet".
			string fulltext = Parser.ToASCII(vdir);

			if (createvdir)
			{
				CreateVirtualDirectory(rootDir, 1, dir, vdir, repair, language);
			}
			string newfulltext = CreateCatalog(idx, dir, fulltext, language);
			DefaultLanguage(dir, language);
			// When ExistingDatabase returns true, database creation, the user import and the
			// restore are all skipped.
			bool ok = ExistingDatabase(dir, "http://localhost/" + vdir + "/", name, newfulltext);
			if (!ok)
			{
				string dbname = CreateDatabase(sqlConn, dir, "http://localhost/" + vdir + "/", name, fulltext, newfulltext);

				// Import users from Active Directory

				if (importUsers)
				{
					// The user export runs after CreateDatabase and before RestoreDatabase.
					ActiveDirectory.Export(dir);
				}

				RestoreDatabase(sqlConn, dir, language, dbname);
			}

			string log = Permissions(dir, sqlConn, true);
			// CreateText overwrites any earlier Install.log, and the Logs folder must already
			// exist here.
			TextWriter tw = File.CreateText(dir + "\\Logs\\Install.log");
			tw.Write(log);
			tw.Close();
			
			// Configure ASP.NET for IIS

			string ver = System.Environment.Version.Major + "." + System.Environment.Version.Minor + "." + System.Environment.Version.Build;
			string wdir = System.Environment.ExpandEnvironmentVariables("%windir%");
			try
			{
				RegisterAspNet(wdir, ver);
			}
			catch
			{
			}
			try
			{
				RegisterIsapi(wdir, ver);
			}
			catch
			{
			}

			SecuritySettings();
			// The same start-page URL is requested by CompileWebPages and written into the
			// shortcuts.
			string url = "http://localhost/" + vdir + "/Default.aspx";
			CompileWebPages(url);
			Shortcuts(url);
		}
		
		public static void Uninstall(string dir)
		{
			// Remove last backslash

			if (dir.EndsWith(@"\"))
			{
				// One trailing backslash is removed so the "\\Config" paths below do not double
				// it.
				dir = dir.Substring(0, dir.Length - 1);
			}
			
			// Delete fulltext catalog

			string fulltext = "";
			// Fulltext.txt takes precedence. The database is queried only when that file is
			// missing, and it reads the catalog name of company row id 1.
			if (File.Exists(dir + "\\Config\\Fulltext.txt"))
			{
				try
				{
					StreamReader sr = new StreamReader(dir + "\\Config\\Fulltext.txt", System.Text.Encoding.Default);
					fulltext = sr.ReadToEnd();
					sr.Close();
				}
				catch
				{
				}
			}
			else if (File.Exists(dir + "\\Config\\ConnectionString.txt"))
			{
				try
				{
					StreamReader sr = new StreamReader(dir + "\\Config\\ConnectionString.txt", System.Text.Encoding.Default);
					string connectionstring = sr.ReadToEnd();
					sr.Close();
					SqlConnection conn = new SqlConnection(connectionstring);
					conn.Open();
					fulltext = new SqlCommand("SELECT [fulltext] FROM [scompanies] WHERE [id] = 1", conn).ExecuteScalar().ToString();
					conn.Close();
					conn.Dispose();
				}
				catch
				{
				}
			}
			// An empty name means neither source gave a catalog, so the indexing service is left
			// untouched.
			if (fulltext != "")
			{
				try
				{
					AdminIndexServer idx = new AdminIndexServerClass();
					// The service is stopped before the catalog is removed and started afterwards,
					// even if the removal fails.
					if (idx.IsRunning()) 
					{		
						idx.Stop();
					}
					try
					{
						idx.RemoveCatalog(fulltext, true);
					}
					catch
					{
					}
					idx.Start();
					idx = null;
				}
				catch
				{
				}
			}

			// Remove Internet Explorer shortcuts

			string [] dirs = new string [] {Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\NET Pelnerix"};
			// The first folder is the desktop, which holds a single .url shortcut. The second is a
			// Programs subfolder that is deleted with all its contents.
			if (File.Exists(dirs[0] + @"\NET Pelnerix.url"))
			{
				try
				{
					File.Delete(dirs[0] + @"\NET Pelnerix.url");
				}
				catch
				{
				}
			}
			if (Directory.Exists(dirs[1]))
			{
				try
				{
					Directory.Delete(dirs[1], true);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Fill opens a closed connection and closes it again, so the caller's connection state is
		/// kept.
		/// </summary>
		public static DataTable DT(string query, SqlConnection conn)
		{
			DataTable dt = new DataTable();
			SqlDataAdapter da = new SqlDataAdapter(query, conn);
			da.Fill(dt);
			da.Dispose();
			return dt;
		}

		public static DataSet DS(string query, SqlConnection conn)
		{
			DataSet ds = new DataSet();
			SqlDataAdapter da = new SqlDataAdapter(query, conn);
			da.Fill(ds);
			da.Dispose();
			return ds;
		}
	}
}
