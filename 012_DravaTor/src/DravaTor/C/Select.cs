/*
 * Loads the selection rows of one script line together with its query, and renders them as HTML
 * summaries. The constructor reads the line's query id and variable count from a cached line row,
 * builds a QueryBuilder for that query and caches the line's selection rows. Count and the per-row
 * accessors read those rows. Title and Title2 each construct a Select, walk its rows into "left =
 * right" texts, and dispose both the Select and their own QueryBuilder. Dispose releases only the
 * QueryBuilder, so the row accessors still work after it.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace DravaTor.C
{
    internal class Select
    {
        /// <summary>
        /// Read from the "vc" cell; it stays 0 when no line row is found.
        /// </summary>
        public int VariableCount;

        public QueryBuilder QueryBuilder;

        /// <summary>
        /// DataRows of the line; may be null, which Count treats as empty.
        /// </summary>
        private ArrayList rows;

        public Select(int line, Script script, DataSaverSynchro ds, User user, DbConnection conn)
        {
            // A connection is opened here only when none is passed, and it is closed and disposed
            // at the end. A passed connection is left as it is.
            bool localConn = (conn == null);
            if (localConn)
            {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }

            int queryID = 0;
            DataRow dr = Cache.DataRow("sngscript", 0, "", "sortid, id", line, conn);
            // Without a cached row the query id stays 0 and is passed to QueryBuilder as 0.
            if (dr != null)
            {
                queryID = Parser.ToInt32(dr["query"]);
                this.VariableCount = Parser.ToInt32(dr["vc"]);
            }

            this.QueryBuilder = new QueryBuilder(queryID, script, ds, user, conn);

            this.rows = Cache.ArrayList("sselect", 0, "", "var, id", "line", line, conn);

            if (localConn)
            {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Query 0 yields only an upper-cased dictionary entry. Otherwise the query title is
        /// followed, when the builder has a non-zero ID, by a div with one nobr line per row. Each
        /// line holds a variable label such as "(B)" or else the column label, then "=", then the
        /// col1 label. When an operator is set, its sign follows, then the col2 label, else the
        /// col3 label, else the quoted literal value.
        /// </summary>
        public static string Title(int line, int query, User user, DbConnection conn)
        {
            if (query == 0)
            {
                return Html.InNobr(Parser.ToUpper(user.Dictionary[492], true));
            }

            QueryBuilder qb = new QueryBuilder(query, user, conn);
            StringBuilder sb = new StringBuilder(qb.Title());
            if (qb.ID != 0)
            {
                Select select = new Select(line, null, null, user, conn);
                if (select.Count != 0)
                {
                    sb.Append("<div style=\"margin-top:4px\">");
                    bool br = false;
                    // br is set only after a line is written, so "<br>" goes between lines and
                    // never before the first line or for a skipped row.
                    for (int i = 0; i < select.Count; i++)
                    {
                        ArrayList orow = new ArrayList();

                        ColumnInfo ciCol = new ColumnInfo(select.Col(i), false, conn);
                        ColumnInfo ciCol1 = new ColumnInfo(select.Col1(i), false, conn);
                        ColumnInfo ciCol2 = new ColumnInfo(select.Col2(i), false, conn);
                        ColumnInfo ciCol3 = new ColumnInfo(select.Col3(i), false, conn);

                        if (select.Var(i) != 0)
                        {
                            orow.Add("(" + ScriptVariable.Name(select.Var(i)) + ")");
                        }
                        else
                        {
                            // A row with neither a variable nor a column has no left side and is
                            // left out.
                            if (ciCol.ID == 0)
                            {
                                continue;
                            }
                            // Columns with ID 0 or 1 show their raw Name in parentheses. Others
                            // show Name2 translated, or Name when Name2 is empty.
                            orow.Add((ciCol.ID <= 1) ? "(" + ciCol.Name + ")" : user.Translate((ciCol.Name2.Length == 0) ? ciCol.Name : ciCol.Name2));
                        }
                        orow.Add("=");
                        orow.Add((ciCol1.ID <= 1) ? "(" + ciCol1.Name + ")" : user.Translate((ciCol1.Name2.Length == 0) ? ciCol1.Name : ciCol1.Name2));
                        if (select.Operator(i) != 0)
                        {
                            // Operators 1 to 4 map to + - * /; any other non-zero code adds no
                            // sign but still adds the right-hand operand.
                            switch (select.Operator(i))
                            {
                                case 1:
                                    orow.Add("+");
                                    break;
                                case 2:
                                    orow.Add("-");
                                    break;
                                case 3:
                                    orow.Add("*");
                                    break;
                                case 4:
                                    orow.Add("/");
                                    break;
                            }
                            if (ciCol2.ID != 0)
                            {
                                orow.Add((ciCol2.ID <= 1) ? "(" + ciCol2.Name + ")" : user.Translate((ciCol2.Name2.Length == 0) ? ciCol2.Name : ciCol2.Name2));
                            }
                            else if (ciCol3.ID != 0)
                            {
                                orow.Add((ciCol3.ID <= 1) ? "(" + ciCol3.Name + ")" : user.Translate((ciCol3.Name2.Length == 0) ? ciCol3.Name : ciCol3.Name2));
                            }
                            else
                            {
                                orow.Add(user.InDoubleQuotes(select.Value(i), false));
                            }
                        }

                        if (br)
                        {
                            sb.Append("<br>");
                        }
                        br = true;

                        sb.Append("<nobr>");
                        sb.Append(user.Join(" ", orow));
                        sb.Append("</nobr>");
                    }
                    sb.Append("</div>");
                }
                // Created in this method, so disposed here; the shared conn stays open for the
                // caller.
                select.Dispose(); select = null;
            }

            qb.Dispose(); qb = null;

            return sb.ToString();
        }

        /// <summary>
        /// Same layout as Title but with the sides swapped and no operator. The col1 label comes
        /// first, then "=", then the variable label, else the col label, else the quoted value. No
        /// row is skipped, so every row yields a line.
        /// </summary>
        public static string Title2(int line, int query, User user, DbConnection conn)
        {
            if (query == 0)
            {
                return Html.InNobr(Parser.ToUpper(user.Dictionary[492], true));
            }

            QueryBuilder qb = new QueryBuilder(query, user, conn);
            StringBuilder sb = new StringBuilder(qb.Title());
            if (qb.ID != 0)
            {
                Select select = new Select(line, null, null, user, conn);
                if (select.Count != 0)
                {
                    sb.Append("<div style=\"margin-top:4px\">");
                    bool br = false;
                    for (int i = 0; i < select.Count; i++)
                    {
                        ArrayList orow = new ArrayList();

                        ColumnInfo ciCol = new ColumnInfo(select.Col(i), false, conn);
                        ColumnInfo ciCol1 = new ColumnInfo(select.Col1(i), false, conn);

                        orow.Add((ciCol1.ID <= 1) ? "(" + ciCol1.Name + ")" : user.Translate((ciCol1.Name2.Length == 0) ? ciCol1.Name : ciCol1.Name2));
                        orow.Add("=");
                        if (select.Var(i) != 0)
                        {
                            orow.Add("(" + ScriptVariable.Name(select.Var(i)) + ")");
                        }
                        else if (ciCol.ID != 0)
                        {
                            orow.Add((ciCol.ID <= 1) ? "(" + ciCol.Name + ")" : user.Translate((ciCol.Name2.Length == 0) ? ciCol.Name : ciCol.Name2));
                        }
                        else
                        {
                            orow.Add(user.InDoubleQuotes(select.Value(i), false));
                        }

                        if (br)
                        {
                            sb.Append("<br>");
                        }
                        br = true;

                        sb.Append("<nobr>");
                        sb.Append(user.Join(" ", orow));
                        sb.Append("</nobr>");
                    }
                    sb.Append("</div>");
                }
                select.Dispose(); select = null;
            }

            qb.Dispose(); qb = null;

            return sb.ToString();
        }

        public void Dispose()
        {
            this.QueryBuilder.Dispose();
            this.QueryBuilder = null;
        }

        public int Count
        {
            get
            {
                if (this.rows != null)
                {
                    return this.rows.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
        public int Var(int i)
        {
            return Parser.ToInt32(((DataRow)this.rows[i])["var"]);
        }
        public int Col(int i)
        {
            return Parser.ToInt32(((DataRow)this.rows[i])["col"]);
        }
        public int Col1(int i)
        {
            return Parser.ToInt32(((DataRow)this.rows[i])["col1"]);
        }
        public int Col2(int i)
        {
            return Parser.ToInt32(((DataRow)this.rows[i])["col2"]);
        }
        public int Col3(int i)
        {
            return Parser.ToInt32(((DataRow)this.rows[i])["col3"]);
        }
        public int Operator(int i)
        {
            return Parser.ToInt32(((DataRow)this.rows[i])["operator"]);
        }
        public string Value(int i)
        {
            // Uses the cell's ToString, so a DBNull cell gives an empty string.
            return ((DataRow)this.rows[i])["value"].ToString();
        }
    }
}
