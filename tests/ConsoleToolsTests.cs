/*
 * Runs the SqlBackup and RunScript console programs in process against a scratch MariaDB and
 * compares table contents. The constructor drops every table and view, creates the system tables
 * of structure A, registers the other system tables and a test form ng_tools as forms with their
 * columns and physical tables, seeds two users, five ng_tools rows and a history row, and then
 * changes into a temporary folder. Form and Save write through the app's own DbForm and DataSaver,
 * Run calls a program's Main with typed input and restores console and culture, and WebRoot writes
 * the Config files a program reads. Dispose empties the database again.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using DravaTor;
using Xunit;

namespace Tests
{
    // 016_SqlBackup (/export, /import, /replace) and 015_RunScript on the scratch MariaDB of
    // DRAVATOR_TEST_DB (emptied, then given the system tables, two users and a form ng_tools with the
    // columns ng_text and ng_n); the import goes into a second database named <database>_2.
    [Collection("Database")]
    public class ConsoleToolsTests : IDisposable
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("DRAVATOR_TEST_DB")
            ?? "Server=127.0.0.1;Database=dravator_test;Uid=dravator;Pwd=dravator;";

        readonly string previous = Environment.CurrentDirectory;
        readonly string folder = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"));
        readonly DbConnection conn = new DbConnection(ConnectionString);
        /// <summary>
        /// The ng_tools form id and its ng_text column id, set in the constructor and used by the
        /// script test.
        /// </summary>
        int form, textColumn;

        public ConsoleToolsTests()
        {
            Directory.CreateDirectory(folder);
            conn.Open();
            Empty(conn);
            DbCommand cmd = new DbCommand(conn);
            cmd.CommandTimeout = 0;
            // The system tables of structure A, and structure B's tables as the system module's forms.
            foreach (DbForm system in new DbStructure(DbStructure.A(), conn).Forms)
                system.Create(0, cmd);
            // These tables get form rows only, without columns.
            foreach (string name in new string[] { "ssynchro", "slayout", "sholiday", "sstatistics", "sstatistics2", "sstatistics3", "sinvalidlogins" })
                Form(name);
            Form("susergroups", "name");
            Form("susers", "loginname");
            Save("susers", "loginname", "Administrator");
            Save("susers", "loginname", "Anonymous");
            form = Form("ng_tools", "ng_text", "ng_n:Integer");
            // ng_n holds each text's length: 3, 4, 4 and 7, the last counting the accented letter
            // as one character.
            foreach (string text in new string[] { "old", "old ", "xold", "Čeština" })
                Save("ng_tools", "ng_text", text, "ng_n", text.Length);
            // The fifth row sets only ng_n, so its ng_text stays null and shows as "<null>|0" in
            // the compared rows.
            Save("ng_tools", "ng_n", 0);
            // A history row whose userid is "old", so the replace also has to reach a second
            // table.
            Save("ng_tools_history", "userid", "old", "changedid", 1);

            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
            // Removes the Config files the script test writes into the tests' own bin folder;
            // File.Delete does nothing when a file is missing.
            foreach (string file in new string[] { "ConnectionString.txt", "DefaultLanguage.txt" })
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", file));
            // the partial system tables made here would fail the other classes' own set-ups
            Empty(conn);
            conn.Close();
            conn.Dispose();
        }

        // A form: its stables row, a TextBox scolumns row per column ("dbname" or "dbname:validation"), its tables.
        int Form(string dbname, params string[] columns)
        {
            int id = Save("stables", "dbname", dbname, "name", dbname);
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach (string column in columns)
            {
                // Appending a colon makes the validation part always exist: "ng_text" splits into
                // "ng_text" and "", "ng_n:Integer" into "ng_n", "Integer" and "".
                string[] c = (column + ":").Split(':');
                int cid = Save("scolumns", "form", id, "dbname", c[0], "name", c[0], "type", "TextBox", "validation", c[1]);
                if (c[0] == "ng_text") textColumn = cid;
                list.Add(new DbColumn(cid, c[0], DravaTor.DbType.Get("TextBox", c[1], 0, conn.Driver), false, "", null, conn));
            }
            new DbForm(id, dbname, list, 0, conn).Create(0, 0).Execute(new DbCommand(conn));
            return id;
        }

        /// <summary>
        /// Values come as column, value pairs; the result of Execute is returned as the new row's
        /// id, as Form uses it for the stables row.
        /// </summary>
        int Save(string table, params object[] values)
        {
            DravaTor.C.DataSaver saver = new DravaTor.C.DataSaver(table, 0, new DbCommand(conn));
            for (int i = 0; i < values.Length; i += 2)
                saver.Add((string)values[i], values[i + 1]);
            return saver.Execute();
        }

        /// <summary>
        /// Rethrows the exception thrown inside Main instead of the reflection wrapper, keeping its
        /// stack trace.
        /// </summary>
        static void Invoke(MethodInfo method, params object[] args)
        {
            try { method.Invoke(null, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        static void Empty(DbConnection conn)
        {
            DbCommand cmd = new DbCommand(conn);
            foreach (DataRow row in Data.Get("SELECT TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE()", conn).Rows)
            {
                // Views are dropped with DROP VIEW and everything else with DROP TABLE, so either
                // kind of object can be removed.
                cmd.CommandText = (row[1].ToString() == "VIEW" ? "DROP VIEW " : "DROP TABLE ") + row[0];
                cmd.ExecuteNonQuery();
            }
        }

        // Runs a tool's Main in this process with the typed input; Main sets the thread's culture.
        static void Run(string assembly, string input, params string[] args)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            // The culture is saved before Main can change it and restored afterwards, so later
            // tests format numbers as before.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Console.SetIn(new StringReader(input));
            Console.SetOut(TextWriter.Null);
            try
            {
                Invoke(Assembly.Load(assembly).GetType(assembly + ".Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic), (object)args);
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        static void WebRoot(string dir, string connectionString)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            File.WriteAllText(Path.Combine(dir, "Config/ConnectionString.txt"), connectionString);
            File.WriteAllText(Path.Combine(dir, "Config/DefaultLanguage.txt"), "en");
        }

        /// <summary>
        /// One line per row with fields joined by '|', null as "&lt;null&gt;", and invariant
        /// formatting, so two databases' rows compare as equal strings.
        /// </summary>
        static string Rows(string sql, DbConnection conn)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in Data.Get(sql, conn).Rows)
                sb.AppendLine(string.Join("|", Array.ConvertAll(row.ItemArray, o => o == DBNull.Value ? "<null>" : Convert.ToString(o, CultureInfo.InvariantCulture))));
            return sb.ToString();
        }

        [Fact]
        public void ExportThenImportIntoSecondDatabaseGivesEqualRows()
        {
            // Only the database name changes: Database=dravator_test becomes
            // Database=dravator_test_2, matched without regard to case.
            string second = System.Text.RegularExpressions.Regex.Replace(ConnectionString, "(Database=)([^;]*)", "$1$2_2", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            DbConnection conn2 = new DbConnection(second);
            // The second database is made through the first connection with utf8mb4, so the
            // accented text can be stored there.
            new DbCommand("CREATE DATABASE IF NOT EXISTS " + conn2.Database + " CHARACTER SET utf8mb4", conn).ExecuteNonQuery();
            conn2.Open();
            Empty(conn2);

            string a = Path.Combine(folder, "a"), b = Path.Combine(folder, "b");
            WebRoot(a, ConnectionString);
            WebRoot(b, second);
            Environment.CurrentDirectory = a;
            // The export must leave exactly one zip in folder a, which is then copied to folder b
            // for the import.
            Run("SqlBackup", "1\n", "/export");
            string[] zips = Directory.GetFiles(a, "*.zip");
            Assert.Single(zips);
            File.Copy(zips[0], Path.Combine(b, Path.GetFileName(zips[0])));
            Environment.CurrentDirectory = b;
            Run("SqlBackup", "1\n1\n", "/import");

            foreach (string sql in new string[] { "SELECT * FROM ng_tools ORDER BY id", "SELECT * FROM ng_tools_history ORDER BY id",
                "SELECT * FROM stables ORDER BY id", "SELECT * FROM scolumns ORDER BY id", "SELECT id, loginname FROM susers ORDER BY id" })
                Assert.Equal(Rows(sql, conn), Rows(sql, conn2));
            Assert.Contains("Čeština", Rows("SELECT ng_text FROM ng_tools", conn2));
            Empty(conn2);
            conn2.Close();
        }

        [Fact]
        public void ReplaceChangesExactlyTheMatchingValues()
        {
            WebRoot(folder, ConnectionString);
            // Only the exact value "old" is replaced: "old " with its space and "xold" keep their
            // text, and every ng_n stays as seeded, even the 3 of the row that now reads "new".
            Run("SqlBackup", "\n", "/replace", "old", "new");

            Assert.Equal("new|3\nold |4\nxold|4\nČeština|7\n<null>|0\n", Rows("SELECT ng_text, ng_n FROM ng_tools ORDER BY id", conn).Replace("\r", ""));
            Assert.Equal("new\n", Rows("SELECT userid FROM ng_tools_history", conn).Replace("\r", ""));
        }

        [Fact]
        public void RunScriptRunsStoredScriptThatSetsColumn()
        {
            // RunScript finds Config under its own folder (System.Config.RootPath), here the tests' bin.
            WebRoot(AppDomain.CurrentDomain.BaseDirectory, ConnectionString);
            // The query row points at the ng_tools form and its ng_text column.
            int query = Save("squerybuilder", "form", form, "columnid", textColumn);
            // Stored script 7: form 0, action Script.Vf2N(7); type 3 is SaveValue (value1 into the query's column).
            Save("sngscript", "form", 0, "action", DravaTor.C.Script.Vf2N(7), "type", 3, "query", query, "value1", "done", "sortid", 1);

            Run("RunScript", "", "7");

            // All five rows get the value, the one whose ng_text was null included.
            Assert.Equal("done\ndone\ndone\ndone\ndone\n", Rows("SELECT ng_text FROM ng_tools ORDER BY id", conn).Replace("\r", ""));
        }
    }
}
