/*
 * Holds the system settings in two ways: Get() copies them from the values already loaded in Sys,
 * while Get(conn) reads them from a database connection, the default language file and the company
 * row with id 1. Each call builds a new object with public fields.
 */
using System.IO;

namespace DravaTor.C
{
	/// <summary>
	/// Postavke sustava.
	/// </summary>
	public class Settings
	{
		public DbDriver Driver;
		public string[] DateFormat;
		public string Language;
		public string RootPath;
		public string Portal;
		public string Url;
		public string Email;
		public string SmtpServer;
		public string SmtpAccount;
		public string SmtpPassword;
		public string SynchroPassword;
		public bool Synchro;
		public bool DenySynchro;
		public bool SmtpAuthentication;
		public int SmtpAuthenticationType;

		internal static Settings Get()
		{
			Settings s = new Settings();

			s.Driver = DbConnection.GetDriver(Conn.ConnectionString);
			s.RootPath = System.Config.RootPath;
			s.Language = Sys.Language;
			s.DateFormat = Sys.DateFormat;
			s.Portal = Sys.Name;
			s.Url = Sys.Url;
			s.Email = Sys.Email;
			s.SmtpServer = Sys.SmtpServer;
			s.SmtpAccount = Sys.SmtpAccount;
			s.SmtpPassword = Sys.SmtpPassword;
			s.SmtpAuthentication = Sys.SmtpAuthentication;
			s.SmtpAuthenticationType = Sys.SmtpAuthenticationType;
			s.Synchro = Sys.Synchro;
			s.SynchroPassword = Sys.SynchroPassword;
			s.DenySynchro = Sys.DenySynchro;

			return s;
		}

		public static Settings Get(DbConnection conn)
		{
			Settings s = new Settings();

			s.Driver = conn.Driver;
			s.RootPath = System.Config.RootPath;
			// The language comes from Config\DefaultLanguage.txt under the root path rather than
			// from the database.
			s.Language = Files.Read(s.RootPath + @"Config\DefaultLanguage.txt");
			s.DateFormat = conn.DateFormat();

			DbCommand dc1 = new DbCommand("SELECT * FROM scompanies WHERE id = 1", conn);
			DbDataReader dr1 = dc1.ExecuteReader();

			// Without a company row with id 1, the portal, mail and synchro fields keep their
			// defaults: null strings, false and 0.
			if (dr1.Read())
			{
				s.Portal = dr1["name"].ToString();
				s.Url = dr1["url"].ToString();
				s.Email = dr1["email"].ToString();
				s.SmtpServer = dr1["smtp"].ToString();
				s.SmtpAccount = dr1["smtpaccount"].ToString();
				s.SmtpPassword = dr1["smtppassword"].ToString();
				s.SmtpAuthentication = Parser.ToBool(dr1["smtpauthentication"]);
				s.SmtpAuthenticationType = Parser.ToInt32(dr1["smtpauthenticationtype"]);
				s.Synchro = Parser.ToBool(dr1["synchro"]);
				s.SynchroPassword = dr1["synchropassword"].ToString();
			}
			dr1.Close();

			dc1.Dispose();
			// DenySynchro depends only on whether Config\DenySynchro.txt exists, not on its
			// content.
			s.DenySynchro = File.Exists(s.RootPath + @"Config\DenySynchro.txt");

			return s;
		}
	}
}
