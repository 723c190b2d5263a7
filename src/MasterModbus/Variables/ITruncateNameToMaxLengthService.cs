/*
 * Shortens a name to the allowed maximum length.
 */
namespace MasterModbus.Application.Variables
{
    public interface ITruncateNameToMaxLengthService
    {
        string Truncate(string name);
    }
}
