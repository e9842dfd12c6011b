namespace FENLEVEL.DORVIVIO.Framework.Logging
{
    /// <summary>
    /// Identifies a message level, that being informational,
    /// warning, or error.
    /// </summary>
    public enum MessageLevel
    {
        /// <summary>
        /// Implicit values are Info 0, Warning 1 and Error 2, so default(MessageLevel) is Info.
        /// </summary>
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Interface that supports logging to a file.
    /// </summary>
    public interface IFileLogger
    {
        /// <summary>
        /// Gets or sets the header message.
        /// </summary>
        string Header { get; set; }

        /// <summary>
        /// Initializes the file logger with the specified identifier.
        /// </summary>
        /// <param name="identifier">An identifier string.</param>
        void Initialize(string identifier);

        /// <summary>
        /// Initializes the file logger.
        /// </summary>
        void Initialize();
    }
}
