/*
 * Lets an administrator reorder one kind of item and store that order. The query string picks the
 * kind in a fixed precedence: portals, app groups, the apps of an app group, the forms, categories
 * or view pages of an app, and the links of a form. Page_Load uses that choice to set the title
 * and, on the first request, to fill the MultiListBox. Save repeats the same chain to write
 * mlb.Selected through C.SortOrder.SaveIDs, clear the matching cache and refresh or redirect the
 * opener window. In app-group mode NewSeparator saves the order, adds a blank app to the group and
 * reloads the page.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web.Security;
using DravaTor.C;

namespace DravaTor
{
	public class SortOrder : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table2;
		protected HtmlGenericControl lblSortOrder;
		protected Literal lJavaScript;
		protected MultiListBox mlb;
		C.User user;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The order of these checks decides the mode when several parameters are present; for
			// example, portals wins over appgroup. The same order is repeated in the list loading
			// below and in Save, so all three chains must be changed together.
			if (Request.QueryString["portals"] != null)
				lTitle.Text = user.Dictionary[739];
			else if (Request.QueryString["appgroups"] != null)
				lTitle.Text = user.Dictionary[1122];
			else if (C.QS.AppGroup != 0)
				lTitle.Text = user.Dictionary[1123];
			else if (C.QS.App != 0)
				switch (Parser.ToString(Request.QueryString["type"]))
				{
					case "forms":
						lTitle.Text = user.Dictionary[1124];
						break;
					case "categories":
						lTitle.Text = user.Dictionary[1125];
						break;
					case "viewpages":
						lTitle.Text = user.Dictionary[1126];
						break;
				}
			else if (C.QS.Form != 0)
				lTitle.Text = user.Dictionary[917];
			
			// Table1.Visible is assigned the test itself, so the page body is shown only to
			// administrators who have a title. An app whose type is not forms, categories or
			// viewpages, or a request with no matching parameter, gets no title from the chain
			// above, so the page is hidden and the rest is skipped.
			if (!(Table1.Visible = user.AdministratorRights && lTitle.Text != ""))
				return;
			
			if (!Page.IsPostBack)
			{
				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				if (Request.QueryString["portals"] != null)
				{
					DataTable dt = C.PortalInfo.Get(user, null);
					mlb.SetAvailable(dt);
					dt.Dispose(); dt = null;
				}
				else if (Request.QueryString["appgroups"] != null)
				{
					DataTable dt = C.AppGroupInfo.Get(user, null);
					mlb.SetAvailable(dt);
					dt.Dispose(); dt = null;
				}
				else if (C.QS.AppGroup != 0)
				{
					DataTable dt = C.AppInfo.Get(C.QS.AppGroup, false, user, null);
					mlb.SetAvailable(dt);
					dt.Dispose(); dt = null;
				}
				else if (C.QS.App != 0)
					switch (Parser.ToString(Request.QueryString["type"]))
					{
						case "forms":
						{
							DataTable dt = C.FormInfo.Get(C.QS.App, user.Language, null);
							mlb.SetAvailable(dt);
							dt.Dispose(); dt = null;
							break;
						}
						case "categories":
						{
							DataTable dt = C.CategoryInfo.Get(C.QS.App, true, user, null);
							mlb.SetAvailable(dt);
							dt.Dispose(); dt = null;
							break;
						}
						case "viewpages":
						{
							DataTable dt = C.ViewPageInfo.Get(C.QS.App, C.QS.Category, false, true, user, null);
							// View pages flagged onlyforportlet get dictionary entry 741 in
							// parentheses joined to their name with a space. A page named Sales is
							// listed as Sales followed by that bracketed text; only the displayed
							// name changes.
							for (int i = 0; i < dt.Rows.Count; i++)
								if (Parser.ToBool(dt.Rows[i]["onlyforportlet"]))
									dt.Rows[i]["name"] = user.Join(" ", dt.Rows[i]["name"], "(" + user.Dictionary[741] + ")");
							mlb.SetAvailable(dt);
							dt.Dispose(); dt = null;
							break;
						}
					}
				else if (C.QS.Form != 0)
				{
					DataTable dt = C.Links.Get(C.QS.Form, null);
					mlb.SetAvailable(dt);
					dt.Dispose(); dt = null;
				}

				// SelectAll puts the loaded rows into the selection that Save reads. The separator
				// button is shown only for an app group, the same case in which OnInit wires its
				// Click handler.
				mlb.SelectAll();
				mlb.DenyMove = true;
				mlb.Separator.Visible = C.QS.AppGroup != 0;
				mlb.Width = 300;
			}

			lTitle.Text = C.ViewFields.Title.Html(lTitle.Text, user);
			
			C.Controls.Fill(lblSortOrder, user.Dictionary[917], mlb);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			C.Client.Images(sb, true, false, null, false, user);
			// Builds the page script: lo() marks the document ready and runs the resize code for
			// Table1, wrapped by JavaScript1 and JavaScript2.
			sb.Append("function lo() { docready = true; ");
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			DomLib.Setup(this.Page);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			// user is resolved here, before Load, because Page_Load and both click handlers read
			// it.
			user = C.User.Current;

			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, null);

			// Wired during init on every request so the separator click can be raised on postback,
			// and only in app-group mode.
			if (C.QS.AppGroup != 0)
				mlb.Separator.Click += new ImageClickEventHandler(NewSeparator);
		}

		/// <summary>
		///Required method for Designer support - do not modify
		///the contents of this method with the code editor.
		///</summary>
		private void InitializeComponent()
		{
			btSave.Click += new EventHandler(btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Each branch opens its own connection and saves the ids, in their current order, to the
		/// table named for that mode. It clears the matching cache, except for portals and links,
		/// and closes the connection before notifying the opener.
		/// </summary>
		void Save()
		{
			if (Request.QueryString["portals"] != null)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				C.SortOrder.SaveIDs("scompanies", mlb.Selected, conn);
				conn.Close(); conn.Dispose();
				C.Client.RefreshOpener(Response);
			}
			else if (Request.QueryString["appgroups"] != null)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				C.SortOrder.SaveIDs("sappgroups", mlb.Selected, conn);
				C.AppGroupInfo.ClearCache(true, conn);
				conn.Close(); conn.Dispose();
				C.Client.RefreshOpener(Response, "header");
			}
			else if (C.QS.AppGroup != 0)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				C.SortOrder.SaveIDs("sapps", mlb.Selected, conn);
				C.AppInfo.ClearCache(true, conn);
				conn.Close(); conn.Dispose();
				C.Client.RefreshOpener(Response);
			}
			else if (C.QS.App != 0)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				C.AppInfo app = new C.AppInfo(C.QS.App, conn);

				switch (Parser.ToString(Request.QueryString["type"]))
				{
					case "forms":
						C.SortOrder.SaveIDs("stables", mlb.Selected, conn);
						C.FormInfo.ClearCache(true, conn);
						conn.Close(); conn.Dispose();
						// With the grid navigator the opener goes to App.aspx; otherwise it goes
						// to Apps.aspx with the app group. For example, app 5 in group 2 without
						// the grid gives Apps.aspx?appgroup=2&app=5&type=forms.
						C.Client.RedirectOpener(Response, (C.Sys.Navigator == C.Sys.NavigatorType.Grid ? "App.aspx?app=" + app.ID + "&type=forms" : "Apps.aspx?appgroup=" + app.AppGroupInfo.ID + "&app=" + app.ID + "&type=forms"));
						break;
					case "categories":
						C.SortOrder.SaveIDs("scategories", mlb.Selected, conn);
						C.CategoryInfo.ClearCache(true, conn);
						conn.Close(); conn.Dispose();
						C.Client.RedirectOpener(Response, (C.Sys.Navigator == C.Sys.NavigatorType.Grid ? "App.aspx?app=" + app.ID + "&type=viewpages" : "Apps.aspx?appgroup=" + app.AppGroupInfo.ID + "&app=" + app.ID + "&type=viewpages"));
						break;
					case "viewpages":
						C.SortOrder.SaveIDs("sviewpages", mlb.Selected, conn);
						C.ViewPageInfo.ClearCache(true, conn);
						conn.Close(); conn.Dispose();
						C.Client.RedirectOpener(Response, (C.Sys.Navigator == C.Sys.NavigatorType.Grid ? "App.aspx?app=" + app.ID + "&category=" + C.QS.Category + "&type=viewpages" : "Apps.aspx?appgroup=" + app.AppGroupInfo.ID + "&app=" + app.ID + "&category=" + C.QS.Category + "&type=viewpages"));
						break;
					default:
						conn.Close(); conn.Dispose();
						break;
				}
			}
			else if (C.QS.Form != 0)
			{
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				C.SortOrder.SaveIDs("slinks", mlb.Selected, conn);
				conn.Close(); conn.Dispose();
				C.Client.RefreshOpener(Response);
			}
		}

		void btSave_Click(object sender, EventArgs e)
		{
			// In demo mode the order is not saved, but the window is closed either way.
			if (!C.Sys.Demo)
				Save();
			
			C.Client.Close(Response);
		}

		/// <summary>
		/// Saves the current order first so it survives the reload. It then stores a new AppInfo
		/// with id 0 in the current app group using that group's rights and clears the app cache.
		/// The redirect at the end runs even without rights or in demo mode.
		/// </summary>
		void NewSeparator(object sender, ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !C.Sys.Demo)
			{
				Save();

				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				DbCommand cmd = new DbCommand(conn);

				C.AppInfo sep = new C.AppInfo(0, null);
				sep.AppGroup = C.QS.AppGroup;
				sep.Save(C.AppGroupInfo.LoadRights(C.QS.AppGroup, conn), cmd);

				cmd.Dispose();

				C.AppInfo.ClearCache(true, conn);

				conn.Close(); conn.Dispose();
			}

			Response.Redirect("SortOrder.aspx?appgroup=" + C.QS.AppGroup);
		}
	}
}
