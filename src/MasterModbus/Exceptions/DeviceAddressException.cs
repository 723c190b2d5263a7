/*
 * Exception for an invalid device address, with the usual empty, message and inner-exception
 * constructors plus a protected one that restores it from serialized data, as the Serializable
 * attribute needs.
 */
using System;
using System.Runtime.Serialization;


namespace MasterModbus.Application.Exceptions
{
    [Serializable]
    public class DeviceAddressException : Exception
    {
        public DeviceAddressException()
        { }

        public DeviceAddressException(string message)
            : base(message)
        { }

        public DeviceAddressException(string message, Exception inner)
            : base(message, inner)
        { }

        protected DeviceAddressException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
