/*
 * An administrator page for editing how a form's action buttons behave. It covers hiding Save,
 * Delete and Back, allowing delete, the Save-and-new and Save-and-continue options, client
 * JavaScript for the page and for the Back and Delete actions, and the Deny flag beside each
 * scripted event. OnInit runs first and sets user, which every later method reads, then links the
 * header tabs to Table2 through Table5. On the first request Page_Load copies a FormInfo loaded
 * for QS.Form into the controls. Every request rebuilds the client lo() script and the row
 * visibility. Clicking Save writes the controls back through Save, may refresh the opener, then
 * calls Client.Close.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.Columns
{
	public class ActionButtons : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.CheckBox chbDenyOnBeforeSave;
		protected System.Web.UI.WebControls.CheckBox chbDenyOnBeforeDelete;
		protected System.Web.UI.WebControls.CheckBox chbDenyOnAfterSave;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Literal ljs;
		protected System.Web.UI.WebControls.Literal ljs2;
		protected System.Web.UI.WebControls.TextBox tb2;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.RadioButtonList rblButton;
		protected System.Web.UI.WebControls.TextBox tbButton;
		protected System.Web.UI.WebControls.Literal lOnBeforeSave;
		protected System.Web.UI.WebControls.Literal lOnAfterSave;
		protected System.Web.UI.WebControls.Literal lOnBeforeDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblButton;
		protected System.Web.UI.WebControls.CheckBox chbHideSave;
		protected System.Web.UI.WebControls.CheckBox chbHideDelete;
		protected System.Web.UI.WebControls.CheckBox chbSaveAndNew;
		protected System.Web.UI.WebControls.Literal lSaveAndNew;
		protected System.Web.UI.WebControls.CheckBox chbSaveAndContinueEditing;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnBeforeSave;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnAfterSave;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnBeforeDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblJavaScript2;
		protected System.Web.UI.WebControls.CheckBox chbDenyOnBeforeOpen;
		protected System.Web.UI.WebControls.Literal lOnBeforeOpen;
		protected System.Web.UI.WebControls.CheckBox chbDenyOnAfterOpen;
		protected System.Web.UI.WebControls.Literal lOnAfterOpen;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnBeforeOpen;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnAfterOpen;
		protected System.Web.UI.WebControls.CheckBox chbAllowDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
		protected System.Web.UI.WebControls.Literal lAllowDelete;
		protected System.Web.UI.WebControls.HyperLink hlOnAfterOpen;
		protected System.Web.UI.WebControls.HyperLink hlOnBeforeSave;
		protected System.Web.UI.WebControls.HyperLink hlOnAfterSave;
		protected System.Web.UI.WebControls.HyperLink hlOnBeforeOpen;
		protected System.Web.UI.WebControls.HyperLink hlOnBeforeDelete;
		protected System.Web.UI.WebControls.HyperLink hlOnAfterDelete;
		protected System.Web.UI.WebControls.CheckBox chbDenyOnAfterDelete;
		protected System.Web.UI.WebControls.Literal lOnAfterDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOnAfterDelete;
		protected System.Web.UI.WebControls.CheckBox chbHideBack;
		protected System.Web.UI.WebControls.Literal ljs3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblJavaScript;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblJavaScript3;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected ComboBox tb3;

		/// <summary>
		/// Set in OnInit from User.Current and read by Page_Load, Save and btSave_Click for the
		/// rights check and for every Dictionary caption, so none of them can run before OnInit.
		/// </summary>
		private User user;

		/// <summary>
		/// View state is read through Web.ViewState.Decompress and written through Compress in the
		/// next override, so the two must stay paired for postbacks to restore the controls.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Web.ViewState.Compress(Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The rights check runs on every request, postbacks included, before any database work
			// starts.
			if(!user.AdministratorRights)
			{
				Client.Close(Response);
			}
			
			// Controls are filled from the database only on the first request; on a postback they
			// keep the posted edits, which btSave_Click and Save then read, so reloading here
			// would overwrite them first.
			if(!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open(); 

				FormInfo form = new FormInfo(QS.Form, conn);

				// tb3 is an editable combo limited to 250 characters, with one preset whose value
				// is a confirm(...) call; its message is passed through Client.Text because it
				// sits inside single quotes.
				tb3.EditMode = true;
				tb3.TextBox.MaxLength = 250;
				tb3.Width = 210;
				tb3.Items.Add(new ListItem(user.Dictionary[1113], "confirm('" + Client.Text(String.Format(user.Dictionary[266], user.Dictionary[766])) + "', 'delete')"));

				chbHideSave.Text = String.Format(user.Dictionary[412], user.Dictionary[819]);
				chbHideSave.Checked = form.HideSave;

				chbHideDelete.Text = String.Format(user.Dictionary[412], user.Dictionary[250]);
				chbHideDelete.Checked = form.HideDelete;

				chbHideBack.Text = String.Format(user.Dictionary[412], user.Dictionary[91]);
				chbHideBack.Checked = form.HideBack;

				chbAllowDelete.Text = user.Dictionary[1080];
				chbAllowDelete.Checked = form.AllowDelete;

				chbSaveAndNew.Text = String.Format(user.Dictionary[878], user.Dictionary[821]);
				chbSaveAndNew.Checked = form.SaveAndNew; 

				chbSaveAndContinueEditing.Text = String.Format(user.Dictionary[878], user.Dictionary[820]);
				chbSaveAndContinueEditing.Checked = form.SaveAndContinueEditing; 

				// Item values "0" and "1" are the SaveAndNewType numbers that Save parses back
				// with Parser.ToInt32; value 1 is also the choice that shows row 6 of Table2.
				rblButton.Items.Add(new ListItem(user.Dictionary[821], 0.ToString()));
				rblButton.Items.Add(new ListItem(user.Dictionary[1019], 1.ToString()));
				DravaTor.C.Controls.rbl_SelectValue(rblButton, form.SaveAndNewType.ToString());

				tbButton.Text = form.SaveAndNewText;

				tb.Text = form.JavaScript;

				// Each FillScript call sets a hyperlink for one event type of this form; the Deny
				// checkbox beside it gets the same caption in every pair.
				Script2.FillScript(hlOnAfterOpen, true, form.ID, Script2.ItemTypes.OnAfterOpen, user, conn);
				chbDenyOnAfterOpen.Text = user.Dictionary[279];

				Script2.FillScript(hlOnBeforeSave, true, form.ID, Script2.ItemTypes.BeforeSave, user, conn);
				chbDenyOnBeforeSave.Text = user.Dictionary[279];

				Script2.FillScript(hlOnAfterSave, true, form.ID, Script2.ItemTypes.AfterSave, user, conn);
				chbDenyOnAfterSave.Text = user.Dictionary[279];

				Script2.FillScript(hlOnBeforeOpen, true, form.ID, Script2.ItemTypes.OnBeforeOpen, user, conn);
				chbDenyOnBeforeOpen.Text = user.Dictionary[279];

				Script2.FillScript(hlOnBeforeDelete, true, form.ID, Script2.ItemTypes.BeforeDelete, user, conn);
				chbDenyOnBeforeDelete.Text = user.Dictionary[279];

				Script2.FillScript(hlOnAfterDelete, true, form.ID, Script2.ItemTypes.AfterDelete, user, conn);
				chbDenyOnAfterDelete.Text = user.Dictionary[279];

				tb2.Text = form.JavaScript_Back;

				tb3.Value = form.JavaScript_Delete;

				btSave.Text = user.Dictionary[819];
				// Links btSave to lblWait inside ToolbarTable for the wait display.
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				chbDenyOnAfterOpen.Checked = form.DenyOnAfterOpen;
				chbDenyOnBeforeSave.Checked = form.DenyOnBeforeSave;
				chbDenyOnAfterSave.Checked = form.DenyOnAfterSave;
				chbDenyOnBeforeOpen.Checked = form.DenyOnBeforeOpen;
				chbDenyOnBeforeDelete.Checked = form.DenyOnBeforeDelete;
				chbDenyOnAfterDelete.Checked = form.DenyOnAfterDelete;

				// The connection is closed only here because the FillScript calls above all reuse
				// it.
				conn.Close();
				conn.Dispose();
			}

			// lo() is built on every request and toggles the same rows as the server code below,
			// so the page stays consistent as the user clicks. Rows 5 and 6 are fixed positions in
			// Table2 and Table3, so adding rows above them in the markup changes what is toggled
			// here and below. Example: with Save-and-new checked and button choice 1, both Table2
			// rows show; with choice 0, row 6 stays hidden.
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);
			sb.Append("function lo() { ");
			sb.Append("docready = true; var table2 = ");
			sb.Append(Client.ID(Table2));
			sb.Append("; table2.rows[5].style.display = jsDisplay(");
			sb.Append(Client.ID(chbSaveAndNew));
			sb.Append(".checked); ");
			sb.Append("table2.rows[6].style.display = jsDisplay(");
			sb.Append(Client.ID(chbSaveAndNew));
			sb.Append(".checked && ");
			sb.Append(DravaTor.C.Controls.rbl_Checked(rblButton, 1));
			sb.Append("); ");
			sb.Append("var table3 = ");
			sb.Append(Client.ID(Table3));
			sb.Append("; ");
			sb.Append("table3.rows[5].style.display = table3.rows[6].style.display = jsDisplay(");
			sb.Append(Client.ID(chbSaveAndNew));
			sb.Append(".checked); ");
			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();
			// Sets the same visibility on the server so the first render matches lo() before any
			// script runs; on a postback it uses the posted checkbox and radio values.
			DravaTor.C.Controls.SetDisplay(Table2.Rows[5].Style, chbSaveAndNew.Checked);
			DravaTor.C.Controls.SetDisplay(Table2.Rows[6].Style, chbSaveAndNew.Checked && rblButton.SelectedValue == 1.ToString());
			DravaTor.C.Controls.SetDisplay(Table3.Rows[5].Style, chbSaveAndNew.Checked);
			DravaTor.C.Controls.SetDisplay(Table3.Rows[6].Style, chbSaveAndNew.Checked);

			// Captions are set on every request, outside the IsPostBack block, so they come from
			// the current user's Dictionary each time the page renders.
			lTitle.Text = C.ViewFields.Title.Html("ActionButtons", user);
			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
			lSaveAndNew.Text = user.Dictionary[822];
			DravaTor.C.Controls.Fill(lblButton, user.Dictionary[117], rblButton);
			DravaTor.C.Controls.Fill(lblOnAfterOpen, "OnAfterOpen", hlOnAfterOpen);
			lOnAfterOpen.Text = user.Dictionary[685];
			DravaTor.C.Controls.Fill(lblJavaScript, "JavaScript", tb);
			DravaTor.C.Controls.Fill(lblOnBeforeSave, "OnBeforeSave", hlOnBeforeSave);
			lOnBeforeSave.Text = user.Dictionary[689];
			DravaTor.C.Controls.Fill(lblOnAfterSave, "OnAfterSave", hlOnAfterSave);
			lOnAfterSave.Text = user.Dictionary[686];
			DravaTor.C.Controls.Fill(lblOnBeforeOpen, "OnBeforeOpen", hlOnBeforeOpen);
			lOnBeforeOpen.Text = user.Dictionary[688];
			ljs.Text = user.Dictionary[826];
			ljs2.Text = user.Dictionary[93];
			ljs3.Text = user.Dictionary[1155];
			DravaTor.C.Controls.Fill(lblOnBeforeDelete, "OnBeforeDelete", hlOnBeforeDelete);
			lOnBeforeDelete.Text = user.Dictionary[687];
			DravaTor.C.Controls.Fill(lblOnAfterDelete, "OnAfterDelete", hlOnAfterDelete);
			lOnAfterDelete.Text = user.Dictionary[1145];
			DravaTor.C.Controls.Fill(lblJavaScript2, "JavaScript", tb2);
			lAllowDelete.Text = user.Dictionary[1081];
			DravaTor.C.Controls.Fill(lblJavaScript3, "JavaScript", tb3);
			DomLib.Setup(Page);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches the Click and Load handlers, and user is set before Load
		/// fires. HeaderTable.Init pairs its four captions, in order, with Table2, Table3, Table4
		/// and Table5.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] {user.Dictionary[385], user.Dictionary[819], user.Dictionary[250], user.Dictionary[91]}, new HtmlTable[] {Table2, Table3, Table4, Table5}, null);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btSave.Click += new EventHandler(btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Repeats the rights check and also skips writing when Sys.Demo is set. It reloads the
		/// form record, overwrites every edited field from the controls, saves through a DbCommand
		/// on the same connection, then calls FormInfo.ClearCache before closing the connection.
		/// </summary>
		private void Save()
		{
			if(!user.AdministratorRights || Sys.Demo)
			{
				return;
			}
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			FormInfo form = new FormInfo(QS.Form, conn);
			form.SaveAndNew = chbSaveAndNew.Checked;
			// A missing or non-numeric selection is handled by Parser.ToInt32; the radio list
			// itself only offers "0" and "1".
			form.SaveAndNewType = Parser.ToInt32(rblButton.SelectedValue);
			form.SaveAndNewText = tbButton.Text;
			form.SaveAndContinueEditing = chbSaveAndContinueEditing.Checked;
			form.JavaScript = tb.Text;
			form.JavaScript_Back = tb2.Text;
			form.JavaScript_Delete = tb3.Value;
			form.DenyOnAfterOpen = chbDenyOnAfterOpen.Checked;
			form.DenyOnBeforeSave = chbDenyOnBeforeSave.Checked;
			form.DenyOnAfterSave = chbDenyOnAfterSave.Checked;
			form.DenyOnBeforeOpen = chbDenyOnBeforeOpen.Checked;
			form.DenyOnBeforeDelete = chbDenyOnBeforeDelete.Checked;
			form.DenyOnAfterDelete = chbDenyOnAfterDelete.Checked;
			form.HideSave = chbHideSave.Checked;
			form.HideDelete = chbHideDelete.Checked;
			form.HideBack = chbHideBack.Checked;
			form.AllowDelete = chbAllowDelete.Checked;

			DbCommand cmd = new DbCommand(conn);
			form.Save(null, null, cmd);
			cmd.Dispose();
			FormInfo.ClearCache(true, conn);
			conn.Close();
			conn.Dispose();
		}

		/// <summary>
		/// The FormInfo is created before Save runs, and its fields are compared with the controls
		/// afterwards; any difference in the listed fields calls RefreshOpener. The Deny flags are
		/// not compared, so changing only those does not refresh the opener.
		/// </summary>
		private void btSave_Click(object sender, EventArgs e)
		{
			if(user.AdministratorRights && !Sys.Demo)
			{
				// Passes a null connection, unlike Save and Page_Load, which open their own.
				FormInfo form = new FormInfo(QS.Form, null);
				Save();
				if(form.HideSave != chbHideSave.Checked
				|| form.HideDelete != chbHideDelete.Checked 
				|| form.HideBack != chbHideBack.Checked 
				|| form.AllowDelete != chbAllowDelete.Checked 
				|| form.SaveAndNew != chbSaveAndNew.Checked 
				|| form.SaveAndNewType != Parser.ToInt32(rblButton.SelectedValue) 
				|| form.SaveAndNewText != tbButton.Text 
				|| form.SaveAndContinueEditing != chbSaveAndContinueEditing.Checked 
				|| form.JavaScript != tb.Text 
				|| form.JavaScript_Back != tb2.Text
				|| form.JavaScript_Delete != tb3.Value)
				{
					Client.RefreshOpener(Response, null);
				}
			}
			// Runs whether or not the user had rights or the site is in demo mode, so every click
			// ends in Client.Close.
			Client.Close(Response);
		}
	}
}
