/*
 * Holds and persists the settings of form columns kept as rows of the scolumns table: TextBox for
 * text-entry columns, TimeTable and Title for two other column kinds, and Watcher, which adds four
 * audit columns to a form. Each column class loads its fields from the cached scolumns row in its
 * constructor, where id 0 means a new, unsaved column, and exposes them through properties. Save
 * writes the fields back through a DataSaver and then stores the column rights with
 * Rights.Save_Column. TextBox.Save also runs the pending changes collected by the NewDbName and
 * MaxLength setters, creates the database column for a new TextBox and keeps its index in step
 * with the settings. Row copies a column into a DataTable row using the same field names Save
 * writes.
 */
using System;
using System.Data;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.C.Columns {
	
	/// <summary>
	/// Class TextBox is used for display: TextBox columns
	/// </summary>
	class TextBox {

		#region Align
		/// <summary>
		/// Alignment codes stored as integers in the alignment field; ddl_FillAlignment uses their
		/// string forms "0", "1" and "2" as list item values.
		/// </summary>
		public const int JustifyLeft			= 0;
		public const int JustifyCenter			= 1;
		public const int JustifyRight			= 2;
		#endregion

		#region DefaultTypes
		/// <summary>
		/// Codes for defaultType, stored in the default_type field. Past DefaultType_JavaScript the
		/// numbers do not follow declaration order (DefaultType_MAX is 8 while DefaultType_MAX1 is
		/// 7), so compare against the constants rather than assuming an order or range.
		/// </summary>
		public const int DefaultType_UserDefined			= 0;
		public const int DefaultType_CurrentUser			= 1;
		public const int DefaultType_CurrentDate			= 2;
		public const int DefaultType_CurrentTime			= 3;
		public const int DefaultType_CurrentDateTime		= 4;
		public const int DefaultType_Query					= 5;
		public const int DefaultType_JavaScript				= 6;
		public const int DefaultType_MAX					= 8;
		public const int DefaultType_MAX1					= 7;
		public const int DefaultType_MAX1local				= 11;
		public const int DefaultType_MAX1_Uniform			= 10;
		public const int DefaultType_MAX1local_Uniform		= 12;
		public const int DefaultType_MAX1_Fix			= 9;
		#endregion

		/// <summary>
		/// Fills the drop down list for validation.
		/// </summary>
		/// <param name="ddl">The DDL.</param>
		/// <param name="user">The user.</param>
		public static void ddl_FillValidation(System.Web.UI.WebControls.DropDownList ddl, User user) {
			// Each item's text comes from the user's dictionary while its value is a fixed
			// validation key; these values match the strings this class checks, such as "Time" in
			// the constructor and the Validation setter.
			ddl.Items.Add(new ListItem(user.Dictionary[934], "String"));
			ddl.Items.Add(new ListItem(user.Dictionary[474], "Integer"));
			ddl.Items.Add(new ListItem(user.Dictionary[292], "Double"));
			ddl.Items.Add(new ListItem(user.Dictionary[208], "Currency"));
			ddl.Items.Add(new ListItem(user.Dictionary[235], "Date"));
			ddl.Items.Add(new ListItem(user.Dictionary[981], "Time"));
			ddl.Items.Add(new ListItem(user.Dictionary[309], "eMail"));
			// Added through the string overload, so text and value are both "URL" and the text is
			// not taken from the dictionary.
			ddl.Items.Add("URL");
		}

		/// <summary>
		/// Fills the drop down list for align.
		/// </summary>
		/// <param name="ddl">The DDL.</param>
		/// <param name="user">The user.</param>
		public static void ddl_FillAlignment(System.Web.UI.WebControls.DropDownList ddl, User user) {
			// Values are the alignment codes as text, so a selected value has to be parsed back to
			// an int before it is assigned to Alignment.
			ddl.Items.Add(new ListItem(user.Dictionary[517], TextBox.JustifyLeft.ToString()));
			ddl.Items.Add(new ListItem(user.Dictionary[134], TextBox.JustifyCenter.ToString()));
			ddl.Items.Add(new ListItem(user.Dictionary[803], TextBox.JustifyRight.ToString()));
		}


		/// <summary>
		/// Stays 0 until the constructor finds a cached row or Save stores the id returned by
		/// DataSaver; Save treats 0 as a new column.
		/// </summary>
		private int id;
		private int form;
		private bool system;
		/// <summary>
		/// New columns get sort position 1000 unless it is set otherwise.
		/// </summary>
		private int sortid = 1000;
		private string name = "";
		private string name2 = "";
		/// <summary>
		/// Write-only through SystemName; Save passes its negation to DbColumn.UniqueName when it
		/// generates the database name for a new column.
		/// </summary>
		private bool systemname;
		/// <summary>
		/// Starts null, not empty; Save takes null to mean no database column exists yet, then
		/// generates a unique name and creates the physical column.
		/// </summary>
		private string dbname;
		private string validation = "String";
		private string symbol;
		private int alignment = JustifyRight;
		private bool index;
		private string indexcolumns = "";
		/// <summary>
		/// index2 and indexcolumns2 keep the index settings as loaded and no property changes them,
		/// so Save can compare them with index and indexcolumns to decide whether the index must be
		/// created, dropped or rebuilt.
		/// </summary>
		private bool index2;
		private string indexcolumns2 = "";
		private int defaultType = DefaultType_UserDefined;
		private string def = "";
		private int query;							// Query ID, if defaultType = DefaultType_Query
		private int exmax1;
		private string minindex = "";
		private bool useEver;
		/// <summary>
		/// Width defaults to "150" while width2 and width3 default to empty, which Save stores as
		/// DBNull.
		/// </summary>
		private string width = "150";
		private string width2 = "";
		private string width3 = "";
		/// <summary>
		/// Default 50; capped at 6 whenever validation is "Time".
		/// </summary>
		private int maxLength = 50;
		private bool requiredField = true;
		private bool allowChanges;
		private bool snaptoprevious;
		private bool readOnly;
		private bool hidden;
		/// <summary>
		/// hideFooter and requiredField default to true, unlike the other flags.
		/// </summary>
		private bool hideFooter = true;
		private bool colorPicker;
		private bool time;
		private bool dayPrefix;
		private bool weekNumber;
		private bool sortOrder;
		/// <summary>
		/// Created on first use by the NewDbName or MaxLength setter and executed at the start of
		/// Save; stays null if neither setter was used.
		/// </summary>
		private MultipleDataSaver onsave;
		private string onblur = "";
		private string onchange = "";
		/// <summary>
		/// onchange_letter and onchange_spaces are stored in the showdetails and showtooltip
		/// fields, just as weekNumber uses pdf and sortOrder uses editmode; the constructor, Save
		/// and Row must keep the same mapping.
		/// </summary>
		private bool	onchange_letter;
		private bool	onchange_spaces;
		private string onclick = "";
		private string onfocus = "";
		private int helpType;
		private string helpText = "";
		private int helpQuery;
		/// <summary>
		/// Public field that the constructor never loads and Save never writes; only Row copies it,
		/// and only when the target table has an externalpicker column.
		/// </summary>
		public bool ExternalPicker = false;
		private string buttonTitle = "";
		private string buttonOnClick = "";
		private string buttonWidth = "";
		private bool showFilter;
		private int filterQuery;
		private bool multipleAssignment;
		private int filterRpp;
		private int filterGroup;
		private DravaTor.DravaTorDictionary2 dictionary;
		private System.Collections.ArrayList rights = DravaTor.C.Rights.Default;			// Right classes
		private bool visible = true;
		private string pickerToolTip = "";

		/// <summary>
		/// Initializes a new instance of the <see cref="TextBox"/> class with the specified dictionary.
		/// </summary>
		/// <param name="id">The id of the column as in scolumns table.</param>
		/// <param name="dictionary">The dictionary.</param>
		/// <param name="conn">The conn.</param>
		public TextBox(int id, DravaTor.DravaTorDictionary2 dictionary, DbConnection conn) {
			// Dictionary and the currency symbol are set before the id check, so a new column (id
			// 0) has them too; conn is never touched in that case, which is why Watcher can pass
			// null.
			this.dictionary = dictionary;
			symbol = dictionary[319];	// currency
			// A new column keeps all field initializers and Rights.Default.
			if(id == 0) return;
			DataRow row = ColumnInfo.FromCache(id, conn);
			// If the cache has no row for a non-zero id, the id field stays 0 and every other
			// field keeps its default, so Save treats the object as new, yet rights are still
			// loaded for the requested id below.
			if(row != null) {
				this.id = id;
				system = Parser.ToBool(row["system"]);
				form = Parser.ToInt32(row["form"]);
				sortid = Parser.ToInt32(row["sortid"]);
				name = row["name"].ToString();
				name2 = row["name2"].ToString();
				dbname = row["dbname"].ToString();  
				validation = row["validation"].ToString();
				symbol = row["symbol"].ToString();
				alignment = Parser.ToInt32(row["alignment"]);
				// The editable and the loaded copies start out equal; afterwards only index and
				// indexcolumns change, through their properties.
				index = index2 = Parser.ToBool(row["indexcolumn"]);  
				indexcolumns = indexcolumns2 = row["indexcolumns"].ToString();   
				defaultType = Parser.ToInt32(row["default_type"]);
				def = row["def"].ToString();
				query = Parser.ToInt32(row["query"]);
				exmax1 = Parser.ToInt32(row["extendedmax1"]);
				minindex = row["minindex"].ToString();   
				useEver = Parser.ToBool(row["default_useever"]);
				width = row["width"].ToString();
				width2 = row["width2"].ToString();  
				width3 = row["width3"].ToString();
				maxLength = Parser.ToInt32(row["maxlength"]);
				// Example: a Time column saved with maxlength 50 loads as 6, while one saved with
				// 4 keeps 4.
				if(validation == "Time" && maxLength > 6) maxLength = 6;
				requiredField = Parser.ToBool(row["requiredfield"]);
				readOnly = Parser.ToBool(row["readonly"]);
				hidden = Parser.ToBool(row["hidden"]);
				hideFooter = Parser.ToBool(row["hidefooter"]);
				colorPicker = Parser.ToBool(row["colorpicker"]);
				time = Parser.ToBool(row["time"]);
				dayPrefix = Parser.ToBool(row["dayprefix"]);
				weekNumber = Parser.ToBool(row["pdf"]);
				sortOrder = Parser.ToBool(row["editmode"]);
				allowChanges = Parser.ToBool(row["allowchanges"]);
				snaptoprevious = Parser.ToBool(row["snaptoprevious"]);
				onblur = row["onblur"].ToString();
				onchange = row["onchange"].ToString();
				onchange_letter = Parser.ToBool(row["showdetails"]);
				onchange_spaces = Parser.ToBool(row["showtooltip"]);
				onclick = row["onclick"].ToString();
				onfocus = row["onfocus"].ToString();
				helpType = Parser.ToInt32(row["help_type"]);
				helpText = row["help_text"].ToString();
				helpQuery = Parser.ToInt32(row["helpquery"]);
				buttonTitle = row["button_title"].ToString();
				buttonOnClick = row["button_onclick"].ToString();
				buttonWidth = row["button_width"].ToString();
				showFilter = Parser.ToBool(row["showfilter"]);
				filterQuery = Parser.ToInt32(row["filterquery"]);
				multipleAssignment = Parser.ToBool(row["multipleassignment"]);
				filterRpp = Parser.ToInt32(row["filterrpp"]);
				filterGroup = Parser.ToInt32(row["filtergroup"]);
				visible = Parser.ToBool(row["visible"]);
                pickerToolTip = row["pickertooltip"].ToString();
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		/// <value>The ID.</value>
		public int ID {
			// Read-only; it is set from the cached row or by Save.
			get { return this.id; }
		}

		/// <summary>
		/// Sets the form.
		/// </summary>
		/// <value>The form.</value>
		public int Form {
			// Write-only; Save writes it to the form field and builds a FormInfo from it when it
			// generates a database name or changes an index.
			set { this.form = value; }
		}

		/// <summary>
		/// Gets or sets the sort ID.
		/// </summary>
		/// <value>The sort ID.</value>
		public int SortID {
			get { return this.sortid; }
			set { this.sortid = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="TextBox"/> is system column.
		/// </summary>
		/// <value><c>true</c> if system; otherwise, <c>false</c>.</value>
		public bool System {
			get { return this.system; }
			set { this.system = value; }
		}

		/// <summary>
		/// Sets a value indicating whether [system name].
		/// </summary>
		/// <value><c>true</c> if [system name]; otherwise, <c>false</c>.</value>
		public bool SystemName {
			set { this.systemname = value; }
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}
		/// <summary>
		/// Gets the name2.
		/// </summary>
		/// <value>The name2.</value>
		public string Name2 {
			get { return this.name2; }
			set { this.name2 = value; }
		}
		/// <summary>
		/// Gets the name of the database column.
		/// </summary>
		/// <value>The name of the database column.</value>
		public string DbName {
			get { return this.dbname; }
			set { this.dbname = value; }
		}
		/// <summary>
		/// Write-only. The new value is not stored here but handed to ColumnInfo.SetNewDbName, with
		/// dbname and the five script fields passed by ref, so that call may rewrite any of them.
		/// The onsave batch it receives runs at the start of Save. It reads the current validation,
		/// index2 and form at the moment it is set.
		/// </summary>
		public string NewDbName { set {
			if(this.onsave == null) this.onsave = new MultipleDataSaver();
			ColumnInfo.SetNewDbName(this.id, "TextBox", this.validation, index2, form, ref this.dbname, value, ref onblur, ref onchange, ref onclick, ref onfocus, ref buttonOnClick, onsave, null);
		} }
		/// <summary>
		/// Gets or sets the validation.
		/// </summary>
		/// <value>The validation.</value>
		public string Validation {
			get { return this.validation; }
			// Example: with maxLength 50, setting "Time" lowers it to 6; switching back to
			// "String" leaves 6, because the cap only ever lowers the value.
			set { 
				this.validation = value;
				if(validation == "Time" && maxLength > 6) maxLength = 6;
			}
		}
		/// <summary>
		/// Gets or sets the symbol.
		/// </summary>
		/// <value>The symbol.</value>
		public string Symbol {
			get { return this.symbol; }
			set { this.symbol = value; }
		}
		/// <summary>
		/// Gets or sets the alignment.
		/// </summary>
		/// <value>The alignment.</value>
		public int Alignment {
			get { return this.alignment; }
			set { this.alignment = value; }
		}
		/// <summary>
		/// Gets or sets the type of the default.
		/// </summary>
		/// <value>The type of the default.</value>
		public int DefaultType {
			get { return this.defaultType; }
			set { this.defaultType = value; }
		}
		/// <summary>
		/// Gets or sets the default.
		/// </summary>
		/// <value>The default.</value>
		public string Default {
			get { return this.def; }
			set { this.def = value; }
		}
		/// <summary>
		/// Gets or sets the query.
		/// </summary>
		/// <value>The query.</value>
		public int Query {
			get { return this.query; }
			set { this.query = value; }
		}
		/// <summary>
		/// Gets or sets the extended MAX1.
		/// </summary>
		/// <value>The extended MAX1.</value>
		public int ExtendedMAX1 {
			get { return this.exmax1; }
			set { this.exmax1 = value; }
		}
		/// <summary>
		/// Gets or sets the min index.
		/// </summary>
		/// <value>The min index.</value>
		public string MinIndex {
			get { return this.minindex; }
			set { this.minindex = value; }
		}
		public bool UseEver {
			get { return this.useEver; }
			set { this.useEver = value; }
		}
		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>The width.</value>
		public string Width {
			get { return this.width; }
			set { this.width = value; }
		}
		public string Width2 {
			get { return this.width2; }
			set { this.width2 = value; }
		}
		public string Width3 {
			get { return this.width3; }
			set { this.width3 = value; }
		}
		public int MaxLength {
			get { return this.maxLength; }
			// The setter never assigns value itself. maxLength is passed by ref to
			// ColumnInfo.SetNewMaxLength together with dbname, validation and the loaded index
			// settings, and that call decides what is stored. Setting Validation to "Time"
			// afterwards still caps the result at 6.
			set {	
				if(this.onsave == null) this.onsave = new MultipleDataSaver();
				ColumnInfo.SetNewMaxLength(this.id, this.dbname, this.form, "TextBox", this.validation, this.index2, this.indexcolumns2, ref this.maxLength, value, this.onsave, this.dictionary);
			}
		}
		public bool Index {
			get { return this.index; }
			set { this.index = value; }
		}
		public string IndexColumns {
			get { return this.indexcolumns; }
			set { this.indexcolumns = value; }
		}

		public bool RequiredField {
			get { return this.requiredField; }
			set { this.requiredField = value; }
		}
		public bool ReadOnly {
			get { return this.readOnly; }
			set { this.readOnly = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="TextBox"/> is hidden.
		/// </summary>
		/// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
		public bool Hidden {
			get { return this.hidden; }
			set { this.hidden = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether [hide footer].
		/// </summary>
		/// <value><c>true</c> if [hide footer]; otherwise, <c>false</c>.</value>
		public bool HideFooter {
			get { return this.hideFooter; }
			set { this.hideFooter = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether [color picker].
		/// </summary>
		/// <value><c>true</c> if [color picker]; otherwise, <c>false</c>.</value>
		public bool ColorPicker {
			get { return this.colorPicker; }
			set { this.colorPicker = value; }
		}
		public bool Time {
			get { return this.time; }
			set { this.time = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether [day prefix].
		/// </summary>
		/// <value><c>true</c> if [day prefix]; otherwise, <c>false</c>.</value>
		public bool DayPrefix {
			get { return this.dayPrefix; }
			set { this.dayPrefix = value; }
		}
		public bool WeekNumber {
			get { return this.weekNumber; }
			set { this.weekNumber = value; }
		}
		public bool SortOrder {
			get { return this.sortOrder; }
			set { this.sortOrder = value; }
		}
		public bool AllowChanges {
			get { return this.allowChanges; }
			set { this.allowChanges = value; }
		}
		public bool SnapToPrevious {
			get { return this.snaptoprevious; }
			set { this.snaptoprevious = value; }
		}
		public string OnBlur {
			get { return this.onblur; }
			set { this.onblur = value; }
		}
		public string OnChange {
			get { return this.onchange; }
			set { this.onchange = value; }
		}
		public bool OnChange_Letter {
			get { return this.onchange_letter; }
			set { this.onchange_letter = value; }
		}
		public bool OnChange_Spaces {
			get { return this.onchange_spaces; }
			set { this.onchange_spaces = value; }
		}
		public string OnClick {
			get { return this.onclick; }
			set { this.onclick = value; }
		}
		public string OnFocus {
			get { return this.onfocus; }
			set { this.onfocus = value; }
		}
		/// <summary>
		/// Gets or sets the type of the help.
		/// </summary>
		/// <value>The type of the help.</value>
		public int HelpType {
			get { return this.helpType; }
			set { this.helpType = value; }
		}
		/// <summary>
		/// Gets or sets the help text.
		/// </summary>
		/// <value>The help text.</value>
		public string HelpText {
			get { return this.helpText; }
			set { this.helpText = value; }
		}
		/// <summary>
		/// Gets or sets the help query.
		/// </summary>
		/// <value>The help query.</value>
		public int HelpQuery {
			get { return this.helpQuery; }
			set { this.helpQuery = value; }
		}
		/// <summary>
		/// Gets or sets the button title.
		/// </summary>
		/// <value>The button title.</value>
		public string ButtonTitle {
			get { return this.buttonTitle; }
			set { this.buttonTitle = value; }
		}
		/// <summary>
		/// Gets or sets the button on click.
		/// </summary>
		/// <value>The button on click.</value>
		public string ButtonOnClick {
			get { return this.buttonOnClick; }
			set { this.buttonOnClick = value; }
		}
		/// <summary>
		/// Gets or sets the width of the button.
		/// </summary>
		/// <value>The width of the button.</value>
		public string ButtonWidth {
			get { return this.buttonWidth; }
			set { this.buttonWidth = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether [show filter].
		/// </summary>
		/// <value><c>true</c> if [show filter]; otherwise, <c>false</c>.</value>
		public bool ShowFilter {
			get { return this.showFilter; }
			set { this.showFilter = value; }
		}
		/// <summary>
		/// Gets or sets the filter query.
		/// </summary>
		/// <value>The filter query.</value>
		public int FilterQuery {
			get { return this.filterQuery; }
			set { this.filterQuery = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether [multiple assignment].
		/// </summary>
		/// <value><c>true</c> if [multiple assignment]; otherwise, <c>false</c>.</value>
		public bool MultipleAssignment {
			get { return this.multipleAssignment; }
			set { this.multipleAssignment = value; }
		}
		/// <summary>
		/// Gets or sets the filter RPP.
		/// </summary>
		/// <value>The filter RPP.</value>
		public int FilterRpp {
			get { return this.filterRpp; }
			set { this.filterRpp = value; }
		}
		/// <summary>
		/// Gets or sets the filter group.
		/// </summary>
		/// <value>The filter group.</value>
		public int FilterGroup {
			get { return this.filterGroup; }
			set { this.filterGroup = value; }
		}
		/// <summary>
		/// Gets or sets the rights.
		/// </summary>
		/// <value>The rights.</value>
		public System.Collections.ArrayList Rights {
			// Replaces the list reference as given; Save passes it to Rights.Save_Column after the
			// column row is written.
			get { return this.rights; }
			set { this.rights = value; }
		}
		public bool Visible {
			get { return this.visible; }
			set { this.visible = value; }
		}
        public string PickerToolTip {
            get { return this.pickerToolTip; }
            set { this.pickerToolTip = value; }
        }
		/// <summary>
		/// Saves the specified language.
		/// </summary>
		/// <param name="language">The language.</param>
		/// <param name="cmd">The CMD.</param>
		/// <returns></returns>
		public int Save(string language, DbCommand cmd) {
			// Pending rename or length changes from NewDbName and MaxLength run through the same
			// command before the column row is written.
			if(onsave != null) onsave.Execute(cmd);
			// Captured before saver.Execute replaces id, so the index branch below still knows
			// whether this Save was an update.
			bool isnew = this.id == 0;

			// Stays null unless a database name has to be generated; a non-null form later selects
			// the create-column branch.
			FormInfo form = null;
			DataSaver saver = new DataSaver("scolumns", this.id, cmd);
			// Booleans are written with bool.ToString, giving "True" or "False", and the
			// constructor reads them back with Parser.ToBool.
			saver.Add("system", system.ToString());
			saver.Add("form", this.form);
			saver.Add("sortid", this.sortid);
			saver.Add("type", "TextBox");
			saver.Add("name", name);
			saver.Add("name2", name2);
			// A null dbname means no database column exists yet. The name is translated into the
			// given language, made unique within the form's table by DbColumn.UniqueName, and
			// assigned to dbname inside the same expression so that ColumnInfo.Create below uses
			// it.
			if(dbname == null) {
				form = new FormInfo(this.form, null);
				saver.Add("dbname", dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(name, language), form.DbName, !systemname, cmd));
			} else {
				saver.Add("dbname", dbname);
			}
			saver.Add("indexcolumn", index.ToString());
			saver.Add("indexcolumns", indexcolumns);
			saver.Add("validation", validation);
			saver.Add("symbol", symbol);
			saver.Add("alignment", alignment);
			saver.Add("default_type", defaultType);
			saver.Add("def", def);
			saver.Add("query", query);
			saver.Add("extendedmax1", exmax1);
			saver.Add("minindex", minindex);
			saver.Add("default_useever", useEver.ToString());
			// An empty width is stored as DBNull rather than as an empty string; any other text,
			// numeric or not, is stored as it is.
			if(width == "") {
				saver.Add("width", DBNull.Value);
			} else {
				saver.Add("width", width);
			}
			// width2 and width3 are parsed, and a result of 0 is stored as DBNull, so "0" and ""
			// both end up null while "120" is stored as the number 120.
			int temp = Parser.ToInt32(width2);
			if(temp == 0) {
				saver.Add("width2", DBNull.Value);
			} else {
				saver.Add("width2", temp);
			}
			temp = Parser.ToInt32(width3);
			if(temp == 0) {
				saver.Add("width3", DBNull.Value);
			} else {
				saver.Add("width3", temp);
			}
			saver.Add("maxlength", maxLength);
			saver.Add("requiredfield", requiredField.ToString());
			saver.Add("readonly", readOnly.ToString());
			saver.Add("hidden", hidden.ToString());
			saver.Add("hidefooter", hideFooter.ToString());
			saver.Add("colorpicker", colorPicker.ToString());
			saver.Add("time", this.time.ToString());
			saver.Add("dayprefix", dayPrefix.ToString());
			saver.Add("pdf", weekNumber.ToString());
			saver.Add("editmode", sortOrder.ToString());
			saver.Add("allowchanges", allowChanges.ToString());
			saver.Add("snaptoprevious", snaptoprevious.ToString());
			saver.Add("onblur", onblur);
			saver.Add("onchange", onchange);
			saver.Add("showdetails", onchange_letter.ToString());
			saver.Add("showtooltip", onchange_spaces.ToString());
			saver.Add("onclick", onclick);
			saver.Add("onfocus", onfocus);
			saver.Add("help_type", helpType);
			saver.Add("help_text", helpText);
			saver.Add("helpquery", helpQuery);
			saver.Add("button_title", buttonTitle);
			saver.Add("button_onclick", buttonOnClick);
			// Same empty-to-DBNull rule as width.
			if(buttonWidth == "") {
				saver.Add("button_width", DBNull.Value);
			} else {
				saver.Add("button_width", buttonWidth);
			}
			saver.Add("showfilter", showFilter.ToString());
			saver.Add("filterquery", filterQuery);
			saver.Add("multipleassignment", multipleAssignment.ToString());
			saver.Add("filterrpp", filterRpp);
			saver.Add("filtergroup", filterGroup);
			saver.Add("visible", visible.ToString());
			saver.Add("pickertooltip", pickerToolTip);
			// The returned id replaces the field, so a new column gets its database id here and
			// later Saves on this instance pass a non-zero id to DataSaver.
			id = saver.Execute();

			// Schema changes are collected in a new MultipleDataSaver and run together once the
			// column row exists.
			MultipleDataSaver msaver = new MultipleDataSaver();
			// Only a column whose dbname was generated above reaches ColumnInfo.Create, with the
			// database type taken from validation and maxLength for the command's driver.
			if(form != null)
				ColumnInfo.Create(form.ID, form.DbName, id, dbname, DbType.Get("TextBox", validation, maxLength, cmd.Driver), index, indexcolumns, cmd, msaver);
			else if(!isnew) {
				// For an existing column the index change is derived from the loaded index2 and
				// indexcolumns2: true to false drops the index, false to true creates it, and true
				// to true with a different column list drops and rebuilds it. Example: loaded with
				// index on "a" and now set to "a,b" takes the third branch. index2 is not
				// refreshed, so a second Save on the same instance compares against the loaded
				// state again.
				if(this.index2 && !this.index) {
					form = new FormInfo(this.form, null);
					// The FormInfo is built only when an index must change, to supply the form id
					// and table name.
					DbColumn.DeleteIndex(this.id, this.dbname, form.ID, form.DbName, cmd.Driver, msaver);
				} else if(!this.index2 && this.index) {
					form = new FormInfo(this.form, null);
					DbColumn.CreateIndex(this.id, this.dbname, form.ID, form.DbName, indexcolumns, cmd.Driver, msaver);
				} else if(this.index && this.indexcolumns2 != indexcolumns) {
					form = new FormInfo(this.form, null);
					DbColumn.DeleteIndex(this.id, this.dbname, form.ID, form.DbName, cmd.Driver, msaver);
					DbColumn.CreateIndex(this.id, this.dbname, form.ID, form.DbName, indexcolumns, cmd.Driver, msaver);
				}
			}
			// Runs even when nothing was added, for example for an existing column whose index
			// settings did not change.
			msaver.Execute(cmd);
			// Rights are saved against the id returned above, so a new column gets them linked to
			// its newly created row.
			DravaTor.C.Rights.Save_Column(id, this.rights, cmd);
			return id;
		}
		/// <summary>
		/// Rows the specified columns.
		/// </summary>
		/// <param name="columns">The columns.</param>
		/// <returns></returns>
		public DataRow Row(DataTable columns) {
			// DataTable.NewRow only creates a row with the table's schema; it is returned without
			// being added to columns, so the caller has to add it.
			DataRow row = columns.NewRow();
			// Field names and the boolean-as-string format mirror Save, but width2 and width3 stay
			// as text here and only an empty string becomes DBNull; dbname can still be null for
			// an unsaved column.
			row["id"] = id;
			row["system"] = system.ToString();
			row["form"] = form;
			row["sortid"] = sortid;
			row["type"] = "TextBox";
			row["name"] = name;
			row["name2"] = name2;
			row["dbname"] = dbname;
			row["validation"] = validation;
			row["symbol"] = symbol;
			row["alignment"] = alignment;
			row["default_type"] = defaultType;
			row["def"] = def;
			row["query"] = query;
			row["extendedmax1"] = exmax1;
			row["minindex"] = minindex;
			row["default_useever"] = useEver.ToString();
			if(width == "") {
				row["width"] = DBNull.Value;
			} else {
				row["width"] = width;
			}
			if(width2 == "") {
				row["width2"] = DBNull.Value;
			} else {
				row["width2"] = width2;
			}
			if(width3 == "") {
				row["width3"] = DBNull.Value;
			} else {
				row["width3"] = width3;
			}
			row["maxlength"] = maxLength;
			row["requiredfield"] = requiredField.ToString();
			row["readonly"] = readOnly.ToString();
			row["hidden"] = hidden.ToString();
			row["hidefooter"] = hideFooter.ToString();
			row["colorpicker"] = colorPicker.ToString();
			row["time"] = this.time.ToString();
			row["dayprefix"] = dayPrefix.ToString();
			row["pdf"] = weekNumber.ToString();
			row["editmode"] = sortOrder.ToString();
			row["allowchanges"] = allowChanges.ToString();
			row["snaptoprevious"] = snaptoprevious.ToString();
			row["onblur"] = onblur;
			row["onchange"] = onchange;
			row["showdetails"] = onchange_letter.ToString();
			row["showtooltip"] = onchange_spaces.ToString();
			row["onclick"] = onclick;
			row["onfocus"] = onfocus;
			row["help_type"] = helpType;
			row["help_text"] = helpText;
			row["helpquery"] = helpQuery;
			row["button_title"] = buttonTitle;
			row["button_onclick"] = buttonOnClick;
			if(buttonWidth == "") {
				row["button_width"] = DBNull.Value;
			} else {
				row["button_width"] = buttonWidth;
			}
			row["showfilter"] = showFilter.ToString();
			row["filterquery"] = filterQuery;
			row["multipleassignment"] = multipleAssignment.ToString();
			row["filterrpp"] = filterRpp;
			row["filtergroup"] = filterGroup;
			row["visible"] = visible.ToString();
			row["pickertooltip"] = pickerToolTip;
			// Checked first because the externalpicker column is optional in the target table, and
			// the DataRow indexer throws for a column that does not exist.
			if(columns.Columns.Contains("externalpicker")) row["externalpicker"] = ExternalPicker;
			return row;
		}
	}

	/// <summary>
	/// Settings of a TimeTable column, loaded from and saved to the same scolumns table as TextBox,
	/// with several of its own values kept in generic fields.
	/// </summary>
	class TimeTable {
		#region ListColumns
		/// <summary>
		/// ColumnFromTo is 7, not 6, so refer to these constants instead of counting positions.
		/// </summary>
		public const int ColumnFrom			= 0;
		public const int ColumnTo			= 1;
		public const int ColumnText			= 2;
		public const int ColumnToolTip		= 3;
		public const int ColumnColor		= 4;
		public const int ColumnTitle		= 5;
		public const int ColumnFromTo		= 7;
		#endregion

		private int id;
		private int form;
		private bool system;
		private int query;
		private bool newRecord;
		private bool denyOpen;
		private int helpQuery;
		private int sortid = 1000;
		private string name = "";
		private int texttype = 0;
		private int defaulttype = 0;
		private string color = "";
		private System.Collections.ArrayList rights = DravaTor.C.Rights.Default;
		/// <summary>
		/// Same loading pattern as TextBox: id 0 keeps the defaults and Rights.Default, and a
		/// missing cache row leaves id 0 but still loads rights for the requested id.
		/// </summary>
		public TimeTable(int id, DbConnection conn) {
			if(id == 0) return;
			DataRow row = ColumnInfo.FromCache(id, conn);
			if(row != null) {
				this.id = id;
				system = Parser.ToBool(row["system"]);
				form = Parser.ToInt32(row["form"]);
				sortid = Parser.ToInt32(row["sortid"]);
				name = row["name"].ToString();
				query = Parser.ToInt32(row["query"]);
				// color is kept in def, newRecord in hidden and denyOpen in byvalues; Save writes
				// them back to the same fields, so both places must change together.
				color = row["def"].ToString();
				newRecord = Parser.ToBool(row["hidden"]);
				denyOpen = Parser.ToBool(row["byvalues"]);
				texttype = Parser.ToInt32(row["texttype"]);
				defaulttype = Parser.ToInt32(row["default_type"]);
				helpQuery = Parser.ToInt32(row["helpquery"]);
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}

		public int ID {
			get { return this.id; }
		}
		public int Form {
			set { this.form = value; }
		}
		public bool System {
			get { return this.system; }
			set { this.system = value; }
		}
		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}
		public int Query {
			get { return this.query; }
			set { this.query = value; }
		}
		public string Color {
			get { return this.color; }
			set { this.color = value; }
		}
		public bool NewRecord {
			get { return this.newRecord; }
			set { this.newRecord = value; }
		}
		public bool DenyOpen {
			get { return this.denyOpen; }
			set { this.denyOpen = value; }
		}
		public int TextType {
			get { return this.texttype; }
			set { this.texttype = value; }
		}
		public int DefaultType {
			get { return this.defaulttype; }
			set { this.defaulttype = value; }
		}
		public int HelpQuery {
			get { return this.helpQuery; }
			set { this.helpQuery = value; }
		}
		public System.Collections.ArrayList Rights {
			get { return this.rights; }
			set { this.rights = value; }
		}
		/// <summary>
		/// Writes only the fields this class holds; unlike TextBox.Save it creates no database
		/// column or index.
		/// </summary>
		public int Save(DbCommand cmd) {
			DataSaver saver = new DataSaver("scolumns", this.id, cmd);
			saver.Add("system", system.ToString());
			saver.Add("form", this.form);
			saver.Add("sortid", this.sortid);
			saver.Add("type", "TimeTable");
			saver.Add("name", name);
			saver.Add("query", query);
			saver.Add("def", color);
			saver.Add("hidden", newRecord.ToString());
			saver.Add("byvalues", denyOpen.ToString());
			saver.Add("texttype", texttype);
			saver.Add("default_type", defaulttype);    
			saver.Add("helpquery", helpQuery);
			// The returned id replaces the field before rights are stored against it.
			id = saver.Execute();
			DravaTor.C.Rights.Save_Column(id, this.rights, cmd);
			return id;
		}
	}

	/// <summary>
	/// Settings of a Title column kept in scolumns: text is stored in def, style in default_type,
	/// and textType holds a TypeText or TypeQuery code.
	/// </summary>
	class Title {
		public const int TypeText				= 0;
		public const int TypeQuery				= 1;
		public const int StyleA					= 0;
		public const int StyleB					= 1;
		public const int StyleC					= 2;

		private int id;
		private int form;
		private bool system;
		private int sortid = 1000;
		private int textType = TypeText;
		private string text = "";
		private int query;
		private int style = StyleA;
		private System.Collections.ArrayList rights = DravaTor.C.Rights.Default;

		/// <summary>
		/// Same loading pattern as the other column classes; a missing cache row leaves id 0 but
		/// rights are still loaded for the requested id.
		/// </summary>
		public Title(int id, DbConnection conn) {
			if(id == 0) return;
			DataRow row = ColumnInfo.FromCache(id, conn);
			if(row != null) {
				this.id = id;
				system = Parser.ToBool(row["system"]);
				form = Parser.ToInt32(row["form"]);
				sortid = Parser.ToInt32(row["sortid"]);
				textType = Parser.ToInt32(row["texttype"]);
				text = row["def"].ToString();
				query = Parser.ToInt32(row["query"]);
				style = Parser.ToInt32(row["default_type"]);
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}

		/// <summary>
		/// Unlike the other column classes, ID has a setter, which changes the id Save passes to
		/// DataSaver.
		/// </summary>
		public int ID {
			get { return this.id; }
			set { this.id = value; }
		}
		public int Form {
			set { this.form = value; }
		}
		public int SortID {
			get { return this.sortid; }
			set { this.sortid = value; }
		}
		public bool System {
			get { return this.system; }
			set { this.system = value; }
		}
		public int TextType {
			get { return this.textType; }
			set { this.textType = value; }
		}
		public string Text {
			get { return this.text; }
			set { this.text = value; }
		}
		public int Query {
			get { return this.query; }
			set { this.query = value; }
		}
		public int Style {
			get { return this.style; }
			set { this.style = value; }
		}
		public System.Collections.ArrayList Rights {
			get { return this.rights; }
			set { this.rights = value; }
		}
		public int Save(DbCommand cmd) {
			DataSaver saver = new DataSaver("scolumns", this.id, cmd);
			saver.Add("system", system.ToString());
			saver.Add("form", form);
			saver.Add("sortid", sortid);
			saver.Add("type", "Title");
			saver.Add("texttype", textType);
			saver.Add("def", text);
			saver.Add("query", query);
			saver.Add("default_type", this.style);
			// visible is always written as "True"; this class keeps no field for it.
			saver.Add("visible", true.ToString());
			id = saver.Execute();
			DravaTor.C.Rights.Save_Column(id, this.rights, cmd);
			return id;
		}
		public DataRow Row(DataTable columns) {
			DataRow row = columns.NewRow();
			row["id"] = id;
			// system is assigned as a bool here, whereas Save and TextBox.Row write its string
			// form.
			row["system"] = system;
			row["form"] = form;
			row["sortid"] = sortid;
			row["type"] = "Title";
			row["texttype"] = textType;
			row["def"] = text;
			row["query"] = query;
			row["default_type"] = this.style;
			row["visible"] = true.ToString();
			return row;
		}
	}

	class Watcher {
		/// <summary>
		/// Opens its own connection and creates four hidden, read-only TextBox columns for the
		/// given form, each with the form's rights. Each Save generates a database name and creates
		/// the physical column because dbname is still null. Each new id is then registered with
		/// DragDrop.SaveNewColumn under ddmi before the connection is closed.
		/// </summary>
		public static void Create(int form, string ddmi) {
			User user = User.Current;
			// A separate connection built from Conn.ConnectionString; it is closed and disposed at
			// the end.
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			System.Collections.ArrayList rights = FormInfo.LoadRights(form, conn);
			DbCommand cmd = new DbCommand(conn);
			// Passing id 0 makes the constructor return before it would use conn, so null is
			// accepted here.
			TextBox createdby = new TextBox(0, user.Dictionary, null);
			createdby.Form = form;
			createdby.Name = user.Dictionary[198]; // Creator
			createdby.Width = "110";
			createdby.RequiredField = false;
			createdby.ReadOnly = true;
			createdby.Hidden = true;
			createdby.DefaultType = TextBox.DefaultType_CurrentUser;
			createdby.Rights = rights;
			// Save has to run before DragDrop.SaveNewColumn below, because only then does ID hold
			// the new database id.
			createdby.Save(user.Language, cmd);
			TextBox createdon = new TextBox(0, user.Dictionary, null);
			createdon.Form = form;
			createdon.Name = user.Dictionary[197]; // Created
			createdon.Validation = "Date";
			createdon.Width = "110";
			createdon.RequiredField = false;
			createdon.ReadOnly = true;
			createdon.Hidden = true;
			createdon.Time = true;
			createdon.DefaultType = TextBox.DefaultType_CurrentDateTime;
			createdon.Rights = rights;
			createdon.Save(user.Language, cmd);
			TextBox modifiedby = new TextBox(0, user.Dictionary, null);
			modifiedby.Form = form;
			modifiedby.Name = user.Dictionary[504]; // Last modified by
			modifiedby.Width = "110";
			modifiedby.RequiredField = false;
			modifiedby.ReadOnly = true;
			modifiedby.Hidden = true;
			modifiedby.DefaultType = TextBox.DefaultType_CurrentUser;
			// UseEver is the only setting that separates the two last-modified columns from the
			// two created columns, which are otherwise configured alike.
			modifiedby.UseEver = true;
			modifiedby.Rights = rights;
			modifiedby.Save(user.Language, cmd);
			TextBox modifiedon = new TextBox(0, user.Dictionary, null);
			modifiedon.Form = form;
			modifiedon.Name = user.Dictionary[503]; // Last modified
			modifiedon.Validation = "Date";
			modifiedon.Width = "110";
			modifiedon.RequiredField = false;
			modifiedon.ReadOnly = true;
			modifiedon.Hidden = true;
			modifiedon.Time = true;
			modifiedon.DefaultType = TextBox.DefaultType_CurrentDateTime;
			modifiedon.UseEver = true;
			modifiedon.Rights = rights;
			modifiedon.Save(user.Language, cmd);
			// The command is disposed before the DragDrop calls, which take the connection
			// directly.
			cmd.Dispose();
			// Registration uses the ids assigned by the Saves above, in the same order in which
			// the columns were created.
			DragDrop.SaveNewColumn(createdby.ID, ddmi, user, conn);
			DragDrop.SaveNewColumn(createdon.ID, ddmi, user, conn);
			DragDrop.SaveNewColumn(modifiedby.ID, ddmi, user, conn);
			DragDrop.SaveNewColumn(modifiedon.ID, ddmi, user, conn);
			conn.Close();
			conn.Dispose();
		}
	}
}
