/*
 * Builds the HTML for form controls as table rows of four cells (spacer, label, value and help),
 * and also defines the HTML column type stored in scolumns. The static methods must run in order:
 * BeginTable, BeginLabel, label text, BeginValue, value, BeginHelp, help text, EndRow, EndTable,
 * since each closes the tags the previous one opened. Control runs exactly this sequence. The
 * counters CTIndex and control_index on ExtendedColumnInfo are advanced here so that each
 * generated element id differs from the earlier ones.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

namespace DravaTor.C.Columns
{
	internal class HTML
	{
		public static void BeginTable(StringBuilder sb, ExtendedColumnInfo eci, bool extend)
		{
			// Incremented before use, so the table ids run CT1, CT2 and so on. With extend set,
			// the id is also recorded through SaveControl.
			eci.CTIndex++;
			if (extend)
				eci.SaveControl(-1, "CT" + eci.CTIndex);
			sb.Append("<table id=\"CT");
			sb.Append(eci.CTIndex);
			sb.Append("\" cellSpacing=\"0\" cellPadding=\"0\"><tr><td");
			if (eci.OpenTab)
				sb.Append(" class=\"ft\"");
			if (eci.adminmode)
				sb.Append(" style=\"padding-right: 10px;\"");
			// The 1x1 images set fixed minimum widths for the label and value columns from
			// eci.max[0] and eci.max[1].
			sb.Append("><img src=\"Images/1x1.gif\" width=\"1\" height=\"1\"></td><td class=\"fl\"><img src=\"Images/1x1.gif\" width=\"");
			sb.Append(eci.max[0]);
			sb.Append("\" height=\"1\"></td><td><img src=\"Images/1x1.gif\" width=\"");
			sb.Append(eci.max[1]);
			sb.Append("\" height=\"1\"></td><td");
			if (eci.InfoColumn)
				sb.Append(" class=\"fr\"");
			sb.Append("><img src=\"Images/1x1.gif\" width=\"1\" height=\"1\"></td></tr>");
		}
		public static void BeginLabel(StringBuilder sb, ExtendedColumnInfo eci)
		{
			sb.Append("<tr><td");
			if (eci.OpenTab)
				sb.Append(" class=\"ft\"");
			sb.Append(" style=\"");
			if (eci.adminmode)
				sb.Append("padding-right: 10px;");
			sb.Append("padding-top: 4px;\" vAlign=\"top\">");
			if (eci.adminmode)
				sb.Append("<img src=\"Images/1x1.gif\" width=\"13\" height=\"12\">");
			sb.Append("</td><td class=\"flt\"><label>");
		}
		public static void BeginValue(StringBuilder sb, bool margintop, bool marginbottom)
		{
			sb.Append("</label></td><td style=\"padding-left: 4px;");
			if (margintop)
				sb.Append("padding-top: 4px;");
			if (marginbottom)
				sb.Append("padding-bottom: 4px;");
			sb.Append("\" vAlign=\"top\">");
		}
		public static void BeginHelp(StringBuilder sb, ExtendedColumnInfo eci)
		{
			sb.Append("</td><td");
			if (eci.InfoColumn)
				sb.Append(" class=\"fr\"");
			sb.Append(" style=\"padding-right: 4px; padding-left: 4px; padding-top: 4px; font-style: italic;\" vAlign=\"top\" width=\"100%\">");
		}
		public static void EndRow(StringBuilder sb)
		{
			sb.Append("</td></tr>");
		}
		public static void EndTable(StringBuilder sb)
		{
			sb.Append("</table>");
		}
		public static string Control(object left, object middle, object right, ExtendedColumnInfo eci)
		{
			StringBuilder sb = new StringBuilder();
			BeginTable(sb, eci, true);
			BeginLabel(sb, eci);
			sb.Append(eci.user.Translate(left));
			BeginValue(sb, false, false);
			sb.Append(middle);
			BeginHelp(sb, eci);
			string s = eci.user.Translate(right.ToString());
			// Drops a trailing period only when it is the sole period in the text and the text
			// does not end with "apod." or "atd.". For example, "Enter the name." loses its
			// period, while "Name, e.g. town." or any text holding "..." stays as it is.
			if (s.EndsWith(".") && s.IndexOf('.') == s.Length - 1 && !s.EndsWith("apod.") && !s.EndsWith("atd."))
				s = s.Substring(0, s.Length - 1);
			eci.user.FormatPlainText(ref s);
			// A "...<br>" marker splits the help text. The part before it becomes a clickable line
			// with a help icon, and the part after it (i + 7 skips the marker's seven characters)
			// goes into a hidden div that the click toggles.
			int i = s.IndexOf("...<br>");
			if (i != -1)
			{
				s = "<span style=\"cursor:" + DomLib.Hand + "\" onclick=\"Cx" + eci.control_index + "_info.style.display = jsDisplay(Cx" + eci.control_index + "_info.style.display == 'none');\">"
					+ s.Substring(0, i)
					+ ToolTip.HelpIcon(null, null, null)
					+ "</span><div id=\"Cx" + eci.control_index + "_info\" style=\"display:none\">"
					+ s.Substring(i + 7)
					+ "</div>";
				// Advanced so the next collapsible help block gets its own Cx…_info id.
				eci.control_index++;
			}
			sb.Append(s);
			EndRow(sb);
			EndTable(sb);
			return sb.ToString();
		}
		private int id;
		private int form;
		private int sortid = 1000;
		private bool system;
		/// <summary>
		/// New HTML columns are named "HTML". Their content is kept in the val column.
		/// </summary>
		private string name = "HTML";
		private string text = "";
		private ArrayList rights = DravaTor.C.Rights.Default;
		public HTML(int id, DbConnection conn)
		{
			if (id == 0)
				return;
			DataRow dr = ColumnInfo.FromCache(id, conn);
			if (dr != null)
			{
				this.id = id;
				system = Parser.ToBool(dr["system"]);
				form = Parser.ToInt32(dr["form"]);
				sortid = Parser.ToInt32(dr["sortid"]);
				name = dr["name"].ToString();
				text = dr["val"].ToString();
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}
		public int ID { get { return id; } }
		public int Form { set { form = value; } }
		public int SortID { get { return sortid; } set { sortid = value; } }
		public bool System { get { return system; } set { system = value; } }
		public string Name { get { return name; } set { name = value; } }
		public string Text { get { return text; } set { text = value; } }
		public ArrayList Rights { get { return rights; } set { rights = value; } }
		/// <summary>
		/// The visible column is always stored as "True".
		/// </summary>
		public int Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("scolumns", id, cmd);
			ds.Add("system", system.ToString());
			ds.Add("form", form);
			ds.Add("sortid", sortid);
			ds.Add("type", "HTML");
			ds.Add("name", name);
			ds.Add("val", text);
			ds.Add("visible", true.ToString());
			id = ds.Execute();
			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			return id;
		}
	}
}
