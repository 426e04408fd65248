using System;

namespace DravaTor
{
	/// <summary>
	/// A lock shared by all servers on the database: the row of stables_lock whose id is the
	/// form id, -1 (the synchronization queue) or a LockedType, with lock 'True' while held.
	/// </summary>
	public class DbLock
	{
		private int id;
		private DbConnection conn;

		public DbLock(int form, C.User user, DbConnection conn)
		{
			this.id = form;
			this.conn = conn;
		}

		public DbLock(LockedType type, C.User user, DbConnection conn) : this((int)type, user, conn)
		{
		}

		/// <summary>
		/// Takes the lock when it is free and gives false; true when someone else holds it.
		/// </summary>
		public bool IsLocked()
		{
			DbCommand cmd = new DbCommand("UPDATE stables_lock SET lock = 'True' WHERE id = @id AND (lock IS NULL OR NOT lock = 'True')", conn);
			cmd.AddParameter("@id", id);
			try
			{
				if (cmd.ExecuteNonQuery() != 0)
					return false;
				cmd.CommandText = "SELECT COUNT(*) FROM stables_lock WHERE id = @id";
				if (cmd.ExecuteScalar2() != 0)
					return true;
				// The first use of this lock: its row is made, taken.
				cmd.SetIdentity("stables_lock", true);
				try
				{
					cmd.CommandText = "INSERT INTO stables_lock (id, lock) VALUES (@id, 'True')";
					cmd.ExecuteNonQuery();
				}
				catch
				{
					// Another server made the row first and holds it.
					return true;
				}
				finally
				{
					cmd.SetIdentity("stables_lock", false);
				}
				return false;
			}
			finally
			{
				cmd.Dispose();
			}
		}

		/// <summary>
		/// Waits for the lock and takes it; throws when it is still held after the given seconds.
		/// </summary>
		public void WaitForReady(int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (IsLocked())
			{
				if (DateTime.Now >= end)
					throw new Exception("The record is locked, please try again later.");
				System.Threading.Thread.Sleep(200);
			}
		}

		public void Unlock()
		{
			DbCommand cmd = new DbCommand("UPDATE stables_lock SET lock = 'False' WHERE id = @id", conn);
			cmd.AddParameter("@id", id);
			cmd.ExecuteNonQuery();
			cmd.Dispose();
		}
	}
}
