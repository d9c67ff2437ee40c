using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using JaltaLix;
using SelnoFen;
using Xunit;

namespace SynoRo.Tests
{
    public class DataAccessTests
    {
        /// <summary>
        /// Each test gets a new database file with a KV table; the path is handed back for
        /// reopening.
        /// </summary>
        static DataAccess NewDb(out string path)
        {
            path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db3");
            var dAcc = Phone.Open(path);
            Assert.True(dAcc.ExecuteQuery("CREATE TABLE KV (KEYID TEXT PRIMARY KEY, KEYVAL TEXT, ACDATE DATE)", out string eStr), eStr);
            return dAcc;
        }

        [Fact]
        public void WritesInsertsUpdatesAndDeletesOfADataTable()
        {
            var dAcc = NewDb(out _);
            Assert.True(dAcc.GetDataTable("SELECT * FROM KV", out DataTable t, out string eStr), eStr);
            t.Rows.Add("A", "1", new System.DateTime(2026, 12, 1));
            t.Rows.Add("B", "2", new System.DateTime(2026, 12, 2));
            Assert.True(dAcc.WriteToDatabase(t, "KV", "KEYID", out eStr), eStr);

            Assert.True(dAcc.GetDataTable("SELECT * FROM KV ORDER BY KEYID", out t, out eStr), eStr);
            t.Rows[0]["KEYVAL"] = "one";
            // Delete only marks the row, and the next write removes B from the table.
            t.Rows[1].Delete();
            Assert.True(dAcc.WriteToDatabase(t, "KV", "KEYID", out eStr), eStr);

            // DATE() compares only the day of the stored ACDATE.
            Assert.True(dAcc.GetDataTable("SELECT KEYID, KEYVAL FROM KV WHERE DATE(ACDATE) = '2026-12-01'", out t, out eStr), eStr);
            Assert.Equal("A:one", string.Join(",", t.Rows.Cast<DataRow>().Select(r => r["KEYID"] + ":" + r["KEYVAL"])));

            // the adapter overload leaves the table's view showing its rows
            t.Rows.Add("C", "3");
            Assert.True(dAcc.WriteToDatabase(t, out eStr), eStr);
            // The view holds A, read back above, and C, just added.
            Assert.Equal(2, t.DefaultView.Count);
        }

        [Fact]
        public void CommitsAndRollsBackTransactions()
        {
            var dAcc = NewDb(out string path);
            string eStr = "";
            Assert.True(dAcc.BeginTrans(out eStr), eStr);
            dAcc.ExecuteQuery("INSERT INTO KV (KEYID) VALUES ('KEPT')", out eStr);
            Assert.True(dAcc.CommitTrans(ref eStr), eStr);
            Assert.True(dAcc.BeginTrans(out eStr), eStr);
            dAcc.ExecuteQuery("INSERT INTO KV (KEYID) VALUES ('LOST')", out eStr);
            Assert.True(dAcc.RollbackTrans(out eStr), eStr);

            // a connection closed inside a transaction drops it
            Assert.True(dAcc.BeginTrans(out eStr), eStr);
            // This row is never committed.
            dAcc.ExecuteQuery("INSERT INTO KV (KEYID) VALUES ('CLOSED')", out eStr);
            Assert.True(dAcc.CloseConnection(out eStr), eStr);
            Assert.True(dAcc.OpenConnection("Data Source=" + path, out eStr), eStr);
            Assert.True(dAcc.BeginTrans(out eStr), eStr);
            // A new begin and commit succeed after reopening, so no transaction was left open.
            Assert.True(dAcc.CommitTrans(ref eStr), eStr);

            // a second open is refused and keeps the first connection
            Assert.False(dAcc.OpenConnection("Data Source=" + path, out eStr));
            dAcc.GetDataTable("SELECT KEYID FROM KV", out DataTable t, out eStr);
            // Only KEPT remains: LOST was rolled back and CLOSED was dropped with the connection.
            Assert.Equal(new[] { "KEPT" }, t.Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }

        [Fact]
        public void ReportsBadSqlInItsErrorString()
        {
            var dAcc = NewDb(out _);
            Assert.False(dAcc.GetDataTable("SELECT * FROM NOSUCHTABLE", out _, out string eStr));
            // The error string carries the database's message, which names the table.
            Assert.Contains("NOSUCHTABLE", eStr);
        }
    }

    public class StructureCheckingTests
    {
        [Fact]
        public void CreatesTheTablesThenAddsAMissingColumnAndLeavesTheRest()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db3");
            using var cnn = new SQLiteConnection("Data Source=" + path);
            cnn.Open();
            var structure = DbStructure.GetStructure();
            foreach (TableDefinition t in structure)
                Assert.True(StructureChecking.CheckStructure(t, cnn, out string eStr), eStr);
            // The structure makes 21 tables; StartTests expects the same count from a real start.
            Assert.Equal(21, cnn.GetSchema("TABLES").Rows.Count);

            // KEYVALPAIR is rebuilt without KEYVAL and holds one row, K.
            new SQLiteCommand("DROP TABLE KEYVALPAIR; CREATE TABLE KEYVALPAIR (KEYID TEXT PRIMARY KEY); INSERT INTO KEYVALPAIR VALUES ('K')", cnn).ExecuteNonQuery();
            // SETUP's column count is taken before the second check, to show that a complete table
            // is left alone.
            int setupColumns = cnn.GetSchema("COLUMNS", new[] { null, null, "SETUP" }).Rows.Count;
            foreach (TableDefinition t in structure)
                Assert.True(StructureChecking.CheckStructure(t, cnn, out string eStr), eStr);

            var kv = cnn.GetSchema("COLUMNS", new[] { null, null, "KEYVALPAIR" }).Rows.Cast<DataRow>().Select(r => (string)r["COLUMN_NAME"]).ToList();
            Assert.Contains("KEYVAL", kv);
            // K survives, so the column was added to the existing table, not made by recreating
            // the table.
            Assert.Equal("K", new SQLiteCommand("SELECT KEYID FROM KEYVALPAIR", cnn).ExecuteScalar());
            Assert.Equal(setupColumns, cnn.GetSchema("COLUMNS", new[] { null, null, "SETUP" }).Rows.Count);
        }
    }
}
