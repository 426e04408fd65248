/*
 * Edits one text-box view field record as an administrator. OnInit reads the current user and
 * builds the tabbed header. Page_Load fills the form from the record on the first request and sets
 * localized labels and script on every request. The Save and Delete buttons then write the record
 * back or remove it. The record's id comes from QS.ID, where zero starts a new field.
 */
namespace DravaTor.ViewFields
{
	using System;
	using System.Text;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;
	using DravaTor.Web;
	using Client = DravaTor.C.Client;
	using Html = DravaTor.C.Html;
	using Page = System.Web.UI.Page;
	using QueryBuilder = DravaTor.QueryBuilder;

	public class TextBox_Control : Page
	{
		protected HtmlGenericControl lblName;
		protected RequiredFieldValidator rfvName;
		protected HtmlGenericControl lblWidth;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected RequiredFieldValidator rfvWidth;
		protected RangeValidator rvWidth;
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HtmlGenericControl lblSymbol;
		protected HtmlInputHidden hfHeader;
		protected TextBox tbName;
		protected TextBox tbWidth;
		protected Literal lJavaScript;
		protected TextBox tbSymbol;
		protected QueryBuilder QueryBuilder1;
		protected HtmlGenericControl lblValue;
		protected Literal lTitle;
		protected HtmlTable Table3;
		protected HtmlGenericControl lblRights;
		protected Label lblWait;
		protected Button btDelete;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected HtmlGenericControl lblOptions;
		protected CheckBox chbReadOnly;
		protected HtmlTable Table4;
		protected DropDownList ddlLocation;
		protected HtmlGenericControl lblLocation;
		protected MultiListBox Rights1;
		/// <summary>
		/// Set in OnInit, before Load fires, so Page_Load and both click handlers can read rights
		/// and dictionary text from it.
		/// </summary>
		private DravaTor.C.User user;

		/// <summary>
		/// Paired with SavePageStateToPersistenceMedium: state written by ViewState.Compress is
		/// read back by ViewState.Decompress, so the two must change together.
		/// </summary>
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
			// Placed before the postback test, so the rights check runs on every request, not just
			// the first.
			if (!user.AdministratorRights) Client.Close(Response);

			if (!Page.IsPostBack) {
				DbConnection conn;
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				chbReadOnly.Text = user.Dictionary[762];

				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
				
				DravaTor.C.ViewFields.TextBox row = new DravaTor.C.ViewFields.TextBox(QS.ID, conn);
				// Delete is activated only for an existing record (ID not 0) that is not marked
				// System.
				if (row.ID != 0 && ! row.System) Client.ActivateDelete(btDelete, user.Dictionary[177], user);

				tbName.Text = row.Name;
				tbSymbol.Text = row.Symbol;
				tbWidth.Text = row.Width;
				QueryBuilder1.Query = row.Query;
				// The checkbox shows the inverse of NewRecord, and Save inverts it back, so a
				// checked box stores NewRecord = false.
				chbReadOnly.Checked = ! row.NewRecord;

				// A new field (ID 0) starts with the rights of the view page given by QS.ViewPage;
				// an existing one keeps its own.
				Rights1.Selected = (row.ID == 0 ? ViewPageInfo.LoadRights(QS.ViewPage, conn) : row.Rights);

				QueryBuilder1.FillControl_ViewPage("TextBox", conn); 
				ViewFieldInfo.FillRightsControl(Rights1, conn);
				ViewFieldInfo.FillAdministration(row.ID, ddlLocation, user, conn);

				conn.Close();
				conn.Dispose();
			}
			// This runs outside the postback block, so the title, labels, validators and script
			// are rebuilt on every request.
			lTitle.Text = DravaTor.C.ViewFields.Title.Html("TextBox", user);

			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);
			DravaTor.C.Controls.Fill(lblSymbol, user.Dictionary[945], tbSymbol);
			DravaTor.C.Controls.Fill(lblWidth, Html.RequiredField(user.Dictionary[1056]), tbWidth);
			DravaTor.C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
			DravaTor.C.Controls.Fill(rvWidth, user.Dictionary[1056]);
			DravaTor.C.Controls.Fill(lblValue, user.Dictionary[1028], QueryBuilder1); 
			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], (Control)null);
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], (Control)null);
			DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

			Validation.Setup(vs, user);

			StringBuilder javascript;
			javascript = new StringBuilder();
			Client.JavaScript1(javascript);
			Client.Images(javascript, true, false, null, false, user);
			javascript.Append(Client.Focus(tbName));
			// Builds a client function lo that sets docready and runs the resize script for
			// Table1.
			javascript.Append("function lo() { docready = true; ");
			javascript.Append(Client.Resize(Table1, false));
			javascript.Append(" }");
			Client.JavaScript2(javascript);
			lJavaScript.Text = javascript.ToString();

			DravaTor.DomLib.Setup(Page);
		}

		protected override void OnInit(EventArgs e)
		{
			// Handlers, including Page_Load, are attached here, before base.OnInit, so they are in
			// place when the events fire.
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
			// Table4 is shown only for an existing record.
			Table4.Visible = (QS.ID != 0);
			// The three titles and the three tables are paired by position, so both arrays must
			// keep the same order.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Table4 }, null);
		}

		private void InitializeComponent()
		{
			btSave.Click += new EventHandler(btSave_Click);
			btDelete.Click += new EventHandler(btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private int Save()
		{
			int id = QS.ID;
			// Without rights, or in demo mode, nothing is written and the incoming id is returned
			// unchanged.
			if (! user.AdministratorRights || Sys.Demo) return id;
			
			DbConnection conn;
			conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			DravaTor.C.ViewFields.TextBox row = new DravaTor.C.ViewFields.TextBox(id, conn);
			row.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
			row.Name = tbName.Text;
			row.Symbol = tbSymbol.Text;
			row.Width = tbWidth.Text;
			row.Query = QueryBuilder1.Query;
			row.NewRecord = ! chbReadOnly.Checked;
			row.Rights = Rights1.Selected;

			DbCommand comm = new DbCommand(conn);
			comm.Transaction = conn.BeginTransaction();
			try
			{
				// row.Save returns the record's id, which for a new record is the one just stored.
				id = row.Save(comm);
				comm.Transaction.Commit();

				// Cache clearing runs only after a successful commit.
				ViewFieldInfo.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				comm.Transaction.Rollback();
				comm.ThrowException(ex, conn);
			}
			comm.Dispose();

			// QS.ID still holds the request's id, so a zero marks a new field; the saved id is
			// then passed on.
			if (QS.ID == 0) DravaTor.C.DragDrop.SaveNewViewField(id, user, conn);

			conn.Close();
			conn.Dispose();

			return id;
		}

		private void btSave_Click(object sender, EventArgs e)
		{
			// On failed validation the handler returns, so the page is redrawn with the summary
			// and is not closed.
			if (! Validation.Validate(this.Page, vs, vsjs)) return;

			if (user.AdministratorRights && ! Sys.Demo)
			{
				// The returned id is not used here.
				Save();

				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, EventArgs e)
		{
			if (user.AdministratorRights && ! Sys.Demo)
			{
				DbConnection conn;
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				// Deletions are collected in the saver and applied together by Execute.
				MultipleDataSaver saver = new MultipleDataSaver();
				ViewFieldInfo.Delete(QS.ID, null, false, saver, conn);
				saver.Execute(conn);
				ViewFieldInfo.ClearCache(true, conn);
				// Both the view field and script caches are cleared after the delete.
				Script.ClearCache(true, conn);

				conn.Close();
				conn.Dispose();

				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}
	}
}
