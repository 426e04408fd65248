/*
 * Loads every row of scompanies ordered by sortid, on the caller's connection or on one opened for
 * this call.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.C
{
	/// <summary>
	/// Summary description for CompanyInfo.
	/// </summary>
	public class CompanyInfo
	{
        public static DataTable Get(SqlConnection conn)
        {
            // A passed connection is used as is and left open; only a connection created here is
            // closed and disposed.
            bool newConn = (conn == null);

            if (newConn)
            {
                conn = new SqlConnection(Conn.ConnectionString);
                conn.Open();
            }

            DataTable table = Sys.DT("SELECT * FROM [scompanies] ORDER BY [sortid]", conn);

            if (newConn)
            {
                conn.Close();
                conn.Dispose();
            }

            return table;
        }
	}
}
