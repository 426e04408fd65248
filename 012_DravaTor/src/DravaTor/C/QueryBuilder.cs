/*
 * Turns a saved query definition into SQL and into result tables for grids, planners and charts.
 * The constructors that take a query id load the definition through Init, either from the cache or
 * from the squerybuilder tables, then build the JOIN text with UpdateJoin and the WHERE text with
 * UpdateCondition, in that order. Include calls collect select-list entries in the shared aliases
 * list, which GetColumns and the GetQuery overloads then read to assemble SELECT statements.
 * DataTable runs the aggregate queries for statistics and charts, fills date gaps, and computes
 * expressions and running totals. Static members save, delete and purge definitions and fill the
 * editor's drop-down lists.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Data;

namespace DravaTor.C
{
	/// <summary>
	/// DravaTor query builder for server-side processing.
	/// </summary>
	public class QueryBuilder : IDisposable
	{
		#region Constants
		/// <summary>
		/// Sort direction strings stored in the sortdirection field. They are appended verbatim
		/// after column names by ORDERBY, GetQuery and DataTable.
		/// </summary>
		public const string ASC = "ASC";
		public const string DESC = "DESC";
		public const string HelpQuery = "HelpQuery";
		public const string FilterQuery = "FilterQuery";
		public const string ScriptQuery = "ScriptQuery";
		public const string PickerQuery = "PickerQuery";
		public const string InQuery = "InQuery";
		public const string DeleteQuery = "DeleteQuery";
		/// <summary>
		/// Connective codes stored in the andor field of conditions and joins. Any other value,
		/// such as the 0 offered by FillAndOr, ends the chain, so no AND or OR follows that row.
		/// </summary>
		public const int AND = 1;
		public const int OR = 2;
		/// <summary>
		/// Column type codes stored in squerybuilder_columns.type. GetVirtualColumns drops tKey,
		/// tFilter and the four date codes, so only aggregate, text and expression columns remain
		/// as value columns. FillType never offers tFirst or tLast. CalculateSumsForFooter assigns
		/// them at run time to running-total columns so that the footer shows the first or last
		/// value.
		/// </summary>
		public const int tKey = 1;
		public const int tText = 12;
		public const int tFilter = 11;
		public const int tCount = 2;
		public const int tSum = 3;
		public const int tAverage = 4;
		public const int tMAX = 5;
		public const int tMIN = 6;
		public const int tDay = 7;
		public const int tWeek = 8;
		public const int tMonth = 9;
		public const int tYear = 10;
		public const int tExpression = 13;
		public const int tFirst = 14;
		public const int tLast = 15;

		/// <summary>
		/// Condition operators stored in SQueryBuilder_Conditions.
		/// </summary>
		private static class Operator
		{
			/// <summary>
			/// Codes 1 to 14 stored in the operator field of a condition. UpdateCondition writes
			/// the three negative forms (2, 4 and 14) as a NOT prefix followed by the comparison of
			/// their positive partner. Codes 3, 4, 13 and 14 share the LIKE-or-equals handling.
			/// </summary>
			public const int EqualTo = 1;
			public const int NotEqualTo = 2;
			public const int Contains = 3;
			public const int NotContains = 4;
			public const int GreaterThan = 5;
			public const int GreaterOrEqual = 6;
			public const int LessThan = 7;
			public const int LessOrEqual = 8;
			public const int New = 9;
			public const int NotExist = 10;
			public const int InQuery = 11;
			public const int NotInQuery = 12;
			public const int IsDifferent = 13;
			public const int IsNotDifferent = 14;
		}
		#endregion


		#region Instance variables
		// This class stores the query, while SQueryBuilder stores its definition

		/// <summary>
		/// The user.
		/// </summary>
		internal User user;
		/// <summary>
		/// The connection.
		/// </summary>
		internal DbConnection conn;

		/// <summary>
		/// Disposes the query builder, including all underlying objects.
		/// </summary>
		public void Dispose()
		{
			// Releases only the three DataTables and sets them to null. The connection and the
			// user passed to the constructor are left untouched. Once columns is null, the lazy
			// VirtualColumns getter returns null instead of rebuilding.
			if(this.columns != null)
			{
				this.columns.Dispose();
				this.columns = null;
			}
			if(this.virtualcolumns != null)
			{
				this.virtualcolumns.Dispose();
				this.virtualcolumns = null;
			}
			if(this.filters != null)
			{
				this.filters.Dispose();
				this.filters = null;
			}
		}

		/// <summary>
		/// Gets the brackets, AND / OR operators and conditions of this query in a string format.
		/// </summary>
		public StringBuilder DbCondition = new StringBuilder();
		/// <summary>
		/// Gets the AND / OR operators and conditions of this query in a string format, without including user-related criteria.
		/// </summary>
		public StringBuilder ViewCondition = new StringBuilder();
		/// <summary>
		/// Gets the AND / OR operators and conditions of this query in a string format, including user-related criteria.
		/// </summary>
		public StringBuilder DbUserCondition = new StringBuilder();
		/// <summary>
		/// Gets the AND / OR operators and conditions of this query in a string format, including user-related criteria.
		/// </summary>
		public StringBuilder DbUserCondition_DateKey = new StringBuilder();
		/// <summary>
		/// Gets the AND / OR operators and conditions of this query in a string format, without including user-related criteria.
		/// </summary>
		public StringBuilder ViewUserCondition = new StringBuilder();
		/// <summary>
		/// Gets the AND / OR operators and conditions of this query in a string format, without including user-related criteria.
		/// </summary>
		public StringBuilder ViewUserCondition_DateKey = new StringBuilder();
		/// <summary>
		/// Gets the conditions of this query in a friendly format.
		/// </summary>
		public string ConditionInWords = "";
		/// <summary>
		/// Gets the name of the words included in the fulltext criteria.
		/// </summary>
		public string[] FulltextWords;

		/// <summary>
		/// The QueryBuilder ID.
		/// </summary>
		private int id = 0;
		/// <summary>
		/// The date from the CalendarDate column in a Planner ("now" if not specified).
		/// </summary>
		private string from = "";
		/// <summary>
		/// The date to the CalendarDate column in a Planner ("now" if not specified).
		/// </summary>
		private string to = "";
		/// <summary>
		/// The joined tables in plain format.
		/// </summary>
		private string join = "";
		/// <summary>
		/// The joined tables, in SQL format.
		/// </summary>
		private ArrayList joins;
		/// <summary>
		/// The type of the join: INNER or LEFT.
		/// </summary>
		private string jointype = "LEFT";
		/// <summary>
		/// The type of the 2nd join: INNER or LEFT.
		/// </summary>
		private int jointype2 = 0;
		/// <summary>
		/// A random number generated once a day.
		/// </summary>
		private int dayRandom = 0;
		/// <summary>
		/// The columns to include in the query.
		/// </summary>
		private ArrayList aliases;
		/// <summary>
		/// Defines the different tables involved in the query.
		/// </summary>
		private FormInfo fi = new FormInfo(0, (DbConnection) null);
		/// <summary>
		/// Store here the conditions of the query.
		/// </summary>
		private ArrayList conditions;
		/// <summary>
		/// Each key represents a column to be shown in the DataGrid.
		/// </summary>
		private ArrayList keys;
		/// <summary>
		/// The name of the column to show as the date key.
		/// </summary>
		private VirtualColumn dk = new VirtualColumn();
		/// <summary>
		/// The name of the column to show in the DataGrid.
		/// </summary>
		private ColumnInfo c = new ColumnInfo(0, false, (DbConnection) null);
		/// <summary>
		/// The name of the column used to sort the records in this query.
		/// </summary>
		private ColumnInfo sc = new ColumnInfo(0, false, (DbConnection) null);
		/// <summary>
		/// The sort direction.
		/// </summary>
		private string sd = QueryBuilder.ASC;
		/// <summary>
		/// The name of the column used to set the color for each row in the DataGrid.
		/// </summary>
		private ColumnInfo cc = new ColumnInfo(0, false, (DbConnection) null);
		/// <summary>
		/// The name of the column to use when selecting AM and PM dates in a Planner.
		/// </summary>
		private ColumnInfo dc = new ColumnInfo(0, false, (DbConnection) null);
		/// <summary>
		/// Gets the columns to show in GridView format.
		/// </summary>
		private DataTable columns;
		/// <summary>
		/// Gets the columns to show in GridView format, including dates in their original format.
		/// </summary>
		private DataTable virtualcolumns;
		/// <summary>
		/// Gets the list of columns that can be used as filters.
		/// </summary>
		private DataTable filters;
		/// <summary>
		/// True to set a default value for the "To" column in the DatePicker of a Planner if left empty.
		/// </summary>
		private bool saveto = false;
		/// <summary>
		/// True if aggregate functions have been applied to the query.
		/// </summary>
		private bool aq = false;
		/// <summary>
		/// True to color only the text rather than the full rows.
		/// </summary>
		private bool colortext = false;
		/// <summary>
		/// True to prevent record duplication.
		/// </summary>
		private bool distinct = false;
		/// <summary>
		/// True if the grid will only show records created by the current user.
		/// </summary>
		private bool history = false;
		/// <summary>
		/// True to load the columns and conditions for this query, so it can be modified.
		/// </summary>
		private bool loadall = false;
		/// <summary>
		/// The coloring stages.
		/// </summary>
		private ArrayList headers;
		/// <summary>
		/// The row colors.
		/// </summary>
		private ArrayList colors;
		/// <summary>
		/// Lexical analyzer instance.
		/// </summary>
		private LexicalAnalyzer la = null;
		/// <summary>
		/// When set, ds supplies the record whose newdata feeds StringAnalyzer.Eval. In
		/// UpdateCondition it also turns comparisons against another column into literal values
		/// taken from that record.
		/// </summary>
		protected DataSaverSynchro ds;
		protected ExtendedViewFieldInfo evi;
		protected ExtendedColumnInfo eci;
		/// <summary>
		/// When set, manual condition values are resolved through script.ReplaceVariables rather
		/// than StringAnalyzer.Eval.
		/// </summary>
		private Script script;

		/// <summary>
		/// Cache of the last date the random number was generated.
		/// </summary>
		private DateTime dayRandom_LastDate = DateTime.MinValue;
		/// <summary>
		/// Value required to assign the expressions in the DataGrids.
		/// </summary>
		private DataRow dr = null;

		/// <summary>
		/// True when one or more columns have a cumulative expression in their name (value updated after DataTable() is invoked).
		/// </summary>
		public bool CumulativeColumns = false;
		/// <summary>
		/// True when cumulative columns are shown in Planners (value assigned before DataTable() is invoked).
		/// </summary>
		public bool CumulativeColumns_IncludeStartPoint = false;
		#endregion


		#region Constructors
		/// <summary>
		/// Creates a query builder object based on an existing query definition.
		/// </summary>
		public QueryBuilder(int id, User user, DbConnection conn, params bool[] loadall)
		{
			this.user = user;
			this.conn = conn;
			// Only the first optional flag is read. When none is passed, loadall stays false, so
			// Init skips columns, filters, headers and colors unless the query is an aggregate
			// one.
			if(loadall.Length != 0) this.loadall = loadall[0];

			// With id 0, nothing is loaded. conditions and joins stay null, ID returns 0, and
			// DbCondition and ViewCondition stay empty. UpdateJoin must run before UpdateCondition
			// because subqueries and column names are resolved against the state that Init has
			// filled.
			if(id != 0)
			{
				Init(id);
				UpdateJoin();
				UpdateCondition();
			}
		}
		/// <summary>
		/// Creates a query builder object based on an existing query definition.
		/// </summary>
		public QueryBuilder(int id, bool history, ExtendedViewFieldInfo evi, User user, DbConnection conn, bool loadall)
		{
			// history has to be set before Init, because Init appends "_history" to the table name
			// only when this flag is already true.
			this.history = history;
			this.evi = evi;
			this.user = user;
			this.conn = conn;
			this.loadall = loadall;

			if(id != 0)
			{
				Init(id);
				UpdateJoin();
				UpdateCondition();
			}
		}
		/// <summary>
		/// Creates a query builder object based on an existing query definition.
		/// </summary>
		public QueryBuilder(int id, ExtendedColumnInfo eci, User user, DbConnection conn, bool loadall)
		{
			// A null eci is allowed. In that case neither eci nor ds is set, so conditions are
			// built without record values.
			if(eci != null)
			{
				this.eci = eci;
				this.ds = eci.ds;
			}
			this.user = user;
			this.conn = conn;
			this.loadall = loadall;

			if(id != 0)
			{
				Init(id);
				UpdateJoin();
				UpdateCondition();
			}
		}
		/// <summary>
		/// Creates a query builder object based on an existing query definition.
		/// </summary>
		public QueryBuilder(int id, Script script, DataSaverSynchro ds, User user, DbConnection conn)
		{
			// loadall stays false here, so columns and filters are loaded only when the saved
			// definition is flagged as aggregate (stat). UpdateCondition uses this constructor
			// recursively for InQuery subqueries.
			this.script = script;
			this.ds = ds;
			this.user = user;
			this.conn = conn;

			if(id != 0)
			{
				Init(id);
				UpdateJoin();
				UpdateCondition();
			}
		}
		/// <summary>
		/// Creates a query builder object without a query definition stored in the database.
		/// </summary>
		/// <param name="formdbname">A database table name.</param>
		public QueryBuilder(string formdbname, ArrayList conditions, ArrayList joins, Script script, DataSaverSynchro ds, User user, DbConnection conn)
		{
			// Builds an unsaved query over a plain table name. Only DbName is set on the default
			// FormInfo and Init is never called, so ID stays 0 and columns, filters and keys stay
			// null. DataTable uses this constructor to evaluate each column's own conditions
			// against the main table and its joins.
			this.fi.DbName = formdbname;
			this.conditions = conditions;
			this.joins = joins;
			this.script = script;
			this.ds = ds;
			this.user = user;
			this.conn = conn;
			UpdateJoin();
			UpdateCondition();
		}
		/// <summary>
		/// Creates a query builder object without a query definition stored in the database.
		/// </summary>
		/// <param name="columns">A DataTable of type Hash representing the SQueryBuilder_Columns of a query.</param>
		public QueryBuilder(FormInfo fi, ArrayList conditions, ArrayList joins, DataTable columns, DataSaverSynchro ds, User user, DbConnection conn)
		{
			// Takes the column rows directly instead of loading them, so VirtualColumns can be
			// derived from them without a saved definition.
			this.fi = fi;
			this.conditions = conditions;
			this.joins = joins;
			this.columns = columns;
			this.ds = ds;
			this.user = user;
			this.conn = conn;
			UpdateJoin();
			UpdateCondition();
		}
		#endregion


		#region Caching
		/// <summary>
		/// Clears every cache key that Init reads. The conditions key is cleared in both slots:
		/// slot 0 holds query-level rows and slot 1 holds column-level rows. Save calls this with
		/// disableCacheForAWhile true right after committing.
		/// </summary>
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
		{
			Cache.Clear("squerybuilder", 0, disableCacheForAWhile, conn);
			Cache.Clear("squerybuilder_conditions", 0, disableCacheForAWhile, conn);
			Cache.Clear("squerybuilder_columns", 0, disableCacheForAWhile, conn);
			Cache.Clear("squerybuilder_conditions", 1, disableCacheForAWhile, conn);
			Cache.Clear("squerybuilder_joins", 0, disableCacheForAWhile, conn);
			Cache.Clear("squerybuilder_headers", 0, disableCacheForAWhile, conn);
			Cache.Clear("squerybuilder_colors", 0, disableCacheForAWhile, conn);
		}
		#endregion


		#region Init
		/// <summary>
		/// Loads the data from a saved query definition.
		/// </summary>
		private void Init(int id)
		{
			int form, col, sortcolumn, colorcolumn, datecolumn;
			// This command is used only to insert missing susers_vfc filter rows further down, and
			// it is disposed at the end of Init.
			DbCommand cmd = new DbCommand(conn);

			// The cached main row is kept in dr so that the #dayrandom# handling in
			// UpdateCondition can update this cached copy as well as the table.
			dr = Cache.DataRow("squerybuilder", 0, "", "id", id, conn);
			// When no row matches, id stays 0 and every setting keeps its default. Conditions,
			// joins and the other child rows are still loaded by the requested id.
			if(dr != null)
			{
				this.id = id;

				form = Parser.ToInt32(dr["form"].ToString());
				col = Parser.ToInt32(dr["columnid"].ToString());
				sortcolumn = Parser.ToInt32(dr["sortcolumn"].ToString());
				colorcolumn = Parser.ToInt32(dr["colorcolumn"].ToString());
				datecolumn = Parser.ToInt32(dr["datecolumn"].ToString());
				Parser.ToInt32(dr["joincolumn"].ToString());
				Parser.ToInt32(dr["joincolumn2"].ToString());

				sd = dr["sortdirection"].ToString();
				from = dr["defaultdate"].ToString();
				to = dr["defaultdate2"].ToString();
				saveto = Parser.ToBool(dr["saveto"]);
				aq = Parser.ToBool(dr["stat"]);
				colortext = Parser.ToBool(dr["colortext"]);
				distinct = Parser.ToBool(dr["distinct2"]);
				jointype = dr["jointype"].ToString();
				// Any stored join type other than INNER or LEFT is normalized to LEFT.
				if(jointype != "INNER" && jointype != "LEFT") jointype = "LEFT";
				jointype2 = Parser.ToInt32(dr["jointype2"]);
				// A missing or unparsable date leaves DateTime.MinValue in place. Because that
				// never equals today, the next #dayrandom# condition regenerates and saves a
				// value.
				try
				{
					dayRandom_LastDate = DateTime.Parse(dr["dayrandom_lastdate"].ToString()).Date;
				}
				catch{}
				dayRandom = Parser.ToInt32(dr["dayrandom"]);

				fi = new FormInfo(form, conn);
				// The history suffix takes precedence over the view suffix. For example, with
				// history set, a table "orders" becomes "orders_history" even if the form uses a
				// view.
				if(history) fi.DbName += "_history";
				else if(fi.View) fi.DbName += "_view";
				c = new ColumnInfo(col, false, conn);
				sc = new ColumnInfo(sortcolumn, false, conn);
				cc = new ColumnInfo(colorcolumn, false, conn);
				dc = new ColumnInfo(datecolumn, false, conn);
			}

			// Only query-level conditions (conditioncolumn = 0) are loaded here. Conditions
			// attached to a single result column are loaded separately below from the slot-1
			// cache.
			conditions = Cache.ArrayList("squerybuilder_conditions", 0, "conditioncolumn = 0", "id", "query", id, conn);

			// The cached path filters the unfiltered JoinsQuery rows by query id. The direct path
			// runs the filtered query and sets joins to null when there are no rows, so the rest
			// of the class treats a null joins list as "no joins".
			if(Cache.UseCache("squerybuilder_joins", 0, conn))
			{
				joins = Cache.ArrayList("squerybuilder_joins", 0, JoinsQuery(), "id", "query", id, conn);
			}
			else
			{
				DataTable joins2 = Data.Get(JoinsQuery(id), conn);
				if(joins2.Rows.Count != 0) joins = Data.ArrayList(joins2);
				else
				{
					joins = null;
					joins2.Dispose();
					joins2 = null;
				}
			}

			// Columns, filters, keys, headers and colors are needed only for aggregate queries or
			// when the definition is loaded for editing. Otherwise they stay null.
			if(aq || this.loadall)
			{
				if(Cache.UseCache("squerybuilder_columns", 0, conn))
				{
					ArrayList arr = Cache.ArrayList("squerybuilder_columns", 0, ColumnsQuery(), (string) null, "query", id, conn);
					if(arr != null && arr.Count != 0)
					{
						// Clone copies only the schema, and the rows are added again from their
						// ItemArray values. Columns then lives in a separate table, so adding the
						// "conditions" column and rewriting dbname below leaves the cached rows
						// unchanged.
						columns = ((DataRow)arr[0]).Table.Clone();
						foreach(DataRow row in arr)
						{
							columns.Rows.Add(row.ItemArray);
						}
					}
				}
				else columns = Data.Get(ColumnsQuery(id), conn);
				// Filters starts empty with the schema from GridColumns.Template. One row is added
				// for each tFilter column.
				filters = GridColumns.Template();

				DataTable vfc = null;
				// Saved filter states come from the hash of the evi or eci object when one was
				// supplied. Otherwise they are read from susers_vfc for this user and query with
				// type 1.
				Hashtable hash = this.evi != null ? this.evi.users_vfc : this.eci != null ? this.eci.users_vfc : null;
				Hashtable hash2 = null;
				if(hash != null)
				{
					hash2 = new Hashtable();
					ArrayList userFilters = Data.ArrayList(hash, id, 1);
					if(userFilters != null)
					{
						foreach(DataRow row in userFilters)
						{
							// Rows are keyed by columnid. When a column has several saved rows,
							// the first one wins and the rest are ignored.
							if(!hash2.Contains(row["columnid"]))
							{
								hash2.Add(row["columnid"], row);
							}
						}
					}
				}
				else
				{
					// The result is indexed by columnid, so that each filter column below can look
					// up its saved state with Data.DataRow.
					vfc = Data.Get("SELECT * FROM susers_vfc WHERE userid = " + user.ID + " AND query = " + id + " AND type = 1", conn);
					hash2 = Data.Hashtable(vfc, "columnid");
				}

				DataTable conditions = null;
				Hashtable conditions_grouped = null;
				if(Cache.UseCache("squerybuilder_conditions", 1, conn))
				{
					ArrayList arr2 = Cache.ArrayList("squerybuilder_conditions", 1, ConditionsQuery(), (string) null, "query", id, conn);
					if(arr2 != null && arr2.Count != 0)
					{
						conditions = ((DataRow)arr2[0]).Table.Clone();
						foreach(DataRow row in arr2)
						{
							conditions.Rows.Add(row.ItemArray);
						}
					}
				}
				else conditions = Data.Get(ConditionsQuery(id), conn);

				if(conditions != null)
				{
					// Negative column ids stand for system fields that have no scolumns row, so
					// the LEFT JOIN returned no dbname. They are named here and attributed to the
					// main form, using the same codes that FillColumn offers: -1 PID, -2 PForm, -4
					// ID2, plus -3 for pid2.
					for(int i=0; i<conditions.Rows.Count; i++)
					{
						switch(Parser.ToInt32(conditions.Rows[i]["columnid"]))
						{
							case -1:
								conditions.Rows[i]["dbname"] = "pid";
								conditions.Rows[i]["form"] = fi.ID;
								break;
							case -2:
								conditions.Rows[i]["dbname"] = "pform";
								conditions.Rows[i]["form"] = fi.ID;
								break;
							case -3:
								conditions.Rows[i]["dbname"] = "pid2";
								conditions.Rows[i]["form"] = fi.ID;
								break;
							case -4:
								conditions.Rows[i]["dbname"] = "id2";
								conditions.Rows[i]["form"] = fi.ID;
								break;
						}
						// Any condition whose column still has no name is removed. The i-- makes
						// the loop re-examine the row that slides into index i.
						if(conditions.Rows[i]["dbname"] == DBNull.Value)
						{
							conditions.Rows.RemoveAt(i);
							i--;
						}
					}
					// Include(DataRow) reads the dbname2 field, so the database names must be
					// filled in before the loop that follows.
					GridColumns.UpdateDbNames(conditions, this);

					#region Generate required column names for conditions
					foreach(DataRow condition in conditions.Rows)
					{
						this.Include(condition);
					}
					#endregion
					// Grouping by conditioncolumn lets each result column below pick out only the
					// conditions attached to it.
					conditions_grouped = Data.Hashtable(conditions, "conditioncolumn", false);
				}

				#region Set the required column names
				if(this.columns != null && this.columns.Rows.Count != 0)
				{
					// The added "conditions" column holds each column's own conditions serialized
					// as a SerializableDataTable hash. DataTable and Save read this hash back.
					this.columns.Columns.Add("conditions");
					foreach(DataRow columndr in this.columns.Rows)
					{
						// The grouping key is the squerybuilder_columns row id. Save writes the
						// same value into conditioncolumn when it re-inserts these conditions,
						// which keeps the link between a column and its conditions.
						columndr["conditions"] = conditions == null? "": new SerializableDataTable(conditions, Data.ArrayList(conditions_grouped, columndr["id"])).Hash;

						string type1 = columndr["type1"].ToString();
						string validation = columndr["validation"].ToString();
						string type = DbType.GetType(type1, validation);
						int column_type = (int) columndr["type"];

						// Every key column with a resolvable column becomes a VirtualColumn in
						// keys. DataTable groups by these columns. IdColumn marks column id 1, and
						// ColorPicker applies only to TextBox columns.
						if(column_type == QueryBuilder.tKey)
						{
							VirtualColumn virtualcolumn = new VirtualColumn();
							virtualcolumn.ColumnInfo = new ColumnInfo((int) columndr["columnid"], false, conn);
							if(virtualcolumn.ColumnInfo.ID != 0)
							{
								virtualcolumn.Name = user.Translate(columndr["name"]);
								virtualcolumn.Alignment = (int) columndr["alignment"];
								virtualcolumn.Type = column_type;
								virtualcolumn.IdColumn = virtualcolumn.ColumnInfo.ID == 1;
								virtualcolumn.ColorPicker = type1 == "TextBox" && Parser.ToBool(columndr["colorpicker"]);
								if(keys == null) keys = new ArrayList();
								keys.Add(virtualcolumn);
							}
						}
						else if(column_type != QueryBuilder.tText && column_type != QueryBuilder.tExpression)
						{
							// Each filter column gets a row in filters, merging the column's
							// metadata with this user's saved selection.
							if(column_type == QueryBuilder.tFilter)
							{
								ColumnInfo cif = new ColumnInfo((int) columndr["columnid"], true, conn);
								if(cif.ID != 0)
								{
									DataRow filter = filters.NewRow();
									DataRow filter_saved = Data.DataRow(hash2, cif.ID);
									// When no saved state exists for a saved query, a susers_vfc
									// row is inserted immediately with sortid 1, and its new id is
									// used. Unsaved queries (id 0) get id 0 and nothing is
									// written.
									if(filter_saved == null)
									{
										if(id == 0) filter["id"] = 0;
										else
										{
											DataSaver ds = new DataSaver("susers_vfc", 0, cmd);
											ds.Add("userid", user.ID);
											ds.Add("query", id);
											ds.Add("history", 0);
											ds.Add("sortid", 1);
											ds.Add("type", 1);
											ds.Add("columnid", cif.ID);
											filter["id"] = ds.Execute();
										}
									}
									else
									{
										filter["id"] = filter_saved["id"];
										filter["selectedvalue"] = filter_saved["selectedvalue"];
										filter["selectedvalue_mobile"] = filter_saved["selectedvalue_mobile"];
										filter["search"] = filter_saved["search"];
										filter["selectedpage"] = filter_saved["selectedpage"];
										filter["selectedfrom"] = filter_saved["selectedfrom"];
										filter["selectedrank"] = filter_saved["selectedrank"];
									}
									filter["columnid"] = cif.ID;
									filter["form"] = cif.Form;
									filter["name"] = user.Translate(columndr["name"]);
									filter["dbname"] = cif.DbName;
									filter["dbname2"] = cif.DbName2(this, false);
									filter["alias"] = cif.Alias;
									filter["type"] = cif.Type;
									filter["validation"] = cif.Validation;
									filter["filterquery"] = 0; // Get rid of pre-existing filter definitions held in column properties (field depricated)
									filter["filterrpp"] = cif.FilterRpp;
									filter["filtergroup"] = cif.FilterGroup;
									filters.Rows.Add(filter);
								}
							}
							else if(column_type == QueryBuilder.tDay || column_type == QueryBuilder.tWeek || column_type == QueryBuilder.tMonth || column_type == QueryBuilder.tYear)
							{
								// Only a real Date column becomes the date key dk. If several
								// date-group columns exist, each one overwrites dk, so the last
								// one wins. A date-group column on a non-date field is pointed at
								// the id column instead.
								if(type == "Date")
								{
									dk.ColumnInfo = new ColumnInfo((int) columndr["columnid"], false, conn);
									dk.Name = user.Translate(columndr["name"]);
									dk.Alignment = (int) columndr["alignment"];
									dk.Type = column_type;
								}
								else
								{
									columndr["dbname"] = "id";
									columndr["columnid"] = 1;
								}
							}
							else if(type == "Integer" || type == "Double");
							// Exception: keep time values in timetables instead of column "id"
							else if(type1 == "TextBox" && validation == "Time");
							else
							{
								// Apart from Integer and Double fields and Time text boxes, every
								// aggregate column is pointed at the id column (columnid 1). The
								// aggregate then runs on id.
								columndr["dbname"] = "id";
								columndr["columnid"] = 1;
							}
						}
					}

					// This second pass refreshes dbname2 for the rows just redirected to the id
					// column, before they are included in the select list.
					GridColumns.UpdateDbNames(this.columns, this);

					#region Generate required column names for columns
					// Every result column is added to aliases, so GetQuery selects it.
					foreach(DataRow columndr in this.columns.Rows)
					{
						this.Include(columndr);
					}
					#endregion
				}
				#endregion
				
				if(vfc != null)
				{
					vfc.Dispose();
					vfc = null;
				}

				if(conditions != null)
				{
					conditions.Dispose();
					conditions = null;
				}

				// Headers and colors are read only through the cache. Both are filtered by the
				// query id.
				headers = Cache.ArrayList("squerybuilder_headers", 0, "", "id", "query", id, conn);
				colors = Cache.ArrayList("squerybuilder_colors", 0, "", "id", "query", id, conn);
			}
			cmd.Dispose();
		}
		/// <summary>
		/// This is the unfiltered version used to fill the joins cache. The constant column
		/// allowmodify is -1 on every row.
		/// </summary>
		private static string JoinsQuery()
		{
			return "SELECT j.id, j.query, j.type, j.form, f.dbname AS formdbname, f.useview AS useview, j.f1, j.c1, c1.dbname AS c1dbname, j.c1value, j.c2, c2.dbname AS c2dbname, c2.type AS c2type, c2.validation AS c2validation, j.andor, j.f1_2, j.c1_2, c1_2.dbname AS c1_2dbname, j.c1_2value, j.c2_2, c2_2.dbname AS c2_2dbname, c2_2.type AS c2_2type, c2_2.validation AS c2_2validation, -1 AS allowmodify FROM squerybuilder_joins j INNER JOIN stables f ON j.form = f.id LEFT JOIN scolumns c1 ON j.c1 = c1.id LEFT JOIN scolumns c2 ON j.c2 = c2.id LEFT JOIN scolumns c1_2 ON j.c1_2 = c1_2.id LEFT JOIN scolumns c2_2 ON j.c2_2 = c2_2.id ORDER BY j.id";
		}
		public static string JoinsQuery(int query)
		{
			return "SELECT j.id, j.query, j.type, j.form, f.dbname AS formdbname, f.useview AS useview, j.f1, j.c1, c1.dbname AS c1dbname, j.c1value, j.c2, c2.dbname AS c2dbname, c2.type AS c2type, c2.validation AS c2validation, j.andor, j.f1_2, j.c1_2, c1_2.dbname AS c1_2dbname, j.c1_2value, j.c2_2, c2_2.dbname AS c2_2dbname, c2_2.type AS c2_2type, c2_2.validation AS c2_2validation, -1 AS allowmodify FROM squerybuilder_joins j INNER JOIN stables f ON j.form = f.id LEFT JOIN scolumns c1 ON j.c1 = c1.id LEFT JOIN scolumns c2 ON j.c2 = c2.id LEFT JOIN scolumns c1_2 ON j.c1_2 = c1_2.id LEFT JOIN scolumns c2_2 ON j.c2_2 = c2_2.id WHERE j.query = " + query + " ORDER BY j.id";
		}
		private static string ColumnsQuery()
		{
			return "SELECT squerybuilder_columns.*, scolumns.dbname AS dbname, scolumns.type AS type1, scolumns.validation AS validation, scolumns.form AS form, scolumns.colorpicker AS colorpicker FROM squerybuilder_columns INNER JOIN scolumns ON squerybuilder_columns.columnid = scolumns.id ORDER BY squerybuilder_columns.id";
		}
		private static string ColumnsQuery(int query)
		{
			return "SELECT squerybuilder_columns.*, scolumns.dbname AS dbname, scolumns.type AS type1, scolumns.validation AS validation, scolumns.form AS form, scolumns.colorpicker AS colorpicker FROM squerybuilder_columns INNER JOIN scolumns ON squerybuilder_columns.columnid = scolumns.id WHERE squerybuilder_columns.query = " + query + " ORDER BY squerybuilder_columns.id";
		}
		private static string ConditionsQuery()
		{
			return "SELECT squerybuilder_conditions.*, scolumns.dbname AS dbname, scolumns.form AS form FROM squerybuilder_conditions LEFT JOIN scolumns ON squerybuilder_conditions.columnid = scolumns.id WHERE squerybuilder_conditions.conditioncolumn > 0 ORDER BY squerybuilder_conditions.id";
		}
		private static string ConditionsQuery(int query)
		{
			return "SELECT squerybuilder_conditions.*, scolumns.dbname AS dbname, scolumns.form AS form FROM squerybuilder_conditions LEFT JOIN scolumns ON squerybuilder_conditions.columnid = scolumns.id WHERE squerybuilder_conditions.query = " + query + " AND squerybuilder_conditions.conditioncolumn > 0 ORDER BY squerybuilder_conditions.id";
		}
		#endregion

		
		#region Join
		/// <summary>
		/// Returns the right-hand side of a join equality. It is either a column reference or a
		/// literal, formatted according to the type of the joined column it is compared with.
		/// </summary>
		private static string JoinValue(object f, object dbname, object type, object validation, object value, FormInfo fi, ArrayList joins, DataSaverSynchro ds, ExtendedViewFieldInfo evi, ExtendedColumnInfo eci, User user, DbConnection conn)
		{
			// f selects the source table. 0 means the main table and n means alias Jn. Values
			// above the number of joins fall back to the main table.
			int count = joins == null? 0: joins.Count;
			int join = Parser.ToInt32(f);
			if(join > count) join = 0;
			string code = Parser.ToString(dbname);
			// A named column is returned as a reference. For example, f = 2 with dbname "customer"
			// gives "J2.customer", and f = 0 gives "<main table>.customer".
			if(code.Length != 0) return (join == 0 ? fi.DbName : "J" + join) + "." + code;

			// Without a column, the stored value is expanded by StringAnalyzer.Eval, using the
			// current record when ds is set, and is then rendered as an SQL literal of the target
			// type.
			code = value.ToString();
			StringAnalyzer.Eval(ref code, ds != null? ds.newdata: null, null, evi, eci, null, false, false, user, conn);
			switch(DbType.GetType(Parser.ToString(type), Parser.ToString(validation)))
			{
				case "String": return ParserSql.ToString(code, conn.Driver);
				case "Integer": return Parser.ToInt32(code).ToString();
				case "Double": return ParserSql.ToDouble(code);
				// If the date cannot be parsed, the expanded text is returned as it is, without
				// quoting.
				case "Date":
					try
					{
						return ParserSql.ToDateTime(Parser.ToDateTime2(code), user.Settings.DateFormat, conn.Driver);
					}
					catch
					{
						return code;
					}
			}
			return code;
		}
		#endregion

		
		#region Condition
		public void UpdateJoin()
		{
			StringBuilder join = new StringBuilder();
			if(this.joins != null)
			{
				// Each join becomes " <type> JOIN <table>[_view] Jn ON Jn.<c2> = <value>". The
				// alias number n is the 1-based position in the list, which is the same numbering
				// JoinValue and IncludeIds use.
				for(int i=0; i<this.joins.Count; i++)
				{
					DataRow row = (DataRow) this.joins[i];
					join.Append(" " + row["type"] + " JOIN");
					join.Append(" " + row["formdbname"]);
					if(Parser.ToBool(row["useview"])) join.Append("_view");
					join.Append(" J" + (i + 1));
					join.Append(" ON ");
					// Both ends of the first equality (c1 and c2) may be system columns without an
					// scolumns row. When the lookup returned no name, the code for each one is
					// mapped to its field name.
					for(int j=1; j<=2; j++)
					{
						switch(row["c" + j].ToString())
						{
							case "1":
								if(row["c" + j + "dbname"] == DBNull.Value)
								{
									// The rows may be shared rows from the cache, so each write is
									// done under a lock on their table.
									lock(row.Table) row["c" + j + "dbname"] = "id";
								}
								break;
							case "-1":
								if(row["c" + j + "dbname"] == DBNull.Value)
								{
									lock(row.Table) row["c" + j + "dbname"] = "pid";
								}
								break;
							case "-2":
								if(row["c" + j + "dbname"] == DBNull.Value)
								{
									lock(row.Table) row["c" + j + "dbname"] = "pform";
								}
								break;
							case "-3":
								if(row["c" + j + "dbname"] == DBNull.Value)
								{
									lock(row.Table) row["c" + j + "dbname"] = "pid2";
								}
								break;
							case "-4":
								if(row["c" + j + "dbname"] == DBNull.Value)
								{
									lock(row.Table) row["c" + j + "dbname"] = "id2";
								}
								break;
						}
					}
					// The left side is always the joined table's column c2. The right side comes
					// from f1, c1 and c1value through JoinValue.
					join.Append("J" + (i + 1) + "." + row["c2dbname"]);
					join.Append(" = ");
					join.Append(QueryBuilder.JoinValue(row["f1"], row["c1dbname"], row["c2type"], row["c2validation"], row["c1value"], this.fi, this.joins, this.ds, this.evi, this.eci, this.user, this.conn));
					int andor = Parser.ToInt32(row["andor"]);
					// The second equality is appended only when andor holds AND or OR. It uses the
					// same mapping on the "_2" fields.
					if(andor == QueryBuilder.AND || andor == QueryBuilder.OR)
					{
						join.Append(andor == QueryBuilder.AND? " AND ": " OR ");
						for(int j=1; j<=2; j++)
						{
							switch(row["c" + j + "_2"].ToString())
							{
								case "1":
									if(row["c" + j + "_2dbname"] == DBNull.Value)
									{
										lock(row.Table) row["c" + j + "_2dbname"] = "id";
									}
									break;
								case "-1":
									if(row["c" + j + "_2dbname"] == DBNull.Value)
									{
										lock(row.Table) row["c" + j + "_2dbname"] = "pid";
									}
									break;
								case "-2":
									if(row["c" + j + "_2dbname"] == DBNull.Value)
									{
										lock(row.Table) row["c" + j + "_2dbname"] = "pform";
									}
									break;
								case "-3":
									if(row["c" + j + "_2dbname"] == DBNull.Value)
									{
										lock(row.Table) row["c" + j + "_2dbname"] = "pid2";
									}
									break;
								case "-4":
									if(row["c" + j + "_2dbname"] == DBNull.Value)
									{
										lock(row.Table) row["c" + j + "_2dbname"] = "id2";
									}
									break;
							}
						}
						join.Append("J" + (i + 1) + "." + row["c2_2dbname"]);
						join.Append(" = ");
						join.Append(QueryBuilder.JoinValue(row["f1_2"], row["c1_2dbname"], row["c2_2type"], row["c2_2validation"], row["c1_2value"], this.fi, this.joins, this.ds, this.evi, this.eci, this.user, this.conn));
					}
				}
			}
			// The result is stored in join. GetQuery, GetQuery_InQuery and DataTable append it
			// right after the main table name.
			this.join = join.ToString();
		}

		/// <summary>
		/// Updates friendly and SQL strings that represent the conditions in SQueryBuilder_Conditions.
		/// </summary>
		public void UpdateCondition()
		{
			// This command is used only to persist a regenerated #dayrandom# value.
			DbCommand cmd = new DbCommand(conn);

			this.ConditionInWords = "";
			// all collects the SQL form of the conditions for the connection's driver, using
			// column expressions. all_view collects a parallel form built with column aliases and
			// DbDriver.Text, which becomes ViewCondition.
			StringBuilder all = new StringBuilder();
			StringBuilder all_view = new StringBuilder();
			if(this.conditions != null)
			{
				foreach(DataRow row in this.conditions)
				{
					StringBuilder line = new StringBuilder();
					ArrayList words = new ArrayList();
					// Normal expression
					string leftbracket = QueryBuilder.LeftParenthesis(Parser.ToInt32(row["brackets_a"]));
					all.Append(leftbracket);
					// These lengths mark the point right after the opening brackets. The fulltext
					// branch cuts both builders back to this point before inserting its own
					// clause.
					int len1 = all.Length;
					all_view.Append(leftbracket);
					int len1_view = all_view.Length;
					line.Append(leftbracket);
					// Negative operators only add NOT here. The comparison that follows is the one
					// used for the positive operator.
					switch(Parser.ToInt32(row["operator"]))
					{
						case Operator.NotEqualTo:
						case Operator.NotContains:
						case Operator.IsNotDifferent:
							all.Append("NOT ");
							all_view.Append("NOT ");
							break;
					}
					ColumnInfo columnA = new ColumnInfo(Parser.ToInt32(row["columnid"]), false, conn);
					// For multi-list columns, the equality-like operators get an extra opening
					// parenthesis, which is closed after the value has been written.
					if(columnA.Type == "MultiListBox")
					{
						if
						(
							Parser.ToInt32(row["operator"]) == Operator.EqualTo || 
							Parser.ToInt32(row["operator"]) == Operator.NotEqualTo || 
							Parser.ToInt32(row["operator"]) == Operator.Contains || 
							Parser.ToInt32(row["operator"]) == Operator.NotContains || 
							Parser.ToInt32(row["operator"]) == Operator.IsDifferent || 
							Parser.ToInt32(row["operator"]) == Operator.IsNotDifferent
						)
						{
							all.Append("(");
							all_view.Append("(");
						}
					}
					this.Include(columnA);
					// Columns with an id of 1 or less are system fields, so their raw name is
					// shown in parentheses. Other columns show their translated Name2, falling
					// back to Name.
					words.Add(columnA.ID <= 1? "(" + columnA.Name + ")": user.Translate(columnA.Name2.Length == 0? columnA.Name: columnA.Name2));
					switch(Parser.ToInt32(row["operator"]))
					{
						case Operator.EqualTo: words.Add("="); break;
						// For language "ar", the operator symbols are written mirrored, for
						// example ">=" becomes "=<".
						case Operator.NotEqualTo: words.Add(user.Language == "ar"? "=!": "!="); break;
						case Operator.Contains: words.Add(user.Dictionary[173]); break;
						case Operator.NotContains: words.Add(user.Dictionary[289]); break;
						case Operator.IsDifferent: words.Add(user.Dictionary[105]); break;
						case Operator.IsNotDifferent: words.Add(user.Dictionary[288]); break;
						case Operator.GreaterThan: words.Add(user.Language == "ar"? "<": ">"); break;
						case Operator.GreaterOrEqual: words.Add(user.Language == "ar"? "=<": ">="); break;
						case Operator.LessThan: words.Add(user.Language == "ar"? ">": "<"); break;
						case Operator.LessOrEqual: words.Add(user.Language == "ar"? "=>": "<="); break;
						case Operator.New: words.Add(user.Dictionary[490]); break;
						case Operator.NotExist: words.Add(user.Dictionary[492]); break;
						case Operator.InQuery: words.Add(user.Dictionary[491]); break;
						case Operator.NotInQuery: words.Add(user.Dictionary[493]); break;
					}

					// left and right start from the column's expression and alias. left_view and
					// right_view keep these bare names for the branches that replace the whole
					// clause, such as IS NULL or date ranges.
					string left = columnA.DbName2(this, false);
					string left_view = left;
					string right = columnA.DbName2(this, true);
					string right_view = right;

					// Plain value
					if(Parser.ToInt32(row["operator"]) >= Operator.EqualTo && Parser.ToInt32(row["operator"]) <= Operator.LessOrEqual || Parser.ToInt32(row["operator"]) == Operator.IsDifferent || Parser.ToInt32(row["operator"]) == Operator.IsNotDifferent)
					{
						if(Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo)
						{
							left += " = ";
							right += " = ";
						}
						else if(Parser.ToInt32(row["operator"]) == Operator.Contains || Parser.ToInt32(row["operator"]) == Operator.NotContains || Parser.ToInt32(row["operator"]) == Operator.IsDifferent || Parser.ToInt32(row["operator"]) == Operator.IsNotDifferent)
						{
							// LIKE is used only on String columns. For other types, Contains and
							// IsDifferent fall back to equality.
							if(columnA.DbType == "String")
							{
								left += " LIKE ";
								right += " LIKE ";
							}
							else
							{
								left += " = ";
								right += " = ";
							}
						}
						else if(Parser.ToInt32(row["operator"]) == Operator.GreaterThan)
						{
							left += " > ";
							right += " > ";
						}
						else if(Parser.ToInt32(row["operator"]) == Operator.GreaterOrEqual)
						{
							left += " >= ";
							right += " >= ";
						}
						else if(Parser.ToInt32(row["operator"]) == Operator.LessThan)
						{
							left += " < ";
							right += " < ";
						}
						else if(Parser.ToInt32(row["operator"]) == Operator.LessOrEqual)
						{
							left += " <= ";
							right += " <= ";
						}
						// A non-zero comparecolumn means the value comes from another column
						// rather than from manual input.
						ColumnInfo columnB = new ColumnInfo(Parser.ToInt32(row["comparecolumn"]), false, conn);
						if(columnB.ID != 0) // Use column for comparison (not manual input)
						{
							words.Add(columnB.ID <= 1? "(" + columnB.Name + ")": user.Translate(columnB.Name2.Length == 0? columnB.Name: columnB.Name2));
							// Without a record, the condition compares the two columns directly in
							// SQL, and the second column is included in the select list.
							if(ds == null)
							{
								this.Include(columnB);
								left += columnB.DbName2(this, false);
								right += columnB.DbName2(this, true);
							}
							else if(columnA.DbType != columnB.DbType)
							{
								left += "InvalidTypes";
								right += "InvalidTypes";
							}
							else if(ds.Count == 0)
							{
								// An empty record has no value to compare with, so the condition
								// becomes an IS NULL test.
								left = left_view + " IS NULL";
								right = right_view + " IS NULL";
							}
							else if(ds.Contains(columnB))
							{
								if(ds.Get(columnB.DbName) == DBNull.Value)
								{
									left = left_view + " IS NULL";
									right = right_view + " IS NULL";
								}
								else if(columnB.Type == "MultiListBox")
								{
									// A multi-list source value supports only = and !=. Any other
									// operator appends the text "InvalidOperator".
									if(Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo)
									{
										string value = ParserSql.ToString(ds.newdata, columnB.Type, columnB.Validation, columnB.DbName, user.Settings.DateFormat, conn.Driver);
										// A NULL value gives IS NULL. When both columns are
										// multi-lists, the JoinNtext or JoinText function is
										// called with ';' turned into tabs and compared with "> 0"
										// for = or "= 0" for !=. Otherwise the values become an IN
										// list.
										left = value == "NULL"? left_view + " IS NULL": columnA.Type == "MultiListBox" && (Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo)? left_view + " IS NOT NULL AND " + (conn.Driver == DbDriver.SqlServer? "dbo.JoinNtext": "JoinText") + "(" + left_view + ", " + ParserSql.ToString(ds.Get(columnB.DbName).ToString().Replace(";","\t"), conn.Driver) + ") " + (Parser.ToInt32(row["operator"]) == Operator.EqualTo? ">": "=") + " 0": left_view + " IN (" + value + ")";
										// The alias form is rebuilt separately with the Text
										// driver, so it receives its own literal formatting.
										value = ParserSql.ToString(ds.newdata, columnB.Type, columnB.Validation, columnB.DbName, user.Settings.DateFormat, DbDriver.Text);
										right = right_view + (value == "NULL"? " IS NULL": " IN (" + value + ")");
									}
									else
									{
										left += "InvalidOperator";
										right += "InvalidOperator";
									}
								}
								else
								{
									// A scalar value from the record is written as a literal typed
									// after the compared column. Strings are formatted through
									// ParserSql with the operator, so LIKE patterns follow that
									// helper.
									string javascriptValue = ds.Get(columnB.DbName).ToString();
									switch(columnB.DbType)
									{
										case "String":
											if(columnA.Type == "MultiListBox" && (Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo))
												left = left_view + " IS NOT NULL AND " + (conn.Driver == DbDriver.SqlServer? "dbo.JoinNtext": "JoinText") + "(" + left_view + ", " + ParserSql.ToString(javascriptValue.Replace(";","\t"), conn.Driver) + ") " + (Parser.ToInt32(row["operator"]) == Operator.EqualTo? ">": "=") + " 0";
											else
												left += ParserSql.ToString(javascriptValue, Parser.ToInt32(row["operator"]), columnA.Type, left_view, conn.Driver);
											right += ParserSql.ToString(javascriptValue, Parser.ToInt32(row["operator"]), columnA.Type, right_view, DbDriver.Text);
											break;
										case "Integer":
											left += (javascriptValue = Parser.ToInt32(javascriptValue).ToString());
											right += javascriptValue;
											break;
										case "Double":
											left += (javascriptValue = ParserSql.ToDouble(javascriptValue));
											right += javascriptValue;
											break;
										case "Date":
											try
											{
												DateTime fixedDate = DateTime.Parse(javascriptValue);
												// A value at midnight is treated as a whole day D.
												// The equality forms become the range [D, D+1), >
												// becomes >= D+1, >= and < compare with D itself,
												// and <= becomes < D+1. A value with a time part is
												// compared exactly.
												if(fixedDate.Hour == 0 && fixedDate.Minute == 0)
												{
													if(Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo || Parser.ToInt32(row["operator"]) == Operator.Contains || Parser.ToInt32(row["operator"]) == Operator.NotContains || Parser.ToInt32(row["operator"]) == Operator.IsDifferent || Parser.ToInt32(row["operator"]) == Operator.IsNotDifferent)
													{
														left = ParserSql.Date(left_view, fixedDate, fixedDate.AddDays(1.0), user.Settings.DateFormat, conn.Driver);
														right = ParserSql.Date(right_view, fixedDate, fixedDate.AddDays(1.0), null, DbDriver.Text);
													}
													else if(Parser.ToInt32(row["operator"]) == Operator.GreaterThan)
													{
														left = left_view + " >= " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), user.Settings.DateFormat, conn.Driver);
														right = right_view + " >= " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), null, DbDriver.Text);
													}
													else if(Parser.ToInt32(row["operator"]) == Operator.GreaterOrEqual || Parser.ToInt32(row["operator"]) == Operator.LessThan)
													{
														left += ParserSql.ToDateTime(fixedDate, user.Settings.DateFormat, conn.Driver);
														right += ParserSql.ToDateTime(fixedDate, null, DbDriver.Text);
													}
													else if(Parser.ToInt32(row["operator"]) == Operator.LessOrEqual)
													{
														left = left_view + " < " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), user.Settings.DateFormat, conn.Driver);
														right = right_view + " < " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), null, DbDriver.Text);
													}
												}
												else
												{
													left += ParserSql.ToDateTime(fixedDate, user.Settings.DateFormat, conn.Driver);
													right += ParserSql.ToDateTime(fixedDate, null, DbDriver.Text);
												}
											}
											catch {}
											break;
									}
								}
							}
							else
							{
								this.Include(columnB);
								left += columnB.DbName2(this, false);
								right += columnB.DbName2(this, true);
							}
						}
						else // Manual input
						{
							// The friendly text shows the raw stored value in quotes, even when it
							// is a placeholder that gets replaced below.
							words.Add(user.InDoubleQuotes(row["value"], false));
							string value;
							switch(row["value"].ToString())
							{
								// The placeholder is replaced by a random number drawn with
								// user.Random up to the table's MAX(id). It is "1" when that
								// maximum is below 2.
								case "#random#":
									int max = Data.ExecuteScalar2("SELECT MAX(id) FROM " + this.fi.DbName, conn);
									value = max < 2? "1": user.Random.Next(1, max).ToString();
									break;
								// A daily value is regenerated only for saved queries (id not 0)
								// whose stored date is not today. It is persisted to squerybuilder
								// and copied into the cached row, so later loads on the same day
								// reuse the same number.
								case "#dayrandom#":
									if(this.id != 0 && this.dayRandom_LastDate != DateTime.Today)
									{
										max = Data.ExecuteScalar2("SELECT MAX(id) FROM " + this.fi.DbName, conn);
										this.dayRandom = max < 2? 1: user.Random.Next(1, max);
										DataSaver saver = new DataSaver("squerybuilder", this.id, cmd);
										saver.Add("dayrandom_lastdate", this.dayRandom_LastDate = DateTime.Today);
										saver.Add("dayrandom", this.dayRandom);
										saver.Execute();
										if(this.dr != null)
										{
											lock(this.dr.Table)
											{
												this.dr["dayrandom_lastdate"] = this.dayRandom_LastDate;
												this.dr["dayrandom"] = this.dayRandom;
											}
										}
									}
									value = this.dayRandom.ToString();
									break;
								// The whole clause is replaced by a weekday test that depends on
								// the driver. value is set to null so no literal is appended. The
								// alias form falls back to IS NULL.
								case "#weekend#":
									value = null;
									switch(conn.Driver)
									{
										case DbDriver.MySQL: left = "EXTRACT(WEEKDAY FROM " + left_view + ") IN (0, 6)"; right = right_view + " IS NULL"; break;
										default: left = "DATEPART(dw, " + left_view + ") IN (1, 7)"; right = right_view + " IS NULL"; break;
									}
									break;
								// Any other value is expanded. Without a script,
								// StringAnalyzer.Eval uses the current record, evi and eci. With a
								// script, the script's variables are substituted instead.
								default:
									value = row["value"].ToString();
									if(this.script == null) StringAnalyzer.Eval(ref value, this.ds == null? null: this.ds.newdata, null, this.evi, this.eci, null, false, false, this.user, this.conn);
									else this.script.ReplaceVariables(ref value, this.ds);
									break;
							}
							if(value != null)
							{
								// A value starting with "OK\r\n" carries a ready-made fulltext
								// clause. The 4-character prefix is removed, its words are stored
								// in FulltextWords, and anything written after the opening
								// brackets, such as NOT or an extra parenthesis, is discarded.
								if(value.StartsWith("OK\r\n"))
								{
									FulltextWords = Search.FulltextWords(value = value.Substring(4));
									string ab = all.ToString().Substring(0, len1);
									string htm = all_view.ToString().Substring(0, len1_view);
									all = new StringBuilder();
									all.Append(ab);
									left = value;
									all_view = new StringBuilder();
									all_view.Append(htm);
									right = value;
								}
								else
								{
									switch(columnA.DbType)
									{
										// String values take one of three paths. Multi-list
										// columns use the JoinNtext or JoinText function. Plain
										// text boxes with a value prefixed "(mlb)" strip those 5
										// characters and search the remaining ';'-separated list.
										// All other columns use the ParserSql string formatter.
										case "String":
											// MLB
											if(columnA.Type == "MultiListBox" && (Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo))
												left = left_view + " IS NOT NULL AND " + (conn.Driver == DbDriver.SqlServer? "dbo.JoinNtext": "JoinText") + "(" + left_view + ", " + ParserSql.ToString(value.Replace(";", "\t"), conn.Driver) + ") " + (Parser.ToInt32(row["operator"]) == Operator.EqualTo? ">": "=") + " 0";
											// Multilinear search
											else if(columnA.Type == "TextBox" && columnA.Validation == "String" && (Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo) && value.StartsWith("(mlb)"))
												left = (conn.Driver == DbDriver.SqlServer? "dbo.JoinNtext": "JoinText2") + "(" + left_view + ", " + ParserSql.ToString(value.Substring(5).Replace(";", "\t"), conn.Driver) + ") " + (Parser.ToInt32(row["operator"]) == Operator.EqualTo? ">": "=") + " 0";
											else
												left += ParserSql.ToString(value, Parser.ToInt32(row["operator"]), columnA.Type, left_view, conn.Driver);
											// The alias form always uses the plain ParserSql
											// formatter with the Text driver, even when the SQL
											// form took a function branch.
											right += ParserSql.ToString(value, Parser.ToInt32(row["operator"]), columnA.Type, right_view, DbDriver.Text);
											break;
										case "Integer":
											// With = or != on an integer column, a ';'-separated
											// value becomes an IN list. For example, "3; 5;;7"
											// splits into "3", " 5" and "7", since empty entries
											// are dropped, and gives " IN (3,5,7)".
											if((Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo) && value.IndexOf(';') != -1)
											{
												string[] parts = value.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
												for(int k=0; k<parts.Length; k++) parts[k] = Parser.ToInt32(parts[k].Trim()).ToString();
												left = left_view + (value = " IN (" + string.Join(",", parts) + ")");
												right = right_view + value;
											}
											else
											{
												left += (value = Parser.ToInt32(value).ToString());
												right += value;
											}
											break;
										case "Double":
											left += (value = ParserSql.ToDouble(value));
											right += value;
											break;
										case "Date":
											try
											{
												DateTime fixedDate = Parser.ToDateTime2(value);
												if(fixedDate.Hour == 0 && fixedDate.Minute == 0)
												{
													// Plain date: get records appended in the particular day
													if(Parser.ToInt32(row["operator"]) == Operator.EqualTo || Parser.ToInt32(row["operator"]) == Operator.NotEqualTo || Parser.ToInt32(row["operator"]) == Operator.Contains || Parser.ToInt32(row["operator"]) == Operator.NotContains || Parser.ToInt32(row["operator"]) == Operator.IsDifferent || Parser.ToInt32(row["operator"]) == Operator.IsNotDifferent)
													{
														left = ParserSql.Date(left_view, fixedDate, fixedDate.AddDays(1.0), user.Settings.DateFormat, conn.Driver);
														right = ParserSql.Date(right_view, fixedDate, fixedDate.AddDays(1.0), null, DbDriver.Text);
													}
													else if(Parser.ToInt32(row["operator"]) == Operator.GreaterThan)
													{
														left = left_view + " >= " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), user.Settings.DateFormat, conn.Driver);
														right = right_view + " >= " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), null, DbDriver.Text);
													}
													else if(Parser.ToInt32(row["operator"]) == Operator.GreaterOrEqual || Parser.ToInt32(row["operator"]) == Operator.LessThan)
													{
														left += ParserSql.ToDateTime(fixedDate, user.Settings.DateFormat, conn.Driver);
														right += ParserSql.ToDateTime(fixedDate, null, DbDriver.Text);
													}
													else if(Parser.ToInt32(row["operator"]) == Operator.LessOrEqual)
													{
														left = left_view + " < " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), user.Settings.DateFormat, conn.Driver);
														right = right_view + " < " + ParserSql.ToDateTime(fixedDate.AddDays(1.0), null, DbDriver.Text);
													}
												}
												else
												{
													left += ParserSql.ToDateTime(fixedDate, user.Settings.DateFormat, conn.Driver);
													right += ParserSql.ToDateTime(fixedDate, null, DbDriver.Text);
												}
											}
											catch
											{
												// When a date cannot be parsed and the raw value
												// contains '#', both forms become "0=1", so the
												// condition matches no rows. Without a '#', the
												// clause is left without a value.
												if(row["value"].ToString().IndexOf('#') != -1) left = right = "0=1";
											}
											break;
									}
								}
							}
						}
					}
					// IS NOT NULL
					else if(Parser.ToInt32(row["operator"]) == Operator.New)
					{
						// New and NotExist test only for presence. They get no NOT prefix and no
						// value.
						left += " IS NOT NULL";
						right += " IS NOT NULL";
					}
					// IS NULL
					else if(Parser.ToInt32(row["operator"]) == Operator.NotExist)
					{
						left += " IS NULL";
						right += " IS NULL";
					}
					// In Query
					else if(Parser.ToInt32(row["operator"]) == Operator.InQuery || Parser.ToInt32(row["operator"]) == Operator.NotInQuery)
					{
						string value;
						// The subquery is loaded with its own full definition and the same script,
						// record and connection. Its DbCondition is built by the same code, so
						// subqueries can nest.
						QueryBuilder qb = new QueryBuilder(Parser.ToInt32(row["inquery"]), this.script, this.ds, this.user, this.conn);
						// When the referenced query does not exist, the marker text "IN
						// EmptyQuery" is written instead of a subquery.
						if(qb.ID == 0) // InQuery doesn't exist
						{
							if(Parser.ToInt32(row["operator"]) == Operator.NotInQuery) left += " NOT";
							left += " IN EmptyQuery";
						}
						else if(columnA.Type == "MultiListBox")
						{
							// A multi-list column cannot use IN. The subquery runs now, its values
							// are joined with tabs, and the JoinNtext or JoinText function is
							// compared with "> 0" for InQuery or "= 0" for NotInQuery.
							left = (this.conn.Driver == DbDriver.SqlServer? "dbo.JoinNtext": "JoinText") + "(" + left_view + ", ";

							DataTable q1 = null;
							try
							{
								q1 = Data.Get(qb.GetQuery_InQuery(), this.conn);
								value = string.Join("\t", Parser.ToArray(q1, qb.ColumnInfo.DbName, qb.ColumnInfo.Type));
							}
							catch
							{
								value = "'InQueryError";
							}
							// An empty result is passed as the literal text "EmptyString", so the
							// function still receives a non-empty argument.
							left += ParserSql.ToString(value == ""? "EmptyString": value, this.conn.Driver);

							if(Parser.ToInt32(row["operator"]) == Operator.InQuery) left += ") > 0";
							else if(Parser.ToInt32(row["operator"]) == Operator.NotInQuery) left += ") = 0";

							if(q1 != null)
							{
								q1.Dispose();
								q1 = null;
							}
						}
						else if(qb.ColumnInfo.Type == "MultiListBox")
						{
							DataTable q1 = null;
							try
							{
								q1 = Data.Get(qb.GetQuery_InQuery(), this.conn);
								// When the subquery's own column is a multi-list, its values are
								// fetched and expanded into a literal list. A result of "NULL"
								// becomes IS NULL or IS NOT NULL.
								value = ParserSql.ToString(q1, qb.ColumnInfo.Type, qb.ColumnInfo.Validation, qb.ColumnInfo.DbName, user.Settings.DateFormat, this.conn.Driver);
							}
							catch
							{
								value = "InQueryError";
							}

							if(Parser.ToInt32(row["operator"]) == Operator.InQuery) left += value == "NULL"? " IS NULL": " IN (" + value + ")";
							else if(Parser.ToInt32(row["operator"]) == Operator.NotInQuery) left += value == "NULL"? " IS NOT NULL": " NOT IN (" + value + ")";

							if(q1 != null)
							{
								q1.Dispose();
								q1 = null;
							}
						}
						else
						{
							if(Parser.ToInt32(row["operator"]) == Operator.NotInQuery) left += " NOT";
							// In the plain case, the subquery SQL is embedded, giving "col IN
							// (SELECT <column> FROM <table> WHERE ...)".
							left += " IN (" + qb.GetQuery_InQuery() + ")";
						}
						qb.Dispose();
						qb = null;
					}
					// This closes the parenthesis opened for multi-list columns before the value
					// was written.
					if(columnA.Type == "MultiListBox")
					{
						if
						(
							Parser.ToInt32(row["operator"]) == Operator.EqualTo || 
							Parser.ToInt32(row["operator"]) == Operator.NotEqualTo || 
							Parser.ToInt32(row["operator"]) == Operator.Contains || 
							Parser.ToInt32(row["operator"]) == Operator.NotContains || 
							Parser.ToInt32(row["operator"]) == Operator.IsDifferent || 
							Parser.ToInt32(row["operator"]) == Operator.IsNotDifferent
						)
						{
							left += ")";
							right += ")";
						}
					}
					// Ends
					line.Append(user.Join(" ", words));
					string rightbracket = QueryBuilder.RightParenthesis(Parser.ToInt32(row["brackets_b"]));
					left += rightbracket;
					right += rightbracket;
					line.Append(rightbracket);
					// The connective is appended to the clause itself, so the next condition
					// follows it directly. leftbracket is reused here to hold the translated
					// connective word for the friendly line.
					switch(Parser.ToInt32(row["andor"]))
					{
						case QueryBuilder.AND: left += " AND "; right += " AND "; leftbracket = user.Dictionary[61]; break;
						case QueryBuilder.OR: left += " OR "; right += " OR "; leftbracket = user.Dictionary[707]; break;
						default: leftbracket = ""; break;
					}
					all.Append(left);
					all_view.Append(right);
					// Each condition becomes one non-breaking HTML line, and the lines are joined
					// with "<br>".
					this.ConditionInWords = user.Join("<br>", this.ConditionInWords, DravaTor.C.Html.InNobr(user.Join(" ", line, leftbracket)));
				}
			}
			// Both strings are replaced rather than appended to. Calling UpdateCondition again
			// discards anything IncludeDateCondition added before. Each non-empty result has the
			// form " AND (...)", and WHERE later strips the leading " AND " to give " WHERE
			// (...)".
			this.DbCondition = new StringBuilder();
			if(all.Length != 0) this.DbCondition.Append(" AND (" + all.ToString() + ")");
			this.ViewCondition = new StringBuilder();
			if(all_view.Length != 0) this.ViewCondition.Append(" AND (" + all_view.ToString() + ")");
		}

		/// <summary>
		/// Returns the friendly name of this query.
		/// </summary>
		/// <returns>Friendly name of this query.</returns>
		public string Title()
		{
			// Builds an HTML title from the value column, the main form and every joined form, all
			// translated and in bold, followed by the condition lines.
			ArrayList dbnames = new ArrayList();
			dbnames.Add("<b>" + this.user.Translate(this.fi.Name) + "</b>");
			if(this.joins != null)
			{
				for(int i=0; i<this.joins.Count; i++)
				{
					FormInfo fi = new FormInfo(Parser.ToInt32(((DataRow) this.joins[i])["form"]), this.conn);
					dbnames.Add("<b>" + this.user.Translate(fi.Name) + "</b>");
				}
			}
			StringBuilder title = new StringBuilder();
			title.Append("<nobr>");
			// With no value column, a dictionary entry stands in for the name. System columns (id
			// of 1 or less) show their raw name in parentheses.
			title.Append(user.Join(" ", c.ID == 0? user.Dictionary[53]: "<b>" + (c.ID <= 1? "(" + c.Name + ")": user.Translate(c.Name)) + "</b>", user.Dictionary[1136], user.Join(", ", dbnames)));
			title.Append("</nobr>");
			if(this.ConditionInWords.Length != 0)
			{
				title.Append("<br>");
				title.Append(this.ConditionInWords);
			}
			return title.ToString();
		}
		/// <summary>
		/// Returns the friendly name of a query.
		/// </summary>
		/// <returns>Friendly name of a query.</returns>
		public static string Title(FormInfo fi, int valuecolumn, ArrayList joins, DataTable conditions, User user, DbConnection conn)
		{
			// Does the same as the instance Title, but from loose parameters, so a definition
			// being edited can be titled without loading a QueryBuilder.
			ArrayList dbnames = new ArrayList();
			dbnames.Add("<b>" + user.Translate(fi.Name) + "</b>");
			if(joins != null)
			{
				for(int i=0; i<joins.Count; i++)
				{
					FormInfo fi2 = new FormInfo(Parser.ToInt32(((DataRow) joins[i])["form"]), conn);
					dbnames.Add("<b>" + user.Translate(fi2.Name) + "</b>");
				}
			}
			ColumnInfo c = new ColumnInfo(valuecolumn, false, conn);
			StringBuilder title = new StringBuilder();
			title.Append("<nobr>");
			title.Append(user.Join(" ", c.ID == 0? user.Dictionary[53]: "<b>" + (c.ID <= 1? "(" + c.Name + ")": user.Translate(c.Name)) + "</b>", user.Dictionary[1136], user.Join(", ", dbnames)));
			title.Append("</nobr>");
			string conditioninwords = QueryBuilder.Title(conditions, user, conn);
			if(conditioninwords.Length != 0)
			{
				title.Append("<br>");
				title.Append(conditioninwords);
			}
			return title.ToString();
		}
		/// <summary>
		/// Compiles a string containing all the conditions of a query.
		/// </summary>
		/// <returns>The string generated.</returns>
		public static string Title(DataTable conditions, User user, DbConnection conn)
		{
			// An empty condition table returns the upper-cased dictionary entry that is also used
			// as the NotExist operator label.
			if(conditions.Rows.Count == 0) return DravaTor.C.Html.InNobr(Parser.ToUpper(user.Dictionary[492], true));
			string ret = "";
			foreach(DataRow row in conditions.Rows)
			{
				StringBuilder line = new StringBuilder();
				ArrayList words = new ArrayList();

				// Left bracket
				string leftbracket = QueryBuilder.LeftParenthesis(Parser.ToInt32(row["brackets_a"]));
				line.Append(leftbracket);

				// This variable first holds the operator code and is reassigned to the connective
				// further down. Only comparison operators get a value word, either the compared
				// column or the raw quoted value.
				int andor = Parser.ToInt32(row["operator"]);
				ColumnInfo columnA = new ColumnInfo(Parser.ToInt32(row["columnid"]), false, conn);
				words.Add(columnA.ID <= 1? "(" + columnA.Name + ")": user.Translate(columnA.Name2.Length == 0? columnA.Name: columnA.Name2));
				switch(Parser.ToInt32(row["operator"]))
				{
					case Operator.EqualTo: words.Add("="); break;
					case Operator.NotEqualTo: words.Add(user.Language == "ar"? "=!": "!="); break;
					case Operator.Contains: words.Add(user.Dictionary[173]); break;
					case Operator.NotContains: words.Add(user.Dictionary[289]); break;
					case Operator.IsDifferent: words.Add(user.Dictionary[105]); break;
					case Operator.IsNotDifferent: words.Add(user.Dictionary[288]); break;
					case Operator.GreaterThan: words.Add(user.Language == "ar"? "<": ">"); break;
					case Operator.GreaterOrEqual: words.Add(user.Language == "ar"? "=<": ">="); break;
					case Operator.LessThan: words.Add(user.Language == "ar"? ">": "<"); break;
					case Operator.LessOrEqual: words.Add(user.Language == "ar"? "=>": "<="); break;
					case Operator.New: words.Add(user.Dictionary[490]); break;
					case Operator.NotExist: words.Add(user.Dictionary[492]); break;
					case Operator.InQuery: words.Add(user.Dictionary[491]); break;
					case Operator.NotInQuery: words.Add(user.Dictionary[493]); break;
				}
				// Plain value
				if(Parser.ToInt32(row["operator"]) >= Operator.EqualTo && Parser.ToInt32(row["operator"]) <= Operator.LessOrEqual || Parser.ToInt32(row["operator"]) == Operator.IsDifferent || Parser.ToInt32(row["operator"]) == Operator.IsNotDifferent)
				{
					ColumnInfo columnB = new ColumnInfo(Parser.ToInt32(row["comparecolumn"]), false, conn);
					if(columnB.ID != 0) // Use column for comparison (not manual input)
						words.Add(columnB.ID <= 1? "(" + columnB.Name + ")": user.Translate(columnB.Name2.Length == 0? columnB.Name: columnB.Name2));
					else
						words.Add(user.InDoubleQuotes(row["value"], false));
				}
				line.Append(user.Join(" ", words));

				// Right bracket
				string rightbracket = QueryBuilder.RightParenthesis(Parser.ToInt32(row["brackets_b"]));
				line.Append(rightbracket);

				// AND / OR operator
				andor = Parser.ToInt32(row["andor"]);
				if(andor == QueryBuilder.AND) leftbracket = user.Dictionary[61];
				else if(andor == QueryBuilder.OR) leftbracket = user.Dictionary[707];
				else leftbracket = "";

				ret = user.Join("<br>", ret, DravaTor.C.Html.InNobr(user.Join(" ", line, leftbracket)));
			}
			return ret;
		}
		#endregion


		#region Properties
		/// <summary>
		/// Gets the query ID ("query" field in SQueryBuilder).
		/// </summary>
		public int ID
		{
			get
			{
				// This is 0 whenever no saved definition was found or none was requested.
				return this.id;
			}
		}
		/// <summary>
		/// Gets the column names.
		/// </summary>
		public ArrayList Aliases
		{
			get
			{
				return this.aliases;
			}
		}
		/// <summary>
		/// Gets the conditions.
		/// </summary>
		public ArrayList Conditions
		{
			get
			{
				return this.conditions;
			}
		}
		/// <summary>
		/// Gets the joined tables, in plain text format.
		/// </summary>
		public string Join
		{
			get
			{
				return this.join;
			}
		}
		/// <summary>
		/// Gets the joined tables.
		/// </summary>
		public ArrayList Joins
		{
			get
			{
				return this.joins;
			}
		}
		/// <summary>
		/// Gets the columns to show in GridView format.
		/// </summary>
		public DataTable Columns
		{
			get
			{
				return this.columns;
			}
		}
		/// <summary>
		/// Gets the list of columns that can be used as filters.
		/// </summary>
		public DataTable Filters
		{
			get
			{
				return this.filters;
			}
		}
		/// <summary>
		/// Gets the coloring stages.
		/// </summary>
		public ArrayList Headers
		{
			get
			{
				return headers;
			}
		}
		/// <summary>
		/// Gets the colors.
		/// </summary>
		public ArrayList Colors
		{
			get
			{
				return colors;
			}
		}

		/// <summary>
		/// Gets the keys to show in the DataGrid.
		/// </summary>
		public ArrayList Keys
		{
			get
			{
				return this.keys;
			}
		}
		/// <summary>
		/// Gets the name of the column to show as the date key.
		/// </summary>
		public VirtualColumn DateKey
		{
			get
			{
				return this.dk;
			}
		}
		/// <summary>
		/// Gets TColumn (column to be included) from SQueryBuilder (empty when not set).
		/// </summary>
		public ColumnInfo ColumnInfo
		{
			get
			{
				return this.c;
			}
		}
		/// <summary>
		/// Gets the name of the column used to sort the records in this query.
		/// </summary>
		public ColumnInfo SortColumnInfo
		{
			get
			{
				return this.sc;
			}
		}
		/// <summary>
		/// Gets the sort direction.
		/// </summary>
		public string SortDirection
		{
			get
			{
				return this.sd;
			}
		}
		/// <summary>
		/// Gets the name of the column used to set the color for each row in the DataGrid.
		/// </summary>
		public ColumnInfo ColorColumnInfo
		{
			get
			{
				return this.cc;
			}
		}
		/// <summary>
		/// Gets the name of the column to use when selecting AM and PM dates in a Planner.
		/// </summary>
		public ColumnInfo DateColumnInfo
		{
			get
			{
				return this.dc;
			}
		}
		/// <summary>
		/// Gets the date from the CalendarDate column in a Planner ("now" if not specified).
		/// </summary>
		public string From
		{
			get
			{
				return this.from;
			}
		}
		/// <summary>
		/// Gets the date to the CalendarDate column in a Planner ("now" if not specified).
		/// </summary>
		public string To
		{
			get
			{
				return this.to;
			}
		}
		/// <summary>
		/// Gets true to set a default value for the "To" column in the DatePicker of a Planner if left empty.
		/// </summary>
		public bool SaveTo
		{
			get
			{
				return this.saveto;
			}
		}
		/// <summary>
		/// Gets true if aggregate functions have been applied to the query.
		/// </summary>
		public bool AggregateQuery
		{
			get
			{
				return this.aq;
			}
		}
		/// <summary>
		/// Gets true to color only the text rather than the full rows.
		/// </summary>
		public bool ColorText
		{
			get
			{
				return this.colortext;
			}
		}
		/// <summary>
		/// Gets true to prevent record duplication.
		/// </summary>
		public bool Distinct
		{
			get
			{
				return this.distinct;
			}
		}
		/// <summary>
		/// Gets the last day that the RANDOM function was run.
		/// </summary>
		public DateTime DayRandom_LastDate
		{
			get
			{
				return this.dayRandom_LastDate;
			}
		}
		/// <summary>
		/// Gets the last day random number generated.
		/// </summary>
		public int DayRandom
		{
			get
			{
				return this.dayRandom;
			}
		}
		/// <summary>
		/// Gets true if the grid will only show records created by the current user.
		/// </summary>
		public bool History
		{
			get
			{
				return this.history;
			}
		}

		/// <summary>
		/// Gets and sets the FormInfo, which indicates the table, view and condition of the grid.
		/// </summary>
		public FormInfo FormInfo
		{
			get
			{
				return this.fi;
			}
			set
			{
				// Replacing the form does not rebuild join or DbCondition. Strings built earlier
				// keep the old table name until UpdateJoin and UpdateCondition run again.
				this.fi = value;
			}
		}

		/// <summary>
		/// Gets the column names required by GetColumns().
		/// </summary>
		public DataTable VirtualColumns
		{
			get
			{
				// The copy is built on first access and then reused. Later changes to columns are
				// therefore not reflected, while DataTable and CalculateSumsForFooter change this
				// copy in place.
				if(this.virtualcolumns == null && this.columns != null)
				{
					this.virtualcolumns = QueryBuilder.GetVirtualColumns(this.columns);
				}
				return this.virtualcolumns;
			}
		}
		/// <summary>
		/// Gets true if the current query is using statistics.
		/// </summary>
		public bool Statistics
		{
			get
			{
				// This is true only for aggregate definitions that have at least one value column
				// after keys, filters and date keys are removed.
				return aq && this.VirtualColumns != null && this.VirtualColumns.Rows.Count != 0;
			}
		}
		#endregion


		#region Columns
		/// <summary>
		/// Removes all columns from the Include collection
		/// </summary>
		public void ExcludeAllColumns()
		{
			// Only the entries are removed. A later Include adds to the same list.
			if(this.aliases != null) this.aliases.Clear();
		}
		/// <summary>
		/// Includes a column to the output of the query.
		/// </summary>
		public void Include(object dbname2, object alias)
		{
			// Both parts are lower-cased, and duplicates are detected on the expression only, so
			// the first alias wins. For example, ("Orders.Name", "Name") is stored as
			// ["orders.name", "name"].
			string a = dbname2.ToString().ToLower();
			if(!Contains(a))
			{
				if(this.aliases == null) this.aliases = new ArrayList();
				this.aliases.Add(new string[]{a, alias.ToString().ToLower()});
			}
		}
		/// <summary>
		/// Includes all ID columns in the query.
		/// </summary>
		public void IncludeIds()
		{
			// The main id gets alias "id". The join aliases skip "id2", giving J1 → id1, J2 → id3
			// and J3 → id4.
			this.Include(fi.DbName + ".id", "id");
			if(this.joins != null)
			{
				for(int i=0; i<this.joins.Count; i++)
				{
					Include("J" + (i+1) + ".id", "id" + (i <= 0 ? i+1 : i+2));
				}
			}
		}
		/// <summary>
		/// Includes all owner columns in the query.
		/// </summary>
		public void IncludeOwners()
		{
			// Owner columns are numbered continuously: userid, then userid1, userid2 and so on for
			// J1, J2 and so on.
			this.Include(fi.DbName + ".userid", "userid");
			if(this.joins != null)
			{
				for(int i=0; i<this.joins.Count; i++)
				{
					Include("J" + (i+1) + ".userid", "userid" + (i+1));
				}
			}
		}
		/// <summary>
		/// Includes all values of a ColumnInfo array.
		/// </summary>
		public void Include(params ColumnInfo[] value)
		{
			// Empty ColumnInfo entries (ID 0) are skipped. Each remaining column is added with its
			// expression and its alias.
			for(int i=0; i<value.Length; i++)
				if(value[i].ID != 0)
					this.Include(value[i].DbName2(this, false), value[i].DbName2(this, true));
		}
		/// <summary>
		/// Includes the required columns of a DataRow (requires 'dbname' and 'alias' variables).
		/// </summary>
		public void Include(DataRow value)
		{
			// The row must carry dbname2 and an int columnid. Column id 2 is never added.
			if((int) value["columnid"] != 2)
				this.Include(value["dbname2"], ColumnInfo.GetAlias(value));
		}
		/// <summary>
		/// Includes all values of a string array list.
		/// </summary>
		public void Include(ArrayList value)
		{
				// Each element must be a two-string array of expression and alias, which is the
				// same shape that the aliases list stores.
				if(value != null)
					foreach(string[] cond in value)
						this.Include(cond[0], cond[1]);
		}
		/// <summary>
		/// Includes the conditions of an inner query in this query.
		/// </summary>
		public void IncludeComposedCondition(QueryBuilder value)
		{
			// The inner query's select entries are merged, and its conditions are appended to the
			// user-condition builders. Repeated calls keep accumulating.
			this.Include(value.Aliases);
			this.DbUserCondition.Append(value.DbCondition.ToString());
			this.ViewUserCondition.Append(value.ViewCondition.ToString());
		}
		/// <summary>
		/// Includes a date range condition to this query.
		/// </summary>
		public string IncludeDateCondition(DateTime date1, DateTime date2)
		{
			// Adds the range [date1, date2 + 1 day) on the planner date column. The date column is
			// included in the select list, the clause is appended to DbCondition, and the same
			// text is returned. For example, date1 = date2 = day D selects all of day D.
			this.Include(this.dc);
			string dateCondition = " AND " + ParserSql.Date(this.dc.DbName2(this, false), date1.Date, date2.Date.AddDays(1.0), this.user.Settings.DateFormat, this.conn.Driver);
			this.DbCondition.Append(dateCondition);
			return dateCondition;
		}
		/// <summary>
		/// Includes a date range condition to this query.
		/// </summary>
		public void IncludeDateCondition(string[] dbname, DateTime date1, DateTime date2)
		{
			// dbname[0] is an interval's start and dbname[1] its end. A record with no end matches
			// when its start lies in [date1, date2). A record with an end matches when its
			// interval overlaps [date1, date2). Unlike the other overload, date2 is not extended
			// by a day.
			this.DbCondition.Append(" AND " + dbname[0] + " IS NOT NULL AND (({1} IS NULL AND NOT ({0} < {2} OR {0} >= {3})) OR (NOT {1} IS NULL AND NOT ({1} < {2} OR {0} >= {3})))".Replace("{0}", dbname[0]).Replace("{1}", dbname[1]).Replace("{2}", ParserSql.ToDateTime(date1.Date, user.Settings.DateFormat, conn.Driver)).Replace("{3}", ParserSql.ToDateTime(date2.Date, user.Settings.DateFormat, conn.Driver)));
		}
		/// <summary>
		/// Used to exclude records from the query based on the value of a user-defined filter.
		/// </summary>
		public void IncludeFilterCondition(DataRow column)
		{
			// Appends condition text already prepared in the filter row. The DateKey variants are
			// kept apart so that DataTable can compute the running-total start point with them.
			this.DbUserCondition.Append(column["c1"]);
			this.DbUserCondition_DateKey.Append(column["c1_datekey"]);
			this.ViewUserCondition.Append(column["c2"]);
			this.ViewUserCondition_DateKey.Append(column["c2_datekey"]);
		}
		#endregion


		#region Query
		/// <summary>
		/// Gets a string comma-separated containing the columns to show in the query result.
		/// </summary>
		/// <returns>String comma-separated containing the columns to show in the query result.</returns>
		public string GetColumns()
		{
			// Produces "expr alias, expr alias" in insertion order, or an empty string when
			// nothing was included.
			StringBuilder columns = new StringBuilder();
			if(this.aliases != null)
			{
				foreach(string[] s in this.aliases)
				{
					if(columns.Length != 0) columns.Append(", ");
					columns.Append(s[0] + " " + s[1]);
				}
			}
			return columns.ToString();
		}
		/// <summary>
		/// Compiles the query definition.
		/// </summary>
		/// <param name="max">Maximum number of records to show.</param>
		/// <param name="groupBy">Prevents record duplication after a JOIN.</param>
		/// <returns>The query definition.</returns>
		public string GetQuery(int max, bool groupBy)
		{
			// The grouped form groups by every included expression and sorts by all of them in the
			// query's direction. The plain form sorts by the sort column, or by the main id, and
			// uses the main id as a tie-breaker. Neither form adds DbUserCondition.
			StringBuilder columns = new StringBuilder();
			StringBuilder groupByColumns = new StringBuilder();
			if(this.aliases != null)
			{
				foreach(string[] s in this.aliases)
				{
					if(columns.Length != 0)
					{
						columns.Append(", ");
						groupByColumns.Append(", ");
					}
					columns.Append(s[0] + " " + s[1]);
					groupByColumns.Append(s[0]);
				}
			}
			return groupBy ?
			"SELECT " + Data.TOP(max, conn.Driver) + columns.ToString() + " FROM " + this.fi.DbName + this.join + WHERE(this.DbCondition.ToString(), false) + " GROUP BY " + groupByColumns.ToString() + ORDERBY(groupByColumns.ToString(), false, null, this.sd) :
			"SELECT " + Data.TOP(max, conn.Driver) + columns.ToString() + " FROM " + this.fi.DbName + this.join + WHERE(this.DbCondition.ToString(), false) + ORDERBY(this.sc.ID == 0? this.fi.DbName + ".id": this.sc.DbName2(this, false), this.sc.DbType == "Date", this.fi.DbName + ".id", this.sd);
		}
		/// <summary>
		/// Compiles the query definition.
		/// </summary>
		/// <param name="max">Maximum number of records to show.</param>
		/// <returns>The query definition.</returns>
		public string GetQuery(int max)
		{
			return this.GetQuery(max, false);
		}
		/// <summary>
		/// Gets a query that extracts the ID's of this query.
		/// </summary>
		/// <returns>A query that extracts the ID's of this query.</returns>
		public string GetQuery_InQuery()
		{
			// Selects the value column's plain DbName from the main table with the query
			// conditions but without the joins. UpdateCondition embeds this statement inside IN
			// (...).
			return "SELECT " + this.c.DbName + " FROM " + this.fi.DbName + WHERE(this.DbCondition.ToString(), false);
		}
		/// <summary>
		/// Gets the query definition for scripting purposes.
		/// </summary>
		/// <param name="top">Maximum number of records to show (0 to show all).</param>
		/// <param name="allcolumns">Set true to replace Include() columns with *.</param>
		/// <param name="condition">Use nothing to include all records in this query, and DbCondition otherwise.</param>
		/// <param name="sci">Sort column.</param>
		/// <param name="sd">Sort direction.</param>
		/// <returns>The query definition.</returns>
		public string GetQuery(int top, bool allcolumns, string condition, ColumnInfo sci, string sd)
		{
			// A real sort column is added to the select list before the list is built.
			if(sci != null && sci.ID > 1)
			{
				this.Include(sci);
			}
			StringBuilder columns = new StringBuilder();
			// allcolumns replaces the included list with "*".
			if(allcolumns)
			{
				columns.Append("*");
			}
			else if(this.aliases != null)
			{
				foreach(string[] s in this.aliases)
				{
					if(columns.Length != 0) columns.Append(", ");
					columns.Append(s[0] + " " + s[1]);
				}
			}
			return GetQuery(
				top, 
				columns.ToString(), 
				fi.DbName, 
				fi.View, 
				this.join, 
				this.joins, 
				condition, 
				sci, 
				sd,
				FulltextWords != null,
				this.history,
				conn.Driver
			);
		}

		/// <summary>
		/// Gets the query definition for scripting purposes.
		/// </summary>
		public static string GetQuery(
			int top,
			string columns,
			string dbname,
			bool view,
			string join,
			ArrayList joins,
			string condition,
			ColumnInfo sci,
			string sd,
			bool fulltext,
			bool history,
			DbDriver driver
		)
		{
			string ob = null;
			if(sci != null)
			{
				// A joined sort column is addressed through its Jn alias. Otherwise it is
				// qualified with its own form's table name plus the history or view suffix. Ids of
				// 1 or less sort by the main id. A null sci gives no ORDER BY.
				if(sci.ID > 1)
				{
					if(joins != null)
					{
						for(int i=0; i<joins.Count; i++)
						{
							if(Parser.ToInt32(((DataRow) joins[i])["form"]) == sci.Form)
							{
								ob = ORDERBY("J" + (i+1) + "." + sci.DbName, sci.DbType == "Date", dbname + ".id", sd);
								break;
							}
						}
					}
					if(ob == null) ob = ORDERBY(sci.FormInfo.DbName + (history ? "_history" : view? "_view": "") + "." + sci.DbName, sci.DbType == "Date", dbname + ".id", sd);
				}
				else ob = ORDERBY(dbname + ".id", false, null, sd);
			}
			// Without a licence the row cap is always 100. Otherwise the cap is the requested top,
			// or 1000 for fulltext searches, or 0.
			int top2 = Sys.NoLicence? 100: top != 0? top: fulltext? 1000: 0;
			// An empty column list becomes the literal '' so that the statement still has a select
			// list.
			return "SELECT " + Data.TOP(top2, driver) + (columns.Length == 0? "''": columns) + " FROM " + dbname + join + WHERE(condition, false) + ob;
		}
		#endregion

		#region Includes
		/// <summary>
		/// Performs a linear scan that compares the lower-cased expression stored at index 0 of
		/// each entry.
		/// </summary>
		private bool Contains(string dbname2)
		{
			if(this.aliases != null)
				foreach(string[] cond in this.aliases)
					if(cond[0] == dbname2) return true;
			return false;
		}
		/// <summary>
		/// Checks whether a column can be used to sort this query.
		/// </summary>
		public bool ValidateSortColumn(ColumnInfo value)
		{
			// System columns and columns of the main form are always accepted. Other columns need
			// their form to appear among the joins.
			if(value.ID <= 1 || value.Form == this.fi.ID) return true;

			if(this.joins != null)
			{
				for(int i=0; i<this.joins.Count; i++)
				{
					if(Parser.ToInt32(((DataRow) this.joins[i])["form"]) == value.Form) return true;
				}
			}
			return false;
		}
		#endregion

		#region Defaults
		// This function does not create a new QueryBuilder object to process the whole request in a single Database connection.
		public static int Save(int id, int form, int column, int sortColumn, string sortDirection, int colorColumn, int dateColumn, string from, string to, bool saveto, bool aq, bool colortext, bool distinct, DataTable conditions, DataTable joins, DataTable columns, DataTable headers, DataTable colors)
		{
			// Saving opens its own connection and wraps every write in a single transaction, so
			// the main row and all of its child rows are written or discarded together.
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			DbCommand cmd = new DbCommand(conn);
			cmd.Transaction = conn.BeginTransaction();
			try
			{
				// Query
				DataSaver ds = new DataSaver("squerybuilder", id, cmd);
				// The id returned by Execute below becomes the query key for every child row. The
				// child tables are then replaced by deleting all their rows and inserting the
				// supplied ones.
				ds.Add("form", form);
				ds.Add("form2", 0);
				ds.Add("columnid", column);
				ds.Add("sortcolumn", sortColumn);
				ds.Add("sortdirection", sortDirection);
				ds.Add("colorcolumn", colorColumn);
				ds.Add("datecolumn", dateColumn);
				// A null date is stored as an empty string.
				if(from == null) from = "";
				ds.Add("defaultdate", from);
				if(to == null) to = "";
				ds.Add("defaultdate2", to);
				// The flags are stored as bool text ("True" or "False"), which Init reads back
				// through Parser.ToBool.
				ds.Add("saveto", saveto.ToString());
				ds.Add("stat", aq.ToString());
				ds.Add("colortext", colortext.ToString());
				ds.Add("distinct2", distinct.ToString());
				// The join type and the legacy join columns are always reset. Joins are defined
				// only by squerybuilder_joins rows.
				ds.Add("jointype", "LEFT");
				ds.Add("jointype2", 0);
				ds.Add("joincolumn", 0);
				ds.Add("joincolumn2", 0);
				id = ds.Execute();
				// Conditions
				cmd.CommandText = "DELETE FROM squerybuilder_conditions WHERE query = " + id;
				// Query-level conditions get conditioncolumn 0, which is the slot that Init loads
				// into conditions.
				cmd.ExecuteNonQuery();
				if(conditions != null)
				{
					foreach(DataRow condition in conditions.Rows)
					{
						ds = new DataSaver("squerybuilder_conditions", 0, cmd);
						ds.Add("query", id);
						ds.Add("conditioncolumn", 0);
						ds.Add("brackets_a", condition["brackets_a"]);
						ds.Add("columnid", condition["columnid"]);
						ds.Add("operator", condition["operator"]);
						ds.Add("comparecolumn", condition["comparecolumn"]);
						ds.Add("value", condition["value"]);
						ds.Add("inquery", condition["inquery"]);
						ds.Add("brackets_b", condition["brackets_b"]);
						ds.Add("andor", condition["andor"]);
						ds.Execute();
					}
				}
				// Joins
				cmd.CommandText = "DELETE FROM squerybuilder_joins WHERE query = " + id;
				cmd.ExecuteNonQuery();
				if(joins != null)
				{
					foreach(DataRow join in joins.Rows)
					{
						ds = new DataSaver("squerybuilder_joins", 0, cmd);
						ds.Add("query", id);
						ds.Add("type", join["type"]);
						ds.Add("form", join["form"]);
						ds.Add("f1", join["f1"]);
						ds.Add("c1", join["c1"]);
						ds.Add("c1value", join["c1value"]);
						ds.Add("c2", join["c2"]);
						ds.Add("andor", join["andor"]);
						ds.Add("f1_2", join["f1_2"]);
						ds.Add("c1_2", join["c1_2"]);
						ds.Add("c1_2value", join["c1_2value"]);
						ds.Add("c2_2", join["c2_2"]);
						ds.Execute();
					}
				}
				// Columns
				cmd.CommandText = "DELETE FROM squerybuilder_columns WHERE query = " + id;
				cmd.ExecuteNonQuery();
				if(columns != null)
				{
					foreach(DataRow otherColumn in columns.Rows)
					{
						ds = new DataSaver("squerybuilder_columns", 0, cmd);
						ds.Add("query", id);
						ds.Add("name", otherColumn["name"]);
						ds.Add("type", otherColumn["type"]);
						ds.Add("columnid", otherColumn["columnid"]);
						ds.Add("alignment", otherColumn["alignment"]);
						int column2 = ds.Execute();

						// The serialized "conditions" field of each column is expanded, and its
						// rows are saved with conditioncolumn set to the new column id, matching
						// the grouping key that Init uses.
						DataTable conditions2 = new SerializableDataTable(otherColumn["conditions"].ToString()).DataTable;
						foreach(DataRow condition in conditions2.Rows)
						{
							ds = new DataSaver("squerybuilder_conditions", 0, cmd);
							ds.Add("query", id);
							ds.Add("conditioncolumn", column2);
							ds.Add("brackets_a", condition["brackets_a"]);
							ds.Add("columnid", condition["columnid"]);
							ds.Add("operator", condition["operator"]);
							ds.Add("comparecolumn", condition["comparecolumn"]);
							ds.Add("value", condition["value"]);
							ds.Add("brackets_b", condition["brackets_b"]);
							ds.Add("andor", condition["andor"]);
							ds.Execute();
						}
						conditions2.Dispose();
						conditions2 = null;
					}
				}
				// Coloring Stages
				cmd.CommandText = "DELETE FROM squerybuilder_headers WHERE query = " + id;
				cmd.ExecuteNonQuery();
				if(headers != null)
				{
					foreach(DataRow header in headers.Rows)
					{
						ds = new DataSaver("squerybuilder_headers", 0, cmd);
						ds.Add("query", id);
						ds.Add("header", header["header"]);
						ds.Execute();
					}
				}
				// Coloring Rows
				cmd.CommandText = "DELETE FROM squerybuilder_colors WHERE query = " + id;
				cmd.ExecuteNonQuery();
				if(colors != null)
				{
					foreach(DataRow color in colors.Rows)
					{
						ds = new DataSaver("squerybuilder_colors", 0, cmd);
						ds.Add("query", id);
						ds.Add("color", color["color"]);
						ds.Execute();
					}
				}
				// The cache is cleared only after the commit succeeds, so readers never reload
				// rows that were rolled back.
				cmd.Transaction.Commit();
				QueryBuilder.ClearCache(true, conn);
			}
			catch(Exception ex)
			{
				// Any failure rolls back every write and is passed on through ThrowException.
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}
			cmd.Dispose();
			conn.Close();
			conn.Dispose();
			return id;
		}

		/// <summary>
		/// Queues the delete statements in ds without running them. Inner queries referenced by
		/// InQuery conditions are queued first, recursively.
		/// </summary>
		public static void Delete(int id, MultipleDataSaver ds, DbConnection conn)
		{
			// Delete inner queries
			foreach(int inquery in Rights.Ids("SELECT inquery FROM squerybuilder_conditions WHERE query = " + id + " AND inquery > 0", conn))
				QueryBuilder.Delete(inquery, ds, conn);
			// References from scolumns are reset to 0 rather than deleted. Then every user
			// setting, child row and finally the main row are removed.
			ds.Add("UPDATE scolumns SET query = 0 WHERE query = " + id);
			ds.Add("UPDATE scolumns SET helpquery = 0 WHERE helpquery = " + id);
			ds.Add("UPDATE scolumns SET filterquery = 0 WHERE filterquery = " + id);
			ds.Add("DELETE FROM susers_vf WHERE query = " + id);
			ds.Add("DELETE FROM susers_vfc WHERE query = " + id);
			ds.Add("DELETE FROM susers_portlet WHERE query = " + id);
			ds.Add("DELETE FROM susers_portletcolumns WHERE query = " + id);
			ds.Add("DELETE FROM sassignments WHERE query = " + id);
			ds.Add("DELETE FROM sdefaultcolumns WHERE query = " + id);
			ds.Add("DELETE FROM smultiselect WHERE query = " + id);
			ds.Add("DELETE FROM squerybuilder_conditions WHERE query = " + id);
			ds.Add("DELETE FROM squerybuilder_joins WHERE query = " + id);
			ds.Add("DELETE FROM squerybuilder_columns WHERE query = " + id);
			ds.Add("DELETE FROM squerybuilder_headers WHERE query = " + id);
			ds.Add("DELETE FROM squerybuilder_colors WHERE query = " + id);
			ds.Add("DELETE FROM squerybuilder WHERE id = " + id);
		}

		/// <summary>
		/// Retrieves left brackets.
		/// </summary>
		public static string LeftParenthesis(int n)
		{
			// Counts 1 to 4 give that many brackets, and any other value gives none.
			// RightParenthesis mirrors this, matching FillBracketsA and FillBracketsB.
			switch(n)
			{
				case 1: return "(";
				case 2: return "((";
				case 3: return "(((";
				case 4: return "((((";
				default: return "";
			}
		}
		/// <summary>
		/// Retrieves right brackets.
		/// </summary>
		public static string RightParenthesis(int n)
		{
			switch(n)
			{
				case 1: return ")";
				case 2: return "))";
				case 3: return ")))";
				case 4: return "))))";
				default: return "";
			}
		}

		/// <summary>
		/// Gets the friendly format for the available aggregate functions.
		/// </summary>
		public static string TypeName(int type, User user)
		{
			// tFirst, tLast and unknown codes give an empty string.
			switch(type)
			{
				case QueryBuilder.tKey: return user.Dictionary[399]; // Column as Key
				case QueryBuilder.tDay: return user.Dictionary[400]; // Day
				case QueryBuilder.tWeek: return user.Dictionary[402]; // Week
				case QueryBuilder.tMonth: return user.Dictionary[401]; // Month
				case QueryBuilder.tYear: return user.Dictionary[403]; // Year
				case QueryBuilder.tCount: return user.Dictionary[193]; // Records
				case QueryBuilder.tSum: return user.Dictionary[939]; // Column as Sum
				case QueryBuilder.tAverage: return user.Dictionary[90]; // Column as Average
				case QueryBuilder.tMAX: return "MAX"; // MAX
				case QueryBuilder.tMIN: return "MIN"; // MIN
				case QueryBuilder.tText: return user.Dictionary[971]; // Column as String
				case QueryBuilder.tExpression: return user.Dictionary[340]; // Expression
				case QueryBuilder.tFilter: return user.Dictionary[351]; // User-defined filter
				default: return "";
			}
		}

		/// <summary>
		/// Gets the friendly name of the specified column.
		/// </summary>
		public string Name(DataRow column)
		{
			// The name field is split on '@'. Part 0 is the display name, part 1 an expression or
			// running-total prefix, part 2 a visibility flag (see HideColumn) and part 3 a filter
			// suffix (see DataTable).
			string name = this.user.Translate(column["name"].ToString().Split('@')[0]);
			StringAnalyzer.Eval(ref name, null, null, null, null, null, false, false, this.user, this.conn);
			// A single leading or trailing '|' is removed only when the name is longer than 2
			// characters, so "|x|" becomes "x" while "||" stays as it is.
			if(name.Length > 2)
			{
				if(name.StartsWith("|")) name = name.Substring(1);
				if(name.EndsWith("|")) name = name.Substring(0, name.Length - 1);
			}
			return name;
		}
		/// <summary>
		/// Indicate if the specified column should sum the specified value (+1 for following rows; -1 for previous rows).
		/// </summary>
		public string Cumulative(DataRow column)
		{
			// Returns "+1" or "-1" when part 1 of the name starts with it, and null otherwise. For
			// example, "Total@+1" gives "+1".
			string[] name = column["name"].ToString().Split('@');
			if(name.Length > 1) if(name[1].StartsWith("+1") || name[1].StartsWith("-1")) return name[1].Substring(0, 2);
			return null;
		}
		/// <summary>
		/// Gets the expression formula for a column.
		/// </summary>
		public string Expression(DataRow column)
		{
			// Returns part 1 without its running-total prefix. For example, "Ratio@+1#c2#" gives
			// "#c2#".
			string name = Parser.ToString(column["name"].ToString().Split('@'), 1);
			if(name.StartsWith("+1") || name.StartsWith("-1")) name = name.Substring(2);
			return name;
		}
		#endregion

		#region Query
		public static DataTable GetVirtualColumns(DataTable columns)
		{
			// Copy keeps the rows and the schema. Key, filter and date-group rows are removed, and
			// i-- re-checks the row that shifts into position i.
			DataTable virtualcolumns = columns.Copy();
			for(int i=0; i<virtualcolumns.Rows.Count; i++)
			{
				switch((int) virtualcolumns.Rows[i]["type"])
				{
					case QueryBuilder.tKey:
					case QueryBuilder.tFilter:
					case QueryBuilder.tDay:
					case QueryBuilder.tWeek:
					case QueryBuilder.tMonth:
					case QueryBuilder.tYear:
						virtualcolumns.Rows.RemoveAt(i);
						i--;
						break;
				}
			}
			return virtualcolumns;
		}
		public string GetCondition_ShowNestedOnly(int form, int id)
		{
			// With id 0, only records whose main id is 0 are kept. Otherwise the records must be
			// children of the given form and record. The text starts with " AND " so that it can
			// be appended to a condition.
			return id == 0? " AND " + this.fi.DbName + ".id = 0": " AND " + this.fi.DbName + ".pform = " + form + " AND " + this.fi.DbName + ".pid = " + id;
		}
		public static string GetJoin(FormInfo fi, ArrayList joins, bool test, User user, DbConnection conn)
		{
			// Builds the same JOIN text as UpdateJoin, but resolves columns through ColumnInfo and
			// passes no record to JoinValue. It does not add the _view suffix.
			StringBuilder ret = new StringBuilder();
			if(joins != null)
			{
				for(int i=0; i<joins.Count; i++)
				{
					DataRow row = (DataRow) joins[i];
					FormInfo fi2 = new FormInfo(Parser.ToInt32(row["form"]), conn);
					if(!test)
					{
						// When test is false, each join is checked before its text is written. A
						// missing form, the main form itself, or a form joined twice throws a
						// localized exception.
						if(fi2.ID == 0) throw new Exception(user.Dictionary[852]); // The selected view is unavailable.
						if(fi2.ID == fi.ID) throw new Exception(string.Format(user.Dictionary[123], user.Translate(fi2.Name)));
						for(int j=0; j<joins.Count; j++)
						{
							if(j != i && Parser.ToInt32(((DataRow) joins[j])["form"]) == fi2.ID) throw new Exception(string.Format(user.Dictionary[972], user.Translate(fi2.Name)));
						}
					}
					ret.Append(" " + row["type"] + " JOIN");
					ret.Append(" " + fi2.DbName + " J" + (i+1));
					ret.Append(" ON ");
					ColumnInfo a, b;
					a = new ColumnInfo(Parser.ToInt32(row["c1"]), false, conn);
					b = new ColumnInfo(Parser.ToInt32(row["c2"]), false, conn);
					ret.Append("J" + (i+1) + "." + b.DbName);
					ret.Append(" = ");
					ret.Append(QueryBuilder.JoinValue(row["f1"], a.DbName, b.Type, b.Validation, row["c1value"], fi, joins, null, null, null, user, conn));
					int andor = Parser.ToInt32(row["andor"]);
					if(andor == QueryBuilder.AND || andor == QueryBuilder.OR)
					{
						ret.Append(andor == QueryBuilder.AND? " AND ": " OR ");
						a = new ColumnInfo(Parser.ToInt32(row["c1_2"]), false, conn);
						b = new ColumnInfo(Parser.ToInt32(row["c2_2"]), false, conn);
						ret.Append("J" + (i+1) + "." + b.DbName);
						ret.Append(" = ");
						ret.Append(QueryBuilder.JoinValue(row["f1_2"], a.DbName, b.Type, b.Validation, row["c1_2value"], fi, joins, null, null, null, user, conn));
					}
				}
			}
			return ret.ToString();
		}
		public DataView DataView(DataTable data, string condition, ColumnInfo sci1, ColumnInfo sci2, string sd)
		{
			// The sort string is "<first> , <second> <direction>". The DataView sort syntax
			// applies the direction only to the last key, so the first key sorts ascending
			// whenever a second key is present.
			try
			{
				StringBuilder sort = new StringBuilder();
				if(sci1 != null && sci1.ID > 1) sort.Append(sci1.Alias);
				else sort.Append("id");
				if(sci2 != null && sci2.ID > 1)
				{
					sort.Append(", ");
					sort.Append(sci2.Alias);
				}
				sort.Append(" ");
				sort.Append(sd);
				// The condition is passed through WHERE with view = true, which drops the leading
				// " AND " and adds no keyword, so it can serve as a RowFilter.
				DataView view = new DataView(data, WHERE(condition, true), sort.ToString(), DataViewRowState.CurrentRows);
				return view;
			}
			catch
			{
				// Any error in the filter or the sort returns an unfiltered, unsorted view of the
				// whole table.
				return new DataView(data, "", "", DataViewRowState.CurrentRows);
			}
		}
		public static string SELECT(string columns)
		{
			// Removes the leading ", " from an accumulated list. For example, ", a, b" becomes "a,
			// b".
			if(columns.Length != 0) return columns.Substring(2);
			return "";
		}
		public static string WHERE(string condition, bool view)
		{
			// Removes the leading " AND " (5 characters). For example, " AND x = 1" gives " WHERE
			// x = 1", or "x = 1" when view is true.
			if(condition.Length != 0) return (view? "": " WHERE ") + condition.Substring(5);
			return "";
		}
		public static string ORDERBY(string dbname, bool date, string dbname2, string direction)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(" ORDER BY ");
			sb.Append(dbname);
			sb.Append(" ");
			sb.Append(direction);
			// The secondary key is skipped when it is null or equals the first key. It follows the
			// main direction only for date sorts and is ascending otherwise.
			if(dbname2 != null && dbname2 != dbname)
			{
				sb.Append(", ");
				sb.Append(dbname2);
				sb.Append(" ");
				sb.Append(date ? direction : QueryBuilder.ASC);
			}
			return sb.ToString();
		}
		#endregion


		#region Controls
		/// <summary>
		/// Selects which entries FillColumn produces. All lists every column with system entries,
		/// All_Active then keeps only the columns used by the grid, Sort keeps sortable types, Date
		/// keeps date fields, and Title starts with a blank entry and ID.
		/// </summary>
		public enum ColumnType
		{
			All,
			All_Active,
			Sort,
			Date,
			Title
		}
		public static void FillType(Literal template)
		{
			DropDownList ddl = new DropDownList();
			ddl.Items.Add("String");
			ddl.Items.Add("Integer");
			ddl.Items.Add("Double");
			ddl.Items.Add("Date");
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		public static void FillType(DropDownList ddl, string type, User user)
		{
			// The options depend on the view type. Grids, lite grids and charts get key and date
			// grouping. Those plus AutoSum get aggregates. Grids and lite grids also get text,
			// which charts do not. Expressions go to grids, lite grids and charts. The filter type
			// goes to most visual types.
			bool AutoSum = type == "AutoSum";
			bool DataGrid = type == "DataGrid";
			bool LiteDataGrid = type == "LiteDataGrid";
			bool Calendar = type == "Calendar";
			bool TimeTable = type == "TimeTable";
			bool Planner = type == "Planner";
			bool Chart = type == "Chart";
			bool Map = type == "Map";
			bool Tree = type == "Tree";
			if(DataGrid || LiteDataGrid || Chart)
			{
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tKey, user), QueryBuilder.tKey.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tDay, user), QueryBuilder.tDay.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tWeek, user), QueryBuilder.tWeek.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tMonth, user), QueryBuilder.tMonth.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tYear, user), QueryBuilder.tYear.ToString()));
				// Blank entries with value "0" act as separators between groups of options.
				ddl.Items.Add(new ListItem("", "0"));
			}
			if(AutoSum || DataGrid || LiteDataGrid || Chart)
			{
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tCount, user), QueryBuilder.tCount.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tSum, user), QueryBuilder.tSum.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tAverage, user), QueryBuilder.tAverage.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tMAX, user), QueryBuilder.tMAX.ToString()));
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tMIN, user), QueryBuilder.tMIN.ToString()));
				if(DataGrid || LiteDataGrid || Chart) ddl.Items.Add(new ListItem("", "0"));
			}
			if(DataGrid || LiteDataGrid)
			{
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tText, user), QueryBuilder.tText.ToString()));
			}
			if(DataGrid || LiteDataGrid || Chart)
			{
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tExpression, user), QueryBuilder.tExpression.ToString()));
			}
			if(DataGrid || Calendar || TimeTable || Planner || Chart || Map || Tree)
			{
				ddl.Items.Add(new ListItem(TypeName(QueryBuilder.tFilter, user), QueryBuilder.tFilter.ToString()));
			}
		}
		public static void FillType(Literal template, string type, User user)
		{
			DropDownList ddl = new DropDownList();
			QueryBuilder.FillType(ddl, type, user);
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		public static void FillAlignment(Literal template, User user)
		{
			DropDownList ddl = new DropDownList();
			DravaTor.C.Columns.TextBox.ddl_FillAlignment(ddl, user);
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		public static void FillBracketsA(DropDownList ddl)
		{
			ddl.Items.Add(new ListItem("", "0"));
			ddl.Items.Add(new ListItem("(", "1"));
			ddl.Items.Add(new ListItem("((", "2"));
			ddl.Items.Add(new ListItem("(((", "3"));
			ddl.Items.Add(new ListItem("((((", "4"));
		}
		public static void FillBracketsA(Literal template)
		{
			DropDownList ddl = new DropDownList();
			QueryBuilder.FillBracketsA(ddl);
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		/// <summary>
		/// Fills in a DropDownList with columns from a specific form.
		/// </summary>
		public static void FillColumn(DropDownList ddl, QueryBuilder qb, int form, int form2, object joins, bool includeInvisible, bool useRights, bool historyMode, bool picker, ColumnType type, bool details, User user, DbConnection conn)
		{
			// Item values use the same codes as the stored definitions: "0" for blank or
			// separator, "1" for ID, "-4" for ID2, "-1" for PID, "-2" for PForm, and positive
			// column ids. With no form at all, the list stays empty.
			ddl.Items.Clear();
			if(form == 0 && form2 == 0) return;

			// first records whether primary columns were listed, so that a separator is added
			// before the secondary table's entries.
			bool first = false;

			// Primary table
			if(type == ColumnType.All || type == ColumnType.All_Active)
			{
				ddl.Items.Add(new ListItem("", "0"));
				if(form2 == 0)
				{
					ddl.Items.Add(new ListItem("(ID)", "1"));
					ddl.Items.Add(new ListItem("(ID2)", "-4"));
					ddl.Items.Add(new ListItem("(PID)", "-1"));
					ddl.Items.Add(new ListItem("(PForm)", "-2"));
				}
			}
			else if(type == ColumnType.Sort) ddl.Items.Add(new ListItem(historyMode? "(" + user.Dictionary[235] /* Revision */ + ")": "(ID)", "0"));
			else if(type == ColumnType.Title)
			{
				ddl.Items.Add(new ListItem("", "0"));
				if(!historyMode) ddl.Items.Add(new ListItem("(ID)", "1"));
			}
			else if(type == ColumnType.Date) ddl.Items.Add(new ListItem("", "0"));
			first = false;

			// When both forms are the same, only the secondary section lists the columns.
			if(form != form2)
			{
				DataTable columns1 = ColumnInfo.Get(form, true, includeInvisible, useRights, user, conn);
				foreach(DataRow column in columns1.Rows)
				{
					first = true;
					ListItem li = new ListItem(column["name"].ToString(), column["id"].ToString());
					switch(type)
					{
						case ColumnType.All:
						case ColumnType.All_Active:
						case ColumnType.Title: ddl.Items.Add(li); break;
						case ColumnType.Sort:
							if(ColumnInfo.AllowSorting(column["type"].ToString())) ddl.Items.Add(li);
							break;
						case ColumnType.Date:
							// A column counts as a date when its type is DatePicker or its
							// validation is Date.
							if(column["type"].ToString() == "DatePicker" || column["validation"].ToString() == "Date") ddl.Items.Add(li);
							break;
					}
				}
				columns1.Dispose();
				columns1 = null;
			}

			// Secondary table
			if(form2 != 0)
			{
				// The secondary table's system entries are labelled as linked. In picker mode, ID2
				// and PForm are left out.
				if(type == ColumnType.All || type == ColumnType.All_Active || type == ColumnType.Title)
				{
					if(first)
					{
						ddl.Items.Add(new ListItem("", "0"));
						first = false;
					}
					ddl.Items.Add(new ListItem("(ID) (" + user.Dictionary[363] /* Linked From */ + ")", "1"));
					if(!picker) ddl.Items.Add(new ListItem("(ID2) (" + user.Dictionary[363] /* Linked From */ + ")", "-4"));
					ddl.Items.Add(new ListItem("(PID) (" + user.Dictionary[363] /* Linked From */ + ")", "-1"));
					if(!picker) ddl.Items.Add(new ListItem("(PForm) (" + user.Dictionary[363] /* Linked From */ + ")", "-2"));
				}
				DataTable columns2 = ColumnInfo.Get(form2, true, includeInvisible, useRights, user, conn);
				foreach(DataRow column in columns2.Rows)
				{
					if(first)
					{
						ddl.Items.Add(new ListItem("", "0"));
						first = false;
					}
					ListItem li = new ListItem(user.Join(" ", column["name"], "(" + user.Dictionary[363] /* Linked From */ + ")"), column["id"].ToString());
					switch(type)
					{
						case ColumnType.All:
						case ColumnType.All_Active:
						case ColumnType.Title: ddl.Items.Add(li); break;
						case ColumnType.Sort:
							if(ColumnInfo.AllowSorting(column["type"].ToString())) ddl.Items.Add(li);
							break;
						case ColumnType.Date:
							if(column["type"].ToString() == "DatePicker" || column["validation"].ToString() == "Date") ddl.Items.Add(li);
							break;
					}
				}
				columns2.Dispose();
				columns2 = null;
			}

			if(joins != null)
			{
				// Joins may arrive as a DataTable while a definition is being edited, or as the
				// ArrayList a QueryBuilder holds. Any other type adds nothing.
				if(joins is DataTable)
				{
					DataTable dt = (DataTable) joins;
					foreach(DataRow join in dt.Rows)
					{
						form = Parser.ToInt32(join["form"]);
						DataTable columnsJ = ColumnInfo.Get(form, true, includeInvisible, useRights, user, conn);
						if(columnsJ.Rows.Count != 0)
						{
							FormInfo fiJ = new FormInfo(form, conn);
							string name = user.Translate(fiJ.Name);
							foreach(DataRow column in columnsJ.Rows)
							{
								ListItem li = new ListItem(user.Join(" ", column["name"], "(" + name + ")"), column["id"].ToString());
								switch(type)
								{
									case ColumnType.All:
									case ColumnType.All_Active:
									case ColumnType.Title: ddl.Items.Add(li); break;
									case ColumnType.Sort:
										if(ColumnInfo.AllowSorting(column["type"].ToString())) ddl.Items.Add(li);
										break;
									case ColumnType.Date:
										if(column["type"].ToString() == "DatePicker" || column["validation"].ToString() == "Date") ddl.Items.Add(li);
										break;
								}
							}
						}
						columnsJ.Dispose();
						columnsJ = null;
					}
				}
				else if(joins is ArrayList)
				{
					ArrayList al = (ArrayList) joins;
					foreach(DataRow join in al)
					{
						form = Parser.ToInt32(join["form"]);
						DataTable columnsJ = ColumnInfo.Get(form, true, includeInvisible, useRights, user, conn);
						if(columnsJ.Rows.Count != 0)
						{
							FormInfo fiJ = new FormInfo(form, conn);
							string name = user.Translate(fiJ.Name);
							foreach(DataRow column in columnsJ.Rows)
							{
								ListItem li = new ListItem(user.Join(" ", column["name"], "(" + name + ")"), column["id"].ToString());
								switch(type)
								{
									case ColumnType.All:
									case ColumnType.All_Active:
									case ColumnType.Title: ddl.Items.Add(li); break;
									case ColumnType.Sort:
										if(ColumnInfo.AllowSorting(column["type"].ToString())) ddl.Items.Add(li);
										break;
									case ColumnType.Date:
										if(column["type"].ToString() == "DatePicker" || column["validation"].ToString() == "Date") ddl.Items.Add(li);
										break;
								}
							}
						}
						columnsJ.Dispose();
						columnsJ = null;
					}
				}
			}

			// Remove DataGrid columns not belonging to the grid
			if(type == ColumnType.All_Active)
			{
				// ColumnInfo.Columns with argument 1 returns the grid's value columns. With
				// details, argument 2 also adds its filter columns. Items found in neither are
				// removed.
				DataTable virtualcolumns = ColumnInfo.Columns(qb, 1, true, false, false, user, conn);

				DataTable filters = null;
				if(type == ColumnType.All_Active && details)
					filters = ColumnInfo.Columns(qb, 2, true, false, false, user, conn);

				for(int i=0; i<ddl.Items.Count; i++)
				{
					// Separators and the blank entry are always kept.
					if(ddl.Items[i].Value == "0") continue;

					bool active = true;
					foreach(DataRow virtualcolumn in virtualcolumns.Rows)
					{
						if(ddl.Items[i].Value == virtualcolumn["columnid"].ToString())
						{
							active = false;
							break;
						}
					}
					if(active && filters != null)
					{
						foreach(DataRow filter in filters.Rows)
						{
							if(ddl.Items[i].Value == filter["columnid"].ToString())
							{
								active = false;
								break;
							}
						}
					}
					if(active)
					{
						ddl.Items.RemoveAt(i);
						i--;
					}
				}

				virtualcolumns.Dispose();
				virtualcolumns = null;
				if(filters != null)
				{
					filters.Dispose();
					filters = null;
				}
			}
		}
		public static void FillColumn(Literal template, QueryBuilder qb, int form, int form2, object joins, bool includeInvisible, bool useRights, bool historyMode, bool picker, ColumnType type, bool details, User user, DbConnection conn)
		{
			DropDownList ddl = new DropDownList();
			QueryBuilder.FillColumn(ddl, qb, form, form2, joins, includeInvisible, useRights, historyMode, picker, type, details, user, conn);
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		public static void FillDirection(DropDownList ddl, User user)
		{
			ddl.Items.Add(new ListItem(user.Dictionary[73], QueryBuilder.ASC)); // Normal Direction
			ddl.Items.Add(new ListItem(user.Dictionary[280], QueryBuilder.DESC)); // Reverse Direction
		}
		public static void FillOperator(DropDownList ddl, bool inQueryOperators, User user)
		{
			// The numeric arguments give the display order: equality, contains, the two
			// different-forms (13 and 14), comparisons, then New and NotExist. The InQuery pair is
			// added only on request.
			ddl.Items.Add(Script2.li_EqualTo(0, user));
			ddl.Items.Add(Script2.li_EqualTo(1, user));
			ddl.Items.Add(Script2.li_EqualTo(2, user));
			ddl.Items.Add(Script2.li_EqualTo(3, user));
			ddl.Items.Add(Script2.li_EqualTo(4, user));
			ddl.Items.Add(Script2.li_EqualTo(13, user));
			ddl.Items.Add(Script2.li_EqualTo(14, user));
			ddl.Items.Add(Script2.li_EqualTo(5, user));
			ddl.Items.Add(Script2.li_EqualTo(6, user));
			ddl.Items.Add(Script2.li_EqualTo(7, user));
			ddl.Items.Add(Script2.li_EqualTo(8, user));
			ddl.Items.Add(Script2.li_EqualTo(9, user));
			ddl.Items.Add(Script2.li_EqualTo(10, user));
			if(inQueryOperators)
			{
				ddl.Items.Add(Script2.li_EqualTo(11, user));
				ddl.Items.Add(Script2.li_EqualTo(12, user));
			}
		}
		public static void FillOperator(Literal template, bool inQueryOperators, User user)
		{
			DropDownList ddl = new DropDownList();
			QueryBuilder.FillOperator(ddl, inQueryOperators, user);
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		public static void FillBracketsB(DropDownList ddl)
		{
			ddl.Items.Add(new ListItem("", "0"));
			ddl.Items.Add(new ListItem(")", "1"));
			ddl.Items.Add(new ListItem("))", "2"));
			ddl.Items.Add(new ListItem(")))", "3"));
			ddl.Items.Add(new ListItem("))))", "4"));
		}
		public static void FillBracketsB(Literal template)
		{
			DropDownList ddl = new DropDownList();
			QueryBuilder.FillBracketsB(ddl);
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		public static void FillAndOr(DropDownList ddl, User user)
		{
			ddl.Items.Add(new ListItem("", "0"));
			ddl.Items.Add(new ListItem(user.Dictionary[61], "1"));
			ddl.Items.Add(new ListItem(user.Dictionary[707], "2"));
		}
		public static void FillAndOr(Literal template, User user)
		{
			DropDownList ddl = new DropDownList();
			QueryBuilder.FillAndOr(ddl, user);
			DravaTor.C.Controls.FillTemplate(template, ddl);
		}
		public static void FillRpp(DropDownList ddl, int rpp)
		{
			// The offered page sizes are 1, 5, 10 to 100 in steps of 10, 200, 500 and 1000. The
			// current value is then selected.
			Controls.ddl_Init(ddl);
			ddl.Items.Add("1");
			ddl.Items.Add("5");
			for(int i=1; i<=10; i++) ddl.Items.Add((i * 10).ToString());
			ddl.Items.Add("200");
			ddl.Items.Add("500");
			ddl.Items.Add("1000");
			Controls.ddl_SelectValue(ddl, rpp.ToString());
		}
		#endregion

		#region Datatable generation
		public DataTable DataTable(bool chart, bool filltimegaps, Label lblMessage)
		{
			// Runs the aggregate query and shapes the rows for grids and charts. Key and date-key
			// columns become the GROUP BY columns c0, c1 and so on, and the value columns follow
			// with the next aliases. Columns that have their own conditions are queried separately
			// and merged. Gaps and running totals are filled in, and expressions are evaluated.
			this.CumulativeColumns = false;

			StringBuilder columns = new StringBuilder();
			StringBuilder columns2 = new StringBuilder();
			StringBuilder condition = new StringBuilder();
			StringBuilder groupBy = new StringBuilder();
			StringBuilder orderBy = new StringBuilder();
			StringBuilder c = new StringBuilder();

			int column_count = 0;

			// Columns are presented in a different order after adding keys to the GridView
			if(this.keys != null)
			{
				foreach(VirtualColumn virtualcolumn in this.keys)
				{
					// Keys get aliases c0, c1 and so on, in order. Rows with a null key are
					// excluded. GROUP BY uses the expressions, while ORDER BY uses the alias, or
					// on MySQL the 1-based position. For example, the first key is "c0", or "1" on
					// MySQL. Only the key that is the sort column gets the sort direction.
					columns.Append(", " + (virtualcolumn.DbName = virtualcolumn.ColumnInfo.DbName2(this, false)) + " AS " + (virtualcolumn.Alias = "c" + column_count++));
					condition.Append(" AND " + virtualcolumn.DbName + " IS NOT NULL");
					groupBy.Append(", " + virtualcolumn.DbName);
					orderBy.Append(", " + virtualcolumn.Alias + (this.sc.ID == virtualcolumn.ColumnInfo.ID? " " + this.sd: ""));
					c.Append(", " + (conn.Driver == DbDriver.MySQL? column_count.ToString(): virtualcolumn.Alias) + (this.sc.ID == virtualcolumn.ColumnInfo.ID? " " + this.sd: ""));
				}
			}

			// For generating the lines chart:
			if(this.dk.ColumnInfo.ID != 0)
			{
				// The date expression is wrapped by ParserSql into a day, week, year-month or year
				// form before it is selected and grouped.
				condition.Append(" AND " + (this.dk.DbName = this.dk.ColumnInfo.DbName2(this, false)) + " IS NOT NULL");
				switch(this.dk.Type)
				{
					case QueryBuilder.tDay: this.dk.DbName = ParserSql.Date(this.dk.DbName, this.user.Settings.DateFormat, this.conn.Driver); break;
					case QueryBuilder.tWeek: this.dk.DbName = ParserSql.Week(this.dk.DbName, this.conn.Driver); break;
					case QueryBuilder.tMonth: this.dk.DbName = ParserSql.YearMonth(this.dk.DbName, this.conn.Driver); break;
					case QueryBuilder.tYear: this.dk.DbName = ParserSql.Year(this.dk.DbName, this.conn.Driver); break;
				}
				columns.Append(", " + this.dk.DbName + " AS " + (this.dk.Alias = "c" + column_count++));
				// On MySQL, grouping uses the column's position, which equals column_count after
				// the increment above.
				groupBy.Append(", " + (conn.Driver == DbDriver.MySQL? column_count.ToString(): this.dk.DbName));
				orderBy.Append(", " + dk.Alias + (this.sc.ID == dk.ColumnInfo.ID? " " + this.sd: ""));
				c.Append(", " + (conn.Driver == DbDriver.MySQL? column_count.ToString(): dk.Alias) + (this.sc.ID == dk.ColumnInfo.ID? " " + this.sd: ""));
			}

			// Fill x and y variables
			ArrayList cumulativeColumnAliases = null;
			bool hasExpression = false;
			string function = null;
			string primaryCumulativeExpression = null;
			// eval_i is the number of key and date-key columns. It is used later to match rows on
			// c0 to c(eval_i − 1).
			int eval_i = column_count;
			// These working columns are added once to the cached VirtualColumns table and are
			// reused on later calls.
			if(!this.VirtualColumns.Columns.Contains("function")) this.VirtualColumns.Columns.Add("function");
			if(!this.VirtualColumns.Columns.Contains("alias")) this.VirtualColumns.Columns.Add("alias");
			foreach(DataRow virtualcolumn in this.VirtualColumns.Rows)
			{
				switch((int) virtualcolumn["type"])
				{
					case QueryBuilder.tCount:
						function = "COUNT(*)";
						break;
					case QueryBuilder.tSum:
						function = "SUM(" + DbName2(virtualcolumn, chart) + ")";
						break;
					case QueryBuilder.tAverage:
						function = "AVG(" + DbName2(virtualcolumn, chart) + ")";
						break;
					case QueryBuilder.tMAX:
						function = "MAX(" + DbName2(virtualcolumn, chart) + ")";
						break;
					case QueryBuilder.tMIN:
					// Text columns use MIN so that a single text value can appear in each grouped
					// row.
					case QueryBuilder.tText:
						function = "MIN(" + DbName2(virtualcolumn, chart) + ")";
						break;
					case QueryBuilder.tExpression:
						// Expressions are computed after the query, so SUM(0.0) only reserves a
						// numeric column for them.
						function = "SUM(0.0)";
						hasExpression = true;
						break;
					default:
						function = "SUM(0.0)";
						break;
				}
				virtualcolumn["function"] = function;
				// Every running-total column is remembered by alias. The first one found decides
				// whether sums run forward (+1) or backward (-1).
				string cumulative = Cumulative(virtualcolumn);
				if(cumulative != null)
				{
					this.CumulativeColumns = true;
					if(cumulativeColumnAliases == null) cumulativeColumnAliases = new ArrayList();
					cumulativeColumnAliases.Add("c" + column_count);
					if(primaryCumulativeExpression == null) primaryCumulativeExpression = cumulative;
				}
				DataTable conditions = new SerializableDataTable(virtualcolumn["conditions"].ToString()).DataTable;
				// A column with its own conditions is only a placeholder in the main query. Its
				// real value comes from a separate query below, while virtualcolumn["function"]
				// keeps the real aggregate.
				if(conditions.Rows.Count != 0) function = (int) virtualcolumn["type"] == QueryBuilder.tText? "MIN('')": "SUM(0.0)";
				columns2.Append(", " + function + " AS " + (virtualcolumn["alias"] = "c" + column_count++));
				conditions.Dispose();
				conditions = null;
			}
			// Example of the main query: "SELECT k AS c0, SUM(x) AS c1 FROM t ... WHERE ... AND k
			// IS NOT NULL GROUP BY k ORDER BY c0". Without keys or a date key there is no GROUP
			// BY, and a single aggregate row comes back.
			DataTable x = Data.Get("SELECT " + SELECT(columns.ToString() + columns2.ToString()) + " FROM " + this.fi.DbName + this.join + WHERE(this.DbCondition.ToString() + this.DbUserCondition.ToString() + condition.ToString(), false) + (groupBy.Length == 0? "": " GROUP BY " + SELECT(groupBy.ToString()) + " ORDER BY " + SELECT(c.ToString())), conn);
			// Update sets NULL aggregates to 0 and normalizes the date key. Because it may replace
			// x, x is passed by reference.
			this.Update(ref x, orderBy);

			foreach(DataRow virtualcolumn in this.VirtualColumns.Rows)
			{
				function = virtualcolumn["alias"].ToString();
				DataTable conditions = new SerializableDataTable(virtualcolumn["conditions"].ToString()).DataTable;
				if(conditions.Rows.Count != 0)
				{
					// The column's own conditions are compiled by an unsaved builder over the same
					// table and joins. Its DbCondition is then added to the main conditions.
					QueryBuilder qb3 = new QueryBuilder(this.fi.DbName, Data.ArrayList(conditions), this.joins, null, null, this.user, this.conn);
					// In case no grouping is required, for example SELECT MIN(dbname) AS alias WHERE {...} creates a non-existing 'alias' error in SQL:
					DataTable y;
					// A grouped query, or any non-text column, repeats the grouping with the extra
					// conditions. An ungrouped text column instead selects the bare expression,
					// stripping "MIN(" and ")" so "MIN(t.note)" becomes "t.note", and takes the
					// first row in sort order.
					if(groupBy.Length != 0 || (int) virtualcolumn["type"] != QueryBuilder.tText) y = Data.Get("SELECT " + SELECT(columns.ToString() + ", " + virtualcolumn["function"] + " AS " + function) + " FROM " + this.fi.DbName + this.join + WHERE(this.DbCondition.ToString() + this.DbUserCondition.ToString() + condition.ToString() + qb3.DbCondition.ToString(), false) + (groupBy.Length == 0? "": " GROUP BY " + SELECT(groupBy.ToString()) + " ORDER BY " + SELECT(c.ToString())), conn);
					else y = Data.Get("SELECT " + DravaTor.Data.TOP(1, conn.Driver) + virtualcolumn["function"].ToString().Substring(4, virtualcolumn["function"].ToString().Length - 5) + " AS " + function + " FROM " + this.fi.DbName + this.join + WHERE(this.DbCondition.ToString() + this.DbUserCondition.ToString() + condition.ToString() + qb3.DbCondition.ToString(), false) + " ORDER BY " + this.sc.DbName2(this, false) + " " + this.sd, conn);

					this.Update(ref y, orderBy);

					// With no grouping columns there is a single row, so the value is copied
					// directly.
					if(columns.Length == 0)
					{
						if(y.Rows.Count != 0) x.Rows[0][function] = y.Rows[0][function];
					}
					else
					{
						// For each y row, a filter such as "c0 = 'North' AND c1 = 5" is built from
						// the grouping columns, typed after y's column types. The matching x row
						// receives the value. y rows without a match are dropped.
						DataView view = new DataView(x, "", SELECT(orderBy.ToString()), DataViewRowState.CurrentRows);
						foreach(DataRow row in y.Rows)
						{
							StringBuilder sb = new StringBuilder();
							for(int i=0; i<eval_i; i++)
							{
								sb.Append(" AND c" + i + " = ");
								if(y.Columns["c" + i].DataType == typeof(string))
								{
									sb.Append(ParserSql.ToString(row["c" + i]));
								}
								else if(y.Columns["c" + i].DataType == typeof(DateTime))
								{
									sb.Append(ParserSql.ToDateTime((DateTime) row["c" + i]));
								}
								else
								{
									sb.Append(ParserSql.ToDouble(row["c" + i]));
								}
							}
							view.RowFilter = WHERE(sb.ToString(), true);
							if(view.Count != 0) view[0][function] = row[function];
						}
						view.Dispose();
						view = null;
					}
					qb3.Dispose();
					qb3 = null;
					y.Dispose();
					y = null;
				}
				conditions.Dispose();
				conditions = null;

				if((int) virtualcolumn["type"] == QueryBuilder.tText)
				{
					// Stored values of list-type fields are translated for display.
					if(virtualcolumn["type1"].ToString() == "ComboBox" || virtualcolumn["type1"].ToString() == "ListBox" || virtualcolumn["type1"].ToString() == "Radio" || virtualcolumn["type1"].ToString() == "CheckBox")
					{
						foreach(DataRow row in x.Rows)
						{
							row[function] = user.Translate(row[function]);
						}
					}
				}
			}

			if(this.keys != null)
			{
				foreach(VirtualColumn virtualcolumn in this.keys)
				{
					if(virtualcolumn.ColumnInfo.Type == "ComboBox" || virtualcolumn.ColumnInfo.Type == "ListBox" || virtualcolumn.ColumnInfo.Type == "Radio" || virtualcolumn.ColumnInfo.Type == "CheckBox")
					{
						foreach(DataRow row in x.Rows)
						{
							row[virtualcolumn.Alias] = user.Translate(row[virtualcolumn.Alias]);
						}
					}
				}
				if(this.keys.Count > 0)
				{
					// The added "key" column joins all key values with " / ", for example "North /
					// 2". The gap filling below uses it to tell series apart.
					x.Columns.Add("key");
					foreach(DataRow row in x.Rows)
					{
						columns = new StringBuilder();
						foreach(VirtualColumn virtualcolumn in this.keys)
						{
							if(columns.Length != 0) columns.Append(" / ");
							columns.Append(row[virtualcolumn.Alias]);
						}
						row["key"] = columns.ToString();
					}
				}
			}

			bool newRowIsActive = false;

			// For generating the lines chart:
			if(this.dk.ColumnInfo.ID != 0)
			{
				// Gap filling relies on the rows arriving ordered by key and then by date, and on
				// day keys being DateTime while week, month and year keys are integers.
				if(filltimegaps)
				{
					// For multi-series charts, each series first gets rows inserted before its
					// first date so that every series starts at the same point. That point is the
					// latest first date when the date key is sorted descending, and the earliest
					// otherwise.
					if(chart && x.Rows.Count != 0 && this.keys != null && this.keys.Count != 0)
					{
						if(this.dk.Type == QueryBuilder.tDay)
						{
							if(this.sc.ID == this.dk.ColumnInfo.ID && this.sd == QueryBuilder.DESC)
							{
								DateTime dateA = (DateTime) x.Rows[0][this.dk.Alias];
								for(int i=1; i<x.Rows.Count; i++)
								{
									if(x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										DateTime dateB = (DateTime) x.Rows[i][this.dk.Alias];
										if(dateB > dateA) dateA = dateB;
									}
								}
								// Inserting at index i pushes the series' first row forward. Each
								// new row is one day closer to the common start, until that start
								// is reached.
								for(int i=0; i<x.Rows.Count; i++)
								{
									if(i == 0 || x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										DateTime dateB = (DateTime) x.Rows[i][this.dk.Alias];
										while(dateB < dateA)
										{
											dateB = dateB.AddDays(1.0);
											x.Rows.InsertAt(this.NewRow(x, i, dateB), i);
										}
									}
								}
							}
							else
							{
								DateTime dateA = (DateTime) x.Rows[0][this.dk.Alias];
								for(int i=1; i<x.Rows.Count; i++)
								{
									if(x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										DateTime dateB = (DateTime) x.Rows[i][this.dk.Alias];
										if(dateB < dateA) dateA = dateB;
									}
								}
								for(int i=0; i<x.Rows.Count; i++)
								{
									if(i == 0 || x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										DateTime dateB = (DateTime) x.Rows[i][this.dk.Alias];
										while(dateB > dateA)
										{
											dateB = dateB.AddDays(-1.0);
											x.Rows.InsertAt(this.NewRow(x, i, dateB), i);
										}
									}
								}
							}
						}
						else
						{
							if(this.sc.ID == this.dk.ColumnInfo.ID && this.sd == QueryBuilder.DESC)
							{
								int dateA = Parser.ToInt32(x.Rows[0][this.dk.Alias]);
								for(int i=1; i<x.Rows.Count; i++)
								{
									if(x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										int dateB = Parser.ToInt32(x.Rows[i][this.dk.Alias]);
										if(dateB > dateA) dateA = dateB;
									}
								}
								for(int i=0; i<x.Rows.Count; i++)
								{
									if(i == 0 || x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										int dateB = Parser.ToInt32(x.Rows[i][this.dk.Alias]);
										while(dateB < dateA)
										{
											// Integer keys hold YYYYWW or YYYYMM. Stepping past
											// the last week or month rolls into the next year:
											// YYYY54 becomes (YYYY+1)01 and YYYY13 becomes
											// (YYYY+1)01. The decrementing branch maps YYYY00 back
											// to (YYYY−1)53 or (YYYY−1)12.
											dateB++;

											// Bug fix: if a user selects from week 50 to week 11 of a multi-year period, we find ourselves with 52 weeks per year, so that 2005 51 is followed by 2005 52, then 2005 53, and then by 2006 01.
											if(this.dk.Type == QueryBuilder.tWeek && dateB.ToString().EndsWith("54")) dateB = dateB + 100 - 53;
											else if(this.dk.Type == QueryBuilder.tMonth && dateB.ToString().EndsWith("13")) dateB = dateB + 100 - 12;

											// The bound is checked again because a rollover can
											// step beyond the target value.
											if(dateB <= dateA) x.Rows.InsertAt(this.NewRow(x, i, dateB), i);
										}
									}
								}
							}
							else
							{
								int dateA = Parser.ToInt32(x.Rows[0][this.dk.Alias]);
								for(int i=1; i<x.Rows.Count; i++)
								{
									if(x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										int dateB = Parser.ToInt32(x.Rows[i][this.dk.Alias]);
										if(dateB < dateA) dateA = dateB;
									}
								}
								for(int i=0; i<x.Rows.Count; i++)
								{
									if(i == 0 || x.Rows[i]["key"].ToString() != x.Rows[i-1]["key"].ToString())
									{
										int dateB = Parser.ToInt32(x.Rows[i][this.dk.Alias]);
										while(dateB > dateA)
										{
											dateB--;

											// Bug fix: if a user selects from week 50 to week 11 of a multi-year period, we find ourselves with 52 weeks per year, so that 2005 51 is followed by 2005 52, then 2005 53, and then by 2006 01.
											if(this.dk.Type == QueryBuilder.tWeek && dateB.ToString().EndsWith("00")) dateB = dateB - 100 + 53;
											else if(this.dk.Type == QueryBuilder.tMonth && dateB.ToString().EndsWith("00")) dateB = dateB - 100 + 12;

											if(dateB >= dateA) x.Rows.InsertAt(this.NewRow(x, i, dateB), i);
										}
									}
								}
							}
						}
					}
					// This pass fills gaps inside each series. Consecutive rows with the same key,
					// or every row when there are no keys, get the missing intermediate dates
					// inserted between them, and i advances past each inserted row.
					for(int i=1; i<x.Rows.Count; i++)
					{
						if(this.keys == null || this.keys.Count == 0 || x.Rows[i]["key"].ToString() == x.Rows[i-1]["key"].ToString())
						{
							if(this.dk.Type == QueryBuilder.tDay)
							{
								DateTime dateA = (DateTime) x.Rows[i-1][this.dk.Alias];
								DateTime dateB = (DateTime) x.Rows[i][this.dk.Alias];
								// For example, rows for day 1 and day 4 get rows for days 2 and 3
								// inserted between them. Descending sequences step backwards the
								// same way.
								if(dateA < dateB) while(dateA.AddDays(1.0) < dateB) x.Rows.InsertAt(this.NewRow(x, i-1, dateA = dateA.AddDays(1.0)), i++);
								else while(dateA > dateB.AddDays(1.0)) x.Rows.InsertAt(this.NewRow(x, i-1, dateA = dateA.AddDays(-1.0)), i++);
							}
							else
							{
								int dateA = Parser.ToInt32(x.Rows[i-1][this.dk.Alias]);
								int dateB = Parser.ToInt32(x.Rows[i][this.dk.Alias]);
								// For integer keys, the same rollover rules apply while stepping
								// between two rows. A row is inserted only while the stepped value
								// is still short of the next row's value.
								if(dateA < dateB) while(dateA + 1 < dateB)
								{
									dateA++;

									// Bug fix: if a user selects from week 50 to week 11 of a multi-year period, we find ourselves with 52 weeks per year, so that 2005 51 is followed by 2005 52, then 2005 53, and then by 2006 01.
									if(this.dk.Type == QueryBuilder.tWeek && dateA.ToString().EndsWith("54")) dateA = dateA + 100 - 53;
									else if(this.dk.Type == QueryBuilder.tMonth && dateA.ToString().EndsWith("13")) dateA = dateA + 100 - 12;

									if(dateA < dateB) x.Rows.InsertAt(this.NewRow(x, i-1, dateA), i++);
								}
								else while(dateA > dateB + 1)
								{
									dateA--;

									// Bug fix: if a user selects from week 50 to week 11 of a multi-year period, we find ourselves with 52 weeks per year, so that 2005 51 is followed by 2005 52, then 2005 53, and then by 2006 01.
									if(this.dk.Type == QueryBuilder.tWeek && dateA.ToString().EndsWith("00")) dateA = dateA - 100 + 53;
									else if(this.dk.Type == QueryBuilder.tMonth && dateA.ToString().EndsWith("00")) dateA = dateA - 100 + 12;

									if(dateA > dateB) x.Rows.InsertAt(this.NewRow(x, i-1, dateA), i++);
								}
							}
						}
					}
				}
				// For planners with running totals, the totals before the shown range are queried
				// with the DateKey user conditions instead of the normal ones. They are inserted
				// as row 0 so that the sums below start from them. That row is removed again after
				// the sums.
				if(this.CumulativeColumns && this.CumulativeColumns_IncludeStartPoint && x.Rows.Count != 0)
				{
					// Include cumulative start point
					DataTable cumulativeStart = Data.Get("SELECT " + SELECT(columns2.ToString()) + " FROM " + this.fi.DbName + this.join + WHERE(this.DbCondition.ToString() + this.DbUserCondition_DateKey.ToString() + condition.ToString(), false), conn);
					if(cumulativeStart.Rows.Count != 0)
					{
						DataRow cumulativeStart2 = x.NewRow();
						// The date key of the start row gets a fixed low value of the right type
						// (DateTime.MinValue, 100001 or 1000) so the datekey formatting below does
						// not fail on an empty value.
						if(this.dk.Type == QueryBuilder.tDay)
						{
							cumulativeStart2[this.dk.Alias] = DateTime.MinValue;
						}
						else if(this.dk.Type == QueryBuilder.tWeek || dk.Type == QueryBuilder.tMonth)
						{
							cumulativeStart2[this.dk.Alias] = 100001;
						}
						else if(this.dk.Type == QueryBuilder.tYear)
						{
							cumulativeStart2[this.dk.Alias] = 1000;
						}
						foreach(DataColumn column in cumulativeStart.Columns)
						{
							cumulativeStart2[column.ColumnName] = cumulativeStart.Rows[0][column.ColumnName];
						}
						x.Rows.InsertAt(cumulativeStart2, 0);
						newRowIsActive = true;
						// Columns that have their own conditions are recomputed for the start row
						// with those conditions added, as in the main pass.
						foreach(DataRow virtualcolumn in this.VirtualColumns.Rows)
						{
							DataTable conditions = new SerializableDataTable(virtualcolumn["conditions"].ToString()).DataTable;
							if(conditions.Rows.Count != 0)
							{
								function = virtualcolumn["alias"].ToString();
								QueryBuilder qb3 = new QueryBuilder(this.fi.DbName, Data.ArrayList(conditions), this.joins, null, null, this.user, this.conn);
								DataTable y = Data.Get("SELECT " + virtualcolumn["function"] + " AS " + function + " FROM " + this.fi.DbName + this.join + WHERE(this.DbCondition.ToString() + this.DbUserCondition_DateKey.ToString() + condition.ToString() + qb3.DbCondition.ToString(), false), conn);
								this.Update(ref y, orderBy);
								if(y.Rows.Count != 0)
								{
									foreach(DataColumn column in y.Columns)
									{
										cumulativeStart2[column.ColumnName] = y.Rows[0][column.ColumnName];
									}
								}
								qb3.Dispose();
								qb3 = null;
								y.Dispose();
								y = null;
							}
							conditions.Dispose();
							conditions = null;
						}
					}
					cumulativeStart.Dispose();
					cumulativeStart = null;
				}
				// Chart rows, and every non-day key, get a display string: the user's date format
				// for days, "YYYY / NN" for weeks and months, and the plain number for years. The
				// string replaces the typed column under the same alias. Day keys in non-chart
				// output stay DateTime.
				if(chart || this.dk.Type != QueryBuilder.tDay)
				{
					x.Columns.Add("datekey");
					foreach(DataRow row in x.Rows)
					{
						if(this.dk.Type == QueryBuilder.tDay) row["datekey"] = user.FormatDate((DateTime) row[this.dk.Alias]);
						else if(this.dk.Type == QueryBuilder.tWeek || this.dk.Type == QueryBuilder.tMonth)
						{
							row["datekey"] = user.Join(" / ", row[this.dk.Alias].ToString().Substring(0, 4), row[this.dk.Alias].ToString().Substring(4));
						}
						else if(this.dk.Type == QueryBuilder.tYear) row["datekey"] = row[this.dk.Alias].ToString();
					}
					// Removing the typed column and renaming the new one keeps the alias that the
					// rest of the code reads.
					x.Columns.Remove(this.dk.Alias);
					x.Columns["datekey"].ColumnName = this.dk.Alias;
				}
			}

			// Expressions are evaluated row by row after all aggregates are in place, because they
			// reference other columns' values.
			if(hasExpression)
			{
				foreach(DataRow row in x.Rows)
				{
					this.CalculateExpressions(row, null, lblMessage);
				}
			}
			if(primaryCumulativeExpression != null)
			{
				// With "+1", sums run from the first row forward, adding each previous total. For
				// example, values 2, 3 and 5 become 2, 5 and 10. With "-1", sums run from the last
				// row backward.
				if(primaryCumulativeExpression == "+1")
				{
					for(int i=0; i<x.Rows.Count; i++)
					{
						this.CalculateSums(x, i, lblMessage);
					}
				}
				else
				{
					for(int i=x.Rows.Count-1; i>=0; i--)
					{
						this.CalculateSums(x, i, lblMessage);
					}
				}
			}
			// Expressions that reference a running-total alias, for example "#c3#", are evaluated
			// again so that they see the summed values. This happens only when at least one
			// non-running-total column exists.
			if(cumulativeColumnAliases != null && this.VirtualColumns.Rows.Count > cumulativeColumnAliases.Count)
			{
				// Update pending expressions
				foreach(DataRow virtualcolumn in this.VirtualColumns.Rows)
				{
					if((int) virtualcolumn["type"] == QueryBuilder.tExpression)
					{
						string[] localExpression = virtualcolumn["name"].ToString().Split('@');
						if(localExpression.Length > 1 && !localExpression[1].StartsWith("+1") && !localExpression[1].StartsWith("-1"))
						{
							foreach(string column in cumulativeColumnAliases)
							{
								if(localExpression[1].IndexOf("#" + column + "#") != -1)
								{
									foreach(DataRow row in x.Rows)
									{
										this.CalculateExpressions(row, virtualcolumn, lblMessage);
									}
									break;
								}
							}
						}
					}
				}
			}
			// The start row was needed only to seed the sums and is removed before the rows are
			// returned.
			if(newRowIsActive)
			{
				x.Rows.RemoveAt(0); // Remove cumulative start point from x
			}

			// Round double and decimal columns
			char decimalPoint = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
			foreach(DataColumn column in x.Columns)
			{
				string columnID = column.ColumnName;
				if(column.DataType == typeof(double))
				{
					foreach(DataRow row in x.Rows)
					{
						// Only values whose text contains the current culture's decimal separator
						// are rounded to 2 places. Values that cannot be rounded are left as they
						// are.
						if(row[columnID].ToString().IndexOf(decimalPoint) != -1)
						{
							try
							{
								row[columnID] = System.MathExt.Round((double) row[columnID], 2);
							}
							catch{}
						}
					}
				}
				else if(column.DataType == typeof(decimal))
				{
					foreach(DataRow row in x.Rows)
					{
						if(row[columnID].ToString().IndexOf(decimalPoint) != -1)
						{
							try
							{
								row[columnID] = System.MathExt.Round((decimal) row[columnID], 2);
							}
							catch {}
						}
					}
				}
			}

			// Apply event-driven user filters
			StringBuilder filter = new StringBuilder();
			foreach(DataRow virtualcolumn in this.VirtualColumns.Rows)
			{
				string[] names = virtualcolumn["name"].ToString().Split('@');
				// A non-empty part 3 of a column's name is appended after that column's alias as a
				// row filter. For example, "> 100" on alias c3 gives "c3 > 100".
				if(names.Length > 3 && names[3] != "")
				{
					filter.Append(" AND " + virtualcolumn["alias"] + " " + names[3]);
				}
			}
			if(filter.Length != 0)
			{
				try
				{
					// The filter is applied only to DefaultView, so the table itself keeps every
					// row. An invalid expression is reported to lblMessage.
					x.DefaultView.RowFilter = WHERE(filter.ToString(), true);
				}
				catch(Exception ex)
				{
					Client.Error(ex, lblMessage);
				}
			}

			return x;
		}
		public ArrayList GroupValues(DataView view, string column, bool nullvalues)
		{
			// Collects the distinct text values of a column in view order. Empty values are
			// skipped unless nullvalues is true.
			ArrayList values = new ArrayList();
			foreach(DataRowView row in view)
			{
				if(nullvalues || row[column].ToString().Length != 0) // Column generated by CHECKBOX without values fails when generating SQueryBuilder_Conditions
				{
					if(!values.Contains(row[column].ToString())) values.Add(row[column].ToString());
				}
			}
			return values;
		}
		public ArrayList[] GroupValues(DataView view, string column1, string column2, int query1)
		{
			ArrayList[] arr = new ArrayList[2];
			arr[0] = new ArrayList();
			arr[1] = new ArrayList();
			// Given a saved query whose value column's alias equals column1, that query is run for
			// its value column and id. The result is a pair of parallel lists: distinct values,
			// plus either the same value or the id. Errors are swallowed and leave the lists
			// partly filled.
			if(query1 != 0)
			{
				QueryBuilder qb = new QueryBuilder(query1, (ExtendedColumnInfo) null, this.user, this.conn, false);
				if(qb.ID != 0 && column1 == qb.ColumnInfo.Alias)
				{
					try
					{
						qb.ExcludeAllColumns();
						qb.Include(qb.ColumnInfo);
						qb.Include(qb.FormInfo.DbName + ".id", "id");
						DbCommand cmd = new DbCommand(qb.GetQuery(0), this.conn);
						DbDataReader dr = cmd.ExecuteReader();
						while(dr.Read())
						{
							if(!arr[0].Contains(dr[0].ToString()))
							{
								arr[0].Add(dr[0].ToString());
								// When both requested columns are the same, the second list
								// repeats the value read from field 0. Otherwise it takes the id
								// from field 1.
								arr[1].Add(dr[column1 == column2? 0: 1].ToString());
							}
						}
						dr.Close();
						cmd.Dispose();
					}
					catch{}
				}
				qb.Dispose();
				qb = null;
				return arr;
			}
			// Without a query, the pairs come from the view: the first occurrence of each
			// non-empty column1 value, together with its column2 value.
			foreach(DataRowView row in view)
			{
				if(row[column1].ToString().Length != 0 && !arr[0].Contains(row[column1].ToString()))
				{
					arr[0].Add(row[column1].ToString());
					arr[1].Add(row[column2].ToString());
				}
			}
			return arr;
		}
		public DataView Reverse(DataView view)
		{
			// Turns the first row into one (name, value) row per visible value column, giving the
			// x and y table a chart expects. An empty view gives an empty table.
			DataTable data = new DataTable();
			data.Columns.Add("x");
			data.Columns.Add("y", typeof(double));
			if(view.Count != 0)
			{
				foreach(DataRow column in this.VirtualColumns.Rows)
				{
					if(!HideColumn(column))
						data.Rows.Add(new object[]{Name(column), view[0][column["alias"].ToString()]});
				}
			}
			return data.DefaultView;
		}
		public string DbName2(DataRow column, bool hours)
		{
			// Time text columns hold text that Varchar2Int converts to integers (with the dbo.
			// prefix outside MySQL). That result is divided by 60 when hours is true. Other
			// columns use dbname2 as it is.
			return column["validation"].ToString() == "Time"? conn.Driver != DbDriver.MySQL? "dbo.Varchar2Int(" + column["dbname2"] + ")" + (hours? " / 60": ""): "Varchar2Int(" + column["dbname2"] + ")" + (hours? " / 60": ""): column["dbname2"].ToString();
		}
		internal void Update(ref DataTable data, StringBuilder sort)
		{
			// Timetable and other JOIN formats return NULL values instead of 0 when running a SUM or AVERAGE function
			foreach(DataRow virtualcolumn in this.VirtualColumns.Rows)
			{
				// Only numeric aggregate columns get NULL turned into 0. JOINed formats such as
				// timetables can return NULL from SUM or AVG.
				DataColumn x = data.Columns[virtualcolumn["alias"].ToString()];
				if(x != null && (x.DataType == typeof(int) || x.DataType == typeof(long) || x.DataType == typeof(double) || x.DataType == typeof(decimal)))
				{
					foreach(DataRow row in data.Rows)
					{
						if(row[x] == DBNull.Value) row[x] = 0;
					}
				}
			}

			// Render SQL output suitable for creating lines
			if(this.dk.ColumnInfo.ID == 0 || !data.Columns.Contains(this.dk.Alias)) return;

			// A day key returned as text is parsed into a new DateTime column, which replaces the
			// original under the same alias.
			if(this.dk.Type == QueryBuilder.tDay)
			{
				if(data.Columns[this.dk.Alias].DataType == typeof(string))
				{
					data.Columns.Add(this.dk.Alias + "x", typeof(DateTime));
					foreach(DataRow row in data.Rows)
					{
						row[this.dk.Alias + "x"] = DateTime.Parse(row[this.dk.Alias].ToString());
					}
					data.Columns.Remove(this.dk.Alias);
					data.Columns[this.dk.Alias + "x"].ColumnName = this.dk.Alias;
				}
			}
			else if(this.dk.Type == QueryBuilder.tWeek || this.dk.Type == QueryBuilder.tMonth)
			{
				bool b = false;
				foreach(DataRow row in data.Rows)
				{
					// A 5-character week or month key such as "20053" is padded to "200503", so
					// that every key is a six-digit YYYYNN.
					if(row[this.dk.Alias].ToString().Length == 5)
					{
						row[this.dk.Alias] = row[this.dk.Alias].ToString().Substring(0, 4) + "0" + row[this.dk.Alias].ToString().Substring(4);
						b = true;
					}
				}
				// Padding can change the order of the rows, so they are copied in the requested
				// sort order into a clone. The caller's reference is then replaced with that
				// clone.
				if(b)
				{
					DataTable data2 = data.Clone();
					DataView view = new DataView(data, "", SELECT(sort.ToString()), DataViewRowState.CurrentRows);
					foreach(DataRowView row in view)
					{
						data2.Rows.Add(row.Row.ItemArray);
					}
					data = data2;
				}
			}
		}
		private DataRow NewRow(DataTable data, int copyfrom, object date)
		{
			// A filler row copies the key values and the "key" text from row copyfrom, sets the
			// given date, and writes 0 into every value column. The caller inserts it.
			DataRow row = data.NewRow();
			if(this.keys != null && this.keys.Count > 0)
			{
				foreach(VirtualColumn virtualcolumn in this.keys)
				{
					row[virtualcolumn.Alias] = data.Rows[copyfrom][virtualcolumn.Alias];
				}
				row["key"] = data.Rows[copyfrom]["key"];
			}
			row[this.dk.Alias] = date;
			foreach(DataRow virtualcolumn in this.VirtualColumns.Rows)
			{
				row[virtualcolumn["alias"].ToString()] = 0;
			}
			return row;
		}
		public DataRow CalculateFooter(DataView view, Label lblMessage)
		{
			// The footer row is created from the view's table but never added to it. Only the
			// aggregate types handled below are filled. Other columns are skipped and keep no
			// value.
			DataRow row = view.Table.NewRow();
			foreach(DataRow column in this.VirtualColumns.Rows)
			{
				double value = 0.0;
				// Count, sum and average columns add up the row values. The average column's
				// footer is the mean of the row averages, for example rows 2 and 4 give 3.
				if((int) column["type"] == QueryBuilder.tCount || (int) column["type"] == QueryBuilder.tSum || (int) column["type"] == QueryBuilder.tAverage)
				{
					if(view.Count != 0)
					{
						for(int i=0; i<view.Count; i++)
						{
							value += Parser.ToDouble(view[i][column["alias"].ToString()]);
						}
						if((int) column["type"] == QueryBuilder.tAverage) value /= view.Count;
					}
				}
				else if((int) column["type"] == QueryBuilder.tMAX)
				{
					for(int i=0; i<view.Count; i++)
					{
						double value2 = Parser.ToDouble(view[i][column["alias"].ToString()]);
						// The first row sets the starting value, so negative maxima are found too.
						// An empty view leaves 0.
						if(i == 0 || value2 > value) value = value2;
					}
				}
				else if((int) column["type"] == QueryBuilder.tMIN)
				{
					for(int i=0; i<view.Count; i++)
					{
						double value2 = Parser.ToDouble(view[i][column["alias"].ToString()]);
						if(i == 0 || value2 < value) value = value2;
					}
				}
				else if((int) column["type"] == QueryBuilder.tFirst)
				{
					if(view.Count > 0) value = Parser.ToDouble(view[0][column["alias"].ToString()]);
				}
				else if((int) column["type"] == QueryBuilder.tLast)
				{
					if(view.Count > 0) value = Parser.ToDouble(view[view.Count - 1][column["alias"].ToString()]);
				}
				else continue;

				row[column["alias"].ToString()] = System.MathExt.Round(value, 2);
			}
			// Expressions on the footer row are evaluated from the totals just set.
			this.CalculateExpressions(row, null, lblMessage);
			return row;
		}
		public bool HideColumn(DataRow column)
		{
			// A column is hidden when its display name is empty, or when a third part exists and
			// is empty, for example "Total@expr@".
			string[] name = column["name"].ToString().Split('@');
			return name[0].Length == 0 || (name.Length > 2 && name[2].Length == 0);
		}
		private void CalculateExpressions(DataRow row, DataRow column, Label lblMessage)
		{
			// The row is copied into a one-row clone so that StringAnalyzer.Eval can read column
			// values by alias. SetExpression writes each result back into this copy as well, so
			// later expressions see earlier results.
			DataTable results = row.Table.Clone();
			results.Rows.Add(row.ItemArray);
			if(column != null)
			{
				// The analyzer is created once per builder in the user's language and then reused.
				if(la == null) la = new LexicalAnalyzer(user.Language);
				string expression = Expression(column);
				StringAnalyzer.Eval(ref expression, results, null, null, null, null, false, false, user, conn);
				this.SetExpression(results, row, column, la.ToDouble_NoError(expression), lblMessage);
				results.Dispose();
				results = null;
			}
			else
			{
				// Without a specific column, every expression column is evaluated in
				// VirtualColumns order. An expression can therefore use results computed earlier
				// in that order.
				foreach(DataRow virtualcolumn in VirtualColumns.Rows)
				{
					if((int) virtualcolumn["type"] == QueryBuilder.tExpression)
					{
						if(la == null) la = new LexicalAnalyzer(user.Language);
						string expression = Expression(virtualcolumn);
						StringAnalyzer.Eval(ref expression, results, null, null, null, null, false, false, user, conn);
						this.SetExpression(results, row, virtualcolumn, la.ToDouble_NoError(expression), lblMessage);
					}
				}
				results.Dispose();
				results = null;
			}
		}
		private void CalculateSums(DataTable data, int i, Label lblMessage)
		{
			// Row i adds the neighbouring row's value: the previous row for "+1" and the next row
			// for "-1". Because the caller walks in the matching direction, the neighbour already
			// holds its running total.
			DataTable results = data.Clone();
			results.Rows.Add(data.Rows[i].ItemArray);
			foreach(DataRow Column in this.VirtualColumns.Rows)
			{
				string[] expression = Column["name"].ToString().Split('@');
				if(expression.Length > 1)
				{
					// The first row for "+1", and the last row for "-1", keep their own values.
					if(expression[1].StartsWith("+1") && i > 0)
					{
						this.SetExpression(results, data.Rows[i], Column, Parser.ToDouble(data.Rows[i-1][Column["alias"].ToString()]) + Parser.ToDouble(data.Rows[i][Column["alias"].ToString()]), lblMessage);
					}
					else if(expression[1].StartsWith("-1") && i < data.Rows.Count - 1)
					{
						this.SetExpression(results, data.Rows[i], Column, Parser.ToDouble(data.Rows[i+1][Column["alias"].ToString()]) + Parser.ToDouble(data.Rows[i][Column["alias"].ToString()]), lblMessage);
					}
				}
			}
			results.Dispose();
			results = null;
		}
		public void CalculateSumsForFooter()
		{
			// Retypes running-total columns in place so that CalculateFooter shows the last row
			// for "+1" totals and the first row for "-1" totals, instead of summing them. The
			// change persists in VirtualColumns.
			foreach(DataRow Column in VirtualColumns.Rows)
			{
				string[] expression = Column["name"].ToString().Split('@');
				if(expression.Length > 1)
				{
					if(expression[1].StartsWith("+1")) Column["type"] = QueryBuilder.tLast;
					else if(expression[1].StartsWith("-1")) Column["type"] = QueryBuilder.tFirst;
				}
			}
		}
		private void SetExpression(DataTable results, DataRow row, DataRow column, double value, Label lblMessage)
		{
			try
			{
				// Values are rounded to 2 places. A failure while writing to the copy leaves -1 in
				// both the copy and the row, and is reported to lblMessage.
				results.Rows[0][column["alias"].ToString()] = System.MathExt.Round(value, 2);
				try
				{
					row[column["alias"].ToString()] = results.Rows[0][column["alias"].ToString()];
				}
				catch{}
			}
			catch(Exception ex)
			{
				results.Rows[0][column["alias"].ToString()] = -1;
				try
				{
					row[column["alias"].ToString()] = -1;
				}
				catch{}
				Client.Error(ex, lblMessage);
			}
		}
		public string FormatValue(DataRowView row, object c)
		{
			VirtualColumn virtualcolumn = null;
			DataRow column = null;
			if(c is VirtualColumn) virtualcolumn = (VirtualColumn) c;
			else if(c is DataRow) column = (DataRow) c;
			else return "";

			// The value is read by alias, from a VirtualColumn key or from a value column row. Any
			// other argument yields an empty string.
			object value = virtualcolumn != null ? row[virtualcolumn.Alias] : row[column["alias"].ToString()];
			// Empty values render as "&nbsp;" so that HTML table cells keep their height.
			if(value.ToString().Length == 0)
			{
				return "&nbsp;";
			}
			// Time text boxes hold a number that Int2Time converts to time text.
			if(virtualcolumn != null && virtualcolumn.ColumnInfo.Type == "TextBox" && virtualcolumn.ColumnInfo.Validation == "Time" || column != null && column["type1"].ToString() == "TextBox" && column["validation"].ToString() == "Time")
				return DravaTor.C.Parser.Int2Time((int) DravaTor.C.Parser.ToDouble(value));
			else if(value is DateTime)
			{
				if(virtualcolumn != null && virtualcolumn.ColumnInfo.DayPrefix)
					return user.FormatDateTime(value, false, Parser.Format.WithDayPrefix, true);
				else
					return Parser.FormatDateTime(value, this.user);
			}
			else if(value is double || value is decimal)
			{
				if(virtualcolumn != null && virtualcolumn.ColumnInfo.Validation == "Currency" || column != null && column["validation"].ToString() == "Currency")
					return this.user.FormatCurrency(value);
				else
					return this.user.FormatDouble(value);
			}
			else return value.ToString();
		}
		#endregion

		#region ClearDummyEntries
		public static void ClearDummyEntries(DbCommand cmd)
		{
			// Collects every query id referenced by view fields, columns, assignments, scripts or
			// InQuery conditions. Definitions and child rows with any other id are then deleted.
			string ids = Rights.Ids(Rights.Ids("SELECT query FROM sviewfields WHERE query > 0 UNION SELECT query1 FROM sviewfields WHERE query1 > 0 UNION SELECT query2 FROM sviewfields WHERE query2 > 0 UNION SELECT query3 FROM sviewfields WHERE query3 > 0 UNION SELECT query FROM scolumns WHERE query > 0 UNION SELECT valuesquery FROM scolumns WHERE valuesquery > 0 UNION SELECT helpquery FROM scolumns WHERE helpquery > 0 UNION SELECT filterquery FROM scolumns WHERE filterquery > 0 UNION SELECT query FROM sassignments WHERE query > 0 UNION SELECT query FROM sngscript WHERE query > 0 UNION SELECT inquery FROM squerybuilder_conditions WHERE inquery > 0", cmd.Connection));
			// When nothing references any query, the id list is empty and no rows are deleted.
			if(ids.Length != 0)
			{
				cmd.CommandText = "DELETE FROM squerybuilder WHERE NOT id IN (" + ids + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM squerybuilder_conditions WHERE NOT query IN (" + ids + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM squerybuilder_joins WHERE NOT query IN (" + ids + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM squerybuilder_columns WHERE NOT query IN (" + ids + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM squerybuilder_headers WHERE NOT query IN (" + ids + ")";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM squerybuilder_colors WHERE NOT query IN (" + ids + ")";
				cmd.ExecuteNonQuery();
			}
		}
		#endregion
	}
}
