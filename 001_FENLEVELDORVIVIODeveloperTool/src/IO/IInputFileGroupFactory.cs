/*
 * Contract for creating input file groups from one file name or from source objects.
 */
using System.Collections.Generic;
using FENLEVEL.DORVIVIO.Framework;


namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	public interface IInputFileGroupFactory
	{
		IInputFileGroup Create(string fileName);
		IEnumerable<IInputFileGroup> Create(IEnumerable<SourceObject> files);
	}
}
