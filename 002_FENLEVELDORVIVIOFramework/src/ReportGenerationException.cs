/*
 * This exception carries a list of error strings. The list constructor stores the given list
 * itself, the message constructors add their message to a fresh list, and the others start with an
 * empty one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    [Serializable]
    public class ReportGenerationException : Exception
    {
        /// <summary>
        /// The initializer runs in every constructor, so Errors is null only when null is passed
        /// in.
        /// </summary>
        private IList<String> m_errors = new List<String>();

        public ReportGenerationException(IList<String> errors)
        {
            this.m_errors = errors;
        }

        public ReportGenerationException()
        {
        }

        public ReportGenerationException(String message)
            : base(message)
        {
            Errors.Add(message);
        }

        public ReportGenerationException(String message, Exception innerException)
            : base(message, innerException)
        {
            Errors.Add(message);
        }

        protected ReportGenerationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public IList<string> Errors
        {
            get { return m_errors; }
        }
    }
}
