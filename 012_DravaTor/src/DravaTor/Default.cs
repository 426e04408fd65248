/*
 * Builds the top-level frameset with header, menu and main frames and decides what each loads
 * first. It may log the user in first: by the authenticated Windows identity when user.ID is 2, or
 * from credentials decrypted from C.Security.QueryString. When QS.ID is set, onload script points
 * header and menu at an application group and main at Form.aspx with the current query string. The
 * group comes from QS.AppGroup, from QS.ViewPage's app, or from AppGroupInfo.Get_ID. With only
 * QS.ViewPage set, header and menu go to that page's group and app. Frame sizes come from
 * CSS.HeaderHeight and CSS.MenuWidth.
 */
using System;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class Default : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal l, title, frameset;
		void Page_Load(object sender, System.EventArgs e)
		{
			User user = C.User.Current;

			title.Text = Html.FormatTitle(user);

			// The header frame's start page; it is switched to __Blank.htm whenever onload script
			// sets the frame locations itself.
			string s = "Header.aspx";

			// overi, jestli je pristup za login z certifikatu
			if (user.ID == 2 && Page.User.Identity.IsAuthenticated && Page.User.Identity.Name != "")
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				string err = C.User.LoginByAccount(Page.User.Identity.Name, user, conn);
				// A result starting with "OK\r\n" means success; the rest is script emitted into
				// l. Clearing err means only failures reach the log.
				if (err.StartsWith("OK\r\n"))
				{
					l.Text = Client.JavaScript(err.Substring(4));
					err = "";
				}
				conn.Close();
				conn.Dispose();
				if (err.Length != 0)
					Log.WriteToLogsDirectory("System", "NET Genium was unable to login" +
						" authenticated user " + Page.User.Identity.Name + " * Authentication type " +
						Page.User.Identity.AuthenticationType);
			}
			else if (C.Security.QueryString != "")
			{
				try
				{
					string Ident = Security.Decrypt(C.Security.QueryString, C.Security.key_Credentials, C.Security.IV);
					// Ident[0] = username
					// Ident[1] = password
					string[] i = Ident.Split('\t');
					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					C.User.Login(i[0], i[1], true, true, user, conn);
					conn.Close();
					conn.Dispose();
					
					// After login, the page reloads itself without the credentials so the user's
					// new state applies.
					Response.Redirect("Default.aspx");
				}
				catch {}
			}

			if (QS.ID != 0)
			{
				ClientEvents evt = new ClientEvents();

				// ViewPage je definovana v QS.AppGroup
				if (QS.AppGroup != 0)
				{
					evt.OnLoad.Append("header.location = 'Header.aspx?appgroup=");
					evt.OnLoad.Append(QS.AppGroup);
					evt.OnLoad.Append("&refresh=';");

					evt.OnLoad.Append("menu.location = 'Apps.aspx?appgroup=");
					evt.OnLoad.Append(QS.AppGroup);
					evt.OnLoad.Append("&refresh=';");
				}
				// ViewPage je definovana v QS.ViewPage
				else if (QS.ViewPage != 0)
				{
					ViewPageInfo qsViewPage = new ViewPageInfo(QS.ViewPage, null);

					evt.OnLoad.Append("header.location = 'Header.aspx?appgroup=");
					evt.OnLoad.Append(qsViewPage.AppInfo.AppGroupInfo.ID);
					evt.OnLoad.Append("&refresh=';");

					evt.OnLoad.Append("menu.location = 'Apps.aspx?appgroup=");
					evt.OnLoad.Append(qsViewPage.AppInfo.AppGroupInfo.ID);
					evt.OnLoad.Append("&app=");
					evt.OnLoad.Append(qsViewPage.AppInfo.ID);
					evt.OnLoad.Append("&viewpage=");
					evt.OnLoad.Append(qsViewPage.ID);
					evt.OnLoad.Append("&refresh=';");
				}
				else
				{
					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					string appgroup = AppGroupInfo.Get_ID(true, user, conn);
					conn.Close();
					conn.Dispose();
					// bylo odeslano na Default.aspx bez parametru
					if (QS.AppGroup == 0 && appgroup.Length != 0)
					{
						evt.OnLoad.Append("header.location = 'Header.aspx?appgroup=");
						evt.OnLoad.Append(appgroup);
						evt.OnLoad.Append("&refresh=';");

						evt.OnLoad.Append("menu.location = 'Apps.aspx?appgroup=");
						evt.OnLoad.Append(appgroup);
						evt.OnLoad.Append("&refresh=';");
					}
					else
					{
						evt.OnLoad.Append("header.location = 'Header.aspx?refresh=';");
						evt.OnLoad.Append("menu.location = 'Apps.aspx?refresh=';");
					}
				}

				evt.OnLoad.Append("main.location = 'Form.aspx?");
				// Backslash, apostrophe and < are percent-encoded so the query string can sit
				// inside the single-quoted script string.
				evt.OnLoad.Append(Request.QueryString.ToString().Replace("\\", "%5C").Replace("'", "%27").Replace("<", "%3C"));
				evt.OnLoad.Append("&refresh=';");
				evt.Register(l);

				s = "__Blank.htm";
			}
			else if (QS.ViewPage != 0)
			{
				ClientEvents evt = new ClientEvents();
				ViewPageInfo qsViewPage = new ViewPageInfo(QS.ViewPage, null);

				evt.OnLoad.Append("header.location = 'Header.aspx?appgroup=");
				evt.OnLoad.Append(qsViewPage.AppInfo.AppGroupInfo.ID);
				evt.OnLoad.Append("&refresh=';");

				evt.OnLoad.Append("menu.location = 'Apps.aspx?appgroup=");
				evt.OnLoad.Append(qsViewPage.AppInfo.AppGroupInfo.ID);
				evt.OnLoad.Append("&app=");
				evt.OnLoad.Append(qsViewPage.AppInfo.ID);
				evt.OnLoad.Append("&viewpage=");
				evt.OnLoad.Append(qsViewPage.ID);
				// This branch sets no main location and no refresh flag, so main stays on
				// __Blank.htm.
				evt.OnLoad.Append("';");

				evt.Register(l);

				s = "__Blank.htm";
			}

			string[] hh = CSS.HeaderHeight(null);
			StringBuilder sb = new StringBuilder();
			sb.Append("<frameset frameSpacing=\"0\" rows=\"");
			// The first row's height is the sum of the four header heights, e.g. 40, 20, 0 and 10
			// give "70,91%".
			sb.Append(Parser.ToInt32(hh[0]) + Parser.ToInt32(hh[1]) + Parser.ToInt32(hh[2]) + Parser.ToInt32(hh[3]));
			// Leaving the frameset loads Logout.aspx.
			sb.Append(",91%\" frameBorder=\"0\" onunload=\"loadUrl('Logout.aspx');\">\r\n");

			// klasicky layout header, menu, main
			sb.Append("<frame name=\"header\" src=\"");
			sb.Append(s);
			sb.Append("\" frameBorder=\"0\" noResize scrolling=\"no\">\r\n");
			sb.Append("<frameset frameBorder=\"0\" cols=\"");
			// The menu column takes CSS.MenuWidth and main takes the 81% that follows.
			sb.Append(CSS.MenuWidth(null));
			sb.Append(",81%\" onunload=\"loadUrl('Logout.aspx');\">\r\n");
			sb.Append("<frame name=\"menu\" src=\"__Blank.htm\" frameBorder=\"0\" noResize scrolling=\"no\">\r\n");
			sb.Append("<frame name=\"main\" src=\"__Blank.htm\" frameBorder=\"0\" noResize>\r\n");
			sb.Append("</frameset>\r\n");

			sb.Append("</frameset>\r\n");

			frameset.Text = sb.ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
