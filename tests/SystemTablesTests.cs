using System;
using System.IO;
using DravaTor;
using Xunit;

namespace Tests
{
    // The system tables on MariaDB: C.Update.CreateSystem (what Global.OnStart runs), the column
    // types of DbType and DbForm.UniqueName. The database of DRAVATOR_TEST_DB is a scratch one.
    public class SystemTablesTests
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("DRAVATOR_TEST_DB")
            ?? "Server=127.0.0.1;Database=dravator_test;Uid=dravator;Pwd=dravator;";

        static DbConnection Open()
        {
            DbConnection conn = new DbConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        static int Count(string sql, DbConnection conn)
        {
            return new DbCommand(sql, conn).ExecuteScalar2();
        }

        static void Empty(DbConnection conn)
        {
            DbCommand cmd = new DbCommand(conn);
            foreach (System.Data.DataRow row in Data.Get("SELECT TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE()", conn).Rows)
            {
                cmd.CommandText = (row[1].ToString() == "VIEW" ? "DROP VIEW " : "DROP TABLE ") + row[0];
                cmd.ExecuteNonQuery();
            }
            foreach (string function in new string[] { "Varchar2Int", "JoinText", "JoinText2" })
            {
                cmd.CommandText = "DROP FUNCTION IF EXISTS " + function;
                cmd.ExecuteNonQuery();
            }
        }

        static void CreateSystem(DbConnection conn)
        {
            string dir = Path.Combine(Path.GetTempPath(), "systables") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir + "Config");
            Directory.CreateDirectory(dir + "Backup");
            // What Global.OnStart sets before it (C.Sys keeps it in the application state).
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/", ""), new System.Web.HttpResponse(TextWriter.Null));
            System.Web.HttpContext.Current.Application["Language"] = "en";
            System.Web.HttpContext.Current.Application["Version"] = "5.0";
            DbCommand cmd = new DbCommand(conn);
            cmd.CommandTimeout = 0;
            try
            {
                typeof(DbForm).Assembly.GetType("DravaTor.C.Update").GetMethod("CreateSystem").Invoke(null, new object[] { dir, "en", cmd });
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        [Fact]
        public void CreateSystem_EmptyDatabase_TwiceWithoutDuplicates()
        {
            DbConnection conn = Open();
            Empty(conn);

            CreateSystem(conn);
            foreach (DbForm form in new DbStructure(DbStructure.A(), conn).Forms)
                Assert.True(form.Exists(new DbCommand(conn)), form.Name);
            Assert.Equal("Administrator", new DbCommand("SELECT loginname FROM susers WHERE id = 1", conn).ExecuteScalar());
            Assert.Equal("Anonymous", new DbCommand("SELECT loginname FROM susers WHERE id = 2", conn).ExecuteScalar());
            Assert.Equal(1, Count("SELECT COUNT(*) FROM scompanies WHERE id = 1", conn));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM sversion WHERE version > 0", conn));
            string[] counted = { "susers", "susergroups", "sappgroups", "stables", "scolumns", "sviewpages", "sversion", "scompanies" };
            int[] first = Array.ConvertAll(counted, t => Count("SELECT COUNT(*) FROM " + t, conn));

            CreateSystem(conn);
            Assert.Equal(first, Array.ConvertAll(counted, t => Count("SELECT COUNT(*) FROM " + t, conn)));
            Assert.Equal(90, Count("SELECT Varchar2Int('1:30')", conn));
            Assert.Equal(2, Count("SELECT JoinText('a\tb\tc', 'c\tb')", conn));
            conn.Close();
        }

        [Fact]
        public void DbType_Get_ColumnTypesOnMariaDB()
        {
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
            Assert.Equal("nvarchar(80)", DbType.Get("ComboBox", null, 80, DbDriver.SqlServer));
        }

        [Fact]
        public void DbForm_UniqueName_TakenNameGetsNumber()
        {
            DbConnection conn = Open();
            DbCommand cmd = new DbCommand(conn);
            DbForm stables = new DbStructure(DbStructure.A(), conn).Form("stables");
            if (!stables.Exists(cmd))
                stables.Create(0, cmd);
            cmd.CommandText = "DROP TABLE IF EXISTS ng_uniqueorders, ng_uniqueorders_history, ng_uniqueorders2";
            cmd.ExecuteNonQuery();
            Assert.Equal("ng_uniqueorders", DbForm.UniqueName("Unique orders", false, cmd));
            cmd.CommandText = "CREATE TABLE ng_uniqueorders (id INT)";
            cmd.ExecuteNonQuery();
            Assert.Equal("ng_uniqueorders2", DbForm.UniqueName("Unique orders", false, cmd));
            Assert.Equal("ng_uniqueorders2", DbForm.UniqueName("ng_uniqueorders", true, cmd));
            cmd.CommandText = "DROP TABLE ng_uniqueorders";
            cmd.ExecuteNonQuery();
            conn.Close();
        }
    }
}
