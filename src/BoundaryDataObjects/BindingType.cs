/*
 * Lists three binding kinds; BindingTypeCriteriaData wraps one as a selection criterion.
 */
namespace MasterModbus.Application.BoundaryDataObjects
{
    public enum BindingType
    {
        VariableAsCommand,
        Status, 
        Poll
    }
}
