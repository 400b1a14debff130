/*
 * Reads a binary-serialized ExcelExportData object from the file named by the first command-line
 * argument, loads the XML files it points to into DataTables and DataSets, and passes them to
 * ExcelExporter to write the report. Main checks the argument and the file, then deserializes,
 * then calls CreateReport. Each failing stage returns its own ExitCode value as the process exit
 * code. A domain-wide handler, registered first, logs exceptions that escape every try block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ChangeInspector;
using ChangeInspector.Models;
using ChangeInspector.Utils;
using log4net;
using ExcelExporter = ChangeInspector.ExcelExporter;

namespace ExcelReportGenerator
{
    class Program
    {
        /// <summary>
        /// Used by Main and CreateReport; the unhandled-exception handler logs through
        /// StaticUtils.Logger instead.
        /// </summary>
        private static ILogger LOG = new Log4NetLogger(LogManager.GetLogger(typeof(Program)));

        static int Main(string[] args)
        {
            // Registered before any other work so that even a failure in the startup logging is
            // recorded.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            LOG.InfoLog("ExcelReportGenerator started!");
            LOG.InfoLog("Num of args: {0}".format(args.Length));
            Array.ForEach(args, arg => LOG.InfoLog("\t" + arg));

            // With no arguments this returns right after logging a count of 0; arguments past the
            // first are logged but otherwise ignored.
            if (args.Length < 1)
            {
                return (int) ExitCode.NotEnoughArguments;
            }
            var pathToFile = args.First();
            if (!File.Exists(pathToFile))
            {
                LOG.WarnLog("File '{0}' does not exists".format(pathToFile));
                return (int) ExitCode.FileDoesntExist;
            }
            FileStream exportDataFile = null;
            try
            {
                // FileShare.ReadWrite lets the open succeed while another process still has the
                // file open for writing.
                exportDataFile = new FileStream(pathToFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception ex)
            {
                LOG.ErrorLog(ex, "Could not open '{0}': {1}".format(pathToFile, ex.Message));
                return (int) ExitCode.CouldNotOpenFile;
            }
            // The using disposes the stream on each return inside this block, the error returns
            // included.
            using (exportDataFile)
            {
                ExcelExportData exportData = null;
                try
                {
                    // The "as" cast gives null instead of throwing when the stream holds another
                    // type; CreateReport then throws on exportData.FileMode, so that case ends
                    // with CouldNotCreateReport.
                    exportData = new BinaryFormatter().Deserialize(exportDataFile) as ExcelExportData;
                }
                catch (Exception ex)
                {
                    LOG.ErrorLog(ex, "Could not Deserialize as ExcelExportData: {0}".format(ex.Message));
                    return (int)ExitCode.CouldNotDeserializeData;
                }
                try
                {
                    CreateReport (exportData);
                }
                catch (Exception ex)
                {
                    LOG.ErrorLog (ex, "Could not Create Report: {0}".format (ex.Message));
                    return (int) ExitCode.CouldNotCreateReport;
                }
            }
            LOG.InfoLog("ExcelReportGenerator finished without error."); 
            return (int)ExitCode.Success;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so it may not be an Exception, and the else
            // branch covers that.
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                StaticUtils.Logger.ErrorLog (exception, "CurrentDomain_UnhandledException: {0}".format (exception.Message));
            }
            else
            {
                StaticUtils.Logger.ErrorLog ("CurrentDomain_UnhandledException. NO EXCEPTION");
            }
        }

        private static void CreateReport(ExcelExportData exportData)
        {
            // The enum member name in lower case, which writeReportsToFile receives as a plain
            // string.
            var fileMode = exportData.FileMode.ToString ().ToLowerInvariant ();
            LOG.InfoLog("Total memory before reading DataTables: {0} MBytes".format(StaticUtils.GetTotalMemoryMegabytes()));
            Dictionary<string, DataTable> reportTypeAsString2DT = null;
            DataSet dsActCode = null;
            DataSet dsOverview = null;
            DataSet dsRelations = null;
            DataSet dsProjectDetails = null;
            DataSet dsScheduleSettings = null;
            // One timing covers both the per-report-type DataTables and the five optional
            // DataSets.
            using (new ExecutionTimeMeasure("Read {0} files to DataTables and read DataSets".format(exportData.ReportTypeAsString2FileWithDataTable.Keys.Count), LOG))
            {
                Func<KeyValuePair<string, string>, string> keySelector = (kvp) => kvp.Key;
                // Each entry pairs a report-type key with an XML file path, and each file becomes
                // its own DataTable; a read error propagates to Main's CouldNotCreateReport
                // handler.
                Func<KeyValuePair<string, string>, DataTable> valueSelector = (kvp) =>
                {
                    var dt = new DataTable ();
                    dt.ReadXml (kvp.Value);
                    return dt;
                };
                reportTypeAsString2DT = exportData.ReportTypeAsString2FileWithDataTable.ToDictionary (keySelector, valueSelector);
                dsActCode = CreateDataSetIfPathIsNotNull(exportData.ActivityCodesPath);
                dsOverview = CreateDataSetIfPathIsNotNull(exportData.ScheduleOverviewPath);
                dsRelations = CreateDataSetIfPathIsNotNull(exportData.RelationsPath);
                dsProjectDetails = CreateDataSetIfPathIsNotNull(exportData.ProjectDetailsPath);
                dsScheduleSettings = CreateDataSetIfPathIsNotNull (exportData.ScheduleSettingsPath);
            }
            LOG.InfoLog("Total memory after reading DataTables: {0} MBytes".format(StaticUtils.GetTotalMemoryMegabytes()));
            using (new ExecutionTimeMeasure("writeReportsToFile", LOG))
            {
                // DataSets whose paths were null reach the exporter as null.
                var exporter = new ExcelExporter(exportData.Title, exportData.BaseFilePath, exportData.RevisedFilePath, dsActCode, dsOverview, dsRelations, dsProjectDetails, dsScheduleSettings);
                exporter.writeReportsToFile(reportTypeAsString2DT, fileMode, exportData.Options, exportData.ShouldConvertHours, exportData.PathToSaveReport);
            }            
            LOG.InfoLog("Excel report has been saved! Total memory: {0}".format(StaticUtils.GetTotalMemoryMegabytes()));
        }

        /// <summary>
        /// Returns null for a null path so that absent optional sources are skipped rather than
        /// read; any non-null path is read as XML.
        /// </summary>
        private static DataSet CreateDataSetIfPathIsNotNull(string path)
        {
            if (path == null)
            {
                return null;
            }
            var ds = new DataSet();
            ds.ReadXml(path);
            return ds;
        }
    }
}
