// Stand-in for the schedule-comparison application: writes the export-data file (first argument)
// from Name=value pairs; a Name that is no field of ExcelExportData is a report type.
#:project ../src/ExcelReportGenerator.csproj
#:property EnableUnsafeBinaryFormatterSerialization=true

using System.Runtime.Serialization.Formatters.Binary;
using ChangeInspector.Models;

var exportData = new ExcelExportData();
foreach (var pair in args[1..].Select(argument => argument.Split('=', 2)))
{
    var field = typeof(ExcelExportData).GetField(pair[0]);
    if (field == null)
    {
        exportData.ReportTypeAsString2FileWithDataTable[pair[0]] = pair[1];
    }
    else
    {
        field.SetValue(exportData, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair[1]) : Convert.ChangeType(pair[1], field.FieldType));
    }
}
using var stream = File.Create(args[0]);
new BinaryFormatter().Serialize(stream, exportData);
