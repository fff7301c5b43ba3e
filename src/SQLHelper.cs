/*
 * Wraps SQL Server access over a connection string for scalar queries, non-query statements,
 * transactional batches, readers and table fills. Every method builds its own connection; all but
 * GetReader close it before returning, while GetReader hands the open connection to the returned
 * reader. Most methods pass failures on to the caller, but GetDataTable records the message in the
 * static errString and returns whatever was filled. GetServerTime reuses GetSingleResult.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using zPublicLibrary;
using System.Collections.Generic;

namespace zPublicLibrary
{
    public class SQLHelper
    {
        /// <summary>
        /// Message from the last failed GetDataTable call; only that method sets or clears it.
        /// </summary>
        public static string errString = "";
        /// <summary>
        /// 执行SQL语句返回第一行第一列的值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static Object GetSingleResult(string connString, string sql)
        {
            SqlConnection conn = new SqlConnection(connString);
            SqlCommand command = new SqlCommand(sql, conn);
            try
            {
                conn.Open();
                // ExecuteScalar gives the first column of the first row, or null when the query
                // returns no rows; finally still closes the connection after the value is taken.
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            { conn.Close(); }
        }
        /// <summary>
        /// 执行带事务处理的多条SQL语句，执行出错回滚事务并抛出异常
        /// </summary>
        /// <param name="sqlList"></param>
        /// <returns></returns>
        public static bool UpdateByTran(string connString, List<string> sqlList)
        {
            SqlConnection conn = new SqlConnection(connString);
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            try
            {
                conn.Open();
                // One transaction covers every statement in the list, so the batch either commits
                // as a whole or is rolled back as a whole; an empty list commits nothing and still
                // returns true.
                cmd.Transaction = conn.BeginTransaction();//开始事务
                foreach (String sql in sqlList)
                {
                    //执行的SQL脚本
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();//执行sql脚本中更新或添加的语句
                }
                cmd.Transaction.Commit();//提交事务
                return true;
            }
            catch (Exception ex)
            {
                // Transaction is null when Open or BeginTransaction failed, so there is nothing to
                // roll back; either way the caller gets a new Exception whose text prefixes the
                // original message.
                if (cmd.Transaction != null)
                {
                    cmd.Transaction.Rollback();// 事务回滚
                }
                throw new Exception("调用事务方法出错：" + ex.Message);
            }
            finally
            {
                if (cmd.Transaction != null)
                {
                    cmd.Transaction = null;// 清空事务
                }
                conn.Close();
            }
        }
        /// <summary>
        /// 执行增删改查语句
        /// </summary>
        /// <returns>影响行数</returns>
        public static int Update(string connString, string sql)
        {
            SqlConnection conn = new SqlConnection(connString);
            SqlCommand command = new SqlCommand(sql, conn);
            try
            {
                conn.Open();
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// 返回查询的数据至DataReader
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static SqlDataReader GetReader(string connString, string sql)
        {
            SqlConnection conn = new SqlConnection(connString);
            SqlCommand command = new SqlCommand(sql, conn);
            try
            {
                conn.Open();
                // CloseConnection ties the connection's lifetime to the reader: the caller must
                // close or dispose the reader to release the connection, since this method does
                // not.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
        }
        /// <summary>
        /// 返回查询的数据至DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataTable GetDataTable(string connString, string sql)
        {
            errString = "";
            SqlConnection conn = new SqlConnection(connString);
            SqlCommand command = new SqlCommand(sql, conn);
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            DataTable dt = new DataTable();
            try
            {
                conn.Open();
                // A failed Fill lands in the catch instead of propagating, so the caller gets an
                // empty or partly filled table and must check errString to tell a failure from no
                // rows.
                adapter.Fill(dt);
            }
            catch (Exception ex)
            {
                errString = ex.Message;
            }
            finally
            {
                conn.Close();
            }
            return dt;
        }
        /// <summary>
        /// 返回服务器当前时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetServerTime(string connString)
        {
            try
            {
                // getdate() is evaluated on the database server, so the result follows the server
                // clock rather than the local machine's.
                return Convert.ToDateTime(GetSingleResult(connString, "select getdate()"));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
