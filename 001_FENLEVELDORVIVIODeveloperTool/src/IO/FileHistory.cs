/*
 * Keeps up to ten recent file paths, newest first, one per line in a text file; LoadFileHistory
 * reads them into view items and UpdateFileHistory moves a path to the front of the caller's list
 * and rewrites the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    /// <summary>
    /// Helper class simplifies management of the recent file list.
    /// </summary>
    internal class FileHistory : IFileHistory
    {
        private const string FileHistoryFile = "Recent Files.txt";
        private const int FileHistorySize = 10;

        public IEnumerable<ViewModels.FileHistoryItem> LoadFileHistory()
        {
            IEnumerable<ViewModels.FileHistoryItem> history = new ViewModels.FileHistoryItem[0];
            try
            {
                if (File.Exists(FileHistoryFile))
                {
                    // Duplicates are dropped first, then deleted files, then the cap: 12 lines
                    // with 2 repeats and 1 deleted file give 9 items.
                    history = File.ReadLines(FileHistoryFile)
                        .Distinct()
                        .Where(f => File.Exists(f))
                        .Take(FileHistorySize)
                        .Select(f => new ViewModels.FileHistoryItem(f));
                }
            }
            catch (IOException exception)
            {
                Framework.Logging.Log.Instance.WriteError("Error reading file history. " + exception.Message);
            }

            return history;
        }

        public void UpdateFileHistory(IList<ViewModels.FileHistoryItem> files, string path)
        {
            try
            {
                // ToList snapshots the matches, since removing from the list while enumerating it
                // would throw.
                files.Where(f => f.Path == path).ToList().ForEach(f => files.Remove(f));
                files.Insert(0, new ViewModels.FileHistoryItem(path));
                // An eleventh entry, pushed past the cap by the insert, is removed here.
                files.Skip(FileHistorySize).ToList().ForEach(f => files.Remove(f));
                File.WriteAllLines(FileHistoryFile, files.Select(f => f.Path));
            }
            catch (IOException exception)
            {
                Framework.Logging.Log.Instance.WriteError("Error writing file history. " + exception.Message);
            }
        }
    }
}
