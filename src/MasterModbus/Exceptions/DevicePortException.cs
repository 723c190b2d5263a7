/*
 * Exception for an invalid device port, with the usual empty, message and inner-exception
 * constructors plus a protected one that restores it from serialized data for Serializable.
 */
using System;
using System.Runtime.Serialization;

namespace MasterModbus.Application.Exceptions
{
    [Serializable]
    public class DevicePortException : Exception
    {
        public DevicePortException()
        { }

        public DevicePortException(string message)
            : base(message)
        { }

        public DevicePortException(string message, Exception inner)
            : base(message, inner)
        { }

        protected DevicePortException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
