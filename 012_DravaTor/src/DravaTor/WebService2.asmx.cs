/*
 * Offers login, logout and synchronization start as web methods without the SOAP header check.
 * Login first sets its outputs to user 2, then looks up susers by login name and encrypted
 * password. On a match it fills the ref outputs and, for users other than 2, creates an encrypted
 * session and registers it with LoginManagement unless the user limit is reached; a failed lookup
 * writes a row to sinvalidlogins. Login returns 1 for unknown credentials, 2 when the user limit
 * is reached and 0 otherwise, then computes the Administrator flag and starts a SynchroThread for
 * the resolved user.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using DravaTor;
using C = DravaTor.C;
using DravaTor.C;

namespace DravaTor
{
  [System.Web.Services.WebService(Namespace="http://www.example-vendor.example/webservices/")]
  public class WebService2 : System.Web.Services.WebService
  {
    #region Web Service-Designer-generierter Code 

    private System.ComponentModel.IContainer components = null;

    public WebService2()
    {
      //Dieser Aufruf ist für den Web Service-Designer erforderlich.
      InitializeComponent();
    }

    //Die folgende Methode ist für den Web Service-Designer erforderlich.
    //Sie kann mit dem Web Service-Designer modifiziert werden.
    //Verwenden Sie nicht den Code-Editor zur Bearbeitung.
    private void InitializeComponent()
    {
    }

    protected override void Dispose( bool disposing )
    {
      //CODEGEN: Eine Bereitstellung durch den Benutzer ist für diesen Methodenaufruf erforderlich.
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    [System.Web.Services.WebMethod]
    public int Login(string user, string password, ref string session, ref int id, ref string loginname, ref string name, ref string language, ref bool Administrator)
    {
      int result = 0;
      // session stays empty unless a session is created below.
      session = "";

      DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();

      // If the lookup below fails, these user 2 defaults stay in the outputs, and name stays
      // "Anonymous" if even the user 2 query fails.
      id = 2; loginname = name = "Anonymous"; language = C.Sys.Language;
      DbCommand cmd = new DbCommand("SELECT loginname FROM susers WHERE id = 2", conn);
      try { loginname = name = cmd.ExecuteScalar().ToString(); } catch { }

      // Login
      cmd.CommandText = "SELECT * FROM susers WHERE loginname = @loginname AND password = @password";
      cmd.AddParameter("@loginname", user);
      // The password is encrypted with the same key and IV before matching, so the stored column
      // holds the encrypted form.
      cmd.AddParameter("@password", Security.Encrypt(password, C.Security.key_Password, C.Security.IV)); 
      DbDataReader dr = cmd.ExecuteReader(); 
      if (dr.Read())
      {
        loginname = name = dr["loginname"].ToString();
        // The name comes from fullname, or, if that column is missing, from title, name and
        // surname trimmed; an empty result falls back to the login name.
        try { name = dr["fullname"].ToString(); } catch { try { name = (dr["title"] + " " + dr["name"] + " " + dr["surname"]).Trim(); } catch {} } if (name == "") name = loginname;
        id = (int)dr["id"];
        language = dr["lng"].ToString(); 
        // The reader is closed before cmd is reused for LoginManagement or DataSaver.
        dr.Close();
        if (id != 2)
        {
          // Benutzer kann sich nur einloggen, wenn die maximale Anzahl von Usern nicht überschritten wird
          int[] max = C.LoginManagement.Max();
          int[] count = C.LoginManagement.Count(conn);
          // With max[0] = 10 and count[0] = 10 the result is 2 and no session is created; under
          // the AddressPool portal, three active logins already block.
          if (count[0] >= max[0] || (C.Sys.ActivePortal == ActivePortal.AddressPool && count[0] >= 3)) result = 2;
          else
          {
            // For id 15 the text "S15_" followed by the current time is encrypted with the
            // LoginManagement key.
            session = Security.Encrypt("S" + id + "_" + System.DateTime.Now, C.Security.key_LoginManagement, C.Security.IV);
            C.LoginManagement.Add(session, id, loginname, C.Sys.IPAddress, true, false, false, C.Sys.SingleLogin, cmd);
          }
        }
      }
      else
      {
        dr.Close();
        result = 1;

        // The failed attempt records the service name in the ipaddress column and a masked
        // password.
        DataSaver ds = new DataSaver("sinvalidlogins", 0, cmd);
        ds.Add("date_", System.DateTime.Now);
        ds.Add("ipaddress", "WebService2.asmx");
        ds.Add("loginname", user);
        ds.Add("publicpassword", "*****");
        ds.Execute();
      } 

      // Administrator
      Administrator = id == 1 || Data.ExecuteScalar2("SELECT COUNT(*) FROM susers_rights WHERE groupid = 1 AND userid = " + id, conn) != 0;

      // ----------------------------------------------------------------
      // Allgemein
      cmd.Dispose();
      // After a failed login id is still 2, so a SynchroThread starts for user 2 as well.
      if (id != 0) { C.SynchroThread ss = new C.SynchroThread("WebService/Login", new C.User(id, C.Settings.Get(), true, conn), conn); ss.Start(); }
      conn.Close(); conn.Dispose();
      return result;
    }

    [System.Web.Services.WebMethod]
    public void Logout(string session)
    {
      DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();
      C.User.Logout(session, conn);
      conn.Close(); conn.Dispose();
    }

    [System.Web.Services.WebMethod]
    public void StartSynchro(int user)
    {
      // User 0 starts nothing and opens no connection.
      if (user == 0) return;
      DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();
      C.SynchroThread ss = new C.SynchroThread("WebService/StartSynchro", new C.User(user, C.Settings.Get(), true, conn), conn); ss.Start();
      conn.Close(); conn.Dispose();
    }
  }
}
