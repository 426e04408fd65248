/*
 * Grants a Windows login access to SQL Server and adds it to the sysadmin role, using the name
 * given to the constructor.
 */
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Installer
{
	public class SqlUser
	{
		string fullname;
		public SqlUser(string fullname)
		{
			this.fullname = fullname;
		}
		public void SetAccess(SqlConnection conn)
		{
			SqlCommand command = new SqlCommand();
			command.Connection = conn;
			try
			{
				// Both statements reuse the @login parameter. If either fails, the command is
				// disposed and the exception is rethrown, so a failed role assignment can leave
				// the login already granted.
				command.Parameters.Add(new SqlParameter("@login", fullname));
				command.CommandText = "EXEC sp_grantlogin @login";
				command.ExecuteNonQuery();
				command.CommandText = "EXEC sp_addsrvrolemember @login, 'sysadmin'";
				command.ExecuteNonQuery();
			}
			catch
			{
				command.Dispose();
				throw;
			}
			command.Dispose();
		}
	}
}
