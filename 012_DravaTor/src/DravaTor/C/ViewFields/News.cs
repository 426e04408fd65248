/*
 * Holds one news view field whose URL is kept in the def column. The constructor reads it from the
 * cached sviewfields row, and Save writes it back with type "News" and then stores the rights
 * under the id the save returns.
 */
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class News
    {
		private int id;
		private int viewpage;
		private bool system;
		private int sortid = 1000;
		private string name = "";
        /// <summary>
        /// A field with id 0, or one with no cached row, keeps this bare scheme prefix as its URL.
        /// </summary>
        private string url = "http://";
        private ArrayList rights = DravaTor.C.Rights.Default;

        public News(int id, DbConnection conn)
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
                url = K["def"].ToString();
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

        public string URL
        {
            get { return url; }
            set { url = value; }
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
			ds.Add("type", "News");
			ds.Add("name", name);
            ds.Add("def", url);

			// Execute's result becomes the field's id before the rights are saved against it.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
