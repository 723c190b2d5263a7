/*
 * Exception type with only the standard constructors of Exception, including the serialization
 * one, and no state of its own.
 */
using System;
using System.Runtime.Serialization;
namespace MasterModbus.Application;

[Serializable]
public class InterfaceBusyException : Exception
{
	public InterfaceBusyException()
	{
	}

	public InterfaceBusyException(string message)
		: base(message)
	{
	}

	public InterfaceBusyException(string message, Exception inner)
		: base(message, inner)
	{
	}

	protected InterfaceBusyException(
		SerializationInfo info,
		StreamingContext context) : base(info, context)
	{
	}
}
