/*
 * Declares report document handling: validating a report image with an error message returned
 * through an out parameter, rendering to XPS, reading document tags, and generating a document
 * into a file or a stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Xps.Packaging;

namespace FENLEVEL.DORVIVIO.Framework
{
    public interface IDocumentWriter
    {
        bool ValidateReportImage(ReportObject report, out string error);

        XpsDocument ToXpsDocument(ReportObject report);

        IEnumerable<string> ReadDocumentTags(ReportObject report);

        void GenerateDocument(string fileName, ReportObject report, IDictionary<string, IEnumerable<string>> data);

        void GenerateDocument(Stream outputStream, ReportObject report, IDictionary<string, IEnumerable<string>> data);
    }
}
