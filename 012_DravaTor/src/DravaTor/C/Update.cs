/*
 * Creates or upgrades the application's database and support files in one pass. CreateSystem
 * records the runtime version, writes or removes SQL Server maintenance scripts, builds the tables
 * of structure A, creates the core modules, and then adds the columns of structure B. It then
 * makes sure the per-driver helper SQL functions exist, reads the stored version from sversion and
 * runs every migration gate that version has not yet passed, saves the current version, and clears
 * the metadata caches. UpdateDatabase holds part of those gates, and it uses the nested Form and
 * Column helpers to find tables and columns and to place new controls beside them.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web;
using DravaTor.C.Columns;

namespace DravaTor.C
{
    using ComboBox = DravaTor.C.Columns.ComboBox;

    class Update
    {
        /// <summary>
        /// The same cmd is reused for every step, so each step sets CommandText again and closes
        /// its reader before the next command runs. dir is joined directly to names such as
        /// "Config\\Framework.txt", so it has to end with a path separator. If a step with no
        /// surrounding try throws, the method stops before the new version is saved, and the next
        /// run repeats the gates.
        /// </summary>
        public static void CreateSystem(string dir, string language, DbCommand cmd)
        {
            // The marker is "v" followed by the running CLR's version string, so a change of
            // runtime shows up as a different file content.
            string newFileVersion = "v" + Environment.Version.ToString();
            string fileVersion = dir + "Config\\Framework.txt";
            // The marker is rewritten only when it differs from the file. A failed write is
            // ignored, so an unwritable Config folder does not stop the setup.
            if (Files.Read(fileVersion) != newFileVersion)
            {
                try
                {
                    Files.Write(fileVersion, newFileVersion);
                }
                catch { }
            }

            if (cmd.Driver == DbDriver.SqlServer)
            {
                // ShrinkDatabase.sql is the last-but-two file written in the block below. If any
                // earlier step throws, the catch skips it, it stays missing, and the whole script
                // set is generated again on the next run.
                if (!System.IO.File.Exists(dir + "Backup\\ShrinkDatabase.sql"))
                {
                    try
                    {
                        string log = null;
                        string data = null;

                        // sp_helpfile returns one row per database file. The first filename goes
                        // to log and the second to data, and any further rows are ignored.
                        // AttachDatabase.sql passes them to sp_attach_db in that same order.
                        cmd.CommandText = "sp_helpfile";
                        DbDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            if (log == null)
                            {
                                log = rdr["filename"].ToString().Trim();
                            }
                            else if (data == null)
                            {
                                data = rdr["filename"].ToString().Trim();
                            }
                        }
                        rdr.Close();

                        // With fewer than two file rows no script is written, and the next run
                        // tries again.
                        if (log != null && data != null)
                        {
                            // osql gets -S only when the server is not "(local)". -E makes it log
                            // in with Windows authentication instead of a SQL login.
                            string osql = "osql";
                            if (cmd.Connection.Server != "(local)")
                            {
                                osql += " -S" + cmd.Connection.Server;
                            }
                            osql += " -E";

                            // Each maintenance action gets a .sql file with one statement and a
                            // .bat.txt batch that pipes it into osql. The batch names the .sql
                            // file without a path, so it has to run from the Backup folder. The
                            // backup batch deletes the old .bak first.
                            Files.Write(dir + "Backup\\BackupDatabase.sql", "BACKUP DATABASE " + cmd.Connection.Database + " TO DISK = '" + dir + "Backup\\" + cmd.Connection.Database + ".bak'");
                            Files.Write(dir + "Backup\\BackupDatabase.bat.txt", "@echo off\r\necho Please wait...\r\ndel \"" + dir + "Backup\\" + cmd.Connection.Database + ".bak\"\r\n" + osql + " < BackupDatabase.sql\r\npause");
                            Files.Write(dir + "Backup\\RestoreDatabase.sql", "RESTORE DATABASE " + cmd.Connection.Database + " FROM DISK = '" + dir + "Backup\\" + cmd.Connection.Database + ".bak'");
                            Files.Write(dir + "Backup\\RestoreDatabase.bat.txt", "@echo off\r\necho Please wait...\r\n" + osql + " < RestoreDatabase.sql\r\npause");
                            Files.Write(dir + "Backup\\DetachDatabase.sql", "sp_detach_db '" + cmd.Connection.Database + "'");
                            Files.Write(dir + "Backup\\DetachDatabase.bat.txt", "@echo off\r\necho Please wait...\r\n" + osql + " < DetachDatabase.sql\r\npause");
                            Files.Write(dir + "Backup\\AttachDatabase.sql", "sp_attach_db '" + cmd.Connection.Database + "', '" + log + "', '" + data + "'");
                            Files.Write(dir + "Backup\\AttachDatabase.bat.txt", "@echo off\r\necho Please wait...\r\n" + osql + " < AttachDatabase.sql\r\npause");

                            Files.Write(dir + "Backup\\ShrinkDatabase.sql", "DBCC SHRINKDATABASE(" + cmd.Connection.Database + ")");
                            Files.Write(dir + "Backup\\ShrinkDatabase.bat.txt", "@echo off\r\necho Please wait...\r\n" + osql + " < ShrinkDatabase.sql\r\npause");

                            // The log file's logical name comes from sys.database_files, where
                            // type 1 is the log. If that query throws or yields an empty string,
                            // the name falls back to the database name plus "_log".
                            string logName = "";
                            try
                            {
                                logName = Data.ExecuteScalar("SELECT name FROM sys.database_files WHERE type = 1", cmd.Connection);
                            }
                            catch { }
                            if (logName.Length == 0)
                            {
                                logName = cmd.Connection.Database + "_log";
                            }

                            // The log script shrinks the log file toward 1 MB, truncates the log,
                            // and shrinks again. The second shrink can reclaim space that the
                            // truncation freed.
                            Files.Write(dir + "Backup\\ShrinkLog.sql", "USE " + cmd.Connection.Database + "\r\nDBCC SHRINKFILE(" + logName + ", 1)\r\nBACKUP LOG " + cmd.Connection.Database + " WITH TRUNCATE_ONLY\r\nDBCC SHRINKFILE(" + logName + ", 1)");
                            Files.Write(dir + "Backup\\ShrinkLog.bat.txt", "@echo off\r\necho Please wait...\r\n" + osql + " < ShrinkLog.sql\r\npause");
                        }
                    }
                    catch { }
                }
            }
            else
            {
                // For any other driver the same six script pairs are deleted, so that files
                // written for an earlier SQL Server setup do not linger. The names match exactly
                // the ones written above.
                foreach (string act in new string[] { "BackupDatabase", "RestoreDatabase", "DetachDatabase", "AttachDatabase", "ShrinkDatabase", "ShrinkLog" })
                {
                    Files.Delete(dir + "Backup\\" + act + ".sql");
                    Files.Delete(dir + "Backup\\" + act + ".bat.txt");
                }
            }

            // For structure A, a form whose table already exists only gets its "A" columns added,
            // and a missing form is created in full. This happens before the modules are created
            // and before sversion is read further down.
            DbStructure dbStructure = new DbStructure(DbStructure.A(), cmd.Connection);
            foreach (DbForm dbForm in dbStructure.Forms)
            {
                if (dbForm.Exists(cmd))
                {
                    dbForm.CreateColumns("A", cmd);
                }
                else
                {
                    dbForm.Create(0, cmd);
                }
            }
            // This dictionary, built for the chosen language, is shared by the module creation
            // below and by UpdateDatabase, which uses it for the controls it adds.
            DravaTorDictionary2 dictionary = new DravaTorDictionary2(language);

            new DravaTor.C.Moduls.System2().CreateModul(dictionary, cmd);
            new DravaTor.C.Moduls.CSS(true).CreateModul(dictionary, cmd);
            new DravaTor.C.Moduls.Holidays().CreateModul(dictionary, cmd);
            new DravaTor.C.Moduls.Statistics().CreateModul(dictionary, cmd);
            new DravaTor.C.Moduls.InvalidLogins().CreateModul(dictionary, cmd);

            // Structure B only ever adds its "B" columns and never creates a table. It runs after
            // the modules, so it extends forms that exist by this point.
            dbStructure = new DbStructure(DbStructure.B(), cmd.Connection);
            foreach (DbForm dbForm in dbStructure.Forms)
            {
                dbForm.CreateColumns("B", cmd);
            }
            Sys.DateFormat = cmd.Connection.DateFormat();

            // Each helper function is first probed with a harmless call, and it is created only
            // when the probe throws. On Firebird, failed declarations are also swallowed. On MySQL
            // and SQL Server, a failed CREATE escapes and aborts CreateSystem before the version
            // is saved.
            switch (cmd.Driver)
            {
                case DbDriver.Firebird:
                    {
                        try
                        {
                            // RDB$DATABASE always holds exactly one row, so it serves as a FROM
                            // target for calling a function once.
                            cmd.CommandText = "SELECT lower('') FROM RDB$DATABASE";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            try
                            {
                                cmd.CommandText = "DECLARE EXTERNAL FUNCTION lower CSTRING(80) RETURNS CSTRING(80) FREE_IT ENTRY_POINT 'IB_UDF_lower' MODULE_NAME 'ib_udf'";
                                cmd.ExecuteNonQuery();
                            }
                            catch { }
                        }
                        try
                        {
                            // This probe also reads scompanies, so a probe failure for any reason,
                            // not only a missing function, leads to a declaration attempt whose
                            // own failure is ignored.
                            cmd.CommandText = "SELECT JoinText(state, 'DravaTor') FROM scompanies";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            try
                            {
                                cmd.CommandText = "DECLARE EXTERNAL FUNCTION JoinText BLOB, VARCHAR(10000) RETURNS INTEGER BY VALUE ENTRY_POINT 'JoinText' MODULE_NAME 'ngudf'";
                                cmd.ExecuteNonQuery();
                            }
                            catch { }
                        }
                        try
                        {
                            cmd.CommandText = "SELECT JoinText2('DravaTor', 'DravaTor') FROM scompanies";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            try
                            {
                                cmd.CommandText = "DECLARE EXTERNAL FUNCTION JoinText2 CSTRING(10000), CSTRING(10000) RETURNS INTEGER BY VALUE ENTRY_POINT 'JoinText2' MODULE_NAME 'ngudf'";
                                cmd.ExecuteNonQuery();
                            }
                            catch { }
                        }
                        try
                        {
                            cmd.CommandText = "SELECT Varchar2Int('') FROM RDB$DATABASE";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            try
                            {
                                cmd.CommandText = "DECLARE EXTERNAL FUNCTION Varchar2Int VARCHAR(10000) RETURNS INTEGER BY VALUE ENTRY_POINT 'Varchar2Int' MODULE_NAME 'ngudf'";
                                cmd.ExecuteNonQuery();
                            }
                            catch { }
                        }
                        break;
                    }
                case DbDriver.MySQL:
                    {
                        // The MySQL query paths call Varchar2Int, JoinText and JoinText2 without a
                        // prefix; each is created when its probe fails, with the meaning of its
                        // SQL Server counterpart (JoinText: parts split on tabs that both share).
                        string join = " (a LONGTEXT, b LONGTEXT) RETURNS INT DETERMINISTIC BEGIN DECLARE n INT DEFAULT 0; DECLARE i INT DEFAULT 1; DECLARE j INT; DECLARE x LONGTEXT; DECLARE ca INT; DECLARE cb INT; SET a = IFNULL(a, ''), b = IFNULL(b, ''); SET ca = 1 + CHAR_LENGTH(a) - CHAR_LENGTH(REPLACE(a, '\t', '')), cb = 1 + CHAR_LENGTH(b) - CHAR_LENGTH(REPLACE(b, '\t', '')); WHILE i <= ca DO SET x = SUBSTRING_INDEX(SUBSTRING_INDEX(a, '\t', i), '\t', -1), j = 1; WHILE j <= cb DO IF SUBSTRING_INDEX(SUBSTRING_INDEX(b, '\t', j), '\t', -1) = x THEN SET n = n + 1; END IF; SET j = j + 1; END WHILE; SET i = i + 1; END WHILE; RETURN n; END";
                        // Each pair is a probe and the statement that creates the function.
                        // Varchar2Int turns an "h:mm" text into minutes: "2:15" gives 135, and
                        // "-1:30" gives -60 + -30 = -90 because a leading '-' negates the minutes
                        // too. Text without ':' such as '' gives 0. Only the two characters after
                        // ':' are read as minutes.
                        string[][] functions = new string[][]
                        {
                            new string[] { "SELECT Varchar2Int('')", "CREATE FUNCTION Varchar2Int (s VARCHAR(250)) RETURNS DOUBLE DETERMINISTIC BEGIN DECLARE i INT; DECLARE h INT DEFAULT 0; DECLARE m INT DEFAULT 0; SET i = LOCATE(':', s); IF i > 0 THEN SET h = CAST(SUBSTRING(s, 1, i - 1) AS SIGNED), m = CAST(SUBSTRING(s, i + 1, 2) AS SIGNED); IF LOCATE('-', s) = 1 THEN SET m = -m; END IF; END IF; RETURN h * 60 + m; END" },
                            new string[] { "SELECT JoinText('DravaTor', 'DravaTor')", "CREATE FUNCTION JoinText" + join },
                            new string[] { "SELECT JoinText2('DravaTor', 'DravaTor')", "CREATE FUNCTION JoinText2" + join }
                        };
                        // JoinText and JoinText2 share the body in join, which counts matching
                        // pairs of tab-separated parts. For a = "x\ty" and b = "y\tz\ty", ca is 2
                        // and cb is 3. "x" matches nothing, and "y" matches parts 1 and 3, so the
                        // result is 2.
                        foreach (string[] function in functions)
                        {
                            try
                            {
                                cmd.CommandText = function[0];
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            {
                                cmd.CommandText = function[1];
                                cmd.ExecuteNonQuery();
                            }
                        }
                        break;
                    }
                case DbDriver.SqlServer:
                default:
                    {
                        try
                        {
                            // Ntext2Table splits text on tab characters into rows of up to 250
                            // characters. The piece after the last tab is inserted too, so
                            // 'a<tab>b' gives rows 'a' and 'b', and '' gives one empty row.
                            // DATALENGTH is halved because ntext stores two bytes per character.
                            cmd.CommandText = "SELECT * FROM dbo.Ntext2Table('DravaTor')";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            cmd.CommandText = "CREATE FUNCTION dbo.Ntext2Table (@input ntext) RETURNS @table TABLE (s nvarchar(250)) AS BEGIN DECLARE @i int, @len int, @ch nvarchar(1), @temp nvarchar(250) SELECT @len = DATALENGTH(@input)/2, @i = 1, @temp = '' WHILE (@i <= @len) BEGIN SET @ch = SUBSTRING(@input, @i, 1) IF @ch = '\t' BEGIN\tINSERT INTO @table SELECT @temp SET @temp = '' END ELSE SET @temp = @temp + @ch SET @i = @i + 1 END INSERT INTO @table SELECT @temp RETURN END";
                            cmd.ExecuteNonQuery();
                        }
                        try
                        {
                            // JoinNtext reads its inputs through Ntext2Table, which is probed and
                            // created first. It counts equal pairs through an inner join, so
                            // repeated parts multiply: the two-input example above for join also
                            // gives 2 here.
                            cmd.CommandText = "SELECT dbo.JoinNtext('DravaTor', 'DravaTor')";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            cmd.CommandText = "CREATE FUNCTION dbo.JoinNtext (@input1 ntext, @input2 ntext) RETURNS int AS BEGIN DECLARE @i int DECLARE @table1 TABLE ([s] nvarchar(250)) DECLARE @table2 TABLE ([s] nvarchar(250)) INSERT INTO @table1 SELECT * FROM Ntext2Table(@input1) INSERT INTO @table2 SELECT * FROM Ntext2Table(@input2) SELECT @i = COUNT(*) FROM @table1 t1 INNER JOIN @table2 t2 ON t1.s = t2.s RETURN @i END";
                            cmd.ExecuteNonQuery();
                        }
                        try
                        {
                            // This has the same minute arithmetic as the MySQL Varchar2Int: "2:15"
                            // becomes 135, and a leading '-' negates both hours and minutes.
                            cmd.CommandText = "SELECT dbo.Varchar2Int('')";
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                            cmd.CommandText = "CREATE FUNCTION dbo.Varchar2Int (@s nvarchar(250)) RETURNS float AS BEGIN DECLARE @i int, @hour int, @min int SELECT @i = CHARINDEX(':', @s), @hour = 0, @min = 0 IF @i > 0 BEGIN SET @hour = CAST(SUBSTRING(@s, 1, @i - 1) AS int) SET @min = CAST(SUBSTRING(@s, @i + 1, 2) AS int) SELECT @i = CHARINDEX('-', @s) IF @i = 1 SET @min = -@min END RETURN @hour * 60 + @min END";
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    }
            }

            // Only the first sversion row is read. With no row, versionID stays 0 and every
            // version-gated step below is skipped.
            double ver = 0;
            int versionID = 0;
            cmd.CommandText = "SELECT id, version FROM sversion";
            DbDataReader rdrVersion = cmd.ExecuteReader();
            if (rdrVersion.Read())
            {
                ver = Parser.ToDouble(rdrVersion["version"]);
                versionID = (int)rdrVersion["id"];
            }
            rdrVersion.Close();

            if (versionID != 0)
            {
                // Every gate compares with <=, so a database at a given stored version runs all
                // later gates in ascending order. For example, 4.2 skips the 4.086 and 4.098 steps
                // of UpdateDatabase but runs its 4.229 step and every inline gate from 4.257 on.
                // UpdateDatabase runs before the inline gates.
                UpdateDatabase(ver, dictionary, cmd);

                if (ver <= 3.957)
                {
                    // Holidays are created only when sholiday is registered in stables and exactly
                    // three of its scolumns rows have a non-empty dbname.
                    int holidayTable = Data.ExecuteScalar2("SELECT id FROM stables WHERE dbname = 'sholiday'", cmd.Connection);
                    if (holidayTable != 0 && Data.ExecuteScalar2("SELECT COUNT(*) FROM scolumns WHERE form = " + holidayTable + " AND dbname IS NOT NULL AND NOT dbname = ''", cmd.Connection) == 3)
                    {
                        Moduls.Holidays.CreateHolidays(language, cmd);
                    }
                }
                if (ver <= 3.959)
                {
                    int holidayTable = Data.ExecuteScalar2("SELECT id FROM stables WHERE dbname = 'sholiday'", cmd.Connection);
                    if (holidayTable != 0 && Data.ExecuteScalar2("SELECT COUNT(*) FROM scolumns WHERE form = " + holidayTable + " AND dbname IS NOT NULL AND NOT dbname = ''", cmd.Connection) == 3)
                    {
                        // Rows whose date_ is NULL are filtered out, so the DateTime casts below
                        // cannot meet DBNull. For each date the first row in the returned order is
                        // kept, and every later row with the same date is deleted.
                        DataTable dt = Data.Get("SELECT id, date_ FROM sholiday WHERE date_ IS NOT NULL", cmd.Connection);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            for (int j = i + 1; j < dt.Rows.Count; j++)
                            {
                                if ((DateTime)dt.Rows[j]["date_"] == (DateTime)dt.Rows[i]["date_"])
                                {
                                    // The duplicate leaves both the database and dt. j is
                                    // decremented because RemoveAt shifts the next row into index
                                    // j. With dates [d1, d2, d1, d1], i = 0 removes index 2 twice
                                    // and leaves [d1, d2].
                                    cmd.CommandText = "DELETE FROM sholiday WHERE id = " + dt.Rows[j]["id"];
                                    cmd.ExecuteNonQuery();
                                    dt.Rows.RemoveAt(j);
                                    j--;
                                }
                            }
                        }
                        dt.Dispose();
                        dt = null;
                    }
                }
                if (ver <= 4.115)
                {
                    // For a database at 4.115 or below, this runs before the 4.116 step. That step
                    // then finds the ComboBox, ListBox and Radio rows already at dayprefix 'False'
                    // and changes only CheckBox rows. Between 4.115 and 4.116, all four types can
                    // be changed.
                    cmd.CommandText = "UPDATE scolumns SET dayprefix = 'False' WHERE type = 'ComboBox' OR type = 'ListBox' OR type = 'Radio'";
                    cmd.ExecuteNonQuery();
                }
                if (ver <= 4.116)
                {
                    cmd.CommandText = "UPDATE scolumns SET allowchanges = 'True' WHERE (type = 'ComboBox' OR type = 'ListBox' OR type = 'Radio' OR type = 'CheckBox') AND dayprefix = 'True'";
                    cmd.ExecuteNonQuery();
                }
                if (ver <= 4.257)
                {
                    // Conditions whose conditioncolumn no longer matches any scolumns id are
                    // removed before ClearDummyEntries runs.
                    cmd.CommandText = "DELETE FROM scolumns_conditions WHERE conditioncolumn NOT IN (SELECT id FROM scolumns)";
                    cmd.ExecuteNonQuery();

                    QueryBuilder.ClearDummyEntries(cmd);
                }
                if (ver <= 4.265)
                {
                    // For File, RichText, HTML and JavaScript columns whose val is NULL, the
                    // content of def moves into val and def is blanked. The type change of def
                    // runs after the move, and its failure is ignored.
                    DataTable dt = Data.Get("SELECT id, def FROM scolumns WHERE val IS NULL AND (type = 'File' OR type = 'RichText' OR type = 'HTML' OR type = 'JavaScript')", cmd.Connection);
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataSaver tm = new DataSaver("scolumns", (int)dr["id"], cmd);
                        tm.Add("def", "");
                        tm.Add("val", dr["def"].ToString());
                        tm.Execute();
                    }
                    dt.Dispose();
                    dt = null;

                    try
                    {
                        DbColumn.Convert(0, "def", 0, "scolumns", "TextArea", "TextBox", cmd.Connection);
                    }
                    catch { }
                }
                // Each ALTER runs in its own try, so one that fails (for example on a column that
                // already exists) does not skip the other columns or tables.
                if (ver <= 4.297)
                {
                    // Every table listed in stables gets pform, pid and userid2 int columns on its
                    // "_history" companion table, with types built by DbColumn.Definition for the
                    // current connection.
                    DataTable dt = Data.Get("SELECT dbname FROM stables", cmd.Connection);
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            cmd.CommandText = "ALTER TABLE " + dr[0] + "_history ADD " + DbColumn.Definition("pform", "int", null, cmd.Connection);
                            cmd.ExecuteNonQuery();
                        }
                        catch { }
                        try
                        {
                            cmd.CommandText = "ALTER TABLE " + dr[0] + "_history ADD " + DbColumn.Definition("pid", "int", null, cmd.Connection);
                            cmd.ExecuteNonQuery();
                        }
                        catch { }
                        try
                        {
                            cmd.CommandText = "ALTER TABLE " + dr[0] + "_history ADD " + DbColumn.Definition("userid2", "int", null, cmd.Connection);
                            cmd.ExecuteNonQuery();
                        }
                        catch { }
                    }
                    dt.Dispose();
                    dt = null;
                }
                if (ver <= 4.383)
                {
                    try
                    {
                        // Each index is created in its own try, so an index that already exists
                        // does not stop the other one.
                        cmd.CommandText = "CREATE INDEX userid ON susers_vfc (userid, query)";
                        cmd.ExecuteNonQuery();
                    }
                    catch { }
                    try
                    {
                        cmd.CommandText = "CREATE INDEX query ON sdefaultcolumns (query)";
                        cmd.ExecuteNonQuery();
                    }
                    catch { }
                }
                if (ver <= 4.485)
                {
                    // sngscript.exception is changed to the driver's TextArea type, and there is
                    // no try here, so a failure aborts the update. Firebird takes four steps: add
                    // x, copy exception into x, drop exception, rename x. The copy has to come
                    // before the drop, or the data is lost. Other drivers, MySQL included, take
                    // the single ALTER COLUMN branch.
                    string textArea = DbType.Get("TextArea", null, 0, cmd.Driver);
                    switch (cmd.Driver)
                    {
                        case DbDriver.Firebird:
                            {
                                cmd.CommandText = "ALTER TABLE sngscript ADD " + DbColumn.Definition("x", textArea, null, cmd.Connection);
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "UPDATE sngscript SET x = exception";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "ALTER TABLE sngscript DROP exception";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "ALTER TABLE sngscript ALTER x TO exception";
                                cmd.ExecuteNonQuery();
                                break;
                            }
                        case DbDriver.SqlServer:
                        default:
                            {
                                cmd.CommandText = "ALTER TABLE sngscript ALTER COLUMN exception " + textArea;
                                cmd.ExecuteNonQuery();
                                break;
                            }
                    }
                }
                if (ver <= 4.507)
                {
                    // The CSS module is saved again. When slayout holds exactly one row, the
                    // layouts are then created through CreateLayouts.
                    Moduls.CSS css = new Moduls.CSS(true, cmd.Connection);
                    css.Save();

                    cmd.CommandText = "SELECT COUNT(*) FROM slayout";
                    if (cmd.ExecuteScalar2() == 1)
                    {
                        Moduls.CSS.CreateLayouts(cmd);
                    }
                }
            }

            // The running Sys.Version is stored as the database version, in the row that was read
            // above, so the next run starts its gates from it. This happens only after every
            // earlier step has succeeded.
            DataSaver dtsv = new DataSaver("sversion", versionID, cmd);
            dtsv.Add("version", Parser.ToDouble(Sys.Version));
            dtsv.Execute();

            // The caches are cleared last, so that metadata cached before the schema changes is
            // loaded again.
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
            Moduls.CSS.ClearCache(false, null);
        }

        /// <summary>
        /// An id and dbname pair from stables, built by Forms, that identifies the table a
        /// migration step works on.
        /// </summary>
        private class Form
        {
            public int ID;
            public string DbName;

            public Form(int id, string dbname)
            {
                ID = id;
                DbName = dbname;
            }
        }

        /// <summary>
        /// Looks up an existing scolumns row. ID stays 0 when no row matches, and callers treat
        /// that as "absent". SortID, 1000 when not found, is the position the new controls take.
        /// </summary>
        private class Column
        {
            public int ID = 0;
            public int SortID = 1000;
            public ArrayList Rights = DravaTor.C.Rights.Default;

            /// <summary>
            /// Matches by dbname. Rights stay at Rights.Default here, because callers use this form
            /// only to test whether the column exists.
            /// </summary>
            public Column(Form form, string dbname, DbCommand cmd)
            {
                DbRow row = new DbRow("SELECT id, sortid FROM scolumns WHERE form = " + form.ID + " AND dbname = " + ParserSql.ToString(dbname, cmd.Driver), cmd.Connection);
                if (row.Read())
                {
                    ID = (int)row["id"];
                    SortID = Parser.ToInt32(row["sortid"]);
                }
            }
            /// <summary>
            /// Title and Tab rows keep their text in def and are matched with LIKE on it, while
            /// other types are matched on name. A found column lends its own rights, and a missing
            /// one falls back to the form's rights, so new controls placed next to it get matching
            /// access.
            /// </summary>
            public Column(Form form, string type, string name, DbCommand cmd)
            {
                DbRow row = new DbRow("SELECT id, sortid FROM scolumns WHERE form = " + form.ID + " AND type = " + ParserSql.ToString(type, cmd.Driver) + (type == "Title" || type == "Tab" ? " AND def LIKE " + ParserSql.ToString(name, false, false, cmd.Driver) : " AND name = " + ParserSql.ToString(name, cmd.Driver)), cmd.Connection);
                if (row.Read())
                {
                    ID = (int)row["id"];
                    SortID = Parser.ToInt32(row["sortid"]);

                    Rights = ColumnInfo.LoadRights(ID, cmd.Connection);
                }
                else
                {
                    Rights = FormInfo.LoadRights(form.ID, cmd.Connection);
                }
            }
        }

        /// <summary>
        /// Version-gated metadata changes for forms and columns, called from CreateSystem with the
        /// stored version. A version of 0 means nothing has been stored, and the method returns at
        /// once.
        /// </summary>
        public static void UpdateDatabase(double version, DravaTorDictionary2 dictionary, DbCommand cmd)
        {
            if (version == 0) { return; }

            if (version <= 4.086)
            {
                // In both name and name2, labels ending in 9% become 10% and labels ending in 19%
                // become 20%. Each UPDATE compares the whole value, so a label with other text
                // around it is left alone.
                string[] cols = new string[] { "name", "name2" };
                foreach (string col in cols)
                {
                    cmd.CommandText = "UPDATE scolumns SET " + col + " = 'Bez DPH 10%' WHERE " + col + " = 'Bez DPH 9%'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE scolumns SET " + col + " = 'DPH 10%' WHERE " + col + " = 'DPH 9%'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE scolumns SET " + col + " = 'S DPH 10%' WHERE " + col + " = 'S DPH 9%'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE scolumns SET " + col + " = 'Bez DPH 20%' WHERE " + col + " = 'Bez DPH 19%'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE scolumns SET " + col + " = 'DPH 20%' WHERE " + col + " = 'DPH 19%'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE scolumns SET " + col + " = 'S DPH 20%' WHERE " + col + " = 'S DPH 19%'";
                    cmd.ExecuteNonQuery();
                }
            }

            if (version <= 4.098)
            {
                // SymbolSwitch
                cmd.CommandText = "UPDATE scolumns SET symbol = '' WHERE ((type = 'TextBox' AND validation = 'Currency') OR type = 'AutoSum') AND form IN (SELECT id FROM stables WHERE dbname IN ('ng_fv', 'ng_polfv', 'ng_fzv', 'ng_fp', 'ng_polfp', 'ng_fzp', 'ng_bankuhrada', 'ng_pnp', 'ng_polpnp', 'ng_opz'))";
                // Currency TextBoxes and AutoSum columns of the listed forms lose their symbol.
                cmd.ExecuteNonQuery();

                // Multi-Currency - Faktury + Bankovni vypis + PNP + OPZ
                foreach (Form form in Forms(cmd, "ng_fv", "ng_fzv", "ng_fp", "ng_fzp", "ng_bankuhrada", "ng_bankovnivypis", "ng_pnp", "ng_opz"))
                {
                    if (form.DbName == "ng_bankovnivypis")
                    {
                        // A Space and the currency ComboBox are placed at the SortID of the "File"
                        // column found by its label, and they take that column's rights. Existing
                        // rows with no value get 'CZK'.
                        Column col0 = new Column(form, "ng_mena", cmd);
                        if (col0.ID == 0)
                        {
                            Column col1 = new Column(form, "File", "Bankovní výpis", cmd);

                            Space space = new Space(0, null);
                            space.Form = form.ID;
                            space.SortID = col1.SortID;
                            space.Rights = col1.Rights;
                            space.Save(cmd);

                            ComboBox mena = new ComboBox(0, dictionary, null);
                            mena.Form = form.ID;
                            mena.SortID = col1.SortID;
                            mena.Name = "Měna";
                            mena.Width = "110";
                            mena.MaxLength = 3;
                            mena.Values = "CZK;EUR;USD";
                            mena.Rights = col1.Rights;
                            mena.Save(dictionary.Language, cmd);

                            cmd.CommandText = "UPDATE " + form.DbName + " SET ng_mena = 'CZK' WHERE ng_mena IS NULL";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else if (form.DbName == "ng_bankuhrada")
                    {
                        // The width changes run on every pass through this gate, before and apart
                        // from the ng_mena test.
                        cmd.CommandText = "UPDATE scolumns SET width = '110' WHERE form = " + form.ID + " AND width = '120'";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "UPDATE scolumns SET width = '110', snaptoprevious = 'False' WHERE form = " + form.ID + " AND dbname = 'ng_datumuhrady'";
                        cmd.ExecuteNonQuery();

                        Column col0 = new Column(form, "ng_mena", cmd);
                        if (col0.ID == 0)
                        {
                            // The currency ComboBox takes the position and rights of the "Částka"
                            // TextBox, and the read-only Currency TextBox takes those of "Datum
                            // úhrady". Existing rows are filled with 'CZK' and 1.
                            Column col1 = new Column(form, "TextBox", "Částka", cmd);

                            ComboBox mena = new ComboBox(0, dictionary, null);
                            mena.Form = form.ID;
                            mena.SortID = col1.SortID;
                            mena.Name = "Měna";
                            mena.Width = "150";
                            mena.Width2 = "250";
                            mena.MaxLength = 3;
                            mena.SnapToPrevious = true;
                            mena.Values = "CZK;EUR;USD";
                            mena.ShowFilter = true;
                            mena.Rights = col1.Rights;
                            mena.Save(dictionary.Language, cmd);

                            Column col2 = new Column(form, "TextBox", "Datum úhrady", cmd);

                            TextBox kurz = new TextBox(0, dictionary, null);
                            kurz.Form = form.ID;
                            kurz.SortID = col2.SortID;
                            kurz.Validation = "Currency";
                            kurz.Symbol = "";
                            kurz.Name = "Kurz";
                            kurz.Width = "150";
                            kurz.Width2 = "250";
                            kurz.RequiredField = false;
                            kurz.ReadOnly = true;
                            kurz.SnapToPrevious = true;
                            kurz.Default = "1";
                            kurz.Rights = col2.Rights;
                            kurz.Save(dictionary.Language, cmd);

                            cmd.CommandText = "UPDATE " + form.DbName + " SET ng_mena = 'CZK' WHERE ng_mena IS NULL";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "UPDATE " + form.DbName + " SET ng_kurz = 1 WHERE ng_kurz IS NULL";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else if (form.DbName == "ng_fv" || form.DbName == "ng_fzv" || form.DbName == "ng_fp" || form.DbName == "ng_fzp" || form.DbName == "ng_pnp" || form.DbName == "ng_opz")
                    {
                        Column col0 = new Column(form, "ng_mena", cmd);
                        if (col0.ID == 0)
                        {
                            // For the four invoice forms, the Title found by its current text gets
                            // a span with id "title" that holds the #ng_mena:value# placeholder.
                            // The OnChange set below writes the selected value into that span. If
                            // no matching Title is found (ID 0), nothing is retitled.
                            if (form.DbName == "ng_fv")
                            {
                                Column col = new Column(form, "Title", "Vydaná faktura", cmd);
                                if (col.ID != 0)
                                {
                                    cmd.CommandText = "UPDATE scolumns SET def = " + ParserSql.ToString("Vydaná faktura <span id=\"title\">#ng_mena:value#</span>", cmd.Driver) + " WHERE id = " + col.ID;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (form.DbName == "ng_fzv")
                            {
                                Column col = new Column(form, "Title", "Vydaná zálohová faktura", cmd);
                                if (col.ID != 0)
                                {
                                    cmd.CommandText = "UPDATE scolumns SET def = " + ParserSql.ToString("Vydaná zálohová faktura <span id=\"title\">#ng_mena:value#</span>", cmd.Driver) + " WHERE id = " + col.ID;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (form.DbName == "ng_fp")
                            {
                                Column col = new Column(form, "Title", "Přijatá faktura <span id=span1 style=\"color:red;font-size:16px\"></span>", cmd);
                                if (col.ID != 0)
                                {
                                    cmd.CommandText = "UPDATE scolumns SET def = " + ParserSql.ToString("Přijatá faktura <span id=\"title\">#ng_mena:value#</span> <span id=\"span1\" style=\"color:red;font-size:16px\"></span>", cmd.Driver) + " WHERE id = " + col.ID;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (form.DbName == "ng_fzp")
                            {
                                Column col = new Column(form, "Title", "Přijatá zálohová faktura <span id=span1 style=\"color:red;font-size:16px\"></span>", cmd);
                                if (col.ID != 0)
                                {
                                    cmd.CommandText = "UPDATE scolumns SET def = " + ParserSql.ToString("Přijatá zálohová faktura <span id=\"title\">#ng_mena:value#</span> <span id=\"span1\" style=\"color:red;font-size:16px\"></span>", cmd.Driver) + " WHERE id = " + col.ID;
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Every control added here sits at the SortID of the "Ostatní" tab and
                            // takes its rights.
                            Column col1 = new Column(form, "Tab", "Ostatní", cmd);

                            ComboBox mena = new ComboBox(0, dictionary, null);
                            mena.Form = form.ID;
                            mena.SortID = col1.SortID;
                            mena.Name = "Měna";
                            mena.Width = "110";
                            mena.MaxLength = 3;
                            mena.Values = "CZK;EUR;USD";
                            // ng_pnp and ng_opz have no retitled span, so they call foo() instead
                            // of writing into the element with id 'title'.
                            mena.OnChange = form.DbName == "ng_pnp" || form.DbName == "ng_opz" ? "foo();" : "document.getElementById('title').innerHTML = this.value;";
                            mena.ShowFilter = true;
                            mena.Rights = col1.Rights;
                            mena.Save(dictionary.Language, cmd);

                            TextBox kurz = new TextBox(0, dictionary, null);
                            kurz.Form = form.ID;
                            kurz.SortID = col1.SortID;
                            kurz.Validation = "Currency";
                            kurz.Symbol = "";
                            kurz.Name = "Kurz";
                            kurz.Width = "110";
                            kurz.Width2 = "290";
                            kurz.RequiredField = false;
                            kurz.ReadOnly = true;
                            kurz.SnapToPrevious = true;
                            kurz.Default = "1";
                            kurz.Rights = col1.Rights;
                            kurz.Save(dictionary.Language, cmd);

                            Space space = new Space(0, null);
                            space.Form = form.ID;
                            space.SortID = col1.SortID;
                            space.Rights = col1.Rights;
                            space.Save(cmd);

                            cmd.CommandText = "UPDATE " + form.DbName + " SET ng_mena = 'CZK' WHERE ng_mena IS NULL";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "UPDATE " + form.DbName + " SET ng_kurz = 1 WHERE ng_kurz IS NULL";
                            cmd.ExecuteNonQuery();

                            // Only ng_pnp and ng_opz also get an sngscript comment row, with
                            // action 0.
                            if (form.DbName == "ng_pnp")
                            {
                                SaveComment(form, 0, "xngef(PohybNaPokladne_Update)", cmd);
                            }
                            else if (form.DbName == "ng_opz")
                            {
                                SaveComment(form, 0, "xngef(OstatniPohledavkaZavazek_Update)", cmd);
                            }
                        }
                    }
                }
            }

            if (version <= 4.229)
            {
                cmd.CommandText = "UPDATE sviewfields SET enable3d = 'True' WHERE enable3d IS NULL AND type = 'Planner'";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// With no names passed, the list is empty and no query runs. Otherwise each name is quoted
        /// with ParserSql.ToString and joined with ", " inside IN (...). The result follows the
        /// order the database returns, not the order of the arguments, and names not in stables
        /// produce nothing.
        /// </summary>
        public static ArrayList Forms(DbCommand cmd, params string[] dbnames)
        {
            ArrayList a = new ArrayList();

            if (dbnames.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT id, dbname FROM stables WHERE dbname IN (");

                for (int i = 0; i < dbnames.Length; i++)
                {
                    if (i != 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(ParserSql.ToString(dbnames[i], cmd.Driver));
                }

                sb.Append(")");

                cmd.CommandText = sb.ToString();
                DbDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    a.Add(new Form((int)rdr["id"], rdr["dbname"].ToString()));
                }
                rdr.Close();
            }

            return a;
        }

        /// <summary>
        /// Reuses the vc of an existing sngscript row with the same form and action, or 5 when
        /// there is none or it is 0. It then saves a row through DataSaver with id 0, carrying that
        /// vc, sortid 1000, type 9 and the comment text.
        /// </summary>
        private static void SaveComment(Form form, int action, string value, DbCommand cmd)
        {
            int versionMemo = Data.ExecuteScalar2("SELECT vc FROM sngscript WHERE form = " + form.ID + " AND action = " + action, cmd.Connection);
            if (versionMemo == 0)
            {
                versionMemo = 5;
            }

            DataSaver dt = new DataSaver("sngscript", 0, cmd);
            dt.Add("form", form.ID);
            dt.Add("action", action);
            dt.Add("sortid", 1000);
            dt.Add("type", 9);
            dt.Add("vc", versionMemo);
            dt.Add("comment", value);
            dt.Execute();
        }
    }
}
