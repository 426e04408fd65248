using System;
using System.Data;
using System.Web;
using System.Text;
using DravaTor;
using DravaTor.C;

namespace DravaTor.C
{
	#region PrintColumn
	/// <summary>
	/// Represent a column with its data, used in grid, crosstab, calendar and mapview
	/// </summary>
	internal class PrintColumn
	{		
		/// <summary>
		/// Data to show
		/// </summary>
		public DataTable data;

		/// <summary>
		/// Columns information
		/// </summary>
		public DataTable columns;

		/// <summary>
		/// QueryBuilder
		/// </summary>
		public QueryBuilder qb;

		/// <summary>
		/// Type: Grid, Crosstab or MapView
		/// </summary>
		public string type;

		/// <summary>
		/// Index used with Map View to identify which column to update
		/// </summary>
		public int index;

		/// <summary>
		/// Create a PrintColumn object
		/// </summary>
		/// <param name="qb">QueryBuilder</param>
		/// <param name="query">Query to run to obtain the data</param>
		/// <param name="type">Type of object</param>
		/// <param name="index">Index of object (for MapView only)</param>
		/// <param name="xmlpath">Path of a XML file by which to replace the data</param>
		/// <param name="user">User</param>
		/// <param name="conn">Database Connection</param>
		public PrintColumn(QueryBuilder qb, string query, string type, int index, string xmlpath, User user, DbConnection conn)
		{
			this.qb = qb;
			// With an XML path, the data is read from the file's first table, and columns stays
			// null.
			if(xmlpath == "")
			{
				// An empty query leaves data null, and the distinct step is then skipped.
				data = query == "" ? null : Data.Get_Infinite(query, conn);
				if(data != null && qb.Distinct) DataSaverSynchro.DistinctEntries(data);
			
				columns = ColumnInfo.Get(qb, true, true, user, conn);
				ColumnInfo.CalculateJDbName(qb, columns);
			}
			else
			{				
				DataSet ds = new DataSet();
				ds.ReadXml(xmlpath);
				data = ds.Tables[0];
			}

			this.type = type;
			this.index = index;
		}

		/// <summary>
		/// Generate Identifiers
		/// </summary>
		/// <param name="data">DataTable</param>
		/// <returns>String</returns>
		public static string Identifiers(DataTable data)
		{
			StringBuilder sb = new StringBuilder();
			foreach(DataColumn dc in data.Columns)
			{
				// Column names are lower-cased and joined with ", ", so columns "A" and "B" give
				// "a, b".
				if(sb.Length != 0) sb.Append(", ");
				sb.Append(dc.ColumnName.ToLower());				
			}

			return sb.ToString();
		}

		/// <summary>
		/// Dispose data and columns
		/// </summary>
		public void Dispose()
		{
			// The fields are set to null after disposal, so calling Dispose twice does no harm.
			if(data != null)
			{
				this.data.Dispose();
				this.data = null;
			}

			if(columns != null)
			{
				this.columns.Dispose();
				this.columns = null;
			}			
		}
	}
	#endregion
}
