/*
 * Holds the settings of one combo-box column definition. For a non-zero id it loads them from the
 * cached column row, loads the column's rights, and writes everything back to the scolumns table.
 * Setting NewDbName or MaxLength queues schema work in a shared MultipleDataSaver, and Save runs
 * that work before it writes the settings row. Save then creates the physical column when it had
 * to generate a db name. For an existing column it instead drops, creates or rebuilds the index by
 * comparing the loaded index state with the current one, and it stores the rights last. Row copies
 * the same settings into a new DataRow and saves nothing.
 */
using System;
using System.IO;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DravaTor.C.Columns;


namespace DravaTor.C.Columns
{
	internal class ComboBox
	{
		public const int ValuesType_UserDefined = 0;
		public const int ValuesType_Query = 1;

		/// <summary>
		/// sortid starts at 1000 for an object not loaded from the database, and every other number
		/// here starts at 0.
		/// </summary>
		private int id, sortid = 1000, defaultType, valuesType, form, query, valuesQuery, helpType, helpQuery, filterQuery, filterRpp;
		/// <summary>
		/// dbname has no initializer, so it stays null for an object built with id 0, or with no
		/// cached row, until DbName is set. Save treats that null as the signal to generate a name
		/// and create a physical column.
		/// </summary>
		private string name = "", name2 = "", dbname, values = "", def = "", onblur = "", onchange = "", onclick = "", onfocus = "";
		private string width = "150", width2 = "", helpText = "", buttonTitle = "", buttonOnClick = "", indexcolumns = "", indexcolumns2 = "", buttonWidth = "";
		/// <summary>
		/// A new object defaults to 50, while a loaded row whose maxlength reads as 0 is given 250
		/// in the constructor.
		/// </summary>
		private int maxLength = 50;
		/// <summary>
		/// index2 keeps the loaded index flag and is not touched by the Index property, so Save can
		/// tell whether indexing was switched on or off.
		/// </summary>
		private bool requiredField = true, useEver, system, systemname, editMode, index, index2, allowChanges, snaptoprevious, showFilter, multipleAssignment;
		private System.Collections.ArrayList rights = C.Rights.Default;
		private bool visible = true;
		private string pickerToolTip = "";
		private DravaTorDictionary2 dictionary;
		/// <summary>
		/// Null until NewDbName or MaxLength is set; whichever comes first creates it, and both
		/// queue their work here for the next Save.
		/// </summary>
		MultipleDataSaver onsave;

		/// <summary>
		/// With id 0 only the dictionary is kept and all defaults stand. Otherwise the cached row
		/// fills the settings, and rights are loaded for the id even when no row came back, in
		/// which case the id field stays 0.
		/// </summary>
		public ComboBox(int id, DravaTorDictionary2 dictionary, DbConnection conn)
		{
			this.dictionary = dictionary;
			if (id==0) return;
			DataRow r = ColumnInfo.FromCache(id, conn);
			if (r!=null)
			{
				this.id = id;
				this.system=Parser.ToBool(r["system"]);
				this.form=Parser.ToInt32(r["form"]);
				this.sortid=Parser.ToInt32(r["sortid"]);
				this.name=r["name"].ToString();
				this.name2=r["name2"].ToString();
				this.dbname=r["dbname"].ToString();
				// Both copies take the stored value; index2 and indexcolumns2 are the baseline
				// that Save compares against.
				this.index = this.index2=Parser.ToBool(r["indexcolumn"]);
				this.indexcolumns = this.indexcolumns2 = r["indexcolumns"].ToString();
				this.valuesType=Parser.ToInt32(r["values_type"]);
				this.values=r["val"].ToString();
				this.valuesQuery=Parser.ToInt32(r["valuesquery"]);
				this.defaultType=Parser.ToInt32(r["default_type"]);
				this.def=r["def"].ToString();
				this.query=Parser.ToInt32(r["query"]);
				this.useEver=Parser.ToBool(r["default_useever"]);
				this.maxLength = Parser.ToInt32(r["maxlength"]);
				if (this.maxLength == 0) this.maxLength = 250;
				this.width=r["width"].ToString();
				this.width2=r["width2"].ToString();
				this.requiredField=Parser.ToBool(r["requiredfield"]);
				this.editMode=Parser.ToBool(r["editmode"]);
				this.allowChanges=Parser.ToBool(r["allowchanges"]);
				this.snaptoprevious=Parser.ToBool(r["snaptoprevious"]);
				this.onblur=r["onblur"].ToString();
				this.onchange=r["onchange"].ToString();
				this.onclick=r["onclick"].ToString();
				this.onfocus=r["onfocus"].ToString();
				this.helpType = Parser.ToInt32(r["help_type"]);
				this.helpText = r["help_text"].ToString();
				this.helpQuery = Parser.ToInt32(r["helpquery"]);
				this.buttonTitle = r["button_title"].ToString();
				this.buttonOnClick = r["button_onclick"].ToString();
				this.buttonWidth=r["button_width"].ToString();
				this.showFilter = Parser.ToBool(r["showfilter"]);
				this.filterQuery = Parser.ToInt32(r["filterquery"]);
				this.multipleAssignment = Parser.ToBool(r["multipleassignment"]);
				this.filterRpp = Parser.ToInt32(r["filterrpp"]);
				this.visible = Parser.ToBool(r["visible"]);
				this.pickerToolTip = r["pickertooltip"].ToString();
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}

		public int ID { get { return id; } }
		public int Form { set { form=value; } }
		public int SortID { get { return sortid; } set { sortid = value; } }
		public bool System { get { return system; } set { system = value; } }
		/// <summary>
		/// Write-only; Save passes its negation to DbColumn.UniqueName when it generates a db name.
		/// </summary>
		public bool SystemName { set { systemname = value; } }
		public string Name { get { return name; } set { name = value; } }
		public string Name2 { get { return name2; } set { name2 = value; } }
		public string DbName { get { return dbname; } set { dbname = value; } }
		/// <summary>
		/// Does not assign dbname directly. dbname and the event scripts go by ref to
		/// ColumnInfo.SetNewDbName, so that call can update them here, and any work it queues in
		/// onsave runs at the start of the next Save.
		/// </summary>
		public string NewDbName
        {
            set
            {
                if (this.onsave == null) onsave = new MultipleDataSaver();
                ColumnInfo.SetNewDbName(this.id, "ComboBox", null, this.index2, this.form, ref this.dbname, value, ref this.onblur, ref this.onchange, ref this.onclick, ref this.onfocus, ref this.buttonOnClick, onsave, null);
            }
        }
		public int ValuesType { get { return valuesType; } set { valuesType = value; } }
		public string Values { get { return values; } set { values = value; } }
		public int ValuesQuery { get { return valuesQuery; } set { valuesQuery = value; } }
		public int DefaultType { get { return defaultType; } set { defaultType = value; } }
		public string Default { get { return def; } set { def = value; } }
		public int Query { get { return query; } set { query = value; } }
		public bool UseEver { get { return useEver; } set { useEver = value; } }
		public string Width { get { return width; } set { width = value; } }
		public string Width2 { get { return width2; } set { width2 = value; } }
		/// <summary>
		/// The setter never writes maxLength itself: SetNewMaxLength gets the field by ref,
		/// together with the db name, form and loaded index state, and may queue work in onsave.
		/// </summary>
		public int MaxLength
        {
            get { return maxLength; }
            set
            {
                if (this.onsave == null) onsave = new MultipleDataSaver();
                ColumnInfo.SetNewMaxLength(this.id, this.dbname, this.form, "ComboBox", null, this.index2, this.indexcolumns2, ref this.maxLength, value, onsave, this.dictionary);
            }
        }
		public bool Index { get { return index; } set { index = value; } }
		public string IndexColumns { get { return indexcolumns; } set { indexcolumns = value; } }
		public bool RequiredField {get {return requiredField;}set{requiredField=value;}}
		public bool EditMode {get {return editMode;}set{editMode=value;}}
		public bool AllowChanges {get {return allowChanges;}set{allowChanges = value;}}
		public bool SnapToPrevious {get {return snaptoprevious;}set{snaptoprevious = value;}}
		public string OnBlur {get {return onblur;}set{onblur=value;}}
		public string OnChange {get {return onchange;}set{onchange=value;}}
		public string OnClick {get {return onclick;}set{onclick=value;}}
		public string OnFocus {get {return onfocus;}set{onfocus=value;}}
		public int HelpType { get { return helpType; } set { helpType = value; } }
		public string HelpText { get { return helpText; } set { helpText = value; } }
		public int HelpQuery { get { return helpQuery; } set { helpQuery = value; } }
		public string ButtonTitle { get { return buttonTitle; } set { buttonTitle = value; } }
		public string ButtonOnClick { get { return buttonOnClick; } set { buttonOnClick = value; } }
		public string ButtonWidth { get { return buttonWidth; } set { buttonWidth = value; } }
		public bool ShowFilter { get { return showFilter; } set { showFilter = value; } }
		public int FilterQuery { get { return filterQuery; } set { filterQuery = value; } }
		public bool MultipleAssignment { get { return multipleAssignment; } set { multipleAssignment = value; } }
		public int FilterRpp { get { return filterRpp; } set { filterRpp = value; } }
		public System.Collections.ArrayList Rights { get { return rights; } set { rights = value; } }
		public bool Visible { get { return visible; } set { visible = value; } }
		public string PickerToolTip { get { return pickerToolTip; } set { pickerToolTip = value; } }
	
		/// <summary>
		/// Returns the saved column id; language is used only to translate the name when a db name
		/// must be generated.
		/// </summary>
		public int Save(string language, DbCommand cmd)
		{
			if (this.onsave != null) onsave.Execute(cmd);

			// Captured before Execute replaces id, so a column that was just inserted skips the
			// index comparison below.
			bool first = (this.id==0);
			FormInfo f = null;

			DataSaver s = new DataSaver("scolumns", id, cmd);

			s.Add("system", system.ToString());
			s.Add("form", form);
			s.Add("sortid", sortid);
			s.Add("type", "ComboBox");
			s.Add("name", name);
			s.Add("name2", name2);
			// A unique name is built from the translated display name within the form's table and
			// kept in dbname. The FormInfo left in f later makes Save create the physical column.
			if (dbname == null)
            {
                f = new FormInfo(form, null);
                s.Add("dbname", dbname = DbColumn.UniqueName(DravaTorDictionary.Translate(name, language), f.DbName, !systemname, cmd));
			}
			else s.Add("dbname", dbname);

			s.Add("indexcolumn", index.ToString());
			s.Add("indexcolumns", indexcolumns);
			s.Add("values_type", valuesType);
			s.Add("val", values);
			s.Add("valuesquery", valuesQuery);
			s.Add("default_type", defaultType);
			s.Add("def", def);
			s.Add("query", query);
			s.Add("default_useever", useEver.ToString());
			if( width=="" ) s.Add("width", DBNull.Value);
			else s.Add("width", width);
			// width2 is saved as a number, and a value that Parser.ToInt32 returns as 0 becomes
			// NULL.
			int width2_ = Parser.ToInt32(width2);
			if( width2_==0 ) s.Add("width2", DBNull.Value);
			else s.Add("width2", width2_);
			s.Add("maxlength", maxLength);
			s.Add("requiredfield", requiredField.ToString());
			s.Add("editmode", editMode.ToString());
			s.Add("allowchanges", allowChanges.ToString());
			s.Add("snaptoprevious", snaptoprevious.ToString());
			s.Add("onblur", onblur);
			s.Add("onchange", onchange);
			s.Add("onclick", onclick);
			s.Add("onfocus", onfocus);
			s.Add("help_type", helpType);
			s.Add("help_text", helpText);
			s.Add("helpquery", helpQuery);
			s.Add("button_title", buttonTitle);
			s.Add("button_onclick", buttonOnClick);

			if (buttonWidth == "") s.Add("button_width", DBNull.Value);
			else s.Add("button_width", buttonWidth);

			s.Add("showfilter", showFilter.ToString());
			s.Add("filterquery", filterQuery);
			s.Add("multipleassignment", multipleAssignment.ToString());
			s.Add("filterrpp", filterRpp);
			s.Add("visible", visible.ToString());
			s.Add("pickertooltip", pickerToolTip);

			// The id returned here replaces the field, and the column creation, index and rights
			// steps below all use it.
			id = s.Execute();

			MultipleDataSaver ds = new MultipleDataSaver();

			// f is non-null here only when a db name was just generated. The column type is
			// derived from the current maxLength, and the requested index is created with the
			// column.
			if (f != null) ColumnInfo.Create(f.ID, f.DbName, id, dbname, DbType.Get("ComboBox", null, maxLength, cmd.Driver), index, indexcolumns, cmd, ds);
			else if (!first)
			{
				// Existing column: for example, index2 true with index false drops the index, and
				// index2 false with index true creates it.
				if (index2 && !index)
				{
					f = new FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, f.ID, f.DbName, cmd.Driver, ds);
				}
				else if (!index2 && index)
				{
					f = new FormInfo(form, null);
					DbColumn.CreateIndex(id, dbname, f.ID, f.DbName, indexcolumns, cmd.Driver, ds);
				}
				else if (index && indexcolumns2 != indexcolumns)
				{
					f = new FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, f.ID, f.DbName, cmd.Driver, ds);
					DbColumn.CreateIndex(id, dbname, f.ID, f.DbName, indexcolumns, cmd.Driver, ds);
				}
			}

			ds.Execute(cmd);

			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			
			return id;
		}

		/// <summary>
		/// Fills a new row of the given table with the fields Save writes, plus id;
		/// DataTable.NewRow does not add the row to the table.
		/// </summary>
		public DataRow Row(DataTable columns)
		{
			DataRow r = columns.NewRow();

			r["id"] = id;
			r["system"] = system.ToString();
			r["form"] = form;
			r["sortid"] = sortid;
			r["type"] = "ComboBox";
			r["name"] = name;
			r["name2"] = name2;
			r["dbname"] = dbname;
			r["indexcolumn"] = index.ToString();
			r["indexcolumns"] = indexcolumns;
			r["values_type"] = valuesType;
			r["val"] = values;
			r["valuesquery"] = valuesQuery;
			r["default_type"] = defaultType;
			r["def"] = def;
			r["query"] = query;
			r["default_useever"] = useEver.ToString();
			if( width=="" ) r["width"] = DBNull.Value;
			else r["width"] = width;
			// Unlike Save, width2 is copied as text here, and only the empty string becomes
			// DBNull.
			if( width2=="" ) r["width2"] = DBNull.Value;
			else r["width2"] = width2;
			r["maxlength"] = maxLength;
			r["requiredfield"] = requiredField.ToString();
			r["editmode"] = editMode.ToString();
			r["allowchanges"] = allowChanges.ToString();
			r["snaptoprevious"] = snaptoprevious.ToString();
			r["onblur"] = onblur;
			r["onchange"] = onchange;
			r["onclick"] = onclick;
			r["onfocus"] = onfocus;
			r["help_type"] = helpType;
			r["help_text"] = helpText;
			r["helpquery"] = helpQuery;
			r["button_title"] = buttonTitle;
			r["button_onclick"] = buttonOnClick;

			if (buttonWidth == "") r["button_width"] = DBNull.Value;
			else r["button_width"] = buttonWidth;

			r["showfilter"] = showFilter.ToString();
			r["filterquery"] = filterQuery;
			r["multipleassignment"] = multipleAssignment.ToString();
			r["filterrpp"] = filterRpp;
			r["visible"] = visible.ToString();
			r["pickertooltip"] = pickerToolTip;

			return r;
		}
	}
}
