/*
 * Gives one interface over the several page kinds the application serves, plus static helpers that
 * read, cache, list, delete, convert and relate view-field records held in sviewfields and its
 * rights and relations tables. PageInfo works out the concrete page type once, in its constructor,
 * and then sends each property or call to that page. When the page lacks the feature, it returns
 * null, 0, true or does nothing. ViewFieldInfo loads single records through Cache and lists a view
 * page's records either from the cache or through a rights-filtered query; deletions are queued on
 * a MultipleDataSaver instead of running at once. PortalInfo.Get, ViewFieldInfo.Get and Delete
 * open and close their own connection when given null. ViewFieldInfo2 removes, on a background
 * thread, portlets whose view field their user no longer has rights to.
 */
using System;
namespace DravaTor.C
{
	public class PageInfo
	{
		/// <summary>
		/// Only the field matching the detected page type is assigned; the others stay null and are
		/// only read behind their flag.
		/// </summary>
		private System.Web.UI.Page page;
		private DravaTor.Portlets p;
		private Form f;
		private ViewPage vp;
		private PrintControl pc;

		/// <summary>
		/// At most one flag becomes true. If all stay false the page is of an unrecognised type,
		/// and every member below falls back to its default result.
		/// </summary>
		internal bool
			portlets = false,
			form = false,
			viewpage = false,
			printcontrol = false;

		public PageInfo(System.Web.UI.Page page)
		{
			this.page = page;
			// Each condition both assigns the flag and tests it. The checks run in this order and
			// stop at the first hit, so a page matching an earlier type never sets a later flag.
			if(portlets = page is DravaTor.Portlets)
			{
				p = (DravaTor.Portlets)page;
				return;
			}
			if(form = page is Form)
			{
				f = (Form)page;
				return;
			}
			if(viewpage = page is ViewPage)
			{
				vp = (ViewPage)page;
				return;
			}
			if(printcontrol = page is PrintControl)
			{
				pc = (PrintControl)page;
				return;
			}
		}

		/// <summary>
		/// Only Form pages carry this saver; every other page kind gets null.
		/// </summary>
		public DataSaverSynchro DataSaverSynchro
		{
			get
			{
				if(form) return f.ds;
				return null;
			}
		}

		public User User
		{
			get
			{
				if(portlets) return p.user;
				if(form) return f.user;
				if(viewpage) return vp.user;
				if(printcontrol) return pc.user;
				return null;
			}
		}

		public DbConnection Connection
		{
			get
			{
				if(portlets) return p.conn;
				if(form) return f.conn;
				if(viewpage) return vp.conn;
				if(printcontrol) return pc.conn;
				return null;
			}
		}

		/// <summary>
		/// PrintControl and unrecognised pages get a new CSS built from Connection. For an
		/// unrecognised page that connection is null.
		/// </summary>
		internal DravaTor.C.Moduls.CSS CSS
		{
			get
			{
				if(portlets) return p.css;
				if(form) return f.css;
				if(viewpage) return vp.css;
				return new DravaTor.C.Moduls.CSS(false, Connection);
			}
		}

		/// <summary>
		/// On a view page, Message and ErrorMessage both read and write vp.ErrorMessage. On
		/// portlet, print or unrecognised pages the setter does nothing and the getter returns
		/// null.
		/// </summary>
		public string Message
		{
			get
			{
				if(form) return f.Message;
				if(viewpage) return vp.ErrorMessage;
				return null;
			}
			set
			{
				if(form)
				{
					f.Message = value;
					return;
				}
				if(viewpage)
				{
					vp.ErrorMessage = value;
					return;
				}
			}
		}

		public string ErrorMessage
		{
			get
			{
				if(form) return f.ErrorMessage;
				if(viewpage) return vp.ErrorMessage;
				return null;
			}
			set
			{
				if(form)
				{
					f.ErrorMessage = value;
					return;
				}
				if(viewpage)
				{
					vp.ErrorMessage = value;
					return;
				}
			}
		}

		public ExtendedColumnInfo ExtendedColumnInfo
		{
			get
			{
				if(!form) return null;
				return f.eci;
			}
		}

		public ExtendedViewFieldInfo ExtendedViewFieldInfo
		{
			get
			{
				if(!viewpage) return null;
				return vp.evi;
			}
		}

		/// <summary>
		/// The ID comes from the form's data saver via nID(0). Non-form pages report 0, as ID2 does
		/// below.
		/// </summary>
		public int ID
		{
			get
			{
				if(!form) return 0;
				return f.ds.nID(0);
			}
		}

		public int ID2
		{
			get
			{
				if(!form) return 0;
				return f.ds.ID2;
			}
		}

		/// <summary>
		/// The form parameter shadows the flag, hence this.form. On a form page the URL gets
		/// FormPath.Next for the current form and ID. When id is 0 it also gets the current form
		/// and its IDs as pform, pid and pid2. Example: current form 7, ID 12, ID2 0, id 0 gives
		/// url + "&amp;pform=7&amp;pid=12&amp;pid2=0" + FormPath.Next(7, 12).
		/// </summary>
		public string FormUrl(int form, int id)
		{
			string url = FormPath.Url(form, id);
			return
				url +
				(!this.form ? "" : (id==0 ? "&pform="+QS.Form+"&pid="+ID+"&pid2="+ID2 : "") + FormPath.Next(QS.Form, ID));
		}

		/// <summary>
		/// Portlet and print pages ignore redirects, in both overloads.
		/// </summary>
		public void Redirect(string url)
		{
			if(form) f.Redirect(url);
			else if(viewpage) vp.Redirect(url);
		}

		public void Redirect(string frame, string url)
		{
			if(form) f.Redirect(frame, url);
			else if(viewpage) vp.Redirect(frame, url);
		}

		/// <summary>
		/// On a form the last argument to f.RunScript is always true, whatever updateControls is.
		/// Controls are refreshed afterwards only when a script came back and updateControls is
		/// set, and Update gets true only if a template was given. A view page receives just the
		/// action and template, so the other flags have no effect there.
		/// </summary>
		public Script RunScript(int action, bool saveAfter, bool openFormAfter, bool executeRedirects, string template, bool updateControls)
		{
			if(form)
			{
				Script s = f.RunScript(action, saveAfter, openFormAfter, executeRedirects, template, true);
				if(s != null)
				{
					if(updateControls)
					{
						f.Update(template != null);
					}
					return s;
				}
				return null;
			}
			if(viewpage)
			{
				return vp.RunScript(action, template);
			}
			return null;
		}

		/// <summary>
		/// Non-form pages report success without saving; the first argument to f.Save is fixed at
		/// false.
		/// </summary>
		public bool Save(bool ssave)
		{
			if(!form) return true;
			return f.Save(false, ssave);
		}

		/// <summary>
		/// On a form, posted values are read in before the refresh, so the refresh works from the
		/// user's current input.
		/// </summary>
		public void Update(bool beforePrint)
		{
			if(form)
			{
				f.GetValuesFromForm(false);
				f.Update(beforePrint);
				return;
			}
			if(viewpage) vp.Update(beforePrint);
		}

		public void UpdateStatDataGrids(bool beforePrint)
		{
			if(form)
			{
				f.GetValuesFromForm(false);
				f.UpdateStatDataGrids(beforePrint);
				return;
			}
			if(viewpage) vp.UpdateStatDataGrids(beforePrint);
		}

		/// <summary>
		/// Only forms have a delete button; the -1 is passed through as is.
		/// </summary>
		public void UpdateDeleteButton()
		{
			if(form) f.UpdateDeleteButton(-1);
		}
	}

	internal class PortalInfo
	{
		/// <summary>
		/// Returns every scompanies row ordered by sortid, then id. A row with an empty name gets a
		/// dictionary text in its place; this changes only the returned table, not the database.
		/// Only a connection opened here is closed here.
		/// </summary>
		public static System.Data.DataTable Get(User user, DbConnection conn)
		{
			bool open = conn == null;
			if(open)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}
			System.Data.DataTable dt = Data.Get("SELECT * FROM scompanies ORDER BY sortid, id", conn);
			foreach(System.Data.DataRow dr in dt.Rows)
			{
				if(dr["name"].ToString().Length == 0)
				{
					dr["name"] = user.Dictionary[245];
				}
			}
			if(open)
			{
				conn.Close();
				conn.Dispose();
			}
			return dt;
		}
	}

	/// <summary>
	/// Holds one sviewfields row. Some pairs of fields are filled from the same column, as the
	/// constructor shows.
	/// </summary>
	internal class ViewFieldInfo
	{
		public int
			ID, ViewPage, TextType, Query, Query1, Query2, Query3, Size, Alignment,
			Width, Height, Perspective, DefaultType;

		public bool
			System, NewRecord, DenyCustomization, DenyOpen, ShowGrid, ShowFooter, ShowToolTip,
			FillTimeGaps, XAuto, Enable3D, RightAngleAxes, MultiCalendar, HideHolidays, CopyRows,
			Pdf;

		public string
			Type, Symbol, PrintTemplate, Default, Font, Palette;

		/// <summary>
		/// An id of 0 returns Rights.Default without querying the rights table.
		/// </summary>
		public static System.Collections.ArrayList LoadRights(int id, DbConnection conn)
		{
			if(id != 0) return Rights.Load("sviewfields_rights", "viewfieldid", id, conn);
			return Rights.Default;
		}

		/// <summary>
		/// Field rows and their rights are cached separately, so both caches are cleared together.
		/// </summary>
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
		{
			Cache.Clear("sviewfields", 0, disableCacheForAWhile, conn);
			Cache.Clear("sviewfields_rights", 0, disableCacheForAWhile, conn);
		}

		public static System.Data.DataRow FromCache(int id, DbConnection conn)
		{
			return Cache.DataRow("sviewfields", 0, "", "sortid, id", id, conn);
		}

		private string name = "";

		public ViewFieldInfo(int id, DbConnection conn)
		{
			// If no cached row exists, every field keeps its default and ID stays 0; Convert uses
			// that to detect a missing record.
			System.Data.DataRow dr = FromCache(id, conn);
			if(dr != null)
			{
				ID = id;
				System = Parser.ToBool(dr["system"]);
				ViewPage = Parser.ToInt32(dr["viewpage"]);
				Name = dr["name"].ToString();
				Type = dr["type"].ToString();
				Symbol = dr["symbol"].ToString();
				PrintTemplate = dr["printtemplate"].ToString();
				Default = dr["def"].ToString();
				Palette = dr["palette"].ToString();
				Font = dr["font"].ToString();
				// Perspective mirrors texttype, FillTimeGaps mirrors enable3d and HideHolidays
				// mirrors copyrows. DenyCustomization reads alternatecolor and DenyOpen reads
				// byvalues.
				TextType = Perspective = Parser.ToInt32(dr["texttype"]);
				Size = Parser.ToInt32(dr["size"]);
				Alignment = Parser.ToInt32(dr["alignment"]);
				Query = Parser.ToInt32(dr["query"]);
				Query1 = Parser.ToInt32(dr["query1"]);
				Query2 = Parser.ToInt32(dr["query2"]);
				Query3 = Parser.ToInt32(dr["query3"]);
				NewRecord = Parser.ToBool(dr["newrecord"]);
				DenyCustomization = Parser.ToBool(dr["alternatecolor"]);
				DenyOpen = Parser.ToBool(dr["byvalues"]);
				ShowGrid = Parser.ToBool(dr["showgrid"]);
				ShowFooter = Parser.ToBool(dr["showfooter"]);
				ShowToolTip = Parser.ToBool(dr["showtooltip"]);
				Width = Parser.ToInt32(dr["width"]);
				Height = Parser.ToInt32(dr["height"]);
				XAuto = Parser.ToBool(dr["xauto"]);
				FillTimeGaps = Enable3D = Parser.ToBool(dr["enable3d"]);
				RightAngleAxes = Parser.ToBool(dr["rightangleaxes"]);
				MultiCalendar = Parser.ToBool(dr["multicalendar"]);
				CopyRows = HideHolidays = Parser.ToBool(dr["copyrows"]);
				Pdf = Parser.ToBool(dr["pdf"]);
				DefaultType = Parser.ToInt32(dr["default_type"]);
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public static System.Data.DataTable Get(int viewpage, bool translate, User user, DbConnection conn)
		{
			return Get(viewpage, translate, null, user, conn);
		}

		/// <summary>
		/// Has two paths. When the cache is in use, the view page's cached rows are filtered by the
		/// optional comma-separated id list and by a per-row rights check. Otherwise a rights-aware
		/// query runs.
		/// </summary>
		public static System.Data.DataTable Get(int viewpage, bool translate, string controls, User user, DbConnection conn)
		{
			System.Data.DataTable dt;
			if(Cache.UseCache("sviewfields", 0, conn))
			{
				System.Collections.ArrayList al = Cache.ArrayList("sviewfields", 0, "", "sortid, id", "viewpage", viewpage, conn);
				if(al == null || al.Count == 0)
				{
					// With no cached rows the result is a DataTable without columns, not one with
					// the view-field schema.
					dt = new System.Data.DataTable();
				}
				else
				{
					System.Collections.ArrayList al2 = null;
					if(controls != null && controls.Length != 0)
					{
						foreach(string s in controls.Split(','))
						{
							if(al2 == null) al2 = new System.Collections.ArrayList();
							al2.Add(s);
						}
					}
					// Clone copies only the schema. Rows are then added from ItemArray, so the
					// result holds copies, not the cached rows themselves. Example: controls "3,5"
					// keeps only rows whose id text is "3" or "5" and that the user has rights to.
					dt = ((System.Data.DataRow)al[0]).Table.Clone();
					foreach(System.Data.DataRow dr in al)
					{
						if(al2 == null || al2.Contains(dr["id"].ToString()))
						{
							if(Rights.HasRights("sviewfields_rights", "viewfieldid", (int)dr["id"], user, conn))
							{
								dt.Rows.Add(dr.ItemArray);
							}
						}
					}
				}
			}
			else
			{
				bool open = conn == null;
				if(open)
				{
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}
				string safeControls = "";
				if(controls != null)
				{
					// Only entries that parse as integers reach the SQL. Example: "3, x,5" becomes
					// "3, 5".
					foreach(string s in controls.Split(','))
					{
						int n;
						if(int.TryParse(s.Trim(), out n))
							safeControls += (safeControls.Length != 0 ? ", " : "") + n;
					}
				}
				dt = Rights.Get(false, "viewfield", null, "sviewfields.viewpage = " + viewpage + (controls != null && controls.Length != 0 ? " AND sviewfields.id IN (" + safeControls + ")" : ""), "id", user, conn);
				if(open)
				{
					conn.Close();
					conn.Dispose();
				}
			}
			// Translation applies to the result of either path and reads user.Language, so it
			// needs a user.
			if(translate) Dictionary.TranslateNames(dt, user.Language);
			return dt;
		}

		public static System.Data.DataTable Get(int viewpage, DbConnection conn)
		{
			return Get(viewpage, false, null, conn);
		}

		/// <summary>
		/// If no row is passed, the query, text-type and template columns are read by id; if none
		/// is found, nothing is queued. Each non-zero query id is deleted through QueryBuilder.
		/// Relations, user relations, scripts whose action is Script.Vf2N(id), portlets, rights and
		/// finally the field row are then queued on ds, along with the template file. Nothing runs
		/// until the caller executes ds.
		/// </summary>
		public static void Delete(int id, System.Data.DataRow viewfield, bool deleteTemplates,
			MultipleDataSaver ds, DbConnection conn)
		{
			bool open = conn == null;
			if(open)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}
			if(viewfield == null)
			{
				System.Data.DataTable dt = Data.Get("SELECT query, query1, query2, query3, texttype, printtemplate FROM sviewfields WHERE id = " + id, conn);
				if(dt.Rows.Count != 0) viewfield = dt.Rows[0];
			}
			if(viewfield != null)
			{
				int i;
				if((i = Parser.ToInt32(viewfield["query"])) != 0)
					QueryBuilder.Delete(i, ds, conn);
				if((i = Parser.ToInt32(viewfield["query1"])) != 0)
					QueryBuilder.Delete(i, ds, conn);
				if((i = Parser.ToInt32(viewfield["query2"])) != 0)
					QueryBuilder.Delete(i, ds, conn);
				if((i = Parser.ToInt32(viewfield["query3"])) != 0)
					QueryBuilder.Delete(i, ds, conn);

				ds.Add("DELETE FROM srelations WHERE viewfield = " + id + " OR datagrid = " + id);
				ds.Add("DELETE FROM susers_relations WHERE viewfield = " + id + " OR datagrid = " + id);
				foreach(int scriptID in Rights.Ids("SELECT id FROM sngscript WHERE action = " + DravaTor.C.Script.Vf2N(id), conn))
				{
					Script2.Delete(scriptID, ds, conn);
				}
				ds.Add("DELETE FROM sportlets WHERE viewfield = " + id);
				ds.Add("DELETE FROM sviewfields_rights WHERE viewfieldid = " + id);
				ds.Add("DELETE FROM sviewfields WHERE id = " + id);
				// The template file is queued only when deleteTemplates is set, texttype is 2 and
				// printtemplate is not empty.
				if(deleteTemplates && Parser.ToInt32(viewfield["texttype"]) == 2 && viewfield["printtemplate"].ToString().Length != 0)
				{
					ds.AddFileToDelete(global::System.Config.RootPath + "Templates\\" + viewfield["printtemplate"]);
				}
			}
			if(open)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// Offers groups and users as choices and rejects entries outside that list.
		/// </summary>
		public static void FillRightsControl(MultiListBox mlb, DbConnection conn)
		{
			System.Data.DataTable dt = Rights.GroupsUsers(false, true, conn);
			mlb.SetAvailable(dt);
			mlb.AllowNonExistingItems = false;
			dt.Dispose();
			dt = null;
		}

		/// <summary>
		/// Non-administrators are limited by the rights join and Rights.UserCondition. DISTINCT
		/// collapses the repeated rows that join can produce per grid.
		/// </summary>
		public static System.Data.DataTable Relations(int viewfield, User user, DbConnection conn)
		{
			string sql = "SELECT DISTINCT srelations.datagrid AS id, sviewfields.name AS name, sviewfields.query AS query FROM srelations";
			sql += " INNER JOIN sviewfields ON srelations.datagrid = sviewfields.id";
			if(!user.AdministratorRights) sql += " INNER JOIN sviewfields_rights ON srelations.datagrid = sviewfields_rights.viewfieldid";
			sql += " WHERE srelations.viewfield = " + viewfield;
			if(!user.AdministratorRights) sql += Rights.UserCondition("sviewfields_rights", user);
			System.Data.DataTable dt = Data.Get(sql, conn);
			Dictionary.TranslateNames(dt, user.Language);
			return dt;
		}

		/// <summary>
		/// Lists the calendar fields of the given app other than this field; non-administrators get
		/// the same rights restriction.
		/// </summary>
		public static System.Data.DataTable Relations_Calendar(int viewfield, int app, User user, DbConnection conn)
		{
			string sql = "SELECT sviewfields.* FROM sviewfields";
			if(!user.AdministratorRights) sql += " INNER JOIN sviewfields_rights ON sviewfields.id = sviewfields_rights.viewfieldid";
			sql = sql + " WHERE NOT sviewfields.id = " + viewfield + " AND sviewfields.type = 'Calendar' AND sviewfields.viewpage IN (SELECT id FROM sviewpages WHERE app = " + app + ")";
			if(!user.AdministratorRights) sql += Rights.UserCondition("sviewfields_rights", user);
			System.Data.DataTable dt = Data.Get(sql, conn);
			DataSaverSynchro.DistinctEntries(dt);
			Dictionary.TranslateNames(dt, user.Language);
			return dt;
		}

		/// <summary>
		/// Returns the user's own saved related grids. If there are none, it inserts every relation
		/// the user may see into susers_relations, one insert per id, then re-runs the first query.
		/// Later calls therefore find the saved rows.
		/// </summary>
		public static System.Data.DataTable UserRelations(int viewfield, User user, DbConnection conn)
		{
			string sql = "SELECT susers_relations.datagrid AS id, sviewfields.name AS name, sviewfields.query AS query FROM susers_relations INNER JOIN sviewfields ON susers_relations.datagrid = sviewfields.id WHERE susers_relations.viewfield = " + viewfield + " AND susers_relations.userid = " + user.ID;
			System.Data.DataTable dt = Data.Get(sql, conn);
			if(dt.Rows.Count == 0)
			{
				string sql2 = "SELECT DISTINCT srelations.datagrid AS id FROM srelations";
				if(!user.AdministratorRights) sql2 += " INNER JOIN sviewfields_rights ON srelations.datagrid = sviewfields_rights.viewfieldid";
				sql2 += " WHERE srelations.viewfield = " + viewfield;
				if(!user.AdministratorRights) sql2 += Rights.UserCondition("sviewfields_rights", user);
				System.Collections.ArrayList ids = Rights.Ids(sql2, conn);
				if(ids.Count != 0)
				{
					DbCommand dbc = new DbCommand(conn);
					for(int i = 0; i < ids.Count; i++)
					{
						dbc.CommandText = "INSERT INTO susers_relations (userid, viewfield, datagrid) VALUES (" +
							user.ID + ", " + viewfield + ", " + ids[i] + ")";
						dbc.ExecuteNonQuery();
					}
					dbc.Dispose();
					dt = Data.Get(sql, conn);
				}
			}
			Dictionary.TranslateNames(dt, user.Language);
			return dt;
		}

		public static System.Collections.ArrayList UserRelations_Calendar(int id, User user, DbConnection conn)
		{
			return Rights.Ids("SELECT datagrid AS id FROM susers_relations WHERE viewfield = " + id + " AND userid = " + user.ID, conn);
		}

		/// <summary>
		/// Always opens and closes its own connection. The current list comes from UserRelations,
		/// which may seed rows first, and is compared with the requested ids as Rights.Ids strings.
		/// Equal lists return false without writing. Otherwise the user's rows are replaced inside
		/// a transaction, and true is returned whether it committed or rolled back.
		/// </summary>
		public static bool SaveUserRelations(int viewfield, System.Collections.ArrayList s, User user)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			System.Data.DataTable dt = UserRelations(viewfield, user, conn);
			string s2 = Rights.Ids(dt, "id");
			dt.Dispose();
			dt = null;
			if(s2 != Rights.Ids(s))
			{
				DbCommand dbc = new DbCommand(conn);
				dbc.Transaction = conn.BeginTransaction();
				try
				{
					dbc.CommandText = "DELETE FROM susers_relations WHERE viewfield = " + viewfield + " AND userid = " + user.ID;
					dbc.ExecuteNonQuery();
					for(int i = 0; i < s.Count; i++)
					{
						dbc.CommandText = "INSERT INTO susers_relations (userid, viewfield, datagrid) VALUES (" +
							user.ID + ", " + viewfield + ", " + s[i] + ")";
						dbc.ExecuteNonQuery();
					}
					dbc.Transaction.Commit();
				}
				catch
				{
					dbc.Transaction.Rollback();
				}
				dbc.Dispose();
				conn.Close();
				conn.Dispose();
				return true;
			}
			conn.Close();
			conn.Dispose();
			return false;
		}

		/// <summary>
		/// Same replace-and-compare as SaveUserRelations, but it neither seeds rows nor opens or
		/// closes the caller's connection.
		/// </summary>
		public static bool SaveUserRelations_Calendar(int id, System.Collections.ArrayList s, User user, DbConnection conn)
		{
			if(Rights.Ids(UserRelations_Calendar(id, user, conn)) != Rights.Ids(s))
			{
				DbCommand dbc = new DbCommand(conn);
				dbc.Transaction = conn.BeginTransaction();
				try
				{
					dbc.CommandText = "DELETE FROM susers_relations WHERE viewfield = " + id + " AND userid = " + user.ID;
					dbc.ExecuteNonQuery();
					for(int i = 0; i < s.Count; i++)
					{
						dbc.CommandText = "INSERT INTO susers_relations (viewfield, datagrid, userid) VALUES (" +
							id + ", " + s[i] + ", " + user.ID + ")";
						dbc.ExecuteNonQuery();
					}
					dbc.Transaction.Commit();
				}
				catch
				{
					dbc.Transaction.Rollback();
				}
				dbc.Dispose();
				return true;
			}
			return false;
		}

		public static void FillAdministration(int id, System.Web.UI.WebControls.DropDownList ddlLocation, User user, DbConnection conn)
		{
			// For an existing field, the dropdown lists the view pages of the current page's app
			// and category, marks pages flagged onlyforportlet with a dictionary suffix and
			// selects the current one. For a new field it holds only the current view page id from
			// the query string.
			if(id != 0)
			{
				ViewPageInfo vpi = new ViewPageInfo(QS.ViewPage, conn);
				System.Data.DataTable dt = ViewPageInfo.Get(vpi.App, vpi.Category, false, true, user, conn);
				foreach(System.Data.DataRow dr in dt.Rows)
				{
					if(Parser.ToBool(dr["onlyforportlet"]))
					{
						dr["name"] = user.Join(" ", dr["name"], "(" + user.Dictionary[741] + ")");
					}
				}
				Controls.ddl_Fill(ddlLocation, vpi.ID.ToString(), dt);
				dt.Dispose();
				dt = null;
			}
			else
			{
				ddlLocation.Items.Add(QS.ViewPage.ToString());
			}
		}

		public static void FillAdministration(int id, bool system, string type,
			System.Web.UI.HtmlControls.HtmlGenericControl lblNewType,
			System.Web.UI.WebControls.DropDownList ddlNewType, System.Web.UI.WebControls.Button btGoType,
			System.Web.UI.HtmlControls.HtmlTable table, int nRow,
			System.Web.UI.WebControls.Label lbl, User user)
		{
			lblNewType.InnerHtml = user.Dictionary[427];
			btGoType.Text = user.Dictionary[423];
			// Each type offers exactly one counterpart: Title and Tab, RichText and HTML, DataGrid
			// and Chart. Any other type offers nothing, which leaves the button disabled.
			if(type == "Title")
			{
				ddlNewType.Items.Add("Tab");
			}
			if(type == "Tab")
			{
				ddlNewType.Items.Add("Title");
			}
			else if(type == "RichText")
			{
				ddlNewType.Items.Add("HTML");
			}
			else if(type == "DataGrid")
			{
				ddlNewType.Items.Add("Chart");
			}
			else if(type == "Chart")
			{
				ddlNewType.Items.Add("DataGrid");
			}
			else if(type == "HTML")
			{
				ddlNewType.Items.Add("RichText");
			}
			// Enabled only for a saved, non-system field that has a counterpart.
			btGoType.Enabled = (id != 0 && !system && ddlNewType.Items.Count != 0);
			// The click script asks for confirmation, then shows table row nRow+1 and hides row
			// nRow. string.Format puts the dropdown's selected text, read on the client, in place
			// of a {0} placeholder in the script if one is present.
			Controls.bt_OnClick(btGoType, string.Format("if (this.disabled || !confirm2('" + Client.Text(user.Dictionary[426]) + "')) return false; " +
				Client.ID(table) + ".rows[" + (nRow+1) + "].style.display = ''; " +
				Client.ID(table) + ".rows[" + nRow + "].style.display = 'none';", "' + ddl_SelectedItem_Text(" + Client.ID(ddlNewType) + ") + '"));
		}

		/// <summary>
		/// Does nothing if no row exists for id. Otherwise it sets the new type, doubling quotes,
		/// and resets the columns the target type depends on. It then clears the caches with
		/// disableCacheForAWhile set.
		/// </summary>
		public static void Convert(int id, string type)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			ViewFieldInfo vfi = new ViewFieldInfo(id, conn);
			if(vfi.ID != 0)
			{
				MultipleDataSaver mds = new MultipleDataSaver();
				mds.Add("UPDATE sviewfields SET type = '" + (type == null ? null : type.Replace("'", "''")) + "' WHERE id = " + vfi.ID);
				switch(type)
				{
					case "DataGrid":
						mds.Add("UPDATE sviewfields SET width = NULL, height = NULL WHERE id = " + vfi.ID);
						break;
					case "Chart":
						mds.Add("UPDATE sviewfields SET palette = 'Pastel', font = 'Arial', size = 10 WHERE id = " + vfi.ID);
						break;
					case "Title":
						mds.Add("UPDATE sviewfields SET default_type = 1 WHERE id = " + vfi.ID);
						break;
					case "Tab":
						mds.Add("UPDATE sviewfields SET default_type = 0 WHERE id = " + vfi.ID);
						break;
				}
				mds.Execute(conn);
				ViewFieldInfo.ClearCache(true, conn);
			}
			conn.Close();
			conn.Dispose();
		}
	}

	/// <summary>
	/// RebuildRights creates the connection on the calling thread; the new thread opens it, uses it
	/// and disposes it. The overload taking a user stores that id before starting; the
	/// parameterless one uses the value already stored, 0 unless set.
	/// </summary>
	internal class ViewFieldInfo2
	{
		private DbConnection conn;

		public void RebuildRights(int user)
		{
			this.user = user;
			RebuildRights();
	}

		public void RebuildRights()
		{
			conn = new DbConnection(Conn.ConnectionString);
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(RebuildRights_Execute));
			t.Start();
		}

		private int user = 0;

		private void RebuildRights_Execute()
		{
			DbCommand dbc = null;
			try
			{
			conn.Open();
			dbc = new DbCommand(conn);
			// The rights view is created first, because the query below joins
			// sviewfields_rights_view.
			Rights.CreateView("viewfield", dbc);
			// The left join keeps only portlets whose user and view-field pair has no row in the
			// rights view. The user condition further limits which portlets are considered, and
			// each match is deleted by its own command.
			foreach(int id in Rights.Ids("SELECT t.id FROM sportlets t LEFT JOIN sviewfields_rights_view r ON t.userid = r.userid AND t.viewfield = r.id WHERE r.id IS NULL" + Rights.IncludeUser_ExcludeAdmins(user, dbc.Connection), dbc.Connection))
			{
				dbc.CommandText = "DELETE FROM sportlets WHERE id = " + id;
				dbc.ExecuteNonQuery();
			}
			}
			catch
			{
				// a failed cleanup run is dropped so that it does not end the process
			}
			finally
			{
			// An exception raised before the command exists leaves dbc null, hence the check.
			if (dbc != null)
				dbc.Dispose();
			conn.Close();
			conn.Dispose();
			}
		}
	}
}
