/*
 * Reads link definitions for a form and queues their deletion. Form, column and link ids are
 * concatenated straight into the SQL text.
 */
using System.Collections;
using System.Data;

namespace DravaTor.C
{
  internal class Links
  {
    public static int Count(int form, DbConnection conn)
    {
      return Data.ExecuteScalar2("SELECT COUNT(*) FROM slinks WHERE form = " + form, conn);
    }
    public static int Count2(int column, DbConnection conn)
    {
      return Data.ExecuteScalar2("SELECT COUNT(*) FROM slinkedcolumns WHERE columnid = " + column, conn);
    }
    public static int Column(int link, int column, DbConnection conn)
    {
      return Data.ExecuteScalar2("SELECT linkedcolumn FROM slinkedcolumns WHERE link = " + link + " AND columnid = " + column, conn);
    }

    /// <summary>
    /// The inner join keeps only links whose lserver has a slinkedservers row. Results are ordered
    /// by sortid, then id, the same order Get uses.
    /// </summary>
    public static System.Collections.ArrayList Ids(int form, DbConnection conn)
    {
      return Rights.Ids("SELECT slinks.id FROM slinks INNER JOIN slinkedservers ON slinks.lserver = slinkedservers.id WHERE slinks.form = " + form + " ORDER BY slinks.sortid, slinks.id", conn);
    }

    /// <summary>
    /// If conn is null, a connection is opened here and closed afterwards. A connection passed in
    /// by the caller stays open.
    /// </summary>
    public static DataTable Get(int form, DbConnection conn)
    {
      bool useLocalConn = conn == null;
      if (useLocalConn)
      {
        conn = new DbConnection(Conn.ConnectionString);
        conn.Open();
      }

      string sql = "SELECT slinks.id, slinkedservers.name AS name, " + 
        "slinks.lserver, slinkedservers.url AS url, slinkedservers.intraneturl AS intraneturl, " +
        "slinkedservers.password AS password, slinkedservers.language AS language, " +
        "slinks.form, slinks.lform, slinks.lformdbname " +
        "FROM slinks INNER JOIN slinkedservers ON slinks.lserver = slinkedservers.id " +
        "WHERE slinks.form = " + form + " ORDER BY slinks.sortid, slinks.id";
      DataTable dt = Data.Get(sql, conn);

      if (useLocalConn)
      {
        conn.Close();
        conn.Dispose();
      }

      return dt;
    }

    /// <summary>
    /// Queues four statements on ds. Rows in slinkedcolumns, sexpressionbuilder_links and
    /// ssynchronization that refer to the link come before the slinks row itself.
    /// </summary>
    public static void Delete(int id, MultipleDataSaver ds)
    {
      ds.Add("DELETE FROM slinkedcolumns WHERE link = " + id);
      ds.Add("DELETE FROM sexpressionbuilder_links WHERE link = " + id);
      ds.Add("DELETE FROM ssynchronization WHERE link = " + id);
      ds.Add("DELETE FROM slinks WHERE id = " + id);
    }
  }
}
