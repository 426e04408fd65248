/*
 * Writes form records to the database and keeps each record in two DataTables: history, the rows
 * as read, and newdata, the copy that callers edit. A DataSaverSynchro is built from a form id
 * plus a record id or query, changed through Set, PID, PForm and the like, then stored with Save
 * or removed with Delete. For each row, Save passes the old and new tables to export, writes the
 * row through DataSaver, and hands both tables to Synchronization.SaveHistoryAndSynchronize. It
 * runs inside its own transaction when no command is given. DataSaverOle and DataSaverSql turn a
 * list of column/value pairs into a parameterised INSERT or UPDATE and return the record id. The
 * static DeleteData and DeleteHistory delete table rows in batches of 2000 ids.
 */
namespace DravaTor.C
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;

	internal class DataSaverOle
	{
        private string formdbname;
        private int id;
        private OleDbCommand cmd;
		/// <summary>
		/// columns and values are parallel lists: entry i of one belongs to entry i of the other.
		/// Add is the only method that appends, so both lists always have the same length.
		/// </summary>
		private ArrayList columns = new ArrayList();
		private ArrayList values = new ArrayList();

        public DataSaverOle(string formdbname, int id, OleDbCommand cmd)
        {
            this.formdbname = formdbname;
            this.id = id;
            this.cmd = cmd;
        }

        public void Add(string dbname, object o)
		{
			this.columns.Add(dbname);
			this.values.Add(o);
		}

        public void Clear()
        {
            this.columns.Clear();
            this.values.Clear();
        }

		private string INSERT()
        {
            StringBuilder sb = new StringBuilder();
			sb.Append("INSERT INTO ");
			sb.Append(this.formdbname);
			sb.Append(" (");
            for (int i = 0; i < this.columns.Count; i++)
            {
                if (i != 0) sb.Append(", ");
                sb.Append(this.columns[i]);
            }

			sb.Append(") VALUES (");

            for (int i = 0; i < this.columns.Count; i++)
            {
                if (i != 0) sb.Append(", ");
                sb.Append("@");
                sb.Append(this.columns[i]);
            }
            sb.Append(")");

            return sb.ToString();
        }

		private string UPDATE()
        {
            StringBuilder sb = new StringBuilder();
			sb.Append("UPDATE ");
			sb.Append(this.formdbname);
			sb.Append(" SET ");

            for (int i = 0; i < this.columns.Count; i++)
            {
                if (i != 0) sb.Append(", ");
    			sb.Append(this.columns[i]);
                sb.Append(" = @");
                sb.Append(this.columns[i]);
            }

            sb.Append(" WHERE id = ");
            sb.Append(this.id);

            return sb.ToString();
        }

		/// <summary>
		/// For a non-zero id, a bare row with that id is inserted first so the UPDATE has a row to
		/// change. Any failure of that insert, such as when the row already exists, is discarded by
		/// the empty catch.
		/// </summary>
		public int Execute()
		{
			int i;

			if (this.id != 0)
			{
				try
				{
                    this.cmd.CommandText = "INSERT INTO " + this.formdbname + " (id) VALUES (" + this.id + ")";
					this.cmd.ExecuteNonQuery();
				}
				catch {}
			}

            // The command may be shared with earlier calls, so parameters left over from them are
            // removed before the new text is set.
            this.cmd.Parameters.Clear();
			this.cmd.CommandText = this.id == 0 ? this.INSERT() : this.UPDATE();

			// With no values nothing is written and the id passed to the constructor is returned,
			// which is 0 for a new record.
			if (this.values.Count > 0)
			{
                // A CommandTimeout of 0 makes ADO.NET wait without limit.
                this.cmd.CommandTimeout = 0;

				// Parameters are added in the same order as the names appear in the SQL text,
				// which matters for OleDb, where parameters bind by position.
				for (i=0; i<this.values.Count; i++)
				{
					this.cmd.Parameters.Add("@" + (string)this.columns[i], this.values[i]);
				}
			
				this.cmd.ExecuteNonQuery();

				if (this.id == 0)
				{
					// The identity is read in a second command on the same connection, right after
					// the insert. The cast requires the provider to return an int.
					this.cmd.CommandText = "SELECT @@IDENTITY";
					this.id = (int)this.cmd.ExecuteScalar(); 
				}
			}

            this.cmd.Parameters.Clear();
			return this.id;
		}
	}

	/// <summary>
	/// Runs the same flow as DataSaverOle for SQL Server, with two differences. The new identity
	/// comes back in the same batch through an output parameter. IDENTITY_INSERT is switched on
	/// around the placeholder insert of an explicit id.
	/// </summary>
	internal class DataSaverSql
	{
        private string formdbname;
        private int id;
        private System.Data.SqlClient.SqlCommand cmd;
		private ArrayList columns = new ArrayList();
		private ArrayList values = new ArrayList();

        public DataSaverSql(string formdbname, int id, System.Data.SqlClient.SqlCommand cmd)
        {
            this.formdbname = formdbname;
            this.id = id;
            this.cmd = cmd;
        }

        public void Add(string dbname, object o)
		{
			this.columns.Add(dbname);
			this.values.Add(o);
		}

        public void Clear()
        {
            this.columns.Clear();
            this.values.Clear();
        }

		private string INSERT()
        {
            StringBuilder sb = new StringBuilder();
			sb.Append("INSERT INTO ");
			sb.Append(this.formdbname);
			sb.Append(" (");
            for (int i = 0; i < this.columns.Count; i++)
            {
                if (i != 0) sb.Append(", ");
                sb.Append(this.columns[i]);
            }

			sb.Append(") VALUES (");

            for (int i = 0; i < this.columns.Count; i++)
            {
                if (i != 0) sb.Append(", ");
                sb.Append("@");
                sb.Append(this.columns[i]);
            }
            // The trailing SET runs in the same batch as the INSERT, so the new id lands in the
            // @identity output parameter without a second query.
            sb.Append(") SET @identity = @@IDENTITY");

            return sb.ToString();
        }

		private string UPDATE()
        {
            StringBuilder sb = new StringBuilder();
			sb.Append("UPDATE ");
			sb.Append(this.formdbname);
			sb.Append(" SET ");

            for (int i = 0; i < this.columns.Count; i++)
            {
                if (i != 0) sb.Append(", ");
    			sb.Append(this.columns[i]);
                sb.Append(" = @");
                sb.Append(this.columns[i]);
            }

            sb.Append(" WHERE id = ");
            sb.Append(this.id);

            return sb.ToString();
        }

		public int Execute()
		{
			int i;

			// SQL Server rejects explicit values for an identity column unless IDENTITY_INSERT is
			// ON for that table. It is turned on only around the placeholder insert and turned off
			// again afterwards, even when that insert fails.
			if (this.id != 0)
			{
                this.cmd.CommandText = "SET IDENTITY_INSERT " + this.formdbname + " ON";
                this.cmd.ExecuteNonQuery();
				try
				{
                    this.cmd.CommandText = "INSERT INTO " + this.formdbname + " (id) VALUES (" + this.id + ")";
					this.cmd.ExecuteNonQuery();
				}
				catch {}
                this.cmd.CommandText = "SET IDENTITY_INSERT " + this.formdbname + " OFF";
                this.cmd.ExecuteNonQuery();
			}

            this.cmd.Parameters.Clear();
			if (this.id == 0)
            {
                this.cmd.CommandText = this.INSERT();
                // Only the INSERT text refers to @identity, so the output parameter is declared
                // only for new records.
                this.cmd.Parameters.Add("@identity", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
            }
            else
                this.cmd.CommandText = this.UPDATE();

			if (this.values.Count > 0)
			{
                this.cmd.CommandTimeout = 0;

				for (i=0; i<this.values.Count; i++)
				{
					this.cmd.Parameters.Add("@" + (string)this.columns[i], this.values[i]);
				}
			
				this.cmd.ExecuteNonQuery();

                // The output value can be read only after ExecuteNonQuery has run the batch.
                if (this.id == 0) this.id = (int)this.cmd.Parameters["@identity"].Value; 
			}

            this.cmd.Parameters.Clear();
			return this.id;
		}
	}

	/// <summary>
	/// Holds one or more rows of a form's table. The accessors without an index, such as Get, Set,
	/// ID2 and PID, read or write row 0, so they fit the single-record constructors. The query
	/// constructor can load many rows.
	/// </summary>
	public class DataSaverSynchro
	{
		internal FormInfo FormInfo;

		/// <summary>
		/// Na kterém záznamu nastala změna, vzhledem k 
		/// </summary>
		internal int BeforeID = 0;
		/// <summary>
		/// Uchovává uživatele, který provádí změnu
		/// </summary>
		internal User user;

		/// <summary>
		/// Hlavní data této události zkopírována.
		/// Po uložení je nově vytvořená ID zkopírována do n
		/// </summary>
		internal System.Data.DataTable history, newdata;

		/// <summary>
		/// Kdo má událost synchronizovat, drží ID záznamů, který musí být vytvořen stejný záznam
		/// </summary>
		internal System.Data.DataTable links2;
		/// <summary>
		/// Built from the "id" column of links2. It stays null when synchronisation is off or there
		/// are no link rows, and Synchro is then false.
		/// </summary>
		internal System.Collections.ArrayList links;

		internal Export export;

		/// <summary>
		/// Copies a single row into newdata. This constructor does not set history, links or
		/// export.
		/// </summary>
		public DataSaverSynchro(FormInfo fi, DataRow row, User user)
		{
			this.FormInfo = fi;
			this.user = user;

            // Clone copies only the schema. Adding ItemArray copies the values, so later edits do
            // not touch the source row.
            this.newdata = row.Table.Clone();
            this.newdata.Rows.Add(row.ItemArray);
		}

		public DataSaverSynchro(int form, int id, User user, DbConnection conn)
		{
			// When no connection is passed, one is opened here and closed at the end of the
			// constructor.
			bool close = conn == null;
			if ( close )
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			this.FormInfo = new FormInfo(form, conn);

			this.user =user;
			// Links are read only when Sys.Synchro is on and Sys.DenySynchro is off.
			if ( Sys.Synchro && !Sys.DenySynchro )
			{
				this.links2 = Links.Get(this.FormInfo.ID, conn);

				if ( this.links2.Rows.Count > 0 )
				{
					this.links = new System.Collections.ArrayList();

					foreach ( DataRow row in this.links2.Rows )
					{
						this.links.Add((int)row["id"]);
					}
				}
			}

			this.export = new Export(this.FormInfo.ID, Export.Type.Form, user, conn);

            // With no form found (ID 0), a table with fixed columns is built so that accessors
            // such as PID, PForm and ID2 still find their columns. It has no rows, so the block
            // below adds one.
            if ( this.FormInfo.ID == 0 )
            {
                this.history = new DataTable();
                this.history.Columns.Add("id", typeof(int));
                this.history.Columns.Add("system");
                this.history.Columns.Add("pid", typeof(int));
                this.history.Columns.Add("pform", typeof(int));
                this.history.Columns.Add("userid", typeof(int));

                this.history.Columns.Add("id2", typeof(int));
                this.history.Columns.Add("pid2", typeof(int));
            }
            else
            {
                string tableName = this.FormInfo.DbName;
                // The _view is used only for existing records. A new record (id 0) reads the base
                // table.
                if ( this.FormInfo.View && id != 0 ) tableName += "_view";

                this.history = Data.Get("SELECT * FROM " + tableName + " WHERE id = " + id, conn);
            }

            // if we didn't find the record with the given id
            if ( this.history.Rows.Count == 0 )
            {
                // A missing record is treated as new: id becomes 0 so Save inserts, and an empty
                // row is added so Rows[0] exists. This step requires the table to have id2 and
                // pid2 columns.
                id = 0;
                this.history.Rows.Add(this.history.NewRow());
                this.history.Rows[0]["id2"] = this.history.Rows[0]["pid2"] = 0;
            }

            // Copy duplicates schema and data, so edits to newdata leave history unchanged for the
            // old/new comparison done on save.
            this.newdata = this.history.Copy();

			this.history.TableName = this.newdata.TableName = this.FormInfo.DbName;
            // If record 42 is not found, id was reset to 0 above, so both tables' id and BeforeID
            // become 0.
            this.history.Rows[0]["id"] = this.newdata.Rows[0]["id"] = BeforeID = id;

            if ( close )
            {
                conn.Close();
                conn.Dispose();
            }
		}
		
		/// <summary>
		/// The record id of the form (table) named dbname; the user comes with Save.
		/// </summary>
		public DataSaverSynchro(string dbname, int id, DbConnection conn) : this(new FormInfo(dbname, conn).ID, id, null, conn)
		{
			// Kept for Save(user, rootPath). The chained constructor has already loaded the record
			// with a null user, which Save(user, ...) sets later.
			this.connection = conn;
		}

		/// <summary>The connection given to the constructor by table name (Save(user, rootPath) uses it).</summary>
		private DbConnection connection;

		/// <summary>
		/// Loads every row the query selects. A null or empty query reads the whole table, and a
		/// query starting with "SELECT" (case-sensitive, at position 0) is used as given. Any other
		/// text is used as a WHERE condition, so "pid = 3" becomes "SELECT * FROM t WHERE pid = 3".
		/// </summary>
		public DataSaverSynchro(int form, string query, User user, DbConnection conn)
		{
			bool close = conn == null;
			if ( close )
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			this.FormInfo = new FormInfo(form, conn);
			this.user = user;

			if ( Sys.Synchro && !Sys.DenySynchro )
			{
				this.links2 = Links.Get(this.FormInfo.ID, conn);
				if ( this.links2.Rows.Count > 0 )
				{
					this.links = new ArrayList();
					foreach ( DataRow row in this.links2.Rows )
					{
						this.links.Add((int)row["id"]);
					}
				}
			}
			
			this.export = new Export(this.FormInfo.ID, Export.Type.Form, user, conn);
			
			this.history = Data.Get_Infinite(query == null || query.Length == 0 ? "SELECT * FROM " + this.FormInfo.DbName : query.IndexOf("SELECT") == 0 ? query : "SELECT * FROM " + this.FormInfo.DbName + " WHERE " + query, conn);
			// Rows with a DBNull id are dropped, which also keeps the (int) cast in
			// DistinctEntries from failing. After RemoveAt, i-- makes the row that shifted into
			// index i get checked too.
			for ( int i=0; i<this.history.Rows.Count; i++ )
			{
				if ( this.history.Rows[i]["id"] == global::System.DBNull.Value )
				{
					this.history.Rows.RemoveAt(i);
					i--;
				}
			}

			DataSaverSynchro.DistinctEntries(this.history);

			this.newdata = this.history.Copy();
			this.history.TableName = this.newdata.TableName = this.FormInfo.DbName;

			if ( close )
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// Each field is set to null after disposal, so a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if ( this.history != null )
			{
				this.history.Dispose();
				this.history = null;
			}

			if ( this.newdata != null )
			{
				this.newdata.Dispose();
				this.newdata = null;
			}

			if ( this.links2 != null )
			{
				this.links2.Dispose();
				this.links2 = null;
			}

			if ( this.export != null ) 
			{
				this.export.Dispose();
				this.export = null;
			}
		}

		/// <summary>
		/// Keeps the first row for each id and removes later repeats, so ids 5, 7, 5, 9 become 5,
		/// 7, 9. The lookup in ArrayList is linear, so the time grows with the square of the row
		/// count. Tables with fewer than two rows are returned untouched.
		/// </summary>
		internal static void DistinctEntries(DataTable value)
		{
			if (value.Rows.Count < 2) return;

			ArrayList arl = new ArrayList();
			int id;
			
			for (int i=0; i<value.Rows.Count; i++)
			{
				id = (int)value.Rows[i]["id"];
				if (arl.Contains(id))
				{
					value.Rows.RemoveAt(i);
					i--;
				}
				else arl.Add(id);
			}
		}

		/// <summary>
		/// Compares the named column after Parser.ToInt32, so values that convert to the same
		/// integer count as duplicates.
		/// </summary>
		internal static void DistinctEntries(DataTable value, string dbname)
		{
			if (value.Rows.Count < 2) return;

			ArrayList arl = new ArrayList();
			int id;
			
			for (int i=0; i<value.Rows.Count; i++)
			{
				id = Parser.ToInt32(value.Rows[i][dbname]);
				if (arl.Contains(id))
				{
					value.Rows.RemoveAt(i);
					i--;
				}
				else arl.Add(id);
			}
		}

		public bool Contains(string dbname)
		{
			return this.newdata.Columns.Contains(dbname);
		}
		/// <summary>
		/// True when the column belongs to this form or its ID is one of the fixed values 1, -1,
		/// -2, -3 or -4.
		/// </summary>
		public bool Contains(ColumnInfo ci)
		{
			return this.FormInfo.ID == ci.FormInfo.ID || ci.ID == 1 || ci.ID == -1 || ci.ID == -2 || ci.ID == -3 || ci.ID == -4;
		}

		public int Count
		{ 
			get { return this.newdata.Rows.Count; } 
		}
		
		/// <summary>
		/// Row i of newdata. The id is read through Parser.ToInt32 rather than cast.
		/// </summary>
		public int nID(int i)
		{
			return Parser.ToInt32(this.newdata.Rows[i]["id"]);
		}

		public int ID2
		{
            get { return Parser.ToInt32(this.newdata.Rows[0]["id2"]); }
		}

		public int PForm
		{
			get { return Parser.ToInt32(this.newdata.Rows[0]["pform"]); }
			// Writes every row, while the getter reads only row 0.
			set 
			{ 
				foreach ( DataRow dr in this.newdata.Rows )
				{
					dr["pform"] = value;
				}
			}
		}
		public int nPForm(int i)
		{
			return Parser.ToInt32(this.newdata.Rows[i]["pform"]);
		}

		public int PID
		{
			get { return Parser.ToInt32(this.newdata.Rows[0]["pid"]); }
			set 
			{ 
				foreach ( DataRow dr in this.newdata.Rows )
				{
					dr["pid"] = value;
				}
			}
		}
		public int nPID(int i)
		{
			return Parser.ToInt32(this.newdata.Rows[i]["pid"]);
		}

		public int PID2
		{
			get { return Parser.ToInt32(this.newdata.Rows[0]["pid2"]); }
			set 
			{ 
				foreach ( DataRow dr in this.newdata.Rows )
				{
					dr["pid2"] = value;
				}
			}
		}	

		/// <summary>
		/// Gives every row the same owner.
		/// </summary>
		public void SetOwner(int user)
		{
			for (int i = 0; i < this.newdata.Rows.Count; i++)
				this.newdata.Rows[i]["userid"] = user;
		}

		public int GetOwner(int i)
		{
			return Parser.ToInt32(this.newdata.Rows[i]["userid"]);
		}

		/// <summary>
		/// A row counts as owned when its userid matches the current user, when the form allows
		/// modification, or when the user has administrator rights. The user must not be null.
		/// </summary>
		public bool IsOwner(int i)
		{
			return this.GetOwner(i) == this.user.ID || this.FormInfo.AllowModify || this.user.AdministratorRights;
		}

		public bool System(int i)
		{
			return Parser.ToBool(this.newdata.Rows[i]["system"]);
		}

		/// <summary>
		/// Without an index only row 0 is written. The overload below targets row i.
		/// </summary>
		public void Set(string dbname, object oValue)
		{
			this.newdata.Rows[0][dbname] = oValue;
		}
		
		public void Set(int i, string dbname, object oValue)
		{
			this.newdata.Rows[i][dbname] = oValue;
		}

		public object Get(string dbname)
		{
			return this.newdata.Rows[0][dbname];
		}
		public object Get(int i, string dbname)
		{
			return this.newdata.Rows[i][dbname];
		}

		/// <summary>
		/// Reads the value as it was loaded, for comparison with Get.
		/// </summary>
		public object GetHistory(string dbname)
		{
			return this.history.Rows[0][dbname];
		}

		public bool Synchro
		{
			// True only when at least one link id was loaded.
			get { return this.links != null && this.links.Count > 0; } 
		}

		/// <summary>
		/// Holds integer ids. Null means SendEmails does nothing and Save writes no semails rows.
		/// </summary>
		internal System.Collections.ArrayList emails = null;
		/// <summary>
		/// Set by the single-record Save from SaveHistoryAndSynchronize. A non-zero value makes
		/// SendEmails store the ids on that ssynchronization row instead of sending them.
		/// </summary>
		private int synchroID = 0;
        public void SendEmails(User user, DbConnection conn, DbConnection conn2)
        {
            if ( this.emails == null ) return;

            if ( this.synchroID != 0 )
            {
                // The ids are stored as text on the synchronization row, and the method returns
                // without calling MailBuilder.
                DbCommand cmdTemp = new DbCommand("UPDATE ssynchronization SET emails = '" + Parser.Join(";", this.emails) + "' WHERE id = " + this.synchroID, conn);
                cmdTemp.ExecuteNonQuery();
                cmdTemp.Dispose();
                return;
            }
            
            foreach ( int id in this.emails )
            {
                // With no synchronization row, each id is sent at once through conn2.
                MailBuilder.Send(id, user, conn2);
            }
        }

		/// <summary>
		/// Sets a value of the record (Set).
		/// </summary>
		public void Add(string dbname, object oValue)
		{
			this.Set(dbname, oValue);
		}

		/// <summary>
		/// Saves the record as user through the connection given to the constructor (no script, no
		/// synchronisation of all links). rootPath is the web root the caller works in.
		/// </summary>
		public int Save(User user, string rootPath)
		{
			// Uses the connection stored by the table-name constructor. The command is disposed in
			// finally even when saving throws, but the connection stays open for the caller.
			DbCommand cmd = new DbCommand(this.connection);
			try
			{
				return this.Save(user, rootPath, cmd);
			}
			finally
			{
				cmd.Dispose();
			}
		}

		/// <summary>
		/// Saves the record as user through cmd (its connection also reads the links and exports).
		/// </summary>
		public int Save(User user, string rootPath, DbCommand cmd)
		{
			// Passes cmd.Connection as conn2, so reads and writes share one connection. With cmd
			// given, the main Save opens no transaction of its own.
			this.user = user;
			return this.Save(false, null, cmd, cmd.Connection);
		}

		/// <summary>
		/// When cmd is null, Save opens its own connection and transaction, then commits on success
		/// or rolls back on error. When cmd is given, the caller owns the transaction. conn2 serves
		/// export, error analysis and synchronization. Only the single-row path sets the returned
		/// id; with several rows, 0 is returned.
		/// </summary>
		public int Save(bool synchronizeAll, Script script, DbCommand cmd, DbConnection conn2)
		{
			int id = 0;

			DbConnection conn = null;
			if ( cmd == null )
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				cmd = new DbCommand(conn);

                cmd.Transaction = conn.BeginTransaction();
			}

			try
			{
				if ( this.newdata.Rows.Count == 1 )
				{
					// Export gets the old and new tables before the row is written.
					if ( this.export.ID != 0 ) this.export.Save(this.history, this.newdata, conn2);
				
					// nID(0) is 0 for a new record, so an insert follows. Any other value updates
					// that id.
					DataSaver ds = new DataSaver(this.FormInfo.DbName, this.nID(0), cmd);

					ds.Add(this.newdata.Rows[0]);

					try
					{
						id = ds.Execute();
					}
					catch ( Exception ex )
					{
						// Gives the failed write and the data to AnalyzeMaxLengthError before the
						// exception is thrown again.
						FormInfo.AnalyzeMaxLengthError(ex, this.FormInfo.ID, this.FormInfo.DbName, this.newdata, this.user, conn2, false);
						throw ex;
					}

					// Receives both the old id (nID(0), 0 for a new record) and the id just
					// written. This call must come before newdata's id is replaced below, or both
					// would be the new id.
					this.synchroID = Synchronization.SaveHistoryAndSynchronize
						(this.FormInfo.DbName, this.FormInfo.DenyHistory, this.links, this.nID(0), id, this.nPForm(0), this.nPID(0), history, newdata, synchronizeAll, script, cmd, user, conn2);

					this.newdata.Rows[0]["id"] = id;

                    if ( script != null ) 
                    {
                        // The script runs on the same command and so inside the same transaction
                        // as the save.
                        script.UpdateDatabase(cmd);

                        if ( this.emails != null )
                        {
                            foreach ( int sid in this.emails )
                            {
                                // For each email id, a semails record with that id is saved,
                                // naming this table and the saved record.
                                ds = new DataSaver("semails", sid, cmd);
                                ds.Add("dbname", this.FormInfo.DbName);
                                ds.Add("row", this.nID(0));
                                ds.Execute();
                            }
                        }
                    }
				}
				else
				{
                    // One-row scratch tables are refilled for each row, so export and
                    // synchronization get the same single-row shape as in the single-record path.
                    // Rows are matched by id through hashtables. A row is skipped when the user
                    // does not own it or when its id is missing from either table.
                    System.Data.DataTable history2 = this.history.Clone();
                    System.Data.DataTable newdata2 = this.newdata.Clone();

                    Hashtable htHistory = Data.Hashtable(this.history);
                    Hashtable htNewData = Data.Hashtable(this.newdata);

                    for ( int i = 0; i < this.newdata.Rows.Count; i++ )
					{
						if ( this.IsOwner(i) )
						{
                            DataRow history = Data.DataRow(htHistory, this.nID(i));
                            DataRow newdata = Data.DataRow(htNewData, this.nID(i));
                            if ( history != null && newdata != null )
                            {
                                history2.Clear();
                                history2.Rows.Add(history.ItemArray);
                                newdata2.Clear();
                                newdata2.Rows.Add(newdata.ItemArray);

                                if ( this.export.ID != 0 ) this.export.Save(history2, newdata2, conn2);
                            
							    DataSaver ds = new DataSaver(this.FormInfo.DbName, this.nID(i), cmd);
							    ds.Add(newdata2.Rows[0]);
							    ds.Execute();

                                // These rows already exist, so the old and new ids are both
                                // nID(i).
                                Synchronization.SaveHistoryAndSynchronize
						            (this.FormInfo.DbName, this.FormInfo.DenyHistory, this.links, this.nID(i), this.nID(i), this.nPForm(i), this.nPID(i), history2, newdata2, synchronizeAll, script, cmd, user, conn2);
                            }
						}
					}

                    history2.Dispose();
                    history2 = null;

                    newdata2.Dispose();
                    newdata2 = null;
				}

				// Only a transaction opened here is committed, and the caller commits its own.
				if ( conn != null )
					cmd.Transaction.Commit();
			}
			catch (Exception ex)
			{
				// Only a transaction opened here is rolled back. ThrowException gets the error and
				// the connection before the exception is thrown again.
				if ( conn != null )
				{
					cmd.Transaction.Rollback();

					cmd.ThrowException(ex, conn);
				}

				throw ex;
			}

			if ( conn != null )
			{
				// Reached only after success, and closes what this method opened.
				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}

			return id;
		}

		/// <summary>
		/// Writes only the autosum columns of record id. It returns early for id 0 or when
		/// History.Change finds none of the listed columns changed between history and newdata.
		/// </summary>
		public void Save(int id, System.Collections.ArrayList autosums, DbConnection conn)
		{
			if ( id == 0 ) return;

            bool changed = false;
		    foreach ( string autoSum in autosums )
		    {
                if ( History.Change(this.history, this.newdata, autoSum) )
                {
                    changed = true;
                    break;
                }
            }
            if ( !changed ) return;

            System.Data.DataTable history = this.history.Copy();
			System.Data.DataTable newdata = this.newdata.Copy();

            // In the copy, every column that is neither an autosum nor a system column gets its
            // history value back, so export and history see only the autosum changes. Names are
            // compared in lower case, so autosums entries must be lower case to match.
            foreach ( DataColumn dc in this.newdata.Columns )
            {
                if ( !autosums.Contains(dc.ColumnName.ToLower()) && !DbName.System(dc.ColumnName) )
                    newdata.Rows[0][dc.ColumnName] = history.Rows[0][dc.ColumnName];
            }

            // conn carries the transaction, and a second connection on the same connection string
            // serves export and synchronization.
            DbConnection conn2 = new DbConnection(conn.ConnectionString);
            conn2.Open();

            DbCommand cmdTemp = new DbCommand(conn);
            cmdTemp.Transaction = conn.BeginTransaction();

            try
            {
                if ( this.export.ID != 0 ) this.export.Save(history, newdata, conn2);
					
                DataSaver ds = new DataSaver(this.FormInfo.DbName, id, cmdTemp);

                foreach ( string dbname in autosums )
                    ds.Add(dbname, newdata.Rows[0][dbname]);

                ds.Execute();

                Synchronization.SaveHistoryAndSynchronize
                    (this.FormInfo.DbName, this.FormInfo.DenyHistory, this.links, id, id, this.nPForm(0), this.nPID(0), history, newdata, false, null, cmdTemp, user, conn2);

                cmdTemp.Transaction.Commit();
            }
            catch
            {
                // A failure rolls back the write and is not passed on to the caller.
                cmdTemp.Transaction.Rollback();
            }

            cmdTemp.Dispose();

            conn2.Close();
            conn2.Dispose();

            history.Dispose();
            history = null;

            newdata.Dispose();
            newdata = null;

            // The SynchroThread starts whether or not the write was committed.
            SynchroThread st = new SynchroThread("AutoSum/Save", user, conn);
            st.Start();
        }

		/// <summary>
		/// Deletes every row that is not a system row and is present in history. When cmd is null,
		/// a connection is opened, and each row gets its own transaction only if the form keeps
		/// history or has links. Rows deleted before a failing row therefore stay committed.
		/// </summary>
		public void Delete(Script script, DbCommand cmd, DbConnection conn2)
		{
			DbConnection conn = null;
			bool transaction = false;
			if ( cmd == null )
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				cmd = new DbCommand(conn);

				if ( this.FormInfo.DenyHistory == false || this.Synchro )
					transaction = true;
			}

			DataTable history = this.history.Clone();

            Hashtable ht = Data.Hashtable(this.history);

			for ( int i = 0; i < this.newdata.Rows.Count; i++ )
			{
				if ( this.System(i) == false )
				{
                    DataRow dr = Data.DataRow(ht, this.nID(i));
                    // A row missing from history is skipped, because the synchronization step
                    // needs its old values.
                    if ( dr == null ) continue;

                    history.Clear();
                    history.Rows.Add(dr.ItemArray);
				
					if ( transaction )
						cmd.Transaction = conn.BeginTransaction();
					
					try
					{
                        // Export is told the id2 of the deleted row.
                        if ( this.export.ID != 0 ) this.export.Delete(Parser.ToInt32(history.Rows[0]["id2"]));

						cmd.CommandText = "DELETE FROM " + this.FormInfo.DbName + " WHERE id = " + this.nID(i);
						cmd.ExecuteNonQuery();

						// Runs after the DELETE on the same command, with the row's old values.
						Synchronization.SaveDeleteHistoryAndSynchronize
                            (this.FormInfo, this.nID(i), this.links, history, cmd, user, conn2);

						if ( script != null ) script.UpdateDatabase(cmd);

						if ( transaction )
							cmd.Transaction.Commit();
					}
					catch (Exception ex)
					{
						if ( transaction )
							cmd.Transaction.Rollback();

						if ( conn != null )
                            cmd.ThrowException(ex, conn);

						throw ex;
					}
				}
			}

            history.Dispose();
            history = null;

			if ( conn != null )
			{
				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}
		}

        public static void DeleteData(string dbname, string condition, User user, DbConnection conn)
        {
            // A name ending in "_history" is cut by its 8 characters, so the batches always target
            // the main table.
            if ( dbname.EndsWith("_history") ) dbname = dbname.Substring(0, dbname.Length - 8);

            MultipleDataSaver mds = new MultipleDataSaver();

            int min = Data.ExecuteScalar2("SELECT MIN(id) FROM " + dbname, conn);
            int max = Data.ExecuteScalar2("SELECT MAX(id) FROM " + dbname, conn);

            // Each statement deletes ids up to a bound that rises by 2000. With ids 1 to 4500, the
            // bounds are 2001, 4001 and 6001, so three statements are queued, and the loop stops
            // because 6001 exceeds 4500.
            while ( min <= max )
            {
                min += 2000;

                StringBuilder sb = new StringBuilder();
                sb.Append("DELETE FROM ");
                sb.Append(dbname);

                sb.Append(" WHERE ");
                // The condition is joined to the id bound with AND, so it must be a valid boolean
                // SQL expression.
                if ( condition != null && condition.Length > 0 ) 
                {
                    sb.Append(condition);
                    sb.Append(" AND ");
                }

                sb.Append("id <= ");
                sb.Append(min);
                
                mds.Add(sb.ToString());
            }

            DbCommand cmdTemp = new DbCommand(conn);
            cmdTemp.CommandTimeout = 0;
            // All queued statements run through Execute_IgnoreErrors with no timeout.
            mds.Execute_IgnoreErrors(cmdTemp);
            cmdTemp.Dispose();
        }


        public static void DeleteHistory(string dbname, DateTime olderThan, User user, DbConnection conn)
        {
            if ( dbname.EndsWith("_history") ) dbname = dbname.Substring(0, dbname.Length - 8);

            FormInfo fi = new FormInfo(dbname, conn);
            // An unknown table has no FormInfo, and nothing is deleted.
            if ( fi.ID == 0 ) return;

            MultipleDataSaver mds = new MultipleDataSaver();

            DataTable dtColumns = ColumnInfo.Get(fi.ID, true, true, false, user, conn);
            foreach ( DataRow dr in dtColumns.Rows )
            {
                // For attachment columns, values found in history but matching no row of the main
                // table (LEFT JOIN with a NULL id) are queued for deletion from sfiles, with their
                // files. DateTime.MaxValue means no date limit.
                if ( NgType.IsAttachment(dr["type"].ToString()) )
                {
                    DataTable dt = Data.Get_Infinite("SELECT " + dbname + "_history." + dr["dbname"] + " FROM " + dbname + "_history LEFT JOIN " + dbname + " ON " 
                        + dbname + "_history." + dr["dbname"] + " = " + dbname + "." + dr["dbname"] + " WHERE " + dbname + ".id IS NULL AND NOT " + dbname + "_history." + dr["dbname"] + " IS NULL"
                        + (olderThan == DateTime.MaxValue ? "" : " AND " + dbname + "_history.date < " + ParserSql.ToDateTime(olderThan, user.Settings.DateFormat, conn.Driver)), conn);

                    foreach ( DataRow dr2 in dt.Rows )
                    {
                        int id = Parser.ToInt32(dr2[0]);
                        // A value that converts to 0 is skipped.
                        if ( id != 0 )
                        {
                            mds.Add("DELETE FROM sfiles WHERE id = " + id.ToString());
                            mds.AddFileToDelete(DravaTor.C.Attachment.FilePath(id, global::System.Config.RootPath, conn));
                        }
                    }

                    dt.Dispose();
                    dt = null;
                }
            }
            dtColumns.Dispose();
            dtColumns = null;

            // Same 2000-id batching as DeleteData, run over the _history table and limited to rows
            // older than olderThan unless it is DateTime.MaxValue.
            int min = Data.ExecuteScalar2("SELECT MIN(id) FROM " + dbname + "_history", conn);
            int max = Data.ExecuteScalar2("SELECT MAX(id) FROM " + dbname + "_history", conn);

            while ( min <= max )
            {
                min += 2000;

                StringBuilder sb = new StringBuilder();
                sb.Append("DELETE FROM ");
                sb.Append(dbname);
                sb.Append("_history WHERE ");
                if ( olderThan != DateTime.MaxValue )
                {
                    sb.Append("date < ");
                    sb.Append(ParserSql.ToDateTime(olderThan, user.Settings.DateFormat, conn.Driver));
                    sb.Append(" AND ");
                }
                sb.Append("id <= ");
                sb.Append(min);
                
                mds.Add(sb.ToString());
            }

            DbCommand cmdTemp = new DbCommand(conn);
            cmdTemp.CommandTimeout = 0;
            mds.Execute_IgnoreErrors(cmdTemp);
            cmdTemp.Dispose();
        }

		/// <summary>
		/// Lists row 0 only, such as "TABLE t RECORD ID 5", then one "* column: value" line per
		/// column, separated by CRLF with no trailing line break.
		/// </summary>
		public string Report()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("TABLE ");
			sb.Append(this.FormInfo.DbName);
			sb.Append(" RECORD ID ");
			sb.Append(this.newdata.Rows[0]["id"]);
			sb.Append("\r\n");

			bool s = false;
			foreach ( DataColumn dc in this.newdata.Columns )
			{
				if ( s ) sb.Append("\r\n");
				sb.Append("* ");
				sb.Append(dc.ColumnName);
				sb.Append(": ");
				sb.Append(this.newdata.Rows[0][dc]);

				s = true;
			}

			return sb.ToString();
		}
	}
}
