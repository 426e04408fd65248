using System;
using System.Drawing;
using System.Windows.Forms;

namespace ApplicationManager
{
    /// <summary>
    /// The header of a dialog, as the web app's pages draw it: the caption with Images/TitleButton.gif
    /// before it, and under it the header tab of the options table. SetupForm lays the dialog out below it.
    /// </summary>
    public class Title : UserControl
    {
        private PictureBox box;
        private Label lblCaption;
        private Panel header;
        private Label lblHeader;

        public Title(string caption, string header, string dir)
        {
            this.BackColor = Color.FromArgb(236, 233, 216);
            this.Location = new Point(0, 0);

            lblCaption = new Label();
            lblCaption.AutoSize = true;
            lblCaption.Font = new Font("Tahoma", 16F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(238)));
            lblCaption.Location = new Point(26, 12);
            lblCaption.Text = caption;
            this.Controls.Add(lblCaption);

            // A missing or unreadable image leaves the caption without it.
            try
            {
                Image img = Image.FromFile(dir + "Images/" + "TitleButton.gif");
                box = new PictureBox();
                box.Image = img;
                box.Location = new Point(12, 17);
                box.Size = img.Size;
                this.Controls.Add(box);
            }
            catch { }

            this.header = new Panel();
            this.header.BackColor = Color.FromArgb(95, 148, 199);
            this.header.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            this.Controls.Add(this.header);

            lblHeader = new Label();
            lblHeader.AutoSize = true;
            lblHeader.Font = new Font("Tahoma", 10.5F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(238)));
            lblHeader.ForeColor = Color.FromArgb(234, 255, 255);
            lblHeader.Location = new Point(3, 2);
            lblHeader.Text = header;
            this.header.Controls.Add(lblHeader);
        }

        /// <summary>
        /// Sizes the header to the form's width and the height top - 8, moves the labels and controls
        /// by one offset so the first control stands at top (their designed positions to each other
        /// stay), puts the others under them, the button at the bottom right, and fits the form's height.
        /// Only the controls given are laid out; a control left out stays where it is.
        /// </summary>
        public void SetupForm(Form form, int top, Label[] labels, Control[] controls, Control[] others, Button button)
        {
            this.Width = form.ClientSize.Width;
            this.Height = top - 8;
            this.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            header.Location = new Point(10, this.Height - 22);
            header.Size = new Size(this.Width - 20, 18);

            int first = int.MaxValue;
            foreach (Control control in controls) first = Math.Min(first, control.Top);
            int offset = first == int.MaxValue ? 0 : top - first;

            int bottom = top;
            foreach (Label label in labels)
            {
                label.Top += offset;
                bottom = Math.Max(bottom, label.Bottom);
            }
            foreach (Control control in controls)
            {
                control.Top += offset;
                bottom = Math.Max(bottom, control.Bottom);
            }
            if (others != null)
            {
                foreach (Control control in others)
                {
                    control.Top = bottom + 4;
                    bottom = control.Bottom;
                }
            }

            button.Left = form.ClientSize.Width - button.Width - 6;
            button.Top = bottom + 16;
            form.ClientSize = new Size(form.ClientSize.Width, button.Bottom + 8);
        }
    }
}
