/*
 * Builds HTML fragments and inline JavaScript strings for help icons, hover tooltips, click menus
 * and collapsible titles, and either returns them as strings or appends them to a StringBuilder.
 * The tooltip handlers call the client-side domTT_activate only once docready is true. Text passes
 * through Client.Text before it is placed inside single-quoted script literals.
 * OnMouseOver_Updatable and UpdateOpener work as a pair: UpdateOpener, run in a child window,
 * stores new text on the opener's element, and OnMouseOver_Updatable then uses that text in place
 * of its own.
 */
using System;
using System.Text;
using System.Web.UI.HtmlControls;

namespace DravaTor
{
	namespace C {
		internal class ToolTip
		{
			public static string HelpIcon(string title, string cursor, string onclick)
			{
				StringBuilder sb = new StringBuilder();
				HelpIcon(sb, title, cursor, onclick);
				return sb.ToString();
			}

			public static void HelpIcon(StringBuilder sb, string title, string cursor, string onclick)
			{
				sb.Append("<img src=\"");
				sb.Append(System.Config.Dots2Root);
				sb.Append("Images/Help.gif\" width=\"20\" height=\"13\" border=\"0\" align=\"");
				sb.Append(DomLib.IsOpera ? "absmiddle" : "texttop");
				sb.Append("\"");
				// Each attribute is written only when its argument is non-null. Only the title has
				// its double quotes replaced by &quot;; cursor and onclick are inserted unchanged.
				if (title != null)
				{
					sb.Append(" title=\"");
					sb.Append(title.Replace("\"", "&quot;"));
					sb.Append("\"");
				}

				if (cursor != null)
				{
					sb.Append(" style=\"cursor:");
					sb.Append(cursor);
					sb.Append("\"");
				}

				if (onclick != null)
				{
					sb.Append(" onclick=\"");
					sb.Append(onclick);
					sb.Append("\"");
				}

				sb.Append(">");
			}

			public static string OnMouseOver(string value)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("if (docready) domTT_activate(this, event, 'content', '");
				sb.Append(DravaTor.C.Client.Text(value));
				sb.Append("', 'styleClass', 'domTT_Classic', 'maxWidth', 400);");
				return sb.ToString();
			}

			public static string OnMouseOver_Updatable(string value)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("if (docready) domTT_activate(this, event, 'content', this.updateTooltip != null ? this.updateTooltip : '");
				sb.Append(DravaTor.C.Client.Text(value));
				sb.Append("', 'styleClass', 'domTT_Classic', 'maxWidth', 400, 'closeAction', 'destroy');");
				return sb.ToString();
			}

			public static string UpdateOpener(string id, string value)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("opener.document.getElementById('");
				sb.Append(id);
				sb.Append("').updateTooltip = '");
				sb.Append(DravaTor.C.Client.Text(value));
				sb.Append("';");
				return sb.ToString();
			}

			public static string OnMouseOver(string caption, string value)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("if (docready) domTT_activate(this, event, 'caption', '");
				sb.Append(DravaTor.C.Client.Text(caption));
				sb.Append("', 'content', '");
				sb.Append(DravaTor.C.Client.Text(value));
				sb.Append("', 'maxWidth', 700);");
				return sb.ToString();
			}

			/// <summary>
			/// The value is placed as is between the tags of a full-width grey table, and the
			/// result is shown through the captioned overload with maxWidth 700.
			/// </summary>
			public static string OnMouseOver_Detail(string caption, string value)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<table cellSpacing=0 cellPadding=0 bgColor=#f1f1f1 width=100%>");
				sb.Append(value);
				sb.Append("</table>");
				return OnMouseOver(caption, sb.ToString());
			}

			public static string OnClick(HtmlGenericControl div, int y)
			{
				StringBuilder sb = new StringBuilder();
				// Toggles a menu. If the tooltip whose id is held in the client-side menuId is
				// active, it is closed; otherwise the div's content opens as a velcro tooltip and
				// its id is stored in menuId.
				sb.Append("if (domTT_isActive(menuId)) domTT_deactivate(menuId); else menuId = domTT_activate(this, event, 'content', ");
				sb.Append(Client.ID(div));
				sb.Append(", 'caption', false, 'type', 'velcro', 'clearMouse', false");
				// A y of 0 places the menu at fixed offsets from the pointer. Any other y gives an
				// absolute position: x is scrollLeft2() plus the pointer x minus 12, and y is the
				// value passed.
				if (y == 0)
				{
					sb.Append(", 'offsetX', -12, 'offsetY', -20");
				}
				else
				{
					sb.Append(", 'x', scrollLeft2() + event.clientX - 12, 'y', ");
					sb.Append(y);
				}
				sb.Append(", 'styleClass', 'domTT_Tools');");
				return sb.ToString();
			}

			/// <summary>
			/// Builds a two-cell header in which the text link and the down-arrow image both toggle
			/// the display of the element named by clientID, or of its second row when table is
			/// true. classPostfix selects the CSS classes and the arrow image variant.
			/// </summary>
			public static string Title(string value, string classPostfix, string clientID, bool table)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" border=\"0\"><tr><td class=\"MenuTitleTD");
				sb.Append(classPostfix);
				sb.Append("\" width=\"100%\"><a href=\"javascript:\" class=\"lb2");
				sb.Append(classPostfix);
				sb.Append("\" onclick=\"var o = ");
				sb.Append(clientID);
				sb.Append("; o.");
				if (table)
				{
					sb.Append("rows[1].");
				}
				sb.Append("style.display = jsDisplay(o.");
				if (table)
				{
					sb.Append("rows[1].");
				}
				sb.Append("style.display == 'none');\">");
				sb.Append(value);
				sb.Append("</a></td><td class=\"MenuTitleTD");
				sb.Append(classPostfix);
				sb.Append("\" vAlign=\"top\"><a href=\"javascript:\" onclick=\"var o = ");
				sb.Append(clientID);
				sb.Append("; o.");
				if (table)
				{
					sb.Append("rows[1].");
				}
				sb.Append("style.display = jsDisplay(o.");
				if (table)
				{
					sb.Append("rows[1].");
				}
				sb.Append("style.display == 'none');\"><img src=\"Images/Down");
				sb.Append(classPostfix);
				sb.Append(".bmp\" width=\"14\" height=\"12\" border=\"0\"></a></td></tr></table>");
				return sb.ToString();
			}
		}
	}
}
