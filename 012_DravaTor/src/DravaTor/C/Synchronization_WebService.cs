/*
 * Applies synchronization packages to the local database: it reserves row ids, saves one row with
 * its attachments, sets a single column value, deletes rows, and rebuilds a form's column
 * definitions, conditions, scripts, queries and e-mail builders from a zipped XML dataset. Each
 * public method opens its own connection from Conn.ConnectionString. The methods that write inside
 * a transaction roll back on any exception and pass it to cmd.ThrowException. Export updates run
 * on a second connection, udbc, outside that transaction. SynchronizeForm records each
 * source-to-local column id pair in the slinkedcolumns table, and the private tColumn, tTable,
 * SaveQuery and SaveEmail helpers use those pairs to rewrite copied references.
 */
using System;
using System.Web;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DravaTor;

namespace DravaTor.C
{
	internal class Synchronization_WebService
	{
		#region TEMP PATH
		/// <summary>
		/// Joins RootPath directly with "Synchro\Temp\", so RootPath must end with a separator. For
		/// example, temp 5 gives "&lt;RootPath&gt;Synchro\Temp\5.dat".
		/// </summary>
		public static string TempPath(int temp)
		{
			return System.Config.RootPath+"Synchro\\Temp\\"+temp+".dat";
		}
		#endregion

		#region RESERVE ROW
		/// <summary>
		/// Creates a placeholder row with the given id when none exists, holding only pform/pid and
		/// zeroed id2/pid2. If a row with that id is already there, it throws instead.
		/// </summary>
		public static void ReserveRow(string dbname, int id, int pform, int pid)
		{
			DbConnection dbc = new DbConnection(Conn.ConnectionString);
			dbc.Open();
			FormInfo form = new FormInfo(dbname, dbc);
			DbCommand dbcmd = new DbCommand("SELECT id FROM "+form.DbName+" WHERE id = "+(id), dbc);
			DbDataReader dbr = dbcmd.ExecuteReader();
			// exists is true when the SELECT returns at least one row for this id.
			bool exists = dbr.Read();		
			// The reader is closed before dbcmd and its connection are reused by DataSaver for the
			// insert.
			dbr.Close();
			
			if(!exists)
			{
				DataSaver data = new DataSaver(form.DbName, id, true, dbcmd);
				data.Add("pform", pform);
				data.Add("pid", pid);

				// Zero id2/pid2 count as "not set": SaveRow overwrites these columns only when it
				// is given non-zero values.
				data.Add("id2", 0);
				data.Add("pid2", 0);

				data.Execute();
			}

			// The command and connection are released before the duplicate check throws, so a
			// rejected reservation does not leave the connection open.
			dbcmd.Dispose();dbcmd = null;
			dbc.Close();
			dbc.Dispose();dbc = null;
			
			if(exists)
				throw new Exception("The ID "+id+" is already reserved!");
		}
		#endregion	

		#region SAVE ROW
		/// <summary>
		/// Unpacks the zipped package at path. The method expects temp[0] to be the base name of
		/// the attachment files and temp[1] the XML with its schema. It writes the incoming values
		/// into row id of the form named by the columns table, and returns the row's final id2/pid2
		/// through the ref parameters.
		/// </summary>
		public static void SaveRow(int id, int pform, int pid, int owner, ref int id2, ref int pid2, string path, string user, bool created)
		{
			// UnzipFile works on a temporary copy; the file at path itself is deleted only after a
			// completed save.
			string ptempxml = System.IO.Path.GetTempFileName();
			string root = System.Config.RootPath;
			System.IO.File.Copy(path, ptempxml, true);
			ArrayList temp = Zip.UnzipFile(ptempxml, true);
			System.IO.File.Delete(ptempxml);
			// From here on ptempxml is the first unpacked path. Attachment files are read as
			// ptempxml + "." + attachment id.
			ptempxml = temp[0].ToString();
			
			DataSet ds = new DataSet();
			ds.ReadXml(temp[1].ToString(), XmlReadMode.ReadSchema);

			// Per the code below, cpdata row 0 supplies each column's control type, and cpcolumns
			// row 0 supplies the values. The form is looked up by cpcolumns.TableName.
			DataTable cpdata = ds.Tables[0]; // copy data
			DataTable cpcolumns = ds.Tables[1]; // copy columns
			DataTable cpattachment = ds.Tables[2]; // copy attachments
			Hashtable attachmentids = new Hashtable();
			// Lookup built from the attachment table; rtbImport uses it to rewrite rich-text
			// content.
			Hashtable attachmenthash = Data.Hashtable(cpattachment);

			DbConnection dbc = new DbConnection(Conn.ConnectionString);
			dbc.Open();
			
			DbConnection udbc = new DbConnection(Conn.ConnectionString);
			udbc.Open();

			FormInfo form = new FormInfo(cpcolumns.TableName, dbc);
			Export exp = new Export(form.ID, Export.Type.Form, new User(0, Settings.Get(), true, dbc), dbc);

			// When the row does not exist locally, a blank row is added so the assignments below
			// still have a row 0 to write into.
			DataTable table = Data.Get("SELECT * FROM "+form.DbName+" WHERE id = "+id, dbc);
			if(table.Rows.Count == 0)
				table.Rows.Add(table.NewRow());

			// Despite its name, oldtable is the copy that receives the incoming values and is
			// saved. table keeps the values as read from the database, and both are passed to
			// export and history as the before/after pair.
			DataTable oldtable = table.Copy();
			DataRow row = oldtable.Rows[0];

			// pform/pid are always overwritten. owner, id2 and pid2 are applied only when
			// non-zero, so a zero keeps the stored value.
			row["pform"] = pform; row["pid"] = pid;
			if(owner != 0) row["userid"] = owner;
			if(id2 != 0) row["id2"] = id2;
			if(pid2 != 0) row["pid2"] = pid2;

			// newtable receives the raw incoming values, before attachment references are
			// remapped.
			DataTable newtable = table.Copy();
			DbCommand cmd = new DbCommand(dbc);
			// Only dbc carries the transaction. The export write on udbc is not rolled back if a
			// later step fails.
			cmd.Transaction = dbc.BeginTransaction();
			try
			{
				//attachments part
				for(int i = 0; i < cpattachment.Rows.Count; i++)
				{			
					// Each attachment is stored locally, and attachmentids maps its source id to
					// the value Attachment.Add returns. A repeated source id makes Hashtable.Add
					// throw, which rolls back the whole save.
					attachmentids.Add(cpattachment.Rows[i]["id"], DravaTor.C.Attachment.Add(cpattachment.Rows[i]["filename"].ToString(), ptempxml+"."+cpattachment.Rows[i]["id"], root, cmd));
				}

				//columns part
				for(int i = 1; i < cpcolumns.Columns.Count; i++)
				{
					// Column 0 of cpcolumns is skipped, and columns the local table lacks are
					// ignored.
					string column = cpcolumns.Columns[i].ColumnName;
					string type = cpdata.Rows[0][column].ToString();
					object value = cpcolumns.Rows[0][i];

					if(table.Columns.Contains(column))
					{
						// The empty catch confines a failing conversion or remap to its own
						// column. That column keeps its database value and the rest of the row is
						// still saved.
						try
						{
							newtable.Rows[0][column] = value;

							// Rich text is rewritten so embedded attachment references point at
							// the new local attachments. Attachment-type values are translated
							// from source to local ids through attachmentids.
							if(type == "RichTextBox")
								value = Import.rtbImport(value, attachmenthash, attachmentids, false);
							else if(NgType.IsAttachment(type))
								value = Import.tID(value, attachmentids, true);
								
							row[column] = value;
						}
						catch
						{
						}
					}
				}

				//export updating part
				if(exp.ID != 0)
					exp.Save(table, oldtable, udbc);

				//data part
				DataSaver data = new DataSaver(form.DbName, id, true, cmd);
				// The whole modified row is written back under the same id.
				data.Add(oldtable.Rows[0]);
				data.Execute();

				cmd.Transaction.Commit();
			}
			catch(Exception ex)
			{
				// On failure the unpacked files are removed, and both connections are handed to
				// ThrowException.
				cmd.Transaction.Rollback();

				foreach(string path2 in temp)
					System.IO.File.Delete(path2);

				cmd.ThrowException(ex, dbc, udbc);
			}
			
			// History is written after the commit and outside the try, so a history failure cannot
			// undo the saved row.
			if(!form.DenyHistory)
				History.WriteSaveHistory(form.DbName, id, table, oldtable, user, created, cmd);

			cmd.Dispose();	

			dbc.Close();
			dbc.Dispose();

			udbc.Close();
			udbc.Dispose();

			// The original upload and every unpacked file are deleted once the save has gone
			// through.
			System.IO.File.Delete(path);
			foreach(string path2 in temp)
				System.IO.File.Delete(path2);

			// The caller gets back the row's id2/pid2, which are the stored values whenever zeros
			// were passed in.
			id2 = Parser.ToInt32(row["id2"]);
			pid2 = Parser.ToInt32(row["pid2"]);

			foreach(DataTable dt in ds.Tables)
				dt.Dispose();
			ds.Dispose();ds = null;

			exp.Dispose();exp = null;
			table.Dispose();table = null;
			oldtable.Dispose();oldtable = null;
			newtable.Dispose();newtable = null;
		}
		#endregion

		#region SAVE MAX
		/// <summary>
		/// Sets one column, resolved by name through ColumnInfo, to max on row id. It also rewrites
		/// that column in every history row whose changedid is id. Nothing is done when the row is
		/// missing or the column is unknown (cinfo.ID == 0).
		/// </summary>
		public static void SaveMax(string dbname, string column, int id, int max)
		{
			DbConnection dbc = new DbConnection(Conn.ConnectionString);
			dbc.Open();

			DbConnection udbc = new DbConnection(Conn.ConnectionString);
			udbc.Open();
			
			FormInfo form = new FormInfo(dbname, dbc);
			Export exp = new Export(form.ID, Export.Type.Form, new User(0, Settings.Get(), true, dbc), dbc);

			DataTable table = Data.Get("SELECT * FROM "+form.DbName+" WHERE id = "+id, dbc);

			if(table.Rows.Count != 0)
			{	
				ColumnInfo cinfo = new ColumnInfo(column, form.ID, false, dbc);
				if(cinfo.ID != 0)
				{
					// The row read from the database is changed in memory, then saved in full by
					// DataSaver inside the transaction.
					table.Rows[0][cinfo.DbName] = max;

					//saver part
					DbCommand cmd = new DbCommand(dbc);
					cmd.Transaction = dbc.BeginTransaction();
					try
					{
						//export updating part
						if(exp.ID != 0)
							exp.Save(cinfo, table, udbc);

						//saver part
						DataSaver data = new DataSaver(form.DbName, id, cmd);
						data.Add(table.Rows[0]);
						data.Execute();

						// For example, a column stored as cnt with max 42 produces "UPDATE
						// <form>_history SET cnt = 42 WHERE changedid = <id>". This keeps earlier
						// history entries consistent with the new value.
						cmd.CommandText = "UPDATE "+form.DbName+"_history SET "+cinfo.DbName+" = "+max+" WHERE changedid = "+id;
						cmd.ExecuteNonQuery();
						cmd.Transaction.Commit();
					}
					catch(Exception ex)
					{
						cmd.Transaction.Rollback();
						cmd.ThrowException(ex, dbc, udbc);
					}
					cmd.Dispose();
				}
			}

			exp.Dispose();exp = null;
			table.Dispose();table = null;
			
			dbc.Close();
			dbc.Dispose();

			udbc.Close();
			udbc.Dispose();
		}
		#endregion

		#region DELETE
		/// <summary>
		/// Deletes row id from the form's table. It tells the export its id2 first and, unless
		/// history is denied, records the deleted values. A missing row makes the call a no-op.
		/// </summary>
		public static void DeleteRow(string dbname, int id, string user)
		{
			DbConnection dbc = new DbConnection(Conn.ConnectionString);
			dbc.Open();
			
			FormInfo form = new FormInfo(dbname, dbc);
			Export exp = new Export(form.ID, Export.Type.Form, new User(0, Settings.Get(), true, dbc), dbc);
			DataTable table = Data.Get("SELECT * FROM "+form.DbName+" WHERE id = "+id, dbc);
			
			if(table.Rows.Count != 0)
			{
				DbCommand cmd = new DbCommand(dbc);
				cmd.Transaction = dbc.BeginTransaction();
				try
				{
					//export updating part
					if(exp.ID != 0)
						exp.Delete(Parser.ToInt32(table.Rows[0]["id2"]));

					//delete part
					cmd.CommandText = "DELETE FROM "+form.DbName+" WHERE id = "+id;
					cmd.ExecuteNonQuery();

					//history writing
					if(!form.DenyHistory)
						History.WriteDeleteHistory(form.DbName, id, table, user, cmd);
					cmd.Transaction.Commit();
				}
				catch(Exception ex)
				{
					cmd.Transaction.Rollback();
					cmd.ThrowException(ex, dbc);
				}
				cmd.Dispose();
			}

			exp.Dispose();exp = null;
			table.Dispose();table = null;

			dbc.Close();
			dbc.Dispose();
		}
		#endregion

		#region DATA
		#region C
		/// <summary>
		/// Returns DBNull when the row's table has no such column. This lets rows be copied into
		/// target schemas with extra columns without throwing.
		/// </summary>
		public static object c(DataRow row, string dbname)
		{
			if(row.Table.Columns.Contains(dbname))
				return row[dbname];
			return DBNull.Value;
		}

		public static object c(DataView data, int i, string dbname)
		{
			if(data.Table.Columns.Contains(dbname))
				return data[i][dbname];
			return DBNull.Value;
		}
		#endregion

		#region TCOLUMN
		/// <summary>
		/// Maps a source column id to the local one through lcolumns (columnid → linkedcolumn).
		/// Values up to 2, including 0, pass through unchanged, and an id with no pair gives 0. For
		/// example, a value of 57 with a pair (57, 12) yields 12, while 2 stays 2.
		/// </summary>
		private static int tColumn(DataRow row, string dbname, DataTable lcolumns)
		{
			int columnid = Parser.ToInt32(c(row, dbname));
			if(columnid <= 2)
				return columnid;
			foreach(DataRow lr in lcolumns.Rows)
			{
				// The casts require int-typed columnid/linkedcolumn cells. Rows added by
				// SynchronizeForm store the source id first and the new local id second, matching
				// these names.
				if((int)lr["columnid"] == columnid)
					return (int)lr["linkedcolumn"];
			}
			return 0;
		}

		private static int tColumn(DataView data, int index, string dbname, DataTable lcolumns)
		{
			int columnid = Parser.ToInt32(c(data, index, dbname));
			if(columnid <= 2)
				return columnid;
			foreach(DataRow lr in lcolumns.Rows)
			{
				if((int)lr["columnid"] == columnid)
					return (int)lr["linkedcolumn"];
			}
			return 0;
		}
		#endregion

		#region TTABLE
		/// <summary>
		/// Maps a source form id to the local form id through lcolumns (form → lform). Ids up to 2
		/// pass through, the first matching row wins, and an unmapped form gives 0.
		/// </summary>
		private static int tTable(object o, DataTable lcolumns)
		{
			int id = Parser.ToInt32(o);
			if(id <= 2)
				return id;
			foreach(DataRow lr in lcolumns.Rows)
			{
				if((int)lr["form"] == id)
					return (int)lr["lform"];
			}
			return 0;
		}
		#endregion

		#region QUERY
		/// <summary>
		/// Copies a query and its column, condition, join, header and color rows into the local
		/// tables and returns the new query id. It returns 0 when o is 0, the query is not in the
		/// package, or its form cannot be mapped. Each call inserts fresh rows, so a query
		/// referenced from two places is copied twice.
		/// </summary>
		private static int SaveQuery(object o, DataSet ds, Hashtable querybuilder_hash, DataView source, DataTable lcolumns, DbStructure dbs, DbCommand cmd)
		{
			int id = Parser.ToInt32(o);
			if(id == 0)
				return 0;

			DataRow row = Data.DataRow(querybuilder_hash, id);
			if(row == null)
				return 0;

			int form = tTable(row["form"], lcolumns);
			if(form == 0)
				return 0;

			// New DataView objects are created here instead of using DefaultView, so the recursive
			// calls made for inquery do not overwrite this call's row filters.
			DataView squerybuilder_columns = new DataView(ds.Tables["squerybuilder_columns"]);
			squerybuilder_columns.RowFilter = "query = "+id;

			DataView squerybuilder_conditions = new DataView(ds.Tables["squerybuilder_conditions"]);
			DbForm squerybuilder_conditions_struct = dbs.Form("squerybuilder_conditions");

			DataView squerybuilder_joins = new DataView(ds.Tables["squerybuilder_joins"]);
			squerybuilder_joins.RowFilter = "query = "+id;

			DataView squerybuilder_headers = new DataView(ds.Tables["squerybuilder_headers"]);
			squerybuilder_headers.RowFilter = "query = "+id;

			DataView squerybuilder_colors = new DataView(ds.Tables["squerybuilder_colors"]);
			squerybuilder_colors.RowFilter = "query = "+id;

			DataSaver data;
			
			//squerybuilder
			DbForm squerybuilder_struct = dbs.Form("squerybuilder");
			// Id 0 makes DataSaver add a new row, and Execute's return value becomes the parent
			// key for every child row below.
			data = new DataSaver(squerybuilder_struct.Name, 0, cmd);
			foreach(DbColumn sc in squerybuilder_struct.Columns)
			{
				switch(sc.Name)
				{
					case "form":
						data.Add(sc.Name, form);
						break;
					case "form2":
						data.Add(sc.Name, tTable(c(row, sc.Name), lcolumns));
						break;
					case "columnid":
					case "sortcolumn":
					case "colorcolumn":
					case "datecolumn":
					case "joincolumn":
					case "joincolumn2":
						data.Add(sc.Name, tColumn(row, sc.Name, lcolumns));
						break;
					default:
						data.Add(sc.Name, c(row, sc.Name));
						break;
				}
			}
			// id now holds the new local query id. The source id stays in o, which is why the
			// child filters below use o.
			id = data.Execute();

			//squerybuilder_columns
			squerybuilder_struct = dbs.Form("squerybuilder_columns");
			for(int i = 0; i < squerybuilder_columns.Count; i++)
			{
				data = new DataSaver(squerybuilder_struct.Name, 0, cmd);
				foreach(DbColumn sc in squerybuilder_struct.Columns)
				{
					switch(sc.Name)
					{
						case "query":
							data.Add(sc.Name, id);
							break;
						case "columnid":
							data.Add(sc.Name, tColumn(squerybuilder_columns, i, sc.Name, lcolumns));
							break;
						default:
							data.Add(sc.Name, c(squerybuilder_columns, i, sc.Name));
							break;
					}
				}
				int columnid = data.Execute();

				// Conditions are tied to the source query column they belong to, then reinserted
				// pointing at the new column id returned just above.
				squerybuilder_conditions.RowFilter = "query = "+o+" AND conditioncolumn = "+squerybuilder_columns[i]["id"];
				for(int ii = 0; ii < squerybuilder_conditions.Count; ii++)
				{
					data = new DataSaver("squerybuilder_conditions", 0, cmd);
					foreach(DbColumn sc in squerybuilder_conditions_struct.Columns)
					{
						switch(sc.Name)
						{
							case "query":
								data.Add(sc.Name, id);
								break;
							case "inquery":
								// A nested query is copied first by recursion, and its new id is
								// stored in place of the source id.
								data.Add(sc.Name, SaveQuery(c(squerybuilder_conditions, ii, sc.Name), ds, querybuilder_hash, source, lcolumns, dbs, cmd));
								break;
							case "conditioncolumn":
								data.Add(sc.Name, columnid);
								break;
							case "columnid":
							case "comparecolumn":
								data.Add(sc.Name, tColumn(squerybuilder_conditions, ii, sc.Name, lcolumns));
								break;
							default:
								data.Add(sc.Name, c(squerybuilder_conditions, ii, sc.Name));
								break;
						}
					}
					data.Execute();
				}
			}
			
			//squerybuilder_conditions - conditioncolumn = 0
			squerybuilder_conditions.RowFilter = "query = "+o+" AND conditioncolumn = 0";
			for(int i = 0; i < squerybuilder_conditions.Count; i++)
			{
				data = new DataSaver("squerybuilder_conditions", 0, cmd);
				foreach(DbColumn sc in squerybuilder_conditions_struct.Columns)
				{
					switch(sc.Name)
					{
						case "query":
							data.Add(sc.Name, id);
							break;
						case "inquery":
							data.Add(sc.Name, SaveQuery(c(squerybuilder_conditions, i, sc.Name), ds, querybuilder_hash, source, lcolumns, dbs, cmd));
							break;
						case "conditioncolumn":
							data.Add(sc.Name, 0);
							break;
						case "columnid":
						case "comparecolumn":
							data.Add(sc.Name, tColumn(squerybuilder_conditions, i, sc.Name, lcolumns));
							break;
						default:
							data.Add(sc.Name, c(squerybuilder_conditions, i, sc.Name));
							break;
					}
				}
				data.Execute();
			}
			
			//squerybuilder_joins
			squerybuilder_struct = dbs.Form("squerybuilder_joins");
			for(int i = 0; i < squerybuilder_joins.Count; i++)
			{
				data = new DataSaver(squerybuilder_struct.Name, 0, cmd);
				foreach(DbColumn sc in squerybuilder_struct.Columns)
				{
					switch(sc.Name)
					{
						case "query":
							data.Add(sc.Name, id);
							break;
						case "form":
							// Joined forms are remapped; a form without a pair is stored as 0.
							data.Add(sc.Name, tTable(c(squerybuilder_joins, i, sc.Name), lcolumns));
							break;
						case "c1":
						case "c1_2":
						case "c2":
						case "c2_2":
							data.Add(sc.Name, tColumn(squerybuilder_joins, i, sc.Name, lcolumns));
							break;
						default:
							data.Add(sc.Name, c(squerybuilder_joins, i, sc.Name));
							break;
					}
				}
				data.Execute();
			}

			//squerybuilder_headers
			squerybuilder_struct = dbs.Form("squerybuilder_headers");
			for(int i = 0; i < squerybuilder_headers.Count; i++)
			{
				data = new DataSaver(squerybuilder_struct.Name, 0, cmd);
				foreach(DbColumn sc in squerybuilder_struct.Columns)
				{
					switch(sc.Name)
					{
						case "query":
							data.Add(sc.Name, id);
							break;
						default:
							data.Add(sc.Name, c(squerybuilder_headers, i, sc.Name));
							break;
					}
				}
				data.Execute();
			}

			//squerybuilder_colors
			squerybuilder_struct = dbs.Form("squerybuilder_colors");
			for(int i = 0; i < squerybuilder_colors.Count; i++)
			{
				data = new DataSaver(squerybuilder_struct.Name, 0, cmd);
				foreach(DbColumn sc in squerybuilder_struct.Columns)
				{
					switch(sc.Name)
					{
						case "query":
							data.Add(sc.Name, id);
							break;
						default:
							data.Add(sc.Name, c(squerybuilder_colors, i, sc.Name));
							break;
					}
				}
				data.Execute();
			}

			return id;
		}
		#endregion

		#region EMAIL
		/// <summary>
		/// Copies an e-mail builder row and its semailcolumns rows, remapping col1–col4 and
		/// columnid through lcolumns, and returns the new local id. It returns 0 when the id is 0
		/// or the builder is not in the package.
		/// </summary>
		private static int SaveEmail(object oID, DataSet ds, Hashtable emailbuilder_hash, DataView source, DataTable lcolumns, DbStructure dbs, DbCommand cmd)
		{
			int id = Parser.ToInt32(oID);
			if(id == 0)
				return 0;

			DataRow row = Data.DataRow(emailbuilder_hash, id);
			if(row == null)
				return 0;

			// Unlike SaveQuery, this uses the table's DefaultView; the method does not recurse, so
			// the filter is not shared across nested calls.
			DataView semailcolumns = ds.Tables["semailcolumns"].DefaultView;
			semailcolumns.RowFilter = "email = "+id;

			//semailbuilder
			DbForm table = dbs.Form("semailbuilder");
			DataSaver data = new DataSaver(table.Name, 0, cmd);
			foreach(DbColumn sc in table.Columns)
			{
				switch(sc.Name)
				{
					case "col1":
					case "col2":
					case "col3":
					case "col4":
						data.Add(sc.Name, tColumn(row, sc.Name, lcolumns));
						break;
					default:
						data.Add(sc.Name, c(row, sc.Name));
						break;
				}
			}
			id = data.Execute();

			//semailcolumns
			table = dbs.Form("semailcolumns");
			for(int i = 0; i < semailcolumns.Count; i++)
			{
				data = new DataSaver(table.Name, 0, cmd);
				foreach(DbColumn sc in table.Columns)
				{
					switch(sc.Name)
					{
						case "email":
							// Child rows are keyed to the new builder id, which was reassigned by
							// the Execute above.
							data.Add(sc.Name, id);
							break;
						case "columnid":
							data.Add(sc.Name, tColumn(semailcolumns, i, sc.Name, lcolumns));
							break;
						default:
							data.Add(sc.Name, c(semailcolumns, i, sc.Name));
							break;
					}
				}
				data.Execute();
			}

			return id;
		}
		#endregion

		#region MAIN SYNCHRO
		/// <summary>
		/// buffer is the zipped package; form is the source form id inside it, and lform is the
		/// local form to update. Columns without a pair are created first, then every copied
		/// column's settings, conditions and the form's scripts are rewritten, all in one
		/// transaction.
		/// </summary>
		public static void SynchronizeForm(byte[] buffer, int form, int lform)
		{
			//Creating base objects
			User user = new User();
			// user supplies the language used to translate source column names into new database
			// column names.
			user.Language = Sys.Language;
			DbConnection dbc = new DbConnection(Conn.ConnectionString);
			dbc.Open();
			DbStructure dbs = new DbStructure(DbStructure.A(), dbc);
			FormInfo f = new FormInfo(lform, dbc);
			MultipleDataSaver multiple_data = new MultipleDataSaver();
			DataSaver data;
			string dbname = null;

			//Getting XML and uncompressing it
			string ptempxml = System.IO.Path.GetTempFileName();
			string root = System.Config.RootPath;
			
			FileStream fs = File.Create(ptempxml);
			fs.Write(buffer, 0, buffer.Length);
			fs.Close();

			ArrayList temp = Zip.UnzipFile(ptempxml, true);
			File.Delete(ptempxml);

			// After unzipping, temp[0] is the XML. Its path stays in ptempxml and is still passed
			// to rtbImport as the file base after the XML itself is deleted.
			ptempxml = temp[0].ToString();
			
			//Reading to datasets
			DataSet ds = new DataSet();
			ds.ReadXml(ptempxml, XmlReadMode.ReadSchema);
			File.Delete(ptempxml);
			
			// getting columns...
			DataTable columns = ColumnInfo.Get(f.ID, false, true, false, user, dbc);
			foreach(DataRow dr in columns.Rows)
			{
				// Local columns whose type maps to no database type, other than grids, are queued
				// in multiple_data for deletion. The deletion runs inside the transaction, and
				// their files are removed only after the commit.
				if(DbType.Get(dr["type"].ToString(), dr["validation"].ToString(), 0, dbc.Driver) == "" 
					&& dr["type"].ToString() != "DataGrid" && dr["type"].ToString() != "LiteDataGrid")
				{
					ColumnInfo.Delete((int)dr["id"], dr, multiple_data, false, true, user, dbc);
				}
			}

			DataView scolumns = ds.Tables["scolumns"].DefaultView;
			scolumns.RowFilter = "form = "+form;

			DataTable slinkedcolumns = ds.Tables["slinkedcolumns"];

			Hashtable sfiles = Data.Hashtable(ds.Tables["sfiles"]);

			Hashtable squerybuilder_hash = Data.Hashtable(ds.Tables["squerybuilder"]);
			Hashtable emailbuilder_hash = Data.Hashtable(ds.Tables["semailbuilder"]);

			DataView sngscript = ds.Tables["sngscript"].DefaultView;
			sngscript.RowFilter = "form = "+form;

			DataView scolumns_conditions = ds.Tables["scolumns_conditions"].DefaultView;

			DataView sexpressionbuilder = ds.Tables["sexpressionbuilder"].DefaultView;
			DataView sselect = ds.Tables["sselect"].DefaultView;
			DataView snewrecord = ds.Tables["snewrecord"].DefaultView;

			//Synchronization part
			MultipleDataSaver fdata = new MultipleDataSaver();

			DbCommand cmd = new DbCommand(dbc);
			cmd.Transaction = dbc.BeginTransaction();
			
			try
			{						
				multiple_data.Execute(cmd);

				// Every non-grid column of the local form is pushed to sortid 1000 before the
				// copied settings are written.
				cmd.CommandText = "UPDATE scolumns SET sortid = 1000 WHERE form = "+f.ID+" AND NOT type = 'DataGrid'";
				cmd.ExecuteNonQuery();
				
				//columns part
				for(int i = 0; i < scolumns.Count; i++)
				{
					if(scolumns[i]["type"].ToString() != "DataGrid" && scolumns[i]["type"].ToString() != "LiteDataGrid")
						if(tColumn(scolumns, i, "id", slinkedcolumns) == 0)
						{
							bool create = false;
							data = new DataSaver("scolumns", 0, cmd);
							data.Add("form", f.ID);
							data.Add("name", scolumns[i]["name"]);

							// An empty type means the control needs no physical column: only the
							// scolumns row is inserted, without a dbname.
							string type = DbType.Get(scolumns[i]["type"].ToString(), scolumns[i]["validation"].ToString(), Parser.ToInt32(scolumns[i]["maxlength"]), dbc.Driver);
							if(type != "")
							{
								// The database name is built from the translated display name and
								// made unique within the form's table.
								data.Add("dbname", dbname = DbColumn.UniqueName(user.Translate(scolumns[i]["name"]), f.DbName, true, cmd));
								data.Add("indexcolumn", (false).ToString());
								data.Add("indexcolumns", "");
								create = true;
							}
						
							int id = data.Execute();
							if(create)
								ColumnInfo.Create(f.ID, f.DbName, id, dbname, type, false, null, cmd, fdata);

							Rights.Save_Column(id, Rights.Default, cmd);
					
							// The new pair is recorded as (source id, local id, source form, local
							// form). The second pass and later tColumn/tTable calls can then
							// resolve columns created in this run.
							slinkedcolumns.Rows.Add(new object[] { scolumns[i]["id"], id, form, lform });
						}
				}

				//columns part2
				for(int i = 0; i < scolumns.Count; i++)
				{
					if(scolumns[i]["type"].ToString() != "DataGrid" && scolumns[i]["type"].ToString() != "LiteDataGrid")
					{
						// Every non-grid source column has a pair by now, so id names the local
						// scolumns row that gets updated.
						int id = tColumn(scolumns, i, "id", slinkedcolumns);
						data = new DataSaver("scolumns", id, cmd);
						for(int ii = 0; ii < scolumns.Table.Columns.Count; ii++)
						{
							string column = scolumns.Table.Columns[ii].ColumnName;
							// Identity, naming, indexing and help fields are left as they are
							// locally. Only the remaining settings are copied over.
							if(column != "id" && column != "system" && column != "form" && column != "name" && column != "dbname" && column != "help_text" && column != "indexcolumn" && column != "indexcolumns")
								switch(column)
								{
									case "def":
										switch(scolumns[i]["type"].ToString())
										{
											case "AutoSum":
												// The def value is reinterpreted by control type: an
												// AutoSum holds a column id and a Button holds a
												// form id. Both are remapped and stored back as
												// text.
												data.Add(column, tColumn(scolumns, i, column, slinkedcolumns).ToString());
												break;
											case "Button":
												data.Add(column, tTable(scolumns[i][column], slinkedcolumns).ToString());
												break;
											default:
												data.Add(column, scolumns[i][column]);
												break;
										}
										break;
									case "val":
										switch(scolumns[i]["type"].ToString())
										{
											case "RichText":
												data.Add(column, Import.rtbImport(scolumns[i][column], sfiles, ptempxml, cmd, root));
												break;
											default:
												data.Add(column, scolumns[i][column]);
												break;
										}
										break;
									case "extendedmax1":
										data.Add(column, tColumn(scolumns, i, column, slinkedcolumns));
										break;
									case "query":
									case "valuesquery":
									case "helpquery":
									case "filterquery":
										// Each query reference is replaced by a fresh local copy
										// of that query, or 0 when it cannot be mapped.
										data.Add(column, SaveQuery(scolumns[i][column], ds, squerybuilder_hash, scolumns, slinkedcolumns, dbs, cmd));
										break;
									default:
										data.Add(column, scolumns[i][column]);
										break;
								}
						}
						data.Execute();

						//conditions - first delete...
						cmd.CommandText = "DELETE FROM scolumns_conditions WHERE conditioncolumn = "+id;
						cmd.ExecuteNonQuery();

						//...then synchronize
						scolumns_conditions.RowFilter = "conditioncolumn = "+scolumns[i]["id"]; 
						for(int ii = 0; ii < scolumns_conditions.Count; ii++)
						{
							data = new DataSaver("scolumns_conditions", 0, cmd);
							data.Add("conditioncolumn", id);
							for(int iii = 0; iii < scolumns_conditions.Table.Columns.Count; iii++)
							{
								string column = scolumns_conditions.Table.Columns[iii].ColumnName;
								if(column != "id" && column != "conditioncolumn")
									switch(column)
									{
										case "columnid":
										case "comparecolumn":
											data.Add(column, tColumn(scolumns_conditions, ii, column, slinkedcolumns));
											break;
										default:
											data.Add(column, c(scolumns_conditions, ii, column));
											break;
									}
							}
							data.Execute();
						}
					}
				}

				//sngscript
				cmd.CommandText = "DELETE FROM sngscript WHERE form = "+f.ID;
				cmd.ExecuteNonQuery();
				for(int i = 0; i < sngscript.Count; i++)
				{
					data = new DataSaver("sngscript", 0, cmd);
					data.Add("form", f.ID);
					for(int ii = 0; ii < sngscript.Table.Columns.Count; ii++)
					{
						string column = sngscript.Table.Columns[ii].ColumnName;
						if(column != "id" && column != "form")
							switch(column)
							{
								case "action":
								case "col1":
								case "col2":
								case "col3":
								case "col4":
								case "col5":
									data.Add(column, tColumn(sngscript, i, column, slinkedcolumns));
									break;
								case "query":
									data.Add(column, SaveQuery(sngscript[i][column], ds, squerybuilder_hash, scolumns, slinkedcolumns, dbs, cmd));
									break;
								case "email":
									data.Add(column, SaveEmail(sngscript[i][column], ds, emailbuilder_hash, scolumns, slinkedcolumns, dbs, cmd));
									break;
								default:
									data.Add(column, c(sngscript, i, column));
									break;
							}
					}
					int script = data.Execute();
			
					//sexpressionbuilder
					sexpressionbuilder.RowFilter = "line = "+sngscript[i]["id"];
					for(int ii = 0; ii < sexpressionbuilder.Count; ii++)
					{
						data = new DataSaver("sexpressionbuilder", 0, cmd);
						data.Add("line", script);
						for(int iii = 0; iii < sexpressionbuilder.Table.Columns.Count; iii++)
						{
							string column = sexpressionbuilder.Table.Columns[iii].ColumnName;
							if(column != "id" && column != "line")
								switch(column)
								{
									case "col1":
									case "col2":
										data.Add(column, tColumn(sexpressionbuilder, ii, column, slinkedcolumns));
										break;
									default:
										data.Add(column, c(sexpressionbuilder, ii, column));
										break;
								}
						}
						data.Execute();
					}

					//sselect
					sselect.RowFilter = "line = "+sngscript[i]["id"];
					for(int ii = 0; ii < sselect.Count; ii++)
					{
						// Select and new-record rows whose form has no local pair are dropped
						// instead of being stored with form 0.
						if(tTable(sselect[ii]["form"], slinkedcolumns) != 0)
						{
							data = new DataSaver("sselect", 0, cmd);
							data.Add("line", script);
							data.Add("form", tTable(sselect[ii]["form"], slinkedcolumns));
							data.Add("var", c(sselect, ii, "var"));
							data.Add("col", tColumn(sselect, ii, "col", slinkedcolumns));
							data.Add("col1", tColumn(sselect, ii, "col1", slinkedcolumns));
							data.Add("operator", c(sselect, ii, "operator"));
							data.Add("col2", tColumn(sselect, ii, "col2", slinkedcolumns));
							data.Add("col3", tColumn(sselect, ii, "col3", slinkedcolumns));
							data.Add("value", c(sselect, ii, "value"));
							data.Execute();
						}
					}

					//snewrecord
					snewrecord.RowFilter = "line = "+sngscript[i]["id"];
					for(int ii = 0; ii < snewrecord.Count; ii++)
					{
						if(tTable(snewrecord[ii]["form"], slinkedcolumns) != 0)
						{
							data = new DataSaver("snewrecord", 0, cmd);
							data.Add("line", script);
							data.Add("form", tTable(snewrecord[ii]["form"], slinkedcolumns));
							data.Add("columnid", tColumn(snewrecord, ii, "columnid", slinkedcolumns));
							data.Add("var1", c(snewrecord, ii, "var1"));
							data.Add("var2", c(snewrecord, ii, "var2"));
							data.Add("col1", tColumn(snewrecord, ii, "col1", slinkedcolumns));
							data.Add("col2", tColumn(snewrecord, ii, "col2", slinkedcolumns));
							data.Add("operator", c(snewrecord, ii, "operator"));
							data.Add("col3", tColumn(snewrecord, ii, "col3", slinkedcolumns));
							data.Add("col4", tColumn(snewrecord, ii, "col4", slinkedcolumns));
							data.Add("value1", c(snewrecord, ii, "value1"));
							data.Add("value2", c(snewrecord, ii, "value2"));
							data.Execute();
						}
					}
				}
				cmd.Transaction.Commit();
				// Queued files are deleted and the column, query and script caches are cleared
				// only after the commit, so readers do not pick up the pre-sync definitions.
				multiple_data.DeleteFiles();

				ColumnInfo.ClearCache(true, dbc);
				QueryBuilder.ClearCache(true, dbc);
				Script.ClearCache(true, dbc);
			}
			catch(Exception ex)
			{
				// Rolling back also discards the column deletions queued in multiple_data, because
				// they ran on the same transaction.
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, dbc);
			}
			cmd.Dispose();

			columns.Dispose();columns = null;
			dbc.Close();
			dbc.Dispose();

			foreach(DataTable dt in ds.Tables)
				dt.Dispose();
			ds.Dispose();ds = null;
		}
		#endregion
		#endregion
	}
}
