/*
 * Builds one mail body in two forms. Add appends a label/value row to an HTML table and a "label:
 * value" line to a plain-text buffer. Html and Text then wrap these with Header and Footer, and
 * Html also adds Hyperlinks.
 */
using System;
using System.Collections;
using System.Text;

namespace DravaTor.C
{
  internal class MailBody
  {
    private User user;
    private StringBuilder html = new StringBuilder();
    private StringBuilder text = new StringBuilder();

    public string Header = "";
    public string Footer = "";
    public ArrayList Hyperlinks = null;

    public MailBody(User user)
    {
      this.user = user;
    }

    /// <summary>
    /// left and right go into the HTML unescaped, so callers pass ready markup. The text form
    /// strips tags and decodes entities from the same values.
    /// </summary>
    public void Add(string left, string right)
    {
      html.Append("\r\n");
      html.Append("<tr><td valign=\"top\" style=\"background-color: #f7f7f7; text-align: right; padding: 3px 6px 3px 10px;\"><b><nobr>");
      html.Append(left);
      html.Append("</nobr></b></td><td valign=\"top\" style=\"padding: 3px 10px 3px 6px;\">");
      html.Append(right);
      html.Append("</td></tr>");


      text.Append("\r\n");
      text.Append(user.Join(": ", new object[] { PlainText(left), PlainText(right) }));
    }
    /// <summary>
    /// When color is null, no bordered div is drawn. Spacer rows appear only between sections that
    /// are not empty. CRLF in Header and Footer becomes &lt;br&gt;.
    /// </summary>
    public string Html(string color)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      sb.Append("<style type=text/css>p { margin: 0px; } ul { margin: 0px 0px 0px 16px; padding: 0px; } ol { margin: 0px 0px 0px 22px; padding: 0px; } td { font-family: ");
      sb.Append(CSS.FontFamily(null));
      sb.Append("; font-size: ");
      sb.Append(CSS.FontSize((DbConnection)null));
      sb.Append("; color: #333333; }</style>\r\n");

      if (color != null)
      {
        sb.Append("<div style=\"border-left:");
        sb.Append(color);
        sb.Append(" 10px solid;padding-left:10px\">\r\n");
      }

      sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\">\r\n");
      if (Header.Length != 0)
      {
        sb.Append("<tr><td>");
        sb.Append(Header.Replace("\r\n", "<br>"));
        sb.Append("</td></tr>\r\n");

        if (html.Length != 0) sb.Append("<tr><td>&nbsp;</td></tr>\r\n");
      }
      if (html.Length != 0)
      {
        sb.Append("<tr><td><table cellSpacing=\"0\" cellPadding=\"3\" border=\"0\">");
        sb.Append(html.ToString());
        sb.Append("</table></td></tr>\r\n");
      }

      if (Footer.Length != 0)
      {
        sb.Append("<tr><td>&nbsp;</td></tr>\r\n");
        sb.Append("<tr><td>");
        sb.Append(Footer.Replace("\r\n", "<br>"));
        sb.Append("</td></tr>\r\n");
      }

      if (Hyperlinks != null && Hyperlinks.Count != 0)
      {
        sb.Append("<tr><td>&nbsp;</td></tr>\r\n");
        foreach (string hyperlink in Hyperlinks)
        {
          sb.Append("<tr><td>");
          sb.Append(hyperlink);
          sb.Append("</td></tr>\r\n");
        }
      }

      sb.Append("</table>\r\n");

      if (color != null)
      {
        sb.Append("</div>\r\n");
      }

      return sb.ToString();
    }
    /// <summary>
    /// Hyperlinks are not included in the plain-text form. Header and Footer are converted with
    /// PlainText, while rows were already converted in Add.
    /// </summary>
    public string Text()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      if (Header.Length != 0)
      {
        sb.Append(PlainText(Header));
        if (text.Length != 0) sb.Append("\r\n");
      }
      if (text.Length != 0)
      {
        sb.Append(text.ToString());
      }

      if (Footer.Length != 0)
      {
        sb.Append("\r\n\r\n");
        sb.Append(PlainText(Footer));
      }

      return sb.ToString();
    }
    /// <summary>
    /// Tags are removed before entities are decoded, so an encoded &amp;lt;b&amp;gt; comes out as
    /// the literal text &lt;b&gt;.
    /// </summary>
    private string PlainText(string value)
    {
      return System.Web.HttpUtility.HtmlDecode(DravaTor.C.Html.RemoveTags(value));
    }
  }
}
