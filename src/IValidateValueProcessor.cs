/*
 * One step in a chain of processors that check and convert a value change.
 */
namespace MasterModbus.Application.Variables
{
    public interface IValidateValueProcessor
    {
        ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command);
    }
}
