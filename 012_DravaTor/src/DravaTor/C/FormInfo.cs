/*
 * Holds the settings of one form, read from a row of the stables table, and writes them back.
 * Every constructor goes through Init, which takes the row from FromCache and copies each column
 * into a field. Save first runs renames queued by SetNewDbName, then writes all fields through a
 * DataSaver. It then creates the table for a new form, or rebuilds the PID index when indexpid
 * differs from the value loaded into indexpid2. Static helpers check modify rights, list an app's
 * forms, propose a new table name, queue a form's full deletion and turn truncation errors into
 * readable messages.
 */
using System;
using DravaTor;
using System.Collections;
using System.Data;

namespace DravaTor.C
{
	/// <summary>
	/// Informations about form saved in cache
	/// Stores informations about collumns too
	///	Nova cache: FormsCache
	///	Stare namespace: FormInfo
	/// </summary>
	public class FormInfo
    {
        /// <summary>
        /// The form of the query string (QS.Form).
        /// </summary>
        public static int QS { get { return C.QS.Form; } }

        /// <summary>
        /// A JavaScript statement that clears the ASP.NET client-side validation flag, so a click
        /// handler can skip page validation.
        /// </summary>
        public const String OnClick_MissValidation = "Page_ValidationActive = false;";
        
        #region const
        /// <summary>
        /// Values for SaveAndNewType; UserDefined is also the texttype filter used by nfi_dbnames.
        /// </summary>
        public const int SaveAndNewType_Default = 0;
        public const int SaveAndNewType_UserDefined = 1;
        #endregion

        #region Properties

        private int id; 
		/// <summary>
		/// ID of the form
		/// </summary> 
		public int ID
		{ 
			get { return id; }
		}

		private int app; 
		/// <summary>
		/// ID of app
		/// </summary> 
		public int App 
		{ 
			get { return app; } set { app = value; }
		}

		private bool system; 
		/// <summary>
		/// True if the form is the system form
		/// </summary> 
		public bool System 
		{ 
			get { return system; }
			set { system = value; }
		}
        
		/// <summary>
		/// Not exposed as a property: it is loaded in Init and written back by Save, and new forms
		/// get 1000.
		/// </summary>
		private int sortid = 1000; 

		private string name = ""; 
		/// <summary>
		/// Name of the form in the default language
		/// </summary> 
		public string Name 
		{ 
			get { return name; }
			set { name = value; }
		}

		private string dbname; 
		/// <summary>
		/// Database name of this form
		/// </summary> 
		public string DbName 
		{ 
			get { return dbname; }
			set { dbname = value; }
		}

		/// <summary>
		/// Current PID index setting; Save compares it with indexpid2 to decide how the index
		/// changes.
		/// </summary>
		private int indexpid = 0;

        /// <summary>
        /// ID of the indexpid
        /// </summary>
		public int IndexPID 
		{ 
			get { return indexpid; }
			set { indexpid = value; }
		}

        /// <summary>
        /// Collects the rename commands made by SetNewDbName; they run at the start of Save on the
        /// same command.
        /// </summary>
        MultipleDataSaver onsave;

        /// <summary>
        /// Renames the table of this form; the commands are executed on Save
        /// </summary>
        public void SetNewDbName(String value, DbConnection conn)
        {
            if (onsave == null) onsave = new MultipleDataSaver();
            // dbname is passed by ref so Rename can replace the field. The rename commands go into
            // onsave and are not run until Save.
            DbForm.Rename(id, ref dbname, value, indexpid2, conn, onsave);    
        }

        /// <summary>
        /// Snapshot of indexpid taken in Init, left unchanged by the IndexPID setter, so it still
        /// holds the stored value when Save runs.
        /// </summary>
        private int indexpid2 = 0; 
		/// <summary>
		/// If true form history is disabled
		/// </summary> 
		public bool DenyHistory 
		{ 
			get { return denyhistory; }
			set { denyhistory = value; }
		}

		private bool denyhistory = false; 
		/// <summary>
		/// If true context new record is started automatically after save
		/// </summary> 
		public bool SaveAndNew 
		{ 
			get { return nr; }
			set { nr = value; }
		}

		private bool nr = false; 
		/// <summary>
		/// If true save and continue editing is performed instead save and close (if SaveAndNew == false)
		/// </summary> 
		public bool SaveAndContinueEditing 
		{ 
			get { return saveonly; }
			set { saveonly = value; }
		}

		private bool saveonly = false;
		/// <summary>
		/// JavaScript of the form
		/// </summary> 
		public string JavaScript 
		{ 
			get { return js; }
			set { js = value; }
		}

		private string js = ""; 

		/// <summary>
		/// JavaScript for the BACK button of the form
		/// </summary> 
		public string JavaScript_Back 
		{ 
			get { return js_back; }
			set { js_back = value; }
		}

		private string js_back = "";

		/// <summary>
		/// JavaScript for the DELETE button of the form
		/// </summary> 
		public string JavaScript_Delete 
		{ 
			get { return js_delete; }
			set { js_delete = value; }
		}
 
		#region DenyDelete

		private bool denyOnAfterOpen = false; 
		public bool DenyOnAfterOpen 
		{ 
			get {return denyOnAfterOpen; }
            set { denyOnAfterOpen = value; }
		}
		private bool denyOnBeforeSave = false; 
		public bool DenyOnBeforeSave 
		{ 
			get {return denyOnBeforeSave; }
            set { denyOnBeforeSave = value; }
		}
		private bool denyOnAfterSave = false; 
		public bool DenyOnAfterSave 
		{ 
			get {return denyOnAfterSave; }
            set { denyOnAfterSave = value; }
		}
		private bool denyOnBeforeOpen = false; 
		public bool DenyOnBeforeOpen 
		{ 
			get {return denyOnBeforeOpen; }
            set { denyOnBeforeOpen = value; }
		}
		private bool denyOnBeforeDelete = false; 
		public bool DenyOnBeforeDelete 
		{ 
			get {return denyOnBeforeDelete; }
            set { denyOnBeforeDelete = value; }
		}
		private bool denyOnAfterDelete = false; 
		public bool DenyOnAfterDelete 
		{ 
			get {return denyOnAfterDelete; }
            set { denyOnAfterDelete = value; }
		}
		#endregion

        /// <summary>
        /// If true, the Save button is hidden, it is possible to use button.Save
        /// </summary>
        public bool HideSave
        {
            get { return hidesave; }
            set { hidesave = value; }
        }
        private bool hidesave = false;

        /// <summary>
        /// If true, the Delete button is hidden, it is possible to use button.Delete
        /// </summary>
        public bool HideDelete
        {
            get { return hidedelete; }
            set { hidedelete = value; }
        }
        private bool hidedelete = false;

        /// <summary>
        /// If true, the Back button is hidden, it is possible to use button.Back
        /// </summary>
        public bool HideBack
        {
            get { return hideback; }
            set { hideback = value; }
        }
        private bool hideback = false;

		private bool view; 
		/// <summary>
		/// If true view is used instead of table
		/// </summary> 
		public bool View 
		{ 
			get { return view; }
			set { view = value; }
		}

		private bool allowdelete; 
		/// <summary>
		/// If true the delete button is shown on the save form
		/// </summary> 
		public bool AllowDelete 
		{ 
			get { return allowdelete; }
			set { allowdelete = value; }
		}
		
		private bool disableJavaScript; 
		/// <summary>
		/// If true JavaScript is disabled on the form
		/// </summary> 
		public bool DisableJavaScript
		{ 
			get { return disableJavaScript; }
			set { disableJavaScript = value; }
		}

		private string nrtext = ""; 
		/// <summary>
		/// Text on the info about the record on the middle page after saving the record
		/// </summary> 
		public string SaveAndNewText 
		{ 
			get { return nrtext; }
			set { nrtext = value; }
		}

		private int nrtype = 0; 
		/// <summary>
		/// Default / UserDefined text (SaveAndNewType_Default, SaveAndNewType_UserDefined)
		/// </summary> 
		public int SaveAndNewType 
		{ 
			get { return nrtype; }
			set { nrtype = value; }
		}
        
        #endregion

        bool allowModify_Loaded;
        bool allowModify;

        /// <summary>
        /// If the AllowModify are not loaded, it will be obtained from the database.
        /// Use LoadAllowModify for load the property.
        /// </summary>
        public bool AllowModify
        {
            get
            {
                // Id 0 is a form not yet saved or not found, which anyone may modify.
                if (id == 0) return true;
                // The answer is computed once per instance: administrators get true without a
                // query, others through LoadAllowModify.
                if (!allowModify_Loaded)
                {
                    User user = DravaTor.C.User.Current;
                    if (user.AdministratorRights)
                        allowModify = allowModify_Loaded = true;
                    else
                    {
                        // Uses a short-lived connection of its own, because the getter has no
                        // caller connection.
                        DbConnection conn = new DbConnection(Conn.ConnectionString);
                        conn.Open();
                        LoadAllowModify(user, conn);
                        conn.Close();
                        conn.Dispose();
                    }
                }
                return allowModify;
            }
        }

        AppInfo ai;

        /// <summary>
        /// Load AppInfo for the App of this table (if necessary)
        /// </summary>
        public AppInfo AppInfo
        {
            get
            {
                // Loaded lazily with a null connection, unless the constructor already built it
                // with one.
                if (ai == null) ai = new AppInfo(app, null);
                return ai;
            }
        }

        /// <summary>
        /// Loads AllowModify for this form
        /// </summary>
        public void LoadAllowModify(User user, DbConnection conn)
        {
            allowModify = LoadAllowModify(id, user, conn);
            allowModify_Loaded = true;
        }

        /// <summary>
        /// Loads AllowModify for administrators or users.Id
        /// </summary>
        public static bool LoadAllowModify(int form, User user, DbConnection conn)
        {
            // A non-admin may modify the form only if the stables_rights_modify view, filtered by
            // the form and Rights.UserCondition, has at least one row.
            if (form == 0 || user.AdministratorRights) return true;
            DataView vw = Cache.DataView
                ("stables_rights_modify", 0, "", "id", 
                "*", "form = " + form + Rights.UserCondition("", user), conn);
            bool r = vw.Count != 0;
            vw.Dispose();
            vw = null;
            return r;
		}

        /// <summary>
        /// UNSAFE, use LoadAllowModify(int id, User user, DbConnection conn) instead
        /// </summary>
        public static ArrayList LoadRights(int id, DbConnection conn)
        {
            // Id 0 yields Rights.Default instead of a lookup.
            if (id != 0)
                return Rights.Load("stables_rights_modify", "form", id, conn);
            else
                return Rights.Default;
        }

        public FormInfo(int id, DbConnection conn)
        {
            Init(id, null, false, conn);
        }                  

        public FormInfo(string dbname, DbConnection conn)
        {
            Init(0, dbname, false, conn);
        }

        /// <summary>
        /// Loads AppInfo too
        /// </summary>
        public FormInfo(int id, bool loadAppInfo, DbConnection conn)
        {
            Init(id, null, loadAppInfo, conn);
        }

        private void Init(int id, string dbname, bool loadAppInfo, DbConnection conn)
        {
            // When no row is found, every field keeps its default and ID stays 0; callers such as
            // nfi_dbnames test ID != 0 for this.
            DataRow row = FromCache(id, dbname, conn);
            if (row != null)
            {
                this.id = (int)row["id"];
                this.system = Parser.ToBool(row["system"]);
                this.app = Parser.ToInt32(row["app"]);
                this.sortid = Parser.ToInt32(row["sortid"]);
                this.name = row["name"].ToString();
                this.dbname = row["dbname"].ToString();
                // Both fields get the stored value, so Save sees no index change unless IndexPID
                // is set later.
                this.indexpid = this.indexpid2 = Parser.ToInt32(row["indexpid"]);
                this.denyhistory = Parser.ToBool(row["denyhistory"]);
                this.nr = Parser.ToBool(row["newrecord"]);
                this.nrtype = Parser.ToInt32(row["nrtype"]);
                this.nrtext = row["nrtext"].ToString();
                this.saveonly = Parser.ToBool(row["saveonly"]);
                this.js = row["javascript"].ToString();
                this.js_back = row["javascript_back"].ToString();
                this.js_delete = row["javascript_delete"].ToString();

                // The database column denyonafterload feeds the DenyOnAfterOpen property.
                this.denyOnAfterOpen = Parser.ToBool(row["denyonafterload"]);
                this.denyOnBeforeSave = Parser.ToBool(row["denyonbeforesave"]);
                this.denyOnAfterSave = Parser.ToBool(row["denyonaftersave"]);
                this.denyOnBeforeOpen = Parser.ToBool(row["denyonbeforeopen"]);
                this.denyOnBeforeDelete = Parser.ToBool(row["denyonbeforedelete"]);
                this.denyOnAfterDelete = Parser.ToBool(row["denyonafterdelete"]);

                this.hidesave = Parser.ToBool(row["hidesave"]);
                this.hidedelete = Parser.ToBool(row["hidedelete"]);
                this.hideback = Parser.ToBool(row["hideback"]);
                this.allowdelete = Parser.ToBool(row["allowdelete"]);

                this.view = Parser.ToBool(row["useview"]);
                this.disableJavaScript = Parser.ToBool(row["disablejavascript"]);
            }

            if (loadAppInfo)
            {
                ai = new AppInfo(app, conn);
            }
        }

        /// <summary>
        /// Gets the row of the form by ID or by database name (from the cache if it is used).
        /// Returns null if the form was not found.
        /// </summary>
        public static DataRow FromCache(int id, string dbname, DbConnection conn)
        {
            // Neither key given means nothing to find. With only an id, the cached row is read
            // directly on the next line.
            if (id == 0 && dbname == null) return null;

            // ID is known
            if (dbname == null) return Cache.DataRow("stables", 0, "", "sortid, name", id, conn);
            
            // name is known
            if (!Cache.UseCache("stables", 0, conn))
            {
                // When no connection is given, one is opened and closed here; a caller's
                // connection is left open.
                bool needcloseconnection = conn == null;
                if (needcloseconnection)
                {
                    conn = new DbConnection(Conn.ConnectionString);
                    conn.Open();
                }
                // dbname is quoted through ParserSql.ToString, and the first matching row is
                // returned.
                DataTable tb = Data.Get("SELECT * FROM stables WHERE dbname = " + ParserSql.ToString(dbname), conn);
                if (needcloseconnection)
                {
                    conn.Close();
                    conn.Dispose();
                }
                if (tb.Rows.Count != 0)
                    return tb.Rows[0];
                else
                    return null;
            }
            else
            {
                // With caching on, the whole cached table is scanned and dbname is compared as an
                // exact, case-sensitive string.
                DataTable tb = Cache.DataTable("stables", 0, "", "sortid, name", conn);
                foreach (DataRow row in tb.Rows)
                {
                    if (row["dbname"].ToString() == dbname) return row;
                }
                return null;
            }
        }


		/// <summary>
		/// Clears the entire cache
		/// </summary> 
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
        {
            // Both caches are cleared because AllowModify reads the rights cache and Init reads
            // the forms cache.
            Cache.Clear("stables", 0, disableCacheForAWhile, conn);
            Cache.Clear("stables_rights_modify", 0, disableCacheForAWhile, conn);
        }

        /// <summary>
        /// Gets the forms of the app with translated names
        /// </summary>
        public static DataTable Get(int app, string language, DbConnection conn)
        {
            DataTable tb;
            if (Cache.UseCache("stables", 0, conn))
            {
                // Rows are copied into a clone of their table, so translating names below changes
                // copies, not cached rows. With no rows, an empty table without columns is
                // returned.
                ArrayList rws = Cache.ArrayList("stables", 0, "", "sortid, name", "app", app, conn);
                if (rws == null || rws.Count == 0)
                    tb = new DataTable();
                else
                {
                    tb = ((DataRow)rws[0]).Table.Clone();
                    foreach (DataRow rw in rws) tb.Rows.Add(rw.ItemArray);
                }

            }
            else
            {
                bool needcloseconnection = conn == null;
                if (needcloseconnection)
                {
                    conn = new DbConnection(Conn.ConnectionString);
                    conn.Open();
                }
                tb = Data.Get("SELECT * FROM stables WHERE app = " + app + " ORDER BY sortid, name", conn);
                if (needcloseconnection)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            // Both paths end here, so names are translated to the given language whatever the
            // source.
            Dictionary.TranslateNames(tb, language);
            return tb;
        }

		/// <summary>
		/// Saves form into the database
		/// Actualises the tables in database
		/// </summary> 
        public int Save(ArrayList rights, string language, DbCommand cmd)
        {
            // Queued renames run first, so the table already has its new name when the stables row
            // is written.
            if (onsave != null) onsave.Execute(cmd);

            bool uniquenameused = false; // if the table was not exist before, create it
            // Captured before ds.Execute, which replaces id with the saved row's id.
            bool isnew = id == 0;

            DataSaver ds = new DataSaver("stables", id, cmd);

            ds.Add("system", this.system.ToString());
            ds.Add("app", app);
            ds.Add("sortid", sortid);
            ds.Add("name", name);
            // No dbname yet: a unique one is derived from the name translated into language, and
            // the table is created after the row is saved.
            if (dbname == null)
            {
                uniquenameused = true;
                dbname = DbForm.UniqueName(DravaTorDictionary.Translate(name, language), false, cmd);
                ds.Add("dbname", dbname);
            }
            else ds.Add("dbname", dbname);
            ds.Add("indexpid", indexpid);

            ds.Add("denyhistory", denyhistory.ToString());
            ds.Add("newrecord", nr.ToString());
            ds.Add("nrtype", nrtype);
            ds.Add("nrtext", nrtext);

            ds.Add("saveonly", saveonly.ToString());

            ds.Add("javascript", js);
            ds.Add("javascript_back", js_back);
            ds.Add("javascript_delete", js_delete);

            ds.Add("denyonafterload", denyOnAfterOpen.ToString());
            ds.Add("denyonbeforesave", denyOnBeforeSave.ToString());
            ds.Add("denyonaftersave", denyOnAfterSave.ToString());
            ds.Add("denyonbeforeopen", denyOnBeforeOpen.ToString());
            ds.Add("denyonbeforedelete", denyOnBeforeDelete.ToString());
            ds.Add("denyonafterdelete", denyOnAfterDelete.ToString());

            ds.Add("hidesave", hidesave.ToString());
            ds.Add("hidedelete", hidedelete.ToString());
            ds.Add("hideback", hideback.ToString());
            ds.Add("allowdelete", allowdelete.ToString());
            ds.Add("useview", view.ToString());
            ds.Add("disablejavascript", disableJavaScript.ToString());
          
            // After this, id holds the row's id, which for a new form is the newly assigned one.
            id = ds.Execute();

            if (uniquenameused)
                Create(id, dbname, indexpid, 0, 0, cmd);
            else if (!isnew)
            {
                // Index changes, comparing loaded indexpid2 with current indexpid. 5 to 0 deletes
                // the index, 0 to 7 creates one, 5 to 7 deletes and recreates it in one batch.
                // Equal values leave it alone.
                if (indexpid2 != 0 && indexpid == 0)
                {
                    MultipleDataSaver m = new MultipleDataSaver();
                    DbForm.DeleteIndex_PID(id, dbname, cmd.Driver, m);
                    m.Execute(cmd);
                }
                else if (indexpid2 == 0 && indexpid != 0)
                {
                    MultipleDataSaver m = new MultipleDataSaver();
                    DbForm.CreateIndex_PID(id, dbname, indexpid, cmd.Driver, m);
                    m.Execute(cmd);
                }
                else if (indexpid != 0 && indexpid2 != indexpid)
                {
                    MultipleDataSaver m = new MultipleDataSaver();
                    DbForm.DeleteIndex_PID(id, dbname, cmd.Driver, m);
                    DbForm.CreateIndex_PID(id, dbname, indexpid, cmd.Driver, m);
                    m.Execute(cmd);
                }
            }
            // Passing null for rights leaves the form's saved rights unchanged.
            if (rights != null)
                Rights.Save_Form(id, rights, cmd);
           
            return id;
        }

        /// <summary>
        /// Lists the table names of forms referenced by user-defined-text Button columns of form
        /// id. The referenced form id is read from the column's def value; a def of 0 and forms
        /// that are not found are skipped.
        /// </summary>
        public static ArrayList nfi_dbnames(int id, DbConnection conn)
        {
            ArrayList names = new ArrayList();
            DataView vw = Cache.DataView("scolumns", 2, "type = 'Button' AND texttype = " + FormInfo.SaveAndNewType_UserDefined, "id",
                "id, form, def", "form = " + id, conn);
            int def;
            FormInfo fo;
            foreach (DataRowView row in vw)
            {
                def = Parser.ToInt32(row["def"]);
                if (def != 0)
                {
                    fo = new FormInfo(def, conn);
                    if (fo.ID != 0)
                        names.Add(fo.DbName);
                }
            }
            vw.Dispose();
            vw = null;

            return names;
        }
        
        /// <summary>
        /// Returns a proposed new table name when the current one no longer matches the form's
        /// translated name, otherwise null. Only system forms whose app group has Portal == 1 are
        /// never checked.
        /// </summary>
        public static String GetNewDbName(int id, User user, DbConnection conn)
        {
            if (id == 0) return null;
            bool needclose = conn == null;
            if (needclose)
            {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }
            string newdbname = null;
            FormInfo fi = new FormInfo(id, true, conn);
            if (!fi.system || fi.AppInfo.AppGroupInfo.Portal != 1)
            {
                string name = user.Translate(fi.Name);
                string str = DravaTor.DbName.Truncate_Form(DravaTor.DbName.Create(name, true), conn.Driver);
                // str is the plain name derived from the translation; if the table already has
                // exactly that name, nothing is proposed.
                if (fi.DbName != str)
                {
                    DbCommand cmd = new DbCommand(conn);
                    newdbname = DbForm.UniqueName(name, false, cmd);
                    cmd.Dispose();
                    // UniqueName may hand back the current name, in which case there is nothing to
                    // rename.
                    if (newdbname == fi.DbName)
                        newdbname = null;
                    else
                        if (fi.DbName.StartsWith(str) && newdbname.StartsWith(str))
                            try
                            {
                                // Both names share the base, so their numeric suffixes are
                                // compared. Example: base "orders", current "orders2", proposal
                                // "orders3" gives 3 > 2, so no rename. A suffix that does not
                                // parse throws, and the catch keeps the proposal.
                                if (int.Parse(newdbname.Substring(str.Length)) > int.Parse(fi.DbName.Substring(str.Length)))
                                    newdbname = null;
                            }
                            catch { }
                }
            }


            if (needclose)
            {
                conn.Close();
                conn.Dispose();
            }
            return newdbname;
        }

		/// <summary>
		/// It creates the table of this form (internal use only)
		/// </summary> 
		public static void Create(int id, string dbname, int indexpid, int maxgen, int maxgen2, DbCommand cmd)
        {
            // Builds a DbForm with no column list for this table and runs its create commands on
            // cmd.
            new DbForm(id, dbname, (ArrayList)null, indexpid, cmd.Connection).Create(maxgen, maxgen2).Execute(cmd);
        }

        /// <summary>
        /// Nearly all deletions are queued into ds rather than run. Only lookups of names, ids and
        /// file paths run now on conn, which is opened and closed here when null.
        /// </summary>
        public static void Delete(int id, string dbname, int indexpid, bool deleteTemplates, MultipleDataSaver ds, DravaTor.C.User user, DbConnection conn)
        {
            bool needclose = conn == null;
            if (needclose)
            {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }

            // When dbname is unknown it is looked up by id; if that gives an empty string, nothing
            // is queued.
            if (dbname == null)
                dbname = Data.ExecuteScalar("SELECT dbname FROM stables WHERE id = " + id, conn);

            if (dbname.Length != 0)
            {
                // Delete files
                DataTable tb = Data.Get("SELECT id, type, dbname, valuesquery, query, helpquery, filterquery, texttype, printtemplate FROM scolumns WHERE form = " + id, conn);
                String root = global::System.Config.RootPath;
                foreach (DataRow row in tb.Rows)
                {
                    // For attachment columns, the sfiles rows referenced from both the main and
                    // the _history table are deleted, and their file paths are queued for removal.
                    if (NgType.IsAttachment(row["type"].ToString()))
                    {
                        ds.Add(
                            "DELETE FROM sfiles WHERE id IN (SELECT " + row["dbname"] + " FROM " + dbname + " WHERE " + row["dbname"] + " > 0)");
                        ds.Add(
                            "DELETE FROM sfiles WHERE id IN (SELECT " + row["dbname"] + " FROM " + dbname + "_history WHERE " + row["dbname"] + " > 0)");
                        DataTable tb1 = Data.Get(
                            "SELECT " + row["dbname"] + " FROM " + dbname + " WHERE " + row["dbname"] + " > 0", conn);
                        DataTable tb2 = Data.Get(
                            "SELECT " + row["dbname"] + " FROM " + dbname + "_history WHERE " + row["dbname"] + " > 0", conn);
                        foreach (DataRow r in tb1.Rows)
                        {
                            ds.AddFileToDelete(DravaTor.C.Attachment.FilePath((int)r[0], root, conn));
                        }
                        foreach (DataRow r in tb2.Rows)
                        {
                            ds.AddFileToDelete(DravaTor.C.Attachment.FilePath((int)r[0], root, conn));
                        }
                        tb1.Dispose(); tb1 = null;
                        tb2.Dispose(); tb2 = null;
                    }
                }

                // Views
                ds.Add("UPDATE sviewpages SET form = 0 WHERE form = " + id);
                // References from view pages and buttons are reset to 0 rather than deleted, so
                // those items survive without a target form.
                ds.Add("UPDATE sviewfields SET form = 0 WHERE type = 'Button' AND form = " + id);
                // Button columns keep their target form id in def, which holds text, so the id is
                // matched with LIKE.
                ds.Add("UPDATE scolumns SET def = '0' WHERE type = 'Button' AND def LIKE '" + id + "'");

                // Delete query builders
                ArrayList qbids = Rights.Ids("SELECT id FROM squerybuilder WHERE form = " + id, conn);
                // Query builders owned by the form are deleted; those that only point to it
                // through form2 are unlinked on the next line.
                foreach (int qbid in qbids)
                {
                    QueryBuilder.Delete(qbid, ds, conn);
                }
                ds.Add("UPDATE squerybuilder SET form2 = 0 WHERE form2 = " + id);

                // Delete Grids
                if (qbids.Count != 0)
                {
                    // View grids and grid columns built on the deleted query builders are deleted
                    // too.
                    string qids = Rights.Ids(qbids);
                    DataTable tbv = Data.Get("SELECT id, query, query1, query2, query3, texttype, printtemplate FROM " +
                                 "sviewfields WHERE (type = 'History' OR type = 'DataGrid' OR type = 'Calendar' OR type = 'TimeTable' OR type = 'Planner' OR type = 'Chart' OR type = 'Tree') AND query IN (" + qids + ")", conn);
                    foreach (DataRow row in tbv.Rows)
                        ViewFieldInfo.Delete((int)row["id"], row, deleteTemplates, ds, conn);
                    tbv.Dispose(); tbv = null;

                    DataTable tbc = Data.Get("SELECT id, type, dbname, valuesquery, query, helpquery, filterquery, texttype, printtemplate FROM " +
                                 "scolumns WHERE (type = 'DataGrid' OR type = 'LiteDataGrid') AND query IN (" + qids + ")", conn);
                    foreach (DataRow row in tbc.Rows)
                        ColumnInfo.Delete((int)row["id"], row, ds, deleteTemplates, false, user, conn);
                    tbc.Dispose(); tbc = null;
                }

                // Delete others
                foreach (int linkid in Rights.Ids("SELECT id FROM slinks WHERE form = " + id, conn))
                {
                    Links.Delete(linkid, ds);
                }

                Export.Delete(id, Export.Type.Form, ds, conn);

                foreach (int scriptid in Rights.Ids("SELECT id FROM sngscript WHERE form = " + id, conn))
                {
                    Script2.Delete(scriptid, ds, conn);
                }

                // Delete columns
                foreach (DataRow row in tb.Rows)
                    ColumnInfo.Delete((int)row["id"], row, ds, deleteTemplates, false, user, conn);
                tb.Dispose(); tb = null;
                
                ds.Add("DELETE FROM susers_tables WHERE form = " + id);
                ds.Add("DELETE FROM stables_rights_modify WHERE form = " + id);

                // The stables row and then the table itself are deleted last in the queue, after
                // everything that references them.
                ds.Add("DELETE FROM stables WHERE id = " + id);
                DbForm.Delete(id, dbname, indexpid, false, conn.Driver, ds);
            }

            if (needclose)
            {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Returns the ID of 'susers'
        /// </summary>
        public static int User(DbCommand cmd)
        {
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'susers'";
            return cmd.ExecuteScalar2();
        }

        /// <summary>
        /// Returns the ID of 'susergroups'
        /// </summary>
        public static int UserGroup(DbCommand cmd)
        {
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'susergroups'";
            return cmd.ExecuteScalar2();
        }

        /// <summary>
        /// On error String or binary data would be truncated throws more legible exception
        /// </summary>
        public static void AnalyzeMaxLengthError(Exception ex, int form, string dbname, DataTable data, User user, DbConnection conn2, bool fullpath)
        {
            // Messages that are not one of the two truncation errors are ignored, and the method
            // returns at once.
            if (!ex.Message.StartsWith("String or binary data would be truncated.") &&
                !ex.Message.StartsWith("arithmetic exception, numeric overflow, or string truncation")) return;

            DataView vw = Cache.DataView("scolumns", 0, "", "sortid, id", "*", "form = " + form, conn2);

            string type, check;
            int max;
            foreach (DataColumn col in data.Columns)
            {
                // System columns are skipped; for the others, the first column with no form
                // definition ends the loop.
                if (DravaTor.DbName.System(col.ColumnName)) continue;
                vw.RowFilter = "form = " + form + " AND dbname = " + ParserSql.ToString(col.ColumnName.ToLower());
                if (vw.Count == 0) break;
                type = vw[0]["type"].ToString();
                check = vw[0]["validation"].ToString();
                if ((type == "TextBox" && (check == "String" || check == "Time" || check == "eMail" || check == "URL")) ||
                    (type == "ComboBox" || type == "ListBox" || type == "Radio" || type == "CheckBox"))
                {
                    // Time text boxes allow at most 6 characters; example: "12:30:00" has length 8
                    // > 6 and raises the message.
                    max = type == "TextBox" && check == "Time" ? 6 : Parser.ToInt32(vw[0]["maxlength"]);
                    // Only the first data row is checked. The message from dictionary entry 556
                    // receives the value, the column name (prefixed with dbname when fullpath) and
                    // the limit.
                    if (data.Rows[0][col.ColumnName].ToString().Length > max)
                        throw new Exception(String.Format(user.Dictionary[556],
                              data.Rows[0][col.ColumnName].ToString(),
                              (fullpath  ? dbname + "." : "") + vw[0]["name"], max));
                }
            }
            vw.Dispose();
            vw = null;

            // write log
            System.Text.StringBuilder st = new System.Text.StringBuilder();
            // The log is only written when no column check threw; the method then returns
            // normally.
            st.Append("DataSaver (" + dbname + ") ERROR");
            foreach (DataColumn col in data.Columns) st.Append("\r\n" + col.ColumnName + ": " + data.Rows[0][col.ColumnName]);
            C.Log.WriteToLogsDirectory("System", st.ToString());
        }

        /// <summary>
        /// Backing field of JavaScript_Delete.
        /// </summary>
        private string js_delete = "";
    }
}
