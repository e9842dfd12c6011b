using System.Collections.Generic;

using NPOI.HSSF.UserModel;

namespace FENLEVEL.DORVIVIO.Framework.Extensions
{
    /// <summary>
    /// Contains convenient extension methods for NPOI.
    /// </summary>
    /// <remarks>
    /// These extension methods are intended for small operations. If more complex or
    /// more extensive behavior is desired, it is recommended to customize the base NPOI
    /// infrastructure.
    /// </remarks>
    public static class NpoiExtensions
    {
        /// <summary>
        /// Enumerates the tab sheet names in the specified workbook.
        /// </summary>
        /// <param name="workbook">A <see cref="HSSFWorkbook"/> object.</param>
        /// <returns>A list of sheet name values.</returns>
        public static IEnumerable<string> EnumerateSheets(this HSSFWorkbook workbook)
        {
            // This is a lazy iterator. A null workbook fails only on first enumeration, and
            // NumberOfSheets is reread on each step. Names come out in workbook index order. Only
            // HSSF workbooks are accepted.
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                yield return workbook.GetSheetName(i);
            }
        }
    }
}
