using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace ApplicationManager
{
    public partial class ExportAppGroup : Form
    {
        // The group id of each item of chb, by index.
        private ArrayList ids = new ArrayList();

        public ExportAppGroup()
        {
            InitializeComponent();
        }

        #region Private methods

        private void ExportAppGroup_Load(object sender, EventArgs e)
        {
            // Owner must be a Form1; its list of groups and its active group fill the list.
            Form1 owner = (Form1)this.Owner;
            this.Icon = owner.Icon;
            string label = owner.dictionary[334];

            this.Text = owner.name == "" ? label : owner.user.Join(" - ", owner.name, label);
            lblAppGroups.Text = owner.dictionary[68];
            lblOptions.Text = owner.dictionary[705];

            chbData.Text = owner.dictionary[447];
            chbFiles.Text = owner.dictionary[446];
            // Files go only with data, as on the web page.
            chbFiles.Enabled = chbData.Checked;
            bt.Text = owner.dictionary[332];

            // System groups are left out unless their company is 2; the active group starts checked.
            foreach (DataRow row in owner.appgroups.Rows)
            {
                if (DravaTor.C.Parser.ToBool(row["system"]) && DravaTor.C.Parser.ToInt32(row["company"]) != 2) continue;

                ids.Add(row["id"].ToString());
                chb.Items.Add(row["name"].ToString(), row["id"].ToString() == owner.appgroup.ToString());
            }

            Control[] controls = new Control[] { chb, chbData, chbFiles };
            Control[] others = null;

            // The demo export is there in developer mode only.
            if (chbExportAsDemo.Visible = l.Visible = owner.developer)
            {
                chbExportAsDemo.Text = owner.dictionary[336];
                l.Text = owner.dictionary[337];
                controls = new Control[] { chb, chbData, chbFiles, chbExportAsDemo };
                others = new Control[] { l };
            }

            Title title = new Title(label, owner.dictionary[385], owner.dir);

            title.SetupForm(this, 101,
                new Label[] { lblAppGroups, lblOptions },
                controls,
                others,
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

            ArrayList aList = new ArrayList();
            foreach (int i in chb.CheckedIndices)
            {
                aList.Add(ids[i]);
            }

            // At least one group must be selected.
            if (aList.Count == 0)
            {
                MessageBox.Show(owner.dictionary[847], owner.name == "" ? owner.Text : owner.name, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Demo exports are named after the system language with a .zip extension; others use the
            // translated name of the active group with .ngg.
            if (chbExportAsDemo.Checked)
            {
                file.Filter = "Zip files (*.zip)|*.zip";
                file.FileName = "Demo" + owner.dictionary.Language + ".zip";
            }
            else
            {
                file.FileName = owner.user.Translate(new DravaTor.C.AppGroupInfo(owner.appgroup, owner.conn).Name) + ".ngg";
            }

            if (file.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // Repaints now, before the blocking export, so the closed file dialog leaves
                    // no blank area.
                    Refresh();

                    DataSet ds;
                    string zip = DravaTor.C.AppExport.AppGroup(aList, chbData.Checked, chbData.Checked && chbFiles.Checked,
                        false, chbExportAsDemo.Checked, owner.dir, owner.user.Language, owner.dictionary.Language, out ds, owner.conn);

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
