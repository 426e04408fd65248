/*
 * Renders a record's detail view as HTML table rows, one per listed column. The title is the
 * Details text, joined with the formatted value of a title column. Values are formatted through
 * Parser2.FormatValue with the form info from Parser2.GetInfo. Empty values are hidden, and Space
 * columns become blank separator rows.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

namespace DravaTor.C
{
    class Details
    {
        private string title;
        private StringBuilder text = new StringBuilder();

        public Details(QueryBuilder qb, DataRow row, ColumnInfo tci, ArrayList columns, bool history, bool created, bool maxwidth, TreePickerInfo tpi, User user, DbConnection conn)
        {
            // With no columns, the title stays null and the text stays empty, even when a row and
            // a title column are given.
            if (columns == null || columns.Count == 0) {
                return;
            }

            title = user.Dictionary[283]; //Details

            Parser2.Info qp;
            bool firstspace = true; string name; string val;
            // The title value is added only when the title column exists in the row; column id 1
            // shows the raw id.
            if (tci != null && tci.ID != 0 && row.Table.Columns.Contains(tci.Alias)) {
                qp = Parser2.GetInfo(qb, row, tci);
                title = user.Join(" - ", title, tci.ID == 1 ? row["id"] : Parser2.FormatValue(Parser2.ValueStyle.Detail, row[tci.Alias].ToString(), qp.Form, qp.ID, qp.Owner, tci.ID, user.Translate(tci.Name), tci.DbName, tci.Type, tci.Validation, tci.Symbol, tci.ReadOnly, tci.Hidden, tci.DayPrefix, tci.Time, tci.WeekNumber, tci.EditMode, tci.Default, tci.Visible, qp.AllowModify, true, false, history, created, false, tpi, tci.AllowChanges, user, conn));
            }
            for (int i = 0; i < columns.Count; i++) {
                DataRow row2 = (DataRow)columns[i];
                string type = row2["type"].ToString();
                // Space rows collapse. firstspace is true at the start and after an emitted Space;
                // in that state a Space gets an empty value and is skipped. Example: Space, A,
                // Space, Space, B emits A, one blank row, B.
                if (type == "Space") {
                    name = "&nbsp;";
                    val = (firstspace) ? "" : "&nbsp;";
                } else {
                    qp = Parser2.GetInfo(qb.FormInfo, qb, row, row2);
                    name = row2["name"].ToString();
                    // The value is read from the record through the column's alias, not its
                    // dbname.
                    val = Parser2.FormatValue(Parser2.ValueStyle.Detail, row[row2["alias"].ToString()].ToString(), qp.Form, qp.ID, qp.Owner, (int)row2["columnid"], row2["name"].ToString(), row2["dbname"].ToString(), type, row2["validation"].ToString(), row2["symbol"].ToString(), Parser.ToBool(row2["readonly"]), Parser.ToBool(row2["hidden"]), Parser.ToBool(row2["dayprefix"]), Parser.ToBool(row2["time"]), Parser.ToBool(row2["pdf"]), Parser.ToBool(row2["editmode"]), row2["def"].ToString(), Parser.ToBool(row2["visible"]), qp.AllowModify, true, false, history, created, false, tpi, Parser.ToBool(row2["allowchanges"]), user, conn);
                }
                // && binds before ||: empty values and the empty span are hidden, while CheckBox
                // columns are shown whatever their value.
                if (val != "" && val != "<span id=0></span>" || type == "CheckBox") {
                    text.Append("<tr><td vAlign=top class=dl>");
                    text.Append("<nobr>");
                    text.Append(name);
                    text.Append("</nobr>");
                    text.Append("</td><td vAlign=top class=dr");
                    if (maxwidth) {
                        text.Append(" width=100%");
                    }
                    text.Append(">");
                    text.Append(val);
                    text.Append("</td></tr>");
                    firstspace = (type == "Space");
                }
            }
        }

        public string Title
        {
            get { return title; }
        }

        public string Text
        {
            get { return text.ToString(); }
        }
    }
}
