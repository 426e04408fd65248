/*
 * Holds the four band colors and the band visibility flag for the planner, with defaults set by
 * the field initializers. Serialization is custom. GetObjectData writes each color's Name string
 * and the flag under fixed keys. The protected constructor reads the same keys back, passing the
 * color entries to ColorSerializer.Deserialize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Runtime.Serialization;

namespace BRIRENEX.WebPlanner 
{
    /// <summary>
    /// The colors and visibility of the bands shown in the planner.
    /// </summary>
    [Serializable()]
    public class PlannerBands : ISerializable
    {
        #region Member variables

        /// <summary>
        /// Defaults for new instances. The deserialization constructor overwrites all five fields,
        /// so these values only matter when the parameterless constructor is used.
        /// </summary>
        private Color		_activePrimary = Color.LightSteelBlue;
		private Color		_activeSecondary = Color.FromKnownColor (KnownColor.InactiveCaptionText);
		private Color		_inactivePrimary = Color.Silver;
		private Color		_inactiveSecondary = Color.Gainsboro;
		private bool		_visible = true;
        #endregion Member variables

        #region Constructor

        /// <summary>
        /// Leaves every field at its initializer value.
        /// </summary>
        public PlannerBands() 
        {
		}

        /// <summary>
        /// Deserialization constructor that the formatter calls through ISerializable. The key
        /// strings, including the "InActive" spelling, must stay identical to those written in
        /// GetObjectData, or the reads will not find their entries.
        /// </summary>
        protected PlannerBands (SerializationInfo info, 
            StreamingContext context)
        {
            _activePrimary = ColorSerializer.Deserialize (info, "ActivePrimary");
            _activeSecondary = ColorSerializer.Deserialize (info, "ActiveSecondary");
            _inactivePrimary = ColorSerializer.Deserialize (info, "InActivePrimary");
            _inactiveSecondary = ColorSerializer.Deserialize (info, "InActiveSecondary");
            // GetBoolean throws a SerializationException if the "Visible" entry is missing.
            _visible = info.GetBoolean ("Visible");
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// The active primary color.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (typeof(Color), "LightSteelBlue"),
        Description ("The active primary color.")]
		public Color ActivePrimary
		{
			get
			{
				return this._activePrimary;
			}

			// There is no validation here. Any Color, including Color.Empty, is stored as given.
			set
			{
				this._activePrimary = value;
			}
		}

        /// <summary>
        /// The active secondary color.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (typeof(Color), "InActiveCaptionText"),
        Description ("The active secondary color.")]
		public Color ActiveSecondary
		{
			get
			{
				return this._activeSecondary;
			}

			set
			{
				this._activeSecondary = value;
			}
		}

        /// <summary>
        /// Set inactive primary color.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (typeof(Color), "Silver"),
        Description ("Set inactive primary color.")]
		public Color InactivePrimary
		{
			get
			{
				return this._inactivePrimary;
			}

			set
			{
				this._inactivePrimary = value;
			}
		}

        /// <summary>
        /// Set inactive secondary color.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (typeof(Color), "Gainsboro"),
        Description ("Set inactive secondary color.")]
		public Color InactiveSecondary
		{
			get
			{
				return this._inactiveSecondary;
			}

			set
			{
				this._inactiveSecondary = value;
			}
		}

        /// <summary>
        /// Indicates whether the bands are visible in the WebPlanner.
        /// </summary>
        [NotifyParentProperty (true),
        DefaultValue (true),
        Description ("Indicates whether the bands are visible in the WebPlanner.")]
        public bool Visible
        {
            get
            {
                return this._visible;
            }

            set
            {
                this._visible = value;
            }
        }
        #endregion Properties

        #region ISerializable implementation

        /// <summary>
        /// Implemented explicitly, so it is reachable only through the ISerializable interface.
        /// Colors are stored as their Color.Name string rather than as Color values, so only that
        /// string survives the round trip, and it is turned back into a Color by ColorSerializer
        /// when read.
        /// </summary>
        void ISerializable.GetObjectData (SerializationInfo info, 
            StreamingContext context)
        {
            info.AddValue ("ActivePrimary",   _activePrimary.Name);
            info.AddValue ("ActiveSecondary",   _activeSecondary.Name);
            info.AddValue ("InActivePrimary",   _inactivePrimary.Name);
            info.AddValue ("InActiveSecondary",   _inactiveSecondary.Name);
            // Stored as a plain bool and read back with GetBoolean under the same key.
            info.AddValue ("Visible",           _visible);
        }
        #endregion ISerializable implementation
    }
}
