/*
 * A three-state enum. Used is 0, so default(OutputValueUsage) is Used.
 */
namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
	public enum OutputValueUsage
	{
		Used,
		Unused,
		Missing
	}
}
