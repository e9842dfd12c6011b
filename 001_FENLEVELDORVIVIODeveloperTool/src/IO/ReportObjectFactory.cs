/*
 * Loads a Word file as a report template, checks it with the host's document writer, and lists the
 * tokens inside a report. Read reports any failure to the user and returns null instead of
 * throwing. ReadUnusedTokens takes the result of ReadTokens and removes the tags that already
 * belong to the schema's output data objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    public class ReportObjectFactory : IReportObjectFactory
    {
        public ReportObject Read(string path)
        {
            ReportObject report = null;
            try
            {
                string fileName = Path.GetFileNameWithoutExtension(path);
                // ReportFileType is always Docx. SourceType depends only on a case-insensitive
                // ".docx" extension; any other extension gives Doc.
                report = new ReportObject()
                {
                    Description = "Enter description...",
                    Filename = fileName,
                    ReportFileType = ReportObject.ReportDocumentType.Docx,
                    ReportTemplateImage = File.ReadAllBytes(path),
                    Tag = MainModel.Instance.GetUniqueTag(fileName),
                    SourceType = Path.GetExtension(path).Equals(".docx", StringComparison.CurrentCultureIgnoreCase) ? ReportObject.ReportSourceType.Docx : ReportObject.ReportSourceType.Doc
                };

                string error;
                // A file that reads but fails validation is logged, reported and discarded, so
                // callers get null in this case too.
                if (!DORVIVIOHost.Instance.DocumentWriter.ValidateReportImage(report, out error))
                {
                    Log.Instance.WriteError($"Error reading report file \"{path}\": {error}.");
                    App.ReportError("Unable to read report file. The file may not be a valid MS Word document.");
                    report = null;
                }
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so this handler must stay above
                // the general IOException one to be reached.
                App.ReportError("File not found.");
            }
            catch (IOException ioex)
            {
                App.ReportError("Unable to open report template\r\n\r\n" + ioex.Message);
            }
            catch (UnauthorizedAccessException)
            {
                App.ReportError("Unable to open report template. The file may be write protected, or your account does not have permission to access the file.");
            }

            return report;
        }

        public IEnumerable<string> ReadTokens(ReportObject report)
        {
            return DORVIVIOHost.Instance.DocumentWriter.ReadDocumentTags(report);
        }

        public IEnumerable<string> ReadUnusedTokens(ReportObject report)
        {
            // Except is lazy and drops duplicates: tokens [A, B, B] with output tags [A] give [B],
            // and the work happens when the result is enumerated.
            var unusedTags = ReadTokens(report).Except(MainModel.Instance.Schema.OutputDataObjects.Select(o => o.Tag));
            return unusedTags;
        }
    }
}
