/*
 * Serializable exception type carrying only a message and an optional inner exception. It adds no
 * state of its own, so the serialization constructor and GetObjectData defer entirely to
 * Exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace JaldeMex.SoftwareUpdate
{
    [Serializable]
    public class RenravelFatalException : Exception
    {
        public RenravelFatalException(string message) : base(message)
        {
        }

        public RenravelFatalException(string message, Exception exception) : base(message, exception)
        {
        }

        public RenravelFatalException()
        {
        }

        protected RenravelFatalException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
