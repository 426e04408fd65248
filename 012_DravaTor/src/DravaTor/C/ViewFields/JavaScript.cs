/*
 * Holds one JavaScript view field. The constructor fills it from the cached sviewfields row for
 * the given id, and callers change it through the properties. Save writes it back with type
 * "JavaScript", keeps the script text in the def column, and then stores its rights under the id
 * the save returns.
 */
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class JavaScript
    {
		private int id;
		private int viewpage;
		private bool system;
		private int sortid = 1000;
		private string name = "JavaScript";
		private string text = "";
        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// An id of 0 keeps the defaults, so the object describes a field with no stored row.
        /// Rights are loaded for the requested id even when no cached row is found, and in that
        /// case ID stays 0.
        /// </summary>
        public JavaScript(int id, DbConnection conn)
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
				text = K["def"].ToString();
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

		public string Text
		{
			get { return text; }
			set { text = value; }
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
			ds.Add("type", "JavaScript");
			ds.Add("name", name);
			ds.Add("def", text);

			// Execute's result replaces the current id, so the rights and any later Save refer to
			// the stored row.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
