/*
 * Builds and maintains grid column definition rows. Template gives an empty table with six
 * per-user state columns plus a column's settings. UpdateDbNames adds an alias and a
 * query-qualified name to each row. The Backup methods copy the per-user values into columns with
 * a "2" suffix, and Save and Save_Search compare against those copies, so a backup must be taken
 * before the values are edited and saved. Only changed values are then written to susers_vfc.
 */
using System.Data;
using System.Collections;
using DravaTor;
namespace DravaTor.C {
	internal class GridColumns
	{
		/// <summary>
		/// The table already has alias and dbname2, so the DataTable overload of UpdateDbNames,
		/// which adds both, throws a DuplicateNameException on it.
		/// </summary>
		public static DataTable Template () {
			DataTable result = new DataTable ();
			result.Columns.Add ("id", typeof (int));
			result.Columns.Add ("selectedvalue");
			result.Columns.Add ("selectedvalue_mobile");
			result.Columns.Add ("search");
			result.Columns.Add ("selectedpage", typeof (int));
			result.Columns.Add ("selectedfrom", typeof (int));
			result.Columns.Add ("selectedrank", typeof (int));

			result.Columns.Add ("columnid", typeof (int));
			result.Columns.Add ("form", typeof (int));
			result.Columns.Add ("system");
			result.Columns.Add ("name");
			result.Columns.Add ("name2");
			result.Columns.Add ("dbname");
			result.Columns.Add ("dbname2");
			result.Columns.Add ("alias");
			result.Columns.Add ("type");
			result.Columns.Add ("validation");
			result.Columns.Add ("multipleassignment");
			result.Columns.Add ("readonly");
			result.Columns.Add ("hidden");
			result.Columns.Add ("symbol");
			result.Columns.Add ("alignment", typeof (int));
			result.Columns.Add ("width");
			result.Columns.Add ("time");
			result.Columns.Add ("dayprefix");
			result.Columns.Add ("allowchanges");
			result.Columns.Add ("pdf");
			result.Columns.Add ("editmode");
			result.Columns.Add ("hidefooter");
			result.Columns.Add ("showfilter");
			result.Columns.Add ("filterquery", typeof (int));
			result.Columns.Add ("filterrpp", typeof (int));
			result.Columns.Add ("filtergroup", typeof (int));
			result.Columns.Add ("def");
			result.Columns.Add ("visible");

			return result;
		}

		/// <summary>
		/// dbname2 is prefixed with J(i+1) when the row's form matches join i, otherwise with the
		/// main form's DbName. Example: dbname "price" in the form of the second join gives
		/// "J2.price". Call it once per table, since the columns are added unconditionally.
		/// </summary>
		public static void UpdateDbNames (DataTable columns, QueryBuilder qb) {
			columns.Columns.Add ("alias");
			columns.Columns.Add ("dbname2");
			foreach (DataRow row in columns.Rows) {
				row["alias"] = ColumnInfo.GetAlias (row);
				bool found = false;
				if (qb.Joins != null) {
					for (int i = 0; i < qb.Joins.Count; i++) {
						// Forms are compared as strings and the first matching join wins.
						if ((((DataRow) qb.Joins [i]) ["form"]).ToString () == row ["form"].ToString ()) {
							row["dbname2"] = "J" + (i + 1) + "." + (row["dbname"]);
							found = true;
							break;
						}
					}
				}
				if (!found)
					row["dbname2"] = qb.FormInfo.DbName + "." + (row["dbname"]);
			}
		}

		/// <summary>
		/// Rows may come from several tables; columns are added to each row's table only when alias
		/// is missing, so repeated calls are possible.
		/// </summary>
		public static void UpdateDbNames (ArrayList columns, QueryBuilder qb) {
			foreach (DataRow row in columns) {
				if (!row.Table.Columns.Contains ("alias")) {
					row.Table.Columns.Add ("alias");
					row.Table.Columns.Add ("dbname2");
				}
				row["alias"] = ColumnInfo.GetAlias (row);
				bool found = false;
				if (qb.Joins != null) {
					for (int i = 0; i < qb.Joins.Count; i++) {
						if ((((DataRow) qb.Joins [i]) ["form"]).ToString () == row ["form"].ToString ()) {
							row["dbname2"] = "J" + (i + 1) + "." + (row["dbname"]);
							found = true;
							break;
						}
					}
				}
				if (!found)
					row["dbname2"] = qb.FormInfo.DbName + "." + (row["dbname"]);
			}
		}

		/// <summary>
		/// History columns get no qualifier: dbname2 equals dbname.
		/// </summary>
		public static void UpdateDbNames_History (DataTable columns) {
			columns.Columns.Add ("alias");
			columns.Columns.Add ("dbname2");
			foreach (DataRow row in columns.Rows) {
				row["alias"] = ColumnInfo.GetAlias (row);
				row["dbname2"] = row["dbname"];
			}
		}

		/// <summary>
		/// The per-user fields that are backed up and saved per row.
		/// </summary>
		static string[] usercolumns = new string[] { "selectedvalue", "selectedvalue_mobile", "search", "selectedpage", "selectedfrom", "selectedrank" };

		public static void BackupUserColumns (DataTable columns) {
			foreach (string usercolumn in usercolumns) {
				// Each copy keeps the original column's type.
				columns.Columns.Add (usercolumn + "2", columns.Columns[usercolumn].DataType);
				foreach (DataRow row in columns.Rows)
					row[usercolumn + "2"] = row[usercolumn];
			}
		}

		public static void BackupUserColumns (ArrayList columns) {
			foreach (string usercolumn in usercolumns)
				foreach (DataRow row in columns) {
					if (!row.Table.Columns.Contains (usercolumn + "2"))
						row.Table.Columns.Add (usercolumn + "2", row.Table.Columns[usercolumn].DataType);
					row[usercolumn + "2"] = row[usercolumn];
				}
		}

		/// <summary>
		/// A row whose id parses to 0 has no susers_vfc record and is skipped. Each user column is
		/// compared with its "2" copy as text, and only differing ones are added; nothing is
		/// executed when none changed.
		/// </summary>
		public static void Save (DataRow row, DbCommand cmd) {
			if (Parser.ToInt32 (row ["id"]) == 0)
				return;
			DataSaver ds = new DataSaver ("susers_vfc", (int) row ["id"], cmd);
			foreach (string usercolumn in usercolumns)
				if (row[usercolumn].ToString () != row[usercolumn + "2"].ToString ())
					ds.Add (usercolumn, row[usercolumn]);
			if (!ds.Empty)
				ds.Execute ();
		}

		public static void BackupUserColumns_Search (DataTable columns) {
			columns.Columns.Add ("search2", columns.Columns["search"].DataType);
			foreach (DataRow row in columns.Rows)
				row["search2"] = row["search"];
		}

		public static void BackupUserColumns_Search (ArrayList columns) {
			foreach (DataRow row in columns) {
				if (!row.Table.Columns.Contains ("search2"))
					row.Table.Columns.Add ("search2", row.Table.Columns["search"].DataType);
				row["search2"] = row["search"];
			}
		}

		/// <summary>
		/// Writes the bool's text form only when it differs from the backup read as a bool, so
		/// BackupUserColumns_Search must run first.
		/// </summary>
		public static void Save_Search (DataRow row, bool value, DbCommand cmd) {
			if (Parser.ToInt32 (row ["id"]) == 0 || value == Parser.ToBool (row ["search2"]))
				return;
			DataSaver ds = new DataSaver ("susers_vfc", (int) row ["id"], cmd);
			ds.Add ("search", value.ToString ());
			ds.Execute ();
		}
	}
}
