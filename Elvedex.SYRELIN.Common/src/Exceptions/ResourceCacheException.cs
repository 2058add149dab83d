/*
 * An exception that carries a message and, optionally, the exception that caused it; the protected
 * constructor lets serialization rebuild it.
 */
using System;
using System.Runtime.Serialization;

namespace Elvedex.SYRELIN.Common.Exceptions
{
    public class ResourceCacheException : Exception
    {
        public ResourceCacheException(string message)
            : base(message)
        {}

        public ResourceCacheException(string message, Exception innerException) 
            : base(message, innerException)
        { }

        protected ResourceCacheException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        { }
    }
}
