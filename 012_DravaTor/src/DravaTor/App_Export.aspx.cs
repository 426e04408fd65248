/*
 * An administrator page that exports the app named in the query string and sends it as a download.
 * On the first request it sets the option labels, and on every request it rebuilds the header and
 * the client script. The export button opens a connection and calls AppExport.App with the
 * checkbox choices. It then disposes the returned DataSet and flushes the resulting file as
 * "<translated app name>.nga".
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using DravaTor.C;

namespace DravaTor {
	public class App_Export : System.Web.UI.Page {

		// control declaration

		protected HtmlTable Table1, Table2;

		protected Label lblWait;
		protected CheckBox chbFiles, chbData;
		protected CheckBox chbSystem, chbPartOfSystem;

		protected Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected Button btExport;
		protected HtmlGenericControl lblOptions;
		protected Literal lJavaScript;
		
		// declaration
		
		private C.User user;

		// page load code

		private void Page_Load(object sender, System.EventArgs e) {
			// Non-administrators get Client.Close on the response before any control is filled.
			if (!this.user.AdministratorRights) C.Client.Close(this.Response);

			if (!this.Page.IsPostBack) {
				this.chbData.Text = user.Dictionary[447];
				// Client-side, unchecking the data box disables the files box, and checking it
				// enables it again.
				this.chbData.Attributes["onclick"] = C.Client.ID(this.chbFiles) + ".disabled = !this.checked;";
				this.chbFiles.Text = user.Dictionary[446];

				this.btExport.Text = user.Dictionary[332];
				C.Client.SetWaitButton(this.ToolbarTable, 0, this.btExport, this.lblWait, user);
				
				// In this chained assignment, rows 2 and 3 take the C.Sys.Developer value as their
				// visibility, and the same value decides whether their checkbox labels are set.
				if (this.Table2.Rows[2].Visible = this.Table2.Rows[3].Visible = C.Sys.Developer) {
					this.chbSystem.Text = user.Dictionary[958];
					this.chbPartOfSystem.Text = user.Dictionary[724];
				}
			}

			// header
			
			this.lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[333], user);
			C.Controls.Fill(this.lblOptions, user.Dictionary[705]);
		
			// java script

			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);

			// The emitted lo function sets docready and runs the resize script for Table1.
			s.Append("function lo() { docready = true; ");
			s.Append(C.Client.Resize(this.Table1, false));
			s.Append(" }");

			Client.JavaScript2(s);

			this.lJavaScript.Text = s.ToString();

			DomLib.Setup(this.Page);
		}

		#region Web Form Designer generated code

		protected override void OnInit(EventArgs e) {
			InitializeComponent();

			base.OnInit(e);
			
			// user is set in OnInit, so HeaderTable.Init, Page_Load and the click handler all see
			// it.
			this.user = C.User.Current;
			C.HeaderTable.Init(this.Table1, this.HeaderTable, this.hfHeader, this.lblHeaderJavaScript,
				new string[] {user.Dictionary[385]}, new HtmlTable[] {this.Table2});
		}

		private void InitializeComponent() {
			this.btExport.Click += new System.EventHandler(this.btExport_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btExport_Click(object sender, System.EventArgs e) {
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			
			C.AppInfo appinfo = new C.AppInfo(C.QS.App, conn);
			DataSet ds;

			// The DataSet returned through the out parameter is not used further here and is
			// disposed as soon as the call returns.
			string file = C.AppExport.App(appinfo.ID, this.chbData.Checked, this.chbFiles.Checked,
				false, chbSystem.Checked, chbPartOfSystem.Checked, System.Config.RootPath,
				this.user.Language, C.Sys.Language, out ds, conn);

			foreach (DataTable dt in ds.Tables) dt.Dispose();
			ds.Dispose(); ds = null;

			// The download name is the app's translated name plus the ".nga" extension.
			C.Attachment.Flush(this.Page, file, user.Translate(appinfo.Name)+".nga", conn);
		}

		#endregion
	}
}
