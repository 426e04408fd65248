namespace ApplicationManager
{
    partial class ExportAppGroup
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblAppGroups = new System.Windows.Forms.Label();
            this.chb = new System.Windows.Forms.CheckedListBox();
            this.lblOptions = new System.Windows.Forms.Label();
            this.chbData = new System.Windows.Forms.CheckBox();
            this.chbFiles = new System.Windows.Forms.CheckBox();
            this.chbExportAsDemo = new System.Windows.Forms.CheckBox();
            this.l = new System.Windows.Forms.Label();
            this.bt = new System.Windows.Forms.Button();
            this.file = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // lblAppGroups
            // 
            this.lblAppGroups.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblAppGroups.Location = new System.Drawing.Point(20, 79);
            this.lblAppGroups.Name = "lblAppGroups";
            this.lblAppGroups.Size = new System.Drawing.Size(130, 14);
            this.lblAppGroups.TabIndex = 0;
            this.lblAppGroups.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // chb
            // 
            this.chb.CheckOnClick = true;
            this.chb.Location = new System.Drawing.Point(159, 76);
            this.chb.Name = "chb";
            this.chb.Size = new System.Drawing.Size(300, 100);
            this.chb.TabIndex = 1;
            // 
            // lblOptions
            // 
            this.lblOptions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblOptions.Location = new System.Drawing.Point(20, 189);
            this.lblOptions.Name = "lblOptions";
            this.lblOptions.Size = new System.Drawing.Size(130, 14);
            this.lblOptions.TabIndex = 2;
            this.lblOptions.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // chbData
            // 
            this.chbData.Location = new System.Drawing.Point(159, 184);
            this.chbData.Name = "chbData";
            this.chbData.Size = new System.Drawing.Size(300, 24);
            this.chbData.TabIndex = 3;
            this.chbData.CheckedChanged += new System.EventHandler(this.chbData_CheckedChanged);
            // 
            // chbFiles
            // 
            this.chbFiles.Location = new System.Drawing.Point(159, 204);
            this.chbFiles.Name = "chbFiles";
            this.chbFiles.Size = new System.Drawing.Size(300, 24);
            this.chbFiles.TabIndex = 4;
            // 
            // chbExportAsDemo
            // 
            this.chbExportAsDemo.Location = new System.Drawing.Point(159, 224);
            this.chbExportAsDemo.Name = "chbExportAsDemo";
            this.chbExportAsDemo.Size = new System.Drawing.Size(300, 24);
            this.chbExportAsDemo.TabIndex = 5;
            // 
            // l
            // 
            this.l.Location = new System.Drawing.Point(159, 248);
            this.l.Name = "l";
            this.l.Size = new System.Drawing.Size(420, 28);
            this.l.TabIndex = 6;
            // 
            // bt
            // 
            this.bt.BackColor = System.Drawing.SystemColors.Control;
            this.bt.Location = new System.Drawing.Point(510, 283);
            this.bt.Name = "bt";
            this.bt.Size = new System.Drawing.Size(90, 23);
            this.bt.TabIndex = 7;
            this.bt.UseVisualStyleBackColor = false;
            this.bt.Click += new System.EventHandler(this.bt_Click);
            // 
            // file
            // 
            this.file.Filter = "Application group files (*.ngg)|*.ngg";
            // 
            // ExportAppGroup
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(216)))));
            this.ClientSize = new System.Drawing.Size(606, 308);
            this.Controls.Add(this.bt);
            this.Controls.Add(this.l);
            this.Controls.Add(this.chbExportAsDemo);
            this.Controls.Add(this.chbFiles);
            this.Controls.Add(this.chbData);
            this.Controls.Add(this.lblOptions);
            this.Controls.Add(this.chb);
            this.Controls.Add(this.lblAppGroups);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ExportAppGroup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form2";
            this.Load += new System.EventHandler(this.ExportAppGroup_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblAppGroups;
        private System.Windows.Forms.CheckedListBox chb;
        private System.Windows.Forms.Label lblOptions;
        private System.Windows.Forms.CheckBox chbData;
        private System.Windows.Forms.CheckBox chbFiles;
        private System.Windows.Forms.CheckBox chbExportAsDemo;
        private System.Windows.Forms.Label l;
        private System.Windows.Forms.Button bt;
        private System.Windows.Forms.SaveFileDialog file;
    }
}
