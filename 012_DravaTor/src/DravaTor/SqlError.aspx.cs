/*
 * Error page that reloads the connection string into application state and shows the HTML-encoded
 * error text from the query string in a message container. A link to Default.aspx follows the
 * message.
 */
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
	public class SqlError : System.Web.UI.Page
	{
		protected Literal l;
		C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Application["ConnectionString"] is overwritten from Config\ConnectionString.txt
			// under the root path each time this page loads.
			Application["ConnectionString"] = C.Files.Read(System.Config.RootPath + "Config\\ConnectionString.txt");

			l.Text = Email.Message.Container(user.Join(" ", user.Dictionary[922], HttpUtility.HtmlEncode(Request.QueryString["error"])) + "<br><a href=Default.aspx>" + user.Join("", user.Dictionary[998], "...") + "</a>");
			
			DomLib.Setup(this.Page);		
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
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
