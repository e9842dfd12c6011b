/*
 * Directions for a scan, with None as the zero default.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public enum ScanDirection
    {
        None = 0,
        Left = 1,
        Right = 2,
        Up = 3,
        Down = 4
    }
}
