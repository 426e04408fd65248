/*
 * Builds search conditions and localized result headings for record lists. Words and FulltextWords
 * split a search text or a full-text condition into terms. GetCondition turns a search text into a
 * SQL fragment to append to an existing WHERE clause. It first matches attached files through an
 * index catalog, if one is set, then adds per-column LIKE, number or date tests. Title appends a
 * found-count phrase in the current user's language.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace DravaTor.C
{
  public class Search
  {
    /// <summary>
    /// Character code 8 is used in GetCondition to stand in for a space inside a quoted phrase, so
    /// splitting at spaces keeps the phrase whole.
    /// </summary>
    static char ch8 = Convert.ToChar(8);

    /// <summary>
    /// The words of a search text, split at spaces; words in double quotes stay together.
    /// </summary>
    public static string[] Words(string search)
    {
      System.Collections.ArrayList words = new System.Collections.ArrayList();
      System.Text.StringBuilder word = new System.Text.StringBuilder();
      bool quoted = false;
      // The appended space flushes the last word. Quote marks are dropped, and an unclosed quote
      // keeps the rest as one word: `a "b c` gives "a" and "b c".
      foreach (char c in search + " ")
      {
        if (c == '"') quoted = !quoted;
        else if (c == ' ' && !quoted)
        {
          if (word.Length != 0) words.Add(word.ToString());
          word.Length = 0;
        }
        else word.Append(c);
      }
      return (string[])words.ToArray(typeof(string));
    }

    /// <summary>
    /// The words of a full-text condition (those in double quotes, without wildcards), to mark
    /// them in the results; null when it has none.
    /// </summary>
    public static string[] FulltextWords(string condition)
    {
      System.Collections.ArrayList words = new System.Collections.ArrayList();
      foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(condition, "\"([^\"]+)\""))
      {
        // Wildcard stars are stripped, and blank or repeated phrases are skipped, so `"net*" or
        // "net"` yields only "net".
        string word = m.Groups[1].Value.Replace("*", "").Trim();
        if (word.Length != 0 && !words.Contains(word)) words.Add(word);
      }
      return words.Count == 0 ? null : (string[])words.ToArray(typeof(string));
    }

    public static string GetCondition(string search, DataTable columns, string FormInfo_DbName, SqlConnection conn)
    {
      string s, sOr, sqlWhere = "";
      // Single quotes become double quotes, so either mark groups a phrase in the splitting below.
      search = search.Replace("'", "\"");
      // The localized words for "and"/"or" are used both for the full-text query and as connector
      // words between terms.
      switch (User.Current.Language)
      {
        case "cz" :
          s = "a";
          sOr = "nebo";
          break;
        case "de" :
          s = "und";
          sOr = "oder";
          break;
        case "fr" :
          s = "et";
          sOr = "ou";
          break;
        default:
          s = "and";
          sOr = "or";
          break;
      }
      // The file-content search runs only when a catalog is set and at least one column has the
      // File type.
      if(Sys.Catalog != "")
      {
        bool exit = false;
        for(int i=0; i<columns.Rows.Count; i++)
        {
          if(columns.Rows[i]["type"].ToString() == "File")
          {
            exit = true; 
            break;
          }
        }
        if(exit)
        {
          string id = "";
          try
          {
            DataSet dsFT = new DataSet();
            System.Data.OleDb.OleDbConnection connFT = new System.Data.OleDb.OleDbConnection("Provider=MSIDXS;Data Source=" + Sys.Catalog);
            // Localized connectors surrounded by spaces are rewritten to AND/OR for the CONTAINS
            // expression.
            System.Data.OleDb.OleDbDataAdapter adapFT = new System.Data.OleDb.OleDbDataAdapter("SELECT filename, size, vPath, path, write, characterization FROM SCOPE() AS fulltext WHERE CONTAINS('" + search.Replace(" " + s + " ", " AND ").Replace(" " + sOr + " ", " OR ") + "') > 0", connFT);
            adapFT.Fill(dsFT, "fulltext");
            for(int i = 0; i < dsFT.Tables[0].Rows.Count; i++)
            {
              // The part of the file name before its first dot is read as a file id. Names
              // yielding 0 are skipped.
              int Id_File = Parser.ToInt32(dsFT.Tables[0].Rows[i]["filename"].ToString().Split('.')[0]);
              if(Id_File != 0)
              {
                if(id != "") id += ",";
                id += Id_File.ToString();
              }
            }
          }
          catch(Exception ex)
          {
            // If the full-text query fails, the message is logged, any log error is ignored, and
            // the search continues with column conditions only.
            try{ Files.WriteLine(global::System.Config.RootPath + @"Logs\Fulltext.log", DateTime.Now + ": " + ex.Message); }
            catch{}
          }
          if(id != "")
          {
            string id_Kontakty = "";
            for(int i=0; i<columns.Rows.Count; i++)
            {
              if(columns.Rows[i]["type"].ToString() == "File")
              {
                // For each File column, the ids of records whose column holds one of the matched
                // file ids are collected.
                string id_tmp = Parser.ToString_Int32(Sys.DT("SELECT [id] FROM [" + FormInfo_DbName + "] WHERE " + columns.Rows[i]["dbname2"] + " IN (" + id + ")", conn).DefaultView, "id");
                if(id_tmp != "")
                {
                  if(id_Kontakty != "") id_Kontakty += ",";
                  id_Kontakty += id_tmp;
                }
              }
            }
            if(id_Kontakty != "") sqlWhere += "[" + FormInfo_DbName + "].[id] IN (" + id_Kontakty + ")";
          }
        }
      }
      string search2 = "";
      bool ch = false;
      // Spaces inside quotes become the placeholder, and quote marks are removed. The search `x "a
      // b"` splits into "x" and "a b".
      for(int i=0; i<search.Length; i++)
      {
        if(search[i] == ' ')
        {
          if(ch) search2 += ch8;
          else search2 += ' ';
        }
        else if(search[i] == '"') ch = !ch;
        else search2 += search[i];
      }
      string[] searchArray = search2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      for(int i=0; i<searchArray.Length; i++)
      {
        searchArray[i] = searchArray[i].Replace(ch8, ' ');
      }
      for(int i=0; i<columns.Rows.Count; i++)
      {
        string dbname = columns.Rows[i]["dbname2"].ToString();
        string typ = Type.GetType(columns.Rows[i]["type"].ToString(), columns.Rows[i]["validation"].ToString());
        string sqlWhere2 = "";
        // Terms default to OR. A connector word switches the join for the following terms and is
        // not itself searched. For "red and blue" on a String column Name, the result is Name LIKE
        // N'%red%' AND Name LIKE N'%blue%'.
        string spojeni = "OR";
        for(int j=0; j<searchArray.Length; j++)
        {
          if(searchArray[j].ToLower() == s) spojeni = "AND";
          else if(searchArray[j].ToLower() == sOr) spojeni = "OR";
          else
          {
            switch(typ)
            {
              case "String":
                if(sqlWhere2 != "") sqlWhere2 += " " + spojeni + " ";
                sqlWhere2 += dbname + " LIKE N'%" + searchArray[j] + "%'";
                break;
              case "Integer":
              case "Double":
                try
                {
                  // This parse only tests whether the term is a number. A term that fails to parse
                  // throws, the exception is caught, and that term adds nothing for this column.
                  double testNumber = double.Parse(searchArray[j].Replace(".", ","));
                  if(sqlWhere2 != "") sqlWhere2 += " " + spojeni + " ";
                  sqlWhere2 += dbname + " = " + ParserSql.ToDouble(searchArray[j]);
                }
                catch{}
                break;
              case "Date":
                string vysl = ParserSql.ToDateTime_QueryBuilder(searchArray[j]);
                if(vysl != "")
                {
                  if(sqlWhere2 != "") sqlWhere2 += " " + spojeni + " ";
                  // A date value without ":" is compared through ParserSql.ToDateDbName(dbname). A
                  // value containing ":" is compared against the column itself.
                  sqlWhere2 += vysl.IndexOf(":") == -1 ? ParserSql.ToDateDbName(dbname) + " = " + vysl : dbname + " = " + vysl;
                }
                break;
            }
          }
        }
        if(sqlWhere2 != "")
        {
          // Conditions from different columns, and the file-match condition, are joined with OR.
          if(sqlWhere != "") sqlWhere += " OR ";
          sqlWhere += "(" + sqlWhere2 + ")";
        }
      }
      // A non-blank search that produced no condition returns AND 0=1, so no rows match. A blank
      // search leaves the query unfiltered.
      if(sqlWhere != "") return " AND (" + sqlWhere + ")";
      else if(search.Trim() != "") return " AND 0=1";
      else return "";
    }

    public static string Title(string title, int n)
    {
      string title2 = title + "<span style=\"font-weight: normal;\">";
      switch(User.Current.Language)
      {
        case "cz" :
          // Czech uses three forms: 1, 2–4, and 5 or more. In every language, n of 0 or less adds
          // no count text.
          if(n == 1) title2 += " (nalezen 1 záznam)";
          else if(n >= 2 && n <= 4) title2 += " (nalezeny " + n + " záznamy)";
          else if(n >= 5) title2 += " (nalezeno " + n + " záznamů)";
          break;
        case "de" :
          if(n == 1) title2 += " (1 Eintrag gefunden)";
          else if(n >= 2) title2 += " (" + n + " Einträge gefunden)";
          break;
        case "fr" :
          if(n == 1) title2 += " (1 entrée trouvée)";
          else if(n >= 2) title2 += " (" + n + " entrées trouvées)";
          break;
        default:
          if(n == 1) title2 += " (1 entry found)";
          else if(n >= 2) title2 += " (" + n + " entries found)";
          break;
      }
      title2 += "</span>";
      return title2;
    }
  }
}
