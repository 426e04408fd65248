/*
 * Tests the database layer against a MariaDB server named by DRAVATOR_TEST_DB, first through its
 * own classes, then by comparing SQL Server forms run through DbCommand with the same text sent
 * straight to MySqlConnector. Each class opens one connection per test instance, and its
 * constructor drops and recreates its own table; Dispose drops it again, so every test starts from
 * a known table. The Database collection makes xUnit run these classes one after another, so tests
 * that share the server never run in parallel.
 */
using System;
using System.Data;
using DravaTor;
using DravaTor.C;
using Xunit;

namespace Tests
{
    // The database layer on the scratch MariaDB of DRAVATOR_TEST_DB: DataSaver, Data, DbRow,
    // transactions and MultipleDataSaver, on a table made here.
    [Collection("Database")]
    public class DatabaseLayerTests : IDisposable
    {
        /// <summary>
        /// Read once per process; the other classes reuse it, so setting the variable points every
        /// database test at the same server.
        /// </summary>
        internal static readonly string ConnectionString = Environment.GetEnvironmentVariable("DRAVATOR_TEST_DB")
            ?? "Server=127.0.0.1;Database=dravator_test;Uid=dravator;Pwd=dravator;";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own open connection and
        /// command.
        /// </summary>
        readonly DbConnection conn = new DbConnection(ConnectionString);
        /// <summary>
        /// Shared by Run and the DataSaver calls, so a transaction set on it covers the saver's
        /// statements too.
        /// </summary>
        readonly DbCommand cmd;

        public DatabaseLayerTests()
        {
            conn.Open();
            cmd = new DbCommand(conn);
            // Dropping first replaces a table left by an interrupted run instead of letting CREATE
            // fail.
            Run("DROP TABLE IF EXISTS dblayer_t");
            Run("CREATE TABLE dblayer_t (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50), n INT)");
        }

        void Run(string sql)
        {
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Run("DROP TABLE IF EXISTS dblayer_t");
            conn.Close();
            conn.Dispose();
        }

        [Fact]
        public void DataSaverInsertsThenUpdatesOneRow()
        {
            // Id 0 makes Execute insert and return the new id; the second saver with that id must
            // update the same row and return the id unchanged, which the single row then confirms.
            DataSaver saver = new DataSaver("dblayer_t", 0, cmd);
            // A quote and a backslash must come back exactly as written, so the value cannot be
            // pasted into the SQL unescaped.
            saver.Add("name", "it's a\\b");
            int id = saver.Execute();
            saver = new DataSaver("dblayer_t", id, cmd);
            saver.Add("n", 7);
            Assert.Equal(id, saver.Execute());

            DataTable table = Data.Get("SELECT id, name, n FROM dblayer_t", conn);
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(id, table.Rows[0]["id"]);
            Assert.Equal("it's a\\b", table.Rows[0]["name"]);
            // Read must return true before the COUNT and MAX columns can be taken from DbRow's
            // indexer.
            DbRow row = new DbRow("SELECT COUNT(*) AS c, MAX(n) AS n FROM dblayer_t", conn);
            Assert.True(row.Read());
            Assert.Equal(1, (int)row["c"]);
            Assert.Equal(7, (int)row["n"]);
        }

        [Fact]
        public void ExecuteScalar2OnNoRowGivesZero()
        {
            // No row has id 42, so the query finds nothing; the expected 0 is what ExecuteScalar2
            // gives for that case.
            Assert.Equal(0, Data.ExecuteScalar2("SELECT n FROM dblayer_t WHERE id = 42", conn));
        }

        [Fact]
        public void RolledBackTransactionLeavesNoRow()
        {
            cmd.Transaction = conn.BeginTransaction();
            new DataSaver("dblayer_t", 0, cmd, "name", "x").Execute();
            // Counting through the same connection sees the insert before any commit; the count of
            // 0 after Rollback shows the insert belonged to the transaction.
            Assert.Equal(1, Data.ExecuteScalar2("SELECT COUNT(*) FROM dblayer_t", conn));
            cmd.Transaction.Rollback();
            Assert.Equal(0, Data.ExecuteScalar2("SELECT COUNT(*) FROM dblayer_t", conn));
        }

        [Fact]
        public void ExecuteIgnoreErrorsGoesOnPastAFailure()
        {
            MultipleDataSaver saver = new MultipleDataSaver();
            saver.Add("INSERT INTO dblayer_t (name) VALUES ('a')");
            // This table does not exist, so the middle statement fails; a count of 2 shows the
            // third still ran, and ErrorLog must name the missing table.
            saver.Add("INSERT INTO dblayer_missing (name) VALUES ('b')");
            saver.Add("INSERT INTO dblayer_t (name) VALUES ('c')");
            saver.Execute_IgnoreErrors(conn);
            Assert.Equal(2, Data.ExecuteScalar2("SELECT COUNT(*) FROM dblayer_t", conn));
            Assert.Contains("dblayer_missing", saver.ErrorLog);
        }
    }

    // Each rule by which the MySQL driver runs the SQL Server SQL the code writes: the statement
    // works through DbCommand and fails, or finds nothing, when MariaDB gets it as written.
    [Collection("Database")]
    public class MySqlDialectTests : IDisposable
    {
        /// <summary>
        /// Commands on this connection go through DbCommand's rewriting, while FailsAsWritten uses
        /// a raw MySqlConnector connection for the same text.
        /// </summary>
        readonly DbConnection conn = new DbConnection(DatabaseLayerTests.ConnectionString);

        public MySqlDialectTests()
        {
            conn.Open();
            Run("DROP TABLE IF EXISTS dialect_t");
            // The backticked lock column and index i_n give the reserved-word and DROP INDEX tests
            // something to work on.
            Run("CREATE TABLE dialect_t (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50), `lock` VARCHAR(5), flag VARCHAR(5), n INT, INDEX i_n (n))");
            // Two rows, ids 1 and 2, which the TOP, COUNT and boolean tests rely on.
            Run("INSERT INTO dialect_t (name, `lock`) VALUES ('a', 'False'), ('b', 'False')");
        }

        int Run(string sql)
        {
            return new DbCommand(sql, conn).ExecuteNonQuery();
        }

        /// <summary>
        /// Opens a separate raw connection for each call and returns true only on MySqlException,
        /// so any other exception fails the test instead.
        /// </summary>
        static bool FailsAsWritten(string sql)
        {
            using (var raw = new MySqlConnector.MySqlConnection(DatabaseLayerTests.ConnectionString))
            {
                raw.Open();
                try
                {
                    new MySqlConnector.MySqlCommand(sql, raw).ExecuteNonQuery();
                    return false;
                }
                catch (MySqlConnector.MySqlException)
                {
                    return true;
                }
            }
        }

        public void Dispose()
        {
            Run("DROP TABLE IF EXISTS dialect_t");
            conn.Close();
            conn.Dispose();
        }

        [Fact]
        public void TopBecomesTrailingLimit()
        {
            // Ordered by id descending, the single row returned must be the one named b, with the
            // TOP fragment placed right after SELECT as SQL Server writes it.
            Assert.Equal("b", Data.ExecuteScalar("SELECT " + Data.TOP(1, conn.Driver) + "name FROM dialect_t ORDER BY id DESC", conn));
            Assert.True(FailsAsWritten("SELECT TOP 1 name FROM dialect_t ORDER BY id DESC"));
        }

        [Fact]
        public void ReservedIdentifiersAreQuoted()
        {
            // Exactly one affected row shows the bare lock was accepted and matched row a.
            Assert.Equal(1, Run("UPDATE dialect_t SET lock = 'True' WHERE name = 'a'"));
            Assert.Equal(1, Data.ExecuteScalar2("SELECT COUNT(*) FROM dialect_t WHERE dialect_t.lock = 'True'", conn));
            Assert.True(FailsAsWritten("UPDATE dialect_t SET lock = 'True' WHERE name = 'a'"));
            // the system column a form gets: ADD SYSTEM is MariaDB's own syntax
            Run("ALTER TABLE dialect_t ADD system VARCHAR(5)");
            Assert.True(FailsAsWritten("ALTER TABLE dialect_t ADD system VARCHAR(5)"));
        }

        [Fact]
        public void DboPrefixGoes()
        {
            Assert.Equal(2, Data.ExecuteScalar2("SELECT COUNT(*) FROM dbo.dialect_t", conn));
            Assert.True(FailsAsWritten("SELECT COUNT(*) FROM dbo.dialect_t"));
        }

        [Fact]
        public void DdlFormsAreMariaDbs()
        {
            // The raw attempts run before the DbCommand ones, so their failure comes from the
            // statement's form, not from the index already being gone or the column already
            // widened.
            Assert.True(FailsAsWritten("ALTER TABLE dialect_t ALTER COLUMN name VARCHAR(100)"));
            Assert.True(FailsAsWritten("DROP INDEX dialect_t.i_n"));
            Run("ALTER TABLE dialect_t ALTER COLUMN name VARCHAR(100)");
            Run("DROP INDEX dialect_t.i_n");
            // 100 confirms the column was widened, and 0 that the index was dropped.
            Assert.Equal(100, Data.ExecuteScalar2("SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'dialect_t' AND COLUMN_NAME = 'name'", conn));
            Assert.Equal(0, Data.ExecuteScalar2("SELECT COUNT(*) FROM INFORMATION_SCHEMA.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'dialect_t' AND INDEX_NAME = 'i_n'", conn));
        }

        [Fact]
        public void BooleansAreTrueFalseStrings()
        {
            DbCommand cmd = new DbCommand(conn);
            // With ids 1 and 2 the savers update the two existing rows, and the bools must land in
            // the VARCHAR column as the strings True and False.
            new DataSaver("dialect_t", 1, cmd, "flag", true).Execute();
            new DataSaver("dialect_t", 2, cmd, "flag", false).Execute();
            Assert.Equal(1, Data.ExecuteScalar2("SELECT id FROM dialect_t WHERE flag = 'True'", conn));
            Assert.Equal(2, Data.ExecuteScalar2("SELECT id FROM dialect_t WHERE flag = 'False'", conn));

            // As written, a bool parameter is stored as 1, which = 'True' does not find.
            using (var raw = new MySqlConnector.MySqlConnection(DatabaseLayerTests.ConnectionString))
            {
                raw.Open();
                var update = new MySqlConnector.MySqlCommand("UPDATE dialect_t SET flag = @flag WHERE id = 1", raw);
                update.Parameters.AddWithValue("@flag", true);
                update.ExecuteNonQuery();
            }
            // With no row matching, ExecuteScalar2 returns 0, the same result as in
            // ExecuteScalar2OnNoRowGivesZero.
            Assert.Equal(0, Data.ExecuteScalar2("SELECT id FROM dialect_t WHERE flag = 'True'", conn));
        }
    }
}
