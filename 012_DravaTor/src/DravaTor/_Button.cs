/*
 * Renders a configurable action button for a form item (ExtendedColumnInfo) or a view page field
 * (ExtendedViewFieldInfo) and performs its action on postback. An InitControl overload copies the
 * item's settings into the private fields. FillControl sets the button's text, width, style,
 * client click script and validation. bt_Click dispatches on type: 1 saves and opens a form, 4
 * saves or runs a script and then redirects to a view page, 2 prints through a template, and 3
 * runs a script. Saving and scripts go through PageInfo, and each script object is disposed after
 * use.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Security.Permissions;
using DravaTor.C;

namespace DravaTor
{
	public class _Button : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lHelp;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		#region Initialization, Event handlers

		/// <summary>
		/// Only the matching InitControl sets evi or eci, and Page_Load chooses its snap setup from
		/// whichever was set.
		/// </summary>
		private DravaTor.C.ExtendedViewFieldInfo evi = null;
		private DravaTor.C.ExtendedColumnInfo eci = null;
		private int index;

		// Properties
		private int type;
		private int sid;
		private int form;
		private int viewpage;
		private int sheet;
		private string name;
		private string template;
		private bool saveBefore;
		private bool runScript;
		private bool saveAfter;
		private bool copyrows;
		private bool alternatecolor;
		private bool byvalues;
		private bool sheets;
		private bool pdf;
		private bool email;
		private bool openform;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (evi != null)
				evi.SetupSnap(index, snap, snap2, Table1);
			else if (eci != null)
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
		}
		#region Web Form Designer generated code
		protected override void OnInit(System.EventArgs e)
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
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public System.Web.UI.HtmlControls.HtmlTable _Table2
		{
			get { return Table2; }
		}
		public System.Web.UI.WebControls.Button Button
		{
			get { return bt; }
		}

		private void bt_Click(object sender, System.EventArgs e)
		{
			PageInfo pie = new PageInfo(Page);
			if (pie.User == null)
				return;
			C.Script script = null;

			switch (type)
			{
			// saveAfter is forced on, so without a script the record is always saved. A failed
			// save or a null script result returns before the redirect to the form.
			case 1: // Save and test required fields
				saveAfter = true;
				if (saveBefore && !pie.Save(saveBefore))
					return;
				if (runScript)
				{
					if ((script = pie.RunScript(sid, saveAfter, true, false, null, false)) == null)
						return;
				}
				else if (saveAfter && !pie.Save(false))
					return;

				if (script != null)
				{
					script.Dispose();
					script = null;
				}

				pie.Redirect(pie.FormUrl(form, 0));
				break;
			// This uses the same save and script sequence, but the script gets the configured
			// saveAfter. The target is Header.aspx for the configured view page, built from its
			// app group, app and id.
			case 4: // Redirect
				if (saveBefore && !pie.Save(saveBefore))
					return;
				if (runScript)
				{
					if ((script = pie.RunScript(sid, saveAfter, false, false, null, false)) == null)
						return;
				}
				else if (saveAfter && !pie.Save(saveAfter))
					return;

				if (script != null)
				{
					script.Dispose();
					script = null;
				}

				ViewPageInfo vpi = new ViewPageInfo(viewpage, pie.Connection);
				pie.Redirect("header",
					"Header.aspx?appgroup=" + vpi.AppInfo.AppGroup +
					"&app=" + vpi.App +
					"&viewpage=" + vpi.ID);
				break;
			case 2: // Print
				// Forcing saveBefore means printing always saves the record first, so the later
				// saveBefore checks always pass.
				saveBefore = true;
				if (saveBefore && !pie.Save(false))
					return;

				if (runScript)
				{
					if ((script = pie.RunScript(sid, saveAfter, false, false, template, true)) == null)
						return;
				}
				else
				{
					// Without a script, the stat data grids are updated before the optional second
					// save.
					pie.UpdateStatDataGrids(true);
					if (saveAfter && !pie.Save(saveAfter))
						return;
				}

				// Changes on Print button
				if (saveBefore || saveAfter)
					pie.UpdateDeleteButton();

				// Path.GetTempFileName creates an empty file and returns its path. That path is
				// registered with Temp and carried in the print query string.
				string temp = Path.GetTempFileName();
				string qstemp = "&temp=" + temp + pie.User.RandomParameters();
				DravaTor.C.Temp.Add(temp, pie.Connection);

				// Walks back from this button's index to the nearest DataGrid, LiteDataGrid or
				// Calendar item. For example, a button at 7 with grids at 4 and 2 gets item 4's
				// id. The value stays -1 on view pages or when no such item exists.
				int detail_sid = -1;
				if (eci != null)
				{
					for (int j = index; j >= 0; j--)
						if (eci.Type(j) == "DataGrid" || eci.Type(j) == "LiteDataGrid" || eci.Type(j) == "Calendar")
						{
							detail_sid = eci.ID(j);
							break;
						}
				}

				// Check if script form exists
				if (!openform && script != null && script.sform != 0)
				{
					openform = true;
					form = script.sform;
				}

				// CreateConfig receives the form id only when openform is set. Just above, a
				// script that names a form turns openform on unless the item already had one
				// configured.
				System.Data.DataSet config = DravaTor.C.Template.CreateConfig(bt.Text, template, sheet, copyrows, alternatecolor, byvalues, sheets, detail_sid, pdf, email, openform ? form : 0);

				if (script != null)
				{
					DravaTor.C.Template.InsertVariables(config, script);
					script.Dispose();
					script = null;
				}

				string qsPrint = null;
				string extension = Path.GetExtension(template).ToLower();
				// On a form, the form, record id and temp path are encrypted into the Print.aspx
				// query. On a view page, the view page is encrypted instead.
				if (Page is Form)
				{
					DravaTor.C.Template.InsertControls(config, pie.ExtendedColumnInfo, Page);
					qsPrint = "Print.aspx?" + 
						Security.Encrypt("form=" + DravaTor.C.QS.Form + "&id=" + pie.ID + qstemp, DravaTor.C.Security.key_Print, DravaTor.C.Security.IV);
				}
				else
				{
					DravaTor.C.Template.InsertControls(config, pie.ExtendedViewFieldInfo, Page);
					qsPrint = "Print.aspx?" + Security.Encrypt("viewpage=" + DravaTor.C.QS.ViewPage + qstemp, DravaTor.C.Security.key_Print, DravaTor.C.Security.IV);
				}

				// HTML templates are not rendered here. The page gets a link and an onload
				// window.open for Print.aspx, the config is written with its schema to the temp
				// path named in that query, and the handler returns.
				if (!email && !openform && (extension == ".htm" || extension == ".html"))
				{
					pie.Message +=
						"<div class=\"s\" style=\"font-size:11px;padding: 4px 1px 4px " + ((Page is ViewPage) ? "1" : "0") + "px\"><a href=\"" + qsPrint + "\" target=\"_blank\" class=\"lf\">" +
						pie.User.Join("", name, "...") + 
						"</a></div>";
					pie.ErrorMessage += Client.JavaScript_OnLoad("window.open('" + Client.Text(qsPrint) + "');");

					// Save config
					config.WriteXml(temp, System.Data.XmlWriteMode.WriteSchema);
					return;
				}

				string filePath = null;
				bool hasError = false;
				// In developer mode print errors propagate. Otherwise they are shown in the page
				// with the stack trace and an alert, and no file link is added.
				if (Sys.Developer)
				{
					filePath = DravaTor.C.Template.Print(Page, config, pie.DataSaverSynchro, null, ref temp, DravaTor.C.QS.ViewPage, DravaTor.C.QS.Form, pie.ID, pie.User, pie.Connection);
				}
				else
				{
					try
					{
						filePath = DravaTor.C.Template.Print(Page, config, pie.DataSaverSynchro, null, ref temp, DravaTor.C.QS.ViewPage, DravaTor.C.QS.Form, pie.ID, pie.User, pie.Connection);
					}
					catch (Exception ex)
					{
						string msg = pie.User.Join(" ", pie.User.Dictionary[754], ex.Message);
						pie.Message += msg +
							"<div class=\"h\">" + ex.StackTrace + "</div>" +
							Client.JavaScript(DravaTor.C.Client.Alert(msg));
						hasError = true;
					}
				}

				// The output is linked and opened only after a successful print that needs no
				// email and no form to open.
				if (!hasError && !email && !openform && filePath != null)
				{
					pie.Message += "<div class=\"s\" style=\"font-size:11px;padding: 4px 1px 4px " + ((Page is ViewPage) ? "1" : "0") + "px\">" +
						Attachment.FileLink(temp, filePath, "", pie.User) + "</div>";
					pie.ErrorMessage += Client.JavaScript_OnLoad(Client.Open(Attachment.FileUrl(temp, filePath, "")));
				}
				break;
			case 3: // Perform Script
				// runScript is forced on, so the else branch below is never taken for this type.
				runScript = true;
				if (saveBefore && !pie.Save(saveBefore))
					return;
				if (runScript)
				{
					if ((script = pie.RunScript(sid, saveAfter, false, true, null, true)) == null)
						return;
				}
				else if (saveAfter && !pie.Save(saveAfter))
					return;

				// Changes on Delete button
				if (saveBefore || saveAfter)
					pie.UpdateDeleteButton();

				if (script != null)
				{
					script.Dispose();
					script = null;
				}
				break;
			}
		}

		#endregion

		#region Setup control methods

		/// <summary>
		/// View fields never save before or after and never open a form. Their script id comes from
		/// the field id through Script.Vf2N.
		/// </summary>
		internal void InitControl(DravaTor.C.ExtendedViewFieldInfo evi, int i)
		{
			this.evi = evi;
			this.index = i;

			type = evi.TextType(i);
			sid = DravaTor.C.Script.Vf2N(evi.ID(i));
			form = evi.Form(i);
			viewpage = evi.GotoViewPage(i);
			name = evi.Name(i);
			template = evi.PrintTemplate(i);
			saveBefore = false;
			runScript = evi.RunScript(i);
			saveAfter = false;
			sheet = evi.Sheet(i);
			copyrows = evi.CopyRows(i);
			alternatecolor = evi.AlternateColor(i);
			byvalues = evi.ByValues(i);
			sheets = evi.Sheets(i);
			pdf = evi.Pdf(i);
			email = evi.Email(i);
			openform = false;
		}

		/// <summary>
		/// The target form comes from the default value, saveBefore from RequiredField and
		/// saveAfter from Checked. A form is opened only when the item is read-only and that form
		/// id is nonzero.
		/// </summary>
		internal void InitControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			eci.SaveControl(i, Table1.ClientID);
			this.eci = eci;
			this.index = i;

			type = eci.TextType(i);
			sid = eci.ID(i);
			form = Parser.ToInt32(eci.Default(i));
			viewpage = eci.GotoViewPage(i);
			name = eci.Name(i);
			template = eci.PrintTemplate(i);
			saveBefore = eci.RequiredField(i);
			runScript = eci.RunScript(i);
			saveAfter = eci.Checked(i);
			sheet = eci.Sheet(i);
			copyrows = eci.CopyRows(i);
			alternatecolor = eci.AlternateColor(i);
			byvalues = eci.ByValues(i);
			sheets = eci.Sheets(i);
			pdf = eci.Pdf(i);
			email = eci.Email(i);
			openform = eci.ReadOnly(i) && form != 0;
		}

		internal void FillControl(DravaTor.C.ExtendedViewFieldInfo evi, int i)
		{
			// Hides cells 1 and 3 of every row and stretches cell 2 to the full width.
			foreach (HtmlTableRow tr in Table1.Rows)
				tr.Cells[1].Visible = tr.Cells[3].Visible = false;
			Table1.Rows[1].Cells[2].Width = "100%";

			bt.CssClass = "bt";

			evi.SetupFirst(Table1, Table2, a, i);
			bt.Text = evi.Name(i);
			if (evi.Width(i) > 0)
				bt.Width = evi.Width(i);

			// Items for new records show in italics to administrators outside preview and are
			// hidden for everyone else.
			if (evi.NewRecord(i))
			{
				if (evi.user.AdministratorRights && !evi.user.Preview)
					bt.Style["font-style"] = "italic";
				else
					DravaTor.C.Controls.SetDisplay(Table1.Style, false);
			}

			StringBuilder s = new StringBuilder();
			// The click script is the returnValue2 call for type 0 followed by the item's OnClick
			// text after variable replacement, joined by a space.
			if (type == 0)
				s.Append("returnValue2(event);");

			// Replace Variables will be executed
			string o = evi.ReplaceVariables(evi.OnClick(i), true);

			if (o.Length != 0)
			{
				if (s.Length != 0)
					s.Append(" ");
				s.Append(o);
			}

			switch (type)
			{
			case 5:
				bt.CausesValidation = true;
				break;
			}

			if (s.Length != 0)
				bt.Attributes["onclick"] = s.ToString();

			// Publishes the button's client id as a page variable named BT plus the item id, so
			// client script can reach it.
			js.Text = DravaTor.C.Client.JavaScript("var BT" + evi.ID(i) + " = '" + bt.ClientID + "';");
		}

		internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i, int id)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);

			if (eci.usermode && eci.ValidSnap(i) && eci.Type(i - 1) != "Button")
				bt.CssClass = "bt";

			bt.Text = eci.Name(i);
			if (eci.Width(i) > 0)
				bt.Width = eci.Width(i);

			// A name like "|Send|color:red" gives the text "Send", the btfd class and the inline
			// style "color:red". Without a second bar the name is kept as it is.
			if (bt.Text.Length > 2 && bt.Text.StartsWith("|"))
			{
				int delim = bt.Text.IndexOf('|', 1);
				if (delim != -1)
				{
					string args = bt.Text.Substring(delim+1);
					bt.Text = bt.Text.Substring(1, delim-1);
					// HTML button
					bt.CssClass = "btfd";
					if (args.Length != 0)
					{
						bt.Attributes["style"] = args;
					}
				}
			}

			bool hidden = false;
			if (eci.Hidden(i))
			{
				if (eci.adminmode)
					bt.Style["font-style"] = "italic";
				else
				{
					DravaTor.C.Controls.SetDisplay(Table1.Style, false);
					hidden = true;
				}
			}

			StringBuilder s = new StringBuilder();
			if (type == 0)
				s.Append("returnValue2(event);");

			// Replace Variables will be executed
			string o = eci.ReplaceVariables(eci.OnClick(i), true);

			if (o.Length != 0)
			{
				if (s.Length != 0)
					s.Append(" ");
				s.Append(o);
			}

			eci.SetupHelp(i, lHelp, true, f2, hidden);

			// Type 1 is disabled in demo mode and validates otherwise. Types 3 and 4 validate only
			// when saving first; otherwise they set Page_ValidationActive to false, so ASP.NET
			// client validation is skipped on the click. Types 2 and 5 always validate.
			switch (type)
			{
			case 1:
				if (DravaTor.C.Sys.Demo)
					bt.Enabled = false;
				else
					bt.CausesValidation = true;
				break;
			case 3:
			case 4:
				if (saveBefore)
					bt.CausesValidation = true;
				else
				{
					if (s.Length != 0)
						s.Append(" ");
					s.Append("Page_ValidationActive = false;");
				}
				break;
			case 2:
			case 5:
				bt.CausesValidation = true;
				break;
			}

			if (s.Length != 0)
				bt.Attributes["onclick"] = s.ToString();

			// Sets the same client variable as the view field overload.
			js.Text = DravaTor.C.Client.JavaScript("var BT" + eci.ID(i) + " = '" + bt.ClientID + "';");
		}

		#endregion		
	}
}
