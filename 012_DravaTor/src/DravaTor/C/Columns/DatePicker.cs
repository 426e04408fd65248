/*
 * Holds the settings of a date column definition. For a non-zero id it loads them and the column's
 * rights, and it saves them to scolumns. NewDbName queues rename work in a MultipleDataSaver, and
 * Save runs that work before writing the settings row. Save then creates the physical date column
 * when a db name had to be generated. For an existing column it instead drops, creates or rebuilds
 * the index by comparing the loaded index state with the current one, and it stores the rights
 * last.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Printing;
using System.Data;
using DravaTor.C.Columns;

namespace DravaTor.C.Columns
{
	internal class DatePicker
	{
		/// <summary>
		/// Possible values of DefaultType; the shown code stores DefaultType without checking it
		/// against these.
		/// </summary>
		public const int DefaultType_TodayPlus = 0;
		public const int DefaultType_UserDefined = 3;
		public const int DefaultType_CurrentDate = 2;
		public const int DefaultType_CurrentDateTime = 4;
		public const int DefaultType_Query = 5;

		private int id, sortid = 1000, defaultType, form, query, helpType, helpQuery, filterRpp;
		private string name = "", name2 = "", dbname, onblur = "", onchange = "", onclick = "", onfocus = "", buttonOnClick = "";
		private string width2 = "", def = "", helpText = "", indexcolumns = "", indexcolumns2 = "";
		/// <summary>
		/// index2 and indexcolumns2 keep the loaded index state for Save to compare against;
		/// systemname affects only db name generation.
		/// </summary>
		private bool useEver, system, systemname, time, activateTime, buttonNow, index, index2, dayPrefix, weekNumber, snaptoprevious, showFilter, multipleAssignment;
		private System.Collections.ArrayList rights = C.Rights.Default;
		private bool visible = true;
		MultipleDataSaver onsave;

		/// <summary>
		/// Of the event scripts only onchange is loaded. onblur, onclick, onfocus and buttonOnClick
		/// keep their empty defaults and are used only as by-ref arguments in NewDbName.
		/// </summary>
		public DatePicker(int id, DbConnection conn)
		{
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
				this.index = this.index2=Parser.ToBool(r["indexcolumn"]);
				this.indexcolumns = this.indexcolumns2 = r["indexcolumns"].ToString();
				this.width2=r["width2"].ToString();
				this.time=Parser.ToBool(r["time"]);
				// activateTime and weekNumber are stored in the comment and pdf fields, and Save
				// writes them back to those same fields.
				this.activateTime=Parser.ToBool(r["comment"]);
				this.buttonNow=Parser.ToBool(r["buttonnow"]);
				this.dayPrefix = Parser.ToBool(r["dayprefix"]);
				this.weekNumber = Parser.ToBool(r["pdf"]);
				this.snaptoprevious = Parser.ToBool(r["snaptoprevious"]);
				this.defaultType=Parser.ToInt32(r["default_type"]);
				this.def=r["def"].ToString();
				this.query=Parser.ToInt32(r["query"]);
				this.useEver=Parser.ToBool(r["default_useever"]);
				this.onchange = r["onchange"].ToString();
				this.helpType = Parser.ToInt32(r["help_type"]);
				this.helpText = r["help_text"].ToString();
				this.helpQuery = Parser.ToInt32(r["helpquery"]);
				this.showFilter = Parser.ToBool(r["showfilter"]);
				this.multipleAssignment = Parser.ToBool(r["multipleassignment"]);
				this.filterRpp = Parser.ToInt32(r["filterrpp"]);
				this.visible = Parser.ToBool(r["visible"]);
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}

		public int ID { get { return id; } }
		public int Form { set { form=value; } }
		public int SortID { get { return sortid; } set { sortid = value; } }
		public bool System { get { return system; } set { system = value; } }
		public bool SystemName { set { systemname = value; } }
		public string Name { get { return name; } set { name = value; } }
		public string Name2 { get { return name2; } set { name2 = value; } }
		public string DbName { get { return dbname; } set { dbname = value; } }
		/// <summary>
		/// dbname and the event scripts go by ref to ColumnInfo.SetNewDbName, so that call can
		/// update them here. Any work it queues in onsave runs at the start of the next Save.
		/// </summary>
		public string NewDbName
        {
            set
            {
                if (this.onsave == null) onsave = new MultipleDataSaver();
                ColumnInfo.SetNewDbName(this.id, "DatePicker", null, this.index2, this.form, ref this.dbname, value, ref this.onblur, ref this.onchange, ref this.onclick, ref this.onfocus, ref this.buttonOnClick, onsave, null);
            }
        }
		public bool Index { get { return index; } set { index = value; } }
		public string IndexColumns { get { return indexcolumns; } set { indexcolumns = value; } }

		public string Width2 { get { return width2; } set { width2 = value; } }
		public bool Time { get { return time; } set { time = value; } }
		public bool ActivateTime { get { return activateTime; } set { activateTime = value; } }
		public bool ButtonNow { get { return buttonNow; } set { buttonNow = value; } }
		public bool DayPrefix { get { return dayPrefix; } set { dayPrefix = value; } }
		public bool WeekNumber { get { return weekNumber; } set { weekNumber = value; } }
		public bool SnapToPrevious { get { return snaptoprevious; } set { snaptoprevious = value; } }
		public int DefaultType { get { return defaultType; } set { defaultType = value; } }
		public string Default { get { return def; } set { def = value; } }
		public int Query { get { return query; } set { query = value; } }
		public bool UseEver { get { return useEver; } set { useEver = value; } }
		public string OnChange { get { return onchange; } set { onchange = value; } }
		public int HelpType { get { return helpType; } set { helpType = value; } }
		public string HelpText { get { return helpText; } set { helpText = value; } }
		public int HelpQuery { get { return helpQuery; } set { helpQuery = value; } }
		public bool ShowFilter { get { return showFilter; } set { showFilter = value; } }
		public bool MultipleAssignment { get { return multipleAssignment; } set { multipleAssignment = value; } }
		public int FilterRpp { get { return filterRpp; } set { filterRpp = value; } }
		public System.Collections.ArrayList Rights { get { return rights; } set { rights = value; } }
		public bool Visible { get { return visible; } set { visible = value; } }

		public int Save(string language, DbCommand cmd)
		{
			if (this.onsave != null) onsave.Execute(cmd);

			// Taken before Execute replaces id, so a newly inserted column skips the index
			// comparison below.
			bool first = (id==0);
			FormInfo f = null;

			DataSaver s = new DataSaver("scolumns", id, cmd);

			s.Add("system", system.ToString());
			s.Add("form", form);
			s.Add("sortid", sortid);
			s.Add("type", "DatePicker");
			s.Add("name", name);
			s.Add("name2", name2);
			// A null db name means there is no physical field yet. A unique name is built from the
			// name translated into language within the form's table, and the FormInfo left in f
			// makes Save create the column.
			if (dbname == null)
			{
				f = new FormInfo(form, null);
				s.Add("dbname", dbname = DbColumn.UniqueName( DravaTorDictionary.Translate(name, language), f.DbName, !systemname, cmd)  ) ;
			}
			else s.Add("dbname", dbname);
			s.Add("indexcolumn", index.ToString());
			s.Add("indexcolumns", indexcolumns);
			// width2 is saved as a number, and a value that Parser.ToInt32 returns as 0 becomes
			// NULL.
			int width2_=Parser.ToInt32(width2);
			if (width2_==0) s.Add("width2", DBNull.Value);
			else s.Add("width2", width2_);

			s.Add("time", time.ToString());
			s.Add("comment", activateTime.ToString());
			s.Add("buttonnow", buttonNow.ToString());
			s.Add("dayprefix", dayPrefix.ToString());
			s.Add("pdf", weekNumber.ToString());
			s.Add("snaptoprevious", snaptoprevious.ToString());
			s.Add("default_type", defaultType);
			s.Add("def", def);
			s.Add("query", query);
			s.Add("default_useever", useEver.ToString());
			s.Add("onchange", onchange);
			s.Add("help_type", helpType);
			s.Add("help_text", helpText);
			s.Add("helpquery", helpQuery);
			s.Add("showfilter", showFilter.ToString());
			s.Add("multipleassignment", multipleAssignment.ToString());
			s.Add("filterrpp", filterRpp);
			s.Add("visible", visible.ToString());

			id = s.Execute();

			MultipleDataSaver ds = new MultipleDataSaver();

			// The column type is requested with length 0, since this class keeps no maximum
			// length.
			if (f != null) ColumnInfo.Create(f.ID, f.DbName, id, dbname, DbType.Get("DatePicker", null, 0, cmd.Driver), index, indexcolumns, cmd, ds);
			else if (!first)
			{
				// Existing column: switching indexing off drops the index and switching it on
				// creates it. A changed column list with indexing still on drops and rebuilds the
				// index; otherwise nothing happens.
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

			// Rights are stored under the id that Execute returned.
			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			
			return id;
		}
	}
}
