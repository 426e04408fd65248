/*
 * Holds one spacer view field whose only setting, Line, is a boolean stored in the def column. It
 * is loaded from the cached sviewfields row and saved by Save with type "Space", and then its
 * rights are saved under the returned id.
 */
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class Space
    {
		private int id;
		private int viewpage;
		private bool system;
        private bool line;
        private int sortid = 1000;
        private ArrayList rights = DravaTor.C.Rights.Default;

        public Space(int id, DbConnection conn)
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
                line = Parser.ToBool(K["def"]);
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

        public bool Line
        {
            get { return line; }
            set { line = value; }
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
			ds.Add("type", "Space");
            // Line goes into def as "True" or "False", the text the constructor parses back with
            // Parser.ToBool.
            ds.Add("def", line.ToString());

			// No name column is written for this type, and the returned id replaces the current
			// one before the rights are saved.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
