/*
 * Builds the header frame. It checks the session's client address, picks a workspace, and fills
 * the logo, user and online-user labels, today's date, the logout link, the workspace list and an
 * administrator toolbar. All database work runs on one connection, which is closed before the
 * workspace redirect and at the end. Unless the refresh query key is present, it also redirects
 * the menu frame to Apps.aspx. Last, it emits client script that stores user data on the body and
 * defines lo(), which sizes the parent frameset and, for most users, polls the chat page.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
  using System.Text ;
  using DravaTor.C;

  public class Header : Page 
	{
    protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected System.Web.UI.WebControls.Label lblUser;
    protected System.Web.UI.WebControls.Label lblDate;
    protected System.Web.UI.WebControls.HyperLink hlLogout;
    protected System.Web.UI.WebControls.Label lblName;
    protected System.Web.UI.WebControls.DataList dl;
    protected System.Web.UI.HtmlControls.HtmlImage im;
    protected System.Web.UI.WebControls.Literal l;
    protected System.Web.UI.WebControls.HyperLink hlNew;
    protected System.Web.UI.WebControls.HyperLink hlImport;
    protected System.Web.UI.WebControls.HyperLink hlSortOrder;
    protected System.Web.UI.WebControls.HyperLink hlTools;
    protected System.Web.UI.HtmlControls.HtmlGenericControl div;
    protected System.Web.UI.WebControls.Label lblChat;
    protected System.Web.UI.HtmlControls.HtmlTable Table2;
    protected System.Web.UI.WebControls.Literal hs1;
    protected System.Web.UI.WebControls.Literal hs2;
    protected System.Web.UI.WebControls.Literal title;

    /// <summary>
    /// Only presence matters, so "?refresh=" with an empty value still counts.
    /// </summary>
    private bool Refresh { get { return Request.QueryString["refresh"] != null; }}

    private void Page_Load(object sender, System.EventArgs e)
		{
			DateTime dt = DateTime.Now; // Processing Time

      User user = C.User.Current;
      // User ID 2 skips the address check. Further down it also skips the online-user count, chat
      // polling and body attributes, and gets a different link.
      if (user.ID != 2)
      {
        // If you removed the check below, you will not longer be protected from Cookie Theft.
        string ip = Sys.IPAddress;
        if (user.IPAddress != ip)
        {
          Sys.InformAdministrator_AutoLogout(Page, null, ip, user);
          Session.Abandon();
          Response.Clear();
          // The header frame reloads itself, and Response.End stops the request so nothing below
          // runs for the abandoned session.
          Client.Redirect(Response, "header", "Header.aspx");
          Response.End();
        }
      }
      // Reading DateFormat only probes the settings. If that throws, settings from
      // C.Settings.Get() are put on the user before the title and date formatting below use them.
      try
      {
        string[] dateFormat = user.Settings.DateFormat;
      }
      catch
      {
        user.Settings = C.Settings.Get();
      }
      title.Text = Html.FormatTitle(user);

			// Connect to the Database
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
      conn.Open();
      conn.Register(null, null, Page, null, user);
 	    conn.EnableLogging = true;

      // bypass portlets page and go directly to the apps page
      if (C.QS.AppGroup == 0)
      {
        // When C.QS.AppGroup is 0, the workspace id is looked up. The connection is closed first
        // because Response.Redirect ends the request. Example: id "5" with refresh set gives
        // Header.aspx?appgroup=5&refresh=.
        string appgroup = AppGroupInfo.Get_ID(true, user, conn);
        if (appgroup.Length > 0)
        {
          conn.Close();
          conn.Dispose();
          Response.Redirect("Header.aspx?appgroup=" + appgroup + (Refresh ? "&refresh=" : ""));
        }
      }

      // Logo
      string logo = C.Moduls.CSS.ImageUrl("logoA", conn);
      // The assignment hides the logo when no image URL is returned and fills it only otherwise.
      if (im.Visible = logo != null)
      {
				im.Src = logo;
				// On mouse-over, a logo wider than the menu width hides itself for two seconds.
				im.Attributes["onmouseover"] = "if (this.width > " + CSS.MenuWidth(conn) + ") { this.style.display = 'none'; setTimeout('" + C.Client.Text(C.Client.ID(im) + ".style.display = '';") + "', 2000); }" ;
			}
      FontUnit fontSize = FontUnit.Parse(CSS.FontSize(conn));
      string sep = CSS.ngef("HeaderSeparator", null, conn);

      // User
      lblName.Text = C.Sys.Name2(user);
      lblName.Font.Size = fontSize;
      lblUser.Text = user.Name;
      lblUser.Font.Size = fontSize;
      if (Context.User.Identity.Name != "")
      {
        lblUser.Text += C.ToolTip.HelpIcon(Context.User.Identity.Name, "help", null);
      }

      if (user.ID != 2 && !user.RequiresExternalLicense)
      {
        int[] onlineUsers = C.LoginManagement.Count(conn);
        string onlineUsersDescription;
        // A second count above zero is shown as text such as "3+2" with entry 1018. Otherwise a
        // count of 1 uses entry 1016, counts of 2 to 4 use 1017, and 0 or 5 and more fall to the
        // default 1018.
        if (onlineUsers[1] > 0) onlineUsersDescription = string.Format(user.Dictionary[1018], onlineUsers[0] + "+" + onlineUsers[1]);
        else switch (onlineUsers[0])
        {
          case 1:
            onlineUsersDescription = user.Dictionary[1016]; // One Other User
            break;
          case 2:
          case 3:
          case 4:
            onlineUsersDescription = string.Format(user.Dictionary[1017], onlineUsers[0]); // x Other Users
            break;
          default:
            onlineUsersDescription = string.Format(user.Dictionary[1018], onlineUsers[0]); // xx Other Users
            break;
        }
        string s =
          "(<a class=l href=\"javascript:\" onclick=\"" + C.Client.OpenResizable("OnlineUsers.aspx?center=true", 550, 210) + " return false;\">" +
          user.Join(" ", onlineUsersDescription, "online") +
          "</a>)" +
          C.ToolTip.HelpIcon(user.Join("", user.Join(" ", user.Dictionary[1023], "online"), "..."), DomLib.Hand, C.Client.OpenResizable("OnlineUsers.aspx?center=true", 550, 210));
        // With a separator and no display name, the user name and the online link move into
        // lblName and lblUser is emptied, so the text appears once.
        if (lblName.Text.Length == 0 && sep != null)
        {
          lblName.Text = user.Join(" ", lblUser.Text, s);
          lblUser.Text = "";
        }
        else lblName.Text = user.Join(" ", lblName.Text, s);
      }
      else if (lblName.Text.Length == 0 && sep != null)
      {
        lblName.Text = lblUser.Text;
        lblUser.Text = "";
      }

      lblDate.Text = user.FormatDateTime(DateTime.Today, true, Parser.Format.None, false); // Today's Date
      lblDate.Font.Size = fontSize;
      // A separator merges cells: the third header cell is hidden and the second spans both.
      if (sep != null)
      {
        Table1.Rows[0].Cells[2].Visible = false;
        Table1.Rows[0].Cells[1].ColSpan = 2;
      }
      string holidayDescription = C.Moduls.Holidays.Get(DateTime.Today, user, conn);
      if (holidayDescription.Length > 0)
      {
        lblDate.Text += C.ToolTip.HelpIcon(holidayDescription, "help", null);
      }
      // User ID 2 gets a link back to the portlets page in the main frame instead of a logout. For
      // other users the link runs C.Client.Open for Logout_.aspx, and non-administrators must
      // first pass exitForm().
      if (user.ID == 2)
      {
        hlLogout.Text = user.Dictionary[542];
        hlLogout.NavigateUrl = "Portlets.aspx?appgroup=" + C.QS.AppGroup;
        hlLogout.Target = "main";
        hlLogout.Attributes["onclick"] = "if (!exitForm()) return false;";
      }
      else
      {
        hlLogout.Text = user.Dictionary[546];
        hlLogout.NavigateUrl = "javascript:";
        hlLogout.Attributes["onclick"] = (user.AdministratorRights ? "" : "if (!exitForm()) return false; ") + C.Client.Open("Logout_.aspx") + " return false;";
      }
     
      // AppGroups
      DataTable appGroups = AppGroupInfo.Get(user, conn);
      // Only the first row is checked; when its name equals dictionary entry 1110 it is bolded.
      if (appGroups.Rows.Count != 0 && appGroups.Rows[0]["name"].ToString() == user.Dictionary[1110])
      {
        appGroups.Rows[0]["name"] = "<b>" + appGroups.Rows[0]["name"] + "</b>"; // Personal Space
      }
      dl.DataSource = appGroups;
      dl.DataBind();
      // The first item's separator label is hidden so that separators appear only between
      // workspaces.
      if (dl.Items.Count != 0) ((Label)dl.Items[0].FindControl("s")).Visible = false;
      // With a single workspace, hs1 gets an invisible copy of the separator, which takes up its
      // width without showing.
      if (dl.Items.Count == 1 && sep != null)
        hs1.Text = "<span style=\"visibility:hidden\">" + sep + "</span>";
      for (int i = 0; i < dl.Items.Count; i++)
      {
        if (sep != null) ((Label)dl.Items[i].FindControl("s")).Text = sep;
        HyperLink hl = (HyperLink)dl.Items[i].FindControl("hl");
        hl.Attributes["onclick"] =
          (user.AdministratorRights ? "" : "if (!exitForm()) return false; ") +
          "jsWait2();";
        // The current workspace is found by its link ending in "=" plus the query's app group. It
        // gets the lh2 class, and its text becomes the page title.
        if (hl.NavigateUrl.EndsWith("=" + C.QS.AppGroup))
        {
          hl.CssClass = "lh2";
          title.Text = Html.FormatTitle(Html.RemoveTags(hl.Text), user);
        }
        if (dl.Items.Count == 1) hl.Style["margin-right"] = "100px";
      }

      // Toolbar
      Table2.Rows[0].Cells[2].Visible = user.AdministratorRights;
      if (Table2.Rows[0].Cells[2].Visible)
      {
        string[] headerHeight = CSS.HeaderHeight(conn);
        if (sep != null) hs2.Text = "<span style=\"visibility:hidden\">" + sep + "</span>";
        hlTools.Text = user.Dictionary[992]; // Tools...
        // The tools popup offset adds the first three header heights to half the fourth minus 20,
        // using integer division. For example, 10, 20, 30 and 80 give 60 + 20 = 80.
        hlTools.Attributes["onclick"] = C.ToolTip.OnClick(div, Parser.ToInt32(headerHeight[0]) + Parser.ToInt32(headerHeight[1]) + Parser.ToInt32(headerHeight[2]) + (Parser.ToInt32(headerHeight[3]) / 2 - 20));

        hlNew.ToolTip = user.Join("", user.Dictionary[619], "..."); // New
        hlNew.Attributes["onclick"] = C.Client.Open("AppGroup_Modify.aspx?appgroup=0") + " return false;";
        if (DomLib.IsIE) hlNew.Attributes["ondblclick"] = hlNew.Attributes["onclick"];

        hlImport.ToolTip = user.Dictionary[1121]; // Import From Another Workspace...
        hlImport.Attributes["onclick"] = C.Client.Open("AppGroup_Import.aspx") + " return false;";

        hlSortOrder.ToolTip = user.Join("", user.Dictionary[1122], "..."); // Arrange Workspaces...
        hlSortOrder.Attributes["onclick"] = C.Client.Open("SortOrder.aspx?appgroups=") + " return false;";
      }

      // Without the refresh key, the menu frame is sent to Apps.aspx with the current app group,
      // app and view page. A refresh of the header therefore leaves the menu as it is.
      if (!Refresh) Client.Redirect(Page, "menu", "Apps.aspx?appgroup=" + C.QS.AppGroup + "&app=" + C.QS.App + "&viewpage=" + C.QS.ViewPage);

      appGroups.Dispose();
      appGroups = null;

			// Processing Time
			conn.Log("OK\r\n\r\n\r\n", DateTime.Now - dt, -1);

			// Disposal of Objects
			conn.Close();
			conn.Dispose();

      StringBuilder sb = new StringBuilder();
      C.Client.JavaScript1(sb);
      // Only IDs above 2 get the body attributes. Any failure while encrypting the session id is
      // swallowed, so userSession is left out while userName is still written.
      if (user.ID > 2)
      { // In NT, only those sessions that have logged in successfully would have valid sessions on the webserver.
        // Without a working licence key (DES refuses the zeros) no userSession is written.
        try { sb.Append("document.body.setAttribute('userSession', '" + C.Client.Text(C.Security.Encrypt(Session.SessionID, C.Security.key_Licence, C.Security.IV)) + "'); "); }
        catch { }
        sb.Append("document.body.setAttribute('userName', '");
        sb.Append(C.Client.Text(user.Name));
        sb.Append("'); ");
      }
      sb.Append("var menuId, exitFormQuestion = '");
      sb.Append(C.Client.Text(user.Dictionary[327]));
      sb.Append("'; document.pleaseWait = '");
      sb.Append(C.Client.Text(user.Dictionary[734]));
      sb.Append("'; function lo() { var table = ");
      sb.Append(C.Client.ID(Table1));
      // lo() sets the parent frameset's rows to the header table's rendered height plus 91% for
      // the rest. It does nothing while the table has no height.
      sb.Append("; if (table.offsetHeight != 0) parent.document.body.rows = table.offsetHeight + ',91%';");
      // Chat polling, every 10000 ms through loadUrl, is left out for user ID 2, for users needing
      // an external licence, and for requests from 127.0.0.1.
      if (user.ID != 2 && !user.RequiresExternalLicense && C.Sys.IPAddress != "127.0.0.1")
      {
        sb.Append(" chat_Title = '");
        sb.Append(C.Client.Text(user.Join(" ", user.Dictionary[566], user.Dictionary[373].ToLower(), "@")));
        sb.Append("'; setInterval(function() { loadUrl('Chat.aspx', 'chat_Init'); }, 10000);");
      }
      sb.Append(" }");
      C.Client.JavaScript2(sb);
      l.Text = sb.ToString();

      DomLib.Setup(Page);
     
      // Page Processing Time
      Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - dt) + " -->");
    }

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{ 
      this.Load += new System.EventHandler(Page_Load);

		}
		#endregion
	}
}
