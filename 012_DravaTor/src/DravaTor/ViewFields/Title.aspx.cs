/*
 * Runs an administrator-only popup page that edits one Title view field, loaded and saved through
 * DravaTor.C.ViewFields.Title by the ID in the query string. On the first request Page_Load reads
 * the stored field into the controls. On every request it rebuilds the section labels and the
 * client script that shows or hides the text rows. Save copies the controls back and writes them
 * in a transaction, and the save and convert buttons call it. Every button handler ends by calling
 * Client.Close, and the main opener is refreshed only after a write.
 */
using System;
using System.Management;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ViewFields
{
	///<summary>
	///Title
	///</summary>
	public class Title_Control : Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblText;
		protected QueryBuilder QueryBuilder1;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.RadioButtonList rbl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblStyle;
		protected System.Web.UI.WebControls.RadioButtonList rblStyle;
		protected System.Web.UI.WebControls.Button btGoType;
		protected System.Web.UI.WebControls.DropDownList ddlNewType;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.DropDownList ddlLocation;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblLocation;
		protected MultiListBox Rights1;

		/// <summary>
		/// Page state is read back through ViewState.Decompress and written through
		/// ViewState.Compress, so these two overrides must stay paired.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		#region User
		private DravaTor.C.User user;
		#endregion
		
		#region Page_Load
		/// <summary>
		/// Only the block guarded by IsPostBack reads from the database. On postbacks the controls
		/// keep their values from view state, so the edits a user has typed are not overwritten.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
				DravaTor.C.Client.Close(Response);

			if (!IsPostBack)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
				btSave.Text = user.Dictionary[819];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				DravaTor.C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// The option values 0 and 1 are the TextType numbers that Save parses back from
				// rbl.SelectedValue.
				rbl.Items.Add(new ListItem(user.Dictionary[1019], 0.ToString()));
				rbl.Items.Add(new ListItem(user.Dictionary[374], 1.ToString()));

				DravaTor.C.ViewFields.Title vf = new DravaTor.C.ViewFields.Title(DravaTor.C.QS.ID, conn);
				// The delete button is activated only for a field that is already stored (ID not
				// 0) and is not a system field.
				if (vf.ID != 0 && !vf.System)
					DravaTor.C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

				DravaTor.C.Controls.rbl_SelectValue(rbl, vf.TextType.ToString());
				tb.Text = vf.Text;
				QueryBuilder1.Query = vf.Query;

				rblStyle.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "A"), 0.ToString()));
				rblStyle.Items.Add(new ListItem(user.Join(" ", user.Dictionary[1000], "B"), 1.ToString()));
				DravaTor.C.Controls.rbl_SelectValue(rblStyle, vf.Style.ToString());

				// A new field (ID 0) starts with the rights of the view page named in the query
				// string. An existing field shows its own stored rights.
				Rights1.Selected = vf.ID == 0 ? DravaTor.C.ViewPageInfo.LoadRights(DravaTor.C.QS.ViewPage, conn) : vf.Rights;

				QueryBuilder1.FillControl_ViewPage("Title", conn);
				DravaTor.C.ViewFieldInfo.FillRightsControl(Rights1, conn);
				DravaTor.C.ViewFieldInfo.FillAdministration(vf.ID, ddlLocation, user, conn);
				DravaTor.C.ViewFieldInfo.FillAdministration(vf.ID, vf.System, "Title", lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

				conn.Close();
				conn.Dispose();
			}

		    // The labels and script below are rebuilt on every request, postbacks included,
		    // because they are not kept as fixed markup.
		    lTitle.Text = DravaTor.C.ViewFields.Title.Html("Title", user);
			DravaTor.C.Controls.Fill(lblText, user.Dictionary[971], rbl);
			DravaTor.C.Controls.Fill(lblStyle, user.Dictionary[1000], rblStyle);
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807]);
			DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			DravaTor.C.Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tb));
			// The lo script function shows row 1 of Table2 for rbl option 0 and row 2 for option
			// 1, using the expressions that rbl_Checked returns.
			sb.Append("function lo() { docready = true; var t = ");
			sb.Append(DravaTor.C.Client.ID(Table2));
			sb.Append("; t.rows[1].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 0));
			sb.Append("); t.rows[2].style.display = jsDisplay(");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rbl, 1));
			sb.Append("); ");
			sb.Append(DravaTor.C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// Sets the same two rows server-side from SelectedIndex, so the first render already
			// matches the selected option.
			DravaTor.C.Controls.SetDisplay(Table2.Rows[1].Style, rbl.SelectedIndex == 0);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[2].Style, rbl.SelectedIndex == 1);
            DomLib.Setup(Page);
		}
		#endregion

		#region OnInit
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load and Click handlers are attached
		/// in time. The user is resolved here so that Page_Load and every click handler can use it.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;

            // Table4 is shown only when an existing field is edited (query-string ID not 0).
            Table4.Visible = DravaTor.C.QS.ID != 0;

			// The three captions are matched by position to Table2, Table3 and Table4.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[807], user.Dictionary[45] }, new System.Web.UI.HtmlControls.HtmlTable[] { Table2, Table3, Table4 });
		}
		#endregion

		#region InitializeComponent
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Save
		/// <summary>
		/// Returns the query-string ID unchanged, without writing, for non-administrators or in
		/// demo mode. Otherwise it returns the ID that vf.Save reports, which for a new field is
		/// the newly created one.
		/// </summary>
		private int Save()
		{
			int id = DravaTor.C.QS.ID;

			if (!user.AdministratorRights || DravaTor.C.Sys.Demo)
				return id;

			DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			conn.Open();

			DravaTor.C.ViewFields.Title vf = new DravaTor.C.ViewFields.Title(id, conn);
			vf.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
			vf.TextType = Parser.ToInt32(rbl.SelectedValue);
			vf.Text = tb.Text;
			vf.Query = QueryBuilder1.Query;
			vf.Style = Parser.ToInt32(rblStyle.SelectedValue);
			vf.Rights = Rights1.Selected;

			DbCommand cmd = new DbCommand(conn);
			// The field is saved in one transaction. On any exception it is rolled back and passed
			// to ThrowException, and the cache is cleared only after a commit.
			cmd.Transaction = conn.BeginTransaction();

			try
			{
				id = vf.Save(cmd);
				cmd.Transaction.Commit();

				DravaTor.C.ViewFieldInfo.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}
			cmd.Dispose();

			// A query-string ID of 0 means a new field, so the returned ID is also passed to
			// DragDrop.SaveNewViewField. This uses the connection that is still open.
			if (DravaTor.C.QS.ID == 0)
				DravaTor.C.DragDrop.SaveNewViewField(id, user, conn);

			conn.Close();
			conn.Dispose();

			return id;
		}
		#endregion

		#region btGoType_Click
		/// <summary>
		/// Saves the field and then converts it to the type chosen in ddlNewType. If either step
		/// throws, the message goes to lblMessage and the method returns before Close, so the
		/// window stays open.
		/// </summary>
		private void btGoType_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !DravaTor.C.Sys.Demo)
			{
				try
				{
                    Save();
					DravaTor.C.ViewFieldInfo.Convert(DravaTor.C.QS.ID, ddlNewType.SelectedValue);
					DravaTor.C.Client.RefreshOpener(Response, "main");
				}
				catch (Exception ex)
				{
					DravaTor.C.Client.Error(Page, ex.Message, lblMessage);
					return;
				}
			}

			DravaTor.C.Client.Close(Response);
		}
		#endregion

		#region btSave_Click
		/// <summary>
		/// Unlike the Tree page, this page runs no validation before Save.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !DravaTor.C.Sys.Demo)
			{
				Save();
				DravaTor.C.Client.RefreshOpener(Response, "main");
			}

			DravaTor.C.Client.Close(Response);
		}
		#endregion

		#region btDelete_Click
		/// <summary>
		/// The delete steps are collected in a MultipleDataSaver and run together by Execute. The
		/// view-field and script caches are cleared afterwards.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !DravaTor.C.Sys.Demo)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();

				MultipleDataSaver mds = new MultipleDataSaver();

				DravaTor.C.ViewFieldInfo.Delete(DravaTor.C.QS.ID, null, false, mds, conn);

				mds.Execute(conn);

				DravaTor.C.ViewFieldInfo.ClearCache(true, conn);
				DravaTor.C.Script.ClearCache(true, conn);

				conn.Close();
				conn.Dispose();

				DravaTor.C.Client.RefreshOpener(Response, "main");
			}

			DravaTor.C.Client.Close(Response);
		}
		#endregion
	}
}
