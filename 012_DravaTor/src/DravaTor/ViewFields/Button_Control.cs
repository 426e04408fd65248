/*
 * An administrator page for editing one view-field button. On the first request it loads the
 * button named by the query-string ID and copies its properties into the form controls. On every
 * request it sets localized labels and renders the client script `lo()`, which shows or hides rows
 * of `Table3` depending on the chosen on-click type, template and checkboxes. The server computes
 * the same row visibility so the first render matches the script. `Save` and `btDelete_Click`
 * write to the database, refresh the opener window and close this one; page state is kept
 * compressed through `Web.ViewState`.
 */
namespace DravaTor.ViewFields {
	using System;
	using System.Drawing.Drawing2D;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using DravaTor.C;
	using HC = System.Web.UI.HtmlControls;

	public class Button_Control : Page {
		protected RangeValidator rvWidth;
		protected RequiredFieldValidator rfvName;
		protected HC.HtmlTable Table1;
		protected HC.HtmlTable Table3;
		protected TextBox tbWidth;
		protected HC.HtmlGenericControl lblWidth;
		protected HC.HtmlGenericControl lblName;
		protected HC.HtmlTable Table2;
		protected TextBox tbName;
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HC.HtmlInputHidden hfHeader;
		protected Literal lJavaScript;
		protected RadioButtonList rblOnClickType;
		protected Literal lTitle;
		protected HC.HtmlTable Table4;
		protected HC.HtmlGenericControl lblRights;
		protected Label lblWait;
		protected Button btDelete;
		protected Button btSave;
		protected HC.HtmlTable ToolbarTable;
		protected CheckBox chbAlternateColor;
		protected CheckBox chbByValues;
		protected DropDownList ddlAppGroup;
		protected DropDownList ddlApp;
		protected DropDownList ddlViewPage;
		protected RadioButtonList rblCopyRows;
		protected CheckBox chbSheets;
		protected Literal lViewPage;
		protected HC.HtmlGenericControl lblForm;
		protected HC.HtmlGenericControl lblViewPage;
		protected HC.HtmlGenericControl lblTemplate;
		protected HC.HtmlGenericControl lblRows;
		protected MultiListBox Rights1;
		protected HyperLink hlScript;
		protected Literal lScript;
		protected CheckBox chbRunScript;
		protected CheckBox chbEmail;
		protected CheckBox chbPdf;
		protected Literal lJs;
		protected HC.HtmlGenericControl lblSheet;
		protected DropDownList ddlSheet;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected DropDownList ddlTemplate;
		protected HC.HtmlGenericControl lblJavaScript;
		protected HC.HtmlGenericControl lblOnClick;
		protected CheckBox chbHidden;
		protected HC.HtmlGenericControl lblOptions1;
		protected HC.HtmlGenericControl lblOptions2;
		protected DravaTor.FormPicker fp;
		protected HC.HtmlTable Table5;
		protected DropDownList ddlLocation;
		protected HC.HtmlGenericControl lblLocation;
		protected ComboBox cbOnClick;

		/// <summary>
		/// Set in `OnInit` from `C.User.Current`; `Page_Load` and both click handlers read it, so
		/// `OnInit` must run before them, which the page lifecycle ensures.
		/// </summary>
		User user;

		/// <summary>
		/// Pairs with `SavePageStateToPersistenceMedium`; whatever `Compress` writes, `Decompress`
		/// must be able to read back on postback.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { // ViewState control
			return Web.ViewState.Decompress(this.Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState) { // ViewState control
			Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e) {
			// Users without administrator rights get `Client.Close` on the response before any
			// control is filled.
			if (!this.user.AdministratorRights)
				Client.Close(Response);

			// Lists, selections and stored values are set only on the first request; on postbacks
			// the controls keep their state through view state and posted data.
			if (!this.Page.IsPostBack) {
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				// The combo box is free-text editable, limited to 250 characters, with one preset
				// entry whose value is a JavaScript confirm call built from dictionary entry 1113.
				this.cbOnClick.EditMode = true;
				this.cbOnClick.TextBox.MaxLength = 250;
				this.cbOnClick.Width = 210;
				this.cbOnClick.Items.Add(new ListItem(this.user.Dictionary[1113], "return confirm('" + this.user.Dictionary[1113] + "');"));

				// Items are added with values 0, 1, 4, 2, 3, so list index and value differ. Index
				// 2 holds value "4", index 3 holds "2" and index 4 holds "3". `Save` stores the
				// value, while the row-visibility code uses the index.
				this.rblOnClickType.Items.Add(new ListItem("(" + this.user.Dictionary[668] + ")", (0).ToString()));
				this.rblOnClickType.Items[0].Selected = true;
				this.rblOnClickType.Items.Add(new ListItem(this.user.Dictionary[699], (1).ToString()));
				this.rblOnClickType.Items.Add(new ListItem(this.user.Dictionary[703], (4).ToString()));
				this.rblOnClickType.Items.Add(new ListItem(this.user.Dictionary[755], (2).ToString()));
				this.rblOnClickType.Items.Add(new ListItem(this.user.Dictionary[834], (3).ToString()));
				// Inserted at position 0 with value "0", so a stored `Sheet` of 0 selects this
				// leading entry.
				this.ddlSheet.Items.Insert(0, new ListItem(this.user.Dictionary[25], "0"));
				// Index 0 means `CopyRows` is true and index 1 means false; the load code and
				// `Save` both rely on this order.
				this.rblCopyRows.Items.Add(this.user.Dictionary[468]);
				this.rblCopyRows.Items.Add(this.user.Dictionary[714]);
				this.chbHidden.Text = this.user.Dictionary[410];
				this.chbRunScript.Text = this.user.Dictionary[815];
				this.chbAlternateColor.Text = this.user.Dictionary[60];
				this.chbByValues.Text = this.user.Dictionary[118];
				this.chbSheets.Text = this.user.Dictionary[3];
				this.chbPdf.Text = this.user.Dictionary[540];
				this.chbEmail.Text = this.user.Dictionary[700];
				this.btSave.Text = this.user.Dictionary[819];
				Client.SetWaitButton(this.ToolbarTable, 0, this.btSave, this.lblWait, this.user);
				this.btDelete.Text = this.user.Dictionary[250];
				Client.SetWaitButton(this.ToolbarTable, 0, this.btDelete, this.lblWait, this.user);

				// An ID of 0 yields a button that has not been saved yet.
				C.ViewFields.Button button = new C.ViewFields.Button(QS.ID, conn);
				// Delete is activated only for a button that already exists and is not a system
				// button.
				if ((button.ID != 0) && !button.System)
					Client.ActivateDelete(this.btDelete, this.user.Dictionary[177], this.user);
				this.tbName.Text = button.Name;
								
				// If the button already has a form, the picker starts from that form. Otherwise it
				// starts from the app group and app of the view page in the query string.
				this.fp.Button.Visible = false;
				if (button.Form != 0) {
					this.fp.FillControl(new FormInfo(button.Form, conn), this.Table1, false, "", this.user, conn);
				} else {
					ViewPageInfo bVp = new ViewPageInfo(QS.ViewPage, conn);
					this.fp.FillControl(bVp.AppInfo.AppGroup, null, bVp.App, null, 0, null, this.Table1, false, "", this.user, conn);
				}
				ViewPagePicker.FillControl(false, this.ddlAppGroup, this.ddlApp, this.ddlViewPage, new ViewPageInfo(button.GotoViewPage, conn), this.lViewPage, this.Table1, true, this.user, conn);

				// The template list is filled before the stored `PrintTemplate` is selected,
				// because selection can only match an existing item.
				foreach (string template in Template.Get())
					this.ddlTemplate.Items.Add(template);
				C.Controls.ddl_SelectValue(this.ddlTemplate, button.PrintTemplate);
				C.Controls.ddl_SelectValue(this.ddlSheet, button.Sheet.ToString());
				C.Controls.rbl_SelectValue(this.rblOnClickType, button.OnClickType.ToString());
				this.cbOnClick.Value = button.OnClick;
				this.tbWidth.Text = button.Width;
				this.chbHidden.Checked = button.Hidden;
				this.chbRunScript.Checked = button.RunScript;
				if (button.CopyRows)
					this.rblCopyRows.SelectedIndex = 0;
				else
					this.rblCopyRows.SelectedIndex = 1;
				this.chbAlternateColor.Checked = button.AlternateColor;
				this.chbByValues.Checked = button.ByValues;
				this.chbSheets.Checked = button.Sheets;
				this.chbPdf.Checked = button.Pdf;
				this.chbEmail.Checked = button.Email;

				// A new button takes the rights loaded for the query-string view page; an existing
				// button keeps its own rights.
				this.Rights1.Selected = (button.ID == 0) ? ViewPageInfo.LoadRights(QS.ViewPage, conn) : button.Rights;
				ViewFieldInfo.FillRightsControl(this.Rights1, conn);

				// `Save` reads the selected value of `ddlLocation` back into `button.ViewPage`.
				ViewFieldInfo.FillAdministration(button.ID, this.ddlLocation, this.user, conn);

				Script2.FillScript(this.hlScript, false, 0, button.ID, this.user, conn);
				this.hlScript.Style["margin-left"] = "16px";

				conn.Close();
				conn.Dispose();
			}

			// Everything from here runs on every request, postbacks included.
			this.lTitle.Text = C.ViewFields.Title.Html("Button", this.user);

			// Each `Fill` call pairs a caption with the control it labels; a null control gives a
			// caption with no target.
			C.Controls.Fill(this.lblName, Html.RequiredField(this.user.Dictionary[602]), this.tbName);
			C.Controls.Fill(this.rfvName, this.user.Dictionary[602]);

			C.Controls.Fill(this.lblWidth, this.user.Dictionary[1056], this.tbWidth);
			C.Controls.Fill(this.rvWidth, this.user.Dictionary[1056]);

			this.lJs.Text = this.user.Dictionary[497];
			this.lScript.Text = this.user.Dictionary[835] + (this.hlScript.Enabled ? "" : ". " + this.user.Dictionary[841] + ".");

			C.Controls.Fill(this.lblJavaScript, this.user.Dictionary[1095], this.cbOnClick);
			C.Controls.Fill(this.lblOnClick, this.user.Dictionary[1096], this.rblOnClickType);
			C.Controls.Fill(this.lblForm, this.user.Dictionary[303], null);
			C.Controls.Fill(this.lblViewPage, this.user.Dictionary[1038], this.ddlViewPage);
			C.Controls.Fill(this.lblTemplate, this.user.Dictionary[967], this.ddlTemplate);
			C.Controls.Fill(this.lblSheet, this.user.Dictionary[876], this.ddlSheet);
			C.Controls.Fill(this.lblRows, this.user.Dictionary[615], this.rblCopyRows);
			C.Controls.Fill(this.lblOptions1, this.user.Dictionary[705], null);
			C.Controls.Fill(this.lblOptions2, this.user.Dictionary[705], null);
			C.Controls.Fill(this.lblRights, this.user.Dictionary[807], null);
			C.Controls.Fill(this.lblLocation, this.user.Dictionary[1131], this.ddlLocation);

			Validation.Setup(this.vs, this.user);

			{
				// Builds the client function `lo()`. It sets `si` to the index of the checked
				// on-click option, then toggles the `Table3` rows and resizes `Table1`.
				StringBuilder js = new StringBuilder();
				Client.JavaScript1(js);
				Client.Images(js, true, false, null, false, this.user);
				js.Append(Client.Focus(this.tbName));
				js.Append("function lo() { docready = true; var t = ");
				js.Append(Client.ID(this.Table3));
				js.Append(", chbrs = ");
				js.Append(Client.ID(this.chbRunScript));
				js.Append(", si = 0; if (");
				js.Append(Client.rbl_Checked(this.rblOnClickType, 0));
				js.Append(") si = 0; else if (");
				js.Append(Client.rbl_Checked(this.rblOnClickType, 1));
				js.Append(") si = 1; else if (");
				js.Append(Client.rbl_Checked(this.rblOnClickType, 2));
				js.Append(") si = 2; else if (");
				js.Append(Client.rbl_Checked(this.rblOnClickType, 3));
				js.Append(") si = 3; else if (");
				js.Append(Client.rbl_Checked(this.rblOnClickType, 4));
				// With `si` equal to 4, the run-script checkbox is forced checked and disabled,
				// and its previous state is kept in the expando `checked2`. Leaving 4 restores
				// that state and enables the box again.
				js.Append(") si = 4; if (si == 4 && !chbrs.disabled) { chbrs.checked2 = chbrs.checked; chbrs.checked = true; chbrs.disabled = true; } else if (si != 4 && chbrs.disabled) { chbrs.checked = chbrs.checked2; chbrs.disabled = false; }");
				js.Append(" var template = ddl_SelectedItem_Value(");
				js.Append(Client.ID(this.ddlTemplate));
				// A template counts as xls or doc when its lowercased name has that extension at
				// the very end. For example, "Report.XLS" has length 10 and `indexOf('.xls')` is
				// 6, which equals 10 - 4.
				js.Append("); var xls = template.toLowerCase().indexOf('.xls') == template.length - 4; var doc = template.toLowerCase().indexOf('.doc') == template.length - 4;");
				// Row 12 additionally needs the alternate-color checkbox checked. Rows 8 and 9
				// depend only on `si`, and row 10 also depends on the run-script checkbox.
				js.Append(" t.rows[2].style.display = jsDisplay(si != 0); t.rows[10].style.display = jsDisplay(si == 4 || ((si == 1 || si == 2 || si == 3) && chbrs.checked)); t.rows[3].style.display = jsDisplay(si == 1); t.rows[4].style.display = jsDisplay(si == 2); t.rows[5].style.display = jsDisplay(si == 3); t.rows[6].style.display = jsDisplay(si == 3 && xls); t.rows[7].style.display = t.rows[11].style.display = t.rows[13].style.display = jsDisplay(si == 3 && xls); t.rows[12].style.display = jsDisplay(si == 3 && xls && ");
				js.Append(Client.ID(this.chbAlternateColor));
				js.Append(".checked); t.rows[14].style.display = jsDisplay(si == 3 && (xls || doc)); t.rows[15].style.display = jsDisplay(si == 3); t.rows[8].style.display = jsDisplay(si == 1 || si == 2 || si == 3); t.rows[9].style.display = jsDisplay(si != 0); ");
				js.Append(Client.Resize(this.Table1, false));
				js.Append(" }");
				Client.JavaScript2(js);
				this.lJavaScript.Text = js.ToString();

				// Server copy of the `lo()` rules, using `SelectedIndex` just as the script uses
				// the checked position. For example, index 3 with template "x.doc" shows rows 2,
				// 5, 8, 9, 14 and 15 and hides 3, 4, 6, 7, 11, 12 and 13. Row 10 follows the
				// run-script checkbox.
				int onClick = this.rblOnClickType.SelectedIndex;
				bool xls = this.ddlTemplate.SelectedValue.ToLower().EndsWith(".xls");
				bool doc = this.ddlTemplate.SelectedValue.ToLower().EndsWith(".doc");
				C.Controls.SetDisplay(Table3.Rows[2].Style, (onClick != 0));
				C.Controls.SetDisplay(Table3.Rows[10].Style, (onClick == 4) || ((onClick == 1 || onClick == 2 || onClick == 3) && this.chbRunScript.Checked));
				C.Controls.SetDisplay(Table3.Rows[3].Style, (onClick == 1));
				C.Controls.SetDisplay(Table3.Rows[4].Style, (onClick == 2));
				C.Controls.SetDisplay(Table3.Rows[5].Style, (onClick == 3));
				C.Controls.SetDisplay(Table3.Rows[6].Style, (onClick != 3) ? false : xls);
				C.Controls.SetDisplay(Table3.Rows[7].Style, (onClick != 3) ? false : xls);
				C.Controls.SetDisplay(Table3.Rows[11].Style, (onClick != 3) ? false : xls);
				C.Controls.SetDisplay(Table3.Rows[13].Style, (onClick != 3) ? false : xls);
				C.Controls.SetDisplay(Table3.Rows[12].Style, (onClick == 3) && (xls != false) && this.chbAlternateColor.Checked);
				C.Controls.SetDisplay(Table3.Rows[14].Style, (onClick == 3) && (xls || doc));
				C.Controls.SetDisplay(Table3.Rows[15].Style, (onClick == 3));
				C.Controls.SetDisplay(Table3.Rows[8].Style, (onClick == 1 || onClick == 2 || onClick == 3));
				C.Controls.SetDisplay(Table3.Rows[9].Style, (onClick != 0));
				DomLib.Setup(this.Page);
			}
		}

		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			this.user = C.User.Current;

			// The section in `Table5` is shown only when an existing button is edited.
			this.Table5.Visible = (QS.ID != 0);
			// The four dictionary captions are paired in order with `Table2` through `Table5` as
			// header sections of `Table1`.
			C.HeaderTable.Init(this.Table1, this.HeaderTable, this.hfHeader, this.lblHeaderJavaScript, new string[] {
																													 this.user.Dictionary[385], this.user.Dictionary[320], this.user.Dictionary[807], this.user.Dictionary[45]
																												 }, new HC.HtmlTable[] {
																																		   this.Table2, this.Table3, this.Table4, this.Table5
																																	   }, null);
		}

		/// <summary>
		/// `Page_Load` is attached here, so this method must run during `OnInit` or the page would
		/// fill nothing.
		/// </summary>
		private void InitializeComponent() {
			this.btSave.Click += new EventHandler(this.btSave_Click);
			this.btDelete.Click += new EventHandler(this.btDelete_Click);
			// 
			// Form
			// 
			this.Load += new EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Copies the controls into the button, saves it, and returns its ID. Without administrator
		/// rights, or when `Sys.Demo` is set, it writes nothing and returns `QS.ID` as is.
		/// </summary>
		private int Save() {
			int id = QS.ID;
			int onClick = Parser.ToInt32(this.rblOnClickType.SelectedValue);

			if (!this.user.AdministratorRights || Sys.Demo)
				return id;

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			C.ViewFields.Button button = new C.ViewFields.Button(id, conn);
			button.ViewPage = Parser.ToInt32(this.ddlLocation.SelectedValue);
			button.Name = this.tbName.Text;
			button.OnClickType = onClick;
			button.OnClick = this.cbOnClick.Value;
			button.Form = this.fp.Value;
			button.GotoViewPage = Parser.ToInt32(this.ddlViewPage.SelectedValue);
			// The print template is kept only for on-click value 2 and is stored as empty
			// otherwise.
			button.PrintTemplate = (onClick == 2) ? this.ddlTemplate.SelectedValue : "";
			button.Sheet = Parser.ToInt32(this.ddlSheet.SelectedValue);
			button.Width = this.tbWidth.Text;
			button.Hidden = this.chbHidden.Checked;
			button.RunScript = this.chbRunScript.Checked;
			button.CopyRows = (this.rblCopyRows.SelectedIndex == 0);
			button.AlternateColor = this.chbAlternateColor.Checked;
			button.ByValues = this.chbByValues.Checked;
			button.Sheets = this.chbSheets.Checked;
			button.Pdf = this.chbPdf.Checked;
			button.Email = this.chbEmail.Checked;
			button.Rights = this.Rights1.Selected;
			DbCommand dbCommand = new DbCommand(conn);
			// The button is saved inside a transaction. On any exception it is rolled back and
			// passed to `ThrowException`; the view-field cache is cleared only after a successful
			// commit.
			dbCommand.Transaction = conn.BeginTransaction();
			try {
				id = button.Save(dbCommand);
				dbCommand.Transaction.Commit();
				ViewFieldInfo.ClearCache(true, conn);
			} catch (Exception x) {
				dbCommand.Transaction.Rollback();
				dbCommand.ThrowException(x, conn);
			}
			dbCommand.Dispose();
			// Only a newly created field (query ID 0) is registered with `DragDrop`, using the ID
			// returned by `button.Save` after the commit.
			if (QS.ID == 0)
				DragDrop.SaveNewViewField(id, this.user, conn);
			conn.Close();
			conn.Dispose();
			return id;
		}

		private void btSave_Click(object sender, EventArgs e) {
			// Stops here and leaves the window open when validation fails.
			if (!Validation.Validate(this.Page, this.vs, this.vsjs))
				return;

			// The ID returned by `Save` is not used here; the opener is refreshed and this window
			// closed.
			if (this.user.AdministratorRights && !Sys.Demo) {
				this.Save();
				Client.RefreshOpener(this.Response, "main");
			}
			Client.Close(this.Response);
		}

		private void btDelete_Click(object sender, EventArgs e) {
			if (this.user.AdministratorRights && !Sys.Demo) {
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				// Deletion steps are gathered in a `MultipleDataSaver` and executed together. Both
				// the view-field and script caches are then cleared.
				MultipleDataSaver data = new MultipleDataSaver();
				ViewFieldInfo.Delete(QS.ID, null, false, data, conn);
				data.Execute(conn);
				ViewFieldInfo.ClearCache(true, conn);
				Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();
				Client.RefreshOpener(this.Response, "main");
			}
			Client.Close(this.Response);
		}
	}
}
