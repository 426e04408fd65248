/*
 * Handles application, session and request events for the site. OnStart runs once per application
 * state: it loads flags and values from files under Config into C.Sys, stores the encrypted server
 * MAC list, and checks the licence expiry. It then opens the database with retries, runs the
 * system update, clears locks and temporary rows depending on how long ago the last restart was,
 * and wakes the other configured server instances. Each .aspx/.asmx request starts OnStart lazily
 * if needed, recomputes the licence flag, and handles under-construction mode, SSL redirects and a
 * one-time load of company settings. Errors are sorted, logged and redirected, sessions are logged
 * out on end, and HTML responses get a TrimStream filter.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Compilation;
using System.Web.Security;
using System.Web.SessionState;
using System.Security.Principal;
using DravaTor.Web;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		public Global()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Lists the pages and folders that skip the under-construction redirect, the date-format
		/// load and custom error handling.
		/// </summary>
		public static bool SystemPage()
		{
			return Config.Page_IsActive("BrowserError.aspx", "ErrorPage.aspx", "Licences.aspx", "Login.aspx", "Logout.aspx", "Restart/", "SqlError.aspx", "UnderConstruction.aspx");
		}

		protected void Application_Start(Object sender, EventArgs e)
		{
			OnStart(true);
		}

		private void OnStart(bool firstCall)
		{
			// Application["State"] is set to "OK" only at the end of this block, so any later call
			// returns at once.
			lock (this)
			{
				if (Application["State"] != null)
				{
					return;
				}

				//
				// Set system parameters
				//
				string sys_dir = Config.Root;
				string sys_root = Config.RootPath;
				C.Sys.Language = C.Files.Read(sys_root + "Config\\DefaultLanguage.txt");
				C.Sys.Version = C.Files.Read(sys_root + "Config\\Version.txt");
				C.Sys.BlindFriendly = File.Exists(sys_root + "Config\\BlindFriendly.txt");
				C.Sys.Copyright = File.Exists(sys_root + "Config\\Copyright.txt") ? C.Files.Read(sys_root + "Config\\Copyright.txt") : "© " + C.Sys.Version_Date.Year + " DravaTor";
				C.Sys.DenyExport = File.Exists(sys_root + "Config\\DenyExport.txt");
				C.Sys.DenySynchro = File.Exists(sys_root + "Config\\DenySynchro.txt");
				C.Sys.Developer = File.Exists(sys_root + "Config\\Developer.txt");
				C.Sys.FlatDesign = File.Exists(sys_root + "Config\\FlatDesign.txt");
				C.Sys.SingleLogin = File.Exists(sys_root + "Config\\SingleLogin.txt");
				C.Sys.Demo = File.Exists(sys_root + "Config\\Demo.txt");
				C.Sys.SessionTimeout = Parser.ToDouble(C.Files.Read(sys_root + "Config\\SessionTimeout.txt"));

				//MAC
				string mac = C.Licence.MAC();
				// A missing MAC is logged and stored as null. The licence check in
				// Application_BeginRequest then fails on it and sets NoLicence.
				if (mac == null)
				{
					C.Log.WriteToLogsDirectory("System", "NET Genium was unable to find the server MAC address");
				}
				else
				{
					// Application_BeginRequest decrypts this with the same key and IV and splits
					// it on '|'.
					mac = Security.Encrypt(C.Licence.MACs(mac, true, false), C.Security.key_MAC, C.Security.IV);
				}
				C.Sys.MACs = mac;
	
				//Licence
				string[] items = new string[0];
				// The licence text is split on ';'. From the third item on, the first item
				// starting with VALIDUNTIL has its 10-character prefix removed and the rest parsed
				// as a date. A date before today, or one that cannot be parsed, clears the
				// licence.
				string licence = C.Files.Read(sys_root + "Config\\license.txt");
				if (licence == "")
				{
					C.Log.WriteToLogsDirectory("System", "The licence key was not found or could not be loaded");
					licence = null;
				}
				else
				{
					items = licence.Split(';');
					for (int i = 2; i < items.Length; i++)
					{
						if (items[i].StartsWith("VALIDUNTIL"))
						{
							try
							{
								DateTime du = DateTime.Parse(items[i].Substring(10), Parser.DateCulture);
								if (du < DateTime.Today)
								{
									C.Log.WriteToLogsDirectory("System", "The licence key is valid only until " + du.ToString("yyyy-MM-dd"));
									licence = null;
								}
								break;
							}
							catch
							{
								licence = null;
								break;
							}
						}
					}
				}
				C.Sys.Licence = licence;
		
				//Database
				string[] servers = new string[0];
				bool earlyShutdown = true;
				bool clearCharts = true;
				DbConnection conn = new DbConnection(C.Files.Read(sys_root + "Config\\ConnectionString.txt"));
				Application["ConnectionString"] = conn.ConnectionString;
				int maxAttempts = 10;
				// Makes up to 10 attempts, 6 seconds apart, so about a minute in all. After the
				// last failure conn is null, the whole database block is skipped, and chart images
				// are still cleared.
				for (int i = 0; i < maxAttempts; i++)
				{
					try
					{
						conn.Open();
						break;
					}
					catch (Exception ex)
					{
						C.Log.WriteToLogsDirectory("System", "The system cannot open the NET Genium database! " + ex.Message);
						System.Threading.Thread.Sleep(6000);
						if (i == maxAttempts - 1)
						{
							conn = null;
						}
					}
				}

				if (conn != null)
				{
					conn.EnableLogging2 = true;
					conn.EnableLogging2_Url = "Global.asax";
					DbCommand cmd = new DbCommand(conn);
					cmd.CommandTimeout = 0;

					C.Update.CreateSystem(sys_root, C.Sys.Language, cmd);

					cmd.CommandText = "SELECT lastrestart FROM scompanies";
					DbDataReader dr = cmd.ExecuteReader();
					// With no row or a NULL value, the last restart counts as DateTime.MinValue,
					// so the cleanup below always runs.
					DateTime lr = dr.Read() && dr[0] != DBNull.Value ? ((DateTime)dr[0]) : DateTime.MinValue;
					dr.Close();

					string urls = Parser.ToString(Application["Url"]);
					// Application["Url"] is a ';'-separated list. From the second entry on, an
					// entry (given a trailing '/') that contains this site's root, ignoring case,
					// turns off early shutdown.
					if (urls.Length != 0)
					{
						servers = urls.Split(';');
						for (int i = 1; i < servers.Length; i++)
						{
							string url = servers[i];
							if (!url.EndsWith("/"))
							{
								url += "/";
							}
							if (url.ToLower().IndexOf(sys_dir.ToLower()) != -1)
							{
								earlyShutdown = false;
								break;
							}
						}
					}

					// && binds tighter than ||. Cleanup runs if more than 1 minute has passed
					// since the last restart with early shutdown on, or more than 6 hours with it
					// off. For example, a restart 30 seconds after the previous one with early
					// shutdown on skips cleanup and keeps chart images.
					if (earlyShutdown && lr.AddMinutes(1) < DateTime.Now || !earlyShutdown && lr.AddHours(6) < DateTime.Now)
					{
						cmd.CommandText = "DELETE FROM sonlineusers";
						cmd.ExecuteNonQuery();

						C.Temp.Clear(conn);

						// Only the call from Application_Start resets table and file locks, script
						// processing flags and open chat sessions. Starts triggered by a request
						// skip this.
						if (firstCall)
						{
							cmd.CommandText = "UPDATE stables_lock SET lock = 'False'";
							cmd.ExecuteNonQuery();

							cmd.CommandText = "DELETE FROM sfiles_lock";
							cmd.ExecuteNonQuery();

							cmd.CommandText = "UPDATE sngscript_processing SET processing = 'False'";
							cmd.ExecuteNonQuery();

							cmd.CommandText = "UPDATE schat SET type = 2, session = NULL WHERE type = 0";
							cmd.ExecuteNonQuery();

							// Removes synchronization temp rows more than one month old.
							cmd.CommandText = "DELETE FROM ssynchronization_temp WHERE date < @date1";
							cmd.AddParameter("@date1", DateTime.Today.AddMonths(-1));
							cmd.ExecuteNonQuery();
							cmd.ClearParameters();
						}
					}
					else
					{
						clearCharts = false;
					}

					// Records this start as the new last restart, which the next start measures
					// against.
					DataSaver ds = new DataSaver("scompanies", 1, cmd);
					ds.Add("lastrestart", DateTime.Now);
					ds.Execute();
					cmd.Dispose();

					conn.Close();
					conn.Dispose();
				}

				//smazat veci
				if (clearCharts)
				{
					try
					{
						// Any error here, such as a missing Charts folder, is ignored.
						string[] files = Directory.GetFiles(sys_root + "Images\\Charts");
						for (int i = 0; i < files.Length; i++)
						{
							string file = files[i];
							C.Files.Delete(file);
						}
					}
					catch
					{
					}
				}
			
				//Kontroly
				if (File.Exists(sys_root + "DravaTor.css") == false)
				{
					(new C.Moduls.CSS(true)).Save();
					// Regenerates the stylesheet only when DravaTor.css is missing.
					C.Moduls.CSS.ClearCache(false, null);
				}

				//
				// Write to log
				//
				Application["State"] = "OK";
				C.Log.WriteToLogsDirectory("System", "NET Genium v" + C.Sys.Version + " at " + sys_dir + " was started");

				//
				//Pozadani servery
				//
				if (servers.Length > 1)
				{
					// Runs only with more than one configured URL. Unlike the loop above it starts
					// at the first entry, and it sends a background request to every URL that
					// contains neither this root nor "www".
					for (int i = 0; i < servers.Length; i++)
					{
						string url = servers[i];
						if (!url.EndsWith("/"))
						{
							url += "/";
						}
						if (url.ToLower().IndexOf(sys_dir.ToLower()) == -1 && url.ToLower().IndexOf("www") == -1)
						{
							C.Log.WriteToLogsDirectory("System", "Starting up NET Genium instance at " + servers[i] + "...");
							C.Request rq = new C.Request(url);
							rq.LogErrors = true;
							rq.ReadInNewThread();
						}
					}
				}
			}
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
			//
			//Aplikace
			//
			if (Request.FilePath.EndsWith(".aspx") ||
				Request.FilePath.EndsWith(".asmx"))
			{
				// Covers .aspx/.asmx requests that arrive while no application state is set.
				// Passing false skips the lock resets.
				if (Application["State"] == null)
				{
					C.Log.WriteToLogsDirectory("System", "Initializing from Application_BeginRequest (" + Request.Url.ToString() + ")...");
					OnStart(false);
				}

				//Licence
				try
				{
					// The licence is valid when any decrypted server MAC equals any '|' item in
					// the first ';' segment of the decrypted licence. Any exception, such as a
					// null MAC list or licence, marks the system unlicensed. This check runs again
					// on every request.
					string[] macs = Security.Decrypt(C.Sys.MACs.ToString(), C.Security.key_MAC, C.Security.IV).Split('|');
					string[] lics = Security.Decrypt(C.Sys.Licence.ToString(), C.Security.key_Licence, C.Security.IV).Split(';')[0].Split('|');
					bool ok = false;
					foreach (string mac in macs)
					{
						foreach (string lic in lics)
						{
							if (lic == mac)
							{
								ok = true;
								break;
							}
						}
						if (ok)
						{
							break;
						}
					}
					C.Sys.NoLicence = !ok;
				}
				catch
				{
					C.Sys.NoLicence = true;
				}

				//Under Construction
				string construction = C.Sys.UnderConstruction();
				// Web services throw for any non-null construction value, even an empty one, and
				// then return, skipping the SSL and settings steps. Pages redirect only for a
				// non-empty value.
				if (Config.WebService)
				{
					if (construction != null)
					{
						throw new Exception(new DravaTorDictionary2(C.Sys.Language)[1004]);
					}
					return;
				}
				bool system = SystemPage();
				if (construction != null && construction.Length > 0 &&
					system == false)
				{
					C.Client.RedirectTop(Response, Config.Dots2Root + "UnderConstruction.aspx", true);
					Response.End();
				}

				//SSL
				if (File.Exists(Config.RootPath + "Config\\SSL.txt") && Request.ServerVariables["HTTPS"].ToString().ToLower() == "off")
				{
					Response.Redirect(Request.Url.ToString().Replace("http://", "https://"));
				}

				//DateFormat
				if (system == false)
				{
					// Every non-system page opens a connection. A failure to connect sends the
					// user to SqlError.aspx with the message.
					try
					{
						DbConnection conn = new DbConnection(C.Conn.ConnectionString);
						conn.Open();
						if (Application["DateFormat"] == null)
						{
							// Failures while loading settings are swallowed, which can leave some
							// C.Sys values unset.
							try
							{
								DravaTor.C.Sys.DateFormat = conn.DateFormat();
								Int32 activeCo = Data.ExecuteScalar2("SELECT id FROM scompanies WHERE active = '" + (true).ToString() + "'", conn);
								// A result of 0 means no active company was found, and falls back
								// to 1.
								if (activeCo == 0)
								{
									activeCo = 1;
								}
								DbCommand cmd = new DbCommand("SELECT * FROM scompanies WHERE id = 1", conn);
								DbDataReader dr = cmd.ExecuteReader();
								if (dr.Read())
								{
									C.Sys.Name = dr["name"].ToString();
									C.Sys.Url = dr["url"].ToString();
									C.Sys.Catalog = dr["catalog"].ToString();
									C.Sys.Email = dr["email"].ToString();
									C.Sys.SmtpServer = dr["smtp"].ToString();
									C.Sys.SmtpAccount = dr["smtpaccount"].ToString();
									C.Sys.SmtpPassword = dr["smtppassword"].ToString();
									C.Sys.SmtpAuthentication = Parser.ToBool(dr["smtpauthentication"]);
									C.Sys.SmtpAuthenticationType = Parser.ToInt32(dr["smtpauthenticationtype"]);
									C.Sys.SynchroPassword = dr["synchropassword"].ToString();
									C.Sys.Synchro = Parser.ToBool(dr["synchro"]);
									C.Sys.Navigator = Parser.ToInt32(dr["navigator"]);
									C.Sys.Elearning = Parser.ToInt32(dr["elearning"]);
									C.Sys.Statistics = Parser.ToBool(dr["enablestat"]);
									C.Sys.AutoReporting = Parser.ToBool(dr["autoreporting"]);
								}
								dr.Close();
								cmd.Dispose();
								C.Sys.SetActivePortal(activeCo, conn);
							}
							catch
							{
							}
						}
						conn.Close();
						conn.Dispose();
					}
					catch (Exception ex)
					{
						C.Client.RedirectTop(Response, Config.Dots2Root + "SqlError.aspx?error=" + Client.Text(HttpUtility.UrlEncode(ex.Message)), true);
						Response.End();
					}
				}
			}
		}

		protected void Session_Start(Object sender, EventArgs e)
		{
			//
			//Statistika
			//
			C.User.StartSession();
		
			//
			//Navstevy
			//
			string cookie = "NG" + DateTime.Now.ToString("ddMMyyyy");
			// The cookie name holds today's date. It is set only when absent and only from 05:00
			// on, holds the time of the first visit, and lasts 14 days.
			if (Parser.ToString(Request.Cookies[cookie]) == "")
			{
				if (DateTime.Now.Hour > 4)
				{
					Response.Cookies[cookie].Value = DateTime.Now.ToString("HH:mm");
					Response.Cookies[cookie].Expires = DateTime.Now.AddDays(14);
				}
			}
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_AuthenticateRequest(object sender, EventArgs e)
		{
		}

		protected void Application_Error(object sender, EventArgs e)
		{
			//
			// Exceptions
			//
			Exception Exc = Server.GetLastError().GetBaseException();
			// Missing files are recognised by exception type or by the virtual-file check in the
			// stack trace.
			bool fileNotFound = (Exc is FileNotFoundException) || (Exc is HttpException && Exc.StackTrace.IndexOf("System.Web.UI.Util.CheckVirtualFileExists(VirtualPath virtualPath)") != -1);
			// The cast message counts only when the stack starts at LoadPageViewState, while the
			// lost-session and viewstate messages count on their own. Each message is matched in
			// several languages.
			bool stateChange = (Exc.Message == "Specified cast is not valid." || Exc.Message == "Určené přetypování není platné." || Exc.Message == "Die angegebene Umwandlung ist ungültig.") && Exc.StackTrace.TrimStart(new char[] { }).StartsWith("at System.Web.UI.Page.LoadPageViewState()") || (Exc.Message.StartsWith("The page requires session state that is no longer available.") || Exc.Message.StartsWith("Failed to load viewstate.") || Exc.Message.StartsWith("Načtení stavu zobrazení se nezdařilo."));
			bool chatPage = Config.Page_IsActive("Chat.aspx");
			bool webResource = Config.Page_IsActive("WebResource.axd");

			// File-not-found, state-change, chat and web-resource errors are not logged.
			if (fileNotFound == false && stateChange == false && chatPage == false && webResource == false)
			{
				C.Log.WriteToLogsDirectory("System", "Application_Error * " + Request.Url.ToString() + " * Exception: " + Exc.GetType().ToString() + " * Error Message: " + Exc.Message + "\r\n" + Exc.StackTrace);
			}

			// Custom handling applies outside developer mode (or on TestError.aspx), and never to
			// system pages or web services. In all other cases the error is left in place.
			if ((!C.Sys.Developer || Config.Page_IsActive("TestError.aspx")) &&
				!SystemPage() && !Config.WebService)
			{
				//File not Found
				if (fileNotFound)
				{
					Server.ClearError();
					if (File.Exists(Config.RootPath + "__Blank.htm"))
					{
						Response.Redirect(Config.Dots2Root + "__Blank.htm");
					}
					return;
				}

				//Changed viewstate
				else if (stateChange)
				{
					Server.ClearError();
					// Reloads the same URL and query to get a fresh page state.
					Response.Redirect(Config.Page_FullQueryString);
				}
				else if (chatPage || webResource)
				{
					Server.ClearError();
					return;
				}

				//Jine chyby
				else
				{
					//Error data
					ArrayList aErrors = new ArrayList();
					aErrors.Add(new String[] {"Exception", Exc.GetType().ToString()});
					aErrors.Add(new String[] {"Error Message", Exc.Message});
					aErrors.Add(new String[] {"URL", Request.Url.ToString()});

					//User
					try
					{
						// Each optional detail has its own try, so a missing user, IP or agent
						// only drops that one entry.
						aErrors.Add(new String[] { "User", C.User.Current.LoginName });
					}
					catch
					{
					}
					
					//IP
					try
					{
						aErrors.Add(new String[] { "IP", C.Sys.IPAddress });
					}
					catch
					{
					}
					
					//Prohlizec
					try
					{
						aErrors.Add(new String[] { "Browser", Parser.ToString(Request.UserAgent) });
					}
					catch
					{
					}

					//Stack Trace
					aErrors.Add(new String[] {"Stack Trace", Exc.StackTrace});

					//Error Page
					Application["Error"] = aErrors;
					Application["ErrorPage"] = Config.Page_FullQueryStringAndPath;

					Server.ClearError();
					Response.Redirect(Config.Dots2Root + "ErrorPage.aspx");
				}
			}
		}

		protected void Session_End(Object sender, EventArgs e)
		{
			// If the stored connection string is missing, it is read from the configuration file
			// again.
			object sql = Application["ConnectionString"];
			if (sql == null)
			{
				sql = C.Files.Read(Config.RootPath + "Config\\ConnectionString.txt");
			}
			DbConnection conn = new DbConnection(sql.ToString());
			conn.Open();
			C.User.Logout(Session.SessionID, conn);
			conn.Close();
			conn.Dispose();
			Session.Clear();
		}

		protected void Application_End(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PostRequestHandlerExecute += new EventHandler(Global_PostRequestHandlerExecute);
		}

		private void Global_PostRequestHandlerExecute(object sender, EventArgs e)
		{
			// Only HTML output from .aspx pages is filtered.
			if (Request.FilePath.EndsWith(".aspx") && Response.ContentType == "text/html")
			{
				string sequence = null;
				// The saved start sequence is used once and then cleared from the session.
				if (Session["TrimStream"] != null)
				{
					sequence = Session["TrimStream"].ToString();
					Session["TrimStream"] = null;
				}

				// Form.aspx opened by an administrator outside preview keeps its output
				// unfiltered, and so does ErrorPage.aspx.
				if (Config.Page_IsActive("Form.aspx") == false ||
					C.User.Current.AdministratorRights == false ||
					Parser.ToBool(Request.QueryString["preview"]) == true)
				{
					if (Config.Page_IsActive("ErrorPage.aspx") == false)
					{
						TrimStream ts = new TrimStream(Response);
						if (sequence != null)
						{
							ts.StartSequence = sequence;
						}
						Response.Filter = ts;
					}
				}
			}
		}
	}
}
