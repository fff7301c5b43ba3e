/*
 * Pins the layout table that init_datatable builds: the names and order of its 24 columns, each
 * column's type, and the default that a new row holds in each.
 */
using System;
using System.Data;
using Xunit;
using zPublicLibrary;

namespace zPublicLibrary.Tests
{
    public class ReportLayoutTests
    {
        [Fact]
        public void NewRowHoldsEveryDefaultWithItsType()
        {
            DataTable dt = belviToReportLib.init_datatable();
            DataRow row = dt.NewRow();
            object[,] expected =
            {
                { "ReportID", "" }, { "ReportName", "" }, { "ReportType", 0 },
                { "Tags_ID", "" }, { "Tags_Name", "" }, { "Tags_Alias", "" }, { "Tags_Format", "" },
                { "Tags_Value", "" }, { "Tags_Event", "" }, { "TimeInterval", "3600" }, { "TimeStepType", 0 },
                { "MaxV", false }, { "MinV", false }, { "SubV", false }, { "SumV", false }, { "AvgV", false },
                { "TimeStart", "00" }, { "TimeLength", "8" }, { "TemplateFile", "" },
                { "StartRow", "1" }, { "StartCol", "1" }, { "RowHigh", "20" }, { "ColWidth", "30" }, { "CalcRow", "0" },
            };
            Assert.Equal(expected.GetLength(0), dt.Columns.Count);
            for (int i = 0; i < expected.GetLength(0); i++)
            {
                string name = (string)expected[i, 0];
                Assert.Equal(name, dt.Columns[i].ColumnName);
                // The expected value's own type serves as the column type, so "3600" requires
                // TimeInterval to be a string column and 0 requires ReportType to be an int
                // column.
                Assert.Equal(expected[i, 1].GetType(), dt.Columns[i].DataType);
                Assert.Equal(expected[i, 1], row[name]);
            }
        }
    }
}
