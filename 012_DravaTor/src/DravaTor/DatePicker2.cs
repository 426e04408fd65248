/*
 * A popup page that lets the user pick a date on a calendar, or type one, and writes it, with a
 * time when requested, into text boxes of the opener window. OnInit opens a DbConnection and loads
 * the holidays; the Unload handler closes the connection. Page_Load sets up the calendar,
 * highlights the holidays and, in time mode, fills the time combo. Update rebuilds the script that
 * puts holiday names as tooltips on the visible month's cells; it runs on each load and month
 * change. Choosing a day, or pressing bt with a typed date, emits script that fills the opener's
 * boxes and fires their change event, then closes the popup.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using DravaTor.C.Moduls;

namespace DravaTor
{
	public class DatePicker2 : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblDate, lblTime;
		protected TextBox tb;
		protected Calendar c;
		protected Button bt;
		protected ComboBox cb;
		DbConnection conn;
		User user;
		DateTime date;

		// viz. DravaTor.Web.Page.LoadPageStateFromPersistenceMedium()
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// View state goes through Web.ViewState's Decompress here and Compress below, so the
			// two overrides must stay paired.
			return Web.ViewState.Decompress(Page);
		}

		// viz. DravaTor.Web.Page.SavePageStateToPersistenceMedium()
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Web.ViewState.Compress(Page, viewState);
		}

		#region Page_Load
		void Page_Load(object sender, System.EventArgs e)
		{
			// Time mode is on when either time or tb2 is in the query string.
			bool time = Request.QueryString["time"] != null || Request.QueryString["tb2"] != null;

			// Set on every request so calendar month names and date parsing follow the user's
			// culture.
			Thread.CurrentThread.CurrentCulture = user.Culture;
			Client.RegisterDateSeparator(Page, user);
			
			if (!Page.IsPostBack)
			{
				C.Moduls.CSS setup = new C.Moduls.CSS(false, conn);
				c.TitleStyle.BackColor = Parser.ToColor(setup.Grid_Title_BackColor);
				DateTime today = DateTime.Now;
				c.VisibleDate = new DateTime(today.Year, today.Month, 1);
				// Each arrow text holds two spans; clicking one stores 'y' or 'm' in hf before the
				// calendar posts back, which tells c_VisibleMonthChanged whether a year jump was
				// meant.
				c.PrevMonthText = Html.InNobr("<span title=\"" + user.Dictionary[751] + "\" onclick=\"" + Client.ID(hf) + ".value = 'y';\">&lt;&lt;&lt;</span>&nbsp;&nbsp;&nbsp;&nbsp;" +
					"<span title=\"" + user.Dictionary[746] + "\" onclick=\"" + Client.ID(hf) + ".value = 'm';\">&lt;&lt;</span>");
				c.NextMonthText = Html.InNobr("<span title=\"" + user.Dictionary[643] + "\" onclick=\"" + Client.ID(hf) + ".value = 'm';\">&gt;&gt;</span>&nbsp;&nbsp;&nbsp;&nbsp;" +
					"<span title=\"" + user.Dictionary[651] + "\" onclick=\"" + Client.ID(hf) + ".value = 'y';\">&gt;&gt;&gt;</span>");

				// Holidays become selected dates so they stand out; the script from Update then
				// looks for cells drawn in #ff8080 to attach their names.
				foreach (DateTime item in conn.Holidays.All.Keys)
					c.SelectedDates.Add(item);

				if (!time)
					cb.Visible = false;
				else
				{
					// The tab order runs tb, then the time box, then back to tb; tb_Time runs on
					// the time box's change and before its click through bt.
					Client.NextTab(Client.Event.Set, tb, cb.TextBox);
					cb.TextBox.Attributes["onchange"] = "tb_Time(this);";
					Client.ActivateClick(Client.Event.Set, cb.TextBox, "tb_Time(this);", bt);
					Client.NextTab(Client.Event.Add, cb.TextBox, tb);
					cb.TextBox.MaxLength = 5;
					cb.Width = 60;
					// The first entry is the current time, followed by 48 half-hour entries from
					// hour 0 to 23.
					cb.Items.Add(today.ToString("HH:mm"));
					for (int i = 0; i < 24; i++)
					{
						string hour = Parser.FormatInt32(i);
						cb.Items.Add(hour + ":00");
						cb.Items.Add(hour + ":30");
					}
				}
			}

			// Records the visible month before any month-change event runs, so
			// c_VisibleMonthChanged can tell which way the calendar moved.
			date = c.VisibleDate;
			Update();

			lblDate.EnableViewState = false;
			lblDate.InnerHtml = Html.InNobr(user.Dictionary[235] + ": ");
			lblDate.Attributes["for"] = tb.ClientID;
			lblDate.Style["margin-left"] = "1px";

			if (time)
			{
				lblTime.EnableViewState = false;
				lblTime.InnerHtml = Html.InNobr(user.Dictionary[981] + ": ");
				lblTime.Attributes["for"] = cb.TextBox.ClientID;
			}

			DomLib.Setup(Page);
		}
		#endregion
		#region DatePicker_Page_Unload
		private void DatePicker_Page_Unload(object sender, EventArgs e)
		{
			// The guard keeps a second unload from closing an already disposed connection.
			if (!conn.IsDisposed)
			{
				conn.Close();
				conn.Dispose();
			}
		}
		#endregion

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// Vytvoreni DB spojeni a nacteni potrebnych informaci
			conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			user = C.User.Current;
			// Loads the holiday data into conn before Page_Load and Update read conn.Holidays.All.
			Holidays.LoadRowFilter(null, null, user, conn);

			this.Unload += new EventHandler(this.DatePicker_Page_Unload);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.c.VisibleMonthChanged += new System.Web.UI.WebControls.MonthChangedEventHandler(this.c_VisibleMonthChanged);
			this.c.SelectionChanged += new System.EventHandler(this.Calendar1_SelectionChanged);
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#region Update
		private void Update()
		{
			// tb_Date receives the visible month and year along with the typed text.
			string t = "tb_Date(this, " + c.VisibleDate.Month + ", " + c.VisibleDate.Year + ");";
			tb.Attributes["onchange"] = t;
			Client.ActivateClick(Client.Event.Set, tb, t, bt);
			
			StringBuilder s1, s2;
			s1 = new StringBuilder();
			s2 = new StringBuilder();

			// Only holidays in the half-open range from the 1st of the visible month to the 1st of
			// the next are listed. s1 holds formatted dates and s2 the matching names, in the same
			// order.
			DateTime first = new DateTime(c.VisibleDate.Year, c.VisibleDate.Month, 1);
			DateTime last = first.AddMonths(1);
			foreach (DateTime item in conn.Holidays.All.Keys)
				// jestlize je tento den ve viditelnem mesici
				if (item >= first && item < last)
				{
					if (s1.Length != 0) {s1.Append(", "); s2.Append(", ");}
					s1.Append("'" + user.FormatDate(item) + "'");
					s2.Append("'" + Client.Text(conn.Holidays.All[item].ToString()) + "'");
				}

			StringBuilder s = new StringBuilder();
			Client.JavaScript1(s);
			
			s.Append("function lo() { docready = true; ");
			s.Append(Client.Resize(Table1, 1, 0, 1, 0, false, false));
			s.Append(Client.Focus(tb));

			s.Append("var s1 = new Array(");
			s.Append(s1);
			s.Append("), s2 = new Array(");
			s.Append(s2);
			s.Append("), table = ");
			s.Append(Client.ID(c));
			// Rows 0 and 1 (title and weekday header) are skipped. A highlighted cell gets a
			// tooltip when its day number, the user's date separator, Parser.FormatInt32 of the
			// month and of the year together equal an s1 entry, so this text must match
			// user.FormatDate's output.
			s.Append("; for (var i = 2; i < table.rows.length; i++) for (var l = 0; l < table.rows[i].cells.length; l++) { var o = table.rows[i].cells[l].childNodes[0]; if (o.color == '#ff8080' || o.style.color == '#ff8080' || o.style.color == 'rgb(255, 128, 128)') for (var j = 0; j < s1.length; j++) if (s1[j] == ZInt(innerText2(o)) + '");
			s.Append(user.DateSeparator);
			s.Append(Parser.FormatInt32(first.Month));
			s.Append(user.DateSeparator);
			s.Append(Parser.FormatInt32(first.Year));
			s.Append("') { o.title = s2[j]; break; } } }");

			Client.JavaScript2(s);
			l.Text = s.ToString();
		}
		#endregion
		#region c_VisibleMonthChanged
		private void c_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
		{
			// The calendar has already moved one month; a year jump adds eleven more in the same
			// direction. From March, >>> first lands on April, which is later than date, so it
			// becomes March of the next year; <<< lands on February and becomes March of the year
			// before.
			if (hf.Value == "y")
				c.VisibleDate = c.VisibleDate > date ?
					c.VisibleDate.AddMonths(-1).AddYears(1) :
					c.VisibleDate.AddMonths(1).AddYears(-1);
			
			Update();
		}
		#endregion
		#region Calendar1_SelectionChanged
		private void Calendar1_SelectionChanged(object sender, EventArgs e)
		{
			// Without a target box nothing is written back, but the popup still closes.
			if (Request.QueryString["tb"] != null)
			{
				string s = user.FormatDate(c.SelectedDate);
				// Passing cb.Value through Time2Int and Int2Time normalises the typed time before
				// it is appended after a space.
				if (Request.QueryString["time"] != null)
					s += " " + Parser.Int2Time(Parser.Time2Int(cb.Value));

				StringBuilder s2 = new StringBuilder();
				Client.Scripts(s2);

				Client.JavaScript1(s2);
				Client.Try1(s2);
				s2.Append("var tb = opener.document.getElementById('");
				s2.Append(Client.Text(Request.QueryString["tb"]));
				// A disabled target box in the opener is left unchanged.
				s2.Append("'); if (tb.disabled == false) { tb.value = '");
				s2.Append(s);
				s2.Append("'; ");

				if (Request.QueryString["tb2"] != null)
				{
					s2.Append("opener.document.getElementById('");
					s2.Append(Client.Text(Request.QueryString["tb2"]));
					s2.Append("').value = '");
					s2.Append(Parser.Int2Time(Parser.Time2Int(cb.Value)));
					s2.Append("'; ");
				}

				// Firing change makes the opener's own handlers, such as dp_SelectDate, sync their
				// lists with the new text.
				s2.Append("fireEvent2(tb, 'change'); }");
				Client.Try2(s2);
				Client.JavaScript2(s2);

				Response.Write(s2.ToString());
			}

			Client.Close(Response);
		}
		#endregion
		#region bt_Click
		private void bt_Click(object sender, System.EventArgs e)
		{
			if (Request.QueryString["tb"] != null)
			{
				DateTime dt = Parser.ToDateTime(tb.Text, Parser.DateCulture);
				// DateTime.MinValue marks text that did not parse; the box is cleared, and
				// returning early keeps the popup open.
				if (dt == DateTime.MinValue)
				{
					tb.Text = "";
					return;
				}

				string s = user.FormatDate(dt);
				if (Request.QueryString["time"] != null)
					s += " " + Parser.Int2Time(Parser.Time2Int(cb.Value));

				StringBuilder s2 = new StringBuilder();
				Client.Scripts(s2);

				Client.JavaScript1(s2);
				Client.Try1(s2);
				s2.Append("var tb = opener.document.getElementById('");
				s2.Append(Client.Text(Request.QueryString["tb"]));
				s2.Append("'); if (tb.disabled == false) { tb.value = '");
				s2.Append(s);
				s2.Append("'; ");

				if (Request.QueryString["tb2"] != null)
				{
					s2.Append("opener.document.getElementById('");
					s2.Append(Client.Text(Request.QueryString["tb2"]));
					s2.Append("').value = '");
					s2.Append(Parser.Int2Time(Parser.Time2Int(cb.Value)));
					s2.Append("'; ");
				}

				s2.Append("fireEvent2(tb, 'change'); }");
				Client.Try2(s2);
				Client.JavaScript2(s2);

				Response.Write(s2.ToString());
			}

			Client.Close(Response);
		}
		#endregion
	}
}
