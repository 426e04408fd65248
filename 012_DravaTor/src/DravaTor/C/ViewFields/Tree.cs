/*
 * Represents a tree view field stored in the shared "sviewfields" table with type "Tree". Several
 * settings reuse generic columns: alignment is stored in texttype, denyOpen in byvalues,
 * denyDragDrop in alternatecolor, activateSearch in copyrows and expandAll in sheets. The
 * constructor reads these columns and Save writes them back, so the two mappings must change
 * together. Rights are loaded after the row and saved after it, under the id that the save
 * returns.
 */
using System;
using System.Data;
using System.Collections;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using System.Net.Mail;
using System.Web.Security;
using System.Web.SessionState;
using System.Web;
using System.Web.Caching;

namespace DravaTor.C.ViewFields
{
	/// <summary>
	/// Summary description for Tree.
	/// </summary>
	internal class Tree
	{
		public const int Horizontal = 1;
		public const int Vertical = 0;

		/// <summary>
		/// The numeric values do not follow declaration order: A is 0, B is 1, APlus is 2 and BPlus
		/// is 3.
		/// </summary>
		public const int TypeA = 0;
		public const int TypeAPlus = 2;
		public const int TypeB = 1;
		public const int TypeBPlus = 3;

		private int id;
		private int viewpage;
		private bool system;
		private int sortid = 1000;
		private string name = "";
		private int query;
		private int type;
		private int alignment = Vertical;
		/// <summary>
		/// NewRecord and ShowDetails default to true for a new field; the other flags default to
		/// false.
		/// </summary>
		private bool newRecord = true;
		private bool denyOpen;
		bool denyDragDrop;
		bool activateSearch;
		private bool showDetails = true;
		bool showGrid;
		bool showToolTip;
		bool expandAll;
		private ArrayList rights = DravaTor.C.Rights.Default;
		public Tree(int id, DbConnection conn)
		{
			// An id of 0 keeps all defaults and the default rights, with no cache or database
			// access.
			if(id == 0) return;

			DataRow row = ViewFieldInfo.FromCache(id, conn);
			if(row != null)
			{
				this.id = id;
				system = Parser.ToBool(row["system"]);
				viewpage = Parser.ToInt32(row["viewpage"]);
				sortid = Parser.ToInt32(row["sortid"]);
				name = row["name"].ToString();
				query = Parser.ToInt32(row["query"]);
				type = Parser.ToInt32(row["default_type"]);
				// Alignment comes from the texttype column, where 0 means Vertical and 1 means
				// Horizontal.
				alignment = Parser.ToInt32(row["texttype"]);
				newRecord = Parser.ToBool(row["newrecord"]);
				// Open and drag-drop denial are read from the byvalues and alternatecolor columns.
				denyOpen = Parser.ToBool(row["byvalues"]);
				denyDragDrop = Parser.ToBool(row["alternatecolor"]);
				activateSearch = Parser.ToBool(row["copyrows"]);
				showDetails = Parser.ToBool(row["showdetails"]);
				showGrid = Parser.ToBool(row["showgrid"]);
				showToolTip = Parser.ToBool(row["showtooltip"]);
				// ExpandAll is held in the sheets column.
				expandAll = Parser.ToBool(row["sheets"]);
			}

			// Runs even when the cached row is null, so rights can load while the other fields
			// keep their defaults.
			rights = ViewFieldInfo.LoadRights(id, conn);
		}

		public int ID
		{
			get
			{
				return id;
			}
		}
		/// <summary>
		/// ViewPage can only be set; the value is written out by Save.
		/// </summary>
		public int ViewPage
		{
			set
			{
				viewpage = value;
			}
		}
		public bool System
		{
			get
			{
				return system;
			}
			set
			{
				system = value;
			}
		}
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public int Query
		{
			get
			{
				return query;
			}
			set
			{
				query = value;
			}
		}
		public int Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}
		public int Alignment
		{
			get
			{
				return alignment;
			}
			set
			{
				alignment = value;
			}
		}
		public bool NewRecord
		{
			get
			{
				return newRecord;
			}
			set
			{
				newRecord = value;
			}
		}
		public bool DenyOpen
		{
			get
			{
				return denyOpen;
			}
			set
			{
				denyOpen = value;
			}
		}
		public bool DenyDragDrop
		{
			get
			{
				return denyDragDrop;
			}
			set
			{
				denyDragDrop = value;
			}
		}
		public bool ActivateSearch
		{
			get
			{
				return activateSearch;
			}
			set
			{
				activateSearch = value;
			}
		}
		public bool ShowDetails
		{
			get
			{
				return showDetails;
			}
			set
			{
				showDetails = value;
			}
		}
		public bool ShowGrid
		{
			get
			{
				return showGrid;
			}
			set
			{
				showGrid = value;
			}
		}
		public bool ShowToolTip
		{
			get
			{
				return showToolTip;
			}
			set
			{
				showToolTip = value;
			}
		}
		public bool ExpandAll
		{
			get
			{
				return expandAll;
			}
			set
			{
				expandAll = value;
			}
		}
		public ArrayList Rights
		{
			get
			{
				return rights;
			}
			set
			{
				rights = value;
			}
		}
		public int Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("sviewfields", id, cmd);
			ds.Add("system", system.ToString());
			ds.Add("viewpage", viewpage);
			ds.Add("sortid", sortid);
			ds.Add("type", "Tree");
			ds.Add("name", name);
			ds.Add("query", query);
			// Type and alignment go back to the same columns the constructor reads, default_type
			// and texttype.
			ds.Add("default_type", type);
			ds.Add("texttype", alignment);
			// Each flag is written as "True" or "False" through bool.ToString.
			ds.Add("newrecord", newRecord.ToString());
			ds.Add("byvalues", denyOpen.ToString());
			ds.Add("alternatecolor", denyDragDrop.ToString());
			ds.Add("copyrows", activateSearch.ToString());
			ds.Add("showdetails", showDetails.ToString());
			ds.Add("showgrid", showGrid.ToString());
			ds.Add("showtooltip", showToolTip.ToString());
			ds.Add("sheets", expandAll.ToString());
			// The id returned by Execute replaces the current one before the rights are saved.
			id = ds.Execute();

			DravaTor.C.Rights.Save_ViewField(id, rights, cmd);

			return id;
		}
	}
}
