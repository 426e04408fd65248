/*
 * Holds one map view field, read from its cached sviewfields row and written back by Save with
 * type "Map", after which its rights are saved under the returned id. Some settings reuse general
 * columns: zoom is kept in texttype and DenyOpen in byvalues. The constructor and Save must keep
 * naming the same column for each setting, or values will shift between settings on the next load.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class Map
    {
		public const int ColumnLongitude = 0x00;
		public const int ColumnLatitude = 0x01;
		public const int ColumnText = 0x02;
		public const int ColumnLine = 0x03;
		public const int ColumnMarker = 0x04;
		
		private int id;
		private int viewpage;
		private bool system;
        private int query;
        private bool denyOpen;
        private int sortid = 1000;
		private string name = "";
		private string width = "";
		private string height = "";
		/// <summary>
		/// The zoom of 7 stays when id is 0 or no cached row exists.
		/// </summary>
		private int zoom = 7;
        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// An id of 0 returns before any lookup, keeping every default and the default rights list.
        /// </summary>
        public Map(int id, DbConnection conn)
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
				height = K["height"].ToString();
                zoom = Parser.ToInt32(K["texttype"]);
                query = Parser.ToInt32(K["query"]);
                denyOpen = Parser.ToBool(K["byvalues"]);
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

		public string Height
		{
			get { return height; }
			set { height = value; }
		}

		public int Zoom
		{
			set { zoom = value; }
			get { return zoom; }
		}

        public int Query
        {
            get { return query; }
            set { query = value; }
        }

        public bool DenyOpen
        {
            get { return denyOpen; }
            set { denyOpen = value; }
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
			ds.Add("type", "Map");
			ds.Add("name", name);
			// An empty width is stored as DBNull. Reading it back through ToString gives "" again,
			// so the empty value survives a round trip.
			if (width == "")
                ds.Add("width", DBNull.Value);
			else
				ds.Add("width", width);
			if (height == "")
                ds.Add("height", DBNull.Value);
			else
				ds.Add("height", height);
			ds.Add("texttype", zoom);
            ds.Add("query", query);
            ds.Add("byvalues", denyOpen.ToString());

			// The id returned by Execute replaces the current one, so the rights and any later
			// Save use it.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
