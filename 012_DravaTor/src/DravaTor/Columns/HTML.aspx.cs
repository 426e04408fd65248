/*
 * Runs the administration page for an HTML-type column of a form. It loads the column named by the
 * query-string ID and offers the next free DIV/TABLE marker names in a combo box. It then saves,
 * deletes or converts the column when a button is clicked. OnInit sets the user and header tabs
 * before Page_Load runs. Page_Load fills the controls only on the first request but rebuilds the
 * title, validation and script on every request. Save writes the column inside a transaction, and
 * each click handler then refreshes the opener and closes the window.
 */
using System;
using System.Web;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C.Columns;
using Button = System.Web.UI.WebControls.Button;
using TextBox = System.Web.UI.WebControls.TextBox;
using DravaTor.C;

namespace DravaTor.Columns {
	public class HTML_Control : Page {
		protected HtmlGenericControl lblName;
		protected HtmlTable Table1;
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table2;
		protected Literal lJavaScript;
		protected Literal lTitle;
		protected TextBox tbHTML;
		protected Label lblWait;
		protected Button btDelete;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Button btGoType;
		protected DropDownList ddlNewType;
		protected HtmlGenericControl lblNewType;
		protected HtmlTable Table3;
		protected Label lblMessage;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected _Rights Rights1;
		protected ComboBox cbName;

		/// <summary>
		/// Page state is read and written through Web.ViewState's Decompress and Compress, so these
		/// two overrides must stay paired.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() {
			return Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState) {
			Web.ViewState.Compress(Page, viewState);
		}

		/// <summary>
		/// Set in OnInit, which runs before Load, so Page_Load and the click handlers can read it.
		/// </summary>
		private C.User user;

		private void Page_Load(object sender, EventArgs e) {
			// Non-administrators are sent to C.Client.Close before any control is filled.
			if (!user.AdministratorRights) C.Client.Close(Response);

			if (!Page.IsPostBack) {
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();

				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				C.Columns.HTML obj = new C.Columns.HTML(C.QS.ID, conn);

				// The delete action is activated only for a saved column that is not a system
				// column.
				if (obj.ID != 0 && !obj.System)
					C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

				// These hold the highest D and T numbers already used; with no matching rows they
				// stay 0, and the offered names become DIV(D1) and TABLE(T1).
				int divNum = 0;
				int tableNum = 0;
				int num;

				DbCommand comm = new DbCommand("SELECT name FROM scolumns WHERE form = " + C.QS.Form + " AND type = 'HTML'", conn);
				DbDataReader r = comm.ExecuteReader();
				while (r.Read()) {
					// The number sits between the prefix and the closing bracket; for "DIV(D3)"
					// (length 7), Substring(5, 1) gives "3".
					if (r[0].ToString().StartsWith("DIV(D") && r[0].ToString().EndsWith(")")) {
						num = Parser.ToInt32(r[0].ToString().Substring(5, r[0].ToString().Length - 6));
						if (num > divNum)
							divNum = num;
					}
					else if (r[0].ToString().StartsWith("TABLE(T") && r[0].ToString().EndsWith(")")) {
						// For "TABLE(T12)" (length 10), Substring(7, 2) gives "12".
						num = Parser.ToInt32(r[0].ToString().Substring(7, r[0].ToString().Length - 8));
						if (num > tableNum)
							tableNum = num;
					}
				}
				r.Close();
				comm.Dispose();

				// Offers one past the highest number found, so an existing DIV(D3) yields DIV(D4).
				cbName.Items.Add("DIV(D" + (divNum + 1) + ")");
				cbName.Items.Add("/DIV");
				cbName.Items.Add("TABLE(T" + (tableNum + 1) + ")");
				cbName.Items.Add("/TABLE");

				cbName.EditMode = true;
				cbName.Value = obj.Name;
				cbName.MaxLength = 250;
				cbName.Width = 210;
				cbName.EnableValidator(user.Dictionary[602]);
				cbName.TextBox.Attributes["onkeypress"] = "";

				tbHTML.Text = obj.Text;
				// KeyCode 9 is Tab, so pressing Tab inserts four spaces through ta_Insert and
				// returning false keeps focus in the box.
				tbHTML.Attributes["onkeydown"] = "if (event.keyCode == 9) { ta_Insert(this, '    '); return false; }";

				// A new column starts with the form's rights, while an existing one shows its own.
				Rights1.Selected = (obj.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, conn) : obj.Rights);
				Rights1.FillControl("HTML", conn);

				C.ColumnInfo.FillAdministration(obj.ID, obj.System, "HTML", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

				conn.Close();
				conn.Dispose();
			}

			lTitle.Text = DravaTor.C.ViewFields.Title.Html("HTML", user);
			C.Controls.Fill(lblName, DravaTor.C.Html.RequiredField(user.Dictionary[602]), cbName);
			C.Validation.Setup(vs, user);

			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);
			DravaTor.C.Client.Images(s, true, false, null, false, user);
			s.Append(Client.Focus(cbName));
			s.Append("function lo() { docready = true; " + DravaTor.C.Client.Resize(Table1, false) + " }");
			Client.JavaScript2(s);
			lJavaScript.Text = s.ToString();

			DomLib.Setup(Page);
		}

		override protected void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
			// The third header panel is shown only when an existing column is being edited.
			Table3.Visible = (C.QS.ID != 0);

			// The three dictionary titles pair in order with the three tables passed next.
			C.HeaderTable.Init(
				Table1,
				HeaderTable,
				hfHeader,
				lblHeaderJavaScript,
				new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] },
				new HtmlTable[] { Table2, Rights1.Table, Table3 },
				null
			);
		}

		private void InitializeComponent() {
			btGoType.Click += new EventHandler(btGoType_Click);
			btSave.Click += new EventHandler(btSave_Click);
			btDelete.Click += new EventHandler(btDelete_Click);
			Load += new EventHandler(Page_Load);
		}

		private int Save() {
			int id = C.QS.ID;
			// Without administrator rights, or in demo mode, nothing is written and the incoming
			// ID is returned.
			if (!user.AdministratorRights || C.Sys.Demo) return id;

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			C.Columns.HTML obj = new C.Columns.HTML(id, conn);
			// Only a new column needs its owning form set; an existing one keeps the form it was
			// loaded with.
			if (id == 0) obj.Form = C.QS.Form;
			obj.Name = cbName.Value;
			obj.Text = tbHTML.Text;
			obj.Rights = Rights1.Selected;

			DbCommand comm = new DbCommand(conn);
			comm.Transaction = conn.BeginTransaction();
			try {
				id = obj.Save(comm);
				comm.Transaction.Commit();
				// Caches are cleared only after the commit succeeds.
				C.ColumnInfo.ClearCache(true, conn);
				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
			}
			catch (Exception ex) {
				// On failure the transaction is rolled back before the exception is passed to
				// ThrowException.
				comm.Transaction.Rollback();
				comm.ThrowException(ex, conn);
			}
			comm.Dispose();

			// A new column is registered through DragDrop using the ID that Save just returned.
			if (C.QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, conn);

			conn.Close();
			conn.Dispose();
			return id;
		}

		private void btGoType_Click(object sender, EventArgs e) {
			if (!C.Validation.Validate(Page, vs, vsjs)) return;

			if (user.AdministratorRights && !C.Sys.Demo) {
				try {
					// Saves the current edits first so that the conversion starts from them.
					Save();
					C.ColumnInfo.Convert(C.QS.ID, ddlNewType.SelectedValue, user);
					C.Client.RefreshOpener(Response, "main");
				}
				catch (Exception ex) {
					// An error is shown on the page and the window stays open.
					C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

			C.Client.Close(Response);
		}

		private void btSave_Click(object sender, EventArgs e) {
			if (!C.Validation.Validate(Page, vs, vsjs)) return;

			if (user.AdministratorRights && !C.Sys.Demo) {
				Save();
				C.Client.RefreshOpener(Response, "main");
			}
			C.Client.Close(Response);
		}

		private void btDelete_Click(object sender, EventArgs e) {
			if (user.AdministratorRights && !C.Sys.Demo) {
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				// Deletions are collected in the saver and run together by Execute.
				MultipleDataSaver saver = new MultipleDataSaver();
				C.ColumnInfo.Delete(C.QS.ID, null, saver, false, true, user, conn);
				saver.Execute(conn);
				C.ColumnInfo.ClearCache(true, conn);
				C.Assignments.ClearCache(true, conn);
				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();

				C.Client.RefreshOpener(Response, "main");
			}
			C.Client.Close(Response);
		}
	}
}
