/*
 * Holds the settings of three kinds of form column (File, ForeignKey and History), each stored as
 * a row of the scolumns table whose type column tells them apart. Each constructor reads its row
 * through ColumnInfo.FromCache and then loads access rights. Most setters only change fields in
 * memory until Save writes them back through DataSaver, which returns the row id. For File and
 * ForeignKey, Save runs any work queued by NewDbName first, then writes the row, then creates the
 * database column or adjusts its index, and stores rights last, once the id is known.
 */
using System;
using System.Data;
using System.Collections;

namespace DravaTor.C.Columns
{
	internal class File
	{
		private int id;
		private int form;
		/// <summary>
		/// New columns start at sort position 1000 unless SortID is set.
		/// </summary>
		private int sortid = 1000;
		private bool system;
		private string name = "";
		private string name2 = "";
		private bool systemname;
		private bool index;
		/// <summary>
		/// index2 and indexcolumns2 keep the values as loaded. Save compares them with index and
		/// indexcolumns to decide whether to drop, create or rebuild the index.
		/// </summary>
		private bool index2;
		private string indexcolumns = "";
		private string indexcolumns2 = "";
		/// <summary>
		/// Left null for a new column so that Save generates a unique database name.
		/// </summary>
		private string dbname;
		private string templates = "";
		/// <summary>
		/// Created lazily by the NewDbName setter and run at the start of Save, before the column
		/// row is written.
		/// </summary>
		private MultipleDataSaver onsave;
		private bool runScript;
		private bool copyRows;
		private bool alternateColor;
		private bool byValues;
		private bool pdf;
		private bool hidenew;
		private bool hidedelete;
		private bool hideedit;
		private int helpType;
		private string helpText = "";
		private int helpQuery;
		private bool showFilter;
		/// <summary>
		/// Passed by reference to ColumnInfo.SetNewDbName, which may change them.
		/// </summary>
		private string onblur = "";
		private string onchange = "";
		private string onclick = "";
		private string onfocus = "";
		private string buttonOnClick = "";
		/// <summary>
		/// Rights used for a column created with id 0. Otherwise they are replaced by
		/// ColumnInfo.LoadRights.
		/// </summary>
		private ArrayList rights = DravaTor.C.Rights.Default;
		private bool visible = true;
		private string pickerToolTip = "";
		/// <summary>
		/// An id of 0 means a new column that keeps its field defaults. When no cached row is
		/// found, this.id stays 0, so Save treats the object as new, yet rights are still loaded
		/// for the requested id.
		/// </summary>
		public File(int id, DbConnection conn)
		{
			if (id == 0)
				return;
			DataRow dr = ColumnInfo.FromCache(id, conn);
			if (dr != null)
			{
				this.id = id;
				system = Parser.ToBool(dr["system"]);
				form = Parser.ToInt32(dr["form"]);
				sortid = Parser.ToInt32(dr["sortid"]);
				name = dr["name"].ToString();
				name2 = dr["name2"].ToString();
				// DBNull.ToString() returns an empty string, so a loaded column never has a null
				// dbname. Only new objects reach the name-generating branch in Save.
				dbname = dr["dbname"].ToString();
				// Both copies get the loaded value. Only index and indexcolumns are changed by the
				// setters, which is what makes the comparison in Save possible.
				index = index2 = Parser.ToBool(dr["indexcolumn"]);
				indexcolumns = indexcolumns2 = dr["indexcolumns"].ToString();
				templates = dr["val"].ToString();
				runScript = Parser.ToBool(dr["runscript"]);
				copyRows = Parser.ToBool(dr["copyrows"]);
				alternateColor = Parser.ToBool(dr["alternatecolor"]);
				byValues = Parser.ToBool(dr["byvalues"]);
				pdf = Parser.ToBool(dr["pdf"]);
				// HideNew, HideDelete and HideEdit are kept in the requiredfield, readonly and
				// hidden columns, and Save writes them back to the same columns.
				hidenew = Parser.ToBool(dr["requiredfield"]);
				hidedelete = Parser.ToBool(dr["readonly"]);
				hideedit = Parser.ToBool(dr["hidden"]);
				helpType = Parser.ToInt32(dr["help_type"]);
				helpText = dr["help_text"].ToString();
				helpQuery = Parser.ToInt32(dr["helpquery"]);
				showFilter = Parser.ToBool(dr["showfilter"]);
				visible = Parser.ToBool(dr["visible"]);
				pickerToolTip = dr["pickertooltip"].ToString();
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}
		public int ID { get { return id; } }
		public int Form { set { form = value; } }
		public int SortID { get { return sortid; } set { sortid = value; } }
		public bool System { get { return system; } set { system = value; } }
		public bool SystemName { set { systemname = value; } }
		public string Name { get { return name; } set { name = value; } }
		public string Name2 { get { return name2; } set { name2 = value; } }
		public string DbName { get { return dbname; } set { dbname = value; } }
		/// <summary>
		/// Write-only. It passes the index state as loaded (index2) and the current form, and hands
		/// dbname and the script fields over by reference, so the call may replace them. Any work
		/// it queues on onsave runs at the next Save.
		/// </summary>
		public string NewDbName
		{
			set
			{
				if (onsave == null)
					onsave = new MultipleDataSaver();
				ColumnInfo.SetNewDbName(id, "File", null, index2, form, ref dbname, value, ref onblur, ref onchange, ref onclick, ref onfocus, ref buttonOnClick, onsave, null);
			}
		}
		public string Templates { get { return templates; } set { templates = value; } }
		public bool Index { get { return index; } set { index = value; } }
		public string IndexColumns { get { return indexcolumns; } set { indexcolumns = value; } }
		public bool RunScript { get { return runScript; } set { runScript = value; } }
		public bool CopyRows { get { return copyRows; } set { copyRows = value; } }
		public bool AlternateColor { get { return alternateColor; } set { alternateColor = value; } }
		public bool ByValues { get { return byValues; } set { byValues = value; } }
		public bool Pdf { get { return pdf; } set { pdf = value; } }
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
		/// <summary>
		/// Inserts or updates the scolumns row and returns its id. Index changes are compared
		/// against the state loaded in the constructor.
		/// </summary>
		public int Save(string language, DbCommand cmd)
		{
			// Queued work from NewDbName runs before the row is written.
			if (onsave != null)
				onsave.Execute(cmd);
			// Captured before ds.Execute replaces id with the stored row id.
			bool isNew = id == 0;
			FormInfo fi = null;
			DataSaver ds = new DataSaver("scolumns", id, cmd);
			ds.Add("system", system.ToString());
			ds.Add("form", form);
			ds.Add("sortid", sortid);
			ds.Add("type", "File");
			ds.Add("name", name);
			ds.Add("name2", name2);
			// A null name means a new column. The form's table name is looked up, and a unique
			// column name is built from the name translated into the given language.
			if (dbname == null)
			{
				fi = new FormInfo(form, null);
				// The assignment stores the generated name in the field, so ColumnInfo.Create and
				// later saves use it.
				ds.Add("dbname", dbname = DbColumn.UniqueName(DravaTorDictionary.Translate(name, language), fi.DbName, !systemname, cmd));
			}
			else
				ds.Add("dbname", dbname);
			// Booleans are stored as their ToString() text, "True" or "False", which Parser.ToBool
			// reads back in the constructor.
			ds.Add("indexcolumn", index.ToString());
			ds.Add("indexcolumns", indexcolumns);
			ds.Add("val", templates);
			ds.Add("runscript", runScript.ToString());
			ds.Add("copyrows", copyRows.ToString());
			ds.Add("alternatecolor", alternateColor.ToString());
			ds.Add("byvalues", byValues.ToString());
			ds.Add("pdf", pdf.ToString());
			ds.Add("requiredfield", hidenew.ToString());
			ds.Add("readonly", hidedelete.ToString());
			ds.Add("hidden", hideedit.ToString());
			ds.Add("help_type", helpType);
			ds.Add("help_text", helpText);
			ds.Add("helpquery", helpQuery);
			ds.Add("showfilter", showFilter.ToString());
			ds.Add("visible", visible.ToString());
			ds.Add("pickertooltip", pickerToolTip);
			id = ds.Execute();
			MultipleDataSaver mds = new MultipleDataSaver();
			// fi is set only when a name was just generated. In that case the database column is
			// created with its type and index settings.
			if (fi != null)
			{
				ColumnInfo.Create(fi.ID, fi.DbName, id, dbname, DbType.Get("File", null, 0, cmd.Driver), index, indexcolumns, cmd, mds);
			}
			else if (!isNew)
			{
				if (index2 && !index)
				{
					fi = new FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, fi.ID, fi.DbName, cmd.Driver, mds);
				}
				else if (!index2 && index)
				{
					fi = new FormInfo(form, null);
					DbColumn.CreateIndex(id, dbname, fi.ID, fi.DbName, indexcolumns, cmd.Driver, mds);
				}
				else if (index && indexcolumns2 != indexcolumns)
				{
					fi = new FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, fi.ID, fi.DbName, cmd.Driver, mds);
					DbColumn.CreateIndex(id, dbname, fi.ID, fi.DbName, indexcolumns, cmd.Driver, mds);
				}
			}
			// Executes the create or index statements collected above, after the row exists and id
			// is final.
			mds.Execute(cmd);
			// Rights are stored against the final id, so this must come after ds.Execute.
			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			return id;
		}
	}
	internal class ForeignKey
	{
		public const int ValuesType_UserDefined = 0;
		public const int ValuesType_Query = 1;
		private int id;
		private int form;
		private int sortid = 1000;
		private bool system;
		private string name = "";
		private string name2 = "";
		private bool systemname;
		/// <summary>
		/// Unlike File, a foreign key column starts indexed, required and 150 wide.
		/// </summary>
		private bool index = true;
		private bool index2 = true;
		private string indexcolumns = "";
		private string indexcolumns2 = "";
		private string dbname;
		private MultipleDataSaver onsave;
		private string width = "150";
		private string width2 = "";
		private bool requiredField = true;
		private bool allowChanges;
		private bool snaptoprevious;
		private bool hidden;
		private bool updatepid;
		private int valuesQuery;
		private int defaultType;
		private string def = "";
		private int query;
		private bool useEver;
		private string onchange = "";
		private int helpType;
		private string helpText = "";
		private int helpQuery;
		private string buttonTitle = "";
		private string buttonOnClick = "";
		private string buttonWidth = "";
		private ArrayList rights = DravaTor.C.Rights.Default;
		private bool visible = true;
		public ForeignKey(int id, DbConnection conn)
		{
			if (id == 0)
				return;
			DataRow dr = ColumnInfo.FromCache(id, conn);
			if (dr != null)
			{
				this.id = id;
				system = Parser.ToBool(dr["system"]);
				form = Parser.ToInt32(dr["form"]);
				sortid = Parser.ToInt32(dr["sortid"]);
				name = dr["name"].ToString();
				name2 = dr["name2"].ToString();
				dbname = dr["dbname"].ToString();
				index = index2 = Parser.ToBool(dr["indexcolumn"]);
				indexcolumns = indexcolumns2 = dr["indexcolumns"].ToString();
				width = dr["width"].ToString();
				width2 = dr["width2"].ToString();
				requiredField = Parser.ToBool(dr["requiredfield"]);
				allowChanges = Parser.ToBool(dr["allowchanges"]);
				snaptoprevious = Parser.ToBool(dr["snaptoprevious"]);
				hidden = Parser.ToBool(dr["hidden"]);
				// UpdatePID is kept in the editmode column.
				updatepid = Parser.ToBool(dr["editmode"]);
				valuesQuery = Parser.ToInt32(dr["valuesquery"]);
				defaultType = Parser.ToInt32(dr["default_type"]);
				def = dr["def"].ToString();
				query = Parser.ToInt32(dr["query"]);
				useEver = Parser.ToBool(dr["default_useever"]);
				onchange = dr["onchange"].ToString();
				helpType = Parser.ToInt32(dr["help_type"]);
				helpText = dr["help_text"].ToString();
				helpQuery = Parser.ToInt32(dr["helpquery"]);
				buttonTitle = dr["button_title"].ToString();
				buttonOnClick = dr["button_onclick"].ToString();
				buttonWidth = dr["button_width"].ToString();
				visible = Parser.ToBool(dr["visible"]);
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}
		public int ID { get { return id; } }
		public int Form { set { form = value; } }
		public int SortID { get { return sortid; } set { sortid = value; } }
		public bool System { get { return system; } set { system = value; } }
		public bool SystemName { set { systemname = value; } }
		public string Name { get { return name; } set { name = value; } }
		public string Name2 { get { return name2; } set { name2 = value; } }
		public string DbName { get { return dbname; } set { dbname = value; } }
		/// <summary>
		/// onblur, onclick and onfocus are locals here, so any change SetNewDbName makes to them is
		/// dropped. Only onchange, buttonOnClick and dbname keep what it sets.
		/// </summary>
		public string NewDbName
		{
			set
			{
				string onblur = "";
				string onclick = "";
				string onfocus = "";
				if (onsave == null)
					onsave = new MultipleDataSaver();
				ColumnInfo.SetNewDbName(id, "ForeignKey", null, index2, form, ref dbname, value, ref onblur, ref onchange, ref onclick, ref onfocus, ref buttonOnClick, onsave, null);
			}
		}
		public int ValuesQuery { get { return valuesQuery; } set { valuesQuery = value; } }
		public int DefaultType { get { return defaultType; } set { defaultType = value; } }
		public string Default { get { return def; } set { def = value; } }
		public int Query { get { return query; } set { query = value; } }
		public bool UseEver { get { return useEver; } set { useEver = value; } }
		public string Width { get { return width; } set { width = value; } }
		public string Width2 { get { return width2; } set { width2 = value; } }
		public bool RequiredField { get { return requiredField; } set { requiredField = value; } }
		public bool Index { get { return index; } set { index = value; } }
		public string IndexColumns { get { return indexcolumns; } set { indexcolumns = value; } }
		public bool UpdatePID { get { return updatepid; } set { updatepid = value; } }
		public bool AllowChanges { get { return allowChanges; } set { allowChanges = value; } }
		public bool SnapToPrevious { get { return snaptoprevious; } set { snaptoprevious = value; } }
		public bool Hidden { get { return hidden; } set { hidden = value; } }
		public string OnChange { get { return onchange; } set { onchange = value; } }
		public int HelpType { get { return helpType; } set { helpType = value; } }
		public string HelpText { get { return helpText; } set { helpText = value; } }
		public int HelpQuery { get { return helpQuery; } set { helpQuery = value; } }
		public string ButtonTitle { get { return buttonTitle; } set { buttonTitle = value; } }
		public string ButtonOnClick { get { return buttonOnClick; } set { buttonOnClick = value; } }
		public string ButtonWidth { get { return buttonWidth; } set { buttonWidth = value; } }
		public ArrayList Rights { get { return rights; } set { rights = value; } }
		public bool Visible { get { return visible; } set { visible = value; } }
		public int Save(string language, DbCommand cmd)
		{
			if (onsave != null)
				onsave.Execute(cmd);
			bool isNew = id == 0;
			FormInfo fi = null;
			DataSaver ds = new DataSaver("scolumns", id, cmd);
			ds.Add("system", system.ToString());
			ds.Add("form", form);
			ds.Add("sortid", sortid);
			ds.Add("type", "ForeignKey");
			ds.Add("name", name);
			ds.Add("name2", name2);
			if (dbname == null)
			{
				fi = new FormInfo(form, null);
				ds.Add("dbname", dbname = DbColumn.UniqueName(DravaTorDictionary.Translate(name, language), fi.DbName, !systemname, cmd));
			}
			else
				ds.Add("dbname", dbname);
			ds.Add("indexcolumn", index.ToString());
			ds.Add("indexcolumns", indexcolumns);
			// An empty width is stored as a database null.
			if (width == "")
				ds.Add("width", DBNull.Value);
			else
				ds.Add("width", width);
			// width2 is stored as an integer. For example, "250" is stored as 250, while a text
			// that parses to 0 is stored as null.
			int i = Parser.ToInt32(width2);
			if (i == 0)
				ds.Add("width2", DBNull.Value);
			else
				ds.Add("width2", i);
			ds.Add("requiredfield", requiredField.ToString());
			ds.Add("allowchanges", allowChanges.ToString());
			ds.Add("snaptoprevious", snaptoprevious.ToString());
			ds.Add("hidden", hidden.ToString());
			ds.Add("editmode", updatepid.ToString());
			ds.Add("valuesquery", valuesQuery);
			ds.Add("default_type", defaultType);
			ds.Add("def", def);
			ds.Add("query", query);
			ds.Add("default_useever", useEver.ToString());
			ds.Add("onchange", onchange);
			ds.Add("help_type", helpType);
			ds.Add("help_text", helpText);
			ds.Add("helpquery", helpQuery);
			ds.Add("button_title", buttonTitle);
			ds.Add("button_onclick", buttonOnClick);
			if (buttonWidth == "")
				ds.Add("button_width", DBNull.Value);
			else
				ds.Add("button_width", buttonWidth);
			ds.Add("visible", visible.ToString());
			id = ds.Execute();
			MultipleDataSaver mds = new MultipleDataSaver();
			if (fi != null)
			{
				ColumnInfo.Create(fi.ID, fi.DbName, id, dbname, DbType.Get("ForeignKey", null, 0, cmd.Driver), index, indexcolumns, cmd, mds);
			}
			else if (!isNew)
			{
				if (index2 && !index)
				{
					fi = new FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, fi.ID, fi.DbName, cmd.Driver, mds);
				}
				else if (!index2 && index)
				{
					fi = new FormInfo(form, null);
					DbColumn.CreateIndex(id, dbname, fi.ID, fi.DbName, indexcolumns, cmd.Driver, mds);
				}
				else if (index && indexcolumns2 != indexcolumns)
				{
					fi = new FormInfo(form, null);
					DbColumn.DeleteIndex(id, dbname, fi.ID, fi.DbName, cmd.Driver, mds);
					DbColumn.CreateIndex(id, dbname, fi.ID, fi.DbName, indexcolumns, cmd.Driver, mds);
				}
			}
			mds.Execute(cmd);
			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			return id;
		}
		/// <summary>
		/// Builds a detached row from the given table's schema with the same field values Save
		/// writes, without indexcolumn and indexcolumns. The table must have every column named
		/// here.
		/// </summary>
		public DataRow Row(DataTable columns)
		{
			DataRow dr = columns.NewRow();
			dr["id"] = id;
			dr["system"] = system.ToString();
			dr["form"] = form;
			dr["sortid"] = sortid;
			dr["type"] = "ForeignKey";
			dr["name"] = name;
			dr["name2"] = name2;
			dr["dbname"] = dbname;
			if (width == "")
				dr["width"] = DBNull.Value;
			else
				dr["width"] = width;
			// Here width2 is copied as its text, not parsed as in Save.
			if (width2 == "")
				dr["width2"] = DBNull.Value;
			else
				dr["width2"] = width2;
			dr["requiredfield"] = requiredField.ToString();
			dr["allowchanges"] = allowChanges.ToString();
			dr["snaptoprevious"] = snaptoprevious.ToString();
			dr["hidden"] = hidden.ToString();
			dr["editmode"] = updatepid.ToString();
			dr["valuesquery"] = valuesQuery;
			dr["default_type"] = defaultType;
			dr["def"] = def;
			dr["query"] = query;
			dr["default_useever"] = useEver.ToString();
			dr["onchange"] = onchange;
			dr["help_type"] = helpType;
			dr["help_text"] = helpText;
			dr["helpquery"] = helpQuery;
			dr["button_title"] = buttonTitle;
			dr["button_onclick"] = buttonOnClick;
			if (buttonWidth == "")
				dr["button_width"] = DBNull.Value;
			else
				dr["button_width"] = buttonWidth;
			dr["visible"] = visible.ToString();
			return dr;
		}
	}
	/// <summary>
	/// A History column has only position, width and rights, with no name or database column.
	/// </summary>
	internal class History
	{
		private int id;
		private int form;
		private int sortid = 1000;
		private bool system;
		private string width = "";
		private ArrayList rights = DravaTor.C.Rights.Default;
		public History(int id, DbConnection conn)
		{
			if (id == 0)
				return;
			DataRow dr = ColumnInfo.FromCache(id, conn);
			if (dr != null)
			{
				this.id = id;
				system = Parser.ToBool(dr["system"]);
				form = Parser.ToInt32(dr["form"]);
				sortid = Parser.ToInt32(dr["sortid"]);
				width = dr["width"].ToString();
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}
		public int ID { get { return id; } }
		public int Form { set { form = value; } }
		public int SortID { get { return sortid; } set { sortid = value; } }
		public bool System { get { return system; } set { system = value; } }
		public string Width { get { return width; } set { width = value; } }
		public ArrayList Rights { get { return rights; } set { rights = value; } }
		/// <summary>
		/// Writes the row directly, without any queued work or index handling. visible is always
		/// stored as "True".
		/// </summary>
		public int Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("scolumns", id, cmd);
			ds.Add("system", system.ToString());
			ds.Add("form", form);
			ds.Add("sortid", sortid);
			ds.Add("type", "History");
			if (width == "")
				ds.Add("width", DBNull.Value);
			else
				ds.Add("width", width);
			ds.Add("visible", true.ToString());
			id = ds.Execute();
			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			return id;
		}
	}
}
