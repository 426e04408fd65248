/*
 * Holds the settings of one radio-button column of a form, loads them from the cached column row
 * for an id, and writes them back to the scolumns table. Most property setters only change memory.
 * NewDbName and MaxLength instead hand the change to C.ColumnInfo and queue follow-up work in a
 * shared MultipleDataSaver, which Save runs before writing the row. Save also generates a database
 * name when there is none, and in that case creates the form's database column. It then adjusts
 * the column index by comparing the loaded and edited index settings, and finally stores the
 * rights. Row copies the same settings into a DataRow of a caller's table.
 */
using System;
using System.Collections;
using System.Data;

namespace DravaTor
{
namespace C
{
namespace Columns
{
	#region Radio
	internal class Radio
	{
		public const int Horizontal = 1;
		public const int Vertical = 0;

		/// <summary>
		/// valuesType starts at 0, which matches ValuesType_UserDefined; a stored values_type of 1
		/// matches ValuesType_Query.
		/// </summary>
		public const int ValuesType_UserDefined = 0;
		public const int ValuesType_Query = 1;

		private int id = 0;
		private int form = 0;
		private bool system = false;
		private int sortid = 1000;
		private int alignment = 0;

		private string name = "";
		private string name2 = "";
		private bool systemname = false;
		/// <summary>
		/// Null marks a column that has no database name yet; Save then generates one and creates
		/// the database column. The constructor fills it with ToString() of the stored value, so a
		/// loaded column never has null here.
		/// </summary>
		private string dbname = null;
		private bool index = false;
		private string indexcolumns = "";
		/// <summary>
		/// index2 and indexcolumns2 keep the values as loaded, because the Index and IndexColumns
		/// setters change only index and indexcolumns. Save compares the two pairs to decide
		/// whether to drop, create or rebuild the index.
		/// </summary>
		private bool index2 = false;
		private string indexcolumns2 = "";
		private string values = "";
		private string def = "";
		private string width = "100";
		private string width2 = "";
		private int maxLength = 50;
		private bool requiredField = true;
		private bool allowChanges = false;
		private bool snaptoprevious = false;
		/// <summary>
		/// These four script fields are neither loaded nor saved by this class; they are passed by
		/// reference to SetNewDbName so that call can rewrite them.
		/// </summary>
		private string onblur = "";
		private string onchange = "";
		private string onclick = "";
		private string onfocus = "";
		private string helpText = "";
		private string buttonTitle = "";
		private string buttonOnClick = "";
		private string buttonWidth = "";
		private ArrayList rights = C.Rights.Default;

		/// <summary>
		/// Created lazily by the NewDbName or MaxLength setter and shared by both, so several
		/// changes collect in one batch that Save executes first.
		/// </summary>
		private MultipleDataSaver onsave = null;

		/// <summary>
		/// Used only by the MaxLength setter, which passes it to SetNewMaxLength.
		/// </summary>
		private DravaTor.DravaTorDictionary2 Dictionary = null;

		private int valuesType = 0;
		private int valuesQuery = 0;
		private int defaultType = 0;
		private int query = 0;
		private bool useEver = false;
		private int helpType = 0;
		private int helpQuery = 0;
		private bool showFilter = false;
		private bool multipleAssignment = false;
		private int filterQuery = 0;
		private int filterRpp = 0;

		private bool visible = true;

		private string pickerToolTip = "";

		/// <summary>
		/// An id of 0 returns before any loading, so a new column keeps the field defaults,
		/// including C.Rights.Default. If the cache returns no row, the fields keep their defaults
		/// and id stays 0, but rights are still loaded for the given id.
		/// </summary>
		public Radio(int id, DravaTor.DravaTorDictionary2 dictionary, DbConnection conn)
		{
			Dictionary = dictionary;
			if (id == 0)
				return;

			DataRow row = C.ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);

				this.name = row["name"].ToString();
				this.name2 = row["name2"].ToString();
				this.dbname = row["dbname"].ToString();
				// Both pairs start equal, so Save sees an index change only after Index or
				// IndexColumns has been set.
				this.index = this.index2 = Parser.ToBool(row["indexcolumn"]);
				this.indexcolumns = this.indexcolumns2 = row["indexcolumns"].ToString();
				this.valuesType = Parser.ToInt32(row["values_type"]);
				this.values = row["val"].ToString();
				this.valuesQuery = Parser.ToInt32(row["valuesquery"]);
				this.defaultType = Parser.ToInt32(row["default_type"]);
				this.def = row["def"].ToString();
				this.query = Parser.ToInt32(row["query"]);
				this.useEver = Parser.ToBool(row["default_useever"]);
				this.width = row["width"].ToString();
				this.width2 = row["width2"].ToString();
				this.maxLength = Parser.ToInt32(row["maxlength"]);
				// A stored 0 becomes 250, while a column built with id 0 keeps the field default
				// of 50.
				if (this.maxLength == 0)
					this.maxLength = 250;
				this.alignment = Parser.ToInt32(row["alignment"]);
				this.requiredField = Parser.ToBool(row["requiredfield"]);
				this.allowChanges = Parser.ToBool(row["allowchanges"]);
				this.snaptoprevious = Parser.ToBool(row["snaptoprevious"]);
				this.onclick = row["onclick"].ToString();
				this.helpType = Parser.ToInt32(row["help_type"]);
				this.helpText = row["help_text"].ToString();
				this.helpQuery = Parser.ToInt32(row["helpquery"]);
				this.buttonTitle = row["button_title"].ToString();
				this.buttonOnClick = row["button_onclick"].ToString();
				this.buttonWidth = row["button_width"].ToString();
				this.showFilter = Parser.ToBool(row["showfilter"]);
				this.filterQuery = Parser.ToInt32(row["filterquery"]);
				this.multipleAssignment = Parser.ToBool(row["multipleassignment"]);
				this.filterRpp = Parser.ToInt32(row["filterrpp"]);
				this.visible = Parser.ToBool(row["visible"]);
				this.pickerToolTip = row["pickertooltip"].ToString();
			}
			this.rights = C.ColumnInfo.LoadRights(id, conn);
		}

		public int ID
		{
			get {return this.id;}
		}
		public int Form
		{
			set {this.form = value;}
		}
		public int SortID
		{
			get {return this.sortid;}
			set {this.sortid = value;}
		}
		public bool System
		{
			get {return this.system;}
			set {this.system = value;}
		}
		public bool SystemName
		{
			set {this.systemname = value;}
		}
		public string Name
		{
			get {return this.name;}
			set {this.name = value;}
		}
		public string Name2
		{
			get {return this.name2;}
			set {this.name2 = value;}
		}
		public string DbName
		{
			get {return this.dbname;}
			set {this.dbname = value;}
		}
		public string NewDbName
		{
			set {
				if (this.onsave == null)
					this.onsave = new MultipleDataSaver();
				// dbname and the script fields go by reference, so this call can rewrite them in
				// place. index2 and form pass the values as loaded, and any queued work waits in
				// onsave until Save.
				C.ColumnInfo.SetNewDbName(this.id, "Radio", null, this.index2, this.form, ref this.dbname, value, ref this.onblur, ref this.onchange, ref this.onclick, ref this.onfocus, ref this.buttonOnClick, this.onsave, null);
			}
		}
		public int ValuesType
		{
			get {return this.valuesType;}
			set {this.valuesType = value;}
		}
		public string Values
		{
			get {return this.values;}
			set {this.values = value;}
		}
		public int ValuesQuery
		{
			get {return this.valuesQuery;}
			set {this.valuesQuery = value;}
		}
		public int DefaultType
		{
			get {return this.defaultType;}
			set {this.defaultType = value;}
		}
		public string Default
		{
			get {return this.def;}
			set {this.def = value;}
		}
		public int Query
		{
			get {return this.query;}
			set {this.query = value;}
		}
		public bool UseEver
		{
			get {return this.useEver;}
			set {this.useEver = value;}
		}
		public string Width
		{
			get {return this.width;}
			set {this.width = value;}
		}
		public string Width2
		{
			get {return this.width2;}
			set {this.width2 = value;}
		}
		public int MaxLength
		{
			get {return this.maxLength;}
			// The value is not assigned directly: maxLength changes only if SetNewMaxLength writes
			// through the reference it receives.
			set {
				if (this.onsave == null)
					this.onsave = new MultipleDataSaver();
				C.ColumnInfo.SetNewMaxLength(this.id, this.dbname, this.form, "Radio", null, this.index2, this.indexcolumns2, ref this.maxLength, value, this.onsave, this.Dictionary);
			}
		}
		public int Alignment
		{
			get {return this.alignment;}
			set {this.alignment = value;}
		}
		public bool Index
		{
			get {return this.index;}
			set {this.index = value;}
		}
		public string IndexColumns
		{
			get {return this.indexcolumns;}
			set {this.indexcolumns = value;}
		}
		public bool RequiredField
		{
			get {return this.requiredField;}
			set {this.requiredField = value;}
		}
		public bool AllowChanges
		{
			get {return this.allowChanges;}
			set {this.allowChanges = value;}
		}
		public bool SnapToPrevious
		{
			get {return this.snaptoprevious;}
			set {this.snaptoprevious = value;}
		}
		public string OnClick
		{
			get {return this.onclick;}
			set {this.onclick = value;}
		}
		public int HelpType
		{
			get {return this.helpType;}
			set {this.helpType = value;}
		}
		public string HelpText
		{
			get {return this.helpText;}
			set {this.helpText = value;}
		}
		public int HelpQuery
		{
			get {return this.helpQuery;}
			set {this.helpQuery = value;}
		}
		public string ButtonTitle
		{
			get {return this.buttonTitle;}
			set {this.buttonTitle = value;}
		}
		public string ButtonOnClick
		{
			get {return this.buttonOnClick;}
			set {this.buttonOnClick = value;}
		}
		public string ButtonWidth
		{
			get {return this.buttonWidth;}
			set {this.buttonWidth = value;}
		}
		public bool ShowFilter
		{
			get {return this.showFilter;}
			set {this.showFilter = value;}
		}
		public int FilterQuery
		{
			get {return this.filterQuery;}
			set {this.filterQuery = value;}
		}
		public bool MultipleAssignment
		{
			get {return this.multipleAssignment;}
			set {this.multipleAssignment = value;}
		}
		public int FilterRpp
		{
			get {return this.filterRpp;}
			set {this.filterRpp = value;}
		}
		public ArrayList Rights
		{
			get {return this.rights;}
			set {this.rights = value;}
		}
		public bool Visible
		{
			get {return this.visible;}
			set {this.visible = value;}
		}
		public string PickerToolTip
		{
			get {return this.pickerToolTip;}
			set {this.pickerToolTip = value;}
		}

		public int Save(string language, DbCommand cmd)
		{
			// Queued rename or length work runs on the same command before the settings row is
			// written.
			if (this.onsave != null)
				this.onsave.Execute(cmd);

			// Captured here because ds.Execute below overwrites id with the saved row's id.
			bool isnew = this.id == 0;

			C.FormInfo fi = null;

			DataSaver ds = new DataSaver("scolumns", this.id, cmd);
			ds.Add("system", this.system.ToString());
			ds.Add("form", this.form);
			ds.Add("sortid", this.sortid);
			ds.Add("type", "Radio");
			ds.Add("name", this.name);
			ds.Add("name2", this.name2);
			// With no database name, the display name is translated into the given language and
			// made unique against the form's table name. The result is assigned back so later
			// saves reuse it. fi stays non-null as the signal to create the column further down.
			if (this.dbname == null)
			{
				fi = new C.FormInfo(form, null);
				ds.Add("dbname", this.dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(this.name, language), fi.DbName, !this.systemname, cmd));
			}
			else
			{
				ds.Add("dbname", this.dbname);
			}
			ds.Add("indexcolumn", this.index.ToString());
			ds.Add("indexcolumns", this.indexcolumns);
			ds.Add("values_type", this.valuesType);
			ds.Add("val", this.values);
			ds.Add("valuesquery", this.valuesQuery);
			ds.Add("default_type", this.defaultType);
			ds.Add("def", this.def);
			ds.Add("query", this.query);
			ds.Add("default_useever", this.useEver.ToString());

			// An empty width is stored as NULL; for example, "120" is stored as the text "120".
			if (this.width == "")
				ds.Add("width", DBNull.Value);
			else
				ds.Add("width", this.width);

			// width2 is stored as a number. When it converts to 0 the column gets NULL; for
			// example, "0" becomes NULL and "80" is stored as 80.
			int width2 = Parser.ToInt32(this.width2);
			if (width2 == 0)
				ds.Add("width2", DBNull.Value);
			else
				ds.Add("width2", width2);

			ds.Add("maxlength", this.maxLength);
			ds.Add("alignment", this.alignment);
			ds.Add("requiredfield", this.requiredField.ToString());
			ds.Add("allowchanges", this.allowChanges.ToString());
			ds.Add("snaptoprevious", this.snaptoprevious.ToString());
			ds.Add("onclick", this.onclick);
			ds.Add("help_type", this.helpType);
			ds.Add("help_text", this.helpText);
			ds.Add("helpquery", this.helpQuery);
			ds.Add("button_title", this.buttonTitle);
			ds.Add("button_onclick", this.buttonOnClick);

			if (this.buttonWidth == "")
				ds.Add("button_width", DBNull.Value);
			else
				ds.Add("button_width", this.buttonWidth);

			ds.Add("showfilter", this.showFilter.ToString());
			ds.Add("filterquery", this.filterQuery);
			ds.Add("multipleassignment", this.multipleAssignment.ToString());
			ds.Add("filterrpp", this.filterRpp);
			ds.Add("visible", this.visible.ToString());
			ds.Add("pickertooltip", this.pickerToolTip);

			// The id returned by DataSaver becomes this column's id, so the column creation and
			// the rights below use it.
			this.id = ds.Execute();

			// Collects the database-column and index steps so they run together once the settings
			// row exists.
			MultipleDataSaver mds = new MultipleDataSaver();
			// A freshly generated name means the form's table needs the column, typed by
			// DbType.Get for "Radio" with the current maxLength and with the requested index.
			if (fi != null)
				C.ColumnInfo.Create(fi.ID, fi.DbName, this.id, this.dbname, DbType.Get("Radio", null, this.maxLength, cmd.Driver), this.index, this.indexcolumns, cmd, mds);
			else if (!isnew)
			{
				// For an existing column, loaded and edited index settings decide the work. On to
				// off drops the index; off to on creates it. On with changed columns, such as "a"
				// edited to "a,b", drops the index and recreates it with the new columns.
				if (this.index2 && !this.index)
				{
					fi = new C.FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, fi.ID, fi.DbName, cmd.Driver, mds);
				}
				else if (!this.index2 && this.index)
				{
					fi = new C.FormInfo(form, null);
					DbColumn.CreateIndex(id, dbname, fi.ID, fi.DbName, indexcolumns, cmd.Driver, mds);
				}
				else if (this.index && this.indexcolumns2 != this.indexcolumns)
				{
					fi = new C.FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, fi.ID, fi.DbName, cmd.Driver, mds);
					DbColumn.CreateIndex(id, dbname, fi.ID, fi.DbName, indexcolumns, cmd.Driver, mds);
				}

			}
			// Runs the collected steps, if any, before the rights are written.
			mds.Execute(cmd);

			C.Rights.Save_Column(this.id, this.rights, cmd);

			return this.id;
		}
		/// <summary>
		/// Builds a row with the same values Save writes, but it does no database work. width2 goes
		/// in as the raw string, the index columns are left out, and dbname may still be null for
		/// an unsaved column.
		/// </summary>
		public DataRow Row(DataTable columns)
		{
			DataRow row = columns.NewRow();

			row["id"] = this.id;
			row["system"] = this.system.ToString();
			row["form"] = this.form;
			row["sortid"] = this.sortid;
			row["type"] = "Radio";
			row["name"] = this.name;
			row["name2"] = this.name2;
			row["dbname"] = this.dbname;
			row["values_type"] = this.valuesType;
			row["val"] = this.values;
			row["valuesquery"] = this.valuesQuery;
			row["default_type"] = this.defaultType;
			row["def"] = this.def;
			row["query"] = this.query;
			row["default_useever"] = this.useEver.ToString();

			if (this.width == "")
				row["width"] = DBNull.Value;
			else
				row["width"] = this.width;
			if (this.width2 == "")
				row["width2"] = DBNull.Value;
			else
				row["width2"] = this.width2;

			row["maxlength"] = this.maxLength;
			row["alignment"] = this.alignment;
			row["requiredfield"] = this.requiredField.ToString();
			row["allowchanges"] = this.allowChanges.ToString();
			row["snaptoprevious"] = this.snaptoprevious.ToString();
			row["onclick"] = this.onclick;
			row["help_type"] = this.helpType;
			row["help_text"] = this.helpText;
			row["helpquery"] = this.helpQuery;
			row["button_title"] = this.buttonTitle;
			row["button_onclick"] = this.buttonOnClick;

			if (this.buttonWidth == "")
				row["button_width"] = DBNull.Value;
			else
				row["button_width"] = this.buttonWidth;

			row["showfilter"] = this.showFilter.ToString();
			row["filterquery"] = this.filterQuery;
			row["multipleassignment"] = this.multipleAssignment.ToString();
			row["filterrpp"] = this.filterRpp;
			row["visible"] = this.visible.ToString();
			row["pickertooltip"] = this.pickerToolTip;

			return row;
		}
	}
	#endregion Radio
}
}
}
