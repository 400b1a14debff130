/*
 * Serializable input for the report generator. It holds the source and output paths, the file
 * format, export options, and a map from report type to its data-table file.
 */
using System;
using System.Collections.Generic;

namespace ChangeInspector.Models;

public enum ExcelFileMode { Xlsx, Xls }

[Flags]
public enum ExcelExportOptions { None = 0, FreezeHeader = 1, AutoFilter = 2 }

[Serializable]
public class ExcelExportData
{
    public Dictionary<string, string> ReportTypeAsString2FileWithDataTable = new();
    public string Title, BaseFilePath, RevisedFilePath, PathToSaveReport, ActivityCodesPath, ScheduleOverviewPath, RelationsPath, ProjectDetailsPath, ScheduleSettingsPath;
    public ExcelFileMode FileMode;
    public ExcelExportOptions Options;
    public bool ShouldConvertHours;
}
