/*
 * Contract for reading a report object from a path and listing its tokens and unused tokens.
 */
using System.Collections.Generic;
using FENLEVEL.DORVIVIO.Framework;


namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	public interface IReportObjectFactory
	{
		ReportObject Read(string path);
		IEnumerable<string> ReadTokens(ReportObject report);
		IEnumerable<string> ReadUnusedTokens(ReportObject report);
	}
}
