using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace DravaTor.C
{
	/// <summary>
	/// The settings of a grid (the user's susers_vf row while the page lives, kept in the view
	/// state of the control that shows the grid) and the helpers around its DataGrid.
	///
	/// The DataGrid's layout: column 0 holds the row's link (a) and its colour cells (div, div2)
	/// and in the footer the sum image (HtmlImage); column i (from 1) is the grid column i - 1,
	/// its header cell holds the sort LinkButton, the search HtmlInputCheckBox and the filter
	/// DropDownList, its footer cell a Literal for the total. The Find methods look in the cell for
	/// the control of that type.
	/// </summary>
	public class DataGrid_Control
	{
		private StateBag state;
		private DataGrid dg;
		private User user;

		public DataGrid_Control(StateBag state, DataGrid dg, User user)
		{
			this.state = state;
			this.dg = dg;
			this.user = user;
			if (dg.DataKeyField.Length == 0)
				dg.DataKeyField = "id";
		}

		private bool Bool(string key) { return Parser.ToBool(state[key]); }
		private int Int(string key) { return Parser.ToInt32(state[key]); }

		public bool ShowFilters { get { return Bool("sf"); } set { state["sf"] = value.ToString(); } }
		public bool UseFilterAtOnce { get { return Bool("ufao"); } set { state["ufao"] = value.ToString(); } }
		public bool ShowGrid { get { return Bool("sg"); } set { state["sg"] = value.ToString(); } }
		public bool ShowDetails { get { return Bool("sd"); } set { state["sd"] = value.ToString(); } }
		public bool ShowToolTip { get { return Bool("st"); } set { state["st"] = value.ToString(); } }
		public bool ShowUpperToolbar { get { return Bool("sut"); } set { state["sut"] = value.ToString(); } }
		public bool ShowFooter { get { return Bool("sfo"); } set { state["sfo"] = value.ToString(); } }
		public bool ShowDataSource { get { return Bool("sds"); } set { state["sds"] = value.ToString(); } }
		public bool NoData { get { return Bool("nd"); } set { state["nd"] = value.ToString(); } }

		/// <summary>
		/// The id of the user's susers_vf row of the grid.
		/// </summary>
		public int vf { get { return Int("vf"); } set { state["vf"] = value; } }

		/// <summary>
		/// The sorting column (scolumns id) and direction (ASC, DESC).
		/// </summary>
		public int SortColumn { get { return Int("sci"); } set { state["sci"] = value; } }
		public string SortDirection
		{
			get { string s = Parser.ToString(state["sdir"]); return s.Length == 0 ? "ASC" : s; }
			set { state["sdir"] = value; }
		}

		public int TitleColumn { get { return Int("tci"); } set { state["tci"] = value; } }
		public int LeftPadding { get { return Int("lp"); } set { state["lp"] = value; } }

		/// <summary>
		/// The condition of the grid's query, and with the user's conditions the one of the rows
		/// shown.
		/// </summary>
		public string SystemCondition { get { return Parser.ToString(state["sc"]); } set { state["sc"] = value; } }
		public string FinalDbCondition { get { return Parser.ToString(state["FinalDbCondition"]); } set { state["FinalDbCondition"] = value; } }

		/// <summary>
		/// The record shown in the details and the one before it (id and form).
		/// </summary>
		public int LastDetail_ID { get { return Int("ld"); } set { state["ld"] = value; } }
		public int LastDetail_ID2 { get { return Int("ld2"); } set { state["ld2"] = value; } }
		public int LastDetail_Form { get { return Int("ldf"); } set { state["ldf"] = value; } }
		public int LastDetail_Form2 { get { return Int("ldf2"); } set { state["ldf2"] = value; } }

		/// <summary>
		/// The records just before and after the page shown (0 for none).
		/// </summary>
		public int PrevItem_ID { get { return Int("PrevItem_ID"); } set { state["PrevItem_ID"] = value; } }
		public int PrevItem_Form { get { return Int("PrevItem_Form"); } set { state["PrevItem_Form"] = value; } }
		public int NextItem_ID { get { return Int("NextItem_ID"); } set { state["NextItem_ID"] = value; } }
		public int NextItem_Form { get { return Int("NextItem_Form"); } set { state["NextItem_Form"] = value; } }

		public Color ItemColor { get { return dg.ItemStyle.BackColor; } }
		public Color AlternatingItemColor { get { return dg.AlternatingItemStyle.BackColor; } }

		/// <summary>
		/// Binds the page of the view the grid is on (the first page when the view got shorter),
		/// remembers the records around it and returns the index of its first row in the view.
		/// </summary>
		public int DataBind(DataView dv)
		{
			int start = dg.CurrentPageIndex * dg.PageSize;
			if (start >= dv.Count)
				start = dg.CurrentPageIndex = 0;

			dg.DataSource = dv;
			dg.DataBind();

			PrevItem_ID = start > 0 ? Parser.ToInt32(dv[start - 1]["id"]) : 0;
			NextItem_ID = start + dg.PageSize < dv.Count ? Parser.ToInt32(dv[start + dg.PageSize]["id"]) : 0;
			return start;
		}

		/// <summary>
		/// The id of row n of the page; before the first row the previous record, after the last
		/// one the next record.
		/// </summary>
		public int Items_ID(int n)
		{
			if (n < 0) return PrevItem_ID;
			if (n >= dg.Items.Count) return NextItem_ID;
			return Parser.ToInt32(dg.DataKeys[n]);
		}

		/// <summary>
		/// The form of row n of a data set's page, read from the row's link
		/// (_Go(form, id, ...)); before the first row and after the last one the forms of the
		/// records around the page.
		/// </summary>
		public int Items_Form(int n)
		{
			if (n < 0) return PrevItem_Form;
			if (n >= dg.Items.Count) return NextItem_Form;
			HtmlAnchor a = (HtmlAnchor)dg.Items[n].FindControl("a");
			string s = a == null ? null : a.Attributes["onclick"];
			if (s == null || s.IndexOf('(') == -1) return 0;
			s = s.Substring(s.IndexOf('(') + 1);
			return Parser.ToInt32(s.Substring(0, s.IndexOf(',') == -1 ? s.Length : s.IndexOf(',')).Trim());
		}

		/// <summary>
		/// The row of the page whose details are shown, -1 when it is not on the page.
		/// </summary>
		public int Items_Index_DataGrid()
		{
			for (int i = 0; i < dg.Items.Count; i++)
				if (Items_ID(i) == LastDetail_ID)
					return i;
			return -1;
		}

		public int Items_Index_DataSet()
		{
			for (int i = 0; i < dg.Items.Count; i++)
				if (Items_ID(i) == LastDetail_ID && Items_Form(i) == LastDetail_Form)
					return i;
			return -1;
		}

		/// <summary>
		/// A click on a column's header sorts by it; a second click turns the direction.
		/// </summary>
		public void SwapSort(DataGridCommandEventArgs e)
		{
			int column = Parser.ToInt32(e.CommandArgument);
			if (column == SortColumn)
				SortDirection = SortDirection == "ASC" ? "DESC" : "ASC";
			else
			{
				SortColumn = column;
				SortDirection = "ASC";
			}
		}

		/// <summary>
		/// Stores the record shown in the details, and the one before it, in the user's grid row.
		/// </summary>
		public static void SaveLastDetail(int id, int form, int id2, int form2, int vf, DbConnection conn)
		{
			if (vf == 0) return;
			DbCommand cmd = new DbCommand(conn);
			DataSaver ds = new DataSaver("susers_vf", vf, cmd);
			ds.Add("lastdetail", id);
			ds.Add("lastdetailform", form);
			ds.Add("lastdetail_", id2);
			ds.Add("lastdetailform_", form2);
			ds.Execute();
			cmd.Dispose();
		}

		/// <summary>
		/// The stored page index (0 for none) and number of rows a page (10 for none).
		/// </summary>
		public static int ParsePageIndex(object value)
		{
			int n = Parser.ToInt32(value);
			return n < 0 ? 0 : n;
		}

		public static int ParsePageSize(object value)
		{
			int n = Parser.ToInt32(value);
			return n <= 0 ? 10 : n;
		}

		/// <summary>
		/// Whether the records of the query's form can be put in order: the form has an editable
		/// whole-number text box to hold it (as DataGrid_SortOrder offers).
		/// </summary>
		public static bool SortOrder(QueryBuilder qb, DbConnection conn)
		{
			DataTable columns = ColumnInfo.Get(qb.FormInfo.ID, true, false, true, User.Current, conn);
			bool b = false;
			foreach (DataRow row in columns.Rows)
				if (row["type"].ToString() == "TextBox" && row["validation"].ToString() == "Integer" && Parser.ToBool(row["editmode"]))
					b = true;
			return b;
		}

		private static Control Find(DataGrid dg, ListItemType type, int cell, System.Type control)
		{
			if (dg.Controls.Count == 0) return null;
			foreach (Control c in dg.Controls[0].Controls)
			{
				DataGridItem item = c as DataGridItem;
				if (item != null && item.ItemType == type)
					return cell < item.Cells.Count ? Find(item.Cells[cell], control) : null;
			}
			return null;
		}

		private static Control Find(Control parent, System.Type control)
		{
			foreach (Control c in parent.Controls)
			{
				if (control.IsInstanceOfType(c)) return c;
				Control found = Find(c, control);
				if (found != null) return found;
			}
			return null;
		}

		public static DropDownList FindDropDownList(int i, DataGrid dg)
		{
			return (DropDownList)Find(dg, ListItemType.Header, i, typeof(DropDownList));
		}

		public static HtmlInputCheckBox FindCheckBox(int i, DataGrid dg)
		{
			return (HtmlInputCheckBox)Find(dg, ListItemType.Header, i, typeof(HtmlInputCheckBox));
		}

		public static LinkButton FindLinkButton(int i, bool header, DataGrid dg)
		{
			return (LinkButton)Find(dg, header ? ListItemType.Header : ListItemType.Footer, i, typeof(LinkButton));
		}

		public static Literal FindLiteral(int i, bool header, DataGrid dg)
		{
			return (Literal)Find(dg, header ? ListItemType.Header : ListItemType.Footer, i, typeof(Literal));
		}

		public static HtmlImage FindImage(DataGrid dg)
		{
			return (HtmlImage)Find(dg, ListItemType.Footer, 0, typeof(HtmlImage));
		}

		private static bool Numeric(DataRow column)
		{
			string type = Type.GetType(column["type"].ToString(), column["validation"].ToString());
			return type == Type.Integer || type == Type.Double;
		}

		private static string Total(double value, DataRow column, User user)
		{
			return Html.InNobr(HttpUtility.HtmlEncode(user.FormatDouble(System.MathExt.Round(value, 2))));
		}

		/// <summary>
		/// The total of a number column over the rows of the view, "" for other columns.
		/// </summary>
		public static string CalculateFooter(DataView dv, DataRow column, User user)
		{
			if (!Numeric(column)) return "";
			string alias = column["alias"].ToString();
			double sum = 0;
			for (int i = 0; i < dv.Count; i++)
				sum += Parser.ToDouble(dv[i][alias]);
			return Total(sum, column, user);
		}

		/// <summary>
		/// The totals of the number columns for many rows, summed by the database over the rows of
		/// the condition, into the footer.
		/// </summary>
		public void CalculateFooter(ArrayList columns, string condition, QueryBuilder qb, User user, DbConnection conn)
		{
			for (int i = 0; i < columns.Count; i++)
			{
				DataRow column = (DataRow)columns[i];
				Literal l = FindLiteral(i + 1, false, dg);
				if (l == null) continue;
				if (!Numeric(column))
				{
					l.Text = "";
					continue;
				}
				DbCommand cmd = new DbCommand("SELECT SUM(" + column["dbname2"] + ") FROM " + qb.FormInfo.DbName + qb.Join + QueryBuilder.WHERE(condition, false), conn);
				object o = cmd.ExecuteScalar();
				cmd.Dispose();
				l.Text = Total(Parser.ToDouble(o), column, user);
			}
		}

		/// <summary>
		/// The texts of the search row: its label (with the hint), the buttons; Enter in the box
		/// searches.
		/// </summary>
		public static void SetupSearch(TextBox tbSearch, Literal lSearch, Button btSearch, Button btCancelSearch, Button btCancelAll, User user)
		{
			lSearch.Text = "<label for=\"" + tbSearch.ClientID + "\">" + user.Dictionary[843] + ": </label><img src=\"Images/Help2.gif\" width=\"15\" height=\"12\" border=\"0\" align=\"" + (DomLib.IsOpera ? "absmiddle" : "texttop") + "\" style=\"cursor:help\" onmouseover=\"" + ToolTip.OnMouseOver(user.Dictionary[1165]) + "\">";
			btSearch.Text = user.Dictionary[843];
			btCancelSearch.Text = user.Dictionary[121];
			if (btCancelAll != null) btCancelAll.Text = user.Dictionary[791];
			Client.ActivateClick(Client.Event.Set, tbSearch, null, btSearch);
		}

		/// <summary>
		/// The search row, and the columns of the details to search in too (chbs, values their
		/// index in detailColumns), opened and closed by imSearchPlus.
		/// </summary>
		public void SetupSearch(ArrayList gridColumns, ArrayList detailColumns, TextBox tbSearch, Literal lSearch, Button btSearch, Button btCancelSearch, Button btCancelAll, HtmlImage imSearchPlus, HtmlTable ts, CheckBoxList chbs, HyperLink hlESearch)
		{
			SetupSearch(tbSearch, lSearch, btSearch, btCancelSearch, btCancelAll, user);

			chbs.Items.Clear();
			if (detailColumns != null)
				for (int i = 0; i < detailColumns.Count; i++)
				{
					DataRow row = (DataRow)detailColumns[i];
					ListItem li = new ListItem(user.Translate(row["name"]), i.ToString());
					li.Selected = Parser.ToBool(row["search"]);
					chbs.Items.Add(li);
				}

			ts.Visible = imSearchPlus.Visible = hlESearch.Visible = chbs.Items.Count != 0;
			hlESearch.Text = user.Join("", user.Dictionary[843], "...");
			hlESearch.Attributes["onclick"] = imSearchPlus.Attributes["onclick"] =
				"var c = " + Client.ID(chbs) + ", i = " + Client.ID(imSearchPlus) + "; if (c.style.display == 'none') { c.style.display = ''; i.src = 'Images/Minus.gif'; } else { c.style.display = 'none'; i.src = 'Images/Plus.gif'; } return false;";
		}

		/// <summary>
		/// The header of the grid: each column's name as the link that sorts by it (the sorting
		/// column marked), its search check box and, with showFilters, its filter filled from the
		/// rows of the view without the column's own condition (FilterAnalyzer.SetupOrder's order); with setWidths the widths of the columns. hlSearch opens the search
		/// row of table (row 1), which activateSearch opens at once. The filters' choices are saved
		/// with cmd on post back.
		/// </summary>
		public void SetupHeader(HtmlTable table, DataView dv, string dbCondition, string viewCondition, ColumnInfo sortColumn, string sortDirection, HyperLink hlSearch, HtmlTable pickerTable, TextBox tbSearch, Button btSearch, bool activateSearch, bool showFilters, bool setWidths, bool picker, FilterAnalyzer fa, DbCommand cmd)
		{
			foreach (int i in fa.SetupOrder(dbCondition, viewCondition))
			{
				DataRow row = (DataRow)fa.columns[i];
				string name = user.Translate(row["name2"].ToString().Length != 0 ? row["name2"] : row["name"]);

				LinkButton lbt = FindLinkButton(i + 1, true, dg);
				if (lbt != null)
				{
					lbt.CommandName = "sort";
					lbt.CommandArgument = row["columnid"].ToString();
					lbt.Text = Html.InNobr(HttpUtility.HtmlEncode(name) + (sortColumn != null && sortColumn.ID == Parser.ToInt32(row["columnid"]) ? (sortDirection == "DESC" ? " &#9660;" : " &#9650;") : ""));
				}

				HtmlInputCheckBox chb = FindCheckBox(i + 1, dg);
				if (chb != null)
				{
					chb.Checked = fa.Search(row);
					chb.Attributes["title"] = user.Dictionary[843];
				}

				DropDownList ddl = FindDropDownList(i + 1, dg);
				if (ddl != null)
				{
					ddl.Visible = showFilters && fa.ShowFilter(row);
					if (ddl.Visible)
					{
						Controls.ddl_Init(ddl);
						if (fa.Setup(ddl, row, dv, true, null))
							ddl.Items.Add(new ListItem(user.Dictionary[1147], "-3"));
						if (dg.Page.IsPostBack && cmd != null)
							GridColumns.Save(row, cmd);
					}
				}

				if (setWidths && Parser.ToInt32(row["width"]) > 0)
					dg.Columns[i + 1].HeaderStyle.Width = Unit.Pixel(Parser.ToInt32(row["width"]));
			}

			if (hlSearch != null)
			{
				hlSearch.ToolTip = user.Join("", user.Dictionary[843], "...");
				hlSearch.Attributes["onclick"] = "var t = " + Client.ID(table) + "; if (t.rows[1].style.display == '') t.rows[1].style.display = 'none'; else { t.rows[1].style.display = ''; " + Client.ID(tbSearch) + ".focus(); } return false;";
			}
			if (activateSearch)
				Controls.SetDisplay(table.Rows[1].Style, true);
		}
	}
}
