/*
 * Checks OLEDBHelper against a new database file for each test instance, named from a new Guid in
 * the temp folder, so no two tests share tables. One test expects a batch of statements to give a
 * DataSet with no tables, and a select to give the same rows through GetDataSet and GetDataTable.
 * The other expects a failure to be held in errString with an empty table returned, and the next
 * good call to clear errString.
 */
using System;
using System.Data;
using System.IO;
using Xunit;
using zPublicLibrary;

namespace zPublicLibrary.Tests
{
    public class OLEDBHelperTests
    {
        private readonly string conn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        [Fact]
        public void StatementsRunAndSelectGivesTheRows()
        {
            DataSet created = OLEDBHelper.GetDataSet(conn, "create table tag (id integer, name text); insert into tag values (1, 'a'); insert into tag values (2, 'b')");
            Assert.Equal("", OLEDBHelper.errString);
            Assert.Empty(created.Tables);

            DataTable fromSet = OLEDBHelper.GetDataSet(conn, "select id, name from tag order by id").Tables[0];
            DataTable dt = OLEDBHelper.GetDataTable(conn, "select id, name from tag order by id");
            Assert.Equal("", OLEDBHelper.errString);
            foreach (DataTable t in new[] { fromSet, dt })
            {
                Assert.Equal("id", t.Columns[0].ColumnName);
                Assert.Equal("name", t.Columns[1].ColumnName);
                Assert.Equal(2, t.Rows.Count);
                Assert.Equal("b", t.Rows[1]["name"]);
            }
        }

        [Fact]
        public void FailuresAreReportedInErrStringAndClearedByTheNextCall()
        {
            DataTable missing = OLEDBHelper.GetDataTable(conn, "select * from nothere");
            Assert.Contains("nothere", OLEDBHelper.errString);
            Assert.Empty(missing.Columns);

            // A statement that yields no rows still sets errString through GetDataTable, yet the
            // table is created, as the count that follows shows.
            OLEDBHelper.GetDataTable(conn, "create table t (x integer)");
            Assert.NotEqual("", OLEDBHelper.errString);

            Assert.Single(OLEDBHelper.GetDataTable(conn, "select count(*) from t").Rows);
            Assert.Equal("", OLEDBHelper.errString);
        }
    }
}
