/*
 * Exception type that adds no data of its own and offers the standard message, inner-exception and
 * serialization constructors of Exception.
 */
using System;
using System.Runtime.Serialization;
namespace MasterModbus.Application;

[Serializable]
public class DeviceCanNotRemoveException : Exception
{
	public DeviceCanNotRemoveException()
	{
	}

	public DeviceCanNotRemoveException(string message)
		: base(message)
	{
	}

	public DeviceCanNotRemoveException(string message, Exception inner)
		: base(message, inner)
	{
	}

	protected DeviceCanNotRemoveException(
		SerializationInfo info,
		StreamingContext context) : base(info, context)
	{
	}
}
