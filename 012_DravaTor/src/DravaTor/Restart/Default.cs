/*
 * Restarts the web application, or only reloads styles, from a browser page. Administrators go
 * straight to Go; other users get a password form whose button compares the encrypted entry with
 * the stored restart password. Go writes a wait page and a timed script, and in full restart mode
 * creates or deletes a marker file in the bin folder, then ends the response.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Restart
{
	//==============================================================================
	// RESTART
	//==============================================================================

	public class Default : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tb;
		protected _Title title;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lPassword;
		protected System.Web.UI.WebControls.Literal lHelp;

		/// <summary>
		/// Set in OnInit, so Page_Load and the click handler can both use it.
		/// </summary>
		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Go ends the response, so administrators never see the password form set up below.
			if (user.AdministratorRights)
				Go();

			title.FillControl(user.Dictionary[799] /* Zopakovať operáciu */, 0, 0);
			title.SetUserMode();

			C.Controls.Fill(lPassword, user.Dictionary[725] /* Operáciu je potrebné potvrdiť heslom. */, tb);
			lHelp.Text = user.Dictionary[1001] /* Pôvodné heslo back officu. */ + Client.JavaScript(Client.Focus(tb));

			Client.ActivateClick(Client.Event.Set, tb, null, bt);
			// While waiting, the button's label changes and the button is disabled after 200 ms so
			// the click posts only once.
			bt.Attributes["onclick"] = "this.value = '" + user.Dictionary[734] /* Čakajte... */ + "'; this.style.width = '140px'; setTimeout('" + Client.ID(bt, true) + ".disabled = true;', 200);";

			DomLib.Setup(this.Page);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = C.User.Current;
		}

		private void InitializeComponent()
		{
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void bt_Click(object sender, System.EventArgs e)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			// The stored value is the encrypted password of company row 1, so the entry is
			// encrypted with the same key and IV before comparing; an empty entry is always
			// rejected.
			string s = Data.ExecuteScalar("SELECT restartpassword FROM scompanies WHERE id = 1", conn);
			conn.Close();
			conn.Dispose();

			if (tb.Text.Length != 0 && Security.Encrypt(tb.Text, C.Security.key_Password, C.Security.IV) == s)
				Go();
			else
				Client.Error(this.Page, user.Dictionary[486] /* Zadané heslo je chybné. */, lblMessage);
		}

		private void Go()
		{
			// BEGIN

			title.Visible = Table1.Visible = lblMessage.Visible = false;

			// Style loading below may fail without stopping the restart, because any exception is
			// ignored.
			Log.WriteToLogsDirectory("System", "Restarting NET Genium...");

			C.Moduls.CSS css = new C.Moduls.CSS(false);
			try
			{
				css.Load(null);
			}
			catch
			{ }

			System.Text.StringBuilder tmpStr = new System.Text.StringBuilder();
			string fileName;

			// Without a css parameter this is a full restart, and the browser is sent to the main
			// page; with it, only an info alert is shown and the window closes.
			if (Request.QueryString["css"] == null)
			{
				Client.Scripts(tmpStr);
				Client.JavaScript1(tmpStr);
				Client.Title(tmpStr, user.Dictionary[795] /* Prebieha reštart... NET Genium sa otvorí v novom okne. */, user);
				Client.JavaScript2(tmpStr);

				Response.Write(tmpStr.ToString());

				tmpStr = new System.Text.StringBuilder();
				tmpStr.Append("location = '../Default.aspx';");

				if (Sys.Demo != true)
				{
					// A change in the bin folder makes ASP.NET recycle the application, so the
					// marker file is deleted if present and created otherwise; demo mode skips
					// this.
					fileName = Config.RootPath + @"bin\Restart.txt";

					if (System.IO.File.Exists(fileName) == true)
						System.IO.File.Delete(fileName);
					else
						Files.Write(fileName, "");
				}
			}
			else
			{
				Client.Scripts(tmpStr);
				Client.JavaScript1(tmpStr);
				Client.Title(tmpStr, user.Dictionary[773] /* Prebieha css reštart... */, user);
				Client.JavaScript2(tmpStr);

				Response.Write(tmpStr.ToString());

				tmpStr = new System.Text.StringBuilder();
				tmpStr.Append(Client.Alert(user.Dictionary[141] /* Prebehlo. */, Client.Icon.Info) + " window.close();");
			}

			Response.Write( css.WaitPage(Config.Dots2Root,
				"<span style=\"position: absolute; top: 14px; left: 10px; font-family: " + CSS.FontFamily(null) + "; font-size: " + CSS.FontSize(null) + "; color: #333333;\">" + user.Dictionary[734] /* Čakajte... */ + "</span>") );

			// The script runs three seconds after the wait page loads, and Response.End stops any
			// further page processing.
			Response.Write(Client.JavaScript("function Default() { " + tmpStr.ToString() + " } setTimeout('Default();', 3000);"));
			Response.End();
		}
	}
}
