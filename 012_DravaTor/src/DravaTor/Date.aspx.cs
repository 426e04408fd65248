/*
 * A date picker with an optional time part, built from a day list, a month list, a year combo box
 * and a text box tb that holds the combined value. The server reads and writes the date through tb
 * and the selectors. Update writes the client scripts that keep tb, the selectors and the time box
 * in step in the browser. The Time, ButtonNow and OnChange setters each call Update, so the
 * scripts always match the current settings. Date falls back to the current time when tb cannot be
 * parsed, while Value returns DBNull instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor
{
	public class _Date : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddlDay;
		protected System.Web.UI.WebControls.DropDownList ddlMonth;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlImage imPicker;
		protected System.Web.UI.WebControls.CheckBox chb;
		protected System.Web.UI.WebControls.TextBox tbTime;
		protected System.Web.UI.HtmlControls.HtmlInputButton btNow;
		protected System.Web.UI.WebControls.CheckBox chbTime;
		protected System.Web.UI.WebControls.RegularExpressionValidator rev;
		protected System.Web.UI.WebControls.CheckBox chbButtonNow;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Literal lOnChange;
		protected ComboBox cb;

		#region Page_Load
		/// <summary>
		/// On the first load the lists are filled only if the Date setter has not filled them
		/// already. On every request with Time on, the time box can be edited and the Now button is
		/// shown only while chb is checked.
		/// </summary>
		private void Page_Load( object sender, System.EventArgs e )
		{
			if ( !Page.IsPostBack )
			{
				if ( ddlDay.Items.Count == 0 )
					FillDropDownLists();

				cb.Width = 55;
				Update();
			}

			if ( Time )
			{
				tbTime.ReadOnly = !chb.Checked;
				btNow.Style[ "display" ] = DravaTor.C.Controls.Display( chb.Checked );
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Chooses one of four localized captions through Dictionary.Get.
		/// </summary>
		public static string ButtonTitle { get { return Dictionary.Get( " Teď ", " Now ", " Jetzt ", "Maintenant" ); } }

		public bool Time
		{
			get { return chbTime.Checked; }
			// Date = Date reads tb and writes it back in the new format. For example, "05.03.2024"
			// with Time switched on becomes "05.03.2024 00:00" with chb unchecked, provided the
			// text parses.
			set { chbTime.Checked = value; Update(); Date = Date; }
		}
		public bool ButtonNow
		{
			get { return chbButtonNow.Checked; }
			set { chbButtonNow.Checked = value; Update(); }
		}
		public string OnChange
		{
			get { return lOnChange.Text; }
			set { lOnChange.Text = value; Update(); }
		}


		/// <summary>
		/// Lets outside scripts find tb in the browser.
		/// </summary>
		public string TextBox_ClientID
		{
			get { return tb.ClientID; }
		}
		/// <summary>
		/// Parses tb, and drops the time of day when Time is off. Text that cannot be parsed gives
		/// the current moment or today, so bad input cannot be told apart from "now".
		/// </summary>
		public DateTime Date
		{
			get
			{
				DateTime date;

				if ( Time )
				{
					try
					{
						date = Parser.ToDateTime( tb.Text );
					}
					catch
					{
						date = DateTime.Now;
					}		
				}
				else
				{
					try
					{
						date = Parser.ToDateTime( tb.Text ).Date;
					}
					catch
					{
						date = DateTime.Now.Date;
					}		
				}

				return date;
			}
			set
			{
				// The setter may run before Page_Load, so it fills the lists itself. Page_Load
				// then skips filling because the item count is no longer zero.
				if ( ddlDay.Items.Count == 0 )
					FillDropDownLists();


				DravaTor.C.Controls.ddl_SelectValue( ddlDay, value.Day.ToString() );

				DravaTor.C.Controls.ddl_SelectValue( ddlMonth, value.Month.ToString() );

				cb.Value = value.Year.ToString();


				if ( Time )
				{
					tbTime.Text = value.ToString( "HH:mm" );
					// Exactly midnight counts as "no time given", so chb ends up unchecked.
					chb.Checked = ( tbTime.Text != "00:00" );
				}

				// This is the text format that the client scripts compose and parse.
				tb.Text = value.ToString( ( Time ) ? "dd.MM.yyyy HH:mm" : "dd.MM.yyyy" );
			}
		}

		/// <summary>
		/// Parses tb the same way as Date, but returns DBNull when parsing fails, so an empty or
		/// bad date can be stored as a database null.
		/// </summary>
		public object Value
		{
			get
			{
				object date;

				if ( Time )
				{
					try
					{
						date = Parser.ToDateTime( tb.Text );
					}
					catch
					{
						date = DBNull.Value;
					}		
				}
				else
				{
					try
					{
						date = Parser.ToDateTime( tb.Text ).Date;
					}
					catch
					{
						date = DBNull.Value;
					}		
				}

				return date;
			}
		}
		#endregion

		#region SetDay
		/// <summary>
		/// Moves to day i of the same month by adding i minus the current day: from the 15th with i
		/// = 3, AddDays(-12) gives the 3rd. A day past the month's end rolls over: from 10 Feb in a
		/// non-leap year, i = 31 adds 21 days and gives 3 Mar.
		/// </summary>
		public void SetDay( int i )
		{
			DateTime date = Date;
			Date = date.AddDays( i - date.Day );
		}
		#endregion

		#region Enabled
		/// <summary>
		/// Write-only setter. It disables the three selectors and hides the picker image, the check
		/// box, the time box and the Now button, all together.
		/// </summary>
		public bool Enabled
		{
			set
			{
				ddlDay.Enabled = ddlMonth.Enabled = cb.Enabled = imPicker.Visible = chb.Visible = tbTime.Visible = btNow.Visible = value;
			}
		}
		#endregion



		#region FillDropDownLists
		private void FillDropDownLists()
		{
			// The day list always has 31 entries, whatever the month. The month and year scripts
			// pass this list to dp_FillDays.
			for ( int i = 1; i <= 31; i++ ) ddlDay.Items.Add( i.ToString() );
			ddlDay.Items.FindByValue( DateTime.Now.Day.ToString() ).Selected = true;
			DravaTor.C.Controls.ddl_Init( ddlDay );

			// The item text is the localized month name in the current user's culture and the item
			// value is the month number from 1 to 12. The fixed year only provides a valid date to
			// format.
			for ( int i = 1; i <= 12; i++ ) ddlMonth.Items.Add( new ListItem( new DateTime( 2002, i, 1 ).ToString( "MMMM", DravaTor.C.User.Current.Culture ), i.ToString() ) );
			ddlMonth.Items.FindByValue( DateTime.Now.Month.ToString() ).Selected = true;
			DravaTor.C.Controls.ddl_Init( ddlMonth );

			// The combo box offers seven years, the current year plus or minus three; in 2024 that
			// is 2021 to 2027.
			for ( int i = DateTime.Now.Year - 3; i <= DateTime.Now.Year + 3; i++ )
				cb.Items.Add( i.ToString() );
		}
		#endregion

		#region Update
		/// <summary>
		/// Clears lJavaScript and reassigns the handlers with =, so the repeated calls made from
		/// the property setters replace the earlier scripts instead of stacking them.
		/// </summary>
		private void Update()
		{
			lJavaScript.Text = "";

			// This chained assignment gives cells 4 to 6 and the time validator the value of Time,
			// and the if tests that same value. When Time is on, cell 6, which holds the Now
			// button, is then shown only if ButtonNow is set.
			if ( Table1.Rows[ 0 ].Cells[ 4 ].Visible = Table1.Rows[ 0 ].Cells[ 5 ].Visible = Table1.Rows[ 0 ].Cells[ 6 ].Visible = rev.Enabled = Time )
			{
				Table1.Rows[ 0 ].Cells[ 6 ].Visible = ButtonNow;
			}

			// The popup receives tb's client id in its query string.
			imPicker.Attributes[ "onclick" ] = Client.NewWindow( "DatePicker.aspx?tb=" + tb.ClientID, true );
			lJavaScript.Text += Client.JavaScript( Client.imOverDown( imPicker ) );

			// One script goes to the month list's onchange and the year's OnChange, and is also
			// emitted once as page script so the day list matches the initial month and year.
			lJavaScript.Text += Client.JavaScript( ddlMonth.Attributes[ "onchange" ] = cb.OnChange =
					"dp_FillDays(document.forms[0]." + ddlDay.ClientID + ", " +
					"ddl_SelectedItem_Value(document.forms[0]." + ddlMonth.ClientID + "), " +
					"jsNumber(document.forms[0]." + cb.ClientID + ".value));" );

			// str rebuilds tb as day.month.year from the selectors, adding the time box when Time
			// is on. A year below 1900 is replaced by the current year. It then fires tb's
			// onchange so the reverse sync and the caller's script run.
			string str = "var year = Math.round(jsNumber(document.forms[0]." + cb.ClientID + ".value)); if (year < 1900) year = new Date().getFullYear(); document.forms[0]." + tb.ClientID + ".value = " +
				"ZInt(ddl_SelectedItem_Value(document.forms[0]." + ddlDay.ClientID + ")) + '.' + ZInt(ddl_SelectedItem_Value(document.forms[0]." + ddlMonth.ClientID + ")) + '.' + year";

			if ( Time )
				str += " + ' ' + document.forms[0]." + tbTime.ClientID + ".value";

			str += "; document.forms[0]." + tb.ClientID + ".fireEvent('onchange');";

			// The month list and the year combo box append str after dp_FillDays, so the day list
			// is refreshed before tb is composed.
			ddlDay.Attributes[ "onchange" ] = tbTime.Attributes[ "onchange" ] = str;
			ddlMonth.Attributes[ "onchange" ] += str;
			cb.OnChange += str;

			// Works in the reverse direction: typed text is parsed with Str2Date and pushed into
			// the selectors. With Time on, the hours and minutes also go to the time box.
			tb.Attributes[ "onchange" ] = "var date = Str2Date(this.value); dp_SelectDate(document.forms[0]." + ddlDay.ClientID + ", document.forms[0]." + ddlMonth.ClientID + ", document.forms[0]." + cb.ClientID + ", date);";
			if ( Time )
				tb.Attributes[ "onchange" ] += "document.forms[0]." + tbTime.ClientID + ".value = ZInt(date.getHours()) + ':' + ZInt(date.getMinutes());";


			if ( Time )
			{
				// Unchecking resets the time box to 00:00, which matches the server rule that
				// midnight means no time, and then str recomposes tb.
				chb.Attributes[ "onclick" ] = "var tb = document.forms[0]." + tbTime.ClientID + "; tb.readOnly = !this.checked; if (this.checked) tb.focus(); else tb.value = '00:00'; " + str;

				if ( ButtonNow )
				{
					chb.Attributes[ "onclick" ] += " document.forms[0]." + btNow.ClientID + ".style.display = jsDisplay(this.checked);";
					btNow.Value = ButtonTitle;
					// The Now button fills the time box with InsertTime and then recomposes tb.
					btNow.Attributes[ "onclick" ] = "InsertTime(document.forms[0]." + tbTime.ClientID + "); " + str;
				}
			}


			// The caller's OnChange script is added last, so it runs after the selectors are in
			// sync.
			tb.Attributes[ "onchange" ] += OnChange;
		}
		#endregion



		#region Web Form Designer generated code
		override protected void OnInit( EventArgs e )
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
		}
		
		///		<summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		///		</summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler( this.Page_Load );
		}
		#endregion
	}
}
