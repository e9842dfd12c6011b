/*
 * Answers file-type questions and reads source files for import. Excel detection and sheet listing
 * go through ExcelFile, document detection is done by file extension, and reading is passed to the
 * host's data miner, which fills the given DataTable.
 */
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    public class SourceFileReader : ISourceFileReader
    {
        public bool IsExcelFile(string fileName)
        {
            return ExcelFile.IsExcelFile(fileName);
        }

        public bool IsDocumentFile(string fileName)
        {
            string ext = Path.GetExtension(fileName);
            // The comparison ignores case, so a .PDF file counts; a file with no extension gets an
            // empty string and is not a document.
            return ext.Equals(".doc", StringComparison.InvariantCultureIgnoreCase) || ext.Equals(".docx", StringComparison.InvariantCultureIgnoreCase) || ext.Equals(".pdf", StringComparison.InvariantCultureIgnoreCase);
        }

        public IEnumerable<string> GetExcelSheets(string fileName)
        {
            IEnumerable<string> sheets;
            try
            {
                sheets = ExcelFile.GetSheetNames(fileName);
            }
            catch (IOException e)
            {
                App.ReportError($"Unable to open {Path.GetFileName(fileName)}. {e.Message}.");
                // Each failure is reported to the user and turned into an empty sheet list, so
                // callers build an Excel group with no files instead of handling an exception.
                sheets = new string[0];
            }
            catch (UnauthorizedAccessException)
            {
                App.ReportError($"Unable to open {Path.GetFileName(fileName)}. The file may be protected, or your account is not authorized to access it.");
                sheets = new string[0];
            }
            catch (ExcelFormatException)
            {
                App.ReportError($"{Path.GetFileName(fileName)} is not a valid Excel file.");
                sheets = new string[0];
            }

            return sheets;
        }

        public bool Read(string fileName, SourceFileInfo fileInfo, DataTable table)
        {
            return DORVIVIOHost.Instance.DataMiner.Scan(fileName, fileInfo, table);
        }
    }
}
