/*
 * Packs the definition of one or more applications into a ZIP. App groups, apps, forms, fields,
 * scripts, queries, view pages, e-mail builders, print templates and rights are read into one
 * DataSet, optionally with each form's data and history rows and their attached files. The
 * selection starts from a SQL condition on [app] and spreads through subqueries nested on it. The
 * DataSet is written as XML with its schema to a temp file, that file plus copies of attachments
 * and templates go to ZIP.Pack, and the temp files are deleted before the packed result is
 * returned. ExportColumns and ExportData serve a separate data export from a QueryBuilder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;


namespace DravaTor.C
{
	/// <summary>
	/// Summary description for AppInfo2.
	/// </summary>
	public class AppInfo2
	{
        /// <summary>
        /// Delegates to Export.GetColumns with both extra flags false, on the builder's own
        /// connection.
        /// </summary>
        public static DataTable ExportColumns(QueryBuilder qb, bool allColumns, User user, SqlConnection conn)
        {
            return C.Export.GetColumns(qb, allColumns, false, false, user, qb.conn);
        }

        /// <summary>
        /// Loads the rows of query, or of the builder's query 0 when allData is set, then keeps
        /// only the columns listed in columns plus id and user.
        /// </summary>
        public static DataTable ExportData(QueryBuilder qb, string query, bool allData, SqlConnection conn, DataTable columns)
        {
            if (allData)
                query = qb.GetQuery(0);

            DataTable data = Sys.DT(query, conn);


            // Smaze sloupec
            for (int i = 0; i < data.Columns.Count; i++)
			{
                // id and user always survive, even when columns does not list them.
                if (data.Columns[i].ColumnName != "id" && data.Columns[i].ColumnName != "user")
				{
                    bool found = false;
                    for (int j = 0; j < columns.Rows.Count; j++)
				    {
                        // A result column is kept when some row of columns has it as dbname; the
                        // comparison is exact and case-sensitive.
                        if (columns.Rows[j]["dbname"].ToString() == data.Columns[i].ColumnName)
						{
                            found = true;
                            break;
						}
				    }

                    if (!found)
					{
                        data.Columns.RemoveAt(i);
                        // Stepping back after RemoveAt stops the next column from being skipped.
                        // Example: columns id, a, b with only b listed: a is removed at index 1, i
                        // goes back to 0, and the loop then reaches b at index 1.
                        --i;
					}
				}
			}

            return data;
        }

        /// <summary>
        /// Exports a single app with no group rows and no demo content; the new table has no rows,
        /// so the group loop and the demo insert below do nothing.
        /// </summary>
        public static string Export(int nApp, bool includeData, bool includeFiles, bool renameToCopy)
        {
            return AppInfo2.Export(" [app] = " + nApp, includeData, includeFiles, renameToCopy, new DataTable(), false);
        }

        /// <summary>
        /// appCondition is SQL text placed straight after WHERE, so it must start with a space and
        /// name the column [app]; for sapps that name is rewritten to [id]. appgroups is changed in
        /// place and added to the DataSet.
        /// </summary>
        public static string Export(string appCondition, bool includeData, bool includeFiles, bool renameToCopy, DataTable appgroups, bool exportAsDemo)
        {
            SqlConnection conn = new SqlConnection(Conn.ConnectionString);
            conn.Open();

            DataSet ds = new DataSet();

            // GetTempFileName creates an empty .tmp file; its name with the extension changed to
            // xml is the base of every temp file here: the XML itself, attachments as base.id and
            // templates as base.ct plus id or base.vft plus id.
            string strTempFileTemplates = System.IO.Path.GetTempFileName();
            string strTempFileDatasource = System.IO.Path.ChangeExtension(strTempFileTemplates, "xml");
            // Attachment.rtbExport appends to this text for each rich-text value; the result is
            // later placed inside [id] IN (...) against sfiles.
            string strRTF = "";

            // 1.) Verze a skupina aplikaci
            DataTable dt = Sys.DT("SELECT * FROM [sversion]", conn);
            dt.TableName = "sversion";
            ds.Tables.Add(dt);

            bool demoexists = false;
            for (int i = 0; i < appgroups.Rows.Count; i++)
            {
                // The group named by Dictionary.Portlets2 for the current language counts as
                // already present, so the demo group is not added twice.
                if (appgroups.Rows[i]["name"].ToString() == Dictionary.Portlets2(Sys.Language)) 
                    demoexists = true;

                // Groups whose company is 2 lose their system value in the export.
                if (Parser.ToInt32(appgroups.Rows[i]["company"]) == 2)
                    appgroups.Rows[i]["system"] = DBNull.Value;
            }

            appgroups.TableName = "sappgroups";
            if (exportAsDemo && !demoexists)
            {
                // The added group gets id 0 and sortid 0 and goes first; this needs the id, sortid
                // and name columns that the sappgroups query supplies.
                DataRow dr = appgroups.NewRow();
                dr["id"] = dr["sortid"] = 0;
                dr["name"] = Dictionary.Portlets2(Sys.Language);
                appgroups.Rows.InsertAt(dr, 0);
            }
            ds.Tables.Add(appgroups);

            DataTable apps = Sys.DT("SELECT * FROM [sapps] WHERE" + appCondition.Replace("[app]", "[id]") + " ORDER BY [sortid]", conn);
            apps.TableName = "sapps";

            if (renameToCopy)
            {
                for (int i = 0; i < apps.Rows.Count; i++)
                {
                    // Each app name gets the prefix Dictionary.Get picks from the four given, for
                    // example "Copy - Sales".
                    apps.Rows[i]["name"] = Dictionary.Get("Kopie - ", "Copy - ", "Kopie - ", "Copie - ") + apps.Rows[i]["name"];
                }
            }

            ds.Tables.Add(apps);

            // 2.) Formulare
            string appToRepCond = "(SELECT [id] FROM [stables] WHERE" + appCondition + ")";

            // Forms are the rows of stables matching the condition; appToRepCond is the subquery
            // of their ids that each later form-level query nests.
            DataTable stables = Sys.DT("SELECT * FROM [stables] WHERE" + appCondition, conn);
            stables.TableName = "stables";
            ds.Tables.Add(stables);

            // Pole
            string tableToColCond = "(SELECT [id] FROM [scolumns] WHERE [table] IN " + appToRepCond + ")";

            DataTable scolumns = Sys.DT("SELECT * FROM [scolumns] WHERE [table] IN " + appToRepCond, conn);
            scolumns.TableName = "scolumns";
            ds.Tables.Add(scolumns);

            // Defaults of RichText fields are passed to Attachment.rtbExport, which adds to strRTF
            // the text later used as sfiles ids.
            for (int i = 0; i < scolumns.Rows.Count; i++)
            {
                if (scolumns.Rows[i]["type"].ToString() == "RichText")
                    Attachment.rtbExport(scolumns.Rows[i]["default"].ToString(), ref strRTF);
            }

            // Conditions are taken by their conditioncolumn, which must be a field of one of the
            // exported forms.
            DataTable scolumns_conditions = Sys.DT("SELECT * FROM [scolumns_conditions] WHERE [conditioncolumn] IN (SELECT [id] FROM [scolumns] WHERE [table] IN " + appToRepCond + ")" , conn);
            scolumns_conditions.TableName = "scolumns_conditions";
            ds.Tables.Add(scolumns_conditions);

            // Prirazeni sloupcu
            string colToAsCond = "(SELECT [id] FROM [sassignments] WHERE [column] IN " + tableToColCond + ")";

            // Assignments are found through their column, one level further down via
            // tableToColCond.
            DataTable sassignments = Sys.DT("SELECT * FROM [sassignments] WHERE [column] IN " + tableToColCond, conn);
            sassignments.TableName = "sassignments";
            ds.Tables.Add(sassignments);

            // Export
            DataTable sexport = Sys.DT("SELECT * FROM [sexport] WHERE [table] IN " + appToRepCond, conn);
            sexport.TableName = "sexport";
            ds.Tables.Add(sexport);
            DataTable sexportcolumns = Sys.DT("SELECT * FROM [sexportcolumns] WHERE [export] IN (SELECT [id] FROM [sexport] WHERE [table] IN " + appToRepCond + ")", conn);
            sexportcolumns.TableName = "sexportcolumns";
            ds.Tables.Add(sexportcolumns);


            // scripty
            DataTable sngscript = Sys.DT("SELECT * FROM [sngscript] WHERE [table] IN " + appToRepCond, conn);
            sngscript.TableName = "sngscript";
            ds.Tables.Add(sngscript);

            // Expression-builder, select and new-record rows belong to script lines through their
            // [line] column.
            DataTable sexpressionbuilder = Sys.DT("SELECT * FROM [sexpressionbuilder] WHERE [line] IN (SELECT [id] FROM [sngscript] WHERE [table] IN " + appToRepCond + ")", conn);
            sexpressionbuilder.TableName = "sexpressionbuilder";
            ds.Tables.Add(sexpressionbuilder);

            DataTable sselect = Sys.DT("SELECT * FROM [sselect] WHERE [line] IN (SELECT [id] FROM [sngscript] WHERE [table] IN " + appToRepCond + ")", conn);
            sselect.TableName = "sselect";
            ds.Tables.Add(sselect);

            DataTable snewrecord = Sys.DT("SELECT * FROM [snewrecord] WHERE [line] IN (SELECT [id] FROM [sngscript] WHERE [table] IN " + appToRepCond + ")", conn);
            snewrecord.TableName = "snewrecord";
            ds.Tables.Add(snewrecord);

            DataTable scategories = Sys.DT("SELECT * FROM [scategories] WHERE" + appCondition, conn);
            scategories.TableName = "scategories";
            ds.Tables.Add(scategories);


            // 3.) zobrazovaci stranky

            string appToPageCond = "(SELECT [id] FROM [sviewpages] WHERE" + appCondition + ")";

            // Stránky
            DataTable sviewpages = Sys.DT("SELECT * FROM [sviewpages] WHERE" + appCondition, conn);
            sviewpages.TableName = "sviewpages";
            ds.Tables.Add(sviewpages);

            // Polozky
            DataTable sviewfields = Sys.DT("SELECT * FROM [sviewfields] WHERE [viewpage] IN " + appToPageCond, conn);
            sviewfields.TableName = "sviewfields";
            ds.Tables.Add(sviewfields);

            for (int i = 0; i < sviewfields.Rows.Count; i++)
            {
                if (sviewfields.Rows[i]["type"].ToString() == "RichText")
                    Attachment.rtbExport(sviewfields.Rows[i]["default"].ToString(), ref strRTF);
            }

            DataTable srelations = Sys.DT("SELECT * FROM [srelations] WHERE [viewfield] IN (SELECT [id] FROM [sviewfields] WHERE [viewpage] IN " + appToPageCond + ")", conn);
            srelations.TableName = "srelations";
            ds.Tables.Add(srelations);

            // Each subquery yields query ids referenced from one place: the four view-field query
            // slots, the field query, values, help and filter queries, script queries and
            // assignment queries.
            string queryCond       = "(SELECT [query]  FROM [sviewfields] WHERE [viewpage] IN " + appToPageCond + ")";
            string queryCond1      = "(SELECT [query1] FROM [sviewfields] WHERE [viewpage] IN " + appToPageCond + ")";
            string queryCond2      = "(SELECT [query2] FROM [sviewfields] WHERE [viewpage] IN " + appToPageCond + ")";
            string queryCond3      = "(SELECT [query3] FROM [sviewfields] WHERE [viewpage] IN " + appToPageCond + ")";
            string tablesqueryCond = "(SELECT [query]  FROM [scolumns]    WHERE [table] IN    " + appToRepCond + ")";
            string tablesvalCond   = "(SELECT [valuesquery] FROM [scolumns]    WHERE [table] IN    " + appToRepCond + ")";
            string tableshelpCond  = "(SELECT [helpquery] FROM [scolumns]    WHERE [table] IN    " + appToRepCond + ")";
            string tablesfilterCond = "(SELECT [filterquery] FROM [scolumns]    WHERE [table] IN    " + appToRepCond + ")";
            string scriptsCond     = "(SELECT [query]  FROM [sngscript]   WHERE [table] IN    " + appToRepCond + ")";
            string ascolquery      = "(SELECT [query]  FROM [sassignments] WHERE [column] IN  " + colToAsCond + ")";


            // Prikazy
            DataTable squerybuilder = Sys.DT("SELECT * FROM [squerybuilder] WHERE [id] IN "    + queryCond +  " OR [id] IN "    + queryCond1 + " OR [id] IN "    + queryCond2 + " OR [id] IN "    + queryCond3 + " OR [id] IN "    + tablesqueryCond + " OR [id] IN "    + tablesvalCond + " OR [id] IN "    + tableshelpCond + " OR [id] IN "    + tablesfilterCond + " OR [id] IN "    + scriptsCond + " OR [id] IN "    + ascolquery +   " OR [id] IN (SELECT [inquery] FROM [squerybuilder_conditions] WHERE [query] IN " + queryCond + " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + ")", conn);
            // Holds every referenced query plus, one level deep, queries named as inquery in the
            // conditions of those queries; an inquery inside a nested query's own conditions is
            // not followed.
            squerybuilder.TableName = "squerybuilder";
            ds.Tables.Add(squerybuilder);
            // Conditions, columns, headers and colors use the same id set as squerybuilder, so
            // each exported query brings its parts.
            DataTable squerybuilder_conditions = Sys.DT("SELECT * FROM [squerybuilder_conditions] WHERE [query] IN " + queryCond +  " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + " OR [query] IN (SELECT [inquery] FROM [squerybuilder_conditions] WHERE [query] IN " + queryCond + " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + ")", conn);
            squerybuilder_conditions.TableName = "squerybuilder_conditions";
            ds.Tables.Add(squerybuilder_conditions);
            DataTable squerybuilder_columns = Sys.DT("SELECT * FROM [squerybuilder_columns] WHERE [query] IN " + queryCond +  " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + " OR [query] IN (SELECT [inquery] FROM [squerybuilder_conditions] WHERE [query] IN " + queryCond + " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + ")", conn);
            squerybuilder_columns.TableName = "squerybuilder_columns";
            ds.Tables.Add(squerybuilder_columns);
            DataTable squerybuilder_headers = Sys.DT("SELECT * FROM [squerybuilder_headers] WHERE [query] IN " + queryCond + " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + " OR [query] IN (SELECT [inquery] FROM [squerybuilder_conditions] WHERE [query] IN " + queryCond + " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + ")", conn);
            squerybuilder_headers.TableName = "squerybuilder_headers";
            ds.Tables.Add(squerybuilder_headers);
            DataTable squerybuilder_colors = Sys.DT("SELECT * FROM [squerybuilder_colors] WHERE [query] IN " + queryCond + " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + " OR [query] IN (SELECT [inquery] FROM [squerybuilder_conditions] WHERE [query] IN " + queryCond + " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + tablesqueryCond + " OR [query] IN " + tablesvalCond + " OR [query] IN " + tableshelpCond + " OR [query] IN " + tablesfilterCond + " OR [query] IN " + scriptsCond + " OR [query] IN " + ascolquery + ")", conn);
            squerybuilder_colors.TableName = "squerybuilder_colors";
            ds.Tables.Add(squerybuilder_colors);
            // Default columns are taken only for view-field and assignment queries.
            DataTable sdefaultcolumns = Sys.DT("SELECT * FROM [sdefaultcolumns] WHERE [query] IN " + queryCond +  " OR [query] IN " + queryCond1 + " OR [query] IN " + queryCond2 + " OR [query] IN " + queryCond3 + " OR [query] IN " + ascolquery, conn);
            sdefaultcolumns.TableName = "sdefaultcolumns";
            ds.Tables.Add(sdefaultcolumns);

            // Emaily
            string emailCond        = "(SELECT [email] FROM [sngscript] WHERE [table] IN " + appToRepCond + ")";
            // E-mail builders are those referenced by the [email] column of the exported scripts.
            DataTable semailbuilder = Sys.DT("SELECT * FROM [semailbuilder] WHERE [id] IN " + emailCond, conn);
            semailbuilder.TableName = "semailbuilder";
            ds.Tables.Add(semailbuilder);
            DataTable semailcolumns = Sys.DT("SELECT * FROM [semailcolumns] WHERE [email] IN " + emailCond, conn);
            semailcolumns.TableName = "semailcolumns";
            ds.Tables.Add(semailcolumns);

            // Template
            DataTable stemplates = new DataTable("stemplates");
            // Each row pairs the temp copy's path with the template file name as stored in
            // printtemplate.
            stemplates.Columns.Add("filename_zip");
            stemplates.Columns.Add("printtemplate");

            string strFile, strFileZIP;

            for (int i = 0; i < scolumns.Rows.Count; i++)
            {
                   // Only texttype 2 fields with a template name count, and a name already in
                   // stemplates is skipped, so a template shared by several fields is copied once.
                   if (Parser.ToInt32(scolumns.Rows[i]["texttype"]) == 2 && scolumns.Rows[i]["printtemplate"].ToString() != "" && !Parser.Contains(stemplates, "printtemplate", scolumns.Rows[i]["printtemplate"].ToString()))
                {
                       // A template missing from the Templates folder under Config.RootPath is
                       // left out without error.
                       if (System.IO.File.Exists(strFile = global::System.Config.RootPath + "Templates\\" + scolumns.Rows[i]["printtemplate"]))
                    {
                        // Example: with base X.xml, field 15 copies its template to X.xml.ct15;
                        // view fields use .vft, so the same id in both tables gives two names.
                        System.IO.File.Copy(strFile, strFileZIP = strTempFileDatasource + ".ct" + scolumns.Rows[i]["id"], true);
                        stemplates.Rows.Add(new object[]{strFileZIP, scolumns.Rows[i]["printtemplate"].ToString()});
                    }
                }
            }
            for (int i = 0; i < sviewfields.Rows.Count; i++)
            {
                if (Parser.ToInt32(sviewfields.Rows[i]["texttype"]) == 2 && sviewfields.Rows[i]["printtemplate"].ToString() != "" && !Parser.Contains(stemplates, "printtemplate", sviewfields.Rows[i]["printtemplate"].ToString()))
                {
                    if (System.IO.File.Exists(strFile = global::System.Config.RootPath + "Templates\\" + sviewfields.Rows[i]["printtemplate"]))
                    {
                        System.IO.File.Copy(strFile, strFileZIP = strTempFileDatasource + ".vft" + sviewfields.Rows[i]["id"], true);
                        stemplates.Rows.Add(new object[]{strFileZIP, sviewfields.Rows[i]["printtemplate"].ToString()});
                    }
                }
            }
            ds.Tables.Add(stemplates);


            // Rights
            DataTable susers_rights = Sys.DT("SELECT * FROM [susers_rights]", conn);
            // All rights rows are exported, without any app condition.
            susers_rights.TableName = "susers_rights";
            ds.Tables.Add(susers_rights);


            // Collects OR-ed conditions on sfiles.id for files referenced from form data, rich
            // text and group images.
            string RTFqueries = "";
            for (int i = 0; i < stables.Rows.Count; i++)
            {
                DataTable dt2;

                if (includeData)
                {
                    // Tabulka - Data                   
                    dt = Sys.DT("SELECT * FROM [" + stables.Rows[i]["dbname"] + "]", conn);
                    // With includeData each form table and its _history table go in with all rows;
                    // their names come from stables.dbname.
                    dt.TableName = stables.Rows[i]["dbname"].ToString();
                    dt2 = Sys.DT("SELECT * FROM [" + dt.TableName + "_history]", conn);
                    dt2.TableName = dt.TableName + "_history";

                    // Files are looked for only when data is included too; includeFiles alone adds
                    // nothing.
                    if (includeFiles)
                    {
                        // Zjistit, jestli v tabulce obsahuje soubor
                        DataTable sc = Sys.DT("SELECT * FROM [scolumns] WHERE [table] = " + stables.Rows[i]["id"], conn);
                        for (int j = 0; j < sc.Rows.Count; j++)
                        {
                            string type = sc.Rows[j]["type"].ToString();
                            string dbname = sc.Rows[j]["dbname"].ToString();

                            // Each RichTextBox value in the current and history rows goes through
                            // Attachment.rtbExport.
                            if (type == "RichTextBox")
                            {
                                for (int k = 0; k < dt.Rows.Count; k++)
								    Attachment.rtbExport(dt.Rows[k][dbname].ToString(), ref strRTF);

                                for (int k = 0; k < dt2.Rows.Count; k++)
                                    Attachment.rtbExport(dt2.Rows[k][dbname].ToString(), ref strRTF);
                            }
                            // File and Image columns are matched against sfiles ids, so each adds
                            // a subquery on that column for the table and its history. Example for
                            // column doc in orders: [id] IN (SELECT [doc] FROM [orders]) OR [id]
                            // IN (SELECT [doc] FROM [orders_history]).
                            if (type == "File" || type == "Image")
                            {
                                if (RTFqueries != "") RTFqueries += " OR ";
                                RTFqueries += "[id] IN (SELECT [" + dbname + "] FROM [" + dt.TableName + "])";

                                if (RTFqueries != "") RTFqueries += " OR ";
                                RTFqueries += "[id] IN (SELECT [" + dbname + "] FROM [" + dt2.TableName + "])";
                            }
                        }
                    }
                }
                else
                {
                    // Without data only rows with id 0 are read, so the tables still carry their
                    // column schema into the XML.
                    dt = Sys.DT("SELECT * FROM [" + stables.Rows[i]["dbname"] + "] WHERE [id] = 0", conn);
                    dt.TableName = stables.Rows[i]["dbname"].ToString();
                    dt2 = Sys.DT("SELECT * FROM [" + dt.TableName + "_history] WHERE [id] = 0", conn);
                    dt2.TableName = dt.TableName + "_history";
                }

                ds.Tables.Add(dt);
                ds.Tables.Add(dt2);
            }

            if (strRTF != "")
            {
                if (RTFqueries != "") RTFqueries += " OR ";
                RTFqueries += "[id] IN (" + strRTF + ")";
            }

            for (int i = 0; i < appgroups.Rows.Count; i++)
			{
                // A nonzero image on a group is taken as an sfiles id and added to the set.
                int image = Parser.ToInt32(appgroups.Rows[i]["image"]);
                if (image != 0)
                {
                    if (RTFqueries != "") RTFqueries += " OR ";
                    RTFqueries += "[id] = " + image;
                }
			}

            // With nothing collected, the condition [id] = 0 keeps the sfiles query valid.
            if (RTFqueries == "") RTFqueries = "[id] = 0";

            // Soubory
            DataTable sfiles = Sys.DT("SELECT * FROM [sfiles] WHERE " + RTFqueries, conn);
            sfiles.TableName = "sfiles";
            ds.Tables.Add(sfiles);
            string strPath = global::System.Config.RootPath;
            int intID;
            for (int i = 0; i < sfiles.Rows.Count; i++)
            {
                // Each file is copied to base.id; the cast needs the id column to hold an int.
                intID = (int)sfiles.Rows[i]["id"];
                System.IO.File.Copy(Attachment.FilePath(intID, strPath, sfiles.Rows[i]["filename"].ToString()), strTempFileDatasource + "." + intID, true);
            }

            // Layout: the XML first, then one entry per file, then one per template. Example: 2
            // files and 1 template give 4 paths, at index 0, 1 to 2, and 3.
            string[] strFiles = new string[1 + sfiles.Rows.Count + stemplates.Rows.Count];
            strFiles[0] = strTempFileDatasource;
            for (int i = 0; i < sfiles.Rows.Count; i++)
                strFiles[1 + i] = strTempFileDatasource + "." + sfiles.Rows[i]["id"];
            for (int i = 0; i < stemplates.Rows.Count; i++)
                strFiles[1 + sfiles.Rows.Count + i] = stemplates.Rows[i]["filename_zip"].ToString();


            if (exportAsDemo)
            {
                // The demo export adds the portlets, portlet columns and favorites of user 2 in
                // the active portal; portlet columns are limited to the view-field queries in
                // queryCond.
                DataTable portlet2admin = Sys.DT("SELECT * FROM [sportlets] WHERE [company] = " + Sys.ActivePortal + " AND [user] = 2", conn);
                portlet2admin.TableName = "sportlets";
                ds.Tables.Add(portlet2admin);
                DataTable sportlet_favorites2admin = Sys.DT("SELECT * FROM [susers_portletcolumns] WHERE [user] = 2 AND [query] IN " + queryCond, conn);
                sportlet_favorites2admin.TableName = "susers_portletcolumns";
                ds.Tables.Add(sportlet_favorites2admin);
                DataTable favorites2admin = Sys.DT("SELECT * FROM [sfavorites] WHERE [company] = " + Sys.ActivePortal + " AND [user] = 2", conn);
                favorites2admin.TableName = "sfavorites";
                ds.Tables.Add(favorites2admin);
            }


            // The connection is closed before the XML is written, as every table is already filled
            // in memory.
            conn.Close();
            conn.Dispose();

            // WriteSchema stores column types along with the rows, so the tables can be read back
            // with their structure.
            ds.WriteXml(strTempFileDatasource, XmlWriteMode.WriteSchema);
            // ZIP.Pack gets every path in strFiles; they are deleted right after, so it must be
            // done with them when it returns.
            string strResult = ZIP.Pack(strFiles);

            // Smazat docasne soubory
            System.IO.File.Delete(strTempFileTemplates);
            // Besides the .tmp file, which is not in strFiles, every path packed above is removed
            // here.
            for (int i = 0; i < strFiles.Length; i++)
                System.IO.File.Delete(strFiles[i]);

            return strResult;          
        }
	}
}
