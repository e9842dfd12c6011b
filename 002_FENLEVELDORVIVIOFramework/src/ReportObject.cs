/*
 * Describes one generated report: its tag, template image, output type and optional password.
 * GetUniqueFileName maps the output type to an extension and tries numbered names in the directory
 * until it finds one that no existing file uses.
 */
using System.Collections.Generic;
using System.IO;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class ReportObject : ModelBase
    {
        public enum ReportSourceType
        {
            Doc,
            Docx
        }

        public enum ReportDocumentType
        {
            Pdf,
            Jpeg,
            Docx,
            Text,
            Csv
        }

        /// <summary>
        /// Has an entry for every ReportDocumentType value, so the Pdf fallback in
        /// GetUniqueFileName applies only to values outside the enum, such as a cast integer.
        /// </summary>
        private static IDictionary<ReportDocumentType, string> s_fileExtensions = new Dictionary<ReportDocumentType, string>
        {
            { ReportDocumentType.Pdf, ".pdf" },
            { ReportDocumentType.Jpeg, ".jpeg" },
            { ReportDocumentType.Docx, ".docx" },
            { ReportDocumentType.Text, ".txt" },
            { ReportDocumentType.Csv, ".csv" }
        };

        public ReportObject()
        {
            SourceType = ReportSourceType.Docx;
            FeatureKey = "";
        }

        /// <summary>
        /// Alias for Tag, so the base of the report file name is the model tag.
        /// </summary>
        public string ReportTag { get { return this.Tag; } set { this.Tag = value; } }

        public string Filename { get; set; }

        public ReportDocumentType ReportFileType { get; set; }

        public ReportSourceType SourceType { get; set; }

        public byte[] ReportTemplateImage { get; set; }

        public string ReportPassword { get; set; }

        public string FeatureKey { get; set; }

        public string GetUniqueFileName(string directory)
        {
            var fileType = ReportFileType;

            if (!s_fileExtensions.ContainsKey(fileType))
            {
                fileType = ReportDocumentType.Pdf;
            }

            return GetUniqueFileName(directory, 0, fileType);
        }

        private string GetUniqueFileName(string directory, int counter, ReportDocumentType fileType)
        {

            // Counter 0 gives the plain name; for tag R with R.pdf already present, the next tries
            // are R-1.pdf, then R-2.pdf.
            var fileName = counter == 0
                ? Path.Combine(directory, ReportTag + s_fileExtensions[fileType])
                : Path.Combine(directory, $"{ReportTag}-{counter}{s_fileExtensions[fileType]}");

            // Each name that is already taken adds one recursive call.
            if (File.Exists(fileName))
            {
                return GetUniqueFileName(directory, ++counter, fileType);
            }
            else
            {
                return fileName;
            }
        }
    }
}
