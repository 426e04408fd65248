/*
 * Holds three mobile pages that share a shape. Each takes the current user in OnInit, sets its
 * texts from user.Dictionary in Page_Load, and renders through DomLib.RenderMobilePage. Filters
 * builds one selection list per filterable column of the query in Mobile.Query and marks each
 * list's saved value. Its button writes every choice back through DataSaver and returns to the
 * view page. Login signs the user in or out and redirects to Default.aspx on success. Search hands
 * the typed text to ViewPage.aspx or CustomiseSearch.aspx as the se parameter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.MobileControls;
using DravaTor;

namespace DravaTor.Mobile
{
using DravaTor.C;

public class Filters : System.Web.UI.MobileControls.MobilePage
{
	protected System.Web.UI.MobileControls.Form form;
	protected ObjectList list;
	protected Label space;
	protected Command bt;
	private User user;

	protected override void OnInit(EventArgs e)
	{
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		InitializeComponent();
		base.OnInit(e);
		// The user is set here, before Load is raised, so Page_Load and the click handlers can
		// read the dictionary.
		user = DravaTor.C.User.Current;
	}
	
	///  Required method for Designer support - do not modify the contents of this method with the code editor.
	private void InitializeComponent()
	{
		bt.Click += new EventHandler(bt_Click);
		this.Load += new EventHandler(Page_Load);
	}

	/////////////////////////////
	//  Methods and Functions  //
	/////////////////////////////

	///  The Page_Load event handler on this Page is used to setup the drop down list filters.
	private void Page_Load(object sender, System.EventArgs e)
	{
		// The lists are built only on the first request. A postback keeps them from view state, so
		// bt_Click can read the selections.
		if(!this.Page.IsPostBack)
		{
			form.Title = user.Dictionary[355];

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			///  Setup.
			QueryBuilder qb = new QueryBuilder(Mobile.Query, user, conn);

			// Rows that do not allow a filter are removed. The i-- rechecks the row that shifts
			// into the freed index, so two such rows in a row are both removed.
			DataTable dt = ColumnInfo.Columns(qb, 1, true, false, false, user, conn);
			for(int i=0; i < dt.Rows.Count; i++)
				if(!Parser.ToBool(dt.Rows[i]["showfilter"]))
				{
					dt.Rows.RemoveAt(i);
					i--;
				}

			// The list is bound after the rows are removed, so item i of list lines up with row i
			// of dt. The setup loop below relies on this.
			list.DataSource = dt;
			list.DataBind();

			// The spacer label is shown only when there is more than one filter.
			space.Visible = list.Items.Count > 1;

			FilterAnalyzer fa = new FilterAnalyzer(qb, Data.ArrayList(dt), user, conn);
			fa.Mobile = true;

			// SetupOrder returns row indexes built from the query's database and user conditions.
			// Each index picks both the row and its matching list item, whose "ddl" control
			// FilterAnalyzer then fills.
			foreach(int i in fa.SetupOrder(qb.DbCondition.ToString() + qb.DbUserCondition.ToString(), qb.ViewUserCondition.ToString()))
			{   DataRow dr = dt.Rows[i];
				SelectionList ddl = (SelectionList)list.Items[i].FindControl("ddl");
					fa.Setup(ddl, dr);

				foreach(MobileListItem li in ddl.Items)
					if(li.Value == fa.Value_Mobile(dr))
					{   li.Selected = true;
						break;
					}
			}

			qb.Dispose();
			qb = null;
			dt.Dispose();
			dt = null;
			conn.Close();
			conn.Dispose();

			bt.Text = user.Dictionary[819];
		}
	}

	///  The EventHandler on the execute button is used to store the selected filter value(s) and redirect the browser to the target page.
	private void bt_Click(object sender, System.EventArgs e)
	{
		DbConnection conn = new DbConnection(Conn.ConnectionString);
		conn.Open();
		DbCommand cmd = new DbCommand(conn);
		foreach(MobileListItem li in list.Items)
		{   Label lbl = (Label)li.FindControl("lblID");
			SelectionList ddl = (SelectionList)li.FindControl("ddl");

			// Each item's lblID text gives the susers_vfc row ID. The chosen value is stored in
			// selectedvalue_mobile through the shared command, one row per filter.
			DataSaver ds = new DataSaver("susers_vfc", Parser.ToInt32(lbl.Text), cmd);
				ds.Add("selectedvalue_mobile", ddl.Selection.Value);
				ds.Execute();
		}
		cmd.Dispose();
		conn.Close();
		conn.Dispose();

		// The connection is closed before the redirect. The target keeps Mobile.Base and the
		// current view page.
		RedirectToMobilePage("ViewPage.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage);
	}

	protected override void Render(HtmlTextWriter output)
	{
		StringBuilder sb = new StringBuilder();
		System.Web.UI.MobileControls.Adapters.MobileTextWriter writer = (System.Web.UI.MobileControls.Adapters.MobileTextWriter)base.Adapter.CreateTextWriter(new System.IO.StringWriter(sb));
		base.Render(writer);
		DomLib.RenderMobilePage(output, sb);
	}
}
}

namespace DravaTor.WAP
{
using DravaTor.C;

public class Login : System.Web.UI.MobileControls.MobilePage
{
	protected Command btLogin;
	protected TextBox tbPassword;
	protected TextBox tbName;
	protected System.Web.UI.MobileControls.Form form;
	protected Label lblName;
	protected Label lblPassword;
	protected TextView lbl2;
	protected TextView lbl;
	protected Command btLogout;
	private User user;

	///  This method is called prior to loading view state to notify the page that it's expired.
	protected override void OnViewStateExpire(EventArgs e)
	{  }

	private void Page_Load(object sender, System.EventArgs e)
	{
		///  Setup.
		if(!Page.IsPostBack)
		{
			// On first load the name box is filled from the first cookie value, if the cookie has
			// any.
			ArrayList cookie = DravaTor.C.User.Cookie(Context);
			if(cookie.Count > 0) tbName.Text = cookie[0].ToString();
		}
		form.Title = user.Dictionary[542];
		lblName.Text = user.Dictionary[544] + ":";
		lblPassword.Text = user.Dictionary[725] + ":";
		btLogin.Text = user.Dictionary[545];

		StringBuilder sb2 = new StringBuilder();
		// The assignment sets the logout button's visibility and also decides the branch. Any user
		// whose ID is not 2 gets the button and an extra line break.
		if((btLogout.Visible = (user.ID != 2)))
		{  btLogout.Text = user.Dictionary[546];
			sb2.Append("<br>");
		}
		sb2.Append("<a href=\"Default.aspx?" + Mobile.Base + "\">" + user.Join("", user.Dictionary[91], "...") + "</a>");
		lbl2.Text = sb2.ToString();
	}
	protected override void Render(HtmlTextWriter output)
	{
		StringBuilder sb = new StringBuilder();
		System.Web.UI.MobileControls.Adapters.MobileTextWriter writer = (System.Web.UI.MobileControls.Adapters.MobileTextWriter)base.Adapter.CreateTextWriter(new System.IO.StringWriter(sb));
		base.Render(writer);
		DomLib.RenderMobilePage(output, sb);
	}

	#region Web Form Designer generated code
	override protected void OnInit(EventArgs e)
	{   //  CODEGEN: This call is required by the ASP.NET Web Form Designer.
		InitializeComponent();
		base.OnInit(e);
		// The user is set after base.OnInit and before Load, so Page_Load can read
		// user.Dictionary.
		user = DravaTor.C.User.Current;
	}
		
	/// <summary>
	///  Required method for Designer support - do not modify the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		btLogin.Click += new EventHandler(btLogin_Click);
		btLogout.Click += new EventHandler(btLogout_Click);
		this.Load += new EventHandler(Page_Load);
	}
	#endregion

	private void btLogin_Click(object sender, System.EventArgs e)
	{
		DbConnection conn = new DbConnection(Conn.ConnectionString);
		conn.Open();

		// Any text returned by Login that does not start with "OK\r\n" is treated as a message to
		// show.
		string s = DravaTor.C.User.Login(tbName.Text, tbPassword.Text, true, true, user, conn);
		if(s.StartsWith("OK\r\n"))
		{  //  If an empty or OK message has been returned then login is successful.
			s = "";
		}

		conn.Close();
		conn.Dispose();

		// lbl.Text takes the message and its length decides the outcome. A non-empty message is
		// shown on the page; an empty one redirects to Default.aspx.
		if((lbl.Text = s).Length > 0)
		{
			lbl.Visible = true;
			lbl.Text += "<br>";
		}
		else RedirectToMobilePage("Default.aspx");
	}

	private void btLogout_Click(object sender, System.EventArgs e)
	{
		DbConnection conn = new DbConnection(Conn.ConnectionString);
		conn.Open();

		// The session's login is ended first. Then Current is replaced by a new User built with ID
		// 0 and the current settings, before the redirect.
		DravaTor.C.User.Logout(Session.SessionID, conn);
		DravaTor.C.User.Current = new User(0, Settings.Get(), true, conn);

		conn.Close();
		conn.Dispose();

		RedirectToMobilePage("Default.aspx");
	}
}
}

namespace DravaTor.Mobile
{
using DravaTor.C;

public class Search : System.Web.UI.MobileControls.MobilePage
{
	protected TextBox tb;
	protected Command bt;
	protected System.Web.UI.MobileControls.Form form;
	protected Command btCustomise;
	protected TextView lbl;
	private User user;

	private void Page_Load(object sender, System.EventArgs e)
	{   //  Setup.
		form.Title = user.Dictionary[843];
		// The search box is prefilled only on first load, so a posted value is kept on postback.
		if (!Page.IsPostBack) tb.Text = Mobile.Search;
		bt.Text = user.Dictionary[843];
		btCustomise.Text = user.Dictionary[216];
		// The back link names the current view page. It is looked up with a null connection
		// argument.
		this.lbl.Text = "<br><a href=\"ViewPage.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage + "\">" +
			user.Join("", user.Join(" ", user.Dictionary[95], user.Translate(new ViewPageInfo(Mobile.ViewPage, null).Name)), "...") + "</a>";
	}
	protected override void Render(HtmlTextWriter output)
	{
		StringBuilder sb = new StringBuilder();
		System.Web.UI.MobileControls.Adapters.MobileTextWriter writer = (System.Web.UI.MobileControls.Adapters.MobileTextWriter)base.Adapter.CreateTextWriter(new System.IO.StringWriter(sb));
		base.Render(writer);
		DomLib.RenderMobilePage(output, sb);
	}

	#region Web Form Designer generated code
	override protected void OnInit(EventArgs e)
	{
		InitializeComponent();
		base.OnInit(e);
		user = DravaTor.C.User.Current;
	}
		
	/// <summary>
	///  Required method for Designer support - do not modify the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		bt.Click += new EventHandler(bt_Click);
		btCustomise.Click += new EventHandler(btCustomise_Click);
		this.Load += new EventHandler(Page_Load);
	}
	#endregion

	private void bt_Click(object sender, System.EventArgs e)
	{
		// The typed text is appended to the URL as se with no further processing.
		RedirectToMobilePage("ViewPage.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage + "&se=" + tb.Text);
	}
	private void btCustomise_Click(object sender, System.EventArgs e)
	{
		// This is the same as bt_Click, but it also passes the current query as q so
		// CustomiseSearch.aspx can work on it.
		RedirectToMobilePage("CustomiseSearch.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage + "&se=" + tb.Text + "&q=" + Mobile.Query);
	}
}
}
