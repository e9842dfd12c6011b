/*
 * Pairs each report document type with the name shown for it, for use in a pick list. A static
 * list holds the five entries, the private constructor means no other instances can be made
 * outside the class, and ToString returns the display name.
 */
using static FENLEVEL.DORVIVIO.Framework.ReportObject;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class ReportFileTypeItem
    {
        /// <summary>
        /// Entries keep this order, so any list built from All shows Word, JPEG, PDF, CSV, Text.
        /// </summary>
        public static readonly System.Collections.Generic.IList<ReportFileTypeItem> All = new System.Collections.Generic.List<ReportFileTypeItem>()
        {
            new ReportFileTypeItem(ReportDocumentType.Docx, "Word"),
            new ReportFileTypeItem(ReportDocumentType.Jpeg, "JPEG"),
            new ReportFileTypeItem(ReportDocumentType.Pdf, "PDF"),
            new ReportFileTypeItem(ReportDocumentType.Csv, "CSV"),
            new ReportFileTypeItem(ReportDocumentType.Text, "Text")
        };
        private ReportFileTypeItem(FENLEVEL.DORVIVIO.Framework.ReportObject.ReportDocumentType value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public FENLEVEL.DORVIVIO.Framework.ReportObject.ReportDocumentType Value { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// Returns the display name rather than the enum name, so Docx appears as "Word".
        /// </summary>
        public override string ToString() { return DisplayName; }
    }
}
