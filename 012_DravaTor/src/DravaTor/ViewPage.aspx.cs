/*
 * Renders one configured view page and runs its actions, using a shared database connection that
 * OnInit opens and that either a Redirect method or the Unload handler closes. OnInit signs in the
 * user, loads the page definition and, for standard pages, builds the field controls. Page_Load
 * then works by request kind. On a first request it picks a path from the page type: it shows the
 * controls or a setup wizard, or it redirects to a URL, a form or a new message. On a postback it
 * checks the page counter, reads textbox values, saves the scroll position and refreshes the
 * fields when needed.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using DravaTor.C;

namespace DravaTor
{
public class ViewPage : System.Web.UI.Page
{
	#region Web Form Designer generated code

	protected HtmlInputHidden hfScrollY;
	protected HtmlInputHidden hfScrollX;
	protected HtmlTable ToolbarTable;
	protected HtmlInputHidden hfListOfControls;
	protected System.Web.UI.WebControls.PlaceHolder ph;
	protected DragDrop DragDrop1;
	protected Label lblErrorMessage;
	protected Literal js;
	protected Literal js2;
	protected HtmlInputHidden hfPageCounter;
	protected Literal jstab;
	protected Literal tab;
	protected HtmlInputHidden hfTab;
	protected HtmlGenericControl div;
	protected HtmlImage im;
	protected LinkButton bt;
	protected HtmlGenericControl divWizards;
	protected HtmlGenericControl divWizard1;
	protected HyperLink hlWizard2;
	protected DropDownList ddlTable;
	protected Literal title;
	protected Literal style;
	/// <summary>
	/// Opened at the start of OnInit, before view state is loaded through it. It is also used for
	/// logging and every query on the page.
	/// </summary>
	internal DbConnection conn;
	internal DravaTor.C.User user;
	/// <summary>
	/// Created only for page type 0, so it is null on URL, form and message pages. It is disposed
	/// and set to null on redirect and unload.
	/// </summary>
	internal DravaTor.C.ExtendedViewFieldInfo evi;
	internal DravaTor.C.Moduls.CSS css;
	/// <summary>
	/// Set at the start of OnInit and used to measure the whole request time for the log and the
	/// PreRender comment.
	/// </summary>
	internal DateTime t0;
	private DravaTor.C.ViewPageInfo vpi;

	/// <summary>
	/// View state is kept through DravaTor.C.ViewState under the key "VSP" using the page
	/// connection, so conn must already be open when ASP.NET loads or saves state; OnInit opens it
	/// before base processing reaches these calls.
	/// </summary>
	protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.C.ViewState.Load("VSP", conn); }
	protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.C.ViewState.Save("VSP", viewState, conn); }

	/// <summary>
	/// Read from the raw posted form because OnInit uses it before ASP.NET has copied posted values
	/// into the hidden field. It is null on the first request.
	/// </summary>
	public string ListOfControls
	{
		get { return Request.Form[hfListOfControls.UniqueID]; }
	}

	/// <summary>
	/// Disposes the field info, logs the total time and closes the connection before redirecting.
	/// The Unload handler checks IsDisposed so the connection is not closed twice.
	/// </summary>
	public void Redirect(string url)
	{
		if (evi != null)
		{
			evi.Dispose();
			evi = null;
		}

		conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0);
		conn.Close();
		conn.Dispose();
		
		Response.Redirect(url);
	}	

	/// <summary>
	/// Clears any buffered output and writes the client scripts plus a redirect aimed at the named
	/// frame. css is still null when this runs from OnInit after a failed sign-in, so no wait page
	/// is written then.
	/// </summary>
	public void Redirect(string frame, string url)
	{
		if (evi != null)
		{
			evi.Dispose();
			evi = null;
		}

		conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0);
		conn.Close();
		conn.Dispose();

		Response.Clear();
		Response.Write(C.Client.Scripts());
		C.Client.Redirect(Response, frame, url);
		if (css != null) Response.Write(css.WaitPage(System.Config.Dots2Root, null));
		Response.End();
	}

	public string ErrorMessage
	{
		get { return lblErrorMessage.Text; }
		set { lblErrorMessage.Text = value; }
	}

	private void Page_Load(object sender, System.EventArgs e)
	{
		DateTime dtPageLoad = DateTime.Now;

		//check the IP address
		if (user.ID != 2)
		{
			string ipaddress = C.Sys.IPAddress;
			if (user.IPAddress != ipaddress)
			{
				C.Sys.InformAdministrator_AutoLogout(Page, null, ipaddress, user);
				Session.Abandon();
				Redirect("header", "Header.aspx");
			}
		}

		Page.RegisterClientScriptBlock("history.forward", Client.JavaScript("history.forward();"));
		title.Text = C.Html.FormatTitle(user.Translate(vpi.Name), user);

		if (!Page.IsPostBack)
		{
			C.PageCounter.Add(hfPageCounter, user, conn);

			// Local administrators working outside a product connection get the view page toolbar
			// loaded into the menu frame.
			if (user.AdministratorRights && user.Local && !user.DravaTorConnection)
				C.Client.RedirectIfNeeded(Page, "menu", "ViewPage_ToolBar.aspx?viewpage=" + vpi.ID);

			if (evi != null && evi.Tab != 0) 
				C.HeaderTable.OnLoad(conn.ClientEvents, evi.HeaderTable, evi.Tab, hfTab);

			C.Client.Busy_OnLoad(conn.ClientEvents, div);

			if (user.ID != 2 && C.Sys.Statistics)
				new C.ViewPageInfo3().WriteStatistics(vpi, user);

			switch (vpi.Type)
			{
				case 0: //Standard
					evi.FillControls(Page, vpi);

					// The assignment sets visibility in both cases. The wizard shows only to
					// administrators on a standard page that has no fields yet.
					if (divWizards.Visible = user.AdministratorRights && evi.Count == 0)
					{
						divWizard1.InnerText = user.Join(" ", user.Dictionary[1038], user.Translate(vpi.Name));

						DataTable dt = C.FormInfo.Get(vpi.App, user.Language, conn);
						C.Controls.ddl_Fill(ddlTable, "", dt);
						dt.Dispose(); dt = null;
						// The form list stays visible only when the application has forms. Index 0
						// holds a placeholder with value "0", which ddlTable_SelectedIndexChanged
						// ignores. The onchange script blocks the placeholder and any change the
						// user declines to confirm.
						if (ddlTable.Visible = ddlTable.Items.Count != 0)
						{
							hlWizard2.Text = user.Join("", user.Dictionary[205], "...");
							hlWizard2.ToolTip = user.Dictionary[201];
							hlWizard2.Attributes["onclick"] = "var ddl = " + C.Client.ID(ddlTable) + "; ddl.style.display = jsDisplay(ddl.style.display == 'none'); return false;";

							ddlTable.Items.Insert(0, new ListItem(user.Join("", user.Dictionary[852], ".."), "0"));
							ddlTable.Attributes["onchange"] = "if (this.selectedIndex == 0) return false; if (!confirm2('" + Client.Text(user.Dictionary[1130]) + "')) return false;";

							C.Controls.SetDisplay(ddlTable.Style, false);
						}

						// A 200px spacer keeps room under the wizard so the form list has space to
						// open.
						Literal l2 = new Literal();	
						l2.Text = "<div style=\"height:200px\"></div>";
						ph.Controls.Add(l2);
					}

					if (evi.OpenTab) 
						tab.Text = "<img src=\"Images/1x1.gif\" width=\"1\" height=\"17\" border=\"0\" style=\"border-left:#919b9c 1px solid;\">" + evi.FinishTab(); 

					StringBuilder b = new StringBuilder();
					// Emits the classes f0 and f1, whose widths are the widest sizes recorded in
					// evi.max. For example, max[0] = 120 gives ".f0 { width: 120px; ... }".
					b.Append("<style type=\"text/css\">.f0 { width: "); b.Append(evi.max[0]); b.Append("px; height: 1px; line-height: 1px; font-size: 1px; } .f1 { width: "); b.Append(evi.max[1]); b.Append("px; height: 1px; line-height: 1px; font-size: 1px; }</style>");
					style.Text = b.ToString();
				
					evi.SetupFirst(ToolbarTable, null, null, -1);
					break;
				// Administrators see a message with the page name instead of being sent away.
				// Other users get the URL after StringAnalyzer.Eval expands it, and an empty
				// result leaves the page as it is.
				case 1: //URL
					if (user.AdministratorRights)
					{
						divWizard1.InnerText = user.Join(" ", user.Dictionary[1038], user.Translate(vpi.Name));
						ddlTable.Visible = false;
					}
					else
					{
						string url_ = vpi.Url;
						DravaTor.C.StringAnalyzer.Eval(ref url_, null, null, null, null, null, false, false, user, conn);
						if (url_.Length != 0)
						{
							// The #signature# check runs on the stored URL, ignoring case, not on
							// the expanded one. The connection is closed by hand because
							// Response.End stops the request. IE follows a clicked hidden anchor,
							// while other browsers set location.
							if (vpi.Url.ToLower().IndexOf("#signature#") != -1)
							{
								conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0);
								conn.Close();
								conn.Dispose();

								StringBuilder b3 = new StringBuilder();
								C.Client.Scripts(b3);
								b3.Append(css.WaitPage(System.Config.Dots2Root, DomLib.IsIE ? "<a id=\"link\" href=\"" + url_ + "\"></a>" + Client.JavaScript(C.Client.ClickButton("link")) : Client.JavaScript("location = '" + Client.Text(url_) + "';")));
								Response.Clear();
								Response.Write(b3.ToString());
								Response.End();
							}
							else
							{
								// The prefix lengths are 10 and 11 characters, so only the query
								// string is passed on. For example, "ngef.aspx?a=1" gives "a=1".
								if (url_.StartsWith("ngef.aspx?"))
									C.Sys.AddExternalFunctionParameters(url_.Substring(10));
								else if (url_.StartsWith("ngefx.aspx?"))
									C.Sys.AddExternalFunctionParameters(url_.Substring(11));

								Redirect(url_);
							}
						}
					}
					break;
				case 2: //Form
					if (vpi.Form != 0)
					{
						// With OpenFirstRecord set, the row with the lowest id is opened. A result
						// of 0 leaves the id parameter out. Administrators also get a refresh
						// parameter.
						string url = "Form.aspx?form=" + vpi.Form + "&viewpage=" + vpi.BackViewPage;
					
						if (vpi.OpenFirstRecord)
						{
							int id = Data.ExecuteScalar2("SELECT id FROM " + new C.FormInfo(vpi.Form, conn).DbName + " ORDER BY id", conn);
							if (id != 0) 
								url += "&id=" + id;
						}
						if (user.AdministratorRights) 
							url += "&refresh=";

						Redirect(url);
					}
					else
					{
						divWizard1.InnerText = user.Join(" ", user.Dictionary[1038], user.Translate(vpi.Name));
						ddlTable.Visible = false;
					}
					break;
				case 3: //New Message
					Redirect("Mailbox/NewMessage.aspx?viewpage=" + vpi.BackViewPage);
					break;
			}

			C.Scroll.InitScript(hfScrollX, hfScrollY, hfTab, conn.ClientEvents, vpi.ID, user, conn);
			if (evi != null)
			{
				// Resets the stored tab index to 0 when the page has no tabs or the saved index is
				// out of range. For example, Tab = 3 and hfTab "3" gives "0".
				if (evi.Tab == 0 || Parser.ToInt32(hfTab.Value) >= evi.Tab)
					hfTab.Value = "0";
			}

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			if (user.Local) 
				C.Client.Title(sb, user.Translate(vpi.Name), user);
			C.Client.Busy(sb, div, im);
			// The refresh interval is stored in seconds, so 60 becomes setTimeout(..., 60000).
			sb.Append(" setTimeout('jsRefresh(window);', "); sb.Append(vpi.RefreshInterval * 1000); sb.Append("); ");
			C.Client.Images(sb, true, true, null, true, user);
			// A script error left in C.Script.Error is shown once and then cleared, so it does not
			// appear on later pages.
			if (C.Script.Error != null && C.Script.Error.ToString() != "")
			{
				ErrorMessage = C.Script.Error.ToString();
				C.Script.Error = null;
			}
			Client.JavaScript2(sb);

			js.Text = sb.ToString();
			conn.ClientEvents.Register(js2);

			if (Session["LoadDate"] != null) Session["LoadDate"] = null;
		}
		else
		{
			// A stale or reused page counter redirects to the connection error page before any
			// posted data is used.
			if (!DravaTor.C.PageCounter.IsValid(hfPageCounter, user))
				Redirect(C.PageCounter.ConnectionErrorUrl(2));

			//saving all textbox before update
			if (evi != null)
			{
				// Textbox values are copied into evi before anything else, so that Update and
				// scripts later in the postback see what the user typed.
				for (int i = 0; i < evi.Count; ++i)
				{
					if (evi.Type(i) == "TextBox")
						((_TextBox)evi.FindControl(Page, i)).GetValue(evi);
				}
			}
			DravaTor.C.Scroll.Save_ViewPage(Parser.ToInt32(hfScrollX.Value), Parser.ToInt32(hfScrollY.Value), Parser.ToInt32(hfTab.Value), vpi.ID, user, conn);

			// Field controls are refreshed here only when the postback came from a StringAnalyzer
			// event target.
			if (Client.EventTarget.StartsWith("StringAnalyzer")) Update(false);
		}

		C.Client.SetupBusy(Page);
		DomLib.Setup(Page);

		conn.Log("Page_Load OK", DateTime.Now - dtPageLoad);
	}

	private void ViewPage_PreRender(object sender, System.EventArgs e)
	{
		// Writes the elapsed time since OnInit into an HTML comment in the page.
		Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - t0) + " -->");
	}

	private void ViewPage_Unload(object sender, EventArgs e)
	{
		if (evi != null) 
		{	
			evi.Dispose();
			evi = null;
		}

		// The connection may already be closed by a Redirect that ran earlier in this request.
		if (!conn.IsDisposed)
		{
			conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0);
			conn.Close();
			conn.Dispose();
		}
	}

	/// <summary>
	/// The order matters. The connection is opened before any code that uses it, including view
	/// state loading. The user is resolved before the page definition, and evi must exist before
	/// the controls are created so that their view state can load.
	/// </summary>
	protected override void OnInit(EventArgs e)
	{
		InitializeComponent();
		base.OnInit(e);

		t0 = DateTime.Now;
		conn = new DbConnection(C.Conn.ConnectionString);
		conn.Open();

		if (!Page.IsPostBack)
		{
			bool failed = false;
			// Impersonation runs only on first requests. Any exception from it ends the session
			// and redirects the header frame.
			try { C.LoginManagement.ImpersonateSession(Page, conn); }
			catch { failed = true; }
			if (failed)
			{
				Session.Abandon();
				Redirect("header", "Header.aspx");
			}
		}

		user = C.User.Current;
		C.Sys.CheckUnderConstruction(user, conn);
		user.Preview = false;
		conn.Register(null, null, Page, lblErrorMessage, user);
		conn.EnableLogging = true;
		// Sets the thread culture from Parser.DateCulture, so dates in this request are parsed and
		// formatted by it.
		System.Threading.Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
		C.Client.RegisterDateSeparator(Page, user);
		vpi = new C.ViewPageInfo(C.QS.ViewPage, conn);
		css = new C.Moduls.CSS(false, conn);

		if (vpi.Type == 0) 
		{
			evi = new C.ExtendedViewFieldInfo(vpi.ID, ListOfControls, user, conn);
			evi.css = css;
			evi.hfTab = hfTab;
			evi.jstab = jstab;
			evi.InitControls(Page, ph);
			// Writes the control list into a hidden field so the next postback can rebuild the
			// same controls from it.
			hfListOfControls.Value = evi.ListOfControls;
		}

		PreRender += new System.EventHandler(this.ViewPage_PreRender);
		Unload += new EventHandler(ViewPage_Unload);

		// Saving the drag-and-drop layout goes through Button_Click.
		DragDrop1.Button.Click += new EventHandler(Button_Click);
		conn.Log("OnInit OK", DateTime.Now - t0);
	}
	
	#endregion

	private void InitializeComponent()
	{    
		ddlTable.SelectedIndexChanged += new System.EventHandler(this.ddlTable_SelectedIndexChanged);
		Load += new System.EventHandler(this.Page_Load);
	}

	/// <summary>
	/// Refreshes every field by looking up its type name in a shared map and calling that control's
	/// Update. Fields with a null or unknown type are skipped. DataGrid fields may be either of two
	/// control classes. beforePrint is passed only to the grid kinds that take it.
	/// </summary>
	internal void Update(bool beforePrint)
	{
		// The type-name map is built once and kept in NameMaps.ViewFieldTypes; its numbers must match the NameMaps.ViewFieldType
		// values used in the switch below.
		if (NameMaps.ViewFieldTypes == null)
		{
			// A Hashtable with capacity 32 and load factor 0.5 holds the 16 names without growing.
			Hashtable h = new Hashtable(32, 0.5F); 
			h.Add("TextBox", 0);
			h.Add("Title", 1);
			h.Add("Tab", 2);
			h.Add("RichText", 3);
			h.Add("History", 4);
			h.Add("DataGrid", 5);
			h.Add("LiteDataGrid", 6);
			h.Add("DataSet", 7);
			h.Add("Calendar", 8);
			h.Add("TimeTable", 9);
			h.Add("Planner", 10);
			h.Add("Chart", 11);
			h.Add("Map", 12);
			h.Add("Tree", 13);
			h.Add("HTML", 14);
			h.Add("JavaScript", 15);
			NameMaps.ViewFieldTypes = h;
		}

		conn.Register(null, null, Page, lblErrorMessage, user);
		for (int i = 0; i < evi.Count; ++i)
		{
			Control c = evi.FindControl(Page, i);
			string type = evi.Type(i);
			if (type == null) continue;
			object ed = NameMaps.ViewFieldTypes[type];
			if (ed == null) continue;
			switch ((int)ed)
			{
				case (int)NameMaps.ViewFieldType.TextBox: ((_TextBox)c).Update(evi, i); break;
				case (int)NameMaps.ViewFieldType.Title: ((_Title)c).Update(evi, i); break;
				case (int)NameMaps.ViewFieldType.Tab: ((_Tab)c).Update(evi, i); break;
				case (int)NameMaps.ViewFieldType.RichText: ((_RichText)c).Update(evi, i); break;
				case (int)NameMaps.ViewFieldType.History: ((_History)c).Update(evi); break;
				case (int)NameMaps.ViewFieldType.DataGrid:
					if (c is _DataGrid)
						((_DataGrid)c).Update(evi, i);
					else
						((_DataGrid2)c).Update(evi, beforePrint);
					break;
				case (int)NameMaps.ViewFieldType.LiteDataGrid:
					((_LiteDataGrid)c).Update(evi, i, beforePrint);
					break;
				case (int)NameMaps.ViewFieldType.DataSet: ((_DataSet)c).Update(evi); break;
				case (int)NameMaps.ViewFieldType.Calendar: ((_Calendar)c).Update(evi, i); break;
				case (int)NameMaps.ViewFieldType.TimeTable: ((_TimeTable)c).Update(evi); break;
				case (int)NameMaps.ViewFieldType.Planner: ((_Planner)c).Update(evi); break;
				case (int)NameMaps.ViewFieldType.Chart: ((_Chart)c).Update(false); break;
				case (int)NameMaps.ViewFieldType.Map: ((_Map)c).Update(evi); break;
				case (int)NameMaps.ViewFieldType.Tree: ((_Tree)c).Update(evi, false); break;
				case (int)NameMaps.ViewFieldType.HTML: if (c is _HTML) ((_HTML)c).Update(evi, i); else if (c is _SMS) ((_SMS)c).Update(); break;
				case (int)NameMaps.ViewFieldType.JavaScript: ((_JavaScript)c).Update(evi, i); break;
			}
		}
	}
	/// <summary>
	/// Refreshes only the statistic grids: _DataGrid2 controls, and LiteDataGrids whose query
	/// builder has Statistics set.
	/// </summary>
	internal void UpdateStatDataGrids(bool beforePrint)
	{
		conn.Register(null, null, Page, lblErrorMessage, user);
		for (int i = 0; i < evi.Count; ++i)
		{
			Control c = evi.FindControl(Page, i);
			string type = evi.Type(i);

			switch (type)
			{
				case "DataGrid":
					if (c is _DataGrid2) ((_DataGrid2)c).Update(evi, beforePrint);
					break;
				case "LiteDataGrid":
					_LiteDataGrid dg = (_LiteDataGrid)c;
					if (dg.qb.Statistics) dg.Update(evi, i, beforePrint);
					break;
			}
		}
	}

	/// <summary>
	/// Saves the dragged layout of this page's fields into "sviewfields" and clears the field
	/// cache. It then reloads the page with the current scroll position.
	/// </summary>
	private void Button_Click(object sender, EventArgs e)
	{
		DataTable dt = C.ViewFieldInfo.Get(vpi.ID, conn);
		DragDrop1.Save("sviewfields", dt, false);
		dt.Dispose(); dt = null;
		C.ViewFieldInfo.ClearCache(true, conn);

		Redirect(C.DragDrop.Url(hfScrollX, hfScrollY));
	}
	/// <summary>
	/// Runs the script for the given action. Its commands run inside a transaction on conn, and a
	/// second connection is passed to the script alongside it. A template attaches a printing
	/// process and makes the final Update run in print mode. On an exception the transaction is
	/// rolled back, the message is shown and alerted, and null is returned.
	/// </summary>
	internal C.Script RunScript(int action, string template)
	{
		DbConnection conn2 = new DbConnection(C.Conn.ConnectionString);
		conn2.Open();
		conn2.EnableLogging = true;
		if (template != null) conn2.PrintingProcess = new PrintingProcess(null, null, template, null, 0, vpi.ID);
		C.Script script = new C.Script(0, action, C.Sys.Synchro && !C.Sys.DenySynchro, Page, user, conn, conn2);
		script.evi = evi;

		if (script.Commands.Rows.Count != 0)
		{
			DbCommand cmd = new DbCommand(conn);
			cmd.Transaction = conn.BeginTransaction();
			try
			{
				script.Execute(null, cmd, lblErrorMessage, null, null);
				script.UpdateDatabase(cmd);
				cmd.Transaction.Commit();
			}
			catch (System.Exception exception)
			{
				cmd.Transaction.Rollback();
				cmd.Dispose();
				script.Dispose(); script = null;
				conn2.Close();
				conn2.Dispose();
				ErrorMessage = exception.Message + Client.JavaScript(C.Client.Alert(exception.Message));
				return null;
			}

			cmd.Dispose();
			script.ExecuteScheduledScripts();
		}

		conn2.Close();
		conn2.Dispose();

		// Synchronisation starts only when the script actually had commands to run.
		if (script.Commands.Rows.Count != 0)
		{
			StartSynchro("ViewPage/RunScript");
		}
		script.ExecuteRedirects(0);
		Update(!(template == null));
		return script;
	}
	/// <summary>
	/// The flag limits this to one synchronisation thread per page instance, however many scripts
	/// run.
	/// </summary>
	private void StartSynchro(string source)
	{
		if (startSynchro_OK) return;
		startSynchro_OK = true;

		C.SynchroThread synchroThread = new C.SynchroThread(source, user, conn);
		synchroThread.Start();
	}
	private bool startSynchro_OK = false;

	/// <summary>
	/// Only administrators can use this. The chosen form gets a grid field over a new query for
	/// that form. Unless the page is only for portlets, it also gets a line space and a "New
	/// Record" button that opens the form. The caches are then cleared and the page is reloaded.
	/// </summary>
	private void ddlTable_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		if (!user.AdministratorRights) return;
	   
		int form = Parser.ToInt32(ddlTable.SelectedValue);
		if (form != 0)
		{
			DbCommand cmd = new DbCommand(conn);
			ArrayList rights = C.ViewPageInfo.LoadRights(vpi.ID, conn);

			C.ViewFields.DataGrid grid = new DravaTor.C.ViewFields.DataGrid(0, null);
			grid.ViewPage = vpi.ID;
			grid.Name = vpi.Name;
			grid.Query = C.QueryBuilder.Save(0, form, 0, 0, "ASC", 0, 0,
				null, null, false, false, false, false, null, null, null, null, null);
			grid.NewRecord = false;
			grid.ShowFilters = !vpi.OnlyForPortlet;
			grid.Rights = rights;
			grid.Save(cmd);

			if (!vpi.OnlyForPortlet)
			{
				C.ViewFields.Space space = new DravaTor.C.ViewFields.Space(0, null);
				space.ViewPage = vpi.ID;
				space.Line = true;
				space.Rights = rights;
				space.Save(cmd);

				C.ViewFields.Button button = new DravaTor.C.ViewFields.Button(0, null);
				button.ViewPage = vpi.ID;
				button.Name = user.Dictionary[623]; //New Record
				button.OnClickType = 1;
				button.Form = form;
				button.Rights = rights;
				button.Save(cmd);
			}

			cmd.Dispose();
			C.ViewFieldInfo.ClearCache(true, conn);
			C.QueryBuilder.ClearCache(true, conn);
			
			Redirect("ViewPage.aspx?viewpage=" + vpi.ID);
		}
	}
}
}
