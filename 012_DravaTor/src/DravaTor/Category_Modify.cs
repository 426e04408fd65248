/*
 * Creates or edits a category chosen by QS.Category: zero sets up a new category under QS.App, and
 * any other value loads that category. On first load Page_Load fills the name, the application
 * pickers, the rights list and three mutually exclusive rights-propagation checkboxes, while
 * labels and validators are refilled on every request. btSave_Click saves the category with its
 * rights, moves its view pages when the application changed, optionally pushes rights to children,
 * clears caches and redirects the opener. btDelete_Click removes the category, clears caches and
 * refreshes the menu frames. Both need administrator rights outside demo mode and finish with
 * Client.Close.
 */
namespace DravaTor
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;
	using System.Data.SqlClient;
	using System.ComponentModel;
	using DravaTor.C;	
	using System.Data.OleDb;
	using DravaTor.Web;
	using DravaTor;
	
	/// <summary>
	/// View state is compressed on save and decompressed on load through DravaTor.Web.ViewState, so
	/// the two overrides must stay paired.
	/// </summary>
	public class Category_Modify : System.Web.UI.Page
	{
		// Form Web Controls
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.WebControls.DropDownList ddlAppGroup;
		protected System.Web.UI.WebControls.DropDownList ddlApp;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvApp;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblApp;
		protected System.Web.UI.WebControls.CheckBox chbRR;
		protected System.Web.UI.WebControls.CheckBox chbAR;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.CheckBox chbRR2;
		/// <summary>
		/// mlb lists groups and users, and its Selected list is the rights set that btSave_Click
		/// saves.
		/// </summary>
		protected MultiListBox mlb;

		// User
		private User user;

		// Load Page State From Persistence Medium
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// Load Page State
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		// Save Page State To Persistence Medium
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			// Save Page State
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		// Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Close
			if (!user.AdministratorRights) Client.Close(Response);

			// First Load
			if (!this.IsPostBack)
			{
				// Open Connection
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				// One connection serves all first-load reads and is closed at the end of this
				// block.
				conn.Open();

				// Text
				chbRR.Text = user.Dictionary[784];
				// Each checkbox's onclick clears the other two when it gets checked, so at most
				// one propagation mode is chosen; ticking chbAR, for example, unticks chbRR and
				// chbRR2.
				chbRR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbAR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				chbAR.Text = user.Dictionary[38];
				chbAR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				chbRR2.Text = user.Dictionary[1151];
				chbRR2.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbAR) + ".checked = false;";
				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// Form
				CategoryInfo c = new CategoryInfo(QS.Category, conn);
				// A nonzero ID means QS.Category matched an existing category; otherwise the form
				// is set up for a new one.
				if (c.ID != 0)
				{
					// Form 2
					lTitleText.Text = user.Dictionary[302];
					AppPicker.FillControl(true, ddlAppGroup, c.AppInfo.AppGroupInfo.ID, ddlApp, c.AppInfo.ID, lJavaScript, Table1, user, conn);
					tbName.Text = c.Name;
					// Delete is activated only for categories that are not system categories.
					if (!c.System) Client.ActivateDelete(btDelete, user.Dictionary[128], user);
				}
				else
				{
					// Form 3
					lTitleText.Text = user.Dictionary[620];
					// For a new category the application list holds only QS.App, which
					// btSave_Click then parses as the category's application.
					ddlApp.Items.Add(QS.App.ToString());
				}

				// JavaScript
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);
				Client.Images(sb, true, false, null, false, user);
				sb.Append(Client.Focus(tbName));
				sb.Append("function lo() { docready = true; ");
				sb.Append(Client.Resize(Table1, false));
				sb.Append(" }");
				Client.JavaScript2(sb);
				// Appended with += so text already placed in lJavaScript is kept.
				lJavaScript.Text += sb.ToString();

				// Rights
				DataTable dt = Rights.GroupsUsers(false, true, conn);
				mlb.SetAvailable(dt);
				mlb.AllowNonExistingItems = false;
				// A new category starts with its application's rights, and an existing one starts
				// with its own stored rights.
				mlb.Selected = (c.ID == 0) ? AppInfo.LoadRights(QS.App, conn) : CategoryInfo.LoadRights(c.ID, conn);
				// Propagation checkboxes are enabled only for an existing category, matching
				// OnInit hiding Table4 when QS.Category is zero.
				chbRR.Enabled = chbAR.Enabled = chbRR2.Enabled = (c.ID == 0) ? false : true;
				chbRR.Width = chbAR.Width = chbRR2.Width = Unit.Pixel(mlb.Width);
				dt.Dispose(); dt = null;

				// Close Connection
				conn.Close();
				conn.Dispose();
			}

			// HTML
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);
			// These labels and validator texts are set on every request, postbacks included.
			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], mlb);
			DravaTor.C.Controls.Fill(lblApp, user.Dictionary[1131], ddlApp);
			DravaTor.C.Controls.Fill(rfvApp, user.Dictionary[1131]);

			// Setup
			Validation.Setup(vs, user);
			DomLib.Setup(this.Page);
		}

		// Init
		protected override void OnInit(EventArgs e)
		{
			// Initialize
			InitializeComponent();

			// Base
			base.OnInit(e);

			// User
			user = DravaTor.C.User.Current;

			// Controls
			Table4.Visible = (QS.Category != 0);

			// Setup
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4 }, null);
		}

		//
		// Initialize Events
		//
		private void InitializeComponent()
		{
			// SaveClick
			this.btSave.Click += new System.EventHandler(this.btSave_Click);

			// DeleteClick
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);

			// LoadEvent
			this.Load += new System.EventHandler(this.Page_Load);
		}

		// btSave_Click
		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Validate
			if (!Validation.Validate(this.Page, vs, vsjs)) return;

			// Administrator Rights
			if (!user.AdministratorRights || Sys.Demo) Client.Close(Response);

			// Open Connections
			DbConnection conn1 = new DbConnection(Conn.ConnectionString);
			// conn1 carries the save command and the cache clears, while conn2 is passed to the
			// child-rights update and, with conn1, to the error handler.
			conn1.Open();
			DbConnection conn2 = new DbConnection(Conn.ConnectionString);
			conn2.Open();

			// Vars
			int f = QS.Category;
			CategoryInfo c = new CategoryInfo(f, conn1);
			// The old application is captured before c.App is overwritten, because the view-page
			// update below needs it.
			int oldApp = c.App;

			// Update
			c.App = Parser.ToInt32(ddlApp.SelectedValue);
			c.Name = tbName.Text;
			// When chbAR or chbRR2 is checked, Rights.Combine merges the category's stored rights
			// with the list selection, passed in the second slot for chbAR or the third for
			// chbRR2; otherwise, chbRR alone included, the selection replaces the rights outright.
			ArrayList app_rights = (chbAR.Checked || chbRR2.Checked) ? Rights.Combine(CategoryInfo.LoadRights(c.ID, conn1), chbAR.Checked ? mlb.Selected : null, chbRR2.Checked ? mlb.Selected : null) : mlb.Selected;

			// Save
			DbCommand cmd = new DbCommand(conn1);
			// Any failure in the save steps goes with both connections to cmd.ThrowException.
			try
			{
				// Save
				f = c.Save(app_rights, cmd);
				// Save returns the category ID into f, which is the new ID for a created category;
				// the steps inside run only when an existing category was edited.
				if (QS.Category != 0)
				{
					// Update AppID In ViewPages
					if (c.App != oldApp)
					{
						// View pages of this category still tied to the old application are moved
						// to the new one.
						cmd.CommandText = "UPDATE sviewpages SET app = " + c.App + " WHERE app = " + oldApp + " AND category = " + f;
						cmd.ExecuteNonQuery();
					}

					// Rights
					if (chbRR.Checked || chbAR.Checked || chbRR2.Checked)
					{
						// Update Rights Of Children 
						Rights.Save_Category_Children(f, app_rights, chbAR.Checked ? mlb.Selected : null, chbRR2.Checked ? mlb.Selected : null, cmd, conn2);

						// Verify Cache
						ViewPageInfo.ClearCache(true, conn1);
						// After child rights change, view page and field caches are cleared and
						// their rights rebuilt before the general clear below.
						ViewFieldInfo.ClearCache(true, conn1);
						new ViewPageInfo2().RebuildRights();
						new ViewFieldInfo2().RebuildRights();
					}
				}
				// These caches are cleared after every successful save, new or edited.
				CategoryInfo.ClearCache(true, conn1);
				ViewPageInfo.ClearCache(true, conn1);
				ViewFieldInfo.ClearCache(true, conn1);
			}
			catch (Exception ex)
			{
				// Throw
				cmd.ThrowException(ex, conn1, conn2);
			}
			cmd.Dispose();
			// The category is reloaded by f so the redirect can use the saved application and
			// group IDs, including those of a newly created category.
			c = new CategoryInfo(f, conn1);

			// Close
			Client.RedirectOpener(Response, (Sys.Navigator == Sys.NavigatorType.MakeUp) ? ("Apps.aspx?appgroup=" + c.AppInfo.AppGroupInfo.ID + "&app=" + c.AppInfo.ID + "&category=" + c.ID + "&type=viewpages") : ("App.aspx?app=" + c.AppInfo.ID + "&category=" + c.ID + "&type=viewpages"));
			conn1.Close();
			conn1.Dispose();
			conn2.Close();
			conn2.Dispose();
			Client.Close(Response);
		}

		// btDelete_Click
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			// Delete
			if (user.AdministratorRights && !Sys.Demo)
			{
				// Open Connection
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				// Vars
				CategoryInfo c = new CategoryInfo(QS.Category, conn);

				// Delete
				MultipleDataSaver saver = new MultipleDataSaver();
				// c is loaded before deletion, so its application info stays available for the
				// redirects; Delete is given the saver, and saver.Execute runs it on the same
				// connection.
				CategoryInfo.Delete(c.ID, false, saver, conn);
				saver.Execute(conn);

				// Reload Cache
				CategoryInfo.ClearCache(true, conn);
				ViewPageInfo.ClearCache(true, conn);
				ViewFieldInfo.ClearCache(true, conn);
				// Deletion also clears the QueryBuilder and Script caches, which saving does not.
				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();

				// Refresh Frames
				if (Sys.Navigator == Sys.NavigatorType.MakeUp)
				{
					// Left, Main
					Client.RedirectOpener(Response, "menu", "Apps.aspx?appgroup=" + c.AppInfo.AppGroupInfo.ID + "&app=" + c.AppInfo.ID + "&type=viewpages");
					// The MakeUp navigator refreshes both the menu and main frames; the other
					// navigator refreshes only the menu frame.
					Client.RedirectOpener(Response, "main", "Portlets.aspx?appgroup=" + c.AppInfo.AppGroupInfo.ID);
				}
				else
					Client.RedirectOpener(Response, "menu", "App.aspx?app=" + c.AppInfo.ID + "&type=viewpages");
			}

			// Close
			Client.Close(Response);
		}

	}
}
