/*
 * Turns a DataTable or DataView into one flat string and back. The string starts with a header of
 * name:type pairs joined by [*CS*], and each row follows after an [*LS*] marker with its fields
 * joined by [*CS*]. The constructors build that string once, Hash returns it, and DataTable splits
 * it again, so a string given to the string constructor must follow the same layout. For columns
 * id (Int32) and name (String) and one row 1, a, the result is
 * id:System.Int32[*CS*]name:System.String[*LS*]1[*CS*]a.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;

namespace DravaTor.C
{
	/// <summary>
	/// Objekt za serijalizaciju podataka tablice u string.
	/// </summary>
	class SerializableDataTable
	{
		const string cs = "[*CS*]";
		const string ls = "[*LS*]";
		private StringBuilder sb = new StringBuilder();

		/// <summary>
		/// Cijeli data.
		/// </summary>
		public SerializableDataTable(DataTable value)
		{
			int i;
			for (i = 0; i < value.Columns.Count; i++)
			{
				if (i != 0)
					sb.Append(cs);

				sb.Append(value.Columns[i].ColumnName + ":" + value.Columns[i].DataType.ToString());
			}

			foreach (DataRow row in value.Rows)
			{
				StringBuilder sb2 = new StringBuilder();
				for (int i2 = 0; i2 < value.Columns.Count; i2++)
				{
					if (i2 != 0)
						sb2.Append(cs);

					sb2.Append(row[i2]);
				}

				sb.Append(ls);
				sb.Append(sb2.ToString());
			}
		}

		/// <summary>
		/// Samo odredeni redci.
		/// </summary>
		public SerializableDataTable(DataTable value, ArrayList rows)
		{
			int i;
			for (i = 0; i < value.Columns.Count; i++)
			{
				if (i != 0)
					sb.Append(cs);

				sb.Append(value.Columns[i].ColumnName + ":" + value.Columns[i].DataType.ToString());
			}

			// A null list gives a string with the header only, which reads back as an empty table
			// with the same columns.
			if (rows != null)
				foreach (DataRow row in rows)
			{
				StringBuilder sb2 = new StringBuilder();
				for (int i2 = 0; i2 < value.Columns.Count; i2++)
				{
					if (i2 != 0)
						sb2.Append(cs);

					sb2.Append(row[i2]);
				}

				sb.Append(ls);
				sb.Append(sb2.ToString());
			}
		}

		/// <summary>
		/// DataView.
		/// </summary>
		public SerializableDataTable(DataView value)
		{
			int i;
			for (i = 0; i < value.Table.Columns.Count; i++)
			{
				if (i != 0)
					sb.Append(cs);

				sb.Append(value.Table.Columns[i].ColumnName + ":" + value.Table.Columns[i].DataType.ToString());
			}

			// Walks the view through its own filter and sort, so only visible rows are written, in
			// their sorted order.
			for (int j = 0; j < value.Count; j++)
			{
				StringBuilder sb2 = new StringBuilder();
				for (int i2 = 0; i2 < value.Table.Columns.Count; i2++)
				{
					if (i2 != 0)
						sb2.Append(cs);

					sb2.Append(value[j][i2]);
				}

				sb.Append(ls);
				sb.Append(sb2.ToString());
			}
		}

		/// <summary>
		/// Ucitava string iz hash-a u objekt.
		/// </summary>
		/// <param name="hash">Serijalizirani string.</param>
		public SerializableDataTable(string hash)
		{
			sb.Append(hash);
		}

		/// <summary>
		/// Deserijalizirani datatable.
		/// </summary>
		public DataTable DataTable
		{
			get
			{
				DataTable dt = new DataTable();

				// An empty string gives a table with no columns.
				if (sb.Length == 0)
					return dt;

				string ecs = Regex.Escape(cs);
				string [] rows = Regex.Split(sb.ToString(), Regex.Escape(ls));
				string [] columns = Regex.Split(rows[0], ecs);

				int i;
				for (i = 0; i < columns.Length; i++)
				{
					string [] j = columns[i].Split(':');
					// Type names were stored as DataType.ToString(), the full type name, and are
					// resolved back with Type.GetType.
					dt.Columns.Add(j[0], global::System.Type.GetType(j[1]));
				}

				for (i = 1; i < rows.Length; i++)
				{
					columns = Regex.Split(rows[i], ecs);
					object [] v = new object[columns.Length];
					for (int j = 0; j < columns.Length; j++)
					{
						// A DBNull field was written as nothing, so every empty field, including
						// an empty text, reads back as DBNull.
						if (columns[j] == "")
							v[j] = DBNull.Value;
						else
							v[j] = columns[j];
					}
					dt.Rows.Add(v);
				}

				return dt;
			}
		}

		/// <summary>
		/// Hash ovog datatable-a.
		/// </summary>
		public string Hash
		{
			get
			{
				return sb.ToString();
			}
		}
	}
}
