/*
 * Describes the caption bar of a planner event: background colour, fixed-height flag, height and
 * text. It defaults to the system colour Control, fixed height, height 17 and a single-space text.
 * The colour is serialized by its Name and read back through ColorSerializer.Deserialize under the
 * same key.
 */
namespace BRIRENEX.WebPlanner
{
	#region Using's

	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Runtime.Serialization;
	using System.Web.UI;
	using System.Web.UI.Design;

	#endregion

	[Serializable()]
	public class PlannerEventCaption : ICloneable, ISerializable
	{
		#region Private Fields

        private Color _backColor;
        private bool _fixedHeight;
        private int _height;
        private string _text;

        private const int DefaultCaptionHeight=17;
        private const string DefaultCaptionText=" ";

		#endregion

		#region Constructors

		public PlannerEventCaption() {
            // Color.FromName gives the named system colour, whose Name serializes back as
            // "Control".
            _backColor=Color.FromName("Control");
            _fixedHeight=true;
            _height=DefaultCaptionHeight;
            _text=DefaultCaptionText;
        }

		/// <summary>
		/// Entry names must match those in GetObjectData. The colour is rebuilt from the stored
		/// name by ColorSerializer.
		/// </summary>
		protected PlannerEventCaption(SerializationInfo info, StreamingContext context) {
            _backColor = ColorSerializer.Deserialize(info, "BackColor");
            _fixedHeight = info.GetBoolean("FixedHeight");
            
			_height = info.GetInt32("Height");
            _text = info.GetString("Text");
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Returns the PlannerEventCaption's BackColor property.
		/// </summary>
		[
		NotifyParentProperty(true),
        DefaultValueAttribute(typeof(Color), "Control"),
		Description("The color of the caption background.")
		]
		public Color BackColor {
			get { return _backColor; }
			set { _backColor = value; }
		}

		/// <summary>
		/// Returns the PlannerEventCaption's FixedHeight property.
		/// </summary>
		[
		NotifyParentProperty(true),
		DefaultValue(true),
		Description("Whether the caption height is a fixed size.")
		]
		public bool FixedHeight {
			get { return _fixedHeight; }
			set { _fixedHeight = value; }
		}

		[
		DefaultValue(DefaultCaptionHeight),
		NotifyParentProperty(true)
		]
		public int Height {
			get { return this._height; }
			// Zero is accepted; only negative heights throw.
			set {
				if (value < 0)
					throw new ArgumentOutOfRangeException("Height", value, "Please specify a value >= zero.");
				else
					this._height=value;
			}
		}

		[
		NotifyParentProperty(true),
		DefaultValue(DefaultCaptionText),
		Description("The PlannerEvent's subject or caption.")
		]
		public string Text {
			get { return _text; }
			set { _text = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Copies through the property setters, so the Height check also applies to the clone.
		/// </summary>
		public object Clone() {
			PlannerEventCaption obj = new PlannerEventCaption();
			obj.BackColor = this.BackColor;
			obj.FixedHeight = this.FixedHeight;
			obj.Height = this.Height;
			obj.Text = this.Text;
			return obj;
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			// Stores the colour's Name string, not the Color value itself.
			info.AddValue("BackColor", _backColor.Name);
            info.AddValue("FixedHeight", _fixedHeight);
            
			info.AddValue("Height", _height);
			info.AddValue("Text", _text);
		}

		#endregion
	}
}
