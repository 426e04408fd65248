/*
 * Event argument classes that carry planner event data to handlers. Some hold a single
 * PlannerEvent, and others hold integer slot values (begin, end, position) or their DateTime
 * counterparts for creating, moving, copying and resizing, plus header and sidebar clicks. Every
 * value is fixed at construction and exposed read-only, except the MoveAllowed, CopyAllowed and
 * ResizeAllowed flags, which have public setters. Those flags start out true, except where the
 * six-argument PlannerEventMoveDTEventArgs constructor takes the starting value as a parameter.
 */
using System;

namespace BRIRENEX.WebPlanner {
	/// <summary>
	/// Carries a single PlannerEvent; the constructor stores whatever reference it gets, null
	/// included.
	/// </summary>
	public class PlannerEventEventArgs : EventArgs {
		private PlannerEvent _event = null;

		public PlannerEventEventArgs(PlannerEvent plannerEvent) {
			_event = plannerEvent;
		}

		public PlannerEvent Event {
			get { return _event; }
		}
	}

	/// <summary>
	/// Describes a new event by integer values only (begin, end and a position), with no
	/// PlannerEvent object yet.
	/// </summary>
	public class PlannerEventCreateEventArgs : EventArgs {
		private int _eventBegin;
		private int _eventEnd;
		private int _position;

		public PlannerEventCreateEventArgs(int eventBegin, int eventEnd, int position) {
			_eventBegin	= eventBegin;
			_eventEnd	= eventEnd;
			_position	= position;
		}

		public int EventBegin {
			get { return _eventBegin; }
		}

		public int EventEnd {
			get { return _eventEnd; }
		}

		public int Position {
			get { return _position; }
		}
	}
    /// <summary>
    /// DateTime form of the create arguments; unlike PlannerEventCreateEventArgs it has no position
    /// value.
    /// </summary>
    public class PlannerEventCreateDTEventArgs : EventArgs
    {
        private DateTime _eventBegin;
        private DateTime _eventEnd;

        public PlannerEventCreateDTEventArgs(DateTime eventBegin, DateTime eventEnd)
        {
            _eventBegin = eventBegin;
            _eventEnd = eventEnd;
        }

        public DateTime EventBegin
        {
            get { return _eventBegin; }
        }

        public DateTime EventEnd
        {
            get { return _eventEnd; }
        }

    }

	/// <summary>
	/// The From trio and the To trio each hold a begin, end and position, so a handler can compare
	/// the old placement with the new one.
	/// </summary>
	public class PlannerEventMoveEventArgs : EventArgs {
		private PlannerEvent _event;
		private	int _fromBegin;
		private	int _fromEnd;
		private int _fromPos;
		private int _toBegin;
		private	int _toEnd;
		private int _toPos;
		private bool _moveAllowed;

		public PlannerEventMoveEventArgs(PlannerEvent plannerEvent, int fromBegin, int fromEnd, int fromPos, int toBegin, int toEnd, int toPos) {
			_event				= plannerEvent;
			_fromBegin			= fromBegin;
			_fromEnd			= fromEnd;
			_fromPos			= fromPos;
			_toBegin			= toBegin;
			_toEnd				= toEnd;
			_toPos				= toPos;
			// Starts true, so the move stands unless something sets MoveAllowed to false.
			_moveAllowed		= true;
		}

		public PlannerEvent Event {
			get { return _event; }
		}

		public int FromBegin {
			get { return _fromBegin; }
		}

		public int FromEnd {
			get { return _fromEnd; }
		}

		public int FromPos {
			get { return _fromPos; }
		}

		public bool MoveAllowed {
			get { return _moveAllowed; }
			set { _moveAllowed = value; }
		}

		public int ToBegin {
			get { return _toBegin; }
		}

		public int ToEnd {
			get { return _toEnd; }
		}

		public int ToPos {
			get { return _toPos; }
		}
	}

    /// <summary>
    /// DateTime counterpart of the move arguments; it carries no From or To position values.
    /// </summary>
    public class PlannerEventMoveDTEventArgs : EventArgs
    {
        private PlannerEvent _event;
        private DateTime _fromBegin;
        private DateTime _fromEnd;
        private DateTime _toBegin;
        private DateTime _toEnd;
        private bool _moveAllowed;

        /// <summary>
        /// Chains to the six-argument constructor with moveAllowed true, matching the default of
        /// the integer move arguments.
        /// </summary>
        public PlannerEventMoveDTEventArgs(PlannerEvent plannerEvent, DateTime fromBegin, DateTime fromEnd, DateTime toBegin, DateTime toEnd) : this(plannerEvent, fromBegin, fromEnd, toBegin, toEnd, true){ }
        public PlannerEventMoveDTEventArgs(PlannerEvent plannerEvent, DateTime fromBegin, DateTime fromEnd, DateTime toBegin, DateTime toEnd, bool moveAllowed){
            _event = plannerEvent;
            _fromBegin = fromBegin;
            _fromEnd = fromEnd;
            _toBegin = toBegin;
            _toEnd = toEnd;
            _moveAllowed = moveAllowed;
        }

        public PlannerEvent Event{
            get{ return _event; }
        }

        public DateTime FromBegin{
            get{ return _fromBegin; }
        }

        public DateTime FromEnd{
            get{ return _fromEnd; }
        }

        public bool MoveAllowed{
            get{ return _moveAllowed; }
            set{ _moveAllowed = value; }
        }

        public DateTime ToBegin{
            get{ return _toBegin; }
        }

        public DateTime ToEnd{
            get{ return _toEnd; }
        }
    }

	/// <summary>
	/// Pairs the source event (FromEvent, kept in _event) with the target event and its integer
	/// begin, end and position; unlike PlannerEventCopyingEventArgs there is no allow flag here.
	/// </summary>
	public class PlannerEventCopyEventArgs : EventArgs {
		private PlannerEvent _event;
		private PlannerEvent _toEvent;
		private	int _toBegin;
		private	int _toEnd;
		private int _toPos;

		public PlannerEventCopyEventArgs(PlannerEvent fromEvent, PlannerEvent toEvent, int toBegin, int toEnd, int toPos) {
			_event				= fromEvent;
			_toEvent			= toEvent;
			_toBegin			= toBegin;
			_toEnd				= toEnd;
			_toPos				= toPos;
		}

		public PlannerEvent FromEvent {
			get { return _event; }
		}

		public PlannerEvent ToEvent {
			get { return _toEvent; }
		}	

		public int ToBegin {
			get { return _toBegin; }
		}

		public int ToEnd {
			get { return _toEnd; }
		}

		public int ToPos {
			get { return _toPos; }
		}	
	}

	public class PlannerEventCopyingEventArgs : EventArgs {
		private PlannerEvent _event;
		private	int _toBegin;
		private	int _toEnd;
		private int _toPos;
		/// <summary>
		/// Set by the field initializer, so CopyAllowed starts true for every instance; the
		/// constructor never touches it.
		/// </summary>
		private bool _copyAllowed = true;

		public PlannerEventCopyingEventArgs(PlannerEvent fromEvent, int toBegin, int toEnd, int toPos) {
			_event				= fromEvent;
			_toBegin			= toBegin;
			_toEnd				= toEnd;
			_toPos				= toPos;
		}

		public PlannerEvent FromEvent {
			get { return _event; }
		}	

		public bool CopyAllowed {
			get { return _copyAllowed; }
			set { _copyAllowed = value; }
		}

		public int ToBegin {
			get { return _toBegin; }
		}

		public int ToEnd {
			get { return _toEnd; }
		}

		public int ToPos {
			get { return _toPos; }
		}	
	}

	/// <summary>
	/// A single Position serves both states, since only begin and end have From and To pairs.
	/// </summary>
	public class PlannerEventResizeEventArgs : EventArgs {
		private PlannerEvent _event;
		private int _position;
		private	int _fromBegin;
		private	int _fromEnd;
		private	int _toBegin;
		private	int _toEnd;
		private bool _resizeAllowed;

		public PlannerEventResizeEventArgs(PlannerEvent plannerEvent, int position, int fromBegin, int fromEnd, int toBegin, int toEnd) {
			_event				= plannerEvent;
			_position			= position;
			_fromBegin			= fromBegin;
			_fromEnd			= fromEnd;
			_toBegin			= toBegin;
			_toEnd				= toEnd;
			// Starts true like the other allow flags, so only an explicit false changes it.
			_resizeAllowed		= true;
		}

		public PlannerEvent Event {
			get { return _event; }
		}

		public int Position {
			get { return _position; }
		}

		public int FromBegin {
			get { return _fromBegin; }
		}

		public int FromEnd {
			get { return _fromEnd; }
		}

		public bool ResizeAllowed {
			get { return _resizeAllowed; }
			set { _resizeAllowed = value; }
		}

		public int ToBegin {
			get { return _toBegin; }
		}

		public int ToEnd {
			get { return _toEnd; }
		}
	}

    /// <summary>
    /// DateTime form of the resize arguments, without the Position value; ResizeAllowed likewise
    /// starts true.
    /// </summary>
    public class PlannerEventResizeDTEventArgs : EventArgs
    {
        private PlannerEvent _event;
        private DateTime _fromBegin;
        private DateTime _fromEnd;
        private DateTime _toBegin;
        private DateTime _toEnd;
        private bool _resizeAllowed;

        public PlannerEventResizeDTEventArgs(PlannerEvent plannerEvent, DateTime fromBegin, DateTime fromEnd, DateTime toBegin, DateTime toEnd){
            _event				= plannerEvent;
            _fromBegin			= fromBegin;
            _fromEnd			= fromEnd;
            _toBegin			= toBegin;
            _toEnd				= toEnd;
            _resizeAllowed		= true;
        }

        public PlannerEvent Event{
            get{ return _event; }
        }

        public DateTime FromBegin{
            get{ return _fromBegin; }
        }

        public DateTime FromEnd{
            get{ return _fromEnd; }
        }

        public bool ResizeAllowed{
            get{ return _resizeAllowed; }
            set{ _resizeAllowed = value; }
        }

        public DateTime ToBegin{
            get{ return _toBegin; }
        }

        public DateTime ToEnd{
            get{ return _toEnd; }
        }
    }

	/// <summary>
	/// Carries the clicked position and a Resource, which the constructor stores as given, null
	/// included.
	/// </summary>
	public class PlannerHeaderClickEventArgs : EventArgs {
		private int _position;
		private Resource _resource = null;

		public PlannerHeaderClickEventArgs(int position, Resource resource) {
			_position  = position;
			_resource  = resource;
		}

		public int Position {
			get { return _position; }
		}

		public Resource SelectedResource { 
			get { return _resource; }
		}
	}

	/// <summary>
	/// Carries only a row number.
	/// </summary>
	public class PlannerSideBarClickEventArgs : EventArgs {
		private int _row;

		public PlannerSideBarClickEventArgs(int row) {
			_row = row;
		}

		public int Row {
			get { return _row; }
		}
	}
}
