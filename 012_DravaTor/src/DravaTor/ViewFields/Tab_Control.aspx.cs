/*
 * Edits a tab view field, which has a required text and a style chosen from two options, in an
 * administration popup. The first load reads the field by the query-string ID and fills the text
 * box, the style list, the rights and the location; every request then rebuilds the labels, the
 * validation and the client script. The Save, Go (type conversion) and Delete postbacks write
 * through their own connections, refresh the opener's "main" frame and close the window. Save
 * returns the stored ID and clears the view-field cache after the commit. The user field is set in
 * OnInit and read by every later handler.
 */
using System;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ViewFields
{
	public class Tab_Control : System.Web.UI.Page
	{
        protected HtmlTable Table1;
        protected Label lblHeaderJavaScript;
        protected Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected HtmlTable Table2;
        protected Literal lJavaScript;
        protected HtmlGenericControl lblText;
        protected Literal lTitle;
        protected HtmlTable Table3;
        protected HtmlGenericControl lblRights;
        protected Label lblWait;
        protected Button btDelete;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected HtmlGenericControl lblStyle;
        protected RadioButtonList rblStyle;
        protected TextBox tbText;
        protected RequiredFieldValidator rfvText;
        protected ValidationSummary vs;
        protected Literal vsjs;
        protected DropDownList ddlNewType;
        protected Button btGoType;
        protected Label lblMessage;
        protected HtmlTable Table4;
        protected HtmlGenericControl lblNewType;
        protected DropDownList ddlLocation;
        protected HtmlGenericControl lblLocation;
        protected MultiListBox Rights1;

        /// <summary>
        /// Current user, set in OnInit before Load fires; it supplies the rights checks and all
        /// Dictionary captions.
        /// </summary>
        private C.User user;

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
            if (!user.AdministratorRights) C.Client.Close(Response);
			
			// The database is read only on first load, so posted text, style and rights are not
			// replaced on postback.
			if (!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
			
				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                C.ViewFields.Tab viewField = new C.ViewFields.Tab(C.QS.ID, conn);
                // An ID of 0 means an unsaved field, which leaves Delete inactive; system fields
                // also never get Delete activated.
                if (viewField.ID != 0 && !viewField.System)
					C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);
					
				tbText.Text = viewField.Text;
                // Style item values are the strings "0" and "1", matching the integer Style that
                // Save parses back from SelectedValue; rbl_SelectValue then selects the item equal
                // to the stored Style.
                rblStyle.Items.Add(new ListItem(user.Dictionary[1085], 0.ToString()));
                rblStyle.Items.Add(new ListItem(user.Dictionary[1086], 1.ToString()));
				C.Controls.rbl_SelectValue(rblStyle, viewField.Style.ToString());
				// Client-side, choosing the first style clears a text that is exactly "/", and
				// choosing the second fills an empty text with "/"; for example, text "/" plus a
				// click on option 0 gives "", and an empty text plus a click on option 1 gives
				// "/", while any other text is left as typed.
				rblStyle.Attributes["onclick"] = "var i = rbl_SelectedIndex(this), tb = " + C.Client.ID(tbText) + "; if (i == 0 && tb.value == '/') tb.value = ''; else if (i == 1 && tb.value == '') tb.value = '/';";
				
                // A new field (ID 0) takes the rights of the target view page (QS.ViewPage); an
                // existing field shows its own rights.
                Rights1.Selected = viewField.ID == 0 ? C.ViewPageInfo.LoadRights(C.QS.ViewPage, conn) : viewField.Rights;

                C.ViewFieldInfo.FillRightsControl(Rights1, conn);
                C.ViewFieldInfo.FillAdministration(viewField.ID, ddlLocation, user, conn);
				// The conversion controls get "Tab" as this page's type name.
				C.ViewFieldInfo.FillAdministration(viewField.ID, viewField.System, "Tab", lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
				
				conn.Close();
				conn.Dispose();
			}
			
			lTitle.Text = C.ViewFields.Title.Html("Tab", user);
			// The text label gets the required-field mark from caption 971 and is tied to tbText;
			// rfvText uses the same caption for its message.
			C.Controls.Fill(lblText, C.Html.RequiredField(user.Dictionary[971]), tbText);
			C.Controls.Fill(rfvText, user.Dictionary[971]);
			C.Controls.Fill(lblStyle, user.Dictionary[1000], rblStyle);

            C.Validation.Setup(vs, user);

			// The script between JavaScript1 and JavaScript2 holds the image helpers, focus on
			// tbText, and an lo function that sets docready and resizes Table1.
			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);
			C.Client.Images(s, true, false, null, false, user);
			s.Append(Client.Focus(tbText));
			s.Append("function lo() { docready = true; ");
			s.Append(C.Client.Resize(Table1, false));
			s.Append(" }");
			Client.JavaScript2(s);
			lJavaScript.Text = s.ToString();

            DomLib.Setup(Page);
        }

        protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
            user = C.User.Current;

            Table4.Visible = C.QS.ID != 0;
            // Captions 385, 807 and 45 pair by position with Table2, Table3 and Table4, so both
            // arrays must change together.
            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4 }, null);
		}

		private void InitializeComponent()
		{
			btSave.Click += new System.EventHandler(this.btSave_Click);
			btDelete.Click += new System.EventHandler(this.btDelete_Click);
			btGoType.Click += new System.EventHandler(this.btGoType_Click);
			Load += new System.EventHandler(this.Page_Load);
		}

        /// <summary>
        /// Saves the location, text, style and rights to the field with the query-string ID and
        /// returns the stored ID; without administrator rights or in demo mode it writes nothing
        /// and returns the query-string ID.
        /// </summary>
        int Save()
		{
			int id = C.QS.ID;
            if (!user.AdministratorRights || C.Sys.Demo) return id;

            DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
            conn.Open();

            C.ViewFields.Tab viewField = new C.ViewFields.Tab(id, conn);
            viewField.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
            viewField.Text = tbText.Text;
            // The style arrives as "0" or "1" from the radio list and is stored as the matching
            // integer.
            viewField.Style = Parser.ToInt32(rblStyle.SelectedValue);
            viewField.Rights = Rights1.Selected;

            // The view-field cache is cleared only after a successful commit; on failure the
            // transaction is rolled back and the exception is passed to command.ThrowException.
            DbCommand command = new DbCommand(conn);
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
            // After the commit, a new field (QS.ID 0) is registered through DragDrop with its
            // returned ID.
            if (C.QS.ID == 0) C.DragDrop.SaveNewViewField(id, user, conn);

            conn.Close();
            conn.Dispose();

            return id;
		}

		private void btGoType_Click(object sender, System.EventArgs e)
		{
            if (user.AdministratorRights && !C.Sys.Demo)
            {
                // Save runs before the conversion; an exception from either step is shown in
                // lblMessage and the return keeps the window open.
                try
                {
                    Save();
                    C.ViewFieldInfo.Convert(C.QS.ID, ddlNewType.SelectedValue);
                    C.Client.RefreshOpener(Response, "main");
                }
                catch (Exception ex)
                {
                    C.Client.Error(Page, ex.Message, lblMessage);
                    return;
                }
            }

            C.Client.Close(Response);
        }

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Invalid input, such as an empty text, returns early with the validation summary and
			// the popup stays open.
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
            // Deletion is queued in a MultipleDataSaver and written by Execute; the view-field and
            // script caches are then cleared before the opener is refreshed.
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
