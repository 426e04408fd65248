using System;

namespace DravaTor
{
	/// <summary>
	/// A forward-only reader over a command's rows. NULL reads as DBNull.Value; 64-bit integers
	/// read as Int32.
	/// </summary>
	public class DbDataReader
	{
		private System.Data.Common.DbDataReader reader;

		internal DbDataReader(System.Data.Common.DbDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Close()
		{
			reader.Close();
		}

		public object this[string name]
		{
			get { return Value(reader[name]); }
		}

		public object this[int i]
		{
			get { return Value(reader[i]); }
		}

		public int FieldCount
		{
			get { return reader.FieldCount; }
		}

		public Type GetFieldType(int i)
		{
			return Type(reader.GetFieldType(i));
		}

		internal string GetName(int i)
		{
			return reader.GetName(i);
		}

		/// <summary>
		/// The type a column is returned as: 64-bit and unsigned 32-bit integers as Int32.
		/// </summary>
		internal static Type Type(Type type)
		{
			if (type == typeof(long) || type == typeof(ulong) || type == typeof(uint))
				return typeof(int);
			return type;
		}

		internal static object Value(object o)
		{
			if (o is long || o is ulong || o is uint)
				return Convert.ToInt32(o);
			return o;
		}
	}
}
