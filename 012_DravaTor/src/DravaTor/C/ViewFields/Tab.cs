/*
 * Holds one tab view field: its caption text in def and its Style in default_type. The constructor
 * reads both from the cached sviewfields row. Save writes them back with type "Tab" and then saves
 * the rights under the id it gets back.
 */
using System.Collections;
using System.Data;
using System.Web.UI;
using DravaTor.C;
namespace DravaTor.C.ViewFields
{
    internal class Tab
    {
		/// <summary>
		/// Values for Style, saved in default_type; a field with no loaded row uses Style_StartTab
		/// (0).
		/// </summary>
		public const int Style_StartTab = 0x00;
		public const int Style_FinishTab = 0x01;
		
		private int id;
		private int viewpage;
		private bool system;
		private int sortid = 1000;
		private string text = "";
		private int style = 0x00;
        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// With id 0 the constructor returns before any lookup, leaving the text empty and the
        /// default rights in place.
        /// </summary>
        public Tab(int id, DbConnection conn)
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
                style = Parser.ToInt32(K["default_type"]);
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

		public int Style
		{
			set { style = value; }
			get { return style; }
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
			ds.Add("type", "Tab");
			ds.Add("def", text);
			ds.Add("default_type", style);

			// Execute's id replaces the current one before the rights are saved, so a second Save
			// passes that id.
			id = ds.Execute();
            DravaTor.C.Rights.Save_ViewField(id, rights, cmd);
			return id;
		}
	}
}
