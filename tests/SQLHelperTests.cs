/*
 * Runs SQLHelper against the SqlServer program over SQLite, started once for the class. Every test
 * shares that one database, so each test uses its own table names. The tests check what each call
 * gives on success, on a null or empty result and on failure, and how errString tracks failures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;
using zPublicLibrary;

namespace zPublicLibrary.Tests
{
    // errString is static: SQLHelper's tests stay in this one class, so they run one after another.
    public class SQLHelperTests
    {
        /// <summary>
        /// A static initializer runs once for the type, so one server serves every test in this
        /// class.
        /// </summary>
        private static readonly string conn = StartServer();

        // The SQL Server stand-in, on a free loopback port over a new SQLite file.
        private static string StartServer()
        {
            // Binding to port 0 lets the system pick a free loopback port. The listener is stopped
            // again so that the server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            new Thread(() => SqlServer.Program.Main(new[] { port.ToString(), file })) { IsBackground = true }.Start();
            // Polls every 50 ms until a connection succeeds and rethrows on the 101st failure, so
            // startup waits about five seconds at most.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    if (i == 100)
                        throw;
                    Thread.Sleep(50);
                }
            }
            // The port follows a comma in Data Source, which is SqlClient's host,port form. The
            // catalog, user and password are sent, but the server's Login never reads them.
            return "Data Source=127.0.0.1," + port + ";Initial Catalog=x;User ID=sa;Password=x";
        }

        [Fact]
        public void GetSingleResultGivesFirstCellNullOrDBNull()
        {
            SQLHelper.Update(conn, "create table single (id integer, name text)");
            SQLHelper.Update(conn, "insert into single values (7, null)");
            // Assert.Equal against boxed 1 passes only for an Int32, matching the server sending
            // counts that fit 32 bits as int.
            Assert.Equal(1, SQLHelper.GetSingleResult(conn, "select count(*) from single"));
            Assert.Equal(DBNull.Value, SQLHelper.GetSingleResult(conn, "select name from single"));
            // A row whose cell is null gives DBNull.Value, while a query that returns no rows
            // gives null.
            Assert.Null(SQLHelper.GetSingleResult(conn, "select id from single where id = 0"));
            Assert.Throws<SqlException>(() => SQLHelper.GetSingleResult(conn, "select * from nothere"));
        }

        [Fact]
        public void UpdateReturnsRowsChanged()
        {
            SQLHelper.Update(conn, "create table upd (id integer)");
            Assert.Equal(3, SQLHelper.Update(conn, "insert into upd values (1), (2), (3)"));
            Assert.Equal(2, SQLHelper.Update(conn, "update upd set id = id + 10 where id > 1"));
            Assert.Equal(0, SQLHelper.Update(conn, "create table upd2 (id integer)"));
        }

        [Fact]
        public void UpdateByTranCommitsAllOrRollsBackAll()
        {
            Assert.True(SQLHelper.UpdateByTran(conn, new List<string> { "create table tran (id integer primary key)", "insert into tran values (1)", "insert into tran values (2)" }));
            Assert.Equal(2, SQLHelper.GetSingleResult(conn, "select count(*) from tran"));

            // The third statement repeats key 2 and fails. The test expects an Exception carrying
            // the helper's fixed message prefix, with all three statements undone: still two rows,
            // and id 1 still present.
            Exception ex = Assert.Throws<Exception>(() => SQLHelper.UpdateByTran(conn, new List<string> { "insert into tran values (3)", "delete from tran where id = 1", "insert into tran values (2)" }));
            Assert.StartsWith("调用事务方法出错：", ex.Message);
            Assert.Equal(2, SQLHelper.GetSingleResult(conn, "select count(*) from tran"));
            Assert.Equal(1, SQLHelper.GetSingleResult(conn, "select count(*) from tran where id = 1"));
        }

        [Fact]
        public void GetReaderReadsRowsAndClosesItsConnectionWithTheReader()
        {
            SqlDataReader reader = SQLHelper.GetReader(conn, "select 'a' as name union all select 'b'");
            // The Connection property is read through reflection, public or not, because the test
            // never holds the connection that GetReader opened.
            SqlConnection readerConn = (SqlConnection)typeof(SqlDataReader).GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(reader);
            Assert.True(reader.Read());
            Assert.Equal("a", reader["name"]);
            Assert.True(reader.Read());
            Assert.False(reader.Read());
            // The connection stays open past the last row and closes only with the reader, so a
            // caller must close the reader to release it.
            Assert.Equal(ConnectionState.Open, readerConn.State);
            reader.Close();
            Assert.Equal(ConnectionState.Closed, readerConn.State);
        }

        [Fact]
        public void GetDataTableReportsFailureInErrStringUntilTheNextGoodCall()
        {
            SQLHelper.Update(conn, "create table tab (id integer, name text, at datetime, price real)");
            SQLHelper.Update(conn, "insert into tab values (1, 'x', '2024-01-02 03:04:05', 1.5)");
            DataTable dt = SQLHelper.GetDataTable(conn, "select * from tab");
            Assert.Equal("", SQLHelper.errString);
            // The test expects typed values (int, string, DateTime and double), not the text that
            // SQLite stores.
            Assert.Equal(new object[] { 1, "x", new DateTime(2024, 1, 2, 3, 4, 5), 1.5 }, dt.Rows[0].ItemArray);

            DataTable bad = SQLHelper.GetDataTable(conn, "select * from nothere");
            Assert.Contains("nothere", SQLHelper.errString);
            Assert.Empty(bad.Columns);

            SQLHelper.GetDataTable(conn, "select * from tab");
            Assert.Equal("", SQLHelper.errString);
        }

        [Fact]
        public void GetServerTimeIsTheServersClock()
        {
            // Server and test run on one machine, so a minute either side of DateTime.Now is
            // enough.
            Assert.InRange(SQLHelper.GetServerTime(conn), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }
}
