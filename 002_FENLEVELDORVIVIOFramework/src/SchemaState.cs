namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Enumerates the valid DORVIVIO schema states.
    /// </summary>
    public enum SchemaState
    {
        /// <summary>
        /// Schema state is not complete.
        /// </summary>
        Incomplete = 0,

        /// <summary>
        /// Schema state is complete but invalid.
        /// </summary>
        /// <seealso cref="Complete_Valid"/>
        Complete_Invalid = 2,

        /// <summary>
        /// Schema state is complete and valid.
        /// </summary>
        /// <seealso cref="Complete_Invalid"/>
        Complete_Valid = 1,

        /// <summary>
        /// Schema state is complete but an error condition exists.
        /// </summary>
        Complete_Error = 3
    }
}
