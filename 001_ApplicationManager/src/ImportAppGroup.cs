/*
 * A dialog that lets the user pick an application group file and import it with the options ticked
 * in four checkboxes. On load it takes its captions from the owning Form1's dictionary and lays
 * the controls out under a Title header. The button runs the import with the owner's user,
 * company, directory and connection, then refreshes the owner's items and closes. Both handlers
 * cast Owner to Form1, so the dialog must be shown with a Form1 owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ApplicationManager
{
    public partial class ImportAppGroup : Form
    {
        public ImportAppGroup()
        {
            InitializeComponent();

            // Reuses the icon of whichever form is active when this dialog is constructed.
            this.Icon  = Form.ActiveForm.Icon;
        }

        #region Private methods

        private void ImportAppGroup_Load(object sender, EventArgs e)
        {
            Form1 owner = (Form1)this.Owner;
            string label = owner.dictionary[442];

            this.Text = owner.name == "" ? label : owner.user.Join(" - ", owner.name, label);
            lblOptions.Text = owner.dictionary[385];
            
            string text = owner.dictionary[434];
            // Long captions are cut to 35 characters plus "...", so a 50-character text becomes 38
            // characters.
            this.chbOwner.Text = text.Length > 38 ? owner.user.Join("", text.Substring(0,35), "...") : text;

            chbHistory.Text = owner.dictionary[444];
            chbRights.Text = owner.dictionary[1101];
            chbLinks.Text = owner.dictionary[1167];
            bt.Text = owner.dictionary[440];
            
            Title title = new Title(label, owner.dictionary[385], owner.dir);
            
            title.SetupForm(this, 101,
                new Label[] { lblOptions },
                new Control[] { chbOwner, chbHistory, chbRights, chbLinks },
                null,
                bt);

            this.Controls.Add(title);
        }

        private void bt_Click(object sender, EventArgs e)
        {                       
            Form1 owner = (Form1)this.Owner;
            
            if (file.ShowDialog() == DialogResult.OK)
            {                
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Refresh();
                    
                    DravaTor.C.Import imp = new DravaTor.C.Import(file.FileName, false, false, owner.user, owner.dictionary);
                    // The current user is passed only when chbOwner is ticked; otherwise null is
                    // passed.
                    imp.Execute(owner.company, 0, chbOwner.Checked ? owner.user : null, chbHistory.Checked, chbRights.Checked, chbLinks.Checked, false, owner.dir, owner.developer, owner.conn);
                    
                    owner.UpdateItems();
                    Close();
                }
                catch (Exception exception)
                {
                    // On failure the dialog stays open, so the user can try another file.
                    MessageBox.Show(exception.Message, owner.name == "" ? "NET Genium" : owner.name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion
    }
}
