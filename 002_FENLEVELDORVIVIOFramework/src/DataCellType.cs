namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Values are explicit. default(DataCellType) is IdentifiedColumnLabel, not Unidentified.
    /// </summary>
    public enum DataCellType
    {
        /// <summary>
        /// A cell that is expected to contain a column label
        /// </summary>
        IdentifiedColumnLabel = 0,

        /// <summary>
        /// An entire row that is expected to contain column labels but isn't
        /// individually identified
        /// </summary>
        ColumnLabelRow = 1,

        /// <summary>
        /// A cell used as a reference for some scan operation
        /// </summary>
        AnchorCell = 2,

        /// <summary>
        /// A cell that contains a value that belongs in a single variable
        /// </summary>
        DataSingleValue = 3,

        /// <summary>
        /// A cell that contains a value that belongs to a list variable
        /// </summary>
        DataListValue = 4,

        /// <summary>
        /// A cell that has not been identified for some other reason
        /// </summary>
        Unidentified = 5
    }
}
