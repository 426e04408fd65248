/*
 * Edits a rich-text view field in an administration popup. On first load it reads the field by the
 * query-string ID and fills the editor, the portlet check box, the rights list and the location
 * list. On every request it rebuilds the labels, the validation and the client script. The Save,
 * Go (type conversion) and Delete postbacks each open their own database connection, write their
 * changes, clear caches, refresh the opener's "main" frame and close the window. Save returns the
 * stored ID, which is newly assigned when the query-string ID is 0, and btGoType_Click passes that
 * ID on to the conversion. The user field is set in OnInit and read by every later handler.
 */
using System;
using System.Text;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ViewFields
{
	public class RichText_Control : System.Web.UI.Page
	{
        protected Label lblHeaderJavaScript;
        protected Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected RequiredFieldValidator rfvText;
        protected Literal lTitle;
        protected HtmlGenericControl lblRights;
        protected Label lblWait;
        protected Button btDelete;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected CheckBox chbPortlet;
        protected HtmlGenericControl lblOptions;
        protected Button btGoType;
        protected DropDownList ddlNewType;
        protected HtmlGenericControl lblNewType;
        protected Label lblMessage;
        protected Literal vsjs;
        protected ValidationSummary vs;
        protected Literal lJavaScript;
        protected HtmlTable Table1___;
        protected HtmlTable Table3___;
        protected HtmlTable Table4___;
        protected HtmlTable Table2___;
        protected MultiListBox Rights1;
        protected DropDownList ddlLocation;
        protected HtmlGenericControl lblLocation;
        protected RichTextBox rtb;

        /// <summary>
        /// Current user, set in OnInit before Load fires; it supplies the rights checks and the
        /// localized Dictionary strings used for every caption.
        /// </summary>
        private C.User user;

        /// <summary>
        /// View state is read through DravaTor.Web.ViewState.Decompress, so it must stay paired
        /// with the Compress call in the save override below.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return DravaTor.Web.ViewState.Decompress(Page);
        }

        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            DravaTor.Web.ViewState.Compress(Page, viewState);
        }

        private void Page_Load(object sender, System.EventArgs e)
		{
            // Sets the form table's visibility from the administrator flag and tests that same
            // value, so a non-administrator sees no form and skips all setup below, while the page
            // itself still renders.
            if (!(Table1___.Visible = user.AdministratorRights)) return;
			
			// Controls are filled from the database only on first load; on postback their values
			// come back through view state and form data, so the user's edits are not overwritten.
			if (!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
			
				chbPortlet.Text = user.Dictionary[696];
				
				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                // An ID of 0 loads an unsaved field, which leaves Delete inactive; system fields
                // also never get Delete activated here.
                C.ViewFields.RichText viewField = new C.ViewFields.RichText(C.QS.ID, conn);
                if (viewField.ID != 0 && !viewField.System)
					C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

                rtb.Value = viewField.Text;
                rtb.Width = 750;
                rtb.Height = 364;
                chbPortlet.Checked = viewField.Portlet;
                // A new field (ID 0) starts with the rights of the view page it is being added to
                // (QS.ViewPage), while an existing field shows its own stored rights.
                Rights1.Selected = viewField.ID == 0 ? C.ViewPageInfo.LoadRights(C.QS.ViewPage, conn) : viewField.Rights;

                C.ViewFieldInfo.FillRightsControl(Rights1, conn);
                C.ViewFieldInfo.FillAdministration(viewField.ID, ddlLocation, user, conn);
				// This second overload gets "RichText" as this page's type name, together with the
				// conversion label, the type list, the Go button and the wait label.
				C.ViewFieldInfo.FillAdministration(viewField.ID, viewField.System, "RichText", lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
				
				conn.Close();
				conn.Dispose();
			}
			
			lTitle.Text = C.ViewFields.Title.Html("RichText", user);
			C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			// The required-field check targets the TextBox inside the rich-text control by its
			// UniqueID; it is set on every request, postbacks included, so the validation in the
			// button handlers has a target.
			rfvText.ControlToValidate = rtb.TextBox.UniqueID;
			C.Controls.Fill(rfvText, user.Dictionary[971]);
			C.Controls.Fill(lblRights, user.Dictionary[807], null);
            C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

            C.Validation.Setup(vs, user);
			
			// The script is built in order between JavaScript1 and JavaScript2: editor focus,
			// image helpers, rich-text helpers, then a function lo() { docready = true; <resize of
			// Table1___> } made from three appends; the result is written to lJavaScript.
			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);
			s.Append(rtb.ClientFocus(true));
			C.Client.Images(s, true, false, null, false, user);
			C.Client.Images_RichTextBox(s);
			s.Append("function lo() { docready = true; ");
			s.Append(C.Client.Resize(Table1___, false));
			s.Append(" }");
			Client.JavaScript2(s);
			lJavaScript.Text = s.ToString();

            DomLib.Setup(Page);
		}
		
		protected override void OnInit(System.EventArgs e)
		{
			// Handlers, Page_Load included, are attached here during Init, ahead of the Load and
			// postback events they serve.
			InitializeComponent();
			base.OnInit(e);

            user = C.User.Current;

            // The fourth section is shown only when an existing field is being edited (QS.ID not
            // 0).
            Table4___.Visible = C.QS.ID != 0;
			// Captions and tables are matched by position: caption 385 pairs with the editor's
			// table, 711 with Table2___, 807 with Table3___ and 45 with Table4___, so the two
			// arrays must change together.
			C.HeaderTable.Init(Table1___, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[711], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { rtb.Table, Table2___, Table3___, Table4___ }, null);
		}

		private void InitializeComponent()
		{
			btSave.Click += new System.EventHandler(this.btSave_Click);
			btDelete.Click += new System.EventHandler(this.btDelete_Click);
			btGoType.Click += new System.EventHandler(this.btGoType_Click);
			Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Writes the form values to the field with the query-string ID and returns the saved ID;
		/// without administrator rights or in demo mode it writes nothing and returns the
		/// query-string ID unchanged.
		/// </summary>
		int Save()
		{
			int id = C.QS.ID;
            if (!user.AdministratorRights || C.Sys.Demo) return id;

            DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();

            C.ViewFields.RichText viewField = new C.ViewFields.RichText(id, conn);
            viewField.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
            viewField.Text = rtb.Value;

            viewField.Portlet = chbPortlet.Checked;
            // The previous rights are kept so that, after an existing field is saved, a change can
            // be detected by comparing Rights.Ids before and after.
            ArrayList rights = viewField.Rights;
            viewField.Rights = Rights1.Selected;

            DbCommand command = new DbCommand(conn);
            // The field is saved in a transaction, and the view-field cache is cleared only after
            // a successful commit; on failure the transaction is rolled back and the exception is
            // passed to command.ThrowException.
            command.Transaction = conn.BeginTransaction();
            try
            {
                id = viewField.Save(command);

                command.Transaction.Commit();
                C.ViewFieldInfo.ClearCache(true, conn);
            }
            catch (Exception ex)
            {
                command.Transaction.Rollback();
                command.ThrowException(ex, conn);
            }

            command.Dispose();

            // Runs after the commit on the still-open connection: a new field (QS.ID 0) is
            // registered with its newly returned ID, while an existing field whose rights Ids
            // differ has its rights rebuilt.
            if (C.QS.ID == 0) C.DragDrop.SaveNewViewField(id, user, conn);
            else if (C.Rights.Ids(rights) != C.Rights.Ids(viewField.Rights)) { C.ViewFieldInfo2 viewField2 = new DravaTor.C.ViewFieldInfo2(); viewField2.RebuildRights(); }

            conn.Close();
            conn.Dispose();

            return id;
		}

		private void btGoType_Click(object sender, System.EventArgs e)
		{
			// Invalid input returns early, leaving the popup open with the validation summary.
			if (!C.Validation.Validate(Page, vs, vsjs)) return;

            if (user.AdministratorRights && !C.Sys.Demo)
            {
                try
                {
                    // The item is saved first so that Convert works on the current values.
                    // Conversion uses the ID returned by Save, which is the new ID for an unsaved item.
                    int id = Save();
                    C.ViewFieldInfo.Convert(id, ddlNewType.SelectedValue);
                    C.Client.RefreshOpener(Response, "main");
                }
                catch (Exception ex)
                {
                    // On failure the message is shown in lblMessage and the window stays open
                    // instead of closing.
                    C.Client.Error(Page, ex.Message, lblMessage);
                    return;
                }
            }

            // Reached after a successful conversion, or when the user may not save; without rights
            // nothing is written and the opener is not refreshed.
            C.Client.Close(Response);
        }

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Invalid input keeps the popup open; otherwise the window closes whether or not
			// anything was saved.
			if (!C.Validation.Validate(Page, vs, vsjs)) return;

            if (user.AdministratorRights && !C.Sys.Demo)
            {
                Save();
                C.Client.RefreshOpener(Response, "main");
            }
			
			C.Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			// Deletion is queued in a MultipleDataSaver and written by Execute, and then the
			// view-field and script caches are both cleared before the opener is refreshed.
			if (user.AdministratorRights && !C.Sys.Demo)
			{
                DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
                conn.Open();
				MultipleDataSaver multipleDataSaver = new MultipleDataSaver();
				C.ViewFieldInfo.Delete(C.QS.ID, null, false, multipleDataSaver, conn);
                multipleDataSaver.Execute(conn);
                C.ViewFieldInfo.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);
				conn.Close();
                conn.Dispose();
				C.Client.RefreshOpener(Response, "main");
			}
			
			C.Client.Close(Response);
		}
	}
}
