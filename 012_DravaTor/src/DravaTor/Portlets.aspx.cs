/*
 * Shows the current user's portlets in up to three columns of an ASP.NET page. OnInit opens one
 * DbConnection, impersonates the session on a first request and loads the user. When the user's
 * app group matches the query string, it also builds one user control per portlet row, puts it in
 * ph1, ph2 or ph3 and gives it the ID "P" plus the row id. Page_Load finds those controls by the
 * same ID: on a first request it fills them and writes the client script, and on postback it
 * checks the page counter and may call Update. Redirect and the Unload handler both release the
 * portlet tables and close the shared connection.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Moduls;

namespace DravaTor
{
	public class Portlets : System.Web.UI.Page
	{
		#region DRAVATOR_CODE

		#region VIEW STATE

		protected override object LoadPageStateFromPersistenceMedium()
		{
            // View state is kept through the shared connection under the key "VSP" rather than in
            // the page, so conn must already be open; OnInit opens it before view state is loaded.
            return DravaTor.C.ViewState.Load("VSP", conn);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.C.ViewState.Save("VSP", viewState, conn);
		}

		#endregion VIEW STATE

		#region REDIRECT

		public void Redirect(string url)
		{
			// Releases both portlet tables and closes the connection before redirecting, and logs
			// the time elapsed since t0.
			if (portlets != null)
			{
				portlets.Dispose();
				portlets = null;
			}
			if (portletcolumns_table != null)
			{
				portletcolumns_table.Dispose();
				portletcolumns_table = null;
			}

			conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
			conn.Close();
			conn.Dispose();
			Response.Redirect(url);
		}

		/// <summary>
		/// This overload does not send an HTTP redirect. It clears the response, writes script that
		/// points the named frame at url, and ends the response.
		/// </summary>
		public void Redirect(string frame, string url)
		{
			if (portlets != null)
			{
				portlets.Dispose();
				portlets = null;
			}
			if (portletcolumns_table != null)
			{
				portletcolumns_table.Dispose();
				portletcolumns_table = null;
			}

			conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
			conn.Close();
			conn.Dispose();
			Response.Clear();

			Response.Write(Client.Scripts());

			Client.Redirect(Response, frame, url);
			// css is created late in OnInit, so a Redirect from the impersonation failure in
			// OnInit reaches here with css still null and writes no wait page.
			if (css != null) Response.Write(css.WaitPage(Config.Dots2Root, null));
			Response.End();
		}
        
		#endregion

		#region PAGE

		private void Page_Load(object sender, System.EventArgs e)
		{
			// This local t0 shadows the field, so the Page_Load log entry measures only this
			// method, while PreRender and Unload measure from the field set in OnInit.
			DateTime t0 = DateTime.Now;

			//CHECK IP ADDRESS
			if (user.ID != 2)
			{
                // User ID 2 is exempt. Any other user must come from the IP address stored on the
                // user; on a mismatch the administrator is informed, the session is abandoned and
                // the header frame is redirected.
                string ipadr = Sys.IPAddress;
				if (user.IPAddress != ipadr)
				{
					Sys.InformAdministrator_AutoLogout(Page, null, ipadr, user);
					
					Session.Abandon();
					Redirect("header", "Header.aspx");
				}
			}

			//CHECK FOR POSTBACK
			this.Page.RegisterClientScriptBlock("history.forward", Client.JavaScript("history.forward();"));

			//SET TITLE
			title.Text = Html.FormatTitle(user);

			//CREATE CONTROLS //SHOW PORTLETS
			if (!this.Page.IsPostBack)
			{
                // Page counter, busy indicator, image, help and portlet filling run only on the
                // first request, not on postbacks.
                PageCounter.Add(hfPageCounter, user, conn);

                Client.Busy_OnLoad(conn.ClientEvents, div);

				AppGroupInfo appgroup = new AppGroupInfo(QS.AppGroup, conn);

				// The app group image appears only when the group has one and the user's portlet
				// settings allow images.
				if (appgroup.Image != 0 && DravaTor.C.Portlets.ShowImage(user.ID, conn))
				{
					lImage.Text = Attachment.IMG(appgroup.Image, false, false, null, 0, 0, null, user, conn);
					Table2.Style["margin-top"] = "15px";
				}

				//SHOW HELP
				if (lImage.Text.Length == 0 && user.AdministratorRights && (portlets == null || portlets.Rows.Count == 0))
				{
					//HEADER
					AppInfo app = new AppInfo(QS.App, conn);

					// Help appears only for an administrator with no image and no portlet rows.
					// Its heading is a welcome when no app is selected, the message for dictionary
					// entry 63 when the app's Type is not -1, and dictionary entry 867 otherwise.
					divWizard1.InnerText =
						app.ID == 0 ? user.Join(" ", user.Dictionary[66], user.Translate(appgroup.Name)) : //66:Welcome to %1.
						app.Type != -1 ? user.Join(" ", user.Dictionary[63], user.Translate(Data.ExecuteScalar("SELECT name FROM sapps WHERE id = " + app.ID, conn))) : //63:The application %1 don't have data collection component (table). Database objects are being created...
						user.Dictionary[867];

					//1.
					if (hlWizard2.Visible = Data.ExecuteScalar2(
						"SELECT COUNT(*) FROM sapps " +
						"WHERE appgroup = " + appgroup.ID, conn) == 0)
					{
						// The condition assigns Visible, so this link is hidden unless the app
						// group has no rows in sapps.
						hlWizard2.Text = user.Join("", user.Dictionary[618], "..."); //618:Add application(s)!

						hlWizard2.Attributes["onclick"] = Client.Open("App_Modify.aspx?app=0&appgroup=" + appgroup.ID) + " return false;";
					}

					//2.
					if (hlWizard3.Visible = app.ID != 0 && app.Type != -1 &&
						Data.ExecuteScalar2(
						"SELECT COUNT(*) FROM stables " +
						"WHERE app = " + app.ID, conn) == 0)
					{
						// Visible only for a selected app whose Type is not -1 and which has no
						// stables rows.
						hlWizard3.Text = user.Join("", user.Dictionary[627], "..."); //627:Design a new data collection form
						hlWizard3.Attributes["onclick"] = Client.Open("Form_Modify.aspx?app=" + app.ID) + " return false;";
					}

					//3.
					if (hlWizard4.Visible = app.ID != 0 && app.Type != -1 &&
						Data.ExecuteScalar2(
						"SELECT COUNT(*) FROM sviewpages " +
						"WHERE app = " + app.ID, conn) == 0)
					{
						// Same rule as above, but counting sviewpages rows for the app.
						hlWizard4.Text = user.Join("", user.Dictionary[637], "..."); //637:Design a new Viewpage
						hlWizard4.Attributes["onclick"] = Client.Open("ViewPage_Modify.aspx?app=" + app.ID) + " return false;";
					}

					//4.
					if (hlWizard5.Visible = app.ID == 0 && portlets != null)
					{
						// This branch already requires portlets to be null or empty, so the link
						// shows only when no app is selected and the portlet table exists with
						// zero rows.
						hlWizard5.Text = user.Join("", user.Dictionary[710], "..."); //710:Setup portlets
						hlWizard5.Attributes["onclick"] = Client.Open("Portlets_Config.aspx") + " return false;";
					}

					// A 200px spacer in the first column keeps the help area from collapsing.
					Literal ph = new Literal();
					ph.Text = "<div style=\"height:200px\"></div>";
					ph1.Controls.Add(ph);
				}
				else
				{
					divWizards.Visible = false;
				}

				//PORLETS
				if (portlets != null)
				{
					// Counts portlets placed in column 3 to decide the layout below.
					int count3 = 0;

					// The user's susers_portlet rows are keyed by "query" and handed to the
					// data-grid portlets.
					DataTable cmdTable = Data.Get("SELECT * FROM susers_portlet " +
						"WHERE userid = " + user.ID + " " +
						"ORDER BY id", conn);
					Hashtable cmdTable_rows = Data.Hashtable(cmdTable, "query");

					foreach (DataRow row in portlets.Rows)
					{
						// Controls are found by the same column and "P"+id used in OnInit. A row
						// with a column other than 1–3, or whose control was never created, is
						// skipped.
						int columnID = Parser.ToInt32(row["columnid"]);
						if (columnID == 3) count3++;

						Control control = null;
						switch (columnID)
						{
							case 1: control = ph1.FindControl("P" + row["id"]); break;
							case 2: control = ph2.FindControl("P" + row["id"]); break;
							case 3: control = ph3.FindControl("P" + row["id"]); break;
						}

						if (control != null)
						{
							if (control is PortletHTML)
							{
								((PortletHTML)control).FillControl();
							}
							else if (control is PortletDataGrid)
							{
								((PortletDataGrid)control).FillControl(cmdTable_rows);
							}
							else if (control is PortletDataGrid2)
							{
								((PortletDataGrid2)control).FillControl(cmdTable_rows);
							}
							else if (control is PortletChart)
							{
								((PortletChart)control).FillControl();
							}
							else if (control is PortletNews)
							{
								((PortletNews)control).FillControl();
							}
							else if (control is PortletEmail)
							{
								((PortletEmail)control).FillControl();
							}
						}
					}

					cmdTable.Dispose();
					cmdTable = null;

					// If any portlet sits in column 3, the login table takes full width.
					// Otherwise, for users other than ID 2, the first cells are widened.
					if(count3 > 0)
						Login1.Table.Width = "100%";
					else if(user.ID != 2)
					{
						Table1.Rows[0].Cells[0].Width = "100%";
						Table2.Rows[0].Cells[0].Width = "33%";
					}
				}

				//SCRIPT HAS INVALID CHARACTERS
				if (C.Script.Error != null && C.Script.Error.ToString() != "")
				{
					// A pending script error is shown once and then cleared.
					lblErrorMessage.Text = C.Script.Error.ToString();
					C.Script.Error = null;
				}

				//SCROLL LEFT & TOP
				Scroll.InitScript(hfScrollX, hfScrollY, null, conn.ClientEvents, -1, user, conn);

				// Collects the client script in order and writes it into the js literal.
				StringBuilder code = new StringBuilder();

				Client.JavaScript1(code);

				if(user.Local)
					Client.Title(code, null, user);

				Client.Busy(code, div, im);

				// RefreshInterval is in seconds and setTimeout takes milliseconds; for example, 60
				// becomes setTimeout(..., 60000).
				code.Append(" setTimeout('jsRefresh(window);', " + DravaTor.C.Portlets.RefreshInterval(user.ID, conn) * 1000 + "); "); //REFRESH JAVASCRIPT

				Client.Images(code, true, true, null, true, user);

				Client.JavaScript2(code);

				js.Text = code.ToString();
				conn.ClientEvents.Register(js2);
			}

			//POST BACK
			else
			{
				// An invalid page counter sends the user to the error URL. The one exception is
				// when there are no portlets and Login1.IsPostBack2 is true.
				int count = portlets != null ? portlets.Rows.Count : 0;

				//CHECK PAGE COUNTER
				if (!PageCounter.IsValid(hfPageCounter, user)) 
					if (count != 0 || !Login1.IsPostBack2)
						Redirect(PageCounter.ConnectionErrorUrl(2));

				// Stores the scroll position posted back in the hidden fields.
				Scroll.Save_ViewPage(Parser.ToInt32(hfScrollX.Value), Parser.ToInt32(hfScrollY.Value), 0, -1, user, conn);

				// Only event targets starting with "StringAnalyzer" cause the HTML portlets to be
				// updated.
				if (Client.EventTarget.StartsWith("StringAnalyzer"))
				{
					Update();
				}
			}

			//SETUP
			Client.SetupBusy(this.Page);
			DomLib.Setup(this.Page);
			
			conn.Log("Page_Load OK", DateTime.Now - t0, -1);
		}

		/// <summary>
		/// Adds Page Processing Time
		/// </summary>
		private void Portlets_PreRender(object sender, System.EventArgs e)
		{
			// Measured from the t0 field, so the time shown covers everything from OnInit onward.
			this.Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - t0) + " -->");
		}

		private void Portlets_Unload(object sender, System.EventArgs e)
		{
			if (portlets != null)
			{
				portlets.Dispose();
				portlets = null;
			}
			if (portletcolumns_table != null)
			{
				portletcolumns_table.Dispose();
				portletcolumns_table = null;
			}

			// Redirect may already have closed and disposed the connection; the IsDisposed check
			// keeps Unload from logging and closing it again.
			if (!conn.IsDisposed)
			{
				conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
				conn.Close();
				conn.Dispose();
			}
		}

		#endregion PAGE

		#region ON INIT

		protected override void OnInit(EventArgs e)
		{
			// Called before base.OnInit, so Page_Load is wired before any later events fire.
			InitializeComponent();
			base.OnInit(e);

			t0 = System.DateTime.Now;
			
			//CREATE CONNECTION & OPEN CONNECTION

            conn = new DbConnection(Conn.ConnectionString);
            
            // View state loading, Page_Load and every portlet use this one open connection.
            conn.Open();

			//IMPERSONATE
			if (!this.Page.IsPostBack)
			{
				// If impersonation throws, the session is abandoned and the header frame is
				// redirected.
				bool failed = false;
				try
				{
					LoginManagement.ImpersonateSession(this.Page, conn);
				}
				catch
				{
					failed = true;
				}
				if (failed)
				{
					Session.Abandon();
					Redirect("header", "Header.aspx");
				}
			}

			//USER SETTINGS
            user = DravaTor.C.User.Current;
			
			//CHECK UNDER CONSTRUCTION -> REFRESH / EXIT
			Sys.CheckUnderConstruction(user, new DbConnection[] { conn });
			
			//INIT
			conn.Register(null, null, this.Page, null, user);
			conn.EnableLogging = true; //DEBUG

			// Sets the thread culture from Parser.DateCulture so later parsing and formatting use
			// that culture.
			Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
			Client.RegisterDateSeparator(Page, user);

			css = new DravaTor.C.Moduls.CSS(false, conn);

			//PORTLETS
			if (AppGroupInfo.Get_ID(true, user, conn) == QS.AppGroup.ToString())
			{
				// Portlets load only when the user's app group ID equals the query-string app
				// group. Otherwise portlets stays null, and Page_Load and Update skip all portlet
				// work.
				portlets = DravaTor.C.Portlets.Get(user.ID, user.Language, true, conn);
				portletcolumns_table = ColumnInfo.PortletColumns(0, 0, user, conn);
				// Column definitions are keyed by "query" and "ctype" for PortletDataGrid.
				Hashtable portlet_table_rows = Data.Hashtable(portletcolumns_table, "query", "ctype");

				foreach (DataRow portlet in portlets.Rows)
				{
					//GET VIEWFIELDINFO
					ViewFieldInfo vf = new ViewFieldInfo(Parser.ToInt32(portlet["viewfield"]), conn);

					// Rows whose view field resolves to ID 0 get no control.
					if (vf.ID != 0)
					{
						//CREATE QUERYBUILDER
						C.QueryBuilder qb = vf.Type == "DataGrid" ? new C.QueryBuilder(vf.Query, user, conn) : null;

						//LOAD CONTROL
						Control control = null;
						// Both RichText and HTML use PortletHTML. A DataGrid whose QueryBuilder
						// reports Statistics loads PortletDataGrid2. Any other type creates no
						// control.
						switch (vf.Type)
						{
							//LOAD HTML
							case "RichText": control = LoadControl("PortletHTML.ascx");	break;
							case "DataGrid": control = LoadControl("PortletDataGrid" + (qb.Statistics ? "2" : "") + ".ascx"); break;
							case "Chart": control = LoadControl("PortletChart.ascx"); break;
							case "News": control = LoadControl("PortletNews.ascx"); break;
							case "eMail": control = LoadControl("PortletEmail.ascx"); break;
							case "HTML": control = LoadControl("PortletHTML.ascx"); break; //BACKWARD COMPATIBLITY
						}

						if (control != null)
						{
							int columnID = Parser.ToInt32(portlet["columnid"]);
							switch (columnID)
							{
								case 1: ph1.Controls.Add(control); break;
								case 2: ph2.Controls.Add(control); break;
								case 3: ph3.Controls.Add(control); break;
							}

							// The ID must match the "P"+id lookups in Page_Load and Update.
							// Controls are rebuilt here on every request, postbacks included, so
							// that they exist for later lookups.
							control.ID = "P" + portlet["id"];

							//INIT CONTROL
							if (control is PortletHTML)
							{
								((PortletHTML)control).InitControl(portlet, vf, user, conn);
							}
							else if (control is PortletDataGrid)
							{
								((PortletDataGrid)control).InitControl(portlet, vf, portlet_table_rows, qb, user, conn);
							}
							else if (control is PortletDataGrid2)
							{
								((PortletDataGrid2)control).InitControl(portlet, vf, qb, user, conn);
							}
							else if (control is PortletChart)
							{
								((PortletChart)control).InitControl(portlet, vf, user, conn);
							}
							else if (control is PortletNews)
							{
								((PortletNews)control).InitControl(portlet, vf, user, conn);
							}
							else if (control is PortletEmail)
							{
								((PortletEmail)control).InitControl(vf, user, conn);
							}
						}
					}
				}
			}

			// Registered here, after the portlets are built; Unload releases the tables and the
			// connection.
			this.PreRender += new System.EventHandler(this.Portlets_PreRender);
			this.Unload += new System.EventHandler(this.Portlets_Unload);

            conn.Log("OnInit OK", DateTime.Now - t0, -1);
		}

		#endregion ON INIT

		void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Walks the portlet rows again and refreshes only PortletHTML controls; all other portlet
		/// types are left unchanged.
		/// </summary>
		internal void Update()
		{
			if (portlets != null)
			{
				foreach (DataRow portlet in portlets.Rows)
				{
					Control control = null;
					switch (Parser.ToInt32(portlet["columnid"]))
					{
						case 1: control = ph1.FindControl("P" + portlet["id"]); break;
						case 2: control = ph2.FindControl("P" + portlet["id"]); break;
						case 3: control = ph3.FindControl("P" + portlet["id"]); break;
					}

					if (control != null)
					{
						if (control is PortletHTML)
						{
							((PortletHTML)control).Update();
						}
					}
				}
			}
		}

		#endregion
		#region DESIGNER

        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfScrollX;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfScrollY;
        protected System.Web.UI.WebControls.PlaceHolder ph1;
        protected System.Web.UI.WebControls.PlaceHolder ph2;
        protected System.Web.UI.WebControls.PlaceHolder ph3;
        protected System.Web.UI.WebControls.Literal lImage;
        protected System.Web.UI.WebControls.Label lblErrorMessage;
        protected DravaTor.Login Login1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfPageCounter;
        protected System.Web.UI.WebControls.Literal js2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.WebControls.LinkButton bt;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divWizards;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divWizard1;
		protected System.Web.UI.WebControls.HyperLink hlWizard2;
		protected System.Web.UI.WebControls.HyperLink hlWizard3;
		protected System.Web.UI.WebControls.HyperLink hlWizard4;
		protected System.Web.UI.WebControls.HyperLink hlWizard5;
		protected System.Web.UI.WebControls.Literal title;
        /// <summary>
        /// Rows in portlets are read for the id, columnid and viewfield columns; both tables are
        /// disposed by Redirect or Unload.
        /// </summary>
        private DataTable portlets, portletcolumns_table;

        /// <summary>
        /// Shared by all page code and the portlets. It is opened in OnInit and closed by Redirect
        /// or Unload.
        /// </summary>
        internal DbConnection conn;
        internal DravaTor.C.User user;
        internal DravaTor.C.Moduls.CSS css;

        /// <summary>
        /// Set at the start of OnInit and used for the processing-time comment and the log entries.
        /// </summary>
        internal DateTime t0;

		#endregion
	}
}
