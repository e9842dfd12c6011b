/*
 * Exercises the built-in schema checks and executable generation. ConsistentSchema rebuilds a
 * passing baseline on the shared MainModel schema, and each consistency case breaks that baseline
 * one way. Main is also the entry point for a separate AppDomain. With one argument it builds a
 * schema, runs the environment integrity test and generates an executable at that path. With none
 * it acts as the generated app, and it returns 0 only when its embedded schema loads and matches
 * its key. RunInOwnDomain runs an assembly that way and hands back its exit code.
 */
using System;
using System.IO;
using System.Linq;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class BuiltInTestTests
    {
        /// <summary>
        /// A consistent schema: one source identified by its script, one analysis script reading
        /// both of its inputs. It has no report, since no document writer loads under Mono.
        /// </summary>
        internal static ModelData ConsistentSchema()
        {
            var title = DataMiningTests.Element("Title", ScanMethod.ByFixedLocation, row: 1, column: 2);
            var flow = DataMiningTests.Element("Flow", ScanMethod.ByColumnName, name: "Value", direction: ScanDirection.Down, offset: 1);
            var source = DataMiningTests.SetUpSource("Pumps", new SourceFileInfo { FileType = SourceFileType.Text, TextDelimiter = "," }, new[] { "Name", "Value" }, title, flow);
            // Only a title exactly equal to "Pump" is accepted, which differs from the prefix test
            // used in AnalysisTests.
            source.Script = "Schema.Identify(Schema.GetInput(\"Title\") == \"Pump\");";
            var schema = MainModel.Instance.Schema;
            // Both inputs read here, Title and Flow, are elements of the "Pumps" source, so the
            // baseline passes.
            schema.ProcessObjects.Add(new ProcessObject { Tag = "Calc", Order = 0, Script = "Schema.Publish(\"Out\", Schema.GetInput(\"Title\") + Schema.GetInput(\"Flow\"));" });
            return schema;
        }

        [Fact]
        public void ConsistencyCheckFindsDuplicateTagsMissingIdentificationAndUnknownInputs()
        {
            var builtInTest = new Host().BuiltInTest;
            ConsistentSchema();
            Assert.True(builtInTest.CheckSchemaConsistency());

            // A second process object reuses the tag "Calc".
            ConsistentSchema().ProcessObjects.Add(new ProcessObject { Tag = "Calc", Order = 1, Script = "Schema.Print(1);" });
            Assert.False(builtInTest.CheckSchemaConsistency());

            // The identification script never calls Schema.Identify.
            ConsistentSchema().SourceObjects[0].Script = "var checkedLater = true;";
            Assert.False(builtInTest.CheckSchemaConsistency());

            // "Pressure" is not an element of any source.
            ConsistentSchema().ProcessObjects[0].Script = "Schema.Publish(\"Out\", Schema.GetInput(\"Pressure\"));";
            Assert.False(builtInTest.CheckSchemaConsistency());
        }

        [Fact]
        public void SchemaWithoutSourcesScriptsOrReportsIsIncomplete()
        {
            // After Reset there are no sources, scripts or reports.
            MainModel.Instance.Schema.Reset();

            var status = new Host().BuiltInTest.GetSchemaStatus();

            Assert.Equal(SchemaState.Incomplete, status.State);
            Assert.Contains("Schema contains no output reports.", status.Messages);
        }

        /// <summary>
        /// Run in an AppDomain of its own, so that this assembly is the entry assembly that
        /// DiagnosticControl copies, then as the generated analysis app that loads its schema.
        /// </summary>
        public static int Main(string[] args)
        {
            var host = new Host();
            // A single argument is the output path, so this call generates the executable rather
            // than acting as the generated app.
            if (args.Length == 1)
            {
                ConsistentSchema();
                // This must come before GenerateExecutable;
                // ExecutableIsRefusedWhenThePrerequisiteTestsFail shows that generation is refused
                // without it.
                host.BuiltInTest.TestEnvironmentIntegrity();
                host.Diagnostic.GenerateExecutable(args[0]);
                return 0;
            }
            // Clearing first means any "Calc" script found below can only have come from
            // LoadEmbeddedSchema.
            MainModel.Instance.Schema.Reset();
            // Returns 1 in dev-tool mode or when no embedded schema loads.
            if (host.Diagnostic.IsDevToolMode() || !host.Diagnostic.LoadEmbeddedSchema())
                return 1;
            var schema = MainModel.Instance.Schema;
            // Returns 2 when the embedded key differs from the schema hash or the "Calc" script is
            // absent.
            return host.Diagnostic.EmbeddedKey == schema.Configuration.SchemaHash && schema.ProcessObjects.Any(p => p.Tag == "Calc") ? 0 : 2;
        }

        private static int RunInOwnDomain(string assembly, params string[] args)
        {
            // The child domain resolves assemblies from the test output folder, as the current
            // domain does.
            var domain = AppDomain.CreateDomain(Path.GetRandomFileName(), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                return domain.ExecuteAssembly(assembly, args);
            }
            finally
            {
                // Unloading in finally discards the child domain and its singletons even when the
                // run throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void GeneratedExecutableCarriesTheSchemaUnderItsHash()
        {
            // The executable goes into the same base directory that the child domains use as their
            // ApplicationBase.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetRandomFileName() + ".exe");

            // With one argument Main generates the executable; 0 means generation succeeded.
            Assert.Equal(0, RunInOwnDomain(typeof(BuiltInTestTests).Assembly.Location, file));
            // Started, the copy is an analysis app whose embedded schema passes its hash check.
            Assert.Equal(0, RunInOwnDomain(file));
        }

        [Fact]
        public void ExecutableIsRefusedWhenThePrerequisiteTestsFail()
        {
            var host = new Host();
            ConsistentSchema();
            var file = DataMiningTests.TempFile(".exe");

            // The environment integrity test has not run, so the prerequisites fail.
            Assert.Throws<BuiltInTestException>(() => host.Diagnostic.GenerateExecutable(file));
            // A refused generation leaves no file behind.
            Assert.False(File.Exists(file));
        }
    }
}
