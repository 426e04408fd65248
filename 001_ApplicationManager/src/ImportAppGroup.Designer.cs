namespace ApplicationManager
{
    partial class ImportAppGroup
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
            this.lblOptions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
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
            this.file.Filter = "Application group files (*.ngg)|*.ngg";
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
            this.chbLinks.TabIndex = 6;
            // 
            // ImportAppGroup
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(216)))));
            this.ClientSize = new System.Drawing.Size(606, 308);
            this.Controls.Add(this.chbLinks);
            this.Controls.Add(this.chbRights);
            this.Controls.Add(this.bt);
            this.Controls.Add(this.chbHistory);
            this.Controls.Add(this.chbOwner);
            this.Controls.Add(this.lblOptions);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ImportAppGroup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form2";
            this.Load += new System.EventHandler(this.ImportAppGroup_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblOptions;
        private System.Windows.Forms.CheckBox chbOwner;
        private System.Windows.Forms.CheckBox chbHistory;
        private System.Windows.Forms.Button bt;
        private System.Windows.Forms.OpenFileDialog file;
        private System.Windows.Forms.CheckBox chbRights;
        private System.Windows.Forms.CheckBox chbLinks;
    }
}
