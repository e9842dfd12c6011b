/*
 * Exercises the recent-file list kept by IOManager.FileHistory. Twelve files are added, one is
 * re-added, and the list is then reloaded after a file is deleted. The working directory is
 * switched to a fresh temp folder for the test and restored in the finally block. LoadFileHistory
 * is expected to return what the earlier UpdateFileHistory calls recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class FileHistoryTests
    {
        [Fact]
        public void RecentFilesKeepTenExistingPathsNewestFirst()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                var history = IOManager.FileHistory;
                var paths = Enumerable.Range(0, 12).Select(i => Path.Combine(folder, $"schema{i}.xml")).ToList();
                // The files must exist on disk, because loading drops paths whose file is gone.
                paths.ForEach(p => File.WriteAllText(p, ""));
                var files = new List<FileHistoryItem>();
                paths.ForEach(p => history.UpdateFileHistory(files, p));

                // Re-adding paths[5] moves it to the front instead of duplicating it. After twelve
                // adds, a cap of ten leaves 11 down to 2; the move then gives 5, 11, 10, 9, 8, 7,
                // 6, 4, 3, 2.
                history.UpdateFileHistory(files, paths[5]);
                Assert.Equal(10, files.Count);
                Assert.Equal(new[] { paths[5], paths[11], paths[10] }, files.Take(3).Select(f => f.Path));

                // Deleting paths[11] leaves nine entries on load, with paths[5] still first.
                File.Delete(paths[11]);
                var loaded = history.LoadFileHistory().Select(f => f.Path).ToList();
                Assert.Equal(9, loaded.Count);
                Assert.DoesNotContain(paths[11], loaded);
                Assert.Equal(paths[5], loaded[0]);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
