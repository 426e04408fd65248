/*
 * An ASP.NET page, for administrators only, that edits a stored query. The user picks a source
 * form and a second form and edits four grids: conditions, columns, headers and colors. The page
 * also holds the value, color, sort, date, statistics and join settings, and saves all of it
 * through C.QueryBuilder.Save. Page state is kept in Session under the request URL instead of in
 * the page. Each postback reads a grid into a DataTable with SaveGrid_*, changes the table and
 * rebinds it with LoadGrid_*. Save and delete end by writing a query id into the opener window and
 * closing the popup.
 */
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor {
	public class QueryBuilder_Page : System.Web.UI.Page {
		// Designer
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.DropDownList ddlSortDirection;
		protected System.Web.UI.WebControls.Button btGoTable;
		protected System.Web.UI.WebControls.DropDownList ddlApps;
		protected System.Web.UI.WebControls.DropDownList ddlAppGroups;
		protected System.Web.UI.WebControls.DropDownList ddlSortColumn;
		protected System.Web.UI.WebControls.Label lblSortColumn;
		protected System.Web.UI.WebControls.Literal lFormPicker;
		protected System.Web.UI.WebControls.Label lblTable;
		protected System.Web.UI.WebControls.Label lblColorColumn;
		protected System.Web.UI.WebControls.Label lblDateColumn;
		protected System.Web.UI.WebControls.DropDownList ddlColorColumn;
		protected System.Web.UI.WebControls.DropDownList ddlDateColumn;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.DropDownList ddlValueColumn;
		protected System.Web.UI.WebControls.Label lblValueColumn;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btDeleteQuery;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Button btCondition;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.Label lblEmpty1;
		protected System.Web.UI.WebControls.Label lblEmpty2;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.Button btColumn;
		protected System.Web.UI.WebControls.Label lblDefault;
		protected System.Web.UI.WebControls.TextBox tbDefaultDate;
		protected System.Web.UI.HtmlControls.HtmlImage imDatePicker;
		protected System.Web.UI.WebControls.RangeValidator rvDefaultDate;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Label lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbStatistics;
		protected System.Web.UI.WebControls.Label lblEmpty3;
		protected System.Web.UI.WebControls.Label lblEmpty4;
		protected System.Web.UI.WebControls.Button btHeader;
		protected System.Web.UI.WebControls.Button btColor;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		/// <summary>
		/// braA, c, ope, fc, braB and ao, like t and a below, are refilled on every request in
		/// Page_Load and handed to the grid load and save calls.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList braA;
		protected System.Web.UI.WebControls.DropDownList c;
		protected System.Web.UI.WebControls.DropDownList ope;
		protected System.Web.UI.WebControls.DropDownList braB;
		protected System.Web.UI.WebControls.DropDownList ao;
		protected System.Web.UI.WebControls.DataGrid dg1;
		protected System.Web.UI.WebControls.DataGrid dg2;
		protected System.Web.UI.WebControls.DataGrid dg3;
		protected System.Web.UI.WebControls.DataGrid dg4;
		protected System.Web.UI.WebControls.DropDownList t;
		protected System.Web.UI.WebControls.DropDownList a;
		protected System.Web.UI.WebControls.DropDownList fc;
		protected System.Web.UI.WebControls.Literal lColumns;
		protected System.Web.UI.HtmlControls.HtmlInputButton btHelp;
		protected System.Web.UI.HtmlControls.HtmlTable TableButtons;
		protected System.Web.UI.HtmlControls.HtmlTable Table6;
		protected System.Web.UI.WebControls.Literal lColors;
		protected System.Web.UI.WebControls.Label lblTable2;
		protected System.Web.UI.WebControls.DropDownList ddlForms;
		protected System.Web.UI.WebControls.Literal lFormPicker2;
		protected System.Web.UI.WebControls.DropDownList ddlForms2;
		protected System.Web.UI.WebControls.DropDownList ddlApps2;
		protected System.Web.UI.WebControls.DropDownList ddlAppGroups2;
		protected System.Web.UI.HtmlControls.HtmlTable Table7;
		protected System.Web.UI.WebControls.Label lblType;
		protected System.Web.UI.WebControls.DropDownList ddlJoin;
		/// <summary>
		/// Each add button is assigned to DragDrop1.InsertNewLineButton in Page_Load. lbt_Click
		/// later matches DragDrop1.Command against those buttons' IDs.
		/// </summary>
		protected DragDrop DragDrop1;


		// --- Session state ---
		protected override object LoadPageStateFromPersistenceMedium() {
			// View state is read back from Session under the full request URL, so state lives on
			// the server for the session's lifetime. A URL with a different query string gets its
			// own slot.
			return Session[Request.Url.ToString()];
		}
		protected override void SavePageStateToPersistenceMedium(object viewState) {
			Session[Request.Url.ToString()] = viewState;
			// The real state has already gone to Session. An empty __VIEWSTATE field is still
			// emitted so the posted form carries the key ASP.NET looks for when it decides whether
			// a request is a postback.
			this.RegisterHiddenField("__VIEWSTATE", "");
		}


		// --- Properties ---
		public string Type {
			get {
				// The query type comes from the "type" query-string value. Most of the visibility
				// and validation rules below compare it against fixed names such as "DataGrid",
				// "Chart" or "InQuery".
				return Parser.ToString(Request.QueryString["type"]);
			}
		}
		public int Form {
			get {
				// The selected form id is kept as an attribute of dg1 so it travels in view state,
				// and therefore in Session, across postbacks. btGoTable_Click changes it.
				return Parser.ToInt32(dg1.Attributes["Form"]);
			}
			set {
				dg1.Attributes["Form"] = value.ToString();
			}
		}
		public int _Form {
			get {
				// Holds the form id the query was loaded with. btSave_Click compares Form against
				// it: when they differ, the query is saved under id 0 instead of updating the
				// existing one.
				return Parser.ToInt32(dg1.Attributes["_Form"]);
			}
			set {
				dg1.Attributes["_Form"] = value.ToString();
			}
		}
		public int _Form2 {
			get {
				// Holds the second form's id as loaded. btSave_Click compares the ddlForms2
				// selection against it when it decides whether the opener must be told of a
				// change.
				return Parser.ToInt32(dg1.Attributes["_Form2"]);
			}
			set {
				dg1.Attributes["_Form2"] = value.ToString();
			}
		}
		public bool ValueColumn {
			get {
				// Marks the types that need a value column. It decides the visibility of Table2
				// row 1 and makes a non-zero ddlValueColumn selection mandatory on save.
				return Type == "TextBox" || Type == "TextArea" ||
					Type == "ComboBox" || Type == "ListBox" || Type == "MultiListBox" ||
					Type == "Radio" ||
					Type == "Title" ||
					Type == "Tree" ||
					Type == "HelpQuery" || Type == "FilterQuery" || Type == "ScriptQuery" || Type == "InQuery";
			}
		}


		// --- Page load ---
		private void Page_Load(object sender, System.EventArgs e) {
			bool administrator;
			// For a non-administrator, Table1 is hidden and the method returns before any
			// connection is opened or any control is filled.
			Table1.Visible = administrator = DravaTor.C.User.Current.Administrator;
			if (!administrator) {
				return;
			}

			// Open connection
			SqlConnection conn;
			conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			// One-time setup from the stored query. Postbacks rely on the state saved in Session
			// instead.
			if (!Page.IsPostBack) {
				chbStatistics.Text = Dictionary.Statistics;
				lblEmpty1.Text     = Dictionary.NoConditions;
				lblEmpty2.Text     = Dictionary.NoColumns;
				lblEmpty3.Text     = Dictionary.NoHeaders;
				lblEmpty4.Text     = Dictionary.NoColors;
				btCondition.Text   = Dictionary.AddCondition;
				Client.SetWaitButton(ToolbarTable, 0, btCondition, lblWait);
				btColumn.Text      = Dictionary.AddColumn;
				Client.SetWaitButton(ToolbarTable, 0, btColumn, lblWait);
				btHeader.Text      = Dictionary.AddHeader;
				Client.SetWaitButton(ToolbarTable, 0, btHeader, lblWait);
				btColor.Text       = Dictionary.AddColor;
				Client.SetWaitButton(ToolbarTable, 0, btColor, lblWait);
				btSave.Text        = Dictionary.Save;
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
				btDeleteQuery.Text = Dictionary.Delete;
				Client.SetWaitButton(ToolbarTable, 0, btDeleteQuery, lblWait);
				Client.ActivateDelete(btDeleteQuery, Dictionary.Get("dotaz", "query", "Abfrage", "demande"));

				// The help alert shows a sample header row where A spans 3 cells, B spans 2 and C
				// spans 1. It matches the header syntax 3@A;2@B;1@C, where each number before @ is
				// a span.
				btHelp.Attributes["onclick"] = "alert('" + Client.FormatJS(
					"<TABLE cellSpacing=0 cellPadding=2 width=100% border=1 style=\"MARGIN-BOTTOM: 10px; FONT-SIZE: 11px; FONT-FAMILY: Tahoma\">" +
					"<TR><TD align=center colSpan=3><B>A</B></TD><TD align=center colSpan=2><B>B</B></TD><TD align=center><B>C</B></TD></TR>" +
					"<TR><TD align=center>...</TD><TD align=center>...</TD><TD align=center>...</TD><TD align=center>...</TD><TD align=center>...</TD><TD align=center>...</TD></TR>" +
					"</TABLE>" + Dictionary.Header + ": <B>3@A;2@B;1@C</B>"
				) + "', 'info');";

				// --- DragDrop ---
				DragDrop1.InsertNewLineButton = btCondition;
				DragDrop1.InsertNewLineButton = btColumn;
				DragDrop1.InsertNewLineButton = btHeader;
				DragDrop1.InsertNewLineButton = btColor;


				// --- Existing query ---
				C.QueryBuilder2 r;
				int id;

				// The query is loaded for the id in C.QueryBuilder.QS. An r.ID of 0 is treated as
				// a new query below.
				r = new C.QueryBuilder2(C.QueryBuilder.QS, conn);
				Form  = id = r.FormInfo.ID;		// Must be designated before dg1.DataBind() !
				// Form and _Form start equal, so a save that keeps the same table updates this
				// query in place.
				_Form = id;
				_Form2 = r.FormInfo2.ID;

				// --- Load FormPickers ---
				if (r.ID == 0 && AppGroupInfo.QS != 0 && AppInfo.QS != 0) {
					// New query in current app
					FormPicker.FillControl(ddlAppGroups, AppGroupInfo.QS, null, ddlApps, AppInfo.QS, null, ddlForms, 0, null, btGoTable, lFormPicker, Table1, false, conn);
					// For a new query inside the current app, the second picker starts with no
					// group, app or form selected.
					FormPicker.FillControl(ddlAppGroups2, 0, null, ddlApps2, 0, null, ddlForms2, 0, null, null, lFormPicker2, Table1, true, conn);
				}
				else {
					FormPicker.FillControl(ddlAppGroups, r.FormInfo.AppInfo.AppGroupInfo.ID, null, ddlApps, r.FormInfo.AppInfo.ID, null, ddlForms, r.FormInfo.ID, null, btGoTable, lFormPicker, Table1, false, conn);
					FormPicker.FillControl(ddlAppGroups2, r.FormInfo2.AppInfo.AppGroupInfo.ID, null, ddlApps2, r.FormInfo2.AppInfo.ID, null, ddlForms2, r.FormInfo2.ID, null, null, lFormPicker2, Table1, true, conn);
				}

				// --- Columns ---
				DravaTor.C.Controls.ddl_SelectValue(ddlValueColumn, (id = r.ColumnInfo.ID).ToString(), c, lColumns);
				DravaTor.C.Controls.ddl_SelectValue(ddlColorColumn, (id = r.ColorColumnInfo.ID).ToString(), c, lColumns);
				// The text collected into lColumns by the two calls above is wrapped as client
				// script.
				lColumns.Text = Client.JavaScript(lColumns.Text);
				// Runs after Form is set, because FillColumns lists the columns of Form.
				FillColumns(conn);

				// --- Sorting and date ---
				ddlSortDirection.Items.Add(new System.Web.UI.WebControls.ListItem(Dictionary.Ascending, "ASC"));
				ddlSortDirection.Items.Add(new System.Web.UI.WebControls.ListItem(Dictionary.Descending, "DESC"));
				DravaTor.C.Controls.ddl_SelectValue(ddlSortColumn, (id = r.SortColumnInfo.ID).ToString());
				DravaTor.C.Controls.ddl_SelectValue(ddlSortDirection, r.SortDirection);
				DravaTor.C.Controls.ddl_SelectValue(ddlDateColumn, (id = r.DateColumnInfo.ID).ToString());
				tbDefaultDate.Text = r.DefaultDate;
				chbStatistics.Checked = r.Statistics;
				// The date picker popup receives the textbox's client id in its tb parameter.
				imDatePicker.Attributes["onclick"] = Client.NewWindow(global::System.Config.Root + "DatePicker.aspx?tb=" + tbDefaultDate.ClientID, true);

				// --- Join ---
				ddlJoin.Items.Add(new System.Web.UI.WebControls.ListItem(Dictionary.Get("Ekvivalentní join", "Inner join", "Equi-Join", "Equijoin"), "INNER"));
				ddlJoin.Items.Add(new System.Web.UI.WebControls.ListItem(Dictionary.Get("Levý join", "Left join", "Links-Join", "A gauche"), "LEFT"));
				ddlJoin.Items.Add(new System.Web.UI.WebControls.ListItem(Dictionary.Get("Pravý join", "Right join", "Rechts-Join", "A droite"), "RIGHT"));
				ddlJoin.Items.Add(new System.Web.UI.WebControls.ListItem(Dictionary.Get("Plný join", "Full join", "Full-Join", "Les deux"), "FULL"));
				DravaTor.C.Controls.ddl_SelectValue(ddlJoin, r.Join);

				// --- Load grids ---
				C.QueryBuilder.LoadGrid_Conditions(dg1, r.Conditions, lblEmpty1, btCondition, braA, c, ope, fc, braB, ao);
				QueryBuilder2.LoadGrid_Columns(dg2, r.Columns, r.FormInfo.ID, Type, lblEmpty2, btColumn, c, t, a);
				QueryBuilder2.LoadGrid_Headers(dg3, r.Headers, lblEmpty3, btHeader);
				QueryBuilder2.LoadGrid_Colors(dg4, r.Colors, lblEmpty4, btColor, lColors);

				// --- Hide unused tables ---
				Table2.Rows[1].Visible = ValueColumn;
				Table2.Rows[2].Visible = !(Type == "InQuery" || Type == "DeleteQuery");
				Table2.Rows[4].Visible = Table2.Rows[5].Visible = Type == "DataGrid" || Type == "Chart" || Type == "History";
				Table2.Rows[6].Visible = Type == "DataGrid" || Type == "Chart";
				// Saving needs a chosen form. Deleting needs an existing query id.
				btSave.Enabled = Form != 0;
				btDeleteQuery.Enabled = C.QueryBuilder.QS != 0;
			}


			// --- Condition and Fill ---
			C.QueryBuilder.FillBracketsA(braA);
			C.QueryBuilder.FillColumn(c, Form, true, false, conn);
			C.QueryBuilder.FillOperator(ope, Type != "InQuery");
			if (FormInfo.QS != 0) {
				C.QueryBuilder.FillColumn(fc, FormInfo.QS, true, false, conn);
			}
			C.QueryBuilder.FillBracketsB(braB);
			C.QueryBuilder.FillAndOr(ao);

			// --- Column and Fill ---
			C.QueryBuilder2.FillType(t, Type);
			C.QueryBuilder2.FillAlignment(a);

			// --- Save changes to session ---
			if (Page.IsPostBack) {
				// On postback, the current value and color selections are applied again through
				// ddl_SelectValue. The condition and column grids also pass through their SaveGrid
				// methods before any click handler runs.
				DravaTor.C.Controls.ddl_SelectValue(ddlValueColumn, DravaTor.C.Controls.ddl_SelectedValue(ddlValueColumn));
				DravaTor.C.Controls.ddl_SelectValue(ddlColorColumn, DravaTor.C.Controls.ddl_SelectedValue(ddlColorColumn));
				C.QueryBuilder.SaveGrid_Conditions(dg1);
				QueryBuilder2.SaveGrid_Columns(dg2, c);
			}


			// --- Texts ---
			lTitle.Text = C.ViewFields.Title.Html(Dictionary.Get("SQL Dotaz", "SQL Query", "SQL-Abfrage", "SQL Demande"), C.User.Current);
			string s;
			// s only carries the table caption here; it is reused as the script buffer below.
			lblTable.Text = lblTable2.Text = s = Dictionary.Table;
			lblValueColumn.Text = Dictionary.Column;
			lblSortColumn.Text = Dictionary.SortColumn;
			lblColorColumn.Text = Dictionary.Get("Barva dle", "Color by", "Farbe nach", "Couleur par");
			lblDateColumn.Text = "<nobr>" + Dictionary.Get("Časový úsek dle", "Time span", "Zeitabschnitt nach", "Zone de temps par");
			lblDefault.Text = rvDefaultDate.ErrorMessage = Dictionary.Default;
			lblOptions.Text = Dictionary.Options;
			lblType.Text = Dictionary.Type;
			ValidationSummary1.HeaderText = Dictionary.GetValidationSummary();


			// --- Javascript ---
			s = "function jsOnLoad() { ";
			s += "try { jsParentRow(document.forms[0].";
			s += tbDefaultDate.ClientID;
			s += ", 1).style.display = jsDisplay(ddl_SelectedItem_Value(document.forms[0].";
			s += ddlDateColumn.ClientID;
			s += ") != '0'); } catch (e) {} ";
			s += Client.ResizeTo_Script(Table1) + " }";
			lJavaScript.Text = Client.JavaScript(s + Client.imOverDown(imDatePicker));
			// && binds tighter than ||. "History" always shows row 3, while "DataGrid" shows it
			// only without statistics.
			Table2.Rows[3].Visible = Type == "History" || Type == "DataGrid" && !chbStatistics.Checked;
			// The server sets the same display state that jsOnLoad applies on the client, from
			// ddlDateColumn.
			Table2.Rows[5].Style["display"] = DravaTor.C.Controls.Display(ddlDateColumn.SelectedValue != "0");
			// These panel rules are recomputed on every request, so they follow chbStatistics
			// after any postback.
			Table4.Visible = chbStatistics.Checked && (Type == "DataGrid" || Type == "Chart");
			Table5.Visible = chbStatistics.Checked && Type == "DataGrid";
			Table6.Visible = Type == "Chart";
			Table7.Visible = !chbStatistics.Checked && Type == "DataGrid";


			// --- Panels ---
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
				new string[] { Dictionary.General, Dictionary.Conditions, Dictionary.Columns, Dictionary.Headers, Dictionary.Colors, Dictionary.Join },
				new System.Web.UI.HtmlControls.HtmlTable[] { Table2, Table3, Table4, Table5, Table6, Table7 },
				TableButtons);


			// --- Close connection ---
			conn.Close();
			conn.Dispose();
		}


		// --- Ostatní ---
		protected override void OnInit(System.EventArgs e) {
			// The designer handlers are wired before base.OnInit. The DragDrop1 link-button click
			// is hooked on every request so that drag commands reach lbt_Click.
			InitializeComponent();
			base.OnInit(e);
			DragDrop1.lbt.Click += new System.EventHandler(lbt_Click);
		}


		#region Web Form Designer generated code
		private void InitializeComponent() {
			btGoTable.Click += new System.EventHandler(btGoTable_Click);
			chbStatistics.CheckedChanged += new System.EventHandler(chbStatistics_CheckedChanged);
			dg1.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(dg1_ItemCommand);
			dg2.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(dg2_ItemCommand);
			dg3.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(dg3_ItemCommand);
			dg4.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(dg4_ItemCommand);
			btCondition.Click += new System.EventHandler(btCondition_Click);
			btColumn.Click += new System.EventHandler(btColumn_Click);
			btHeader.Click += new System.EventHandler(btHeader_Click);
			btColor.Click += new System.EventHandler(btColor_Click);
			btSave.Click += new System.EventHandler(btSave_Click);
			btDeleteQuery.Click += new System.EventHandler(btDeleteQuery_Click);
			this.Load += new System.EventHandler(Page_Load);
		}
		#endregion

		private void FillColumns(SqlConnection conn) {
			// Both lists are rebuilt from the columns of Form. The "(ID)" entry and the empty
			// entry both carry value 0, which means the row id or no date column. A column joins
			// the sort list when AllowSorting accepts its type, and joins the date list when it is
			// a DatePicker or has Date validation. Such a column can appear in both lists.
			ExtendedColumnInfo r = new ExtendedColumnInfo(Form, true, true, false, false, null, conn);

			ddlSortColumn.Items.Clear();
			ddlSortColumn.Items.Add(new System.Web.UI.WebControls.ListItem("(ID)", "0"));
			ddlDateColumn.Items.Clear();
			ddlDateColumn.Items.Add(new System.Web.UI.WebControls.ListItem("", "0"));
			for (int i = 0; i < r.Count; i++) {
				if (ColumnInfo2.AllowSorting(r.Type(i))) {
					ddlSortColumn.Items.Add(new System.Web.UI.WebControls.ListItem(r.Name(i), r.ID(i).ToString()));
				}
				if (r.Type(i) == "DatePicker" || r.Validation(i) == "Date") {
					ddlDateColumn.Items.Add(new System.Web.UI.WebControls.ListItem(r.Name(i), r.ID(i).ToString()));
				}
			}
		}
		/// <summary>
		/// Switches the query to another table. _Form is left unchanged, so a later save creates a
		/// new query.
		/// </summary>
		private void btGoTable_Click(object sender, System.EventArgs e) {
			// Open connection
			SqlConnection conn;
			conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();


			Form = Parser.ToInt32(ddlForms.SelectedValue);
			btSave.Enabled = Form != 0;
			// Page_Load has already filled c for the old Form during this request. Clearing it
			// first leaves only the new form's columns in the list.
			c.Items.Clear();
			C.QueryBuilder.FillColumn(c, Form, true, false, conn);
			FillColumns(conn);
			// Only the column grid is round-tripped here, read with the new column list and
			// rebound for the new Form.
			QueryBuilder2.LoadGrid_Columns(dg2, QueryBuilder2.SaveGrid_Columns(dg2, c), Form, Type, lblEmpty2, btColumn, c, t, a);


			// Close connection
			conn.Close();
			conn.Dispose();
		}
		private void chbStatistics_CheckedChanged(object sender, System.EventArgs e) {
		}
		private void dg1_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e) {
			if (e.CommandName == "Delete") {
				// The clicked item's ItemIndex is used as a row index into the DataTable read back
				// from the grid, so it relies on rows and items staying in the same order.
				System.Data.DataTable r = C.QueryBuilder.SaveGrid_Conditions(dg1);
				r.Rows.RemoveAt(e.Item.ItemIndex);
				C.QueryBuilder.LoadGrid_Conditions(dg1, r, lblEmpty1, btCondition, braA, c, ope, fc, braB, ao);
			}
		}
		private void dg2_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e) {
			if (e.CommandName == "Delete") {
				// Same delete round trip as for conditions, applied to the column grid.
				System.Data.DataTable r = QueryBuilder2.SaveGrid_Columns(dg2, c);
				r.Rows.RemoveAt(e.Item.ItemIndex);
				QueryBuilder2.LoadGrid_Columns(dg2, r, Form, Type, lblEmpty2, btColumn, c, t, a);
			}
		}
		private void dg3_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e) {
			if (e.CommandName == "Delete") {
				System.Data.DataTable r = QueryBuilder2.SaveGrid_Headers(dg3);
				r.Rows.RemoveAt(e.Item.ItemIndex);
				QueryBuilder2.LoadGrid_Headers(dg3, r, lblEmpty3, btHeader);
			}
		}
		private void dg4_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e) {
			if (e.CommandName == "Delete") {
				System.Data.DataTable r = QueryBuilder2.SaveGrid_Colors(dg4);
				r.Rows.RemoveAt(e.Item.ItemIndex);
				QueryBuilder2.LoadGrid_Colors(dg4, r, lblEmpty4, btColor, lColors);
			}
		}
		private void btCondition_Click(object sender, System.EventArgs e) {
			System.Data.DataTable t = C.QueryBuilder.SaveGrid_Conditions(dg1);
			DragDrop1.InsertNewLine(t, dg1);
			C.QueryBuilder.LoadGrid_Conditions(dg1, t, lblEmpty1, btCondition, braA, c, ope, fc, braB, ao);
		}
		private void btColumn_Click(object sender, System.EventArgs e) {
			System.Data.DataTable table = QueryBuilder2.SaveGrid_Columns(dg2, c);
			// The field dropdown t is passed to LoadGrid_Columns, so the local table is named
			// table; a local named t would hide that field.
			System.Data.DataRow r = DragDrop1.InsertNewLine(table, dg2);
			// A new column starts as type 2, which is neither the key type 1 nor one of the date
			// types 7 to 10, so it cannot trip the single-key or single-date checks in
			// btSave_Click. Its conditions value is the Hash of a SerializableDataTable built over
			// C.QueryBuilder.ConditionsSchema().
			r["type"] = 2;
			r["column"] = 1;
			r["conditions"] = new SerializableDataTable(C.QueryBuilder.ConditionsSchema().DefaultView).Hash;
			QueryBuilder2.LoadGrid_Columns(dg2, table, Form, Type, lblEmpty2, btColumn, c, t, a);
		}
		private void btHeader_Click(object sender, System.EventArgs e) {
			System.Data.DataTable t = QueryBuilder2.SaveGrid_Headers(dg3);
			DragDrop1.InsertNewLine(t, dg3);
			QueryBuilder2.LoadGrid_Headers(dg3, t, lblEmpty3, btHeader);
		}
		private void btColor_Click(object sender, System.EventArgs e) {
			System.Data.DataTable t = QueryBuilder2.SaveGrid_Colors(dg4);
			DragDrop1.InsertNewLine(t, dg4);
			QueryBuilder2.LoadGrid_Colors(dg4, t, lblEmpty4, btColor, lColors);
		}
		private void btSave_Click(object sender, System.EventArgs e) {
			// Web demo
			if (Sys.WebDemo) {
				Client.CloseWindow();
				return;
			}


			// Load data
			C.QueryBuilder2 r = new C.QueryBuilder2(C.QueryBuilder.QS, null);
			int valueColumn = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ddlValueColumn));
			int colorColumn = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ddlColorColumn));
			System.Data.DataTable conditions = C.QueryBuilder.SaveGrid_Conditions(dg1);
			System.Data.DataTable columns = QueryBuilder2.SaveGrid_Columns(dg2, c);
			System.Data.DataTable keys = C.QueryBuilder2.KeyColumns(columns);
			System.Data.DataTable headers = QueryBuilder2.SaveGrid_Headers(dg3);
			System.Data.DataTable colors = QueryBuilder2.SaveGrid_Colors(dg4);
			FormInfo form2 = new FormInfo(Form, null);


			// Test valid condition
			string condition = "";
			// The condition is built only once a form is chosen. Without FormInfo.QS it comes from
			// C.QueryBuilder2; otherwise it goes through C.QueryBuilder with a Script for
			// FormInfo.QS.
			if (Form != 0) {
				if (FormInfo.QS == 0) {
					condition = new C.QueryBuilder2(form2, conditions, columns).Condition;
				}
				else if (FormInfo.QS != 0) {
					DravaTor.C.Script script = new DravaTor.C.Script(FormInfo.QS, 0, null, null);
					condition = new C.QueryBuilder(form2.DbName, conditions, script, new System.Data.DataTable(), new System.Data.DataTable()).Condition;
				}
			}
			if (condition != "") {
				try {
					// The built condition is tried in a real SELECT against the form's table. Any
					// exception shows InvalidCondition with the SQL error and aborts the save
					// before anything is written.
					Sys.DT("SELECT * FROM [" + form2.DbName + "] WHERE 0=0" + condition);
				}
				catch (System.Exception ex) {
					Client.Error(lblMessage.Text = Dictionary.InvalidCondition, condition + ": " + ex.Message); return;
				}
			}


			// ValueColumn is not optional
			if (ValueColumn && valueColumn == 0) {
				Client.Error(lblMessage.Text = Dictionary.Get("Vyplňte prosím správně následující položky: Sloupec", "Please fill out following entry: Column", "Füllen Sie bitte noch folgende Einträge aus: Spalte", "Veuillez remplir correctement les entrées suivantes: Colonne")); return;
			}


			// --- Check for required columns ---
			int key = 0, date = 0;
			int i;
			// Blank column names are filled as "columnname (TypeName)". That change happens in the
			// columns table that is saved, even though a later check may still abort.
			if (columns.Rows.Count != 0) {
				for (i = 0; i < columns.Rows.Count; i++) {
					if (columns.Rows[i]["name"].ToString() == "") {
						columns.Rows[i]["name"] = columns.Rows[i]["columnname"].ToString() + " (" + C.QueryBuilder2.TypeName(Parser.ToInt32(columns.Rows[i]["type"])) + ")";
					}
				}
				for (i = 0; i < columns.Rows.Count; i++) {
					int type = Parser.ToInt32(columns.Rows[i]["type"]);
					// At most one key column (type 1) and one date column (types 7 to 10) are
					// allowed. A second one returns with an error. key and date keep the chosen
					// column ids for the change test below.
					if (type == 1) {	// Key column
						if (key != 0) {
							Client.Error(lblMessage.Text = Dictionary.Get("Dotaz může obsahovat pouze jeden klíčový sloupec", "Query can contain only one key column", "Die Abfrage kann nur eine Schlüssel-Spalte enthalten", "Query can contain only one key column")); return;
						}
						key = Parser.ToInt32(columns.Rows[i]["column"]);
					}
					else if (type == 7 || type == 8 || type == 9 || type == 10) {	// Date
						if (date != 0) {
							Client.Error(lblMessage.Text = Dictionary.Get("Dotaz může obsahovat pouze jeden datumový sloupec", "Query can contain only one date column", "Die Abfrage kann nur eine Datum-Spalte enthalten", "Query can contain only one date column")); return;
						}
						date = Parser.ToInt32(columns.Rows[i]["column"]);
					}
				}
			}


			// --- Save to database ---
			int form;
			int qs = 0;
			form = Parser.ToInt32(ddlForms2.SelectedValue);
			// When the table was switched since loading, Save is called with id 0. Otherwise the
			// current query id is updated. Either way qs receives the id Save returns.
			if (Form != _Form) {
				// Different table - Must re-create the query from scratch
				qs = C.QueryBuilder.Save(0, Form, form, valueColumn,
					Parser.ToInt32(ddlSortColumn.SelectedValue), ddlSortDirection.SelectedValue, colorColumn,
					Parser.ToInt32(ddlDateColumn.SelectedValue), tbDefaultDate.Text, chbStatistics.Checked,
					ddlJoin.SelectedValue,
					conditions, columns, headers, colors
				);
			}
			else {
				qs = C.QueryBuilder.Save(C.QueryBuilder.QS, Form, form, valueColumn,
					Parser.ToInt32(ddlSortColumn.SelectedValue), ddlSortDirection.SelectedValue, colorColumn,
					Parser.ToInt32(ddlDateColumn.SelectedValue), tbDefaultDate.Text, chbStatistics.Checked,
					ddlJoin.SelectedValue,
					conditions, columns, headers, colors
				);
			}


			// --- History requirements ---
			bool stat = r.Stat();
			bool statColumn = chbStatistics.Checked && keys.Rows.Count != 0;
			// stat && !statColumn || !stat && statColumn is true when the
			// statistics-with-key-column state flipped. For a Chart, gaining or losing a key or
			// date column against KeyColumnInfo1 or KeyColumnInfo2 also counts; for example,
			// KeyColumnInfo1.ID 0 plus a new type-1 row makes changed true.
			bool changed = form != _Form2 || stat && !statColumn || !stat && statColumn ||	// Is Statistics column selected?
				Type == "Chart" && r.KeyColumnInfo1.ID == 0 && key != 0 ||
				Type == "Chart" && r.KeyColumnInfo1.ID != 0 && key == 0 ||
				Type == "Chart" && r.KeyColumnInfo2.ID == 0 && date != 0 ||
				Type == "Chart" && r.KeyColumnInfo2.ID != 0 && date == 0;


			// --- Update query handle in opener window ---
			if (Request.QueryString["tb"] != null) {
				if (qs != C.QueryBuilder.QS || changed) {
					Client.JavaScript_Void("try { opener.document.forms[0]['" + JsString(Request.QueryString["tb"]) + "'].value = '" + qs + "'; opener.document.all['" + JsString(Request.QueryString["update"]) + "'].click(); } catch (e) {}");
				}
			}


			// End
			Client.CloseWindow();
		}

		private void btDeleteQuery_Click(object sender, System.EventArgs e) {
			// Writes 0 into the opener's query field and clicks its update control, then closes
			// the window.
			if (Request.QueryString["tb"] != null) {
				Client.JavaScript_Void("try { opener.document.forms[0]['" + JsString(Request.QueryString["tb"]) + "'].value = '0'; opener.document.all['" + JsString(Request.QueryString["update"]) + "'].click(); } catch (e) {}");
			}

			// End
			Client.CloseWindow();
		}

		private static string JsString(string value) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (value != null) {
				foreach (char ch in value) {
					if (char.IsLetterOrDigit(ch) || ch == '_') {
						sb.Append(ch);
					}
					else {
						sb.Append("\\u" + ((int)ch).ToString("x4"));
					}
				}
			}
			return sb.ToString();
		}

		private void lbt_Click(object sender, System.EventArgs e) {
			// The drag command names the add button of the grid it applies to. Each branch reads
			// that grid into a table, lets DragDrop1.Drag reorder it and rebinds it. A command
			// that matches no button does nothing.
			if (DragDrop1.Command == btCondition.ID) {
				System.Data.DataTable t = C.QueryBuilder.SaveGrid_Conditions(dg1);
				DragDrop1.Drag(t);
				C.QueryBuilder.LoadGrid_Conditions(dg1, t, lblEmpty1, btCondition, braA, c, ope, fc, braB, ao);
			}
			else if (DragDrop1.Command == btColumn.ID) {
				System.Data.DataTable table = QueryBuilder2.SaveGrid_Columns(dg2, c);
				DragDrop1.Drag(table);
				QueryBuilder2.LoadGrid_Columns(dg2, table, Form, Type, lblEmpty2, btColumn, c, t, a);
			}
			else if (DragDrop1.Command == btHeader.ID) {
				System.Data.DataTable t = QueryBuilder2.SaveGrid_Headers(dg3);
				DragDrop1.Drag(t);
				QueryBuilder2.LoadGrid_Headers(dg3, t, lblEmpty3, btHeader);
			}
			else if (DragDrop1.Command == btColor.ID) {
				System.Data.DataTable t = QueryBuilder2.SaveGrid_Colors(dg4);
				DragDrop1.Drag(t);
				QueryBuilder2.LoadGrid_Colors(dg4, t, lblEmpty4, btColor, lColors);
			}
		}
	}
}
