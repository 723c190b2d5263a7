/*
 * Exception for a variable that cannot be removed; it is marked serializable, and its protected
 * constructor rebuilds it from serialized data through the base class.
 */
namespace MasterModbus.Application;

[Serializable]
public class VariableCannotRemoveException : Exception
{
    public VariableCannotRemoveException()
    {
    }

    public VariableCannotRemoveException(string message) : base(message)
    {
    }

    public VariableCannotRemoveException(string message, Exception inner) : base(message, inner)
    {
    }

    protected VariableCannotRemoveException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }
}
