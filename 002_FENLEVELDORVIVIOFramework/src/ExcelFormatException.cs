/*
 * Serializable custom exception that adds no state of its own; each of its constructors passes its
 * arguments straight to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    [Serializable]
    public class ExcelFormatException : Exception
    {
        public ExcelFormatException()
        {
        }

        public ExcelFormatException(string message)
            : base(message)
        {
        }

        public ExcelFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, called by the runtime to rebuild the exception from
        /// SerializationInfo; it is protected, so ordinary code does not call it.
        /// </summary>
        protected ExcelFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
