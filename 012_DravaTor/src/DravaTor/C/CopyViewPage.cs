/*
 * Copies a view page along with everything attached to it and returns the id of the new page. That
 * includes its view fields, their rights and relations, the script lines that act on those fields,
 * the query builder definitions they use and the e-mail builders the scripts name. Execute first
 * reads every source row. Then, inside one transaction, it inserts the new page and creates a
 * placeholder row for each record that other records point at, storing source id to new id in the
 * hashtables. A second pass fills those placeholders and inserts the dependent rows, translating
 * each foreign key through the matching table, and caches are cleared after the commit.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Data.SqlClient;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;

namespace DravaTor.C
{
	/// <summary>
	/// The id maps are instance fields filled with Hashtable.Add, which throws on a key already
	/// present. So each instance should run Execute once: a second call fails as soon as a source
	/// id repeats.
	/// </summary>
	internal class CopyViewPage
	{
		/// <summary>
		/// Supplies the column lists for each table. The copy loops write every column the
		/// structure reports for a form, so a column added there is copied here with no change to
		/// this code.
		/// </summary>
		private DbStructure dbs;
		/// <summary>
		/// Reused for each table in turn; it holds the form whose columns the current loop copies.
		/// </summary>
		private DbForm dbform;

		/// <summary>
		/// Maps a source sviewfields id to the id of its copy. It is filled by the placeholder loop
		/// and read by the scripts, rights and relations steps.
		/// </summary>
		private Hashtable tViewFields = new Hashtable();
		/// <summary>
		/// Maps a source sngscript id to its new id. Expression builder, select and new record rows
		/// use it to point their line column at the copy.
		/// </summary>
		private Hashtable tScript = new Hashtable();
		/// <summary>
		/// Maps a source squerybuilder id to its new id. It covers the page's queries, the scripts'
		/// queries and the queries reached through conditions.
		/// </summary>
		private Hashtable tQueryBuilder = new Hashtable();
		/// <summary>
		/// Maps a source squerybuilder_columns id to its new id, so conditions can repoint
		/// conditioncolumn.
		/// </summary>
		private Hashtable tQueryBuilder_Columns = new Hashtable();
		/// <summary>
		/// Maps a source semailbuilder id to its new id; both the scripts and semailcolumns use it.
		/// </summary>
		private Hashtable tEMailBuilder = new Hashtable();

		public CopyViewPage()
		{
		}

		/// <summary>
		/// Returns the id of the new page. The parameter id is reused to hold that id once the page
		/// row is inserted.
		/// </summary>
		public int Execute(int id, User user)
		{
			DbConnection dbconn = new DbConnection(Conn.ConnectionString);
			dbconn.Open();

			dbs = new DbStructure(DbStructure.A(), dbconn);

			DbCommand dbcomm = new DbCommand(dbconn);
			DataSaver inserter;
			// Page settings and rights are read here, before the transaction, and written back
			// later under the new page id.
			ViewPageInfo page = new ViewPageInfo(id, dbconn);
			ArrayList rights = ViewPageInfo.LoadRights(page.ID, dbconn);
			DataTable dtViewFields = Data.Get("SELECT * FROM sviewfields WHERE viewpage = " + id + " ORDER BY id", dbconn);
			ArrayList lRights = new ArrayList();
			// lRights gets one entry per view field row, in the same order, so lRights[i] lines up
			// with dtViewFields.Rows[i] when rights are saved later.
			foreach (DataRow dr in dtViewFields.Rows)
				lRights.Add(Rights.Load("sviewfields_rights", "viewfieldid", (int) dr["id"], dbconn));
			DataTable dtRelations = Data.Get("SELECT * FROM srelations WHERE " + Export.c("viewfield", Export.ids(dtViewFields, "id")) + " ORDER BY id", dbconn);
			// Scripts are matched by comparing their action column against -(id + 10) for each
			// view field on this page. For example, a view field with id 25 selects scripts whose
			// action is -35.
			DataTable dtScript = Data.Get("SELECT * FROM sngscript WHERE " + Export.c("action", Export.ids(Data.Get("SELECT -(id + 10) AS id FROM sviewfields WHERE viewpage = " + id + " ORDER BY id", dbconn), "id")) + " ORDER BY id", dbconn);
			string script_ids = Export.ids(dtScript, "id");
			// The ids in the scripts' email column choose which e-mail builders and e-mail columns
			// are read for copying.
			string script_ids_emails = Export.ids(dtScript, "email");
			DataTable dtExpressionBuilder = Data.Get("SELECT * FROM sexpressionbuilder WHERE " + Export.c("line", script_ids) + " ORDER BY id", dbconn);
			DataTable dtSelect = Data.Get("SELECT * FROM sselect WHERE " + Export.c("line", script_ids) + " ORDER BY id", dbconn);
			DataTable dtNewRecord = Data.Get("SELECT * FROM snewrecord WHERE " + Export.c("line", script_ids) + " ORDER BY id", dbconn);
			
			// Query ids come from all four query columns of the view fields and, in the next line,
			// from the scripts' query column.
			string queries_ids = Export.ids(dtViewFields, "query", "query1", "query2", "query3");
			string queries_ids_prev = Export.ids(dtScript, "query");
			// Conditions with an inquery above zero point at further queries. Those ids join the
			// set, so the following reads also fetch those queries and their conditions, joins,
			// columns, headers and colors.
			DataTable dtQueryBuilder_Conditions_prev = Data.Get("SELECT inquery FROM squerybuilder_conditions WHERE inquery > 0 AND " + Export.c("query", queries_ids, queries_ids_prev) + " ORDER BY inquery", dbconn);
			string queries_ids_conditions = Export.ids(dtQueryBuilder_Conditions_prev, "inquery");
			DataTable dtQueryBuilder = Data.Get("SELECT * FROM squerybuilder WHERE " + Export.c("id", queries_ids, queries_ids_prev, queries_ids_conditions) + " ORDER BY id", dbconn);
			DataTable dtQueryBuilder_Conditions = Data.Get("SELECT * FROM squerybuilder_conditions WHERE " + Export.c("query", queries_ids, queries_ids_prev, queries_ids_conditions) + " ORDER BY id", dbconn);
			DataTable dtQueryBuilder_Joins = Data.Get("SELECT * FROM squerybuilder_joins WHERE " + Export.c("query", queries_ids, queries_ids_prev, queries_ids_conditions) + " ORDER BY id", dbconn);
			DataTable dtQueryBuilder_Columns = Data.Get("SELECT * FROM squerybuilder_columns WHERE " + Export.c("query", queries_ids, queries_ids_prev, queries_ids_conditions) + " ORDER BY id", dbconn);
			DataTable dtQueryBuilder_Headers = Data.Get("SELECT * FROM squerybuilder_headers WHERE " + Export.c("query", queries_ids, queries_ids_prev, queries_ids_conditions) + " ORDER BY id", dbconn);
			DataTable dtQueryBuilder_Colors = Data.Get("SELECT * FROM squerybuilder_colors WHERE " + Export.c("query", queries_ids, queries_ids_prev, queries_ids_conditions) + " ORDER BY id", dbconn);
			// Default columns are read only for the page's and the scripts' queries, not for the
			// queries found through conditions.
			DataTable dtDefaultColumns = Data.Get("SELECT * FROM sdefaultcolumns WHERE " + Export.c("query", queries_ids, queries_ids_prev) + " ORDER BY id", dbconn);
			
			DataTable dtEMailBuilder = Data.Get("SELECT * FROM semailbuilder WHERE " + Export.c("id", script_ids_emails) + " ORDER BY id", dbconn);
			DataTable dtEMailColumns = Data.Get("SELECT * FROM semailcolumns WHERE " + Export.c("email", script_ids_emails) + " ORDER BY id", dbconn);

			// All reads are finished at this point. Every write below shares this transaction, so
			// a failure rolls back the whole copy.
			dbcomm.Transaction = dbconn.BeginTransaction();
			try
			{
				//sviewpages
				inserter = new DataSaver("sviewpages", 0, dbcomm);
				inserter.Add("system", page.System.ToString());
				// The copy gets sortid 1000 and a name made from the source name and dictionary
				// term 185, joined with " - ".
				inserter.Add("sortid", 1000);
				inserter.Add("app", page.AppInfo.ID);
				inserter.Add("category", page.CategoryInfo.ID);
				inserter.Add("name", DravaTorDictionary.JoinTerms(" - ", page.Name, user.Dictionary[185]));
				inserter.Add("type", page.Type);
				inserter.Add("gotourl", page.Url);
				inserter.Add("form", page.Form);
				inserter.Add("backviewpage", page.BackViewPage);
				inserter.Add("openfirstrecord", page.OpenFirstRecord.ToString());
				inserter.Add("refreshinterval", page.RefreshInterval);
				inserter.Add("onlyforportlet", page.OnlyForPortlet.ToString());
				inserter.Add("hideportletifempty", page.HidePortletIfEmpty.ToString());
				// From here on, id holds the new page id instead of the source id. The rights
				// saved next and every copied view field are attached to it.
				id = inserter.Execute();
				//sviewpages_rights
				Rights.Save_ViewPage(id, rights, dbcomm);

				//sviewfields
				for (int i = 0; i < dtViewFields.Rows.Count; i++)
				{
					// First pass: one bare row per view field, holding only system and the new
					// viewpage, just to obtain its new id. Scripts and relations need these ids
					// before the full field data is written.
					inserter = new DataSaver("sviewfields", 0, dbcomm);
					inserter.Add("system", DBNull.Value);
					inserter.Add("viewpage", id);
					tViewFields.Add(dtViewFields.Rows[i]["id"], inserter.Execute());
				}

				//sngscript
				for (int i = 0; i < dtScript.Rows.Count; i++)
				{
					// Placeholder scripts, query builders, query builder columns and e-mail
					// builders are created the same way. Because all new ids exist first,
					// references between these records can be translated in any order in the
					// second pass.
					inserter = new DataSaver("sngscript", 0, dbcomm);
					inserter.Add("form", DBNull.Value);
					tScript.Add(dtScript.Rows[i]["id"], inserter.Execute());
				}
			
				//squerybuilder
				for (int i = 0; i < dtQueryBuilder.Rows.Count; i++)
				{
					inserter = new DataSaver("squerybuilder", 0, dbcomm);
					inserter.Add("form", DBNull.Value);
					tQueryBuilder.Add(dtQueryBuilder.Rows[i]["id"], inserter.Execute());
				}

				//squerybuilder_columns
				for (int i = 0; i < dtQueryBuilder_Columns.Rows.Count; i++)
				{
					inserter = new DataSaver("squerybuilder_columns", 0, dbcomm);
					// query is left null here and filled in the later pass, once tQueryBuilder
					// holds every copied query.
					inserter.Add("query", DBNull.Value);
					inserter.Add("columnid", Import.c(dtQueryBuilder_Columns, i, "columnid"));
					tQueryBuilder_Columns.Add(dtQueryBuilder_Columns.Rows[i]["id"], inserter.Execute());
				}

				//semailbuilder
				for (int i = 0; i < dtEMailBuilder.Rows.Count; i++)
				{
					inserter = new DataSaver("semailbuilder", 0, dbcomm);
					inserter.Add("var1", DBNull.Value);
					tEMailBuilder.Add(dtEMailBuilder.Rows[i]["id"], inserter.Execute());
				}

				//sdefaultcolumns
				for (int i = 0; i < dtDefaultColumns.Rows.Count; i++)
				{
					int query = Import.tID(Import.c(dtDefaultColumns, i, "query"), tQueryBuilder, false);
					// A default column whose query translates to 0 is skipped instead of inserted.
					if (query != 0)
					{
						// Values go straight into the SQL text; only type is passed through
						// Parser.ToInt32 first.
						dbcomm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + query + ", " + Import.c(dtDefaultColumns, i, "sortid") + ", " + Parser.ToInt32(Import.c(dtDefaultColumns, i, "type")) + ", " + Import.c(dtDefaultColumns, i, "columnid") + ")";
						dbcomm.ExecuteNonQuery();
					}
				}

				//semailbuilder
				dbform = dbs.Form("semailbuilder");
				// Second pass begins: each placeholder e-mail builder receives all columns of its
				// source row, addressed by its new id.
				for (int i = 0; i < dtEMailBuilder.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, Import.tID(Import.c(dtEMailBuilder, i, "id"), tEMailBuilder, false), dbcomm);
					foreach (DbColumn col in dbform.Columns)
						inserter.Add(col.Name, Import.c(dtEMailBuilder, i, col.Name));
					inserter.Execute();
				}

				//semailcolumns
				for (int i = 0; i < dtEMailColumns.Rows.Count; i++)
				{
					// E-mail columns are inserted with email translated through tEMailBuilder.
					// Unlike default columns, there is no check for a zero result.
					dbcomm.CommandText = "INSERT INTO semailcolumns (email, sortid, columnid) VALUES (" + Import.tID(Import.c(dtEMailColumns, i, "email"), tEMailBuilder, false) + ", " + Import.c(dtEMailColumns, i, "sortid") + ", " + Import.c(dtEMailColumns, i, "columnid") + ")";
					dbcomm.ExecuteNonQuery();
				}

				//sngscript
				dbform = dbs.Form("sngscript");
				for (int i = 0; i < dtScript.Rows.Count; i++)
				{
					// Fills the placeholder script row. The switch repoints the reference columns
					// and copies the rest as they are.
					inserter = new DataSaver(dbform.Name, Import.tID(Import.c(dtScript, i, "id"), tScript, false), dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "action":
								// The stored action goes through Script.Vf2N on both sides of the
								// tViewFields lookup, so the copy refers to the copied view field.
								inserter.Add(col.Name, DravaTor.C.Script.Vf2N(Import.tID(DravaTor.C.Script.Vf2N(Parser.ToInt32(Import.c(dtScript, i, col.Name))), tViewFields, false)));
								break;
							case "query":
								inserter.Add(col.Name, Import.tID(Import.c(dtScript, i, col.Name), tQueryBuilder, false));
								break;
							case "email":
								inserter.Add(col.Name, Import.tID(Import.c(dtScript, i, col.Name), tEMailBuilder, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtScript, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//sexpressionbuilder
				dbform = dbs.Form("sexpressionbuilder");
				for (int i = 0; i < dtExpressionBuilder.Rows.Count; i++)
				{
					// Expression builder, select and new record rows get no placeholder. They are
					// inserted fresh, with line pointed at the copied script.
					inserter = new DataSaver(dbform.Name, 0, dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "line":
								inserter.Add(col.Name, Import.tID(Import.c(dtExpressionBuilder, i, col.Name), tScript, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtExpressionBuilder, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//sselect
				dbform = dbs.Form("sselect");
				for (int i = 0; i < dtSelect.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, 0, dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "line":
								inserter.Add(col.Name, Import.tID(Import.c(dtSelect, i, col.Name), tScript, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtSelect, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//snewrecord
				dbform = dbs.Form("snewrecord");
				for (int i = 0; i < dtNewRecord.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, 0, dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "line":
								inserter.Add(col.Name, Import.tID(Import.c(dtNewRecord, i, col.Name), tScript, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtNewRecord, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//squerybuilder
				dbform = dbs.Form("squerybuilder");
				for (int i = 0; i < dtQueryBuilder.Rows.Count; i++)
				{
					// Query builder rows are copied with no column translated; only the target
					// row, given by its new id, differs from the source.
					inserter = new DataSaver(dbform.Name, Import.tID(Import.c(dtQueryBuilder, i, "id"), tQueryBuilder, false), dbcomm);
					foreach (DbColumn col in dbform.Columns)
						inserter.Add(col.Name, Import.c(dtQueryBuilder, i, col.Name));
					inserter.Execute();
				}

				//squerybuilder_columns
				dbform = dbs.Form("squerybuilder_columns");
				for (int i = 0; i < dtQueryBuilder_Columns.Rows.Count; i++)
				{
					// Column rows are written into their placeholders, with query repointed at the
					// copied query.
					inserter = new DataSaver(dbform.Name, Import.tID(Import.c(dtQueryBuilder_Columns, i, "id"), tQueryBuilder_Columns, false), dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "query":
								inserter.Add(col.Name, Import.tID(Import.c(dtQueryBuilder_Columns, i, col.Name), tQueryBuilder, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtQueryBuilder_Columns, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//squerybuilder_conditions
				dbform = dbs.Form("squerybuilder_conditions");
				for (int i = 0; i < dtQueryBuilder_Conditions.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, 0, dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "query":
							case "inquery":
								// Both the owning query and the sub-query in inquery are
								// translated. The sub-queries are present in tQueryBuilder because
								// of the inquery read made before the transaction.
								inserter.Add(col.Name, Import.tID(Import.c(dtQueryBuilder_Conditions, i, col.Name), tQueryBuilder, false));
								break;
							case "conditioncolumn":
								// conditioncolumn points at a query builder column, so it uses the
								// column map rather than the query map.
								inserter.Add(col.Name, Import.tID(Import.c(dtQueryBuilder_Conditions, i, col.Name), tQueryBuilder_Columns, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtQueryBuilder_Conditions, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//squerybuilder_joins
				dbform = dbs.Form("squerybuilder_joins");
				for (int i = 0; i < dtQueryBuilder_Joins.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, 0, dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "query":
								inserter.Add(col.Name, Import.tID(Import.c(dtQueryBuilder_Joins, i, col.Name), tQueryBuilder, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtQueryBuilder_Joins, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//squerybuilder_headers
				dbform = dbs.Form("squerybuilder_headers");
				for (int i = 0; i < dtQueryBuilder_Headers.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, 0, dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "query":
								inserter.Add(col.Name, Import.tID(Import.c(dtQueryBuilder_Headers, i, col.Name), tQueryBuilder, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtQueryBuilder_Headers, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//squerybuilder_colors
				dbform = dbs.Form("squerybuilder_colors");
				for (int i = 0; i < dtQueryBuilder_Colors.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, 0, dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							case "query":
								inserter.Add(col.Name, Import.tID(Import.c(dtQueryBuilder_Colors, i, col.Name), tQueryBuilder, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtQueryBuilder_Colors, i, col.Name));
								break;
						}
					}
					inserter.Execute();
				}

				//sviewfields
				dbform = dbs.Form("sviewfields");
				for (int i = 0; i < dtViewFields.Rows.Count; i++)
				{
					inserter = new DataSaver(dbform.Name, Import.tID(Import.c(dtViewFields, i, "id"), tViewFields, false), dbcomm);
					foreach (DbColumn col in dbform.Columns)
					{
						switch (col.Name)
						{
							// viewpage is left as the placeholder set it, so the copied field
							// stays on the new page.
							case "viewpage":
								//do nothing
								break;
							case "query":
							case "query1":
							case "query2":
							case "query3":
								inserter.Add(col.Name, Import.tID(Import.c(dtViewFields, i, col.Name), tQueryBuilder, false));
								break;
							default:
								inserter.Add(col.Name, Import.c(dtViewFields, i, col.Name));
								break;
						}
					}
					inserter.Execute();
					// Rights are saved under the new view field id, using the list loaded for the
					// same row index.
					Rights.Save_ViewField(Import.tID(Import.c(dtViewFields, i, "id"), tViewFields, false), (ArrayList) lRights[i], dbcomm);
				}

				//srelations
				for (int i = 0; i < dtRelations.Rows.Count; i++)
				{
					int viewfieldid = Import.tID(Import.c(dtRelations, i, "viewfield"), tViewFields, false);
					int datagriddviewfieldid = Import.tID(Import.c(dtRelations, i, "datagrid"), tViewFields, false);
					// A relation is copied only when both of its ends translate to a nonzero id.
					if (viewfieldid != 0 && datagriddviewfieldid != 0)
					{
						inserter = new DataSaver("srelations", 0, dbcomm);
					
						inserter.Add("viewfield", viewfieldid);
						inserter.Add("datagrid", datagriddviewfieldid);
					
						inserter.Execute();
					}
				}

				// The commit comes before the cache clears, so caches reloaded afterwards see the
				// new rows.
				dbcomm.Transaction.Commit();
			
				ViewPageInfo.ClearCache(true, dbconn);
				ViewFieldInfo.ClearCache(true, dbconn);
				DefaultColumns.ClearCache(true, dbconn);
				QueryBuilder.ClearCache(true, dbconn);
				Script.ClearCache(true, dbconn);
			}
			catch (Exception ex)
			{
				// On failure every insert is rolled back, and the error is passed to
				// ThrowException along with the connection.
				dbcomm.Transaction.Rollback();
				dbcomm.ThrowException(ex, dbconn);
			}
			// The command, tables and connection are released here, after the try/catch completes.
			dbcomm.Dispose();

			dtViewFields.Dispose();
			dtViewFields = null;

			dtRelations.Dispose();
			dtRelations = null;

			dtScript.Dispose();
			dtScript = null;

			dtExpressionBuilder.Dispose();		
			dtExpressionBuilder = null;

			dtSelect.Dispose();		
			dtSelect = null;

			dtNewRecord.Dispose();		
			dtNewRecord = null;

			dtQueryBuilder.Dispose();
			dtQueryBuilder = null;

			dtQueryBuilder_Conditions.Dispose();
			dtQueryBuilder_Conditions = null;

			dtQueryBuilder_Joins.Dispose();
			dtQueryBuilder_Joins = null;

			dtQueryBuilder_Headers.Dispose();
			dtQueryBuilder_Headers = null;

			dtQueryBuilder_Colors.Dispose();
			dtQueryBuilder_Colors = null;

			dtDefaultColumns.Dispose();
			dtDefaultColumns = null;

			dtEMailBuilder.Dispose();
			dtEMailBuilder = null;

			dtEMailColumns.Dispose();
			dtEMailColumns = null;

			dbconn.Close();
			dbconn.Dispose();

			return id;
		}
	}
}
