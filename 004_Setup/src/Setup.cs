/*
 * Main works out the install root and reads the command-line switches: /ad runs
 * Installer.ActiveDirectory.Export and exits, and otherwise the Setup form is shown. The form
 * shows the install directory read-only and lets the user choose a language, a virtual directory
 * name and Active Directory user import. Translate rewrites every caption through Dictionary.Get
 * each time the language changes. The button passes the choices to Installer.Setup.Install, unless
 * the product already looks installed and the form is not in repair mode.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using Installer;

namespace Setup
{
	/// <summary>
	/// Summary description for Setup.
	/// </summary>
	public class Setup : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btCreate;
		private System.Windows.Forms.Label lblVirtualDirectory;
		private System.Windows.Forms.Label lblInstallDirectory;
		private System.Windows.Forms.Label lblLanguage;
		private System.Windows.Forms.GroupBox gbWelcome;
		private System.Windows.Forms.Label lblOptions;
		private System.Windows.Forms.TextBox vdir;
		private System.Windows.Forms.CheckBox importUsers;
		private System.Windows.Forms.ComboBox lng;
		private System.Windows.Forms.TextBox dir;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// When true, adds a repair suffix to the title, skips the already-installed check and is
		/// passed on to Install.
		/// </summary>
		private bool repair = false;

		public Setup(string dir, bool repair)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.dir.Text = dir;
			this.repair   = repair;

			lng.Items.Add("English");
			lng.Items.Add("Deutsch");
			// Goes through tofr so the ccedil entity becomes the real character.
			lng.Items.Add(Dictionary.tofr("Fran&ccedil;ais"));
			lng.Items.Add("Čeština");
			// In a DropDownList this selects the matching item, index 0, so Language() gives "en".
			lng.Text = "English"; 

			Translate();

			
		}

		/// <summary>
		/// Reads the language once and relabels every control and the window title in it; runs from
		/// the constructor and on each language change.
		/// </summary>
		private void Translate() 
		{
			string language = Language();

			((Form)this.gbWelcome.Parent).Text = "NET Pelnerix Setup" + 
				(repair ? Dictionary.Get(" - Oprava", " - Repair", " - Reparatur", " - Correction", language) : "");

			gbWelcome.Text        = Dictionary.Get("Vítá Vás konfigurace aplikace NET Pelnerix", "Welcome to Setup for NET Pelnerix", "Willkommen beim Setup für NET Pelnerix", "Bienvenue &agrave; la configuration du NET Pelnerix", language);
			lblInstallDirectory.Text = Dictionary.Get("Adresář NET Pelnerix", "NET Pelnerix directory", "NET Pelnerix Verzeichnis", "Dossier NET Pelnerix", language);
			lblVirtualDirectory.Text = Dictionary.Get("Virtuální adresář", "Virtual directory", "Virtuelles Verzeichnis", "Dossier virtuel", language);
			lblLanguage.Text      = Dictionary.Get("Jazyk", "Language", "Sprache", "Langue", language);
			lblOptions.Text       = Dictionary.Get("Možnosti", "Options", "Optionen", "Options", language);
			importUsers.Text      = Dictionary.Get(  "Importovat uživatele z Active Directory",    "Import users from Active Directory", "Anwender von Active Directory importieren", "Importer usager de Active Directory", language);
      
			btCreate.Text         = Dictionary.Get(  "Nastavit",   "Setup", "Stellen", "Régler", language); 
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblVirtualDirectory = new System.Windows.Forms.Label();
			this.lblInstallDirectory = new System.Windows.Forms.Label();
			this.vdir = new System.Windows.Forms.TextBox();
			this.gbWelcome = new System.Windows.Forms.GroupBox();
			this.importUsers = new System.Windows.Forms.CheckBox();
			this.lblOptions = new System.Windows.Forms.Label();
			this.lng = new System.Windows.Forms.ComboBox();
			this.lblLanguage = new System.Windows.Forms.Label();
			this.dir = new System.Windows.Forms.TextBox();
			this.btCreate = new System.Windows.Forms.Button();
			this.gbWelcome.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblVirtualDirectory
			// 
			this.lblVirtualDirectory.BackColor = System.Drawing.SystemColors.Control;
			this.lblVirtualDirectory.Location = new System.Drawing.Point(8, 24);
			this.lblVirtualDirectory.Name = "lblVirtualDirectory";
			this.lblVirtualDirectory.Size = new System.Drawing.Size(136, 24);
			this.lblVirtualDirectory.TabIndex = 0;
			this.lblVirtualDirectory.Text = "lblVirtualDirectory";
			this.lblVirtualDirectory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblInstallDirectory
			// 
			this.lblInstallDirectory.BackColor = System.Drawing.SystemColors.Control;
			this.lblInstallDirectory.Location = new System.Drawing.Point(8, 48);
			this.lblInstallDirectory.Name = "lblInstallDirectory";
			this.lblInstallDirectory.Size = new System.Drawing.Size(136, 24);
			this.lblInstallDirectory.TabIndex = 0;
			this.lblInstallDirectory.Text = "lblInstallDirectory";
			this.lblInstallDirectory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// vdir
			// 
			this.vdir.Location = new System.Drawing.Point(144, 24);
			this.vdir.Name = "vdir";
			this.vdir.Size = new System.Drawing.Size(232, 20);
			this.vdir.TabIndex = 0;
			this.vdir.Text = "NETPelnerix";
			// 
			// gbWelcome
			// 
			this.gbWelcome.Controls.Add(this.importUsers);
			this.gbWelcome.Controls.Add(this.lblOptions);
			this.gbWelcome.Controls.Add(this.lng);
			this.gbWelcome.Controls.Add(this.lblLanguage);
			this.gbWelcome.Controls.Add(this.lblVirtualDirectory);
			this.gbWelcome.Controls.Add(this.lblInstallDirectory);
			this.gbWelcome.Controls.Add(this.vdir);
			this.gbWelcome.Controls.Add(this.dir);
			this.gbWelcome.Location = new System.Drawing.Point(8, 8);
			this.gbWelcome.Name = "gbWelcome";
			this.gbWelcome.Size = new System.Drawing.Size(392, 128);
			this.gbWelcome.TabIndex = 4;
			this.gbWelcome.TabStop = false;
			// 
			// importUsers
			// 
			this.importUsers.Checked = true;
			this.importUsers.CheckState = System.Windows.Forms.CheckState.Checked;
			this.importUsers.Location = new System.Drawing.Point(144, 96);
			this.importUsers.Name = "importUsers";
			this.importUsers.Size = new System.Drawing.Size(240, 16);
			this.importUsers.TabIndex = 3;
			// 
			// lblOptions
			// 
			this.lblOptions.BackColor = System.Drawing.SystemColors.Control;
			this.lblOptions.Location = new System.Drawing.Point(8, 96);
			this.lblOptions.Name = "lblOptions";
			this.lblOptions.Size = new System.Drawing.Size(136, 20);
			this.lblOptions.TabIndex = 15;
			this.lblOptions.Text = "lblOptions";
			this.lblOptions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lng
			// 
			this.lng.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lng.Location = new System.Drawing.Point(144, 72);
			this.lng.Name = "lng";
			this.lng.Size = new System.Drawing.Size(96, 21);
			this.lng.TabIndex = 2;
			this.lng.SelectedIndexChanged += new System.EventHandler(this.cbLanguage_SelectedIndexChanged);
			// 
			// lblLanguage
			// 
			this.lblLanguage.BackColor = System.Drawing.SystemColors.Control;
			this.lblLanguage.Location = new System.Drawing.Point(8, 72);
			this.lblLanguage.Name = "lblLanguage";
			this.lblLanguage.Size = new System.Drawing.Size(136, 20);
			this.lblLanguage.TabIndex = 0;
			this.lblLanguage.Text = "lblLanguage";
			this.lblLanguage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// dir
			// 
			this.dir.Location = new System.Drawing.Point(144, 48);
			this.dir.Name = "dir";
			this.dir.ReadOnly = true;
			this.dir.Size = new System.Drawing.Size(232, 20);
			this.dir.TabIndex = 1;
			this.dir.Text = "";
			// 
			// btCreate
			// 
			this.btCreate.Location = new System.Drawing.Point(296, 144);
			this.btCreate.Name = "btCreate";
			this.btCreate.Size = new System.Drawing.Size(104, 24);
			this.btCreate.TabIndex = 4;
			this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
			// 
			// Setup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(410, 176);
			this.Controls.Add(this.gbWelcome);
			this.Controls.Add(this.btCreate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Setup";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "NET Pelnerix Setup";
			this.gbWelcome.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string dir = Directory.GetCurrentDirectory();
			// Case-insensitive; for "C:\App\Install" (length 14) the match is at 6 = 14 - 8, so
			// dir becomes "C:\App". The 8 is the length of "\install", so only a trailing match is
			// cut.
			int pod = dir.ToLower().LastIndexOf("\\install");
			if (pod == dir.Length-8) 
				dir = dir.Substring(0, pod);

			// Parametry - export active directory
			bool exportAD = false;
			bool repair = false;
			for (int i=0; i<args.Length; i++) 
			{			
				// Switches match case-insensitively with either a slash or a dash; unknown and
				// repeated ones are ignored.
				if (args[i].ToLower() == "/ad" || args[i].ToLower() == "-ad") 
					exportAD = true;
				if (args[i].ToLower() == "/re" || args[i].ToLower() == "-re") 
					repair = true;
			}

			// /ad wins over /re and no form is shown.
			if (exportAD) 
			{
				Installer.ActiveDirectory.Export(dir);			
				return;
			}

			// Send /re parameter for repairing/updating installation
			Application.Run(new Setup(dir, repair));
		}

		private void btCreate_Click(object sender, System.EventArgs e)
		{
			// Pokud nejsou povoleny opravy - zjistit zda neni jiz nainstalovano
			if (!repair && File.Exists(dir.Text + @"\Config\ConnectionString.txt")) 
			{
				MessageBox.Show(Dictionary.Get("Systém NET Pelnerix je již na Vašem počítači nainstalován.", "NET Pelnerix is already installed on your computer.", 
					"NET Pelnerix ist nun auf Ihrem Computer installiert.", 
					"Le syst&egrave;me NET Pelnerix est déj&agrave; installé dans votre ordinateur.", 
					Language()), "NET Pelnerix Setup");
				Close();
				return;
			}

			btCreate.Enabled = false;
			// Refresh paints the disabled button now, because Install runs synchronously on the UI
			// thread.
			btCreate.Refresh();

			try 
			{
				Installer.Setup.Install(dir.Text, vdir.Text, Language(), importUsers.Checked, true, repair);
				Close();
			}
			catch (Exception ex) 
			{
				// Re-enabled so the user can retry; the form stays open after a failure.
				btCreate.Enabled = true;
				MessageBox.Show(ex.Message, "NET Pelnerix Setup");
			}
		}

		private void cbLanguage_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Translate();
		}

		private string Language() 
		{
			// Indexes follow the order of the items added in the constructor; no selection (-1)
			// falls back to English.
			switch (lng.SelectedIndex) 
			{
				case 0: return "en";
				case 1: return "de";
				case 2: return "fr";
				case 3: return "cz";
				default: return "en";
			}
		}
	}
}
