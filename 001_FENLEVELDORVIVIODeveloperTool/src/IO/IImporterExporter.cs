/*
 * Contract for writing to a file or string and reading from a file, each returning a string.
 */
namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
	public interface IImporterExporter
	{
		string WriteToFile(string path);
		string WriteToString();
		string ReadFromFile(string path);
	}
}
