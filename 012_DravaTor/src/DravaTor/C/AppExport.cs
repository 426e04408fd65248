/*
 * Packs one or more apps into an export archive. It reads their definitions from the database into
 * a DataSet, including forms, columns, view pages, scripts, queries, e-mails and rights, and can
 * add record data, attachment files and print templates. The DataSet and its schema are written to
 * a temporary XML file, which is zipped with the copied files. AppGroup and the int overload of
 * App only build a SQL condition and the group tables, then hand off to the string-condition App.
 * Inside it, the ids from each query feed the WHERE clauses of later queries, so the order of the
 * loads matters; the loaded DataSet also goes back to the caller through the out parameter.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using System.Collections;

namespace DravaTor.C
{
    /// <summary>
    /// Holds only static entry points, and all state lives in the locals of a single call.
    /// </summary>
    public class AppExport
    {
        /// <summary>
        /// Exports every app in the given groups. Rights.Ids turns the list into the id string used
        /// inside IN (...), and the matching sapps ids become the app condition. The group rows and
        /// their rights travel along as tables. Demo mode is passed on, while system export and the
        /// PartOfSystem marker are always off on this path.
        /// </summary>
        public static string AppGroup(ArrayList appgroups, bool includeData, bool includeFiles, bool renameToCopy, bool exportAsDemo, 
            string dir, string language, string syslanguage, out DataSet ds, DbConnection conn)
        {
            string sIds = Rights.Ids(appgroups);
            string appCondition = Export.ids(Data.Get(
                "SELECT id FROM sapps WHERE " + Export.c("appgroup", sIds) + " ORDER BY id", conn), "id");
            // The condition starts with a space because App appends it directly after WHERE, which
            // has none.
            return App(" " + Export.c("app", appCondition), includeData, includeFiles, renameToCopy, Data.Get(
                "SELECT * FROM sappgroups WHERE id IN (" + sIds + ") ORDER BY sortid, id", conn), Data.Get(
                "SELECT * FROM sappgroups_rights WHERE appgroupid IN (" + sIds + ") ORDER BY id", conn), exportAsDemo, false, false, dir, language, syslanguage, out ds, conn);
        }
        /// <summary>
        /// Single-app export. The condition ' app = N' is later rewritten to ' id = N' for sapps
        /// and ' appid = N' for sapps_rights. Empty group tables are passed, so no group rows are
        /// exported and demo mode is off.
        /// </summary>
        public static string App(int app, bool includeData, bool includeFiles, bool renameToCopy, bool exportAsSystem, bool partOfSystem,
            string dir, string language, string syslanguage, out DataSet ds, DbConnection conn)
        {
            return App(" app = " + app, includeData, includeFiles, renameToCopy, new DataTable(), new DataTable(), false, exportAsSystem, partOfSystem, dir, language, syslanguage, out ds, conn);
        }
        /// <summary>
        /// Does the actual export. appCondition must begin with a space and name the column as app
        /// followed by a space, since it is glued after WHERE and partly rewritten by string
        /// replacement. Returns whatever Zip.ZipFiles returns, and ds holds every loaded table
        /// afterwards.
        /// </summary>
        public static string App(string appCondition, bool includeData, bool includeFiles, bool renameToCopy, DataTable appgroups, DataTable appgroups_rights, bool exportAsDemo, bool exportAsSystem, bool partOfSystem,
            string dir, string language, string syslanguage, out DataSet ds, DbConnection conn)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder files = new StringBuilder();
            // Create dataset with the information required for the app
            ds = new DataSet();
            // Create temp-file
            string tmpDir = Path.GetTempFileName();
            // GetTempFileName creates an empty file. Its name with an xml extension is the base
            // for every temp file: the XML itself, attachments as tmpFile plus .id, and templates
            // as tmpFile plus .ct or .vft and an id. The empty original is deleted at the end.
            string tmpFile = Path.ChangeExtension(tmpDir, "xml");

            DataTable t = Data.Get("SELECT * FROM sversion", conn);
            t.TableName = "sversion";
            // Marks the first sversion row of the in-memory copy so the export is recognised as
            // internal; nothing here writes it back.
            if (partOfSystem)
            {// internal export
                t.Rows[0]["exportinfo"] = "PartOfSystem";
            }
            ds.Tables.Add(t);
            // Always export all UserGroup-Rights
            t = Data.Get("SELECT * FROM susergroups_rights", conn);
            t.TableName = "susergroups_rights";
            ds.Tables.Add(t);

            DravaTorDictionary2 language2 = new DravaTorDictionary2(language);
            DravaTorDictionary2 syslanguage2 = new DravaTorDictionary2(syslanguage);
            #region Should we add system?

            // addSystem becomes true when a passed group is named like term 1110 of the system
            // language, and then no extra group is inserted for a demo export. Groups of company 2
            // lose their system value in the exported copy.
            bool addSystem = false;
            foreach (DataRow row in appgroups.Rows)
            {
                if (row["name"].ToString() == syslanguage2[1110])
                {
                    addSystem = true;
                }
                if (Parser.ToInt32(row["company"]) == 2)
                {
                    row["system"] = DBNull.Value;
                }
            }

            #endregion

            appgroups.TableName = "sappgroups";
            #region Insert demo-Appgroup

            // A demo export gets a group with id 0 placed first and named with that same term,
            // unless such a group is already among the exported ones.
            if (exportAsDemo && !addSystem)
            {
                DataRow newRow = appgroups.NewRow();
                newRow["id"] = 0;
                newRow["sortid"] = 0;
                newRow["name"] = syslanguage2[1110];
                appgroups.Rows.InsertAt(newRow, 0);
            }

            #endregion
            ds.Tables.Add(appgroups);
            appgroups_rights.TableName = "sappgroups_rights";
            ds.Tables.Add(appgroups_rights);

            // The replacement maps the app column to the key of sapps, so ' app = 7' becomes ' id
            // = 7'. The stables, scategories and sviewpages queries below use the condition
            // unchanged.
            t = Data.Get("SELECT * FROM sapps WHERE" + appCondition.Replace("app ", "id ") + " ORDER BY sortid, id", conn);
            t.TableName = "sapps";
            // Each exported app name gets term 185 of the export language appended, joined by ' -
            // '.
            if (renameToCopy)
            {
                foreach (DataRow row in t.Rows)
                {
                    row["name"] = DravaTorDictionary.JoinTerms(" - ", row["name"], language2[185]);
                }
            }
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM sapps_rights WHERE" + appCondition.Replace("app ", "appid ") + " ORDER BY id", conn);
            t.TableName = "sapps_rights";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM stables WHERE" + appCondition + " ORDER BY id", conn);
            t.TableName = "stables";
            ds.Tables.Add(t);
            DataTable stables = t;
            #region Fill tables

            // The form ids of the exported stables rows drive most of the following queries.
            // cFormid is a subquery for the ids of those forms' columns.
            string formid = Export.ids(stables, "id");
            string cFormid = "(SELECT id FROM scolumns WHERE " + Export.c("form", formid) + ")";

            t = Data.Get("SELECT * FROM stables_rights_modify WHERE " + Export.c("form", formid) + " ORDER BY id", conn);
            t.TableName = "stables_rights_modify";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM scolumns WHERE " + Export.c("form", formid) + " ORDER BY id", conn);
            t.TableName = "scolumns";
            DataTable columns = t;
            // A system export flags every column that has a database field, and the stored value
            // is the string "True".
            if (exportAsSystem)
            {
                foreach (DataRow row in t.Rows)
                {
                    if (row["dbname"].ToString() != "")
                    {
                        row["system"] = true.ToString();
                    }
                }
            }
            ds.Tables.Add(t);
            // RichText column values can reference stored files. GetFiles collects them into
            // files, which later becomes the body of an id IN (...) clause against sfiles.
            foreach (DataRow row in t.Rows)
            {
                if (row["type"].ToString() == "RichText")
                {
                    Controls.RichTextBox.GetFiles(row["val"].ToString(), files);
                }
            }
            t = Data.Get("SELECT * FROM scolumns_conditions WHERE conditioncolumn IN " + cFormid + " ORDER BY id", conn);
            t.TableName = "scolumns_conditions";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM scolumns_rights WHERE columnid IN " + cFormid + " ORDER BY id", conn);
            t.TableName = "scolumns_rights";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM sassignments WHERE columnid IN " + cFormid + " ORDER BY id", conn);
            t.TableName = "sassignments";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM sexport WHERE " + Export.c("form", formid) + " ORDER BY id", conn);
            t.TableName = "sexport";
            ds.Tables.Add(t);
            // This must run before t is reassigned, because the export ids come from the sexport
            // table just loaded.
            t = Data.Get("SELECT * FROM sexportcolumns WHERE " + Export.c("export", Export.ids(t, "id"))
                + " ORDER BY id", conn);
            t.TableName = "sexportcolumns";
            ds.Tables.Add(t);

            t = Data.Get("SELECT * FROM scategories WHERE" + appCondition + " ORDER BY id", conn);
            t.TableName = "scategories";
            ds.Tables.Add(t);
            string categoryid = Export.ids(t, "id");

            t = Data.Get("SELECT * FROM scategories_rights WHERE " + Export.c("categoryid", categoryid) + " ORDER BY id", conn);
            t.TableName = "scategories_rights";
            ds.Tables.Add(t);

            t = Data.Get("SELECT * FROM sviewpages WHERE" + appCondition + " ORDER BY id", conn);
            t.TableName = "sviewpages";
            ds.Tables.Add(t);
            string viewpages = Export.ids(t, "id");

            // Script lines refer to view fields through negative action values: view field id 5
            // matches action -15, since the subquery yields -(id + 10). cForm selects the script
            // lines of the exported forms and view pages, and those ids key the expression
            // builder, select and new-record tables.
            string cViewpages = "(SELECT -(id + 10) FROM sviewfields WHERE " + Export.c("viewpage", viewpages) + ")";
            string cForm = "(SELECT id FROM sngscript WHERE " + Export.c("form", formid) + " OR action IN " + cViewpages + ")";

            t = Data.Get("SELECT * FROM sviewpages_rights WHERE " + Export.c("viewpageid", viewpages) + " ORDER BY id", conn);
            t.TableName = "sviewpages_rights";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM sviewfields WHERE " + Export.c("viewpage", viewpages) + " ORDER BY id", conn);
            t.TableName = "sviewfields";
            ds.Tables.Add(t);
            DataTable viewfields = t;
            foreach (DataRow row in t.Rows)
            {
                if (row["type"].ToString() == "RichText")
                {
                    Controls.RichTextBox.GetFiles(row["def"].ToString(), files);
                }
            }

            string cViewfield = "(SELECT id FROM sviewfields WHERE " + Export.c("viewpage", viewpages) + ")";
            t = Data.Get("SELECT * FROM sviewfields_rights WHERE viewfieldid IN " + cViewfield + " ORDER BY id", conn);
            t.TableName = "sviewfields_rights";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM srelations WHERE viewfield IN " + cViewfield + " ORDER BY id", conn);
            t.TableName = "srelations";
            ds.Tables.Add(t);

            t = Data.Get("SELECT * FROM sngscript WHERE " + Export.c("form", formid) + " OR action IN " + cViewpages
                + " ORDER BY id", conn);
            t.TableName = "sngscript";
            ds.Tables.Add(t);
            DataTable sngscript = t;
            // These are the e-mail ids referenced by the scripts; they select the semailbuilder
            // and semailcolumns rows further down.
            string emails = Export.ids(t, "email");
            t = Data.Get("SELECT * FROM sexpressionbuilder WHERE line IN " + cForm + " ORDER BY id", conn);
            t.TableName = "sexpressionbuilder";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM sselect WHERE line IN " + cForm + " ORDER BY id", conn);
            t.TableName = "sselect";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM snewrecord WHERE line IN " + cForm + " ORDER BY id", conn);
            t.TableName = "snewrecord";
            ds.Tables.Add(t);
            // Query ids are gathered from every place that can reference a query builder entry:
            // four view field columns, four form columns, the assignments and the scripts.
            string viewfieldQueries = Export.ids(viewfields, "query", "query1", "query2", "query3");
            string columnQueries = Export.ids(columns, "query", "valuesquery", "helpquery", "filterquery");
            string assignmentQueries = Export.ids(Data.Get("SELECT query FROM sassignments WHERE columnid IN " + cFormid
                + " GROUP BY query ORDER BY query", conn), "query");
            string scriptQueries = Export.ids(sngscript, "query");
            // Queries used as sub-queries in conditions (inquery > 0) are added so their
            // definitions travel too. Only the conditions of the directly referenced queries are
            // scanned for them.
            t = Data.Get("SELECT inquery FROM squerybuilder_conditions WHERE inquery > 0 AND "
                + Export.c("query", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries)
                + " ORDER BY inquery", conn);
            string inqueries = Export.ids(t, "inquery");
            t = Data.Get("SELECT * FROM squerybuilder WHERE "
                + Export.c("id", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries, inqueries)
                + " ORDER BY id", conn);
            t.TableName = "squerybuilder";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM squerybuilder_conditions WHERE "
                + Export.c("query", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries, inqueries)
                + " ORDER BY id", conn);
            t.TableName = "squerybuilder_conditions";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM squerybuilder_joins WHERE "
                + Export.c("query", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries, inqueries)
                + " ORDER BY id", conn);
            t.TableName = "squerybuilder_joins";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM squerybuilder_columns WHERE "
                + Export.c("query", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries, inqueries)
                + " ORDER BY id", conn);
            t.TableName = "squerybuilder_columns";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM squerybuilder_headers WHERE "
                + Export.c("query", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries, inqueries)
                + " ORDER BY id", conn);
            t.TableName = "squerybuilder_headers";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM squerybuilder_colors WHERE "
                + Export.c("query", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries, inqueries)
                + " ORDER BY id", conn);
            t.TableName = "squerybuilder_colors";
            ds.Tables.Add(t);
            // Default columns are looked up without the sub-query ids.
            t = Data.Get("SELECT * FROM sdefaultcolumns WHERE "
                + Export.c("query", viewfieldQueries, columnQueries, assignmentQueries, scriptQueries)
                + " ORDER BY id", conn);
            t.TableName = "sdefaultcolumns";
            ds.Tables.Add(t);

            t = Data.Get("SELECT * FROM semailbuilder WHERE "
                + Export.c("id", emails) + " ORDER BY id", conn);
            t.TableName = "semailbuilder";
            ds.Tables.Add(t);
            t = Data.Get("SELECT * FROM semailcolumns WHERE "
                + Export.c("email", emails) + " ORDER BY id", conn);
            t.TableName = "semailcolumns";
            ds.Tables.Add(t);

            // stemplates is built in memory. filename_zip holds the temp copy that goes into the
            // zip, and printtemplate holds the template name. A name already in the table is
            // skipped, so a template shared by several columns or view fields is copied once.
            // Templates not found under dir plus Templates are left out.
            string tmpdir;
            t = new DataTable("stemplates");
            t.Columns.Add("filename_zip");
            t.Columns.Add("printtemplate");
            DataTable templates = t;
            foreach (DataRow row in columns.Rows)
            {// Export templates from both tables in same zip-file
                if (Parser.ToInt32(row["texttype"]) == 2 && row["printtemplate"].ToString() != ""
                    && !Parser2.Contains(t.DefaultView, "printtemplate", row["printtemplate"].ToString()))
                {
                    // tmpdir is reused: first it holds the source path, then the temp copy path
                    // that is written into the row.
                    if (File.Exists(tmpdir = dir + "Templates\\" + row["printtemplate"]))
                    {
                        File.Copy(tmpdir, tmpdir = tmpFile + ".ct" + row["id"], true);
                        t.Rows.Add(tmpdir, row["printtemplate"].ToString());
                    }
                }
            }
            foreach (DataRow row in viewfields.Rows)
            {
                if (Parser.ToInt32(row["texttype"]) == 2 && row["printtemplate"].ToString() != ""
                    && !Parser2.Contains(t.DefaultView, "printtemplate", row["printtemplate"].ToString()))
                {
                    if (File.Exists(tmpdir = dir + "Templates\\" + row["printtemplate"]))
                    {
                        File.Copy(tmpdir, tmpdir = tmpFile + ".vft" + row["id"], true);
                        t.Rows.Add(tmpdir, row["printtemplate"].ToString());
                    }
                }
            }
            ds.Tables.Add(t);

            // All user rights are exported regardless of the apps, like the user group rights
            // above.
            t = Data.Get("SELECT * FROM susers_rights ORDER BY id", conn);
            t.TableName = "susers_rights";
            ds.Tables.Add(t);

            // Each exported form has its own data table and a matching _history table. Both are
            // always added to the DataSet, so the XML schema contains them.
            foreach (DataRow table in stables.Rows)
            {
                string dbname = table["dbname"].ToString();
                DataTable th;
                // Record data is copied only when requested. It is never copied for the listed
                // tables or for any table whose name starts with sstatistics.
                if (includeData && dbname != "susers" && dbname != "ssynchro" && dbname != "slayout"
                    && dbname != "sholiday" && !dbname.StartsWith("sstatistics") && dbname != "sinvalidlogins")
                {
                    t = Data.Get("SELECT * FROM " + dbname + " ORDER BY id", conn);
                    t.TableName = dbname;
                    th = Data.Get("SELECT * FROM " + dbname + "_history ORDER BY id", conn);
                    th.TableName = dbname + "_history";
                    // When files are requested, RichTextBox fields of every live and history row
                    // are scanned for file ids. Attachment fields add OR conditions that select
                    // the sfiles rows they point to, once for the table and once for its history.
                    if (includeFiles)
                    {
                        foreach (DataRow column in Data.Get("SELECT type, dbname FROM scolumns WHERE form = " + table["id"], conn).Rows)
                        {
                            if (column["type"].ToString() == "RichTextBox")
                            {
                                foreach (DataRow row in t.Rows)
                                {
                                    Controls.RichTextBox.GetFiles(row[column["dbname"].ToString()].ToString(), files);
                                }
                                foreach (DataRow row in th.Rows)
                                {
                                    Controls.RichTextBox.GetFiles(row[column["dbname"].ToString()].ToString(), files);
                                }
                            }
                            else if (NgType.IsAttachment(column["type"].ToString()))
                            {
                                if (sb.Length != 0)
                                {
                                    sb.Append(" OR ");
                                }
                                sb.Append("id IN (SELECT " + column["dbname"] + " FROM " + dbname + ")");
                                if (sb.Length != 0)
                                {
                                    sb.Append(" OR ");
                                }
                                sb.Append("id IN (SELECT " + column["dbname"] + " FROM " + dbname + "_history)");
                            }
                        }
                    }
                }
                else
                {
                    // Without data, only rows with id 0 are read, which still yields the table's
                    // structure for the schema.
                    t = Data.Get("SELECT * FROM " + dbname + " WHERE id = 0", conn);
                    t.TableName = dbname;
                    th = Data.Get("SELECT * FROM " + dbname + "_history WHERE id = 0", conn);
                    th.TableName = dbname + "_history";
                }
                ds.Tables.Add(t);
                ds.Tables.Add(th);
            }
            // The collected file ids become one more OR branch of the sfiles filter.
            if (files.Length != 0)
            {
                if (sb.Length != 0)
                {
                    sb.Append(" OR ");
                }
                sb.Append("id IN (");
                sb.Append(files.ToString());
                sb.Append(")");
            }

            // Images of the exported groups are included as files too, and an image value of 0
            // means none.
            foreach (DataRow row in appgroups.Rows)
            {
                int oi = Parser.ToInt32(row["image"]);
                if (oi != 0)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(" OR ");
                    }
                    sb.Append("id = ");
                    sb.Append(oi);
                }
            }

            // When there is nothing to select, the filter id = 0 still returns the sfiles schema.
            t = Data.Get("SELECT * FROM sfiles WHERE " + (sb.Length == 0 ? "id = 0" : sb.ToString()) + " ORDER BY id", conn);
            t.TableName = "sfiles";
            ds.Tables.Add(t);

            // Each sfiles row's stored file is copied next to the XML as tmpFile plus .id. Rows
            // whose file is gone are removed, so the XML lists only shipped files. i is stepped
            // back so the row that moved into slot i is not skipped.
            for (int i = 0; i < t.Rows.Count; i++)
            {
                string file = Attachment.FilePath((int)t.Rows[i]["id"], dir, t.Rows[i]["filename"].ToString());
                if (File.Exists(file))
                {
                    File.Copy(file, tmpFile + "." + t.Rows[i]["id"], true);
                }
                else
                {
                    t.Rows.RemoveAt(i); // skip records whose file is missing
                    i--;
                }
            }
            #endregion
            // This is the zip file list: the XML first, then one copy per remaining sfiles row,
            // then the template copies. The XML is written only later, so the demo tables below
            // still reach it.
            ArrayList al = new ArrayList();
            al.Add(tmpFile);
            foreach (DataRow row in t.Rows)
            {
                al.Add(tmpFile + "." + row["id"]);
            }
            foreach (DataRow row in templates.Rows)
            {
                al.Add(row["filename_zip"].ToString());
            }
            if (exportAsDemo)
            {
                // A demo export carries the portlets, portlet columns and favorites of user 2 for
                // the active company. If the scalar yields 0, company 1 is used.
                int company = Data.ExecuteScalar2("SELECT id FROM scompanies WHERE active = '" + true.ToString() + "'", conn);
                if (company == 0)
                {
                    company = 1;
                }
                t = Data.Get("SELECT * FROM sportlets WHERE userid = 2 AND company = " + company + " ORDER BY id", conn);
                t.TableName = "sportlets";
                ds.Tables.Add(t);
                // Portlet columns are limited to the view field queries.
                t = Data.Get("SELECT * FROM susers_portletcolumns WHERE userid = 2 AND " + Export.c("query", viewfieldQueries) +
                    " ORDER BY id", conn);
                t.TableName = "susers_portletcolumns";
                ds.Tables.Add(t);
                t = Data.Get("SELECT * FROM sfavorites WHERE userid = 2 AND company = " + company + " ORDER BY id", conn);
                t.TableName = "sfavorites";
                ds.Tables.Add(t);
            }
            // Write xml, Write zip, Delete temp-files
            ds.WriteXml(tmpFile, XmlWriteMode.WriteSchema);

            // WriteSchema above keeps the table structures, so empty tables come back with their
            // columns. Every listed temp file is deleted right after zipping, so the zip must be
            // complete when ZipFiles returns.
            string zip = Zip.ZipFiles(al, true);
            foreach (string str in al)
            {
                File.Delete(str);
            }
            // tmpDir is the empty file from GetTempFileName, which is not in the list and so needs
            // its own delete.
            File.Delete(tmpDir);

            return zip;
        }
    }
}
