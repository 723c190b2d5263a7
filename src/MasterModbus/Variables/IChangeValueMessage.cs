/*
 * Text of one message reported with the result of a value change.
 */
namespace MasterModbus.Application.Variables
{
    public interface IChangeValueMessage
    {
        string Text { get; }
    }
}
