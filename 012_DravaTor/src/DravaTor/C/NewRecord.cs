/*
 * Loads the settings for creating a new record from a script line. The query and variable count
 * come from sngscript, a QueryBuilder is built for that query, and the snewrecord rows set
 * FormInfo through the first row's form. Indexed accessors read single fields of those rows, and
 * static helpers build the HTML title for a form or a line.
 */
using System;
using System.Collections;
using System.Data;

namespace DravaTor.C {

internal class NewRecord
{
  public int VariableCount;
  public QueryBuilder QueryBuilder;
  ArrayList rows;
  public FormInfo FormInfo;

  /// <summary>
  /// Opens and closes its own connection only when conn is null; a connection that is passed in
  /// stays open.
  /// </summary>
  public NewRecord (int line, Script script, DataSaverSynchro ds, User user, DbConnection conn)
  {
    bool dispose = conn == null;
    if (dispose)
    {
      conn = new DbConnection (Conn.ConnectionString);
      conn.Open ();
    }
    
    int query = 0;
    
    DataRow row = Cache.DataRow ("sngscript", 0, "", "sortid, id", line, conn);
    if (row != null)
    {
      // Without an sngscript row, query and VariableCount stay 0.
      query = Parser.ToInt32 (row["query"]);
      VariableCount = Parser.ToInt32 (row["vc"]);
    }

    QueryBuilder = new QueryBuilder (query, script, ds, user, conn);
    rows = Cache.ArrayList ("snewrecord", 0, "", "id", "line", line, conn);
    // Null rows give form 0; otherwise the form comes from the first row.
    FormInfo = new FormInfo (rows == null ? 0 : Parser.ToInt32 (((DataRow) rows[0])["form"]), conn);

    if (dispose)
    {
      conn.Close ();
      conn.Dispose ();
    }
  }

  public static string Title_Form (int form, User user, DbConnection conn)
  {
    if (form != 0)
      return Html.InNobr (user.Join(" ",
        user.Dictionary[233], // "Crear registro ([in] xform [this]) nuevo"
        "<b>" + user.Translate (new FormInfo (form, conn).Name) + "</b>"));
    else
      return Html.InNobr (Parser.ToUpper (user.Dictionary[492], true)); // "NINGUNO"
  }

  public static string Title_Line (int line, User user, DbConnection conn)
  {
    // Looks up the line's form and renders it through Title_Form.
    return Title_Form (Data.ExecuteScalar2 ("SELECT form FROM snewrecord WHERE line = " + line, conn), user, conn);
  }

  /// <summary>
  /// Disposes only the QueryBuilder, leaving the loaded rows in place.
  /// </summary>
  public void Dispose ()
  {
    QueryBuilder.Dispose ();
    QueryBuilder = null;
  }

  /// <summary>
  /// Zero when no rows were loaded; the accessors below take an index below Count.
  /// </summary>
  public int Count { get { return rows != null ? rows.Count : 0; } }
  
  public int Column  (int i) { return Parser.ToInt32 (((DataRow) rows[i])["columnid"]); }
  public int Var1    (int i) { return Parser.ToInt32 (((DataRow) rows[i])["var1"]); }
  public int Var2    (int i) { return Parser.ToInt32 (((DataRow) rows[i])["var2"]); }
  public int Col1    (int i) { return Parser.ToInt32 (((DataRow) rows[i])["col1"]); }
  public int Col2    (int i) { return Parser.ToInt32 (((DataRow) rows[i])["col2"]); }
  public int Operator(int i) { return Parser.ToInt32 (((DataRow) rows[i])["operator"]); }
  public int Col3    (int i) { return Parser.ToInt32 (((DataRow) rows[i])["col3"]); }
  public int Col4    (int i) { return Parser.ToInt32 (((DataRow) rows[i])["col4"]); }

  public string Value1(int i) { return ((DataRow) rows[i])["value1"].ToString (); }
  public string Value2(int i) { return ((DataRow) rows[i])["value2"].ToString (); }
}

}
