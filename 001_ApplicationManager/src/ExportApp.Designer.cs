namespace ApplicationManager
{
    partial class ExportApp
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblOptions = new System.Windows.Forms.Label();
            this.chbData = new System.Windows.Forms.CheckBox();
            this.chbFiles = new System.Windows.Forms.CheckBox();
            this.chbSystem = new System.Windows.Forms.CheckBox();
            this.chbPartOfSystem = new System.Windows.Forms.CheckBox();
            this.bt = new System.Windows.Forms.Button();
            this.file = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // lblOptions
            // 
            this.lblOptions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblOptions.Location = new System.Drawing.Point(20, 79);
            this.lblOptions.Name = "lblOptions";
            this.lblOptions.Size = new System.Drawing.Size(130, 14);
            this.lblOptions.TabIndex = 0;
            this.lblOptions.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // chbData
            // 
            this.chbData.Location = new System.Drawing.Point(159, 74);
            this.chbData.Name = "chbData";
            this.chbData.Size = new System.Drawing.Size(300, 24);
            this.chbData.TabIndex = 1;
            this.chbData.CheckedChanged += new System.EventHandler(this.chbData_CheckedChanged);
            // 
            // chbFiles
            // 
            this.chbFiles.Location = new System.Drawing.Point(159, 94);
            this.chbFiles.Name = "chbFiles";
            this.chbFiles.Size = new System.Drawing.Size(300, 24);
            this.chbFiles.TabIndex = 2;
            // 
            // chbSystem
            // 
            this.chbSystem.Location = new System.Drawing.Point(159, 114);
            this.chbSystem.Name = "chbSystem";
            this.chbSystem.Size = new System.Drawing.Size(300, 24);
            this.chbSystem.TabIndex = 3;
            // 
            // chbPartOfSystem
            // 
            this.chbPartOfSystem.Location = new System.Drawing.Point(159, 134);
            this.chbPartOfSystem.Name = "chbPartOfSystem";
            this.chbPartOfSystem.Size = new System.Drawing.Size(300, 24);
            this.chbPartOfSystem.TabIndex = 4;
            // 
            // bt
            // 
            this.bt.BackColor = System.Drawing.SystemColors.Control;
            this.bt.Location = new System.Drawing.Point(510, 183);
            this.bt.Name = "bt";
            this.bt.Size = new System.Drawing.Size(90, 23);
            this.bt.TabIndex = 5;
            this.bt.UseVisualStyleBackColor = false;
            this.bt.Click += new System.EventHandler(this.bt_Click);
            // 
            // file
            // 
            this.file.Filter = "Application files (*.nga)|*.nga";
            // 
            // ExportApp
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(216)))));
            this.ClientSize = new System.Drawing.Size(606, 308);
            this.Controls.Add(this.bt);
            this.Controls.Add(this.chbPartOfSystem);
            this.Controls.Add(this.chbSystem);
            this.Controls.Add(this.chbFiles);
            this.Controls.Add(this.chbData);
            this.Controls.Add(this.lblOptions);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ExportApp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form2";
            this.Load += new System.EventHandler(this.ExportApp_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblOptions;
        private System.Windows.Forms.CheckBox chbData;
        private System.Windows.Forms.CheckBox chbFiles;
        private System.Windows.Forms.CheckBox chbSystem;
        private System.Windows.Forms.CheckBox chbPartOfSystem;
        private System.Windows.Forms.Button bt;
        private System.Windows.Forms.SaveFileDialog file;
    }
}
