/*
 * Admin-only form that edits an application group's name and image. On first load, Page_Load reads
 * the group identified by C.AppGroupInfo.QS. A nonzero ID fills the name box and the file control
 * under an edit title, and zero shows a new-group title. Labels, the rendered title and the focus
 * script are set again on every request. btSave_Click copies the inputs onto a reloaded group,
 * saves it in one transaction, refreshes the opener's "header" frame and closes the window.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.VisualBasic;
namespace DravaTor
{
	public class AppGroup_Edit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected File_Control File1;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Label lblImage;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitleText;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The assignment both hides the form table for non-administrators and ends the method
			// for them, so no control below gets filled.
			if (! (Table1.Visible = C.User.Current.Administrator)) return; // admin

			if (! Page.IsPostBack)
			{
				C.Client.ActivateClick(tbName, btSave);
				btSave.Text = C.Dictionary.Save;
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
				
				C.AppGroupInfo group = new C.AppGroupInfo(C.AppGroupInfo.QS, null);
				// ID 0 is the new-group case; any other ID edits an existing group.
				if (group.ID != 0)
				{	// edit
					lTitleText.Text = C.Dictionary.Get("Upravit aplikační skupinu", "Edit application group", "Rubrik bearbeiten", "Editer groupe d'application");
					tbName.Text = group.Name;
					File1.SetValue(group.Image);
				}
				else
				{	// new
					lTitleText.Text = C.Dictionary.Get("Nová aplikační skupina", "New application group", "Neue Rubrik", "Nouveau groupe d'application");
				}
			}

			// This runs on postbacks too, so the title is rebuilt each time from the text
			// lTitleText received on the first load.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);
			lblName.Text = rfvName.ErrorMessage = C.Dictionary.Name;
			lblImage.Text = C.Dictionary.Get("Obrázek", "Image", "Bild", "Image");
			ValidationSummary1.HeaderText = C.Dictionary.GetValidationSummary();
			lJavaScript.Text = C.Client.Focus(tbName);
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { C.Dictionary.General}, new HtmlTable[]{Table2}, null);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// The check is repeated because the click handler still runs after Page_Load has
			// returned early.
			if (! C.User.Current.Administrator) return; // admin
			// In web demo mode nothing is written and the window just closes.
			if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }

			SqlConnection conn = new SqlConnection(C.Conn.ConnectionString);
			conn.Open();

			// The group is loaded again on the open connection because the object from the first
			// load does not exist in this request.
			C.AppGroupInfo group = new C.AppGroupInfo(C.AppGroupInfo.QS, conn);
			group.Name = tbName.Text;
			group.Image = File1.GetValue();

			// The transaction begins only after the inputs are copied, so group.Save is the only
			// work inside it.
			SqlTransaction tran = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = tran;

			try
			{
				group.Save(cmd);
				tran.Commit();
			}
			catch (Exception Ex)
			{ 
				// On failure the transaction is rolled back and the command and connection are
				// released before rethrowing, so the opener refresh and close below never run.
				tran.Rollback();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
				throw Ex; 
			}
			
			cmd.Dispose();

			conn.Close();
			conn.Dispose();

			// This is reached only after a successful commit.
			C.Client.RefreshOpener("header");
			C.Client.CloseWindow();
		}
}
}
