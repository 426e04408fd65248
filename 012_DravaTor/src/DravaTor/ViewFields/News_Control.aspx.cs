/*
 * Edit page for an RDF/RSS news view field, with every action gated on administrator rights. On
 * first load it reads the field's name, URL, rights and location into the form; on every request
 * it localizes labels and builds the startup script. Saving writes the field in one transaction,
 * first creating a companion title when the field is new, then clears the view-field cache and
 * either registers the new entries or propagates a rename or rights change. Deleting queues the
 * removal in a batch saver, runs it and clears both caches.
 */
namespace DravaTor.ViewFields
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor;
	using DravaTor.C;
	using Client = DravaTor.C.Client;
	using Html = DravaTor.C.Html;
	using Portlets = DravaTor.C.Portlets;

	public class News_Control : Page
	{
		protected RequiredFieldValidator rfvName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected HtmlGenericControl lblName;
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table2;
		protected Literal lJavaScript;
		protected Literal lTitle;
		protected HtmlGenericControl lblRights;
		protected Label lblWait;
		protected Button btDelete;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected HtmlTable Table4;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected HtmlGenericControl lblUrl;
		protected TextBox tbUrl;
		protected RequiredFieldValidator rfvUrl;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.WebControls.DropDownList ddlLocation;
		protected HtmlGenericControl lblLocation;

		protected MultiListBox Rights1;
		/// <summary>
		/// Set in OnInit before the Load event, then read by Page_Load and both click handlers.
		/// </summary>
		private C.User user;

		/// <summary>
		/// View state is restored through Web.ViewState.Decompress, which must match the Compress
		/// call used when saving it.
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
			// Non-administrators get the window closed before any data is loaded.
			if(!user.AdministratorRights) Client.Close(Response);
			if(!Page.IsPostBack)
			{
				DbConnection dbc = new DbConnection(Conn.ConnectionString);
				dbc.Open();

				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// QS.ID of 0 means a new field, so news.ID stays 0 and the Delete button is never
				// activated; system fields also stay undeletable.
				C.ViewFields.News news = new C.ViewFields.News(QS.ID, dbc);
				if(news.ID != 0 && !news.System) Client.ActivateDelete(btDelete, user.Dictionary[177], user);
				tbName.Text = news.Name;
				tbUrl.Text = news.URL;
				// A new field starts with the rights of the view page named in the query string,
				// while an existing one shows its own.
				Rights1.Selected = (news.ID == 0 ? ViewPageInfo.LoadRights(QS.ViewPage, dbc) : news.Rights);
				ViewFieldInfo.FillRightsControl(Rights1, dbc);

				ViewFieldInfo.FillAdministration(news.ID, ddlLocation, user, dbc);

				dbc.Close();
				dbc.Dispose();
			}

			// These labels and the script below are set on every request, postbacks included.
			lTitle.Text = C.ViewFields.Title.Html("RDF/RSS News", user);
			C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), tbName);
			C.Controls.Fill(rfvName, user.Dictionary[602]);
			C.Controls.Fill(lblUrl, "RDF/RSS URL", tbUrl);

			C.Controls.Fill(lblRights, user.Dictionary[807], (Control)null);
			C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

			Validation.Setup(vs, user);

			System.Text.StringBuilder js = new System.Text.StringBuilder();
			Client.JavaScript1(js);
			Client.Images(js, true, false, null, false, user);
			js.Append(Client.Focus(tbName));
			// The generated lo function marks the document ready and resizes Table1.
			js.Append("function lo() { docready = true; ");
			js.Append(Client.Resize(Table1, false));
			js.Append(" }");
			Client.JavaScript2(js);
			lJavaScript.Text = js.ToString();

			DomLib.Setup(Page);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			// InitializeComponent runs before base.OnInit so the Load and Click handlers are wired
			// up first.
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
			// The third header section, Table5, is shown only when editing an existing field.
			Table5.Visible = (QS.ID != 0);
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {user.Dictionary[385], user.Dictionary[807], user.Dictionary[45]}, new HtmlTable[] {Table2, Table4, Table5}, null);
		}
		
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Returns the saved field's id, or QS.ID unchanged when nothing is written because the
		/// user is not an administrator or the site is in demo mode.
		/// </summary>
		private int Save()
		{
			int id = QS.ID;
			if(!user.AdministratorRights || Sys.Demo) return id;

			DbConnection dbc = new DbConnection(Conn.ConnectionString);
			dbc.Open();
			
			C.ViewFields.News news = new C.ViewFields.News(id, dbc);
			news.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);

			string oldName = news.Name;
			C.ViewFields.Title title = null;

			news.Name = tbName.Text;
			news.URL = tbUrl.Text;
			// The previous rights are kept so that a change can be detected after the save.
			System.Collections.ArrayList oldRights = news.Rights;
			news.Rights = Rights1.Selected;

			DbCommand dbcm = new DbCommand(dbc);
			dbcm.Transaction = dbc.BeginTransaction();
			try
			{
				// A new field also gets a title with style 1 in the same transaction, so either
				// both rows are committed or neither is.
				if(id == 0)
				{
					title = new C.ViewFields.Title(0, null);
					title.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
					title.Style = 1;
					title.Text = tbName.Text;
					title.Rights = Rights1.Selected;
					title.Save(dbcm);
				}

				// For a new field this replaces 0 with the id assigned by the save.
				id = news.Save(dbcm);
				dbcm.Transaction.Commit();

				ViewFieldInfo.ClearCache(true, dbc);
			}
			catch(Exception ex)
			{
				dbcm.Transaction.Rollback();
				dbcm.ThrowException(ex, dbc);
			}

			// Tested against QS.ID because id now holds the saved id; new entries register the
			// title first, then the news field.
			if(QS.ID == 0)
			{
				C.DragDrop.SaveNewViewField(title.ID, user, dbc);
				C.DragDrop.SaveNewViewField(id, user, dbc);
			}
			else
			{
				if(news.Name != oldName) Portlets.Rename(id, news.Name, "News", user, dbcm); 
				// The rights rebuild runs only when the old and new id lists differ.
				if(Rights.Ids(oldRights) != Rights.Ids(news.Rights)) new ViewFieldInfo2().RebuildRights();
			}

			dbcm.Dispose();
			dbc.Close();
			dbc.Dispose();
			return id;
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// On failed validation the handler returns and the window stays open.
			if(!Validation.Validate(Page, vs, vsjs)) return;
			if(user.AdministratorRights && !Sys.Demo)
			{
				Save();
				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if(user.AdministratorRights && !Sys.Demo)
			{
				DbConnection dbc = new DbConnection(Conn.ConnectionString);
				dbc.Open();

				MultipleDataSaver mds = new MultipleDataSaver();
				// Delete only queues its changes in mds; Execute applies them on this connection.
				ViewFieldInfo.Delete(QS.ID, null, false, mds, dbc);
				mds.Execute(dbc);
				
				ViewFieldInfo.ClearCache(true, dbc);
				Script.ClearCache(true, dbc);

				dbc.Close();
				dbc.Dispose();
				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}
	}
}
