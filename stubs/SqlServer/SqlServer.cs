// Stand-in for Microsoft SQL Server, which these machines can't have. It listens on 127.0.0.1,
// answers just the TDS that SQLHelper's calls send through SqlClient, and hands every SQL batch
// to SQLite through Mono.Data.Sqlite, with getdate() giving this machine's current time.
// Usage: mono SqlServer.exe <port> <sqlite-file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// In this stub getdate() returns this machine's local time as text in Format, whereas SQL
    /// Server returns a datetime value; Kind turns the text back into datetime only in a column
    /// with no declared type.
    /// </summary>
    [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetDate : SqliteFunction
    {
        public const string Format = "yyyy-MM-dd HH:mm:ss.fff";

        public override object Invoke(object[] args)
        {
            return DateTime.Now.ToString(Format);
        }
    }

    public class Program
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly byte[] Descriptor = { 1, 0, 0, 0, 0, 0, 0, 0 };

        public static void Main(string[] args)
        {
            SqliteFunction.RegisterFunction(typeof(GetDate));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, args[1])) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, string file)
        {
            try
            {
                using (client)
                using (SqliteConnection db = new SqliteConnection("Data Source=" + file))
                {
                    db.Open();
                    Stream stream = client.GetStream();
                    int type;
                    byte[] request;
                    while ((request = Read(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        try
                        {
                            if (type == 0x12)
                                w.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                            else if (type == 0x10)
                                Login(w);
                            else if (type == 0x01)
                                Batch(w, db, Encoding.Unicode.GetString(request, BitConverter.ToInt32(request, 0), request.Length - BitConverter.ToInt32(request, 0)));
                            else if (type == 0x0E)
                                Transaction(w, db, BitConverter.ToUInt16(request, BitConverter.ToInt32(request, 0)));
                            else if (type == 0x06)
                                Done(w, 0x20, 0);
                        }
                        catch (Exception ex)
                        {
                            Error(w, ex.Message);
                            Done(w, 0x02, 0);
                        }
                        Send(stream, reply.ToArray());
                    }
                }
            }
            catch (Exception)
            { }
        }

        // One whole request: the data of its packets up to the one whose status has bit 0x01.
        static byte[] Read(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!Fill(stream, header))
                    return null;
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(stream, data))
                    return null;
                message.Write(data, 0, data.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool Fill(Stream stream, byte[] buffer)
        {
            for (int n = 0, got; n < buffer.Length; n += got)
            {
                if ((got = stream.Read(buffer, n, buffer.Length - n)) == 0)
                    return false;
            }
            return true;
        }

        static void Send(Stream stream, byte[] data)
        {
            int at = 0;
            for (byte id = 1; ; id++)
            {
                int size = Math.Min(4096 - 8, data.Length - at);
                bool last = at + size == data.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = id;
                Array.Copy(data, at, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                at += size;
                if (last)
                    return;
            }
        }

        /// <summary>
        /// Every login is accepted without reading the user name or password it carries, whereas
        /// SQL Server rejects a bad login.
        /// </summary>
        static void Login(BinaryWriter w)
        {
            byte[] name = Encoding.Unicode.GetBytes("SQLite");
            w.Write((byte)0xAD);
            w.Write((short)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 1, 0, 0, 0 });
            EnvChange(w, 7, Collation, new byte[0]);
            Done(w, 0, 0);
        }

        /// <summary>
        /// Only request types 5 and 7 are told apart here, and every other transaction request
        /// rolls back, whereas SQL Server also handles other requests such as save points.
        /// </summary>
        static void Transaction(BinaryWriter w, SqliteConnection db, int request)
        {
            using (SqliteCommand cmd = new SqliteCommand(request == 5 ? "begin" : request == 7 ? "commit" : "rollback", db))
                cmd.ExecuteNonQuery();
            if (request == 5)
                EnvChange(w, 8, Descriptor, new byte[0]);
            else
                EnvChange(w, (byte)(request == 7 ? 9 : 10), new byte[0], Descriptor);
            Done(w, 0, 0);
        }

        // Each statement that gives columns becomes a result set; the last DONE counts the rows
        // that insert, update and delete changed.
        static void Batch(BinaryWriter w, SqliteConnection db, string sql)
        {
            // The batch text goes to SQLite unchanged, so T-SQL that SQLite lacks fails here, and
            // the closing row count is the total_changes difference over the whole batch rather
            // than a count for each statement.
            long before = Changes(db);
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0)
                        continue;
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    char[] kinds = new char[reader.FieldCount];
                    w.Write((byte)0x81);
                    w.Write((short)kinds.Length);
                    for (int i = 0; i < kinds.Length; i++)
                    {
                        // Column types come from the values, not from the declared type as in SQL
                        // Server; an integer column goes out as int when every value fits in 32
                        // bits and as bigint otherwise.
                        kinds[i] = Kind(rows, i, reader.GetDataTypeName(i) == "");
                        w.Write(0);
                        w.Write((short)0x0001);
                        if (kinds[i] == 'i' || kinds[i] == 'l')
                            w.Write(new byte[] { 0x26, (byte)(kinds[i] == 'i' ? 4 : 8) });
                        else if (kinds[i] == 'f')
                            w.Write(new byte[] { 0x6D, 8 });
                        else if (kinds[i] == 'd')
                            w.Write(new byte[] { 0x6F, 8 });
                        else
                        {
                            w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                            w.Write(Collation);
                        }
                        string name = reader.GetName(i);
                        name = name.Length > 128 ? name.Substring(0, 128) : name;
                        w.Write((byte)name.Length);
                        w.Write(Encoding.Unicode.GetBytes(name));
                    }
                    foreach (object[] row in rows)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < kinds.Length; i++)
                            Value(w, kinds[i], row[i]);
                    }
                    Done(w, 0x11, rows.Count);
                } while (reader.NextResult());
            }
            Done(w, 0x10, Changes(db) - before);
        }

        static long Changes(SqliteConnection db)
        {
            using (SqliteCommand cmd = new SqliteCommand("select total_changes()", db))
                return Convert.ToInt64(cmd.ExecuteScalar());
        }

        // The column's type follows its first value: 'i' int, 'l' bigint, 'f' float, 'd' datetime
        // (also getdate()'s text in a column that has no declared type), 's' nvarchar.
        static char Kind(List<object[]> rows, int i, bool undeclared)
        {
            object first = null;
            bool fits = true;
            foreach (object[] row in rows)
            {
                if (row[i] is DBNull)
                    continue;
                first = first ?? row[i];
                if (row[i] is long && ((long)row[i] < int.MinValue || (long)row[i] > int.MaxValue))
                    fits = false;
            }
            DateTime date;
            if (first is DateTime || undeclared && first is string && DateTime.TryParseExact((string)first, GetDate.Format, null, 0, out date))
                return 'd';
            if (first is long || first is int || first is short || first is byte || first is bool)
                return fits ? 'i' : 'l';
            if (first is double || first is float || first is decimal)
                return 'f';
            return 's';
        }

        static void Value(BinaryWriter w, char kind, object value)
        {
            if (kind == 's')
            {
                if (value is DBNull)
                {
                    w.Write(-1L);
                    return;
                }
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                w.Write((long)text.Length);
                if (text.Length > 0)
                {
                    w.Write(text.Length);
                    w.Write(text);
                }
                w.Write(0);
            }
            else if (value is DBNull)
                w.Write((byte)0);
            else if (kind == 'i')
            {
                w.Write((byte)4);
                w.Write(Convert.ToInt32(value));
            }
            else if (kind == 'l')
            {
                w.Write((byte)8);
                w.Write(Convert.ToInt64(value));
            }
            else if (kind == 'f')
            {
                w.Write((byte)8);
                w.Write(Convert.ToDouble(value));
            }
            else
            {
                DateTime time = Convert.ToDateTime(value);
                w.Write((byte)8);
                w.Write((time - new DateTime(1900, 1, 1)).Days);
                w.Write((int)(time.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond));
            }
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((short)(1 + 1 + newValue.Length + 1 + oldValue.Length));
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        }

        static void Done(BinaryWriter w, int status, long count)
        {
            w.Write((byte)0xFD);
            w.Write((short)status);
            w.Write((short)0);
            w.Write(count);
        }

        /// <summary>
        /// Every failure carries the same fixed error number, state and severity; SQL Server gives
        /// a number for each kind of error. Only the message varies, and it is SQLite's.
        /// </summary>
        static void Error(BinaryWriter w, string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            w.Write((byte)0xAA);
            w.Write((short)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((short)(text.Length / 2));
            w.Write(text);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(0);
        }
    }
}
