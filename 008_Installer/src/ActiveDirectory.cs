/*
 * Reads every user object from an LDAP server and writes six attributes per user as XML to
 * Config\DefaultUsers.xml under the given folder. The short overload uses the local computer name
 * as the server and the current user's domain. Errors from the export are appended to
 * Logs\ActiveDirectory.log and are not passed to the caller.
 */
using System;
using System.Data;
using System.DirectoryServices;
using System.IO;

namespace Installer
{
	public class ActiveDirectory
	{
		/// <summary>
		/// The computer name serves as the LDAP server, and the current user's domain name becomes
		/// the account prefix.
		/// </summary>
		public static void Export(string dir)
		{
			Export(dir, Environment.MachineName, Environment.UserDomainName);
		}

		/// <summary>
		/// Exports the users of the LDAP server to Config\DefaultUsers.xml, their accounts under the domain.
		/// </summary>
		public static void Export(string dir, string server, string domain)
		{
			DataSet ds = new DataSet();
			ds.Tables.Add(new DataTable());
			ds.Tables[0].Columns.Add("account");
			ds.Tables[0].Columns.Add("surname");
			ds.Tables[0].Columns.Add("name");
			ds.Tables[0].Columns.Add("loginname");
			ds.Tables[0].Columns.Add("fullname");
			ds.Tables[0].Columns.Add("email");

			DirectoryEntry de;
			DirectorySearcher searcher;
			DirectoryEntry entry;

			try
			{
				de = new DirectoryEntry("LDAP://" + server);
				searcher = new DirectorySearcher(de);
				searcher.Filter = "(objectClass=user)";
				foreach (SearchResult s in searcher.FindAll())
				{
					entry = s.GetDirectoryEntry();
					try
					{
						// The account column is "domain\sAMAccountName", so "CORP" and "jdoe" give
						// "CORP\jdoe". A user missing any of the six attributes throws on index
						// [0] and is skipped by the empty catch, so only users with all six reach
						// the file.
						ds.Tables[0].Rows.Add(new Object[]{domain + @"\" + entry.Properties["sAMAccountName"][0],
						entry.Properties["sn"][0],
						entry.Properties["givenName"][0],
						entry.Properties["sAMAccountName"][0],
						entry.Properties["displayName"][0],
						entry.Properties["mail"][0]});
					}
					catch
					{
					}
				}
				// Config is created when needed because WriteXml needs the target folder to exist.
				if (!Directory.Exists(dir + "\\Config"))
				{
					Directory.CreateDirectory(dir + "\\Config");
				}
				ds.WriteXml(dir + "\\Config\\DefaultUsers.xml");
			}
			catch (Exception ex)
			{
				// Errors while writing the log are ignored too.
				try
				{
					if (!Directory.Exists(dir + "\\Logs"))
					{
						Directory.CreateDirectory(dir + "\\Logs");
					}
					TextWriter tw = File.AppendText(dir + "\\Logs\\ActiveDirectory.log");
					tw.WriteLine(DateTime.Now + ": " + ex.Message);
					tw.Close();
				}
				catch
				{
				}
			}
		}
	}
}
