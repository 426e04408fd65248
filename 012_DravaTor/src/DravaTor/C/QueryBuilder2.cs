/*
 * Loads a saved query definition (its result columns, per-column conditions, headers and colors)
 * and turns it into grouped SQL queries over a form's table, along with the Web Forms grid code
 * that edits those definitions. The database constructor reads the column rows, attaches each
 * column's own filter as a serialized string, and picks out one key column and one date column for
 * a time axis. KeyData lists the distinct key values and KeyData2 the time periods. The instance
 * AggregateData then runs one grouped query per result column and merges its values onto a copy of
 * the KeyData2 rows, so KeyData2 must run first. The static AggregateData overloads compute the
 * same aggregates in memory over a DataView, and each LoadGrid_/SaveGrid_ pair copies a table into
 * grid rows and reads the edited rows back into a table of the same shape.
 */
namespace DravaTor.C
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Adds report columns, a key column and a date-based time axis to the base condition handling.
    /// Every query method appends the shared Condition string directly after its own first test,
    /// with no connector in between, so that string has to be empty or start with its own AND/OR.
    /// </summary>
    public class QueryBuilder2 : QueryBuilder
    {
        /// <summary>
        /// Codes stored in each column row's "type" field: 1 is the key, 2–6 are aggregates, and
        /// 7–10 pick the time axis. The same numbers are written as literals in TypeName,
        /// TypeFunction, the aggregation methods and the grid code, so changing a constant here
        /// does not change them.
        /// </summary>
        public const int tAverage = 4;
        /// <summary>
        /// One row per result column, joined with its source column's details. The added
        /// "conditions" field holds that column's own filter as a serialized string.
        /// </summary>
        private DataTable columns = new DataTable();
        public const int tCount = 2;
        public const int tDay = 7;
        private DataTable headers = new DataTable();
        public const int tKey = 1;
        /// <summary>
        /// The key column used for grouping. ID 0 means there is no key, and KeyData and KeyFilter
        /// check for that.
        /// </summary>
        private ColumnInfo kc1 = new ColumnInfo(0, false, null);
        private ColumnInfo kc2 = new ColumnInfo(0, false, null);
        /// <summary>
        /// The time-axis code (7–10) of the date column in kc2. It stays 0 when no time column is
        /// defined, and then the switches in KeyData2 and AggregateData run no query.
        /// </summary>
        private int kc2type;
        private string kc1name;
        private int kc1alignment;
        private DataTable colors = new DataTable();
        public const int tMAX = 5;
        public const int tMIN = 6;
        public const int tMonth = 9;
        public const int tSum = 3;
        public const int tWeek = 8;
        public const int tYear = 10;

        /// <summary>
        /// With nID 0 nothing is loaded and every field keeps its empty default. With a null conn,
        /// a connection is opened here and closed at the end, because the calls between them all
        /// share it.
        /// </summary>
        public QueryBuilder2(int nID, SqlConnection conn)
        {
            if (nID != 0)
            {
                bool flag = conn == null;
                if (flag)
                {
                    conn = new SqlConnection(Conn.ConnectionString);
                    conn.Open();
                }
                Set(nID, conn);
                // The joined scolumns fields are aliased with a trailing underscore because
                // squerybuilder_columns has its own "type" (the aggregate code) and "column"
                // fields. The loop below reads both sets.
                columns = Sys.DT("SELECT [squerybuilder_columns].*, [scolumns].[dbname] AS [dbname_], [scolumns].[type] AS [type_], [scolumns].[validation] AS [validation_], [scolumns].[dayprefix] AS [dayprefix_] FROM [squerybuilder_columns] INNER JOIN [scolumns] ON [squerybuilder_columns].[column] = [scolumns].[id] WHERE [squerybuilder_columns].[query] = " + nID, conn);
                columns.Columns.Add("conditions");
                // Only conditions tied to a specific result column are loaded here. Each column
                // takes its subset through the view filter inside the loop.
                DataTable conditions = Sys.DT("SELECT * FROM [squerybuilder_conditions] WHERE [query] = " + nID + " AND [conditioncolumn] > 0", conn);
                conditions.TableName = "x";
                DataView view = new DataView(conditions);
                int index = 0;
                while (index < columns.Rows.Count)
                {
                    view.RowFilter = "[conditioncolumn] = " + columns.Rows[index]["id"];
                    // The column's conditions are stored as a serialized string. The instance
                    // AggregateData rebuilds a table from it and turns that table into a condition
                    // through a QueryBuilder.
                    columns.Rows[index]["conditions"] = new SerializableDataTable(view).Hash;
                    string str2 = columns.Rows[index]["type_"].ToString();
                    string str4 = columns.Rows[index]["validation_"].ToString();
                    // str is the data type name checked below ("Date", "Integer", "Double"),
                    // worked out from the control type and validation of the source column.
                    string str = Type.GetType(str2, str4);
                    int num2 = Parser.ToInt32(columns.Rows[index]["type"]);
                    // When several rows are marked as key, the last one wins, because kc1 is
                    // overwritten on each match. The same holds for the time column below.
                    if (num2 == 1)
                    {
                        kc1 = new ColumnInfo(Parser.ToInt32(columns.Rows[index]["column"]), false, conn);
                        kc1name = columns.Rows[index]["name"].ToString();
                        kc1alignment = Parser.ToInt32(columns.Rows[index]["alignment"]);
                    }
                    else if (num2 == 7 || num2 == 8 || num2 == 9 || num2 == 10)
                    {
                        if (str == "Date")
                        {
                            kc2 = new ColumnInfo(Parser.ToInt32(columns.Rows[index]["column"]), false, conn);
                            kc2type = num2;
                        }
                        else
                        {
                            // Column id 1 is the placeholder for "no column" in this class.
                            // SaveGrid_Columns stores it when nothing is selected, and the check
                            // after the loop turns a key on id 1 back into ID 0.
                            columns.Rows[index]["column"] = 1;
                        }
                    }
                    else if (str != "Integer" && str != "Double")
                    {
                        if (str2 != "TextBox" || str4 != "Time")
                        {
                            columns.Rows[index]["column"] = 1;
                        }
                    }
                    index++;
                }
                if (kc1.ID == 1)
                {
                    kc1 = new ColumnInfo(0, false, conn);
                }
                headers = Sys.DT("SELECT * FROM [squerybuilder_headers] WHERE [query] = " + nID, conn);
                colors = Sys.DT("SELECT * FROM [squerybuilder_colors] WHERE [query] = " + nID, conn);
                // The shared condition is built once here and then reused by every query method of
                // this instance.
                Condition = GetCondition(false, conn);
                if (flag)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a definition without the database. The conditions table is copied, so later edits
        /// by the caller do not reach this object. The column table stays empty, and both key
        /// columns keep ID 0.
        /// </summary>
        public QueryBuilder2(FormInfo fi, DataTable conditions)
        {
            FormInfo = fi;
            Conditions = conditions.Copy();
            Condition = GetCondition(false, null);
        }

        /// <summary>
        /// Same as above, but also copies a columns table, for example one returned by
        /// SaveGrid_Columns. The key fields are not worked out from it here.
        /// </summary>
        public QueryBuilder2(FormInfo fi, DataTable conditions, DataTable columns)
        {
            FormInfo = fi;
            Conditions = conditions.Copy();
            this.columns = columns.Copy();
            Condition = GetCondition(false, null);
        }

        public System.Data.DataTable Columns
        {
            get
            {
                return columns;
            }
        }

        public ColumnInfo KeyColumnInfo1
        {
            get
            {
                return kc1;
            }
        }

        public string KeyColumnName1
        {
            get
            {
                return kc1name;
            }
        }

        public int KeyColumnAlignment1
        {
            get
            {
                return kc1alignment;
            }
        }

        public ColumnInfo KeyColumnInfo2
        {
            get
            {
                return kc2;
            }
        }

        public System.Data.DataTable Headers
        {
            get
            {
                return headers;
            }
        }

        public System.Data.DataTable Colors
        {
            get
            {
                return colors;
            }
        }

        /// <summary>
        /// True only when statistics are switched on and at least one column remains after the key
        /// and time rows are removed.
        /// </summary>
        public bool Stat()
        {
            return (Statistics && (KeyColumns().Rows.Count != 0));
        }

        /// <summary>
        /// Returns the display name for a type code, or an empty string for a code outside 1–10.
        /// </summary>
        public static string TypeName(int type)
        {
            switch (type)
            {
                case 1:
                    return Dictionary.Get("Klíč", "Key", "Schlüssel", "Clé");

                case 2:
                    return Dictionary.Get("Počet", "Count", "Anzahl", "Nombre");

                case 3:
                    return Dictionary.Get("Suma", "Sum", "Summe", "Somme");

                case 4:
                    return Dictionary.Get("Průměr", "Average", "Mittelwert", "Moyenne");

                case 5:
                    return "MAX";

                case 6:
                    return "MIN";

                case 7:
                    return Dictionary.Day;

                case 8:
                    return Dictionary.Week;

                case 9:
                    return Dictionary.Month;

                case 10:
                    return Dictionary.Year;
            }
            return "";
        }

        /// <summary>
        /// Builds the SQL aggregate for a result column. For example, type 3 on dbname_ Price gives
        /// SUM([Price]). Time text boxes are stored as text, so their value goes through
        /// dbo.Varchar2Int and is divided by 60.0, which also gives a decimal result. The key, time
        /// and unknown codes fall back to COUNT(*).
        /// </summary>
        private static string TypeFunction(DataRow column)
        {
            if ((column["type_"].ToString() == "TextBox") && (column["validation_"].ToString() == "Time"))
            {
                switch (Parser.ToInt32(column["type"]))
                {
                    case 2:
                        return "COUNT(*)";

                    case 3:
                        return ("SUM(dbo.Varchar2Int([" + column["dbname_"] + "]) / 60.0)");

                    case 4:
                        return ("AVG(dbo.Varchar2Int([" + column["dbname_"] + "]) / 60.0)");

                    case 5:
                        return ("MAX(dbo.Varchar2Int([" + column["dbname_"] + "]) / 60.0)");

                    case 6:
                        return ("MIN(dbo.Varchar2Int([" + column["dbname_"] + "]) / 60.0)");
                }
                return "COUNT(*)";
            }
            switch (Parser.ToInt32(column["type"]))
            {
                case 2:
                    return "COUNT(*)";

                case 3:
                    return ("SUM([" + column["dbname_"] + "])");

                case 4:
                    return ("AVG([" + column["dbname_"] + "])");

                case 5:
                    return ("MAX([" + column["dbname_"] + "])");

                case 6:
                    return ("MIN([" + column["dbname_"] + "])");
            }
            return "COUNT(*)";
        }

        /// <summary>
        /// Date-only form of the time column, used for day grouping so that rows from the same day
        /// fall into one group.
        /// </summary>
        private string DayColumn()
        {
            return ParserSql.ToDateDbName(kc2.DbName);
        }

        /// <summary>
        /// Combines the year and week number as year * 100 + week. Week 5 of 2024 gives 202405 and
        /// week 12 gives 202412, so the year is always the first four digits and the rest is the
        /// period. KeyData2 depends on that split.
        /// </summary>
        private string WeekColumn()
        {
            return ("(YEAR([" + kc2.DbName + "]) * 100 + DATEPART(wk, [" + kc2.DbName + "]))");
        }

        /// <summary>
        /// Same layout as WeekColumn with the month: March 2024 gives 202403.
        /// </summary>
        private string MonthColumn()
        {
            return ("(YEAR([" + kc2.DbName + "]) * 100 + MONTH([" + kc2.DbName + "]))");
        }

        /// <summary>
        /// Plain year such as 2024, with no period part. KeyData2 therefore steps it by 1 when
        /// filling gaps.
        /// </summary>
        private string YearColumn()
        {
            return ("YEAR([" + kc2.DbName + "])");
        }

        /// <summary>
        /// Returns the distinct values of the key column in sorted order. When there is no key, or
        /// when the query throws, it returns a one-column table with a single empty row instead, so
        /// callers always have at least one row to loop over.
        /// </summary>
        public DataTable KeyData(DateTime date1, DateTime date2, SqlConnection conn)
        {
            DataTable table = new DataTable();
            table.Columns.Add();
            table.Rows.Add(table.NewRow());
            if (kc1.ID != 0)
            {
                string condition = Condition;
                // Empty strings are left out, so a blank text value does not show up as a key of
                // its own.
                if (kc1.DbType == "String")
                {
                    condition = condition + " AND NOT [" + kc1.DbName + "] = ''";
                }
                if (DateColumnInfo.ID != 0)
                {
                    // Both ends of the range use the date only, and both comparisons are
                    // inclusive. So date1 = date2 covers that whole single day.
                    condition = condition + " AND " + ParserSql.ToDateDbName(DateColumnInfo.DbName) + " >= " + ParserSql.ToDateTime(date1.Date) + " AND " + ParserSql.ToDateDbName(DateColumnInfo.DbName) + " <= " + ParserSql.ToDateTime(date2.Date);
                }
                try
                {
                    table = Sys.DT(string.Concat(new object[] { "SELECT [", kc1.DbName, "] FROM [", FormInfo.DbName, "] WHERE [", kc1.DbName, "] IS NOT NULL", condition, " GROUP BY [", kc1.DbName, "] ORDER BY [", kc1.DbName, "]" }), conn);
                }
                catch
                {
                }
            }
            return table;
        }

        /// <summary>
        /// Returns one row per time period with c (the raw group value), x (its label), y (set to
        /// 0, later filled by AggregateData) and n (the sort value). A failing query is swallowed,
        /// which leaves an empty table with just the added columns.
        /// </summary>
        public DataTable KeyData2(DateTime date1, DateTime date2, bool fillTimeGaps, SqlConnection conn)
        {
            string condition = Condition;
            if (DateColumnInfo.ID != 0)
            {
                condition = condition + " AND " + ParserSql.ToDateDbName(DateColumnInfo.DbName) + " >= " + ParserSql.ToDateTime(date1.Date) + " AND " + ParserSql.ToDateDbName(DateColumnInfo.DbName) + " <= " + ParserSql.ToDateTime(date2.Date);
            }
            DataTable table = new DataTable();
            try
            {
                switch (kc2type)
                {
                    case 7:
                        table = Sys.DT(string.Concat(new object[] { "SELECT ", DayColumn(), " AS c FROM [", FormInfo.DbName, "] WHERE [", kc2.DbName, "] IS NOT NULL", condition, " GROUP BY ", DayColumn() }), conn);
                        break;

                    case 8:
                        table = Sys.DT(string.Concat(new object[] { "SELECT ", WeekColumn(), " AS c FROM [", FormInfo.DbName, "] WHERE [", kc2.DbName, "] IS NOT NULL", condition, " GROUP BY ", WeekColumn() }), conn);
                        break;

                    case 9:
                        table = Sys.DT(string.Concat(new object[] { "SELECT ", MonthColumn(), " AS c FROM [", FormInfo.DbName, "] WHERE [", kc2.DbName, "] IS NOT NULL", condition, " GROUP BY ", MonthColumn() }), conn);
                        break;

                    case 10:
                        table = Sys.DT(string.Concat(new object[] { "SELECT ", YearColumn(), " AS c FROM [", FormInfo.DbName, "] WHERE [", kc2.DbName, "] IS NOT NULL", condition, " GROUP BY ", YearColumn() }), conn);
                        break;
                }
            }
            catch
            {
            }
            table.Columns.Add("x");
            table.Columns.Add("y", Type.GetSystemType("Double"));
            // n is typed as a date for days and as an integer otherwise, so sorting on n is
            // chronological rather than textual. For example, 202410 sorts after 202409.
            table.Columns.Add("n", Type.GetSystemType((kc2type == 7) ? "Date" : "Integer"));
            // Gap filling needs at least two periods to span. It replaces the queried rows with
            // every period from the smallest to the largest, including those with no data.
            if (fillTimeGaps && (table.Rows.Count > 1))
            {
                DataView view;
                if (kc2type == 7)
                {
                    view = new DataView(table);
                    view.Sort = "[c]";
                    // The view is sorted on c, so its first and last entries are the smallest and
                    // largest periods.
                    DateTime time = (DateTime)view[0][0];
                    DateTime time2 = (DateTime)view[view.Count - 1][0];
                    // Clear removes the rows but keeps the x, y and n columns. Each new row below
                    // only sets the first column, and the loop further down fills the rest.
                    table.Clear();
                    for (DateTime time3 = time; time3 <= time2; time3 = time3.AddDays(1.0))
                    {
                        table.Rows.Add(new object[] { time3 });
                    }
                }
                else
                {
                    view = new DataView(table);
                    view.Sort = "[c]";
                    int num = Parser.ToInt32(view[0][0]);
                    int num2 = Parser.ToInt32(view[view.Count - 1][0]);
                    table.Clear();
                    while (num <= num2)
                    {
                        table.Rows.Add(new object[] { num });
                        if ((kc2type == 8) || (kc2type == 9))
                        {
                            // Splits the combined value into its four-digit year and the remaining
                            // period digits. For example, 202409 gives 2024 and 9.
                            int num3 = Parser.ToInt32(num.ToString().Substring(0, 4));
                            int num4 = Parser.ToInt32(num.ToString().Substring(4));
                            // Week 53 (0x35) rolls over to week 1 of the next year, and month 12
                            // rolls over to month 1. For example, 202412 becomes 202501.
                            if (((kc2type == 8) && (num4 == 0x35)) || ((kc2type == 9) && (num4 == 12)))
                            {
                                num3++;
                                num4 = 1;
                            }
                            else
                            {
                                num4++;
                            }
                            // The next value is rebuilt as year * 100 + period. Years and
                            // periods are simply incremented.
                            num = (num3 * 100) + num4;
                            continue;
                        }
                        // Years have no period part, so they simply count up, for example 2023
                        // then 2024.
                        num++;
                    }
                }
            }
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (kc2type == 7)
                {
                    // Day labels are formatted as day.month.year, for example 05.03.2024.
                    table.Rows[i]["x"] = ((DateTime)table.Rows[i][0]).ToString("dd.MM.yyyy");
                    table.Rows[i]["y"] = 0;
                    table.Rows[i]["n"] = table.Rows[i][0];
                }
                else if ((kc2type == 8) || (kc2type == 9))
                {
                    // The label is shown as period / year, for example "3 / 2024", and n is
                    // the combined year and period value.
                    string str = table.Rows[i][0].ToString().Substring(0, 4);
                    string str2 = Parser.FormatInt32(Parser.ToInt32(table.Rows[i][0].ToString().Substring(4)));
                    table.Rows[i]["x"] = str2 + " / " + str;
                    table.Rows[i]["y"] = 0;
                    table.Rows[i]["n"] = Parser.ToInt32(table.Rows[i][0]);
                }
                else if (kc2type == 10)
                {
                    table.Rows[i]["x"] = table.Rows[i][0].ToString();
                    table.Rows[i]["y"] = 0;
                    table.Rows[i]["n"] = table.Rows[i][0];
                }
            }
            return table;
        }

        /// <summary>
        /// Returns a copy of the column rows without the key and time-axis rows, which leaves only
        /// the aggregate columns. After RemoveAt, i is stepped back, so the row that moved into
        /// slot i is still checked. For example, the types [1, 3, 8, 2] leave [3, 2].
        /// </summary>
        public static DataTable KeyColumns(DataTable columns)
        {
            DataTable table = columns.Copy();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                switch (Parser.ToInt32(table.Rows[i]["type"]))
                {
                    case 1:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                        table.Rows.RemoveAt(i);
                        i--;
                        break;
                }
            }
            return table;
        }

        public DataTable KeyColumns()
        {
            return KeyColumns(columns);
        }

        /// <summary>
        /// Builds the filter that limits data to one key value. With no key, or an empty value, it
        /// returns "0=0", so the shared Condition can still be appended after it. When view is true
        /// the expression-builder conversions are used; otherwise the SQL ones are.
        /// </summary>
        public string KeyFilter(object o, bool view)
        {
            if ((kc1.ID == 0) || (o.ToString() == ""))
            {
                return "0=0";
            }
            switch (kc1.DbType)
            {
                case "Integer":
                    return ("[" + kc1.DbName + "] = " + Parser.ToInt32(o));

                case "Double":
                    return ("[" + kc1.DbName + "] = " + ParserSql.ToDouble(o));

                case "Date":
                    if (view)
                    {
                        return ("[" + kc1.DbName + "] = " + ParserSql.ToDateTime_ExpressionBuilder(o.ToString()));
                    }
                    // When the converted date has no time part (no ':'), the comparison uses the
                    // date-only form of the column, so every time on that day matches.
                    string str2 = ParserSql.ToDateTime_QueryBuilder(o.ToString());
                    if ((str2 != "") && (str2.IndexOf(":") == -1))
                    {
                        return (ParserSql.ToDateDbName("[" + kc1.DbName + "]") + " = " + str2);
                    }
                    return ("[" + kc1.DbName + "] = " + str2);
            }
            return ("[" + kc1.DbName + "] = " + ParserSql.ToString(o, !view));
        }

        public static object AggregateData(DataView view, DataRow column)
        {
            return AggregateData(view, column, false);
        }

        /// <summary>
        /// Computes an aggregate in memory over the rows of a view. Time columns are converted with
        /// Time2Int. Unless timeInMinutes is set, results are divided by 60 and rounded to 2
        /// places; for example, converted values 90 and 45 sum to 135, which gives 2.25. An average
        /// over an empty view divides by zero and gives NaN, while MAX and MIN return 0 for an
        /// empty view. The key, time and unknown codes return DBNull.
        /// </summary>
        public static object AggregateData(DataView view, DataRow column, bool timeInMinutes)
        {
            double num3;
            int num4;
            double num5;
            int num6;
            if ((column["type_"].ToString() == "TextBox") && (column["validation_"].ToString() == "Time"))
            {
                switch (Parser.ToInt32(column["type"]))
                {
                    case 2:
                        return view.Count;

                    case 3:
                        {
                            double num = 0.0;
                            for (int i = 0; i < view.Count; i++)
                            {
                                num += Parser.Time2Int(view[i][column["dbname_"].ToString()]);
                            }
                            return ((!timeInMinutes) ? Math.Round(num / 60.0, 2) : num);
                        }
                    case 4:
                        {
                            double num2 = 0.0;
                            for (int j = 0; j < view.Count; j++)
                            {
                                num2 += Parser.Time2Int(view[j][column["dbname_"].ToString()]);
                            }
                            return ((!timeInMinutes) ? Math.Round((num2 / 60.0) / ((double)view.Count), 2) : Math.Round(num2 / ((double)view.Count), 2));
                        }
                    case 5:
                        {
                            if (view.Count == 0)
                            {
                                return 0;
                            }
                            num3 = 0.0;
                            num4 = 0;
                            while (num4 < view.Count)
                            {
                                num5 = Parser.Time2Int(view[num4][column["dbname_"].ToString()]);
                                // The first row seeds the running maximum, so a view of only
                                // negative values still gives the correct result instead of the
                                // starting 0. The MIN branches use the same pattern.
                                if ((num4 == 0) || (num5 > num3))
                                {
                                    num3 = num5;
                                }
                                num4++;
                            }
                            return ((!timeInMinutes) ? Math.Round(num3 / 60.0, 2) : num3);
                        }
                    case 6:
                        if (view.Count == 0)
                        {
                            return 0;
                        }
                        num3 = 0.0;
                        num6 = 0;
                        while (num6 < view.Count)
                        {
                            num5 = Parser.Time2Int(view[num6][column["dbname_"].ToString()]);
                            if ((num6 == 0) || (num5 < num3))
                            {
                                num3 = num5;
                            }
                            num6++;
                        }
                        return ((!timeInMinutes) ? Math.Round(num3 / 60.0, 2) : num3);
                }
                return System.DBNull.Value;
            }
            switch (Parser.ToInt32(column["type"]))
            {
                case 2:
                    return view.Count;

                case 3:
                    {
                        double num7 = 0.0;
                        for (int k = 0; k < view.Count; k++)
                        {
                            num7 += Parser.ToDouble(view[k][column["dbname_"].ToString()]);
                        }
                        return Math.Round(num7, 2);
                    }
                case 4:
                    {
                        double num8 = 0.0;
                        for (int m = 0; m < view.Count; m++)
                        {
                            num8 += Parser.ToDouble(view[m][column["dbname_"].ToString()]);
                        }
                        return Math.Round(num8 / ((double)view.Count), 2);
                    }
                case 5:
                    {
                        if (view.Count == 0)
                        {
                            return 0;
                        }
                        num3 = 0.0;
                        num4 = 0;
                        while (num4 < view.Count)
                        {
                            num5 = Parser.ToDouble(view[num4][column["dbname_"].ToString()]);
                            if ((num4 == 0) || (num5 > num3))
                            {
                                num3 = num5;
                            }
                            num4++;
                        }
                        return Math.Round(num3, 2);
                    }
                case 6:
                    if (view.Count == 0)
                    {
                        return 0;
                    }
                    num3 = 0.0;
                    num6 = 0;
                    while (num6 < view.Count)
                    {
                        num5 = Parser.ToDouble(view[num6][column["dbname_"].ToString()]);
                        if ((num6 == 0) || (num5 < num3))
                        {
                            num3 = num5;
                        }
                        num6++;
                    }
                    return Math.Round(num3, 2);
            }
            return System.DBNull.Value;
        }

        /// <summary>
        /// Aggregates a column of values that were already computed, for a footer row. Counts and
        /// sums are both added up, so per-row counts give a total count. Averages are averaged
        /// again, not weighted by row counts. Every other type returns DBNull.
        /// </summary>
        public static object AggregateDataForFooter(DataView view, int index, DataRow column)
        {
            switch (Parser.ToInt32(column["type"]))
            {
                case 2:
                case 3:
                    {
                        double num = 0.0;
                        for (int i = 0; i < view.Count; i++)
                        {
                            num += Parser.ToDouble(view[i][index]);
                        }
                        return Math.Round(num, 2);
                    }
                case 4:
                    {
                        double num2 = 0.0;
                        for (int j = 0; j < view.Count; j++)
                        {
                            num2 += Parser.ToDouble(view[j][index]);
                        }
                        return Math.Round(num2 / ((double)view.Count), 2);
                    }
            }
            return System.DBNull.Value;
        }

        /// <summary>
        /// Runs the grouped query for one result column under the key filter, the shared condition,
        /// the column's own conditions and the date range. It then copies each group's y onto the
        /// matching row of keydata2, found by comparing the first columns as strings. Periods with
        /// no data keep y = 0. Unlike KeyData2, a failing query is not caught here.
        /// </summary>
        public DataTable AggregateData(int type, DataTable keydata2, DataRow column, object o, DateTime date1, DateTime date2, SqlConnection conn)
        {
            string condition = KeyFilter(o, false) + Condition + new QueryBuilder(FormInfo.DbName, new SerializableDataTable(column["conditions"].ToString()).DataTable, conn).GetCondition(false, conn);
            if (DateColumnInfo.ID != 0)
            {
                condition = condition + " AND " + ParserSql.ToDateDbName(DateColumnInfo.DbName) + " >= " + ParserSql.ToDateTime(date1.Date) + " AND " + ParserSql.ToDateDbName(DateColumnInfo.DbName) + " <= " + ParserSql.ToDateTime(date2.Date);
            }
            DataTable table = new DataTable();
            switch (kc2type)
            {
                case 7:
                    table = Sys.DT(string.Concat(new object[] { "SELECT ", DayColumn(), ", ", TypeFunction(column), " AS y FROM [", FormInfo.DbName, "] WHERE ", condition, " AND [", kc2.DbName, "] IS NOT NULL GROUP BY ", DayColumn() }), conn);
                    break;

                case 8:
                    table = Sys.DT(string.Concat(new object[] { "SELECT ", WeekColumn(), ", ", TypeFunction(column), " AS y FROM [", FormInfo.DbName, "] WHERE ", condition, " AND [", kc2.DbName, "] IS NOT NULL GROUP BY ", WeekColumn() }), conn);
                    break;

                case 9:
                    table = Sys.DT(string.Concat(new object[] { "SELECT ", MonthColumn(), ", ", TypeFunction(column), " AS y FROM [", FormInfo.DbName, "] WHERE ", condition, " AND [", kc2.DbName, "] IS NOT NULL GROUP BY ", MonthColumn() }), conn);
                    break;

                case 10:
                    table = Sys.DT(string.Concat(new object[] { "SELECT ", YearColumn(), ", ", TypeFunction(column), " AS y FROM [", FormInfo.DbName, "] WHERE ", condition, " AND [", kc2.DbName, "] IS NOT NULL GROUP BY ", YearColumn() }), conn);
                    break;
            }
            DataTable table2 = keydata2.Copy();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                for (int j = 0; j < table2.Rows.Count; j++)
                {
                    if (table.Rows[i][0].ToString() == table2.Rows[j][0].ToString())
                    {
                        table2.Rows[j]["y"] = Math.Round(Parser.ToDouble(table.Rows[i]["y"]), 2);
                        break;
                    }
                }
            }
            // Only the DefaultView is sorted, and the row order itself is unchanged, so callers
            // must read through DefaultView to get ascending n, or descending n when type is 7.
            if (type != 7)
            {
                table2.DefaultView.Sort = "n";
            }
            else
            {
                table2.DefaultView.Sort = "n DESC";
            }
            return table2;
        }

        /// <summary>
        /// Binds the column rows and then sets up each grid item from the row with the same index,
        /// so the item order must match the table order. The client-side onchange script and the
        /// server-side visibility follow the same rule. The column list is hidden for a count,
        /// which needs no column, and the conditions control is hidden for the key and time types.
        /// </summary>
        public static void LoadGrid_Columns(DataGrid dg, DataTable columns, int form, string type, Label lblNoColumns, Button bt, DropDownList ddlColumn_Template, DropDownList ddlType_Template, DropDownList ddlAlignment_Template)
        {
            dg.DataSource = columns;
            dg.DataBind();
            lblNoColumns.Visible = (columns.Rows.Count == 0);
            if (dg.Items.Count != 0)
            {
                DravaTor.C.DragDrop.Setup(dg, bt);
                for (int i = 0; i < dg.Items.Count; i++)
                {
                    // This literal collects script from the dropdown setup calls. It is wrapped by
                    // Client.JavaScript at the end of each item.
                    Literal literal = (Literal)dg.Items[i].FindControl("l");
                    ((TextBox)dg.Items[i].FindControl("tb")).Text = columns.Rows[i]["name"].ToString();
                    DropDownList ddl = (DropDownList)dg.Items[i].FindControl("c");
                    DropDownList list2 = (DropDownList)dg.Items[i].FindControl("t");
                    ColumnConditions conditions = (ColumnConditions)dg.Items[i].FindControl("cc");
                    HfTable table = (HfTable)dg.Items[i].FindControl("hf");
                    Controls.ddl_Init(list2);
                    int num2 = Parser.ToInt32(Controls.ddl_SelectValue(list2, columns.Rows[i]["type"], ddlType_Template, literal));
                    list2.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); document.forms[0]." + ddl.ClientID + ".style.visibility = jsVisibility(s != " + 2 + "); " + conditions.ClientID + ".style.visibility = jsVisibility(s != " + 1 + " && s != " + 7 + " && s != " + 8 + " && s != " + 9 + " && s != " + 10 + ");";
                    Controls.ddl_Init(ddl);
                    Controls.ddl_SelectValue(ddl, columns.Rows[i]["column"], ddlColumn_Template, literal);
                    ddl.Style["visibility"] = Controls.Visibility(num2 != 2);
                    DropDownList list3 = (DropDownList)dg.Items[i].FindControl("a");
                    Controls.ddl_Init(list3);
                    Controls.ddl_SelectValue(list3, columns.Rows[i]["alignment"], ddlAlignment_Template, literal);
                    conditions.ServerVisibility = ((num2 != 1) && ((num2 != 7) && ((num2 != 8) && ((num2 != 9) && (num2 != 10)))));
                    conditions.FillControl(form, table);
                    ImageButton button2 = (ImageButton)dg.Items[i].FindControl("d");
                    button2.ToolTip = Dictionary.Get("Smazat sloupec", "Delete column", "Spalte löschen", "Effacer colonne");
                    Client.ActivateDelete(button2, Dictionary.Get("sloupec", "column", "Spalte", "colonne"));
                    // Puts the column's serialized conditions into the hidden field, which
                    // SaveGrid_Columns reads back unchanged.
                    table.Value2 = columns.Rows[i]["conditions"].ToString();
                    literal.Text = Client.JavaScript(literal.Text);
                }
                if (type == "Chart")
                {
                    dg.Columns[3].Visible = false;
                }
            }
        }

        /// <summary>
        /// Reads the edited grid back into a table. The query with query = 0 is only used to get
        /// the table schema, and Rows.Clear drops any rows it happens to return. The rows come out
        /// in grid order.
        /// </summary>
        public static DataTable SaveGrid_Columns(DataGrid dg, DropDownList ddlColumn_Template)
        {
            string str;
            int num;
            DataTable table = Sys.DT("SELECT * FROM [squerybuilder_columns] WHERE [query] = 0");
            table.Rows.Clear();
            table.Columns.Add("columnname");
            table.Columns.Add("conditions");
            for (int i = 0; i < dg.Items.Count; i++)
            {
                DataRow row = table.NewRow();
                row["name"] = ((TextBox)dg.Items[i].FindControl("tb")).Text;
                DropDownList list = (DropDownList)dg.Items[i].FindControl("t");
                // Re-selecting the posted value and resetting the visibility keeps the grid
                // showing the same state when it is rendered again without rebinding.
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                row["type"] = num = Parser.ToInt32(str);
                list = (DropDownList)dg.Items[i].FindControl("c");
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                // A column of 0 (nothing selected) is stored as the placeholder 1, which the
                // database constructor treats as no column.
                row["column"] = (Parser.ToInt32(str) == 0) ? 1 : Parser.ToInt32(str);
                ListItem item = ddlColumn_Template.Items.FindByValue(str);
                row["columnname"] = (item == null) ? "" : item.Text;
                list.Style["visibility"] = Controls.Visibility(num != 2);
                list = (DropDownList)dg.Items[i].FindControl("a");
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                row["alignment"] = Parser.ToInt32(str);
                ColumnConditions conditions = (ColumnConditions)dg.Items[i].FindControl("cc");
                conditions.ServerVisibility = (num != 1) && ((num != 7) && ((num != 8) && ((num != 9) && (num != 10))));
                row["conditions"] = ((HfTable)dg.Items[i].FindControl("hf")).Value2;
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Binds the condition rows and sets up each item from the row at the same index. The value
        /// control is shown only for operators 1–8. The server checks the selected value, while the
        /// client script checks the selected index, so the two agree only while the operator list's
        /// indexes match its values.
        /// </summary>
        public static void LoadGrid_ColumnConditions(DataGrid dg, DataTable conditions, Label lblNoConditions, DropDownList ddlBrackets_A, DropDownList ddlColumn, DropDownList ddlOperator, DropDownList ddlBrackets_B, DropDownList ddlAndOr)
        {
            dg.DataSource = conditions;
            dg.DataBind();
            lblNoConditions.Visible = conditions.Rows.Count == 0;
            if (dg.Items.Count != 0)
            {
                DravaTor.C.DragDrop.Setup(dg, null);
                for (int i = 0; i < dg.Items.Count; i++)
                {
                    Literal literal = (Literal)dg.Items[i].FindControl("l");
                    DropDownList ddl = (DropDownList)dg.Items[i].FindControl("braA");
                    Controls.ddl_Init(ddl);
                    Controls.ddl_SelectValue(ddl, conditions.Rows[i]["brackets_a"], ddlBrackets_A, literal);
                    ddl = (DropDownList)dg.Items[i].FindControl("c");
                    Controls.ddl_Init(ddl);
                    Controls.ddl_SelectValue(ddl, conditions.Rows[i]["column"], ddlColumn, literal);
                    ddl = (DropDownList)dg.Items[i].FindControl("ope");
                    Controls.ddl_Init(ddl);
                    int num2 = Parser.ToInt32(Controls.ddl_SelectValue(ddl, conditions.Rows[i]["operator"], ddlOperator, literal));
                    DravaTor.Script.ColumnXValue value2 = (DravaTor.Script.ColumnXValue)dg.Items[i].FindControl("cxv");
                    value2.ToolTip(Dictionary.Variables, Script2.ToolTip() + ",<br>#random#, #dayrandom#");
                    value2.FillControl(Parser.ToInt32(conditions.Rows[i]["comparecolumn"]), conditions.Rows[i]["value"].ToString(), ddlColumn, literal);
                    value2.ServerVisibility = (num2 >= 1) && (num2 <= 8);
                    ddl.Attributes["onchange"] = ddl.Attributes["onchange"] + value2.ClientVisibility + " = jsVisibility(this.selectedIndex >= " + 1 + " && this.selectedIndex <= " + 8 + ");";
                    ddl = (DropDownList)dg.Items[i].FindControl("braB");
                    Controls.ddl_Init(ddl);
                    Controls.ddl_SelectValue(ddl, conditions.Rows[i]["brackets_b"], ddlBrackets_B, literal);
                    ddl = (DropDownList)dg.Items[i].FindControl("ao");
                    Controls.ddl_Init(ddl);
                    Controls.ddl_SelectValue(ddl, conditions.Rows[i]["andor"], ddlAndOr, literal);
                    ImageButton button2 = (ImageButton)dg.Items[i].FindControl("d");
                    button2.ToolTip = Dictionary.DeleteCondition;
                    Client.ActivateDelete(button2, Dictionary.Get("podmínku", "condition", "Bedingung", "condition"));
                    literal.Text = Client.JavaScript(literal.Text);
                }
            }
        }

        /// <summary>
        /// Reads the condition grid into a table with the squerybuilder_conditions schema, in grid
        /// order. The query id and condition column are not set here.
        /// </summary>
        public static DataTable SaveGrid_ColumnConditions(DataGrid dg)
        {
            string str;
            int num;
            DataTable table = Sys.DT("SELECT * FROM [squerybuilder_conditions] WHERE [query] = 0");
            table.Rows.Clear();
            for (int i = 0; i < dg.Items.Count; i++)
            {
                DataRow row = table.NewRow();
                DropDownList list = (DropDownList)dg.Items[i].FindControl("braA");
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                row["brackets_a"] = Parser.ToInt32(str);
                list = (DropDownList)dg.Items[i].FindControl("c");
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                row["column"] = Parser.ToInt32(str);
                list = (DropDownList)dg.Items[i].FindControl("ope");
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                row["operator"] = num = Parser.ToInt32(str);
                DravaTor.Script.ColumnXValue value2 = (DravaTor.Script.ColumnXValue)dg.Items[i].FindControl("cxv");
                row["comparecolumn"] = value2.Column;
                row["value"] = value2.Value;
                value2.ServerVisibility = (num >= 1) && (num <= 8);
                list = (DropDownList)dg.Items[i].FindControl("braB");
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                row["brackets_b"] = Parser.ToInt32(str);
                list = (DropDownList)dg.Items[i].FindControl("ao");
                Controls.ddl_SelectValue(list, str = Controls.ddl_SelectedValue(list));
                row["andor"] = Parser.ToInt32(str);
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Binds the header rows, copies each text into its text box, and enables drag ordering and
        /// delete on every item.
        /// </summary>
        public static void LoadGrid_Headers(DataGrid dg, DataTable headers, Label lblNoHeaders, Button bt)
        {
            dg.DataSource = headers;
            dg.DataBind();
            lblNoHeaders.Visible = headers.Rows.Count == 0;
            if (dg.Items.Count != 0)
            {
                DravaTor.C.DragDrop.Setup(dg, bt);
                for (int i = 0; i < dg.Items.Count; i++)
                {
                    TextBox box = (TextBox)dg.Items[i].FindControl("tb");
                    box.Text = headers.Rows[i]["header"].ToString();
                    ImageButton button2 = (ImageButton)dg.Items[i].FindControl("d");
                    button2.ToolTip = Dictionary.Get("Smazat hlavičku", "Delete header", "Kopfzeile löschen", "Effacer t&ecirc;te");
                    Client.ActivateDelete(button2, Dictionary.Get("hlavičku", "header", "Kopfzeile", "t&ecirc;te"));
                }
            }
        }

        /// <summary>
        /// Returns one row per grid item holding only the header text. The row order follows the
        /// current grid order.
        /// </summary>
        public static DataTable SaveGrid_Headers(DataGrid dg)
        {
            DataTable table = Sys.DT("SELECT * FROM [squerybuilder_headers] WHERE [query] = 0");
            table.Rows.Clear();
            for (int i = 0; i < dg.Items.Count; i++)
            {
                DataRow row = table.NewRow();
                row["header"] = ((TextBox)dg.Items[i].FindControl("tb")).Text;
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Always adds the types 1–6. For charts it also adds an item with empty text and value 2,
        /// then the time-axis types 7–10.
        /// </summary>
        public static void FillType(DropDownList ddl, string type)
        {
            for (int i = 1; i <= 6; i++)
            {
                ddl.Items.Add(new ListItem(TypeName(i), i.ToString()));
            }
            if (type == "Chart")
            {
                ddl.Items.Add(new ListItem("", 2.ToString()));
                for (int j = 7; j <= 10; j++)
                {
                    ddl.Items.Add(new ListItem(TypeName(j), j.ToString()));
                }
            }
        }

        public static void FillAlignment(DropDownList ddl)
        {
            DravaTor.C.Columns.TextBox.ddl_FillAlignment(ddl);
        }

        /// <summary>
        /// Clears lColors before the items are set up, then binds each color text box together with
        /// its preview image through ColorPicker, passing the same literal to every call.
        /// </summary>
        public static void LoadGrid_Colors(System.Web.UI.WebControls.DataGrid dg, System.Data.DataTable colors, System.Web.UI.WebControls.Label lblNoColors, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Literal lColors)
        {
            dg.DataSource = colors;
            dg.DataBind();
            lColors.Text = "";
            lblNoColors.Visible = colors.Rows.Count == 0;
            if (dg.Items.Count != 0)
            {
                DravaTor.C.DragDrop.Setup(dg, bt);
                for (int i = 0; i < dg.Items.Count; i++)
                {
                    TextBox box = (TextBox)dg.Items[i].FindControl("tb");
                    box.Text = colors.Rows[i]["color"].ToString();
                    HtmlImage image = (HtmlImage)dg.Items[i].FindControl("im");
                    DravaTor.C.ColorPicker.SetupTextBox(box, image, lColors, false);
                    ImageButton button2 = (ImageButton)dg.Items[i].FindControl("d");
                    button2.ToolTip = Dictionary.Get("Smazat barvu", "Delete color", "Farbe löschen", "Effacer couleur");
                    Client.ActivateDelete(button2, Dictionary.Get("barvu", "color", "Farbe", "couleur"));
                }
            }
        }

        /// <summary>
        /// Returns one row per grid item holding only the color text, in grid order.
        /// </summary>
        public static System.Data.DataTable SaveGrid_Colors(System.Web.UI.WebControls.DataGrid dg)
        {
            System.Data.DataTable table = Sys.DT("SELECT * FROM [squerybuilder_colors] WHERE [query] = 0");
            table.Rows.Clear();
            for (int i = 0; i < dg.Items.Count; i++)
            {
                System.Data.DataRow row = table.NewRow();
                row["color"] = ((TextBox)dg.Items[i].FindControl("tb")).Text;
                table.Rows.Add(row);
            }
            return table;
        }

    }
}
