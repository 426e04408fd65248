/*
 * Loads, saves, lists and deletes the applications of a group, kept in sapps with rights in
 * sapps_rights, following the same cache-or-Rights pattern as the group class. An application
 * whose type is TypeSeparator is a menu divider: Save stores the fixed SeparatorText name plus its
 * style and height, and Get can leave such rows out. Delete adds to the caller's MultipleDataSaver
 * the removal of the application's categories and view pages, its forms from stables, its rights
 * and its row. FormatMenu and Format post-process DataGrid items that render a menu.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace DravaTor.C {
	public class AppInfo {
		/// <summary>
		/// The application of the query string (QS.App).
		/// </summary>
		public static int QS { get { return C.QS.App; } }

		public const string SeparatorText = "-------------------------";
		/// <summary>
		/// A type of -1 marks a separator row, which Save and Get handle differently from other
		/// types.
		/// </summary>
		public const int TypeSeparator = -1;
		public const int TypeTable = 0;
		public const int StyleDistance = 0;
		public const int StyleLineA = 1;
		public const int StyleLineB = 2;
		public const int NavA = 0;
		public const int NavB = 1;
		public static ArrayList LoadRights(int id, DbConnection conn) {
			return (id == 0) ? Rights.Default : Rights.Load("sapps_rights", "appid", id, conn);
		}
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn) {
			Cache.Clear("sapps", 0, disableCacheForAWhile, conn);
			Cache.Clear("sapps_rights", 0, disableCacheForAWhile, conn);
		}
		private int id;
		private int sortid = 1000;
		private int appgroup;
		private string name = "";
		/// <summary>
		/// A new, unloaded application defaults to a separator drawn with StyleLineB and a height
		/// of 17.
		/// </summary>
		private int type = TypeSeparator;
		private int style = StyleLineB;
		private int height = 17;
		private bool system;
		public AppInfo(int id, DbConnection conn) {
			DataRow r = Cache.DataRow("sapps", 0, "", "sortid, id", id, conn);
			if (r != null) {
				this.id = id;
				this.system = Parser.ToBool(r["system"]);
				this.appgroup = Parser.ToInt32(r["appgroup"]);
				this.sortid = Parser.ToInt32(r["sortid"]);
				this.type = Parser.ToInt32(r["type"]);
				this.name = r["name"].ToString();
				this.style = Parser.ToInt32(r["style"]);
				this.height = Parser.ToInt32(r["height"]);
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
		public int AppGroup {
			get {
				return this.appgroup;
			}
			set {
				this.appgroup = value;
			}
		}
		private AppGroupInfo agi;
		public AppGroupInfo AppGroupInfo {
			get {
				// The group is loaded on first access and then kept, even if AppGroup is changed
				// afterwards.
				if (this.agi == null) this.agi = new AppGroupInfo(this.appgroup, null);
				return this.agi;
			}
		}
		public int Type {
			get {
				return this.type;
			}
			set {
				this.type = value;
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
		public int Style {
			get {
				return this.style;
			}
			set {
				this.style = value;
			}
		}
		public int Height {
			get {
				return this.height;
			}
			set {
				this.height = value;
			}
		}
		public int Save(ArrayList rights, DbCommand cmd) {
			DataSaver ds = new DataSaver("sapps", this.id, cmd);
			ds.Add("system", this.system.ToString());
			ds.Add("sortid", this.sortid);
			ds.Add("appgroup", this.appgroup);
			ds.Add("type", this.type);
			// Only separators write style and height, and their name is replaced by SeparatorText.
			// Any other type writes just its own name.
			if (this.type == TypeSeparator) {
				ds.Add("name", SeparatorText);
				ds.Add("style", this.style);
				ds.Add("height", this.height);
			}
			else {
				ds.Add("name", this.name);
			}
			this.id = ds.Execute();
			if (rights != null) Rights.Save_App(this.id, rights, cmd);
			return this.id;
		}
		public static DataTable Get(int appgroup, bool hideSeparators, User user, DbConnection conn) {
			DataTable dt;
			if (Cache.UseCache("sapps", 0, conn)) {
				ArrayList all = Cache.ArrayList("sapps", 0, "", "sortid, id", "appgroup", appgroup, conn);
				// With no cached rows, an empty DataTable without columns is returned after
				// translation.
				if(all == null || all.Count == 0) {
					dt = new DataTable();
				}
				else {
					// The schema comes from the table owning the first cached row. Each row is
					// copied by ItemArray because it cannot belong to two tables.
					dt = ((DataRow)all[0]).Table.Clone();
					foreach(DataRow r in all) {
						// For example, with hideSeparators true, a row of type -1 is skipped
						// before its rights are checked.
						if ((!hideSeparators || Parser.ToInt32(r["type"]) != TypeSeparator) && Rights.HasRights("sapps_rights", "appid", (int)r["id"], user, conn)) dt.Rows.Add(r.ItemArray);
					}
				}
			}
			else {
				bool useLocalConn = conn == null;
				if (useLocalConn) {
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}
				// For appgroup 5 with hideSeparators true, the filter passed is "sapps.appgroup =
				// 5 AND NOT sapps.type = -1".
				dt = Rights.Get(true, "app", null, "sapps.appgroup = " + appgroup + (hideSeparators ? " AND NOT sapps.type = " + TypeSeparator : ""), "id", user, conn);
				if (useLocalConn) { conn.Close(); conn.Dispose(); }
			}
			Dictionary.TranslateNames(dt, user.Language);
			return dt;
		}
		public static DataTable GetOne(int app, User user, DbConnection conn) {
			bool useLocalConn = conn == null;
			if (useLocalConn) {
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}
			// The row is read straight from sapps, bypassing both the cache and the per-user
			// rights filter that Get applies.
			DataTable dt = Data.Get("SELECT * FROM sapps WHERE id = " + app, conn);
			Dictionary.TranslateNames(dt, user.Language);
			if (useLocalConn) { conn.Close(); conn.Dispose(); }
			return dt;
		}
		public static void DeleteViewPages(int id, MultipleDataSaver ds, DbConnection conn) {
			// Categories are deleted along with their view pages. The second query then catches
			// view pages attached to the application directly, which have category 0.
			ArrayList catids = Rights.Ids("SELECT id FROM scategories WHERE app = " + id, conn);
			foreach(int catid in catids) CategoryInfo.Delete(catid, true, ds, conn);
			ArrayList vpids = Rights.Ids("SELECT id FROM sviewpages WHERE app = " + id + " AND category = 0", conn);
			foreach(int vpid in vpids) ViewPageInfo.Delete(vpid, true, ds, conn);
		}
		public static void Delete(int id, bool deleteviewpages, MultipleDataSaver ds, DravaTor.C.User user, DbConnection conn) {
			bool useLocalConn = conn == null;
			if (useLocalConn) { conn = new DbConnection(Conn.ConnectionString); conn.Open(); }

			if (deleteviewpages) DeleteViewPages(id, ds, conn);
			DataTable dt = Data.Get("SELECT id, dbname, indexpid FROM stables WHERE app = " + id, conn);
			// Each form row of the application is deleted through FormInfo.Delete, using its
			// stored dbname and indexpid.
			foreach(DataRow r in dt.Rows) FormInfo.Delete((int)r["id"], r["dbname"].ToString(), Parser.ToInt32(r["indexpid"]), true, ds, user, conn);
			dt.Dispose();
			dt = null;
			ds.Add("DELETE FROM sapps_rights WHERE appid = " + id);
			ds.Add("DELETE FROM sapps WHERE id = " + id);

			if (useLocalConn) { conn.Close(); conn.Dispose(); }
		}
		/// <summary>
		/// Each item's table "t" holds an id in its url attribute. The item whose id equals id gets
		/// class "smi", and its ClientID is returned; this is null when none matches, and the last
		/// match when several do. For url "p.aspx?id=", an attribute "7" and wait false, onclick
		/// ends in "location = 'p.aspx?id=7';".
		/// </summary>
		public static string FormatMenu(System.Web.UI.WebControls.DataGrid dg, int id, string url, bool newWindow, bool wait, string onclick) {
			string onclickvalue = null;
			for (int n = 0; n < dg.Items.Count; n++) {
				System.Web.UI.HtmlControls.HtmlTable t = (System.Web.UI.HtmlControls.HtmlTable)dg.Items[n].FindControl("t");
				// The comparison must happen before the url attribute is prefixed on the next
				// line, or it would never match the bare id.
				if (t.Attributes["url"] == id.ToString()) {
					t.Attributes["class"] = "smi";
					onclickvalue = t.ClientID;
				}
				t.Attributes["url"] = url + t.Attributes["url"];
				if (newWindow) t.Attributes["onclick"] += Client.Open(t.Attributes["url"]);
				else t.Attributes["onclick"] = onclick + t.Attributes["onclick"] + (wait ? "jsWait2('" : "location = '") + t.Attributes["url"] + (wait ? "')" : "'") + ";";
			}
			return onclickvalue;
		}
		public static void Format(System.Web.UI.WebControls.DataGrid dg) {
			// This only runs for Opera. Item text that contains a hyphen and no angle brackets has
			// each hyphenated word wrapped in nobr, so "Sales-Report list" becomes
			// "<nobr>Sales-Report</nobr> list".
			if (!DomLib.IsOpera) return;
			for (int i = 0; i < dg.Items.Count; i++) {
				System.Web.UI.WebControls.HyperLink hl = (System.Web.UI.WebControls.HyperLink)dg.Items[i].FindControl("hl");
				if (hl.Text.IndexOf('-') != -1 && hl.Text.IndexOf('<') == -1 && hl.Text.IndexOf('>') == -1) {
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					string[] parts = hl.Text.Split(new char[] { ' ' });
					foreach(string part in parts) {
						if (sb.Length > 0) sb.Append(' ');
						if (part.IndexOf('-') != -1) {
							sb.Append("<nobr>");
							sb.Append(part);
							sb.Append("</nobr>");
						}
						else {
							sb.Append(part);
						}
					}
					hl.Text = sb.ToString();
				}
			}
		}
	}
}
