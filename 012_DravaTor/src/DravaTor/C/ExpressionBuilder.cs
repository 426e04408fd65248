/*
 * Stores, evaluates, describes and edits lists of condition rows, each with opening brackets, a
 * left variable or column, an operator, a right variable, column or constant, closing brackets and
 * an AND/OR link. Rows are kept per script line in sexpressionbuilder or per link and column in
 * sexpressionbuilder_links. They are read through Cache and written by the Save overloads, and the
 * line overload clears that cache after committing. Eval turns the rows into a DataView RowFilter
 * over a copy of the record data with the script variables added as columns; Title renders the
 * same rows as localized HTML. LoadGrid and SaveGrid move rows between a DataGrid editor and a
 * DataTable, and the Fill methods build dropdown lists whose values put a one-letter prefix before
 * the column id.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using DravaTor.ScriptDesigner;

namespace DravaTor.C {

internal class ExpressionBuilder
{
  /// <summary>
  /// Values of the andor field; any other value, such as 0 on the last row, appends no connector.
  /// </summary>
  public const int AND = 1, OR = 2;

  /// <summary>
  /// Empties both cached tables read by the Get overloads; Save for a line calls it with true after
  /// committing, so later reads see the new rows.
  /// </summary>
  public static void ClearCache (bool disableCacheForAWhile, DbConnection conn)
  {
    Cache.Clear ("sexpressionbuilder", 0, disableCacheForAWhile, conn);
    Cache.Clear ("sexpressionbuilder_links", 0, disableCacheForAWhile, conn);
  }

  /// <summary>
  /// Left items are either script variables plus form columns or form columns alone, all prefixed
  /// 'C'; the query builder's columns, prefixed 'D', are then appended to the same list.
  /// </summary>
  public static void FillTemplate2 (DropDownList ddl, bool variables, int form, QueryBuilder qb,
    int variableCount, User user, DbConnection conn)
  {
    if (variables)
      FillVariableXColumn (ddl, form, true, variableCount, user, conn);
    else
      FillColumn (ddl, form, 'C', true, user, conn);

    FillColumn (ddl, qb, 'D', true, user, conn);
  }
  
  /// <summary>
  /// Builds the same list in a temporary DropDownList and hands it with the literal to
  /// Controls.FillTemplate.
  /// </summary>
  public static void FillTemplate2 (Literal template, bool variables, int form, QueryBuilder qb,
    int variableCount, User user, DbConnection conn)
  {
    DropDownList ddl = new DropDownList ();
    FillTemplate2 (ddl, variables, form, qb, variableCount, user, conn);
    Controls.FillTemplate (template, ddl);
  }

  /// <summary>
  /// Returns the cached sexpressionbuilder rows whose line matches, as DataRows, which is the input
  /// Eval and Title expect.
  /// </summary>
  public static ArrayList Get (int line, DbConnection conn)
  {
    return Cache.ArrayList ("sexpressionbuilder", 0, "", "id", "line", line, conn);
  }
  
  /// <summary>
  /// Same for rows written by Save for a link, matched on both link and columnid.
  /// </summary>
  public static ArrayList Get (int link, int column, DbConnection conn)
  {
    return Cache.ArrayList ("sexpressionbuilder_links", 0, "", "id", "link", link, "columnid", column, conn);
  }

  /// <summary>True = equal</summary>
  public static bool Eval (string errorHeader, ArrayList expressions, Script script, DataSaverSynchro ds, DbConnection conn2)
  {
    // A null ds evaluates with no new data and no history, and the other overload then starts from
    // an empty table.
    return Eval (errorHeader, expressions, script, ds != null ? ds.newdata : null, ds != null ? ds.history : null, conn2);
  }

  /// <summary>True = equal</summary>
  public static bool Eval (string errorHeader, ArrayList expressions, Script script, DataTable newdata, DataTable history, DbConnection conn2)
  {
    // Works on a copy so that adding variable columns and truncating dates never change the
    // caller's newdata.
    DataTable data = (newdata != null) ? newdata.Copy () : new DataTable ();
    // Collects each row's fragment in order; the joined text becomes the RowFilter, so the
    // brackets and andor values must form a valid expression.
    System.Text.StringBuilder expr_XAnd = new System.Text.StringBuilder ();
    System.Text.StringBuilder expr;
    // Declared outside the loop, so a row with neither var1 nor col1 keeps the type set by the
    // previous row.
    string dbType = "";

    if (expressions != null)
    {
      string constVal;
      int opValue, var1, var2;
      ColumnInfo col1, col2;
      bool skip;
      object[] vars;
      object toCheck;

      foreach (DataRow expression in expressions)
      {
        expr = new System.Text.StringBuilder ();
        skip = false;

        expr.Append (QueryBuilder.LeftParenthesis (Parser.ToInt32 (expression["brackets_a"])));

        opValue = Parser.ToInt32 (expression["operator"]);
        // Negation is written before the operand, so operators 2, 4 and 14 reuse the text built
        // for 1, 3 and 13; in the multivalue branch it negates the constant clause 0=0 or 0=1.
        if (opValue == 2 || opValue == 4 || opValue == 14) // NOT_EQUAL, NOT_LIKE, NOT_IN
          expr.Append ("NOT ");

        var1 = Parser.ToInt32 (expression["var1"]);
        var2 = Parser.ToInt32 (expression["var2"]);
        col1 = new ColumnInfo (Parser.ToInt32 (expression["col1"]), false, conn2);
        col2 = new ColumnInfo (Parser.ToInt32 (expression["col2"]), false, conn2);

        constVal = expression["value2"].ToString ();
        // Substitutes script variables into the constant before it is parsed by type below.
        script.ReplaceVariables (ref constVal, newdata, history); // may throw an exception

        if (var1 != 0)
        {
          script.ExceptionIfNullType (errorHeader, var1);
          dbType = script.variables[var1].DbType;
          vars = script.variables[var1].Values (false);
          toCheck = null;

          // An array value is tested here in code, and only a constant true or false clause goes
          // into the filter. For example, operator 4 with the value found yields "NOT 0=0", which
          // matches no row.
          if (script.variables[var1].Value is Object[])
          {
            if (opValue == 3 || opValue == 4 || opValue == 13 || opValue == 14) // si var1 es multivalor y var2 == 1 especifico, LIKE | NOT_LIKE [!] | IN | NOT_IN
            {
              // The value to test comes from var2's first value, else from col2 in the first data
              // row, else from the constant.
              if (var2 != 0)
                toCheck = script.variables[var2].Values (false)[0];
              else if (col2.ID != 0)
                toCheck = data.Rows[0][col2.DbName];
              else
                toCheck = constVal;

              if (opValue == 3 || opValue == 4) // ESTÁ, NO_ESTÁ
                expr.Append (script.Contains (vars, toCheck) ? "0=0" : "0=1");
              else // EMPIEZA_CON
                expr.Append (script.Begins (vars, toCheck) ? "0=0" : "0=1");

              // Stops the operand, operator and right side below from being appended for this row.
              skip = true;
            }
          }

          if (!skip)
            expr.Append (ScriptVariable.Name (var1));
        }
        else if (col1.ID != 0)
        {
          dbType = col1.DbType;
          expr.Append (col1.DbName);
        }

        if (!skip)
        {
          // Operators 1 to 8, 13 and 14 take a right side, 9 and 10 only test for null, and any
          // other value appends nothing here.
          if ( (opValue >= 1 && opValue <= 8) || opValue == 13 || opValue == 14)
          {
            // Only a String left side uses LIKE for 3, 4, 13 and 14; other types compare with =.
            if (opValue == 1 || opValue == 2)
              expr.Append (" = ");
            else if (opValue == 3 || opValue == 4 || opValue == 13 || opValue == 14)
              expr.Append (dbType == "String" ? " LIKE " : " = ");
            else if (opValue == 5)
              expr.Append (" > ");
            else if (opValue == 6)
              expr.Append (" >= ");
            else if (opValue == 7)
              expr.Append (" < ");
            else if (opValue == 8)
              expr.Append (" <= ");

            // The right side prefers a variable, then a column, then the typed constant, the same
            // order as the multivalue branch.
            if (var2 != 0)
            {
              script.ExceptionIfNullType (errorHeader, var2);
              expr.Append (ScriptVariable.Name (var2));
            }
            else if (col2.ID != 0)
            {
              expr.Append (col2.DbName);
            }
            else
            {
              // dbType comes from var1 or col1; a type not listed here appends no right side.
              switch (dbType)
              { 
                case "String": 
                  // ParserSql.ToString also receives the operator, col1's type and name and the
                  // connection's driver for formatting the string.
                  expr.Append (ParserSql.ToString (constVal, opValue, col1.Type, col1.DbName, conn2.Driver));
                  break;
                case "Integer":
                  // Conversion errors are rethrown with errorHeader put before the message.
                  try
                  {
                    expr.Append (script.la.ToInt32 (constVal));
                  }
                  catch (Exception exc) { throw new Exception (errorHeader + exc.Message); }
                  break;
                case "Double":
                  try
                  {
                    expr.Append (ParserSql.ToDouble (script.la.ToDouble (constVal)));
                  }
                  catch (Exception exc) { throw new Exception (errorHeader + exc.Message); }
                  break;
                case "Date":
                  try
                  {
                    DateTime d = Parser.ToDateTime2 (constVal);

                    // When the constant has no time of day, the first row's col1 value is cut to
                    // its date so a stored time cannot spoil the comparison; if that value does
                    // not parse, it is left as it is.
                    if (d.Hour == 0 && d.Minute == 0)
                      try { data.Rows[0][col1.DbName] = DateTime.Parse (data.Rows[0][col1.DbName].ToString ()).Date; }
                      catch {}

                    constVal = ParserSql.ToDateTime (d);
                  }
                  catch
                  {
                    // If the constant does not parse, text containing '#' becomes NULL; any other
                    // text is appended unchanged.
                    if (expression["value2"].ToString().IndexOf ('#') != -1) // empty dates
                      constVal = "NULL"; 
                  }
                  expr.Append (constVal);
                  break;
              }
            }
          }
          else if (opValue == 9) // NOT_NULL
            expr.Append (" IS NOT NULL");
          else if (opValue == 10) // IS_NULL
            expr.Append (" IS NULL");
        }

        // Closing brackets follow the whole clause, including a multivalue 0=0 or 0=1.
        expr.Append (QueryBuilder.RightParenthesis (Parser.ToInt32 (expression["brackets_b"])));

        // opValue is reused here to hold the row's connector.
        opValue = Parser.ToInt32 (expression["andor"]);
        if (opValue == AND)
          expr.Append (" AND ");
        else if (opValue == OR)
          expr.Append (" OR ");
        
        expr_XAnd.Append (expr.ToString ());
      }
    }
    
    // The filter names variables by ScriptVariable.Name, so they must exist as columns of data
    // before RowFilter is set.
    ScriptVariable.CopyToDataTable (script.variables, data, script.user); // copy variables to the table

    if (data.Columns.Contains ("id") && data.Rows[0]["id"] == DBNull.Value) // can not be set to NULL because of where clauses comparing against the record id
      data.Rows[0]["id"] = 0; // this to not show an error if not found, but to show that the user has no right

    DataView dv = data.DefaultView;
    // Invalid filter text throws here; both objects are disposed, and the error carries a
    // dictionary message, the parser message and the filter text inside a div.
    try { dv.RowFilter = expr_XAnd.ToString (); }
    catch (Exception exc) { dv.Dispose (); dv = null; data.Dispose (); data = null; throw new Exception (errorHeader + script.user.Dictionary[477] + "<div class=h>" + exc.Message + "; " + expr_XAnd.ToString () + "</div>"); }
      
    // Any row passing the filter counts as equal. An empty expression list gives an empty filter,
    // which passes every row, so a table with rows yields true.
    bool equal = dv.Count != 0;
    dv.Dispose (); dv = null;
    data.Dispose (); data = null;
    return equal;
  }

  /// <summary>
  /// Renders the rows as HTML for display, one nobr line per row joined with &lt;br&gt;.
  /// </summary>
  public static string Title (ArrayList expressions, User user, DbConnection conn)
  {
    // A null or empty list gets one upper-cased dictionary entry instead of lines.
    if (expressions == null || expressions.Count == 0)
      return Html.InNobr (Parser.ToUpper (user.Dictionary[492], true));
    
    string h = "", val;
    System.Text.StringBuilder expression;
    System.Collections.ArrayList words;
    foreach (DataRow exp in expressions)
    {
      expression = new System.Text.StringBuilder ();
      words = new System.Collections.ArrayList ();

      val = QueryBuilder.LeftParenthesis (Parser.ToInt32 (exp["brackets_a"]));
      expression.Append (val);
      
      int opValue = Parser.ToInt32 (exp["operator"]);
      int var1 = Parser.ToInt32 (exp["var1"]);
      ColumnInfo col1 = new ColumnInfo (Parser.ToInt32 (exp["col1"]), false, conn);

      if (var1 != 0)
        words.Add ("(" + ScriptVariable.Name (var1) + ")");
      else if (col1.ID != 0)
        words.Add (col1.ID <= 1 ? "(" + col1.Name + ")" : user.Translate (col1.Name2.Length == 0 ? col1.Name : col1.Name2));

      switch (opValue)
      {
        case  1: words.Add ("="); break;
        // For Arabic the symbols are written reversed; for example, >= becomes =<, and > and <
        // swap.
        case  2: words.Add (user.Language == "ar" ? "=!" : "!="); break;
        case  3: words.Add (user.Dictionary [173]); break;
        case  4: words.Add (user.Dictionary [289]); break;
        case 13: words.Add (user.Dictionary [105]); break;
        case 14: words.Add (user.Dictionary [288]); break;
        case  5: words.Add (user.Language == "ar" ? "<" : ">"); break;
        case  6: words.Add (user.Language == "ar" ? "=<" : ">="); break;
        case  7: words.Add (user.Language == "ar" ? ">" : "<"); break;
        case  8: words.Add (user.Language == "ar" ? "=>" : "<="); break;
        case  9: words.Add (user.Dictionary[490]); break;
        case 10: words.Add (user.Dictionary[492]); break;
        case 11: words.Add (user.Dictionary[491]); break;
        case 12: words.Add (user.Dictionary[493]); break;
      }

      // A right side is shown for the same operator set that Eval compares.
      if ( (opValue >= 1 && opValue <= 8) || opValue == 13 || opValue == 14)
      {
        int var2 = Parser.ToInt32 (exp["var2"]);
        ColumnInfo col2 = new ColumnInfo (Parser.ToInt32 (exp["col2"]), false, conn);

        if (var2 != 0)
          words.Add ("(" + ScriptVariable.Name (var2) + ")");
        else if (col2.ID != 0)
          words.Add (col2.ID <= 1 ? "(" + col2.Name + ")" : user.Translate (col2.Name2.Length == 0 ? col2.Name : col2.Name2));
        else
          words.Add (user.InDoubleQuotes (exp["value2"], false));
      }

      expression.Append (user.Join (" ", words));

      val = QueryBuilder.RightParenthesis (Parser.ToInt32 (exp["brackets_b"]));
      expression.Append (val);

      // The connector word from the dictionary is joined after the closing brackets on the same
      // line.
      opValue = Parser.ToInt32 (exp["andor"]);
      if (opValue == AND)
        val = user.Dictionary[61];
      else if (opValue == OR)
        val = user.Dictionary[707];
      else
        val = "";

      h = user.Join ("<br>",
            h,
            Html.InNobr (user.Join (" ", expression, val)));
    }

    return h;
  }

  /// <summary>
  /// Replaces all rows of a line: it deletes them, inserts each table row in order, commits and
  /// then clears the cache.
  /// </summary>
  public static void Save (int line, DataTable expressions, DbConnection conn)
  {
    DbCommand cmd = new DbCommand (conn);
    // The delete and the inserts share this transaction, so a failed insert rolls back the delete
    // as well and the old rows remain.
    cmd.Transaction = conn.BeginTransaction();

    try
    {
      cmd.CommandText = "DELETE FROM sexpressionbuilder WHERE line = " + line;
      cmd.ExecuteNonQuery ();
      
      // A null table only deletes the line's rows.
      if (expressions != null)
      {
        for (int i = 0; i < expressions.Rows.Count; i++)
        {
          DataSaver ds = new DataSaver ("sexpressionbuilder", 0, cmd);

          ds.Add ("line", line);
          ds.Add ("brackets_a", expressions.Rows[i]["brackets_a"]);
          ds.Add ("var1", expressions.Rows[i]["var1"]);
          ds.Add ("col1", expressions.Rows[i]["col1"]);
          ds.Add ("operator", expressions.Rows[i]["operator"]);
          ds.Add ("var2", expressions.Rows[i]["var2"]);
          ds.Add ("col2", expressions.Rows[i]["col2"]);
          ds.Add ("value2", expressions.Rows[i]["value2"]);
          ds.Add ("brackets_b", expressions.Rows[i]["brackets_b"]);
          ds.Add ("andor", expressions.Rows[i]["andor"]);
          ds.Execute ();
        }
      }
      
      cmd.Transaction.Commit ();
      // The cache is cleared only after the commit succeeds, with true passed through to
      // Cache.Clear.
      ClearCache (true, conn);
    }
    catch (Exception exc)
    {
      // The rollback runs before cmd.ThrowException reports the error.
      cmd.Transaction.Rollback ();
      cmd.ThrowException (exc, conn);
    }
    
    cmd.Dispose ();
  }
  
  /// <summary>
  /// Only inserts, using the caller's command and any transaction it carries; old rows for the link
  /// are not deleted and the cache is not cleared here.
  /// </summary>
  public static void Save (int link, int column, DataTable expressions, DbCommand cmd)
  {
    if (expressions != null)
    {
      for (int i = 0; i < expressions.Rows.Count; i++)
      {
        DataSaver ds = new DataSaver ("sexpressionbuilder_links", 0, cmd);

        ds.Add ("link", link);
        ds.Add ("columnid", column);
        ds.Add ("brackets_a", expressions.Rows[i]["brackets_a"]);
        ds.Add ("var1", expressions.Rows[i]["var1"]);
        ds.Add ("col1", expressions.Rows[i]["col1"]);
        ds.Add ("operator", expressions.Rows[i]["operator"]);
        ds.Add ("var2", expressions.Rows[i]["var2"]);
        ds.Add ("col2", expressions.Rows[i]["col2"]);
        ds.Add ("value2", expressions.Rows[i]["value2"]);
        ds.Add ("brackets_b", expressions.Rows[i]["brackets_b"]);
        ds.Add ("andor", expressions.Rows[i]["andor"]);
        ds.Execute ();
      }
    }
  }

  /// <summary>
  /// Grid item i is filled from data.Rows[i], so the grid's items must come from this same table.
  /// </summary>
  public static void LoadGrid (DataGrid dg, DataTable data, Label lbl, Literal ddlBrackets_A, Literal ddlColumn_Left, Literal ddlOperator, 
    Literal ddlColumn_Right, Literal ddlBrackets_B, Literal ddlAndOr, Literal ddjs, User user)
  {
    if (data != null)
    {
      dg.DataSource = data;
      dg.DataBind ();
    }

    // The label is shown when there are no rows, including when data is null.
    lbl.Visible = (data == null || data.Rows.Count == 0);

    // Returns before drag and drop is set up when the grid has no items.
    if (dg.Items.Count == 0)
      return;

    DragDrop.Setup (dg, null, ddjs);

    for (int i = 0; i < dg.Items.Count; i++)
    {
      Literal lit = (Literal) dg.Items[i].FindControl ("l");

      HtmlSelect ddlBra = (HtmlSelect) dg.Items[i].FindControl ("braA");
      Controls.ddl_Init (ddlBra);
      // lit collects script text from each control setup and is wrapped by Client.JavaScript at
      // the end of the item.
      Controls.ddl_SelectValue (ddlBra, data.Rows[i]["brackets_a"], ddlBrackets_A, lit);

      VariableXColumn vxc = (VariableXColumn) dg.Items[i].FindControl ("vxc");
      vxc.FillControl (Parser.ToInt32 (data.Rows[i]["var1"]), Parser.ToInt32 (data.Rows[i]["col1"]), 0, ddlColumn_Left, lit);
      
      HtmlSelect ddlOpe = (HtmlSelect) dg.Items[i].FindControl ("ope");
      Controls.ddl_Init (ddlOpe);
      // The selected operator decides below whether the right-side control is shown.
      int opValue = Parser.ToInt32 (Controls.ddl_SelectValue (ddlOpe, data.Rows[i]["operator"], ddlOperator, lit));

      VariableXColumnXValue vcv = (VariableXColumnXValue) dg.Items[i].FindControl ("vcv");
      vcv.FillControl (Parser.ToInt32 (data.Rows[i]["var2"]), Parser.ToInt32 (data.Rows[i]["col2"]), 0, data.Rows[i]["value2"].ToString (), null, ddlColumn_Right, lit);
      // Server-side display uses operator values 1 to 8, 13 and 14, while the client handler tests
      // list positions 1 to 10 rather than values.
      vcv.ServerDisplay = (opValue >= 1 && opValue <= 8) || opValue == 13 || opValue == 14;
      // += keeps any onchange script already on the select.
      ddlOpe.Attributes ["onchange"] += vcv.ClientDisplay + " = jsDisplay(this.selectedIndex > 0 && this.selectedIndex < 11);";

      ddlBra = (HtmlSelect) dg.Items[i].FindControl ("braB");
      Controls.ddl_Init (ddlBra);
      Controls.ddl_SelectValue (ddlBra, data.Rows[i]["brackets_b"], ddlBrackets_B, lit);

      ddlBra = (HtmlSelect) dg.Items[i].FindControl ("ao");
      Controls.ddl_Init (ddlBra);
      Controls.ddl_SelectValue (ddlBra, data.Rows[i]["andor"], ddlAndOr, lit);

      ImageButton del = (ImageButton) dg.Items[i].FindControl ("d");
      del.ToolTip = user.Dictionary[254];
      Client.ActivateDelete (del, user.Dictionary[165], user);
      lit.Text = Client.JavaScript (lit.Text);
    }
  }

  /// <summary>
  /// Reads the edited grid back into a table with sexpressionbuilder's columns, one row per grid
  /// item in display order, ready for Save.
  /// </summary>
  public static DataTable SaveGrid (DataGrid dg)
  {
    // Queried only to get the table's columns; any rows returned are cleared right after.
    DataTable data = DravaTor.Data.Get ("SELECT * FROM sexpressionbuilder WHERE line = 0", Conn.ConnectionString);
    data.Rows.Clear ();

    for (int i = 0; i < dg.Items.Count; i++)
    {
      DataRow row = data.NewRow ();
      row["brackets_a"] = Parser.ToInt32 (Controls.ddl_SelectedValue ((HtmlSelect) dg.Items[i].FindControl ("braA")));

      VariableXColumn vxc = (VariableXColumn) dg.Items[i].FindControl ("vxc");
      row["var1"] = vxc.Variable;
      row["col1"] = vxc.Column;

      int opValue = Parser.ToInt32 (Controls.ddl_SelectedValue ((HtmlSelect) dg.Items[i].FindControl ("ope")));
      row["operator"] = opValue;

      VariableXColumnXValue vcv = (VariableXColumnXValue) dg.Items[i].FindControl ("vcv");
      row["var2"] = vcv.Variable;
      row["col2"] = vcv.Column;
      row["value2"] = vcv.Value;
      // Also updates the right-side control's visibility for the posted operator.
      vcv.ServerDisplay = (opValue >= 1 && opValue <= 8) || opValue == 13 || opValue == 14;

      row["brackets_b"] = Parser.ToInt32 (Controls.ddl_SelectedValue ((HtmlSelect) dg.Items[i].FindControl ("braB")));
      row["andor"] = Parser.ToInt32 (Controls.ddl_SelectedValue ((HtmlSelect) dg.Items[i].FindControl ("ao")));

      data.Rows.Add (row);
    }
    
    return data;
  }

  /// <summary>
  /// Item values are the prefix followed by the column id; for example, 'C' and id 25 give "C25".
  /// Form 0 adds nothing, not even the blank item.
  /// </summary>
  public static void FillColumn (DropDownList ddl, int form, char prefix, bool allowBlank, User user, DbConnection conn)
  {
    if (form == 0) // solo importa en defectos
      return;

    if (allowBlank)
      ddl.Items.Add (new ListItem ("", "0"));

    // The fixed items come before the form's columns, with ids 1, -4, -1 and -2.
    ddl.Items.Add (new ListItem ("(ID)", prefix.ToString ()+"1"));
    ddl.Items.Add (new ListItem ("(ID2)", prefix.ToString ()+"-4"));
    ddl.Items.Add (new ListItem ("(PID)", prefix.ToString ()+"-1"));
    ddl.Items.Add (new ListItem ("(PForm)", prefix.ToString ()+"-2"));

    DataTable columns = ColumnInfo.Get (form, true, true, false, user, conn);
    foreach (DataRow r in columns.Rows)
      ddl.Items.Add (new ListItem (r["name"].ToString (), prefix.ToString ()+r["id"]));
    columns.Dispose (); columns = null;
  }

  /// <summary>
  /// Same list as the DropDownList overload, built into an HtmlSelect.
  /// </summary>
  public static void FillColumn (HtmlSelect ddl, int form, char prefix, bool allowBlank, User user, DbConnection conn)
  {
    if (form == 0) // solo importa en defectos
      return;

    if (allowBlank)
      ddl.Items.Add (new ListItem ("", "0"));

    ddl.Items.Add (new ListItem ("(ID)", prefix.ToString ()+"1"));
    ddl.Items.Add (new ListItem ("(ID2)", prefix.ToString ()+"-4"));
    ddl.Items.Add (new ListItem ("(PID)", prefix.ToString ()+"-1"));
    ddl.Items.Add (new ListItem ("(PForm)", prefix.ToString ()+"-2"));

    DataTable columns = ColumnInfo.Get (form, true, true, false, user, conn);
    foreach (DataRow r in columns.Rows)
      ddl.Items.Add (new ListItem (r["name"].ToString (), prefix.ToString ()+r["id"]));
    columns.Dispose (); columns = null;
  }

  /// <summary>
  /// Like the form overload, but the columns come from the query builder and the check is on
  /// qb.FormInfo.ID.
  /// </summary>
  public static void FillColumn (DropDownList ddl, QueryBuilder qb, char prefix, bool allowBlank, User user, DbConnection conn)
  {
    if (qb.FormInfo.ID == 0)
      return;

    if (allowBlank)
      ddl.Items.Add (new ListItem ("", "0"));

    ddl.Items.Add (new ListItem ("(ID)", prefix.ToString ()+"1"));
    ddl.Items.Add (new ListItem ("(ID2)", prefix.ToString ()+"-4"));
    ddl.Items.Add (new ListItem ("(PID)", prefix.ToString ()+"-1"));
    ddl.Items.Add (new ListItem ("(PForm)", prefix.ToString ()+"-2"));

    DataTable columns = ColumnInfo.Get (qb, true, false, user, conn);
    foreach (DataRow r in columns.Rows)
      ddl.Items.Add (new ListItem (r["name"].ToString (), prefix.ToString ()+r["id"]));
    columns.Dispose (); columns = null;
  }

  /// <summary>
  /// Adds an optional blank item, then script variables 1 to variableCount from
  /// ScriptVariable.ListItem, then the form's columns prefixed 'C'.
  /// </summary>
  public static void FillVariableXColumn (DropDownList ddl, int form, bool allowBlank, int variableCount, User user, DbConnection conn)
  {
    if (allowBlank)
      ddl.Items.Add (new ListItem ("", "0"));

    for (int i = 1; i <= variableCount; i++)
      ddl.Items.Add (ScriptVariable.ListItem (i));

    FillColumn (ddl, form, 'C', allowBlank, user, conn);
  }

  public static void FillVariableXColumn (HtmlSelect ddl, int form, bool allowBlank, int variableCount, User user, DbConnection conn)
  {
    if (allowBlank)
      ddl.Items.Add (new ListItem ("", "0"));

    for (int i = 1; i <= variableCount; i++)
      ddl.Items.Add (ScriptVariable.ListItem (i));

    FillColumn (ddl, form, 'C', allowBlank, user, conn);
  }

  /// <summary>
  /// Builds the list in a temporary DropDownList and hands it with the literal to
  /// Controls.FillTemplate.
  /// </summary>
  public static void FillVariableXColumn (Literal template, int form, bool allowBlank, int variableCount, User user, DbConnection conn)
  {
    DropDownList ddl = new DropDownList ();
    FillVariableXColumn (ddl, form, allowBlank, variableCount, user, conn);
    Controls.FillTemplate (template, ddl);
  }
}

}
