/*
 * Holds the display settings of a planner header and its two group collections, and reports
 * changes to those collections to a designer. Every PlannerHeader constructor, including the
 * serialization one, attaches GroupsChanged to the insert and remove events of Groups and
 * SubGroups. Because of this, any change to either collection ends in that method. GroupsChanged
 * notifies the owner's IComponentChangeService when an owner with a Site is set, then raises
 * OnHeaderChanged. ForeColor and LineColor keep cached strings in step with their colors.
 * GetObjectData and the protected constructor read and write the same keys. HeaderGroup holds the
 * settings of one collection entry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Web.UI.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BRIRENEX.WebPlanner
{
	/// <summary>
	/// Serialization goes through ISerializable, so the formatter calls GetObjectData and the
	/// protected constructor instead of copying fields. A field added to this class is lost in a
	/// round trip unless both of those members handle it.
	/// </summary>
	[Serializable]
	public class PlannerHeader : ISerializable
	{
		private WebPlannerAlignment _alignment = WebPlannerAlignment.Center;
		/// <summary>
		/// System colors are resolved by name, and their Name property is what GetObjectData writes
		/// for them.
		/// </summary>
		private Color _backColor = Color.FromName("Control");
		private Color _backColorTo = Color.FromName("Window");
		private int _height = 20;
		/// <summary>
		/// This is the backing delegate of OnHeaderChanged. It is null while no handler is
		/// attached, which GroupsChanged checks before invoking it.
		/// </summary>
		private HeaderChangeEventHandler _headerChanged;
		private Color _foreColor = System.Drawing.Color.Black;
		/// <summary>
		/// Holds the cached result of HtmlUtil.RGBtoHex for _foreColor. Only the constructors, the
		/// ForeColor setter and deserialization write it, so assigning _foreColor directly would
		/// leave it out of step.
		/// </summary>
		private string _foreColorHex;
		private Color _lineColor = Color.Silver;
		private string _lineColorHex;
		/// <summary>
		/// Font, GroupFont and SubGroupFont expose the FontInfo of these three Style objects, and
		/// FontSerializer receives each whole Style.
		/// </summary>
		private System.Web.UI.WebControls.Style _style = new System.Web.UI.WebControls.Style();
		private System.Web.UI.WebControls.Style _groupStyle = new System.Web.UI.WebControls.Style();
		private System.Web.UI.WebControls.Style _subGroupStyle = new System.Web.UI.WebControls.Style();
		private HeaderGroupCollection _groups;
		private HeaderGroupCollection _subgroups;
		private bool _updateCaptions = true;
		private bool _visible = true;
		/// <summary>
		/// Stays null after the parameterless or serialization constructor until SetOwner is
		/// called. While it is null, GroupsChanged skips the designer notification but still raises
		/// OnHeaderChanged.
		/// </summary>
		private WebPlanner _owner;
		private HeaderPosition _position = HeaderPosition.Top;

		/// <summary>
		/// Leaves the owner null. The collections are created and subscribed here so that every
		/// insertion or removal reaches GroupsChanged.
		/// </summary>
		public PlannerHeader()
		{						
			this._foreColorHex = HtmlUtil.RGBtoHex(this._foreColor);
			this._lineColorHex = HtmlUtil.RGBtoHex(this._lineColor);
			this._groups = new HeaderGroupCollection();
			this._groups.OnInserted += new CollectionChangeEventHandler(this.GroupsChanged);
			this._groups.OnRemoved += new CollectionChangeEventHandler(this.GroupsChanged);
			this._subgroups = new HeaderGroupCollection();
			this._subgroups.OnInserted += new CollectionChangeEventHandler(this.GroupsChanged);
			this._subgroups.OnRemoved += new CollectionChangeEventHandler(this.GroupsChanged);
		}

		/// <summary>
		/// Does the same setup as the parameterless constructor, but sets the owner first, so
		/// designer notifications work from the first collection change.
		/// </summary>
		public PlannerHeader(WebPlanner Owner)
		{						
			this._owner = Owner;
			this._foreColorHex = HtmlUtil.RGBtoHex(this._foreColor);
			this._lineColorHex = HtmlUtil.RGBtoHex(this._lineColor);
			this._groups = new HeaderGroupCollection();
			this._groups.OnInserted += new CollectionChangeEventHandler(this.GroupsChanged);
			this._groups.OnRemoved += new CollectionChangeEventHandler(this.GroupsChanged);
			this._subgroups = new HeaderGroupCollection();
			this._subgroups.OnInserted += new CollectionChangeEventHandler(this.GroupsChanged);
			this._subgroups.OnRemoved += new CollectionChangeEventHandler(this.GroupsChanged);
		}

		/// <summary>
		/// Restores the state written by GetObjectData. The collections are taken as stored and
		/// their insert and remove handlers are attached here, so changes to restored groups raise
		/// GroupsChanged and OnHeaderChanged; the owner stays null until SetOwner.
		/// </summary>
		protected PlannerHeader(SerializationInfo info, StreamingContext context)
		{
			// Enum values are read back as Int32 under the keys GetObjectData used. Renaming a key
			// or renumbering an enum breaks data stored earlier.
			this._alignment = (WebPlannerAlignment) info.GetInt32("Alignment");
			this._backColor = ColorSerializer.Deserialize(info, "BackColor");
			this._backColorTo = ColorSerializer.Deserialize(info, "BackColorTo");
			this._height = info.GetInt32("Height");
			this._foreColor = ColorSerializer.Deserialize(info, "ForeColor");
			// The cached strings are restored as stored rather than recomputed from the restored
			// colors.
			this._foreColorHex = info.GetString("ForeColorHex");
			this._lineColor = ColorSerializer.Deserialize(info, "LineColor");
			this._lineColorHex = info.GetString("LineColorHex");
			this._updateCaptions = info.GetBoolean("UpdateCaptions");
			this._visible = info.GetBoolean("Visible");
			this._position = (HeaderPosition) info.GetInt32("Position");
			// Field initializers still run for this constructor, so the three Style objects exist
			// before FontSerializer fills them.
			BRIRENEX.WebPlanner.FontSerializer.Deserialize(info, this._style, "Font");
			BRIRENEX.WebPlanner.FontSerializer.Deserialize(info, this._groupStyle, "GroupFont");
			BRIRENEX.WebPlanner.FontSerializer.Deserialize(info, this._subGroupStyle, "SubGroupFont");
			this._groups = (HeaderGroupCollection) info.GetValue("Groups", typeof(HeaderGroupCollection));
			this._subgroups = (HeaderGroupCollection) info.GetValue("SubGroups", typeof(HeaderGroupCollection));
			// The handlers can only be attached after both collections are assigned, because
			// _groups and _subgroups have no initializer and are null before the casts above.
			this._groups.OnInserted += new CollectionChangeEventHandler(this.GroupsChanged);
			this._groups.OnRemoved += new CollectionChangeEventHandler(this.GroupsChanged);
			this._subgroups.OnInserted += new CollectionChangeEventHandler(this.GroupsChanged);
			this._subgroups.OnRemoved += new CollectionChangeEventHandler(this.GroupsChanged);
		}

		/// <summary>
		/// The accessors carry MethodImplOptions.Synchronized and so lock on this instance. This
		/// means concurrent subscribe and unsubscribe calls do not lose delegates combined into
		/// _headerChanged.
		/// </summary>
		public event HeaderChangeEventHandler OnHeaderChanged 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _headerChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _headerChanged -= value; }
		}

		[NotifyParentProperty(true), DefaultValue(WebPlannerAlignment.Center), Category("Appearance"), Description("The alignment of text in the header.")]
		public WebPlannerAlignment Alignment
		{
			get{ return this._alignment;}
			set{ this._alignment = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"Control"),
		Category("Appearance"), 
		Description("The background color of the header.")]
		public Color BackColor
		{
			get{ return this._backColor;}
			set{ this._backColor = value;}
		}
		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"Window"),
		Category("Appearance"), 
		Description("The background color to which the header is transitioned when using a gradient.")]
		public Color BackColorTo
		{
			get{ return this._backColorTo;}
			set{ this._backColorTo = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(null),
		Category("Appearance"), 
		Description("The font used for the text displayed in the header.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] 
		public FontInfo Font
		{
			// There is no setter: callers edit the returned FontInfo in place.
			// DesignerSerializationVisibility.Content makes the designer persist its subproperties
			// rather than the object itself.
			get{ return this._style.Font;}
		}


		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color), "Black"),
		Category("Appearance"), 
		Description("The font color of the header.")]
		public System.Drawing.Color ForeColor
		{
			get{ return this._foreColor;}
			set
			{
				this._foreColor = value;
				// Recomputed on every assignment so that ForeColorHex always matches ForeColor.
				this._foreColorHex = HtmlUtil.RGBtoHex(this._foreColor);
			}
		}

		/// <summary>
		/// Kept out of designer persistence because it is derived from ForeColor.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal string ForeColorHex
		{
			get{ return this._foreColorHex;}
		}
		
		[PersistenceMode(PersistenceMode.InnerProperty),
		Browsable(true),
		Category("Appearance"),
		DefaultValue(null),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		Description("Configure the Webplanner HeaderGroups.")]
		public HeaderGroupCollection Groups
		{
			// There is no setter, so the collection instance stays fixed and the handlers attached
			// in the constructor remain in place.
			get{ return this._groups;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(null),
		Category("Appearance"), 
		Description("The font used for the text displayed in the groupheader.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] 
		public FontInfo GroupFont
		{
			get{ return this._groupStyle.Font;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(null),
		Category("Appearance"), 
		Description("The font used for the text displayed in the subgroupheader.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] 
		public FontInfo SubGroupFont
		{
			get{ return this._subGroupStyle.Font;}
		}
		[
		Browsable(true),
		PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
		DefaultValue(null),
		Category("Appearance"),
		Description("Configure the Webplanner SubHeaderGroups.")]
		public HeaderGroupCollection SubGroups
		{
			get{ return this._subgroups;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(20),
		Category("Appearance"), 
		Description("The height of the header's caption.")]
		public int Height
		{
			get{ return this._height;}
			set
			{
				// Zero is accepted and only negatives throw. For example, Height = -1 raises
				// ArgumentOutOfRangeException and keeps the previous value, while Height = 0 is
				// stored.
				if (value < 0) 
				{
					throw new ArgumentOutOfRangeException("Height", value, "Please specify a value >= zero.");
				}
				this._height = value;
			}
		}

		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color), "Silver"),
		Category("Appearance"), 
		Description("The line color of the header.")]
		public System.Drawing.Color LineColor
		{
			get{ return this._lineColor;}
			set
			{
				this._lineColor = value;
				// Kept in step with _lineColor in the same way ForeColor keeps _foreColorHex.
				this._lineColorHex = HtmlUtil.RGBtoHex(this._lineColor);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal string LineColorHex
		{
			get{ return this._lineColorHex;}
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

		[NotifyParentProperty(true), 
		DefaultValue(true), 
		Category("Behavior"),
		Description("Indicates whether the header captions should be automatically updated with the appropriate date or resource name.")]
		public bool UpdateCaptions
		{
			get{ return this._updateCaptions;}
			set{ this._updateCaptions = value;}
		}

		[NotifyParentProperty(true), 
		DefaultValue(true), 
		Category("Behavior"),
		Description("Indicates whether the header is visible.")]
		public bool Visible
		{
			get{ return this._visible;}
			set{ this._visible = value;}
		}

		/// <summary>
		/// This is an explicit interface implementation, reached only through ISerializable. Colors
		/// are written as their Name string and read back with ColorSerializer.Deserialize under
		/// the same key.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Alignment", this._alignment, typeof(WebPlannerAlignment));
			info.AddValue("BackColor", this._backColor.Name);
			info.AddValue("BackColorTo", this._backColorTo.Name);
			info.AddValue("Height", this._height);
			info.AddValue("ForeColor", this._foreColor.Name);
			info.AddValue("ForeColorHex", this._foreColorHex);
			info.AddValue("LineColor", this._lineColor.Name);
			info.AddValue("LineColorHex", this._lineColorHex);
			info.AddValue("UpdateCaptions", this._updateCaptions);
			info.AddValue("Visible", this._visible);
			// The enum is stored boxed and read back with GetInt32, which converts it through its
			// underlying integer.
			info.AddValue("Position", this._position);
			BRIRENEX.WebPlanner.FontSerializer.Serialize(info, this._style, "Font");
			BRIRENEX.WebPlanner.FontSerializer.Serialize(info, this._groupStyle, "GroupFont");
			BRIRENEX.WebPlanner.FontSerializer.Serialize(info, this._subGroupStyle, "SubGroupFont");
			// The collections are stored as objects, and the deserialization constructor
			// reattaches their insert and remove handlers.
			info.AddValue("Groups", this._groups, typeof(HeaderGroupCollection));
			info.AddValue("SubGroups", this._subgroups, typeof(HeaderGroupCollection));
		}

		/// <summary>
		/// Handles insertions and removals in both Groups and SubGroups. The sender and event
		/// arguments are not used.
		/// </summary>
		private void GroupsChanged(object sender, CollectionChangeEventArgs e)
		{
			IComponentChangeService mic = null;
			// When the owner is missing or has no Site, the service lookup is skipped and mic
			// stays null.
			if (this._owner != null && this._owner.Site != null) 
			{
				mic = (IComponentChangeService) this._owner.Site.GetService(typeof(IComponentChangeService));
				if (mic != null) 
				{
					// OnComponentChanging comes before OnComponentChanged. The null member and
					// values mark the whole owner as changed rather than one property.
					mic.OnComponentChanging(this._owner, null);
				}
			}
			if (mic != null) 
			{
				// Checked again outside the first block, so OnComponentChanged runs only when the
				// service was found.
				mic.OnComponentChanged(this._owner, null, null, null);
			}
			if (this._headerChanged != null)
			{
				// Raised after the designer calls, whether or not an owner is set. Handlers
				// receive this header as the sender and an empty EventArgs.
				this._headerChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Needed after the parameterless or serialization constructor, since until this is called
		/// group changes do not reach a designer.
		/// </summary>
		public void SetOwner(WebPlanner owner)
		{
			this._owner=owner;
		}
	}

	/// <summary>
	/// ToolboxItem(false) keeps this class out of the toolbox.
	/// </summary>
	[ToolboxItem(false), Serializable]
	public class HeaderGroup : ICloneable
	{
		private string _caption;
		private string _name;
		private PlannerHeader _owner;
		private int _span;
		private Color _backColor = Color.FromName("Control");
		private Color _backColorTo = Color.FromName("Window");

		/// <summary>
		/// Sets Caption and Name to empty and Span to 1. The colors repeat the values from the
		/// field initializers.
		/// </summary>
		public HeaderGroup()
		{
			this._caption = string.Empty;
			this._name = string.Empty;
			this._span = 1;
			this._backColor = Color.FromName("Control");
			this._backColorTo = Color.FromName("Window");
		}

		/// <summary>
		/// Chains to the parameterless constructor, so its defaults apply before Name is set.
		/// </summary>
		public HeaderGroup(string name) : this()
		{
			this._name = name;
		}
		
		/// <summary>
		/// Does not chain to the parameterless constructor, so Caption and Name stay null and Span
		/// is 0. The colors still get their field initializers.
		/// </summary>
		public HeaderGroup(PlannerHeader owner)
		{
			this._owner = owner;
		}

		/// <summary>
		/// Does not chain either, so Name stays null and Owner is unset.
		/// </summary>
		public HeaderGroup(string caption, int span)
		{
			this._caption = caption;
			this._span = span;
		}

		public string Caption
		{
			get{ return this._caption;}
			set{ this._caption = value;}
		}

		public string Name
		{
			get{ return this._name;}
			set{ this._name = value;}
		}
		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"Control"),
		Category("Appearance"), 
		Description("The background color of the header.")]
		public Color BackColor
		{
			get{ return this._backColor;}
			set{ this._backColor = value;}
		}
		[NotifyParentProperty(true), 
		DefaultValue(typeof(System.Drawing.Color),"Window"),
		Category("Appearance"), 
		Description("The background color to which the header is transitioned when using a gradient.")]
		public Color BackColorTo
		{
			get{ return this._backColorTo;}
			set{ this._backColorTo = value;}
		}
		public int Span
		{
			get{ return this._span;}
			set{ this._span = value;}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
		Browsable(false)]
		public PlannerHeader Owner
		{
			get{ return this._owner;}
			set{ this._owner = value;}
		}

		public object Clone()
		{
			return new HeaderGroup();
		}
	}
}
