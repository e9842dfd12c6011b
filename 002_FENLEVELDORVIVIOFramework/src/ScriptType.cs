namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// This enumerator defines the script types that can defined and run by
    /// the DORVIVIO analysis tool.
    /// </summary>
    public enum ScriptType
    {
        /// <summary>
        /// This script type validates that the source file is of the expected type/content.
        /// </summary>
        SourceValidation = 0,

        /// <summary>
        /// This script type searches for data in the source file that then gets imported
        /// into the local data model.
        /// </summary>
        DataProcessing = 1,

        /// <summary>
        /// This script has not been assigned a type yet.
        /// </summary>
        Unassigned = 2
    }
}
