/*
 * Loads one column definition from the cached scolumns metadata, after a rights check, into public
 * fields, and offers static helpers that build column tables for forms, joined queries, users'
 * saved view fields, history grids, pickers, portlets and mails. Most helpers that change metadata
 * queue SQL statements on a MultipleDataSaver supplied by the caller, who runs them later; Convert
 * runs its own batch and then clears the caches. Helpers that accept a null DbConnection open
 * their own and close it before returning. An instance keeps the FormInfo it loads and the value
 * lists it builds, so each is filled at most once.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Web.UI.WebControls;
using DravaTor;

namespace DravaTor.C
{
	/// <summary>
	/// Public fields mirror one scolumns row. A few field names differ from their source columns:
	/// WeekNumber is read from pdf and MultiCalendar from alternatecolor. An ID of 0 means no row
	/// was loaded.
	/// </summary>
	public class ColumnInfo
	{
		/// <summary>
		/// FormInfo of the owning form. Init fills it when loadFormInfo is true; otherwise the
		/// FormInfo property creates it on first use.
		/// </summary>
		private FormInfo fi;
		/// <summary>
		/// Built-in columns use 1, -1, -2, -3 and -4. Real columns use ids above 1. The value 0
		/// means the id was 0, rights were denied or no row matched.
		/// </summary>
		public int ID;
		public int Form;
		public int Alignment;
		public int ExtendedMAX1;
		public int FilterQuery;
		public int FilterRpp;
		public int FilterGroup;
		public int PickerRpp;
		public int Query;
		public int Rows;
		public int MaxLength;
		public int ValuesType;
		public int ValuesQuery;
		public bool System;
		public bool Index;
		public bool ReadOnly;
		public bool Hidden;
		public bool Time;
		public bool DayPrefix;
		public bool WeekNumber;
		public bool EditMode;
		public bool HideFooter;
		public bool MultiCalendar;
		public bool Default_UseEver;
		public bool ShowFilter;
		public bool MultipleAssignment;
		public bool Visible;
		public bool PickerNewRecord;
		public bool PickerEditRecords;
		public bool DeactivateSearch;
		public bool PickerAddValue;
		public bool RequiredField;
		public bool AllowChanges;
		public string Name;
		public string DbName;
		/// <summary>
		/// Set to "c" + ID when ID is above 1 and to DbName otherwise, the same rule GetAlias
		/// applies to data rows.
		/// </summary>
		public string Alias;
		public string Type;
		public string Validation;
		public string DbType;
		public string Values;
		public string Symbol;
		public string Width;
		public string Default;
		public string Default_Type;
		public string MinIndex;
		public string PickerToolTip;
		public string IndexColumns;

		/// <summary>
		/// Builds the select alias for a column row, so columnid 1 with dbname "id" gives "id" and
		/// columnid 42 gives "c42". Built-in negative ids also keep their dbname. The cast needs
		/// columnid to hold a boxed int and throws InvalidCastException for other types.
		/// </summary>
		public static string GetAlias(DataRow column)
		{
			if((int)column["columnid"]<=1)
				return column["dbname"].ToString();
			else
				return "c" + column["columnid"];
		}

		/// <summary>
		/// Same rule as the DataRow overload, for rows read through a DataView.
		/// </summary>
		public static string GetAlias(DataRowView column)
		{
			if((int)column["columnid"]<=1)
				return column["dbname"].ToString();
			else
				return "c" + column["columnid"];
		}

		/// <summary>
		/// Returns the SQL reference for this column inside the query of qb. With view set, the
		/// alias alone is used. Otherwise the first join whose form equals Form gives a "J" prefix
		/// numbered from 1, and all other columns are qualified with the main form's table name.
		/// For example, Form 7 with join forms [5, 7] gives "J2." + DbName. Because joins are
		/// searched first, a join of the main form itself takes precedence over the table name.
		/// </summary>
		public string DbName2(QueryBuilder qb, bool view)
		{
			if(view)
				return Alias;
			else if(qb.Joins!=null)
			{
				for(int i=0; i<qb.Joins.Count; i++)
				{
					// Both sides are compared as strings, so the comparison does not depend on the
					// boxed type of the join row's form value.
					if(((DataRow)qb.Joins[i])["form"].ToString()==Form.ToString())
						return "J" + (i+1) + "." + DbName;
				}
			}

			return qb.FormInfo.DbName + "." + DbName;
		}

		/// <summary>
		/// Maps a qualified name to the id alias of the table it points at. "J1.x" gives "id1",
		/// "J3.x" gives "id4", and any name that does not start with J, or has no dot, gives "id".
		/// Because J1 maps to id1 and Jn to id(n+1) for n above 1, no join yields "id2".
		/// </summary>
		public static string GetAlias_ID(string dbname2)
		{
			string alias_id = "id";

			if(dbname2.StartsWith("J"))
			{
				int n;
				if((n = dbname2.IndexOf('.'))!=-1)
				{
					// The join number is the text between the leading "J" and the first dot, so
					// "J12.price" yields "12" and the alias "id13".
					string jid = dbname2.Substring(1, n-1);
					if(jid=="1")
						alias_id += jid;
					else
						alias_id += (Parser.ToInt32(jid) + 1);
				}
			}

			return alias_id;
		}

		/// <summary>
		/// Row-based variant with the same mapping. A dbname2 column takes precedence. Otherwise
		/// the jid column decides: a DBNull jid appends an empty string and leaves "id", jid 1
		/// gives "id1" and jid 2 gives "id3". A table without either column gives "id".
		/// </summary>
		public static string GetAlias_ID(DataRow column)
		{
			if(column.Table.Columns.Contains("dbname2"))
				return GetAlias_ID(column["dbname2"].ToString());

			string alias_id = "id";
			if(column.Table.Columns.Contains("jid"))
			{
				if(column["jid"]==DBNull.Value || (int)column["jid"]==1)
					alias_id += column["jid"];
				else
					alias_id += ((int)column["jid"] + 1);
			}
			return alias_id;
		}

		/// <summary>
		/// Id 0 has no stored rights, so Rights.Default is returned. Any other id loads its entries
		/// from scolumns_rights.
		/// </summary>
		public static ArrayList LoadRights(int id, DbConnection conn)
		{
			if(id!=0)
				return Rights.Load("scolumns_rights", "columnid", id, conn);
			else
				return Rights.Default;
		}

		/// <summary>
		/// Clears slot 0 of the scolumns cache with the caller's disable flag and slots 1 and 2
		/// without it. Conditions, rights and the default column cache are cleared as well, so
		/// every cached view of column metadata is refreshed together.
		/// </summary>
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
		{
			Cache.Clear("scolumns", 0, disableCacheForAWhile, conn);
			Cache.Clear("scolumns", 1, false, conn);
			Cache.Clear("scolumns", 2, false, conn);

			Cache.Clear("scolumns_conditions", 0, disableCacheForAWhile, conn);
			Cache.Clear("scolumns_rights", 0, disableCacheForAWhile, conn);

			DefaultColumns.ClearCache(disableCacheForAWhile, conn);
		}

		/// <summary>
		/// Looks up one row of the cached scolumns table, which is ordered by sortid and id. Init
		/// checks the result for null before using it.
		/// </summary>
		public static DataRow FromCache(int id, DbConnection conn)
		{
			return Cache.DataRow("scolumns", 0, "", "sortid, id", id, conn);
		}

		/// <summary>
		/// Name2 defaults to empty for built-in columns. QueryValues and QueryValues2 stay null
		/// until one of the InitQueryValues methods runs, and that null is the only check those
		/// methods use to avoid reloading.
		/// </summary>
		public string Name2 = "";
		public ArrayList QueryValues = null;
		public Hashtable QueryValues2 = null;

		public ColumnInfo(int id, bool useRights, DbConnection conn)
		{
			Init(id, useRights, false, conn);
		}

		/// <summary>
		/// Lets a caller that needs FormInfo load it on the same connection, instead of leaving the
		/// FormInfo property to load it later with a null connection.
		/// </summary>
		public ColumnInfo(int id, bool useRights, bool loadFormInfo, DbConnection conn)
		{
			Init(id, useRights, loadFormInfo, conn);
		}

		/// <summary>
		/// Id 0 returns at once and leaves every field at its default. The five built-in ids are
		/// filled from constants without touching the database. Every other id loads the cached row
		/// only when the rights check passes, so a denied or missing column keeps ID 0. When
		/// useRights is false, null is passed instead of User.Current.
		/// </summary>
		private void Init(int id, bool useRights, bool loadFormInfo, DbConnection conn)
		{
			if(id==0)
				return;

			// Built-in columns: 1 is ID, -1 PID, -2 PForm, -3 PID2 and -4 ID2. Each is an Integer
			// TextBox that is visible with the footer hidden. Form stays 0 for all of them.
			if(id==1 || id==-1 || id==-2 || id==-3 || id==-4)
			{
				ID = id;
				switch(id)
				{
					case 1:
						Name = "ID";
						DbName = Alias = "id";
						break;
					case -1:
						Name = "PID";
						DbName = Alias = "pid";
						break;
					case -2:
						Name = "PForm";
						DbName = Alias = "pform";
						break;
					case -3:
						Name = "PID2";
						DbName = Alias = "pid2";
						break;
					case -4:
						Name = "ID2";
						DbName = Alias = "id2";
						break;
				}
				Type = "TextBox";
				Validation = DbType = "Integer";
				HideFooter = true;
				Visible = true;
				return;
			}

			// The connection is closed here only when this method opened it, so a connection
			// passed in by the caller stays open for later work.
			bool close = conn==null;
			if(close)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			if(Rights.HasRights("scolumns_rights", "columnid", id, useRights ? User.Current : null, conn))
			{
				DataRow row = FromCache(id, conn);
				if(row!=null)
					Init(row);
			}

			// Runs whether or not a row was loaded, so a denied column still gets a FormInfo built
			// from Form 0.
			if(loadFormInfo)
				fi = new FormInfo(Form, conn);

			if(close)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// Scans the cached scolumns table in sortid order for the first row whose form and dbname
		/// match exactly. The loop stops at that row even when rights deny it, leaving ID 0 instead
		/// of trying later rows.
		/// </summary>
		public ColumnInfo(string dbname, int form, bool useRights, DbConnection conn)
		{
			bool close = conn==null;
			if(close)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			DataTable dt = Cache.DataTable("scolumns", 0, "", "sortid, id", conn);
			foreach(DataRow row in dt.Rows)
			{
				if(Parser.ToInt32(row["form"])==form && row["dbname"].ToString()==dbname)
				{
					if(Rights.HasRights("scolumns_rights", "columnid", (int)row["id"], useRights ? User.Current : null, conn))
						Init(row);
					break;
				}
			}

			if(close)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// Copies a full scolumns row into the fields. The row must hold every column named here,
		/// because the DataRow indexer throws ArgumentException for an unknown column name. Rows
		/// from FromCache and from the cached scolumns table qualify.
		/// </summary>
		private void Init(DataRow dr)
		{
			ID = (int)dr["id"];
			System = Parser.ToBool(dr["system"]);
			Form = Parser.ToInt32(dr["form"]);
			Name = dr["name"].ToString();
			Name2 = dr["name2"].ToString();
			DbName = dr["dbname"].ToString();
			// Same alias rule as GetAlias: column 15 gets "c15", while ids of 1 or below keep the
			// database name.
			Alias = ID>1 ? "c" + ID : DbName;
			Index = Parser.ToBool(dr["indexcolumn"]);
			IndexColumns = dr["indexcolumns"].ToString();
			Type = dr["type"].ToString();
			Values = dr["val"].ToString();
			Validation = dr["validation"].ToString();
			// DbType is not read from the row. It is derived from the control type and validation,
			// so it always stays consistent with those two values.
			DbType = DravaTor.DbType.GetType(Type, Validation);
			RequiredField = Parser.ToBool(dr["requiredfield"]);
			ReadOnly = Parser.ToBool(dr["readonly"]);
			Hidden = Parser.ToBool(dr["hidden"]);
			Symbol = dr["symbol"].ToString();
			Alignment = Parser.ToInt32(dr["alignment"]);
			Width = dr["width"].ToString();
			MaxLength = Parser.ToInt32(dr["maxlength"]);
			Rows = Parser.ToInt32(dr["rows"]);
			Time = Parser.ToBool(dr["time"]);
			DayPrefix = Parser.ToBool(dr["dayprefix"]);
			// The pdf column supplies WeekNumber; the names differ but the mapping is intended by
			// the code as written.
			WeekNumber = Parser.ToBool(dr["pdf"]);
			EditMode = Parser.ToBool(dr["editmode"]);
			AllowChanges = Parser.ToBool(dr["allowchanges"]);
			HideFooter = Parser.ToBool(dr["hidefooter"]);
			Default = dr["def"].ToString();
			Default_Type = dr["default_type"].ToString();
			ExtendedMAX1 = Parser.ToInt32(dr["extendedmax1"]);
			MinIndex = dr["minindex"].ToString();
			Default_UseEver = Parser.ToBool(dr["default_useever"]);
			ShowFilter = Parser.ToBool(dr["showfilter"]);
			FilterQuery = Parser.ToInt32(dr["filterquery"]);
			MultipleAssignment = Parser.ToBool(dr["multipleassignment"]);
			FilterRpp = Parser.ToInt32(dr["filterrpp"]);
			FilterGroup = Parser.ToInt32(dr["filtergroup"]);
			Visible = Parser.ToBool(dr["visible"]);
			PickerToolTip = dr["pickertooltip"].ToString();
			PickerRpp = Parser.ToInt32(dr["pickerrpp"]);
			PickerNewRecord = Parser.ToBool(dr["pickernr"]);
			PickerEditRecords = Parser.ToBool(dr["pickerer"]);
			DeactivateSearch = Parser.ToBool(dr["deactivatesearch"]);
			PickerAddValue = Parser.ToBool(dr["pickeraddvalue"]);
			Query = Parser.ToInt32(dr["query"]);
			// MultiCalendar comes from the alternatecolor column.
			MultiCalendar = Parser.ToBool(dr["alternatecolor"]);
			ValuesType = Parser.ToInt32(dr["values_type"]);
			ValuesQuery = Parser.ToInt32(dr["valuesquery"]);
		}

		/// <summary>
		/// Created on first read with a null connection when Init did not already load it. The
		/// instance keeps it for later reads.
		/// </summary>
		public FormInfo FormInfo
		{
			get
			{
				if(fi==null)
					fi = new FormInfo(Form, null);
				return fi;
			}
		}

		/// <summary>
		/// Creates a grid column row in the schema of columns, which must contain every field set
		/// here. The caller adds the row to the table. Booleans are stored as "True" or "False"
		/// strings, id 0 marks a row without a saved view field, search starts as true, and names
		/// are translated for user.
		/// </summary>
		public DataRow Row(DataTable columns, QueryBuilder qb, User user)
		{
			DataRow row = columns.NewRow();
			row["id"] = 0;
			row["search"] = true.ToString();
			row["columnid"] = ID;
			row["form"] = Form;
			row["system"] = System.ToString();
			row["name"] = user.Translate(Name);
			row["name2"] = user.Translate(Name2);
			row["dbname"] = DbName;
			// Without a query builder, dbname2 is the bare database name. With one, DbName2
			// qualifies it by join or table.
			row["dbname2"] = qb==null ? DbName : DbName2(qb, false);
			row["alias"] = Alias;
			row["type"] = Type;
			row["validation"] = Validation;
			row["multipleassignment"] = MultipleAssignment.ToString();
			row["readonly"] = ReadOnly.ToString();
			row["hidden"] = Hidden.ToString();
			row["symbol"] = Symbol;
			row["alignment"] = Alignment;
			row["width"] = Width;
			row["time"] = Time.ToString();
			row["dayprefix"] = DayPrefix.ToString();
			row["editmode"] = EditMode.ToString();
			row["hidefooter"] = HideFooter.ToString();
			row["showfilter"] = ShowFilter.ToString();
			row["filterquery"] = FilterQuery;
			row["filterrpp"] = FilterRpp;
			row["filtergroup"] = FilterGroup;
			row["def"] = Default;
			row["visible"] = Visible.ToString();
			return row;
		}

		/// <summary>
		/// Same as the full overload with no id filter.
		/// </summary>
		public static DataTable Get(int form, bool onlyDB, bool includeInvisible, bool useRights, User user, DbConnection conn)
		{
			return Get(form, onlyDB, includeInvisible, useRights, null, user, conn);
		}

		/// <summary>
		/// Returns the form's columns as a new table. The cache path filters cached rows in memory;
		/// the other path asks Rights.Get and then removes rows. In both paths onlyDB drops rows
		/// without a dbname, and a row is dropped as invisible only when it has a dbname and
		/// visible is false, so rows without a dbname pass the visibility test. The cache path
		/// checks rights for the user argument, while the database path uses User.Current when
		/// useRights is true.
		/// </summary>
		public static DataTable Get(int form, bool onlyDB, bool includeInvisible, bool useRights, string controls, User user, DbConnection conn)
		{
			DataTable dt;

			if(Cache.UseCache("scolumns", 0, conn))
			{
				ArrayList rows = Cache.ArrayList("scolumns", 0, "", "sortid, id", "form", form, conn);
				// With no cached rows for the form, an empty clone of the whole cached table still
				// gives callers the full scolumns schema.
				if(rows==null || rows.Count==0)
					dt = Cache.DataTable("scolumns", 0, "", "sortid, id", conn).Clone();
				else
				{
					ArrayList ids = null;
					// controls is a comma-separated id list. ids stays null for a null or empty
					// string, which disables the id filter. Entries are compared with row ids as
					// text, so "12,15" matches 12 and 15 but an entry with a leading space, such
					// as " 15", matches nothing.
					if(controls!=null && controls.Length!=0)
					{
						foreach(string control in controls.Split(','))
						{
							if(ids==null)
								ids = new ArrayList();
							ids.Add(control);
						}
					}

					// Rows are copied through ItemArray into a clone, so the cached rows
					// themselves are never modified or re-parented.
					dt = ((DataRow)rows[0]).Table.Clone();
					foreach(DataRow row in rows)
					{
						if(ids==null || ids.Contains(row["id"].ToString()))
						{
							if(!onlyDB || row["dbname"].ToString().Length!=0)
							{
								// For example, a hidden column with dbname "price" is dropped
								// unless includeInvisible is set, while a row with an empty dbname
								// is kept either way.
								if(includeInvisible || row["dbname"].ToString().Length==0 || Parser.ToBool(row["visible"]))
								{
									if(!useRights || Rights.HasRights("scolumns_rights", "columnid", (int)row["id"], user, conn))
										dt.Rows.Add(row.ItemArray);
								}
							}
						}
					}
				}
			}
			else
			{
				bool close = conn==null;
				if(close)
				{
					conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
				}

				// The optional id list goes into an IN clause, and rows are ordered by id here
				// rather than by sortid as in the cache path.
				dt = Rights.Get(false, "column", null, "scolumns.form = " + form + (controls!=null && controls.Length!=0 ? " AND scolumns.id IN (" + controls + ")" : ""), "id", useRights ? User.Current : null, conn);
				if(onlyDB || !includeInvisible)
				{
					// Rows are removed in place, and i is stepped back after each removal so the
					// row that moves into the freed index is still examined.
					for(int i=0; i<dt.Rows.Count; i++)
					{
						if((onlyDB && dt.Rows[i]["dbname"].ToString().Length==0) || (!includeInvisible && dt.Rows[i]["dbname"].ToString().Length!=0 && !Parser.ToBool(dt.Rows[i]["visible"])))
						{
							dt.Rows.RemoveAt(i);
							i--;
						}
					}
				}

				if(close)
				{
					conn.Close();
					conn.Dispose();
				}
			}

			// Names are translated in both paths, so user must not be null even when useRights is
			// false.
			Dictionary.TranslateNames2(dt, user.Language);
			return dt;
		}

		/// <summary>
		/// Collects the column ids the user may see in the query's main form and in each joined
		/// form, plus the fixed ids in include. The include text and every Rights.Get_ID result are
		/// joined without separators, split on commas, and each piece is parsed with
		/// Parser.ToInt32.
		/// </summary>
		private static ArrayList Ids(string include, QueryBuilder qb, User user, DbConnection conn)
		{
			ArrayList ids = new ArrayList();
			StringBuilder sb = new StringBuilder();
			sb.Append(include);
			sb.Append(Rights.Get_ID("column", "scolumns.form = " + qb.FormInfo.ID, false, user, conn));
			if(qb.Joins!=null)
			{
				for(int i=0; i<qb.Joins.Count; i++)
					sb.Append(Rights.Get_ID("column", "scolumns.form = " + Parser.ToInt32(((DataRow)qb.Joins[i])["form"]), false, user, conn));
			}

			foreach(string id in sb.ToString().Split(','))
				ids.Add(Parser.ToInt32(id));

			return ids;
		}

		/// <summary>
		/// Merges the main form's database columns with those of each joined form. Without joins
		/// the main table is returned unchanged. With joins, three columns are added: jid holds the
		/// join number (DBNull for main form rows), jdbname starts as the plain dbname, and
		/// jdbname2 holds the qualified "J" reference. For example, column "amount" of the second
		/// join becomes "J2.amount" with jid 2, and its name gets the translated form name in
		/// parentheses.
		/// </summary>
		public static DataTable Get(QueryBuilder qb, bool includeInvisible, bool useRights, User user, DbConnection conn)
		{
			DataTable dt = Get(qb.FormInfo.ID, true, includeInvisible, useRights, user, conn);
			if(qb.Joins==null || qb.Joins.Count==0)
				return dt;

			dt.Columns.Add("jid", typeof(int));
			dt.Columns.Add("jdbname");
			dt.Columns.Add("jdbname2");

			for(int i=0; i<qb.Joins.Count; i++)
			{
				int form = Parser.ToInt32(((DataRow)qb.Joins[i])["form"]);
				DataTable dt2 = Get(form, true, includeInvisible, useRights, user, conn);
				// Forms without visible database columns are skipped before their FormInfo is
				// loaded.
				if(dt2.Rows.Count!=0)
				{
					dt2.Columns.Add("jid", typeof(int));
					dt2.Columns.Add("jdbname");
					dt2.Columns.Add("jdbname2");

					FormInfo fi2 = new FormInfo(form, conn);
					foreach(DataRow row in dt2.Rows)
					{
						// The translated form name in parentheses makes otherwise identical column
						// names from different forms distinguishable in lists.
						row["name"] = user.Join(" ", row["name"], "(" + user.Translate(fi2.Name) + ")");
						row["jid"] = i+1;
						row["jdbname"] = row["dbname"];
						row["jdbname2"] = "J" + (i+1) + "." + row["dbname"];
						dt.Rows.Add(row.ItemArray);
					}
				}
			}

			return dt;
		}

		/// <summary>
		/// Gives every row a jdbname that differs from the others when a query has joins. The first
		/// row with a given dbname keeps it. A later row appends the count of earlier rows with the
		/// same dbname, then keeps increasing the number while any other row already holds that
		/// jdbname. Example with dbnames [x, x, x1] from Get: row 1 tries "x1", finds it on row 2,
		/// and takes "x2"; row 2 then keeps "x1".
		/// </summary>
		public static void CalculateJDbName(QueryBuilder qb, DataTable columns)
		{
			if(qb.Joins==null || qb.Joins.Count==0)
				return;

			for(int i=0; i<columns.Rows.Count; i++)
			{
				int n = 0;
				for(int j=0; j<i; j++)
				{
					// Only earlier rows are counted, so the first occurrence of a dbname always
					// keeps its plain name.
					if(columns.Rows[j]["dbname"].ToString()==columns.Rows[i]["dbname"].ToString())
						n++;
				}

				if(n==0)
					columns.Rows[i]["jdbname"] = columns.Rows[i]["dbname"];
				else
				{
					columns.Rows[i]["jdbname"] = columns.Rows[i]["dbname"].ToString() + n;
					// Rows not yet processed are compared using the jdbname they already hold,
					// which Get set to their dbname for joined columns and left DBNull for main
					// form rows.
					while(ContainsJDbName(columns, i))
					{
						n++;
						columns.Rows[i]["jdbname"] = columns.Rows[i]["dbname"].ToString() + n;
					}
				}
			}
		}

		/// <summary>
		/// True when any row other than index has the same jdbname text. DBNull compares as the
		/// empty string.
		/// </summary>
		private static bool ContainsJDbName(DataTable columns, int index)
		{
			for(int i=0; i<columns.Rows.Count; i++)
			{
				if(i!=index && columns.Rows[i]["jdbname"].ToString()==columns.Rows[index]["jdbname"].ToString())
					return true;
			}
			return false;
		}

		/// <summary>
		/// Suggests a new database name for a column based on its translated display name, or
		/// returns null to keep the current one. Null is returned for id 0, for system columns,
		/// when the generated base name equals the current name, when the unique name equals the
		/// current name, and when both names share the base name and the new numeric suffix is
		/// larger. For example, base "price", current "price2" and unique "price3" give null, while
		/// current "price5" with "price3" free returns "price3".
		/// </summary>
		public static string GetNewDbName(int id, bool ng_, User user, DbConnection conn)
		{
			if(id==0)
				return null;

			bool close = conn==null;
			if(close)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			string newdbname = null;
			ColumnInfo column = new ColumnInfo(id, false, conn);
			if(!column.System)
			{
				string name = user.Translate(column.Name);
				// The base name is built from the translated name with the ng_ flag and then
				// truncated to the column name length the connection's driver allows.
				string newdbname1 = DravaTor.DbName.Truncate_Column(DravaTor.DbName.Create(name, ng_), conn.Driver);
				if(column.DbName!=newdbname1)
				{
					DbCommand cmd = new DbCommand(conn);
					// UniqueName checks the form's table, so the result may carry a numeric suffix
					// beyond the base name.
					newdbname = DbColumn.UniqueName(name, column.FormInfo.DbName, ng_, cmd);
					cmd.Dispose();
					if(newdbname==column.DbName)
						newdbname = null;
					else if(column.DbName.StartsWith(newdbname1) && newdbname.StartsWith(newdbname1))
					{
						try
						{
							// Suffix text that does not parse, such as "_old" in "price_old", or
							// an empty suffix, throws in int.Parse. The empty catch then keeps the
							// new name.
							if(int.Parse(newdbname.Substring(newdbname1.Length))>int.Parse(column.DbName.Substring(newdbname1.Length)))
								newdbname = null;
						}
						catch
						{
						}
					}
				}
			}

			if(close)
			{
				conn.Close();
				conn.Dispose();
			}

			return newdbname;
		}

		/// <summary>
		/// Rewrites "#old#" and "#old:" markers to the new name in each listed field. For example,
		/// with old "price" and new "cost", "#price#*2" becomes "#cost#*2" and "#price:3#" becomes
		/// "#cost:3#", while plain "price" text is left alone. Only changed fields are added to ds,
		/// and ds is queued on onsave only when it holds at least one field.
		/// </summary>
		private static void Update(DataRow row, string[] fields, string oldvalue, string newvalue, DataSaver ds, MultipleDataSaver onsave)
		{
			string v;
			foreach(string field in fields)
			{
				v = row[field].ToString();
				if(v.IndexOf("#" + oldvalue + "#")!=-1 || v.IndexOf("#" + oldvalue + ":")!=-1)
					ds.Add(field, v.Replace("#" + oldvalue + "#", "#" + newvalue + "#").Replace("#" + oldvalue + ":", "#" + newvalue + ":"));
			}

			if(!ds.Empty)
				onsave.Add(ds);
		}

		/// <summary>
		/// Queues updates that rewrite references from oldvalue to newvalue across the form's
		/// metadata. It covers the passed event scripts (returned through ref), the event and index
		/// fields of the form's columns, the type and val fields of its HTML and JavaScript
		/// columns, its scripts, the email builders and script lines linked to those scripts,
		/// column conditions, and the conditions of every query the form's columns, assignments and
		/// scripts use. No statement is executed here; everything is added to onsave.
		/// </summary>
		public static void Update(int id, FormInfo fi, string oldvalue, string newvalue, ref string onblur, ref string onchange, ref string onclick, ref string onfocus, ref string button_onclick, MultipleDataSaver onsave, DbConnection conn)
		{
			onblur = onblur.Replace("#" + oldvalue + "#", "#" + newvalue + "#").Replace("#" + oldvalue + ":", "#" + newvalue + ":");
			onchange = onchange.Replace("#" + oldvalue + "#", "#" + newvalue + "#").Replace("#" + oldvalue + ":", "#" + newvalue + ":");
			onclick = onclick.Replace("#" + oldvalue + "#", "#" + newvalue + "#").Replace("#" + oldvalue + ":", "#" + newvalue + ":");
			onfocus = onfocus.Replace("#" + oldvalue + "#", "#" + newvalue + "#").Replace("#" + oldvalue + ":", "#" + newvalue + ":");
			button_onclick = button_onclick.Replace("#" + oldvalue + "#", "#" + newvalue + "#").Replace("#" + oldvalue + ":", "#" + newvalue + ":");

			DataTable dt = Data.Get("SELECT id, type, val, query, valuesquery, helpquery, filterquery, onblur, onchange, onclick, onfocus, button_onclick, indexcolumns FROM scolumns WHERE form = " + fi.ID + " ORDER BY id", conn);
			// ids is the comma list of the form's column ids, later used to find conditions and
			// assignments that belong to these columns.
			string ids = Export.ids(dt, new string[]{"id"});
			string[] fields = new string[]{"onblur", "onchange", "onclick", "onfocus", "button_onclick", "indexcolumns"};
			foreach(DataRow row in dt.Rows)
			{
				// Each column gets its own DataSaver with a null command. Update discards it
				// unless one of its fields actually changed.
				DataSaver ds = new DataSaver("scolumns", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			fields = new string[]{"type", "val"};
			foreach(DataRow row in dt.Rows)
			{
				// Only HTML and JavaScript columns have type and val checked for markers, so a
				// column of those types can get a second DataSaver for the same id.
				if(row["type"].ToString() == "HTML" || row["type"].ToString() == "JavaScript")
				{
					DataSaver ds = new DataSaver("scolumns", (int)row["id"], (DbCommand)null);
					Update(row, fields, oldvalue, newvalue, ds, onsave);
				}
			}

			DataTable dt2 = Data.Get("SELECT id, query, email, value1, value2, value3, value4, value5, exception, comment FROM sngscript WHERE form = " + fi.ID + " ORDER BY id", conn);
			// ids2 lists the form's script ids, which link snewrecord, sexpressionbuilder and
			// sselect lines. ids22 lists the email ids the scripts use.
			string ids2 = Export.ids(dt2, new string[]{"id"});
			string ids22 = Export.ids(dt2, new string[]{"email"});

			fields = new string[]{"value1", "value2", "value3", "value4", "value5", "exception", "comment"};
			foreach(DataRow row in dt2.Rows)
			{
				DataSaver ds = new DataSaver("sngscript", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			DataTable dt10 = Data.Get("SELECT id, value1, value2, value3, value4, header, footer FROM semailbuilder WHERE " + Export.c("id", ids22) + " ORDER BY id", conn);
			fields = new string[]{"value1", "value2", "value3", "value4", "header", "footer"};
			foreach(DataRow row in dt10.Rows)
			{
				DataSaver ds = new DataSaver("semailbuilder", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			DataTable dt3 = Data.Get("SELECT id, value1, value2 FROM snewrecord WHERE " + Export.c("line", ids2) + " ORDER BY id", conn);
			fields = new string[]{"value1", "value2"};
			foreach(DataRow row in dt3.Rows)
			{
				DataSaver ds = new DataSaver("snewrecord", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			DataTable dt4 = Data.Get("SELECT id, value2 FROM sexpressionbuilder WHERE " + Export.c("line", ids2) + " ORDER BY id", conn);
			fields = new string[]{"value2"};
			foreach(DataRow row in dt4.Rows)
			{
				DataSaver ds = new DataSaver("sexpressionbuilder", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			DataTable dt5 = Data.Get("SELECT id, value FROM scolumns_conditions WHERE " + Export.c("conditioncolumn", ids) + " ORDER BY id", conn);
			fields = new string[]{"value"};
			foreach(DataRow row in dt5.Rows)
			{
				DataSaver ds = new DataSaver("scolumns_conditions", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			// The fields array still holds only "value" from the conditions step, which is the
			// field sselect rows need.
			DataTable dt6 = Data.Get("SELECT id, value FROM sselect WHERE " + Export.c("line", ids2) + " ORDER BY id", conn);
			foreach(DataRow row in dt6.Rows)
			{
				DataSaver ds = new DataSaver("sselect", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			DataTable dt7 = Data.Get("SELECT query FROM sassignments WHERE " + Export.c("columnid", ids) + " GROUP BY query ORDER BY query", conn);

			// Gathers every query referenced by the form's columns (ids3), by assignments of those
			// columns (ids4) and by the form's scripts (ids5).
			string ids3 = Export.ids(dt, new string[]{"query", "valuesquery", "helpquery", "filterquery"});
			string ids4 = Export.ids(dt7, new string[]{"query"});
			string ids5 = Export.ids(dt2, new string[]{"query"});

			// Subqueries are added one level deep: inquery values of conditions in the collected
			// queries join the list, but the conditions of those subqueries are not searched again
			// for further inquery values.
			DataTable dt8 = Data.Get("SELECT inquery FROM squerybuilder_conditions WHERE inquery > 0 AND " + Export.c("query", ids3, ids4, ids5) + " ORDER BY inquery", conn);

			string ids6 = Export.ids(dt8, new string[]{"inquery"});

			DataTable dt9 = Data.Get("SELECT id, value FROM squerybuilder_conditions WHERE " + Export.c("query", ids3, ids4, ids5, ids6) + " ORDER BY id", conn);
			foreach(DataRow row in dt9.Rows)
			{
				DataSaver ds = new DataSaver("squerybuilder_conditions", (int)row["id"], (DbCommand)null);
				Update(row, fields, oldvalue, newvalue, ds, onsave);
			}

			// The working tables are released explicitly once all queued changes have been built
			// from them.
			dt.Dispose();
			dt = null;
			dt2.Dispose();
			dt2 = null;
			dt3.Dispose();
			dt3 = null;
			dt4.Dispose();
			dt4 = null;
			dt5.Dispose();
			dt5 = null;
			dt6.Dispose();
			dt6 = null;
			dt7.Dispose();
			dt7 = null;
			dt8.Dispose();
			dt8 = null;
			dt9.Dispose();
			dt9 = null;
			dt10.Dispose();
			dt10 = null;
		}

		/// <summary>
		/// Renames a column's database name from dbname to dbname2. It does nothing when id is 0 or
		/// the names already match. Otherwise it queues the reference rewrites through Update, the
		/// physical rename through DbColumn.Rename, the new scolumns dbname and a reset of the
		/// users' selected values for the column, then sets the ref dbname to the new name. The
		/// caller must execute onsave for any of this to reach the database.
		/// </summary>
		public static void SetNewDbName(int id, string type, string validation, bool index, int form, ref string dbname, string dbname2, ref string onblur, ref string onchange, ref string onclick, ref string onfocus, ref string button_onclick, MultipleDataSaver onsave, DbConnection conn)
		{
			if(id==0 || dbname==dbname2)
				return;

			bool close = conn==null;
			if(close)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			FormInfo fi = new FormInfo(form, conn);
			Update(id, fi, dbname, dbname2, ref onblur, ref onchange, ref onclick, ref onfocus, ref button_onclick, onsave, conn);
			DbColumn.Rename(dbname, dbname2, fi.ID, fi.DbName, index, conn.Driver, onsave);

			if(close)
			{
				conn.Close();
				conn.Dispose();
			}

			// Single quotes in the new name are doubled so the value stays one SQL string literal.
			onsave.Add("UPDATE scolumns SET dbname = '" + dbname2.Replace("'", "''") + "' WHERE id = " + id);
			// Selected values in susers_vfc are cleared for this column so they are not kept under
			// the renamed column.
			onsave.Add("UPDATE susers_vfc SET selectedvalue = '', selectedvalue_mobile = '' WHERE columnid = " + id);
			dbname = dbname2;
		}

		/// <summary>
		/// Resizes the column's database field through DbColumn.Resize, which may adjust the ref
		/// maxlength, on a connection this method always opens itself. An exception from Resize is
		/// held until the connection is closed and disposed, then thrown again.
		/// </summary>
		public static void SetNewMaxLength(int id, string dbname, int form, string type, string validation, bool index, string indexcolumns, ref int maxlength, int maxlength2, MultipleDataSaver onsave, DravaTorDictionary2 dictionary)
		{
			Exception error = null;

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			FormInfo fi = new FormInfo(form, conn);
			try
			{
				DbColumn.Resize(id, dbname, fi.ID, fi.DbName, type, validation, index, indexcolumns, ref maxlength, maxlength2, dictionary[555], conn, onsave);
			}
			catch(Exception ex)
			{
				error = ex;
			}
			conn.Close();
			conn.Dispose();

			if(error!=null)
				throw error;
		}

		/// <summary>
		/// True for control types whose values can be assigned, including every type
		/// NgType.IsAttachment accepts.
		/// </summary>
		public static bool AllowAssigning(DataRow column)
		{
			return column["type"].ToString()=="TextBox" || column["type"].ToString()=="TextArea" || column["type"].ToString()=="RichTextBox" || column["type"].ToString()=="ComboBox" || column["type"].ToString()=="ListBox" || column["type"].ToString()=="Radio" || column["type"].ToString()=="CheckBox" || column["type"].ToString()=="ForeignKey" || NgType.IsAttachment(column["type"].ToString()) || column["type"].ToString()=="DatePicker";
		}

		/// <summary>
		/// Only these eight control types report sorting support; every other type, including an
		/// empty string, is false.
		/// </summary>
		public static bool AllowSorting(string type)
		{
			return type=="TextBox" || type=="ComboBox" || type=="ListBox" || type=="Radio" || type=="CheckBox" || type=="ForeignKey" || type=="DatePicker" || type=="AutoSum";
		}

		/// <summary>
		/// Trace: a false multipleAssignment returns false for any type; a TextBox needs to be
		/// neither read-only nor hidden; a CheckBox needs only not read-only; any other type
		/// returns true.
		/// </summary>
		public static bool AllowMultipleAssignment(bool multipleAssignment, string type, bool readOnly, bool hidden)
		{
			if(multipleAssignment)
			{
				if(type=="TextBox")
					return !readOnly && !hidden;
				else if(type=="CheckBox")
					return !readOnly;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rejects the long text, multi-value and file types and accepts every other type name.
		/// Convert resets sort columns when a column turns into one of the rejected types.
		/// </summary>
		public static bool SortColumn(string type)
		{
			return type!="TextArea" && type!="RichTextBox" && type!="MultiListBox" && type!="File" && type!="Image";
		}

		/// <summary>
		/// Builds a DbColumn for the new column and creates it in the form's table through cmd.
		/// Index statements go into indexes for the caller to run.
		/// </summary>
		public static void Create(int form, string formdbname, int id, string dbname, string type, bool index, string indexcolumns, DbCommand cmd, MultipleDataSaver indexes)
		{
			DbColumn dc = new DbColumn(id, dbname, type, index, indexcolumns, null, cmd.Connection);
			dc.Create(form, formdbname, null, cmd, indexes);
		}

		/// <summary>
		/// Changes a column's control type on its own connection. If the column exists, this queues
		/// the new type, clears the users' selected values and multiselect rows, sets settings for
		/// the target type, and alters the physical column when a short type becomes long text. It
		/// then executes the batch and clears the column and query caches. An id that does not load
		/// leaves the database untouched.
		/// </summary>
		public static void Convert(int id, string type, User user)
		{
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			ColumnInfo ci = new ColumnInfo(id, false, conn);
			if(ci.ID!=0)
			{
				MultipleDataSaver ds = new MultipleDataSaver();
				ds.Add("UPDATE scolumns SET type = '" + type.Replace("'", "''") + "' WHERE id = " + ci.ID);
				ds.Add("UPDATE susers_vfc SET selectedvalue = '', selectedvalue_mobile = '' WHERE columnid = " + ci.ID);
				ds.Add("DELETE FROM smultiselect WHERE columnid = " + id);

				switch(type)
				{
					case "TextBox":
						// A TextBox built with id 0 supplies the default settings, and values from
						// the old type are copied over them where they fit.
						DravaTor.C.Columns.TextBox tb = new DravaTor.C.Columns.TextBox(0, user.Dictionary, null);
						if(ci.Type=="TextArea" || ci.Type=="RichTextBox" || ci.Type=="MultiListBox")
						{
							// When converting from long text types, DbColumn.Convert is called
							// with the connection rather than the saver, before the queued batch
							// runs. The width, read-only flag and default are then reset to the
							// TextBox defaults.
							DbColumn.Convert(ci.ID, ci.DbName, ci.Form, ci.FormInfo.DbName, ci.Type, type, conn);
							ds.Add("UPDATE scolumns SET width = '" + tb.Width + "', readonly = '" + tb.ReadOnly + "', def = " + ParserSql.ToString(tb.Default, user.Settings.Driver) + " WHERE id = " + ci.ID);
						}
						else
						{
							// Settings carried over depend on the source type: ForeignKey becomes
							// Integer, DatePicker becomes Date and AutoSum becomes Double
							// validation. Any other source keeps the new TextBox's own defaults.
							switch(ci.Type)
							{
								case "ComboBox":
								case "ListBox":
									tb.Width = ci.Width;
									tb.MaxLength = ci.MaxLength;
									tb.Default = ci.Default;
									break;
								case "Radio":
									tb.MaxLength = ci.MaxLength;
									tb.Default = ci.Default;
									break;
								case "CheckBox":
									tb.MaxLength = ci.MaxLength;
									tb.Default = ci.Default;
									tb.ReadOnly = ci.ReadOnly;
									break;
								case "ForeignKey":
									tb.Validation = "Integer";
									tb.Width = ci.Width;
									break;
								case "DatePicker":
									tb.Validation = "Date";
									tb.Default = ci.Default;
									break;
								case "AutoSum":
									tb.Validation = "Double";
									tb.Width = ci.Width;
									break;
							}
							// Booleans are concatenated as "True" or "False", the same text form
							// Init later reads with Parser.ToBool, and the default goes through
							// ParserSql.ToString for the user's driver.
							ds.Add("UPDATE scolumns SET validation = '" + tb.Validation + "', width = '" + tb.Width + "', maxlength = " + tb.MaxLength + ", readonly = '" + tb.ReadOnly + "', def = " + ParserSql.ToString(tb.Default, user.Settings.Driver) + " WHERE id = " + ci.ID);
						}
						break;
					case "TextArea":
						DravaTor.C.Columns.TextArea ta = new DravaTor.C.Columns.TextArea(0, null);
						switch(ci.Type)
						{
							case "RichTextBox":
								ta.Width = ci.Width;
								break;
							case "MultiListBox":
								ta.Width = ci.Width;
								ta.Rows = ci.Rows;
								break;
						}
						// Long text columns have their index flag and index column list cleared.
						ds.Add("UPDATE scolumns SET indexcolumn = 'False', indexcolumns = '', width = '" + ta.Width + "', rows = " + ta.Rows + " WHERE id = " + ci.ID);
						break;
					case "RichTextBox":
						DravaTor.C.Columns.RichTextBox rtb = new DravaTor.C.Columns.RichTextBox(0, null);
						switch(ci.Type)
						{
							case "TextArea":
							case "MultiListBox":
								// RichTextBox keeps its width as a number, so the old width text
								// is parsed with Parser.ToInt32.
								rtb.Width = Parser.ToInt32(ci.Width);
								break;
						}
						ds.Add("UPDATE scolumns SET indexcolumn = 'False', indexcolumns = '', width = '" + rtb.Width + "' WHERE id = " + ci.ID);
						break;
					case "ComboBox":
						DravaTor.C.Columns.ComboBox cb = new DravaTor.C.Columns.ComboBox(0, user.Dictionary, null);
						switch(ci.Type)
						{
							case "TextBox":
							case "ListBox":
								cb.Width = ci.Width;
								break;
						}
						ds.Add("UPDATE scolumns SET width = '" + cb.Width + "' WHERE id = " + ci.ID);
						break;
					case "ListBox":
						DravaTor.C.Columns.ListBox lb = new DravaTor.C.Columns.ListBox(0, user.Dictionary, null);
						switch(ci.Type)
						{
							case "TextBox":
							case "ComboBox":
								lb.Width = ci.Width;
								break;
						}
						ds.Add("UPDATE scolumns SET rows = " + lb.Rows + ", width = '" + lb.Width + "' WHERE id = " + ci.ID);
						break;
					case "MultiListBox":
						DravaTor.C.Columns.MultiListBox mlb = new DravaTor.C.Columns.MultiListBox(0, null);
						switch(ci.Type)
						{
							case "TextArea":
								mlb.Width = ci.Width;
								mlb.Rows = ci.Rows;
								break;
							case "RichTextBox":
								mlb.Width = ci.Width;
								break;
						}
						ds.Add("UPDATE scolumns SET indexcolumn = 'False', indexcolumns = '', width = '" + mlb.Width + "', rows = " + mlb.Rows + " WHERE id = " + ci.ID);
						break;
					case "ForeignKey":
						// A column that becomes a ForeignKey has its filter display switched off.
						ds.Add("UPDATE scolumns SET showfilter = 'False' WHERE id = " + ci.ID);
						break;
					case "Tab":
						ds.Add("UPDATE scolumns SET default_type = 0 WHERE id = " + ci.ID);
						break;
					case "LiteDataGrid":
						// Default columns of the grid's query stored with type 2 are removed.
						ds.Add("DELETE FROM sdefaultcolumns WHERE query = " + ci.Query + " AND type = 2");
						break;
				}

				// The database column is altered only when one of these five short types turns
				// into TextArea, RichTextBox or MultiListBox. Other conversions change metadata
				// only, apart from the DbColumn.Convert call above.
				switch(ci.Type)
				{
					case "TextBox":
					case "ComboBox":
					case "ListBox":
					case "Radio":
					case "CheckBox":
						if(type=="TextArea" || type=="RichTextBox" || type=="MultiListBox")
						{
							// Target database type for the long text control, requested with
							// length 0.
							string d = DravaTor.DbType.Get(type, null, 0, conn.Driver);
							switch(conn.Driver)
							{
								default:
									// An index on the column is dropped first, then both the form
									// table and its _history table get the new column type.
									if(ci.Index)
										ds.Add("DROP INDEX " + ci.FormInfo.DbName + "." + ci.DbName);
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + " ALTER COLUMN " + ci.DbName + " " + d);
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + "_history ALTER COLUMN " + ci.DbName + " " + d);
									break;
								// This branch rebuilds the column instead of altering it in place:
								// it adds a temporary column x, queues a DbCommit, copies the
								// data, drops the old column and renames x, on both tables. The
								// index here is named "F" + form id + "_" + column id.
								case DbDriver.Access:
									if(ci.Index)
										ds.Add("DROP INDEX F" + ci.FormInfo.ID + "_" + ci.ID);
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + " ADD " + DbColumn.Definition("x", d, null, conn));
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + "_history ADD " + DbColumn.Definition("x", d, null, conn));
									ds.Add(new DbCommit());
									ds.Add("UPDATE " + ci.FormInfo.DbName + " SET x = " + ci.DbName);
									ds.Add("UPDATE " + ci.FormInfo.DbName + "_history SET x = " + ci.DbName);
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + " DROP " + ci.DbName);
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + "_history DROP " + ci.DbName);
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + " ALTER x TO " + ci.DbName);
									ds.Add("ALTER TABLE " + ci.FormInfo.DbName + "_history ALTER x TO " + ci.DbName);
									break;
							}
							// Long text columns cannot be sorted, so the filter is switched off
							// and any sort column set to this column in view fields, portlets and
							// queries is reset to 0.
							ds.Add("UPDATE scolumns SET showfilter = 'False' WHERE id = " + ci.ID);
							ds.Add("UPDATE susers_vf SET sortcolumn = 0 WHERE sortcolumn = " + ci.ID);
							ds.Add("UPDATE susers_portlet SET sortcolumn = 0 WHERE sortcolumn = " + ci.ID);
							ds.Add("UPDATE squerybuilder SET sortcolumn = 0 WHERE sortcolumn = " + ci.ID);
						}
						break;
				}

				// The caches are cleared only after the batch has run, so later reads load the
				// converted metadata.
				ds.Execute(conn);
				ClearCache(true, conn);
				QueryBuilder.ClearCache(true, conn);
			}

			conn.Close();
			conn.Dispose();
		}

		/// <summary>
		/// Queues deletion of a column together with everything that refers to it. When column is
		/// null it is read with its form's table name. With dropcolumn set and a non-empty database
		/// type, the physical drop is queued unless another index column of the form lists
		/// "#dbname#", which throws with that column's translated name. Owned queries, references
		/// and the scolumns row follow. All statements go into ds; an id with no row queues
		/// nothing.
		/// </summary>
		public static void Delete(int id, DataRow column, MultipleDataSaver ds, bool deletetemplates, bool dropcolumn, User user, DbConnection conn)
		{
			bool close = conn==null;
			if(close)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			if(column==null)
			{
				// The join to stables supplies formdbname, which DbColumn.Delete needs for the
				// physical drop.
				DataTable dt = Data.Get("SELECT scolumns.id AS id, scolumns.form AS form, scolumns.dbname AS dbname, scolumns.type AS type, scolumns.validation AS validation, scolumns.indexcolumn AS indexcolumn, scolumns.valuesquery AS valuesquery, scolumns.query AS query, scolumns.filterquery AS filterquery, scolumns.helpquery AS helpquery, scolumns.texttype AS texttype, scolumns.printtemplate AS printtemplate, stables.dbname AS formdbname FROM scolumns INNER JOIN stables ON scolumns.form = stables.id WHERE scolumns.id = " + id, conn);
				if(dt.Rows.Count!=0)
					column = dt.Rows[0];
			}

			if(column!=null)
			{
				if(dropcolumn)
				{
					string dbType = DravaTor.DbType.Get(column["type"].ToString(), column["validation"].ToString(), 0, conn.Driver);
					if(dbType!="")
					{
						// Reads all database columns of the form, including invisible ones and
						// without a rights check, so every index that might use this column is
						// tested.
						DataTable dt2 = Get((int)column["form"], true, true, false, user, conn);
						foreach(DataRow r in dt2.Rows)
						{
							if(Parser.ToBool(r["indexcolumn"]) && r["indexcolumns"].ToString().IndexOf("#" + column["dbname"] + "#")!=-1)
							{
								dt2.Dispose();
								dt2 = null;
								throw new Exception(string.Format(new DravaTorDictionary2(user.Language)[255],r["name"]));
							}
						}
						dt2.Dispose();
						dt2 = null;

						DbColumn.Delete((int)column["id"], column["dbname"].ToString(), (int)column["form"], column["formdbname"].ToString(), Parser.ToBool(column["indexcolumn"]), conn.Driver, ds);
					}
				}

				int id2;
				// Each non-zero query id owned by the column is deleted through
				// QueryBuilder.Delete, which queues on the same saver.
				if((id2 = Parser.ToInt32(column["valuesquery"])) != 0)
					QueryBuilder.Delete(id2, ds, conn);
				if((id2 = Parser.ToInt32(column["query"])) != 0)
					QueryBuilder.Delete(id2, ds, conn);
				if((id2 = Parser.ToInt32(column["helpquery"])) != 0)
					QueryBuilder.Delete(id2, ds, conn);
				if((id2 = Parser.ToInt32(column["filterquery"])) != 0)
					QueryBuilder.Delete(id2, ds, conn);

				// Query builders that used this column as their main or sort column fall back to
				// column 1, the built-in ID column. Date and color columns are cleared to 0
				// instead.
				ds.Add("UPDATE squerybuilder SET columnid = 1 WHERE columnid = " + id);
				ds.Add("UPDATE squerybuilder SET sortcolumn = 1 WHERE sortcolumn = " + id);
				ds.Add("UPDATE squerybuilder SET datecolumn = 0 WHERE datecolumn = " + id);
				ds.Add("UPDATE squerybuilder SET colorcolumn = 0 WHERE colorcolumn = " + id);
				ds.Add("DELETE FROM squerybuilder_conditions WHERE columnid = " + id + " OR comparecolumn = " + id);
				ds.Add("DELETE FROM squerybuilder_joins WHERE c1 = " + id + " OR c2 = " + id + " OR c1_2 = " + id + " OR c2_2 = " + id);
				ds.Add("DELETE FROM squerybuilder_columns WHERE columnid = " + id);
				ds.Add("DELETE FROM smultiselect WHERE columnid = " + id);
				ds.Add("UPDATE semailbuilder SET col1 = 0 WHERE col1 = " + id);
				ds.Add("UPDATE semailbuilder SET col2 = 0 WHERE col2 = " + id);
				ds.Add("UPDATE semailbuilder SET col3 = 0 WHERE col3 = " + id);
				ds.Add("DELETE FROM semailcolumns WHERE columnid = " + id);
				ds.Add("DELETE FROM sngscript WHERE col1 = " + id + " OR col2 = " + id + " OR col3 = " + id + " OR col4 = " + id + " OR col5 = " + id);
				ds.Add("DELETE FROM sexpressionbuilder WHERE col1 = " + id + " OR col2 = " + id);
				ds.Add("DELETE FROM sexpressionbuilder_links WHERE columnid = " + id + " OR col1 = " + id + " OR col2 = " + id);
				ds.Add("DELETE FROM sselect WHERE col1 = " + id);
				ds.Add("DELETE FROM snewrecord WHERE columnid = " + id + " OR col1 = " + id);
				ds.Add("DELETE FROM sdefaultcolumns WHERE columnid = " + id);
				ds.Add("DELETE FROM susers_vfc WHERE columnid = " + id);
				ds.Add("DELETE FROM susers_portletcolumns WHERE columnid = " + id);
				// viewfield stores column references negated, so the match uses minus the id.
				ds.Add("DELETE FROM susers_relations WHERE viewfield = -" + id);
				ds.Add("DELETE FROM sassignments WHERE columnid = " + id + " OR c1 = " + id + " OR c2 = " + id);
				ds.Add("DELETE FROM slinkedcolumns WHERE columnid = " + id);
				ds.Add("DELETE FROM sexportcolumns WHERE columnid = " + id);
				// Scripts whose action is this column are removed through Script2.Delete rather
				// than with a plain DELETE.
				foreach(int id3 in Rights.Ids("SELECT id FROM sngscript WHERE action = " + id, conn))
					Script2.Delete(id3, ds, conn);
				ds.Add("DELETE FROM scolumns_conditions WHERE conditioncolumn = " + id);
				ds.Add("DELETE FROM scolumns_rights WHERE columnid = " + id);
				// The scolumns row itself is deleted after its rights and conditions, at the end
				// of the dependent deletes.
				ds.Add("DELETE FROM scolumns WHERE id = " + id);

				if(deletetemplates)
				{
					// Only texttype 2 columns with a non-empty printtemplate have their template
					// file queued for deletion under the Templates folder of Config.RootPath.
					if(Parser.ToInt32(column["texttype"])==2 && column["printtemplate"].ToString().Length!=0)
						ds.AddFileToDelete(Config.RootPath + "Templates\\" + column["printtemplate"]);
				}
			}

			if(close)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		/// <summary>
		/// Reads the user's saved view fields for one or more queries, ordered by sortid. queries
		/// is a single id, which gives "=", or a comma list, which gives IN.
		/// </summary>
		public static DataTable Columns(string queries, User user, DbConnection conn)
		{
			string sql = "SELECT susers_vfc.id AS id, susers_vfc.query AS query, susers_vfc.type AS ctype, susers_vfc.selectedvalue AS selectedvalue, susers_vfc.selectedvalue_mobile AS selectedvalue_mobile, susers_vfc.search AS search, susers_vfc.selectedpage AS selectedpage, susers_vfc.selectedfrom AS selectedfrom, susers_vfc.selectedrank AS selectedrank, scolumns.id AS columnid, scolumns.system AS system, scolumns.name AS name, scolumns.name2 AS name2, scolumns.dbname AS dbname, scolumns.form AS form, scolumns.type AS type, scolumns.validation AS validation, scolumns.multipleassignment AS multipleassignment, scolumns.symbol AS symbol, scolumns.alignment AS alignment, scolumns.width AS width, scolumns.readonly AS readonly, scolumns.hidden AS hidden, scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, scolumns.editmode AS editmode, scolumns.hidefooter AS hidefooter, scolumns.showfilter AS showfilter, scolumns.filterquery AS filterquery, scolumns.filterrpp AS filterrpp, scolumns.filtergroup AS filtergroup, scolumns.def AS def, scolumns.visible AS visible FROM susers_vfc INNER JOIN scolumns ON susers_vfc.columnid = scolumns.id WHERE susers_vfc.userid = " + user.ID + " AND susers_vfc.query" + (queries.IndexOf(',')==-1 ? " = " + queries : " IN (" + queries + ")") + " ORDER BY susers_vfc.sortid";
			DataTable dt = Data.Get(sql, conn);
			Dictionary.TranslateNames2(dt, user, conn);
			return dt;
		}

		/// <summary>
		/// Returns the saved view fields of qb from the preloaded users_vfc hash, keyed by query id
		/// and type, as row copies prepared for the grid. When none exist and empty is not allowed,
		/// or when allColumns is set, the default columns the user may see are computed, and
		/// missing entries are inserted into susers_vfc before the database overload reloads them.
		/// </summary>
		public static ArrayList Columns(Hashtable users_vfc, QueryBuilder qb, int type, bool specialColumns, bool allColumns, bool allowEmpty, User user, DbConnection conn)
		{
			ArrayList vfcs = Data.ArrayList(users_vfc, qb.ID, type);
			if(vfcs==null)
				vfcs = new ArrayList();
			else
			{
				// The rows are shared with the other view fields of the query: they are edited as copies.
				vfcs = Data.ArrayList(Data.DataTable(vfcs));
				DefaultColumns.RemoveInvalidColumns(vfcs, qb, null, conn);

				// History columns go in front of the saved rows, in the order InsertHistoryColumns
				// builds them.
				if(specialColumns && qb.History)
				{
					DataTable columns = GridColumns.Template();
					InsertHistoryColumns(columns, false, true, user);
					for(int i=0; i<columns.Rows.Count; i++)
						vfcs.Insert(i, columns.Rows[i]);
				}

				GridColumns.UpdateDbNames(vfcs, qb);
				if(type==2)
					GridColumns.BackupUserColumns_Search(vfcs);
				else
					GridColumns.BackupUserColumns(vfcs);
			}

			if((vfcs.Count==0 && !allowEmpty) || allColumns)
			{
				ArrayList defaultColumns = DefaultColumns.Get(qb, type, false, user, conn);
				// Id 1 always stays allowed, and ids 1 and 2 both stay allowed for type 2.
				ArrayList ids = Ids(type==2 ? "1,2" : "1", qb, user, conn);
				for(int i=0; i<defaultColumns.Count; i++)
				{
					// Defaults the user has no right to see are removed in place, with i stepped
					// back after each removal.
					if(!ids.Contains((int)defaultColumns[i]))
					{
						defaultColumns.RemoveAt(i);
						i--;
					}
				}

				if(vfcs.Count==0)
				{
					// The database variant saves the defaults only while the database has none: the cache
					// passed in is not updated, so another view field of the query may have saved them.
					vfcs = Data.ArrayList(Columns(qb, type, specialColumns, allColumns, allowEmpty, user, conn));
				}
				else if(allColumns && vfcs.Count<defaultColumns.Count)
				{
					ArrayList cols = new ArrayList();
					foreach(DataRow v in vfcs)
						cols.Add((int)v["columnid"]);

					DbCommand cmd = new DbCommand(conn);
					for(int i=0; i<defaultColumns.Count; i++)
					{
						if(!cols.Contains((int)defaultColumns[i]))
						{
							cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" + user.ID + ", " + qb.ID + ", 0, " + (i+1) + ", " + type + ", " + defaultColumns[i] + ", 'False')";
							cmd.ExecuteNonQuery();
							cols.Add((int)defaultColumns[i]);
						}
					}
					cmd.Dispose();
					vfcs = Data.ArrayList(Columns(qb, type, specialColumns, allColumns, allowEmpty, user, conn));
				}
			}

			return vfcs;
		}

		/// <summary>
		/// Database variant: reads the user's view fields for qb and type, drops invalid ones, and
		/// seeds or completes them from the allowed default columns under the same rules as the
		/// cache variant. After reloading, it translates names, adds history columns in front when
		/// requested, and updates database names and backups.
		/// </summary>
		public static DataTable Columns(QueryBuilder qb, int type, bool specialColumns, bool allColumns, bool allowEmpty, User user, DbConnection conn)
		{
			string sql = "SELECT susers_vfc.id AS id, susers_vfc.selectedvalue AS selectedvalue, susers_vfc.selectedvalue_mobile AS selectedvalue_mobile, susers_vfc.search AS search, susers_vfc.selectedpage AS selectedpage, susers_vfc.selectedfrom AS selectedfrom, susers_vfc.selectedrank AS selectedrank, scolumns.id AS columnid, scolumns.system AS system, scolumns.name AS name, scolumns.name2 AS name2, scolumns.dbname AS dbname, scolumns.form AS form, scolumns.type AS type, scolumns.validation AS validation, scolumns.multipleassignment AS multipleassignment, scolumns.symbol AS symbol, scolumns.alignment AS alignment, scolumns.width AS width, scolumns.readonly AS readonly, scolumns.hidden AS hidden, scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, scolumns.editmode AS editmode, scolumns.hidefooter AS hidefooter, scolumns.showfilter AS showfilter, scolumns.filterquery AS filterquery, scolumns.filterrpp AS filterrpp, scolumns.filtergroup AS filtergroup, scolumns.def AS def, scolumns.visible AS visible FROM susers_vfc INNER JOIN scolumns ON susers_vfc.columnid = scolumns.id WHERE susers_vfc.userid = " + user.ID + " AND susers_vfc.query = " + qb.ID + " AND susers_vfc.type = " + type + " ORDER BY susers_vfc.sortid";
			DataTable vfcs = Data.Get(sql, conn);

			DefaultColumns.RemoveInvalidColumns(vfcs, qb, null, conn);

			if((vfcs.Rows.Count==0 && !allowEmpty) || allColumns)
			{
				ArrayList defaultColumns = DefaultColumns.Get(qb, type, false, user, conn);
				ArrayList ids = Ids(type==2 ? "1,2" : "1", qb, user, conn);
				for(int i=0; i<defaultColumns.Count; i++)
				{
					if(!ids.Contains((int)defaultColumns[i]))
					{
						defaultColumns.RemoveAt(i);
						i--;
					}
				}

				// An empty result is seeded with every allowed default in list order. The reload
				// is filtered again because the new rows pass through RemoveInvalidColumns like
				// saved ones.
				if(vfcs.Rows.Count==0)
				{
					DbCommand cmd = new DbCommand(conn);
					for(int i=0; i<defaultColumns.Count; i++)
					{
						cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" + user.ID + ", " + qb.ID + ", 0, " + (i+1) + ", " + type + ", " + defaultColumns[i] + ", 'False')";
						cmd.ExecuteNonQuery();
					}
					cmd.Dispose();
					vfcs = Data.Get(sql, conn);
					
					DefaultColumns.RemoveInvalidColumns(vfcs, qb, null, conn);
				}
				else if(allColumns && vfcs.Rows.Count<defaultColumns.Count)
				{
					ArrayList cols = new ArrayList();
					foreach(DataRow v in vfcs.Rows)
						cols.Add((int)v["columnid"]);

					DbCommand cmd = new DbCommand(conn);
					for(int i=0; i<defaultColumns.Count; i++)
					{
						if(!cols.Contains((int)defaultColumns[i]))
						{
							cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" + user.ID + ", " + qb.ID + ", 0, " + (i+1) + ", " + type + ", " + defaultColumns[i] + ", 'False')";
							cmd.ExecuteNonQuery();
							cols.Add((int)defaultColumns[i]);
						}
					}
					cmd.Dispose();
					vfcs = Data.Get(sql, conn);

					DefaultColumns.RemoveInvalidColumns(vfcs, qb, null, conn);
				}
			}

			// Type 2 rows are translated by language alone; other types use TranslateNames2 with
			// the user and connection.
			if(type==2)
				Dictionary.TranslateNames(vfcs, user.Language);
			else
				Dictionary.TranslateNames2(vfcs, user, conn);

			if(specialColumns && qb.History)
				InsertHistoryColumns(vfcs, false, true, user);

			GridColumns.UpdateDbNames(vfcs, qb);
			if(type==2)
				GridColumns.BackupUserColumns_Search(vfcs);
			else
				GridColumns.BackupUserColumns(vfcs);

			return vfcs;
		}

		/// <summary>
		/// Loads view fields for several queries into one DataSet: one table per query and, last, a
		/// merged table named "all". With a single query, that query's table is renamed "all" and
		/// returned. From the second query on, a name repeated within a query throws for column ids
		/// above 2. A name already in "all" must have the same database type there, else an
		/// exception names both columns; only names not already present are appended.
		/// </summary>
		public static DataSet Columns(QueryBuilder[] qbs, int type, User user, DbConnection conn)
		{
			DataSet ds = new DataSet();
			DataTable common = null;

			for(int i=0; i<qbs.Length; i++)
			{
				DataTable vfcs = Columns(qbs[i], type, true, false, false, user, conn);

				ds.Tables.Add(vfcs);
				if(qbs.Length==1)
				{
					ds.Tables[0].TableName = "all";
					return ds;
				}

				if(i==0)
				{
					// The first query's table is copied so rows appended to "all" do not change
					// the first query's own table.
					common = ds.Tables[0].Copy();
					common.TableName = "all";
				}
				else
				{
					ArrayList columnNames = new ArrayList();
					foreach(DataRow row in ds.Tables[i].Rows)
					{
						if(!columnNames.Contains(row["name"].ToString()))
							columnNames.Add(row["name"].ToString());
						else if(((int)row["columnid"])>2)
						{
							// Duplicate names are checked only for tables after the first and only
							// for column ids above 2.
							ColumnInfo column = new ColumnInfo((int)row["columnid"], false, conn);
							throw new Exception(user.Join(" - ", user.Dictionary[type==1 ? 1042 : 283], string.Format(user.Dictionary[234], user.Translate(column.FormInfo.Name), user.Translate(column.Name))));
						}

						bool add = false;
						foreach(DataRow row2 in common.Rows)
						{
							if(row2["name"].ToString()==row["name"].ToString()) // already added
							{
								// For example, "Price" as a Double TextBox in one query and as an
								// Integer TextBox in another gives different database types and
								// stops the merge.
								if(DravaTor.DbType.GetType(row2["type"].ToString(), row2["validation"].ToString()) != DravaTor.DbType.GetType(row["type"].ToString(), row["validation"].ToString()))
								{
									ColumnInfo column = new ColumnInfo((int)row["columnid"], false, conn);
									ColumnInfo column2 = new ColumnInfo((int)row2["columnid"], false, conn);
									throw new Exception(user.Join(" - ", user.Dictionary[type==1 ? 1042 : 283], string.Format(user.Dictionary[124], user.Translate(column2.FormInfo.Name), user.Translate(column2.Name), user.Translate(column.FormInfo.Name), user.Translate(column.Name))));
								}
								else
								{
									add = true;
									break;
								}
							}
						}
						if(!add)
							common.Rows.Add(row.ItemArray);
					}
				}
			}

			ds.Tables.Add(common);
			return ds;
		}

		/// <summary>
		/// Reads the user's type 1 view fields for the history grid of form id, where query is 0.
		/// With none saved, every visible database column of the form the user may see is inserted
		/// in form order and the query is read again. Only the date, userid and created history
		/// columns are added, because form is passed as true.
		/// </summary>
		public static DataTable HistoryColumns(int id, bool specialColumns, User user, DbConnection conn)
		{
			string sql = "SELECT susers_vfc.id AS id, susers_vfc.selectedvalue AS selectedvalue, susers_vfc.selectedvalue_mobile AS selectedvalue_mobile, susers_vfc.search AS search, susers_vfc.selectedpage AS selectedpage, susers_vfc.selectedfrom AS selectedfrom, susers_vfc.selectedrank AS selectedrank, scolumns.id AS columnid, scolumns.system AS system, scolumns.name AS name, scolumns.name2 AS name2, scolumns.dbname AS dbname, scolumns.form AS form, scolumns.type AS type, scolumns.validation AS validation, scolumns.symbol AS symbol, scolumns.alignment AS alignment, scolumns.width AS width, scolumns.readonly AS readonly, scolumns.hidden AS hidden, scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, scolumns.editmode AS editmode, scolumns.hidefooter AS hidefooter, scolumns.showfilter AS showfilter, scolumns.filterquery AS filterquery, scolumns.filterrpp AS filterrpp, scolumns.filtergroup AS filtergroup, scolumns.def AS def, scolumns.visible AS visible FROM susers_vfc INNER JOIN scolumns ON susers_vfc.columnid = scolumns.id WHERE susers_vfc.userid = " + user.ID + " AND susers_vfc.history = " + id + " AND susers_vfc.type = 1 ORDER BY susers_vfc.sortid";
			DataTable vfcs = Data.Get(sql, conn);

			if(vfcs.Rows.Count==0)
			{
				DbCommand cmd = new DbCommand(conn);
				DataTable columns = Get(id, true, false, true, user, conn);
				for(int i=0; i<columns.Rows.Count; i++)
				{
					cmd.CommandText = "INSERT INTO susers_vfc (userid, query, history, sortid, type, columnid, search) VALUES (" + user.ID + ", 0, " + id + ", " + (i+1) + ", 1, " + columns.Rows[i]["id"] + ", 'False')";
					cmd.ExecuteNonQuery();
				}
				cmd.Dispose();
				columns.Dispose();
				columns = null;
				vfcs = Data.Get(sql, conn);
			}

			Dictionary.TranslateNames2(vfcs, user, conn);

			if(specialColumns)
				InsertHistoryColumns(vfcs, true, true, user);

			GridColumns.UpdateDbNames_History(vfcs);
			GridColumns.BackupUserColumns(vfcs);

			return vfcs;
		}

		/// <summary>
		/// Type 2 history fields are not seeded when empty, and their names are translated by
		/// language only.
		/// </summary>
		public static DataTable HistoryColumns_Detail(int id, bool specialColumns, User user, DbConnection conn)
		{
			string sql = "SELECT susers_vfc.id AS id, susers_vfc.search AS search, scolumns.id AS columnid, scolumns.system AS system, scolumns.name AS name, scolumns.dbname AS dbname, scolumns.form AS form, scolumns.type AS type, scolumns.validation AS validation, scolumns.symbol AS symbol, scolumns.readonly AS readonly, scolumns.hidden AS hidden, scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, scolumns.editmode AS editmode, scolumns.hidefooter AS hidefooter, scolumns.showfilter AS showfilter, scolumns.def AS def, scolumns.visible AS visible FROM susers_vfc INNER JOIN scolumns ON susers_vfc.columnid = scolumns.id WHERE susers_vfc.userid = " + user.ID + " AND susers_vfc.history = " + id + " AND susers_vfc.type = 2 ORDER BY susers_vfc.sortid";
			DataTable vfcs = Data.Get(sql, conn);

			Dictionary.TranslateNames(vfcs, user.Language);

			if(specialColumns)
				InsertHistoryColumns(vfcs, true, true, user);

			GridColumns.UpdateDbNames_History(vfcs);
			GridColumns.BackupUserColumns_Search(vfcs);

			return vfcs;
		}

		/// <summary>
		/// Inserts history meta columns at the top of value, each with id and form 0, and columnid
		/// 0 when the table has that column. Each row is inserted at index 0, so the last one
		/// inserted comes first. With form false the result begins ID (changedid), PID, date,
		/// userid, created, deleted. With form true it begins date, userid, created.
		/// </summary>
		public static void InsertHistoryColumns(DataTable value, bool form, bool columnid, User user)
		{
			DataRow row;

			if(!form)
			{
				row = value.NewRow();
				row["id"] = 0;
				if(columnid)
					row["columnid"] = 0;
				row["form"] = 0;
				row["name"] = ("(" + user.Dictionary[256] + ")");
				row["dbname"] = ("deleted");
				row["type"] = ("TextBox");
				row["validation"] = ("String");
				row["showfilter"] = (true.ToString());
				row["visible"] = (true.ToString());
				value.Rows.InsertAt(row, 0);
			}

			row = value.NewRow();
			row["id"] = 0;
			if(columnid)
				row["columnid"] = 0;
			row["form"] = 0;
			row["name"] = ("(" + user.Dictionary[196] + ")");
			row["dbname"] = ("created");
			row["type"] = ("TextBox");
			row["validation"] = ("String");
			row["showfilter"] = (true.ToString());
			row["visible"] = (true.ToString());
			value.Rows.InsertAt(row, 0);

			row = value.NewRow();
			row["id"] = 0;
			if(columnid)
				row["columnid"] = 0;
			row["form"] = 0;
			row["name"] = ("(" + user.Dictionary[1015] + ")");
			row["dbname"] = ("userid");
			row["type"] = ("TextBox");
			row["validation"] = ("String");
			row["showfilter"] = (true.ToString());
			row["visible"] = (true.ToString());
			value.Rows.InsertAt(row, 0);

			row = value.NewRow();
			row["id"] = 0;
			if(columnid)
				row["columnid"] = 0;
			row["form"] = 0;
			row["name"] = ("(" + user.Dictionary[235] + ")");
			row["dbname"] = ("date");
			row["type"] = ("TextBox");
			row["validation"] = ("Date");
			row["time"] = (true.ToString());
			row["dayprefix"] = (false.ToString());
			row["showfilter"] = (true.ToString());
			row["visible"] = (true.ToString());
			value.Rows.InsertAt(row, 0);

			if(!form)
			{
				row = value.NewRow();
				row["id"] = 0;
				if(columnid)
					row["columnid"] = 0;
				row["form"] = 0;
				row["name"] = ("(PID)");
				row["dbname"] = ("pid");
				row["type"] = ("TextBox");
				row["validation"] = ("Integer");
				row["showfilter"] = (true.ToString());
				row["visible"] = (true.ToString());
				row["hidefooter"] = (true.ToString());
				value.Rows.InsertAt(row, 0);

				row = value.NewRow();
				row["id"] = 0;
				if(columnid)
					row["columnid"] = 0;
				row["form"] = 0;
				row["name"] = ("(ID)");
				row["dbname"] = ("changedid");
				row["type"] = ("TextBox");
				row["validation"] = ("Integer");
				row["showfilter"] = (true.ToString());
				row["visible"] = (true.ToString());
				row["hidefooter"] = (true.ToString());
				value.Rows.InsertAt(row, 0);
			}
		}

		/// <summary>
		/// Builds picker grid columns from the assignments of id, with active assignments first.
		/// Each pair contributes one row: c2 supplies the displayed column's settings, while c1
		/// supplies the underscore fields, the add-value flag and the values query. Help columns
		/// follow with search and hide off. If no row is searchable, every row becomes searchable;
		/// if every row is hidden, none stays hidden.
		/// </summary>
		public static DataTable PickerColumns(int id, User user, DbConnection conn)
		{
			DataTable columns = GridColumns.Template();
			columns.Columns.Add("dbname_");
			columns.Columns.Add("type_");
			columns.Columns.Add("validation_");
			columns.Columns.Add("time_");
			columns.Columns.Add("editmode_");
			columns.Columns.Add("width_");
			columns.Columns.Add("pickeraddvalue");
			columns.Columns.Add("hide");
			columns.Columns.Add("valuesquery_", typeof(int));

			Assignments a = new Assignments(id, null, user, conn);
			a.MoveActiveToStart();

			bool area_search = false, area_hide = false;
			for(int i=0; i<a.Count; i++)
			{
				ColumnInfo c1 = new ColumnInfo(a.c1(i), true, conn);
				// c2 is loaded without a rights check only when it is column 1, the built-in ID
				// column.
				ColumnInfo c2 = new ColumnInfo(a.c2(i), a.c2(i)!=1, conn);

				if(c1.ID!=0 && c2.ID!=0)
				{
					// A hidden TextBox, TextArea, CheckBox or ForeignKey on the c1 side hides the
					// row, as does the assignment's own hide flag.
					bool hide = ((c1.Type=="TextBox" || c1.Type=="TextArea" || c1.Type=="CheckBox" || c1.Type=="ForeignKey") && c1.Hidden) || a.Hide(i);
					bool search = a.Search(i);

					DataRow row = columns.NewRow();
					row["id"] = 0;
					row["columnid"] = c2.ID;
					row["form"] = c2.Form;
					row["name"] = user.Translate(c2.Name);
					row["name2"] = user.Translate(c2.Name2);
					row["dbname"] = c2.DbName;
					row["dbname_"] = c1.DbName;
					// dbname2 is the join-qualified reference and alias the select alias, both
					// resolved against the assignments' query builder.
					row["dbname2"] = c2.DbName2(a.QueryBuilder, false);
					row["alias"] = c2.DbName2(a.QueryBuilder, true);
					row["type"] = c2.Type;
					row["type_"] = c1.Type;
					row["validation"] = c2.Validation;
					row["validation_"] = c1.Validation;
					row["symbol"] = c2.Symbol;
					row["alignment"] = c2.Alignment;
					row["width"] = c2.Width;
					row["width_"] = c1.Width;
					row["time"] = c2.Time.ToString();
					row["time_"] = c1.Time.ToString();
					row["dayprefix"] = c2.DayPrefix.ToString();
					row["pdf"] = c2.WeekNumber.ToString();
					row["editmode"] = c2.EditMode.ToString();
					row["editmode_"] = c1.EditMode.ToString();
					row["hidefooter"] = c2.HideFooter.ToString();
					row["def"] = c2.Default;
					row["showfilter"] = c2.ShowFilter.ToString();
					row["visible"] = c2.Visible.ToString();
					row["filterquery"] = c2.FilterQuery;
					row["filterrpp"] = c2.FilterRpp;
					row["filtergroup"] = c2.FilterGroup;
					row["pickeraddvalue"] = c1.PickerAddValue.ToString();
					row["search"] = search.ToString();
					row["hide"] = hide.ToString();
					row["valuesquery_"] = c1.ValuesQuery;

					columns.Rows.Add(row);

					if(search)
						area_search = true;
					if(!hide)
						area_hide = true;
				}
			}

			foreach(DataRow c in a.HelpColumns.Rows)
			{
				DataRow row = columns.NewRow();
				row["id"] = 0;
				row["columnid"] = c["columnid"];
				row["form"] = c["form"];
				row["name"] = c["name"];
				row["name2"] = c["name2"];
				row["dbname"] = c["dbname"];
				row["dbname2"] = c["dbname2"];
				row["alias"] = c["alias"];
				row["type"] = c["type"];
				row["validation"] = c["validation"];
				row["symbol"] = c["symbol"];
				row["alignment"] = c["alignment"];
				row["width"] = c["width"];
				row["readonly"] = c["readonly"];
				row["hidden"] = c["hidden"];
				row["time"] = c["time"];
				row["dayprefix"] = c["dayprefix"];
				row["pdf"] = c["pdf"];
				row["editmode"] = c["editmode"];
				row["hidefooter"] = c["hidefooter"];
				row["def"] = c["def"];
				row["showfilter"] = c["showfilter"];
				row["visible"] = c["visible"];
				row["filterquery"] = c["filterquery"];
				row["filterrpp"] = c["filterrpp"];
				row["filtergroup"] = c["filtergroup"];
				row["search"] = false.ToString();
				row["hide"] = false.ToString();

				columns.Rows.Add(row);
				// A help column always shows, so the unhide-all fallback below is skipped whenever
				// any help column exists.
				area_hide = true;
			}

			if(!area_search)
			{
				foreach(DataRow row in columns.Rows)
					row["search"] = true.ToString();
			}
			// When every assignment row is hidden and no help column exists, nothing would show,
			// so all rows are made visible.
			if(!area_hide)
			{
				foreach(DataRow row in columns.Rows)
					row["hide"] = false.ToString();
			}

			a.Dispose();
			a = null;

			return columns;
		}

		/// <summary>
		/// Lists the user's portlet columns ordered by sortid. A query or type of 0 leaves that
		/// filter out.
		/// </summary>
		public static DataTable PortletColumns(int query, int type, User user, DbConnection conn)
		{
			DataTable ds = Data.Get("SELECT susers_portletcolumns.id AS id, susers_portletcolumns.sortid AS sortid, susers_portletcolumns.query AS query, susers_portletcolumns.type AS ctype, scolumns.id AS columnid, scolumns.system AS system, scolumns.name AS name, scolumns.name2 AS name2, scolumns.dbname AS dbname, scolumns.form AS form, scolumns.type AS type, scolumns.validation AS validation, scolumns.width AS width, scolumns.symbol AS symbol, scolumns.alignment AS alignment, scolumns.readonly AS readonly, scolumns.hidden AS hidden, scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, scolumns.editmode AS editmode, scolumns.def AS def, scolumns.visible AS visible FROM susers_portletcolumns INNER JOIN scolumns ON susers_portletcolumns.columnid = scolumns.id WHERE susers_portletcolumns.userid = " + user.ID + (query!=0 ? " AND susers_portletcolumns.query = " + query : "") + (type!=0 ? " AND susers_portletcolumns.type = " + type : "") + " ORDER BY susers_portletcolumns.sortid", conn);
			Dictionary.TranslateNames2(ds, user, conn);
			return ds;
		}

		/// <summary>
		/// Returns the portlet columns of qb from the preloaded hash after dropping invalid ones.
		/// When none are saved and defaultcolumns is set, the allowed default columns are inserted
		/// into susers_portletcolumns in list order and read back from the database. The returned
		/// list stays empty when no defaults remain.
		/// </summary>
		public static ArrayList PortletColumns(Hashtable portletcolumns, QueryBuilder qb, int type, bool defaultcolumns, User user, DbConnection conn)
		{
			ArrayList vfcs = Data.ArrayList(portletcolumns, qb.ID, type);
			if(vfcs==null)
				vfcs = new ArrayList();
			else
			{
				DefaultColumns.RemoveInvalidColumns(vfcs, qb, null, conn);
				GridColumns.UpdateDbNames(vfcs, qb);
			}

			if(vfcs.Count==0)
			{
				if(defaultcolumns)
				{
					ArrayList defaultColumns = DefaultColumns.Get(qb, type, false, user, conn);
					ArrayList ids = Ids(type==2 ? "1,2" : "1", qb, user, conn);
					for(int i=0; i<defaultColumns.Count; i++)
					{
						if(!ids.Contains((int)defaultColumns[i]))
						{
							defaultColumns.RemoveAt(i);
							i--;
						}
					}

					if(defaultColumns.Count!=0)
					{
						DbCommand cmd = new DbCommand(conn);
						for(int i=0; i<defaultColumns.Count; i++)
						{
							cmd.CommandText = "INSERT INTO susers_portletcolumns (userid, query, sortid, type, columnid) VALUES (" + user.ID + ", " + qb.ID + ", " + (i+1) + ", " + type + ", " + defaultColumns[i] + ")";
							cmd.ExecuteNonQuery();
						}
						cmd.Dispose();

						DataTable dt = PortletColumns(qb.ID, type, user, conn);

						DefaultColumns.RemoveInvalidColumns(dt, qb, null, conn);
						GridColumns.UpdateDbNames(dt, qb);

						foreach(DataRow dt_ in dt.Rows)
							vfcs.Add(dt_);
					}
				}
			}

			return vfcs;
		}

		/// <summary>
		/// Reads the columns of an email in sortid order. Names use the user's translation when
		/// languages is null, a single language when one is given, and with several languages each
		/// name becomes all its translations joined by " / ".
		/// </summary>
		public static DataTable MailColumns(int email, ArrayList languages, User user, DbConnection conn)
		{
			DataTable dt = Data.Get("SELECT semailcolumns.id AS id, scolumns.id AS columnid, scolumns.system AS system, scolumns.name AS name, scolumns.name2 AS name2, scolumns.dbname AS dbname, scolumns.form AS form, scolumns.type AS type, scolumns.validation AS validation, scolumns.symbol AS symbol, scolumns.readonly AS readonly, scolumns.hidden AS hidden, scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, scolumns.editmode AS editmode, scolumns.def AS def, scolumns.visible AS visible, scolumns.colorpicker AS colorpicker FROM semailcolumns INNER JOIN scolumns ON semailcolumns.columnid = scolumns.id WHERE semailcolumns.email = " + email + " ORDER BY semailcolumns.sortid", conn);
			if(languages!=null)
			{
				if(languages.Count==1)
					Dictionary.TranslateNames2(dt, languages[0].ToString());
				else
				{
					foreach(DataRow dr in dt.Rows)
						dr["name"] = DravaTorDictionary.TranslateToAllLanguages(" / ", dr["name"].ToString());
				}
			}
			else
				Dictionary.TranslateNames2(dt, user, conn);
			return dt;
		}

		/// <summary>
		/// On the first request only, sets client-side tab order from the name box to the second
		/// name box and then to nextControl. Browsers other than IE get a zero top offset on the
		/// second box. The label text is set on every request.
		/// </summary>
		public static void FillName(User user, TextBox tbName, TextBox tbName2, Literal lName, params System.Web.UI.Control[] nextControl)
		{
			if(!tbName.Page.IsPostBack)
			{
				Client.NextTab(Client.Event.Set, tbName, tbName2);
				Client.NextTab(Client.Event.Set, tbName2, nextControl);

				if(!DomLib.IsIE)
					tbName2.Style["top"] = "0px";
			}

			lName.Text = user.Join(" / ", user.Dictionary[604], user.Dictionary[605]);
		}

		public static void FillMaxLength(TextBox tb, Literal l, RangeValidator rfv, FormInfo fi, string dbname, string type, string validation, int maxlength, User user, DbConnection conn)
		{
			// The assignment sets the validator's maximum and supplies the same text, so the label
			// shows "1 - " followed by the driver's largest length.
			string text = "1 - " + (rfv.MaximumValue = DbColumn.MaxLength(conn.Driver).ToString());
			if(Sys.Developer)
				text = user.Join(" ", text, "(" + DbColumn.Length(dbname, fi.DbName, DravaTor.DbType.Get(type, validation, maxlength, conn.Driver), conn) + ")");
			l.Text = text;
		}

		/// <summary>
		/// Wires the snap checkbox so its click runs lo() and, when tb2 exists and the box is
		/// checked, focuses tb2. A tb2 value ending in "-" is replaced on change by the rest of the
		/// text passed through jsN, minus jsN of tb's value, or minus 0 for CheckBox and DatePicker
		/// types.
		/// </summary>
		public static void FillSnap(string type, CheckBox chb, TextBox tb, TextBox tb2, User user)
		{
			chb.Text = user.Dictionary[913];
			if(tb2!=null)
			{
				chb.Attributes["onclick"] = "lo(); if (this.checked) " + Client.Focus(tb2);
				tb2.Attributes["onchange"] = "if (this.value.length > 0 && this.value.substr(this.value.length - 1) == '-') { this.value = jsN(this.value.substr(0, this.value.length - 1)) - " + (type=="CheckBox" || type=="DatePicker" ? "0" : "jsN(" + Client.ID(tb) + ".value)" ) + "; }";
			}
			else
				chb.Attributes["onclick"] = "lo();";
		}

		public static void FillAdministration(CheckBox chbSystemControl, Button btIdentifier, User user, DbConnection conn)
		{
			// The system control checkbox is shown only to developers, and ticking it enables the
			// identifier button in the browser.
			if((chbSystemControl.Visible = Sys.Developer))
			{
				chbSystemControl.ToolTip = user.Dictionary[959];
				chbSystemControl.Attributes["onclick"] = Client.Try(Client.ID(btIdentifier) + ".disabled = false;");
			}
			btIdentifier.Text = user.Dictionary[189];
			// The button is only ever enabled here, when a new name exists for the column in
			// QS.ID; otherwise its existing state is kept.
			if(GetNewDbName(QS.ID, true, user, conn)!=null)
				btIdentifier.Enabled = true;
		}

		/// <summary>
		/// Puts a suggested database name into the identifier boxes, with the ng_ flag set to the
		/// negation of the system control checkbox. The first box gets "#" + name + "#". The second
		/// box keeps its text up to "#.#" and replaces what follows, so "#orders#.#price#" with new
		/// name "cost" becomes "#orders#.#cost#". Its text must contain "#.#", because otherwise
		/// Substring receives -1 and throws.
		/// </summary>
		public static void CorrectName(CheckBox chbSystemControl, TextBox tbIdentifier, TextBox tbIdentifier2)
		{
			string newdbname = GetNewDbName(QS.ID, !chbSystemControl.Checked, DravaTor.C.User.Current, null);
			if(newdbname!=null)
			{
				tbIdentifier.Text = "#" + newdbname + "#";
				if(tbIdentifier2!=null)
					tbIdentifier2.Text = tbIdentifier2.Text.Substring(0, tbIdentifier2.Text.IndexOf("#.#")) + "#.#" + newdbname + "#";
			}
		}

		/// <summary>
		/// Fills the type change list with the conversions offered for the current type and
		/// validation, removing the current type where the list includes it. The go button is
		/// enabled only for a saved, non-system column with at least one option. Its client script
		/// asks for confirmation, shows the next table row and hides the current one. Any {0} in
		/// the confirmation text becomes a JavaScript expression that reads the selected item when
		/// clicked.
		/// </summary>
		public static void FillAdministration(int id, bool system, string type, string validation, System.Web.UI.HtmlControls.HtmlGenericControl lblNewType, DropDownList ddlNewType, Button btGoType, System.Web.UI.HtmlControls.HtmlTable table, int nRow, Label lbl, User user)
		{
			lblNewType.InnerHtml = user.Dictionary[427];
			btGoType.Text = user.Dictionary[423];
			if((type=="TextBox" && (validation == "String" || validation=="eMail" || validation=="URL")) || (type=="ComboBox" || type=="ListBox" || type=="Radio" || type=="CheckBox"))
			{
				ddlNewType.Items.Add("TextBox");
				ddlNewType.Items.Add("TextArea");
				ddlNewType.Items.Add("RichTextBox");
				ddlNewType.Items.Add("ComboBox");
				ddlNewType.Items.Add("ListBox");
				ddlNewType.Items.Add("MultiListBox");
				ddlNewType.Items.Add("Radio");
				ddlNewType.Items.Add("CheckBox");
				// Every type that reaches this branch is one of the eight added, so exactly one
				// item is removed.
				ddlNewType.Items.Remove(ddlNewType.Items.FindByValue(type));
			}
			else if(type=="TextBox" && validation=="Integer")
				ddlNewType.Items.Add("ForeignKey");
			else if(type=="TextBox" && validation=="Date")
				ddlNewType.Items.Add("DatePicker");
			else if(type=="TextArea" || type=="RichTextBox" || type=="MultiListBox")
			{
				ddlNewType.Items.Add("TextArea");
				ddlNewType.Items.Add("RichTextBox");
				ddlNewType.Items.Add("MultiListBox");
				ddlNewType.Items.Add("TextBox");
				ddlNewType.Items.Remove(ddlNewType.Items.FindByValue(type));
			}
			else if(type=="ForeignKey")
				ddlNewType.Items.Add("TextBox");
			else if(type=="DatePicker" || type=="AutoSum")
				ddlNewType.Items.Add("TextBox");
			else if(type=="Title")
				ddlNewType.Items.Add("Tab");
			else if(type=="RichText")
				ddlNewType.Items.Add("HTML");
			else if(type=="DataGrid")
				ddlNewType.Items.Add("LiteDataGrid");
			else if(type=="LiteDataGrid")
				ddlNewType.Items.Add("DataGrid");
			else if(type=="HTML")
				ddlNewType.Items.Add("RichText");

			// Id 0 marks a column that is not saved yet, which cannot be converted.
			btGoType.Enabled = id!=0 && !system && ddlNewType.Items.Count!=0;
			Controls.bt_OnClick(btGoType, string.Format("if (this.disabled || !confirm2('" + Client.Text(user.Dictionary[426]) + "')) return false; " + Client.ID(table) + ".rows[" + (nRow+1) + "].style.display = ''; " + Client.ID(table) + ".rows[" + nRow + "].style.display = 'none';", "' + ddl_SelectedItem_Text(" + Client.ID(ddlNewType) + ") + '"));
		}

		/// <summary>
		/// Adds the validation change list to the type change controls. Offered validations depend
		/// on the current TextBox validation: String may move to six typed validations, Integer to
		/// String, Double or Currency, and Date, eMail and URL only back to String. Other types and
		/// validations leave the list empty, which disables the button.
		/// </summary>
		public static void FillAdministration(int id, bool system, string type, string validation, System.Web.UI.HtmlControls.HtmlGenericControl lblNewType, DropDownList ddlNewType, Button btGoType, System.Web.UI.HtmlControls.HtmlGenericControl lblNewValidation, DropDownList ddlNewValidation, Button btGoValidation, System.Web.UI.HtmlControls.HtmlTable table, int nRow, Label lbl, User user)
		{
			FillAdministration(id, system, type, validation, lblNewType, ddlNewType, btGoType, table, nRow, lbl, user);

			lblNewValidation.InnerHtml = user.Dictionary[428];
			btGoValidation.Text = user.Dictionary[423];
			if(type=="TextBox" && validation=="String")
			{
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[474], "Integer"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[292], "Double"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[208], "Currency"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[235], "Date"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[981], "Time"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[309], "eMail"));
				ddlNewValidation.Items.Add("URL");
			}
			else if(type=="TextBox" && validation=="Integer")
			{
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[934], "String"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[292], "Double"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[208], "Currency"));
			}
			else if((type=="TextBox" && (validation=="Double" || validation=="Currency")))
			{
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[934], "String"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[292], "Double"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[208], "Currency"));
				// Double and Currency share one option set, from which the current validation is
				// removed.
				ddlNewValidation.Items.Remove(ddlNewValidation.Items.FindByValue(validation));
			}
			else if((type=="TextBox" && (validation=="Date" || validation=="eMail" || validation=="URL")))
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[934], "String"));
			else if(type=="TextBox" && validation=="Time")
			{
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[934], "String"));
				ddlNewValidation.Items.Add(new ListItem(user.Dictionary[474], "Integer"));
			}

			btGoValidation.Enabled = id!=0 && !system && ddlNewValidation.Items.Count!=0;
			Controls.bt_OnClick(btGoValidation, string.Format("if (this.disabled || !confirm2('" + Client.Text(user.Dictionary[426]) + "')) return false; " + Client.ID(table) + ".rows[" + (nRow+1) + "].style.display = ''; " + Client.ID(table) + ".rows[" + nRow + "].style.display = 'none';", "' + ddl_SelectedItem_Text(" + Client.ID(ddlNewValidation) + ") + '"));
		}

		/// <summary>
		/// Fills QueryValues once for a ComboBox. ValuesType 0 splits Values on ';' and drops
		/// repeats, so "a;b;a" gives [a, b], and an empty part such as the middle of "a;;b" is
		/// kept. ValuesType 1 runs the values query and collects distinct non-empty values from its
		/// first column. A query failure leaves one translated message entry ending in "!". Any
		/// other ValuesType leaves the list empty.
		/// </summary>
		public void InitQueryValues_ComboBox(User user, DbConnection conn)
		{
			if(QueryValues!=null)
				return;

			QueryValues = new ArrayList();
			switch(ValuesType)
			{
				case 0:
					if(Values.Length!=0)
					{
						foreach(string v in Values.Split(';'))
						{
							if(!QueryValues.Contains(v))
								QueryValues.Add(v);
						}
						return;
					}
					break;
				case 1:
					if(ValuesQuery!=0)
					{
						QueryBuilder qb = new QueryBuilder(ValuesQuery, null, user, conn, false);
						if(qb.ID!=0)
						{
							try
							{
								// Only the query's own column is selected, so the first field of
								// each reader row is the value.
								qb.ExcludeAllColumns();
								qb.Include(qb.ColumnInfo);

								// The second GetQuery argument is true only when the column type
								// can be sorted and the column is the query's sort column.
								DbCommand cmd = new DbCommand(qb.GetQuery(0, SortColumn(qb.ColumnInfo.Type) && qb.ColumnInfo.ID==qb.SortColumnInfo.ID), conn);
								DbDataReader dr = cmd.ExecuteReader();
								while(dr.Read())
								{
									string value = dr[0].ToString();
									if(value.Length!=0 && !QueryValues.Contains(value))
										QueryValues.Add(value);
								}
								dr.Close();
								cmd.Dispose();
							}
							catch
							{
								string value = user.Join("", user.Dictionary[318], "!");
								if(!QueryValues.Contains(value))
									QueryValues.Add(value);
							}
							finally
							{
								qb.Dispose();
								qb = null;
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Fills QueryValues with record keys and QueryValues2 with key-to-label pairs for a
		/// ForeignKey, once. The key is the record id, or the color column alias when the query has
		/// a color column, and the label is the first selected field. A failure leaves the single
		/// key "0" with a translated message.
		/// </summary>
		public void InitQueryValues_ForeignKey(User user, DbConnection conn)
		{
			if(QueryValues!=null)
				return;

			QueryValues = new ArrayList();
			QueryValues2 = new Hashtable();

			if(ValuesQuery!=0)
			{
				QueryBuilder qb = new QueryBuilder(ValuesQuery, null, user, conn, false);
				if(qb.ID!=0)
				{
					try
					{
						bool empty = true;
						// The tree path applies only when the query has no condition and no color
						// column.
						bool notree = qb.DbCondition.Length==0 && qb.ColorColumnInfo.ID<=1;
						string dbname = qb.ColorColumnInfo.ID<=1 ? "id" : qb.ColorColumnInfo.Alias;

						// Records listed in ssynchronization with beforeid 0 are excluded from the
						// values.
						qb.DbCondition.Append(" AND " + qb.FormInfo.DbName + ".id NOT IN (SELECT currentid FROM ssynchronization WHERE form = " + qb.FormInfo.ID + " AND beforeid = 0)");

						qb.ExcludeAllColumns();
						qb.Include(qb.ColumnInfo);
						qb.Include(qb.FormInfo.DbName + ".id", "id");
						// pid and pform are selected only for the tree layout; with a color
						// column, that column is selected instead.
						if(qb.ColorColumnInfo.ID<=1)
						{
							qb.Include(qb.FormInfo.DbName + ".pid", "pid");
							qb.Include(qb.FormInfo.DbName + ".pform", "pform");
						}
						else
							qb.Include(qb.ColorColumnInfo);

						DataTable dt2 = Data.Get(qb.GetQuery(0), conn);

						if(notree)
						{
							foreach(DataRow row in dt2.Rows)
							{
								// A tree is built when any row's parent form is the form itself.
								// Rows are grouped by pid and roots are taken from key 0. With no
								// roots, the loop stops and the flat list is used.
								if(Parser.ToInt32(row["pform"])==qb.FormInfo.ID)
								{
									Hashtable hash2 = Data.Hashtable(dt2, "pid", true);
									ArrayList rows2 = Data.ArrayList(hash2, 0);
									if(rows2==null)
										break;
									Tree(hash2, rows2, "", new ArrayList(), dbname, user);
									empty = false;
									break;
								}
							}
						}

						if(empty)
						{
							foreach(DataRow row in dt2.Rows)
							{
								// Keys are deduplicated as text, so the first row with a given key
								// supplies its label and the Contains check keeps Hashtable.Add
								// from throwing.
								string id = row[dbname].ToString();
								if(!QueryValues.Contains(id))
								{
									QueryValues.Add(id);
									QueryValues2.Add(id, row[0]);
								}
							}
						}

						dt2.Dispose();
						dt2 = null;
					}
					catch
					{
						string value = "0";
						if(!QueryValues.Contains(value))
						{
							QueryValues.Add(value);
							QueryValues2.Add(value, user.Join("", user.Dictionary[318], "!"));
						}
					}
					finally
					{
						qb.Dispose();
						qb = null;
					}
				}
			}
		}

		/// <summary>
		/// Walks the parent tree depth first, adding each row's key and a label prefixed by its
		/// translated ancestors joined with " / ". For example, root "Europe" gives label "Europe"
		/// and its child "France" gives "Europe / France". Tree labels are translated, unlike the
		/// flat list. The ids list records each expanded row, so a cycle in pid links expands each
		/// row's children only once.
		/// </summary>
		public void Tree(Hashtable hash2, ArrayList rows, string prefix, ArrayList ids, string id_dbname, User user)
		{
			foreach(DataRow row in rows)
			{
				int id = (int)row["id"];

				string value = row[id_dbname].ToString();
				if(!QueryValues.Contains(value))
				{
					QueryValues.Add(value);
					QueryValues2.Add(value, prefix + user.Translate(row[0]));
				}

				ArrayList rows2 = Data.ArrayList(hash2, id);
				// Children are looked up by this row's id in the pid-keyed hash, and a row already
				// in ids is not expanded again.
				if(rows2!=null && !ids.Contains(id))
				{
					ids.Add(id);
					Tree(hash2, rows2, prefix + user.Translate(row[0]) + " / ", ids, id_dbname, user);
				}
			}
		}
	}
}
