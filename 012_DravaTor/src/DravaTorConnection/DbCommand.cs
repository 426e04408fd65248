using System;
using System.Collections;
using System.Data;
using System.Diagnostics;

namespace DravaTor
{
	/// <summary>
	/// A command on a DbConnection. The SQL is written as for SQL Server; on MySQL (MariaDB) it
	/// is translated before it runs (see MySqlDialect). Values the command returns come back with
	/// 64-bit integers as Int32, as the callers cast them.
	/// </summary>
	public class DbCommand : IDisposable
	{
		private DbConnection connection;
		private System.Data.Common.DbTransaction transaction;
		private System.Data.Common.DbCommand command;
		private ArrayList names = new ArrayList();
		private ArrayList values = new ArrayList();

		/// <summary>
		/// Seconds; 0 waits without limit.
		/// </summary>
		public int CommandTimeout = 30;
		public string CommandText = "";
		public CommandType CommandType = CommandType.Text;

		public DbCommand(DbConnection connection)
		{
			this.connection = connection;
		}

		public DbCommand(string sql, DbConnection connection)
		{
			this.CommandText = sql;
			this.connection = connection;
		}

		public DbConnection Connection
		{
			get { return connection; }
		}

		public DbDriver Driver
		{
			get { return connection.Driver; }
		}

		public System.Data.Common.DbTransaction Transaction
		{
			get { return transaction; }
			set { transaction = value; }
		}

		public void AddParameter(string name, object value)
		{
			names.Add(name);
			values.Add(value);
		}

		public void ClearParameters()
		{
			names.Clear();
			values.Clear();
		}

		/// <summary>
		/// The provider's command for CommandText, in the connection's open transaction; null when
		/// there is nothing to run on this server (SET IDENTITY_INSERT on MySQL).
		/// </summary>
		private System.Data.Common.DbCommand Prepare(out string sql)
		{
			sql = CommandText;
			if (connection.Driver == DbDriver.MySQL && CommandType == CommandType.Text)
				sql = MySqlDialect.Translate(sql);
			if (sql == null)
				return null;

			if (command != null)
				command.Dispose();
			command = connection.connection.CreateCommand();
			command.CommandText = sql;
			command.CommandType = CommandType;
			command.CommandTimeout = CommandTimeout;
			System.Data.Common.DbTransaction t = transaction != null && transaction.Connection != null ? transaction : connection.ActiveTransaction;
			if (t != null)
				command.Transaction = t;
			for (int i = 0; i < names.Count; i++)
			{
				System.Data.Common.DbParameter p = command.CreateParameter();
				p.ParameterName = (string)names[i];
				object v = values[i];
				if (v == null)
					v = DBNull.Value;
				else if (v is bool && connection.Driver == DbDriver.MySQL)
					v = v.ToString();
				p.Value = v;
				command.Parameters.Add(p);
			}
			return command;
		}

		public int ExecuteNonQuery()
		{
			string sql;
			System.Data.Common.DbCommand c = Prepare(out sql);
			if (c == null)
				return 0;
			Stopwatch watch = Stopwatch.StartNew();
			int n = c.ExecuteNonQuery();
			connection.Executed(sql, watch.Elapsed);
			return n;
		}

		public DbDataReader ExecuteReader()
		{
			string sql;
			System.Data.Common.DbCommand c = Prepare(out sql);
			Stopwatch watch = Stopwatch.StartNew();
			DbDataReader reader = new DbDataReader(c.ExecuteReader());
			connection.Executed(sql, watch.Elapsed);
			return reader;
		}

		/// <summary>
		/// The first column of the first row, or null when there is no row.
		/// </summary>
		public object ExecuteScalar()
		{
			string sql;
			System.Data.Common.DbCommand c = Prepare(out sql);
			if (c == null)
				return null;
			Stopwatch watch = Stopwatch.StartNew();
			object o = c.ExecuteScalar();
			connection.Executed(sql, watch.Elapsed);
			return DbDataReader.Value(o);
		}

		/// <summary>
		/// ExecuteScalar as an integer: 0 when there is no row or the value is NULL.
		/// </summary>
		public int ExecuteScalar2()
		{
			object o = ExecuteScalar();
			if (o == null || o == DBNull.Value)
				return 0;
			return C.Parser.ToInt32(o);
		}

		/// <summary>
		/// Lets (on) or stops (off) explicit values for the table's identity column: SQL Server's
		/// IDENTITY_INSERT. MySQL's AUTO_INCREMENT always takes them, so there it does nothing.
		/// </summary>
		public void SetIdentity(string table, bool on)
		{
			if (connection.Driver != DbDriver.SqlServer)
				return;
			string text = CommandText;
			CommandText = "SET IDENTITY_INSERT [" + table + "] " + (on ? "ON" : "OFF");
			ExecuteNonQuery();
			CommandText = text;
		}

		/// <summary>
		/// Disposes the command, closes the given connections and throws the exception again.
		/// </summary>
		public void ThrowException(Exception ex, params DbConnection[] toClose)
		{
			Dispose();
			if (toClose != null)
				foreach (DbConnection conn in toClose)
					if (conn != null)
					{
						conn.Close();
						conn.Dispose();
					}
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
		}

		public void Dispose()
		{
			if (command != null)
				command.Dispose();
			command = null;
		}
	}
}
