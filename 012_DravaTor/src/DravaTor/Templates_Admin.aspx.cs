/*
 * Administrator page for the template files kept in the Templates folder under the root path.
 * Update binds the list from C.Template.Get to the grid. It then collects from the database every
 * template name referenced by columns or view fields and marks unreferenced files with a help
 * icon. Grid item commands delete a file and uploads save one; each is followed by Update so the
 * grid matches the folder, and file errors are shown in lblMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web.Security;
using DravaTor.C;

namespace DravaTor
{
	public class Templates_Admin : System.Web.UI.Page
	{
		protected HtmlInputFile file;
		protected HtmlGenericControl lbl2;
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected HtmlTable Table2;
		protected HtmlInputHidden hfHeader;
		protected Label lblWait;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected HtmlTable ToolbarTable;
		protected HtmlTable Table3;
		protected HtmlTable Table1;
		protected Label lblEmpty;
		protected Label lblMessage;
		protected Button btOK;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Button btUpload;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected HtmlTable TableButtons;
		C.User user;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
				C.Client.Close(Response);
			
			if (!Page.IsPostBack)
			{
				lblEmpty.Text = Html.InNobr(user.Dictionary[676]);
				
				C.Client.SetWaitButton(ToolbarTable, 0, file, lUpload, btUpload, lblWait, user);
				C.Client.SetWaitButton(ToolbarTable, 0, btUpload, lblWait, user);

				// The form gets multipart encoding so the browser sends the chosen file's content
				// with the postback.
				foreach (Control c in this.Page.Controls)
					if (c is HtmlForm)
					{
						HtmlForm f = (HtmlForm)c;
						f.Enctype = "multipart/form-data";
					}

				Update();
			}

			lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[756], user);
			
			C.Controls.Fill(lbl2, user.Dictionary[42] + ":&nbsp;", file);

			btOK.Attributes["onclick"] = "window.close(); return false;";
			
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			sb.Append("function lo() { docready = true; ");
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			DomLib.Setup(this.Page);
		}

		void Update()
		{
			ArrayList al = C.Template.Get();

			dg.DataSource = al;
			dg.DataBind();

			lblEmpty.Visible = al.Count == 0;

			// With no grid rows there is nothing to annotate, so the database is not opened.
			if (dg.Items.Count == 0)
				return;
			
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			ArrayList alUsed = new ArrayList();

			DataTable dt = Data.Get("SELECT printtemplate FROM scolumns WHERE NOT printtemplate IS NULL AND NOT printtemplate = '' GROUP BY printtemplate", conn);
			foreach (DataRow dr in dt.Rows)
				alUsed.Add(dr[0].ToString().ToLower());
			
			// A File column's val may hold several names separated by tab characters, so each one
			// counts as used.
			dt = Data.Get("SELECT val FROM scolumns WHERE type = 'File'", conn);
			foreach (DataRow dr in dt.Rows)
				if (dr[0].ToString().Length != 0)
				{
					string[] sa = dr[0].ToString().ToLower().Split(Convert.ToChar(9));
					foreach (string s in sa) alUsed.Add(s);
				}
			
			dt = Data.Get("SELECT printtemplate FROM sviewfields WHERE NOT printtemplate IS NULL AND NOT printtemplate = '' GROUP BY printtemplate", conn);
			foreach (DataRow dr in dt.Rows)
				alUsed.Add(dr[0].ToString().ToLower());
			
			dt.Dispose(); dt = null;

			conn.Close(); conn.Dispose();

			// Names are compared in lower case, so a file invoice.DOC matches a reference to
			// Invoice.doc. Index i walks al and dg.Items together, which relies on the grid having
			// one row per list entry in the same order.
			for (int i = 0; i < al.Count; i++)
			{
				string name = al[i].ToString();
				Literal l = (Literal)dg.Items[i].FindControl("l");
				if (!alUsed.Contains(name.ToLower()))
					l.Text += C.ToolTip.HelpIcon(user.Dictionary[1008], "help", null);
				
				// Each delete button gets its tooltip and a confirmation text through
				// ActivateDelete.
				ImageButton ib = (ImageButton)dg.Items[i].FindControl("d");
				ib.ToolTip = user.Dictionary[273];
				C.Client.ActivateDelete(ib, user.Dictionary[968], user);
			}
		}
		
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;

			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, TableButtons);
		}
		
		/// <summary>
		///Required method for Designer support - do not modify
		///the contents of this method with the code editor.
		///</summary>
		private void InitializeComponent()
		{
			dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(dg_ItemCommand);
			btUpload.Click += new System.EventHandler(btUpload_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Every item command is handled as a delete of the file named by its CommandArgument,
		/// relative to the Templates folder.
		/// </summary>
		void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (!user.AdministratorRights || C.Sys.Demo)
				C.Client.Close(Response);

			try
			{
				System.IO.File.Delete(System.Config.RootPath + "Templates\\" + e.CommandArgument);
				Update();
			}
			catch (Exception ex)
			{
				// If the delete throws, Update is skipped and only the message is shown.
				C.Client.Error(this.Page, ex.Message, lblMessage);
			}
		}

		void btUpload_Click(object sender, EventArgs e)
		{
			if (!user.AdministratorRights || C.Sys.Demo)
				C.Client.Close(Response);

			// An empty or missing upload closes the window instead of saving.
			if (file.PostedFile != null && file.PostedFile.ContentLength != 0)
			{
				try
				{
					// Path.GetFileName drops any directory part the browser sent, so the file is
					// stored directly in Templates under its own name.
					file.PostedFile.SaveAs(System.Config.RootPath + "Templates\\" + System.IO.Path.GetFileName(file.PostedFile.FileName));
					Update();
				}
				catch (Exception ex)
				{
					C.Client.Error(this.Page, ex.Message, lblMessage);
				}
			}
			else
				C.Client.Close(Response);
		}
	}
}
