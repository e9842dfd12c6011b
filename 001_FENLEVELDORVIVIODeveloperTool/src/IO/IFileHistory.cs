/*
 * Contract for loading file-history items and updating a list with a path.
 */
using System.Collections.Generic;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;


namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	public interface IFileHistory
	{
		IEnumerable<FileHistoryItem> LoadFileHistory();
		void UpdateFileHistory(IList<FileHistoryItem> files, string path);
	}
}
