using FENLEVEL.DORVIVIO.Framework;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    /// <summary>
    /// Encapsulation of a consistency check.
    /// </summary>
    public class CheckConsistencyResult
    {
        /// <summary>
        /// A plain data holder. Nothing here keeps the state, its description and the message
        /// consistent with each other.
        /// </summary>
        public SchemaState SchemaState { get; set; }
        public string StateDescription { get; set; }
        public string Message { get; set; }
    }
}
