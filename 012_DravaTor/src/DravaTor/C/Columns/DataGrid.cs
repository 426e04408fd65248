/*
 * Holds the settings of a grid column definition. For a non-zero id it loads them, together with
 * the column's rights, from the cached column row, and it writes them to the scolumns table
 * through a DataSaver. The grid has no db name, index or queued schema work, so Save writes only
 * the settings row and then the rights.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using DravaTor.C.Columns;

namespace DravaTor.C.Columns
{
	internal class DataGrid
	{
		private int id, form, sortid = 1000, query;
		private string name = "", width = "";
		/// <summary>
		/// readOnly, showFilters, useFilterAtOnce, showGrid and multipleAssignment start true for a
		/// new grid; the constructor overwrites them when a cached row is found.
		/// </summary>
		private bool system, import, newRecord, excelImport, readOnly = true, showFilters = true,
			useFilterAtOnce = true, showGrid = true, showDetails, showToolTip, showUpperToolbar, showFooter, fillTimeGaps;
		private bool denyCustomization, denyExport, denyOpen, activateSearch, multipleAssignment = true, snaptoprevious;
		private System.Collections.ArrayList rights = C.Rights.Default;

		/// <summary>
		/// With id 0 the defaults stand. Otherwise rights are loaded even when no row comes back,
		/// and in that case the id field stays 0.
		/// </summary>
		public DataGrid(int id, DbConnection conn)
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
				this.query=Parser.ToInt32(r["query"]);
				this.width=r["width"].ToString();
				// Several settings live in scolumns fields with unrelated names: hidden,
				// runscript, time, alternatecolor, pdf, byvalues and copyrows. Save writes to the
				// same pairs, so a mapping changed here must also change there.
				this.newRecord = Parser.ToBool(r["hidden"]);
				this.import = Parser.ToBool(r["runscript"]);
				this.excelImport = Parser.ToBool(r["excelimport"]);
				this.readOnly = Parser.ToBool(r["readonly"]);
				this.showFilters = Parser.ToBool(r["showfilters"]);
				this.useFilterAtOnce = Parser.ToBool(r["usefilteratonce"]);
				this.showGrid = Parser.ToBool(r["showgrid"]);
				this.fillTimeGaps = Parser.ToBool(r["time"]);
				this.showDetails = Parser.ToBool(r["showdetails"]);
				this.showToolTip = Parser.ToBool(r["showtooltip"]);
				this.showUpperToolbar = Parser.ToBool(r["showuppertoolbar"]);
				this.showFooter = Parser.ToBool(r["showfooter"]);
				this.denyCustomization = Parser.ToBool(r["alternatecolor"]);
				this.denyExport = Parser.ToBool(r["pdf"]);
				this.denyOpen = Parser.ToBool(r["byvalues"]);
				this.activateSearch = Parser.ToBool(r["copyrows"]);
				this.multipleAssignment=Parser.ToBool(r["multipleassignment"]);
				this.snaptoprevious=Parser.ToBool(r["snaptoprevious"]);
			}
			rights = ColumnInfo.LoadRights(id, conn);
		}

        #region Properties

		public int ID { get { return id; } }
		/// <summary>
		/// Write-only; the form id is persisted only through Save.
		/// </summary>
		public int Form { set { form=value; } }
		public int SortID { get { return sortid; } set { sortid = value; } }
		public bool System { get { return system; } set { system = value; } }
		public string Name { get { return name; } set { name = value; } }
		public int Query { get { return query; } set { query = value; } }
		public string Width { get { return width; } set { width = value; } }
		public bool NewRecord { get { return newRecord; } set { newRecord = value; } }
		public bool Import { get { return import; } set { import = value; } }
		public bool ExcelImport { get { return excelImport; } set { excelImport = value; } }
		public bool ReadOnly { get { return readOnly; } set { readOnly = value; } }
		public bool ShowFilters { get { return showFilters; } set { showFilters = value; } }
		public bool UseFilterAtOnce { get { return useFilterAtOnce; } set { useFilterAtOnce = value; } }
		public bool ShowGrid { get { return showGrid; } set { showGrid = value; } }
		public bool FillTimeGaps { get { return fillTimeGaps; } set { fillTimeGaps = value; } }
		public bool ShowDetails { get { return showDetails; } set { showDetails = value; } }
		public bool ShowToolTip { get { return showToolTip; } set { showToolTip = value; } }
		public bool ShowUpperToolbar { get { return showUpperToolbar; } set { showUpperToolbar = value; } }
		public bool ShowFooter { get { return showFooter; } set { showFooter = value; } }
		public bool DenyCustomization { get { return denyCustomization; } set { denyCustomization = value; } }
		public bool DenyExport { get { return denyExport; } set { denyExport = value; } }
		public bool DenyOpen { get { return denyOpen; } set { denyOpen = value; } }
		public bool ActivateSearch { get { return activateSearch; } set { activateSearch = value; } }
		public bool MultipleAssignment { get { return multipleAssignment; } set { multipleAssignment = value; } }
		public bool SnapToPrevious { get { return snaptoprevious; } set { snaptoprevious = value; } }
		public System.Collections.ArrayList Rights { get { return rights; } set { rights = value; } }

		#endregion
		#region Save

		/// <summary>
		/// The id returned by DataSaver.Execute replaces the field before the rights are saved
		/// under it, and it is also the return value.
		/// </summary>
		public int Save(DbCommand cmd)
		{
			DataSaver s = new DataSaver("scolumns", id, cmd);

			s.Add("system", system.ToString());
			s.Add("form", form);
			s.Add("sortid", sortid);
			s.Add("type", "DataGrid");
			s.Add("name", name);
			s.Add("query", query);
			// An empty width is written as NULL instead of an empty string.
			if( width=="" ) s.Add("width", DBNull.Value);
			else s.Add("width", width);
			s.Add("hidden", newRecord.ToString());
			s.Add("runscript", import.ToString());
			s.Add("excelimport", excelImport.ToString());
			s.Add("readonly", readOnly.ToString());
			s.Add("showfilters", showFilters.ToString());
			s.Add("usefilteratonce", useFilterAtOnce.ToString());
			s.Add("showgrid", showGrid.ToString());
			s.Add("time", fillTimeGaps.ToString());
			s.Add("showdetails", showDetails.ToString());
			s.Add("showtooltip", showToolTip.ToString());
			s.Add("showuppertoolbar", showUpperToolbar.ToString());
			s.Add("showfooter", showFooter.ToString());
			s.Add("alternatecolor", denyCustomization.ToString());
			s.Add("pdf", denyExport.ToString());
			s.Add("byvalues", denyOpen.ToString());
			s.Add("copyrows", activateSearch.ToString());
			s.Add("multipleassignment", multipleAssignment.ToString());
			s.Add("snaptoprevious", snaptoprevious.ToString());
			// visible is always written as true, since this class has no visibility setting.
			s.Add("visible", true.ToString());

			id = s.Execute();
			
			DravaTor.C.Rights.Save_Column(id, rights, cmd);

			return id;
		}

        #endregion

	}
}
