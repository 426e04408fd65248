/*
 * Sets the browser title and, when Sys.QS_ID is non-zero, queues client-side onload script that
 * points the header, menu and main frames at matching pages. If the current user has ID 2 and the
 * request carries an authenticated identity with a non-empty name, C.User.Login is called with
 * that name first.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Xsl;
using System.Data.SqlClient;

using DravaTor.C;

namespace DravaTor
{
	public class _Default : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal lJavaScript;
		private void Page_Load(object sender, System.EventArgs e)
		{
			lJavaScript.Text = Client.Title(Sys.Name2 + " - NET Genium");

			if (C.User.Current.ID == 2 && User.Identity.IsAuthenticated && User.Identity.Name != "") 
				C.User.Login(null, null, User.Identity.Name);

			// Header and menu targets are chosen in this order: the app group from the query
			// string, else the view page's app group and app, else the first row returned by
			// AppGroupInfo.Get. With no rows, those two frames are left alone. The main frame
			// always gets Form.aspx with the whole query string, and RegisterEvents writes the
			// queued script into lJavaScript.
			if (Sys.QS_ID != 0)
			{		
				Client.ResetEvents();

				if (AppGroupInfo.QS != 0)
				{
					Client.OnLoad += "header.location = 'Header.aspx?appgroup=" + AppGroupInfo.QS + "&refresh=';";
					Client.OnLoad += "menu.location = 'Apps.aspx?appgroup=" + AppGroupInfo.QS + "&refresh=';";
				}
				else if (ViewPageInfo.QS != 0)
				{
					ViewPageInfo vpi = new ViewPageInfo(ViewPageInfo.QS, null);
					Client.OnLoad += "header.location = 'Header.aspx?appgroup=" + vpi.AppInfo.AppGroupInfo.ID + "&refresh=';";
					Client.OnLoad += "menu.location = 'Apps.aspx?appgroup=" + vpi.AppInfo.AppGroupInfo.ID + "&app=" + vpi.AppInfo.ID + "&viewpage=" + vpi.ID + "&refresh=';";
				}
				else 
				{
					DataTable dt = AppGroupInfo.Get(null);
					if (AppGroupInfo.QS == 0 && dt.Rows.Count != 0)
					{
						Client.OnLoad += "header.location = 'Header.aspx?appgroup=" + dt.Rows[0]["id"] + "&refresh=';";
						Client.OnLoad += "menu.location = 'Apps.aspx?appgroup=" + dt.Rows[0]["id"] + "&refresh=';";
					}
				}
				Client.OnLoad += "main.location = 'Form.aspx?" + Client.FormatJS(Request.QueryString.ToString()) + "&refresh=';";

				Client.RegisterEvents(lJavaScript);
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}		
		#endregion
	}
}
