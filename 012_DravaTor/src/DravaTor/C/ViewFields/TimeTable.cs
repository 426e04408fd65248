/*
 * Holds the settings of one timetable view field, loaded from its cached sviewfields row and
 * written back by Save with type "TimeTable", followed by its rights under the returned id. The
 * color is kept in def and DenyOpen in byvalues, while TextType and DefaultType go to texttype and
 * default_type. Save and the constructor use the same column for each setting, and any change must
 * keep them matched.
 */
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class TimeTable
    {
		/// <summary>
		/// Positions of the timetable's data columns, with the same values as Planner's, which also
		/// defines 0x06 for a resource.
		/// </summary>
		public const int ColumnFrom = 0x00;
		public const int ColumnTo = 0x01;
		public const int ColumnText = 0x02;
		public const int ColumnToolTip = 0x03;
		public const int ColumnColor = 0x04;
        public const int ColumnTitle = 0x05;
        public const int ColumnFromTo = 0x07;

		private int id;
		private int viewpage;
		private bool system;
        private int query;
        private int query1;
		private bool newRecord;
		private bool denyOpen;
        private int sortid = 1000;
		private string name = "";
        /// <summary>
        /// Both start at 0 and are stored unchanged as integers in texttype and default_type.
        /// </summary>
        private int texttype = 0x00;
        private int defaulttype = 0x00;
		private string color = "";
        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// An id of 0 keeps the defaults. Otherwise each setting is parsed from the cached row, and
        /// rights are loaded for the requested id even without that row.
        /// </summary>
        public TimeTable(int id, DbConnection conn)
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
				query = Parser.ToInt32(K["query"]);
				color = K["def"].ToString();
				newRecord = Parser.ToBool(K["newrecord"]);
				denyOpen = Parser.ToBool(K["byvalues"]);
                texttype = Parser.ToInt32(K["texttype"]);
                defaulttype = Parser.ToInt32(K["default_type"]);
                query1 = Parser.ToInt32(K["query1"]);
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

		public bool NewRecord
		{
			set { newRecord = value; }
			get { return newRecord; }
		}

		public bool DenyOpen
		{
			set { denyOpen = value; }
			get { return denyOpen; }
		}

        public int TextType
        {
            get { return texttype; }
            set { texttype = value; }
        }

        public int DefaultType
        {
            set { defaulttype = value; }
            get { return defaulttype; }
        }
        
        public int Query1
        {
            get { return query1; }
            set { query1 = value; }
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
			ds.Add("type", "TimeTable");
			ds.Add("name", name);
			ds.Add("query", query);
			// The color string goes into def, the column the constructor reads it from.
			ds.Add("def", color);
			ds.Add("newrecord", newRecord.ToString());
			ds.Add("byvalues", denyOpen.ToString());
            ds.Add("texttype", texttype);
            ds.Add("default_type", defaulttype);
            ds.Add("query1", query1);

			// Execute's result becomes the id, so the rights are saved against the stored row and
			// a second Save passes that id.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
