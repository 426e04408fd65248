/*
 * Copies a stored form definition and what hangs off it into a new form, pointing references
 * between the copied rows at the copies. Execute reads everything first, before any transaction:
 * the form, its rights, columns, column conditions, assignments, scripts with their expression,
 * select and new-record lines, the query-builder rows they use, default columns and email
 * builders. Inside one transaction it reserves a new row per column, script, query, query column
 * and email and records old-to-new ids in the hashtables. It then fills every row, passing each
 * source value through tColumn, tTable or Import.tID, commits, clears caches and returns the new
 * form id.
 */
using System;
using System.Data;
using System.Collections;
using DravaTor;

namespace DravaTor.C
{
	internal class CopyForm
	{
		/// <summary>
		/// Each table maps a source row id to the id of its copy; the reservation loops in Execute
		/// fill them, and tColumn and Import.tID read them. A second Execute on the same instance
		/// for the same source would make Hashtable.Add throw on the repeated keys.
		/// </summary>
		private Hashtable tColumns = new Hashtable();
		private Hashtable tScript = new Hashtable();
		private Hashtable tQueryBuilder = new Hashtable();
		private Hashtable tQueryBuilder_Columns = new Hashtable();
		private Hashtable tEMailBuilder = new Hashtable();

		/// <summary>
		/// Set in Execute; Form(name).Columns decides which fields of each system table are copied,
		/// so a field added to a table is copied unchanged unless a switch case remaps it.
		/// </summary>
		private DbStructure dbs;
		private DbForm dbform;

		/// <summary>
		/// Remaps a form reference: the source form's own id becomes the copy's id, any other form
		/// id is kept. With fi.ID = 42 and id = 97, a stored 42 yields 97 and a stored 15 yields
		/// 15.
		/// </summary>
		private int tTable(System.Data.DataTable data, int i, string dbname, FormInfo fi, int id)
		{
			int f = Parser.ToInt32(Import.c(data, i, dbname));
			return (f == fi.ID ? id : f);
		}

		/// <summary>
		/// Values of 19 or less are returned unchanged; larger values are column ids translated
		/// through tColumns. With 7 stored the result is 7; with 350 it is whatever tColumns maps
		/// 350 to.
		/// </summary>
		private int tColumn(System.Data.DataTable data, int i, string dbname)
		{
			int f = Parser.ToInt32(Import.c(data, i, dbname));
			return (f <= 19 ? f : Import.tID(f, tColumns));
		}

		/// <summary>
		/// id is the source form on entry and is overwritten with the new form's id once the
		/// stables row is inserted, which is the value returned.
		/// </summary>
		public int Execute(int id, User user)
		{
			DbConnection con = new DbConnection(Conn.ConnectionString);
			con.Open();
			DbCommand cmd = new DbCommand(con);
			dbs = new DbStructure(DbStructure.A(), con);
			DataSaver ds;

			FormInfo source = new FormInfo(id, con);
			// Rights are read on the plain connection now and written to the copy later inside the
			// transaction.
			ArrayList formRights = FormInfo.LoadRights(source.ID, con);

			DataTable columns = Data.Get("SELECT * FROM scolumns WHERE form = " + source.ID + " ORDER BY id", con);

			string columnIds = Export.ids(columns, "id");
			ArrayList columnRights = new ArrayList();
			// One rights list per column row, in the same order as columns, so columnRights[i]
			// belongs to columns.Rows[i] in the fill loop.
			foreach (DataRow row in columns.Rows) columnRights.Add(Rights.Load("scolumns_rights", "columnid", (int) row["id"], con));

			DataTable columnConditions = Data.Get("SELECT * FROM scolumns_conditions WHERE " + Export.c("conditioncolumn", columnIds) + " ORDER BY id", con);
			DataTable assignments = Data.Get("SELECT * FROM sassignments WHERE " + Export.c("columnid", columnIds) + " ORDER BY id", con);

			DataTable scripts = Data.Get("SELECT * FROM sngscript WHERE form = " + source.ID + " ORDER BY id", con);

			string scriptIds = Export.ids(scripts, "id");

			// Only email builders referenced by a script's email field are loaded and copied.
			string emailIds = Export.ids(scripts, "email");
			DataTable expressions = Data.Get("SELECT * FROM sexpressionbuilder WHERE " + Export.c("line", scriptIds) + " ORDER BY id", con);
			DataTable selects = Data.Get("SELECT * FROM sselect WHERE " + Export.c("line", scriptIds) + " ORDER BY id", con);
			DataTable newRecords = Data.Get("SELECT * FROM snewrecord WHERE " + Export.c("line", scriptIds) + " ORDER BY id", con);

			// Queries used by the form's columns through any of the four query fields.
			string columnQueryIds = Export.ids(columns, "query", "valuesquery", "helpquery", "filterquery");
			// GROUP BY returns each assignment query once.
			DataTable assignmentQueries = Data.Get("SELECT query FROM sassignments WHERE " + Export.c("columnid", columnIds) + " GROUP BY query ORDER BY query", con);

			string assignmentQueryIds = Export.ids(assignmentQueries, "query");

			string scriptQueryIds = Export.ids(scripts, "query");
			// Queries named as inquery by conditions of the column, assignment and script queries,
			// so the queries they point to are copied as well.
			DataTable inQueries = Data.Get("SELECT inquery FROM squerybuilder_conditions WHERE inquery > 0 AND " + Export.c("query", columnQueryIds, assignmentQueryIds, scriptQueryIds) + " ORDER BY inquery", con);

			string inQueryIds = Export.ids(inQueries, "inquery");
			// The query-builder rows and their child rows are loaded for the union of all four id
			// lists.
			DataTable queries = Data.Get("SELECT * FROM squerybuilder WHERE " + Export.c("id", columnQueryIds, assignmentQueryIds, scriptQueryIds, inQueryIds) + " ORDER BY id", con);
			DataTable queryConditions = Data.Get("SELECT * FROM squerybuilder_conditions WHERE " + Export.c("query", columnQueryIds, assignmentQueryIds, scriptQueryIds, inQueryIds) + " ORDER BY id", con);
			DataTable queryJoins = Data.Get("SELECT * FROM squerybuilder_joins WHERE " + Export.c("query", columnQueryIds, assignmentQueryIds, scriptQueryIds, inQueryIds) + " ORDER BY id", con);
			DataTable queryColumns = Data.Get("SELECT * FROM squerybuilder_columns WHERE " + Export.c("query", columnQueryIds, assignmentQueryIds, scriptQueryIds, inQueryIds) + " ORDER BY id", con);
			DataTable queryHeaders = Data.Get("SELECT * FROM squerybuilder_headers WHERE " + Export.c("query", columnQueryIds, assignmentQueryIds, scriptQueryIds, inQueryIds) + " ORDER BY id", con);
			DataTable queryColors = Data.Get("SELECT * FROM squerybuilder_colors WHERE " + Export.c("query", columnQueryIds, assignmentQueryIds, scriptQueryIds, inQueryIds) + " ORDER BY id", con);
			// Default columns are taken for the column, assignment and script queries, without the
			// inquery list.
			DataTable defaultColumns = Data.Get("SELECT * FROM sdefaultcolumns WHERE " + Export.c("query", columnQueryIds, assignmentQueryIds, scriptQueryIds) + " ORDER BY id", con);
			DataTable emails = Data.Get("SELECT * FROM semailbuilder WHERE " + Export.c("id", emailIds) + " ORDER BY id", con);
			DataTable emailColumns = Data.Get("SELECT * FROM semailcolumns WHERE " + Export.c("email", emailIds) + " ORDER BY id", con);

			// All reads above run before the transaction; every write below shares it and is
			// undone together by the rollback in the catch.
			cmd.Transaction = con.BeginTransaction();
			try
			{
				// Strips any repeated " - " + term suffix, ignoring case, so copying a copy does
				// not stack suffixes: with x = "A - S - S" and xo = "S" each pass removes 3 + 1
				// characters, leaving "A".
				String x = user.Translate(source.Name), xo = user.Dictionary[185];
				while (x.ToLower().EndsWith(" - " + xo.ToLower())) x = x.Substring(0, x.Length - 3 - xo.Length);
				// The stripped name goes through UniqueName before it is used as dbname.
				x = DbForm.UniqueName(x, false, cmd);

				ds = new DataSaver("stables", 0, cmd);
				ds.Add("system", source.System.ToString());
				ds.Add("sortid", 1000);
				ds.Add("app", source.AppInfo.ID);
				// The display name is the untranslated source name joined with the term, while
				// dbname uses the stripped, unique x.
				ds.Add("name", DravaTor.DravaTorDictionary.JoinTerms(" - ", source.Name, xo));
				ds.Add("dbname", x);
				ds.Add("indexpid", source.IndexPID);
				ds.Add("denyhistory", source.DenyHistory.ToString());
				ds.Add("newrecord", source.SaveAndNew.ToString());
				ds.Add("nrtype", source.SaveAndNewType);
				ds.Add("nrtext", source.SaveAndNewText);
				ds.Add("saveonly", source.SaveAndContinueEditing.ToString());
				ds.Add("javascript", source.JavaScript);
				ds.Add("javascript_back", source.JavaScript_Back);
				ds.Add("javascript_delete", source.JavaScript_Delete);
				ds.Add("denyonafterload", source.DenyOnAfterOpen.ToString());
				ds.Add("denyonbeforesave", source.DenyOnBeforeSave.ToString());
				ds.Add("denyonaftersave", source.DenyOnAfterSave.ToString());
				ds.Add("denyonbeforeopen", source.DenyOnBeforeOpen.ToString());
				ds.Add("denyonbeforedelete", source.DenyOnBeforeDelete.ToString());
				ds.Add("denyonafterdelete", source.DenyOnAfterDelete.ToString());
				ds.Add("hidesave", source.HideSave.ToString());
				ds.Add("hidedelete", source.HideDelete.ToString());
				ds.Add("hideback", source.HideBack.ToString());
				ds.Add("allowdelete", source.AllowDelete.ToString());
				ds.Add("useview", source.View.ToString());
				ds.Add("disablejavascript", source.DisableJavaScript.ToString());

				// From here id holds the new form's id; the fill loops use it for every "form"
				// field and tTable maps the source id to it.
				id = ds.Execute();
				// FormInfo.Create receives the new id and the unique name x, after which the
				// source's form rights are saved for the copy.
				FormInfo.Create(id, x, source.IndexPID, 0, 0, cmd);
				Rights.Save_Form(id, formRights, cmd);

				int i;
				// Reservation pass: each loop inserts a near-empty row and stores the id Execute
				// returns under the source id. Rows refer to each other across tables, so every
				// new id must exist before any reference is translated in the fill loops.
				for (i = 0; i < columns.Rows.Count; i++)
				{
					ds = new DataSaver("scolumns", 0, cmd);
					ds.Add("system", DBNull.Value);
					tColumns.Add(columns.Rows[i]["id"], ds.Execute());
				}
				for (i = 0; i < scripts.Rows.Count; i++)
				{
					ds = new DataSaver("sngscript", 0, cmd);
					ds.Add("form", DBNull.Value);
					tScript.Add(scripts.Rows[i]["id"], ds.Execute());
				}
				for (i = 0; i < queries.Rows.Count; i++)
				{
					ds = new DataSaver("squerybuilder", 0, cmd);
					ds.Add("form", DBNull.Value);
					tQueryBuilder.Add(queries.Rows[i]["id"], ds.Execute());
				}
				for (i = 0; i < queryColumns.Rows.Count; i++)
				{
					ds = new DataSaver("squerybuilder_columns", 0, cmd);
					ds.Add("query", DBNull.Value);
					tQueryBuilder_Columns.Add(queryColumns.Rows[i]["id"], ds.Execute());
				}
				for (i = 0; i < emails.Rows.Count; i++)
				{
					ds = new DataSaver("semailbuilder", 0, cmd);
					ds.Add("var1", DBNull.Value);
					tEMailBuilder.Add(emails.Rows[i]["id"], ds.Execute());
				}

				MultipleDataSaver mds = new MultipleDataSaver();
				// Fill pass for columns: each reserved row is written with every field of the
				// source row, with column and query references remapped.
				dbform = dbs.Form("scolumns");
				for (i = 0; i < columns.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, tColumn(columns, i, "id"), cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "form":
								ds.Add(dbcolumn.Name, id);
								break;
							case "def":
								// For AutoSum columns the default value holds a column id, so it
								// is translated and stored as text; other types copy the default
								// as it is.
								switch (Import.c(columns, i, "type").ToString())
								{
									case "AutoSum":
										ds.Add(dbcolumn.Name, tColumn(columns, i, dbcolumn.Name).ToString());
										break;
									default:
										ds.Add(dbcolumn.Name, Import.c(columns, i, dbcolumn.Name));
										break;
								}
								break;
							case "extendedmax1":
								ds.Add(dbcolumn.Name, tColumn(columns, i, dbcolumn.Name));
								break;
							case "query":
							case "valuesquery":
							case "helpquery":
							case "filterquery":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(columns, i, dbcolumn.Name), tQueryBuilder));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(columns, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
					// DbType.Get derives the storage type from type, validation, maxlength and the
					// driver; an empty result means no ColumnInfo.Create call for that column.
					string Type = DbType.Get(Import.c(columns, i, "type").ToString(), Import.c(columns, i, "validation").ToString(), Parser.ToInt32(Import.c(columns, i, "maxlength")), cmd.Driver);
						// ColumnInfo.Create queues its work in mds instead of running it directly.
						if (Type != "") ColumnInfo.Create(id, x, tColumn(columns, i, "id"), Import.c(columns, i, "dbname").ToString(), Type, Parser.ToBool(Import.c(columns, i, "indexcolumn")), Import.c(columns, i, "indexcolumns").ToString(), cmd, mds);
					Rights.Save_Column(tColumn(columns, i, "id"), (ArrayList) columnRights[i], cmd);
				}
				// The queued column statements run once, after every column row has been written.
				mds.Execute(cmd);

				dbform = dbs.Form("scolumns_conditions");
				for (i = 0; i < columnConditions.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "conditioncolumn":
							case "columnid":
							case "comparecolumn":
								// Condition rows are new rows (id 0); all three column references
								// point at the copied columns.
								ds.Add(dbcolumn.Name, tColumn(columnConditions, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(columnConditions, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				for (i = 0; i < defaultColumns.Rows.Count; i++)
				{
					// Default columns whose query translates to 0 are not copied.
					int query = Import.tID(Import.c(defaultColumns, i, "query"), tQueryBuilder);
					if (query != 0)
					{
						// Written as literal SQL: sortid is inserted as read and type goes through
						// Parser.ToInt32.
						cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + Import.c(defaultColumns, i, "sortid") + ", " + Parser.ToInt32(Import.c(defaultColumns, i, "type")) + ", " + tColumn(defaultColumns, i, "columnid") + ")";
						cmd.ExecuteNonQuery();
					}
				}

				dbform = dbs.Form("semailbuilder");
				for (i = 0; i < emails.Rows.Count; i++)
				{
					// Updates the email row reserved earlier; col1 to col4 are column references.
					ds = new DataSaver(dbform.Name, Import.tID(Import.c(emails, i, "id"), tEMailBuilder), cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "col1":
							case "col2":
							case "col3":
							case "col4":
								ds.Add(dbcolumn.Name, tColumn(emails, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(emails, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				for (i = 0; i < emailColumns.Rows.Count; i++)
				{
					// Each email column row is attached to the copied email builder and the copied
					// column.
					cmd.CommandText = "INSERT INTO semailcolumns (email, sortid, columnid) VALUES (" + Import.tID(Import.c(emailColumns, i, "email"), tEMailBuilder) + ", " + Import.c(emailColumns, i, "sortid") + ", " + tColumn(emailColumns, i, "columnid") + ")";
					cmd.ExecuteNonQuery();
				}

				for (i = 0; i < assignments.Rows.Count; i++)
				{
					int c2 = tColumn(assignments, i, "c2");
					// Assignments whose c2 translates to 0 are not copied.
					if (c2 != 0)
					{
						// search and hide become SQL string literals with single quotes doubled:
						// a'b is written as 'a''b'.
						cmd.CommandText = "INSERT INTO sassignments (columnid, query, c1, c2, search, hide) VALUES (" + tColumn(assignments, i, "columnid") + ", " + Import.tID(Import.c(assignments, i, "query"), tQueryBuilder) + ", " + tColumn(assignments, i, "c1") + ", " + c2 + ", '" + Import.c(assignments, i, "search").ToString().Replace("'", "''") + "', '" + Import.c(assignments, i, "hide").ToString().Replace("'", "''") + "')";
						cmd.ExecuteNonQuery();
					}
				}

				dbform = dbs.Form("sngscript");
				for (i = 0; i < scripts.Rows.Count; i++)
				{
					// Scripts reuse their reserved rows; action and col1 to col5 are column
					// references, query and email point at the copied query and email builder.
					ds = new DataSaver(dbform.Name, Import.tID(Import.c(scripts, i, "id"), tScript), cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "form":
								ds.Add(dbcolumn.Name, id);
								break;
							case "action":
							case "col1":
							case "col2":
							case "col3":
							case "col4":
							case "col5":
								ds.Add(dbcolumn.Name, tColumn(scripts, i, dbcolumn.Name));
								break;
							case "query":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(scripts, i, dbcolumn.Name), tQueryBuilder));
								break;
							case "email":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(scripts, i, dbcolumn.Name), tEMailBuilder));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(scripts, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("sexpressionbuilder");
				for (i = 0; i < expressions.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "line":
								// Expression, select and new-record lines attach to the copied
								// script through tScript.
								ds.Add(dbcolumn.Name, Import.tID(Import.c(expressions, i, dbcolumn.Name), tScript));
								break;
							case "col1":
							case "col2":
								ds.Add(dbcolumn.Name, tColumn(expressions, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(expressions, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("sselect");
				for (i = 0; i < selects.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "line":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(selects, i, dbcolumn.Name), tScript));
								break;
							case "form":
								// A select line can target any form; tTable moves it to the copy
								// only when it targeted the source form.
								ds.Add(dbcolumn.Name, tTable(selects, i, dbcolumn.Name, source, id));
								break;
							case "col":
							case "col1":
							case "col2":
							case "col3":
								ds.Add(dbcolumn.Name, tColumn(selects, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(selects, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("snewrecord");
				for (i = 0; i < newRecords.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "line":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(newRecords, i, dbcolumn.Name), tScript));
								break;
							case "form":
								// Same form rule as for select lines: self-references follow the
								// copy, other forms stay.
								ds.Add(dbcolumn.Name, tTable(newRecords, i, dbcolumn.Name, source, id));
								break;
							case "columnid":
							case "col1":
							case "col2":
							case "col3":
							case "col4":
								ds.Add(dbcolumn.Name, tColumn(newRecords, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(newRecords, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("squerybuilder");
				for (i = 0; i < queries.Rows.Count; i++)
				{
					// Queries reuse their reserved rows; form and form2 follow the tTable rule and
					// the six column fields go through tColumn.
					ds = new DataSaver(dbform.Name, Import.tID(Import.c(queries, i, "id"), tQueryBuilder), cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "form":
							case "form2":
								ds.Add(dbcolumn.Name, tTable(queries, i, dbcolumn.Name, source, id));
								break;
							case "columnid":
							case "sortcolumn":
							case "colorcolumn":
							case "datecolumn":
							case "joincolumn":
							case "joincolumn2":
								ds.Add(dbcolumn.Name, tColumn(queries, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(queries, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("squerybuilder_columns");
				for (i = 0; i < queryColumns.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, Import.tID(Import.c(queryColumns, i, "id"), tQueryBuilder_Columns), cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "query":
								// Query columns are written into their reserved rows under the
								// copied query; their new ids are the ones conditions refer to
								// below.
								ds.Add(dbcolumn.Name, Import.tID(Import.c(queryColumns, i, dbcolumn.Name), tQueryBuilder));
								break;
							case "columnid":
								ds.Add(dbcolumn.Name, tColumn(queryColumns, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(queryColumns, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("squerybuilder_conditions");
				for (i = 0; i < queryConditions.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "query":
							case "inquery":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(queryConditions, i, dbcolumn.Name), tQueryBuilder));
								break;
							case "conditioncolumn":
								// conditioncolumn names a query-builder column row, not a form
								// column, so it maps through tQueryBuilder_Columns instead of
								// tColumn.
								ds.Add(dbcolumn.Name, Import.tID(Import.c(queryConditions, i, dbcolumn.Name), tQueryBuilder_Columns));
								break;
							case "columnid":
							case "comparecolumn":
								ds.Add(dbcolumn.Name, tColumn(queryConditions, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(queryConditions, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("squerybuilder_joins");
				for (i = 0; i < queryJoins.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "query":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(queryJoins, i, dbcolumn.Name), tQueryBuilder));
								break;
							case "form":
								// Join rows get the copied query, the tTable form rule and four
								// remapped column references.
								ds.Add(dbcolumn.Name, tTable(queryJoins, i, dbcolumn.Name, source, id));
								break;
							case "c1":
							case "c1_2":
							case "c2":
							case "c2_2":
								ds.Add(dbcolumn.Name, tColumn(queryJoins, i, dbcolumn.Name));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(queryJoins, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("squerybuilder_headers");
				for (i = 0; i < queryHeaders.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "query":
								// Headers and colors change only their query reference; every
								// other field is copied as read.
								ds.Add(dbcolumn.Name, Import.tID(Import.c(queryHeaders, i, dbcolumn.Name), tQueryBuilder));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(queryHeaders, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				dbform = dbs.Form("squerybuilder_colors");
				for (i = 0; i < queryColors.Rows.Count; i++)
				{
					ds = new DataSaver(dbform.Name, 0, cmd);
					foreach (DbColumn dbcolumn in dbform.Columns) switch (dbcolumn.Name)
						{
							case "query":
								ds.Add(dbcolumn.Name, Import.tID(Import.c(queryColors, i, dbcolumn.Name), tQueryBuilder));
								break;
							default:
								ds.Add(dbcolumn.Name, Import.c(queryColors, i, dbcolumn.Name));
								break;
						}
					ds.Execute();
				}

				// Nothing written above is visible to other connections until this commit.
				cmd.Transaction.Commit();

				// The caches are cleared only after the commit succeeds; when an earlier step
				// throws, the catch runs instead and these calls are skipped.
				FormInfo.ClearCache(true, con);
				Export.ClearCache(true, con);
				ColumnInfo.ClearCache(true, con);
				Assignments.ClearCache(true, con);
				QueryBuilder.ClearCache(true, con);
				Script.ClearCache(true, con);
			}
			catch (Exception f)
			{
				// Rolls back every row and column statement written in the transaction before the
				// error is passed on through ThrowException.
				cmd.Transaction.Rollback();
				cmd.ThrowException(f, con);
			}
			// Releases the command, the loaded tables and the connection opened at the start of
			// Execute.
			cmd.Dispose();
			columns.Dispose(); columns = null;
			columnConditions.Dispose(); columnConditions = null;
			assignments.Dispose(); assignments = null;
			scripts.Dispose(); scripts = null;
			expressions.Dispose(); expressions = null;
			selects.Dispose(); selects = null;
			newRecords.Dispose(); newRecords = null;
			queries.Dispose(); queries = null;
			queryConditions.Dispose(); queryConditions = null;
			queryJoins.Dispose(); queryJoins = null;
			queryColumns.Dispose(); queryColumns = null;
			queryHeaders.Dispose(); queryHeaders = null;
			queryColors.Dispose(); queryColors = null;
			defaultColumns.Dispose(); defaultColumns = null;
			emails.Dispose(); emails = null;
			emailColumns.Dispose(); emailColumns = null;
			con.Close();
			con.Dispose();
			// After a completed copy this is the new form's id, set when the stables row was
			// inserted.
			return id;
		}
	}
}
