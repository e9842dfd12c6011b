/*
 * Checks that scripts decide which files belong to a source and that analysis runs its scripts and
 * records their results, using small CSV pump reports written to temp files. PumpSource builds the
 * shared MainModel schema through the DataMiningTests helpers, which reset it first. The analysis
 * test then adds process objects to that same schema before running.
 */
using System.IO;
using System.Linq;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class AnalysisTests
    {
        /// <summary>
        /// Row 1 puts the title in its second cell, where PumpSource's fixed-location element reads
        /// it; row 3 gives the value 12.5 under the "Value" header.
        /// </summary>
        private static string PumpReport(string title)
        {
            var file = DataMiningTests.TempFile(".csv");
            File.WriteAllLines(file, new[] { "Report," + title, "Name,Value", "Flow,12.5" });
            return file;
        }

        /// <summary>
        /// A source whose identification script accepts pump reports only.
        /// </summary>
        private static SourceObject PumpSource()
        {
            var title = DataMiningTests.Element("Title", ScanMethod.ByFixedLocation, row: 1, column: 2);
            // Going down one row from the "Value" header reaches "12.5".
            var flow = DataMiningTests.Element("Flow", ScanMethod.ByColumnName, name: "Value", direction: ScanDirection.Down, offset: 1);
            var source = DataMiningTests.SetUpSource("Pumps", new SourceFileInfo { FileType = SourceFileType.Text, TextDelimiter = "," }, new[] { "Name", "Value" }, title, flow);
            // indexOf(...) == 0 means the title must start with "Pump", so "Pump 7" is accepted
            // and "Fan 2" is not.
            source.Script = "Schema.Identify(Schema.GetInput(\"Title\").indexOf(\"Pump\") == 0);";
            return source;
        }

        [Fact]
        public void OnlyFilesThatTheScriptAcceptsAreIdentified()
        {
            var source = PumpSource();
            var analysis = new Host().Analysis;

            // Assert.Single returns the one identified source, and Assert.Same checks that it is
            // the very object held in the schema.
            Assert.Same(source, Assert.Single(analysis.IdentifySourceFile(PumpReport("Pump 7"))));
            Assert.Empty(analysis.IdentifySourceFile(PumpReport("Fan 2")));
        }

        [Fact]
        public void AnalysisRunsScriptsInOrderAndRecordsTheirResults()
        {
            // Called only to set up the schema with the "Pumps" source; its return value is not
            // needed.
            PumpSource();
            var schema = MainModel.Instance.Schema;
            schema.ProcessObjects.Add(new ProcessObject { Tag = "Second", Order = 2, Script = "Schema.Publish(\"Status\", \"checked \" + Schema.GetInput(\"Title\"));" });
            schema.ProcessObjects.Add(new ProcessObject { Tag = "First", Order = 1, Script = "Schema.Publish(\"Flow\", Schema.GetInput(\"Flow\"));\r\nSchema.Publish(\"Status\", \"started\");" });
            // missing is not defined, so this script fails at run time and its result is expected
            // to be false.
            schema.ProcessObjects.Add(new ProcessObject { Tag = "Failing", Order = 3, Script = "Schema.Publish(\"Never\", missing());" });
            // A library script (Order 0) is expected to have no recorded result, which
            // GetScriptResult reports as null.
            schema.ProcessObjects.Add(new ProcessObject { Tag = "Library", IsLibrary = true, Order = 0, Script = "function unused() {}" });
            var source = new ScriptSource { Tag = "Pumps", File = PumpReport("Pump 7") };

            var result = new Host().Analysis.RunAnalysis(new[] { source });

            Assert.True(source.FileIdentificationValidated);
            Assert.Equal("12.5", schema.OutputDataObjects.Single(o => o.Tag == "Flow").Value);
            // "Second" runs after "First", so its value stands.
            Assert.Equal("checked Pump 7", schema.OutputDataObjects.Single(o => o.Tag == "Status").Value);
            Assert.True(result.GetScriptResult("First"));
            Assert.True(result.GetScriptResult("Second"));
            Assert.False(result.GetScriptResult("Failing"));
            Assert.Null(result.GetScriptResult("Library"));
        }
    }
}
