/*
 * A user control for editing a date, and optionally a time, through a day list, a month list, a
 * year combo box and a text box that the client keeps in sync. On the first request, Page_Load
 * fills the lists and calls Update. Update writes the client script and the onchange handlers. The
 * Time, ButtonNow and OnChange setters call Update again, so the script and the visible cells
 * follow the current settings. The Value setter pushes one date into every control and fills the
 * lists itself if they are empty. The user field, set in OnInit, must exist before Value,
 * FillDropDownLists or Update run.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class DatePicker : UserControl
	{
		protected DropDownList m, d;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.RegularExpressionValidator rev;
		protected TextBox tb, tbTime;
		protected HtmlAnchor dp;
		protected System.Web.UI.HtmlControls.HtmlImage imdp;
		/// <summary>
		/// l receives the generated script block; onchange stores extra client script that Update
		/// appends to the text box handler.
		/// </summary>
		protected System.Web.UI.WebControls.Literal l, onchange;
		/// <summary>
		/// t and b hold the Time and ButtonNow settings as checked states, while chb is the visible
		/// switch that enables the time box.
		/// </summary>
		protected CheckBox t, b, chb;
		protected HtmlInputButton bt;
		protected ComboBox cb;
		User user;
		#region Page_Load
		void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				if (d.Items.Count == 0)
					this.FillDropDownLists();
				cb.Columns = cb.MaxLength = 4;
				Update();
			}

			// This runs on postbacks too, so the time box's enabled state and the now-button's
			// visibility follow the posted checkbox.
			if (this.Time)
			{
				tbTime.Enabled = chb.Checked;
				bt.Style["visibility"] = C.Controls.Visibility(chb.Checked);
			}
		}
		#endregion
		#region Properties
		public bool Time
		{
			get {return t.Checked;}
			set
			{
				t.Checked = value;
				Update();
				// Reading and writing Value back reformats tb for the new mode: the setter writes
				// FormatDate when Time is off and FormatDateTime when it is on.
				this.Value = this.Value; // efect na hodnotu
			}
		}

		public void ActivateTime() { chb.Checked = true; }

		public bool ButtonNow
		{
			get {return b.Checked;}
			set
			{
				b.Checked = value;
				Update();
			}
		}

		public string OnChange
		{
			get {return onchange.Text;}
			set
			{
				onchange.Text = value;
				Update();
			}
		}

		/// <summary>
		/// Returning the text box's ID lets outside script and labels address the text box; Update
		/// also uses it as the prefix of the generated function names.
		/// </summary>
		public override string ClientID
		{
			get {return tb.ClientID;}
		}

		public DateTime Value
		{
			get
			{
				// Text that does not parse yields DateTime.Now in time mode or DateTime.Today
				// otherwise, so callers never get an exception.
				if (this.Time)
				{
					try {return Parser.ToDateTime2(user.RemoveUnsafeTags(tb.Text));}
					catch {return DateTime.Now;}
				}

				try {return Parser.ToDateTime2(user.RemoveUnsafeTags(tb.Text)).Date;}
				catch {return DateTime.Today;}
			}
			set
			{
				if (d.Items.Count == 0)
					this.FillDropDownLists();

				C.Controls.ddl_SelectValue(d, value.Day.ToString());
				C.Controls.ddl_SelectValue(m, value.Month.ToString());
				cb.Value = value.Year.ToString();

				if (!this.Time)
					tb.Text = user.FormatDate(value);
				else
				{
					tbTime.Text = value.ToString("HH:mm");
					// The checkbox ends up checked only for a non-midnight time: 14:30 checks it,
					// 00:00 clears it, and Page_Load then disables tbTime.
					chb.Checked = tbTime.Text != "00:00";
					tb.Text = user.FormatDateTime(value);
				}
			}
		}

		/// <summary>
		/// Parses like Value, but invalid or empty text gives DBNull.Value instead of a default
		/// date, so it can be stored as a database null.
		/// </summary>
		public object SqlValue
		{
			get
			{
				if (this.Time)
				{
					try {return Parser.ToDateTime2(user.RemoveUnsafeTags(tb.Text));}
					catch {return DBNull.Value;}
				}

				try {return Parser.ToDateTime2(user.RemoveUnsafeTags(tb.Text)).Date;}
				catch {return DBNull.Value;}
			}
		}
		#endregion
		
		/// <summary>
		/// Adds the difference between i and the current day. From the 10th, SetDay(25) adds 15; in
		/// a 30-day month, SetDay(31) rolls to the 1st of the next month. In time mode the time is
		/// kept.
		/// </summary>
		public void SetDay(int i)
		{
			DateTime date = this.Value;
			this.Value = date.AddDays(i - date.Day);
		}

		#region Enabled
		/// <summary>
		/// Write-only; the text box itself is never disabled, and the picker link, icon and time
		/// controls are hidden rather than greyed.
		/// </summary>
		public bool Enabled
		{
			set
			{
				d.Enabled = m.Enabled = cb.Enabled = dp.Visible = imdp.Visible =
					chb.Visible = tbTime.Visible = bt.Visible = value;
			}
		}
		#endregion
		#region SetTabIndex
		/// <summary>
		/// Hands out consecutive indexes and advances the caller's counter; cb takes its own share,
		/// and tbTime takes one only in time mode.
		/// </summary>
		public void SetTabIndex(ref short TabIndex)
		{
			d.TabIndex = TabIndex++;
			m.TabIndex = TabIndex++;
			cb.SetTabIndex(ref TabIndex);
			if (Time)
				tbTime.TabIndex = TabIndex++;
		}
		#endregion
		#region FillDropDownLists
		private void FillDropDownLists()
		{
			// The day list always has 31 entries; the generated _fd script trims it to the
			// selected month on the client.
			for (int i = 1; i <= 31; i++)
				d.Items.Add(i.ToString());
			d.Items.FindByValue(DateTime.Now.Day.ToString()).Selected = true;
			C.Controls.ddl_Init(d);

			for (int i = 1; i <= 12; i++)
				m.Items.Add(new ListItem(new DateTime(2002, i, 1).ToString("MMMM", user.Culture), i.ToString()));
			m.Items.FindByValue(DateTime.Now.Month.ToString()).Selected = true;
			C.Controls.ddl_Init(m);

			// The year combo offers seven years, from the current year minus 3 to plus 3; other
			// years can be typed in.
			for (int i = DateTime.Now.Year - 3; i <= DateTime.Now.Year + 3; i++)
				cb.Items.Add(i.ToString());
		}
		#endregion
		#region Update
		private void Update()
		{
			// nastaveni editElementu
			Table1.Rows[0].Cells[4].Visible =
			Table1.Rows[0].Cells[5].Visible =
			Table1.Rows[0].Cells[6].Visible =
			rev.Enabled = this.Time;
			// Cells 4 to 6 hold the time parts; cell 6 (the now button) needs ButtonNow as well.
			if (this.Time)
				Table1.Rows[0].Cells[6].Visible = this.ButtonNow;

			// nastaveni vzhledu
			dp.Attributes["onclick"] =
				Client.OpenXY("DatePicker2.aspx?tb=" + tb.ClientID + (this.Time ? "&time=true" : "")) + " return false;";
			dp.Title = user.Join("", user.Dictionary[235], "...");

			// nastaveni skriptu
			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);

			// Prefixing the names with tb's client ID keeps several pickers on one page apart. _fd
			// refills the days for the chosen month and year and is called at once; _ch syncs the
			// text box from the lists.
			s.Append("function ");
			s.Append(tb.ClientID);
			s.Append("_fd() { dp_FillDays('");
			s.Append(d.ClientID);
			s.Append("', null, ddl_SelectedItem_Value(");
			s.Append(Client.ID(m));
			s.Append("), jsN(");
			s.Append(Client.ID(cb));
			s.Append(".value)); } ");
			s.Append(tb.ClientID);
			s.Append("_fd(); function ");
			s.Append(tb.ClientID);
			s.Append("_ch() { dp_Change('");
			s.Append(tb.ClientID);
			s.Append("', ");
			if (this.Time)
			{
				s.Append("'");
				s.Append(tbTime.ClientID);
				s.Append("'");
			}
			else s.Append("null");
			s.Append(", '");
			s.Append(d.ClientID);
			s.Append("', '");
			s.Append(m.ClientID);
			s.Append("', '");
			s.Append(cb.ClientID);
			s.Append("'); }");
			Client.JavaScript2(s);
			l.Text = s.ToString();

			d.Attributes["onchange"] = tb.ClientID + "_ch();";
			// A month or year change refills the days before syncing, while a day change only
			// syncs.
			m.Attributes["onchange"] =
			cb.OnChange = tb.ClientID + "_fd(); " + tb.ClientID + "_ch();";

			tb.Attributes["onchange"] = "dp_SelectDate(this, " +
				(this.Time ? "'" + tbTime.ClientID + "'" : "null") + ", '" +
				d.ClientID + "', '" + m.ClientID + "', '" + cb.ClientID + "');";

			if (this.Time)
			{
				// Unchecking disables the time box, resets it to 00:00 and resyncs; checking
				// selects its text.
				chb.Attributes["onclick"] = "var tb = " +
					Client.ID(tbTime) + "; if (tb.disabled = !this.checked) { tb.value = '00:00'; " +
					tb.ClientID + "_ch(); } else tb.select();";
				tbTime.Attributes["onchange"] = "tb_Time(this); " + tb.ClientID + "_ch();";

				if (this.ButtonNow)
				{
					chb.Attributes["onclick"] += " " + Client.ID(bt) +
						".style.visibility = jsVisibility(this.checked);";

					bt.Value = user.Dictionary[678];
					bt.Attributes["onclick"] = "InsertTime(" + Client.ID(tbTime) + "); " + tb.ClientID + "_ch();";
					bt.Style["width"] = user.Dictionary[239] + "px";
				}
			}

			// Update rewrites the onchange attribute each time before appending, so the caller's
			// script is added once and runs after dp_SelectDate.
			tb.Attributes["onchange"] += this.OnChange;
		}
		#endregion

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			user = User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
