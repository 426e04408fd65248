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
	/// Controller class for controlling the display of a Day Period WebPlanner.
	/// </summary>
	[ToolboxData("<{0}:DayPeriodController runat=server></{0}:DayPeriodController>")]
	[ToolboxBitmap(typeof(Controller), "Controller.bmp")]
	public class DayPeriodController: Controller, IController, ISupportInitialize
	{
		private int _dayIncrement;
		private DateTime _endDate;
		private int _numberOfDays;
		private DateTime _startDate;

		/// <summary>
		/// Initializes a new instance of the DayPeriodController class.
		/// </summary>
		public DayPeriodController()
		{
			// The defaults describe a 14-day span moving 7 days per step, ending 13 days after
			// today.
			_dayIncrement = 7;
			_numberOfDays = 14;
			_startDate = DateTime.Now.Date;
			// EndDate is always StartDate plus NumberOfDays minus 1. For a start of day 1 with 14
			// days, the end is day 14.
			_endDate = _startDate.AddDays(_numberOfDays - 1);
		}

		/// <summary>
		/// Gets or sets the initial date to be displayed in the WebPlanner.
		/// </summary>
		/// <value>A DateTime value representing the initial date to be displayed in the WebPlanner.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public override DateTime Date
		{
			get
			{
				return _startDate;
			}
			set
			{
				// Date is the start of the period.
				this.StartDate = value.Date;
			}
		}
		
		/// <summary>
		/// Specifies the default "Day Increment" value of the "Previous/Next Day" buttons".
		/// </summary>
		[DefaultValue(7)]
		public int DayIncrement
		{
			get
			{
				return _dayIncrement;
			}
			set
			{
				// Unlike NumberOfDays, no range check is made here, so zero or a negative value is
				// accepted.
				_dayIncrement = value;
			}
		}

		/// <summary>
		/// Specifies the end date of the displayed period.
		/// </summary>
		[DefaultValue(null)]
		public DateTime EndDate
		{
			get
			{
				return _endDate;
			}
			set
			{
				if (_endDate != value.Date)
				{
					// An end date before the start is silently ignored. The comparison uses the
					// full value, but the date part is stored.
					if (value < _startDate)
						return;

					_endDate = value.Date;
					TimeSpan span = _endDate - _startDate;
					// Both dates count. A start of the 1st and an end of the 10th give 10 days.
					_numberOfDays = span.Days + 1;
					UpdatePlanner(true);
				}
			}
		}

		/// <summary>
		/// Get or sets the number of days of the displayed period.
		/// </summary>
		[DefaultValue(14)]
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
					if (value <= 0)
						throw new ArgumentOutOfRangeException("NumberOfDays", value, "Please specify a value larger than zero.");

					_numberOfDays = value;
					// The start date stays fixed and the end date moves to match the new length.
					_endDate = _startDate.AddDays(_numberOfDays - 1);
					UpdatePlanner(true);
				}
			}
		}


		/// <summary>
		/// Gets the name of the PlannerType corresponding to the controller type.
		/// </summary>
		/// <value>The PlannerTypeName property returns the fixed string "Day period".</value>
		public override string PlannerTypeName
		{
			get
			{
				return "Day period";
			}
		}


		/// <summary>
		/// Specifies the start date of the displayed period.
		/// </summary>
		[DefaultValue(null)]
		public DateTime StartDate
		{
			get
			{
				return _startDate;
			}
			set
			{
				if (_startDate != value.Date)
				{
					_startDate = value.Date;
					// The length is kept, so the end date follows the start date.
					_endDate = _startDate.AddDays(_numberOfDays - 1);
					UpdatePlanner(true);
				}
			}
		}

		/// <summary>
		/// This method is called when a Controller date is navigated forward, e.g. by clicking on the next date navigation button, as specified by the controller.
		/// </summary>
		public override void Next()
		{
			_startDate = _startDate.AddDays(_dayIncrement);
			// Both bounds shift by the same amount, so the number of days stays the same.
			_endDate = _endDate.AddDays(_dayIncrement);
			UpdatePlanner(true);
		}

		/// <summary>
		/// This method is called when a WebPlanner date is navigated backwards, e.g. by clicking on the previous date navigation button, as specified by the controller.
		/// </summary>
		public override void Prev()
		{
			_startDate = _startDate.AddDays(-_dayIncrement);
			_endDate = _endDate.AddDays(-_dayIncrement);
			UpdatePlanner(true);
		}
		

		/// <summary>
		/// This method updates the planner associated with the controller. Derived classes should implement this method.
		/// </summary>
		/// <param name="refreshPlanner">Flag determining whether to refresh the planner as well.</param>
		protected override void UpdatePlanner(bool refreshPlanner)
		{
			if (IsUpdating || Initializing || Planner == null)
				return;

			IComponentChangeService changeService = null;
			
			if (refreshPlanner && Site != null)
			{
				// Indicate that a component change is about to occur
				changeService = (Design.IComponentChangeService)Site.GetService(typeof(Design.IComponentChangeService));
				if (changeService != null)
					changeService.OnComponentChanging(Planner, null);  // Notify change service that a change is about to occur
			}

			// Restored or inconsistent dates are repaired by recomputing the end date from the
			// start date and the length.
			if (_endDate < _startDate)
				_endDate = _startDate.AddDays(_numberOfDays - 1);

			Planner.Mode.PeriodStartDate = _startDate;
			Planner.Mode.PeriodEndDate = _endDate;
			Planner.Display.StartPosition = 0;
			// Positions run from 0 to NumberOfDays, one position per day in the period.
			Planner.Display.EndPosition = _numberOfDays;
			
			if (changeService != null)
				changeService.OnComponentChanged(Planner, null, null, null);		// Notify change service that the change was successful
		}

		/// <summary>
		/// Loads controller properties from ViewState.
		/// </summary>
		protected void LoadFromViewState()
		{
			HttpSessionState sessionState = HttpContext.Current.Session;

			object viewStateItem = sessionState[this.ViewStateID + "DayIncrement"];
			if (viewStateItem != null)
			{
				_dayIncrement = Convert.ToInt32(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "EndDate"];
			if (viewStateItem != null)
			{
				_endDate = Convert.ToDateTime(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "NumberOfDays"];
			if (viewStateItem != null)
			{
				_numberOfDays = Convert.ToInt32(viewStateItem);
			}

			viewStateItem = sessionState[this.ViewStateID + "StartDate"];
			if (viewStateItem != null)
			{
				// No consistency check is made on load. UpdatePlanner repairs only an end date
				// that comes before the start date.
				_startDate = Convert.ToDateTime(viewStateItem);
			}
		}

		/// <summary>
		/// Loads controller properties from ViewState.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);

			LoadFromViewState();
		}
		
		/// <summary>
		/// Save controller properties to ViewState.
		/// </summary>
		protected override object SaveViewState()
		{
			HttpSessionState sessionState = HttpContext.Current.Session;
			sessionState = HttpContext.Current.Session;
			sessionState[this.ViewStateID + "DayIncrement"] = _dayIncrement;
			sessionState[this.ViewStateID + "EndDate"] = _endDate;
			sessionState[this.ViewStateID + "NumberOfDays"] = _numberOfDays;
			sessionState[this.ViewStateID + "StartDate"] = _startDate;

			return base.SaveViewState();
		}

		/// <summary>
		/// Track view state changes.
		/// </summary>
		protected override void TrackViewState()
		{
			this.LoadFromViewState();	// Ensure the state is properly loaded
			base.TrackViewState ();
		}
	}
}
