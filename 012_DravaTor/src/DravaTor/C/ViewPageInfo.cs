/*
 * Holds one sviewpages row. The constructor reads the row from the cache layer, the properties
 * expose and change its fields, and Save writes them back together with the page rights. Static
 * methods list the pages of an app that the user has rights to. They take either the cached rows,
 * filtered in memory, or a rights query when caching is off. Delete removes the page's view fields
 * and adds DELETE statements for its dependent rows to the given saver.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Collections;


namespace DravaTor.C
{
	public class ViewPageInfo
	{
		/// <summary>
		/// The view page of the query string (QS.ViewPage).
		/// </summary>
		public static int QS { get { return C.QS.ViewPage; } }

		public  const int TypeCommon = 0;
		public  const int TypeWebPage = 1;
		public  const int TypeForm = 2;
		public  const int TypeNewMessage = 3;

		private int id;
		private int app;
		private int category;
		/// <summary>
		/// These defaults remain when the constructor finds no row; id then stays 0.
		/// </summary>
		private int sortid = 1000;
		private int type;

		private int form;
		private int backViewPage;

		/// <summary>
		/// 300 is also used when the stored interval is 0.
		/// </summary>
		private int refreshInterval = 300;
		private bool system;
		private bool openFirstRecord;
		private bool onlyForPortlet;

		private bool hidePortletIfEmpty;

		private AppInfo ai;
		private CategoryInfo cati;
		
		


		public static ArrayList LoadRights(int id, DbConnection conn)
		{
			// Id 0 returns Rights.Default without reading sviewpages_rights.
			if (id != 0) return Rights.Load("sviewpages_rights", "viewpageid", id, conn);
			return Rights.Default;
		}
		
		
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
		{
			Cache.Clear("sviewpages", 0, disableCacheForAWhile, conn);
			Cache.Clear("sviewpages_rights", 0, disableCacheForAWhile, conn);
		}
		/// <summary>
		/// Adds seven entries with values from 600 down to 10; 300, the default refresh interval,
		/// is one of them. Labels are read from the user's dictionary.
		/// </summary>
		public static void ddl_FillInterval(DropDownList ddl, User user)
		{
			
			ddl.Items.Add(new ListItem(user.Dictionary[0], "600"));
			ddl.Items.Add(new ListItem(user.Dictionary[13], "300"));
			ddl.Items.Add(new ListItem(user.Dictionary[6], "120"));
			ddl.Items.Add(new ListItem(user.Dictionary[14], "60"));
			ddl.Items.Add(new ListItem(user.Dictionary[10], "40"));
			ddl.Items.Add(new ListItem(user.Dictionary[4], "20"));
            ddl.Items.Add(new ListItem(user.Dictionary[1], "10"));

		}
		public ViewPageInfo(int id, DbConnection conn)
		{
			DataRow dr = Cache.DataRow("sviewpages", 0, "", "sortid, name", id, conn);
			
			if (dr != null)
			{
				this.id = id;
			    this.system = Parser.ToBool(dr["system"]);
				this.app = Parser.ToInt32(dr["app"]);
				this.category = Parser.ToInt32(dr["category"]);
				this.sortid = Parser.ToInt32(dr["sortid"]);
				this.name = dr["name"].ToString();
				this.type = Parser.ToInt32(dr["type"]);
                this.url = dr["gotourl"].ToString();
                this.form = Parser.ToInt32(dr["form"]);
                this.backViewPage = Parser.ToInt32(dr["backviewpage"]);
                this.openFirstRecord = Parser.ToBool(dr["openfirstrecord"]);
				this.refreshInterval = Parser.ToInt32(dr["refreshinterval"]);
				if (this.refreshInterval == 0) this.refreshInterval = 300;
                this.onlyForPortlet = Parser.ToBool(dr["onlyforportlet"]);
                this.hidePortletIfEmpty = Parser.ToBool(dr["hideportletifempty"]);
			}


			
		}

        public static bool GetHidePortletIfEmpty(int id, DbConnection conn)
		{
			// When caching is on but the id is not in the cached rows, the method falls through
			// and returns false.
			if (Cache.UseCache("sviewpages", 0, conn))
			{
				DataRow dr = Cache.DataRow("sviewpages", 0, "", "sortid, name", id, conn);
				
				if (dr != null)
				{
                    return Parser.ToBool(dr["hideportletifempty"]);
				}
			}
			else
			{
                return Parser.ToBool(Data.ExecuteScalar("SELECT hideportletifempty FROM sviewpages WHERE id = " + id, conn));
				
			}
			
			return false;
		}
		
		public int ID
		{
			get {
					return id;
				}
		}
		
		public bool System
		{
			get {
					return system;
				}
			set {
					system = value;
				}
		}
		public int App
		{
			get {
					return app;
				}
			set {
					app = value;
				}
		}
		/// <summary>
		/// Built on first access with a null connection and then kept, so setting App afterwards
		/// does not replace it. CategoryInfo behaves the same way.
		/// </summary>
		public AppInfo AppInfo
		{
			get {
				if (ai == null) ai = new AppInfo(app, null);
					return ai;
				}
			
		}
		public int Category
		{
			get {
					return category;
				}
			set {
					category = value;
				}
		}
		public CategoryInfo CategoryInfo
		{
			get {
				if (cati == null) cati = new CategoryInfo(category, null);
					return cati;
				}
			
		}
		private string name = "";
		public string Name
		{
			get {
					return name;
				}
			set {
					name = value;
				}
		}
		/// <summary>
		/// Returns only the name when there is no category, or when the category's name equals the
		/// page name; otherwise both are joined with " / ".
		/// </summary>
		public string NameWithCategory
		{
			get {
					if (category == 0) return name;
                    if (CategoryInfo.Name == name) return name;
                    return global::DravaTor.DravaTorDictionary.JoinTerms(" / ", CategoryInfo.Name, name);
				}
		}
		public int Type
		{
			get {
					return type;
				}
			set {
					type = value;
				}
		}
		private string url = "";
		public string Url
		{
			get {
					return url;
				}
			set {
					url = value;
				}
		}
		public int Form
		{
			get {
					return form;
				}
			set {
					form = value;
				}
		}
		public int BackViewPage
		{
			get {
					return backViewPage;
				}
			set {
					backViewPage = value;
				}
		}
		public bool OpenFirstRecord
		{
			get {
					return openFirstRecord;
				}
			set {
					openFirstRecord = value;
				}
		}
		public int RefreshInterval
		{
			get {
					return refreshInterval;
				}
			set {
					refreshInterval = value;
				}
		}
		public bool OnlyForPortlet
		{
			get {
                    return onlyForPortlet;
				}
			set {
                    onlyForPortlet = value;
				}
		}
		
		public bool HidePortletIfEmpty
		{
			get {
					return hidePortletIfEmpty;
				}
			set {
					hidePortletIfEmpty = value;
				}
		}
		
		
		/// <summary>
		/// Booleans are stored with bool.ToString, that is "True" or "False", which is the text
		/// that the uncached Get compares onlyforportlet against.
		/// </summary>
		public int Save(ArrayList rights, DbCommand cmd)
		{
			DataSaver ds = new DataSaver("sviewpages", id, cmd);
			ds.Add("system", system.ToString());
			ds.Add("app", app);
			ds.Add("category", category);
			ds.Add("sortid", sortid);
			ds.Add("name", name);
			ds.Add("type", type);
			ds.Add("gotourl", url);
			ds.Add("form", form);
			ds.Add("backviewpage", backViewPage);
			
			ds.Add("openfirstrecord", openFirstRecord.ToString());
			ds.Add("refreshinterval", refreshInterval);
			ds.Add("onlyforportlet", onlyForPortlet.ToString());
			ds.Add("hideportletifempty", hidePortletIfEmpty.ToString());
			
            
			// id takes the value returned by Execute, and that value is used for saving rights and
			// as the return value.
			id = ds.Execute();
			
			// Passing null rights keeps the stored rights unchanged.
			if (rights != null) Rights.Save_ViewPage(id, rights, cmd);
			
			return id;
		}
		

		/// <summary>
		/// In the cached path, the result copies the schema of the first cached row's table and
		/// adds only the rows that Rights.HasRights allows for this user. When the app has no
		/// cached rows, the result is a DataTable with no columns. Names are translated in both
		/// paths.
		/// </summary>
		public static DataTable Get(int app, User user, DbConnection conn)
		{
			DataTable dt;
			if (Cache.UseCache("sviewpages", 0, conn))
			{
				ArrayList dra = Cache.ArrayList("sviewpages", 0, "", "sortid, name", "app", app, conn);
				
				if (dra == null || dra.Count == 0)
				{
					dt = new DataTable();
				}
				else
				{
					dt = ((DataRow)dra[0]).Table.Clone();
		
					foreach (DataRow dr in dra)
					{
						if (Rights.HasRights("sviewpages_rights", "viewpageid", (int)dr["id"], user, conn))
						{
							dt.Rows.Add(dr.ItemArray);
						}
					}
				}
				
				Dictionary.TranslateNames(dt, user.Language);
				
				return dt;
			}
			else
			{
				// A null connection is replaced by one opened here and closed after the query.
				bool ownConn = conn == null;
				if (ownConn)
				{
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();	
				}
		
				dt = Rights.Get(true, "viewpage",
									null, "sviewpages.app = " + app, "name",
									user, conn);
				
				if (ownConn)
				{
					conn.Close();
					conn.Dispose();
				}
				
				Dictionary.TranslateNames(dt, user.Language);
		
				return dt;
			}
		}

		/// <summary>
		/// Filters like the other overload, and also keeps only rows of the exact category.
		/// Example: with category 0, only pages stored with category 0 are returned.
		/// </summary>
		public static DataTable Get(int app, int category, 
                                    bool hideOnlyForPortlet,
                                    bool translate,
                                    User user, DbConnection conn)
		{
			DataTable dt;
			if (Cache.UseCache("sviewpages", 0, conn))
			{
				ArrayList dra = Cache.ArrayList("sviewpages", 0, "", "sortid, name", "app", app, conn);
				
				if (dra == null || dra.Count == 0)
				{
					dt = new DataTable();
				}
				else
				{
					dt = ((DataRow)dra[0]).Table.Clone();
	
					foreach (DataRow dr in dra)
					{
                        if (Parser.ToInt32(dr["category"]) == category)
                        {
                            // With hideOnlyForPortlet set, rows whose onlyforportlet is true are
                            // dropped. The SQL branch does the same and treats NULL as false.
                            if (!hideOnlyForPortlet || !Parser.ToBool(dr["onlyforportlet"]))
                            {
                                if (Rights.HasRights("sviewpages_rights", "viewpageid", (int)dr["id"], user, conn))
                                {
                                    dt.Rows.Add(dr.ItemArray);
                                }
                            }
                        }
					}
				}

			}
			else
			{
				bool ownConn = conn == null;
				if (ownConn)
				{
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();	
				}
		
				dt = Rights.Get(true, "viewpage",
									null, "sviewpages.app = " + app + 
				                    " AND sviewpages.category = " + category +
                    (hideOnlyForPortlet ? " AND (sviewpages.onlyforportlet IS NULL OR NOT sviewpages.onlyforportlet = 'True')" : ""), "name",
									user, conn);
				
				if (ownConn)
				{
					conn.Close();
					conn.Dispose();
				}

			}
				
			// Unlike the other overload, translation here is optional.
			if (translate)
                Dictionary.TranslateNames(dt, user.Language);
	
	
			return dt;
		}

		public static string Get_ID(int app,
		                             bool firstOnly,
		                             User user,
		                             DbConnection conn)
		{
			return Rights.Get_ID("viewpage", "sviewpages.app = " + app, 
		                             firstOnly,
		                             user,
		                             conn);
		}
		
	    /// <summary>
	    /// The connection, opened here if null, is used only to read the view fields and is passed
	    /// to ViewFieldInfo.Delete. The sviewpages row and its dependent rows are deleted only
	    /// through statements added to ds.
	    /// </summary>
	    public static void Delete(int id, 
		                          bool deleteTemplates,
		                          MultipleDataSaver ds,
		                          DbConnection conn)
		{
			bool ownConn = conn == null;
			if (ownConn)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			
			DataTable dt = Data.Get("SELECT id, query, query1, query2, query3, texttype, printtemplate " +
				"FROM sviewfields WHERE viewpage = " + id, conn);
				
			// Each view field is deleted first, with its row passed along so its queries and
			// templates are available.
			foreach (DataRow dr in dt.Rows)
				ViewFieldInfo.Delete((int)dr["id"], dr, deleteTemplates, ds, conn);
			
			dt.Dispose();
			dt = null;
		
			ds.Add("DELETE FROM susers_viewpages WHERE viewpage = " + id);
			ds.Add("DELETE FROM sfavorites WHERE viewpage = " + id);
			ds.Add("DELETE FROM sviewpages_rights WHERE viewpageid = " + id);
			// The page row itself is added last, after the rows that reference it.
			ds.Add("DELETE FROM sviewpages WHERE id = " + id);
			
			if (ownConn)
			{	conn.Close();
				conn.Dispose();
			}
			
		}

	}
}
