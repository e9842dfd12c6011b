/*
 * Declares an analyzer that finds source objects in a file, runs analysis over script sources, and
 * generates reports.
 */
using System.Collections.Generic;

namespace FENLEVEL.DORVIVIO.Framework
{
    public interface IAnalyzer
    {
        IEnumerable<SourceObject> IdentifySourceFile(string fileName);

        AnalysisResult RunAnalysis(IEnumerable<ScriptSource> sources);

        void GenerateReports(string reportDirectory, IEnumerable<string> files, IEnumerable<string> featureKeys, bool autoshutdown = false);
    }
}
