/*
 * Builds the per-column filters of a query and turns them into conditions. Each filter column is a
 * DataRow. It holds the current choice (selectedvalue, selectedfrom, selectedrank, selectedpage)
 * and receives the conditions built from it: c1/c2, and the conditions of the other filters in
 * c1f/c2f. The DataList constructor reads posted dropdown choices into the rows through Update and
 * Update2, evaluates each row with Eval and registers active rows with the QueryBuilder. Save
 * orders the rows with SetupOrder and fills each dropdown through Setup, whose helper Setup2
 * collects candidate values from a DataView or from database queries into three item lists.
 * Setup2, InsertValue, InsertNumber, InsertSequence and CreateSeries share scratch fields (type,
 * group, s, n, n1, n2, foo, active, max, se1, se2), so they work on one column at a time. A stored
 * choice is a numeric code, optionally followed by ch8 and an operand.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.MobileControls;
using System.Web.UI.WebControls;
using DravaTor;

namespace DravaTor.C {

public partial class FilterAnalyzer {
    /// <summary>
    /// Values of a row's filtergroup field. Setup2 splits integer columns into series buckets for
    /// GroupSeries and merges consecutive numbers into ranges for GroupSequences. Eval applies a
    /// drilled bucket only for GroupSeries.
    /// </summary>
    public const int GroupNothing = 0;
    public const int GroupSeries = 1;
    public const int GroupSequences = 2;
     /// <summary>
     /// When set, Eval reads selectedvalue_mobile instead of selectedvalue. Setup2 then skips the
     /// user query entry, the composed conditions and all value gathering, leaving only the fixed
     /// entries and the date periods.
     /// </summary>
     public bool Mobile = false;
    /// <summary>
    /// Only when set does Setup2 group integer TextBox columns into series or sequences.
    /// </summary>
    public bool DataGrid = false;
    /// <summary>
    /// Decides what Setup2 does when values cannot all be listed from the view. Set: the list
    /// becomes the current choice plus a -3 entry, and a missing view makes Setup2 return true. Not
    /// set: the values are read from the database instead.
    /// </summary>
    public bool AllowAjax = false;
    /// <summary>
    /// A non-zero value enables the rpp limit on values collected from the view, just as a non-null
    /// qb does.
    /// </summary>
    public int DataSet = 0;
    /// <summary>
    /// Forms of a combined query. Setup2 pairs qbs[z] with table z of columns2, finds the column
    /// there by name, and merges the distinct values of all forms.
    /// </summary>
    internal QueryBuilder[] qbs;
    internal DataSet columns2;
    /// <summary>
    /// The filter column rows. Each row carries the user's choice and the conditions built from it.
    /// </summary>
    internal ArrayList columns;
    DateTime date;
    DateTime now = DateTime.Now;
    
    /// <summary>
    /// Value type of the column being filled. It is set at the start of Setup2 and read by
    /// InsertValue.
    /// </summary>
    enum Type { String, Integer, Double, Date }
    Type type;

    /// <summary>
    /// Grouping that Setup2 chooses for the current column. Series and Sequences change how the
    /// value loop and InsertValue treat numbers.
    /// </summary>
    enum Group { Nothing, Series, Sequences }
    Group group;

    QueryBuilder qb;
    /// <summary>
    /// Composed conditions of this user and query. Setup2 narrows its RowFilter to each column in
    /// turn, so the view's filter changes with every column.
    /// </summary>
    DataView composedconditions;
    User user;
    DbConnection conn;

    /// <summary>
    /// Parts of a posted series choice "30"+ch8+"from:rank", split by Update.
    /// </summary>
    string[] values;
    /// <summary>
    /// Bounds used to widen the date pickers in Setup(DatePicker, DatePicker). While either bound
    /// is MinValue that method changes nothing.
    /// </summary>
    DateTime date1 = DateTime.MinValue;
    DateTime date2 = DateTime.MinValue;

    /// <summary>
    /// Scratch text shared by Update, Setup, InsertValue and InsertNumber: s holds the current
    /// value or operand, s2 its display text, and s3 a copy stripped of tags.
    /// </summary>
    string s, s2, s3;
    /// <summary>
    /// The character with code 8 separates a code from its operand in a stored choice; for example
    /// "4"+ch8+"abc" means equal to abc.
    /// </summary>
    public static Char ch8 = Convert.ToChar(8);
    /// <summary>
    /// Scratch numbers. n is the current number, and n1..n2 is the open run of consecutive numbers
    /// in the Sequences grouping. Update reuses n and n2 for from and rank.
    /// </summary>
    int n, n1, n2;
    /// <summary>
    /// Maximum number of distinct values taken from the view before the limit applies: filterrpp,
    /// or 100 when that is 0.
    /// </summary>
    int rpp;
    /// <summary>
    /// max is the largest integer of the column seen in the view (values of 1,000,000,000 or more
    /// are skipped). se1..se2 is the window of values chosen by CreateSeries; both stay -1 while no
    /// window is set.
    /// </summary>
    int max, se1, se2;
    /// <summary>
    /// foo first marks that values must come from the database (no view, or too many values), then
    /// that a run of numbers is open. active marks that the value being inserted is the chosen one.
    /// translate marks that display texts go through user.Translate.
    /// </summary>
    bool foo, active, translate;
    /// <summary>
    /// Entries collected for one column, each a {text, value} pair: [0] fixed entries, [1] values,
    /// [2] date periods. InsertItem creates the lists on first use and Setup2 clears them at its
    /// start.
    /// </summary>
    ArrayList[] items;
    
    /// <summary>
    /// Used without a DataList: stores the query, rows, user and connection. The composed
    /// conditions are loaded only when a query is given, since they are keyed by user.ID and qb.ID.
    /// </summary>
    public FilterAnalyzer(QueryBuilder qb, ArrayList columns, User user, DbConnection conn) {
        if (qb != null) {
            this.qb = qb;
            this.composedconditions = ComposedCondition.Get_Filter(user.ID, qb.ID, conn).DefaultView;
        }

        this.columns = columns;
        this.user = user;
        this.conn = conn;
    }

    /// <summary>
    /// Reads posted filter choices into the rows of qb.Filters, registers each active row with the
    /// query and binds the DataList to the rows again. On a first call the column settings are
    /// first backed up through GridColumns.BackupUserColumns.
    /// </summary>
    public FilterAnalyzer(QueryBuilder qb, DataList dl, DatePicker d1, DatePicker d2, bool firstCall, User user, DbConnection conn) {
        this.qb = qb;
        columns = Data.ArrayList(qb.Filters);  
        this.user = user;
        this.conn = conn;

        if (firstCall) {
            GridColumns.BackupUserColumns(columns);
        }

        if (dl != null) {
            // The date key can set the cumulative start point only when the query has no other
            // keys and does have a date key column.
            bool doSortKey = (qb.Keys == null || qb.Keys.Count == 0) && qb.DateKey.ColumnInfo.ID != 0;

            for (int C = 0; C < columns.Count; C++) {
                DataRow column = (DataRow) columns[C];

                // Posted values are read only on a postback where the list still has one item per
                // row, so item C belongs to row C. Otherwise the stored choice stays as it is.
                if (dl.Page.IsPostBack && columns.Count == dl.Items.Count) {
                    DropDownList ddl = (DropDownList) (dl.Items[C].FindControl("ddl"));
                    Update(column, ddl, false);

                    Control ctrl = dl.Items[C].FindControl("ddl2");
                    if (ctrl != null) {
                        Update2(column, (DropDownList) ctrl);
                    }
                }

                // Eval fills c1/c2 in the row and returns c1. A non-empty result means the choice
                // actually restricts the records.
                if (Eval(column) != "") {
                    qb.IncludeFilterCondition(column);

                    // For the query's date column, the date pickers may be widened to the filter's
                    // bounds.
                    if (qb.DateColumnInfo.ID != 0 && Column(column) == qb.DateColumnInfo.ID) {
                        Setup(d1, d2);
                    }
                }


                // A date key filtered to a real choice (not empty and not the codes 0, 1 or 26)
                // whose second dropdown index is not 1 makes the cumulative columns include a
                // start point. Save shows that second dropdown in the same cases.
                if (doSortKey && qb.DateKey.ColumnInfo.ID == Column(column) && Value(column).Length != 0 && Value(column) != "0" && Value(column) != "1" && Value(column) != "26" && Page(column) != 1) {
                    qb.CumulativeColumns_IncludeStartPoint = true;
                }
            }

            // Binding again after the loop makes the list items reflect the updated rows.
            dl.DataSource = qb.Filters;
            dl.DataBind();
        }
    }

    /// <summary>
    /// Replaces the filter dropdowns with read-only text. Both lists of each item are hidden, and
    /// the selected text of the first list is appended in bold, HTML-encoded, to that item's label.
    /// </summary>
    public static void HideFilters(DataList dl) {
        foreach (DataListItem dli in dl.Items) {
            DropDownList ddl = (DropDownList) (dli.FindControl("ddl"));
            ddl.Visible = false;

            Control ctrl = dli.FindControl("ddl2");
            if (ctrl != null) {
                ((DropDownList) ctrl).Visible = false;
            }

            HtmlGenericControl lbl = (HtmlGenericControl) (dli.FindControl("lbl"));
            lbl.InnerHtml += " <b>" + HttpUtility.HtmlEncode(ddl.SelectedItem.Text) + "</b>";
        }
    }

    /// <summary>
    /// All filters as "name: text" pairs separated by tab characters (code 9). The text is fst, the
    /// selected item's text stored by Setup; it is left out while the rows' table has no fst
    /// column.
    /// </summary>
    public string Filters {
        get {
            StringBuilder sFilters = new StringBuilder();

            foreach (DataRow column in columns) {
                if (sFilters.Length != 0) {
                    sFilters.Append(Convert.ToChar(9));
                }

                sFilters.Append(column["name"]);
                sFilters.Append(": ");

                if (column.Table.Columns.Contains("fst")) {
                    sFilters.Append(column["fst"]);
                }
            }

            return sFilters.ToString();
        }
    }

    public int Count {
        get { return columns.Count; }
    }

    /// <summary>
    /// These accessors each read one field of a filter row. Update and Update2 fill the selected*
    /// fields, Eval fills c1/c2, and SetupOrder and SetupFilterCondition fill c1f/c2f.
    /// </summary>
    public int ID(DataRow row) {
        return (int) row["id"];
    }

    public int Column(DataRow row) {
        return (int) row["columnid"];
    }

    public bool Search(DataRow row) {
        return Parser.ToBool(row["search"]);
    }

    /// <summary>
    /// Column id 1 never shows a filter, whatever showfilter holds.
    /// </summary>
    public bool ShowFilter(DataRow row) {
        return Column(row) != 1 && Parser.ToBool(row["showfilter"]);
    }

    public string Value(DataRow row) {
        return row["selectedvalue"].ToString();
    }

    public string Value_Mobile(DataRow row) {
        return row["selectedvalue_mobile"].ToString();
    }

    public string DbCondition(DataRow row) {
        return row["c1"].ToString();
    }

    public string FilterDbCondition(DataRow row) {
        return row["c1f"].ToString();
    }

    public string ViewCondition(DataRow row) {
        return row["c2"].ToString();
    }

    public string FilterViewCondition(DataRow row) {
        return row["c2f"].ToString();
    }

    /// <summary>
    /// Index chosen in the second dropdown (ddl2), stored by Update2.
    /// </summary>
    public int Page(DataRow row) {
        return Parser.ToInt32(row["selectedpage"]);
    }

    /// <summary>
    /// Start of the integer series bucket the user drilled into; 0 when there is none.
    /// </summary>
    public int From(DataRow row) {
        return Parser.ToInt32(row["selectedfrom"]); 
    }

    /// <summary>
    /// Rank of that bucket: the bucket spans 10 to this power.
    /// </summary>
    public int Rank(DataRow row) {
        return Parser.ToInt32(row["selectedrank"]);
    }

    /// <summary>
    /// Returns the first row of table index whose name equals name exactly, or null if there is
    /// none. Setup2 uses it to find the same column in each form of qbs.
    /// </summary>
    public static DataRow Column(string name, int index, DataSet columns) {
        foreach (DataRow column in columns.Tables[index].Rows) {
            if (column["name"].ToString() == name) {
                return column;
            }
        }
        return null;
    } 

    /// <summary>
    /// Looks up ci by its translated name in table index. It returns ci itself when the found row
    /// has the same column id, a new ColumnInfo for the found id when the ids differ, and an empty
    /// ColumnInfo with id 0 when no name matches.
    /// </summary>
    public static ColumnInfo Column(ColumnInfo ci, int index, DataSet columns, User user, DbConnection conn) {
        string name = user.Translate(Parser.ToString(ci.Name));

        foreach (DataRow column in columns.Tables[index].Rows) {
            if (column["name"].ToString() == name) {
                return (int) column["columnid"] == ci.ID 
                    ? ci : new ColumnInfo((int) column["columnid"], true, conn);
            }
        } 

        return new ColumnInfo(0, false, null);
    } 

    /// <summary>
    /// Prepares every filter dropdown of dl for output. For each row it wires client events, fills
    /// the items through Setup, sets the second dropdown and the label, and on a postback with a
    /// command saves the row. Rows are visited in SetupOrder's order, but index C still addresses
    /// both columns[C] and dl.Items[C], so the list must hold one item per row.
    /// </summary>
    public void Save(DataList dl, DataView view, ClientEvents events, bool firstCall, DbCommand cmd) {
        // While DomLib.IsOperaMini holds, no client events are wired. The second dropdown is
        // handled only for cumulative queries that have a date key and no other keys.
        bool isSortKey = DomLib.IsOperaMini, select_sortby = 
            qb.CumulativeColumns && (qb.Keys == null || qb.Keys.Count == 0) && 
            qb.DateKey.ColumnInfo.ID != 0;

        // SetupOrder also fills c1f/c2f, which Setup2 uses to list each column's values under all
        // the other filters.
        foreach (int C in SetupOrder(qb.DbCondition.ToString()+qb.DbUserCondition.ToString(), qb.ViewUserCondition.ToString())) {
            DataRow column = (DataRow) columns[C];

            DropDownList ddl = (DropDownList) (dl.Items[C].FindControl("ddl"));

            if (!isSortKey) {
                // Check box and attachment columns get no double-click handler. Every other column
                // passes the query id, column id, row id and the escaped database condition to
                // ddl_InitAjax.
                if (column["type"].ToString() != "CheckBox" && !NgType.IsAttachment(column["type"].ToString())) {
                    ddl.Attributes["ondblclick"] = 
                          "ddl_InitAjax(this, 0, " + qb.ID + ", " + Column(column) + ", -1, " + ID(column)
                        + ", 'Filters', '" + Client.Text(qb.DbCondition.ToString() + qb.DbUserCondition.ToString()) + "');";
                }

                ddl.Attributes["onchange"] = 
                      "if (ddl_Change(this, 0, " + qb.ID + ", " + Column(column) + ", -1, " + ID(column)
                    + ", 'Filters', '" + Client.Text(qb.DbCondition.ToString() + qb.DbUserCondition.ToString()) + "')) return false;";
            }

            Controls.ddl_Init(ddl);
            Controls.ddl_InitResizing(ddl, events, firstCall);

            // A true result means the values were not listed here, so an entry with value -3 is
            // appended.
            if (Setup(ddl, column, view, true, null)) {
                ddl.Items.Add(new ListItem(user.Dictionary[1147], "-3"));
            }

            if (select_sortby) {
                Control ctrl = dl.Items[C].FindControl("ddl2");
                if (ctrl != null) {
                    DropDownList ddl2 = (DropDownList) ctrl;
                    // Two entries: index 1 when the stored page is 1, index 0 otherwise.
                    ddl2.SelectedIndex = Page(column) == 1? 1 : 0;
                    // Visible only for the date key column with a real choice. This is the same
                    // test the DataList constructor uses for CumulativeColumns_IncludeStartPoint.
                    ddl2.Visible = 
                        qb.DateKey.ColumnInfo.ID == Column(column) && Value(column).Length != 0 
                            && Value(column) != "0" && Value(column) != "1" && Value(column) != "26"; 
                }
            }

            HtmlGenericControl label = (HtmlGenericControl) (dl.Items[C].FindControl("lbl"));
            Controls.Fill(label, ddl);

            // Rows are saved only on postbacks, and only when a command is given.
            if (ddl.Page.IsPostBack && cmd != null) {
                GridColumns.Save(column, cmd);
            }
        }
    }

    /// <summary>
    /// Stores the check box state as its Boolean text. A missing check box leaves the row
    /// unchanged.
    /// </summary>
    public void Update(DataRow column, HtmlInputCheckBox chb) {
        if (chb == null) {
            return;
        }
        
        column["search"] = chb.Checked.ToString();
    }

    /// <summary>
    /// Copies one posted dropdown choice into the row's selectedvalue, selectedfrom and
    /// selectedrank. With resetFilters it stores the first item's value (or an empty string for an
    /// empty list) and zeros instead.
    /// </summary>
    public void Update(DataRow column, DropDownList ddl, bool resetFilters) {
        if (ddl == null) {
            return;
        }

        // The first item's value is also what gets stored when a series bucket is entered or left.
        string AllValue = ddl.Items.Count > 0 ? ddl.Items[0].Value : "";

        if (resetFilters) {
            s = AllValue;
            n = n2 = 0;
        }
        else {
            // The raw form field is read first, so a posted value that is not among the server's
            // items still arrives. SelectedValue is used only when the form has no such field.
            s = ddl.Page.Request.Form[ddl.UniqueID];
            if (s == null) { 
                s = ddl.SelectedValue;
            }

            // A companion field overrides the choice. Its name is UniqueID with ':' and '$' turned
            // into '_', plus _ajax. Its decimal separators are normalised: a point becomes a comma
            // for Double, and a comma becomes a point for Date.
            string s3 = ddl.Page.Request.Form[ddl.UniqueID.Replace(":", "_").Replace("$", "_") + "_ajax"];
            if (s3 != null) {
                string type = DbType.GetType(column["type"].ToString(), column["validation"].ToString());

                if (type == "Double") {
                    s3 = s3.Replace(".", ",");
                } else if (type == "Date") {
                    s3 = s3.Replace(",", ".");
                }

                s = s3;
            }

            // Current bucket start and rank, as Setup wrote them into the fr and ra attributes.
            n = Parser.ToInt32(ddl.Attributes["fr"]);
            n2 = Parser.ToInt32(ddl.Attributes["ra"]);

            // Choosing a bucket "30"+ch8+"from:rank" stores that bucket and resets the value to
            // the first item; for example "30"+ch8+"1200:2" gives from 1200 and rank 2. Code 31
            // leaves the bucket and sets both to 0.
            if (s.StartsWith("30" + FilterAnalyzer.ch8)) {
                values = s.Substring(3).Split(':');
                s = AllValue;
                n = Parser.ToInt32(values[0]);
                n2 = Parser.ToInt32(values[1]);
            }
            else if (s == "31") {
                s = AllValue;
                n = n2 = 0;
            }
        }

        column["selectedvalue"] = s;
        column["selectedfrom"] = n;
        column["selectedrank"] = n2;
    }

    /// <summary>
    /// Stores the second dropdown's index as the page, read back by Page.
    /// </summary>
    public void Update2(DataRow column, DropDownList ddl) {
        column["selectedpage"] = ddl.SelectedIndex;
    }

    /// <summary>
    /// Builds the conditions from a row into that same row.
    /// </summary>
    public string Eval(DataRow column) {
        return Eval(column, column);
    }

    /// <summary>
    /// Turns the selection stored in column (selectedvalue, and from/rank of an integer series)
    /// into conditions on target's column: c1 on its SQL name (dbname2) for the database, c2 on its
    /// alias for the row filter of the loaded data. Both start with " AND ", or are empty when the
    /// selection keeps all records. The _datekey forms are the same, except for the date key column
    /// whose own filter they leave out. Returns c1. Codes: 0 all, 1 blank (check box: no), 26 not
    /// blank (check box: yes), 4/5 equal/not equal, 6-9 &lt; &lt;= &gt;= &gt;, 10/11 year equal/not
    /// equal, 27 "n1:n2" range, 37 the search text, 12-25 and 32-36 the date periods of Fill.
    /// </summary>
    public string Eval(DataRow column, DataRow target) {
        // The four result fields are added to the target table on first use, so the assignments at
        // the end find them.
        foreach (string name in new string[] { "c1", "c2", "c1_datekey", "c2_datekey" }) {
            if (!target.Table.Columns.Contains(name)) target.Table.Columns.Add(name);
        }

        string value = Mobile ? Value_Mobile(column) : Value(column);
        string ctype = column["type"].ToString();
        string vtype = DbType.GetType(ctype, column["validation"].ToString());
        // db is the SQL expression used in database queries; view is the bracketed alias used in
        // DataView filters.
        string db = target["dbname2"].ToString(), view = "[" + target["alias"].ToString() + "]";
        string[] dateFormat = user.Settings.DateFormat;
        StringBuilder c1 = new StringBuilder(), c2 = new StringBuilder();

        // Splits the value at ch8: "4"+ch8+"abc" gives code 4 and operand abc. A value without ch8
        // is a bare code. An empty value leaves code -1, which matches no case, so no condition is
        // added.
        int code = -1;
        string v = "";
        int sep = value.IndexOf(ch8);
        if (sep != -1) {
            code = Parser.ToInt32(value.Substring(0, sep));
            v = value.Substring(sep + 1);
        }
        else if (value.Length != 0) {
            code = Parser.ToInt32(value);
        }

        // A search on a text column becomes a contains test, and code is set to -1 so the switch
        // adds nothing more. A search on any other type becomes an equality test (code 4).
        if (code == 37) {
            // The search text: a part of a text, a number or a date (or a year).
            v = v.Trim();
            if (vtype == "String") {
                c1.Append(" AND " + db + " LIKE " + ParserSql.ToString(v, true, true, conn.Driver));
                // For DataView LIKE, the * and % characters in the text are escaped with brackets
                // and quotes are doubled; then the text is wrapped in * on both sides.
                c2.Append(" AND " + view + " LIKE '*" + v.Replace("'", "''").Replace("*", "[*]").Replace("%", "[%]") + "*'");
                code = -1;
            }
            else {
                code = 4;
            }
        }

        switch (code) {
            case 1:
            case 26:
                // For non-check-box columns, code 1 selects blank values and code 26 non-blank
                // ones. For a check box the test flips: code 1 keeps rows equal to 'True', and
                // code 26 keeps rows that are null or not 'True'.
                bool blank = (code == 1) != (ctype == "CheckBox");
                if (ctype == "CheckBox") {
                    c1.Append(blank ? " AND (" + db + " IS NULL OR NOT " + db + " = 'True')" : " AND " + db + " = 'True'");
                    c2.Append(blank ? " AND (" + view + " IS NULL OR NOT " + view + " = 'True')" : " AND " + view + " = 'True'");
                }
                else if (vtype == "String") {
                    c1.Append(blank ? " AND (" + db + " IS NULL OR " + db + " = '')" : " AND NOT (" + db + " IS NULL OR " + db + " = '')");
                    c2.Append(blank ? " AND (" + view + " IS NULL OR " + view + " = '')" : " AND NOT (" + view + " IS NULL OR " + view + " = '')");
                }
                else {
                    c1.Append(blank ? " AND " + db + " IS NULL" : " AND NOT " + db + " IS NULL");
                    c2.Append(blank ? " AND " + view + " IS NULL" : " AND NOT " + view + " IS NULL");
                }
                break;

            case 4: case 5: case 6: case 7: case 8: case 9: case 10: case 11:
                // Dates compare by whole days or years taken from DateRange; an operand that is
                // neither adds no condition. Example: "2020" with code 7 gives x < 2021-01-01, and
                // with code 9 gives x >= 2021-01-01.
                if (vtype == "Date") {
                    DateTime from, to;
                    if (!DateRange(v, out from, out to)) break;
                    // 10/11 (a year) compare as 4/5.
                    int ope = code == 10 ? 4 : code == 11 ? 5 : code;
                    // The same comparison is written twice: first for the connection's driver,
                    // then in DataView syntax.
                    for (int i = 0; i < 2; i++) {
                        string x = i == 0 ? db : view;
                        DbDriver driver = i == 0 ? conn.Driver : DbDriver.DataView;
                        string f = ParserSql.ToDateTime(from, dateFormat, driver), t = ParserSql.ToDateTime(to, dateFormat, driver);
                        string c;
                        switch (ope) {
                            case 4: c = " AND " + x + " >= " + f + " AND " + x + " < " + t; break;
                            // Not equal also keeps NULL rows.
                            case 5: c = " AND (" + x + " IS NULL OR " + x + " < " + f + " OR " + x + " >= " + t + ")"; break;
                            case 6: c = " AND " + x + " < " + f; break;
                            case 7: c = " AND " + x + " < " + t; break;
                            case 8: c = " AND " + x + " >= " + f; break;
                            default: c = " AND " + x + " >= " + t; break;
                        }
                        (i == 0 ? c1 : c2).Append(c);
                    }
                }
                else if (code <= 9) {
                    string o = code == 4 ? " = " : code == 5 ? " <> " : code == 6 ? " < " : code == 7 ? " <= " : code == 8 ? " >= " : " > ";
                    string l1, l2;
                    if (vtype == "Integer") l1 = l2 = Parser.ToInt32(v).ToString();
                    else if (vtype == "Double") l1 = l2 = ParserSql.ToDouble(v);
                    else { l1 = ParserSql.ToString(v, conn.Driver); l2 = "'" + v.Replace("'", "''") + "'"; }
                    if (code == 5) {
                        c1.Append(" AND (" + db + " IS NULL OR " + db + o + l1 + ")");
                        c2.Append(" AND (" + view + " IS NULL OR " + view + o + l2 + ")");
                    }
                    else {
                        c1.Append(" AND " + db + o + l1);
                        c2.Append(" AND " + view + o + l2);
                    }
                }
                break;

            // The "n1:n2" operand written by InsertSequence. Both ends are inclusive, and a single
            // number gives r1 = r2. Example: "3:5" gives x >= 3 AND x <= 5.
            case 27:
                string[] range = v.Split(':');
                int r1 = Parser.ToInt32(range[0]), r2 = Parser.ToInt32(range.Length > 1 ? range[1] : range[0]);
                c1.Append(" AND " + db + " >= " + r1 + " AND " + db + " <= " + r2);
                c2.Append(" AND " + view + " >= " + r1 + " AND " + view + " <= " + r2);
                break;

            // Relative periods: Period gives the first and last day, and the day after the last
            // day is passed as the end.
            case 12: case 13: case 14: case 15: case 16: case 17: case 18: case 19: case 20:
            case 21: case 22: case 23: case 24: case 25: case 32: case 33: case 34: case 35: case 36:
                DateTime d1, d2;
                Period(code, out d1, out d2);
                c1.Append(" AND " + ParserSql.Date(db, d1, d2.AddDays(1), dateFormat, conn.Driver));
                c2.Append(" AND " + ParserSql.Date(view, d1, d2.AddDays(1), dateFormat, DbDriver.DataView));
                break;
        }

        // An integer series drilled into a bucket ("30" items) keeps only that bucket.
        if (c1.Length == 0 && ctype == "TextBox" && vtype == "Integer" && Parser.ToInt32(column["filtergroup"]) == GroupSeries && From(column) > 0 && Rank(column) > 0) {
            // Applied only when the choice itself added no condition. With from 1234 and rank 2,
            // step 100 gives 1200 up to below 1300. With from 5 and rank 1, b1 rounds to 0 and
            // becomes 1, and b2 = 1 + 10 - 1 = 10, so the range is 1 to 9.
            int step = Pow(Rank(column));
            int b1 = (From(column) / step) * step; if (b1 == 0) b1 = 1;
            int b2 = b1 + step + ((b1 == 1) ? -1 : 0);
            c1.Append(" AND " + db + " >= " + b1 + " AND " + db + " < " + b2);
            c2.Append(" AND " + view + " >= " + b1 + " AND " + view + " < " + b2);
        }

        // Without a query, dateKey is false and the _datekey forms copy c1 and c2.
        bool dateKey = qb != null && qb.DateKey.ColumnInfo.ID != 0 && qb.DateKey.ColumnInfo.ID == Column(column);
        target["c1"] = c1.ToString();
        target["c2"] = c2.ToString();
        target["c1_datekey"] = dateKey ? "" : c1.ToString();
        target["c2_datekey"] = dateKey ? "" : c2.ToString();
        // Returning the database condition lets callers test it for emptiness to learn whether the
        // filter is active.
        return c1.ToString();
    }

    /// <summary>
    /// The days a filter value stands for: a date is that day, a year (1901-9998) the whole year;
    /// to is the first day after.
    /// </summary>
    static bool DateRange(string value, out DateTime from, out DateTime to) {
        // A four-digit number from 1901 to 9998 is a year; for example "2021" gives 2021-01-01 to
        // 2022-01-01. Anything else is parsed as a date after commas become points, its time is
        // dropped, and to is the next day. A parse exception returns false.
        value = value.Trim();
        int year = Parser.ToInt32(value);
        if (value.Length == 4 && year > 1900 && year < 9999) {
            from = new DateTime(year, 1, 1);
            to = from.AddYears(1);
            return true;
        }
        to = from = DateTime.MinValue;
        try {
            from = Parser.ToDateTime2(value.Replace(",", ".")).Date;
        }
        catch {
            return false;
        }
        to = from.AddDays(1);
        return true;
    }

    /// <summary>
    /// The first and last day of a period code of Fill, as the static Eval sets them.
    /// </summary>
    static void Period(int code, out DateTime d1, out DateTime d2) {
        // quarter is the first month of the current quarter: in May, (5-1)/3*3+1 = 4, so April.
        // Code 35 starts six months before that quarter, 17 three months before and 16 three
        // months after; each quarter ends three months minus one day after its start. Code 24 and
        // any unlisted code give today.
        DateTime now = DateTime.Now;
        int quarter = (now.Month - 1) / 3 * 3 + 1;
        DateTime month = new DateTime(now.Year, now.Month, 1);
        switch (code) {
            case 14: d1 = new DateTime(now.Year - 1, 1, 1); d2 = d1.AddYears(1).AddDays(-1); return;
            case 12: d1 = new DateTime(now.Year, 1, 1); d2 = d1.AddYears(1).AddDays(-1); return;
            case 13: d1 = new DateTime(now.Year + 1, 1, 1); d2 = d1.AddYears(1).AddDays(-1); return;
            case 35: d1 = new DateTime(now.Year, quarter, 1).AddMonths(-6); d2 = d1.AddMonths(3).AddDays(-1); return;
            case 17: d1 = new DateTime(now.Year, quarter, 1).AddMonths(-3); d2 = d1.AddMonths(3).AddDays(-1); return;
            case 15: d1 = new DateTime(now.Year, quarter, 1); d2 = d1.AddMonths(3).AddDays(-1); return;
            case 16: d1 = new DateTime(now.Year, quarter, 1).AddMonths(3); d2 = d1.AddMonths(3).AddDays(-1); return;
            case 36: d1 = month.AddMonths(-2); d2 = d1.AddMonths(1).AddDays(-1); return;
            case 20: d1 = month.AddMonths(-1); d2 = d1.AddMonths(1).AddDays(-1); return;
            case 18: d1 = month; d2 = d1.AddMonths(1).AddDays(-1); return;
            case 19: d1 = month.AddMonths(1); d2 = d1.AddMonths(1).AddDays(-1); return;
            // Weeks start on the Monday from Parser.Monday and span seven days.
            case 23: d1 = Parser.Monday().AddDays(-7); d2 = d1.AddDays(6); return;
            case 21: d1 = Parser.Monday(); d2 = d1.AddDays(6); return;
            case 22: d1 = Parser.Monday().AddDays(7); d2 = d1.AddDays(6); return;
            case 25: d1 = d2 = now.Date.AddDays(-1); return;
            case 32: d1 = d2 = now.Date.AddDays(1); return;
            case 33: d1 = d2 = now.Date.AddDays(2); return;
            case 34: d1 = d2 = now.Date.AddDays(3); return;
            default: d1 = d2 = now.Date; return;
        }
    }

    /// <summary>
    /// Widens the picker range to cover date1..date2: the start only moves earlier and the end only
    /// later. Nothing changes while either picker is missing or either bound is MinValue.
    /// </summary>
    public void Setup(DatePicker d1, DatePicker d2) {
        if (d1 == null || d2 == null || date1 == DateTime.MinValue || date2 == DateTime.MinValue) {
            return;
        }

        if (d1.Value > date1) d1.Value = date1;
        if (d2.Value < date2) d2.Value = date2;
    }

    /// <summary>
    /// Sets the row's c1f. When the row has no view condition of its own, c1f is the full
    /// condition; otherwise it is the full condition with the row's own c1 text removed.
    /// </summary>
    public void SetupFilterCondition(DataRow column, string condition) {
        if (!column.Table.Columns.Contains("c1")) column.Table.Columns.Add("c1");
        if (!column.Table.Columns.Contains("c1f")) column.Table.Columns.Add("c1f");

        if (column["c2"].ToString().Length == 0) {
            column["c1f"] = condition;
        }
        else {
            column["c1f"] = condition.Replace(column["c1"].ToString(), "");
        }
    }

    /// <summary>
    /// Gives each row the conditions of all other filters in c1f/c2f and returns the row indexes:
    /// rows without a view condition of their own come first, then the rest in their original
    /// order. Example: with A and C unfiltered and B filtered by " AND [b] = 1", the order is 0, 2,
    /// 1 and B's c2f is ViewCondition with that text removed.
    /// </summary>
    public ArrayList SetupOrder(string DbCondition, string ViewCondition) {
        ArrayList Order = new ArrayList();

        if (columns.Count != 0) {
            for (int C = 0; C < columns.Count; C++) {
                DataRow column = (DataRow) columns[C];

                // The four fields are added on first use, so rows never evaluated still have them.
                if (!column.Table.Columns.Contains("c1")) column.Table.Columns.Add("c1");
                if (!column.Table.Columns.Contains("c1f")) column.Table.Columns.Add("c1f");
                if (!column.Table.Columns.Contains("c2")) column.Table.Columns.Add("c2");
                if (!column.Table.Columns.Contains("c2f")) column.Table.Columns.Add("c2f");

                if (this.ViewCondition(column).Length == 0) {
                    column["c1f"] = DbCondition;
                    column["c2f"] = ViewCondition;
                    Order.Add(C);
                }
                else {
                    // The removal is a plain text replace of every occurrence. It depends on the
                    // row's condition appearing in the combined text exactly as Eval wrote it.
                    column["c1f"] = DbCondition.Replace(this.DbCondition(column), "");
                    column["c2f"] = ViewCondition.Replace(this.ViewCondition(column), "");
                }
            }

            for (int C = 0; C < columns.Count; C++) {
                if (!Order.Contains(C)) Order.Add(C);
            }
        }

        return Order;
    }

    /// <summary>
    /// Fills one desktop dropdown for a row and selects the stored choice, adding an extra entry
    /// when that choice is not in the list. With a search text, the row's choice is first replaced
    /// by the search and evaluated, so c2 narrows the values read from the database; the fixed
    /// entries, series entries and date periods are then left out. Returns Setup2's result.
    /// </summary>
    public bool Setup(DropDownList ddl, DataRow column, DataView view, bool dates, string search) {
        string type = DbType.GetType(column["type"].ToString(), column["validation"].ToString());

        if (search != null) {
            if (type == "Double") {
                search = search.Replace(".", ",");
            } else if (type == "Date") {
                search = search.Replace(",", ".");
            }

            column["c1"] = "";
            column["c2"] = "";
            column["selectedvalue"] = search;
            Eval(column);
        }

        bool cancelled = Setup2(ddl, column, view, dates, search);

        if (search == null) {
            if (items != null && items[0] != null) {
                foreach (string[] item in items[0]) {
                    ddl.Items.Add(new ListItem(item[0], item[1]));
                }
            }

            // A series-grouped integer column gets an entry 31 for leaving a drilled bucket. The
            // current from and rank go into the fr and ra attributes, which Update reads back on
            // the next post.
            if (column["type"].ToString() == "TextBox" 
             && column["validation"].ToString() == "Integer"
             && Parser.ToInt32(column["filtergroup"]) == 1) {
                if (From(column) != 0 && Rank(column) != 0) {
                    ddl.Items.Add(new ListItem(user.Dictionary[91], "31"));
                }

                ddl.Attributes["fr"] = From(column).ToString();
                ddl.Attributes["ra"] = Rank(column).ToString();
            }
        }

        if (items != null && items[1] != null) {
            foreach (string[] item in items[1]) {
                ddl.Items.Add(new ListItem(item[0], item[1]));
            }
        }

        if (search == null && items != null && items[2] != null) {
            foreach (string[] item in items[2]) {
                ddl.Items.Add(new ListItem(item[0], item[1]));
            }
        }

        s = Value(column);

        // When the stored choice is not among the items, an entry is built from it so the choice
        // still shows; its text depends on the code. A choice with a code not handled below
        // selects the entry with value 1.
        if (!Controls.ddl_SelectValue(ddl, s) && s.Length != 0) {
            if (s.StartsWith("4" + ch8) || s.StartsWith("5" + ch8)) {
                // The operand after a one-digit code and ch8. It is shown translated for choice
                // types, without HTML tags when stripping leaves some text, and cut to 47
                // characters plus ... when longer than 50.
                s2 = s.Substring(2);

                if (type == "Double") {
                    s2 = s2.Replace(".", ",");
                }
                else {
                    if (column["type"].ToString() == "ComboBox" 
                      || column["type"].ToString() == "ListBox" 
                      || column["type"].ToString() == "Radio"
                      || column["type"].ToString() == "CheckBox") {
                        s2 = user.Translate(s2);
                    }

                    if (s2.IndexOf('<') != -1) {
                        s3 = Html.RemoveTags(s2);
                        if (s3.Length != 0) {
                            s2 = s3;
                        }
                    }

                    if (s2.Length > 50) {
                        s2 = user.Join("", s2.Substring(0, 47), "...");
                    }
                }

                // Code 5 is shown wrapped as "(! ...)".
                ddl.Items.Add(new ListItem(s.StartsWith("4" + ch8)? s2 : "(! "+s2+")", s));
                Controls.ddl_SelectValue(ddl, s);
            }
            else if (s.StartsWith("37" + ch8)) {
                // Shows a search result. Text shows as *text*. A number gets the six comparison
                // entries around it, unless an equality entry "4"+ch8+number already exists, which
                // is selected instead.
                switch (type) {
                    case "String": 
                        ddl.Items.Add(new ListItem("*"+s.Substring(3).Trim()+"*", s));
                        break;

                    case "Integer":
                    case "Double":
                        if (ddl.Items.FindByValue("4" + ch8 + s.Substring(3).Trim()) == null) {
                            // Comparisons are offered only for numeric operands: "0", or any text
                            // that parses to a non-zero number.
                            bool parms = (s.Substring(3).Trim() == "0" || Parser.ToDouble(s.Substring(3).Trim()) != 0);

                            if (parms) {
                                ddl.Items.Add(new ListItem("(< "+s.Substring(3)+")", "6"+ch8+s.Substring(3)));  
                                ddl.Items.Add(new ListItem("(<= "+s.Substring(3)+")", "7"+ch8+s.Substring(3)));
                            }

                            ddl.Items.Add(new ListItem(s.Substring(3), s));

                            if (parms) {
                                ddl.Items.Add(new ListItem("(! "+s.Substring(3)+")", "5"+ch8+s.Substring(3)));
                                ddl.Items.Add(new ListItem("(>= "+s.Substring(3)+")", "8"+ch8+s.Substring(3))); 
                                ddl.Items.Add(new ListItem("(> "+s.Substring(3)+")", "9"+ch8+s.Substring(3))); 
                            }
                        }
                        else {
                            s = "4" + ch8 + s.Substring(3).Trim();
                        }
                        break;

                    case "Date":
                        // For dates, comparisons are offered when the operand parses as a date or
                        // is a year from 1901 to 9998.
                        bool parms2 = Parser.ToDateTime(s.Substring(3).Trim()) != DateTime.MinValue || (Parser.ToInt32(s.Substring(3).Trim()) > 1900 && Parser.ToInt32(s.Substring(3).Trim()) < 9999 );

                        if (parms2) {
                            ddl.Items.Add(new ListItem("(< "+s.Substring(3)+")", "6"+ch8+s.Substring(3)));
                            ddl.Items.Add(new ListItem("(<= "+s.Substring(3)+")", "7"+ch8+s.Substring(3)));
                        }

                        ddl.Items.Add(new ListItem(s.Substring(3), s));

                        if (parms2) {
                            ddl.Items.Add(new ListItem("(! "+s.Substring(3)+")", "5"+ch8+s.Substring(3)));
                            ddl.Items.Add(new ListItem("(>= "+s.Substring(3)+")", "8"+ch8+s.Substring(3))); 
                            ddl.Items.Add(new ListItem("(> "+s.Substring(3)+")", "9"+ch8+s.Substring(3))); 
                        }
                        break;
                }

                Controls.ddl_SelectValue(ddl, s);
            }
            else if (s.StartsWith("6" + ch8)) {
                // Codes 6 to 9 show their operand with the decimal separator of its type: a comma
                // for Double, a point otherwise.
                ddl.Items.Add(new ListItem("(< " + (type == "Double" ? s.Substring(2).Replace(".", ",") : s.Substring(2).Replace(",", ".")) + ")", s));
                Controls.ddl_SelectValue(ddl, s);
            }
            else if (s.StartsWith("7" + ch8)) {
                ddl.Items.Add(new ListItem("(<= " + (type == "Double" ? s.Substring(2).Replace(".", ",") : s.Substring(2).Replace(",", ".")) + ")", s));
                Controls.ddl_SelectValue(ddl, s);
            }
            else if (s.StartsWith("8" + ch8)) {
                ddl.Items.Add(new ListItem("(>= " + (type == "Double" ? s.Substring(2).Replace(".", ",") : s.Substring(2).Replace(",", ".")) + ")", s));
                Controls.ddl_SelectValue(ddl, s);
            }
            else if (s.StartsWith("9" + ch8)) {
                ddl.Items.Add(new ListItem("(> " + (type == "Double" ? s.Substring(2).Replace(".", ",") : s.Substring(2).Replace(",", ".")) + ")", s));
                Controls.ddl_SelectValue(ddl, s);
            }
            else if (s.StartsWith("10" + ch8)) {
                // Codes 10 and 11 (a year) show a dictionary word followed by the year.
                ddl.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1062], s.Substring(3)), s));
                Controls.ddl_SelectValue(ddl, s);
            }
            else if (s.StartsWith("11" + ch8)) {
                ddl.Items.Add(new ListItem("(! " + user.Join(" ", user.Dictionary[1062], s.Substring(3)) + ")", s));
                Controls.ddl_SelectValue(ddl, s);
            }
            else {
                Controls.ddl_SelectValue(ddl, "1");
            }
        }

        if (!column.Table.Columns.Contains("fst")) column.Table.Columns.Add("fst");
        // fst keeps the shown text for the Filters summary.
        column["fst"] = ddl.SelectedItem.Text;

        return cancelled;
    }

    /// <summary>
    /// Fills a mobile selection list with every collected entry of all three groups. When no entry
    /// carries the stored choice, an entry Intranet with value -1 is appended.
    /// </summary>
    public void Setup(SelectionList ddl, DataRow column) {
        Setup2(null, column, null, false, null);

        bool addIntranet = true;

        if (items != null) {
            for (int X = 0; X < items.Length; X++) {
                if (items[X] != null) {
                    foreach (string[] item in items[X]) {
                        ddl.Items.Add(new MobileListItem(item[0], item[1]));
                        if (item[1] == Value(column)) {
                            addIntranet = false;
                        }
                    }
                }
            }
        }
      
        if (addIntranet) ddl.Items.Add(new MobileListItem("Intranet", "-1"));
    }
    
    /// <summary>
    /// Collects the entries for one column into items. It returns true only when AllowAjax is set
    /// and there is no view, so the values were left out. Fixed entries go to items[0], values to
    /// items[1] and date periods to items[2]. The early return for series buckets keeps only the
    /// buckets made by CreateSeries and skips the periods.
    /// </summary>
    bool Setup2(DropDownList ddl, DataRow column, DataView view, bool dates, string search) {
        bool cancelled = false;

        switch (DbType.GetType(column["type"].ToString(), column["validation"].ToString())) {
            case "Integer": type = Type.Integer; break;
            case "Double":  type = Type.Double;  break;
            case "Date":    type = Type.Date;    break;
            default:        type = Type.String;  break;
        }

        // items is reused across columns, so old entries are cleared first.
        if (items != null) {
            for (int X = 0; X < items.Length; X++) {
                if (items[X] != null) items[X].Clear();
            }
        }

        InsertItem(0, "(" + user.Dictionary[49] + ")", "0");

        // Check boxes list their two states in the opposite order. Other columns also get a -4
        // entry unless DomLib.IsOperaMini holds or the type is an attachment.
        if (column["type"].ToString() != "CheckBox") {
            if (!DomLib.IsOperaMini && !NgType.IsAttachment(column["type"].ToString())) {
                InsertItem(0, user.Dictionary[1148], "-4");
            }

            InsertItem(0, "(" + user.Dictionary[109] + ")", "1");
            InsertItem(0, "(" + user.Dictionary[667] + ")", "26");
        }
        else {
            InsertItem(0, "(" + user.Dictionary[1063] + ")", "26");
            InsertItem(0, "(" + user.Dictionary[653] + ")", "1");
        }

        if (!Mobile) {
            // A non-zero filterquery adds an entry "2"+ch8+id labelled with the login name.
            n = Parser.ToInt32(column["filterquery"]);
            if (n != 0) {
                InsertItem(0, "(" + user.LoginName + ")", "2"+ch8+n);
            }

            if (composedconditions != null) {
                // Setting the shared view's RowFilter limits it to this column; an entry 3 appears
                // when any composed condition exists for the column.
                composedconditions.RowFilter = "columnid = "+Column(column);
                if (composedconditions.Count != 0) {
                    InsertItem(0, user.Dictionary[213], "3");
                }
            }

            string DbName = column["dbname2"].ToString();
            string ViewName = column["alias"].ToString();

            translate = (column["type"].ToString() == "ComboBox" 
                      || column["type"].ToString() == "ListBox" 
                      || column["type"].ToString() == "Radio"
                      || column["type"].ToString() == "CheckBox");
     
            group = Group.Nothing;
            rpp = Parser.ToInt32(column["filterrpp"]);
            if (rpp == 0) {
                rpp = 100;
            }
            max = 0;
            se2 = se1 = -1;

            // Grouping applies only to integer TextBox columns of a data grid, and not during a
            // search.
            if (DataGrid && search == null && column["type"].ToString() == "TextBox" && column["validation"].ToString() == "Integer") {
                switch (Parser.ToInt32(column["filtergroup"])) {
                    case FilterAnalyzer.GroupSeries:
                        // The largest value under all other filters sets max. CreateSeries then
                        // either sets the window se1..se2 or lists buckets. In the bucket case se1
                        // stays -1, and only those buckets are returned.
                        if (view.Table.Rows.Count != 0) {
                            Data.SetFilter(view, FilterViewCondition(column), view.Sort);
                            foreach (DataRowView RV in view) {
                                if (RV[ViewName].ToString().Length != 0) {
                                    n = (int) RV[ViewName];
                                    if (n < 1000000000 && n > max) {
                                        max = n;
                                    }
                                }
                            }
                        }
                        CreateSeries(From(column), Rank(column));      
                        if (se1 == -1) {
                            return cancelled;
                        }
                        group = Group.Series;
                        break;

                    case FilterAnalyzer.GroupSequences:
                        group = Group.Sequences;
                        break;
                }
            }

            // Date columns list their years only when dates is set; the period entries are added
            // either way.
            if (type != Type.Date || dates) {
                if (column["type"].ToString() == "CheckBox" && Parser.ToBool(column["editmode"])) {
                    // do not show scale, it's confusing
                }
                else if (!NgType.IsBlob(column["type"].ToString()) && !NgType.IsAttachment(column["type"].ToString())) {
                    // This local list is separate from the values field that Update uses. n1 and
                    // n2 start at 0 for sequence runs.
                    ArrayList values = new ArrayList(); n2 = n1 = 0;

                    // foo is true when there is no view, so the values must come from the
                    // database. A view with no rows collects nothing.
                    if (!(foo = view == null) && view.Table.Rows.Count != 0) {
                        // The view is filtered with the other filters' view condition, so the
                        // column lists only values still reachable under them.
                        Data.SetFilter(view, FilterViewCondition(column), view.Sort);

                        foreach (DataRowView RV in view) {
                            if (RV[ViewName].ToString().Length != 0) {
                                // Series keep distinct integers inside se1..se2, dates keep
                                // distinct years, and other values are kept distinct as they are.
                                if (group == Group.Series) {
                                    n = (int) RV[ViewName];
                                    if (n >= se1 && n <= se2 && !values.Contains(n)) {
                                        values.Add(n);
                                    }
                                }
                                else {
                                    if (type == Type.Date) {
                                        date = (DateTime) RV[ViewName];
                                        if (!values.Contains(date.Year)) {
                                            values.Add(date.Year);
                                        }
                                    }
                                    else {
                                        if (!values.Contains(RV[ViewName])) {
                                            values.Add(RV[ViewName]);

                                            // The rpp limit applies only with a query or a
                                            // non-zero DataSet. Past the limit without AllowAjax,
                                            // the loop stops and foo sends the column to the
                                            // database. With AllowAjax, the values are dropped;
                                            // only the current choice's operand is listed,
                                            // followed by the -3 entry.
                                            if (qb != null || DataSet != 0) {
                                                if (values.Count > rpp) {
                                                    if (!AllowAjax) {
                                                        foo = true;
                                                        break;
                                                    }

                                                    values.Clear();
                                                    s = Value(column);
                                                    if (s.StartsWith("4" + ch8) || s.StartsWith("5" + ch8) || s.StartsWith("6" + ch8) || s.StartsWith("7" + ch8) || s.StartsWith("8" + ch8) || s.StartsWith("9" + ch8)) {
                                                        InsertValue(column, s.Substring(2));
                                                    }
                                                    else if (s.StartsWith("10" + ch8) || s.StartsWith("11" + ch8)) {
                                                        InsertValue(column, s.Substring(3));
                                                    }
                                                    InsertItem(1, user.Dictionary[1147], "-3");
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (foo) {
                        // foo becomes InsertValue's open-run flag here too, as in the view path.
                        foo = false;
                        // With AllowAjax nothing is read from the database, and the caller learns
                        // this through the return value.
                        if (AllowAjax) {
                            cancelled = true;
                        }
                        else if (search != null) {
                            if (qbs != null) {
                                bool firstTime = true; values.Clear();

                                // Each form is queried for the same-named column under its own
                                // filter condition, grouped and ordered by that column. A failing
                                // query is logged and its form is skipped.
                                for (int z = 0; z < qbs.Length; z++) {
                                    DataRow columnx = Column(column["name"].ToString(), z, columns2);
                                    if (columnx != null) {
                                        DbName = columnx["dbname2"].ToString();
                                        string dbName = DbName;

                                        if (type == Type.Date) {
                                            dbName = ParserSql.Year(dbName, conn.Driver);
                                        }

                                        string q1 = "SELECT "+DbName+" "+ViewName+" FROM "+qbs[z].FormInfo.DbName+qbs[z].Join+
                                            QueryBuilder.WHERE(FilterDbCondition(columnx) + " AND "+DbName+" IS NOT NULL", false) + 
                                            " GROUP BY "+DbName+" ORDER BY "+DbName;

                                        try {
                                            
                                            foreach (DataRowView RV in Data.Get_Infinite(q1, QueryBuilder.WHERE(column["c2"].ToString(), true), ViewName, conn)) {
                                                if (type == Type.Date && RV[0] is DateTime) {
                                                    n = ((DateTime) RV[0]).Year;
                                                    if (!values.Contains(n)) {
                                                        values.Add(n);
                                                    }
                                                }
                                                else {
                                                    // The first form's values are added without a
                                                    // duplicate check; later forms add only values not
                                                    // yet present.
                                                    if (firstTime) {
                                                        values.Add(RV[0]);
                                                        continue;
                                                    }
                                                    if (!values.Contains(RV[0])) {
                                                        values.Add(RV[0]);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e) {
                                            Log.WriteToLogsDirectory("System", "Reading filter values * " + q1 + " ERROR " + e.Message);
                                        }
                                        firstTime = false;
                                    }
                                }

                                // The merged values are sorted again, since they come from several
                                // separately ordered results.
                                values.Sort();
                                int n3 = 0;
                                foreach (object V in values) {
                                    
                                    if (!InsertValue(column, V)) {
                                        break;
                                    }
                                    n3++; if (n3 == 21) break;

                                }
                            }
                            else {
                                string q2 = "SELECT "+DbName+" "+ViewName+" FROM "+qb.FormInfo.DbName+qb.Join+
                                    QueryBuilder.WHERE(FilterDbCondition(column) + " AND " + DbName + " IS NOT NULL", false) + 
                                    " GROUP BY "+DbName+" ORDER BY "+DbName;

                                // For dates the list collects distinct years, so repeated years
                                // are skipped.
                                if(type == Type.Date) {
                                    values.Clear();
                                }

                                try {
                                    int n3 = 0; 

                                    foreach (DataRowView RV in Data.Get_Infinite(q2, QueryBuilder.WHERE(column["c2"].ToString(), true), ViewName, conn)) {         
                                                
                                        if (type == Type.Date && RV[0] is DateTime) {
                                            n = ((DateTime) RV[0]).Year;
                                            if (values.Contains(n)) {
                                                continue;
                                            }
                                            values.Add(n);
                                        }

                                        if (!InsertValue(column, RV[0])) {
                                            break;
                                        }

                                        n3++; if (n3 == 21) break;
                                    }
                                }
                                catch (Exception e) {
                                    Log.WriteToLogsDirectory("System", "Reading filter values * " + q2 + " ERROR " + e.Message);
                                }
                            }
                        }
                        else if (qbs != null) {
                            bool firstTime = true; values.Clear();

                            for (int z = 0; z < qbs.Length; z++) {
                                DataRow columnx = Column(column["name"].ToString(), z, columns2);
                                if (columnx != null) {
                                    DbName = columnx["dbname2"].ToString();
                                    string dbName = DbName;

                                    if (type == Type.Date) {
                                        dbName = ParserSql.Year(dbName, conn.Driver);
                                    }

                                    // For dates, the year expression from ParserSql.Year is
                                    // selected and grouped on, so each year comes once.
                                    string q1 = "SELECT "+dbName+" FROM "+qbs[z].FormInfo.DbName+qbs[z].Join+
                                        QueryBuilder.WHERE(FilterDbCondition(columnx) + " AND "+DbName+" IS NOT NULL", false) + 
                                        " GROUP BY "+dbName+" ORDER BY "+dbName;

                                    try {
                                        DbCommand dc = new DravaTor.DbCommand(q1, conn);
                                        DbDataReader dr = dc.ExecuteReader();

                                        if (firstTime) {
                                            while (dr.Read()) {
                                                values.Add(dr[0]);
                                            }
                                        }
                                        else {
                                            while (dr.Read()) {
                                                if (!values.Contains(dr[0])) {
                                                    values.Add(dr[0]);
                                                }
                                            }
                                        }
                        
                                        dr.Close();
                                        dc.Dispose();
                                    }
                                    catch (Exception e) {
                                        Log.WriteToLogsDirectory("System", "Reading filter values * " + q1 + " ERROR " + e.Message);
                                    }
                                    firstTime = false;
                                }
                            }

                            values.Sort();
                            foreach (object V in values) {
                                if (!InsertValue(column, V)) {
                                    break;
                                }
                            }
                        }
                        else {
                            // A single form's values come grouped and ordered by the database and
                            // are inserted in that order.
                            string DbName2 = DbName;
                            if (type == Type.Date) {
                                DbName2 = ParserSql.Year(DbName2, conn.Driver);
                            }

                            string q2 = "SELECT "+DbName2+" FROM "+qb.FormInfo.DbName+qb.Join+
                                QueryBuilder.WHERE(FilterDbCondition(column) + " AND " + DbName + " IS NOT NULL", false) + 
                                " GROUP BY "+DbName2+" ORDER BY "+DbName2;

                            try {    
                                DbCommand dc = new DravaTor.DbCommand(q2, conn);
                                DbDataReader dr = dc.ExecuteReader();

                                while (dr.Read()) {                                       
                                    
                                    if (!InsertValue(column, dr[0])) {
                                        break;
                                    }

                                }
                                dr.Close();
                                dc.Dispose();
                            }
                            catch (Exception e) {
                                Log.WriteToLogsDirectory("System", "Reading filter values * " + q2 + " ERROR " + e.Message);
                            }
                        }

                        // Closes a run of numbers still open after the last value.
                        if (foo) {
                            InsertSequence();
                        }
                    }
                    else {
                        // View values are sorted first, so Sequences runs see ascending numbers.
                        // foo is reset here because it now serves as the open-run flag.
                        values.Sort(); 
                       
                        foo = false;

                        foreach (object V in values) {
                            if (!InsertValue(column, V)) {
                                break;
                            }
                        }

                        if (foo) {
                            InsertSequence();
                        }
                    }
                }
            }
        }

        // Period entries in the same order and with the same codes as Fill. Entries with value 0
        // and empty text separate the year, quarter, month, week and day groups.
        if (type == Type.Date) {
            InsertItem(2, "", "0");
            InsertItem(2, user.Dictionary[511], "14");
            InsertItem(2, user.Dictionary[979], "12");
            InsertItem(2, user.Dictionary[652], "13");
            InsertItem(2, "", "0");
            InsertItem(2, user.Dictionary[509], "35");
            InsertItem(2, user.Dictionary[508], "17");
            InsertItem(2, user.Dictionary[977], "15");
            InsertItem(2, user.Dictionary[647], "16");
            InsertItem(2, "", "0");
            InsertItem(2, user.Dictionary[506], "36");
            InsertItem(2, user.Dictionary[505], "20");
            InsertItem(2, user.Dictionary[976], "18");
            InsertItem(2, user.Dictionary[644], "19");
            InsertItem(2, "", "0");
            InsertItem(2, user.Dictionary[510], "23");
            InsertItem(2, user.Dictionary[978], "21");
            InsertItem(2, user.Dictionary[650], "22");
            InsertItem(2, "", "0");
            InsertItem(2, user.Dictionary[1064], "25");
            InsertItem(2, user.Dictionary[988], "24");
            InsertItem(2, user.Dictionary[991], "32"); 
            InsertItem(2, user.Dictionary[989], "33"); 
            InsertItem(2, user.Dictionary[990], "34"); 
        }
        
        return cancelled;
    }
    /// <summary>
    /// Sets the two pickers to the period chosen in the list, then resets the list to its first
    /// entry, so a choice acts once. Code 0 and any unlisted code leave the pickers unchanged.
    /// Example: code 15 in August gives July 1 to September 30 of this year; code 35 in February
    /// gives July 1 to September 30 of last year.
    /// </summary>
    public static void Eval(DropDownList period, DatePicker d1, DatePicker d2) {

        if (period.Items.Count == 0) {
            return;
        }

        DateTime now = DateTime.Now;
        int n = Parser.ToInt32(period.SelectedValue);

        switch (n) {
            case 14: d1.Value = new DateTime(now.Year-1, 1, 1); d2.Value = d1.Value.AddYears(1).AddDays(-1); break;
            case 12: d1.Value = new DateTime(now.Year  , 1, 1); d2.Value = d1.Value.AddYears(1).AddDays(-1); break;
            case 13: d1.Value = new DateTime(now.Year+1, 1, 1); d2.Value = d1.Value.AddYears(1).AddDays(-1); break;
            
            // Quarters are chosen here by month ranges; Period computes the same starts by
            // arithmetic.
            case 35: 
                if      (now.Month >= 1 && now.Month <= 3) d1.Value = new DateTime(now.Year-1, 7, 1); 
                else if (now.Month >= 4 && now.Month <= 6) d1.Value = new DateTime(now.Year-1, 10, 1); 
                else if (now.Month >= 7 && now.Month <= 9) d1.Value = new DateTime(now.Year, 1, 1); 
                else                                       d1.Value = new DateTime(now.Year, 4, 1); 
                d2.Value = d1.Value.AddMonths(3).AddDays(-1);
                break;

            case 17: 
                if      (now.Month >= 1 && now.Month <= 3) d1.Value = new DateTime(now.Year-1, 10, 1); 
                else if (now.Month >= 4 && now.Month <= 6) d1.Value = new DateTime(now.Year, 1, 1); 
                else if (now.Month >= 7 && now.Month <= 9) d1.Value = new DateTime(now.Year, 4, 1); 
                else                                       d1.Value = new DateTime(now.Year, 7, 1); 
                d2.Value = d1.Value.AddMonths(3).AddDays(-1);
                break;

            case 15: 
                if      (now.Month >= 1 && now.Month <= 3) d1.Value = new DateTime(now.Year, 1, 1); 
                else if (now.Month >= 4 && now.Month <= 6) d1.Value = new DateTime(now.Year, 4, 1); 
                else if (now.Month >= 7 && now.Month <= 9) d1.Value = new DateTime(now.Year, 7, 1); 
                else                                       d1.Value = new DateTime(now.Year, 10, 1); 
                d2.Value = d1.Value.AddMonths(3).AddDays(-1);
                break;

            case 16: 
                if      (now.Month >= 1 && now.Month <= 3) d1.Value = new DateTime(now.Year, 4, 1); 
                else if (now.Month >= 4 && now.Month <= 6) d1.Value = new DateTime(now.Year, 7, 1); 
                else if (now.Month >= 7 && now.Month <= 9) d1.Value = new DateTime(now.Year, 10, 1); 
                else                                       d1.Value = new DateTime(now.Year+1, 1, 1); 
                d2.Value = d1.Value.AddMonths(3).AddDays(-1);
                break;

            // Months start on day 1 and end the day before the next month starts.
            case 36: d1.Value = new DateTime(now.Year, now.Month, 1).AddMonths(-2); 
                     d2.Value = d1.Value.AddMonths(1).AddDays(-1); break;

            case 20: d1.Value = new DateTime(now.Year, now.Month, 1).AddMonths(-1); 
                     d2.Value = d1.Value.AddMonths(1).AddDays(-1); break;
            
            case 18: d1.Value = new DateTime(now.Year, now.Month, 1); 
                     d2.Value = d1.Value.AddMonths(1).AddDays(-1); break;

            case 19: d1.Value = new DateTime(now.Year, now.Month, 1).AddMonths(1); 
                     d2.Value = d1.Value.AddMonths(1).AddDays(-1); break;

            case 23: d1.Value = Parser.Monday(now).AddDays(-7); 
                     d2.Value = d1.Value.AddDays(+6); break;

            case 21: d1.Value = Parser.Monday(now);
                     d2.Value = d1.Value.AddDays(+6); break;

            case 22: d1.Value = Parser.Monday(now).AddDays(+7); 
                     d2.Value = d1.Value.AddDays(+6); break;

            case 25: d1.Value = d2.Value = now.Date.AddDays(-1); break;
            case 24: d1.Value = d2.Value = now.Date; break;
            case 32: d1.Value = d2.Value = now.Date.AddDays(+1); break;
            case 33: d1.Value = d2.Value = now.Date.AddDays(+2); break;
            case 34: d1.Value = d2.Value = now.Date.AddDays(+3); break;
        }

        period.SelectedIndex = 0;
    }

    /// <summary>
    /// Fills a period list: a prompt entry with value 0 first, then the periods in groups separated
    /// by empty entries with value 0. Its codes are the ones the static Eval and Period handle.
    /// </summary>
    public static void Fill(DropDownList period, User user) {
        period.Items.Add(new ListItem(user.Join("", user.Dictionary[846], "..."), "0"));
        period.Items.Add(new ListItem("", "0"));
        period.Items.Add(new ListItem(user.Dictionary[511], "14"));
        period.Items.Add(new ListItem(user.Dictionary[979], "12"));
        period.Items.Add(new ListItem(user.Dictionary[652], "13"));
        period.Items.Add(new ListItem("", "0"));
        period.Items.Add(new ListItem(user.Dictionary[509], "35"));
        period.Items.Add(new ListItem(user.Dictionary[508], "17"));
        period.Items.Add(new ListItem(user.Dictionary[977], "15"));
        period.Items.Add(new ListItem(user.Dictionary[647], "16"));
        period.Items.Add(new ListItem("", "0"));
        period.Items.Add(new ListItem(user.Dictionary[506], "36"));
        period.Items.Add(new ListItem(user.Dictionary[505], "20"));
        period.Items.Add(new ListItem(user.Dictionary[976], "18"));
        period.Items.Add(new ListItem(user.Dictionary[644], "19"));
        period.Items.Add(new ListItem("", "0"));
        period.Items.Add(new ListItem(user.Dictionary[510], "23"));
        period.Items.Add(new ListItem(user.Dictionary[978], "21"));
        period.Items.Add(new ListItem(user.Dictionary[650], "22"));
        period.Items.Add(new ListItem("", "0"));
        period.Items.Add(new ListItem(user.Dictionary[1064], "25"));
        period.Items.Add(new ListItem(user.Dictionary[988], "24"));
        period.Items.Add(new ListItem(user.Dictionary[991], "32"));
        period.Items.Add(new ListItem(user.Dictionary[989], "33"));
        period.Items.Add(new ListItem(user.Dictionary[990], "34"));

        Controls.ddl_Init(period);
    }

    /// <summary>
    /// Adds the entries for one value to items[1], or for Sequences extends a run. The value is
    /// formatted first: a Double's point becomes a comma, a date becomes its year, and anything
    /// else becomes its plain text. An empty result adds nothing.
    /// </summary>
    bool InsertValue(DataRow column, object value) { 
        s = type == Type.Double? value.ToString().Replace(".", ",") : 
            (type == Type.Date && value is DateTime? ((DateTime) value).Year.ToString() : value.ToString() );

        if (s.Length == 0) return true;
        
        // The value counts as chosen when the stored choice ends with ch8 and this text, whatever
        // the code. Such a value gets the extra negation or comparison entries.
        active = Value(column).EndsWith(ch8 + s);

        // Sequences merge consecutive or repeated numbers into one run n1..n2. Example for 3, 4,
        // 5, 8 with none chosen: 3 opens a run, 4 and 5 extend it, and 8 closes "3..5" (value
        // "27"+ch8+"3:5") and opens a new run, which the caller closes as "8" (value "4"+ch8+"8").
        // A chosen number closes the open run and is listed alone with its comparisons.
        if (group == Group.Sequences) {
            n = Parser.ToInt32(value);
            if (active) {
                if (foo) {
                    InsertSequence();
                }
                foo = false;
                InsertNumber();
            }
            else {
                if (foo) {
                    if (n != n2 && n != n2+1) {
                        InsertSequence();
                        n1 = n;
                    }
                }
                else {
                    n1 = n;
                    foo = true;
                }
            }
            n2 = n;
        }
        else {
            switch (type) {
                case Type.Integer: 
                case Type.Double: InsertNumber(); break;

                case Type.Date:
                    // Dates list years: a dictionary word plus the year with code 10, and for the
                    // chosen year also its negation with code 11.
                    InsertItem(1, s2 = user.Join(" ", user.Dictionary[1062], s), "10"+ch8+s);
                    
                    if (active) {
                        InsertItem(1, "(! "+s2+")", "11"+ch8+s);
                    }
                    break;

                default: 
                    // Other values get a display text: translated for choice types, stripped of
                    // HTML tags when that leaves some text, and cut to 47 characters plus ... when
                    // over 50. The entry's value keeps the untouched text.
                    s2 = translate? user.Translate(s) : s;

                    if (s2.IndexOf('<') != -1) {
                        s3 = Html.RemoveTags(s2);
                        if (s3.Length != 0) {
                            s2 = s3;
                        }
                    }

                    if (s2.Length > 50) {
                        s2 = user.Join("", s2.Substring(0, 47), "...");
                    }

                    InsertItem(1, s2, "4"+ch8+s);

                    if (active) {
                        InsertItem(1, "(! "+s2+")", "5"+ch8+s);
                    }
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Creates the three lists on first use: index 0 holds fixed entries, 1 values and 2 date
    /// periods.
    /// </summary>
    void InsertItem(int index, string text, string value) {
        if (items == null) items = new ArrayList[3];
        if (items[index] == null) items[index] = new ArrayList();

        items[index].Add(new string[]{ text, value });
    }

    /// <summary>
    /// Writes the run n1..n2 as an equality entry when it holds one number, and as a range entry
    /// with code 27 otherwise.
    /// </summary>
    void InsertSequence() {
        if (n1 == n2) {
            InsertItem(1, n1.ToString(), "4"+ch8+n1);
        }
        else {
            InsertItem(1, n1.ToString() + ".." + n2, "27" + ch8 + n1 + ":" + n2);
        }
    }

    /// <summary>
    /// Lists s as equality. A chosen value also gets &lt; and &lt;= before it and not equal, &gt;=
    /// and &gt; after it, so six entries read in order around it.
    /// </summary>
    void InsertNumber() {
        if (active) {
            InsertItem(1, "(< "+s+")", "6"+ch8+s);
            InsertItem(1, "(<= "+s+")", "7"+ch8+s);
        }
     
        InsertItem(1, s, "4"+ch8+s);

        if (active) {
            InsertItem(1, "(! "+s+")", "5"+ch8+s);
            InsertItem(1, "(>= "+s+")", "8"+ch8+s);
            InsertItem(1, "(> "+s+")", "9"+ch8+s);
        }
    }

    /// <summary>
    /// Decides how to show an integer column whose largest value is max, given the drilled bucket
    /// from and rank. Small columns (max up to 100), a from without a rank, or rank 1 or 2 set a
    /// window se1..se2 of single values: from to from+9 for rank 1, from+99 otherwise, capped at
    /// max. Larger cases list buckets "30"+ch8+"start:rank" instead and leave se1 at -1. Negative
    /// arguments or a max of 0 or less change nothing.
    /// </summary>
    void CreateSeries(int from, int rank) {
        if (from < 0 || rank < 0 || max <= 0) {
            return;
        }

        // A from of 0 or beyond max starts at 1.
        if (from == 0 || from > max) {
            from = 1;
        }
        
        if (max <= 100 || (from != 1 && rank == 0) || (rank == 1 || rank == 2)) {
            if (from > max) {
                return;
            }

            n = from;
            // se1 and se2 only widen, so a second call extends the window rather than replacing
            // it.
            if (se1 == -1 || n < se1) se1 = n;

            n += (rank == 1)? 9 : 99;
            if (n > max) n = max;
            if (se2 == -1 || n > se2) se2 = n;
        }
        else {
            int step, max2, i;

            // Without a bucket, the rank starts at the digit count of max minus 1. For max 4500:
            // rank 3, step 1000, max2 5000, buckets 1.., 1000.., 2000.., 3000.., 4000..; with more
            // than two buckets the second pass returns. For max 150, rank 2 gives only 1.. and
            // 100.., so these are cleared; the pass with step 10 lists 1.., 10.., up to 140..,
            // then the single value 150, since 150 equals max2.
            if (from == 1 && rank == 0) { 
                rank = max.ToString().Length-1;
                step = Pow(rank);

                for (int C = 0; C < 2; C++) {
                    if (C == 1) {
                        if (items != null && items[1] != null) {
                            if (items[1].Count > 2) {
                                return;
                            }
                            else {
                                items[1].Clear();
                            }
                        }

                        rank--;
                        step /= 10;
                    }

                    max2 = (int) (Math.Ceiling((double)max/(double)step) * step);

                    n = from;
                    while (n < max2) {
                        InsertItem(1, n.ToString()+"..", "30" + ch8 + n + ":" + rank);
                        // Rounding down to tens turns the first step from 1 into a round start: 1
                        // + 1000 = 1001 becomes 1000.
                        n += step; n = (n/10)*10;
                    }

                    if (max == max2) {
                        InsertItem(1, max.ToString(), "4"+ch8+max);
                    }
                }
            }
            else {
                // Inside a drilled bucket of rank 3 or more. From 2000 with rank 3 spans 2000 to
                // below 3000, listed as the sub-buckets 2000.., 2100.., up to 2900.. of rank 2,
                // stopping once past max.
                step = Pow(rank);
                n = (from/step)*step; if (n == 0) n = 1;
                // The bucket starting at 1 ends one lower, so for rank 3 it spans 1 to 999 rather
                // than 1 to 1000.
                int n1 = n + step + ((n == 1)? -1 : 0);

                step = Pow(rank-1);
                while (n < n1 && n <= max) {
                    InsertItem(1, n.ToString()+"..", "30" + ch8 + n + ":" + (rank-1));
                    n += step; n = (n/10)*10;
                }

                // When only one sub-bucket fits, it is replaced by a drill one rank lower; from
                // rank 3 this reaches the window branch for rank 2.
                if (items != null && items[1] != null && items[1].Count == 1) {
                    items[1].Clear();
                    CreateSeries(from, rank-1);
                }
            }
        }
    }

    /// <summary>
    /// 10 to the power x by repeated multiplication; x of 0 or less gives 1.
    /// </summary>
    static int Pow(int x) {
        int n = 1;
        for (int C = 0; C < x; C++) {
            n *= 10;
        }
        return n;
    }
}

}
