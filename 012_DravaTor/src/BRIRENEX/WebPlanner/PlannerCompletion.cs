/*
 * Holds the settings of a planner's completion graph: background, border, text and four level
 * colors, a font, height, two percentage thresholds, a margin, a range mode, a position and
 * visibility. Height and both thresholds are checked in their setters, while the other values are
 * stored as given. State round-trips through ISerializable, with GetObjectData and the protected
 * constructor sharing the same keys and colors written by their Name.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using System.Web.UI.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BRIRENEX.WebPlanner
{
	/// <summary>
	/// Defines some options regarding the way the percentage is calculated and displayed 
	/// inside the WebPlanner.
	/// </summary>
	[Serializable]
	public class PlannerCompletion : ISerializable
	{
		private Color _backColor = Color.FromName("Control");
		private Color _backColorLevelNormal = Color.LimeGreen;
		private Color _backColorLevelHigh = Color.Yellow;
		private Color _backColorLevelVeryHigh = Color.Orange;
		private Color _backColorLevelFull = Color.Red;
		private Color _borderColor = Color.Silver;
		private int _height = 25;
		private Color _foreColor = System.Drawing.Color.Black;
		private System.Web.UI.WebControls.Style _style = new System.Web.UI.WebControls.Style();
		/// <summary>
		/// Both thresholds are percentages, kept within 0 to 100 by their setters, with defaults of
		/// 70 and 90.
		/// </summary>
		private int _levelHigh = 70;
		private int _levelVeryHigh = 90;
		private int _margin = 4;
		private CompletionRange _range  = CompletionRange.Full;
		/// <summary>
		/// Set only through SetOwner; no constructor takes an owner.
		/// </summary>
		private WebPlanner _owner;
		/// <summary>
		/// Hidden by default, while PlannerHeader.Visible defaults to true.
		/// </summary>
		private bool _visible = false;
		private HeaderPosition _position = HeaderPosition.Top;

		/// <summary>
		/// Leaves every field at its initializer and the owner null.
		/// </summary>
		public PlannerCompletion()
		{}

		/// <summary>
		/// Reads every key that GetObjectData writes. A key missing from the stream makes the
		/// matching Get call throw SerializationException. Values are assigned to fields directly,
		/// so a stored LevelHigh of 150 bypasses the setter's range check.
		/// </summary>
		protected PlannerCompletion(SerializationInfo info, StreamingContext context)
		{

			this._backColor = BRIRENEX.WebPlanner.ColorSerializer.Deserialize(info, "BackColor");
			this._backColorLevelNormal = BRIRENEX.WebPlanner.ColorSerializer.Deserialize(info, "BackColorLevelNormal");
			this._backColorLevelHigh = BRIRENEX.WebPlanner.ColorSerializer.Deserialize(info, "BackColorLevelHigh");
			this._backColorLevelVeryHigh = BRIRENEX.WebPlanner.ColorSerializer.Deserialize(info, "BackColorLevelVeryHigh");
			this._backColorLevelFull = BRIRENEX.WebPlanner.ColorSerializer.Deserialize(info, "BackColorLevelFull");
			this._borderColor = BRIRENEX.WebPlanner.ColorSerializer.Deserialize(info, "BorderColor");
			this._height = info.GetInt32("Height");
			this._foreColor = BRIRENEX.WebPlanner.ColorSerializer.Deserialize(info, "ForeColor");
			this._levelHigh = info.GetInt32("LevelHigh");
			this._levelVeryHigh = info.GetInt32("LevelVeryHigh");
			this._margin = info.GetInt32("Margin");
			// Range and Position were added as boxed enums and are converted back through Int32.
			this._range = (BRIRENEX.WebPlanner.CompletionRange) info.GetInt32("Range");
			this._visible = info.GetBoolean("Visible");
			this._position = (BRIRENEX.WebPlanner.HeaderPosition) info.GetInt32("Position");	
			// The field initializer has already created _style, which FontSerializer fills in
			// place.
			BRIRENEX.WebPlanner.FontSerializer.Deserialize(info, this._style, "Font");
		}

		/// <summary>
		/// Specifies the color of the background
		/// </summary>
		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color), "Control"),
		Category("Appearance"), 
		Description("The background color of the completion graph.")]
		public Color BackColor
		{
			get{ return this._backColor;}
			set{ this._backColor = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"LimeGreen"),
		Category("Appearance"), 
		Description("The color of the completion graph when between 0% and LevelHigh.")]
		public Color BackColorLevelNormal
		{
			get{ return this._backColorLevelNormal;}
			set{ this._backColorLevelNormal = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"Yellow"),
		Category("Appearance"), 
		Description("The color of the completion graph when between LevelHigh and LevelVeryHigh.")]
		public Color BackColorLevelHigh
		{
			get{ return this._backColorLevelHigh;}
			set{ this._backColorLevelHigh = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"Orange"),
		Category("Appearance"), 
		Description("The color of the completion graph when between LevelVeryHigh and 99%.")]
		public Color BackColorLevelVeryHigh
		{
			get{ return this._backColorLevelVeryHigh;}
			set{ this._backColorLevelVeryHigh = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"Red"),
		Category("Appearance"), 
		Description("The color of the completion graph when 100%.")]
		public Color BackColorLevelFull
		{
			get{ return this._backColorLevelFull;}
			set{ this._backColorLevelFull = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color), "Silver"),
		Category("Appearance"), 
		Description("The border color of the completion graph.")]
		public Color BorderColor { get { return this._borderColor; } set { this._borderColor = value; } }

		[NotifyParentProperty(true), 
		DefaultValue(null),
		Category("Appearance"), 
		Description("The font used for the text displayed in the header.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] 
		public FontInfo Font
		{
			// There is no setter; the returned FontInfo is changed in place and the designer
			// persists its subproperties.
			get{ return this._style.Font;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color), "Black"),
		Category("Appearance"), 
		Description("The font color of the header.")]
		public Color ForeColor
		{
			get{ return this._foreColor;}
			set{ this._foreColor = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(25),
		Category("Appearance"), 
		Description("The height of the completion graph.")]
		public int Height
		{
			get{ return this._height;}
			set
			{
				// Zero is allowed. Height = -5 throws ArgumentOutOfRangeException and keeps the
				// old value.
				if (value < 0) 
				{
					throw new ArgumentOutOfRangeException("Height", value, "Please specify a value >= zero.");
				}
				this._height = value;
			}
		}

		[NotifyParentProperty(true), 
		DefaultValue(70), 
		Category("Appearance"), 
		Description("The percent value when LevelHigh is reached.")]
		public int LevelHigh
		{
			get{ return this._levelHigh;}
			set
			{
				// Each threshold is checked only on its own: 100 is stored and 101 throws. Neither
				// setter compares LevelHigh with LevelVeryHigh, so LevelHigh = 95 with
				// LevelVeryHigh = 90 is accepted.
				if (value < 0 || value > 100) 
				{
					throw new ArgumentOutOfRangeException("LevelHigh", value, "Please specify a value between zero and 100.");
				}
				this._levelHigh = value;
			}
		}

		[NotifyParentProperty(true), 
		DefaultValue(90), 
		Category("Appearance"), 
		Description("The percent value when LevelVeryHigh is reached.")]
		public int LevelVeryHigh
		{
			get{ return this._levelVeryHigh;}
			set
			{
				if (value < 0 || value > 100) 
				{
					throw new ArgumentOutOfRangeException("LevelVeryHigh", value, "Please specify a value between zero and 100.");
				}
				this._levelVeryHigh = value;
			}
		}

		/// <summary>
		/// Indicates the margin in pixels to use with the progress bar indicator
		/// that appears inside the Completion header.
		/// </summary>
		[NotifyParentProperty(true), 
		DefaultValue(4), 
		Category("Appearance"), 
		Description("The completion graph margin.")]
		public int Margin
		{
			get{ return this._margin;}
			// Stored without a range check, unlike Height and the thresholds.
			set{ this._margin = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(HeaderPosition.Top), 
		Category("Appereance"),
		Description("Indicates where the header should be displayed.")]
		public HeaderPosition Position
		{
			get{ return this._position;}
			set{ this._position = value;}
		}

		/// <summary>
		/// Specifies the way the percentage is calculated for the complete timeframe, or only for the active part.
		/// </summary>
		[NotifyParentProperty(true), 
		DefaultValue(CompletionRange.Full), 
		Category("Appereance"), 
		Description("Indicates if the completion value is calculated using only active time span or full time axis span.")]
		public CompletionRange Range
		{
			get{ return this._range;}
			set{ this._range = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(false), 
		Category("Behavior"),
		Description("Indicates whether the Completion is visible.")]
		public bool Visible
		{
			get{ return this._visible;}
			set{ this._visible = value;}
		}

		/// <summary>
		/// Colors are written as their Name string, so ColorSerializer.Deserialize receives that
		/// string under the same key. The order of the AddValue calls does not matter because
		/// values are read back by key.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("BackColor", this._backColor.Name);
			info.AddValue("BackColorLevelNormal", this._backColorLevelNormal.Name);
			info.AddValue("BackColorLevelHigh", this._backColorLevelHigh.Name);
			info.AddValue("BackColorLevelVeryHigh", this._backColorLevelVeryHigh.Name);
			info.AddValue("BackColorLevelFull", this._backColorLevelFull.Name);
			info.AddValue("BorderColor", this._borderColor.Name);
			info.AddValue("Height", this._height);
			info.AddValue("ForeColor", this._foreColor.Name);
			info.AddValue("LevelHigh", this._levelHigh);
			info.AddValue("LevelVeryHigh", this._levelVeryHigh);
			info.AddValue("Margin", this._margin);
			info.AddValue("Range", this._range);
			info.AddValue("Visible", this._visible);
			info.AddValue("Position", this._position);
			BRIRENEX.WebPlanner.FontSerializer.Serialize(info, this._style, "Font");			
		}

		private void GroupsChanged(object sender, CollectionChangeEventArgs e)
		{
			IComponentChangeService mic = null;
			if (this._owner != null && this._owner.Site != null) 
			{
				mic = (IComponentChangeService) this._owner.Site.GetService(typeof(IComponentChangeService));
				if (mic != null) 
				{
					mic.OnComponentChanging(this._owner, null);
				}
			}
			if (mic != null) 
			{
				mic.OnComponentChanged(this._owner, null, null, null);
			}
		}

		/// <summary>
		/// This is the only way to set _owner. Both constructors leave it null, so call this after
		/// construction or deserialization.
		/// </summary>
		public void SetOwner(WebPlanner owner)
		{
			this._owner=owner;
		}
	}
}
