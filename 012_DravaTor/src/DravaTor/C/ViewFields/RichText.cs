/*
 * Holds one rich-text view field whose content is the def column plus a Portlet flag. It is loaded
 * from the cached sviewfields row and saved by Save with type "RichText", followed by its rights
 * under the returned id.
 */
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class RichText
    {
		private int id;
		private int viewpage;
		private bool system;
        private bool portlet;
        private int sortid = 1000;
		private string text = "";
        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// An id of 0 keeps the empty text and the default rights. Rights are loaded for the
        /// requested id even if no cached row is found.
        /// </summary>
        public RichText(int id, DbConnection conn)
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
				text = K["def"].ToString();
                portlet = Parser.ToBool(K["portlet"]);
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

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public bool Portlet
		{
			set { portlet = value; }
		    get { return portlet; }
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
			ds.Add("type", "RichText");
			// The name column is always written as the literal "RichText", since this type has no
			// Name property.
			ds.Add("name", "RichText");
			ds.Add("def", text);
			ds.Add("portlet", portlet.ToString());

			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
