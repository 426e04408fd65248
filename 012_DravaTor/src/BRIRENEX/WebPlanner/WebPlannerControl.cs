using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BRIRENEX.WebPlanner
{
	/// <summary>
	/// The planner control: columns (Positions, captioned by the planner type from the Resources
	/// and days of the Mode), rows of the time units of the Display (labelled by the SideBar), and
	/// the Items placed in them by the planner type of the Controller.
	///
	/// A click on a free cell creates an event (after Alerts.ConfirmNewMessage), a click on a
	/// column's header or on a row's side bar cell posts back too; the post back argument
	/// "c;begin;end;position", "m;key;fromBegin;fromEnd;fromPosition;begin;end;position",
	/// "r;key;position;fromBegin;fromEnd;begin;end", "h;position" or "s;row" raises EventCreated,
	/// EventMoved, EventResized, HeaderClick or SideBarClick.
	/// </summary>
	public class WebPlanner : WebControl, IPlanner, IPostBackEventHandler
	{
		private PlannerMode mode = new PlannerMode();
		private PlannerDisplay display = new PlannerDisplay();
		private PlannerSideBar sideBar = new PlannerSideBar();
		private PlannerAlerts alerts = new PlannerAlerts();
		private ClientEvents clientEvents = new ClientEvents();
		private PlannerHeader header;
		private PositionCollection positions;
		private ResourceCollection resources;
		private PlannerEventCollection items;
		private IController controller;
		private int positionsPerGroup = 1;
		private string topLeftCell = "";

		/// <summary>
		/// The connection and the view field of the page showing the planner.
		/// </summary>
		public object conn;
		public int viewfield;

		public event PlannerEventMoveHandler EventMoved;
		public event PlannerEventResizeHandler EventResized;
		public event PlannerEventEventHandler EventCreated;
		public event PlannerHeaderClickEventHandler HeaderClick;
		public event PlannerSideBarClickEventHandler SideBarClick;

		public WebPlanner() : base(HtmlTextWriterTag.Table)
		{
			header = new PlannerHeader(this);
			positions = new PositionCollection(this);
			resources = new ResourceCollection(this);
			items = new PlannerEventCollection(this);
			items.OnInserted += delegate(object sender, CollectionChangeEventArgs e) { ((PlannerEvent)e.Value).Owner = this; };
		}

		public PlannerMode Mode { get { return mode; } }
		public PlannerDisplay Display { get { return display; } }
		public PlannerHeader Header { get { return header; } }
		public PlannerSideBar SideBar { get { return sideBar; } set { sideBar = value; } }
		public PlannerAlerts Alerts { get { return alerts; } }
		public ClientEvents ClientEvents { get { return clientEvents; } }
		public PositionCollection Positions { get { return positions; } }
		public ResourceCollection Resources { get { return resources; } }
		public PlannerEventCollection Items { get { return items; } }

		/// <summary>
		/// The captions of the column groups (days or resources), which are the header's groups.
		/// </summary>
		public HeaderGroupCollection GroupCaptions { get { return header.Groups; } }

		/// <summary>
		/// Columns of one group (a day or a resource).
		/// </summary>
		public int PositionsPerGroup { get { return positionsPerGroup; } set { positionsPerGroup = value; } }

		/// <summary>
		/// The HTML of the cell above the side bar.
		/// </summary>
		public string TopLeftCell { get { return topLeftCell; } set { topLeftCell = value; } }

		/// <summary>
		/// The controller that sets the planner type, dates and captions; changing it disconnects
		/// the former one.
		/// </summary>
		public IController Controller
		{
			get { return controller; }
			set
			{
				if (controller == value) return;
				IController former = controller;
				controller = value;
				if (former != null)
				{
					former.Disconnecting = true;
					former.Planner = null;
					former.Disconnecting = false;
				}
				if (controller != null)
					controller.Planner = this;
			}
		}

		/// <summary>
		/// The resource of a column, by the Mode's day mapping.
		/// </summary>
		public Resource PositionToResource(int position)
		{
			if (resources.Count == 0) return new Resource(0, "");
			int group = positionsPerGroup <= 0 ? 1 : positionsPerGroup;
			int index;
			switch (mode.DayMapping)
			{
				case DayMapType.MultiDayResource: index = position % group; break;
				case DayMapType.MultiResourceDay: index = position / group; break;
				case DayMapType.MultiResource: index = position; break;
				default: index = 0; break;
			}
			if (index < 0 || index >= resources.Count) index = 0;
			return (Resource)resources[index];
		}

		#region IPlanner
		private IDataStore dataStore;
		private PlannerEvent defaultEvent;
		private bool preserveApplicationEvents;

		public IDataStore DataStore { get { return dataStore; } set { dataStore = value; } }
		public PlannerEvent DefaultEvent { get { return defaultEvent; } set { defaultEvent = value; } }
		public bool PreserveApplicationEvents { get { return preserveApplicationEvents; } set { preserveApplicationEvents = value; } }
		public DateTime RetrievalStartDate { get { return PlannerMode.FindPlannerType(mode.PlannerType).RetrievalStartDate(this); } }
		public DateTime RetrievalEndDate { get { return PlannerMode.FindPlannerType(mode.PlannerType).RetrievalEndDate(this); } }

		public ArrayList GetDataStores()
		{
			ArrayList list = new ArrayList();
			if (dataStore != null) list.Add(dataStore);
			return list;
		}

		/// <summary>
		/// The planner computes the times, precisions and columns of its events.
		/// </summary>
		public bool HasFeature(Features feature)
		{
			return true;
		}

		public DateTime GetEventTime(PlannerEvent plannerEvent, TimeBoundaries boundaryToCalculate)
		{
			return mode.GetEventTime(this, plannerEvent, boundaryToCalculate);
		}

		public void SetEventTime(PlannerEvent plannerEvent, TimeBoundaries boundaryToSet, DateTime timeValue)
		{
			mode.SetEventTime(this, plannerEvent, boundaryToSet, timeValue);
		}

		public void SetPosition(PlannerEvent plannerEvent)
		{
			mode.SetPosition(this, plannerEvent);
		}

		/// <summary>
		/// The minutes from midnight of the event's cells.
		/// </summary>
		public void SetPrecision(PlannerEvent plannerEvent)
		{
			plannerEvent.BeginPrecision = (plannerEvent.BeginCell + display.StartPosition) * display.TimeUnit + display.Offset;
			plannerEvent.EndPrecision = (plannerEvent.EndCell + 1 + display.StartPosition) * display.TimeUnit + display.Offset;
		}
		#endregion

		#region Post back
		private PlannerEvent NewEvent(string key, int begin, int end, int position)
		{
			PlannerEvent e = new PlannerEvent(this);
			e.Key = key;
			e.Position = position;
			e.BeginCell = begin;
			e.EndCell = end;
			e.ResourceID = e.ResourceID2 = PositionToResource(position).ResourceID;
			e.StartTime = WebPlannerUtil.CellToDateTime(this, begin, position, true);
			e.EndTime = WebPlannerUtil.CellToDateTime(this, end, position, false);
			return e;
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			string[] a = eventArgument.Split(';');
			int[] n = new int[a.Length];
			for (int i = 1; i < a.Length; i++)
				int.TryParse(a[i], out n[i]);

			switch (a[0])
			{
				case "c":
					if (EventCreated != null && a.Length == 4)
						EventCreated(this, new PlannerEventEventArgs(NewEvent("", n[1], n[2], n[3])));
					break;
				case "m":
					if (EventMoved != null && a.Length == 8)
					{
						PlannerEvent e = NewEvent(a[1], n[5], n[6], n[7]);
						e.ResourceID2 = PositionToResource(n[4]).ResourceID;
						EventMoved(this, new PlannerEventMoveEventArgs(e, n[2], n[3], n[4], n[5], n[6], n[7]));
					}
					break;
				case "r":
					if (EventResized != null && a.Length == 7)
						EventResized(this, new PlannerEventResizeEventArgs(NewEvent(a[1], n[5], n[6], n[2]), n[2], n[3], n[4], n[5], n[6]));
					break;
				case "h":
					if (HeaderClick != null && a.Length == 2)
						HeaderClick(this, new PlannerHeaderClickEventArgs(n[1], PositionToResource(n[1])));
					break;
				case "s":
					if (SideBarClick != null && a.Length == 2)
						SideBarClick(this, new PlannerSideBarClickEventArgs(n[1]));
					break;
			}
		}

		private string PostBack(string argument)
		{
			return Page.ClientScript.GetPostBackEventReference(this, argument) + "; return false;";
		}
		#endregion

		#region View state
		/// <summary>
		/// What the callers set on the first load is kept across postbacks: the controller (by its
		/// ID in the naming container), the day mapping, the columns and resources, the colours and
		/// fonts read by the rendering, the alert, the header click and the items.
		/// </summary>
		protected override object SaveViewState()
		{
			ArrayList r = new ArrayList(), e = new ArrayList();
			foreach (Resource x in resources)
				r.Add(new Pair(x.ResourceID, x.Name));
			foreach (PlannerEvent x in items)
				e.Add(new object[] { x.Key, x.ResourceID, x.PlannerStartTime, x.PlannerEndTime, x.Text, x.MouseOver, x.Caption.Text, x.Caption.BackColor, x.Position, x.FixedTime });
			return new object[] { base.SaveViewState(), controller == null ? null : ((Control)controller).ID, mode.DayMapping, positions.Count, positionsPerGroup, r, e, topLeftCell,
				header.BackColor, header.LineColor, sideBar.BackColor, sideBar.Font.Name, sideBar.Font.Size, sideBar.DateTimeFormat, sideBar.Width, alerts.ConfirmNewMessage, clientEvents.HeaderClick };
		}

		protected override void LoadViewState(object savedState)
		{
			object[] s = (object[])savedState;
			base.LoadViewState(s[0]);
			foreach (Pair x in (ArrayList)s[5])
				resources.Add(new Resource((int)x.First, (string)x.Second));
			if (s[1] != null)
				Controller = (IController)NamingContainer.FindControl((string)s[1]);
			mode.DayMapping = (DayMapType)s[2];
			positions.SetCount((int)s[3]);
			positionsPerGroup = (int)s[4];
			foreach (object[] x in (ArrayList)s[6])
			{
				PlannerEvent e = new PlannerEvent();
				e.Key = (string)x[0];
				e.ResourceID = e.ResourceID2 = (int)x[1];
				e.StartTime = (DateTime)x[2];
				e.EndTime = (DateTime)x[3];
				e.Text = (string)x[4];
				e.MouseOver = (string)x[5];
				e.Caption.Text = (string)x[6];
				e.Caption.BackColor = (System.Drawing.Color)x[7];
				e.Position = (int)x[8];
				e.FixedTime = e.FixedSize = e.FixedPosition = (bool)x[9];
				items.Add(e);
			}
			topLeftCell = (string)s[7];
			header.BackColor = (System.Drawing.Color)s[8];
			header.LineColor = (System.Drawing.Color)s[9];
			sideBar.BackColor = (System.Drawing.Color)s[10];
			sideBar.Font.Name = (string)s[11];
			sideBar.Font.Size = (FontUnit)s[12];
			sideBar.DateTimeFormat = (string)s[13];
			sideBar.Width = (int)s[14];
			alerts.ConfirmNewMessage = (string)s[15];
			clientEvents.HeaderClick = (string)s[16];
		}
		#endregion

		#region Render
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddStyleAttribute("border-collapse", "collapse");
		}

		private static string Color(System.Drawing.Color c)
		{
			return c.IsEmpty ? "" : System.Drawing.ColorTranslator.ToHtml(c);
		}

		private string Cell(System.Drawing.Color back)
		{
			string line = Color(header.LineColor);
			return "border:1px solid " + (line.Length == 0 ? "#c0c0c0" : line) + (back.IsEmpty ? "" : ";background-color:" + Color(back));
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			if (controller == null) return;
			mode.UpdateCaptions(this);

			int columns = Math.Max(positions.Count, 1);
			int rows = Math.Max(display.RowCount(this), 0);

			// Which event starts in a cell, and which cells the events cover.
			PlannerEvent[,] starts = new PlannerEvent[rows, columns];
			int[,] spans = new int[rows, columns];
			bool[,] covered = new bool[rows, columns];
			foreach (PlannerEvent e in items)
			{
				mode.SetEventTime(this, e, TimeBoundaries.Start, e.PlannerStartTime);
				mode.SetEventTime(this, e, TimeBoundaries.End, e.PlannerEndTime);
				mode.SetPosition(this, e);
				if (!e.Visible || e.InHeader || e.Position < 0 || e.Position >= columns) continue;
				int begin = Math.Max(e.BeginCell, 0), end = Math.Min(Math.Max(e.EndCell, begin + 1), rows);
				if (begin >= rows) continue;
				bool free = true;
				for (int r = begin; r < end; r++)
					if (covered[r, e.Position]) free = false;
				if (!free) continue;
				starts[begin, e.Position] = e;
				spans[begin, e.Position] = end - begin;
				for (int r = begin; r < end; r++)
					covered[r, e.Position] = true;
			}

			string font = "font-family:" + sideBar.Font.Name + ";font-size:" + sideBar.Font.Size + ";";
			string create = alerts.ConfirmNewMessage == "N/A" ? null : alerts.ConfirmNewMessage;

			// Header: the top left cell, then the captions of the columns.
			writer.Write("<tr><td style=\"" + Cell(sideBar.BackColor) + ";width:" + sideBar.Width + "px\">" + topLeftCell + "</td>");
			for (int c = 0; c < columns; c++)
			{
				Position p = c < positions.Count ? (Position)positions[c] : null;
				string onclick = clientEvents.HeaderClick.Length != 0 ? clientEvents.HeaderClick : PostBack("h;" + c);
				writer.Write("<td align=\"center\" style=\"" + Cell(header.BackColor) + ";" + font + "cursor:pointer\" onclick=\"" + HttpUtility.HtmlAttributeEncode(onclick) + "\">");
				writer.Write(p == null ? "" : p.Caption);
				writer.Write("</td>");
			}
			writer.Write("</tr>");

			// Rows: the side bar's time, then the cells with the events.
			for (int r = 0; r < rows; r++)
			{
				TimeStrings t = mode.GetTimeStrings(r, 0, display, sideBar);
				writer.Write("<tr style=\"height:" + display.RowHeight + "px\"><td style=\"" + Cell(sideBar.BackColor) + ";" + font + "cursor:pointer\" onclick=\"" + HttpUtility.HtmlAttributeEncode(PostBack("s;" + r)) + "\">");
				writer.Write(t == null ? "" : t.Line1 + (t.Line2 == null ? "" : " " + t.Line2) + t.Line3);
				writer.Write("</td>");
				for (int c = 0; c < columns; c++)
				{
					PlannerEvent e = starts[r, c];
					if (e != null)
					{
						writer.Write("<td rowspan=\"" + spans[r, c] + "\" valign=\"top\" style=\"" + Cell(e.Caption.BackColor) + ";" + font + "\" title=\"" + HttpUtility.HtmlAttributeEncode(e.MouseOver == null ? "" : e.MouseOver) + "\">");
						if (e.Caption.Text.Length != 0)
							writer.Write("<b>" + e.Caption.Text + "</b><br>");
						writer.Write(e.Text);
						writer.Write("</td>");
					}
					else if (!covered[r, c])
					{
						writer.Write("<td style=\"" + Cell(System.Drawing.Color.Empty) + "\"");
						if (create != null)
							writer.Write(" onclick=\"" + HttpUtility.HtmlAttributeEncode((create.Length == 0 ? "" : "if (!confirm('" + create.Replace("\\", "\\\\").Replace("'", "\\'") + "')) return false; ") + PostBack("c;" + r + ";" + r + ";" + c)) + "\"");
						writer.Write(">&nbsp;</td>");
					}
				}
				writer.Write("</tr>");
			}
		}
		#endregion
	}
}
