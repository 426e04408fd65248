/*
 * Holds one planner item's display settings (cell range, position, fixed flags, caption, text,
 * visibility, resource IDs, recurrence values) and its start and end times. Time, position and
 * precision work is handed to the owning IPlanner whenever the owner reports the matching Features
 * flag; otherwise the stored fields are used as they are. The owner must be assigned before any
 * time, position or precision call, because each of those paths goes through CheckOwner, which
 * throws when it is null. Persistence uses ISerializable, and GetObjectData and the protected
 * constructor use the same entry names.
 */
namespace BRIRENEX.WebPlanner
{
	#region Using's

	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Runtime.Serialization;
	using System.Web.UI;
	using System.Web.UI.Design;

	#endregion

	[Serializable()]
	public class PlannerEvent : ICloneable, ISerializable
	{
	    #region Private Fields

	    private bool _autoHeaderPositioning = true;
	    /// <summary>
	    /// Internal and not written by GetObjectData, so a deserialized event starts again at 0;
	    /// the same holds for _endExt, _changed, _conflicts and _conflictPos.
	    /// </summary>
	    internal int _beginExt=0;
	    private int _beginOffset;
	    private int _beginPrecision;
	    private PlannerEventCaption _caption=new PlannerEventCaption();
		internal bool _changed=false;
		internal int _endExt=0;
		private int _endOffset;
		private int _endPrecision;
	    private bool _fixedPosition=false;
	    private bool _fixedSize=false;
	    private bool _fixedTime=false;
	    private bool _inHeader=false;
	    /// <summary>
	    /// The initial values 5 and 10 match the DefaultValue attributes on BeginCell and EndCell.
	    /// </summary>
	    private int _beginCell=5;
	    private int _endCell=10;
	    private string _key=string.Empty;
	    private int _position=0;
        private int _resourceID=0;
		private int _resourceID2=0;
		private int _conflictPos;
		private int _conflicts;
		/// <summary>
		/// A cache that GetItemEndTime overwrites whenever the owner calculates event times, so
		/// reading EndTime can change it.
		/// </summary>
		private DateTime _endTime;
		/// <summary>
		/// Written by the EndTime setter, and by SetItemEndTime when the owner does not calculate
		/// times; it is separate from _endTime.
		/// </summary>
		internal DateTime _plannerEndTime;
		internal DateTime _plannerStartTime;
		private IPlanner _owner;
		private DateTime _startTime;
        private string _text = string.Empty;
        private string _mouseover = string.Empty;
        private bool _visible = true;
	    /// <summary>
	    /// Set by internal code only and not serialized; CanBeDisplayed requires both this flag and
	    /// _visible.
	    /// </summary>
	    private bool _visibleInternal = true;
        private string _recurrency=string.Empty;
		private DateTime _recurrencyStartTimeFirst;
		private DateTime _recurrencyEndTimeFirst;

		#endregion

		#region Constructors

		public PlannerEvent() {
        }

		public PlannerEvent(IPlanner owner) {
			_owner = owner;
		}

		/// <summary>
		/// Reads back each entry by the name GetObjectData wrote, so the two lists must stay in
		/// step. Fields that are not stored, such as _owner, _recurrency and _visibleInternal, keep
		/// their initializers, which means time calls throw until Owner is assigned again.
		/// </summary>
		protected PlannerEvent(SerializationInfo info, StreamingContext context) {
			_autoHeaderPositioning = info.GetBoolean("AutoHeaderPositioning");
			_beginOffset = info.GetInt32("BeginOffset");
			_beginPrecision = info.GetInt32("BeginPrecision");
			// The caption is rebuilt through PlannerEventCaption's own serialization constructor.
			_caption = (PlannerEventCaption)info.GetValue("Caption", typeof(PlannerEventCaption));
			_endOffset = info.GetInt32("EndOffset");
			_endPrecision = info.GetInt32("EndPrecision");
			_endTime = info.GetDateTime("EndTime");
			_fixedPosition = info.GetBoolean("FixedPosition");
			_fixedSize = info.GetBoolean("FixedSize");
			_fixedTime = info.GetBoolean("FixedTime");
			_inHeader = info.GetBoolean("InHeader");
			_beginCell = info.GetInt32("BeginCell");
			_endCell = info.GetInt32("EndCell");
			_key = info.GetString("Key");
			_position = info.GetInt32("Position");
			_plannerEndTime = info.GetDateTime("PlannerEndTime");
			_plannerStartTime = info.GetDateTime("PlannerStartTime");
			_recurrencyEndTimeFirst = info.GetDateTime("RecurrencyEndTimeFirst");
			_recurrencyStartTimeFirst = info.GetDateTime("RecurrencyStartTimeFirst");
			_resourceID = info.GetInt32("ResourceID");
			_resourceID2 = info.GetInt32("ResourceID2");
			_startTime = info.GetDateTime("StartTime");
			_text = info.GetString("Text");
            _mouseover = info.GetString("MouseOver");
			_visible = info.GetBoolean("Visible");
		}

		#endregion

		#region Public Properties

        [
		NotifyParentProperty(true),
		Description("Indicates whether the PlannerEvent may be placed in the header if necessary."),
		BrowsableAttribute(true),
		DefaultValue(true)
		]
		public bool AutoHeaderPositioning {
			get { return _autoHeaderPositioning ; }
			set { _autoHeaderPositioning = value; }
		}

		[
		DefaultValue(5),
		Description("The index of the cell at which the PlannerEvent is to start its display."),
		NotifyParentProperty(true)
		]
		public int BeginCell {
			get { return _beginCell; }
			set { _beginCell = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		internal int BeginExt {
			get { return _beginExt; }
			set { _beginExt = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal int BeginOffset {
			get { return _beginOffset; }
			set { _beginOffset = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal int BeginPrecision {
			get { return _beginPrecision; }
			set { _beginPrecision = value; }
		}

		/// <summary>
		/// Returns the PlannerEvent's Caption property.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Description("The PlannerEvent's caption."),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
        public PlannerEventCaption Caption
        {
			get { return _caption; }
			set { _caption = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool Changed {
			get { return _changed; }
			set { _changed = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		internal int Conflicts {
			get { return _conflicts; }
			set { _conflicts = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		internal int ConflictPos {
			get { return _conflictPos; }
			set { _conflictPos = value; }
		}

		[
		DefaultValue(10),
		Description("The index of the cell at which the PlannerEvent is to end its display."),
		NotifyParentProperty(true)
		]
		public int EndCell {
			get { return _endCell; }
			set { _endCell = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		internal int EndExt {
			get { return _endExt; }
			set { _endExt = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal int EndOffset {
			get { return _endOffset; }
			set { _endOffset = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal int EndPrecision {
			get { return _endPrecision; }
			set { _endPrecision = value; }
		}

		/// <summary>
		/// Returns the PlannerEvent's EndTime property.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Description("The end time of the PlannerEvent.")
		]
		public DateTime EndTime {
			// Reading this is not a plain field read: it requires an owner and may run
			// SetPrecision and an owner calculation. The setter writes both _endTime and
			// _plannerEndTime without consulting the owner.
			get { return GetItemEndTime(); }
			set {
				_endTime=value;
				_plannerEndTime=value;
			}
		}

		[
		NotifyParentProperty(true),
		DefaultValue(false),
		Description("Indicates whether the PlannerEvent may be moved to another position.")
		]
		public bool FixedPosition {
			get { return _fixedPosition; }
			set { _fixedPosition = value; }
		}

		[
		NotifyParentProperty(true),
		DefaultValue(false),
		Description("Indicates whether the PlannerEvent may be resized.")
		]
		public bool FixedSize {
			get { return _fixedSize; }
			set { _fixedSize = value; }
		}

		[
		NotifyParentProperty(true),
		DefaultValue(false),
		Description("Indicates whether the PlannerEvent may be moved to another time slot.")
		]
		public bool FixedTime {
			get { return _fixedTime; }
			set { _fixedTime = value; }
		}

		[
		NotifyParentProperty(true),
		DefaultValue(false),
		Description("Indicates whether the PlannerEvent is displayed in the header of its corresponding position.")
		]
		public bool InHeader {
			get { return _inHeader; }
			set { _inHeader = value; }
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Key {
			get { return _key; }
			set { _key = value; }
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IPlanner Owner {
			get { return _owner; }
			set { this._owner = value; }
		}

        [
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public DateTime PlannerEndTime
        {
            get { return _plannerEndTime; }
            set { _plannerEndTime = value; }
        }

        [
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public DateTime PlannerStartTime
        {
            get { return _plannerStartTime; }
            set { _plannerStartTime = value; }
        }

		[Browsable(false),
		NotifyParentProperty(true),
		DefaultValue(0)]
		public int Position {
			get { return _position; }
			set { _position = value; }
		}

		[Browsable(false),
        DefaultValue("")]
		public string Recurrency {
			get { return _recurrency; }
			set { _recurrency = value;}
		}

		[Browsable(false),
        DefaultValue(null)]
		public DateTime RecurrencyStartTimeFirst {
			get { return _recurrencyStartTimeFirst; }
			set { _recurrencyStartTimeFirst = value;}
		}

		[Browsable(false),
        DefaultValue(null)]
		public DateTime RecurrencyEndTimeFirst {
			get { return _recurrencyEndTimeFirst; }
			set { _recurrencyEndTimeFirst = value;}
		}

		/// <summary>
		/// Returns the PlannerEvent's ResourceID property.
		/// </summary>
		[
		DefaultValue(0),
		NotifyParentProperty(true),
		Description("The ID of the Resource with which the PlannerEvent is associated.")
		]
		public int ResourceID {
			get { return _resourceID; }
			set { _resourceID = value; }
		}

		/// <summary>
		/// Returns the PlannerEvent's ResourceID2 property.
		/// </summary>
		[
		DefaultValue(0),
		NotifyParentProperty(true),
		Description("The ID of the Resource with which the PlannerEvent is associated.")
		]
		public int ResourceID2 {
			get { return _resourceID2; }
			set { _resourceID2 = value; }
		}

		/// <summary>
		/// Returns the PlannerEvent's StartTime property.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false),
		Description("The start time of the PlannerEvent.")
		]
		public DateTime StartTime {
			// Like EndTime, the getter goes through the owner when it calculates times, but unlike
			// the end path it does not run SetPrecision first.
			get { return GetItemStartTime(); }
			set {
				_startTime=value;
				_plannerStartTime=value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string Subject {
			// An alias for Caption.Text, so setting either one changes both.
			get { return _caption.Text; }
			set { _caption.Text = value; }
		}

		/// <summary>
		/// Gets and Sets the Text property.
		/// </summary>
		[NotifyParentProperty(true),
		DefaultValue(false),
		Description("Sets the text for the event.")
		]
		public string Text {
			get { return _text; }
			set { _text = value; }
		}
        [NotifyParentProperty(true),
		DefaultValue(false),
		Description("Sets the mouseover event.")
		]
		public string MouseOver {
			get { return _mouseover; }
			set { _mouseover = value; }
		}
		[
		NotifyParentProperty(true),
		DefaultValue(true),
		Description("Indicates whether the PlannerEvent is visible in the WebPlanner.")
		]
		public bool Visible {
			get { return _visible ; }
			set { _visible = value; }
		}

	    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	    internal bool VisibleInternal {
			get { return _visibleInternal ; }
			set { _visibleInternal = value; }
		}

		#endregion

		#region Private/Internal Methods

		/// <summary>
		/// With CalculateEventTimes on, precision is refreshed before the owner computes the end
		/// time, and the result replaces _endTime. With the feature off, the last stored _endTime
		/// is returned unchanged.
		/// </summary>
		protected internal DateTime GetItemEndTime()
		{
		    CheckOwner();
		    if (Owner.HasFeature(Features.CalculateEventTimes))
		    {
		        SetPrecision();
		        _endTime = Owner.GetEventTime(this, TimeBoundaries.End);
		        return _endTime;
		    }
		    return _endTime;
        }

        /// <summary>
        /// Asks the owner for the start boundary when it calculates times and caches the result in
        /// _startTime; otherwise it returns _startTime.
        /// </summary>
        protected internal DateTime GetItemStartTime()
		{
		    CheckOwner();
		    if (Owner.HasFeature(Features.CalculateEventTimes))
		    {
		        _startTime = Owner.GetEventTime(this, TimeBoundaries.Start);
		        return _startTime;
		    }
		    return _startTime;
        }

		/// <summary>
		/// When the owner calculates times, the value goes only to Owner.SetEventTime and neither
		/// local field is touched here. Otherwise it lands in _plannerEndTime, leaving _endTime as
		/// it was.
		/// </summary>
		internal void SetItemEndTime(DateTime value)
		{
			this.CheckOwner();
		    if (Owner.HasFeature(Features.CalculateEventTimes))
		    {
		        Owner.SetEventTime(this, TimeBoundaries.End, value);
		        return;
		    }
		    _plannerEndTime = value;
        }

		/// <summary>
		/// The start-side counterpart of SetItemEndTime: the value goes to the owner, or else into
		/// _plannerStartTime.
		/// </summary>
		internal void SetItemStartTime(DateTime value)
		{
			this.CheckOwner();
		    if (Owner.HasFeature(Features.CalculateEventTimes))
		    {
		        Owner.SetEventTime(this, TimeBoundaries.Start, value);
		        return;
		    }
		    _plannerStartTime = value;
        }

		/// <summary>
		/// The owner assigns Position. A negative result hides the event by clearing _visible, and
		/// nothing in this method sets it back to true, so a later non-negative position leaves it
		/// hidden.
		/// </summary>
		internal void SetPosition()
		{
			this.CheckOwner();
			if (this.Owner.HasFeature(Features.Positions))
			{
				this.Owner.SetPosition(this);
				if (this.Position<0)
					this._visible=false;
			}
		}

		/// <summary>
		/// Does nothing unless the owner has CalculateEventPrecision; the owner then sets the
		/// precision values on this event.
		/// </summary>
		internal void SetPrecision()
		{
			this.CheckOwner();
			if (this.Owner.HasFeature(Features.CalculateEventPrecision))
			{
				this.Owner.SetPrecision(this);
			}
		}

		/// <summary>
		/// Runs only when both stored times differ from DateTime(0), the zero-tick value that unset
		/// DateTime fields hold. An event without both times is therefore skipped entirely. The
		/// order is start, end, position, then precision.
		/// </summary>
		public void UpdateTimes()
		{
			if (DateTime.Compare(_startTime,new DateTime(0)) !=0 && DateTime.Compare(_endTime,new DateTime(0)) !=0)
			{
				SetItemStartTime(_startTime);
				SetItemEndTime(_endTime);
				SetPosition();
				SetPrecision();
			}
		}

		/// <summary>
		/// Unlike the parameterless overload, this stores the given times and pushes them without
		/// the zero-tick check.
		/// </summary>
		public void UpdateTimes(DateTime startTime, DateTime endTime)
		{
			this._endTime=endTime;
			this._startTime=startTime;
			SetItemStartTime(this._startTime);
			SetItemEndTime(this._endTime);
			SetPosition();
			SetPrecision();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// An event is shown only if both the public Visible flag and the internal flag are true.
		/// </summary>
		public bool CanBeDisplayed() {
		    return _visibleInternal && _visible;
		}

		private void CheckOwner() {
		    if (this._owner == null)
		        throw new Exception("PlannerEvent's Owner property must be " +
		                            "assigned a value.");
		}

		/// <summary>
		/// Copies the caption as a clone, plus the flags, ResourceID, Recurrency, Text, MouseOver
		/// and Visible. Times, cells, Key, Owner, ResourceID2 and AutoHeaderPositioning on the
		/// target keep their own values.
		/// </summary>
		public void CopyTo(PlannerEvent target) {
			target.Caption = (PlannerEventCaption)this.Caption.Clone();
			target.FixedPosition = this.FixedPosition;
			target.FixedSize = this.FixedSize;
			target.FixedTime = this.FixedTime;
			target.InHeader = this.InHeader;
			target.ResourceID = this.ResourceID;
			target.Recurrency = this.Recurrency;
			target.Text = this.Text;
            target.MouseOver = this.MouseOver;
			target.Visible = this.Visible;
		}

		/// <summary>
		/// The new event shares this Owner and gets a cloned caption. Unlike CopyTo, it does not
		/// copy ResourceID, so the copy's ResourceID is 0.
		/// </summary>
		public object Clone() {
			PlannerEvent obj = new PlannerEvent(this.Owner);
			obj.Caption = (PlannerEventCaption)this.Caption.Clone();
			obj.FixedPosition = this.FixedPosition;
			obj.FixedSize = this.FixedSize;
			obj.FixedTime = this.FixedTime;
			obj.InHeader = this.InHeader;
			obj.Recurrency = this.Recurrency;
			obj.Text = this.Text;
            obj.MouseOver = this.MouseOver;
			obj.Visible = this.Visible;
			return obj;
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("AutoHeaderPositioning", _autoHeaderPositioning);
			info.AddValue("BeginOffset", _beginOffset);
			info.AddValue("BeginPrecision", _beginPrecision);
			info.AddValue("Caption", _caption, typeof(PlannerEventCaption));
			info.AddValue("EndOffset", _endOffset);
			info.AddValue("EndPrecision", _endPrecision);
			info.AddValue("EndTime", _endTime);
			info.AddValue("FixedPosition", _fixedPosition);
			info.AddValue("FixedSize", _fixedSize);
			info.AddValue("FixedTime", _fixedTime);
			info.AddValue("InHeader", _inHeader);
			info.AddValue("BeginCell", _beginCell);
			info.AddValue("EndCell", _endCell);
			info.AddValue("Key", _key);
			info.AddValue("Position", _position);
			info.AddValue("PlannerEndTime", _plannerEndTime);
			info.AddValue("PlannerStartTime", _plannerStartTime);
			info.AddValue("RecurrencyEndTimeFirst", _recurrencyEndTimeFirst);
			info.AddValue("RecurrencyStartTimeFirst", _recurrencyStartTimeFirst);
			info.AddValue("ResourceID", _resourceID);
			info.AddValue("ResourceID2", _resourceID2);
			info.AddValue("StartTime", _startTime);
			info.AddValue("Text", _text);
            info.AddValue("MouseOver", _mouseover);
			info.AddValue("Visible", _visible);
		}

		/// <summary>
		/// Copies only the caption background colour from the source.
		/// </summary>
		public void SetColors(PlannerEvent colorSource) {
			this.Caption.BackColor = colorSource.Caption.BackColor;
		}

		/// <summary>
		/// Checks that the date parts of both times are not DateTime(0). The end side goes through
		/// the EndTime property, so it needs an owner and may trigger a calculation. With
		/// startAndEndMustDiffer true, an event from 09:00 to 17:00 on the same day yields false,
		/// because only the dates are compared.
		/// </summary>
		internal bool TimesAreSet(bool startAndEndMustDiffer) {
			bool result = this._startTime.Date!=new DateTime(0) && this.EndTime.Date!=new DateTime(0);
			if (result) {
				if (startAndEndMustDiffer) result = this._startTime.Date.CompareTo(this.EndTime.Date)!=0;
			}
			return result;
		}

		#endregion
	}
}
