/*
 * Copies a record's values into a table of another database, reached through SQL Server or OLE DB,
 * and manages the sexport and sexportcolumns rows that describe how. Static helpers build id lists
 * and WHERE conditions, assemble the column set for a data export, trim queried data to those
 * columns, and read, count or queue deletion of export definitions. An instance loads one sexport
 * row, found by its own id or by its form, together with its column mappings. Save and Delete then
 * open a new connection from the stored connection string and write or remove the target record
 * keyed by id2. Save computes each mapped value through Value.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using DravaTor.C;

namespace DravaTor.C
{
	public class Export
	{
		/// <summary>
		/// Tells FromCache and the static Delete whether the id they get is an sexport id or a form
		/// id.
		/// </summary>
		public enum Type {Form = 0, ID = 1}

		/// <summary>
		/// Driver codes compared against the loaded driver field; with any other value Save and
		/// Delete open no connection.
		/// </summary>
		public const int Sql = 0;
		public const int Access2000 = 2;

		#region Functions

		/// <summary>
		/// Walks the rows in order and, within each row, the named columns in order, skipping empty
		/// and "0" values. Example: rows {a=5,b=0} and {a=7,b=""} with dbnames a,b give "5,7"; an
		/// empty table gives "".
		/// </summary>
		public static string ids(DataTable values, params string[] dbnames)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			foreach (DataRow row in values.Rows)
			{
				foreach (string dbname in dbnames)
				{
					string v = row[dbname].ToString();

					if (v.Length != 0 && v != "0")
					{
						if (sb.Length != 0) sb.Append(",");

						sb.Append(v);
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Empty values are skipped. One value gives "dbname = v", several give "dbname IN (...)",
		/// and none gives "0=1", which matches no row. Example: c("id","3","","8") returns "id IN
		/// (3,8)".
		/// </summary>
		public static string c(string dbname, params string[] values)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			foreach (string v in values)
			{
				if (v.Length != 0)
				{
					if (sb.Length != 0) sb.Append(",");

					sb.Append(v);
				}
			}

			if (sb.Length != 0)
			{
				if (sb.ToString().IndexOf(',') != -1) return dbname +" IN ("+ sb.ToString() +")";
				else return dbname +" = "+ sb.ToString();
			}
			else return "0=1";
		}

		/// <summary>
		/// Has three outcomes. With history it returns the history columns, topped by the colour
		/// column, and no ID rows. With allcolumns the final order is colour, (ID), (PID), then the
		/// form columns. Otherwise it returns the rights table, with the colour row on top. With
		/// joins, names are switched to their join aliases (jdbname).
		/// </summary>
		public static DataTable GetColumns(QueryBuilder qb, bool allcolumns, bool history, bool colorcolumn, User user, DbConnection conn)
		{
			DataTable columns = ColumnInfo.Get(qb, false, true, user, conn);

			ColumnInfo.CalculateJDbName(qb, columns);

			if (history)
			{
				ColumnInfo.InsertHistoryColumns(columns, false, false, user);

				if (colorcolumn && qb.ColorColumnInfo.ID != 0)
				{
					DataRow rowColor = columns.NewRow();
					rowColor["id"] = qb.ColorColumnInfo.ID;
					rowColor["dbname"] = qb.ColorColumnInfo.DbName;
					rowColor["type"] = "TextBox";
					rowColor["validation"] = "String";
					rowColor["colorpicker"] = true.ToString();

					columns.Rows.InsertAt(rowColor, 0);
				}

				return columns;
			}

			if (allcolumns)
			{
				// (PID) is inserted at 0 first, so (ID), inserted at 0 next, ends up above it.
				DataRow rowID2 = columns.NewRow();
				rowID2["id"] = -1;
				rowID2["form"] = -1;
				rowID2["name"] = "(PID)";
				rowID2["dbname"] = "pid";
				rowID2["type"] = "TextBox";
				rowID2["validation"] = "Integer";
				// jdbname is set only when joins exist, because only then does the loop at the end
				// copy jdbname into dbname.
				if (qb.Joins != null && qb.Joins.Count != 0) rowID2["jdbname"] = "pid";
				columns.Rows.InsertAt(rowID2, 0);
			
				DataRow rowID = columns.NewRow();
				rowID["id"] = 1;
				rowID["form"] = -1;
				rowID["name"] = "(ID)";
				rowID["dbname"] = "id";
				rowID["type"] = "TextBox";
				rowID["validation"] = "Integer";
				if (qb.Joins != null && qb.Joins.Count != 0) rowID["jdbname"] = "id";
				columns.Rows.InsertAt(rowID, 0);
			}

			if (colorcolumn && qb.ColorColumnInfo.ID != 0)
			{
				DataRow rowColor = columns.NewRow();
				rowColor["id"] = qb.ColorColumnInfo.ID;
				rowColor["dbname"] = qb.ColorColumnInfo.DbName;
				rowColor["type"] = "TextBox";
				rowColor["validation"] = "String";
				rowColor["colorpicker"] = true.ToString();

				// The colour row takes the join alias of the matching form column, so it names the
				// same result column as the rest.
				if (qb.Joins != null && qb.Joins.Count != 0)
				{
					foreach (DataRow row in columns.Rows)
					{
						if ((int)row["id"] == qb.ColorColumnInfo.ID)
						{
							rowColor["jdbname"] = row["jdbname"];
							break;
						}
					}
				}

				columns.Rows.InsertAt(rowColor, 0);
			}

			if (allcolumns)
			{
				if (qb.Joins != null && qb.Joins.Count != 0)
				{
					foreach (DataRow row in columns.Rows)
					{
						// Every row, the pseudo-rows included, is renamed to its join alias so the
						// names match the joined query's columns.
						row["dbname"] = row["jdbname"];
					}
				}
		
				return columns;
			}
			else
			{
				DataTable rights = ColumnInfo.Columns(qb, Right.Manage, true, false, false, user, conn);

				if (colorcolumn && qb.ColorColumnInfo.ID != 0)
				{
					// The rights table has no colorpicker column of its own, so the column is
					// added before the colour row is filled.
					rights.Columns.Add("colorpicker", typeof(bool));

					DataRow rowColor = rights.NewRow();
					rowColor["id"] = 0;
					rowColor["columnid"] = qb.ColorColumnInfo.ID;
					rowColor["form"] = qb.ColorColumnInfo.Form;
					rowColor["dbname"] = qb.ColorColumnInfo.DbName;
					rowColor["type"] = "TextBox";
					rowColor["validation"] = "String";
					rowColor["colorpicker"] = true;

					rights.Rows.InsertAt(rowColor, 0);
				}

				if (qb.Joins != null && qb.Joins.Count != 0)
				{
					foreach (DataRow rrow in rights.Rows)
					{
						foreach (DataRow row in columns.Rows)
						{
							// Rights rows are matched to form columns by columnid; a row with no
							// match keeps its own dbname.
							if ((int)rrow["columnid"] == (int)row["id"])
							{
								rrow["dbname"] = row["jdbname"];
								break;
							}
						}
					}
				}

				return rights;
			}
		}

		/// <summary>
		/// Runs the query and optionally removes duplicate rows. It then drops every non-system
		/// result column that no row of columns names (case-insensitive). When replaceNgef2 is set,
		/// it also expands ngef2/ngefx2 values in read-only hidden text columns.
		/// </summary>
		public static DataTable GetData(QueryBuilder qb, string query, DataTable columns, bool replaceNgef2, User user, DbConnection conn)
		{
			DataTable data = Data.Get_Infinite(query, conn);
            if (qb.Distinct) DataSaverSynchro.DistinctEntries(data);

            for (int c = 0; c < data.Columns.Count; c ++)
			{
				string dbname = data.Columns[c].ColumnName.ToLower();
				// The record id is read from "id" unless the column supplies its own id alias.
				string dbnameid = "id";

				if (!DravaTor.DbName.System(dbname))
				{
					bool dbname_found = false;
					bool read_ngef_id = false;

					foreach (DataRow row in columns.Rows)
					{
						if (row["dbname"].ToString().ToLower() == dbname)
						{
							if (replaceNgef2)
							{
								if (row["type"].ToString() == "TextBox" || row["type"].ToString() == "TextArea")
								{
									if (Parser.ToBool(row["readonly"]) && Parser.ToBool(row["hidden"]))
									{
										dbnameid = ColumnInfo.GetAlias_ID(row);
										read_ngef_id = true;
									}
								}
							}

							dbname_found = true;
							break;
						}
					}

					if (!dbname_found)
					{
						data.Columns.RemoveAt(c);
						// Removing a column shifts the later ones left, so the index is stepped
						// back to revisit the same position.
						c -= 1;
					}
					else if (read_ngef_id)
					{
						foreach (DataRow datarow in data.Rows)
						{
							string value = datarow[c].ToString();

							if (value.StartsWith("ngef2(") && value.EndsWith(")"))
							{
								// Example: "ngef2(abc)" has length 10, so Substring(6, 3) yields
								// "abc"; with id 12 it becomes "ngef(abc, 12)" before evaluation.
								value = "ngef("+ value.Substring(6, value.Length - 7) +", "+ Parser.ToInt32(datarow[dbnameid]) +")";
								StringAnalyzer.Eval(ref value, null, null, null, null, null, false, false, user, conn);
								datarow[c] = value;
							}
							else if (value.StartsWith("ngefx2(") && value.EndsWith(")"))
							{
								// Same as above, with offsets 7 and 8 for the longer "ngefx2("
								// prefix.
								value = "ngefx("+ value.Substring(7, value.Length - 8) +", "+ Parser.ToInt32(datarow[dbnameid]) +")";
								StringAnalyzer.Eval(ref value, null, null, null, null, null, false, false, user, conn);
								datarow[c] = value;
							}
						}
					}
				}
			}

			return data;
		}

		public static DataTable Get(int form, DbConnection conn)
		{
			return Data.Get("SELECT id, name FROM sexport WHERE form = "+ form, conn);
		}

		public static int Count(int form, DbConnection conn)
		{
			return Data.ExecuteScalar2("SELECT COUNT(*) FROM sexport WHERE form = "+ form, conn);
		}

		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
		{
			Cache.Clear("sexport", 0, disableCacheForAWhile, conn);
		}

		/// <summary>
		/// Returns null for id 0. By form it returns the first export found for that form: a direct
		/// query when the cache is off, otherwise a scan of the cached table.
		/// </summary>
		public static DataRow FromCache(int id, Type type, DbConnection conn)
		{
			if (id == 0) return null;

			if (type == Type.ID) return Cache.DataRow("sexport", 0, "", "id", id, conn);
			else
			{
				if (!Cache.UseCache("sexport", 0, conn))
				{
                    DataTable data = Data.Get("SELECT * FROM sexport WHERE form = " + id, conn);
					
					if (data.Rows.Count != 0) return data.Rows[0];
					else return null;
				}

				DataTable data2 = Cache.DataTable("sexport", 0, "", "id", conn);

				foreach (DataRow row in data2.Rows)
				{
					if ((int)row["form"] == id) return row;
				}

				return null;
			}
		}

		#endregion

		#region Private members

		public FormInfo FormInfo;
		/// <summary>
		/// Rows of sexportcolumns plus dbname_source; stays null when no export was found, which
		/// makes both Save overloads return at once.
		/// </summary>
		private DataTable columns = null;
		private int export = 0, driver = 0;
		private string name = "", cs = "", dbname = "";
		/// <summary>
		/// Created on first numeric conversion in Value with the user's language.
		/// </summary>
		private LexicalAnalyzer la = null;
		private User user;

		#endregion

		#region Constructor, dispose

		/// <summary>
		/// Opens and closes its own connection only when conn is null; a passed connection is left
		/// open.
		/// </summary>
		public Export(int id, Type type, User user, DbConnection conn)
		{
			bool local = conn == null;

			if (local)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}
		
			this.user = user;

			DataRow rowExport = FromCache(id, type, conn);

			if (rowExport != null)
			{
				export = Parser.ToInt32(rowExport["id"]);
				FormInfo = new FormInfo(Parser.ToInt32(rowExport["form"]), true, conn);
			
				name = rowExport["name"].ToString();
				driver = Parser.ToInt32(rowExport["driver"]);
				cs = rowExport["cs"].ToString();
				dbname = rowExport["dbname"].ToString();

				columns = Data.Get("SELECT sexportcolumns.*, scolumns.dbname AS dbname_source FROM sexportcolumns LEFT JOIN scolumns ON sexportcolumns.columnid = scolumns.id WHERE export = "+ export, conn);

				foreach (DataRow row in columns.Rows)
				{
					int columnid = Parser.ToInt32(row["columnid"]);

					// Column id -3 takes its source value from the pid2 field of newdata.
					if (columnid == -3) row["dbname_source"] = "pid2";
				}
            }
            else FormInfo = new FormInfo(0, conn);
		

			if (local)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		public void Dispose()
		{
			if (columns != null) { columns.Dispose(); columns = null; }
		}

		#endregion

		#region Implementation

		public void Save(DataTable history, DataTable newdata, DbConnection conn2)
		{
            // Nothing is written when there is no export or History.Change reports no difference
            // between history and newdata.
            if (columns == null || !History.Change(history, newdata)) return;

			int id2 = Parser.ToInt32(newdata.Rows[0]["id2"]);
			object value;
		
			if (driver == Sql)
			{
				SqlConnection conn = new SqlConnection(cs);
				conn.Open();

				SqlCommand cmd = new SqlCommand();
				cmd.Connection = conn;

				try
				{
					DataSaverSql saver = new DataSaverSql(dbname, id2, cmd);

					foreach (DataRow row in columns.Rows)
					{
						value = Value(id2, row, newdata, conn2);

						// A null from Value means the field is left out; DBNull is written as an
						// empty value.
						if (value != null)
							saver.Add(row["dbname"].ToString(), value);
                    }

					// The id returned by Execute is stored back into newdata below, so later calls
					// address the same target record.
					id2 = saver.Execute();
				}
				catch (Exception ex)
				{
					// The command and connection are released before the error is rethrown with
					// the export's name prefixed to the driver message.
					cmd.Dispose();

					conn.Close();
					conn.Dispose();

					throw new Exception(string.Format(user.Dictionary[338], name) + ex.Message);
				}

				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}
			else if (driver == Access2000)
			{
				OleDbConnection conn = new OleDbConnection(cs);
				conn.Open();

				OleDbCommand cmd = new OleDbCommand();
				cmd.Connection = conn;

				try
				{
					DataSaverOle saver = new DataSaverOle(dbname, id2, cmd);

					foreach (DataRow row in columns.Rows)
					{
						value = Value(id2, row, newdata, conn2);

						if (value != null)
							saver.Add(row["dbname"].ToString(), value);
					}

					id2 = saver.Execute();
				}
				catch (Exception ex)
				{
					cmd.Dispose();

					conn.Close();
					conn.Dispose();

					throw new Exception(string.Format(user.Dictionary[338], name) + ex.Message);
				}

				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}

			newdata.Rows[0]["id2"] = id2;
		}

		/// <summary>
		/// Updates only the mappings affected by one column: those sourced from ci directly or
		/// whose script mentions #DbName#. It needs an existing id2 and runs Execute only if at
		/// least one value was added.
		/// </summary>
		public void Save(ColumnInfo ci, DataTable newdata, DbConnection conn2)
		{
			if (columns == null)
				return;

			int id2 = Parser.ToInt32(newdata.Rows[0]["id2"]);
			if (id2 == 0) return;

			bool changed = false;
			object value;
		
			if (driver == Sql)
			{
				SqlConnection conn = new SqlConnection(cs);
				conn.Open();

				SqlCommand cmd = new SqlCommand();
				cmd.Connection = conn;

				try
				{
					DataSaverSql saver = new DataSaverSql(dbname, id2, cmd);

					foreach (DataRow row in columns.Rows)
					{
						if (Parser.ToInt32(row["columnid"]) == ci.ID || row["value"].ToString().IndexOf("#"+ ci.DbName +"#") != -1)
						{
							value = Value(id2, row, newdata, conn2);

							if (value != null)
							{
								changed = true;
								saver.Add(row["dbname"].ToString(), value);
							}
						}
					}

					if (changed)
						saver.Execute();
				}
				catch (Exception ex)
				{
					cmd.Dispose();

					conn.Close();
					conn.Dispose();

					throw new Exception(string.Format(user.Dictionary[338], name) + ex.Message);
				}

				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}
			else if (driver == Access2000)
			{
				OleDbConnection conn = new OleDbConnection(cs);
				conn.Open();

				OleDbCommand cmd = new OleDbCommand();
				cmd.Connection = conn;

				try
				{
					DataSaverOle saver = new DataSaverOle(dbname, id2, cmd);

					foreach (DataRow row in columns.Rows)
					{
						if (Parser.ToInt32(row["columnid"]) == ci.ID || row["value"].ToString().IndexOf("#"+ ci.DbName +"#") != -1)
						{
							value = Value(id2, row, newdata, conn2);

							if (value != null)
							{
								changed = true;
								saver.Add(row["dbname"].ToString(), value);
							}
						}
					}

					if (changed)
						saver.Execute();
				}
				catch (Exception ex)
				{
					cmd.Dispose();

					conn.Close();
					conn.Dispose();

					throw new Exception(string.Format(user.Dictionary[338], name) + ex.Message);
				}

				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// A mapped column returns the raw newdata value of its source field. A script is evaluated
		/// against newdata and converted by dbtype. On an existing record (id2 != 0), a result
		/// equal to the script returns null, so the field is skipped. Example: "#qty#" evaluating
		/// to "4" as Integer returns 4; an empty script or unknown dbtype gives DBNull.
		/// </summary>
		private object Value(int id2, DataRow column, DataTable newdata, DbConnection conn2)
		{
			if (Parser.ToInt32(column["columnid"]) != 0)
			{
				return newdata.Rows[0][column["dbname_source"].ToString()];
			}
			else
			{
				string script = column["value"].ToString();
				string value;
				string value0 = script;

				value = script;

				if (script != "")
				{
					StringAnalyzer.Eval(ref value, newdata, null, null, null, null, false, false, user, conn2);
					
					switch (column["dbtype"].ToString())
					{
						case "String":
						{
							if (id2 != 0 && value == value0) return null;
							else return value;
						}
						case "Integer":
						{
							if (id2 != 0 && value == value0) return null;
							else
							{
								if (la == null) la = new LexicalAnalyzer(user.Language);
								return la.ToInt32(value);
							}
						}
						case "Double":
						{
							if (id2 != 0 && value == value0) return null;
							else
							{
								if (la == null) la = new LexicalAnalyzer(user.Language);
								return la.ToDouble(value);
							}
						}
						case "Date":
						{
							if (id2 != 0 && value == value0) return null;
							else
							{
								// A date that fails to parse is reported through the localized
								// message 478 with the value.
								try {return Parser.ToDateTime2(value); }
								catch{ throw new Exception(string.Format(user.Dictionary[478], value)); }
							}
						}
					}

					return DBNull.Value;
				}
				else return DBNull.Value;
			}
		}

		/// <summary>
		/// Deletes the target record with id id2 from the export table; id2 0 does nothing.
		/// </summary>
		public void Delete(int id2)
		{
			if (id2 == 0) return;

			if (driver == Sql)
			{
				SqlConnection conn = new SqlConnection(cs);
				conn.Open();

				SqlCommand cmd = new SqlCommand("DELETE FROM "+ dbname +" WHERE id = "+ id2, conn);
					
				try { cmd.ExecuteNonQuery(); }
				catch (Exception ex)
				{
					cmd.Dispose();

					conn.Close();
					conn.Dispose();

					throw new Exception(string.Format(user.Dictionary[338], name) + ex.Message);
				}

				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}
			else if (driver == Access2000)
			{
				OleDbConnection conn = new OleDbConnection(cs);
				conn.Open();

				OleDbCommand cmd = new OleDbCommand("DELETE FROM "+ dbname +" WHERE id = "+ id2, conn);
					
				try { cmd.ExecuteNonQuery(); }
				catch (Exception ex)
				{
					cmd.Dispose();

					conn.Close();
					conn.Dispose();

					throw new Exception(string.Format(user.Dictionary[338], name) + ex.Message);
				}

				cmd.Dispose();

				conn.Close();
				conn.Dispose();
			}
		}

		#endregion

		#region Properties

		public int ID { get { return export; } }
		public string Name { get { return name; } }
		public int Driver { get { return driver; } }
		public string ConnectionString { get { return cs; } }
		public string DbName { get { return dbname; } }

		#endregion

		/// <summary>
		/// Reads the mapping of one target field of an export; quotes in dbname are doubled, and
		/// null is matched as ''. If no row exists, an empty ColumnXValue is returned.
		/// </summary>
		public static ColumnXValue Get(int export, string dbname, DbConnection conn)
		{
			ColumnXValue o = new ColumnXValue();
            
			DbRow row = new DbRow("SELECT * FROM sexportcolumns WHERE export = " + export + " AND dbname = '" + (dbname == null ? "" : dbname.Replace("'", "''")) + "'", conn);

			if (row.Read())
			{
				o.Column = Parser.ToInt32(row["columnid"]);
				o.Value = row["value"].ToString();
			}

			return o;
		}

		/// <summary>
		/// Only queues statements on ds; nothing runs here. The column rows are queued before their
		/// export row, and by form every export of that form is queued.
		/// </summary>
		public static void Delete(int id, Type type, MultipleDataSaver ds, DbConnection conn)
		{
			if(type == Type.Form)
			{
				global::System.Collections.ArrayList ids = Rights.Ids("SELECT id FROM sexport WHERE form = " + id, conn);

                foreach(int cid in ids)
				{
					ds.Add("DELETE FROM sexportcolumns WHERE export = " + cid);
					ds.Add("DELETE FROM sexport WHERE id = " + cid);
				}
			}
			else
			{
				ds.Add("DELETE FROM sexportcolumns WHERE export = " + id);
				ds.Add("DELETE FROM sexport WHERE id = " + id);
			}
		}
	}
}
