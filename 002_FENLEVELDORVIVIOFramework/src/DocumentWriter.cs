using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Xps.Packaging;
using GemBox.Document;
using GemBox.Document.Tables;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using System.IO;
using System.Text.RegularExpressions;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Fills tagged Word templates. A tag is "&lt;NAME&gt;", where NAME contains no space and no
    /// '&gt;'.
    /// </summary>
    public class DocumentWriter : IDocumentWriter
    {
        private const string DataTagOpen = "<";
        private const string DataTagClose = ">";

        /// <summary>
        /// Matches '&lt;', then any run of characters other than '&gt;' or space, then '&gt;'.
        /// "&lt;FLTNO&gt;" matches and "&lt;FLT NO&gt;" does not. The run may be empty, so
        /// "&lt;&gt;" also matches.
        /// </summary>
        private static readonly string TagPattern = $"{DataTagOpen}[^{DataTagClose} ]*{DataTagClose}";
        /// <summary>
        /// Shared by all instances so the library license is set only once per process, even with
        /// constructors running on several threads.
        /// </summary>
        private static object s_syncRoot = new object();
        private static bool s_initialized = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentWriter"/> class.
        /// </summary>
        public DocumentWriter()
        {
            lock (s_syncRoot)
            {
                // Checked inside the lock so only the first constructor sets the license.
                if (!s_initialized)
                {
                    ComponentInfo.SetLicense("<GEMBOX_LICENSE_KEY>");
                    s_initialized = true;
                }
            }
        }

        /// <summary>
        /// Validate that an image is presentable
        /// </summary>
        /// <param name="report">Report object containing image to check</param>
        /// <param name="error">Error message of thrown exception</param>
        /// <returns>True of the image passes validation</returns>
        /// <seealso cref="FENLEVEL.DORVIVIO.Framework.DataModels.ReportObject"/>
        public bool ValidateReportImage(ReportObject report, out string error)
        {
            // Only InvalidOperationException counts as a failed image. A null report or null
            // template image throws ArgumentException to the caller.
            var passed = false;
            try
            {
                OpenTemplate(report);
                error = "";
                passed = true;
            }
            catch (InvalidOperationException exception)
            {
                // OpenTemplate wraps the real load failure, so the inner message is the useful
                // one.
                error = exception.InnerException != null ? exception.InnerException.Message : exception.Message;
            }
            return passed;
        }

        public XpsDocument ToXpsDocument(ReportObject report)
        {
            if (report == null) throw new ArgumentNullException("report");
            var document = OpenTemplate(report);
            return document.ConvertToXpsDocument(SaveOptions.XpsDefault);
        }

        /// <summary>
        /// Reads input data tags from docx.
        /// </summary>
        /// <param name="report">Report containing document</param>
        /// <returns>List of tags</returns>
        /// <exception cref="System.ArgumentNullException">report</exception>
        public IEnumerable<string> ReadDocumentTags(ReportObject report)
        {
            if (report == null) throw new ArgumentNullException("report");
            try
            {
                return GetTags(OpenTemplate(report));
            }
            catch (InvalidOperationException)
            {
                // An unreadable template gives an empty tag list instead of an error. A null
                // report or image still throws.
                return new List<string>();
            }
        }

        /// <summary>
        /// Generates a document combining the provided report with data.
        /// </summary>
        /// <param name="fileName">Name of the output file.</param>
        /// <param name="report">The report object that defines output file type and tags.</param>
        /// <param name="data">Table of tags and corresponding values to embed in output file.</param>
        /// <exception cref="System.ArgumentNullException">
        /// fileName
        /// or
        /// report
        /// or
        /// data
        /// </exception>
        /// <exception cref="System.IO.IOException"></exception>
        /// <example>
        /// ReportObject report = new ReportObject("test.docx", "test.docx", "AIR_EXAMPLE", "A1", "C1", new List&lt;string> { "FLTNO", "ORIGIN", "DESTINATION" }, ReportDocumentType.Docx, ReportSourceType.Docx, new byte[0], new byte[0], new byte[0])
        /// 
        /// Dictionary&lt;string, IEnumerable&lt;string>> data = new Dictionary&lt;string, IEnumerable&lt;string>>()
        /// {
        ///     { "FLTNO", new [] {"M4458", "M4458", "M4458"} },
        ///     { "ORIGIN", new [] {"JNB", "JNB", "JNB"} },
        ///     { "DESTINATION", new [] {"AMS", "FCO", "VIE"} }
        /// }
        /// 
        /// // Embed report document from above into Test\test.docx, embedding repeating rows and duplicated tags
        /// DocumentWriter documentWriter = new DocumentWriter();
        /// documentWriter.GenerateDocument(@"Test\test.docx", report, data);
        /// </example>
        public void GenerateDocument(string fileName, ReportObject report, IDictionary<string, IEnumerable<string>> data)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (report == null) throw new ArgumentNullException("report");
            if (data == null) throw new ArgumentNullException("data");

            // The document is built before the file is opened, so a template or data error leaves
            // any existing file untouched.
            var document = LoadDocument(report, data);

            // FileMode.Create truncates an existing file of the same name.
            using (var s = new FileStream(fileName, FileMode.Create))
            {
                WriteDocument(document, s, report, data);
            }
        }

        /// <summary>
        /// Generates a document combining the provided report with data.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="report">The report object that defines output file type and tags.</param>
        /// <param name="data">Table of tags and corresponding values to embed in output file.</param>
        /// <exception cref="System.ArgumentNullException">
        /// outputStream
        /// or
        /// report
        /// or
        /// data
        /// </exception>
        /// <exception cref="System.IO.IOException"></exception>
        /// <seealso cref="GenerateDocument(string, ReportObject, IDictionary{string, IEnumerable{string}})"/>
        public void GenerateDocument(Stream outputStream, ReportObject report, IDictionary<string, IEnumerable<string>> data)
        {
            if (outputStream == null) throw new ArgumentNullException("outputStream");
            if (report == null) throw new ArgumentNullException("report");
            if (data == null) throw new ArgumentNullException("data");

            var document = LoadDocument(report, data);

            WriteDocument(document, outputStream, report, data);
        }

        /// <summary>
        /// Loads the report document.
        /// </summary>
        /// <param name="report">The report object that defines output file type and tags.</param>
        /// <param name="data">Table of tags and corresponding values to embed in output file.</param>
        /// <returns>The loaded document</returns>
        /// <exception cref="System.ArgumentNullException">
        /// report
        /// or
        /// data
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Data dictionary contains one or more null value lists. - data
        /// or
        /// Null report image - report
        /// </exception>
        /// <exception cref="ReportGenerationException">
        /// </exception>
        private static DocumentModel LoadDocument(ReportObject report, IDictionary<string, IEnumerable<string>> data)
        {
            if (report == null) throw new ArgumentNullException("report");
            if (data == null) throw new ArgumentNullException("data");
            // Rejected up front because the value lists are counted and indexed later.
            if (data.Any(d => d.Value == null)) throw new ArgumentException("Data dictionary contains one or more null value lists.", "data");
            if (report.ReportTemplateImage == null) throw new ArgumentException("Null report image", "report");

            var errors = new List<string>();

            var document = OpenTemplate(report);

            var removalList = new List<Element>();

            // this is to protect us from ourselves when editing document
            var insertionList = new List<Action>();

            // expand tags corresponding to multiple values into new pages/rows on output document.
            foreach (var block in document.Sections.SelectMany(s => s.Blocks).SelectMany(b => b is Table ? ((Table)b).Rows.Cast<Element>() : new Element[] { b }))
            {
                // Table rows are handled one by one and other blocks as a whole. Only tags that
                // have a data entry take part.
                var populatedTags = GetTags(block).Where(t => data.ContainsKey(t)).ToDictionary(t => t, t => data[t]);

                if (!populatedTags.Any()) continue;

                // The longest value list sets the copy count. With FLTNO at 3 values and ORIGIN at
                // 2, three copies are made, and ORIGIN is empty in the third because
                // ElementAtOrDefault gives null.
                var rowCount = populatedTags.Values.Max(v => v.Count());
                // Blocks whose tags have at most one value are left for the whole-document pass
                // below.
                if (rowCount <= 1) continue;

                // For each row to be added after the initial, clone the tagged table row and populate its tags with the corresponding values
                // instead of inserting elements (which would change the content range of each subsequent pass)
                // add them to an insertionList to be added all at once later 
                for (var i = 0; i < rowCount; i++)
                {
                    // Deep clone, so each copy gets its own tag occurrences to replace.
                    var copyBlock = block.Clone(true);
                    foreach (var row in populatedTags)
                    {
                        try
                        {
                            // Missing tags are collected rather than thrown, so every problem is
                            // reported in one exception.
                            ReplaceTag(report, copyBlock, row.Key, row.Value.ElementAtOrDefault(i));
                        }
                        catch (KeyNotFoundException exception)
                        {
                            errors.Add(exception.Message);
                        }
                    }
                    // copyBlock is declared inside the loop, so each deferred action keeps its own
                    // copy. Moving the declaration out would make every action insert the last
                    // copy.
                    insertionList.Add(() => block.Content.Start.InsertRange(copyBlock.Content));
                }
                // The original block keeps the unreplaced tags and is dropped once its copies are
                // in place.
                removalList.Add(block);
            }

            // add all the new rows at once
            insertionList.ForEach(a => a.Invoke());

            // remove the original rows for any row that was duplicated
            removalList.ForEach(b => b.Content.Delete());


            // A tag with exactly one value is replaced everywhere it still occurs. If it no longer
            // occurs, that is an error. Tags with empty lists are never replaced here and end up
            // as unused tags.
            foreach (var row in data.Where(d => d.Value.Count() == 1))
            {
                try
                {
                    ReplaceTag(report, document, row.Key, row.Value.Single());
                }
                catch (KeyNotFoundException exception)
                {
                    errors.Add(exception.Message);
                }
            }

            // Any tag still present is an error, whether it had no data key or an empty value
            // list.
            errors.AddRange(from tag in GetTags(document)
                            select $"Report template for \"{report}\" contains unused tag \"{tag}\".");

            // All errors are logged, then thrown together, and no document is returned.
            if (errors.Any())
            {
                errors.ForEach(Log.Instance.WriteError);
                throw new ReportGenerationException(errors);
            }

            return document;
        }

        /// <summary>
        /// Writes the populated document to the stream.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="report">The report object that defines output file type and tags.</param>
        /// <param name="data">Table of tags and corresponding values to embed in output file.</param>
        /// <exception cref="System.ArgumentNullException">
        /// document
        /// or
        /// outputStream
        /// or
        /// report
        /// or
        /// data
        /// </exception>
        /// <exception cref="System.ArgumentException">Unknown file type - report</exception>
        /// <exception cref="System.IO.IOException">
        /// Internal error writing to output file.
        /// or
        /// </exception>
        private static void WriteDocument(DocumentModel document, Stream outputStream, ReportObject report, IDictionary<string, IEnumerable<string>> data)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (outputStream == null) throw new ArgumentNullException("outputStream");
            if (report == null) throw new ArgumentNullException("report");
            if (data == null) throw new ArgumentNullException("data");
            // Undefined enum values are rejected here, because the switch would otherwise write
            // nothing and return normally.
            if (!Enum.IsDefined(typeof(ReportObject.ReportDocumentType), report.ReportFileType))
            {
                throw new ArgumentException("Unknown file type", "report");
            }

            try
            {
                switch (report.ReportFileType)
                {
                    case ReportObject.ReportDocumentType.Pdf:
                        // A password is applied only to PDF output. A null or empty password gives
                        // an unprotected file.
                        if (!string.IsNullOrEmpty(report.ReportPassword))
                        {
                            document.Save(outputStream, new PdfSaveOptions() { DocumentOpenPassword = report.ReportPassword });
                        }
                        else
                        {
                            document.Save(outputStream, SaveOptions.PdfDefault);
                        }
                        break;
                    case ReportObject.ReportDocumentType.Docx:
                        document.Save(outputStream, SaveOptions.DocxDefault);
                        break;
                    case ReportObject.ReportDocumentType.Jpeg:
                        document.Save(outputStream, SaveOptions.ImageDefault);
                        break;
                    case ReportObject.ReportDocumentType.Text:
                        // Text output puts a blank line after every block. Csv output does not.
                        WriteTextContent(outputStream, document, true);
                        break;
                    case ReportObject.ReportDocumentType.Csv:
                        WriteTextContent(outputStream, document, false);
                        break;
                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (InvalidOperationException e)
            {
                throw new IOException("Internal error writing to output file.", e);
            }
            catch (Exception e)
            {
                throw new IOException(e.Message, e);
            }
        }

        private static void WriteTextContent(Stream s, DocumentModel document, bool insertParagraphBreaks)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (document == null) throw new ArgumentNullException("document");
            // create the deployment mode flag here

            ProcessObject ProcessMode = MainModel.Instance.Schema.ProcessObjects.FirstOrDefault<ProcessObject>(x => x.ContainsTag("Deployment_Mode"));
            var lines = GetDocumentLines(document, insertParagraphBreaks);
            // This default trailer is a bare line break, used when no process object carries the
            // Deployment_Mode tag.
            String DevToolMode = "\r\n";

            //concatenating current Dev Tool status to output text
            if ((ProcessMode != null) && (ProcessMode.ContainsTag("Deployment_Mode")))     // Only print the Deployment mode if the tag is present
            {
                // Dev tool mode takes precedence over the configured release tag.
                if (AnalysisControl.BitIsDevToolMode() == true)
                {
                    DevToolMode = "\r\n\r\n Deployment Mode:    Development \r\n\r\n";
                }
                else
                {
                    switch (MainModel.Instance.Schema.Configuration.ReleaseTag)
                    {
                        case ReleaseType.Production:
                            DevToolMode = "\r\n\r\n Deployment Mode:    Production \r\n\r\n";
                            break;
                        case ReleaseType.Test:
                            DevToolMode = "\r\n\r\n Deployment Mode:   Test \r\n\r\n";
                            break;
                        // Any release tag other than Production or Test is reported as
                        // Development.
                        default:
                            DevToolMode = "\r\n\r\n Deployment Mode:    Development \r\n\r\n";
                            break;
                    }
                }
            }

            // Disposing the writer also closes the stream passed in, so the caller cannot write to
            // it after Text or Csv output.
            using (var writer = new StreamWriter(s))
            {
                // GetDocumentLines is lazy, so the document is read only here.
                lines.ToList().ForEach(writer.WriteLine);
                writer.WriteLine(DevToolMode);
            }
        }

        /// <summary>
        /// Trims the tag characters from the beginning and end.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        private static string TrimTagCharacters(string tag)
        {
            // Null is treated as empty.
            tag = tag ?? "";
            // Delimiters are stripped only when something lies between them, so "<>" comes back
            // unchanged and "<FLTNO>" becomes "FLTNO". Substring(1) assumes one-character
            // delimiters.
            if (tag.Length > DataTagOpen.Length + DataTagClose.Length)
            {
                if (tag.StartsWith(DataTagOpen)) tag = tag.Substring(1);
                if (tag.EndsWith(DataTagClose)) tag = tag.Substring(0, tag.Length - 1);
            }
            return tag;
        }

        /// <summary>
        /// Opens the template document.
        /// </summary>
        /// <param name="report">The report object that defines output file type and tags.</param>
        /// <returns>DocumentModel object representing docx document read from report.</returns>
        /// <exception cref="System.ArgumentNullException">report</exception>
        /// <exception cref="System.ArgumentException">
        /// Report image is null. - report
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Unable to read embedded report image.
        /// or
        /// </exception>
        /// 
        private static DocumentModel OpenTemplate(ReportObject report)
        {
            if (report == null) throw new ArgumentNullException("report");
            if (report.ReportTemplateImage == null) throw new ArgumentException("Report image is null.", "report");
            try
            {

                using (var inmem = new MemoryStream(report.ReportTemplateImage))
                {
                    // Any source type other than Docx is loaded as a legacy .doc file.
                    return report.SourceType == ReportObject.ReportSourceType.Docx ?
                        DocumentModel.Load(inmem, LoadOptions.DocxDefault) :
                        DocumentModel.Load(inmem, LoadOptions.DocDefault);
                }
            }
            catch (Exception e)
            {
                // Every load failure is wrapped, so callers only need to catch
                // InvalidOperationException.
                throw new InvalidOperationException("Unable to read embedded report image. See inner exception for details.", e);
            }
        }

        /// <summary>
        /// Gets tags from the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        private static IEnumerable<string> GetTags(Element element)
        {
            // Distinct gives a tag that appears several times only once.
            return element.Content.Find(new Regex(TagPattern))
                .Select(r => TrimTagCharacters(r.ToString()))
                .Distinct();
        }

        /// <summary>
        /// Replaces all the occurrences of the tag in the element with the specified value.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="element">The element.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException"></exception>
        private static void ReplaceTag(ReportObject report, Element element, string tag, string value)
        {
            // A missing value, such as a shorter list in an expanded row, is written as empty
            // text.
            value = value ?? "";
            var c = DataTagOpen + tag + DataTagClose;
            // Literal search for "<tag>". Every occurrence in the element is replaced.
            var occurrences = element.Content.Find(c);
            if (occurrences.Any())
            {
                occurrences.ToList().ForEach(o => o.LoadText(value));
            }
            else
            {
                throw new KeyNotFoundException($"Report template for \"{report}\" doesn't contain output tag \"{c}\"");
            }
        }

        /// <summary>
        /// Gets the document lines.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="insertParagraphBreaks">if set to <c>true</c> [insert paragraph breaks].</param>
        /// <returns>Returns set of all text in document, including tables, with each line a new row in a set of strings.</returns>
        private static IEnumerable<string> GetDocumentLines(DocumentModel document, bool insertParagraphBreaks)
        {
            foreach (var element in document.Sections.SelectMany(s => s.Blocks))
            {
                if (element.ElementType == ElementType.Table)
                {
                    foreach (var row in ((Table)element).Rows)
                    {
                        // A table row becomes one line of trimmed cell texts joined by commas,
                        // with no quoting.
                        yield return string.Join(",", row.Cells.Select(c => c.Content.ToString().Trim()));
                    }
                    if (insertParagraphBreaks)
                        yield return "";
                }
                else
                {
                    // A non-table block becomes one trimmed line. Line breaks inside the block are
                    // kept.
                    yield return element.Content.ToString().Trim();
                    if (insertParagraphBreaks)
                        yield return "";
                }
            }
        }
    }
}
