/*
 * Tracks online sessions in sonlineusers. Add purges stale rows and inserts the new session, and
 * Remove deletes one session. Count and OnlineUsers2 count licence use once per distinct user id
 * and IP pair, while Max reads the licensed limits from the decrypted licence. ImpersonateSession
 * matches the request to an online row and refreshes its activity, or else falls back to a
 * signature login.
 */
using System;
using System.Data;

namespace DravaTor.C
{
  internal class LoginManagement
  {
    public static DataTable OnlineUsers2(bool nobr, User user, DbConnection conn)
    {
      DataTable dt = Data.Get("SELECT sonlineusers.session, sonlineusers.id2, sonlineusers.loginname, susers.fullname, sonlineusers.ip, sonlineusers.login, sonlineusers.activity, sonlineusers.local, sonlineusers.internal_license, sonlineusers.external_license FROM sonlineusers INNER JOIN susers ON susers.id = sonlineusers.id2 ORDER BY sonlineusers.id", conn);
      // Only license[1] is used below. It decides whether the licence column shows one number or
      // an internal+external pair.
      int[] license = Max();

      DataTable dt1 = new DataTable();
      dt1.Columns.Add("session");
      dt1.Columns.Add("id", typeof(int));
      dt1.Columns.Add("loginname");
      dt1.Columns.Add("fullname");
      dt1.Columns.Add("ip");
      dt1.Columns.Add("login");
      dt1.Columns.Add("activity");
      dt1.Columns.Add("local", typeof(bool));
      dt1.Columns.Add("license");
      System.Collections.ArrayList[] licenseIP = new System.Collections.ArrayList[] { new System.Collections.ArrayList(), new System.Collections.ArrayList() };

      foreach (DataRow r in dt.Rows)
      {
        bool local = Parser.ToBool(r["local"]);
        bool internal_license = Parser.ToBool(r["internal_license"]);
        bool external_license = Parser.ToBool(r["external_license"]);

        DataRow dt1_r = dt1.NewRow();
        dt1_r["session"] = r["session"];
        dt1_r["id"] = r["id2"];
        dt1_r["loginname"] = r["loginname"];
        dt1_r["fullname"] = r["fullname"];
        dt1_r["ip"] = r["ip"];
        dt1_r["login"] = user.FormatDateTime((DateTime)r["login"]);
        dt1_r["activity"] = user.FormatDateTime((DateTime)r["activity"]);
        dt1_r["local"] = local;


        string ip2 = r["id2"] + "_" + r["ip"];
        bool licenseConsumer = false;
        // Each user-id_IP pair uses a licence of each kind only once. Later rows with the same
        // pair show "0" or "0+0", so two sessions of one user from one IP count as one.
        if (internal_license && !licenseIP[0].Contains(ip2))
        {
          licenseIP[0].Add(ip2);
          licenseConsumer = true;
        }
        if (external_license && !licenseIP[1].Contains(ip2))
        {
          licenseIP[1].Add(ip2);
          licenseConsumer = true;
        }
        if (licenseConsumer)
          dt1_r["license"] = license[1] == 0 ? "1" : (external_license ? (internal_license ? "1+1" : "0+1") : "1+0");
        else
          dt1_r["license"] = license[1] == 0 ? "0" : "0+0";


        // session, id and local are left unformatted because local is bool-typed and read at the
        // filter below. Every other column is turned into HTML: empty values become &nbsp;,
        // non-local rows are italic, and nobr wraps the text.
        foreach (DataColumn c in dt1.Columns)
          if (c.ColumnName != "session" && c.ColumnName != "id" && c.ColumnName != "local")
          {
            string s = dt1_r[c].ToString();
            if (s.Length == 0) s = "&nbsp;";
            if (!local) s = "<i>" + s + "</i>";
            if (nobr) s = Html.InNobr(s);
            dt1_r[c] = s;
          }

        dt1.Rows.Add(dt1_r);
      }
      dt.Dispose();
      dt = null;

      // Non-administrators see only local rows, one per loginname. When a name repeats, the
      // earlier row is dropped, so the last row in id order stays. i-- after RemoveAt rechecks the
      // row that moved into position i.
      if (!user.AdministratorRights)
      {
        for (int i = 0; i < dt1.Rows.Count; i++)
        {
          if (!(bool)dt1.Rows[i]["local"])
          {
            dt1.Rows.RemoveAt(i);
            i--;
          }
          else
          {
            for (int j = i + 1; j < dt1.Rows.Count; j++)
            {
              if (dt1.Rows[j]["loginname"].ToString() == dt1.Rows[i]["loginname"].ToString())
              {
                dt1.Rows.RemoveAt(i);
                i--;
                break;
              }
            }
          }
        }
      }


      return dt1;
    }

    public static int[] Max()
    {
      // Defaults are 5 internal and 0 external. data[1] holds the internal count, and a token such
      // as EXTERNAL3 sets the external count to 3. A failed decrypt or a short licence string
      // leaves the defaults in place.
      int[] license = new int[] { 5, 0 };
      try
      {
        string[] data = Security.Decrypt(Sys.Licence.ToString(), Security.key_Licence, Security.IV).Split(';');
        license[0] = Parser.ToInt32(data[1]); //Internal
        for (int i = 2; i < data.Length; i++)
          if (data[i].StartsWith("EXTERNAL")) license[1] = Parser.ToInt32(data[i].Substring(8)); //External
      }
      catch { }

      return license;
    }

    public static int[] Count(DbConnection conn)
    {
      System.Collections.ArrayList[] licenseIP = new System.Collections.ArrayList[] { new System.Collections.ArrayList(), new System.Collections.ArrayList() };

      // n[0] counts distinct pairs holding an internal licence and n[1] distinct pairs holding an
      // external one, using the same pair rule as OnlineUsers2.
      int[] n = new int[2];
      DataTable dt = Data.Get("SELECT id2, ip, internal_license, external_license FROM sonlineusers", conn);
      foreach (DataRow r in dt.Rows)
      {
        string ip2 = r["id2"] + "_" + r["ip"];
        if (Parser.ToBool(r["internal_license"]) && !licenseIP[0].Contains(ip2))
        {
          licenseIP[0].Add(ip2);
          n[0]++;
        }
        if (Parser.ToBool(r["external_license"]) && !licenseIP[1].Contains(ip2))
        {
          licenseIP[1].Add(ip2);
          n[1]++;
        }
      }
      dt.Dispose();
      dt = null;
      return n;
    }

    public static void Add(string session, int id, string loginname, string ip, bool local, bool internal_license, bool external_license, bool singlelogin, DbCommand cmd)
    {
      DateTime now = DateTime.Now;

      // The value is used with AddHours, so a SessionTimeout of 120 gives a 2-hour window. A value
      // of 0 gives 8 hours.
      double timeoutMinutes = Sys.SessionTimeout;
      if (timeoutMinutes == 0) timeoutMinutes = 8;
      else timeoutMinutes /= 60;

      //online timeout
      cmd.CommandText = "DELETE FROM sonlineusers WHERE activity < " + ParserSql.ToDateTime(now.AddHours(-timeoutMinutes), cmd.Connection.DateFormat(), cmd.Driver) +
        (singlelogin ? " OR loginname = " + ParserSql.ToString(loginname, cmd.Driver) : "") +
        (local ? "" : " OR (local = 'False' AND activity < " + ParserSql.ToDateTime(now.AddHours(-1), cmd.Connection.DateFormat(), cmd.Driver) + " AND loginname = " + ParserSql.ToString(loginname, cmd.Driver) + ")");
      // Removes rows idle longer than the timeout. With singlelogin it also removes every row of
      // this loginname. For a non-local login it also removes this name's non-local rows idle over
      // an hour. The 'False' literal matches the bool.ToString text that is stored below.
      cmd.ExecuteNonQuery();

      //open new
      DataSaver ds = new DataSaver("sonlineusers", 0, cmd);
      ds.Add("session", session);
      ds.Add("id2", id);
      ds.Add("loginname", loginname);
      ds.Add("ip", ip);
      ds.Add("login", now);
      ds.Add("activity", now);
      ds.Add("local", local.ToString());
      ds.Add("internal_license", internal_license.ToString());
      ds.Add("external_license", external_license.ToString());
      // login and activity both start at now. Flags are stored as "True" or "False" strings.
      ds.Execute();
    }

    /// <summary>
    /// Does nothing if the session has no row. Otherwise it deletes the row, unlocks that
    /// loginname's attachments and can log the removal.
    /// </summary>
    public static void Remove(string session, bool log, DbCommand cmd)
    {
      DbRow r = new DbRow("SELECT id, loginname FROM sonlineusers WHERE session = " + ParserSql.ToString(session), cmd.Connection);
      if (r.Read())
      {
        cmd.CommandText = "DELETE FROM sonlineusers WHERE id = " + r["id"];
        cmd.ExecuteNonQuery();

        Attachment.Unlock(r["loginname"].ToString(), cmd);

        if (log) Log.WriteToLogsDirectory("System", "User " + r["loginname"] + " (SessionID " + session + ") was logged out by Administrator");
      }
    }

    /// <summary>
    /// Tries these in order: a session given in the query string, which makes its row's user
    /// current and refreshes activity; then the page's own session, which refreshes activity; then
    /// an exception for any current user other than ID 2, after informing the administrator; and
    /// last, a login through the signature parameter.
    /// </summary>
    public static void ImpersonateSession(System.Web.UI.Page page, DbConnection conn)
    {
      string session = Config.QueryString("session");
      DbRow r;
      if (session != null)
      {
        r = new DbRow("SELECT id, id2 FROM sonlineusers WHERE session = " + ParserSql.ToString(session), conn);
        if (r.Read())
        {
          User.Current = new User((int)r["id2"], Settings.Get(), true, conn);
          User.Current.DravaTorConnection = true;

          DbCommand cmd = new DbCommand("UPDATE sonlineusers SET activity = @p1 WHERE id = " + r["id"], conn);
          cmd.AddParameter("@p1", DateTime.Now);
          cmd.ExecuteNonQuery();
          cmd.Dispose();

          return;
        }
      }



      r = new DbRow("SELECT id, id2 FROM sonlineusers WHERE session = " + ParserSql.ToString(page.Session.SessionID), conn);
      if (r.Read())
      {
        //update activity in sonlineusers
        DbCommand cmd = new DbCommand("UPDATE sonlineusers SET activity = @p1 WHERE id = " + r["id"], conn);
        cmd.AddParameter("@p1", DateTime.Now);
        cmd.ExecuteNonQuery();
        cmd.Dispose();
        return;
      }

      User user = User.Current;
      if (user.ID != 2)
      {
        Sys.InformAdministrator_AutoLogout(page, session, null, user);
        throw new Exception();
      }


      //autologon
      string signature = Config.QueryString("signature");

      if (signature != null)
      {
        //check if referrer is the same
        if (page.Request.UrlReferrer == null)
        {
          C.Log.WriteToLogsDirectory("System", "Invalid login using signature * UrlReferrer is null");
          return;
        }
        try
        {
          //check signature            
          string urlReferrer = page.Request.UrlReferrer.ToString();

          //remove port
          int slashesIndex = urlReferrer.IndexOf("//");
          if (slashesIndex != -1)
          {
            int slashIndex = urlReferrer.IndexOf('/', slashesIndex + 2);
            if (slashIndex != -1)
            {
              int colonIndex = urlReferrer.LastIndexOf(':', slashIndex);
              if (colonIndex > slashesIndex)
                urlReferrer = urlReferrer.Substring(0, colonIndex) + urlReferrer.Substring(slashIndex);
            }
          }

          //check signature
          string signature2 = Security.Decrypt(signature, Security.key_Signature, Security.IV);
          // The decrypted signature must hold three tab-separated parts. The first two go to
          // User.Login, and the third must match the port-less referrer, ignoring case. Every
          // failure is only logged, and the method returns normally.
          string[] signature3 = signature2.Split((char)9);

          if (signature3.Length != 3)
          {
            C.Log.WriteToLogsDirectory("System", "Invalid login using signature * Invalid length of the signature");
          }
          else if (signature3[2].ToLower() != urlReferrer.ToLower())
          {
            C.Log.WriteToLogsDirectory("System", "Invalid login using signature * " + signature3[2] + " != " + urlReferrer);
          }
          else
          {
            string ret = User.Login(signature3[0], signature3[1], false, false, user, conn);
            if (ret.Length != 0)
              C.Log.WriteToLogsDirectory("System", "Invalid login using signature * " + ret);
          }
        }
        catch
        {
          C.Log.WriteToLogsDirectory("System", "Invalid login using signature * Invalid signature");
        }
      }
    }
  }
}
