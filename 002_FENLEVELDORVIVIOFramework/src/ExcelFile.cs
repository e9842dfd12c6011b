/*
 * Opens Excel workbooks to read their sheet names or one sheet, using NPOI's HSSFWorkbook for
 * binary .xls files and EPPlus's ExcelPackage for .xlsx files. Each public lookup tries the reader
 * that matches the extension first and the other reader second, and keeps the first usable result.
 * A reader reports that the file is not its format by returning null or an empty list. If neither
 * reader succeeds, the caller gets an ExcelFormatException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using OfficeOpenXml;
using FENLEVEL.DORVIVIO.Framework.Extensions;

namespace FENLEVEL.DORVIVIO.Framework
{
    public static class ExcelFile
    {
        /// <summary>
        /// The result is an NPOI ISheet or an EPPlus ExcelWorksheet, depending on which reader
        /// recognised the file, so callers must check its type.
        /// </summary>
        public static object GetSheetByName(string fileName, string sheetName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            if (sheetName == null)
                throw new ArgumentNullException("sheetName");

            object sheet = null;

            // Determine the Excel version

            List<Func<string, string, object>> getFuncs = new List<Func<string, string, object>>();

            // The extension only sets the order. For example "Report.XLS" matches
            // case-insensitively and tries the binary reader first, while "data.xlsm" tries EPPlus
            // first.
            if (Path.GetExtension(fileName).Equals(".xls", StringComparison.CurrentCultureIgnoreCase))
            {
                getFuncs.Add(GetSheetByNameXls);
                getFuncs.Add(GetSheetByNameXlsx);
            }
            else
            {
                getFuncs.Add(GetSheetByNameXlsx);
                getFuncs.Add(GetSheetByNameXls);
            }

            // Select is lazy and FirstOrDefault stops at the first non-null sheet, so the second
            // reader opens the file only when the first returned null. An exception from the first
            // reader, such as sheet not found, ends the lookup.
            sheet = getFuncs.Select(f => f(fileName, sheetName)).FirstOrDefault(s => s != null);

            if (sheet == null)
                throw new ExcelFormatException();

            return sheet;
        }

        public static IEnumerable<string> GetSheetNames(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            List<Func<string, IEnumerable<string>>> getFuncs = new List<Func<string, IEnumerable<string>>>();

            if (Path.GetExtension(fileName).Equals(".xls", StringComparison.CurrentCultureIgnoreCase))
            {
                getFuncs.Add(GetSheetNamesXls);
                getFuncs.Add(GetSheetNamesXlsx);
            }
            else
            {
                getFuncs.Add(GetSheetNamesXlsx);
                getFuncs.Add(GetSheetNamesXls);
            }

            // Both readers signal a wrong format with an empty list, so a workbook that yields no
            // names falls through to the next reader, and then to the exception.
            var sheets = getFuncs.Select(f => f(fileName)).FirstOrDefault(l => l.Any());

            if (sheets == null)
                throw new ExcelFormatException();

            return sheets;
        }

        /// <summary>
        /// Only the extension is checked, so a missing or corrupt file named like a workbook still
        /// returns true.
        /// </summary>
        public static bool IsExcelFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            string extension = Path.GetExtension(fileName);

            return extension.Equals(".xls", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".xlsx", StringComparison.InvariantCultureIgnoreCase)
                || extension.Equals(".xlsm", StringComparison.InvariantCultureIgnoreCase);
        }

        private static IEnumerable<string> GetSheetNamesXls(string fileName)
        {
            List<string> sheetNames = new List<string>();

            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // NPOI throws OfficeXmlFileException when the stream is an OOXML package,
                    // which the catch turns into an empty result. Other failures propagate.
                    sheetNames.AddRange((new HSSFWorkbook(stream)).EnumerateSheets());
                }
            }
            catch (NPOI.POIFS.FileSystem.OfficeXmlFileException)
            {
                // not a binary xls file
            }

            return sheetNames;
        }

        private static IEnumerable<string> GetSheetNamesXlsx(string fileName)
        {
            List<string> sheetNames = new List<string>();

            try
            {
                using (ExcelPackage package = new ExcelPackage(new FileInfo(fileName)))
                {
                    sheetNames.AddRange(package.Workbook.Worksheets.Select(s => (s).Name));
                }
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (IOException)
            {
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception)
            {
                // ignore everything else
            }

            return sheetNames;
        }

        private static ISheet GetSheetByNameXls(string fileName, string sheetName)
        {
            ISheet sheet = null;

            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(stream);
                    sheet = workbook.GetSheet(sheetName);

                    // A binary workbook without the sheet throws instead of returning null, so the
                    // caller reports a missing sheet rather than trying the other reader.
                    if (sheet == null)
                    {
                        throw new ArgumentException("Sheet not found.", "sheetName");
                    }
                }
            }
            catch (NPOI.POIFS.FileSystem.OfficeXmlFileException)
            {
                // not a binary xls file
            }

            return sheet;
        }

        private static ExcelWorksheet GetSheetByNameXlsx(string fileName, string sheetName)
        {
            ExcelWorksheet resultSheet = null;

            try
            {
                var package = new ExcelPackage(new FileInfo(fileName));
                if (package != null)
                {
                    var workbook = package.Workbook;
                    // A null or empty sheet name, or a workbook with no worksheets, leaves the
                    // result null, which sends the caller on to the binary reader.
                    if (workbook != null && workbook.Worksheets.Count > 0 && !string.IsNullOrEmpty(sheetName))
                    {
                        // First throws InvalidOperationException when no name matches exactly, and
                        // the catch turns that into the same ArgumentException the binary reader
                        // throws.
                        resultSheet = workbook.Worksheets.First(x => x.Name == sheetName);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new ArgumentException("Sheet not found.", "sheetName", ex);
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (IOException)
            {
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch (Exception)
            {
                //In case there is no "xlsx compatible file exception" returns null
            }

            return resultSheet;
        }
    }
}
