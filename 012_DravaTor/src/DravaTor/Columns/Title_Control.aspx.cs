/*
 * Admin editor for one title column, chosen by QS.ID inside form QS.Form; ID 0 means a new record.
 * OnInit sets user and lays out three tabbed tables. On the first request only, Page_Load fills
 * the text-type, text, query, style and rights controls from the stored Title. Save, delete and
 * type conversion each write through their own connection and then clear the shared caches. Every
 * action first checks AdministratorRights, and writes are also skipped in Demo mode.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Columns
{
	public class Title_Control : Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblText;
		protected DravaTor.QueryBuilder QueryBuilder1;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.RadioButtonList rbl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblStyle;
		protected System.Web.UI.WebControls.RadioButtonList rblStyle;
		protected System.Web.UI.WebControls.Button btGoType;
		protected System.Web.UI.WebControls.DropDownList ddlNewType;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected DravaTor.Columns._Rights Rights1;

		/// <summary>
		/// View state is routed through DravaTor.Web.ViewState in both directions, so loading and
		/// saving must stay paired.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(this.Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(this.Page, viewState); }
		
		/// <summary>
		/// Set in OnInit from User.Current, before the Load event is raised, so Page_Load and all
		/// click handlers can rely on it.
		/// </summary>
		User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators get the close response here, and the rest of Page_Load is skipped
			// after this call.
			if (!user.AdministratorRights)
			{
				Client.Close(Response);
				return;
			}

			// Controls are filled only on the first request; on postback they keep the posted
			// values that Save reads.
			if (!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				
				FormInfo fi = new FormInfo(QS.Form, conn);

				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				rbl.Items.Add(new ListItem(user.Dictionary[1019], "0"));
				rbl.Items.Add(new ListItem(user.Dictionary[374], "1"));

				DravaTor.C.Columns.Title r = new DravaTor.C.Columns.Title(QS.ID, conn);
				// Delete is offered only for an existing record (ID not 0) that is not a System
				// column.
				if (r.ID != 0 && !r.System) Client.ActivateDelete(btDelete, user.Dictionary[177], user);
				// rbl option values "0" and "1" match TextType, so the stored number selects its
				// option by string value.
				DravaTor.C.Controls.rbl_SelectValue(rbl, r.TextType.ToString());
				tb.Text = r.Text;
				QueryBuilder1.Query = r.Query;

				rblStyle.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "A"), "0"));
				rblStyle.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "B"), "1"));
				rblStyle.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "C"), "2"));
				DravaTor.C.Controls.rbl_SelectValue(rblStyle, r.Style.ToString());

				// A new title (ID 0) starts with the form's rights from FormInfo.LoadRights; an
				// existing one shows its own saved rights.
				Rights1.Selected = (r.ID == 0) ? FormInfo.LoadRights(QS.Form, conn) : r.Rights;

				QueryBuilder1.FillControl_Form("Title", fi.ID, conn);
				Rights1.FillControl("Title", conn);

				ColumnInfo.FillAdministration(r.ID, r.System, "Title", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

				conn.Close();
				conn.Dispose();
			}

			// From here the code runs on every request, postbacks included, so the title, labels
			// and script are rebuilt each time.
			lTitle.Text = DravaTor.C.ViewFields.Title.Html("Title", user);
			
			DravaTor.C.Controls.Fill(lblText, user.Dictionary[971], rbl);
			DravaTor.C.Controls.Fill(lblStyle, user.Dictionary[1000], rblStyle);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tb));
			// The client function lo shows Table2 row 1 when the first text-type option is checked
			// and row 2 when the second is, using the rbl_Checked results inserted here.
			sb.Append("function lo() { docready = true; var t = ");
			sb.Append(Client.ID(Table2));
			sb.Append("; t.rows[1].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 0));
			sb.Append("); t.rows[2].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 1));
			sb.Append("); ");
			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// This sets the same row visibility on the server, so the first render already matches
			// the selection; for example, SelectedIndex 1 hides row 1 and shows row 2.
			DravaTor.C.Controls.SetDisplay(Table2.Rows[1].Style, rbl.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[2].Style, rbl.SelectedIndex == 1);

			DomLib.Setup(this.Page);
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
			// Table3 is shown only for an existing record.
			Table3.Visible = (QS.ID != 0);

			// The three header captions pair by position with Table2, Rights1.Table and Table3.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Rights1.Table, Table3 }, null);
		}

		private void InitializeComponent()
		{    
			this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Returns the saved record's ID; without admin rights or in Demo mode it writes nothing
		/// and returns QS.ID unchanged.
		/// </summary>
		private int Save()
		{
			int id = QS.ID;
			if (user.AdministratorRights && !Sys.Demo)
			{
				DravaTor.C.Columns.Space s = null;

				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				DravaTor.C.Columns.Title r = new DravaTor.C.Columns.Title(id, conn);
				// Only a new record takes its form from the query string; an existing one keeps
				// the form it was loaded with.
				if (id == 0) r.Form = QS.Form;
				r.TextType = Parser.ToInt32(rbl.SelectedValue);
				r.Text = tb.Text;
				r.Query = QueryBuilder1.Query;
				r.Style = Parser.ToInt32(rblStyle.SelectedValue);
				r.Rights = Rights1.Selected;

				DbCommand cm = new DbCommand(conn);
				cm.Transaction = conn.BeginTransaction();
				try
				{
					// A new title with a non-zero style first creates a Space column in the same
					// transaction, with the same form and rights; a failure in r.Save rolls back
					// both.
					if (id == 0 && r.Style != 0)
					{
						s = new DravaTor.C.Columns.Space(0, null);
						s.Form = QS.Form;
						s.Rights = Rights1.Selected;
						s.Save(cm);
					}

					// For a new record r.Save returns the newly assigned ID, which replaces the 0
					// taken from QS.ID.
					id = r.Save(cm);

					cm.Transaction.Commit();
					// The caches are cleared only after a successful commit; on failure the
					// transaction is rolled back and the error is passed to ThrowException.
					ColumnInfo.ClearCache(true, conn);
                    DravaTor.C.QueryBuilder.ClearCache(true, conn);
                    C.Script.ClearCache(true, conn);
                }
				catch (Exception ex)
				{
					cm.Transaction.Rollback();
					cm.ThrowException(ex, conn);
				}
				cm.Dispose();

				// The test uses QS.ID because id now holds the new ID. s is set here whenever
				// Style is non-zero, since it was created under the same condition.
				if (QS.ID == 0)
				{
					if (r.Style != 0) C.DragDrop.SaveNewColumn(s.ID, user, conn);
					C.DragDrop.SaveNewColumn(id, user, conn);
				}

				conn.Close();
				conn.Dispose();
			}
			return id;
		}

		/// <summary>
		/// Saves the current input, converts column QS.ID to the type chosen in ddlNewType, and
		/// refreshes the opener. An exception shows its message in lblMessage and leaves the window
		/// open.
		/// </summary>
		private void btGoType_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				try
				{
					Save();
					ColumnInfo.Convert(QS.ID, ddlNewType.SelectedValue, user);
					Client.RefreshOpener(Response, "main");
				}
				catch (Exception ex)
				{
					Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}
			Client.Close(Response);
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				Save();
				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
                // The ColumnInfo.Delete writes are collected in mds and run together by Execute;
                // the Assignments cache is also cleared here, unlike after Save.
                MultipleDataSaver mds = new MultipleDataSaver();
				ColumnInfo.Delete(QS.ID, null, mds, false, true, user, conn);
				mds.Execute(conn);
				ColumnInfo.ClearCache(true, conn);
                Assignments.ClearCache(true, conn);
                DravaTor.C.QueryBuilder.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);
                conn.Close();
				conn.Dispose();
				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}
	}
}
