namespace BRIRENEX.WebPlanner
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Data;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Runtime.Serialization;
	using System.Text;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.Caching;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	/// <summary>
	/// InactiveDays class used to designate which days in a week should be treated as inactive.
	/// </summary>
	[Serializable]
	public class InactiveDays : ISerializable
	{
		private bool[] _days;

		/// <summary>
		/// Index 0 is Sunday and 6 is Saturday, so a new instance treats the weekend as inactive.
		/// This matches the DefaultValue(true) on Sun and Sat.
		/// </summary>
		public InactiveDays()
		{
			this._days = new bool[DateUtil.DaysPerWeek];
			_days[0] = true;
			_days[6] = true;
		}

		/// <summary>
		/// Runs the default constructor first, so a shorter array leaves the remaining days at
		/// their defaults. For example, { false } keeps Saturday inactive. Entries beyond the
		/// seventh are ignored, and a null array throws on Length.
		/// </summary>
		public InactiveDays(bool[] dayFlags) : this()
		{
			// The loop is fixed at 7 rather than dayFlags.Length so that _days always keeps its
			// seven entries.
			for (int i = 0; i < DateUtil.DaysPerWeek; i++)
			{
				if (i < dayFlags.Length)
				{
					_days[i] = dayFlags[i];
				}
			}
		}

		/// <summary>
		/// Does not chain to this(), so the array is taken exactly as written under "Days" by
		/// GetObjectData and the weekend defaults are not applied first.
		/// </summary>
		protected InactiveDays(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			this._days = (bool[]) info.GetValue("Days", typeof(bool[]));
		}

		/// <summary>
		/// Type indexer to assist with accessing each day flag as a boolean and getting/setting any day of the week as active or inactive.
		/// </summary>
		[NotifyParentProperty(true)]
		public bool this[DayOfWeek index]
		{
			get
			{
				// The cast relies on DayOfWeek numbering Sunday as 0 through Saturday as 6, which
				// matches the slots used by Sun..Sat. A value outside 0 to 6 throws
				// IndexOutOfRangeException.
				return this._days[(int) index];
			}
			set
			{
				this._days[(int) index] = value;
			}
		}

		/// <summary>
		/// This property will return the boolean array of day flags as inctive or not 
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool[] DayFlags
		{
			get
			{
				// Returns the live array rather than a copy, so writes to its elements change this
				// instance.
				return this._days;
			}
		}

		/// <summary>
		/// This property will gain access to the sunday day of week setting directly instead of through the type variable.
		/// </summary>
		[DefaultValue(true), NotifyParentProperty(true), Description("Indicates whether Sunday is inactive.")]
		public bool Sun
		{
			get
			{
				return this._days[0];
			}
			set
			{
				this._days[0] = value;
			}
		}

		/// <summary>
		/// This property will gain access to the monday day of week setting directly instead of through the type variable.
		/// </summary>
		[Description("Indicates whether Monday is inactive."), NotifyParentProperty(true), DefaultValue(false)]
		public bool Mon
		{
			get
			{
				return this._days[1];
			}
			set
			{
				this._days[1] = value;
			}
		}

		/// <summary>
		/// This property will gain access to the tuesday day of week setting directly instead of through the type variable.
		/// </summary>
		[DefaultValue(false), NotifyParentProperty(true), Description("Indicates whether Tuesday is inactive.")]
		public bool Tue
		{
			get
			{
				return this._days[2];
			}
			set
			{
				this._days[2] = value;
			}
		}

		/// <summary>
		/// This property will gain access to the wednesday day of week setting directly instead of through the type variable.
		/// </summary>
		[DefaultValue(false), NotifyParentProperty(true), Description("Indicates whether Wednesday is inactive.")]
		public bool Wed
		{
			get
			{
				return this._days[3];
			}
			set
			{
				this._days[3] = value;
			}
		}

		/// <summary>
		/// This property will gain access to the thursday day of week setting directly instead of through the type variable.
		/// </summary>
		[NotifyParentProperty(true), Description("Indicates whether Thursday is inactive."), DefaultValue(false)]
		public bool Thu
		{
			get
			{
				return this._days[4];
			}
			set
			{
				this._days[4] = value;
			}
		}

		/// <summary>
		/// This property will gain access to the friday day of week setting directly instead of through the type variable.
		/// </summary>
		[NotifyParentProperty(true), Description("Indicates whether Friday is inactive."), DefaultValue(false)]
		public bool Fri
		{
			get
			{
				return this._days[5];
			}
			set
			{
				this._days[5] = value;
			}
		}

		/// <summary>
		/// This property will gain access to the saturday day of week setting directly instead of through the type variable.
		/// </summary>
		[DefaultValue(true), NotifyParentProperty(true), Description("Indicates whether Saturday is inactive.")]
		public bool Sat
		{
			get
			{
				return this._days[6];
			}
			set
			{
				this._days[6] = value;
			}
		}

		void ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("Days", this._days);
		}
	}
	
	/// <summary>
	/// PlannerAlerts class used to control the alerts displayed to the user when they create, move, or resize events.
	/// </summary>
	[Serializable]
	public class PlannerAlerts
	{
        /// <summary>
        /// Gets or sets the text displayed asking the user to confirm
        /// the creation of a new event.
        /// </summary>
        /// <value>The message text.</value>
        [Description("The text displayed when asking the user to confirm the creation of a new event."), NotifyParentProperty(true), DefaultValue(DefaultConfirmNewMessage)]
        public string ConfirmNewMessage
        {
            // No check is made on the value, so null or empty text is stored as given.
            get
            {
                return this._confirmNewMessage;
            }
            set
            {
                this._confirmNewMessage = value;
            }
        }
        /// <summary>
        /// Gets or sets the message displayed asking the user to confirm the moving of an event.
        /// </summary>
        /// <value>The message text.</value>
        [DefaultValue(DefaultConfirmMoveMessage), NotifyParentProperty(true), Description("The message displayed when asking the user to confirm the moving of an event.")]
        public string ConfirmMoveMessage
        {
            get
            {
                return this._confirmMoveMessage;
            }
            set
            {
                this._confirmMoveMessage = value;
            }
        }

        /// <summary>
        /// Gets or sets the message displayed asking the user to confirm the resize of an event.
        /// </summary>
        /// <value>The message text.</value>
        [Description("The message displayed when asking the user to confirm the resize of an event."), NotifyParentProperty(true), DefaultValue(DefaultConfirmResizeMessage)]
        public string ConfirmResizeMessage
        {
            get
            {
                return this._confirmResizeMessage;
            }
            set
            {
                this._confirmResizeMessage = value;
            }
        }

        /// <summary>
        /// The same constants feed the DefaultValue attributes, so the designer only persists
        /// messages that differ from "N/A". Changing a constant also changes which saved values
        /// count as the default.
        /// </summary>
        private const string DefaultConfirmNewMessage = "N/A";
        private string _confirmNewMessage = DefaultConfirmNewMessage;

        private const string DefaultConfirmMoveMessage = "N/A";
        private string _confirmMoveMessage = DefaultConfirmMoveMessage;

        private const string DefaultConfirmResizeMessage = "N/A";
        private string _confirmResizeMessage = DefaultConfirmResizeMessage;
	}
	/// <summary>
	/// PlannerCell class used to store the coordinates of a cell in a planner.
	/// </summary>
	internal class PlannerCell
	{
		private int _positionNumber;
		private int _rowNumber;

		#region " Constructors "

		/// <summary>
		/// Leaves both numbers at 0, the same as new PlannerCell(0, 0).
		/// </summary>
		public PlannerCell()
		{
		}

		public PlannerCell( int positionNumber, int rowNumber )
		{
			this._positionNumber = positionNumber;
			this._rowNumber = rowNumber;
		}

		#endregion

		#region " Properties "

		/// <summary>
		/// Property get/set access to the position for the planner cell.
		/// </summary>
		public int PositionNumber
		{
			get
			{
				return this._positionNumber;
			}
			set
			{
				this._positionNumber = value;
			}
		}

		/// <summary>
		/// Property get/set access to the row for the planner cell.
		/// </summary>
		public int RowNumber
		{
			get
			{
				return this._rowNumber;
			}
			set
			{
				this._rowNumber = value;
			}
		}

		#endregion
	}

	/// <summary>
	/// PlannerTitleStyle class used WebPlanner class to control the styles of the Title area of the WebPlanner.
	/// </summary>
	[Serializable]
	public class PlannerTitleStyle : System.Web.UI.WebControls.Style, ISerializable
	{
		private Color _backColorTo = Color.Empty;
		public PlannerTitleStyle()
		{
		}

		protected PlannerTitleStyle(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Starts from Color.Empty so the field has a known value before the stored value is
			// read.
			_backColorTo = Color.Empty;
			// Colors are written as Color.Name strings by GetObjectData, so these keys must match
			// the ones used there.
			base.BackColor = ColorSerializer.Deserialize(info, "BackColor");
			this._backColorTo = ColorSerializer.Deserialize(info, "BackColorTo");
			base.Height = (Unit) info.GetInt32("Height");
			base.Font.Bold = info.GetBoolean("FontBold");
			base.Font.Italic = info.GetBoolean("FontItalic");
			// Name is assigned before Names. In FontInfo the two are linked, with Name being the
			// first entry of Names, so the full Names list read next decides the final font list.
			base.Font.Name = info.GetString("FontName");
			base.Font.Names = (string[]) info.GetValue("FontNames", typeof(string[]));
			base.Font.Overline = info.GetBoolean("FontOverline");
			// Size is rebuilt from three entries. The unit type and value only matter when the
			// size type is AsUnit.
			UnitType fontUnitType = (UnitType) info.GetInt32("FontUnitType");
			double fontUnitValue = info.GetDouble("FontUnitValue");
			FontSize fontSizeType = (FontSize) info.GetUInt32("FontSizeType");

			// AsUnit means an explicit measurement such as 12pt. Any other FontSize value is a
			// named size, and the stored unit is ignored.
			if (fontSizeType.Equals(FontSize.AsUnit))
			{
				base.Font.Size = new FontUnit(new Unit(fontUnitValue, fontUnitType));
			}
			else
			{
				base.Font.Size = new FontUnit(fontSizeType);
			}

			base.Font.Strikeout = info.GetBoolean("FontStrikeout");
			base.Font.Underline = info.GetBoolean("FontUnderline");
		}

		/// <summary>
		/// Gets or sets the background color to which the title is transitioned when using a gradient.
		/// </summary>
		/// <value>The background color to which the title is transitioned when using a gradient.</value>
		[DefaultValue(typeof(Color), "Window"), NotifyParentProperty(true), Description("The background color to which the title is transitioned when using a gradient.")]
		public Color BackColorTo
		{
			get
			{
				return this._backColorTo;
			}
			set
			{
				this._backColorTo = value;
			}
		}

		#region " ISerializable "

		/// <summary>
		/// Gets the border color of the header panel.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), Bindable(false)]
		public Color BorderColor
		{
			// Through this type the border, CSS class and width members always return fixed empty
			// values and have no setter. None of them are written by GetObjectData.
			get
			{
				return Color.Empty;
			}
		}

		/// <summary>
		/// Gets the border width of the header panel.
		/// </summary>
		[Browsable(false), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int BorderWidth
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Gets the border style of the header panel.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), Bindable(false)]
		public BorderStyle BorderStyle
		{
			get
			{
				return BorderStyle.None;
			}
		}

		/// <summary>
		/// Gets the cascading style sheet (CSS) class rendered by the Web server for the header panel.
		/// </summary>
		[Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public string CssClass
		{
			get
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Gets the width of the header panel.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(false)]
		public int Width
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Each key written here must match the key read by the protected constructor. Renaming one
		/// on only one side breaks deserialization of stored state.
		/// </summary>
		void ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("BackColor", this.BackColor.Name);
			info.AddValue("BackColorTo", this._backColorTo.Name);
			info.AddValue("Height", this.Height.Value);
			info.AddValue("FontBold", this.Font.Bold);
			info.AddValue("FontItalic", this.Font.Italic);
			info.AddValue("FontName", this.Font.Name);
			info.AddValue("FontNames", this.Font.Names);
			info.AddValue("FontOverline", this.Font.Overline);
			info.AddValue("FontUnitType", this.Font.Size.Unit.Type, typeof(UnitType));
			info.AddValue("FontUnitValue", this.Font.Size.Unit.Value);
			info.AddValue("FontSizeType", this.Font.Size.Type, typeof(FontSize));
			info.AddValue("FontStrikeout", this.Font.Strikeout);
			info.AddValue("FontUnderline", this.Font.Underline);
		}

		#endregion
	}

	/// <summary>
	/// PlannerType abstract class used as the top level designator for different planner types and their attributes.
	/// Properties and methods in the sub classes are coded within this framework.
	/// </summary>
	[Serializable]
	[Description("The type of planner to emulate (e.g., Day, Week, Month)."), Category("Appearance")]
	public abstract class PlannerType
	{
		#region " Constants "

		/// <summary>
		/// Define a Day constant so everyone refers to this value the same.
		/// </summary>
		public const string Day = "Day";

		/// <summary>
		/// Define a DayPeriod constant so everyone refers to this value the same.
		/// </summary>
		public const string DayPeriod = "Day period";

		/// <summary>
		/// Define a HalfDayPeriod constant so everyone refers to this value the same.
		/// </summary>
		public const string HalfDayPeriod = "Half day period";

		/// <summary>
		/// Define a Month constant so everyone refers to this value the same.
		/// </summary>
		public const string Month = "Month";

		/// <summary>
		/// Define a MultiMonth constant so everyone refers to this value the same.
		/// </summary>
		public const string MultiMonth = "Multi month";

		/// <summary>
		/// Define a Timeline constant so everyone refers to this value the same.
		/// </summary>
		public const string Timeline = "Timeline";

		/// <summary>
		/// Define a Week constant so everyone refers to this value the same.
		/// </summary>
		public const string Week = "Week";

		/// <summary>
		/// Define a ActiveDay constant so everyone refers to this value the same.
		/// </summary>
		public const string ActiveDay = "Active Day";

		/// <summary>
		/// Define a DisjunctDay constant so everyone refers to this value the same.
		/// </summary>
		public const string DisjunctDay = "Disjunct Day";

		#endregion

		#region " Properties "

		/// <summary>
		/// Gets the name of the planner type.
		/// </summary>
		/// <value>Planner type.</value>
		public abstract string Name
		{
			// Expected to return one of the string constants above. Those constants are display
			// texts, so comparisons against them are case- and space-sensitive.
			get;
		}

		/// <summary>
		/// Indicates whether the time of day is displayed in the sidebar.
		/// </summary>
		/// <value>True or false indicating whether the time of day is displayed in the sidebar.</value>
		[Browsable(false)]
		public abstract bool TimeOfDayDisplayed
		{
			// When true, sidebar rows are captioned through GetTimeStrings.
			get;
		}

		#endregion

		#region " Methods "

		public abstract string GetCaptionTimeString(WebPlanner planner, PlannerEvent plannerEvent);

		public abstract DateTime GetEventTime(WebPlanner planner, PlannerEvent item, TimeBoundaries boundaryToCalculate);

		public abstract string GetItemEndTimeString(PlannerEvent item, PlannerMode mode, PlannerDisplay display);

		public abstract string GetItemStartTimeString(PlannerEvent item, PlannerMode mode, PlannerDisplay display);

		/// <summary>
		/// Gets the time strings for a row in the sidebar.
		/// </summary>
		/// <remarks>
		/// Used in cases when the time of day is displayed, which is indicated by TimeOfDayDisplayed.
		/// </remarks>
		/// <param name="index">Zero-based sidebar row index for the time.</param>
		/// <param name="position">Zero-based row position for the time.</param>
		/// <returns>Three lines for the caption of the time.</returns>
		public abstract TimeStrings GetTimeStrings(int index, int position, PlannerMode mode, PlannerDisplay display, PlannerSideBar sideBar);

		/// <summary>
		/// By default the period boundaries are the given value unchanged. Subclasses override
		/// these to widen a date to their own period.
		/// </summary>
		public virtual DateTime PeriodEndDate(PlannerMode mode, DateTime value)
		{
			return value;
		}

		/// <summary>
		/// Identity by default, mirroring PeriodEndDate.
		/// </summary>
		public virtual DateTime PeriodStartDate(PlannerMode mode, DateTime value)
		{
			return value;
		}

		public abstract DateTime PlacementBeginPeriod(WebPlanner planner);

		public abstract DateTime PlacementEndPeriod(WebPlanner planner);

		public virtual DateTime RetrievalEndDate(WebPlanner planner)
		{
			// One day is added so that the end works as an exclusive bound. If PeriodEndDate is a
			// midnight date, events during the last day of the period are still retrieved.
			return planner.Mode.PeriodEndDate.AddDays(1);
		}

		public virtual DateTime RetrievalStartDate(WebPlanner planner)
		{
			// Retrieval starts exactly at the period start, with no margin.
			return planner.Mode.PeriodStartDate;
		}

		public abstract void SetCaptions(WebPlanner planner);

		public virtual void SetPosition(WebPlanner planner, PlannerEvent item)
		{
			// Position becomes -1 when ResourceID matches no resource in planner.Resources.
			item.Position = ResourceToPosition(planner, item.ResourceID);
		}

		public abstract void SetEventTime(WebPlanner planner, PlannerEvent item, TimeBoundaries boundaryToSet, DateTime timeValue);

		/// <summary>
		/// Gets the start of the month relative to the date stored in the mode structure.
		/// </summary>
		/// <param name="mode">Mode to review</param>
		/// <returns>Start of the month.</returns>
		public virtual DateTime StartOfMonth(PlannerMode mode)
		{
			// Keeps only the year and month of CurrentDate. The result is day 1 at midnight, so
			// any time of day is dropped.
			return new DateTime(mode.CurrentDate.Year, mode.CurrentDate.Month, 1);
		}

		public abstract void UpdateDisplayBoundaries(WebPlanner planner);

		public abstract int UpdateItemEndOffset(WebPlanner planner, PlannerEvent item, int itemEnd, int itemPos);

		public abstract void UpdateItemTimes(PlannerMode mode, PlannerDisplay display, PlannerEvent item);

		/// <summary>
		/// Limits a value to a minimum and maximum.
		/// </summary>
		/// <param name="value">Value to limit.</param>
		/// <param name="minimumValue">Minimum value.</param>
		/// <param name="maximumValue">Maximum value.</param>
		/// <returns>Limited value.</returns>
		internal int Limit(int value, int minimumValue, int maximumValue)
		{
			// If minimumValue is greater than maximumValue, the second check wins and maximumValue
			// is returned. With 0 and 10, a value of 15 gives 10, -3 gives 0, and 7 stays 7.
			int result = value;

			if (value < minimumValue)
			{
				result = minimumValue;
			}

			if (value > maximumValue)
			{
				result = maximumValue;
			}

			return result;
		}

		protected int ResourceToPosition(WebPlanner planner, int resourceID)
		{
			Resource resource = null;

			// Returns the index of the first resource with a matching ID, so duplicate IDs resolve
			// to the earliest one. The result is -1 when there is no match or the list is empty.
			for (int resourceIndex = 0; resourceIndex < planner.Resources.Count; resourceIndex++)
			{
				resource = (Resource) planner.Resources[resourceIndex];

				if (resource.ResourceID == resourceID)
				{
					return resourceIndex;
				}
			}

			return -1;
		}

		#endregion
	}

	/// <summary>
	/// TimeStrings class used to the time.
	/// </summary>
	public class TimeStrings
	{
		private string _line1;
		private string _line2;
		private string _line3;

		/// <summary>
		/// Lines are stored as given, and any of them may be null.
		/// </summary>
		public TimeStrings(string line1, string line2, string line3)
		{
			this._line1 = line1;
			this._line2 = line2;
			this._line3 = line3;
		}

		/// <summary>
		/// Property get/set access to first line of time text.
		/// </summary>
		public string Line1
		{
			get
			{
				return this._line1;
			}
			set
			{
				this._line1 = value;
			}
		}

		/// <summary>
		/// Property get/set access to second line of time text.
		/// </summary>
		public string Line2
		{
			get
			{
				return this._line2;
			}
			set
			{
				this._line2 = value;
			}
		}

		/// <summary>
		/// Property get/set access to third line of time text.
		/// </summary>
		public string Line3
		{
			get
			{
				return this._line3;
			}
			set
			{
				this._line3 = value;
			}
		}
	}
}
