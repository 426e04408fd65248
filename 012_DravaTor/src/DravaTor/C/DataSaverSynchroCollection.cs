using System.Collections;

namespace DravaTor.C
{
	/// <summary>
	/// The savers of several records, one a record (table and id), made on first use through one
	/// connection.
	/// </summary>
	public class DataSaverSynchroCollection
	{
		private DbConnection conn;
		private Hashtable savers = new Hashtable();

		public DataSaverSynchroCollection(DbConnection conn)
		{
			this.conn = conn;
		}

		/// <summary>
		/// The saver of record id in the table dbname; the same one on each call.
		/// </summary>
		public DataSaverSynchro this[string dbname, int id]
		{
			get
			{
				string key = dbname + "/" + id;
				DataSaverSynchro saver = (DataSaverSynchro)savers[key];
				if (saver == null) savers[key] = saver = new DataSaverSynchro(dbname, id, conn);
				return saver;
			}
		}
	}
}
