/*
 * Adds, deletes and reads a user's favorite view pages in sfavorites, scoped by user and company
 * and ordered by sortid. Both readers pass their rows through one private filter that treats a
 * viewpage of -1 as a separator.
 */
using System.Data;

namespace DravaTor.C
{
  internal class Favorites
  {
    public static void Add(int user, int portal, int sortid, int viewpage, string name, DbCommand cmd)
    {
      DataSaver ds = new DataSaver("sfavorites", 0, cmd);
      ds.Add("userid", user); ds.Add("company", portal); ds.Add("sortid", sortid);
      ds.Add("viewpage", viewpage); ds.Add("name", name);
      ds.Execute();
    }

    public static void Delete(int user, int portal, int viewpage, DbCommand cmd)
    {
			cmd.CommandText = "DELETE FROM sfavorites WHERE userid = " + user + " AND company = " + portal + " AND viewpage = " + viewpage;
      cmd.ExecuteNonQuery();
    }

		/// <summary>
		/// The joins add the app and app group ids of each favorite's view page. The company comes
		/// from Sys.ActivePortal and the connection from Conn.ConnectionString.
		/// </summary>
		public static DataTable Get(int user)
		{
      return Get(Data.Get("SELECT sfavorites.*, sapps.id AS app, sappgroups.id AS appgroup " + 
				"FROM sfavorites LEFT JOIN sviewpages ON sviewpages.id = sfavorites.viewpage LEFT JOIN sapps ON sapps.id = sviewpages.app " + 
				"LEFT JOIN sappgroups ON sappgroups.id = sapps.appgroup " + 
				"WHERE sfavorites.userid = " + user + 
				" AND sfavorites.company = " + Sys.ActivePortal + 
				" ORDER BY sfavorites.sortid", Conn.ConnectionString));
		}
    public static DataTable Get(int user, int portal, DbConnection conn)
    {
      return Get(Data.Get("SELECT * FROM sfavorites WHERE userid = " + user + " AND company = " + portal + " ORDER BY sortid, id", conn));
    }
    /// <summary>
    /// Drops leading, repeated and trailing separators; the int cast needs an Int32 viewpage
    /// column. Rows -1, 4, -1, -1, 7, -1 become 4, -1, 7: the first -1 follows nothing, the fourth
    /// row follows a separator, and the final loop cuts the trailing one.
    /// </summary>
    private static DataTable Get(DataTable favorites)
    {
      bool sep = true;
      for (int i = 0; i < favorites.Rows.Count; i++)
        if ((int)favorites.Rows[i]["viewpage"] == -1)
        {
          if (sep)
          {
            favorites.Rows.RemoveAt(i);
            i--;
          }
          sep = true;
        }
        else
          sep = false;
      while (favorites.Rows.Count != 0 && (int)favorites.Rows[favorites.Rows.Count - 1]["viewpage"] == -1)
        favorites.Rows.RemoveAt(favorites.Rows.Count - 1);

      return favorites;
    }
  }
}
