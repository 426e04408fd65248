/*
 * Holds the planner's time-scale layout: the displayed and active ranges in time units, the unit
 * size, a minute offset, the row height, the cell colors, the hour format and the day names. The
 * displayed range is also kept in a derived form, StartPrecision and EndPrecision, computed as
 * position × TimeUnit + Offset. The setters of StartPosition, EndPosition, Offset and TimeUnit
 * refresh these so they follow their inputs. TimeUnit silently ignores values that do not divide a
 * day evenly. Serialization writes every field, including the derived precisions, under fixed keys
 * that the protected constructor reads back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Runtime.Serialization;

namespace BRIRENEX.WebPlanner 
{
    /// <summary>
    /// The display settings of the planner's time scale.
    /// </summary>
    [Serializable()]
    public class PlannerDisplay : ISerializable
	{

		#region Defines

        /// <summary>
        /// With the default TimeUnit of 30 and Offset of 0, the default start and end positions of
        /// 14 and 46 give precisions of 420 and 1380.
        /// </summary>
        private const int DefaultActiveEndPosition		=	(8 + 20);
        private const int DefaultActiveStartPosition	=	(8 - 4);
        private const int DefaultEndPosition			=	(8 + 38);
        private const int DefaultOffset					=	0;
        private const int DefaultRowHeight				=	24;
        private const int DefaultStartPosition			=	(8 + 6);
        private const int DefaultTimeUnit				=	30;
        #endregion Defines

        #region Member variables

        /// <summary>
        /// Created only in the parameterless constructor or taken from the serialized data, because
        /// no setter replaces it.
        /// </summary>
        private DayNames	_dayNames;
        /// <summary>
        /// Derived values that are never set directly. Only CalcStartPrecision, CalcEndPrecision or
        /// the deserialization constructor write them.
        /// </summary>
        private int			_endPrecision;
        private int			_startPrecision;
        private int			_activeEndPosition		= DefaultActiveEndPosition;
        private int			_activeStartPosition	= DefaultActiveStartPosition;
        private Color		_colorActive			= Color.White;
		private Color		_colorInactive			= Color.Silver;
		private int			_endPosition			= DefaultEndPosition;
		private HourFormatType	_hourFormat			= HourFormatType.AMPM0;
		private int			_offset					= DefaultOffset;
		private int			_startPosition			= DefaultStartPosition;
		private int			_rowHeight				= DefaultRowHeight;
		private int			_timeUnit				= DefaultTimeUnit;
        #endregion Member variables

        #region Constructor

        /// <summary>
        /// Field initializers have already run before this body, so the two Calc calls use the
        /// default positions, unit and offset. Without these calls, both precisions would stay 0.
        /// </summary>
        public PlannerDisplay() 
        {
			_dayNames		= new DayNames ();
			CalcStartPrecision ();
			CalcEndPrecision ();
		}

        /// <summary>
        /// Reads every key written by GetObjectData. The precisions are taken as stored rather than
        /// recomputed, so they match the positions only if they were consistent when written.
        /// "ColorInActive" must keep its exact spelling to match the writer.
        /// </summary>
        protected PlannerDisplay (SerializationInfo info, 
            StreamingContext context)
        {
            _activeEndPosition = info.GetInt32 ("ActiveEndPosition");
            _activeStartPosition = info.GetInt32 ("ActiveStartPosition");
            _colorActive = ColorSerializer.Deserialize (info, "ColorActive");
            _colorInactive = ColorSerializer.Deserialize (info, "ColorInActive");
            // GetValue returns object, so this cast requires the stored entry to be a DayNames.
            _dayNames = (DayNames)info.GetValue ("DayNames", typeof (DayNames));
            _endPosition = info.GetInt32 ("EndPosition");
            _endPrecision = info.GetInt32 ("EndPrecision");
            _hourFormat = (HourFormatType) info.GetValue ("HourFormat",   
                                            typeof (HourFormatType));
            _offset = info.GetInt32 ("Offset");
            _startPosition = info.GetInt32 ("StartPosition");
            _startPrecision = info.GetInt32 ("StartPrecision");
            _rowHeight = info.GetInt32 ("RowHeight");
            _timeUnit = info.GetInt32 ("TimeUnit");
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// The end position of the active time zone.
        /// </summary>
		[NotifyParentProperty (true),
        DefaultValue (DefaultActiveEndPosition),
        RefreshProperties (RefreshProperties.All),
        Description ("The end position of the active time zone.")]
        public int ActiveEndPosition
		{
			get
			{
				return this._activeEndPosition;
			}

			// The active range has no derived precision, so nothing is recalculated here. No check
			// ties this value to StartPosition or EndPosition.
			set
			{
				this._activeEndPosition = value;
			}
		}

        /// <summary>
        /// Indicates the start position of the active time zone.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (DefaultActiveStartPosition),
        RefreshProperties (RefreshProperties.All),
        Description ("The start position of the active time zone.")]
        public int ActiveStartPosition
		{
			get
			{
				return this._activeStartPosition;
			}

			set
			{
				this._activeStartPosition = value;
			}
		}

        /// <summary>
        /// This is the color used for cells within the active time zone.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (typeof(Color), "White"),
        Description ("The color used for cells in the active zone.")]
		public Color ColorActive
		{
			get
			{
				return this._colorActive;
			}

			set
			{
				this._colorActive = value;
			}
		}

        /// <summary>
        /// This is the color used for cells within the inactive time zone.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (typeof(Color), "Silver"),
        Description ("The color used for cells in the inactive zone.")]
		public Color ColorInactive
		{
			get
			{
				return this._colorInactive;
			}

			set
			{
				this._colorInactive = value;
			}
		}

        /// <summary>
        /// The names of the days of the week.
        /// PersistenceMode.InnerProperty is critical to ensure that the week day names are
        /// persisted when this control is in a template-based control.
        /// </summary>
        [Category ("Appearance"),
        DesignerSerializationVisibility (DesignerSerializationVisibility.Content),
        PersistenceMode (PersistenceMode.InnerProperty),
        Bindable (true), 
        Description ("The names of the days of the week."),
        NotifyParentProperty (true)]
        public DayNames DayNames 
        {
            // Getter only, so callers and the designer modify the existing DayNames instance
            // instead of assigning a new one. This is why its content, not the reference, is
            // serialized.
            get 
            {
                return this._dayNames;
            }
        }


        /// <summary>
        /// The end of the displayed time zone. This is expressed in time units.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (DefaultEndPosition),
        RefreshProperties (RefreshProperties.All),
        Description ("The end of the displayed time zone. This is expressed in time units.")]
 		public int EndPosition
		{
			get
			{
				return this._endPosition;
			}

			// Only the end precision depends on this field, so the start precision is left as it
			// is. For example, EndPosition 40 with TimeUnit 30 and Offset 15 gives 40 × 30 + 15 =
			// 1215.
			set
			{
				this._endPosition = value;
				CalcEndPrecision ();
			}
		}

		/// <summary>
		/// Hidden from designer serialization because it is derived from EndPosition, TimeUnit and
		/// Offset, which the setters turn back into this value.
		/// </summary>
		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		internal int EndPrecision
		{
			get
			{
				return this._endPrecision;
			}
		}

        /// <summary>
        /// The format used for hours in the left sidebar.
        /// </summary>
        [NotifyParentProperty (true), 
        Category ("Appearance"), 
        Description ("Indicates how hours are to be formatted in the sidebar."),
        DefaultValue (HourFormatType.AMPM0)]
        public HourFormatType HourFormat 
        {
            get 
            {
                return this._hourFormat;
            }
            set 
            {
                this._hourFormat = value;
            }
        }

        /// <summary>
        /// The number of minutes by which each cell is to be offset.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (DefaultOffset),
        RefreshProperties (RefreshProperties.All),
        Description ("The number of minutes by which each cell is to be offset.")]
		public int Offset
		{
			get
			{
				return this._offset;
			}

			// Offset is added to both precisions, so both are recalculated. For example, with the
			// default positions and unit, moving Offset from 0 to 15 turns the start precision 420
			// into 435 and the end precision 1380 into 1395.
			set
			{
				this._offset = value;
				CalcEndPrecision ();
				CalcStartPrecision ();
			}
		}

        /// <summary>
        /// For a vertical timescale, this indicates the height of the row.
        /// For a horizontal timescale, this indicates the column width.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (DefaultRowHeight),
        Description ("For vertical timescales, the height of the row in pixels. For horizontal timescales, the column width.")]
		public int RowHeight
		{
			get
			{
				return this._rowHeight;
			}

			set
			{
				this._rowHeight = value;
			}
		}

        /// <summary>
        /// The start of the displayed time zone. This is expressed in time units.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (DefaultStartPosition),
        RefreshProperties (RefreshProperties.All),
        Description ("The start of the displayed time zone. This is expressed in time units.")]
		public int StartPosition
		{
			get
			{
				return this._startPosition;
			}

			set
			{
				this._startPosition = value;
				CalcStartPrecision ();
			}
		}

		[DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
		internal int StartPrecision
		{
			get
			{
				return this._startPrecision;
			}
		}

        /// <summary>
        /// The size of the scheduling unit. The whole number
        /// of units must divide evenly into 1440.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (DefaultTimeUnit), 
        RefreshProperties (RefreshProperties.All),
        Description ("For Day mode, the time in minutes represented by one cell. For other modes, this may be expressed in days.")]
		public int TimeUnit
		{
			get
			{
				return this._timeUnit;
			}

			set
			{
				// d ends at 0 only for an accepted unit: 0 itself, a value above MinutesInaDay
				// that is a whole multiple of it, or a value no larger than MinutesInaDay that
				// divides it exactly. With a 1440-minute day, 30 gives 1440 % 30 = 0 and is kept,
				// 2880 gives 2880 % 1440 = 0 and is kept, and 7 leaves remainder 5, so the
				// assignment is ignored without any error.
				int d = value;

				switch(d)
				{
					// Zero is handled separately so that the modulo below never divides by zero.
					case 0:
						break;
					default:
						if (d > DateUtil.MinutesInaDay)
						{
							d = d % DateUtil.MinutesInaDay;
						}
						else
						{
							d = DateUtil.MinutesInaDay % d;
						}
						break;
				}

				// A rejected value leaves the old unit and both precisions unchanged. An accepted
				// value triggers recalculation because both precisions scale with the unit.
				if (d == 0)
				{
					this._timeUnit = value;
					CalcEndPrecision ();
					CalcStartPrecision ();
				}
			}
		}
        #endregion Properties

        #region ISerializable implementation

        void ISerializable.GetObjectData (SerializationInfo info, 
            StreamingContext context)
        {
            // These key names must match the reads in the protected constructor exactly.
            info.AddValue ("ActiveEndPosition",   _activeEndPosition);
            info.AddValue ("ActiveStartPosition", _activeStartPosition);
            // Colors are written by Name, so only that string reaches ColorSerializer.Deserialize
            // when read.
            info.AddValue ("ColorActive",         _colorActive.Name);
            info.AddValue ("ColorInActive",       _colorInactive.Name);
            info.AddValue ("DayNames",            _dayNames);
            info.AddValue ("EndPosition",         _endPosition);
            // The derived precisions are written too, and the constructor restores them directly
            // instead of recomputing them.
            info.AddValue ("EndPrecision",        _endPrecision);
            info.AddValue ("HourFormat",          _hourFormat);
            info.AddValue ("Offset",              _offset);
            info.AddValue ("StartPosition",       _startPosition);
            info.AddValue ("StartPrecision",      _startPrecision);
            info.AddValue ("RowHeight",           _rowHeight);
            info.AddValue ("TimeUnit",            _timeUnit);
        }
        #endregion ISerializable implementation

        #region Methods

        /// <summary>
        /// Returns the number of time units in the displayed range, for example 46 − 14 = 32 with
        /// the defaults. TimeUnit and Offset do not affect the result, and it is negative if
        /// EndPosition is below StartPosition.
        /// </summary>
        public int RowCount(WebPlanner planner)
		{
			return _endPosition - _startPosition;
		}

        private void CalcEndPrecision ()
        {
            // Converts the end position from time units into an absolute count, for example 46 ×
            // 30 + 0 = 1380. For very large positions or units, the int product wraps silently in
            // an unchecked context.
            this._endPrecision = this._endPosition  * this._timeUnit + this._offset;
        }

        private void CalcStartPrecision ()
        {
            // Uses the same formula for the start, giving 14 × 30 + 0 = 420 by default. Offset
            // shifts both ends equally, so EndPrecision − StartPrecision always equals
            // (EndPosition − StartPosition) × TimeUnit.
            this._startPrecision = this._startPosition * this._timeUnit + this._offset;
        }

        #endregion Methods
    }
}
