/*
 * Ways a scan locates data: fixed position, column name, or regex pattern.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public enum ScanMethod
    {
        ByFixedLocation = 0,
        ByColumnName = 1,
        ByRegExPattern = 2
    }
}
