/*
 * Holds the settings of one planner view field, loaded from its cached sviewfields row and saved
 * back by Save with type "Planner", after which the rights are saved under the returned id. Most
 * settings live in general-purpose columns under other names: color in symbol, TitleTime in
 * enable3d, DenyDragDrop in alternatecolor, DayPrefix in pdf, ResourceType in texttype, Resources
 * in def and ResourceID in copyrows. The constructor and Save must read and write the same column
 * for each setting, or values will move between settings on the next load.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class Planner
    {
		/// <summary>
		/// Values meant for ResourceType (restype), which is saved to the texttype column.
		/// </summary>
		public const int ResourceType_UserDefined = 0x00;
		public const int ResourceType_Query = 0x01;

		/// <summary>
		/// Positions of the planner's data columns: 0x06 is the resource column and 0x07 the
		/// combined from-to column.
		/// </summary>
		public const int ColumnFrom = 0x00;
		public const int ColumnTo = 0x01;
		public const int ColumnText = 0x02;
		public const int ColumnToolTip = 0x03;
		public const int ColumnColor = 0x04;
		public const int ColumnTitle = 0x05;
        public const int ColumnResource = 0x06;
        public const int ColumnFromTo = 0x07;

		private int id;
		private int viewpage;
		private bool system;
        private int query;
        private int query1;
        private bool runScript;
        private bool denyOpen;
        private bool denyDragDrop;
        private bool dayPrefix;
        private bool resourceid;
        private bool multipleAssignment;
        private int sortid = 1000;
		private string name = "";
		private string width = "";
		/// <summary>
		/// 0 equals ResourceType_UserDefined.
		/// </summary>
		private int restype = 0;
		private string resources = "";
		private string color = "";
		/// <summary>
		/// A field that has no loaded row starts with NewRecord and TitleTime on; a loaded row
		/// overrides both.
		/// </summary>
		private bool newRecord = true;
		private bool titleTime = true;
        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// An id of 0 keeps every default. Otherwise each setting is copied from the cached row,
        /// and the rights are loaded for the requested id whether or not that row exists.
        /// </summary>
        public Planner(int id, DbConnection conn)
		{
            if (id == 0)
                return;

			DataRow K = ViewFieldInfo.FromCache(id, conn);
			if (K != null)
			{
				this.id = id;
                system = Parser.ToBool(K["system"]);
                viewpage = Parser.ToInt32(K["viewpage"]);
                sortid = Parser.ToInt32(K["sortid"]);
				name = K["name"].ToString();
				width = K["width"].ToString();
				query = Parser.ToInt32(K["query"]);
				color = K["symbol"].ToString();
                titleTime = Parser.ToBool(K["enable3d"]);
                newRecord = Parser.ToBool(K["newrecord"]);
                runScript = Parser.ToBool(K["runscript"]);
                denyOpen = Parser.ToBool(K["byvalues"]);
				denyDragDrop = Parser.ToBool(K["alternatecolor"]);
                dayPrefix = Parser.ToBool(K["pdf"]);
				restype = Parser.ToInt32(K["texttype"]);
				resources = K["def"].ToString();
                query1 = Parser.ToInt32(K["query1"]);
                resourceid = Parser.ToBool(K["copyrows"]);
                multipleAssignment = Parser.ToBool(K["multipleassignment"]);
			}
            rights = ViewFieldInfo.LoadRights(id, conn);
		}

		public int ID
		{
			get { return id; }
		}

		public int ViewPage
		{
			set { viewpage = value; }
		}

		public bool System
		{
			set { system = value; }
			get { return system; }
		}

		public string Name
		{
			set { name = value; }
			get { return name; }
		}

		public string Width
		{
			get { return width; }
			set { width = value; }
		}

        public int Query
        {
            get { return query; }
            set { query = value; }
        }

		public string Color
		{
			get { return color; }
			set { color = value; }
		}

		public bool TitleTime
		{
			set { titleTime = value; }
			get { return titleTime; }
		}

		public bool NewRecord
		{
			set { newRecord = value; }
			get { return newRecord; }
		}

        public bool RunScript
        {
            get { return runScript; }
            set { runScript = value; }
        }

        public bool DenyOpen
        {
            set { denyOpen = value; }
            get { return denyOpen; }
        }

        public bool DenyDragDrop
		{
			set { denyDragDrop = value; }
			get { return denyDragDrop; }
		}

        public bool DayPrefix
        {
            get { return dayPrefix; }
            set { dayPrefix = value; }
        }

		public int ResourceType
		{
            get { return restype; }
			set { restype = value; }
		}

		public string Resources
		{
			set { resources = value; }
			get { return resources; }
		}

        public int Query1
        {
            get { return query1; }
            set { query1 = value; }
        }

        public bool ResourceID
        {
            get { return resourceid; }
            set { resourceid = value; }
        }

        public bool MultipleAssignment
        {
            get { return multipleAssignment; }
            set { multipleAssignment = value; }
        }

        public ArrayList Rights
		{
			set { rights = value; }
			get { return rights; }
		}

		public int Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("sviewfields", id, cmd);

			ds.Add("system", system.ToString());
			ds.Add("viewpage", viewpage);
			ds.Add("sortid", sortid);
			ds.Add("type", "Planner");
			ds.Add("name", name);
			// An empty width is written as DBNull rather than an empty string; loading it back
			// with ToString yields "" again.
			if (width == "")
                ds.Add("width", DBNull.Value);
			else
				ds.Add("width", width);
			ds.Add("query", query);
			ds.Add("symbol", color);
			// Booleans are written as their ToString text, "True" or "False", into the same
			// columns the constructor reads them from.
			ds.Add("enable3d", titleTime.ToString());
			ds.Add("newrecord", newRecord.ToString());
            ds.Add("runscript", runScript.ToString());
            ds.Add("byvalues", denyOpen.ToString());
            ds.Add("alternatecolor", denyDragDrop.ToString());
            ds.Add("pdf", dayPrefix.ToString());
			ds.Add("texttype", restype);
			ds.Add("def", resources);
            ds.Add("query1", query1);
            ds.Add("copyrows", resourceid.ToString());
            ds.Add("multipleassignment", multipleAssignment.ToString());

			// The returned id is kept so the rights and later saves refer to the stored row.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
