/*
 * Admin-only form for company-wide settings: name, fulltext catalog, SMTP server, intranet link
 * URL, admin e-mail and the synchronisation flag. On first load the inputs are filled from the
 * C.Sys properties, and the title shows either "Demo" or the license count from
 * C.LoginManagement.Max(). Saving writes each value back to C.Sys, stores the same values through
 * a C.DataSaver on table "scompanies" with key 1, refreshes the opener's header and closes the
 * window. Labels and help texts are set on every request through C.Dictionary, whose Get takes one
 * string for each of the four interface languages.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.VisualBasic;
namespace DravaTor
{
	public class Company_Edit : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblFulltext;
		protected System.Web.UI.WebControls.TextBox tbFulltext;
		protected System.Web.UI.WebControls.Label lblOptions;
		protected System.Web.UI.WebControls.CheckBox chbSynchro;
		protected System.Web.UI.WebControls.TextBox tbSMTP;
		protected System.Web.UI.WebControls.TextBox tbURL;
		protected System.Web.UI.WebControls.Literal lURL;
		protected System.Web.UI.WebControls.Literal lEmail;
		protected System.Web.UI.WebControls.Label lblEmail;
		protected System.Web.UI.WebControls.TextBox tbEmail;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.Literal lFulltext;
		protected System.Web.UI.WebControls.Literal lSMTP;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators see no form, and none of the settings are read into the controls.
			if (! (Table1.Visible = C.User.Current.Administrator)) return; // admin

			if (! Page.IsPostBack)
			{
				chbSynchro.Text = C.Dictionary.Synchronisation;
				C.Client.ActivateClick(tbName, btSave);
				btSave.Text = C.Dictionary.Save;
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				// For example, if Max() returns 25 and English is chosen, the title is the
				// EditCompany text followed by " (25 licenses)"; in demo mode it ends with "
				// (Demo)".
				lTitleText.Text = C.Dictionary.EditCompany + " (" + (C.Sys.Demo ? "Demo" : C.LoginManagement.Max() + C.Dictionary.Get(" licencí", " licenses", " Lizenzen", " licences")) + ")";
				tbName.Text = C.Sys.Name;
				tbFulltext.Text = C.Sys.Catalog;
				tbSMTP.Text = C.Sys.SMTP;
				tbURL.Text = C.Sys.Url;
				tbEmail.Text = C.Sys.Email;
				chbSynchro.Checked = C.Sys.Synchro;
			}

			// From here on the code runs on postbacks too, so labels and help texts follow the
			// current language on every request.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);
			lblName.Text = rfvName.ErrorMessage = C.Dictionary.Name;
			lblFulltext.Text = C.Dictionary.FulltextCatalog;
			lFulltext.Text = C.Dictionary.Get("Indexing Service", "Indexing Service", "Indexdienst", "Indexing Service");
			lSMTP.Text = C.Dictionary.Get("e-Mail server", "e-Mail server", "e-Mail Server", "e-Mail serveur");
			lURL.Text = C.Dictionary.Get("Odkazy do intranetu z automatických e-mailů", "Links to intranet from automatic e-mails", "Übermittelter Hyperlink beim Versand automatischer e-Mails", "Links to intranet from automatic e-mails");
			lblEmail.Text = C.Dictionary.Get("Admin e-mail", "Admin e-mail", "Admin e-Mail", "Admin e-mail");
			lEmail.Text = C.Dictionary.Get("Systémová upozornění", "System warnings", "e-Mail Adresse für System-Benachrichtigungen", "System warnings");
			lblOptions.Text = C.Dictionary.Options;
			ValidationSummary1.HeaderText = C.Dictionary.GetValidationSummary();
			lJavaScript.Text = C.Client.Focus(tbName);
		
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { C.Dictionary.General}, new HtmlTable[]{Table2}, null);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// The admin check is repeated because the click event still fires after Page_Load has
			// returned early.
			if (! C.User.Current.Administrator) return; // admin
			// Web demo mode changes neither C.Sys nor the database.
			if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }

			// C.Sys is assigned before the database write, so if Execute throws, these new values
			// stay in C.Sys.
			C.Sys.Name = tbName.Text;
			C.Sys.Catalog = tbFulltext.Text;
			C.Sys.SMTP = tbSMTP.Text;
			C.Sys.Url = tbURL.Text;
			C.Sys.Email = tbEmail.Text;
			C.Sys.Synchro = chbSynchro.Checked;

			// The settings go to record 1 of "scompanies", one column per Add call below.
			C.DataSaver d = new C.DataSaver("scompanies", 1, (DbCommand)null);
			d.Add("name", tbName.Text);
			d.Add("fulltext", tbFulltext.Text);
			d.Add("smtp", tbSMTP.Text);
			d.Add("url", tbURL.Text);
			d.Add("email", tbEmail.Text);
			// The checkbox is stored as the bool's string form, "True" or "False".
			d.Add("synchro", chbSynchro.Checked.ToString());
			d.Execute();

			// The header frame is refreshed after the save, then the dialog closes.
			C.Client.RefreshOpener("header");
			C.Client.CloseWindow();
		}
	}
}
