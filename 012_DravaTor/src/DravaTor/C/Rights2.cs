/*
 * Builds HTML table rows for a rights summary page, shading rows alternately with two configurable
 * grid colours. The constructor reads both colours once, and every row-opening call flips between
 * them through the shared row counter `count`. Summary_Groups writes one row per group, listing
 * the login names of its members. rights writes a comma-separated list of matched group or user
 * names into a cell. Each row is opened with tr and closed with tr2, and the caller writes the
 * cell content in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;

namespace DravaTor.C
{
    class Rights2
    {
        /// <summary>
        /// Number of rows opened so far; its parity picks the background colour of the next row.
        /// </summary>
        int count = 0;

        string gridcolor1 = "250,250,250", gridcolor2 = "245,245,245";  //灰色

        public Rights2(DbConnection conn)
        {
            string s;
            string result;

            // A reply beginning with "OK\r\n" carries the colour after those 4 characters; any
            // other reply keeps the default.
            s = ExternalFunctions.ngef("DravaTor.GridColor1", new string[] {}, false, null, conn);
            if (s.StartsWith("OK\r\n"))
            {
                gridcolor1 = s.Substring(4);
            }

            result = ExternalFunctions.ngef("DravaTor.GridColor2", new string[] { }, false, null, conn);
            if (result.StartsWith("OK\r\n"))
            {
                gridcolor2 = result.Substring(4);
            }

            // Configured values and the defaults both pass through Parser.ToColor and
            // Parser.ToString, so they reach the style attribute in the same format.
            gridcolor1 = Parser.ToString(Parser.ToColor(gridcolor1));
            gridcolor2 = Parser.ToString(Parser.ToColor(gridcolor2));
        }

        public void Summary_Groups(StringBuilder sb, bool node, User user, DbConnection conn)
        {
            DataView userdv;
            DataTable dt;
            int tabs = 0;

            if (node)
            {
                // A blank spacer row goes in only when earlier rows exist, so a summary that
                // starts the page has no empty top row.
                if (this.count != 0)
                {
                    tr(sb); sb.Append("&nbsp;</td><td>&nbsp;"); tr2(sb); this.count++;
                }
                // The header row uses the Minus icon and dictionary entry 1021 in bold, and the
                // groups below it are indented one level (tabs = 1).
                tr(sb, Rights.Type.Minus, tabs, "<b>" + user.Dictionary[1021] + "</b>"); tr2(sb); tabs++;
            }

            // One query fetches every user-to-group assignment, sorted by login name; each group
            // then narrows it with RowFilter instead of running a query per group.
            userdv = Data.Get("SELECT susers.loginname, susers_rights.groupid FROM susers_rights INNER JOIN susers ON susers.id = susers_rights.userid ORDER BY susers.loginname", "", "loginname", conn);
            dt = Rights.Groups(user, conn);
            foreach (DataRow dr in dt.Rows)
            {
                tr(sb, Rights.Type.Single, tabs, dr["name"].ToString());

                    userdv.RowFilter = "groupid = " + dr["id"];
                    for (int j = 0; j < userdv.Count; j++)
                    {
                        if (j != 0) sb.Append(", ");
                        // Login names are HTML-encoded and joined with ", ", so a group whose
                        // filter matches no rows leaves its cell empty.
                        sb.Append(HttpUtility.HtmlEncode(Convert.ToString(userdv[j]["loginname"])));
                    }

                tr2(sb);
            }

            if (node) tabs--;

            userdv.Table.Dispose();
            userdv.Dispose();
            userdv = null;
            dt.Dispose();
            dt = null;
        }

        public void tr(StringBuilder sb)
        {
            sb.Append("<tr style=\"background-color: ");
            // Even counts take gridcolor1 and odd counts take gridcolor2, so rows 0, 1, 2 come out
            // colour 1, 2, 1.
            sb.Append((this.count % 2 == 0)? gridcolor1 : gridcolor2);
            sb.Append("\"><td>");
            this.count++;
        }

        public void tr2(StringBuilder sb)
        {
            sb.Append("</td></tr>");
        }

        public void tr(StringBuilder sb, Rights.Type type, int n, string name)
        {
            tr(sb, type, n, name, false, false);
        }

        public void tr(StringBuilder sb, Rights.Type type, int n, string name, bool bold, bool italic)
        {
            sb.Append("<tr style=\"background-color: ");
            sb.Append((this.count % 2 == 0) ? gridcolor1 : gridcolor2);
            sb.Append("\"><td style=\"padding-left:");
            // Each nesting level adds 21px to a 10px base; for example n = 2 gives 52px.
            sb.Append((10 + n * 21));
            sb.Append("px\" vAlign=\"top\">");
            this.count++;

            sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td class=\"td1\" vAlign=\"top\">");

            switch (type)
            {
                case Rights.Type.Single:
                    sb.Append("<img height=11 src=Images/Single.gif width=11>");
                    break;
                case Rights.Type.Minus:
                    sb.Append("<img height=11 src=Images/Minus.gif width=11>");
                    break;
            }

            sb.Append("</td><td class=td2>");

            if (bold) sb.Append("<b>");
            if (italic) sb.Append("<i>");
            sb.Append(name);
            if (italic) sb.Append("</i>");
            if (bold) sb.Append("</b>");

            // The row is left open in its third cell, and the caller appends the content and then
            // calls tr2.
            sb.Append("</td></tr></table></td><td class=td3>");
        }

        public void rights(StringBuilder sb, ArrayList value, Hashtable groupsusers, User user)
        {
            rights(sb, value, groupsusers, user, false, false);
        }

        public void rights(StringBuilder sb, ArrayList value, Hashtable groupsusers, User user, bool bold, bool italic)
        {
            if (bold) sb.Append("<b>");
            if (italic) sb.Append("<i>");

            bool first = true;
            foreach (string s in value)
            {
                // Keys with no row in groupsusers are skipped, so for the keys "3" and "9" with
                // only "3" found, just that one name is written.
                DataRow dr = Data.DataRow(groupsusers, s);
                if (dr != null)
                {
                    if (!first) sb.Append(", ");
                    sb.Append(dr["name"]);
                    first = false;
                }
            }
            // When no key matched, dictionary entry 670 is written in place of the list.
            if (first) sb.Append(user.Dictionary[670]);

            if (italic) sb.Append("</i>");
            if (bold) sb.Append("</b>");
        }
    }
}
