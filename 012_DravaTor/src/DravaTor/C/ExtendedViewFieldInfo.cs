/*
 * Wraps the field rows of one view page, loaded through ViewFieldInfo.Get, and exposes each row's
 * columns through accessors that take a row index. The constructor measures TextBox labels and
 * controls so the widest of each is kept in max. InitControls must run before FillControls: it
 * loads one user control per field into a placeholder with the ID "C" plus the row index, and
 * FillControls later finds each control by that ID. StartTab and FinishTab keep tab state in
 * public fields, and FillControls resets the tab count. Dispose releases the tables, fonts and
 * text analyzer.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace DravaTor.C 
{
  /// <summary>
  /// Each instance works in one of two modes, chosen once in the constructor: admin mode when the
  /// user has administrator rights and is not previewing, user mode otherwise.
  /// </summary>
  public class ExtendedViewFieldInfo
  {
    /// <summary>
    /// Where a chart's legend stands (the alignment values of the chart designer's list).
    /// </summary>
    public enum ALIGNMENT : byte
    {
      LEFT = 0,
      RIGHT = 1,
      TOP = 2,
      BOTTOM = 3
    }

    internal DbConnection conn;
    internal User user;
    internal Moduls.CSS css;

    internal int viewpage = 0;
    /// <summary>
    /// One row per field. Every accessor below reads row i, so i must lie in 0..Count-1.
    /// </summary>
    internal DataTable viewfields;
		/// <summary>
		/// Kept only so Dispose can release the tables behind users_vf and users_vfc. They stay
		/// null until InitControls needs them.
		/// </summary>
		private DataTable users_vf_table;
		private DataTable users_vfc_table;
    /// <summary>
    /// Per-user settings keyed by query. InitControls fills this only when some field is a History,
    /// DataGrid, Calendar, TimeTable, Planner, Map or Tree; otherwise it stays null.
    /// </summary>
    internal Hashtable users_vf;
    /// <summary>
    /// Column settings keyed by query and ctype. InitControls fills this for the same types as
    /// users_vf plus Chart.
    /// </summary>
    internal Hashtable users_vfc;
    /// <summary>
    /// max[0] is the widest TextBox label and max[1] the widest TextBox control with its symbol,
    /// both in pixels. Both stay 0 on a page without a TextBox.
    /// </summary>
    internal int[] max = new int[2];

    internal ArrayList textboxvalues;

    /// <summary>
    /// The constructor overwrites this with the ids of the rows that were actually loaded.
    /// </summary>
    internal string ListOfControls;
    /// <summary>
    /// The two flags are always opposite, set once from the user's rights and preview state.
    /// </summary>
    internal bool adminmode, usermode;
    /// <summary>
    /// The analyzer and both fonts are created together when the first TextBox is found, so all
    /// three stay null on pages without one.
    /// </summary>
    private TextAnalyzer ta;
    private System.Drawing.Font regular, bold;

    public System.Web.UI.WebControls.Table HeaderTable;
    public HtmlInputHidden hfTab;
    public Literal jstab;

    /// <summary>
    /// For each TextBox the label width is the bold text width plus 14 and 4 pixels; a label
    /// measured at 60 gives 14 + 60 + 4 = 78. The control width is the field width plus, when a
    /// symbol is set, the regular width of a space and the symbol.
    /// </summary>
    public ExtendedViewFieldInfo(int viewpage, string ListOfControls, User user, DbConnection conn)
    {
      this.viewpage = viewpage;
      this.conn = conn;
      this.user = user;
      this.viewfields = ViewFieldInfo.Get(viewpage, true, ListOfControls, user, conn);
      this.ListOfControls = Rights.Ids(viewfields, "id");
      this.adminmode = user.AdministratorRights && !user.Preview;
      this.usermode = !adminmode;

      for (int i = 0; i < this.Count; i++)
        if (Type(i) == "TextBox")
        {
          if (this.ta == null)
          {
            ta = new TextAnalyzer();

            // Only the first family of a comma-separated list is used, so "Arial, sans-serif"
            // becomes "Arial".
            string s = CSS.FontFamily(conn);
            int n = s.IndexOf(',');
            if (n != -1)
              s = s.Substring(0, n);
            // Both fonts are built in pixel units so their measurements match the pixel widths
            // stored in the field rows.
            int fontSize = CSS.FontSize2(CSS.FontSize(conn));
            regular = new Font(s, fontSize, GraphicsUnit.Pixel);
            bold = new Font(s, fontSize, FontStyle.Bold, GraphicsUnit.Pixel);
          }

          int labelWidth = 14 + ta.Width(Name(i), bold) + 4;
          if (labelWidth > max[0])
            max[0] = labelWidth;

          int controlWidth = Width(i) + (Symbol(i).Length == 0 ? 0 : ta.Width(" " + Symbol(i), regular));
          if (controlWidth > max[1])
            max[1] = controlWidth;
        }
    }
    /// <summary>
    /// The fonts are released inside the analyzer check because the constructor creates all three
    /// together.
    /// </summary>
    public void Dispose()
    {
      viewfields.Dispose();      
      viewfields = null;
			if (users_vf_table != null)
			{
				users_vf_table.Dispose();
				users_vf_table = null;
			}
			if (users_vfc_table != null)
			{
				users_vfc_table.Dispose();
				users_vfc_table = null;
			}
      if (ta != null)
      {
        regular.Dispose();
        regular = null;
        bold.Dispose();
        bold = null;
        ta.Dispose();
        ta = null;
      }      
    }

    public int Count
    {
      get
      {
        return viewfields.Rows.Count;
      }
    }
    public int ID(int i)
    {
      return Parser.ToInt32(viewfields.Rows[i]["id"]);      
    }
    public int ViewPage(int i)
    {
      return Parser.ToInt32(viewfields.Rows[i]["viewpage"]);      
    }
		public string Type(int i)
		{
			return viewfields.Rows[i]["type"].ToString();      
		}
		public string Name(int i)
		{
			return viewfields.Rows[i]["name"].ToString();      
		}
		public int Query(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["query"]);      
		}
		public int Query1(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["query1"]);      
		}
		public int Query2(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["query2"]);      
		}
		public int Query3(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["query3"]);      
		}
		public int Form(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["form"]);      
		}
		public string Default(int i)
		{
			return viewfields.Rows[i]["def"].ToString();      
		}
		public int DefaultType(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["default_type"]);   
		}
		public string PrintTemplate(int i)
		{
			return viewfields.Rows[i]["printtemplate"].ToString();      
		}
		public bool RunScript(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["runscript"]);      
		}
		public bool CopyRows(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["copyrows"]);      
		}
		public int Sheet(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["sheet"]);      
		}
		public bool HideHolidays(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["copyrows"]);      
		}
		public bool AlternateColor(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["alternatecolor"]);      
		}
		public bool ByValues(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["byvalues"]);      
		}
		public bool Sheets(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["sheets"]);      
		}
		public bool DenyExport(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["pdf"]);      
		}
		public bool Pdf(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["pdf"]);      
		}
		public string Symbol(int i)
		{
			return viewfields.Rows[i]["symbol"].ToString();      
		}
		public int Width(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["width"]);      
		}
		public int Height(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["height"]);      
		}
		public bool NewRecord(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["newrecord"]);      
		}
		public bool MultiCalendar(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["multicalendar"]);      
		}
		public int TextType(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["texttype"]);      
		}
		public int GotoViewPage(int i)
		{
			return Parser.ToInt32(viewfields.Rows[i]["gotoviewpage"]);      
		}
		public string OnClick(int i)
		{
			return viewfields.Rows[i]["onclick"].ToString();      
		}
		public string Palette(int i)
		{
			return viewfields.Rows[i]["palette"].ToString();      
		}
		public bool ExcelImport(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["excelimport"]);
		}
    public bool Email(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["excelimport"]);
    }
    public bool Enable3D(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["enable3d"]);
    }
    public bool FillTimeGaps(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["enable3d"]);
    }
    public bool RightAngleAxes(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["rightangleaxes"]);
    }
    public int Perspective(int i)
    {
      return Parser.ToInt32(viewfields.Rows[i]["texttype"]);      
    }
    



    public bool XAuto(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["xauto"]);
    }
    public bool ShowFilters(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["showfilters"]);
    }
    public bool UseFilterAtOnce(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["usefilteratonce"]);
    }
    public bool ShowGrid(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["showgrid"]);
    }
    public bool ShowDetails(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["showdetails"]);
    }
    public bool ShowToolTip(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["showtooltip"]);
    }
		public bool ShowUpperToolbar(int i)
		{
			return Parser.ToBool(viewfields.Rows[i]["showuppertoolbar"]);
		}
    public bool ShowFooter(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["showfooter"]);
    }

    public string Font(int i)
    {
      return viewfields.Rows[i]["font"].ToString();
    }
    public int Size(int i)
    {
      return Parser.ToInt32(viewfields.Rows[i]["size"]);
    }
    public int Alignment(int i)
    {
      return Parser.ToInt32(viewfields.Rows[i]["alignment"]);
    }
    public bool DenyCustomization(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["alternatecolor"]);
    }
    public bool DenyOpen(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["byvalues"]);
    }
    public bool ActivateSearch(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["copyrows"]);
    }
    public bool MultipleAssignment(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["multipleassignment"]);
    }
    public bool Portlet(int i)
    {
      return Parser.ToBool(viewfields.Rows[i]["portlet"]);
    }

    /// <summary>
    /// True only when this field and the one before it are both buttons, so a run of buttons can
    /// share one row. Row 0 never snaps.
    /// </summary>
    public bool SnapToPrevious(int i)
    {
      if (i > 0 && Type(i - 1) == "Button" && Type(i) == "Button")
        return true;
      return false;
    }

    public string ReplaceVariables(string value, bool javascript)
    {
			ReplaceVariables(ref value, javascript);
			return value;
    }
    /// <summary>
    /// Empty input is left as it is. Otherwise StringAnalyzer.Eval runs first with this object as
    /// its field source, and JavaScript.ReplaceVariables then runs on that result.
    /// </summary>
    public void ReplaceVariables(ref string value, bool javascript)
    {
			if (value.Length > 0)
			{
				StringAnalyzer.Eval(ref value, null, null, this, null, null, false, javascript, user, conn);
				JavaScript.ReplaceVariables(ref value, user);
			}
    }

    /// <summary>
    /// Builds comma lists of query ids so the per-user settings are loaded in one call before any
    /// control initializes. With a DataGrid on query 5 and a Chart on query 9, queries1 is "5" and
    /// queries2 is "5, 9".
    /// </summary>
    public void InitControls(Page page, PlaceHolder ph)
    {
      System.Text.StringBuilder queries1 = new System.Text.StringBuilder(), queries2 = new System.Text.StringBuilder();
      int i;
      string type;
      for (i = 0; i < this.Count; i++)
      {
        type = this.Type(i);
        if (type == "History" || type == "DataGrid" || type == "Calendar" || type == "TimeTable" || type == "Planner" || type == "Map" || type == "Tree")
        {
          if (queries1.Length != 0)
            queries1.Append(", ");
          queries1.Append(Query(i));
          if (queries2.Length != 0)
            queries2.Append(", ");
          queries2.Append(Query(i));
        }
        else if (type == "Chart")
        {
          if (queries2.Length != 0)
            queries2.Append(", ");
          queries2.Append(Query(i));
        }
      }

      if (queries1.Length != 0)
      {
				// One id gives "query = 5" and several give "query IN (5, 7)".
				this.users_vf = Data.Hashtable(users_vf_table = Data.Get("SELECT * FROM susers_vf WHERE userid = " + this.user.ID + " AND query" + (queries1.ToString().IndexOf(',') == -1 ? " = " + queries1.ToString() : " IN (" + queries1.ToString() + ")"), conn), "query");
      }
      if (queries2.Length != 0)
      {
				this.users_vfc = Data.Hashtable(users_vfc_table = ColumnInfo.Columns(queries2.ToString(), user, conn), "query", "ctype");
      }

      Control control;
      QueryBuilder qb;
      for (i = 0; i < this.Count; i++)
      {
        type = this.Type(i);
        // A QueryBuilder is made only for DataGrid and LiteDataGrid. A DataGrid whose builder
        // reports Statistics loads _DataGrid2.ascx instead of _DataGrid.ascx.
        qb = type == "DataGrid" || type == "LiteDataGrid" ? new QueryBuilder(Query(i), false, this, user, conn, false) : null;
        control = page.LoadControl("_" + type + (type == "DataGrid" && qb.Statistics ? "2" : "") + ".ascx");
        // FindControl and FillControls look controls up by this "C" plus index ID, so it must
        // match the row order.
        control.ID = "C" + i;
        ph.Controls.Add(control);
        // Types not listed here, such as TextBox or Title, are still loaded and added but get no
        // InitControl call.
        switch (type)
        {
          case "Tab":
            ((_Tab)control).InitControl(this, i);
            break; 
          case "History":
            ((_History)control).InitControl(this, i);
            break;
          case "DataGrid": 
            if (control is _DataGrid) 
              ((_DataGrid) control).InitControl(qb, this, i);
            else // _DataGrid2
              ((_DataGrid2) control).InitControl(qb, this, i);
            break; 
          case "LiteDataGrid":
            ((_LiteDataGrid)control).InitControl(qb, this, i);
            break; 
          case "DataSet": 
            ((_DataSet)control).InitControl(this, i);
            break; 
          case "Calendar": 
            ((_Calendar)control).InitControl(this, i);
            break; 
          case "TimeTable": 
            ((_TimeTable)control).InitControl(this, i);
            break; 
          case "Planner": 
            ((_Planner)control).InitControl(this, i);
            break; 
          case "Chart": 
            ((_Chart)control).InitControl(this, i);
            break; 
          case "Map": 
            ((_Map)control).InitControl(this, i);
            break;
          case "Tree": 
            ((_Tree)control).InitControl(this, i);
            break; 
          case "eMail": 
            ((_Email)control).InitControl(this, i);
            break;
          case "Button": 
            ((_Button)control).InitControl(this, i);
            break; 
        }
      }
    }
      
    public Control FindControl(Page page, int i)
    {
      return page.FindControl("C" + i);
    }

    /// <summary>
    /// Resets Tab so tab ids restart at divTab_0 for each fill. It relies on InitControls having
    /// run on the same page so every "C" plus index lookup finds its control. Only Calendar also
    /// receives the page's App.
    /// </summary>
    public void FillControls(Page page, ViewPageInfo vpi)
    {
      Tab = 0;
      for (int i = 0; i < Count; i++)
      {
          Control control = FindControl(page, i);
          string type = Type(i);
          switch (type)
          {
              case "TextBox":
                  ((_TextBox)control).FillControl(this, i);
                  break;
              case "Title":
                  ((_Title)control).FillControl(this, i);
                  break;
              case "Tab":
                  ((_Tab)control).FillControl(this, i);
                  break;
              case "RichText":
                  ((_RichText)control).FillControl(this, i);
                  break;
              case "History":
                  ((_History)control).FillControl(this, i);
                  break;
              case "DataGrid":
                  if (control is _DataGrid)
                      ((_DataGrid)control).FillControl(this, i);
                  else // _DataGrid2
                      ((_DataGrid2)control).FillControl(this, i);
                  break;
              case "LiteDataGrid":
                  ((_LiteDataGrid)control).FillControl(this, i);
                  break;
              case "DataSet":
                  ((_DataSet)control).FillControl(this, i);
                  break;
              case "Calendar":
                  ((_Calendar)control).FillControl(this, i, vpi.App);
                  break;
              case "TimeTable":
                  ((_TimeTable)control).FillControl(this, i);
                  break;
              case "Planner":
                  ((_Planner)control).FillControl(this, i);
                  break;
              case "Chart":
                  ((_Chart)control).FillControl(this, i);
                  break;
              case "Map":
                  ((_Map)control).FillControl(this, i);
                  break;
              case "News":
                  ((_News)control).FillControl(this, i);
                  break;
              case "Tree":
                  ((_Tree)control).FillControl(this, i);
                  break;
              case "eMail":
                  ((_Email)control).FillControl(this, i);
                  break;
              case "Button":
                  ((_Button)control).FillControl(this, i);
                  break;
              case "HTML":
                  ((_HTML)control).FillControl(this, i);
                  break;
              case "JavaScript":
                  ((_JavaScript)control).FillControl(this, i);
                  break;
              case "Space":
                  ((_Space)control).FillControl(this, i);
                  break;
          }
      }
    }

    /// <summary>
    /// In user mode this clears the inline style of the first cell. Inside an open tab, for a field
    /// not snapped to a preceding button, it also adds 10px left padding and sets class ft on every
    /// first cell. In admin mode it wires drag and drop and an edit link; i == -1 uses
    /// DragDrop.LastID and skips the link.
    /// </summary>
    public void SetupFirst(HtmlTable table1, HtmlTable table2, HtmlAnchor a, int i)
    {
      if (usermode)
      {
        table1.Rows[1].Cells[0].Attributes.Remove("style");

        if (OpenTab && !ValidSnap(i))
        {
          if (Type(i) == "Space")
            table1.Rows[1].Cells[3].Style["padding-left"] = "10px";
          else if (Type(i) != "TextBox" && Type(i) != "Title" && Type(i) != "HTML" && Type(i) != "JavaScript")
            table1.Rows[1].Cells[table1.Rows[1].Cells.Count == 2 ? 1 : 2].Style["padding-left"] = "10px";
          // class
          foreach (HtmlTableRow Row in table1.Rows)
            Row.Cells[0].Attributes["class"] = "ft";
        }
      }
      else
      {
        if (table2 != null)
          table2.Attributes["onmousedown"] = "cancelBubble2(event);";

        if (i == -1)
          DragDrop.Setup(table1, DragDrop.LastID, conn.ClientEvents);
        else
        {
          DragDrop.Setup(table1, ID(i), conn.ClientEvents);
          if (DragDrop.ActiveItem == ID(i))
            DragDrop.SelectItem(table1, conn.ClientEvents);

          a.Visible = true;
          // The link title is the user's dictionary entry followed by "...".
          a.Title = user.Join("", user.Dictionary[576], "...");
          // Opens the editor page named after the field type, passing the field id and the current
          // view page. The trailing return false stops the anchor's own navigation.
          a.Attributes["onclick"] = Client.Open("ViewFields/" + Type(i) + ".aspx?id=" + ID(i) + "&viewpage=" + QS.ViewPage) + " return false;";
          foreach (HtmlTableRow Row in table1.Rows)
          {
            Row.Cells[0].Attributes["onmousedown"] = "cancelBubble2(event);";
            Row.Cells[0].Style["padding-right"] = "10px";
          }
        }
      }

      

    }
    public void SetupFirst(HtmlTable table1, HtmlTable table2, Literal f0, Literal f1, HtmlAnchor a, HtmlGenericControl lbl, int i)
    {
      SetupFirst(table1, table2, a, i);
      
      // Spaces become &nbsp; so the label does not wrap.
      lbl.InnerHtml = Name(i).Replace(" ", "&nbsp;");
    }

    /// <summary>
    /// Returns the first column of the first row of the field's query, cut down to its ColumnInfo
    /// column. The result is empty when there is no query, the builder has no ID or no row comes
    /// back. Any exception yields the dictionary error text plus "!". The builder is disposed in
    /// finally on every path.
    /// </summary>
    public string QueryValue(int i)
    {
      string Value = "";
      if (Query(i) != 0)
      {
        QueryBuilder qb = new QueryBuilder(Query(i), user, conn);
        if (qb.ID != 0)
          try
          {
            qb.ExcludeAllColumns();
            qb.Include(qb.ColumnInfo);
            DbCommand cmd = new DbCommand(qb.GetQuery(1), conn);
            DbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
              Value = dr[0].ToString();
            dr.Close();
            cmd.Dispose();
          }
          catch
          {
            Value = user.Join("", user.Dictionary[318], "!");
          }
          finally
          {
            qb.Dispose();
            qb = null;
          }
      }

      return Value;
    }

    /// <summary>
    /// Does nothing in admin mode. For buttons at rows 2, 3 and 4 the output is: row 2 opens
    /// "&lt;table&gt;&lt;tr&gt;&lt;td&gt;" and closes its cell; row 3 opens a padded cell and
    /// closes it; row 4 also closes the table, because it is last or the next field does not snap.
    /// Snapped fields hide the first two cells of each row of Table1.
    /// </summary>
    public void SetupSnap(int i, Literal snap, Literal snap2, HtmlTable Table1)
    {
      if (adminmode)
        return;

      if (ValidSnap(i))
      {
        snap.Text = "<td vAlign=\"top\" style=\"padding-left: 4px\">";
        snap2.Text = "</td>" + (i == Count - 1 || i < Count - 1 && !SnapToPrevious(i+1) ? "</tr></table>" : "");
        foreach (HtmlTableRow Row in Table1.Rows)
          Row.Cells[0].Visible = Row.Cells[1].Visible = false;
      }
      else if (i < Count - 1 && SnapToPrevious(i+1))
      {
        snap.Text = "<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td vAlign=\"top\">";
        snap2.Text = "</td>";
      }

    }
    private bool ValidSnap(int i)
        {
      return SnapToPrevious(i) && i > 0 && SnapType(Type(i - 1));
        }
    private bool SnapType(string type)
        {
      return type == "Button";
    }

    #region Tabs
    internal short TabIndex = 1;
    /// <summary>
    /// Tab counts the tabs opened and numbers their divTab_ ids. ActiveTab is the index of the last
    /// tab opened. OpenTab tells StartTab to close the previous tab first.
    /// </summary>
    public int Tab = 0;
    public int ActiveTab = 0;
    public bool OpenTab = false;
    /// <summary>
    /// The first call returns a table with id divTab_0 and leaves Tab at 1 and ActiveTab at 0. A
    /// second call first closes that table, then opens divTab_1.
    /// </summary>
    public string StartTab()
    {
      string output = OpenTab ? "</td></tr></table><!-- END TAB -->" : "";
      output += "<!-- START TAB --><table id=\"divTab_" + Tab++ +
        "\" width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"border-bottom:#919b9c 1px solid;\"><tr><td>";
      OpenTab = true;
      ActiveTab = Tab - 1;
      return output;
    }
    /// <summary>
    /// Returns the closing markup even when no tab is open.
    /// </summary>
    public string FinishTab()
    {
      OpenTab = false;
      return "</td></tr></table><!-- END TAB -->";
    }
    #endregion


  }
}
