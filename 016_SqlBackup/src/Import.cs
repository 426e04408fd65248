/*
 * Restores a database from a zip backup that the user picks from a numbered console menu. By
 * default it goes the XML route: it unpacks db.xml, loads it into a DataSet with its schema, drops
 * views and the known tables, rebuilds the fixed structure and every user form listed in stables,
 * and then refills each table through Restore or Merge. Merge reads per-table XML copies from the
 * Temp folder, which Backup writes when /merge drops a table. The /demo route instead restores a
 * SQL Server .bak file into the configured database. All steps write to one Logger, whose Error
 * flag decides the closing pause.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Collections;
using DravaTor;

namespace SqlBackup {
  class Import {

    /// <summary>
    /// Picked in the third menu, which is shown only with /merge or /mergetemp. It decides how the
    /// per-user tables are filled. It stays Delete when that menu is not shown.
    /// </summary>
    private enum UserSettings {
      FromOldVersion,
      FromNewVersion,
      Delete
    }

    #region Go(string[] args)
    /// <summary>
    /// Switches are compared in lower case and may start with '/' or '-'. Any other argument is
    /// ignored.
    /// </summary>
    public static void Go(string[] args) {
      string dbname, zipfile, coltype;
      DataSet restore = new DataSet();

      string language = "";
      bool merge = false;
      bool merge_template = false;
      bool demo = false;

      foreach (string arg in args) {
        if ((arg.ToLower() == "/merge") ||
            (arg.ToLower() == "-merge"))
          merge = true;
        else if ((arg.ToLower() == "/mergetemp") ||
                 (arg.ToLower() == "-mergetemp"))
          merge_template = true;
        else if ((arg.ToLower() == "/demo") ||
                 (arg.ToLower() == "-demo"))
          demo = true;
      }

      Console.WriteLine("NET Genium Database Import Utility");
      Console.WriteLine("Copyright (C) Example Software s.r.o. 2003-2009. "
                      + "All rights reserved.");
      Console.WriteLine();
      Console.WriteLine("Usage: SqlBackup.exe /i[mport] [/merge] [/demo]");

      // When the program runs from a folder ending in \backup\, the last seven characters
      // ("backup\") are cut so that dir points to the parent. For example, C:\App\Backup\ becomes
      // C:\App\. Config, bin, Temp, Files and Templates are all resolved under dir, but the zip
      // files are read from the current directory.
      string dir = Directory.GetCurrentDirectory() + "\\";
      if (dir.ToLower().EndsWith(@"\backup\")) dir = dir.Substring(0, dir.Length - 7);
      string configfile = dir + "Config\\ConnectionString.txt";
      if (!File.Exists(configfile)) {
        Program.Error("The system cannot find the file '" + configfile + "'.");
        return;
      }
      DbConnection conn = new DbConnection(Files.Read(configfile));
      // For Firebird, Database is a file path, so only its name without extension is kept. This
      // value is used only by the /demo route, to match sp_who rows and to name the restored
      // database.
      string database = conn.Database;
      if (conn.Driver == DbDriver.Firebird)
        database = Path.GetFileNameWithoutExtension(database);

      string[] zipfiles = Directory.GetFiles(Directory.GetCurrentDirectory(),
                                             "*.zip");
      if (zipfiles.Length == 0) {
        Program.Error("No backup files in the current directory.");
        return;
      }
      ArrayList zipdir = new ArrayList();
      for (int i = 0; i < zipfiles.Length; i++)
        zipdir.Add(zipfiles[i]);
      // The menu shows the files in sorted order. The number typed is one-based, so entry potd
      // maps to zipdir[potd - 1].
      zipdir.Sort();
      Console.WriteLine();

      for (int i = 0; i < zipdir.Count; i++)
        Console.WriteLine("  " + (i + 1).ToString() + ") "
          + Path.GetFileName((string)zipdir[i]));
      Console.WriteLine();
      Console.Write("Select file to restore: ");
      int potd = 0;
      // Input that is not a number leaves potd at 0, which the range check then rejects.
      try { potd = int.Parse(Console.ReadLine()); } catch {}
      if ((potd < 1) || (potd > zipdir.Count)) {
        Program.Error("No file selected.");
        return;
      }
      zipfile = (string)zipdir[potd - 1];
      if (!File.Exists(zipfile)) {
        Program.Error("The system cannot find the file '"
                    + Path.GetFileName(zipfile) + "'.");
        return;
      }

      Logger logger = new Logger("SqlBackup.log");
      bool attach = true;
      if (!demo) {
        // A zip whose name (without extension) has exactly two letters is an installation
        // template. The XML route refuses it and the /demo route requires it.
        language = Path.GetFileNameWithoutExtension(zipfile);
        if (language.Length == 2) {
          Program.Error("Installation template cannot be imported using XML import.");
          return;
        }
        attach = true;
        int potdn = 0;
        Console.WriteLine();
        Console.WriteLine("  1) Database");
        Console.WriteLine("  2) Database, attachments and templates");
        Console.WriteLine();
        Console.Write("Select profile: ");
        potdn = 0;
        try { potdn = int.Parse(Console.ReadLine());
        } catch {}
        if (((potdn < 1) || (potdn > 2))) {
          Program.Error("No action selected.");
          return;
        }
        // Profile 1 sets attach to false, so UnpackArchive leaves the Files and Templates folders
        // alone.
        if (potdn == 1) attach = false;

        UserSettings usettings = UserSettings.Delete;
        if (merge || merge_template) {
          Console.WriteLine();
          Console.WriteLine("  1) User settings from old version");
          Console.WriteLine("     All controls exist in the new version with same IDs");
          Console.WriteLine("  2) User settings from new version");
          Console.WriteLine("     All users exist in the old version with same IDs");
          Console.WriteLine("  3) Delete user settings");
          Console.WriteLine("     ... except user settings for Administrator and Anonymous");
          Console.WriteLine();
          Console.Write("Select profile: ");
          potdn = 0;
          try { potdn = int.Parse(Console.ReadLine());
          } catch {}
          if (((potdn < 1) || (potdn > 3))) {
            Program.Error("No action selected.");
            return;
          }
          if (potdn == 1) usettings = UserSettings.FromOldVersion;
          else if (potdn == 2) usettings = UserSettings.FromNewVersion;
        }

        Console.WriteLine("Please wait...");
        conn.Open();
        // db_new describes the fixed tables that are rebuilt and refilled below. structureB is
        // used only after all tables exist, to call CreateColumns("B") on its forms.
        DbStructure db_new = new DbStructure(DbStructure.A(), conn);
        DbStructure structureB = new DbStructure(DbStructure.B(), conn);
        DbCommand cmd = new DbCommand(conn);

        try {
          if (!Directory.Exists(dir + "bin")) Directory.CreateDirectory(dir + "bin");
          if (!Directory.Exists(dir + "Temp")) Directory.CreateDirectory(dir + "Temp");
          // Temp is emptied unless /mergetemp is given. With /mergetemp, the table copies left
          // there by an earlier run are what Merge reads. With /merge, Backup rewrites them before
          // each drop.
          if (!merge_template)
            foreach (string file in Directory.GetFiles(dir + "Temp"))
              File.Delete(file);
          string xmlfile = dir + "db.xml";
          UnpackArchive(dir, zipfile, attach);
          logger.WriteLine();
          logger.WriteLine("READ XML");
          XmlReaderSettings xmlsettings = new XmlReaderSettings();
          xmlsettings.DtdProcessing = DtdProcessing.Prohibit;
          xmlsettings.XmlResolver = null;
          // ReadSchema restores the column types from the inline schema. Each backed-up table
          // becomes a DataTable under its own name, and the later restore.Tables[...] lookups rely
          // on those names.
          using (XmlReader xmlreader = XmlReader.Create(xmlfile, xmlsettings))
            restore.ReadXml(xmlreader, XmlReadMode.ReadSchema);
          File.Delete(xmlfile);
          logger.WriteLine("READ XML OK");

          // A failure in MergeDatabase.Eval is only logged, and the import goes on. A
          // FileNotFoundException is logged as a warning; any other exception is logged as an
          // error with its stack trace.
          if (merge) {
            logger.WriteLine("EXECUTE ngef(NETGenium.MergeDatabase)");
            try {
              string message = MergeDatabase.Eval(restore, conn);
              if ((message == null) || (message.Length == 0))
                logger.WriteLine("EXECUTE ngef(NETGenium.MergeDatabase) OK");
              else logger.WriteLine("EXECUTE ngef(NETGenium.MergeDatabase) ERROR "
                                  + message);
            } catch (Exception e) {
              if (e is FileNotFoundException)
                logger.WriteLine("EXECUTE ngef(NETGenium.MergeDatabase) WARNING "
                               + e.Message);
              else logger.WriteLine("EXECUTE ngef(NETGenium.MergeDatabase) ERROR "
                                  + e.Message + " " + e.StackTrace);
            }
          }

          DataView colview = new DataView(restore.Tables["scolumns"]);
          // Firebird column names longer than 32 characters are checked before anything is
          // dropped. The throw goes to the outer catch, which logs the "table\column" name and
          // stops the whole import while the database is still untouched.
          if (conn.Driver == DbDriver.Firebird) {
            colview.RowFilter = "dbname IS NOT NULL AND NOT dbname = ''";
            for (int i = 0; i < colview.Count; i++)
              if (colview[i]["dbname"].ToString().Length > 32) {
                dbname = "\\" + colview[i]["dbname"];
                foreach (DataRow row in restore.Tables["stables"].Rows)
                  if ((int)colview[i]["form"] == (int)row["id"])
                    dbname = row["dbname"] + dbname;
                throw new Exception(
                  "Column length cannot be greater than 32 characters (" + dbname + ").");
              }
          }

          // Every existing table starts with sortid 1000. Tables in db_new get sortid i, counted
          // from the last form, so they sort first and in reverse order. For example, forms [x, y,
          // z] get z=0, y=1, x=2.
          DataView dataview = conn.Tables(false).DefaultView;
          dataview.Table.Columns.Add("sortid", typeof(int));
          foreach (DataRowView row in dataview) row["sortid"] = 1000;
          for (int i = 0; i < db_new.Forms.Length; i++) {
            dataview.RowFilter = "name = '"
                               + db_new.Forms[db_new.Forms.Length-1-i].Name + "'";
            if (dataview.Count != 0)
              dataview[0]["sortid"] = i;
          }
          dataview.RowFilter = "";
          dataview.Sort = "sortid";

          // All views ending in "_view" are dropped before any table.
          foreach (DataRowView row in dataview) {
            dbname = row[0].ToString();
            if (dbname.EndsWith("_view")) {
              cmd.CommandText = "DROP VIEW " + dbname;
              cmd.ExecuteNonQuery();
              logger.WriteLine(cmd.CommandText + " OK");
            }
          }

          // Only tables that are in db_new, start with ng_, or start with one of the listed
          // prefixes are dropped. Other tables stay. Under /merge, each table is first saved to
          // Temp\<name>.xml for Merge to read back later.
          foreach (DataRowView row in dataview) {
            dbname = row[0].ToString();
            if (dbname.StartsWith("ng_") || db_new.Contains(dbname) ||
                dbname.StartsWith("sholiday") || dbname.StartsWith("sinvalidlogins") ||
                dbname.StartsWith("slayout") || dbname.StartsWith("sstatistics") ||
                dbname.StartsWith("ssynchro") || dbname.StartsWith("susergroups") ||
                dbname.StartsWith("susers")) {
              if (!dbname.EndsWith("_view")) {
                if (merge) Backup(dir, dbname, conn, logger);
                cmd.CommandText = "DROP TABLE " + dbname;
                cmd.ExecuteNonQuery();
                logger.WriteLine(cmd.CommandText + " OK");
              }
            }
          }

          // Firebird generators whose names contain '$' are kept. Every other generator is dropped
          // before the tables are created again.
          if (conn.Driver == DbDriver.Firebird) {
            DataTable generators = Data.Get("SELECT RDB$GENERATOR_NAME FROM RDB$GENERATORS", conn);
            foreach (DataRow row in generators.Rows)
              if (row[0].ToString().IndexOf("$") == -1) {
                cmd.CommandText = "DROP GENERATOR " + row[0];
                cmd.ExecuteNonQuery();
                logger.WriteLine(cmd.CommandText + " OK");
              }
          }

          foreach (DbForm form in db_new.Forms) {
            // Each fixed table is rebuilt. It is given the MaxGen value of its matching backup
            // table, which may not exist in the DataSet.
            form.Create(DbForm.MaxGen(restore.Tables[form.Name]), cmd);
            logger.WriteLine("CREATE TABLE " + form.Name + " OK");
          }
          // Backups whose stables table has no indexpid column pass 0 for every form.
          bool existsindexpid = restore.Tables["stables"].Columns.Contains("indexpid");
          string[] backuptables = new string[restore.Tables["stables"].Rows.Count];
          int tableindex = 0;
          // The original dbname goes into backuptables at the same index, and the row then takes
          // the name returned by UniqueName. This lets the fill loop below find the backup
          // DataTable under its old name while writing into the new one. Both loops walk
          // stables.Rows in the same order, and that keeps the two indexes aligned.
          foreach(DataRow row in restore.Tables["stables"].Rows) {
            row["dbname"] = DbForm.UniqueName(backuptables[tableindex] = row["dbname"].ToString(),
                                              true, cmd);
            // For each form, only its columns with a non-empty dbname become physical columns.
            colview.RowFilter = "form = " + row["id"] + " AND dbname IS NOT NULL"
                              + " AND NOT dbname = ''";
            ArrayList columns = new ArrayList();
            for (int j = 0; j < colview.Count; j++) {
              // The SQL column type comes from the column's type, validation and maxlength for the
              // current driver.
              coltype = DravaTor.DbType.Get(colview[j]["type"].ToString(), colview[j]["validation"].ToString(),
                                 Parser.ToInt32(colview[j]["maxlength"]), conn.Driver);
              columns.Add(new DbColumn((int)colview[j]["id"], colview[j]["dbname"].ToString(),
                                       coltype, Parser.ToBool(colview[j]["indexcolumn"]),
                                       colview[j]["indexcolumns"].ToString(), null, conn));
            }
            // The form table and its _history table are created together. Each gets the MaxGen of
            // its own backup table, found under the original name.
            new DbForm((int)row["id"], row["dbname"].ToString(), columns,
                       (existsindexpid ? Parser.ToInt32(row["indexpid"]) : 0), conn)
              .Create(DbForm.MaxGen(restore.Tables[backuptables[tableindex]]),
                      DbForm.MaxGen(restore.Tables[backuptables[tableindex] + "_history"]))
              .Execute(cmd);
            tableindex++;
            logger.WriteLine("CREATE TABLE " + row["dbname"] + " OK");
          }
          foreach (DbForm form in structureB.Forms)
            form.CreateColumns("B", cmd);

          // Backup columns that have no matching column in the new form, compared without case,
          // are removed. The loop starts at 1, so column 0 is always kept. After RemoveAt, j--
          // re-checks the column that shifted into slot j.
          foreach (DbForm form in db_new.Forms) {
            if (restore.Tables[form.Name] != null) {
              for (int j = 1; j < restore.Tables[form.Name].Columns.Count; j++) {
                dbname = restore.Tables[form.Name].Columns[j].ColumnName.ToLower();
                bool remove = true;
                foreach (DbColumn column in form.Columns)
                  if (column.Name.ToLower() == dbname) {
                    remove = false;
                    break;
                  }
                if (remove) {
                  restore.Tables[form.Name].Columns.RemoveAt(j);
                  j--;
                }
              }
              // When merging, the lock and processing tables are skipped and stay empty.
              // Configuration-like tables take their rows from the Temp copy of the old database.
              // The user-setting tables follow usettings, and every other table is filled from the
              // imported backup.
              if (merge || merge_template) {
                string tableName = form.Name.ToLower();
                if (tableName == "sfiles_lock") continue;
                if (tableName == "sngscript_processing") continue;
                if (tableName == "stables_lock") continue;
                if ((tableName == "slinkedservers") || (tableName == "slinks") ||
                    (tableName == "slinkedcolumns") || (tableName == "sexpressionbuilder_links") ||
                    (tableName.StartsWith("ssynchronization")) ||
                    (tableName == "sexport") || (tableName == "sexportcolumns")) {
                  Merge(restore.Tables[form.Name], dir, form.Name, cmd, logger);
                } else if ((tableName == "scompanies") || (tableName == "scolorpicker") ||
                    (tableName == "semails") || (tableName == "sfiles") ||
                    (tableName == "schat") || (tableName == "stemp") ||
                    (tableName == "susers_rights") || (tableName == "suseradministrators_rights")) {
                  Merge(restore.Tables[form.Name], dir, form.Name, cmd, logger);
                } else if ((tableName == "sfavorites") || (tableName == "sportlets") ||
                           (tableName == "sportlets_settings")) {
                  if (usettings == UserSettings.FromOldVersion) {
                    Merge(restore.Tables[form.Name], dir, form.Name, cmd, logger);
                  } else if (usettings == UserSettings.FromNewVersion) {
                    Restore(restore.Tables[form.Name], form.Name,
                            "RESTORE TABLE " + form.Name, cmd, logger);
                  } else if (usettings == UserSettings.Delete) {
                    Restore(restore.Tables[form.Name], form.Name,
                            "RESTORE TABLE " + form.Name, cmd, logger);
                    // In Delete mode, the rows are restored first and then only the rows with
                    // userid 1 or 2 are kept.
                    cmd.CommandText = "DELETE FROM " + form.Name + " WHERE userid > 2";
                    cmd.ExecuteNonQuery();
                  }
                } else if ((tableName == "susers_vf") || (tableName == "susers_vfc") ||
                    (tableName == "susers_viewpages") || (tableName == "susers_tables") ||
                    (tableName == "susers_portlet") || (tableName == "susers_portletcolumns") ||
                    (tableName == "smultiselect") || (tableName == "susers_relations")) {
                  // For this group, the Delete choice writes nothing, so these tables stay empty.
                  if (usettings == UserSettings.FromOldVersion) {
                    Merge(restore.Tables[form.Name], dir, form.Name, cmd, logger);
                  } else if (usettings == UserSettings.FromNewVersion) {
                    Restore(restore.Tables[form.Name], form.Name,
                            "RESTORE TABLE " + form.Name, cmd, logger);
                  } else if (usettings == UserSettings.Delete) {
                  }
                } else Restore(restore.Tables[form.Name], form.Name,
                               "RESTORE TABLE " + form.Name, cmd, logger);
              } else Restore(restore.Tables[form.Name], form.Name,
                             "RESTORE TABLE " + form.Name, cmd, logger);
            }
          }

          // This is a second pass over stables in the same order, so tableindex again pairs each
          // row with its original name in backuptables.
          tableindex = 0;
          foreach (DataRow row in restore.Tables["stables"].Rows) {
            DataTable tabledata = restore.Tables[backuptables[tableindex]];
            DataTable htabledata = restore.Tables[backuptables[tableindex] + "_history"];
            if (merge || merge_template) {
              // Under merge, a user form's rows come from the Temp copy that Backup took of the
              // old table, not from the imported XML.
              Merge(tabledata, dir, row["dbname"].ToString(), cmd, logger);
              Merge(htabledata, dir, row["dbname"].ToString() + "_history", cmd, logger);
            } else {
              Restore(tabledata, row["dbname"].ToString(),
                      "RESTORE TABLE " + tabledata.TableName, cmd, logger);
              Restore(htabledata, row["dbname"].ToString() + "_history",
                      "RESTORE TABLE " + tabledata.TableName + "_history", cmd, logger);
            }
            tableindex++;
          }
          logger.WriteLine("OK");

        } catch (Exception e) {
          // Any exception ends the remaining steps. The log shows the message and the last command
          // text; Restore and Merge set that text to "RESTORE TABLE ...", which tells which table
          // was being processed.
          logger.WriteLine(e.Message + (cmd.CommandText.Length != 0 ? " (" + cmd.CommandText + ")." : ""));
          logger.WriteLine("ERROR");
        }
        cmd.Dispose();
        // Restart.txt is toggled: it is deleted if it exists and created empty if it does not.
        string restartfile = dir + @"bin\Restart.txt";
        if (File.Exists(restartfile)) File.Delete(restartfile);
        else Files.Write(restartfile, "");
      } else {
        if (conn.Driver != DbDriver.SqlServer) {
          Program.Error("Installation template cannot be imported to a non SQL Server database.");
          return;
        }
        language = Path.GetFileNameWithoutExtension(zipfile);
        if (language.Length != 2) {
          Program.Error("Invalid installation template.");
          return;
        }
        Console.WriteLine();
        Console.WriteLine("Please wait...");
        string bakfile = dir + "db.bak";
        UnpackArchive(dir, zipfile, true);
        // The /demo route reconnects to master with Windows integrated security on the same
        // server, so the target database can be dropped and restored.
        conn = new DbConnection("server=" + conn.Server
                              + ";Trusted_Connection=true;database=master");
        conn.Open();
        DbCommand cmd = new DbCommand(conn);
        // Every sp_who session on the target database is killed by the value in its first column.
        foreach (DataRow row in Data.Get("sp_who", conn).Rows)
          if (row["dbname"].ToString() == database) {
            cmd.CommandText = "KILL " + row[0];
            cmd.ExecuteNonQuery();
          }
        // Inside brackets a ']' is doubled, and inside string literals a single quote is doubled.
        string quoteddatabase = "[" + database.Replace("]", "]]") + "]";
        string quotedbakfile = bakfile.Replace("'", "''");
        string quoteddatafile = database.Replace("'", "''");
        // A failed DROP is ignored, for example when the database does not exist yet.
        try {
          cmd.CommandText = "DROP DATABASE " + quoteddatabase;
          cmd.ExecuteNonQuery();
        } catch {}
        // The first FILELISTONLY row gives the logical data file and the second gives the log
        // file. The MOVE clauses put them in a fixed data folder as <database>.mdf and
        // <database>_log.ldf.
        DataTable filelist = Data.Get("RESTORE FILELISTONLY FROM DISK = '" + quotedbakfile + "'", conn);
        string datafile = filelist.Rows[0][0].ToString();
        string logfile = filelist.Rows[1][0].ToString();
        cmd.CommandText = "RESTORE DATABASE " + quoteddatabase
                        + " FROM DISK = '" + quotedbakfile
                        + "' WITH REPLACE, MOVE '" + datafile.Replace("'", "''")
                        + "' TO 'C:\\Program Files\\Microsoft SQL Server\\MSSQL\\Data\\"
                        + quoteddatafile + ".mdf', MOVE '" + logfile.Replace("'", "''")
                        + "' TO 'C:\\Program Files\\Microsoft SQL Server\\MSSQL\\Data\\"
                        + quoteddatafile + "_log.ldf'";
        cmd.ExecuteNonQuery();
        cmd.Dispose();
        File.Delete(bakfile);
        // The two-letter template name is saved as the default language.
        TextWriter writer = File.CreateText(dir + "Config\\DefaultLanguage.txt");
        writer.Write(language);
        writer.Close();
      }
      conn.Close();
      conn.Dispose();
      // The closing message and the pause appear only when the logger recorded an error.
      if (logger.Error) {
        Console.WriteLine();
        Console.WriteLine("Process finished successfully with errors.");
        Console.ReadLine();
      }
    }
    #endregion

    /// <summary>
    /// With anexes true, every file in Files and Templates is deleted and null is passed to
    /// UnzipDirectory. With anexes false, those folders are left as they are and "db.xml" is passed
    /// as the third argument.
    /// </summary>
    private static void UnpackArchive(string dir, string zipfile, bool anexes)
    {
      if (anexes) {
        foreach (string file in Directory.GetFiles(dir + "Files"))
          File.Delete(file);
        foreach (string file in Directory.GetFiles(dir + "Templates"))
          File.Delete(file);
      }
      Zip.UnzipDirectory(zipfile, dir, anexes ? null : "db.xml");
    }

    #region Backup(string dir, string dbname, DbConnection conn,  Logger logger)
    /// <summary>
    /// Writes the whole table, ordered by id and with its schema, to Temp\&lt;dbname&gt;.xml. Merge
    /// later looks that file up by the DataTable's name. GC.Collect runs once the DataSet has been
    /// disposed and released.
    /// </summary>
    private static void Backup(string dir, string dbname, DbConnection conn,
                               Logger logger) {
      DataSet dataset = new DataSet();
      dataset.Tables.Add(Data.Get_Infinite(
        "SELECT * FROM " + dbname + " ORDER BY id", conn));
      dataset.Tables[0].TableName = dbname;
      dataset.WriteXml(dir + "Temp\\" + dbname + ".xml", XmlWriteMode.WriteSchema);
      dataset.Dispose();
      dataset = null;
      GC.Collect();
      logger.WriteLine("BACKUP TABLE " + dbname + " OK");
     }
    #endregion 

    #region Restore(DataTable data, string dbname, string info, DbCommand cmd,
    //                Logger logger)
    private static void Restore(DataTable data, string dbname, string info,
                                DbCommand cmd, Logger logger) {
      // Merge passes null, so no header is logged and CommandText keeps the value Merge set.
      if (info != null) {
        logger.WriteLine(cmd.CommandText = info);
      }
      // errorcount counts consecutive failed rows and is reset after each success. Failures 1 to 5
      // log every column value. The sixth consecutive failure sees errorcount == 5, clears the
      // command parameters and stops the table.
      int errorcount = 0;
      // Identity insert is on while the explicit ids are written. It is turned off again after the
      // loop, including after a break.
      cmd.SetIdentity(dbname, true);
      foreach (DataRow row in data.Rows) {
        try {
          // Each row gets a new DataSaver: id is added explicitly, then the rest of the row is
          // added.
          DataSaver _saver = new DataSaver(dbname, 0, cmd);
          _saver.Add("id", row["id"]);
          _saver.Add(row);
          _saver.Execute();
          errorcount = 0;
        } catch (Exception e) {
          logger.WriteLine();
          logger.WriteLine(info + "  RECORD ID " + row["id"] + " ERROR");

          logger.WriteLine("    " + e.Message);
          if (errorcount == 5) {
            logger.WriteLine();
            logger.WriteLine(info + "  BREAK RESTORE");
            logger.WriteLine("    Table contains more than 5 consecutive errors...");
            logger.WriteLine();
            cmd.ClearParameters();
            break;
          }

          foreach (DataColumn col in data.Columns)
            logger.WriteLine("    " + col.ColumnName + ": " + row[col]);
          logger.WriteLine();
          errorcount++;
        }
      }
      cmd.SetIdentity(dbname, false);
      logger.WriteLine("  OK");
    }
    #endregion 

    #region Merge(DataTable data, string dir, string dbname, DbCommand cmd, Logger logger)
    private static void Merge(DataTable data, string dir, string dbname,
                              DbCommand cmd, Logger logger) {
      // data.TableName picks the XML file to read, while dbname names the table being written. For
      // user forms these differ when UniqueName renamed the table.
      logger.WriteLine(cmd.CommandText = "RESTORE TABLE " + data.TableName);
      logger.WriteLine("  READ XML");
      string xmlfile = "Temp\\" + data.TableName + ".xml";
      if (!File.Exists(dir + xmlfile)) {
        // The names come in pairs: an even entry, then the odd entry after it. If the table name
        // equals an odd entry and a Temp file exists for the even entry, that file is read. For
        // example, a table named "ng_pp" reads Temp\ng_predavaciprotokol.xml.
        string[] grtables = new string[] { "ng_kategorieproduktu",  "ng_katproduktu",
          "ng_internioznameni", "ng_interniozname", "ng_schemaschvalovani", "ng_schemaschval",
          "ng_pracovnipozicesmlouva", "ng_pracpozice", "ng_popispracovnihomista", "ng_pracmisto",
          "ng_cerpanidovolene", "ng_cerpanidovol", "ng_dovolenanarokhromadne", "ng_dovolnarok",
          "ng_internidokument", "ng_intdokument", "ng_generovanimezd", "ng_mzdagen",
          "ng_priplatekodmenasrazka", "ng_mzdapriplatek", "ng_mesicniprehledmzdy", "ng_mzdamesicne",
          "ng_kategorieskpol", "ng_katskpol", "ng_prilohakpolozceprijemky", "ng_polprijemky0",
          "ng_zapujcenymajetek", "ng_zapmajetek", "ng_zaznamnapovedy", "ng_napoveda",
          "ng_predavaciprotokol", "ng_pp", "ng_instalacesoftware", "ng_instalacesw",
          "ng_typnakladunareseniproblemu", "ng_tnnrp", "ng_kategoriepolrez", "ng_katpolrez",
          "ng_crmplanaktivit", "ng_crmplanakt", "ng_cenadlerozmeru", "ng_cenarozmer",
          "ng_prirazeniuzivatelskychskupin", "ng_priruzskup", "ng_hodnoceniskoleni", "ng_hodnocskol",
          "ng_zadostoschvaleninepritomnosti", "ng_zosn"};
        bool grExists = false;
        for(int i = 0; i < grtables.Length; i += 2) {
          if ((data.TableName == grtables[i+1]) && File.Exists(dir + "Temp\\" + grtables[i] + ".xml")) {
            xmlfile = "Temp\\" + grtables[i] + ".xml";
            grExists = true;
            break;
          }
        }
        // The same pairing is tried once more with "_history" added to both names.
        if (!grExists) {
          for (int i = 0; i < grtables.Length; i += 2) {
            if ((data.TableName == grtables[i + 1] + "_history") && 
              File.Exists(dir + "Temp\\" + grtables[i] + "_history.xml")) {
              xmlfile = "Temp\\" + grtables[i] + "_history.xml";
              grExists = true;
              break;
            }
          }
        }
        
        // If no file is found, the table is left empty and the method returns without throwing, so
        // the import continues.
        if (!grExists) { 
          logger.WriteLine("  READ XML ERROR (" + xmlfile + " NOT FOUND)");
          logger.WriteLine("  ERROR");
          return;
        }
      }
      try {
        DataSet backup = new DataSet();
        backup.ReadXml(dir + xmlfile, XmlReadMode.ReadSchema);
        logger.WriteLine("  READ XML OK");
        // Columns in the Temp copy that the target DataTable lacks are removed. Because data was
        // already trimmed to the new form, only columns that still exist get written.
        for (int j = 0; j < backup.Tables[0].Columns.Count; j++)
          if (!data.Columns.Contains(backup.Tables[0].Columns[j].ColumnName)) {
            backup.Tables[0].Columns.RemoveAt(j);
            j--;
          }
        Restore(backup.Tables[0], dbname, null, cmd, logger);
        // On Firebird, the table's generator is set to the MaxGen of the merged rows once they
        // have been inserted.
        if (cmd.Driver == DbDriver.Firebird) {
          cmd.CommandText = "SET GENERATOR " + dbname
                          + "_GEN TO " + DbForm.MaxGen(backup.Tables[0]);
          cmd.ExecuteNonQuery();
        }
        backup.Dispose();
        backup = null;
      } catch (Exception e) {
        logger.WriteLine("  READ XML ERROR (" + e.Message + ")");
        logger.WriteLine("  ERROR");
        return;
      }
      GC.Collect();
    }
    #endregion
  }
}
