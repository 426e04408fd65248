using System.Data;

namespace DravaTor.C
{
	/// <summary>
	/// Serveri.
	/// </summary>
	class Servers
	{
		/// <summary>
		/// The linked server of the query string (QS.LServer).
		/// </summary>
		public static int QS { get { return C.QS.LServer; } }

		public static DataTable Get(DbConnection conn)
		{
			return Data.Get("SELECT * FROM slinkedservers ORDER BY name", conn);
		}

		/// <summary>
		/// The server's links are queued for deletion in the same saver before the server row.
		/// Nothing is executed here.
		/// </summary>
		public static void Delete(int id, MultipleDataSaver ds)
		{
			// This connection is used only to read the link ids.
			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			// brise linkove

			foreach (int j in Rights.Ids("SELECT id FROM slinks WHERE lserver = " + id, conn))
				Links.Delete(j, ds);
			
			ds.Add("DELETE FROM slinkedservers WHERE id = " + id);

			conn.Close();
			conn.Dispose();
		}
	}
}
