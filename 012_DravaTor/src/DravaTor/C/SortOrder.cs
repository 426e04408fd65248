/*
 * Stores a display order by writing sortid 1..n in the order the ids appear in the list, all
 * inside one transaction.
 */
using System;
using System.Collections;
namespace DravaTor.C
{
	public class SortOrder
	{
		public static void SaveIDs(string dbname, ArrayList value, DbConnection conn)
		{
			// Only a connection opened here is closed here. Any failure rolls back every update
			// without reporting it.
			bool close=false;
			if(conn==null)
			{
				conn=new DbConnection(Conn.ConnectionString);
				conn.Open();
				close=true;
			}
			DbCommand comm=new DbCommand(conn);
			comm.Transaction=conn.BeginTransaction();
			try
			{
				for(int i=0;i<value.Count;i++)
				{
					comm.CommandText = "UPDATE "+dbname+" SET sortid = "+(i+1)+" WHERE id = "+Convert.ToInt64(value[i]);
					comm.ExecuteNonQuery();
				}
				comm.Transaction.Commit();
			}
			catch
			{
				comm.Transaction.Rollback();
			}
			comm.Dispose();
			if(close)
			{
				conn.Close();
				conn.Dispose();
			}
		}
	}
}
