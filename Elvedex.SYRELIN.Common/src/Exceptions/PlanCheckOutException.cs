/*
 * An exception that carries only a message, with the protected constructor that serialization uses
 * to rebuild it.
 */
using System;
using System.Runtime.Serialization;

namespace Elvedex.SYRELIN.Common.Exceptions
{
    public class PlanCheckOutException : Exception
    {
        public PlanCheckOutException(string message)
            : base(message)
        { }

        protected PlanCheckOutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
