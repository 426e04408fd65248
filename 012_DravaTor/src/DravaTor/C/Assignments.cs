/*
 * Loads the sassignments rows for one column and exposes c1, c2, search and hide, either by row
 * index or by the first row whose c1 matches. The constructor also builds a QueryBuilder from the
 * first row's query value and derives help columns from it. A static list of the distinct column
 * ids is kept in application state. Dispose releases the table, the builder and the help columns.
 */
using System;
using System.Data;

namespace DravaTor.C
{
	
	internal class Assignments
	{
		private DataTable data;
		
		public QueryBuilder QueryBuilder;
		public DataTable HelpColumns;

        public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
		{
			Cache.Clear("sassignments", 0, disableCacheForAWhile, conn);
		}
		
		/// <summary>
		/// The list is built on the first call and stored under a fixed application key, and later
		/// calls return the stored list without querying.
		/// </summary>
		public static System.Collections.ArrayList FromCache(DbConnection conn)
		{
			string key = "sassignments_ArrayList0";
			System.Collections.ArrayList l;
			if (System.Web.HttpContext.Current.Application[key] == null)
			{
				l = new System.Collections.ArrayList();

				DataTable dt = Data.Get("SELECT columnid FROM sassignments GROUP BY columnid", conn);
				
				foreach (DataRow dr in dt.Rows)
				{
					// The Contains check keeps each column id only once in the list.
					if (!l.Contains((int)dr[0]))
					{
						l.Add((int)dr[0]);
					}
				}
				
				dt.Dispose();
				dt = null;
				
				System.Web.HttpContext.Current.Application[key] = l;
			}
			else
			{
				l = (System.Collections.ArrayList)System.Web.HttpContext.Current.Application[key];
			}
			
			
			return l;
		}

		public Assignments(int column, 
		                   DataSaverSynchro ds,
		                   User user,
		                   DbConnection conn)
		{
			// With a null connection, the constructor opens its own and closes it before
			// returning. A connection passed in by the caller is left open.
			bool ownConn = (conn == null);
			
			if (ownConn)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			
			data = Data.Get("SELECT * FROM sassignments WHERE columnid = " + column, conn);
			
			if (data.Rows.Count != 0)
			{
				this.QueryBuilder = new QueryBuilder(Parser.ToInt32(data.Rows[0]["query"]), null,
				                                     ds,
		                                             user, conn);
			

				HelpColumns = DefaultColumns.Get(QueryBuilder,
			                                     user, conn);

			}
			else
			{
				// With no rows, a builder for query 0 and an empty help table are still created,
				// so Dispose always finds non-null objects.
				this.QueryBuilder = new QueryBuilder(0, user, conn);
				HelpColumns = new DataTable();
			}
				                             

			
			if (ownConn)
			{
				conn.Close();
				conn.Dispose();
			}                                 
		}

		
		public void Dispose()
		{
			
			data.Dispose();
			data = null;


			QueryBuilder.Dispose();
			QueryBuilder = null;
			

			HelpColumns.Dispose();
			HelpColumns = null;
		}
		
		
		/// <summary>
		/// Moves the first row whose c1 equals its own columnid to index 0, and leaves the order
		/// unchanged if no row matches. Example: c1 values 4,7,9 with columnid 7 become 7,4,9,
		/// because row 1 is removed and its values are copied into a new row inserted at 0.
		/// </summary>
		public void MoveActiveToStart()
		{
			for (int i = 0; i < data.Rows.Count; i++)
			{
				if (data.Rows[i]["columnid"].ToString() == data.Rows[i]["c1"].ToString())
				{
					object[] ia = data.Rows[i].ItemArray;
					data.Rows.RemoveAt(i);
					
					data.Rows.InsertAt(data.NewRow(), 0);
					data.Rows[0].ItemArray = ia;
					
					return;
				}
			}
		}
		
		public int Count
		{
			get {
					return data.Rows.Count;
				}
		}
		
		/// <summary>
		/// Index i must be below Count; c2, Search and Hide follow the same rule.
		/// </summary>
		public int c1(int i)
		{
			return Parser.ToInt32(data.Rows[i]["c1"]);
		}
		
		public int c2(int i)
		{
			return Parser.ToInt32(data.Rows[i]["c2"]);
		}
		
		/// <summary>
		/// Compares as strings and returns the first match, or 0 when no row has this c1. GetSearch
		/// and GetHide return false in that case.
		/// </summary>
		public int GetC2(int c1)
		{
			foreach (DataRow dr in data.Rows)
			{
				if (dr["c1"].ToString() == c1.ToString())
				{
					return Parser.ToInt32(dr["c2"]);
				}
			}

			return 0;
		}
		
		public bool Search(int i)
		{
			return Parser.ToBool(data.Rows[i]["search"]);
		}
		
		public bool GetSearch(int c1)
		{
			foreach (DataRow dr in data.Rows)
			{
				if (dr["c1"].ToString() == c1.ToString())
				{
					return Parser.ToBool(dr["search"]);
				}
			}

			return false;
		}
		
		public bool Hide(int i)
		{
			return Parser.ToBool(data.Rows[i]["hide"]);
		}
		
		public bool GetHide(int c1)
		{
			foreach (DataRow dr in data.Rows)
			{
				if (dr["c1"].ToString() == c1.ToString())
				{
					return Parser.ToBool(dr["hide"]);
				}
			}

			return false;
		}
		
	}
}
