/*
 * Calls the library's public jobs once each and prints what they give: the report layout's default
 * row first, then SQLHelper with the SQL Server connection string in args[0], then OLEDBHelper
 * with the OLE DB connection string in args[1]. The order of the SQL steps matters, since the
 * first call creates and fills the tags table that the later calls change and read. Each helper
 * ends with a query on a missing table to show what errString then holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using zPublicLibrary;

namespace Example
{
    /// <summary>
    /// Calls each public job once, as a caller would.
    /// Usage: mono Example.exe "SQL Server connection string" "OLE DB connection string"
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            DataTable layout = belviToReportLib.init_datatable();
            // NewRow gives a row that is not added to the table but already holds each column's
            // default, so printing it shows the layout's defaults.
            DataRow defaults = layout.NewRow();
            foreach (DataColumn col in layout.Columns)
                Console.WriteLine("init_datatable: " + col.ColumnName + " = " + defaults[col]);

            string sql = args[0];
            Console.WriteLine("UpdateByTran: " + SQLHelper.UpdateByTran(sql, new List<string> { "create table tags (id integer, name text)", "insert into tags values (1, 'flow')", "insert into tags values (2, 'level')", "insert into tags values (3, 'temp')" }));
            // With ids 1 to 3 inserted, ids 2 and 3 match the where clause, so this prints 2 rows
            // changed.
            Console.WriteLine("Update: " + SQLHelper.Update(sql, "update tags set name = upper(name) where id > 1") + " rows changed");
            Console.WriteLine("GetSingleResult: " + SQLHelper.GetSingleResult(sql, "select count(*) from tags"));
            Print("GetDataTable", SQLHelper.GetDataTable(sql, "select * from tags"));
            // The using block disposes the reader; the tests expect that closing it also closes
            // the connection GetReader opened.
            using (SqlDataReader reader = SQLHelper.GetReader(sql, "select id, name from tags"))
            {
                while (reader.Read())
                    Console.WriteLine("GetReader: " + reader["id"] + " " + reader["name"]);
            }
            Console.WriteLine("GetServerTime: " + SQLHelper.GetServerTime(sql));
            SQLHelper.GetDataTable(sql, "select * from nothere");
            Console.WriteLine("GetDataTable errString: " + SQLHelper.errString);

            string oledb = args[1];
            // Several statements in one string run in one call; the DataSet is ignored and only
            // errString is printed, which the tests expect to be empty.
            OLEDBHelper.GetDataSet(oledb, "create table tags (id integer, name text); insert into tags values (1, 'flow'); insert into tags values (2, 'level')");
            Console.WriteLine("OLEDBHelper.GetDataSet errString: \"" + OLEDBHelper.errString + "\"");
            Print("OLEDBHelper.GetDataTable", OLEDBHelper.GetDataTable(oledb, "select * from tags"));
            OLEDBHelper.GetDataTable(oledb, "select * from nothere");
            Console.WriteLine("OLEDBHelper errString: " + OLEDBHelper.errString);
        }

        static void Print(string job, DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
                Console.WriteLine(job + ": " + string.Join(" ", row.ItemArray));
        }
    }
}
