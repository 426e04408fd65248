/*
 * Creates or edits a form record, setting its name and the application it belongs to through
 * linked app-group and app lists. FormInfo.QS selects the form, and 0 means a new form. For a new
 * form the application comes from AppInfo.QS, and saving also adds a title column and a line space
 * column. An administration panel, present only for existing forms, runs a one-off rename of the
 * system names of the form's columns. The main table is hidden for non-administrators, and each
 * action ends by refreshing or redirecting opener windows and closing this one.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	public class Table_Edit: Page
	{
		protected TextBox tbName;
		protected ValidationSummary ValidationSummary1;
		protected HtmlTable Table1;
		protected Label lblName;
		protected Literal lJavaScript;
		protected DropDownList ddlApp;
		protected Label lblApp;
		protected HtmlTable Table2;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected DropDownList ddlAppGroup;
		protected Label lblRepair;
		protected HtmlTable Table3;
		protected Literal l;
		protected Button btGo;
		protected Literal lTitleText;
		protected RequiredFieldValidator rfvName;
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The assignment inside the condition both hides the main table for non-administrators
			// and ends the load for them.
			if (!(Table1.Visible = C.User.Current.Administrator)) return;
			if (!Page.IsPostBack)
			{
				SqlConnection conn = new SqlConnection(Conn.ConnectionString);
				conn.Open();

				C.Client.ActivateClick(tbName, btSave);
				btSave.Text = Dictionary.Save;
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				btGo.Text = Dictionary.Correct;
				// The onclick script shows a confirmation dialog and returns false when the user
				// cancels, which stops the button's postback to btGo_Click.
				C.Controls.bt_OnClick(btGo, "if (!confirm('" + Client.FormatJS(Dictionary.Get("Opravdu chcete provést jednorázovou opravu systémových názvů všech controlů?", "Are you sure to perform non-recurring correction of system names of all controls?", "Möchten Sie die Variablennamen aller Controlls gesamtweise wirklich anpassen(ändern)?", "Etes-vous s&ucirc;r d'effectuer la correction des noms de syst&egrave;me de tous les controls?")) + "')) return false;");
				
				FormInfo fi = new FormInfo(FormInfo.QS, conn);
					// An existing form loads its app group and app into the linked lists. A new
					// form gets one item holding AppInfo.QS; that item is selected by default, so
					// btSave_Click stores that app id.
					if (fi.ID != 0)
					{
						lTitleText.Text = Dictionary.Get("Upravit formulář", "Edit form", "Formular bearbeiten", "Editer formulaire");
						AppPicker.FillControl(ddlAppGroup, fi.AppInfo.AppGroupInfo.ID, ddlApp, fi.AppInfo.ID, lJavaScript, Table1, conn);
						tbName.Text = fi.Name;
					}
					else
					{
						lTitleText.Text = Dictionary.Get("Nový editační formulář", "New form", "Neues Formular", "Nouveau formulaire");
						ddlApp.Items.Add(AppInfo.QS.ToString());
					}
				lJavaScript.Text += C.Client.Focus(tbName);
				// The first row of Table2 is shown only for an existing form that is not a system
				// form.
				Table2.Rows[0].Style["display"] = C.Controls.Display(FormInfo.QS != 0 && !fi.System);

				conn.Close();
			}

			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);

			lblName.Text = rfvName.ErrorMessage = Dictionary.Name;
			lblApp.Text = Dictionary.Application;
			lblRepair.Text = Dictionary.Get("Oprava proměnných", "Correction of variables", "Variablennamen anpassen", "Correction de variables");
			l.Text = Dictionary.Get("Jednorázová oprava systémových názvů(proměnných) všech controlů", "Non-recurring correction of system names(variables) of all controls", "Variablennamen aller Controlls gesamtweise anpassen", "Correction des noms de syst&egrave;me(des variables) de tous les controls");

			ValidationSummary1.HeaderText = Dictionary.GetValidationSummary();				
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// The administration panel is included only for an existing form. This is decided
			// before HeaderTable.Init receives Table3 as a tab panel.
			Table3.Visible = FormInfo.QS != 0;

			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {Dictionary.General, Dictionary.Administration}, new HtmlTable[] {Table2, Table3}, null);
		}
		
		///		<summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		///		</summary>
		private void InitializeComponent()
		{    
			this.btGo.Click += new System.EventHandler(this.btGo_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		/// <summary>
		/// The app group id is read before the form is changed. After saving, it is compared with
		/// the new group to detect a move and redirect the header frame.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (Sys.WebDemo) { Client.CloseWindow(); return; }

			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			int id = FormInfo.QS;
			FormInfo fi = new FormInfo(id, conn);
			int appgr = fi.AppInfo.AppGroupInfo.ID;

			fi.App = Parser.ToInt32(ddlApp.SelectedValue);
			fi.Name = tbName.Text;

			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = trans;
			try
			{
				id = fi.Save(cmd);
				// A new form also gets a title column holding the form name and a space column
				// with a line. They are saved in the same transaction as the form, so all three
				// are committed or rolled back together.
				if (FormInfo.QS == 0)
				{
					DravaTor.C.Columns.Title ct = new DravaTor.C.Columns.Title(0, null);
						ct.Form = id;
						ct.Text = tbName.Text;
					ct.Save(cmd);
					DravaTor.C.Columns.Space cs = new DravaTor.C.Columns.Space(0);
						cs.Form = id;
						cs.Line = true;
					cs.Save(cmd);
				}
				trans.Commit();
			}
			catch (Exception exc) { trans.Rollback(); cmd.Dispose(); conn.Close(); throw exc; }
			cmd.Dispose();

			// Reloads the saved form so its app group after the change can be compared and used in
			// the redirects below.
			fi = new FormInfo(id, conn);
			if (FormInfo.QS == 0)
				Client.RedirectOpener("Apps.aspx?form=" + fi.ID);
			else
			{
				if (appgr != fi.AppInfo.AppGroupInfo.ID)
					Client.RedirectOpener("header", "Header.aspx?appgroup=" + fi.AppInfo.AppGroupInfo.ID + "&refresh=");
				Client.RefreshOpener(null);
			}
			Client.CloseWindow();

			conn.Close();
		}
		/// <summary>
		/// For each column that ExtendedColumnInfo loads for FormInfo.QS, ColumnInfo2.GetNewDbName
		/// proposes a new system name. When it returns one, SetNewDbName fills sql with the rename
		/// statements, and a MultipleCommand runs them. sql is cleared first, so each run holds
		/// only the current column's statements.
		/// </summary>
		private void btGo_Click(object sender, System.EventArgs e)
		{
			ArrayList sql = new ArrayList();
			ExtendedColumnInfo eti = new ExtendedColumnInfo(FormInfo.QS, true, true, false, false, null, null);
			for (int index = 0; index < eti.Count; index++)
			{
				string newname = ColumnInfo2.GetNewDbName(eti.ID(index));
				if (newname != null)
				{
					sql.Clear();
					string oldname = eti.DbName(index);
					ColumnInfo2.SetNewDbName(eti.ID(index), eti.Type(index), eti.Form(index), ref oldname, newname, sql);
					MultipleCommand mc = new MultipleCommand();
						mc.Add(sql);
					mc.Execute();
				}
			}
			Client.RefreshOpener("main");			
			Client.CloseWindow();
		}
  	}
}
