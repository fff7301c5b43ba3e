/*
 * Runs a SQL query through an OLE DB provider and hands back the rows, either as a DataSet or as
 * the first DataTable of one. Each call opens its own connection from the given string and closes
 * it in finally. Neither method throws when the query fails: the exception message goes into the
 * shared static errString instead, and each call clears it first, so callers check it right after
 * the call.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace zPublicLibrary
{
    public class OLEDBHelper
    {
        /// <summary>
        /// Holds the message of the last failed call in this class, or an empty string after a call
        /// that succeeded.
        /// </summary>
        public static string errString = "";
        /// <summary>
        /// 返回DataSet
        /// </summary>
        /// <param name="connString">连接设置</param>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public static DataSet GetDataSet(string connString, string sql)
        {
            errString = "";
            DataSet ds = new DataSet();
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            OleDbConnection conn = new OleDbConnection(connString);
            try
            {
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
            }
            catch (Exception ee)
            {
                errString = ee.Message;
            }
            finally
            {
                conn.Close();
            }

            return ds;
        }
        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <param name="connString">连接设置</param>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public static DataTable GetDataTable(string connString, string sql)
        {
            errString = "";
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            OleDbConnection conn = new OleDbConnection(connString);
            try
            {
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                // If the query yields no result set, Tables[0] throws, the catch records the
                // message, and the empty table created above is returned.
                dt = ds.Tables[0];
            }
            catch (Exception ee)
            {
                errString = ee.Message;
            }
            finally
            {
                conn.Close();
            }

            return dt;
        }
    }
}
