/*
 * Loads a packaged export into a DataSet and replays it into the database, recreating app groups,
 * apps, forms, columns and their dependent configuration under new ids. Each pass records old id
 * to new id in a Hashtable, and later passes use those maps to rewrite references. Many entities
 * are first inserted as one-field placeholder rows so that every map is complete before the full
 * rows, which point at each other, are written. Execute does all of this inside one transaction,
 * then clears caches, runs the optional database update and finally calls ImportData to copy the
 * record rows into the renamed tables. The helpers jsImport, rtbImport and ImportComment rewrite
 * ids that are embedded in script text, rich-text download links and comment directives, and the
 * unpacked files are deleted on the success path and on both error paths.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using DravaTor.C.Moduls;

namespace DravaTor.C
{
  /// <summary>
  /// Usage order: the constructor unpacks the file and loads the DataSet, Execute is called once,
  /// and Dispose releases the tables. The id maps are instance fields filled with Hashtable.Add, so
  /// a second Execute on the same instance would throw on the first duplicate key.
  /// </summary>
  public class Import
  {   
    /// <summary>
    /// Reads the cell in row i of the named column, or DBNull when the exported table has no such
    /// column. Copy loops walk the target form's columns, so a column the export lacks is written
    /// as DBNull instead of throwing. The row index is not range-checked.
    /// </summary>
    public static object c(System.Data.DataTable data, int i, string dbname)
    {
      if(data.Columns.Contains(dbname))
        return data.Rows[i][dbname];
      else
        return System.DBNull.Value;
    }
    /// <summary>
    /// The translated id, or the id itself when the table does not hold it.
    /// </summary>
    public static int tID(object o, Hashtable tValues)
    {
      return tID(o, tValues, false);
    }
    /// <summary>
    /// Example with tValues {5 → 42}: an input of 5 gives 42, and an input of 7 gives 7, or 0 when
    /// returnZeroIfNotFound is true. The key is the int produced by Parser.ToInt32, so the maps
    /// must hold boxed int keys, which is what the int-typed id columns supply.
    /// </summary>
    public static int tID(object o, Hashtable tValues, bool returnZeroIfNotFound)
    {
      int i = Parser.ToInt32(o);

      // A pass-through keeps references to ids that were not part of the export. A result of 0 is
      // used by callers to mean "not imported" and to skip dependent rows.
      if(tValues.Contains(i))
        return (int) tValues[i];
      else if(returnZeroIfNotFound)
        return 0;
      else
        return i;
    }
    /// <summary>
    /// All tables from the export XML. Dispose sets it to null, so Execute cannot run after
    /// Dispose.
    /// </summary>
    private DataSet ds = new System.Data.DataSet();
    /// <summary>
    /// Maps an old form (stables) id to the id assigned on insert. tTable_ID reads it.
    /// </summary>
    private Hashtable tTables1 = new Hashtable();
    /// <summary>
    /// Maps an old form id to the unique physical table name chosen for it. ImportData and the
    /// Excel template rewrite use these names.
    /// </summary>
    private Hashtable tTables2 = new Hashtable();
    private Hashtable tAppGroups = new Hashtable();
    private Hashtable tApps = new Hashtable();
    private Hashtable tColumns = new Hashtable();
    /// <summary>
    /// The remaining maps each go from an exported id to the new row id. tQueryBuilder,
    /// tQueryBuilder_Columns and tViewFields also store 0 for rows that were deliberately not
    /// imported.
    /// </summary>
    private Hashtable tExport = new Hashtable();
    private Hashtable tScript = new Hashtable();
    private Hashtable tQueryBuilder = new Hashtable();
    private Hashtable tQueryBuilder_Columns = new Hashtable();
    private Hashtable tEMailBuilder = new Hashtable();
    private Hashtable tCategories = new Hashtable();
    private Hashtable tViewPages = new Hashtable();
    private Hashtable tViewFields = new Hashtable();
    /// <summary>
    /// Maps an old sfiles id to the value returned by Attachment.Add. tID later casts these values
    /// to int.
    /// </summary>
    private Hashtable tFiles = new Hashtable();
    private User user;
    private DravaTorDictionary2 dictionary;
    /// <summary>
    /// Path of the loaded XML. It is also the prefix of sidecar files: attachments are read from
    /// xml + '.' + id and templates from xml + extension.
    /// </summary>
    private string xml;
    /// <summary>
    /// Every path extracted by the second unzip. DeleteFiles removes them all.
    /// </summary>
    private ArrayList zip;
    private DbStructure dbs;
    /// <summary>
    /// Structure of the form being copied at the moment. Its Columns list drives each copy loop, so
    /// only columns that exist in the target schema are written.
    /// </summary>
    private DbForm dbform;

    /// <summary>
    /// With unzip set, the file is an outer archive whose first entry is itself the package, so two
    /// levels of unpacking are done. The package is then unpacked with the extra flag and searched
    /// for its XML.
    /// </summary>
    public Import(string path, bool unzip, bool deletefile, User user, DravaTorDictionary2 dictionary)
    {
      this.user = user;
      this.dictionary = dictionary;

      if(unzip)
      {
        try
        {
          // If anything in this outer stage fails, including a file deletion, the original
          // exception is replaced by a localized message.
          zip = Zip.UnzipFile(path);

          if(deletefile)
            File.Delete(path);

          // The first extracted entry is taken as the inner package. The other entries are deleted
          // at once, and failures there are ignored.
          path = zip[0].ToString();

          for(int i = 1; i < zip.Count; i ++)
            try
            {
              File.Delete(zip[i].ToString());
            }
            catch
            { }
        }
        catch
        {
          throw new Exception(dictionary[487]);
        }
      }

      zip = Zip.UnzipFile(path, true);

      // When unzip was used, path now names the extracted inner package, which is deleted even if
      // deletefile is false.
      if(deletefile || unzip)
        try
        {
          File.Delete(path);
        }
        catch
        { }

      // Only the first .xml file is loaded. Any other extracted files stay in zip and are removed
      // later by DeleteFiles.
      foreach(string s in zip)
        if(Path.GetExtension(s) == ".xml")
        {
          xml = s;
          break;
        }

      if(xml == null)
        throw new System.Exception(dictionary[480]);

      // ReadSchema applies the schema embedded in the XML. The (int) casts on id columns in
      // Execute depend on those column types.
      ds.ReadXml(xml, System.Data.XmlReadMode.ReadSchema);
    }
    /// <summary>
    /// Disposes every table and then the set, and nulls ds so a second call does nothing.
    /// </summary>
    public void Dispose()
    {
      if(ds != null)
      {
        foreach(DataTable dt in ds.Tables)
          dt.Dispose();

        ds.Dispose();
        ds = null;
      }
    }
    /// <summary>
    /// Deletion errors are ignored, so the method can run after a partial failure or after files
    /// are already gone. Execute calls it on the success path and on both error paths.
    /// </summary>
    private void DeleteFiles()
    {
      foreach(string fn in zip)
        try
        {
          File.Delete(fn);
        }
        catch
        { }
    }
    /// <summary>
    /// Form ids of 2 or less, including 0 and negatives, are returned unchanged without a lookup.
    /// Example: if 15 was imported as 230, 15 gives 230, and an unmapped 16 gives 0 or 16 depending
    /// on the flag.
    /// </summary>
    private int tTable_ID(object o, bool returnZeroIfNotFound)
    {
      int i = Parser.ToInt32(o);

      if(i <= 2)
        return i;

      if(tTables1.Contains(i))
        return (int) tTables1[i];
      else if(returnZeroIfNotFound)
        return 0;
      else
        return i;
    }
    /// <summary>
    /// Returns "" for any form that was not in the export's stables table, including the low ids
    /// that tTable_ID passes through.
    /// </summary>
    private string tTable_DbName(object o)
    {
      int i = Parser.ToInt32(o);

      if(tTables2.Contains(i))
        return (string) tTables2[i];
      else
        return "";
    }
    /// <summary>
    /// Column ids up to 19 pass through unchanged. Execute also saves exported columns with ids of
    /// 19 or less under their own id, so these references stay valid.
    /// </summary>
    private int tColumn(object o, bool returnZeroIfNotFound)
    {
      int i = Parser.ToInt32(o);

      if(i <= 19)
        return i;

      return Import.tID(i, tColumns, returnZeroIfNotFound);
    }
    /// <summary>
    /// Reads column dbname of row i and maps it as a column id.
    /// </summary>
    private int tColumn(DataTable data, int i, string dbname, bool returnZeroIfNotFound)
    {
      return tColumn(Import.c(data, i, dbname), returnZeroIfNotFound);
    }
    /// <summary>
    /// Returns 0 for any query that is not in tQueryBuilder and for queries stored there as 0
    /// (skipped). Most callers drop the row in that case.
    /// </summary>
    private int tQuery(DataTable data, int i)
    {
      return Import.tID(Import.c(data, i, "query"), tQueryBuilder, true);
    }
    private int tQuery(DataTable data, int i, string dbname)
    {
      return Import.tID(Import.c(data, i, dbname), tQueryBuilder, true);
    }
    /// <summary>
    /// Returns true when the package was treated as a system portal unit, in which case apps were
    /// not imported and app references were pointed at app 1. The configuration is written inside a
    /// transaction. Record data is copied afterwards by ImportData, outside that transaction.
    /// </summary>
    public bool Execute(int portal, int appgroup, User owner, bool importHistory, bool importRights, bool importBindings, bool importAsDemo, string dir, bool developer, DbConnection conn)
    {
      DataSaver saver = null;
      string file, type, value, dbname;
      int id, realCID;
      double version = 0;

      // The version is optional. Without an sversion row it stays 0 and is passed as 0 to
      // Update.UpdateDatabase and to the ImportData error text.
      try
      {
        version = Parser.ToDouble(ds.Tables["sversion"].Rows[0]["version"]);
      }
      catch
      { }

      bool systemPortalUnit = false;

      try
      {
        // Developers import such a package as ordinary apps. Everyone else has all app references
        // forced to 1.
        systemPortalUnit = ds.Tables["sversion"].Rows[0]["exportinfo"].ToString() == "PartOfSystem" && !developer;
      }
      catch
      { }

      DbCommand cmd = new DbCommand(conn);
      dbs = new DbStructure(DbStructure.A(), conn);

      DataTable t_sappgroups = ds.Tables["sappgroups"];
      // A missing optional table is replaced by an empty one so the loops below run zero times.
      // Rights tables may stay null because GetRights checks for null.
      if(t_sappgroups == null) t_sappgroups = new DataTable();

      // With a target app group given, the exported groups are discarded and every app is attached
      // to that group. Without one, the export must supply at least one group.
      if(appgroup != 0)
        t_sappgroups.Clear();
      else
        if(t_sappgroups.Rows.Count == 0)
        throw new System.Exception(dictionary[654]);

      DataTable t_sappgroups_rights = ds.Tables["sappgroups_rights"];

      DataTable t_sapps = ds.Tables["sapps"];
      if(t_sapps == null) t_sapps = new DataTable();

      DataTable t_sapps_rights = ds.Tables["sapps_rights"];

      DataTable t_stables = ds.Tables["stables"];
      if(t_stables == null) t_stables = new DataTable();

      DataTable t_stables_norights = ds.Tables["stables_norights"];
      DataTable t_stables_rights_modify = ds.Tables["stables_rights_modify"];

      DataTable t_scolumns = ds.Tables["scolumns"];
      if(t_scolumns == null) t_scolumns = new DataTable();

      // For File, RichText, HTML and JavaScript columns, a non-empty def is moved into val and def
      // is cleared. This edits the loaded DataSet in place before any copying.
      foreach(DataRow row in t_scolumns.Rows)
        if(row["def"].ToString().Length != 0)
          if(row["type"].ToString() == "File" || row["type"].ToString() == "RichText" || row["type"].ToString() == "HTML" || row["type"].ToString() == "JavaScript")
          {
            row["val"] = row["def"].ToString();
            row["def"] = "";
          }

      DataTable t_scolumns_norights = ds.Tables["scolumns_norights"];
      DataTable t_scolumns_rights = ds.Tables["scolumns_rights"];

      DataTable t_scolumns_conditions = ds.Tables["scolumns_conditions"];
      if(t_scolumns_conditions == null) t_scolumns_conditions = new DataTable();

      DataTable t_sassignments = ds.Tables["sassignments"];
      if(t_sassignments == null) t_sassignments = new DataTable();

      DataTable t_sdefaultcolumns = ds.Tables["sdefaultcolumns"];
      if(t_sdefaultcolumns == null) t_sdefaultcolumns = new DataTable();

      DataTable t_semailbuilder = ds.Tables["semailbuilder"];
      if(t_semailbuilder == null) t_semailbuilder = new DataTable();

      DataTable t_semailcolumns = ds.Tables["semailcolumns"];
      if(t_semailcolumns == null) t_semailcolumns = new DataTable();

      DataTable t_sexport = ds.Tables["sexport"];
      if(t_sexport == null) t_sexport = new DataTable();

      DataTable t_sexportcolumns = ds.Tables["sexportcolumns"];
      if(t_sexportcolumns == null) t_sexportcolumns = new DataTable();

      DataTable t_sngscript = ds.Tables["sngscript"];
      if(t_sngscript == null) t_sngscript = new DataTable();

      DataTable t_sexpressionbuilder = ds.Tables["sexpressionbuilder"];
      if(t_sexpressionbuilder == null) t_sexpressionbuilder = new DataTable();

      DataTable t_sselect = ds.Tables["sselect"];
      if(t_sselect == null) t_sselect = new DataTable();

      DataTable t_snewrecord = ds.Tables["snewrecord"];
      if(t_snewrecord == null) t_snewrecord = new DataTable();

      DataTable t_squerybuilder = ds.Tables["squerybuilder"];
      if(t_squerybuilder == null) t_squerybuilder = new DataTable();

      DataTable t_squerybuilder_columns = ds.Tables["squerybuilder_columns"];
      if(t_squerybuilder_columns == null) t_squerybuilder_columns = new DataTable();

      DataTable t_squerybuilder_conditions = ds.Tables["squerybuilder_conditions"];
      if(t_squerybuilder_conditions == null) t_squerybuilder_conditions = new DataTable();

      DataTable t_squerybuilder_joins = ds.Tables["squerybuilder_joins"];
      if(t_squerybuilder_joins == null) t_squerybuilder_joins = new DataTable();

      DataTable t_squerybuilder_headers = ds.Tables["squerybuilder_headers"];
      if(t_squerybuilder_headers == null) t_squerybuilder_headers = new DataTable();

      DataTable t_squerybuilder_colors = ds.Tables["squerybuilder_colors"];
      if(t_squerybuilder_colors == null) t_squerybuilder_colors = new DataTable();

      DataTable t_scategories = ds.Tables["scategories"];
      if(t_scategories == null) t_scategories = new DataTable();

      DataTable t_scategories_norights = ds.Tables["scategories_norights"];
      DataTable t_scategories_rights = ds.Tables["scategories_rights"];

      DataTable t_sviewpages = ds.Tables["sviewpages"];
      if(t_sviewpages == null) t_sviewpages = new DataTable();

      DataTable t_sviewpages_norights = ds.Tables["sviewpages_norights"];
      DataTable t_sviewpages_rights = ds.Tables["sviewpages_rights"];

      DataTable t_sviewfields = ds.Tables["sviewfields"];
      if(t_sviewfields == null) t_sviewfields = new DataTable();

      DataTable t_sviewfields_norights = ds.Tables["sviewfields_norights"];
      DataTable t_sviewfields_rights = ds.Tables["sviewfields_rights"];

      DataTable t_srelations = ds.Tables["srelations"];
      if(t_srelations == null) t_srelations = new DataTable();

      DataTable t_sfiles = ds.Tables["sfiles"];
      if(t_sfiles == null) t_sfiles = new DataTable();

      Hashtable files_hash = Data.Hashtable(t_sfiles);

      DataTable t_stemplates = ds.Tables["stemplates"];
      if(t_stemplates == null) t_stemplates = new DataTable();

      // Records where each template was copied, so a template used by several columns or view
      // fields is copied only once.
      t_stemplates.Columns.Add("finalfilename");
      bool hasToImportSystemPart = false;

      // Everything from here to Commit uses this transaction on cmd. Any exception rolls it back.
      cmd.Transaction = conn.BeginTransaction();

      MultipleDataSaver f;
      int i;
      string dbname2;
      DataTable table;
      int realCCID;
      bool visible;
      int indexcolumn;
      bool rename;
      int k;
      string template;
      Excel2 xls;

      try
      {
        // A system part replaces the system application and all rights within the transaction;
        // the old application's files are deleted once it is committed.
        MultipleDataSaver sa = new MultipleDataSaver();

        // A package whose only app has id 1 counts as the system part. The existing app 1 is
        // deleted through sa, its errors are only logged, and all user and user-group rights are
        // removed.
        if(t_sapps.Rows.Count == 1 && ((int) t_sapps.Rows[0]["id"]) == 1)
        {
          hasToImportSystemPart = true;

          AppInfo.Delete(1, true, sa, user, conn);
          sa.Execute(cmd);
          if(sa.ErrorLog != null)
            Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR" + "\r\n" + sa.ErrorLog);

          cmd.CommandText = "DELETE FROM susers_rights";
          cmd.ExecuteNonQuery();
          cmd.CommandText = "DELETE FROM susergroups_rights";
          cmd.ExecuteNonQuery();

          // Caches are cleared here with a null connection so that stale system-app entries are
          // dropped. They are cleared again with conn after the commit.
          AppGroupInfo.ClearCache(false, null);
          AppInfo.ClearCache(false, null);
          CategoryInfo.ClearCache(false, null);
          ViewPageInfo.ClearCache(false, null);
          ViewFieldInfo.ClearCache(false, null);
          FormInfo.ClearCache(false, null);
          Export.ClearCache(false, null);
          ColumnInfo.ClearCache(false, null);
          Assignments.ClearCache(false, null);
          QueryBuilder.ClearCache(false, null);
          Script.ClearCache(false, null);
        }

        // Each exported file is stored from its sidecar copy, and tFiles maps the old id to the
        // new attachment id. This has to run before app groups, because their image is remapped
        // through tFiles.
        for(i = 0; i < t_sfiles.Rows.Count; i ++)
          tFiles.Add
          (
            t_sfiles.Rows[i]["id"],
            DravaTor.C.Attachment.Add(Import.c(t_sfiles, i, "filename").ToString(), xml + '.' + Parser.ToInt32(Import.c(t_sfiles, i, "id")), dir, cmd)
          );

        dbform = dbs.Form("sappgroups");

        for(i = 0; i < t_sappgroups.Rows.Count; i ++)
        {
          // Id 0 makes the saver insert a new row, and Execute returns the id that was assigned.
          saver = new DataSaver(dbform.Name, 0, cmd);

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "system":
                // Demo imports mark every group as system. The company is always the target
                // portal, and sortid is fixed at 1000.
                if(importAsDemo)
                  saver.Add(column.Name, (true).ToString());
                else
                  saver.Add(column.Name, Import.c(t_sappgroups, i, column.Name));
              break;
              case "company":
                saver.Add(column.Name, portal);
              break;
              case "sortid":
                saver.Add(column.Name, 1000);
              break;
              case "image":
                // Unknown images map to 0 rather than keeping the foreign file id.
                saver.Add(column.Name, tID(Import.c(t_sappgroups, i, column.Name), tFiles, true));
              break;
              default:
                saver.Add(column.Name, Import.c(t_sappgroups, i, column.Name));
              break;
            }

          // The id is recorded before rights are saved, so the group mapping exists even if a
          // later step fails and rolls back.
          tAppGroups.Add(t_sappgroups.Rows[i]["id"], id = saver.Execute());
          Rights.Save_AppGroup(id, GetRights(null, t_sappgroups_rights, "appgroupid", t_sappgroups.Rows[i]["id"], importRights, importAsDemo), cmd);
        }

        // Apps are skipped for a system portal unit. Later app references then become 1 instead of
        // a tApps lookup.
        if(!systemPortalUnit)
        {
          dbform = dbs.Form("sapps");

          for(i = 0; i < t_sapps.Rows.Count; i ++)
          {
            // App 1 is saved under its own id with the extra flag. Every other app is inserted
            // with id 0 and gets a new id.
            if(((int) t_sapps.Rows[i]["id"]) == 1)
              saver = new DataSaver(dbform.Name, (int) t_sapps.Rows[i]["id"], true, cmd);
            else
              saver = new DataSaver(dbform.Name, 0, cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "sortid":
                  saver.Add(column.Name, 1000);
                break;
                case "appgroup":
                  // With no target group, the exported group reference is remapped, and an unknown
                  // group becomes 0.
                  if(appgroup == 0)
                    saver.Add(column.Name, tID(Import.c(t_sapps, i, column.Name), tAppGroups, true));
                  else
                    saver.Add(column.Name, appgroup);
                break;
                default:
                  saver.Add(column.Name, Import.c(t_sapps, i, column.Name));
                break;
              }

            tApps.Add(t_sapps.Rows[i]["id"], id = saver.Execute());
            Rights.Save_App(id, GetRights(null, t_sapps_rights, "appid", t_sapps.Rows[i]["id"], importRights, importAsDemo), cmd);
          }
        }

        dbform = dbs.Form("stables");

        for(i = 0; i < t_stables.Rows.Count; i ++)
        {
          // The exported dbname is also the name of this form's data table in ds. It is therefore
          // kept alongside the new unique name dbname2.
          dbname = Import.c(t_stables, i, "dbname").ToString();
          indexcolumn = 0;
          // DbForm.UniqueName derives a table name that does not clash in the target database.
          // Example: a form exported as "orders" can come back under another name, and ImportData
          // and template rewriting then use that name.
          tTables2.Add(t_stables.Rows[i]["id"], dbname2 = DbForm.UniqueName(dbname, true, cmd));

          // Forms with an exported id below 10 keep that id. All others are inserted as new rows.
          if(((int) t_stables.Rows[i]["id"]) < 10)
            saver = new DataSaver(dbform.Name, (int) t_stables.Rows[i]["id"], true, cmd);
          else
            saver = new DataSaver(dbform.Name, 0, cmd);

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "system":
                if(importAsDemo)
                  saver.Add(column.Name, (true).ToString());
                else
                  saver.Add(column.Name, Import.c(t_stables, i, column.Name));
              break;
              case "app":
                saver.Add(column.Name, systemPortalUnit ? 1 : tID(Import.c(t_stables, i, column.Name), tApps, true));
              break;
              case "dbname":
                saver.Add(column.Name, dbname2);
              break;
              case "indexpid":
                // The index column is captured here because FormInfo.Create needs it after the row
                // is saved.
                indexcolumn = Parser.ToInt32(Import.c(t_stables, i, column.Name));
                saver.Add(column.Name, indexcolumn);
              break;
              default:
                saver.Add(column.Name, Import.c(t_stables, i, column.Name));
              break;
            }

          tTables1.Add(t_stables.Rows[i]["id"], id = saver.Execute());
          // Creates the form's runtime structures under the new name. Both MaxGen values are taken
          // from the exported data, and the history value is 0 when no history table was exported.
          FormInfo.Create
          (
            id,
            dbname2,
            indexcolumn,
            DbForm.MaxGen(ds.Tables[dbname]),
            ds.Tables[dbname + "_history"] == null ? 0 : DbForm.MaxGen(ds.Tables[dbname + "_history"]),
            cmd
          );

          Rights.Save_Form(id, GetRights(t_stables_norights, t_stables_rights_modify, "form", t_stables.Rows[i]["id"], importRights, importAsDemo), cmd);
        }

        // First column pass: each column gets only a placeholder row, with system set to DBNull,
        // so every column id is mapped before the full rows are written. Full rows can reference
        // other columns, queries and view pages.
        for(i = 0; i < t_scolumns.Rows.Count; i ++)
        {
          if(((int) t_scolumns.Rows[i]["id"]) <= 19)
            saver = new DataSaver("scolumns", (int) t_scolumns.Rows[i]["id"], true, cmd);
          else
            saver = new DataSaver("scolumns", 0, cmd);

          saver.Add("system", DBNull.Value);
          tColumns.Add(t_scolumns.Rows[i]["id"], id = saver.Execute());
          Rights.Save_Column(id, GetRights(t_scolumns_norights, t_scolumns_rights, "columnid", t_scolumns.Rows[i]["id"], importRights, importAsDemo), cmd);
        }

        // Placeholder rows for exports, scripts and e-mail templates are created so their ids can
        // be referenced before their real contents are written further down.
        for(i = 0; i < t_sexport.Rows.Count; i ++)
        {
          saver = new DataSaver("sexport", 0, cmd);
          saver.Add("name", DBNull.Value);
          tExport.Add(t_sexport.Rows[i]["id"], saver.Execute());
        }

        for(i = 0; i < t_sngscript.Rows.Count; i ++)
        {
          saver = new DataSaver("sngscript", 0, cmd);
          saver.Add("form", DBNull.Value);
          tScript.Add(t_sngscript.Rows[i]["id"], saver.Execute());
        }

        // A query whose form does not resolve is recorded as 0 and never created. Example: without
        // importBindings, a query on unexported form 37 maps to 0, and every row that references
        // it is skipped later.
        for(i = 0; i < t_squerybuilder.Rows.Count; i ++)
          if(tTable_ID(c(t_squerybuilder, i, "form"), !importBindings) != 0)
          {
            saver = new DataSaver("squerybuilder", 0, cmd);
            saver.Add("form", DBNull.Value);
            tQueryBuilder.Add(t_squerybuilder.Rows[i]["id"], saver.Execute());
          }
          else
            tQueryBuilder.Add(t_squerybuilder.Rows[i]["id"], 0);

        // Query columns of a skipped query are also recorded as 0 and skipped.
        for(i = 0; i < t_squerybuilder_columns.Rows.Count; i ++)
          if(tQuery(t_squerybuilder_columns, i) != 0)
          {
            saver = new DataSaver("squerybuilder_columns", 0, cmd);
            saver.Add("query", DBNull.Value);
            tQueryBuilder_Columns.Add(t_squerybuilder_columns.Rows[i]["id"], saver.Execute());
          }
          else
            tQueryBuilder_Columns.Add(t_squerybuilder_columns.Rows[i]["id"], 0);

        for(i = 0; i < t_semailbuilder.Rows.Count; i ++)
        {
          saver = new DataSaver("semailbuilder", 0, cmd);
          saver.Add("var1", DBNull.Value);
          tEMailBuilder.Add(t_semailbuilder.Rows[i]["id"], saver.Execute());
        }

        // Categories are copied in a single pass because their only remapped reference is the app.
        dbform = dbs.Form("scategories");

        for(i = 0; i < t_scategories.Rows.Count; i ++)
        {
          saver = new DataSaver(dbform.Name, 0, cmd);

          foreach(DbColumn column in dbform.Columns)
            if(column.Name == "app")
              saver.Add(column.Name, systemPortalUnit ? 1 : tID(Import.c(t_scategories, i, column.Name), tApps, true));
            else
              saver.Add(column.Name, Import.c(t_scategories, i, column.Name));

          tCategories.Add(t_scategories.Rows[i]["id"], id = saver.Execute());
          Rights.Save_Category(id, GetRights(t_scategories_norights, t_scategories_rights, "categoryid", t_scategories.Rows[i]["id"], importRights, importAsDemo), cmd);
        }

        // View pages get placeholders now because view fields, columns and other view pages point
        // at them.
        for(i = 0; i < t_sviewpages.Rows.Count; i ++)
        {
          saver = new DataSaver("sviewpages", 0, cmd);
          saver.Add("system", DBNull.Value);
          tViewPages.Add(t_sviewpages.Rows[i]["id"], id = saver.Execute());
          Rights.Save_ViewPage(id, GetRights(t_sviewpages_norights, t_sviewpages_rights, "viewpageid", t_sviewpages.Rows[i]["id"], importRights, importAsDemo), cmd);
        }

        // Grid, calendar, planner, history, chart and tree fields depend on a query. They are
        // dropped (mapped to 0) when their query was skipped, while other field types are always
        // kept.
        for(i = 0; i < t_sviewfields.Rows.Count; i ++)
        {
          visible =
            Import.c(t_sviewfields, i, "type").ToString() == "DataGrid" ||
            Import.c(t_sviewfields, i, "type").ToString() == "LiteDataGrid" ||
            Import.c(t_sviewfields, i, "type").ToString() == "Calendar" ||
            Import.c(t_sviewfields, i, "type").ToString() == "Planner" ||
            Import.c(t_sviewfields, i, "type").ToString() == "History" ||
            Import.c(t_sviewfields, i, "type").ToString() == "Chart" ||
            Import.c(t_sviewfields, i, "type").ToString() == "Tree";

          if(!visible || tQuery(t_sviewfields, i) != 0)
          {
            saver = new DataSaver("sviewfields", 0, cmd);
            saver.Add("system", DBNull.Value);
            saver.Add("viewpage", tID(Import.c(t_sviewfields, i, "viewpage"), tViewPages, true));
            tViewFields.Add(t_sviewfields.Rows[i]["id"], id = saver.Execute());
            Rights.Save_ViewField(id, GetRights(t_sviewfields_norights, t_sviewfields_rights, "viewfieldid", t_sviewfields.Rows[i]["id"], importRights, importAsDemo), cmd);
          }
          else
            tViewFields.Add(t_sviewfields.Rows[i]["id"], 0);
        }

        // f collects the schema changes from ColumnInfo.Create so they run together after every
        // column row has been saved.
        f = new MultipleDataSaver();
        dbform = dbs.Form("scolumns");

        // && binds tighter than ||, so any column that is neither DataGrid nor LiteDataGrid is
        // written, and a grid column is written only when its query was imported.
        for(i = 0; i < t_scolumns.Rows.Count; i ++)
          if(!(c(t_scolumns, i, "type").ToString() == "DataGrid") && !(c(t_scolumns, i, "type").ToString() == "LiteDataGrid") || tQuery(t_scolumns, i) != 0)
          {
            type = Import.c(t_scolumns, i, "type").ToString();
            value = Import.c(t_scolumns, i, "validation").ToString();
            int mlength = Parser.ToInt32(Import.c(t_scolumns, i, "maxlength"));

            // sqt is the SQL type for the column. An empty string means no physical column is
            // created and no data is copied for it.
            string sqt = DbType.Get(type, value, mlength, cmd.Driver);

            // For plain string columns, maxlength is widened to the longest value in the exported
            // data, and in the history when that is imported. Example: maxlength 50 with a longest
            // value of 72 characters gives an SQL type of length 72, and maxlength is saved as 72.
            if(sqt != "" && DbType.GetType(type, value) == "String" && !NgType.IsBlob(type))
            {
              int realFormID = Parser.ToInt32(Import.c(t_scolumns, i, "form"));

              string realDBName = null;

              // The data table in ds is named after the original dbname, so the owning form's old
              // id is matched against stables to find it.
              foreach(DataRow dr in t_stables.Rows)
                if((int) dr["id"] == realFormID)
                {
                  realDBName = dr["dbname"].ToString();
                  break;
                }

              if(realDBName != null)
              {
                string columnName = Import.c(t_scolumns, i, "dbname").ToString();

                table = ds.Tables[realDBName];

                // Every data row must contain the column. A missing column throws, and the whole
                // import rolls back.
                if(table != null)
                  foreach(DataRow dr in table.Rows)
                    if(dr[columnName].ToString().Length > mlength)
                      mlength = dr[columnName].ToString().Length;

                if(importHistory)
                {
                  table = ds.Tables[realDBName + "_history"];

                  if(table != null)
                    foreach(DataRow dr in table.Rows)
                      if(dr[columnName].ToString().Length > mlength)
                        mlength = dr[columnName].ToString().Length;
                }

                sqt = DbType.Get(type, value, mlength, cmd.Driver);
              }
            }

            // visible is reused to hold the indexcolumn flag. That field is skipped inside the
            // loop and added once after it.
            visible = false;
            // realCID is the placeholder id from the first column pass, so this saver completes
            // that row.
            saver = new DataSaver(dbform.Name, realCID = tID(Import.c(t_scolumns, i, "id"), tColumns, true), cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "form":
                  saver.Add(column.Name, tTable_ID(Import.c(t_scolumns, i, column.Name), !importBindings));
                break;
                case "def":
                  // For AutoSum, def holds a column id, and for Button it holds a form id. Both
                  // are remapped and stored as text.
                  switch(Import.c(t_scolumns, i, "type").ToString())
                  {
                    case "AutoSum":
                      saver.Add(column.Name, tColumn(t_scolumns, i, column.Name, !importBindings).ToString());
                    break;
                    case "Button":
                      saver.Add(column.Name, tTable_ID(Import.c(t_scolumns, i, column.Name), !importBindings).ToString());
                    break;
                    default:
                      saver.Add(column.Name, Import.c(t_scolumns, i, column.Name));
                    break;
                  }
                break;
                case "val":
                  switch(Import.c(t_scolumns, i, "type").ToString())
                  {
                    case "RichText":
                      // RichText content has its encrypted download links re-pointed to the newly
                      // stored files.
                      saver.Add(column.Name, rtbImport(Import.c(t_scolumns, i, column.Name), files_hash, tFiles, true));
                    break;
                    case "JavaScript":
                      // JavaScript content has its (BTn) and (DGn) tokens rewritten using the
                      // column map.
                      saver.Add(column.Name, jsImport(Import.c(t_scolumns, i, column.Name), tColumns));
                    break;
                    default:
                      saver.Add(column.Name, Import.c(t_scolumns, i, column.Name));
                    break;
                  }
                break;
                case "onblur":
                case "onchange":
                case "onclick":
                case "onfocus":
                case "button_onclick":
                  // Event scripts get the same token rewrite with the column map.
                  saver.Add(column.Name, jsImport(Import.c(t_scolumns, i, column.Name), tColumns));
                break;
                case "indexcolumn":
                  visible = Parser.ToBool(Import.c(t_scolumns, i, column.Name));
                break;
                case "extendedmax1":
                  saver.Add(column.Name, tColumn(t_scolumns, i, column.Name, !importBindings));
                break;
                case "query":
                case "valuesquery":
                case "helpquery":
                case "filterquery":
                  saver.Add(column.Name, tQuery(t_scolumns, i, column.Name));
                break;
                case "gotoviewpage":
                  saver.Add(column.Name, tID(Import.c(t_scolumns, i, column.Name), tViewPages, true));
                break;
                case "printtemplate":
                  // Print template: with texttype 2 and a name set, the matching template row is
                  // found, and realCCID is used here only as the loop index. If no sidecar file
                  // exists, printtemplate is left out of the saver.
                  if(Parser.ToInt32(Import.c(t_scolumns, i, "texttype")) == 2 && Import.c(t_scolumns, i, column.Name).ToString().Length > 0)
                    for(realCCID = 0; realCCID < t_stemplates.Rows.Count; realCCID ++)
                      if(c(t_stemplates, realCCID, column.Name).ToString() == c(t_scolumns, i, column.Name).ToString())
                      {
                        file = xml + Path.GetExtension(c(t_stemplates, realCCID, "filename_zip").ToString());

                        if(File.Exists(file))
                        {
                          // The template is copied once under a unique name in the Templates
                          // folder, and later users reuse finalfilename.
                          if(c(t_stemplates, realCCID, "finalfilename").ToString().Length == 0)
                          {
                            template = Files.UniquePath(dir + @"Templates\" + Path.GetFileName(c(t_scolumns, i, column.Name).ToString()));

                            t_stemplates.Rows[realCCID]["finalfilename"] = template;
                            File.Copy(file, template, true);

                            if(Path.GetExtension(template).ToLower() == ".xls")
                            {
                              rename = false;

                              // The Excel file is opened only when at least one form received a
                              // table name different from its exported one.
                              for(k = 0; k < t_stables.Rows.Count; k ++)
                                if(Import.c(t_stables, k, "dbname").ToString() != tTable_DbName(Import.c(t_stables, k, "id")))
                                {
                                  rename = true;
                                  break;
                                }

                              if(rename)
                                try
                                {
                                  // Each "#old#.#" placeholder in the workbook becomes "#new#.#".
                                  // Any failure here is ignored and the copied file is kept as it
                                  // is.
                                  xls = new Excel2(template, dir);

                                  for(k = 0; k < t_stables.Rows.Count; k ++)
                                    if(Import.c(t_stables, k, "dbname").ToString() != tTable_DbName(Import.c(t_stables, k, "id")))
                                      xls.Replace
                                      (
                                        "#" + Import.c(t_stables, k, "dbname") + "#.#",
                                        "#" + tTable_DbName(Import.c(t_stables, k, "id")) + "#.#"
                                      );

                                  xls.Save();
                                }
                                catch
                                { }
                            }
                          }

                          // Only the file name is stored, not the directory.
                          saver.Add(column.Name, Path.GetFileName(c(t_stemplates, realCCID, "finalfilename").ToString()));
                        }

                        break;
                      }
                break;
                case "maxlength":
                  // Uses the same condition as the widening step above, so maxlength matches the
                  // length used in sqt. Otherwise the exported value is kept.
                  saver.Add(column.Name, (sqt != "" && DbType.GetType(type, value) == "String" && !NgType.IsBlob(type)) ? mlength : c(t_scolumns, i, column.Name));
                break;
                default:
                  saver.Add(column.Name, c(t_scolumns, i, column.Name));
                break;
              }

            saver.Add("indexcolumn", (visible).ToString());
            saver.Execute();

            // Queues creation of the physical column in the new table, under the new form id and
            // new table name, with the index flag and index columns.
            if(sqt != "")
              ColumnInfo.Create(tTable_ID(Import.c(t_scolumns, i, "form"), !importBindings), tTable_DbName(Import.c(t_scolumns, i, "form")), realCID, Import.c(t_scolumns, i, "dbname").ToString(), sqt, visible, Import.c(t_scolumns, i, "indexcolumns").ToString(), cmd, f);
          }

        // All queued schema changes run here, still inside the transaction and before any
        // dependent rows are written.
        f.Execute(cmd);
        dbform = dbs.Form("scolumns_conditions");

        for(i = 0; i < t_scolumns_conditions.Rows.Count; i ++)
        {
          saver = new DataSaver(dbform.Name, 0, cmd);

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "conditioncolumn":
              case "columnid":
              case "comparecolumn":
                // Condition, subject and compare columns are all column ids.
                saver.Add(column.Name, tColumn(t_scolumns_conditions, i, column.Name, !importBindings));
              break;
              default:
                saver.Add(column.Name, Import.c(t_scolumns_conditions, i, column.Name));
              break;
            }

          saver.Execute();
        }

        dbform = dbs.Form("sdefaultcolumns");

        // A default column is kept only when both its query and its column resolve to non-zero
        // ids.
        for(i = 0; i < t_sdefaultcolumns.Rows.Count; i ++)
          if(tQuery(t_sdefaultcolumns, i) != 0)
          {
            realCID = tColumn(t_sdefaultcolumns, i, "columnid", !importBindings);

            if(realCID != 0)
            {
              saver = new DataSaver(dbform.Name, 0, cmd);

              foreach(DbColumn column in dbform.Columns)
                switch(column.Name)
                {
                  case "query":
                    saver.Add(column.Name, tQuery(t_sdefaultcolumns, i, column.Name));
                  break;
                  case "columnid":
                    saver.Add(column.Name, realCID);
                  break;
                  default:
                    saver.Add(column.Name, Import.c(t_sdefaultcolumns, i, column.Name));
                  break;
                }

              saver.Execute();
            }
          }

        dbform = dbs.Form("semailbuilder");

        for(i = 0; i < t_semailbuilder.Rows.Count; i ++)
        {
          // Second pass: fills the e-mail template placeholder with its real values, and col1 to
          // col4 are remapped as column ids.
          saver = new DataSaver(dbform.Name, tID(Import.c(t_semailbuilder, i, "id"), tEMailBuilder, true), cmd);

          foreach(DbColumn column in dbform.Columns)
            if(column.Name == "col1" || column.Name == "col2" || column.Name == "col3" || column.Name == "col4")
              saver.Add(column.Name, tColumn(t_semailbuilder, i, column.Name, !importBindings));
            else
              saver.Add(column.Name, Import.c(t_semailbuilder, i, column.Name));

          saver.Execute();
        }

        for(i = 0; i < t_semailcolumns.Rows.Count; i ++)
        {
          // Plain SQL is used here, and every value concatenated into it is an integer from a
          // lookup or Parser.ToInt32.
          cmd.CommandText =
            "INSERT INTO semailcolumns (email, sortid, columnid) " +
            "VALUES (" +
              tID(Import.c(t_semailcolumns, i, "email"), tEMailBuilder, true) + ", " + Parser.ToInt32(Import.c(t_semailcolumns, i, "sortid")) + ", " + tColumn(t_semailcolumns, i, "columnid", !importBindings) +
            ")";
          cmd.ExecuteNonQuery();
        }

        for(i = 0; i < t_sassignments.Rows.Count; i ++)
          if((realCCID = tColumn(t_sassignments, i, "c2", !importBindings)) != 0)
          {
            cmd.CommandText =
              "INSERT INTO sassignments (columnid, query, c1, c2, search, hide) " +
              "VALUES (" +
                tColumn(t_sassignments, i, "columnid", !importBindings) + ", " +
                tQuery(t_sassignments, i) + ", " +
                tColumn(t_sassignments, i, "c1", !importBindings) + ", " +
                realCCID + ", '" +
                Import.c(t_sassignments, i, "search").ToString().Replace("'", "''") + "', '" +
                Import.c(t_sassignments, i, "hide").ToString().Replace("'", "''") +
              "')";
            cmd.ExecuteNonQuery();
          }

        dbform = dbs.Form("sexport");

        for(i = 0; i < t_sexport.Rows.Count; i ++)
        {
          // Second pass over exports: the placeholder is completed and the form is remapped.
          saver = new DataSaver(dbform.Name, tID(Import.c(t_sexport, i, "id"), tExport, true), cmd);

          foreach(DbColumn column in dbform.Columns)
            if(column.Name == "form")
              saver.Add(column.Name, tTable_ID(Import.c(t_sexport, i, column.Name), !importBindings));
            else
              saver.Add(column.Name, Import.c(t_sexport, i, column.Name));

          saver.Execute();
        }

        dbform = dbs.Form("sexportcolumns");

        for(i = 0; i < t_sexportcolumns.Rows.Count; i ++)
        {
          saver = new DataSaver(dbform.Name, 0, cmd);

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "export":
                saver.Add(column.Name, tID(Import.c(t_sexportcolumns, i, column.Name), tExport, true));
              break;
              case "columnid":
                saver.Add(column.Name, tColumn(t_sexportcolumns, i, column.Name, !importBindings));
              break;
              default:
                saver.Add(column.Name, Import.c(t_sexportcolumns, i, column.Name));
              break;
            }

          saver.Execute();
        }

        dbform = dbs.Form("sngscript");

        for(i = 0; i < t_sngscript.Rows.Count; i ++)
        {
          // Second pass over scripts: the placeholder row is completed with the real values.
          saver = new DataSaver(dbform.Name, tID(Import.c(t_sngscript, i, "id"), tScript, true), cmd);

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "form":
                saver.Add(column.Name, tTable_ID(Import.c(t_sngscript, i, column.Name), !importBindings));
              break;
              case "action":
                // Values below -10 encode a view field, so they are converted through Script.Vf2N,
                // remapped with tViewFields and converted back. Other values are column ids, and
                // tColumn returns ids of 19 or less unchanged, so small values such as -3 keep
                // their value.
                realCID = Parser.ToInt32(Import.c(t_sngscript, i, column.Name));
                realCID = realCID < -10 ? DravaTor.C.Script.Vf2N(tID(DravaTor.C.Script.Vf2N(realCID), tViewFields, true)) : tColumn(t_sngscript, i, column.Name, !importBindings);
                saver.Add(column.Name, realCID);
              break;
              case "col1":
              case "col2":
              case "col3":
              case "col4":
              case "col5":
                saver.Add(column.Name, tColumn(t_sngscript, i, column.Name, !importBindings));
              break;
              case "query":
                saver.Add(column.Name, tQuery(t_sngscript, i, column.Name));
              break;
              case "email":
                saver.Add(column.Name, tID(Import.c(t_sngscript, i, column.Name), tEMailBuilder, true));
              break;
              case "comment":
                // Directives written inside the comment text are rewritten by ImportComment.
                saver.Add(column.Name, ImportComment(Import.c(t_sngscript, i, column.Name), importBindings));
              break;
              default:
                saver.Add(column.Name, Import.c(t_sngscript, i, column.Name));
              break;
            }

          saver.Execute();
        }

        dbform = dbs.Form("sexpressionbuilder");

        for(i = 0; i < t_sexpressionbuilder.Rows.Count; i ++)
        {
          saver = new DataSaver(dbform.Name, 0, cmd);

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "line":
                // line refers to a script row, so it is remapped through tScript.
                saver.Add(column.Name, tID(Import.c(t_sexpressionbuilder, i, column.Name), tScript, true));
              break;
              case "col1":
              case "col2":
                saver.Add(column.Name, tColumn(t_sexpressionbuilder, i, column.Name, !importBindings));
              break;
              default:
                saver.Add(column.Name, Import.c(t_sexpressionbuilder, i, column.Name));
              break;
            }

          saver.Execute();
        }

        dbform = dbs.Form("sselect");

        for(i = 0; i < t_sselect.Rows.Count; i ++)
        {
          saver = new DataSaver(dbform.Name, 0, cmd);
          realCID = tColumn(t_sselect, i, "col1", !importBindings);

          // A col1 of -2 (left unchanged by tColumn) means that value holds a form id. That id is
          // remapped in the DataTable itself before the copy loop reads it.
          if(realCID == -2)
          {
            realCID = Parser.ToInt32(Import.c(t_sselect, i, "value"));

            if(realCID != 0)
              t_sselect.Rows[i]["value"] = tTable_ID(realCID, !importBindings).ToString();
          }

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "line":
                saver.Add(column.Name, tID(Import.c(t_sselect, i, column.Name), tScript, true));
              break;
              case "form":
                saver.Add(column.Name, tTable_ID(Import.c(t_sselect, i, column.Name), !importBindings));
              break;
              case "col":
              case "col1":
              case "col2":
              case "col3":
                saver.Add(column.Name, tColumn(t_sselect, i, column.Name, !importBindings));
              break;
              default:
                saver.Add(column.Name, Import.c(t_sselect, i, column.Name));
              break;
            }

          saver.Execute();
        }

        dbform = dbs.Form("snewrecord");

        // New-record rules whose form does not resolve are skipped. A columnid of -2 marks value1
        // as a form id, which is remapped the same way as in sselect.
        for(i = 0; i < t_snewrecord.Rows.Count; i ++)
          if(tTable_ID(Import.c(t_snewrecord, i, "form"), !importBindings) != 0)
          {
            saver = new DataSaver(dbform.Name, 0, cmd);
            realCID = tColumn(t_snewrecord, i, "columnid", !importBindings);

            if(realCID == -2)
            {
              realCID = Parser.ToInt32(Import.c(t_snewrecord, i, "value1"));

              if(realCID != 0)
                t_snewrecord.Rows[i]["value1"] = tTable_ID(realCID, !importBindings).ToString();
            }

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "line":
                  saver.Add(column.Name, tID(Import.c(t_snewrecord, i, column.Name), tScript, true));
                break;
                case "form":
                  saver.Add(column.Name, tTable_ID(Import.c(t_snewrecord, i, column.Name), !importBindings));
                break;
                case "columnid":
                case "col1":
                case "col2":
                case "col3":
                case "col4":
                  saver.Add(column.Name, tColumn(t_snewrecord, i, column.Name, !importBindings));
                break;
                default:
                  saver.Add(column.Name, Import.c(t_snewrecord, i, column.Name));
                break;
              }

            saver.Execute();
          }

        dbform = dbs.Form("squerybuilder");

        // Second pass over queries: only queries that were created are written, under their new
        // id.
        for(i = 0; i < t_squerybuilder.Rows.Count; i ++)
          if(tQuery(t_squerybuilder, i, "id") != 0)
          {
            saver = new DataSaver(dbform.Name, tQuery(t_squerybuilder, i, "id"), cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "form":
                case "form2":
                  saver.Add(column.Name, tTable_ID(Import.c(t_squerybuilder, i, column.Name), !importBindings));
                break;
                case "columnid":
                case "sortcolumn":
                case "colorcolumn":
                case "datecolumn":
                case "joincolumn":
                case "joincolumn2":
                  saver.Add(column.Name, tColumn(t_squerybuilder, i, column.Name, !importBindings));
                break;
                default:
                  saver.Add(column.Name, Import.c(t_squerybuilder, i, column.Name));
                break;
              }

            saver.Execute();
          }

        dbform = dbs.Form("squerybuilder_columns");

        // Second pass over query columns: only the created ones are written.
        for(i = 0; i < t_squerybuilder_columns.Rows.Count; i ++)
          if(tID(Import.c(t_squerybuilder_columns, i, "id"), tQueryBuilder_Columns, true) != 0)
          {
            saver = new DataSaver(dbform.Name, tID(Import.c(t_squerybuilder_columns, i, "id"), tQueryBuilder_Columns, true), cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "query":
                  saver.Add(column.Name, tQuery(t_squerybuilder_columns, i, column.Name));
                break;
                case "columnid":
                  saver.Add(column.Name, tColumn(t_squerybuilder_columns, i, column.Name, !importBindings));
                break;
                default:
                  saver.Add(column.Name, Import.c(t_squerybuilder_columns, i, column.Name));
                break;
              }

            saver.Execute();
          }

        dbform = dbs.Form("squerybuilder_conditions");

        for(i = 0; i < t_squerybuilder_conditions.Rows.Count; i ++)
          if(tQuery(t_squerybuilder_conditions, i) != 0)
          {
            saver = new DataSaver(dbform.Name, 0, cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "query":
                case "inquery":
                  saver.Add(column.Name, tQuery(t_squerybuilder_conditions, i, column.Name));
                break;
                case "conditioncolumn":
                  // Condition columns refer to query-builder columns, not form columns.
                  saver.Add(column.Name, tID(Import.c(t_squerybuilder_conditions, i, column.Name), tQueryBuilder_Columns, !importBindings));
                break;
                case "columnid":
                case "comparecolumn":
                  saver.Add(column.Name, tColumn(t_squerybuilder_conditions, i, column.Name, !importBindings));
                break;
                default:
                  saver.Add(column.Name, Import.c(t_squerybuilder_conditions, i, column.Name));
                break;
              }

            saver.Execute();
          }

        dbform = dbs.Form("squerybuilder_joins");

        // A join needs both its query and its joined form to resolve.
        for(i = 0; i < t_squerybuilder_joins.Rows.Count; i ++)
          if(tQuery(t_squerybuilder_joins, i) != 0 && tTable_ID(Import.c(t_squerybuilder_joins, i, "form"), !importBindings) != 0)
          {
            saver = new DataSaver(dbform.Name, 0, cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "query":
                  saver.Add(column.Name, tQuery(t_squerybuilder_joins, i, column.Name));
                break;
                case "form":
                  saver.Add(column.Name, tTable_ID(Import.c(t_squerybuilder_joins, i, column.Name), !importBindings));
                break;
                case "c1":
                case "c1_2":
                case "c2":
                case "c2_2":
                  saver.Add(column.Name, tColumn(t_squerybuilder_joins, i, column.Name, !importBindings));
                break;
                default:
                  saver.Add(column.Name, Import.c(t_squerybuilder_joins, i, column.Name));
                break;
              }

            saver.Execute();
          }

        dbform = dbs.Form("squerybuilder_headers");

        for(i = 0; i < t_squerybuilder_headers.Rows.Count; i ++)
          if(tQuery(t_squerybuilder_headers, i) != 0)
          {
            saver = new DataSaver(dbform.Name, 0, cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "query":
                  saver.Add(column.Name, tQuery(t_squerybuilder_headers, i, column.Name));
                break;
                default:
                  saver.Add(column.Name, Import.c(t_squerybuilder_headers, i, column.Name));
                break;
              }

            saver.Execute();
          }

        dbform = dbs.Form("squerybuilder_colors");

        for(i = 0; i < t_squerybuilder_colors.Rows.Count; i ++)
          if(tQuery(t_squerybuilder_colors, i) != 0)
          {
            saver = new DataSaver(dbform.Name, 0, cmd);

            foreach(DbColumn column in dbform.Columns)
              switch(column.Name)
              {
                case "query":
                  saver.Add(column.Name, tQuery(t_squerybuilder_colors, i, column.Name));
                break;
                default:
                  saver.Add(column.Name, Import.c(t_squerybuilder_colors, i, column.Name));
                break;
              }

            saver.Execute();
          }

        dbform = dbs.Form("sviewpages");

        for(i = 0; i < t_sviewpages.Rows.Count; i ++)
        {
          // Second pass over view pages, which may also point back at other view pages through
          // backviewpage.
          saver = new DataSaver(dbform.Name, tID(Import.c(t_sviewpages, i, "id"), tViewPages, true), cmd);

          foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              case "app":
                saver.Add(column.Name, systemPortalUnit ? 1 : tID(Import.c(t_sviewpages, i, column.Name), tApps, true));
              break;
              case "category":
                saver.Add(column.Name, tID(Import.c(t_sviewpages, i, column.Name), tCategories, true));
              break;
              case "form":
                saver.Add(column.Name, tTable_ID(Import.c(t_sviewpages, i, column.Name), !importBindings));
              break;
              case "backviewpage":
                saver.Add(column.Name, tID(Import.c(t_sviewpages, i, column.Name), tViewPages, true));
              break;
              default:
                saver.Add(column.Name, Import.c(t_sviewpages, i, column.Name));
              break;
            }

          saver.Execute();
        }

        dbform = dbs.Form("sviewfields");

        // Second pass over view fields: only fields that were kept are written.
        for(i = 0; i < t_sviewfields.Rows.Count; i ++)
          if(tID(Import.c(t_sviewfields, i, "id"), tViewFields, true) != 0)
          {
            saver = new DataSaver(dbform.Name, tID(Import.c(t_sviewfields, i, "id"), tViewFields, true), cmd);

            foreach(DbColumn column in dbform.Columns)
            switch(column.Name)
            {
              // viewpage is not written again because the first pass already set it.
              case "viewpage":
              break;
              case "query":
              case "query1":
              case "query2":
              case "query3":
                saver.Add(column.Name, tQuery(t_sviewfields, i, column.Name));
              break;
              case "form":
                saver.Add(column.Name, tTable_ID(Import.c(t_sviewfields, i, column.Name), !importBindings));
              break;
              case "def":
                switch(Import.c(t_sviewfields, i, "type").ToString())
                {
                  case "RichText":
                    saver.Add(column.Name, rtbImport(Import.c(t_sviewfields, i, column.Name), files_hash, tFiles, true));
                  break;
                  case "JavaScript":
                    // JavaScript in a view field's def is rewritten with the view-field map rather
                    // than the column map.
                    saver.Add(column.Name, jsImport(Import.c(t_sviewfields, i, column.Name), tViewFields));
                  break;
                  default:
                    saver.Add(column.Name, Import.c(t_sviewfields, i, column.Name));
                  break;
                }
              break;
              case "gotoviewpage":
                saver.Add(column.Name, tID(Import.c(t_sviewfields, i, column.Name), tViewPages, true));
              break;
              case "printtemplate":
                // Same template handling as for columns. Here realCID is the template index and
                // realCCID is the form index.
                if(Parser.ToInt32(Import.c(t_sviewfields, i, "texttype")) == 2 && Import.c(t_sviewfields, i, column.Name).ToString().Length > 0)
                  for(realCID = 0; realCID < t_stemplates.Rows.Count; realCID ++)
                    if(c(t_stemplates, realCID, column.Name).ToString() == c(t_sviewfields, i, column.Name).ToString())
                    {
                      file = xml + Path.GetExtension(c(t_stemplates, realCID, "filename_zip").ToString());

                      if(File.Exists(file))
                      {
                        if(c(t_stemplates, realCID, "finalfilename").ToString().Length == 0)
                        {
                          template = Files.UniquePath(dir + @"Templates\" + Path.GetFileName(c(t_sviewfields, i, column.Name).ToString()));

                          t_stemplates.Rows[realCID]["finalfilename"] = template;
                          File.Copy(file, template, true);

                          if(Path.GetExtension(template).ToLower() == ".xls")
                          {
                            rename = false;

                            for(realCCID = 0; realCCID < t_stables.Rows.Count; realCCID ++)
                              if(Import.c(t_stables, realCCID, "dbname").ToString() != tTable_DbName(Import.c(t_stables, realCCID, "id")))
                              {
                                rename = true;
                                break;
                              }

                            if(rename)
                              try
                              {
                                xls = new Excel2(template, dir);

                                for(realCCID = 0; realCCID < t_stables.Rows.Count; realCCID ++)
                                  if(Import.c(t_stables, realCCID, "dbname").ToString() != tTable_DbName(Import.c(t_stables, realCCID, "id")))
                                    xls.Replace
                                    (
                                      "#" + Import.c(t_stables, realCCID, "dbname") + "#.#",
                                      "#" + tTable_DbName(Import.c(t_stables, realCCID, "id")) + "#.#"
                                    );

                                xls.Save();
                              }
                              catch
                              { }
                          }
                        }

                        saver.Add(column.Name, Path.GetFileName(c(t_stemplates, realCID, "finalfilename").ToString()));
                      }

                      break;
                    }
              break;
              default:
                saver.Add(column.Name, Import.c(t_sviewfields, i, column.Name));
              break;
            }

            saver.Execute();
          }

        for(i = 0; i < t_srelations.Rows.Count; i ++)
        {
          // A relation is kept only when both view fields resolve. With importBindings, an
          // unmapped datagrid id passes through unchanged.
          realCID = tID(Import.c(t_srelations, i, "viewfield"), tViewFields, true);
          realCCID = tID(Import.c(t_srelations, i, "datagrid"), tViewFields, !importBindings);

          if(realCID != 0 && realCCID != 0)
          {
            saver = new DataSaver("srelations", 0, cmd);
            saver.Add("viewfield", realCID);
            saver.Add("datagrid", realCCID);
            saver.Execute();
          }
        }

        // A demo import also restores portlets, portlet columns and favorites for user 2 in
        // company 2, as written in the calls below.
        if(importAsDemo)
        {
          DataTable t_sportlets = ds.Tables["sportlets"];
          if(t_sportlets == null) t_sportlets = new DataTable();

          for(i = 0; i < t_sportlets.Rows.Count; i ++)
          {
            realCID = tID(Import.c(t_sportlets, i, "viewfield"), tViewFields, true);

            // The columnid and sortid cells are unboxed as int directly, so these exported columns
            // must be int-typed.
            if(realCID != 0)
              Portlets.Add
              (
                2,
                2,
                (int) Import.c(t_sportlets, i, "columnid"),
                (int) Import.c(t_sportlets, i, "sortid"),
                realCID,
                Import.c(t_sportlets, i, "name").ToString(),
                cmd
              );
          }

          DataTable t_susers_portletcolumns = ds.Tables["susers_portletcolumns"];
          if(t_susers_portletcolumns == null) t_susers_portletcolumns = new DataTable();

          for(i = 0; i < t_susers_portletcolumns.Rows.Count; i ++)
          {
            realCCID = tQuery(t_susers_portletcolumns, i);
            realCID = tColumn(t_susers_portletcolumns, i, "columnid", true);

            if(realCCID != 0 && realCID != 0)
            {
              saver = new DataSaver("susers_portletcolumns", 0, cmd);
              saver.Add("userid", 2);
              saver.Add("query", realCCID);
              saver.Add("sortid", Import.c(t_susers_portletcolumns, i, "sortid"));
              saver.Add("columnid", realCID);
              saver.Add("type", Import.c(t_susers_portletcolumns, i, "type"));
              saver.Execute();
            }
          }

          // Existing favorites for that user are removed before the exported ones are added.
          cmd.CommandText = "DELETE FROM sfavorites WHERE userid = 2 AND company = 2";
          cmd.ExecuteNonQuery();

          DataTable t_sfavorites = ds.Tables["sfavorites"];
          if(t_sfavorites == null) t_sfavorites = new DataTable();

          for(i = 0; i < t_sfavorites.Rows.Count; i ++)
          {
            realCID = Parser.ToInt32(Import.c(t_sfavorites, i, "viewpage"));

            // A view page of -1 is kept without a lookup. Any other value is remapped, and 0 means
            // it is skipped.
            if(realCID != -1)
              realCID = tID(realCID, tViewPages, true);

            if(realCID != 0)
              Favorites.Add
              (
                2,
                2,
                (int) Import.c(t_sfavorites, i, "sortid"),
                realCID,
                Import.c(t_sfavorites, i, "name").ToString(),
                cmd
              );
          }
        }

        // The commit happens first. Only then are the files of the replaced system app deleted, so
        // a rollback never leaves rows that point to deleted files.
        cmd.Transaction.Commit();
        sa.DeleteFiles();
      }
      catch(System.Exception e)
      {
        // Rolls back, removes the unpacked files and hands the exception to cmd.ThrowException.
        cmd.Transaction.Rollback();
        DeleteFiles();
        cmd.ThrowException(e);
      }

      // Demo imports skip the schema update. Otherwise the exported version tells the update what
      // to apply.
      if(!importAsDemo)
        Update.UpdateDatabase(version, dictionary, cmd);

      // Clears caches with a live connection now that the new configuration has been committed.
      AppGroupInfo.ClearCache(false, conn);
      AppInfo.ClearCache(false, conn);
      CategoryInfo.ClearCache(false, conn);
      ViewPageInfo.ClearCache(false, conn);
      ViewFieldInfo.ClearCache(false, conn);
      FormInfo.ClearCache(false, conn);
      Export.ClearCache(false, conn);
      ColumnInfo.ClearCache(false, conn);
      Assignments.ClearCache(false, conn);
      QueryBuilder.ClearCache(false, conn);
      Script.ClearCache(false, conn);

      try
      {
        if(hasToImportSystemPart)
        {
          // For the system part, default users, user groups (or only the exported group rights),
          // the default layout and holidays are created after the commit.
          System2.CreateUsers(dictionary.Language, cmd);

          if(ds.Tables["susergroups"].Rows.Count == 0)
            System2.CreateUserGroups(cmd);
          else
            foreach(DataRow row in ds.Tables["susergroups_rights"].Rows)
              if(row["groupid"] != DBNull.Value)
                new DataSaver("susergroups_rights", 0, cmd, "groupid", row["groupid"]).Execute();

          Moduls.CSS.CreateDefaultLayout(dictionary, cmd);
          Holidays.CreateHolidays(dictionary.Language, cmd);
        }

        // Data rows are copied after the commit. Errors from here on no longer undo the
        // configuration import.
        ImportData(t_stables, t_scolumns.DefaultView, files_hash, cmd, saver, importHistory, importBindings, owner, version);
      }
      catch(System.Exception e)
      {
        DeleteFiles();
        cmd.ThrowException(e);
      }

      cmd.Dispose();
      DeleteFiles();

      return systemPortalUnit;
    }
    /// <summary>
    /// Copies each exported form's records, and optionally its history, into the renamed table.
    /// Rows keep their exported ids. A failing row is logged into one buffer and the loop
    /// continues, and after all tables a single exception reports every failure.
    /// </summary>
    private void ImportData(DataTable tables, DataView columns, Hashtable files_hash, DbCommand cmd, DataSaver saver, bool importHistory, bool importBindings, User owner, double version)
    {
      int i, j;
      string type, dbname;
      object value;
      StringBuilder sb = new StringBuilder();
      string dbname2;
      DataTable table;

      for(int uTable = 0; uTable < tables.Rows.Count; uTable ++)
      {
        dbname2 = tTable_DbName(Import.c(tables, uTable, "id"));
        // Limits the shared column view to this form's columns. Older exports name the key "table"
        // instead of "form".
        columns.RowFilter = (columns.Table.Columns.Contains("form") ? "form" : "table") + " = " + Import.c(tables, uTable, "id");
        // SetIdentity is switched on for the table around the inserts, and each row passes its
        // exported id explicitly.
        cmd.SetIdentity(dbname2, true);

        // The data is looked up under the original dbname. A form without an exported data table
        // throws here.
        table = ds.Tables[Import.c(tables, uTable, "dbname").ToString()];

        for(i = 0; i < table.Rows.Count; i ++)
        {
          try
          {
            saver = new DataSaver(dbname2, 0, cmd);

            saver.Add("id", Import.c(table, i, "id"));
            saver.Add("system", Import.c(table, i, "system"));
            // pform is remapped as a form id, while pid is kept as exported.
            saver.Add("pform", tTable_ID(Import.c(table, i, "pform"), !importBindings));
            saver.Add("pid", Import.c(table, i, "pid"));

            // With an owner, every row is assigned to that user. Without one, userid is left to
            // the table.
            if(owner != null)
              saver.Add("userid", owner.ID);

            saver.Add("id2", Import.c(table, i, "id2"));
            saver.Add("pid2", Import.c(table, i, "pid2"));

            for(j = 0; j < columns.Count; j ++)
            {
              type = columns[j]["type"].ToString();
              dbname = columns[j]["dbname"].ToString();

              // Only columns with an SQL type have a physical column to fill.
              if(DbType.Get(type, columns[j]["validation"].ToString(), 0, cmd.Driver) != "")
              {
                value = table.Rows[i][dbname];

                // Values over 250 characters are cut to 250 except for TextArea, RichTextBox and
                // MultiListBox. Example: a 300-character Text value keeps its first 250
                // characters.
                if(value.ToString().Length > 250 && type != "TextArea" && type != "RichTextBox" && type != "MultiListBox")
                  value = value.ToString().Substring(0, 250);

                switch(type)
                {
                  case "RichTextBox":
                    saver.Add(dbname, rtbImport(value, files_hash, tFiles, true));
                  break;
                  case "File":
                  case "Image":
                    // File and Image cells hold file ids, which are remapped through tFiles with 0
                    // for unknown files.
                    saver.Add(dbname, tID(value, tFiles, true));
                  break;
                  default:
                    saver.Add(dbname, value);
                  break;
                }
              }
            }

            saver.Execute();
          }
          catch(System.Exception e)
          {
            LogError(dbname2, table.Rows[i], e, sb);
          }
        }

        cmd.SetIdentity(dbname2, false);

        // History rows copy date, user, pform and the other fields as exported, with the same
        // per-column value handling as the main rows.
        if(importHistory)
        {
          cmd.SetIdentity(dbname2 + "_history", true);

          table = ds.Tables[Import.c(tables, uTable, "dbname").ToString() + "_history"];

          if(table != null)
            for(i = 0; i < table.Rows.Count; i ++)
              try
              {
                saver = new DataSaver(dbname2 + "_history", 0, cmd);

                saver.Add("id", Import.c(table, i, "id"));
                saver.Add("date", Import.c(table, i, "date"));
                saver.Add("userid", Import.c(table, i, "userid"));
                saver.Add("changedid", Import.c(table, i, "changedid"));
                saver.Add("pform", Import.c(table, i, "pform"));
                saver.Add("pid", Import.c(table, i, "pid"));
                saver.Add("created", Import.c(table, i, "created"));
                saver.Add("deleted", Import.c(table, i, "deleted"));

                for(j = 0; j < columns.Count; j ++)
                {
                  type = columns[j]["type"].ToString();
                  dbname = columns[j]["dbname"].ToString();

                  if(DbType.Get(type, columns[j]["validation"].ToString(), 0, cmd.Driver) != "")
                  {
                    value = table.Rows[i][dbname];

                    if(value.ToString().Length > 250 && type != "TextArea" && type != "RichTextBox" && type != "MultiListBox")
                      value = value.ToString().Substring(0, 250);

                    switch(type)
                    {
                      case "RichTextBox":
                        saver.Add(dbname, rtbImport(value, files_hash, tFiles, true));
                      break;
                      case "File":
                      case "Image":
                        saver.Add(dbname, tID(value, tFiles, true));
                      break;
                      default:
                        saver.Add(dbname, value);
                      break;
                    }
                  }
                }

                saver.Execute();
              }
              catch(System.Exception e)
              {
                LogError(dbname2 + "_history", table.Rows[i], e, sb);
              }

          cmd.SetIdentity(dbname2 + "_history", false);
        }
      }

      // The version is written with a dot even in locales that use a comma. Example: 2,5 becomes
      // "2.5".
      if(sb.Length > 0)
        throw new Exception("IMPORT v" + version.ToString().Replace(",", ".") + " ERROR" + "\r\n" + "\r\n" + sb.ToString());
    }
    /// <summary>
    /// Rights for one entity. An id listed in norights returns null. When a norights table exists
    /// but the id is not listed, the rights table is not consulted and the defaults apply.
    /// </summary>
    private static ArrayList GetRights(DataTable norights, DataTable rights, string column, object Id, bool importRights, bool importAsDemo)
    {
      int i = Parser.ToInt32(Id);

      if(norights != null)
      {
        foreach(DataRow row in norights.Rows)
          if((int) row["id"] == i)
            return null;
      }
      else if(rights != null)
      {
        // Exported rights are used when importRights is set, or when none exist for this id.
        ArrayList list = Rights.Load(i, column, rights);

        if(importRights || list.Count == 0)
          return list;
      }

      // Demo imports get the anonymous rights instead of the default rights.
      if(!importAsDemo)
        return Rights.Default;
      else
        return Rights.Anonymous;
    }
    /// <summary>
    /// Appends one block per failed row: a header with table, record id and message, then every
    /// field as "* name: value". Blocks are separated by a blank line.
    /// </summary>
    private static void LogError(string dbname, DataRow row, Exception ex, StringBuilder sb)
    {
      if(sb.Length > 0)
        sb.Append("\r\n");

      sb.Append("RESTORE TABLE " + dbname + " RECORD ID " + row["id"] + " ERROR " + ex.Message + "\r\n");

      foreach(DataColumn column in row.Table.Columns)
        sb.Append("* " + column.ColumnName + ": " + row[column] + "\r\n");
    }
    /// <summary>
    /// Matches tokens such as "(BT42)", meaning "(BT", at least one character and the nearest ")".
    /// </summary>
    private static System.Text.RegularExpressions.Regex rBT = new System.Text.RegularExpressions.Regex(@"\(BT.+?\)", System.Text.RegularExpressions.RegexOptions.Compiled);
    private static System.Text.RegularExpressions.Regex rDG = new System.Text.RegularExpressions.Regex(@"\(DG.+?\)", System.Text.RegularExpressions.RegexOptions.Compiled);
    /// <summary>
    /// Rewrites the numbers in "(BTn)" and "(DGn)" tokens using hash. Example: with 42 → 97,
    /// "x((BT42))" becomes "x((BT97))". Token id 0 and unmapped ids stay as written.
    /// </summary>
    public string jsImport(object o, Hashtable hash)
    {
      string s = o.ToString();
      string s2;
      Match m;

      int begin = 0;

      while(begin < s.Length && (m = rBT.Match(s, begin)).Success)
      {
        // The number sits between the three-character prefix and the closing parenthesis.
        int id = Parser.ToInt32(m.Value.Substring(3, m.Value.Length - 4));

        if(id != 0 && hash.Contains(id))
        {
          s = s.Substring(0, m.Index) + (s2 = "(BT" + hash[id] + ")") + s.Substring(m.Index + m.Length);

          // Scanning resumes after the replacement, so a new id is never rewritten a second time.
          begin = m.Index + s2.Length;
        }
        else
          begin = m.Index + m.Length;
      }

      begin = 0;

      while(begin < s.Length && (m = rDG.Match(s, begin)).Success)
      {
        int id = Parser.ToInt32(m.Value.Substring(3, m.Value.Length - 4));

        if(id != 0 && hash.Contains(id))
        {
          s = s.Substring(0, m.Index) + (s2 = "(DG" + hash[id] + ")") + s.Substring(m.Index + m.Length);

          begin = m.Index + s2.Length;
        }
        else
          begin = m.Index + m.Length;
      }

      return s;
    }
    /// <summary>
    /// Re-points encrypted download links in rich text to newly stored files. The payload runs from
    /// just after "Download.aspx?" (14 characters) to the next double quote, and its first
    /// ';'-separated field is the old file id.
    /// </summary>
    public static string rtbImport(object o, Hashtable files, Hashtable tFiles, bool returnZeroIfNotFound)
    {
      string s = o.ToString();
      int begin = 0;

      while(begin < s.Length && (begin = s.IndexOf("Download.aspx?", begin)) != -1)
      {
        int end;

        if((end = s.IndexOf('\"', begin + 1)) != -1)
          try
          {
            // The old file's row is looked up in the exported sfiles data. A link that fails to
            // decrypt or parse is left unchanged.
            DataRow row = Data.DataRow(files, Parser.ToInt32(Security.Decrypt(s.Substring(begin + 14, end - begin - 14), Security.key_File, Security.IV).Split(';')[0]));

            if(row != null)
              s =
                s.Substring(0, begin + 14) +
                Security.Encrypt(tID(row["id"], tFiles, returnZeroIfNotFound) + ";" + row["filename"], Security.key_File, Security.IV) +
                s.Substring(end);
          }
          catch
          { }

        // Moves one character on so the same link is not found again.
        begin ++;
      }

      return s;
    }
    /// <summary>
    /// Same link rewrite, but each referenced file is stored through Attachment.Add from temp + '.'
    /// + old id, and the payload uses the id that call returns.
    /// </summary>
    public static string rtbImport(object o, Hashtable files, string temp, DbCommand cmd, string dir)
    {
      string s = o.ToString();
      int begin = 0;

      while(begin < s.Length && (begin = s.IndexOf("Download.aspx?", begin)) != -1)
      {
        int end;

        if((end = s.IndexOf('\"', begin + 1)) != -1)
          try
          {
            DataRow row = Data.DataRow(files, Parser.ToInt32(Security.Decrypt(s.Substring(begin + 14, end - begin - 14), Security.key_File, Security.IV).Split(';')[0]));

            if(row != null)
              s =
                s.Substring(0, begin + 14) +
                Security.Encrypt(DravaTor.C.Attachment.Add(row["filename"].ToString(), temp + '.' + row["id"], dir, cmd) + ";" + row["filename"], Security.key_File, Security.IV) +
                s.Substring(end);
          }
          catch
          { }

        begin ++;
      }

      return s;
    }
    
    /// <summary>
    /// Rewrites ids inside call-like directives in a script comment, such as "ScheduleForm(37)",
    /// which becomes "ScheduleForm(112)" when form 37 was imported as 112. The name keeps its case.
    /// Parentheses inside double-quoted text are ignored, and unknown names or argument counts are
    /// left as written.
    /// </summary>
    public string ImportComment(object o, bool importBindings)
    {
      string s = o.ToString();
      StringBuilder command;
      ArrayList column;
      string todo2, todo;

      int begin = 0;
      int lastFound = -1;

      while(begin < s.Length && (begin = s.IndexOf('(', begin)) != -1)
      {
        int temp = begin;
        int quotes = 0;

        // Counts the double quotes between the end of the last rewrite and this '('. An odd count
        // means the parenthesis is inside a string, so it is skipped.
        while(temp > 0 && (temp = s.LastIndexOf('\"', temp - 1)) > lastFound)
          quotes ++;

        if(quotes % 2 == 1)
          begin ++;
        else
        {
          int start, end;
          bool within = false;
          command = new StringBuilder();
          column = new ArrayList();
          // quotes now holds the nesting depth. The scan stops at the ')' that brings it back to
          // 0, and quoted text never changes the depth.
          quotes = 1;

          for(temp = begin + 1; temp < s.Length; temp ++)
          {
            if(s[temp] == '\"')
              within = !within;
            else if(!within)
              if(s[temp] == '(')
                quotes ++;
              else if(s[temp] == ')' && --quotes == 0)
                break;

            // At depth 1, commas split arguments and leading spaces are dropped. Nested calls and
            // quoted text are copied into the current argument unchanged.
            if(quotes == 1)
            {
              if(s[temp] == '\"' || within)
                command.Append(s[temp]);
              else if(s[temp] == ',')
              {
                column.Add(command.ToString());
                command = new StringBuilder();
              }
              else if(command.Length != 0 || s[temp] != ' ')
                command.Append(s[temp]);
            }
            else
              command.Append(s[temp]);
          }

          // An unbalanced '(' is skipped.
          if(quotes != 0)
            begin ++;
          else
          {
            start = begin;
            end = temp;

            // Walks back over letters and digits to find the directive name in front of the '('.
            for(; begin > 0; begin --)
              if(!char.IsLetterOrDigit(s, begin - 1))
                break;

            column.Add(command.ToString());

            todo2 = s.Substring(begin, start - begin);
            todo = null;

            switch(todo2.ToLower())
            {
              case "protectscript":
                if(column.Count == 3)
                {
                  // protectscript with three arguments: for #form# or #pform# only the column is
                  // remapped. Otherwise a non-zero form remaps both form and column, and a form of
                  // 0 makes the second argument a view field id.
                  if(column[0].ToString().ToLower() == "#form#" || column[0].ToString().ToLower() == "#pform#")
                    column[1] = tColumn(Parser.ToInt32(column[1]), !importBindings).ToString();
                  else
                  {
                    if(Parser.ToInt32(column[0]) != 0)
                    {
                      column[0] = tTable_ID(Parser.ToInt32(column[0]), !importBindings).ToString();
                      column[1] = tColumn(Parser.ToInt32(column[1]), !importBindings).ToString();
                    }
                    else
                      column[1] = tID(Parser.ToInt32(column[1]), tViewFields, true).ToString();
                  }

                  todo = todo2 + "(" + Parser.Join(", ", column) + ")";
                }
              break;
              case "scheduleform":
                // scheduleform takes a form id with an optional second argument, and only the
                // first is remapped. schedulescript takes a view field id and scheduleviewpage a
                // view page id.
                if((column.Count == 1 || column.Count == 2) && Parser.ToInt32(column[0]) != 0)
                {
                  column[0] = tTable_ID(Parser.ToInt32(column[0]), !importBindings).ToString();
                  todo = todo2 + "(" + Parser.Join(", ", column) + ")";
                }
              break;
              case "schedulescript":
                if(column.Count == 1 && Parser.ToInt32(column[0]) != 0)
                {
                  column[0] = tID(Parser.ToInt32(column[0]), tViewFields, true).ToString();
                  todo = todo2 + "(" + Parser.Join(", ", column) + ")";
                }
              break;
              case "scheduleviewpage":
                if(column.Count == 1 && Parser.ToInt32(column[0]) != 0)
                {
                  column[0] = tID(Parser.ToInt32(column[0]), tViewPages, true).ToString();
                  todo = todo2 + "(" + Parser.Join(", ", column) + ")";
                }
              break;
            }

            if(todo != null)
            {
              // The directive is rebuilt with ", " between arguments. Scanning and quote counting
              // then restart after the replacement.
              s = s.Substring(0, begin) + todo + s.Substring(end + 1);
              begin += todo.Length;
            }
            else
              begin = end;

            lastFound = begin;
          }
        }
      }

      return s;
    }
  }
}
