using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Identifies input files, runs the schema's analysis scripts on them and writes the reports.
    /// </summary>
    public class AnalysisControl : IAnalyzer
    {
        /// <summary>
        /// The program carries an embedded schema or not for its whole life, so this is read once.
        /// </summary>
        private static readonly Lazy<bool> s_devToolMode = new Lazy<bool>(() => new DiagnosticControl(null).IsDevToolMode());

        private IDataMiner m_dataMiner;
        private ILogicExecutive m_logicExecutive;
        private IBuiltInTest m_builtInTest;
        private IDocumentWriter m_documentWriter;

        public AnalysisControl(IAccounting accounting, IDataMiner dataMiner, ILogicExecutive logicExecutive, IBuiltInTest builtInTest, IDocumentWriter documentWriter)
        {
            m_dataMiner = dataMiner;
            m_logicExecutive = logicExecutive;
            m_builtInTest = builtInTest;
            m_documentWriter = documentWriter;

            m_logicExecutive.ScriptTerminated += (s, e) =>
                Log.Instance.WriteWarning(string.Format("Script \"{0}\" terminated with code {1}.", e.ScriptTag, e.ErrorCode));
        }

        /// <summary>
        /// True when the program carries no embedded schema, that is when it runs as the
        /// development tool rather than as a generated analysis app.
        /// </summary>
        public static bool BitIsDevToolMode()
        {
            return s_devToolMode.Value;
        }

        public IEnumerable<SourceObject> IdentifySourceFile(string fileName)
        {
            var identified = new List<SourceObject>();

            // Each tab of a workbook is its own source object, so one file can match several.
            foreach (var source in MainModel.Instance.Schema.SourceObjects.Where(s => !s.FileInfo.IsPlaceholder).ToList())
            {
                if (Identify(source, fileName))
                {
                    Log.Instance.WriteInfo(string.Format("File \"{0}\" was identified as \"{1}\".", fileName, source.Tag));
                    identified.Add(source);
                }
            }

            return identified;
        }

        public AnalysisResult RunAnalysis(IEnumerable<ScriptSource> sources)
        {
            var result = new AnalysisResult();

            foreach (var scriptSource in sources)
            {
                var source = MainModel.Instance.Schema.SourceObjects.FirstOrDefault(s => s.Tag == scriptSource.Tag);
                // Running the identification script also records the file for the "Filename" info.
                scriptSource.FileIdentificationValidated = source != null && Identify(source, scriptSource.File);

                if (!scriptSource.FileIdentificationValidated)
                {
                    Log.Instance.WriteWarning(string.Format("File \"{0}\" was not validated as \"{1}\".", scriptSource.File, scriptSource.Tag));
                }
            }

            foreach (var script in MainModel.Instance.Schema.ProcessObjects.Where(p => !p.IsLibrary).OrderBy(p => p.Order).ToList())
            {
                result.SetScriptResult(script.Tag, !m_logicExecutive.Execute(script).Any());
            }

            return result;
        }

        public void GenerateReports(string reportDirectory, IEnumerable<string> files, IEnumerable<string> featureKeys, bool autoshutdown = false)
        {
            ModelIdentityInfo.DeploymentMode = BitIsDevToolMode() ? "Development" : "Production";

            if (!m_builtInTest.RunPrerequisiteTests())
            {
                throw new BuiltInTestException();
            }

            var sources = files.SelectMany(f => IdentifySourceFile(f).Select(s => new ScriptSource { Tag = s.Tag, File = f })).ToList();
            RunAnalysis(sources);

            var errors = new List<string>();
            var reports = MainModel.Instance.Schema.ReportObjects.Where(r => string.IsNullOrWhiteSpace(r.FeatureKey) || featureKeys.Contains(r.FeatureKey));
            foreach (var report in reports.ToList())
            {
                try
                {
                    var tags = m_documentWriter.ReadDocumentTags(report).ToList();
                    var data = new Dictionary<string, IEnumerable<string>>();
                    foreach (var output in MainModel.Instance.Schema.OutputDataObjects.Where(o => tags.Contains(o.Tag)))
                    {
                        data[output.Tag] = output.GetValueList();
                    }

                    var fileName = report.GetUniqueFileName(reportDirectory);
                    m_documentWriter.GenerateDocument(fileName, report, data);
                    Log.Instance.WriteInfo(string.Format("Report \"{0}\" was written to {1}.", report, fileName));
                }
                catch (Exception ex)
                {
                    var error = string.Format("Report \"{0}\" could not be generated: {1}", report, ex.Message);
                    Log.Instance.WriteError(error);
                    errors.Add(error);
                }
            }

            if (errors.Any())
            {
                throw new ReportGenerationException(errors);
            }

            if (autoshutdown)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Scans the file as the source describes it (Excel tab, text delimiter) and parses it, so
        /// the source's data objects hold the file's values; then its identification script, run
        /// on the file and tab, must run cleanly and call Schema.Identify(true).
        /// </summary>
        private bool Identify(SourceObject source, string fileName)
        {
            var table = new DataTable();
            if (!m_dataMiner.Scan(fileName, source.FileInfo, table))
            {
                return false;
            }

            m_dataMiner.Parse(table, source.Tag);
            return !m_logicExecutive.Execute(source, fileName, source.FileInfo.ExcelTabName).Any()
                && m_logicExecutive.InputIdentified;
        }
    }
}
