/*
 * Exposes ASP.NET SOAP web methods for a synchronization client. Each web method first calls
 * Authenticate, which checks the password carried in the Authentication SOAP header against the
 * value stored in row 1 of scompanies. The methods return form picker data and column lists,
 * compute maximum IDs, and move rows and files. Files move in a fixed sequence: ReserveTemp gives
 * a temp number, WriteTemp appends chunks to that temp file, TempSize and DeleteTemp let the
 * client check or reset it, and SaveRow hands the temp path to C.Synchronization_WebService.
 * Client-supplied table and column names pass through SqlName before they go into SQL text.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
  [System.Web.Services.WebService(Namespace="http://www.dravator.com/webservices/")]
  public class WebService : System.Web.Services.WebService
  {
    #region Web Service-Designer-generierter Code 

    /// <summary>
    /// Disposed by Dispose when present.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public WebService()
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

    // ============================================================================
    // Zum Header verkehren
    // Header qua HTTPS senden zu der Seite ( Web-Referenz aktualisieren )
    public WebServiceAuthentication Authentication;
    /// <summary>
    /// A null header password throws "Authentication is required...". Every other failure—a
    /// database error, a mismatch, an empty stored value or an empty decrypted value—is caught and
    /// rethrown as the single message "Authentication failed...". The comparison is made against
    /// the stored column value before decryption, so the header must carry that same stored form.
    /// </summary>
    private void Authenticate()
    {
      if (Authentication.Password == null) throw new Exception("Authentication is required...");
      try
      {
        string password = Data.ExecuteScalar("SELECT synchropassword FROM scompanies WHERE id = 1", C.Conn.ConnectionString);
        if (password == "" || password != Authentication.Password) throw new Exception();
        // The decrypted value is only checked for being non-empty; it is not compared with
        // anything.
        password = Security.Decrypt(password, C.Security.key_Password, C.Security.IV);
        if (password == "") throw new Exception();
      }
      catch
      {
        throw new Exception("Authentication failed...");
      }
    }

    // Nur einfache Bezeichner (Tabellen- und Spaltennamen) zulassen
    private static string SqlName(string name)
    {
      // Only letters, digits and underscores pass: "sforms" is returned unchanged, while "a b",
      // "x;y" or null throw. This is what lets callers paste the name straight into SQL text.
      if (name == null || !System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z0-9_]+$")) throw new Exception("Invalid name...");
      return name;
    }

    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public void AuthenticateRequest()
    {
      // Lets a client test its header credentials without any other effect.
      Authenticate();
    }

    // ============================================================================
    // DDLs
    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public string ddl_Fill(out DataSet dsAppGroups, out DataSet dsApps, out DataSet dsForms)
    {
      Authenticate();
      DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();

      // ----------------------------------------------------------------
      // FormPicker_fill nachempfunden     
      StringBuilder sb = new StringBuilder();
      // JavaScript1 and JavaScript2 bracket the script that Apps and Forms append to sb. AppGroups
      // feeds Apps and Apps feeds Forms, so the three calls must stay in this order.
      Client.JavaScript1(sb);

      string language = C.Sys.Language;
      dsAppGroups = C.FormPicker.AppGroups(true, language, conn);
      dsApps = C.FormPicker.Apps(dsAppGroups, sb, true, language, conn);
      dsForms = C.FormPicker.Forms(dsApps, sb, true, language, conn);

      conn.Close();
      conn.Dispose();

      Client.JavaScript2(sb);
      return sb.ToString();
    }

    [System.Web.Services.WebMethod(), SoapHeader("Authentication")]
    public int AppGroup(int form)
    {
      Authenticate();
      // The app group is reached through the form's app info.
      return new C.FormInfo(form, null).AppInfo.AppGroupInfo.ID;
    }

    [System.Web.Services.WebMethod(), SoapHeader("Authentication")]
    public int App(int form)
    {
      Authenticate();
      return new C.FormInfo(form, null).AppInfo.ID;
    }

    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public System.Data.DataSet Forms(int app)
    {
      Authenticate();
      System.Data.DataSet ds = new System.Data.DataSet();
      // The single table is wrapped in a new DataSet because the web method returns a DataSet.
      ds.Tables.Add(C.FormInfo.Get(app, C.Sys.Language, null));
      return ds;
    }
    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public System.Data.DataSet Columns(int form, bool onlyDB)
    {
      Authenticate();

      // A new User carrying only the system language is passed to ColumnInfo.Get, since no
      // logged-in user exists on this path.
      DravaTor.C.User user = new DravaTor.C.User(); user.Language = C.Sys.Language;
      System.Data.DataSet ds = new System.Data.DataSet();
      ds.Tables.Add(C.ColumnInfo.Get(form, onlyDB, true, false, user, null));
      return ds;
    }

    // ----------------------------------------------------------------
    // Allgemein
    [System.Web.Services.WebMethod(), SoapHeader("Authentication")]
    public int MaxID(string dbname)
    {
      Authenticate();
      dbname = SqlName(dbname);

      DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();
      DbLock locked = new DbLock(LockedType.NoIDs, new DravaTor.C.User(), conn);
      bool already_locked = locked.IsLocked();
      if (already_locked)
      {
        // SERVER_NAME is the host the request was addressed to; it is lower-cased before
        // comparison.
        string sn = Parser.ToString(System.Web.HttpContext.Current.Request.ServerVariables["SERVER_NAME"]).ToLower();
        if (sn != "localhost" && sn != "127.0.0.1") { conn.Close(); conn.Dispose(); throw new Exception("Reserving ID in progress..."); }
      }

      int result;
      try
      {
        result = Data.ExecuteScalar2("SELECT MAX(id) FROM " + dbname, conn);
      }
      finally
      {
        // The finally block runs even when the query throws, but unlocks only when the lock was
        // not already held at entry.
        if (!already_locked) locked.Unlock();
        conn.Close(); conn.Dispose();
      }
      return result;
    }

    [System.Web.Services.WebMethod(), SoapHeader("Authentication")]
    public void ReserveRow(string dbname, int id, int pform, int pid)
    {
      Authenticate();
      DravaTor.C.Synchronization_WebService.ReserveRow(dbname, id, pform, pid);
    }

    // Temp-Datei 
    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public int ReserveTemp()
    {
      Authenticate();

      // Inserts a row into ssynchronization_temp stamped with the current time. The number
      // returned by Execute is the temp number the client passes to WriteTemp, TempSize,
      // DeleteTemp and SaveRow.
      DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();
      DbCommand cmd = new DbCommand(conn);
      DataSaver ds = new DataSaver("ssynchronization_temp", 0, cmd);
      ds.Add("date", System.DateTime.Now);
      int result = ds.Execute();
      cmd.Dispose(); conn.Close(); conn.Dispose();

      return result;
    }

    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public bool SaveRow_withoutFile(int id, int pform, int pid, int owner, ref int id2, ref int pid2, int dataset, int size, string user, bool created) // neu
    {
      Authenticate();
      // For dataset 7 the path is RootPath + "Synchro\Import\7.zip". The row is saved only when
      // the file size equals the client's size; otherwise the method returns false and nothing is
      // saved.
      string filepath = Config.RootPath + "Synchro\\Import\\" + dataset + ".zip";
      if (C.Files.Size(filepath) == size)
      {
        DravaTor.C.Synchronization_WebService.SaveRow(id, pform, pid, owner, ref id2, ref pid2, filepath, user, created);
        return true;
      }
      return false;
    }

    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public int TempSize(int temp)
    {
      Authenticate();
      return (int) C.Files.Size(DravaTor.C.Synchronization_WebService.TempPath(temp));
    }

    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public void WriteTemp(int temp, byte[] buffer, int count)
    {
      Authenticate();
      // FileMode.Append creates the file if needed and writes at its end, so chunks must be sent
      // in order. Only the first count bytes of buffer are written.
      FileStream fs = new FileStream(DravaTor.C.Synchronization_WebService.TempPath(temp), FileMode.Append, FileAccess.Write);
      fs.Write(buffer, 0, count);
      fs.Close();
    }

    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public void DeleteTemp(int temp)
    {
      Authenticate();
      // FileMode.Truncate empties an existing file and throws if the file does not exist.
      FileStream fs = new FileStream(DravaTor.C.Synchronization_WebService.TempPath(temp), FileMode.Truncate, FileAccess.Write);
      fs.Close();
    }

    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public void SaveRow(int id, int pform, int pid, int owner, ref int id2, ref int pid2, int temp, string user, bool created)
    {
      Authenticate();
      // Reads the row data from the temp file filled by earlier WriteTemp calls.
      DravaTor.C.Synchronization_WebService.SaveRow(id, pform, pid, owner, ref id2, ref pid2, DravaTor.C.Synchronization_WebService.TempPath(temp), user, created);
    }

    [System.Web.Services.WebMethod(), SoapHeader("Authentication")]
    public void DeleteRow(string dbname, int id, string user)
    {
      Authenticate();
      DravaTor.C.Synchronization_WebService.DeleteRow(dbname, id, user);
    }

    [System.Web.Services.WebMethod(), SoapHeader("Authentication")]
    public int MaxID2(string dbname, string column, int id, int pform, int pid, string exmax1_Column, object exmax1_Value) // falls kein eigenes Reservierungssystem
    {
      Authenticate();
      dbname = SqlName(dbname);
      column = SqlName(column);
      if (exmax1_Column != null) exmax1_Column = SqlName(exmax1_Column);

      DbConnection conn = new DbConnection(C.Conn.ConnectionString); conn.Open();
      DbCommand cmd = new DbCommand("SELECT MAX(" + column + ") FROM " + dbname + " WHERE NOT id = " + id + " AND " + column + " <= " + 1000000000 + (pform < 0 ? "" : " AND pform = " + pform + " AND pid = " + pid), conn);
      // The optional extra filter compares by parameter; a null value is sent as DBNull.
      if (exmax1_Column != null) { cmd.CommandText += " AND " + exmax1_Column + " = @exmax1_Value"; cmd.AddParameter("@exmax1_Value", exmax1_Value == null ? DBNull.Value : exmax1_Value); }
      int result = cmd.ExecuteScalar2();
      cmd.Dispose(); conn.Close(); conn.Dispose();
      return result;
    }
    [System.Web.Services.WebMethod, SoapHeader("Authentication")]
    public void SaveMax(string dbname, string column, int id, int max)
    {
      Authenticate();
      DravaTor.C.Synchronization_WebService.SaveMax(dbname, column, id, max);
    }
    [System.Web.Services.WebMethod(), SoapHeader("Authentication")]
    public void SynchronizeForm(byte[] buffer, int form, int lform)
    {
      Authenticate();
      DravaTor.C.Synchronization_WebService.SynchronizeForm(buffer, form, lform);
    }
  }

  /// <summary>
  /// SOAP header type the client fills; only Password is read, by Authenticate.
  /// </summary>
  public class WebServiceAuthentication : System.Web.Services.Protocols.SoapHeader
  {
    public string Password;
  }
}
