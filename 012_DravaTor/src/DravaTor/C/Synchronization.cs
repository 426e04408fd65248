/*
 * Synchronizes one local form's records with a form on a linked remote server, reached through a
 * web service client. The constructor loads one link: server name, URL and password, local and
 * remote form, the column map in slinkedcolumns, and whether the same server also links the susers
 * table. The static save and delete entry points write local history, then queue one
 * ssynchronization row per link and stamp each queued row with the first queued row's id as its
 * group. For a save, the queued row gets a zip with an XML dataset of the changed mapped columns
 * plus copies of the attached files. Other methods push queued rows to the remote side, upload
 * zips in resumable chunks, and work out and store maximum column values on either side.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.IO;
using DravaTor;

namespace DravaTor.C
{
	internal class Synchronization
	{
		/// <summary>
		/// lpform stays 0 until LoadLpform sets it; ReserveRow, SaveRow and MaxID_Remote send it as
		/// the remote parent form.
		/// </summary>
		private int id, lserver, lform, lpform = 0;
		private string name, url = "", password = "", lform_dbname;
		public FormInfo FormInfo;
		public DataTable lcolumns;
		private bool synchronizeUsers;
		private WebServiceAuthentication ngwsa;
		private WebService ngws;
		public const int MinIndex = 1000000000;

		/// <summary>
		/// When conn is null, a connection is opened here and closed before the web service client
		/// is built; a caller's connection is left open.
		/// </summary>
		public Synchronization(int link, DbConnection conn)
		{
			bool dispose = conn == null;
			if (dispose)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}
			DbRow dr = new DbRow("SELECT slinks.id, slinkedservers.name AS name, slinks.lserver, slinkedservers.url AS url, slinkedservers.password AS password, slinks.form, slinks.lform, slinks.lformdbname FROM slinks INNER JOIN slinkedservers ON slinks.lserver = slinkedservers.id WHERE slinks.id = " + link, conn);
			if (dr.Read())
			{
				id = link;
				name = dr["name"].ToString();
				lserver = Parser.ToInt32(dr["lserver"]);
				url = dr["url"].ToString();
				password = dr["password"].ToString();
				lform = Parser.ToInt32(dr["lform"]);
				lform_dbname = dr["lformdbname"].ToString();
			}
			FormInfo = new FormInfo(Parser.ToInt32(dr["form"]), true, conn);
			lcolumns = Data.Get("SELECT * FROM slinkedcolumns WHERE link = " + link, conn);
			// When true, WriteSaveDataSet stores the record's userid as the queued row's owner;
			// otherwise it stores 0.
			synchronizeUsers = Data.ExecuteScalar2("SELECT COUNT(*) FROM slinks INNER JOIN stables ON slinks.form = stables.id WHERE slinks.lserver = " + lserver + " AND stables.dbname = 'susers'", conn) != 0;
			if (dispose)
			{
				conn.Close();
				conn.Dispose();
			}

			ngwsa = new WebServiceAuthentication();
			ngwsa.Password = password;
			// A timeout of -1 lets web service calls run without a time limit, which suits the
			// large zip uploads in SaveRow.
			ngws = new WebService(url != "" ? url : "http://synchro");
			ngws.WebServiceAuthenticationValue = ngwsa;
			ngws.Timeout = -1;
		}

		/// <summary>
		/// Releases only the column map; the web service objects are not disposed here.
		/// </summary>
		public void Dispose()
		{
			lcolumns.Dispose();
			lcolumns = null;
		}

		/// <summary>
		/// Looks up the remote form linked to the local parent form pform on the same server; a
		/// pform of 0 leaves lpform as it was.
		/// </summary>
		public void LoadLpform(int pform, DbConnection conn)
		{
			if (pform != 0) lpform = Data.ExecuteScalar2("SELECT lform FROM slinks WHERE lserver = " + lserver + " AND form = " + pform, conn);
		}

		public int ID
		{
			get
			{
				return id;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public int LinkedServer
		{
			get
			{
				return lserver;
			}
		}

		public string URL
		{
			get
			{
				return url;
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
		}

		public int LinkedForm
		{
			get
			{
				return lform;
			}
		}

		public string LinkedForm_DbName
		{
			get
			{
				return lform_dbname;
			}
		}

		/// <summary>
		/// i is a row position in lcolumns, from 0 to lcolumns.Rows.Count - 1; LinkedColumn and
		/// LinkedColumn_DbName read the same row.
		/// </summary>
		public int Column(int i)
		{
			return Parser.ToInt32(lcolumns.Rows[i]["columnid"]);
		}

		public int LinkedColumn(int i)
		{
			return Parser.ToInt32(lcolumns.Rows[i]["linkedcolumn"]);
		}

		public string LinkedColumn_DbName(int i)
		{
			return lcolumns.Rows[i]["linkedcolumn_dbname"].ToString();
		}

		/// <summary>
		/// Returns the id of the first queued dataset, or 0 if no link queued anything. Example:
		/// links 5 and 7 queue rows 40 and 41, so both get groupid 40 (row 40 points to itself) and
		/// 40 is returned; a link with no changes returns 0 and is skipped. History is treated as a
		/// new record when the history row's id is 0.
		/// </summary>
		public static int SaveHistoryAndSynchronize(string FormInfo_DbName, bool denyHistory, ArrayList links, int nBeforeID, int id, int pform, int pid, DataTable history, DataTable newdata, bool synchronizeAll, Script script, DbCommand cmd, User user, DbConnection conn2)
		{
			int oid = 0;
			if (!denyHistory) History.WriteSaveHistory(FormInfo_DbName, id, history, newdata, user.LoginName, Parser.ToInt32(history.Rows[0]["id"]) == 0, cmd);
			if (links != null)
				foreach (int link in links)
				{
					Synchronization synchro = new Synchronization(link, conn2);
					int group = synchro.WriteSaveDataSet(nBeforeID, id, pform, pid, history, newdata, synchronizeAll, script, cmd, user, conn2);
					if (group != 0)
					{
						if (oid == 0) oid = group;
						synchro.SaveGroup(group, oid, cmd);
					}
					synchro.Dispose();
					synchro = null;
				}
			return oid;
		}

		/// <summary>
		/// Same grouping as the save path, but every link queues a row, because WriteDeleteDataSet
		/// always inserts one.
		/// </summary>
		public static int SaveDeleteHistoryAndSynchronize(FormInfo fi, int id, ArrayList links, DataTable history, DbCommand cmd, User user, DbConnection conn2)
		{
			int oid = 0;
			if (!fi.DenyHistory) History.WriteDeleteHistory(fi.DbName, id, history, user.LoginName, cmd);
			if (links != null)
				foreach (int link in links)
				{
					Synchronization synchro = new Synchronization(link, conn2);
					int group = synchro.WriteDeleteDataSet(id, cmd, user);
					if (group != 0)
					{
						if (oid == 0) oid = group;
						synchro.SaveGroup(group, oid, cmd);
					}
					synchro.Dispose();
					synchro = null;
				}
			return oid;
		}

		/// <summary>
		/// Sets groupid on the existing ssynchronization row given by dataset.
		/// </summary>
		public void SaveGroup(int dataset, int group, DbCommand cmd)
		{
			DataSaver ds = new DataSaver("ssynchronization", dataset, cmd);
			ds.Add("groupid", group);
			ds.Execute();
		}

		/// <summary>
		/// Builds two one-row tables keyed by remote column names: temp (named stypes) holds each
		/// column's local control type, with "TextBox" for id, and temp2 (named after the remote
		/// table) holds the new values. A row is queued only if something changed, and then its id
		/// is returned; otherwise 0.
		/// </summary>
		public int WriteSaveDataSet(int nBeforeID, int id, int pform, int pid, DataTable history, DataTable newdata, bool synchronizeAll, Script script, DbCommand cmd, User user, DbConnection conn2)
		{
			DataTable temp = new DataTable("stypes");
			temp.Columns.Add("id");
			temp.Rows.Add(new object[] { "TextBox" });
			DataTable temp2 = new DataTable(LinkedForm_DbName);
			temp2.Columns.Add("id", typeof(int));
			temp2.Rows.Add(new object[] { id });
			DataRow r = newdata.Rows[0];
			DataRow r2 = history.Rows[0];
			string exp = user.Dictionary[838];
			bool checked1 = true;
			// The expression from user.Dictionary[838] is first evaluated for the whole link
			// (column -1). When it is false, every column is skipped, though a changed pid can
			// still queue a row.
			if (script != null) checked1 = ExpressionBuilder.Eval(exp, ExpressionBuilder.Get(this.id, -1, conn2), script, newdata, history, conn2);
			bool change = false;
			// A move to a different parent marks a change even when no mapped column changed.
			if (pid != Parser.ToInt32(r2["pid"])) change = true;
			StringBuilder atts = new StringBuilder();
			for (int i = 0; i < lcolumns.Rows.Count; i++)
			{
				ColumnInfo ci = new ColumnInfo(Column(i), false, conn2);
				// Mapped columns that no longer exist locally, or are not in newdata, are skipped.
				if (ci.ID != 0 && newdata.Columns.Contains(ci.DbName))
				{
					bool checked2 = checked1;
					if (script != null)
						if (checked2)
							checked2 = ExpressionBuilder.Eval(exp, ExpressionBuilder.Get(this.id, ci.ID, conn2), script, newdata, history, conn2);
					if (checked2)
					{
						if (synchronizeAll || History.Change(history, newdata, ci.DbName))
						{
							change = true;
							temp.Columns.Add(LinkedColumn_DbName(i));
							temp.Rows[0][LinkedColumn_DbName(i)] = ci.Type;
							temp2.Columns.Add(LinkedColumn_DbName(i), newdata.Columns[ci.DbName].DataType);
							temp2.Rows[0][LinkedColumn_DbName(i)] = r[ci.DbName];
							if (ci.Type == "RichTextBox")
								DravaTor.C.Controls.RichTextBox.GetFiles(r[ci.DbName].ToString(), atts);
							else if (NgType.IsAttachment(ci.Type))
							{
								int fileid = Parser.ToInt32(r[ci.DbName]);
								if (fileid != 0)
								{
									// atts collects file ids as a comma list, e.g. "12,15", later
									// used in an IN clause; a file id of 0 is not added.
									if (atts.Length != 0)
										atts.Append(",");
									atts.Append(fileid);
								}
							}
						}
					}
				}
			}
			int group = 0;
			if (change)
			{
				DataSet ds = new DataSet();
				ds.Tables.Add(temp);
				ds.Tables.Add(temp2);
				// With no files an empty table is still named sfiles, so the dataset always
				// carries three tables.
				DataTable temp3 = atts.Length == 0 ? new DataTable() : Data.Get("SELECT * FROM sfiles WHERE id IN (" + atts.ToString() + ")", conn2);
				temp3.TableName = "sfiles";
				ds.Tables.Add(temp3);
				ArrayList arraySave = new ArrayList();
				// arraySave[0] is the temp file created by GetTempFileName, [1] the XML, and [i +
				// 2] the copy of temp3 row i, named with the file id as the extension.
				arraySave.Add(Path.GetTempFileName());
				arraySave.Add(arraySave[0] + ".xml");
				ds.WriteXml(arraySave[1].ToString(), XmlWriteMode.WriteSchema);
				for (int i = 0; i < temp3.Rows.Count; i++)
				{
					int fileid = Parser.ToInt32(temp3.Rows[i]["id"]);
					arraySave.Add(arraySave[0] + "." + fileid);
					File.Copy(Attachment.FilePath(fileid, user.Settings.RootPath, temp3.Rows[i]["filename"].ToString()), arraySave[i + 2].ToString(), true);
				}
				string zipPath = Zip.ZipFiles(arraySave, true);
				// Id 0 inserts a new queue row; Execute returns its id, which names the zip moved
				// into RootPath\Synchro\.
				DataSaver di = new DataSaver("ssynchronization", 0, cmd);
				di.Add("link", this.id);
				di.Add("form", this.FormInfo.ID);
				di.Add("beforeid", nBeforeID);
				di.Add("currentid", id);
				di.Add("finalid", Parser.ToInt32(r2["id"]));
				di.Add("currentpform", pform);
				di.Add("currentpid", pid);
				di.Add("owner", synchronizeUsers ? Parser.ToInt32(r["userid"]) : 0);
				di.Add("userid", user.ID);
				di.Add("loginname", user.LoginName);
				di.Add("id2", r["id2"]);
				di.Add("pid2", r["pid2"]);
				di.Add("size", Files.Size(zipPath));
				group = di.Execute();
				File.Move(zipPath, user.Settings.RootPath + "Synchro\\" + group + ".zip");
				// The temp files are deleted only after the zip has been moved.
				foreach (string str in arraySave) File.Delete(str);
				temp3.Dispose();
				temp3 = null;
				foreach (DataTable temp4 in ds.Tables) temp4.Dispose();
				ds.Dispose();
				ds = null;
			}
			temp.Dispose();
			temp = null;
			temp2.Dispose();
			temp2 = null;
			return group;
		}

		/// <summary>
		/// A delete queues a row with finalid -1 and no zip file.
		/// </summary>
		public int WriteDeleteDataSet(int id, DbCommand cmd, User user)
		{
			DataSaver ds = new DataSaver("ssynchronization", 0, cmd);
			ds.Add("link", this.id);
			ds.Add("form", this.FormInfo.ID);
			ds.Add("currentid", id);
			ds.Add("finalid", -1);
			ds.Add("userid", user.ID);
			return ds.Execute();
		}

		public void DeleteRow(int id, DataRow dataset)
		{
			ngws.DeleteRow(LinkedForm_DbName, id, dataset["loginname"].ToString());
		}

		public int MaxID_Local(DbConnection conn)
		{
			return Data.ExecuteScalar2("SELECT MAX(id) FROM " + this.FormInfo.DbName, conn);
		}

		/// <summary>
		/// Finds the largest value of ci in this form, leaving out row id and values above
		/// MinIndex. Type 7 defaults limit the search to the same pform and pid, and exmax1 adds an
		/// equality filter on that column's value in data.
		/// </summary>
		public int MaxID_Local(ColumnInfo ci, int id, int pform, int pid, ColumnInfo exmax1, DataTable data, User user, DbConnection conn)
		{
			DbCommand dc = new DbCommand("SELECT MAX(" + ci.DbName + ") FROM " + this.FormInfo.DbName + " WHERE NOT id = " + id + " AND " + ci.DbName + " <= " + Synchronization.MinIndex + (Parser.ToInt32(ci.Default_Type) == 7 ? " AND pform = " + pform + " AND pid = " + pid : ""), conn);
			if (exmax1.ID != 0)
			{
				dc.CommandText += " AND " + exmax1.DbName + " = @exmax1_Value";
				dc.AddParameter("@exmax1_Value", data.Rows[0][exmax1.DbName]);
			}
			int max = dc.ExecuteScalar2();
			dc.Dispose();
			LexicalAnalyzer la = new LexicalAnalyzer(user.Language);
			try
			{
				string exp = ci.MinIndex;
				// ci.MinIndex is evaluated against data and spaces are removed, so "1 000" becomes
				// 1000 and a max of 12 is raised to 1000. Any evaluation failure leaves max
				// unchanged.
				StringAnalyzer.Eval(ref exp, data, (DataTable)null, (ExtendedViewFieldInfo)null, (ExtendedColumnInfo)null, (Script)null, false, false, user, conn);
				int mi = la.ToInt32(exp.Replace(" ", ""));
				if (max < mi) max = mi;
			}
			catch
			{
			}
			return max;
		}

		public int MaxID_Remote()
		{
			return ngws.MaxID(lform_dbname);
		}

		/// <summary>
		/// Type 7 sends lpform and pid as the parent scope; other types send -1 for both. exmax1's
		/// name and value are sent only when it is set, with DBNull sent as null.
		/// </summary>
		public int MaxID_Remote(string column, int id, int pid, ColumnInfo exmax1, DataTable data, int type)
		{
			bool pos = type == 7;
			return ngws.MaxID2(lform_dbname, column, id, pos ? lpform : -1, pos ? pid : -1, exmax1.ID == 0 ? null : exmax1.DbName, exmax1.ID == 0 ? null : data.Rows[0][exmax1.DbName] == DBNull.Value ? null : data.Rows[0][exmax1.DbName]);
		}

		public void ReserveRow(DatasetInfo di, int i, int id, int pid)
		{
			ngws.ReserveRow(LinkedForm_DbName, id, lpform, pid);
		}

		/// <summary>
		/// The remote temp slot id is written both to the in-memory row and to the ssynchronization
		/// row.
		/// </summary>
		public void ReserveTemp(DatasetInfo di, int i, DbCommand cmd)
		{
			DataSaver ds = new DataSaver("ssynchronization", di.ID(i), cmd);
			ds.Add("temp", di.Row(i)["temp"] = ngws.ReserveTemp());
			ds.Execute();
		}

		public void SaveRow(int id, int pid, ref int id2, ref int pid2, DataRow dataset, bool created, string path, DbDriver driver)
		{
			// The zip is uploaded only when the row cannot be saved without it.
			if (!ngws.SaveRow_withoutFile(id, lpform, pid, Parser.ToInt32(dataset["owner"]), ref id2, ref pid2, (int)dataset["id"], Parser.ToInt32(dataset["size"]), dataset["loginname"].ToString(), created))
			{
				int temp = Parser.ToInt32(dataset["temp"]);
				int index;
				FileStream stream = new FileStream(path + "Synchro\\" + dataset["id"] + ".zip", FileMode.Open, FileAccess.Read);
				Exception exc = null;
				try
				{
					// Each pass asks the remote side how many bytes it already holds and resumes
					// from there. Example: with a 10000-byte zip and 8192 bytes stored, 1808 bytes
					// are sent. If the remote holds more than the file's length, the temp is
					// cleared and the upload starts again from 0.
					byte[] buffer = new byte[stream.Length < 4096 ? stream.Length : 4096];
					do
					{
						index = ngws.TempSize(temp);
						if (index > stream.Length)
						{
							ngws.DeleteTemp(temp);
							index = 0;
						}
						if (index == stream.Length)
							break;
						stream.Seek(index, SeekOrigin.Begin);
						ngws.WriteTemp(temp, buffer, stream.Read(buffer, 0, (int)(stream.Length - index > 4096 ? 4096 : stream.Length - index)));
					}
					while (index < stream.Length);
				}
				catch (Exception e)
				{
					exc = e;
				}
				finally
				{
					stream.Close();
				}
				// The error is rethrown only after the stream is closed.
				if (exc != null) throw exc;
				ngws.SaveRow(id, lpform, pid, Parser.ToInt32(dataset["owner"]), ref id2, ref pid2, temp, dataset["loginname"].ToString(), created);
			}
		}

		public void SaveMax_Local(int id, ColumnInfo ci, int max, User user, DbConnection conn)
		{
			// The new max is written to the live row and to its history rows, whose changedid
			// points to the live row.
			Data.ExecuteScalar("UPDATE " + this.FormInfo.DbName + " SET " + ci.DbName + " = " + max + " WHERE id = " + id, conn);
			Data.ExecuteScalar("UPDATE " + this.FormInfo.DbName + "_history SET " + ci.DbName + " = " + max + " WHERE changedid = " + id, conn);
			Export ex = new Export(FormInfo.ID, Export.Type.Form, user, conn);
			// When the form has an export, the updated row is re-read and exported again.
			if (ex.ID != 0)
			{
				DataTable temp = Data.Get("SELECT * FROM " + FormInfo.DbName + " WHERE id = " + id, conn);
				if (temp.Rows.Count != 0) ex.Save(ci, temp, conn);
				temp.Dispose();
				temp = null;
			}
			ex.Dispose();
			ex = null;
		}

		public void SaveMax_Remote(int id, string dbname, int max)
		{
			ngws.SaveMax(LinkedForm_DbName, dbname, id, max);
		}
	}
}
