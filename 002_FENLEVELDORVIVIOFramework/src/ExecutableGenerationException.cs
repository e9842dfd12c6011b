/*
 * Serializable custom exception with no members beyond the usual constructor set, each of which
 * forwards its message, inner exception or serialization data to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    [Serializable]
    public class ExecutableGenerationException : Exception
    {
        public ExecutableGenerationException()
        {
        }

        public ExecutableGenerationException(string message)
            : base(message)
        {
        }

        public ExecutableGenerationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The runtime calls this constructor to rebuild the exception from serialized data; its
        /// protected access also lets derived types chain to it.
        /// </summary>
        protected ExecutableGenerationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
