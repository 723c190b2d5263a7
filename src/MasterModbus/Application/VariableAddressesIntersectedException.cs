/*
 * Signals that variables' register addresses overlap, and carries the unique ids of the variables
 * involved; the other constructors follow the usual exception pattern.
 */
namespace MasterModbus.Application;

public class VariableAddressesIntersectedException : Exception
{
    /// <summary>
    /// Only the message-and-ids constructor sets this; every other constructor leaves it null.
    /// </summary>
    public Guid[] IntersectedVariableGuids { get; }

    public VariableAddressesIntersectedException()
    {
    }

    public VariableAddressesIntersectedException(string message, Guid[] intersectedVariableGuids) : base(message)
    {
        IntersectedVariableGuids = intersectedVariableGuids;
    }

    public VariableAddressesIntersectedException(string message, Exception inner) : base(message, inner)
    {
    }

    protected VariableAddressesIntersectedException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }
}
