/*
 * Static helpers for the application-wide connection string and for listing tables and columns,
 * through SqlClient or OLE DB. Each GetData fills a new DataTable through an adapter. Tables
 * returns one name column, and Columns returns name and type, with one pair of methods per
 * provider.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DravaTor.C {
    
    /// <summary>
    /// Provides handy methods for handling database connections.
    /// </summary>
    internal class Conn {


        public static string ConnectionString{
            get{ 
                // If the application entry is unset, ToString on null throws a
                // NullReferenceException.
                return HttpContext.Current.Application["ConnectionString"].ToString();
            }
        }

        public static DataTable GetData(string query, SqlConnection conn) {
            DataTable table                 = new DataTable();
            SqlDataAdapter da               = new SqlDataAdapter(query, conn);
            // Fill opens a closed connection and closes it again, and it leaves an already open
            // one open.
            da.Fill(table);
            da.Dispose();
            return table;
        }

        /// <summary>
        /// Returns a DataTable with the tables in the current database.
        /// </summary>
        public static DataTable Tables(SqlConnection conn) {
            DataTable t                     = new DataTable();
            t.Columns.Add("name");
            // Column index 2 of the sp_tables result is TABLE_NAME. The list includes views as
            // well as tables.
            DataTable dt                    = GetData("sp_tables", conn);
            foreach (DataRow dr in dt.Rows)
                t.Rows.Add(new object[] { dr[2] });
            return t;
        }

        public static DataTable Columns(string dbname, SqlConnection conn) {
            DataTable t                     = new DataTable();
            t.Columns.Add("name");
            t.Columns.Add("type");
            // The name is bracket-quoted with any ] doubled, so a]b becomes [a]]b], and null
            // becomes an empty name. WHERE 0=1 returns no rows but does return the schema.
            DataTable dt                    = GetData("SELECT * FROM [" + (dbname ?? "").Replace("]", "]]") + "] WHERE 0=1", conn);
            foreach (DataColumn dc in dt.Columns)
                t.Rows.Add(new object[] { dc.ColumnName, dc.DataType.ToString() });
            return t;
        }

        public static DataTable GetData(string query, OleDbConnection conn) {
            DataTable table                 = new DataTable();
            OleDbDataAdapter da             = new OleDbDataAdapter(query, conn);
            da.Fill(table);
            da.Dispose();
            return table;
        }

        
        /// <summary>
        /// Returns a DataTable with the tables in the current database.
        /// </summary>
        public static DataTable Tables(OleDbConnection conn) {
            DataTable t                     = new DataTable();
            t.Columns.Add("name");
            // The restriction order is catalog, schema, table name and type. The fourth
            // restriction, TABLE, limits the result to base tables.
            DataTable dt                    = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            foreach (DataRow dr in dt.Rows)
                t.Rows.Add(new object[] { dr["TABLE_NAME"] });
            return t;
        }

        public static DataTable Columns(string dbname, OleDbConnection conn) {
            DataTable t                     = new DataTable();
            t.Columns.Add("name");
            t.Columns.Add("type");
            // Uses the same quoting and empty-result query as the SqlClient version.
            DataTable dt                    = GetData("SELECT * FROM [" + (dbname ?? "").Replace("]", "]]") + "] WHERE 0=1", conn);
            foreach (DataColumn dc in dt.Columns)
                t.Rows.Add(new object[] { dc.ColumnName, dc.DataType.ToString() });
            return t;
        }

    }

} // End of namespace DravaTor
