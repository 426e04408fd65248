using System;
using System.Drawing;

namespace BRIRENEX.WebPlanner {
	/// <summary>
	/// This object styles a position to show active and inactive
	/// time zones and non-selectable cells.
	/// </summary>
	[Serializable, System.Web.UI.PersistChildrenAttribute(false)]
	public class PositionStyle
	{
		/// <summary>
		/// These field initializers set the starting values and they do not match the DefaultValue
		/// attributes on ActiveEnd (40) and ActiveStart (16), so a designer will persist 28 and 4
		/// as non-default values.
		/// </summary>
		int _activeEnd = 28;
		int _activeStart = 4;
		/// <summary>
		/// Color.Empty matches the DefaultValue of "Empty" on the three color properties, so unset
		/// colors are not written to markup.
		/// </summary>
		Color _colorActive = Color.Empty;
		Color _colorInactive = Color.Empty;
		Color _colorNoSelect = Color.Empty;
		/// <summary>
		/// A value of 0 matches DefaultValue(0) for MaxSelection and MinSelection.
		/// </summary>
		int _maxSelection = 0;
		int _minSelection = 0;
		/// <summary>
		/// Name and OwnerID start as the empty string to match DefaultValue(""), so a new instance
		/// never returns null until a caller assigns null.
		/// </summary>
		string _name = string.Empty;
		/// <summary>
		/// Enabled defaults to true and ReadOnly to false, matching their DefaultValue attributes.
		/// </summary>
		bool _enabled = true;
		bool _readonly = false;
		string _ownerID = string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public PositionStyle() {}

		/// <summary>
		/// The end cell of the active time zone.
		/// </summary>
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.DefaultValue(40)]
		[System.ComponentModel.Description("The end cell of the active time zone.")]
		public int ActiveEnd	{
			get { return this._activeEnd; }
			set {
				// No range check is done here, so ActiveEnd may be set below ActiveStart or to a
				// negative cell number.
				this._activeEnd = value;
			}
		}

		/// <summary>
		/// The starting cell of the active time zone.
		/// </summary>
		[System.ComponentModel.DefaultValue(16)]
		[System.ComponentModel.Description("The starting cell of the active time zone.")]
		[System.ComponentModel.NotifyParentProperty(true)]
		public int ActiveStart	{
			get { return this._activeStart; }
			set {
				// No range check is done here, so ActiveStart may be set past ActiveEnd.
				this._activeStart = value;
			}
		}

		/// <summary>
		/// The color of the active time zone.
		/// </summary>
		[System.ComponentModel.Description("The color of the active time zone.")]
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.DefaultValue(typeof(Color), "Empty")]
		public Color ColorActive {
			get { return this._colorActive; }
			set {
				this._colorActive = value;
			}
		}

		/// <summary>
		/// The color of the inactive time zone.
		/// </summary>
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.Description("The color of the inactive time zone.")]
		[System.ComponentModel.DefaultValue(typeof(Color), "Empty")]
		public Color ColorInactive {
			get { return this._colorInactive; }
			set {
				this._colorInactive = value;
			}
		}

		/// <summary>
		/// The color of the non-selectable cells.
		/// </summary>
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.DefaultValue(typeof(Color), "Empty")]
		[System.ComponentModel.Description("The color of the non-selectable cells.")]
		public Color ColorNoSelect {
			get { return this._colorNoSelect; }
			set {
				this._colorNoSelect = value;
			}
		}

		/// <summary>
		/// Whether the PositionStyle takes effect.
		/// </summary>
		[System.ComponentModel.Description("Whether the PositionStyle takes effect.")]
		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.NotifyParentProperty(true)]
		public bool Enabled  {
			get { return this._enabled; }
			set {
				this._enabled = value;
			}
		}

		/// <summary>
		/// The cell number of the last selectable cell within the position.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.Description("The cell number of the last selectable cell within the position.")]
		public int MaxSelection {
			get { return this._maxSelection; }
			set {
				// No check keeps MaxSelection at or above MinSelection.
				this._maxSelection = value;
			}
		}

		/// <summary>
		/// The cell number of the first selectable cell within the position.
		/// </summary>
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.DefaultValue(0)]
		[System.ComponentModel.Description("The cell number of the first selectable cell within the position.")]
		public int MinSelection {
			get { return this._minSelection; }
			set {
				this._minSelection = value;
			}
		}

		/// <summary>
		/// The name of the PositionStyle.
		/// </summary>
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("The name of the PositionStyle.")]
		public string Name {
			get { return this._name; }
			set {
				// Null is accepted and stored as is.
				this._name = value;
			}
		}

        /// <summary>
        /// Whether the positions associated with this style are read-only.
        /// </summary>
		[System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Description("Whether the positions associated with this style are read-only.")]
		[System.ComponentModel.NotifyParentProperty(true)]
		public bool ReadOnly {
			get { return this._readonly; }
			set {
				this._readonly = value;
			}
		}

		/// <summary>
		/// The owner ID of the PositionStyle.
		/// </summary>
		[System.ComponentModel.NotifyParentProperty(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("The owner ID of the PositionStyle.")]
		public string OwnerID	{
			get { return this._ownerID; }
			set {
				// Null is accepted and stored as is.
				this._ownerID = value;
			}
		}

	}
}
