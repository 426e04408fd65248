/*
 * Code-behind for a page that creates or edits a form record chosen by the query string's form
 * value, where zero means a new form. On the first request it opens a connection, fills the
 * controls from FormInfo (or, for a new form, from the query string's app), and builds the client
 * script. On every request it sets labels from the user's dictionary and refreshes the view text
 * through Update. Save writes the form, its owner rights and, optionally, child rights in one
 * transaction, then clears caches and updates the opener window. Other buttons regenerate column
 * identifiers or delete the form.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
	public class Form_Modify : Page
	{
		protected TextBox tbName;
		protected HtmlTable Table1;
		protected HtmlGenericControl lblName;
		protected Literal lJavaScript;
		protected DropDownList ddlApp;
		protected HtmlGenericControl lblApp;
		protected HtmlTable Table2;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected DropDownList ddlAppGroup;
		protected HtmlGenericControl lblRepair;
		protected Literal l;
		protected Literal lTitleText;
		protected Label lblIdentifier;
		protected Button bt;
		protected Button bt2;
		protected TextBox tbIdentifier;
		protected HtmlGenericControl lblRights;
		protected RequiredFieldValidator rfvName;
		protected HtmlTable Table4;
		protected CheckBox chbDenyHistory;
		protected HtmlTable Table3;
		protected HtmlTable Table6;
		protected HtmlGenericControl lblOwnerRight;
		protected HtmlTable Table5;
		protected MultiListBox mlb;
		protected HtmlGenericControl lblOptions2;
		protected CheckBox chbRR;
		protected CheckBox chbAR;
		protected Button btDelete;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected RequiredFieldValidator rfvApp;
		protected HtmlGenericControl lblOptions1;
		protected HtmlGenericControl lblOptions3;
		protected CheckBox chbView;
		protected Literal lView;
		protected Label lblView;
		protected HtmlTable TableButtons;
		protected Button btC;
		protected HtmlGenericControl lblIdentifier2;
		protected Label lblLocation;
		protected CheckBox chbRR2;
		protected CheckBox chbDisableJavaScript;
		protected Label lblIndex;
		protected DropDownList ddlIndex;
		protected HtmlGenericControl lblIndex2;
		protected MultiListBox mlb2;

		/// <summary>
		/// Set in OnInit from User.Current, before Page_Load and the click handlers read it for the
		/// rights check and dictionary text.
		/// </summary>
		private DravaTor.C.User user;

		/// <summary>
		/// View state goes through DravaTor.Web.ViewState. Load and save must stay paired so that
		/// postbacks can read back what the previous response wrote.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			// The administrator check runs on every request, postbacks included.
			if (!user.AdministratorRights)
			{
				Client.Close(Response);
			}
			// Control values, list items and script are built only on the first request, so the
			// user's edits are not overwritten on postback.
			if (!Page.IsPostBack)
			{
				var conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				Client.ActivateClick(Client.Event.Set, tbName, null, btSave);
				this.chbDenyHistory.Text = this.user.Dictionary[277];
				this.btDelete.Text = this.user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
				this.chbRR.Text = this.user.Dictionary[784];
				// The three rights checkboxes form an exclusive group on the client, since
				// checking one clears the other two; btSave_Click still reads each of them
				// separately.
				this.chbRR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbAR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				this.chbAR.Text = this.user.Dictionary[38];
				this.chbAR.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbRR2) + ".checked = false;";
				this.chbRR2.Text = this.user.Dictionary[1151];
				this.chbRR2.Attributes["onclick"] = "if (this.checked) " + Client.ID(chbRR) + ".checked = " + Client.ID(chbAR) + ".checked = false;";
				// Values 0, 1 and 2 are matched against fi.IndexPID below and parsed back into
				// IndexPID on save.
				this.ddlIndex.Items.Add(new ListItem("(" + this.user.Dictionary[668] + ")", "0"));
				this.ddlIndex.Items.Add(new ListItem("PID", "1"));
				this.ddlIndex.Items.Add(new ListItem("PFORM + PID", "2"));
				this.chbView.Text = this.user.Dictionary[1024];
				this.chbDisableJavaScript.Text = this.user.Dictionary[1153];
				this.btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				this.bt.Text = this.user.Dictionary[189];
				// bt is set to enabled only when a new identifier can be generated for this form;
				// otherwise it keeps its markup state.
				if (FormInfo.GetNewDbName(QS.Form, user, conn) != null)
				{
					this.bt.Enabled = true;
				}
				this.bt2.Text = this.user.Dictionary[189];
				// bt2 asks for confirmation in the browser, and returning false cancels the
				// postback.
				DravaTor.C.Controls.bt_OnClick(bt2, "if (!confirm2('" + Client.Text(user.Dictionary[192]) + "')) return false;");
				var fi = new FormInfo(QS.Form, conn);
				// An ID of 0 means no existing form was loaded, which is the create case.
				if (fi.ID != 0)
				{
					lTitleText.Text = user.Dictionary[579];
					AppPicker.FillControl(true, ddlAppGroup, fi.AppInfo.AppGroupInfo.ID, ddlApp, fi.AppInfo.ID, lJavaScript, Table1, user, conn);
					this.tbName.Text = fi.Name;
					this.chbDenyHistory.Checked = fi.DenyHistory;
					DravaTor.C.Controls.ddl_SelectValue(this.ddlIndex, fi.IndexPID.ToString());
					this.chbView.Checked = fi.View;
					this.chbDisableJavaScript.Checked = fi.DisableJavaScript;
					// The identifier is shown wrapped in # characters; Update strips the first and
					// last character, and btSave_Click removes every #.
					this.tbIdentifier.Text = "#" + fi.DbName + "#";
					// System forms get no delete activation here, and the first row of Table6 is
					// hidden for them.
					if (!fi.System)
					{
						Client.ActivateDelete(btDelete, this.user.Dictionary[304], this.user);
					}
				}
				else
				{
					lTitleText.Text = user.Dictionary[627];
					// For a new form the app list holds only the query string's app id, so the
					// saved form lands in that app.
					ddlApp.Items.Add(QS.App.ToString());
				}
				var js = new StringBuilder();
				Client.JavaScript1(js);
				Client.Images(js, true, false, null, false, user);
				js.Append(Client.Focus(tbName));
				// The script defines lo, which sets docready and resizes Table1.
				js.Append("function lo() { docready = true; ");
				js.Append(Client.Resize(Table1, false));
				js.Append(" }");
				Client.JavaScript2(js);
				lJavaScript.Text += js.ToString();
				this.Table6.Rows[0].Visible = !fi.System;
				var dt = Rights.GroupsUsers(false, true, conn);
				this.mlb.SetAvailable(dt);
				this.mlb2.SetAvailable(dt);
				this.mlb.AllowNonExistingItems = this.mlb2.AllowNonExistingItems = false;
				// A new form starts with its application's rights as owner rights; an existing
				// form loads its own stored rights.
				this.mlb.Selected = (fi.ID == 0 ? AppInfo.LoadRights(QS.App, conn) : FormInfo.LoadRights(fi.ID, conn));
				// Sizes the rights checkboxes to the width of mlb2.
				this.chbRR.Width = this.chbAR.Width = this.chbRR2.Width = Unit.Pixel(mlb2.Width);
				dt.Dispose();
				dt = null;
				conn.Close();
				conn.Dispose();
			}
			// This line and the rest of Page_Load run on every request, postbacks included.
			this.lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);
			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(this.user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, this.user.Dictionary[602]);
			// The copy button appears only for an existing form and opens Form_C.aspx for it in a
			// new window without posting back.
			this.btC.Visible = QS.Form != 0;
			if (this.btC.Visible)
			{
				this.btC.Attributes["onclick"] = "window.open('Form_C.aspx?form=" + QS.Form + "'); return false;";
			}
			DravaTor.C.Controls.Fill(lblOptions1, this.user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions2, this.user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions3, this.user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOwnerRight, this.user.Dictionary[715], mlb);
			DravaTor.C.Controls.Fill(lblRights, this.user.Dictionary[807], mlb2);
			DravaTor.C.Controls.Fill(lblApp, this.user.Dictionary[1131], ddlApp);
			DravaTor.C.Controls.Fill(rfvApp, user.Dictionary[1131]);
			this.lblLocation.Text = user.Dictionary[1131];
			this.lblIdentifier.Text = user.Dictionary[435];
			DravaTor.C.Controls.Fill(lblIdentifier2, this.user.Dictionary[435], tbIdentifier);
			DravaTor.C.Controls.Fill(lblRepair, this.user.Dictionary[190], bt2);
			this.l.Text = this.user.Dictionary[191];
			this.lblIndex.Text = this.user.Dictionary[449];
			DravaTor.C.Controls.Fill(lblIndex2, this.user.Dictionary[449], ddlIndex);
			this.lblView.Text = this.user.Dictionary[711];
			Validation.Setup(vs, user);
			Update();
			DomLib.Setup(Page);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			this.user = DravaTor.C.User.Current;
			// Tables 5 and 6 show only when editing an existing form. The caption array and the
			// table array passed to HeaderTable.Init pair up by position, so both must keep the
			// same order and length.
			Table5.Visible = Table6.Visible = QS.Form != 0;
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[419], user.Dictionary[715], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4, Table5, Table6 }, TableButtons);
		}

		private void InitializeComponent()
		{
			this.btSave.Click += new EventHandler(this.btSave_Click);
			this.btDelete.Click += new EventHandler(this.btDelete_Click);
			this.bt.Click += new EventHandler(this.bt_Click);
			this.bt2.Click += new EventHandler(this.bt2_Click);
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Builds lView from a dictionary format string, turning literal \r\n sequences into line
		/// breaks and passing the identifier without its outer # characters as argument 0. For
		/// example, '#Orders#' has length 8, which is more than 2, so Substring(1, 6) gives
		/// 'Orders'. Text of length 2 or less, such as '##', leaves lView unchanged.
		/// </summary>
		private void Update()
		{
			if (this.tbIdentifier.Text.Length > 2)
			{
				this.lView.Text = user.FormatPlainText(string.Format(user.Dictionary[1025].Replace(@"\r\n", "\r\n"), tbIdentifier.Text.Substring(1, tbIdentifier.Text.Length - 2)));
			}
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			// If server-side validation fails, the method returns before any database work.
			if (!Validation.Validate(Page, vs, vsjs))
			{
				return;
			}
			if (!user.AdministratorRights || Sys.Demo)
			{
				Client.Close(Response);
			}
			var conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			// A second connection is passed to child-rights saving while conn holds the open
			// transaction.
			var conn2 = new DbConnection(Conn.ConnectionString);
			conn2.Open();
			// f starts as the query form id (0 for a new form) and is replaced by the id that Save
			// returns.
			int f = QS.Form;
			var fi = new FormInfo(f, conn);
			// The old app group id is read before the app changes, so after saving the page can
			// tell whether the form moved to another group and redirect the header frame.
			int oldApp = fi.AppInfo.AppGroupInfo.ID;
			fi.App = Parser.ToInt32(this.ddlApp.SelectedValue);
			fi.Name = this.tbName.Text;
			// Every # is removed, so '#Orders#' becomes 'Orders'.
			fi.SetNewDbName(this.tbIdentifier.Text.Replace("#", ""), conn);
			fi.DenyHistory = this.chbDenyHistory.Checked;
			fi.IndexPID = Parser.ToInt32(this.ddlIndex.SelectedValue);
			fi.View = this.chbView.Checked;
			fi.DisableJavaScript = this.chbDisableJavaScript.Checked;
			var dbc = new DbCommand(conn);
			dbc.Transaction = conn.BeginTransaction();
			try
			{
				f = fi.Save(mlb.Selected, user.Language, dbc);
				if (QS.Form != 0)
				{
					// Child rights are written only for an existing form and only when one of the
					// three checkboxes is set. mlb2's selection is always the first set, and it is
					// also the second or third set only when chbAR or chbRR2 is checked.
					if (this.chbRR.Checked || this.chbAR.Checked || this.chbRR2.Checked)
					{
						Rights.Save_Form_Children(f, this.mlb2.Selected, this.chbAR.Checked ? this.mlb2.Selected : null, this.chbRR2.Checked ? this.mlb2.Selected : null, dbc, conn2);
					}
				}
				// A new form gets a starting title column with the form name and a space column
				// with a line, both carrying the owner rights, in the same transaction.
				if (QS.Form == 0)
				{
					var title = new C.Columns.Title(0, null);
					title.Form = f;
					title.Text = tbName.Text;
					title.Rights = mlb.Selected;
					title.Save(dbc);
					var space = new C.Columns.Space(0, null);
					space.Form = f;
					space.Line = true;
					space.Rights = mlb.Selected;
					space.Save(dbc);
				}
				dbc.Transaction.Commit();
				// Caches are cleared only after the commit, so any reload reads committed data.
				FormInfo.ClearCache(true, conn);
				if (QS.Form == 0)
				{
					ColumnInfo.ClearCache(true, conn);
				}
				else if (this.chbRR.Checked || this.chbAR.Checked || this.chbRR2.Checked)
				{
					// When child rights changed, column caches are cleared and column rights
					// rebuilt.
					ColumnInfo.ClearCache(true, conn);
					new ColumnInfo2().RebuildRights();
				}
				C.QueryBuilder.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				// Any failure in the try block rolls back every write, including the form record,
				// before the exception is passed on together with both connections.
				dbc.Transaction.Rollback();
				dbc.ThrowException(ex, new DbConnection[] { conn, conn2 });
			}
			dbc.Dispose();
			// The form is reloaded from f so that a new form's id and its app group can be read
			// after the save.
			fi = new FormInfo(f, conn);
			if (QS.Form == 0)
			{
				// For a new form the opener's menu frame is sent to Apps.aspx for the new id.
				Client.RedirectOpener(Response, "menu", "Apps.aspx?form=" + fi.ID);
			}
			else
			{
				if (oldApp != fi.AppInfo.AppGroupInfo.ID)
				{
					Client.RedirectOpener(Response, "header", "Header.aspx?appgroup=" + fi.AppInfo.AppGroupInfo.ID + "&refresh=");
				}
				Client.RefreshOpener(Response, "menu");
			}
			conn.Close();
			conn.Dispose();
			conn2.Close();
			conn2.Dispose();
			Client.Close(Response);
		}

		private void bt_Click(object sender, EventArgs e)
		{
			// If no new name is returned, the textbox keeps its current identifier; Update then
			// refreshes the view text either way.
			string name = FormInfo.GetNewDbName(QS.Form, user, null);
			if (name != null)
			{
				tbIdentifier.Text = "#" + name + "#";
			}
			Update();
		}

		private void bt2_Click(object sender, EventArgs e)
		{
			string oldDbName, newDbName;
			string selDbName = "";
			string insDbName = "";
			string insAtVal = "";
			string insFrom = "";
			string insWhere = "";
			var conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			var dbc = new DbCommand(conn);
			var ec = new ExtendedColumnInfo(QS.Form, true, true, false, false, null, user, conn);
			// Each non-system column that receives a new database name is renamed on its own,
			// since SetNewDbName queues statements into a fresh MultipleDataSaver that runs at
			// once on dbc with no transaction. The select and insert strings passed by ref carry
			// over from one iteration to the next.
			for (int i = 0; i < ec.Count; i++)
			{
				if (!ec.System(i))
				{
					newDbName = ColumnInfo.GetNewDbName(ec.ID(i), true, user, conn);
					if (newDbName != null)
					{
						oldDbName = ec.DbName(i);
						var mds = new MultipleDataSaver();
						ColumnInfo.SetNewDbName(ec.ID(i), ec.Type(i), ec.Validation(i), ec.Index(i), ec.Form(i), ref oldDbName, newDbName, ref selDbName, ref insDbName, ref insAtVal, ref insFrom, ref insWhere, mds, conn);
						mds.Execute(dbc);
					}
				}
			}
			dbc.Dispose();
			ColumnInfo.ClearCache(true, conn);
			C.QueryBuilder.ClearCache(true, conn);
			C.Script.ClearCache(true, conn);
			conn.Close();
			conn.Dispose();
			Client.RefreshOpener(Response, "main");
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				var conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				var fi = new FormInfo(QS.Form, conn);
				var mds = new MultipleDataSaver();
				// Delete only queues statements in mds, and they run when Execute is called; the
				// caches that depend on forms are cleared afterwards.
				FormInfo.Delete(fi.ID, null, fi.IndexPID, false, mds, user, conn);
				mds.Execute(conn);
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
				// fi was loaded before the delete, so its app ids are still available. A nonzero
				// Sys.Navigator sends the menu to App.aspx for the app; zero sends it to Apps.aspx
				// with both group and app.
				Client.RedirectOpener(Response, "menu", (Sys.Navigator != 0 ? "App.aspx?app=" + fi.AppInfo.ID + "&type=forms" : "Apps.aspx?appgroup=" + fi.AppInfo.AppGroupInfo.ID + "&app=" + fi.AppInfo.ID + "&type=forms"));
				Client.RedirectOpener(Response, "main", "Portlets.aspx?appgroup=" + fi.AppInfo.AppGroupInfo.ID);
			}
			// Close is called whether or not the rights check passed.
			Client.Close(Response);
		}
	}
}
