using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace ApplicationManager
{
    public partial class ExportApp : Form
    {
        public ExportApp()
        {
            InitializeComponent();
        }

        #region Private methods

        private void ExportApp_Load(object sender, EventArgs e)
        {
            // Owner must be a Form1 whose app field holds the application to export.
            Form1 owner = (Form1)this.Owner;
            this.Icon = owner.Icon;
            string label = owner.dictionary[333];

            this.Text = owner.name == "" ? label : owner.user.Join(" - ", owner.name, label);
            lblOptions.Text = owner.dictionary[705];

            chbData.Text = owner.dictionary[447];
            chbFiles.Text = owner.dictionary[446];
            // Files go only with data, as on the web page.
            chbFiles.Enabled = chbData.Checked;
            bt.Text = owner.dictionary[332];

            Control[] controls = new Control[] { chbData, chbFiles };

            // The system options are there in developer mode only.
            if (chbSystem.Visible = chbPartOfSystem.Visible = owner.developer)
            {
                chbSystem.Text = owner.dictionary[958];
                chbPartOfSystem.Text = owner.dictionary[724];
                controls = new Control[] { chbData, chbFiles, chbSystem, chbPartOfSystem };
            }

            Title title = new Title(label, owner.dictionary[385], owner.dir);

            title.SetupForm(this, 101,
                new Label[] { lblOptions },
                controls,
                null,
                bt);

            this.Controls.Add(title);
        }

        private void chbData_CheckedChanged(object sender, EventArgs e)
        {
            chbFiles.Enabled = chbData.Checked;
        }

        private void bt_Click(object sender, EventArgs e)
        {
            Form1 owner = (Form1)this.Owner;

            DravaTor.C.AppInfo appinfo = new DravaTor.C.AppInfo(owner.app, owner.conn);

            // The file is named after the translated application name.
            file.FileName = owner.user.Translate(appinfo.Name) + ".nga";

            if (file.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // Repaints now, before the blocking export, so the closed file dialog leaves
                    // no blank area.
                    Refresh();

                    DataSet ds;
                    string zip = DravaTor.C.AppExport.App(appinfo.ID, chbData.Checked, chbData.Checked && chbFiles.Checked,
                        false, chbSystem.Checked, chbPartOfSystem.Checked, owner.dir,
                        owner.user.Language, owner.dictionary.Language, out ds, owner.conn);

                    foreach (DataTable dt in ds.Tables) dt.Dispose();
                    ds.Dispose();

                    // The package is written to a temporary file; it moves to the chosen one.
                    System.IO.File.Copy(zip, file.FileName, true);
                    System.IO.File.Delete(zip);

                    Close();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, owner.name == "" ? owner.Text : owner.name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion
    }
}
