/*
 * A web page that edits the settings of one combo box column and saves, converts or deletes it. On
 * the first request Page_Load opens a connection and loads the ComboBox record named by C.QS.ID.
 * It copies the record's values into this page's text boxes and check boxes and into the child
 * editors Values1, Events1, Help1, Button1, Filter1 and Rights1. Every request rebuilds the
 * localized labels and the client script. Save reads the same fields back in the same grouping and
 * stores them in one transaction. The save, convert and delete handlers rely on the user field
 * that OnInit sets before Load fires.
 */
using System;
using System.Collections;
using System.Text;
using DravaTor.C;

namespace DravaTor.Columns
{
	/// <summary>
	/// Summary description for ComboBox_Control.
	/// </summary>
	public class ComboBox_Control : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.WebControls.CheckBox chbRequiredField;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
		protected System.Web.UI.WebControls.TextBox tbWidth;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvWidth;
		protected System.Web.UI.WebControls.RangeValidator rvWidth;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected DravaTor.Columns._Values Values1;
		protected DravaTor.Columns.Events Events1;
		protected DravaTor.Columns.Help Help1;
		protected DravaTor.Columns._Button_Control Button1;
		protected DravaTor.Columns.Filter Filter1;
		protected System.Web.UI.WebControls.CheckBox chbEditMode;
		protected System.Web.UI.WebControls.Button btGoType;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.DropDownList ddlNewType;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.CheckBox chbSystemControl;
		protected System.Web.UI.WebControls.Label lblIdentifier;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblIdentifier2;
		protected System.Web.UI.WebControls.TextBox tbIdentifier;
		protected System.Web.UI.WebControls.Button btIdentifier;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblFullIdentifier;
		protected System.Web.UI.WebControls.TextBox tbIdentifier2;
		protected System.Web.UI.WebControls.Label lblOther;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblMaxLength;
		protected System.Web.UI.WebControls.TextBox tbMaxLength;
		protected System.Web.UI.WebControls.Label lblLetters;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvMaxLength;
		protected System.Web.UI.WebControls.RangeValidator rvMaxLength;
		protected System.Web.UI.WebControls.Literal lMaxLength;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.WebControls.CheckBox chbIndex;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected System.Web.UI.WebControls.Label lblIndex;
		protected System.Web.UI.WebControls.TextBox tbIndex;
		protected System.Web.UI.WebControls.Literal lIndex;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.WebControls.Literal lName;
		protected System.Web.UI.WebControls.TextBox tbName2;
		protected System.Web.UI.WebControls.TextBox tbWidth2;
		protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
		protected System.Web.UI.HtmlControls.HtmlAnchor ap;
		protected System.Web.UI.WebControls.CheckBox chbAllowChanges;
		protected DravaTor.Columns._Rights Rights1;
		
		/// <summary>
		/// The current user, taken in OnInit before any handler runs; it supplies the admin check
		/// and every localized text through its numeric Dictionary keys.
		/// </summary>
		DravaTor.C.User user;

        /// <summary>
        /// View state is read through Web.ViewState.Decompress rather than the default hidden
        /// field, so it must stay paired with SavePageStateToPersistenceMedium or state written on
        /// one request can't be read on the next.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Web.ViewState.Decompress(Page);
        }

        /// <summary>
        /// Counterpart of the load override: Web.ViewState.Compress writes the state that
        /// Decompress reads back on the next postback.
        /// </summary>
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Web.ViewState.Compress(Page, viewState);
        }

		private void Page_Load(object sender, System.EventArgs e)
		{
            // Only administrators may use the editor; anyone else gets the C.Client.Close response
            // before any data is loaded.
            if (!user.AdministratorRights)
                C.Client.Close(Response);

			// Data is loaded on the first request only; on postbacks view state keeps the
			// controls, and reloading here would overwrite the user's edits before the click
			// handlers read them.
			if(!Page.IsPostBack)
			{
				DbConnection dbConnection = new DbConnection(C.Conn.ConnectionString);
				dbConnection.Open();

				// Form metadata for C.QS.Form; its DbName builds the full identifier and its ID
				// scopes the query builders below.
				C.FormInfo formInfo = new C.FormInfo(C.QS.Form, dbConnection);

				tbWidth2.ToolTip = user.Dictionary[716];
				chbRequiredField.Text = user.Dictionary[790];				
				chbEditMode.Text = user.Dictionary[306];
				chbAllowChanges.Text = user.Dictionary[598];

				C.ColumnInfo.FillSnap("ComboBox", chbSnapToPrevious, tbWidth, tbWidth2, user);

				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// --- DATA

				C.Columns.ComboBox comboBox = new C.Columns.ComboBox(C.QS.ID, user.Dictionary, dbConnection);
                // Delete is activated only for a stored column (ID not 0) that isn't marked
                // System, since a new column has no record to remove.
                if (comboBox.ID != 0 && !comboBox.System)
                    C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);

				tbName.Text = comboBox.Name;
				tbName2.Text = comboBox.Name2;
				tbWidth.Text = comboBox.Width;
				tbWidth2.Text = comboBox.Width2;
				tbMaxLength.Text = comboBox.MaxLength.ToString();

				// Takes the open connection, so it must stay before the Close further down, like
				// every other call that receives dbConnection.
				C.ColumnInfo.FillMaxLength(tbMaxLength, lMaxLength, rvMaxLength, formInfo, comboBox.DbName, "ComboBox", null, comboBox.MaxLength, user, dbConnection);
				
				chbRequiredField.Checked = comboBox.RequiredField;
				chbEditMode.Checked = comboBox.EditMode;
				chbAllowChanges.Checked = comboBox.AllowChanges;
				chbSnapToPrevious.Checked = comboBox.SnapToPrevious;

				Values1.ValuesType = comboBox.ValuesType;
				Values1.Values = comboBox.Values;
				Values1.QueryBuilder1.Query = comboBox.ValuesQuery;
				Values1.DefaultType = comboBox.DefaultType;
				Values1.Default = comboBox.Default;
				Values1.QueryBuilder.Query = comboBox.Query;
				Values1.UseEver = comboBox.UseEver;

				Events1.OnBlur = comboBox.OnBlur;
				Events1.OnChange = comboBox.OnChange;
				Events1.OnClick = comboBox.OnClick;
				Events1.OnFocus = comboBox.OnFocus;

				Help1.Type = comboBox.HelpType;
				Help1.Text = comboBox.HelpText;
				Help1.QueryBuilder.Query = comboBox.HelpQuery;

				Button1.FillControl(C.QS.Form, comboBox.ID, dbConnection);
				Button1.Title = comboBox.ButtonTitle;
				Button1.OnClick = comboBox.ButtonOnClick;
				Button1.Width = comboBox.ButtonWidth;

				Filter1.Show = comboBox.ShowFilter;
				Filter1.QueryBuilder.Query = comboBox.FilterQuery;
				Filter1.MultipleAssignment = comboBox.MultipleAssignment;
				Filter1.RecordsPerPage = comboBox.FilterRpp;

				// A new column (ID 0) starts with the form's own rights; an existing one shows the
				// rights stored with it.
				Rights1.Selected = comboBox.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, dbConnection) : comboBox.Rights;
				Rights1.VisibleValue = comboBox.Visible;

				// The identifier is shown wrapped in '#', and Save strips every '#' again; e.g.
				// DbName City on form Orders gives "#City#" and "#Orders#.#City#".
				tbIdentifier.Text = "#" + comboBox.DbName + "#";
				tbIdentifier2.Text = "#" + formInfo.DbName + "#." + tbIdentifier.Text;

				chbIndex.Checked = comboBox.Index;
				tbIndex.Text = comboBox.IndexColumns;

				// --- CONTROLS

				Values1.QueryBuilder1.FillControl_Form("ComboBox", formInfo.ID, dbConnection);
				Values1.QueryBuilder.FillControl_Form("ComboBox", formInfo.ID, dbConnection);
				Events1.Fill("ComboBox", dbConnection);
				Help1.QueryBuilder.FillControl_Form("HelpQuery", formInfo.ID, dbConnection);
				Filter1.QueryBuilder.FillControl_Form("FilterQuery", formInfo.ID, dbConnection);
				Rights1.FillControl("ComboBox", dbConnection);

				// ---

				C.ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, dbConnection);
				C.ColumnInfo.FillAdministration(comboBox.ID, comboBox.System, "ComboBox", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

				// The connection is closed only after every fill that needs it; the picker link
				// below needs no database access.
				dbConnection.Close();
				dbConnection.Dispose();

                // The assignment inside the condition sets the link's visibility and chooses the
                // branch: a stored column gets an onclick that opens Picker_Config with its id and
                // returns false so the anchor doesn't navigate.
                if (ap.Visible = comboBox.ID != 0)
                    ap.Attributes["onclick"] = C.Client.Open("../Picker_Config.aspx?id=" + comboBox.ID, C.Client.OpenParameter_Scrollbars) + " return false;";
                else
                    chbSystemControl.CssClass = "chb";
			}

			// --- PLAIN

			lTitle.Text = C.ViewFields.Title.Html("ComboBox", user);

			C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
			C.Controls.Fill(rfvName, user.Dictionary[602]);
			C.ColumnInfo.FillName(user, tbName, tbName2, lName, tbWidth2, tbWidth);
			C.Controls.Fill(lblWidth, C.Html.RequiredField(user.Dictionary[1056]), tbWidth);
			C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
			C.Controls.Fill(rvWidth, user.Dictionary[1056]);
			C.Controls.Fill(lblMaxLength, C.Html.RequiredField(user.Dictionary[559]), tbMaxLength);
			C.Controls.Fill(rfvMaxLength, user.Dictionary[559]);
			C.Controls.Fill(rvMaxLength, user.Dictionary[559]);
			lblLetters.Text = user.Dictionary[525];
			C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
			C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
			C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
			C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);

			lblIndex.Text = user.Dictionary[449];
			// On a postback tbName holds what the user typed, so the index caption follows the
			// edited name.
			chbIndex.Text = string.Format(user.Dictionary[451], user.Translate(tbName.Text));
			lIndex.Text = user.Dictionary[452];

			lblOther.Text = user.Dictionary[711];

			C.Validation.Setup(vs, user);

			// ---

			StringBuilder sb = new StringBuilder();

			Client.JavaScript1(sb);

			C.Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));

			// lo sets docready, shows tbWidth2 only while chbSnapToPrevious is checked, then runs
			// the child editors' own lo code and the Table1 resize.
			sb.Append("function lo() { docready = true; ");
			sb.Append(C.Client.ID(tbWidth2));
			sb.Append(".style.display = jsDisplay(");
			sb.Append(C.Client.ID(chbSnapToPrevious));
			sb.Append(".checked); ");
			sb.Append(Values1.lo());
            sb.Append(Help1.lo());
            sb.Append(Filter1.lo("false"));
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" } ");

			Client.JavaScript2(sb);

			lJavaScript.Text = sb.ToString();

			// The server-side display of tbWidth2 is set to match the check box, so the first
			// render agrees with what lo() does in the browser.
			C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);

			DomLib.Setup(this.Page);
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

            // user must be set here because Page_Load and the handlers use it without a null
            // check.
            user = C.User.Current;

			// For a new column (QS.ID 0) Table3 is hidden.
			if(C.QS.ID == 0)
				Table3.Visible = false;

            // Titles and tables are paired by position, eight of each, so adding a section means
            // adding its title and its table at the same index.
            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, 
                new string[]{ user.Dictionary[385], user.Dictionary[1029], user.Dictionary[322], user.Dictionary[116], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] }, 
				new System.Web.UI.HtmlControls.HtmlTable[]{ Table2, Values1.Table, Events1.Table, Button1.Table, Help1.Table, Filter1.Table, Rights1.Table, Table3 }, null);
		}
		
		#region Web Form Designer generated code
		
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
			this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		/// <summary>
		/// Returns the column id after saving; when the user isn't an administrator or C.Sys.Demo
		/// is set it returns C.QS.ID unchanged and writes nothing.
		/// </summary>
		private int Save()
		{
			int id = C.QS.ID;

			if(!user.AdministratorRights || C.Sys.Demo)
				return id;

			DbConnection dbConnection = new DbConnection(C.Conn.ConnectionString);
			dbConnection.Open();

			// --- DATA

			C.Columns.ComboBox comboBox = new C.Columns.ComboBox(id, user.Dictionary, dbConnection);

			// Only a new record needs its owning form; an existing one already has it.
			if(id == 0)
				comboBox.Form = C.QS.Form;

			comboBox.Name = tbName.Text;
			comboBox.Name2 = tbName2.Text;
			comboBox.Width = tbWidth.Text;
			comboBox.Width2 = tbWidth2.Text;
			comboBox.MaxLength = Parser.ToInt32(tbMaxLength.Text);
			comboBox.RequiredField = chbRequiredField.Checked;
			comboBox.EditMode = chbEditMode.Checked;
			comboBox.AllowChanges = chbAllowChanges.Checked;
			comboBox.SnapToPrevious = chbSnapToPrevious.Checked;
			comboBox.ValuesType = Values1.ValuesType;
			comboBox.Values = Values1.Values;
			comboBox.ValuesQuery = Values1.QueryBuilder1.Query;
			comboBox.DefaultType = Values1.DefaultType;
			comboBox.Default = Values1.Default;
			comboBox.Query = Values1.QueryBuilder.Query;
			comboBox.UseEver = Values1.UseEver;
			comboBox.OnBlur = Events1.OnBlur;
			comboBox.OnChange = Events1.OnChange;
			comboBox.OnClick = Events1.OnClick;
			comboBox.OnFocus = Events1.OnFocus;
			comboBox.HelpType = Help1.Type;
			comboBox.HelpText = Help1.Text;
			comboBox.HelpQuery = Help1.QueryBuilder.Query;
			comboBox.ButtonTitle = Button1.Title;
			comboBox.ButtonOnClick = Button1.OnClick;
			comboBox.ButtonWidth = Button1.Width;
			comboBox.ShowFilter = Filter1.Show;
			comboBox.FilterQuery = Filter1.QueryBuilder.Query;
			comboBox.MultipleAssignment = Filter1.MultipleAssignment;
			comboBox.FilterRpp = Filter1.RecordsPerPage;
			comboBox.SystemName = chbSystemControl.Checked;
			comboBox.NewDbName = tbIdentifier.Text.Replace("#", "");
			comboBox.Index = chbIndex.Checked;
			comboBox.IndexColumns = tbIndex.Text;

			// The previous rights are kept before they are replaced, so the comparison after the
			// save can tell whether they changed.
			ArrayList oldRights = comboBox.Rights;

			comboBox.Rights = Rights1.Selected;
			comboBox.Visible = Rights1.VisibleValue;

			// ---

			DbCommand dbCommand = new DbCommand(dbConnection);
			// The column is stored in one transaction; caches are cleared only after Commit, and a
			// failure rolls back and goes through ThrowException, so neither the commit nor the
			// cache clearing happens then.
			dbCommand.Transaction = dbConnection.BeginTransaction();

			try
			{
				id = comboBox.Save(user.Language, dbCommand);

				dbCommand.Transaction.Commit();

				C.ColumnInfo.ClearCache(true, dbConnection);
				C.QueryBuilder.ClearCache(true, dbConnection);
				C.Script.ClearCache(true, dbConnection);
			}
			catch(Exception exc)
			{
				dbCommand.Transaction.Rollback();
				dbCommand.ThrowException(exc, dbConnection);
			}

			dbCommand.Dispose();

			// ---

			if(C.QS.ID == 0)
				C.DragDrop.SaveNewColumn(id, user, dbConnection);
			else if(C.Rights.Ids(oldRights) != C.Rights.Ids(comboBox.Rights))
				new C.ColumnInfo2().RebuildRights();

			dbConnection.Close();
			dbConnection.Dispose();

			return id;
		}

		/// <summary>
		/// Validates, saves the current edits, then converts the column to the type chosen in
		/// ddlNewType. An exception is shown in lblMessage and keeps the page open. Otherwise the
		/// opener's main frame is refreshed and the page closes; it also closes without saving for
		/// non-administrators or in demo mode.
		/// </summary>
		private void btGoType_Click(object sender, System.EventArgs e)
		{
			if(!C.Validation.Validate(Page, vs, vsjs))
				return;

			if(user.AdministratorRights && !C.Sys.Demo)
			{
				try
				{
					Save();

					C.ColumnInfo.Convert(C.QS.ID, ddlNewType.SelectedValue, user);

                    C.Client.RefreshOpener(Response, "main");
				}
				catch(Exception ex)
				{
					C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

			C.Client.Close(Response);
		}

		/// <summary>
		/// Same flow as the convert handler without the type change: validate, save, refresh the
		/// opener, close; errors stay on the page through lblMessage.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if(!C.Validation.Validate(Page, vs, vsjs))
				return;

			if(user.AdministratorRights && !C.Sys.Demo)
			{
				try
				{
					Save();

                    C.Client.RefreshOpener(Response, "main");
				}
				catch(Exception ex)
				{
					C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

			C.Client.Close(Response);
		}

		/// <summary>
		/// Deletion runs without page validation; C.ColumnInfo.Delete queues the work in a
		/// MultipleDataSaver, which is then executed in one of two modes.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if(user.AdministratorRights && !C.Sys.Demo)
			{
				try
				{
					DbConnection dbConnection = new DbConnection(C.Conn.ConnectionString);
					dbConnection.Open();

					MultipleDataSaver multipleDataSaver = new MultipleDataSaver();

					C.ColumnInfo.Delete(C.QS.ID, null, multipleDataSaver, false, true, user, dbConnection);

					// hf carries the flag set through ActivateDelete_Ctrl on first load; true runs
					// the saver ignoring errors and logs ErrorLog only when it isn't null, false
					// runs it strictly.
					if(Parser.ToBool(hf.Value))
					{
						multipleDataSaver.Execute_IgnoreErrors(dbConnection);

						if(multipleDataSaver.ErrorLog != null)
							C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + multipleDataSaver.ErrorLog);
					}
					else
					{
						try
						{
							// A strict failure is logged with the saver's ErrorLog and rethrown,
							// so the outer catch shows the message and the page stays open.
							multipleDataSaver.Execute(dbConnection);
						}
						catch(Exception exc)
						{
							C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + multipleDataSaver.ErrorLog);
							throw exc;
						}
					}

					// Besides the caches that Save clears, deletion also clears C.Assignments.
					C.ColumnInfo.ClearCache(true, dbConnection);
					C.Assignments.ClearCache(true, dbConnection);
					C.QueryBuilder.ClearCache(true, dbConnection);
					C.Script.ClearCache(true, dbConnection);

					dbConnection.Close();
					dbConnection.Dispose();

                    C.Client.RefreshOpener(Response, "main");
				}
				catch(Exception ex)
				{
					C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

			C.Client.Close(Response);
		}

		private void btIdentifier_Click(object sender, System.EventArgs e)
		{
			// Only corrects the identifier boxes against the system-control check box; nothing is
			// saved until Save or Convert runs.
			C.ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
		}
	}
}
