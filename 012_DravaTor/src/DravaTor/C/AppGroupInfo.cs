/*
 * Loads, saves, lists and deletes application groups kept in the sappgroups table, whose access
 * rights live in sappgroups_rights. An instance is filled from a cached row, edited through its
 * properties and written back by Save, which then stores the rights under the resulting id. Get
 * lists the groups of the active portal that the user may see, either by filtering the cached
 * table or through Rights.Get, and translates their names. Delete, Get and DeleteViewPages pass a
 * null connection through as a request to open and close a local one. DeleteViewPages and Delete
 * only add statements and files to the caller's MultipleDataSaver.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace DravaTor.C {
	public class AppGroupInfo {
		/// <summary>
		/// The application group of the query string (QS.AppGroup).
		/// </summary>
		public static int QS { get { return C.QS.AppGroup; } }

		public static ArrayList LoadRights(int id, DbConnection conn) {
			// An id of 0, which an instance keeps until Save assigns one, yields Rights.Default
			// instead of loading rows from sappgroups_rights.
			return (id == 0) ? Rights.Default : Rights.Load("sappgroups_rights", "appgroupid", id, conn);
		}
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn) {
			// Both the group rows and their rights are cleared together, so the rights cache never
			// outlives the rows it belongs to.
			Cache.Clear("sappgroups", 0, disableCacheForAWhile, conn);
			Cache.Clear("sappgroups_rights", 0, disableCacheForAWhile, conn);
		}
		private int id;
		private int portal;
		/// <summary>
		/// No property exposes sortid, so a new group is saved with 1000 and a loaded group keeps
		/// the value it was read with.
		/// </summary>
		private int sortid = 1000;
		private string name = "";
		private int image;
		private bool system;
		/// <summary>
		/// If no cached row matches the id, every field keeps its default and ID stays 0.
		/// </summary>
		public AppGroupInfo(int id, DbConnection conn) {
			DataRow r = Cache.DataRow("sappgroups", 0, "", "sortid, id", id, conn);
			if (r != null) {
				this.id = id;
				this.system = Parser.ToBool(r["system"]);
				this.portal = Parser.ToInt32(r["company"]);
				this.sortid = Parser.ToInt32(r["sortid"]);
				this.name = r["name"].ToString();
				this.image = Parser.ToInt32(r["image"]);
			}
		}
		public int ID {
			get {
				return this.id;
			}
		}
		public int Portal {
			get {
				return this.portal;
			}
			set {
				this.portal = value;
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
		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}
		public int Image {
			get {
				return this.image;
			}
			set {
				this.image = value;
			}
		}
		public int Save(ArrayList rights, DbCommand cmd) {
			DataSaver ds = new DataSaver("sappgroups", this.id, cmd);
			ds.Add("system", this.system.ToString());
			// The company column comes from Sys.ActivePortal, not from the Portal property, so a
			// value assigned to Portal is not written.
			ds.Add("company", Sys.ActivePortal);
			ds.Add("sortid", this.sortid);
			ds.Add("name", this.name);
			ds.Add("image", this.image);
			// The id returned by Execute replaces the current one, and the rights are saved under
			// it. Passing null for rights leaves the stored rights untouched.
			this.id = ds.Execute();
			if (rights != null) Rights.Save_AppGroup(this.id, rights, cmd);
			return this.id;
		}
		public static DataTable Get(User user, DbConnection conn) {
			DataTable dt;
			if (Cache.UseCache("sappgroups", 0, conn)) {
				int portal = Sys.ActivePortal;
				DataTable all = Cache.DataTable("sappgroups", 0, "", "sortid, id", conn);
				// Clone copies only the schema. Rows are added as ItemArray copies because a
				// DataRow already owned by the cached table cannot be added to another table.
				dt = all.Clone();
				foreach(DataRow r in all.Rows) {
					if (Parser.ToInt32(r["company"]) == portal && Rights.HasRights("sappgroups_rights", "appgroupid", (int)r["id"], user, conn)) dt.Rows.Add(r.ItemArray);
				}
			}
			else {
				bool useLocalConn = conn == null;
				if (useLocalConn) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}
				dt = Rights.Get(true, "appgroup", null, "sappgroups.company = " + Sys.ActivePortal, "id", user, conn);
				if (useLocalConn) { conn.Close(); conn.Dispose(); }
			}
			Dictionary.TranslateNames(dt, user.Language);
			return dt;
		}
		public static string Get_ID(bool firstOnly, User user, DbConnection conn) {
			return Rights.Get_ID("appgroup", "sappgroups.company = " + Sys.ActivePortal, firstOnly, user, conn);
		}
		public static void DeleteViewPages(int id, MultipleDataSaver ds, DbConnection conn) {
			ArrayList appids = Rights.Ids("SELECT id FROM sapps WHERE appgroup = " + id, conn);
			foreach(int appid in appids) AppInfo.DeleteViewPages(appid, ds, conn);
		}
		public static void Delete(int id, bool deleteviewpages, MultipleDataSaver ds, DravaTor.C.User user, DbConnection conn) {
			bool useLocalConn = conn == null;
			if (useLocalConn) { conn = new DbConnection(Conn.ConnectionString); conn.Open(); }

			// View pages are removed first. AppInfo.Delete is then called with false so they are
			// not deleted twice.
			ArrayList appids = Rights.Ids("SELECT id FROM sapps WHERE appgroup = " + id, conn);
			if (deleteviewpages) foreach(int appid in appids) AppInfo.DeleteViewPages(appid, ds, conn);
			foreach(int appid in appids) AppInfo.Delete(appid, false, ds, user, conn);
			ds.Add("DELETE FROM sappgroups_rights WHERE appgroupid = " + id);
			ds.Add("DELETE FROM sappgroups WHERE id = " + id);

			// The image id is read after the DELETE of the row was added to ds. This depends on ds
			// holding its statements until the caller runs them.
			int imageid = Data.ExecuteScalar2("SELECT image FROM sappgroups WHERE id = " + id, conn);
			if (imageid != 0) {
				ds.Add("DELETE FROM sfiles WHERE id = " + imageid);
				ds.AddFileToDelete(Attachment.FilePath(imageid, global::System.Config.RootPath, conn));
			}

			if (useLocalConn) { conn.Close(); conn.Dispose(); }
		}
	}
}
