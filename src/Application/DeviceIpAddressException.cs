/*
 * Exception type with the standard message, inner-exception and serialization constructors of
 * Exception and no members of its own.
 */
using System;
using System.Runtime.Serialization;
namespace MasterModbus.Application;

[Serializable]
public class DeviceIpAddressException : Exception
{
	public DeviceIpAddressException()
	{
	}

	public DeviceIpAddressException(string message)
		: base(message)
	{
	}

	public DeviceIpAddressException(string message, Exception inner)
		: base(message, inner)
	{
	}

	protected DeviceIpAddressException(
		SerializationInfo info,
		StreamingContext context) : base(info, context)
	{
	}
}
