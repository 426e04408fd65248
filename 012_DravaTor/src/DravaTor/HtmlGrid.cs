/*
 * Renders a grid of rows as one HTML table string for an ASP.NET user control. AddColumn registers
 * each column twice, as a DataTable column named "c" plus its position and as an object[]
 * descriptor read through the Columns enum. FillDataGrid2 (query results) and FillEmail (POP3
 * mailboxes) define the columns on their first call and fill or post-process the rows. Both then
 * call Get, which writes header, title, data and footer rows. Paging and display settings live in
 * ViewState, while sort column and direction live in two hidden inputs that _lbt_Click updates on
 * a header postback. LoadEmailSettings and SaveEmailSettings persist these settings in the
 * susers_vf table under the id kept in vf.
 */
namespace DravaTor
{
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;

using DravaTor.C;
using DravaTor.C.Moduls;
using DravaTor.Email;

public class HtmlGrid : UserControl
{
	/// <summary>
	/// Name of an optional last data column whose value "b" or "i" makes Get open bold or italic
	/// text in every cell of that row; FillEmail adds it and sets "b" for unread messages.
	/// </summary>
	private const string Command = "nghgc";
	// Positions in a column's object[] (AddColumn).
	private enum Columns { Name, Alignment, Time, DayPrefix, Size, Currency, IdColumn, ColorPicker }
	/// <summary>
	/// Sort column index as text; a hidden input so the value posts back with the form and is read
	/// by Get, FillDataGrid2 and _lbt_Click.
	/// </summary>
	protected HtmlInputHidden hfSC;
	/// <summary>
	/// Sort direction, "ASC" or "DESC"; Get appends it to the DataView sort expression and uses it
	/// as the name of the arrow image.
	/// </summary>
	protected HtmlInputHidden hfSD;
	/// <summary>
	/// Header sort links post back through this button's UniqueID, passing the clicked column index
	/// as the event argument.
	/// </summary>
	protected LinkButton _lbt;

	/// <summary>
	/// Holds the rows, with columns named "c0", "c1"… in AddColumn order; Get renders its
	/// DefaultView, so sorting and filtering apply to the output. It is disposed on Unload.
	/// </summary>
	public DataTable data = new DataTable();
	/// <summary>
	/// Totals row from QueryBuilder.CalculateFooter; Get reads it by "c" + index and turns a
	/// missing column into DBNull.
	/// </summary>
	private DataRow footer = null;

	/// <summary>
	/// Each entry is one extra header row above the titles, written as ';'-separated cells of the
	/// form "colspan@text".
	/// </summary>
	private ArrayList headers = new ArrayList();
	/// <summary>
	/// One object[] per column, indexed by the Columns enum; its order matches the "c" numbering of
	/// data except in the colour-picker case in AddColumn.
	/// </summary>
	private ArrayList columns = new ArrayList();
	/// <summary>
	/// Set by FillDataGrid2 once it has blanked repeated key values, so Get does not re-sort and
	/// separate the blanked rows from their group.
	/// </summary>
	private bool skipsorting = false;
	/// <summary>
	/// Column definitions are added only on the first fill of this instance, because adding them
	/// again would repeat DataTable column names.
	/// </summary>
	private bool firstCall = true;

	private void Page_Load(object sender, EventArgs e)
	{
	}

	public LinkButton lbt
	{
		get
		{
			return _lbt;
		}
	}

	/// <summary>
	/// Id of the susers_vf row holding this user's saved settings; LoadEmailSettings sets it and
	/// SaveEmailSettings updates that row.
	/// </summary>
	public int vf
	{
		get
		{
			return Parser.ToInt32(ViewState["vf"]);
		}
		set
		{
			ViewState["vf"] = value.ToString();
		}
	}

	/// <summary>
	/// Zero-based page number; Get and FillEmail reset it to 0 when it falls outside
	/// 0..PageCount-1.
	/// </summary>
	public int CurrentPageIndex
	{
		get
		{
			return Parser.ToInt32(ViewState["cpi"]);
		}
		set
		{
			ViewState["cpi"] = value.ToString();
		}
	}

	/// <summary>
	/// Rows per page; when it is 0, Get turns paging off and shows every row.
	/// </summary>
	public int PageSize
	{
		get
		{
			return Parser.ToInt32(ViewState["ps"]);
		}
		set
		{
			ViewState["ps"] = value.ToString();
		}
	}

	/// <summary>
	/// Number of pages; Get computes it when paging and FillEmail from the mailbox totals. The
	/// pager buttons read it.
	/// </summary>
	public int PageCount
	{
		get
		{
			return Parser.ToInt32(ViewState["pc"]);
		}
		set
		{
			ViewState["pc"] = value.ToString();
		}
	}

	/// <summary>
	/// Backed by the hidden input rather than ViewState, so the value posted by the client is what
	/// the next render sorts by.
	/// </summary>
	public int SortColumn
	{
		get
		{
			return Parser.ToInt32(hfSC.Value);
		}
		set
		{
			hfSC.Value = value.ToString();
		}
	}

	public string SortDirection
	{
		get
		{
			return hfSD.Value;
		}
		set
		{
			hfSD.Value = value;
		}
	}

	public bool ShowFooter
	{
		get
		{
			return Parser.ToBool(ViewState["sf"]);
		}
		set
		{
			ViewState["sf"] = value.ToString();
		}
	}

	public bool ShowToolTip
	{
		get
		{
			return Parser.ToBool(ViewState["st"]);
		}
		set
		{
			ViewState["st"] = value.ToString();
		}
	}

	/// <summary>
	/// Text shown in place of rows when the view is empty; if it is blank, Get falls back to
	/// dictionary entry 661.
	/// </summary>
	private string EmptyMessage
	{
		get
		{
			return Parser.ToString(ViewState["em"]);
		}
		set
		{
			ViewState["em"] = value;
		}
	}

	/// <summary>
	/// Plain column. Validation is the db type itself, so the currency flag is set only when dbtype
	/// is "Currency".
	/// </summary>
	internal void AddColumn(string name, string dbtype, int alignment)
	{
		AddColumn(name, dbtype, alignment, false, false, false, dbtype, false, false);
	}

	/// <summary>
	/// The currency flag is stored as validation == "Currency". For a colour-picker column added
	/// right after a lone id column, the existing "c0" is renamed to "c1" and the new column takes
	/// "c0", so those two data columns swap names relative to their descriptor order.
	/// </summary>
	private void AddColumn(string name, string dbtype, int alignment, bool time, bool dayPrefix, bool size, string validation, bool idc, bool colorpicker)
	{
		if (colorpicker && columns.Count == 1 && (bool)((object[])columns[0])[(int)Columns.IdColumn])
		{
			data.Columns["c0"].ColumnName = "c1";
			data.Columns.Add("c0", DbType.GetSystemType(dbtype));
		}
		else
		{
			data.Columns.Add("c" + columns.Count, DbType.GetSystemType(dbtype));
		}
		columns.Add(new object[] { name, alignment, time, dayPrefix, size, validation == "Currency", idc, colorpicker });
	}

	/// <summary>
	/// Replaces only the title text of a column; FillEmail uses it to blank the select-all checkbox
	/// title when there are no rows.
	/// </summary>
	private void ColumnName(int index, string name)
	{
		((object[])columns[index])[(int)Columns.Name] = name;
	}

	/// <summary>
	/// Maps an alignment value through the Align enum to an HTML attribute. Any value other than
	/// center or right yields an empty string, which leaves the browser default.
	/// </summary>
	public string Align(int al)
	{
		switch ((Align)al)
		{
			case DravaTor.Align.Center: return " align=center";
			case DravaTor.Align.Right: return " align=right";
		}
		return "";
	}

	/// <summary>
	/// Builds one header-row cell. n is the running column total after this cell, so the right
	/// border is left off when n reaches the column count. An empty single-column cell is not
	/// written directly: it returns the placeholder "&lt;X{n-1}&gt;" and records row i, the tag and
	/// the real HTML in blank. The title row can then grow a rowspan through it, or the real HTML
	/// is restored later. Example: three columns with header "2@A;1@" give a second cell with n =
	/// 3, so the tag is "&lt;X2&gt;".
	/// </summary>
	private string HeaderCell(int i, int colspan, int n, string text, DataTable blank)
	{
		StringBuilder a = new StringBuilder();
		a.Append("<td class=\"gr gfc\" align=center colSpan=");
		a.Append(colspan);
		a.Append(" style=\"border-bottom: ");
		a.Append("#e6e6e6");
		a.Append(" 1px solid;");
		if (n != columns.Count)
		{
			a.Append("BORDER-RIGHT: ");
			a.Append("#e6e6e6");
			a.Append(" 1px solid;");
		}
		a.Append("\">");
		a.Append(text.Length != 0 ? Html.InNobr(text) : "&nbsp;");
		a.Append("</td>");
		if (text.Length == 0 && colspan == 1)
		{
			string tag = "<X" + (n - 1) + ">";
			blank.Rows.Add(new object[] { i, tag, a.ToString() });
			return tag;
		}
		return a.ToString();
	}

	/// <summary>
	/// Builds the whole table in order: headers with placeholders, titles (merging rowspans into
	/// the placeholders), then either the empty message or the current page of rows, then the
	/// optional footer. When xmlpath is given, it also writes the view's rows to XML.
	/// </summary>
	internal string Get(bool showgrid, bool showfooter, bool centercolumns, bool glass, bool paging, bool sorting, string xmlpath, bool nobr, HtmlGenericControl h4, DravaTor.C.Moduls.CSS css, DbConnection conn)
	{
		// A sort column above the column count, or a missing one, falls back to column 0; a
		// missing direction becomes "ASC".
		if (hfSC.Value.Length == 0 || Parser.ToInt32(hfSC.Value) > columns.Count)
		{
			hfSC.Value = "0";
		}
		if (hfSD.Value.Length == 0)
		{
			hfSD.Value = "ASC";
		}
		string k;
		// Sorting is applied only when a data column with that "c" name exists, so an unknown
		// index leaves the current order.
		if (sorting && !skipsorting)
		{
			k = "c" + hfSC.Value;
			if (data.Columns.Contains(k))
			{
				data.DefaultView.Sort = k + " " + hfSD.Value;
			}
		}

		User u = User.Current;

		string color = Parser.ToString(Parser.ToColor(css.Grid_HorizontalLine_Color));

		// Copies the descriptor flags into arrays once, so each cell below reads a flag without
		// casting the object[] again.
		int[] align = new int[columns.Count];
		bool[] time = new bool[columns.Count];
		bool[] dayPrefix = new bool[columns.Count];
		bool[] size = new bool[columns.Count];
		bool[] currency = new bool[columns.Count];
		bool[] idc = new bool[columns.Count];
		bool[] colorpicker = new bool[columns.Count];
		for (int j = 0; j < columns.Count; j++)
		{
			object[] c = (object[])columns[j];
			align[j] = (int)c[(int)Columns.Alignment];
			time[j] = (bool)c[(int)Columns.Time];
			dayPrefix[j] = (bool)c[(int)Columns.DayPrefix];
			size[j] = (bool)c[(int)Columns.Size];
			currency[j] = (bool)c[(int)Columns.Currency];
			idc[j] = (bool)c[(int)Columns.IdColumn];
			colorpicker[j] = (bool)c[(int)Columns.ColorPicker];
		}

		// Collects the header placeholders. The view sorts by header row index, descending, so for
		// one tag the lowest header row comes first when counting rowspans.
		DataTable blank = new DataTable("blank");
		blank.Columns.Add("i", typeof(int));
		blank.Columns.Add("tag1");
		blank.Columns.Add("tag2");
		DataView v = blank.DefaultView;
		v.Sort = "i DESC";

		StringBuilder hml = new StringBuilder();
		hml.Append("<table id=\"");
		hml.Append(this.ClientID);
		hml.Append("\" cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" rowsCount=\"");
		// Writes the number of rows left after filtering, across all pages, as a custom attribute.
		hml.Append(data.DefaultView.Count);
		hml.Append("\">");

		// HEADERS
		for (int n = 0; n < headers.Count; n++)
		{
			hml.Append("<tr>");
			int total = 0;
			// Each cell is "colspan@text". The colspan is clipped so the total never passes the
			// column count, and cells with a colspan of 0 or an unreadable one are skipped.
			// Example: with five columns, "2@Group" gives a 2-wide cell, and the padding below
			// adds a 3-wide empty cell.
			foreach (string cell in headers[n].ToString().Split(';'))
			{
				string[] cols = cell.Split('@');
				int colspan = Parser.ToInt32(Parser.ToString(cols, 0));
				if (total + colspan > columns.Count) colspan = columns.Count - total;
				if (colspan > 0) hml.Append(HeaderCell(n, colspan, total = total + colspan, u.Translate(Parser.ToString(cols, 1)), blank));
			}
			if (total < columns.Count) hml.Append(HeaderCell(n, columns.Count - total, columns.Count, "", blank));
			hml.Append("</tr>");
		}

		// PRINT TITLE
		hml.Append("<tr>");
		for (int i = 0; i < columns.Count; i++)
		{
			// The title is split on '@'. A three-part name puts fixed content in col[2] for every
			// data cell, and a four-part name does so when col[2] is not blank.
			string[] col = ((object[])columns[i])[(int)Columns.Name].ToString().Split('@');
			bool checkbox = col[0].StartsWith("<input type=checkbox");

			bool rightborder = false;
			bool rightautoborder = false;
			string s = u.Translate(col[0]).Trim();
			StringAnalyzer.Eval(ref s, null, null, null, null, null, false, false, u, conn);
			// For titles longer than two characters, a leading '|' suppresses centering, while a
			// trailing '|' on its own right-aligns the title; with both, neither applies. Example:
			// "|Name|" becomes "Name" and stays centered.
			if (s.Length > 2)
			{
				if (s.StartsWith("|"))
				{
					s = s.Substring(1);
					rightborder = true;
				}
				if (s.EndsWith("|"))
				{
					s = s.Substring(0, s.Length - 1);
					if (rightborder)
					{
						rightborder = false;
					}
					else
					{
						rightautoborder = true;
					}
				}
			}

			StringBuilder cell = new StringBuilder();
			cell.Append("<td class=\"gr gfc\"");
			if (centercolumns && !rightborder)
			{
				if (rightautoborder)
				{
					cell.Append(" align=right");
				}
				else
				{
					cell.Append(" align=center");
				}
			}

			string tag = "<X" + i + ">";

			// Counts the placeholders for this column from the lowest header row upward and stops
			// at the first row without one. Example: with two header rows both empty above column
			// i, indexes 1 and 0 match, so rowspan is 3.
			int rowspan = 1;
			if (headers.Count != 0)
			{
				v.RowFilter = "tag1 = '" + tag + "'";
				for (int j = 0; j < v.Count; j++)
				{
					if ((int)v[j]["i"] != headers.Count - j - 1) break;
					rowspan++;
				}
				if (rowspan > 1)
				{
					cell.Append(" rowSpan=");
					cell.Append(rowspan);
				}
			}

			// Title borders also depend on a fixed-content title part; when header rows exist,
			// every column except the last, id and colour-picker columns gets a right border.
			if ((showgrid && (col.Length != 3 || col[2].Length != 0) && (col.Length != 4 || col[2].Trim().Length == 0)) || headers.Count != 0)
			{
				if (i != columns.Count - 1 && !idc[i] && !colorpicker[i])
				{
					cell.Append(" style=\"border-right: ");
					cell.Append("#e6e6e6");
					cell.Append(" 1px solid\"");
				}
			}

			cell.Append("><nobr>");
			if (sorting && !checkbox && s.Length != 0)
			{
				cell.Append("<a class=l href=\"javascript:\" onclick=\"");
				// On Form pages the link first runs jsSubmit and cancels the postback when it
				// returns false.
				if (Page is Form)
				{
					cell.Append("if (!jsSubmit(event)) return false; ");
				}
				cell.Append("__doPostBack('");
				cell.Append(_lbt.UniqueID);
				cell.Append("', '");
				cell.Append(i);
				cell.Append("'); return false;\">");
			}
			cell.Append(s.Length != 0 ? s : "&nbsp;");
			if (sorting && !checkbox && s.Length != 0)
			{
				if (i == SortColumn)
				{
					cell.Append(" <img src=\"");
					cell.Append(Config.Root);
					cell.Append("Images/");
					cell.Append(SortDirection);
					cell.Append(".gif\" width=\"7\" height=\"4\" border=\"0\">");
				}
				cell.Append("</a>");
			}
			cell.Append("</nobr></td>");
			// A merged title is moved up into the header rows. It skips the unmatched upper
			// placeholders, inserts the cell before the topmost matched one and deletes that tag
			// from there to the end. Example: two placeholders with rowspan 3 skip none, so the
			// cell lands in the first header row.
			if (rowspan > 1)
			{
				string r = hml.ToString();
				int p = 0;
				for (int j = 0; j < v.Count - rowspan + 1; j++)
				{
					p = r.IndexOf(tag, p) + 1;
				}
				p = r.IndexOf(tag, p);
				r = r.Substring(0, p) + cell + r.Substring(p);

				for (; (p = r.IndexOf(tag, p)) != -1; r = r.Remove(p, tag.Length)) ;
				hml = new StringBuilder(r);
			}
			else
			{
				hml.Append(cell);
			}
		}
		hml.Append("</tr>");
		// Placeholders the title row did not absorb get their original empty-cell HTML back.
		for (int i = 0; i < blank.Rows.Count; i++)
		{
			hml = hml.Replace(blank.Rows[i]["tag1"].ToString(), blank.Rows[i]["tag2"].ToString());
		}

		// ROWS
		bool tooltip = data.Columns.Contains("tooltip");
		int t = 0;
		if (data.DefaultView.Count == 0)
		{
			hml.Append("<tr><td style=\"border-top: ");
			hml.Append(color);
			hml.Append(" 1px solid;\" class=gempty colSpan=");
			hml.Append(columns.Count);
			hml.Append(">");
			hml.Append("<nobr>");
			hml.Append(EmptyMessage.Length != 0 ? EmptyMessage : u.Dictionary[661]);
			hml.Append("</nobr>");
			hml.Append("</td></tr>");
		}
		else
		{
			int pageSize = PageSize;
			int cpi = CurrentPageIndex;
			int rowsToSkip = 0;
			if (pageSize == 0) paging = false;
			if (paging)
			{
				// Page count is rounded up. Example: 25 rows at size 10 give 3 pages; a stored
				// page 5 resets to 0, and page 2 skips 20 rows.
				PageCount = data.DefaultView.Count / pageSize + (data.DefaultView.Count % pageSize == 0 ? 0 : 1);
				if (cpi < 0 || cpi > PageCount - 1) CurrentPageIndex = cpi = 0;
				rowsToSkip = cpi * pageSize;
			}
			bool ft = true;
			for (int i = 0; i < data.DefaultView.Count; i++)
			{
				// PageSize caps the rendered rows even when paging was passed as false, so the
				// view then shows its first PageSize rows.
				if (pageSize != 0 && t == pageSize) break;
				if (paging && rowsToSkip > 0)
				{
					rowsToSkip--;
					continue;
				}
				hml.Append("<tr");
				if (tooltip && data.DefaultView[i]["tooltip"].ToString() != "")
				{
					hml.Append(" onmouseover=\"");
					hml.Append(ToolTip.OnMouseOver(u.Dictionary[283], data.DefaultView[i]["tooltip"].ToString().Replace("\r\n", "<br>")));
					hml.Append("\"");
				}
				hml.Append(">");
				for (int j = 0; j < columns.Count; j++)
				{
					object o;
					// A descriptor whose "c" column is missing from data renders as an empty cell
					// rather than failing.
					try
					{
						o = data.DefaultView[i][("c" + j).ToString()];
					}
					catch
					{
						o = DBNull.Value;
					}

					string[] col = ((object[])columns[j])[(int)Columns.Name].ToString().Split('@');

					hml.Append("<td class=\"");
					// The stripe class alternates on the view index, which also counts rows
					// skipped for earlier pages.
					hml.Append(glass && j == 0 || idc[j] || colorpicker[j] ? "gr gfc" : (i % 2 == 0 ? "gi" : "gai"));
					hml.Append("\" vAlign=\"top\"");
					hml.Append(Align(align[j]));
					if (glass && j == 0 && ShowToolTip)
					{
						hml.Append(" onmouseover=\"gfc_ov(this, event);\"");
					}
					hml.Append(" style=\"");
					// Only the first rendered row gets the top line, in the colour from the CSS
					// settings.
					if (ft)
					{
						hml.Append("border-top: ");
						hml.Append(color);
						hml.Append(" 1px solid;");
					}
					if (showgrid && (col.Length != 3 || col[2].Length != 0) && (col.Length != 4 || col[2].Trim().Length == 0) && (j != columns.Count - 1 && !idc[j] && !colorpicker[j]))
					{
						hml.Append("border-right: ");
						hml.Append("#e6e6e6");
						hml.Append(" 1px solid;");
					}
					// A value starting with "#p0#" loses that prefix and is rendered with zero
					// padding; FillEmail uses this for its status icon.
					if(o.ToString().StartsWith("#p0#"))
					{
						o = o.ToString().Substring(4);
						hml.Append("padding: 0px 0px 0px 0px;");
					}
					hml.Append("\">");
					if (nobr) hml.Append("<nobr>");
					if (data.Columns[data.Columns.Count - 1].ColumnName == Command)
					{
						switch (data.DefaultView[i][data.Columns.Count - 1].ToString())
						{
							case "b":
								hml.Append("<b>");
								break;
							case "i":
								hml.Append("<i>");
								break;
						}
					}
					// Formats in order of precedence: fixed title content, empty, time, date,
					// size, number, id link, colour, raw value. The raw value is appended without
					// encoding, so HTML placed in the data renders as markup.
					if (col.Length == 3)
					{
						hml.Append(col[2].Length != 0 ? col[2] : "&nbsp;");
					}
					else if (col.Length == 4 && col[2] != "")
					{
						hml.Append(col[2].Trim().Length != 0 ? col[2] : "&nbsp;");
					}
					else if (o.ToString().Length == 0)
					{
						hml.Append("&nbsp;");
					}
					else if (time[j])
					{
						// Time columns hold a number that is cast to int and formatted by
						// Parser.Int2Time.
						hml.Append(Parser.Int2Time((int)Parser.ToDouble(o)));
					}
					else if (o is DateTime)
					{
						hml.Append(dayPrefix[j] ? u.FormatDateTime(o, false, Parser.Format.ShortDate | Parser.Format.ShortTime, true) : u.FormatDate((DateTime)o));
					}
					else if (size[j])
					{
						// Size columns must hold a boxed int, because of the direct cast.
						hml.Append(Files.Size((int)o));
					}
					else if (o is double || o is decimal)
					{
						hml.Append(currency[j] ? u.FormatCurrency(o) : u.FormatDouble(o));
					}
					else if (idc[j])
					{
						// The magnifier link calls the client function named after h4's ClientID
						// plus "_Go" and passes the cell value.
						hml.Append("<a href=\"javascript:\" onclick=\"return ");
						hml.Append(h4.ClientID);
						hml.Append("_Go(");
						hml.Append(o);
						hml.Append(", event);\" title=\"");
						hml.Append(string.Format(u.Dictionary[1074], o));
						hml.Append("\"><img src=\"Images/Glass.gif\" width=\"13\" height=\"12\" border=\"0\" onmouseover=\"glov(this);\" onmouseout=\"glou(this);\"></a>");
					}
					else if (colorpicker[j])
					{
						hml.Append("<div class=\"gd\" style=\"");
						hml.Append(DomLib.IsGecko ? "width:16px;height:12px;" : "");
						hml.Append("background-color:");
						hml.Append(Parser.ToString(Parser.ToColor(o)));
						hml.Append("\">&nbsp;</div>");
					}
					else
					{
						hml.Append(o);
					}
					if (nobr) hml.Append("</nobr>");
					hml.Append("</td>");
				}
				hml.Append("</tr>");
				ft = false;
				t++;
			}
			// FOOTER
			if (showfooter)
			{
				hml.Append("<tr>");
				for (int i = 0; i < columns.Count; i++)
				{
					object o;
					try
					{
						o = footer["c" + i];
					}
					catch
					{
						o = DBNull.Value;
					}

					string[] col = ((object[])columns[i])[(int)Columns.Name].ToString().Split('@');

					hml.Append("<td class=\"gf\" vAlign=\"top\"");
					hml.Append(Align(align[i]));
					hml.Append(" style=\"");
					if (showgrid && (col.Length != 3 || col[2].Length != 0) && (col.Length != 4 || col[2].Trim().Length == 0) && (i != columns.Count - 1 && !idc[i] && !colorpicker[i]))
					{
						hml.Append("border-right: ");
						hml.Append("#e6e6e6");
						hml.Append(" 1px solid;");
					}
					hml.Append("\"><nobr>");
					if (col.Length == 3)
					{
						hml.Append(col[2].Length != 0 ? col[2] : "&nbsp;");
					}
					else if (col.Length == 4 && col[2] != "")
					{
						hml.Append(col[2].Trim().Length != 0 ? col[2] : "&nbsp;");
					}
					else if (o.ToString().Length == 0)
					{
						hml.Append(i == 0 ? "<img src=\"Images/Sum.gif\" title=\"" + u.Dictionary[939] + "\" width=\"11\" height=\"9\" border=\"0\" style=\"margin-top: 1px; margin-left: -1px\">" : "&nbsp;");
					}
					else if (time[i])
					{
						hml.Append(Parser.Int2Time((int)Parser.ToDouble(o)));
					}
					else if (o is DateTime)
					{
						hml.Append(dayPrefix[i] ? u.FormatDateTime(o, false, Parser.Format.ShortDate | Parser.Format.ShortTime, true) : u.FormatDate((DateTime)o));
					}
					else if (o is double || o is decimal)
					{
						hml.Append(currency[i] ? u.FormatCurrency(o) : u.FormatDouble(o));
					}
					else
					{
						hml.Append(o);
					}
					hml.Append("</nobr></td>");
				}
				hml.Append("</tr>");
			}
		}
		hml.Append("</table>");

		// EXPORT TO XML
		if (xmlpath != null && xmlpath != "")
		{
			// Exports every row of the view in its current sort and filter order, across all
			// pages, together with the schema.
			DataSet set = new DataSet();
			set.Tables.Add(data.Clone());
			foreach (DataRowView row in data.DefaultView)
			{
				set.Tables[0].Rows.Add(row.Row.ItemArray);
			}
			set.WriteXml(xmlpath, XmlWriteMode.WriteSchema);
			foreach (DataTable table in set.Tables)
			{
				table.Dispose();
			}
			set.Dispose();
			set = null;
		}
		v.Dispose();
		v = null;
		blank.Dispose();
		blank = null;
		return hml.ToString();
	}

	/// <summary>
	/// Sets up columns from the query builder on the first call: key columns, then the date key as
	/// text when its ID is not 0, then virtual columns. Descriptive virtual columns take a type
	/// from DbType.GetType, and the rest are "Double". It then blanks repeated keys, computes the
	/// footer, renders through Get and updates the count and pager controls.
	/// </summary>
	internal string FillDataGrid2(C.QueryBuilder qb, DataTable data, HtmlGenericControl h4, bool sorting, bool showgrid, bool showfooter, string xmlpath, bool nobr, Literal lCount, HtmlTableRow PortletFooter, Literal lPage, ImageButton imfp, ImageButton impp, ImageButton imnp, ImageButton imlp, Label lblMessage, User user, DbConnection conn)
	{
		
		if (firstCall)
		{
			if (qb.Headers != null)
			{
				foreach (DataRow dr in qb.Headers)
				{
					headers.Add(dr["header"].ToString());
				}
			}
			if (qb.Keys != null)
			{
				foreach (VirtualColumn c in qb.Keys)
				{
					AddColumn(c.Name, c.ColumnInfo.DbType, c.Alignment, c.ColumnInfo.Type == "TextBox" && c.ColumnInfo.Validation == "Time", c.ColumnInfo.DayPrefix, false, c.ColumnInfo.Validation, c.IdColumn, c.ColorPicker);
				}
			}
			if (qb.DateKey.ColumnInfo.ID != 0)
			{
				AddColumn(qb.DateKey.Name, "String", qb.DateKey.Alignment, false, qb.DateKey.ColumnInfo.DayPrefix, false, "String", false, false);
			}
			foreach (DataRow row in qb.VirtualColumns.Rows)
			{
				AddColumn(row["name"].ToString(), (int)row["type"] == (int)VirtualColumnType.Descriptive ? DbType.GetType(row["type1"].ToString(), row["validation"].ToString()) : "Double", Parser.ToInt32(row["alignment"]), row["type1"].ToString() == "TextBox" && row["validation"].ToString() == "Time", false, false, row["validation"].ToString(), false, row["type1"].ToString() == "TextBox" && Parser.ToBool(row["colorpicker"]));
			}
		}

		// POST PROCESSING OF DATATABLE
		this.data = data;
		// Grouping applies only with key columns and a date key, and only when the grid is
		// unsorted or sorted by the first key's alias. Repeated key cells are then blanked.
		// Example: keys A, A, B leave the second row's key columns DBNull.
		if (qb.Keys != null && qb.Keys.Count > 0 && qb.DateKey.ColumnInfo.ID != 0)
		{
			bool isKeyGrouping = true;
			if (sorting) // sorting on (active) key column ?
			{
				string i = hfSC.Value;
				// Uses the same clamp as Get, so the grouping decision matches the column Get will
				// sort by.
				if (i.Length == 0 || Parser.ToInt32(i) > columns.Count) i = "0";
				if ("c" + i != ((VirtualColumn)qb.Keys[0]).Alias) isKeyGrouping = false;
			}
			if (isKeyGrouping)
			{
				string currentKey = null;
				foreach (DataRow row in data.Rows)
				{
					if (row["key"].ToString() == currentKey)
					{
						skipsorting = true;
						foreach (VirtualColumn column in qb.Keys)
						{
							// A key alias with no matching data column is ignored.
							try
							{
								row[column.Alias] = DBNull.Value;
							}
							catch { };
						}
					}
					else
					{
						currentKey = row["key"].ToString();
					}
				}
			}
		}

		if (showfooter)
		{
			// Sums are computed before CalculateFooter, which builds the footer row from the
			// current view.
			qb.CalculateSumsForFooter();
			footer = qb.CalculateFooter(data.DefaultView, lblMessage);
		}
		// Titles are centered, there is no glass column, and paging is requested, so Get pages
		// whenever PageSize is not 0.
		string res = Get(showgrid, showfooter, true, false, true, sorting, xmlpath, nobr, h4, new PageInfo(Page).CSS, conn);

		if (lCount != null) lCount.Text = data.Rows.Count != 0 ? user.Join(" / ", data.DefaultView.Count, data.Rows.Count) : user.Join(" / ", 0, 0); // koncne stevilo in stevilo na grid

		// The pager shows when there is no portlet footer or more rows than one page. PageCount 0
		// is shown as one page, and next/last are disabled on the last page or when there are no
		// pages.
		if (PortletFooter == null || data.DefaultView.Count > PageSize)
		{
			lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", CurrentPageIndex + 1, PageCount == 0 ? 1 : PageCount));
			if (PortletFooter != null) PortletFooter.Visible = true;
			imfp.Enabled = impp.Enabled = CurrentPageIndex != 0;
			imnp.Enabled = imlp.Enabled = PageCount != 0 && CurrentPageIndex != PageCount - 1;
		}
		else if (PortletFooter != null)
		{
			PortletFooter.Visible = false;
		}
		firstCall = false;
		return res;
	}

	/// <summary>
	/// Lists messages from the user's POP3 accounts with checkbox, priority, attachment, status,
	/// sender, subject, date and size columns, plus hidden Command and tooltip data columns.
	/// Messages whose ID in delete is selected are deleted as they are read. Any exception shows
	/// its message in place of the grid. The settings are saved at the end.
	/// </summary>
	internal void FillEmail(HtmlTable DateTable, DatePicker d1, DatePicker d2, HtmlTable table, HtmlGenericControl h4, HyperLink hlSearch, ImageButton ibDelete, Literal lCount, HtmlTableRow PortletFooter, Literal lPage, TextBox tbSearch, Button btCancelSearch, Literal l, HtmlInputHidden hf, ImageButton imfp, ImageButton impp, ImageButton imnp, ImageButton imlp, string[] delete, User user, DbConnection conn)
	{
		DataTable log = null;
		try
		{
			// Message ids already in the user's mail log count as read; if the query fails, log
			// stays null and no message is marked new.
			log = Data.Get("SELECT ng_user, ng_messageid FROM ng_maillog WHERE ng_user = " + user.ID, conn);
		}
		catch { }

		EmptyMessage = user.Dictionary[665];
		if (firstCall)
		{
			// Column 0 is the open link, 1 the checkbox, 4 the status icon, 5 sender, 6 subject, 7
			// date and 8 size. Command and tooltip added below have no descriptors, so Get reads
			// them but never renders them as cells.
			AddColumn("", "String", 0);
			AddColumn("<input type=checkbox class=htmlchb onclick=\"var table = " + DravaTor.C.Client.ID(ClientID) + "; for (var i = 1; i < table.rows.length; i++) { var o = table.rows[i].cells[1].childNodes[0].childNodes[0]; if (o.tagName == 'INPUT') o.checked = this.checked; }\">", "String", 0);
			AddColumn("<img src=\"Mailbox/Images/Priority.gif\" width=\"5\" height=\"13\" border=\"0\">", "String", 0);
			AddColumn("<img src=\"Mailbox/Images/A.gif\" width=\"8\" height=\"13\" border=\"0\">", "String", 0);
			AddColumn("", "String", 0);
			AddColumn(user.Dictionary[373], "String", 0);
			AddColumn(user.Dictionary[936], "String", 0);
			AddColumn(user.Dictionary[235], "Date", 0, false, true, false, "Date", false, false);
			AddColumn(user.Dictionary[911], "Integer", 0, false, false, true, "Integer", false, false);
			data.Columns.Add(Command);
			data.Columns.Add("tooltip");
		}

		C.QueryBuilder qb = new C.QueryBuilder(0, user, conn);
		if (DateTable != null && DateTable.Visible)
		{
			// The end date is moved one day on, so messages from any time on the last chosen day
			// pass the filter.
			qb.ViewUserCondition.Append(" AND " + ParserSql.Date("c7", d1.Value.Date, d2.Value.Date.AddDays(1), null, DbDriver.DataView));
		}

		SearchAnalyzer search = new SearchAnalyzer();
		if (tbSearch != null && btCancelSearch != null)
		{
			// Trims the search text in place and shows the cancel button only when text remains;
			// the search covers sender, subject and message text.
			if (btCancelSearch.Visible = (tbSearch.Text = tbSearch.Text.Trim()) != "")
			{
				search.Include("c5", "TextBox", "String");
				search.Include("c6", "TextBox", "String");
				search.Include("tooltip", "TextBox", "String");
				search.Eval2(tbSearch.Text, null, null, null, null, null, user, conn);
			}
		}

		// The filter is set on the view before rows exist; rows added later are filtered through
		// the same view.
		Data.SetFilter(data.DefaultView, qb.ViewUserCondition.ToString() + search.ViewCondition, data.DefaultView.Sort);

		if (hlSearch != null)
		{
			hlSearch.Visible = true;
			DravaTor.C.Controls.SetDisplay(table.Rows[1].Style, true);
			DravaTor.C.Controls.SetDisplay(table.Rows[3].Style, true);
			table.Rows[2].Cells[0].Attributes["class"] = "";
		}
		else
		{
			table.Rows[1].Cells[0].Attributes["class"] = "";
		}

		try
		{
			// An unlicensed module throws here, and the catch below shows the message instead of
			// the grid.
			if (!DravaTor.C.Moduls.Mail.Licence)
			{
				throw new Exception(String.Format(user.Dictionary[65], "Office Mail")); // not licenced
			}

			int all = 0;

			int currentPageIndex = CurrentPageIndex;
			int pageSize = PageSize;
			int rowsToSkip = 0;

			// The mailbox is paged on the server only when sorting by date with no date filter,
			// using the server's message order. With one account, only the current page is read.
			// Otherwise every message is read and Get pages the rows.
			bool sort = SortColumn == 7 && qb.ViewUserCondition.Length == 0;
			bool many;

			DravaTor.C.Moduls.Mail mail = new DravaTor.C.Moduls.Mail(user, conn);
			many = !sort || mail.Count != 1;
			for (int n = 0; n < mail.Count; n++)
			{
				Pop3 pop = new Pop3(mail.ID(n), mail.MailServer(n), mail.Account(n), mail.Password(n));
				pop.Open();
				all += pop.Count;

				if (!many)
				{
					// Example: 45 messages at 20 per page give 3 pages; page 1 skips 20 and stops
					// at index 40.
					PageCount = all / pageSize + (all % pageSize == 0 ? 0 : 1);
					if (currentPageIndex < 0 || currentPageIndex > PageCount - 1) CurrentPageIndex = currentPageIndex = 0;
					rowsToSkip = currentPageIndex * pageSize;
				}

				int row = data.Rows.Count;
				int to = (currentPageIndex + 1) * pageSize;
				for (int i = 0; i < pop.Count; i++)
				{
					int k = i;
					if (sort)
					{
						// With several accounts and date sorting, each account reads at most its
						// first (page + 1) × pageSize messages.
						if (i == to) break;
						if (rowsToSkip > 0)
						{
							rowsToSkip--;
							continue;
						}
						if (SortDirection == "DESC")
						{
							// Descending order reads from the end of the mailbox. Example: with 45
							// messages, i = 0 reads index 44.
							k = pop.Count - i - 1;
						}
					}
					// The whole message is fetched when searching, since the search covers its
					// text; tooltips need a preview, and otherwise only the header is fetched.
					Message msg = pop.ReadMessage(k, (tbSearch != null && tbSearch.Text != "") ? DravaTor.Email.Content.FullText :
						ShowToolTip ? DravaTor.Email.Content.ToolTip : DravaTor.Email.Content.Header);
					if (msg != null)
					{
						if (delete != null)
						{
							foreach (string d in delete)
							{
								// A deleted message is dropped from the list. The total is reduced
								// and the stop index is moved on, so the page still fills with the
								// next message.
								if (d == msg.MessageID)
								{
									pop.DeleteMessage(k);
									DravaTor.C.Moduls.Mail.ClearLog(msg, user, conn);
									msg = null;
									all--;
									to++;
									break;
								}
							}
						}

						if (msg != null)
						{
							bool nm = false;
							if (log != null)
							{
								string id = msg.MessageID;
								// Ids are cut to 100 characters before the log lookup.
								if (id.Length > 100) id = id.Substring(0, 100);
								log.DefaultView.RowFilter = "ng_messageid = " + ParserSql.ToString(id);
								if (log.DefaultView.Count == 0) nm = true;
							}
							DataRow dr = data.NewRow();
							// Keeps the message index here for now; the loop after this one turns
							// it into the open link.
							dr[0] = k.ToString();
							dr[1] = "<input value=\"" + HttpUtility.HtmlEncode(msg.MessageID) + "\" class=htmlchb type=checkbox>";
							switch (msg.Priority)
							{
								case Priority.Low:
									dr[2] = "<img src=Mailbox/Images/1.gif width=3 height=11>";
									break;
								case Priority.High:
									dr[2] = "<img src=Mailbox/Images/5.gif width=5 height=10>";
									break;
							}
							if (msg.ContainsAttachment)
							{
								dr[3] = "<img src=Mailbox/Images/A.gif width=8 height=13>";
							}
							// The icon is "nm" for new or "rm" for read, with "2" added for signed
							// messages; the "#p0#" prefix makes Get remove cell padding.
							dr[4] = "#p0#<img src=Mailbox/Images/" + (nm ? "nm" : "rm") + (msg.Signed ? "2" : "") + ".gif width=15 height=16>";
							dr[5] = HttpUtility.HtmlEncode(msg.From.Name);
							if (msg.Notification.Length != 0)
							{
								dr[5] += ToolTip.HelpIcon(user.Dictionary[675], "help", null);
							}
							dr[6] = msg.Subject == "" ? "(" + user.Dictionary[672] + ")" : HttpUtility.HtmlEncode(msg.Subject);
							dr[7] = msg.Date;
							dr[8] = msg.Size;
							if (nm)
							{
								dr[9] = "b";
							}
							dr[10] = HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(msg.Text)); // images are not allowed in tooltips
							data.Rows.Add(dr);
						}
					}
				}
				// Only rows added for this account are converted, and this happens while the POP3
				// session is still open, because pop.ID needs it.
				for (int i = row; i < data.Rows.Count; i++)
				{
					int k = Parser.ToInt32(data.Rows[i][0]);
					DataRow m = data.Rows[i];
					m[0] = "<a href=\"javascript:\" onclick=\"return " + h4.ClientID + "_Go(" + pop.Account + ", " + pop.ID(k) + ", event);\" title=\"" + user.Join("", user.Dictionary[697], "...") +
						"\"><img src=\"Images/Glass.gif\" width=\"13\" height=\"12\" border=\"0\" onmouseover=\"glov(this);\" onmouseout=\"glou(this);\"></a>";
				}
				pop.Close();
			}

			if (btCancelSearch != null)
			{
				DravaTor.C.Controls.SetDisplay(table.Rows[1].Style, btCancelSearch.Visible);
			}
			// With no rows, the select-all checkbox title is removed.
			if (data.DefaultView.Count == 0)
			{
				ColumnName(1, "");
			}

			// Rendered with no grid lines, no footer and no centering, with the glass style on
			// column 0 and sorting on. Get pages only when messages were not already paged by the
			// mailbox.
			l.Text = Get(false, false, false, true, many, true, null, true, h4, new PageInfo(Page).CSS, conn);
			if (many)
			{
				// Overrides Get's value, so the pager counts all messages across accounts after
				// deletions, not just the rows read.
				PageCount = all / pageSize + (all % pageSize == 0 ? 0 : 1);
			}
			if (ibDelete.Visible = (data.DefaultView.Count != 0))
			{
				ibDelete.ToolTip = user.Dictionary[272];
				// Collects the values of checked row checkboxes into hf, separated by tabs, from
				// cell 1 of each row. It alerts and cancels when none is checked, and otherwise
				// asks for confirmation.
				ibDelete.Attributes["onclick"] = "var hf = " + DravaTor.C.Client.ID(hf) + "; hf.value = ''; var table = " + DravaTor.C.Client.ID(ClientID) + "; " +
					"for (var i = 1; i < table.rows.length; i++) { var o = table.rows[i].cells[1].childNodes[0].childNodes[0]; if (o.tagName == 'INPUT' && o.checked) { if (hf.value != '') hf.value += '\t'; hf.value += o.value; } }" +
					" if (hf.value == '') { " + DravaTor.C.Client.Alert(user.Dictionary[666]) + " return false; }" +
					" if (!confirm2('" + Client.Text(user.Dictionary[270]) + "', 'delete')) return false;";
			}

			// Shows the rows on this page, capped at the page size, against the total messages in
			// all accounts.
			if (lCount != null) lCount.Text = user.Join(" / ", data.DefaultView.Count > pageSize ? pageSize : data.DefaultView.Count, all);

			if (PortletFooter == null || data.DefaultView.Count > PageSize)
			{
				lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", CurrentPageIndex + 1, PageCount == 0 ? 1 : PageCount));
				if (PortletFooter != null) PortletFooter.Visible = true;
				imfp.Enabled = impp.Enabled = CurrentPageIndex != 0;
				imnp.Enabled = imlp.Enabled = PageCount != 0 && CurrentPageIndex != PageCount - 1;
			}
			else if (PortletFooter != null)
			{
				PortletFooter.Visible = false;
			}
			mail.Dispose();
			mail = null;
		}
		catch (Exception e)
		{
			ibDelete.Visible = false;
			l.Text = Html.InNobr(e.Message);
			if (hlSearch != null)
			{
				hlSearch.Visible = false;
				DravaTor.C.Controls.SetDisplay(table.Rows[1].Style, false);
				DravaTor.C.Controls.SetDisplay(table.Rows[3].Style, false);
				table.Rows[2].Cells[0].Attributes["class"] = "gempty";
			}
			else
			{
				table.Rows[1].Cells[0].Attributes["class"] = "gempty";
			}
		}

		// Uses tbSearch.Text, so tbSearch must be given whenever DateTable is.
		if (DateTable != null) SaveEmailSettings(DateTable.Visible, d1, d2, tbSearch.Text, conn);
		if (log != null)
		{
			log.Dispose();
			log = null;
		}
		qb.Dispose();
		qb = null;
		search.Dispose();
		search = null;
		firstCall = false;
	}

	/// <summary>
	/// Loads the row for this user and dataset into the grid state. When there is none, it inserts
	/// one from the current state and keeps the new id in vf.
	/// </summary>
	public void LoadEmailSettings(int id, DatePicker date1, TextBox tbSearch, User user, DbConnection conn)
	{
		vf = 0;
		DbCommand cmd = new DbCommand("SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND dataset = " + id, conn);
		DbDataReader dataReader = cmd.ExecuteReader();
		if (dataReader.Read())
		{
			vf = (int)dataReader["id"];
			CurrentPageIndex = Parser.ToInt32(dataReader["currentpageindex"]);
			PageSize = Parser.ToInt32(dataReader["recordsperpage"]);
			tbSearch.Text = dataReader["search"].ToString();
			SortColumn = Parser.ToInt32(dataReader["sortcolumn"]);
			SortDirection = dataReader["sortdirection"].ToString();
			if (date1 != null)
			{
				if (dataReader["fromdate"] != DBNull.Value && dataReader["todate"] != DBNull.Value)
				{
					// The start date is restored only when both stored dates are present.
					date1.Value = (DateTime)dataReader["fromdate"];
				}
			}
			// A stored empty value keeps the current footer setting; otherwise the stored value
			// wins. Example: current true with stored "" stays true, while stored "False" gives
			// false.
			ShowFooter = ShowFooter && dataReader["showfooter"].ToString() == "" || Parser.ToBool(dataReader["showfooter"]);
			ShowToolTip = Parser.ToBool(dataReader["showtooltip"]);
			dataReader.Close();
		}
		else
		{
			dataReader.Close();
			DataSaver ds = new DataSaver("susers_vf", 0, cmd);
			ds.Add("userid", user.ID);
			ds.Add("dataset", id);
			ds.Add("currentpageindex", CurrentPageIndex);
			ds.Add("recordsperpage", PageSize);
			ds.Add("sortcolumn", SortColumn);
			ds.Add("sortdirection", SortDirection);
			ds.Add("showfooter", ShowFooter.ToString());
			ds.Add("showtooltip", ShowToolTip.ToString());
			vf = ds.Execute();
		}
		cmd.Dispose();
	}

	/// <summary>
	/// Updates the row vf with the current paging, sort, search and display state. The dates are
	/// written only when the date filter is shown and both pickers exist.
	/// </summary>
	public void SaveEmailSettings(bool date, DatePicker date1, DatePicker date2, string search, DbConnection conn)
	{
		DbCommand cmd = new DbCommand(conn);
		DataSaver ds = new DataSaver("susers_vf", vf, cmd);
		ds.Add("currentpageindex", CurrentPageIndex);
		ds.Add("recordsperpage", PageSize);
		ds.Add("search", search);
		ds.Add("sortcolumn", SortColumn);
		ds.Add("sortdirection", SortDirection);
		if (date && date1 != null && date2 != null)
		{
			ds.Add("fromdate", date1.Value);
			ds.Add("todate", date2.Value);
		}
		ds.Add("showfooter", ShowFooter.ToString());
		ds.Add("showtooltip", ShowToolTip.ToString());
		ds.Execute();
		cmd.Dispose();
	}

	protected override void OnInit(EventArgs e)
	{
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		InitializeComponent();
		base.OnInit(e);
		// Unload disposes data, so it cannot be used after this request.
		this.Unload += new System.EventHandler(this.HtmlGrid_Unload);
	}

	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this._lbt.Click += new EventHandler(_lbt_Click);
		this.Load += new System.EventHandler(this.Page_Load);
	}

	/// <summary>
	/// Clicking the current sort column flips its direction, and clicking another column sorts that
	/// one ascending. Example: column 2 ASC, click 2, gives DESC; clicking 4 then gives column 4
	/// ASC.
	/// </summary>
	private void _lbt_Click(object sender, EventArgs e)
	{
		if (hfSC.Value == "") hfSC.Value = "0";
		if (hfSD.Value == "") hfSD.Value = "ASC";
		if (hfSC.Value == Client.EventArgument)
		{
			if (hfSD.Value == "ASC")
			{
				hfSD.Value = "DESC";
			}
			else
			{
				hfSD.Value = "ASC";
			}
		}
		else
		{
			hfSC.Value = Client.EventArgument;
			hfSD.Value = "ASC";
		}
	}

	private void HtmlGrid_Unload(object sender, System.EventArgs e)
	{
		data.Dispose();
		data = null;
	}
}
}
