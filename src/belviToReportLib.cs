/*
 * Builds an empty DataTable that defines the column layout for report settings: text identity
 * columns, a set of Tags_ text columns, time settings, five Boolean flags, a time window, a
 * template file and layout values. Each column gets a DefaultValue, so rows created from this
 * table through NewRow start with those values in any column the caller leaves unset.
 */
using System;
using System.Data;
using System.Windows.Forms;

using zPublicLibrary;

namespace zPublicLibrary
{
    public class belviToReportLib
    {
        /// <summary>
        /// 初始化DATATABLE结构
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable init_datatable()
        { 
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("ReportID", System.Type.GetType("System.String"));
            dt.Columns["ReportID"].DefaultValue = "";
            dt.Columns.Add("ReportName", System.Type.GetType("System.String"));
            dt.Columns["ReportName"].DefaultValue = "";

            dt.Columns.Add("ReportType", System.Type.GetType("System.Int32"));
            dt.Columns["ReportType"].DefaultValue = 0;

            dt.Columns.Add("Tags_ID", System.Type.GetType("System.String"));
            dt.Columns["Tags_ID"].DefaultValue = "";
            dt.Columns.Add("Tags_Name", System.Type.GetType("System.String"));
            dt.Columns["Tags_Name"].DefaultValue = "";
            dt.Columns.Add("Tags_Alias", System.Type.GetType("System.String"));
            dt.Columns["Tags_Alias"].DefaultValue = "";
            dt.Columns.Add("Tags_Format", System.Type.GetType("System.String"));
            dt.Columns["Tags_Format"].DefaultValue = "";
            dt.Columns.Add("Tags_Value", System.Type.GetType("System.String"));
            dt.Columns["Tags_Value"].DefaultValue = "";
            dt.Columns.Add("Tags_Event", System.Type.GetType("System.String"));
            dt.Columns["Tags_Event"].DefaultValue = "";

            // TimeInterval is a String column despite its numeric default "3600", so code reading
            // it has to parse the text; TimeStepType beside it is a real Int32 defaulting to 0.
            dt.Columns.Add("TimeInterval", System.Type.GetType("System.String"));
            dt.Columns["TimeInterval"].DefaultValue = "3600";
            dt.Columns.Add("TimeStepType", System.Type.GetType("System.Int32"));
            dt.Columns["TimeStepType"].DefaultValue = 0;

            // The five Boolean columns that follow all default to false, so a new row starts with
            // every one of these flags off.
            dt.Columns.Add("MaxV", System.Type.GetType("System.Boolean"));
            dt.Columns["MaxV"].DefaultValue = false;
            dt.Columns.Add("MinV", System.Type.GetType("System.Boolean"));
            dt.Columns["MinV"].DefaultValue = false;
            dt.Columns.Add("SubV", System.Type.GetType("System.Boolean"));
            dt.Columns["SubV"].DefaultValue = false;
            dt.Columns.Add("SumV", System.Type.GetType("System.Boolean"));
            dt.Columns["SumV"].DefaultValue = false;
            dt.Columns.Add("AvgV", System.Type.GetType("System.Boolean"));
            dt.Columns["AvgV"].DefaultValue = false;

            dt.Columns.Add("TimeStart", System.Type.GetType("System.String"));
            // TimeStart and TimeLength are also text; the leading zero in "00" is kept only
            // because the column is a string.
            dt.Columns["TimeStart"].DefaultValue = "00";
            dt.Columns.Add("TimeLength", System.Type.GetType("System.String"));
            dt.Columns["TimeLength"].DefaultValue = "8";

            dt.Columns.Add("TemplateFile", System.Type.GetType("System.String"));
            dt.Columns["TemplateFile"].DefaultValue = "";

            // The layout columns from StartRow to CalcRow are all String columns with numeric text
            // defaults of "1", "1", "20", "30" and "0", so each must be converted before
            // arithmetic.
            dt.Columns.Add("StartRow", System.Type.GetType("System.String"));
            dt.Columns["StartRow"].DefaultValue = "1";
            dt.Columns.Add("StartCol", System.Type.GetType("System.String"));
            dt.Columns["StartCol"].DefaultValue = "1";
            dt.Columns.Add("RowHigh", System.Type.GetType("System.String"));
            dt.Columns["RowHigh"].DefaultValue = "20";
            dt.Columns.Add("ColWidth", System.Type.GetType("System.String"));
            dt.Columns["ColWidth"].DefaultValue = "30";
            dt.Columns.Add("CalcRow", System.Type.GetType("System.String"));
            dt.Columns["CalcRow"].DefaultValue = "0";
            // The table is returned with its columns only and no rows; the caller adds rows to it.
            return dt;
        }
    }
}
