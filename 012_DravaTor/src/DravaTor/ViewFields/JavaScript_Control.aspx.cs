/*
 * Admin editor for a JavaScript view field. OnInit resolves the current user and builds the tabbed
 * header. On the first request, Page_Load fills the form from the record named by the query-string
 * ID. The Save and Delete buttons write or remove that record, ask the opener to refresh "main",
 * and close the page through C.Client.Close. Non-administrators are closed out on load. In demo
 * mode both buttons only close.
 */
using System;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ViewFields
{
	public class JavaScript_Control : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.TextBox tbJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.DropDownList ddlLocation;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblLocation;
		protected MultiListBox Rights1;
		
        private C.User user;
        
        
        /// <summary>
        /// View state is read and written through the DravaTor.Web.ViewState Decompress and
        /// Compress helpers instead of the default persister, so the two overrides must stay
        /// paired.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(this.Page); }
        protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(this.Page, viewState); }

		/// <summary>
		/// Relies on user being set in OnInit, which runs before Load. Record loading and button
		/// setup happen only on the first request. Captions, validators and the client script are
		/// rebuilt on every request, postbacks included.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights) C.Client.Close(Response);

			if (!Page.IsPostBack) {
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();

				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				C.ViewFields.JavaScript o = new C.ViewFields.JavaScript(C.QS.ID, conn);

				// Delete is offered only for a saved record (ID not 0) that is not flagged System.
				if (o.ID != 0 && !o.System)
					C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

				tbName.Text = o.Name;
				tbJavaScript.Text = o.Text;
				// Catches the Tab key (keyCode 9) in the script box and inserts four spaces via
				// ta_Insert. Returning false keeps focus inside the text area.
				tbJavaScript.Attributes["onkeydown"] = "if (event.keyCode == 9) { ta_Insert(this, '    '); return false; }";

				// A new field (ID 0) starts with the rights of the view page named in the query
				// string; an existing one keeps its own.
				Rights1.Selected = o.ID == 0 ? C.ViewPageInfo.LoadRights(C.QS.ViewPage, conn) : o.Rights;
                C.ViewFieldInfo.FillRightsControl(Rights1, conn);
                C.ViewFieldInfo.FillAdministration(o.ID, ddlLocation, user, conn);

				conn.Close();
				conn.Dispose();
			}

			lTitle.Text = C.ViewFields.Title.Html("JavaScript", user);

			C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
			C.Controls.Fill(rfvName, user.Dictionary[602]);

			C.Controls.Fill(lblRights, user.Dictionary[807], null);
            C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

			C.Validation.Setup(vs, user);

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            Client.JavaScript1(sb);
            C.Client.Images(sb, true, false, null, false, user);

			sb.Append(Client.Focus(tbName));
			// Defines the client lo() function, which marks the document ready and runs the resize
			// script for Table1.
			sb.Append("function lo() { docready = true; "); sb.Append(C.Client.Resize(Table1, false)); sb.Append(" }");
            
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();

			DomLib.Setup(Page);
		}

		protected override void OnInit(EventArgs e)
		{
			// Handlers are wired and user resolved here so that Page_Load and the click handlers,
			// which run later, can use them.
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;

			// The fourth tab shows only when editing an existing record. The three captions pair
			// by position with Table2, Table3 and Table4.
			Table4.Visible = C.QS.ID != 0;

			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[]{user.Dictionary[385], user.Dictionary[807], user.Dictionary[45]},
				new HtmlTable[]{Table2, Table3, Table4}, null);
		}

		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Writes the form into the record inside a transaction and returns its ID. Without admin
		/// rights or in demo mode it writes nothing and returns the query-string ID. o.Save returns
		/// the stored ID, so for a new record ID changes from 0 to the inserted one.
		/// </summary>
		private int Save()
		{
			int ID = C.QS.ID;

			if (!user.AdministratorRights || C.Sys.Demo) return ID;

            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			C.ViewFields.JavaScript o = new C.ViewFields.JavaScript(ID, conn);
            o.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
            o.Name = tbName.Text;
            o.Text = tbJavaScript.Text;
            o.Rights = Rights1.Selected;

			DbCommand cmd = new DbCommand(conn);
			cmd.Transaction = conn.BeginTransaction();

			try {
				ID = o.Save(cmd);

				cmd.Transaction.Commit();

                C.ViewFieldInfo.ClearCache(true, conn);
			} catch (Exception ex) {
				// Any failure rolls the transaction back before cmd.ThrowException reports it with
				// the connection.
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}

			cmd.Dispose();

			// Only newly created fields are passed to DragDrop.SaveNewViewField, using the ID
			// returned by o.Save.
			if (C.QS.ID == 0) C.DragDrop.SaveNewViewField(ID, user, conn);

			conn.Close();
			conn.Dispose();

			return ID;
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// If server validation fails, the page re-renders with the summary and nothing is
			// saved or closed.
			if (!DravaTor.C.Validation.Validate(Page, vs, vsjs)) return;

			if (user.AdministratorRights && !C.Sys.Demo) {
				Save();
				C.Client.RefreshOpener(Response, "main");
			}

			C.Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !C.Sys.Demo) {
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();

				MultipleDataSaver m = new MultipleDataSaver();
				// Deletion goes through a MultipleDataSaver that is executed right after. The
				// view-field and script caches are then cleared so later requests do not see the
				// removed field.
				C.ViewFieldInfo.Delete(C.QS.ID, null, false, m, conn);
                m.Execute(conn);

				C.ViewFieldInfo.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);

				conn.Close();
				conn.Dispose();

				C.Client.RefreshOpener(Response, "main");
			}

			C.Client.Close(Response);
		}
	}
}
