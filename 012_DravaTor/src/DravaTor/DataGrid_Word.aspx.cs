namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.Security;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using DravaTor.C;

	public class DataGrid_Word : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Literal lTitle;

		/// <summary>
		/// Query id comes from the "qid" query string value, parsed by Parser.ToInt32; it is read
		/// fresh on every access.
		/// </summary>
		private int nQID { get {
			return Parser.ToInt32(Request.QueryString["qid"]); }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Page.IsPostBack)
			{
				// Hidden field values and option captions are set only on the first request so
				// postbacks keep the values the user chose.
				// HfValue1 copies the opener's value itself on the first load (its Page_Load).
				chbAllData.Text= Dictionary.AllData;
				chbAllColumns.Text= Dictionary.AllColumns;

				Client.SetWaitButton(ToolbarTable, 0, btOK, lblWait);
			}

			// Title and options label are set on every request, including postbacks.
			lTitle.Text = C.ViewFields.Title.Html("Microsoft Word Export", C.User.Current);

			lblOptions.Text= Dictionary.Options;
		}
		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Header setup runs after base.OnInit, so the designer-declared controls it receives
			// are already wired.
			base.OnInit(e);

			//<Header>
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { Dictionary.General }, new HtmlTable[] { Table2 }, null);
			//</Header>		
		}		
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;

		/// <summary>
		/// The connection is opened before Word starts and closed after Word1 is disposed. An
		/// exception thrown while the connection opens is not caught here.
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e)
		{
			if (!chbAllData.Checked && !C.HfValue.Kept(HfValue1.Value)) return;
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();
			Word_COM Word1 = new Word_COM(conn);
			try
			{
				// The outer catch reports a failure to start Word as an application error. The
				// inner catch reports failures while building or sending the document with the
				// exception message only.
				Word1.InitCOM();
				try
				{
					Word1.Open(null);
					Word1.DataGrid_To_Word(nQID, 
						HfValue1.Value,
						chbAllData.Checked, 
						chbAllColumns.Checked);
					Word1.Save();
					// The download name is the "title" query string value plus ".doc"; the window
					// closes only if the flush succeeds.
					Word1.FlushInNewWindow(Request.QueryString["title"] + ".doc");
					Client.CloseWindow();
				}
				catch(Exception ex) { Client.Error(lblMessage.Text= ex.Message); }
			}
			catch(Exception ex) { Client.Error(lblMessage.Text= Dictionary.ApplicationError("Microsoft Word"), ex.Message); }
			// Runs after either catch, so Word and the connection are released on handled failures
			// too.
			Word1.Dispose();
			conn.Close();
			conn.Dispose();
		}
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Button btOK;
		protected System.Web.UI.WebControls.Label lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbAllData;
		protected System.Web.UI.WebControls.CheckBox chbAllColumns;
		protected HfValue HfValue1;
	}
}
