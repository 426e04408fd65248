/*
 * Builds a two-column detail table twice over, as HTML rows and as plain-text lines ending in
 * CRLF. Each Add method appends to both builders. Html wraps the rows in a style block and a
 * table, and Text returns the text lines.
 */
using System;
using System.Text;
using System.Web;
using DravaTor;

namespace DravaTor.C
{
    class DetailTable
    {
        private User user;
        private StringBuilder html = new StringBuilder();
        private StringBuilder text = new StringBuilder();

        public DetailTable(User user)
        {
            this.user = user;
        }

        /// <summary>
        /// Only the HTML builder is checked; every Add call writes to it, so both builders are
        /// empty together.
        /// </summary>
        public bool Empty
        {
            get { return html.Length == 0; }
        }

        public void AddHeader(string header)
        {
            html.Append("<tr><td colspan=2><nobr><b>");
            html.Append(header);
            html.Append("</b></nobr></td></tr>");

            text.Append(DravaTor.C.Html.RemoveTags(header)); text.Append("\r\n");
        }

        public void AddRow()
        {
            html.Append("<tr><td>&nbsp;</td><td>&nbsp;</td></tr>");

            text.Append("\r\n");
        }

        /// <summary>
        /// left goes into the HTML unencoded. right is HTML-encoded, with CRLF turned into
        /// &lt;br&gt;, only when encodeHtml is true; otherwise it is inserted as given.
        /// </summary>
        public void AddRow(string left, string right, bool encodeHtml)
        {
            html.Append("<tr><td vAlign=top class=dl>");
            html.Append("<nobr>");
            html.Append(left);
            html.Append("</nobr>");
            html.Append("</td><td vAlign=top class=dr>");
            html.Append(encodeHtml ? HttpUtility.HtmlEncode(right).Replace("\r\n", "<br>") : right);
            html.Append("</td></tr>");

            // The text line takes left and right unchanged; unlike the header, their tags are not
            // removed.
            text.Append(user.Join(": ", left, right));
            text.Append("\r\n");
        }

        /// <summary>
        /// Same as the other AddRow, plus inline style attributes; both style strings are inserted
        /// without encoding.
        /// </summary>
        public void AddRow(string left, string right, string leftStyle, string rightStyle, bool encodeHtml)
        {
            html.Append("<tr><td vAlign=top class=dl style=\"");
            html.Append(leftStyle);
            html.Append("\">");
            html.Append("<nobr>");
            html.Append(left);
            html.Append("</nobr>");
            html.Append("</td><td vAlign=top class=dr style=\"");
            html.Append(rightStyle);
            html.Append("\">");
            html.Append(encodeHtml ? HttpUtility.HtmlEncode(right).Replace("\r\n", "<br>") : right);
            html.Append("</td></tr>");

            text.Append(user.Join(": ", left, right));
            text.Append("\r\n");
        }

        public string Html()
        {
            StringBuilder result = new StringBuilder();
            // Font family and size come from CSS with a null argument; the .dl and .dr classes
            // style the label and value cells.
            result.Append("<style type=text/css>p { margin: 0px; } td { font-family: ");
            result.Append(CSS.FontFamily(null));
            result.Append("; font-size: ");
            result.Append(CSS.FontSize(null));
            result.Append("; color: #333333; } .dl { font-weight: bold; background-color: #f7f7f7; text-align: right; padding-top: 3px; padding-bottom: 3px; padding-right: 6px; padding-left: 10px; } " +
                ".dr { padding-top: 3px; padding-bottom: 3px; padding-right: 10px; padding-left: 6px; }</style><table cellSpacing=\"0\" cellPadding=\"0\">");
            result.Append(html.ToString());
            result.Append("</table>");
            return result.ToString();
        }

        public string Text()
        {
            return text.ToString();
        }
    }
}
