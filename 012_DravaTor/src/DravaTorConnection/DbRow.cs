using System;

namespace DravaTor
{
	/// <summary>
	/// The first row of a query, read into memory by Read so the connection is free again at
	/// once.
	/// </summary>
	public class DbRow
	{
		private string sql;
		private DbConnection connection;
		private string[] names = new string[0];
		private object[] values = new object[0];

		public DbRow(string sql, DbConnection connection)
		{
			this.sql = sql;
			this.connection = connection;
		}

		/// <summary>
		/// Runs the query and keeps its first row; false when there is none.
		/// </summary>
		public bool Read()
		{
			DbCommand cmd = new DbCommand(sql, connection);
			DbDataReader reader = cmd.ExecuteReader();
			bool found = reader.Read();
			names = new string[reader.FieldCount];
			values = new object[reader.FieldCount];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = reader.GetName(i);
				values[i] = found ? reader[i] : DBNull.Value;
			}
			reader.Close();
			cmd.Dispose();
			return found;
		}

		public object this[int i]
		{
			get { return values[i]; }
		}

		public object this[string name]
		{
			get { return values[Index(name)]; }
		}

		public bool Contains(string name)
		{
			return Index(name) != -1;
		}

		public int FieldCount
		{
			get { return names.Length; }
		}

		public string GetName(int i)
		{
			return names[i];
		}

		private int Index(string name)
		{
			for (int i = 0; i < names.Length; i++)
				if (string.Compare(names[i], name, true) == 0)
					return i;
			return -1;
		}
	}
}
