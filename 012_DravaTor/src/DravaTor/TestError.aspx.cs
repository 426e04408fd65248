using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web.Security;

namespace DravaTor
{
	/// <summary>
	/// Throws on every load so error handling and logging can be checked.
	/// </summary>
	public class TestError : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			throw new Exception("Test Error");
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///Required method for Designer support - do not modify
		///the contents of this method with the code editor.
		///</summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
