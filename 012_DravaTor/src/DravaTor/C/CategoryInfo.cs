/*
 * Loads, saves, lists and deletes the categories of an application, kept in scategories with
 * rights in scategories_rights. An instance is read from a cached row and written back by Save,
 * which stores the rights after the id is known. Get returns the categories of one application
 * that the user may see, filtered from the cache or fetched through Rights.Get, and translates
 * names only on request. Delete removes a category's view pages, rights and row by adding
 * statements to the caller's MultipleDataSaver, opening a local connection when none is given.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace DravaTor.C {
	public class CategoryInfo {
		/// <summary>
		/// The category of the query string (QS.Category).
		/// </summary>
		public static int QS { get { return C.QS.Category; } }

		public static ArrayList LoadRights(int id, DbConnection conn) {
			// An id of 0 means an unsaved category and returns Rights.Default without reading
			// scategories_rights.
			return (id == 0) ? Rights.Default : Rights.Load("scategories_rights", "categoryid", id, conn);
		}
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn) {
			Cache.Clear("scategories", 0, disableCacheForAWhile, conn);
			Cache.Clear("scategories_rights", 0, disableCacheForAWhile, conn);
		}
		private int id;
		/// <summary>
		/// A category that is not found in the cache keeps the application from the query string as
		/// its app.
		/// </summary>
		private int app = C.QS.App;
		private int sortid = 1000;
		private string name = "";
		private bool system;
		public CategoryInfo(int id, DbConnection conn) {
			// When no row matches, the defaults remain and ID stays 0, which Save passes to
			// DataSaver.
			DataRow r = Cache.DataRow("scategories", 0, "", "sortid, id", id, conn);
			if (r != null) {
				this.id = id;
				this.system = Parser.ToBool(r["system"]);
				this.app = Parser.ToInt32(r["app"]);
				this.sortid = Parser.ToInt32(r["sortid"]);
				this.name = r["name"].ToString();
			}
		}
		public int ID {
			get {
				return this.id;
			}
		}
		public bool System {
			get {
				return this.system;
			}
			set {
				this.system = value;
			}
		}
		public int App {
			get {
				return this.app;
			}
			set {
				this.app = value;
			}
		}
		private AppInfo ai;
		public AppInfo AppInfo {
			get {
				// The application is loaded once and not reloaded when App changes later.
				if (this.ai == null) this.ai = new AppInfo(app, null);
				return this.ai;
			}
		}
		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}
		public int Save(ArrayList rights, DbCommand cmd) {
			DataSaver ds = new DataSaver("scategories", this.id, cmd);
			ds.Add("system", this.system.ToString());
			ds.Add("app", this.app);
			ds.Add("sortid", this.sortid);
			ds.Add("name", this.name);
			// Execute's result becomes the id that the rights are saved under. A null rights list
			// leaves the stored rights as they are.
			this.id = ds.Execute();
			if (rights != null) Rights.Save_Category(this.id, rights, cmd);
			return this.id;
		}
		public static DataTable Get(int app, bool translate, User user, DbConnection conn) {
			DataTable dt;
			if (Cache.UseCache("scategories", 0, conn)) {
				ArrayList all = Cache.ArrayList("scategories", 0, "", "sortid, id", "app", app, conn);
				// No cached rows for this app produce an empty table without columns.
				if(all == null || all.Count == 0) {
					dt = new DataTable();
				}
				else {
					// Rows are copied by ItemArray into a schema clone, since a cached DataRow
					// cannot join a second table.
					dt = ((DataRow)all[0]).Table.Clone();
					foreach(DataRow r in all) {
						if (Rights.HasRights("scategories_rights", "categoryid", (int)r["id"], user, conn)) dt.Rows.Add(r.ItemArray);
					}
				}
			}
			else {
				bool useLocalConn = conn == null;
				if (useLocalConn) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}
				dt = Rights.Get(true, "category", null, "scategories.app = " + app, "id", user, conn);
				if (useLocalConn) { conn.Close(); conn.Dispose(); }
			}
			// Translation is optional here, unlike the group and application lists, which always
			// translate.
			if (translate) Dictionary.TranslateNames(dt, user.Language);
			return dt;
		}
		public static void Delete(int id, bool deleteTemplates, MultipleDataSaver ds, DbConnection conn) {
			bool useLocalConn = conn == null;
			if (useLocalConn) { conn = new DbConnection(Conn.ConnectionString); conn.Open(); }
			ArrayList vpids = Rights.Ids("SELECT id FROM sviewpages WHERE category = " + id, conn);
			// deleteTemplates is passed to every ViewPageInfo.Delete call, so it applies alike to
			// each view page of the category.
			foreach(int vpid in vpids) ViewPageInfo.Delete(vpid, deleteTemplates, ds, conn);
			ds.Add("DELETE FROM scategories_rights WHERE categoryid = " + id);
			ds.Add("DELETE FROM scategories WHERE id = " + id);
			if (useLocalConn) { conn.Close(); conn.Dispose(); }
		}
	}
}
