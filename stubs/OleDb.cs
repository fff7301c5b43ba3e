// Stand-in for the OLE DB provider, which these machines lack (Mono's System.Data.OleDb is not
// implemented). It has only the members that OLEDBHelper calls and hands the real work to SQLite
// through Mono.Data.Sqlite: the connection string's "Data Source" names the SQLite file.
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection
    {
        internal SqliteConnection sqlite;

        public OleDbConnection(string connString)
        {
            sqlite = new SqliteConnection(connString);
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    internal class OleDbCommand
    {
        public OleDbConnection Connection;
        public CommandType CommandType;
        public string CommandText;
    }

    internal class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;

        public int Fill(DataSet ds)
        {
            SqliteCommand cmd = new SqliteCommand(SelectCommand.CommandText, SelectCommand.Connection.sqlite);
            cmd.CommandType = SelectCommand.CommandType;
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
            {
                return adapter.Fill(ds);
            }
        }
    }
}
