/*
 * Presents a single setup dialog that gathers install options and hands them to
 * Installer.Setup.Install. The constructor fills the web-site list from DravaTor.IIS.IIsWebServers
 * and the language list from Dictionary.Languages, picks a default language from
 * Config\DefaultLanguage.txt, and then labels the controls through Translate. The CheckedChanged
 * handlers keep the option checkboxes and their dependent fields enabled consistently. The Setup
 * button finds the server row whose comment matches the chosen site and runs the install with the
 * current values.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Setup
{
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Rows from IIsWebServers; the code reads their comment, id (cast to int) and name
		/// columns, and matches rows back to the site combo box by comment text.
		/// </summary>
		System.Data.DataTable servers;
        private System.Windows.Forms.Button btCreate;
        private System.Windows.Forms.Label lblVirtualDirectory;
        private System.Windows.Forms.Label lblInstallDirectory;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.Label lblOptions;
        private System.Windows.Forms.TextBox vdir;
        private System.Windows.Forms.ComboBox lng;
        private System.Windows.Forms.Label lblWebServer;
        private System.Windows.Forms.GroupBox gb;
        private System.Windows.Forms.CheckBox createdb;
        private System.Windows.Forms.CheckBox createvdir;
        private System.Windows.Forms.ComboBox site;
        private System.Windows.Forms.CheckBox dbpermissions;
        private System.Windows.Forms.CheckBox regiis;
        private System.Windows.Forms.CheckBox importusers;
        private System.Windows.Forms.CheckBox dirpermissions;
        private System.Windows.Forms.CheckBox shortcuts;
        private System.Windows.Forms.CheckBox repairvdir;
        private System.Windows.Forms.CheckBox createcatalog;
        private System.Windows.Forms.CheckBox icon;
        private System.Windows.Forms.Label lblLDAPServer;
        private System.Windows.Forms.Label lblLDAPDomain;
        private System.Windows.Forms.TextBox ldapdomain;
        private System.Windows.Forms.TextBox ldapserver;
        private System.Windows.Forms.TextBox dir;
        /// <summary>
        /// Language codes; lng is filled in the same order, so an index in lng is used directly as
        /// an index into this array.
        /// </summary>
        private string[] languages = Dictionary.Languages();

        public Form1()
		{
			InitializeComponent();
			Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Setup.NETGenium.ico"));
			string InstallDir = Directory.GetCurrentDirectory();
			// Running from a bin subfolder means the install root is its parent, e.g. C:\Site\bin
			// becomes C:\Site by dropping the last 4 characters; the check ignores case.
			if ( InstallDir.ToLower().EndsWith("\\bin") )
			{
				InstallDir = InstallDir.Substring(0, InstallDir.Length-4);
			}
			dir.Text = InstallDir;
            servers = DravaTor.IIS.IIsWebServers();
            foreach(DataRow server in servers.Rows)
            {
                site.Items.Add(server["comment"].ToString());
            }
            site.SelectedIndex = 0;
            for(int i=0; i<languages.Length; i++)
            {
                lng.Items.Add(new Dictionary(languages[i])["English"]);
            }
            // The first language stays selected unless the file below names another.
            lng.Text = lng.Items[0].ToString();
            // The file's whole content must equal a language code exactly, so extra whitespace
            // leaves the first language selected; read errors are swallowed with the same result.
            if ( File.Exists(InstallDir + "\\Config\\DefaultLanguage.txt") )
            {
                try
                {
					StreamReader Reader = new StreamReader(InstallDir+"\\Config\\DefaultLanguage.txt", Encoding.Default);
					string LanguageName = Reader.ReadToEnd();
					Reader.Close();
                    for(int i=0; i<languages.Length; i++)
                    {
						if ( languages[i] == LanguageName )
						{
							lng.Text = lng.Items[i].ToString();
						}
                    }
                }
                catch {}
            }
            ldapserver.Text = Environment.MachineName;
            ldapdomain.Text = Environment.UserDomainName;
            if ( Installer.Setup.Server2008() )
            {
				// On Server 2008 the regiis option is forced off and cannot be turned on.
				regiis.Checked = regiis.Enabled = false;
            }
			// Runs last so every label reflects the language chosen above.
			Translate();
		}

		void Translate()
		{
			Dictionary dictionary = new Dictionary(languages[lng.SelectedIndex]);
			gb.Parent.Text = "NET Genium Setup";
			gb.Text = dictionary["Setup_Welcome"];
			lblWebServer.Text = dictionary["Setup_WebSite"];
			lblInstallDirectory.Text = dictionary["Setup_NETGeniumDirectory"];
			lblVirtualDirectory.Text = dictionary["Setup_VirtualDirectory"];
			lblLanguage.Text = dictionary["Setup_Language"];
			lblOptions.Text = dictionary["Setup_Options"];
			createvdir.Text = dictionary["Setup_CreateVirtualDirectory"];
			repairvdir.Text = dictionary["Setup_RepairVirtualDirectory"];
			createcatalog.Text = dictionary["Setup_CreateFulltextCatalog"];
			createdb.Text = dictionary["Setup_CreateDatabase"];
			dbpermissions.Text = dictionary["Setup_Access_0"];
			dirpermissions.Text = dictionary["Setup_Access_1"];
			importusers.Text = dictionary["Setup_ActiveDirectory"];
			regiis.Text = dictionary["Setup_Register_0"];
			icon.Text = dictionary["Setup_Register_1"];
			shortcuts.Text = dictionary["Setup_CreateShortcuts"];
			btCreate.Text = dictionary["Setup_Setup"];
		}

		private void btCreate_Click(object sender, System.EventArgs e)
		{
			// Creating a database when ConnectionString.txt already exists is refused; the user is
			// told and the dialog closes without installing.
			if ( createdb.Checked && File.Exists(dir.Text+"\\Config\\ConnectionString.txt") )
			{
				MessageBox.Show(new Dictionary(languages[lng.SelectedIndex])["Setup_AlreadyInstalled"], "NET Genium Setup", MessageBoxButtons.OK, MessageBoxIcon.Information);
				Close();
				return;
			}
			// Disabled and repainted at once because Install runs synchronously on the UI thread,
			// which cannot redraw until it returns.
			btCreate.Enabled = false;
			btCreate.Refresh();
			try
			{
				foreach(DataRow server in servers.Rows)
				{
					// If no row's comment matches site.Text, nothing is installed and the form
					// still closes.
					if ( server["comment"].ToString() == site.Text )
					{
						Installer.Setup.Install(false, (int)server["id"], server["name"].ToString(), site.Text, vdir.Text, dir.Text, languages[lng.SelectedIndex], createvdir.Checked, repairvdir.Checked, createcatalog.Checked, createdb.Checked, dbpermissions.Checked, dirpermissions.Checked, importusers.Checked, ldapserver.Text, ldapdomain.Text, regiis.Checked, icon.Checked, shortcuts.Checked, false);
						break;
					}
				}
				Close();
			}
			catch(Exception ex)
			{
				// On failure the form stays open with the button re-enabled so options can be
				// changed and setup retried.
				btCreate.Enabled = true;
				MessageBox.Show(ex.Message, "NET Genium Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void cbLanguage_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Translate();
		}

		/// <summary>
		/// Shared by five checkboxes. site is needed only to create or repair the virtual
		/// directory, vdir for any option that uses it. Create and repair exclude each other:
		/// checking one disables and unchecks the other.
		/// </summary>
		private void createvdir_CheckedChanged(object sender, System.EventArgs e)
		{
			site.Enabled = createvdir.Checked || repairvdir.Checked;
			vdir.Enabled = createvdir.Checked || repairvdir.Checked || createcatalog.Checked || createdb.Checked || shortcuts.Checked;
			if ( !(createvdir.Enabled = !repairvdir.Checked) )
			{
				createvdir.Checked = false;
			}
			if ( !(repairvdir.Enabled = !createvdir.Checked) )
			{
				repairvdir.Checked = false;
			}
		}

		private void importusers_CheckedChanged(object sender, System.EventArgs e)
		{
			// LDAP server and domain are editable only while user import is checked.
			ldapserver.Enabled = ldapdomain.Enabled = importusers.Checked;
		}

        private void InitializeComponent()
        {
			this.lblVirtualDirectory = new System.Windows.Forms.Label();
			this.lblInstallDirectory = new System.Windows.Forms.Label();
			this.vdir = new System.Windows.Forms.TextBox();
			this.gb = new System.Windows.Forms.GroupBox();
			this.lblLDAPDomain = new System.Windows.Forms.Label();
			this.ldapdomain = new System.Windows.Forms.TextBox();
			this.lblLDAPServer = new System.Windows.Forms.Label();
			this.ldapserver = new System.Windows.Forms.TextBox();
			this.createcatalog = new System.Windows.Forms.CheckBox();
			this.shortcuts = new System.Windows.Forms.CheckBox();
			this.icon = new System.Windows.Forms.CheckBox();
			this.regiis = new System.Windows.Forms.CheckBox();
			this.importusers = new System.Windows.Forms.CheckBox();
			this.dirpermissions = new System.Windows.Forms.CheckBox();
			this.dbpermissions = new System.Windows.Forms.CheckBox();
			this.site = new System.Windows.Forms.ComboBox();
			this.lblWebServer = new System.Windows.Forms.Label();
			this.createdb = new System.Windows.Forms.CheckBox();
			this.repairvdir = new System.Windows.Forms.CheckBox();
			this.createvdir = new System.Windows.Forms.CheckBox();
			this.lblOptions = new System.Windows.Forms.Label();
			this.lng = new System.Windows.Forms.ComboBox();
			this.lblLanguage = new System.Windows.Forms.Label();
			this.dir = new System.Windows.Forms.TextBox();
			this.btCreate = new System.Windows.Forms.Button();
			this.gb.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblVirtualDirectory
			// 
			this.lblVirtualDirectory.BackColor = System.Drawing.SystemColors.Control;
			this.lblVirtualDirectory.Location = new System.Drawing.Point(8, 46);
			this.lblVirtualDirectory.Name = "lblVirtualDirectory";
			this.lblVirtualDirectory.Size = new System.Drawing.Size(136, 24);
			this.lblVirtualDirectory.TabIndex = 0;
			this.lblVirtualDirectory.Text = "lblVirtualDirectory";
			this.lblVirtualDirectory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblInstallDirectory
			// 
			this.lblInstallDirectory.BackColor = System.Drawing.SystemColors.Control;
			this.lblInstallDirectory.Location = new System.Drawing.Point(8, 70);
			this.lblInstallDirectory.Name = "lblInstallDirectory";
			this.lblInstallDirectory.Size = new System.Drawing.Size(136, 24);
			this.lblInstallDirectory.TabIndex = 0;
			this.lblInstallDirectory.Text = "lblInstallDirectory";
			this.lblInstallDirectory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// vdir
			// 
			this.vdir.Enabled = false;
			this.vdir.Location = new System.Drawing.Point(144, 48);
			this.vdir.Name = "vdir";
			this.vdir.Size = new System.Drawing.Size(360, 20);
			this.vdir.TabIndex = 2;
			this.vdir.Text = "NETGenium";
			// 
			// gb
			// 
			this.gb.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lblLDAPDomain,
            this.ldapdomain,
            this.lblLDAPServer,
            this.ldapserver,
            this.createcatalog,
            this.shortcuts,
            this.icon,
            this.regiis,
            this.importusers,
            this.dirpermissions,
            this.dbpermissions,
            this.site,
            this.lblWebServer,
            this.createdb,
            this.repairvdir,
            this.createvdir,
            this.lblOptions,
            this.lng,
            this.lblLanguage,
            this.lblVirtualDirectory,
            this.lblInstallDirectory,
            this.vdir,
            this.dir});
			this.gb.Location = new System.Drawing.Point(8, 8);
			this.gb.Name = "gb";
			this.gb.Size = new System.Drawing.Size(512, 376);
			this.gb.TabIndex = 4;
			this.gb.TabStop = false;
			// 
			// lblLDAPDomain
			// 
			this.lblLDAPDomain.BackColor = System.Drawing.SystemColors.Control;
			this.lblLDAPDomain.Location = new System.Drawing.Point(8, 120);
			this.lblLDAPDomain.Name = "lblLDAPDomain";
			this.lblLDAPDomain.Size = new System.Drawing.Size(136, 24);
			this.lblLDAPDomain.TabIndex = 21;
			this.lblLDAPDomain.Text = "LDAP Domain";
			this.lblLDAPDomain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ldapdomain
			// 
			this.ldapdomain.Enabled = false;
			this.ldapdomain.Location = new System.Drawing.Point(144, 120);
			this.ldapdomain.Name = "ldapdomain";
			this.ldapdomain.Size = new System.Drawing.Size(360, 20);
			this.ldapdomain.TabIndex = 5;
			// 
			// lblLDAPServer
			// 
			this.lblLDAPServer.BackColor = System.Drawing.SystemColors.Control;
			this.lblLDAPServer.Location = new System.Drawing.Point(8, 96);
			this.lblLDAPServer.Name = "lblLDAPServer";
			this.lblLDAPServer.Size = new System.Drawing.Size(136, 24);
			this.lblLDAPServer.TabIndex = 19;
			this.lblLDAPServer.Text = "LDAP Server";
			this.lblLDAPServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ldapserver
			// 
			this.ldapserver.Enabled = false;
			this.ldapserver.Location = new System.Drawing.Point(144, 96);
			this.ldapserver.Name = "ldapserver";
			this.ldapserver.Size = new System.Drawing.Size(360, 20);
			this.ldapserver.TabIndex = 4;
			// 
			// createcatalog
			// 
			this.createcatalog.Location = new System.Drawing.Point(144, 211);
			this.createcatalog.Name = "createcatalog";
			this.createcatalog.Size = new System.Drawing.Size(320, 20);
			this.createcatalog.TabIndex = 9;
			this.createcatalog.Text = "createcatalog";
			this.createcatalog.CheckedChanged += new System.EventHandler(this.createvdir_CheckedChanged);
			// 
			// shortcuts
			// 
			this.shortcuts.Location = new System.Drawing.Point(144, 351);
			this.shortcuts.Name = "shortcuts";
			this.shortcuts.Size = new System.Drawing.Size(320, 20);
			this.shortcuts.TabIndex = 16;
			this.shortcuts.Text = "shortcuts";
			this.shortcuts.CheckedChanged += new System.EventHandler(this.createvdir_CheckedChanged);
			// 
			// icon
			// 
			this.icon.Location = new System.Drawing.Point(144, 331);
			this.icon.Name = "icon";
			this.icon.Size = new System.Drawing.Size(320, 20);
			this.icon.TabIndex = 15;
			this.icon.Text = "icon";
			// 
			// regiis
			// 
			this.regiis.Location = new System.Drawing.Point(144, 311);
			this.regiis.Name = "regiis";
			this.regiis.Size = new System.Drawing.Size(320, 20);
			this.regiis.TabIndex = 14;
			this.regiis.Text = "regiis";
			// 
			// importusers
			// 
			this.importusers.Location = new System.Drawing.Point(144, 291);
			this.importusers.Name = "importusers";
			this.importusers.Size = new System.Drawing.Size(320, 20);
			this.importusers.TabIndex = 13;
			this.importusers.Text = "importusers";
			this.importusers.CheckedChanged += new System.EventHandler(this.importusers_CheckedChanged);
			// 
			// dirpermissions
			// 
			this.dirpermissions.Location = new System.Drawing.Point(144, 271);
			this.dirpermissions.Name = "dirpermissions";
			this.dirpermissions.Size = new System.Drawing.Size(352, 20);
			this.dirpermissions.TabIndex = 12;
			this.dirpermissions.Text = "dirpermissions";
			// 
			// dbpermissions
			// 
			this.dbpermissions.Location = new System.Drawing.Point(144, 251);
			this.dbpermissions.Name = "dbpermissions";
			this.dbpermissions.Size = new System.Drawing.Size(320, 20);
			this.dbpermissions.TabIndex = 11;
			this.dbpermissions.Text = "dbpermissions";
			// 
			// site
			// 
			this.site.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.site.Enabled = false;
			this.site.Location = new System.Drawing.Point(144, 24);
			this.site.Name = "site";
			this.site.Size = new System.Drawing.Size(360, 21);
			this.site.TabIndex = 1;
			// 
			// lblWebServer
			// 
			this.lblWebServer.BackColor = System.Drawing.SystemColors.Control;
			this.lblWebServer.Location = new System.Drawing.Point(8, 23);
			this.lblWebServer.Name = "lblWebServer";
			this.lblWebServer.Size = new System.Drawing.Size(136, 24);
			this.lblWebServer.TabIndex = 18;
			this.lblWebServer.Text = "lblWebServer";
			this.lblWebServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// createdb
			// 
			this.createdb.Location = new System.Drawing.Point(144, 231);
			this.createdb.Name = "createdb";
			this.createdb.Size = new System.Drawing.Size(320, 20);
			this.createdb.TabIndex = 10;
			this.createdb.Text = "createdb";
			this.createdb.CheckedChanged += new System.EventHandler(this.createvdir_CheckedChanged);
			// 
			// repairvdir
			// 
			this.repairvdir.Location = new System.Drawing.Point(144, 191);
			this.repairvdir.Name = "repairvdir";
			this.repairvdir.Size = new System.Drawing.Size(320, 20);
			this.repairvdir.TabIndex = 8;
			this.repairvdir.Text = "repairvdir";
			this.repairvdir.CheckedChanged += new System.EventHandler(this.createvdir_CheckedChanged);
			// 
			// createvdir
			// 
			this.createvdir.Location = new System.Drawing.Point(144, 171);
			this.createvdir.Name = "createvdir";
			this.createvdir.Size = new System.Drawing.Size(320, 20);
			this.createvdir.TabIndex = 7;
			this.createvdir.Text = "createvdir";
			this.createvdir.CheckedChanged += new System.EventHandler(this.createvdir_CheckedChanged);
			// 
			// lblOptions
			// 
			this.lblOptions.BackColor = System.Drawing.SystemColors.Control;
			this.lblOptions.Location = new System.Drawing.Point(8, 169);
			this.lblOptions.Name = "lblOptions";
			this.lblOptions.Size = new System.Drawing.Size(136, 20);
			this.lblOptions.TabIndex = 15;
			this.lblOptions.Text = "lblOptions";
			this.lblOptions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lng
			// 
			this.lng.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lng.Location = new System.Drawing.Point(144, 144);
			this.lng.Name = "lng";
			this.lng.Size = new System.Drawing.Size(96, 21);
			this.lng.TabIndex = 6;
			this.lng.SelectedIndexChanged += new System.EventHandler(this.cbLanguage_SelectedIndexChanged);
			// 
			// lblLanguage
			// 
			this.lblLanguage.BackColor = System.Drawing.SystemColors.Control;
			this.lblLanguage.Location = new System.Drawing.Point(8, 144);
			this.lblLanguage.Name = "lblLanguage";
			this.lblLanguage.Size = new System.Drawing.Size(136, 20);
			this.lblLanguage.TabIndex = 0;
			this.lblLanguage.Text = "lblLanguage";
			this.lblLanguage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// dir
			// 
			this.dir.Enabled = false;
			this.dir.Location = new System.Drawing.Point(144, 72);
			this.dir.Name = "dir";
			this.dir.Size = new System.Drawing.Size(360, 20);
			this.dir.TabIndex = 3;
			// 
			// btCreate
			// 
			this.btCreate.Location = new System.Drawing.Point(416, 392);
			this.btCreate.Name = "btCreate";
			this.btCreate.Size = new System.Drawing.Size(104, 24);
			this.btCreate.TabIndex = 17;
			this.btCreate.Click += new System.EventHandler(this.btCreate_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(530, 423);
			this.Controls.Add(this.gb);
			this.Controls.Add(this.btCreate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "NET Genium Setup";
			this.gb.ResumeLayout(false);
			this.gb.PerformLayout();
			this.ResumeLayout(false);

        }
	}
}
