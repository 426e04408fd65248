namespace BRIRENEX.WebPlanner
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using Design = System.ComponentModel.Design;
	
	/// <summary>
	/// Controller class for controlling the display of a Day WebPlanner.
	/// </summary>
	/// <remarks>
	/// The controller properties are:<br/> 
	/// <b>Day planner specific properties </b><br/> 
	/// The date of the day shown in the WebPlanner.<br/> 
	/// The number of days to be displayed in the WebPlanner.<br/> 
	/// The start time of the displayed time zone.<br/> 
	/// The end time of the displayed time zone.<br/> 
	/// The start time of the active time zone.<br/> 
	/// The end time of the active time zone.<br/> 
	/// The DayMapping property specifies what mapping the Planner object should use when displaying multiple days.<br/> 
	/// </remarks>
	[ToolboxData("<{0}:DayController runat=server></{0}:DayController>")]
	[ToolboxBitmap(typeof(Controller), "Controller.bmp")]
	public class DayController: Controller, IController, ISupportInitialize
	{
		private TimeSpan _activeEndTime;
		private TimeSpan _activeStartTime;
		private DateTime _date;
		/// <summary>
		/// DayIncrement's setter enforces values above zero, but values restored from session state
		/// bypass that check.
		/// </summary>
		private int _dayIncrement;
		private DayMapType _dayMapping;
		private TimeSpan _endTime;
		private int _numberOfDays;
		private TimeSpan _startTime;

		/// <summary>
		/// Initializes a new instance of the DayController class.
		/// </summary>
		public DayController()
		{
			_dayIncrement = 1;
			_numberOfDays = 7;
		}

		/// <summary>
		/// Gets or sets the end time of the active time zone. Expressed in hours and minutes (24 hour clock).
		/// </summary>
		/// <value>A TimeSpan value representing the end time of the active time zone.</value>
		[NotifyParentProperty(true)]
		[Description("The end time of the active time zone. Expressed in hours and minutes (24 hour clock).")]
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(null)]
		public TimeSpan ActiveEndTime
		{
			get
			{
				return _activeEndTime;
			}
			set
			{
				_activeEndTime = value;
				UpdatePlanner(true);
			}
		}

		/// <summary>
		/// Gets or sets the start time of the active time zone. Expressed in hours and minutes (24 hour clock).
		/// </summary>
		/// <value>A TimeSpan value representing the start time of the active time zone.</value>
		[NotifyParentProperty(true)]
		[Description("The start time of the active time zone. Expressed in hours and minutes (24 hour clock).")]
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(null)]
		public TimeSpan ActiveStartTime
		{
			get
			{
				return _activeStartTime;
			}
			set
			{
				_activeStartTime = value;
				UpdatePlanner(true);
			}
		}

		/// <summary>
		/// Gets or sets the initial date to be displayed in the WebPlanner.
		/// </summary>
		/// <value>A DateTime value representing the initial date to be displayed in the WebPlanner.</value>
		[NotifyParentProperty(true)]
		[Description("The initial date to be displayed in the WebPlanner.")]
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(null)]
		public override DateTime Date
		{
			get
			{
				return _date;
			}
			set
			{
				// Only the date part is stored, so a value that differs only in its time of day
				// does not cause an update.
				if (_date != value.Date)
				{
					_date = value.Date;
					UpdatePlanner(true);
				}
			}
		}

		/// <summary>
		/// Specifies the default "Day Increment" of the the "Previous/Next Day" buttons.
		/// </summary>
		[DefaultValue(1)]
		public int DayIncrement
		{
			get
			{
				return _dayIncrement;
			}
			set
			{
				// The check applies even when the value is unchanged. Zero or a negative number
				// throws.
				if (value <= 0)
					throw new ArgumentOutOfRangeException("DayIncrement", value, "Please specify a value larger than zero.");
						
				_dayIncrement = value;
			}
		}

		/// <summary>
		/// Gets or sets the DayMapping property, specifying what mapping the Planner object should use when displaying multiple days.
		/// </summary>
		/// <value>A DayMapType value specifying what mapping the Planner object should use when displaying multiple days.</value>
		[DefaultValue(DayMapType.MultiDay)]
		public DayMapType DayMapping
		{
			get
			{
				return _dayMapping;
			}
			set
			{
				if (_dayMapping != value)
				{
					_dayMapping = value;
					UpdatePlanner(true);
				}
			}
		}

		/// <summary>
		/// Gets or sets the end time of the displayed time zone. Expressed in hours and minutes (24 hour clock).
		/// </summary>
		/// <value>A TimeSpan value representing the end time of the displayed time zone.</value>
		[NotifyParentProperty(true)]
		[Description("The end time of the displayed time zone. Expressed in hours and minutes (24 hour clock).")]
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(null)]
		public TimeSpan EndTime
		{
			get
			{
				return _endTime;
			}
			set
			{
				_endTime = value;
				UpdatePlanner(true);
			}
		}

		/// <summary>
		/// Gets or sets the number of days to be displayed in the WebPlanner.
		/// </summary>
		/// <value>The default value is 7.</value>
		[NotifyParentProperty(true)]
		[Description("The number of days to be displayed in the WebPlanner.")]
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(7)]
		public int NumberOfDays
		{
			get
			{
				return _numberOfDays;
			}
			set
			{
				if (_numberOfDays != value)
				{
					// Validation happens only when the value changes, so assigning the current
					// value again never throws.
					if (value <= 0)
						throw new ArgumentOutOfRangeException("NumberOfDays", value, "Please specify a value larger than zero.");

					_numberOfDays = value;
					UpdatePlanner(true);
				}
			}
		}

		/// <summary>
		/// Gets the name of the PlannerType corresponding to the controller type.
		/// </summary>
		/// <value>The PlannerTypeName property returns the fixed string "Day".</value>
		public override string PlannerTypeName
		{
			get
			{
				return "Day";
			}
		}

		/// <summary>
		/// Gets or sets the start time of the displayed time zone. Expressed in hours and minutes (24 hour clock).
		/// </summary>
		/// <value>A TimeSpan value representing the start time of the displayed time zone.</value>
		[NotifyParentProperty(true)]
		[Description("The start time of the displayed time zone. Expressed in hours and minutes (24 hour clock).")]
		[RefreshProperties(RefreshProperties.All)]
		[DefaultValue(null)]
		public TimeSpan StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				_startTime = value;
				UpdatePlanner(true);
			}
		}

		void ISupportInitialize.EndInit()
		{
			// Updates are held back while Initializing is true, so one refreshing update is done
			// here once every property has been set.
			Initializing = false;
			UpdatePlanner(true);
		}

		/// <summary>
		/// This method is called when a Controller date is navigated forward, e.g. by clicking on the next date navigation button, as specified by the controller.
		/// </summary>
		public override void Next()
		{
			// Navigation writes the field directly and keeps the time part already cleared by the
			// Date setter.
			_date = _date.AddDays(_dayIncrement);
			UpdatePlanner(true);
		}

		/// <summary>
		/// This method is called when a WebPlanner date is navigated backwards, e.g. by clicking on the previous date navigation button, as specified by the controller.
		/// </summary>
		public override void Prev()
		{
			_date = _date.AddDays(-_dayIncrement);
			UpdatePlanner(true);
		}

		/// <summary>
		/// This method updates the planner associated with the controller. Derived classes should implement this method.
		/// </summary>
		/// <param name="refreshPlanner">Flag determining whether to refresh the planner as well.</param>
		protected override void UpdatePlanner(bool refreshPlanner)
		{
			// Nothing is pushed while an update batch is open, during initialization, or with no
			// planner bound.
			if (IsUpdating || Initializing || Planner == null)
				return;

			IComponentChangeService changeService = null;
			
			// A change service is found only when the control is sited, which in practice means at
			// design time.
			if (refreshPlanner && Site != null)
			{
				// Indicate that a component change is about to occur
				changeService = (Design.IComponentChangeService)Site.GetService(typeof(Design.IComponentChangeService));
				if (changeService != null)
					changeService.OnComponentChanging(Planner, null);  // Notify change service that a change is about to occur
			}
			
			Planner.Mode.CurrentDate = _date;
			// Start and end times become planner cell positions. The end value is converted with
			// the true flag and the start value with false.
			Planner.Display.StartPosition = WebPlannerUtil.TimeSpanToCell(Planner, _startTime, false);
			Planner.Display.EndPosition = WebPlannerUtil.TimeSpanToCell(Planner, _endTime, true);
			Planner.Display.ActiveStartPosition = WebPlannerUtil.ActiveTimeSpanToCell(Planner, _activeStartTime, false);
			Planner.Display.ActiveEndPosition = WebPlannerUtil.ActiveTimeSpanToCell(Planner, _activeEndTime, true);
			Planner.Mode.DayMapping = _dayMapping;
			
			// Position count depends on the mapping. With 3 resources and 7 days, MultiDayResource
			// and MultiResourceDay both give 21 positions, grouped 3 or 7 per group.
			switch (Planner.Mode.DayMapping)
			{
				case DayMapType.MultiDay:
					Planner.PositionsPerGroup = 0;
					// A group size of zero means the positions are not grouped.
					Planner.Positions.SetCount(_numberOfDays);
					break;
				case DayMapType.MultiDayResource:
					Planner.PositionsPerGroup = Planner.Resources.Count;
					Planner.Positions.SetCount(Planner.Resources.Count * _numberOfDays);
					break;
				case DayMapType.MultiResourceDay:
					Planner.PositionsPerGroup = _numberOfDays;
					Planner.Positions.SetCount(Planner.Resources.Count * _numberOfDays);
					break;
				case DayMapType.MultiResource:
					Planner.PositionsPerGroup = 0;
					Planner.Positions.SetCount(Planner.Resources.Count);
					break;
			}

			if (changeService != null)
				changeService.OnComponentChanged(Planner, null, null, null);		// Notify change service that the change was successful
		}

		/// <summary>
		/// Loads controller properties from ViewState.
		/// </summary>
		protected void LoadFromViewState()
		{
			// The state is kept in the user's session rather than in the page's view state, so it
			// survives across pages that use the same ViewStateID.
			HttpSessionState sessionState = HttpContext.Current.Session;

			object viewStateItem = sessionState[this.ViewStateID + "Date"];
			if (viewStateItem != null)
			{
				// Only keys that are present overwrite fields, so missing entries leave the
				// current values in place.
				_date = Convert.ToDateTime(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "DayIncrement"];
			if (viewStateItem != null)
			{
				_dayIncrement = Convert.ToInt32(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "DayMapping"];
			if (viewStateItem != null)
			{
				// A direct unboxing cast is used, so the stored object must be a boxed DayMapType.
				_dayMapping = (DayMapType)viewStateItem;
			}

			viewStateItem = sessionState[this.ViewStateID + "NumberOfDays"];
			if (viewStateItem != null)
			{
				_numberOfDays = Convert.ToInt32(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "ActiveEndTime"];
			if (viewStateItem != null)
			{
				_activeEndTime = (TimeSpan)(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "ActiveStartTime"];
			if (viewStateItem != null)
			{
				_activeStartTime = (TimeSpan)(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "EndTime"];
			if (viewStateItem != null)
			{
				_endTime = (TimeSpan)(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "StartTime"];
			if (viewStateItem != null)
			{
				_startTime = (TimeSpan)(viewStateItem);
			}
		}

		/// <summary>
		/// Loads controller properties from ViewState.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);

			this.LoadFromViewState();
		}

		/// <summary>
		/// Save controller properties to ViewState.
		/// </summary>
		protected override object SaveViewState()
		{
			HttpSessionState sessionState = HttpContext.Current.Session;
			sessionState = HttpContext.Current.Session;
			sessionState[this.ViewStateID + "Date"] = _date;
			sessionState[this.ViewStateID + "DayIncrement"] = _dayIncrement;
			sessionState[this.ViewStateID + "DayMapping"] = _dayMapping;
			sessionState[this.ViewStateID + "NumberOfDays"] = _numberOfDays;
			sessionState[this.ViewStateID + "ActiveEndTime"] = _activeEndTime;
			sessionState[this.ViewStateID + "ActiveStartTime"] = _activeStartTime;
			sessionState[this.ViewStateID + "EndTime"] = _endTime;
			sessionState[this.ViewStateID + "StartTime"] = _startTime;

			return base.SaveViewState();
		}

		/// <summary>
		/// Track view state changes.
		/// </summary>
		protected override void TrackViewState()
		{
			// The session values are applied before tracking starts, so property changes made
			// later in the request override them.
			this.LoadFromViewState();// Ensure the state is properly loaded
			base.TrackViewState ()
				;
		}
	}
}
