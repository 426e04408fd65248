/*
 * Runs on a background thread: it rebuilds the view-page rights view, then deletes each favorite
 * whose page is not in that view for its user. Page -1 favorites are skipped. The connection is
 * created by the caller, opened on the worker thread and closed in finally. Any error ends the run
 * silently.
 */
using System.Threading;

namespace DravaTor.C
{
	internal class ViewPageInfo2
	{
		private DbConnection conn;
		/// <summary>
		/// Stays 0 unless the overload that takes a user is called; the value is passed to
		/// Rights.IncludeUser_ExcludeAdmins.
		/// </summary>
		private int user = 0;
		
		
		public void RebuildRights(int user)
		{
			this.user = user;
			RebuildRights();
		}
		
		public void RebuildRights()
		{
			conn = new DbConnection(Conn.ConnectionString);
			
			// Returns right away without waiting for the rebuild.
			Thread thread = new Thread(new ThreadStart(this.RebuildRights_Execute));
			thread.Start();
		}
		
		
		
		
		
		//------------- execute
		
		private void RebuildRights_Execute()
		{
			DbCommand cmd = null;
			try
			{
			conn.Open();
		
			cmd = new DbCommand(conn);
					
			//view
			Rights.CreateView("viewpage", cmd);
			
			//delete invalid sfavorites
			foreach (int id in Rights.Ids(
                    "SELECT t.id FROM sfavorites t LEFT JOIN sviewpages_rights_view r " +
			        "ON t.userid = r.userid AND t.viewpage = r.id WHERE r.id IS NULL AND NOT t.viewpage = -1" + 
			        Rights.IncludeUser_ExcludeAdmins(user, cmd.Connection), cmd.Connection))
			{
				// Each favorite is deleted separately by id, using the same command.
				cmd.CommandText = "DELETE FROM sfavorites WHERE id = " + id;
				cmd.ExecuteNonQuery();
			}
		
			}
			catch
			{
				// a failed cleanup run is dropped so that it does not end the process
			}
			finally
			{
			if (cmd != null)
				cmd.Dispose();
				


			conn.Close();
			conn.Dispose();
			}
		}


		
	}
}
