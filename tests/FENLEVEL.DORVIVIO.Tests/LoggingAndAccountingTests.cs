/*
 * Covers the file logger of Log.Instance and the Accounting service without a licence. The logger
 * test sets a header, starts a file log, writes an error and then polls the newest matching log
 * file. The accounting test shows that events are still logged after the licence check fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FENLEVEL.DORVIVIO.Framework.Accounting;
using FENLEVEL.DORVIVIO.Framework.Logging;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class LoggingAndAccountingTests
    {
        [Fact]
        public void FileLoggerWritesTheHeaderThenNewMessages()
        {
            Log.Instance.WriteHeader("Test header 1.0");
            Log.Instance.File.Initialize("unittest-long");
            Log.Instance.WriteError("first failure");

            var entry = Assembly.GetEntryAssembly();
            // The log folder is the entry assembly's directory, or the current directory when
            // there is no entry assembly.
            var folder = entry == null ? Environment.CurrentDirectory : Path.GetDirectoryName(entry.Location);
            // Picks the most recently written match, since earlier runs may leave older log files
            // in the same folder.
            var file = Directory.GetFiles(folder, "DORVIVIOLog_unittest_*.txt").OrderBy(File.GetLastWriteTime).Last();
            string text = "";
            // The text may not be in the file yet, so the file is reread every 100 ms for up to 50
            // tries (about five seconds) until the error appears.
            for (int i = 0; i < 50 && !text.Contains("first failure"); i++)
            {
                Thread.Sleep(100);
                text = File.ReadAllText(file);
            }

            Assert.StartsWith("Test header 1.0", text);
            // Entries are expected as the level, a tab, then the text.
            Assert.Contains("Error\tfirst failure", text);
        }

        [Fact]
        public void LicenceIsRefusedAndEventsAreStillRecorded()
        {
            var accounting = new Accounting();

            // Any serial on this machine is refused. AddEvent still returns true, and the event
            // name and its text reach the in-memory log messages.
            Assert.False(accounting.Init("any-serial", Environment.MachineName));
            Assert.False(accounting.CheckLicenseStatus());
            Assert.True(accounting.AddEvent(Event.App_End, "closing"));
            Assert.Contains(Log.Instance.Messages, m => m.Text.Contains("App_End") && m.Text.Contains("closing"));
        }
    }
}
