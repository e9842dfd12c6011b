/*
 * Holds the settings DataMiner uses for one element: how to find the anchor (fixed position,
 * column label or regex), the direction and offsets to the value, and whether values form a list.
 */
namespace FENLEVEL.DORVIVIO.Framework
{
    public class DataMiningControl
    {
        public DataMiningControl()
        {
            ColumnName = "";
            RegExPattern = "";
        }

        public ScanMethod SearchMethod { get; set; }

        public bool IsList { get; set; }

        /// <summary>
        /// Together with RowIndex, this is 1-based; fixed-location lookups subtract one from each.
        /// </summary>
        public uint ColumnIndex { get; set; }

        public uint RowIndex { get; set; }

        public string ColumnName { get; set; }

        public string RegExPattern { get; set; }

        public ScanDirection Direction { get; set; }

        public uint DataOffset { get; set; }

        public uint ListOffset { get; set; }

        public override string ToString()
        {
            return ColumnName;
        }
    }
}
