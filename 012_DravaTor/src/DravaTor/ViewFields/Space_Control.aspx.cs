/*
 * Edits a space view field in an administration popup; its settings are the line check box, the
 * rights and the location. Page_Load sends non-administrators a close response. For
 * administrators, the first load reads the field by the query-string ID and fills the controls,
 * and every request rebuilds the labels and the client script. The Save and Delete postbacks each
 * open their own connection, write their changes, clear caches, refresh the opener's "main" frame
 * and close the window. The user field is set in OnInit and read by every later handler.
 */
using System;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ViewFields
{
	public class Space_Control : System.Web.UI.Page
	{
        protected HtmlTable Table1;
        protected CheckBox chbLine;
        protected Label lblHeaderJavaScript;
        protected HtmlInputHidden hfHeader;
        protected Table HeaderTable;
        protected HtmlTable Table2;
        protected Literal lTitle;
        protected HtmlTable Table3;
        protected HtmlGenericControl lblRights;
        protected Label lblWait;
        protected Button btDelete;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected HtmlGenericControl lblOptions;
        protected DropDownList ddlLocation;
        protected HtmlTable Table4;
        protected HtmlGenericControl lblLocation;
        protected Literal lJavaScript;
        protected MultiListBox Rights1;

        /// <summary>
        /// Current user, set in OnInit before Load fires; it supplies the rights checks and the
        /// localized Dictionary captions.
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
            // Non-administrators get a close response, and the rest of Page_Load is skipped.
            if (!user.AdministratorRights)
            {
                C.Client.Close(Response);
                return;
            }
			
			// The database is read only on first load; on postback the check box, rights and
			// location keep the user's posted values.
			if (!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
			
				chbLine.Text = user.Dictionary[888];
				
				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
				
				// An ID of 0 loads an unsaved field, which leaves Delete inactive; system fields
				// also never get Delete activated.
				C.ViewFields.Space viewField = new C.ViewFields.Space(C.QS.ID, conn);
                if (viewField.ID != 0 && !viewField.System)
					C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

                chbLine.Checked = viewField.Line;
                // A new field (ID 0) takes the rights of the target view page (QS.ViewPage), while
                // an existing field shows its stored rights.
                Rights1.Selected = viewField.ID == 0 ? C.ViewPageInfo.LoadRights(C.QS.ViewPage, conn) : viewField.Rights;

                C.ViewFieldInfo.FillRightsControl(Rights1, conn);
                C.ViewFieldInfo.FillAdministration(viewField.ID, ddlLocation, user, conn);
				
				conn.Close();
				conn.Dispose();
			}
			
			lTitle.Text = DravaTor.C.ViewFields.Title.Html("Space", user);
			C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			C.Controls.Fill(lblRights, user.Dictionary[807], null);
            C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

			// The script between JavaScript1 and JavaScript2 holds the image helpers and an lo
			// function that sets docready and resizes Table1.
			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);
			C.Client.Images(s, true, false, null, false, user);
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

            // Table4 is shown only when an existing field is being edited (QS.ID not 0).
            Table4.Visible = C.QS.ID != 0;
            // Captions 385, 807 and 45 pair by position with Table2, Table3 and Table4, so both
            // arrays must change together.
            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4 }, null);
		}

		private void InitializeComponent()
		{
			btSave.Click += new System.EventHandler(this.btSave_Click);
			btDelete.Click += new System.EventHandler(this.btDelete_Click);
			Load += new System.EventHandler(this.Page_Load);
		}
		
        /// <summary>
        /// Saves the line flag, location and rights to the field with the query-string ID and
        /// returns the stored ID; without administrator rights or in demo mode it writes nothing
        /// and returns the query-string ID.
        /// </summary>
        int Save()
		{
			int id = C.QS.ID;
            if (!user.AdministratorRights || C.Sys.Demo) return id;
			
			DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			conn.Open();
			
			C.ViewFields.Space viewField = new C.ViewFields.Space(id, conn);
            viewField.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
			viewField.Line = chbLine.Checked;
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
            // After the commit, a new field (QS.ID 0) is registered through DragDrop with the ID
            // that Save returned.
            if (C.QS.ID == 0) C.DragDrop.SaveNewViewField(id, user, conn);
			
			conn.Close();
			conn.Dispose();
			
			return id;
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
            // Without administrator rights or in demo mode nothing is saved and the opener is not
            // refreshed, but the popup still closes.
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
