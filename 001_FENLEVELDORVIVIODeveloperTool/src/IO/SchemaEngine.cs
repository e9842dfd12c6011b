/*
 * A thin layer over the DORVIVIO host that runs report generation, source-file identification and
 * analysis, builds an executable, and checks schema consistency. Report generation and the
 * consistency check read the current schema through MainModel. Failures in building the executable
 * are reported to the user rather than thrown. The consistency check turns the built-in test
 * status into a state, a description and a message block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    /// <summary>
    /// This class provides access to a core set of DORVIVIO features.
    /// </summary>
    internal class SchemaEngine : ISchemaEngine
    {
        public void GenerateReports(IEnumerable<string> files, bool autoshutdown = false)
        {
            Assembly assembly = Assembly.GetExecutingAssembly() ?? Assembly.GetEntryAssembly();
            // The folder passed to the host is the directory that holds this assembly's file.
            string folder = Path.GetDirectoryName(assembly.Location);
            // Only report objects with a non-blank feature key are passed; the query is lazy and
            // runs when the host enumerates it.
            var keys = MainModel.Instance.Schema.ReportObjects.Select(r => r.FeatureKey).Where(k => !string.IsNullOrWhiteSpace(k));
            DORVIVIOHost.Instance.Analysis.GenerateReports(folder, files, keys, autoshutdown);
        }

        public IEnumerable<SourceObject> IdentifySourceFile(string fileName)
        {
            return DORVIVIOHost.Instance.Analysis.IdentifySourceFile(fileName);
        }

        public AnalysisResult RunAnalysis(IEnumerable<ScriptSource> sources)
        {
            return DORVIVIOHost.Instance.Analysis.RunAnalysis(sources);
        }

        public void GenerateExecutable(string fileName)
        {
            try
            {
                DORVIVIOHost.Instance.Diagnostic.GenerateExecutable(fileName);
                // The success notice goes out only when GenerateExecutable returns without
                // throwing.
                App.Messenger.NotifyColleagues("GenerateExeResult", $"Generated DORVIVIO App (EXEcutable) with embedded Schema.\r\nFile: {fileName}");
            }
            catch (BuiltInTestException)
            {
                // Only these two exception types are caught here; any other exception propagates
                // to the caller.
                App.ReportError("Unable to generate DORVIVIO App (EXEcutable). Built-in tests detected errors.");
            }
            catch (ExecutableGenerationException e)
            {
                Log.Instance.WriteError(e.Message);
                App.ReportError(e.Message);
            }
        }

        public CheckConsistencyResult CheckConsistency()
        {
            var result = new CheckConsistencyResult();
            var status = DORVIVIOHost.Instance.BuiltInTest.GetSchemaStatus();
            result.SchemaState = status.State;
            switch (result.SchemaState)
            {
                case SchemaState.Complete_Invalid:
                    result.StateDescription = "One or more of the Schema components has an error or is not properly configured. Please see the Messages window for more information.";
                    break;
                case SchemaState.Complete_Valid:
                    result.StateDescription = "The Schema is complete and properly configured. Built-in tests detected no problems.";
                    break;
                case SchemaState.Incomplete:
                    result.StateDescription = "One or more of the Schema components is undefined.";
                    break;
                // Complete_Error and any state not listed above share this description.
                case SchemaState.Complete_Error:
                default:
                    result.StateDescription = "The Schema is properly configured, but there is an error with a built in test case.";
                    break;
            }

            // The messages go on lines after the heading; with no messages the inner Join gives an
            // empty string, so the result ends with a trailing newline.
            result.Message = string.Join(Environment.NewLine, "Consistency check complete.", string.Join(Environment.NewLine, status.Messages));
            return result;
        }
    }
}
