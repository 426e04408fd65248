using System;
using System.Collections;
using System.Data;
using DravaTor;

namespace DravaTor.C.Columns
{
    /// <summary>
    /// Holds the settings of one checkbox column of a form. They are read from the cached column
    /// row in the constructor and edited through the properties. Save writes them back to the
    /// "scolumns" table together with the matching physical column, index and rights changes.
    /// </summary>
    class CheckBox
    {
        public const int DefaultType_Status = 0;
        public const int DefaultType_Query = 5;

        #region Values
        /// <summary>
        /// Kept only so the MaxLength setter can pass it to ColumnInfo.SetNewMaxLength.
        /// </summary>
        private DravaTorDictionary2 dictionary;
        private int id;
        private int form;
        /// <summary>
        /// A new column starts with sort position 1000 until a stored row or the SortID setter
        /// replaces it.
        /// </summary>
        private int sortid = 1000;
        private bool system;
        private string name = "";
        private string name2 = "";
        /// <summary>
        /// Null means the column has no database name yet, as for a new column built with id 0. In
        /// that case Save generates a unique name and creates the physical column.
        /// </summary>
        private string dbname;
        /// <summary>
        /// Created lazily by the NewDbName and MaxLength setters. Whatever they queue here is
        /// executed at the start of Save, before the column row itself is written.
        /// </summary>
        private MultipleDataSaver onsave;
        /// <summary>
        /// Passed negated to DbColumn.UniqueName when Save generates a database name.
        /// </summary>
        private bool systemname;
        /// <summary>
        /// index2 keeps the index flag as loaded, while index is the editable one. Save compares
        /// the two to decide whether an index must be dropped or created.
        /// </summary>
        private bool index, index2, snaptoprevious;
        /// <summary>
        /// indexcolumns2 keeps the loaded column list, so Save can tell when an existing index must
        /// be rebuilt over new columns.
        /// </summary>
        private string indexcolumns = "", indexcolumns2 = "";
        /// <summary>
        /// The default value, persisted in the "def" column.
        /// </summary>
        private string val = "";
        private string width2 = "";
        private bool bChecked;
        private bool readOnly;
        private bool hidden;
        private bool showCheckBoxInDataGrid;
        private bool allowChanges;
        private string onblur = "", onchange = "", onclick = "", onfocus = "";
        private int defaultType;
        private int query;
        private bool useEver;
        private int helpType;
        private string helpText = "";
        private int helpQuery;
        /// <summary>
        /// 50 applies only to a column built with id 0. A loaded row with maxlength 0 gets 250
        /// instead.
        /// </summary>
        private int maxLength = 50;
        private string buttonTitle = "";
        private string buttonOnClick = "";
        private string buttonWidth = "";
        private bool showFilter;
        private bool multipleAssignment;
        private int filterQuery;
        private int filterRpp;
        /// <summary>
        /// Replaced by ColumnInfo.LoadRights whenever a nonzero id is passed to the constructor.
        /// </summary>
        private ArrayList rights = DravaTor.C.Rights.Default;
        private bool visible = true;
        #endregion

        #region Constructor
        /// <summary>
        /// With id 0 the object keeps its field defaults and represents a column not yet saved.
        /// Otherwise it copies the cached row, or leaves the defaults if no row is found, and then
        /// loads the rights for that id.
        /// </summary>
        public CheckBox(int id, DravaTorDictionary2 dictionary, DbConnection conn)
        {
            this.dictionary = dictionary;
            // Returning here also skips the rights lookup, so a new column keeps the default
            // rights list.
            if (id == 0) return;
            DataRow cRow = ColumnInfo.FromCache(id, conn);
            // The id field is set only when a cached row exists. If none is found, ID stays 0 and
            // Save would insert a new row.
            if (cRow != null)
            {
                this.id = id;
                system = Parser.ToBool(cRow["system"]);
                form = Parser.ToInt32(cRow["form"]);
                sortid = Parser.ToInt32(cRow["sortid"]);
                name = cRow["name"].ToString();
                name2 = cRow["name2"].ToString();
                dbname = cRow["dbname"].ToString();
                // The current and the loaded values start equal, so Save makes no index change
                // unless Index or IndexColumns is changed in between.
                index = index2 = Parser.ToBool(cRow["indexcolumn"]);
                indexcolumns = indexcolumns2 = cRow["indexcolumns"].ToString();
                val = cRow["def"].ToString();
                width2 = cRow["width2"].ToString();
                maxLength = Parser.ToInt32(cRow["maxlength"]);
                // A stored length of 0 is read as 250. For example, maxlength 0 gives 250 and
                // maxlength 80 stays 80.
                if (maxLength == 0)
                    maxLength = 250;
                bChecked = Parser.ToBool(cRow["checked"]);
                readOnly = Parser.ToBool(cRow["readonly"]);
                hidden = Parser.ToBool(cRow["hidden"]);
                // The "editmode" column holds the ShowCheckBoxInDataGrid flag. Save and Row write
                // it back under the same name.
                showCheckBoxInDataGrid = Parser.ToBool(cRow["editmode"]);
                allowChanges = Parser.ToBool(cRow["allowchanges"]);
                snaptoprevious = Parser.ToBool(cRow["snaptoprevious"]);
                defaultType = Parser.ToInt32(cRow["default_type"]);
                query = Parser.ToInt32(cRow["query"]);
                useEver = Parser.ToBool(cRow["default_useever"]);
                onclick = cRow["onclick"].ToString();
                helpType = Parser.ToInt32(cRow["help_type"]);
                helpText = cRow["help_text"].ToString();
                helpQuery = Parser.ToInt32(cRow["helpquery"]);
                buttonTitle = cRow["button_title"].ToString();
                buttonOnClick = cRow["button_onclick"].ToString();
                buttonWidth = cRow["button_width"].ToString();
                showFilter = Parser.ToBool(cRow["showfilter"]);
                filterQuery = Parser.ToInt32(cRow["filterquery"]);
                multipleAssignment = Parser.ToBool(cRow["multipleassignment"]);
                filterRpp = Parser.ToInt32(cRow["filterrpp"]);
                visible = Parser.ToBool(cRow["visible"]);
            }
            rights = ColumnInfo.LoadRights(id, conn);
        }
        #endregion

        #region Properties
        public int ID { get { return id; } }
        /// <summary>
        /// Write-only. The form id is read back only internally, by Save.
        /// </summary>
        public int Form { set { form = value; } }
        public int SortID { get { return sortid; } set { sortid = value; } }
        public bool System { get { return system; } set { system = value; } }
        public bool SystemName { set { systemname = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string Name2 { get { return name2; } set { name2 = value; } }
        public string DbName { get { return dbname; } set { dbname = value; } }
        /// <summary>
        /// Assigns nothing directly. It hands the current name, the new value and the handler
        /// strings by reference to ColumnInfo.SetNewDbName. Any statements it queues in onsave run
        /// at the next Save.
        /// </summary>
        public string NewDbName { set { if (onsave == null) onsave = new MultipleDataSaver(); ColumnInfo.SetNewDbName(id, "CheckBox", null, index2, form, ref dbname, value, ref onblur, ref onchange, ref onclick, ref onfocus, ref buttonOnClick, onsave, null); } }
        public string Value { get { return val; } set { val = value; } }
        public string Width2 { get { return width2; } set { width2 = value; } }
        /// <summary>
        /// The setter does not assign maxLength itself. It passes the field by reference with the
        /// new value to ColumnInfo.SetNewMaxLength. Any work queued in onsave runs at the next
        /// Save.
        /// </summary>
        public int MaxLength { get { return maxLength; } set { if (onsave == null) onsave = new MultipleDataSaver(); ColumnInfo.SetNewMaxLength(id, dbname, form, "CheckBox", null, index2, indexcolumns2, ref maxLength, value, onsave, dictionary); } }
        public bool Index { get { return index; } set { index = value; } }
        public string IndexColumns { get { return indexcolumns; } set { indexcolumns = value; } }
        public bool Checked { get { return bChecked; } set { bChecked = value; } }
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; } }
        public bool Hidden { get { return hidden; } set { hidden = value; } }
        public bool ShowCheckBoxInDataGrid { get { return showCheckBoxInDataGrid; } set { showCheckBoxInDataGrid = value; } }
        public bool AllowChanges { get { return allowChanges; } set { allowChanges = value; } }
        public bool SnapToPrevious { get { return snaptoprevious; } set { snaptoprevious = value; } }
        public int DefaultType { get { return defaultType; } set { defaultType = value; } }
        public int Query { get { return query; } set { query = value; } }
        public bool UseEver { get { return useEver; } set { useEver = value; } }
        public string OnClick { get { return onclick; } set { onclick = value; } }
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
        public ArrayList Rights { get { return rights; } set { rights = value; } }
        public bool Visible { get { return visible; } set { visible = value; } }
        #endregion

        #region Methods
        /// <summary>
        /// First runs the queued onsave work, then inserts or updates the "scolumns" row keyed by
        /// id. It then applies any physical column or index changes, stores the rights under the
        /// resulting id and returns that id.
        /// </summary>
        public int Save(string language, DbCommand cmd)
        {
            if (onsave != null) onsave.Execute(cmd);
            // Captured before ds.Execute overwrites id, because the index branches below only
            // apply to a column that already existed.
            bool insert = id == 0;
            FormInfo fInfo = null;
            // An id of 0 here means the row is inserted. Otherwise the existing row with that id
            // is written.
            DataSaver ds = new DataSaver("scolumns", id, cmd);
            ds.Add("system", system.ToString());
            ds.Add("form", form);
            ds.Add("sortid", sortid);
            ds.Add("type", "CheckBox");
            ds.Add("name", name);
            ds.Add("name2", name2);
            // A missing name is generated from the translated display name, made unique against
            // the form's table name. fInfo being set here is what later makes Save create the
            // physical column.
            if (dbname == null)
            {
                fInfo = new FormInfo(form, null);
                ds.Add("dbname", dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(name, language), fInfo.DbName, !systemname, cmd));
            }
            else ds.Add("dbname", dbname);
            ds.Add("indexcolumn", index.ToString());
            ds.Add("indexcolumns", indexcolumns);
            ds.Add("def", val);

            // The width is stored as an integer, and a value that parses to 0 is stored as DBNull.
            // For example, "120" is saved as 120 and "0" as DBNull.
            int tmpInt = Parser.ToInt32(width2);
            if (tmpInt == 0)
                ds.Add("width2", DBNull.Value);
            else
                ds.Add("width2", tmpInt);

            ds.Add("maxlength", maxLength);
            ds.Add("checked", bChecked.ToString());
            ds.Add("readonly", readOnly.ToString());
            ds.Add("hidden", hidden.ToString());
            ds.Add("editmode", showCheckBoxInDataGrid.ToString());
            ds.Add("allowchanges", allowChanges.ToString());
            ds.Add("snaptoprevious", snaptoprevious.ToString());
            ds.Add("default_type", defaultType);
            ds.Add("query", query);
            ds.Add("default_useever", useEver.ToString());
            ds.Add("onclick", onclick);
            ds.Add("help_type", helpType);
            ds.Add("help_text", helpText);
            ds.Add("helpquery", helpQuery);
            ds.Add("button_title", buttonTitle);
            ds.Add("button_onclick", buttonOnClick);
            // An empty button width is saved as DBNull rather than an empty string.
            if (buttonWidth == "")
                ds.Add("button_width", DBNull.Value);
            else
                ds.Add("button_width", buttonWidth);
            ds.Add("showfilter", showFilter.ToString());
            ds.Add("filterquery", filterQuery);
            ds.Add("multipleassignment", multipleAssignment.ToString());
            ds.Add("filterrpp", filterRpp);
            ds.Add("visible", visible.ToString());

            // For an insert this returns the new id, which the column creation and the rights save
            // below depend on.
            id = ds.Execute();

            // Collects the schema statements from the branches below so they run together in one
            // ms.Execute call.
            MultipleDataSaver ms = new MultipleDataSaver();
            // Reached only when the name was generated above, meaning the table has no such column
            // yet. The column type comes from DbType.Get for "CheckBox" with the current
            // maxLength.
            if (fInfo != null)
            {
                ColumnInfo.Create(fInfo.ID, fInfo.DbName, id, dbname, DbType.Get("CheckBox", null, maxLength, cmd.Driver), index, indexcolumns, cmd, ms);
            }
            else if (!insert)
            {
                // Compares the loaded index state with the current one. Turned off means the index
                // is dropped, turned on means it is created. Still on with a different column list
                // means it is dropped and recreated, for example "a" changed to "a,b". If nothing
                // changed, no statement is queued.
                if (index2 && !index)
                {
                    fInfo = new FormInfo(form, null);
                    DbColumn.DeleteIndex(id, dbname, fInfo.ID, fInfo.DbName, cmd.Driver, ms);
                }
                else if (!index2 && index)
                {
                    fInfo = new FormInfo(form, null);
                    DbColumn.CreateIndex(id, dbname, fInfo.ID, fInfo.DbName, indexcolumns, cmd.Driver, ms);
                }
                else if (index && indexcolumns2 != indexcolumns)
                {
                    fInfo = new FormInfo(form, null);
                    DbColumn.DeleteIndex(id, dbname, fInfo.ID, fInfo.DbName, cmd.Driver, ms);
                    DbColumn.CreateIndex(id, dbname, fInfo.ID, fInfo.DbName, indexcolumns, cmd.Driver, ms);
                }
            }
            // Runs the queued schema statements, or nothing if no branch added any.
            ms.Execute(cmd);

            // Done last, because a new column only has a usable id after ds.Execute.
            DravaTor.C.Rights.Save_Column(id, rights, cmd);
            return id;
        }

        /// <summary>
        /// Fills a new row shaped like the columns table from the current fields. NewRow does not
        /// attach the row, so the caller must add it to the table. The index fields are not copied.
        /// </summary>
        public DataRow Row(DataTable columns)
        {
            DataRow row = columns.NewRow();
            row["id"] = id;
            row["system"] = system;
            row["form"] = form;
            row["sortid"] = sortid;
            row["type"] = "CheckBox";
            row["name"] = name;
            row["name2"] = name2;
            row["dbname"] = dbname;
            row["def"] = val;
            // Unlike Save, the width is copied as the raw string here, and only an empty string
            // becomes DBNull.
            if (width2 == "")
                row["width2"] = DBNull.Value;
            else
                row["width2"] = width2;
            row["maxlength"] = maxLength;
            row["checked"] = bChecked.ToString();
            row["readonly"] = readOnly.ToString();
            row["hidden"] = hidden.ToString();
            row["editmode"] = showCheckBoxInDataGrid.ToString();
            row["allowchanges"] = allowChanges.ToString();
            row["snaptoprevious"] = snaptoprevious.ToString();
            row["default_type"] = defaultType;
            row["query"] = query;
            row["default_useever"] = useEver.ToString();
            row["onclick"] = onclick;
            row["help_type"] = helpType;
            row["help_text"] = helpText;
            row["helpquery"] = helpQuery;
            row["button_title"] = buttonTitle;
            row["button_onclick"] = buttonOnClick;
            if (buttonWidth == "")
                row["button_width"] = DBNull.Value;
            else
                row["button_width"] = buttonWidth;
            row["showfilter"] = showFilter.ToString();
            row["filterquery"] = filterQuery;
            row["multipleassignment"] = multipleAssignment.ToString();
            row["filterrpp"] = filterRpp;
            row["visible"] = true.ToString();
            return row;
        }
        #endregion
    }

    /// <summary>
    /// Holds the settings of one image column of a form. It follows the same load, edit and save
    /// pattern as CheckBox, but uses fewer fields and its three hide flags are stored under
    /// differently named columns.
    /// </summary>
    class Image
    {
        public const string cFileFileFile = "000";
        public const string cImageFileFile = "100";
        public const string cImageImageImage = "111";

        #region Values
        private int id;
        private int form;
        private int sortid = 1000;
        private bool system;
        private string name = "";
        private string name2 = "";
        private string dbname;
        private MultipleDataSaver onsave;
        private bool systemname;
        private bool index, index2;
        private string indexcolumns = "", indexcolumns2 = "";
        /// <summary>
        /// A new image column starts with cFileFileFile as its default until a stored row replaces
        /// it.
        /// </summary>
        private string def = cFileFileFile;
        private string onblur = "", onchange = "", onclick = "", onfocus = "";
        private string buttonOnClick = "";
        private int helpType;
        private string helpText = "";
        private int helpQuery;
        private bool showFilter;
        private ArrayList rights = DravaTor.C.Rights.Default;
        private bool visible = true;
        private string pickerToolTip = "";
        /// <summary>
        /// The three hide flags are persisted in the "requiredfield", "readonly" and "hidden"
        /// columns respectively, both when loading and when saving.
        /// </summary>
        private bool hidenew;
        private bool hidedelete;
        private bool hideedit;
        #endregion

        #region Constructor
        /// <summary>
        /// Same rules as the CheckBox constructor. Id 0 keeps the defaults, and otherwise the
        /// cached row is copied and the rights are loaded for the id.
        /// </summary>
        public Image(int id, DbConnection conn)
        {
            if (id == 0) return;
            DataRow cRow = ColumnInfo.FromCache(id, conn);
            if (cRow != null)
            {
                this.id = id;
                system = Parser.ToBool(cRow["system"]);
                form = Parser.ToInt32(cRow["form"]);
                sortid = Parser.ToInt32(cRow["sortid"]);
                name = cRow["name"].ToString();
                name2 = cRow["name2"].ToString();
                dbname = cRow["dbname"].ToString();
                // Both copies start from the stored flag and column list, so Save only changes the
                // index if the properties were edited.
                index = index2 = Parser.ToBool(cRow["indexcolumn"]);
                indexcolumns = indexcolumns2 = cRow["indexcolumns"].ToString();
                def = cRow["def"].ToString();
                hidenew = Parser.ToBool(cRow["requiredfield"]);
                hidedelete = Parser.ToBool(cRow["readonly"]);
                hideedit = Parser.ToBool(cRow["hidden"]);
                helpType = Parser.ToInt32(cRow["help_type"]);
                helpText = cRow["help_text"].ToString();
                helpQuery = Parser.ToInt32(cRow["helpquery"]);
                showFilter = Parser.ToBool(cRow["showfilter"]);
                visible = Parser.ToBool(cRow["visible"]);
                pickerToolTip = cRow["pickertooltip"].ToString();
            }
            rights = ColumnInfo.LoadRights(id, conn);
        }
        #endregion

        #region Properties
        public int ID { get { return id; } }
        public int Form { set { form = value; } }
        public int SortID { get { return sortid; } set { sortid = value; } }
        public bool System { get { return system; } set { system = value; } }
        public bool SystemName { set { systemname = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string Name2 { get { return name2; } set { name2 = value; } }
        public string DbName { get { return dbname; } set { dbname = value; } }
        /// <summary>
        /// Same as CheckBox.NewDbName, except the type name passed is "Image".
        /// </summary>
        public string NewDbName { set { if (onsave == null) onsave = new MultipleDataSaver(); ColumnInfo.SetNewDbName(id, "Image", null, index2, form, ref dbname, value, ref onblur, ref onchange, ref onclick, ref onfocus, ref buttonOnClick, onsave, null); } }
        public bool Index { get { return index; } set { index = value; } }
        public string IndexColumns { get { return indexcolumns; } set { indexcolumns = value; } }
        public string Default { get { return def; } set { def = value; } }
        public bool HideNew { get { return hidenew; } set { hidenew = value; } }
        public bool HideDelete { get { return hidedelete; } set { hidedelete = value; } }
        public bool HideEdit { get { return hideedit; } set { hideedit = value; } }
        public int HelpType { get { return helpType; } set { helpType = value; } }
        public string HelpText { get { return helpText; } set { helpText = value; } }
        public int HelpQuery { get { return helpQuery; } set { helpQuery = value; } }
        public bool ShowFilter { get { return showFilter; } set { showFilter = value; } }
        public ArrayList Rights { get { return rights; } set { rights = value; } }
        public bool Visible { get { return visible; } set { visible = value; } }
        public string PickerToolTip { get { return pickerToolTip; } set { pickerToolTip = value; } }
        #endregion

        #region Methods
        /// <summary>
        /// Follows the same sequence as CheckBox.Save: queued onsave work, the row write, the
        /// physical column or index changes, then the rights. Only the image fields are written.
        /// </summary>
        public int Save(string language, DbCommand cmd)
        {
            if (onsave != null) onsave.Execute(cmd);
            bool insert = id == 0;
            FormInfo fInfo = null;
            DataSaver ds = new DataSaver("scolumns", id, cmd);
            ds.Add("system", system.ToString());
            ds.Add("form", form);
            ds.Add("sortid", sortid);
            ds.Add("type", "Image");
            ds.Add("name", name);
            ds.Add("name2", name2);
            if (dbname == null)
            {
                fInfo = new FormInfo(form, null);
                // The generated name is assigned to dbname inline, so the later Create and index
                // calls use the same name that was stored.
                ds.Add("dbname", dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(name, language), fInfo.DbName, !systemname, cmd));
            }
            else ds.Add("dbname", dbname);
            ds.Add("indexcolumn", index.ToString());
            ds.Add("indexcolumns", indexcolumns);
            ds.Add("def", def);
            ds.Add("requiredfield", hidenew.ToString());
            ds.Add("readonly", hidedelete.ToString());
            ds.Add("hidden", hideedit.ToString());
            ds.Add("help_type", helpType);
            ds.Add("help_text", helpText);
            ds.Add("helpquery", helpQuery);
            ds.Add("showfilter", showFilter.ToString());
            ds.Add("visible", visible.ToString());
            ds.Add("pickertooltip", pickerToolTip);
            // Yields the new id on insert. The creation and index steps below rely on it.
            id = ds.Execute();

            MultipleDataSaver ms = new MultipleDataSaver();
            if (fInfo != null)
            {
                // The physical column type is requested for "Image" with a length of 0, since this
                // class keeps no maximum length.
                ColumnInfo.Create(fInfo.ID, fInfo.DbName, id, dbname, DbType.Get("Image", null, 0, cmd.Driver), index, indexcolumns, cmd, ms);
            }
            else if (!insert)
            {
                // Applies the same index comparison as CheckBox: drop when turned off, create when
                // turned on, and rebuild when the column list differs while still indexed.
                if (index2 && !index)
                {
                    fInfo = new FormInfo(form, null);
                    DbColumn.DeleteIndex(id, dbname, fInfo.ID, fInfo.DbName, cmd.Driver, ms);
                }
                else if (!index2 && index)
                {
                    fInfo = new FormInfo(form, null);
                    DbColumn.CreateIndex(id, dbname, fInfo.ID, fInfo.DbName, indexcolumns, cmd.Driver, ms);
                }
                else if (index && indexcolumns2 != indexcolumns)
                {
                    fInfo = new FormInfo(form, null);
                    DbColumn.DeleteIndex(id, dbname, fInfo.ID, fInfo.DbName, cmd.Driver, ms);
                    DbColumn.CreateIndex(id, dbname, fInfo.ID, fInfo.DbName, indexcolumns, cmd.Driver, ms);
                }
            }
            ms.Execute(cmd);

            // Rights are written only after the row has a definite id.
            DravaTor.C.Rights.Save_Column(id, rights, cmd);
            return id;
        }
        #endregion
    }

    /// <summary>
    /// Holds a form entry of type "JavaScript" that carries only text. It has no database name, so
    /// saving it never creates a physical column or an index.
    /// </summary>
    class JavaScript
    {
        #region Values
        private int id;
        private int form;
        private int sortid = 1000;
        private bool system;
        /// <summary>
        /// The display name defaults to "JavaScript" for an entry built with id 0.
        /// </summary>
        private string name = "JavaScript";
        private string text = "";
        private ArrayList rights = DravaTor.C.Rights.Default;
        #endregion

        #region Constructor
        public JavaScript(int id, DbConnection conn)
        {
            if (id == 0) return;
            DataRow cRow = ColumnInfo.FromCache(id, conn);
            if (cRow != null)
            {
                this.id = id;
                system = Parser.ToBool(cRow["system"]);
                form = Parser.ToInt32(cRow["form"]);
                sortid = Parser.ToInt32(cRow["sortid"]);
                name = cRow["name"].ToString();
                // The script text is read from the "val" column, which Save and Row also use.
                text = cRow["val"].ToString();
            }
            rights = ColumnInfo.LoadRights(id, conn);
        }
        #endregion

        #region Properties
        public int ID { get { return id; } }
        public int Form { set { form = value; } }
        public int SortID { get { return sortid; } set { sortid = value; } }
        public bool System { get { return system; } set { system = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string Text { get { return text; } set { text = value; } }
        public ArrayList Rights { get { return rights; } set { rights = value; } }
        #endregion

        #region Methods
        /// <summary>
        /// Writes only the row and the rights. No language is needed, since there is no database
        /// name to generate. Visible is always written as true because this type keeps no
        /// visibility flag.
        /// </summary>
        public int Save(DbCommand cmd)
        {
            DataSaver ds = new DataSaver("scolumns", id, cmd);
            ds.Add("system", system.ToString());
            ds.Add("form", form);
            ds.Add("sortid", sortid);
            ds.Add("type", "JavaScript");
            ds.Add("name", name);
            ds.Add("val", text);
            ds.Add("visible", true.ToString());
            // An id of 0 inserts a new row, and the returned id is kept for later saves and for
            // the rights.
            id = ds.Execute();

            DravaTor.C.Rights.Save_Column(id, rights, cmd);
            return id;
        }

        /// <summary>
        /// Builds an unattached row with the same fields that Save writes. The caller must add it
        /// to the table.
        /// </summary>
        public DataRow Row(DataTable columns)
        {
            DataRow row = columns.NewRow();
            row["id"] = id;
            row["system"] = system;
            row["form"] = form;
            row["sortid"] = sortid;
            row["type"] = "JavaScript";
            row["name"] = name;
            row["val"] = text;
            row["visible"] = true.ToString();
            return row;
        }
        #endregion
    }
}
