/*
 * Builds an Excel workbook from report tables and optional schedule data sets, then saves it to a
 * file. The constructor captures the title, paths and data sets. writeReportsToFile creates a
 * Summary sheet, then one sheet per report table, then one sheet per non-null data set, and
 * finally writes the file. WriteTable writes each table as a header row followed by data rows, and
 * stacks several tables on one sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ChangeInspector.Models;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace ChangeInspector;

public class ExcelExporter(string title, string baseFilePath, string revisedFilePath, DataSet dsActCode, DataSet dsOverview, DataSet dsRelations, DataSet dsProjectDetails, DataSet dsScheduleSettings)
{
    public void writeReportsToFile(Dictionary<string, DataTable> reportTypeAsString2DT, string fileMode, ExcelExportOptions options, bool shouldConvertHours, string pathToSaveReport)
    {
        // Any mode other than "xls" produces an xlsx workbook.
        IWorkbook workbook = fileMode == "xls" ? new HSSFWorkbook() : new XSSFWorkbook();
        var summary = workbook.CreateSheet("Summary");
        var summaryValues = new[] { "Title", title, "Base schedule", baseFilePath, "Revised schedule", revisedFilePath };
        for (var i = 0; i < summaryValues.Length; i++)
        {
            // Label/value pairs go two per row: i=3 lands in row 1, column 1, beside its label
            // "Base schedule".
            CellUtil.CreateCell(CellUtil.GetRow(i / 2, summary), i % 2, summaryValues[i]);
        }
        var settings = dsScheduleSettings?.Tables.Cast<DataTable>().FirstOrDefault();
        // A value of 0 turns off hours-to-days conversion in WriteTable. Without a settings table,
        // rows or a HoursPerDay column, 8 hours per day is used.
        var hoursPerDay = !shouldConvertHours ? 0 : settings?.Rows.Count > 0 && settings.Columns.Contains("HoursPerDay") ? Convert.ToDouble(settings.Rows[0]["HoursPerDay"]) : 8;
        foreach (var (reportType, table) in reportTypeAsString2DT)
        {
            var sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(reportType));
            WriteTable(sheet, table, hoursPerDay);
            if (options.HasFlag(ExcelExportOptions.FreezeHeader))
            {
                sheet.CreateFreezePane(0, 1);
            }
            if (options.HasFlag(ExcelExportOptions.AutoFilter))
            {
                // The filter spans only the header row, across every column of the table.
                sheet.SetAutoFilter(new CellRangeAddress(0, 0, 0, table.Columns.Count - 1));
            }
        }
        // Data-set sheets appear in this fixed order. Every table in a set goes on the same sheet,
        // with no hours conversion.
        var dataSets = new[] { ("Project details", dsProjectDetails), ("Schedule overview", dsOverview), ("Schedule settings", dsScheduleSettings), ("Activity codes", dsActCode), ("Relations", dsRelations) };
        foreach (var (sheetName, dataSet) in dataSets.Where(pair => pair.Item2 != null))
        {
            var sheet = workbook.CreateSheet(sheetName);
            foreach (DataTable table in dataSet.Tables)
            {
                WriteTable(sheet, table, 0);
            }
        }
        using var stream = File.Create(pathToSaveReport);
        workbook.Write(stream);
    }

    private static void WriteTable(ISheet sheet, DataTable table, double hoursPerDay)
    {
        // The first table starts at row 0. Later tables leave one blank row: a table ending at row
        // 3 puts the next header at row 5.
        var rowIndex = sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 2;
        foreach (DataColumn column in table.Columns)
        {
            // The SByte through Decimal range covers all integer types, Single, Double and
            // Decimal. Boolean, DateTime and String fall outside it.
            var isNumeric = Type.GetTypeCode(column.DataType) is >= TypeCode.SByte and <= TypeCode.Decimal;
            var inDays = isNumeric && hoursPerDay > 0 && column.ColumnName.EndsWith("Hours");
            // Dropping the five-character suffix turns "RemainingHours" into "RemainingDays".
            CellUtil.CreateCell(CellUtil.GetRow(rowIndex, sheet), column.Ordinal, inDays ? column.ColumnName[..^5] + "Days" : column.ColumnName);
            for (var i = 0; i < table.Rows.Count; i++)
            {
                var value = table.Rows[i][column];
                var cell = CellUtil.GetCell(CellUtil.GetRow(rowIndex + 1 + i, sheet), column.Ordinal);
                if (isNumeric && value is not DBNull)
                {
                    // For example, 32 hours at 8 hours per day is written as 4.
                    cell.SetCellValue(Convert.ToDouble(value) / (inDays ? hoursPerDay : 1));
                }
                else
                {
                    // A DBNull value becomes a null string, which leaves the cell blank. Other
                    // non-numeric values are written as their text.
                    cell.SetCellValue(value is DBNull ? null : value.ToString());
                }
            }
        }
    }
}
