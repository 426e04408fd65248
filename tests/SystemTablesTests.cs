/*
 * Tests the application's startup and schema helpers against a scratch MariaDB database. The
 * startup test drops every table, view and known function, then builds a temporary web root that
 * holds Global.asax, the Config files and copies of the test assemblies. It hosts that root in an
 * ASP.NET application domain, where a single request starts the application. A second start must
 * leave the counted tables unchanged. Two further tests call DbType.Get and DbForm.UniqueName
 * directly.
 */
using System;
using System.IO;
using DravaTor;
using Xunit;

namespace Tests
{
    // The system tables on MariaDB: Global.OnStart (C.Update.CreateSystem) on an empty database,
    // the column types of DbType and DbForm.UniqueName. DRAVATOR_TEST_DB names a scratch database.
    public class SystemTablesTests
    {
        /// <summary>
        /// Falls back to a fixed local connection string when the environment variable is unset.
        /// </summary>
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("DRAVATOR_TEST_DB")
            ?? "Server=127.0.0.1;Database=dravator_test;Uid=dravator;Pwd=dravator;";

        static DbConnection Open()
        {
            DbConnection conn = new DbConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// ExecuteScalar2 returns an int, so the query must yield a single numeric value.
        /// </summary>
        static int Count(string sql, DbConnection conn)
        {
            return new DbCommand(sql, conn).ExecuteScalar2();
        }

        /// <summary>
        /// Drops every table and view in the current schema, then the three functions the startup
        /// creates, so OnStart runs against an empty database.
        /// </summary>
        static void Empty(DbConnection conn)
        {
            DbCommand cmd = new DbCommand(conn);
            foreach (System.Data.DataRow row in Data.Get("SELECT TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE()", conn).Rows)
            {
                // TABLE_TYPE tells views apart, since a view needs DROP VIEW.
                cmd.CommandText = (row[1].ToString() == "VIEW" ? "DROP VIEW " : "DROP TABLE ") + row[0];
                cmd.ExecuteNonQuery();
            }
            foreach (string function in new string[] { "Varchar2Int", "JoinText", "JoinText2" })
            {
                cmd.CommandText = "DROP FUNCTION IF EXISTS " + function;
                cmd.ExecuteNonQuery();
            }
        }

        // Runs in the web application's domain: the first request starts it (Global.OnStart).
        public class WebApp : MarshalByRefObject
        {
            public void Request()
            {
                // The response goes to TextWriter.Null; only the startup that the first request
                // triggers matters.
                System.Web.HttpRuntime.ProcessRequest(new System.Web.Hosting.SimpleWorkerRequest("Start.aspx", "", TextWriter.Null));
            }
        }

        // A web root with Global.asax, the Config files Global.OnStart reads and this bin folder.
        internal static string WebRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "systables-root");
            // Any earlier root is removed so that no stale files remain.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            Directory.CreateDirectory(Path.Combine(root, "Config"));
            // The bin folder gets the test output's assemblies, which include the application
            // class that Global.asax inherits.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(root, "Global.asax"), "<%@ Application Inherits=\"DravaTor.Global\" %>");
            // The web app connects to the same database these tests inspect.
            File.WriteAllText(Path.Combine(root, "Config", "ConnectionString.txt"), ConnectionString);
            File.WriteAllText(Path.Combine(root, "Config", "Version.txt"), "5.0");
            File.WriteAllText(Path.Combine(root, "Config", "DefaultLanguage.txt"), "en");
            File.WriteAllText(Path.Combine(root, "Config", "SessionTimeout.txt"), "120");
            return root;
        }

        /// <summary>
        /// CreateApplicationHost builds a new application domain at virtual path "/" over the root
        /// and returns a proxy to a WebApp made there, which is why WebApp derives from
        /// MarshalByRefObject. Each call makes a new host, so the application starts again.
        /// </summary>
        internal static void Start(string root)
        {
            ((WebApp)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(WebApp), "/", root)).Request();
        }

        [Fact]
        public void GlobalOnStart_EmptyDatabase_TwiceWithoutDuplicates()
        {
            DbConnection conn = Open();
            Empty(conn);
            string root = WebRoot();

            Start(root);
            // Every form of the structure must exist as a table after the first start.
            foreach (DbForm form in new DbStructure(DbStructure.A(), conn).Forms)
                Assert.True(form.Exists(new DbCommand(conn)), form.Name);
            Assert.Equal("Administrator", new DbCommand("SELECT loginname FROM susers WHERE id = 1", conn).ExecuteScalar());
            Assert.Equal("Anonymous", new DbCommand("SELECT loginname FROM susers WHERE id = 2", conn).ExecuteScalar());
            Assert.Equal(3, Count("SELECT COUNT(*) FROM susergroups", conn));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM scompanies WHERE id = 1 AND lastrestart IS NOT NULL", conn));
            Assert.Equal(5, Count("SELECT version FROM sversion", conn));
            // The row counts of these tables after the first start become the baseline that the
            // second start must not change.
            string[] counted = { "susers", "susergroups", "sappgroups", "stables", "scolumns", "sviewpages", "sviewfields", "squerybuilder", "sversion", "scompanies" };
            int[] first = Array.ConvertAll(counted, t => Count("SELECT COUNT(*) FROM " + t, conn));

            Start(root);
            Assert.Equal(first, Array.ConvertAll(counted, t => Count("SELECT COUNT(*) FROM " + t, conn)));
            // The expected 90 for '1:30' is consistent with 1 × 60 + 30.
            Assert.Equal(90, Count("SELECT Varchar2Int('1:30')", conn));
            // The expected 2 matches the two items, c and b, that the second tab-separated list
            // shares with the first.
            Assert.Equal(2, Count("SELECT JoinText('a\tb\tc', 'c\tb')", conn));
            conn.Close();
        }

        [Fact]
        public void DbType_Get_ColumnTypesOnMariaDB()
        {
            // Covers integer, double, date, string, time and text types; controls that store no
            // column map to an empty string.
            DbDriver my = DbDriver.MySQL;
            foreach (string[] t in new string[][] { new[] { "TextBox", "Integer" }, new[] { "File", null }, new[] { "Image", null }, new[] { "ForeignKey", null } })
                Assert.Equal("INT", DbType.Get(t[0], t[1], 0, my));
            foreach (string[] t in new string[][] { new[] { "TextBox", "Double" }, new[] { "TextBox", "Currency" }, new[] { "AutoSum", null } })
                Assert.Equal("DOUBLE", DbType.Get(t[0], t[1], 0, my));
            Assert.Equal("DATETIME", DbType.Get("TextBox", "Date", 0, my));
            Assert.Equal("DATETIME", DbType.Get("DatePicker", null, 0, my));
            foreach (string type in new[] { "TextBox", "ComboBox", "ListBox", "Radio", "CheckBox" })
                Assert.Equal("VARCHAR(80)", DbType.Get(type, "String", 80, my));
            Assert.Equal("VARCHAR(250)", DbType.Get("TextBox", "Time", 0, my));
            foreach (string type in new[] { "TextArea", "RichTextBox", "MultiListBox" })
                Assert.Equal("LONGTEXT", DbType.Get(type, null, 0, my));
            foreach (string type in new[] { "Title", "Tab", "Space", "Button", "DataGrid", "LiteDataGrid", "HTML" })
                Assert.Equal("", DbType.Get(type, null, 0, my));
            // On SQL Server a ComboBox maps to nvarchar with the given length.
            Assert.Equal("nvarchar(80)", DbType.Get("ComboBox", null, 80, DbDriver.SqlServer));
        }

        [Fact]
        public void DbForm_UniqueName_TakenNameGetsNumber()
        {
            DbConnection conn = Open();
            DbCommand cmd = new DbCommand(conn);
            DbForm stables = new DbStructure(DbStructure.A(), conn).Form("stables");
            // UniqueName queries existing names, so stables is created first when it is missing.
            if (!stables.Exists(cmd))
                stables.Create(0, cmd);
            cmd.CommandText = "DROP TABLE IF EXISTS ng_uniqueorders";
            cmd.ExecuteNonQuery();
            // While the table is absent, the display name "Unique orders" maps to ng_uniqueorders.
            Assert.Equal("ng_uniqueorders", DbForm.UniqueName("Unique orders", false, cmd));
            cmd.CommandText = "CREATE TABLE ng_uniqueorders (id INT)";
            cmd.ExecuteNonQuery();
            // Once that table exists, the same name gets the suffix 2.
            Assert.Equal("ng_uniqueorders2", DbForm.UniqueName("Unique orders", false, cmd));
            // With the second argument true, the given table name yields the same numbered result.
            Assert.Equal("ng_uniqueorders2", DbForm.UniqueName("ng_uniqueorders", true, cmd));
            cmd.CommandText = "DROP TABLE ng_uniqueorders";
            cmd.ExecuteNonQuery();
            conn.Close();
        }
    }
}
