/*
 * Kinds of source file that a SourceFileInfo can describe.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public enum SourceFileType
    {
        Excel = 0,
        Text = 1,
        Document = 2
    }
}
