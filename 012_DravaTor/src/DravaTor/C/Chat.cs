/*
 * Builds one table cell of chat controls for a target: a message icon that opens a comment window
 * and, for form 1, a history icon that opens a chat page for the current user and the target. An
 * icon the target may not use is dimmed and left without a link, so each anchor is opened and
 * closed under the same condition.
 */
using System.Text;

namespace DravaTor.C
{
    public class Chat
    {
    public static string Controls(int form, int id, bool denyopen, User user)
    {
        // True only for form 1 with id 2 or the viewer's own ID. For example, form 1 with id equal
        // to user.ID gives a dimmed, unlinked message icon.
        bool sender = form == 1 && (id == 2 || id == user.ID); // nemozem poslat spravu sam sebe ani supportu
        StringBuilder html = new StringBuilder();

        html.Append("<td><nobr>");

        if (!sender)
        {
            html.Append("<a href=\"javascript:\" onclick=\"cancelBubble2(event); ");
            // Form 1 passes the target as id with an empty loginname; other forms pass it as id2.
            html.Append(DravaTor.C.Client.Open(form == 1 ? "RichComment.aspx?id=" + id + "&loginname=" : "RichComment.aspx?id2=" + id));
            html.Append(" return false;\">");
        }
        // denyopen only decides whether a space precedes the icon; the link above is still
        // written.
        if (!denyopen)
        {
            html.Append("&nbsp;");
        }
        html.Append("<img src=\"Images/Message2.gif\" width=\"16\" height=\"12\" border=\"0\" title=\"");
        html.Append(user.Join("", user.Dictionary[1116], "..."));
        html.Append("\"");
        if (sender) // posielatel nemoze otvorit okno na poslanie spravy
        {
            html.Append(" style=\"");
            html.Append(DomLib.IsIE ? "filter:alpha(opacity=20);" : "opacity:0.2;");
            html.Append("\"");
        }
        html.Append(">");
        if (!sender)
        {
            html.Append("</a>");
        }

        if (form == 1)
        {
            html.Append("&nbsp;");
            // id 2 gets no history link, matching the dimmed icon below.
            if (id != 2)
            {
                html.Append("<a href=\"javascript:\" onclick=\"cancelBubble2(event); var o = window.open('Chat.aspx?u1=");
                html.Append(user.ID);
                html.Append("&amp;u2=");
                html.Append(id);
                html.Append("'); if (o != null) o.focus(); return false;\">");
            }
            html.Append("<img src=\"Images/History2.gif\" width=\"16\" height=\"12\" border=\"0\" title=\"");
            html.Append(user.Join("", user.Dictionary[1117], "..."));
            html.Append("\"");
            if (id == 2) // support nema historiu
            {
                html.Append(" style=\"");
                html.Append(DomLib.IsIE ? "filter:alpha(opacity=20);" : "opacity:0.2;");
                html.Append("\"");
            }
            html.Append(">");
            if (id != 2)
            {
                html.Append("</a>");
            }
        }

        html.Append("</nobr></td>");

        return html.ToString();
    }
    }
}
