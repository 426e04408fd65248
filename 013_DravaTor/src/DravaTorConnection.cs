using System;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace DravaTor
{
	internal class History
	{	
		public static bool Change(DataTable history, DataTable newdata, string dbname)
		{	
			// Only the first row of each table is compared; both tables must have at least one row
			// and the named column.
			DataRow drnew = newdata.Rows[0], drhis = history.Rows[0];
			// Values are compared as strings only when both sides are null or both are set; a null
			// on just one side always counts as a change. Two nulls compare as equal because each
			// gives an empty string.
			if((drnew[dbname] == DBNull.Value && drhis[dbname] == DBNull.Value) || (drnew[dbname] != DBNull.Value && drhis[dbname] != DBNull.Value))
			{	
				return drnew[dbname].ToString() != drhis[dbname].ToString();
			}					
			return true;
		}
		
		/// <summary>
        /// Writes into history before save.
		/// </summary>
		public static void WriteSaveHistory(string dbname, int nID, DataTable history, DataTable newdata, DateTime date, string user, SqlCommand cmd)
		{	
			DataSaver insert = new DataSaver(dbname + "_history", 0, cmd);
            insert.Add("date", (object)date);
            insert.Add("user", user);
            insert.Add("changedid", (object)nID);
			
			// A stored record with id 0 means the record does not exist yet, so this history row
			// is marked as the creation.
			if(Parser.ToInt32(history.Rows[0]["id"]) == 0)
				insert.Add("created", "x");
            
            bool write = false;
            for(int i = 0; i < newdata.Columns.Count; i++)
			{
				string name = newdata.Columns[i].ColumnName;
				// Key, ownership and lock columns are never copied into history, so a change in
				// them alone writes no history row.
				if(name == "id" || name == "system" || name == "locked" || name == "ptable" || name == "pid" || name == "user")
					continue;
				if(Change(history, newdata, name))
				{
					write = true;
					insert.Add(name, newdata.Rows[0][name]);
				}	
			}
			// The row is inserted only when at least one tracked column differs, so saving
			// unchanged data leaves no history entry.
			if(write) insert.Execute();
		}
		
		/// <summary>
        /// Writes into history before delete.
		/// </summary>
		public static void WriteDeleteHistory(string dbname, int nID, DateTime date, string user, SqlCommand cmd)
		{
			// Every earlier history row of the record is marked as deleted before a final row
			// records the deletion itself, so all of its entries read the same way afterwards.
			cmd.CommandText = "UPDATE [" + dbname + "_history] SET [deleted] = 'x' WHERE [changedid] = " + nID;
			cmd.ExecuteNonQuery();
			
			DataSaver insert = new DataSaver(dbname + "_history", 0, cmd);
			insert.Add("date", (object)date);
            insert.Add("user", user);
            insert.Add("changedid", (object)nID);
			insert.Add("deleted", "x");
			insert.Execute();
		}	
	}
}

namespace System
{
    /// <summary>
    /// <para>Provides the common connection for all WebService2 and Download methods.</para> 
    /// </summary>
    public class TelreVex
    {
        /// <summary>
        /// <para>Gets the value of Login return type indicating success.</para> 
        /// </summary>
        public const int LoginSuccessful = 0;
        /// <summary>
        /// <para>Gets the value of Login return type indicating a failure thay may be caused by incorrect user name or password.</para> 
        /// </summary>
        public const int LoginFailed = 1;
        /// <summary>
        /// <para>Gets the value of Login return type indicating a failure because there are not enough licenses left.</para> 
        /// </summary>
        public const int LoginFailed_NotEnoughLicenses = 2;

        internal WebService2 webservice;
        private string url;
        private string connectionString = "";
        private string rootPath = "";
        /// <summary>
        /// <para>Contains the user information about user that is currently logged in to the system.</para> 
        /// </summary>
        public TelreVex.DravaTorUser CurrentUser;
        /// <summary>
        /// <para>Initialize a new instance of the TelreVex using the specified url to the web services.</para> 
        /// </summary>
        /// <param name="url"><para>The URL of the web services.</para>
        /// </param>
        public TelreVex(string url)
        {
            // All page and download links are built by appending to this url, so it must end with
            // a slash.
            if(!url.EndsWith("/")) url += "/";
            webservice = new WebService2(this.url = url);
            CurrentUser = new DravaTorUser(); 
        }
	
		/// <summary>
        /// <para>Logs the administrator into the service by validating specified administrator password. AuthorizeAdministrator(string password)
        /// must be called before using any public method or property of the TelreVex.</para> 
        /// </summary>
        /// <param name="password"><para> Administrator password.</para>
        /// </param>
        /// <returns><para>True if administrator is logged in failure otherwise.</para>
        /// </returns>
        public bool AuthorizeAdministrator(string password)
        {
            // Stores the result, so every later CheckMethod and CheckProperty call depends on this
            // call having succeeded. The service also returns the connection string and root path
            // through the ref arguments.
            return CurrentUser.authorization = webservice.AuthorizeAdministrator(password, ref connectionString, ref rootPath);
        }
		
		/// <summary>
        /// <para>Verifies if administrator authorization was successful otherwise thows an exception.</para>
        /// </summary>
        internal void CheckMethod(string name)
        {
            if(!CurrentUser.authorization)
                throw new System.Security.SecurityException(name + " method is inaccessible due to its protection level. First call AuthorizeAdministrator(string password) in order to use this method.");
        }
		
		/// <summary>
        /// Verifies if administrator authorization was successful otherwise thows an exception.
        /// </summary>
        internal void CheckProperty(string name)
        {
            if(!CurrentUser.authorization)
                throw new System.Security.SecurityException(name + " property is inaccessible due to its protection level. First call AuthorizeAdministrator(string password) in order to use this property.");
        }
		
		/// <summary>
        /// <para>Logs the user into the service by validating specified user name and password empty user name and password results in logging uset with rights of anonymouse.</para>
        /// </summary>
        /// <param name="user"><para>User name.</para>
        /// </param>
        /// <param name="password"><para> User password.</para>
        /// </param>
        /// <param name="context">Pass global HttpContext.Current</param>
        /// <returns><para> One of three constants LoginSuccessful, LoginFailed, LoginFailed_NotEnoughLicenses.</para>
        /// </returns>
        public int Login(string user, string password, HttpContext context)
        {
            // The service fills the current user's fields through the ref arguments even when the
            // login fails, so the culture below is always set from whatever language came back.
            int ret = webservice.Login(user, password, ref CurrentUser.session, ref CurrentUser.nID, ref CurrentUser.loginname, ref CurrentUser.name, ref CurrentUser.language, ref CurrentUser.administratorRights);
           	
            // Each language has its own culture and day prefix width; an unknown language falls
            // back to en-us with a width of 29.
            switch(CurrentUser.language)
            {
                case "cz":
                    CurrentUser.culture = new System.Globalization.CultureInfo("cs-CZ");
                    CurrentUser.dayPrefixWidth = 18;
                    break;
                case "de":
                    CurrentUser.culture = new System.Globalization.CultureInfo("de-de");
                    CurrentUser.dayPrefixWidth = 19;
                    break;
                case "fr":
                    CurrentUser.culture = new System.Globalization.CultureInfo("fr-fr");
                    CurrentUser.dayPrefixWidth = 30;
                    break;
                default:
                    CurrentUser.culture = new System.Globalization.CultureInfo("en-us");
                    CurrentUser.dayPrefixWidth = 29;
                    break;
            } 

            if(ret == LoginSuccessful)
            {	
                ArrayList loginnames = LoginNames(context);                
                // Moves this login name to the front of the remembered list, so the cookie is
                // rewritten only when the list changes. Example: cookie "b#a", login "a" gives
                // "a#b"; login "c" gives "c#a#b"; login "a" with cookie "a#b" leaves the cookie
                // untouched.
                if(!loginnames.Contains(CurrentUser.loginname) || (loginnames[0].ToString() != CurrentUser.loginname))
                {
                    if(!loginnames.Contains(CurrentUser.loginname))
						loginnames.Insert(0, CurrentUser.loginname);
					else if(loginnames[0].ToString() != CurrentUser.loginname)
					{	
						loginnames.Remove(CurrentUser.loginname);
						loginnames.Insert(0, CurrentUser.loginname);
					}
								
                    context.Response.Cookies["loginname"].Value = string.Join("#", DravaTor.Parser.ToArray(loginnames));
                    context.Response.Cookies["loginname"].Expires = DateTime.Now.AddMonths(1);					
                }      
            }                  
            return ret;
        }
		
		/// <summary>
        /// <para>Logs the user off of the service.</para>
        /// </summary>
        public void Logout()
        {      
            webservice.Logout(CurrentUser.session);	
            
            // The administrator authorization belongs to the connector rather than the signed-in
            // user, so it survives the reset to an anonymous user.
            bool authorization = CurrentUser.authorization;
            CurrentUser = new DravaTorUser();
            CurrentUser.authorization = authorization; 
        }

        public ArrayList LoginNames(HttpContext context)
        {             
            ArrayList names = new ArrayList();
            
            string loginnames = "";
            if(context.Request.Cookies["loginname"] != null)
				loginnames = context.Request.Cookies["loginname"].Value;
            
            // A missing or empty cookie gives an empty list; otherwise the names are split on '#',
            // the same separator Login uses to join them.
            if(loginnames != "")
            {       
                string[] names_array = loginnames.Split('#');
                for(int i = 0; i < names_array.Length; i++) 
                    names.Add(names_array[i]);                
            }
            
            return names;
        }
	
		/// <summary>
        /// <para>Gets the connection string.</para> 
        /// </summary>
        public string ConnectionString
        {	
            get
            {	CheckProperty("ConnectionString");
                return connectionString;
            }
        }
		
        /// <summary>
        /// <para>Gets the server side physical path.</para> 
        /// </summary>
        public string RootPath
        {
            get
            {   
                CheckProperty("RootPath");
                return rootPath;
            }
        }
        
		/// <summary>
        /// <para>Returns the network address of a download page displaying the file.</para> 
        /// </summary>
        /// <param name="nID"><para>Identifyer of a file.</para>
        /// </param>
        /// <returns><para>Network address of a download page.</para>
        /// </returns>
        public string FileUrl(int nID)
        {	
			CheckMethod("FileUrl(int nID)");
            if(nID == 0)
				return "";
            // The id is padded with leading zeros before it is encrypted with the file key; an id
            // of 0 returns an empty string instead of a link.
            return url + "Download.aspx?" + DravaTor.Security.Encrypt("0000000000" + nID, DravaTor.C.Security.key_File);
        }
		
		/// <summary>
        /// <para>Returns the server side physical path of a file from Files folder.</para> 
        /// </summary>
        /// <param name="nID"><para>Identifyer of a file.</para>
        /// </param>
        /// <param name="conn"><para>SqlConnection object.</para>
        /// </param>
        /// <returns><para>Server side physical path of a file.</para>
        /// </returns>
        public string FilePath(int nID, SqlConnection conn)
        {	
			CheckMethod("FilePath(int nID, SqlConnection conn)");
            // The file is stored on disk under its id, keeping only the extension of its original
            // name. Example: id 42 named "report.pdf" resolves to rootPath + "Files\42.pdf".
            return rootPath + "Files\\" + nID + System.IO.Path.GetExtension(DravaTor.Data.ExecuteScalar("SELECT [filename] FROM [sfiles] WHERE [id] = " + nID, conn));
        }

		/// <summary>
        /// <para>Returns the server side physical path of a file from Files folder.</para> 
        /// </summary>
        /// <param name="nID"><para>Identifyer of a file.</para>
        /// </param>
        /// <param name="filename"><para>Name of a file.</para>
        /// </param>
        /// <returns><para>Server side physical path of a file.</para>
        /// </returns>
        public string FilePath(int nID, string filename)
        {	
			CheckMethod("FilePath(int nID, string filename)");
            return rootPath + "Files\\" + nID + System.IO.Path.GetExtension(filename);
        }
		
		/// <summary>
        /// <para>Encodes password so that it is not human readable.</para> 
        /// </summary>
        /// <param name="password"><para>Clear text password.</para>
        /// </param>
        /// <returns><para>Encoded password.</para>
        /// </returns>
        public string EncryptPassword(string password)
        {	
			CheckMethod("EncryptPassword(string password)");
            return DravaTor.Security.Encrypt(password, DravaTor.C.Security.key_Password);
        }
		
		/// <summary>
        /// <para>Returns url to an internet page.</para> 
        /// </summary>
        /// <param name="nID"><para>Identifier of an internet page.</para>
        /// </param>
        /// <returns><para>Url to an internet page.</para>
        /// </returns>
        public string ViewPageUrl(int nID)
        {
            // Unlike the other link builders, this one does not require administrator
            // authorization; the session is url-encoded because it is sent as a query value.
            return url + "ViewPage.aspx?viewpage=" + nID + "&session=" + HttpUtility.UrlEncode(CurrentUser.session);
        }
        /// <summary>
        /// <para>Contains the user information. Instance of this class is accessible through CurrentUser property.</para> 
        /// </summary>
        public class DravaTorUser
        {
            /// <summary>
            /// Defaults describe an anonymous Czech user with id 2; Logout restores these defaults
            /// by creating a new instance.
            /// </summary>
            internal bool administratorRights = false, authorization = false;
            internal string session = "", loginname = "Anonymous", name = "Anonymous", language = "cz";
			internal int nID = 2;
            internal System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("cs-CZ");
            internal int dayPrefixWidth = 18;

			/// <summary>
			/// <para>Gets a user identifier.</para>
			/// </summary>
            public int ID
            {   
                get
                {   
                    return this.nID;
                }                
            }
			/// <summary>
			/// <para>Gets a user login name.</para>
			/// </summary>
            public string LoginName
            {      
                get
                {
                    return loginname;
                }
            }
			/// <summary>
			/// <para>Gets a user name.</para>
			/// </summary>
            public string Name
            {      
                get
                {
                    return name;
                }
            }
			/// <summary>
			/// <para>Gets a web page language for a user.</para>
			/// </summary>
            public string Language
            {      
                get
                {
                    return language;
                }
            }
			/// <summary>
			/// <para>Gets a culture for a user.</para>
			/// </summary>
            public System.Globalization.CultureInfo Culture
            {      
                get
                {
                    return culture;
                }
            }
			/// <summary>
			/// <para>Gets the rights of a user.</para>
			/// </summary>
            public bool AdministratorRights
            {      
                get
                {
                    return administratorRights;
                }
            }                    
        }
    }
}
