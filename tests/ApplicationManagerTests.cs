/*
 * Calls the application-management classes directly against a scratch database and checks, by
 * counting rows, the tables they change. Open connects, makes the Config, Backup and Files folders
 * under one temporary directory and lets SystemTablesTests.Start build the system tables before
 * handing the connection back. Each test then seeds its own group, application and page rows,
 * makes the same calls a dialog makes, and compares row counts before and after. Insert and Count
 * both read back a single value through ExecuteScalar2.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using DravaTor;
using DravaTor.C;
using Xunit;

namespace Tests
{
    // ApplicationManager (001): the web app's code its dialogs call, on the scratch database of
    // DRAVATOR_TEST_DB (system tables made by C.Update.CreateSystem).
    [Collection("Database")]
    public class ApplicationManagerTests
    {
        /// <summary>
        /// The environment variable, when set, takes priority over the local default.
        /// </summary>
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("DRAVATOR_TEST_DB")
            ?? "Server=127.0.0.1;Database=dravator_test;Uid=dravator;Pwd=dravator;";

        /// <summary>
        /// Ends with a separator so that dir + "Config" names a subfolder; the same folder is
        /// reused by every test and run.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "appmanager") + Path.DirectorySeparatorChar;

        DbConnection Open()
        {
            DbConnection conn = new DbConnection(ConnectionString);
            conn.Open();
            // CreateDirectory does nothing when the folder already exists, so repeated Open calls
            // are harmless.
            Directory.CreateDirectory(dir + "Config");
            Directory.CreateDirectory(dir + "Backup");
            Directory.CreateDirectory(dir + "Files");
            // The system tables, as the web app's start makes them.
            SystemTablesTests.Start(SystemTablesTests.WebRoot());
            return conn;
        }

        // Runs the statement and gives the highest id of the table it inserted into.
        static int Insert(string table, string sql, DbConnection conn)
        {
            new DbCommand(sql, conn).ExecuteNonQuery();
            return new DbCommand("SELECT MAX(id) FROM " + table, conn).ExecuteScalar2();
        }

        static int Count(string sql, DbConnection conn)
        {
            return new DbCommand(sql, conn).ExecuteScalar2();
        }

        [Fact]
        public void ImportApp_ExportedApplication_AddsItsFormAsNewTable()
        {
            DbConnection conn = Open();
            // Drops the form's table and its history table left by an earlier run, so the Create
            // below starts from nothing.
            DbCommand cmd = new DbCommand("DROP TABLE IF EXISTS ng_amorders, ng_amorders_history", conn);
            cmd.ExecuteNonQuery();
            int group = Insert("sappgroups", "INSERT INTO sappgroups (company, name, sortid) VALUES (1, 'AM group', 1)", conn);
            int app = Insert("sapps", "INSERT INTO sapps (appgroup, name, sortid) VALUES (" + group + ", 'AM app', 1)", conn);
            // Ids under 10 are the system forms' (Import keeps those ids).
            int form = Insert("stables", "INSERT INTO stables (id, app, dbname, name, sortid) SELECT GREATEST(IFNULL(MAX(id), 0) + 1, 10), " + app + ", 'ng_amorders', 'AM orders', 1 FROM stables", conn);
            // Creates the physical table for the new form row.
            new DbForm(form, "ng_amorders", null, 0, conn).Create(0, 0).Execute(conn);

            DataSet ds;
            // The path of the exported file is what Import reads below; ds is only there for the
            // out parameter.
            string file = AppExport.App(app, false, false, false, false, false, dir, "en", "en", out ds, conn);
            // Counted before the import, so the assertion below can require exactly one more form.
            int forms = Count("SELECT COUNT(*) FROM stables", conn);

            // As ImportApp does it: into the active group, no owner, history, rights or links.
            User user = new User(1, conn);
            bool isError = new Import(file, false, false, user, new DravaTorDictionary2("en")).Execute(1, group, null, false, false, false, false, dir, false, conn);

            Assert.False(isError);
            // The group now holds the original application and the imported copy.
            Assert.Equal(2, Count("SELECT COUNT(*) FROM sapps WHERE appgroup = " + group, conn));
            Assert.Equal(forms + 1, Count("SELECT COUNT(*) FROM stables", conn));
            // The newest stables row is the imported form; it has a table name of its own, and
            // that table must exist.
            string copy = Data.ExecuteScalar("SELECT dbname FROM stables WHERE id = (SELECT MAX(id) FROM stables)", conn);
            Assert.NotEqual("ng_amorders", copy);
            Assert.True(DbForm.Exists(copy, cmd), copy);
            conn.Close();
        }

        [Fact]
        public void DeleteDemo_CompanyTwo_GroupsAppsAndCompanyRowGone()
        {
            DbConnection conn = Open();
            // Company 2 is deleted and inserted again, so the test runs the same way whether or
            // not the row was there before.
            new DbCommand("DELETE FROM scompanies WHERE id = 2", conn).ExecuteNonQuery();
            new DbCommand("INSERT INTO scompanies (id, name, sortid) VALUES (2, 'Demo', 2)", conn).ExecuteNonQuery();
            int group = Insert("sappgroups", "INSERT INTO sappgroups (company, name, sortid) VALUES (2, 'Demo group', 1)", conn);
            int app = Insert("sapps", "INSERT INTO sapps (appgroup, name, sortid) VALUES (" + group + ", 'Demo app', 1)", conn);
            Insert("sviewpages", "INSERT INTO sviewpages (app, category, name, sortid) VALUES (" + app + ", 0, 'Demo page', 1)", conn);

            // What Form1 runs for /deletedemo.
            User user = new User(1, conn);
            MultipleDataSaver saver = new MultipleDataSaver();
            // The group ids are read once and walked twice: every group's view pages are queued
            // first, then the groups themselves.
            DataTable groups = Data.Get("SELECT id FROM sappgroups WHERE company = 2", conn);
            foreach (DataRow row in groups.Rows)
                AppGroupInfo.DeleteViewPages((int)row["id"], saver, conn);
            foreach (DataRow row in groups.Rows)
                AppGroupInfo.Delete((int)row["id"], false, saver, user, conn);
            // The company row is queued last, after the statements for its groups.
            saver.Add("DELETE FROM scompanies WHERE id = 2");
            // Runs the queued statements; ErrorLog stays null only when none of them failed.
            saver.Execute_IgnoreErrors(conn);

            Assert.Null(saver.ErrorLog);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM sappgroups WHERE company = 2", conn));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM sapps WHERE appgroup = " + group, conn));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM sviewpages WHERE app = " + app, conn));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM scompanies WHERE id = 2", conn));
            conn.Close();
        }
    }
}
