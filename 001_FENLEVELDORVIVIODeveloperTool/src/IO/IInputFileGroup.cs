/*
 * Contract for an input file path with its files, sample file name, tag and tab flag.
 */
using System.Collections.Generic;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;


namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	public interface IInputFileGroup
	{
		bool HasTabs { get; }
		IList<InputFile> Files { get; }
		string FullPath { get; set; }
		string SampleFileName { get; }
		string Tag { get; }
	}
}
