/*
 * Builds the mobile home page as one HTML string of navigation links and puts it into the lbl text
 * view. Page_Load reads the current selection from Mobile (group, app, category, view page) and
 * adds one block per level it finds: groups at the root, apps for a selected group, and categories
 * and view pages for a selected app. It then adds a login/logout link and the user's favourites.
 * Every lookup shares one DbConnection that is opened at the start and closed at the end. Render
 * passes the finished markup through DomLib.RenderMobilePage.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using DravaTor;
using System.Text;

namespace DravaTor.Mobile
{
using DravaTor.C;

public class Default : System.Web.UI.MobileControls.MobilePage
{
	protected System.Web.UI.MobileControls.Form form;
	protected System.Web.UI.MobileControls.TextView lbl;

	private void Page_Load(object sender, System.EventArgs e)
	{
		DbConnection conn = new DbConnection(Conn.ConnectionString);
		conn.Open();

		User user = DravaTor.C.User.Current;
		StringBuilder sb = new StringBuilder();

		//  Active application(s).
		if(Mobile.AppGroup == 0 && Mobile.App == 0 && Mobile.Category == 0 && Mobile.ViewPage == 0)
		{
			// This block runs only when nothing is selected. The form keeps its existing title
			// when Name2 returns an empty string.
			string name = Sys.Name2(user);
			if(name.Length > 0) form.Title = name;

			DataTable dt = AppGroupInfo.Get(user, conn);
			// When there is exactly one group, the user must be able to see at least one of its
			// apps. If not, the tables and the connection are released and the browser is sent to
			// Login.aspx.
			if(dt.Rows.Count == 1)
			{
				DataTable dt2 = AppInfo.Get((int)dt.Rows[0]["id"], true, user, conn);
				if(dt2.Rows.Count == 0)			// Error: Not authorised to view the first active application of this application group.
				{
					dt.Dispose();
					dt = null;
					dt2.Dispose();
					dt2 = null;

					conn.Close();
					conn.Dispose();

					RedirectToMobilePage("Login.aspx");
				}
				dt2.Dispose();
				dt2 = null;
			}

			foreach(DataRow dr in dt.Rows)
			{
				// Each row becomes a link that carries its id as ag. " * " separates it from
				// anything already in the builder.
				if(sb.Length > 0) sb.Append(" * ");
				sb.Append("<a href=\"Default.aspx?ag=" + dr["id"] + "\">" + dr["name"] + "</a>");
			}

			// The blank-line gap is added only when at least one link was written.
			if(sb.Length > 0) sb.Append("<br><br>");
			dt.Dispose();
			dt = null;
		}

		//  Active implementation(s).
		if(Mobile.AppGroup != 0)
		{
			// In the group level the title is the translated group name. The app links carry ap,
			// and a link back to the root page follows them.
			AppGroupInfo ag = new AppGroupInfo(Mobile.AppGroup, conn);
			form.Title = user.Translate(ag.Name);

			DataTable dt = AppInfo.Get(ag.ID, true, user, conn);
			foreach(DataRow dr in dt.Rows)
			{
				if(sb.Length > 0) sb.Append(" * ");
				sb.Append("<a href=\"Default.aspx?ap=" + dr["id"] + "\">" + dr["name"] + "</a>");
			}

			if(sb.Length > 0) sb.Append("<br><br>");
			sb.Append("<a href=\"Default.aspx\">" + user.Join("", user.Dictionary[91], "...") + "</a><br>");
			dt.Dispose();
			dt = null;
		}

		//  Active category/categories.
		if(Mobile.App != 0)
		{
			AppInfo app = new AppInfo(Mobile.App, conn);
			CategoryInfo ca = new CategoryInfo(Mobile.Category, conn);
			// A category ID of 0 means none is selected. In that case the app's categories are
			// listed, and each link keeps ap next to ca so the app stays selected.
			if(ca.ID == 0)
			{
				form.Title = user.Translate(app.AppGroupInfo.Name) + "/" + user.Translate(app.Name);

				DataTable dt = CategoryInfo.Get(app.ID, true, user, conn);
				foreach(DataRow dr in dt.Rows)
				{
					if(sb.Length > 0) sb.Append(" * ");
					sb.Append("<a href=\"Default.aspx?ap=" + app.ID + "&ca=" + dr["id"] + "\">" + dr["name"] + "</a>");
				}

				dt.Dispose();
				dt = null;
			}
			else form.Title = user.Translate(app.AppGroupInfo.Name) + "/" + user.Translate(app.Name) + "/" + user.Translate(ca.Name);

			// View pages are fetched for the app and category, with ca.ID being 0 when no category
			// is chosen. Rows whose type is 2 get no link.
			DataTable dt2 = ViewPageInfo.Get(app.ID, ca.ID, true, true, user, conn);
			foreach(DataRow dr in dt2.Rows)
				if(Parser.ToInt32(dr["type"]) != 2)
				{
					if(sb.Length > 0) sb.Append(" * ");
					sb.Append("<a href=\"ViewPage.aspx?ap=" + app.ID + "&ca=" + ca.ID + "&vp=" + dr["id"] + "\">" + dr["name"] + "</a>");
				}

			if(sb.Length > 0) sb.Append("<br><br>");
			// The back link goes up one level. Without a category it returns to the app's group;
			// with a category it returns to the app's category list.
			if(ca.ID == 0)
			{
				sb.Append("<a href=\"Default.aspx?ag=" + app.AppGroupInfo.ID + "\">" +
					user.Join("", user.Join(" ", user.Dictionary[95], user.Translate(app.AppGroupInfo.Name)), "...") + "</a><br>");
			}
			else
			{
				sb.Append("<a href=\"Default.aspx?ap=" + app.ID + "\">" +
					user.Join("", user.Join(" ", user.Dictionary[95], user.Translate(app.Name)), "...") + "</a><br>");
			}
			dt2.Dispose();
			dt2 = null;
		}

		//  User type.
		sb.Append("<a href=\"Login.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage + "\">" +
			user.Join("", (user.ID == 2 ? user.Dictionary[541] : user.Dictionary[546]), "...") + "</a>");

		//  Favourite(s).
		DataTable dtFa = Favorites.Get(user.ID, Sys.ActivePortal, conn);
		// The favourites heading is written whenever rows exist, after their names are translated
		// into the user's language. Rows whose viewpage is -1 get no link.
		if(dtFa.Rows.Count > 0)
		{
			Dictionary.TranslateNames(dtFa, user.Language);
			sb.Append("<br><br>" + user.Dictionary[344]);
			for(int i=0; i < dtFa.Rows.Count; i++)
				if((int)dtFa.Rows[i]["viewpage"] != -1) sb.Append(" * <a href=\"ViewPage.aspx?" + Mobile.Base +
					"&vp=" + dtFa.Rows[i]["viewpage"] + "\">" + dtFa.Rows[i]["name"] + "</a>");
		}

		// The text is assigned before the favourites table and the connection are released,
		// because nothing below adds to it.
		lbl.Text = sb.ToString();

		dtFa.Dispose();
		dtFa = null;
		conn.Close();
		conn.Dispose();
	}

	/// <summary>
	/// The base markup is rendered through the adapter's writer into a StringBuilder.
	/// DomLib.RenderMobilePage then writes the final output from that buffer.
	/// </summary>
	protected override void Render(HtmlTextWriter output)
	{
		StringBuilder sb = new StringBuilder();
		System.Web.UI.MobileControls.Adapters.MobileTextWriter writer = (System.Web.UI.MobileControls.Adapters.MobileTextWriter)base.Adapter.CreateTextWriter(new System.IO.StringWriter(sb));
		base.Render(writer);
		DomLib.RenderMobilePage(output, sb);
	}

	#region Web Form Designer generated code
	/// <summary>
	/// InitializeComponent attaches Page_Load before base.OnInit runs, so the handler is in place
	/// when Load is raised.
	/// </summary>
	override protected void OnInit(EventArgs e)
	{ //  CODEGEN: This call is required by the ASP.NET Web Form Designer.
		InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///  Required method for Designer support - do not modify the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		Load += new System.EventHandler(this.Page_Load);
	}
	#endregion
}
}
