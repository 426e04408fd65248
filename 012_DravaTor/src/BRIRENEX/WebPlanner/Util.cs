/*
 * Small helpers for the planner's serialization and display code. ColorSerializer and
 * FontSerializer store colours and fonts as primitive values in a SerializationInfo, so a class
 * such as PlannerSideBar can round-trip them through its GetObjectData and its serialization
 * constructor; each Deserialize must read the keys its Serialize wrote. DayNames keeps seven
 * editable day labels seeded from the current culture's abbreviated names, and ConflictsMatrixItem
 * is a plain holder of three bytes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BRIRENEX.WebPlanner {
	/// <summary>
	/// Pairs with Color.Name: a stored "0" comes back as Color.Empty, a hex ARGB text that is not
	/// a known color name goes through Color.FromArgb, and any other text goes through Color.FromName.
	/// </summary>
	internal class ColorSerializer {
		/// <summary>
		/// The private constructor means the class is reached only through its static methods.
		/// </summary>
		private ColorSerializer() { }
		public static Color Deserialize(SerializationInfo info, string name) {
			string color = info.GetString(name);
			if (color.Equals("0")) {
				return Color.Empty;
			}
			else {
				Color named = Color.FromName(color);
				int argb;
				// The IsKnownColor check keeps named colours on the FromName path, so only other
				// text is tried as hex. For example, "ff336699" parses to the int 0xFF336699
				// (negative, since the top bit is set), and FromArgb rebuilds the same colour.
				if (!named.IsKnownColor && int.TryParse(color, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb)) {
					return Color.FromArgb(argb);
				}
				return named;
			}
		}

		public static void Serialize(SerializationInfo info, Color color, string name) {
			info.AddValue(name, color.Name);
		}
	}

	/// <summary>
	/// Three independent byte values, each limited to 0 to 255; the class adds no checks or
	/// behaviour of its own.
	/// </summary>
	internal class ConflictsMatrixItem {
		private byte _x;
		private byte _y;
		private byte _z; 

		public byte X {
			get { return _x; }
			set { _x = value; }
		}
		
		public byte Y {
			get { return _y; }
			set { _y = value; }
		}

		public byte Z {
			get { return _z; }
			set { _z = value; }
		}
	}

	[Serializable]
	public class DayNames {
		/// <summary>
		/// Indexed by the int value of DayOfWeek, so slot 0 is Sunday and slot 6 is Saturday,
		/// matching the indexer and the Sun to Sat properties.
		/// </summary>
		private string[] _days;

		public DayNames() {
			// Seeds every slot from the current culture's abbreviated names, so the defaults
			// depend on the thread culture at the time the object is built.
			DateTimeFormatInfo info = DateTimeFormatInfo.CurrentInfo;
			_days = new string[DateUtil.DaysPerWeek];
			_days[0] = info.AbbreviatedDayNames[0];
			_days[1] = info.AbbreviatedDayNames[1];
			_days[2] = info.AbbreviatedDayNames[2];
			_days[3] = info.AbbreviatedDayNames[3];
			_days[4] = info.AbbreviatedDayNames[4];
			_days[5] = info.AbbreviatedDayNames[5];
			_days[6] = info.AbbreviatedDayNames[6];
		}

		/// <summary>
		/// Starts from the culture names, then overwrites slots in order from dayNames. A shorter
		/// array leaves the remaining culture names, extra entries are ignored, and a null array
		/// fails at dayNames.Length; for example, {"S","M"} changes only Sunday and Monday.
		/// </summary>
		public DayNames(string[] dayNames) 
	        : this() {
			for (int i = 0; i < DateUtil.DaysPerWeek; i++) {
				if (i < dayNames.Length) {
					_days[i] = dayNames[i];
				}
			}
		}

		[NotifyParentProperty(true)]
		public string this[DayOfWeek index] {
			get {
				return _days[(int)index];
			}
			set {
				_days[(int)index] = value;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string[] Names {
			// Returns the live array, so changes made through it alter this instance.
			get { return _days; }
		}

		[NotifyParentProperty(true),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue("Sun"),
		Description("The string to display for Sunday.")]
		public string Sun {
			get { return _days[0]; }
			set {_days[0] = value; }
		}

		[NotifyParentProperty(true),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue("Mon"),
		Description("The string to display for Monday.")]
		public string Mon {
			get { return _days[1]; }
			set {_days[1] = value; }
		}

		[NotifyParentProperty(true),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue("Tue"),
		Description("The string to display for Tuesday.")]
		public string Tue {
			get { return _days[2]; }
			set {_days[2] = value; }
		}

		[NotifyParentProperty(true),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue("Wed"),
		Description("The string to display for Wednesday.")]
		public string Wed {
			get { return _days[3]; }
			set {_days[3] = value; }
		}

		[NotifyParentProperty(true),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue("Thu"),
		Description("The string to display for Thursday.")]
		public string Thu {
			get { return _days[4]; }
			set {_days[4] = value; }
		}

		[NotifyParentProperty(true),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue("Fri"),
		Description("The string to display for Friday.")]
		public string Fri {
			get { return _days[5]; }
			set {_days[5] = value; }
		}

		[NotifyParentProperty(true),
		RefreshProperties(RefreshProperties.Repaint),
		DefaultValue("Sat"),
		Description("The string to display for Saturday.")]
		public string Sat {
			get { return _days[6]; }
			set {_days[6] = value; }
		}
	}

	internal class FontSerializer {
		private FontSerializer() { }
		
		/// <summary>
		/// Reads the keys Serialize writes under the same prefix. Names is set after Name, and
		/// because FontInfo keeps the two in step, the stored list is what remains.
		/// </summary>
		public static void Deserialize(SerializationInfo info, Style style, string name) {
			style.Font.Bold = info.GetBoolean(name + "Bold");
			style.Font.Italic = info.GetBoolean(name + "Italic");
			style.Font.Name = info.GetString(name + "Name");
			style.Font.Names = (string[])info.GetValue(name + "Names", typeof(string[]));
			style.Font.Overline = info.GetBoolean(name + "Overline");
			UnitType unitType = (UnitType)info.GetInt32(name + "UnitType");
			double unitValue = info.GetDouble(name + "UnitValue");
			FontSize sizeType = (FontSize)info.GetUInt32(name + "SizeType");
			// The unit type and value are always stored but are used only when the size is AsUnit;
			// any other FontSize value is a named size taken as is.
			if (sizeType.Equals(FontSize.AsUnit)) {
				style.Font.Size = new FontUnit(new Unit(unitValue, unitType));
			}
			else {
				style.Font.Size = new FontUnit((FontSize)info.GetUInt32(name + "SizeType"));
			}
			style.Font.Strikeout = info.GetBoolean(name + "Strikeout");
			style.Font.Underline = info.GetBoolean(name + "Underline");
		}

		public static void Serialize(SerializationInfo info, Style style, string name) {
			info.AddValue(name + "Bold", style.Font.Bold);
			info.AddValue(name + "Italic", style.Font.Italic);
			info.AddValue(name + "Name", style.Font.Name);
			info.AddValue(name + "Names", style.Font.Names);
			info.AddValue(name + "Overline", style.Font.Overline);
			// Stored with their enum types; Deserialize reads them back through GetInt32 and
			// GetUInt32.
			info.AddValue(name + "UnitType", style.Font.Size.Unit.Type, typeof(UnitType));
			info.AddValue(name + "UnitValue", style.Font.Size.Unit.Value);
			info.AddValue(name + "SizeType", style.Font.Size.Type, typeof(FontSize));
			info.AddValue(name + "Strikeout", style.Font.Strikeout);
			info.AddValue(name + "Underline", style.Font.Underline);
		}
	}
}
