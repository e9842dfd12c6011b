/*
 * Describes how a source file is read: its type, an Excel tab name, a text delimiter and a
 * placeholder flag; it is passed to IDataMiner.Scan.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public class SourceFileInfo
    {
        public SourceFileType FileType
        {
            get;
            set;
        }

        public string ExcelTabName
        {
            get;
            set;
        }

        public static readonly string ExcelTabTagDelimiter = "-";

        public string TextDelimiter
        {
            get;
            set;
        }

        public bool IsPlaceholder
        {
            get;
            set;
        }
    }
}
