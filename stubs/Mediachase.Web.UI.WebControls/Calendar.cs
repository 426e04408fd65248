// Stand-in for the Mediachase calendar web control, which is not available here: only what
// _Calendar.ascx.cs uses. A plain control: it renders the items bound to it (rows with "from",
// "to", "text" and "color") for the selected view, as an HTML table; clicking a day opens the
// day view and raises SelectedViewChange. The view numbers are this stand-in's own (they are
// stored per user as currentpageindex, where 1, a new calendar's default, is the month view).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Mediachase.Web.UI.WebControls
{
	public enum CalendarViewType { Day = 0, Month = 1, Week = 2, Year = 3, Week2 = 4, Day2 = 5 }

	public class CalendarViewSelectEventArgs : EventArgs
	{
		public CalendarViewSelectEventArgs(CalendarViewType newViewType, DateTime newSelectedDate)
		{
			NewViewType = newViewType;
			NewSelectedDate = newSelectedDate;
		}
		public CalendarViewType NewViewType { get; private set; }
		public DateTime NewSelectedDate { get; private set; }
	}

	public delegate void SelectEventHandler(object sender, CalendarViewSelectEventArgs e);

	[ToolboxData("<{0}:Calendar runat=server></{0}:Calendar>")]
	public class Calendar : WebControl, IPostBackEventHandler
	{
		class Item
		{
			public DateTime From, To;
			public string Text, Color;
		}

		List<Item> items = new List<Item>();

		public Calendar() : base(HtmlTextWriterTag.Table) { }

		public event SelectEventHandler SelectedViewChange;

		DateTime Date(string key)
		{
			object o = ViewState[key];
			return o == null ? DateTime.Today : (DateTime)o;
		}

		public DateTime SelectedDate { get { return Date("SelectedDate"); } set { ViewState["SelectedDate"] = value; } }
		public DateTime HighlightedDate { get { return Date("HighlightedDate"); } set { ViewState["HighlightedDate"] = value; } }
		public DateTime TimescaleStartDate { get { return Date("TimescaleStartDate"); } set { ViewState["TimescaleStartDate"] = value; } }
		public DateTime TimescaleEndDate { get { return Date("TimescaleEndDate"); } set { ViewState["TimescaleEndDate"] = value; } }

		public CalendarViewType ViewType
		{
			get { object o = ViewState["ViewType"]; return o == null ? CalendarViewType.Month : (CalendarViewType)o; }
			set { ViewState["ViewType"] = value; }
		}

		public object DataSource { get; set; }

		/// <summary>Reads the items from the data source.</summary>
		public override void DataBind()
		{
			base.OnDataBinding(EventArgs.Empty);
			items = new List<Item>();
			IEnumerable source = DataSource is System.Data.DataTable ? ((System.Data.DataTable)DataSource).DefaultView : DataSource as IEnumerable;
			if (source == null) return;
			foreach (object row in source)
			{
				Item item = new Item();
				object from = DataBinder.Eval(row, "from"), to = DataBinder.Eval(row, "to");
				item.From = from is DateTime ? (DateTime)from : DateTime.MinValue;
				item.To = to is DateTime ? (DateTime)to : item.From;
				item.Text = Convert.ToString(DataBinder.Eval(row, "text"));
				item.Color = Convert.ToString(DataBinder.Eval(row, "color"));
				items.Add(item);
			}
		}

		/// <summary>The first day shown and the day after the last.</summary>
		void Range(out DateTime start, out DateTime end)
		{
			DateTime d = SelectedDate.Date;
			switch (ViewType)
			{
				case CalendarViewType.Year: start = new DateTime(d.Year, 1, 1); end = start.AddYears(1); break;
				case CalendarViewType.Month: start = new DateTime(d.Year, d.Month, 1); end = start.AddMonths(1); break;
				case CalendarViewType.Week:
				case CalendarViewType.Week2:
					start = d.AddDays(-(((int)d.DayOfWeek + 6) % 7));
					end = start.AddDays(7);
					break;
				case CalendarViewType.Day2: start = TimescaleStartDate.Date; end = TimescaleEndDate.Date; break;
				default: start = d; end = d.AddDays(1); break;
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "2");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
		}

		/// <summary>The month view is a grid of weeks; the other views have a row per day (per
		/// month for the year view) listing the items that fall on it.</summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			DateTime start, end;
			Range(out start, out end);
			CultureInfo culture = CultureInfo.CurrentCulture;
			if (ViewType == CalendarViewType.Month)
			{
				DateTime day = start.AddDays(-(((int)start.DayOfWeek + 6) % 7));
				while (day < end)
				{
					writer.RenderBeginTag(HtmlTextWriterTag.Tr);
					for (int i = 0; i < 7; i++, day = day.AddDays(1))
						RenderCell(writer, day, day.AddDays(1), day.Day.ToString(), day.Month == start.Month);
					writer.RenderEndTag();
				}
				return;
			}
			bool year = ViewType == CalendarViewType.Year;
			for (DateTime d = start; d < end; d = year ? d.AddMonths(1) : d.AddDays(1))
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				RenderCell(writer, d, year ? d.AddMonths(1) : d.AddDays(1), year ? d.ToString("MMMM", culture) : d.ToString("ddd d. M.", culture), true);
				writer.RenderEndTag();
			}
		}

		void RenderCell(HtmlTextWriter writer, DateTime from, DateTime to, string title, bool inView)
		{
			if (from.Date == HighlightedDate.Date && to == from.AddDays(1)) writer.AddStyleAttribute(HtmlTextWriterStyle.FontWeight, "bold");
			if (!inView) writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "gray");
			writer.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			if (Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, from.ToString("yyyy-MM-dd")));
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.WriteEncodedText(title);
			writer.RenderEndTag();
			foreach (Item item in items)
			{
				if (item.From >= to || (item.To > item.From ? item.To : item.From.AddTicks(1)) <= from) continue;
				writer.Write("<br>");
				if (!string.IsNullOrEmpty(item.Color)) writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, item.Color);
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
				writer.Write(item.Text);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}

		/// <summary>A click on a day: that day in the day view.</summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			DateTime date = DateTime.ParseExact(eventArgument, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			SelectedDate = date;
			ViewType = CalendarViewType.Day;
			if (SelectedViewChange != null) SelectedViewChange(this, new CalendarViewSelectEventArgs(CalendarViewType.Day, date));
		}
	}
}
