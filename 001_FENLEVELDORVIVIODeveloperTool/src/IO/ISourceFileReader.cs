/*
 * Contract for classifying files as Excel or document files, listing Excel sheets, and reading a
 * file into a DataTable with a bool result.
 */
using System.Collections.Generic;
using System.Data;
using FENLEVEL.DORVIVIO.Framework;


namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	public interface ISourceFileReader
	{
		bool IsExcelFile(string fileName);
		bool IsDocumentFile(string fileName);
		IEnumerable<string> GetExcelSheets(string fileName);
		bool Read(string fileName, SourceFileInfo fileInfo, DataTable table);
	}
}
