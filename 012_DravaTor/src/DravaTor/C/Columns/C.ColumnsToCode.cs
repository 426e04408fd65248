/*
 * Defines four kinds of form column (a map, a single-choice list, a multi-choice list and a small
 * grid), each of which mirrors one row of the scolumns table. A constructor given a nonzero id
 * copies that row's fields from ColumnInfo.FromCache and loads the column's rights, while id 0
 * leaves the field defaults in place for a new column. Callers then change properties and call
 * Save, which writes every field through a DataSaver keyed by the id, keeps the id that Execute
 * returns, and stores the rights under that id. The two list types also own a physical database
 * column. When no dbname is known, their Save derives a unique one and creates that column, and
 * ListBox also drops, creates or rebuilds an index by comparing the loaded index settings with the
 * current ones.
 */
namespace DravaTor.C.Columns
{
	/// <summary>
	/// Map column settings. Zoom is kept in the texttype field and DenyOpen in byvalues, so these
	/// names differ between the object and the table.
	/// </summary>
	internal class Map
	{
		#region Constant

		/// <summary>
		/// Fixed positions 0 to 4, one for each kind of map value.
		/// </summary>
		public const int ColumnLongitude = 0;
		public const int ColumnLatitude  = 1;
		public const int ColumnText      = 2;
		public const int ColumnLine      = 3;
		public const int ColumnMarker    = 4;

		#endregion

		#region Variable

		private int id;
		private int form;
		private bool system;

		private int query;
		private bool denyOpen;
		private int sortid = 1000;
		private string name = "";
		private int zoom = 7;
		private string width = "";
		private string height = "";

		/// <summary>
		/// Starts as C.Rights.Default and is replaced by the loaded rights whenever the constructor
		/// gets a nonzero id.
		/// </summary>
		private System.Collections.ArrayList rights = C.Rights.Default;

		#endregion

		#region Constructor

		/// <summary>
		/// An id of 0 returns at once and leaves the defaults for a new column: sortid 1000, zoom 7
		/// and empty strings. For any other id the fields come from the cached row. If no row is
		/// found, this.id stays 0, but the rights are still loaded for the given id.
		/// </summary>
		public Map(int id, DbConnection conn)
		{
			if (id == 0)
				return;

			System.Data.DataRow row = ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form   = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);
				this.name   = row["name"].ToString();
				this.width  = row["width"].ToString();
				this.height = row["height"].ToString();
				// For map columns, texttype holds the zoom level.
				this.zoom   = Parser.ToInt32(row["texttype"]);
				this.query  = Parser.ToInt32(row["query"]);
				this.denyOpen = Parser.ToBool(row["byvalues"]);
			}

			rights = ColumnInfo.LoadRights(id, conn);
		}

		#endregion

		#region Property

		/// <summary>
		/// Read-only: it changes only in the constructor or when Save takes the value returned by
		/// DataSaver.Execute.
		/// </summary>
		public int ID
		{
			get { return id; }
		}

		/// <summary>
		/// Write-only: sets the owning form number that Save writes to the form field.
		/// </summary>
		public int Form
		{
			set { this.form = value; }
		}

		public bool System
		{
			get { return system; }
			set { this.system = value; }
		}

		public string Name
		{
			get { return name; }
			set { this.name = value; }
		}

		public string Width
		{
			get { return width; }
			set { this.width = value; }
		}

		public string Height
		{
			get { return height; }
			set { this.height = value; }
		}

		public int Zoom
		{
			get { return zoom; }
			set { this.zoom = value; }
		}

		public int Query
		{
			get { return query; }
			set { this.query = value; }
		}

		public bool DenyOpen
		{
			get { return denyOpen; }
			set { this.denyOpen = value; }
		}

		public System.Collections.ArrayList Rights
		{
			get { return this.rights; }
			set { this.rights = value; }
		}

		#endregion

		#region Method

		/// <summary>
		/// Writes all fields to scolumns through a DataSaver built with the current id. It keeps
		/// the id that Execute returns, so that a later Save and the rights write both use it. It
		/// then saves the rights with the same command and returns the id.
		/// </summary>
		public int Save(DbCommand cmd)
		{
			// The current id is 0 for a column that was never loaded or saved.
			DataSaver ds = new DataSaver("scolumns", this.id, cmd);

			// Booleans are written as their ToString text, True or False.
			ds.Add("system",   this.system.ToString());
			ds.Add("form",     this.form);
			ds.Add("sortid",   this.sortid);
			ds.Add("type",     "Map");

			ds.Add("name", this.name);
			// An empty width or height is stored as NULL rather than an empty string; any other
			// text is written as it is.
			if (this.width == "")
				ds.Add("width", global::System.DBNull.Value);
			else
				ds.Add("width", this.width);
			if (this.height == "")
				ds.Add("height", global::System.DBNull.Value);
			else
				ds.Add("height", this.height);
			ds.Add("texttype", this.zoom);
			ds.Add("query", this.query);
			ds.Add("byvalues", this.denyOpen.ToString());
			// visible is always written as True; Map has no property that changes it.
			ds.Add("visible", true.ToString());

			this.id = ds.Execute();

			// Rights are saved after Execute so that they are stored under the id it returned.
			C.Rights.Save_Column(this.id, this.rights, cmd);

			return this.id;
		}

		#endregion
	}

	/// <summary>
	/// List box column. Besides its scolumns row it owns a database column and possibly an index,
	/// so renames, length changes and index switches become extra statements that Save runs.
	/// </summary>
	internal class ListBox
	{
		#region Constant

		public const int ValuesType_UserDefined = 0;
		public const int ValuesType_Query       = 1;

		#endregion

		#region Variable

		private int id;
		private int form;
		private bool system;
		private bool systemname;
		private bool index;
		/// <summary>
		/// index2 and indexcolumns2 hold the index settings as loaded, while index and indexcolumns
		/// are the editable ones. Save compares each pair to decide whether to drop, create or
		/// rebuild the index.
		/// </summary>
		private bool index2;
		private bool allowChanges;
		private bool snaptoprevious;

		private int sortid = 1000;
		private string name = "";
		private string name2 = "";
		/// <summary>
		/// Null until it is loaded or set. A null name at Save makes Save generate one and create
		/// the database column.
		/// </summary>
		private string dbname;
		private string indexcolumns = "";
		private string indexcolumns2 = "";
		/// <summary>
		/// Created on first use by NewDbName or MaxLength. It collects the statements those setters
		/// queue, and Save runs them first.
		/// </summary>
		private MultipleDataSaver onsave;
		/// <summary>
		/// Passed on to ColumnInfo.SetNewMaxLength.
		/// </summary>
		private DravaTor.DravaTorDictionary2 dictionary;
		private int valuesType;
		private string values = "";
		private int valuesQuery;
		private int defaultType;
		private string def = "";
		private int query;
		private bool useEver;
		private string width = "150";
		private string width2 = "";
		/// <summary>
		/// 50 for a new list box; a loaded length of 0 becomes 250 instead.
		/// </summary>
		private int maxLength = 50;
		private int rows = 5;
		private bool requiredField = true;
		private string onblur = "";
		private string onchange = "";
		private string onclick = "";
		private string onfocus = "";
		private int helpType;
		private string helpText = "";
		private int helpQuery;
		private bool showFilter;
		private int filterQuery;
		private string buttonTitle = "";
		private string buttonOnClick = "";
		private string buttonWidth = "";
		private bool multipleAssignment;
		private int filterRpp;
		private System.Collections.ArrayList rights = C.Rights.Default;
		private bool visible = true;
		private string pickerToolTip = "";

		#endregion

		#region Constructor

		/// <summary>
		/// The dictionary is stored before the id check, so a new list box with id 0 still has it
		/// for later MaxLength changes.
		/// </summary>
		public ListBox(int id, DravaTor.DravaTorDictionary2 dictionary, DbConnection conn)
		{
			this.dictionary = dictionary;

			if (id == 0)
				return;

			System.Data.DataRow row = ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form   = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);
				this.name   = row["name"].ToString();
				this.name2  = row["name2"].ToString();
				this.dbname = row["dbname"].ToString();
				// Both members of each pair get the same stored value, so they start equal. No
				// index work happens unless a caller changes Index or IndexColumns.
				this.index  = this.index2 = Parser.ToBool(row["indexcolumn"]);
				this.indexcolumns = this.indexcolumns2 = row["indexcolumns"].ToString();
				this.valuesType   = Parser.ToInt32(row["values_type"]);
				this.values       = row["val"].ToString();
				this.valuesQuery  = Parser.ToInt32(row["valuesquery"]);
				this.defaultType  = Parser.ToInt32(row["default_type"]);
				this.def          = row["def"].ToString();
				this.query        = Parser.ToInt32(row["query"]);
				this.useEver      = Parser.ToBool(row["default_useever"]);
				this.width        = row["width"].ToString();
				this.width2       = row["width2"].ToString();
				this.maxLength    = Parser.ToInt32(row["maxlength"]);
				// A stored max length of 0 is read as 250.
				if (maxLength == 0)
					this.maxLength = 250;
				// rows is turned into a string before parsing, unlike the other integer fields.
				this.rows            = Parser.ToInt32(row["rows"].ToString());
				this.requiredField   = Parser.ToBool(row["requiredfield"]);
				this.allowChanges    = Parser.ToBool(row["allowchanges"]);
				this.snaptoprevious  = Parser.ToBool(row["snaptoprevious"]);
				this.onblur          = row["onblur"].ToString();
				this.onchange        = row["onchange"].ToString();
				this.onclick         = row["onclick"].ToString();
				this.onfocus         = row["onfocus"].ToString();
				this.helpType        = Parser.ToInt32(row["help_type"]);
				this.helpText        = row["help_text"].ToString();
				this.helpQuery       = Parser.ToInt32(row["helpquery"]);
				this.buttonTitle     = row["button_title"].ToString();
				this.buttonOnClick   = row["button_onclick"].ToString();
				this.buttonWidth     = row["button_width"].ToString();
				this.showFilter      = Parser.ToBool(row["showfilter"]);
				this.filterQuery     = Parser.ToInt32(row["filterquery"]);
				this.multipleAssignment = Parser.ToBool(row["multipleassignment"]);
				this.filterRpp       = Parser.ToInt32(row["filterrpp"]);
				this.visible         = Parser.ToBool(row["visible"]);
				this.pickerToolTip   = row["pickertooltip"].ToString();
			}

			rights = ColumnInfo.LoadRights(id, conn);
		}

		#endregion

		#region Property

		public int ID
		{
			get { return id; }
		}

		public int Form
		{
			set { this.form = value; }
		}

		public int SortID
		{
			get { return sortid; }
			set { this.sortid = value; }
		}

		public bool System
		{
			get { return system; }
			set { this.system = value; }
		}

		/// <summary>
		/// Write-only. When Save generates a dbname, it passes the negation of this flag to
		/// DbColumn.UniqueName.
		/// </summary>
		public bool SystemName
		{
			set { this.systemname = value; }
		}

		public string Name
		{
			get { return name; }
			set { this.name = value; }
		}

		public string Name2
		{
			get { return name2; }
			set { this.name2 = value; }
		}

		public string DbName
		{
			get { return this.dbname; }
			set { this.dbname = value; }
		}

		/// <summary>
		/// Renaming goes through ColumnInfo.SetNewDbName, which receives dbname, the four event
		/// scripts and the button click script by reference and may change them. It queues its
		/// statements into onsave. The loaded index2 flag is passed, not the edited one.
		/// </summary>
		public string NewDbName
		{
			set
			{
				if (this.onsave == null)
					this.onsave = new MultipleDataSaver();
				ColumnInfo.SetNewDbName(this.id, "ListBox", null, this.index2, this.form, ref this.dbname, value, ref this.onblur, ref this.onchange, ref this.onclick, ref this.onfocus, ref this.buttonOnClick, this.onsave, null);
			}
		}

		public int ValuesType
		{
			get { return valuesType; }
			set { this.valuesType = value; }
		}

		public string Values
		{
			get { return values; }
			set { this.values = value; }
		}

		public int ValuesQuery
		{
			get { return valuesQuery; }
			set { this.valuesQuery = value; }
		}

		public int DefaultType
		{
			get { return defaultType; }
			set { this.defaultType = value; }
		}

		public string Default
		{
			get { return def; }
			set { this.def = value; }
		}

		public int Query
		{
			get { return query; }
			set { this.query = value; }
		}

		public bool UseEver
		{
			get { return useEver; }
			set { this.useEver = value; }
		}

		/// <summary>
		/// The setter does not assign the field itself. It hands the current and new length to
		/// ColumnInfo.SetNewMaxLength by reference, so that call decides whether maxLength changes,
		/// and any statements are queued into onsave.
		/// </summary>
		public int MaxLength
		{
			get { return maxLength; }
			set
			{
				if (this.onsave == null) this.onsave = new MultipleDataSaver();
				ColumnInfo.SetNewMaxLength(this.id, this.dbname, this.form, "ListBox", null, this.index2, this.indexcolumns2, ref this.maxLength, value, this.onsave, this.dictionary);
			}
		}

		public string Width
		{
			get { return width; }
			set { this.width = value; }
		}

		public string Width2
		{
			get { return width2; }
			set { this.width2 = value; }
		}

		public int Rows
		{
			get { return rows; }
			set { this.rows = value; }
		}

		public bool Index
		{
			get { return index; }
			set { this.index = value; }
		}

		public string IndexColumns
		{
			get { return indexcolumns; }
			set { this.indexcolumns = value; }
		}

		public bool RequiredField
		{
			get { return requiredField; }
			set { this.requiredField = value; }
		}

		public bool AllowChanges
		{
			get { return this.allowChanges; }
			set { this.allowChanges = value; }
		}

		public bool SnapToPrevious
		{
			get { return this.snaptoprevious; }
			set { this.snaptoprevious = value; }
		}

		public string OnBlur
		{
			get { return onblur; }
			set { this.onblur = value; }
		}

		public string OnChange
		{
			get { return onchange; }
			set { this.onchange = value; }
		}

		public string OnClick
		{
			get { return onclick; }
			set { this.onclick = value; }
		}

		public string OnFocus
		{
			get { return onfocus; }
			set { this.onfocus = value; }
		}

		public int HelpType
		{
			get { return helpType; }
			set { this.helpType = value; }
		}

		public string HelpText
		{
			get { return helpText; }
			set { this.helpText = value; }
		}

		public int HelpQuery
		{
			get { return helpQuery; }
			set { this.helpQuery = value; }
		}

		public string ButtonTitle
		{
			get { return this.buttonTitle; }
			set { this.buttonTitle = value; }
		}

		public string ButtonOnClick
		{
			get { return this.buttonOnClick; }
			set { this.buttonOnClick = value; }
		}

		public string ButtonWidth
		{
			get { return this.buttonWidth; }
			set { this.buttonWidth = value; }
		}

		public bool ShowFilter
		{
			get { return showFilter; }
			set { this.showFilter = value; }
		}

		public int FilterQuery
		{
			get { return filterQuery; }
			set { this.filterQuery = value; }
		}

		public bool MultipleAssignment
		{
			get { return multipleAssignment; }
			set { this.multipleAssignment = value; }
		}

		public int FilterRpp
		{
			get { return filterRpp; }
			set { this.filterRpp = value; }
		}

		public System.Collections.ArrayList Rights
		{
			get { return this.rights; }
			set { this.rights = value; }
		}

		public bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; }
		}

		public string PickerToolTip
		{
			get { return this.pickerToolTip; }
			set { this.pickerToolTip = value; }
		}

		#endregion

		#region Method

		/// <summary>
		/// Steps run in this order: queued rename or length statements, then the scolumns row, then
		/// the column or index statements, then the rights. The language is used only to translate
		/// the display name when a dbname must be generated. Returns the id from DataSaver.
		/// </summary>
		public int Save(string language, DbCommand cmd)
		{
			// onsave is null when neither NewDbName nor MaxLength was set, and then nothing runs
			// here.
			if (this.onsave != null) this.onsave.Execute(cmd);

			// Captured before Execute replaces id, because the index checks below must know
			// whether the column had an id when Save began.
			bool newColumn = (id == 0);
			FormInfo form = null;

			DataSaver ds = new DataSaver("scolumns", this.id, cmd);

			ds.Add("system", this.system.ToString());
			ds.Add("form",   this.form);
			ds.Add("sortid", this.sortid);
			ds.Add("type",   "ListBox");

			ds.Add("name",  this.name);
			ds.Add("name2", this.name2);
			// A null dbname means no database column is known yet. A FormInfo for the owning form
			// is loaded, and a unique column name is built from the translated display name within
			// the form's table. The non-null form then tells the code below to create the column.
			if (this.dbname == null)
			{
				form = new FormInfo(this.form, null);
				ds.Add("dbname", this.dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(this.name, language), form.DbName, !this.systemname, cmd));
			}
			else
				ds.Add("dbname", this.dbname);

			ds.Add("indexcolumn", this.index.ToString());
			ds.Add("indexcolumns", this.indexcolumns);

			ds.Add("values_type", this.valuesType);
			ds.Add("val", this.values);
			ds.Add("valuesquery", this.valuesQuery);
			ds.Add("default_type", this.defaultType);
			ds.Add("def", this.def);
			ds.Add("query", this.query);
			ds.Add("default_useever", this.useEver.ToString());
			if (this.width == "")
				ds.Add("width", global::System.DBNull.Value);
			else
				ds.Add("width", this.width);
			// width2 is stored as an integer, and a value that parses to 0 is saved as NULL. For
			// example, "120" is written as 120.
			int width2int = Parser.ToInt32(this.width2);
			if (width2int == 0)
				ds.Add("width2", global::System.DBNull.Value);
			else
				ds.Add("width2", width2int);
			ds.Add("maxlength", this.maxLength);
			ds.Add("rows",  this.rows);
			ds.Add("requiredfield", this.requiredField.ToString());
			ds.Add("allowchanges",  this.allowChanges.ToString());
			ds.Add("snaptoprevious", this.snaptoprevious.ToString());
			ds.Add("onblur",   this.onblur);
			ds.Add("onchange", this.onchange);
			ds.Add("onclick",  this.onclick);
			ds.Add("onfocus",  this.onfocus);

			ds.Add("help_type", this.helpType);
			ds.Add("help_text", this.helpText);
			ds.Add("helpquery", this.helpQuery);
			ds.Add("button_title", this.buttonTitle);
			ds.Add("button_onclick", this.buttonOnClick);
			// An empty button width is stored as NULL.
			if (this.buttonWidth == "")
				ds.Add("button_width", global::System.DBNull.Value);
			else
				ds.Add("button_width", this.buttonWidth);
			ds.Add("showfilter", this.showFilter.ToString());
			ds.Add("filterquery", this.filterQuery);

			ds.Add("multipleassignment", this.multipleAssignment.ToString());
			ds.Add("filterrpp", this.filterRpp);
			ds.Add("visible", this.visible.ToString());
			ds.Add("pickertooltip", this.pickerToolTip);

			this.id = ds.Execute();

			// Collects the column and index statements so they run together after the row is
			// saved, using the id that Execute returned.
			MultipleDataSaver mDs = new MultipleDataSaver();
			// Reached only when a dbname was just generated. The physical column is created with a
			// type from DbType.Get, sized by maxLength, and with the current index settings.
			if (form != null)
				ColumnInfo.Create(form.ID, form.DbName, this.id, this.dbname, DbType.Get("ListBox", null, maxLength, cmd.Driver), this.index, this.indexcolumns, cmd, mDs);
			else
			{
				// Index maintenance applies only to columns that had an id when Save began.
				if (!newColumn)
				{
					// Indexcolumn saving

					// Index drop checking
					if (this.index2 && !this.index)
					{
						// The column was indexed and no longer is, so only a drop is queued.
						form = new FormInfo(this.form, null);
						DbColumn.DeleteIndex(this.id, this.dbname, form.ID, form.DbName, cmd.Driver, mDs);
					}
					// Index create checking
					else if (!this.index2 && this.index)
					{
						form = new FormInfo(this.form, null);
						DbColumn.CreateIndex(this.id, this.dbname, form.ID, form.DbName, this.indexcolumns, cmd.Driver, mDs);
					}
					// Index column changes checking
					else if (this.index && this.indexcolumns2 != this.indexcolumns)
					{
						// For example, index stays on but indexcolumns changes from "a" to "a,b":
						// the old index is dropped, then a new one is built over the new list.
						form = new FormInfo(this.form, null);
						DbColumn.DeleteIndex(this.id, this.dbname, form.ID, form.DbName, cmd.Driver, mDs);
						DbColumn.CreateIndex(this.id, this.dbname, form.ID, form.DbName, this.indexcolumns, cmd.Driver, mDs);
					}
				}
			}
			// Called even when nothing was queued, through the same command as the row write.
			mDs.Execute(cmd);

			C.Rights.Save_Column(this.id, this.rights, cmd);
			return this.id;
		}

		#endregion
	}

	/// <summary>
	/// Multi-select list column. It follows the ListBox pattern but has no index, max length,
	/// button or filter settings, and it uses a wider default width.
	/// </summary>
	internal class MultiListBox
	{
		#region Constant

		/// <summary>
		/// Default width for a new column, and the width written when Width is empty at Save.
		/// </summary>
		public const int MinimumWidth = 350;

		public const int ValuesType_UserDefined = 0;
		public const int ValuesType_Query       = 1;

		#endregion

		#region Variable

		private int id;
		private int form;
		private bool system;
		private bool systemname;
		private bool snaptoprevious;

		private int sortid = 1000;
		private string name = "";
		private MultipleDataSaver onsave;
		private string name2 = "";
		private string dbname;
		private string width = MinimumWidth.ToString();
		private string width2 = "";
		private int rows = 8;
		private int defaultType;
		private string def = "";
		private int valuesType;
		private string values = "";
		private int valuesQuery;
		private int query;
		private bool useEver;
		private bool requiredField = true;
		private string onchange = "";
		private int helpType;
		private string helpText = "";
		private int helpQuery;
		private bool showFilter;
		/// <summary>
		/// onblur, onclick, onfocus and buttonOnClick are never read from the row or saved. They
		/// are passed by reference to SetNewDbName by NewDbName.
		/// </summary>
		private string onblur = "";
		private string onclick = "";
		private string onfocus = "";
		private string buttonOnClick = "";
		private System.Collections.ArrayList rights = C.Rights.Default;
		private bool visible = true;

		#endregion

		#region Constructor

		/// <summary>
		/// Uses the same loading pattern as Map. An id of 0 keeps the defaults, including width 350
		/// and 8 rows.
		/// </summary>
		public MultiListBox(int id, DbConnection conn)
		{
			if (id == 0)
				return;

			System.Data.DataRow row = ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form   = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);
				this.name   = row["name"].ToString();
				this.name2  = row["name2"].ToString();
				this.dbname = row["dbname"].ToString();
				this.valuesType = Parser.ToInt32(row["values_type"]);
				this.values     = row["val"].ToString();
				this.valuesQuery = Parser.ToInt32(row["valuesquery"]);
				this.defaultType = Parser.ToInt32(row["default_type"]);
				this.def         = row["def"].ToString();
				this.query       = Parser.ToInt32(row["query"]);
				this.useEver     = Parser.ToBool(row["default_useever"]);
				this.width       = row["width"].ToString();
				this.width2      = row["width2"].ToString();
				this.rows        = Parser.ToInt32(row["rows"].ToString());
				this.requiredField = Parser.ToBool(row["requiredfield"]);
				this.snaptoprevious = Parser.ToBool(row["snaptoprevious"]);
				this.onchange      = row["onchange"].ToString();
				this.helpType      = Parser.ToInt32(row["help_type"]);
				this.helpText      = row["help_text"].ToString();
				this.helpQuery     = Parser.ToInt32(row["helpquery"]);
				this.showFilter    = Parser.ToBool(row["showfilter"]);
				this.visible       = Parser.ToBool(row["visible"]);
			}

			rights = ColumnInfo.LoadRights(id, conn);
		}

		#endregion

		#region Property

		public int ID
		{
			get { return id; }
		}

		public int Form
		{
			set { form = value; }
		}

		public int SortID
		{
			get { return sortid; }
			set { this.sortid = value; }
		}

		public bool System
		{
			get { return system; }
			set { this.system = value; }
		}

		public bool SystemName
		{
			set { this.systemname = value; }
		}

		public string Name
		{
			get { return name; }
			set { this.name = value; }
		}

		public string Name2
		{
			get { return this.name2; }
			set { this.name2 = value; }
		}

		public string DbName
		{
			get { return this.dbname; }
			set { this.dbname = value; }
		}

		public string NewDbName
		{
			set
			{
				if (this.onsave == null)
					this.onsave = new MultipleDataSaver();
				// The index flag is passed as false, since this type keeps no index.
				ColumnInfo.SetNewDbName(this.id, "MultiListBox", null, false, this.form, ref this.dbname, value, ref this.onblur, ref this.onchange, ref this.onclick, ref this.onfocus, ref this.buttonOnClick, this.onsave, null);
			}
		}

		public int ValuesType
		{
			get { return this.valuesType; }
			set { this.valuesType = value; }
		}

		public string Values
		{
			get { return this.values; }
			set { this.values = value; }
		}

		public int ValuesQuery
		{
			get { return this.valuesQuery; }
			set { this.valuesQuery = value; }
		}

		public int DefaultType
		{
			get { return this.defaultType; }
			set { this.defaultType = value; }
		}

		public string Default
		{
			get { return this.def; }
			set { this.def = value; }
		}

		public int Query
		{
			get { return this.query; }
			set { this.query = value; }
		}

		public bool UseEver
		{
			get { return this.useEver; }
			set { this.useEver = value; }
		}

		public string Width
		{
			get { return this.width; }
			set { this.width = value; }
		}

		public string Width2
		{
			get { return this.width2; }
			set { this.width2 = value; }
		}

		public int Rows
		{
			get { return rows; }
			set { this.rows = value; }
		}

		public bool RequiredField
		{
			get { return this.requiredField; }
			set { this.requiredField = value; }
		}

		public bool SnapToPrevious
		{
			get { return this.snaptoprevious; }
			set { this.snaptoprevious = value; }
		}

		public string OnChange
		{
			get { return this.onchange; }
			set { this.onchange = value; }
		}

		public int HelpType
		{
			get { return this.helpType; }
			set { this.helpType = value; }
		}

		public string HelpText
		{
			get { return this.helpText; }
			set { this.helpText = value; }
		}

		public int HelpQuery
		{
			get { return this.helpQuery; }
			set { this.helpQuery = value; }
		}

		public bool ShowFilter
		{
			get { return this.showFilter; }
			set { this.showFilter = value; }
		}

		public System.Collections.ArrayList Rights
		{
			get { return this.rights; }
			set { this.rights = value; }
		}

		public bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; }
		}

		#endregion

		#region Method

		/// <summary>
		/// Uses the same order as ListBox.Save, without the index step: pending rename statements,
		/// then the row, then the database column (only when a dbname had to be generated), then
		/// the rights.
		/// </summary>
		public int Save(string language, DbCommand cmd)
		{
			// Runs only if NewDbName was set since the object was built.
			if (this.onsave != null) this.onsave.Execute(cmd);

			FormInfo form = null;

			DataSaver ds = new DataSaver("scolumns", this.id, cmd);

			ds.Add("system", this.system.ToString());
			ds.Add("form",   this.form);
			ds.Add("sortid", this.sortid);
			ds.Add("type",   "MultiListBox");

			ds.Add("name",  this.name);
			ds.Add("name2", this.name2);
			if (this.dbname == null)
			{
				form = new FormInfo(this.form, null);
				ds.Add("dbname", this.dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(this.name, language), form.DbName, !this.systemname, cmd));
			}
			else
				ds.Add("dbname", this.dbname);

			ds.Add("values_type", this.valuesType);
			ds.Add("val", this.values);
			ds.Add("valuesquery", this.valuesQuery);
			ds.Add("default_type", this.defaultType);
			ds.Add("def", this.def);
			ds.Add("query", this.query);
			ds.Add("default_useever", this.useEver.ToString());
			// Unlike the other types, an empty width is replaced by 350 rather than NULL.
			if (this.width == "")
				ds.Add("width", MinimumWidth.ToString());
			else
				ds.Add("width", this.width);
			int width2int = Parser.ToInt32(this.width2);
			if (width2int == 0)
				ds.Add("width2", global::System.DBNull.Value);
			else
				ds.Add("width2", width2int);
			ds.Add("rows",  this.rows);
			ds.Add("requiredfield", this.requiredField.ToString());
			ds.Add("snaptoprevious", this.snaptoprevious.ToString());
			ds.Add("onchange", this.onchange);

			ds.Add("help_type", this.helpType);
			ds.Add("help_text", this.helpText);
			ds.Add("helpquery", this.helpQuery);
			ds.Add("showfilter", this.showFilter.ToString());
			ds.Add("visible", this.visible.ToString());

			this.id = ds.Execute();

			if (form != null)
			{
				MultipleDataSaver mDs = new MultipleDataSaver();
				// The column type is requested with length 0, and the column is created without an
				// index.
				ColumnInfo.Create(form.ID, form.DbName, this.id, this.dbname, DbType.Get("MultiListBox", null, 0, cmd.Driver), false, null, cmd, mDs);
				mDs.Execute(cmd);
			}

			C.Rights.Save_Column(this.id, this.rights, cmd);
			return this.id;
		}

		#endregion
	}

	/// <summary>
	/// Small grid column bound to a query. Several properties are kept in fields with other names:
	/// FillTimeGaps in time, DenyOpen in byvalues, PlainText in hidefooter and Rpp in rows.
	/// </summary>
	internal class LiteDataGrid
	{
		#region Variable

		private int id;
		private int form;
		private bool system;

		private int sortid = 1000;
		private string name = "";
		private int query;
		/// <summary>
		/// Rows per page: 10 for a new grid, and also when the stored value is 0.
		/// </summary>
		private int rpp = 10;
		private string width = "";
		private bool readOnly = true;
		private bool showGrid = true;
		private bool fillTimeGaps;
		private bool showFooter;
		private bool denyOpen;
		private bool plainText;
		private bool snaptoprevious;
		private System.Collections.ArrayList rights = C.Rights.Default;

		#endregion

		#region Constructor

		public LiteDataGrid(int id, DbConnection conn)
		{
			if (id == 0)
				return;

			System.Data.DataRow row = ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id          = id;
				this.system      = Parser.ToBool(row["system"]);
				this.form        = Parser.ToInt32(row["form"]);
				this.sortid      = Parser.ToInt32(row["sortid"]);
				this.name        = row["name"].ToString();
				this.query       = Parser.ToInt32(row["query"]);
				this.width       = row["width"].ToString();
				this.readOnly    = Parser.ToBool(row["readonly"]);
				this.showGrid    = Parser.ToBool(row["showgrid"]);
				this.fillTimeGaps = Parser.ToBool(row["time"]);
				this.showFooter  = Parser.ToBool(row["showfooter"]);
				this.denyOpen    = Parser.ToBool(row["byvalues"]);
				this.plainText   = Parser.ToBool(row["hidefooter"]);
				this.snaptoprevious = Parser.ToBool(row["snaptoprevious"]);
				this.rpp         = Parser.ToInt32(row["rows"].ToString());
				// For example, a stored rows value of 0 gives Rpp 10, while 25 gives 25.
				if (rpp == 0)
					this.rpp = 10;
			}

			rights = ColumnInfo.LoadRights(id, conn);
		}

		#endregion

		#region Property

		public int ID
		{
			get { return id; }
		}

		public int Form
		{
			set { this.form = value; }
		}

		public int SortID
		{
			get { return sortid; }
			set { this.sortid = value; }
		}

		public bool System
		{
			get { return system; }
			set { this.system = value; }
		}

		public string Name
		{
			get { return name; }
			set { this.name = value; }
		}

		public int Query
		{
			get { return query; }
			set { this.query = value; }
		}

		public string Width
		{
			get { return width; }
			set { this.width = value; }
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set { this.readOnly = value; }
		}

		public bool ShowGrid
		{
			get { return showGrid; }
			set { this.showGrid = value; }
		}

		public bool FillTimeGaps
		{
			get { return fillTimeGaps; }
			set { this.fillTimeGaps = value; }
		}

		public bool ShowFooter
		{
			get { return showFooter; }
			set { this.showFooter = value; }
		}

		public bool DenyOpen
		{
			get { return denyOpen; }
			set { this.denyOpen = value; }
		}

		public bool PlainText
		{
			get { return this.plainText; }
			set { this.plainText = value; }
		}

		public bool SnapToPrevious
		{
			get { return this.snaptoprevious; }
			set { this.snaptoprevious = value; }
		}

		public int Rpp
		{
			get { return rpp; }
			set { this.rpp = value; }
		}

		public System.Collections.ArrayList Rights
		{
			get { return this.rights; }
			set { this.rights = value; }
		}

		#endregion

		#region Method

		/// <summary>
		/// Writes the row and then the rights, as Map.Save does. No database column is created for
		/// a grid.
		/// </summary>
		public int Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("scolumns", this.id, cmd);

			ds.Add("system", this.system.ToString());
			ds.Add("form",   this.form);
			ds.Add("sortid", this.sortid);
			ds.Add("type",   "LiteDataGrid");

			ds.Add("name", this.name);

			ds.Add("query", this.query);
			if (this.width == "")
				ds.Add("width", global::System.DBNull.Value);
			else
				ds.Add("width", this.width);
			ds.Add("readonly", this.readOnly.ToString());
			ds.Add("showgrid", this.showGrid.ToString());
			ds.Add("time", this.fillTimeGaps.ToString());
			ds.Add("showfooter", this.showFooter.ToString());
			ds.Add("byvalues", this.denyOpen.ToString());
			ds.Add("hidefooter", this.plainText.ToString());
			ds.Add("snaptoprevious", this.snaptoprevious.ToString());
			ds.Add("rows", this.rpp);
			// visible is always written as True; this type has no property that changes it.
			ds.Add("visible", true.ToString());

			this.id = ds.Execute();

			C.Rights.Save_Column(this.id, this.rights, cmd);
			return this.id;
		}

		#endregion
	}
}
