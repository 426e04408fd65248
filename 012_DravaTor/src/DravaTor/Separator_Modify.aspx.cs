/*
 * Lets an administrator edit, create or delete a separator entry kept as an AppInfo record,
 * covering its style, its height and its group and user rights list. On the first request
 * Page_Load fills the style list, height box and rights list from the AppInfo loaded by the App
 * query value. When that ID is 0, the rights come from the app group instead. Every request
 * rebuilds the labels and the startup script. btSave writes the values in one transaction, and
 * btDelete removes the entry and clears related caches; both redirect the opener and end in
 * Client.Close.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class Separator_Modify : Page
	{
		/// <summary>
		/// Uses the same compressed page-state pair as the upload page, so keep both overrides
		/// together.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		private DravaTor.C.User user;

		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblHeight;
		protected System.Web.UI.WebControls.TextBox tbHeight;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvHeight;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblStyle;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.RangeValidator rvHeight;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.WebControls.RadioButtonList rbl;
		protected MultiListBox mlb;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators reach Client.Close before any control is filled.
			if (!user.AdministratorRights) Client.Close(Response);
			if (!this.Page.IsPostBack)
			{
    			DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				btSave.Text = user.Dictionary[819];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
				// Item values are the Separator.Style enum values as integers, which btSave parses
				// back with Parser.ToInt32.
				rbl.Items.Add(new ListItem(user.Dictionary[286], ((int) Separator.Style.Normal).ToString()));
				rbl.Items.Add(new ListItem(user.Dictionary[533], ((int) Separator.Style.Bold).ToString()));
				rbl.Items.Add(new ListItem(user.Dictionary[534], ((int) Separator.Style.Small).ToString()));
				AppInfo appInfo = new AppInfo(DravaTor.C.QS.App, conn);
				// A nonzero ID means an existing entry, which gets title 586 and, unless the app
				// is a system one, a call to ActivateDelete. A zero ID gets title 633 and no
				// ActivateDelete call.
				if (appInfo.ID != 0)
				{
					lTitleText.Text = user.Dictionary[586];
					if (!appInfo.System) DravaTor.C.Client.ActivateDelete(btDelete, user.Dictionary[868], user);
				}
				else
				{
					lTitleText.Text = user.Dictionary[633];
				}
				// Style and height are taken from appInfo even when its ID is 0, so the form shows
				// whatever AppInfo holds for that case.
				DravaTor.C.Controls.rbl_SelectValue(rbl, appInfo.Style.ToString());
				tbHeight.Text = appInfo.Height.ToString();
				System.Data.DataTable t = Rights.GroupsUsers(false, true, conn);
				mlb.SetAvailable(t);
				mlb.AllowNonExistingItems = false;
				// A new entry starts with its app group's rights, and an existing one loads its
				// own.
				mlb.Selected = appInfo.ID == 0 ? DravaTor.C.AppGroupInfo.LoadRights(DravaTor.C.QS.AppGroup, conn) : AppInfo.LoadRights(appInfo.ID, conn);
				t.Dispose(); t = null;
				conn.Close();
				conn.Dispose();
			}
			// Runs on every request, postbacks included, and the title follows lTitleText, which
			// keeps its first-request text through view state.
			lTitle.Text = DravaTor.C.ViewFields.Title.Html(lTitleText.Text, user);
			DravaTor.C.Controls.Fill(lblStyle, user.Dictionary[935], rbl);
			DravaTor.C.Controls.Fill(lblHeight, DravaTor.C.Html.RequiredField(user.Dictionary[408]), tbHeight);
			DravaTor.C.Controls.Fill(rfvHeight, user.Dictionary[408]);
			DravaTor.C.Controls.Fill(rvHeight, user.Dictionary[408]);
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], mlb);
			Validation.Setup(vs, user);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			Client.JavaScript1(sb);
			DravaTor.C.Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbHeight));
			sb.Append("function lo() { docready = true; ");
			sb.Append(DravaTor.C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();
			DomLib.Setup(this.Page);
		}
	
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
			// Header tab captions 385 and 807 map in order to Table2 and Table3.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {user.Dictionary[385], user.Dictionary[807]}, new System.Web.UI.HtmlControls.HtmlTable[] {Table2, Table3}, null);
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
		#endregion

		private void btSave_Click(object sender, System.EventArgs e) // SAVE
		{
			// If server-side validation fails, the handler returns here before any check or write.
			if (!Validation.Validate(this.Page, vs, vsjs)) return;
			if (!user.AdministratorRights || Sys.Demo) Client.Close(Response);
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			int app = DravaTor.C.QS.App;
			AppInfo appInfo = new AppInfo(app, conn);
			appInfo.Style = Parser.ToInt32(rbl.SelectedValue);
			appInfo.Height = Parser.ToInt32(tbHeight.Text);
			DbCommand cmd = new DbCommand(conn);
			// Save, given the selected rights, runs in one transaction, and its return value
			// replaces app. After commit the AppInfo cache is cleared, and any exception rolls
			// back and goes to cmd.ThrowException.
			cmd.Transaction = conn.BeginTransaction();
			try
			{
				app = appInfo.Save(mlb.Selected, cmd);
				cmd.Transaction.Commit();
				AppInfo.ClearCache(true, conn);
			}
			catch(Exception ex) {cmd.Transaction.Rollback(); cmd.ThrowException(ex, conn);}
			cmd.Dispose();
			conn.Close();
			conn.Dispose();
			// The opener goes to App.aspx in the Grid navigator, otherwise to Apps.aspx with the
			// app group, and both URLs carry the entry's ID and type=app.
			Client.RedirectOpener(Response, DravaTor.C.Sys.Navigator == Sys.NavigatorType.Grid ? "App.aspx?app=" + appInfo.ID + "&type=app" : "Apps.aspx?appgroup=" + appInfo.AppGroupInfo.ID + "&app=" + appInfo.ID + "&type=app");
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e) // DELETE
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				AppInfo appInfo = new AppInfo(DravaTor.C.QS.App, conn);
				// AppInfo.Delete is handed multi, and multi.Execute then runs on the open
				// connection.
				MultipleDataSaver multi = new MultipleDataSaver();
				AppInfo.Delete(appInfo.ID, true, multi, user, conn);
				multi.Execute(conn);
				// After the delete, ten caches are cleared, from AppInfo through Script.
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
				// The menu target is sent to Apps.aspx for the deleted entry's app group. appInfo
				// still holds that group because it was loaded before the delete.
				Client.RedirectOpener(Response, "menu", "Apps.aspx?appgroup=" + appInfo.AppGroupInfo.ID);
			}
			// Client.Close also runs when the administrator or demo check fails, so those clicks
			// delete nothing.
			Client.Close(Response);
		}
	}
}
