/*
 * Lets an administrator restart the web application in two requests. The first shows a wait page
 * that reloads itself with a refresh parameter after five seconds. The second toggles a file in
 * bin and sends the browser back to the start page.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DravaTor.C;
using DravaTor.C.Moduls;

namespace DravaTor
{
///<summary>
///Restart
///</summary>
public class Restart : System.Web.UI.Page
{


	private void Page_Load(object sender, System.EventArgs e)
	{
		// In demo mode, or for non-administrators, it returns before writing anything.
		if (Sys.WebDemo) return;
		if (!C.User.Current.AdministratorRights) return;

		CSS oCSS = new CSS();	// CSS
		oCSS.LoadCurrent(null);

		string sTitle = "<span style=\"position: absolute; top: 14px; left: 10px; font-size: 10px; font-family: Verdana; color: #333333;\">" + Dictionary.PleaseWait + "</span>";
		string sResponse;
		// With no refresh parameter, only the wait page is sent, so the file change waits for the
		// second request.
		if (Request.QueryString["refresh"] == null) 
		{
			sResponse =
				oCSS.WaitPage(sTitle + Client.JavaScript(
					"function Default() { top.location = '" + Sys.Root + "Restart.aspx?refresh='; } " +
					"setTimeout('Default();', 5000);"));
		}
		else 
		{
			sResponse = oCSS.WaitPage(sTitle + Client.JavaScript(
				"top.location = '" + Sys.Root + "Default.aspx';"));

			string sRestartFile = Sys.RootPath + "bin\\Restart.txt";
			// Deleting or creating the file means every pass changes bin, whether or not the file
			// existed.
			if ( File.Exists(sRestartFile) ) File.Delete(sRestartFile); else Files.Write(sRestartFile, "");
		}

		// Clearing first drops any page markup, so only the wait page reaches the browser.
		Response.Clear();
		Response.Write(sResponse);
		Response.End();
	}

	#region Web Form Designer
	
	override protected void OnInit(EventArgs e)
	{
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
