/*
 * Sets up a machine for the intranet web application. It checks for IIS, Indexing Service and a
 * local SQL Server; creates or repairs the IIS virtual directory, a full-text catalog and a
 * database restored from a language package; grants account rights; registers ASP.NET; writes
 * registry launch rights and creates shortcuts. Install calls the helpers in a fixed order, passes
 * the chosen catalog name into the database step, and records outcomes in two builders that Failed
 * fills. Config files under the install directory carry results between runs: CreateDatabase
 * writes ConnectionString.txt, and ExistingDatabase reads it back on a later run.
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
		/// <summary>
		/// The steps of the six-argument Install, each under the option Setup's dialog gives for it. A
		/// step that fails is written to Logs\Install.log under its name and the other steps still run;
		/// at the end the failures are thrown as one exception. Both callers pass false for the first
		/// and the last argument, which nothing here reads.
		/// </summary>
		public static void Install(bool first, int site, string siteName, string siteComment, string vdir, string dir, string language,
			bool createvdir, bool repairvdir, bool createcatalog, bool createdb, bool dbpermissions, bool dirpermissions, bool importusers,
			string ldapserver, string ldapdomain, bool regiis, bool isapi, bool shortcuts, bool last)
		{
			// InstallDirectory runs outside any try, so a missing Config folder throws straight
			// out of Install before any step runs or the log is written.
			dir = InstallDirectory(dir, language);

			string name = "NET Pelnerix Intranet";
			// fulltext is the base name for both the catalog and the database; newfulltext starts
			// equal and changes only when CreateCatalog picks a numbered name.
			string fulltext = Parser.ToASCII(vdir);
			string newfulltext = fulltext;
			string url = "http://" + siteName + "/" + vdir + "/";
			StringBuilder log = new StringBuilder();
			StringBuilder failed = new StringBuilder();

			if (createvdir || repairvdir)
			{
				try
				{
					// CheckIIS is called inside the same try, so its exception is also logged
					// under "Virtual directory".
					CreateVirtualDirectory(CheckIIS(site, language), site, dir, vdir, repairvdir, language);
				}
				catch (Exception e)
				{
					Failed(log, failed, "Virtual directory", e);
				}
			}

			if (createcatalog)
			{
				try
				{
					newfulltext = CreateCatalog(CheckIndexingService(language), dir, fulltext, language);
					// Written only after CreateCatalog returns; if it throws, Fulltext.txt is left
					// as it was and newfulltext keeps the base name.
					TextWriter twc = File.CreateText(dir + "\\Config\\Fulltext.txt");
					twc.Write(newfulltext);
					twc.Close();
				}
				catch (Exception e)
				{
					Failed(log, failed, "Fulltext catalog", e);
				}
			}

			// Not wrapped in a try: a failure to write DefaultLanguage.txt ends Install here,
			// skipping the later steps and the log.
			DefaultLanguage(dir, language);

			if (createdb)
			{
				try
				{
					SqlConnection sqlConn = SqlServer(language);
					// An existing database named by ConnectionString.txt is updated and kept; only
					// when that fails is a new one created and then filled from the backup.
					if (!ExistingDatabase(dir, url, name, newfulltext))
					{
						// CreateDatabase runs first as the argument, so RestoreDatabase receives
						// the name that was actually created.
						RestoreDatabase(sqlConn, dir, language, CreateDatabase(sqlConn, dir, url, name, fulltext, newfulltext));
					}
				}
				catch (Exception e)
				{
					Failed(log, failed, "Database", e);
				}
			}

			// Import users from Active Directory

			if (importusers)
			{
				try
				{
					ActiveDirectory.Export(dir, ldapserver, ldapdomain);
				}
				catch (Exception e)
				{
					Failed(log, failed, "Active Directory import", e);
				}
			}

			if (dirpermissions)
			{
				// Not wrapped: Permissions catches errors per account and only appends them to the
				// log, so directory rights never make Install throw.
				log.Append(Permissions(dir, null, true));
			}
			if (dbpermissions)
			{
				try
				{
					// SqlServer, or the Open inside Permissions, can throw and is logged as a step
					// failure; per-account errors again go only to the log.
					log.Append(Permissions(dir, SqlServer(language), false));
				}
				catch (Exception e)
				{
					Failed(log, failed, "Database permissions", e);
				}
			}

			// Configure ASP.NET for IIS

			string ver = System.Environment.Version.Major + "." + System.Environment.Version.Minor + "." + System.Environment.Version.Build;
			// With ver above, runtime 2.0.50727 points both registration steps at
			// %windir%\Microsoft.NET\Framework\v2.0.50727.
			string wdir = System.Environment.ExpandEnvironmentVariables("%windir%");
			if (regiis)
			{
				try
				{
					RegisterAspNet(wdir, ver);
				}
				catch (Exception e)
				{
					Failed(log, failed, "ASP.NET registration", e);
				}
			}
			if (isapi)
			{
				try
				{
					RegisterIsapi(wdir, ver);
				}
				catch (Exception e)
				{
					Failed(log, failed, "ISAPI registration", e);
				}
			}

			// Runs on every Install whatever the options are, and swallows its own errors.
			SecuritySettings();

			if (createvdir || repairvdir)
			{
				// Runs only when the virtual directory step was chosen; its errors are swallowed,
				// so it never adds to the failures.
				CompileWebPages(url + "Default.aspx");
			}

			if (shortcuts)
			{
				try
				{
					Shortcuts(url + "Default.aspx");
				}
				catch (Exception e)
				{
					Failed(log, failed, "Shortcuts", e);
				}
			}

			// Overwrites the log of any earlier run. It is written before the throw, so it holds
			// the failure lines as well as the permission results.
			TextWriter tw = File.CreateText(dir + "\\Logs\\Install.log");
			tw.Write(log.ToString());
			tw.Close();

			// failed holds one "step: message" line per failed step, e.g. "Database:
			// ...\r\nShortcuts: ...\r\n", and becomes the exception's message.
			if (failed.Length != 0)
			{
				throw new Exception(failed.ToString());
			}
		}

		/// <summary>
		/// Drops the full-text catalog that Install creates for the virtual directory, as Uninstall
		/// drops it.
		/// </summary>
		public static void RemoveCatalog(bool first, string dir, string vdir)
		{
			// Removes the catalog named Parser.ToASCII(vdir), the base name Install derives; every
			// error, a missing Indexing Service included, is swallowed.
			try
			{
				AdminIndexServer idx = new AdminIndexServerClass();
				if (idx.IsRunning()) 
				{		
					// The service is stopped for the removal and started again afterwards, even if
					// it was not running before.
					idx.Stop();
				}
				try
				{
					idx.RemoveCatalog(Parser.ToASCII(vdir), true);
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

		/// <summary>
		/// DravaTor.IIS.Server2008; a system without the Windows version key in its registry is not one.
		/// </summary>
		public static bool Server2008()
		{
			try
			{
				// Any exception from the check counts as not Server 2008.
				return DravaTor.IIS.Server2008();
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Appends the same "step: message" line to the log written to Install.log and to the list
		/// that Install throws at the end.
		/// </summary>
		static void Failed(StringBuilder log, StringBuilder failed, string step, Exception e)
		{
			log.Append(step + ": " + e.Message + "\r\n");
			failed.Append(step + ": " + e.Message + "\r\n");
		}

		/// <summary>
		/// Install's directory without its last backslash, checked to hold Config.
		/// </summary>
		static string InstallDirectory(string dir, string language)
		{
			// Remove last backslash

			if (dir.EndsWith(@"\"))
			{
				// Only one trailing backslash is removed: "C:\Pelnerix\" becomes "C:\Pelnerix", so
				// later paths can append "\\Config" and similar.
				dir = dir.Substring(0, dir.Length - 1);
			}

			// Check existence of Config subdirectory

			if (!Directory.Exists(dir + "\\Config"))
			{
				// Install does not catch this exception, so it reaches the caller unchanged.
				throw new Exception(Dictionary.Get(
					"Adresář \"" + dir + "\\Config\" nebyl nalezen. Instalace proběhla neúspěšně.",
					"Directory \"" + dir + "\\Config\" could not be found on your computer. Installation process failed.",
					"Das Verzeichnis \"" + dir + "\\Config\" konnte auf dem Computer nicht gefunden werden. Die Installation ist fehlerhaft.",
					"Carnet d'adresses \"" + dir + "\\Config\" introuvable. L'installation a échoué.",
					language));
			}
			return dir;
		}

		/// <summary>
		/// The local SQL Server's master database, checked to be running.
		/// </summary>
		static SqlConnection SqlServer(string language)
		{
			// Check if SQL Server is running

			SqlConnection sqlConn = new SqlConnection("server=(local);Trusted_Connection=true;database=master");
			try
			{
				// The connection is opened and closed once as a probe and returned closed; callers
				// open it themselves. Any failure to open is reported as SQL Server not running.
				sqlConn.Open();
				sqlConn.Close();
			}
			catch
			{
				throw new Exception(Dictionary.Get(
					"SQL Server není spuštěn. Po instalaci SQL Serveru nebo MSDE je nutné restartovat Váš počítač. Prosím restartuje počítač a stusťte tuto instalaci znovu.",
					"SQL Server is not running. It is necessary to restart your computer after installation of SQL Server or MSDE is complete. Please restart your computer and run this setup again.",
					"Der SQL Server ist nicht gestartet. Nach erfolgreicher Installation von SQL Server bzw. MSDE muss der Computer neu gestartet werden. Bitte starten Sie den Computer und danach das Setup erneut.",
					"Serveur SQL n'est pas actif. Il est indispensable de redémarrer votre ordinateur après l'installation du Serveur SQL ou MSDE. Veuillez redémarrer votre ordinateur et renouvelez ensuite cette installation.",
					language));
			}
			return sqlConn;
		}

		/// <summary>
		/// The root of web site <paramref name="site"/> in IIS.
		/// </summary>
		static DirectoryEntry CheckIIS(int site, string language)
		{
			// Check IIS

			DirectoryEntry rootDir;
			try
			{
				rootDir = new DirectoryEntry("IIS://localhost/W3SVC/" + site + "/Root");
			}
			catch
			{
				throw new Exception(Dictionary.Get(
					"Internet Information Server (IIS) není spuštěn. Ověřte prosím, zda je služba IIS nainstalována na Vašem počítači a poté spusťte tuto instalaci znovu.",
					"Internet Information Server (IIS) is not running. Please ensure that IIS is installed on your computer and run this setup again.",
					"Der Internet-Informationsdienst (IIS) ist nicht gestartet. Bitte stellen Sie sicher, dass der IIS auf diesem Computer installiert und gestartet ist. Bitte führen Sie danach das Setup erneut aus.",
					"Internet Information Server (IIS) n'est pas actif. Veuillez vérifier si le service IIS est bien installé dans votre ordinateur et redémarrez ensuite cette installation.",
					language));
			}
			return rootDir;
		}

		static AdminIndexServer CheckIndexingService(string language)
		{
			// Check Indexing service

			AdminIndexServer idx;
			try
			{
				// Any failure to create the admin object is reported as the service not running.
				idx = new AdminIndexServerClass();
			}
			catch
			{
				throw new Exception(Dictionary.Get(
					"Služba Indexing Service není spuštěna. Ověřte prosím, zda je služba Indexing Service nainstalována na Vašem počítači a poté spusťte tuto instalaci znovu.",
					"Indexing Service is not running. Please ensure that Indexing Service is installed on your computer and run this setup again.",
					"Der Indexdienst ist nicht gestartet. Bitte stellen Sie sicher, dass der Indexdienst auf diesem Computer installiert und gestartet ist. Bitte führen Sie danach das Setup erneut aus.",
					"La fonction Indexing Service n'est pas active. Veuillez vérifier si la fonction Indexing Service est bien installée dans votre ordinateur et redémarrez ensuite cette installation.",
					language));
			}
			return idx;
		}

		/// <summary>
		/// A directory found by Find counts as existing. Otherwise one is created, and errors while
		/// creating it are swallowed, so the later binding can fail silently too.
		/// </summary>
		static void CreateVirtualDirectory(DirectoryEntry rootDir, int site, string dir, string vdir, bool repair, string language)
		{
			// Create virtual directory

			DirectoryEntry entry;
			DirectoryEntry child;
			bool exist = false;
			try
			{
				// Find throws when no such child exists, which leads to creating it.
				entry = rootDir.Children.Find(vdir, "IIsWebVirtualDir");
				exist = true;
			}
			catch
			{
				try
				{
					rootDir.RefreshCache();
					entry = rootDir.Children.Add(vdir, "IIsWebVirtualDir");
					// The new application points at the install directory, with browsing off,
					// scripts allowed and a 60-minute session timeout; AppCreate makes it an IIS
					// application.
					entry.Properties["Path"].Insert(0, dir);
					entry.Properties["EnableDirBrowsing"].Insert(0, false);
					entry.Properties["AppFriendlyName"].Insert(0, vdir);
					entry.Properties["AccessScript"].Insert(0, true);
					entry.Properties["AspSessionTimeout"].Insert(0, 60);
					entry.Invoke("AppCreate", new object[]{true});
					entry.CommitChanges();
					rootDir.CommitChanges();
				}
				catch
				{
				}
			}
			// A found directory is an error unless repair was asked for; a repair goes on to the
			// subfolder settings.
			if (exist && !repair)
			{
				throw new Exception(Dictionary.Get(
					"Virtuální adresář \"" + vdir + "\" již existuje. Zvolte prosím unikátní alias.",
					"Virtual directory \"" + vdir + "\" already exists. Please choose unique alias.",
					"Virtuelles Verzeichnis \"" + vdir + "\" existiert bereits. Wählen Sie bitte einen eindeutigen Alias.",
					"Le dossier virtuel \"" + vdir + "\" existe déjà. Veuillez choisir un alias unique.",
					language));
			}
			// Binds by path, so the subfolder settings apply whether the directory was found or
			// just created.
			entry = new DirectoryEntry("IIS://localhost/W3SVC/" + site + "/Root/" + vdir);
			try
			{
				// These folders get read access turned off and Temp gets write access; an
				// exception in any Add silently ends the rest.
				string [] folders1 = new String[] {"Backup", "bin", "Config", "Files", "Install", "Logs", "Synchro"};
				foreach(string folder1 in folders1)
				{
					child = entry.Children.Add(folder1, "IIsWebDirectory");
					child.Properties["AccessRead"].Insert(0, false);
					child.CommitChanges();
				}
				string [] folders2 = new String[] {"Temp"};
				foreach(string folder2 in folders2)
				{
					child = entry.Children.Add(folder2, "IIsWebDirectory");
					child.Properties["AccessWrite"].Insert(0, true);
					child.CommitChanges();
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Creates the catalog over the Files folder under the first free name and returns the name.
		/// </summary>
		static string CreateCatalog(AdminIndexServer idx, string dir, string fulltext, string language)
		{
			// Check Indexing Service

			ICatAdm cat;
			// Tries fulltext, then fulltext0, fulltext1 and so on until GetCatalogByName throws:
			// with "Intranet" and "Intranet0" taken, the result is "Intranet1".
			string newfulltext = fulltext;
			int n = 0;
			bool catalogOK = false;
			while (!catalogOK)
			{
				try 
				{
					cat = (ICatAdm) idx.GetCatalogByName(newfulltext);
					newfulltext = fulltext + n;
					n++;
				}
				catch 
				{
					catalogOK = true;
				}
			}

			// Check Indexing Service status and create catalog

			if (idx.IsRunning()) 
			{		
				// The service is stopped while the catalog is added over the Files folder and
				// started again afterwards, whether or not it was running before.
				idx.Stop();
			}
			try 
			{
				idx.AddCatalog(newfulltext, dir + "\\Files");
				cat = (ICatAdm) idx.GetCatalogByName(newfulltext);
				cat.AddScope(dir + "\\Files", false, null, null);
			}
			catch
			{
				// A failure here is reported, after the restart, as a catalog already existing in
				// Files.
				catalogOK = false;
			}
			idx.Start();
			cat = null;
			idx = null;
			if (!catalogOK)
			{
				throw new Exception(Dictionary.Get(
					"V adresáři \"" + dir + "\\Files\" byl nalezen aktivní fulltextový katalog. Prosím odstraňte tento katalog ve službě Indexing Service a poté spusťte tuto instalaci znovu.",
					"An existing fulltext catalog was found in directory \"" + dir + "\\Files\". Please remove this catalog from Indexing Service and run this setup again.",
					"Es wurde ein bereits vorhandener Voll-Text Katalog im Verzeichnis \"" + dir + "\\Files\" gefunden. Bitte löschen Sie diesen Katalog im Indexdienst und führen Sie danach das Setup erneut aus.",
					"Un catalogue \"fulltexte\" actif a été trouvé dans le carnet d'adresses \"" + dir + "\\Files\". Veuillez supprimer ce catalogue de l'Indexing Service et redémarrez ensuite cette installation.",
					language));
			}
			return newfulltext;
		}

		/// <summary>
		/// Overwrites Config\DefaultLanguage.txt with the language code and no line break.
		/// </summary>
		static void DefaultLanguage(string dir, string language)
		{
			// Default language

			TextWriter tw = File.CreateText(dir + "\\Config\\DefaultLanguage.txt");
			tw.Write(language);
			tw.Close();
		}

		/// <summary>
		/// Points the database of Config\ConnectionString.txt at this installation; false where there is none.
		/// </summary>
		static bool ExistingDatabase(string dir, string url, string name, string newfulltext)
		{
			// Attempt to connect to existing database

			string connectionstring = "";
			// Any failure reading the file, opening the connection or running the update leaves ok
			// false, so Install creates a new database instead.
			bool ok = false;
			if (File.Exists(dir + "\\Config\\ConnectionString.txt"))
			{
				try
				{
					connectionstring = "";
					StreamReader sr = new StreamReader(dir + "\\Config\\ConnectionString.txt", System.Text.Encoding.Default);
					connectionstring = sr.ReadToEnd();
					sr.Close();
					SqlConnection conn2 = new SqlConnection(connectionstring);
					conn2.Open();
					// Row 1 of scompanies takes the new catalog name, the product name and the
					// url; each value passes through ParserSql.ToString.
					new SqlCommand(
						"UPDATE [scompanies] SET [fulltext] = " + ParserSql.ToString(newfulltext) +
						", [name] = " + ParserSql.ToString(name) +
						", [url] = " + ParserSql.ToString(url) +
						" WHERE [id] = 1", conn2).ExecuteNonQuery();
					conn2.Close();
					conn2.Dispose();
					ok = true;
				}
				catch
				{
				}
			}
			return ok;
		}

		/// <summary>
		/// Creates the database under the first free name, writes its Config files and returns its name.
		/// </summary>
		static string CreateDatabase(SqlConnection sqlConn, string dir, string url, string name, string fulltext, string newfulltext)
		{
			// Create database

			string dbname = fulltext;
			// Names tried are fulltext, fulltext0, fulltext1 and so on. A name that opens already
			// exists and is skipped; one that does not open is created, and a failed CREATE also
			// moves on. With "Intranet" present and "Intranet0" free, the result is "Intranet0".
			string dbconnectionstring = "server=(local);Trusted_Connection=true;database=";
			int n = 0;
			bool databaseOK = false;
			while (!databaseOK)
			{
				try
				{
					SqlConnection testConn = new SqlConnection(dbconnectionstring + dbname);
					testConn.Open();
					testConn.Close();
					testConn.Dispose();
					dbname = fulltext + n;
					n++;
				}
				catch
				{
					// An Open failure here lies outside the inner try and leaves CreateDatabase;
					// Install logs it as the database step.
					sqlConn.Open();
					try
					{
						new SqlCommand("CREATE DATABASE [" + dbname + "]", sqlConn).ExecuteNonQuery();
						// fulltext now holds the created name, so the connection string below
						// names that database.
						fulltext = dbname;
						databaseOK = true;
					}
					catch
					{
						dbname = fulltext + n;
						n++;
					}
					sqlConn.Close();
				}
			}

			// Save connection string and configuration variables

			TextWriter twc = File.CreateText(dir + "\\Config\\ConnectionString.txt");
			// ConnectionString.txt is what ExistingDatabase reads on a later run; Fulltext.txt
			// gets the catalog name, which may differ from the database name.
			twc.Write(dbconnectionstring + fulltext);
			twc.Close();
			twc = File.CreateText(dir + "\\Config\\Fulltext.txt");
			twc.Write(newfulltext);
			twc.Close();
			twc = File.CreateText(dir + "\\Config\\Name.txt");
			twc.Write(name);
			twc.Close();
			twc = File.CreateText(dir + "\\Config\\URL.txt");
			twc.Write(url);
			twc.Close();
			return dbname;
		}

		/// <summary>
		/// Fills the new database from db.bak in Install\&lt;language&gt;.zip, e.g. Install\en.zip;
		/// with no such package the database is left as created.
		/// </summary>
		static void RestoreDatabase(SqlConnection sqlConn, string dir, string language, string dbname)
		{
			// Unzip language package and create database

			string filename = dir + "\\Install\\" + language + ".zip";
			if (File.Exists(filename))
			{
				string dbbak = dir + "\\db.bak";
				ZipInputStream s = new ZipInputStream(File.OpenRead(filename));
				ZipEntry zipentry;
				while((zipentry = s.GetNextEntry()) != null)
				{
					if (zipentry.Name != @"" && zipentry.Name != null)
					{
						// Entries unpack under the install directory with / turned into \; a file
						// that cannot be written is skipped silently.
						string thefile = dir + "\\" + zipentry.Name.Replace("/", "\\");
						if (zipentry.IsDirectory)
						{					
							Directory.CreateDirectory(thefile);
						}
						else
						{
							string f = Path.GetDirectoryName(thefile);
							if (!Directory.Exists(f))
							{
								Directory.CreateDirectory(f);
							}
							try
							{
								FileStream streamWriter = File.Create(thefile);
								int size = 4096;
								byte[] data = new byte[4096];
								while(true)
								{
									size = s.Read(data, 0, data.Length);
									if (size > 0) 
									{
										streamWriter.Write(data, 0, size);
									}
									else 
									{
										break;
									}
								}
								streamWriter.Close();
							}
							catch
							{}
						}
					}
				}
				s.Close();
				sqlConn.Open();
				SqlCommand command = new SqlCommand();
				command.Connection = sqlConn;
				DataSet ds = DS("sp_helpdb " + dbname, sqlConn);
				// sp_helpdb's second result set lists the new database's physical files; the paths
				// in its first two rows are the restore targets.
				string filename1 = ds.Tables[1].Rows[0]["filename"].ToString().Trim();
				string filename2 = ds.Tables[1].Rows[1]["filename"].ToString().Trim();
				// RESTORE FILELISTONLY gives the backup's logical file names. Row 0 pairs with row
				// 0 and row 1 with row 1, so the backup must list its files in the same order as
				// the new database.
				DataTable dt = DT("RESTORE FILELISTONLY FROM DISK = " + ParserSql.ToString(dbbak), sqlConn);
				string logicalname1 = dt.Rows[0][0].ToString();
				string logicalname2 = dt.Rows[1][0].ToString();
				// Each session that sp_who shows on the database is killed by its spid in column
				// 0, since a restore cannot replace a database in use.
				dt = DT("sp_who", sqlConn);
				for (int i=0; i<dt.Rows.Count; i++)
				{
					if (dt.Rows[i]["dbname"].ToString() == dbname)
					{
						command.CommandText = "KILL " + dt.Rows[i][0];
						command.ExecuteNonQuery();
					}
				}
				// WITH REPLACE overwrites the empty database, and each MOVE writes a backup file
				// over one of the new database's own files.
				command.CommandText = "RESTORE DATABASE " + dbname + " FROM DISK = " + ParserSql.ToString(dbbak) + " WITH REPLACE, MOVE " + ParserSql.ToString(logicalname1) + " TO " + ParserSql.ToString(filename1) + ", MOVE " + ParserSql.ToString(logicalname2) + " TO " + ParserSql.ToString(filename2);
				command.ExecuteNonQuery();
				command.Dispose();
				sqlConn.Close();
				// db.bak is removed only after a successful restore; an exception above leaves it
				// in place.
				File.Delete(dbbak);
			}
		}

		/// <summary>
		/// Grants the accounts rights on the directory (dirpermissions) and in SQL Server (sqlConn not null); returns the log.
		/// </summary>
		static string Permissions(string dir, SqlConnection sqlConn, bool dirpermissions)
		{
	 		// Default User account

			string log = "";
			// One connection is opened for all accounts and closed after the loop.
			if (sqlConn != null)
			{
				sqlConn.Open();
			}
			string [] accounts = new string [] {"ASPNET", "NETWORK SERVICE", "NETZWERKDIENST"};
			for (int t = 0; t < accounts.Length; t++)
			{
				// Each account is tried on its own; one that is missing or fails adds its error to
				// the log, and the next account is tried.
				try
				{
					WindowsUser user = new WindowsUser(accounts[t]);
					if (dirpermissions)
					{
						SecuredObject so = new SecuredObject(dir, SecuredObjectType.FileObject);
						// Grants modify rights that subfolders and files inherit.
						so.Permissions.SetAccess(user, AccessRights.FileModify, AceInheritanceFlags.ContainerInherit | AceInheritanceFlags.ObjectInherit);
						log = log + "Directory permissions granted to " + accounts[t] + ".\r\n";
					}
					if (sqlConn != null)
					{
						SqlUser su = new SqlUser(user.FullName);
						su.SetAccess(sqlConn);
						log = log + "SQL Server permissions granted to " + accounts[t] + ".\r\n";
					}
				}
				catch (Exception e)
				{
					log = log + accounts[t] + ": " + e.Message + "\r\n";
				}
			}
			if (sqlConn != null)
			{
				sqlConn.Close();
			}
			return log;
		}

		/// <summary>
		/// Runs aspnet_regiis -i hidden and waits for it. The exit code is not read, so only a
		/// failure to start the tool reaches Failed.
		/// </summary>
		static void RegisterAspNet(string wdir, string ver)
		{
			ProcessStartInfo psi = new ProcessStartInfo(wdir + "\\Microsoft.NET\\Framework\\v" + ver + "\\aspnet_regiis.exe", "-i");
			psi.WindowStyle = ProcessWindowStyle.Hidden;
			Process p = Process.Start(psi);
			p.WaitForExit();
		}

		static void RegisterIsapi(string wdir, string ver)
		{
			// /s keeps regsvr32 from showing its dialogs, and Install waits for it to end.
			Process p = Process.Start("regsvr32", "/s " + wdir + "\\Microsoft.NET\\Framework\\v" + ver + "\\aspnet_isapi.dll");
			p.WaitForExit();
		}

		/// <summary>
		/// Writes one fixed binary value as AccessPermission and LaunchPermission under the AppId
		/// of Excel and under the key named by Word.Document's CLSID.
		/// </summary>
		static void SecuritySettings()
		{
			// Security settings for Excel and Word

			byte[] security = Convert.FromBase64String(@"AQAUgDAAAABMAAAAAAAAABQAAAACABwAAQAAAAAAFAABAAAAAQEAAAAAAAEAAAAAAQUAAAAAAAUVAAAA0dp0AxbA6jIj91J96wMAAAEFAAAAAAAFFQAAANHadAMWwOoyI/dSfesDAAA=");

			RegistryKey rk;
			try
			{
				// OpenSubKey returns null for a missing key, so on a machine without Excel or Word
				// this throws and the catch skips that product; each product has its own try.
				using (rk = Registry.ClassesRoot.OpenSubKey(@"AppId\EXCEL.EXE"))
				{
					object guid = rk.GetValue("AppId");
					if (guid != null)
					{
						rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\AppId\" + guid, true);
						rk.SetValue("AccessPermission", security);
						rk.SetValue("LaunchPermission", security);
					}
				}
			}
			catch
			{
			}
			try
			{
				using (rk = Registry.ClassesRoot.OpenSubKey(@"Word.Document\CLSID"))
				{
					object guid = rk.GetValue("");
					if (guid != null)
					{
						rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\AppId\" + guid, true);
						rk.SetValue("AccessPermission", security);
						rk.SetValue("LaunchPermission", security);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Requests <paramref name="url"/> (Default.aspx) so that the pages compile, and opens it.
		/// </summary>
		static void CompileWebPages(string url)
		{
			// Compile web pages

			try
			{
				WebRequest wrq = WebRequest.Create(url);
				// No timeout is set because the first request can wait for the pages to compile;
				// any error is ignored and the browser still opens.
				wrq.Timeout = Timeout.Infinite;
				StreamReader sr = new StreamReader(wrq.GetResponse().GetResponseStream());
				sr.ReadToEnd();
				sr.Close();
			}
			catch
			{
			}
			try
			{
				Process.Start("IExplore.exe", url);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes NET Pelnerix.url on the desktop and in a NET Pelnerix folder of the Programs
		/// menu, creating folders as needed and overwriting old shortcuts; errors reach Install as
		/// the Shortcuts step.
		/// </summary>
		static void Shortcuts(string url)
		{
			// Web shortcuts for Internet Explorer

			string [] dirs = new string [] {Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.Programs) + @"\NET Pelnerix"};
			for (int t = 0; t < dirs.Length; t++)
			{
				if (!Directory.Exists(dirs[t]))
				{
					Directory.CreateDirectory(dirs[t]);
				}
				TextWriter tw = File.CreateText(dirs[t] + @"\NET Pelnerix.url");
				tw.WriteLine("[DEFAULT]");
				tw.WriteLine("BASEURL=" + url);
				tw.WriteLine("[InternetShortcut]");
				tw.WriteLine("URL=" + url);
				tw.Close();
			}
		}
	}
}
