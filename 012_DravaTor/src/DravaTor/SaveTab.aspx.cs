using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
	public class SaveTab : Page
	{
		private DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// User ID 0 is skipped, and so is a viewpage of 0 or one that does not parse.
			if (user.ID != 0)
			{
				int i = Parser.ToInt32(Request.QueryString["viewpage"]);
				if (i != 0 && Request.QueryString["tab"] != null)
				{
    				DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					Scroll.Save_ViewPage(Parser.ToInt32(Request.QueryString["tab"]), i, user, conn);
					conn.Close();
					conn.Dispose();
				}
			}
			// The reply is always "OK", so the client cannot tell whether anything was saved.
			Html.FlushAjaxContent("OK");
		}
	
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
  	}
}
