/*
 * Exception type for built-in test failures, offering the standard constructors, including the
 * protected one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace FENLEVEL.DORVIVIO.Framework
{
    [Serializable]
    public class BuiltInTestException : Exception
    {
        public BuiltInTestException()
        {
        }

        public BuiltInTestException(string message) : base(message)
        {
        }

        public BuiltInTestException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BuiltInTestException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
