// Replacement for ReoScript's exceptions, written from this project's callers (LogicExecutive).
using System;

namespace unvell.ReoScript
{
    public class ReoScriptException : Exception
    {
        private readonly int m_line;
        private readonly int m_column;

        /// <param name="line">1-based line, 0 when unknown.</param>
        /// <param name="column">1-based column, 0 when unknown.</param>
        public ReoScriptException(string message, int line = 0, int column = 0, Exception innerException = null)
            : base(message, innerException)
        {
            m_line = line;
            m_column = column;
        }

        /// <summary>The message, followed by the line and column where they are known.</summary>
        public string GetFullErrorInfo()
        {
            return m_line > 0 ? string.Format("{0} (line {1}, column {2})", Message, m_line, m_column) : Message;
        }
    }

    /// <summary>A syntax error found while parsing a script.</summary>
    public class ReoScriptCompilingException : ReoScriptException
    {
        public ReoScriptCompilingException(string message, int line = 0, int column = 0, Exception innerException = null)
            : base(message, line, column, innerException)
        {
        }
    }

    /// <summary>A fault while running a script: an undefined name, an uncaught throw, a type error.</summary>
    public class ReoScriptRuntimeException : ReoScriptException
    {
        public ReoScriptRuntimeException(string message, int line = 0, int column = 0, Exception innerException = null)
            : base(message, line, column, innerException)
        {
        }
    }
}
