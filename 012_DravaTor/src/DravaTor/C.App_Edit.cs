/*
 * Admin-only form that creates an application or edits its name and application group. On first
 * load the application comes from C.AppInfo.QS. An existing application gets a drop-down of all
 * groups with its own group selected. A new one gets only the group ID C.AppGroupInfo.QS as the
 * single choice. Saving applies the chosen group, type 0 and the name inside a transaction,
 * reloads the application by the ID that Save returns, redirects the opener's frames and closes
 * the window.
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
	public class App_Edit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Label lblAppGroup;
		protected System.Web.UI.WebControls.DropDownList ddlAppGroup;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators get a hidden form and nothing else on this page is set up.
			if (! (Table1.Visible = C.User.Current.Administrator)) return; // admin

			if (! Page.IsPostBack)
			{
				C.Client.ActivateClick(tbName, btSave);
				btSave.Text = C.Dictionary.Save;
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
				
				C.AppInfo app = new C.AppInfo(C.AppInfo.QS, null);
				
				if (app.ID != 0)
				{	// edit
					lTitleText.Text = C.Dictionary.EditApplication;
					// ddl_Fill receives the current group ID as the value to select and the full
					// group list from C.AppGroupInfo.Get.
					C.Controls.ddl_Fill(ddlAppGroup, app.AppGroupInfo.ID.ToString(), C.AppGroupInfo.Get(null));
					tbName.Text = app.Name;
				}
				else
				{	// new
					lTitleText.Text = C.Dictionary.NewApplication;
					// A new application stays in the group it was opened from: the single item,
					// for example "7", serves as both text and value, and btSave_Click parses it
					// back to 7.
					ddlAppGroup.Items.Add(C.AppGroupInfo.QS.ToString());
				}
				// The group row, the first row of Table2, shows only when editing an existing
				// application that is not a system one, so new and system applications keep their
				// group fixed.
				Table2.Rows[0].Visible = C.AppInfo.QS != 0 && ! app.System;
			}

			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);
			lblAppGroup.Text = C.Dictionary.ApplicationGroup;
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
			if (! C.User.Current.Administrator) return; // admin
			if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }

			SqlConnection conn = new SqlConnection(C.Conn.ConnectionString);
			conn.Open();

			int appID = C.AppInfo.QS;
			C.AppInfo app = new C.AppInfo(appID, conn);
			// The group is recorded before it is changed so that a move to another group can be
			// detected after saving.
			int originalAppGroup = app.AppGroupInfo.ID;
			app.AppGroup = C.Parser.ToInt32(ddlAppGroup.SelectedValue);
			// This form always writes type 0.
			app.Type = 0;
			app.Name = tbName.Text;

			SqlTransaction tran = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = tran;
			
			try
			{
				// Save's return value replaces appID, so a new application (QS 0) gets its created
				// ID here for the reload and the redirects.
				appID = app.Save(cmd);
				tran.Commit();
			}
			catch (Exception Ex)
			{ 
				tran.Rollback();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
				throw Ex; 
			}
			
			cmd.Dispose();
			
			// The reload makes AppGroupInfo reflect the saved group instead of the original one.
			app = new C.AppInfo(appID, conn);
			
			// For example, an application moved from group 3 to group 5 sends the header frame to
			// appgroup=5 with refresh. A new application (QS 0) never triggers this.
			if (C.AppInfo.QS != 0 && originalAppGroup != app.AppGroupInfo.ID)
				C.Client.RedirectOpener("header", "Header.aspx?appgroup=" + app.AppGroupInfo.ID + "&refresh=");
			// The opener always goes to the saved application's tools view in its current group.
			C.Client.RedirectOpener("Apps.aspx?appgroup=" + app.AppGroupInfo.ID + "&app=" + app.ID + "&type=tools");

			C.Client.CloseWindow();

			conn.Close();
			conn.Dispose();
		}
	}
}
