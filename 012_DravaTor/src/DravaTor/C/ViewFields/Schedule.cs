/*
 * Builds display rows for planner and timetable view fields. Template creates the table schema for
 * a type. Row turns one DataView record into a new row of that table: it normalises the start and
 * end times, wraps the formatted grid columns in an HTML link or span, and fills the type-specific
 * columns. Row writes columns by name, so all must come from Template with the same type. The
 * caller must add the returned row, because NewRow does not attach it to the table.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class Schedule
    {
        /// <summary>
        /// Any type other than "Planner" or "TimeTable" gets only the four common columns.
        /// </summary>
        public static DataTable Template(string type)
        {
            DataTable T = new DataTable();

            // common columns
            T.Columns.Add("from", typeof(DateTime));
            T.Columns.Add("to", typeof(DateTime));
            T.Columns.Add("text");
            T.Columns.Add("color");

            // type specific ones
            if (type == "Planner")
            {
                T.Columns.Add("id", typeof(int));
                T.Columns.Add("caption");
                T.Columns.Add("mouseover");
                T.Columns.Add("resource");
            }
            else if (type == "TimeTable")
            {
                T.Columns.Add("id", typeof(int));
                T.Columns.Add("title");
            }

            return T;
        }

        /// <summary>
        /// alias gives the source columns: 0 is the start, 1 the end, 2 the caption or title, and 3
        /// the resource. Planner needs four entries and TimeTable three, and view must have an
        /// integer id column.
        /// </summary>
        public static DataRow Row(Page page, int vfid, string type, bool day, DataView view, int i, DataTable all, string[] alias, string idalias, bool active, bool denyopen, string color, bool titleTime, bool highlightToday, QueryBuilder qb, ArrayList GridColumns, ArrayList DetailColumns, User user, DbConnection conn)
        {
            bool planner = type == "Planner";
            bool timetable = type == "TimeTable";

            int id = (int)view[i]["id"];
            DateTime from = (DateTime)view[i][alias[0]];
            // Without an end value, a Planner entry ends at midnight of its start day and any
            // other entry ends at its start; to2 keeps the end before the midnight adjustment
            // below.
            DateTime to = planner ? from.Date : from;
            DateTime to2 = to;

            if (view[i][alias[1]].ToString().Length != 0)
            {
                to = to2 = (DateTime)view[i][alias[1]];

                // Reversed ranges are swapped: a start of 10:00 with an end of 08:00 gives from
                // 08:00, to 10:00 and to2 10:00.
                if (to < from)
                {
                    to = from;
                    from = to2;
                    to2 = to;
                }
            }

            DateTime from_target = from;
            if (planner)
            {
                // In day mode a Planner entry starting at exactly 00:00 is placed at 00:00:01.
                // Only hour and minute are checked, and from itself stays unchanged for the texts.
                if (day && from.Hour==0 && from.Minute==0)
                    from_target = new DateTime(from.Year, from.Month, from.Day, 0, 0, 1);
            }

            // An end at 00:00 moves to the next midnight for Planner, so an entry with no end
            // spans its whole start day. For other types it moves to 23:59 of the same day.
            if (to.Hour == 0 && to.Minute == 0)
                to = planner ? to.AddDays(1) : new DateTime(to.Year, to.Month, to.Day, 23, 59, 0);


            Details D = active ? new Details(qb, view[i].Row, null, DetailColumns, false, false, true, null, user, conn) : null;

            // header
            StringBuilder Sb = new StringBuilder();

            // Non-Planner types wrap the grid text in a span when opening is denied. Otherwise
            // they use a link to the record's form with vfdate set to vfid, which goes through
            // jsSaveForm on a Form page and jsWait elsewhere.
            if (!planner)
            {
                if (denyopen)
                {
                    Sb.Append("<span");
                    if (D!=null && D.Text.Length!=0)
                        Sb.Append(" style=\"cursor:help\"");
                }
                else
                {
                    Sb.Append("<a href=\"javascript:\" onclick=\"var url = '");
                    Sb.Append(FormPath.Url(qb.FormInfo.ID, id));
                    Sb.Append("' + scrollUrl2() + '&vfdate=");
                    Sb.Append(vfid);
                    Sb.Append("'; return ");
                    if (page is Form)
                        Sb.Append("jsSaveForm(url, event);");
                    else
                    {
                        Sb.Append("jsWait(url, '");
                        Sb.Append(DravaTor.C.Client.Text(user.Dictionary[734]));
                        Sb.Append("');");
                    }
                    Sb.Append("\"");
                }

                if (D != null && D.Text.Length != 0)
                {
                    Sb.Append(" onmouseover=\"");
                    // The tooltip shows one value when from equals the adjusted to, and otherwise
                    // shows from and to2; " 00:00" is removed from the text.
                    Sb.Append(ToolTip.OnMouseOver_Detail(DravaTor.C.Html.InNobr((from == to ? user.FormatDateTime(from) : user.FormatDateTime(from) + " - " + user.FormatDateTime(to2)).Replace(" 00:00", "")), D.Text));
                    Sb.Append("\"");
                }

                Sb.Append(">");
            }

            // An entry counts as covering today when it starts on or before today and ends after
            // today's midnight.
            bool highlight = highlightToday && from.Date <= DateTime.Today && to > DateTime.Today;
            bool printed = false;
            bool lastnumber = false;

            for (int j = 0; j < GridColumns.Count; j++)
            {
                string Text = Parser2.FormatValue(Parser2.ValueStyle.Detail, qb, view[i].Row, (DataRow)GridColumns[j], user, conn);
                // Empty values and the "<span id=0></span>" placeholder are skipped. Printed
                // values are joined by ", ", or by a space alone when the column just before
                // started with "<input". lastnumber is updated for every column, including skipped
                // ones.
                if (Text.Length != 0 && Text!="<span id=0></span>")
                {
                    if (printed)
                    {
                        if (!lastnumber)
                            Sb.Append(",");
                        Sb.Append(" ");
                    }
                    else if (highlight)
                        Sb.Append("<b>");

                    Sb.Append(Text);
                    printed = true;
                }

                lastnumber = Text.StartsWith("<input");
            }

            // For a highlighted entry, bold opens before the first printed value and closes after
            // the last.
            if (printed)
            {
                if (highlight)
                    Sb.Append("</b>");
            }

            if (!printed)
            {
                // A timetable entry with no printed text gets an empty full-width block, 12 px
                // high when DomLib.IsIE is true and 14 px otherwise, carrying the help or hand
                // cursor.
                if (timetable)
                {
                    Sb.Append("<div style=\"width:100%;height:" + (DomLib.IsIE ? 12 : 14) + "px;");

                    if (denyopen)
                    {
                        if (D != null && D.Text.Length != 0)
                            Sb.Append("cursor:help;");
                    }
                    else
                        Sb.Append("cursor:" + DomLib.Hand + ";");

                    Sb.Append("\"></div>");
                }
            }

            if (!planner)
                Sb.Append(denyopen ? "</span>" : "</a>");

            // commons
            DataRow R = all.NewRow();

            R["from"] = from_target;
            R["to"] = to;
            R["text"] = Sb.ToString();
            // A non-empty value in the query's color column wins over the color parameter. Planner
            // keeps it as text, while other types pass it through Parser.ToColor and
            // Parser.ToString.
            R["color"] = qb.ColorColumnInfo.ID != 0 && view[i][qb.ColorColumnInfo.Alias].ToString().Length != 0 ? planner ? view[i][qb.ColorColumnInfo.Alias].ToString() : Parser.ToString(Parser.ToColor(view[i][qb.ColorColumnInfo.Alias].ToString())) : color;

            if (planner)
            {
                R["id"] = id;

                string caption = view[i][alias[2]].ToString();

                if (idalias != null)
                {
                    // When an id column is given, "ngef2(x)" becomes "ngef(x, id)" and "ngefx2(x)"
                    // becomes "ngefx(x, id)" before evaluation. For example, "ngef2(abc)" with id
                    // 42 takes Substring(6, 3) and gives "ngef(abc, 42)".
                    if (caption.StartsWith("ngef2(") && caption.EndsWith(")"))
                    {
                        caption = "ngef(" + caption.Substring(6, caption.Length - 7) + ", " + Parser.ToInt32(view[i][idalias]) + ")";
                        StringAnalyzer.Eval(ref caption, null, null, null, null, null, false, false, user, conn);
                    }
                    else if (caption.StartsWith("ngefx2(") && caption.EndsWith(")"))
                    {
                        caption = "ngefx(" + caption.Substring(7, caption.Length - 8) + ", " + Parser.ToInt32(view[i][idalias]) + ")";
                        StringAnalyzer.Eval(ref caption, null, null, null, null, null, false, false, user, conn);
                    }
                }

                if (titleTime)
                {
                    // Times are prefixed only when the start or the original end has a non-zero
                    // hour or minute; 09:30 to 11:00 gives "09:30 - 11:00 caption".
                    if (from.Hour != 0 || from.Minute != 0 || to2.Hour != 0 || to2.Minute != 0)
                        caption = from.ToString("HH:mm") + " - " + to2.ToString("HH:mm") + " " + caption;
                }

                Sb = new StringBuilder();

                // When opening is denied, the caption is plain text, or an empty block when blank.
                // Otherwise it is a link that always uses jsWait and handles onmousedown with
                // cancelBubble2.
                if (denyopen)
                {
                    if (caption.Length == 0)
                        Sb.Append("<div style=\"width:100%;height:" + (DomLib.IsIE ? 12 : 14) + "px;\"></div>");
                    else
                    {
                        if (highlight)
                            Sb.Append("<b>");
                        Sb.Append(caption);
                        if (highlight)
                            Sb.Append("</b>");
                    }
                }
                else
                {
                    Sb.Append("<a href=\"javascript:\" onclick=\"return jsWait('");
                    Sb.Append(FormPath.Url(qb.FormInfo.ID, id));
                    Sb.Append("' + scrollUrl2() + '&vfdate=");
                    Sb.Append(vfid);
                    Sb.Append("', '");
                    Sb.Append(DravaTor.C.Client.Text(user.Dictionary[734]));
                    Sb.Append("');\" onmousedown=\"cancelBubble2(event)\">");
                    if (caption.Length == 0)
                        Sb.Append("<div style=\"width:100%;height:" + (DomLib.IsIE ? 12 : 14) + "px;cursor:" + DomLib.Hand + ";\"></div>");
                    else
                    {
                        if (highlight)
                            Sb.Append("<b>");
                        Sb.Append(caption);
                        if (highlight)
                            Sb.Append("</b>");
                    }
                    Sb.Append("</a>");
                }

                R["caption"] = Sb.ToString();

                if (D != null && D.Text.Length != 0)
                {
                    // Undoing the next-midnight shift makes a whole-day entry compare equal to its
                    // start: a 00:00 start with no end gets to back at that same 00:00, so one
                    // date is shown.
                    if (to.Hour == 0 && to.Minute == 0)
                        to = to.AddDays(-1);
                    R["mouseover"] = ToolTip.OnMouseOver_Detail(DravaTor.C.Html.InNobr((from == to ? user.FormatDateTime(from) : user.FormatDateTime(from) + " - " + user.FormatDateTime(to2)).Replace(" 00:00", "")), D.Text);
                }

                if (alias[3] != null)
                    R["resource"] = view[i][alias[3]];
            }
            else if (timetable)
            {
                R["id"] = id;

                if (alias[2] != null)
                    R["title"] = view[i][alias[2]];
            }

            // exit
            return R;
        }
    }
}
