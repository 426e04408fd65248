/*
 * Edits one text-box column of a form, identified by the query string, where an ID of zero means a
 * new column. On first load, Page_Load loads the column and copies its properties into this page's
 * controls and the child editors (events, help, button, filter, rights). On every request it
 * refills the captions, writes a client script and applies the same server-side rules that show or
 * hide option rows by validation type and default type. Save copies the controls back into a
 * freshly loaded column object, writes it inside a transaction and clears caches. The button
 * handlers validate, call Save, optionally convert the type or validation or delete the column,
 * then refresh the opener and close the window.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Dictionary = DravaTor.DravaTorDictionary;
using DravaTor.C;
using DravaTor.C.Columns;
using Button = System.Web.UI.WebControls.Button;
using CheckBox = System.Web.UI.WebControls.CheckBox;
using TextBox = System.Web.UI.WebControls.TextBox;

namespace DravaTor.Columns {
	/// <summary>
	/// The protected fields are bound to the page markup by name. The user field must be set in
	/// OnInit before Page_Load or any click handler reads it.
	/// </summary>
	public class TextBox_Control	: Page {
		protected HtmlGenericControl lblName;
		protected CheckBox chbRequiredField;
		protected CheckBox chbReadOnly;
		protected DropDownList ddlDefault_Type;
		protected RequiredFieldValidator rfvName;
		protected HtmlGenericControl lblWidth;
		protected HtmlGenericControl lblMaxLength;
		protected HtmlGenericControl lblValidation;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected HtmlGenericControl lblSymbol;
		protected CheckBox chbHideFooter;
		protected CheckBox chbDefault_UseEver;
		protected RequiredFieldValidator rfvWidth;
		protected RangeValidator rvWidth;
		protected RangeValidator rvMaxLength;
		protected RequiredFieldValidator rfvMaxLength;
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table3;
		protected TextBox tbName;
		protected DropDownList ddlValidation;
		protected TextBox tbMaxLength;
		protected Literal lJavaScript;
		protected Events Events1;
		protected Help Help1;
		protected _Button_Control Button1;
		protected Filter Filter1;
		protected Label lblLetters;
		protected TextBox tbSymbol;
		protected Label lblWait;
		protected HtmlTable ToolbarTable;
		protected CheckBox chbHidden;

		protected CheckBox chbExtendedMAX1;
		protected DropDownList ddlExtendedMAX1;
		protected QueryBuilder QueryBuilder1;
		protected CheckBox chbColorPicker;
		protected HtmlGenericControl lblAlignment;
		protected DropDownList ddlAlignment;

		protected Button btGoType;
		protected HtmlTable Table4;
		protected DropDownList ddlNewType;
		protected HtmlGenericControl lblNewType;
		protected DropDownList ddlNewValidation;
		protected Button btGoValidation;

		protected CheckBox chbDayPrefix;
		protected CheckBox chbTime;
		protected Label lblMessage;
		protected CheckBox chbSortOrder;
		protected Literal lTitle;
		protected HtmlGenericControl lblDefault;
		protected TextBox tbDefault;
		protected Button btSave;
		protected Button btDelete;
		protected Literal l;
		protected HtmlGenericControl lblOptions1;
		protected HtmlGenericControl lblOptions2;
		protected TextBox tbMinIndex;
		protected HtmlGenericControl lblMinIndex;
		protected Literal lValidation;
		protected Literal lAlignment;
		protected Literal lSortOrder;
		protected Literal lDefault;
		protected Literal lMinIndex;
		protected Literal lDayPrefix;
		protected _Rights Rights1;
		protected Label lblIdentifier;
		protected HtmlGenericControl lblIdentifier2;
		protected TextBox tbIdentifier;
		protected Button btIdentifier;
		protected HtmlGenericControl lblFullIdentifier;
		protected TextBox tbIdentifier2;
		protected Label lblOther;
		protected Literal lMaxLength;
		protected HtmlInputHidden hf;
		protected CheckBox chbIndex;
		protected HtmlGenericControl lblOptions3;
		protected Label lblIndex;
		protected TextBox tbIndex;
		protected Literal lIndex;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected HtmlImage imp;
		protected TextBox tbName2;
		protected Literal lName;
		protected CheckBox chbSnapToPrevious;
		protected TextBox tbWidth2;
		protected Literal lDefault2;
		protected HtmlGenericControl lblNewValidation;
		protected TextBox tbWidth3;
		protected TextBox tbWidth;
		protected HtmlAnchor ap;
		protected CheckBox chbWeek;
		protected Literal lWeek;
		protected CheckBox chbAllowChanges;
		protected CheckBox chbSystemControl;

		/// <summary>
		/// Assigned in OnInit from DravaTor.C.User.Current. Every dictionary lookup, rights check
		/// and formatting call in the page goes through it.
		/// </summary>
		User user;

		/// <summary>
		/// View state is read back through DravaTor.Web.ViewState.Decompress. It must stay paired
		/// with the Compress call below, or a postback cannot restore what the previous request
		/// saved.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() {
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState) {
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e) {
			// The administrator check runs on every request, postbacks included, before any
			// control is filled.
			if (!user.AdministratorRights) Client.Close(Response);

			// Values are copied into the controls only on the first request. On postbacks they
			// come from view state and the posted form, so refilling them here would overwrite the
			// user's edits.
			if (!this.Page.IsPostBack) {
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				FormInfo formInfo = new FormInfo(QS.Form, conn);

				DravaTor.C.Columns.TextBox.ddl_FillValidation(ddlValidation, user);

				tbWidth2.ToolTip = user.Dictionary[716];
				tbWidth3.ToolTip = user.Dictionary[1056];

				tbSymbol.Text = user.Dictionary[319];

				DravaTor.C.Columns.TextBox.ddl_FillAlignment(ddlAlignment, user);

				chbRequiredField.Text = user.Dictionary[790];
				chbReadOnly.Text = user.Dictionary[762];
				chbHidden.Text = user.Dictionary[411];
				chbHideFooter.Text = user.Dictionary[417];
				chbColorPicker.Text = user.Dictionary[880];
				chbTime.Text = user.Dictionary[981];
				chbDayPrefix.Text = user.Dictionary[882];
				chbWeek.Text = user.Dictionary[1107];
				chbSortOrder.Text = user.Dictionary[891];
				chbAllowChanges.Text = user.Dictionary[598];

				ColumnInfo.FillSnap("TextBox", chbSnapToPrevious, tbWidth, tbWidth2, user);

				btSave.Text = user.Dictionary[819];
				// Appends script to the save button's onclick that sets chbRequiredField and
				// Filter1.chbMA back to enabled. Browsers do not post disabled inputs, and the lo
				// script disables both, so without this their checked state would be lost on save.
				DravaTor.C.Controls.bt_OnClick(btSave, btSave.Attributes["onclick"] + Client.ID(chbRequiredField) + ".disabled = " + Client.ID(Filter1.chbMA) + ".disabled = false;");
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// The stored values do not follow list order: "Max" is 8 and "Max + 1" is 7, with
				// variants 11, 10, 12 and 9. The visibility rules below test 0/6, 5 and
				// 7/10/11/12, so picking 8 or 9 shows none of Table3's rows 1 to 4.
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[1019], "0"));
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[212], "1"));
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[209], "2"));
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[211], "3"));
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[210], "4"));
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[374], "5"));
				ddlDefault_Type.Items.Add(new ListItem("JavaScript", "6"));
				ddlDefault_Type.Items.Add(new ListItem("Max", "8"));
				ddlDefault_Type.Items.Add(new ListItem("Max + 1", "7"));
				ddlDefault_Type.Items.Add(new ListItem(user.Join(" ", "Max + 1", "(" + user.Dictionary[539] + ")"), "11"));
				ddlDefault_Type.Items.Add(new ListItem(user.Join(": ", "Max + 1", user.Dictionary[1006]), "10"));
				ddlDefault_Type.Items.Add(new ListItem(user.Join(": ", "Max + 1", user.Join(" ", user.Dictionary[1006], "(" + user.Dictionary[539] + ")")), "12"));
				ddlDefault_Type.Items.Add(new ListItem(user.Join(": ", "Max + 1", user.Dictionary[358]), "9"));

				chbExtendedMAX1.Text = user.Dictionary[129];

				DataTable dt = ColumnInfo.Get(QS.Form, true, true, false, user, conn);
				// Lists every other column of the same form, skipping the one being edited, as
				// choices for ExtendedMAX1. If nothing remains, the checkbox is hidden.
				for (int i = 0; i < dt.Rows.Count; i++) if (QS.ID != (int) dt.Rows[i]["id"]) ddlExtendedMAX1.Items.Add(new ListItem(dt.Rows[i]["name"].ToString(), dt.Rows[i]["id"].ToString()));
				if (ddlExtendedMAX1.Items.Count == 0) DravaTor.C.Controls.SetDisplay(chbExtendedMAX1.Style, false);

				ddlExtendedMAX1.Style["margin-top"] = "2px";
				ddlExtendedMAX1.Style["margin-left"] = "17px";
				ddlExtendedMAX1.Style["margin-bottom"] = "10px";

				chbDefault_UseEver.Text = user.Dictionary[1014];

				DravaTor.C.Columns.TextBox column = new DravaTor.C.Columns.TextBox(QS.ID, user.Dictionary, conn);
				// Delete is armed only for an existing column that is not a system column. hf is
				// handed over here, and btDelete_Click later reads it to decide whether delete
				// errors are ignored.
				if (column.ID != 0 && !column.System) Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);

				tbName.Text = column.Name;
				tbName2.Text = column.Name2;
				DravaTor.C.Controls.ddl_SelectValue(ddlValidation, column.Validation);
				// An existing column's validation cannot be changed here; ddlNewValidation and
				// btGoValidation handle that conversion instead.
				if (column.ID != 0) ddlValidation.Enabled = false;
				tbSymbol.Text = column.Symbol;
				tbWidth.Text = column.Width;
				tbWidth2.Text = column.Width2;
				tbWidth3.Text = column.Width3;
				tbMaxLength.Text = column.MaxLength.ToString();
				ColumnInfo.FillMaxLength(tbMaxLength, lMaxLength, rvMaxLength, formInfo, column.DbName, "TextBox", column.Validation, column.MaxLength, user, conn);
				DravaTor.C.Controls.ddl_SelectValue(ddlAlignment, column.Alignment.ToString());
				chbRequiredField.Checked = column.RequiredField;
				chbReadOnly.Checked = column.ReadOnly;
				chbHidden.Checked = column.Hidden;
				chbHideFooter.Checked = column.HideFooter;
				chbColorPicker.Checked = column.ColorPicker;
				chbTime.Checked = column.Time;
				chbDayPrefix.Checked = column.DayPrefix;
				chbWeek.Checked = column.WeekNumber;
				chbSortOrder.Checked = column.SortOrder;
				chbAllowChanges.Checked = column.AllowChanges;
				chbSnapToPrevious.Checked = column.SnapToPrevious;
				DravaTor.C.Controls.ddl_SelectValue(ddlDefault_Type, column.DefaultType.ToString());
				tbDefault.Text = column.Default;
				QueryBuilder1.Query = column.Query;
				DravaTor.C.Controls.ddl_SelectValue(ddlExtendedMAX1, column.ExtendedMAX1.ToString());
				// An ExtendedMAX1 value of zero means the option is off, so the checkbox mirrors
				// any nonzero value. Save writes 0 back when the box is unchecked.
				chbExtendedMAX1.Checked = column.ExtendedMAX1 != 0;
				tbMinIndex.Text = column.MinIndex;
				chbDefault_UseEver.Checked = column.UseEver;
				Events1.OnBlur = column.OnBlur;
				Events1.OnChange = column.OnChange;
				Events1.OnChange_Letter = column.OnChange_Letter;
				Events1.OnChange_Spaces = column.OnChange_Spaces;
				Events1.OnClick = column.OnClick;
				Events1.OnFocus = column.OnFocus;
				Help1.Type = column.HelpType;
				Help1.Text = column.HelpText;
				Help1.QueryBuilder.Query = column.HelpQuery;
				Button1.FillControl(QS.Form, column.ID, conn);
				Button1.Title = column.ButtonTitle;
				Button1.OnClick = column.ButtonOnClick;
				Button1.Width = column.ButtonWidth;
				// The condition assigns Filter1.Enabled. For a column whose DbName is "password"
				// the filter is disabled and hidden; otherwise it follows column.ShowFilter.
				if (Filter1.Enabled = column.DbName != "password") Filter1.Show = column.ShowFilter;
				else Filter1.Show = false;
				Filter1.QueryBuilder.Query = column.FilterQuery;
				Filter1.MultipleAssignment = column.MultipleAssignment;
				Filter1.RecordsPerPage = column.FilterRpp;
				Filter1.Group = column.FilterGroup;
				// A new column starts with the rights loaded for its form; an existing column
				// keeps its own.
				Rights1.Selected = (column.ID == 0) ? FormInfo.LoadRights(QS.Form, conn) : column.Rights;
				Rights1.VisibleValue = column.Visible;
				// Identifiers are shown wrapped in '#'. For example, DbName "price" on form
				// "orders" gives "#price#" and "#orders#.#price#". Save strips every '#' from
				// tbIdentifier to get NewDbName.
				tbIdentifier.Text = "#" + column.DbName + "#";
				tbIdentifier2.Text = "#" + formInfo.DbName + "#." + tbIdentifier.Text;
				chbIndex.Checked = column.Index;
				tbIndex.Text = column.IndexColumns;
				QueryBuilder1.FillControl_Form("TextBox", formInfo.ID, conn);
				Events1.Fill("TextBox", conn);
				Help1.QueryBuilder.FillControl_Form("HelpQuery", formInfo.ID, conn);
				Filter1.QueryBuilder.FillControl_Form("FilterQuery", formInfo.ID, conn);
				Rights1.FillControl("TextBox", conn);
				ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, conn);
				ColumnInfo.FillAdministration(column.ID, column.System, "TextBox", column.Validation, lblNewType, ddlNewType, btGoType, lblNewValidation, ddlNewValidation, btGoValidation, ToolbarTable, 0, lblWait, user);
				// The condition assigns ap.Visible. The picker link needs a column ID, so it
				// appears only for saved columns. For a new column, chbSystemControl gets the
				// "chb" class instead.
				if (ap.Visible = column.ID != 0) ap.Attributes["onclick"] = Client.Open("../Picker_Config.aspx?id=" + column.ID, Client.OpenParameter_Scrollbars) + " return false;";
				else chbSystemControl.CssClass = "chb";

				dt.Dispose(); dt = null;

				conn.Close(); conn.Dispose();
			}

			// Everything from here on runs on postbacks too, so captions, script and row
			// visibility are rebuilt from the current control values.
			lTitle.Text = C.ViewFields.Title.Html("TextBox", user);

			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
			DravaTor.C.Controls.Fill(lblValidation, user.Dictionary[1026], ddlValidation);
			lValidation.Text = user.Dictionary[1027];
			DravaTor.C.Controls.Fill(lblSymbol, user.Dictionary[945], tbSymbol);
			DravaTor.C.Controls.Fill(lblWidth, Html.RequiredField(user.Dictionary[1056]), tbWidth);
			DravaTor.C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
			DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);
			DravaTor.C.Controls.Fill(lblMaxLength, Html.RequiredField(user.Dictionary[559]), tbMaxLength);
			DravaTor.C.Controls.Fill(rfvMaxLength, user.Dictionary[559]);
			DravaTor.C.Controls.Fill(rvMaxLength, user.Dictionary[559]);
			lblLetters.Text = user.Dictionary[525];
			DravaTor.C.Controls.Fill(lblAlignment, user.Dictionary[47], ddlAlignment);
			lAlignment.Text = user.Dictionary[48];
			DravaTor.C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions3, user.Dictionary[705], null);
			// The example is today's date formatted with the day prefix. For Arabic, a
			// left-to-right embedding mark is inserted before each space so the date parts keep
			// their order inside right-to-left text.
			lDayPrefix.Text = String.Format(user.Dictionary[307],
				user.FormatDateTime(System.DateTime.Now, false, Parser.Format.Line, false));
			if (user.Language == "ar") lDayPrefix.Text = lDayPrefix.Text.Replace(" ", Dictionary.Unicode_LRE + " ");
			lWeek.Text = String.Format(user.Dictionary[307],
				user.FormatDate(System.DateTime.Now, true));
			lSortOrder.Text = user.Dictionary[918];
			DravaTor.C.Controls.Fill(lblDefault, user.Dictionary[247], ddlDefault_Type);
			lDefault.Text = user.Dictionary[248];
			// Formats the dictionary text with the literal "#lastvalue#" placeholder and joins
			// "..." after it.
			lDefault2.Text = user.Join("", String.Format(user.Dictionary[307], "#lastvalue#"), "...");
			l.Text = user.Dictionary[341];
			DravaTor.C.Controls.Fill(lblMinIndex, user.Dictionary[680], tbMinIndex);
			lMinIndex.Text = user.Dictionary[682];
			// The inner assignment sets lblIdentifier.Text and passes the same caption to Fill.
			DravaTor.C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
			DravaTor.C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
			lblIndex.Text = user.Dictionary[449];
			// The caption uses the translated text currently in tbName, so after a postback it
			// shows the edited name rather than the stored one.
			chbIndex.Text = String.Format(user.Dictionary[451], user.Translate(tbName.Text));
			lIndex.Text = user.Dictionary[452];
			lblOther.Text = user.Dictionary[711];

			Validation.Setup(vs, user);

			// Builds the client function lo, which reruns the show/hide rules in the browser. Its
			// Table2 and Table3 row indices must match both the markup and the server-side block
			// after the script. Changing one without the others makes the browser and the first
			// render disagree.
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));
			// In Table2, rows 2 and 5 and tbWidth3 are shown for Double or Currency. Row 9 is
			// shown for Integer, Double, Currency or Time, row 10 for String, rows 11 to 13 for
			// Date and row 14 for Integer.
			sb.Append(@"function lo() { docready = true; var v = ddl_SelectedItem_Value("); sb.Append(Client.ID(ddlValidation)); sb.Append(@"); var table2 = "); sb.Append(Client.ID(Table2)); sb.Append(@"; table2.rows[2].style.display = table2.rows[5].style.display = ");
			sb.Append(Client.ID(tbWidth3)); sb.Append(@".style.display = jsDisplay(v == '"); sb.Append("Double"); sb.Append(@"' || v == '"); sb.Append("Currency"); sb.Append(
				"'); table2.rows[9].style.display = jsDisplay(v == '"); sb.Append("Integer"); sb.Append(@"' || v == '"); sb.Append("Double"); sb.Append(@"' || v == '");
				sb.Append("Currency"); sb.Append(@"' || v == '"); sb.Append("Time"); sb.Append(@"'); table2.rows[10].style.display = jsDisplay(v == '");
				sb.Append("String"); sb.Append(@"'); table2.rows[11].style.display = table2.rows[12].style.display = table2.rows[13].style.display = jsDisplay(v == '");
				sb.Append("Date"); sb.Append(@"'); table2.rows[14].style.display = jsDisplay(v == '"); sb.Append("Integer"); sb.Append(@"'); ");
				// tbWidth2 is shown only when chbSnapToPrevious is checked. d is the default type
				// parsed as a number for the Table3 rules that follow.
				sb.Append(Client.ID(tbWidth2)); sb.Append(".style.display = jsDisplay("); sb.Append(Client.ID(chbSnapToPrevious)); sb.Append(@".checked); var d = new Number(ddl_SelectedItem_Value("); sb.Append(Client.ID(ddlDefault_Type)); sb.Append(
				")); var table3 = "); sb.Append(Client.ID(Table3)); sb.Append(@"; table3.rows[1].style.display = jsDisplay(d == "); sb.Append(0); sb.Append(@" || d == "); sb.Append(6); sb.Append(
				"); table3.rows[2].style.display = jsDisplay(d == "); sb.Append(5); sb.Append(@"); table3.rows[3].style.display = table3.rows[4].style.display = jsDisplay(d == "); sb.Append(7);
				// In Table3, row 1 is for default types 0 and 6, row 2 for 5, and rows 3 and 4 for
				// the Max + 1 variants 7, 11, 10 and 12. ddlExtendedMAX1 also needs
				// chbExtendedMAX1 checked.
				sb.Append(@" || d == "); sb.Append(11); sb.Append(@" || d == "); sb.Append(10); sb.Append(@" || d == "); sb.Append(12); sb.Append(@"); "); sb.Append(Client.ID(ddlExtendedMAX1));
				sb.Append(@".style.display = jsDisplay((d == "); sb.Append(7); sb.Append(@" || d == "); sb.Append(11); sb.Append(@" || d == "); sb.Append(10); sb.Append(@" || d == "); sb.Append(12);
				// The generated if assigns disabled and tests it at once. Any Max + 1 variant
				// disables and unchecks RequiredField, and a checked ReadOnly or Hidden box
				// disables and unchecks Filter1.chbMA.
				sb.Append(@") && "); sb.Append(Client.ID(chbExtendedMAX1)); sb.Append(@".checked); if ("); sb.Append(Client.ID(chbRequiredField)); sb.Append(@".disabled = d == "); sb.Append(7);
				sb.Append(@" || d == "); sb.Append(11); sb.Append(@" || d == "); sb.Append(10); sb.Append(@" || d == "); sb.Append(12); sb.Append(@") "); sb.Append(Client.ID(chbRequiredField));
				sb.Append(@".checked = false; if ("); sb.Append(Client.ID(Filter1.chbMA)); sb.Append(@".disabled = "); sb.Append(Client.ID(chbReadOnly)); sb.Append(@".checked || "); sb.Append(Client.ID(chbHidden));
				sb.Append(@".checked) "); sb.Append(Client.ID(Filter1.chbMA)); sb.Append(@".checked = false; ");
				// The child editors add their own statements inside lo. The condition handed to
				// Filter1.lo refers to v, which is declared at the start of lo.
				sb.Append(Help1.lo());
				sb.Append(Filter1.lo("v == 'Integer'"));
				sb.Append(Client.Resize(Table1, false));
				sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// Server-side copy of the script's rules, so the first render is correct before lo
			// runs. For example, "Date" shows Table2 rows 11 to 13 and hides rows 2, 5, 9, 10 and
			// 14 and tbWidth3.
			string validation = ddlValidation.SelectedValue;
			DravaTor.C.Controls.SetDisplay(Table2.Rows[2].Style, validation == "Double" || validation == "Currency");
			DravaTor.C.Controls.SetDisplay(Table2.Rows[5].Style, validation == "Double" || validation == "Currency");
			DravaTor.C.Controls.SetDisplay(Table2.Rows[9].Style, validation == "Integer" || validation == "Double" || validation == "Currency" || validation == "Time");
			DravaTor.C.Controls.SetDisplay(Table2.Rows[10].Style, validation == "String");
			DravaTor.C.Controls.SetDisplay(Table2.Rows[11].Style, validation == "Date");
			DravaTor.C.Controls.SetDisplay(Table2.Rows[12].Style, validation == "Date");
			DravaTor.C.Controls.SetDisplay(Table2.Rows[13].Style, validation == "Date");
			DravaTor.C.Controls.SetDisplay(Table2.Rows[14].Style, validation == "Integer");
			DravaTor.C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);
			DravaTor.C.Controls.SetDisplay(tbWidth3.Style, validation == "Double" || validation == "Currency");

			// For example, d = 11 shows Table3 rows 3 and 4 and hides rows 1 and 2.
			// ddlExtendedMAX1 appears only if chbExtendedMAX1 is also checked.
			int d = Parser.ToInt32(ddlDefault_Type.SelectedValue);
			DravaTor.C.Controls.SetDisplay(Table3.Rows[1].Style, d == 0 || d == 6);
			DravaTor.C.Controls.SetDisplay(Table3.Rows[2].Style, d == 5);
			DravaTor.C.Controls.SetDisplay(Table3.Rows[3].Style, d == 7 || d == 11 || d == 10 || d == 12);
			DravaTor.C.Controls.SetDisplay(Table3.Rows[4].Style, d == 7 || d == 11 || d == 10 || d == 12);
			DravaTor.C.Controls.SetDisplay(ddlExtendedMAX1.Style, (d == 7 || d == 11 || d == 10 || d == 12) && chbExtendedMAX1.Checked);

			// The control passed to FillName is chosen as follows: ddlValidation while it is
			// enabled, that is for a new column; otherwise tbSymbol for Double or Currency and
			// tbWidth2 for any other validation.
			ColumnInfo.FillName(user, tbName, tbName2, lName, 
					!ddlValidation.Enabled
					? (validation == "Double" || validation == "Currency" ? (Control) tbSymbol : tbWidth2) : ddlValidation,
				tbWidth
			);

			DomLib.Setup(this.Page);
		}


		/// <summary>
		/// InitializeComponent runs before base.OnInit so the button and Load handlers are attached
		/// before the events fire. The user is resolved here for Page_Load to use. Table4 is hidden
		/// when the query-string ID is zero. HeaderTable.Init pairs the eight captions with the
		/// eight tables by position, so both arrays must keep the same order.
		/// </summary>
		override protected void OnInit(System.EventArgs e) {
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;

			if (QS.ID == 0) Table4.Visible = false;

			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {
				user.Dictionary[385], user.Dictionary[247], user.Dictionary[322], user.Dictionary[116],
				user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45]}
			, new HtmlTable[] { Table2, Table3, Events1.Table, Button1.Table, Help1.Table, Filter1.Table, Rights1.Table,
				Table4 }, null);
		}
		
		/// <summary>
		/// Besides the button handlers, this is also where Page_Load is attached to the Load event.
		/// </summary>
		private void InitializeComponent() {
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
			this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
			this.btGoValidation.Click += new System.EventHandler(this.btGoValidation_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}


		/// <summary>
		/// Returns the saved column's id. For non-administrators or in demo mode it returns QS.ID
		/// without writing anything. The column is reloaded from the database and overwritten with
		/// the control values, so properties not assigned here keep their stored values.
		/// </summary>
		int Save() {
			int id = QS.ID;

			if (!user.AdministratorRights || Sys.Demo) return id;

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			DravaTor.C.Columns.TextBox c = new DravaTor.C.Columns.TextBox(id, user.Dictionary, conn);
			// Only a new column (id 0) takes its form from the query string; an existing column
			// keeps its stored form.
			if (id == 0) c.Form = QS.Form;
			c.Name = tbName.Text;
			c.Name2 = tbName2.Text;
			c.Validation = ddlValidation.SelectedValue;
			c.Symbol = tbSymbol.Text;
			c.Width = tbWidth.Text;
			c.Width2 = tbWidth2.Text;
			c.Width3 = tbWidth3.Text;
			c.MaxLength = Parser.ToInt32(tbMaxLength.Text);
			c.Alignment = Parser.ToInt32(ddlAlignment.SelectedValue);
			c.RequiredField = chbRequiredField.Checked;
			c.ReadOnly = chbReadOnly.Checked;
			c.Hidden = chbHidden.Checked;
			c.HideFooter = chbHideFooter.Checked;
			c.ColorPicker = chbColorPicker.Checked;
			c.Time = chbTime.Checked;
			c.DayPrefix = chbDayPrefix.Checked;
			c.WeekNumber = chbWeek.Checked;
			c.SortOrder = chbSortOrder.Checked;
			c.AllowChanges = chbAllowChanges.Checked;
			c.SnapToPrevious = chbSnapToPrevious.Checked;
			c.DefaultType = Parser.ToInt32(ddlDefault_Type.SelectedValue);
			c.Default = tbDefault.Text;
			c.Query = QueryBuilder1.Query;
			// An unchecked box stores 0, the same "off" value that Page_Load turns back into an
			// unchecked box.
			if (chbExtendedMAX1.Checked) c.ExtendedMAX1 = Parser.ToInt32(ddlExtendedMAX1.SelectedValue);
			else c.ExtendedMAX1 = 0;
			c.MinIndex = tbMinIndex.Text;
			c.UseEver = chbDefault_UseEver.Checked;
			c.OnBlur = Events1.OnBlur;
			c.OnChange = Events1.OnChange;
			c.OnChange_Letter = Events1.OnChange_Letter;
			c.OnChange_Spaces = Events1.OnChange_Spaces;
			c.OnClick = Events1.OnClick;
			c.OnFocus = Events1.OnFocus;
			c.HelpType = Help1.Type;
			c.HelpText = Help1.Text;
			c.HelpQuery = Help1.QueryBuilder.Query;
			c.ButtonTitle = Button1.Title;
			c.ButtonOnClick = Button1.OnClick;
			c.ButtonWidth = Button1.Width;
			c.ShowFilter = Filter1.Show;
			c.FilterQuery = Filter1.QueryBuilder.Query;
			c.MultipleAssignment = Filter1.MultipleAssignment;
			c.FilterRpp = Filter1.RecordsPerPage;
			c.FilterGroup = Filter1.Group;
			c.SystemName = chbSystemControl.Checked;
			c.NewDbName = tbIdentifier.Text.Replace("#", "");
			c.Index = chbIndex.Checked;
			c.IndexColumns = tbIndex.Text;

			// The previous rights are kept so that, after saving, rights are rebuilt only when the
			// set of ids has changed.
			System.Collections.ArrayList rightsBeforeSave = c.Rights;
			c.Rights = Rights1.Selected;
			c.Visible = Rights1.VisibleValue;

			DbCommand command = new DbCommand(conn);
			// The column is saved inside a transaction. On any exception the transaction is rolled
			// back and the error goes to command.ThrowException. Caches are cleared only after a
			// successful commit.
			command.Transaction = conn.BeginTransaction();
			try {
				id = c.Save(user.Language, command);

				command.Transaction.Commit();

				ColumnInfo.ClearCache(true, conn);
				DravaTor.C.QueryBuilder.ClearCache(true, conn);
				DravaTor.C.Script.ClearCache(true, conn);
			} catch (System.Exception ex) {
				command.Transaction.Rollback();
				command.ThrowException(ex, conn);
			}
			command.Dispose();

			// A new column is handed, with the id returned by c.Save, to DragDrop.SaveNewColumn.
			// An existing column triggers RebuildRights only if its rights changed.
			if (QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, conn);
			else if (Rights.Ids(rightsBeforeSave) != Rights.Ids(c.Rights)) new ColumnInfo2().RebuildRights();


			conn.Close(); conn.Dispose();
			return id;
		}

		/// <summary>
		/// The column is saved first, so pending edits are stored before ColumnInfo.Convert changes
		/// its type. On error the message is shown and the handler returns, so the window stays
		/// open. Non-administrators and demo mode skip straight to closing.
		/// </summary>
		private void btGoType_Click(object sender, System.EventArgs e) {
			if (!Validation.Validate(this.Page, vs, vsjs)) return;
			if (user.AdministratorRights && !Sys.Demo) try {
				this.Save();
				ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);
				Client.RefreshOpener(Response, "main");
			} catch (System.Exception ex) {
				Client.Error(this.Page, ex.Message, lblMessage); return;
			}
			Client.Close(Response);
		}

		private void btGoValidation_Click(object sender, System.EventArgs e) {
			if (!Validation.Validate(this.Page, vs, vsjs)) return;
			if (user.AdministratorRights && !Sys.Demo) try {
				// A conversion failure is held in convException until the connection is closed,
				// then rethrown so the outer catch shows its message.
				System.Exception convException = null;
				this.Save();
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				ColumnInfo column = new ColumnInfo(QS.ID, false, conn);
				// Conversion runs only if the column was found after saving. The target is
				// ddlNewValidation's value, and the message text is taken from the dictionary.
				if (column.ID != 0) try {
					DbColumn.Convert(column.ID, column.DbName, column.FormInfo.ID, column.FormInfo.DbName,
						column.Type, column.Validation, column.Index, column.IndexColumns, column.MaxLength,
						ddlNewValidation.SelectedValue, user.Dictionary[555], conn);
					ColumnInfo.ClearCache(true, conn);
					DravaTor.C.QueryBuilder.ClearCache(true, conn);
				} catch (System.Exception ex) { convException = ex; }
				conn.Close(); conn.Dispose();
				if (convException != null) throw convException;
				Client.RefreshOpener(Response, "main");
			} catch (System.Exception ex) {
				Client.Error(this.Page, ex.Message, lblMessage); return;
			}
			Client.Close(Response);
		}

		private void btSave_Click(object sender, System.EventArgs e) {
			if (!Validation.Validate(this.Page, vs, vsjs)) return;
			if (user.AdministratorRights && !Sys.Demo) try {
				this.Save();
				Client.RefreshOpener(Response, "main");
			} catch (System.Exception ex) {
				Client.Error(this.Page, ex.Message, lblMessage); return;
			}
			Client.Close(Response);
		}

		/// <summary>
		/// Unlike the other handlers, Delete runs no page validation. ColumnInfo.Delete only
		/// collects the work into a MultipleDataSaver, which is run afterwards.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e) {
			if (user.AdministratorRights && !Sys.Demo) try {
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				MultipleDataSaver data = new MultipleDataSaver();
				ColumnInfo.Delete(QS.ID, null, data, false, true, user, conn);
				// If hf is true, the error-ignoring run is used and any errors are logged.
				// Otherwise the first failure logs the saver's error log and is rethrown to the
				// outer catch.
				if (Parser.ToBool(hf.Value)) {
					data.Execute_IgnoreErrors(conn);
					if (data.ErrorLog != null) Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + data.ErrorLog);
				} else try {
					data.Execute(conn);
				} catch (System.Exception ex) { Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + data.ErrorLog); throw ex; }
				// After a delete, the assignment cache is cleared too, on top of the caches
				// cleared after a save.
				ColumnInfo.ClearCache(true, conn);
				Assignments.ClearCache(true, conn);
				DravaTor.C.QueryBuilder.ClearCache(true, conn);
				DravaTor.C.Script.ClearCache(true, conn);
				conn.Close(); conn.Dispose();
				Client.RefreshOpener(Response, "main");
			} catch (System.Exception ex) {
				Client.Error(this.Page, ex.Message, lblMessage); return;
			}
			Client.Close(Response);
		}

		/// <summary>
		/// Adjusts the identifier boxes through ColumnInfo.CorrectName. Nothing is written to the
		/// database until the user saves.
		/// </summary>
		private void btIdentifier_Click(object sender, System.EventArgs e) {
			ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
		}

	}
}
