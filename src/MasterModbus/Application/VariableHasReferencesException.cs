/*
 * Exception for a variable that still has references, offering the usual empty, message,
 * message-with-inner and serialization constructors, all of which defer to the base Exception.
 */
namespace MasterModbus.Application;

public class VariableHasReferencesException : Exception
{
    public VariableHasReferencesException()
    {
    }

    public VariableHasReferencesException(string message) : base(message)
    {
    }

    public VariableHasReferencesException(string message, Exception inner) : base(message, inner)
    {
    }

    protected VariableHasReferencesException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }
}
