/*
 * Cleans up per-user column preference rows in the background and caches column descriptions for
 * reuse. RebuildRights optionally stores a user id, creates a connection and starts a thread
 * running RebuildRights_Execute. That worker builds a rights view, then deletes rows from
 * susers_vfc and susers_portletcolumns that have no matching right or whose column is hidden, and
 * finally closes the connection. ColumnInfoCollection lazily builds ColumnInfo objects on the
 * caller's connection and keeps one instance per key.
 */
using System;
using System.Collections;
using System.Threading;

namespace DravaTor.C
{
    /// <summary>
    ///	LEGACY! ONLY FOR COMPATIBILITY!!!
    /// Nove columny PortalColumns a FormColumns su uz v cache
    ///	Stare namespace: ColumsInfoCache
    ///	</summary>
    internal class ColumnInfo2
    {
        #region RebuildRights

            /// <summary>
            /// Kept between calls, so the parameterless overload reuses whatever user was last set;
            /// 0 until then.
            /// </summary>
            private int user = 0;
            public void RebuildRights(int user)
            {
                this.user = user;
                RebuildRights();
            }

            /// <summary>
            /// Created on the calling thread, then opened, closed and disposed by the worker thread
            /// in its finally block.
            /// </summary>
            private DbConnection conn;
            public void RebuildRights()
            {
                conn = new DbConnection(Conn.ConnectionString);

                // The thread is not joined, so both overloads return before any row is deleted.
                Thread th = new Thread(new ThreadStart(RebuildRights_Execute));
		        th.Start();
	        }
	        
            private void RebuildRights_Execute()
            {
                DbCommand cmd = null;
                try
                {
                conn.Open();
                // qu is a SQL fragment appended to every SELECT below, narrowing the cleanup to
                // the chosen user's rows.
                string qu = Rights.IncludeUser_ExcludeAdmins(user, conn); 

                cmd = new DbCommand(conn);
                // The view must exist before the next two queries, which LEFT JOIN against
                // scolumns_rights_view.
                Rights.CreateView("column", cmd);
                
                // LEFT JOIN with r.id IS NULL keeps only preference rows that have no right for
                // that user and column. Column ids 1 and 2 are always left alone.
                foreach(int id in Rights.Ids("SELECT t.id FROM susers_vfc t LEFT JOIN scolumns_rights_view r ON t.userid = r.userid AND t.columnid = r.id WHERE r.id IS NULL AND NOT t.columnid = 1 AND NOT t.columnid = 2" + qu, conn)) 
                {
                    cmd.CommandText = "DELETE FROM susers_vfc WHERE id = " + id;
                    cmd.ExecuteNonQuery();
                }
                foreach(int id in Rights.Ids("SELECT t.id FROM susers_portletcolumns t LEFT JOIN scolumns_rights_view r ON t.userid = r.userid AND t.columnid = r.id WHERE r.id IS NULL AND NOT t.columnid = 1 AND NOT t.columnid = 2" + qu, conn)) 
                {
                    cmd.CommandText = "DELETE FROM susers_portletcolumns WHERE id = " + id;
                    cmd.ExecuteNonQuery();
                }

                // Second pass: type 1 rows whose column's visible flag is not 'True' are removed,
                // again sparing columns 1 and 2.
                foreach(int id in Rights.Ids("SELECT t.id FROM susers_vfc t LEFT JOIN scolumns c ON t.columnid = c.id WHERE t.type = 1 AND NOT c.visible = 'True' AND NOT t.columnid = 1 AND NOT t.columnid = 2" + qu, conn)) 
                {
                    cmd.CommandText = "DELETE FROM susers_vfc WHERE id = " + id;
                    cmd.ExecuteNonQuery();
                }
                foreach(int id in Rights.Ids("SELECT t.id FROM susers_portletcolumns t LEFT JOIN scolumns c ON t.columnid = c.id WHERE t.type = 1 AND NOT c.visible = 'True' AND NOT t.columnid = 1 AND NOT t.columnid = 2" + qu, conn)) 
                {
                    cmd.CommandText = "DELETE FROM susers_portletcolumns WHERE id = " + id;
                    cmd.ExecuteNonQuery();
                }

                }
                catch (Exception)
                {
                    // The worker reports nothing back to callers.
                }
                finally
                {
                    // cmd is still null if Open or the user filter threw, hence the check.
                    if (cmd != null) cmd.Dispose();
                    conn.Close();
                    conn.Dispose();
                }
            }
            
    #endregion
    }

	/// <summary>
	///	LEGACY! ONLY FOR COMPATIBILITY!!!
	/// Nove columny PortalColumns a FormColumns su uz v cache
	///	Stare namespace: ColumsInfoCache
	/// </summary>
    internal class ColumnInfoCollection
    {
        DbConnection conn;
        /// <summary>
        /// The table mixes int keys (column id) and string keys ("dbname_form"), so one column can
        /// be cached twice under both forms.
        /// </summary>
        private Hashtable hash = new Hashtable();
        public int Index = 1;

        /// <summary>
        /// The connection is stored and passed to every ColumnInfo built later; this class never
        /// opens or closes it.
        /// </summary>
        public ColumnInfoCollection(DbConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// Column ID 
        /// </summary>
        public ColumnInfo this[int id]
        {
            get
            {
                // The first lookup builds and stores the ColumnInfo; later lookups with the same
                // id return that same instance.
                if (hash.Contains(id)) return (ColumnInfo)hash[id];
                ColumnInfo info = new ColumnInfo(id, false, conn);
                hash.Add(id, info);
                return info;
            }
        }


        /// <summary>
        /// Column in form
        /// </summary>
        public ColumnInfo this[string dbname, int form]
        {
            get
            {
                // Example: dbname "city" in form 12 gives the key "city_12".
                string key = dbname + "_" + form;
                if (hash.Contains(key)) return (ColumnInfo)hash[key];
                ColumnInfo info = new ColumnInfo(dbname, form, false, conn);
                hash.Add(key, info);
                return info;
            }
        }
    }
}
