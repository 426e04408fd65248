/*
 * Holds one text-box view field with a name, symbol, width, linked query and NewRecord flag. The
 * settings are read from the cached sviewfields row and written back by Save with type "TextBox".
 * After the row is written, the rights are saved under the id that Execute returns.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class TextBox
    {
		private int id;
		private int viewpage;
		private bool system;
		private bool newRecord;
        private int query;
        private int sortid = 1000;
		private string name = "";
		private string symbol = "";
		/// <summary>
		/// A field with no loaded row starts 150 wide. A loaded row replaces this, and an empty or
		/// null stored width becomes "".
		/// </summary>
		private string width = "150";
        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// An id of 0 keeps all defaults. Otherwise the values come from the cached row, and rights
        /// are loaded for the requested id even when that row is missing.
        /// </summary>
        public TextBox(int id, DbConnection conn)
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
				symbol = K["symbol"].ToString();
				width = K["width"].ToString();
				newRecord = Parser.ToBool(K["newrecord"]);
                query = Parser.ToInt32(K["query"]);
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

		public string Symbol
		{
			set { symbol = value; }
			get { return symbol; }
		}

		public string Width
		{
			get { return width; }
			set { width = value; }
		}

		public bool NewRecord
		{
			set { newRecord = value; }
			get { return newRecord; }
		}

        public int Query
        {
            get { return query; }
            set { query = value; }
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
			ds.Add("type", "TextBox");
			ds.Add("name", name);
			ds.Add("symbol", symbol);
			// An empty width is saved as DBNull, so the column holds no value instead of an empty
			// string.
			if (width == "")
                ds.Add("width", DBNull.Value);
			else
				ds.Add("width", width);
			ds.Add("query", query);
			ds.Add("newrecord", newRecord.ToString());

			// The returned id replaces the current one so the rights are saved against the stored
			// row.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
