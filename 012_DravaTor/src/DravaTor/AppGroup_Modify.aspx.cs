/*
 * An ASP.NET page for creating or editing one application group: its name, its image and the
 * groups and users that have rights to it. On the first load it reads the group selected by
 * QS.AppGroup and fills the controls; an ID of 0 means a new record. Every request, postbacks
 * included, rebuilds the labels, the validation setup and the client script. Saving writes the
 * name, image and selected rights in one transaction, then redirects the opener and closes the
 * window. Deleting queues the work in a MultipleDataSaver, runs it and clears many caches before
 * closing. The user field is set in OnInit, so it is ready before Page_Load and the click handlers
 * run.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Text;
using DravaTor;
using DravaTor.C;
using DravaTor.Web;
using Page = System.Web.UI.Page;


namespace DravaTor
{
	public class AppGroup_Modify : Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.HyperLink hlSummary;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblImage;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected MultiListBox mlb;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected File_Control file;

		/// <summary>
		/// Set from User.Current in OnInit. Page_Load and both click handlers read the rights check
		/// and all Dictionary captions from it.
		/// </summary>
		DravaTor.C.User user;
		//---------------------------------------------------------
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// Reads back what SavePageStateToPersistenceMedium wrote through
			// Web.ViewState.Compress, so the two overrides must stay in step.
			return Web.ViewState.Decompress(this.Page);
		}
		//---------------------------------------------------------
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Web.ViewState.Compress(this.Page, viewState);
		}
		//---------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators reach C.Client.Close before any data is loaded.
			if (!user.AdministratorRights) C.Client.Close(Response);

			if (!this.Page.IsPostBack)
			{
				// A connection is only opened on the first load. On postbacks the control values
				// come back from view state.
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				//---------
				btSave.Text = user.Dictionary[819]; // Save
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				btDelete.Text = user.Dictionary[250]; // Delete
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// ID 0 here selects the new-record branch: the title says New AppGroup and the
				// delete button is never activated.
				AppGroupInfo appGroup = new AppGroupInfo(QS.AppGroup, null);
				if (appGroup.ID != 0)
				{
					// Existing record
					lTitleText.Text = user.Dictionary[300]; // Modify AppGroup
					tbName.Text = appGroup.Name;
					file.SetValue(appGroup.Image);

					// Delete is activated only for non-system groups. hf is passed in here, and
					// btDelete_Click later parses it as a bool to choose how the queued deletes
					// run.
					if (!appGroup.System)
                        C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[67], hf, user);
				}
				else // new record
					lTitleText.Text = user.Dictionary[619]; // New AppGroup

				//----------
				DataTable groupsUsers = Rights.GroupsUsers(false, true, conn);
				mlb.SetAvailable(groupsUsers);
				mlb.AllowNonExistingItems = false;
				// For a new group this loads rights for ID 0.
				mlb.Selected = AppGroupInfo.LoadRights(appGroup.ID, conn);

				//----------
                hlSummary.Text = user.Dictionary[899];
                // The assignment both sets Enabled and tests it. A new group gets a disabled link
                // with class l2 and no URL.
                if (hlSummary.Enabled = (appGroup.ID != 0))
				{
					// Existing record
					hlSummary.NavigateUrl = "AccessRights_Summary.aspx?appgroup=" + appGroup.ID;
				}
				else // new record
					hlSummary.CssClass = "l2";

				groupsUsers.Dispose();
				conn.Close();
				conn.Dispose();
			}

			// Always stuff
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);

			// Caption 602 is used for both the required-field label and the validator message.
			C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
            C.Controls.Fill(rfvName, user.Dictionary[602]);
			C.Controls.Fill(lblImage, user.Dictionary[94], file);
            C.Controls.Fill(lblRights, user.Dictionary[807], mlb);

			//You must use this function on each page to set the form validation
			Validation.Setup(vs, user);

			// The script is built in this order: the JavaScript1 prelude, image script, focus on
			// tbName, then a function lo that sets docready and resizes Table1, then JavaScript2.
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			C.Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));

			sb.Append("function lo() { docready = true; ");
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" }");

			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			DomLib.Setup(Page);
		}
		//---------------------------------------------------------
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The base initialisation runs first, and only then is the user fetched for the header
			// captions.
			base.OnInit(e);

			user = DravaTor.C.User.Current;

			// The three captions pair with Table2, Table3 and Table4 in order. Captions 94 and 807
			// are the same ones used for the image and rights labels.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[94], user.Dictionary[807] }, new HtmlTable[] { Table2, Table3, Table4 }, (HtmlTable)null);
		}
			
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		//---------------------------------------------------------
		private void btSave_Click(object sender, System.EventArgs e)
		{
			//Check if all inputs are valid
			if (!Validation.Validate(Page, vs, vsjs))
				return;

			// This check runs only after validation passes. Demo mode also blocks saving.
			if (!user.AdministratorRights || Sys.Demo) C.Client.Close(Response);

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			AppGroupInfo appGroup = new AppGroupInfo(QS.AppGroup, conn);

			appGroup.Name = tbName.Text;
			appGroup.Image = file.GetValue();

			//-------------- Transaction ----------------------
			DbCommand dbCmd = new DbCommand(conn);
			// The name, image and rights are written through one transaction, so a failure rolls
			// all of them back together.
			dbCmd.Transaction = conn.BeginTransaction();
			try
			{
				appGroup.Save(mlb.Selected, dbCmd);
				dbCmd.Transaction.Commit();

                // The cache is cleared only after the commit succeeds.
                AppGroupInfo.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				dbCmd.Transaction.Rollback();
				// Rolls back first, then hands the exception and connection to ThrowException.
				dbCmd.ThrowException(ex, conn);
			}
			//-------------------------------------------------

			dbCmd.Dispose();
			conn.Close();
			conn.Dispose();

			//---------
			//Go back to the caller
			C.Client.RedirectOpener(Response, "header", "Header.aspx?appgroup=" + appGroup.ID);
			// The opener is redirected with the saved group's ID before this window is closed.
			C.Client.Close(Response);
		}
		//---------------------------------------------------------
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			// Without administrator rights, or in demo mode, nothing is deleted and the method
			// skips straight to closing the window.
			if (user.AdministratorRights && !Sys.Demo)
			{
				try
				{
					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();

					MultipleDataSaver mds = new MultipleDataSaver();
                    AppGroupInfo.Delete(QS.AppGroup, true, mds, user, conn);

                    // If hf parses as true, queued errors are collected and logged rather than
                    // thrown. Otherwise a failure is logged and rethrown to the outer catch.
                    if (Parser.ToBool(hf.Value))
                    {
                        mds.Execute_IgnoreErrors(conn);

                        if (mds.ErrorLog != null)
                        {
                            Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog);
                        }
                    }
                    else
                    {
                        try
                        {
                            mds.Execute(conn);
                        }
                        catch (Exception)
                        {
                            Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + mds.ErrorLog);
                            throw;
                        }
                    }


					//-----------
					AppGroupInfo.ClearCache(true, conn);
					// All of these caches are cleared with the same arguments once the queued
					// deletes have run.
					AppInfo.ClearCache(true, conn);
					CategoryInfo.ClearCache(true, conn);
					ViewPageInfo.ClearCache(true, conn);
					ViewFieldInfo.ClearCache(true, conn);
					FormInfo.ClearCache(true, conn);
					Export.ClearCache(true, conn);
					ColumnInfo.ClearCache(true, conn);
					Assignments.ClearCache(true, conn);
					C.QueryBuilder.ClearCache(true, conn);
					C.Script.ClearCache(true, conn);


					conn.Close();
					conn.Dispose();

					C.Client.RedirectOpener(Response, "header", "Header.aspx");
				}
				catch (Exception ex)
				{
					// On any failure the message is shown in lblMessage and the window stays open,
					// because the return skips the Close below.
					DravaTor.C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

			// Reached after a successful delete, or directly when the rights or demo check fails.
			C.Client.Close(Response);
		}
	}
}
