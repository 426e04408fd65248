/*
 * Holds the settings of one data grid view field: its query, width, display switches, rights and
 * default columns. The constructor reads a cached view-field row and the rights, and properties
 * expose each setting. Save writes them to an "sviewfields" row of type "DataGrid" and stores the
 * rights under the returned id. It then inserts one "sdefaultcolumns" row per default column for
 * the grid's query. Many switches reuse columns named for other view-field types, so the mapping
 * in the constructor and in Save must stay identical.
 */
using System;
using System.Collections;
using System.Data;
using DravaTor.C;

namespace DravaTor.C.ViewFields
{
    internal class DataGrid
    {
        private int id;
        private int viewpage = 0;
        private bool system = false;
        private int sortid = 1000;
        private string name = "";
        private string width = "";
        private int query = 0;
        /// <summary>
        /// Five switches default to true: NewRecord, ShowFilters, UseFilterAtOnce, ShowGrid and
        /// MultipleAssignment. These defaults apply when id is 0 or when no cached row is found.
        /// </summary>
        private bool newRecord = true;
        private bool import = false;
        private bool excelImport = false;
        private bool hideNested = false;
        private bool showFilters = true;
        private bool useFilterAtOnce = true;
        private bool showGrid = true;
        private bool fillTimeGaps = false;
        private bool showDetails = false;
        private bool showToolTip = false;
        private bool showUpperToolbar = false;
        private bool showFooter = false;
        private bool denyCustomization = false;
        private bool denyExport = false;
        private bool denyOpen = false;
        private bool activateSearch = false;

        private bool multipleAssignment = true;

        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// The constructor never fills this; only callers set it, and Save then writes one row per
        /// entry.
        /// </summary>
        private int[] defaultColumns = new int[0];

        public DataGrid(int id, DbConnection conn)
        {
            // Id 0 skips all loading, leaving the defaults and the Default rights.
            if (id == 0)
            {
                return;
            }
            DataRow row = ViewFieldInfo.FromCache(id, conn);
            if (row != null)
            {
                this.id = id;
                this.system = Parser.ToBool(row["system"]);
                this.viewpage = Parser.ToInt32(row["viewpage"]);
                this.sortid = Parser.ToInt32(row["sortid"]);
                this.name = row["name"].ToString();
                this.width = row["width"].ToString();
                this.query = Parser.ToInt32(row["query"]);
                this.newRecord = Parser.ToBool(row["newrecord"]);
                // Save uses the same column mapping: Import in "runscript", HideNested in
                // "sheets", FillTimeGaps in "enable3d", DenyCustomization in "alternatecolor",
                // DenyExport in "pdf", DenyOpen in "byvalues" and ActivateSearch in "copyrows".
                this.import = Parser.ToBool(row["runscript"]);
                this.excelImport = Parser.ToBool(row["excelimport"]);
                this.hideNested = Parser.ToBool(row["sheets"]);
                this.showFilters = Parser.ToBool(row["showfilters"]);
                this.useFilterAtOnce = Parser.ToBool(row["usefilteratonce"]);
                this.showGrid = Parser.ToBool(row["showgrid"]);
                this.fillTimeGaps = Parser.ToBool(row["enable3d"]);
                this.showDetails = Parser.ToBool(row["showdetails"]);
                this.showToolTip = Parser.ToBool(row["showtooltip"]);
                this.showUpperToolbar = Parser.ToBool(row["showuppertoolbar"]);
                this.showFooter = Parser.ToBool(row["showfooter"]);
                this.denyCustomization = Parser.ToBool(row["alternatecolor"]);
                this.denyExport = Parser.ToBool(row["pdf"]);
                this.denyOpen = Parser.ToBool(row["byvalues"]);
                this.activateSearch = Parser.ToBool(row["copyrows"]);
                this.multipleAssignment = Parser.ToBool(row["multipleassignment"]);
            }
            // Runs for every non-zero id, even when the cached row was missing.
            this.rights = ViewFieldInfo.LoadRights(id, conn);
        }

        public int ID
        {
            get
            {
                return this.id;
            }
        }
        public int ViewPage
        {
            set
            {
                this.viewpage = value;
            }
        }
        public bool System
        {
            get
            {
                return this.system;
            }
            set
            {
                this.system = value;
            }
        }
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        public string Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
            }
        }
        public int Query
        {
            get
            {
                return this.query;
            }
            set
            {
                this.query = value;
            }
        }
        public bool NewRecord
        {
            get
            {
                return this.newRecord;
            }
            set
            {
                this.newRecord = value;
            }
        }
        public bool Import
        {
            get
            {
                return this.import;
            }
            set
            {
                this.import = value;
            }
        }
        public bool ExcelImport
        {
            get
            {
                return this.excelImport;
            }
            set
            {
                this.excelImport = value;
            }
        }
        public bool HideNested
        {
            get
            {
                return this.hideNested;
            }
            set
            {
                this.hideNested = value;
            }
        }
        public bool ShowFilters
        {
            get
            {
                return this.showFilters;
            }
            set
            {
                this.showFilters = value;
            }
        }
        public bool UseFilterAtOnce
        {
            get
            {
                return this.useFilterAtOnce;
            }
            set
            {
                this.useFilterAtOnce = value;
            }
        }
        public bool ShowGrid
        {
            get
            {
                return this.showGrid;
            }
            set
            {
                this.showGrid = value;
            }
        }
        public bool FillTimeGaps
        {
            get
            {
                return this.fillTimeGaps;
            }
            set
            {
                this.fillTimeGaps = value;
            }
        }
        public bool ShowDetails
        {
            get
            {
                return this.showDetails;
            }
            set
            {
                this.showDetails = value;
            }
        }
        public bool ShowToolTip
        {
            get
            {
                return this.showToolTip;
            }
            set
            {
                this.showToolTip = value;
            }
        }
        public bool ShowUpperToolbar
        {
            get
            {
                return this.showUpperToolbar;
            }
            set
            {
                this.showUpperToolbar = value;
            }
        }
        public bool ShowFooter
        {
            get
            {
                return this.showFooter;
            }
            set
            {
                this.showFooter = value;
            }
        }
        public bool DenyCustomization
        {
            get
            {
                return this.denyCustomization;
            }
            set
            {
                this.denyCustomization = value;
            }
        }
        public bool DenyExport
        {
            get
            {
                return this.denyExport;
            }
            set
            {
                this.denyExport = value;
            }
        }
        public bool DenyOpen
        {
            get
            {
                return this.denyOpen;
            }
            set
            {
                this.denyOpen = value;
            }
        }
        public bool ActivateSearch
        {
            get
            {
                return this.activateSearch;
            }
            set
            {
                this.activateSearch = value;
            }
        }
        public bool MultipleAssignment
        {
            get
            {
                return this.multipleAssignment;
            }
            set
            {
                this.multipleAssignment = value;
            }
        }
        public ArrayList Rights
        {
            get
            {
                return this.rights;
            }
            set
            {
                this.rights = value;
            }
        }
        public int[] DefaultColumns
        {
            get
            {
                return this.defaultColumns;
            }
            set
            {
                this.defaultColumns = value;
            }
        }

        /// <summary>
        /// Writes the fields, then the rights, then the default columns, and returns the id that
        /// Execute produced. Booleans are stored as "True" or "False" text.
        /// </summary>
        public int Save(DbCommand cmd)
        {
            DataSaver ds = new DataSaver("sviewfields", this.id, cmd);
            ds.Add("system", this.system.ToString());
            ds.Add("viewpage", this.viewpage);
            ds.Add("sortid", this.sortid);
            ds.Add("type", "DataGrid");
            ds.Add("name", this.name);
            // An empty width is stored as NULL; a NULL width reads back as "" through ToString, so
            // it stays NULL across a load and save.
            if (this.width == "")
            {
                ds.Add("width", DBNull.Value);
            }
            else
            {
                ds.Add("width", this.width);
            }
            ds.Add("query", this.query);
            ds.Add("newrecord", this.newRecord.ToString());
            ds.Add("runscript", this.import.ToString());
            ds.Add("excelimport", this.excelImport.ToString());
            ds.Add("sheets", this.hideNested.ToString());
            ds.Add("showfilters", this.showFilters.ToString());
            ds.Add("usefilteratonce", this.useFilterAtOnce.ToString());
            ds.Add("showgrid", this.showGrid.ToString());
            ds.Add("enable3d", this.fillTimeGaps.ToString());
            ds.Add("showdetails", this.showDetails.ToString());
            ds.Add("showtooltip", this.showToolTip.ToString());
            ds.Add("showuppertoolbar", this.showUpperToolbar.ToString());
            ds.Add("showfooter", this.showFooter.ToString());
            ds.Add("alternatecolor", this.denyCustomization.ToString());
            ds.Add("pdf", this.denyExport.ToString());
            ds.Add("byvalues", this.denyOpen.ToString());
            ds.Add("copyrows", this.activateSearch.ToString());

            ds.Add("multipleassignment", this.multipleAssignment.ToString());
            // The rights call below and the returned value both use this id, so Execute must come
            // first.
            this.id = ds.Execute();

            DravaTor.C.Rights.Save_ViewField(this.id, this.rights, cmd);

            // Each entry gets sortid i+1 and type 1, keyed by query rather than by the grid id.
            // For example, query 12 with columns {7, 9} inserts (12, 1, 1, 7) and (12, 2, 1, 9).
            // An empty array inserts nothing.
            for (int i = 0; i < this.defaultColumns.Length; i++)
            {
                cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES ("
                  + this.query + ", " + (i + 1) + ", 1, " + this.defaultColumns[i] + ")";
                cmd.ExecuteNonQuery();
            }

            return id;
        }
    }
}
