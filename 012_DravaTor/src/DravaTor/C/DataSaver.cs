/*
 * Collects column names and values, then writes them to one table row: an INSERT when the id is
 * zero, otherwise an UPDATE, with values sent as command parameters. Execute runs on a SqlCommand,
 * while ExecuteWith runs on the project's DbCommand and quotes names per driver. On both paths a
 * nonzero id first gets a bare row inserted under it with identity insert on, so the UPDATE has a
 * row to change. Callers Add values, then Execute, which returns the row id.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor.C
{
	/// <summary>
	/// Summary description for DataSaver.
	/// </summary>
	public class DataSaver
	{
        // tabulka
        private string formdbname;
        /// <summary>
        /// Zero means a new row; after an INSERT it holds the new identity, so a second Execute
        /// updates that row.
        /// </summary>
        private int nID;

        // command
        private SqlCommand cmd;
        // The DbCommand forms: dbcmd null opens a connection of its own.
        private bool db;
        /// <summary>
        /// Set only by the DbCommand constructors; when not null, ExecuteWith uses it instead of
        /// any command passed in.
        /// </summary>
        private DbCommand dbcmd;
        /// <summary>
        /// Number of stored name and value pairs; entries past it are stale after Clear and get
        /// overwritten by later Adds.
        /// </summary>
        private int parameter = 0;

        // parametry
        private string[] columns = new String[100];
        /// <summary>
        /// Fixed capacity, parallel to columns by index: the 101st Add throws
        /// IndexOutOfRangeException.
        /// </summary>
        private object[] values = new object[100];

        /// <summary>
        /// With cmd null, Execute opens its own connection on each call; a given cmd runs on its
        /// own connection and is never closed here.
        /// </summary>
        public DataSaver(string formdbname, int nID, SqlCommand cmd)
		{
            this.formdbname = formdbname;
            this.nID = nID;
            this.cmd = cmd;
		}

        public DataSaver(string formdbname, int nID, DbCommand cmd)
        {
            this.formdbname = formdbname;
            this.nID = nID;
            this.dbcmd = cmd;
            this.db = true;
        }

        /// <summary>
        /// As the form above: a row missing under nID is made with it, then updated.
        /// </summary>
        public DataSaver(string formdbname, int nID, bool insertWithThisId, DbCommand cmd) : this(formdbname, nID, cmd)
        {
        }

        public DataSaver(string formdbname, int nID, DbCommand cmd, string dbname, object o) : this(formdbname, nID, cmd)
        {
            Add(dbname, o);
        }

        public DbCommand DbCommand
        {
            get { return dbcmd; }
        }

        /// <summary>
        /// Adds every column of the row but id.
        /// </summary>
        public void Add(DataRow row)
        {
            // The id column is skipped whatever its case, since the row is chosen through nID.
            foreach (DataColumn column in row.Table.Columns)
                if (column.ColumnName.ToLower() != "id")
                    Add(column.ColumnName, row[column]);
        }

        public int Count
        {
            get { return parameter; }
        }

        public bool Empty
        {
            get { return parameter == 0; }
        }

        public string DbName(int i)
        {
            return columns[i];
        }

        public object Value(int i)
        {
            return values[i];
        }

        /// <summary>
        /// A name added twice is stored twice and appears twice in the generated statement.
        /// </summary>
        public void Add(string dbname, object o)
        {
            parameter++;
            columns[parameter-1] = dbname;
            values[parameter-1] = o;
        }

        public void Clear()
        {
            parameter = 0;
        }

        private string INSERT()
        {
            string query;
            // INSERT
            query = "INSERT INTO [" + this.formdbname + "] (";
            for (int i = 0; i < parameter; i++)
            {
                if (i != 0)
                {
                    query += ", ";
                }
                query += "[" + columns[i] + "]";
            }

            // VALUES
            query += ") VALUES (";
            for (int i = 0; i < parameter; i++)
            {
                if (i != 0)
                {
                    query += ", ";
                }
                query += "@" + columns[i];
            }
            // @@IDENTITY is copied into the output parameter declared in Execute, which is how the
            // new id comes back.
            query += ") SET @identity = @@IDENTITY";

            return query;
        }

        private string UPDATE()
        {
            string query;

            // UPDATE
            query = "UPDATE [" + this.formdbname + "] SET ";
            for (int i = 0; i < parameter; i++)
            {
                if (i != 0)
                {
                    query += ", ";
                }
                query += "[" + columns[i] + "] = @" + columns[i];
            }

            // WHERE
            query += " WHERE [id] = " + this.nID;

            return query;
        }

        public int Execute()
        {
            // With a DbCommand constructor all work goes to ExecuteWith and the SqlCommand fields
            // stay unused.
            if (db)
                return ExecuteWith(null);

            SqlConnection conn = null;

            // A command made here lives only for this call and is disposed in finally, with cmd
            // set back to null so the next call opens afresh.
            if (cmd == null)
            {
                conn = new SqlConnection(Conn.ConnectionString);
                conn.Open();
                cmd = new SqlCommand();
                cmd.Connection = conn;
            }

            try
            {

            if (this.nID != 0)
            {
                cmd.CommandText = "SET IDENTITY_INSERT [" + this.formdbname + "] ON";
                cmd.ExecuteNonQuery();
                // The id row may already exist; any error from this insert is caught and ignored,
                // leaving that row for the UPDATE.
                try
                {
                    cmd.CommandText = "INSERT INTO [" + this.formdbname + "] ([id]) VALUES (" + this.nID + ")";
                    cmd.ExecuteNonQuery();
                }
                catch{}
                // Switched off again even after a failed insert, as SQL Server allows
                // IDENTITY_INSERT on only one table per session.
                cmd.CommandText = "SET IDENTITY_INSERT [" + this.formdbname + "] OFF";
                cmd.ExecuteNonQuery();
            }

            // Založení SQL Command
            cmd.Parameters.Clear();

            if (this.nID == 0)
            {
                // zalozit novy zaznam v databazi
                cmd.CommandText = INSERT();
                cmd.Parameters.Add("@identity", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
            }
            else
            {
                cmd.CommandText = UPDATE();
            }

            // With no values nothing more runs: a saver with nID 0 returns 0, while a nonzero nID
            // still had its bare row inserted above.
            if (parameter > 0)
            {
                cmd.CommandTimeout = 0;

                // Naplneni SQL Command parametry
                for (int i = 0; i < parameter; i++)
                    cmd.Parameters.Add("@" + columns[i], values[i]);

                // Spusteni command
                cmd.ExecuteNonQuery();

                // zjistit nove ID a vlozit do databaze
                if (this.nID == 0)
                {
                    this.nID = (int)cmd.Parameters["@identity"].Value;
                }
            }

            cmd.Parameters.Clear();
            }
            finally
            {
            if (conn != null)
            {
                cmd.Dispose();
                cmd = null;
                conn.Close();
                conn.Dispose();
            }
            }

            return this.nID;
        }

        private string Name(string name, DbDriver driver)
        {
            // Example: users stays users under Firebird and becomes [users] under any other
            // driver.
            return driver == DbDriver.Firebird ? name : "[" + name + "]";
        }

        /// <summary>
        /// Execute on the saver's DbCommand, or on command when it has none (MultipleDataSaver).
        /// </summary>
        internal int ExecuteWith(DbCommand command)
        {
            DbConnection conn = null;
            // The saver's own dbcmd wins over the argument; a connection and command are made only
            // when both are null, and are disposed in finally.
            if (dbcmd != null)
                command = dbcmd;
            if (command == null)
            {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                command = new DbCommand(conn);
            }
            try
            {
                DbDriver driver = command.Driver;
                string table = Name(this.formdbname, driver);
                // Cleared before and after, so parameters from earlier use of a shared command do
                // not carry into these statements.
                command.ClearParameters();

                // As Execute above: the row is made with its id first when it is missing, so the
                // UPDATE below has something to change.
                if (this.nID != 0)
                {
                    command.SetIdentity(this.formdbname, true);
                    try
                    {
                        command.CommandText = "INSERT INTO " + table + " (" + Name("id", driver) + ") VALUES (" + this.nID + ")";
                        command.ExecuteNonQuery();
                    }
                    catch{}
                    command.SetIdentity(this.formdbname, false);
                }

                if (parameter > 0)
                {
                    string names = "", values = "", sets = "";
                    // Parameters are named by position, @p0, @p1 and so on, not by column name as
                    // in Execute.
                    for (int i = 0; i < parameter; i++)
                    {
                        string separator = i == 0 ? "" : ", ";
                        names += separator + Name(columns[i], driver);
                        values += separator + "@p" + i;
                        sets += separator + Name(columns[i], driver) + " = @p" + i;
                        command.AddParameter("@p" + i, this.values[i]);
                    }
                    command.CommandTimeout = 0;
                    if (this.nID == 0)
                    {
                        // Both statements share one command text; ExecuteScalar returns the first
                        // value of the SELECT, the new identity, read through Parser.ToInt32.
                        command.CommandText = "INSERT INTO " + table + " (" + names + ") VALUES (" + values + "); SELECT @@IDENTITY";
                        this.nID = Parser.ToInt32(command.ExecuteScalar());
                    }
                    else
                    {
                        command.CommandText = "UPDATE " + table + " SET " + sets + " WHERE " + Name("id", driver) + " = " + this.nID;
                        command.ExecuteNonQuery();
                    }
                }
                command.ClearParameters();
            }
            finally
            {
                if (conn != null)
                {
                    command.Dispose();
                    conn.Close();
                    conn.Dispose();
                }
            }
            return this.nID;
        }
	}
}
