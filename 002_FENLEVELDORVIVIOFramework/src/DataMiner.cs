/*
 * Loads a source file (delimited text, an Excel sheet, or a Word or PDF document) into a DataTable
 * of string cells, then finds and extracts values from that table for schema elements. Scan clears
 * the table and picks a reader by file type through s_fileReaders; Parse must then run on the
 * filled table. Parse blanks DBNull cells and finds the column label row. For each element it then
 * finds an anchor cell by fixed position, label or regex, moves it by an offset in a direction,
 * and stores one value or a list. The label row state lives in instance fields: FindColumnLabelRow
 * sets them and FindAnchorByColumnName reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GemBox.Document;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class DataMiner : IDataMiner
    {
        /* ========================================================================== */

        public class CellLocation
        {
            /// <summary>
            /// Row and Column are zero-based table indexes. The class is mutable, and AdjustIndices
            /// shifts the instance it is given, so the caller's CellLocation changes.
            /// </summary>
            public int Row { get; set; }

            public int Column { get; set; }

            public CellLocation(int row, int column)
            {
                Row = row;
                Column = column;
            }

            /// <summary>
            /// Checks only that both indexes are non-negative; FillDataValues checks the table's
            /// upper bounds separately.
            /// </summary>
            public bool IsValid()
            {
                return ((Row >= 0) && (Column >= 0));
            }

            /// <summary>
            /// Returns a new instance on each call. This matters because FindAnchorByRegex and
            /// AdjustIndices modify the object they receive.
            /// </summary>
            public static CellLocation CreateInvalid()
            {
                return new CellLocation(-1, -1);
            }
        }

        /* ========================================================================== */

        public bool Scan(string fileName, SourceFileInfo fileInfo, DataTable table)
        {
            // Scan resets the table, fills it with the reader for fileInfo.FileType, and returns
            // true only when the result has at least one row and one column. The read failures
            // caught below are logged and give false; any other exception reaches the caller.
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            bool success = false;

            // Used only in log messages. When a tab name is set it is appended to the file name,
            // giving for example "data.xlsx - Sheet1".
            string identifyingName = (string.IsNullOrEmpty(fileInfo.ExcelTabName)) ? fileName : $"{fileName} - {fileInfo.ExcelTabName}";

            // Columns are cleared as well as rows so that each reader builds its own column set;
            // the readers add columns named A, B, C… as wider rows appear.
            table.Columns.Clear();
            table.Rows.Clear();

            try
            {
                // A type with no entry in s_fileReaders is logged and leaves the table empty.
                if (s_fileReaders.ContainsKey(fileInfo.FileType))
                {
                    s_fileReaders[fileInfo.FileType](fileName, fileInfo, table);

                    // A reader can finish without error and still produce nothing. For example, an
                    // Excel sheet with no used range yields one row and no columns, which is
                    // reported here as no data.
                    if (table.Rows.Count > 0 && table.Columns.Count > 0)
                    {
                        Log.Instance.WriteInfo($"Source file \"{identifyingName}\" was successfully scanned - read { table.Columns.Count } columns, { table.Rows.Count } rows.\r\n");
                        success = true;
                    }
                    else
                    {
                        Log.Instance.WriteError($"Source file \"{identifyingName}\" contains no data.");
                    }
                }
                else
                {
                    Log.Instance.WriteError($"Source file \"{identifyingName}\" is of an unknown type.");
                }
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so this handler must stay ahead
                // of the IOException one or its message would never be logged.
                Log.Instance.WriteError($"Source file \"{identifyingName}\" not found.");
            }
            catch (IOException ex)
            {
                Log.Instance.WriteError($"Unable to open source file \"{identifyingName}\". {ex.Message}.");
            }
            catch (UnauthorizedAccessException)
            {
                Log.Instance.WriteError($"Unable to open source file \"{identifyingName}\". The application is not authorized to access the file.");
            }
            catch (ArgumentException)
            {
                // Any ArgumentException thrown while reading is reported as a missing tab,
                // whatever its source.
                Log.Instance.WriteError($"Source file \"{identifyingName}\" does not contain the expected tab \"{fileInfo.ExcelTabName}\".");
            }
            catch (ExcelFormatException)
            {
                Log.Instance.WriteError($"Source file \"{identifyingName}\" is not a valid Excel file.");
            }

            return success;
        }


        /* ========================================================================== */


        public bool Parse(DataTable table, string sourceTag)
        {
            // Parses with no grid styling and no selected element.
            return Parse(table, sourceTag, null, null);
        }


        /// <summary>
        /// Returns true only when all of these hold: a schema source object with this tag exists,
        /// its label row is found or no labels are defined, and every element's anchor and value
        /// are located. After a failure it keeps processing the remaining elements, so every
        /// problem is logged. When dataGridStyler is given, it receives the row, the column, the
        /// cell kind, and whether the element's tag equals sourceElement.
        /// </summary>
        public bool Parse(DataTable table, string sourceTag, Action<int, int, DataCellType, bool> dataGridStyler, string sourceElement)
        {
            bool success = false;
            int totalColumns = table.Columns.Count;
            int totalRows = table.Rows.Count;

            // An empty table is rejected before any label state is reset.
            if ((totalColumns <= 0) || (totalRows <= 0))
            {
                Log.Instance.WriteError($"Data table is empty, {totalColumns} columns {totalRows} rows.");
                return false;
            }

            // Remove null source data values that corrupt metadata.
            RemoveNullsFromDataTable(table);

            // The column label order identifies metadata rows and columns.
            m_columnLabelsFound = false;
            // -1 marks that no label row has been found. The array is sized to the table width
            // because FindColumnLabelRow copies each row's cells into it.
            m_columnLabelsRow = -1;
            m_columnLabels = new string[totalColumns];

            // Pair source data with schema model elements (aka source objects) that defines
            // the source tag, data mining criteria, and target 'direct' and 'assigned' data.
            SourceObject sourceObject = MainModel.Instance.Schema.SourceObjects.FirstOrDefault(o => o.Tag == sourceTag);

            // An unknown tag leaves success false, and the method returns without logging an
            // error.
            if (sourceObject != null)
            {
                // Must run before the element loop, because FindAnchorByColumnName reads the label
                // row and the labels this call stores.
                success = FindColumnLabelRow(table, sourceObject.ColumnLabels, dataGridStyler);

                if (success)
                {
                    // When no labels are defined, FindColumnLabelRow returns true without
                    // searching. In that case -1 is stored here, and every ByColumnName element
                    // later fails.
                    sourceObject.ColumnLabelRow = m_columnLabelsRow;
                }
                else
                {
                    Log.Instance.WriteError($"Source file \"{sourceTag}\" no column label row found.");
                }

                // step 1 - reset and find data values
                foreach (var data in sourceObject.Elements.Union(MainModel.Instance.Schema.SourceDataObjects.Where(o => o.SourceTag == sourceTag)))
                {
                    // Values are cleared first because FillDataValues appends list values. The
                    // Union visits an object listed in both collections only once.
                    data.ClearDataValue();
                    // The search starts from an invalid location. A search method with no case in
                    // FindAnchorCell's switch therefore leaves the location invalid, and the
                    // element fails.
                    var coords = CellLocation.CreateInvalid();

                    var actionOk = FindAnchorCell(table, data, ref coords, dataGridStyler, sourceElement);
                    // A failed anchor skips value filling but does not stop the loop.
                    success &= actionOk;
                    if (!actionOk)
                    {
                        continue;
                    }

                    success &= FillDataValues(table, data, coords, dataGridStyler, sourceElement);
                }
            }

            if (success)
            {
                Log.Instance.WriteInfo($"Source file \"{sourceTag}\" was successfully parsed.");
            }

            return success;
        }


        /* ========================================================================== */


        private bool FindAnchorCell(DataTable table, SourceDataObject data, ref CellLocation coords, Action<int, int, DataCellType, bool> dataGridStyler, string selectedTag)
        {
            // Finds the anchor with the element's search method, styles it, then shifts coords by
            // DataOffset along Direction so that coords ends on the data cell. On failure, coords
            // is reset to the raw metadata row and column.
            bool success = false;

            // Keeps the metadata's own RowIndex and ColumnIndex for log messages and for restoring
            // coords on failure. The (0, 0) constructor arguments are overwritten by the
            // initializer.
            var originalLocation = new CellLocation(0, 0) { Row = (int)data.DataMiningInfo.RowIndex, Column = (int)data.DataMiningInfo.ColumnIndex };

            var cellStyle = DataCellType.Unidentified;

            switch (data.DataMiningInfo.SearchMethod)
            {
                case ScanMethod.ByFixedLocation:
                    coords = FindAnchorByFixedLocation(data);
                    cellStyle = DataCellType.AnchorCell;
                    break;

                case ScanMethod.ByColumnName:
                    coords = FindAnchorByColumnName(data);
                    cellStyle = DataCellType.AnchorCell;
                    break;

                case ScanMethod.ByRegExPattern:
                    coords = FindAnchorByRegex(table, data);
                    cellStyle = DataCellType.AnchorCell;
                    break;
            }

            if (coords.IsValid())
            {
                if (dataGridStyler != null)
                {
                    // The anchor is styled before the offset is applied, so the grid marks the
                    // anchor rather than the value cell.
                    dataGridStyler(coords.Row, coords.Column, cellStyle, selectedTag == data.Tag);
                }

                // Example: a label anchor at row 2, column 2 with Direction Down and DataOffset 1
                // becomes row 3, column 2. The shift fails only when it makes an index negative,
                // such as Up by 3 from row 2.
                if (AdjustIndices(data.DataMiningInfo.Direction, (int)data.DataMiningInfo.DataOffset, coords))
                {
                    success = true;
                }
            }

            if (!success)
            {
                // Column names are built from 1-based numbers, so a zero-based column is first
                // raised by one. A negative column has no letter name and is printed as a number.
                if (coords.Column >= 0)
                {
                    Log.Instance.WriteError($"Check metadata positional information for \"{data}\" ({GetExcelColumnName(originalLocation.Column)}:{originalLocation.Row}) referencing data at column {GetExcelColumnName(coords.Column + 1)} row {coords.Row + 1} ");
                }
                else
                {
                    Log.Instance.WriteError($"Check metadata positional information for \"{data}\" ({GetExcelColumnName(originalLocation.Column)}:{originalLocation.Row}) referencing data at column {coords.Column} row {coords.Row + 1} ");
                }

                // After a failure, callers see the raw metadata position rather than a partly
                // adjusted one.
                coords.Row = originalLocation.Row;
                coords.Column = originalLocation.Column;
            }

            return success;
        }


        /* ========================================================================== */


        private bool FillDataValues(DataTable table, SourceDataObject data, CellLocation coords, Action<int, int, DataCellType, bool> dataGridStyler, string selectedTag)
        {
            // coords already includes DataOffset. Only the upper bounds are checked here, because
            // FindAnchorCell has already rejected negative indexes.
            bool success = true;

            int totalColumns = table.Columns.Count;
            int totalRows = table.Rows.Count;

            if ((coords.Column < totalColumns) && (coords.Row < totalRows))
            {
                if (data.DataMiningInfo.IsList)
                {
                    // Data value assignment to a data object list (a unique object per data value assignment).
                    // Extract values from consecutively adjacent indices until we find a non data location that identifies the list.
                    while ((coords.Column < totalColumns) && (coords.Column >= 0) && (coords.Row >= 0) && (coords.Row < totalRows))
                    {
                        // The as cast stores null for a non-string cell. DBNull cells were already
                        // turned into empty strings by Parse.
                        data.ListValue.Add(table.Rows[coords.Row][coords.Column] as string);

                        if (dataGridStyler != null)
                        {
                            dataGridStyler(coords.Row, coords.Column, DataCellType.DataListValue, selectedTag == data.Tag);
                        }

                        // locate the next data cell
                        if (data.DataMiningInfo.ListOffset != 0)
                        {
                            // Each step moves ListOffset cells along Direction. For example, Down
                            // with ListOffset 1 from row 5 reads rows 5, 6, 7… until the index
                            // leaves the table.
                            AdjustIndices(data.DataMiningInfo.Direction, (int)data.DataMiningInfo.ListOffset, coords);
                        }
                        else
                        {
                            // With ListOffset 0 the location would never change. So after the
                            // first value the element is logged and reported as failed, and the
                            // loop ends.
                            success = false;
                            if (coords.Column >= 0)
                            {
                                Log.Instance.WriteError($"Check metadata positional information for \"{data}\" ({GetExcelColumnName((int)data.DataMiningInfo.ColumnIndex)}:{data.DataMiningInfo.RowIndex}) referencing data at column {GetExcelColumnName(coords.Column)} row {coords.Row + 1} ");
                            }
                            else
                            {
                                Log.Instance.WriteError($"Check metadata positional information for \"{data}\" ({(int)data.DataMiningInfo.ColumnIndex}:{data.DataMiningInfo.RowIndex}) referencing data at column {coords.Column} row {coords.Row + 1} ");
                            }

                            break;
                        }
                    }
                }
                else
                {
                    // Data value assignment to a singular data object.
                    data.SingleValue = table.Rows[coords.Row][coords.Column] as string;

                    if (dataGridStyler != null)
                    {
                        dataGridStyler(coords.Row, coords.Column, DataCellType.DataSingleValue, selectedTag == data.Tag);
                    }
                }
            }
            else
            {
                // The column is shown 1-based, and the table width is shown as its last column
                // name; five columns prints E.
                Log.Instance.WriteError($"Input element \"{data}\" references data at column {GetExcelColumnName(coords.Column + 1)} row {coords.Row + 1} . The source table contains {GetExcelColumnName(totalColumns)} columns {totalRows} rows");

                success = false;
            }

            return success;
        }


        /* ========================================================================== */


        private static CellLocation FindAnchorByFixedLocation(SourceDataObject data)
        {
            // RowIndex and ColumnIndex are 1-based and become zero-based table indexes. RowIndex 3
            // with ColumnIndex 2 gives row 2, column 1, which is Excel cell B3. A 0 in either
            // gives -1, which fails IsValid.
            return new CellLocation((int)data.DataMiningInfo.RowIndex - 1, (int)data.DataMiningInfo.ColumnIndex - 1);
        }


        /* ========================================================================== */


        private CellLocation FindAnchorByColumnName(SourceDataObject data)
        {
            // The anchor sits on the label row in the label's column; Direction and DataOffset
            // then move it to the data. Array.IndexOf returns the first match, so with a repeated
            // label the leftmost column wins.
            var coords = new CellLocation(m_columnLabelsRow, Array.IndexOf(m_columnLabels, data.DataMiningInfo.ColumnName));

            // The flag is checked because, when no row matched, m_columnLabels still holds the
            // last row scanned.
            if (!m_columnLabelsFound || !m_columnLabels.Contains(data.DataMiningInfo.ColumnName) || (coords.Column < 0) || (coords.Row < 0))
            {
                Log.Instance.WriteError($"Column label \"{data.DataMiningInfo.ColumnName}\" metadata for {data.GetType()} -> {data} was not found in source.");
                return CellLocation.CreateInvalid();
            }

            return coords;
        }


        /* ========================================================================== */


        private static CellLocation FindAnchorByRegex(DataTable table, SourceDataObject data)
        {
            Regex regEx;
            try
            {
                // The stored pattern goes through Regex.Unescape before it is compiled. An
                // ArgumentException while building the Regex is logged and gives an invalid
                // location.
                regEx = new Regex(Regex.Unescape(data.DataMiningInfo.RegExPattern), RegexOptions.Compiled);
            }
            catch (ArgumentException)
            {
                Log.Instance.WriteError($"Invalid regular expression for source data object \"{data}\".");
                return CellLocation.CreateInvalid();
            }

            CellLocation cell = CellLocation.CreateInvalid();

            // Cells are scanned row by row, left to right, so the first match in the topmost
            // matching row becomes the anchor, and no match leaves the location invalid. The
            // string cast relies on Parse having blanked DBNull cells.
            for (int row = 0; row < table.Rows.Count; row++)
            {
                for (int col = 0; col < table.Columns.Count; col++)
                {
                    if (regEx.IsMatch((string)table.Rows[row][col]))
                    {
                        cell.Row = row;
                        cell.Column = col;
                        break;
                    }
                }

                if (cell.IsValid())
                {
                    break;
                }
            }

            return cell;
        }


        /* ========================================================================== */


        private bool FindColumnLabelRow(DataTable table, IList<string> columnNamesToFind, Action<int, int, DataCellType, bool> dataGridStyler)
        {
            m_columnLabelsFound = false;

            // With no labels required, this returns true while the flag stays false. A true result
            // therefore does not mean ByColumnName lookups can succeed.
            if (!columnNamesToFind.Any())
            {
                Log.Instance.WriteWarning($"No column labels defined.");
                return true;
            }

            int row = 0;
            foreach (DataRow rowData in table.Rows)
            {
                int col = 0;

                foreach (var value in rowData.ItemArray)
                {
                    try
                    {
                        // col is incremented before the cast runs, so a cell that fails the cast
                        // still advances to the next slot and later labels keep their column
                        // positions.
                        m_columnLabels[col++] = (string)value;
                    }
                    catch (InvalidCastException)
                    {
                        Log.Instance.WriteError($"Error parsing line {row} token {col}.\r\n");
                    }
                }

                // A row matches when it contains every distinct label sought, in any order and
                // alongside other cells. Seeking Name and Qty, the row Id, Name, Qty gives an
                // intersection of 2, equal to the count. Only the first matching row is used.
                if (m_columnLabels.Intersect(columnNamesToFind).Count() == columnNamesToFind.Count)
                {
                    // the corresponding labels exist in this row.
                    m_columnLabelsFound = true;
                    m_columnLabelsRow = row;


                    if (dataGridStyler != null)
                    {
                        // Every cell of the label row is styled; the sought labels are marked
                        // differently from the other cells.
                        for (int column = 0; column < m_columnLabels.Length; column++)
                        {
                            if (columnNamesToFind.Any(l => l == m_columnLabels[column]))
                            {
                                dataGridStyler(m_columnLabelsRow, column, DataCellType.IdentifiedColumnLabel, false);
                            }
                            else
                            {
                                dataGridStyler(m_columnLabelsRow, column, DataCellType.ColumnLabelRow, false);
                            }
                        }
                    }
                    break;
                }

                row++;
            }

            return m_columnLabelsFound;
        }


        /* ========================================================================== */


        public static bool AdjustIndices(ScanDirection direction, int adj, CellLocation coords)
        {
            // Moves coords by adj cells along direction, subtracting for Up and Left; None leaves
            // it unchanged. It returns true when both indexes are non-negative and does not check
            // upper bounds.
            bool success = false;

            switch (direction)
            {
                case ScanDirection.None:
                    break;

                case ScanDirection.Up:
                    coords.Row -= adj;
                    break;

                case ScanDirection.Down:
                    coords.Row += adj;
                    break;

                case ScanDirection.Left:
                    coords.Column -= adj;
                    break;

                case ScanDirection.Right:
                    coords.Column += adj;
                    break;
            }

            if ((coords.Row >= 0) && (coords.Column >= 0))
            {
                success = true;
            }

            return success;
        }


        /* ========================================================================== */


        public static string GetExcelColumnName(int columnNumber)
        {
            // Same as GetColumnName; expects a 1-based column number.
            return GetColumnName(columnNumber);
        }


        /* ========================================================================== */


        private static readonly IDictionary<SourceFileType, Action<string, SourceFileInfo, DataTable>> s_fileReaders = new Dictionary<SourceFileType, Action<string, SourceFileInfo, DataTable>>()
        {
            { SourceFileType.Text, DataMiner.ReadTextFile },
            { SourceFileType.Excel, DataMiner.ReadExcelFile },
            { SourceFileType.Document, DataMiner.ReadDocumentFile }
        };
        /// <summary>
        /// While FindColumnLabelRow runs, this holds the labels of the row being examined. After a
        /// match it holds the label row, indexed by table column.
        /// </summary>
        private string[] m_columnLabels;
        private bool m_columnLabelsFound = false;
        /// <summary>
        /// Parse sets this to -1; once the labels are found it holds their zero-based table row.
        /// </summary>
        private int m_columnLabelsRow = 0;

        /* ========================================================================== */

        private static void ReadTextFile(string fileName, SourceFileInfo fileInfo, DataTable table)
        {
            // TextDelimiter lists delimiters separated by ';', and each one goes through
            // Regex.Unescape, so the setting \t;, splits on tab or comma. If no delimiters remain,
            // String.Split falls back to whitespace.
            string[] tokenDelimiters = fileInfo.TextDelimiter.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Regex.Unescape(s)).ToArray();

            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using (var stream = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                int columns = 0;
                while (!stream.EndOfStream)
                {
                    // StringSplitOptions.None keeps empty fields, so adjacent delimiters still
                    // take a column and field positions stay fixed.
                    string[] values = stream.ReadLine().Replace(@"[^\x20-\x7e]", string.Empty).Split(tokenDelimiters, StringSplitOptions.None);

                    // Columns grow to the widest row seen so far. A shorter row leaves its later
                    // cells DBNull, and Parse turns those into empty strings. For example, lines
                    // of 2 and then 4 fields create columns A and B, then C and D.
                    while (values.Length > columns)
                    {
                        columns++;
                        table.Columns.Add(GetColumnName(columns));
                    }

                    table.Rows.Add(values);
                }
            }
        }


        /* ========================================================================== */

        private static void ReadDocumentFile(string fileName, SourceFileInfo fileInfo, DataTable dataTable)
        {
            var documentLines = ReadDocumentContents(fileName);

            // The document becomes one column of text lines. The second column holds the caption
            // Filename in row 0 and the file path in row 1. A document with fewer than two lines
            // gets no file entry.
            dataTable.Columns.Add("LINES");
            dataTable.Columns.Add("FILE");
            foreach (var line in documentLines)
            {
                // Only LINES is given a value; FILE cells stay DBNull until Parse blanks them.
                dataTable.Rows.Add(new object[] { line });
            }

            if (dataTable.Rows.Count >= 2)
            {
                dataTable.Rows[0]["FILE"] = "Filename";
                dataTable.Rows[1]["FILE"] = fileName;
            }
        }

        private static List<string> ReadDocumentContents(string fileName)
        {
            var documentLines = new List<string>();

            // The extension test is case-sensitive. A file that is neither Word nor PDF yields no
            // lines, and Scan then reports it as containing no data.
            if (fileName.EndsWith(".doc") || fileName.EndsWith(".docx"))
            {
                var document = DocumentModel.Load(fileName);
                // Empty lines are dropped, so table row numbers count only non-empty lines.
                documentLines.AddRange(document.Content.ToString().Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            }
            else if (fileName.EndsWith(".pdf")) 
            {
                using (var stream = System.IO.File.OpenRead(fileName))
                {
                    // This using statement has no braces, so it covers the following foreach, and
                    // the document is disposed after all pages are read.
                    using (var doc = UglyToad.PdfPig.PdfDocument.Open(stream))                    

                    foreach (var page in doc.GetPages())
                    {
                        // Letters are grouped into words and then into text blocks by layout
                        // analysis, and lines are added block by block for each page.
                        var words = NearestNeighbourWordExtractor.Instance.GetWords(page.Letters);
                        var textBlocks = DocstrumBoundingBoxes.Instance.GetBlocks(words);

                        foreach (var block in textBlocks)
                        {
                            documentLines.AddRange(block.Text.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                }
            }

            return documentLines;
        }


        /* ========================================================================== */

        private static void ReadExcelFile(string fileName, SourceFileInfo fileInfo, DataTable table)
        {
                // The sheet is returned as object, and the dynamic cast chooses the FillDataTable
                // overload at run time from its actual type, EPPlus ExcelWorksheet or NPOI ISheet.
                // Any other type fails at run time.
                object sheet = ExcelFile.GetSheetByName(fileName, fileInfo.ExcelTabName);

                FillDataTable(table, (dynamic)sheet);
        }     


        /* ========================================================================== */


        private static void FillDataTable(DataTable table, OfficeOpenXml.ExcelWorksheet sheet)
        {
            int columnCount = 0;

            if (sheet.Dimension != null)
            {
                // EPPlus rows and columns are 1-based. The loop keeps a zero-based counter and
                // reads row rowNumber + 1, so the used rows fill table rows from 0 until the
                // padding below shifts them down.
                for (int rowNumber = sheet.Dimension.Start.Row - 1; rowNumber < sheet.Dimension.End.Row; rowNumber++)
                {
                    // Columns always start at A and run to the last used column, even when the
                    // used range starts further right, so table column indexes match Excel
                    // columns.
                    var endColumn = sheet.Dimension.End.Column;
                    while (endColumn > columnCount)
                    {
                        columnCount++;
                        table.Columns.Add(GetColumnName(columnCount), typeof(string));
                    }

                    // keep columnCount as a previous column max value
                    var values = new string[endColumn];
                    for (int i = 0; i < endColumn; i++)
                    {
                        var cell = sheet.Cells[rowNumber + 1, i + 1];

                        if (cell.Value is DateTime)
                        {
                            // Dates become their OLE Automation serial number written as text.
                            values[i] = ((DateTime)cell.Value).ToOADate().ToString();
                        }
                        else
                        {
                            values[i] = "";

                            if ((cell != null) && (cell.Value != null))
                            {
                                values[i] = cell.Value.ToString();
                            }
                        }
                    }

                    table.Rows.Add(values);
                }

                // Pad all preceding Excel rows containing no relevant data 
                // to ensure that the next scan coordinates align with Excel coordinates.
                for (int columnIndex = 0; columnIndex < sheet.Dimension.Start.Row - 1; columnIndex++)
                {
                    // Example: a used range that starts at row 4 first fills table rows from 0.
                    // Three blank rows are then inserted at the top, so Excel row 4 becomes table
                    // row 3, the Excel row minus one.
                    table.Rows.InsertAt(table.NewRow(), 0);
                }
            }
            else
            {
                // Add at least one row per sheet to provide a basis for zipping from end of verifier (.emb) to recipient.
                var row = table.NewRow();
                // This row has no columns, so Scan reports the sheet as containing no data.
                table.Rows.Add(row);
            }
        }


        /* ========================================================================== */


        private static void FillDataTable(DataTable table, NPOI.SS.UserModel.ISheet sheet)
        {
            int columnCount = 0;

            // A null row inside the range is added as a blank row. A row whose cells are all empty
            // strings is not added.
            for (int rowNumber = (int)sheet.FirstRowNum; rowNumber <= (int)sheet.LastRowNum; rowNumber++)
            {
                NPOI.SS.UserModel.IRow currentRow = sheet.GetRow(rowNumber);

                if (currentRow != null)
                {
                    // LastCellNum is one past the last cell index, so it equals the number of
                    // columns this row needs.
                    while (currentRow.LastCellNum > columnCount)
                    {
                        columnCount++;
                        table.Columns.Add(GetColumnName(columnCount), typeof(string));
                    }

                    // keep columnCount as a previous column max value
                    var values = new string[columnCount];

                    int usedCells = 0;
                    for (int cn = 0; cn < currentRow.LastCellNum; cn++)
                    {
                        NPOI.SS.UserModel.ICell cell = currentRow.GetCell(cn);
                        if (cell != null)
                        {
                            // Each cell is switched to a string cell in the loaded sheet before it
                            // is read, so every value arrives as text.
                            cell.SetCellType(NPOI.SS.UserModel.CellType.String);
                            values[cn] = cell.StringCellValue;
                            if (values[cn] != "")
                            {
                                usedCells++;
                            }
                        }
                    }

                    if (usedCells > 0)
                    {
                        table.Rows.Add(values);
                    }
                }
                else
                {
                    var row = table.NewRow();
                    table.Rows.Add(row);
                }
            }

            // Pad all preceding Excel rows containing no relevant data 
            // to ensure that the next scan coordinates align with Excel coordinates.
            for (int columnIndex = 0; columnIndex < sheet.FirstRowNum; columnIndex++)
            {
                // NPOI indexes are zero-based. FirstRowNum 2 inserts two blank rows, so sheet row
                // index 2 stays at table row 2.
                table.Rows.InsertAt(table.NewRow(), 0);
            }
        }


        /* ========================================================================== */


        private static void RemoveNullsFromDataTable(DataTable table)
        {
            // DBNull cells become empty strings. This keeps the string casts in FindColumnLabelRow
            // and FindAnchorByRegex from throwing, and single and list values read as text.
            for (int row = 0; row < table.Rows.Count; row++)
            {
                for (int col = 0; col < table.Columns.Count; col++)
                {
                    if (table.Rows[row][col] == DBNull.Value)
                    {
                        table.Rows[row][col] = string.Empty;
                    }
                }
            }
        }


        /* ========================================================================== */


        public static string GetColumnName(int columnNumber)
        {
            // Converts a 1-based number to column letters in bijective base 26 (A=1, Z=26, AA=27).
            // For 28, 27 % 26 = 1 gives B and (28 - 1) / 26 = 1 remains; then 0 gives A, producing
            // AB. Zero or a negative number returns an empty string.
            int dividend = columnNumber;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = ((dividend - modulo) / 26);
            }

            return columnName;
        }

    }
}
