/*
 * Edits one record of a configurable form as an ASP.NET page. OnInit opens the page's database
 * connection, loads the record into a DataSaverSynchro and builds the field controls through
 * ExtendedColumnInfo. Page_Load then fills those controls, sets up the toolbar buttons and emits
 * the client scripts they depend on. Button postbacks go to Save, the delete handler or RunScript,
 * which copy posted values into the record once, run the form's scripts inside database
 * transactions and leave through GoBack or Redirect. Both Redirect overloads and Form_Unload
 * release the shared connection and column info. View state is kept on the server: per picker URL
 * in the session, otherwise through the connection.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mail;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Page code-behind; the protected fields below are bound to the markup controls of the same
	/// name.
	/// </summary>
	public class Form : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.PlaceHolder ph;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btBack;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfOwner;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfScrollY;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfScrollX;
		protected System.Web.UI.WebControls.PlaceHolder ph2;
		protected System.Web.UI.WebControls.Button btSynchronize;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable2;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable1;
		protected System.Web.UI.WebControls.Literal f0_1;
		protected System.Web.UI.WebControls.Literal f1_1;
		protected System.Web.UI.WebControls.Literal f0_2;
		protected System.Web.UI.WebControls.Literal f1_2;
		protected MultiListBox GroupsUsers;
		protected System.Web.UI.WebControls.Label lblGroupsUsers;
		protected System.Web.UI.WebControls.Label lblIDs;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfListOfControls;
		protected Login Login1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfID;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfv;
		protected DragDrop DragDrop1;
		protected System.Web.UI.HtmlControls.HtmlAnchor gu;
		protected System.Web.UI.HtmlControls.HtmlAnchor ab;
		protected _Space space;
		protected System.Web.UI.WebControls.Button btSave2;
		protected System.Web.UI.WebControls.Button btSave3;
		protected System.Web.UI.WebControls.Literal lErrorMessage;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Literal lSave;
		protected System.Web.UI.WebControls.Literal lDelete;
		protected System.Web.UI.WebControls.Literal onerror;
		protected System.Web.UI.WebControls.Button btUpdate;
		protected System.Web.UI.WebControls.Button btUpdate2;
		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.WebControls.Literal js2;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfUser;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfPageCounter;
		protected System.Web.UI.WebControls.Button btPreview;
		protected System.Web.UI.WebControls.Literal tab;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfTab;
		protected System.Web.UI.WebControls.Literal jstab;
		protected System.Web.UI.WebControls.Literal jssubmit;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div_ph2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl spacer;
		protected System.Web.UI.WebControls.Literal lThemes;
		protected System.Web.UI.WebControls.Button btSaveForm;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfSaveForm;
		protected System.Web.UI.WebControls.Literal lBack;
		protected System.Web.UI.WebControls.Literal jsholidays;
		protected System.Web.UI.WebControls.Literal title;
		protected System.Web.UI.WebControls.Literal style;
		
		/// <summary>
		/// Main connection for the request, opened in OnInit and closed by whichever of Redirect or
		/// Form_Unload runs first. Save, delete and RunScript open a second connection alongside
		/// it, while their transactions run on this one.
		/// </summary>
		internal DbConnection conn;
		
		/// <summary>
		/// Current user taken from C.User.Current in OnInit; Save replaces it when a user edits
		/// their own susers record.
		/// </summary>
		internal DravaTor.C.User user;

		/// <summary>
		/// Record being edited, created in OnInit; newdata holds current values and history the
		/// last loaded or saved ones.
		/// </summary>
		internal DravaTor.C.DataSaverSynchro ds;
		/// <summary>
		/// Per-control metadata and control factory for the form; disposed, and set to null, in
		/// Redirect and Form_Unload.
		/// </summary>
		internal DravaTor.C.ExtendedColumnInfo eci;

		internal DravaTor.C.Moduls.CSS css;

		internal bool ShowPassword;

		/// <summary>
		/// Request start time set in OnInit; it measures the durations written to the log and to
		/// the processing-time comment.
		/// </summary>
		internal DateTime t0;

		/// <summary>
		/// Set by Save from the slayout "restart" column. When true, both Redirect overloads send
		/// the top window to Restart/Default.aspx instead of the requested target.
		/// </summary>
		private bool refresh = false;

		/// <summary>
		/// True whenever the query string has a "picker" key, whatever its value; picker mode
		/// changes view state storage, redirects and the user check.
		/// </summary>
		private bool IsPicker {
			get { return Request.QueryString["picker"] != null; }
		}

		/// <summary>
		/// Numeric "vf" query value; when non-zero, the last opened detail is recorded and, on
		/// delete from a Tree view, reset.
		/// </summary>
		private int vf {
			get { return Parser.ToInt32(Request.QueryString["vf"]); }
		}

		/// <summary>
		/// Cuts the URL at the first "&amp;search=" and drops everything after it, so picker pages
		/// that differ only in search text share one session key. Example:
		/// "Form.aspx?picker=3&amp;id=5&amp;search=ab&amp;x=1" gives "Form.aspx?picker=3&amp;id=5".
		/// </summary>
		private string PickerUrl() {
			string s = Request.Url.ToString();
			int n = s.IndexOf("&search=");
			if (n != -1) s = s.Substring(0, n);
			return s;
		}

		/// <summary>
		/// Server-side view state. Picker pages read it from the session under PickerUrl(); other
		/// pages read it through ViewState.Load with the "VSP" key. On postbacks ASP.NET calls this
		/// after OnInit, so conn is already open here.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() {
			if (IsPicker) return Session[PickerUrl()];
			return DravaTor.C.ViewState.Load("VSP", conn);
		}

		/// <summary>
		/// Mirrors the load method. The disposed check skips storing when a Redirect has already
		/// closed the connection earlier in the request.
		/// </summary>
		protected override void SavePageStateToPersistenceMedium(object viewState) {
			if (IsPicker) Session[PickerUrl()] = viewState;
			else
				if (!conn.IsDisposed) DravaTor.C.ViewState.Save("VSP", viewState, conn);
		}

		/// <summary>
		/// Record id kept in the hfID hidden field so it survives postbacks; 0 means a new record.
		/// Save writes the id returned by ds.Save back through this setter.
		/// </summary>
		public int nID {
			get { return Parser.ToInt32(hfID.Value); }
			set { hfID.Value = value.ToString(); }
		}

		/// <summary>
		/// Owner user id, kept in a hidden field; OnInit sets it to the current user for new
		/// records or for records without an owner.
		/// </summary>
		private int Owner {
			get { return Parser.ToInt32(hfOwner.Value); }
			set { hfOwner.Value = value.ToString(); }
		}

		/// <summary>
		/// Edit permission: the user owns the record, the form allows modification, or the user has
		/// administrator rights. FormInfo.AllowModify must be loaded first, which OnInit does
		/// before it builds eci.
		/// </summary>
		internal bool GetOwner() {
			return (Owner == user.ID) || ds.FormInfo.AllowModify || user.AdministratorRights;
		}

		/// <summary>
		/// Read straight from the posted form rather than from the control, because OnInit needs it
		/// before ASP.NET loads posted values into controls; on a first GET it is null.
		/// </summary>
		public string ListOfControls {
			get { return Request.Form[hfListOfControls.UniqueID]; }
		}

		/// <summary>
		/// Releases eci and the connection before leaving, because Response.Redirect(url) ends the
		/// response and Form_Unload then finds conn disposed. Callers therefore do not continue
		/// after this call. With refresh set, it defers to the frame overload with nulls, which
		/// restarts the whole window.
		/// </summary>
		public void Redirect(string url) {
			if (refresh) Redirect(null, null);
			else {
				if (eci != null) {
					eci.Dispose();
					eci = null;
				}

				conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
				conn.Close();
				conn.Dispose();

				Response.Redirect(url);
			}
		}

		/// <summary>
		/// Replaces the whole response with a script page that either restarts the top window (when
		/// refresh is set) or sends the named frame to url, followed by a wait page. Response.End
		/// stops the request, so nothing after a call to it runs.
		/// </summary>
		public void Redirect(string frame, string url) {
			if (eci != null) {
				eci.Dispose();
				eci = null;
			}

			conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
			conn.Close();
			conn.Dispose();

			Response.Clear();
			Response.Write(C.Client.Scripts());
			if (refresh) C.Client.RedirectTop(Response, "Restart/Default.aspx?css=", false);
			else C.Client.Redirect(Response, frame, url);
			Response.Write(css.WaitPage(System.Config.Dots2Root, null));
			Response.End();
		}

		/// <summary>
		/// Makes Save idempotent within a request: once true, Save returns true without writing.
		/// RunScript clears it after executing script commands so a later save can run.
		/// </summary>
		private bool saved = false;

		/// <summary>
		/// Ensures posted values are copied into ds only once per request, even though Save, the
		/// delete handler, btUpdate and RunScript can each ask for them.
		/// </summary>
		private bool getValuesFromForm_OK = false;

		public string Message {
			get { return lblMessage.Text; }
			set { lblMessage.Text = value; }
		}

		public string ErrorMessage {
			get { return lErrorMessage.Text; }
			set { lErrorMessage.Text = value; }
		}

		/// <summary>
		/// Builds the page for a first request and, on postback, checks user and page counter
		/// before the button handlers run.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			DateTime t = DateTime.Now;

			// Apart from user id 2, a session whose client address no longer matches the address
			// stored on the user is reported to the administrator, abandoned, and the header frame
			// is reloaded.
			if (user.ID != 2) {
				string ipaddress = Sys.IPAddress;
				if (user.IPAddress != ipaddress) {
					Sys.InformAdministrator_AutoLogout(Page, null, ipaddress, user);
					Session.Abandon();
					Redirect("header", "Header.aspx");
				}
			}
			Page.RegisterClientScriptBlock("history.forward", Client.JavaScript("history.forward();"));

			title.Text = Html.FormatTitle(user.Translate(ds.FormInfo.Name), user);

			// Client script shared by the first load and postbacks. jsSaveForm blocks
			// non-administrators after a script error (docerror is set by jsOnError below), runs
			// client validation when present and then the form's own JavaScript check. It then
			// stores hf in hfSaveForm and clicks btSaveForm, so btSaveForm_Click decides where to
			// go after saving. It returns false to suppress the default action.
			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);
			s.Append("var nID = new Number(");
			s.Append(C.Client.ID(hfID));
			s.Append(".value); ");

			eci.jsSubmit(s);

			s.Append(" function jsSaveForm(hf, e) { ");
			if (!user.AdministratorRights) {
				s.Append("if (docerror) { ");
				s.Append(C.Client.Alert(user.Join(" ", user.Dictionary[721], user.Dictionary[174])));
				s.Append(" return false; } ");
			}
			s.Append("if ");
			s.Append("(typeof(Page_ClientValidate) != 'function' || Page_ClientValidate())");
			s.Append(" { ");
			// The wrapped form check ("if (!...) return false; ") is reused as the onclick prefix
			// of the save buttons further down; it stays empty when the form has no JavaScript.
			string script = ds.FormInfo.JavaScript;
			if (script.Length != 0) {
				script = "if (!" + eci.ReplaceVariables(script, true) + ") return false; ";
				s.Append(script);
			}
			s.Append(C.Client.ID(hfSaveForm));
			s.Append(".value = hf; jsSubmit(e); ");
			s.Append(C.Client.ClickButton(btSaveForm));
			s.Append(" } return false; }");
			s.Append(" function form_ResizeWindow() {");
			if (IsPicker) s.Append(" jsResizeWindow(800, document.forms[0].offsetHeight, 10, 0, 12, 15, false, false); jsMoveActionButtons(false); ");
			s.Append("}");
			Client.JavaScript2(s);
			jssubmit.Text = s.ToString();

			lblIDs.Text = eci.IDs.ToString();

			// First request only: everything down to UpdateDeleteButton prepares controls, buttons
			// and client scripts once; on postbacks they come back from view state.
			if (!Page.IsPostBack) {
				if (!IsPicker) PageCounter.Add(hfPageCounter, user, conn);

				hfUser.Value = user.ID.ToString();

				if (user.AdministratorRights && user.Local && !IsPicker && (Request.QueryString["refresh"] == null)) {
					C.Client.RedirectIfNeeded(Page, "menu", "Form_ToolBar.aspx?form=" + ds.FormInfo.ID);
				}

				if (eci.Tab != 0) HeaderTable.OnLoad(conn.ClientEvents, eci.HeaderTable, eci.Tab, hfTab);
				C.Client.Busy_OnLoad(conn.ClientEvents, div);

				// Form id 0 shows no toolbars and skips the rest of the setup.
				if (ds.FormInfo.ID == 0) {
					ToolbarTable1.Visible = ToolbarTable2.Visible = false;
					DomLib.Setup(Page);
					conn.Log("Page_Load OK", DateTime.Now - t, -1);
					return;
				} else {
					// A form made of exactly a Title followed by a Space marks the Space as the
					// active drag-and-drop item.
					if ((eci.Count == 2) && (eci.Type(0) == "Title") && (eci.Type(1) == "Space")) {
						C.DragDrop.ActiveItem = eci.ID(1);
					}
				}

				s = new StringBuilder();
				Client.JavaScript1(s);
				if (user.Local) C.Client.Title(s, user.Translate(ds.FormInfo.Name), user);
				C.Client.Busy(s, div, im);
				C.Client.Images(s, true, true, null, true, user);
				if (eci.rtb) C.Client.Images_RichTextBox(s);
				Client.JavaScript2(s);
				js.Text = s.ToString();

				// A form with no controls sends non-administrators to the login control instead of
				// an empty form.
				if ((eci.Count == 0) && !user.AdministratorRights) {
					Login1.Visible = true;
					ToolbarTable1.Visible = ToolbarTable2.Visible = false;
					conn.ClientEvents.Register(js2);
					DomLib.Setup(Page);
					conn.Log("Page_Load OK", DateTime.Now - t, -1);
					return;
				}

				// On user records, a user with the susergroups_rights right gets a list of groups,
				// with this user's current memberships preselected.
				if ((ds.FormInfo.DbName == "susers") &&
					Rights.HasRights("susergroups_rights", null, user, conn)) {
					GroupsUsers.Visible = true;
					lblGroupsUsers.Text = user.Dictionary[1021];
					DataTable dt = Rights.Groups(user, conn);
					GroupsUsers.SetAvailable(dt);
					GroupsUsers.Selected = Rights.Load_Users(nID, conn);
					dt.Dispose();
					dt = null;
				}

				// The mirror case on group records: all users are offered, the members of this
				// group are preselected, and sorting is turned off.
				if ((ds.FormInfo.DbName == "susergroups") &&
					Rights.HasRights("susergroups_rights", null, user, conn)) {
					GroupsUsers.Visible = GroupsUsers.DenySort = true;
					lblGroupsUsers.Text = user.Dictionary[1023];
					DataTable dt = Rights.Users(conn);
					GroupsUsers.SetAvailable(dt);
					GroupsUsers.Selected = Rights.Load_UserGroups(nID, conn);
					dt.Dispose();
					dt = null;
				}

				// Layout records get a colour-theme picker. jsThemes writes c1 into three colour
				// fields, c2 into one and a fixed grey into another, then fires change on each of
				// them.
				if (ds.FormInfo.DbName == "slayout") {
					s = new StringBuilder();
					Client.JavaScript1(s);
					s.Append("function jsThemes(c1, c2) { var tb1 = ");
					s.Append(eci.ReplaceVariables("#Header_Top_BackColor#", true));
					s.Append(", tb2 = ");
					s.Append(eci.ReplaceVariables("#Header_Bottom_BackColor#", true));
					s.Append(", tb3 = ");
					s.Append(eci.ReplaceVariables("#Menu_Title_Color#", true));
					s.Append(", tb4 = ");
					s.Append(eci.ReplaceVariables("#Menu_Title_BackColor#", true));
					s.Append(", tb5 = ");
					s.Append(eci.ReplaceVariables("#Grid_Title_BackColor#", true));
					s.Append("; tb1.value = tb4.value = tb5.value = c1; tb2.value = c2; tb3.value = '100,100,100'; fireEvent2(tb1, 'change'); fireEvent2(tb2, 'change'); fireEvent2(tb3, 'change'); fireEvent2(tb4, 'change'); fireEvent2(tb5, 'change'); return false; }");
					Client.JavaScript2(s);

					// The three nested loops give 27 swatches, one per combination of the three
					// shades. The top half of each swatch uses the r values and the bottom half
					// the g values. Example: i=0, j=1, k=2 passes "251,209,177" and "247,189,149"
					// to jsThemes.
					int[] r = {251, 209, 177};
					int[] g = {247, 189, 149};

					// The swatch table is appended to the same builder after the script block, so
					// lThemes renders both the script and the table.
					s.Append("<table class=\"g\" cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-left:");
					s.Append(user.AdministratorRights ? 23 : 1);
					s.Append("px;");
					if (ph2.Controls.Count != 0) s.Append("margin-bottom:23px;");
					s.Append("\"><tr>");
					for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) for (int k = 0; k < 3; k++) {
						s.Append("<td onclick=\"return jsThemes('");
						s.Append(r[i]);
						s.Append(",");
						s.Append(r[j]);
						s.Append(",");
						s.Append(r[k]);
						s.Append("', '");
						s.Append(g[i]);
						s.Append(",");
						s.Append(g[j]);
						s.Append(",");
						s.Append(g[k]);
						s.Append("');\"><div style=\"width:50px;height:15px;background-color:");
						s.Append(Parser.ToString(Color.FromArgb(r[i], r[j], r[k])));
						s.Append(";cursor:");
						s.Append(DomLib.Hand);
						s.Append(";\"></div><div style=\"width:50px;height:34px;background-color:");
						s.Append(Parser.ToString(Color.FromArgb(g[i], g[j], g[k])));
						s.Append(";cursor:");
						s.Append(DomLib.Hand);
						s.Append(";\"></div></td>");
					}
					s.Append("</tr></table>");

					lThemes.Text = s.ToString();
				}

				// Copies matching columns from the first row of DefaultValues into the new data.
				// Any failure on a column, including an empty table, is swallowed and that column
				// keeps its value.
				DefaultValues dv = new DefaultValues();
				if (dv.Table != null) foreach (DataColumn dc in dv.Table.Columns) {
					if (ds.newdata.Columns.Contains(dc.ColumnName)) {
						try {
							ds.newdata.Rows[0][dc.ColumnName] = dv.Table.Rows[0][dc.ColumnName];
						}
						catch {}
					}
				}

				// Controls whose column was not covered by DefaultValues load their own default;
				// control types without a case are left untouched.
				for (int i = 0; i < eci.Count; i++) {
					if ((dv.Table == null) || !dv.Table.Columns.Contains(eci.DbName(i))) {
						Control w = eci.FindControl(Page, i);
						string type = eci.Type(i);
						switch (type) {
							case null:
								break;
							case "TextBox":
								((_TextBox) w).LoadDefaultValue(eci, i, nID);
								break;
							case "TextArea":
								((_TextArea) w).LoadDefaultValue(eci, i, nID);
								break;
							case "RichTextBox":
								((_RichTextBox) w).LoadDefaultValue(eci, i, nID);
								break;
							case "ComboBox":
								((_ComboBox) w).LoadDefaultValue(eci, i, nID);
								break;
							case "ListBox":
								((_ListBox) w).LoadDefaultValue(eci, i, nID);
								break;
							case "MultiListBox":
								((_MultiListBox) w).LoadDefaultValue(eci, i, nID);
								break;
							case "Radio":
								((_Radio) w).LoadDefaultValue(eci, i, nID);
								break;
							case "CheckBox":
								((_CheckBox) w).LoadDefaultValue(eci, i, nID);
								break;
							case "ForeignKey":
								((_ForeignKey) w).LoadDefaultValue(eci, i, nID);
								break;
							case "File":
								((_File) w).LoadDefaultValue(eci, i, nID);
								break;
							case "Image":
								((_Image) w).LoadDefaultValue(eci, i, nID);
								break;
							case "AutoSum":
								((_AutoSum) w).LoadDefaultValue(eci, i, nID);
								break;
							case "DatePicker":
								((_DatePicker) w).LoadDefaultValue(eci, i, nID);
								break;
						}
					}
				}

				// Pushes the record, now including defaults, into the controls.
				SetValuesToForm();

				// The group/user list is at least 328 px wide; a wider field column (more than 328
				// px) sets the width to that column minus 8. Example: max[1]=500 gives 492, the
				// list gets 492-24=468 when sorting is enabled, and AnalyzeWidth receives
				// 4+468+4=476.
				if (GroupsUsers.Visible) {
					const int minWidth = 328;
					int width = minWidth;
					if ((eci.max[1] > 8) && (eci.max[1] > width)) width = eci.max[1]-8;
					eci.AnalyzeWidth(lblGroupsUsers.Text, "MultiListBox", 4+(GroupsUsers.Width = width-(GroupsUsers.DenySort ? 0 : 24))+4, false);
				}

				// n counts controls bound to a database column; zero disables saving and the same
				// count feeds UpdateDeleteButton.
				int n = 0;
				for (int i = 0; i < eci.Count; i++) if (eci.DbName(i).Length != 0) n++;
				btSave.Enabled = btSynchronize.Enabled = GetOwner() && (n != 0);

				eci.FillControls(Page, nID, btSave.Enabled);

				if ((lThemes.Text.Length != 0) || (ph2.Controls.Count > 0)) div_ph2.Style["padding-top"] = "24px";

				if (eci.OpenTab) {
					tab.Text = eci.FinishTab();
					space.Visible = true;
				}

				// Assignment inside the condition: the first toolbar is shown only together with
				// the group/user list.
				if (ToolbarTable1.Visible = GroupsUsers.Visible) {
					eci.SetupFirst(ToolbarTable1, null, f0_1, f1_1, gu, null, -1);
					space.Visible = true;
				}
				if (space.Visible) space.FillControl(eci, -2);

				eci.SetupFirst(ToolbarTable2, null, f0_2, f1_2, ab, null, -3);

				// The action toolbar is made visible only once the client page has loaded.
				conn.ClientEvents.OnLoad.Append(C.Client.ID(ToolbarTable2));
				conn.ClientEvents.OnLoad.Append(".style.visibility = 'visible';");

				lSave.Visible = btSave.Visible = !ds.FormInfo.HideSave;
				if (btSave.Visible) {
					btSave.Text = user.Dictionary[819];
					btSave.TabIndex = eci.TabIndex++;
				}
				// Save buttons get the form's JavaScript check as their client click prefix only
				// when saving is allowed.
				if (btSave.Enabled) {
					C.Controls.bt_OnClick(btSave, script);
					C.Controls.bt_OnClick(btSynchronize, script);
				}

				lDelete.Visible = btDelete.Visible = !ds.FormInfo.HideDelete;
				if (btDelete.Visible) {
					btDelete.Text = user.Dictionary[250];
					btDelete.TabIndex = eci.TabIndex++;
				}

				// Back button client script. An optional JavaScript_Back check runs first and
				// validation is turned off. The destinations are then tried in the same order as
				// GoBack on the server. For a stored form path, the client navigates only after a
				// script error (docerror); otherwise the click posts back and btBack_Click runs
				// GoBack.
				if (btBack.Visible = !ds.FormInfo.HideBack) {
					s = new StringBuilder();
					if (ds.FormInfo.JavaScript_Back.Length != 0) {
						s.Append("if (!");
						s.Append(eci.ReplaceVariables(ds.FormInfo.JavaScript_Back, true));
						s.Append(") return false; ");
					}
					s.Append("Page_ValidationActive = false;");
					// Picker without a path returns to the picker list and keeps picker, id3, pid3
					// and the search text, each URL-encoded.
					if (IsPicker && (Parser.ToString(Request.QueryString["path"]).Length == 0)) {
						s.Append(" jsWait('Picker.aspx?picker=");
						s.Append(Client.Text(HttpUtility.UrlEncode(Parser.ToString(Request.QueryString["picker"]))));
						s.Append("&id3=");
						s.Append(Client.Text(HttpUtility.UrlEncode(Parser.ToString(Request.QueryString["id3"]))));
						s.Append("&pid3=");
						s.Append(Client.Text(HttpUtility.UrlEncode(Parser.ToString(Request.QueryString["pid3"]))));
						s.Append("&search=");
						s.Append(Client.Text(HttpUtility.UrlEncode(Parser.ToString(Request.QueryString["search"]))));
						s.Append("', '");
						s.Append(Client.Text(user.Dictionary[734]));
						s.Append("'); return false;");
					}
					else {
						int n1;
						int n2;
						string path = FormPath.Back(out n1, out n2, conn);
						if ((n1 != 0) || (n2 != 0)) {
							s.Append(" if (docerror) return jsWait('");
							s.Append(Client.Text(FormPath.Url(n1, n2)));
							s.Append("&path=");
							s.Append(Client.Text(path));
							s.Append("', '");
							s.Append(Client.Text(user.Dictionary[734]));
							s.Append("');");
						}
						else if (C.Moduls.Elearning.QS_Course != 0) {
							s.Append(" return jsWait('Elearning/");
							s.Append(Request.QueryString["page"] == null ? "Test" : "Course");
							s.Append(".aspx?appgroup=");
							s.Append(QS.AppGroup);
							s.Append("&viewpage=");
							s.Append(QS.ViewPage);
							s.Append("&course=");
							s.Append(C.Moduls.Elearning.QS_Course);
							s.Append("&lesson=");
							s.Append(C.Moduls.Elearning.QS_Lesson);
							if (Request.QueryString["page"] != null) {
								s.Append("&page=");
								s.Append(C.Moduls.Elearning.QS_Page);
							}
							s.Append("', '");
							s.Append(Client.Text(user.Dictionary[734]));
							s.Append("');");
						}
						else if (QS.AppGroup != 0) {
							s.Append(" return jsWait('Portlets.aspx?appgroup=");
							s.Append(QS.AppGroup);
							s.Append("', '");
							s.Append(Client.Text(user.Dictionary[734]));
							s.Append("');");
						}
						else if (QS.ViewPage != 0) {
							s.Append(" return jsWait('ViewPage.aspx?viewpage=");
							s.Append(QS.ViewPage);
							s.Append("', '");
							s.Append(Client.Text(user.Dictionary[734]));
							s.Append("');");
						}
						else if (user.AdministratorRights) {
							s.Append(" return jsWait('Form.aspx?form=");
							s.Append(ds.FormInfo.ID);
							s.Append("', '");
							s.Append(Client.Text(user.Dictionary[734]));
							s.Append("');");
						}
						else {
							s.Append(" jsWait(null, '");
							s.Append(Client.Text(user.Dictionary[734]));
							s.Append("'); parent.header.location = 'Header.aspx'; return false;");
						}
					}
					btBack.Text = user.Dictionary[91];
					btBack.TabIndex = eci.TabIndex++;
					btBack.Attributes["onclick"] = s.ToString();
				}

				// jsOnError records that an error happened, which blocks jsSaveForm for
				// non-administrators, and alerts the message with the line number substituted for
				// {0}. It returns true only for non-administrators on browsers other than Gecko or
				// Safari; in window.onerror a true return suppresses the browser's own error
				// report.
				s = new StringBuilder();
				Client.JavaScript1(s);
				s.Append("function jsOnError(sMsg, sUrl, sLine) { docerror = true; var s = '");
				s.Append(Client.Text(user.Dictionary[722] + (user.AdministratorRights ? "" : " " + user.Dictionary[174])));
				s.Append("'; s = s.replace('{0}', sLine); alert2(s + ' ' + sMsg); return ");
				s.Append(((!user.AdministratorRights) && (!DomLib.IsGecko) && (!DomLib.IsSafari)).ToString().ToLower());
				s.Append("; } window.onerror = jsOnError;");
				Client.JavaScript2(s);
				onerror.Text = s.ToString();

				// Synchronize button only for administrators, on an existing record, with synchro
				// data present and saving not hidden.
				if (btSynchronize.Visible = user.AdministratorRights && (nID != 0) && ds.Synchro && !ds.FormInfo.HideSave) {
					btSynchronize.Text = user.Dictionary[953];
					btSynchronize.TabIndex = eci.TabIndex++;
				}

				// Save-and-new: type 0 uses the dictionary caption; other types use the form's
				// text after variable replacement, and an empty result hides the button. When it
				// is the only action button, the leading separator and its margin are dropped.
				if (btSave2.Visible = ds.FormInfo.SaveAndNew && !IsPicker) {
					if (ds.FormInfo.SaveAndNewType == 0) {
						btSave2.Text = user.Dictionary[821];
						btSave2.ToolTip = user.Dictionary[822];
					}
					else {
						btSave2.Text = eci.ReplaceVariables(ds.FormInfo.SaveAndNewText, true);
						if (btSave2.Text.Length == 0) btSave2.Visible = false;
					}
					if (btSave2.Visible) {
						btSave2.TabIndex = eci.TabIndex++;
						if (btSave2.Enabled = btSave.Enabled) C.Controls.bt_OnClick(btSave2, script);
						if (!btSave.Visible && !btDelete.Visible && !btBack.Visible && !btSynchronize.Visible) {
							lBack.Visible = false;
							btSave2.Style["MARGIN-LEFT"] = "0px";
						}
					}
				}
	
				// Save-and-continue follows the same lone-button rule, also counting the
				// save-and-new button.
				if (btSave3.Visible = ds.FormInfo.SaveAndContinueEditing) {
					if (btSave2.Visible) btSave3.Style["margin-left"] = "4px";
					btSave3.Text = user.Dictionary[820];
					btSave3.TabIndex = eci.TabIndex++;
					if (btSave3.Enabled = btSave.Enabled) C.Controls.bt_OnClick(btSave3, script);
					if (!btSave.Visible && !btDelete.Visible && !btBack.Visible && !btSynchronize.Visible && !btSave2.Visible) {
						lBack.Visible = false;
						btSave3.Style["MARGIN-LEFT"] = "0px";
					}
				}

				Scroll.InitScript(hfScrollX, hfScrollY, hfTab, conn.ClientEvents, 0, user, conn);
				// A stored tab index outside the form's tabs is reset to 0. Example: 3 tabs and a
				// stored value of 5 give "0".
				if ((eci.Tab == 0) || (Parser.ToInt32(hfTab.Value) >= eci.Tab)) hfTab.Value = "0";

				// Scroll position passed in from a view page is stored for that page, with view
				// page 0 recorded as -1; this is skipped when a form path is present.
				if ((Request.QueryString["vfsx"] != null) && (Request.QueryString["vfsy"] != null) && (Request.QueryString["path"] == null)) {
				    int viewpage = QS.ViewPage;
				    if (viewpage == 0) viewpage = -1;
				    Scroll.Save_ViewPage(Parser.ToInt32(Request.QueryString["vfsx"]), Parser.ToInt32(Request.QueryString["vfsy"]), Parser.ToInt32(Request.QueryString["vftab"]), viewpage, user, conn);
				}

				// In user mode the action toolbar, and the last Space when there is one (f), are
				// pinned to the bottom of the viewport while the form is taller than the window. A
				// spacer of their combined height minus 14 px (one less on Gecko, Safari and
				// Opera, never below 0) keeps the content from being covered. The Moving flag
				// prevents overlapping moves; repeated moves wait 500 ms, and moves are rerun on
				// scroll and 150 ms after load.
				if (eci.usermode) {
					if (space.Visible) eci.LastSpace_ClientID = space._Table1.ClientID;

					conn.ClientEvents.Append("jsWait_Hide = new Array(");
					if (eci.relativecontrols.Length != 0) {
						conn.ClientEvents.Append(eci.relativecontrols.ToString());
						conn.ClientEvents.Append(", ");
					}
					bool f = eci.LastSpace_ClientID.Length != 0;
					if (f) {
						conn.ClientEvents.Append(C.Client.ID(eci.LastSpace_ClientID));
						conn.ClientEvents.Append(", ");
					}
					conn.ClientEvents.Append(C.Client.ID(ToolbarTable2));
					conn.ClientEvents.Append("); ");

					// jsMoveActionButtons2 shows the hidden toolbar (and space) again 50 ms after
					// a move.
					conn.ClientEvents.Append("function jsMoveActionButtons2() { setTimeout('var ");
					if (f) {
						conn.ClientEvents.Append("s = ");
						conn.ClientEvents.Append(C.Client.ID(eci.LastSpace_ClientID, true));
						conn.ClientEvents.Append(", ");
					}
					conn.ClientEvents.Append("t = ");
					conn.ClientEvents.Append(C.Client.ID(ToolbarTable2, true));
					conn.ClientEvents.Append("; ");
					if (f) conn.ClientEvents.Append("if (s != null) s.style.visibility = \"visible\"; ");
					conn.ClientEvents.Append("t.style.visibility = \"visible\";', 50); } function jsMoveActionButtons(onload) { if (onload || docready) { var ");

					if (f) {
						conn.ClientEvents.Append("s = ");
						conn.ClientEvents.Append(C.Client.ID(eci.LastSpace_ClientID));
						conn.ClientEvents.Append(", ");
					}
					conn.ClientEvents.Append("t = ");
					conn.ClientEvents.Append(C.Client.ID(ToolbarTable2));
					conn.ClientEvents.Append("; if (document.forms[0].offsetHeight > innerHeight2()) { if (t.Moving == null) { ");

					if (f) conn.ClientEvents.Append("if (s != null) s.style.visibility = 'hidden'; ");
					conn.ClientEvents.Append("t.style.visibility = 'hidden'; t.Moving = true; var n = 0; if (!onload && t.Moved) n = 500; setTimeout('var ");
					if (f) {
						conn.ClientEvents.Append("s = ");
						conn.ClientEvents.Append(C.Client.ID(eci.LastSpace_ClientID, true));
						conn.ClientEvents.Append(", ");
					}
					conn.ClientEvents.Append("t = ");
					conn.ClientEvents.Append(C.Client.ID(ToolbarTable2, true));
					conn.ClientEvents.Append(", height = ");
					if (f) conn.ClientEvents.Append("(s != null ? s.offsetHeight : 0) + ");
					conn.ClientEvents.Append("t.offsetHeight - 14; if (domLib_isGecko || domLib_isSafari || domLib_isOpera) height--; if (height < 0) height = 0; ");
					conn.ClientEvents.Append(C.Client.ID(spacer, true));
					conn.ClientEvents.Append(".style.height = height + \"px\"; ");
					if (f) conn.ClientEvents.Append("if (s != null) s.style.position = \"absolute\"; ");
					conn.ClientEvents.Append("t.style.position = \"absolute\"; ");
					if (f) conn.ClientEvents.Append("if (s != null) s.style.zIndex = 1000; ");
					conn.ClientEvents.Append("t.style.zIndex = 1000; var st = scrollTop2(), ih = innerHeight2(), n2 = st + ih - t.offsetHeight; if ((domLib_isIE || domLib_isGecko || domLib_isSafari) && document.forms[0].offsetHeight - ih < st) n2 -= 1; if ((domLib_isGecko && window.scrollbars.visible) || domLib_isSafari) n2 -= 16; ");
					if (f) conn.ClientEvents.Append("if (s != null) s.style.top = (n2 - s.offsetHeight) + \"px\"; ");
					conn.ClientEvents.Append("t.style.top = n2 + \"px\"; jsMoveActionButtons2(); t.Moving = null; t.Moved = true;', n); } } else { ");

					if (f) conn.ClientEvents.Append("if (s != null) s.style.position = 'static'; ");
					conn.ClientEvents.Append("t.style.position = 'static'; ");
					conn.ClientEvents.Append(C.Client.ID(spacer));
					conn.ClientEvents.Append(".style.height = '0px'; if (docready && t.Moving == null) { ");

					if (f) conn.ClientEvents.Append("if (s != null) s.style.visibility = 'hidden'; ");
					conn.ClientEvents.Append("t.style.visibility = ");
					conn.ClientEvents.Append(C.Client.ID(div_ph2));
					conn.ClientEvents.Append(".style.visibility = 'hidden'; t.Moving = true; var n = 0; if (!onload && t.Moved) n = 500; setTimeout('var ");

					if (f) {
						conn.ClientEvents.Append("s = ");
						conn.ClientEvents.Append(C.Client.ID(eci.LastSpace_ClientID, true));
						conn.ClientEvents.Append(", ");
					}
					conn.ClientEvents.Append("t = ");
					conn.ClientEvents.Append(C.Client.ID(ToolbarTable2, true));
					conn.ClientEvents.Append("; ");
					if (f) conn.ClientEvents.Append("if (s != null) s.style.visibility = \"visible\"; ");
					conn.ClientEvents.Append("t.style.visibility = ");
					conn.ClientEvents.Append(C.Client.ID(div_ph2, true));
					conn.ClientEvents.Append(".style.visibility = \"visible\"; t.Moving = null; t.Moved = true;', n); } } } }");
					conn.ClientEvents.OnLoad.Append("setTimeout('jsMoveActionButtons(true);', 150);");
					conn.ClientEvents.OnScroll.Append("jsMoveActionButtons(false);");
				}
				else {
					conn.ClientEvents.Append("jsWait_Hide = new Array(");
					if (eci.relativecontrols.Length != 0) {
						conn.ClientEvents.Append(eci.relativecontrols.ToString());
						conn.ClientEvents.Append(", ");
					}
					bool f = eci.LastSpace_ClientID.Length != 0;
					if (f) {
						conn.ClientEvents.Append(C.Client.ID(eci.LastSpace_ClientID));
						conn.ClientEvents.Append(", ");
					}
					conn.ClientEvents.Append(C.Client.ID(ToolbarTable2));
					conn.ClientEvents.Append("); ");
					conn.ClientEvents.Append("function jsMoveActionButtons() {}");
				}

				// Shows, once, an error an after-save or after-delete script left in
				// C.Script.Error during an earlier request, then clears it.
				if (C.Script.Error != null && C.Script.Error.ToString() != "") {
					Message = C.Script.Error.ToString();
					C.Script.Error = null;
				}

				if (IsPicker) {
					conn.ClientEvents.OnLoad.Append("form_ResizeWindow(); ");
					conn.ClientEvents.OnLoad.Append(DomLib.IsGecko ? "window.scrollbars.visible = true;" : "document.body.scroll = 'yes';");
				}

				// Widens the layout tables on the client to the widest field column measured by
				// eci.
				conn.ClientEvents.OnLoad_0.Append("form_ExtendTables(");
				conn.ClientEvents.OnLoad_0.Append(eci.max[1]);
				conn.ClientEvents.OnLoad_0.Append(", new Array(");
				conn.ClientEvents.OnLoad_0.Append(eci.Tables.ToString());
				conn.ClientEvents.OnLoad_0.Append("));");

				// The f0 and f1 classes carry the measured label and field column widths.
				s = new StringBuilder();
				s.Append("<style type=\"text/css\">.f0 { width: ");
				s.Append(eci.max[0]);
				s.Append("px; height: 1px; line-height: 1px; font-size: 1px; } .f1 { width: ");
				s.Append(eci.max[1]);
				s.Append("px; height: 1px; line-height: 1px; font-size: 1px; } .f2 { width: 200px; height: 1px; line-height: 1px; font-size: 1px; }</style>");
				style.Text = s.ToString();

				// When client validation is enabled but its script failed to load, the user is
				// alerted and the page leaves: a picker closes its window, otherwise the header
				// frame is reloaded.
				if (DomLib.ClientValidation) {
					conn.ClientEvents.OnLoad.Append("if (typeof(Page_ClientValidate) == 'undefined') { ");
					conn.ClientEvents.OnLoad.Append(C.Client.Alert(user.Dictionary[1048]));
					Client.Try1(conn.ClientEvents.OnLoad);
					conn.ClientEvents.OnLoad.Append(IsPicker ? "window.close();" : "parent.header.location = 'Header.aspx';");
					Client.Try2(conn.ClientEvents.OnLoad);
					conn.ClientEvents.OnLoad.Append(" }");
				}

				if ((vf != 0) && (nID != 0)) C.DataGrid_Control.SaveLastDetail(nID, ds.FormInfo.ID, Parser.ToInt32(Request.QueryString["id_"]), Parser.ToInt32(Request.QueryString["form_"]), vf, conn);

				conn.ClientEvents.Register(js2);
				// Runs the form's on-after-open script (action -3). Its redirects run only for
				// non-administrators, and a script that asks for it refreshes the controls.
				if (!ds.FormInfo.DenyOnAfterOpen) {
					C.Script script2 = RunScript(-3, false, false, !user.AdministratorRights, null, false);
					if (script2 != null) {
						if (script2.updateform) Update(false);
						script2.Dispose();
						script2 = null;
					}
				}

				// Auto-sum values computed while filling the controls are written back to the
				// record.
				if ((eci.autosums != null) && (eci.autosums.Count != 0)) ds.Save(nID, eci.autosums, conn);

				if (Request.QueryString["vfdate"] != null) Session["LoadDate"] = Parser.ToInt32(Request.QueryString["vfdate"]);
				if (Session["PlannerResourceFrom"] != null) Session["PlannerResourceFrom"] = null;
				if (Session["PlannerResourceTo"] != null) Session["PlannerResourceTo"] = null;

				// n is the bound-control count from above, so the delete check does not recount.
				UpdateDeleteButton(n);
			}
			else {
				// Postback checks: a posted user id differing from the session user (another login
				// in the same session) stops a picker with an alert and closes its window. A
				// normal page is redirected to the connection error page, and so is a page whose
				// counter is no longer valid.
				if (IsPicker) {
					if (Request.Form[hfUser.UniqueID] != user.ID.ToString()) {
						if (eci != null) {
							eci.Dispose();
							eci = null;
						}

						conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
						conn.Close();
						conn.Dispose();

						string text = user.Join(" ", user.Dictionary[169], user.Dictionary[1022]);

						s = new StringBuilder();
						C.Client.Scripts(s);
						s.Append(Email.Message.Container(text));
						Client.JavaScript1(s);
						s.Append(C.Client.Alert(text));
						s.Append(" window.close();");
						Client.JavaScript2(s);

						Response.Write(s.ToString());
						Response.End();
					}
				}
				else {
					if (Request.Form[hfUser.UniqueID] != user.ID.ToString()) {
						Redirect(PageCounter.ConnectionErrorUrl(1));
					}
					if (!PageCounter.IsValid(hfPageCounter, user)) {
						Redirect(PageCounter.ConnectionErrorUrl(2));
					}
				}
				// Each postback stores the current scroll position and tab for this form and user.
				Scroll.Save_Form(Parser.ToInt32(hfScrollX.Value), Parser.ToInt32(hfScrollY.Value), Parser.ToInt32(hfTab.Value), ds.FormInfo.ID, user, conn);
			}

			// Preview toggle for administrators outside pickers: it reloads the page with the
			// query string copied and "preview" flipped.
			if (btPreview.Visible = user.AdministratorRights && !IsPicker) {
				System.Collections.Specialized.NameValueCollection qs = new System.Collections.Specialized.NameValueCollection(Request.QueryString);
				if (Parser.ToBool(Request.QueryString["preview"])) {
					qs.Set("preview", "false");
					btPreview.Text = user.Dictionary[1071];
					btPreview.Font.Bold = true;
				}
				else {
					qs.Set("preview", "true");
					btPreview.Text = user.Dictionary[1070];
					btPreview.Width = Unit.Pixel(85);
				}
				btPreview.Attributes["onclick"] = "jsWait('Form.aspx?" + Parser.ToString(qs) + "', '" + Client.Text(user.Dictionary[734]) + "'); return false;";

				if (!btSave.Visible && !btDelete.Visible && !btBack.Visible && !btSynchronize.Visible && !btSave2.Visible && !btSave3.Visible) {
					lBack.Visible = false;
					btPreview.Style["MARGIN-LEFT"] = "0px";
				}
			}

			Validation.Setup(vs, user);
			C.Client.SetupBusy(Page);
			DomLib.Setup(Page);
			conn.Log("Page_Load OK", DateTime.Now - t, -1);
		}

		/// <summary>
		/// Adds the total request time as an HTML comment.
		/// </summary>
		private void Form_PreRender(object sender, System.EventArgs e) {
			Page.RegisterClientScriptBlock("Page Processing Time", "<!-- Page Processing Time = " + user.FormatTimeSpan(DateTime.Now - t0) + " -->");
		}

		/// <summary>
		/// Final cleanup. The connection is closed here only if no Redirect has disposed it
		/// already.
		/// </summary>
		private void Form_Unload(object sender, System.EventArgs e) {
			if (eci != null) {
				eci.Dispose();
				eci = null;
			}
			if (ds != null) {
				ds.Dispose();
				ds = null;
			}
			if (!conn.IsDisposed) {
				conn.Log("OK\r\n\r\n\r\n", DateTime.Now - t0, -1);
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// Order matters here. The connection opens before view state is loaded, the user and
		/// preview flag are set before ds is built, Owner is set before GetOwner is used for eci,
		/// and the controls are created in Init so that posted values and click events can bind to
		/// them.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);

			t0 = DateTime.Now;

			conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			user = C.User.Current;
			Sys.CheckUnderConstruction(user, conn);
			user.Preview = Parser.ToBool(Request.QueryString["preview"]) || IsPicker;
			conn.Register(null, null, Page, null, user);
			conn.EnableLogging = true;
			System.Threading.Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
			C.Client.RegisterDateSeparator(Page, user);

			// On a postback without an id in the query string, the id is read from the posted
			// hfID, because the control is not loaded yet; this keeps a record saved in an earlier
			// postback. The id then passes through Data.IdAfterSynchro and is stored in nID.
			ds = new DataSaverSynchro(QS.Form, nID = Data.IdAfterSynchro(Page.IsPostBack && QS.ID == 0 ? Parser.ToInt32(Request.Form[hfID.UniqueID]) : QS.ID, QS.Form, conn), user, conn);

			ds.FormInfo.LoadAllowModify(user, conn);
			conn.Register(ds.newdata, ds.history, Page, lblMessage, user);

			// New record: parent form and ids come from the query string and the current user
			// becomes the owner. Existing record: a missing row redirects to Deleted.aspx, and an
			// owner of 0 is replaced by the current user.
			if (nID == 0) {
				ds.PForm = QS.PForm;
				ds.PID = QS.PID(conn);
				ds.PID2 = QS.PID2(ds.PID, ds.PForm, conn);
				Owner = user.ID;
			}
			else {
				if (ds.nID(0) == 0) Redirect("Deleted.aspx");
				Owner = (ds.GetOwner(0) == 0) ? user.ID : ds.GetOwner(0);
			}

			css = new DravaTor.C.Moduls.CSS(false, conn);
			// eci needs GetOwner, so LoadAllowModify and the Owner assignment above must come
			// first.
			eci = new ExtendedColumnInfo(QS.Form, false, GetOwner(), true, true, ListOfControls, user, conn);
			eci.ds = ds;
			eci.css = css;
			eci.hfTab = hfTab;
			eci.jstab = jstab;
			eci.jsholidays = jsholidays;
			eci.InitControls(Page, ph, ToolbarTable2, ph2);

			// Round-trips the list of generated controls so that the next postback's OnInit can
			// rebuild the same set.
			hfListOfControls.Value = eci.ListOfControls;

			PreRender += new System.EventHandler(Form_PreRender);
			Unload += new System.EventHandler(Form_Unload);
			DragDrop1.Button.Click += new System.EventHandler(Button_Click);

			conn.Log("OnInit OK", DateTime.Now - t0, -1);
		}

		private void InitializeComponent()
		{
			this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
			this.btUpdate2.Click += new System.EventHandler(this.btUpdate2_Click);
			this.btSaveForm.Click += new System.EventHandler(this.btSaveForm_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.btBack.Click += new System.EventHandler(this.btBack_Click);
			this.btSynchronize.Click += new System.EventHandler(this.btSynchronize_Click);
			this.btSave2.Click += new System.EventHandler(this.btSave2_Click);
			this.btSave3.Click += new System.EventHandler(this.btSave3_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		
		/// <summary>
		/// Copies record values from ds into every data-entry control by type; other types are
		/// skipped. It runs after defaults are loaded and after scripts change ds.
		/// </summary>
		internal void SetValuesToForm() {
			for (int i = 0; i < eci.Count; i++) {
				Control w = eci.FindControl(Page, i);
				string type = eci.Type(i);
				switch (type) {
					case null:
						break;
					case "TextBox":
						((_TextBox) w).SetValue(eci, i);
						break;
					case "TextArea":
						((_TextArea) w).SetValue(eci, i);
						break;
					case "RichTextBox":
						((_RichTextBox) w).SetValue(eci, i);
						break;
					case "ComboBox":
						((_ComboBox) w).SetValue(eci, i);
						break;
					case "ListBox":
						((_ListBox) w).SetValue(eci, i);
						break;
					case "MultiListBox":
						((_MultiListBox) w).SetValue(eci, i);
						break;
					case "Radio":
						((_Radio) w).SetValue(eci, i);
						break;
					case "CheckBox":
						((_CheckBox) w).SetValue(eci, i);
						break;
					case "ForeignKey":
						((_ForeignKey) w).SetValue(eci, i);
						break;
					case "File":
						((_File) w).SetValue(eci, i);
						break;
					case "Image":
						((_Image) w).SetValue(eci, i);
						break;
					case "AutoSum":
						((_AutoSum) w).SetValue(eci, i);
						break;
					case "DatePicker":
						((_DatePicker) w).SetValue(eci, i);
						break;
				}
			}
		}

		/// <summary>
		/// Only the first call per request has any effect. It remaps the parent ids through
		/// synchronisation, sets the owner and copies every non-null control value into ds. onsave
		/// is passed through to eci.GetValue.
		/// </summary>
		internal void GetValuesFromForm(bool onsave) {
			if (getValuesFromForm_OK) return;
			getValuesFromForm_OK = true;

			ds.PID = Data.IdAfterSynchro(ds.PID, ds.PForm, conn);
			ds.PID2 = Data.Id2AfterSynchro(ds.PID2, ds.PID, ds.PForm, conn);
			ds.SetOwner(Owner);
			for (int i = 0; i < eci.Count; i++) {
				object o = eci.GetValue(Page, i, onsave);
				if (o != null) ds.Set(eci.DbName(i), o);
			}
		}

		/// <summary>
		/// Re-renders every control from the current data, including grids, calendars and history.
		/// Tab state is reset first so the tabs rebuild from the start; beforePrint is passed to
		/// the grids.
		/// </summary>
		internal void Update(bool beforePrint) {
			conn.Register(ds.newdata, ds.history, Page, lblMessage, user);

			eci.OpenTab = false;
			eci.CTIndex = 0;

			for (int i = 0; i < eci.Count; i++) {
				Control w = eci.FindControl(Page, i);
				string type = eci.Type(i);
				switch (type) {
					case null:
						break;
					case "TextBox":
						((_TextBox) w).Update(eci, i);
						break;
					case "TextArea":
						((_TextArea) w).Update(eci, i);
						break;
					case "ComboBox":
						((_ComboBox) w).Update(eci, i, false);
						break;
					case "ListBox":
						((_ListBox) w).Update(eci, i);
						break;
					case "MultiListBox":
						((_MultiListBox) w).Update(eci, i);
						break;
					case "Radio":
						((_Radio) w).Update(eci, i);
						break;
					case "ForeignKey":
						((_ForeignKey) w).Update(eci, i, false);
						break;
					case "File":
						((_File) w).Update();
						break;
					case "Image":
						((_Image) w).Update();
						break;
					case "AutoSum":
						((_AutoSum) w).Update(eci, i, nID);
						break;
					case "History":
						((_History) w).Update(eci, nID);
						break;
					case "Title":
						((_Title) w).Update(eci, i);
						break;
					case "Tab":
						((_Tab) w).Update(eci, i, false);
						break;
					case "RichText":
						((_RichText) w).Update(eci, i);
						break;
					case "DataGrid":
						if (w is _DataGrid) ((_DataGrid) w).Update(eci, i, nID, false);
						else ((_DataGrid2) w).Update(eci, false, beforePrint);
						break;
					case "LiteDataGrid":
						((_LiteDataGrid) w).Update(eci, i, nID, beforePrint);
						break;
					case "Calendar":
						((_Calendar) w).Update(eci);
						break;
					case "TimeTable":
						((_TimeTable) w).Update(eci);
						break;
					case "Map":
						((_Map) w).Update(eci);
						break;
					case "HTML":
						if (w is _HTML) ((_HTML) w).Update(eci, i);
						else if (w is _SMS) ((_SMS) w).Update();
						break;
					case "JavaScript":
						((_JavaScript) w).Update(eci, i);
						break;
			   }
			}
		}

		/// <summary>
		/// Refreshes only DataGrid2 controls and lite grids marked as statistics.
		/// </summary>
		internal void UpdateStatDataGrids(bool beforePrint) {
			conn.Register(ds.newdata, ds.history, Page, lblMessage, user);

			for (int i = 0; i < eci.Count; i++) {
				Control w = eci.FindControl(Page, i);
				switch (eci.Type(i)) {
					case "DataGrid":
						if (w is _DataGrid2) ((_DataGrid2) w).Update(eci, false, beforePrint);
						break;
					case "LiteDataGrid":
						_LiteDataGrid w2 = (_LiteDataGrid) w;
						if (w2.qb.Statistics) w2.Update(eci, i, nID, beforePrint);
						break;
				}
			}
		}

		private void btUpdate_Click(object sender, System.EventArgs e) {
			GetValuesFromForm(false);
			Update(false);
		}

		/// <summary>
		/// No handler body: this postback does only the postback work of Page_Load.
		/// </summary>
		private void btUpdate2_Click(object sender, System.EventArgs e) {
		}

		/// <summary>
		/// Returns true when the record is saved or saving is skipped, and false with a message
		/// otherwise. The main write runs in one transaction on conn, around the before-save script
		/// (action 0). The after-save script (action -1) runs in its own transaction, and its
		/// failure does not fail the save. ssave allows saving when the save button is hidden.
		/// </summary>
		public bool Save(bool synchronizeAll, bool ssave) {
			DbConnection Conn;
			DbLock dbLock;
			int i;
			bool GroupsUsers_Changed;
			int _nID;
			C.Script s;
			DbCommand dbc;
			int j;
			_ForeignKey _fk;
			int k, l;
			_TextBox tb;
			int i1;
			DataSaverSynchro dsSynchro;
			DravaTor.C.Moduls.CSS css;
			string err;
			_TextBox tb2;
			int j1;
			string errorMessage;

			// A disabled save button, a hidden one without ssave, or demo mode counts as already
			// saved, so callers go on as if the save succeeded.
			if (!btSave.Enabled || ((!btSave.Visible && !ssave) || Sys.Demo)) saved = true;
			if (saved) return true;

			// Browsers other than IE, Gecko and Safari get an alert and nothing is saved.
			if (!DomLib.IsIE && !DomLib.IsGecko && !DomLib.IsSafari) {
				string errorMessage1 = ErrorMessage;
				errorMessage = Message = user.Dictionary[321];
				ErrorMessage = errorMessage1 + Client.JavaScript(C.Client.Alert(errorMessage));
				return false;
			}

			if (!Validation.Validate(Page, vs, vsjs)) return false;

			GetValuesFromForm(true);

			if (ds.FormInfo.DbName == "susers") {
				// Refuses a user record whose login name is already used by another user.
				if (Data.ExecuteScalar2("SELECT COUNT(*) FROM susers WHERE NOT id = " + nID + " AND loginname = " + ParserSql.ToString(ds.Get("loginname"), conn.Driver), conn) > 0) {
					string errorMessage1 = ErrorMessage;
					errorMessage = Message = user.Format(user.Dictionary[1093], ds.Get("loginname"));
					ErrorMessage = errorMessage1 + Client.JavaScript(C.Client.Alert(errorMessage));
					return false;
				}
			}

			Conn = new DbConnection(C.Conn.ConnectionString);
			Conn.Open();
			Conn.EnableLogging = true;

			dbLock = null;
			// A new record with an integer text box using default types 7, 10, 11 or 12 takes a
			// lock on the form. The lock covers the number calculation further down and is
			// released after commit or rollback.
			if (nID == 0) {
				for (i = 0; i < eci.Count; i++) {
					if ((eci.Type(i) == "TextBox") && (eci.Validation(i) == "Integer")) {
						if ((eci.DefaultType(i) == 7) || (eci.DefaultType(i) == 11) || (eci.DefaultType(i) == 10) || (eci.DefaultType(i) == 12)) {
							dbLock = new DbLock(ds.FormInfo.ID, user, conn);
							break;
						}
					}
				}
			}

			// If the lock is not ready after WaitForReady(10), the save is abandoned with the
			// exception message.
			if (dbLock != null) try {
				dbLock.WaitForReady(10);
			}
			catch (Exception ex) {
				Conn.Close();
				Conn.Dispose();
				string errorMessage1 = ErrorMessage;
				errorMessage = Message = ex.Message;
				ErrorMessage = errorMessage1 + Client.JavaScript(C.Client.Alert(errorMessage));
				return false;
			}

			GroupsUsers_Changed = false;
			_nID = 0;
			s = new C.Script(ds.FormInfo.ID, 0, Sys.Synchro && !Sys.DenySynchro, Page, user, conn, Conn);
			if (s.eci != null) s.eci.ds = ds;
			dbc = new DbCommand(conn);
			dbc.Transaction = conn.BeginTransaction();
			try {
				for (j = 0; j < eci.Count; j++) {
					// A foreign key in edit mode with a non-zero value sets the parent id and
					// form; when several qualify, the last one wins.
					if (eci.Type(j) == "ForeignKey" && eci.EditMode(j)) {
						_fk = (_ForeignKey) eci.FindControl(Page, j);
						if ((k = _fk.GetValue()) != 0) {
							ds.Set("pid", k);
							ds.Set("pform", _fk.Form);
						}
					}
				}

				// The before-save script may change ds, so the controls are refreshed from it
				// afterwards.
				if (!ds.FormInfo.DenyOnBeforeSave) {
					s.Execute(ds, dbc, lblMessage, lErrorMessage, eci);
					SetValuesToForm();
				}

				// Locked number fields get a new value from CalculateMax1 for new records or when
				// the field always recalculates. On existing records a typed value above
				// 1000000000 is replaced by the stored one. Example: "1000000001" is reset to the
				// history value.
				for (l = 0; l < eci.Count; l++) {
					if ((eci.Type(l) == "TextBox") && (eci.Validation(l) == "Integer")) {
						if ((eci.DefaultType(l) == 7) || (eci.DefaultType(l) == 11) || (eci.DefaultType(l) == 10) || (eci.DefaultType(l) == 12)) {
							tb = (_TextBox) eci.FindControl(Page, l);
							if ((nID == 0) || eci.Default_UseEver(l)) ds.Set(eci.DbName(l), s.CalculateMax1(ds.FormInfo, ds.newdata, eci.ID(l), eci.DbName(l), eci.MinIndex(l), new ColumnInfo(eci.ExtendedMAX1(l), false, Conn), ds.links, eci.DefaultType(l)));
							else if (Parser.ToInt32(tb.TextBox.Text) > 1000000000) ds.Set(eci.DbName(l), ds.GetHistory(eci.DbName(l)));
						}
					}
				}
				
				// Layout records: the restart flag is moved into refresh and cleared in the data.
				// Saving as the active layout clears the flag on another layout record found by
				// the query and saves the CSS built from this row.
				if (ds.FormInfo.DbName == "slayout") {
					refresh = Parser.ToBool(ds.Get("restart"));
					ds.Set("restart", "");

					if (ds.Get("SaveAsActiveLayout").ToString() != "") {
						i1 = Data.ExecuteScalar2("SELECT id FROM " + ds.FormInfo.DbName + " WHERE NOT id = " + nID + " AND NOT SaveAsActiveLayout = ''", Conn);
						if (i1 != 0) {
							dsSynchro = new DataSaverSynchro(ds.FormInfo.ID, i1, user, Conn);
							dsSynchro.Set("SaveAsActiveLayout", "");
							dsSynchro.Save(false, null, dbc, Conn);
							dsSynchro.Dispose();
							dsSynchro = null;
						}
						css = new C.Moduls.CSS(true);
						css.Load(ds.newdata.Rows[0], Conn);
						css.Save();
					}
				}

				// A script that sets skipsave only writes its own database changes.
				if (!s.skipsave) {
					// Membership counts as changed when the selected ids differ from the stored
					// ones for this user or group.
					GroupsUsers_Changed = GroupsUsers.Visible && (((ds.FormInfo.DbName == "susers") && (Rights.Ids(Rights.Load_Users(nID, Conn)) != Rights.Ids(GroupsUsers.Selected))) || ((ds.FormInfo.DbName == "susergroups") && (Rights.Ids(Rights.Load_UserGroups(nID, Conn)) != Rights.Ids(GroupsUsers.Selected))));
					// Non-administrators may not assign id "1", or id "2" without
					// user-administrator rights, and may not edit those two groups. The throw
					// lands in the catch below, which rolls back.
					if (GroupsUsers_Changed && !user.AdministratorRights) {
						err = null;
						if (ds.FormInfo.DbName == "susers") {
							foreach (string rightstoID in GroupsUsers.Selected) {
								if (rightstoID == "1") {
									err = user.Dictionary[1076];
									break;
								}
								if ((rightstoID == "2") && !user.UserAdministrator) {
									err = user.Dictionary[1102];
									break;
								}
							}
						}
						if (ds.FormInfo.DbName == "susergroups") {
							if (nID == 1) err = user.Dictionary[1076];
							else if ((nID == 2) && !user.UserAdministrator) err = user.Dictionary[1102];
						}
						if (err != null) {
							ErrorMessage += Client.JavaScript(C.Client.Alert(err));
							throw new Exception(err);
						}
					}

					// For a new record this stores the new id in nID, and so in hfID.
					nID = ds.Save(synchronizeAll, s, dbc, Conn);

					if (GroupsUsers_Changed) {
						// _nID is set only for user records, so the RebuildRights calls below
						// receive 0 after a group change.
						if (ds.FormInfo.DbName == "susers") Rights.Save_Users(_nID = nID, GroupsUsers.Selected, dbc, user);
						else Rights.Save_UserGroups(nID, GroupsUsers.Selected, dbc);
					}
				}
				else {
					s.UpdateDatabase(dbc);
				}

				dbc.Transaction.Commit();

				// The layout cache is cleared only after the commit succeeds.
				if (ds.FormInfo.DbName == "slayout") C.Moduls.CSS.ClearCache(true, conn);
			}
			catch (Exception ex) {
				try {
					dbc.Transaction.Rollback();
					dbc.Dispose();
				}
				catch {}

				if (dbLock != null) dbLock.Unlock();

				Page.RegisterClientScriptBlock("StackTrace", "<div style=\"display:none\">Error at line " + (s.lineIndex + 1) + " * StackTrace:\r\n" + ex.StackTrace + "</div>");

				s.Dispose();
				s = null;

				Conn.Close();
				Conn.Dispose();
				Message = ex.Message;
				return false;
			}
			dbc.Dispose();
			if (dbLock != null) dbLock.Unlock();

			// Shows the numbers computed under the lock, re-enabling the box unless it is
			// read-only and showing it unless hidden.
			for (j1 = 0; j1 < eci.Count; j1++) {
				if ((eci.Type(j1) == "TextBox") && (eci.Validation(j1) == "Integer")) {
					if ((eci.DefaultType(j1) == 7) || (eci.DefaultType(j1) == 11) || (eci.DefaultType(j1) == 10) || (eci.DefaultType(j1) == 12)) {
						tb2 = (_TextBox) eci.FindControl(Page, j1);
						tb2.TextBox.Enabled = !eci.ReadOnly(j1);
						tb2.TextBox.Text = ds.Get(eci.DbName(j1)).ToString();
						if (!eci.Hidden(j1)) C.Controls.SetDisplay(tb2._Table1.Style, true);
					}
				}
			}

			if (GroupsUsers_Changed) {
				new ColumnInfo2().RebuildRights(_nID);
				new ViewPageInfo2().RebuildRights(_nID);
				new ViewFieldInfo2().RebuildRights(_nID);
			}

			// The after-save script keeps the record id (NID) of the before-save script. A failure
			// only rolls back its own changes and is stored in C.Script.Error, together with the
			// alert part of ErrorMessage, so the next page load shows it.
			if (!ds.FormInfo.DenyOnAfterSave) {
				int i2 = s.NID;
				s = new C.Script(ds.FormInfo.ID, -1, Sys.Synchro && !Sys.DenySynchro, Page, user, conn, Conn);
				s.NID = i2;
				if (s.eci != null) s.eci.ds = ds;
				dbc = new DbCommand(conn);
				dbc.Transaction = conn.BeginTransaction();
				try {
					s.Execute(ds, dbc, lblMessage, lErrorMessage, eci);
					SetValuesToForm();
					s.UpdateDatabase(dbc);
					dbc.Transaction.Commit();
				}
				catch (Exception ex) {
					dbc.Transaction.Rollback();

					int index = ErrorMessage.IndexOf("alert");
					C.Script.Error = (index != -1 ? "<script type=\"text/javascript\">" + ErrorMessage.Substring(index) : ErrorMessage) + ex.Message;
				}
				dbc.Dispose();
			}

			ds.SendEmails(user, conn, Conn);

			if ((vf != 0) && (nID != 0)) C.DataGrid_Control.SaveLastDetail(nID, ds.FormInfo.ID, Parser.ToInt32(Request.QueryString["id_"]), Parser.ToInt32(Request.QueryString["form_"]), vf, conn);

			// Saving one's own user record reloads the session user.
			if (ds.FormInfo.DbName == "susers" && nID == user.ID) {
				C.User.Current = new C.User(nID, user.Settings, user.Local, conn);
				user = C.User.Current;
			}

			s.ExecuteScheduledScripts();

			Conn.Close();
			Conn.Dispose();

			StartSynchro("Form/Save");

			// Script redirects are skipped in picker mode; when one fires, the request ends there.
			if (!IsPicker) s.ExecuteRedirects(nID);

			// After a save the history row matches the new data, so later comparisons treat these
			// values as stored.
			foreach (DataColumn dc in ds.newdata.Columns) {
				ds.history.Rows[0][dc.ColumnName] = ds.newdata.Rows[0][dc.ColumnName];
			}

			s.Dispose();
			s = null;

			return saved = true;
		}

		private void btSave_Click(object sender, System.EventArgs e) {
			if (Save(false, false)) GoBack(false, false, false);
		}

		/// <summary>
		/// After a save, the on-before-open script (action -4) runs for the next record; if it
		/// fails the page stays, otherwise a new empty record opens.
		/// </summary>
		private void btSave2_Click(object sender, System.EventArgs e) {
			if (Save(false, false)) {
				if (!ds.FormInfo.DenyOnBeforeOpen) {
					C.Script script = RunScript(-4, false, false, false, null, false);
					if (script != null) {
						script.Dispose();
						script = null;
					}
					else return;
				}
				GoBack(true, false, false);
			}
		}

		/// <summary>
		/// Reloads the same form with id set to the saved record, so a new record reopens as an
		/// existing one; scroll positions are kept in the session.
		/// </summary>
		private void btSave3_Click(object sender, System.EventArgs e) {
			if (Save(false, false)) {
				Scroll.SaveToSession(hfScrollX, hfScrollY, hfTab);
				for (int i = 0; i < eci.Count; i++) {
					if (eci.Type(i) == "TextArea") ((_TextArea) eci.FindControl(Page, i)).SaveScrollTopToSession();
				}
				System.Collections.Specialized.NameValueCollection qs = new System.Collections.Specialized.NameValueCollection(Request.QueryString);
				qs.Set("id", nID.ToString());
				Redirect("Form.aspx?" + Parser.ToString(qs));
			}
		}

		/// <summary>
		/// Runs the before-delete script (action -2) and the delete in one transaction, then the
		/// after-delete script (action -5) in its own transaction, whose failure is stored in
		/// C.Script.Error. In demo mode GoBack redirects straight away and nothing is deleted.
		/// </summary>
		private void btDelete_Click(object sender, System.EventArgs e) {
			if (Sys.Demo) GoBack(false, true, false);

			GetValuesFromForm(false);

			DbConnection Conn = new DbConnection(C.Conn.ConnectionString);
			Conn.Open();
			Conn.EnableLogging = true;

			C.Script s = new C.Script(ds.FormInfo.ID, -2, Sys.Synchro && !Sys.DenySynchro, Page, user, conn, Conn);
			if (s.eci != null) s.eci.ds = ds;
			DbCommand dbc = new DbCommand(conn);
			dbc.Transaction = conn.BeginTransaction();
			try {
				if (!ds.FormInfo.DenyOnBeforeDelete) s.Execute(ds, dbc, lblMessage, lErrorMessage, eci);
				if (!s.skipdelete) ds.Delete(s, dbc, Conn);
				dbc.Transaction.Commit();
			}
			catch (Exception ex) {
				dbc.Transaction.Rollback();
				dbc.Dispose();

				Page.RegisterClientScriptBlock("StackTrace", "<div style=\"display:none\">Error at line " + (s.lineIndex + 1) + " * StackTrace:\r\n" + ex.StackTrace + "</div>");

				s.Dispose();
				s = null;

				Conn.Close();
				Conn.Dispose();
				Message = ex.Message;
				return;
			}
			dbc.Dispose();

			if (!ds.FormInfo.DenyOnAfterDelete) {
				int i = s.NID;
				s = new C.Script(ds.FormInfo.ID, -5, Sys.Synchro && !Sys.DenySynchro, Page, user, conn, Conn);
				s.NID = i;
				if (s.eci != null) s.eci.ds = ds;
				dbc = new DbCommand(conn);
				dbc.Transaction = conn.BeginTransaction();
				try {
					s.Execute(ds, dbc, lblMessage, lErrorMessage, eci);
					s.UpdateDatabase(dbc);
					dbc.Transaction.Commit();
				}
				catch (Exception ex) {
					dbc.Transaction.Rollback();

					int index = ErrorMessage.IndexOf("alert");
					C.Script.Error = (index != -1 ? "<script type=\"text/javascript\">" + ErrorMessage.Substring(index) : ErrorMessage) + ex.Message;
				}
				dbc.Dispose();
			}

			// Deleting from a Tree view resets that view's last detail to the "id_" query value.
			if (vf != 0 && Parser.ToString(Request.QueryString["vftype"]) == "Tree") {
				dbc = new DbCommand(conn);
				DataSaver saver = new DataSaver("susers_vf", vf, dbc);
				saver.Add("lastdetail", Parser.ToInt32(Request.QueryString["id_"]));
				saver.Execute();
				dbc.Dispose();
			}

			s.ExecuteScheduledScripts();

			Conn.Close();
			Conn.Dispose();

			StartSynchro("Form/Delete");

			if (!IsPicker) {
				// A script asking for a new record reopens the form with id 0; otherwise its
				// redirects run, and GoBack is used only if none of them ended the request.
				if (s.snewrecord) {
					System.Collections.Specialized.NameValueCollection qs = new System.Collections.Specialized.NameValueCollection(Request.QueryString);
					qs.Set("id", "0");
					Redirect("Form.aspx?" + Parser.ToString(qs));
				}
				s.ExecuteRedirects(nID);
			}

			s.Dispose();
			s = null;

			GoBack(false, true, false);
		}

		private void btBack_Click(object sender, System.EventArgs e) {
			GoBack(false, false, false);
		}

		/// <summary>
		/// Chooses where to go after closing the form, in order: picker list, new record, stored
		/// form path, e-learning course, portlet group, view page, the form itself for
		/// administrators, and otherwise the header frame.
		/// </summary>
		private void GoBack(bool newrecord, bool delete, bool onafteropen) {
			int formID, viewpageID;
			string path;
			DbCommand dbc;
			DbDataReader dbr;
			// Clears the picker's session view state. After a delete it returns with the search
			// text; otherwise it passes the record as detail.
			if (IsPicker && Parser.ToString(Request.QueryString["path"]).Length == 0) {
				Session[PickerUrl()] = null;
				Redirect("Picker.aspx?picker=" + Request.QueryString["picker"] + "&id3=" + Request.QueryString["id3"] + "&pid3=" + Request.QueryString["pid3"] + (delete ? "&search=" + HttpUtility.UrlEncode(Request.QueryString["search"]) : "&detail=" + nID));
			}
			else if (newrecord) {
				Redirect(FormPath.Url(ds.FormInfo.ID, 0) + "&pform=" + ds.PForm + "&pid=" + ds.PID + "&pid2=" + ds.PID2 + "&path=" + Request.QueryString["path"]);
			}
			else {
				// Returning along the form path restores that form's stored scroll position and
				// tab for this user when a row exists.
				path = FormPath.Back(out formID, out viewpageID, conn);
				if (formID != 0 || viewpageID != 0) {
					string s = "";
					dbc = new DbCommand("SELECT scrollx, scrolly, tab FROM susers_tables WHERE userid = " + user.ID + " AND form = " + formID, conn);
					dbr = dbc.ExecuteReader();
					if (dbr.Read()) s = "&sx=" + dbr["scrollx"] + "&sy=" + dbr["scrolly"] + "&tab=" + dbr["tab"];
					dbr.Close();
					dbc.Dispose();
					Redirect(FormPath.Url(formID, viewpageID) + s + "&path=" + path);
				}
				else if (C.Moduls.Elearning.QS_Course != 0) {
					StringBuilder sb = new StringBuilder();
					sb.Append("Elearning/");
					sb.Append(Request.QueryString["page"] == null ? "Test" : "Course");
					sb.Append(".aspx?appgroup=");
					sb.Append(QS.AppGroup);
					sb.Append("&viewpage=");
					sb.Append(QS.ViewPage);
					sb.Append("&course=");
					sb.Append(C.Moduls.Elearning.QS_Course);
					sb.Append("&lesson=");
					sb.Append(C.Moduls.Elearning.QS_Lesson);
					if (Request.QueryString["page"] != null) {
						sb.Append("&page=");
						sb.Append(C.Moduls.Elearning.QS_Page);
					}
					Redirect(sb.ToString());
				}
				else if (QS.AppGroup != 0) Redirect("Portlets.aspx?appgroup=" + QS.AppGroup);
				else if (QS.ViewPage != 0) Redirect("ViewPage.aspx?viewpage=" + QS.ViewPage);
				else if (user.AdministratorRights) {
					// When called for the on-after-open script, administrators stay on the current
					// form instead of reloading it.
					if (!onafteropen) Redirect("Form.aspx?form=" + ds.FormInfo.ID);
				}
				else Redirect("header", "Header.aspx");
			}
		}

		private void btSynchronize_Click(object sender, System.EventArgs e) {
			if (Save(true, false)) GoBack(false, false, false);
		}

		/// <summary>
		/// Saves the column order from drag and drop to scolumns, clears the column cache and
		/// reloads at the current scroll position.
		/// </summary>
		private void Button_Click(object sender, System.EventArgs e) {
			DataTable dt = ColumnInfo.Get(ds.FormInfo.ID, false, true, false, user, conn);
			DragDrop1.Save("scolumns", dt, false);
			dt.Dispose();
			dt = null;
			ColumnInfo.ClearCache(true, conn);
			Redirect(C.DragDrop.Url(hfScrollX, hfScrollY));
		}

		/// <summary>
		/// Runs the form script for an action and returns it, or null when the browser check,
		/// execution or the following save fails. Open actions (-3, -4) skip the browser check and
		/// do not read posted values. The local conn is a second connection; the transaction runs
		/// on this.conn.
		/// </summary>
		internal C.Script RunScript(int action, bool saveAfter, bool openFormAfter, bool executeRedirects, string template, bool setValuesToForm) {
			if (action != -3 && action != -4) {
				if (!DomLib.IsIE && !DomLib.IsGecko && !DomLib.IsSafari) {
					ErrorMessage = ErrorMessage + Client.JavaScript(C.Client.Alert(Message = user.Dictionary[321]));
					return null;
				}
				GetValuesFromForm(false);
			}

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			conn.EnableLogging = true;
			if (template != null) conn.PrintingProcess = new PrintingProcess(null, null, template, null, ds.FormInfo.ID, 0);

			C.Script s = new C.Script(ds.FormInfo.ID, action, Sys.Synchro && !Sys.DenySynchro, Page, user, this.conn, conn);
			if (s.eci != null) s.eci.ds = ds;

			// A script with no commands executes nothing, so saved is left as it is and no
			// synchronisation starts.
			if (s.Commands.Rows.Count != 0) {
				DbCommand dbc = new DbCommand(this.conn);
				dbc.Transaction = this.conn.BeginTransaction();
				try {
					s.Execute(ds, dbc, lblMessage, lErrorMessage, eci);
					SetValuesToForm();
					s.UpdateDatabase(dbc);
					dbc.Transaction.Commit();
				}
				catch (Exception ex) {
					dbc.Transaction.Rollback();
					dbc.Dispose();

					Page.RegisterClientScriptBlock("StackTrace", "<div style=\"display:none\">Error at line " + (s.lineIndex + 1) + " * StackTrace:\r\n" + ex.StackTrace + "</div>");

					s.Dispose();
					s = null;

					conn.Close();
					conn.Dispose();
					Message = ex.Message;
					return null;
				}
				dbc.Dispose();

				s.ExecuteScheduledScripts();
			}

			conn.Close();
			conn.Dispose();

			if (s.Commands.Rows.Count != 0) saved = false;

			// Saving follows when the caller or the script asks for it, unless the script skips
			// saving or the action is -4. Existing records get their auto-sums recomputed first.
			// The ssave argument lets Save run even when the save button is hidden.
			if (saveAfter || s.ssave) {
				if (!s.skipsave && action != -4) {
					if ((nID != 0)) {
						this.conn.Register(ds.newdata, ds.history, Page, lblMessage, user);
						for (int i = 0; i < eci.Count; i++) {
							if (eci.Type(i) == "AutoSum") {
								_AutoSum tb = (_AutoSum) eci.FindControl(Page, i);
								tb.Update(eci, i, nID);
								ds.Set(eci.DbName(i), tb.GetValue());
							}
						}
					}
					if (!Save(false, (saveAfter && !openFormAfter) || s.ssave)) {
						s.Dispose();
						s = null;
						return null;
					}
				}
			}

			if (s.Commands.Rows.Count != 0) StartSynchro("Form/RunScript");

			// Script navigation (back, new record, redirects) only when the caller allows it and
			// outside picker mode; each of these ends the request when it redirects.
			if (executeRedirects && !IsPicker) {
				if (s.sback)
					GoBack(false, false, action == -3);
				if (s.snewrecord) {
					System.Collections.Specialized.NameValueCollection qs = new System.Collections.Specialized.NameValueCollection(Request.QueryString);
					qs.Set("id", "0");
					Redirect("Form.aspx?" + Parser.ToString(qs));
				}
				s.ExecuteRedirects(nID);
			}
			return s;
		}

		/// <summary>
		/// Enables the delete button with its confirmation script. n is the count of bound
		/// controls, and -1 means recount unless the button is already enabled.
		/// </summary>
		public void UpdateDeleteButton(int n) {
			int i;

			if (n == -1) {
				if (btDelete.Enabled) return;
				n = 0;
				for (i = 0; i < eci.Count; i++) if (eci.DbName(i).Length != 0) n++;
			}

			// Delete stays disabled for new records, system rows or users without edit rights. It
			// is also disabled when the form shows fewer bound columns than the table has, unless
			// the form allows delete. Example: 8 of 10 columns shown without AllowDelete disables
			// it.
			if ((nID == 0) ||
				(ds.Contains("system") && ds.System(0)) ||
				(!GetOwner() || ((n != CountDbColumns()) && !ds.FormInfo.AllowDelete))) {
				btDelete.Enabled = false;
				return;
			}

			if (ds.FormInfo.JavaScript_Delete.Length != 0) C.Client.ActivateDelete2(btDelete, eci.ReplaceVariables(ds.FormInfo.JavaScript_Delete, true), user);
			else C.Client.ActivateDelete(btDelete, user.Dictionary[766], user);

			// Appended after the confirmation so that the click is not stopped by client
			// validation.
			btDelete.Attributes["onclick"] += "Page_ValidationActive = false;";
		}

		/// <summary>
		/// Counts the form's column definitions that have a database name, read from the cached
		/// scolumns view.
		/// </summary>
		private int CountDbColumns() {
			DataView dv = C.Cache.DataView("scolumns", 0, "", "sortid, id", "*", "form = " + ds.FormInfo.ID + " AND dbname IS NOT NULL AND NOT dbname = ''", conn);
			int n = dv.Count;
			dv.Dispose();
			dv = null;
			return n;
		}

		private bool startSynchro_OK = false;

		/// <summary>
		/// Starts synchronisation at most once per request, even when a save and a script both
		/// trigger it.
		/// </summary>
		private void StartSynchro(string source) {
			if (startSynchro_OK) return;
			startSynchro_OK = true;
			SynchroThread synchroThread = new SynchroThread(source, user, conn);
			synchroThread.Start();
		}

		/// <summary>
		/// hfSaveForm is set by jsSaveForm. A non-zero number opens that form as a child of the
		/// saved record; any other value is used as the target URL, followed by the next form path.
		/// </summary>
		private void btSaveForm_Click(object sender, System.EventArgs e) {
			if (Save(false, false)) {
				int form = Parser.ToInt32(hfSaveForm.Value);
				if (form != 0) {
					int nID = ds.nID(0);
					Redirect(FormPath.Url(form, 0) + "&pform=" + QS.Form + "&pid=" + nID + "&pid2=" + ds.ID2 + FormPath.Next(QS.Form, nID));
				}
				else {
					Redirect(hfSaveForm.Value + FormPath.Next(QS.Form, ds.nID(0)));
				}
			}
		}
	}
}
