/*
 * Checks that ExcelFile.GetSheetNames lists sheet names in workbook order from both legacy .xls
 * and .xlsx files. For each format, NPOI builds a real workbook and writes it to a temporary file.
 */
using System.IO;
using FENLEVEL.DORVIVIO.Framework;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class ExcelFileTests
    {
        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ListsTheSheetNamesOfAWorkbook(string extension)
        {
            IWorkbook workbook = extension == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            workbook.CreateSheet("Summary").CreateRow(0).CreateCell(0).SetCellValue("x");
            // "Detail" gets no rows, so the expected list shows that an empty sheet is still
            // named.
            workbook.CreateSheet("Detail");
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            using (var stream = File.Create(file))
                workbook.Write(stream);

            Assert.Equal(new[] { "Summary", "Detail" }, ExcelFile.GetSheetNames(file));
        }
    }
}
