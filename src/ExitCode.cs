/*
 * Process exit codes: zero for success, then one per failure stage.
 */
namespace ExcelReportGenerator;

public enum ExitCode { Success = 0, NotEnoughArguments, FileDoesntExist, CouldNotOpenFile, CouldNotDeserializeData, CouldNotCreateReport }
