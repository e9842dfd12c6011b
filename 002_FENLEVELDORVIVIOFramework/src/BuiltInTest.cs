/*
 * Runs self-checks before a model is used. An environment test exercises file I/O in the working
 * folder and under the user's Documents folder, then the script engine. A consistency check
 * cross-references tags between sources, source data objects, logic scripts, output values and
 * report templates, and logs each problem it finds. Failures collect in a flag that is returned
 * negated, while warnings are logged without changing the result. TestEnvironmentIntegrity stores
 * its outcome in a field that RunPrerequisiteTests and GetSchemaStatus read, so it must run first
 * for either to report success; the consistency check also rewrites the Deployment_Mode logic
 * script in the shared schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using FENLEVEL.DORVIVIO.Framework.Logging;
using unvell.ReoScript.TestCase;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using System.Data;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class BuiltInTest : IBuiltInTest
    {
        /// <summary>
        /// Keeps the script executive, which runs the self-test scripts and the source scripts, and
        /// the document writer, which reads the tags of report templates.
        /// </summary>
        public BuiltInTest(ILogicExecutive logicExecutive, IDocumentWriter documentWriter)
        {
            m_logicExecutive = logicExecutive;
            m_documentWriter = documentWriter;
        }

        /// <summary>
        /// Holds the outcome of the last TestEnvironmentIntegrity call; it stays false until that
        /// method runs and passes, so until then RunPrerequisiteTests returns false and
        /// GetSchemaStatus can report Complete_Error.
        /// </summary>
        private bool m_environmentIntegrityTestPass;
        ILogicExecutive m_logicExecutive;
        IDocumentWriter m_documentWriter;

        /// <summary>
        /// Expected to execute with an empty result and to leave InputIdentified set: x is 0, so
        /// the condition 1 &gt; 0 holds and Schema.Identify(true) runs.
        /// </summary>
        ScriptObject s_TestScript1 = new ScriptObject
        {
            Script = "Schema.Publish('test','value');\r\nSchema.GetInfo('Username');\r\nSchema.Print('test test');\r\nvar x = 0;\r\nif (1 > x)\r\n    Schema.Identify(true);",
            ScriptType = ScriptType.SourceValidation,
            Tag = "Script engine test"
        };
        /// <summary>
        /// Reads an input and a constant by the ModelBase.Unnamed tag; the environment test expects
        /// Execute to return a non-empty result for it and counts an empty one as a failure.
        /// </summary>
        ScriptObject s_TestScript2 = new ScriptObject
        {
            Script = "Schema.GetInput('" + ModelBase.Unnamed + "');\r\nSchema.GetConstant('" + ModelBase.Unnamed + "');",
            Tag = "Script interface test"
        };

        /// <summary>
        /// CheckSchemaConsistency is evaluated first and always runs; the result is true only when
        /// it passes and an earlier TestEnvironmentIntegrity call stored a pass.
        /// </summary>
        public bool RunPrerequisiteTests()
        {
            return (CheckSchemaConsistency() && m_environmentIntegrityTestPass);
        }

        internal static bool SchemaIntegrityTest(ModelData Schema)
        {

            if (Schema == null) throw new ArgumentNullException("Schema");

            bool result;
            // The hash is recomputed with the SchemaHash field emptied, so the stored value does
            // not feed into its own hash; the field is put back afterwards on both the pass and
            // the fail path.
            string currentSchemaHash = Schema.Configuration.SchemaHash;
            Schema.Configuration.SchemaHash = "";
            string coreProgramProvidedSchemaHash = MainModel.Instance.ComputeHash(Schema);
            if (coreProgramProvidedSchemaHash == currentSchemaHash)
            {
                Log.Instance.WriteInfo("Built-in Test: Schema integrity test passed.");
                result = true;
            }
            else
            {
                Log.Instance.WriteError("Built-in Test: Schema integrity test failed. Schema file content is corrupt or was manually edit outside of development tool.");
                result = false;
            }

            Schema.Configuration.SchemaHash = currentSchemaHash;
            return result;
        }

        public bool TestEnvironmentIntegrity()
        {
            // pass is set to true by every failing step and the method returns its negation, so
            // true here means an error was found.
            bool pass = false;

            bool tempFileOk = false;
            string path = "";

            Log.Instance.WriteInfo("Performing Environment Integrity Tests...");

            try
            {
                // Retries random names until one does not exist yet, then writes bytes 0 through
                // 99, with the byte counter stopping at 100, well inside its range.
                // Path.GetRandomFileName gives a bare name, so the file lands in the current
                // working directory.
                do
                {
                    path = Path.GetRandomFileName();
                    if (!File.Exists(path))
                    {
                        tempFileOk = true;

                        using (FileStream fs = File.Create(path))
                        {
                            for (byte i = 0; i < 100; i++)
                            {
                                fs.WriteByte(i);
                            }
                        }
                    }
                } while (tempFileOk == false);
            }
            catch (Exception ex)
            {
                Log.Instance.Write(ex);
                pass = true;
            }

            // Reads the file back and requires exactly 100 bytes before deleting it; if creation
            // failed, path still holds the last name tried, and any exception here is logged as a
            // further failure.
            try
            {
                byte[] b = File.ReadAllBytes(path);
                if (b.Length != 100)
                {
                    pass = true;
                }
                File.Delete(path);
            }
            catch (Exception ex)
            {
                Log.Instance.Write(ex);
                pass = true;
            }

            // Resolves a tests folder under the user's Personal (Documents) folder and checks that
            // it can be created when absent.
            string appdir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string testdir = Path.Combine(appdir, "tests");

            // Set only when this call created the folder, so the cleanup below never removes a
            // tests folder that existed before.
            bool cdirok = false;
            if (!Directory.Exists(testdir))
            {
                try
                {
                    Directory.CreateDirectory(testdir);
                    cdirok = true;
                }
                catch (Exception ex)
                {
                    Log.Instance.Write(ex);
                    pass = true;
                }
            }

            try
            {
                // Runs the engine's own test suite; a positive count of failed cases, or an
                // exception, counts as a failure.
                int failed = ReoScriptTests.TestScriptEngine();
                if (failed > 0)
                {
                    Log.Instance.WriteError(string.Format("Script engine tests failed {0} test cases.", failed));
                    pass = true;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.WriteError("Unable to run script engine tests: " + ex.Message);
                pass = true;
            }

            // A non-empty result from Execute counts as a failure, and the script must also have
            // set InputIdentified through Schema.Identify(true).
            pass |= m_logicExecutive.Execute(s_TestScript1).Any();

            if (!m_logicExecutive.InputIdentified)
            {
                pass = true;
                Log.Instance.WriteError("Built-in test script execution produced unexpected results!");
            }

            Log.Instance.WriteInfo("Testing script engine error detection (unrecognized tags).");
            // The logic is inverted here: the script uses an unrecognized tag, so an empty result
            // means the error went undetected and counts as a failure.
            pass |= !m_logicExecutive.Execute(s_TestScript2).Any();

            // Stored before cleanup, so a cleanup failure below changes only the returned value,
            // not the flag read by RunPrerequisiteTests and GetSchemaStatus.
            m_environmentIntegrityTestPass = !pass;

            if (pass)
                Log.Instance.WriteError("Error detected in Environment Integrity Test.");
            else
                Log.Instance.WriteInfo("Environment Integrity Tests passed.");

            // After testing file I/O, clean up directory.
            try
            {
                // Removes the tests folder only if this call created it and it holds no files or
                // subfolders.
                if (cdirok && !Directory.EnumerateFiles(testdir).Any() && !Directory.EnumerateDirectories(testdir).Any())
                {
                    Directory.Delete(testdir);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Write(ex);
                pass = true;
            }

            return !pass;
        }

        public bool CheckSchemaConsistency()
        {
            // pt is always true, and pass |= pt records a failure; the method returns !pass.
            // Checks that only log, meaning the warnings and the report token checks, leave the
            // result unchanged.
            bool pt = true;

            bool pass = false;

            // tags must be unique for each division
            pass |= ContainsDuplicateTags(MainModel.Instance.Schema.EmbeddedDataObjects, "constants");
            pass |= ContainsDuplicateTags(MainModel.Instance.Schema.OutputDataObjects, "output values");
            pass |= ContainsDuplicateTags(MainModel.Instance.Schema.ProcessObjects, "analysis scripts");
            pass |= ContainsDuplicateTags(MainModel.Instance.Schema.ReportObjects, "reports");
            pass |= ContainsDuplicateTags(MainModel.Instance.Schema.SourceDataObjects, "source data objects");
            pass |= ContainsDuplicateTags(MainModel.Instance.Schema.SourceObjects, "source objects");

            // Element tags must also be unique within each single source, and the source tag is
            // named in the message.
            foreach (var so in MainModel.Instance.Schema.SourceObjects)
            {
                pass |= ContainsDuplicateTags(so.Elements, String.Format("source data objects for {0}", so.Tag));
            }

            // Every non-placeholder source needs at least one column label.
            foreach (var so in MainModel.Instance.Schema.SourceObjects.Where(s => !s.FileInfo.IsPlaceholder && !s.ColumnLabels.Any()))
            {
                Log.Instance.WriteError(String.Format("Schema consistency error: source \"{0}\" does not contain any column labels.", so));
                pass |= pt;
            }

            // all tags referenced by report objects must exist

            foreach (var output in MainModel.Instance.Schema.OutputDataObjects.Where(s => !String.IsNullOrEmpty(s.ReportTag)))
            {
                // .. check each report name tag that is specified in output data objects

                var kt = output.ReportTag.Split(',');
                // ReportTag may list several reports separated by commas, so "R1,R2" checks R1 and
                // R2; the pieces are compared exactly as split. A missing report is only a
                // warning, while a found report whose tags do not include the output's tag is an
                // error.
                for (int ri = 0; ri < kt.Length; ri++)
                {
                    // fetch the report referenced by report tag of output value
                    string reportTag = kt[ri];
                    var report = MainModel.Instance.Schema.ReportObjects.FirstOrDefault(r => r.Tag == reportTag);
                    if (report == null)
                    {
                        Log.Instance.WriteWarning(String.Format("Schema consistency warning: output data \"{0}\" was published but can't find tag in a report template.", output));
                    }
                    else
                    {
                        // check to make sure the tag of the output data is present in the corresponding report
                        if (m_documentWriter.ReadDocumentTags(report).All(t => t != output.Tag))
                        {
                            Log.Instance.WriteError(String.Format("Schema consistency error: report \"{0}\" does not contain the expected token \"{1}\".", report, output));
                            pass |= pt;
                        }
                    }
                }
            }

            // all tags in a report template must be published
            foreach (var report in MainModel.Instance.Schema.ReportObjects)
            {
                foreach (string r in m_documentWriter.ReadDocumentTags(report))
                {
                    string token = r;
                    // The pattern, written in regular-expression syntax, looks for
                    // Schema.Publish("token" with optional whitespace, and each process object is
                    // asked whether it contains it; a missing publisher is only logged.
                    string pattern = String.Format(@"Schema.Publish\s*\(\s*""{0}""", token);

                    ProcessObject src = MainModel.Instance.Schema.ProcessObjects.FirstOrDefault(x => x.ContainsTag(pattern));

                    if (src == null)
                    {
                        Log.Instance.WriteError(String.Format("Schema consistency error: report \"{0}\" contains token \"{1}\" that is not published by a logic script.", report, token));
                        // When no script publishes Deployment_Mode, a process object is appended
                        // that publishes Production or Development according to
                        // ModelIdentityInfo.DeploymentMode. Its Order is the count before adding,
                        // so 5 existing objects give Order 5. This changes the shared schema.
                        if (token.Equals("Deployment_Mode"))
                        {
                            int count = MainModel.Instance.Schema.ProcessObjects.Count();
                            string s = "";
                            if (ModelIdentityInfo.DeploymentMode == "Production")
                            {
                                s = String.Format("Schema.Publish(\"Deployment_Mode\",\"Production\");");
                            }
                            else
                            {
                                s = String.Format("Schema.Publish(\"Deployment_Mode\",\"Development\");");
                            }
                            MainModel.Instance.Schema.ProcessObjects.Add(new ProcessObject { Tag = "Deployment_Mode", Order = count, Script = s });
                        }
                    }
                    else if (token.Equals("Deployment_Mode"))
                    {
                        // When a publisher exists, the first process object containing the token
                        // is removed and a fresh one is added, so the published mode follows the
                        // current DeploymentMode; 5 objects become 4 and the new one gets Order 4.
                        ProcessObject src1 = MainModel.Instance.Schema.ProcessObjects.FirstOrDefault(x => x.ContainsTag(token));
                        MainModel.Instance.Schema.ProcessObjects.Remove(src1);
                        int count = MainModel.Instance.Schema.ProcessObjects.Count();
                        string s = "";
                        if (ModelIdentityInfo.DeploymentMode == "Production")
                        {
                            s = String.Format("Schema.Publish(\"Deployment_Mode\",\"Production\");");
                        }
                        else
                        {
                            s = String.Format("Schema.Publish(\"Deployment_Mode\",\"Development\");");
                        }
                        MainModel.Instance.Schema.ProcessObjects.Add(new ProcessObject { Tag = "Deployment_Mode", Order = count, Script = s });
                    }
                }
            }

            // Rechecks the tokens after the Deployment_Mode script has been added or replaced, and
            // requires every report to hold at least one token containing Deployment_Mode; both
            // problems are only logged.
            foreach (var report in MainModel.Instance.Schema.ReportObjects)
            {
                bool hasDeploymentMode = false;
                foreach (string r in m_documentWriter.ReadDocumentTags(report))
                {
                    string token = r;
                    string pattern = String.Format(@"Schema.Publish\s*\(\s*""{0}""", token);

                    ProcessObject src = MainModel.Instance.Schema.ProcessObjects.FirstOrDefault(x => x.ContainsTag(pattern));

                    if (src == null)
                    {
                        Log.Instance.WriteError(String.Format("Schema consistency error: report \"{0}\" contains token \"{1}\" that is not published by a logic script.", report, token));
                    }
                    if (!hasDeploymentMode)
                    {
                        //is the token containing the "Deployment_Mode" term
                        if (token.Contains("Deployment_Mode"))
                        {
                            hasDeploymentMode = true;
                        }
                    }
                }
                if (!hasDeploymentMode)
                {
                    Log.Instance.WriteError(String.Format("Report Template consistency error: report \"{0}\" does not contain <Deployment_Mode> token", report));
                }
            }

            // all script input tags must be present somewhere in source data objects
            foreach (var script in MainModel.Instance.Schema.ProcessObjects)
            {
                // Each input tag that a script reads must name a source data object, and that
                // object's SourceTag must name a non-placeholder source.
                foreach (string t in script.GetInputTags())
                {
                    SourceDataObject find = MainModel.Instance.Schema.SourceDataObjects.FirstOrDefault(x => x.Tag == t);
                    if (find == null)
                    {
                        Log.Instance.WriteError(String.Format("Schema consistency error: logic script \"{0}\" is referencing an unrecognized input data element named \"{1}\".", script.Tag, t));
                        pass |= pt;
                    }
                    else
                    {
                        if (MainModel.Instance.Schema.SourceObjects.FirstOrDefault(x => x.Tag == find.SourceTag && !x.FileInfo.IsPlaceholder) == null)
                        {
                            Log.Instance.WriteError(String.Format("Schema consistency error: input data element \"{0}\" is referencing an unrecognized input (source) file item \"{1}\".", find.Tag, find.SourceTag));
                            pass |= pt;
                        }
                    }
                }
            }

            // all source data objects must be referenced somewhere in the scripts
            foreach (var sdo in MainModel.Instance.Schema.SourceDataObjects)
            {
                // An input data element that no script reads through Schema.GetInput is only a
                // warning.
                string pattern = String.Format(@"Schema.GetInput\s*\(\s*""{0}""", sdo.Tag);

                if (!MainModel.Instance.Schema.ProcessObjects.Any(x => x.ContainsTag(pattern)))
                {
                    Log.Instance.WriteWarning(String.Format("Schema consistency warning: input data element \"{0}\" isn't used in any of the logic scripts.", sdo.Tag));
                }
            }

            // all input data objects must have a unique tag
            foreach (var sdo in MainModel.Instance.Schema.SourceDataObjects)
            {
                // GetTagCount must be exactly 1: 0 means the tag was not found, and 2 or more
                // means it is shared.
                var tagCount = MainModel.Instance.GetTagCount(sdo.Tag);
                if (tagCount != 1)
                {
                    Log.Instance.WriteError(String.Format("Schema consistency error: input data element \"{0}\" doesn't have a unique tag, found {1} matches.", sdo.Tag, tagCount));
                    pass |= pt;
                }
            }

            // each source script must not be blank and must run without errors
            foreach (var source in MainModel.Instance.Schema.SourceObjects
                .Where(x => !x.FileInfo.IsPlaceholder &&
                            (string.IsNullOrEmpty(x.Script) || m_logicExecutive.Execute(x).Any())))
            {
                // Reached for non-placeholder sources whose script is empty or whose Execute
                // returns a non-empty result; the selection itself runs each such source script
                // through the logic executive.
                Log.Instance.WriteError(String.Format("Schema consistency error: logic script \"{0}\" must not be blank and must compile and run successfully.", source.Tag));
                pass |= pt;
            }

            // publish orders must be unique
            var listOrders = MainModel.Instance.Schema.ProcessObjects.Select(p => p.Order);
            // Execution orders must be distinct: orders 1, 2, 2 give 3 objects but only 2 distinct
            // values, which is an error that lists all the orders.
            if (MainModel.Instance.Schema.ProcessObjects.Count() != listOrders.Distinct().Count())
            {
                Log.Instance.WriteError(String.Format("Schema consistency error: logic script execution order is ambiguous, execution order list: {0}.", String.Join(", ", listOrders)));
                pass |= pt;
            }

            // data mining info must be valid where applicable
            foreach (var sdo in MainModel.Instance.Schema.SourceDataObjects.Where(o => o.DataMiningInfo.SearchMethod == ScanMethod.ByColumnName))
            {
                // Only elements scanned by column name are checked; their source is found by
                // SourceTag and must list the element's column name among its labels.
                SourceObject so = MainModel.Instance.Schema.SourceObjects.FirstOrDefault(x => x.Tag == sdo.SourceTag);

                if (so == null)
                {
                    Log.Instance.WriteError(String.Format("Schema consistency error: data element \"{0}\" doesn't have a matching source file \"{1}\"", sdo, null));
                    pass |= pt;
                }
                else
                {
                    if (!so.ColumnLabels.Contains(sdo.DataMiningInfo.ColumnName))
                    {
                        Log.Instance.WriteError(String.Format("Schema consistency error: data element \"{0}\" scanned by column label \"{1}\" doesn't have a matching column label in source \"{2}\"", sdo.Tag, sdo.DataMiningInfo.ColumnName, so.Tag));
                        pass |= pt;
                    }
                }
            }

            // all sources must have identification script
            foreach (var source in MainModel.Instance.Schema.SourceObjects
                .Where(x => !x.FileInfo.IsPlaceholder &&
                            x.ScriptType == ScriptType.SourceValidation &&
                            (!x.EnumerateCodeLines().Any(l => l.Contains("Schema.Identify")) || x.Elements.Count == 0)))
            {
                // Non-placeholder sources of type SourceValidation fail when no code line mentions
                // Schema.Identify or when they define no elements.
                Log.Instance.WriteError(String.Format("Schema consistency error: source \"{0}\" identification script doesn't contain an invocation of \"Schema.Identify(...), or has no identification elements defined.\"", source.Tag));
                pass |= pt;
            }

            return !pass;
        }

        public SchemaStatusResult GetSchemaStatus()
        {
            // Starts as Complete_Valid and is only downgraded. Incomplete, from any structural
            // gap, takes precedence, because the consistency and environment checks run only while
            // the state is still Complete_Valid.
            var status = new SchemaStatusResult { State = SchemaState.Complete_Valid };

            if (!MainModel.Instance.Schema.SourceObjects.Any())
            {
                status.State = SchemaState.Incomplete;
                status.Messages.Add("Schema contains no input files.");
            }

            if (!MainModel.Instance.Schema.ProcessObjects.Any())
            {
                status.State = SchemaState.Incomplete;
                status.Messages.Add("Schema contains no data analysis logic scripts.");
            }

            if (!MainModel.Instance.Schema.ReportObjects.Any())
            {
                status.State = SchemaState.Incomplete;
                status.Messages.Add("Schema contains no output reports.");
            }

            foreach (var v in MainModel.Instance.Schema.ProcessObjects.Where(s => String.IsNullOrEmpty(s.Script)))
            {
                status.State = SchemaState.Incomplete;
                status.Messages.Add(String.Format("Schema contains an empty script '{0}'.", v));
            }

            // A non-placeholder source counts as incomplete when its script is empty or its text
            // nowhere contains Schema.Identify.
            foreach (var v in MainModel.Instance.Schema.SourceObjects.Where(s => !s.FileInfo.IsPlaceholder && (String.IsNullOrEmpty(s.Script) || !s.Script.Contains("Schema.Identify"))))
            {
                status.State = SchemaState.Incomplete;
                status.Messages.Add(String.Format("Schema contains an invalid identification script '{0}'.", v));
            }

            if (status.State == SchemaState.Complete_Valid)
            {
                // Running the consistency check here also logs its messages and may rewrite the
                // Deployment_Mode process object.
                if (!CheckSchemaConsistency())
                {
                    status.State = SchemaState.Complete_Invalid;
                }
            }

            if (status.State == SchemaState.Complete_Valid)
            {
                // Complete_Error reflects the stored environment result, which stays false until
                // TestEnvironmentIntegrity has passed.
                if (!m_environmentIntegrityTestPass)
                {
                    status.State = SchemaState.Complete_Error;
                }
            }

            return status;
        }

        private static bool ContainsDuplicateTags(IEnumerable<ModelBase> list, string category)
        {
            // Groups by tag and logs one line per tag used more than once, so tags a, b, a log
            // that "a" is used by 2 of the category. The result is true when any such group
            // exists.
            var duplicates = list.GroupBy(x => x.Tag)
                .Where(x => x.Count() > 1);
            foreach (var d in duplicates)
            {
                Log.Instance.WriteError(String.Format("The tag \"{0}\" is used by {1} {2}", d.Key, d.Count(), category));
            }
            return duplicates.Any();
        }


    }
}
