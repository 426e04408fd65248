/*
 * Builds a tab strip into a two-row server Table and emits the script behind it. Row 0 holds
 * spacer images; row 1 holds a left cap, one link cell per tab with middle images between them, a
 * right cap and a filler. The script defines ht_Click2, ht_Over2 and ht_Out2, which bind ht_Click,
 * ht_Over and ht_Out to the table, a hidden field holding the selected tab index and the tab
 * panels. The HtmlTable variant of Init hides the panels, drops tabs that are invisible or carry
 * HideHeader, and clicks the stored tab itself. The id variant shows every tab and leaves hiding
 * and the first click to OnLoad.
 */
using System;
using System.Text;
using System.Collections;
namespace DravaTor.C {
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.UI;
	using System.Collections;
	using System.Text;

	internal class HeaderTable
	{
		/// <summary>
		/// The attribute is stored inverted: false makes Init leave this panel's header out, so it
		/// must be set before Init.
		/// </summary>
		public static void Visibility (HtmlTable table, bool visibility) {
			table.Attributes["HideHeader"] = (!visibility).ToString ();
		}

		/// <summary>
		/// As Init with a button table, for pages without one.
		/// </summary>
		public static void Init (HtmlTable main, Table table, HtmlInputHidden hf, Label lbl, string[] titles, HtmlTable[] tables) {
			Init (main, table, hf, lbl, titles, null, tables, null);
		}

		public static void Init (HtmlTable main, Table table, HtmlInputHidden hf, Label lbl, string[] titles, HtmlTable[] tables, HtmlTable buttonTable) {
			Init (main, table, hf, lbl, titles, null, tables, buttonTable);
		}

		public static void Init (HtmlTable main, Table table, HtmlInputHidden hf, Label lbl, string[] titles, string[] tooltips, HtmlTable[] tables, HtmlTable buttonTable) {
			if (!DomLib.IsIE || DomLib.IsIE9)
				table.Style["border-collapse"] = "separate";
			// Cells are appended to rows 0 and 1, so running Init twice on one table adds a second
			// strip.
			while (table.Rows.Count < 2)
				table.Rows.Add (new TableRow ());
			TableCell cell;
			ArrayList vtabs = new ArrayList ();
			string images_i = Config.Dots2Root;
			StringBuilder sb = new StringBuilder ();
			DravaTor.C.Client.JavaScript1 (sb);
			sb.Append ("tab_Images('");
			sb.Append (images_i);
			sb.Append ("');");
			sb.Append (" function ht_Click2(i) { return ht_Click(");
			sb.Append (DravaTor.C.Client.ID (table));
			sb.Append (", i, ");
			sb.Append (DravaTor.C.Client.ID (hf));
			sb.Append (", new Array(");
			bool comma = false;
			int i;
			// Every panel starts hidden; vtabs keeps the original indexes of the tabs that get a
			// header. Example: four panels with panel 1 hidden give vtabs [0, 2, 3], so link 1
			// shows titles[2] and controls tables[2].
			for (i = 0; i < tables.Length; i++) {
				Controls.SetDisplay (tables [i].Style, false);
				if (tables[i].Visible && !Parser.ToBool (tables [i].Attributes["HideHeader"])) {
					vtabs.Add (i);
					if (comma) sb.Append (", ");
					sb.Append (DravaTor.C.Client.ID (tables [i]));
					comma = true;
				}
			}
			sb.Append ("), ");
			if (buttonTable == null) {
				sb.Append ("null");
			} else {
				sb.Append (DravaTor.C.Client.ID (buttonTable));
				// All button cells but the last follow their panel's visibility by original index
				// j, not by vtabs position, and start hidden; tables needs at least as many
				// entries as those cells.
				for (int j = 0; j < buttonTable.Rows[0].Cells.Count - 1; j++) {
					buttonTable.Rows[0].Cells[j].Visible = tables[j].Visible;
					Controls.SetDisplay (buttonTable.Rows[0].Cells[j].Style, false);
				}
			}
			sb.Append (", ");
			sb.Append (DravaTor.C.Client.ID (main));
			sb.Append ("); } function ht_Over2(i) { ht_Over(");
			sb.Append (DravaTor.C.Client.ID (table));
			sb.Append (", i, ");
			sb.Append (DravaTor.C.Client.ID (hf));
			sb.Append (", ");
			// Over and out get the count of shown tabs, not of all panels.
			sb.Append (vtabs.Count);
			sb.Append ("); } function ht_Out2(i) { ht_Out(");
			sb.Append (DravaTor.C.Client.ID (table));
			sb.Append (", i, ");
			sb.Append (DravaTor.C.Client.ID (hf));
			sb.Append (", ");
			sb.Append (vtabs.Count);
			sb.Append ("); }");

			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"5\" height=\"2\" border=\"0\">";
			table.Rows[0].Cells.Add (cell);
			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/Folders/Left.gif\" width=\"5\" height=\"19\" border=\"0\">";
			table.Rows[1].Cells.Add (cell);
			string FontFamily = CSS.FontFamily (null);
			// Link cell i sits at index 1 + 2i of row 1, after the left cap and one separator per
			// earlier tab; the startup click script relies on this.
			for (i = 0; i < vtabs.Count; i++) {
				cell = new TableCell ();
				cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"100%\" height=\"2\" border=\"0\">";
				table.Rows[0].Cells.Add (cell);
				cell = new TableCell ();
				cell.CssClass = "HeaderTableTD";
				if (DomLib.IsSafari)
					cell.VerticalAlign = VerticalAlign.Bottom;
				// Verdana fonts get 10px, others Tahoma 11px; tooltips and titles are looked up by
				// original index, and only the tooltip's quotes are escaped.
				cell.Text = Html.InNobr ("<a href=\"javascript:\" onclick=\"return ht_Click2(" + i + ");\" style=\"" + (FontFamily.StartsWith ("Verdana") ? "font-size:10px" : "font-family:Tahoma,Helvetica;font-size:11px") + "\"" + (tooltips == null ? "" : " title=\"" + tooltips[(int) vtabs[i]].Replace ("\"", "&quot;") + "\"") + ">" + titles [(int) vtabs [i]] + "</a>");
				cell.Attributes["onmouseover"] = "ht_Over2(" + i + ");";
				cell.Attributes["onmouseout"] = "ht_Out2(" + i + ");";
				table.Rows[1].Cells.Add (cell);

				if (i != vtabs.Count - 1) {
					cell = new TableCell ();
					cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"7\" height=\"2\" border=\"0\">";
					table.Rows[0].Cells.Add (cell);
					cell = new TableCell ();
					cell.Text = "<img src=\"" + images_i + "Images/Folders/Middle.gif\" width=\"7\" height=\"19\" border=\"0\">";
					table.Rows[1].Cells.Add (cell);
				}
			}

			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"5\" height=\"2\" border=\"0\">";
			table.Rows[0].Cells.Add (cell);
			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/Folders/Right.gif\" width=\"5\" height=\"19\" border=\"0\">";
			table.Rows[1].Cells.Add (cell);
			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"1\" height=\"1\" border=\"0\">";
			cell.Width = Unit.Percentage (100);
			table.Rows[0].Cells.Add (cell);
			cell = new TableCell ();
			cell.CssClass = "HeaderTableEnd";
			cell.Text = "&nbsp;";
			cell.Width = Unit.Percentage (100);
			table.Rows[1].Cells.Add (cell);

			// At startup, the link of the tab index stored in the hidden field is clicked;
			// childNodes[0].childNodes[0] reaches the anchor inside the wrapper Html.InNobr adds.
			DravaTor.C.Client.Try1 (sb);
			sb.Append (DravaTor.C.Client.ID (table));
			sb.Append (".rows[1].cells[1 + jsN(");
			sb.Append (DravaTor.C.Client.ID (hf));
			sb.Append (".value)*2].childNodes[0].childNodes[0]");
			sb.Append (DomLib.Click);
			DravaTor.C.Client.Try2 (sb);
			DravaTor.C.Client.JavaScript2 (sb);
			lbl.Text = sb.ToString ();
			}

		/// <summary>
		/// Here tables holds client ids, every tab gets a header, and no panels are hidden or
		/// clicked; OnLoad does that.
		/// </summary>
		public static void Init (Table table, HtmlInputHidden hf, Literal jstab, string[] titles, string[] tooltips, string[] tables, bool viewpage, DbConnection conn) {
			if (!DomLib.IsIE || DomLib.IsIE9)
				table.Style["border-collapse"] = "separate";
			while (table.Rows.Count < 2)
				table.Rows.Add (new TableRow ());
			TableCell cell;
			ArrayList vtabs = new ArrayList ();
			string images_i = Config.Dots2Root;
			StringBuilder sb = new StringBuilder ();
			DravaTor.C.Client.JavaScript1 (sb);
			sb.Append ("tab_Images('");
			sb.Append (images_i);
			sb.Append ("');");
			// A disabled anchor ignores the click; with viewpage, the tab index is first sent to
			// SaveTab.aspx with the view page.
			sb.Append (" function ht_Click2(o, i) { if (o.disabled) return false; ");
			if (viewpage) {
				sb.Append ("loadUrl('SaveTab.aspx?viewpage=");
				sb.Append (QS.ViewPage);
				sb.Append ("&tab=' + i); ");
			}
			sb.Append ("return ht_Click(");
			sb.Append (DravaTor.C.Client.ID (table));
			sb.Append (", i, ");
			sb.Append (DravaTor.C.Client.ID (hf));
			sb.Append (", new Array(");
			bool comma = false;
			int i;
			for (i = 0; i < tables.Length; i++) {
				vtabs.Add (i);
				if (comma) sb.Append (", ");
				sb.Append (DravaTor.C.Client.ID (tables [i]));
				comma = true;
			}
			// No button table and no main table in this variant.
			sb.Append ("), null, null); } function ht_Over2(i) { ht_Over(");
			sb.Append (DravaTor.C.Client.ID (table));
			sb.Append (", i, ");
			sb.Append (DravaTor.C.Client.ID (hf));
			sb.Append (", ");
			sb.Append (vtabs.Count);
			sb.Append ("); } function ht_Out2(i) { ht_Out(");
			sb.Append (DravaTor.C.Client.ID (table));
			sb.Append (", i, ");
			sb.Append (DravaTor.C.Client.ID (hf));
			sb.Append (", ");
			sb.Append (vtabs.Count);
			sb.Append ("); }");

			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"5\" height=\"2\" border=\"0\">";
			table.Rows[0].Cells.Add (cell);
			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/Folders/Left.gif\" width=\"5\" height=\"19\" border=\"0\">";
			table.Rows[1].Cells.Add (cell);
			string FontFamily = CSS.FontFamily (conn);
			for (i = 0; i < vtabs.Count; i++) {
				cell = new TableCell ();
				cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"100%\" height=\"2\" border=\"0\">";
				table.Rows[0].Cells.Add (cell);
				cell = new TableCell ();
				cell.CssClass = "HeaderTableTD";
				if (DomLib.IsSafari)
					cell.VerticalAlign = VerticalAlign.Bottom;
				// The anchor gets id aTab_i so script can find it by tab number.
				cell.Text = Html.InNobr ("<a id=\"aTab_" + i + "\" href=\"javascript:\" onclick=\"return ht_Click2(this, " + i + ");\" style=\"" + (FontFamily.StartsWith ("Verdana") ? "font-size:10px" : "font-family:Tahoma,Helvetica;font-size:11px") + "\"" + (tooltips == null ? "" : " title=\"" + tooltips[(int) vtabs[i]].Replace ("\"", "&quot;") + "\"") + ">" + titles [(int) vtabs [i]] + "</a>");
				cell.Attributes["onmouseover"] = "ht_Over2(" + i + ");";
				cell.Attributes["onmouseout"] = "ht_Out2(" + i + ");";
				table.Rows[1].Cells.Add (cell);

				if (i != vtabs.Count - 1) {
					cell = new TableCell ();
					cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"7\" height=\"2\" border=\"0\">";
					table.Rows[0].Cells.Add (cell);
					cell = new TableCell ();
					cell.Text = "<img src=\"" + images_i + "Images/Folders/Middle.gif\" width=\"7\" height=\"19\" border=\"0\">";
					table.Rows[1].Cells.Add (cell);
				}
			}

			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"5\" height=\"2\" border=\"0\">";
			table.Rows[0].Cells.Add (cell);
			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/Folders/Right.gif\" width=\"5\" height=\"19\" border=\"0\">";
			table.Rows[1].Cells.Add (cell);
			cell = new TableCell ();
			cell.Text = "<img src=\"" + images_i + "Images/1x1.gif\" width=\"1\" height=\"1\" border=\"0\">";
			cell.Width = Unit.Percentage (100);
			table.Rows[0].Cells.Add (cell);
			cell = new TableCell ();
			cell.CssClass = "HeaderTableEnd";
			cell.Text = "&nbsp;";
			cell.Width = Unit.Percentage (100);
			table.Rows[1].Cells.Add (cell);

		DravaTor.C.Client.JavaScript2 (sb);
		jstab.Text = sb.ToString ();
	}

		/// <summary>
		/// With tab 0 nothing is added. Otherwise a chained assignment hides divTab_0 up to
		/// divTab_(tab-1). Example: tab 3 gives divTab_0.style.display = divTab_1.style.display =
		/// divTab_2.style.display = 'none'. Then the tab stored in the hidden field is clicked.
		/// </summary>
		public static void OnLoad (ClientEvents events, Table table, int tab, HtmlInputHidden hf) {
			if (tab == 0) return;
			for (int i = 0; i < tab; i++) {
				events.OnLoad.Append (DravaTor.C.Client.ID ("divTab_" + i));
				events.OnLoad.Append (".style.display = ");
			}
			events.OnLoad.Append ("'none';");
			DravaTor.C.Client.Try1 (events.OnLoad);
			events.OnLoad.Append (DravaTor.C.Client.ID (table));
			events.OnLoad.Append (".rows[1].cells[1 + jsN(");
			events.OnLoad.Append (DravaTor.C.Client.ID (hf));
			events.OnLoad.Append (".value)*2].childNodes[0].childNodes[0]");
			events.OnLoad.Append (DomLib.Click);
			DravaTor.C.Client.Try2 (events.OnLoad);
		}
	}
}
