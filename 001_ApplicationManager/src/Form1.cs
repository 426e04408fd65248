/*
 * Builds and runs the main window of an application manager. The constructor reads config files
 * under the root path, opens a database connection that stays open until the form closes, and
 * applies an optional /deletedemo switch. It then applies the saved layout colours and logos,
 * fills the header and calls UpdateItems. UpdateItems puts one clickable label per app group of
 * the active company in the header strip and activates the first group. ActivateAppGroup rebuilds
 * the app list in the lower toolbar for that group. Clicking an app, export or import label opens
 * a modal dialog owned by this form, while the public fields keep the connection and the current
 * company, group and app selection.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace ApplicationManager
{
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Opened in the constructor before any query; closed and disposed in Form1_Closed.
		/// </summary>
		public DravaTor.DbConnection conn;
		public DravaTor.C.User user;
		public System.Data.DataTable appgroups;
		public System.Data.DataTable apps;
		public string dir;
		public bool developer;
		/// <summary>
		/// Id of the active company; falls back to 1 when the lookup yields 0.
		/// </summary>
		public int company;
		public int appgroup;
		/// <summary>
		/// Id parsed from the clicked app label's name, set just before the ExportApp dialog opens.
		/// </summary>
		public int app;
		public DravaTor.DravaTorDictionary2 dictionary;

		/// <summary>
		/// Scratch label shared by the builders and hover handlers; lbl2_MouseDown, MouseLeave and
		/// MouseUp act on whichever label lbl2_MouseEnter stored last.
		/// </summary>
		private Label lbl;
		/// <summary>
		/// Currently highlighted group label, reset to the normal colour on the next activation.
		/// </summary>
		private Label lastlbl;
		private PictureBox box;
		private Label lblName;
		private Label lblUser;
		private Label lblDate;
		private Panel header_top;
		private Panel header_bottom;
		private Panel header_1;
		private Panel mainframe;
		private Panel header_vline_black;
		private Panel header_vline_blue;
		private Panel header_hline;
		private Panel header_3;
		private Label lblExport;
		private Label lblImport;
		private Panel toolbar_1;
		private Panel toolbar_2;
		private Panel toolbar_3;
		private Panel toolbar_4;
		private Panel toolbar_5;
		private Panel toolbar2_1;
		private Panel toolbar2_2;
		private Panel toolbar2_3;
		private Label lblApps;
		private Panel panel;
		/// <summary>
		/// Hover frame for app labels: p1 is the grey border, and p2 fills it; p1.ForeColor holds
		/// the colour p2 is restored to on mouse up.
		/// </summary>
		private Panel p1;
		private Panel p2;
		private Panel header_appgroups;
		private Label lblAppGroups;
		private Panel toolbar2_5;
		private Panel toolbar2_4;
		private Label lblImport2;

		public string name = "";

		public Form1 (string[] args)
		{
			InitializeComponent();
			this.Icon = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ApplicationManager.NETGenium.ico"));

			// Arguments
			bool DeleteDemo = false;

			// Only a /deletedemo or -deletedemo switch, in any case, is recognised; other
			// arguments are ignored.
			foreach (string s in args)
			{
				if (s.StartsWith("/") || s.StartsWith("-"))
				{
					switch (s.Substring(1).ToLower())
					{
                    case "deletedemo":
                        DeleteDemo = true;
                        break;
					}
				}
			}

			// The dictionary, developer flag and connection all come from files under dir; conn
			// must be open before the user is built and before any query.
			dir = System.Config.RootPath;
			dictionary = new DravaTor.DravaTorDictionary2(DravaTor.C.Files.Read(dir + "Config\\DefaultLanguage.txt"));
			developer = System.IO.File.Exists(dir + "Config\\Developer.txt");

			conn = new DravaTor.DbConnection(DravaTor.C.Files.Read(dir + "Config\\ConnectionString.txt"));
			conn.Open();

			user = new DravaTor.C.User(1, conn);

			// Von Arguments
			if (DeleteDemo)
			{
				// Matches at most one row (company 2). Every deletion is queued in one saver: view
				// pages of all its groups first, then the groups, then the company row. They run
				// together, errors are ignored and logged.
				foreach (DataRow row in DravaTor.Data.Get("SELECT id FROM scompanies WHERE id = 2", conn).Rows)
				{
					DravaTor.MultipleDataSaver DataSaver = new DravaTor.MultipleDataSaver();

					DataTable Table = DravaTor.Data.Get("SELECT id FROM sappgroups WHERE company = " + row["id"], conn);

					foreach (DataRow AppGroup in Table.Rows)
					{
						DravaTor.C.AppGroupInfo.DeleteViewPages((int)AppGroup["id"], DataSaver, conn);
					}
					foreach (DataRow AppGroup in Table.Rows)
					{
						DravaTor.C.AppGroupInfo.Delete((int)AppGroup["id"], false, DataSaver, user, conn);
					}

					DataSaver.Add("DELETE FROM scompanies WHERE id = 2");
					DataSaver.Execute_IgnoreErrors(conn);
					if (DataSaver.ErrorLog != null)
					{
						DravaTor.C.Log.WriteToLogsDirectory("MultipleDataSaver", DataSaver.ErrorLog);
					}
				}
			}

			lblAppGroups.Text = dictionary[68];
			lblExport.Text = dictionary[332];
			lblImport.Text = lblImport2.Text = dictionary[440];

			// The bool concatenates as True, so the query compares against 'True'.
			company = DravaTor.C.Parser.ToInt32(DravaTor.Data.ExecuteScalar("SELECT id FROM scompanies WHERE active = '" + true + "'", conn));
			if (company == 0) company = 1;

			// The first row with a non-empty SaveAsActiveLayout supplies the colours; with no such
			// row the designer colours stay.
			DataTable temp = DravaTor.Data.Get("SELECT * FROM slayout WHERE NOT SaveAsActiveLayout = ''", conn);
			if (temp.Rows.Count > 0)
			{
				header_top.BackColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Header_Top_BackColor"]);
				header_bottom.BackColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Header_Bottom_BackColor"]);
				header_appgroups.BackColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Header_AppGroups_BackColor"]);

				header_vline_blue.BackColor = toolbar_5.BackColor = toolbar2_5.BackColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Header_VLine_BackColor"]);

				this.BackColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Menu_BackColor"]);

				lblAppGroups.ForeColor = lblApps.ForeColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Menu_Title_Color"]);

				toolbar_2.BackColor = toolbar2_2.BackColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Menu_Title_BackColor"]);

				lblExport.ForeColor = lblImport.ForeColor = lblImport2.ForeColor = DravaTor.C.Parser.ToColor(temp.Rows[0]["Menu_AdminText_Color"]);

				// An id of 0 means no logo; the file is Images/LogoA plus the extension of the
				// attachment's path, and any failure just leaves the logo out.
				int id = DravaTor.C.Parser.ToInt32(temp.Rows[0]["logoA"]);
				if (id != 0)
				{
					box = new PictureBox();
					try
					{
						Image img = Image.FromFile(dir + "Images/" + "LogoA" + System.IO.Path.GetExtension(DravaTor.C.Attachment.FilePath(id, dir, conn)));
						box.Image = img;
						box.Location = new Point(0, 0);
						box.Size = img.Size;
						this.Controls.Add(box);
						box.BringToFront();
					}
					catch { }
				}

				id = DravaTor.C.Parser.ToInt32(temp.Rows[0]["logoB"]);
				if (id != 0)
				{
					box = new PictureBox();
					try
					{
						Image img = Image.FromFile(dir + "Images/" + "LogoB" + System.IO.Path.GetExtension(DravaTor.C.Attachment.FilePath(id, dir, conn)));
						box.Image = img;
						// LogoB sits at y 49, just below header_bottom, and pushes both toolbars
						// down by its height; a 60-px logo moves toolbar_1 from 61 to 121.
						box.Location = new Point(0, 49);
						box.Size = img.Size;
						this.Controls.Add(box);
						box.BringToFront();

						toolbar_1.Top += img.Height;
						toolbar2_1.Top += img.Height;
					}
					catch { }
				}
			}

			// The header name always comes from company 1, whatever company is active.
			temp = DravaTor.Data.Get("SELECT * FROM scompanies WHERE id = 1", conn);
			if (temp.Rows.Count > 0)
			{
				name = temp.Rows[0]["name"].ToString();
			}

			lblName.Text = name;
			lblUser.Text = "Administrator";
			lblUser.Width = header_1.Width + 3;
			lblDate.Text = DateTime.Now.ToString("D", user.Culture);
			// Right-aligns the date 3 px past header_1's right edge: with X 172, width 532 and a
			// 150-px date, Left is 557.
			lblDate.Left = header_1.Location.X + header_1.Size.Width + 3 - lblDate.Size.Width;
			// Mono stacks the header labels in the order their windows are made, so lblUser, which
			// spans the header, covered the date: the two are put back in the designer's order.
			lblUser.BringToFront(); lblDate.BringToFront();

			// Each label already sits in a Panel, which InsertIcon needs as parent.
			InsertIcon(lblExport);
			InsertIcon(lblImport);
			InsertIcon(lblImport2);

			UpdateItems();
		}
		
		public void UpdateItems ()
		{
			// Group labels are laid out left to right from x 9, each advancing pos by its width.
			// From the second group on, a white, unnamed "|" separator comes first;
			// ActivateAppGroup skips it by its empty name.
			header_appgroups.Controls.Clear();
			int pos = 9;

			appgroups = DravaTor.Data.Get("SELECT * FROM sappgroups WHERE company = " + company + " ORDER BY sortid, id", conn);
			DravaTor.C.Dictionary.TranslateNames(appgroups, dictionary.Language);
			// Apps of all groups are loaded once; ActivateAppGroup filters them per group.
			apps = DravaTor.Data.Get("SELECT * FROM sapps ORDER BY sortid, id", conn);
			DravaTor.C.Dictionary.TranslateNames(apps, dictionary.Language);

			for (int i = 0; i < appgroups.Rows.Count; i++)
			{
				if (i > 0)
				{
					lbl = new Label();
					lbl.AutoSize = true;
					lbl.Font = lblName.Font;
					lbl.ForeColor = System.Drawing.Color.White;
					lbl.Location = new Point(pos, 3);
					lbl.Text = "|";
					header_appgroups.Controls.Add(lbl);

					pos += lbl.Width;
				}

				lbl = new Label();
				lbl.AutoSize = true;
				lbl.Cursor = Cursors.Hand;
				lbl.Font = lblName.Font;
				lbl.ForeColor = lblName.ForeColor;
				lbl.Location = new Point(pos, 3);
				lbl.MouseEnter += new EventHandler(lbl_MouseEnter);
				lbl.MouseLeave += new EventHandler(lbl_MouseLeave);
				// The id after the underscore is what lbl_Click and ActivateAppGroup match on.
				lbl.Name = "ag_" + appgroups.Rows[i]["id"];
				lbl.Text = appgroups.Rows[i]["name"].ToString();
				lbl.Click += new EventHandler(lbl_Click);
				header_appgroups.Controls.Add(lbl);

				pos += lbl.Width;

				// The first group is activated as soon as its label exists; with no groups the app
				// list is left as it was.
				if (i == 0)
				{
					ActivateAppGroup((int)appgroups.Rows[i]["id"]);
				}
			}
		}

		private void lbl_Click(object sender, EventArgs e)
		{
			// Parses the id after the first underscore of "ag_<id>".
			ActivateAppGroup(int.Parse(((Label)sender).Name.Substring(((Label)sender).Name.IndexOf("_") + 1)));
		}

		private void lbl2_Click (object sender, EventArgs e)
		{
			this.app = DravaTor.C.Parser.ToInt32(((Label)sender).Name.Substring(((Label)sender).Name.IndexOf("_") + 1));

			ExportApp form = new ExportApp();
			form.Owner = this;
			// ShowDialog blocks until the dialog closes.
			form.ShowDialog();
		}

		private void lblExport_Click(object sender, EventArgs e)
		{
			ExportAppGroup form = new ExportAppGroup();
			form.Owner = this;
			form.ShowDialog();
		}

		private void lblImport_Click(object sender, EventArgs e)
		{
			ImportAppGroup form = new ImportAppGroup();
			form.Owner = this;
			form.ShowDialog();
		}

		private void lblImport2_Click(object sender, EventArgs e)
		{
			ImportApp form = new ImportApp();
			form.Owner = this;
			form.ShowDialog();
		}

		private void lbl_MouseEnter(object sender, EventArgs e)
		{
			lbl = (Label)sender;
			lbl.Font = new Font(lbl.Font, FontStyle.Underline);
		}

		private void lbl_MouseLeave(object sender, EventArgs e)
		{
			lbl = (Label)sender;
			lbl.Font = new Font(lbl.Font, FontStyle.Regular);
		}

		private void lbl2_MouseDown(object sender, MouseEventArgs e)
		{
			// Paints the label and the frame's inside in the border colour for a pressed look.
			lbl.BackColor = p2.BackColor = p1.BackColor;
		}

		private void lbl2_MouseEnter(object sender, EventArgs e)
		{
			lbl = (Label)sender;

			// Frames the label: 6 px left, 1 up, width+8, height+3. A label at (24, 21) sized
			// 80×13 gets p1 at (18, 20) sized 88×16; bringing it to front keeps it above the
			// frame.
			lbl.BackColor = p2.BackColor;
			lbl.BringToFront();

			p1.Top = lbl.Top - 1;
			p1.Left = lbl.Left - 6;
			p1.Width = lbl.Width + 8;
			p1.Height = lbl.Height + 3;
			p1.Visible = true;
		}

		private void lbl2_MouseLeave(object sender, EventArgs e)
		{
			lbl.BackColor = System.Drawing.Color.Transparent;
			p1.Visible = false;
		}

		private void lbl2_MouseUp(object sender, MouseEventArgs e)
		{
			// The label is recoloured only if the pointer is still over it, which the visible
			// frame shows.
			p2.BackColor = p1.ForeColor;

			if (p1.Visible)
			{
				lbl.BackColor = p1.ForeColor;
			}
		}

		private void ActivateAppGroup (int id)
		{
			appgroup = id;

			// header_appgroups holds only labels made by UpdateItems, so every child casts to
			// Label. Export is disabled for system groups.
			if (lastlbl != null)
			{
				lastlbl.ForeColor = lblName.ForeColor;
				lastlbl.Refresh();
			}

			foreach (Control control in header_appgroups.Controls)
			{
				lbl = (Label)control;

				if (lbl.Name != "" && lbl.Name.Substring(lbl.Name.IndexOf("_") + 1) == id.ToString())
				{
					lastlbl = lbl;
					lbl.ForeColor = System.Drawing.Color.White;
					lbl.Refresh();

					DataView Table = new DataView(appgroups);
					Table.RowFilter = "id = " + id;

					lblExport.Enabled = !DravaTor.C.Parser.ToBool(Table[0]["system"]);

					lblApps.Text = dictionary[70] + "\r\n" + lbl.Text;
					lblApps.Refresh();

					Table = new DataView(apps);
					Table.RowFilter = "appgroup = " + id;

					// Removes the app labels and their icon PictureBoxes but keeps the p1 frame; i
					// is stepped back so the control shifted into slot i is not skipped.
					for (int i = 0; i < panel.Controls.Count; i++)
					{
						if (!(panel.Controls[i] is Panel))
						{
							panel.Controls.RemoveAt(i);
							i--;
						}
					}

					// 17 px per app plus 2. Three apps give a panel of 53, and with a 28-px title
					// and 13-px import label the toolbar is 28+5+53+13+4 = 103.
					panel.Height = Table.Count * 17 + 2;
					toolbar2_1.Height = toolbar2_2.Height + 5 + panel.Height + lblImport2.Height + 4;

					for (int i = 0; i < Table.Count; i++)
					{
						lbl = new Label();
						lbl.AutoSize = true;
						lbl.Click += new EventHandler(lbl2_Click);
						lbl.Cursor = Cursors.Hand;
						lbl.Font = lblName.Font;
						lbl.ForeColor = lblName.ForeColor;
						lbl.Location = new Point(24, 4 + i * 17);
						lbl.MouseDown += new MouseEventHandler(lbl2_MouseDown);
						lbl.MouseEnter += new EventHandler(lbl2_MouseEnter);
						lbl.MouseLeave += new EventHandler(lbl2_MouseLeave);
						lbl.MouseUp += new MouseEventHandler(lbl2_MouseUp);
						lbl.Name = "ap_" + Table[i]["id"];
						lbl.Text = Table[i]["name"].ToString();

						// The preferred width is taken before InsertIcon; AutoSize is then turned
						// off and the label fixed to that width and 13 px high.
						int width = lbl.PreferredWidth;

						panel.Controls.Add(lbl);

						InsertIcon(lbl);

						lbl.AutoSize = false;
						lbl.Width = width;
						lbl.Height = 13;
					}

					// Only the first matching label is processed; if none matches, appgroup still
					// changes and the old highlight is cleared.
					break;
				}
			}
		}

		/// <summary>
		/// Loads Images/Single.gif for each call and places it 19 px left and 1 px below the label
		/// in the label's parent Panel. Any failure, including a parent that is not a Panel, skips
		/// the icon silently.
		/// </summary>
		private void InsertIcon (Label lbl)
		{
			box = new PictureBox();
			try
			{
				Image img = Image.FromFile(dir + "Images/" + "Single.gif");
				box.Image = img;
				box.Location = new Point(lbl.Location.X - 19, lbl.Location.Y + 1);
				box.Size = img.Size;
				box.Anchor = AnchorStyles.Bottom;

				((Panel)lbl.Parent).Controls.Add(box);
			}
			catch { }
		}

		private void Form1_Closed (object sender, EventArgs e)
		{
			conn.Close();
			conn.Dispose();
		}

		/// <summary>
		/// Fixed pixel layout with AutoScaleMode None, so the offsets the constructor relies on
		/// (header_bottom ending at 49, header_1 at 172, toolbar tops) hold as written.
		/// </summary>
		private void InitializeComponent()
		{
			this.header_top = new Panel();
			this.lblDate = new Label();
			this.lblName = new Label();
			this.lblUser = new Label();
			this.header_bottom = new Panel();
			this.header_1 = new Panel();
			this.header_appgroups = new Panel();
			this.header_vline_black = new Panel();
			this.header_vline_blue = new Panel();
			this.header_3 = new Panel();
			this.header_hline = new Panel();
			this.mainframe = new Panel();
			this.toolbar_1 = new Panel();
			this.toolbar_2 = new Panel();
			this.lblAppGroups = new Label();
			this.toolbar_3 = new Panel();
			this.toolbar_5 = new Panel();
			this.toolbar_4 = new Panel();
			this.lblImport = new Label();
			this.lblExport = new Label();
			this.toolbar2_1 = new Panel();
			this.toolbar2_2 = new Panel();
			this.lblApps = new Label();
			this.toolbar2_3 = new Panel();
			this.toolbar2_5 = new Panel();
			this.toolbar2_4 = new Panel();
			this.lblImport2 = new Label();
			this.panel = new Panel();
			this.p1 = new Panel();
			this.p2 = new Panel();
			this.header_top.SuspendLayout();
			this.header_1.SuspendLayout();
			this.toolbar_1.SuspendLayout();
			this.toolbar_2.SuspendLayout();
			this.toolbar_3.SuspendLayout();
			this.toolbar_4.SuspendLayout();
			this.toolbar2_1.SuspendLayout();
			this.toolbar2_2.SuspendLayout();
			this.toolbar2_3.SuspendLayout();
			this.toolbar2_4.SuspendLayout();
			this.panel.SuspendLayout();
			this.p1.SuspendLayout();
			this.SuspendLayout();

			// header_top
			this.header_top.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.header_top.BackColor = Color.FromArgb(251, 209, 177);
			this.header_top.Controls.Add(this.lblDate);
			this.header_top.Controls.Add(this.lblName);
			this.header_top.Controls.Add(this.lblUser);
			this.header_top.Location = new Point(0, 0);
			this.header_top.Name = "header_top";
			this.header_top.Size = new Size(792, 15);
			this.header_top.TabIndex = 0;

			// lblDate
			this.lblDate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lblDate.AutoSize = true;
			this.lblDate.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lblDate.ForeColor = Color.FromArgb(51, 51, 51);
			this.lblDate.Location = new Point(171, 1);
			this.lblDate.Name = "lblDate";
			this.lblDate.RightToLeft = RightToLeft.No;
			this.lblDate.Size = new Size(0, 13);
			this.lblDate.TabIndex = 8;
			this.lblDate.TextAlign = ContentAlignment.TopRight;

			// lblName
			this.lblName.AutoSize = true;
			this.lblName.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lblName.ForeColor = Color.FromArgb(51, 51, 51);
			this.lblName.Location = new Point(171, 1);
			this.lblName.Name = "lblName";
			this.lblName.Size = new Size(0, 13);
			this.lblName.TabIndex = 6;

			// lblUser
			this.lblUser.Anchor = AnchorStyles.Top;
			this.lblUser.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.lblUser.ForeColor = Color.FromArgb(51, 51, 51);
			this.lblUser.Location = new Point(171, 1);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new Size(100, 23);
			this.lblUser.TabIndex = 7;
			this.lblUser.TextAlign = ContentAlignment.TopCenter;

			// header_bottom
			this.header_bottom.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.header_bottom.BackColor = Color.FromArgb(247, 189, 149);
			this.header_bottom.Location = new Point(0, 15);
			this.header_bottom.Name = "header_bottom";
			this.header_bottom.Size = new Size(792, 34);
			this.header_bottom.TabIndex = 0;

			// header_1
			this.header_1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.header_1.BackColor = Color.White;
			this.header_1.Controls.Add(this.header_appgroups);
			this.header_1.Controls.Add(this.header_vline_black);
			this.header_1.Controls.Add(this.header_vline_blue);
			this.header_1.Controls.Add(this.header_3);
			this.header_1.Location = new Point(172, 27);
			this.header_1.Name = "header_1";
			this.header_1.Size = new Size(532, 557);
			this.header_1.TabIndex = 2;

			// header_appgroups
			this.header_appgroups.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.header_appgroups.BackColor = Color.FromArgb(172, 171, 176);
			this.header_appgroups.Location = new Point(8, 1);
			this.header_appgroups.Name = "header_appgroups";
			this.header_appgroups.Size = new Size(523, 20);
			this.header_appgroups.TabIndex = 2;

			// header_vline_black
			this.header_vline_black.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.header_vline_black.BackColor = Color.Black;
			this.header_vline_black.Location = new Point(7, 1);
			this.header_vline_black.Name = "header_vline_black";
			this.header_vline_black.Size = new Size(1, 551);
			this.header_vline_black.TabIndex = 1;

			// header_vline_blue
			this.header_vline_blue.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.header_vline_blue.BackColor = Color.FromArgb(217, 229, 243);
			this.header_vline_blue.Location = new Point(1, 1);
			this.header_vline_blue.Name = "header_vline_blue";
			this.header_vline_blue.Size = new Size(6, 551);
			this.header_vline_blue.TabIndex = 0;

			// header_3
			this.header_3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.header_3.BackColor = Color.FromArgb(115, 115, 115);
			this.header_3.Location = new Point(8, 21);
			this.header_3.Name = "header_3";
			this.header_3.Size = new Size(523, 1);
			this.header_3.TabIndex = 4;

			// header_hline
			this.header_hline.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.header_hline.BackColor = Color.FromArgb(115, 115, 115);
			this.header_hline.Location = new Point(180, 48);
			this.header_hline.Name = "header_hline";
			this.header_hline.Size = new Size(628, 1);
			this.header_hline.TabIndex = 3;

			// mainframe
			this.mainframe.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mainframe.BackColor = Color.White;
			this.mainframe.Location = new Point(180, 49);
			this.mainframe.Name = "mainframe";
			this.mainframe.Size = new Size(644, 535);
			this.mainframe.TabIndex = 5;

			// toolbar_1
			this.toolbar_1.BackColor = Color.FromArgb(132, 138, 148);
			this.toolbar_1.Controls.Add(this.toolbar_2);
			this.toolbar_1.Controls.Add(this.toolbar_3);
			this.toolbar_1.Location = new Point(10, 61);
			this.toolbar_1.Name = "toolbar_1";
			this.toolbar_1.Size = new Size(169, 57);
			this.toolbar_1.TabIndex = 6;

			// toolbar_2
			this.toolbar_2.BackColor = Color.FromArgb(95, 148, 199);
			this.toolbar_2.Controls.Add(this.lblAppGroups);
			this.toolbar_2.Location = new Point(1, 0);
			this.toolbar_2.Name = "toolbar_2";
			this.toolbar_2.Size = new Size(168, 16);
			this.toolbar_2.TabIndex = 0;

			// lblAppGroups
			this.lblAppGroups.AutoSize = true;
			this.lblAppGroups.Font = new Font("Tahoma", 10.5F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(238)));
			this.lblAppGroups.ForeColor = Color.FromArgb(234, 255, 255);
			this.lblAppGroups.Location = new Point(3, 1);
			this.lblAppGroups.Name = "lblAppGroups";
			this.lblAppGroups.Size = new Size(0, 13);
			this.lblAppGroups.TabIndex = 0;

			// toolbar_3
			this.toolbar_3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.toolbar_3.BackColor = Color.White;
			this.toolbar_3.Controls.Add(this.toolbar_5);
			this.toolbar_3.Controls.Add(this.toolbar_4);
			this.toolbar_3.Location = new Point(1, 16);
			this.toolbar_3.Name = "toolbar_3";
			this.toolbar_3.Size = new Size(168, 40);
			this.toolbar_3.TabIndex = 2;

			// toolbar_5
			this.toolbar_5.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.toolbar_5.BackColor = Color.FromArgb(217, 229, 243);
			this.toolbar_5.Location = new Point(162, 0);
			this.toolbar_5.Name = "toolbar_5";
			this.toolbar_5.Size = new Size(6, 40);
			this.toolbar_5.TabIndex = 3;

			// toolbar_4
			this.toolbar_4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.toolbar_4.BackColor = Color.FromArgb(241, 241, 241);
			this.toolbar_4.Controls.Add(this.lblImport);
			this.toolbar_4.Controls.Add(this.lblExport);
			this.toolbar_4.Location = new Point(0, 1);
			this.toolbar_4.Name = "toolbar_4";
			this.toolbar_4.Size = new Size(161, 39);
			this.toolbar_4.TabIndex = 1;

			// lblImport
			this.lblImport.AutoSize = true;
			this.lblImport.Cursor = Cursors.Hand;
			this.lblImport.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lblImport.ForeColor = Color.FromArgb(95, 148, 199);
			this.lblImport.Location = new Point(24, 21);
			this.lblImport.Name = "lblImport";
			this.lblImport.Size = new Size(0, 13);
			this.lblImport.TabIndex = 4;
			this.lblImport.TabStop = true;
			this.lblImport.MouseLeave += new EventHandler(this.lbl_MouseLeave);
			this.lblImport.Click += new EventHandler(this.lblImport_Click);
			this.lblImport.MouseEnter += new EventHandler(this.lbl_MouseEnter);

			// lblExport
			this.lblExport.AutoSize = true;
			this.lblExport.Cursor = Cursors.Hand;
			this.lblExport.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lblExport.ForeColor = Color.FromArgb(95, 148, 199);
			this.lblExport.Location = new Point(24, 4);
			this.lblExport.Name = "lblExport";
			this.lblExport.Size = new Size(0, 13);
			this.lblExport.TabIndex = 0;
			this.lblExport.TabStop = true;
			this.lblExport.MouseLeave += new EventHandler(this.lbl_MouseLeave);
			this.lblExport.Click += new EventHandler(this.lblExport_Click);
			this.lblExport.MouseEnter += new EventHandler(this.lbl_MouseEnter);

			// toolbar2_1
			this.toolbar2_1.BackColor = Color.FromArgb(132, 138, 148);
			this.toolbar2_1.Controls.Add(this.toolbar2_2);
			this.toolbar2_1.Controls.Add(this.toolbar2_3);
			this.toolbar2_1.Location = new Point(10, 133);
			this.toolbar2_1.Name = "toolbar2_1";
			this.toolbar2_1.Size = new Size(169, 147);
			this.toolbar2_1.TabIndex = 7;

			// toolbar2_2
			this.toolbar2_2.BackColor = Color.FromArgb(95, 148, 199);
			this.toolbar2_2.Controls.Add(this.lblApps);
			this.toolbar2_2.Location = new Point(1, 0);
			this.toolbar2_2.Name = "toolbar2_2";
			this.toolbar2_2.Size = new Size(168, 28);
			this.toolbar2_2.TabIndex = 0;

			// lblApps
			this.lblApps.Font = new Font("Tahoma", 10.5F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(238)));
			this.lblApps.ForeColor = Color.FromArgb(234, 255, 255);
			this.lblApps.Location = new Point(3, 1);
			this.lblApps.Name = "lblApps";
			this.lblApps.Size = new Size(165, 27);
			this.lblApps.TabIndex = 0;

			// toolbar2_3
			this.toolbar2_3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.toolbar2_3.BackColor = Color.White;
			this.toolbar2_3.Controls.Add(this.toolbar2_5);
			this.toolbar2_3.Controls.Add(this.toolbar2_4);
			this.toolbar2_3.Location = new Point(1, 28);
			this.toolbar2_3.Name = "toolbar2_3";
			this.toolbar2_3.Size = new Size(168, 118);
			this.toolbar2_3.TabIndex = 2;

			// toolbar2_5
			this.toolbar2_5.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.toolbar2_5.BackColor = Color.FromArgb(217, 229, 243);
			this.toolbar2_5.Location = new Point(162, 0);
			this.toolbar2_5.Name = "toolbar2_5";
			this.toolbar2_5.Size = new Size(6, 118);
			this.toolbar2_5.TabIndex = 3;

			// toolbar2_4
			this.toolbar2_4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.toolbar2_4.BackColor = Color.FromArgb(241, 241, 241);
			this.toolbar2_4.Controls.Add(this.lblImport2);
			this.toolbar2_4.Controls.Add(this.panel);
			this.toolbar2_4.Location = new Point(0, 1);
			this.toolbar2_4.Name = "toolbar2_4";
			this.toolbar2_4.Size = new Size(161, 117);
			this.toolbar2_4.TabIndex = 1;

			// lblImport2
			this.lblImport2.Anchor = AnchorStyles.Bottom;
			this.lblImport2.AutoSize = true;
			this.lblImport2.Cursor = Cursors.Hand;
			this.lblImport2.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lblImport2.ForeColor = Color.FromArgb(95, 148, 199);
			this.lblImport2.Location = new Point(24, 99);
			this.lblImport2.Name = "lblImport2";
			this.lblImport2.Size = new Size(0, 13);
			this.lblImport2.TabIndex = 4;
			this.lblImport2.TabStop = true;
			this.lblImport2.MouseLeave += new EventHandler(this.lbl_MouseLeave);
			this.lblImport2.Click += new EventHandler(this.lblImport2_Click);
			this.lblImport2.MouseEnter += new EventHandler(this.lbl_MouseEnter);

			// panel
			this.panel.Controls.Add(this.p1);
			this.panel.Location = new Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new Size(160, 60);
			this.panel.TabIndex = 8;

			// p1
			this.p1.BackColor = Color.FromArgb(153, 153, 153);
			this.p1.Controls.Add(this.p2);
			this.p1.ForeColor = Color.FromArgb(204, 204, 204);
			this.p1.Location = new Point(80, 24);
			this.p1.Name = "p1";
			this.p1.Size = new Size(40, 20);
			this.p1.TabIndex = 0;
			this.p1.Visible = false;

			// p2
			this.p2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.p2.BackColor = Color.FromArgb(204, 204, 204);
			this.p2.Location = new Point(1, 1);
			this.p2.Name = "p2";
			this.p2.Size = new Size(38, 18);
			this.p2.TabIndex = 0;

			// Form1
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.FromArgb(255, 249, 241);
			this.ClientSize = new Size(792, 573);
			this.Controls.Add(this.toolbar2_1);
			this.Controls.Add(this.toolbar_1);
			this.Controls.Add(this.header_1);
			this.Controls.Add(this.header_hline);
			this.Controls.Add(this.mainframe);
			this.Controls.Add(this.header_top);
			this.Controls.Add(this.header_bottom);
			this.MinimumSize = new Size(500, 300);
			this.Name = "Form1";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "NET Genium Application Manager";
			this.Closed += new EventHandler(this.Form1_Closed);
			this.header_top.ResumeLayout(false);
			this.header_top.PerformLayout();
			this.header_1.ResumeLayout(false);
			this.toolbar_1.ResumeLayout(false);
			this.toolbar_2.ResumeLayout(false);
			this.toolbar_2.PerformLayout();
			this.toolbar_3.ResumeLayout(false);
			this.toolbar_4.ResumeLayout(false);
			this.toolbar_4.PerformLayout();
			this.toolbar2_1.ResumeLayout(false);
			this.toolbar2_2.ResumeLayout(false);
			this.toolbar2_3.ResumeLayout(false);
			this.toolbar2_4.ResumeLayout(false);
			this.toolbar2_4.PerformLayout();
			this.panel.ResumeLayout(false);
			this.p1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
