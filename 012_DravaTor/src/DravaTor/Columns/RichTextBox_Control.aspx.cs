/*
 * Drives an administrator dialog that edits the settings of one rich-text column of a form, or
 * creates one when the query-string ID is zero. OnInit sets the current user and builds the
 * collapsible header sections, then Page_Load fills the controls from the stored column on the
 * first request and rebuilds labels, scripts and row visibility on every request. The save,
 * type-change and delete buttons write back through Save or ColumnInfo.Delete inside their own
 * database connections, clear shared caches, refresh the opener window and close the dialog. C.QS
 * supplies the column and form IDs to every step.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using DravaTor.C;

namespace DravaTor.Columns
{
	public class RichTextBox_Control : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;

		protected CheckBox chbReadOnly,
			chbRequiredField;
		protected TextBox tbName;
		protected HtmlGenericControl lblName;

		protected Table HeaderTable;
		protected HtmlTable Table1,
			Table2;
		protected HtmlInputHidden hfHeader;
		protected Literal lJavaScript;

		protected Help Help1;

		protected HtmlGenericControl lblWidth;
		protected TextBox tbWidth;

		protected RequiredFieldValidator rfvWidth;
		protected RangeValidator rvWidth;

		protected CheckBox chbComment;
		protected Button btGoType;
		protected DropDownList ddlNewType;
		protected HtmlGenericControl lblNewType;

		protected Literal lTitle;
		protected Label lblWait;
		protected Button btDelete,
			btSave;
		protected HtmlTable ToolbarTable;

		protected _Rights Rights1;

		protected HtmlGenericControl lblOptions;
		protected Label lblMessage;
		protected HtmlTable Table4;

		protected TextBox tbDefault;
		protected DropDownList ddlDefault_Type;
		protected HtmlGenericControl lblDefault;
		protected HtmlTable Table3;
		protected HtmlGenericControl lblOptions2;
		protected CheckBox chbDefault_UseEver;

		protected HtmlGenericControl lblAuthor;
		protected RadioButtonList rblAuthor;
		protected HtmlGenericControl lblSortOrder;
		protected RadioButtonList rblSortOrder,
			rblButton;
		protected TextBox tbText;
		protected Literal lComment;
		protected HtmlGenericControl lblButton;

		
		protected CheckBox chbSystemControl;
		protected Label lblIdentifier;
		protected HtmlGenericControl lblIdentifier2;
		protected TextBox tbIdentifier;
		protected Button btIdentifier;
		protected HtmlGenericControl lblFullIdentifier;
		protected TextBox tbIdentifier2;
		protected Label lblOther;
		protected Label lblComment;

		/// <summary>
		/// Hidden field handed to ActivateDelete_Ctrl; btDelete_Click parses its posted value as a
		/// bool to pick how deletion errors are handled.
		/// </summary>
		protected HtmlInputHidden hf;

		protected Literal vsjs;
		protected ValidationSummary vs;
		protected HtmlImage imp;
		protected HtmlGenericControl lblHeight;
		protected TextBox tbHeight;
		protected RangeValidator rvHeight;
		protected RequiredFieldValidator rfvHeight;
		protected TextBox tbName2;
		protected Literal lName;
		protected TextBox tbWidth2;
		protected CheckBox chbSnapToPrevious;
		protected Literal lDefault;
		protected HtmlAnchor ap;

		protected QueryBuilder QueryBuilder1;
		protected Filter Filter1;

		/// <summary>
		/// Filled in OnInit from C.User.Current before Load fires, so Page_Load and the click
		/// handlers can rely on it being set.
		/// </summary>
		DravaTor.C.User user = null;


		/// <summary>
		/// View state is read back through Web.ViewState.Decompress, the counterpart of the
		/// Compress call in SavePageStateToPersistenceMedium; the two overrides must stay paired.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Web.ViewState.Compress(Page, viewState);
		}


		/// <summary>
		/// Starts by passing the response to Client.Close for users without administrator rights.
		/// Loading column data into controls happens only on the first request, because after a
		/// postback the controls already carry the user's edits.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			// Kontrola práv
			if (!user.AdministratorRights)
				DravaTor.C.Client.Close(this.Response);

			if (!Page.IsPostBack)
			{
				// Nastavení vlastností ovládacích prvků
				DbConnection Connection = new DbConnection(C.Conn.ConnectionString);
				Connection.Open();

                // The form record supplies the form ID for the query-builder fills and the form
                // DbName for the full identifier below.
                C.FormInfo FormI = new C.FormInfo(C.QS.Form, Connection);

				tbWidth2.ToolTip = user.Dictionary[716];
				chbRequiredField.Text = user.Dictionary[790];
				chbReadOnly.Text = user.Dictionary[762];

				C.ColumnInfo.FillSnap("RichTextBox", chbSnapToPrevious, tbWidth, tbWidth2, user);

				chbComment.Text = user.Dictionary[159];
				btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				btDelete.Text = user.Dictionary[250];
                C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				rblAuthor.Items.Add(new ListItem(user.Dictionary[544], "0"));
				rblAuthor.Items.Add(new ListItem(user.Dictionary[602], "1"));

				rblSortOrder.Items.Add(new ListItem(user.Dictionary[73], "ASC"));
				rblSortOrder.Items.Add(new ListItem(user.Dictionary[280], "DESC"));

				rblButton.Items.Add(new ListItem(user.Dictionary[621], "0"));
				rblButton.Items.Add(new ListItem(user.Dictionary[1019], "1"));

				// Item values are the enum members cast to int and turned into strings, so
				// ddl_SelectValue with DefaultType.ToString(), the client script and
				// Parser.ToInt32 in Save all compare against these same numbers.
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[1019], ((Int32)C.Columns.RichTextBox.DefaultTypeEnum.No).ToString()));
				ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[374], ((Int32)C.Columns.RichTextBox.DefaultTypeEnum.Query).ToString()));

				chbDefault_UseEver.Text = user.Dictionary[1014];

				// Údaje
				C.Columns.RichTextBox Column = new C.Columns.RichTextBox(C.QS.ID, Connection);

				// The delete button is activated only for a column that already exists (ID not 0)
				// and is not a system column; hf is passed along with it.
				if (Column.ID != 0 && !Column.System)
					C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);

				tbName.Text = Column.Name;
				tbName2.Text = Column.Name2;
				tbWidth.Text = Column.Width.ToString();
				tbWidth2.Text = Column.Width2;
				tbHeight.Text = Column.Height.ToString();
				chbRequiredField.Checked = Column.RequiredField;
				chbReadOnly.Checked = Column.ReadOnly;

				chbSnapToPrevious.Checked = Column.SnapToPrevious;
				chbComment.Checked = Column.Comment;
				C.Controls.rbl_SelectValue(rblAuthor, Column.CommentAuthor.ToString());
				C.Controls.rbl_SelectValue(rblSortOrder, Column.CommentSortOrder);
				C.Controls.rbl_SelectValue(rblButton, Column.CommentButton.ToString());
				tbText.Text = Column.CommentText;

				C.Controls.ddl_SelectValue(ddlDefault_Type, Column.DefaultType.ToString());
				tbDefault.Text = Column.Default;
				QueryBuilder1.Query = Column.Query;
				chbDefault_UseEver.Checked = Column.UseEver;

				Help1.Type = Column.HelpType;
				Help1.Text = Column.HelpText;
				Help1.QueryBuilder.Query = Column.HelpQuery;

				Filter1.Show = Column.ShowFilter;

				// Práva
				Rights1.Selected = (Column.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, Connection) : Column.Rights);
				Rights1.VisibleValue = Column.Visible;


				// The identifier is shown wrapped in '#'. For example a DbName of Note on a form
				// with DbName Orders gives #Note# here and #Orders#.#Note# in the full identifier;
				// Save removes every '#' again.
				tbIdentifier.Text = "#" + Column.DbName + "#";
				tbIdentifier2.Text = "#" + FormI.DbName + "#." + tbIdentifier.Text;

				QueryBuilder1.FillControl_Form("RichTextBox", FormI.ID, Connection);
				Help1.QueryBuilder.FillControl_Form("HelpQuery", FormI.ID, Connection);
				Rights1.FillControl("RichTextBox", Connection);


				// Pro administrátory:
				C.ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, Connection);

				// Passes the column ID, its system flag and the toolbar wait-button pieces so the
				// type-change controls can be set up for this column.
				C.ColumnInfo.FillAdministration(Column.ID, Column.System, "RichTextBox", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

				// The connection is closed only after every fill that needs it has run; nothing
				// after this point in the first-request block touches the database.
				Connection.Close();
				Connection.Dispose();

                // The assignment sets and tests visibility at once, so the configuration link
                // appears only for a saved column. Its onclick opens Picker_Config for this ID and
                // ends with return false so the anchor does not navigate.
                if (ap.Visible = (Column.ID != 0))
                { ap.Attributes["onclick"] = C.Client.Open("../Picker_Config.aspx?id=" + Column.ID, C.Client.OpenParameter_Scrollbars) + " return false;"; }
				else
					chbSystemControl.CssClass = "chb";
			}


			// Výpis ovládacích prvků
			lTitle.Text = C.ViewFields.Title.Html("RichTextBox", user);

            // Captions and validator texts are set on every request, outside the first-request
            // block, because they come from the user's dictionary rather than from posted values.
            C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);

            C.Controls.Fill(rfvName, user.Dictionary[602]);
            C.ColumnInfo.FillName(user, tbName, tbName2, lName, tbWidth2, tbWidth);

			C.Controls.Fill(lblWidth, C.Html.RequiredField(user.Dictionary[1056]), tbWidth);

			C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
			C.Controls.Fill(rvWidth, user.Dictionary[1056]);

			C.Controls.Fill(lblHeight, C.Html.RequiredField(user.Dictionary[408]), tbHeight);

			C.Controls.Fill(rfvHeight, user.Dictionary[408]);
			C.Controls.Fill(rvHeight, user.Dictionary[408]);


			C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			C.Controls.Fill(lblOptions2, user.Dictionary[705], null);

			lblComment.Text = user.Dictionary[159];
			lComment.Text = user.Dictionary[160];
			C.Controls.Fill(lblAuthor, user.Dictionary[84], rblAuthor);
			C.Controls.Fill(lblSortOrder, user.Dictionary[916], rblSortOrder);
			C.Controls.Fill(lblButton, user.Dictionary[117], rblButton);

			C.Controls.Fill(lblDefault, user.Dictionary[247], ddlDefault_Type);
            // Builds the default-value hint by formatting the dictionary text with the #lastvalue#
            // token and appending an ellipsis.
            lDefault.Text = user.Join(string.Empty, string.Format(user.Dictionary[307], "#lastvalue#"), "...");

			C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
			C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
			lblOther.Text = user.Dictionary[711];

			C.Validation.Setup(vs, user);


			// Assembles the page script. The lo function it emits repeats on the client the same
			// show/hide rules that the server applies after it, so the layout matches before and
			// after the user changes a control.
			StringBuilder Script = new StringBuilder();
			Client.JavaScript1(Script);

			C.Client.Images(Script, true, false, null, false, user);
			Script.Append(Client.Focus(tbName));

			Script.Append("function lo() { docready = true; ");

			Script.Append(C.Client.ID(tbWidth2));
			Script.Append(".style.display = jsDisplay(");
			Script.Append(C.Client.ID(chbSnapToPrevious));
			Script.Append(".checked); ");
			// Table2 rows 7 to 10 follow the comment checkbox; row 11 is shown only when comments
			// are on and the second button option (value 1) is chosen.
			Script.Append("var table2 = " + C.Client.ID(Table2) + "; table2.rows[7].style.display = table2.rows[8].style.display = table2.rows[9].style.display = table2.rows[10].style.display = jsDisplay(");
			Script.Append(C.Client.ID(chbComment));
			Script.Append(".checked); ");
			Script.Append("table2.rows[11].style.display = jsDisplay(");
			Script.Append(C.Client.ID(chbComment));
			Script.Append(".checked && ");
			Script.Append(C.Controls.rbl_Checked(rblButton, 1));
			Script.Append("); ");
			Script.Append("var d = new Number(ddl_SelectedItem_Value(");
			Script.Append(C.Client.ID(ddlDefault_Type));
			// The enum values are written into the script as numbers: when d equals the No value
			// only Table3 row 1 shows, when it equals the Query value only row 2 shows, and any
			// other value hides both.
			Script.Append(")); var table3 = " + C.Client.ID(Table3) + "; table3.rows[1].style.display = jsDisplay(d == " + ((int) C.Columns.RichTextBox.DefaultTypeEnum.No) + "); table3.rows[2].style.display = jsDisplay(d == " + ((int) C.Columns.RichTextBox.DefaultTypeEnum.Query) + "); ");
			Script.Append(Help1.lo());
			Script.Append(C.Client.Resize(Table1, false));
			Script.Append(" } ");

			Client.JavaScript2(Script);

			// The finished script is emitted through the literal; Help1.lo and the Table1 resize
			// call become part of the same lo body.
			lJavaScript.Text = Script.ToString();

            // Nastavení stavu ovládacích prvků stránky
            C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);

            // Server-side mirror of the client rules, using the posted or loaded control values so
            // the first render already has the right rows hidden.
            C.Controls.SetDisplay(Table2.Rows[7].Style, chbComment.Checked);
            C.Controls.SetDisplay(Table2.Rows[8].Style, chbComment.Checked);
            C.Controls.SetDisplay(Table2.Rows[9].Style, chbComment.Checked);
            C.Controls.SetDisplay(Table2.Rows[10].Style, chbComment.Checked);
            C.Controls.SetDisplay(Table2.Rows[11].Style, chbComment.Checked && rblButton.SelectedValue == "1");

			// The dropdown value is parsed back to the enum's int, e.g. selecting the Query item
			// hides row 1 and shows row 2 of Table3.
			int DefaultType = Parser.ToInt32(ddlDefault_Type.SelectedValue);
			C.Controls.SetDisplay(Table3.Rows[1].Style, DefaultType == (int) C.Columns.RichTextBox.DefaultTypeEnum.No);
			C.Controls.SetDisplay(Table3.Rows[2].Style, DefaultType == (int) C.Columns.RichTextBox.DefaultTypeEnum.Query);

			// DomLib.Setup is given the page as the last step of every load.
			DomLib.Setup(Page);
		}

		/// <summary>
		/// Runs before Page_Load: wires the button handlers, sets the user, hides Table4 for a new
		/// column (QS ID 0) and registers the collapsible sections.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The user is read right after the base call because the header captions below already
			// use user.Dictionary. The caption array and the table array each hold six entries
			// listed in the same order, Table4 last.
			base.OnInit(e);


			// Nastavení uživatele
			user = C.User.Current;


			// Nastavení ovládacích prvků stránky
			if (C.QS.ID == 0)
				Table4.Visible = false;


			// Inicializace tabulky s volitelnými oblastmi

			C.HeaderTable.Init(Table1,
				HeaderTable,
				hfHeader,
				lblHeaderJavaScript,
				new string[] {
					user.Dictionary[385], user.Dictionary[247], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45]
				},
				new HtmlTable[] {
					Table2, Table3, Help1.Table, Filter1.Table, Rights1.Table, Table4
				},
				null
			);
		}


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
			this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}


		/// <summary>
		/// Copies every control value onto the column object, saves it in a transaction and returns
		/// the resulting ID; for a new column that ID comes from Column.Save.
		/// </summary>
		private int Save()
		{
			// Uložení formuláře
			int ID = C.QS.ID;

            // Without administrator rights or in demo mode nothing is written and the query-string
            // ID is returned unchanged.
            if (!user.AdministratorRights || C.Sys.Demo)
                return ID;


			// Načtení sloupce
			DbConnection Con = new DbConnection(C.Conn.ConnectionString);
			Con.Open();

			// Loading by ID then overwriting all properties means any property not set below keeps
			// its stored value; only a new column gets its form assigned.
			C.Columns.RichTextBox Column = new C.Columns.RichTextBox(ID, Con);

			// Nastavení vlastností sloupce
			if (ID == 0)
				Column.Form = C.QS.Form;

			// Základ
			Column.Name = tbName.Text;
			Column.Name2 = tbName2.Text;
			Column.Width = Parser.ToInt32(tbWidth.Text);
			Column.Width2 = tbWidth2.Text;
			Column.Height = Parser.ToInt32(tbHeight.Text);

			Column.RequiredField = chbRequiredField.Checked;
			Column.ReadOnly = chbReadOnly.Checked;
			Column.SnapToPrevious = chbSnapToPrevious.Checked;

			// Komentář
			Column.Comment = chbComment.Checked;
			Column.CommentAuthor = Parser.ToInt32(rblAuthor.SelectedValue);
			Column.CommentSortOrder = rblSortOrder.SelectedValue;
			Column.CommentButton = Parser.ToInt32(rblButton.SelectedValue);
			Column.CommentText = tbText.Text;

			// Výchozí hodnota
			Column.DefaultType = Parser.ToInt32(ddlDefault_Type.SelectedValue);
			Column.Default = tbDefault.Text;
			Column.Query = QueryBuilder1.Query;
			Column.UseEver = chbDefault_UseEver.Checked;

			// Nápověda
			Column.HelpType = Help1.Type;
			Column.HelpText = Help1.Text;
			Column.HelpQuery = Help1.QueryBuilder.Query;

			// Filtr
			Column.ShowFilter = Filter1.Show;

			// Identifikátor
			Column.SystemName = chbSystemControl.Checked;
			// Strips every '#', so the decorated text shown in tbIdentifier becomes the plain name
			// stored as NewDbName.
			Column.NewDbName = tbIdentifier.Text.Replace("#", "");


			// Práva
			System.Collections.ArrayList oldRights = Column.Rights;
			// The old rights list is kept before it is replaced so the comparison after the save
			// can tell whether rights changed.
			Column.Rights = Rights1.Selected;
			Column.Visible = Rights1.VisibleValue;


			// Uložení sloupce
			DbCommand Command = new DbCommand(Con);

			// Column.Save runs under this transaction; caches are cleared only after a successful
			// commit, and on failure the transaction is rolled back before ThrowException is
			// called.
			Command.Transaction = Con.BeginTransaction();
			try
			{
				ID = Column.Save(user.Language, Command);
				Command.Transaction.Commit();

				C.ColumnInfo.ClearCache(true, Con);
				C.QueryBuilder.ClearCache(true, Con);
				C.Script.ClearCache(true, Con);
			}
			catch (Exception ex)
			{
				Command.Transaction.Rollback();
				Command.ThrowException(ex, Con);
			}
			// After the command is disposed, a newly created column is passed to
			// DragDrop.SaveNewColumn with its new ID; for an existing column RebuildRights runs
			// only when the rights ID lists differ.
			Command.Dispose();

			// Posunutí
			if (C.QS.ID == 0)
				C.DragDrop.SaveNewColumn(ID, user, Con);
			else if (DravaTor.C.Rights.Ids(oldRights) != DravaTor.C.Rights.Ids(Column.Rights))
				new C.ColumnInfo2().RebuildRights();

			Con.Close();
			Con.Dispose();

			// Návratová hodnota
			return ID;
		}


		/// <summary>
		/// Validates, saves the current settings and then converts the column identified by the
		/// query string to the type picked in ddlNewType. Any exception from these steps is shown
		/// in lblMessage and the dialog stays open; otherwise it refreshes the opener and closes.
		/// </summary>
		private void btGoType_Click(object sender, EventArgs e)
		{
			// Ukončení stránky, jestliže je formulář neplatný (nevyplněny řádné položky).
			if (!C.Validation.Validate(Page, vs, vsjs))
				return;

            // The same rights and demo check as in Save is repeated so that neither the conversion
            // nor the opener refresh runs when saving would be skipped.
            if (user.AdministratorRights && !C.Sys.Demo)
			{
				try
				{
					// Uložení formuláře
					this.Save();

					// Aktualizace sloupce
					C.ColumnInfo.Convert(C.QS.ID, ddlNewType.SelectedValue, user);

					// Aktualizování rodičovské stránky
					DravaTor.C.Client.RefreshOpener(this.Response, "main");
				}
				catch (Exception ex)
				{
					DravaTor.C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

            // Zavření stránky
            C.Client.Close(Response);
		}


		/// <summary>
		/// Unlike the type change, exceptions from Save are not caught here, so a failed save never
		/// reaches the refresh and close calls.
		/// </summary>
		private void btSave_Click(object sender, EventArgs e)
		{
			// Ukončení stránky, jestliže je formulář neplatný (nevyplněny řádné položky).
			if (!C.Validation.Validate(Page, vs, vsjs))
				return;
			
            if (user.AdministratorRights && !C.Sys.Demo)
			{
				// Uložení formuláře
				this.Save();

				// Aktualizování rodičovské stránky
				DravaTor.C.Client.RefreshOpener(this.Response, "main");
			}

			// Zavření stránky
			DravaTor.C.Client.Close(this.Response);
		}

		/// <summary>
		/// Deletion first queues its work in a MultipleDataSaver through ColumnInfo.Delete, then
		/// runs the queue in one of two modes chosen by hf.
		/// </summary>
		private void btDelete_Click(object sender, EventArgs e)
		{
            if (user.AdministratorRights && !C.Sys.Demo)
			{
				try
				{
					// Vymazání sloupce
					DbConnection Con = new DbConnection(C.Conn.ConnectionString);
					Con.Open();

					MultipleDataSaver MultiSave = new MultipleDataSaver();
					C.ColumnInfo.Delete(C.QS.ID, null, MultiSave, false, true, user, Con);

					// When hf parses as true, errors are ignored during execution and any
					// collected error log is written to the System logs; otherwise the first
					// failure is logged and rethrown to the outer handler, which shows it in
					// lblMessage.
					if (Parser.ToBool(hf.Value))
					{
						MultiSave.Execute_IgnoreErrors(Con);
						if (MultiSave.ErrorLog != null)
							C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + MultiSave.ErrorLog);
					}
					else
					{
						try
						{
							MultiSave.Execute(Con);
						}
						catch (Exception ex)
						{
							C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + MultiSave.ErrorLog);
							throw ex;
						}
					}

					// Ukončení činnosti
					C.ColumnInfo.ClearCache(true, Con);
					// Compared with Save, deletion additionally clears the Assignments cache.
					C.Assignments.ClearCache(true, Con);
					C.QueryBuilder.ClearCache(true, Con);
					C.Script.ClearCache(true, Con);

					Con.Close();
					Con.Dispose();

					// Aktualizování rodičovské stránky
					DravaTor.C.Client.RefreshOpener(this.Response, "main");
				}
				catch (Exception ex)
				{
					DravaTor.C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

			// Zavření stránky
			DravaTor.C.Client.Close(this.Response);
		}

		/// <summary>
		/// Lets CorrectName adjust the identifier boxes based on the system-name checkbox without a
		/// save.
		/// </summary>
		private void btIdentifier_Click(object sender, EventArgs e)
		{
			C.ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
		}
	}
}
