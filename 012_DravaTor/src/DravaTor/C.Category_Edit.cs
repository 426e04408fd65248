/*
 * Admin-only form that creates or renames a category. On first load it reads the category
 * identified by C.CategoryInfo.QS, fills the name box when the ID is nonzero and chooses an edit
 * or new title accordingly. Saving loads the category on an open connection, sets its name and
 * saves it in a transaction. On success it redirects the opener to the view-pages list of the
 * category's application and group, then closes the window. The title, label text, validation
 * header and focus script are rebuilt on every request.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.VisualBasic;
namespace DravaTor
{
	public class Category_Edit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Assigning Visible inside the test hides the form from non-administrators and stops
			// loading for them in one step.
			if (! (Table1.Visible = C.User.Current.Administrator)) return; // admin

			if (! Page.IsPostBack)
			{
				btSave.Text = C.Dictionary.Save;
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				C.CategoryInfo category = new C.CategoryInfo(C.CategoryInfo.QS, null);
				
				// A nonzero ID means an existing category whose name is shown for editing; ID 0
				// leaves the box empty for a new one.
				if (category.ID != 0)
				{	// edit
					lTitleText.Text = C.Dictionary.Get("Upravit kategorii", "Edit category", "Kategorie bearbeiten", "Editer catégorie");
					tbName.Text = category.Name;
				}
				else
				{	// new
					lTitleText.Text = C.Dictionary.Get("Nová kategorie", "New category", "Neue Kategorie", "Nouvelle catégorie");
				}
			}

			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);
			lblName.Text = rfvName.ErrorMessage = C.Dictionary.Name;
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
			// Page_Load returning early does not stop the click event, so the admin check is
			// needed again here.
			if (! C.User.Current.Administrator) return; // admin
			// Web demo mode saves nothing and only closes the window.
			if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }

			SqlConnection conn = new SqlConnection(C.Conn.ConnectionString);
			conn.Open();

			int categoryID = C.CategoryInfo.QS;
			// The category is reloaded from the database in this request, and only its name is
			// overwritten from the form.
			C.CategoryInfo category = new C.CategoryInfo(categoryID, conn);
			category.Name = tbName.Text;

			SqlTransaction tran = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = tran;
			
			try
			{
				category.Save(cmd);
				tran.Commit();
			}
			catch (Exception Ex)
			{ 
				// After rollback the command and connection are released and the exception is
				// rethrown, so no redirect happens for a failed save.
				tran.Rollback();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
				throw Ex; 
			}
			
			cmd.Dispose();
			
			// The category is reloaded by its saved ID to reach its application and group
			// for the redirect.
			category = new C.CategoryInfo(category.ID, conn);

			// For example, category 12 in application 4 of group 2 gives
			// "Apps.aspx?appgroup=2&app=4&category=12&type=viewpages".
			C.Client.RedirectOpener("Apps.aspx?appgroup=" + category.AppInfo.AppGroupInfo.ID + "&app=" + category.AppInfo.ID + "&category=" + category.ID + "&type=viewpages");
			C.Client.CloseWindow();
			
			// The connection is closed only here because the reload above still needed it.
			conn.Close();
			conn.Dispose();
		}
	}
}
