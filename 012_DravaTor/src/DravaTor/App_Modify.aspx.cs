/*
 * Creates or edits an application: its app group, its name and the users and groups with access,
 * and can also delete it. A QS.App of 0 means a new app. On the first request, Page_Load opens one
 * connection to load AppInfo, the group list and the rights list, then closes it. btSave_Click
 * builds a rights list, saves the app and may push the rights down to the app's children, then
 * clears caches and rebuilds rights. Afterwards it redirects the opener's frames and closes the
 * window. btDelete_Click queues the deletion in a MultipleDataSaver, runs it, clears a wide set of
 * caches and redirects the opener. Page state is loaded and saved through Web.ViewState.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	public class App_Modify : System.Web.UI.Page
	{
		protected TextBox tbName;
		protected ValidationSummary vs;
		protected HtmlGenericControl lblName;
		protected HtmlTable Table1;
		protected Literal lJavaScript;
		protected HtmlGenericControl lblAppGroup;
		protected DropDownList ddlAppGroup;
		protected HtmlTable Table2;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected Literal lTitleText;
		protected HtmlGenericControl lblOptions;
		protected HtmlGenericControl lblRights;
		protected HtmlTable Table3;
		protected RequiredFieldValidator rfvName;
		protected HyperLink hlSummary;
		protected CheckBox chbAR;
		protected Button btDelete;
		protected HtmlInputHidden hf;
		protected Literal vsjs;
		protected HtmlTable Table4;
		protected CheckBox chbRR2;
		protected CheckBox chbRR;
		protected Label lblMessage;
		protected MultiListBox mlb;

		User user;

		/// <summary>
		/// The load and save overrides are a pair: state written by Compress must be read back by
		/// Decompress.
		/// </summary>
		override protected Object LoadPageStateFromPersistenceMedium() { return Web.ViewState.Decompress(Page); }
		override protected void SavePageStateToPersistenceMedium(Object viewState) { Web.ViewState.Compress(Page, viewState); }

		private void Page_Load(Object sender, EventArgs e)
		{
			if (!user.AdministratorRights) Client.Close(Response);

			if (!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				//---
				chbRR.Text = user.Dictionary[784];
				// The three propagation boxes act as mutually exclusive on the client. For
				// example, checking chbRR clears chbAR and chbRR2.
				chbRR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbAR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				chbAR.Text = user.Dictionary[38];
				chbAR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				chbRR2.Text = user.Dictionary[1151];
				chbRR2.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbAR) + ".checked = false;";
				//--
				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				//--
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
				//--
				AppInfo info = new AppInfo(QS.App, conn);
				// An ID of 0 takes the new-app branch. There, title 618 is shown and the drop-down
				// holds only QS.AppGroup as its single item.
				if (info.ID != 0)
				{
					DataTable dt = AppGroupInfo.Get(user, conn);
					lTitleText.Text = user.Dictionary[299];
					C.Controls.ddl_Fill(ddlAppGroup, info.AppGroupInfo.ID.ToString(), dt);
					tbName.Text = info.Name;
					// Delete is enabled only for non-system apps. hf is handed over here, and
					// btDelete_Click later reads it with Parser.ToBool.
					if (!info.System) Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[64], hf, user);
					dt.Dispose();
				}
				else { lTitleText.Text = user.Dictionary[618]; ddlAppGroup.Items.Add(QS.AppGroup.ToString()); }
				//--
				ddlAppGroup.Enabled = !info.System;
				//---
				DataTable dtgu = Rights.GroupsUsers(false, true, conn);
				mlb.SetAvailable(dtgu);
				mlb.AllowNonExistingItems = false;
				// A new app starts with its app group's rights, while an existing app loads its
				// own.
				mlb.Selected = info.ID == 0 ? AppGroupInfo.LoadRights(QS.AppGroup, conn) : AppInfo.LoadRights(info.ID, conn);
				//---
				hlSummary.Text = user.Dictionary[899];
				// The assignment sets Enabled to whether the app exists. Only an existing app gets
				// the summary link, and otherwise the link gets the "l2" class.
				if (hlSummary.Enabled = info.ID != 0) hlSummary.NavigateUrl = "AccessRights_Summary.aspx?app=" + info.ID;
				else hlSummary.CssClass = "l2";
				//---
				chbRR.Enabled = chbAR.Enabled = chbRR2.Enabled = info.ID != 0;
				chbRR.Width = chbAR.Width = chbRR2.Width = Unit.Pixel(mlb.Width);
				dtgu.Dispose();
				//---
				conn.Close();
				conn.Dispose();
			}
			//---
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);
			C.Controls.Fill(lblAppGroup, user.Dictionary[1131], ddlAppGroup);
			C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			C.Controls.Fill(rfvName, user.Dictionary[602]);
			C.Controls.Fill(lblRights, user.Dictionary[807], mlb);
			C.Controls.Fill(lblOptions, user.Dictionary[705]);
			//---
			Validation.Setup(vs, user);
			//==
			StringBuilder jsb = new StringBuilder();
			Client.JavaScript1(jsb);
			Client.Images(jsb, true, false, null, false, user);
			jsb.Append(Client.Focus(tbName));
			jsb.Append("function lo() { docready = true; ");
			jsb.Append(Client.Resize(Table1));
			jsb.Append(" }");
			Client.JavaScript2(jsb);
			lJavaScript.Text = jsb.ToString();
			DomLib.Setup(Page);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = C.User.Current;
			//--
			Table4.Visible = QS.App != 0; //not applicable for new app
			//---
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4 });
		}

		private void InitializeComponent()
		{
			btSave.Click += new System.EventHandler(btSave_Click);
			btDelete.Click += new System.EventHandler(btDelete_Click);
			Load += new System.EventHandler(Page_Load);
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			// If validation fails, the handler returns and the page stays open to show the
			// summary.
			if (!Validation.Validate(Page, vs, vsjs))
				return;
			if (!user.AdministratorRights || Sys.Demo) Client.Close(Response);

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			int app = QS.App;
			AppInfo info = new AppInfo(app, conn);
			// The group before the change is kept so that a move can be detected after the save.
			int ogAppGroup = info.AppGroupInfo.ID;
			info.AppGroup = Parser.ToInt32(ddlAppGroup.SelectedValue);
			info.Type = 0;
			info.Name = tbName.Text;
			// If chbAR or chbRR2 is checked, the stored rights are combined with the selection.
			// The selection goes in the second argument for chbAR and the third for chbRR2, so
			// chbAR alone gives Combine(stored, selected, null). Otherwise the selection is used
			// as it stands.
			ArrayList alRights = chbAR.Checked || chbRR2.Checked ? Rights.Combine(AppInfo.LoadRights(info.ID, conn), chbAR.Checked ? mlb.Selected : null, chbRR2.Checked ? mlb.Selected : null) : mlb.Selected;
			DbCommand cmd = new DbCommand(conn);
			try
			{
				// Save returns the app's id, which is the newly assigned id when the app is
				// created.
				app = info.Save(alRights, cmd);
				//---
				if (QS.App != 0)
				{	
					// Children are updated only for an existing app, and only when one of the
					// three boxes is checked.
					if (chbRR.Checked || chbAR.Checked || chbRR2.Checked) //apply rights to other parts of system
					{
						Rights.Save_App_Children(app, alRights, chbAR.Checked ? mlb.Selected : null, chbRR2.Checked ? mlb.Selected : null, cmd, conn);

						//---clear all caches and rebuild rights
						CategoryInfo.ClearCache(true, conn);
						ViewPageInfo.ClearCache(true, conn);
						ViewFieldInfo.ClearCache(true, conn);
						FormInfo.ClearCache(true, conn);
						ColumnInfo.ClearCache(true, conn);

						new ColumnInfo2().RebuildRights();
						new ViewPageInfo2().RebuildRights();
						new ViewFieldInfo2().RebuildRights();
					}
				}

				// The AppInfo cache is cleared on every successful save, new apps included.
				AppInfo.ClearCache(true, conn);
			}
			catch (Exception ex) { cmd.ThrowException(ex, conn); }
			cmd.Dispose();

			//--refresh tree if appgroup changed
			info = new AppInfo(app, conn);
			// The header frame is redirected only when an existing app changed group.
			if (QS.App != 0 && ogAppGroup != info.AppGroupInfo.ID)
				Client.RedirectOpener(Response, "header", "Header.aspx?appgroup=" + info.AppGroupInfo.ID + "&refresh=");

			//--select app
			Client.RedirectOpener(Response, "menu", Sys.Navigator == 0 ? "Apps.aspx?appgroup=" + info.AppGroupInfo.ID + "&app=" + info.ID + "&type=app" : "App.aspx?app=" + info.ID);
			// A new app also loads its portlets into the main frame.
			if (QS.App == 0) Client.RedirectOpener(Response, "main", "Portlets.aspx?appgroup=" + info.AppGroupInfo.ID + "&app=" + info.ID);

			//---
			conn.Close();
			conn.Dispose();
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			// A non-administrator, or demo mode, skips the deletion and goes straight to
			// Client.Close.
			if (user.AdministratorRights && !Sys.Demo)
			{
				try
				{
					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					AppInfo info = new AppInfo(QS.App, conn);
					MultipleDataSaver ds = new MultipleDataSaver();

					// The deletion is collected in ds, and the ds.Execute calls below apply it.
					AppInfo.Delete(info.ID, true, ds, user, conn);

					// The hf flag picks the mode. When true, errors are ignored and ErrorLog is
					// written only if it is set. When false, a failure is logged and rethrown to
					// the outer catch.
					if (Parser.ToBool(hf.Value))
					{
						ds.Execute_IgnoreErrors(conn);
						if (ds.ErrorLog != null) Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + ds.ErrorLog);
					}
					else
					{
						try { ds.Execute(conn); }
						catch (Exception ex) { Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR\r\n" + ds.ErrorLog); throw ex; }
					}

					//---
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

					//---
					conn.Close();
					conn.Dispose();
					// These redirects use the group read from info before the deletion.
					Client.RedirectOpener(Response, "menu", "Apps.aspx?appgroup=" + info.AppGroupInfo.ID);
					Client.RedirectOpener(Response, "main", "Portlets.aspx?appgroup=" + info.AppGroupInfo.ID);
				}
				catch (Exception ex) { Client.Error(Page, ex.Message, lblMessage); return; }
			}

			//---
			Client.Close(Response);
		}
	}
}
