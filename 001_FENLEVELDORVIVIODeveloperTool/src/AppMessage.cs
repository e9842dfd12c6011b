/*
 * Defines string constants, grouped into regions for application-wide messages, schema management,
 * analysis configuration, script management and the script editor. The class holds no state and no
 * logic. Each value is a compile-time constant, so callers in other assemblies get the literal
 * copied in at build time and must be rebuilt to see a changed value. Any string comparison sees
 * the value, not the member name, and several names differ from their values.
 */
namespace FENLEVEL.DORVIVIO.DeveloperTool
{
	public static class AppMessage
	{
		public const string NotImplemented = "NotImplemented";
		public const string InvalidLicense = "InvalidLicense";
		public const string ValidationError = "ValidationError";
		public const string ValidationErrorCleared = "ValidationErrorCleared";
		/// <summary>
		/// The name and value differ here: a comparison against "UpdateModelData" matches this
		/// constant, while "SchemaChanged" matches no value in this class.
		/// </summary>
		public const string SchemaChanged = "UpdateModelData";

		public const string StartLongOperation = "StartLongOperation";
		public const string EndLongOperation = "EndLongOperation";

		public const string ErrorMessage = "ErrorMessage";
		public const string WarningMessage = "WarningMessage";

		public const string ShowAboutDialog = "ShowAboutDialog";
		public const string PromptForAnalysisFiles = "PromptForAnalysisFiles";
		public const string AddAnalysisFiles = "AddAnalysisFiles";
		public const string PromptForUserGuide = "PromptForUserGuide";
		public const string UnexpectedFiles = "UnexpectedFiles";

		public const string FetchAIWaitingMessages = "FetchAIWaitingMessages";

		#region Schema Management.
		public const string PromptToImportSchema = "PromptForImportFile";
		public const string PromptToExportSchema = "PromptForExportFile";
		/// <summary>
		/// The response values reverse the name order. SchemaExportPromptResponse is the
		/// PromptToExportSchema value, "PromptForExportFile", with "Response" appended, and the
		/// import pair follows the same pattern.
		/// </summary>
		public const string SchemaExportPromptResponse = "PromptForExportFileResponse";
		public const string SchemaImportPromptResponse = "PromptForImportFileResponse";
		public const string ResumeImportSchema = "ResumeImportFile";
		public const string ResumeNewSchema = "ResumeNewFile";
		public const string PromptToSaveSchema = "PromptToSaveChanges";
		/// <summary>
		/// This value is the PromptToSaveSchema value, "PromptToSaveChanges", plus a trailing "As",
		/// so the two strings differ only in those two letters.
		/// </summary>
		public const string PromptToSaveSchemaAs = "PromptToSaveChangesAs";
		public const string ResumeApplicationClose = "ResumeApplicationClose";
		public const string PromptToCloseApplication = "PromptToCloseApplication";
		public const string FinishApplicationClose = "FinishApplicationClose";
		public const string GenerateReports = "GenerateReports";
		public const string GenerateReportsComplete = "GenerateReportsComplete";
		public const string ImportFileError = "ImportFileError";
		/// <summary>
		/// The underscores and upper-case VALID/INVALID appear in both names and values, and the
		/// two values differ only by the "IN" prefix.
		/// </summary>
		public const string ConsistencyCheck_VALID_Result = "ConsistencyCheck_VALID_Result";
		public const string ConsistencyCheck_INVALID_Result = "ConsistencyCheck_INVALID_Result";
		public const string GenerateExeResult = "GenerateExeResult";
		public const string PromptForGeneratedExeFile = "PromptForGeneratedExeFile";
		/// <summary>
		/// "ImportFile" is a prefix of the ImportFileError value, "ImportFileError", so the two are
		/// distinct only under an exact comparison.
		/// </summary>
		public const string ImportFile = "ImportFile";

		public const string AnalysisAppPropertiesSaved = "AnalysisAppPropertiesSaved";

        #endregion

        #region Analysis Config Update
		public const string ProgressBar = "ProgressBar";
		/// <summary>
		/// In this region, input/output in a name often becomes source/report in the value. For
		/// example, InputFilesModified is "SourceObjectsModified", OutputFileChanged is
		/// "ReportObjectsModified" and PromptForOutputFile is "PromptForReportFile".
		/// </summary>
		public const string InputFilesModified = "SourceObjectsModified";
		/// <summary>
		/// AddInputFile carries "AddSampleInputFile", while AddOutputFile below carries its own
		/// name.
		/// </summary>
		public const string AddInputFile = "AddSampleInputFile";
		public const string ConfirmDeleteInputFile = "ConfirmDeleteInputFile";
		public const string InputFileChanged = "InputFileChanged";
		public const string PromptForInputFile = "PromptForInputFile";
		public const string PromptToDeleteInputFile = "PromptToDeleteInputFile";
		public const string OutputFileChanged = "ReportObjectsModified";
		/// <summary>
		/// The resume and open values share no words with their names: this one is
		/// "ReportImageReady", and OpenOutputFile is "ShowReport".
		/// </summary>
		public const string ResumeOpenOutputFile = "ReportImageReady";
		public const string ConfirmDeleteOutputFile = "ConfirmDeleteOutputFile";
		public const string PromptForOutputFile = "PromptForReportFile";
		public const string PromptToDeleteOutputFile = "PromptToDeleteReportFile";
		public const string OpenOutputFile = "ShowReport";
		public const string AddOutputFile = "AddOutputFile";
		public const string InputFileColumnsChanged = "UpdateInputFileColumns";
		public const string RefreshDataViewer = "RefreshDataViewer";
		public const string UpdateDataViewerHighlighting = "UpdateHighlighting";
		/// <summary>
		/// Two separate values despite similar names: InputFileSampleChanged is
		/// "UpdateSampleInputFile", and InputFileSampleUpdated is "InputFileSampleUpdated".
		/// </summary>
		public const string InputFileSampleChanged = "UpdateSampleInputFile";
		public const string InputFileSampleUpdated = "InputFileSampleUpdated";
		public const string InputFileDelimitersChanged = "DelimitersUpdated";
		public const string PromptForInputFileSample = "PromptForSampleFile";
		public const string InputFileSampleSheetNotFound = "SampleFileSheetNotFound";
		/// <summary>
		/// "DelimiterEditorRequested" and "DelimiterUpdateRequested" differ by one word, which
		/// keeps the prompt and the save apart.
		/// </summary>
		public const string PromptToEditInputFileDelimiters = "DelimiterEditorRequested";
		public const string SaveInputFileDelimiters = "DelimiterUpdateRequested";
        public const string EditIdentificationScript = "EditIdentificationScript";
		public const string IdentificationScriptChanged = "IdentificationScriptChanged";
		public const string AddInputDataElement = "AddInputDataElement";
		public const string ConfirmDeleteColumnName = "ConfirmDeleteColumnName";

		#endregion Analysis Config Update
		#region Script Management
		/// <summary>
		/// This value reverses the name to "DeleteScriptConfirmed", whereas ConfirmDeleteConstant
		/// keeps its own name as its value.
		/// </summary>
		public const string ConfirmDeleteScript = "DeleteScriptConfirmed";
		public const string PromptToDeleteScript = "PromptToDeleteScript";
		public const string ResumeImportScript = "ResumeImportScript";
		public const string AddNewScript = "AddNewScript";
		public const string EditScript = "EditScript";
		public const string PromptToImportScript = "PromptToImportScript";

		public const string PromptToRenameScript = "PromptToRenameScript";
		/// <summary>
		/// The resume value is "RenameScriptPromptResponse", not the member name.
		/// </summary>
		public const string ResumeRenameScript = "RenameScriptPromptResponse";

		public const string ScriptChanged = "ScriptChanged";
		public const string AnalysisComplete = "AnalysisComplete";
		public const string PromptToDeleteConstant = "PromptToDeleteConstant";
		public const string ConfirmDeleteConstant = "ConfirmDeleteConstant";
		public const string ConstantsChanged = "ConstantsChanged";

		#endregion Script Management

		#region Script Editor

		public const string ResumeExportScript = "ScriptEditorResumeExport";
		/// <summary>
		/// These values differ from their names: ResumeEditScript is "LoadScriptFile", and
		/// ReadScriptName is "ScriptNamePromptTarget", which is distinct from
		/// ScriptNamePromptResponse.
		/// </summary>
		public const string ResumeEditScript = "LoadScriptFile";
		public const string ReadScriptName = "ScriptNamePromptTarget";

		public const string PromptToExportScript = "PromptToExportScript";
		public const string ScriptNamePromptResponse = "ScriptNamePromptResponse";
		public const string ScriptNamePromptResponseError = "ScriptNamePromptResponseError";
		public const string ScriptEditorClosing = "ScriptEditorClosing";
		public const string ScriptEditorSyntaxError = "ScriptEditorSyntaxError";
		/// <summary>
		/// The values end in upper-case "OK" while the names end in "Ok", so a case-sensitive
		/// comparison against "ScriptEditorSyntaxOk" or "ScriptEditorRunOk" would not match.
		/// </summary>
		public const string ScriptEditorSyntaxOk = "ScriptEditorSyntaxOK";
		public const string ScriptEditorRunError = "ScriptEditorRunError";
		public const string ScriptEditorRunOk = "ScriptEditorRunOK";
		public const string RevertScript = "RevertScript";

		#endregion Script Editor


	}
}
