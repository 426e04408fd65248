/*
 * Lets an administrator edit portal-wide settings: name, URL, catalog, the color list, SMTP mail
 * settings, several encrypted passwords, options, the administrator groups and the print-template
 * files. OnInit sets the current user and builds the tabbed header before Load runs. On the first
 * request only, Page_Load fills the controls from the static Sys settings and from row 1 of
 * scompanies, decrypting the stored passwords. The color list survives postbacks only as the
 * contents of the dg grid. Each color edit reads the grid into a DataTable with
 * ColorPicker.SaveGrid, changes the table, and rebinds it with LoadGrid_Colors. btSave_Click
 * writes everything to Sys, user.Settings and the database. Template upload and delete act on the
 * Templates folder under Config.RootPath and then call Update to rebind the file list.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using System.Text;
using DravaTor.C;
using System.IO;
using Moduls = DravaTor.C.Moduls;

namespace DravaTor
{
	public class Portal_Modify: System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal ddjs;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.CheckBox chbSynchro;
		protected System.Web.UI.WebControls.Literal lEmail;
		protected System.Web.UI.WebControls.TextBox tbEmail;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblCatalog;
		protected System.Web.UI.WebControls.TextBox tbCatalog;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblNavigator;
		protected System.Web.UI.WebControls.Literal lName;
		protected System.Web.UI.WebControls.Literal lType;
		protected System.Web.UI.WebControls.TextBox tbAccount;
		protected System.Web.UI.WebControls.TextBox tbPassword;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblAccount;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblPassword;
		protected System.Web.UI.WebControls.CheckBox chbAuthentication;
		protected System.Web.UI.WebControls.TextBox tbSmtp;
		protected System.Web.UI.WebControls.TextBox tbUrl;
		protected System.Web.UI.WebControls.Literal lSmtp;
		protected System.Web.UI.WebControls.Literal lUrl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblType;
		protected System.Web.UI.WebControls.RadioButtonList rblType;
		protected System.Web.UI.WebControls.Button btSmtp;
		protected System.Web.UI.HtmlControls.HtmlTable TableButtons;
		protected System.Web.UI.WebControls.Literal lTest;
		protected System.Web.UI.WebControls.Literal lNavigator;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblSynchroPassword;
		protected System.Web.UI.WebControls.TextBox tbSynchroPassword;
		protected System.Web.UI.WebControls.Literal lSynchroPassword;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblEmail;
		protected System.Web.UI.WebControls.Label lblNoColor;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.Literal lColors;
		protected System.Web.UI.WebControls.Button btColor;
		protected System.Web.UI.WebControls.Literal lCatalog;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.CheckBox chbStatistics;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblUrl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblSmtp;
		protected System.Web.UI.HtmlControls.HtmlTable Table6;
		protected System.Web.UI.WebControls.RadioButtonList rblNavigator;
		protected System.Web.UI.WebControls.RadioButtonList rblElearning;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblElearning;
		protected System.Web.UI.WebControls.Literal lElearning;
		protected System.Web.UI.WebControls.CheckBox chbAutoReporting;
		protected System.Web.UI.WebControls.TextBox tbRestartPassword;
		protected System.Web.UI.WebControls.Literal lRestartPassword;
		protected System.Web.UI.HtmlControls.HtmlTable Table7;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRestartPassword;
		protected System.Web.UI.WebControls.TextBox tbTemplatesPassword;
		protected System.Web.UI.WebControls.Literal lTemplatesPassword;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblTemplatesPassword;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected DragDrop DragDrop1;
		protected System.Web.UI.WebControls.DataGrid dg2;
		protected System.Web.UI.WebControls.Label lblEmpty;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Button btUpload;
		protected System.Web.UI.HtmlControls.HtmlTable Table8;
		protected System.Web.UI.HtmlControls.HtmlTable Table9;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl2;
		protected System.Web.UI.HtmlControls.HtmlInputFile file;
		protected MultiListBox mlb;

		/// <summary>
		/// View state is stored through DravaTor.Web.ViewState.Decompress and Compress instead of
		/// the default hidden-field format, so these two overrides must stay paired: each reads
		/// what the other writes.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(Page, viewState); }

		/// <summary>
		/// Assigned in OnInit from User.Current before Load and any click handler run. Every
		/// handler dereferences it without a null check, and its Dictionary supplies all visible
		/// text by numeric key.
		/// </summary>
		private User user;

		/// <summary>
		/// The administrator check runs on every request, postbacks included. Filling the controls
		/// runs only on the first request, while the labels and client script after the IsPostBack
		/// block are rebuilt on each request.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//
			// Security
			//
			if (!user.AdministratorRights) { C.Client.Close(Response); }

			//
			// Page Init
			//
			if (!Page.IsPostBack)
			{
				// One connection serves the password query, the group list and the current
				// administrator selection, and it is closed before any control is filled.
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				// Only the row with id 1 is read. If that row is missing, dt has no rows and the
				// templates and restart password boxes stay empty, as guarded by the Rows.Count
				// check further down.
				System.Data.DataTable dt = Data.Get("SELECT templatespassword, restartpassword FROM scompanies WHERE id = 1", conn);

				System.Data.DataTable dt_groups = Rights.GroupsUsers(false, true, conn);
				
				// Selected is assigned last, after the available items and the sort and existence
				// options are in place.
				mlb.DenySort = true;
				mlb.SetAvailable(dt_groups);
				mlb.AllowNonExistingItems = false;
				mlb.Selected = Rights.Load_UserAdministrators(conn);

				conn.Close(); conn.Dispose();

				this.lblNoColor.Text = user.Dictionary[658];
				this.chbAuthentication.Text = user.Dictionary[83];
				this.chbSynchro.Text = user.Dictionary[59];
				this.chbStatistics.Text = user.Dictionary[58];
				this.chbAutoReporting.Text = user.Dictionary[87];
				this.btColor.Text = user.Dictionary[30];
				C.Client.SetWaitButton(ToolbarTable, 0, btColor, lblWait, user);

				C.Client.SetWaitButton(ToolbarTable, 0, btSmtp, lblWait, user);
				C.Client.ActivateClick(C.Client.Event.Set, tbName, null, btSave);
				this.btSave.Text = this.user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				this.lblEmpty.Text = Html.InNobr(user.Dictionary[676]);
				C.Client.SetWaitButton(ToolbarTable, 0, file, lUpload, btUpload, lblWait, user);
				C.Client.SetWaitButton(ToolbarTable, 0, btUpload, lblWait, user);

				// The form's enctype is switched to multipart/form-data so the browser posts the
				// chosen file's bytes with the form. btUpload_Click reads them through
				// file.PostedFile.
				foreach (Control c in this.Page.Controls)
				{
					if (c is HtmlForm)
					{
						HtmlForm form = (HtmlForm)c;
						form.Enctype = "multipart/form-data";
					}
				}

				// Update binds dg2 to the template file list and adds help icons and delete
				// confirmations. The upload and delete handlers call it again after changing the
				// folder.
				Update();

				// This ties DragDrop1 to btColor. Button_Click later compares DragDrop1.Command
				// with btColor.ID to decide whether a drag applies to the color grid.
				this.DragDrop1.InsertNewLineButton = btColor;

				// The navigator and e-learning lists each get two items with the values "0" and
				// "1", labelled by a dictionary word followed by "A" or "B". They are added only
				// on the first load, before rbl_SelectValue picks the stored value further down.
				rblNavigator.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[1000], "A" }), 0.ToString()));
				rblNavigator.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[1000], "B" }), 1.ToString()));
				rblElearning.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[935], "A" }), "0"));
				rblElearning.Items.Add(new ListItem(user.Join(" ", new object[] { user.Dictionary[935], "B" }), "1"));

				this.tbName.Text = Sys.Name;
				this.tbUrl.Text = Sys.Url;
				this.tbCatalog.Text = Sys.Catalog;
				// The colors are loaded into dg here. From now on the grid itself is the only
				// holder of the list until btSave_Click writes it back.
				System.Data.DataTable dtColors = C.ColorPicker.Colors();
				QueryBuilder2.LoadGrid_Colors(dg, dtColors, lblNoColor, btColor, lColors, ddjs, this.user);
				this.tbEmail.Text = Sys.Email;
				this.tbSmtp.Text = Sys.SmtpServer;
				this.tbAccount.Text = Sys.SmtpAccount;
				// Stored passwords are encrypted with key_Password and IV. A decrypt failure is
				// swallowed and leaves the box empty; if the page is then saved, the encryption of
				// the box's current text replaces the stored value.
				try { this.tbPassword.Text = DravaTor.Security.Decrypt(DravaTor.C.Sys.SmtpPassword, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV); } catch { }
				this.chbAuthentication.Checked = DravaTor.C.Sys.SmtpAuthentication;
				// SmtpAuthenticationType is matched to an rblType item by its string form, so the
				// stored integer must equal one of that list's item values to be shown as
				// selected.
				C.Controls.rbl_SelectValue(this.rblType, DravaTor.C.Sys.SmtpAuthenticationType.ToString());
				// This guard keeps a missing scompanies row 1 from causing an index error; the
				// other two Decrypt calls read from Sys instead.
				if (dt.Rows.Count != 0)
				{
					try { this.tbTemplatesPassword.Text = DravaTor.Security.Decrypt(dt.Rows[0]["templatespassword"].ToString(), DravaTor.C.Security.key_Password, DravaTor.C.Security.IV); } catch { }
					try { this.tbRestartPassword.Text = DravaTor.Security.Decrypt(dt.Rows[0]["restartpassword"].ToString(), DravaTor.C.Security.key_Password, DravaTor.C.Security.IV); } catch { }
				}
				try { this.tbSynchroPassword.Text = DravaTor.Security.Decrypt(Sys.SynchroPassword, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV); } catch {}
				chbSynchro.Checked = DravaTor.C.Sys.Synchro;
				DravaTor.C.Controls.rbl_SelectValue(rblNavigator, DravaTor.C.Sys.Navigator.ToString());
				DravaTor.C.Controls.rbl_SelectValue(rblElearning, DravaTor.C.Sys.Elearning.ToString());
				this.chbStatistics.Checked = Sys.Statistics;
				this.chbAutoReporting.Checked = Sys.AutoReporting;

				// The second row of Table6 is shown only when Moduls.Elearning.Licence is true.
				Table6.Rows[1].Visible = Moduls.Elearning.Licence;

				dt.Dispose(); dt = null;
				dt_groups.Dispose(); dt_groups = null;
				dtColors.Dispose(); dtColors = null;
			}

			// The title combines the version number with the version date, formatted for the
			// current user, and is rebuilt on every request.
			lTitle.Text = C.ViewFields.Title.Html(user.Join(" ", new object[] { "NET Genium v" + DravaTor.C.Sys.Version, "(" + user.FormatDate(DravaTor.C.Sys.Version_Date) + ")" }), user);
			// Controls.Fill pairs each caption element with the control it labels. lblOptions gets
			// a null target because it heads a group of controls rather than a single input.
			C.Controls.Fill(lblName, user.Dictionary[602], tbName);
			lName.Text = user.Dictionary[736];
			C.Controls.Fill(lblUrl, "URL", tbUrl);
			lUrl.Text = user.Dictionary[737];
			C.Controls.Fill(lblCatalog, user.Dictionary[378], tbCatalog);
			lCatalog.Text = user.Dictionary[454];
			C.Controls.Fill(lblOptions, user.Dictionary[705], (Control)null);
			C.Controls.Fill(lblEmail, user.Dictionary[873], tbEmail);
			lEmail.Text = user.Dictionary[1047];
			C.Controls.Fill(lblSmtp, "SMTP Server", tbSmtp);
			lSmtp.Text = user.Dictionary[912];
			C.Controls.Fill(lblAccount, user.Dictionary[19], tbAccount);
			C.Controls.Fill(lblPassword, user.Dictionary[725], tbPassword);
			C.Controls.Fill(lblType, user.Dictionary[1000], rblType);
			lType.Text = user.Dictionary[845];
			C.Controls.Fill(lblTemplatesPassword, user.Dictionary[756], tbTemplatesPassword);
			lTemplatesPassword.Text = user.Dictionary[1090];
			C.Controls.Fill(lblRestartPassword, user.Dictionary[796], tbRestartPassword);
			lRestartPassword.Text = user.Dictionary[797];
			C.Controls.Fill(lblSynchroPassword, user.Dictionary[946], tbSynchroPassword);
			lSynchroPassword.Text = user.Dictionary[951];
			C.Controls.Fill(lblRights, user.Dictionary[1100], mlb);
			C.Controls.Fill(lbl2, user.Dictionary[42] + ":&nbsp;", file);
			lNavigator.Text = user.Dictionary[611];
			lElearning.Text = user.Dictionary[308];
			C.Controls.Fill(lblNavigator, user.Dictionary[607], rblNavigator);
			// The script is rebuilt on each request. It adds helper scripts, sets focus on tbName,
			// and defines lo, which sets docready, shows or hides rows 4 to 6 of Table4 from
			// chbAuthentication's checked state, and resizes Table1. The row indexes must match
			// Table4's markup.
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			C.Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(tbName));
			sb.Append("function lo() { docready = true; ");
			sb.Append("var table = "); sb.Append(C.Client.ID(Table4)); sb.Append("; ");
			sb.Append("table.rows[4].style.display = table.rows[5].style.display = table.rows[6].style.display = jsDisplay("); sb.Append(C.Client.ID(chbAuthentication)); sb.Append(".checked);");
			sb.Append(C.Client.Resize(Table1, false));  sb.Append(" }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// The same three rows get their display set on the server too, so the first render
			// already agrees with what lo computes in the browser.
			C.Controls.SetDisplay(Table4.Rows[4].Style, chbAuthentication.Checked);
			C.Controls.SetDisplay(Table4.Rows[5].Style, chbAuthentication.Checked);
			C.Controls.SetDisplay(Table4.Rows[6].Style, chbAuthentication.Checked);

			DomLib.Setup(this.Page);
		}

		/// <summary>
		/// Binds the template file names from C.Template.Get to dg2 and shows lblEmpty when there
		/// are none. It returns early in that case, so no database work is done for an empty list.
		/// </summary>
		private void Update()
		{
			System.Collections.ArrayList ar = C.Template.Get();

			dg2.DataSource = ar;
			dg2.DataBind();
			this.lblEmpty.Visible = (ar.Count == 0);

			if (dg2.Items.Count == 0) { return; }

			// HelpIcon
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			System.Collections.ArrayList arTemplates_UseColumn = new System.Collections.ArrayList();
			// The names counted as in use come from three sources: the printtemplate values of
			// scolumns, the tab-separated val of File columns, and the printtemplate values of
			// sviewfields. All are lower-cased, so for example a val of "A.doc<tab>B.doc" adds
			// "a.doc" and "b.doc".
			System.Data.DataTable dt = Data.Get("SELECT printtemplate FROM scolumns WHERE NOT printtemplate IS NULL AND NOT printtemplate = '' GROUP BY printtemplate", conn);
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				arTemplates_UseColumn.Add(dr[0].ToString().ToLower());
			}
			dt = Data.Get("SELECT val FROM scolumns WHERE type = 'File'", conn);
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				// Empty val fields are skipped so that no empty name enters the list.
				if (dr[0].ToString().Length != 0)
				{
					string[] ss = dr[0].ToString().ToLower().Split(System.Convert.ToChar(9));
					foreach (string s in ss)
					{
						arTemplates_UseColumn.Add(s);
					}
				}
			}
			dt = Data.Get("SELECT printtemplate FROM sviewfields WHERE NOT printtemplate IS NULL AND NOT printtemplate = '' GROUP BY printtemplate", conn);
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				arTemplates_UseColumn.Add(dr[0].ToString().ToLower());
			}
			dt.Dispose(); dt = null;
			conn.Close(); conn.Dispose();

			// Add HelpIcon
			for (int n = 0; n < ar.Count; n++)
			{
				string s = ar[n].ToString();
				Literal l = (Literal)dg2.Items[n].FindControl("l");
				// A file whose name appears in none of the three sources gets a help icon appended
				// to its "l" literal. Names that are in use keep plain text.
				if (!arTemplates_UseColumn.Contains(s.ToLower()))
				{
					l.Text += C.ToolTip.HelpIcon(this.user.Dictionary[1008], "help", null);
				}
				// Every row's "d" image button gets a tooltip and a confirmation prompt via
				// ActivateDelete. Its click arrives in dg2_ItemCommand.
				ImageButton d = (ImageButton)dg2.Items[n].FindControl("d");
				d.ToolTip = user.Dictionary[273];
				C.Client.ActivateDelete(d, this.user.Dictionary[968], this.user);
			}
		}

		/// <summary>
		/// InitializeComponent wires the handlers, and user is assigned next because
		/// HeaderTable.Init reads user.Dictionary. The three arrays passed to Init are aligned by
		/// index: seven captions, seven second captions (only index 1 is non-empty), and the seven
		/// panes Table2, Table3, Table7, Table5, Table4, Table8 and Table6 in that order.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// Required for Designer support
			//
			InitializeComponent();
			base.OnInit(e);

			this.user = DravaTor.C.User.Current;

			C.HeaderTable.Init(this.Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
				new string[] { user.Dictionary[385], user.Dictionary[151], user.Dictionary[1089], user.Dictionary[807], user.Dictionary[552], user.Dictionary[756], user.Dictionary[711] },
				new string[] { "", user.Dictionary[148], "", "", "", "", "" },
				new HtmlTable[] { Table2, Table3, Table7, Table5, Table4, Table8, Table6 }, TableButtons);

			// DragDrop1's own button posts back to Button_Click, which handles drag reordering of
			// the colors.
			DragDrop1.Button.Click += new System.EventHandler(this.Button_Click);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.dg2.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg2_ItemCommand);
			this.btColor.Click += new System.EventHandler(this.btColor_Click);
			this.btSmtp.Click += new System.EventHandler(this.btSmtp_Click);
			this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Requires tbEmail and otherwise alerts and focuses that box. The test message is sent
		/// from and to the same address, using the server, account, plain typed password and
		/// authentication settings currently in the form rather than the saved ones. A null result
		/// from Smtp.Send is shown as "OK", and any other result is alerted as it is.
		/// </summary>
		private void btSmtp_Click(object sender, System.EventArgs e)
		{
			if (tbEmail.Text == "")
			{
				lTest.Text = Client.JavaScript(C.Client.Alert(this.user.Dictionary[874]) + Client.Focus(tbEmail));
				return;
			}
			Independentsoft.Email.Mime.Message m = new Independentsoft.Email.Mime.Message();
			m.From.EmailAddress = tbEmail.Text;
			m.To.Add(tbEmail.Text);
			m.Subject = "test";
			
			string mess;

			mess = Smtp.Send(m, null, null, user.Settings.RootPath, tbSmtp.Text, chbAuthentication.Checked, Parser.ToInt32(this.rblType.SelectedValue), tbAccount.Text, tbPassword.Text, null);
			lTest.Text = Client.JavaScript(C.Client.Alert(mess == null ? "OK" : mess));
			
		}

		/// <summary>
		/// Demo mode is also refused here. Each value is copied into Sys, and the SMTP, URL and
		/// synchro values are also copied into user.Settings; name, catalog, email, navigator,
		/// e-learning, statistics and auto-reporting go only to Sys.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights || C.Sys.Demo) { C.Client.Close(Response); }

			DravaTor.C.Sys.Name = tbName.Text;
			
			string s;
			user.Settings.Url = s = tbUrl.Text; DravaTor.C.Sys.Url = s;
			DravaTor.C.Sys.Catalog = tbCatalog.Text;

			// The colors are read from dg before anything is written, because the grid is their
			// only holder. The table is written to scolorpicker further down.
			System.Data.DataTable dt = C.ColorPicker.SaveGrid(dg);

			DravaTor.C.Sys.Email = tbEmail.Text;
			user.Settings.SmtpServer = s = tbSmtp.Text; DravaTor.C.Sys.SmtpServer = s;
			user.Settings.SmtpAccount = s = tbAccount.Text; DravaTor.C.Sys.SmtpAccount = s;
			user.Settings.SmtpPassword = s = DravaTor.Security.Encrypt(tbPassword.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV); DravaTor.C.Sys.SmtpPassword = s;

			bool check;
			user.Settings.SmtpAuthentication = check = chbAuthentication.Checked; DravaTor.C.Sys.SmtpAuthentication = check;
			DravaTor.C.Sys.SmtpAuthenticationType = user.Settings.SmtpAuthenticationType = Parser.ToInt32(this.rblType.SelectedValue);
			user.Settings.SynchroPassword = s = DravaTor.Security.Encrypt(tbSynchroPassword.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV); DravaTor.C.Sys.SynchroPassword = s;
			user.Settings.Synchro = check = chbSynchro.Checked; DravaTor.C.Sys.Synchro = check;
			DravaTor.C.Sys.Navigator = Parser.ToInt32(rblNavigator.SelectedValue);
			DravaTor.C.Sys.Elearning = Parser.ToInt32(rblElearning.SelectedValue);
			DravaTor.C.Sys.Statistics = this.chbStatistics.Checked;
			DravaTor.C.Sys.AutoReporting = this.chbAutoReporting.Checked;

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			DbCommand cmd = new DbCommand(conn);

			// All color rows are deleted and then re-inserted one per grid row in grid order, each
			// with a DataSaver given 0. An empty grid therefore leaves scolorpicker empty.
			cmd.CommandText = "DELETE FROM scolorpicker";
			cmd.ExecuteNonQuery();
			for (int n = 0; n < dt.Rows.Count; n++)
			{
				DataSaver ds = new DataSaver("scolorpicker", 0, cmd);
				ds.Add("color", dt.Rows[n]["color"]);
				ds.Execute();
			}

			// A DataSaver given 1 takes the scompanies values. Booleans are stored as their
			// ToString text and the list choices through Parser.ToInt32, while the four passwords
			// are stored encrypted with the same key and IV that Page_Load decrypts with.
			DataSaver ds2 = new DataSaver("scompanies", 1, cmd);
			ds2.Add("name", this.tbName.Text);
			ds2.Add("url", this.tbUrl.Text);
			ds2.Add("catalog", this.tbCatalog.Text);
			ds2.Add("email", this.tbEmail.Text);
			ds2.Add("smtp", this.tbSmtp.Text);
			ds2.Add("smtpaccount", this.tbAccount.Text);
			ds2.Add("smtppassword", DravaTor.Security.Encrypt(tbPassword.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV));
			ds2.Add("smtpauthentication", chbAuthentication.Checked.ToString());
			ds2.Add("smtpauthenticationtype", Parser.ToInt32(this.rblType.SelectedValue));
			ds2.Add("templatespassword", DravaTor.Security.Encrypt(tbTemplatesPassword.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV));
			ds2.Add("restartpassword", DravaTor.Security.Encrypt(tbRestartPassword.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV));
			ds2.Add("synchropassword", DravaTor.Security.Encrypt(tbSynchroPassword.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV));
			ds2.Add("synchro", chbSynchro.Checked.ToString());
			ds2.Add("navigator", Parser.ToInt32(rblNavigator.SelectedValue));
			ds2.Add("elearning", Parser.ToInt32(rblElearning.SelectedValue));
			ds2.Add("enablestat", chbStatistics.Checked.ToString());
			ds2.Add("autoreporting", chbAutoReporting.Checked.ToString());
			ds2.Execute();

			// The administrator groups chosen in mlb are saved through the same command and
			// connection.
			Rights.Save_UserAdministrators(this.mlb.Selected, cmd);

			cmd.Dispose(); cmd = null;
			dt.Dispose(); dt = null;
			conn.Close(); conn.Dispose();

			// The opener's "header" is refreshed before the window is closed, so it shows the new
			// name and settings.
			C.Client.RefreshOpener(Response,"header");
			C.Client.Close(Response);
		}

		/// <summary>
		/// Delete reads the grid into a table, removes the row at the clicked item's index, and
		/// rebinds. This relies on the grid rows and the table rows sharing the same order.
		/// </summary>
		private void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (e.CommandName == "Delete")
			{
				System.Data.DataTable dt = C.ColorPicker.SaveGrid(dg);
				dt.Rows.RemoveAt(e.Item.ItemIndex);
				QueryBuilder2.LoadGrid_Colors(dg, dt, lblNoColor, btColor, lColors, ddjs, user);
				dt.Dispose(); dt = null;
			}
		}

		/// <summary>
		/// The current colors are read from the grid, DragDrop1 inserts a new row into that table,
		/// and the grid is rebound. The new row exists only in the grid until it is saved.
		/// </summary>
		private void btColor_Click(object sender, System.EventArgs e)
		{
			System.Data.DataTable dt = C.ColorPicker.SaveGrid(dg);
			DragDrop1.InsertNewLine(dt, dg);
			QueryBuilder2.LoadGrid_Colors(dg, dt, lblNoColor, btColor, lColors, ddjs, user);
			dt.Dispose(); dt = null;
		}

		/// <summary>
		/// Only acts when DragDrop1's command names btColor; any other command leaves the grid
		/// unchanged.
		/// </summary>
		private void Button_Click(object sender, System.EventArgs e)
		{
			if (DragDrop1.Command == btColor.ID)
			{
				System.Data.DataTable dt = C.ColorPicker.SaveGrid(dg);
				DragDrop1.Drag(dt);
				QueryBuilder2.LoadGrid_Colors(dg, dt, lblNoColor, btColor, lColors, ddjs, user);
				dt.Dispose(); dt = null;
			}
		}

		/// <summary>
		/// Any item command is handled as a delete of the file named by CommandArgument.
		/// </summary>
		private void dg2_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (!user.AdministratorRights || C.Sys.Demo) { C.Client.Close(Response); }
			try
			{
				// GetFullPath resolves ".." segments before the check, and the file is deleted
				// only if its resolved path lies inside the Templates folder and is longer than
				// it. For example, "a.doc" resolves to that folder plus "a.doc" and is deleted,
				// while "..\x.doc" resolves outside and is skipped. Update runs in both cases, and
				// any exception is shown in lblMessage.
				string folder = System.IO.Path.GetFullPath(Config.RootPath + "Templates\\");
				string path = System.IO.Path.GetFullPath(folder + System.Convert.ToString(e.CommandArgument));
				if (path.StartsWith(folder, StringComparison.OrdinalIgnoreCase) && path.Length > folder.Length)
				{
					System.IO.File.Delete(path);
				}
				Update();
			}
			catch (Exception err)
			{
				C.Client.Error(this.Page, err.Message, lblMessage);
			}
		}

		/// <summary>
		/// Nothing happens, and no message is shown, when no file is posted or its length is zero.
		/// GetFileName keeps only the name part of the client's path, so the file always lands
		/// directly in the Templates folder, and Update then rebinds the list.
		/// </summary>
		private void btUpload_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights || C.Sys.Demo) { C.Client.Close(Response); }
			if (file.PostedFile != null)
			{
				if (file.PostedFile.ContentLength != 0)
				{
					try
					{
						file.PostedFile.SaveAs(Config.RootPath + "Templates\\" + System.IO.Path.GetFileName(file.PostedFile.FileName));
						Update();

					}
					catch (Exception err)
					{
						C.Client.Error(this.Page, err.Message, lblMessage);
					}
				}
			}
		}
	}
}
