/*
 * Records a view of a page in the statistics tables on a background thread. WriteStatistics builds
 * the label, which is the translated app, category and page names joined by " - " and cut to 100
 * characters. It stores the label, page id and login in fields for the worker. The worker writes
 * only if the user's latest sstatistics row for this page is missing or more than an hour old. It
 * then inserts a visit row and raises the session counters per page (sstatistics2) and per user
 * and page (sstatistics3).
 */
using System;
using System.Data.SqlClient;
using System.Threading;
using System.Text;

namespace DravaTor.C
{
	internal class ViewPageInfo3
	{
		private DbConnection conn;
		
		private int id;
		private string name;
		private string loginname;
		
		
		public void WriteStatistics(ViewPageInfo vpi, User user)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(user.Translate(vpi.AppInfo.Name));
			sb.Append(" - ");
			// An empty category name leaves out the category and its separator.
			if (vpi.CategoryInfo.Name.Length != 0)
			{
				sb.Append(user.Translate(vpi.CategoryInfo.Name));
				sb.Append(" - ");
			}
			sb.Append(user.Translate(vpi.Name));
		
			id = vpi.ID;
			name = Parser.Substring(sb.ToString(), 100);
			loginname = user.LoginName;

			conn = new DbConnection(Conn.ConnectionString);
			
			Thread thread = new Thread(new ThreadStart(this.WriteStatistics_Execute));
			thread.Start();
		}
		
		private void WriteStatistics_Execute()
		{
			try
			{
				conn.Open();
		
				DateTime pageStatisticsTime = DateTime.MinValue;
				
				DbCommand cmd = new DbCommand(
                    "SELECT " + Data.TOP(1, conn.Driver) + "date_ FROM sstatistics WHERE name = " +
		                                 ParserSql.ToString(loginname, conn.Driver) +
		                                 " AND pid = " + id + 
		                                 " ORDER BY id DESC", conn);
		
		        DbDataReader dr = cmd.ExecuteReader();
		        
		        if (dr.Read())
		        {
		        	try
		        	{
		        		// A date that cannot be parsed leaves MinValue, so the visit counts as
		        		// older than an hour.
		        		pageStatisticsTime = DateTime.Parse(dr[0].ToString());
		        	}
		        	catch{}
		        }
		        dr.Close();
		        
				// Example: a last visit 30 minutes ago writes nothing; one 2 hours ago writes.
				if (pageStatisticsTime < DateTime.Now.AddHours(-1)) //hour
				{
					DataSaver ds;
					
					
					ds = new DataSaver("sstatistics", 0, cmd);
					ds.Add("pid", id);
					ds.Add("name", loginname);
					ds.Add("date_", DateTime.Now);
					ds.Add("viewpage", name);
					ds.Execute();
					
		
					object[] iva = null;
					
					cmd.CommandText = "SELECT id, session FROM sstatistics2 WHERE pid = " + id;
					dr = cmd.ExecuteReader();
					if (dr.Read()) 	iva = new object[] {dr[0], dr[1]};
					dr.Close();
					
					// With no counter row yet, one is inserted with session 1. Otherwise the
					// existing row goes from, for example, 4 to 5.
					if (iva == null)
					{
						
						ds = new DataSaver("sstatistics2", 0, cmd);
						ds.Add("pid", id);
						ds.Add("viewpage", name);
						ds.Add("session", 1);
						ds.Execute();
					}
					else
					{
						
						ds = new DataSaver("sstatistics2", (int)iva[0], cmd);
						ds.Add("session", Parser.ToInt32(iva[1])+1);
						ds.Execute();
					}
					
					
					
					
					iva = null;
					
					cmd.CommandText = "SELECT id, session FROM sstatistics3 WHERE name = " + 
			                                 ParserSql.ToString(loginname, conn.Driver) +
			                             " AND pid = " + id;
					dr = cmd.ExecuteReader();
					if (dr.Read()) 	iva = new object[] {dr[0], dr[1]};
					dr.Close();
					
					if (iva == null)
					{
						
						ds = new DataSaver("sstatistics3", 0, cmd);
						ds.Add("pid", id);
						ds.Add("viewpage", name);
						ds.Add("name", loginname);
						ds.Add("session", 1);
						ds.Execute();
					}
					else
					{
						ds = new DataSaver("sstatistics3", (int)iva[0], cmd);
						ds.Add("session", Parser.ToInt32(iva[1])+1);
						ds.Execute();
					}
				
					
					
						
				}
		
				cmd.Dispose();
			}
			catch{}

			conn.Close();
			conn.Dispose();
			
		}

	}
}
