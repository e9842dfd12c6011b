/*
 * Tests DataMiner, which scans text, workbook, PDF and Word files into a DataTable and then parses
 * element values out of that table for a source. Three helpers are shared with the other test
 * classes. TempFile gives a fresh temp path, Element builds an element with its mining settings,
 * and SetUpSource resets the shared schema and registers one source with its elements. Each test
 * writes its own fixture file and sets up a source. It then checks element values after Scan and
 * Parse, or checks the table rows left by Scan alone. The last test checks that Scan returns false
 * for an unknown file type and for a missing file.
 */
using System.Data;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace FENLEVEL.DORVIVIO.Tests
{
    public class DataMiningTests
    {
        /// <summary>
        /// Same cells as the CSV lines in the text test, with three columns per row; row 1, column
        /// 2 as the tests address it holds "Pump 7".
        /// </summary>
        private static readonly string[][] Grid =
        {
            new[] { "Report", "Pump 7", "" },
            new[] { "Name", "Value", "Unit" },
            new[] { "Flow", "12.5", "l/s" },
            new[] { "Head", "30", "m" },
            new[] { "Total:", "42.5", "" },
        };

        internal static string TempFile(string extension)
        {
            // Only a path is returned; no file is created, which
            // UnknownFileTypeAndMissingFileAreNotScanned uses to get a missing file.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        }

        /// <summary>
        /// Defaults are zero indexes, empty strings, no direction and no list, so a caller sets
        /// only what its ScanMethod uses.
        /// </summary>
        internal static SourceDataObject Element(string tag, ScanMethod method, uint row = 0, uint column = 0, string name = "", string regex = "",
            ScanDirection direction = ScanDirection.None, uint offset = 0, bool list = false, uint listOffset = 0)
        {
            return new SourceDataObject
            {
                Tag = tag,
                DataMiningInfo = new DataMiningControl
                {
                    SearchMethod = method, RowIndex = row, ColumnIndex = column, ColumnName = name, RegExPattern = regex,
                    Direction = direction, DataOffset = offset, IsList = list, ListOffset = listOffset
                }
            };
        }

        /// <summary>
        /// A schema holding one source with the given file info, labels and elements, as the tool builds it.
        /// </summary>
        internal static SourceObject SetUpSource(string tag, SourceFileInfo fileInfo, string[] labels, params SourceDataObject[] elements)
        {
            // Every call starts from an empty schema holding only this source, so tests that build
            // a schema again discard earlier changes.
            MainModel.Instance.Schema.Reset();
            var source = new SourceObject { Tag = tag, FileInfo = fileInfo };
            source.ColumnLabels.AddRange(labels);
            foreach (var element in elements)
            {
                // Each element takes the source's tag and is added both to the source and to the
                // schema-wide element list.
                element.SourceTag = tag;
                source.Elements.Add(element);
                MainModel.Instance.Schema.SourceDataObjects.Add(element);
            }
            MainModel.Instance.Schema.SourceObjects.Add(source);
            return source;
        }

        private static bool ScanAndParse(string file, SourceObject source, DataTable table)
        {
            var miner = new DataMiner();
            // Parse runs only when Scan succeeded, and the result is false if either step fails.
            return miner.Scan(file, source.FileInfo, table) && miner.Parse(table, source.Tag);
        }

        [Fact]
        public void TextFileElementsAreFoundByLocationColumnNameRegexAndList()
        {
            var file = TempFile(".csv");
            // Trailing commas keep three columns on every line, matching Grid.
            File.WriteAllLines(file, new[] { "Report,Pump 7,", "Name,Value,Unit", "Flow,12.5,l/s", "Head,30,m", "Total:,42.5," });
            var title = Element("Title", ScanMethod.ByFixedLocation, row: 1, column: 2);
            // Starting one row below the "Value" header as a list yields "12.5", "30" and "42.5".
            var values = Element("Values", ScanMethod.ByColumnName, name: "Value", direction: ScanDirection.Down, offset: 1, list: true, listOffset: 1);
            // The pattern matches only a cell that is exactly "Total:", and one cell to the right
            // holds "42.5".
            var total = Element("Total", ScanMethod.ByRegExPattern, regex: "^Total:$", direction: ScanDirection.Right, offset: 1);
            var source = SetUpSource("Csv", new SourceFileInfo { FileType = SourceFileType.Text, TextDelimiter = "," }, new[] { "Name", "Value" }, title, values, total);

            Assert.True(ScanAndParse(file, source, new DataTable()));
            Assert.Equal("Pump 7", title.SingleValue);
            Assert.Equal(new[] { "12.5", "30", "42.5" }, values.ListValue);
            Assert.Equal("42.5", total.SingleValue);
            Assert.Equal(1, source.ColumnLabelRow);
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void WorkbookTabElementsAreFound(string extension)
        {
            IWorkbook workbook = extension == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            // "Other" comes first, so finding the values shows the scan picks the sheet by
            // ExcelTabName rather than by position.
            workbook.CreateSheet("Other");
            var sheet = workbook.CreateSheet("Data");
            for (int r = 0; r < Grid.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < Grid[r].Length; c++)
                    row.CreateCell(c).SetCellValue(Grid[r][c]);
            }
            var file = TempFile(extension);
            using (var stream = File.Create(file))
                workbook.Write(stream);
            var title = Element("Title", ScanMethod.ByFixedLocation, row: 1, column: 2);
            // Two rows below the "Unit" header are "l/s" and then "m", so offset 2 gives "m".
            var head = Element("Units", ScanMethod.ByColumnName, name: "Unit", direction: ScanDirection.Down, offset: 2);
            var source = SetUpSource("Book-Data", new SourceFileInfo { FileType = SourceFileType.Excel, ExcelTabName = "Data" }, new[] { "Name", "Unit" }, title, head);

            Assert.True(ScanAndParse(file, source, new DataTable()));
            Assert.Equal("Pump 7", title.SingleValue);
            Assert.Equal("m", head.SingleValue);
        }

        [Fact]
        public void PdfLinesAreScannedWithTheFileName()
        {
            var builder = new PdfDocumentBuilder();
            var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            // PDF coordinates grow upward, so the line at y 780 sits above the one at y 500.
            page.AddText("Inspection report", 12, new PdfPoint(40, 780), font);
            page.AddText("Result PASSED", 12, new PdfPoint(40, 500), font);
            var file = TempFile(".pdf");
            File.WriteAllBytes(file, builder.Build());
            // With no direction or offset, the expected value is the whole matching line itself.
            var result = Element("Result", ScanMethod.ByRegExPattern, regex: "^Result");
            var source = SetUpSource("Pdf", new SourceFileInfo { FileType = SourceFileType.Document }, new string[0], result);

            var table = new DataTable();
            Assert.True(ScanAndParse(file, source, table));
            Assert.Equal("Result PASSED", result.SingleValue);
            // Row 0 holds the "Filename" heading, as the Word test shows, so row 1 carries the
            // file path.
            Assert.Equal(file, table.Rows[1]["FILE"]);
        }

        [Fact]
        public void WordDocumentGivesOneRowPerNonEmptyLine()
        {
            var file = TempFile(".docx");
            using (var document = WordprocessingDocument.Create(file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var body = new Body();
                // The empty middle paragraph gives no row, so two rows are expected.
                foreach (var text in new[] { "Work order 12", "", "Closed by <NAME>" })
                    body.AppendChild(new Paragraph(new Run(new Text(text))));
                document.AddMainDocumentPart().Document = new Document(body);
            }
            var source = SetUpSource("Word", new SourceFileInfo { FileType = SourceFileType.Document }, new string[0]);

            var table = new DataTable();
            Assert.True(new DataMiner().Scan(file, source.FileInfo, table));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Closed by <NAME>", table.Rows[1]["LINES"]);
            // The first row's FILE cell holds the heading "Filename", and the following rows hold
            // the path.
            Assert.Equal("Filename", table.Rows[0]["FILE"]);
            Assert.Equal(file, table.Rows[1]["FILE"]);
        }

        [Fact]
        public void UnknownFileTypeAndMissingFileAreNotScanned()
        {
            // The file exists, so the first Scan fails on the unknown type 99 alone.
            var csv = TempFile(".csv");
            File.WriteAllText(csv, "a,b");
            var miner = new DataMiner();

            Assert.False(miner.Scan(csv, new SourceFileInfo { FileType = (SourceFileType)99, TextDelimiter = "," }, new DataTable()));
            // This fresh temp path was never written, so the file is missing.
            Assert.False(miner.Scan(TempFile(".csv"), new SourceFileInfo { FileType = SourceFileType.Text, TextDelimiter = "," }, new DataTable()));
        }
    }
}
