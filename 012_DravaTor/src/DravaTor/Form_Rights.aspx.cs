/*
 * Lets an administrator edit the owner rights of the form identified by FormInfo.QS. Page_Load
 * hides everything for non-administrators or when Sys.TitlePath returns an empty string. On first
 * load it fills the multi-list with all groups and users and preselects the form's current rights.
 * btSave_Click writes the selection with Rights.Save_Table inside one transaction and closes the
 * window.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class Form_Rights: Page
	{
		protected HtmlTable Table1;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table2;
		protected Label lblRights;
		protected MultiListBox Rights1;
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The assignment inside the condition stores the title path in lTitle as a side
			// effect. Because && short-circuits, that assignment is skipped for
			// non-administrators.
			Table1.Visible = C.User.Current.Administrator && (lTitle.Text = Sys.TitlePath()) != "";
			if (!Table1.Visible) return;

			if (!Page.IsPostBack)
			{
				btSave.Text = Dictionary.Save;
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
		
				Rights1.Available = Rights.GroupsUsers();
				Rights1.Selected = new FormInfo(FormInfo.QS, null).Rights;
				Rights1.DenySort = true;
			}

			// Runs on every request and puts the owner-right caption in front of the title path
			// stored above.
			lTitle.Text = C.ViewFields.Title.Html(Dictionary.Get("Vlastnické právo", "Owner right", "Eigentümerrecht", "Droit de propriétaire") + ": " + lTitle.Text, C.User.Current);
			
			lblRights.Text = Dictionary.Rights;
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {Dictionary.General}, new HtmlTable[] {Table2}, null);
		}
		
		///		<summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		///		</summary>
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (Sys.WebDemo) { Client.CloseWindow(); return; }

			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = trans;
			try
			{
				Rights.Save_Table(FormInfo.QS, Rights1.Selected, cmd);
				trans.Commit();
			}
			catch (Exception exc) { trans.Rollback(); cmd.Dispose(); conn.Close(); throw exc; }
			cmd.Dispose();
			
			conn.Close();
			
			Client.CloseWindow();
		}
	}
}
