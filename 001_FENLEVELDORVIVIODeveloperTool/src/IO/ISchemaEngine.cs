/*
 * Contract for report generation, source file identification, script analysis, executable
 * generation and consistency checks.
 */
using System.Collections.Generic;
using FENLEVEL.DORVIVIO.Framework;


namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	public interface ISchemaEngine
	{
		/// <summary>
		/// autoshutdown defaults to false when callers omit it.
		/// </summary>
		void GenerateReports(IEnumerable<string> files, bool autoshutdown = false);
		IEnumerable<SourceObject> IdentifySourceFile(string fileName);
		AnalysisResult RunAnalysis(IEnumerable<ScriptSource> sources);
		void GenerateExecutable(string fileName);
		CheckConsistencyResult CheckConsistency();
	}
}
