using System;
using System.Data.SqlClient;
using System.Web;
using System.Data;
using DravaTor;
using DravaTor.C;

namespace DravaTor.C
{
	#region Portlets
	/// <summary>
	/// Regroup all methods in used by portlets
	/// </summary>
	internal class Portlets
	{
		#region Add
		/// <summary>
		/// Save a new portlet in sportlets
		/// </summary>
		/// <param name="user">User ID</param>
		/// <param name="portal">Active Portal</param>
		/// <param name="column">ColumnID of the column where the portlet is</param>
		/// <param name="sortid">Sort order on the column</param>
		/// <param name="viewfield">View ID to show</param>
		/// <param name="name">Name of the portlet</param>
		/// <param name="cmd">DbCommand</param>
		public static void Add(int user, int portal, int column,  int sortid, int viewfield, string name, DbCommand cmd)
		{
			// An id of 0 makes the DataSaver insert a new row rather than update one.
			DataSaver ds = new DataSaver("sportlets", 0, cmd);
			ds.Add("userid", user);
			ds.Add("company", portal);
			ds.Add("columnid", column);
			ds.Add("sortid", sortid);
			ds.Add("viewfield", viewfield);
			ds.Add("name", name);
			ds.Execute();
		}

		#endregion
		#region Get

		/// <summary>
		/// Load Portlets for an user.
		/// </summary>
		/// <param name="user">User ID</param>
		/// <returns>DataTable</returns>
		public static DataTable Get(int user, string language, bool translate, DbConnection conn)
		{
			// Rows are limited to the active portal as well as the user, and ordered by sortid
			// with id as the tiebreaker so the order stays stable.
			DataTable dt = Data.Get("SELECT * FROM sportlets WHERE userid = " + user + " AND company = "+Sys.ActivePortal+" ORDER BY sortid, id", conn);
            if (translate) Dictionary.TranslateNames(dt, language);
			return dt;
		}
		#endregion

		#region Name
		/// <summary>
		/// Retrieve Name of the portlet, translated.
		/// </summary>
		/// <param name="id">Portlet ID</param>
		/// <param name="user">User ID</param>
		/// <param name="conn">DbConnection</param>
		/// <returns>String</returns>
		public static string Name(int id, User user, DbConnection conn)
		{
			return user.Translate(Data.ExecuteScalar("SELECT name FROM sportlets WHERE id = " + id, conn));
		}
		#endregion


		#region RefreshInterval
		/// <summary>
		/// Get Refresh Interval for an user
		/// </summary>
		/// <param name="user">User ID</param>
		/// <param name="conn">Database connection</param>
		/// <returns>Refresh Interval</returns>
		public static int RefreshInterval(int user, DbConnection conn)
		{
			int value = Data.ExecuteScalar2("SELECT refreshinterval FROM sportlets_settings WHERE userid = " + user, conn);
			// Zero, which also covers a user with no settings row, falls back to the default of
			// 300.
			if(value == 0) value = 300;

			return value;
		}
		#endregion

		#region ShowImage
		/// <summary>
		/// Check if the user has chosen to show images in all portlets as content.
		/// </summary>
		/// <param name="user">UserID</param>
		/// <param name="conn">Database connection</param>
		/// <returns>True if images are shown</returns>
		public static bool ShowImage(int user, DbConnection conn)
		{
			// Images are shown by default when the user has no settings row.
			bool value = true;
			DbCommand comm = new DbCommand("SELECT showimage FROM sportlets_settings WHERE userid = " + user, conn);
			DbDataReader dr = comm.ExecuteReader();
			if(dr.Read())
			{
				value = Parser.ToBool(dr[0]);
			}
			// The reader is closed before the command is disposed, so the connection is free for
			// later commands.
			dr.Close();
			comm.Dispose();

			return value;
		}
		#endregion


		#region SaveUserSettings
		/// <summary>
		/// Save user settings in sportlets_settings
		/// </summary>
		/// <param name="userid">User ID</param>
		/// <param name="refreshInterval">Portlet refresh interval</param>
		/// <param name="showImage">Images as Content are shown</param>
		/// <param name="user">User class</param>
		/// <param name="cmd">DbCommand</param>
		public static void SaveUserSettings(int userid, int refreshInterval, bool showImage, User user, DbCommand cmd)
		{
			// The row is looked up and saved by userid. An id of 0, meaning no row
			// yet, makes the DataSaver insert.
			int id = Data.ExecuteScalar2("SELECT id FROM sportlets_settings WHERE userid = " + userid, cmd.Connection);
			DataSaver ds = new DataSaver("sportlets_settings", id, cmd);
			ds.Add("userid", userid);
			ds.Add("refreshinterval", refreshInterval);
			// The flag is stored as the text "True" or "False", which ShowImage reads back through
			// Parser.ToBool.
			ds.Add("showimage", showImage.ToString());
			ds.Execute();
		}
		#endregion


		#region Rename
		/// <summary>
		/// Rename a portlet
		/// </summary>
		/// <param name="id">Portlet ID</param>
		/// <param name="name">New name for the portlet</param>
		/// <param name="type">Portlet type (important for Chart Portlet)</param>
		/// <param name="user">User</param>
		/// <param name="cmd">DbCommand</param>
		public static void Rename(int id, string name, string type, User user, DbCommand cmd)
		{
			// An empty name on a Chart portlet falls back to the user's dictionary entry 429.
			if(type == "Chart" && name == "") name = user.Dictionary[429];

			// The WHERE clause matches on viewfield, not on the row id, so every portlet that
			// shows that view is renamed.
			cmd.CommandText = "UPDATE sportlets SET name = @name WHERE viewfield = " + id;
			cmd.AddParameter("@name", name);                        
			cmd.ExecuteNonQuery();	
		}	
		#endregion	
	}
	#endregion
}
