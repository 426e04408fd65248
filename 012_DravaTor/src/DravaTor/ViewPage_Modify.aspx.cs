/*
 * Runs an administrator page that creates or edits a view page record and its access rights. On
 * the first request Page_Load fills the controls from the query-string view page id, or sets up a
 * blank record for the query-string app when that id resolves to 0. On every request it sets the
 * labels and emits client script that shows or hides table rows for the selected type, and it
 * applies the same rules on the server. btSave_Click writes the fields and rights in one
 * transaction, then clears caches and refreshes the opener frames. btDelete_Click removes the
 * record and redirects the opener. OnInit loads the current user before Load, so every handler can
 * rely on it.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DravaTor.C;
using Moduls = DravaTor.C.Moduls;

namespace DravaTor {
	public class ViewPage_Modify : Page {
		protected TextBox tbName;
		protected HtmlGenericControl lblName;
		protected HtmlTable Table1;
		protected TextBox tbUrl;
		protected Literal lJavaScript;
		protected DropDownList ddlApp;
		protected HtmlTable Table2;
		protected RadioButtonList rbl;
		protected DropDownList ddlForm;
		protected HtmlGenericControl lblForm;
		protected HtmlGenericControl lblBackViewPage;
		protected DropDownList ddlBackViewPage;
		protected DropDownList ddlCategory;
		protected CheckBox chbOpenFirstRecord;
		protected HtmlGenericControl lblInterval;
		protected DropDownList ddlInterval;
		protected DropDownList ddlAppGroup;
		protected RequiredFieldValidator rfvApp;
		protected HtmlGenericControl lblApp;
		protected CheckBox chbOnlyForPortlet;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected Literal lTitleText;
		protected HtmlGenericControl lblRights;
		protected HtmlTable Table3;
		protected HtmlTable Table4;
		protected RequiredFieldValidator rfvName;
		protected CheckBox chbRR;
		protected CheckBox chbAR;
		protected HtmlGenericControl lblType;
		protected HtmlGenericControl lblOptions1;
		protected HtmlGenericControl lblOptions3;
		protected HtmlGenericControl lblOptions2;
		protected Literal l;
		protected Button btDelete;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected HtmlGenericControl lblUrl;
		protected Label lblInfo;
		protected HtmlTable Table5;
		protected CheckBox chbRR2;
		protected CheckBox chbHidePortletIfEmpty;
		/// <summary>
		/// Holds the available groups and users from Rights.GroupsUsers, and the rights currently
		/// selected for the record.
		/// </summary>
		protected MultiListBox mlb;

		/// <summary>
		/// State is read back through Web.ViewState.Decompress, so it must stay paired with the
		/// Compress call used on save.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() {
			return Web.ViewState.Decompress(Page);
		}
		protected override void SavePageStateToPersistenceMedium(object viewState) {
			Web.ViewState.Compress(Page, viewState);
		}
		/// <summary>
		/// Assigned in OnInit, which runs before Page_Load and the click handlers that read it.
		/// </summary>
		private DravaTor.C.User user;
		private void Page_Load(object sender, EventArgs e) {
			// Checked on postbacks as well, so a non-administrator is sent Client.Close on every
			// request.
			if (!user.AdministratorRights) Client.Close(Response);

			if (!Page.IsPostBack) {
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				// Each item's value is the integer ViewPageTypes value. The item order matters
				// because the script and SetDisplay below refer to items by index: 0 list, 1
				// detail, 2 view, 3 mail. Index 3 exists only with a mail licence.
				rbl.Items.Add(new ListItem(user.Dictionary[161], ((int)ViewPageTypes.ListView).ToString()));
				rbl.Items.Add(new ListItem(user.Dictionary[908], ((int)ViewPageTypes.DetailView).ToString()));
				rbl.Items.Add(new ListItem(user.Dictionary[699], ((int)ViewPageTypes.View).ToString()));
				if (Moduls.Mail.Licence) rbl.Items.Add(new ListItem(user.Dictionary[622], ((int)ViewPageTypes.Mail).ToString()));
				// Preselects the first type so a new record starts as a list view; an existing
				// record overrides this below.
				rbl.Items[0].Selected = true;

				chbOpenFirstRecord.Text = user.Dictionary[701];
				chbOnlyForPortlet.Text = user.Dictionary[696];
				chbHidePortletIfEmpty.Text = user.Dictionary[1170];

				ViewPageInfo.ddl_FillInterval(ddlInterval, user);

				chbRR.Text = user.Dictionary[784];
				// Together with the next two handlers, this makes the three propagation checkboxes
				// mutually exclusive in the browser: checking one clears the other two.
				chbRR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbAR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				chbAR.Text = user.Dictionary[38];
				chbAR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				chbRR2.Text = user.Dictionary[1151];
				chbRR2.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbAR) + ".checked = false;";

				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// An ID of 0 after loading means no stored record matched, and the page works in
				// create mode.
				ViewPageInfo viewPageInfo = new ViewPageInfo(QS.ViewPage, conn);
				if (viewPageInfo.ID != 0) {
					lTitleText.Text = user.Dictionary[588];

					DataTable formDt = FormInfo.Get(viewPageInfo.AppInfo.ID, user.Language, conn);
					DataTable viewPagesDt = ViewPageInfo.Get(viewPageInfo.AppInfo.ID, user, conn);

					CategoryPicker.FillControl(ddlAppGroup, viewPageInfo.AppInfo.AppGroupInfo.ID, ddlApp, viewPageInfo.AppInfo.ID, ddlCategory, viewPageInfo.Category, l, Table1, user, conn);
					tbName.Text = viewPageInfo.Name;
					DravaTor.C.Controls.rbl_SelectValue(rbl, viewPageInfo.Type.ToString());
					tbUrl.Text = viewPageInfo.Url;
					DravaTor.C.Controls.ddl_Fill(ddlForm, viewPageInfo.Form.ToString(), formDt);
					DravaTor.C.Controls.ddl_Fill(ddlBackViewPage, viewPageInfo.BackViewPage.ToString(), viewPagesDt);
					chbOpenFirstRecord.Checked = viewPageInfo.OpenFirstRecord;
					DravaTor.C.Controls.ddl_SelectValue(ddlInterval, viewPageInfo.RefreshInterval.ToString());
					chbOnlyForPortlet.Checked = viewPageInfo.OnlyForPortlet;
					chbHidePortletIfEmpty.Checked = viewPageInfo.HidePortletIfEmpty;

					// Delete is wired, with a dictionary confirmation text, only for records not
					// flagged System.
					if (!viewPageInfo.System) Client.ActivateDelete(btDelete, user.Dictionary[1039], user);

					formDt.Dispose();
					formDt = null;
					viewPagesDt.Dispose();
					viewPagesDt = null;
				} else {
					DataTable appFormDt = FormInfo.Get(QS.App, user.Language, conn);
					DataTable appViewPageDt = ViewPageInfo.Get(QS.App, user, conn);

					lTitleText.Text = user.Dictionary[637];
					// In create mode the app and category lists each get a single item holding the
					// raw query-string id, so the save reads them back through SelectedValue.
					ddlApp.Items.Add(QS.App.ToString());
					ddlCategory.Items.Add(QS.Category.ToString());
					DravaTor.C.Controls.ddl_Fill(ddlForm, "0", appFormDt);
					DravaTor.C.Controls.ddl_Fill(ddlBackViewPage, "0", appViewPageDt);

					appFormDt.Dispose();
					appFormDt = null;
					appViewPageDt.Dispose();
					appViewPageDt = null;
				}

				DataTable ds = Rights.GroupsUsers(false, true, conn);
				mlb.SetAvailable(ds);
				mlb.AllowNonExistingItems = false;
				// Initial rights: an existing record shows its own rights. A new record copies the
				// category's rights when QS.Category is nonzero, otherwise the app's. For example,
				// QS.ViewPage 0 and QS.Category 5 load CategoryInfo.LoadRights(5).
				mlb.Selected = viewPageInfo.ID == 0 ? (QS.Category == 0 ? AppInfo.LoadRights(QS.App, conn) : CategoryInfo.LoadRights(QS.Category, conn)) : ViewPageInfo.LoadRights(viewPageInfo.ID, conn);

				// Propagation is offered only when editing, matching btSave_Click, which saves
				// child rights only when QS.ViewPage is nonzero.
				chbRR.Enabled = chbAR.Enabled = chbRR2.Enabled = viewPageInfo.ID != 0;
				chbRR.Width = chbAR.Width = chbRR2.Width = Unit.Pixel(mlb.Width);

				ds.Dispose();
				ds = null;

				conn.Close();
				conn.Dispose();
			}

			// Everything from here runs on postbacks too, so labels and script follow the current
			// control state.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);

			DravaTor.C.Controls.Fill(lblApp, user.Dictionary[1131], ddlApp);
			DravaTor.C.Controls.Fill(rfvApp, user.Dictionary[1131]);

			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);

			DravaTor.C.Controls.Fill(lblType, user.Dictionary[1000], rbl);
			lblInfo.Text = user.Dictionary[700];
			DravaTor.C.Controls.Fill(lblOptions1, user.Dictionary[705]);
			DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705]);
			DravaTor.C.Controls.Fill(lblOptions3, user.Dictionary[705]);
			DravaTor.C.Controls.Fill(lblUrl, "URL", tbUrl);
			DravaTor.C.Controls.Fill(lblForm, user.Dictionary[303], ddlForm);
			DravaTor.C.Controls.Fill(lblBackViewPage, user.Dictionary[973], ddlBackViewPage);
			DravaTor.C.Controls.Fill(lblInterval, user.Dictionary[776], ddlInterval);

			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], mlb);

			Validation.Setup(vs, user);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));
			// Builds the lo() function that sets row visibility from the checked type. The row
			// indexes of Table4 and Table2 must match the page markup.
			sb.Append("function lo() { docready = true; var t = "); sb.Append(Client.ID(Table4)); sb.Append("; t.rows[0].style.display = t.rows[1].style.display = t.rows[2].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 0));
			sb.Append("); t.rows[3].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 2));
			sb.Append("); t = "); sb.Append(Client.ID(Table2)); sb.Append("; t.rows[3].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 1));
			sb.Append("); t.rows[4].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 2));
			sb.Append("); t.rows[5].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 2));
			// The mail condition is added only under licence, because otherwise the radio list has
			// no item at index 3.
			if (Moduls.Mail.Licence) {
				sb.Append(" || ");
				sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 3));
			}
			sb.Append("); ");
			if (Moduls.Mail.Licence) {
				sb.Append(Client.ID(lblInfo)); sb.Append(".style.display = jsDisplay(");
				sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 3));
				sb.Append("); ");
			}
			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// Mirrors the lo() rules on the server so the first render already matches the
			// selection. For example, SelectedIndex 2 shows Table4 row 3 and Table2 rows 4 and 5,
			// and hides the rest.
			DravaTor.C.Controls.SetDisplay(Table4.Rows[0].Style, rbl.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table4.Rows[1].Style, rbl.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table4.Rows[2].Style, rbl.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table4.Rows[3].Style, rbl.SelectedIndex == 2);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[3].Style, rbl.SelectedIndex == 1);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[4].Style, rbl.SelectedIndex == 2);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[5].Style, rbl.SelectedIndex == 2 || rbl.SelectedIndex == 3);
			DravaTor.C.Controls.SetDisplay(lblInfo.Style, rbl.SelectedIndex == 3);

			DomLib.Setup(Page);
		}
		/// <summary>
		/// Handlers are wired before base.OnInit so the Load event reaches Page_Load.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;

			// Table5 is shown only when editing an existing record.
			Table5.Visible = QS.ViewPage != 0;

			// Builds the tabbed header: the four dictionary captions pair with Table2, Table4,
			// Table3 and Table5 in that order.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] {user.Dictionary[385], user.Dictionary[711], user.Dictionary[807], user.Dictionary[45]},
				new HtmlTable[] {Table2, Table4, Table3, Table5}, null);
		}
		private void InitializeComponent() {
			btSave.Click += new EventHandler(btSave_Click);
			btDelete.Click += new EventHandler(btDelete_Click);
			this.Load += new EventHandler(Page_Load);
		}

		private void btSave_Click(object sender, EventArgs e) {
			// Validation runs first; the rights and demo check follows and closes the window when
			// it fails.
			if (!Validation.Validate(Page, vs, vsjs)) return;
			if (!user.AdministratorRights || Sys.Demo) Client.Close(Response);

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			// A second connection is passed to the child-rights save, alongside the transaction on
			// conn.
			DbConnection conn2 = new DbConnection(Conn.ConnectionString);
			conn2.Open();

			// For a new record this is 0, and Save returns the new id. The app group and name are
			// captured before editing so they can be compared after the save.
			int viewPage = QS.ViewPage;
			ViewPageInfo viewPageInfo = new ViewPageInfo(viewPage, conn);
			int appGroup = viewPageInfo.AppInfo.AppGroupInfo.ID;
			string name = viewPageInfo.Name;

			viewPageInfo.App = Parser.ToInt32(ddlApp.SelectedValue);
			viewPageInfo.Category = Parser.ToInt32(ddlCategory.SelectedValue);
			viewPageInfo.Name = tbName.Text;
			viewPageInfo.Type = Parser.ToInt32(rbl.SelectedValue);
			viewPageInfo.Url = tbUrl.Text;
			viewPageInfo.Form = Parser.ToInt32(ddlForm.SelectedValue);
			viewPageInfo.BackViewPage = Parser.ToInt32(ddlBackViewPage.SelectedValue);
			viewPageInfo.OpenFirstRecord = chbOpenFirstRecord.Checked;
			viewPageInfo.RefreshInterval = Parser.ToInt32(ddlInterval.SelectedValue);
			viewPageInfo.OnlyForPortlet = chbOnlyForPortlet.Checked;
			viewPageInfo.HidePortletIfEmpty = chbHidePortletIfEmpty.Checked;

			ArrayList last = ViewPageInfo.LoadRights(viewPageInfo.ID, conn);
			// When "AR" or "RR2" is checked, Rights.Combine merges the stored rights with the
			// selection, passed in the second or third slot respectively. Otherwise the selection
			// replaces the stored rights outright.
			ArrayList data = chbAR.Checked || chbRR2.Checked ? Rights.Combine(last, chbAR.Checked ? mlb.Selected : null, chbRR2.Checked ? mlb.Selected : null) : mlb.Selected;

			DbCommand cm = new DbCommand(conn);
			cm.Transaction = conn.BeginTransaction();
			try {
				viewPage = viewPageInfo.Save(data, cm);
				if (QS.ViewPage != 0) {
					// Child rights are written only for an existing record and only when one of
					// the propagation boxes is checked.
					if (chbRR.Checked || chbAR.Checked || chbRR2.Checked) {
						Rights.Save_ViewPage_Children(viewPage, data, chbAR.Checked ? mlb.Selected : null, chbRR2.Checked ? mlb.Selected : null, cm, conn2);
					}
				}
				cm.Transaction.Commit();
				// The caches are cleared and the rights rebuilt only after a successful commit. On
				// failure the transaction is rolled back and the error rethrown through cm.ThrowException.
				ViewPageInfo.ClearCache(true, conn);
				// After propagation, field caches are also cleared and both right sets rebuilt.
				// Without propagation, page rights are rebuilt only if the id sets of the old and
				// new rights differ.
				if (QS.ViewPage != 0) {
					if (chbRR.Checked || chbAR.Checked || chbRR2.Checked) {
						ViewFieldInfo.ClearCache(true, conn);
						new ViewPageInfo2().RebuildRights();
						new ViewFieldInfo2().RebuildRights();
					} else if (Rights.Ids(last) != Rights.Ids(data)) new ViewPageInfo2().RebuildRights();
				}
			} catch (Exception me) {
				cm.Transaction.Rollback();
				cm.ThrowException(me, conn, conn2);
			}
			cm.Dispose();

			// Reloads by the id Save returned, so the checks below see the stored values,
			// including a new record's id.
			viewPageInfo = new ViewPageInfo(viewPage, conn);
			// A new record sends the opener's menu frame to Apps.aspx pointing at the created view
			// page.
			if (QS.ViewPage == 0) Client.RedirectOpener(Response, "menu", "Apps.aspx?viewpage=" + viewPageInfo.ID);
			else {
				// On rename, favourites that point to this view page take the new name with its
				// category. Only the name is a parameter; the id is an integer concatenated into
				// the SQL.
				if (viewPageInfo.Name != name) {
					cm = new DbCommand("UPDATE sfavorites SET name = @name WHERE viewpage = " + viewPageInfo.ID, conn);
					cm.AddParameter("@name", viewPageInfo.NameWithCategory);
					cm.ExecuteNonQuery();
					cm.Dispose();
				}
				// Moving the record to another app group reloads the header frame for that group
				// before the menu is refreshed.
				if (viewPageInfo.AppInfo.AppGroupInfo.ID != appGroup) Client.RedirectOpener(Response, "header", "Header.aspx?appgroup=" + viewPageInfo.AppInfo.AppGroupInfo.ID + "&refresh=");
				Client.RefreshOpener(Response, "menu");
			}

			conn.Close();
			conn.Dispose();
			conn2.Close();
			conn2.Dispose();

			// Reached on every successful path, so the dialog always closes after saving.
			Client.Close(Response);
		}
		private void btDelete_Click(object sender, EventArgs e) {
			// Without administrator rights, or in demo mode, nothing is deleted and the window
			// just closes.
			if (user.AdministratorRights && !Sys.Demo) {
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				ViewPageInfo viewPageInfo = new ViewPageInfo(QS.ViewPage, conn);
				MultipleDataSaver mds = new MultipleDataSaver();
				// Delete queues its statements in mds, and Execute runs them on conn.
				ViewPageInfo.Delete(viewPageInfo.ID, false, mds, conn);
				mds.Execute(conn);

				// The view page, field, query builder and script caches are all cleared, since
				// deleting the record can affect each of them.
				ViewPageInfo.ClearCache(true, conn);
				ViewFieldInfo.ClearCache(true, conn);
				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();
				// viewPageInfo still holds the values loaded before the delete, so its app, group
				// and category build the return URL. When Sys.Navigator is 0 this is Apps.aspx
				// with the app group; otherwise it is App.aspx.
				Client.RedirectOpener(Response, "menu", Sys.Navigator == 0 ? "Apps.aspx?appgroup=" + viewPageInfo.AppInfo.AppGroupInfo.ID + "&app=" + viewPageInfo.AppInfo.ID + "&category=" + viewPageInfo.Category + "&type=viewpages" : "App.aspx?app=" + viewPageInfo.AppInfo.ID + "&category=" + viewPageInfo.Category + "&type=viewpages");
				Client.RedirectOpener(Response, "main", "Portlets.aspx?appgroup=" + viewPageInfo.AppInfo.AppGroupInfo.ID);
			}
			Client.Close(Response);
		}
	}
}
