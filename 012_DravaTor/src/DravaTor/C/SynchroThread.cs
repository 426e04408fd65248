/*
 * Runs a background pass that drains the ssynchronization table one group at a time, sending each
 * locally saved or deleted record to the remote links listed in that group. Start launches Execute
 * on a new thread when the user's settings allow it. Execute takes a local lock, loads a group
 * through DatasetInfo and builds one Synchronization per row, then either deletes remotely or
 * computes and reserves a final ID, sends data, sets MAX+1 columns and sends e-mails. A finished
 * group is removed with its zip files; a failed group is logged, the thread sleeps, and the lowest
 * groupid is read again.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Threading;

namespace DravaTor.C
{
	public class SynchroThread
	{
		/// <summary>
		/// Own connection built from the caller's connection string, so the worker thread never
		/// uses the caller's connection object; Execute opens and disposes it, and LogToDatabase
		/// reopens it when needed.
		/// </summary>
		private DbConnection conn;
		/// <summary>
		/// Where the run was triggered from; it appears only in the first group's Init log line and
		/// is then set to null, so later groups in the same run log no source.
		/// </summary>
		private string source;
		private User user;

		/// <summary>
		/// Stores values and copies the connection string; nothing is opened or locked until Start.
		/// </summary>
		public SynchroThread(string source, User user, DbConnection conn)
		{
			this.source = source;
			this.user = user;
			this.conn = new DbConnection(conn.ConnectionString);
		}

		public void Start()
		{
			// Both settings must agree (Synchro on, DenySynchro off); otherwise Start returns
			// without a thread or a log line.
			if (user.Settings.Synchro && !user.Settings.DenySynchro)
			{
				// No reference to the thread is kept, so the caller neither waits for it nor
				// learns its outcome.
				Thread t = new Thread(new ThreadStart(Execute));
				t.Start();
			}
		}

		private void Execute()
		{
			// Selects only the lowest non-null groupid, with Data.TOP giving the driver's form of
			// a one-row limit; the same query runs again after each group, so a group that failed
			// and is still in the table comes back next.
			string sql = "SELECT " + Data.TOP(1, conn.Driver) + "groupid FROM ssynchronization WHERE NOT groupid IS NULL ORDER BY groupid";
			conn.Open();
			DbRow row = new DbRow(sql, conn);
			// Nothing pending: the connection is released before any lock is taken.
			if(!row.Read()){conn.Close();conn.Dispose();return;}
			// Lock
			DbLock dlock = new DbLock(-1, user, conn);
			// If the lock is already held the pass ends at once, leaving the pending groups to the
			// holder of the lock.
			if(dlock.IsLocked()){conn.Close();conn.Dispose();return;}
			// Ciclo
			do
			{
				// Chooses the retry wait: true only when the group stopped because the
				// remote-reservation lock was busy, which gives the shorter sleep.
				bool lockremote = false;
				try
				{
					// Variveis
					DatasetInfo dinfo = new DatasetInfo(row[0], conn);
					// These five values come from the group's first row only; the other rows of
					// the group are expected to carry the same ones.
					int beforeid = Parser.ToInt32(dinfo.FirstRow["beforeid"]);
					int currentid = Parser.ToInt32(dinfo.FirstRow["currentid"]);					
					int currentPForm = Parser.ToInt32(dinfo.FirstRow["currentpform"]);
					int currentPId = Parser.ToInt32(dinfo.FirstRow["currentpid"]);					
					int finalid = Parser.ToInt32(dinfo.FirstRow["finalid"]);
					// Prepara
					Synchronization []s = new Synchronization[dinfo.Count];	
					// s[i] is built from row i of DatasetInfo, which is ordered by id, so s[i]
					// lines up with dinfo.Row(i), ID(i), Saved(i) and Temp(i) throughout.
					for(int i=0; i<s.Length; i++)
					{
						s[i] = new Synchronization(dinfo.Link(i), conn);
						s[i].LoadLpform(currentPForm, conn);
					}
					// Log
					LogToFile("ID " + dinfo.ID(0) + ": " + "Init" + (source == null ? "" : " from " + source) + " (User " + user.ID + " - " + user.LoginName + ")");
					// Cleared so only the first group of this run names its source.
					source = null;
					LogToFile("ID " + dinfo.ID(0) + ": " + "Form = " + s[0].FormInfo.ID +
						" * Before ID = " + beforeid + " * Current ID = " + currentid + " * Final ID = " + finalid +
						" * Current PForm = " + currentPForm + " * Current PID = " + currentPId);
					// Seleciona
					DbCommand comm = new DbCommand(conn);
					// Se  apagar ento "final id" = -1
					if(finalid == -1)
					{
						// Stays true unless a delete fails; every unsaved row is still attempted
						// before the group breaks, and rows already deleted are marked saved so a
						// retry skips them.
						bool err = true;
						for(int i=0; i<s.Length; i++)
						{
							if(!dinfo.Saved(i))
							{
								try
								{
									s[i].DeleteRow(currentid, dinfo.Row(i));
									comm.CommandText = "UPDATE ssynchronization SET saved = 'True' WHERE id = " + dinfo.ID(i);
									comm.ExecuteNonQuery();
								}
								catch(Exception e)
								{
									LogToDatabase(s[i].FormInfo, currentid, "Delete failed. " + e.Message);
									err = false;
								}
							}
						}
						// The "BREAK" exception carries the group ID to the outer catch, which
						// logs it and waits before the retry.
						if(!err) {throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");}
					}
					// Se no ento:
					else
					{
						// Check
						string x;
						// If the local record no longer exists, every save step below is skipped
						// and the group is simply removed from ssynchronization.
						DataTable t = Data.Get("SELECT * FROM " + s[0].FormInfo.DbName + " WHERE id = " + currentid, conn);
						if(t.Rows.Count != 0)
						{
							x = "";
							for(int i=0; i<s.Length; i++)
							{
								// Every row's zip must be present before anything is reserved, so
								// a missing file stops the group with no remote or local change.
								if(!File.Exists(user.Settings.RootPath + "Synchro\\" + dinfo.Row(i)["id"] + ".zip"))
								{
									throw new Exception("ID " + dinfo.ID(0) + ": Init ERROR Could not find file " + dinfo.Row(i)["id"] + ".zip");
								}
							}
							// Calcula ID final
							// Alm de calcular o id final, ele tambm "reserva" um registo nos servidores remotos e local
							// para que nenhum outro utilizador aceda ao mesmo tempo e "roube" esse id. Como o id tem de ser calculado
							// nos servidores remotos para garantir que no existem repetidos temos de criar a reserva local e remota
							// para que outros utilizadores no "roubem" o id
							if(finalid == 0)
							{
								// Lock remote
								DbLock rl = new DbLock(-2, user, conn);
								// Another pass holds the remote-reservation lock; lockremote makes
								// the retry come after 20 s instead of 120 s.
								if(rl.IsLocked()){lockremote=true; LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving ID in progress..."); throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");}
								// Compute on first
								LogToFile("ID " + dinfo.ID(0) + ": " + "Computing final ID on remote");
								int maxlocalid = 0; int maxremoteid = 0;
								try
								{
									// x tracks the URL being contacted so each error message names
									// the server that failed.
									x = s[0].URL;
									maxlocalid = s[0].MaxID_Local(conn);
									maxremoteid = s[0].MaxID_Remote();
									for(int i=1; i<s.Length; i++)
									{
										x = s[i].URL;
										int v = s[i].MaxID_Remote();
										if(v > maxremoteid) {maxremoteid = v;}
									}
									LogToFile("ID " + dinfo.ID(0) + ": " + "Computing final ID on remote OK");
								}
								catch(Exception e)
								{
									rl.Unlock();
									if(x.EndsWith("/")){x = x.Substring(0, x.Length-1);}
									LogToFile("ID " + dinfo.ID(0) + ": " + "Computing final ID on remote (" + x + ") ERROR " + e.Message);
									LogToDatabase(s[0].FormInfo, currentid, "Computing final ID on remote (" + x + ") ERROR " + e.Message);
									throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");
								}								
								// Example: currentid 15 with remote max 12 keeps 15; currentid 15
								// with local max 20 and remote max 18 gives max(20,18)+1 = 21.
								if(currentid > maxremoteid) {finalid = currentid;}
								else {finalid = Math.Max(maxlocalid,maxremoteid)+1;}
								LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving final ID on remote");
								try
								{
									for(int i=0; i<s.Length; i++)
									{
										x = s[i].URL;
										// The final ID is reserved on every link before any local
										// change, so a failure here leaves local data untouched.
										s[i].ReserveRow(dinfo, i, finalid, currentPId);
									}
									LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving final ID on remote OK");
								}
								catch(Exception e)
								{
									rl.Unlock();
									if(x.EndsWith("/")){x = x.Substring(0, x.Length-1);}
									LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving final ID on remote (" + x + ") ERROR " + e.Message);
									LogToDatabase(s[0].FormInfo, currentid, "Reserving final ID on remote (" + x + ") ERROR " + e.Message);
									throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");
								}								
								// Saves to local db
								LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving final ID on local");
								ArrayList nfi_dbnames = FormInfo.nfi_dbnames(s[0].FormInfo.ID, conn);
								// All local renumbering runs in one transaction and is rolled back
								// on any error; rl is released only after the commit.
								comm.Transaction = conn.BeginTransaction();
								try
								{
									// When the ID does not change, only the group's own
									// ssynchronization rows are updated.
									if(currentid != finalid)
									{
										comm.CommandText = "INSERT INTO ssynchronization_ids (form, fromid, toid) VALUES (" + s[0].FormInfo.ID + ", " + currentid + ", " + finalid + ")";
										comm.ExecuteNonQuery();
										// Copies the loaded row under finalid, then the old row is
										// deleted, so the record moves to its new ID instead of
										// being updated in place.
										DataSaver ds = new DataSaver(s[0].FormInfo.DbName, finalid, true, comm);
										ds.Add(t.Rows[0]);
										ds.Execute();
										comm.CommandText = "DELETE FROM " + s[0].FormInfo.DbName + " WHERE id = " + currentid;
										comm.ExecuteNonQuery();
										// History rows, e-mail rows and child records (pform/pid
										// in each table from nfi_dbnames) are pointed at the new
										// ID in the same transaction.
										comm.CommandText = "UPDATE " + s[0].FormInfo.DbName + "_history SET changedid = " + finalid + " WHERE changedid = " + currentid;
										comm.ExecuteNonQuery();
										comm.CommandText = "UPDATE semails SET row = " + finalid + " WHERE dbname = '" + s[0].FormInfo.DbName + "' AND row = " + currentid;
										comm.ExecuteNonQuery();
										for(int i=0; i<nfi_dbnames.Count; i++)
										{
											comm.CommandText = "UPDATE " + nfi_dbnames[i] + " SET pid = " + finalid + " WHERE pform = " + s[0].FormInfo.ID + " AND pid = " + currentid;
											comm.ExecuteNonQuery();
										}									
										// Other pending groups for the same record and form are
										// moved to finalid as well, with beforeid, currentid and
										// finalid all set to it, so they don't compute their own
										// final ID.
										comm.CommandText = "UPDATE ssynchronization SET beforeid = " + finalid + ", currentid = " + finalid + ", finalid = " + finalid + " WHERE NOT groupid = " + dinfo.GroupID + " AND currentid = " + currentid + " AND link IN (SELECT id FROM slinks WHERE form = " + s[0].FormInfo.ID + ")";
										comm.ExecuteNonQuery();
										// Pending groups whose parent is this record get the new
										// parent ID.
										comm.CommandText = "UPDATE ssynchronization SET currentpid = " + finalid + " WHERE currentpform = " + s[0].FormInfo.ID + " AND currentpid = " + currentid;
										comm.ExecuteNonQuery();
										LogToFile("ID " + dinfo.ID(0) + ": " + "Final ID = " + finalid);
									}
									// After this commit finalid is no longer 0 for this group, so
									// a retry after a later failure skips the ID computation.
									comm.CommandText = "UPDATE ssynchronization SET currentid = " + finalid + ", finalid = " + finalid + " WHERE groupid = " + dinfo.GroupID;
									comm.ExecuteNonQuery();
									comm.Transaction.Commit();
									LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving final ID on local OK");
								}
								catch(Exception e)
								{
									comm.Transaction.Rollback();
									rl.Unlock();
									LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving final ID on local ERROR " + e.Message);
									LogToDatabase(s[0].FormInfo, currentid, "Reserving final ID on local ERROR " + e.Message);
									throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");
								}							
								rl.Unlock();
							}
							// Reserva o registo remoto
							bool reskinfo = false;
							// Only rows whose temp value is 0 get ReserveTemp; reskinfo just keeps
							// the start and OK log lines to one each.
							for(int i=0; i<s.Length; i++)
							{
								if(dinfo.Temp(i) == 0)
								{
									try
									{
										if(!reskinfo){LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving temp on remote");}
										reskinfo=true;
										s[i].ReserveTemp(dinfo, i, comm);
									}
									catch(Exception e)
									{
										x = s[i].URL;
										if(x.EndsWith("/")){x = x.Substring(0, x.Length-1);}
										LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving temp on remote (" + x + ") ERROR " + e.Message);
										LogToDatabase(s[0].FormInfo, currentid, "Reserving temp on remote (" + x + ") ERROR " + e.Message);
										throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");
									}
								}
							}
							if(reskinfo){LogToFile("ID " + dinfo.ID(0) + ": " + "Reserving temp on remote OK");}
							// Guarda os registos nos servidores remotos
							int newid2 = dinfo.ID2(0);
							int pid2 = dinfo.PID2(0);
							bool succ = true;
							for(int i=0; i<s.Length; i++)
							{
								if(!dinfo.Saved(i))
								{
									int bytes = Parser.ToInt32(dinfo.Row(i)["size"]);
									LogToFile("ID " + dinfo.ID(i) + ": " + "Sending data to remote" + (bytes == 0 ? "" : " (" + Files.Size(bytes) + ")"));
									try
									{
										conn.Close();
										s[i].SaveRow(finalid, currentPId, ref newid2, ref pid2, dinfo.Row(i), beforeid==0, user.Settings.RootPath, conn.Driver);
										conn.Open();
										// Marked saved row by row, so a retry resends only rows
										// that failed; a failing row doesn't stop the others, and
										// the group breaks after the loop.
										comm.CommandText = "UPDATE ssynchronization SET saved = 'True' WHERE id = " + dinfo.ID(i);
										comm.ExecuteNonQuery();
										// Pending child groups whose parent is finalid receive the
										// new id2.
										comm.CommandText = "UPDATE ssynchronization SET pid2 = " + newid2 + " WHERE currentpform = " + s[0].FormInfo.ID + " AND currentpid = " + finalid;
										comm.ExecuteNonQuery();
										DataSaver ds = new DataSaver(s[i].FormInfo.DbName, finalid, comm);
										ds.Add("id2", newid2);
										ds.Add("pid2", pid2);
										ds.Execute();
										LogToFile("ID " + dinfo.ID(i) + ": " + "Sending data to remote OK");
									}
									catch(Exception e)
									{
										x = s[i].URL;
										if(x.EndsWith("/")){x = x.Substring(0, x.Length-1);}
										LogToFile("ID " + dinfo.ID(i) + ": " + "Sending data to remote (" + x + ") ERROR " + e.Message + " " + e.StackTrace);
										LogToDatabase(s[0].FormInfo, finalid, "Sending data to remote (" + x + ") ERROR " + e.Message);
										succ = false;
									}
									if(conn.State != ConnectionState.Open) conn.Open();
								}
							}
							if(!succ) {throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");}						
							// ssynchronization_ids2
							comm.CommandText = "SELECT * FROM ssynchronization_ids2 WHERE form = " + s[0].FormInfo.ID + " AND finalid = " + finalid;
							DbDataReader r = comm.ExecuteReader();
							// A mapping is added only when SaveRow produced a nonzero id2 and none
							// exists yet for this form and finalid; the reader is closed before
							// comm runs another command.
							bool add = newid2 != 0 && !r.Read();
							r.Close();
							if(add)
							{
								DataSaver ds = new DataSaver("ssynchronization_ids2", 0, comm);
								ds.Add("form", s[0].FormInfo.ID);
								ds.Add("finalid", finalid);
								ds.Add("id2", newid2);
								ds.Execute();
							}
							// Vai verificar se algum novo valor mximo(+1) obrigatrio.
							// Se for o caso ir calcul-lo e defini-lo em todas as aplicaes
							DataTable ic = ColumnInfo.Get(s[0].FormInfo.ID, true, true, false, user, conn);
							int []maxvalues = new int[ic.Rows.Count];
							reskinfo = false;
							try
							{
								// For each column, MAX+1 is taken over all links, locally and
								// remotely, and the highest value is then written to every link.
								for(int i=0; i<ic.Rows.Count; i++)
								{
									ColumnInfo ci = new ColumnInfo((int)ic.Rows[i]["id"], false, conn);
									maxvalues[i] = 0;
									for(int j=0; j<s.Length; j++)
									{
										x = s[j].URL;
										for(int k=0; k<s[j].lcolumns.Rows.Count; k++)
										{
											int dtype = Parser.ToInt32(ci.Default_Type);
											// Only Integer columns with default type 7 or 10
											// count, and only on a first save (beforeid 0) or when
											// Default_UseEver is set.
											if(ci.ID == s[j].Column(k) && ci.Validation == "Integer"){
											if(dtype == 7 || dtype == 10){
												if(beforeid == 0 || ci.Default_UseEver)
												{
													LogToFile("ID " + dinfo.ID(0) + ": " + "Computing MAX+1");
													reskinfo=true;
													DataTable data = Data.Get("SELECT * FROM " + s[j].FormInfo.DbName +" WHERE id = " + finalid, conn);
													ColumnInfo ci1 = new ColumnInfo(ci.ExtendedMAX1, false, true, conn);
													int max = s[j].MaxID_Local(ci, finalid, currentPForm, currentPId, ci1, data, user, conn)+1;
													// Example: local max 41 gives 42 and remote max 44
													// gives 45, so maxvalues[i] ends as 45.
													if(max > maxvalues[i]){maxvalues[i] = max;}
													max = s[j].MaxID_Remote(s[j].LinkedColumn_DbName(k), finalid, currentPId, ci1, data, dtype)+1;
													if(max > maxvalues[i]){maxvalues[i] = max;}
												}}
											}
										}
									}
									// Zero means no matching column was computed, so nothing is
									// written for it.
									if(maxvalues[i] > 0)
									{
										for(int j=0; j<s.Length; j++)
										{
											x = s[j].URL;
											for(int k=0; k<s[j].lcolumns.Rows.Count; k++)
											{
												if(ci.ID == s[j].Column(k) && ci.Validation == "Integer"){
												if(Parser.ToInt32(ci.Default_Type) == 7 || Parser.ToInt32(ci.Default_Type) == 10){
													if(beforeid == 0 || ci.Default_UseEver)
													{
														s[j].SaveMax_Local(finalid, ci, maxvalues[i], user, conn);
														s[j].SaveMax_Remote(finalid, s[j].LinkedColumn_DbName(k), maxvalues[i]);
													}}
												}
											}
										}
									}
								}
								if(reskinfo) LogToFile("ID " + dinfo.ID(0) + ": " + "Computing MAX+1 OK");
							}
							catch(Exception e)
							{
								if(x.EndsWith("/")){x = x.Substring(0, x.Length-1);}
								LogToFile("ID " + dinfo.ID(0) + ": " + "Computing MAX+1 (" + x + ") ERROR " + e.Message);
								LogToDatabase(s[0].FormInfo, finalid, "Computing MAX+1 (" + x + ") ERROR " + e.Message);
								throw new Exception("ID " + dinfo.ID(0) + ": " + "BREAK");
							}
							finally{ic.Dispose(); ic=null;}
							// E-MAILS
							if(dinfo.FirstRow["emails"].ToString().Length != 0)
							{
								// Semicolon-separated e-mail IDs; a failed send is only logged and
								// does not stop the group.
								string []emails = dinfo.FirstRow["emails"].ToString().Split(';');
								for(int i=0; i<emails.Length; i++)
								{
									int emailid = Parser.ToInt32(emails[i]);
									string error = MailBuilder.Send(emailid, user, conn);
									if(error == null)
									{
										LogToFile("ID " + dinfo.ID(0) + ": " + "Sending e-mail ID " + emailid + " OK");
									}
									else
									{
										LogToFile("ID " + dinfo.ID(0) + ": " + "Sending e-mail ID " + emailid + " ERROR " + error);
									}
								}
							}
						}
						t.Dispose(); t=null;
					}
					// Remove do log
					comm.CommandText = "DELETE FROM ssynchronization WHERE groupid = " + dinfo.GroupID;
					// Reached only after every step succeeded or the local record was missing; any
					// BREAK leaves the group here to be retried.
					comm.ExecuteNonQuery();
					// Limpa os ficheiros temporrios
					for(int i=0; i<s.Length; i++)
					{
						// Deletes each row's zip, the same files checked before the reservation
						// step.
						Files.Delete(user.Settings.RootPath + "Synchro\\" + dinfo.ID(i) + ".zip");
					}
					// Write log e dispose
					LogToFile("ID " + dinfo.ID(0) + ": " + "OK");
					dinfo.Dispose();
				}
				catch(Exception e)
				{
					LogToFile(e.Message);
					// Waits 20 s or 120 s; the next query returns the lowest groupid, which may be
					// the same group again.
					Thread.Sleep(lockremote ? 20000 : 120000);
				}
				row = new DbRow(sql, conn);	
			}
			while(row.Read());
			// The pass lock is released only when no group remains.
			dlock.Unlock();
			conn.Close();
			conn.Dispose();
		}

		/// <summary>
		/// Records an error row in ssynchro under the app and form names joined by " - "; it
		/// reopens the connection because Execute closes it during remote sends.
		/// </summary>
		private void LogToDatabase(FormInfo fi, int id, string error)
		{
			if(conn.State != ConnectionState.Open) {conn.Open();}
			DbCommand comm = new DbCommand(conn);
			DataSaver ds = new DataSaver("ssynchro", 0, comm);
			ds.Add("date_", DateTime.Now);
			ds.Add("form", DravaTorDictionary.JoinTerms(" - ", fi.AppInfo.Name, fi.Name));
			ds.Add("recordid", id);
			ds.Add("error", error);
			ds.Execute();
			comm.Dispose();
		}

		private void LogToFile(string error)
		{
			// Up to three attempts, 10 s apart; if all three fail the message is dropped without
			// any error.
			for(int i=0; i<3; i++)
			{
				try
				{
					Files.WriteLine(user.Settings.RootPath + "Logs\\Synchro.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + error);
				}
				// Outro tipo estava a apanhar o ficheiro antes de ele ser fechado pela aplicao (!)
				catch
				{
					System.Threading.Thread.Sleep(10000);
					continue;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Holds one group's ssynchronization rows in id order; each accessor reads column values from
	/// row i.
	/// </summary>
	internal class DatasetInfo
	{
		private DataTable data;
		public int GroupID;

		public DatasetInfo(object group, DbConnection conn)
		{
			// GroupID is set inside the query expression; the cast needs a boxed int, and any
			// other type throws InvalidCastException.
			data = Data.Get("SELECT * FROM ssynchronization WHERE groupid = " + (GroupID = (int)group) + " ORDER BY id", conn);
		}

		public void Dispose()
		{
			data.Dispose(); data = null;
		}

		public int Count
		{
			get {return data.Rows.Count;}
		}

		public int ID(int i)
		{
			return Parser.ToInt32(data.Rows[i]["id"]);
		}

		public int Link(int i)
		{
			return Parser.ToInt32(data.Rows[i]["link"]);
		}

		public int Owner(int i)
		{
			return Parser.ToInt32(data.Rows[i]["owner"]);
		}

		public int Temp(int i)
		{
			return Parser.ToInt32(data.Rows[i]["temp"]);
		}

		public int ID2(int i)
		{
			return Parser.ToInt32(data.Rows[i]["id2"]);
		}
		
		public int PID2(int i)
		{
			return Parser.ToInt32(data.Rows[i]["pid2"]);
		}

		public bool Saved(int i)
		{
			return Parser.ToBool(data.Rows[i]["saved"]);
		}

		public DataRow FirstRow
		{
			// Expects the group to have at least one row.
			get {return data.Rows[0];}
		}

		public DataRow Row(int i)
		{
			return data.Rows[i];
		}		
	}
}
