/*
 * Exception for a variable that cannot be added, with the standard message, inner-exception and
 * serialization constructors, each passing straight through to the base Exception.
 */
namespace MasterModbus.Application;

public class VariableCannotAddException : Exception
{
    public VariableCannotAddException()
    {
    }

    public VariableCannotAddException(string message) : base(message)
    {
    }

    public VariableCannotAddException(string message, Exception inner) : base(message, inner)
    {
    }

    protected VariableCannotAddException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }
}
