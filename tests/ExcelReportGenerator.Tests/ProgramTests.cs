/*
 * Runs the generator's entry point in-process and checks its exit code. Input is either raw
 * arguments or an ExcelExportData serialized to a temporary file with BinaryFormatter. One test
 * reads the saved workbook back in both formats. The other triggers each failure code in turn.
 * Expected cell values come from the files named by relative paths such as activities.xml.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ChangeInspector.Models;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ExcelReportGenerator.Tests;

public class ProgramTests
{
    /// <summary>
    /// Reflection invokes the entry point of the assembly that defines ExitCode, and its return
    /// value is cast to ExitCode.
    /// </summary>
    private static ExitCode Run(params string[] args) => (ExitCode)typeof(ExitCode).Assembly.EntryPoint.Invoke(null, [args]);

    private static ExitCode Run(ExcelExportData exportData)
    {
        var path = Path.GetTempFileName();
        using (var stream = File.Create(path))
        {
            new BinaryFormatter().Serialize(stream, exportData);
        }
        return Run(path);
    }

    [Theory]
    [InlineData(ExcelFileMode.Xlsx)]
    [InlineData(ExcelFileMode.Xls)]
    public void WritesReportWorkbook(ExcelFileMode fileMode)
    {
        var exportData = new ExcelExportData { RevisedFilePath = "revised.xer", FileMode = fileMode, ShouldConvertHours = true, ScheduleSettingsPath = "settings.xml", PathToSaveReport = Path.GetTempFileName(), ReportTypeAsString2FileWithDataTable = { ["Activities"] = "activities.xml" } };

        Assert.Equal(ExitCode.Success, Run(exportData));
        using var workbook = WorkbookFactory.Create(exportData.PathToSaveReport);
        ICell Cell(string sheet, int row, int column) => workbook.GetSheet(sheet).GetRow(row).GetCell(column);
        Assert.Equal(fileMode == ExcelFileMode.Xls, workbook is HSSFWorkbook);
        Assert.Equal("revised.xer", Cell("Summary", 2, 1).StringCellValue);
        // The header reads Days because ShouldConvertHours is set.
        Assert.Equal("RemainingDays", Cell("Activities", 0, 1).StringCellValue);
        // The source hours divided by HoursPerDay give 4.
        Assert.Equal(4.0, Cell("Activities", 1, 1).NumericCellValue);
        // A null source value leaves a blank cell.
        Assert.Equal(CellType.Blank, Cell("Activities", 3, 1).CellType);
        // Data-set sheets get no conversion, and this value is stored as text.
        Assert.Equal("10", Cell("Schedule settings", 1, 0).StringCellValue);
    }

    [Fact]
    public void ReturnsExitCodeOfEachError()
    {
        var exportData = new ExcelExportData { ReportTypeAsString2FileWithDataTable = { ["Activities"] = "missing.xml" } };

        Assert.Equal(ExitCode.NotEnoughArguments, Run());
        Assert.Equal(ExitCode.FileDoesntExist, Run("missing.bin"));
        // The file exists but is not a serialized payload.
        Assert.Equal(ExitCode.CouldNotDeserializeData, Run("settings.xml"));
        // Deserialization succeeds, but the report's data file is missing.
        Assert.Equal(ExitCode.CouldNotCreateReport, Run(exportData));
    }
}
