/*
 * PlannerMode holds the date and view settings of a WebPlanner and hands period, placement and
 * time-string work to a PlannerType strategy. That strategy is chosen by name from a static
 * registry that the static constructor fills before any instance exists. Many getters and
 * forwarding methods pass this mode to the current type, so changing PlannerType changes how the
 * stored dates are read back. The mode serializes its fields under fixed keys, which the protected
 * constructor reads again. SEDate is a start/end date pair with a typed collection, EDArrayList
 * saves and loads itself as a string through its TypeConverter, and IndexedStringCollection is a
 * StringCollection that carries an integer index.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace BRIRENEX.WebPlanner
{
	[Serializable]
	public class PlannerMode : ISerializable
	{
		private const string DefaultPlannerTypeName = "Day";
		private const int DefaultWeeksToShow = 4;
		private DateTime _currentDate;
		private DayMapType _dayMapping;
		private string _dateTimeFormat;
		private int _numberOfWeeksToShow;
		private DateTime _periodEndDate;
		private DateTime _periodStartDate;
		private PlannerType _plannerType;
		private DayOfWeek _weekStart;

		/// <summary>
		/// Registry keyed by PlannerType.Name and shared by every PlannerMode. Static field
		/// initializers run before the static constructor body, so the dictionary exists when the
		/// types are registered below.
		/// </summary>
		private static HybridDictionary _plannerTypes = new HybridDictionary();
		/// <summary>
		/// The default constructor looks up DefaultPlannerTypeName, so that lookup succeeds only if
		/// one of these registered types is named exactly that. Otherwise every new PlannerMode()
		/// throws ArgumentException.
		/// </summary>
		static PlannerMode()
		{
			RegisterPlannerType(new PlannerTypeDay());
			RegisterPlannerType(new PlannerTypeDayPeriod());
			
		}

		public PlannerMode()
		{
			_currentDate = DateTime.Now.Date;
			
			_dateTimeFormat = string.Empty;
			_dayMapping = DayMapType.MultiDay;
			_numberOfWeeksToShow = DefaultWeeksToShow;
			
			_periodStartDate = _currentDate;
			// DateTime.Now is read again here. Today gives a default period from midnight today to
			// midnight tomorrow, for example 10 May 00:00 to 11 May 00:00.
			_periodEndDate = DateTime.Now.AddDays(1).Date;

			_plannerType = FindPlannerType(DefaultPlannerTypeName);

			_weekStart = DayOfWeek.Sunday;
		}

		/// <summary>
		/// Fields are read by key, so their order here need not match GetObjectData, but every key
		/// must match. The planner type comes back as the stored object itself, not through
		/// FindPlannerType.
		/// </summary>
		protected PlannerMode(SerializationInfo info, StreamingContext context)
		{
			_currentDate = info.GetDateTime("CurrentDate");
		
			_dayMapping = (DayMapType) info.GetValue("DayMapping", typeof(DayMapType));
			_dateTimeFormat = info.GetString("DateTimeFormat");
			_numberOfWeeksToShow = info.GetInt32("NumberOfWeeksToShow");
			_periodEndDate = info.GetDateTime("PeriodEndDate");
			_periodStartDate = info.GetDateTime("PeriodStartDate");
			_plannerType = (PlannerType) info.GetValue("PlannerType", typeof(PlannerType));
			_weekStart = (DayOfWeek) info.GetValue("WeekStart", typeof(DayOfWeek));
		}

		public static HybridDictionary PlannerTypes
		{
			get
			{
				return _plannerTypes;
			}
		}

		/// <summary>
		/// A HybridDictionary built with no arguments compares keys case-sensitively. So "day" does
		/// not find a type registered as "Day", and any unregistered name throws ArgumentException.
		/// </summary>
		public static PlannerType FindPlannerType(string plannerTypeName)
		{
			if (_plannerTypes.Contains(plannerTypeName))
			{
				return (PlannerType) _plannerTypes[plannerTypeName];
			}

			throw new ArgumentException(string.Format("PlannerType '{0}' has not been registered.", plannerTypeName));
		}

		/// <summary>
		/// Names must be unique. Registering a second type with an existing name throws and leaves
		/// the first registration in place.
		/// </summary>
		public static void RegisterPlannerType(PlannerType plannerType)
		{
			if (_plannerTypes.Contains(plannerType.Name))
			{
				throw new ArgumentException(string.Format("PlannerType '{0}' has already been registered.", plannerType.Name));
			}

			_plannerTypes.Add(plannerType.Name, plannerType);
		}

		[DescriptionAttribute("The beginning date of the mode.")]
			[DefaultValueAttribute(null)]
		[NotifyParentPropertyAttribute(true)]
		public DateTime CurrentDate
		{
			get 
			{
				return _currentDate;
			}
			set
			{
				_currentDate = value;
			}
		}

		[DefaultValueAttribute("")]
		[DescriptionAttribute("The format for dates and times displayed in the WebPlanner.")]
		[NotifyParentPropertyAttribute(true)]
		public string DateTimeFormat
		{
			get 
			{
				return _dateTimeFormat;
			}
			set
			{
				_dateTimeFormat = value;
			}
		}

		[NotifyParentPropertyAttribute(true)]
			[DefaultValueAttribute(DayMapType.MultiDay)]
		[DescriptionAttribute("For Day mode, how columns are to be organized in regards to resources and dates. Note that this affects PlannerType 'Day' only.")]
		[RefreshProperties(RefreshProperties.All)]
		public DayMapType DayMapping
		{
			get 
			{
				return _dayMapping;
			}
			set
			{
				_dayMapping = value;
			}
		}

		[NotifyParentPropertyAttribute(true)]
			[DefaultValueAttribute(DefaultWeeksToShow)]
		[DescriptionAttribute("The number of weeks to show in Week mode.")]
		public int NumberOfWeeksToShow
		{
			get 
			{
				return _numberOfWeeksToShow;
			}
			set
			{
				// Zero and negative values throw and keep the previous value, so 1 is the smallest
				// accepted count.
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException("NumberOfWeeksToShow", value, "Please specify a value larger than zero.");
				}

				_numberOfWeeksToShow = value;
			}
		}

		[DescriptionAttribute("The end date of the period displayed in the WebPlanner.")]
		[DefaultValueAttribute(null)]
		[NotifyParentPropertyAttribute(true)]
		public DateTime PeriodEndDate
		{
			get 
			{
				// The stored end date is passed through the current planner type, which may adjust
				// it. A value read back can therefore differ from the one set.
				return _plannerType.PeriodEndDate(this, _periodEndDate);
			}
			set
			{
				_periodEndDate = value;
			}
		}

		[DefaultValueAttribute(null)]
		[DescriptionAttribute("The beginning of the period displayed in the WebPlanner.")]
		[NotifyParentPropertyAttribute(true)]
		public DateTime PeriodStartDate
		{
			get 
			{
				// Works the same way as PeriodEndDate: the stored start date is filtered through
				// the planner type on every read.
				return _plannerType.PeriodStartDate(this, _periodStartDate);
			}
			set
			{
				_periodStartDate = value;
			}
		}

		[RefreshProperties(RefreshProperties.All)]
		[DescriptionAttribute("Set the WebPlanner Type.")]
		[NotifyParentPropertyAttribute(true)]
		[DefaultValueAttribute(DefaultPlannerTypeName)]
		[Browsable(true)]
		public string PlannerType
		{
			get 
			{
				return _plannerType.Name;
			}
			// FindPlannerType runs before the assignment. An unknown name throws and leaves the
			// current type unchanged, and setting the same name skips the lookup.
			set
			{
				if (_plannerType.Name != value)
					_plannerType = FindPlannerType(value);
			}
		}

		/// <summary>
		/// Gives internal code the strategy object itself. The public PlannerType property exposes
		/// only its name, and this one is hidden from the designer and from designer serialization.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		internal PlannerType PlannerTypeInstance
		{
			get 
			{
				return _plannerType;
			}
		}

		[DescriptionAttribute("Indicates whether the time of day is displayed by the current planner type.")]
		[Browsable(false)]
		[NotifyParentPropertyAttribute(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValueAttribute(true)]
		public bool TimeOfDayDisplayed
		{
			get 
			{
				return _plannerType.TimeOfDayDisplayed;
			}
		}

		[DefaultValueAttribute(DayOfWeek.Sunday)]
		[NotifyParentPropertyAttribute(true)]
		[DescriptionAttribute("The first day of the week.")]
		public DayOfWeek WeekStart
		{
			get 
			{
				return _weekStart;
			}
			set
			{
				_weekStart = value;
			}
		}

		#region	Planner Type Methods
		internal string GetCaptionTimeString(WebPlanner planner, PlannerEvent plannerEvent)
		{
			// The event's SetPrecision runs first, so the planner type formats whatever values
			// that call leaves in the event.
			plannerEvent.SetPrecision();
			return _plannerType.GetCaptionTimeString(planner, plannerEvent);
		}

		/// <summary>
		/// Every method in this region forwards to the current planner type. Their results
		/// therefore change when PlannerType is switched.
		/// </summary>
		internal DateTime GetEventTime(WebPlanner planner, PlannerEvent plannerEvent, TimeBoundaries boundaryToCalculate)
		{
			return _plannerType.GetEventTime(planner, plannerEvent, boundaryToCalculate);
		}

		internal string GetItemEndTimeString(PlannerEvent item, PlannerDisplay display)
		{
			return _plannerType.GetItemEndTimeString(item, this, display);
		}

		internal string GetItemStartTimeString(PlannerEvent item, PlannerDisplay display)
		{
			return _plannerType.GetItemStartTimeString(item, this, display);
		}

		/// <summary>
		/// Explicit interface implementation, reachable only through ISerializable. The keys
		/// written here must stay in step with those read by the protected constructor.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CurrentDate", _currentDate);
			info.AddValue("DateTimeFormat", _dateTimeFormat);
			info.AddValue("DayMapping", _dayMapping);
			info.AddValue("NumberOfWeeksToShow", _numberOfWeeksToShow);
			info.AddValue("PeriodStartDate", _periodStartDate);
			info.AddValue("PeriodEndDate", _periodEndDate);
			info.AddValue("PlannerType", _plannerType);
			info.AddValue("WeekStart", _weekStart);
		}

		public TimeStrings GetTimeStrings(int index, int position, PlannerDisplay display, PlannerSideBar sideBar)
		{
			return _plannerType.GetTimeStrings(index, position, this, display, sideBar);
		}

		internal DateTime PlacementBeginPeriod(WebPlanner planner)
		{
			return _plannerType.PlacementBeginPeriod(planner);
		}

		internal DateTime PlacementEndPeriod(WebPlanner planner)
		{
			return _plannerType.PlacementEndPeriod(planner);
		}

		internal void SetEventTime(WebPlanner planner, PlannerEvent plannerEvent, TimeBoundaries boundaryToSet, DateTime timeValue)
		{
			_plannerType.SetEventTime(planner, plannerEvent, boundaryToSet, timeValue);
		}

		internal void SetPosition(WebPlanner planner, PlannerEvent item)
		{
			_plannerType.SetPosition(planner, item);
		}

		/// <summary>
		/// Passes this mode so the planner type can work from its settings rather than from a date
		/// argument.
		/// </summary>
		internal DateTime StartOfMonth()
		{
			return _plannerType.StartOfMonth(this);
		}

		internal void UpdateCaptions(WebPlanner planner)
		{
			_plannerType.SetCaptions(planner);
		}

		internal void UpdateDisplayBoundaries(WebPlanner planner)
		{
			_plannerType.UpdateDisplayBoundaries(planner);
		}

		internal int UpdateItemEndOffset(WebPlanner planner, PlannerEvent item, int itemEnd, int itemPos)
		{
			return _plannerType.UpdateItemEndOffset(planner, item, itemEnd, itemPos);
		}

		internal void UpdateItemTimes(PlannerDisplay display, PlannerEvent item)
		{
			_plannerType.UpdateItemTimes(this, display, item);
		}
		#endregion
	}

	/// <summary>
	/// Both dates default to today's date at construction. Nothing here checks that EndDate is not
	/// before StartDate.
	/// </summary>
	public class SEDate
	{
		private DateTime _startDate = System.DateTime.Today;
		private DateTime _endDate = System.DateTime.Today;

		public SEDate()
		{
		}

		public DateTime StartDate
		{
			get {return this._startDate;}
			set {this._startDate = value;}
		}
		public DateTime EndDate
		{
			get {return this._endDate;}
			set {this._endDate = value;}
		}

		public class SEDateCollection: CollectionBase
		{
			public void Add (SEDate anSEDate)
			{
				List.Add (anSEDate);
			}
			/// <summary>
			/// An out-of-range index, such as -1 or Count, is silently ignored instead of throwing.
			/// </summary>
			public void Remove (int index)
			{
				if ((index < Count) && (index >= 0))
					List.RemoveAt(index);
			}
			/// <summary>
			/// Unlike Remove, there is no range check. A bad index throws from the underlying list,
			/// and the cast fails if the stored item is not an SEDate.
			/// </summary>
			public SEDate Item (int Index)
			{
				return (SEDate) List[Index];
			}
		}
	}

	public class EDArrayList : System.Collections.ArrayList
	{
		/// <summary>
		/// An empty string returns early and leaves the list unchanged. Otherwise the string is
		/// converted into a temporary list first, so a conversion failure throws before Clear and
		/// keeps the existing contents.
		/// </summary>
		public void LoadFromString(string value)
		{
			if (value.Length<=0)
				return;
			else
			{
				System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(EDArrayList));
				EDArrayList arrTemp = (EDArrayList) converter.ConvertFromInvariantString(null, value);
				this.Clear();
				this.AddRange(arrTemp);
				return;
			}
		}

		/// <summary>
		/// The cast runs after base.Add, so a value that is not an SEDate is already in the list
		/// when InvalidCastException is thrown.
		/// </summary>
		public override int Add(object value)
		{
			int retVal = base.Add(value);
			SEDate arrValue = (SEDate) value;

			return retVal;
		}

		/// <summary>
		/// Counterpart of LoadFromString, using the same TypeConverter with invariant culture.
		/// Output from this method is meant to be fed back into LoadFromString.
		/// </summary>
		public string SaveToString()
		{
			System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(EDArrayList));
			return converter.ConvertToInvariantString(this);
		}
	} 

	#region	IndexedStringCollection Class
	public class IndexedStringCollection: StringCollection
	{
		/// <summary>
		/// Stored independently of the strings. Nothing here ties it to Count or to any position in
		/// the collection.
		/// </summary>
		private int _index;
		public int Index
		{
			get {return this._index;}
			set {this._index = value;}
		}
	}
	#endregion
}
