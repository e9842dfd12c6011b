/*
 * Runs DataProcessing scripts through LogicExecutive against a schema holding one source input
 * "Flow" of 12.5 and one embedded constant "Factor" of 2. It then checks the published outputs,
 * the returned error list and the ScriptTerminated event. Each test resets the shared MainModel
 * schema and builds a fresh Host.
 */
using System.Linq;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class ScriptTests
    {
        /// <summary>
        /// Resets the shared schema, seeds it, and returns the same instance the scripts read.
        /// </summary>
        private static ModelData SchemaWithInputAndConstant()
        {
            var schema = MainModel.Instance.Schema;
            schema.Reset();
            schema.SourceDataObjects.Add(new SourceDataObject { Tag = "Flow", SourceTag = "Csv", SingleValue = "12.5" });
            schema.EmbeddedDataObjects.Add(new EmbeddedDataObject { Tag = "Factor", SingleValue = "2" });
            return schema;
        }

        private static OutputDataObject Output(string tag)
        {
            return MainModel.Instance.Schema.OutputDataObjects.Single(o => o.Tag == tag);
        }

        [Fact]
        public void ProcessingScriptPublishesFromInputsConstantsAndLibraries()
        {
            var schema = SchemaWithInputAndConstant();
            // A process object marked IsLibrary is made available to other scripts, so twice() can
            // be called below without being defined in that code.
            schema.ProcessObjects.Add(new ProcessObject { Tag = "Lib", IsLibrary = true, Script = "function twice(x) { return x * 2; }" });
            var code = "var f = Schema.GetInput(\"Flow\");\r\nvar k = Schema.GetConstant(\"Factor\");\r\n" +
                       "Schema.Publish(\"Scaled\", f * k);\r\nSchema.Publish(\"Pair\", [f, k]);\r\nSchema.Publish(\"Twice\", twice(k));";

            var errors = new Host().LogicExecutive.Execute(code, "Calc", ScriptType.DataProcessing);

            Assert.Empty(errors);
            // 12.5 × 2 is published as "25", with no decimal part. An array becomes a list output
            // with each element as text, and twice(2) gives "4".
            Assert.Equal("25", Output("Scaled").Value);
            Assert.Equal(new[] { "12.5", "2" }, Output("Pair").GetValueList());
            Assert.True(Output("Pair").IsList);
            Assert.Equal("4", Output("Twice").Value);
        }

        [Fact]
        public void SyntaxErrorRunsNothingAndUnknownTagsAreErrors()
        {
            SchemaWithInputAndConstant();
            var logic = new Host().LogicExecutive;

            // The script fails to compile, so its first line never runs and no "X" output appears.
            // A single "Compile error" message is returned.
            var compile = logic.Execute("Schema.Publish(\"X\", 1);\r\nvar = ;", "Broken", ScriptType.DataProcessing).ToList();
            Assert.StartsWith("Compile error", Assert.Single(compile));
            Assert.DoesNotContain(MainModel.Instance.Schema.OutputDataObjects, o => o.Tag == "X");

            var unknown = logic.Execute("Schema.GetInput(\"Pressure\");", "Reader", ScriptType.DataProcessing);
            // Asking for an input tag not in the schema is an error.
            Assert.Contains(unknown, e => e.Contains("Unrecognized GetInput tag \"Pressure\""));

            var runtime = logic.Execute("undefinedFunction();", "Caller", ScriptType.DataProcessing);
            // Calling an undefined function is reported as a run-time error.
            Assert.Contains(runtime, e => e.StartsWith("Run-time error"));
        }

        [Fact]
        public void NonZeroReturnTerminatesTheScriptWithItsValue()
        {
            SchemaWithInputAndConstant();
            var logic = new Host().LogicExecutive;
            ScriptTerminatedEventArgs terminated = null;
            logic.ScriptTerminated += (s, e) => terminated = e;

            // Returning 0 counts as normal completion and raises no event. A non-zero return
            // raises ScriptTerminated with the script tag and the value as text, yet Execute still
            // returns no errors.
            Assert.Empty(logic.Execute("return 0;", "Ok", ScriptType.DataProcessing));
            Assert.Null(terminated);
            Assert.Empty(logic.Execute("return 3;", "Stop", ScriptType.DataProcessing));
            Assert.Equal("Stop", terminated.ScriptTag);
            Assert.Equal("3", terminated.ErrorCode);
        }

        [Fact]
        public void EnvironmentIntegrityTestPasses()
        {
            MainModel.Instance.Schema.Reset();

            // Runs the built-in environment self-check against an empty schema.
            Assert.True(new Host().BuiltInTest.TestEnvironmentIntegrity());
        }
    }
}
