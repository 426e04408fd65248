/*
 * Holds the sidebar's appearance and layout settings (colours, fonts, text format, position,
 * width, visibility) as designer-visible properties. It serializes through ISerializable:
 * GetObjectData writes each setting under a fixed key and the protected constructor reads those
 * keys back, using ColorSerializer and FontSerializer for colours and fonts. The foreground colour
 * is also cached as text via HtmlUtil.RGBtoHex, and both constructors and the ForeColor setter
 * keep that cache current. GetText joins the time strings a PlannerMode returns into one cell
 * label, and UsedWidth reports the pixels the sidebar takes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BRIRENEX.WebPlanner {
	[Serializable]
	public class PlannerSideBar : ISerializable {
		private const string DefaultDateTimeFormat = "";
		private const int DefaultWidth = 60;
		private const int DefaultTextInterval = 0;

		/// <summary>
		/// Cached text form of _foreColor; it is not serialized, so it has to be rebuilt whenever
		/// _foreColor changes or is restored.
		/// </summary>
		private string _foreColorHex;

		private WebPlannerAlignment _alignment = WebPlannerAlignment.Center;
		/// <summary>
		/// Built from system colour names, so these stay known colours and serialize as those
		/// names.
		/// </summary>
		private Color _backColor = Color.FromName("Control");
		private Color _backColorTo = Color.FromName("Window");
		private string _dateTimeFormat = DefaultDateTimeFormat;
		private Color _foreColor = Color.Black;
		private Color _occupiedColor = Color.SandyBrown;
		private Color _occupiedColorTo = Color.AntiqueWhite;
		private Color _occupiedFontColor = Color.Black;
		/// <summary>
		/// These Style objects serve only as holders for FontInfo. Creating them here puts them in
		/// place before either constructor body runs, including the deserialization constructor
		/// that fills them through FontSerializer.
		/// </summary>
		private Style _occupiedStyle = new Style();
		private SideBarPosition _position = SideBarPosition.Left;
		private bool _showDayName = false;
		private bool _showOccupied = true;
		private bool _showTimeSeparator = true;
		private bool _showYear = true;
		private Style _style = new Style();
		private int _textInterval = DefaultTextInterval;
		private bool _visible = true;
		private int _width = DefaultWidth;

		public PlannerSideBar() {
			// The field initializers have already set _foreColor to black, so the cache starts
			// from that colour.
			_foreColorHex = HtmlUtil.RGBtoHex(_foreColor);
		}

		/// <summary>
		/// Reads exactly the keys GetObjectData writes; for example, Position is stored and read
		/// under "SideBarPosition". Enums are written with their enum type and come back through
		/// GetInt32 before the cast.
		/// </summary>
		protected PlannerSideBar(SerializationInfo info, StreamingContext context) {
			_alignment = (WebPlannerAlignment)info.GetInt32("Alignment");
			_backColor = ColorSerializer.Deserialize(info, "BackColor");
			_backColorTo = ColorSerializer.Deserialize(info, "BackColorTo");
			_dateTimeFormat = info.GetString("DateTimeFormat");
			_foreColor = ColorSerializer.Deserialize(info, "ForeColor");
			// The hex cache is not stored, so it is recomputed from the restored colour.
			_foreColorHex = HtmlUtil.RGBtoHex(_foreColor);
			_occupiedColor = ColorSerializer.Deserialize(info, "OccupiedColor");
			_occupiedColorTo = ColorSerializer.Deserialize(info, "OccupiedColorTo");
			_occupiedFontColor = ColorSerializer.Deserialize(info, "OccupiedFontColor");
			FontSerializer.Deserialize(info, _occupiedStyle, "OccupiedFont");
			_position = (SideBarPosition)info.GetInt32("SideBarPosition");
			_showDayName = info.GetBoolean("ShowDayName");
			_showOccupied = info.GetBoolean("ShowOccupied");
			_showTimeSeparator = info.GetBoolean("ShowTimeSeparator");
			_showYear = info.GetBoolean("ShowYear");
			FontSerializer.Deserialize(info, _style, "Font");
			_textInterval = info.GetInt32("TextInterval");
			_visible = info.GetBoolean("Visible");
			_width = info.GetInt32("Width");
		}

		[NotifyParentProperty(true)]
		[DefaultValue(WebPlannerAlignment.Center)]
		[Description("The alignment of text within the sidebar.")]
		public WebPlannerAlignment Alignment {
			get { return _alignment; }
			set { _alignment = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(typeof(Color), "Control"),
		Description("The background color of the sidebar.")]
		public Color BackColor {
			get { return _backColor; }
			set { _backColor = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(typeof(Color), "Window"),
		Description("The background color to which the sidebar is transitioned when using a gradient.")]
		public Color BackColorTo {
			get { return _backColorTo; }
			set { _backColorTo = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(DefaultDateTimeFormat),
		Description("The DateTime format used when displaying the date and time in the PlannerSideBar.")]
		public string DateTimeFormat {
			get { return _dateTimeFormat; }
			set { _dateTimeFormat = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(null),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Description("The font used to display text in the PlannerSideBar.")]
		public FontInfo Font {
			// There is no setter; callers change the font through the returned FontInfo, which
			// belongs to _style and is serialized with it under the "Font" prefix.
			get { return _style.Font; }
		}

		[NotifyParentProperty(true),
		DefaultValue(typeof(Color), "Black"),
		Description("The forecolor of text in the PlannerSideBar.")]
		public Color ForeColor {
			get { return _foreColor; }
			set { 
				_foreColor = value;
				// Keeps ForeColorHex matching the new colour.
				_foreColorHex = HtmlUtil.RGBtoHex(_foreColor); 
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal string ForeColorHex {
			get { return _foreColorHex; }
		}

		[NotifyParentProperty(true),
		DefaultValue(typeof(Color), "SandyBrown"),
		Description("The background color of a time slot when a PlannerEvent occupies the time slot.")]
		public Color OccupiedColor {
			get { return _occupiedColor; }
			set { _occupiedColor = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(typeof(Color), "AntiqueWhite"),
		Description("The background color of the time slot's gradient when a PlannerEvent occupies the time slot.")]
		public Color OccupiedColorTo {
			get { return _occupiedColorTo; }
			set { _occupiedColorTo = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(null),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Description("The font used for a time slot's text when a PlannerEvent occupies the time slot.")]
		public FontInfo OccupiedFont {
			// Like Font, this is changed through the returned FontInfo, which belongs to
			// _occupiedStyle.
			get { return _occupiedStyle.Font; }
		}

		[NotifyParentProperty(true),
		DefaultValue(typeof(Color), "Black"),
		Description("The font color of a time slot when a PlannerEvent occuies the time slot.")]
		public Color OccupiedFontColor {
			get { return _occupiedFontColor; }
			set { _occupiedFontColor = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(SideBarPosition.Left),
		Description("The position of the sidebar in relation to the WebPlanner.")]
		public SideBarPosition Position {
			get { return _position; }
			set { _position = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(false),
		Description("Indicates whether day names (e.g., 'Mon', 'Tue') are displayed in a time slot.")]
		public bool ShowDayName {
			get { return _showDayName; }
			set { _showDayName = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(true),
		Description("Indicates whether a sidebar cell should be colored differently when there is a PlannerEvent scheduled for that location.")]
		public bool ShowOccupied {
			get { return _showOccupied; }
			set { _showOccupied = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(true),
		Description("Indicates whether a time separator should be displayed between the hour and minutes.")]
		public bool ShowTimeSeparator {
			get { return _showTimeSeparator; }
			set { _showTimeSeparator = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(true),
		Description("Indicates whether the year is to be shown in a time slot.")]
		public bool ShowYear {
			get { return _showYear; }
			set { _showYear = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(DefaultTextInterval),
		Description("The interval, in cells, in which the time is to be displayed. An interval of 2 displays the time every other cell.")]
		public int TextInterval {
			get { return _textInterval; }
			set { _textInterval = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(true),
		Description("Indicates whether the sidebar should be rendered.")]
		public bool Visible {
			get { return _visible; }
			set { _visible = value; }
		}

		[NotifyParentProperty(true),
		DefaultValue(DefaultWidth),
		Description("The width of the sidebar in pixels.")]
		public int Width {
			get { return _width; }
			set { _width = value; }
		}

		#region Serialization

		/// <summary>
		/// Writes the keys the protected constructor reads, so a setting added to one side needs
		/// the same key on the other; a key read there but not written here makes deserialization
		/// throw.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			// Stored with its enum type; the constructor reads it back with GetInt32.
			info.AddValue("Alignment", _alignment, typeof(WebPlannerAlignment));
			// Colours are stored by Name and rebuilt by ColorSerializer; an unnamed ARGB colour's
			// Name is its hex value, which ColorSerializer reads back through Color.FromArgb.
			info.AddValue("BackColor", _backColor.Name);
			info.AddValue("BackColorTo", _backColorTo.Name);
			info.AddValue("DateTimeFormat", _dateTimeFormat);
			info.AddValue("ForeColor", _foreColor.Name);
			info.AddValue("OccupiedColor", _occupiedColor.Name);
			info.AddValue("OccupiedColorTo", _occupiedColorTo.Name);
			info.AddValue("OccupiedFontColor", _occupiedFontColor.Name);
			// Font settings expand into several keys under this prefix, for example
			// "OccupiedFontBold" and "OccupiedFontSizeType".
			FontSerializer.Serialize(info, _occupiedStyle, "OccupiedFont");
			info.AddValue("SideBarPosition", _position, typeof(SideBarPosition));
			info.AddValue("ShowDayName", _showDayName);
			info.AddValue("ShowOccupied", _showOccupied);
			info.AddValue("ShowTimeSeparator", _showTimeSeparator);
			info.AddValue("ShowYear", _showYear);
			FontSerializer.Serialize(info, _style, "Font");
			info.AddValue("TextInterval", _textInterval);
			info.AddValue("Visible", _visible);
			info.AddValue("Width", _width);
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// Builds a cell label from the TimeStrings that mode.GetTimeStrings returns, passing this
		/// sidebar so the mode can use its settings. When the mode shows time of day, Line1 and
		/// Line2 are joined by the current culture's time separator unless ShowTimeSeparator is
		/// off, and a non-empty Line3 follows after a space. For example, "9", "30" and "AM" give
		/// "9:30 AM" with ':' as the separator, or "930 AM" without it. Otherwise the three lines
		/// are joined with nothing between them.
		/// </summary>
		internal string GetText(int index, int position, PlannerMode mode, PlannerDisplay display) {
			string text = string.Empty;
			
			TimeStrings timeStrings = mode.GetTimeStrings(index, position, display, this);
			
			if (mode.TimeOfDayDisplayed) {
				if (_showTimeSeparator)
					text = timeStrings.Line1 + DateTimeFormatInfo.CurrentInfo.TimeSeparator + timeStrings.Line2;
				else
					text = timeStrings.Line1 + timeStrings.Line2;
				// Line3 is read through Length, so it has to be a string here, possibly empty, but
				// not null.
				if (timeStrings.Line3.Length > 0)
					text = text + " " + timeStrings.Line3;
			}
			else
				text = timeStrings.Line1 + timeStrings.Line2 + timeStrings.Line3;
			return text;
		}

		/// <summary>
		/// Returns 0 when hidden, Width for Left or Right, twice Width for LeftRight, and 0 for any
		/// other position; with the default width of 60, LeftRight gives 120.
		/// </summary>
		internal int UsedWidth() {
			int usedWidth = 0;
			if (Visible) {
				switch (Position) {
					case SideBarPosition.Left:
						usedWidth = Width;
						break;
					case SideBarPosition.Right:
						usedWidth = Width;
						break;
					case SideBarPosition.LeftRight:
						usedWidth = 2*Width;
						break;
					default:
						usedWidth = 0;
						break;
				}
			}
			return usedWidth;
		}

		#endregion
	}
}
