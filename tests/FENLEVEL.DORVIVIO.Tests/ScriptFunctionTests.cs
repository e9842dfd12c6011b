/*
 * Runs script code through a LogicExecutive built by Host, calling the Schema functions and
 * checking what the scripts publish or which errors Execute returns. The constructor resets the
 * shared schema before each test, because xUnit creates a new instance per test. Run executes code
 * as a DataProcessing script named "Functions". Published reads back an output's value by tag, and
 * Quoted turns a path into a script string literal.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    /// <summary>
    /// The script functions that run under Mono, called from scripts as a schema calls them.
    /// </summary>
    public class ScriptFunctionTests
    {
        /// <summary>
        /// Each instance builds its own Host, so service state does not carry between tests.
        /// </summary>
        private readonly LogicExecutive m_logic = new Host().LogicExecutive;

        public ScriptFunctionTests()
        {
            MainModel.Instance.Schema.Reset();
        }

        private string[] Run(string code)
        {
            // Returns the error messages; an empty array means the script ran without error.
            return m_logic.Execute(code, "Functions", ScriptType.DataProcessing).ToArray();
        }

        private static string Published(string tag)
        {
            return MainModel.Instance.Schema.OutputDataObjects.Single(o => o.Tag == tag).Value;
        }

        private static string Quoted(string path)
        {
            // Backslashes are doubled so that Windows paths survive as script string literals; for
            // example, C:\t\a becomes "C:\\t\\a".
            return "\"" + path.Replace("\\", "\\\\") + "\"";
        }

        [Fact]
        public void GetInfoGivesTheFileAndTabBeingIdentified()
        {
            var source = new SourceObject { Tag = "Book", Script = "Schema.Publish(\"Tab\", Schema.GetInfo(\"Spreadsheet\"));\r\nSchema.Publish(\"File\", Schema.GetInfo(\"Filename\"));" };
            MainModel.Instance.Schema.SourceObjects.Add(source);
            var file = DataMiningTests.TempFile(".xlsx");

            // This overload runs the source object's script against a file and a tab.
            // GetInfo("Filename") gives the source tag, a colon and the file path.
            Assert.Empty(m_logic.Execute(source, file, "Summary"));
            Assert.Equal("Summary", Published("Tab"));
            Assert.Equal("Book:" + file, Published("File"));
            // An unknown GetInfo key is reported as an error in the returned list.
            Assert.Contains(Run("Schema.GetInfo(\"Weather\");"), e => e.Contains("Unrecognized GetInfo value \"Weather\""));
        }

        [Fact]
        public void PrintWritesValuesToTheLog()
        {
            Assert.Empty(Run("Schema.Print([1, \"pump\"]);"));
            // An array is printed comma-joined, so [1, "pump"] logs "1,pump". Calling Print with
            // no argument is an error.
            Assert.Contains(Log.Instance.Messages, m => m.Text == "Script \"Functions\" printed: 1,pump.");
            Assert.NotEmpty(Run("Schema.Print();"));
        }

        [Fact]
        public void CheckFileFindsAFileCreatedAfterTheTime()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var report = Path.Combine(folder, "report_1.txt");
            File.WriteAllText(report, "");
            var prefix = Quoted(Path.Combine(folder, "report_"));

            // Check_File should find a file starting with the prefix and created after the date.
            // Script Date months start at 0, so new Date(2000, 0, 1) is 1 January 2000. A later
            // date gives "nodata"; a null date publishes an error string as the value.
            Assert.Empty(Run($"Schema.Publish(\"Found\", Schema.Check_File({prefix}, new Date(2000, 0, 1)));\r\n" +
                             $"Schema.Publish(\"Later\", Schema.Check_File({prefix}, new Date(2100, 0, 1)));\r\n" +
                             $"Schema.Publish(\"Bad\", Schema.Check_File({prefix}, null));"));
            Assert.Equal(report, Published("Found"));
            Assert.Equal("nodata", Published("Later"));
            Assert.Equal("ERROR: invalid arguments to Check_File()", Published("Bad"));
        }

        [Fact]
        public void ReadFileGivesTheTextOfADocument()
        {
            var file = DataMiningTests.TempFile(".docx");
            using (var document = WordprocessingDocument.Create(file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new Document(new Body(
                    new Paragraph(new Run(new Text("First line"))), new Paragraph(new Run(new Text("Second line")))));
            }
            var missing = DataMiningTests.TempFile(".docx");

            Assert.Empty(Run($"Schema.Publish(\"Text\", Schema.Read_File({Quoted(file)}));\r\nSchema.Publish(\"Missing\", Schema.Read_File({Quoted(missing)}));"));
            // Paragraphs are joined with a newline. A missing file gives "No file found: " and the
            // path as the value rather than an error.
            Assert.Equal("First line\nSecond line", Published("Text"));
            Assert.Equal("No file found: " + missing, Published("Missing"));
        }

        [Fact]
        public void AppRunStartsTheProgram()
        {
            var marker = DataMiningTests.TempFile(".txt");

            // "touch" must be found as an external program. It may finish after App_Run returns,
            // so the test polls for the marker file up to 50 times at 100 ms. An unknown program
            // yields an error.
            Assert.Empty(Run($"Schema.App_Run(\"touch\", {Quoted(marker)});"));
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(marker));
            Assert.NotEmpty(Run("Schema.App_Run(\"no-such-program-here\", \"\");"));
        }

        [Fact]
        public void EditConfigShowsTheSettingsOfAnExistingFile()
        {
            var name = Path.GetRandomFileName() + ".cfg";
            // The config is written into the test base directory, where EditConfig finds it by
            // bare name. Its lines are a key:value, a key:value with a trailing // note, and a
            // bare key.
            File.WriteAllLines(AppContext.BaseDirectory + name, new[] { "Port:8080//listening port", "Host:localhost", "Debug" });

            Assert.Empty(Run($"Schema.Publish(\"Shown\", Schema.EditConfig(\"{name}\"));\r\nSchema.Publish(\"Missing\", Schema.EditConfig(\"none.cfg\"));"));
            // A found file gives "ok"; a missing one gives "no such source".
            Assert.Equal("ok", Published("Shown"));
            Assert.Equal("no such source", Published("Missing"));
        }
    }
}
