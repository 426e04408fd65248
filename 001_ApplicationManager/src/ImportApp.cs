/*
 * A dialog that lets the user choose an .nga file and passes it, with four checkbox options, to
 * DravaTor.C.Import for the owner's current company and application group. On load it takes every
 * caption from the owner Form1's dictionary and hands its controls to a Title for layout. The
 * button runs Execute, refreshes the owner's items, and closes. Both handlers cast Owner to Form1,
 * so the dialog must be shown with a Form1 as its owner.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace ApplicationManager
{
	public class ImportApp : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button bt;
		private System.Windows.Forms.CheckBox chbOwner;
		private System.Windows.Forms.CheckBox chbHistory;
		private System.Windows.Forms.OpenFileDialog file;
		private System.Windows.Forms.CheckBox chbRights;
		private System.Windows.Forms.Label lblOptions;
		private System.Windows.Forms.CheckBox chbLinks;
		
		public ImportApp()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Copies the icon of whichever form is active when this dialog is constructed.
			Icon = ActiveForm.Icon; // setting active form icon to this form too
		}

		private void ImportApp_Load(object sender, System.EventArgs e)
		{
			Form1 f = (Form1) Owner;
			
			string opCaption = f.dictionary[441];

			// Title of the form
			Text = (f.name != "" ? f.user.Join(" - ", f.name, opCaption) : opCaption);

			// To show the label with options
			lblOptions.Text = f.dictionary[385];

			// To show the name of selected application
			string ownerText = f.dictionary[434];
			// Captions over 38 characters become their first 35 plus "...". For example, a
			// 50-character caption ends up 38 long; one of exactly 38 stays as it is.
			if(ownerText.Length > 38) ownerText = f.user.Join("", ownerText.Substring(0,35), "...");
			chbOwner.Text = ownerText;

			// To show the checkbox for history of the application
			chbHistory.Text = f.dictionary[444];

			// To show the checkbox for rights of the selected applications
			chbRights.Text = f.dictionary[1101];
			
			// To show the checkbox for links of the selected applications
			chbLinks.Text = f.dictionary[1167];
			
			bt.Text = f.dictionary[440];
				
			// Title on the form
			Title t = new Title(opCaption, f.dictionary[385], f.dir);
			// Title receives the label, the four checkboxes and the button to arrange on this
			// form, and is then added as a control.
			t.SetupForm(	this, 
				101,
				new Label[]{lblOptions}, 
				new Control[]{chbOwner, chbHistory, chbRights, chbLinks}, 
				null,
				bt
			);
			
			Controls.Add(t);
		}

		private void bt_Click(object sender, System.EventArgs e)
		{
			Form1 f = (Form1) Owner;

			// A cancelled file dialog does nothing.
			if(file.ShowDialog() == DialogResult.OK)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;

					// Repaints before the blocking import so the wait cursor shows.
					this.Refresh();

					DravaTor.C.Import importObj = new  DravaTor.C.Import(file.FileName, false, false, f.user, f.dictionary);

					// close the form after successful import or close with warning if import was wrong
					bool isError = importObj.Execute(f.company, f.appgroup, (chbOwner.Checked ? f.user : null), chbHistory.Checked, chbRights.Checked, chbLinks.Checked, false, f.dir, f.developer, f.conn);
					
					// The owner's items are refreshed whether or not Execute reported an error.
					f.UpdateItems();

					if(isError) MessageBox.Show(f.dictionary[1010], (f.name == "" ? "NET Genium" : f.name), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

					// Even after a warning the dialog closes; only an exception keeps it open.
					Close();
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message, (f.name == "" ? "NET Genium" : f.name), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void InitializeComponent()
		{
			this.lblOptions = new System.Windows.Forms.Label();
			this.chbOwner = new System.Windows.Forms.CheckBox();
			this.chbHistory = new System.Windows.Forms.CheckBox();
			this.bt = new System.Windows.Forms.Button();
			this.file = new System.Windows.Forms.OpenFileDialog();
			this.chbRights = new System.Windows.Forms.CheckBox();
			this.chbLinks = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// lblOptions
			// 
			this.lblOptions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lblOptions.Location = new System.Drawing.Point(20, 79);
			this.lblOptions.Name = "lblOptions";
			this.lblOptions.Size = new System.Drawing.Size(130, 14);
			this.lblOptions.TabIndex = 0;
			this.lblOptions.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// chbOwner
			// 
			this.chbOwner.Location = new System.Drawing.Point(159, 74);
			this.chbOwner.Name = "chbOwner";
			this.chbOwner.Size = new System.Drawing.Size(210, 24);
			this.chbOwner.TabIndex = 1;
			// 
			// chbHistory
			// 
			this.chbHistory.Location = new System.Drawing.Point(159, 94);
			this.chbHistory.Name = "chbHistory";
			this.chbHistory.Size = new System.Drawing.Size(210, 24);
			this.chbHistory.TabIndex = 2;
			// 
			// bt
			// 
			this.bt.BackColor = System.Drawing.SystemColors.Control;
			this.bt.Location = new System.Drawing.Point(510, 183);
			this.bt.Name = "bt";
			this.bt.Size = new System.Drawing.Size(90, 23);
			this.bt.TabIndex = 3;
			this.bt.UseVisualStyleBackColor = false;
			this.bt.Click += new System.EventHandler(this.bt_Click);
			// 
			// file
			// 
			this.file.Filter = "Application files (*.nga)|*.nga";
			// 
			// chbRights
			// 
			this.chbRights.Location = new System.Drawing.Point(159, 114);
			this.chbRights.Name = "chbRights";
			this.chbRights.Size = new System.Drawing.Size(210, 24);
			this.chbRights.TabIndex = 4;
			// 
			// chbLinks
			// 
			this.chbLinks.Location = new System.Drawing.Point(159, 134);
			this.chbLinks.Name = "chbLinks";
			this.chbLinks.Size = new System.Drawing.Size(210, 24);
			this.chbLinks.TabIndex = 5;
			// 
			// ImportApp
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
			this.ClientSize = new System.Drawing.Size(606, 308);
			this.Controls.Add(this.chbLinks);
			this.Controls.Add(this.chbRights);
			this.Controls.Add(this.bt);
			this.Controls.Add(this.chbHistory);
			this.Controls.Add(this.chbOwner);
			this.Controls.Add(this.lblOptions);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ImportApp";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Form2";
			this.Load += new System.EventHandler(this.ImportApp_Load);
			this.ResumeLayout(false);
		}
	}
}
