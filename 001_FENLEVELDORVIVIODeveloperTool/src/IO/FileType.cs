/*
 * Holds file extensions and open/save dialog filter strings as constants for scripts, schemas,
 * Word files, input files, user guides and executables.
 */
namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	static class FileType
	{
        /// <summary>
        /// Extensions include the leading dot, the form that Path.GetExtension returns.
        /// </summary>
        public const string ScriptExtension = ".js";
        public const string SchemaExtension = ".xml";
        public const string WordExtension = ".docx";
        public const string LegacyWordExtension = ".doc";

        /// <summary>
        /// Filters use the dialog format of description|patterns pairs, with ';' between patterns
        /// in one pair. InputFileFilter combines the Excel, text and document filters plus All
        /// Files.
        /// </summary>
        public const string ScriptFilter = "Script Files|*.js";
        public const string InputFileFilter = "Excel Files|*.xls;*.xlsx|Text Files|*.txt;*.csv|Documents|*.doc;*.docx;*.pdf|All Files|*.*";
        public const string ExcelInputFileFilter = "Excel Files|*.xls;*.xlsx";
        public const string TextInputFileFilter = "Text Files|*.txt;*.csv|All Files|*.*";
        public const string DocumentInputFileFilter = "Documents|*.doc;*.docx;*.pdf|All Files|*.*";
        public const string ReportTemplateFilter = "Word Files|*.doc;*.docx";
        public const string SchemaFilter = "XML Files|*.xml";
        public const string UserGuideFilter = "PDF Files|*.pdf";
        public const string ExecutableFilter = "Executable Files|*.exe";
	}
}
