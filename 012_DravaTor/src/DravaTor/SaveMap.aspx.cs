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
	public class SaveMap : Page
	{
		private DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			int i = Parser.ToInt32(Request.QueryString["vf"]);
			if (i != 0 && Request.QueryString["zoom"] != null && Request.QueryString["lon"] != null && Request.QueryString["lat"] != null)
			{
    			DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				// Only the user who owns the saved view row may update it; the ID comes from the
				// query string, so this check guards against writing another user's row.
				if (user.ID == Data.ExecuteScalar2("SELECT userid FROM susers_vf WHERE id = " + i, conn))
				{
					DbCommand cmd = new DbCommand(conn);
					DataSaver ds = new DataSaver("susers_vf", i, cmd);
					// The zoom is kept in currentpageindex and "lon;lat" in search, reusing the
					// row's existing columns.
					ds.Add("currentpageindex", Parser.ToInt32(Request.QueryString["zoom"]));
					ds.Add("search", Request.QueryString["lon"] + ";" + Request.QueryString["lat"]);
					ds.Execute();
					cmd.Dispose();
				}
				conn.Close();
				conn.Dispose();
			}
			// "OK" is replied in every case, including a rejected or ignored request.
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
